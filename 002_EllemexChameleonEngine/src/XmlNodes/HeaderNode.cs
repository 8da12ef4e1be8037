/*
 * Checks that the reader is on the XML declaration and moves past it. The overload that takes a
 * factory only forwards to it.
 */
using System.Xml;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal class HeaderNode : GenericNode
	{
		public HeaderNode(XmlReader reader) : base(reader) { }
		public override void Parse(Factory factory, NodeAddDelegate adder)
		{
			Parse();
		}
		public void Parse()
		{
			if (reader.EOF || reader.NodeType != XmlNodeType.XmlDeclaration)
				ThrowParserException("XML declaration expected");
			SkipToNext();
		}
	}
}
