/*
 * Joins consecutive text nodes into the required text attribute. It reads no tags, so it stops on
 * the first node that is not text and leaves the reader there.
 */
using System.Text;
using System.Xml;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.XmlNodes.Formatting
{
	internal class SimpleNode : GenericNode
	{
		public SimpleNode(XmlReader reader) : base(reader) { 
			Attributes.DeclareObligatoryAttribute("text");
		}
		public override void Parse(Factory factory, NodeAddDelegate adder)
		{
			StringBuilder buffer = new StringBuilder();
			while (reader.NodeType == XmlNodeType.Text)
			{
				buffer.Append(reader.Value);
				SkipToNext();
			}
			Attributes.SetStringAttribute("text", buffer.ToString());
		}
	}
}
