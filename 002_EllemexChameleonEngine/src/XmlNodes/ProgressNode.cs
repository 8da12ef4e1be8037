/*
 * Declares the empty progress element. It requires a key and has a double value defaulting to 0,
 * an optional label, and a bool indeterminate defaulting to false.
 */
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal class ProgressNode : LeafNode
	{
		public static string NodeName = "progress";
		protected override string Name { get { return NodeName; } }
		public ProgressNode(XmlReader reader) : base(reader) {
			Attributes.DeclareObligatoryAttribute("key");
			Attributes.DeclareOptionalAttribute("value", typeof(double), "0", false);
			Attributes.DeclareOptionalAttribute("label", false);
			Attributes.DeclareOptionalAttribute("indeterminate", typeof(bool), "false", false);
		}
	}
}
