using System.Globalization;

namespace QuestionSettingIF
{
    /// <summary>
    /// 配点シートの得点欄の値を得点に変換する
    /// </summary>
    public class ScoreMarkValueConverter
    {
        /// <summary>
        /// A cell holding a whole number (as "12") is that number; a single mark value (as "５" or
        /// "③") is looked up in the mark value/score map. Anything else, a blank cell included,
        /// is 0.
        /// </summary>
        public static int ConvertScore(string scoreMarkValue)
        {
            int score;
            if (int.TryParse(scoreMarkValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out score))
            {
                return score;
            }
            using (var converter = new QuestionSettingBL.MarkvalueToSixnoZaverter())
            {
                return converter.ConvertMarkvalue(scoreMarkValue);
            }
        }
    }
}
