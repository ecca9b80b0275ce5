using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Definition;
using static Core.BaseDAO;
using static Definition.Enums;

namespace CommonConfirmerBL
{
    /// <summary>
    /// 採点用の読込結果確認. The confirmer of a scored test: each row carries the examinee's name
    /// from the name list and the score from the question setting, the columns the user does not
    /// check are left out, and the default error checks come from the name list and the question
    /// setting (MarkErrorSettingConverter) instead of from the sheet's mark groups alone.
    /// </summary>
    public class CorrectingManagerForScoring : CorrectingManager
    {
        protected Namelist nameList;
        protected QuestionSetting questionSetting;
        protected DataFolderUserEntity dataFolderUserEntity;
        protected DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM;
        protected bool isDigiRakuQuestionnaire;
        protected long parentID;

        /// <summary>
        /// 分散採点. Unless it is false, a data folder user sees only the questions assigned to them.
        /// </summary>
        protected bool? useDistributedScoring;

        /// <summary>Set when only the correct-answer sheet is read (no name list, no question setting).</summary>
        protected readSheettype? readSheetType;

        public Namelist NameList
        {
            get { return nameList; }
        }

        public QuestionSetting QuestionSetting
        {
            get { return questionSetting; }
        }

        protected CorrectingManagerForScoring()
        {
        }

        public CorrectingManagerForScoring(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string[] sheetTypes,
            long parentID, long namelistParentDuID, string connStringNameList, string connStringQuestionSetting, DBType dbType,
            bool isDigiRakuQuestionnaire, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            this.isDigiRakuQuestionnaire = isDigiRakuQuestionnaire;
            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
            Initialize(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID,
                new Namelist(connStringNameList, namelistParentDuID, dbType), connStringQuestionSetting, dbType);
        }

        /// <summary>
        /// The name list also takes the entries of the exam data units (needed to add an examinee).
        /// </summary>
        public CorrectingManagerForScoring(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string[] sheetTypes,
            long parentID, long namelistParentDuID, string connStringNameList, string connStringQuestionSetting, DBType dbType,
            List<long> ExamDataunitIds, bool isDigiRakuQuestionnaire, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            this.isDigiRakuQuestionnaire = isDigiRakuQuestionnaire;
            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
            Initialize(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID,
                new Namelist(connStringNameList, namelistParentDuID, dbType, ExamDataunitIds), connStringQuestionSetting, dbType);
        }

        /// <summary>
        /// Per data folder user: the columns and checks follow the questions assigned to the user.
        /// </summary>
        public CorrectingManagerForScoring(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IEnumerable<string> sheetTypes,
            long parentID, long namelistParentDuID, string connStringNameList, string connStringQuestionSetting, DBType dbType,
            DataFolderUserEntity dataFolderUserEntity, List<long> ExamDataunitIds, bool? useDistributedScoring, bool isDigiRakuQuestionnaire,
            DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            this.dataFolderUserEntity = dataFolderUserEntity;
            this.useDistributedScoring = useDistributedScoring;
            this.isDigiRakuQuestionnaire = isDigiRakuQuestionnaire;
            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
            Initialize(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID,
                new Namelist(connStringNameList, namelistParentDuID, dbType, ExamDataunitIds), connStringQuestionSetting, dbType);
        }

        /// <summary>
        /// 正答シートの読取: the last scanned sheet (or two, answer and points) shown as the correct
        /// answer, without name list or question setting.
        /// </summary>
        public CorrectingManagerForScoring(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string[] sheetTypes,
            long parentID, readSheettype readSheetType)
        {
            this.readSheetType = readSheetType;
            Initialize(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID, null, null, DBType.SQLite);
        }

        /// <summary>
        /// Builds everything in the order the plain confirmer does: error settings (attached to the
        /// scanned data), display table, error counts.
        /// </summary>
        protected void Initialize(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IEnumerable<string> sheetTypes,
            long parentID, Namelist nameList, string connStringQuestionSetting, DBType dbType)
        {
            useSheetTypes = sheetTypes;
            this.scannedDataEntity = scannedDataEntity;
            this.sheetInfoEntity = sheetInfoEntity;
            this.currentSaveDirectoryPath = currentSaveDirectoryPath;
            this.parentID = parentID;
            this.nameList = nameList;
            if (connStringQuestionSetting != null)
            {
                questionSetting = new QuestionSetting(connStringQuestionSetting, parentID, sheetInfoEntity, sheetTypes.First(), dbType);
            }

            markErrorSettingEntity = CreateMarkErrorSettingEntityForScoring(connStringQuestionSetting, dbType);
            this.scannedDataEntity.markErrorSettingEntity = markErrorSettingEntity;

            displayScannedDataTable = CreateDisplayTable();
            if (displayScannedDataTable.Rows.Count > 0)
            {
                DisplayScannedDataTableCreator.SetColumnVisibleBySheetInfo(ref displayScannedDataTable, this.sheetInfoEntity);
            }

            errorCountTable = CreateErrorCountTable(sheetTypes, markErrorDifinitionEntity);
            markErrorTypeDict = CreateErrorTable(displayScannedDataTable, ref errorCountTable);

            PutCustomOutputMappingFiles(sheetTypes, currentSaveDirectoryPath);
        }

