/*
 * Describes a "choice" element with a required key, an optional read-only style and a modifiable
 * selected-key. Its content may start with a single para followed by any number of item elements;
 * any other child is rejected.
 */
using Ellemex.Chameleon.Engine.TreeNodes;
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
    class ChoiceNode : GenericElement
    {
        public static string NodeName = "choice";

        protected override string Name
        {
            get { return NodeName; }
        }

        protected override void ProcessContent(Factory factory, NodeAddDelegate adder)
        {
            // Only the first child is checked for para, so a para after an item reaches the item
            // loop and is rejected.
            if (reader.Name == ParaNode.NodeName)
            {
                factory.CreateParaNode().Init(reader, adder, factory);
            }
            // Stops at the first node that is not a start element, such as the closing tag. Each
            // Init must move the reader past its element, or the same item would be read again.
            while (reader.IsStartElement())
            {
                if (reader.Name == ItemNode.NodeName)
                {
                    factory.CreateItemNode().Init(reader, adder, factory);
                }
                else
                {
                    ThrowParserException("Illegal child element type: " + reader.Name);
                }
            }
        }

        public ChoiceNode(XmlReader reader)
            : base(reader)
        {
            Attributes.DeclareObligatoryAttribute("key");
            Attributes.DeclareOptionalAttribute("style");
            Attributes.DeclareOptionalAttribute("selected-key", false);
        }
    }
}
