/*
 * Gives a WPF dialog a WPF owner window and blocks input to that owner while the dialog is held.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Ellemex.Chameleon.Engine
{ 
    public class WpfDialogOwner : DialogOwner
    {
        // imports
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern bool EnableWindow(IntPtr hWnd, bool enable);

        // fields
        private Window self;
        private IntPtr selfHwnd;
        
        // constructors
        public WpfDialogOwner(Window owner) {
            self = owner;
            WindowInteropHelper helper = new WindowInteropHelper(self);
            // The handle is read only once, so the owner must already have its native window at
            // construction.
            selfHwnd = helper.Handle;
        }

        // methods
        public void Get(Window target) {
            target.Owner = self;
            // Disabling the owner leaves input to the dialog; each Get needs a matching Release.
            EnableWindow(selfHwnd, false);
        }

        public void Release() {
            EnableWindow(selfHwnd, true);
        }
    }

    /// <summary>
    /// Finds the owner window through the parser's dialog frame, which must be a StandaloneWindow.
    /// </summary>
    class ChameleonDialogOwner : WpfDialogOwner
    {
        // constructors
        public ChameleonDialogOwner(Ellemex.Chameleon.Engine.InterfaceDef.DialogKey key, Parser parser) : base(((Chrome.StandaloneWindow)parser.GetDialog(key).LookupFrame()).GetWindow()) { }
    }
}
