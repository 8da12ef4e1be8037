/*
 * Declares the b element, which has no attributes of its own. FormattedTextContainerNode parses
 * its mixed content.
 */
using System.Xml;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.XmlNodes.Formatting
{
	internal class BoldNode : FormattedTextContainerNode
	{
		public static string NodeName = "b";
		protected override string Name { get { return NodeName; } }
		public BoldNode(XmlReader reader) : base(reader) { }
	}
}
