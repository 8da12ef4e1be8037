/*
 * Converts doubles to and from text using the invariant culture, so "1.5" parses the same way
 * everywhere. Null input returns false and sets the value to 0.
 */
using System.Globalization;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal static class XmlDouble
	{
		public static bool ToDouble(string s, out double value)
		{
			if (s == null) { value = 0.0; return false; }
			return double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
		}
		public static string FromDouble(double d)
		{
			return d.ToString(CultureInfo.InvariantCulture);
		}
	}
}
