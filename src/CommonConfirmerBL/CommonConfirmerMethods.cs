/*
 * Stateless static helpers for the confirmer screens. Each one reads what it needs from the
 * objects passed in. They load read settings through a DAO, find a sheet's image rows, and build
 * an image file path and rotation angle from the scanned-data entity. They also locate report
 * template files and custom report names for the chosen sheet types.
 */
using Core;
using Definition;
using static Definition.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace CommonConfirmerBL
{
    public class CommonConfirmerMethods
    {
        /// <summary>
        /// Builds a new DAO and entity on every call, so nothing is cached between calls.
        /// </summary>
        public static ReadSettingEntity CreateReadSettingEntity(string connectionString, BaseDAO.DBType targetDbType)
        {
            var readsettingDao = new CommonXDAO.ReadSettingDAO(connectionString, targetDbType);
            return new ReadSettingEntity(readsettingDao.GetDataSet());
        }

        public static DataRow[] GetImageFiles(int sheetOrderNumber,ScannedDataEntity scannedDataEntity)
        {
            return scannedDataEntity.GetImageFileRows(sheetOrderNumber);
        }

        public static string GetSheetImageFilePath(DataRow imageFile, string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator)
        {
            var fileName = imageFile.Field<string>("fileName");
            var readErrorType = (ReadErrorType)imageFile.Field<long>("readErrorType");

            // The directory is requested as NoError and FileType.Image, so the folder does not
            // depend on the image row's own error state.
            var directoryPath = sheetSaveDirectoryPathCreator.CreateSaveImageFileDirectoryPath(imageFile, currentSaveDirectoryPath, scannedDataEntity, ReadErrorType.NoError, SheetSaveDirectoryPathCreator.FileType.Image);
            var filePath = Path.Combine(directoryPath, fileName);

            return filePath;
        }

        //変更する必要がないのでreadErrorTypeを受け取る必要ない
        public static int GetSheetImageAngle(DataRow imageFile, ScannedDataEntity scannedDataEntity)
        {
            // The page row is found through the image row's scannedDataPageID, and its stored long
            // angle is narrowed to int.
            var scannedDataPage = scannedDataEntity.GetScannedDataPage((int)imageFile.Field<long>("scannedDataPageID"));
            return (int)scannedDataPage.Field<long>("angle");
        }

        public static IEnumerable<string> GetReportTemplateFilePath(IEnumerable<string> useSheetTypes)
        {
            // Templates are looked up under <user config>/CustomSetting/template/<sheet type>, in
            // that folder's top level only, for .xlsx, .xls and .csv files.
            var templateFileDirectoryPath = Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "CustomSetting", "template");
            IEnumerable<string> templateFileExtentions = new string[] { ".xlsx", ".xls", ".csv" };
            var paths = new List<string>();

            // SelectMany is lazy, so the folders are read only when the result is enumerated.
            // Files come back grouped in the order of useSheetTypes.
            return useSheetTypes
                    .SelectMany(sType => FileControler.GetFiles(Path.Combine(templateFileDirectoryPath, sType), templateFileExtentions, System.IO.SearchOption.TopDirectoryOnly));
        }

        public static string[] GetCustomReports(SheetInfoEntity sheetInfoEntity, IEnumerable<string> useSheetTypes)
        {
            // Custom reports are resolved only for exactly one sheet type. With zero or two or
            // more types the method returns null, which callers must handle.
            if (useSheetTypes.Count() == 1)
            {
                var targetSheet = sheetInfoEntity.GetSheet(useSheetTypes.First());
                // The sheet row's ID is the target ID for Group-attribute "CustomReport" options,
                // which come back ordered by option value ID.
                var targetVendorId = targetSheet.Field<long>("ID");
                return sheetInfoEntity.GetOptionValueOrderByOptionValueID(Definition.Enums.Attribute.Group, (int)targetVendorId, "CustomReport");
            }
            else
            {
                return null;
            }
        }
    }
}
