/*
 * Parses one named XML element in three steps. It checks the opening tag and reads its attributes,
 * lets the subclass parse the content, then checks and consumes the matching end tag. Empty comes
 * from the opening tag and turns the later two steps into no-ops.
 */
using System.Xml;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal abstract class GenericElement : GenericNode
	{
		public GenericElement(XmlReader reader) : base(reader) { }
		protected abstract string Name { get; }
		public override void Parse(Factory factory, NodeAddDelegate adder)
		{
			ReadOpeningElement();
			// A self-closing element has no content; the reader already sits on its next sibling.
			if (!Empty) ProcessContent(factory, adder);
			ReadClosingElement();
		}
		private bool Empty = false;
		private void ReadOpeningElement()
		{
			if (reader.EOF || reader.NodeType != XmlNodeType.Element || !reader.IsStartElement() || reader.Name != Name)
			{
				ThrowParserException(Name + " XML element expected");
			}
			Empty = reader.IsEmptyElement;
			Attributes.ParseAttributes();
			SkipToNext();			
		}
		private void ReadClosingElement()
		{
			if (Empty) return;
			// Throws when content parsing stopped on a start tag or on an end tag with a different
			// name.
			if (reader.EOF || reader.IsStartElement() || reader.Name != Name)
			{
				ThrowParserException("closing " + Name + " element expected");
			}
			SkipToNext();
		}
		protected abstract void ProcessContent(Factory factory, NodeAddDelegate adder);		
	}
}
