/*
 * Declares the empty section element, which requires a title and has a fontsize defaulting to
 * normal.
 */
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal class SectionNode : LeafNode
	{
		public static string NodeName = "section";
		protected override string Name { get { return NodeName; } }
		public SectionNode(XmlReader reader) : base(reader) {
			Attributes.DeclareObligatoryAttribute("title");
			Attributes.DeclareOptionalAttribute("fontsize", "normal");
		}
	}
}
