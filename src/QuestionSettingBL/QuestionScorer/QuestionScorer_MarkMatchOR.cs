/*
 * Scores and judges exactly like QuestionScorer_MatchConsecutionOR by passing both calls to a new
 * instance of that class unchanged. Any change to that class therefore changes this scoring type
 * too.
 */
using Definition.QuestionSetting;
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式12の採点クラス
    /// </summary>
    class QuestionScorer_MarkMatchOR : IGetScore, IGetErrata
    {
        /// <summary>
        /// 得点の取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns>得点</returns>
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {
            //採点方式5の採点と同じにする
            var getScore = new QuestionScorer_MatchConsecutionOR();

            //得点を取得
            var score = getScore.GetScore(questionSettingDs, markValueList);

            // The delegated score is one of three things: the points for the matching alternative
            // pattern, the GetQuestionScoreDown amount when something wrong is marked, or 0 when
            // nothing is marked.
            return score;
        }

        /// <summary>
        /// 採点結果のリストの取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns></returns>
        public List<string> GetErrata(DataSet questionSettingDs, List<string> markValueList)
        {
            //採点方式5の採点と同じにする
            var getError = new QuestionScorer_MatchConsecutionOR();

            //採点結果を取得
            var errata = getError.GetErrata(questionSettingDs, markValueList);

            return errata;

        }
    }
}
