/*
 * Manages the per-executable registry subkey name used for automatic scanning.
 * CreateRegistryKeyName picks a name not yet present under Defs.registryKeyParentPath in
 * HKEY_LOCAL_MACHINE. SaveRegistryKeyNameToUserConfig stores that name in a user config file
 * chosen by the executable's base name. The Get methods read the name back, and CheckWroteRegistry
 * tells whether the key it names now exists. A name only becomes useful after it has been saved,
 * and ScanningManager reads the same saved name to identify the application in its messages.
 */
using System;
using System.IO;
using Microsoft.Win32;

using Core;
using SSCore;

namespace ScanSnapConnectorBL
{
    public class SSRegistryKey
    {
        #region Regsistry
        
        /// <summary>
        /// No separator is inserted, so Defs.registryKeyParentPath must already end with one for
        /// the result to be a valid subkey path.
        /// </summary>
        public static string CreateRegistryKeyPath(string registryKeyName)
        {
            return Defs.registryKeyParentPath + registryKeyName;
        }

        /// <summary>
        /// レジストリキー名を作成する
        /// </summary>
        /// <param name="executableFilePath">Executable filepath</param>
        /// <returns></returns>
        public static string CreateRegistryKeyName(string executableFilePath)
        {
            // The base name comes from the file name alone: "C:\App\Reader.exe" gives candidates
            // "Reader_0", "Reader_1" and so on.
            string name = Path.GetFileNameWithoutExtension(executableFilePath);
            int num = 0;

            string result = name + "_" + num.ToString();
            RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Defs.registryKeyParentPath + result);

            // Each existing key moves the suffix up by one. If Reader_0 and Reader_1 exist, the
            // result is Reader_2. The key is only checked, not created here.
            while (rk != null)
            {
                ++num;
                // Suffixes 0 to 999 are tried; when all 1000 are taken, the method throws instead
                // of looping.
                if (num == 1000)
                {
                    throw new Exception("ScanSnap自動スキャン設定レジストリキーの作成に失敗しました。");
                }
                result = name + "_" + num.ToString();

                rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Defs.registryKeyParentPath + result);
            }

            return result;
        }


        /// <summary>
        /// ユーザーコンフィグにレジストリキー名を保存する
        /// </summary>
        /// <param name="executableFilePath">Executable file path</param>
        /// <param name="registryKeyName">Registry key name</param>
        public static void SaveRegistryKeyNameToUserConfig(string executableFilePath, string registryKeyName)
        {
            // The config file is selected by the executable's base name, so two executables with
            // the same file name in different folders share one entry.
            string configPath = ConfigControler.GetUserConfigFilePath(Path.GetFileNameWithoutExtension(executableFilePath));
            ConfigControler.SetUserConfigValue(configPath, Defs.userConfigKey_registryKeyName, registryKeyName);
        }

        /// <summary>
        /// ユーザーコンフィグからレジストリキー名を取得する
        /// </summary>
        /// <param name="executableFilePath">Executable file path</param>
        /// <returns>Registry key name</returns>
        public static string GetRegistryKeyNameFromUserConfig(string executableFilePath)
        {
            string configPath = ConfigControler.GetUserConfigFilePath(Path.GetFileNameWithoutExtension(executableFilePath));
            // The third argument is "", which GetRegistryKeyPathFromUserConfig treats as no saved
            // name.
            return ConfigControler.GetUserConfigValue(configPath, Defs.userConfigKey_registryKeyName, "");
        }

        /// <summary>
        /// ユーザーコンフィグからレジストリキーパスを取得する
        /// </summary>
        /// <param name="executableFilePath">Executable file path</param>
        /// <returns>Registry key path</returns>
        public static string GetRegistryKeyPathFromUserConfig(string executableFilePath)
        {
            string registryKeyName = GetRegistryKeyNameFromUserConfig(executableFilePath);
            // An empty name gives "" rather than the bare parent path, so callers never open the
            // parent key by mistake.
            if (string.IsNullOrEmpty(registryKeyName)) return "";

            return Defs.registryKeyParentPath + registryKeyName;
        }

        /// <summary>
        /// レジストリの書き込み状態をチェックする
        /// </summary>
        /// <param name="executableFilePath">Application executable file path</param>
        /// <returns></returns>
        public static bool CheckWroteRegistry(string executableFilePath)
        {
            string registryKeyPath = GetRegistryKeyPathFromUserConfig(executableFilePath);
            if(string.IsNullOrEmpty(registryKeyPath))
                return false;

            // True only when a name was saved and the key it names exists under
            // HKEY_LOCAL_MACHINE; the key is opened read-only and only checked for null.
            return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKeyPath) != null;
        }

        #endregion
    }
}
