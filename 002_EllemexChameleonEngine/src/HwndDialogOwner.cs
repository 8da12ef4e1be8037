/*
 * Makes a stored native window handle the owner of a WPF dialog, with nothing to undo afterwards.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Ellemex.Chameleon.Engine
{
    public class HwndDialogOwner : DialogOwner
    {
        // properties
        protected IntPtr hwnd { get; set; }

        // methods
        public virtual void Get(Window target) {
            WindowInteropHelper helper = new WindowInteropHelper(target);
            // Ownership is set through the interop helper on the native handle, which subclasses
            // must assign; the owner stays enabled.
            helper.Owner = hwnd;
        }

        public virtual void Release() { }
    }
}
