using System;
using System.Collections.Generic;

namespace CommonReaderBL
{
    /// <summary>
    /// Base class for turning one mark category on a sheet into its string value; the concrete
    /// class is chosen by read type.
    /// </summary>
    public abstract class CategoryValueCreator
    {
        public abstract string GetCategoryValue(int markCategoryID, int imageFileOrderNumber, Dictionary<Definition.Enums.MarkUnitType, Double> threshold, Definition.ScannedDataEntity scannedDataEntity, Definition.ReadSettingEntity readSettingEntity);

        public static CategoryValueCreator NewCategoryValueCreator(Definition.Enums.ReadType readType)
        {
            // Every barcode type, QR included, maps to the same class, which only looks up a value
            // already stored for the image.
            switch(readType)
            {
                case Definition.Enums.ReadType.回答:
                    return new CategoryValueCreatorForMarkArea();
                case Definition.Enums.ReadType.BarcodeNW7:
                case Definition.Enums.ReadType.BarcodeNW7_2:
                case Definition.Enums.ReadType.Barcode_CODE39:
                case Definition.Enums.ReadType.Barcode_CODE39チェックデジットあり:
                case Definition.Enums.ReadType.QRコード:
                    return new CategoryValueCreatorForBarcodeNW7();
                case Definition.Enums.ReadType.カタカナ:
                    return new CategoryValueCreatorForKana();
                case Definition.Enums.ReadType.ハメ:
                    return new CategoryValueCreatorForMarkArea();
                case Definition.Enums.ReadType.記述式:
                    return new CategoryValueCreatorForScoreMark();
                case Definition.Enums.ReadType.フォルダ名:
                    return new CategoryValueCreatorForFolderName();
                case Definition.Enums.ReadType.カタカナ_２:
                    return new CategoryValueCreatorForKana2();
                case Definition.Enums.ReadType.空白:
                    return new CategoryValueCreatorForNoRead();
                case Definition.Enums.ReadType.デジタル記述式:
                    return new CategoryValueCreatorForDigitalScoring();
                // Unlisted read types return null, so callers must check for null before use.
                default:
                    return null;
            }
        }

        /// <summary>
        /// しきい値を取得する
        /// </summary>
        public Dictionary<Definition.Enums.MarkUnitType, Double> GetThreshold(int imageFileOrderNumber, Definition.ScannedDataEntity scannedDataEntity)
        {
            return scannedDataEntity.GetThreshold(imageFileOrderNumber);
        }
    }
}
