/*
 * Exposes the custom report folder lookup by passing the data unit, its id and the custom settings
 * folder straight to ReportCreatorBL.ReportFolderPathGetter and returning the path it gives back.
 */
using Definition;

namespace ReportCreatorIF
{
    /// <summary>
    /// 帳票フォルダのパスを取得する機能を提供するクラスです。
    /// </summary>
    public class ReportFolderPathGetter
    {
        /// <summary>
        /// カスタマイズ帳票フォルダのパスを取得します。
        /// </summary> 
        public static string GetReportFolderPath(DataunitEntity dataunitEntity, long dataunitID, string customSettingFolderPath)
        {
            return ReportCreatorBL.ReportFolderPathGetter.GetReportFolderPath(dataunitEntity, dataunitID, customSettingFolderPath);
        }
    }
}
