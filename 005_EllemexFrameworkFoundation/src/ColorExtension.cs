/*
 * Converts a colour to hue, saturation and lightness through System.Drawing, scales one component,
 * clamps it, and rebuilds RGB with the standard HSL sector formula.
 */
using System;
using System.Drawing;

namespace Ellemex.Framework.Foundation
{
    /// <summary>
    /// Scales a colour's saturation or brightness (HSL lightness) by a factor, clamped to 0..1; alpha is kept.
    /// </summary>
    public static class ColorExtension
    {
        public static Color MultiplySaturation(this Color color, double factor)
        {
            return FromHsl(color.A, color.GetHue(), color.GetSaturation() * factor, color.GetBrightness());
        }

        public static Color MultiplyBrightness(this Color color, double factor)
        {
            return FromHsl(color.A, color.GetHue(), color.GetSaturation(), color.GetBrightness() * factor);
        }

        private static Color FromHsl(int alpha, double hue, double saturation, double lightness)
        {
            double s = Math.Max(0, Math.Min(1, saturation));
            double l = Math.Max(0, Math.Min(1, lightness));
            // Chroma: for pure red with MultiplyBrightness(0.5), l drops from 0.5 to 0.25, so c =
            // (1 - |0.5 - 1|) * 1 = 0.5, x = 0 and m = 0, which gives red 0.5 * 255 = 127.5,
            // rounded to 128.
            double c = (1 - Math.Abs(2 * l - 1)) * s;
            double h = hue / 60.0;
            double x = c * (1 - Math.Abs(h % 2 - 1));
            double r = 0, g = 0, b = 0;
            // h lies in 0..6 because GetHue returns degrees; each branch covers one 60-degree
            // sector, and the last one also takes 5 up to 6.
            if (h < 1) { r = c; g = x; }
            else if (h < 2) { r = x; g = c; }
            else if (h < 3) { g = c; b = x; }
            else if (h < 4) { g = x; b = c; }
            else if (h < 5) { r = x; b = c; }
            else { r = c; b = x; }
            double m = l - c / 2;
            return Color.FromArgb(alpha, ToByte(r + m), ToByte(g + m), ToByte(b + m));
        }

        private static int ToByte(double value)
        {
            return (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
        }
    }
}
