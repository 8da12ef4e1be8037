/*
 * Starts a WPF application on the framework's application class, giving it a policy whose every
 * answer is a fixed value. On startup it opens one 400 by 200 window titled with the product name,
 * version and UI culture that the base class reports.
 */
using System;
using System.Globalization;
using System.Windows;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Wpf;

namespace WpfApp
{
    // A policy that allows English (United States) only.
    class Policy : IApplicationPolicy
    {
        public void Initialize() { }
        public void Uninitialize() { }
        public string GetApplicationName() { return "Example"; }
        public string GetApplicationVersion() { return "1.0"; }
        public string GetProductName() { return "Example Product"; }
        public string GetCopyright(CultureInfo culture) { return "(c) Example"; }
        public string GetCompanyAddress(CultureInfo culture) { return "Example Street 1"; }
        public string GetTrademarkDisclaimer(CultureInfo culture) { return ""; }
        public Uri GetLicenseWeblink(int licenseSpecificId, CultureInfo culture) { return null; }
        /// <summary>
        /// Compares the exact culture name, so en-GB or the neutral en gives null, and en-US comes
        /// back as the object passed in.
        /// </summary>
        public CultureInfo FindAvailableCulture(CultureInfo culture) { return culture.Name == "en-US" ? culture : null; }
        public CultureInfo GetLanguage() { return new CultureInfo("en-US"); }
        /// <summary>
        /// Handlers are dropped when added, so subscribers to Changed are never called.
        /// </summary>
        public event EventHandler Changed { add { } remove { } }
    }

    class App : EllemexApplication
    {
        App() : base(new Policy()) { }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new Window { Title = ProductName + " " + Version + " (" + UICulture + ")", Width = 400, Height = 200 }.Show();
        }

        /// <summary>
        /// WPF needs a single-threaded apartment thread, and creating its windows on another kind
        /// of thread throws.
        /// </summary>
        [STAThread]
        static void Main() { new App().Run(); }
    }
}
