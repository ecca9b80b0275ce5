using System.Collections.Generic;
using System.Data;
using Definition.QuestionSetting;

namespace ReportCreatorBL
{
    /// <summary>
    /// 正誤表（ErrataDtCreator の表）から設問の正答数・誤答数を数える
    /// </summary>
    public static class CorrectAnswerCount
    {
        /// <summary>
        /// Counts the examinees with scanned data whose cells of the question (one per name in
        /// questionNameList) are all "True" (isCorrect) or all "False" (not isCorrect). A row with a
        /// cell that is neither (blank, "Neither" for a partial mark, a skipped question) counts in
        /// neither; a question of several cells with some right is partly correct and is counted by
        /// GetCorrectCountDictionary. The rule is the same for every scoring type.
        /// </summary>
        public static int GetCorrectAnswerCount(DataTable errataDt, List<string> questionNameList, bool isCorrect, QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            int count = 0;
            int cellCount = questionNameList.Count;
            foreach (DataRow row in errataDt.Rows)
            {
                int rightCount = getRightCount(row, questionNameList);
                if (rightCount < 0 || cellCount == 0)
                {
                    continue;
                }
                if (isCorrect ? rightCount == cellCount : rightCount == 0)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// How many examinees with scanned data have 0, 1, … n of the question's n cells right; every
        /// key from 0 to n is present. Rows with a cell that is not True/False are left out.
        /// </summary>
        public static Dictionary<int, int> GetCorrectCountDictionary(DataTable errataDt, List<string> questionNameList)
        {
            var correctCountDictionary = new Dictionary<int, int>();
            for (int i = 0; i <= questionNameList.Count; i++)
            {
                correctCountDictionary.Add(i, 0);
            }
            foreach (DataRow row in errataDt.Rows)
            {
                int rightCount = getRightCount(row, questionNameList);
                if (rightCount >= 0)
                {
                    correctCountDictionary[rightCount]++;
                }
            }
            return correctCountDictionary;
        }

        /// <summary>
        /// For a question of one cell whose correct answer lists several marks ("1|3|4" in the
        /// first cell of correctAnswerDt): how many examinees with scanned data marked 0, 1, … n of
        /// those n correct marks (their marks in markValueDt, "|" between marks); every key from 0
        /// to n is present. Examinees whose errata cell is not True/False are left out.
        /// </summary>
        public static Dictionary<int, int> GetCorrectCountDictionary(DataTable errataDt, string questionName, DataTable correctAnswerDt, DataTable markValueDt, QuestionSettingEntity questionSettingEntity)
        {
            string delimiter = QuestionSettingEntity.GetDelimiter_Pipe();
            string[] correctMarks = correctAnswerDt.Rows[0][0].ToString().Split(new[] { delimiter }, System.StringSplitOptions.None);
            var correctCountDictionary = new Dictionary<int, int>();
            for (int i = 0; i <= correctMarks.Length; i++)
            {
                correctCountDictionary.Add(i, 0);
            }

            string idColumnName = Definition.NamelistEntity.GetColumnName_displayDt_Id();
            var questionNameList = new List<string> { questionName };
            foreach (DataRow errataRow in errataDt.Rows)
            {
                if (getRightCount(errataRow, questionNameList) < 0)
                {
                    continue;
                }
                foreach (DataRow markRow in markValueDt.Rows)
                {
                    if (markRow[idColumnName].ToString() != errataRow[idColumnName].ToString())
                    {
                        continue;
                    }
                    var marks = new List<string>(markRow[questionName].ToString().Split(new[] { delimiter }, System.StringSplitOptions.RemoveEmptyEntries));
                    int matchCount = 0;
                    foreach (string correctMark in correctMarks)
                    {
                        if (correctMark.Length > 0 && marks.Contains(correctMark))
                        {
                            matchCount++;
                        }
                    }
                    correctCountDictionary[matchCount]++;
                    break;
                }
            }
            return correctCountDictionary;
        }

        /// <summary>
        /// The number of "True" cells of the row, or -1 when the examinee has no scanned data or a
        /// cell is missing or not True/False.
        /// </summary>
        private static int getRightCount(DataRow row, List<string> questionNameList)
        {
            string existsColumnName = ResultDatasetCreator.GetColumnName_ExistsExamineeData();
            bool exists;
            if (row.Table.Columns.Contains(existsColumnName) && !(bool.TryParse(row[existsColumnName].ToString(), out exists) && exists))
            {
                return -1;
            }
            int rightCount = 0;
            foreach (string questionName in questionNameList)
            {
                bool right;
                if (!row.Table.Columns.Contains(questionName) || !bool.TryParse(row[questionName].ToString(), out right))
                {
                    return -1;
                }
                if (right)
                {
                    rightCount++;
                }
            }
            return rightCount;
        }
    }
}
