/*
 * Code-behind for a list view of a data compilation. It passes user actions on the list to the
 * view model in DataContext, which must be a DataCompilationVM or the casts throw. Double-clicking
 * a folder enters it, dropped files go to the Add command, Delete runs DeleteSelection, and F2
 * puts the selected row's EditableTextBlock into edit mode. Once loaded, the view model gets
 * selection changes and a reference to the list's SelectedItems collection. Row templates tell
 * IconManager when a node's icon is needed and when it no longer is.
 */
using Ellemex.Framework.Burn.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Ellemex.Framework.Burn.UI
{
    public partial class DataCompilationListView : UserControl
    {
        public DataCompilationListView()
        {
            InitializeComponent();

            // catch the event to retrieve the object
            this.Loaded += (s, e) =>
            {
                // DataContext is read on Loaded rather than in the constructor because it is
                // usually inherited and not yet set when InitializeComponent returns; a null
                // context leaves the handler unhooked. Loaded comes again after each Unloaded, so
                // the handler is taken off before it is hooked.
                DataCompilationVM viewModel = (DataCompilationVM)this.DataContext;
                if (viewModel != null)
                {
                    this.listOfItems.SelectionChanged -= viewModel.OnSelectionChanged;
                    this.listOfItems.SelectionChanged += viewModel.OnSelectionChanged;
                    viewModel.SelectedItems = this.listOfItems.SelectedItems;
                }
            };
        }

        #region listview handlers

        // Enable to switch to sub folder with double click
        private void OnMouseDoubleclick(object sender, MouseButtonEventArgs e)
        {
            VXSFolderNode node = listOfItems.SelectedItem as VXSFolderNode;

            if (node != null)
            {
                // A double click can land on empty space while a folder is still selected.
                // Requiring the selected row's container to be under the mouse means only a click
                // on that row opens the folder. The container is null when no row has been
                // generated for the item.
                UIElement element = (UIElement)listOfItems.ItemContainerGenerator.ContainerFromItem(node);
                if (element != null && element.IsMouseOver)
                {
                    DataCompilationVM viewModel = (DataCompilationVM)this.DataContext;
                    viewModel.EnterFolder(node);
                }
            }
        }

        private void listOfItems_Drop(object sender, DragEventArgs e)
        {
            // With autoConvert set, only data that can be read as a string[] of file paths is
            // accepted. Other drops give null and are left unhandled.
            String[] droppedFilePaths = e.Data.GetData(DataFormats.FileDrop, true) as String[];
            if (droppedFilePaths != null)
            {
                DataCompilationVM viewModel = (DataCompilationVM)this.DataContext;
                viewModel.Add.Execute(droppedFilePaths);

                e.Handled = true;
            }
        }

        private void listOfItems_DragOver(object sender, DragEventArgs e)
        {
            DataObject d = e.Data as DataObject;

            // Marked handled on every path, so the effect chosen below is the one the drag shows.
            e.Handled = true;

            if (d != null)
            {
                String[] droppedFilePaths = e.Data.GetData(DataFormats.FileDrop, true) as String[];
                // An empty path array also falls through to None.
                if (droppedFilePaths != null && droppedFilePaths.Length > 0)
                {
                    e.Effects = DragDropEffects.Copy;
                    return;
                }
            }
            e.Effects = DragDropEffects.None;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                    DataCompilationVM viewModel = (DataCompilationVM)this.DataContext;
                    // No parameter is passed, so what gets deleted comes from the view model's own
                    // state.
                    viewModel.DeleteSelection.Execute(null);
                    break;
                case Key.F2:
                    InplaceEditCurrentItem();
                    break;
            }
        }

        #endregion listview handlers

        #region Inplace edit box

        /// <summary>
        /// Depth-first search. Each child is tested before its descendants, so the first match in
        /// child order at any depth wins. The parent itself is never tested, and the result is null
        /// if nothing matches.
        /// </summary>
        static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Walk child elements
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                T correctlyTyped = child as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }
                correctlyTyped = FindChild<T>(child);
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }
            }
            return null;
        }

        private void InplaceEditCurrentItem()
        {
            // Enter inplace edit mode for the selected item (if possible)
            VXSNode selectedNode = listOfItems.SelectedItem as VXSNode;
            if (selectedNode != null)
            {
                ListViewItem selectedIcon = (ListViewItem)(this.listOfItems.ItemContainerGenerator.ContainerFromItem(selectedNode));
                // No container exists for the item, for example when its row is not realized, so
                // F2 does nothing.
                if (selectedIcon == null)
                {
                    return;
                }
                EditableTextBlock editBox = FindChild<EditableTextBlock>(selectedIcon);
                if (editBox != null)
                {
                    editBox.IsEditing = true;
                }
            }
        }

        #endregion

        #region item icon

        private void OnNameColumnTemplateLoaded(object sender, RoutedEventArgs e)
        {
            VXSNode node = ((FrameworkElement)sender).DataContext as VXSNode;
            if (node != null)
            {
                // Paired with the Unloaded handler below, so an image is requested only while a
                // row for the node is loaded. Data contexts that are not VXSNode are skipped.
                IconManager.ItemNeedsImage(node);
            }
        }

        private void OnNameColumnTemplateUnLoaded(object sender, RoutedEventArgs e)
        {
            VXSNode node = ((FrameworkElement)sender).DataContext as VXSNode;
            if (node != null)
            {
                IconManager.ItemDoesntNeedImage(node);
            }
        }

        #endregion
    }
}
