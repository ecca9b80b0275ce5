/*
 * Copies the automatic-scan settings file from the path returned by
 * Defs.GetAutoScanSettingFilePath_Original to the per-application path derived from the entry
 * assembly's location. It can also delete that copy again.
 */
using System.IO;
using System.Reflection;
using SSCore;

namespace ScanSnapConnectorBL
{
    public class ScanSettingFile
    {
        /// <summary>
        /// 自動スキャン用の設定をコピーする
        /// </summary>
        public static void SetAutoScanSettingFile()
        {
            string newplace = Defs.GetAutoScanSettingFilePath(Assembly.GetEntryAssembly().Location);
            // An existing copy is kept as it is, so later changes to the source file are not
            // copied over it.
            if(!File.Exists(newplace))
            {
                File.Copy(Defs.GetAutoScanSettingFilePath_Original(), newplace);
            }
        }

        /// <summary>
        /// 自動スキャン用の設定を削除する
        /// </summary>
        public static void DeleteAutoScanSettingFile()
        {
            string deleteTarget = Defs.GetAutoScanSettingFilePath(Assembly.GetEntryAssembly().Location);
            if (File.Exists(deleteTarget))
            {
                File.Delete(deleteTarget);
            }
        }
    }
}
