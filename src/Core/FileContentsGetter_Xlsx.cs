/*
 * Reads .xlsx workbooks with EPPlus into a DataSet, giving one DataTable per worksheet that has a
 * used range. GetFileContents names each column by its spreadsheet letters plus a suffix and loads
 * every row as data. GetFileContents_FirstRowTittle takes column names from row 1 and loads the
 * rows below it. Each call opens and closes its own package. The constructors open a
 * TextFieldParser on the given path, and Dispose closes it once.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.FileIO;
using OfficeOpenXml;
using System;
using System.Data;
using System.IO;

namespace Core
{
    public class FileContentsGetter_Xlsx:IDisposable
    {
        public FileContentsGetter_Xlsx(string filePath)
        {
            parser = new TextFieldParser(filePath);
        }
        TextFieldParser parser;
        protected string delimiter = ",";
        public FileContentsGetter_Xlsx(string filePath, System.Text.Encoding encoding)
        {
            parser = new TextFieldParser(filePath,encoding);
        }
        public DataSet GetFileContents(string filePath)
        {
            var ds = new DataSet();
            using (var excelPackage = new ExcelPackage(new FileInfo(filePath)))
            {
                foreach (var worksheet in excelPackage.Workbook.Worksheets)
                {
                    // Worksheets with this exact name are left out of the result.
                    if (worksheet.Name == "#N/A")
                    {
                        continue;
                    }
                    // A null Dimension means the sheet has no used cells, so it is skipped before
                    // GetWorkSheetDt reads the dimension's counts.
                    if (worksheet.Cells.Worksheet.Dimension == null)
                        continue;
                    ds.Tables.Add(GetWorkSheetDt(worksheet));
                }
            }
            return ds;
        }
        private DataTable GetWorkSheetDt(ExcelWorksheet worksheet)
        {
            var dt = new DataTable(worksheet.Name);
            // These are the row and column counts of the sheet's used range, and the loops below
            // read that many cells starting from cell (1,1).
            var hasRowsCount = worksheet.Dimension.Rows;
            var totalColsCount = worksheet.Dimension.Columns;
            for (var i = 0; i <= totalColsCount - 1; i++)
            {
                // Column names come from the 0-based index, so index 0 gives "A列" and index 27
                // gives "AB列".
                dt.Columns.Add(ConvertColumnName(i) + "列", Type.GetType("System.String"));
            }
            for (var j = 1; j <= hasRowsCount; j++)
            {
                var dr = dt.NewRow();
                for (var k = 1; k <= totalColsCount; k++)
                {
                    // Worksheet cells are 1-based but DataRow indexes are 0-based, hence the k -
                    // 1.
                    dr[k - 1] = worksheet.Cells[j, k].Value;
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }

        private string ConvertColumnName(int columnNum)
        {
            // Integer division already truncates, so n is the count of whole 26-letter blocks
            // before the column.
            int n = Convert.ToInt32(Math.Floor((double)(columnNum / 26)));
            string columnCharacters = null;
            if (n >= 1)
            {
                int m = Convert.ToInt32(Math.Floor((double)((n + 1) / 26)));
                if (m >= 1)
                {
                    columnCharacters = Strings.Chr(Strings.Asc("A") + m - 1).ToString() + Strings.Chr(Strings.Asc("A") + n - 26 * m).ToString() + Strings.Chr(Strings.Asc("A") + columnNum - 26 * n).ToString();
                }
                else
                {
                    // This is the two-letter case. For columnNum 27, n is 1, which gives 'A' and
                    // then 'A' + 1 = 'B', so the result is "AB".
                    columnCharacters = Strings.Chr(Strings.Asc("A") + n - 1).ToString() + Strings.Chr(Strings.Asc("A") + columnNum - 26 * n).ToString();
                }
            }
            else
            {
                // When columnNum is 0 to 25 it maps directly to the letters A to Z.
                columnCharacters = Strings.Chr(Strings.Asc("A") + columnNum) + "";
            }
            return columnCharacters;
        }
        public DataSet GetFileContents_FirstRowTittle(string filePath)
        {
            using (var excelPackage = new ExcelPackage(new FileInfo(filePath)))
            {
                var ds = new DataSet();
                foreach (var worksheet in excelPackage.Workbook.Worksheets)
                {
                    if (worksheet.Dimension == null)
                        continue;
                    var dt = new DataTable(worksheet.Name);
                    // Row 1 supplies the column names, so it is not loaded as data.
                    foreach (var firstRowCell in worksheet.Cells[1, 1, 1, worksheet.Dimension.Columns])
                    {
                        dt.Columns.Add(firstRowCell.Value.ToString());
                    }
                    // Data rows start at row 2 because row 1 was used for the headers.
                    var startRow = 2;
                    for (int rowNum = startRow; rowNum <= worksheet.Dimension.Rows; rowNum++)
                    {
                        DataRow row = dt.NewRow();
                        for (int colIndex = 1; colIndex <= worksheet.Dimension.Columns; colIndex++)
                        {
                            row[colIndex - 1] = worksheet.Cells[rowNum, colIndex].Value;
                        }
                        dt.Rows.Add(row);
                    }
                    ds.Tables.Add(dt);
                }
                return ds;
            }
        }

        private bool disposed = false;
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is skipped because the parser has already been released.
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes any repeated Dispose call do nothing.
            if (disposed)
                return;
            // The parser is closed only when disposing is true, meaning the call came from
            // Dispose().
            if (disposing)
            {
                parser.Close();
                parser.Dispose();
            }
            disposed = true;
        }
    }
}
