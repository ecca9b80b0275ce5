/*
 * Static facade over StringConvertSettingBL for string-conversion patterns and their per-data
 * settings. Pattern files are listed, loaded and saved by directory path and name. The conversion
 * setting table is read and written either through a ScannedDataEntity or through a parent data
 * unit ID with a scanned-data connection string. CheckPatternUsed receives a scanned-data
 * connection string, not the pattern directory.
 */
using System.Data;
using Definition;

namespace CommonSettingIF
{
	using CommonSettingBL = global::CommonSettingBL.StringConvertSettingBL;
	public class StringConvertSettingIF
	{
		public static DataTable GetPatternListTable(string patternFileDirectoryPath)
		{
			return CommonSettingBL.GetPatternListTable(patternFileDirectoryPath);
		}

		public static DataTable GetPatternTable(string patternFileDirectoryPath, string patternName)
		{
			return CommonSettingBL.GetPatternTable(patternFileDirectoryPath, patternName);
		}

		public static void SavePatternTable(string patternFileDirectoryPath, string patternName, DataTable patternTable, string details = "")
		{
			CommonSettingBL.SavePatternTable(patternFileDirectoryPath, patternName, patternTable, details);
		}

		public static DataTable GetStringConvertSettingTable(ScannedDataEntity scannedDataEntity)
		{
			return CommonSettingBL.GetStringConvertSettingTable(scannedDataEntity);
		}

        /// <summary>
        /// This overload serves callers without an entity by naming the data through its parent
        /// data unit ID and connection string.
        /// </summary>
        public static DataTable GetStringConvertSettingTable(long parentDataUnitID, string scannedDataConnectionString)
        {
            return CommonSettingBL.GetStringConvertSettingTable(parentDataUnitID, scannedDataConnectionString);
        }

        public static void SaveStringConvertSettingTable(ScannedDataEntity scannedDataEntity, DataTable stringConvertSettingTable)
		{
			CommonSettingBL.SaveStringConvertSettingTable(scannedDataEntity, stringConvertSettingTable);
		}

        /// <summary>
        /// This is the save counterpart of the ID-based read overload and takes the same ID and
        /// connection string.
        /// </summary>
        public static void SaveStringConvertSettingTable(long parentDataUnitID, string scannedDataConnectionString, DataTable stringConvertSettingTable)
        {
            CommonSettingBL.SaveStringConvertSettingTable(parentDataUnitID, scannedDataConnectionString, stringConvertSettingTable);
        }

        public static bool CheckPatternUsed(string patternName, string connStringScannedData)
        {
			return CommonSettingBL.CheckPatternUsed(patternName, connStringScannedData);
        }
    }
}
