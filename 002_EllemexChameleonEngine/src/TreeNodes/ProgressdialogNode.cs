/*
 * Places a progress dialog's children in the template's StackPanel, one below another, with Esc
 * closing the window and the window's height following its content.
 */
using Ellemex.Chameleon.Engine.CustomControls;
using Ellemex.Chameleon.Engine.InterfaceDef;
using Ellemex.Chameleon.Engine.Templates;
using Ellemex.Chameleon.Engine.XmlNodes;
using System.Xml;
using System.Windows;
using System.Windows.Controls;

namespace Ellemex.Chameleon.Engine.TreeNodes {
	internal class ProgressdialogNode : WindowRootNode {
		private StackPanel container;

		public ProgressdialogNode(ElementRegistry registry, ProgressDialogTemplate template, DialogCallbacks callbacks)
			: base(registry, template, callbacks) {
			this.container = template.container;

			this.CloseOnEsc = true;
			this.SizeToContent = SizeToContent.Height;
		}

		protected override XmlNodes.GenericNode CreateReader(System.Xml.XmlReader reader) {
			return new XmlNodes.ProgressdialogNode(reader);
		}

		protected override NodeAddDelegate Adder {
			get { return RootAdderFunc; }
		}

		private int RootAdderFunc(UIElement e, GenericNode n) {
			// Left and right margins stay, while top and bottom become 0, so an ActionNode
			// button's (0,4,0,4) becomes (0,0,0,0); the cast throws for an element that is not a
			// FrameworkElement.
			var fe = (FrameworkElement)e;
			fe.Margin = new Thickness(fe.Margin.Left, 0, fe.Margin.Right, 0);
			return container.Children.Add(e);
		}
	}
}
