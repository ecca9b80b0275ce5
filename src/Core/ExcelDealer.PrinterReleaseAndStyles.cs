/*
 * This partial class drives Excel through COM Interop to add an expression-based conditional
 * background colour, set font colour, wrap text, merge and centre cells, paste-special a copied
 * range and set page headers. It also switches Excel's active printer and supplies the COM release
 * helper and the dispose pattern. Most range methods pick a worksheet (the first sheet when no
 * name is given) and locate cells by row, column and size. They then release every COM reference
 * they took in a finally block through MRComObject. The instance fields xlSheets, xlApp, xlRange
 * and xlRange2 are shared between these methods.
 */
using System;
using OpenCvSharp;
using System.Data;
using System.Drawing;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using ClosedXML.Excel;
using System.Windows.Interop;
using System.Windows;

namespace Core
{
    public partial class ExcelDealer : IDisposable
    {
        /// <summary>
        /// Pairs a sheet name and a number-format string with a rectangle given as top-left row and
        /// column plus row and column counts; the defaults describe a single cell at row 1, column
        /// 1.
        /// </summary>
        public struct NumberFormat
        {
            public string sheetName;
            public string numberFormat;
            public int r, c, rCount, cCount;

            public NumberFormat(string sheetName = "", string numberFormat = "", int r = 1, int c = 1, int rCount = 1, int cCount = 1)
            {
                this.sheetName = sheetName;
                this.numberFormat = numberFormat;
                this.r = r;
                this.c = c;
                this.rCount = rCount;
                this.cCount = cCount;
            }
        }

        /// <summary>
        /// Plain row and column pair.
        /// </summary>
        public struct rcInteger
        {
            public int r, c;

            public rcInteger(int r, int c)
            {
                this.r = r;
                this.c = c;
            }
        }

        /// <summary>背景色を変更する</summary>
        /// <param name="color">変更後の色</param>
        /// <param name="r">対象開始行</param>
        /// <param name="c">対象開始列</param>
        /// <param name="rCount">対象行数</param>
        /// <param name="cCount">対象列数</param>
        /// <param name="formula">対象セルの数式（対象開始セルの相対式）</param>
        /// <param name="sheetName">シート名</param>
        public void addColorInteriorCellFormatCondition(int color, int r, int c, int rCount, int cCount, string formula, string sheetName = "")
        {
            // Every COM reference starts as null so the finally block can release whatever was
            // acquired, even if a later step throws.
            Excel.Worksheet xlWorkSheet = null;
            Excel.Range xlCells = null;
            Excel.Interior xlInterior = null;
            Excel.FormatCondition xlFormatCond = null;

            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    // Excel sheet collections are 1-based, so index 1 is the first sheet; its name
                    // is then read back into sheetName.
                    xlWorkSheet = xlSheets[1];
                    sheetName = xlWorkSheet.Name;
                }
                else
                {
                    xlWorkSheet = xlSheets[sheetName];
                }

                xlCells = xlWorkSheet.Cells;
                // These are the shared instance fields, not locals; the finally block releases
                // them and leaves them at their default value. For example, r=2, c=3, rCount=4,
                // cCount=2 resizes from C2 to cover C2:D5.
                xlRange = xlCells[r, c];
                xlRange2 = xlRange.Resize[rCount, cCount];

