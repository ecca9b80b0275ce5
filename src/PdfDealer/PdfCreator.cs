/*
 * Draws PDF pages with iTextSharp using millimetre positions measured down from the top margin. A
 * caller first calls OpenDocument to create the document and writer. It then sets the drawing
 * canvas with NewCreate, or with ImportedPage after ReadTempFile has opened a reader. Only then
 * can it use the table, text, image, barcode, line and rectangle methods, which all draw on that
 * shared canvas. Helpers convert between millimetres and points, ConvertTopLocation flips top-down
 * offsets into PDF's bottom-up y, and Dispose closes the document, the writer and the reader.
 */
using System.Collections.Generic;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;

namespace PdfDealer
{
    /// <summary>
    /// PDFファイルに描画するクラス
    /// </summary>
    public class PdfCreator
    {
        /// <summary>PDF全体のクラス</summary>
        private Document doc;

        /// <summary>PDF書込みクラス</summary>
        private PdfWriter pw;

        /// <summary>PDF描画クラス</summary>
        private PdfContentByte pcb;

        /// <summary>PDF読込みクラス</summary>
        private PdfReader pr;

        #region メソッド

        /// <summary>
        /// PDFドキュメントを新規で開く
        /// </summary>
        /// <param name="writeFilePath">PDFの作成パス</param>
        /// <param name="pageSize">PDFの用紙サイズ</param>
        /// <param name="marginLeft">PDFの左部余白</param>
        /// <param name="marginRight">PDFの右部余白</param>
        /// <param name="marginTop">PDFの上部余白</param>
        /// <param name="marginBottom">PDFの下余白</param>
        public void OpenDocument(string writeFilePath, string pageSize, float marginLeft = 0, float marginRight = 0, float marginTop = 0, float marginBottom = 0)
        {
            // Margins are passed straight to iText, which reads them in points. doc.Top then
            // equals the page height minus marginTop, and is the origin for every y offset below.
            doc = new Document(GetPageSizeRectangle(pageSize), marginLeft, marginRight, marginTop, marginBottom);
            // The writer targets a new file, replacing any existing file at that path. The drawing
            // methods need pcb, which this method does not set.
            pw = PdfWriter.GetInstance(doc, new FileStream(writeFilePath, FileMode.Create));
            doc.Open();
        }

        /// <summary>
        /// PDfの用紙サイズのRectangleクラス取得
        /// </summary>
        /// <param name="pageSize">PDFの用紙サイズ</param>
        /// <returns></returns>
        private Rectangle GetPageSizeRectangle(string pageSize)
        {
            // Keys end in 縦 for portrait or 横 for landscape. Landscape uses Rotate(), which swaps
            // width and height, and any other string falls back to A4 portrait.
            switch (pageSize)
            {
                case "A3縦": return iTextSharp.text.PageSize.A3;
                case "A3横": return iTextSharp.text.PageSize.A3.Rotate();
                case "A4縦": return iTextSharp.text.PageSize.A4;
                case "A4横": return iTextSharp.text.PageSize.A4.Rotate();
                case "A5縦": return iTextSharp.text.PageSize.A5;
                case "A5横": return iTextSharp.text.PageSize.A5.Rotate();
                case "B4縦": return iTextSharp.text.PageSize.B4;
                case "B4横": return iTextSharp.text.PageSize.B4.Rotate();
                case "B5縦": return iTextSharp.text.PageSize.B5;
                case "B5横": return iTextSharp.text.PageSize.B5.Rotate();
                default: return iTextSharp.text.PageSize.A4;
            }
        }

        /// <summary>
        /// 読込みファイルのページ数を取得
        /// </summary>
        /// <returns>読込みファイルのページ数</returns>
        public int GetNumberOfPage()
        {
            // Needs ReadTempFile to have run first, since pr is only set there.
            return pr.NumberOfPages;
        }

        /// <summary>
        /// アウトプット用のPDFファイルを読み込む
        /// </summary>
        /// <param name="tempFilePath">アウトプット用のPDFファイルパス</param>
        public void ReadTempFile(string tempFilePath)
        {
            // The reader stays open in pr until Dispose, so ImportedPage and GetNumberOfPage can
            // use it.
            pr = new PdfReader(tempFilePath);
        }

