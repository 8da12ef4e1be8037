/*
 * Backs a list view of a data compilation. It shows the children of one folder at a time, follows
 * the view's selection, and offers an Add command that adds paths recursively into the shown
 * folder and a DeleteSelection command that detaches the selected nodes. EnterFolder swaps the
 * folder and moves the view subscription with it. OnSelectionChanged must be wired to the view so
 * that DeleteSelection checks again whether it can run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// The list view's model of a data compilation: the folder shown, its children, and the
    /// commands that add files and delete the selection.
    /// </summary>
    public class DataCompilationVM : INotifyPropertyChanged
    {
        /// <summary>
        /// A minimal ICommand over two delegates; CanExecuteChanged fires only when
        /// RaiseCanExecuteChanged is called.
        /// </summary>
        private class Command : ICommand
        {
            private readonly Action<object> execute;
            private readonly Func<bool> canExecute;

            public Command(Action<object> execute, Func<bool> canExecute)
            {
                this.execute = execute;
                this.canExecute = canExecute;
            }

            public event EventHandler CanExecuteChanged;
            public bool CanExecute(object parameter) { return canExecute(); }
            public void Execute(object parameter) { execute(parameter); }

            public void RaiseCanExecuteChanged()
            {
                EventHandler changed = CanExecuteChanged;
                if (changed != null) changed(this, EventArgs.Empty);
            }
        }

        private VXSFolderNode currentFolder;
        private readonly Command deleteSelection;

        public DataCompilationVM(VXSFolderNode root)
        {
            // The parameter must be an IEnumerable<string> of paths or the cast throws; the paths
            // go into the folder shown when the command runs, not into the root.
            Add = new Command(paths => currentFolder.AddRecursive((IEnumerable<string>)paths, DirectoryFillMode.DirectoryFillMode_Unique), () => true);
            // Enabled only while the selection is non-empty. SelectedItems is set from outside, so
            // this result stays stale until OnSelectionChanged raises CanExecuteChanged.
            deleteSelection = new Command(parameter => DeleteSelected(), () => SelectedItems != null && SelectedItems.Count > 0);
            // Must run after the commands are built; it sets currentFolder, which Children and Add
            // need, even though no one has subscribed yet to see the Children notification.
            EnterFolder(root);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public VXSNodeList Children
        {
            get { return currentFolder.SubNodes; }
        }

        public IList SelectedItems { get; set; }

        public ICommand Add { get; private set; }

        public ICommand DeleteSelection
        {
            get { return deleteSelection; }
        }

        /// <summary>
        /// Shows the folder's content instead of the current folder's.
        /// </summary>
        public void EnterFolder(VXSFolderNode folder)
        {
            // The null check covers the first call, made from the constructor.
            if (currentFolder != null)
                currentFolder.UnsubscribeView();
            currentFolder = folder;
            currentFolder.SubscribeView();
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
                changed(this, new PropertyChangedEventArgs("Children"));
        }

        public void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            deleteSelection.RaiseCanExecuteChanged();
        }

        private void DeleteSelected()
        {
            // ToList copies the selection first, because detaching nodes may change the list being
            // enumerated.
            foreach (VXSNode node in SelectedItems.OfType<VXSNode>().ToList())
                node.Detach();
        }
    }
}
