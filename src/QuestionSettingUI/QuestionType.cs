using Definition.QuestionSetting;

namespace QuestionSettingUI
{
    /// <summary>
    /// 正解入力欄(AnswerBox)の入力方式。AnswerBox.answerType には設問の採点タイプが入る。
    /// </summary>
    public enum QuestionType
    {
        /// <summary>
        /// 数値を入力する設問（採点タイプ numMark）。入力欄はテキストボックス、それ以外は選択肢のドロップダウン。
        /// </summary>
        NumInput = (int)QuestionSettingEntity.ScoringTypeEnum.numMark,
    }
}
