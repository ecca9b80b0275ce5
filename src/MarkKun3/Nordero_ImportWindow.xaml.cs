/*
 * Dialog that lets the user copy a download location to the clipboard, or import a
 * password-protected .zisp archive into the Nordero data folder of the NorderoSetting passed to
 * the constructor. An import unpacks the archive into a timestamped temp folder and confirms it
 * contains NorderoSetting.xml. It then compares the archive's "version" with the installed data
 * and its "appMinVersion" with the running program. Only after these checks does it move the
 * folder over the existing data and close with DialogResult true. A failed check shows a message
 * and returns early, and the temp folder is deleted on every exit; Cancel closes with DialogResult
 * false.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace MarkKun3
{
    /// <summary>
    /// Nordero_ImportWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class Nordero_ImportWindow : Window
    {
        /// <summary>
        /// Supplies the zip password, the target data folder and the installed settings file, and
        /// reads and compares the version strings used below.
        /// </summary>
        private NorderoSetting NorderoSetting;

        /// <summary>
        /// Public and set as soon as a file is chosen, so it keeps the chosen path even when a
        /// later check abandons the import.
        /// </summary>
        public string selectedFilePath = "";

        public Nordero_ImportWindow(NorderoSetting NorderoSetting)
        {
            InitializeComponent();

            this.NorderoSetting = NorderoSetting;
        }

        private void btnNorderoFileDownloadURL_Click(object sender, RoutedEventArgs e)
        {
            // Puts the result of NorderoFile.GetNorderoDataDownloadPath on the clipboard so the
            // user can paste it elsewhere; the message box only confirms the copy.
            System.Windows.Forms.Clipboard.SetText(NorderoFile.GetNorderoDataDownloadPath());
            MessageBox.Show(this, "クリップボードにコピーしました。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Runs the whole import; every early return still passes through the finally block that
        /// removes the temp folder.
        /// </summary>
        private void btnNorderoFileImport_Click(object sender, RoutedEventArgs e)
        {
            //*********** ファイル取得処理 ***************
            System.Windows.Forms.OpenFileDialog Dialog = new System.Windows.Forms.OpenFileDialog();

            // 初期表示ファイル
            Dialog.FileName = "";

            // 表示するファイルの種類
            Dialog.Filter = "入力ファイル(*.zisp)|*.zisp";

            Dialog.FilterIndex = 0;

            // ダイアログのタイトル
            Dialog.Title = "サンプル教材社ファイルを選択してください。";

            Dialog.CheckPathExists = true;

            // Cancelling the file dialog does nothing further and leaves selectedFilePath as it
            // was.
            if (Dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //OKボタンがクリックされた時の処理を記述する
                selectedFilePath = Dialog.FileName;

                // 一時フォルダパス生成
                string folderDataPath = Core.ConfigControler.GetUserConfigDirectoryPath();
                // The folder name carries the current time to the second, so each import unpacks
                // into its own folder under "temp" in the user config directory.
                string tempNorderoDataFilePath = System.IO.Path.Combine(folderDataPath, "temp", "Nordero_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                // The presence of this file after extraction is the only thing that marks the
                // archive as importable data.
                string norderoSettingPath = System.IO.Path.Combine(tempNorderoDataFilePath, "NorderoSetting.xml");
                // The finally block deletes the temp folder whether the import completes, is
                // stopped by a check or throws.
                try
                {
                    // ファイル解凍
                    using (Core.FormLoadingRing formLoadingRing = new Core.FormLoadingRing(new DoWorkEventHandler(delegate (object sender2, DoWorkEventArgs e2)
                    {
                        // Extraction runs in the delegate given to FormLoadingRing as a DoWork
                        // handler; the checks below read the temp folder once ShowDialog has
                        // returned.
                        ZipFileManager.ZipFileManagerSeven.OpenZip(selectedFilePath, tempNorderoDataFilePath, NorderoSetting.zipFilePassword);
                    }), null))
                    {
                        formLoadingRing.ShowDialog();
                    }

                    // 選択されたファイルが取り込み用データであることを確認
                    if (System.IO.File.Exists(norderoSettingPath))
                    {
                        // 設定ファイルのバージョンの確認
                        if (Directory.Exists(NorderoSetting.norderoDirectoryPath) && File.Exists(NorderoSetting.rootSaveMaeijitoshoXmlFile))
                        {
                            // Versions are compared only when installed data (folder and settings
                            // file) already exists; on a first import this block is skipped and
                            // flow goes straight to the program-version check.
                            string selectedVersion = NorderoSetting.GetValueFromSettingFile(norderoSettingPath, "version");
                            string nowVersion = NorderoSetting.GetValueFromSettingFile(NorderoSetting.rootSaveMaeijitoshoXmlFile, "version");

                            // バージョンが同じ場合には中断する．
                            if (selectedVersion == nowVersion)
                            {
                                // Importing the same version as the installed data is refused
                                // outright.
                                MessageBox.Show(this, "選択されたファイルは現在のデータと同じバージョンです。\r\nインポートを中断します。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }

                            // 選択されたバージョンが古いバージョンか確認
                            if (!NorderoSetting.CompairVersionString(nowVersion.Split('.'), selectedVersion.Split('.')))
                            {
                                // 古いバージョンだった場合にはこのまま取り込んでよいか確認
                                System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show("選択されたファイルは古いバージョンのデータです。\r\nこのまま取り込みますか？", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);

                                // Both calls use CompairVersionString(a, b) returning true to mean
                                // b is newer than a; here a false result means the archive is
                                // older, and any answer but Yes cancels.
                                if (dialogResult != System.Windows.Forms.DialogResult.Yes)
                                {
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(this, "選択されたファイルはサンプル教材社のデータではありません。\r\nインポートを中断します。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // 対応バージョンの確認
                    string[] programVersion = Core.AssemblyInfoGetter.GetProductVersion().Split('.');
                    // The archive declares the lowest program version that can use it; both sides
                    // are split on '.' and compared part by part.
                    string[] appMinVersion = NorderoSetting.GetValueFromSettingFile(norderoSettingPath, "appMinVersion").Split('.');
                    // A true result means the running program is older than appMinVersion, which
                    // blocks the import.
                    if (NorderoSetting.CompairVersionString(programVersion, appMinVersion))
                    {
                        MessageBox.Show("更新を行うにはアプリのバージョンアップが必要です。\r\nインポートを中断します。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // コピー処理
                    Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(tempNorderoDataFilePath, NorderoSetting.norderoDirectoryPath, true);

                    // Reached only after the extracted folder has been moved over the data folder,
                    // overwriting files with the same names. After a successful move the finally
                    // block usually finds no temp folder left to delete.
                    DialogResult = true;
                    Close();
                }
                finally
                {
                    //*******一時フォルダの削除******
                    if (System.IO.Directory.Exists(tempNorderoDataFilePath))
                    {
                        // Recursive delete removes everything extracted when a check returned
                        // early or an exception was thrown.
                        System.IO.Directory.Delete(tempNorderoDataFilePath, true);
                    }
                }
            }
        }

        // キャンセルボタンクリック処理
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Tells the caller of ShowDialog that nothing was imported.
            DialogResult = false;
            Close();
        }
    }
}
