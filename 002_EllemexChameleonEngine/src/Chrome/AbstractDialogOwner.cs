/*
 * Base dialog owner that places a dialog according to whether an owner handle is set.
 */
using System;
using System.Windows;

namespace Ellemex.Chameleon.Engine.Chrome
{
    public abstract class AbstractDialogOwner : DialogOwner
    {
        protected IntPtr hwnd;

        public virtual void Get(Window target)
        {
            // With a non-zero hwnd the dialog centers on its owner and stays off the taskbar; with
            // zero it centers on screen and gets its own taskbar entry.
            var isToplevel = hwnd != IntPtr.Zero;
            target.WindowStartupLocation = isToplevel ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            target.ShowInTaskbar = !isToplevel;
        }

        public virtual void Release()
        {
        }
    }
}
