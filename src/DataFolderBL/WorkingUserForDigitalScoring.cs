/*
 * Answers whether working-user rows, selected through the inherited WorkingUser queries, are in a
 * given working state, optionally on a given data unit. The plain methods filter rows selected by
 * license, the _PP methods rows selected by data-folder user ID, and the online methods compare
 * against a separate WorkingStateOnline enum. The boolean checks stop at the first matching row
 * and return false when the query yields no rows, while the online checks return every matching
 * row as an array, empty when none match. Columns are read through Convert.ToInt64, so a DBNull in
 * a column that gets checked throws InvalidCastException.
 */
using CommonXDAO;
using static Definition.Enums;
using Definition.License;
using System;
using System.Data;
using System.Linq;

namespace DataFolderBL
{
    public class WorkingUserForDigitalScoring : WorkingUser
    {
        /// <summary>
        /// Example: with rows (offlineScoring, unit 5) and (scoring, unit 7), dataUnitID 5 gives
        /// true and 7 gives false, because the second row fails the state test and &amp;&amp; then
        /// skips reading its unit column.
        /// </summary>
        public static bool CheckExistsOfflineScoringWorkingUser(ScannedDataDAO dao, License userLicense, long dataUnitID)
        {
            return selectWorkingUser(dao, userLicense).Any(row =>
            {
                return (WorkingState)Convert.ToInt64(row["WORKINGSTATE"]) == WorkingState.offlineScoring &&
                Convert.ToInt64(row["WORKINGDATAUNITID"]) == dataUnitID;
            });
        }

        /// <summary>
        /// With no unit ID, any offline-scoring row for this folder user makes the result true,
        /// whatever unit it is on.
        /// </summary>
        public static bool CheckExistsOfflineScoringWorkingUser_PP(ScannedDataDAO dao, long dataFolderUserID)
        {
            return selectWorkingUser_PP(dao, dataFolderUserID).Any(row =>
            {
                return (WorkingState)Convert.ToInt64(row["WORKINGSTATE"]) == WorkingState.offlineScoring;
            });
        }

        public static bool CheckExistsOfflineScoringWorkingUser_PP(ScannedDataDAO dao, long dataFolderUserID, long dataUnitID)
        {
            return selectWorkingUser_PP(dao, dataFolderUserID).Any(row =>
            {
                return (WorkingState)Convert.ToInt64(row["WORKINGSTATE"]) == WorkingState.offlineScoring &&
                Convert.ToInt64(row["WORKINGDATAUNITID"]) == dataUnitID;
            });
        }

        /// <summary>
        /// Unlike CheckExistsOfflineScoringWorkingUser, this also counts rows in the scoring state,
        /// so it is true when the unit has either kind of scoring under way.
        /// </summary>
        public static bool CheckExistsScoringWorkingUser(ScannedDataDAO dao, License userLicense, long dataUnitID)
        {
            return selectWorkingUser(dao, userLicense).Any(row =>
            {
                // WORKINGSTATE is read and cast twice; a row counts when it is either waiting for
                // is scoring or in offline scoring, and it must also be on this unit.
                return ((WorkingState)Convert.ToInt64(row["WORKINGSTATE"]) == WorkingState.scoring || (WorkingState)Convert.ToInt64(row["WORKINGSTATE"]) == WorkingState.offlineScoring) &&
                Convert.ToInt64(row["WORKINGDATAUNITID"]) == dataUnitID;
            });
        }

        public static bool CheckExistsScoringWorkingUser_PP(ScannedDataDAO dao, long dataFolderUserID, long dataUnitID)
        {
            return selectWorkingUser_PP(dao, dataFolderUserID).Any(row =>
            {
                return ((WorkingState)Convert.ToInt64(row["WORKINGSTATE"]) == WorkingState.scoring || (WorkingState)Convert.ToInt64(row["WORKINGSTATE"]) == WorkingState.offlineScoring) &&
                Convert.ToInt64(row["WORKINGDATAUNITID"]) == dataUnitID;
            });
        }

