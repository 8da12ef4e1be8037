/*
 * An attached flag on ListBoxItem hooks its Unselected event; the handler selects the item again
 * whenever the owning ListBox is left with an empty selection, so the user cannot clear it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ellemex.Framework.Burn.UI.Helper
{
    /// <summary>
    /// On a list item: when its unselection would leave the list with nothing selected, the item
    /// stays selected.
    /// </summary>
    public static class SelectAnywayBehavior
    {
        public static readonly DependencyProperty EnableSelectAnywayProperty = DependencyProperty.RegisterAttached(
            "EnableSelectAnyway", typeof(bool), typeof(SelectAnywayBehavior), new PropertyMetadata(false, OnEnableChanged));

        public static bool GetEnableSelectAnyway(DependencyObject item)
        {
            return (bool)item.GetValue(EnableSelectAnywayProperty);
        }

        public static void SetEnableSelectAnyway(DependencyObject item, bool value)
        {
            item.SetValue(EnableSelectAnywayProperty, value);
        }

        private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBoxItem item = d as ListBoxItem;
            // On anything other than a ListBoxItem the flag does nothing.
            if (item == null) return;
            // WPF calls this only when the value really changes, so the handler is never added
            // twice.
            if ((bool)e.NewValue) item.Unselected += KeepSelected;
            else item.Unselected -= KeepSelected;
        }

        private static void KeepSelected(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)sender;
            ListBox list = ItemsControl.ItemsControlFromItemContainer(item) as ListBox;
            // If another item is already selected, the count is not zero and the unselection
            // stands.
            if (list != null && list.SelectedItems.Count == 0)
                item.IsSelected = true;
        }
    }
}
