/*
 * Scores pixels for #ED008C with the grey-and-dark tiers of the #000000 judge, after first
 * rejecting any pixel whose channels differ by more than 50. JudgeBlackish is not supported, and
 * calling it throws.
 */
using System;

namespace CommonReaderBL
{
  public class PixelJudge_ED008C : PixelJudge
  {
    public override int GetJudgeValue(int redInt, int greenInt, int blueInt)
    {
      // #ED008C (237,　0,140)
      // アンカーマーク（字型）が下地の一部に影響され少し明るく表示されるケースがあるため、系統色も加味させます。
      int resultValue;
      int colorDifference = Math.Max(Math.Max(
        Math.Abs(redInt - greenInt), Math.Abs(redInt - blueInt)), Math.Abs(greenInt - blueInt));
      // The reference colour (237,0,140) has channels 237 apart, so it scores -3.
      if (colorDifference > 50)
      {
        resultValue = -3;
      }
      else
      {
        // (120,110,100) differs by 20 and scores 3.
        if (redInt < 220 && greenInt < 220 && blueInt < 220)
        {
          // 実際はグレー地に印刷されており黒色が使われていないので、
          // RGBの誤差は非常に大きくなると考えられるため、差は大きめに取っています。
          if (colorDifference < 20)
          {
            if (redInt >= 50 && greenInt >= 50 && blueInt >= 50)
            {
              resultValue = 5;
            }
            else
            {
              resultValue = 10;
            }
          }
          else if (colorDifference < 30)
          {
            resultValue = 3;
          }
          else
          {
            resultValue = 1;
          }
        }
        else
        {
          resultValue = -3;
        }
      }
      return resultValue;
    }

    public override bool JudgeBlackish(int redInt, int greenInt, int blueInt)
    {
      throw new NotSupportedException();
    }
  }
}
