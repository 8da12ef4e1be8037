/*
 * Makes a bold XML element into a WPF Bold inline by giving its FormattedTextNode base the two
 * parts it asks for: a BoldNode to read the element and a Bold to hold its children.
 */
using System.Windows.Documents;
using System.Xml;
using Ellemex.Chameleon.Engine.XmlNodes;
using Ellemex.Chameleon.Engine.XmlNodes.Formatting;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	internal class BoldTextNode : FormattedTextNode
	{
		public BoldTextNode(ElementRegistry registry) : base(registry) { }
		protected override XmlNodes.GenericNode CreateReader(XmlReader reader)
		{
			return new BoldNode(reader);
		}
		protected override Inline CreateWpfContainer()
		{
			return new Bold();
		}
	}
}
