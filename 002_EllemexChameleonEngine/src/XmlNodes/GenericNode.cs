/*
 * Base for XML element readers: each keeps the XmlReader and an Attributes set read from it, with
 * "key" always allowed, and subclasses implement Parse.
 */
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes {
	internal abstract class GenericNode {
		protected Attributes Attributes;

		protected XmlReader reader;

		public abstract void Parse(TreeNodes.Factory factory, TreeNodes.NodeAddDelegate adder);

		public GenericNode(XmlReader reader) {
			this.reader = reader;

			Attributes = new Attributes(reader);
			Attributes.DeclareOptionalAttribute("key");
		}

		/// <summary>
		/// Steals the attributes away from this instance and gives you
		/// a shiny interface to them.
		/// </summary>
		public Attributes DetachAttributes() {
			var a = Attributes;
			a.FinishReading();
			// The field is cleared so the caller becomes the only holder of the finished attribute
			// set.
			Attributes = null;
			return a;
		}

		protected void SkipToNext() {
			reader.Read();
		}

		protected void ThrowParserException(string s) {
			// The message cites the reader's current line and position.
			var ino = reader as IXmlLineInfo;
			throw new ParserException(string.Format(
				"Parsing failed at line {0}, char {1}: {2}", ino.LineNumber, ino.LinePosition, s));
		}

	}
}
