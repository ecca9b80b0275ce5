/*
 * Scores a user-judged consecutive-match item against several answer keys, any of which may count
 * as correct. GetCorrectNumber finds the first key the marks satisfy. GetScore then awards that
 * key's score. When no key matched but something was marked, it returns the value of
 * GetQuestionScoreDown, and otherwise 0. GetErrata repeats one True/False verdict per mark.
 */
using System.Collections.Generic;
using System.Data;
using Core;
namespace QuestionSettingBL.QuestionScorer
{
    class QuestionScorer_judgeByUser_MatchConsecutionOR : IGetScore, IGetErrata
    {
        const string Symbol_Correct = "○";
        public const string Symbol_Partial = "△";
        public const string Symbol_Incorrect = "×";
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {
            int correctNumber = this.GetCorrectNumber(questionSettingDs, markValueList);

            // Zero is a valid key index, so only the -1 sentinel means no match.
            bool scored = (correctNumber >= 0);

            if (scored)
            {
                return QuestionPointGetter.GetQuestionScore(questionSettingDs, correctNumber);
            }
            else if (new QuestionMarkedChecker().CheckMarked(markValueList))
            {
                //不正解で、もし何かしら解答欄にマークされていたら
                return QuestionPointGetter.GetQuestionScoreDown(questionSettingDs);
            }
            else
            {
                //不正解で、もし何も解答欄に記入されていなかったら
                return 0;
            }
        }

        /// <summary>
        /// 有料版一致（参考一致統合）型
        /// </summary>
        /// <param name="questionSettingDs"></param>
        /// <param name="markValueList"></param>
        /// <returns></returns>
        public List<string> GetErrata(DataSet questionSettingDs, List<string> markValueList)
        {
            List<string> errataList = new List<string>();

            int correctNumber = this.GetCorrectNumber(questionSettingDs, markValueList);
            bool allCorrect = (correctNumber >= 0);


            foreach (string markValue in markValueList)
            {
                errataList.Add(allCorrect.ToString());
            }

            return errataList;
        }

        private int GetCorrectNumber(DataSet questionSettingDs, List<string> markValueList)
        {
            List<string> errataList = new List<string>();

            //正解鍵のリスト（{{“1”,”2”,”＊”},{“1”,”2”,”4”}}）
            List<List<string>> correctAnswerLists = QuestionAnswerGetter.GetCorrectAnswerListList(questionSettingDs);

            //合致したら、その場面の正解鍵が何番目のものかを入れる。そもそも１つも合致しなかったら負の値のまま
            int correctNumber = -1;

            //正解になる組み合わせか。
            for (int i = 0; i < correctAnswerLists.Count; i++)
            {
                List<string> correctAnswerList = correctAnswerLists[i];

                // 全て満点かどうか
                bool allCorrect = true;

                // A key matches when each position present in both lists is ＊ or equals the mark;
                // marks past the key's end and key entries past the last mark are ignored.
                for (int j = 0; j < correctAnswerList.Count; j++)
                {
                    var _CorrectAnswer = correctAnswerList[j];
                    if (markValueList.Count > j)
                    {
                        var _kaitou = markValueList[j];
                        // Example: keys {1,2,＊} and {1,2,4} with marks 1,2,3 match key 0 through
                        // the ＊; marks 1,3,4 match neither and give -1.
                        if (_CorrectAnswer != "＊" && _CorrectAnswer != _kaitou)
                        {
                            allCorrect = false;
                            break;
                        }
                    }



                }

                if (allCorrect)
                {
                    // The first matching key wins, so earlier keys take precedence when several
                    // match; an empty key list returns -1.
                    correctNumber = i;
                    break;
                }

            }

            return correctNumber;
        }
    }
}