        /// <summary>
        /// アウトプットで出力したPDFの現在のページを描画へインポートする
        /// </summary>
        /// <param name="pageNumber">アウトプットで出力したPDFのページ</param>
        public void ImportedPage(int pageNumber)
        {
            // Places the page at the origin without scaling and makes the writer's direct content
            // the canvas for later drawing. It does not add a new page.
            PdfImportedPage importedPage = pw.GetImportedPage(pr, pageNumber);
            pcb = pw.DirectContent;
            pcb.AddTemplate(importedPage, 0, 0);
        }

        /// <summary>
        /// 新しく描画を生成する
        /// </summary>
        public void NewCreate()
        {
            // Sets the canvas for a fresh document; every drawing method below needs this, or
            // ImportedPage, to have run first.
            pcb = pw.DirectContent;
        }

        /// <summary>
        /// 新しくページを作る
        /// </summary>
        public void NewPage()
        {
            // Later drawing on pcb lands on the new page.
            doc.NewPage();
        }

        /// <summary>
        /// mmをPointに変換
        /// </summary>
        /// <param name="mm">mm</param>
        /// <returns>Point</returns>
        public static float ConvertMmToPoint(float mm)
        {
            // 2.8346 points per millimetre, about 72 / 25.4; for example, 10 mm gives 28.346
            // points.
            return mm * 2.8346f;
        }

        /// <summary>
        /// PointをMMに変換
        /// </summary>
        /// <param name="point">Point</param>
        /// <returns>mm</returns>
        public static float ConvertPointToMm(float point)
        {
            // Inverse of ConvertMmToPoint; for example, 28.346 points gives 10 mm.
            return point / 2.8346f;
        }

        /// <summary>
        /// PDFのY軸変換
        /// </summary>
        /// <param name="topPoint">Y軸（Point）</param>
        /// <returns>PDFの始点から規定Y軸（Point）引いたY軸（Point）</returns>
        private float ConvertTopLocation(float topPoint)
        {
            // Turns a downward offset from the top margin into PDF's upward y. For example, with
            // an A4 page of 842 points and a top margin of 0, an offset of 28.346 points becomes
            // 813.654.
            return doc.Top - topPoint;
        }

        /// <summary>
        /// 複数アイテムのCellListから表を設定
        /// </summary>
        /// <param name="itextCellList">ItextCellのクラスリスト</param>
        /// <param name="pdfCreator">PDFクラス</param>
        /// <param name="x">X軸</param>
        /// <param name="y">Y軸</param>
        /// <param name="width">表の横幅</param>
        /// <param name="relativeWidths">表の列幅の相対幅</param>
        /// <param name="locY">開始線</param>
        public void SetPdfPTable_iTextCellList(List<ItextCell> itextCellList, PdfCreator pdfCreator, float x, float y, float width, float[] relativeWidths, float locY = 0)
        {
            // A positive y is used as the start line. Otherwise y is subtracted from locY: locY 50
            // with y -10 starts at 60 mm, and y 0 keeps locY.
            if (y > 0)
            {
                locY = y;
            }
            else
            {
                locY -= y;
            }

            // Draws through the pdfCreator argument rather than this instance, and does not pass
            // on the table height that SetPdfPTable returns.
            pdfCreator.SetPdfPTable(relativeWidths,
                itextCellList,
                width,
                x,
                locY);
        }

