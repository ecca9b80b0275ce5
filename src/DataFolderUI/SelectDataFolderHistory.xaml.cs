/*
 * Dialog for picking a data-folder location from a history list. SelectDataFolderHistoryModel
 * fills dgHistory on load and performs deletions. OK accepts exactly one selected row whose column
 * 1 directory still exists. It copies columns 1 and 2 into selectedDirectoryPath and
 * selectedDirectoryMemo, which the caller reads after DialogResult is true. Delete asks for
 * confirmation, then hands the click to the model and logs any exception.
 */
namespace DataFolderUI {
    using Core;
    using Core.Forms;
    using DataFolderIF;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary> SelectDataFolderHistory.xaml の相互作用ロジック </summary>
    public partial class SelectDataFolderHistory : Window {
        /// <summary>
        /// Set only by a successful OK; otherwise it stays null.
        /// </summary>
        public string selectedDirectoryPath { get; private set; }

        public string selectedDirectoryMemo { get; private set; }

        public SelectDataFolderHistory() {
            this.InitializeComponent();
            // スプレッド情報表示用
            this.DataContext = new SelectDataFolderHistoryModel(dgHistory);
            // The model's Window_Loaded is attached to Loaded, so the grid is filled when the
            // window loads, not in the constructor.
            this.Loaded += (this.DataContext as SelectDataFolderHistoryModel).Window_Loaded;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e) {
            List<string> selectedHistory = (this.DataContext as SelectDataFolderHistoryModel).GetSelectedHistory();
            if (selectedHistory.Any()) {
                // The count comes from the model's list of selected entries. Selecting two or more
                // rows gives a warning, and the dialog stays open.
                if (selectedHistory.Count() > 1) {
                    MessageBox.Show(this, "履歴情報が2つ以上選択されています。\r\n1行のみ選択してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else {
                    // The values are read from the grid's SelectedItem by column position: index 1
                    // is the directory path and index 2 is the memo.
                    DataRowView row = this.dgHistory.SelectedItem as DataRowView;
                    // A folder that has been removed since it was recorded is rejected, and the
                    // dialog stays open.
                    if (!Directory.Exists(row[1].ToString())) {
                        MessageBox.Show(this, "選択されているデータ保存先が見つかりません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    else {
                        selectedDirectoryPath = row[1].ToString();
                        selectedDirectoryMemo = row[2].ToString();
                        DialogResult = true;
                        Close();
                    }
                }
            }
            else {
                MessageBox.Show(this, "履歴情報が選択されていません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e) {
            if ((this.DataContext as SelectDataFolderHistoryModel).GetSelectedHistory().Any()) {
                // Per the confirmation text, only history entries are removed, not the folders
                // themselves; Cancel does nothing.
                if (MessageBox.Show(this, "選択した履歴情報を削除しますか？\r\nフォルダは削除されません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK) {
                    try {
                        (this.DataContext as SelectDataFolderHistoryModel).btnDelete_Click(sender, e);
                    }
                    catch (Exception ex) {
                        // Logs go to the user-configured RootSaveDirectoryPath when it exists,
                        // otherwise to the Desktop, with "Log" appended. For example, an unset
                        // setting gives Desktop\Log.
                        string logOutputDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                        if (logOutputDirectoryPath == null || !Directory.Exists(logOutputDirectoryPath)) {
                            logOutputDirectoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                        }
                        logOutputDirectoryPath = Path.Combine(logOutputDirectoryPath, "Log");
                        OutputException.OutputExceptionFile(ex, logOutputDirectoryPath, true);
                        ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "履歴情報の削除に失敗しました。", ex.ToString());
                    }
                }
            }
            else {
                MessageBox.Show(this, "履歴情報が選択されていません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

    }
}
