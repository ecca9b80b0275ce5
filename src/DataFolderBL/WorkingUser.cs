/*
 * Tracks which data-folder users are working and in what state, over a working-user table and an
 * online working-user table that are read and saved through ScannedDataDAO, plus their joins with
 * the data-folder user table. Each entry is soft-deleted: ISDELETED holds "True" or "False" as
 * text, so every query first drops rows where bool.Parse gives true. Writers load a whole table,
 * change or add rows in memory and pass the table back to the DAO to save it. Readers filter the
 * join by license code, or by user ID for LicenseForPP licenses. The display builders rename
 * columns to Japanese headers, remove the caller's own rows and add a label column for each state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using static Definition.Enums;
using CommonXDAO;
using Definition.License;
using DigiRakuCore;
using System.Windows.Forms;

namespace DataFolderBL
{
   public class WorkingUser
   {
        /// <summary>
        /// Removes the current user's live rows from a display table, matching LicenseForPP
        /// licenses by Authority.UserID against DATAFOLDERUSERID and other licenses by license
        /// code. Delete only marks each row; AcceptChanges then takes the marked rows out of Rows,
        /// so the caller's loop that reads row["作業"] never reaches a deleted row, whose fields
        /// would throw.
        /// </summary>
        private static void removeUserFromDisplayDt(ref DataTable displayDt, Definition.License.License userLicense)
        {
            IEnumerable<DataRow> dataFoldersInCurrentUser;

            if(userLicense is DigiRakuCore.LicenseForPP)
            {
                var userID = (userLicense as DigiRakuCore.LicenseForPP).Authority.UserID;
                dataFoldersInCurrentUser = displayDt.AsEnumerable().Where(row => !bool.Parse(row.Field<string>("ISDELETED"))).Where(row => Convert.ToInt64(row["DATAFOLDERUSERID"]) == userID);
            }
            else
            {
                dataFoldersInCurrentUser = displayDt.AsEnumerable().Where(row => !bool.Parse(row.Field<string>("ISDELETED"))).Where(row => row.Field<string>("DATAFOLDERUSERLICENSECODE") == userLicense.LicenseCode);
            }
            
            foreach (DataRow row in dataFoldersInCurrentUser)
            {
                row.Delete();
            }
            displayDt.AcceptChanges();
        }

        /// <summary>
        /// Builds the grid table of working users from the join. The renames come before
        /// removeUserFromDisplayDt, which is fine because it only reads columns that keep their
        /// names. Afterwards the state sits under 作業, not WORKINGSTATE, and any state without a
        /// label makes GetWorkingStateDisplayName throw out of this loop.
        /// </summary>
        public static DataTable GetWorkingUserDtForDisplay(ScannedDataDAO dao, Definition.License.License userLicense)
        {
            DataTable result = dao.GetWorkingUserJoinDataFolderUserDt();

            result.Columns["WORKINGSTATE"].ColumnName = "作業";
            result.Columns["WORKINGUSERLASTACCESSTIME"].ColumnName = "最終更新時刻";
            result.Columns["WORKINGSTARTTIME"].ColumnName = "作業開始時刻";
            result.Columns["DATAFOLDERUSERNAME"].ColumnName = "ユーザー";

            // Only a registered license has its own rows hidden; with any other license every live
            // and deleted row of the join is kept.
            if(userLicense.IsRegistedLicense)
            {
                removeUserFromDisplayDt(ref result, userLicense);
            }

            result.Columns.Add("作業内容", typeof(string));

            foreach (DataRow row in result.Rows)
            {
                // WORKINGSTATE is unboxed straight to long, so the column must hold Int64; the
                // removal methods store -1 there, which is WorkingState.exit, shown as 終了.
                var workingState = (WorkingState)(long)row["作業"];
                row["作業内容"] = GetWorkingStateDisplayName(workingState);
            }

            return result;
        }

        /// <summary>
        /// Same steps as GetWorkingUserDtForDisplay, but reads the DAO's distinct version of the
        /// join.
        /// </summary>
        public static DataTable GetWorkingUserDtForDisplay_Distinct(ScannedDataDAO dao, Definition.License.License userLicense)
        {
            DataTable result = dao.GetWorkingUserJoinDataFolderUserDtDistinct();

            result.Columns["WORKINGSTATE"].ColumnName = "作業";
            result.Columns["WORKINGUSERLASTACCESSTIME"].ColumnName = "最終更新時刻";
            result.Columns["WORKINGSTARTTIME"].ColumnName = "作業開始時刻";
            result.Columns["DATAFOLDERUSERNAME"].ColumnName = "ユーザー";

            if (userLicense.IsRegistedLicense)
            {
                removeUserFromDisplayDt(ref result, userLicense);
            }

            result.Columns.Add("作業内容", typeof(string));

            foreach (DataRow row in result.Rows)
            {
                var workingState = (WorkingState)(long)row["作業"];
                row["作業内容"] = GetWorkingStateDisplayName(workingState);
            }

            return result;
        }

        /// <summary>
        /// Counts the rows of the lazy query from selectWorkingUser; the join is read once per
        /// call.
        /// </summary>
        public static bool ExistsWorkingUser(ScannedDataDAO dao, Definition.License.License userLicense)
        {
            return selectWorkingUser(dao, userLicense).Count() > 0;
        }

        public static bool ExistsWorkingUser_PP(ScannedDataDAO dao, long userID)
        {
            return selectWorkingUser_PP(dao, userID).Count() > 0;
        }

        public static bool ExistsWorkingUserOnline_PP(ScannedDataDAO dao, long userID, long dataUnitId)
        {
            return selectOlineWorkingUser_PP(dao, userID, dataUnitId).Count() > 0;
        }

        /// <summary>
        /// The join is fetched when this method is called, but the filters run only when the result
        /// is enumerated, so a bad ISDELETED value throws at that point and not here.
        /// </summary>
        public static IEnumerable<DataRow> selectWorkingUser(ScannedDataDAO dao, Definition.License.License userLicense)
        {
            return dao.GetWorkingUserJoinDataFolderUserDt()
                .AsEnumerable()
                .Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
                .Where(row => row.Field<string>("DATAFOLDERUSERLICENSECODE") == userLicense.LicenseCode);
        }

        /// <summary>
        /// Matches on DATAFOLDERUSERID through Convert.ToInt64, so the column's numeric type in the
        /// join need not be Int64.
        /// </summary>
        public static IEnumerable<DataRow> selectWorkingUser_PP(ScannedDataDAO dao, long userID)
        {
            return dao.GetWorkingUserJoinDataFolderUserDt()
                .AsEnumerable()
                .Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
                .Where(row => Convert.ToInt64(row["DATAFOLDERUSERID"]) == userID);
        }

        /// <summary>
        /// Returns every non-deleted row of the online join, with no filter on user or data unit.
        /// </summary>
        public static IEnumerable<DataRow> selectOlineWorkingUser_PP(ScannedDataDAO dao, Definition.License.License userLicense)
        {
            return dao.GetOnlineWorkingUserJoinDataFolderUserDt()
                .AsEnumerable()
                .Where(row => !bool.Parse(row.Field<string>("ISDELETED")));
        }

        /// <summary>
        /// A row must match both the user and the data unit; the same user working on another unit
        /// does not count.
        /// </summary>
        public static IEnumerable<DataRow> selectOlineWorkingUser_PP(ScannedDataDAO dao, long userID, long dataunitId)
        {
            return dao.GetOnlineWorkingUserJoinDataFolderUserDt()
                .AsEnumerable()
                .Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
                .Where(row => Convert.ToInt64(row["DATAFOLDERUSERID"]) == userID)
                .Where(row => Convert.ToInt64(row["WORKINGDATAUNITID"]) == dataunitId);
        }

        /// <summary>
        /// Takes the next ID as the table's current maximum plus one, e.g. a maximum of 41 gives
        /// 42.
        /// </summary>
        private static long createNewWorkingUserID(ScannedDataDAO dao)
        {
            return dao.GetMaxWorkingUserID() + 1;
        }

        private static long createNewOnlineWorkingUserID(ScannedDataDAO dao)
        {
            return dao.GetMaxOnlineWorkingUserID() + 1;
        }


        /// <summary>
        /// Resolves the license code to a data-folder user ID, then inserts through the ID
        /// overload.
        /// </summary>
        public static void InsertWorkingUser(ScannedDataDAO dao, Definition.License.License userLicense, WorkingState workingState, long dataunitID)
        {
            long dataFolderUserID = dao.GetDataFolderUserID(userLicense.LicenseCode);
            InsertWorkingUser(dao, dataFolderUserID, workingState, dataunitID);
        }

        /// <summary>
        /// Adds one row to the table from GetWorkingUserDt and saves the table with
        /// UpdateWorkingUser. The ID comes from createNewWorkingUserID, so this call must finish
        /// before another insert reads the maximum.
        /// </summary>
        public static void InsertWorkingUser(ScannedDataDAO dao, long dataFolderUserID, WorkingState workingState, long dataunitID)
        {
            long workingUserID = createNewWorkingUserID(dao);

            DataTable newDt = dao.GetWorkingUserDt();

            DataRow newRow = newDt.NewRow();
            newRow["WORKINGUSERID"] = workingUserID;
            newRow["DATAFOLDERUSERID"] = dataFolderUserID;
            newRow["WORKINGSTATE"] = (long)workingState;
            // Times are stored as text in a fixed-width, zero-padded local format, so string order
            // matches time order.
            newRow["WORKINGUSERLASTACCESSTIME"] = DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒");
            newRow["WORKINGSTARTTIME"] = DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒");
            // Stored as "False" so that the bool.Parse filters elsewhere read the row as live.
            newRow["ISDELETED"] = false.ToString();
            newRow["WORKINGDATAUNITID"] = dataunitID;

            newDt.Rows.Add(newRow);

            dao.UpdateWorkingUser(newDt);
        }

        /// <summary>
        /// Same as InsertWorkingUser, but for the online table: the ID comes from the online
        /// maximum and the row is saved with UpdateWorkingUserOnline.
        /// </summary>
        public static void InsertOnlineWorkingUser(ScannedDataDAO dao, long dataFolderUserID, WorkingStateOnline workingState, long dataunitID)
        {
            long workingUserID = createNewOnlineWorkingUserID(dao);

            DataTable newDt = dao.GetWorkingUserOnlineDt();

            DataRow newRow = newDt.NewRow();
            newRow["WORKINGUSERID"] = workingUserID;
            newRow["DATAFOLDERUSERID"] = dataFolderUserID;
            newRow["WORKINGSTATE"] = (long)workingState;
            newRow["WORKINGUSERLASTACCESSTIME"] = DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒");
            newRow["WORKINGSTARTTIME"] = DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒");
            newRow["ISDELETED"] = false.ToString();
            newRow["WORKINGDATAUNITID"] = dataunitID;

            newDt.Rows.Add(newRow);

            dao.UpdateWorkingUserOnline(newDt);
        }

        public static void UpdateWorkingUser(ScannedDataDAO dao, Definition.License.License userLicense, WorkingState workingState, long dataunitID)
        {
            long dataFolderUserID = dao.GetDataFolderUserID(userLicense.LicenseCode);
            UpdateWorkingUser(dao, dataFolderUserID, workingState, dataunitID);
        }

        /// <summary>
        /// Changes every live row of the user, which may be several, and saves the whole table; if
        /// none match, the table is saved unchanged. Field&lt;long&gt; needs DATAFOLDERUSERID to be
        /// Int64 in this table.
        /// </summary>
        public static void UpdateWorkingUser(ScannedDataDAO dao, long dataFolderUserID, WorkingState workingState, long dataunitID)
        {
            DataTable newDt = dao.GetWorkingUserDt();

            foreach (var row in newDt.AsEnumerable().Where(row => !bool.Parse(row.Field<string>("ISDELETED"))).Where(row => row.Field<long>("DATAFOLDERUSERID") == dataFolderUserID))
            {
                row["WORKINGSTATE"] = (long)workingState;
                row["WORKINGUSERLASTACCESSTIME"] = DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒");
                row["WORKINGDATAUNITID"] = dataunitID;
            }

            dao.UpdateWorkingUser(newDt);
        }

        /// <summary>
        /// Unlike UpdateWorkingUser, only rows of the given data unit change, so the user's rows on
        /// other units keep their state.
        /// </summary>
        public static void UpdateOnlineWorkingUser(ScannedDataDAO dao, long dataFolderUserID, WorkingStateOnline workingState, long dataunitID)
        {
            DataTable newDt = dao.GetWorkingUserOnlineDt();

            foreach (var row in newDt.AsEnumerable()
              .Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
              .Where(row => row.Field<long>("DATAFOLDERUSERID") == dataFolderUserID)
              .Where(row => row.Field<long>("WORKINGDATAUNITID") == dataunitID))
            {
                row["WORKINGSTATE"] = (long)workingState;
                row["WORKINGUSERLASTACCESSTIME"] = DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒");
                row["WORKINGDATAUNITID"] = dataunitID;
            }

            // The online table is saved through UpdateWorkingUserOnline, as in
            // InsertOnlineWorkingUser.
            dao.UpdateWorkingUserOnline(newDt);
        }

        public static void RemoveWorkingUser(ScannedDataDAO dao, Definition.License.License userLicense)
        {
            long dataFolderUserID = dao.GetDataFolderUserID(userLicense.LicenseCode);
            RemoveWorkingUser(dao, dataFolderUserID);
        }

        /// <summary>
        /// Soft delete: each live row of the user is marked deleted with state -1 and a new access
        /// time, and stays in the table for later reads.
        /// </summary>
        public static void RemoveWorkingUser(ScannedDataDAO dao, long dataFolderUserID)
        {
            DataTable newDt = dao.GetWorkingUserDt();

            foreach (var row in newDt.AsEnumerable().Where(row => !bool.Parse(row.Field<string>("ISDELETED"))).Where(row => row.Field<long>("DATAFOLDERUSERID") == dataFolderUserID))
            {
                row["ISDELETED"] = true.ToString();
                row["WORKINGSTATE"] = -1L;
                row["WORKINGUSERLASTACCESSTIME"] = DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒");
            }

            dao.UpdateWorkingUser(newDt);
        }
        public static void RemoveOnlineWorkingUser(ScannedDataDAO dao, Definition.License.License userLicense)
        {
            long dataFolderUserID = dao.GetDataFolderUserID(userLicense.LicenseCode);
            RemoveOnlineWorkingUser(dao, dataFolderUserID);
        }

        /// <summary>
        /// Same soft delete as RemoveWorkingUser, on the table from GetWorkingUserDt, except that
        /// rows in offlineScoring state are left live.
        /// </summary>
        public static void RemoveOnlineWorkingUser(ScannedDataDAO dao, long dataFolderUserID)
        {
            DataTable newDt = dao.GetWorkingUserDt();

            foreach (var row in newDt.AsEnumerable()
              .Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
              .Where(row => row.Field<long>("DATAFOLDERUSERID") == dataFolderUserID)
              .Where(row => row.Field<long>("WORKINGSTATE") != (long)WorkingState.offlineScoring))
            {
                row["ISDELETED"] = true.ToString();
                row["WORKINGSTATE"] = -1L;
                row["WORKINGUSERLASTACCESSTIME"] = DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒");
            }

            dao.UpdateWorkingUser(newDt);
        }

        /// <summary>
        /// Same as RemoveOnlineWorkingUser, but on the online table, saved through
        /// UpdateWorkingUserOnline.
        /// </summary>
        public static void RemoveOnlineWorkingUser2(ScannedDataDAO dao, long dataFolderUserID)
        {
            DataTable newDt = dao.GetWorkingUserOnlineDt();

            foreach (var row in newDt.AsEnumerable()
              .Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
              .Where(row => row.Field<long>("DATAFOLDERUSERID") == dataFolderUserID)
              .Where(row => row.Field<long>("WORKINGSTATE") != (long)WorkingState.offlineScoring))
            {
                row["ISDELETED"] = true.ToString();
                row["WORKINGSTATE"] = -1L;
                row["WORKINGUSERLASTACCESSTIME"] = DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒");
            }

            dao.UpdateWorkingUserOnline(newDt);
        }

        /// <summary>
        /// Narrows the online removal to one data unit, so the user's rows on other units, and any
        /// offlineScoring rows, remain live.
        /// </summary>
        public static void RemoveOnlineWorkingUserForUserIDAndDataunitID(ScannedDataDAO dao, long dataFolderUserID, long workingDataUnitID)
        {
            DataTable newDt = dao.GetWorkingUserOnlineDt();

            foreach (var row in newDt.AsEnumerable()
              .Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
              .Where(row => row.Field<long>("DATAFOLDERUSERID") == dataFolderUserID)
              .Where(row => row.Field<long>("WORKINGDATAUNITID") == workingDataUnitID)
              .Where(row => row.Field<long>("WORKINGSTATE") != (long)WorkingState.offlineScoring))
            {
                row["ISDELETED"] = true.ToString();
                row["WORKINGSTATE"] = -1L;
                row["WORKINGUSERLASTACCESSTIME"] = DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒");
            }

            dao.UpdateWorkingUserOnline(newDt);
        }

        /// <summary>
        /// Maps a state to its on-screen label (the -1 written by the removal methods is exit);
        /// any value without a case throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetWorkingStateDisplayName(WorkingState workingState)
        {
            switch (workingState)
            {
                case WorkingState.exit:
                    return "終了";
                case WorkingState.waitingMainWindow:
                    return "メイン画面待機中";
                case WorkingState.scoring:
                    return "採点中";
                case WorkingState.sheetReading:
					return "シート読み取り中";
				case WorkingState.questionSetting:
                    return "正解配点設定中";
                case WorkingState.offlineScoring:
                    return "オフライン採点中";
                case WorkingState.preScorerSetting:
                    return "採点者設定中";
            }

            throw new ArgumentOutOfRangeException();
        }




        /// <summary>
        /// Same result as ExistsWorkingUser, written as one query over the join.
        /// </summary>
        public static bool CheckExistsWorkingUser(ScannedDataDAO dao, string licenseCode)
        {
            return dao.GetWorkingUserJoinDataFolderUserDt().AsEnumerable()
                .Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
                .Where(row => row.Field<string>("DATAFOLDERUSERLICENSECODE") == licenseCode).Count() > 0;
        }

        public static bool CheckExistsWorkingUser_PP(ScannedDataDAO dao, long userID)
        {
            return dao.GetWorkingUserJoinDataFolderUserDt().AsEnumerable()
                .Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
                .Where(row => Convert.ToInt64(row["DATAFOLDERUSERID"]) == userID).Count() > 0;
        }

        /// <summary>
        /// True when the user has a live row in any state but offlineScoring; the state is compared
        /// after a cast to int.
        /// </summary>
        public static bool CheckExistsOnlineWorkingUser_PP(ScannedDataDAO dao, long userID)
        {
            return dao.GetWorkingUserJoinDataFolderUserDt().AsEnumerable()
                .Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
                .Where(row => Convert.ToInt64(row["DATAFOLDERUSERID"]) == userID)
                .Where(row => !((int)row.Field<long>("WORKINGSTATE") == (int)WorkingState.offlineScoring)).Count() > 0;
        }

        /// <summary>
        /// All four conditions must hold on one row: license code, live, data unit equal to testID,
        /// and the given state.
        /// </summary>
        public static bool CheckExistsWorkingUser(ScannedDataDAO dao, string licenseCode, long testID, WorkingState workingState)
        {
            return dao.GetWorkingUserJoinDataFolderUserDt().AsEnumerable()
                .Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
                .Where(row => row.Field<string>("DATAFOLDERUSERLICENSECODE") == licenseCode)
                .Where(row => row.Field<long>("WORKINGDATAUNITID") == testID)
                .Where(row => (int)row.Field<long>("WORKINGSTATE") == (int)workingState).Count() > 0;
        }

        public static bool CheckExistsWorkingUser_PP(ScannedDataDAO dao, long dataFolderUserID, long testID, WorkingState workingState)
        {
            return dao.GetWorkingUserJoinDataFolderUserDt().AsEnumerable()
                .Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
                .Where(row => Convert.ToInt64(row["DATAFOLDERUSERID"]) == dataFolderUserID)
                .Where(row => row.Field<long>("WORKINGDATAUNITID") == testID)
                .Where(row => (int)row.Field<long>("WORKINGSTATE") == (int)workingState).Count() > 0;
        }

        /// <summary>
        /// Counts rows left after the caller's own rows are removed; deleted rows of other users
        /// are not filtered here and count too.
        /// </summary>
        public static bool CheckExistsWorkingOtherUser(ScannedDataDAO dao,Definition.License.License userLicense)
        {
            return GetWorkingUserDtForDisplay(dao, userLicense).Rows.Count > 0;
        }

        /// <summary>
        /// The display table still holds other users' deleted rows, so they are dropped here before
        /// the match on testID.
        /// </summary>
        public static bool CheckExistsWorkingOtherUser(ScannedDataDAO dao, Definition.License.License userLicense, long testID)
        {
            return GetWorkingUserDtForDisplay(dao, userLicense).AsEnumerable().Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
                .Where(row => row.Field<long>("WORKINGDATAUNITID") == testID)
                .Count() > 0;
        }

        /// <summary>
        /// After the display renaming the state column is 作業, so the state is read from there.
        /// </summary>
        public static bool CheckExistsWorkingOtherUser(ScannedDataDAO dao, Definition.License.License userLicense, long testID,WorkingState workingState)
        {
            return GetWorkingUserDtForDisplay(dao, userLicense).AsEnumerable().Where(row => !bool.Parse(row.Field<string>("ISDELETED")))
                .Where(row => row.Field<long>("WORKINGDATAUNITID") == testID)
                .Where(row => (int)row.Field<long>("作業") == (int)workingState)
                .Count() > 0;
        }

        /// <summary>
        /// testTable_NotMerge is fetched only when the scorer has tests; otherwise it is null and
        /// false is returned, so callers must check the result before using it.
        /// </summary>
        public static bool CheckScorerAdded(ScorerDAO dao, string userLicenseCode, out DataTable testTable, out DataTable testTable_NotMerge)
        {
            testTable = dao.GetTestsForScorer(userLicenseCode);
            if (testTable.Rows.Count > 0)
            {
                // The serial number for the second query is derived from the license code by
                // License.GetSerialNumber.
                var sn = License.GetSerialNumber(userLicenseCode);
                testTable_NotMerge = dao.GetTestsForScorer_NotMerge(sn);
                return true;
            }

            testTable_NotMerge = null;
            return false;
        }

        /// <summary>
        /// Same as CheckScorerAdded, but finds tests by user ID and derives the serial number from
        /// that ID.
        /// </summary>
        public static bool CheckScorerAdded_PP(ScorerDAO dao, long userID, out DataTable testTable, out DataTable testTable_NotMerge)
        {
            testTable = dao.GetTestsForScorer_PP(userID);
            if (testTable.Rows.Count > 0)
            {
                // Pads the ID to at least seven digits, e.g. 42 becomes "0000042", while 12345678
                // stays "12345678".
                var sn = userID.ToString("0000000");
                testTable_NotMerge = dao.GetTestsForScorer_NotMerge(sn);
                return true;
            }

            testTable_NotMerge = null;
            return false;
        }
   }
}
