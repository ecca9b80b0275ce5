/*
 * Scores a user-judged answer with partial credit. GetErrata marks each position True only when it
 * is exactly ○, and GetPartialCount collects the numbers written after △. GetScore counts the True
 * entries, truncates the △ total to an int, and passes both to
 * GetQuestionScoreByCorrectCount_JudgeByUser, which produces the final score.
 * QuestionScorer_judgeByUser_MatchPartialCorrectAnswers delegates to this class, so changes here
 * apply to both types.
 */
using Definition.QuestionSetting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式30の採点クラス
    /// ユーザー入力に従って採点する
    /// マッチ方式：部分マッチ
    /// </summary>
    class QuestionScorer_judgeByUser_MatchPartial : IGetScore, IGetErrata
    {
        /// <summary>
        /// This class reads only ○ and △; the constants mirror those in QuestionScorer_judgeByUser.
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

            int correctNo = 0;

            foreach (var errata in erratas)
            {
                if (bool.Parse(errata) == true)
                {
                    correctNo++;
                }
            }

            // The cast truncates toward zero, so △ values of 1.5 and 1.2 add up to 2.7 and pass 2.
            var totalPartialCount = (int)partialCounts.Sum();
            
            //得点の計算
            var earningScore = QuestionScorer.QuestionPointGetter.GetQuestionScoreByCorrectCount_JudgeByUser(questionSettingDs,correctNo,totalPartialCount);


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

            //正解となる回答パターン
            var correctAndAnswerList = QuestionAnswerGetter.GetCorrectAnswerListList(questionSettingDs);
            // The pattern is fetched and consumed below, but the True/False result depends only on
            // the ○ check.
            List<string> correctAndAnswer = correctAndAnswerList[0];

            //マークされた回答についての反復
            foreach (var markValue in markValueList)
            {
                // The comparison is exact, so "○[note]" counts as False here. Example: marks
                // ["○","△2","×","○"] give True, False, False, True, so correctNo is 2 and the △
                // total is 2.
                if (markValue == Symbol_Correct)
                {
                    //正解を示すリストに’True'を追加
                    errataList.Add(true.ToString());
                }
                else
                {
                    //正解を示すリストに'False'を追加
                    errataList.Add(false.ToString());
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
                    // The text from the first "[" onward is dropped before checking for △.
                    markValue = markValueList[i].Substring(0, markValueList[i].IndexOf('['));
                }
                else
                {
                    markValue = markValueList[i];
                }

                //△が含まれている場合
                if (markValue.Contains(Symbol_Partial))
                {
                    // The text left after removing △ must parse as a decimal, or this throws.
                    // Marks without △ add nothing.
                    decimal partialCount = decimal.Parse(markValue.Replace(Symbol_Partial, ""));//点数部分の取り出し

                    partialCounts.Add(partialCount);
                }
            }

            return partialCounts;
        }

    }
}
