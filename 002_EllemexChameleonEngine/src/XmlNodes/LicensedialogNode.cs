/*
 * Parses the licensedialog root, which requires a title and defaults name to licensedialog. Its
 * content must be a content node followed by a footer node, in that order.
 */
using System.Xml;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal class LicensedialogNode : GenericElement
	{
		public static string NodeName = "licensedialog";
		protected override string Name { get { return NodeName; } }
		public LicensedialogNode(XmlReader reader) : base(reader) {
			Attributes.DeclareObligatoryAttribute("title");
			Attributes.DeclareOptionalAttribute("name", "licensedialog");
		}
		protected override void ProcessContent(Factory factory, NodeAddDelegate adder)
		{
			factory.CreateContentNode().Init(reader, adder, factory);
			factory.CreateFooterNode().Init(reader, adder, factory);
		}
	}
}
