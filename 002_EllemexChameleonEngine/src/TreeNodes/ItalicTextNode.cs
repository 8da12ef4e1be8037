/*
 * Italic formatting node: it reads its XML through the italics reader and wraps its content in a
 * WPF Italic inline.
 */
using System.Windows.Documents;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	internal class ItalicTextNode : FormattedTextNode
	{
		public ItalicTextNode(ElementRegistry registry) : base(registry) { }

		protected override XmlNodes.GenericNode CreateReader(System.Xml.XmlReader reader)
		{
			return new XmlNodes.Formatting.ItalicsNode(reader);
		}

		protected override Inline CreateWpfContainer()
		{
			return new Italic();
		}
	}
}
