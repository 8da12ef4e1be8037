/*
 * Parses the progressdialog root, which requires a title and defaults name to progressdialog. Its
 * content must be exactly one progress element, read through the factory.
 */
using System.Xml;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal class ProgressdialogNode : GenericElement
	{
		public static string NodeName = "progressdialog";
		protected override string Name { get { return NodeName; } }
		public ProgressdialogNode(XmlReader reader) : base(reader) {
			Attributes.DeclareObligatoryAttribute("title");
			Attributes.DeclareOptionalAttribute("name", "progressdialog");
		}
		protected override void ProcessContent(Factory factory, NodeAddDelegate adder)
		{
			factory.CreateProgressNode().Init(reader, adder, factory);
		}
	}
}
