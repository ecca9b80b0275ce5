/*
 * Locates and reads three XML config files through short-lived XControler instances.
 * application.config sits next to the executing assembly. user.config sits under
 * LocalApplicationData, then the company folder, then the product folder. alluser.config sits in
 * the folder named by the user config key RootSaveDirectoryPath, so the user config must exist and
 * hold that key before any all-user call resolves to a real location. Every getter opens the file
 * anew and returns the caller's default when the file is absent. The typed getters turn the
 * default into text, read the value and convert the result with the invariant culture. The Create
 * methods copy stock files from the Components folder beside the assembly, and they first move a
 * file aside when it fails to parse as XML.
 */
using System;
using System.Xml;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Core
{
    /// <summary>
    /// 各Configファイルの読み込み、書き出しを制御するクラスです。
    /// </summary>
    public class ConfigControler
    {
        #region Fields

        /// <summary>
        /// The three file names are used both as targets and as the names of the stock copies under
        /// Components. The backup names in the Create methods are spelled out separately.
        /// </summary>
        private const string appConfigFileName = "application.config";
        private const string userConfigFileName = "user.config";
        private const string alluserConfigFileName = "alluser.config";
        #endregion Fields

        #region Method

        /// <summary>
        /// 実行ファイルと同ディレクトリのアプリケーションコンフィグファイルのパスを取得します。
        /// </summary>
        /// <returns></returns>
        public static string GetAppConfigFilePath()
        {
            // Uses the folder of the assembly holding this code, not the current working
            // directory, so the result does not depend on where the process was started.
            var appDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(appDir, ConfigControler.appConfigFileName);
        }

        /// <summary>
        /// アプリケーションコンフィグファイルから値を取得します。
        /// </summary>
        /// <param name="targetKey">値を指定するキー値。</param>
        /// <param name="defaultValue">キー値が見つからない場合に返す値。指定しない場合は空文字を返します。</param>
        /// <returns>見つかった場合はconfigファイルから得られた値、見つからなかった場合は引数で設定した値。</returns>
        public static string GetAppConfigValue(string targetKey, string defaultValue = "")
        {
            var appConfigFilePath = GetAppConfigFilePath();
            return GetConfigValue(appConfigFilePath, targetKey, defaultValue);
        }

        /// <summary>
        /// アプリケーションコンフィグファイルから値を取得します。
        /// </summary>
        /// <param name="appConfigFilePath">指定したアプリケーションコンフィグファイルのパス。</param>
        /// <param name="targetKey">値を指定するキー値。</param>
        /// <param name="defaultValue">キー値が見つからない場合に返す値。指定しない場合は空文字を返します。</param>
        /// <returns>見つかった場合はconfigファイルから得られた値、見つからなかった場合は引数で設定した値。</returns>
        public static string GetAppConfigValue(string appConfigFilePath, string targetKey, string defaultValue = "")
        {
            return GetConfigValue(appConfigFilePath, targetKey, defaultValue);
        }

        /// <summary>
        /// A missing key returns the default through a text round trip, for example 3 becomes "3"
        /// and then 3 again. A stored value that cannot be converted to T surfaces as the exception
        /// Convert.ChangeType throws.
        /// </summary>
        public static T GetAppConfigValue<T>(string targetKey, T defaultValue) where T : IConvertible
        {
            var value = GetAppConfigValue(targetKey, defaultValue.ToString());
            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// ユーザコンフィグファイルのパスを取得します。
        /// </summary>
        /// <returns></returns>
        public static string GetUserConfigDirectoryPath()
        {
            // For example, LocalApplicationData\<company>\<product>, where both names come from
            // AssemblyInfoGetter. Nothing here creates the folder.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            path = Path.Combine(path, AssemblyInfoGetter.GetCompany());
            path = Path.Combine(path, AssemblyInfoGetter.GetProductName());
            return path;
        }

        /// <summary>
        /// 指定したプロダクト名のユーザコンフィグファイルのパスを取得します。
        /// </summary>
        /// <returns></returns>
        public static string GetUserConfigDirectoryPath(string productName)
        {
            // Keeps the company folder of this assembly but swaps in the given product name, so
            // another product's user folder under the same company can be addressed.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            path = Path.Combine(path, AssemblyInfoGetter.GetCompany());
            path = Path.Combine(path, productName);
            return path;
        }

        /// <summary>
        /// ユーザコンフィグファイルが存在するかを確認し、ユーザコンフィグファイルが存在しない場合はおおもとの
        /// ユーザコンフィグファイルを作成し、ユーザコンフィグファイルと同じフォルダ内のフォルダ"Components"
        /// 直下にあるおおもとのフォルダからユーザコンフィグファイルを作成したフォルダに移動する処理を行います。
        /// </summary>
        public static void CreateUserConfigFile()
        {
            // The folder is created first, so the File.Copy below has a destination directory.
            string userConfigDirectoryPath = GetUserConfigDirectoryPath();
            if (!Directory.Exists(userConfigDirectoryPath))
            {
                Directory.CreateDirectory(userConfigDirectoryPath);
            }
            string userConfigFilePath = Path.Combine(userConfigDirectoryPath, ConfigControler.userConfigFileName);
            // A missing file is filled from the stock copy. If the stock copy is also missing,
            // File.Copy throws and nothing is created.
            if (!File.Exists(userConfigFilePath))
            {
                var NowDirPathNum = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string rootDefaultUserConfigFilePath = Path.Combine(Path.Combine(NowDirPathNum, "Components"), ConfigControler.userConfigFileName);
                File.Copy(rootDefaultUserConfigFilePath, userConfigFilePath);
            }
            else
            {
                try
                {
                    // The empty using block only tests whether the file parses. An XmlException
                    // from opening is the sole failure handled. Other exceptions propagate.
                    using (var xc = new XControler(userConfigFilePath))
                    {
                    }
                }
                catch (XmlException)
                {
                    // The unreadable file is moved to user.config.bak in the same folder before
                    // the stock copy is made. Otherwise File.Copy would fail because the target
                    // still exists.
                    FileControler fc = new FileControler();
                    fc.MoveFile(userConfigFilePath, userConfigDirectoryPath, "user.config.bak", false);

                    //ユーザコンフィグファイルが壊れている場合、処理を終了するのではなく、新しくファイルを作って通す
                    var NowDirPathNum = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    string rootDefaultUserConfigFilePath = Path.Combine(Path.Combine(NowDirPathNum, "Components"), ConfigControler.userConfigFileName);
                    File.Copy(rootDefaultUserConfigFilePath, userConfigFilePath);
                }
            }
        }

        /// <summary>
        /// ユーザコンフィグファイルのパスを取得します。
        /// </summary>
        /// <returns></returns>
        public static string GetUserConfigFilePath()
        {
            // Resolves to user.config inside GetUserConfigDirectoryPath. The file may not exist
            // yet, and CreateUserConfigFile is what provides it.
            return Path.Combine(GetUserConfigDirectoryPath(), userConfigFileName);
        }
        
        /// <summary>
        /// プロダクト名を指定してユーザコンフィグファイルのパスを取得します。
        /// </summary>
        /// <returns></returns>
        public static string GetUserConfigFilePath(string productName)
        {
            // Same layout as GetUserConfigFilePath, but under the given product's folder.
            return Path.Combine(GetUserConfigDirectoryPath(productName), userConfigFileName);
        }

        /// <summary>
        /// ユーザコンフィグファイルから値を取得します。
        /// </summary>
        /// <param name="targetKey">値を指定するキー値。</param>
        /// <param name="defaultValue">キー値が見つからない場合に返す値。指定しない場合は空文字を返します。</param>
        /// <returns>見つかった場合はconfigファイルから得られた値、見つからなかった場合は引数で設定した値。</returns>
        public static string GetUserConfigValue(string targetKey, string defaultValue = "")
        {
            var userConfigFilePath = GetUserConfigFilePath();
            return GetConfigValue(userConfigFilePath, targetKey, defaultValue);
        }

        /// <summary>
        /// ユーザコンフィグファイルから値を取得します。
        /// </summary>
        /// <param name="userConfigFilePath">指定したユーザコンフィグファイルのパス。</param>
        /// <param name="targetKey">値を指定するキー値。</param>
        /// <param name="defaultValue">キー値が見つからない場合に返す値。指定しない場合は空文字を返します。</param>
        /// <returns>見つかった場合はconfigファイルから得られた値、見つからなかった場合は引数で設定した値。</returns>
        public static string GetUserConfigValue(string userConfigFilePath, string targetKey, string defaultValue = "")
        {
            return GetConfigValue(userConfigFilePath, targetKey, defaultValue);
        }

        public static T GetUserConfigValue<T>(string targetKey, T defaultValue) where T : IConvertible
        {
            var value = GetUserConfigValue(targetKey, defaultValue.ToString());
            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// The user file takes precedence. The application value is computed first and serves only
        /// as the fallback, so both files are opened on each call. For example, if the user file
        /// lacks the key and the application file has "A", the result is "A".
        /// </summary>
        public static string GetUserConfigOrApplicationConfigValue(string targetKey, string defaultValue = "")
        {
            return GetUserConfigValue(targetKey, GetAppConfigValue(targetKey, defaultValue));
        }
        public static T GetUserConfigOrApplicationConfigValue<T>(string targetKey, T defaultValue) where T : IConvertible
        {
            // Overload resolution picks the typed getters here. The application value is converted
            // to T even when the user file holds the key, so an unconvertible application value
            // throws regardless.
            return GetUserConfigValue(targetKey, GetAppConfigValue(targetKey, defaultValue));
        }

        /// <summary>
        /// ユーザコンフィグファイルに値を書き込みます。
        /// </summary>
        /// <param name="targetKey">値を指定するキー値。</param>
        /// <param name="newValue">新しく書き込む値。</param>
        public static void SetUserConfigValue(string targetKey, string newValue)
        {
            var userConfigFilePath = GetUserConfigFilePath();
            // Each call opens the file, sets the value and disposes the XControler. There is no
            // existence check, so a missing file is left to XControler to handle.
            using (XControler xc = new XControler(userConfigFilePath))
            {
                xc.SetStringBy(targetKey, newValue);
            }
        }

        /// <summary>
        /// ユーザコンフィグファイルに値を書き込みます。
        /// </summary>
        /// <param name="userConfigFilePath">指定したユーザコンフィグファイルのパス。</param>
        /// <param name="targetKey">値を指定するキー値。</param>
        /// <param name="newValue">新しく書き込む値。</param>
        public static void SetUserConfigValue(string userConfigFilePath, string targetKey, string newValue)
        {
            // Same as the keyed overload, but against an explicit path, which allows writing
            // another product's or a copied user config.
            using (XControler xc = new XControler(userConfigFilePath))
            {
                xc.SetStringBy(targetKey, newValue);
            }
        }

        /// <summary>
        /// 指定したconfigファイルから値を取得します。
        /// </summary>
        /// <param name="configFilePath">指定したconfigファイルのパス。</param>
        /// <param name="targetKey">値を指定するキー値。</param>
        /// <param name="defaultValue">キー値が見つからない場合に返す値。指定しない場合は空文字を返します。</param>
        /// <returns>見つかった場合はconfigファイルから得られた値、見つからなかった場合は引数で設定した値。</returns>
        public static string GetConfigValue(string configFilePath, string targetKey, string defaultValue = "")
        {
            // Only a missing file yields the default without opening anything. An unparsable file
            // lets XControler's exception propagate.
            if (File.Exists(configFilePath))
            {
                using (var xc = new XControler(configFilePath))
                {
                    // Returning inside the using still disposes the XControler before the value
                    // reaches the caller. No parsed document is cached between calls.
                    return xc.GetStringBy(targetKey, defaultValue);
                }
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// オールユーザコンフィグファイルから値を取得します。
        /// </summary>
        /// <param name="targetKey">値を指定するキー値。</param>
        /// <param name="defaultValue">キー値が見つからない場合に返す値。指定しない場合は空文字を返します。</param>
        /// <returns>見つかった場合はconfigファイルから得られた値、見つからなかった場合は引数で設定した値。</returns>
        public static string GetAlluserConfigValue(string targetKey, string defaultValue = "")
        {
            var appConfigFilePath = GetAllUserConfigFilePath();
            return GetConfigValue(appConfigFilePath, targetKey, defaultValue);
        }

        public static T GetAlluserConfigValue<T>(string targetKey, T defaultValue) where T : IConvertible
        {
            var value = GetAlluserConfigValue(targetKey, defaultValue.ToString());
            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// オールユーザーコンフィグファイルが存在すればオールユーザーコンフィグファイルから、
        /// オールユーザーコンフィグファイルが存在しなければユーザーコンフィグファイルから値を取得します。
        /// </summary>
        /// <param name="targetKey">値を指定するキー値。</param>
        /// <param name="defaultValue">キー値が見つからない場合に返す値。指定しない場合は空文字を返します。</param>
        /// <returns>見つかった場合はconfigファイルから得られた値、見つからなかった場合は引数で設定した値。</returns>
        public static string GetAlluserConfigOrUserConfigValue(string targetKey, string defaultValue = "")
        {
            var alluserConfigFilePath = GetAllUserConfigFilePath();
            // The choice depends on whether the file exists, not on whether it holds the key. An
            // existing all-user file that lacks the key returns the default and never consults the
            // user file.
            if (File.Exists(alluserConfigFilePath))
            {
                return GetConfigValue(alluserConfigFilePath, targetKey, defaultValue);
            }
            else
            {
                return GetUserConfigValue(targetKey, defaultValue);
            }
        }

        public static T GetAlluserConfigOrUserConfigValue<T>(string targetKey, T defaultValue) where T : IConvertible
        {
            var value = GetAlluserConfigOrUserConfigValue(targetKey, defaultValue.ToString());
            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// オールユーザコンフィグファイルに値を書き込みます。
        /// </summary>
        /// <param name="targetKey">値を指定するキー値。</param>
        /// <param name="newValue">新しく書き込む値。</param>
        public static void SetAlluserConfigValue(string targetKey, string newValue)
        {
            var appConfigFilePath = GetAllUserConfigFilePath();
            using (XControler xc = new XControler(appConfigFilePath))
            {
                xc.SetStringBy(targetKey, newValue);
            }
        }

        public static string GetAllUserConfigFilePath()
        {
            // If the user config lacks RootSaveDirectoryPath, the empty string makes Path.Combine
            // yield just "alluser.config". That relative path resolves against the current
            // directory.
            return Path.Combine(GetUserConfigValue("RootSaveDirectoryPath"), ConfigControler.alluserConfigFileName);
        }

        /// <summary>
        /// オールユーザコンフィグファイルが存在するかを確認し、オールユーザコンフィグファイルが存在しない場合は
        /// 実行ファイルと同じフォルダ内のフォルダ"Components"直下にあるおおもとのファイルをコピーして作成します。
        /// </summary>
        public static void CreateAlluserConfigFile()
        {
            var alluserConfigFilePath = GetAllUserConfigFilePath();
            // The destination folder is not created here. If RootSaveDirectoryPath names a folder
            // that does not exist, File.Copy throws.
            if (!File.Exists(alluserConfigFilePath))
            {
                var NowDirPathNum = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string rootDefaultUserConfigFilePath = Path.Combine(Path.Combine(NowDirPathNum, "Components"), ConfigControler.alluserConfigFileName);
                File.Copy(rootDefaultUserConfigFilePath, alluserConfigFilePath);
            }
            else
            {
                // As with the user file, the empty using block is a parse test. Only an
                // XmlException triggers the backup-and-replace path.
                try
                {
                    using (var xc = new XControler(alluserConfigFilePath))
                    {
                    }
                }
                catch (XmlException)
                {
                    FileControler fc = new FileControler();
                    // The backup goes into the RootSaveDirectoryPath folder as alluser.config.bak,
                    // beside the file being replaced, and the stock copy follows.
                    fc.MoveFile(alluserConfigFilePath, GetUserConfigValue("RootSaveDirectoryPath"), "alluser.config.bak", false);

                    //コンフィグファイルが壊れている場合、処理を終了するのではなく、新しくファイルを作って通す
                    var NowDirPathNum = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    string rootDefaultUserConfigFilePath = Path.Combine(Path.Combine(NowDirPathNum, "Components"), ConfigControler.alluserConfigFileName);
                    File.Copy(rootDefaultUserConfigFilePath, alluserConfigFilePath);
                }
            }
        }
        #endregion Method
    }
}
