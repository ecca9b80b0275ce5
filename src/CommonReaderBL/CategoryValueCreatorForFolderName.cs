/*
 * Uses the name of the folder that directly holds the image's original file as the category value.
 * For example, scan\class1\001.jpg gives "class1".
 */
using Core;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace CommonReaderBL
{
    public class CategoryValueCreatorForFolderName : CategoryValueCreator
    {
        public override string GetCategoryValue(int markCategoryID, int imageFileOrderNumber, Dictionary<Definition.Enums.MarkUnitType, double> threshold, Definition.ScannedDataEntity scannedDataEntity, Definition.ReadSettingEntity readSettingEntity)
        {
            DataRow dr = scannedDataEntity.GetImageFile(imageFileOrderNumber);
            string fileName = dr.Field<string>("originalFileName");
            // A bare file name with no folder part gives the empty string.
            return Path.GetFileName(Path.GetDirectoryName(fileName));
        }
    }
}
