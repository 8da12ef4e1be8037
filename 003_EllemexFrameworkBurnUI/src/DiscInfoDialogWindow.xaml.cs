/*
 * Tool window that shows disc information for a drive chosen in DrivesComboBox. It works on the
 * caller's BurnContext through a DiscInfoContext, so picking a drive can change TargetDevice while
 * the window is open. Closing the window puts the original device back.
 */
using Ellemex.Framework.Burn.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ellemex.Framework.Burn.UI
{
    /// <summary>
    /// Interaction logic for DiscInfoDialogWindow.xaml
    /// </summary>
    public partial class DiscInfoDialogWindow : UXLibrary.Controls.ToolWindow
    {
        /// <summary>
        /// Target device when the window was created. It is written back after InitializeComponent
        /// and again in OnClosed.
        /// </summary>
        OpticalDevice initiallyChosenDevice;

        public DiscInfoDialogWindow(BurnEngine burnEngine,BurnContext burnContext)
        {
            this.initiallyChosenDevice = burnContext.TargetDevice;

            this.DataContext = new DiscInfoContext { burnEngine = burnEngine, burnContext = burnContext };

            InitializeComponent();

            this.DrivesComboBox.SelectionChanged += DrivesComboBox_SelectionChanged;

            // Restores the saved device in case building the bound combo box changed the target.
            burnContext.TargetDevice = this.initiallyChosenDevice;

            // The handler ignores its arguments. Calling it here clears TargetDevice if nothing
            // ended up selected.
            this.DrivesComboBox_SelectionChanged(null, null);

            if ( this.DrivesComboBox.SelectedIndex == -1 && this.DrivesComboBox.Items.Count > 0 )
            {
                // Selecting the first drive raises SelectionChanged through the handler hooked
                // above.
                this.DrivesComboBox.SelectedIndex = 0;
            }
        }

        private void DrivesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DrivesComboBox.SelectedIndex == -1)
            {
                var context = (DiscInfoContext)this.DataContext;
                var burnContext = context.burnContext;
                burnContext.TargetDevice = null;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            var context = (DiscInfoContext)this.DataContext;
            var burnContext = context.burnContext;
            burnContext.TargetDevice = this.initiallyChosenDevice;

            base.OnClosed(e);
        }

    }

    internal class DiscInfoContext
    {
        public BurnContext burnContext { get; set; }
        public BurnEngine burnEngine { get; set; }
    }
}
