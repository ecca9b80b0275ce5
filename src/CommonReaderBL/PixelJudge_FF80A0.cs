/*
 * Scores pixels for #FF80A0: red above 200 gives -5, all channels under 150 give 25, all under 200
 * give 15, and anything else -1. JudgeBlackish counts any red under 235 as dark.
 */
namespace CommonReaderBL
{
  class PixelJudge_FF80A0 : PixelJudge
  {
    public override int GetJudgeValue(int redInt, int greenInt, int blueInt)
    {
      // # (255,128,160) 予備比色3
      // 該当領域が一番濃くなるのでredIntは比較対象から外します。
      int judgeValue = 0;
      if (redInt > 200)
      {
        judgeValue -= 5;
      }
      else if (blueInt < 150 && greenInt < 150 && redInt < 150)
      {
        judgeValue += 25;
      }
      else if (blueInt < 200 && greenInt < 200 && redInt < 200)
      {
        judgeValue += 15;
      }
      else
      {
        // (190,180,210) has blue of 200 or more and scores -1.
        judgeValue -= 1;
      }
      return judgeValue;
    }

    public override bool JudgeBlackish(int redInt, int greenInt, int blueInt)
    {
      // # (255,128,160) 予備比色3
      // 該当領域が一番濃くなるのでredIntは比較対象から外します。
      if (redInt < 235)
      {
        return true;
      }
      return false;

    }
  }
}
