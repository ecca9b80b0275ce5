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
                case ScoringTypeEnum.Default:
                case ScoringTypeEnum.判定のみ_選択肢:
                    return new QuestionScorer_Normal();

                //マッチ
                case ScoringTypeEnum.単一選択_完全マッチ:
                    return new QuestionScorer_MatchFull();
                case ScoringTypeEnum.手動採点_完全マッチ_Form用:
                    // Each automatic type is listed next to its manual Form counterpart.
                    return new QuestionScorer_judgeByUser_MatchFull();

                case ScoringTypeEnum.単一選択_部分点:
                    return new QuestionScorer_MatchPartial();
                case ScoringTypeEnum.手動採点_部分マッチ_Form用:
                    return new QuestionScorer_judgeByUser_MatchPartial();

                case ScoringTypeEnum.連答_完全マッチ:
                    return new QuestionScorer_MatchConsecution();
                case ScoringTypeEnum.手動採点_連答_完全マッチ_Form用:
                    return new QuestionScorer_judgeByUser_MatchConsecution();

                case ScoringTypeEnum.連答_部分点:
                    return new QuestionScorer_MatchPartialCorrectAnswers();
                case ScoringTypeEnum.手動採点_部分マッチ_正答補助あり_Form用:
                    return new QuestionScorer_judgeByUser_MatchPartialCorrectAnswers();

                case ScoringTypeEnum.連答_完全マッチ_or:
                    return new QuestionScorer_MatchConsecutionOR();

                //複数マーク
                case ScoringTypeEnum.単一選択_複数マーク:
                    return new QuestionScorer_PluralMarkChoice();
                case ScoringTypeEnum.単一選択_完全マッチ_複数マーク対応:
                    return new QuestionScorer_PluralMarkMatchFull();
                case ScoringTypeEnum.単一選択_部分点_複数マーク対応:
                    return new QuestionScorer_PluralMarkMatchPartial();

                //正答補助
                case ScoringTypeEnum.正解採点_全て一致:
                    return new QuestionScorer_AllCorrectAnswers();
                case ScoringTypeEnum.正解採点_未回答かつ正解で正答:
                    return new QuestionScorer_AnswerningCorrectAnswers();
                case ScoringTypeEnum.単一選択_完全マッチ_or:
                    return new QuestionScorer_MarkMatchOR();
                
                    //特殊機能
                case ScoringTypeEnum.未回答で正答:
                    return new QuestionScorer_blankCorrect();
                case ScoringTypeEnum.得点採点_システム得点があるならそれで採点:
                    return new QuestionScorer_markScore();
                case ScoringTypeEnum.得点採点_システム得点及びそれを構成する得点で採点:
                    return new QuestionScorer_markScoreAdd();


                //ユーザーによる採点
                case ScoringTypeEnum.手動採点用:
                case ScoringTypeEnum.判定のみ_特殊文字列:
                case ScoringTypeEnum.判定のみ_キー入力:
                case ScoringTypeEnum.手動採点_Form用:
                    return new QuestionScorer_judgeByUser();
                case ScoringTypeEnum.手動採点_ABC_ABACADAE_ABACADAE:
                    return new QuestionScorer_judgeByUser_ABCScoring();

                //採点しない
                case ScoringTypeEnum.回答の表示のみ:
                case ScoringTypeEnum.正答の回答判定のみ:
                case ScoringTypeEnum.採点用_配点の説明:
                case ScoringTypeEnum.コメントパノラマ確認問題:
                case ScoringTypeEnum.コメントパノラマ確認問題_対診:
                    // These types score 0; the errata factory does not list them and throws for
                    // them.
                    return new QuestionScorer_Skip();
                

                default:
                    // An unmapped type throws instead of silently scoring 0.
                    throw new ArgumentOutOfRangeException();
            }
        }

    }
}
