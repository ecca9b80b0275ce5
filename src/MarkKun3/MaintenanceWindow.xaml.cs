/*
 * Lets the user save a diagnostics zip. The save button asks for a target path, then
 * CreateDiagnosticsZip gathers log files, files at the top of the data folder, local app files,
 * and the free-format, pattern and Nordero files into a new temp folder. It writes diaginfo.txt
 * beside them and zips the folder. The temp folder is removed whether saving succeeds or fails. A
 * failure is written to a Log folder and shown in an error window.
 */
using System;
using System.IO;
using System.Windows;
using Core;

namespace MarkKun3
{
    /// <summary>
    /// メンテナンス（ヘルプメニュー、アプリ設定 MaintenanceMenu_Visible が true のとき）：
    /// データ保存先のログ・ファイル、ユーザー設定フォルダ、フリーフォーマット・文字列変換パターン・Norderoのファイルを
    /// Core.DiagnosticsData で一時フォルダに集め、診断情報の文を添えて zip に保存する。
    /// </summary>
    public partial class MaintenanceWindow : Window
    {
        public MaintenanceWindow(string title)
        {
            InitializeComponent();
            this.Title = title;
        }

        private void btnSaveDiagnostics_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "zipファイル(*.zip)|*.zip";
            // The default name is "diagnostics_" followed by a 14-digit local timestamp down to
            // the second.
            dialog.FileName = "diagnostics_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
            // ShowDialog returns a nullable bool. Cancelling or closing the dialog gives false or
            // null, and then nothing is created.
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }
            bool outputSSDATA = cbxOutputSSDATA.IsChecked == true;
            string rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
            // The GUID in "N" form (32 hex digits) gives each save its own temp folder, so the
            // recursive delete in finally removes only this run's copies.
            string tmpDirectory = Path.Combine(Path.GetTempPath(), "diagnostics_" + Guid.NewGuid().ToString("N"));
            try
            {
                CreateDiagnosticsZip(rootSaveDirectoryPath, tmpDirectory, dialog.FileName, outputSSDATA);
                MessageBox.Show(this, "診断情報を保存しました。", Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // The exception file goes under RootSaveDirectoryPath\Log. It goes under
                // Desktop\Log when that setting is empty or names a folder that doesn't exist.
                string logFolder = rootSaveDirectoryPath;
                if (string.IsNullOrEmpty(logFolder) || !Directory.Exists(logFolder))
                {
                    logFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                OutputException.OutputExceptionFile(ex, Path.Combine(logFolder, "Log"), true);
                Core.Forms.ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "診断情報の保存に失敗しました。", ex.ToString());
            }
            finally
            {
                if (Directory.Exists(tmpDirectory))
                {
                    Directory.Delete(tmpDirectory, true);
                }
            }
        }

        /// <summary>
        /// 診断情報を tmpDirectory に集め、zipFilePath に保存する
        /// </summary>
        public static void CreateDiagnosticsZip(string rootSaveDirectoryPath, string tmpDirectory, string zipFilePath, bool outputSSDATA)
        {
            Directory.CreateDirectory(tmpDirectory);
            // All path lists are gathered before any copy starts, and the same arrays feed both
            // the copy calls and WriteDiagInfo, so diaginfo.txt describes the collected set.
            // rootFiles is null when the data folder doesn't exist.
            string[] logFiles = DiagnosticsData.GetLogfilepaths(rootSaveDirectoryPath);
            string[] rootFiles = Directory.Exists(rootSaveDirectoryPath) ? Directory.GetFiles(rootSaveDirectoryPath) : null;
            string[] localAppFiles = DiagnosticsData.GetLocalScantAppFilepaths();
            string[] freeFormatFiles = DiagnosticsData.GetFreeFormatFilepaths(rootSaveDirectoryPath);
            string[] patternFiles = DiagnosticsData.GetSringConvertPatternFilepaths(rootSaveDirectoryPath);
            string[] norderoFiles = DiagnosticsData.GetNorderoFilepaths(rootSaveDirectoryPath);

            // The outputSSDATA flag, read from the checkbox, reaches only the data-folder, local
            // app and Nordero copies and WriteDiagInfo.
            DiagnosticsData.CopyLogFilesToTmpDirectory(tmpDirectory, logFiles);
            DiagnosticsData.CopyRootSaveDirecotyFilesToTmpDirectory(tmpDirectory, rootFiles, outputSSDATA);
            DiagnosticsData.CopyLocalDrasanorAppFilesToTmpDirectory(tmpDirectory, localAppFiles, outputSSDATA);
            DiagnosticsData.CopyFreeFormatFiles(tmpDirectory, freeFormatFiles);
            DiagnosticsData.CopyStringConvertPatternFiles(tmpDirectory, patternFiles);
            DiagnosticsData.CopyNorderoFiles(tmpDirectory, norderoFiles, outputSSDATA);
            DiagnosticsData.WriteDiagInfo(Path.Combine(tmpDirectory, "diaginfo.txt"), logFiles, rootFiles, localAppFiles, freeFormatFiles, patternFiles, outputSSDATA);

            // Any existing file at the chosen path is deleted before the temp folder is zipped
            // into it.
            if (File.Exists(zipFilePath))
            {
                File.Delete(zipFilePath);
            }
            DiagnosticsData.SaveZip_Folder(tmpDirectory, zipFilePath);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
