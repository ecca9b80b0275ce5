/*
 * Stores two per-user integer settings through ApplicationSettingsBase, reached through one shared
 * instance; each property reads and writes the base indexer under a key matching its own name.
 */
namespace BeldeBex.Properties
{
    /// <summary>
    /// BeldeBexのユーザー設定です。自動認識時の解答欄の読み取り順(settingAreaOrderの値)を保存します。
    /// </summary>
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized makes indexer access thread-safe, so callers on any thread can share this
        /// instance.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>横書き抽出設定(縦向きのシートページ)の読み取り順。既定は横書き(左から右)</summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("1")]
        public int AreaOrder_Portrait
        {
            // The indexer returns object, so this cast relies on the stored value being an int.
            get { return (int)this["AreaOrder_Portrait"]; }
            set { this["AreaOrder_Portrait"] = value; }
        }

        /// <summary>縦書き抽出設定(横向きのシートページ)の読み取り順。既定は縦書き(右から左)</summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("4")]
        public int AreaOrder_LandScape
        {
            get { return (int)this["AreaOrder_LandScape"]; }
            set { this["AreaOrder_LandScape"] = value; }
        }
    }
}
