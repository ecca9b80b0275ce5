/*
 * Holds per-side border widths and colours for a table cell inside a zero-size iText rectangle.
 * ItextCell copies these onto its cell when one is passed in.
 */
using iTextSharp.text;

namespace PdfDealer
{
    /// <summary>
    /// ボーダーの太さと色のクラス
    /// </summary>
    public class ItextBorder
    {
        #region 変数

        /// <summary>
        /// ボーダー
        /// </summary>
        public Rectangle border;

        #endregion

        /// <summary>
        /// ボーターのインスタンス作成
        /// </summary>
        /// <param name="widthLeft">左の線の幅</param>
        /// <param name="widthTop">上の線の幅</param>
        /// <param name="widthRight">右の線の幅</param>
        /// <param name="widthBottom">下の線の幅</param>
        /// <param name="colorLeftRGB">左の線の色</param>
        /// <param name="colorBottomRGB">下の線の色</param>
        /// <param name="colorRightRGB">右の線の色</param>
        /// <param name="colorTopRGB">上の線の色</param>
        public ItextBorder(float widthLeft, float widthTop, float widthRight, float widthBottom, int colorLeftRGB = 0, int colorBottomRGB = 0, int colorRightRGB = 0, int colorTopRGB = 0)
        {
            // The rectangle's position and size are never used; it only carries border settings.
            // Each colour is a packed integer given to BaseColor, and every colour argument
            // defaults to 0.
            border = new Rectangle(0, 0);
            border.BorderWidthLeft = widthLeft;
            border.BorderWidthBottom = widthBottom;
            border.BorderWidthRight = widthRight;
            border.BorderWidthTop = widthTop;
            border.BorderColorLeft = new BaseColor(colorLeftRGB);
            border.BorderColorBottom = new BaseColor(colorBottomRGB);
            border.BorderColorRight = new BaseColor(colorRightRGB);
            border.BorderColorTop = new BaseColor(colorTopRGB);
        }
    }
}
