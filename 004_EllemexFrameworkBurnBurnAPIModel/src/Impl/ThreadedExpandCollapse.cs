using System.ComponentModel;
using System.Threading;
using BurnAPILib;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel.Impl
{
    /// <summary>
    /// Fills a folder's view nodes from its engine nodes while a view shows it, and empties them
    /// when no view does. The view nodes belong to the thread of the view that subscribed.
    /// </summary>
    internal class ThreadedExpandCollapse
    {
        private readonly VXSBurnAPIFolder _folder;
        private Thread _viewThread;
        private SynchronizationContext _viewContext;

        internal ThreadedExpandCollapse(VXSBurnAPIFolder folder)
        {
            _folder = folder;
        }

        internal void Expand()
        {
            _viewThread = Thread.CurrentThread;
            _viewContext = AsyncOperationManager.SynchronizationContext;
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
        /// Shows a node added to the folder while it is expanded. It is added on the view's thread,
        /// as the data thread that calls this may not change the view.
        /// </summary>
        internal void Resume(INode newNode)
        {
            SendOrPostCallback add = state =>
            {
                lock (_folder.SubNodes)
                    _folder.SubNodes.Add(CreateViewNode(newNode));
            };
            if (Thread.CurrentThread == _viewThread) add(null);
            else _viewContext.Post(add, null);
        }

        private VXSNode CreateViewNode(INode node)
        {
            VXS tree = _folder._vxsBapiNodeBase._theTree;
            return node.IsDirectory ? (VXSNode)new VXSBurnAPIFolder(tree, node, _folder) : new VXSBurnAPILeafNode(tree, node, _folder);
        }
    }
}
