/*
 * Backs a window where the user picks the parent folder that holds the application's data folder.
 * A static factory picks the base model or the _DigiRaku subclass from the display name, and that
 * name is later appended to the chosen parent to form the data folder path. Window_Loaded fills
 * the path box from the saved RootSaveDirectoryPath setting, and btnReference_Click lets the user
 * browse for another parent. btnOK_Click saves the setting and prepares the folder, its databook
 * and its output setting files.
 */
using Core;
using Definition;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using TextBox = System.Windows.Controls.TextBox;

namespace DataFolderIF
{
    public class SelectDataFolderParentWindowModel
    {
        protected string applicationDisplayName;
        /// <summary>
        /// Unknown display names throw NotImplementedException rather than falling back to the base
        /// model. One case passes a fixed display name instead of its own, so its data folder is
        /// created under that other name; the remaining cases pass their own name through.
        /// </summary>
        public static SelectDataFolderParentWindowModel CreateSelectDataFolderParentWindowModel(string applicationDisplayName)
        {
            switch (applicationDisplayName)
            {
                case "らく点マークくん3":
                case "MarkKun3":
                    return new SelectDataFolderParentWindowModel(applicationDisplayName);
                case "らく点マークくん3_出席管理":
                    return new SelectDataFolderParentWindowModel(applicationDisplayName);
                case "デジらく採点":
                    return new SelectDataFolderParentWindowModel_DigiRaku(applicationDisplayName);
                case "デジらく採点2":
                    return new SelectDataFolderParentWindowModel_DigiRaku("デジらく採点");
                case "デジらく採点2 普通紙対応版":
                    return new SelectDataFolderParentWindowModel_DigiRaku(applicationDisplayName);
                case "らく点マークくん3Lite":
                    return new SelectDataFolderParentWindowModel(applicationDisplayName);
                case "ストレスチェック実施ソフト":
                    return new SelectDataFolderParentWindowModel(applicationDisplayName);
                case "選挙管理ソフト":
                    return new SelectDataFolderParentWindowModel(applicationDisplayName);
                case "出席管理くん":
                    return new SelectDataFolderParentWindowModel(applicationDisplayName);
                default:
                    throw new NotImplementedException();
            }
        }

        protected SelectDataFolderParentWindowModel(string applicationDisplayName)
        {
            this.applicationDisplayName = applicationDisplayName;
        }

        public void Window_Loaded(TextBox tbxRootSaveDirectory, TextBox tbxRootSaveDirectoryMemo)
        {
            // The saved value is the full data folder path (parent plus display name), so only its
            // parent is shown: a saved D:\Data\App puts D:\Data in the box. A missing setting
            // yields an empty string, which Directory.Exists rejects, so the default parent is
            // used instead.
            var rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
            if (!Directory.Exists(rootSaveDirectoryPath))
            {
                tbxRootSaveDirectory.Text = DataFolderBL.DataFolder.GetDefaultDataFolderParent();
            }
            else
            {
                tbxRootSaveDirectory.Text = Directory.GetParent(rootSaveDirectoryPath).FullName;
            }
            // The memo is looked up for whichever parent path ended up in the box, saved or
            // default.
            tbxRootSaveDirectoryMemo.Text = SelectDataFolderHistoryModel.GetRootSaveDirectoryMemo(tbxRootSaveDirectory.Text);
        }

        public virtual bool btnOK_Click(TextBox tbxRootSaveDirectory)
        {
            // The setting is written before any file work, so if a later step throws, it already
            // points at the new data folder.
            var dataFolderPath = Path.Combine(tbxRootSaveDirectory.Text, applicationDisplayName);
            ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", dataFolderPath);

            // デジらく用のデータテーブルを作成（基本的に作成を回避・・・不具合時のデータのリカバリーのため）
            var databookPath = Path.Combine(dataFolderPath, "SCANNEDDATABOOK.SSDATA");
            // Tables are only added to a databook that already exists; a databook copied further
            // down skips this step on this call.
            if (File.Exists(databookPath))
            {
                var scanneddatabookConnectionString = $"Data Source={ databookPath };Cache=Shared;PRAGMA journal_mode=WAL;";
                // デジらくだけ
                DataFolderUserEntity.CreateDbTable(scanneddatabookConnectionString, Core.BaseDAO.DBType.SQLite, false);
                WorkingUser.CreateDbTable(scanneddatabookConnectionString, Core.BaseDAO.DBType.SQLite);
            }
            
            // データフォルダを作成
            var dataFolder = new DataFolderBL.DataFolder(dataFolderPath);
            dataFolder.CreateDataFolder();

            // SCANNEDDATABOOK.SSDATAが存在しない場合はアプリの実行フォルダからコピー
            if (!File.Exists(databookPath))
            {
                var subdir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                var examplePath = Path.Combine(subdir, "Components");
                File.Copy(Path.Combine(examplePath, "SCANNEDDATABOOK.SSDATA"), databookPath);
                setOutputSettingFilePath(dataFolderPath, examplePath);
            }

            return true;
        }

        /// <summary>
        /// Each file is copied only when absent, because File.Copy without overwrite throws when
        /// the destination exists; files already in the folder are kept as they are.
        /// </summary>
        protected void setOutputSettingFilePath(string destFolderPath, string sourceFolderPath)
        {
            // 出力設定ファイルが存在しない場合はアプリの実行フォルダからコピー
            var luOutputSetting = Path.Combine(destFolderPath, "outputSettingMrk.xmsl");
            if (!File.Exists(luOutputSetting))
            {
                File.Copy(Path.Combine(sourceFolderPath, "outputSettingMrk.xmsl"), luOutputSetting);
            }
            var mrkOutputSetting = Path.Combine(destFolderPath, "outputSettingMrk.xssd");
            if (!File.Exists(mrkOutputSetting))
            {
                File.Copy(Path.Combine(sourceFolderPath, "outputSettingMrk.xssd"), mrkOutputSetting);
            }
        }

        public void btnReference_Click(TextBox tbxRootSaveDirectory, TextBox tbxRootSaveDirectoryMemo)
        {
            var folderDialog = new FolderBrowserDialog();
            folderDialog.Description = "フォルダを指定してください。";
            // Combining a single element returns it unchanged; if that path does not exist, the
            // dialog opens at the desktop instead.
            var bookFolderPath0 = Path.Combine(new string[] { tbxRootSaveDirectory.Text });
            if (Directory.Exists(bookFolderPath0))
            {
                folderDialog.SelectedPath = bookFolderPath0;
            }
            else
            {
                folderDialog.SelectedPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            }
            // Cancelling the dialog leaves both text boxes as they were.
            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
                tbxRootSaveDirectory.Text = folderDialog.SelectedPath;
                tbxRootSaveDirectoryMemo.Text = SelectDataFolderHistoryModel.GetRootSaveDirectoryMemo(tbxRootSaveDirectory.Text);
            }
        }
    }
}
