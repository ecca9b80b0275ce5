/*
 * Merges one user's online distributed-scoring results from a separate SQLite file into the shared
 * SCANNEDDATABOOK.SSDATA database under the root save folder. It also supplies helpers that build
 * the SQLite connection string, locate a merge file and create the copy tables. OnLineImportResult
 * marks the import folder's user as merging and copies the main database into a timestamped temp
 * folder. It then reads the changed scanned-cell and individual-cell rows from the import file and
 * writes them into the main database inside one transaction. Whether the merge succeeds or throws,
 * the working state is then set to exit and the temp folder removed, and any failure in that
 * cleanup is logged rather than raised.
 */
using CommonXDAO;
using Core;
using Definition.License;
using Definition.QuestionSetting;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using DataFolderIF;
using static Definition.Enums;

namespace DigiRakuBL
{
    public class OnlineDistributedScoringBL
    {
        /// <summary>
        /// Returns true only when the merge completes; any failure inside the main try propagates
        /// to the caller as an exception after the cleanup in the outer finally has run.
        /// </summary>
        public static bool OnLineImportResult(string importFilePath, string rootSaveDirectoryPath, Window owner, long dataUnitID)
        {
            License.GetLicense();

            List<Tuple<DateTime, DataTable, string>> importResultInfo_list = new List<Tuple<DateTime, DataTable, string>>();

            //各問題用スキャン済みデータDBファイルにデータを取り込む
            string ssDbFilePath = System.IO.Path.Combine(rootSaveDirectoryPath, "SCANNEDDATABOOK.SSDATA");
            // The main database and the import file both go through the same connection-string
            // builder, so both are opened with the same cache and journal settings.
            string ssDbConnectionString = CreateScannedDataConnectionString(ssDbFilePath);
            //一時フォルダ
            string work_directoryPath = System.IO.Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "temp", DateTime.Now.ToString("yyyyMMdd_HHmmss"));

            // The folder ID is the second underscore-separated part of the file name, e.g.
            // "7_42_x" gives 42. A name with fewer parts or a non-numeric part throws here, before
            // the temp folder exists and before any working state is written.
            long importFolderID = Convert.ToInt64(System.IO.Path.GetFileName(importFilePath).Split('_')[1]);
            // The timestamp in the path, down to seconds, keeps separate runs in separate folders;
            // the outer finally deletes this folder again.
            Directory.CreateDirectory(work_directoryPath);
            //データ取込
            try
            {
                //状態を取り込み中にする
                WorkingUserForDigitalScoring.UpdateOnlineSetUserIDWorkingState(ssDbConnectionString, BaseDAO.DBType.SQLite, importFolderID, WorkingStateOnline.onlineMerging, dataUnitID);
                //バックアップ
                string backupFolderPath = System.IO.Path.Combine(work_directoryPath, "backup");
                // The copy sits inside the work folder, so it lasts only until the outer finally
                // deletes that folder.
                Directory.CreateDirectory(backupFolderPath);
                File.Copy(ssDbFilePath, System.IO.Path.Combine(backupFolderPath, "SCANNEDDATABOOK.SSDATA"));

                List<License> importible_licenses = new List<License>();
                List<long> not_importible_image_file_ids = new List<long>();

                // The main database is written through one connection and one transaction, so all
                // cell updates below reach the database together at the commit.
                using (ScannedDataDAO default_dao = new ScannedDataDAO(ssDbConnectionString, BaseDAO.DBType.SQLite, false))
                {
                    default_dao.ConnectionOpen();
                    try
                    {
                        // The import file is opened only after this transaction starts and is
                        // disposed before any write, so it is read-only for the merge.
                        default_dao.BeginTransaction();

                        //書き込まれた情報をインポートする
                        DataTable clear_table;
                        DataTable indi_table;
                        // Path.Combine returns importFilePath unchanged when it is already rooted;
                        // a relative path is resolved under the root save folder.
                        using (ScannedDataDAO import_dao = new ScannedDataDAO(CreateScannedDataConnectionString(System.IO.Path.Combine(rootSaveDirectoryPath, importFilePath)), BaseDAO.DBType.SQLite, false))
                        {
                            //読み込み用のテーブル
                            clear_table = import_dao.GetChangedScannedDataCell_forOnlineDistributedScoring();
                            indi_table = import_dao.GetChangedIndividualCellValue_forOnlineDistributedScoring();
                        }

                        // Shared scanned cells are matched by image order number and group ID, and
                        // each one is overwritten with the imported value and state.
                        foreach (DataRow row in clear_table.Rows)
                        {
                            string cellValue = row["cellValue"].ToString();
                            long cellState = Convert.ToInt64(row["cellState"]);
                            long imageFileOrderNumber = Convert.ToInt64(row["imageFileOrderNumber"]);
                            long groupId = Convert.ToInt64(row["groupID"]);
                            default_dao.UpdateScannedDataCell_forOnlineDistributedScoring_TransactionNotCommit(
                                cellValue, cellState, imageFileOrderNumber, groupId);
                        }
                        // Individual cells are keyed by user serial number, image order number and
                        // group ID. Each row is updated when that key already has a row and
                        // inserted otherwise, so an import adds new rows without duplicating
                        // existing ones.
                        foreach (DataRow row in indi_table.Rows)
                        {
                            string cellValue = row["cellValue"].ToString();
                            long cellState = Convert.ToInt64(row["cellState"]);
                            string note = row["note"].ToString();
                            string merged = row["merged"].ToString();
                            string adopted = row["adopted"].ToString();
                            long imageFileOrderNumber = Convert.ToInt64(row["imageFileOrderNumber"]);
                            long groupId = Convert.ToInt64(row["groupID"]);
                            string userSerialNumber = row["userSerialNumber"].ToString();

                            if (default_dao.GetCountIndividualCellValue(userSerialNumber, imageFileOrderNumber, groupId) > 0)
                            {
                                default_dao.UpdateIndividualDataCell_forOnlineDistributedScoring_TransactionNotCommit(
                                    cellValue, cellState, note, merged, adopted, imageFileOrderNumber, groupId, userSerialNumber);
                            }
                            else
                            {
                                default_dao.InsertIndividualDataCell_forOnlineDistributedScoring_TransactionNotCommit(
                                    cellValue, cellState, note, merged, adopted, imageFileOrderNumber, groupId, userSerialNumber);
                            }
                        }

                        // The commit is reached only after every row from both tables has been
                        // applied; an exception in any row skips it.
                        default_dao.TransactionCommit();
                    }
                    catch
                    {
                        // The exception is rethrown unchanged; only the finally below adds
                        // behaviour, closing the connection on both paths.
                        throw;
                    }
                    finally
                    {
                        default_dao.ConnectionClose();
                    }
                }

            }
            finally
            {
                //ワーキングユーザから削除
                try
                {
                    // The working state is reset to exit even after a failed merge, so the user is
                    // not left marked as merging.
                    WorkingUserForDigitalScoring.UpdateOnlineSetUserIDWorkingState(ssDbConnectionString, BaseDAO.DBType.SQLite, importFolderID, WorkingStateOnline.exit, dataUnitID);
                    //作業フォルダを削除
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(work_directoryPath, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.DeletePermanently);

                }
                catch (Exception ex)
                {
                    // The log goes under the configured RootSaveDirectoryPath, or under the
                    // desktop when that setting is null or points to a missing folder.
                    string logDirPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

                    if (logDirPath == null || !Directory.Exists(logDirPath))
                    {
                        //デフォルトのフォルダ
                        logDirPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    }

                    logDirPath = Path.Combine(logDirPath, "Log");
                    //ユーザーがエラーを消す一助になればと通知
                    OutputException.OutputExceptionFile(ex, logDirPath,true);
                }

            }

