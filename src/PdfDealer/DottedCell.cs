/*
 * Draws chosen sides of a table cell as dashed lines when iText lays the cell out. The constructor
 * stores a side mask, and CellLayout reads it on each layout call: it adds one path segment per
 * set bit to the table's line canvas and strokes them all at once. The mask uses the same side
 * bits as iText cell borders (1 top, 2 bottom, 4 left, 8 right), so 15 dashes all four sides.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PdfDealer
{
    /// <summary>
    /// セルのボーダーを破線にする
    /// </summary>
    public class DottedCell : IPdfPCellEvent
    {

        #region 変数
        /// <summary>
        /// Side mask. Only bits 1, 2, 4 and 8 are read, so any other bits have no effect.
        /// </summary>
        private readonly int _border;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 破線ボーター
        /// </summary>
        /// <param name="border">１＝上の線破線化／２＝下の線破線化／４＝左の線破線化／８＝右の線破線化</param>
        public DottedCell(int border)
        {
            _border = border;
        }
        #endregion

        #region メソッド
        /// <summary>
        /// セル線の更新
        /// </summary>
        /// <param name="cell">PDF表の1セル</param>
        /// <param name="position">セルのposition</param>
        /// <param name="canvases">IPdfPCellEvent.CellLayoutのデフォルトパラメータ</param>
        public void CellLayout(PdfPCell cell, iTextSharp.text.Rectangle position, PdfContentByte[] canvases)
        {

            // The drawing is wrapped in SaveState and RestoreState so that the 2-on, 2-off dash
            // pattern set here does not stay on the line canvas, which other cells share.
            var pdfContentByte = canvases[PdfPTable.LINECANVAS];

            pdfContentByte.SaveState();

            pdfContentByte.SetLineDash(2f, 2f, 0f);

            cell.Border = 0;

            // Example: mask 3 passes this test and the bottom test, giving two horizontal
            // segments. A mask with no side bits leaves the path empty before Stroke.
            if ((_border & 1) == 1) //1 = top border dotted（1＝上の線破線化）
            {
                pdfContentByte.MoveTo(position.GetRight(0), position.GetTop(0));
                pdfContentByte.LineTo(position.GetLeft(0), position.GetTop(0));
            }
            if ((_border & 2) == 2) //2 = bottom border dotted（２＝下の線破線化）
            {
                pdfContentByte.MoveTo(position.GetRight(0), position.GetBottom(0));
                pdfContentByte.LineTo(position.GetLeft(0), position.GetBottom(0));
            }
            if ((_border & 8) == 8) //8 = right border dotted（８＝右の線破線化）
            {
                pdfContentByte.MoveTo(position.GetRight(0), position.GetTop(0));
                pdfContentByte.LineTo(position.GetRight(0), position.GetBottom(0));
            }
            if ((_border & 4) == 4) //4 = left border dotted（４＝左の線破線化）
            {
                pdfContentByte.MoveTo(position.GetLeft(0), position.GetTop(0));
                pdfContentByte.LineTo(position.GetLeft(0), position.GetBottom(0));
            }

            pdfContentByte.Stroke();

            pdfContentByte.RestoreState();
        }
        #endregion
    }
}
