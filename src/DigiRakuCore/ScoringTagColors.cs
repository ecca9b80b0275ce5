/*
 * The values are powers of two, so several tag colors can be combined into one value, as
 * BookMarkEntity does.
 */
namespace DigiRakuCore
{
    /// <summary>
    /// 小ボタン（ScoringTag）の色
    /// </summary>
    public class ScoringTagColors
    {
        public enum ScoringTagColorEnum
        {
            none = 0,
            blue = 1,
            red = 2,
            green = 4,
            yellow = 8
        }
    }
}
