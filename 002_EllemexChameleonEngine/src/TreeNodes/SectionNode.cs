/*
 * Adds a bold section title whose font size is shifted by the delta from FontSizeHelper, with
 * vertical spacing tied to that final size.
 */
using System.Windows;
using System.Windows.Controls;
using Ellemex.Chameleon.Engine.XmlNodes;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	// ReSharper disable once UnusedMember.Global
	internal class SectionNode : GenericNode
	{
	    public SectionNode(ElementRegistry registry) : base(registry) { }

        protected override XmlNodes.GenericNode CreateReader(System.Xml.XmlReader reader)
        {
            return new XmlNodes.SectionNode(reader);
        }

        protected override void SetupWpfElement(NodeAddDelegate add)
		{
			// A title needs a parent to appear in, so a null adder is an error.
			if (add == null)
                throw new TreeException("adder cannot be null for dynamic content");

			int delta = FontSizeHelper.GetSizeDelta(attributes);

            var label = new TextBlock
            {
                Text = attributes.GetStringAttribute("title"),
                FontWeight = FontWeights.Bold
            };

		    // The delta is added to the TextBlock's default size rather than replacing it.
		    label.FontSize += delta;
			// At a font size of 15, the title gets 10 above and 5 below.
			label.Margin = new Thickness(0.0, 2.0*label.FontSize/3.0, 0.0, label.FontSize/3.0);

            add(label, this); // vertical groups will automatically take care of spacing
		}
	}
}
