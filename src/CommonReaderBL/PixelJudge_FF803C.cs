/*
 * Scores pixels for #FF803C mostly on red. Red above 200 gives -4 first. After that, all channels
 * under 150 give 20, green and blue under 200 give 8, and other red under 200 gives 3.
 * JudgeBlackish counts any red under 240 as dark.
 */
namespace CommonReaderBL
{
  class PixelJudge_FF803C : PixelJudge
  {
    public override int GetJudgeValue(int redInt, int greenInt, int blueInt)
    {
      // # (255,128,60) 予備比色2
      int judgeValue = 0;
      if (redInt > 200)
      {
        judgeValue -= 4;
      }
      else if (redInt > 200 && greenInt > 190 && blueInt < 160)
      {
        judgeValue -= 3;
      }
      else if (redInt < 150 && greenInt < 150 && blueInt < 150)
      {
        // (100,100,100) scores 20; (180,210,100) misses the 8 tier on green and scores 3.
        judgeValue += 20;
      }
      else if (redInt < 220 && greenInt < 200 && blueInt < 200)
      {
        judgeValue += 8;
      }
      else if (redInt < 200)
      {
        judgeValue += 3;
      }
      return judgeValue;
    }

    public override bool JudgeBlackish(int redInt, int greenInt, int blueInt)
    {
      // # (255,128,60) 予備比色2
      if (redInt < 240)
      {
        return true;
      }
      return false;
    }
  }
}
