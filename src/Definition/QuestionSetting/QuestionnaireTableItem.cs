/*
 * Holds one questionnaire question row's editable settings and tracks whether any of them was
 * edited. Every settable property apart from the ID and name ones passes through SetValue.
 * SetValue stores the value and raises a private edited flag only when the value actually differs.
 * The static CheckChangesData and ClearChangesFlag can then query and reset a whole list of items.
 * The nested CharacterRecognitionTypeEnumEx turns import-file cells into character recognition
 * types.
 */
using System;
using System.Collections.Generic;

namespace Definition.QuestionSetting
{
    /// <summary>
    /// アンケート(マーク式記述答案用紙)の設問1行分の設定
    /// The answer type is saved as the question's SCORINGTYPE, so each type carries the number of
    /// the QuestionSettingEntity.ScoringTypeEnum member it is stored and scored as.
    /// </summary>
    public class QuestionnaireTableItem
    {
        /// <summary>
        /// 設問のタイプ(インポートファイルの「タイプ」列、「無回答をエラーにする」列の値)
        /// </summary>
        public enum AnswerTypeEnum
        {
            /// <summary>文字認識する1文字枠 (stored as normal: the read character is compared)</summary>
            Character = (int)QuestionSettingEntity.ScoringTypeEnum.normal,
            /// <summary>枠内1文字(文字認識)</summary>
            OneCharacterInBlock = Character,
            /// <summary>選択肢1つマーク式</summary>
            OneOfPurView = (int)QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection,
            /// <summary>項目選択</summary>
            Item = OneOfPurView,
            /// <summary>文字列(自由記述)</summary>
            String = (int)QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord,
            /// <summary>数字</summary>
            Number = (int)QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal,
            /// <summary>選択肢複数マーク式 (選択数の下限・上限あり)</summary>
            MultipleSelectionInTable = (int)QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti,
            /// <summary>選択数の範囲で回答する設問</summary>
            SelectCount = MultipleSelectionInTable,
            /// <summary>選択肢複数枠線囲みマーク式</summary>
            MultipleSelectionInFrame = (int)QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice,
            /// <summary>見出し(設問として使わない)</summary>
            Header = (int)QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse,

            /// <summary>「無回答をエラーにする」列: 0 = 無回答を許す</summary>
            EnableNonAnswer = 0,
            /// <summary>「無回答をエラーにする」列: 1 = 無回答をエラーにする</summary>
            DisableNonAnswer = 1,
        }

        /// <summary>
        /// 文字認識の文字種類. The numbers are those of Core.CharacterRecognition.CharacterRecognitionTypeEnum,
        /// into which the type is cast when the recognition setting is saved.
        /// </summary>
        public enum CharacterRecognitionTypeEnum : long
        {
            /// <summary>
            /// The values are single bits (1, 2, 4, 8, 16), but the type has no Flags attribute. A
            /// combined number such as 3 is therefore not a defined member, and the import parser
            /// rejects it.
            /// </summary>
            NoUsed = 0,
            /// <summary>数字</summary>
            Calculated = 1,
            /// <summary>カナ</summary>
            Hiragana = 2,
            /// <summary>英大文字</summary>
            EnglishCapital = 4,
            /// <summary>英小文字</summary>
            EnglishSmall = 8,
            /// <summary>チェック印</summary>
            CheckPrint = 16,
        }

        /// <summary>
        /// 「文字種類」列の値と文字種類の変換. The column holds the type's number or its name; a blank
        /// cell means not used.
        /// </summary>
        public static class CharacterRecognitionTypeEnumEx
        {
            /// <summary>
            /// On false, result keeps whatever the caller passed in, because it is assigned only on
            /// success.
            /// </summary>
            public static bool TryParseFromFileImportValue(string value, ref CharacterRecognitionTypeEnum result)
            {
                // Null and whitespace-only cells both reduce to an empty string here and count as
                // a valid NoUsed.
                string text = (value ?? "").Trim();
                if (text.Length == 0)
                {
                    result = CharacterRecognitionTypeEnum.NoUsed;
                    return true;
                }
                long number;
                CharacterRecognitionTypeEnum parsed;
                // NumberStyles.Integer allows surrounding spaces and a sign. So "+4" parses to 4
                // and becomes EnglishCapital, while "-1" parses but then fails the IsDefined
                // check.
                if (long.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out number))
                {
                    // number is a long, matching the enum's underlying type; Enum.IsDefined throws
                    // ArgumentException for a boxed value of a different integer type. Example:
                    // "16" gives CheckPrint, and "3" gives false.
                    if (!Enum.IsDefined(typeof(CharacterRecognitionTypeEnum), number)) return false;
                    result = (CharacterRecognitionTypeEnum)number;
                    return true;
                }
                // Name matching ignores case, so "hiragana" gives Hiragana. Enum.TryParse also
                // accepts comma-separated names such as "Calculated, Hiragana", which yields 3;
                // IsDefined then rejects it.
                if (Enum.TryParse(text, true, out parsed) && Enum.IsDefined(typeof(CharacterRecognitionTypeEnum), parsed))
                {
                    result = parsed;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// A value that is not a character type gives NoUsed.
            /// </summary>
            public static CharacterRecognitionTypeEnum ParseFromFileImportValue(string value)
            {
                CharacterRecognitionTypeEnum result = CharacterRecognitionTypeEnum.NoUsed;
                // Any unparsable cell, such as "abc" or "3", ends as NoUsed.
                if (!TryParseFromFileImportValue(value, ref result))
                {
                    result = CharacterRecognitionTypeEnum.NoUsed;
                }
                return result;
            }
        }

