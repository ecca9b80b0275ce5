using System.Data;
using Core;
using Definition;
using static Definition.Enums;

namespace CommonReaderBL
{
    public abstract class MarkCategoryJudge
    {
        /// <summary>
        /// Implementations read one mark category from the BMP bytes of an image row and store the
        /// result in the scan data.
        /// </summary>
        public abstract void GetJudgeValue(System.Data.DataRow imageFileRow, int markCategoryID, ScannedDataEntity ScannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster, bool isDebugMode);


        /// <summary>
        /// Several read types share the mark-area judge. Any unlisted read type throws
        /// ArgumentException.
        /// </summary>
        public static MarkCategoryJudge NewMarkCategoryJudge(ReadType readType)
        {

            switch (readType)
            {
                case ReadType.NoRead:
                    return new MarkCategoryJudgeNoRead();
                case ReadType.Normal:
                    return new MarkCategoryJudgeMarkArea();
                case ReadType.Basyu:
                    return new MarkCategoryJudgeMarkArea();
                case ReadType.Kana:
                    return new MarkCategoryJudgeMarkArea();
                case ReadType.Barcode:
                    return new MarkCategoryJudgeBarcodeNW7();
                case ReadType.DigitalMark:
                    return new MarkCategoryJudgeDigitalMark();
                case ReadType.DigitalMark2:
                    return new MarkCategoryJudgeTesseract();
                case ReadType.BarcodeCODE39:
                    return new MarkCategoryJudgeBarcodeCODE39();
                case ReadType.QrCode:
                    return new MarkCategoryJudgeQRcode();
                case ReadType.FreeField:
                    return new MarkCategoryJudgeMarkArea();
                case ReadType.Kana2:
                    return new MarkCategoryJudgeMarkArea();
                case ReadType.BarcodeCODE39_CheckDigit:
                    return new MarkCategoryJudgeBarcodeCODE39_CheckDigit();
                // BarcodeNW7_CheckDigit is routed to the mark-area judge, not to a barcode judge.
                case ReadType.BarcodeNW7_CheckDigit:
                    return new MarkCategoryJudgeMarkArea();
                default:
                    throw new System.ArgumentException();
            }
        }
    }
}
