/*
 * Scores a user-judged answer all-or-nothing: full points only when every mark is exactly ○.
 * Otherwise, if something is marked, the △ points are added up and kept below the full points;
 * with nothing marked the score is 0. GetScore combines two results: GetErrata gives one shared
 * True/False verdict per mark, and GetPartialCount extracts the number after each △.
 */
using Definition.QuestionSetting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式29の採点クラス
    /// ユーザー入力に従って採点する
    /// マッチ方式：完全マッチ
    /// </summary>
    class QuestionScorer_judgeByUser_MatchFull : IGetScore, IGetErrata
    {
        /// <summary>
        /// Symbol_Partial and Symbol_Incorrect are public constants; this class reads only ○ and △.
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
            var erratas = GetErrata(questionSettingDs, markValueList);
            var partialCounts = GetPartialCount(questionSettingDs, markValueList);
            

            bool correctFlag = true;//得点につながるかどうか

            foreach (var errata in erratas)
            {
                if (bool.Parse(errata) == false)//間違った正解が含まれている場合
                {
                    correctFlag = false;
                    break;
                }
            }

            if (correctFlag)//すべて正解の時
            {
                //配点を取得
                return QuestionScorer.QuestionPointGetter.GetQuestionScore(questionSettingDs);
            }
            else
            {
                //マークされているかどうか
                if (new QuestionMarkedChecker().CheckMarked(markValueList))
                {
                    //配点を取得
                    var correctScore = QuestionScorer.QuestionPointGetter.GetQuestionScore(questionSettingDs);

                    // Partial points count only while they stay below the full points; otherwise
                    // the result is pinned one below full. Example: with full points of 5, marks
                    // ["△2","△1"] give 3, while ["△3","△4"] give 4.
                    if (partialCounts.Sum() < correctScore)
                    {
                        return partialCounts.Sum();
                    }
                    else
                    {
                        return correctScore - 1;
                    }

                }
                else
                {
                    //変化なし
                    return 0;
                }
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
            List<string> errataList = new List<string>();

            //正解となる回答パターン
            var correctAndAnswerList = QuestionAnswerGetter.GetCorrectAnswerListList(questionSettingDs);
            // Only the first pattern is read. The entries removed below do not affect the verdict,
            // which depends only on whether each mark is ○.
            List<string> correctAndAnswer = correctAndAnswerList[0];



            bool right = true;//正答かどうか

            //マークされた回答についての反復
            foreach (var markValue in markValueList)
            {
                //○じゃないものが１つでもあればfalse
                if (markValue != Symbol_Correct)
                {
                    // The comparison is exact, so "○[note]" counts as not correct here, even
                    // though GetPartialCount strips the "[" part. An empty mark list leaves right
                    // true, which gives full points.
                    right = false;
                    break;
                }

                //正解回答にそのマーク内容が含まれるなら
                if (correctAndAnswer.Contains(markValue))
                {
                    //正答の回答パターンからそのマーク内容を消す
                    correctAndAnswer.Remove(markValue);
                }
                else
                {
                    if (correctAndAnswer.Contains(""))
                    {
                        correctAndAnswer.Remove("");
                    }
                }

            }
            //マーク分反復
            foreach (var mark in markValueList)
            {
                // The one verdict is repeated for each mark.
                errataList.Add(right.ToString());
            }


            return errataList;
        }

        /// <summary>
        /// マージ項目の点数リストの取得
        /// </summary>
        /// <param name="questionSettingDs"></param>
        /// <param name="markValueList"></param>
        /// <returns></returns>
        public List<decimal> GetPartialCount(DataSet questionSettingDs, List<string> markValueList)
        {
            //マージ項目の点数取得
            List<decimal> partialCounts = new List<decimal>();

            //マーク分の反復
            for (int i = 0; i < markValueList.Count; i++)
            {
                string markValue;//具体的なマーク内容
                //「[」以降は参考値
                if (markValueList[i].Contains('['))
                {
                    // The text from the first "[" onward is cut off before looking for △.
                    markValue = markValueList[i].Substring(0, markValueList[i].IndexOf('['));
                }
                else
                {
                    markValue = markValueList[i];
                }

                //△が含まれている場合
                if (markValue.Contains(Symbol_Partial))
                {
                    // What remains after removing △ must parse as a decimal, or the call throws.
                    // Marks without △ contribute nothing, so this list can be shorter than the
                    // mark list.
                    decimal partialCount = decimal.Parse(markValue.Replace(Symbol_Partial, ""));//点数部分の取り出し

                    partialCounts.Add(partialCount);
                }
            }

            return partialCounts;
        }
    }
}
