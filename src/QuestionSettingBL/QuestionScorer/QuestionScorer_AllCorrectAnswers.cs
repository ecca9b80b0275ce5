/*
 * Treats every answer as correct whatever was marked. The score is the amount
 * QuestionPointGetter.GetQuestionScore returns for the question, and the errata list holds one
 * "True" for each mark.
 */
using Definition.QuestionSetting;
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式9の採点クラス
    /// マーク内容に関わらず正解とします
    /// </summary>
    class QuestionScorer_AllCorrectAnswers : IGetScore, IGetErrata
    {
        /// <summary>
        /// 得点の取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns>得点</returns>
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {
            //配点を返却
            return QuestionPointGetter.GetQuestionScore(questionSettingDs);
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


            // The marks are never examined; only their count matters. Three marks give
            // ["True","True","True"]. An empty list gives an empty result, while GetScore still
            // returns the full amount.
            bool right = true;
            foreach(var mark in markValueList)
            {
                errataList.Add(right.ToString());
            }

            return errataList;
        }
    }
}
