/*
 * Writes scoring results to a single-sheet Excel workbook with EPPlus and saves it to the given
 * path. Three header rows come first: fixed student columns plus the exam name in row 1, 大問
 * numbers in row 2, and the category names in row 3 when ischecked is set. The rows of dt from
 * index 1 onward follow from sheet row 4, and index 1 is treated as the full-score row. Any
 * exception is logged to a Log folder and then rethrown to the caller.
 */
using Core;
using OfficeOpenXml;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace ScoringResultBL
{
    public class OutputScoringResult_C4th
    {

        /// <summary>
        /// categoryLsit and firstCategory build the dt column names that are read for each score
        /// cell, while c4thCategoryList only supplies header text.
        /// </summary>
        public void outputScoringResult(DataTable dt, string testName, string examName, List<string> c4thCategoryList, bool ischecked, string inputYear, string inputSemester, List<string> categoryLsit, string firstCategory, string outputDirectoryPath)
        {
            try
            {
                using (ExcelPackage package = new ExcelPackage())
                {
                    // Excel作成
                    using (ExcelWorkbook excelWorkbook = package.Workbook)
                    {
                        ExcelWorksheet sheet1 = excelWorkbook.Worksheets.Add(testName);

                        // 以下データ設定

                        //// 項目名
                        sheet1.Cells[1, 1].Value = "生徒管理コード";
                        sheet1.Cells[1, 2].Value = "学年";
                        sheet1.Cells[1, 3].Value = "組";
                        sheet1.Cells[1, 4].Value = "番号";
                        sheet1.Cells[1, 5].Value = "氏名";
                        sheet1.Cells[1, 6].Value = "入力年度";
                        sheet1.Cells[1, 7].Value = "入力学期";
                        sheet1.Cells[1, 8].Value = examName;
                        // The exam name sits above the first score column, column 8, and is stored
                        // as text.
                        sheet1.Cells[1, 8].Style.Numberformat.Format = "@";

                        // 大問列
                        for (int j = 0; j < c4thCategoryList.Count; j++)
                        {
                            // Score columns start at column 8, so category j (counting from 0)
                            // gets the header 大問j+1 in column 8+j.
                            sheet1.Cells[2, 8 + j].Value = "大問" + (j + 1).ToString();

                            // 大問名
                            if (ischecked)
                            {
                                sheet1.Cells[3, 8 + j].Value = c4thCategoryList[j];
                                sheet1.Cells[3, 8 + j].Style.Numberformat.Format = "@";
                            }
                        }


                        // Sheet row 4 follows the three header rows, so dt row i lands on sheet
                        // row i+3.
                        int rowIndex = 4;
                        // 2行目から作成
                        for (int i = 1; i < dt.Rows.Count; i++)
                        {
                            // dt.Rows[0] is never written, and a dt with one row or fewer produces
                            // headers only.
                            DataRow dr = dt.Rows[i];

                            // 1行目が満点の場合
                            if (i == 1)
                            {
                                // The full-score row gets only this label in column 7; its student
                                // columns stay empty, but its scores are still written below.
                                sheet1.Cells[rowIndex, 7].Value = "満点";
                            }
                            else
                            {
                                // 学年はセルのプロパティを文字列にする必要がある
                                sheet1.Cells[rowIndex, 2].Value = dr["年"]?.ToString() + "年";
                                sheet1.Cells[rowIndex, 2].Style.Numberformat.Format = "@";

                                //組
                                sheet1.Cells[rowIndex, 3].Value = dr["クラス"]?.ToString() + "組";
                                sheet1.Cells[rowIndex, 3].Style.Numberformat.Format = "@";

                                //番号
                                sheet1.Cells[rowIndex, 4].Value = dr["番号"];
                                sheet1.Cells[rowIndex, 4].Style.Numberformat.Format = "@";

                                //氏名
                                sheet1.Cells[rowIndex, 5].Value = dr["氏名"];
                                sheet1.Cells[rowIndex, 5].Style.Numberformat.Format = "@";

                                //入力年度
                                sheet1.Cells[rowIndex, 6].Value = inputYear;
                                sheet1.Cells[rowIndex, 6].Style.Numberformat.Format = "@";

                                //入力学期
                                sheet1.Cells[rowIndex, 7].Value = inputSemester;
                                sheet1.Cells[rowIndex, 7].Style.Numberformat.Format = "@";
                            }

                            //採点結果
                            for (int j = 0; j < categoryLsit.Count; j++)
                            {
                                // Score columns in dt are named "<firstCategory> - <category>", so
                                // "国語" and "1" give "国語 - 1"; the DataRow indexer throws
                                // ArgumentException if that column is absent.
                                string categoryName = firstCategory + " - " + categoryLsit[j];
                                sheet1.Cells[rowIndex, 8 + j].Value = dr[categoryName];
                            }

                            rowIndex++;
                        }

                        // outputDirectoryPath is used as the full file path that SaveAs writes to.
                        FileInfo fi = new FileInfo(@outputDirectoryPath);
                        package.SaveAs(fi);
                    }
                }
            }
            catch (System.Exception ex)
            {
                string rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                // Falls back to the desktop when the configured root is unset or does not exist,
                // so the log still has somewhere to go.
                if (rootSaveDirectoryPath == null || !Directory.Exists(rootSaveDirectoryPath))
                {
                    rootSaveDirectoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                string folderPathLog = Path.Combine(rootSaveDirectoryPath, "Log");

                OutputException.OutputExceptionFile(ex, folderPathLog, true);

                // throw; rethrows the same exception with its stack trace, so callers still see
                // the failure after it is logged.
                throw;
            }
        }

    }
}
