/*
 * Declares the para element, which has an optional style attribute and a body of mixed formatted
 * text.
 */
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal class ParaNode : FormattedTextContainerNode
	{
		public static string NodeName = "para";
		protected override string Name { get { return NodeName; } }
		public ParaNode(XmlReader reader) : base(reader) {
			Attributes.DeclareOptionalAttribute("style");			
		}
	}
}
