/*
 * Builds the DataTable that displays scoring results for one test. It combines scanned answer
 * data, the question setting and either the name list or the Google Classroom download data. Each
 * method opens a scanned data entity and a disposable QuestionSetting, plus a Namelist where
 * needed, and has DisplayScannedDataTableCreator build the raw table. DisplayDtCreator then drops
 * unused columns from that same table and converts its question names before the table is
 * returned.
 */
using System.Data;
using Core;
using CommonConfirmerBL;
using Definition;
using ScoringResultBL;

namespace ScoringResultIF
{
    public class DisplayDtCreatorIF
    {
        /// <summary>
        /// The download entity picks the path. A null entity, or one whose
        /// dataunitOptionValue_isUsedNamelist_GoogleClassroom is false, takes the name list branch.
        /// parentID keys both the scanned data and the question setting, while namelistParentID is
        /// read only when a Namelist is opened.
        /// </summary>
        public static DataTable CreateDisplayDt(long parentID, long namelistParentID, SheetInfoEntity sheetInfoEntity,
            string sheetType, string connectionString_scannedData, BaseDAO.DBType dbType_scannedData,
            string scannedDataSaveDirectoryPath, string connectionString_namelist, BaseDAO.DBType dbType_namelist,
            string connectionString_questionSetting, BaseDAO.DBType dbType_questionSetting, string numberDigit,
            DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                // No Namelist is opened on this branch, so namelistParentID and the name list
                // connection are unused here. Student properties reach the creator through
                // downloadDataEntity_GGLCLSRM instead.
                var scannedDataEntity = new ScannedDataEntityUseDataUnit(connectionString_scannedData, parentID, dbType_scannedData,false,false,false);
                // QuestionSetting is disposed when the using block exits on return. Its
                // questionSettingEntity is therefore read only inside the block, after the table
                // has been built.
                using (var questionSetting = new QuestionSetting(connectionString_questionSetting, parentID, sheetInfoEntity, sheetType, dbType_questionSetting))
                {
                    var dt = DisplayScannedDataTableCreator.CreateDisplayScannedDataTable_InsertNamelistPropertyColumnsAndQuestionCategoryColumns_GoogleClassroom
                        (scannedDataEntity, scannedDataSaveDirectoryPath, questionSetting, downloadDataEntity_GGLCLSRM);
                    // Columns are pruned before question names are converted. Both calls take dt
                    // by ref, so either may replace the table instance that is finally returned.
                    DisplayDtCreator.RemoveNotUseColumn(ref dt, questionSetting.questionSettingEntity, numberDigit);
                    DisplayDtCreator.ConvertQuestionName(ref dt, questionSetting.questionSettingEntity);
                    return dt;
                }

            }

            else
            {
            // Name list branch: the same scanned data entity is built as on the other branch, but
            // student properties come from a Namelist loaded by namelistParentID.
            var scannedDataEntity = new ScannedDataEntityUseDataUnit(connectionString_scannedData, parentID, dbType_scannedData,false,false,false);
            // The Namelist and the QuestionSetting are both disposed after the table is pruned and
            // renamed, in reverse order of opening.
            using (var namelist = new Namelist(connectionString_namelist, namelistParentID, dbType_namelist))
            {
                using (var questionSetting = new QuestionSetting(connectionString_questionSetting, parentID, sheetInfoEntity, sheetType, dbType_questionSetting))
                {
                    var dt = DisplayScannedDataTableCreator.CreateDisplayScannedDataTable_InsertNamelistPropertyColumnsAndQuestionCategoryColumns
                        (scannedDataEntity, scannedDataSaveDirectoryPath, namelist, questionSetting);
                    DisplayDtCreator.RemoveNotUseColumn(ref dt, questionSetting.questionSettingEntity, numberDigit);
                    DisplayDtCreator.ConvertQuestionName(ref dt, questionSetting.questionSettingEntity);
                    return dt;
                }
            }

            }

        }
        /// <summary>
        /// Unlike CreateDisplayDt, this method opens a Namelist on both branches. It builds the
        /// table through CreateDisplayScannedDataTable_NameList, which gets the name list and the
        /// download entity together. On the else branch the download entity is passed on as is, so
        /// it may be null there.
        /// </summary>
        public static DataTable CreateDisplayDt3(long parentID, long namelistParentID, SheetInfoEntity sheetInfoEntity,
            string sheetType, string connectionString_scannedData, BaseDAO.DBType dbType_scannedData,
            string scannedDataSaveDirectoryPath, string connectionString_namelist, BaseDAO.DBType dbType_namelist,
            string connectionString_questionSetting, BaseDAO.DBType dbType_questionSetting, string numberDigit,
            DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                var scannedDataEntity = new ScannedDataEntityUseDataUnit(connectionString_scannedData, parentID, dbType_scannedData, false,false,false);
                using (var namelist = new Namelist(connectionString_namelist, namelistParentID, dbType_namelist))
                {
                    using (var questionSetting = new QuestionSetting(connectionString_questionSetting, parentID, sheetInfoEntity, sheetType, dbType_questionSetting))
                    {
                        
                            // Both branches make this same call with the same arguments, followed
                            // by the same pruning and renaming steps.
                            var dt = DisplayScannedDataTableCreator.CreateDisplayScannedDataTable_NameList(scannedDataEntity, scannedDataSaveDirectoryPath, namelist, questionSetting, downloadDataEntity_GGLCLSRM);
                    DisplayDtCreator.RemoveNotUseColumn(ref dt, questionSetting.questionSettingEntity, numberDigit);
                    DisplayDtCreator.ConvertQuestionName(ref dt, questionSetting.questionSettingEntity);
                    return dt;
                        
                    }
                }
            }
            else
            {
                var scannedDataEntity = new ScannedDataEntityUseDataUnit(connectionString_scannedData, parentID, dbType_scannedData, false,false,false);
                using (var namelist = new Namelist(connectionString_namelist, namelistParentID, dbType_namelist))
                {
                    using (var questionSetting = new QuestionSetting(connectionString_questionSetting, parentID, sheetInfoEntity, sheetType, dbType_questionSetting))
                    {

                        // Here downloadDataEntity_GGLCLSRM is either null or has its Google
                        // Classroom name list flag set to false.
                        var dt = DisplayScannedDataTableCreator.CreateDisplayScannedDataTable_NameList(scannedDataEntity, scannedDataSaveDirectoryPath, namelist, questionSetting, downloadDataEntity_GGLCLSRM);
                        DisplayDtCreator.RemoveNotUseColumn(ref dt, questionSetting.questionSettingEntity, numberDigit);
                        DisplayDtCreator.ConvertQuestionName(ref dt, questionSetting.questionSettingEntity);
                        return dt;
                    }
                }
            }
        }

    }
}
