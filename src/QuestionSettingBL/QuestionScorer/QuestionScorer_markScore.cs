/*
 * Scores a question where the mark itself is the number of points. GetScore converts full-width
 * digits in the first mark to ASCII digits, and GetErrata checks the result; if accepted, the text
 * is parsed and returned as the score. GetErrata accepts a value equal to the configured points or
 * any positive number, and rejects zero, negatives and non-numbers, which then score 0. GetScore
 * writes the converted text back into the caller's list before judging, so the caller sees the
 * change.
 */
using Definition.QuestionSetting;
using System;
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式14の採点クラス
    /// </summary>
    class QuestionScorer_markScore : IGetScore, IGetErrata
    {
        /// <summary>
        /// 得点の取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns>得点</returns>
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {

            //採点する文字列の取得
            string mark = markValueList[0];

            //全角を半角に(sqlで変換してもよかったが、できそうになかったので)
            mark = mark.Replace("０", "0");
            // Only the ten digit characters are converted; any other full-width character, such as
            // a decimal point or sign, is left unchanged.
            mark = mark.Replace("１", "1");
            mark = mark.Replace("２", "2");
            mark = mark.Replace("３", "3");
            mark = mark.Replace("４", "4");
            mark = mark.Replace("５", "5");
            mark = mark.Replace("６", "6");
            mark = mark.Replace("７", "7");
            mark = mark.Replace("８", "8");
            mark = mark.Replace("９", "9");

            //変換したものを設定
            markValueList[0] = mark;
            
            //得点を調べたいマークの採点結果を取得
            var erratas = GetErrata(questionSettingDs, markValueList);
            bool correctFlag = true;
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
                //得点を計算
                decimal earningScore = decimal.Parse(mark);
                // Example: a mark of "３" becomes "3", is accepted, and returns 3. decimal.Parse is
                // given the same text that GetErrata already accepted with TryParse.
                return earningScore;
            }
            else
            {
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


            // Only the first mark is judged; an empty list throws here and in GetScore.
            string mark = markValueList[0];
            //数字かどうか判定する
            decimal num;
            if (decimal.TryParse(mark, out num))//変換できる時
            {
                //配点のほうが判定できたのであればreturn
                decimal correctScore = QuestionPointGetter.GetQuestionScore(questionSettingDs);
                // A value equal to the GetQuestionScore amount is accepted before the sign check,
                // so it passes even if that amount is zero or negative.
                if (correctScore == num)
                {
                    errataList.Add(true.ToString());
                    return errataList;
                }
                else if(num <= 0)//とびとびでもそれはおかしい
                {
                    errataList.Add(false.ToString());
                    return errataList;
                }
                else
                {
                    //OKみたいね
                    errataList.Add(true.ToString());
                    // Any other positive value is also accepted, including one larger than the
                    // configured points. Example: with configured points of 5, "3" and "8" are
                    // True, while "0" and "-1" are False.
                    return errataList;
                }
            }
            else//変換できないとき採点終了
            {
                // Text that is not a number, including an empty mark, yields False and therefore a
                // score of 0.
                errataList.Add(false.ToString());
                return errataList;
            }



        }
    }
}