        /// <summary>
        /// ItextCellのリストを追加
        /// </summary>
        /// <param name="itextCellList">追加先</param>
        /// <param name="value">このテキスト</param>
        /// <param name="height">このセルの高さ</param>
        /// <param name="hAlign">横寄せ</param>
        /// <param name="vAlign">縦寄せ</param>
        /// <param name="fontSize">フォントのサイズ</param>
        /// <param name="fontFamily">フォントの種類</param>
        /// <param name="fontStyle">フォントのスタイル</param>
        /// <param name="fontColor">フォントの色</param>
        /// <param name="leading">フォントの高さ調整</param>
        /// <param name="cellColor">背景の色</param>
        /// <param name="borderFont">ボーダーのスタイル</param>
        /// <param name="rowspan">複数行同じセルにする</param>
        /// <param name="colspan">複数列結合するか</param>
        /// <param name="borderLeft">左ボーダーの幅</param>
        /// <param name="borderTop">上ボーダーの幅</param>
        /// <param name="borderRight">右ボーダーの幅</param>
        /// <param name="borderBottom">下ボーダーの幅</param>
        /// <param name="border_Dashed">ボーダーが破線</param>
        public void addItextCellList(
            ref List<ItextCell> itextCellList,
            string value,
            float height,
            int hAlign,
            int vAlign,
            float fontSize,
            ItextFont.FontFamily fontFamily,
            int fontStyle,
            string fontColor,
            float leading,
            int cellColor = -1,
            int borderFont = 0,
            int rowspan = 1,
            int colspan = 1,
            float borderLeft = 0f,
            float borderTop = 0f,
            float borderRight = 0f,
            float borderBottom = 0f,
            int border_Dashed = 0)
        {
            // fontColor must be an "r,g,b" string, because ItextFont parses it.
            ItextFont itextFont = new ItextFont(fontSize, fontFamily, fontStyle, fontColor);
            ItextBorder itextBorder = null;
            // A border carrier is made only when at least one side width is above 0, and its
            // colours keep their defaults of 0. When all widths are 0, the cell keeps only the
            // borderFont flags.
            if (borderTop > 0 || borderRight > 0 || borderBottom > 0 || borderLeft > 0)
            {
                itextBorder = new ItextBorder(borderLeft, borderTop, borderRight, borderBottom);
            }

            // Padding is always 0 here; the other arguments pass through in the order of
            // ItextCell's constructor.
            itextCellList.Add(new ItextCell(
                value,
                itextFont,
                height,
                borderFont,
                hAlign,
                vAlign,
                rowspan,
                colspan,
                0f,
                leading,
                cellColor,
                itextBorder,
                border_Dashed));
        }

        /// <summary>
        /// ItextCellのリストを追加（配列）
        /// </summary>
        /// <param name="itextCellList">追加先</param>
        /// <param name="valueArray">このテキストの配列</param>
        /// <param name="height">このセルの高さ</param>
        /// <param name="hAlign">横寄せ</param>
        /// <param name="vAlign">縦寄せ</param>
        /// <param name="fontSize">フォントのサイズ</param>
        /// <param name="fontFamily">フォントの種類</param>
        /// <param name="fontStyle">フォントのスタイル</param>
        /// <param name="fontColor">フォントの色</param>
        /// <param name="leading">フォントの高さ調整</param>
        /// <param name="cellColor">背景の色</param>
        /// <param name="borderFont">ボーダーのスタイル</param>
        /// <param name="borderLeft">左ボーダーの幅</param>
        /// <param name="borderTop">上ボーダーの幅</param>
        /// <param name="borderRight">右ボーダーの幅</param>
        /// <param name="borderBottom">下ボーダーの幅</param>
        /// <param name="border_Dashed">ボーダーが破線</param>
        public void addItextCellList(
            ref List<ItextCell> itextCellList,
            string[] valueArray,
            float height,
            int hAlign,
            int vAlign,
            float fontSize,
            ItextFont.FontFamily fontFamily,
            int fontStyle,
            string fontColor,
            float leading,
            int cellColor = -1,
            int borderFont = 0,
            float borderLeft = 0f,
            float borderTop = 0f,
            float borderRight = 0f,
            float borderBottom = 0f,
            int border_Dashed = 0)
        {
            // One font and one border carrier are shared by all the cells built from the array.
            ItextFont itextFont = new ItextFont(fontSize, fontFamily, fontStyle, fontColor);
            ItextBorder itextBorder = null;
            if (borderTop > 0 || borderRight > 0 || borderBottom > 0 || borderLeft > 0)
            {
                itextBorder = new ItextBorder(borderLeft, borderTop, borderRight, borderBottom);
            }

            foreach (string value in valueArray)
            {
                // Each string becomes one cell with rowspan and colspan 1, added in array order,
                // so an array as long as the column count fills one table row.
                itextCellList.Add(new ItextCell(
                    value,
                    itextFont,
                    height,
                    borderFont,
                    hAlign,
                    vAlign,
                    1,
                    1,
                    0,
                    leading,
                    cellColor,
                    itextBorder,
                    border_Dashed));
            }
        }

