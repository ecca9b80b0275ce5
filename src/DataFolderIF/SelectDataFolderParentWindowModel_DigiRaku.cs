/*
 * Specialises the OK step for one family of display names. Before the folder is accepted, an
 * existing databook and read setting database get their tables and columns brought up to date, and
 * then the folder is checked for access. Only when that check passes is the folder created and the
 * bundled databook copied if missing. The license holder is recorded as administrator on a new
 * databook and as the PC account on every pass, and RootSaveDirectoryPath is saved. A false result
 * cancels the selection and leaves the saved setting untouched.
 */
using Core;
using DataFolderBL;
using Definition;
using Definition.License;
using Definition.License.Enums;
using Definition.QuestionSetting;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using User = Definition.License.Enums.User;

namespace DataFolderIF
{
    public class SelectDataFolderParentWindowModel_DigiRaku : SelectDataFolderParentWindowModel
    {
        public SelectDataFolderParentWindowModel_DigiRaku(string applicationDisplayName) : base(applicationDisplayName)
        {
        }

        public override bool btnOK_Click(TextBox tbxRootSaveDirectory)
        {
            var dataFolderPath = Path.Combine(tbxRootSaveDirectory.Text, applicationDisplayName);

            // デジらく用のデータテーブルを作成（基本的に作成を回避・・・不具合時のデータのリカバリーのため）
            var databookPath = Path.Combine(dataFolderPath, "SCANNEDDATABOOK.SSDATA");
            // One connection string, with a shared cache and WAL journal mode, serves the upgrade
            // steps and the license recording below.
            var scanneddatabookConnectionString = $"Data Source={ databookPath };Cache=Shared;PRAGMA journal_mode=WAL;";
            // The schema steps run only on a databook already on disk. They run before the access
            // check, so an existing folder is upgraded even when the selection is then cancelled.
            if (File.Exists(databookPath))
            {
                // デジらくだけ
                DataFolderUserEntity.CreateDbTable(scanneddatabookConnectionString, Core.BaseDAO.DBType.SQLite, true);

                WorkingUser.CreateDbTable(scanneddatabookConnectionString, Core.BaseDAO.DBType.SQLite);
                QuestionSettingEntity.CreateDbTable(scanneddatabookConnectionString, Core.BaseDAO.DBType.SQLite);
                ScorerEntity.CheckAndAddSheetOrderNumberColumn(scanneddatabookConnectionString);
                ScorerEntity.CreateDbTable(scanneddatabookConnectionString, Core.BaseDAO.DBType.SQLite);
                UseMonochromeImageEntity.CreateDbTable(scanneddatabookConnectionString, Core.BaseDAO.DBType.SQLite);
                AttendanceEntity.CreateFrameLessAbsenceTable(scanneddatabookConnectionString, Core.BaseDAO.DBType.SQLite);
                ScannedDataEntity.AddIsAlignedColumn(scanneddatabookConnectionString, Core.BaseDAO.DBType.SQLite);
            }

            var readSettingPath = Path.Combine(dataFolderPath, "READSETTING.SSDATA");
            // The read setting database is only upgraded if it already exists; nothing here
            // creates it.
            if (File.Exists(readSettingPath))
            {
                // 回転補正追加対応
                ReadSettingEntity.AddUsesImageAligner($"Data Source={ readSettingPath };Cache=Shared;PRAGMA journal_mode=WAL;", Core.BaseDAO.DBType.SQLite);
            }
            
            // A false result returns before any folder is created or the setting is saved, so the
            // previously saved path stays in effect.
            if(!selectableDataFolder(dataFolderPath, out bool importOfflineDistributedScoringData))
            {
                // 既存のデータフォルダを選択した場合にエラーとなっていたら選択処理をキャンセルする
                return false;
            }

            if(importOfflineDistributedScoringData)
            {
                return true;
            }

            // データフォルダを作成
            var dataFolder = new DataFolderBL.DataFolder(dataFolderPath);
            dataFolder.CreateDataFolder();

            // SCANNEDDATABOOK.SSDATAが存在しない場合はアプリの実行フォルダからコピー
            if (!File.Exists(databookPath))
            {
                var subdir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var examplePath = Path.Combine(subdir, "Components");
                File.Copy(Path.Combine(examplePath, "SCANNEDDATABOOK.SSDATA"), databookPath);
                setOutputSettingFilePath(dataFolderPath, examplePath);

                // データフォルダを作った時にだけライセンスの情報を記録
                setAdmin(scanneddatabookConnectionString);
            }
            // Runs for both new and existing databooks, after any copy, so the PC account is
            // written even on the first selection.
            setPcAccount(scanneddatabookConnectionString);

            // Saved last, so only a selection that got through every step is remembered; the base
            // model saves before its file work instead.
            ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", dataFolderPath);

            return true;
        }
        /// <summary>
        /// Writes only when a license is registered; an unregistered install adds no administrator.
        /// </summary>
        private void setAdmin(string settingConnectionString)
        {
            if(License.GetLicense().IsRegistedLicense)
            {
                DataFolderUserEntity.GetDataFolderUserEntity(settingConnectionString, Core.BaseDAO.DBType.SQLite, true).AddAdministrator(License.GetLicense().LicenseCode);
            }
        }
        private void SetSubUser(string settingConnectionString)
        {
            if (License.GetLicense().IsRegistedLicense)
            {
                DataFolderUserEntity.GetDataFolderUserEntity(settingConnectionString, Core.BaseDAO.DBType.SQLite, true).AddSubuser("", License.GetLicense().LicenseCode);
            }
        }
        /// <summary>
        /// Like setAdmin, this does nothing without a registered license; the last argument here is
        /// false, where setAdmin passes true.
        /// </summary>
        private void setPcAccount(string settingConnectionString)
        {
            if (License.GetLicense().IsRegistedLicense)
            {
                DataFolderUserEntity.GetDataFolderUserEntity(settingConnectionString, Core.BaseDAO.DBType.SQLite, false).SetPcAccountName(License.GetLicense().LicenseCode);
            }
        }

        /// <summary>
        /// Three outcomes. A folder that does not exist yet is selectable. An existing folder with
        /// a databook is selectable only if the access check on its user entity passes. An existing
        /// folder without a databook is refused with a message for a registered sub user and
        /// allowed otherwise. The out flag is set to false on entry.
        /// </summary>
        private bool selectableDataFolder(string dataFolderPath, out bool importOfflineDistributedScoringData)
        {
            importOfflineDistributedScoringData = false;
            var dataFolder = new DataFolderBL.DataFolder(dataFolderPath);
            if(dataFolder.FolderExists)
            {
                // 既存のものだった場合
                var databookPath = Path.Combine(dataFolder.FolderPath, "SCANNEDDATABOOK.SSDATA");
                if (File.Exists(databookPath))
                {
                    var scanneddatabookConnectionString = $"Data Source={ databookPath };Cache=Shared;PRAGMA journal_mode=WAL;";
                    return Accessibility.CheckAccessible(DataFolderUserEntity.GetDataFolderUserEntity(scanneddatabookConnectionString, Core.BaseDAO.DBType.SQLite, false), scanneddatabookConnectionString);
                }
                else if(License.GetLicense().IsRegistedLicense && License.GetLicense().User == User.sub)
                {
                    // The caption comes from the ApplicationDisplayName app setting, not from the
                    // display name this model was created with.
                    MessageBox.Show("サブユーザーは新規データを作成できません。\r\nデータ保存先を変更してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }
    }
}
