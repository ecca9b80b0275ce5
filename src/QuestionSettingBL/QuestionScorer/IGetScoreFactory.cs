/*
 * Picks the IGetScore implementation that computes a question's earned score. It reads the same
 * ScoringType cell as IGetErrataFactory. For most types the mapping mirrors that factory, and each
 * call creates a new scorer, so no state carries over between questions. Skip differs: here it
 * gets QuestionScorer_Skip, which returns 0, while the errata factory gives Skip the normal
 * scorer. A caller that needs both score and errata calls both factories with the same DataSet.
 */
using System;
using System.Data;
using static Definition.QuestionSetting.QuestionSettingEntity;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// IGetScoreファクトリー
    /// </summary>
    public class IGetScoreFactory
    {
        /// <summary>
        /// IGetScoreの作成
        /// </summary>
        /// <param name="questionSettingDs"></param>
        /// <returns></returns>
        public static IGetScore CreateIGetScore(DataSet questionSettingDs)
        {
            //問題の採点タイプを取得
            ScoringTypeEnum scoringType = (ScoringTypeEnum)questionSettingDs.Tables["ScoringType"].Rows[0][0];

            //その採点タイプに該当するクラスのインスタンス化
            switch (scoringType)
            {
                //ノーマル
                case ScoringTypeEnum.normal:
                // numMark shares the normal scorer with normal; Skip has its own case at the end
                // of the switch.
                case ScoringTypeEnum.numMark:
                    return new QuestionScorer_Normal();

                //マッチ
                case ScoringTypeEnum.MatchFull:
                    return new QuestionScorer_MatchFull();
                case ScoringTypeEnum.judgeByUser_MatchFull:
                    // Each match type is followed by its user-judged variant. The variant scores
                    // from the ○, △ and × symbols entered in each mark instead of comparing the
                    // marks with the answer pattern.
                    return new QuestionScorer_judgeByUser_MatchFull();

                case ScoringTypeEnum.MatchPartial:
                    return new QuestionScorer_MatchPartial();
                case ScoringTypeEnum.judgeByUser_MatchPartial:
                    return new QuestionScorer_judgeByUser_MatchPartial();

                case ScoringTypeEnum.MatchConsecution:
                    return new QuestionScorer_MatchConsecution();
                case ScoringTypeEnum.judgeByUser_MatchConsecution:
                    return new QuestionScorer_judgeByUser_MatchConsecution();

                case ScoringTypeEnum.MatchPartialCorrectAnswers:
                    return new QuestionScorer_MatchPartialCorrectAnswers();
                case ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
                    return new QuestionScorer_judgeByUser_MatchPartialCorrectAnswers();

                case ScoringTypeEnum.MatchConsecutionOR:
                    return new QuestionScorer_MatchConsecutionOR();

                //複数マーク
                case ScoringTypeEnum.PluralMarkChoice:
                    return new QuestionScorer_PluralMarkChoice();
                case ScoringTypeEnum.PluralMarkMatchFull:
                    return new QuestionScorer_PluralMarkMatchFull();
                case ScoringTypeEnum.PluralMarkMatchPartial:
                    return new QuestionScorer_PluralMarkMatchPartial();

                //正答補助
                case ScoringTypeEnum.AllCorrectAnswers:
                    return new QuestionScorer_AllCorrectAnswers();
                case ScoringTypeEnum.AnswerningCorrectAnswers:
                    return new QuestionScorer_AnswerningCorrectAnswers();
                case ScoringTypeEnum.MarkMatchOR:
                    return new QuestionScorer_MarkMatchOR();
                
                    //特殊機能
                case ScoringTypeEnum.blankCorrect:
                    return new QuestionScorer_blankCorrect();
                case ScoringTypeEnum.markScore:
                    return new QuestionScorer_markScore();
                case ScoringTypeEnum.markScoreAdd:
                    return new QuestionScorer_markScoreAdd();


                //ユーザーによる採点
                case ScoringTypeEnum.judgeByUser:
                // judgeByUser_PluralMarkChoice uses the same class as judgeByUser, which adds up
                // the points read from each mark.
                case ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                    return new QuestionScorer_judgeByUser();
                case ScoringTypeEnum.judgeByUser_ABCScoring:
                    return new QuestionScorer_judgeByUser_ABCScoring();

                //採点しない
                case ScoringTypeEnum.Skip:
                    // Skip gets a scorer that returns 0 and one empty errata entry per mark,
                    // unlike IGetErrataFactory, where Skip maps to the normal scorer.
                    return new QuestionScorer_Skip();
                

                // A scoring type with no case throws ArgumentOutOfRangeException, even when the
                // enum defines that value.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

    }
}
