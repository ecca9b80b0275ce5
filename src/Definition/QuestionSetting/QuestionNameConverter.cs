using System;
using System.Linq;

namespace Definition.QuestionSetting
{
    /// <summary>
    /// 設問名の表記（番号 / カタカナ）を変換する。
    /// A question name is split on "_" (設問1_2); each part that is a number is one question level.
    /// In katakana notation the numbers 1, 2, 3 ... are written ア, イ, ウ ... (the 46 sounds in
    /// アイウエオ order, ending with ワ, ヲ, ン).
    /// </summary>
    public static class QuestionNameConverter
    {
        /// <summary>
        /// 設問名の表記。The value is stored as the sheet / subject option "questionNameType"
        /// ("0" or "1"), the index of the notation combo box.
        /// </summary>
        public enum QuestionNameTypeEnum
        {
            番号 = 0,
            Katakana = 1,
        }

        private const string katakanaOrder = "アイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワヲン";

        private const char separator = '_';

        /// <summary>
        /// Brings a question number into the range the katakana order can show: 47 becomes 1, 48
        /// becomes 2, and so on. Numbers below 1 are returned as they are.
        /// </summary>
        public static int resetQuestionNumber_Katakana(int questionNumber)
        {
            if (questionNumber < 1)
            {
                return questionNumber;
            }
            return ((questionNumber - 1) % katakanaOrder.Length) + 1;
        }

        /// <summary>"3" gives "ウ". Text that is not a number from 1 to 46 is returned unchanged.</summary>
        public static string ConvertNumberToKatakana(string number)
        {
            int value;
            if (number != null && int.TryParse(number.Trim(), out value) && value >= 1 && value <= katakanaOrder.Length)
            {
                return katakanaOrder[value - 1].ToString();
            }
            return number;
        }

        /// <summary>"ウ" gives "3". Text that is not one katakana of the order is returned unchanged.</summary>
        public static string ConvertKatakanaToNumber(string katakana)
        {
            if (katakana != null && katakana.Trim().Length == 1)
            {
                int index = katakanaOrder.IndexOf(katakana.Trim()[0]);
                if (index >= 0)
                {
                    return (index + 1).ToString();
                }
            }
            return katakana;
        }

        /// <summary>"1_2" gives "ア_イ"; parts that are not plain numbers ("設問1") stay as they are.</summary>
        public static string ConvertQuestionNameNumberToKatakana(string questionName)
        {
            if (questionName == null)
            {
                return null;
            }
            return string.Join(separator.ToString(), questionName.Split(separator).Select(ConvertNumberToKatakana));
        }

        /// <summary>"ア_イ" gives "1_2"; the reverse of ConvertQuestionNameNumberToKatakana.</summary>
        public static string ConvertQuestionNameKatakanaToNumber(string questionName)
        {
            if (questionName == null)
            {
                return null;
            }
            return string.Join(separator.ToString(), questionName.Split(separator).Select(ConvertKatakanaToNumber));
        }
    }
}
