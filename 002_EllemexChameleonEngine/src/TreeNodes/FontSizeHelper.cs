/*
 * Turns the fontsize attribute into a non-negative size delta, trying the named sizes first and
 * then the "+dd" form, and throwing ArgumentException for anything else, including a missing
 * value.
 */
using Ellemex.Chameleon.Engine.XmlNodes;
using System;
using System.Linq;

namespace Ellemex.Chameleon.Engine.TreeNodes {
	internal class FontSizeHelper {
		public static int GetSizeDelta(Attributes attributes) {
			int sizeDelta;
			var s = attributes.GetStringAttribute("fontsize");
			sizeDelta = ParseNamedSize(s);
			// -1 means "not recognized"; no valid input yields it, since both forms return 0 or
			// more.
			if (sizeDelta == -1)
				sizeDelta = ParseNumericDelta(s);
			if (sizeDelta == -1)
				throw new ArgumentException("fontsize must be either `+dd' or one of the predefined constants");
			return sizeDelta;
		}

		private static int ParseNumericDelta(string sizeDelta) {
			// Without a leading "+", or with nothing after it, -1 is returned and the caller throws.
			if (string.IsNullOrEmpty(sizeDelta) || !sizeDelta.StartsWith("+") || sizeDelta == "+")
				return -1;

			sizeDelta = sizeDelta.Substring(1);
			if (!sizeDelta.ToCharArray().All(c => c >= '0' && c <= '9'))
				throw new ArgumentException("size delta must contain only digits", "fontsize");
			// For "+12" the digits are "12" and 12 is returned; "+123" fails here, while "+07"
			// gives 7.
			if (sizeDelta.Length > 2)
				throw new ArgumentException("size delta must not exceed 99", "fontsize");

			return int.Parse(sizeDelta);
		}

		private static int ParseNamedSize(string sizeEnum) {
			switch (sizeEnum) {
				case "normal":
					return 0;
				case "inflated":
					return 1;
				case "large":
					return 2;
				case "giant":
					return 4;
				case "huge":
					return 7;
				case "colossal":
					return 12;
				default:
					return -1;
			}
		}
	}
}
