/*
 * Resolves the full path of a custom report's executable from the settings DataSet. The file name
 * is the first cell of the executableFileName table. The folder is either
 * Components\CustomReports\<report name> under the application, or reporter under the custom
 * setting directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

using Core;

using System.IO;


namespace CommonConfirmerBL.CustomReport
{
    internal class ExecutableFilePathGetter
    {
        internal static string GetExecutableFilePath(string customReportName, System.Data.DataSet settingDs, string customSettingDirectoryPath)
        {
            // 標準シートの場合はアプリケーションのComponents\CustomReports配下、
            // それ以外はカスタム設定フォルダのreporter配下から実行ファイルを探す
            if (settingDs.Tables.Contains("executableFileName"))
            {
                System.Data.DataTable dt = settingDs.Tables["executableFileName"];

                string executableFileName = dt.Rows[0][0].ToString();
                string executableFileDirectory = "";
                // The flag must parse with Boolean.Parse (True or False, any case), or a
                // FormatException is thrown. A missing table or a false value selects the reporter
                // folder. Example: report Foo with exe r.exe and the flag True gives
                // <startup>\Components\CustomReports\Foo\r.exe.
                if (settingDs.Tables.Contains("standardSheet") && Boolean.Parse(settingDs.Tables["standardSheet"].Rows[0][0].ToString()) == true)
                {
                    executableFileDirectory = Path.Combine(Path.Combine(Path.Combine(Application.StartupPath, "Components"), "CustomReports"), customReportName);
                }
                else
                {
                    executableFileDirectory = Path.Combine(customSettingDirectoryPath, "reporter");
                }

                return Path.Combine(executableFileDirectory, executableFileName);

            }
            else
            {
                // Without the executable-name table no path can be formed, so KeyNotFoundException
                // is thrown.
                throw new System.Collections.Generic.KeyNotFoundException();
            }
        }


    }
}
