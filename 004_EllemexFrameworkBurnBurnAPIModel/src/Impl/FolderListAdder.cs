/*
 * Walks a list of disk paths depth first, making each folder an engine directory node and each
 * other path a file node under the current parent, then recursing into the folder's entries with
 * the new node as parent.
 */
using System.Collections.Generic;
using System.IO;
using BurnAPILib;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel.Impl
{
    /// <summary>
    /// Adds files and folders from the disk, folders with all they contain, below an engine node.
    /// </summary>
    internal class FolderListAdder
    {
        private readonly INode _parent;
        private readonly ViewSubscriptions _viewSubscriptions;
        private readonly IEnumerable<string> _paths;
        private readonly DirectoryFillMode _fillMode;

        internal FolderListAdder(INode parent, ViewSubscriptions viewSubscriptions, IEnumerable<string> paths, DirectoryFillMode fillMode)
        {
            _parent = parent;
            _viewSubscriptions = viewSubscriptions;
            _paths = paths;
            _fillMode = fillMode;
        }

        internal void Add()
        {
            Add(_parent, _paths);
        }

        private void Add(INode parent, IEnumerable<string> paths)
        {
            foreach (string path in paths)
            {
                if (Directory.Exists(path))
                {
                    // Trailing separators are trimmed first, so "C:\data\photos\" yields a node
                    // named "photos" rather than an empty name.
                    INode folder = BAPINodeFactory.bapiNodeFactory.CreateDirectoryNode(Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar)));
                    // Contents are added only when the folder node itself was accepted; a refused
                    // folder is skipped along with everything it contains.
                    if (VXSBurnAPIFolder.AddBapiNode(_viewSubscriptions, parent, folder, _fillMode) == NodeError.NODE_ERROR_SUCCESS)
                        Add(folder, Directory.GetFileSystemEntries(path));
                }
                else
                {
                    // Any path that is not an existing folder ends up here, including one that
                    // does not exist.
                    VXSBurnAPIFolder.AddBapiNode(_viewSubscriptions, parent, BAPINodeFactory.bapiNodeFactory.CreateFileNode(path), _fillMode);
                }
            }
        }
    }

    internal class BAPINodeFactory
    {
        /// <summary>
        /// One shared instance; directory nodes get a name and no source path, while file nodes get
        /// their file name plus the full source path.
        /// </summary>
        internal static readonly BAPINodeFactory bapiNodeFactory = new BAPINodeFactory();

        internal INode CreateDirectoryNode(string name)
        {
            return new NodeClass(name, null, true);
        }

        internal INode CreateFileNode(string path)
        {
            return new NodeClass(Path.GetFileName(path), path, false);
        }
    }
}
