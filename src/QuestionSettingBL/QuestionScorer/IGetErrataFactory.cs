/*
 * Picks the IGetErrata implementation that builds a question's per-mark correctness list. The
 * choice is keyed on the scoring type stored in the first cell of the first row of the DataSet's
 * ScoringType table. Each call creates a new scorer instance, so nothing is shared between calls
 * or questions. Several types share one class: normal, Skip and numMark all get
 * QuestionScorer_Normal here. IGetScoreFactory instead sends Skip to QuestionScorer_Skip, so the
 * errata and the score for a skipped question come from different classes.
 */
using System;
using System.Data;
using static Definition.QuestionSetting.QuestionSettingEntity;

namespace QuestionSettingBL.QuestionScorer
{
    /// <summary>
    /// IGetErrataファクトリー
    /// </summary>
    public class IGetErrataFactory
    {
        /// <summary>
        /// IGetErrataの作成
        /// （採点種類一覧を見ると、IgetErrataにキャストしている項目があります）
        /// </summary>
        /// <param name="questionSettingDs"></param>
        /// <returns></returns>
        public static IGetErrata CreateIGetErrata(DataSet questionSettingDs)
        {
            // The ScoringType table must exist and have at least one row, or this lookup throws.
            // The boxed cell is unboxed directly to the enum, so it must hold a value of the
            // enum's underlying type; a string or another numeric type makes the cast throw.
            ScoringTypeEnum scoringType = (ScoringTypeEnum)questionSettingDs.Tables["ScoringType"].Rows[0][0];

            switch (scoringType)
            {
                //ノーマル
                case ScoringTypeEnum.normal:
                // Skip falls through to the normal scorer here, so a skipped question still gets
                // errata computed as for a normal question.
                case ScoringTypeEnum.Skip:
                case ScoringTypeEnum.numMark:
                    return new QuestionScorer_Normal();

                //マッチ
                case ScoringTypeEnum.MatchFull:
                    return new QuestionScorer_MatchFull();
                case ScoringTypeEnum.MatchPartial:
                    return new QuestionScorer_MatchPartial();
                case ScoringTypeEnum.MatchConsecution:
                    return new QuestionScorer_MatchConsecution();
                case ScoringTypeEnum.MatchPartialCorrectAnswers:
                    return new QuestionScorer_MatchPartialCorrectAnswers();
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
                    
                    
                //記述
                case ScoringTypeEnum.judgeByUser:
                // The plural-mark user-judged type shares the plain user-judged scorer. That
                // scorer reads the ○ and × symbols in each mark and does not compare the marks
                // with an answer pattern.
                case ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                    return new QuestionScorer_judgeByUser();
                

                //ユーザー入力に従って採点
                case ScoringTypeEnum.judgeByUser_MatchFull:
                    return new QuestionScorer_judgeByUser_MatchFull();
                case ScoringTypeEnum.judgeByUser_MatchPartial:
                    return new QuestionScorer_judgeByUser_MatchPartial();
                case ScoringTypeEnum.judgeByUser_MatchConsecution:
                    return new QuestionScorer_judgeByUser_MatchConsecution();
                case ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
                    return new QuestionScorer_judgeByUser_MatchPartialCorrectAnswers();
                case ScoringTypeEnum.judgeByUser_ABCScoring:
                    return new QuestionScorer_judgeByUser_ABCScoring();

                
                // Any scoring type without a case here throws. A newly defined enum value needs a
                // case in this switch and in IGetScoreFactory.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

    }
}
