using System.Globalization;
using System.Windows.Markup;

namespace Ellemex.Framework.Wpf
{
	// XamlReader may claim an unsupported language if
	// Windows language and user locale are different.
	// Parsing a dummy document after clearing the cached culture data works around it.
	internal class CustomRegionalSettingsWorkaround
	{
		private string dummyXaml = "<String xmlns=\"clr-namespace:System;assembly=mscorlib\">Ellemex</String>";

		/// <summary>
		/// The order matters: both caches are cleared before the parse so that XamlReader builds
		/// its culture data afresh.
		/// </summary>
		public CustomRegionalSettingsWorkaround()
		{
			// Clear cached entries
			CultureInfo.CurrentCulture.ClearCachedData();
			CultureInfo.GetCultureInfo("en-US").ClearCachedData();
			XamlReader.Parse(dummyXaml);
		}
	}
}
