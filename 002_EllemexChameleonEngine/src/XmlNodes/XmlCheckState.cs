using System;

namespace Ellemex.Chameleon.Engine.XmlNodes {
	internal static class XmlCheckState {
		/// <summary>
		/// Transforms the given string value into boolean check state
		/// data.
		/// </summary>
		/// <returns><c>true</c>, if successful, <c>false</c> otherwise.</returns>
		/// <param name="s">the serialized boolean</param>
		/// <param name="value">a parsed result, valid only if the method returns <c>true</c></param>
		public static bool ToCheckState(string s, out bool? value) {
			// On failure value is false rather than null, so only the return value marks failure.
			if (s == null) {
				value = false;
				return false;
			}
			switch (s.ToLower()) {
				case "checked":
				case "yes":
				case "1":
					value = true;
					return true;
				case "unchecked":
				case "no":
				case "0":
					value = false;
					return true;
				// Both spellings map to null, the indeterminate check state.
				case "semichecked":
				case "maybe":
					value = null;
					return true;
				default:
					value = false;
					return false;
			}
		}

		/// <summary>
		/// Output round-trips through ToCheckState: true gives "checked", false "unchecked", null
		/// "semichecked".
		/// </summary>
		public static string FromCheckState(bool? b) {
			string s;
			if (b.HasValue)
				s = b.Value ? "" : "un";
			else
				s = "semi";
			return s + "checked";
		}
	}
}
