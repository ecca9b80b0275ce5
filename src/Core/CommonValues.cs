/*
 * Works out where the program's configuration files and its READSETTING.SSDATA file live.
 * GetFilePath dispatches on a FileType. The two config kinds come straight from ConfigControler.
 * The SSDATA path is built by reading a location number from the application config and, for one
 * location, the root save directory from the user config. The config key names it reads are kept
 * here as public constants.
 */
using System;
using System.IO;

namespace Core
{
    /// <summary>
    /// 共通の値・処理
    /// </summary>
    public static class CommonValues
    {
        #region Enum

        /// <summary>
        /// ファイル種別
        /// </summary>
        public enum FileType
        {
            /// <summary>
            /// READSETTING.SSDATAファイル
            /// </summary>
            READSETTINGSSDATA,

            /// <summary>
            /// アプリケーションコンフィグ
            /// </summary>
            applicationconfig,

            /// <summary>
            /// ユーザーコンフィグ
            /// </summary>
            userconfig,
        }

        /// <summary>
        /// READSETTING.SSDATAファイルの配置種別
        /// </summary>
        public enum ReadSettingFileLocation
        { 
            /// <summary>
            /// %LOCALAPPDATA%\{Company}\{ProductName}
            /// </summary>
            /// <remarks>これを変更したらダメ</remarks>
            appdata_local_companyname_applicationdisplayname,

            /// <summary>
            /// ルート保存ディレクトリ
            /// </summary>
            rootsavedirectory,
        }
        #endregion

        #region 定数

        /// <summary>
        /// キー：READSETTING.SSDATAファイルの配置種別
        /// </summary>
        public const string ConfigKey_ReadSettingFileLocation = "ReadSettingFileLocation";

        /// <summary>
        /// キー：ルート保存ディレクトリ
        /// </summary>
        public const string ConfigKey_RootSaveDirectoryPath = "RootSaveDirectoryPath";

        /// <summary>
        /// キー：アプリケーション表示名
        /// </summary>
        public const string ConfigKey_ApplicationDisplayName = "ApplicationDisplayName";

        #endregion

        /// <summary>
        /// Any value outside the three FileType members reaches the default branch and throws
        /// ArgumentOutOfRangeException. The SSDATA branch calls back into this method only for the
        /// two config kinds, and those return without recursing again.
        /// </summary>
        public static string GetFilePath(FileType filetype)
        {
            switch (filetype)
            {
                case FileType.READSETTINGSSDATA:
                    return getReadSettingFilePath();

                case FileType.applicationconfig:
                    return ConfigControler.GetAppConfigFilePath();

                case FileType.userconfig:
                    return ConfigControler.GetUserConfigFilePath();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static string getReadSettingFilePath()
        {
            // The setting holds the integer position of a ReadSettingFileLocation member, so
            // reordering that enum changes what stored configs mean. The default "1" selects
            // rootsavedirectory, because appdata_local_companyname_applicationdisplayname is 0.
            var locationType = ConfigControler.GetAppConfigValue(GetFilePath(FileType.applicationconfig), ConfigKey_ReadSettingFileLocation, "1");

            // int.Parse throws FormatException on a non-numeric setting. A number other than 0 or
            // 1 passes the cast and ends in the default branch below.
            var location = (ReadSettingFileLocation)int.Parse(locationType);

            switch (location)
            {
                case ReadSettingFileLocation.appdata_local_companyname_applicationdisplayname:
                    // Builds %LOCALAPPDATA%\{company}\{product}\READSETTING.SSDATA from the
                    // assembly attributes. Nothing here checks that the directory or file exists.
                    var androidInstallRootFolderpath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    var companyNameDirectoryPath = Path.Combine(androidInstallRootFolderpath, AssemblyInfoGetter.GetCompany());
                    var productNameDirectoryPath = Path.Combine(companyNameDirectoryPath, AssemblyInfoGetter.GetProductName());
                    return Path.Combine(productNameDirectoryPath, "READSETTING.SSDATA");

                case ReadSettingFileLocation.rootsavedirectory:
                    // Reads the root save directory from the user config and falls back to an
                    // empty string when the key is absent.
                    var rootSaveDirectoryPath = ConfigControler.GetUserConfigValue(GetFilePath(FileType.userconfig), ConfigKey_RootSaveDirectoryPath, "");
                    //rootSaveDirectoryPathがNULL・未設定の場合は空文字を返す
                    if (string.IsNullOrEmpty(rootSaveDirectoryPath))
                    {
                        // Callers get an empty string instead of a path when no root save
                        // directory is set, so they have to test for it before using the result.
                        return "";
                    }

                    return Path.Combine(rootSaveDirectoryPath, "READSETTING.SSDATA");

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
