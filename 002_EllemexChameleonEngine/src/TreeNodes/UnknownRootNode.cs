using System.Xml;
using XmlUnknownRootNode = Ellemex.Chameleon.Engine.XmlNodes.UnknownRootNode;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
    // This node is used when Chameleon XML document's root element is unknown.
	internal class UnknownRootNode : RootNode
	{
		/// <summary>
		/// There is no template and no callbacks, so the root has no element and open and close
		/// notifications go nowhere.
		/// </summary>
		public UnknownRootNode(ElementRegistry registry) : base(registry, null, null) { }

        protected override XmlNodes.GenericNode CreateReader(XmlReader reader)
        {
            return new XmlUnknownRootNode(reader);
        }

        /// <summary>
        /// Empty on purpose, so nothing is added to the tree.
        /// </summary>
        protected override void SetupWpfElement(NodeAddDelegate add)
		{
		}
	}
}
