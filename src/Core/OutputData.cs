/*
 * Exports DataTable contents to CSV or spreadsheet files, skipping rows whose RowState is Deleted.
 * Each public method first opens and closes the target path, so an unwritable or locked file
 * surfaces as FileOverwriteException before any work is done. In most exporters a column's header
 * comes from an outputColumnName extended property when present, and from ColumnName otherwise.
 * Spreadsheets go through ExcelDealer when the extension is exactly .xls or .tmp, and through
 * ClosedXML otherwise, where cells usually get the text format "@" before their value.
 * OutputExcelFile instead picks each cell's format from caller-supplied ranges through
 * getNumberFormatString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;

namespace Core
{
    /// <summary>
    /// All members are static and the class has no fields, so callers use it without creating an
    /// instance.
    /// </summary>
    public class OutputData
    {
        /// <summary>
        /// CSVを出力する
        /// </summary>
        /// <param name="outputFilePath">CSVを出力するパス</param>
        /// <param name="dTable">CSVを出力するDataTable</param>
        /// <param name="delimiter">区切り文字（今回はコンマ）</param>
        /// <param name="outputDataColumnName">項目行を出力するかどうか</param>
        public static void OutputCSV(string outputFilePath, DataTable dTable, string delimiter = ",", bool outputDataColumnName = true)
        {
            // File.OpenWrite creates the file if it does not exist and fails if it cannot be
            // opened for writing; the empty using block closes the handle at once so the writer
            // below can open the same path.
            try
            {
                // ファイルに出力できるかどうかチェックする
                using (File.OpenWrite(outputFilePath)) { }
            }
            catch (Exception ex)
            {
                // The original failure is kept as the inner exception, and its message is appended
                // on a new line.
                throw new FileOverwriteException(ex);
            }

            // append is false, so existing content is replaced; the text is written in Shift_JIS.
            using (var sw = new StreamWriter(outputFilePath, false, Encoding.GetEncoding("Shift_JIS")))
            {
                // DataColumnNameを出力するならば
                if (outputDataColumnName)
                {
                    // Header cells are joined by delimiter and the last one ends the line; with
                    // zero columns, nothing is written for the header, not even a newline.
                    for (int colCount = 0; colCount <= dTable.Columns.Count - 1; colCount++)
                    {
                        var column = dTable.Columns[colCount];
                        String outputColumnName;
                        // An outputColumnName extended property overrides ColumnName as the header
                        // text.
                        if (column.ExtendedProperties.ContainsKey("outputColumnName"))
                        {
                            outputColumnName = column.ExtendedProperties["outputColumnName"].ToString();
                        }
                        else
                        {
                            outputColumnName = column.ColumnName;
                        }
                        // Header names go through the same quoting as data values.
                        createCsvValue(ref outputColumnName);
                        sw.Write(outputColumnName);
                        if (colCount == dTable.Columns.Count - 1)
                        {
                            sw.WriteLine();
                        }
                        else
                        {
                            sw.Write(delimiter);
                        }
                    }
                }

                // Rows are written in Rows order, and Deleted rows are skipped before any of their
                // values are read.
                for (int rowCount = 0; rowCount <= dTable.Rows.Count - 1; rowCount++)
                {
                    // 削除行はチェックしない
                    if (dTable.Rows[rowCount].RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    for (int colCount = 0; colCount <= dTable.Columns.Count - 1; colCount++)
                    {
                        // DBNull.ToString returns an empty string, so null cells become empty
                        // fields.
                        String value = dTable.Rows[rowCount][colCount].ToString();
                        createCsvValue(ref value);
                        sw.Write(value);
                        if (colCount == dTable.Columns.Count - 1)
                        {
                            sw.WriteLine();
                        }
                        else
                        {
                            sw.Write(delimiter);
                        }
                    }
                }
                sw.Flush();
                sw.Close();
            }
        }


        /// <summary>
        /// Wraps value in double quotes, in place, when it contains a double quote, comma, CR or
        /// LF, or starts or ends with a space or tab; embedded quotes are doubled first. For
        /// example, a"b becomes "a""b" and " x" becomes "" x"" with outer quotes added. Any other
        /// value is left unchanged.
        /// </summary>
        private static void createCsvValue(ref String value)
        {
            if (value.IndexOf('"') > -1
                || value.IndexOf(",") > -1
                || value.IndexOf('\r') > -1
                || value.IndexOf('\n') > -1
                || value.StartsWith(" ")
                || value.StartsWith("\t")
                || value.EndsWith(" ")
                || value.EndsWith("\t"))
            {
                if (value.IndexOf('"') > -1)
                {
                    value = value.Replace("\"", "\"\"");
                }
                value = "\"" + value + "\"";
            }
        }

        /// <summary>
        /// 1Sheetにのみ書き込みを行う
        /// </summary>
        /// <param name="outputFilePath"></param>
        /// <param name="dTable"></param>
        public static void OutputExcel(string outputFilePath, DataTable dTable, string templateFilePath = null, bool outputDataColumnNameAsFirstRowValue = true)
        {
            // Same writability probe as in OutputCSV.
            try
            {
                // ファイルに出力できるかどうかチェックする
                using (File.OpenWrite(outputFilePath)) { }
            }
            catch (Exception ex)
            {
                throw new FileOverwriteException(ex);
            }

            // A "[" or "]" anywhere in the path stops the export before any spreadsheet work
            // starts.
            if (outputFilePath.Contains("[") || outputFilePath.Contains("]"))
            {
                throw new FilePathContainsBlanketException();
            }
            // The query is deferred, so each use below (Count and the foreach) enumerates it
            // again, and each enumeration leaves out Deleted rows.
            var rows = from r in dTable.AsEnumerable()
                       where r.RowState != DataRowState.Deleted
                       select r;
            // The extension comparison is exact and case-sensitive: only .xls and .tmp take the
            // ExcelDealer path, and anything else, including .XLS or .xlsx, goes to ClosedXML.
            if (Path.GetExtension(outputFilePath) == ".xls" || Path.GetExtension(outputFilePath) == ".tmp")
            {
                // Row 0 holds the header and data starts at row 1; for example, 3 live rows and 4
                // columns give a 4 x 4 array. In this branch the header row is filled whatever
                // outputDataColumnNameAsFirstRowValue says.
                var outputArray = new Object[rows.Count() + 1, dTable.Columns.Count];

                for (int colCount = 0; colCount <= dTable.Columns.Count - 1; colCount++)
                {
                    var column = dTable.Columns[colCount];
                    if (column.ExtendedProperties.ContainsKey("outputColumnName"))
                    {
                        outputArray[0, colCount] = column.ExtendedProperties["outputColumnName"].ToString();
                    }
                    else
                    {
                        outputArray[0, colCount] = column.ColumnName;
                    }
                }
                int rowCount = 0;
                foreach (var row in rows)
                {
                    int colCount = 0;
                    while (colCount <= dTable.Columns.Count - 1)
                    {
                        // Every value is stored as a string, with DBNull becoming an empty string.
                        outputArray[rowCount + 1, colCount] = row[colCount].ToString();
                        colCount++;
                    }
                    rowCount++;
                }
                using (var excelDealer = new ExcelDealer())
                {
                    // Viewの行列番号ではなくて実際の行数・列数を取得する
                    var rCount = outputArray.GetLength(0);
                    var cCount = outputArray.GetLength(1);

                    // The calls run in this order: start the process, add or open a book, write
                    // from cell 1,1, PreserveBook to outputFilePath, close the book, quit; the
                    // using block disposes the dealer afterwards.
                    excelDealer.StartupExcelProcess(false, false);
                    if (string.IsNullOrEmpty(templateFilePath))
                    {
                        excelDealer.AddNewBook();
                        // Without a template, the whole rCount x cCount range is set to the text
                        // format "@" before the values are written, and FitRange is applied to
                        // that same range.
                        excelDealer.SetNumberFormatOfExcelRange("", "@", 1, 1, rCount, cCount);
                        excelDealer.SetValueToExcelRange(outputArray, "", 1, 1);
                        excelDealer.FitRange("", 1, 1, rCount, cCount);
                    }
                    else
                    {
                        // With a template, values are written over it starting at cell 1,1, and no
                        // format or fitting is applied.
                        excelDealer.OpenExcelFile(templateFilePath);
                        excelDealer.SetValueToExcelRange(outputArray, "", 1, 1);
                    }
                    excelDealer.PreserveBook(outputFilePath);
                    excelDealer.CloseExcelBook();
                    excelDealer.QuitExcelApplication();
                }

            }
            else
            {
                // ClosedXML path: without a template, a new workbook is built with a single sheet
                // named Sheet1.
                if (string.IsNullOrEmpty(templateFilePath))
                {
                    // ここ同僚がデフォルトをMSゴシック指定しているからなのか
                    // なんなのかよくわからないが、下のStyle.NumberFormat.FormatをしないとMSPゴシック
                    // にならない。直せるようになったらFormat帰る。
                    XLWorkbook.DefaultStyle.Font.FontName = "ＭＳ Ｐゴシック";
                    using (var workbook = new XLWorkbook())
                    {
                        var worksheet = workbook.Worksheets.Add("Sheet1");

                        // rowCount is the 1-based sheet row to write next; it becomes 2 after a
                        // header, so when headers are off, data starts on row 1.
                        int rowCount = 1;
                        if (outputDataColumnNameAsFirstRowValue)
                        {
                            var row0 = worksheet.Row(rowCount);
                            for (int i = 0; i < dTable.Columns.Count; i++)
                            {
                                var cell = row0.Cell(i + 1);
                                // The text format is set before the value, the same order used for
                                // data cells below.
                                cell.Style.NumberFormat.Format = "@";

                                var column = dTable.Columns[i];
                                if (column.ExtendedProperties.ContainsKey("outputColumnName"))
                                {
                                    cell.Value = column.ExtendedProperties["outputColumnName"].ToString();
                                }
                                else
                                    cell.Value = dTable.Columns[i].ColumnName;
                            }
                            // AdjustToContents runs while only the header row holds values, so
                            // column widths follow the header text.
                            rowCount++;
                            // 列サイズ自動調整
                            worksheet.ColumnsUsed().AdjustToContents();
                        }

                        // Data rows go on consecutive sheet rows in query order, with every cell
                        // typed as text.
                        foreach (var row in rows)
                        {
                            var row1 = worksheet.Row(rowCount);
                            for (int i = 0; i <= dTable.Columns.Count - 1; i++)
                            {
                                // フォーマットで数値変換を回避する
                                var cell = row1.Cell(i + 1);
                                cell.Style.NumberFormat.Format = "@";
                                cell.Value = row[i].ToString();
                            }
                            rowCount++;
                        }
                        // SaveAs writes the whole workbook to outputFilePath, replacing the file
                        // the probe opened.
                        workbook.SaveAs(outputFilePath);
                    }
                }
                else
                {
                    // With a template, the first worksheet of templateFilePath is filled and the
                    // result is saved to outputFilePath, so the template file itself is not
                    // written. No number format is set, so cells keep whatever the template gives
                    // them.
                    using (var workbook = new XLWorkbook(templateFilePath))
                    {
                        // ワークシートは必ず1枚目を採用する
                        var worksheet = workbook.Worksheet(1);
                        int rowCount = 1;
                        if (outputDataColumnNameAsFirstRowValue)
                        {
                            var row0 = worksheet.Row(rowCount);
                            for (int i = 0; i < dTable.Columns.Count; i++)
                            {
                                var cell = row0.Cell(i + 1);
                                var column = dTable.Columns[i];
                                if (column.ExtendedProperties.ContainsKey("outputColumnName"))
                                {
                                    cell.Value = column.ExtendedProperties["outputColumnName"].ToString();
                                }
                                else
                                    cell.Value = dTable.Columns[i].ColumnName;
                            }
                            rowCount++;
                        }

                        foreach (var row in rows)
                        {
                            var row1 = worksheet.Row(rowCount);
                            for (int i = 0; i <= dTable.Columns.Count - 1; i++)
                            {
                                var cell = row1.Cell(i + 1);
                                cell.Value = row[i].ToString();
                            }
                            rowCount++;
                        }
                        workbook.SaveAs(outputFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Always builds a ClosedXML workbook with one sheet named Sheet1, whatever the extension.
        /// Header row 1 uses ColumnName only, and each cell's format comes from
        /// getNumberFormatString before its value is set.
        /// </summary>
        public static void OutputExcelFile(string outputFilePath, DataTable dTable, List<ExcelDealer.NumberFormat> numberFormatList)
        {
            try
            {
                // ファイルに出力できるかどうかチェックする
                using (File.OpenWrite(outputFilePath)) { }
            }
            catch (Exception ex)
            {
                throw new FileOverwriteException(ex);
            }

            
            XLWorkbook.DefaultStyle.Font.FontName = "ＭＳ Ｐゴシック";
            using (var workbook = new XLWorkbook())
            {
                var worksheet = workbook.Worksheets.Add("Sheet1");
            
                var row0 = worksheet.Row(1);
                for (int i = 0; i < dTable.Columns.Count; i++)
                {
                    int colNum = i + 1;
                    var cell = row0.Cell(colNum);
                    string outputValue = dTable.Columns[i].ColumnName;
                    // Header cells are looked up as row 1, so a format range that starts at row 1
                    // also covers the header.
                    string numberFormat = getNumberFormatString(1, colNum, numberFormatList, outputValue);
                    cell.Style.NumberFormat.Format = numberFormat;
                    cell.Value = outputValue;
                }

                // Unlike the other exporters, this loop indexes Rows directly; deleted rows are
                // skipped.
                int rowNum = 1;
                for (int i = 0; i <= dTable.Rows.Count - 1; i++)
                {
                    if (dTable.Rows[i].RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    // rowNum advances only for live rows, so sheet rows stay contiguous: if row 1
                    // of three is Deleted, DataTable rows 0 and 2 land on sheet rows 2 and 3.
                    rowNum++;
                    var row1 = worksheet.Row(rowNum);
                    for (int j = 0; j <= dTable.Columns.Count - 1; j++)
                    {
                        // フォーマットで数値変換を回避する
                        int colNum = j + 1;
                        var cell = row1.Cell(colNum);
                        string outputValue = dTable.Rows[i][j].ToString();
                        // The format lookup uses the sheet row rowNum, not the DataTable index i.
                        string numberFormat = getNumberFormatString(rowNum, colNum, numberFormatList, outputValue);
                        cell.Style.NumberFormat.Format = numberFormat;
                        cell.Value = outputValue;
                    }
                }
                workbook.SaveAs(outputFilePath);
            }
        }

        /// <summary>
        /// The first entry in list order whose inclusive rectangle covers the cell wins, where rows
        /// run from r to r+rCount-1 and columns from c to c+cCount-1, all 1-based. For example,
        /// r=2, rCount=3, c=1, cCount=1 covers column 1, rows 2 to 4. With no match, a value
        /// containing a comma gets "@" and any other value gets General; an empty list always falls
        /// through to this default.
        /// </summary>
        private static string getNumberFormatString(int rowNumber, int columnNumber, List<ExcelDealer.NumberFormat> numberFormatList, string outputValue)
        {
            foreach (var nfm in numberFormatList)
            {
                if (nfm.r <= rowNumber && nfm.r + nfm.rCount - 1 >= rowNumber
                    && nfm.c <= columnNumber && nfm.c + nfm.cCount - 1 >= columnNumber)
                {
                    return nfm.numberFormat;
                }
            }
            if (outputValue.Contains(","))
            {
                return "@";
            }
            else
            {
                return "General";
            }
        }


        /// <summary>
        /// マルチシートにデータを出力する
        /// </summary>
        /// <param name="dsDataSet"></param>
        /// <param name="path"></param>
        public static void OutputExcelMultiSheet(string outputFilePath, DataSet dsDataSet,  bool outputDataColumnNameAsFirstRowValue = true)
        {
            // Same writability probe as the other exporters.
            try
            {
                // ファイルに出力できるかどうかチェックする
                using (File.OpenWrite(outputFilePath)) { }
            }
            catch (Exception ex)
            {
                throw new FileOverwriteException(ex);
            }

            // The path is checked for square brackets, as in OutputExcel.
            if (outputFilePath.Contains("[") || outputFilePath.Contains("]"))
            {
                throw new FilePathContainsBlanketException();
            }
            // .xls/.tmp path: each table runs its own ExcelDealer session with its own
            // header-plus-data array, written to the sheet named by the table's TableName.
            if (Path.GetExtension(outputFilePath) == ".xls" || Path.GetExtension(outputFilePath) == ".tmp")
            {
                foreach (DataTable dt in dsDataSet.Tables)
                {
                    var rows = from r in dt.AsEnumerable()
                               where r.RowState != DataRowState.Deleted
                               select r;
                    // The sizing is the same as in OutputExcel: one header row plus one row per
                    // live row of this table.
                    var outputArray = new Object[rows.Count() + 1, dt.Columns.Count];

                    for (int colCount = 0; colCount <= dt.Columns.Count - 1; colCount++)
                    {
                        var column = dt.Columns[colCount];
                        if (column.ExtendedProperties.ContainsKey("outputColumnName"))
                        {
                            outputArray[0, colCount] = column.ExtendedProperties["outputColumnName"].ToString();
                        }
                        else
                        {
                            outputArray[0, colCount] = column.ColumnName;
                        }
                    }
                    int rowCount = 0;
                    foreach (var row in rows)
                    {
                        int colCount = 0;
                        while (colCount <= dt.Columns.Count - 1)
                        {
                            outputArray[rowCount + 1, colCount] = row[colCount].ToString();
                            colCount++;
                        }
                        rowCount++;
                    }
                    using (var excelDealer = new ExcelDealer())
                    {
                        // Viewの行列番号ではなくて実際の行数・列数を取得する
                        var rCount = outputArray.GetLength(0);
                        var cCount = outputArray.GetLength(1);

                        excelDealer.StartupExcelProcess(false, false);
                        if (string.IsNullOrEmpty(outputFilePath))
                        {
                            excelDealer.AddNewBook();
                            excelDealer.SetNumberFormatOfExcelRange("", "@", 1, 1, rCount, cCount);
                            excelDealer.SetValueToExcelRange(outputArray, dt.TableName, 1, 1);
                            excelDealer.FitRange("", 1, 1, rCount, cCount);
                        }
                        else
                        {
                            // Opens outputFilePath, writes this table to its sheet from cell 1,1,
                            // and saves back to the same path with PreserveBook, once per table.
                            excelDealer.OpenExcelFile(outputFilePath);
                            excelDealer.SetValueToExcelRange(outputArray, dt.TableName, 1, 1);
                        }
                        excelDealer.PreserveBook(outputFilePath);
                        excelDealer.CloseExcelBook();
                        excelDealer.QuitExcelApplication();
                    }
                }

            }
            else
            {
                // ここ同僚がデフォルトをMSゴシック指定しているからなのか
                // なんなのかよくわからないが、下のStyle.NumberFormat.FormatをしないとMSPゴシック
                // にならない。直せるようになったらFormat帰る。
                XLWorkbook.DefaultStyle.Font.FontName = "ＭＳ Ｐゴシック";
                // All tables go into one workbook, one worksheet per table named by TableName in
                // Tables order, and the file is saved once after the last table.
                using (var workbook = new XLWorkbook())
                {
                    foreach (DataTable dt in dsDataSet.Tables)
                    {
                        var rows = from r in dt.AsEnumerable()
                                   where r.RowState != DataRowState.Deleted
                                   select r;
                        var worksheet = workbook.Worksheets.Add(dt.TableName);
                        // rowCount starts again at 1 for each sheet.
                        int rowCount = 1;
                        if (outputDataColumnNameAsFirstRowValue)
                        {
                            var row0 = worksheet.Row(rowCount);
                            for (int i = 0; i < dt.Columns.Count; i++)
                            {
                                var cell = row0.Cell(i + 1);
                                cell.Style.NumberFormat.Format = "@";

                                var column = dt.Columns[i];
                                if (column.ExtendedProperties.ContainsKey("outputColumnName"))
                                {
                                    cell.Value = column.ExtendedProperties["outputColumnName"].ToString();
                                }
                                else
                                    cell.Value = dt.Columns[i].ColumnName;
                            }
                            rowCount++;
                        }
                        // Data cells are typed as text before their value is set, as in
                        // OutputExcel.
                        foreach (var row in rows)
                        {
                            var row1 = worksheet.Row(rowCount);
                            for (int i = 0; i <= dt.Columns.Count - 1; i++)
                            {
                                // フォーマットで数値変換を回避する
                                var cell = row1.Cell(i + 1);
                                cell.Style.NumberFormat.Format = "@";
                                cell.Value = row[i].ToString();
                            }
                            rowCount++;
                        }
                    }
                    workbook.SaveAs(outputFilePath);
                }
            }
        }
    }
}
