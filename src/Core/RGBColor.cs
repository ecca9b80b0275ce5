/*
 * Converts between System.Drawing colors and six-hex-digit codes whose digit pairs run blue,
 * green, red. Both methods use the same order, so the conversion round-trips.
 */
using System;
using System.Drawing;

namespace Core
{
    public class RGBColor
    {
        /// <summary>
        /// RGBコードから、Colorを返します。
        /// </summary>
        public static System.Drawing.Color RGBCodeToColor(string RGBCode)
        {
            string num_R; string num_G; string num_B;

            // Red comes from characters 4–5, green from 2–3 and blue from 0–1, so "0000FF" gives
            // r=255, g=0, b=0. Input shorter than six characters makes Substring throw; characters
            // beyond six are ignored.
            num_R = RGBCode.Substring(4,2);

            num_G = RGBCode.Substring(2,2);

            num_B = RGBCode.Substring(0,2);

            int r = Convert.ToInt32(num_R, 16);
            int g = Convert.ToInt32(num_G, 16);
            int b = Convert.ToInt32(num_B, 16);

            return Color.FromArgb(r,g,b);
        }

        /// <summary>
        /// 色情報から、RGBコードを返します。
        /// </summary>
        public static string ColorToRGBCode(System.Drawing.Color color)
        {
            byte r = color.R;
            byte g = color.G;
            byte b = color.B;

            string s_r = Convert.ToString(r, 16);
            string s_g = Convert.ToString(g, 16);
            string s_b = Convert.ToString(b, 16);

            // Convert.ToString gives lowercase hex with no padding, so 5 becomes "5" and is padded
            // to "05"; pure red yields "0000ff".
            if (s_r.Length == 1) s_r = "0" + s_r;
            if (s_g.Length == 1) s_g = "0" + s_g;
            if (s_b.Length == 1) s_b = "0" + s_b;
            return s_b + s_g + s_r;
        }
    }
}
