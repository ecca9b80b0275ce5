using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Definition.QuestionSetting
{
    /// <summary>
    /// 採点者付きの設問設定。Besides the base tables it holds the question-to-scorer table
    /// (QUESTIONSCORERTABLE) of the subject and the data folder's scorers (sub-users), and shows
    /// each question's scorer in the 採点者 column of the display table.
    /// </summary>
    public class QuestionSettingEntityWithScorer : QuestionSettingEntity
    {
        private const string tableName_SCORERTABLE = "SCORERTABLE";
        private const string columnName_displayTable_Scorer = "採点者";

        private const string columnName_QUESTIONSCORERTABLE_QUESTIONSCORERID = "QUESTIONSCORERID";
        private const string columnName_QUESTIONSCORERTABLE_QUESTIONID = "QUESTIONID";
        private const string columnName_QUESTIONSCORERTABLE_PARENTID = "PARENTID";
        private const string columnName_QUESTIONSCORERTABLE_ORDERNUMBER = "ORDERNUMBER";
        private const string columnName_QUESTIONSCORERTABLE_SCORERID = "SCORERID";

        /// <summary>
        /// "dataUnitID_subSerialNumber" keys of the scorers the last registration assigned.
        /// </summary>
        public static List<string> DataUnitID_SubSerialNumberList = new List<string>();

        private readonly DataFolderUserEntity dataFolderUserEntity;

        public QuestionSettingEntityWithScorer(string connectionString, long parentId, SheetInfoEntity sheetInfoEntity, string sheetType, Core.BaseDAO.DBType dbType)
            : base(connectionString, parentId, sheetInfoEntity, sheetType, dbType)
        {
            using (var qDao = new CommonXDAO.Question(connectionString, Core.BaseDAO.DBType.SQLite))
            {
                var questionScorerDt = qDao.GetQUESTIONSCORER(parentId);
                questionScorerDt.TableName = GettableName_QUESTIONSCORERTABLE();
                dataset.Tables.Add(questionScorerDt);
            }

            dataFolderUserEntity = DataFolderUserEntity.GetDataFolderUserEntity(connectionString, Core.BaseDAO.DBType.SQLite);
            var scorerDt = dataFolderUserEntity.GetSubusersDt();
            scorerDt.TableName = tableName_SCORERTABLE;
            dataset.Tables.Add(scorerDt);

            // The display table is built again by the creator that fills the 採点者 column.
            var displayDt = new questionSettingDisplayDtCreator().CreateDisplayDt(this.QuestionDt, this.CategoryChoicesDt, this.QuestionCategoryDt, this.QuestionCategoryItemDt,
                this.QuestionScorerDt, this.ScorerDt, parentId, new DataunitEntity(connectionString, Core.BaseDAO.DBType.SQLite).KamokuIsJikosaitenn(parentId));
            dataset.Tables.Remove(GetTableName_displayTable());
            dataset.Tables.Add(displayDt);
            this.setIsCreateScoreColumnAndRow();
        }

        /// <summary>採点者（サブユーザー）の一覧。The 採点者名 column holds the name.</summary>
        public DataTable ScorerDt
        {
            get { return dataset.Tables[tableName_SCORERTABLE]; }
        }

        /// <summary>設問と採点者の対応（QUESTIONSCORERTABLE）。</summary>
        public DataTable QuestionScorerDt
        {
            get { return dataset.Tables[GettableName_QUESTIONSCORERTABLE()]; }
        }

        /// <summary>
        /// The scorer (DATAFOLDERUSERID) assigned to the question, or -1 when it has none.
        /// </summary>
        public long GetScorerID(string questionName)
        {
            var questionIDs = this.DisplayQuestionSettingDt.AsEnumerable()
                .Where(row => row[GetColumnName_displayTable_QuestionName()].ToString() == questionName)
                .Select(row => Convert.ToInt64(row[GetColumnName_displayTable_Id()]));
            foreach (long questionID in questionIDs)
            {
                var scorerRow = this.QuestionScorerDt.AsEnumerable()
                    .LastOrDefault(row => Convert.ToInt64(row[columnName_QUESTIONSCORERTABLE_QUESTIONID]) == questionID);
                if (scorerRow != null && scorerRow[columnName_QUESTIONSCORERTABLE_SCORERID].ToString().Length > 0)
                {
                    return Convert.ToInt64(scorerRow[columnName_QUESTIONSCORERTABLE_SCORERID]);
                }
            }
            return -1;
        }

        /// <summary>Licence codes of the data folder's users (deleted ones too when asked).</summary>
        public IEnumerable<string> GetAllUsersCode(bool containDeletedUser)
        {
            return dataFolderUserEntity.GetAllUsersCode(containDeletedUser);
        }

        /// <summary>
        /// The SQLite file one scorer uses for online (parallel) scoring of a test:
        /// RootSaveDirectoryPath\OnlineScoring\{userTestId}.db. With createDirectory the folder is
        /// made when missing.
        /// </summary>
        public static string GetOlineScoringDbFile(string userTestId, string rootSaveDirectoryPath, bool createDirectory = true)
        {
            string directoryPath = Path.Combine(rootSaveDirectoryPath, "OnlineScoring");
            if (createDirectory && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            return Path.Combine(directoryPath, userTestId + ".db");
        }

        public static string GetTableName_SCORERTABLE()
        {
            return tableName_SCORERTABLE;
        }

        public static string GetColumnName_displayTable_Scorer()
        {
            return columnName_displayTable_Scorer;
        }

        public static string GetColumnName_QUESTIONSCORERTABLE_QUESTIONSCORERID()
        {
            return columnName_QUESTIONSCORERTABLE_QUESTIONSCORERID;
        }

        public static string GetColumnName_QUESTIONSCORERTABLE_QUESTIONID()
        {
            return columnName_QUESTIONSCORERTABLE_QUESTIONID;
        }

        public static string GetColumnName_QUESTIONSCORERTABLE_PARENTID()
        {
            return columnName_QUESTIONSCORERTABLE_PARENTID;
        }

        public static string GetColumnName_QUESTIONSCORERTABLE_ORDERNUMBER()
        {
            return columnName_QUESTIONSCORERTABLE_ORDERNUMBER;
        }

        public static string GetColumnName_QUESTIONSCORERTABLE_SCORERID()
        {
            return columnName_QUESTIONSCORERTABLE_SCORERID;
        }
    }
}
