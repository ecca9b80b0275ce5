/*
 * Lets the user choose a parent folder for application data. On load, the text box shows the
 * parent of the previously saved data path, or a default under Documents. OK creates a subfolder
 * named after the application's display name inside the chosen folder and saves that subfolder
 * path to user config. Any failure is logged and reported, and the window stays open.
 */
using System;
using System.IO;
using System.Windows;
using Core;
using Core.Forms;

namespace MarkKun3
{
    /// <summary>
    /// フォルダ設定ウィンドウ
    /// </summary>
    public partial class RootSaveDirectoryWindow : Window
    {
        public RootSaveDirectoryWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 前回の選択を読み込む
            var path = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
            // 前回の選択がパスではなければ、ドキュメント内の既定フォルダを表示
            if (!Directory.Exists(path))
            {
                this.tbxRootSaveDirectoryPath.Text = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "DrasanorData");
            }
            // 前回のを選択したパスのディレクトリを表示
            else
            {
                // The stored path is the application-named subfolder created on OK, so its parent
                // is the folder the user picked. For example, a stored "C:\Data\App" shows
                // "C:\Data".
                this.tbxRootSaveDirectoryPath.Text = Directory.GetParent(path).FullName;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 選択フォルダの中に、アプリケーション名のフォルダがあるか、なければ作成
                var dataPath = Path.Combine(this.tbxRootSaveDirectoryPath.Text, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""));
                // What gets saved is the subfolder path, not the folder typed or picked, which is
                // why loading takes the parent.
                if(!Directory.Exists(dataPath))
                {
                    Directory.CreateDirectory(dataPath);
                }
                // 設定ファイルにパスを記録
                ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", dataPath);

                // 終了
                this.DialogResult = true;
                // This is reached only after the directory exists and the setting is written, so a
                // true result always means a usable saved path.
                Close();
            }
            catch(UnauthorizedAccessException ex)
            {
                // データフォルダ指定済みならそっち、そうでなければデスクトップを使用
                var logPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                // A failure on the first run has no stored path yet, so the log goes to
                // Desktop\Log instead.
                if (logPath == null || !Directory.Exists(logPath))
                {
                    logPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                logPath = Path.Combine(logPath, "Log");
                // ログを作成
                OutputException.OutputExceptionFile(ex, logPath, true);
                // DialogResult is not set on failure, so the window stays open and the user can
                // pick another folder.
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "データ保存先の指定に失敗しました。" + System.Environment.NewLine + "フォルダのアクセス権を確認してください。", ex.ToString());
            }
            catch (Exception ex)
            {
                // データフォルダ指定済みならそっち、そうでなければデスクトップを使用
                var logPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logPath == null || !Directory.Exists(logPath))
                {
                    logPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                logPath = Path.Combine(logPath, "Log");
                // ログを作成
                OutputException.OutputExceptionFile(ex, logPath, true);
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "データ保存先の指定に失敗しました。", ex.ToString());
            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The caller can tell cancel from success by this false result, and no setting is
            // changed.
            this.DialogResult = false;
            Close();
        }

        /// <summary>
        /// フォルダ選択ダイアログを開く
        /// </summary>
        private void btnReference_Click(object sender, RoutedEventArgs e)
        {
            // オプションを変更して、フォルダ選択ダイアログを開く
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog always starts at the Desktop, not at the current text, and the text box
            // changes only when the user confirms with OK.
            dialog.Description = "フォルダを指定してください。";
            // 表示するフォルダを指定する
            dialog.SelectedPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

            // ダイアログを表示する
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // 選択されたパスを代入
                this.tbxRootSaveDirectoryPath.Text = dialog.SelectedPath;
            }
        }

    }
}
