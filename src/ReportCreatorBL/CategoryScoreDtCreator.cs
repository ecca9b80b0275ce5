using System;
using System.Collections.Generic;
using System.Data;
using Definition.QuestionSetting;

namespace ReportCreatorBL
{
    /// <summary>
    /// カテゴリ得点DataTableを作成するクラス
    /// </summary>
    internal class CategoryScoreDtCreator
    {
        /// <summary>
        /// A copy of the examinee table with one decimal column per item of the category (the sum
        /// of the examinee's question scores whose question belongs to that item) and the
        /// ExistsExamineeData column. Rows are matched to the question score table by examinee ID;
        /// an examinee without scanned data keeps null item scores. markValueDt is the mark table
        /// of the same test (the scores already come from it through the question score table).
        /// </summary>
        public DataTable CreateDt(DataTable examineeDt, List<string> keyPropertyNameList, DataTable questionScoreDt, string categoryName, QuestionSettingEntity questionSettingEntity, DataTable markValueDt)
        {
            var categoryScoreDt = examineeDt.Copy();
            string idColumnName = Definition.NamelistEntity.GetColumnName_displayDt_Id();
            string existsColumnName = ResultDatasetCreator.GetColumnName_ExistsExamineeData();

            var itemQuestionNameDictionary = new Dictionary<string, List<string>>();
            foreach (string categoryItemName in questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName))
            {
                if (categoryScoreDt.Columns.Contains(categoryItemName))
                {
                    continue;
                }
                categoryScoreDt.Columns.Add(categoryItemName, typeof(decimal));
                itemQuestionNameDictionary.Add(categoryItemName, questionSettingEntity.GetQuestionNamelist(categoryName, categoryItemName));
            }
            categoryScoreDt.Columns.Add(existsColumnName, typeof(bool));

            foreach (DataRow categoryRow in categoryScoreDt.Rows)
            {
                DataRow scoreRow = null;
                foreach (DataRow questionScoreRow in questionScoreDt.Rows)
                {
                    if (questionScoreRow[idColumnName].ToString() == categoryRow[idColumnName].ToString())
                    {
                        scoreRow = questionScoreRow;
                        break;
                    }
                }

                bool exists = scoreRow != null && scoreRow[existsColumnName] is bool && (bool)scoreRow[existsColumnName];
                categoryRow[existsColumnName] = exists;
                if (!exists)
                {
                    continue;
                }

                foreach (KeyValuePair<string, List<string>> item in itemQuestionNameDictionary)
                {
                    decimal itemScore = 0;
                    foreach (string questionName in item.Value)
                    {
                        decimal questionScore;
                        if (questionScoreDt.Columns.Contains(questionName) && decimal.TryParse(scoreRow[questionName].ToString(), out questionScore))
                        {
                            itemScore += questionScore;
                        }
                    }
                    categoryRow[item.Key] = itemScore;
                }
            }
            return categoryScoreDt;
        }
    }
}
