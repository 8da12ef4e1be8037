using System;
using System.Globalization;

namespace Ellemex.Framework.Toolkit
{
    /// <summary>
    /// Where the product's shared settings come from. MUIEnabled tells whether the system gives each
    /// user a UI language of its own (Windows); GlobalLanguage is the language set for the product
    /// as a whole: the policy's language, else the system's UI language.
    /// </summary>
    public class CommonLocations
    {
        private readonly IApplicationPolicy policy;

        public CommonLocations(IApplicationPolicy policy)
        {
            if (policy == null)
                throw new FrameworkException("No policy for common locations");
            this.policy = policy;
        }

        public bool MUIEnabled
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public CultureInfo GlobalLanguage
        {
            get
            {
                try
                {
                    return policy.GetLanguage() ?? CultureInfo.InstalledUICulture;
                }
                catch (FrameworkException)
                {
                    return CultureInfo.InstalledUICulture;
                }
            }
        }
    }
}
