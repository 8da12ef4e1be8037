/*
 * Routes the footer's children into the license dialog template. Check nodes go into the
 * template's bottom check panel, and every other child goes into the buttons element, which serves
 * as this node's own element.
 */
using System.Windows.Controls;

using Ellemex.Chameleon.Engine.Templates;
using Ellemex.Chameleon.Engine.XmlNodes;


namespace Ellemex.Chameleon.Engine.TreeNodes
{
    internal class FooterNode : StaticNode
    {
        Panel checkContainer;

        public FooterNode(ElementRegistry registry, LicenseDialogTemplate template)
            : base(registry, template)
        {
            // Taken from the template once, at construction.
            checkContainer = template.bottomCheck;
        }

        override protected System.Windows.FrameworkElement GetSelf(System.Windows.FrameworkElement template)
        {
            return ((LicenseDialogTemplate)template).buttonsElement;
        }

        protected override NodeAddDelegate Adder { get { return AddChild; } }

        protected override XmlNodes.GenericNode CreateReader(System.Xml.XmlReader reader)
        {
            return new XmlNodes.FooterNode(reader);
        }

        /// <summary>
        /// Returns the index the element received in whichever panel took it; for non-check nodes,
        /// self must be a Panel.
        /// </summary>
        int AddChild(System.Windows.UIElement element, GenericNode node)
        {
            Panel container;
        
            if (node is CheckNode)
            {
                container = checkContainer;
            }
            else
            {
                container = (Panel)this.self;
            }
            
            return container.Children.Add(element);
        }
    }
}
