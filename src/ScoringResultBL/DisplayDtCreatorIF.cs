/*
 * Removes from a display DataTable the question columns whose scoring type is none or
 * markScoreAdd, or Skip with a score of "0", taking the questions from DisplayQuestionSettingDt.
 * Unlike the DisplayDtCreator version, it leaves the year, class and number columns untouched.
 */
using Definition.QuestionSetting;
using System.Data;
using System.Collections.Generic;

namespace ScoringResultBL
{
    public class DisplayDtCreatorIF
    {
        // 不要な列の削除
        public static void RemoveNotUseColumn(ref DataTable displayTable, QuestionSettingEntity questionSettingEntity)
        {
            // 表示しない設問列を削除
            foreach (DataRow rowTmp in questionSettingEntity.DisplayQuestionSettingDt.Rows)
            {
                string displayCategoryName = rowTmp[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                string scoreStr = rowTmp[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                QuestionSettingEntity.ScoringTypeEnum scoringType = CommonConfirmerBL.QuestionSetting.GetScoringTypeEnum(questionSettingEntity, displayCategoryName);
                if (scoringType == QuestionSettingEntity.ScoringTypeEnum.none ||
                    scoringType == QuestionSettingEntity.ScoringTypeEnum.markScoreAdd ||
                    scoringType == QuestionSettingEntity.ScoringTypeEnum.markScoreAdd ||
                    (scoringType == QuestionSettingEntity.ScoringTypeEnum.Skip && scoreStr == "0"))
                {
                    // Remove(string) throws ArgumentException if the table lacks the column, so
                    // each matched question name must exist as a column.
                    displayTable.Columns.Remove(displayCategoryName);
                }
            }
        }
    }
}
