using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// The virtual file tree of a data compilation.
    /// </summary>
    public abstract class VXS
    {
    }

    /// <summary>
    /// A file or folder of the tree as the views show it.
    /// </summary>
    public class VXSNode
    {
        public string Name { get; set; }
        public string Source { get; set; }
        public long Size { get; set; }
        public object Descriptor { get; set; }
        public bool IsSelected { get; set; }
    }

    public abstract class VXSFolderNode : VXSNode
    {
        public abstract VXSLabelError Rename(string newName);
        public abstract string Path { get; }
        public abstract VXSFolderNode Parent { get; }
        public abstract string SourcePath { get; }
        public abstract void Detach();
        public abstract VXSNodeList SubNodes { get; }
        public abstract VXSLabelError AddNewFolder(string folderName, DirectoryFillMode fillMode);
        public abstract void SubscribeView();
        public abstract void UnsubscribeView();
        public abstract void AddRecursive(IEnumerable<string> paths, DirectoryFillMode fillMode);
    }

    public class VXSNodeList : ObservableCollection<VXSNode>
    {
    }
}
