/*
 * Forwards every call unchanged to UsedSheetLogBL to read, add, save and delete lists of used
 * sheet types. None of the calls takes a path or connection.
 */
using System.Collections.Generic;

namespace CommonSettingIF
{
	using CommonSettingBL = global::CommonSettingBL.UsedSheetLogBL;
	public class UsedSheetLogIF
	{
		public static IEnumerable<string> GetUsedSheetTypes()
		{
			return CommonSettingBL.GetUsedSheetTypes();
		}

		public static void AddAndSaveUsedSheetTypes(IEnumerable<string> usedSheetTypes)
		{
			CommonSettingBL.AddAndSaveUsedSheetTypes(usedSheetTypes);
		}

		public static void DeleteUsedSheetLogTable()
		{
			CommonSettingBL.DeleteUsedSheetLogTable();
		}

		/// <summary>
		/// This save pairs with GetUsedSheetTypesLastTime and is separate from
		/// AddAndSaveUsedSheetTypes and GetUsedSheetTypes.
		/// </summary>
		public static void SaveUsedSheetTypesThisTime(IEnumerable<string> usedSheetTypes)
		{
			CommonSettingBL.SaveUsedSheetTypesThisTime(usedSheetTypes);
		}

		public static IEnumerable<string> GetUsedSheetTypesLastTime()
		{
			return CommonSettingBL.GetUsedSheetTypesLastTime();
		}
	}
}
