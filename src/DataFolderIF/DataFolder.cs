/*
 * Decides at startup whether the data-folder selection window must be shown, returning true as
 * soon as one check fails. It fails when no folder is configured, the folder is missing, no
 * database path is given, an existing database is rejected by Accessibility.CheckAccessible, or
 * the database is missing and a registered sub user would have to create it. The class also
 * exposes the configured folder path, read through DataFolderBL.DataFolder.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using DataFolderBL;
using CommonXDAO;
using Core;
using Definition;
using DigiRakuCore;
using Definition.License;

namespace DataFolderIF
{
    public class DataFolder
    {
        /// <summary>
        /// 起動時にデータフォルダ選択ボックスを表示すべきかどうか判定
        /// </summary>
        public static bool ShowsSelectDataFolderParentWindowOnStartup(string scannedDataFilePath)
        {
            //①Userconfig情報取得、データ保存先フォルダ設定がない場合はデータフォルダ選択ボックスを表示する
            if (!DataFolderBL.DataFolder.CheckIsSelected())
            {
                return true;
            }

            //②データの保存先フォルダの存在確認
            if (!new DataFolderBL.DataFolder().FolderExists)
            {
                //【メッセージ】
                System.Windows.MessageBox.Show("データの保存先フォルダが見つかりません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // A missing folder is reported with a message before the window is requested; an
                // unset folder at the step above is not.
                return true;
            }

            //③データ保存先フォルダ存在時はデータベースファイルの存在確認
            if (string.IsNullOrEmpty(scannedDataFilePath))
            {
                // An empty path is treated as needing a selection, not as a new database.
                return true;
            }
            if (File.Exists(scannedDataFilePath))
            {
                //存在する場合はデータ保存先DBのアクセス可能かどうか確認
                string scannedDataConnectionString = "Data Source=" + scannedDataFilePath + ";Cache=Shared;PRAGMA journal_mode=WAL;";
                if (!DataFolderIF.Accessibility.CheckAccessible(DataFolderUserEntity.GetDataFolderUserEntity(scannedDataConnectionString, Core.BaseDAO.DBType.SQLite, false), scannedDataConnectionString))
                {
                    return true;
                }
            }
            else
            {
                //存在しない場合は新規作成のチェック
                if (License.GetLicense().IsRegistedLicense && License.GetLicense().User == Definition.License.Enums.User.sub)
                {
                    System.Windows.MessageBox.Show("サブユーザーは新規データを作成できません。" + "\r\nデータ保存先を変更してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return true;
                }
            }

            // All checks passed, or a new database may be created, so startup continues without
            // the window.
            return false;
        }

        /// <summary>
        /// スキャンデータフォルダパスを取得する。
        /// </summary>
        /// <returns>スキャンデータフォルダパス</returns>
        public static string GetDataFolderPath()
        {
            DataFolderBL.DataFolder dataFolder = new DataFolderBL.DataFolder();
            return dataFolder.FolderPath;
        }
    }
}