        /// <summary>
        /// These are the same values SetDefaultValue restores, so a new item and a reset item look
        /// alike. The -1 in both count bounds marks them as unset.
        /// </summary>
        private AnswerTypeEnum answerType = AnswerTypeEnum.Header;
        private CharacterRecognitionTypeEnum characterRecognitionType = CharacterRecognitionTypeEnum.NoUsed;
        private string characterRecognitionValue = "";
        private bool noSelectError = false;
        private int answerCountLower = -1;
        private int answerCountUpper = -1;

        /// <summary>
        /// 編集されたかどうか
        /// </summary>
        private bool changed = false;

        /// <summary>
        /// The ID and name properties are plain auto-properties that bypass SetValue, so changing
        /// them never marks the item as edited.
        /// </summary>
        public long QuestionID { get; set; }

        public long ParentID { get; set; }

        public string QuestionName { get; set; }

        public AnswerTypeEnum _answerType
        {
            get { return answerType; }
            set { SetValue(ref answerType, value); }
        }

        public CharacterRecognitionTypeEnum _characterRecognitionType
        {
            get { return characterRecognitionType; }
            set { SetValue(ref characterRecognitionType, value); }
        }

        /// <summary>
        /// 文字認識の正解(QUESTIONTABLE.CORRECT)
        /// </summary>
        public string CharacterRecognitionValue
        {
            get { return characterRecognitionValue; }
            // Null is replaced by "" before the comparison, so assigning null over an empty value
            // does not count as an edit.
            set { SetValue(ref characterRecognitionValue, value ?? ""); }
        }

        /// <summary>
        /// 無回答をエラーにする
        /// </summary>
        public bool NoSelectError
        {
            get { return noSelectError; }
            set { SetValue(ref noSelectError, value); }
        }

        /// <summary>
        /// 選択数下限(-1 = 未設定)
        /// </summary>
        public int AnswerCountLower
        {
            get { return answerCountLower; }
            set { SetValue(ref answerCountLower, value); }
        }

        /// <summary>
        /// 選択数上限(-1 = 未設定)
        /// </summary>
        public int AnswerCountUpper
        {
            get { return answerCountUpper; }
            set { SetValue(ref answerCountUpper, value); }
        }

        private void SetValue<T>(ref T field, T value)
        {
            // Uses the type's default equality: ordinal for strings, value equality for enums,
            // bool and int. Assigning the current value again therefore leaves changed untouched.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                changed = true;
            }
        }

        /// <summary>
        /// 設定を初期値に戻す(設問名とIDはそのまま)
        /// </summary>
        public void SetDefaultValue()
        {
            // Each reset goes through the properties, so the item is marked edited only if at
            // least one setting differed from its default.
            _answerType = AnswerTypeEnum.Header;
            _characterRecognitionType = CharacterRecognitionTypeEnum.NoUsed;
            CharacterRecognitionValue = "";
            NoSelectError = false;
            AnswerCountLower = -1;
            AnswerCountUpper = -1;
        }

        /// <summary>
        /// どれかの設問が編集されていればtrue
        /// </summary>
        public static bool CheckChangesData(IEnumerable<QuestionnaireTableItem> items)
        {
            // An empty sequence gives false; the loop stops at the first edited item.
            foreach (QuestionnaireTableItem item in items)
            {
                if (item.changed) return true;
            }
            return false;
        }

        /// <summary>
        /// 保存後などに編集フラグを下ろす
        /// </summary>
        public static void ClearChangesFlag(IEnumerable<QuestionnaireTableItem> items)
        {
            foreach (QuestionnaireTableItem item in items)
            {
                // The flag is written directly, so no setting changes. CheckChangesData returns
                // false for these items until the next real edit.
                item.changed = false;
            }
        }
    }
}
