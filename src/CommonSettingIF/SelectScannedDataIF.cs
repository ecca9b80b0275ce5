/*
 * Static pass-throughs to SelectScannedDataBL that return sheet rows: all sheets, custom plus used
 * sheets for a SHEET_APP, or free-format sheets.
 */
using System.Data;
using Core;
using Definition;
using static Definition.Enums;

namespace CommonSettingIF
{
	using CommonSettingBL = global::CommonSettingBL.SelectScannedDataBL;
	public class SelectScannedDataIF
	{
		public static DataRow[] GetAllSheets(string connStringSheetInfo, string customSheetDirectoryPath, BaseDAO.DBType targetDB)
		{
			return CommonSettingBL.GetAllSheets(connStringSheetInfo, customSheetDirectoryPath, targetDB);
		}

		/// <summary>
		/// Takes the same inputs as GetAllSheets plus sheetApp, which is forwarded to choose the
		/// used sheets.
		/// </summary>
		public static DataRow[] GetCustomSheetsAndUseSheets(string connStringSheetInfo, string customSheetDirectoryPath, BaseDAO.DBType targetDB, SHEET_APP sheetApp)
		{
			return CommonSettingBL.GetCustomSheetsAndUseSheets(connStringSheetInfo, customSheetDirectoryPath, targetDB, sheetApp);
		}

		/// <summary>
		/// Takes no connection string or path, so the business layer supplies the free-format list
		/// on its own.
		/// </summary>
		public static DataRow[] GetFreeFormatSheets()
		{
			return CommonSettingBL.GetFreeFormatSheets();
		}
	}
}
