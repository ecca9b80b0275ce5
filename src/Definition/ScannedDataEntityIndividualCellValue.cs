/*
 * Loads and saves scanned data for a data unit whose cell values can be kept per license serial
 * number. The constructor opens one DAO and loads several things from it: the scanned data set,
 * max id numbers, an optional unit value collection, string conversion settings and the
 * correct-answer image file. After the DAO is closed, it builds the cell dictionaries from the
 * in-memory set. UpdateDataBase first writes added rows of three tables, then passes every table
 * to the DAO, routing ScannedDataCell rows by serial number and scoring group. It then saves unit
 * values and string conversion settings and recomputes max ids from the updated set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;

using CommonXDAO;
using Core;
using static Core.BaseDAO;

namespace Definition
{
    /// <summary>
    /// 個人ごとのセル読み取りの運用を行っている場合
    /// </summary>
    public class ScannedDataEntityIndividualCellValue : ScannedDataEntityUseDataUnit
    {
        /// <summary>
        /// License serial number from the constructor; when null or empty, ScannedDataCell rows are
        /// saved through SetConfirmedData like other tables instead of the per-user queries.
        /// </summary>
        private string userSerialNumber;

        /// <summary>
        /// When createUnitValueCollection is false, this constructor leaves unitValueColle
        /// unassigned.
        /// </summary>
        public ScannedDataEntityIndividualCellValue(
            string scannedDataConnectionString,
            long parentDataUnitID,
            DBType targetDBType,
            string licenseSerialNumber,
            bool isMainUser,
            bool isFrameLess,
            bool createUnitValueCollection = true)
        {
            connectionString = scannedDataConnectionString;
            this.targetDBType = targetDBType;
            this.parentDataUnitID = parentDataUnitID;
            this.userSerialNumber = licenseSerialNumber;
            this.isFrameLess = isFrameLess;

            using (CommonXDAO.ScannedDataDAO DAO =
                new CommonXDAO.ScannedDataDAO(scannedDataConnectionString, targetDBType, false))
            {

                // IndividualCellValueテーブルが削除されている場合があるので存在チェック
                if (string.IsNullOrEmpty(userSerialNumber) == false)
                {
                    DAO.CreateIndividualCellValueTable();
                }

                scannedDataSet = DAO.GetScannedDataSet(parentDataUnitID, licenseSerialNumber, isMainUser, isFrameLess, false);

                // Derived from the set just loaded, so it must follow GetScannedDataSet;
                // UpdateDataBase recomputes it after writing.
                maxIdNumbers = GetMaxIdNumbers(scannedDataSet, DAO);
                if (createUnitValueCollection == true)
                {
                    unitValueColle = new UnitValueCollection();
                    unitValueColle.LoadFromDB(DAO, parentDataUnitID);
                }
                StringConvertSettingTable =
                    DAO.GetStringConvertSettingByParentDataUnitID(parentDataUnitID);
                correctAnswerImageFile =
                    DAO.GetCorrctAnswerImageFileByParentDataUnitID(parentDataUnitID);
            }
            // Runs after the using block, so the dictionaries are built only from the in-memory
            // set with the DAO already disposed.
            CreateScannedDataCellDictionaryAndOriginalCellValueDictionary(scannedDataSet);
        }


        public override void UpdateDataBase(ScannedDataDAO dao)
        {
            // Part, MapMarkCategoryPart and OptionValue get a dedicated update only when
            // ContainAddRow reports added rows; AcceptChanges then marks their rows unchanged
            // before the loop below passes the same tables to SetConfirmedData.
            if (ContainAddRow(scannedDataSet.Tables["Part"]))
            {
                DataTable dataTab = scannedDataSet.Tables["Part"];
                UpdatePartTable(dataTab, dao);
                dataTab.AcceptChanges();
            }
            if (ContainAddRow(scannedDataSet.Tables["MapMarkCategoryPart"]))
            {
                DataTable dataTab = scannedDataSet.Tables["MapMarkCategoryPart"];
                UpdateMapMarkCategoryPartTable(dataTab, dao);
                dataTab.AcceptChanges();
            }
            if (ContainAddRow(scannedDataSet.Tables["OptionValue"]))
            {
                DataTable dataTab = scannedDataSet.Tables["OptionValue"];
                UpdateOptionValueTable(dataTab, dao);
                dataTab.AcceptChanges();
            }

            // Called before the table loop so any state changes it makes are part of what the loop
            // writes.
            ChangeCorrectStateForUpdateDataBase();

            foreach (DataTable dataTab in scannedDataSet.Tables)
            {
                switch (dataTab.TableName)
                {
                    case "ScannedDataCell":
                        // With no serial number, cells take the same SetConfirmedData path as
                        // other tables; otherwise rows are split between per-user and shared
                        // statements.
                        if (string.IsNullOrEmpty(userSerialNumber) == true)
                        {
                            dao.SetConfirmedData(dataTab);
                        }
                        else
                        {
                            SetConfirmedData_IndividualCellValueTable(dataTab, dao);
                        }
                        break;
                    // 内部的に使われているテーブルのため、更新出力しない（出力する値がない）
                    case "FrameLessLockSheetImageFileAll":
                        break;
                    // Every other table, including the three handled above, goes to
                    // SetConfirmedData.
                    default:
                        dao.SetConfirmedData(dataTab);
                        break;
                }
            }

            // Unit values and string conversion settings are written only after all tables have
            // been handled.
            UpdateDataBaseForUnitValue(dao);
            
            // 重要。
            // 更新後に以下を必ずしないと読み込んだ場所と差があり次回の更新処理が出来ない。
            dao.CommitStringConvertSetting(StringConvertSettingTable, parentDataUnitID);

            // 情報が増えるため、再度セットしないといけない
            // 重要
            maxIdNumbers = GetMaxIdNumbers(scannedDataSet, dao);
           
        }

        /// <summary>
        /// Builds every statement first and executes them together at the end, so a row state
        /// outside the listed cases throws ArgumentException before any statement runs.
        /// </summary>
        private void SetConfirmedData_IndividualCellValueTable(DataTable dt, ScannedDataDAO dao)
        {
            // 重要。登録失敗時に対応を行うことがプログラム上難しいという理由から
            // SQL文を実行までしている。

            IEnumerable<long> scoringGidList = 
                dao.GetGroupIDList_ScoringQuestion(this.parentDataUnitID); ;
            List<string> insertQueryList = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                switch (dr.RowState)
                {
                    case DataRowState.Detached:
                    case DataRowState.Added:
                    case DataRowState.Modified:
                        // Example: a row with groupID 7 in the scoring list becomes an individual
                        // insert-or-replace for this serial; groupID 8, not in the list, becomes a
                        // shared cell value insert-or-replace.
                        long ifoNum = Convert.ToInt64(dr["imageFileOrderNumber"]);
                        long gid = Convert.ToInt64(dr["groupID"]);
                        // Single quotes are doubled because the values go into SQL text built by
                        // the MakeQuery methods.
                        string cellValueInsert = dr["cellValue"].ToString().Replace("'", "''");
                        long cellState = Convert.ToInt64(dr["cellState"]);
                        if (scoringGidList.Contains(gid) == true)
                        {
                            string note;
                            // Tables without a note column contribute an empty note.
                            if (dt.Columns.Contains("note") == true)
                            {
                                note = dr["note"].ToString();
                            }
                            else
                            {
                                note = "";
                            }
                            note = note.Replace("'", "''");
                            // Both flags are passed as false for added, modified and detached
                            // rows.
                            bool setInOriginalTable = false;
                            bool isScoreCorrectSetting = false;
                            insertQueryList.Add(
                                dao.MakeQuery_InsertOrReplaceIndividualCellValue(
                                this.userSerialNumber,
                                ifoNum,
                                gid,
                                cellValueInsert,
                                cellState,
                                note,
                                setInOriginalTable,
                                isScoreCorrectSetting));
                        }
                        else
                        {
                            insertQueryList.Add(
                                dao.MakeQuery_InsertOrReplaceCellValue(
                                ifoNum, gid, cellValueInsert, cellState));
                        }
                        break;
                    // Unchanged rows are written only for scoring groups, so each unchanged
                    // scoring cell still gets a per-user row for this serial; unchanged
                    // non-scoring rows produce no statement.
                    case DataRowState.Unchanged:
                        long ifoNumU = Convert.ToInt64(dr["imageFileOrderNumber"]);
                        long gidU = Convert.ToInt64(dr["groupID"]);
                        string cellValueInsertU = dr["cellValue"].ToString().Replace("'", "''");
                        long cellStateU = Convert.ToInt64(dr["cellState"]);
                        if (scoringGidList.Contains(gidU) == true)
                        {
                            string note;
                            if (dt.Columns.Contains("note") == true)
                            {
                                note = dr["note"].ToString();
                            }
                            else
                            {
                                note = "";
                            }
                            note = note.Replace("'", "''");
                            // Unlike the branch above, this call omits the two flag arguments.
                            insertQueryList.Add(
                                dao.MakeQuery_InsertOrReplaceIndividualCellValue(
                                this.userSerialNumber,
                                ifoNumU,
                                gidU,
                                cellValueInsertU,
                                cellStateU,
                                note));
                        }
                        break;
                    // Deleted rows produce no statement, so deletions are not carried to the
                    // database here.
                    case DataRowState.Deleted:
                        // 何もしない                        
                        break;
                    default:
                        throw new ArgumentException();
                }
            }
            dao.ExecuteNonQuerys(insertQueryList); 

        }

    }
}
