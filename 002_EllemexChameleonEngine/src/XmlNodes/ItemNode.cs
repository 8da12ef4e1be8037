/*
 * Declares the item element, which requires a key attribute and holds mixed formatted text.
 */
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal class ItemNode : FormattedTextContainerNode
	{
		public static string NodeName = "item";
		protected override string Name { get { return NodeName; } }
		public ItemNode(XmlReader reader) : base(reader) {
			Attributes.DeclareObligatoryAttribute("key");
		}
	}
}
