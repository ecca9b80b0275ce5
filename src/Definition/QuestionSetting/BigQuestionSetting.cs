/*
 * Builds the big-question choice settings from an option table of name/value rows, and resolves
 * each selected range into the category names it covers. The constructor reads the
 * isBigQuestionChoice option first. Only when it is true does it read the answer count and the
 * selected bigQuestion rows. It then expands each start/end pair by walking the category table in
 * row order. GetRangeColumnNamelist applies the same start-to-end walk over a sheet's sheets,
 * pages and mark categories.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Definition.QuestionSetting
{
    public class BigQuestionSetting
    {
        /// <summary>
        /// 大問選択：true
        /// 大問選択なし：false
        /// </summary>
        public bool isBigQuestionChoice;

        /// <summary>
        /// 大問設定
        /// </summary>
        public int answerBigQuestionCount;

        /// <summary>
        /// Holds the start category names of the selected ranges joined by commas, e.g. "Q1,Q5". It
        /// stays null when no range is selected.
        /// </summary>
        public string startQuestionNameStr;

        public string endQuestionNameStr;

        /// <summary>
        /// 対象問題名一覧
        /// </summary>
        public List<string> targetQuestionNameList;

        /// <summary>
        /// 範囲一覧
        /// </summary>
        public List<RangeCategoryName> rangeList;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="bigQuestionSettingDt"></param>
        public BigQuestionSetting(DataTable bigQuestionSettingDt,DataTable categroyChoicesDt)
        {
            SetBigQuestion(bigQuestionSettingDt, categroyChoicesDt);
        }

        /// <summary>
        /// Walks every sheet, then each of its pages, then each page's mark categories, in the
        /// order the entity returns them. It collects display names from the start name through the
        /// end name inclusive. For categories A,B,C,D with start B and end C the result is [B,C],
        /// and start equal to end gives [B].
        /// </summary>
        public List<string> GetRangeColumnNamelist(string startQuestionName, string endQuestionName, SheetInfoEntity sheetInfoEntity)
        {

            bool hitStart = false;
            List<string> result = new List<string>();

            DataRow[] Sheets = sheetInfoEntity.GetSheets();
            foreach (DataRow sdr in Sheets)
            {
                int sID = int.Parse((sdr)["ID"].ToString());
                DataRow[] sPages = sheetInfoEntity.GetSheetPages(sID);
                foreach (DataRow spdr in sPages)
                {
                    int spID = int.Parse(spdr["ID"].ToString());
                    DataRow[] categories = sheetInfoEntity.GetMarkCategories(spID);
                    foreach (DataRow cdr in categories)
                    {
                        string displayName = cdr["displayName"].ToString();
                        if (startQuestionName == displayName)
                        {
                            hitStart = true;
                        }
                        if (hitStart)
                        {
                            result.Add(displayName);
                        }
                        // The end check runs after the add, so the end name is included. If the
                        // end appears before the start, the walk returns the still-empty list at
                        // that point.
                        if (endQuestionName == displayName)
                        {
                            return result;
                        }
                    }
                }

            }
            // Reached only when the end name is never found, so the result runs from the start
            // name to the last category. It is empty if the start name was also never found.
            return result;
        }


        /// <summary>
        /// Options are looked up by the option-name column. All fields keep their defaults (false,
        /// 0, null) unless the isBigQuestionChoice row exists and parses to true.
        /// </summary>
        private void SetBigQuestion(DataTable bigQuestionSettingDt, DataTable categroyChoicesDt)
        {
            var rows = bigQuestionSettingDt.AsEnumerable()
                .Select(row => new { row, columnName = row.Field<string>(QuestionSettingEntity.GetColumnName_BigQuestionSetting_OptionName()) })
                .Where(c => c.columnName == "isBigQuestionChoice")
                .Select(c => c.row).ToArray();
            // With no isBigQuestionChoice row, isBigQuestionChoice stays false, and rangeList and
            // targetQuestionNameList stay null.
            if (rows.Count() == 0)
            {
                return;
            }

            isBigQuestionChoice = bool.Parse(rows[0][QuestionSettingEntity.GetColumnName_BigQuestionSetting_OptionValue()].ToString());
            if (isBigQuestionChoice == true)
            {
                var rows2 = bigQuestionSettingDt.AsEnumerable()
                    .Select(row => new { row, columnName = row.Field<string>(QuestionSettingEntity.GetColumnName_BigQuestionSetting_OptionName()) })
                    .Where(c => c.columnName == "answerQuestionCount")
                    .Select(c => c.row).ToArray();
                // When the choice is on, an answerQuestionCount row must exist and hold an
                // integer. Otherwise rows2[0] or int.Parse throws.
                answerBigQuestionCount = int.Parse(rows2[0][QuestionSettingEntity.GetColumnName_BigQuestionSetting_OptionValue()].ToString());

                // Selects option rows whose name starts with "bigQuestion" and whose value text is
                // exactly "True", ordered by name. The ID column is read through Field<long>, so
                // it must be typed Int64 or the cast throws.
                var rows3 = bigQuestionSettingDt.AsEnumerable()
                    .Select(row => new { row, id = row.Field<long>(QuestionSettingEntity.GetColumnName_BigQuestionSetting_ID()) })
                    .Select(c => new { c, columnName = c.row.Field<string>(QuestionSettingEntity.GetColumnName_BigQuestionSetting_OptionName()) })
                    .Select(c => new { c, optionValue = c.c.row.Field<string>(QuestionSettingEntity.GetColumnName_BigQuestionSetting_OptionValue()) })
                    .Where(c => c.c.columnName.StartsWith("bigQuestion") && c.optionValue == "True")
                    .OrderBy(c => c.c.columnName)
                    .Select(c => c.c.c.row).ToArray();

                rangeList = new List<RangeCategoryName>();
                foreach (DataRow row in rows3)
                {
                    string startCategoryColumnName = row[QuestionSettingEntity.GetColumnName_BigQuestionSetting_StartCategoryColumnName()].ToString();
                    string endCategoryColumnName = row[QuestionSettingEntity.GetColumnName_BigQuestionSetting_EndCategoryColumnName()].ToString();
                    rangeList.Add(new RangeCategoryName(startCategoryColumnName, endCategoryColumnName));
                    // Concatenating onto a null string treats it as empty, so the first pass
                    // yields "Q1," rather than a null prefix.
                    startQuestionNameStr += startCategoryColumnName + ",";
                    endQuestionNameStr += endCategoryColumnName + ",";
                }
                if (rows3.Length > 0)
                {
                    // Drops the trailing comma. The length guard prevents Substring on a null
                    // string when no range was selected.
                    startQuestionNameStr = startQuestionNameStr.Substring(0, startQuestionNameStr.Length - 1);
                    endQuestionNameStr = endQuestionNameStr.Substring(0, endQuestionNameStr.Length - 1);
                }

                targetQuestionNameList = new List<string>();
                foreach (RangeCategoryName rcn in rangeList)
                {
                    // Ranges are appended in rangeList order without removing duplicates, so
                    // overlapping ranges list a shared category twice.
                    targetQuestionNameList.AddRange(GetTargetQuestionNameList(categroyChoicesDt, rcn.startQuestionName, rcn.endQuestionName).ToArray());
                }
            }
        }

        private List<string> GetTargetQuestionNameList(DataTable categroyChoicesDt, string startCategoryColumnName, string endCategoryColumnName)
        {
            List<string> result = new List<string>();
            bool bStart = false;
            foreach (DataRow row in categroyChoicesDt.Rows)
            {
                string columnName = row[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkCategoryName()].ToString();
                // Once the start row is seen, every later row is taken until the end row, and the
                // end is included. If the end name comes before the start or is missing,
                // collection runs to the last row; e.g. rows A,B,C with start B and end A give
                // [B,C].
                if (bStart || columnName == startCategoryColumnName)
                {
                    bStart = true;
                    result.Add(columnName);
                    if (columnName == endCategoryColumnName)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 範囲
        /// </summary>
        public struct RangeCategoryName
        {
            /// <summary>
            /// 範囲開始問題名
            /// </summary>
            public string startQuestionName;

            /// <summary>
            /// 範囲終了問題名
            /// </summary>
            public string endQuestionName;

            public RangeCategoryName(string startQuestionName,string endQuestionName)
            {
                this.startQuestionName = startQuestionName;
                this.endQuestionName = endQuestionName;
            }

        }

    }
}
