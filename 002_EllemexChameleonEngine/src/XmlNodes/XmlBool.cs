using System;

namespace Ellemex.Chameleon.Engine.XmlNodes {
	internal static class XmlBool {
		/// <summary>
		/// Parses the given string if it represents a boolean
		/// value.
		/// </summary>
		/// <param name="s">a boolean value in string format</param>
		/// <param name="value">the output value</param>
		/// <returns>true for successful parsing</returns>
		public static bool ToBool(string s, out bool value) {
			// Null and unknown strings both return false with value false, so callers must check
			// the return value.
			if (s == null) {
				value = false;
				return false;
			}
			// Matching ignores case, so "Yes" and "TRUE" are accepted.
			switch (s.ToLower()) {
				case "true":
				case "yes":
				case "1":
					value = true;
					return true;
				case "false":
				case "no":
				case "0":
					value = false;
					return true;
				default:
					value = false;
					return false;
			}
		}

		public static string FromBool(bool b) {
			return b ? "true" : "false";
		}
	}
}
