using BurnAPILib;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel.Impl
{
    /// <summary>
    /// What folder and file nodes share: the engine node behind a view node, its name, path and parent.
    /// </summary>
    internal class VXSBurnAPINodeBase
    {
        internal VXS _theTree;
        internal INode _bapiNode;
        private readonly VXSNode _owner;
        private readonly VXSFolderNode _parent;

        internal VXSBurnAPINodeBase(VXSNode owner, VXS tree, INode bapiNode, VXSFolderNode parent)
        {
            _owner = owner;
            _theTree = tree;
            _bapiNode = bapiNode;
            _parent = parent;
            owner.Name = bapiNode.Name;
            owner.Source = bapiNode.SourcePath;
            owner.Size = bapiNode.Size;
        }

        internal VXSLabelError Rename(string newName)
        {
            NodeError error = _bapiNode.SetName(newName);
            if (error == NodeError.NODE_ERROR_SUCCESS)
                _owner.Name = newName;
            return BurnAPINodeErrorToVXSLabelError(error);
        }

        internal string Path
        {
            get { return CreateVirtualPath(_bapiNode); }
        }

        internal VXSFolderNode Parent
        {
            get { return _parent; }
        }

        internal string SourcePath
        {
            get { return _bapiNode.SourcePath; }
        }

        /// <summary>
        /// Takes the node out of the compilation and out of its parent's view.
        /// </summary>
        internal void Detach()
        {
            _bapiNode.Remove();
            if (_parent != null)
                _parent.SubNodes.Remove(_owner);
        }

        internal static VXSLabelError BurnAPINodeErrorToVXSLabelError(NodeError error)
        {
            return error == NodeError.NODE_ERROR_SUCCESS ? VXSLabelError.Success : VXSLabelError.NameCollision;
        }

        /// <summary>
        /// The path inside the compilation, from the root: "/" for the root, "/a/b" below it.
        /// </summary>
        internal static string CreateVirtualPath(INode node)
        {
            string path = "";
            for (; node != null && node.ParentNode != null; node = node.ParentNode)
                path = "/" + node.Name + path;
            return path == "" ? "/" : path;
        }
    }

    /// <summary>
    /// A file of the compilation; DummyNode stands in a collapsed folder that has content.
    /// </summary>
    internal class VXSBurnAPILeafNode : VXSNode
    {
        internal static readonly VXSNode DummyNode = new VXSNode();

        internal VXSBurnAPINodeBase _vxsBapiNodeBase;

        internal VXSBurnAPILeafNode(VXS tree, INode bapiNode, VXSFolderNode parent)
        {
            _vxsBapiNodeBase = new VXSBurnAPINodeBase(this, tree, bapiNode, parent);
        }

        public override void Detach()
        {
            _vxsBapiNodeBase.Detach();
        }
    }
}
