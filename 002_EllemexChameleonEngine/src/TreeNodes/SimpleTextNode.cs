/*
 * Formatted text node for plain text: its inline is one Run holding the 'text' attribute, parsed
 * by the XML formatting simple-node reader.
 */
using System.Windows.Documents;
using XmlFormattingSimpleNode = Ellemex.Chameleon.Engine.XmlNodes.Formatting.SimpleNode;
using XmlReader = System.Xml.XmlReader;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	// ReSharper disable once UnusedMember.Global
	internal class SimpleTextNode : FormattedTextNode
	{
		public SimpleTextNode(ElementRegistry registry) : base(registry) { }

		protected override XmlNodes.GenericNode CreateReader(XmlReader reader)
		{
			return new XmlFormattingSimpleNode(reader);
		}

		protected override Inline CreateWpfContainer()
		{
            return new Run(attributes.GetStringAttribute("text"));
		}
	}
}
