namespace AttendanceOutputUI.Properties
{
    /// <summary>
    /// 出欠出力画面のユーザー設定（出席率一覧の基準値）
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single shared instance so its members are thread-safe. Default
        /// always returns this same object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// 出席率一覧で色を付ける基準の出席率（%）
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int BaselineRateValue
        {
            get
            {
                // Unboxes the stored value, which is 50 until the user changes it.
                return ((int)(this["BaselineRateValue"]));
            }
            set
            {
                this["BaselineRateValue"] = value;
            }
        }
    }
}
