/*
 * Same blue-green-red hex code conversion as RGBColor, but for WPF colors. Parsed colors come back
 * opaque from Color.FromRgb, and alpha is dropped when writing a code.
 */
using System;
using System.Windows.Media;

namespace Core
{
    public class RGBColorForWPF
    {
        public static System.Windows.Media.Color RGBCodeToColor(string RGBCode)
        {
            string num_R;
            string num_G;
            string num_B;

            num_R = RGBCode.Substring(4,2);
            num_G = RGBCode.Substring(2,2);
            num_B = RGBCode.Substring(0,2);
            
            // Convert.ToByte in base 16 throws a FormatException on a non-hex pair.
            byte r = Convert.ToByte(num_R, 16);
            byte g = Convert.ToByte(num_G, 16);
            byte b = Convert.ToByte(num_B, 16);

            return Color.FromRgb(r,g,b);
        }

        public static string ColorToRGBCode(System.Windows.Media.Color color)
        {
            byte r = color.R;
            byte g = color.G;
            byte b = color.B;

            string s_r = Convert.ToString(r, 16);
            string s_g = Convert.ToString(g, 16);
            string s_b = Convert.ToString(b, 16);

            // Single-digit values are padded, so each channel always takes exactly two characters
            // and the code stays six long.
            if (s_r.Length == 1) s_r = "0" + s_r;
            if (s_g.Length == 1) s_g = "0" + s_g;
            if (s_b.Length == 1) s_b = "0" + s_b;
            return s_b + s_g + s_r;
        }
    }
}
