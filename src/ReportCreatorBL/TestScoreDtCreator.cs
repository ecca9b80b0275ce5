/*
 * Computes each examinee's total test score. It copies the examinee table and adds a decimal score
 * column and a bool existence column. For each examinee it finds the single matching row of the
 * score table by the key columns and sums every score column that is not in the examinee table and
 * is not the existence flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using static Core.BaseDAO;

using Definition;
using static Definition.Enums;

namespace ReportCreatorBL
{
    /// <summary>
    /// テスト得点DataTableを作成するクラス
    /// </summary>
    public class TestScoreDtCreator
    {
        //得点
        private const string columnNameScore = "得点";

        /// <summary>
        /// テスト得点dtを作成
        /// </summary>
        /// <param name="examineeDt">受験者パースdt</param>
        /// <param name="keyPropertyNameList">受験者情報のキーのプロパティ名リスト</param>
        /// <param name="scoreDt">得点dt</param>
        /// <returns>テスト得点dt</returns>
        public DataTable CreateDt(DataTable examineeDt, List<string> keyPropertyNameList, DataTable scoreDt)
        {
            // Works on a copy, so the caller's examineeDt is not changed and its column set can
            // still tell key columns from score columns.
            var testScoreDt = examineeDt.Copy();
            //テスト得点列追加
            testScoreDt.Columns.Add(columnNameScore, typeof(decimal));
            // 行存在列追加
            testScoreDt.Columns.Add(ResultDatasetCreator.GetColumnName_ExistsExamineeData(), typeof(bool));
            //判定処理のスピードアップのためスコアdtの行を検索する文字列
            scoreDt.CaseSensitive = true;

            //テスト得点計算
            foreach (DataRow examineeRow in testScoreDt.Rows)
            {
                //scoreDtのDataRowを検索する文字列を作成
                string rowFindString = "";
                // The filter joins one equality per key with AND, doubling any single quote.
                // Example: keys k1 and k2 with values 1 and O'Hara give k1 = '1' AND k2 =
                // 'O''Hara'.
                foreach (string columnName in keyPropertyNameList)
                {
                    if (rowFindString.Length > 0)
                    {
                        rowFindString += " AND ";
                    }
                    var testScoreColumnName = ExamineeDtCreator.GetPropertyColumnName(columnName);
                    rowFindString += testScoreColumnName + " = '" + examineeRow[testScoreColumnName].ToString().Replace("'", "''") + "'";
                }

                var scoreRows = scoreDt.Select(rowFindString);
                // Only one match counts. With zero or several matches, the existence flag is false
                // and the score stays DBNull.
                if (scoreRows.Length == 1) //必ず1行
                {
                    decimal scoreSum = 0;
                    foreach (DataColumn column in scoreDt.Columns)
                    {
                        if (column.ColumnName != ResultDatasetCreator.GetColumnName_ExistsExamineeData())
                            if (!examineeDt.Columns.Contains(column.ColumnName))
                            {
                                string cellValue = scoreRows[0][column].ToString();
                                decimal sum;
                                // TryParse leaves 0 when a cell is empty or not a number, so such
                                // cells add nothing. Example: 3, "" and 2.5 sum to 5.5.
                                decimal.TryParse(cellValue, out sum);
                                scoreSum += sum;
                            }
                    }
                    // A negative total is clamped to zero, so -2 is stored as 0.
                    examineeRow[columnNameScore] = Math.Max(scoreSum, 0m);
                    examineeRow[ResultDatasetCreator.GetColumnName_ExistsExamineeData()] = scoreRows[0][ResultDatasetCreator.GetColumnName_ExistsExamineeData()];
                }
                else
                {
                    examineeRow[ResultDatasetCreator.GetColumnName_ExistsExamineeData()] = false;
                }
            }
            // This resets CaseSensitive to false rather than to its value before the call.
            scoreDt.CaseSensitive = false;
            //大文字小文字を考慮しない。
            return testScoreDt;
        }

        public static string GetColumnNameScore()
        {
            return columnNameScore;
        }
    }
}
