/*
 * Base for input nodes that show an optional clickable label above or to the left of their WPF
 * element. A subclass builds its element and passes it to Wrap, which reads the "label" attribute,
 * creates the label and places both in a two-column grid; the grid is what the caller puts into
 * the layout. Later "label" updates only toggle visibility and text on the existing label, so Wrap
 * must run before any update, and Vertical must be set before Wrap because layout and padding are
 * fixed there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ellemex.Chameleon.Engine.CustomControls;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
    internal abstract class LabelledNode : ActiveNode
    {
        private ClickableLabel label;

        // container is either label + content, respectively vertical aligned above or horizontally left of self
        private FrameworkElement container;

        private bool hasLabel;
        protected bool Vertical = true;
        /// <summary>
        /// Converter used only in horizontal layout to derive the label's maximum width from the
        /// grid's actual width.
        /// </summary>
        private LabelColumnFromTotal labelColumnFromTotal = new LabelColumnFromTotal();

        public LabelledNode(ElementRegistry registry, AttributeChangeCallback callback) : base(registry, callback)
        {
        }

        public override void UpdateWpfElement(string attributeName, string attributeValue)
        {
            if (attributeName == "label")
            {
                // A null value counts as empty and hides the label.
                UpdateLabel(attributeValue ?? "");
            }
            else
            {
                base.UpdateWpfElement(attributeName, attributeValue);
            }
        }

        private void CreateLabel(string content, UIElement target)
        {
            label = new ClickableLabel
            {
                Text = content.Trim(),
                VerticalAlignment = VerticalAlignment.Center,
                Padding = Vertical ? new Thickness(0, 2, 2, 2) : new Thickness(0, 0, 2, 2),
                Target = target,
            };

            // Clicking the label moves keyboard focus to the wrapped element.
            label.Click += (s, e) => target.Focus();
        }

        private void CreateContainer(FrameworkElement label, FrameworkElement content)
        {
            var grid = new Grid {Margin = new Thickness(0, 5, 0, 5)};
            // SharedSizeGroup lets label columns of sibling grids take the same width when an
            // ancestor enables Grid.IsSharedSizeScope.
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto), SharedSizeGroup = "LabelColumn"});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
            grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});

            if (!hasLabel)
            {
                // don't pollute layout with label
                label.Visibility = Visibility.Collapsed;
            }

            // The label is always added, even when collapsed, so a later update can show it
            // without rebuilding the grid.
            grid.Children.Add(label);
            grid.Children.Add(content);

            container = grid;

            // Vertical puts the label in row 0 and the content in row 1, both spanning two
            // columns; horizontal keeps both in row 0, with the label in column 0 and the content
            // in column 1.
            if (Vertical)
            {
                Grid.SetColumnSpan(label, 2);
                Grid.SetRow(content, 1);
                Grid.SetColumn(content, 0);
                Grid.SetColumnSpan(content, 2);
            }
            else
            {
                // Binds the label's MaxWidth to the grid's ActualWidth through the converter, so a
                // long label cannot take over the row.
                label.SetBinding(FrameworkElement.MaxWidthProperty, 
                                 new Binding("ActualWidth")
                                 {
                                     Source = container, 
                                     Converter = labelColumnFromTotal 
                                 });

                // explicit padding as right alignment doesn't seem to work on a grid cell leader content
                var m = content.Margin;
                content.Margin = new Thickness(m.Left + 8, m.Top, m.Right, m.Bottom);

                Grid.SetRowSpan(label, 1);
                Grid.SetRow(content, 0);
                Grid.SetColumn(content, 1);
                Grid.SetColumnSpan(content, 1);
            }
        }

        protected FrameworkElement Wrap(FrameworkElement self)
        {
            // due to layout inheritance on user control level this would only reasonably work on the outermost 
            // global dialog user control - thus, the label replaces the whole root node user control.
            var label = attributes.GetStringAttribute("label") ?? "";
            // A missing or empty label gives hasLabel false, and the label is then created but
            // collapsed.
            hasLabel = label != "";

            CreateLabel(label, self);
            CreateContainer(this.label, self);
            return container;
        }

        private void UpdateLabel(string content)
        {
            // For example, going from "" to " Name " makes the label visible with the text "Name";
            // a whitespace-only value counts as non-empty, so it shows an empty label.
            bool next = content != "";
            if (hasLabel != next) // only touch physical elements if required
            {
                this.hasLabel = next;
                this.label.Visibility = hasLabel ? Visibility.Visible : Visibility.Collapsed;
            }
            this.label.Text = content.Trim();
        }
    }
}
