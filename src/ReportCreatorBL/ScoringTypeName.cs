/*
 * Maps a question's scoring type to the Japanese label printed in a report's scoring-type column.
 * The three correct-answer texts that themselves state a rule take precedence over the enum. For
 * example, MatchPartial with the correct answer 空欄正解 prints 空欄正解, not 部分一致OR. Several enum values
 * share one label, and a value without a case gives an empty string.
 */
using Definition.QuestionSetting;

namespace ReportCreatorBL
{
    /// <summary>
    /// 帳票の「採点種別」欄に出す採点タイプ名
    /// </summary>
    public static class ScoringTypeName
    {
        /// <summary>
        /// The name of the scoring type as the question setting describes it. When the correct
        /// answer text is itself the rule (全員正解, 解答者全員正解, 空欄正解) that text is shown
        /// instead; an unused question (none) gives "".
        /// </summary>
        public static string GetScoringTypeNameForReportItem2(QuestionSettingEntity.ScoringTypeEnum scoringType, string correctAnswer)
        {
            // This is an exact string comparison, so a value with extra text or a trailing space,
            // such as "全員正解 ", falls through to the enum mapping, and so does a null
            // correctAnswer.
            if (correctAnswer == "全員正解" || correctAnswer == "解答者全員正解" || correctAnswer == "空欄正解")
            {
                return correctAnswer;
            }
            switch (scoringType)
            {
                case QuestionSettingEntity.ScoringTypeEnum.normal: return "完全一致";
                case QuestionSettingEntity.ScoringTypeEnum.MatchFull: return "完全一致(不正解は半点)";
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial: return "部分一致OR";
                // Labels cannot be inferred from the enum names: MatchConsecution prints 部分一致AND,
                // and MatchConsecutionOR, two lines down, prints a multiple-choice OR label. Check
                // a new label against this table, not against the name.
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution: return "部分一致AND";
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers: return "完全一致(不正解は部分一致)";
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR: return "複数選択肢 部分一致OR";
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice: return "複数マークの合算(完全一致)";
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull: return "複数マークの合算(完全一致半点)";
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial: return "複数マークの合算(部分一致)";
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers: return "部分一致OR正解";
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers: return "部分一致AND正解";
                case QuestionSettingEntity.ScoringTypeEnum.Skip: return "対象外";
                case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR: return "一括選択式OR採点";
                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect: return "KFS式";
                case QuestionSettingEntity.ScoringTypeEnum.markScore: return "数字採点";
                case QuestionSettingEntity.ScoringTypeEnum.repeat: return "繰り返し採点";
                case QuestionSettingEntity.ScoringTypeEnum.pointAddition: return "加点";
                case QuestionSettingEntity.ScoringTypeEnum.pointDeduction: return "減点";
                case QuestionSettingEntity.ScoringTypeEnum.markScoreAdd: return "書き込み欄加算";
                // All five questionnaire types collapse to one label, so the report cannot tell
                // selection, free-word and mark questionnaires apart.
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse: return "アンケート";
                case QuestionSettingEntity.ScoringTypeEnum.group: return "グループ";
                // Every judgeByUser variant except ABC scoring prints 記述, whatever match rule it
                // is built on; judgeByUser_ABCScoring has its own label just below.
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MarkMatchOR:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers: return "記述";
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring: return "ABC採点";
                // Returning an empty string instead of throwing leaves the report column blank for
                // any value without a case.
                default: return "";
            }
        }
    }
}
