/*
 * Inline hyperlink node that hands its href attribute to a navigate callback instead of letting
 * WPF navigate.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using Ellemex.Chameleon.Engine.XmlNodes.Formatting;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
    internal class LinkNode : FormattedTextNode
    {
        private NavigateCallback activated;
        private string href;

        public LinkNode(ElementRegistry registry, NavigateCallback activated) : base(registry)
        {
            this.activated = activated;
        }

        protected override XmlNodes.GenericNode CreateReader(System.Xml.XmlReader reader)
        {
            return new XmlNodes.Formatting.LinkNode(reader);
        }

        protected override Inline CreateWpfContainer()
        {
            // The href is read once, when the inline is created.
            href = attributes.GetStringAttribute("href");

            var self = new Hyperlink();
            // The address set here is never opened by this handler; only href is passed to the
            // callback.
            self.NavigateUri = new Uri("http://www.ellemex.com");
            self.RequestNavigate += (s, e) =>
            {
                if (activated != null) activated(href);
                // Marking the event handled stops any further navigation handling of the click.
                e.Handled = true;
            };
            return self;
        }
    }
}
