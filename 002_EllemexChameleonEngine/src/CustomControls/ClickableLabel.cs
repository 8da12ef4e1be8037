/*
 * A wrapping label that raises a button-style routed Click after a mouse press and release on it.
 * Mouse down captures the mouse; mouse up releases the capture and raises Click only if the
 * pointer is still over the label, so dragging off cancels the click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ellemex.Chameleon.Engine.CustomControls
{
    class ClickableLabel : Label
    {
        /// <summary>
        /// AddOwner shares ButtonBase's Click event, so ancestor handlers for button clicks also
        /// receive this one.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
            ButtonBase.ClickEvent.AddOwner(typeof(ClickableLabel));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        AccessText accessText;
        public ClickableLabel()
        {
            this.Content = accessText = new AccessText() { TextWrapping = TextWrapping.Wrap };
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            CaptureMouse();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // The check skips a mouse up whose press did not start on this label.
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                if (IsMouseOver)
                {
                    base.RaiseEvent(new RoutedEventArgs(ClickEvent, this));
                }
            }
        }

        public string Text
        {
            get { return accessText.Text; }
            set { accessText.Text = value; }
        }
    }
}
