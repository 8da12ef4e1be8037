/*
 * Swaps its content between a read-only text block bound to Text and a fresh text box while
 * IsEditing is true; the box copies Text when it opens and writes back only through Commit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Ellemex.Framework.UXLibrary.Controls;

namespace Ellemex.Framework.Burn.UI
{
    /// <summary>
    /// Shows Text; while IsEditing, a text box edits it, and Enter or leaving the box writes it back.
    /// Escape ends the edit without a change.
    /// </summary>
    public class EditableTextBlock : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(EditableTextBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Every change of IsEditing runs Show, which rebuilds the content, so setting the property
        /// from code alone starts or ends an edit.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register(
            "IsEditing", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false, (d, e) => ((EditableTextBlock)d).Show()));

        private readonly TruncatingTextBlock block = new TruncatingTextBlock();

        public EditableTextBlock()
        {
            block.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
            Content = block;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool Wrappable
        {
            get { return block.Wrappable; }
            set { block.Wrappable = value; }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        private void Show()
        {
            if (!IsEditing)
            {
                Content = block;
                return;
            }
            // The box is not bound, so typing leaves Text unchanged until Commit.
            TextBox box = new TextBox { Text = Text };
            box.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter) Commit(box);
                else if (e.Key == Key.Escape) IsEditing = false;
            };
            box.LostFocus += (s, e) => Commit(box);
            Content = box;
            // Focus waits for Loaded because the box only joins the visual tree after it is set as
            // Content.
            box.Loaded += (s, e) => { box.Focus(); box.SelectAll(); };
        }

        private void Commit(TextBox box)
        {
            // Ending an edit replaces the box, which then loses focus and calls Commit again; this
            // guard makes that second call do nothing, and does the same after Escape, so Escape
            // keeps the old Text.
            if (!IsEditing) return;
            Text = box.Text;
            IsEditing = false;
        }
    }
}
