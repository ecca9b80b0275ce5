/*
 * Asks the user for the report output folder through a folder browser dialog that opens at the
 * saved folder, or at the desktop when none is saved. Cancelling keeps the starting folder. Either
 * way the result is written back to the "ReportDirectoryPath" user setting and returned.
 */
using System;
using System.Windows.Forms;


namespace ReportCreatorBL
{
    public class OutputDirectorySetter
    {
        /// <summary>
        /// フォルダ参照ダイアログを表示して、出力先フォルダを取得します。
        /// </summary>
        /// <returns></returns>
        public static string SetOutputDirectory()
        {
            string directoryPath = Core.ConfigControler.GetUserConfigValue("ReportDirectoryPath",
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop));

            // フォルダー指定ダイアログを表示
            FolderBrowserDialog diag = new FolderBrowserDialog();
            diag.Description = "出力先フォルダを指定してください。";
            diag.SelectedPath = directoryPath;
            if (diag.ShowDialog() == DialogResult.OK)
            {
                directoryPath = diag.SelectedPath;
            }

            // フォルダパス更新
            Core.ConfigControler.SetUserConfigValue("ReportDirectoryPath", directoryPath);

            return directoryPath;
        }
    }
}
