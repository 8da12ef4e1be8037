/*
 * Base for root nodes shown as windows. After the base class sets up the WPF element, it moves the
 * element's Width and Height into properties and reads the title attribute. Close requests go to
 * the dialog callbacks, if any are given.
 */
using System.Windows;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	internal abstract class WindowRootNode : RootNode
	{
		public double Width { get; protected set; }
		public double Height { get; protected set; }
		public string Title { get; protected set; }
		public CloseRequestCallback NotifyCloseRequest { get; protected set; }
		public bool CloseOnEsc { get; protected set; }
		public SizeToContent SizeToContent { get; protected set; }
		public new Thickness Margin	{ get { return this.self.Margin; } set { this.self.Margin = value; } }			

		internal WindowRootNode(ElementRegistry registry, FrameworkElement template, DialogCallbacks callbacks)
			: base(registry, template, callbacks) {
			// With null callbacks, NotifyCloseRequest stays null, so code that calls it must check
			// for null first.
			this.NotifyCloseRequest = callbacks == null ? null : new CloseRequestCallback(callbacks.CloseRequested);
			SizeToContent = SizeToContent.Manual;
		}		

		protected override void SetupWpfElement(NodeAddDelegate add)
		{
			base.SetupWpfElement(add);
			ReadWindowParameters();
		}

		private void ReadWindowParameters()
		{
			Width = this.self.Width; Height = this.self.Height;
			// NaN size, zero minimums and infinite maximums take every limit off the element's
			// size. The authored size is kept only in Width and Height.
			this.self.Width = double.NaN; this.self.Height = double.NaN;
			this.self.MinWidth = 0; this.self.MinHeight = 0;
			this.self.MaxWidth = double.PositiveInfinity;
			this.self.MaxHeight = double.PositiveInfinity;
			Title = attributes.GetStringAttribute("title");
		}
	}
}
