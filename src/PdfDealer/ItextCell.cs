/*
 * Wraps one iText table cell, built from text, a font and layout options, ready to be added to a
 * PdfPTable. The constructor applies the options in a fixed order: text and font, border flags, an
 * optional dashed-border event, an optional border copy from ItextBorder, spans and spacing,
 * height in millimetres, and an optional background. setTextToCell later swaps the text while
 * keeping the font.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PdfDealer
{
    /// <summary>
    /// PDF表を作成するPdfPCellをラップするクラス
    /// </summary>
    public class ItextCell
    {
        /// <summary>PDF表の1セル</summary>
        public PdfPCell cell;

        /// <summary>
        /// セル内容をテキストで更新
        /// </summary>
        /// <param name="value">セル内容</param>
        public void setTextToCell(string value)
        {
            // Reuses the font of the current phrase, so the cell must still hold a phrase. The
            // constructor always sets one.
            cell.Phrase = new Phrase(value, cell.Phrase.Font);
        }

        #region コンストラクタ
        /// <summary>
        /// ItextCell(PDF表の1セル)
        /// </summary>
        /// <param name="value">セル内容</param>
        /// <param name="itextFont">セル内容のフォント</param>
        /// <param name="height">セルの高さ</param>
        /// <param name="border">セルのボーダー種類</param>
        /// <param name="horizontalAlignment">セルの配置</param>
        /// <param name="verticalAlignment">セルの高さの配置</param>
        /// <param name="rowspan">結合する行数</param>
        /// <param name="colspan">結合する列数</param>
        /// <param name="padding">セルの中身との隙間</param>
        /// <param name="leading">フォントの調整用</param>
        /// <param name="colorRGB">セルの背景色</param>
        /// <param name="borderWidth">ボーター線の幅</param>
        /// <param name="border_Dashed">１＝上の線破線化／２＝下の線破線化／４＝左の線破線化／８＝右の線破線化</param>
        public ItextCell(string value, ItextFont itextFont, float height = 0, int border = 0, int horizontalAlignment = 0, int verticalAlignment = Element.ALIGN_MIDDLE, int rowspan = 1, int colspan = 1, float padding = 0, float leading = 10f, int colorRGB = -1, ItextBorder borderWidth = null, int border_Dashed = 0)
        {
            cell = new PdfPCell(new Phrase(value, itextFont.font));
            cell.HorizontalAlignment = horizontalAlignment;
            cell.Border = border;

            // Zero means no dashed sides; any positive mask attaches a DottedCell as the cell's
            // event.
            if (border_Dashed > 0)
            {
                cell.CellEvent = new DottedCell(border_Dashed);
            }

            if (borderWidth != null)
            {
                // Copies the widths and colours carried by ItextBorder's rectangle onto the cell.
                // The background colour is applied later, below.
                cell.CloneNonPositionParameters(borderWidth.border);
            }

            cell.Rowspan = rowspan;
            cell.Colspan = colspan;
            cell.Padding = padding;
            // Fixed leading in points with a multiplier of 0, so line spacing does not grow with
            // font size.
            cell.SetLeading(leading, 0);//フォントの調整用
            cell.VerticalAlignment = verticalAlignment;

            // Height is in millimetres; for example, 10 becomes 28.346 points, set as both the
            // minimum and the fixed height. A height of 0 or less leaves the height to the
            // content.
            if (height > 0)
            {
                cell.MinimumHeight = PdfCreator.ConvertMmToPoint(height);
                cell.FixedHeight = PdfCreator.ConvertMmToPoint(height);
            }

            // -1 is the default and means no background; 0 and above are passed to BaseColor as a
            // packed colour.
            if (colorRGB > -1)
            {
                cell.BackgroundColor = new BaseColor(colorRGB);
            }

        }
        #endregion
    }
}
