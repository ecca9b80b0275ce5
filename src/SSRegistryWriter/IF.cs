/*
 * Starts SSRWriter.exe with four quoted arguments (the literal "true", this program's entry
 * assembly path, the auto-scan setting file path and the registry key path) and waits for it to
 * finish. It then saves the registry key name to the user config. It returns false if the process
 * cannot be started, and otherwise returns whether the exit code was zero.
 */
using System.Diagnostics;
using System.Reflection;
using ScanSnapConnectorBL;
using SSCore;

namespace SSRegistryWriter
{
    public class IF
    {
        public static bool RunProcess()
        {
            string myExecutableFilePath = Assembly.GetEntryAssembly().Location;
            string registryKeyName = SSRegistryKey.CreateRegistryKeyName(myExecutableFilePath);

            // SSRWriter.exeに渡すパラメータを作成
            string parameter = "";
            // The first argument "true" makes SSRWriter write the key instead of deleting it;
            // quoting each argument keeps paths with spaces as single arguments.
            parameter += " \"true\"";
            parameter += " \"" + myExecutableFilePath + "\"";
            parameter += " \"" + Defs.GetAutoScanSettingFilePath(myExecutableFilePath) + "\"";
            parameter += " \"" + SSRegistryKey.CreateRegistryKeyPath(registryKeyName) + "\"";

            // SSRWriter.exeを引数付きで呼び出す
            int exitCode = 0;
            try
            {
                using (Process p = Process.Start("SSRWriter.exe", parameter))
                {
                    p.WaitForExit();
                    exitCode = p.ExitCode;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // The key name is not saved when the process cannot be started.
                return false;
            }

            // SSRWriterで作成したレジストリキー名の保存
            SSRegistryKey.SaveRegistryKeyNameToUserConfig(myExecutableFilePath, registryKeyName);
            // The key name has already been saved even when the exit code is nonzero.
            return (exitCode == 0);
        }
    }
}
