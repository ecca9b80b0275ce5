/*
 * Creates or deletes a subkey under HKEY_LOCAL_MACHINE, driven by four positional command-line
 * arguments. With "true" it writes the starter path as the key's default value, the setting file
 * path as "Config" and the starter's directory as "Path". Otherwise it deletes the subkey. Both
 * branches exit with code 0.
 */
using System;
using Microsoft.Win32;
using System.IO;

namespace SSRegistryWriter
{
    class Program
    {
        // SSRWriter.exe <true/false> "<ScanStarter.exe>" "<ScanSnapAutoSaveLocationSetting.xml>" "<registry key path>"
        [STAThread]
        static void Main(string[] args)
        {
            // Boolean.Parse accepts "true" or "false" in any letter case and throws
            // FormatException on anything else; fewer than four arguments throws
            // IndexOutOfRangeException.
            bool isSetting                   = Boolean.Parse(args[0]);
            String myExecutablePath          = args[1];
            String settingFilePath           = args[2];
            String registryKeyPath           = args[3];

            // true: write, false: unwrite
            if (isSetting == true)
            {
                writeRegistry(myExecutablePath, settingFilePath, registryKeyPath);
                Environment.Exit(0);
                return;
            }

            // Delete registry.
            Registry.LocalMachine.DeleteSubKey(registryKeyPath, false);
            Environment.Exit(0);
            return;
        }

        private static void writeRegistry(String scanStarterFilePath, String settingFilePath, String registryKeyPath)
        {
            using (RegistryKey aRegistryKey = Registry.LocalMachine.CreateSubKey(registryKeyPath))
            {
                aRegistryKey.SetValue("", scanStarterFilePath);
                aRegistryKey.SetValue("Config", settingFilePath);
                // For example, "C:\Apps\ScanStarter.exe" stores "C:\Apps".
                aRegistryKey.SetValue("Path", Path.GetDirectoryName(scanStarterFilePath));
                aRegistryKey.Close();
                aRegistryKey.Flush();
            }
        }
    }
}