        /// <summary>
        /// 表を設定
        /// </summary>
        /// <param name="relativeWidths">表の列幅の相対幅</param>
        /// <param name="itextCellList">ItextCellのクラスリスト</param>
        /// <param name="width">表の横幅</param>
        /// <param name="locX">開始X軸</param>
        /// <param name="locY">開始Y軸</param>
        /// <returns>表の高さ</returns>
        public float SetPdfPTable(float[] relativeWidths, List<ItextCell> itextCellList, float width, float locX, float locY)
        {
            // The number of relative widths sets the column count, and cells fill rows left to
            // right in list order.
            PdfPTable pdfPTable = new PdfPTable(relativeWidths);
            // The width is given in millimetres and becomes the table's absolute width in points.
            pdfPTable.TotalWidth = ConvertMmToPoint(width);

            //表に項目を入れる
            foreach (ItextCell editItextCell in itextCellList)
            {
                pdfPTable.AddCell(editItextCell.cell);
            }

            // Rows 0 to -1 means every row is written, with locX and locY as the table's top-left
            // corner. WriteSelectedRows returns the y just below the last row.
            float tableLength = pdfPTable.WriteSelectedRows(0, -1, ConvertMmToPoint(locX), ConvertTopLocation(ConvertMmToPoint(locY)), pcb);
            // Returns the table's bottom edge in millimetres below the top margin; for example, a
            // table started at locY 20 that is 15 mm tall gives about 35.
            return ConvertPointToMm(ConvertTopLocation(tableLength));
        }

        /// <summary>
        /// 自動調整させるセルの幅に合うようにフォントサイズを自動調整する
        /// </summary>
        /// <param name="value">出力テキスト</param>
        /// <param name="width">自動調整させるセルの幅</param>
        /// <param name="fontSize">出力開始するフォントサイズ</param>
        /// <param name="fontFamily">フォントの種類</param>
        /// <param name="fontStyle">フォントのスタイル</param>
        /// <param name="fontColor">フォントの色</param>
        /// <returns>フォントサイズ</returns>
        public float getAdjustmentFontSize(string value, float width, float fontSize, ItextFont.FontFamily fontFamily, int fontStyle, string fontColor)
        {
            // The starting size comes from fontSize; here the font is used only to measure width.
            ItextFont itextFont = new ItextFont(fontSize, fontFamily, fontStyle, fontColor);
            return getFontSize(value, itextFont.font, width);
        }

        /// <summary>
        /// 自動調整させるセルの幅に合うようにフォントサイズを自動調整する
        /// </summary>
        /// <param name="value">出力テキスト</param>
        /// <param name="font">出力フォント</param>
        /// <param name="width">自動調整させるセルの幅</param>
        /// <returns></returns>
        public float getFontSize(string value, Font font, float width)
        {
            float pointWidth = ConvertMmToPoint(width);

            // Steps down by 0.5 points from the font's size until the text is narrower than the
            // width. For example, text 40 points wide at size 12 in a 10 mm (28.346 point) cell
            // gives 8.5, since 40 × 8.5 / 12 = 28.33.
            for (float pointSize = font.Size; 0 < pointSize; pointSize -= 0.5f)
            {
                if (font.BaseFont.GetWidthPoint(value, pointSize) < pointWidth)
                {
                    return pointSize;
                }
            }
            // If no size down to 0.5 fits, the original size is returned unchanged. An empty
            // string fits at the first step.
            return font.Size;
        }

        /// <summary>
        /// バーコード（Code39）設定
        /// </summary>
        /// <param name="code">バーコード化しパターン</param>
        /// <param name="x">バーコード幅</param>
        /// <param name="size">バーコードの高さ</param>
        /// <param name="locX">X軸</param>
        /// <param name="locY">Y軸</param>
        public void SetCode39(string code, float x, float size, float locX, float locY)
        {
            Barcode39 barcode39 = new Barcode39();
            barcode39.Code = code;
            barcode39.X = x;
            barcode39.Size = size;
            // Leaves the start and stop asterisks out of the human-readable text.
            barcode39.StartStopText = false;
            Image image = barcode39.CreateImageWithBarcode(pcb, null, null);
            // Width and height come from the generated image, in points. The bottom edge is set at
            // locY plus the image height in millimetres, so locY marks the barcode's top edge.
            pcb.AddImage(image, image.Width, 0, 0, image.Height, ConvertMmToPoint(locX), ConvertTopLocation(ConvertMmToPoint(locY + ConvertPointToMm(image.Height))));
        }

