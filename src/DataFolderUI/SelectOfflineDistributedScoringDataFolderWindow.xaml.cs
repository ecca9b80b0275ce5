/*
 * Dialog listing offline distributed scoring data folders under the root's "オフライン分散採点データ"
 * directory. SelectOfflineDistributedScoringDataFolderWindowModel fills
 * dgOfflineDistributedScoring on load and performs deletions. Each selection change enables OK for
 * exactly one row and Delete for one or more. Both are disabled when a selected folder is the
 * currently configured RootSaveDirectoryPath, and the handler records whether every selected
 * folder exists. OK may check the license against the folder's database, then stores the root and
 * the chosen folder in user settings. Import opens a child window and refreshes the grid when it
 * returns true.
 */
using Core;
using Core.Forms;
using DataFolderIF;
using Definition.License;
using DigiRakuCore;
using DigiRakuIF;
using DigiRakuUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DataFolderUI
{
    /// <summary> SelectOfflineDistributedScoringDataFolderWindow.xaml の相互作用ロジック </summary>
    public partial class SelectOfflineDistributedScoringDataFolderWindow : Window
    {
        /// <summary>
        /// The parent directory under which the offline data directory is combined; it is fixed at
        /// construction.
        /// </summary>
        private string rootSaveDirectoryPath;

        /// <summary>
        /// Recomputed on each selection change and false until then. OK refuses while it is false.
        /// </summary>
        private bool isFolderExists;

        public string selectedDirectoryPath { get; private set; }

        public SelectOfflineDistributedScoringDataFolderWindow(string rootSaveDirectoryPath)
        {
            this.InitializeComponent();
            // Both buttons start disabled, and only DataGrid_SelectionChanged enables them.
            this.btnDelete.IsEnabled = false;
            this.btnOK.IsEnabled = false;
            // スプレッド情報表示用
            this.DataContext = new SelectOfflineDistributedScoringDataFolderWindowModel(this.dgOfflineDistributedScoring, rootSaveDirectoryPath);
            // The model's Window_Loaded runs on Loaded, so the grid is populated after the window
            // appears.
            this.Loaded += (this.DataContext as SelectOfflineDistributedScoringDataFolderWindowModel).Window_Loaded;
            this.rootSaveDirectoryPath = rootSaveDirectoryPath;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            List<string> selectedOfflineDistributedScoring = (this.DataContext as SelectOfflineDistributedScoringDataFolderWindowModel).GetSelectedOfflineDistributedScoring();
            if (selectedOfflineDistributedScoring.Any())
            {
                // This repeats the single-row rule, since the model's selection list is the
                // authority here.
                if (selectedOfflineDistributedScoring.Count() > 1)
                {
                    MessageBox.Show(this, "データが2つ以上選択されています。\r\n1行のみ選択してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    if (this.isFolderExists == false)
                    {
                        MessageBox.Show(this, "データが見つかりません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    DataRowView row = this.dgOfflineDistributedScoring.SelectedItem as DataRowView;
                    // For example, a root of C:\Data and a "フォルダ名" value of X give
                    // C:\Data\オフライン分散採点データ\X.
                    string path = Path.Combine(Path.Combine(this.rootSaveDirectoryPath, "オフライン分散採点データ"), row["フォルダ名"].ToString());

                    if (!LicenseForPP.IsLicenseForPP()) // 採点者モード
                    {
                        // ユーザー名が異なっている場合
                        string scannedDataBookExportFolderPath = Path.Combine(path, "SCANNEDDATABOOK.SSDATA");
                        // The connection string points at the SCANNEDDATABOOK.SSDATA file inside
                        // the chosen folder. A true result from
                        // IsDifferentOfflineDistributedScoringUser for the current license rejects
                        // the choice.
                        string connectString = "Data Source=" + scannedDataBookExportFolderPath + ";Cache=Shared;PRAGMA journal_mode=WAL;";
                        License license = License.GetLicense();
                        if (Accessibility.IsDifferentOfflineDistributedScoringUser(connectString, license) == true)
                        {
                            MessageBox.Show(this, "登録されているライセンス情報では選択されたオフライン分散採点用データにアクセスすることが出来ません。\n採点者のライセンス情報を登録してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }

                    // ユーザーに関する設定は「AdminRootSaveDirectoryPath」と「RootSaveDirectoryPath」に保存する
                    ConfigControler.SetUserConfigValue("AdminRootSaveDirectoryPath", this.rootSaveDirectoryPath);
                    // RootSaveDirectoryPath becomes the chosen subfolder and
                    // AdminRootSaveDirectoryPath keeps the parent. Later selection checks compare
                    // against the subfolder to spot the folder in use.
                    ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", path);
                    DialogResult = true;
                    Close();
                }
            }
            else
            {
                MessageBox.Show(this, "データが選択されていません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The model performs the deletion after confirmation. Any exception is logged to
            // RootSaveDirectoryPath\Log, or Desktop\Log when that folder is missing, and then
            // shown.
            if ((this.DataContext as SelectOfflineDistributedScoringDataFolderWindowModel).GetSelectedOfflineDistributedScoring().Any())
            {
                if (MessageBox.Show(this, "選択したデータを削除しますか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    try
                    {
                        (this.DataContext as SelectOfflineDistributedScoringDataFolderWindowModel).btnDelete_Click(sender, e);
                    }
                    catch (Exception ex)
                    {
                        string logOutputDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                        if (logOutputDirectoryPath == null || !Directory.Exists(logOutputDirectoryPath))
                        {
                            logOutputDirectoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                        }
                        logOutputDirectoryPath = Path.Combine(logOutputDirectoryPath, "Log");
                        OutputException.OutputExceptionFile(ex, logOutputDirectoryPath, true);
                        ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "データの削除に失敗しました。", ex.ToString());
                    }
                }
            }
            else
            {
                MessageBox.Show(this, "データが選択されていません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The import window gets the same root. The grid is refreshed only on a true
                // result, so false or null leaves it unchanged.
                Window childWin = new ImportOfflineDistributedScoringDataWindow(this.rootSaveDirectoryPath);
                childWin.Owner = this;
                bool? result = childWin.ShowDialog();
                if (result == true)
                {
                    // スプレッド情報表示更新
                    (this.DataContext as SelectOfflineDistributedScoringDataFolderWindowModel)?.UpdateDataGrid();
                }
            }
            catch (Exception ex)
            {
                // Same logging fallback as in btnDelete_Click.
                string logOutputDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logOutputDirectoryPath == null || !Directory.Exists(logOutputDirectoryPath))
                {
                    logOutputDirectoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                logOutputDirectoryPath = Path.Combine(logOutputDirectoryPath, "Log");
                OutputException.OutputExceptionFile(ex, logOutputDirectoryPath, true);
                ErrorMessageWindow.Show(Window.GetWindow(this), ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "オフライン分散採点用データ取り込みに失敗しました。", ex.ToString());
            }
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The button states are rebuilt from scratch on every change, using the model's list
            // of selected folder names.
            List<string> selectedOfflineDistributedScoring = (this.DataContext as SelectOfflineDistributedScoringDataFolderWindowModel).GetSelectedOfflineDistributedScoring();
            if (selectedOfflineDistributedScoring.Count > 0)
            {
                // It starts true and any missing folder clears it, so one missing folder among
                // three selected makes OK refuse.
                this.isFolderExists = true;
                string offlineDistributedScoringDataDirectoryPath = Path.Combine(this.rootSaveDirectoryPath, "オフライン分散採点データ");
                // This local holds the folder currently in use from user settings, not the parent
                // directory held in the field of the same name.
                string rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                this.btnDelete.IsEnabled = true;
                this.btnOK.IsEnabled = selectedOfflineDistributedScoring.Count == 1; // 1行選択の場合は決定ボタンを有効にする
                foreach (string folder in selectedOfflineDistributedScoring)
                {
                    if (!Directory.Exists(Path.Combine(offlineDistributedScoringDataDirectoryPath, folder)))
                    {
                        this.isFolderExists = false;
                    }
                    // 採点単位のフォルダが使用中の場合は削除を無効にする(フォルダは削除されないが、フォルダ内のDBを参照して表示しているため)
                    if (rootSaveDirectoryPath == Path.Combine(offlineDistributedScoringDataDirectoryPath, folder))
                    {
                        // The comparison is an exact string match. If the in-use folder is among
                        // several selected rows, both buttons are disabled.
                        this.btnDelete.IsEnabled = false;
                        this.btnOK.IsEnabled = false;
                    }
                }
            }
            else
            {
                // An empty selection disables both buttons; isFolderExists keeps its last value.
                this.btnDelete.IsEnabled = false;
                this.btnOK.IsEnabled = false;
            }

        }
    }
}
