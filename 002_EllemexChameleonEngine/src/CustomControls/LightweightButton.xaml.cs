/*
 * Code-behind for a user control whose Click event forwards each subscription straight to the
 * inner button declared in its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ellemex.Chameleon.Engine.CustomControls
{
    /// <summary>
    /// Interaction logic for LightweightButton.xaml
    /// </summary>
    public partial class LightweightButton : UserControl
    {
        public LightweightButton()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler Click
        {
            add { innerButton.Click += value; }
            remove { innerButton.Click -= value; }
        }
    }
}
