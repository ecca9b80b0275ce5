/*
 * Forwards default-value setting for scanned data to ScannedDataDefaultValueSetterBL in three
 * variants: one over the selected sheet types, one scoped to a data unit ID, and one for
 * pre-install that also works on a caller-held entity. Each takes connection strings for scanned
 * data and sheet info plus a custom sheet directory path. Each calls the matching BL method with
 * the same arguments in the same order.
 */
using Core;
using Definition;

namespace CommonSettingIF
{
	using CommonSettingBL = global::CommonSettingBL.ScannedDataDefaultValueSetterBL;
	public class ScannedDataDefaultValueSetterIF
	{
		/// <summary>
		/// Only this variant gives both database types an Access default; the data-unit variants
		/// make callers name them.
		/// </summary>
		public static void SetDefaultValue(string[] selectedSheetTypes, string connStringScannedData, string connStringSheetInfo, string customSheetInfoDirectoryPath, BaseDAO.DBType scannedDataDBType = BaseDAO.DBType.Access, BaseDAO.DBType sheetInfoSettingDBType = BaseDAO.DBType.Access)
		{
			CommonSettingBL.SetScannedDataDefaultValue(selectedSheetTypes, connStringScannedData, connStringSheetInfo, customSheetInfoDirectoryPath, scannedDataDBType, sheetInfoSettingDBType);
		}

		public static void SetDefaultValueUseDataUnit(string[] selectedSheetTypes, string connStringScannedData, long dataUnitID, string connStringSheetInfo, string customSheetInfoDirectoryPath, BaseDAO.DBType scannedDataDBType, BaseDAO.DBType sheetInfoSettingDBType, bool isFrameLess = false)
		{
			CommonSettingBL.SetScannedDataDefaultValueUseDataUnit(selectedSheetTypes, connStringScannedData, dataUnitID, connStringSheetInfo, customSheetInfoDirectoryPath, scannedDataDBType, sheetInfoSettingDBType, isFrameLess);
		}

		/// <summary>
		/// The entity is passed by ref, so the business layer can reassign the caller's variable.
		/// </summary>
		public static void SetDefaultValueUseDataUnitForPreInstall(string[] selectedSheetTypes, string connStringScannedData, long dataUnitID, string connStringSheetInfo, string customSheetInfoDirectoryPath, BaseDAO.DBType scannedDataDBType, BaseDAO.DBType sheetInfoSettingDBType, ref ScannedDataEntity scannedDataEntity, bool isFrameLess = false)
		{
			CommonSettingBL.SetScannedDataDefaultValueUseDataUnitForPreInstall(selectedSheetTypes, connStringScannedData, dataUnitID, connStringSheetInfo, customSheetInfoDirectoryPath, scannedDataDBType, sheetInfoSettingDBType, ref scannedDataEntity, isFrameLess);
		}
	}
}
