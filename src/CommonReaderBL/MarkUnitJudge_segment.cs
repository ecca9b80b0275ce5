/*
 * Scores one segment of a digital mark on a scanned sheet. GetJudgeValue reads the unit's
 * position, size and mark value from its row, looks up the sheet angle, calls getSegmentValue, and
 * copies the score with the unit's IDs into a new UnitValue. getSegmentValue picks the bar
 * direction from the digit and the angle, and takes the position from a detected peak when one is
 * given. It converts millimetres to pixel rows counted from the bottom and hands off to
 * getJudgeValue. That method sums two halves of the bar in the integral image, can slide them up
 * to 0.4 mm to find the strongest fit, and divides by the bar area.
 */
using Core;
using Definition;
using static Definition.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using static CommonReaderBL.MarkCategoryJudgeDigitalMark;

namespace CommonReaderBL
{
  /// <summary>
  /// データを見て、判定する
  /// </summary>
  class MarkUnitJudge_segment : MarkUnitJudge
  {
    /// <summary>
    /// Both overloads run the same steps; this one has no page number.
    /// </summary>
    public override UnitValue GetJudgeValue(long newUnitValueID, int imageFileOrderNumber, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster,
      bool isDebugMode, long markAreaID, long markCategoryID, DataRow unit, integralImage jpgIntegralImg = null, segmentPosition peakXYDv = null)
    {
      // The unit row must carry ID, x, y, width, height, markValue and type; ID is parsed from its
      // text, so a non-numeric ID throws.
      int id = int.Parse(unit["ID"].ToString());
      double unitX = unit.Field<double>("x");
      double unitY = unit.Field<double>("y");
      double unitWidth = unit.Field<double>("width");
      double unitHeight = unit.Field<double>("height");
      string markValue = unit.Field<string>("markValue");
      DataRow markCategory = sheetInfoEntity.getMarkCategory((int)markCategoryID);
      // Only the first mark area of the category supplies valueType, so an empty result throws
      // here.
      DataRow markArea = sheetInfoEntity.GetMarkAreas((int)markCategoryID)[0];
      // The sheet angle decides, together with markValue, whether the bar is measured as タテ棒 or
      // ヨコ棒.
      int Angle = sheetInfoEntity.getSheetAngleFromUnitID(id);
      // jpgIntegralImg must not be null for this call, because getJudgeValue reads from it in both
      // bar directions.
      double judgeValue = getSegmentValue(unitX, unitY, unitWidth, unitHeight, markValue, horizontalResolution, verticalResolution, bmpWidth, bmpHeight, jpgIntegralImg, peakXYDv, Angle, offBits, byteArray, isDebugMode);
      MarkAreaValueType valueType = (MarkAreaValueType)markArea.Field<long>("valueType");
      MarkUnitType unitType = (MarkUnitType)unit.Field<long>("type");
      // The caller supplies the new ID; nothing here checks that it is unique.
      long value = newUnitValueID;
      UnitValue unitValue = new UnitValue();
      unitValue.UnitValueID = value;
      unitValue.ImageFileOrderNumber = (long)imageFileOrderNumber;
      unitValue.MarkCategoryID = markCategoryID;
      unitValue.MarkAreaID = markAreaID;
      unitValue.MarkAreaValueType = (long)valueType;
      unitValue.MarkUnitID = (long)id;
      unitValue.UnitType = (long)unitType;
      unitValue.MarkValue = markValue;
      unitValue.JudgeValue = judgeValue;
      return unitValue;
    }

    /// <summary>
    /// Identical to the overload above; PageNumber is not used.
    /// </summary>
    public override UnitValue GetJudgeValue(long newUnitValueID, int imageFileOrderNumber, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster,
      bool isDebugMode, long markAreaID, long markCategoryID, DataRow unit, int PageNumber, integralImage jpgIntegralImg = null, segmentPosition peakXYDv = null)
    {
      int id = int.Parse(unit["ID"].ToString());
      double unitX = unit.Field<double>("x");
      double unitY = unit.Field<double>("y");
      double unitWidth = unit.Field<double>("width");
      double unitHeight = unit.Field<double>("height");
      string markValue = unit.Field<string>("markValue");
      DataRow markCategory = sheetInfoEntity.getMarkCategory((int)markCategoryID);
      DataRow markArea = sheetInfoEntity.GetMarkAreas((int)markCategoryID)[0];
      int Angle = sheetInfoEntity.getSheetAngleFromUnitID(id);
      double judgeValue = getSegmentValue(unitX, unitY, unitWidth, unitHeight, markValue, horizontalResolution, verticalResolution, bmpWidth, bmpHeight, jpgIntegralImg, peakXYDv, Angle, offBits, byteArray,isDebugMode);
      MarkAreaValueType valueType = (MarkAreaValueType)markArea.Field<long>("valueType");
      MarkUnitType unitType = (MarkUnitType)unit.Field<long>("type");
      long value = newUnitValueID;
      UnitValue unitValue = new UnitValue();
      unitValue.UnitValueID = value;
      unitValue.ImageFileOrderNumber = (long)imageFileOrderNumber;
      unitValue.MarkCategoryID = markCategoryID;
      unitValue.MarkAreaID = markAreaID;
      unitValue.MarkAreaValueType = (long)valueType;
      unitValue.MarkUnitID = (long)id;
      unitValue.UnitType = (long)unitType;
      unitValue.MarkValue = markValue;
      unitValue.JudgeValue = judgeValue;
      return unitValue;
    }

