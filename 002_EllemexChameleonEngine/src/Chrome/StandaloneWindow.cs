/*
 * Shows frame content in a top-level WPF window whose lifetime runs Open, then one or more Take
 * calls, then Free and Close. Open gets a styled window from Globals and stores it as the frame's
 * control. The first Take sizes the window from the window root node, hooks Closing, hands the
 * window to the owner and shows it; later Takes only re-apply the root's settings. A user close is
 * cancelled unless the root's close callback calls Close during the Closing event. EmbeddedFrame
 * instead wraps a content control the caller supplies.
 */
using System.Windows.Controls;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.Chrome
{

    using System;
    using System.Windows;
    using System.Windows.Input;
    using Ellemex.Chameleon.Engine.Styles;
    class StandaloneWindow : ControlBasedFrame
    {
        public StandaloneWindow(DialogOwner owner)
        {
            this.owner = owner;
        }
        public override void Open()
        {
            base.Open();
            // A second Open without a Close in between is refused, since only Close clears
            // control.
            if (control != null)
                throw new Exception("window already allocated");
            closeConfirmed = false;
            var window = globals.GetWindow();
            // The binding is built once per Open and reused by every AdjustWindow, so
            // UnadjustWindow can remove that same instance.
            EscToCloseBinding = new KeyBinding(new WindowCloseCommand(window), new KeyGesture(Key.Escape));
            // Set once per window: the owner's Get on the first Take may change it, and later
            // Takes keep what it set.
            window.ShowInTaskbar = true;
            control = window;

        }

        public override void Take(TreeNodes.RootNode root)
        {
            base.Take(root);

            var newRoot = root as WindowRootNode;
            if (newRoot == null)
                throw new Exception("for this frame need a window root node");
            Root = newRoot;
            var window = GetWindow();
            AdjustWindow(window, newRoot);

            // Only the first Take after Open subscribes Closing and shows the window, so repeated
            // Takes don't stack handlers or call Show again.
            if (!windowOpen)
            {
                window.Closing += OnClosing;
                owner.Get(window);
                window.Show();
            }
            windowOpen = true;
        }
        public override void Free()
        {
            var window = GetWindow();
            UnadjustWindow(window);
            Root = null;
            base.Free();
        }
        private void AdjustWindow(Window window, WindowRootNode root)
        {
            /* 
             * sizing 
             */
            window.Width = root.Width;
            window.Height = root.Height;
            // The root's margin is moved onto the window padding and zeroed on the root so it
            // isn't applied twice; UnadjustWindow moves it back.
            window.Padding = root.Margin;
            root.Margin = new Thickness();
            
            window.Title = root.Title;
            window.SizeToContent = root.SizeToContent;
            if (root.CloseOnEsc)
            {
                window.InputBindings.Add(EscToCloseBinding);
                escBindingAdded = true;
            }
        }
        private void UnadjustWindow(Window window)
        {
            // Needs Root from Take; Free calls this before it clears Root.
            Root.Margin = window.Padding;
            window.Padding = new Thickness();
            window.SizeToContent = SizeToContent.Manual;
            if (escBindingAdded)
            {
                window.InputBindings.Remove(EscToCloseBinding);
                escBindingAdded = false;
            }
        }

        public override void Close()
        {
            closeConfirmed = true;
            GetWindow().Closing -= OnClosing;
            owner.Release();
            // When Close runs from the root's callback inside OnClosing, the window is already
            // closing, so calling Close on it again is skipped.
            if (!closeRequested)
                GetWindow().Close();
            windowOpen = false;
            control = null;
            base.Close();
        }

        internal Window GetWindow()
        {
            if (control == null)
                throw new Exception("window is not open");
            Window result = control as Window;
            if (result == null)
                throw new Exception("window is not open");
            return result;
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Example: the user presses Esc and closeConfirmed is false, so the root is notified;
            // if its callback calls Close, closeConfirmed becomes true and the close goes ahead,
            // otherwise the close is cancelled.
            if (!closeConfirmed && Root != null && Root.NotifyCloseRequest != null)
            {
                closeRequested = true;
                Root.NotifyCloseRequest();
                closeRequested = false;
            }
            if (!closeConfirmed)
                e.Cancel = true;
        }

        private DialogOwner owner;
        private KeyBinding EscToCloseBinding;
        private bool windowOpen;
        private bool escBindingAdded;
        private WindowRootNode Root;
        private bool closeRequested;
        private bool closeConfirmed;

        Globals globals = new Globals();

        protected class WindowCloseCommand : ICommand
        {
            private Window window;
            public WindowCloseCommand(Window window) { this.window = window; }
            public bool CanExecute(object parameter) { return true; }
            public event EventHandler CanExecuteChanged;
            public void Execute(object parameter) { window.Close(); }
        }
    }

    class EmbeddedFrame : ControlBasedFrame
    {
        public EmbeddedFrame(ContentControl nest)
        {
            control = nest;
        }
    }
}
