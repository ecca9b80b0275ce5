/*
 * Chooses how a mark category's value is produced from its read type, and provides the per-image
 * threshold lookup whose result callers pass into GetCategoryValue. NewCategoryValueCreator
 * returns a new creator on each call.
 */
using System;
using System.Collections.Generic;

namespace CommonReaderBL
{
    public abstract class CategoryValueCreator
    {
        public abstract string GetCategoryValue(int markCategoryID, int imageFileOrderNumber, Dictionary<Definition.Enums.MarkUnitType, Double> threshold, Definition.ScannedDataEntity scannedDataEntity, Definition.ReadSettingEntity readSettingEntity);

        public static CategoryValueCreator NewCategoryValueCreator(Definition.Enums.ReadType readType)
        {
            switch(readType)
            {
                case Definition.Enums.ReadType.markArea:
                    return new CategoryValueCreatorForMarkArea();
                case Definition.Enums.ReadType.barcode_NW7:
                case Definition.Enums.ReadType.barcode_CODE39:
                case Definition.Enums.ReadType.barcode_CODE39_checkDigit:
                // All barcode read types and qrcode share CategoryValueCreatorForBarcodeNW7, which
                // looks up a value already stored for the category instead of decoding anything.
                case Definition.Enums.ReadType.qrcode:
                    return new CategoryValueCreatorForBarcodeNW7();
                case Definition.Enums.ReadType.kana:
                    return new CategoryValueCreatorForKana();
                case Definition.Enums.ReadType.digitalMark:
                    // digitalMark is read the same way as markArea.
                    return new CategoryValueCreatorForMarkArea();
                case Definition.Enums.ReadType.scoreMark:
                    return new CategoryValueCreatorForScoreMark();
                case Definition.Enums.ReadType.folderName:
                    return new CategoryValueCreatorForFolderName();
                case Definition.Enums.ReadType.kana2:
                    return new CategoryValueCreatorForKana2();
                case Definition.Enums.ReadType.noRead:
                    return new CategoryValueCreatorForNoRead();
                case Definition.Enums.ReadType.digitalScoring:
                    return new CategoryValueCreatorForDigitalScoring();
                default:
                    // Any other read type gives null, so callers must check for null before
                    // calling GetCategoryValue.
                    return null;
            }
        }

        /// <summary>
        /// しきい値を取得する
        /// </summary>
        public Dictionary<Definition.Enums.MarkUnitType, Double> GetThreshold(int imageFileOrderNumber, Definition.ScannedDataEntity scannedDataEntity)
        {
            // Thresholds are stored per image, keyed by mark unit type.
            return scannedDataEntity.GetThreshold(imageFileOrderNumber);
        }
    }
}
