/*
 * Declares the i element, which has no attributes. FormattedTextContainerNode parses its mixed
 * content.
 */
using System.Xml;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.XmlNodes.Formatting
{
	internal class ItalicsNode : FormattedTextContainerNode
	{
		public static string NodeName = "i";
		protected override string Name { get { return NodeName; } }
		public ItalicsNode(XmlReader reader) : base(reader) { }
	}
}
