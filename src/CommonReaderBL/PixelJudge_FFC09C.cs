/*
 * Scores pixels for #FFC09C on red alone: above 220 scores -2 and otherwise 1. JudgeBlackish
 * counts red under 235 as dark, so red from 221 to 234 is dark yet scores -2.
 */
namespace CommonReaderBL
{
  class PixelJudge_FFC09C : PixelJudge
  {
    public override int GetJudgeValue(int redInt, int greenInt, int blueInt)
    {
      // #FFC09C 予備比色4
      int judgeValue = 0;
      if (redInt > 220)
      {
        judgeValue -= 2;
      }
      else
      {
        judgeValue += 1;
      }
      return judgeValue;
    }

    public override bool JudgeBlackish(int redInt, int greenInt, int blueInt)
    {
      // #FFC09C 予備比色4
      if (redInt < 235)
      {
        return true;
      }
      return false;
    }
  }
}