                // With xlExpression the rule fires for each cell where the formula is true;
                // relative references in the formula are written for the top-left cell and Excel
                // shifts them for the other cells.
                xlFormatCond = xlRange2.FormatConditions.Add(Excel.XlFormatConditionType.xlExpression, Type.Missing, formula, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                // The fill colour belongs to the new condition's Interior, not the cells' own
                // Interior, so it only shows while the formula holds.
                xlInterior = xlFormatCond.Interior;
                // アルファチャンネルは指定しない
                xlInterior.Color = color;
            }
            finally
            {
                // Ranges are released before the sheet they came from, and each reference is
                // cleared whether or not the body threw.
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref xlCells);
                MRComObject(ref xlWorkSheet);
                MRComObject(ref xlInterior);
                MRComObject(ref xlFormatCond);
            }
        }

        /// <summary>アクティブなプリンタの設定</summary>
        /// <param name="printerName">指定するプリンタ名</param>
        public void setActivePrinter(string printerName)
        {
            // ポート
            string portName = "";
            // 指定したプリンタは既存か
            bool isExist = false;

            #region 指定したプリンタが正しく存在しているか

            // The match is an exact, case-sensitive string comparison against the installed
            // printer names; a near match still leads to the exception below.
            foreach (string foundPrinterName in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                if (foundPrinterName == printerName)
                {
                    isExist = true;
                    break;
                }
            }

            if (!isExist)
            {
                // 指定したプリンタはない
                throw new Exception("既存のプリンタに設定できませんでした。 プリンタ名：" + printerName);
            }
            #endregion

            #region 指定したプリンタのポートを探る（これ以外の方法が見つからなかった…）
            // Under HKCU, each value in this key is named after a printer, and its data is a
            // comma-separated list whose second item is the port.
            string key = @"Software\Microsoft\Windows NT\CurrentVersion\Devices";
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(key))
            {
                if (regKey != null)
                {
                    object regData = regKey.GetValue(printerName);
                    if (regData != null)
                    {
                        // For example, data "winspool,Ne01:" splits into two items and gives
                        // portName "Ne01:"; data with no comma leaves portName empty.
                        string[] reg = regData.ToString().Split(',');
                        if (reg.Length >= 2)
                        {
                            portName = reg[1];
                        }
                    }
                }
            }
            #endregion

            #region 指定したプリンタをアクティブにセット
            if (xlApp != null)
            {
                // The printer is switched only when a port was found and the current printer name
                // does not start with printerName. A name that already matches is left as it is;
                // a missing port otherwise throws.
                if (!xlApp.ActivePrinter.StartsWith(printerName) && portName != "")
                {
                    // Excel's ActivePrinter is written in the form "name on port", so the port
                    // read from the registry is required here.
                    xlApp.ActivePrinter = printerName + " on " + portName;
                }
                else if (!xlApp.ActivePrinter.StartsWith(printerName))
                {
                    throw new Exception("既存のプリンタに設定できませんでした。\r\n プリンタ名：" + printerName);
                }
            }
            else
            {
                // Without a running Excel application, no printer can be set.
                throw new Exception("既存のプリンタに設定できませんでした。\r\n プリンタ名：" + printerName);
            }
            #endregion
        }

        /// <summary>
        /// Releases a COM reference fully and clears the caller's variable. It returns false if the
        /// release threw and true otherwise, including for null or non-COM values.
        /// </summary>
        public static bool MRComObject<T>(ref T objCom)
        {
            try
            {
                if (objCom != null && Marshal.IsComObject(objCom))
                {
                    int count;
                    do
                    {
                        // ReleaseComObject returns the remaining reference count of the runtime
                        // wrapper, so the loop repeats until no reference is left.
                        count = Marshal.ReleaseComObject(objCom);
                    } while (count > 0);
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // The finally block runs on the catch path too, so the caller's variable is
                // cleared even when false is returned.
                objCom = default(T);
            }
            return true;
        }

        ~ExcelDealer()
        {
            // The finalizer passes false; the shown Dispose(bool) quits Excel the same way on
            // either path.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Once Excel has been quit explicitly, the finalizer no longer needs to run.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes QuitExcelApplication run at most once, whether it is reached
            // through Dispose or the finalizer.
            if (!disposed)
            {
                //アプリケーションを終了する
                QuitExcelApplication();
                disposed = true;
            }
        }
        /// <summary>指定範囲のセルを結合し中央揃えにする</summary>
        /// <param name="Start_Point">開始位置</param>
        /// <param name="End_Point">終了位置</param>
        /// <param name="sheetName">対象シート名</param>
        public void MergeCell(string sheetName = "", String Start_Point = "", String End_Point = "")
        {
            Excel.Worksheet xlWorksheet = null;
            Excel.Range xlRange = null;
            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    xlWorksheet = xlSheets[1];
                }
                else
                {
                    xlWorksheet = xlSheets[sheetName];
                }
                //結合するセルを選択
                xlRange = xlWorksheet.Range[Start_Point, End_Point];
                //セルを結合する
                xlRange.Merge(true);
                //垂直位置を中央に設定
                xlRange.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                //水平位置を中央に設定
                xlRange.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            }
            finally
            {
                MRComObject(ref xlRange);
                MRComObject(ref xlWorksheet);
            }
        }

        /// <summary>指定範囲のpasteSpecialを行う</summary>
        /// <param name="sheetName">対象シート名</param>
        /// <param name="pasteType">xlPasteAll：コピー元の情報をすべて貼り付けます。
        /// xlPasteColumnWidths：コピー元の列幅を貼り付け先に設定します。
        /// xlPasteFormats：コピー元の表示形式を貼り付け先に設定します。
        /// xlPasteFormulas：貼り付け先に数式を貼り付けます。
        /// xlPasteFormulasAndNumberFormats：貼り付け先に数式と数値の表示形式を貼り付けます。
        /// xlPasteValues：値を貼り付けます。
        /// xlPasteValuesAndNumberFormats：値と数値の表示形式を貼り付けます。</param>
        /// <param name="pasteSpecialOperation">xlPasteSpecialOperationAdd：コピー元のデータを、貼り付け先の各セルに加算します。
        /// xlPasteSpecialOperationDivide：コピー元のデータで、貼り付け先の各セルの値を除算します。
        /// xlPasteSpecialOperationMultiply：コピー元のデータで、貼り付け先の各セルの値を乗算します。
        /// xlPasteSpecialOperationNone：貼り付け先演算を行いません。
        /// xlPasteSpecialOperationSubtract：コピー元のデータを、貼り付け先の各セルの値から減算します。</param>
        /// <param name="Copy_Start_Point">コピー開始位置</param>
        /// <param name="Copy_End_Point">コピー終了位置</param>
        /// <param name="Paste_Start_Point">貼り付け開始位置</param>
        /// <param name="Paste_End_Point">貼り付け終了位置</param>
        public void CopyAndPasteSpecial(
            string sheetName = "",
            xlPasteType pasteType = Core.ExcelDealer.xlPasteType.xlPasteAll,
            xlPasteSpecialOperation pasteSpecialOperation = Core.ExcelDealer.xlPasteSpecialOperation.xlPasteSpecialOperationNone,
            object skipBlank = null,
            object transPose = null,
            String Copy_Start_Point = "",
            String Copy_End_Point = "",
            String Paste_Start_Point = "",
            String Paste_End_Point = "")
        {
            Excel.Worksheet xlWorksheet = null;
            Excel.Range xlRange = null;

            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    xlWorksheet = xlSheets[1];
                }
                else
                {
                    xlWorksheet = xlSheets[sheetName];
                }

                //コピーするセルを選択
                Excel.Range xlCopyRange = xlWorksheet.Range[Copy_Start_Point, Copy_End_Point];
                //コピーを行う
                xlCopyRange.Copy(Type.Missing);

                //貼り付けをするセルを選択
                Excel.Range xlRangeAfter = xlWorksheet.Range[Paste_Start_Point, Paste_End_Point];

                // xlPasteType、xlPasteSpecialOperationはスコープを閉じるとメソッドで読んだとき、型が合わずキャストエラーになるため、再度インスタンスを作成して指定する
                Excel.XlPasteType xlPasteType = (Excel.XlPasteType)pasteType;
                // The operation is applied between the copied values and the existing destination
                // values, for example adding them for xlPasteSpecialOperationAdd.
                Excel.XlPasteSpecialOperation xlPasteSpecialOperation = (Excel.XlPasteSpecialOperation)pasteSpecialOperation;
                xlRangeAfter.PasteSpecial(xlPasteType, xlPasteSpecialOperation, skipBlank, transPose);
            }
            finally
            {
                MRComObject(ref xlRange);
                MRComObject(ref xlWorksheet);
            }
        }

        /// <summary>印刷設定のヘッダー部を設定する</summary>
        /// <param name="sheetName">対象シート名</param>
        /// <param name="sHeader">表示する文字列</param>
        /// <param name="iPlace">ヘッダー部の場所,0:左, 1:中央, 2:右</param>
        public void setHeader(string sHeader, int iPlace = 0, string sheetName = "")
        {
            Excel.Worksheet xlWorksheet = null;

            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    xlWorksheet = xlSheets[1];
                }
                else
                {
                    xlWorksheet = xlSheets[sheetName];
                }

                // Any iPlace other than 0, 1 or 2 sets no header, but the sheet reference is still
                // released.
                if (iPlace == 0)
                {
                    xlWorksheet.PageSetup.LeftHeader = sHeader;
                }
                else if (iPlace == 1)
                {
                    xlWorksheet.PageSetup.CenterHeader = sHeader;
                }
                else if (iPlace == 2)
                {
                    xlWorksheet.PageSetup.RightHeader = sHeader;
                }
            }
            finally
            {
                MRComObject(ref xlWorksheet);
            }
        }

        /// <summary>フォント色を指定する</summary>
        /// <param name="fontColorHex">色</param>
        /// <param name="r">行</param>
        /// <param name="c">列</param>
        /// <param name="rCount">行数</param>
        /// <param name="cCount">列数</param>
        /// <param name="sheetName">シート名</param>
        public void setFontColor(double fontColorHex, int r, int c, int rCount, int cCount, string sheetName = "")
        {
            Excel.Worksheet xlWorksheet = null;
            Excel.Range xlCells = null;
            try
            {
                // As elsewhere, null and empty both select the first sheet.
                if (string.IsNullOrEmpty(sheetName))
                {
                    xlWorksheet = xlSheets[1];
                    sheetName = xlWorksheet.Name;
                }
                else
                {
                    xlWorksheet = xlSheets[sheetName];
                }

                xlCells = xlWorksheet.Cells;
                // Like the conditional-colour method, this uses the shared xlRange and xlRange2
                // fields, which are released and reset in the finally block.
                xlRange = xlCells[r, c];
                xlRange2 = xlRange.Resize[rCount, cCount];
                // Excel reads Color as an RGB value packed as red + green*256 + blue*65536, so 255
                // is red and 16711680 is blue.
                xlRange2.Font.Color = fontColorHex;
            }
            finally
            {
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref xlCells);
                MRComObject(ref xlWorksheet);
            }
        }

        /// <summary>セル内折り返しをオンにする</summary>
        public void wrapText(string sheetName = "", int r = 1, int c = 1)
        {
            Excel.Worksheet xlWorksheet = null;
            Excel.Range xlCells = null;

            try
            {
                // Unlike the other methods, only the empty string selects the first sheet; a null
                // name goes to the lookup by name instead.
                if (sheetName == "")
                {
                    xlWorksheet = xlSheets[1];
                    sheetName = xlWorksheet.Name;
                }
                else
                {
                    xlWorksheet = xlSheets[sheetName];
                }

                xlCells = xlWorksheet.Cells;
                // Only the single cell at row r, column c is changed; there is no size argument.
                xlRange = xlCells[r, c];
                xlRange.WrapText = true;
            }
            finally
            {
                MRComObject(ref xlRange);
                MRComObject(ref xlCells);
                MRComObject(ref xlWorksheet);
            }
        }
    }
}