        /// <summary>
        /// イメージ設定
        /// </summary>
        /// <param name="imageFilePath">イメージ画像のファイルパス</param>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        /// <param name="locX">X軸</param>
        /// <param name="locY">Y軸</param>
        public void SetImage(string imageFilePath, float width, float height, float locX, float locY)
        {
            Image image = Image.GetInstance(imageFilePath);
            // Same top-edge rule as SetCode39: the bottom-left corner goes at locY + height mm
            // from the top, so locY 20 with height 10 puts it at 30.
            image.SetAbsolutePosition(ConvertMmToPoint(locX), ConvertTopLocation(ConvertMmToPoint(locY + height)));
            // Scales to exactly width by height millimetres, ignoring the image's own aspect
            // ratio.
            image.ScaleAbsoluteWidth(ConvertMmToPoint(width));
            image.ScaleAbsoluteHeight(ConvertMmToPoint(height));
            pcb.AddImage(image);
        }

        /// <summary>
        /// テキスト設定
        /// </summary>
        /// <param name="text">テキスト</param>
        /// <param name="locX">X軸</param>
        /// <param name="locY">Y軸</param>
        /// <param name="itextFont">フォント</param>
        public void SetText(string text, float locX, float locY, ItextFont itextFont)
        {
            pcb.BeginText();
            pcb.SetFontAndSize(itextFont.font.BaseFont, itextFont.font.Size);
            // The text matrix sets where the baseline starts, so locY is the baseline's offset
            // from the top margin, not the top of the glyphs.
            pcb.SetTextMatrix(ConvertMmToPoint(locX), ConvertTopLocation(ConvertMmToPoint(locY)));
            pcb.ShowText(text);
            pcb.EndText();
        }

        /// <summary>
        /// 直線設定
        /// </summary>
        /// <param name="leftX">始点X軸</param>
        /// <param name="topY">始点Y軸</param>
        /// <param name="rightX">終点X軸</param>
        /// <param name="bottomY">終点Y軸</param>
        /// <param name="lineWidth">線の太さ</param>
        public void SetLine(float leftX, float topY, float rightX, float bottomY, float lineWidth = 0.3f)
        {
            // Width and dash are set on the shared canvas with no SaveState, so they stay in force
            // for later drawing. The one-argument SetLineDash gives a solid line.
            pcb.SetLineWidth(lineWidth);//線の太さ
            pcb.SetLineDash(1f); //実線
            pcb.MoveTo(ConvertMmToPoint(leftX), ConvertTopLocation(ConvertMmToPoint(topY)));//始点
            pcb.LineTo(ConvertMmToPoint(rightX), ConvertTopLocation(ConvertMmToPoint(bottomY)));//終点
            pcb.Stroke();
        }

        /// <summary>
        /// 点線設定
        /// </summary>
        /// <param name="leftX">始点X軸</param>
        /// <param name="topY">始点Y軸</param>
        /// <param name="rightX">終点X軸</param>
        /// <param name="bottomY">終点Y軸</param>
        /// <param name="lineWidth">線の太さ</param>
        /// <param name="unitsOn">点線→～pxで切り替え</param>
        /// <param name="unitsOf">点線→～pxで切り替え</param>
        public void SetDotLine(float leftX, float topY, float rightX, float bottomY, float lineWidth = 0.3f, float unitsOn = 1, float unitsOf = 1)
        {
            pcb.SetLineWidth(lineWidth);//線の太さ
            // The dash is unitsOn points on and unitsOf points off, starting at phase 0. These
            // settings also stay on the canvas afterwards.
            pcb.SetLineDash(unitsOn, unitsOf, 0); //点線に見える（.1, .4, .0を変えると少し変わる）
            pcb.MoveTo(ConvertMmToPoint(leftX), ConvertTopLocation(ConvertMmToPoint(topY)));//始点
            pcb.LineTo(ConvertMmToPoint(rightX), ConvertTopLocation(ConvertMmToPoint(bottomY)));//終点
            pcb.Stroke();
        }

