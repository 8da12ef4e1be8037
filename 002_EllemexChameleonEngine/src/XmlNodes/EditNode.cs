/*
 * Declares the "edit" element's attributes. The key is required and read-only; text and label are
 * optional, have no default and are modifiable.
 */
using Ellemex.Chameleon.Engine.TreeNodes;
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
    class EditNode : LeafNode
    {
        public static string NodeName = "edit";

        protected override string Name
        {
            get { return NodeName; }
        }

        public EditNode(XmlReader reader)
            : base(reader)
        {
            Attributes.DeclareObligatoryAttribute("key");
            Attributes.DeclareOptionalAttribute("text", false);
            Attributes.DeclareOptionalAttribute("label", false);
        }
    }
}
