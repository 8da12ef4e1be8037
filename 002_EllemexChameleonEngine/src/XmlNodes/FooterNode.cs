/*
 * Reads a footer's children: at most one leading check element, then any number of buttons. The
 * loop stops at the first node whose name is not "button", and no error is raised here for other
 * elements.
 */
using Ellemex.Chameleon.Engine.TreeNodes;
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
    class FooterNode : GenericElement
    {
        public static string NodeName = "footer";

        public FooterNode(XmlReader reader)
            : base(reader)
        {
        }

        protected override string Name
        {
            get { return NodeName; }
        }

        protected override void ProcessContent(Factory factory, NodeAddDelegate adder)
        {
            if (reader.Name == CheckNode.NodeName)
            {
                factory.CreateCheckNode().Init(reader, adder, factory);
            }
            while (reader.Name == ButtonNode.NodeName)
            {
                factory.CreateButtonNode().Init(reader, adder, factory);
            }
        }
    }
}
