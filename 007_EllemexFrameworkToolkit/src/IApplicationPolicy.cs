using System;
using System.Globalization;

namespace Ellemex.Framework.Toolkit
{
    /// <summary>
    /// The program's product and licence policy; the program hands it in. Initialize may refuse
    /// with a FrameworkException, and FindAvailableCulture returns null for a language the licence
    /// does not allow.
    /// </summary>
    public interface IApplicationPolicy
    {
        void Initialize();
        void Uninitialize();
        string GetApplicationName();
        string GetApplicationVersion();
        string GetProductName();
        string GetCopyright(CultureInfo culture);
        string GetCompanyAddress(CultureInfo culture);
        string GetTrademarkDisclaimer(CultureInfo culture);
        Uri GetLicenseWeblink(int licenseSpecificId, CultureInfo culture);
        CultureInfo FindAvailableCulture(CultureInfo culture);
        CultureInfo GetLanguage();
        event EventHandler Changed;
    }
}
