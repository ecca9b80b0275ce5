/*
 * Handles this scoring type by passing both the score and the errata to a new
 * QuestionScorer_judgeByUser_MatchPartial. The two types therefore score identically, and any
 * change to that class applies here too.
 */
using Definition.QuestionSetting;
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式32の採点クラス
    /// ユーザー入力に従って採点する
    /// マッチ方式：部分マッチ
    /// </summary>
    class QuestionScorer_judgeByUser_MatchPartialCorrectAnswers : IGetScore, IGetErrata
    {
        /// <summary>
        /// 得点の取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns>得点</returns>
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {
            //採点方式30の採点と同じにする
            var getScore = new QuestionScorer_judgeByUser_MatchPartial();

            //得点を取得
            var score = getScore.GetScore(questionSettingDs, markValueList);

            // The returned score is what GetQuestionScoreByCorrectCount_JudgeByUser computes from
            // the ○ count and the truncated △ total.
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
            //採点方式30の採点と同じにする
            var getError = new QuestionScorer_judgeByUser_MatchPartial();

            //採点結果を取得
            var errata = getError.GetErrata(questionSettingDs, markValueList);

            return errata;

        }
    }
}
