/*
 * Moves scoring data between an administrator's data folder and offline scorers as zip archives,
 * in four steps: OutputData, ImportData, OutputResult, ImportResult. Each archive is assembled in
 * a fresh temporary work directory from a copy of the SQLite scanned-data file and the per-test
 * save folders, and that directory is removed in a finally block. After each DAO is disposed,
 * ClearAllPools is called so pooled connections release the SQLite file before it is zipped,
 * copied or deleted. Changes are found by comparing a scorer's cells with copy tables taken at
 * output time. ImportResult writes only those rows, in one transaction per result file, then
 * copies newer files and clears the scorer's working state.
 */
using CommonXDAO;
using Core;
using DataFolderIF;
using Definition;
using Definition.License;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;

namespace DigiRakuBL
{
    /// <summary>
    /// オフライン分散採点。管理者が採点者ごとの採点用データ（.dsor、中身はzip）を出力し、採点者がそれを取り込んで
    /// 採点し、採点結果（.zisp、中身はzip）を出力し、管理者がそれを取り込む。
    /// 採点用データには、データフォルダの読取データ（SCANNEDDATABOOK.SSDATA）と、対象テストの保存フォルダが入る。
    /// 読取データには出力時点の採点値の写し（ScannedDataCellCopy、IndividualCellValueCopy）を作っておき、
    /// 取り込みの際はその写しと違うところ（採点者が変えたところ）だけを管理者の読取データに書き込む。
    /// </summary>
    public class OfflineDistributedScoringBL
    {
        /// <summary>
        /// Name of the SQLite scanned-data file, found both at the data-folder root and at the root
        /// of every archive; all four steps locate it by this name.
        /// </summary>
        private const string SCANNED_DATA_FILE_NAME = "SCANNEDDATABOOK.SSDATA";
        /// <summary>
        /// Copied into the work directory only when an archive is built with withSettings true,
        /// that is, by OutputData.
        /// </summary>
        private const string READ_SETTING_FILE_NAME = "READSETTING.SSDATA";
        /// <summary>取り込んだ採点用データを置くフォルダ（データフォルダ直下）</summary>
        private const string OFFLINE_DATA_DIRECTORY_NAME = "オフライン分散採点データ";
        /// <summary>
        /// Appended to every archive name written by OutputData; ImportData does not check the
        /// extension of the file it receives.
        /// </summary>
        private const string OFFLINE_DATA_EXTENSION = ".dsor";

        #region データ出力

        /// <summary>
        /// 採点者ごとに採点用データを outputDirectoryPath へ出力し、採点者をオフライン採点中にする。
        /// </summary>
        /// <returns>1件も出力しなかった場合、または途中で閉じられた（キャンセルされた）場合 false</returns>
        public static bool OutputData(string outputDirectoryPath, string rootSaveDirectoryPath, IList<long> dataUnitIDList, IList<ScorerData> scorerDataList, Window owner, BackgroundWorkerCustom bgWorker)
        {
            // Returns before creating the output directory, so nothing is written and no scorer's
            // working state changes.
            if (scorerDataList == null || scorerDataList.Count == 0 || dataUnitIDList == null || dataUnitIDList.Count == 0)
            {
                return false;
            }

            // The administrator's license; its code goes into every archive's info row, and in PP
            // mode it is also passed to the working-state update.
            License license = License.GetLicense();
            string connectionString = CreateScannedDataConnectionString(Path.Combine(rootSaveDirectoryPath, SCANNED_DATA_FILE_NAME));
            // Taken once, so every archive produced in this run records the same output time.
            string outputDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

            // テストと、その上のデータユニット（科目・試験）は残す
            List<long> keepDataUnitIDList = new List<long>();
            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, BaseDAO.DBType.SQLite, false))
            {
                // For each selected test, walk up the parent chain and keep every ancestor.
                // Example: tests 12 and 13 both under 5, and 5 under 2, give [12, 5, 2] from 12.
                // The walk from 13 adds 13 and then stops at 5 because 5 is already listed. The
                // walk also stops at a non-positive id.
                foreach (long dataUnitID in dataUnitIDList)
                {
                    long id = dataUnitID;
                    while (id > 0 && !keepDataUnitIDList.Contains(id))
                    {
                        keepDataUnitIDList.Add(id);
                        id = dao.GetParentDataUnitID_forOfflineDistributedScoring(id);
                    }
                }
            }

