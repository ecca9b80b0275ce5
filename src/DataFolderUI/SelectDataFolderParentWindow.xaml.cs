/*
 * Dialog for choosing the root data-saving folder and a memo. Instances come only from the static
 * ShowDialog, which sets the owner and shows the history button for just two exact display names.
 * Path validation and folder browsing are left to SelectDataFolderParentWindowModel, which
 * receives the path and memo text boxes. Results leave through DialogResult and two static fields.
 * Window_Loaded resets those fields on every showing, and a successful OK sets them. The history
 * button can fill both text boxes from a SelectDataFolderHistory dialog.
 */
using Core;
using Core.Forms;
using DataFolderIF;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace DataFolderUI
{
    /// <summary> SelectDataFolderParentWindow.xaml の相互作用ロジック </summary>
    public partial class SelectDataFolderParentWindow : Window
    {
        /// <summary>
        /// Static, so it is shared across instances and read by callers after the dialog closes. It
        /// is true only when the latest showing was accepted by OK.
        /// </summary>
        public static bool Window_Closed_BybtnOK_Click = false;
        /// <summary>
        /// Holds the memo text captured at OK; it is reset on load, so a cancelled showing leaves
        /// it empty.
        /// </summary>
        public static string RootSaveDirectoryMemo = "";

        /// <summary>
        /// Private, so the static ShowDialog is the only way to create the window.
        /// </summary>
        private SelectDataFolderParentWindow(string applicationDisplayName)
        {
            this.InitializeComponent();
            this.DataContext = SelectDataFolderParentWindowModel.CreateSelectDataFolderParentWindowModel(applicationDisplayName);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SelectDataFolderParentWindowModel).Window_Loaded( this.tbxRootSaveDirectoryPath, this.tbxRootSaveDirectoryMemo);
            // True: btnOK_Click(フォーカスを外して×で閉じた場合に実行) False: SelectDataFolderParentWindowフォーカスアウトが行われた場合
            SelectDataFolderParentWindow.Window_Closed_BybtnOK_Click = false;
            // The reset must happen on each load, since static values left from a previous showing
            // would otherwise survive into this one.
            SelectDataFolderParentWindow.RootSaveDirectoryMemo = "";
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The model decides whether the entered path is accepted. Only a true result
                // closes the dialog, and the static fields are set before Close, so they are ready
                // when ShowDialog returns.
                if ((this.DataContext as SelectDataFolderParentWindowModel).btnOK_Click(this.tbxRootSaveDirectoryPath))
                {
                    SelectDataFolderParentWindow.Window_Closed_BybtnOK_Click = true;
                    SelectDataFolderParentWindow.RootSaveDirectoryMemo = this.tbxRootSaveDirectoryMemo.Text;
                    DialogResult = true;
                    Close();
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // UnauthorizedAccessException is caught before the general handler, so permission
                // failures get an extra hint to check folder access. Both handlers log to
                // RootSaveDirectoryPath\Log, or to Desktop\Log when that folder is missing.
                string logOutputDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logOutputDirectoryPath == null || !Directory.Exists(logOutputDirectoryPath))
                {
                    logOutputDirectoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                logOutputDirectoryPath = Path.Combine(logOutputDirectoryPath, "Log");
                OutputException.OutputExceptionFile(ex, logOutputDirectoryPath, true);
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "データ保存先の指定に失敗しました。" + System.Environment.NewLine + "フォルダのアクセス権を確認してください。", ex.ToString());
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
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "データ保存先の指定に失敗しました。", ex.ToString());
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void btnReference_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SelectDataFolderParentWindowModel).btnReference_Click(this.tbxRootSaveDirectoryPath, this.tbxRootSaveDirectoryMemo);
        }

        /// <summary>
        /// Returns the result of the instance ShowDialog: true after an accepted OK and false after
        /// Cancel.
        /// </summary>
        public static bool? ShowDialog(string applicationDisplayName, Window owner)
        {
            SelectDataFolderParentWindow dialog = new SelectDataFolderParentWindow(applicationDisplayName);
            dialog.Owner = owner;
            // The names are compared exactly. Any other name, including an empty one, hides the
            // button; Hidden still keeps its layout space, unlike Collapsed.
            if (applicationDisplayName == "デジらく採点2 普通紙対応版" || applicationDisplayName == "デジらく採点2")
            {
                dialog.btnHistory.Visibility = Visibility.Visible;
            }
            else
            {
                dialog.btnHistory.Visibility = Visibility.Hidden;
            }
            return dialog.ShowDialog();
        }

        private void btnHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectDataFolderHistory histWin = new SelectDataFolderHistory();
                histWin.Owner = this;
                histWin.ShowDialog();
                // ダイアログで「OK(True)」を返している時、画面の設定を反映する
                if (histWin.DialogResult.Value)
                {
                    // Both text boxes are overwritten, which replaces anything the user had typed.
                    this.tbxRootSaveDirectoryPath.Text = histWin.selectedDirectoryPath;
                    this.tbxRootSaveDirectoryMemo.Text = histWin.selectedDirectoryMemo;
                }
            }
            catch (Exception ex)
            {
                // The logging fallback is the same as in btnOK_Click; the message reports a
                // failure to get history information.
                string logOutputDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logOutputDirectoryPath == null || !Directory.Exists(logOutputDirectoryPath))
                {
                    logOutputDirectoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                logOutputDirectoryPath = Path.Combine(logOutputDirectoryPath, "Log");
                OutputException.OutputExceptionFile(ex, logOutputDirectoryPath, true);
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "履歴情報の取得に失敗しました。", ex.ToString());
            }
        }
    }
}
