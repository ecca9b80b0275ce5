using System;
using System.Collections.Generic;

namespace Definition.QuestionSetting
{
    /// <summary>
    /// インポートファイルの「採点タイプ」列の値を採点タイプに変換する.
    /// The column holds the type's number as the question setting file is written (half- or
    /// full-width), or the member's name; a blank cell is an unset type (none).
    /// </summary>
    public class ImportScoringTypeConverter : IDisposable
    {
        private Dictionary<string, QuestionSettingEntity.ScoringTypeEnum> typeByText = new Dictionary<string, QuestionSettingEntity.ScoringTypeEnum>(StringComparer.OrdinalIgnoreCase);

        public ImportScoringTypeConverter()
        {
            foreach (QuestionSettingEntity.ScoringTypeEnum scoringType in Enum.GetValues(typeof(QuestionSettingEntity.ScoringTypeEnum)))
            {
                typeByText[((int)scoringType).ToString()] = scoringType;
                typeByText[scoringType.ToString()] = scoringType;
            }
            typeByText[""] = QuestionSettingEntity.ScoringTypeEnum.none;
        }

        public bool ConvertableToScoringTypeEnum(string scoringTypeText)
        {
            return typeByText.ContainsKey(Normalize(scoringTypeText));
        }

        /// <summary>
        /// Text that is not a scoring type throws ArgumentOutOfRangeException; check it with
        /// ConvertableToScoringTypeEnum first.
        /// </summary>
        public QuestionSettingEntity.ScoringTypeEnum ConvertToScoringTypeEnum(string scoringTypeText)
        {
            QuestionSettingEntity.ScoringTypeEnum scoringType;
            if (!typeByText.TryGetValue(Normalize(scoringTypeText), out scoringType))
            {
                throw new ArgumentOutOfRangeException(nameof(scoringTypeText), scoringTypeText, "採点タイプに使用できない文字です。");
            }
            return scoringType;
        }

        private static string Normalize(string text)
        {
            // Full-width ASCII (U+FF01..U+FF5E) is narrowed, so "１７" reads as "17".
            char[] chars = (text ?? "").Trim().ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] >= '\uFF01' && chars[i] <= '\uFF5E') chars[i] = (char)(chars[i] - 0xFEE0);
            }
            return new string(chars);
        }

        public void Dispose()
        {
            typeByText.Clear();
        }
    }
}
