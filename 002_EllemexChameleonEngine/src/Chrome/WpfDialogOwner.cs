/*
 * Owns dialogs through a WPF window. Get sets the window as Owner and disables it through user32
 * EnableWindow, and Release re-enables it, so each Get should be paired with a Release.
 * ChameleonDialogOwner finds its window from a dialog's frame via the parser.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using Ellemex.Chameleon.Engine.InterfaceDef;

namespace Ellemex.Chameleon.Engine.Chrome
{
    public class WpfDialogOwner : AbstractDialogOwner
    {
        // This class is public and must not be sealed.

        Window self;

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        static extern bool EnableWindow(IntPtr hWnd, bool enable);

        public WpfDialogOwner(Window owner)
        {
            self = owner;
            // A null owner leaves hwnd zero, so the base Get centers the dialog on screen.
            hwnd = owner != null ? new WindowInteropHelper(self).Handle : IntPtr.Zero;
        }

        public override void Get(Window target)
        {
            target.Owner = self;
            EnableWindow(hwnd, false);
            base.Get(target);
        }

        public override void Release()
        {
            EnableWindow(hwnd, true);
        }
    }

    class ChameleonDialogOwner : WpfDialogOwner
    {
        public ChameleonDialogOwner(DialogKey key, Parser parser)
            : base(((StandaloneWindow)parser.GetDialog(key).LookupFrame()).GetWindow())
        {
        }
    }
}
