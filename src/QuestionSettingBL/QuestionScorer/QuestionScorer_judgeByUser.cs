/*
 * Scores answers that a person has already judged, by reading a symbol in each mark: ○ for
 * correct, △ followed by a number for partial points, and × for incorrect. GetScoreList turns each
 * mark into points and GetScore adds them up, so the total grows with every ○ mark. GetErrata
 * works independently of the points and maps each mark to "True", "False", "" or "Neither".
 */
using Definition.QuestionSetting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式17の採点クラス
    /// ユーザー入力に従って採点する（記号によっては採点しない場合もある）
    /// </summary>
    class QuestionScorer_judgeByUser : IGetScore, IGetErrata
    {
        /// <summary>
        /// The symbols are matched with Contains, so a mark only needs to include one. GetScoreList
        /// checks them in the order ○, △, ×.
        /// </summary>
        private const string Symbol_Correct = "○";//正解の記号
        public const string Symbol_Partial = "△";//部分的正解の記号
        public const string Symbol_Incorrect = "×";//不正解の記号

        /// <summary>
        /// 得点の取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns></returns>
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {

            //得点を調べたいマークの採点結果を取得
            var earningPoints = GetScoreList(questionSettingDs, markValueList);

            // Example: marks ["○","△2","×"] with a first score value of 5 give [5, 2, 0], for a
            // total of 7.
            return earningPoints.Sum();
        }

        /// <summary>
        /// 採点結果のリストの取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns></returns>
        public List<string> GetErrata(DataSet questionSettingDs, List<string> markValueList)
        {
            //あなたの回答リスト
            List<string> errataList = new List<string>();

            foreach (var markValue in markValueList)//マーク内容への反復
            {
                // A mark containing both ○ and × counts as True because ○ is checked first. △
                // marks fall through to "Neither", as does any other non-empty text.
                if (markValue.Contains(Symbol_Correct))
                {
                    //正解を示すリストに’True'を追加
                    errataList.Add(true.ToString());
                }
                else if (markValue.Contains(Symbol_Incorrect))
                {
                    //正解を示すリストに'False'を追加
                    errataList.Add(false.ToString());
                }
                else if (markValue == string.Empty)//空文字なら
                {
                    errataList.Add("");
                }
                else
                {
                    errataList.Add("Neither");
                }

            }

            return errataList;

        }

        /// <summary>
        /// 得点のリストを返す
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns></returns>
        public List<decimal> GetScoreList(DataSet questionSettingDs, List<string> markValueList)
        {
            // The points for a ○ mark are the first comma-separated value in the score0 column of
            // the first Score row. A missing table or row, or a non-numeric value, throws.
            decimal correctScore = decimal.Parse(questionSettingDs.Tables["Score"].Rows[0]["score0"].ToString().Split(',').First());//全体の得点

            List<decimal> earningScoreList = new List<decimal>();//得点を獲得した項目

            //マーク分の反復
            for (int i = 0; i < markValueList.Count; i++)
            {
                string markValue;//具体的なマーク内容
                //「[」以降は参考値
                if (markValueList[i].Contains('['))
                {
                    // The text from the first "[" onward is dropped before the symbol checks, so
                    // "△2[note]" is read as "△2".
                    markValue = markValueList[i].Substring(0, markValueList[i].IndexOf('['));
                }
                else
                {
                    markValue = markValueList[i];
                }

                //正解のとき
                if (markValue.Contains(Symbol_Correct))
                {
                    //正解
                    earningScoreList.Add(correctScore);
                }
                //部分的正解のとき
                else if (markValue.Contains(Symbol_Partial))
                {
                    // Everything except the △ characters must parse as a decimal. "△1.5" gives
                    // 1.5, but "△" alone or "△x" throws.
                    decimal partialCount = decimal.Parse(markValue.Replace(Symbol_Partial, ""));//点数部分の取り出し

                    earningScoreList.Add(partialCount);
                }
                //不正解のとき
                else if (markValue.Contains(Symbol_Incorrect))
                {
                    earningScoreList.Add(0);
                }
                else//その他
                {
                    earningScoreList.Add(0);
                }
            }

            return earningScoreList;
        }

    }
}
