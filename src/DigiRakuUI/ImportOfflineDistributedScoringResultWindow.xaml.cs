/*
 * Imports offline distributed scoring result files (.zisp) into the folder given at construction,
 * picked either from a file dialog or by dropping files on the window. Each path runs the import
 * inside ProgressDialog_WPF, passing its background worker down to
 * OfflineDistributedScoringIF.ImportResult. A true result shows a completion message, sets
 * DialogResult to true and closes the window. Any exception is written to a Log folder and shown
 * in an error window, leaving the window open.
 */
using Core;
using Core.Forms;
using DigiRakuIF;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using CommonReaderUI;

namespace DigiRakuUI
{
    /// <summary>
    /// オフライン分散採点結果データ取込ウィンドウ.xaml の相互作用ロジック
    /// </summary>
    public partial class ImportOfflineDistributedScoringResultWindow : Window
    {
        /// <summary>
        /// Destination root handed unchanged to every ImportResult call.
        /// </summary>
        private string rootSaveDirectoryPath;

        public ImportOfflineDistributedScoringResultWindow(string rootSaveDirectoryPath)
        {
            InitializeComponent();
            this.rootSaveDirectoryPath = rootSaveDirectoryPath;
        }

        /// <summary>
        /// ファイルを開くボタンクリック時の処理
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Written inside the progress lambda and read only after ShowDialog returns; it
                // stays false if the user cancels or nothing is imported.
                var result = false;
                ProgressDialog_WPF.ShowDialog(
                    (sender2, e2) =>
                    {
                        var bgWorker = ProgressDialog_WPF.GetBackgroundWorker(sender2);
                        result = ImportOfflineDistributedScoringResultWindow.OpenFile(this, rootSaveDirectoryPath, bgWorker);
                    }
                    , this);
                
                // On false no message is shown and the window stays open, so the user can try
                // again.
                if (result)
                {
                    MessageBox.Show(this, "オフライン分散採点結果データの取り込みが完了しました。", ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // The log location comes from the user setting, not from the rootSaveDirectoryPath
                // field.
                var logPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                // A null or missing folder falls back to the desktop, so the log is written under
                // Desktop\Log.
                if (logPath == null || !Directory.Exists(logPath)) logPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                logPath = Path.Combine(logPath, "Log");
                OutputException.OutputExceptionFile(ex, logPath, true);
                ErrorMessageWindow.Show(Window.GetWindow(this), ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "オフライン分散採点結果データ取り込みに失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// オフライン分散採点結果データファイルがドロップされた時の処理
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            try
            {
                var result = false;
                ProgressDialog_WPF.ShowDialog(
                    (sender2, e2) =>
                    {
                        var bgWorker = ProgressDialog_WPF.GetBackgroundWorker(sender2);
                        // The drop event args are captured by the lambda and read on the worker
                        // side.
                        result = FileDrop(e, this, rootSaveDirectoryPath, bgWorker);
                    }
                    , this);
                
                if (result)
                {
                    MessageBox.Show(this, "オフライン分散採点結果データの取り込みが完了しました。", ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Same fallback as the button handler: the configured root if it exists, otherwise
                // the desktop, then a Log subfolder.
                var logPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (logPath == null || !Directory.Exists(logPath)) logPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                logPath = Path.Combine(logPath, "Log");
                OutputException.OutputExceptionFile(ex, logPath, true);
                ErrorMessageWindow.Show(Window.GetWindow(this), ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "オフライン分散採点結果データ取り込みに失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// Returns false when the dialog is dismissed without a choice; otherwise returns whatever
        /// ImportResult reports.
        /// </summary>
        public static bool OpenFile(Window owner, string rootSaveDirectoryPath, BackgroundWorkerCustom bgWorker)
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "オフライン分散採点結果データ|*.zisp";
            // Starts in the ImportCustomSettingDirectory setting, or the desktop when that setting
            // has no value.
            dialog.InitialDirectory = Core.ConfigControler.GetUserConfigValue("ImportCustomSettingDirectory", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            if (dialog.ShowDialog() != true) return false;
            // Multiselect is left at its default, so FileNames holds the single chosen path.
            return OfflineDistributedScoringIF.ImportResult(dialog.FileNames, rootSaveDirectoryPath, owner, bgWorker);
        }

        public static bool FileDrop(DragEventArgs e, Window owner, string rootSaveDirectoryPath, BackgroundWorkerCustom bgWorker)
        {
            // GetData returns null when the dropped data is not a file list, for example dragged
            // text.
            var filePathes = (string[])e.Data.GetData(DataFormats.FileDrop);
            // A null or empty list returns false without calling the importer.
            if (filePathes == null || filePathes.Length == 0) return false;
            return OfflineDistributedScoringIF.ImportResult(filePathes, rootSaveDirectoryPath, owner, bgWorker);
        }
    }
}
