/*
 * Scores pixels for #60C0FF mainly on the blue channel. Very bright or clearly blue pixels score
 * -2, dark ones 5 and mid tones 4 or 1, and everything else -1. JudgeBlackish counts blue under
 * 210 and less than 30 above red as dark.
 */
using System;

namespace CommonReaderBL
{
  class PixelJudge_60C0FF : PixelJudge
  {
    public override int GetJudgeValue(int redInt, int greenInt, int blueInt)
    {
      // # (97,192,255) 予備比色1
      int judgeValue = 0;
      int colorDifferenceBlueRed = blueInt - redInt;
      int colorDifferenceBlueGreen = blueInt - greenInt;
      // The reference colour (97,192,255) has blue above 230 and scores -2, while (60,60,60)
      // scores 5.
      if (blueInt > 230 || (blueInt > 170 && Math.Min(colorDifferenceBlueGreen, colorDifferenceBlueRed) > 30))
      {
        judgeValue = -2;
      }
      else if (blueInt < 80)
      {
        // 下地にある枠線を取り除く。
        judgeValue = 5;
      }
      else if (blueInt < 160
        || (Math.Max(colorDifferenceBlueGreen, colorDifferenceBlueRed) < 0 && blueInt + greenInt + redInt < 600))
      {
        // Also reached when green and red both exceed blue and the channel sum is under 600:
        // (200,190,180) scores 4.
        judgeValue = 4;
      }
      else if (blueInt < 200 || (blueInt < 220 && blueInt - redInt < 30 && blueInt - greenInt < 30))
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
      // # (97,192,255) 予備比色1
      if (blueInt < 210 && blueInt - redInt < 30)
      {
        return true;
      }
      return false;
    }
  }
}