            // Reached only when the main try completes; cleanup errors are logged in the catch
            // above and do not change this result.
            return true;
        }


        /// <summary>
        /// 読み取りデータを操作するデータベース接続文字列生成
        /// </summary>
        /// <param name="ScannedDataFilePath"></param>
        /// <returns></returns>
        private static string CreateScannedDataConnectionString(string ScannedDataFilePath)
        {
            // Builds the SQLite connection string by appending the file path, a shared cache
            // option and a WAL journal-mode option; the path is inserted as given, without
            // quoting.
            return "Data Source=" + ScannedDataFilePath + ";Cache=Shared;PRAGMA journal_mode=WAL;";
        }

        /// <summary>
        /// 同時並行採点の統合に使用するファイルのパスを返す
        /// </summary>
        /// <param name="dataUnitID"></param>
        /// <param name="dataFolderUserID"></param>
        /// <param name="rootSaveDirectoryPath"></param>
        /// <returns></returns>
        public static string GetMergeFileCheck(long dataUnitID, string dataFolderUserID, string rootSaveDirectoryPath)
        {
                // The lookup key joins the two IDs with an underscore, e.g. 5 and "u1" give
                // "5_u1".
                return QuestionSettingEntityWithScorer.GetOlineScoringDbFile(dataUnitID + "_" + dataFolderUserID, rootSaveDirectoryPath,false);
        }

        /// <summary>
        /// Adds the two copy tables used for online scoring to the database named by the connection
        /// string; the DAO is disposed right after.
        /// </summary>
        public static void CreateOnlineData(string connectionString)
        {
            using (ScannedDataDAO default_dao = new ScannedDataDAO(connectionString, BaseDAO.DBType.SQLite, false))
            {
                //コピー先にテーブルの作成
                default_dao.CreateCopyTable_OnlineScoringScannedDataCell();
                default_dao.CreateCopyTable_OnlineScoringIndividualCellValue();
            }
        }
    }
}
