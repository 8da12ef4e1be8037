/*
 * Owners keyed on a native handle. The Hwnd variant sets the dialog's interop owner before the
 * base placement, NativeDialogOwner takes the handle from its caller, and NullDialogOwner keeps it
 * zero so dialogs center on screen.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Ellemex.Chameleon.Engine.Chrome
{
    public abstract class HwndDialogOwner : AbstractDialogOwner
    {
        public override void Get(Window target)
        {
            new WindowInteropHelper(target).Owner = hwnd;
            base.Get(target);
        }

        public override void Release()
        {
        }
    }

    public class NativeDialogOwner : HwndDialogOwner
    {
        public NativeDialogOwner(IntPtr ownerHwnd)
        {
            hwnd = ownerHwnd;
        }
    }

    public class NullDialogOwner : AbstractDialogOwner
    {
        public NullDialogOwner()
        {
            hwnd = System.IntPtr.Zero;
        }
    }
}
