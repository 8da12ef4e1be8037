/*
 * Parses the a element, which must carry an href attribute, together with its mixed content. The
 * children allowed are the same as in FormattedTextContainerNode, nested a elements included, and
 * any other element name throws.
 */
using System.Xml;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.XmlNodes.Formatting
{
	internal class LinkNode : FormattedTextContainerNode
	{
		public static string NodeName = "a";
		protected override string Name { get { return NodeName; } }
		public LinkNode(XmlReader reader) : base(reader) { 
			Attributes.DeclareObligatoryAttribute("href");
		}
		/// <summary>
		/// Repeats the base class's loop but compares against its own NodeName. A change to the
		/// allowed children has to be made in both loops.
		/// </summary>
		protected override void ProcessContent(Factory factory, NodeAddDelegate adder)
		{
			while (reader.IsStartElement() || reader.NodeType == XmlNodeType.Text)
			{
				if (reader.NodeType == XmlNodeType.Text)
					factory.CreateSimpleTextNode().Init(reader, adder, factory);
				else if (reader.Name == BoldNode.NodeName)
					factory.CreateBoldTextNode().Init(reader, adder, factory);
				else if (reader.Name == ItalicsNode.NodeName)
					factory.CreateItalicTextNode().Init(reader, adder, factory);
				else if (reader.Name == NodeName)
					factory.CreateLinkNode().Init(reader, adder, factory);
				else if (reader.Name == BreakNode.NodeName)
					factory.CreateBreakNode().Init(reader, adder, factory);
				else
					ThrowParserException("Illegal child element type: " + reader.Name);
			}
		}
	}
}
