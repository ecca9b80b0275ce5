/*
 * Scores user-judged ABC items as all zero: GetScore sums GetScoreList, which holds one 0 per mark
 * value, and GetErrata returns one empty string per mark value, so both lists match the mark
 * list's length.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Core;
namespace QuestionSettingBL.QuestionScorer
{
    class QuestionScorer_judgeByUser_ABCScoring : IGetScore, IGetErrata
    {
        const string Symbol_Correct = "○";
        public const string Symbol_Partial = "△";
        public const string Symbol_Incorrect = "×";
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {
            List<decimal> scoreList = this.GetScoreList(questionSettingDs, markValueList);
            return scoreList.Sum();

        }

        public List<string> GetErrata(DataSet questionSettingDs, List<string> markValueList)
        {
            List<string> errataList = new List<string>();

            foreach (string markValue in markValueList)
            {
                errataList.Add("");
            }

            return errataList;
        }

        public List<decimal> GetScoreList(DataSet questionSettingDs, List<string> markValueList)
        {
            // Takes the text before the first comma in score0 of the Score table's first row; this
            // throws if the table has no rows or that text isn't a decimal.
            decimal point = decimal.Parse(questionSettingDs.Tables["Score"].Rows[0]["score0"].ToString().Split(',').First());
            List<decimal> scoreList = new List<decimal>();

            foreach (string markValue in markValueList)
            {
                scoreList.Add(0);
            }

            return scoreList;
        }
    }
}
