/*
 * Scores a question whose mark is a list of point values separated by "|", adding them up when
 * every part is accepted. GetScore converts full-width digits in the first mark, splits it, and
 * asks GetErrata to judge each part. GetErrata accepts positive numbers and treats a part equal to
 * the full configured points as correct only when it is the sole part. It stops at the first
 * rejected part. Any rejection makes the whole score 0.
 */
using Definition.QuestionSetting;
using System;
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式20の採点クラス
    /// </summary>
    class QuestionScorer_markScoreAdd : IGetScore, IGetErrata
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
            // Only digits are converted; a full-width bar is a different character from "|" and so
            // does not split the text.
            mark = mark.Replace("１", "1");
            mark = mark.Replace("２", "2");
            mark = mark.Replace("３", "3");
            mark = mark.Replace("４", "4");
            mark = mark.Replace("５", "5");
            mark = mark.Replace("６", "6");
            mark = mark.Replace("７", "7");
            mark = mark.Replace("８", "8");
            mark = mark.Replace("９", "9");

            //整数「n」部分的正解
            //Qの採点で「|」区切りする。
            string[]marks = mark.Split('|');
            //エラータ判定用
            List<string> markList = new List<string>();
            // Unlike QuestionScorer_markScore, the converted text is not written back into the
            // caller's list; the parts go into a new list. Example: "２|３" becomes "2|3" and the
            // parts ["2","3"].
            markList.AddRange(marks);


            //得点を調べたいマークの採点結果を取得
            var erratas = GetErrata(questionSettingDs, markList);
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
                decimal earningScore = 0;
                // Adds up all the parts once every part has passed. Example: with configured
                // points of 10, "2|3" gives 5 and "10" alone gives 10, while "10|2" gives 0
                // because a full-points part must stand alone.
                foreach (var scorePart in marks)
                {
                    //得点を計算
                    earningScore += decimal.Parse(scorePart);
                }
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
            foreach(var mark in markValueList)
            {
                //数字かどうか判定する
                decimal num;
                // An empty part, such as the one from "2||3" or from a trailing bar, fails
                // TryParse and ends judging with False.
                if(decimal.TryParse(mark, out num))//変換できる時
                {
                    //配点のほうが判定できたのであればreturn
                    decimal correctScore = QuestionPointGetter.GetQuestionScore(questionSettingDs);
                    // A part equal to the full configured score ends checking; it is correct only
                    // when it is the sole part.
                    if (correctScore == num)
                    {
                        errataList.Add((markValueList.Count == 1).ToString());
                        return errataList;
                    }
                    else if (num <= 0)//とびとびでもそれはおかしい
                    {
                        // A zero or negative part ends checking with False. The parts after it are
                        // not judged, so the result can be shorter than the list of parts.
                        errataList.Add(false.ToString());
                        return errataList;
                    }
                    else
                    {
                        //OKみたいね
                        errataList.Add(true.ToString());
                    }
                }
                else//変換できないとき採点終了
                {
                    errataList.Add(false.ToString());
                    return errataList;
                }
                

            }


            // Reached only when every part was a positive number other than the full points; each
            // part then has a True entry.
            return errataList;
        }
    }
}