            // No-op if the directory already exists.
            Directory.CreateDirectory(outputDirectoryPath);
            if (bgWorker != null)
            {
                // Progress runs from 0 to the number of scorers, with one step added per finished
                // archive.
                bgWorker.SetMaxValue(scorerDataList.Count);
            }

            int outputCount = 0;
            foreach (ScorerData scorerData in scorerDataList)
            {
                // Cancellation is checked only between scorers; archives already written and
                // scorers already marked as offline stay as they are.
                if (bgWorker != null && bgWorker.CancellationPending)
                {
                    return false;
                }

                // A separate work directory per scorer keeps each scorer's trimmed copy
                // independent of the others.
                string workDirectoryPath = CreateWorkDirectory();
                try
                {
                    // withSettings true adds the read-setting file and the custom sheet folder to
                    // the scanned data and test folders.
                    CopyDataFolder(rootSaveDirectoryPath, workDirectoryPath, dataUnitIDList, true);

                    string workConnectionString = CreateScannedDataConnectionString(Path.Combine(workDirectoryPath, SCANNED_DATA_FILE_NAME));
                    // Everything in this block runs against the work copy, so the administrator's
                    // own scanned-data file is not touched.
                    using (ScannedDataDAO dao = new ScannedDataDAO(workConnectionString, BaseDAO.DBType.SQLite, false))
                    {
                        // The keep list is the selected tests plus all their ancestors gathered
                        // above.
                        dao.DeleteDataUnit_forOfflineDistributedScoring(keepDataUnitIDList);
                        dao.CreateOfflineDistributedScoringDataInfoTable();
                        // Null codes and names are stored as "". ImportData later reads
                        // SUBUSERNAME and ImportResult reads SUBUSERID from the last info row.
                        dao.InsertOfflineDistributedScoringDataInfo_MainOutput(license.LicenseCode ?? "", scorerData.LicenseCode ?? "",
                            scorerData.DataFolderUserID.ToString(), scorerData.UserName ?? "", outputDate);
                        // 出力時点の採点値を写しておく（結果出力では写しと違うところだけを取り出す）
                        dao.CreateCopyTable_ScannedDataCell();
                        dao.CreateCopyTable_IndividualCellValue();
                    }
                    // Disposing the DAO can leave pooled connections holding the file; clearing
                    // them lets the zip step read the file and DeleteWorkDirectory remove it.
                    System.Data.SQLite.SQLiteConnection.ClearAllPools();

                    // The name is the normalized user name, "_", the user id and the extension;
                    // the id keeps two scorers with the same name from overwriting each other's
                    // archive.
                    string outputFilePath = Path.Combine(outputDirectoryPath,
                        Normalization.ToSafetyName(scorerData.UserName ?? "") + "_" + scorerData.DataFolderUserID + OFFLINE_DATA_EXTENSION);
                    ZipFileManager.ZipFileManager.SaveZip_Folder(workDirectoryPath, outputFilePath);
                }
                finally
                {
                    // Runs even if copying or zipping throws; the exception still propagates and
                    // ends the loop before this scorer is marked as offline.
                    DeleteWorkDirectory(workDirectoryPath);
                }

                // 採点者をオフライン採点中にする（結果の取り込みまで、他の作業から外れる）
                if (DigiRakuCore.LicenseForPP.IsLicenseForPP())
                {
                    // The working state is written to the administrator's file, not the work copy,
                    // and only after the archive exists. PP mode passes the administrator's
                    // license and the scorer's id; the other branch builds a License from the
                    // scorer's own code.
                    WorkingUserForDigitalScoring.UpdateWorkingState_OfflineScoring_PP(connectionString, BaseDAO.DBType.SQLite, license, scorerData.DataFolderUserID, dataUnitIDList);
                }
                else
                {
                    WorkingUserForDigitalScoring.UpdateWorkingState_OfflineScoring(connectionString, BaseDAO.DBType.SQLite, new License(scorerData.LicenseCode), dataUnitIDList);
                }

                outputCount++;
                if (bgWorker != null)
                {
                    bgWorker.ImageProgress_AddValue(1);
                }
            }

