/*
 * Declares the empty rtf element, which requires a source attribute and may also carry a label.
 */
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal class RtfNode : LeafNode
	{
		public static string NodeName = "rtf";
		protected override string Name { get { return NodeName; } }
		public RtfNode(XmlReader reader) : base(reader) {
			Attributes.DeclareObligatoryAttribute("source");
			Attributes.DeclareOptionalAttribute("label");
		} 
	}
}
