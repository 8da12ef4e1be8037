/*
 * Makes a br XML element into a WPF LineBreak inline by giving its FormattedTextNode base a
 * BreakNode reader and a LineBreak container. The break holds no children.
 */
using System.Windows.Documents;
using System.Xml;
using Ellemex.Chameleon.Engine.XmlNodes;
using Ellemex.Chameleon.Engine.XmlNodes.Formatting;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	internal class TextBreakNode : FormattedTextNode
	{
		public TextBreakNode(ElementRegistry registry) : base(registry) { }
		protected override XmlNodes.GenericNode CreateReader(XmlReader reader)
		{
			return new BreakNode(reader);
		}
		protected override Inline CreateWpfContainer()
		{
			return new LineBreak();
		}
	}
}
