/*
 * Static pass-through layer for mark-group settings on scanned pages: every method except
 * GetScannedDataPages forwards its arguments unchanged to GroupSettingBL, aliased here as
 * CommonSettingBL, and returns its result. The answer path and the number path each pair a
 * Get...IsUsedTable method that returns a DataTable with a Set...ValueControlToEntity method that
 * accepts one. Both methods in a pair take the same page row, mark group name and entities.
 */
using System.Data;
using Definition;

namespace CommonSettingIF
{
	using CommonSettingBL = global::CommonSettingBL.GroupSettingBL;
	public class GroupSettingIF
	{
		public static DataRow[] GetScannedDataPages(string markGroupName, string sheetType, ScannedDataEntity scannedDataEntity)
		{
			// This is the only member that asks the entity itself for pages rather than going
			// through the business layer, and it passes sheetType along with the group name.
			return scannedDataEntity.GetScannedDataPagesContainMarkGroupName(markGroupName, sheetType);
		}

		public static DataTable GetAnswerColumnIsUsedTable(DataRow scannedDataPage, string markGroupName, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
		{
			return CommonSettingBL.GetAnswerColumnIsUsedTable(scannedDataPage, markGroupName, scannedDataEntity, sheetInfoEntity);
		}
		
		/// <summary>
		/// The entity is passed by ref, so the business layer may reassign the caller's variable as
		/// well as change the object it points to.
		/// </summary>
		public static void SetAnswerValueControlToEntity(ref ScannedDataEntity scannedDataEntity, DataTable dataTable, DataRow scannedDataPage, SheetInfoEntity sheetInfoEntity, string markGroupName)
		{
			CommonSettingBL.SetAnswerValueControlToEntity(ref scannedDataEntity, dataTable, scannedDataPage, sheetInfoEntity, markGroupName);
		}

		public static DataTable GetNumberColumnIsUsedTable(DataRow scannedDataPage, string markGroupName, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
		{
			return CommonSettingBL.GetNumberColumnIsUsedTable(scannedDataPage, markGroupName, scannedDataEntity, sheetInfoEntity);
		}
		
		public static bool GetIsDigitalMarkFromMarkGroupName(DataRow scannedDataPage, string markGroupName, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
		{
			return CommonSettingBL.GetIsDigitalMarkFromMarkGroupName(scannedDataPage, markGroupName, scannedDataEntity, sheetInfoEntity);
		}
		
		public static void SetNumberValueControlToEntity(ref ScannedDataEntity scannedDataEntity, DataTable dataTable, DataRow scannedDataPage, SheetInfoEntity sheetInfoEntity, string markGroupName)
		{
			CommonSettingBL.SetNumberValueControlToEntity(ref scannedDataEntity, dataTable, scannedDataPage, sheetInfoEntity, markGroupName);
		}
	}
}
