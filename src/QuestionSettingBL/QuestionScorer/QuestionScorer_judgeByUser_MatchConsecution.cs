/*
 * Scores a user-judged consecutive-match item whose marks carry judgement symbols. GetErrata
 * reaches one all-or-nothing verdict and repeats it as "True" or "False" for each mark. GetScore
 * parses those back and gives the score QuestionPointGetter returns for index 0 when all are
 * correct. When something is marked it otherwise gives the summed △ partial counts, held below
 * that score, and it gives 0 when nothing is marked. GetPartialCount supplies the numbers after
 * each △.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Core;
namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 有料版一致型
    /// </summary>
    class QuestionScorer_judgeByUser_MatchConsecution : IGetScore, IGetErrata
    {
        const string Symbol_Correct = "○";
        public const string Symbol_Partial = "△";
        public const string Symbol_Incorrect = "×";
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {
            List<string> errataList = this.GetErrata(questionSettingDs, markValueList);
            List<decimal> partialCountList = this.GetPartialCount(questionSettingDs, markValueList);

            //すべて正解かどうか
            bool allCorrect = true;
            // bool.Parse relies on GetErrata writing only bool.ToString() values; an empty mark
            // list gives no entries, so allCorrect stays true.
            foreach (string errata in errataList)
            {
                if (!(bool.Parse(errata)))
                {
                    allCorrect = false;
                    break;
                }
            }
            //すべて正解かどうかで処理を分岐
            if (allCorrect)
            {
                //すべて正解
                return QuestionPointGetter.GetQuestionScore(questionSettingDs, 0);

            }
            else if (new QuestionMarkedChecker().CheckMarked(markValueList))
            {
                //1つ以上マークされている状態で、すべて不正解。
                decimal score = QuestionPointGetter.GetQuestionScore(questionSettingDs, 0);
                // Example: a full score of 5 with partials △2 and △1 sums to 3 and returns 3; a
                // partial sum of 5 or more returns 4, one below full.
                if (partialCountList.Sum() < score)
                {
                    return partialCountList.Sum();
                }
                else
                {
                    return score - 1;
                }               
            }
            else
            {
                //まったくマークされていない、すべて不正解
                return 0;
            }

        }

        public List<string> GetErrata(DataSet questionSettingDs, List<string> markValueList)
        {
            List<string> errataList = new List<string>();

            List<List<string>> correctAnswerLists = QuestionAnswerGetter.GetCorrectAnswerListList(questionSettingDs);

            // 採点鍵0を正解とする
            List<string> correctAnswerList0 = correctAnswerLists[0];

            // 全て満点かどうか
            bool allCorrect = true;

            // Only the length of key 0 matters here: each mark at a position it covers must equal
            // ○, and marks beyond its length are not checked.
            for (int j = 0; j < correctAnswerList0.Count; j++)
            {
                var _CorrectAnswer = correctAnswerList0[j];
                if (markValueList.Count > j)
                {
                    var _kaitou = markValueList[j];
                    if (QuestionScorer_judgeByUser_MatchConsecution.Symbol_Correct != _kaitou)
                    {
                        allCorrect = false;
                        break;
                    }
                }


            }

            foreach (string markValue in markValueList)
            {
                // Every mark gets the same verdict, so the errata list has the mark list's length.
                errataList.Add(allCorrect.ToString());
            }

            return errataList;
        }

        public List<decimal> GetPartialCount(DataSet questionSettingDs, List<string> markValueList)
        {
            List<decimal> partialCountList = new List<decimal>();

            foreach (string markValue in markValueList)
            {
                string wMarkValue;
                // Anything from the first '[' on is dropped before looking for △, e.g. "△2[x]"
                // becomes "△2" and yields 2.
                if (markValue.Contains('['))
                {
                    wMarkValue = markValue.Substring(0, markValue.IndexOf('['));
                }
                else
                {
                    wMarkValue = markValue;
                }

                if (wMarkValue.Contains(Symbol_Partial))
                {
                    // All △ characters are removed and the rest must parse as a decimal, so a bare
                    // △ throws FormatException; marks without △ add nothing to the list.
                    decimal partialCount = decimal.Parse(wMarkValue.Replace(Symbol_Partial, ""));
                    partialCountList.Add(partialCount);
                }
            }

            return partialCountList;
        }
    }
}
