/*
 * Chooses and defines the judge that scores one mark unit of a scanned sheet. NewMarkUnitJudge
 * maps a unit type to an oval, check, segment or free-field judge. Each judge reads the unit's
 * geometry and mark value from a DataRow, measures the image and returns a UnitValue. GetUnitValue
 * later turns a stored UnitValue into a string using a threshold per unit type, and
 * getSegmentValue is the raw image measurement behind a segment judge value.
 */
using Definition;
using System.Collections.Generic;
using System.Data;
using static Definition.Enums;
using Core;
using static CommonReaderBL.MarkCategoryJudgeDigitalMark;

namespace CommonReaderBL
{
  public abstract class MarkUnitJudge
  {


    /// <summary>
    /// Overload without a page number. In the segment judge both overloads build the same UnitValue
    /// from the unit row, the bitmap bytes (pixel data starting at offBits) and the integral image.
    /// </summary>
    public abstract UnitValue GetJudgeValue(long newUnitValueID, int imageFileOrderNumber, ScannedDataEntity ScannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster,
      bool isDebugMode, long markAreaID, long markCategoryID, DataRow unit, integralImage jpgIntegralImg = null, segmentPosition peakXYDv = null);

    /// <summary>
    /// Same inputs as the overload above plus PageNumber, which the segment judge does not read.
    /// </summary>
    public abstract UnitValue GetJudgeValue(long newUnitValueID, int imageFileOrderNumber, ScannedDataEntity ScannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster,
      bool isDebugMode, long markAreaID, long markCategoryID, DataRow unit, int PageNumber, integralImage jpgIntegralImg = null, segmentPosition peakXYDv = null);

    /// <summary>
    /// Converts an already judged UnitValue into its reading using the threshold for its unit type;
    /// the segment judge does not support this and throws.
    /// </summary>
    public abstract string GetUnitValue(UnitValue unitValueRow, Dictionary<MarkUnitType, double> threshold, ScannedDataEntity ScannedDataEntity, ReadSettingEntity readSettingEntity);

    /// <summary>
    /// Returns the raw score of one unit area; in the segment judge the position and size arguments
    /// are millimetres that are converted with the two resolutions.
    /// </summary>
    public abstract double getSegmentValue(double unitX, double unitY, double unitWidth, double unitHeight, string markValue, float horizontalResolution, float verticalResolution, int bmpWidth, int bmpHeight
                                          , integralImage jpgIntegralImg, segmentPosition peakXYDv , int Angle, uint offBits, byte[] byteArray, bool isDebugMode);

    /// <summary>
    /// Returns null for any type not listed here (a unit that is not judged), so callers must
    /// check for null before use.
    /// </summary>
    public static MarkUnitJudge NewMarkUnitJudge(MarkUnitType unitType)
    {
      switch (unitType)
      {
        case MarkUnitType.oval:
          return new MarkUnitJudge_oval();
        case MarkUnitType.check:
          return new MarkUnitJudge_check();
        case MarkUnitType.digital:
          return new MarkUnitJudge_segment();
        case MarkUnitType.freeField:
          // ★ フリーフィールドは判定 ★//
          return new MarkUnitJudge_FreeField();
      }
      return null;
    }
  }
}
