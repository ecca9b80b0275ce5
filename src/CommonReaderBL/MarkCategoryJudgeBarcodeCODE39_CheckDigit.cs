/*
 * Works like the plain CODE39 judge, but passes BarcodeType.CODE39_CheckDigit to
 * BarCodeReader.ReadBarcode, so the barcode type is the only difference. The returned string is
 * stored through AddBarcodeValue, keyed by category ID and image order number.
 */
using System.Data;
using Core;
using Definition;

namespace CommonReaderBL
{
    public class MarkCategoryJudgeBarcodeCODE39_CheckDigit : MarkCategoryJudge
    {
        public override void GetJudgeValue(System.Data.DataRow imageFileRow, int markCategoryID, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster, bool isDebugMode)
        {
            string identifierString = BarCodeReader.ReadBarcode(imageFileRow, markCategoryID, scannedDataEntity, sheetInfoEntity, readSettingEntity, byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, Definition.Enums.BarcodeType.CODE39_CheckDigit, isDebugMode);
            // imageFileOrderNumber is read as long and cast to int for the entity key.
            scannedDataEntity.AddBarcodeValue(markCategoryID, (int)imageFileRow.Field<long>("imageFileOrderNumber"), identifierString);
        }

    }
}
