/*
 * Changes cells on the worksheets of a workbook through Excel COM interop: clearing a block,
 * drawing borders, inserting cells, setting a column width, and pasting a range from another
 * workbook as a picture. Each block method finds a sheet by name (or takes the first sheet when no
 * name is given), takes the cell at the top-left corner and resizes it to a rows-by-columns range.
 * The results go into the shared xlRange and xlRange2 fields. Every COM reference a method obtains
 * is then passed to MRComObject, most of them inside a finally block. copyPaste works only through
 * class fields: the source workbook's fields and the target sheet taken from xlSheets, which must
 * already be set up on this instance.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Threading;
using Excel = Microsoft.Office.Interop.Excel;

namespace Core
{
    public partial class ExcelDealer : IDisposable
    {
        /// <summary>
        /// 掃除 Excel中某個Range
        /// </summary>
        /// <param name="r">欲掃除的 Excel內sheet之上端列數</param>
        /// <param name="c">欲掃除的 Excel內sheet之左端行數</param>
        /// <param name="rCount">欲掃除的列數</param>
        /// <param name="cCount">欲掃除的行數</param>
        /// <param name="sheetName">欲掃除的 Excel內sheet名，空白時為第一個sheet</param>
        public void ClearCell(int r, int c, int rCount, int cCount, string sheetName = "")
        {
            // The worksheet and the Cells collection are locals, but xlRange and xlRange2 are
            // instance fields, so each call overwrites whatever the other methods last left in
            // them.
            Excel.Worksheet sheet = null;
            Excel.Range cellRange = null;

            try
            {
                // A null or empty name selects the sheet at 1-based index 1 in xlSheets; any other
                // value is looked up by sheet name.
                if (string.IsNullOrEmpty(sheetName))
                {
                    sheet = xlSheets[1];
                    sheetName = sheet.Name;
                }
                else
                {
                    sheet = xlSheets[sheetName];
                }
                cellRange = sheet.Cells;

                // Example: r=2, c=3, rCount=4, cCount=5 gives Cells[2,3] = C2, and Resize[4,5]
                // extends it to C2:G5, which Clear empties of both contents and formatting.
                xlRange = cellRange[r, c];
                xlRange2 = xlRange.Resize[rCount, cCount];
                xlRange2.Clear();
            }
            finally
            {
                // References are passed to MRComObject in the reverse of the order they were
                // obtained, and the finally block makes this happen even when the sheet lookup or
                // Resize throws.
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref cellRange);
                MRComObject(ref sheet);
            }
        }

        /// <summary>
        /// 將Excel中某個Range加上框線
        /// </summary>
        /// <param name="xlBInfo">框線設定</param>
        /// <param name="sheetName">欲加框線的 Excel內sheet名，空白時為第一個sheet</param>
        /// <param name="r">欲加框線的 Excel內sheet之上端列數</param>
        /// <param name="c">欲加框線的 Excel內sheet之左端行數</param>
        /// <param name="rCount">欲加框線的列數</param>
        /// <param name="cCount">欲加框線的行數</param>
        public void DrawBordersOfExcelRange(xlBordersInfo xlBInfo, string sheetName = "", int r = 1, int c = 1, int rCount = 1, int cCount = 1)
        {
            Excel.Worksheet sheet = null;
            Excel.Range cellRange = null;
            Excel.Borders xlBorders = null;
            // One Border variable is reused for every selected border line rather than holding one
            // per line.
            Excel.Border tBorder = null;

            try
            {                
                if (string.IsNullOrEmpty(sheetName))
                {
                    sheet = xlSheets[1];
                    sheetName = sheet.Name;
                }
                else
                {
                    sheet = xlSheets[sheetName];
                }
                cellRange = sheet.Cells; 
                
                xlRange = cellRange[r, c];
                xlRange2 = xlRange.Resize[rCount, cCount];
                // Borders is indexed by XlBordersIndex; each true flag in xlBInfo selects one
                // line, and every selected line gets the same weight, color and line style from
                // xlBInfo.
                xlBorders = xlRange2.Borders;

                if (xlBInfo.edgeTop)
                {
                    // xlEdgeTop and the other edge indexes style only the outer outline of the
                    // whole range, not each cell inside it.
                    tBorder = xlBorders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeTop];
                    tBorder.Weight = xlBInfo.boderWeight;
                    tBorder.Color = xlBInfo.boderColor;
                    tBorder.LineStyle = xlBInfo.boderLineStyle;

                    // tBorder is handed to MRComObject at once, so only one Border reference is
                    // held before the variable is reused for the next line.
                    MRComObject(ref tBorder);
                }
                if (xlBInfo.edgeLeft)
                {
                    
                    tBorder = xlBorders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeLeft];
                    tBorder.Weight = xlBInfo.boderWeight;
                    tBorder.Color = xlBInfo.boderColor;
                    tBorder.LineStyle = xlBInfo.boderLineStyle;

                    MRComObject(ref tBorder);
                }
                if (xlBInfo.edgeRight)
                {
                    tBorder = xlBorders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeRight];
                    tBorder.Weight = xlBInfo.boderWeight;
                    tBorder.Color = xlBInfo.boderColor;
                    tBorder.LineStyle = xlBInfo.boderLineStyle;

                    MRComObject(ref tBorder);
                }
                if (xlBInfo.edgeBottom)
                {
                    tBorder = xlBorders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeBottom];
                    tBorder.Weight = xlBInfo.boderWeight;
                    tBorder.Color = xlBInfo.boderColor;
                    tBorder.LineStyle = xlBInfo.boderLineStyle;

                    MRComObject(ref tBorder);
                }

                // Inside lines fall between the rows (horizontal) or columns (vertical) within the
                // range, as opposed to its outline.
                if (xlBInfo.insideHorizontal)
                {
                    tBorder = xlBorders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlInsideHorizontal];
                    tBorder.Weight = xlBInfo.boderWeight;
                    tBorder.Color = xlBInfo.boderColor;
                    tBorder.LineStyle = xlBInfo.boderLineStyle;

                    MRComObject(ref tBorder);
                }
                if (xlBInfo.insideVertical)
                {
                    tBorder = xlBorders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlInsideVertical];
                    tBorder.Weight = xlBInfo.boderWeight;
                    tBorder.Color = xlBInfo.boderColor;
                    tBorder.LineStyle = xlBInfo.boderLineStyle;

                    MRComObject(ref tBorder);
                }

                // Diagonal lines are drawn through each cell of the range; xlDiagonalDown runs
                // from top-left to bottom-right and xlDiagonalUp from bottom-left to top-right.
                if (xlBInfo.xlDiagonalDown)
                {
                    tBorder = xlBorders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlDiagonalDown];
                    tBorder.Weight = xlBInfo.boderWeight;
                    tBorder.Color = xlBInfo.boderColor;
                    tBorder.LineStyle = xlBInfo.boderLineStyle;

                    MRComObject(ref tBorder);
                }
                if (xlBInfo.xlDiagonalUp)
                {
                    tBorder = xlBorders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlDiagonalUp];
                    tBorder.Weight = xlBInfo.boderWeight;
                    tBorder.Color = xlBInfo.boderColor;
                    tBorder.LineStyle = xlBInfo.boderLineStyle;

                    MRComObject(ref tBorder);
                }
            }
            finally
            {                
                // tBorder is passed again here for the case where an edge block throws before
                // reaching its own MRComObject call.
                MRComObject(ref tBorder);
                MRComObject(ref xlBorders);
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref cellRange);
                MRComObject(ref sheet);
            }
        }

        /// <summary>
        /// 於Excel中某個Range插入範圍
        /// </summary>
        /// <param name="eArea">欲插入的範圍(上端列數、左端行數、列數、行數)</param>
        /// <param name="isd">插入後原儲存格的移動方向</param>
        /// <param name="sheetName">欲插入的 Excel內sheet名，空白時為第一個sheet</param>
        public void InsertRange(NsExArea eArea, NsExInsertShiftDirection isd = NsExInsertShiftDirection.xlShiftDown, string sheetName = "")
        {
            Excel.Worksheet sheet = null;
            Excel.Range cellRange = null;

            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    sheet = xlSheets[1];
                    sheetName = sheet.Name;
                }
                else
                {
                    sheet = xlSheets[sheetName];
                }
                cellRange = sheet.Cells;

                // eArea gives the corner and the size; for example rNum=5, cNum=1, rCount=2,
                // cCount=3 inserts new cells over A5:C6.
                xlRange = cellRange[eArea.rNum, eArea.cNum];
                xlRange2 = xlRange.Resize[eArea.rCount, eArea.cCount];
                // With xlShiftDown the cells already in that block move down by rCount rows, and
                // the new cells copy their formatting from the cells to the right or below.
                xlRange2.Insert(isd, xlInsertFormatOrigin.xlFormatFromRightOrBelow);
            }
            finally
            {
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref cellRange);
                MRComObject(ref sheet);
            }
        }


        public void copyPaste(string pasteFile, string copyFilePath, int copyR1, int copyC1, int copyR2, int copyC2, int PasteR, int PasteC)
        {
            // Each field is passed to MRComObject before it is reassigned, so the reference from
            // an earlier call is not simply overwritten.
            MRComObject(ref this.xlBooks);           
            this.xlBooks = this.xlApp.Workbooks;
            MRComObject(ref this.xlBook2);
            // Every optional argument of Open is Type.Missing, so Excel's defaults apply when the
            // source workbook at copyFilePath is opened.
            this.xlBook2 = this.xlBooks.Open(copyFilePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            MRComObject(ref this.xlSheets2);
            this.xlSheets2 = this.xlBook2.Sheets;
            MRComObject(ref this.xlSheet2);
            // Only the first sheet of the opened workbook is used as the copy source.
            this.xlSheet2 = (Excel.Worksheet)this.xlSheets2[(object)1];
            // Excel is made visible here and hidden again after the paste, so the window shows
            // only while the copy and paste run.
            this.xlApp.Visible = true;
            this.xlSheet2.Activate();
            
            // The range is built from two corner cells; for example copyR1=1, copyC1=1, copyR2=10,
            // copyC2=4 gives A1:D10.
            Excel.Range copyRange = this.xlSheet2.Range[this.xlSheet2.Cells[(object)copyR1, (object)copyC1], this.xlSheet2.Cells[(object)copyR2, (object)copyC2]];
            // The method pauses two seconds and activates the source sheet again before copying.
            Thread.Sleep(2000);
            this.xlSheet2.Activate();
            // CopyPicture puts an image of the range onto the clipboard instead of its cell
            // values, so what is pasted later is a picture.
            copyRange.CopyPicture(Microsoft.Office.Interop.Excel.XlPictureAppearance.xlScreen, Microsoft.Office.Interop.Excel.XlCopyPictureFormat.xlPicture);
            MRComObject(ref this.xlSheet);
            // The target is the first sheet of xlSheets, the sheet collection this instance
            // already holds, not a sheet of the workbook opened above.
            this.xlSheet = (Excel.Worksheet)this.xlSheets[(object)1];
            this.xlSheet.Activate();
            MRComObject(ref this.pasteRange);
            this.pasteRange = this.xlSheet.Range[this.xlSheet.Cells[(object)PasteR, (object)PasteC], this.xlSheet.Cells[(object)PasteR, (object)PasteC]];
            this.xlSheet.Activate();
            // The one-cell paste range at PasteR, PasteC is selected because the Paste call below
            // relies on the current selection.
            this.pasteRange.Select();
            Thread.Sleep(2000);
            this.xlSheet.Activate();
            // With Destination missing, Worksheet.Paste places the clipboard picture at the
            // current selection, so its top-left corner lands on the selected cell.
            this.xlSheet.Paste(Type.Missing, Type.Missing);
            this.xlSheet.Select(Type.Missing);
            this.xlApp.Visible = false;
            // Only the source workbook is closed; xlBook2, xlSheets2 and xlSheet2 keep their
            // references until the next call passes them to MRComObject.
            this.xlBook2.Close(Type.Missing, Type.Missing, Type.Missing);
        }

        /// <summary>
        /// 變更Excel中某一行的欄寬
        /// </summary>
        /// <param name="colNum">欲變更的行數</param>
        /// <param name="width">欄寬</param>
        /// <param name="sheetName">欲變更的 Excel內sheet名，空白時為第一個sheet</param>
        public void changeColwidth(int colNum, int width, string sheetName = "")
        {
            Excel.Worksheet sheet = null;

            // Only an empty string picks the first sheet here; any other value is looked up by
            // name.
            if(sheetName != "")
            {
                sheet = xlSheets[sheetName];
            }
            else
            {
                sheet = xlSheets[1];
            }
            
            // Setting ColumnWidth on a single cell in row 1 changes the width of the whole column
            // colNum, measured in Excel's character-width units.
            sheet.Range[sheet.Cells[1, colNum], sheet.Cells[1, colNum]].ColumnWidth = width;
            MRComObject(ref sheet);
        }
    }
}
