/*
 * Picks the folder to search for report templates: the report subfolder of the custom setting
 * folder, or a subfolder of it named after the data unit's sheetType option, used only when that
 * option is non-empty and the subfolder exists.
 */
using Definition;
using System.IO;

namespace ReportCreatorBL
{
    /// <summary>
    /// カスタマイズ帳票(r??種別名_*.zip)を置くフォルダのパスを決めます。
    /// カスタム設定フォルダの report フォルダで、データユニットのシートタイプと同じ名前のフォルダが
    /// その下にあれば、そのシートタイプ用の帳票としてそちらを使います。
    /// </summary>
    public class ReportFolderPathGetter
    {
        private const string reportFolderName = "report";

        public static string GetReportFolderPath(DataunitEntity dataunitEntity, long dataunitID, string customSettingFolderPath)
        {
            string reportFolderPath = Path.Combine(customSettingFolderPath, reportFolderName);
            string sheetType = dataunitEntity.GetOptionValue(dataunitID, "sheetType");
            if (!string.IsNullOrEmpty(sheetType))
            {
                string sheetTypeFolderPath = Path.Combine(reportFolderPath, sheetType);
                // A sheet type with no folder of its own falls back to the shared report folder
                // instead of failing.
                if (Directory.Exists(sheetTypeFolderPath))
                {
                    return sheetTypeFolderPath;
                }
            }
            return reportFolderPath;
        }
    }
}
