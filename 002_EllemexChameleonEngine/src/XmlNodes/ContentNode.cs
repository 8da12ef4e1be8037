/*
 * Builds child nodes for a "content" element. Each child name is dispatched to the matching
 * factory method, and each node then initializes itself from the reader. The order is enforced: a
 * footnote must be the last child and a section must not be. Any other element name is a parse
 * error.
 */
using Ellemex.Chameleon.Engine.TreeNodes;
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
    class ContentNode : GenericElement
    {
        public static string NodeName = "content";

        public ContentNode(XmlReader reader)
            : base(reader)
        {
        }

        protected override string Name
        {
            get { return NodeName; }
        }

        protected override void ProcessContent(Factory factory, NodeAddDelegate adder)
        {
            TreeNodes.GenericNode node;
            bool foundfootnote = false;
            bool foundsection = false;
            while (reader.IsStartElement())
            {
                // The check runs on the next child after a footnote. For para, footnote, para it
                // fails when the second para appears.
                if (foundfootnote)
                {
                    ThrowParserException("Footnote should be the last content item");
                }

                // Both flags are overwritten for every child, so they describe only the latest
                // one. For para, section the check after the loop fails; for section, para it
                // passes.
                foundsection = reader.Name == SectionNode.NodeName;
                foundfootnote = reader.Name == FootnoteNode.NodeName;

                // Reset each pass so the guard below never re-initializes the previous child's
                // node when the name matches nothing.
                node = null;

                if (reader.Name == ParaNode.NodeName)
                {
                    node = factory.CreateParaNode();
                }
                else if (reader.Name == RtfNode.NodeName)
                {
                    node = factory.CreateRtfNode();
                }
                else if (reader.Name == ChoiceNode.NodeName)
                {
                    node = factory.CreateChoiceNode();
                }
                else if (reader.Name == ProgressNode.NodeName)
                {
                    node = factory.CreateProgressNode();
                }
                else if (reader.Name == EditNode.NodeName)
                {
                    node = factory.CreateEditNode();
                }
                else if (reader.Name == CheckNode.NodeName)
                {
                    node = factory.CreateCheckNode();
                }
                else if (reader.Name == FootnoteNode.NodeName)
                {
                    node = factory.CreateFootnoteNode();
                }
                else if (reader.Name == SectionNode.NodeName)
                {
                    node = factory.CreateSectionNode();
                }
                else if (reader.Name == ActionNode.NodeName)
                {
                    node = factory.CreateActionNode();
                }
                else
                {
                    ThrowParserException("Illegal child element type: " + reader.Name);
                }
                if (node != null)
                {
                    node.Init(reader, adder, factory);
                }
            }
            // An empty content element passes both order checks.
            if (foundsection)
            {
                ThrowParserException("Last content item cannot be a section");
            }
        }
    }
}
