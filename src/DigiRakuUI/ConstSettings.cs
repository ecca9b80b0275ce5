namespace DigiRakuUI
{
    /// <summary>
    /// Names of the config keys and folders the sort window reads (the same names the other parts
    /// write as literals: "RootSaveDirectoryPath", "ApplicationDisplayName", "Image", "Log").
    /// </summary>
    public static class ConstSettings
    {
        /// <summary>設定ファイルのキー名</summary>
        public static class ConstSettingsKey
        {
            /// <summary>データの保存先フォルダ（ユーザー設定）</summary>
            public const string RootSaveDirectoryPath = "RootSaveDirectoryPath";
            /// <summary>アプリケーションの表示名（アプリ設定）</summary>
            public const string ApplicationDisplayName = "ApplicationDisplayName";
        }

        /// <summary>保存先の下のフォルダ名</summary>
        public static class ConstFolderName
        {
            /// <summary>テストごとのシート画像フォルダ</summary>
            public const string Image = "Image";
            /// <summary>例外ログのフォルダ</summary>
            public const string Log = "Log";
        }
    }
}