        /// <summary>
        /// The matching rows are returned rather than a flag, so the caller can see who graded this
        /// unit. WORKINGSTATE is cast to WorkingStateOnline, so its numbers are read against that
        /// enum and not WorkingState.
        /// </summary>
        public static DataRow[] CheckExistsOnlineScoringGradedWorkingUserForDataUnitID_PP(ScannedDataDAO dao, License userLicense, long dataUnitID)
        {
            return selectOlineWorkingUser_PP(dao, userLicense).AsEnumerable().Where(r =>
            (WorkingStateOnline)Convert.ToInt64(r["WORKINGSTATE"]) == WorkingStateOnline.onlineScoringGraded
            && Convert.ToInt64(r["WORKINGDATAUNITID"]) == dataUnitID).ToArray();
        }

        /// <summary>
        /// Same state filter as the unit-ID variant, but matched on DATAFOLDERUSERID, which gives
        /// one user's graded rows across all units.
        /// </summary>
        public static DataRow[] CheckExistsOnlineScoringGradedWorkingUserForUserID_PP(ScannedDataDAO dao, License userLicense, long userID)
        {
            return selectOlineWorkingUser_PP(dao, userLicense).AsEnumerable().Where(r =>
            (WorkingStateOnline)Convert.ToInt64(r["WORKINGSTATE"]) == WorkingStateOnline.onlineScoringGraded
            && Convert.ToInt64(r["DATAFOLDERUSERID"]) == userID).ToArray();
        }

        /// <summary>
        /// Picks rows in onlineMerging on this unit; an empty array means no merge is recorded for
        /// it.
        /// </summary>
        public static DataRow[] CheckExistsOnlineScoringMerging_PP(ScannedDataDAO dao, License userLicense, long dataUnitID)
        {
            return selectOlineWorkingUser_PP(dao, userLicense).AsEnumerable().Where(r =>
            (WorkingStateOnline)Convert.ToInt64(r["WORKINGSTATE"]) == WorkingStateOnline.onlineMerging
            && Convert.ToInt64(r["WORKINGDATAUNITID"]) == dataUnitID).ToArray();
        }


        /// <summary>
        /// Only preScorerSetting rows on the given unit match; rows in either scoring state do not
        /// count here.
        /// </summary>
        public static bool CheckExistsPreScorerSettingWorkingUser(ScannedDataDAO dao, License userLicense, long dataUnitID)
        {
            return selectWorkingUser(dao, userLicense).Any(row =>
            {
                return (WorkingState)Convert.ToInt64(row["WORKINGSTATE"]) == WorkingState.preScorerSetting &&
                Convert.ToInt64(row["WORKINGDATAUNITID"]) == dataUnitID;
            });
        }
        public static bool CheckExistsPreScorerSettingWorkingUser_PP(ScannedDataDAO dao, long dataFolderUserID, long dataUnitID)
        {
            return selectWorkingUser_PP(dao, dataFolderUserID).Any(row =>
            {
                return (WorkingState)Convert.ToInt64(row["WORKINGSTATE"]) == WorkingState.preScorerSetting &&
                Convert.ToInt64(row["WORKINGDATAUNITID"]) == dataUnitID;
            });
        }

        /// <summary>
        /// PP 使用
        /// </summary>
        public static bool CheckExistsPreScorerSettingWorkingUser_PP(ScannedDataDAO dao, long dataFolderUserID)
        {
            // Like the offline-scoring overload without a unit, any preScorerSetting row of this
            // folder user makes the result true.
            return selectWorkingUser_PP(dao, dataFolderUserID).Any(row =>
            {
                return (WorkingState)Convert.ToInt64(row["WORKINGSTATE"]) == WorkingState.preScorerSetting;
            });
        }
    }
}
