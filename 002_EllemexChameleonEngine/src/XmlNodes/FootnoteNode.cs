/*
 * Declares the footnote's attributes: a required read-only mark and an optional read-only style
 * with no default. Reading the content is left to FormattedTextContainerNode.
 */
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
    class FootnoteNode : FormattedTextContainerNode
    {
        public static string NodeName = "footnote";

        protected override string Name
        {
            get { return NodeName; }
        }

        public FootnoteNode(XmlReader reader)
            : base(reader)
        {
            Attributes.DeclareObligatoryAttribute("mark");
            Attributes.DeclareOptionalAttribute("style");
        }
    }
}
