/*
 * Lays out the dialog template's content area as a grid. Each child gets its own row in column 1:
 * rtf children get star rows that fill leftover space, others get auto rows. A star spacer row
 * goes above a footnote when no rtf child came before it. The margins of the template's existing
 * children are trimmed before the base setup runs.
 */
using System.Windows.Controls;
using System.Windows;
using System.Xml;

using Ellemex.Chameleon.Engine.Templates;

using Ellemex.Chameleon.Engine.XmlNodes;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	internal class ContentNode : StaticNode
	{
		public ContentNode(ElementRegistry registry, LicenseDialogTemplate template)
			: base(registry, template)
		{ }

		protected override FrameworkElement GetSelf(FrameworkElement template)
		{ return ((LicenseDialogTemplate)template).contentElement; }

		protected override XmlNodes.GenericNode CreateReader(XmlReader reader)
		{
			return new XmlNodes.ContentNode(reader);
		}

		/// <summary>
		/// Set once any rtf child is added and never reset, so later footnotes get no spacer row.
		/// </summary>
		bool StarChildDefined;

		protected override NodeAddDelegate Adder
		{
			get { return AddChild; }
		}

		int AddChild(UIElement element, GenericNode child)
		{
			var grid = (Grid)self;
			Grid.SetColumn(element, 1);
			var childIsRtf = child is RtfNode;
			var childIsFootnote = child is FootnoteNode;

			StarChildDefined |= childIsRtf;
			
			// the height of rtf is dynamic, so insert a spacer
			// with dynamic height above footnote row
			if (childIsFootnote && !StarChildDefined)
			{
				// Example: a text child, then a footnote with no rtf before it, gives rows Auto,
				// Star spacer, Auto, which pushes the footnote to the bottom.
				grid.RowDefinitions.Add(
					new RowDefinition()
					{
						Height = new GridLength(1, GridUnitType.Star), 
					});
			}
			
			// add the row for the element
			var rowHeight = new GridLength(1, childIsRtf ? GridUnitType.Star : GridUnitType.Auto);
			grid.RowDefinitions.Add(
				new RowDefinition()
				{
					Height = rowHeight,
				});
			
			// The row just added is always the last one, so its index is Count - 1.
			Grid.SetRow(element, grid.RowDefinitions.Count - 1);
			
			return grid.Children.Add(element);
		}

		protected override void SetupWpfElement(NodeAddDelegate add)
		{
			TrimContentMargins();
			// base must go at the last operation since this function changes 'add' delegate
			base.SetupWpfElement(add);
		}

		/// <summary>
		/// Zeroes the first child's top margin and the last child's bottom margin; a single child
		/// gets both, and children that are not FrameworkElements are left alone.
		/// </summary>
		void TrimContentMargins()
		{
			var children = ((Panel)self).Children;
			if (children.Count > 0)
			{
				var first = children[0] as FrameworkElement;
				Thickness margin;

				if (first != null)
				{
					margin = first.Margin;
					first.Margin = new Thickness(margin.Left, 0.0, margin.Right, margin.Bottom);
				}

				var last = children[children.Count - 1] as FrameworkElement;

				if (last != null)
				{
					margin = last.Margin;
					last.Margin = new Thickness(margin.Left, margin.Top, margin.Right, 0.0);
				}
			}
		}
	}
}
