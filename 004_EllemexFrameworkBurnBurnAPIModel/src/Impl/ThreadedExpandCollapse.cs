using BurnAPILib;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel.Impl
{
    /// <summary>
    /// Fills a folder's view nodes from its engine nodes while a view shows it, and empties them
    /// when no view does.
    /// </summary>
    internal class ThreadedExpandCollapse
    {
        private readonly VXSBurnAPIFolder _folder;

        internal ThreadedExpandCollapse(VXSBurnAPIFolder folder)
        {
            _folder = folder;
        }

        internal void Expand()
        {
            lock (_folder.SubNodes)
            {
                foreach (INode child in _folder._vxsBapiNodeBase._bapiNode.Children)
                    _folder.SubNodes.Add(CreateViewNode(child));
            }
        }

        internal void Collapse()
        {
            lock (_folder.SubNodes)
                _folder.SubNodes.Clear();
        }

        /// <summary>
        /// Shows a node added to the folder while it is expanded.
        /// </summary>
        internal void Resume(INode newNode)
        {
            lock (_folder.SubNodes)
                _folder.SubNodes.Add(CreateViewNode(newNode));
        }

        private VXSNode CreateViewNode(INode node)
        {
            VXS tree = _folder._vxsBapiNodeBase._theTree;
            return node.IsDirectory ? (VXSNode)new VXSBurnAPIFolder(tree, node, _folder) : new VXSBurnAPILeafNode(tree, node, _folder);
        }
    }
}
