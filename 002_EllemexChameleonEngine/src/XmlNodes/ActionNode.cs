/*
 * Declares the attributes of an "action" element. The attributes key, title and text are required
 * and read-only after parsing. The attributes enabled (boolean, default "true"), image-id and
 * image-source are optional and can still be changed through Modify calls.
 */
using System.Xml;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
    class ActionNode : LeafNode
    {
        public static string NodeName = "action";

        protected override string Name
        {
            get { return NodeName; }
        }

        public ActionNode(XmlReader reader)
            : base(reader)
        {
            Attributes.DeclareObligatoryAttribute("key");
            Attributes.DeclareObligatoryAttribute("title");
            Attributes.DeclareObligatoryAttribute("text");
            Attributes.DeclareOptionalAttribute("enabled", typeof(bool), "true", false);
            Attributes.DeclareOptionalAttribute("image-id", false);
            Attributes.DeclareOptionalAttribute("image-source", false);
        }

    }
}
