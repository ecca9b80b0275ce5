/*
 * Scores pixels for #65B64E mainly on the green channel, using the same tiers as the blue-based
 * judge. JudgeBlackish counts green under 180 as dark. JudgeCheckMarkEdge is stricter than the
 * base rule, rejecting whitish, dark and dark near-grey pixels.
 */
using System;

namespace CommonReaderBL
{
  class PixelJudge_65B64E : PixelJudge
  {
    public override int GetJudgeValue(int redInt, int greenInt, int blueInt)
    {
      // #65B64E
      int judgeValue = 0;
      int colorDifferenceGreenBlue = greenInt - blueInt;
      int colorDifferenceGreenRed = greenInt - redInt;
      // The reference colour (101,182,78) has green above 170 and at least 30 over both other
      // channels, so it scores -2.
      if (greenInt > 230 || (greenInt > 170 && Math.Min(colorDifferenceGreenBlue, colorDifferenceGreenRed) > 30))
      {
        // 複雑な色は除外
        judgeValue = -2;
      }
      else if (greenInt < 80)
      {
        // 下地にある枠線を取り除く。
        judgeValue = 5;
      }
      else if (greenInt < 120
        || (Math.Max(colorDifferenceGreenBlue, colorDifferenceGreenRed) < 0 && blueInt + greenInt + redInt < 600))
      {
        // Also reached when green is below both other channels and the sum is under 600.
        judgeValue = 4;
      }
      else if (greenInt < 160 || (greenInt < 220 && colorDifferenceGreenRed < 30 && colorDifferenceGreenBlue < 30))
      {
        judgeValue = 1;
      }
      else
      {
        judgeValue = -1;
      }
      return judgeValue;
    }

    public override bool JudgeBlackish(int redInt, int greenInt, int blueInt)
    {
      if (greenInt < 180)
      {
        return true;
      }
      return false;
    }



    /// <summary>
    /// Returns true only for pixels that are not whitish, not dark (green under 120) and not a
    /// near-grey with green under 170. (155,160,158) returns false and (200,200,200) returns true.
    /// </summary>
    public override bool JudgeCheckMarkEdge(int redInt, int greenInt, int blueInt)
    {
      // 白者かどうかを取得します。
      if (JudgeWhitish(redInt, greenInt, blueInt))
      {
        return false;
      }
      // マーク認識で使用しているPixelJudgeインスタンスで得られる値にて判定していましたが、効果が限定的であったので、絵が混ざりにくいように機能追加しました。
      if (greenInt < 120
        || (greenInt < 170 && Math.Max(Math.Abs(greenInt - blueInt), Math.Abs(greenInt - redInt)) < 10))
      {
        return false;
      }

      // マーク認識で使用しているPixelJudgeインスタンスで得られる値の際に、前の条件で判定せず通られてしまう線の誤認を防ぎます。
      return true;
    }
  }

}
