/*
 * Checks an answer against every alternative correct pattern and accepts it if any one matches
 * position by position; "＊" in a pattern matches any mark. GetCorrectNumber returns the index of
 * the first matching pattern, or -1 if none matches. GetScore and GetErrata both work from that
 * index, so they agree. A match is scored by the per-pattern overload of GetQuestionScore using
 * that index. A miss gives the GetQuestionScoreDown amount when something is marked and 0 when
 * nothing is. QuestionScorer_MarkMatchOR reuses this class unchanged.
 */
using Definition.QuestionSetting;
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式5の採点クラス
    /// マークが連続している回答と正解の回答が一致していることを正解とする
    /// （n通りの回答パターンのうち、1回答でも抑えられていることを条件とする）
    /// </summary>
    class QuestionScorer_MatchConsecutionOR : IGetScore, IGetErrata
    {
        /// <summary>
        /// 得点の取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns>得点</returns>
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {
            //ORは採点結果を取得

            //正解になる回答パターンの方法
            int correctNo = GetCorrectNumber(questionSettingDs, markValueList);

            //正解になる回答パターンの方法があるかどうか
            bool allRightFlag = correctNo >= 0;//マイナスの場合は無し

            // A non-negative index means some pattern matched. The index is passed on so that each
            // alternative can carry its own points.
            if (allRightFlag)//すべて正解の時
            {
                //得点を計算

                //配点を返却する（これはマークの増減に関わらないものとして、失点はしない）
                return QuestionPointGetter.GetQuestionScore(questionSettingDs, correctNo);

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


            //回答パターンを調べて、正解となるパターンがある場合はそのパターン数が返される
            //ない場合はマイナス値が返される
            int correctNumber = GetCorrectNumber(questionSettingDs, markValueList);
            // Every mark gets the same verdict. An empty mark list gives an empty result, even
            // though any non-empty pattern matches it and the index check passes.
            bool right = correctNumber >= 0;//マイナスはエラー


            //1回差し込めばOK
            foreach (var mark in markValueList)
            {
                errataList.Add(right.ToString());
            }


            return errataList;
        }

        /// <summary>
        /// Scans the patterns in order and stops at the first full match, so when several patterns
        /// fit, the earliest index wins. Example: patterns [["A","B"],["＊","C"]] with marks
        /// ["D","C"]. Pattern 0 fails at position 0; pattern 1 accepts ＊ and then matches C, so the
        /// result is 1. With no patterns, the result is -1.
        /// </summary>
        private int GetCorrectNumber(DataSet questionSettingDs, List<string> markValueList)
        {
            //正解の回答パターン
            List<string> errataList = new List<string>();
           
            //何通りかあるパターン
            var correctAndAnswerLists = QuestionAnswerGetter.GetCorrectAnswerListList(questionSettingDs);

            //なし
            int correctNumber = -1;

            //n通りを調べる(一つでも代替としてあうものがあればよし)
            for (int correctAndAnswerCount = 0; correctAndAnswerCount < correctAndAnswerLists.Count; correctAndAnswerCount++)
            {
                var correctAndAnswer = correctAndAnswerLists[correctAndAnswerCount];
                //一致しているかの判定
                bool right = true;

                //回答の長さだけ反復
                for (int i = 0; i < correctAndAnswer.Count; i++)
                {
                    // Unlike QuestionScorer_MatchConsecution, which treats an empty pattern entry
                    // as a wildcard, here only "＊" is a wildcard; an empty entry must equal the
                    // mark exactly.
                    var markAnswer = correctAndAnswer[i];//回答マーク内容

                    //マーク数分の反復があるか判定
                    if (markValueList.Count > i)
                    {
                        //回答した内容
                        var answeredMark = markValueList[i];

                        //＊または回答パターンと同じものならtrue
                        if (markAnswer != "＊" && markAnswer != answeredMark)
                        {
                            right = false;
                            break;
                        }
                    }
                }

                if (right)
                {
                    //あったときはそのカウントを取得
                    correctNumber = correctAndAnswerCount;
                    // Breaking here keeps the first matching index.
                    break;
                }
            }

            return correctNumber;


        }
    }
}
