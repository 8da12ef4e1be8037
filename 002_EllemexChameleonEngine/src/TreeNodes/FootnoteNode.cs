/*
 * Lays out a footnote as a two-column grid, with the mark text on the left and the paragraph built
 * by ParaNode on the right, and hands only that grid to the adder.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;


namespace Ellemex.Chameleon.Engine.TreeNodes
{
    internal class FootnoteNode : ParaNode
    {
        Grid container;

        public FootnoteNode(ElementRegistry registry) : base(registry)
        {
        }

        protected override XmlNodes.GenericNode CreateReader(System.Xml.XmlReader reader)
        {
            return new XmlNodes.FootnoteNode(reader);
        }

        protected override void SetupWpfElement(NodeAddDelegate add)
        {
            CreatePara();
            // The paragraph's margin is cleared so that spacing comes from the grid alone.
            self.Margin = new Thickness(0);
            TextBlock mark = CreateMark();
            CreateContainer(mark);
            add(container, this);
        }

        TextBlock CreateMark()
        {
            TextBlock mark = new TextBlock();
            mark.Text = attributes.GetStringAttribute("mark");
            return mark;
        }

        void CreateContainer(TextBlock mark)
        {
            container = new Grid();
            // The -10 left margin pulls the grid left by exactly the width of the 10-pixel mark
            // column, so the mark hangs outside and the text starts where the grid would otherwise
            // begin.
            container.Margin = new Thickness(-10, 5, 0, 5);

            container.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(10, GridUnitType.Pixel),
            });

            // The star column gives the paragraph all the remaining width.
            container.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star),
            });

            Grid.SetColumn(mark, 0);
            Grid.SetColumn(self, 1);

            // self is added to this grid, so it must not already belong to another parent.
            container.Children.Add(mark);
            container.Children.Add(self);
        }
    }
}
