/*
 * Event data that carries a single settable last window.
 */
using System;
using System.Windows;


namespace Ellemex.Framework.Wpf
{
    public class LastWindowCloseEventArgs : EventArgs
    {
        public Window LastWindow { get; set; }
    }
}
