/*
 * Builds the application's storage paths. The root comes from the user config key
 * RootSaveDirectoryPath, and the per-data-unit and custom sheet folders are joined beneath it
 * using folder names read from the app config.
 */
namespace MarkKun3
{
    public class DirectoryPathGetter
    {
        /// <summary>
        /// アプリケーション起動時からのルート保存ディレクトリを取得します
        /// </summary>
        public static string GetRootSaveDirectoryPath()
        {
            return Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
        }
        /// <summary>
        /// 指定したデータユニットIDの現在の保存ディレクトリを取得します
        /// </summary>
        public static string GetCurrentSaveDirectoryPath(long dataUnitID)
        {
            string currentSaveDirectoryName = Core.ConfigControler.GetAppConfigValue("CurrentSaveDirectoryName", "");
            // The data unit ID is appended as its decimal text, so each data unit gets its own
            // subfolder under the current save folder.
            return System.IO.Path.Combine(GetRootSaveDirectoryPath(), currentSaveDirectoryName, dataUnitID.ToString());
        }
        /// <summary>
        /// 判定基準設定のフォームデータ(*.form)等を保存しているディクトリようのパスを返します
        /// </summary>
        public static string GetCustomSheetDirectoryPath()
        {
            string CustomSheetDirectoryName = Core.ConfigControler.GetAppConfigValue("CustomSheetDirectoryName", "");
            return System.IO.Path.Combine(GetRootSaveDirectoryPath(), CustomSheetDirectoryName);
        }
    }
}
