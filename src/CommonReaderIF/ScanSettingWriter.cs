/*
 * Writes the ScanSnap scan settings by building a ScanSnapSetting and handing its label and
 * interface version to the ScanSnapConnectorBL writer, together with the caller's folder,
 * executable path, parent window class name and side count.
 */
using ScanSnapConnectorBL;

namespace CommonReaderIF
{
    /// <summary>
    /// ScanSetting.iniの読取設定を書く処理を担当する
    /// </summary>
    public class ScanSettingWriter
    {
        /// <summary>
        /// scanSnapドライバ読取設定を書く
        /// </summary>
        /// <param name="saveFolder">保存フォルダ</param>
        /// <param name="executableFilePath">実行ファイルパス</param>
        /// <param name="parentWindowClassName">親ウィンドウ名</param>
        /// <param name="sheetSideCount">表反枚数</param>
        public static void WriteScanSetting(string saveFolder, string executableFilePath, string parentWindowClassName, int sheetSideCount)
        {
            ScanSnapSetting ScanSnapSetting = null;
            ScanSnapSettingCreator.CreateScanSnapSetting(out ScanSnapSetting);
            // Full qualification is needed because this class has the same name,
            // ScanSettingWriter.
            var scanSettingWriter = new ScanSnapConnectorBL.ScanSettingWriter();
            scanSettingWriter.WriteSetting(saveFolder, ScanSnapSetting.label, executableFilePath, parentWindowClassName, sheetSideCount, ScanSnapSetting.ifVersion);
        }
    }
}
