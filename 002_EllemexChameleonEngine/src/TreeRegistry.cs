/*
 * Adds a settable root to the element lookup; R must derive from T, so the root is also a valid
 * element type. ElementRegistry fixes these to GenericNode and RootNode, giving each dialog its
 * element table and its root node.
 */
using Ellemex.Chameleon.Engine.InterfaceDef;
using Ellemex.Chameleon.Engine.XmlNodes;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine
{
    class TreeRegistry<T, R>:
        DictionaryWrapper<T>
        where T : class
        where R : T
    {
        internal R root
        {
            get;
            set;
        }
    }
    
    class ElementRegistry:
        TreeRegistry<TreeNodes.GenericNode, RootNode>
    {
    }
}
