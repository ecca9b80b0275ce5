/*
 * Copies the examinee table, adds an unset ExistsExamineeData bool column and an isFirstAns text
 * column, and sets isFirstAns to "1" on each row whose same-index row in markValueDt holds "1"
 * under 第1解答科目.
 */
using System.Data;

namespace ReportCreatorBL
{
    // 表示用第一解答科目設定データを作成する
    internal class firstAnsDtCreator
    {
        /// <summary>
        /// 指定した受検者属性データ（examineeDt）を基に、第一解答科目設定データを生成する
        /// </summary>
        public DataTable CreateDt(DataTable examineeDt, DataTable markValueDt)
        {
            DataTable resultDt = examineeDt.Copy();
            resultDt.Columns.Add(ResultDatasetCreator.GetColumnName_ExistsExamineeData(), typeof(bool));

            resultDt.Columns.Add("isFirstAns");//第一解答かどうか

            //第一解答フラグ付与
            for (int i = 0; i < markValueDt.Columns.Count; i++)
            {
                if (markValueDt.Columns[i].ColumnName == "第1解答科目")
                {
                    for (int j = 0; j < markValueDt.Rows.Count; j++)
                    {
                        if (markValueDt.Rows[j][i].ToString() == "1")
                        {
                            // Rows are matched by position, so markValueDt must not have more rows
                            // than examineeDt, or this index throws IndexOutOfRangeException.
                            resultDt.Rows[j]["isFirstAns"] = "1";
                        }
                    }
                }
            }

            return resultDt;
        }

    }
}
