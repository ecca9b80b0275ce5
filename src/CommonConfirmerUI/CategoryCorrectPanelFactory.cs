/*
 * Picks the correction panel class for a mark category from the readType column of its row and
 * passes the caller's data through to that panel's constructor.
 */
using Definition;
using static Definition.Enums;
using Definition.License;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Data;

namespace CommonConfirmerUI
{
    /// <summary>
    /// カテゴリ修正パネルファクトリ
    /// </summary>
    /// <remarks></remarks>
    public class CategoryCorrectPanelFactory
    {
        public static CategoryCorrectPanel NewCategoryCorrectPanel(System.Data.DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, System.Data.DataRow[] parts, System.Data.DataRow markCategory, string[] markValues, int angle, string cellValue, Definition.ScannedDataEntity scannedDataEntity, Definition.SheetInfoEntity sheetInfoEntity, string displayCellValue, String hiddenExamineeDataStr, Definition.License.License adminLicense, string[] addAttendanceMarkValues = null)
        {
            // readType is stored as a long and cast to the enum.
            ReadType eReadType = (ReadType)markCategory.Field<Int64>("readType");

            switch (eReadType)
            {
                // markArea and any read type not listed fall through to here. The presence of
                // attendance mark values chooses between the attendance panel and the plain panel.
                case ReadType.markArea:
                default:

                    if (addAttendanceMarkValues == null)
                    {
                        return new CategoryCorrectPanel(imageFile, filePath, filePathsAndAngleForWhole, parts, markCategory, markValues, angle, cellValue, scannedDataEntity, sheetInfoEntity, displayCellValue,null, hiddenExamineeDataStr, adminLicense);
                    }
                    else
                    {
                        return new CategoryCorrectPanelAttendance(imageFile, filePath, filePathsAndAngleForWhole, parts, markCategory, markValues, angle, cellValue, scannedDataEntity, sheetInfoEntity, displayCellValue, addAttendanceMarkValues);
                    }

                case ReadType.digitalMark:
                    // The digital-mark panel receives no hidden examinee data, license or
                    // attendance values.
                    return new CategoryCorrectPanelDigitalMark(imageFile, filePath, filePathsAndAngleForWhole, parts, markCategory, markValues, angle, cellValue, scannedDataEntity, sheetInfoEntity, displayCellValue);

            }
        }
    }
}
