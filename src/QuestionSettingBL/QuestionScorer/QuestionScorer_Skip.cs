using Definition.QuestionSetting;
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点しない採点方式の採点クラス
    /// </summary>
    class QuestionScorer_Skip : IGetScore, IGetErrata
    {
        /// <summary>
        /// 得点の取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns>得点</returns>
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {
            //得点
            decimal earningScore = 0;

            //得点を返却
            return earningScore;
        }

        /// <summary>
        /// 採点結果のリストの取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns></returns>
        public List<string> GetErrata(DataSet questionSettingDs, List<string> markValueList)
        {
            //返却用
            List<string> errataList = new List<string>();


            //マーク分の反復
            for (int i = 0; i < markValueList.Count; i++)
            {
                //採点しないので空文字
                errataList.Add(string.Empty);
            }


            // Entries are empty strings, not "True" or "False", so callers that run bool.Parse on
            // them would throw.
            return errataList;
        }
    }
}
