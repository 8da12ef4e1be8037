/*
 * Parses the mixed content of formatting elements. Each pass of the loop gives the current text
 * run or child element to a node made by the factory, and relies on that node's Init to move the
 * reader past it. The loop ends at the first node that is neither text nor a start tag, which is
 * normally the parent's end tag.
 */
using System.Xml;
using Ellemex.Chameleon.Engine.TreeNodes;
using Ellemex.Chameleon.Engine.XmlNodes.Formatting;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal abstract class FormattedTextContainerNode : GenericElement
	{
		public FormattedTextContainerNode(XmlReader reader) : base(reader) { }
		protected override void ProcessContent(Factory factory, NodeAddDelegate adder)
		{
			// An unknown child name throws a parser exception; it is never skipped.
			while (reader.IsStartElement() || reader.NodeType == XmlNodeType.Text)
			{
				if (reader.NodeType == XmlNodeType.Text)
					factory.CreateSimpleTextNode().Init(reader, adder, factory);
				else if (reader.Name == BoldNode.NodeName)
					factory.CreateBoldTextNode().Init(reader, adder, factory);
				else if (reader.Name == ItalicsNode.NodeName)
					factory.CreateItalicTextNode().Init(reader, adder, factory);
				else if (reader.Name == Formatting.LinkNode.NodeName)
					factory.CreateLinkNode().Init(reader, adder, factory);
				else if (reader.Name == BreakNode.NodeName)
					factory.CreateBreakNode().Init(reader, adder, factory);
				else
					ThrowParserException("Illegal child element type: " + reader.Name);
			}
		}
	}
}