    /// <summary>
    /// Returns the rounded average integral value over the bar, or 0 when the sum or the area is
    /// not positive.
    /// </summary>
    public override double getSegmentValue(double unitX, double unitY, double unitWidth, double unitHeight, string markValue, float horizontalResolution, float verticalResolution, int bmpWidth, int bmpHeight
                                          , integralImage jpgIntegralImg, segmentPosition peakXYDv, int Angle, uint offBits, byte[] byteArray, bool isDebugMode)
    {
      bool doubtFlag = false;
      // The offset search stays on unless a peak is given whose FindPeakFlag is neither "True" nor
      // "doubt".
      bool usesSegMoveFlag = true;
      digitalMarkDirection dmDirection = getDigitalMarkDirection(markValue, Angle);


      double dvX = 0;
      double dvY = 0;
      // With a peak, its X and Y replace the unit's position. Its H replaces the unit height for a
      // ヨコ棒, and its W replaces the unit width for a タテ棒.
      if (peakXYDv != null)
      {
        if (peakXYDv.FindPeakFlag == "True")
        {
          usesSegMoveFlag = true;
        }
        else if (peakXYDv.FindPeakFlag == "doubt")
        {
          // A "doubt" peak keeps the offset search on; doubtFlag is passed to getJudgeValue as its
          // marked argument.
          doubtFlag = true;
        }
        else
        {
          usesSegMoveFlag = false;
        }
        dvX = peakXYDv.X;
        dvY = peakXYDv.Y;
        switch (dmDirection)
        {
          case digitalMarkDirection.ヨコ棒:
            unitHeight = peakXYDv.H;
            // Debug mode outlines the peak area in red on the debug image, 0.8 mm across and as
            // tall as the peak height.
            if (isDebugMode)
            {
              int segDotX = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(dvX, horizontalResolution));
              int segDotY = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(dvY, verticalResolution));
              int segDotWidth = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(0.8d, verticalResolution));
              int segDotHeight = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(unitHeight, verticalResolution));
              DebugImageCreator.debugImageCreator.DrawRectangle(Color.Red, Convert.ToInt32(segDotX), Convert.ToInt32(segDotY), Convert.ToInt32(segDotWidth), Convert.ToInt32(segDotHeight));
            }
            break;
          case digitalMarkDirection.タテ棒:
            unitWidth = peakXYDv.W;
            // Debug mode outlines the peak area in red, as wide as the peak width and 0.8 mm tall.
            if (isDebugMode)
            {
              int segDotX = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(dvX, horizontalResolution));
              int segDotY = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(dvY, verticalResolution));
              int segDotWidth = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(unitWidth, verticalResolution));
              int segDotHeight = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(0.8d, verticalResolution));
              DebugImageCreator.debugImageCreator.DrawRectangle(Color.Red, Convert.ToInt32(segDotX), Convert.ToInt32(segDotY), Convert.ToInt32(segDotWidth), Convert.ToInt32(segDotHeight));
            }
            break;
        }
      }
      else
      {
        dvX = unitX;
        dvY = unitY;
      }
      double unitX_pixel = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(dvX, horizontalResolution)) ;
      double unitY_pixel = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(dvY, verticalResolution)) ;
      // Flips the row so that it counts from the bottom: with bmpHeight 1000, row 100 becomes 899.
      // The windows in getJudgeValue then extend toward smaller row indices from this row.
      unitY_pixel = (double)bmpHeight - unitY_pixel - 1;

      return getJudgeValue(dmDirection, unitX_pixel, unitY_pixel, unitWidth, unitHeight, horizontalResolution, verticalResolution, bmpWidth, bmpHeight, jpgIntegralImg, usesSegMoveFlag, offBits, byteArray, doubtFlag);
    }

    /// <summary>
    /// Maps the digit and the sheet angle to a direction. 1, 4 and 7 are タテ棒 at 0 or 180 degrees
    /// and ヨコ棒 at 90, 270 or -90. 2, 3, 5 and 6 are the reverse. Any other value or angle keeps the
    /// default タテ棒.
    /// </summary>
    private digitalMarkDirection getDigitalMarkDirection(string markValue, int Angle)
    {
      digitalMarkDirection dmDirection = digitalMarkDirection.タテ棒;
      switch (markValue)
      {
        case "1":
        case "4":
        case "7":
          switch (Angle)
          {
            case 0:
            case 180:
              dmDirection = digitalMarkDirection.タテ棒;
              break;
            case 90:
            case 270:
            case -90:
              dmDirection = digitalMarkDirection.ヨコ棒;
              break;
          }
          break;
        case "2":
        case "3":
        case "5":
        case "6":
          switch (Angle)
          {
            case 0:
            case 180:
              dmDirection = digitalMarkDirection.ヨコ棒;
              break;
            case 90:
            case 270:
            case -90:
              dmDirection = digitalMarkDirection.タテ棒;
              break;
          }
          break;
      }
      return dmDirection;
    }

    /// <summary>
    /// Measures the bar as two half windows M and S in the integral image and balances them. It
    /// returns their sum divided by the bar area, rounded to a whole number.
    /// </summary>
    private double getJudgeValue(digitalMarkDirection dmDirection, double unitX_pixel, double unitY_pixel, double unitWidth, double unitHeight,
      float horizontalResolution, float verticalResolution, int bmpWidth, int bmpHeight, integralImage jpgIntegralImg, bool usesSegMoveFlag, uint offBits, byte[] byteArray, bool marked)
    {
      double judgeValue = 0;

      double segmentHorizontalWidth = 0;
      double segmentHorizontalHeight = 0;
      double segmentHalfLength = 0;
      double segmentHalfWidth = 0;

      int MSt_x = 0;
      int MSt_y = 0 ;
      int MSd_x = 0 ;
      int MSd_y = 0;

      int SSt_x = 0 ;
      int SSt_y = 0;
      int SSd_x = 0 ;
      int SSd_y = 0;

      int maxMgnV = 0;
      int maxMgnH = 0;

      double M_X = 0;
      double S_X = 0;
      double MS_X = 0 ;
      double bestUnitX_pixel = 0 ;
      double bestUnitY_pixel = 0 ;

      int Mdata_Pd = 0;
      switch (dmDirection)
      {
        case digitalMarkDirection.タテ棒:
          // For a タテ棒 the bar runs along x. It starts 0.5 mm in from the position, is 1 mm shorter
          // than the unit width, and is 1 mm thick.
          unitX_pixel += Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(0.5d, horizontalResolution));

          segmentHorizontalWidth = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(unitWidth - 1, horizontalResolution));
          segmentHorizontalHeight = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(1d, verticalResolution));
          segmentHalfLength = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((unitWidth - 1) * 0.5, horizontalResolution));
          segmentHalfWidth = segmentHorizontalHeight;
          // Mdata_Pd is the rounding remainder between the full length and two half lengths, so
          // the S window ends exactly at the full length; a full length of 21 px with a 10 px half
          // gives 1.
          Mdata_Pd = Convert.ToInt32(segmentHorizontalWidth - segmentHalfLength * 2);

          // Moves the start row by half the thickness, so the window, which extends thickness rows
          // toward smaller indices, is centred on the position.
          unitY_pixel += Convert.ToInt32(Math.Round(segmentHorizontalHeight * 0.5));

          MSt_x = Convert.ToInt32(unitX_pixel);
          MSt_y = Convert.ToInt32(unitY_pixel);
          MSd_x = Convert.ToInt32(unitX_pixel + segmentHalfLength - 1);
          MSd_y = Convert.ToInt32(unitY_pixel - (segmentHalfWidth - 1));
          // M covers the first half of the length and S covers the rest, both at full thickness.
          M_X = jpgIntegralImg.getIntegralValue2(MSt_x, MSt_y, MSd_x, MSd_y);

          SSt_x = Convert.ToInt32(unitX_pixel + segmentHalfLength);
          SSt_y = Convert.ToInt32(unitY_pixel);
          SSd_x = Convert.ToInt32(unitX_pixel + segmentHalfLength + (segmentHalfLength - 1) + Mdata_Pd);
          SSd_y = Convert.ToInt32(unitY_pixel - (segmentHalfWidth - 1));
          S_X = jpgIntegralImg.getIntegralValue2(SSt_x, SSt_y, SSd_x, SSd_y);

          // If one half is more than 15 times the other, the stronger half is halved, so a window
          // dark at only one end counts less: M 10 and S 200 give S 100 and a sum of 110.
          if (M_X * 15 < S_X)
          {
            S_X *= 0.5d;
          }
          else if (S_X * 15 < M_X)
          {
            M_X *= 0.5d;
          }

          MS_X = M_X + S_X;

          bestUnitX_pixel = unitX_pixel;
          bestUnitY_pixel = unitY_pixel;
          // Shifts both windows by each row offset up to 0.4 mm either way, skipping 0, which was
          // measured above. It keeps the largest balanced sum, and ties keep the earlier offset.
          // These searches call getIntegralValue, not getIntegralValue2.
          if (usesSegMoveFlag == true)
          {

            maxMgnV = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(0.4d, verticalResolution));
            for (int MgnV = -maxMgnV; MgnV <= maxMgnV; MgnV++)
            {
              if (MgnV != 0)
              {
                MSt_y = Convert.ToInt32(unitY_pixel + MgnV);
                MSd_y = Convert.ToInt32(unitY_pixel - (segmentHalfWidth - 1) + MgnV);
                SSt_y = Convert.ToInt32(unitY_pixel + MgnV);
                SSd_y = Convert.ToInt32(unitY_pixel - (segmentHalfWidth - 1) + MgnV);

                M_X = jpgIntegralImg.getIntegralValue(MSt_x, MSt_y, MSd_x, MSd_y);
                S_X = jpgIntegralImg.getIntegralValue(SSt_x, SSt_y, SSd_x, SSd_y);
                if (M_X * 15 < S_X)
                {
                  S_X *= 0.5d;
                }
                else if (S_X * 15 < M_X)
                {
                  M_X *= 0.5d;
                }

                double MS_X1 = M_X + S_X;
                if (MS_X < MS_X1)
                {
                  MS_X = MS_X1;
                  bestUnitY_pixel = unitY_pixel + MgnV;
                }
              }
            }
          }
          unitX_pixel = bestUnitX_pixel;
          unitY_pixel = bestUnitY_pixel;
          break;

        case digitalMarkDirection.ヨコ棒:
          // For a ヨコ棒 the bar runs along rows. The start moves 0.5 mm plus one pixel toward
          // smaller row indices. The window is 0.8 mm wide, and its height is the unit height
          // minus 0.8 mm, less one pixel.
          unitY_pixel -= Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(0.5d, verticalResolution) + 1);

          segmentHorizontalWidth = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(0.8d, horizontalResolution));
          segmentHorizontalHeight = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(unitHeight - 0.8d, verticalResolution) - 1);
          segmentHalfLength = segmentHorizontalWidth;
          // Here halfWidth splits the bar's length into two halves and halfLength is the whole 0.8
          // mm width. M takes the first half of the rows, and S starts on the row right after M
          // ends.
          segmentHalfWidth = segmentHorizontalHeight * 0.5;
          Mdata_Pd = Convert.ToInt32(segmentHorizontalHeight - segmentHalfWidth * 2);

          // Centres the 0.8 mm window on the x position.
          unitX_pixel -= Convert.ToInt32(Math.Round(segmentHorizontalWidth * 0.5));

          MSt_x = Convert.ToInt32(unitX_pixel);
          MSt_y = Convert.ToInt32(unitY_pixel);
          MSd_x = Convert.ToInt32(unitX_pixel + (segmentHalfLength - 1));
          MSd_y = Convert.ToInt32(unitY_pixel - (segmentHalfWidth - 1));
          M_X = jpgIntegralImg.getIntegralValue2(MSt_x, MSt_y, MSd_x, MSd_y);

          SSt_x = Convert.ToInt32(unitX_pixel);
          SSt_y = Convert.ToInt32(unitY_pixel - (segmentHalfWidth - 1) - 1);
          SSd_x = Convert.ToInt32(unitX_pixel + (segmentHalfLength - 1));
          SSd_y = Convert.ToInt32(unitY_pixel - (segmentHalfWidth - 1) - 1 - ((segmentHalfWidth - 1) + Mdata_Pd));
          S_X = jpgIntegralImg.getIntegralValue2(SSt_x, SSt_y, SSd_x, SSd_y);

          if (M_X * 15 < S_X)
          {
            S_X *= 0.5d;
          }
          else if (S_X * 15 < M_X)
          {
            M_X *= 0.5d;
          }

          MS_X = M_X + S_X;

          bestUnitX_pixel = unitX_pixel;
          bestUnitY_pixel = unitY_pixel;
          if (usesSegMoveFlag == true)
          {

            // Same search as the タテ棒 case, but it shifts columns by up to 0.4 mm at the horizontal
            // resolution.
            maxMgnH = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel(0.4d, horizontalResolution));
            for (int MgnH = -maxMgnH; MgnH <= maxMgnH; MgnH++)
            {
              if (MgnH != 0)
              {
                MSt_x = Convert.ToInt32(unitX_pixel + MgnH);
                MSd_x = Convert.ToInt32(unitX_pixel + (segmentHalfLength - 1) + MgnH);
                SSt_x = Convert.ToInt32(unitX_pixel + MgnH);
                SSd_x = Convert.ToInt32(unitX_pixel + (segmentHalfLength - 1) + MgnH);

                M_X = jpgIntegralImg.getIntegralValue(MSt_x, MSt_y, MSd_x, MSd_y);
                S_X = jpgIntegralImg.getIntegralValue(SSt_x, SSt_y, SSd_x, SSd_y);
                if (M_X * 15 < S_X)
                {
                  S_X *= 0.5d;
                }
                else if (S_X * 15 < M_X)
                {
                  M_X *= 0.5d;
                }

                double MS_X1 = M_X + S_X;
                if (MS_X < MS_X1)
                {
                  MS_X = MS_X1;
                  bestUnitX_pixel = unitX_pixel + MgnH;
                }
              }
            }
          }
          unitX_pixel = bestUnitX_pixel;
          unitY_pixel = bestUnitY_pixel;
          break;
      }

      judgeValue = 0;
      // The area uses one pixel less than each dimension: a 20 by 12 pixel window gives 19 × 11 =
      // 209, so a sum of 4180 scores 20. A zero or negative sum or area returns 0.
      double Area = (segmentHorizontalWidth - 1) * (segmentHorizontalHeight - 1);
      if (MS_X > 0 && Area > 0)
      {
        judgeValue = Math.Round(MS_X / Area, 0);
      }
      return judgeValue;
    }

    #region パターンマッチング

    /// <summary>
    /// Paints one pixel of a buffer with 4 bytes per pixel, rows iw pixels wide, starting at
    /// offBits. Bytes 0 to 2 get blue, green and red in BMP order, and the fourth byte is left as
    /// it is. An unknown colour name writes nothing.
    /// </summary>
    public void ChangePixelColor(int pixX, int pixY, string color, uint offBits, byte[] byteArray, int iw)
    {
      // Pixels whose byte offset is 0 or past the end of the array are skipped.
      if (offBits + 4 * (iw * pixY + pixX) > 0 && offBits + 4 * (iw * pixY + pixX) < byteArray.Length)
        switch (color)
        {
          case "blue":
            byteArray[offBits + 4 * (iw * pixY + pixX) + 0] = (byte)255;
            byteArray[offBits + 4 * (iw * pixY + pixX) + 1] = (byte)191;
            byteArray[offBits + 4 * (iw * pixY + pixX) + 2] = (byte)191;
            break;
          case "red":
            byteArray[offBits + 4 * (iw * pixY + pixX) + 0] = (byte)51;
            byteArray[offBits + 4 * (iw * pixY + pixX) + 1] = (byte)0;
            byteArray[offBits + 4 * (iw * pixY + pixX) + 2] = (byte)255;
            break;
          case "yellow":
            byteArray[offBits + 4 * (iw * pixY + pixX) + 0] = (byte)127;
            byteArray[offBits + 4 * (iw * pixY + pixX) + 1] = (byte)223;
            byteArray[offBits + 4 * (iw * pixY + pixX) + 2] = (byte)223;
            break;
          case "green":
            byteArray[offBits + 4 * (iw * pixY + pixX) + 0] = (byte)127;
            byteArray[offBits + 4 * (iw * pixY + pixX) + 1] = (byte)159;
            byteArray[offBits + 4 * (iw * pixY + pixX) + 2] = (byte)127;
            break;
        }
    }
    #endregion

    /// <summary>
    /// Segment units are not converted to strings here; any call throws NotSupportedException.
    /// </summary>
    public override string GetUnitValue(UnitValue unitValue, Dictionary<MarkUnitType, double> threshold, ScannedDataEntity ScannedDataEntity, ReadSettingEntity readSettingEntity)
    {
      throw new NotSupportedException();
    }
  }
}
