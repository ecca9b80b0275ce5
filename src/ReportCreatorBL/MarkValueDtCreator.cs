/*
 * Builds the mark-sheet result table by joining each examinee row to its scanned answer row. The
 * examinee table is copied, and every scanned column it lacks is appended. A bool column then
 * records whether a match was found. Rows are matched through a DataTable.Select filter built from
 * the key properties, and scanned values are copied only when exactly one scanned row matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace ReportCreatorBL
{
    // マークシート結果用データセット成形
    internal class MarkValueDtCreator
    {
        /// <summary>
        /// マークシート結果用データセット成形
        /// </summary>
        /// <param name="examineeDt"></param>
        /// <param name="displayScannedDt"></param>
        /// <param name="keyPropertyNameList"></param>
        /// <returns></returns>
        public System.Data.DataTable CreateMarkValueDt(System.Data.DataTable examineeDt, System.Data.DataTable displayScannedDt, List<string> keyPropertyNameList) 
        {
            // Copy duplicates both structure and rows, so all later column additions and writes go
            // to the new table and the caller's examinee table is left as it was.
            System.Data.DataTable markValueDt = examineeDt.Copy();

            // 値が含まれていない列を記録
            List<string> notContainDataColumnNameList = new List<string>();

            // データセットにカラム追加
            for (int columnIndex = 0; columnIndex < displayScannedDt.Columns.Count; columnIndex++)
            {
                string dataColumnName = displayScannedDt.Columns[columnIndex].ColumnName;
                // Columns the examinee table already has are not recorded, so for those names the
                // examinee value is kept and the scanned value is never copied.
                if (!markValueDt.Columns.Cast<System.Data.DataColumn>().Select(x => x.ColumnName).Contains(dataColumnName))
                {
                    notContainDataColumnNameList.Add(dataColumnName);
                    markValueDt.Columns.Add(dataColumnName, displayScannedDt.Columns[columnIndex].DataType);
                }
            }
            // 受験者の有無情報用カラムを追加
            markValueDt.Columns.Add(ResultDatasetCreator.GetColumnName_ExistsExamineeData(), typeof(bool));

            foreach (DataRow examineeDr in markValueDt.Rows)
            {
                // スキャンしたデータから該当する読み取りの一致したデータを取得
                string filterStr = "";
                foreach (string propertyName in keyPropertyNameList)
                {
                    if (filterStr.Length > 0)
                    {
                        filterStr += " AND ";
                    }

                    string columnName = ExamineeDtCreator.GetPropertyColumnName(propertyName);
                    // The filter uses the property name as the scanned column name but takes the
                    // value from the examinee column named by GetPropertyColumnName. Single quotes
                    // are doubled, so O'Neil becomes 'O''Neil', and two keys give a filter such as
                    // No = '12' AND Class = 'A'.
                    filterStr += propertyName + " = '" + examineeDr[columnName].ToString().Replace("'", "''") + "'";
                }
                
                // With an empty key list the filter is empty and Select returns every scanned row,
                // so a match happens only when the scanned table holds a single row.
                DataRow[] drs = displayScannedDt.Select(filterStr);
                bool existsPaperData = false;
                // Zero or several matches leave the appended columns as DBNull and set the flag to
                // false.
                if (drs.Length == 1)
                {
                    foreach (string columnName in notContainDataColumnNameList)
                    {
                        examineeDr[columnName] = drs[0][columnName];
                    }
                    existsPaperData = true;
                }
                // 受験者の有無情報をセット
                examineeDr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()] = existsPaperData;
            }
            return markValueDt;
        }
    }
}
