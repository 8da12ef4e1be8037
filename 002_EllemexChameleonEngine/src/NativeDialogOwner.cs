/*
 * Owns dialogs by a raw native window handle supplied at construction time.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Ellemex.Chameleon.Engine
{
    public class NativeDialogOwner : HwndDialogOwner
    {
        // constructors
        public NativeDialogOwner(IntPtr ownerHwnd) {
            hwnd = ownerHwnd;
        }
    }
}
