using System.Drawing;
using System.Drawing.Text;

namespace DigiRakuUI.Properties
{
    /// <summary>
    /// Images of the comment history (FormCommentHistory): the writing direction of a comment,
    /// drawn as the character 縦 (vertical) or 横 (horizontal) in a small box.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap tategakiImage;
        private static Bitmap yokogakiImage;

        /// <summary>縦書きのコメント</summary>
        internal static Bitmap tategaki
        {
            get { return tategakiImage ?? (tategakiImage = DrawDirection("縦")); }
        }

        /// <summary>横書きのコメント</summary>
        internal static Bitmap yokogaki
        {
            get { return yokogakiImage ?? (yokogakiImage = DrawDirection("横")); }
        }

        private static Bitmap DrawDirection(string character)
        {
            var bitmap = new Bitmap(16, 16);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Regular, GraphicsUnit.Pixel))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                graphics.Clear(Color.Transparent);
                graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                graphics.DrawRectangle(Pens.Gray, 0, 0, 15, 15);
                graphics.DrawString(character, font, Brushes.Black, new RectangleF(0, 0, 16, 16), format);
            }
            return bitmap;
        }
    }
}
