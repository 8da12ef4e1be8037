/*
 * Parses the br element, which allows no content. Because ProcessContent reads nothing, a br with
 * children fails at the closing-tag check.
 */
using System.Xml;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.XmlNodes.Formatting
{
	internal class BreakNode : GenericElement
	{
		public static string NodeName = "br";
		protected override string Name { get { return NodeName; } }
		public BreakNode(XmlReader reader) : base(reader) { }		
		protected override void ProcessContent(Factory factory, NodeAddDelegate adder) { }
	}
}
