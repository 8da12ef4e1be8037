/*
 * Paragraph node that renders its formatted text fragments as inlines of one wrapping TextBlock,
 * which it hands to the add delegate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Ellemex.Chameleon.Engine.XmlNodes.Formatting;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
    internal class ParaNode : FormattedTextContainer
    {
        protected TextBlock self;

        public ParaNode(ElementRegistry registry) : base(registry)
        {
        }

        protected override XmlNodes.GenericNode CreateReader(XmlReader reader)
        {
            return new XmlNodes.ParaNode(reader);
        }

        protected override void SetupWpfElement(NodeAddDelegate add)
        {
            CreatePara();
            add(self, this);
        }

        /// <summary>
        /// Children are appended to self.Inlines, so self must exist before any fragment is added.
        /// </summary>
        protected override InternalAdderDelegate InternalAdd
        {
            get { return self.Inlines.Add; } // text block has inline layout
        }

        protected void CreatePara()
        {
            self = new TextBlock { TextWrapping = TextWrapping.Wrap };
            // The bottom margin is a third of the font size, for example 4 for a 12-unit font.
            self.Margin = new Thickness(0, 0, 0, self.FontSize / 3);

            // Runs after self is assigned, because adding fragments goes through InternalAdd,
            // which reads self.
            InsertFragments();
        }
    }
}
