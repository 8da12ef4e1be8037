/*
 * Opens a WPF window with disc information for the first optical device of the burn model, and
 * disposes the model once the window closes.
 */
using System;
using System.Linq;
using System.Windows;
using Ellemex.Framework.Burn.BurnAPIModel;
using Ellemex.Framework.Burn.UI;
using Ellemex.Framework.Burn.ViewModel;

// Opens the disc information window for the first drive of the burn model.
static class Program
{
    [STAThread]
    static void Main()
    {
        var app = new Application();
        // Merged before the window is built so its string lookups resolve.
        app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/Elterix.Burn.UI;component/src/Strings.xaml", UriKind.Relative) });
        using (var model = new BurnAPIBurnModel())
        {
            var context = new BurnContext(model) { TargetDevice = model.OpticalDevicesProvider.Devices.First() };
            app.Run(new DiscInfoDialogWindow(new BurnEngine { Model = model }, context));
        }
    }
}
