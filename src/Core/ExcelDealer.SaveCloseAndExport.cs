/*
 * Places pictures in cells, reads cell positions, sets number formats and column widths, saves the
 * workbook, exports sheets to PDF and closes Excel, all through the Excel COM interop objects that
 * the ExcelDealer class keeps in fields (xlApp, xlBooks, xlBook, xlSheets, xlSheet, xlRange,
 * xlRange2 and the pivot caches). Most methods pick a worksheet by name, or take the first sheet
 * when the name is empty. Each method hands every COM object it touched to MRComObject in a
 * finally block. The expected order is editing calls, then PreserveBook, then CloseExcelBook or
 * QuitExcelApplication, which tear the shared objects down from sheet level up to the application.
 */
using System;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Excel;
using System.IO;
using System.Data;
using System.Reflection;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace Core
{
    /// <summary>
    /// Excelデータファイルを操作するクラス
    /// </summary>
    public partial class ExcelDealer : IDisposable
    {
        #region エクセルを操作する (35)

        /// <summary>
        /// エクセルファイルで、セルの下部(中央)に画像を挿入する。
        /// </summary>
        /// <param name="pictureFileName">画像のファイル名</param>
        /// <param name="r">セルの行座標</param>
        /// <param name="c">セルの列座標</param>
        /// <param name="w">追加範囲の横幅</param>
        /// <param name="h">追加範囲の高さ</param>
        /// <param name="cellHeight">セルの高さ</param>
        /// <param name="correntPath">データ保存先のappPath</param>
        /// <param name="foldername">データ保存先のフォルダ名</param>
        /// <param name="sheetName">対象ワークシート名[デフォルト:Sheet1]</param>
        public void AddCellPictureBottom(string pictureFileName, int r, int c, double w, double h, double cellHeight, 
            string correntPath, string foldername, string sheetName = "")
        {
            // Each COM object is declared null outside the try so the finally block can pass it to
            // MRComObject even when a step in the try throws.
            Excel.Worksheet xlSheet = null;
            Excel.Range myrange = null;
            Excel.Shapes xlShapes = null;
            Excel.Shape shape = null;
            try
            {
                if (sheetName != "")
                {
                    xlSheet = (Excel.Worksheet)xlSheets[sheetName];
                }
                else
                {
                    xlSheet = (Excel.Worksheet)xlSheets[1];
                }
                myrange = xlSheet.Cells;
                object cellcolor = myrange.Borders.Color;

                // The target cell is stored in the shared xlRange field, and the finally block
                // below passes that field to MRComObject as well.
                this.xlRange = (Excel.Range)myrange[r, c];
                xlRange.RowHeight = cellHeight;
                xlRange.ColumnWidth = w;

                xlShapes = xlSheet.Shapes;

                // Width, top and left are read after the cell is sized to w and cellHeight but
                // before it is enlarged below, so the picture gets the unenlarged column width.
                // targetY holds Left and targetX holds Top.
                float cellWidth = Convert.ToSingle(xlRange.Width);
                float targetX = Convert.ToSingle(xlRange.Top);
                float targetY = Convert.ToSingle(xlRange.Left);

                //エクセルシート上の画像のサイズ調整
                xlRange.ColumnWidth = w + 1.5;
                // The column grows by 1.5 and the row by 10, which leaves room for the 4 point
                // left offset and 5 point downward offset of the picture.
                xlRange.RowHeight = cellHeight + 10;

                // 挿入する図のパス指定
                string picturefolderPath = System.IO.Path.Combine(correntPath, foldername);
                // The picture is embedded rather than linked, and its bottom edge sits 5 points
                // below the original cell bottom. Example: Left 48, Top 30, cellHeight 60, h 50
                // gives left 52 and top 30+60-50+5=45, so it ends at 95 inside the row now ending
                // at 100.
                shape = xlShapes.AddPicture(
                    System.IO.Path.Combine(picturefolderPath, pictureFileName),
                    Microsoft.Office.Core.MsoTriState.msoFalse,
                    Microsoft.Office.Core.MsoTriState.msoTrue,
                    targetY + 4, targetX + (float)cellHeight - (float)h + 5, 
                    cellWidth, (float)h);
                //セルに合わせて移動・サイズ変更する
                shape.Placement = Excel.XlPlacement.xlMoveAndSize;
                // Gives the picture a single one-point border line in scheme colour 22.
                shape.Line.Style = Microsoft.Office.Core.MsoLineStyle.msoLineSingle;
                shape.Line.Weight = 1;
                shape.Line.ForeColor.SchemeColor = 22;
            }
            finally
            {
                MRComObject(ref xlSheet);
                MRComObject(ref myrange);
                MRComObject(ref xlRange);
                MRComObject(ref xlShapes);
                MRComObject(ref shape);
            }
        }

        /// <summary>
        /// セルの座標を返す
        /// </summary>
        /// <param name="sheetName">対象ワークシート名[デフォルト:Sheet1]</param>
        /// <param name="r">セルの行座標</param>
        /// <param name="c">セルの列座標</param>
        public xyDouble GetCellLoc(string sheetName = "", int r = 1, int c = 1)
        {
            // The -1 values only satisfy definite assignment for the struct; an exception in the
            // try propagates, so they are never returned.
            xyDouble vec;
            vec.x = -1;
            vec.y = -1;

            Excel.Worksheet xlSheet = null;
            Excel.Range myrange = null;
            try
            {
                if (sheetName == "")
                {
                    xlSheet = (Excel.Worksheet)xlSheets[1]; //指定のない場合、Sheet(1)に記録する
                    sheetName = xlSheet.Name;
                }
                else
                {
                    xlSheet = (Excel.Worksheet)xlSheets[sheetName];
                }
                myrange = xlSheet.Cells;
                this.xlRange = (Excel.Range)myrange[r, c];

                // Top and Left come from Excel in points, measured from the top-left corner of the
                // sheet.
                vec.y = xlRange.Top;
                vec.x = xlRange.Left;
            }
            finally
            {
                MRComObject(ref myrange);
                MRComObject(ref xlSheet);
            }

            return vec;
        }

        /// <summary>
        /// <para>上書き保存します</para>
        /// <para>PreserveBook</para>
        /// </summary>
        public void PreserveBook(string fileName = "", FileFormat? fileFormat = null)
        {
            //オブジェクトのメモリ解放
            MRComObject(ref xlSheet);

            // The field is passed to MRComObject first so the previous sheet reference is not left
            // behind when the first sheet is activated for saving.
            xlSheet = (Excel.Worksheet)xlSheets[1];
            xlSheet.Activate();


            //上書きの場合はブック名を指定
            if (fileName.Length <= 0)
            {
                // An empty fileName saves over the workbook's own full path.
                fileName = xlBook.FullName;
            }

            //上書き保存時の警告ダイアログを非表示
            xlApp.DisplayAlerts = false;
            if (!fileFormat.HasValue)
            {
                // With no explicit format the lower-cased extension picks one, so "Report.TXT"
                // becomes ".txt" and saves as Csv, and unknown extensions fall back to XlsxOrXls.
                string extension = Path.GetExtension(fileName).ToLower();
                switch (extension)
                {
                    case ".xlsx":
                        fileFormat = FileFormat.XlsxOrXls;
                        break;
                    case ".xls":
                        fileFormat = FileFormat.Xls;
                        break;
                    case ".csv":
                    case ".txt":
                        fileFormat = FileFormat.Csv;
                        break;
                    default:
                        fileFormat = FileFormat.XlsxOrXls;
                        break;
                }
            }
            // The FileFormat value is cast straight to XlFileFormat, so its numeric values must
            // match Excel's format codes.
            xlBook.SaveAs(fileName,
                                (Excel.XlFileFormat)fileFormat.Value,
                                Type.Missing,
                                Type.Missing,
                                Type.Missing,
                                Type.Missing,
                                Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
                                Type.Missing,
                                Type.Missing,
                                Type.Missing,
                                Type.Missing,
                                Type.Missing
                                    );
            // Alerts are switched back on only after SaveAs returns normally.
            xlApp.DisplayAlerts = true;
        }

        /// <summary>
        /// <para>ブックを閉じます</para>
        /// <para>CloseExcelBook</para>
        /// </summary>
        public void CloseExcelBook()
        {
            //以下の重なっているオブジェクトを順次解放しないと、
            //エクセルアプリケーションのプロセスが消えてくれません。
            //メモリの解放はガベージ　コレクタが行うので、
            //なんかキモーイ感じがしますが個別にオブジェク　トの解放を
            //しておきます。　

            if (this.xlSheet != null)
            {
                // Sheet-level and pivot-cache objects are handed to MRComObject before the
                // workbook is closed, going from the innermost object outward.
                MRComObject(ref xlSheet);
            }
            if (this.xlPivotCache != null)
            {
                MRComObject(ref xlPivotCache);
            }
            if (this.xlPivotCaches != null)
            {
                MRComObject(ref xlPivotCaches);
            }
            if (this.xlSheets != null)
            {
                MRComObject(ref xlSheets);
            }
            // The try/finally makes sure xlBook and xlBooks still go to MRComObject even if Close
            // throws. Close discards unsaved changes because SaveChanges is false.
            try
            {
                if (this.xlBook != null)
                {
                    xlBook.Close(false, Type.Missing, Type.Missing);
                }
            }
            finally
            {
                if (this.xlBook != null)
                {
                    MRComObject(ref xlBook);
                }
                // Setting the field to null lets later calls such as QuitExcelApplication skip the
                // workbook.
                this.xlBook = null;
                if (this.xlBooks != null)
                {
                    MRComObject(ref xlBooks);
                }
            }
        }

        /// <summary>
        /// <para>エクセルアプリケーションを終了させます</para>
        /// <para>QuitExcelApplication</para>
        /// </summary>
        public void QuitExcelApplication()
        {
            //以下の重なっているオブジェクトを順次解放しないと、
            //エクセルアプリケーションのプロセスが消えてくれません。
            //メモリの解放はガベージ　コレクタが行うので、
            //なんかキモーイ感じがしますが個別にオブジェク　トの解放を
            //しておきます。　

            if (this.xlSheet != null)
            {
                // Same teardown order as CloseExcelBook, extended with quitting the application;
                // here Close has no try/finally around it.
                MRComObject(ref xlSheet);
            }
            if (this.xlPivotCache != null)
            {
                MRComObject(ref xlPivotCache);
            }
            if (this.xlPivotCaches != null)
            {
                MRComObject(ref xlPivotCaches);
            }
            if (this.xlSheets != null)
            {
                MRComObject(ref xlSheets);
            }
            if (this.xlBook != null)
            {
                xlBook.Close(false, Type.Missing, Type.Missing);
                MRComObject(ref xlBook);
            }
            if (this.xlBooks != null)
            {
                MRComObject(ref xlBooks);
            }
            if (this.xlApp != null)
            {
                // Quit is sent before the last reference is passed to MRComObject. A false result
                // from MRComObject shows an error box warning that an Excel process may still be
                // running.
                xlApp.Quit();
                if (!MRComObject(ref xlApp))
                {
                    System.Windows.Forms.MessageBox.Show(
                        $"エクセルアプリケーションを閉じるのに失敗しました\r\nエクセルのプロセスが残っている場合がありますので、ご確認ください。\r\n",
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// <para>数値の表示タイプを変更します</para>
        /// <para>SetNumberFormatOfExcelRange</para>
        /// </summary>
        public bool SetNumberFormatOfExcelRange(string sheetName = "", string numType = "@", int r = 1, int c = 1,
            int rCount = 1, int cCount = 1)
        {
            Excel.Worksheet xlSheet = null;
            Excel.Range myrange = null;
            try
            {
                if (sheetName == "")
                {
                    // Without a sheet name the first sheet by index is used.
                    xlSheet = (Excel.Worksheet)xlSheets[(object)1]; //指定のない場合、Sheet(1)に記録する
                    sheetName = xlSheet.Name;
                }
                else
                {
                    xlSheet = (Excel.Worksheet)xlSheets[sheetName];
                }
                myrange = xlSheet.Cells;
                this.xlRange = (Excel.Range)myrange[r, c];
                // Resize grows the single cell to rCount rows and cCount columns, so r=2, c=3,
                // rCount=4, cCount=2 covers C2:D5.
                xlRange2 = xlRange.Resize[rCount, cCount];
                // NumberFormatLocal takes the format in the user's locale, and the default "@"
                // makes the cells text.
                xlRange2.NumberFormatLocal = numType;
            }
            finally
            {
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref myrange);
                MRComObject(ref xlSheet);
            }
            // The method returns true whenever it finishes; a failure surfaces as an exception
            // instead.
            return true;
        }

        /// <summary>
        /// <para>指定範囲の列幅をいい具合にします</para>
        /// <para>FitRange</para>
        /// </summary>
        public void FitRange(string sheetName = "", int rNum = 1, int cNum = 1, int rCount = 1, int cCount = 1)
        {
            Excel.Worksheet xlSheet = null;
            Excel.Range myrange = null;
            Excel.Range entireColumn = null;
            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    xlSheet = (Excel.Worksheet)xlSheets[(object)1]; //指定のない場合、Sheet(1)に記録する
                }
                else
                {
                    xlSheet = (Excel.Worksheet)xlSheets[sheetName];
                }
                myrange = xlSheet.Cells;
                // If any start coordinate or count is zero or negative, the whole sheet's cells
                // are used, so every column gets fitted.
                if (rNum > 0 && cNum > 0 && rCount > 0 && cCount > 0)
                {
                    this.xlRange = (Excel.Range)myrange[rNum, cNum];
                    xlRange2 = xlRange.Resize[rCount, cCount];
                }
                else
                {
                    xlRange2 = myrange;
                }
                // AutoFit runs on the entire columns of the range, so rows outside the given range
                // also count toward each width.
                entireColumn = xlRange2.EntireColumn;
                entireColumn.AutoFit();
            }
            finally
            {
                MRComObject(ref entireColumn);
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref myrange);
                MRComObject(ref xlSheet);
            }
        }

        /// <summary>
        /// Exports one sheet as PDF, using the first sheet when no name is given.
        /// </summary>
        public void ExportPDF(string FileName, string sheetName = "")
        {
            Excel.Worksheet xlSheet = null;
            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    xlSheet = (Excel.Worksheet) xlSheets[(object) 1]; //指定のない場合、Sheet(1)に記録する
                }
                else
                {
                    xlSheet = (Excel.Worksheet) xlSheets[sheetName];
                }

                // Document properties are included, print areas are respected and the PDF is not
                // opened after publishing.
                xlSheet.ExportAsFixedFormat(
                    Excel.XlFixedFormatType.xlTypePDF,
                    FileName,
                    Type.Missing,
                    true,
                    false,
                    Type.Missing,
                    Type.Missing,
                    false,
                    Type.Missing);
            }
            finally
            {
                MRComObject(ref xlSheet);
            }
        }

        /// <summary>
        /// Selects every sheet in the workbook at once; no COM object is passed to MRComObject
        /// here.
        /// </summary>
        public void selectSheetAll()
        {
            xlBook.Sheets.Select(Type.Missing);
        }

        #endregion エクセルを操作する (34)
    }
}
