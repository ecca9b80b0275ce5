/*
 * Static facade over OutputConvertSettingBL for named output-conversion patterns under a directory
 * path: list them, load one, save one or delete one, with each call forwarded unchanged.
 */
using System.Data;

namespace CommonSettingIF
{
	using CommonSettingBL = global::CommonSettingBL.OutputConvertSettingBL;
	public class OutputConvertSettingIF
	{
		public static DataTable GetPatternListTable(string patternFileDirectoryPath)
		{
			return CommonSettingBL.GetPatternListTable(patternFileDirectoryPath);
		}

		public static DataTable GetPatternTable(string patternFileDirectoryPath, string patternName)
		{
			return CommonSettingBL.GetPatternTable(patternFileDirectoryPath, patternName);
		}

		/// <summary>
		/// details is optional and is forwarded with the pattern table to the business layer's
		/// save.
		/// </summary>
		public static void SavePatternTable(string patternFileDirectoryPath, string patternName, DataTable patternTable, string details = "")
		{
			CommonSettingBL.SavePatternTable(patternFileDirectoryPath, patternName, patternTable, details);
		}

		public static void DeletePattern(string patternFileDirectoryPath, string patternName)
		{
			CommonSettingBL.DeletePattern(patternFileDirectoryPath, patternName);
		}
	}
}
