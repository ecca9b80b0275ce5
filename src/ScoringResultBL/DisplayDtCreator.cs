/*
 * Prepares a result DataTable for display by changing its columns in place, driven by the question
 * rows in DisplayQuestionSettingDt. RemoveNotUseColumn drops question columns according to their
 * scoring type, and also drops the year, class and number columns whose digit count is zero.
 * ConvertQuestionName renames question columns to katakana when that name type is set. Both
 * methods rely on the table's column names matching the question names in the setting rows.
 */
using Definition.QuestionSetting;
using System.Data;

namespace ScoringResultBL
{
    public class DisplayDtCreator
    {
        // 不要な列の削除
        public static void RemoveNotUseColumn(ref DataTable displayTable, QuestionSettingEntity questionSettingEntity, string numberDigit)
        {
            // 表示しない設問列を削除
            foreach (DataRow rowTmp in questionSettingEntity.DisplayQuestionSettingDt.Rows)
            {
                string displayCategoryName = rowTmp[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                string scoreStr = rowTmp[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                // The scoring type is looked up by question name, so each setting row's name
                // decides what happens to its own column.
                QuestionSettingEntity.ScoringTypeEnum scoringType = CommonConfirmerBL.QuestionSetting.GetScoringTypeEnum(questionSettingEntity, displayCategoryName);
                if (scoringType == QuestionSettingEntity.ScoringTypeEnum.none ||
                    scoringType == QuestionSettingEntity.ScoringTypeEnum.markScoreAdd ||
                    scoringType == QuestionSettingEntity.ScoringTypeEnum.markScoreAdd ||
                    (scoringType == QuestionSettingEntity.ScoringTypeEnum.Skip && scoreStr == "0"))
                {
                    // DataColumnCollection.Remove(string) throws ArgumentException when no such
                    // column exists, so every question matched here must have a column in
                    // displayTable.
                    displayTable.Columns.Remove(displayCategoryName);
                }
            }

            // 桁数が0の項目(年、クラス、番号)は削除
            if (numberDigit.Contains("|"))
            {
                // Parts are read by position as year, class and number; for example "1|2|0"
                // removes only the 番号 column.
                string[] digits = numberDigit.Split(new char[] { '|' });
                if (digits[0] == "0" && displayTable.Columns.Contains("年"))
                {
                    displayTable.Columns.Remove("年");
                }
                if (digits[1] == "0" && displayTable.Columns.Contains("クラス"))
                {
                    displayTable.Columns.Remove("クラス");
                }
                if (digits[2] == "0" && displayTable.Columns.Contains("番号"))
                {
                    displayTable.Columns.Remove("番号");
                }
            }
        }

        // 設問名をカタカナ表記に変換
        public static void ConvertQuestionName(ref DataTable displayTable, QuestionSettingEntity questionSettingEntity)
        {
            if (questionSettingEntity.questionNameType == QuestionNameConverter.QuestionNameTypeEnum.Katakana)
            {
                foreach (DataRow rowTmp in questionSettingEntity.DisplayQuestionSettingDt.Rows)
                {
                    string questionName = rowTmp[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                    if (displayTable.Columns.Contains(questionName))
                    {
                        // Renaming in place keeps the column's data, and setting names that are
                        // not columns of the table are skipped.
                        displayTable.Columns[questionName].ColumnName = QuestionNameConverter.ConvertQuestionNameNumberToKatakana(questionName);
                    }
                }
            }
        }
    }
}
