/*
 * Reads a CODE39 barcode for one mark category and records it. BarCodeReader.ReadBarcode receives
 * every argument unchanged plus BarcodeType.CODE39, and the resulting string is stored on the
 * entity under the category ID and the row's image order number.
 */
using System.Data;
using Core;
using Definition;

namespace CommonReaderBL
{
    public class MarkCategoryJudgeBarcodeCODE39 : MarkCategoryJudge
    {
        public override void GetJudgeValue(System.Data.DataRow imageFileRow, int markCategoryID, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster, bool isDebugMode)
        {
            string identifierString = BarCodeReader.ReadBarcode(imageFileRow, markCategoryID, scannedDataEntity, sheetInfoEntity, readSettingEntity, byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, Definition.Enums.BarcodeType.CODE39, isDebugMode);
            // The order number is stored in the row as long and narrowed to int for the key.
            scannedDataEntity.AddBarcodeValue(markCategoryID, (int)imageFileRow.Field<long>("imageFileOrderNumber"), identifierString);


        }

    }
}
