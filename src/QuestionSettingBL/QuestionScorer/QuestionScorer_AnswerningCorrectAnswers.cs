/*
 * Gives the points from GetQuestionScore only when every mark position holds some answer, and 0
 * otherwise. GetScore and GetErrata both rely on the private AllAnswered check, so a question's
 * score and errata agree. The errata repeat one verdict for every mark because the check judges
 * the answer as a whole.
 */
using Definition.QuestionSetting;
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式10の採点クラス
    /// すべて回答されていれば正解
    /// 未回答が一つでもあれば不正解
    /// </summary>
    class QuestionScorer_AnswerningCorrectAnswers : IGetScore, IGetErrata
    {
        /// <summary>
        /// 得点の取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns>得点</returns>
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {

            //すべて回答されたか判定
            if (AllAnswered(markValueList))
            {
                // This type has no deduction path: any blank mark yields 0, never the reduced
                // amount other scorers use.
                decimal earningScore;
                //配点を返却
                earningScore = QuestionPointGetter.GetQuestionScore(questionSettingDs);

                return earningScore;

            }
            else
            {
                //すべて回答するまで0
                return 0;
            }


        }

        /// <summary>
        /// 採点結果のリストの取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns></returns>
        public List<string> GetErrata(DataSet questionSettingDs, List<string> markValueList)
        {
            //あなたの回答
            List<string> errataList = new List<string>();

            //マークされた回答パターンを調べる
            bool right = AllAnswered(markValueList);


            //1回差し込めばOK
            foreach (var mark in markValueList)
            {
                // Every mark gets the same verdict; marks ["A","","C"] give
                // ["False","False","False"].
                errataList.Add(right.ToString());
            }
            return errataList;
        }

        /// <summary>
        /// Returns false at the first empty string. An empty list counts as fully answered and
        /// returns true. A null element throws on Length.
        /// </summary>
        private bool AllAnswered(List<string> markValueList)
        {
            foreach (var markValue in markValueList)
            {
                //回答が１つでもされていなければ
                if (markValue.Length == 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