        protected bool UsesDataFolderUser
        {
            get { return dataFolderUserEntity != null && useDistributedScoring != false; }
        }

        protected virtual DataTable CreateDisplayTable()
        {
            if (readSheetType.HasValue)
            {
                return DisplayScannedDataTableCreator.CreateDisplayScannedDataTable(scannedDataEntity, currentSaveDirectoryPath, questionSetting,
                    out columnDisplayNames, out keyColumnDisplayNames, readSheetType.Value);
            }
            if (UsesDataFolderUser)
            {
                return DisplayScannedDataTableCreator.CreateDisplayScannedDataTable(scannedDataEntity, currentSaveDirectoryPath, nameList, questionSetting, dataFolderUserEntity,
                    out columnDisplayNames, out keyColumnDisplayNames, sheetInfoEntity, isDigiRakuQuestionnaire);
            }
            DataTable table = DisplayScannedDataTableCreator.CreateDisplayScannedDataTable(scannedDataEntity, currentSaveDirectoryPath, nameList, questionSetting,
                out columnDisplayNames, out keyColumnDisplayNames, sheetInfoEntity, isDigiRakuQuestionnaire, downloadDataEntity_GGLCLSRM);
            RemoveNotUseColumn(ref columnDisplayNames, ref table, nameList, questionSetting, sheetInfoEntity);
            return table;
        }

        /// <summary>
        /// The saved error settings of the folder; without them, the defaults the name list and the
        /// question setting give each column, saved for the next time.
        /// </summary>
        protected MarkErrorSettingEntity CreateMarkErrorSettingEntityForScoring(string connStringQuestionSetting, DBType dbType)
        {
            MarkErrorSettingEntity entity = new MarkErrorSettingEntity();
            if (entity.LoadFromXml(currentSaveDirectoryPath))
            {
                return entity;
            }
            if (scannedDataEntity.GetSheetCount() > 0)
            {
                DataTable dataunitOptionDt = connStringQuestionSetting == null ? null : GetDataunitOptionDt(connStringQuestionSetting, dbType);
                foreach (string columnName in scannedDataEntity.GetColumnDisplayNames(true).Concat(scannedDataEntity.GetColumnDisplayNames(false)))
                {
                    ConvertMarkErrorSetting(columnName, entity, dataunitOptionDt);
                }
                ConvertSheetMarkErrorSetting(entity);
                entity.SaveToXml(currentSaveDirectoryPath);
            }
            return entity;
        }

        protected virtual void ConvertMarkErrorSetting(string columnName, MarkErrorSettingEntity entity, DataTable dataunitOptionDt)
        {
            if (readSheetType.HasValue)
            {
                MarkErrorSettingConverter.MarkErrorSettingConvert(questionSetting, columnName, entity, sheetInfoEntity);
            }
            else if (UsesDataFolderUser)
            {
                MarkErrorSettingConverter.MarkErrorSettingConvert(nameList, questionSetting, dataFolderUserEntity, columnName, entity, sheetInfoEntity, dataunitOptionDt);
            }
            else
            {
                MarkErrorSettingConverter.MarkErrorSettingConvert(nameList, questionSetting, columnName, entity, sheetInfoEntity, dataunitOptionDt);
            }
        }

        /// <summary>
        /// Checks that belong to the whole sheet rather than to one column; none here.
        /// </summary>
        protected virtual void ConvertSheetMarkErrorSetting(MarkErrorSettingEntity entity)
        {
        }

