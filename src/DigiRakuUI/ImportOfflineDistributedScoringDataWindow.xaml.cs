/*
 * Takes one scoring data file, chosen in an open dialog or dropped on the window, and passes it to
 * OfflineDistributedScoringIF.ImportData with the root save folder, this window and the import
 * time, running under a progress dialog. On success it reports completion and closes with
 * DialogResult true. On an exception it writes a log and shows the error, and the window stays
 * open for another try.
 */
using Core;
using Core.Forms;
using DigiRakuIF;
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace DigiRakuUI
{
    /// <summary>
    /// オフライン分散採点用データ取込ウィンドウ（採点者側）。管理者が出力した採点用データ（.dsor）を
    /// rootSaveDirectoryPath\オフライン分散採点データ へ取り込む。取り込めたら DialogResult を true にして閉じる。
    /// </summary>
    public partial class ImportOfflineDistributedScoringDataWindow : Window
    {
        private string rootSaveDirectoryPath;

        public ImportOfflineDistributedScoringDataWindow(string rootSaveDirectoryPath)
        {
            InitializeComponent();
            this.rootSaveDirectoryPath = rootSaveDirectoryPath;
        }

        /// <summary>
        /// ファイルを開くボタンクリック時の処理
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "オフライン分散採点用データ|*.dsor";
            dialog.InitialDirectory = ConfigControler.GetUserConfigValue("ImportCustomSettingDirectory", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            if (dialog.ShowDialog(this) != true) return;
            this.Import(dialog.FileName);
        }

        /// <summary>
        /// 採点用データファイルがドロップされた時の処理（先頭の1ファイルを取り込む）
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            var filePathes = (string[])e.Data.GetData(DataFormats.FileDrop);
            // A drop that carries no file paths gives null and is ignored. When several files are
            // dropped, only the first is imported.
            if (filePathes == null || filePathes.Length == 0) return;
            this.Import(filePathes[0]);
        }

        private void Import(string filePath)
        {
            try
            {
                // result is set inside the progress dialog's work delegate. If ImportData returns
                // false, it stays false, and this method then neither shows a message nor closes
                // the window.
                var result = false;
                // 取り込み日時が取り込み先フォルダ名と一覧の登録日時になる
                DateTime importDateTime = DateTime.Now;
                ProgressDialog_WPF.ShowDialog(
                    (sender2, e2) =>
                    {
                        result = OfflineDistributedScoringIF.ImportData(filePath, this.rootSaveDirectoryPath, this, importDateTime);
                    }
                    , this);

                if (result)
                {
                    MessageBox.Show(this, "オフライン分散採点用データの取り込みが完了しました。", ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // The log goes to a Log folder under the RootSaveDirectoryPath setting. If that
                // setting is null or names no existing folder, the Log folder goes under the
                // desktop instead.
                var logPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (logPath == null || !Directory.Exists(logPath)) logPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                logPath = Path.Combine(logPath, "Log");
                OutputException.OutputExceptionFile(ex, logPath, true);
                ErrorMessageWindow.Show(Window.GetWindow(this), ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "オフライン分散採点用データ取り込みに失敗しました。", ex.ToString());
            }
        }
    }
}
