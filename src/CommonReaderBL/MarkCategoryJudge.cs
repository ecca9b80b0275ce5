/*
 * Defines the per-category reading step. A subclass's GetJudgeValue receives the image row, a mark
 * category ID, the scan, sheet and setting entities, the raw bitmap bytes with pixel offset, size
 * and resolution, and a LocationAdjuster. NewMarkCategoryJudge picks the subclass for a ReadType.
 */
using System.Data;
using Core;
using Definition;
using static Definition.Enums;

namespace CommonReaderBL
{
    public abstract class MarkCategoryJudge
    {
        /// <summary>
        /// Returns nothing, so a result has to be written into an entity, as the barcode subclasses
        /// do with AddBarcodeValue.
        /// </summary>
        public abstract void GetJudgeValue(System.Data.DataRow imageFileRow, int markCategoryID, ScannedDataEntity ScannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster, bool isDebugMode);


        public static MarkCategoryJudge NewMarkCategoryJudge(ReadType readType)
        {

            // markArea, scoreMark, kana, digitalScoring and kana2 all share
            // MarkCategoryJudgeMarkArea. Any ReadType without a case throws ArgumentException.
            switch (readType)
            {
                case ReadType.noRead:
                    return new MarkCategoryJudgeNoRead();
                case ReadType.markArea:
                    return new MarkCategoryJudgeMarkArea();
                case ReadType.scoreMark:
                    return new MarkCategoryJudgeMarkArea();
                case ReadType.kana:
                    return new MarkCategoryJudgeMarkArea();
                case ReadType.barcode_NW7:
                    return new MarkCategoryJudgeBarcodeNW7();
                case ReadType.digitalMark:
                    return new MarkCategoryJudgeDigitalMark();
                case ReadType.tesseract:
                    return new MarkCategoryJudgeTesseract();
                case ReadType.barcode_CODE39:
                    return new MarkCategoryJudgeBarcodeCODE39();
                case ReadType.qrcode:
                    return new MarkCategoryJudgeQRcode();
                case ReadType.digitalScoring:
                    return new MarkCategoryJudgeMarkArea();
                case ReadType.kana2:
                    return new MarkCategoryJudgeMarkArea();
                case ReadType.barcode_CODE39_checkDigit:
                    return new MarkCategoryJudgeBarcodeCODE39_CheckDigit();
                default:
                    throw new System.ArgumentException();
            }
        }
    }
}
