/*
 * Judges a whole answer against the first correct pattern position by position, then scores it.
 * The answer gets full points when every position matches, the GetQuestionScoreDown amount when
 * something is marked but wrong, and 0 when CheckMarked finds nothing marked. GetScore calls
 * GetErrata and reads back its True/False strings, so both share one verdict. An empty string in
 * the pattern means that position accepts any mark.
 */
using Definition.QuestionSetting;
using System.Collections.Generic;
using System.Data;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// 採点方式3の採点クラス
    /// マークが連続している回答と正解の回答が一致していることを正解とする
    /// </summary>
    class QuestionScorer_MatchConsecution : IGetScore, IGetErrata
    {
        /// <summary>
        /// 得点の取得
        /// </summary>
        /// <param name="questionSettingDs">問題設定のDataSet</param>
        /// <param name="markValueList">マーク内容のリスト</param>
        /// <returns>得点</returns>
        public decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {
            //得点マークの採点結果を取得
            var erratas = GetErrata(questionSettingDs, markValueList);

            // With no marks at all, the errata list is empty, this flag stays true, and the full
            // points are returned.
            bool allRightFlag = true;

            //すべて正解かどうか
            foreach (var errata in erratas)
            {
                // Every entry carries the same value, so the first False decides the outcome.
                if (bool.Parse(errata) == false)//間違った正解が含まれている場合
                {
                    allRightFlag = false;
                    break;
                }
            }


            if (allRightFlag)//すべて正解の時
            {
                //得点を計算
                decimal earningScore;

                //配点を返却（これはマークの増減は考えない）
                earningScore = QuestionPointGetter.GetQuestionScore(questionSettingDs);
                return earningScore;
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
            // Only the first pattern is used; alternative patterns are handled by
            // QuestionScorer_MatchConsecutionOR. An empty outer list throws here.
            List<string> correctAndAnswer = correctAndAnswerList[0];


            bool right = true;


            //回答の長さだけ反復
            for(int i =0; i < correctAndAnswer.Count; i++)
            {
                var markAnswer = correctAndAnswer[i];//回答マーク内容

                //マーク数分の反復があるか判定
                if(markValueList.Count > i)
                {
                    //回答した内容
                    var answeredMark = markValueList[i];

                    //空文字または回答パターンと同じものならtrue
                    if (markAnswer != "" && markAnswer != answeredMark)
                    {
                        // Example: pattern ["A","","C"] with marks ["A","X","B"]. Position 0
                        // matches, position 1 is a wildcard, and position 2 differs, so right
                        // becomes false. Pattern positions beyond the mark list are skipped, and
                        // marks beyond the pattern are never checked.
                        right = false;
                        break;
                    }
                }
            }
            //回答分反復
            foreach (var answered in markValueList)
            {
                // The single verdict is copied once per mark so that the list lines up with the
                // marks.
                errataList.Add(right.ToString());
            }


            return errataList;
        }
    }
}