            // Each completed iteration increments outputCount, so after a full pass over the
            // non-empty list this is true.
            return outputCount > 0;
        }

        #endregion データ出力

        #region データインポート

        /// <summary>
        /// 採点用データ（.dsor）を rootSaveDirectoryPath\オフライン分散採点データ\(取り込み日時) へ展開し、
        /// オフライン分散採点データ一覧に登録する。
        /// </summary>
        /// <param name="dateTime">取り込み日時（フォルダ名と一覧の登録日時になる）</param>
        public static bool ImportData(string filePath, string rootSaveDirectoryPath, Window owner, DateTime dateTime)
        {
            string offlineDirectoryPath = Path.Combine(rootSaveDirectoryPath, OFFLINE_DATA_DIRECTORY_NAME);
            // Second-precision folder name. Two imports with the same dateTime map to the same
            // folder and are rejected by the check below.
            string folderName = dateTime.ToString("yyyyMMdd_HHmmss");
            string destDirectoryPath = Path.Combine(offlineDirectoryPath, folderName);
            // Checked before anything is created, so an existing import folder is never
            // overwritten.
            if (Directory.Exists(destDirectoryPath))
            {
                throw new IOException("同じ日時のオフライン分散採点データが既にあります。" + destDirectoryPath);
            }
            Directory.CreateDirectory(destDirectoryPath);

            string scorerName;
            List<string> testNameList = new List<string>();
            try
            {
                // Extracts straight into the destination; any failure inside this try deletes the
                // whole folder and rethrows.
                ZipFileManager.ZipFileManager.OpenZip(filePath, destDirectoryPath);

                string scannedDataFilePath = Path.Combine(destDirectoryPath, SCANNED_DATA_FILE_NAME);
                if (!File.Exists(scannedDataFilePath))
                {
                    throw new InvalidDataException("オフライン分散採点用データではありません。" + filePath);
                }
                string connectionString = CreateScannedDataConnectionString(scannedDataFilePath);
                using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, BaseDAO.DBType.SQLite, false))
                {
                    // A missing info table and an empty one are both rejected.
                    DataTable infoTable = dao.ExistTableOfflineDistributedScoringDataInfo() ? dao.GetOfflineDistributedScoringDataInfo() : null;
                    if (infoTable == null || infoTable.Rows.Count == 0)
                    {
                        throw new InvalidDataException("オフライン分散採点用データではありません。" + filePath);
                    }
                    // The last row returned supplies the name, so if the table holds several rows
                    // the most recently appended one wins.
                    scorerName = infoTable.Rows[infoTable.Rows.Count - 1]["SUBUSERNAME"].ToString();
                }
                // 一覧に出すテスト名：残されたデータユニットのうち、下にデータユニットのないもの
                using (DataUnitDAO dataUnitDAO = new DataUnitDAO(connectionString, BaseDAO.DBType.SQLite))
                using (DataTable dataUnitTable = dataUnitDAO.GetDataUnit())
                {
                    // A data unit is a leaf when its id appears in no row's PARENTID. Example:
                    // units 2 (parent 0), 5 (parent 2) and 12 (parent 5) give parentIDs {0, 2, 5},
                    // so only unit 12's name is listed. Ids are compared as strings.
                    HashSet<string> parentIDs = new HashSet<string>(dataUnitTable.AsEnumerable().Select(row => row["PARENTID"].ToString()));
                    foreach (DataRow row in dataUnitTable.Rows)
                    {
                        if (!parentIDs.Contains(row["DATAUNITID"].ToString()))
                        {
                            testNameList.Add(row["DATAUNITNAME"].ToString());
                        }
                    }
                }
                System.Data.SQLite.SQLiteConnection.ClearAllPools();
            }
            catch
            {
                // Pools are cleared before deleting so the extracted SQLite file is not held open.
                System.Data.SQLite.SQLiteConnection.ClearAllPools();
                DeleteWorkDirectory(destDirectoryPath);
                throw;
            }

            // folderName is stored so the list entry can locate the extracted folder; test names
            // are joined with the Japanese comma.
            SelectOfflineDistributedScoringDataFolderWindowModel.SetOfflineDistributedScoringXmlFile(dateTime, string.Join("、", testNameList), scorerName, folderName);
            return true;
        }

        #endregion データインポート

        #region 採点結果出力

        /// <summary>
        /// 採点者側：取り込んだ採点用データ（rootSaveDirectoryPath）の読取データと、dataUnitIDList のテストの保存フォルダを
        /// 採点結果ファイル（.zisp）にまとめる。
        /// </summary>
        /// <returns>採点者が変えたところが無く、出力するものがない場合 false</returns>
        public static bool OutputResult(string outputFilePath, string rootSaveDirectoryPath, Window owner, List<long> dataUnitIDList)
        {
            string connectionString = CreateScannedDataConnectionString(Path.Combine(rootSaveDirectoryPath, SCANNED_DATA_FILE_NAME));
            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, BaseDAO.DBType.SQLite, false))
            {
                // The info table is created only by OutputData, so without it the folder is not an
                // offline scoring copy.
                if (!dao.ExistTableOfflineDistributedScoringDataInfo())
                {
                    throw new InvalidOperationException("オフライン分散採点用データが選択されていません。");
                }
                // Both checks compare current values with the copy tables made at output; if
                // nothing changed, no file is written.
                if (dao.GetChangedScannedDataCell_forOfflineDistributedScoring().Rows.Count == 0
                    && dao.GetChangedIndividualCellValue_forOfflineDistributedScoring().Rows.Count == 0)
                {
                    return false;
                }
                // The sub-output row is appended before packing, so it travels inside the result
                // archive.
                dao.InsertOfflineDistributedScoringDataInfo_SubOutput(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            }
            System.Data.SQLite.SQLiteConnection.ClearAllPools();

            string workDirectoryPath = CreateWorkDirectory();
            try
            {
                // withSettings false: only the scanned-data file and the test save folders go back
                // to the administrator.
                CopyDataFolder(rootSaveDirectoryPath, workDirectoryPath, dataUnitIDList, false);
                if (File.Exists(outputFilePath))
                {
                    File.Delete(outputFilePath);
                }
                ZipFileManager.ZipFileManager.SaveZip_Folder(workDirectoryPath, outputFilePath);
            }
            finally
            {
                DeleteWorkDirectory(workDirectoryPath);
            }
            return true;
        }

        #endregion 採点結果出力

        #region 採点結果インポート

        /// <summary>
        /// 管理者側：採点結果ファイルごとに、採点者が変えた採点値を読取データへ書き込み（1ファイル1トランザクション）、
        /// 新しく作られた・更新されたファイル（添削の書き込み等）を保存フォルダへ写し、採点者のオフライン採点中を解く。
        /// </summary>
        /// <returns>途中で閉じられた（キャンセルされた）場合 false</returns>
        public static bool ImportResult(IList<string> importFilePathList, string rootSaveDirectoryPath, Window owner, BackgroundWorkerCustom bgWorker)
        {
            // The administrator's file, into which every result file is applied.
            string connectionString = CreateScannedDataConnectionString(Path.Combine(rootSaveDirectoryPath, SCANNED_DATA_FILE_NAME));
            if (bgWorker != null)
            {
                // Progress runs from 0 to the number of result files.
                bgWorker.SetMaxValue(importFilePathList.Count);
            }

            foreach (string importFilePath in importFilePathList)
            {
                // Checked between files only; results already applied remain committed.
                if (bgWorker != null && bgWorker.CancellationPending)
                {
                    return false;
                }

                string workDirectoryPath = CreateWorkDirectory();
                try
                {
                    ZipFileManager.ZipFileManager.OpenZip(importFilePath, workDirectoryPath);
                    string importScannedDataFilePath = Path.Combine(workDirectoryPath, SCANNED_DATA_FILE_NAME);
                    if (!File.Exists(importScannedDataFilePath))
                    {
                        throw new InvalidDataException("オフライン分散採点結果データではありません。" + importFilePath);
                    }

                    DataTable changedCellTable;
                    DataTable changedIndividualTable;
                    long subUserID;
                    using (ScannedDataDAO importDAO = new ScannedDataDAO(CreateScannedDataConnectionString(importScannedDataFilePath), BaseDAO.DBType.SQLite, false))
                    {
                        DataTable infoTable = importDAO.ExistTableOfflineDistributedScoringDataInfo() ? importDAO.GetOfflineDistributedScoringDataInfo() : null;
                        if (infoTable == null || infoTable.Rows.Count == 0)
                        {
                            throw new InvalidDataException("オフライン分散採点結果データではありません。" + importFilePath);
                        }
                        subUserID = Convert.ToInt64(infoTable.Rows[infoTable.Rows.Count - 1]["SUBUSERID"]);
                        // Changes are read from the archived file by comparing its cells with the
                        // copy tables inside that same file. The administrator's current values
                        // play no part in deciding what changed.
                        changedCellTable = importDAO.GetChangedScannedDataCell_forOfflineDistributedScoring();
                        changedIndividualTable = importDAO.GetChangedIndividualCellValue_forOfflineDistributedScoring();
                    }
                    // Releases the imported file before the administrator's file is written and
                    // before the work directory is deleted.
                    System.Data.SQLite.SQLiteConnection.ClearAllPools();

                    // Order matters: cells, then files, then working state. If the cell write
                    // throws, it is rolled back, no files are copied, the scorer stays offline and
                    // the loop ends.
                    ApplyChangedCells(connectionString, changedCellTable, changedIndividualTable);
                    CopyNewerFiles(workDirectoryPath, rootSaveDirectoryPath);

                    // 採点者のオフライン採点中を解く
                    using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, BaseDAO.DBType.SQLite, false))
                    {
                        // Runs against the administrator's file, using the scorer id read from the
                        // result's last info row.
                        DataFolderBL.WorkingUser.RemoveWorkingUser(dao, subUserID);
                    }
                }
                finally
                {
                    DeleteWorkDirectory(workDirectoryPath);
                }

                if (bgWorker != null)
                {
                    bgWorker.ImageProgress_AddValue(1);
                }
            }
            return true;
        }

        /// <summary>
        /// 変えられた採点値を読取データへ書き込む（あれば更新、なければ追加）。すべて書けたときだけ確定する。
        /// </summary>
        private static void ApplyChangedCells(string connectionString, DataTable changedCellTable, DataTable changedIndividualTable)
        {
            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, BaseDAO.DBType.SQLite, false))
            {
                // Existing keys are loaded once, before the transaction. Tuple equality compares
                // values, so a lookup matches any row with the same image order number and group.
                HashSet<Tuple<long, long>> existCells = new HashSet<Tuple<long, long>>(dao.GetScannedDataCell().AsEnumerable()
                    .Select(row => Tuple.Create(Convert.ToInt64(row["imageFileOrderNumber"]), Convert.ToInt64(row["groupID"]))));

                // Opened explicitly so the transaction and every write below share one connection.
                dao.ConnectionOpen();
                try
                {
                    dao.BeginTransaction();
                    try
                    {
                        foreach (DataRow row in changedCellTable.Rows)
                        {
                            string cellValue = row["cellValue"].ToString();
                            // A DBNull state is written as 0.
                            long cellState = row["cellState"] == DBNull.Value ? 0 : Convert.ToInt64(row["cellState"]);
                            long imageFileOrderNumber = Convert.ToInt64(row["imageFileOrderNumber"]);
                            long groupID = Convert.ToInt64(row["groupID"]);
                            if (existCells.Contains(Tuple.Create(imageFileOrderNumber, groupID)))
                            {
                                dao.UpdateScannedDataCell_forOfflineDistributedScoring_TransactionNotCommit(cellValue, cellState, imageFileOrderNumber, groupID);
                            }
                            else
                            {
                                dao.InsertScannedDataCell_forOfflineDistributedScoring_TransactionNotCommit(cellValue, cellState, imageFileOrderNumber, groupID);
                            }
                        }
                        foreach (DataRow row in changedIndividualTable.Rows)
                        {
                            string cellValue = row["cellValue"].ToString();
                            long cellState = row["cellState"] == DBNull.Value ? 0 : Convert.ToInt64(row["cellState"]);
                            string note = row["note"].ToString();
                            string merged = row["merged"].ToString();
                            string adopted = row["adopted"].ToString();
                            long imageFileOrderNumber = Convert.ToInt64(row["imageFileOrderNumber"]);
                            long groupID = Convert.ToInt64(row["groupID"]);
                            string userSerialNumber = row["userSerialNumber"].ToString();
                            // Unlike the cell rows, each individual value is looked up by a count
                            // query keyed on user serial number, image order number and group.
                            if (dao.GetCountIndividualCellValue(userSerialNumber, imageFileOrderNumber, groupID) > 0)
                            {
                                dao.UpdateIndividualDataCell_forOfflineDistributedScoring_TransactionNotCommit(cellValue, cellState, note, merged, adopted, imageFileOrderNumber, groupID, userSerialNumber);
                            }
                            else
                            {
                                dao.InsertIndividualDataCell_forOfflineDistributedScoring_TransactionNotCommit(cellValue, cellState, note, merged, adopted, imageFileOrderNumber, groupID, userSerialNumber);
                            }
                        }
                        // Committed only after every row of both tables has been written.
                        dao.TransactionCommit();
                    }
                    catch
                    {
                        // Any failure undoes this file's writes and rethrows, which stops
                        // ImportResult.
                        dao.TransactionRollback();
                        throw;
                    }
                }
                finally
                {
                    // Closed whether the commit succeeded or the rollback ran.
                    dao.ConnectionClose();
                }
            }
        }

        #endregion 採点結果インポート

        #region ファイル操作

        /// <summary>
        /// データフォルダの読取データ（と、あれば読取設定・カスタム用紙）と、テストごとの保存フォルダを写す。
        /// </summary>
        private static void CopyDataFolder(string rootSaveDirectoryPath, string destDirectoryPath, IEnumerable<long> dataUnitIDList, bool withSettings)
        {
            // Copies without overwrite, so the destination must not already hold the file; callers
            // pass a fresh work directory.
            File.Copy(Path.Combine(rootSaveDirectoryPath, SCANNED_DATA_FILE_NAME), Path.Combine(destDirectoryPath, SCANNED_DATA_FILE_NAME));
            if (withSettings)
            {
                string readSettingFilePath = Path.Combine(rootSaveDirectoryPath, READ_SETTING_FILE_NAME);
                if (File.Exists(readSettingFilePath))
                {
                    File.Copy(readSettingFilePath, Path.Combine(destDirectoryPath, READ_SETTING_FILE_NAME));
                }
                // An empty setting skips the custom sheet folder.
                string customSheetDirectoryName = ConfigControler.GetAppConfigValue("CustomSheetDirectoryName", "");
                if (!string.IsNullOrEmpty(customSheetDirectoryName))
                {
                    CopyDirectory(Path.Combine(rootSaveDirectoryPath, customSheetDirectoryName), Path.Combine(destDirectoryPath, customSheetDirectoryName));
                }
            }
            // Path.Combine ignores an empty segment, so with no setting the test folders sit
            // directly under the root.
            string currentSaveDirectoryName = ConfigControler.GetAppConfigValue("CurrentSaveDirectoryName", "");
            foreach (long dataUnitID in dataUnitIDList)
            {
                // A test without a save folder is skipped, because CopyDirectory returns when the
                // source is missing.
                CopyDirectory(Path.Combine(rootSaveDirectoryPath, currentSaveDirectoryName, dataUnitID.ToString()),
                    Path.Combine(destDirectoryPath, currentSaveDirectoryName, dataUnitID.ToString()));
            }
        }

        /// <summary>
        /// Recursive copy that creates destination folders, overwrites existing files and does
        /// nothing when the source is absent.
        /// </summary>
        private static void CopyDirectory(string sourceDirectoryPath, string destDirectoryPath)
        {
            if (!Directory.Exists(sourceDirectoryPath))
            {
                return;
            }
            Directory.CreateDirectory(destDirectoryPath);
            foreach (string filePath in Directory.GetFiles(sourceDirectoryPath))
            {
                File.Copy(filePath, Path.Combine(destDirectoryPath, Path.GetFileName(filePath)), true);
            }
            foreach (string directoryPath in Directory.GetDirectories(sourceDirectoryPath))
            {
                CopyDirectory(directoryPath, Path.Combine(destDirectoryPath, Path.GetFileName(directoryPath)));
            }
        }

        /// <summary>
        /// 採点結果の保存フォルダから、管理者側に無いファイルと管理者側より新しいファイルだけを写す
        /// （読取データそのものは写さない）。
        /// </summary>
        private static void CopyNewerFiles(string sourceRootDirectoryPath, string destRootDirectoryPath)
        {
            // Only the save-folder subtree is walked, so the scanned-data file at the archive root
            // is never copied over the administrator's.
            string currentSaveDirectoryName = ConfigControler.GetAppConfigValue("CurrentSaveDirectoryName", "");
            string sourceDirectoryPath = Path.Combine(sourceRootDirectoryPath, currentSaveDirectoryName);
            if (!Directory.Exists(sourceDirectoryPath))
            {
                return;
            }
            foreach (string sourceFilePath in Directory.GetFiles(sourceDirectoryPath, "*", SearchOption.AllDirectories))
            {
                // Relative path with leading separators trimmed. Example: work\S\12\a.png, with
                // save folder name S, becomes 12\a.png and is written to root\S\12\a.png.
                string destFilePath = Path.Combine(destRootDirectoryPath, currentSaveDirectoryName, sourceFilePath.Substring(sourceDirectoryPath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                // Copies when the file is missing or strictly newer by UTC last-write time; equal
                // or older files are left alone.
                if (!File.Exists(destFilePath) || File.GetLastWriteTimeUtc(sourceFilePath) > File.GetLastWriteTimeUtc(destFilePath))
                {
                    // Creates any new subfolders the result introduced.
                    Directory.CreateDirectory(Path.GetDirectoryName(destFilePath));
                    File.Copy(sourceFilePath, destFilePath, true);
                }
            }
        }

        private static string CreateWorkDirectory()
        {
            // GUID "N" format gives 32 hex digits without hyphens, so each call gets its own
            // folder under the user config temp directory.
            string workDirectoryPath = Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "temp", "offline_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workDirectoryPath);
            return workDirectoryPath;
        }

        private static void DeleteWorkDirectory(string workDirectoryPath)
        {
            try
            {
                if (Directory.Exists(workDirectoryPath))
                {
                    // Read-only attributes are cleared first so the recursive delete can remove
                    // read-only files.
                    FileControler.RemoveAttribute_Readonly(workDirectoryPath);
                    Directory.Delete(workDirectoryPath, true);
                }
            }
            catch (IOException)
            {
                // 作業フォルダが消せなくても処理の結果は変わらない
            }
        }

        private static string CreateScannedDataConnectionString(string scannedDataFilePath)
        {
            return "Data Source=" + scannedDataFilePath + ";Cache=Shared;PRAGMA journal_mode=WAL;";
        }

        #endregion ファイル操作
    }
}
