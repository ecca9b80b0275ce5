/*
 * Returns the barcode text already stored in the scanned data for a category on a given image,
 * without reading the image again.
 */
using Definition;
using System.Collections.Generic;
using System.Data;

namespace CommonReaderBL
{
    public class CategoryValueCreatorForBarcodeNW7 : CategoryValueCreator
    {
        public override string GetCategoryValue(int markCategoryID, int imageFileOrderNumber, Dictionary<Definition.Enums.MarkUnitType, double> threshold, Definition.ScannedDataEntity scannedDataEntity, Definition.ReadSettingEntity readSettingEntity)
        {
            DataRow drBarcode = scannedDataEntity.GetBarcodeValue(markCategoryID,imageFileOrderNumber);
            // When no row is stored, the result is the empty string.
            return (drBarcode!=null)?drBarcode.Field<string>("readValue"):"";
        }
    }
}
