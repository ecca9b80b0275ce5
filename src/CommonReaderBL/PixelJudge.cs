/*
 * Scores scanned pixels against one print colour of a sheet. NewPixelJudge maps a colour code to
 * its judge. GetJudgeValue rates a pixel's RGB as a signed score, JudgeBlackish tells whether a
 * pixel is dark for that colour, and JudgeCheckMarkEdge by default is the inverse of
 * JudgeBlackish.
 */
using System;

namespace CommonReaderBL
{
  public abstract class PixelJudge
  {
    public abstract int GetJudgeValue(int redInt, int greenInt, int blueInt);
    public abstract bool JudgeBlackish(int redInt, int greenInt, int blueInt);
    public bool JudgeWhitish(int redInt, int greenInt, int blueInt)
    {
      // The same whitish test applies to every colour; (220,220,220) already counts as whitish.
      return (redInt >= 220 && greenInt >= 220 && blueInt >= 220);
    }
    public virtual bool JudgeCheckMarkEdge(int redInt, int greenInt, int blueInt)
    {
      return !this.JudgeBlackish(redInt, greenInt, blueInt);
    }

    /// <summary>
    /// Matching is exact text, so an unlisted code or a lower-case spelling throws
    /// ArgumentException.
    /// </summary>
    public static PixelJudge NewPixelJudge(string color)
    {
      switch (color)
      {
        case "#65B64E":
          return new PixelJudge_65B64E();
        case "#60C0FF":
          return new PixelJudge_60C0FF();
        case "#FF803C":
          return new PixelJudge_FF803C();
        case "#FF80A0":
          return new PixelJudge_FF80A0();
        case "#FFC09C":
          return new PixelJudge_FFC09C();
        case "#000000":
          return new PixelJudge_000000();
        case "#ED008C":
          return new PixelJudge_ED008C();
        case "#D77DD7":
          return new PixelJudge_D77DD7();
        default:
          throw new ArgumentException();
      }
    }
  }
}
