/*
 * Gives partial credit by judging each mark separately against the first correct pattern, ignoring
 * order. GetErrata returns one True/False per mark and consumes matched pattern entries as it
 * goes. GetScore counts the True entries and passes that count to GetQuestionScoreByCorrectCount.
 * With no True entries, it falls back to the GetQuestionScoreDown amount when something is marked,
 * or 0.
 */
using Definition.QuestionSetting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式2の採点クラス
    /// 部分マッチの採点
    /// </summary>
    class QuestionScorer_MatchPartial : IGetScore, IGetErrata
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

            //正答数
            int correctNo = 0;

            //正答数を数える
            foreach (var errata in erratas)
            {
                if (bool.Parse(errata) == true)
                {
                    correctNo++;
                }
            }


            // Example: three True entries out of four marks pass correctNo = 3. Zero True entries
            // go to the deduction branch when CheckMarked reports marks, and give 0 otherwise.
            if (correctNo > 0)
            {
                return QuestionPointGetter.GetQuestionScoreByCorrectCount(questionSettingDs, correctNo);
                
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
            // Only the first pattern is used, and entries are removed as marks match, so a
            // repeated mark earns credit only as many times as the pattern contains it.
            List<string> correctAndAnswer = correctAndAnswerList[0];

            //マークされた回答についての反復
            foreach (var markValue in markValueList)
            {
                //正解回答にそのマーク内容が含まれるかどうかを正解項目に追加
                errataList.Add((correctAndAnswer.Contains(markValue) || correctAndAnswer.Contains("")).ToString());

                //正解回答にそのマーク内容が含まれるなら
                if (correctAndAnswer.Contains(markValue))
                {
                    //正答の回答パターンからそのマーク内容を消す
                    correctAndAnswer.Remove(markValue);
                }
                else
                {
                    // A mark with no exact match is still recorded True while an empty entry
                    // remains, and it then uses up that entry. Order therefore matters. Example:
                    // pattern ["A",""] with marks ["B","A","C"] gives True (empty slot), True (A),
                    // False.
                    if(correctAndAnswer.Contains(""))
                    {
                        correctAndAnswer.Remove("");
                    }
                }

            }


            return errataList;
        }
    }
}