        /// <summary>
        /// The options of the test (DATAUNITOPTION rows of parentID), e.g. the values a mark must match.
        /// </summary>
        private DataTable GetDataunitOptionDt(string connectionString, DBType dbType)
        {
            DataTable optionDt = new DataunitEntity(connectionString, dbType).OptionDt;
            DataTable result = optionDt.Clone();
            foreach (DataRow row in optionDt.Rows)
            {
                if (Convert.ToInt64(row[DataunitEntity.GetColumnName_OptionTable_ParentID()]) == parentID)
                {
                    result.ImportRow(row);
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the roster, unscored and unanswered checks to the plain ones. The correct-answer and
        /// points rows are no examinee's and get none of them.
        /// </summary>
        protected override IEnumerable<MarkErrorSetting> CheckError(DataTable sourceTable, int rowIndex,
            MarkErrorSetting markErrorSetting, string[] duplicationErrorKeyValues, MarkErrorSettingEntity markErrorSettingEntity)
        {
            var judgeType = markErrorDifinitionEntity.GetErrorJudgeType(markErrorSetting.MarkErrorNumber);
            DataRow row = sourceTable.Rows[rowIndex];
            bool isExaminee = !(row.Table.Columns.Contains("isAnswerOrAllocation") && row["isAnswerOrAllocation"] is bool && (bool)row["isAnswerOrAllocation"]);
            switch (judgeType)
            {
                case ErrorJudgeType.nameListError:
                    if (isExaminee && nameList != null && CheckNotExistNameListError(row, nameList))
                    {
                        return new[] { markErrorSetting };
                    }
                    return new MarkErrorSetting[0];

                case ErrorJudgeType.notScoring:
                case ErrorJudgeType.digiRakuQuestionnaireNoAnswer:
                    if (isExaminee && markErrorSetting.TargetColumNames.Any(c => sourceTable.Columns.Contains(c) && row[c].ToString().Length == 0))
                    {
                        return new[] { markErrorSetting };
                    }
                    return new MarkErrorSetting[0];

                default:
                    return base.CheckError(sourceTable, rowIndex, markErrorSetting, duplicationErrorKeyValues, markErrorSettingEntity);
            }
        }

        /// <summary>
        /// 名簿に存在しないか. True (an error) when no entry of the name list has the row's keys.
        /// </summary>
        public bool CheckNotExistNameListError(DataRow targetRow, Namelist nameList)
        {
            return !nameList.CheckContainsNamelist(targetRow);
        }

        public void AddToNameList(DataRow targetRow)
        {
            nameList.AddToNameList(targetRow);
        }

        /// <summary>
        /// Adds the sheet's examinee to the name list when the sheet holds a roster error.
        /// </summary>
        public bool AddToNameListIfNameListError(int sheetOrderNumber)
        {
            bool hasNameListError = markErrorTypeDict.Any(kv => kv.Key.Item1 == sheetOrderNumber && kv.Value.MarkErrorNumber != 0
                && markErrorDifinitionEntity.GetErrorJudgeType(kv.Value.MarkErrorNumber) == ErrorJudgeType.nameListError);
            if (!hasNameListError)
            {
                return false;
            }
            nameList.AddToNameList(GetRow(displayScannedDataTable, sheetOrderNumber));
            return true;
        }

        public void UpdateNameListToDB()
        {
            nameList.UpdataNameListToDB();
        }

        public virtual void UpdateShimei(ref DataRow targetRow)
        {
            if (keyColumnDisplayNames.Count > 0)
            {
                nameList.SetShimei(ref targetRow);
            }
        }

        public void UpdateScore(ref DataRow targetRow)
        {
            questionSetting.SetScore(ref targetRow);
        }

        /// <summary>
        /// 設問の得点: the score the question gets on the sheet's row of sourceTable.
        /// </summary>
        public decimal getQuestonScore(DataTable sourceTable, int sheetOrderNumber, string columnDisplayName)
        {
            DataRow row = GetRow(sourceTable, sheetOrderNumber);
            return questionSetting.GetScore_targetQuestion(ref row, columnDisplayName);
        }

        /// <summary>
        /// The score the question gets for the given marks (instead of the row's).
        /// </summary>
        public decimal getQuestonScore(DataTable sourceTable, int sheetOrderNumber, string columnDisplayName, List<string> markValueList)
        {
            DataRow row = GetRow(sourceTable, sheetOrderNumber);
            return questionSetting.GetScore_targetQuestion(ref row, columnDisplayName, markValueList);
        }

        private static DataRow GetRow(DataTable sourceTable, int sheetOrderNumber)
        {
            return sourceTable.AsEnumerable()
                .First(r => r.RowState != DataRowState.Deleted && Convert.ToInt32(r["sheetOrderNumber"]) == sheetOrderNumber);
        }

        public bool ContainScoreColumn(DataTable targetTable)
        {
            return targetTable.Columns.Contains(QuestionSetting.GetScoreColumnName());
        }

        public decimal GetDecisionTypeScore_Correct(string questionName)
        {
            return questionSetting.GetDecisionTypeScore_Correct(questionName);
        }

        public decimal GetDecisionTypeScore_Partial(string questionName)
        {
            return questionSetting.GetDecisionTypeScore_Partial(questionName);
        }

        public string GetDecisionSymbol_Correct(string questionName)
        {
            return questionSetting.GetDecisionSymbol_Correct(questionName);
        }

        public string GetDecisionSymbol_Partial(string questionName)
        {
            return questionSetting.GetDecisionSymbol_Partial(questionName);
        }

        public string GetDecisionSymbol_Incorrect(string questionName)
        {
            return questionSetting.GetDecisionSymbol_Incorrect(questionName);
        }

        public Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum GetScoringType(string columnName)
        {
            return QuestionSetting.GetScoringTypeEnum(questionSetting.questionSettingEntity, columnName);
        }

        public bool isExistQuestionSetting(string columnName)
        {
            return QuestionSetting.isExistQuestionSetting(questionSetting.questionSettingEntity, columnName);
        }

        public long GetQuestionID(string columnName)
        {
            return questionSetting.GetQuestionID(columnName);
        }

        /// <summary>
        /// The first column at or after startColumnIndex that still has an unscored cell, and the
        /// names of all such columns joined by tabs; (-1, "") when every cell is scored. With
        /// targetCheckCell, only while the unscored error is one the user has ticked.
        /// </summary>
        public Tuple<int, string> GetNotScoringCellFirst(bool targetCheckCell, int startColumnIndex)
        {
            var notScoringColumns = new List<string>();
            int firstIndex = -1;
            for (int i = Math.Max(startColumnIndex, 0); i < displayScannedDataTable.Columns.Count; i++)
            {
                string columnName = displayScannedDataTable.Columns[i].ColumnName;
                bool notScored = markErrorTypeDict.Any(kv => kv.Key.Item2 == columnName && kv.Value.MarkErrorNumber != 0
                    && markErrorDifinitionEntity.GetErrorJudgeType(kv.Value.MarkErrorNumber) == ErrorJudgeType.notScoring
                    && (!targetCheckCell || IsCheckedError(kv.Value.MarkErrorNumber)));
                if (notScored)
                {
                    if (firstIndex < 0) firstIndex = i;
                    notScoringColumns.Add(columnName);
                }
            }
            return new Tuple<int, string>(firstIndex, string.Join("\t", notScoringColumns));
        }

        private bool IsCheckedError(long markErrorNumber)
        {
            return errorCountTable.AsEnumerable().Any(row => row.Field<long>("markErrorType") == markErrorNumber && Convert.ToBoolean(row.Field<object>("isChecked")));
        }

        /// <summary>
        /// 名簿テーブル: the name list entries of a parent data unit.
        /// </summary>
        public static DataTable GetNameListTable(string connStringNameList, long namelistParentDuId, DBType dbType)
        {
            using (var nameList = new Namelist(connStringNameList, namelistParentDuId, dbType))
            {
                return nameList.ConfirmingNamelistDt.Copy();
            }
        }

        /// <summary>
        /// 表示用DataTableから確認しない列を削除する: the roster items that are no key of the name list
        /// and the questions that are not scored.
        /// </summary>
        public static void RemoveNotUseColumn(ref IList<string> columnDisplayNames, ref DataTable displayScannedDataTable,
            Namelist nameList, QuestionSetting questionSetting, SheetInfoEntity sheetInfoEntity)
        {
            RemoveColumns(ref columnDisplayNames, displayScannedDataTable, columnName =>
                UseMarkCategoryChecker.CheckUseMarkCategory(nameList.namelistEntity, questionSetting.questionSettingEntity,
                    columnName, sheetInfoEntity.GetMarkGroupType(columnName)));
        }

        /// <summary>
        /// As above, for one data folder user: questions assigned to others are removed too.
        /// </summary>
        public static void RemoveNotUseColumn(ref IList<string> columnDisplayNames, ref DataTable displayScannedDataTable,
            Namelist nameList, QuestionSetting questionSetting, SheetInfoEntity sheetInfoEntity, DataFolderUserEntity dataFolderUserEntity)
        {
            RemoveColumns(ref columnDisplayNames, displayScannedDataTable, columnName =>
                UseMarkCategoryChecker.CheckUseMarkCategory(nameList.namelistEntity, questionSetting.questionSettingEntity as Definition.QuestionSetting.QuestionSettingEntityWithScorer,
                    dataFolderUserEntity, columnName, sheetInfoEntity.GetMarkGroupType(columnName)));
        }

        protected static void RemoveColumns(ref IList<string> columnDisplayNames, DataTable displayScannedDataTable, Func<string, bool> isUsed)
        {
            var used = new List<string>();
            foreach (string columnName in columnDisplayNames)
            {
                if (isUsed(columnName))
                {
                    used.Add(columnName);
                }
                else if (displayScannedDataTable.Columns.Contains(columnName))
                {
                    displayScannedDataTable.Columns.Remove(columnName);
                }
            }
            columnDisplayNames = used;
        }
    }
}