        /// <summary>
        /// 四角形設定
        /// </summary>
        /// <param name="x">X軸</param>
        /// <param name="y">Y軸</param>
        /// <param name="h">高さ</param>
        /// <param name="w">幅</param>
        /// <param name="lineWidth">線の太さ</param>
        public void SetQuadrangle(float x, float y, float h, float w, float lineWidth = 0.5f)
        {
            // The parameter order here is h then w, while SetDotQuadrangle takes w then h.
            pcb.SetLineWidth(lineWidth);//線の太さ
            pcb.SetLineDash(1f);//実線
            // The rectangle's lower-left corner is at y + h mm from the top, so x and y mark its
            // top-left corner.
            pcb.Rectangle(ConvertMmToPoint(x), ConvertTopLocation(ConvertMmToPoint(y + h)), ConvertMmToPoint(w), ConvertMmToPoint(h));//始点
            pcb.Stroke();
        }

        /// <summary>
        /// 点線四角形設定
        /// </summary>
        /// <param name="x">X軸</param>
        /// <param name="y">Y軸</param>
        /// <param name="w">幅</param>
        /// <param name="h">高さ</param>
        /// <param name="lineWidth">線の太さ</param>
        /// <param name="unitsOn">点線→～pxで切り替え</param>
        /// <param name="unitsOf">点線→～pxで切り替え</param>
        public void SetDotQuadrangle(float x, float y, float w, float h, float lineWidth = 0.5f, float unitsOn = 1, float unitsOf = 1)
        {
            pcb.SetLineWidth(lineWidth);//線の太さ
            pcb.SetLineDash(unitsOn, unitsOf, 0); //点線に見える（.1, .4, .0を変えると少し変わる）
            // Same placement as SetQuadrangle, drawn with the dash pattern set above.
            pcb.Rectangle(ConvertMmToPoint(x), ConvertTopLocation(ConvertMmToPoint(y + h)), ConvertMmToPoint(w), ConvertMmToPoint(h));//始点
            pcb.Stroke();
        }

        /// <summary>
        /// 読み込みファイルを新規PDFファイルにインポートし、描画
        /// </summary>
        /// <param name="importFilePath">読み込みファイル</param>
        public void ImportFile(string importFilePath)
        {
            PdfReader pdfReader = new PdfReader(importFilePath);
            int pageCount = pdfReader.NumberOfPages;
            // pcb must already be set, since each imported page is drawn on it.
            for (int j = 1; j <= pageCount; j++)
            {
                // The page size is set before NewPage so that the new page takes the imported
                // page's rotated size.
                doc.SetPageSize(pdfReader.GetPageSizeWithRotation(j));
                doc.NewPage();
                PdfImportedPage importedPage = pw.GetImportedPage(pdfReader, j);
                // Pages with no rotation are copied as they are; rotated pages are drawn turned by
                // their rotation and moved back onto the page.
                if (pdfReader.GetPageRotation(j) == 0)
                {
                    pcb.AddTemplate(importedPage, 1, 0, 0, 1, 0, 0);
                }
                else if (pdfReader.GetPageRotation(j) == 180)
                {
                    // 180 degrees: flips both axes and shifts by the full width and height so the
                    // page lands back inside the page box.
                    pcb.AddTemplate(importedPage, -1, 0, 0, -1, pdfReader.GetPageSizeWithRotation(j).Width, pdfReader.GetPageSizeWithRotation(j).Height);
                }
                else if (pdfReader.GetPageRotation(j) == 270)
                {
                    // 270 degrees: turns a quarter and shifts right by the rotated width.
                    pcb.AddTemplate(importedPage, 0, 1, -1, 0, pdfReader.GetPageSizeWithRotation(j).Width, 0);
                }
                else
                {
                    // Any other rotation, including 90, takes a quarter turn the other way, with a
                    // shift up by the rotated height.
                    pcb.AddTemplate(importedPage, 0, -1, 1, 0, 0, pdfReader.GetPageSizeWithRotation(j).Height);
                }
            }
            // Releases the writer's data for this reader before closing it, once all its pages
            // have been added.
            pw.FreeReader(pdfReader);
            pdfReader.Close();
            pdfReader = null;
        }

        /// <summary>
        /// インスタンス生成したクラスを解放
        /// </summary>
        public void Dispose()
        {
            // Closes the document, then the writer, then the reader. Each step is skipped when
            // that object was never created.
            if (doc != null)
            {
                doc.Close();
                doc.Dispose();
            }

            if (pw != null)
            {
                pw.Close();
                pw.Dispose();
            }

            if (pr != null)
            {
                pr.Close();
                pr.Dispose();
            }
        }
        #endregion
    }
}
