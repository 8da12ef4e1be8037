/*
 * Event data that carries a single settable first window.
 */
using System;
using System.Windows;


namespace Ellemex.Framework.Wpf
{
    public class FirstWindowShowEventArgs : EventArgs
    {
        public Window FirstWindow { get; set; }
    }
}
