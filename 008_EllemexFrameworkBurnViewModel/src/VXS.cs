using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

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
    public class VXSNode : INotifyPropertyChanged
    {
        private string name;
        private object descriptor;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        public string Source { get; set; }
        public long Size { get; set; }

        /// <summary>
        /// What the icon is made from; null while no view needs the icon.
        /// </summary>
        public object Descriptor
        {
            get { return descriptor; }
            set { descriptor = value; OnPropertyChanged("Descriptor"); }
        }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Takes the node out of its tree.
        /// </summary>
        public virtual void Detach()
        {
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
                changed(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public abstract class VXSFolderNode : VXSNode
    {
        public abstract VXSLabelError Rename(string newName);
        public abstract string Path { get; }
        public abstract VXSFolderNode Parent { get; }
        public abstract string SourcePath { get; }
        public abstract override void Detach();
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
