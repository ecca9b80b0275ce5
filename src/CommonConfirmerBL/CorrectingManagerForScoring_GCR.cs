/*
 * Sets up the scoring read-result check for sheets that came from a Google Classroom download.
 * Each full constructor stores the questionnaire flag, the download data and the
 * distributed-scoring flag, then calls Initialize. Initialize is given the classroom roster as its
 * namelist when the download holds one, and a database namelist otherwise. When readSheetType has
 * no value and UsesDataFolderUser holds, the display table and per-column error settings use the
 * data-folder-user variants. The sheet duplicate check and the 氏名 column come from the
 * submissions, and RemoveNotUseColumn is a static filter for the display table.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Definition;
using static Core.BaseDAO;
using static Definition.Enums;

namespace CommonConfirmerBL
{
    /// <summary>
    /// 採点用の読込結果確認 (Google Classroom). The sheets are submissions downloaded from a
    /// classroom (downloadDataEntity_GGLCLSRM): the examinee is the submitter, named from the
    /// classroom roster, rather than a key read off the sheet; one submission read twice is a
    /// duplicate.
    /// </summary>
    public class CorrectingManagerForScoring_GCR : CorrectingManagerForScoring
    {
        public CorrectingManagerForScoring_GCR(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string[] sheetTypes,
            long parentID, long namelistParentDuID, string connStringNameList, string connStringQuestionSetting, DBType dbType,
            bool isDigiRakuQuestionnaire, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool? useDistributedScoring)
        {
            // These fields are set before Initialize because its namelist argument is evaluated
            // first, and ClassroomNamelist reads downloadDataEntity_GGLCLSRM. The overrides below
            // also read them.
            this.isDigiRakuQuestionnaire = isDigiRakuQuestionnaire;
            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
            this.useDistributedScoring = useDistributedScoring;
            // A null from ClassroomNamelist (no download, or no roster in it) falls back to a
            // Namelist built from connStringNameList and namelistParentDuID.
            Initialize(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID,
                ClassroomNamelist() ?? new Namelist(connStringNameList, namelistParentDuID, dbType), connStringQuestionSetting, dbType);
        }

        public CorrectingManagerForScoring_GCR(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string[] sheetTypes,
            long parentID, long namelistParentDuID, string connStringNameList, string connStringQuestionSetting, DBType dbType,
            List<long> ExamDataunitIds, bool isDigiRakuQuestionnaire, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool? useDistributedScoring)
        {
            this.isDigiRakuQuestionnaire = isDigiRakuQuestionnaire;
            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
            this.useDistributedScoring = useDistributedScoring;
            // Same as the first constructor, but the database namelist is also given
            // ExamDataunitIds. The classroom roster, when present, is built without them.
            Initialize(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID,
                ClassroomNamelist() ?? new Namelist(connStringNameList, namelistParentDuID, dbType, ExamDataunitIds), connStringQuestionSetting, dbType);
        }

        public CorrectingManagerForScoring_GCR(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IEnumerable<string> sheetTypes,
            long parentID, long namelistParentDuID, string connStringNameList, string connStringQuestionSetting, DBType dbType,
            DataFolderUserEntity dataFolderUserEntity, List<long> ExamDataunitIds, bool isDigiRakuQuestionnaire,
            DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool? useDistributedScoring)
        {
            // Only this constructor stores dataFolderUserEntity, which the data-folder-user
            // branches of CreateDisplayTable and ConvertMarkErrorSetting pass on.
            this.dataFolderUserEntity = dataFolderUserEntity;
            this.isDigiRakuQuestionnaire = isDigiRakuQuestionnaire;
            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
            this.useDistributedScoring = useDistributedScoring;
            Initialize(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID,
                ClassroomNamelist() ?? new Namelist(connStringNameList, namelistParentDuID, dbType, ExamDataunitIds), connStringQuestionSetting, dbType);
        }

        /// <summary>
        /// Goes straight to the base with a readSheetType and sets none of the classroom fields.
        /// CreateDisplayTable, ConvertMarkErrorSetting and ConvertSheetMarkErrorSetting skip their
        /// classroom branches whenever readSheetType has a value.
        /// </summary>
        public CorrectingManagerForScoring_GCR(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string[] sheetTypes,
            long parentID, readSheettype readSheetType)
            : base(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID, readSheetType)
        {
        }

        /// <summary>
        /// The classroom roster, when the download data holds one.
        /// </summary>
        private Namelist ClassroomNamelist()
        {
            // Both the download data and its roster must be present. Returning null lets each
            // constructor choose the database namelist instead.
            if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.NamelistEntity_GoogleClassroom != null)
            {
                return new Namelist(downloadDataEntity_GGLCLSRM.NamelistEntity_GoogleClassroom);
            }
            return null;
        }

        protected override DataTable CreateDisplayTable()
        {
            // The classroom table, which also fills columnDisplayNames and keyColumnDisplayNames,
            // is built only when readSheetType is unset and UsesDataFolderUser holds. Any other
            // case uses the base table.
            if (!readSheetType.HasValue && UsesDataFolderUser)
            {
                return DisplayScannedDataTableCreator.CreateDisplayScannedDataTable_GoogleClassroom(scannedDataEntity, currentSaveDirectoryPath, questionSetting, dataFolderUserEntity,
                    out columnDisplayNames, out keyColumnDisplayNames, sheetInfoEntity, isDigiRakuQuestionnaire, downloadDataEntity_GGLCLSRM);
            }
            return base.CreateDisplayTable();
        }

        protected override void ConvertMarkErrorSetting(string columnName, MarkErrorSettingEntity entity, DataTable dataunitOptionDt)
        {
            if (!readSheetType.HasValue && UsesDataFolderUser)
            {
                // The return keeps the base conversion from running as well.
                MarkErrorSettingConverter.MarkErrorSettingConvert(questionSetting, dataFolderUserEntity, columnName, entity, sheetInfoEntity, dataunitOptionDt);
                return;
            }
            base.ConvertMarkErrorSetting(columnName, entity, dataunitOptionDt);
        }

        /// <summary>
        /// One duplicate check a sheet (the same submission read twice), shown on the examinee's name.
        /// </summary>
        protected override void ConvertSheetMarkErrorSetting(MarkErrorSettingEntity entity)
        {
            // When readSheetType has a value or there is no download, nothing is converted,
            // because the base method is not called here.
            if (!readSheetType.HasValue && downloadDataEntity_GGLCLSRM != null)
            {
                MarkErrorSettingConverter.ConvertMarkErrorSetting_GoogleClassroomDuplication(Namelist.GetShimeiColumnName(), entity);
            }
        }

        /// <summary>
        /// 氏名: the submitter's name, from the submission of the sheet's first image.
        /// </summary>
        public override void UpdateShimei(ref DataRow targetRow)
        {
            // Falls back to the base name lookup when there is no download data or the table has
            // no 氏名 column; writing to a missing column would throw.
            if (downloadDataEntity_GGLCLSRM == null || !targetRow.Table.Columns.Contains(Namelist.GetShimeiColumnName()))
            {
                base.UpdateShimei(ref targetRow);
                return;
            }
            // The name comes from the submission holding the first image row that GetImageFileRows
            // returns for this sheet, looked up by its imageFileOrderNumber. First throws when no
            // row comes back.
            DataRow imageFileRow = scannedDataEntity.GetImageFileRows(System.Convert.ToInt32(targetRow["sheetOrderNumber"]), 1).First();
            targetRow[Namelist.GetShimeiColumnName()] = downloadDataEntity_GGLCLSRM.getShimei_FromImageFileOrderNumber(imageFileRow.Field<long>("imageFileOrderNumber"));
        }

        /// <summary>
        /// 表示用DataTableから確認しない列を削除する (classroom): roster items are never checked here,
        /// questions only when they are the user's.
        /// </summary>
        public static void RemoveNotUseColumn(ref IList<string> columnDisplayNames, ref DataTable displayScannedDataTable,
            QuestionSetting questionSetting, SheetInfoEntity sheetInfoEntity, DataFolderUserEntity dataFolderUserEntity)
        {
            // RemoveColumns takes a per-column predicate, here CheckUseMarkCategory_GCR with the
            // column's mark group type. The as cast gives null when the question setting entity is
            // not a QuestionSettingEntityWithScorer.
            RemoveColumns(ref columnDisplayNames, displayScannedDataTable, columnName =>
                UseMarkCategoryChecker.CheckUseMarkCategory_GCR(questionSetting.questionSettingEntity as Definition.QuestionSetting.QuestionSettingEntityWithScorer,
                    dataFolderUserEntity, columnName, sheetInfoEntity.GetMarkGroupType(columnName)));
        }
    }
}
