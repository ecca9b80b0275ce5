/*
 * Gives the interface layer a static entry point for dataunit changes and checks, each delegating
 * to a method of DataunitBL.DataunitManager. Mutating calls take the DataunitEntity by ref so the
 * business layer's changes reach the caller. The Changeable checks receive it by value and only
 * return a bool. MoveDataunit is the one method with its own logic: it asks the business layer for
 * an alert first and moves only when none is reported.
 */
using System.Collections.Generic;
using System.Data;

using Core;
using static Core.BaseDAO;

using Definition;
using DataunitBL;

namespace DataunitIF
{
    /// <summary>
    /// Calls are written as DataunitBL.DataunitManager because inside this namespace the bare name
    /// DataunitManager resolves to this class, and an unqualified call would bind to the methods
    /// here instead of the business layer.
    /// </summary>
    public class DataunitManager
    {
        /// <summary>
        /// Dataunit 추가
        /// </summary>
        public static void AddDataunit(DataSet addDataset, ref DataunitEntity dataunitEntity)
        {
            DataunitBL.DataunitManager.AddDataunit(addDataset, ref dataunitEntity);
        }

        /// <summary>
        /// Dataunit 수정
        /// </summary>
        public static void EditDataunit(DataSet editDataset, ref DataunitEntity dataunitEntity)
        {
            DataunitBL.DataunitManager.EditDataunit(editDataset, ref dataunitEntity);
        }

        /// <summary>
        /// DataUnitOption 추가/수정
        /// </summary>
        public static void AddAndEditOption(DataSet dataset, ref DataunitEntity dataunitEntity)
        {
            DataunitBL.DataunitManager.AddAndEditDataUnitOption(dataset, ref dataunitEntity);
        }

        /// <summary>
        /// Remove DataunitById
        /// </summary>
        public static void RemoveDataunitById(long dataunitId, ref DataunitEntity dataunitEntity)
        {
            DataunitBL.DataunitManager.RemoveDataunitById(dataunitId, ref dataunitEntity);
        }



        /// <summary>
        /// Answers whether the exam's key type may be changed, leaving the decision to the business
        /// layer, which is given the namelist, question-setting and scanned-data connections so it
        /// can consult each store; the entity is passed by value, so the caller's reference cannot
        /// be replaced.
        /// </summary>
        public static bool ChangeableExamKeytype(long examId, DataunitEntity dataunitEntity, string connectionString_namelist, DBType dbType_namelist, string connectionString_questionSetting, DBType dbType_questionSetting, string connectionString_scannedData, DBType dbType_scannedData)
        {
            return DataunitBL.DataunitManager.ChangeableExamKeytype(examId, dataunitEntity, connectionString_namelist, dbType_namelist, connectionString_questionSetting, dbType_questionSetting, connectionString_scannedData, dbType_scannedData);
        }

        /// <summary>
        /// Same three-database check as ChangeableExamKeytype, applied to changing the exam's
        /// number digit.
        /// </summary>
        public static bool ChangeableExamNumberDigit(long examId, DataunitEntity dataunitEntity
                                                , string connectionString_namelist, DBType dbType_namelist
                                                , string connectionString_questionSetting, DBType dbType_questionSetting
                                                , string connectionString_scannedData, DBType dbType_scannedData)
        {
            return DataunitBL.DataunitManager.ChangeableExamNumberDigit(examId, dataunitEntity
                                                , connectionString_namelist, dbType_namelist
                                                , connectionString_questionSetting, dbType_questionSetting
                                                , connectionString_scannedData, dbType_scannedData);
        }

        /// <summary>
        /// Test-level check keyed by testId rather than examId, for changing a test's sheet type,
        /// with the same three connection pairs.
        /// </summary>
        public static bool ChangeableTestSheetType(long testId, DataunitEntity dataunitEntity, string connectionString_namelist, DBType dbType_namelist, string connectionString_questionSetting, DBType dbType_questionSetting, string connectionString_scannedData, DBType dbType_scannedData)
        {
            return DataunitBL.DataunitManager.ChangeableTestSheetType(testId, dataunitEntity, connectionString_namelist, dbType_namelist, connectionString_questionSetting, dbType_questionSetting, connectionString_scannedData, dbType_scannedData);
        }
        /// <summary>
        /// Only the namelist and scanned-data connections are forwarded here; no question-setting
        /// connection takes part in this check.
        /// </summary>
        public static bool ChangeableTestNumber(long testId, DataunitEntity dataunitEntity
                                                , string connectionString_namelist, DBType dbType_namelist
                                                , string connectionString_scannedData, DBType dbType_scannedData)
        {
            return DataunitBL.DataunitManager.ChangeableTestNumber(testId, dataunitEntity
                                                , connectionString_namelist, dbType_namelist
                                                , connectionString_scannedData, dbType_scannedData);
        }

        /// <summary>
        /// parentDataunit 의 하위에 있는 갯체들을 targetDataunit 의 하위로 이동한다.
        /// </summary>
        public static void ResetParent(long parentDataunitID, long targetDataunitID, ref DataunitEntity dataunitEntity)
        {
            DataunitBL.DataunitManager.ResetParent(parentDataunitID, targetDataunitID, ref dataunitEntity);
        }

        /// <summary>
        /// Dataunit 이동
        /// </summary>
        public static string MoveDataunit(long dataunitID, long targetDataunitID, ref DataunitEntity dataunitEntity)
        {
            // The alert check runs before any change, so a refused move never reaches
            // MoveDataunit; a non-empty string goes back to the caller as the reason.
            string alertStr = DataunitBL.DataunitManager.GetAlert_MoveDataunit(dataunitID, targetDataunitID, dataunitEntity);
            if (alertStr.Length > 0)
                return alertStr;

            DataunitBL.DataunitManager.MoveDataunit(dataunitID, targetDataunitID, ref dataunitEntity);

            // An empty string tells the caller the move was carried out.
            return "";
        }

        /// <summary>
        /// Returns the business layer's result for the DataUnit table; the entity is passed by ref
        /// as in the mutating calls.
        /// </summary>
        public static long getMaxID_DataUnit(ref DataunitEntity dataunitEntity)
        {
            return DataunitBL.DataunitManager.getMaxID_DataUnit(ref dataunitEntity);
        }

        /// <summary>
        /// Only the scanned-data connection is needed for this exam-level check.
        /// </summary>
        public static bool ChangeableRunnnerTable(long examId, DataunitEntity dataunitEntity, string connectionString_scannedData, DBType dbType_scannedData)
        {
            return DataunitBL.DataunitManager.ChangeableRunnnerTable(examId, dataunitEntity, connectionString_scannedData, dbType_scannedData);
        }

        /// <summary>
        /// Forwards to getMaxID_DataUnitOption, the option-table counterpart of getMaxID_DataUnit.
        /// </summary>
        public static long getMaxIDt_DataUnitOption(ref DataunitEntity dataunitEntity)
        {
            return DataunitBL.DataunitManager.getMaxID_DataUnitOption(ref dataunitEntity);
        }

        /// <summary>
        /// Passes the dataunit ID and the list of option names through unchanged; which option rows
        /// are removed is decided by the business layer.
        /// </summary>
        public static void DeleteDataUnitOptionFrameLessInfo(long dataUnitID, System.Collections.Generic.List<string> dataUnitOptionNameList, ref DataunitEntity dataunitEntity)
        {
            DataunitBL.DataunitManager.DeleteDataUnitOptionFrameLessInfo(dataUnitID, dataUnitOptionNameList, ref dataunitEntity);
        }
    }
}
