/*
 * Declares the "button" element's attributes. The key is required and read-only. The attributes
 * text, style (default "default"), enabled (boolean, default "true"), image-id and image-source
 * are optional and modifiable, while the boolean "default" (default "false") is read-only.
 */
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
    class ButtonNode : LeafNode
    {
        public static string NodeName = "button";

        protected override string Name
        {
            get { return NodeName; }
        }

        public ButtonNode(XmlReader reader)
            : base(reader)
        {
            Attributes.DeclareObligatoryAttribute("key");
            Attributes.DeclareOptionalAttribute("text", false);
            Attributes.DeclareOptionalAttribute("style", "default", false);
            Attributes.DeclareOptionalAttribute("enabled", typeof(bool), "true", false);
            Attributes.DeclareOptionalAttribute("default", typeof(bool), "false");
            Attributes.DeclareOptionalAttribute("image-id", false);
            Attributes.DeclareOptionalAttribute("image-source", false);
        }

    }
}
