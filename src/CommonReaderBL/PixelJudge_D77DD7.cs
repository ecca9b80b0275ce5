/*
 * Scores pixels for #D77DD7 on red and blue together, with green as the reference. Both channels
 * must pass each tier, and mid tones score 2 instead of 1. JudgeBlackish needs red and blue both
 * under 180. JudgeCheckMarkEdge rejects whitish pixels, and pixels where red and blue are both
 * dark or form a dark near-grey.
 */
using System;

namespace CommonReaderBL
{
  class PixelJudge_D77DD7 : PixelJudge
  {
    public override int GetJudgeValue(int redInt, int greenInt, int blueInt)
    {
      // #D77DD7
      int judgeValue = 0;
      int colorDifferenceBlueGreen = blueInt - greenInt;
      int colorDifferenceRedGreen = redInt - greenInt;
      // The reference colour (215,125,215) has red and blue above 170 and 90 over green, so it
      // scores -2.
      if (redInt > 230 && blueInt > 230 || (redInt > 170 && blueInt > 170 && Math.Min(colorDifferenceBlueGreen, colorDifferenceRedGreen) > 30))
      {
        // 複雑な色は除外
        judgeValue = -2;
      }
      else if (redInt < 80 && blueInt < 80)
      {
        // 下地にある枠線を取り除く。
        judgeValue = 5;
      }
      else if (redInt < 120 && blueInt < 120
        || (Math.Max(colorDifferenceBlueGreen, colorDifferenceRedGreen) < 0 && blueInt + greenInt + redInt < 600))
      {
        // Also reached when green exceeds both red and blue and the sum is under 600.
        judgeValue = 4;
      }
      else if (redInt < 160 && blueInt < 160 || (redInt < 220 && blueInt < 220 && colorDifferenceBlueGreen < 30 && colorDifferenceRedGreen < 30))
      {
        judgeValue = 2;
      }
      else
      {
        judgeValue = -1;
      }
      return judgeValue;
    }

    public override bool JudgeBlackish(int redInt, int greenInt, int blueInt)
    {
      // #D77DD7
      if (redInt < 180 && blueInt < 180)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Returns true only for pixels that are not whitish, not dark in both red and blue, and not a
    /// near-grey with red and blue under 170. (200,200,200) returns true.
    /// </summary>
    public override bool JudgeCheckMarkEdge(int redInt, int greenInt, int blueInt)
    {
      // 白者かどうかを取得します。
      if (JudgeWhitish(redInt, greenInt, blueInt))
      {
        return false;
      }
      // マーク認識で使用しているPixelJudgeインスタンスで得られる値にて判定していましたが、効果が限定的であったので、絵が混ざりにくいように機能追加しました。
      if (redInt < 120 && blueInt < 120
        || (redInt < 170 && blueInt < 170 && Math.Max(Math.Abs(greenInt - blueInt), Math.Abs(greenInt - redInt)) < 10))
      {
        return false;
      }

      // マーク認識で使用しているPixelJudgeインスタンスで得られる値の際に、前の条件で判定せず通られてしまう線の誤認を防ぎます。
      return true;
    }
  }
}
