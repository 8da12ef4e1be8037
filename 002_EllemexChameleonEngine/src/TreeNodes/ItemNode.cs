/*
 * Paragraph node for an item: setup gets its key through GetObligatoryKey with `item', builds the
 * paragraph, clears its margin and hands it to the parent's add delegate.
 */
using System.Windows;
using System.Xml;

using Ellemex.Chameleon.Engine.InterfaceDef;

namespace Ellemex.Chameleon.Engine.TreeNodes
{	
	internal class ItemNode : ParaNode
	{
		public ElementKey key { get; private set; }

		public ItemNode(ElementRegistry registry) : base(registry) { }

		protected override XmlNodes.GenericNode CreateReader(XmlReader reader)
		{
			return new XmlNodes.ItemNode(reader);
		}

		protected override void SetupWpfElement(NodeAddDelegate add)
		{
			key = GetObligatoryKey("item");
			CreatePara();
			self.Margin = new Thickness(0);
			add(self, this);
		}
	}
}
