using System.Collections.Generic;

namespace Definition.QuestionSetting
{
    /// <summary>
    /// 採点タイプの表示情報
    /// </summary>
    public class ScoringType
    {
        /// <summary>
        /// 画面・メッセージに出す採点タイプ名(QuestionSettingEntity.ScoringTypeEnum の各値の説明)
        /// </summary>
        private static readonly Dictionary<QuestionSettingEntity.ScoringTypeEnum, string> displayNames = new Dictionary<QuestionSettingEntity.ScoringTypeEnum, string>
        {
            { QuestionSettingEntity.ScoringTypeEnum.none, "不使用" },
            { QuestionSettingEntity.ScoringTypeEnum.normal, "完全一致" },
            { QuestionSettingEntity.ScoringTypeEnum.MatchFull, "完全一致(不正解は半点)" },
            { QuestionSettingEntity.ScoringTypeEnum.MatchPartial, "部分一致OR" },
            { QuestionSettingEntity.ScoringTypeEnum.MatchConsecution, "部分一致AND" },
            { QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers, "完全一致(不正解は部分一致)" },
            { QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR, "複数選択肢 部分一致OR" },
            { QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice, "複数選択肢 複数マークの合算(完全一致)" },
            { QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull, "複数選択肢 複数マークの合算(完全一致半点)" },
            { QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial, "複数選択肢 複数マークの合算(部分一致)" },
            { QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers, "部分一致OR正解" },
            { QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers, "部分一致AND正解" },
            { QuestionSettingEntity.ScoringTypeEnum.Skip, "設問数の対象外" },
            { QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR, "一括選択式OR採点" },
            { QuestionSettingEntity.ScoringTypeEnum.blankCorrect, "KFS式" },
            { QuestionSettingEntity.ScoringTypeEnum.markScore, "数字採点" },
            { QuestionSettingEntity.ScoringTypeEnum.repeat, "繰り返し採点" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser, "記述採点" },
            { QuestionSettingEntity.ScoringTypeEnum.pointAddition, "加点方式" },
            { QuestionSettingEntity.ScoringTypeEnum.pointDeduction, "減点方式" },
            { QuestionSettingEntity.ScoringTypeEnum.numMark, "数値マーク" },
            { QuestionSettingEntity.ScoringTypeEnum.markScoreAdd, "書き込み欄加算" },
            { QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection, "アンケート選択式" },
            { QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord, "アンケート文字記述式" },
            { QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal, "アンケート数値単一式" },
            { QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti, "アンケート数値複数式" },
            { QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse, "アンケート採点なし式" },
            { QuestionSettingEntity.ScoringTypeEnum.group, "グループで採点" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice, "複数選択肢複数マーク合算(記述)" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MarkMatchOR, "一括選択式OR採点(記述)" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull, "完全一致(不正解は半点)(記述)" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial, "部分一致OR(記述)" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution, "部分一致AND(記述)" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers, "完全一致(不正解は部分一致)(記述)" },
            { QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring, "ABC採点(記述)" },
        };

        /// <summary>
        /// 採点タイプの表示名. A number outside the enum is shown as the number.
        /// </summary>
        public string GetScoringTypeDisplayName(QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            string name;
            return displayNames.TryGetValue(scoringType, out name) ? name : ((int)scoringType).ToString();
        }
    }
}
