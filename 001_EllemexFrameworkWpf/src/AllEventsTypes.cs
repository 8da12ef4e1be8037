using System;
using System.Globalization;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Wpf
{
    public interface IEllemexApplicationEssential {
        CultureInfo UICulture { get; set; }
        CommonLocations CommonLocations { get; }
        string Name { get; }
        string Version { get; }
        string ProductName { get; }
        string Copyright { get; }
        string CompanyAddress { get; }
        string TrademarkDisclaimer { get; }
        void OpenLicenseLink(int licenseSpecificId);
        IApplicationPolicy ApplicationPolicy { get; }
    }

    /// <summary>
    /// Internal view that the registrator uses to reach the localizer; ReplaceControlCodes is
    /// read-only here, although the public class also sets it.
    /// </summary>
    interface IEllemexApplicationEssentialInternal : IEllemexApplicationEssential
    {
        Localizer Localizer { get; }
        UIElementRegistrator UIElementRegistrator { get; }
        bool ReplaceControlCodes { get; }
    }


    /// <summary>
    /// Handlers may set Cancel on the arguments to veto a change; OnUICultureChanging reports the
    /// veto back.
    /// </summary>
    public delegate void UICultureChangingEventHandler(object sender, UICultureChangingEventArgs e);

    /// <summary>
    /// Raised after the change; may run asynchronously when triggered off the UI thread.
    /// </summary>
    public delegate void UICultureChangedEventHandler(object sender, UICultureChangedEventArgs e);

    /// <summary>
    ///     UI Culture change event reason
    /// </summary>
    /// <remarks>
    ///     UI Culture can change during application runtime even without user selecting another language. 
    ///     E.g. due to updates. So it is convenient to expose this reason if the application is able to handle it in some specific way.
    /// </remarks>
    public enum UICultureChangeReason {
        /// <summary>  Culture change was performed by the user. </summary>
        Manual,

        /// <summary>  UI Culture change was caused by an operation inside the framework. </summary>
        /// <remarks>    That can occur when an update of the package was perfomed and the framwork wants to reconfigure the UI Culture. </remarks>
        Automatic
    };
}
