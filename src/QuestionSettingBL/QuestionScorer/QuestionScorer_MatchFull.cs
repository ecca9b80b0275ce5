/*
 * Scores an answer all-or-nothing by checking each mark against the first correct pattern as a
 * multiset, ignoring order. GetErrata consumes one pattern entry per mark. An empty pattern entry
 * serves as a spare slot for one mark that finds no exact match. GetScore turns the shared verdict
 * into full points, the GetQuestionScoreDown amount when something is marked, or 0.
 */
using Definition.QuestionSetting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式1の採点クラス
    /// 回答が完全に一致しているかどうかで採点
    /// </summary>
    class QuestionScorer_MatchFull : IGetScore, IGetErrata
    {
        /// <summary>
        /// 得点の取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns>得点</returns>
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {
            //得点を調べたいマークの採点結果を取得
            var erratas = GetErrata(questionSettingDs, markValueList);

            // Every errata entry holds the same value, so the first False settles the result. No
            // marks leaves the flag true and gives full points.
            bool allRightFlag = true;//すべて正解かどうか

            foreach (var errata in erratas)
            {
                if (bool.Parse(errata) == false)//間違った正解が含まれている場合
                {
                    allRightFlag = false;
                    break;
                }
            }


            if (allRightFlag)//すべて正解の時
            {

                //得点を計算

                //配点を返却
                return QuestionPointGetter.GetQuestionScore(questionSettingDs);

            }
            else
            {
                //マークされているかどうか
                if (new QuestionMarkedChecker().CheckMarked(markValueList))
                {
                    //配点-減点
                    decimal earningScore = QuestionPointGetter.GetQuestionScoreDown(questionSettingDs);
                    return earningScore;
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
            //あなたの回答
            List<string> errataList = new List<string>();

            //正解の回答パターン
            var correctAndAnswerList = QuestionAnswerGetter.GetCorrectAnswerListList(questionSettingDs);
            // Only the first pattern is used. Entries are removed from this list as marks match,
            // so each expected value, and each empty slot, can be claimed by only one mark.
            List<string> correctAndAnswer = correctAndAnswerList[0];


            bool right = true;//正答かどうか

            //マークされた回答についての反復
            foreach (var markValue in markValueList)
            {
                //正解回答にそのマーク内容が含まれないなら
                if(correctAndAnswer.Contains(markValue) == false &&
                    correctAndAnswer.Contains("") == false)//回答しなくてもいいやつじゃないのなら
                {
                    //即座にfalseの反復に移動
                    right = false;
                    // Example: pattern ["A","B",""] with marks ["B","X","C"]. B consumes B; X has
                    // no match and consumes the empty slot; C then finds neither, so the answer
                    // fails.
                    break;
                }
                else
                {
                    //正答の回答パターンからそのマーク内容を消す
                    if (correctAndAnswer.Contains(markValue))
                    {
                        // Remove drops only the first equal entry, so a pattern with two "A"
                        // entries needs two "A" marks to use both.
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

            }


            //マーク分反復
            foreach (var mark in markValueList)
            {
                // Pattern entries left unconsumed do not change the verdict. The same value is
                // written once per mark.
                errataList.Add(right.ToString());
            }

            return errataList;
        }
    }
}
