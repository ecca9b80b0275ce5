/*
 * Scores pixels for #000000. Only pixels with every channel under 220 score positive, and greyer,
 * darker pixels score higher, up to 10. JudgeBlackish is not supported, so it and the inherited
 * JudgeCheckMarkEdge both throw.
 */
using System;

namespace CommonReaderBL
{
  class PixelJudge_000000 : PixelJudge
  {
    public override int GetJudgeValue(int redInt, int greenInt, int blueInt)
    {
      int resultValue;
      if (redInt < 220 && greenInt < 220 && blueInt < 220)
      {
        // 実際はグレー地に印刷されており黒色が使われていないので、
        // RGBの誤差は非常に大きくなると考えられるため、差は大きめに取っています。
        int colorDifference = Math.Max(Math.Max(
          Math.Abs(redInt - greenInt), Math.Abs(redInt - blueInt)), Math.Abs(greenInt - blueInt));
        // (40,45,50) differs by 10 and has a channel under 50, so it scores 10; (100,110,105)
        // scores 5.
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
        // Any channel of 220 or more marks a light pixel, which scores -3.
        resultValue = -3;
      }
      return resultValue;
    }

    public override bool JudgeBlackish(int redInt, int greenInt, int blueInt)
    {
      throw new NotSupportedException();
    }
  }
}
