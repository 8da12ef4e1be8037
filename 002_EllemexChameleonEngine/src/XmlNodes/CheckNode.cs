/*
 * Declares the "check" element's attributes. The key is required and read-only, and label is
 * required but modifiable. The state is a modifiable CheckState defaulting to "unchecked", and
 * is3state is a read-only boolean defaulting to "false".
 */
using Ellemex.Chameleon.Engine.TreeNodes;
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
    class CheckNode : LeafNode
    {
        public static string NodeName = "check";

        protected override string Name
        {
            get { return NodeName; }
        }

        public CheckNode(XmlReader reader)
            : base(reader)
        {
            Attributes.DeclareObligatoryAttribute("key");
            Attributes.DeclareOptionalAttribute("state", typeof(CheckState), "unchecked", false);
            Attributes.DeclareObligatoryAttribute("label", false);
            Attributes.DeclareOptionalAttribute("is3state", typeof(bool), "false");
        }
    }
}
