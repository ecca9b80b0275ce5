/*
 * Treats the question as correct only when nothing at all is marked. Every mark being an empty
 * string earns the points from GetQuestionScore; a single mark with content gives 0. GetScore and
 * GetErrata both use the private AllNoAnswer check, so they agree, and the errata repeat that one
 * verdict for every mark.
 */
using Definition.QuestionSetting;
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式13の採点クラス
    /// 未回答かどうかを基本の採点方式とします
    /// </summary>
    class QuestionScorer_blankCorrect : IGetScore, IGetErrata
    {
        /// <summary>
        /// 得点の取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns>得点</returns>
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {

            //すべて未回答かどうか判定
            if (AllNoAnswer(markValueList))
            {
                // This type has no deduction: any filled-in mark gives 0.
                decimal earningScore;
                //配点を返却
                earningScore = QuestionPointGetter.GetQuestionScore(questionSettingDs);

                return earningScore;

            }
            else
            {
                //回答が一つでもあれば0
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
            bool right = AllNoAnswer(markValueList);


            //1回差し込めばOK
            foreach (var mark in markValueList)
            {
                // Example: marks ["","B"] give ["False","False"], and marks ["",""] give
                // ["True","True"].
                errataList.Add(right.ToString());
            }
            return errataList;
        }

        /// <summary>
        /// An empty list counts as entirely unanswered and returns true. A null element throws on
        /// Length.
        /// </summary>
        private static bool AllNoAnswer(List<string> markValueList)
        {
            foreach (var markValue in markValueList)
            {
                //回答が１つでもされていれば
                if (markValue.Length > 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
