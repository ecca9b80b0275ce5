/*
 * Hands out per-test data objects for report building and memoizes each one so repeated requests
 * for the same test ID reuse it. Sheet layouts, result data factories and namelists are each built
 * on first request and then kept in dictionaries keyed by test ID. Most table getters go through
 * GetResultDataFactory, which in turn calls GetSheetInfoEntity, so a test's sheet info is loaded
 * before its results. Rank tables pool the scores of every same-named sibling test and rank them
 * together. Callers can also store and retrieve dataset lists and exam tables in two public
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Definition;


namespace ReportCreatorBL
{
    public class ResultDataFactory_All : IDisposable
    {
        /// <summary>
        /// Only stores settings and builds the master-database entities; the lazily filled caches
        /// stay null until their getters first run. An empty rootSaveDirectoryPath, which is the
        /// default, makes GetSheetInfoEntity use the creation overload that takes no root path.
        /// </summary>
        public ResultDataFactory_All(string connectionString_Master, Core.BaseDAO.DBType dbType_Master, Dictionary<long, string> directoryPathDictionary, string connectionString_SheetInfo, Core.BaseDAO.DBType dbType_SheetInfo, string customSheetInfoDirectoryPath, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, string rootSaveDirectoryPath = "")
        {
            this.connectionString_Master = connectionString_Master;
            this.dbType_Master = dbType_Master;
            this.connectionString_SheetInfo = connectionString_SheetInfo;
            this.dbType_SheetInfo = dbType_SheetInfo;
            this.customSheetInfoDirectoryPath = customSheetInfoDirectoryPath;
            this.directoryPathDictionary = directoryPathDictionary;
            this.dsListDic = new Dictionary<long, List<DataSet>>();
            this.ExamDataDts = new Dictionary<string, DataTable>();
            this.dataunitEntity = new DataunitEntity(connectionString_Master, dbType_Master);
            this.outputExamGroupEntity = new Definition.OutputExamGroupEntity(this.dataunitEntity);
            this.rootSaveDirectoryPath = rootSaveDirectoryPath;
            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
        }

        private string connectionString_Master;
        private Core.BaseDAO.DBType dbType_Master;
        private string connectionString_SheetInfo;
        private Core.BaseDAO.DBType dbType_SheetInfo;
        private string customSheetInfoDirectoryPath;
        private Dictionary<long, string> directoryPathDictionary;
        /// <summary>
        /// Cache of result factories by test ID, created on the first GetResultDataFactory call.
        /// </summary>
        private Dictionary<long, ResultDataFactory> resultDataFactoryDictionary;

        public Definition.DataunitEntity dataunitEntity;
        public Definition.DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM;

        private Definition.OutputExamGroupEntity outputExamGroupEntity;
        private string rootSaveDirectoryPath;

        /// <summary>
        /// Cache filled by GetNamelistEntity; null until that method first runs.
        /// </summary>
        private Dictionary<long, Definition.NamelistEntity> namelistEntityDictionary;
        /// <summary>
        /// Cache filled by GetSheetInfoEntity; null until that method first runs.
        /// </summary>
        private Dictionary<long, Definition.SheetInfoEntity> sheetInfoEntityDictionary;
        [Obsolete]
        private List<Definition.QuestionSetting.QuestionSettingEntity> questionSettingEntityList;
        /// <summary>
        /// Test ID the cached question setting list was built for; null until a list has been
        /// built.
        /// </summary>
        private long? questionSettingEntityListTestID;
        /// <summary>
        /// Holds one rank table per test, each named by the test ID's string form; created on
        /// demand by GetRankDataSet.
        /// </summary>
        private DataSet rankDataSet;

        /// <summary>
        /// Dataset lists stored by adddsList, keyed by test ID; the first list stored for an ID is
        /// kept.
        /// </summary>
        public Dictionary<long, List<DataSet>> dsListDic;
        /// <summary>
        /// Exam tables keyed by exam ID string; setExamDataTable replaces any existing entry.
        /// </summary>
        public Dictionary<string, DataTable> ExamDataDts;

        /// <summary>
        /// Returns the cached namelist for the test, building it from the master connection with no
        /// preloaded table on the first request.
        /// </summary>
        public Definition.NamelistEntity GetNamelistEntity(long testID)
        {
            if (this.namelistEntityDictionary == null)
            {
                this.namelistEntityDictionary = new Dictionary<long, NamelistEntity>();
            }

            if (this.namelistEntityDictionary.ContainsKey(testID))
            {
                return this.namelistEntityDictionary[testID];
            }
            else
            {
                Definition.NamelistEntity namelistEntity = new Definition.NamelistEntity(connectionString_Master, testID, (DataTable)null, dbType_Master);
                this.namelistEntityDictionary.Add(testID, namelistEntity);
                return namelistEntity;
            }
        }
        /// <summary>
        /// Builds the sheet layout for a test once, from the test's "sheetType" option, and returns
        /// the cached instance afterwards.
        /// </summary>
        public SheetInfoEntity GetSheetInfoEntity(long testID)
        {
            if (this.sheetInfoEntityDictionary == null)
            {
                this.sheetInfoEntityDictionary = new Dictionary<long, SheetInfoEntity>();
            }

            if (!this.sheetInfoEntityDictionary.ContainsKey(testID))
            {
                string sheetType = dataunitEntity.GetOptionValue(testID, "sheetType");
                string[] sheetInfoPatternArray;
                // This one sheet type is matched under three patterns: for "SN-0431" the array is
                // {"SN-0431", "SN-0431L", "SN-0431R"}. Any other type, including null, is passed
                // as a single-element array.
                if (sheetType == "SN-0431")
                {
                    sheetInfoPatternArray = new string[]{sheetType,
                        sheetType + "L",
                        sheetType + "R"};
                }
                else
                {
                    sheetInfoPatternArray = new string[] { sheetType };
                }

                SheetInfoEntity sheetInfoEntity;
                if (string.IsNullOrEmpty(this.rootSaveDirectoryPath))
                {
                    sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connectionString_SheetInfo, customSheetInfoDirectoryPath, sheetInfoPatternArray, dbType_SheetInfo);
                }
                else
                {
                    sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connectionString_SheetInfo, customSheetInfoDirectoryPath, rootSaveDirectoryPath, sheetInfoPatternArray, dbType_SheetInfo);
                }
                sheetInfoEntityDictionary.Add(testID, sheetInfoEntity);
            }
            return this.sheetInfoEntityDictionary[testID];
        }
        /// <summary>
        /// Keeps only one list, for the last test ID requested, so alternating between two IDs
        /// rebuilds the list on every call.
        /// </summary>
        public List<Definition.QuestionSetting.QuestionSettingEntity> GetQuestionSettingEntityList(long testID)
        {
            if (questionSettingEntityList == null || questionSettingEntityListTestID != testID)
            {
                questionSettingEntityList = new QuestionSettingEntityListCreator().CreateQuestionSettingEntityList(connectionString_Master, testID, GetSheetInfoEntity(testID), dataunitEntity, dbType_Master);
                questionSettingEntityListTestID = testID;
            }

            
            // A cached list with exactly one entry whose ParentID differs from testID is rebuilt.
            // questionSettingEntityListTestID already holds testID, so it is not reassigned here.
            if (questionSettingEntityList.Count == 1)
            {
                if (questionSettingEntityList[0].ParentID != testID)
                {
                    questionSettingEntityList = new QuestionSettingEntityListCreator().CreateQuestionSettingEntityList(connectionString_Master, testID, GetSheetInfoEntity(testID), dataunitEntity, dbType_Master);
                }
            }
            return questionSettingEntityList;
        }
        /// <summary>
        /// Lazily creates the shared rank dataset. GetTestRankDt calls this before it adds tables
        /// to the field directly.
        /// </summary>
        private DataSet GetRankDataSet()
        {
            if (rankDataSet == null)
                rankDataSet = new DataSet();
            return rankDataSet;
        }

        /// <summary>
        /// Collects the given test plus every type2 or type3 child of the partner exams of its
        /// parent whose name equals this test's name. The given ID is always first in the list, so
        /// the list is never empty.
        /// </summary>
        public List<long> GetTestIDList_SameFolder_SameName(long testID)
        {
            string dataunitName = dataunitEntity.GetDataunitName(testID);
            List<long> returnList = new List<long>();
            returnList.Add(testID);
            long parentTestID = dataunitEntity.GetParentDataunitID(testID);
            // Partner exams are looked up from the parent unit, not from testID itself.
            List<long> pertnerExamIDList = outputExamGroupEntity.GetPertnerExamIDList(parentTestID);
            foreach (long examID in pertnerExamIDList)
            {
                List<long> categoryTestIDList = dataunitEntity.GetChildDataunitIdList(examID);
                foreach (long categoryTestID in categoryTestIDList)
                {
                    DataunitType type = dataunitEntity.GetDataunitType(categoryTestID);
                    if (type == DataunitType.type2 ||
                        type == DataunitType.type3 ||
                        type == DataunitType.type3)
                    {
                        string categoryDataunitName = dataunitEntity.GetDataunitName(categoryTestID);
                        if (dataunitName == categoryDataunitName)
                        {
                            returnList.Add(categoryTestID);
                        }
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// Returns the cached factory for the test or builds one. A sheetInfoEntity argument is
        /// only used when the factory is first created; once an ID is cached, later arguments are
        /// ignored.
        /// </summary>
        public ResultDataFactory GetResultDataFactory(long testID, SheetInfoEntity sheetInfoEntity = null)
        {
            if (this.resultDataFactoryDictionary == null)
            {
                this.resultDataFactoryDictionary = new Dictionary<long, ResultDataFactory>();
            }

            if (this.resultDataFactoryDictionary.ContainsKey(testID))
            {
                return this.resultDataFactoryDictionary[testID];
            }
            else
            {
                ResultDataFactory resultDataFactory;
                if (sheetInfoEntity != null)
                {
                    resultDataFactory = new ResultDataFactory(connectionString_Master, testID, sheetInfoEntity, dbType_Master, directoryPathDictionary, downloadDataEntity_GGLCLSRM);
                }
                else
                {
                    // With no sheet info supplied, the cached one from GetSheetInfoEntity is used,
                    // so the layout is loaded if it has not been already.
                    resultDataFactory = new ResultDataFactory(connectionString_Master, testID, GetSheetInfoEntity(testID), dbType_Master, directoryPathDictionary, downloadDataEntity_GGLCLSRM);
                }

                this.resultDataFactoryDictionary.Add(testID, resultDataFactory);

                return resultDataFactory;
            }
        }

        /// <summary>
        /// Delegates to the test's cached factory, creating it first if needed.
        /// </summary>
        public DataTable GetTestScoreDataTable(long testID)
        {
            return this.GetResultDataFactory(testID).GetTestScoreDataTable(testID);
        }

        public DataTable GetfirstAnsDataTable(long testID)
        {
            return this.GetResultDataFactory(testID).GetfirstAnsDataTable(testID);
        }
        public List<string> GetNamelistsKeyPropertyNameList(long testID)
        {
            return this.GetResultDataFactory(testID).GetNamelistsKeyPropertyNameList();
        }
        /// <summary>
        /// Looks up the category score table in the factory's result dataset by the generated table
        /// name. It returns null rather than throwing when that category has no table.
        /// </summary>
        public DataTable GetCategoryScoreDt(long dataunitId, string categoryName)
        {
            ResultDataFactory resultDataFactory = this.GetResultDataFactory(dataunitId);
            DataSet resultDataset = resultDataFactory.GetResultDataset();
            string tableName = ResultDatasetCreator.CreateCategoryScoreTableName(dataunitId, categoryName);
            if (resultDataset.Tables.Contains(tableName))
            {
                return resultDataset.Tables[tableName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup as GetCategoryScoreDt but for the errata table; null when absent.
        /// </summary>
        public DataTable GetTestErrataDataTable(long testId)
        {
            ResultDataFactory resultDataFactory = this.GetResultDataFactory(testId);
            DataSet resultDataset = resultDataFactory.GetResultDataset();
            string tableName = ResultDatasetCreator.CreateErrataTableName(testId);
            if (resultDataset.Tables.Contains(tableName))
            {
                return resultDataset.Tables[tableName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup pattern for the mark value table; null when absent.
        /// </summary>
        public DataTable GetTestMarkValueDataTable(long testID)
        {
            ResultDataFactory resultDataFactory = this.GetResultDataFactory(testID);
            DataSet resultDataset = resultDataFactory.GetResultDataset();
            string tableName = ResultDatasetCreator.CreateMarkValueTableName(testID);
            if (resultDataset.Tables.Contains(tableName))
            {
                return resultDataset.Tables[tableName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup pattern for the score table; null when absent.
        /// </summary>
        public DataTable GetTestScoreTable(long testID)
        {
            ResultDataFactory resultDataFactory = this.GetResultDataFactory(testID);
            DataSet resultDataset = resultDataFactory.GetResultDataset();
            string tableName = ResultDatasetCreator.CreateScoreTableName(testID);
            if (resultDataset.Tables.Contains(tableName))
            {
                return resultDataset.Tables[tableName];
            }
            else
            {
                return null;
            }
        }
        public DataTable GetExamineeDt(long testID)
        {
            ResultDataFactory resultDataFactory = this.GetResultDataFactory(testID);
            return resultDataFactory.GetExamineeDt();
        }

        /// <summary>
        /// Ranks every examinee who has data across all same-named tests of the group. The result
        /// is cached in the rank dataset under testId's string, so later calls return the stored
        /// table even if the underlying scores have changed.
        /// </summary>
        public DataTable GetTestRankDt(long testId)
        {
            List<long> sameNameTestIDList = GetTestIDList_SameFolder_SameName(testId);
            DataSet rankDataset = GetRankDataSet();
            // The same-name ID list above is computed before this cache check, so its lookups run
            // on every call.
            if (rankDataset.Tables.Contains(testId.ToString()))
            {
                return rankDataset.Tables[testId.ToString()];
            }
            else
            {
                DataSet examineeDataSet = new DataSet();
                foreach (long sameNameTestID in sameNameTestIDList)
                {
                    // Copy() is needed because a DataTable cannot belong to two DataSets at once,
                    // and the originals still belong to their factories' datasets.
                    examineeDataSet.Tables.Add(GetExamineeDt(sameNameTestID).Copy());
                }
                DataTable dt = new DataTable(testId.ToString());
                dt.Columns.Add("examineeID", typeof(long));
                dt.Columns.Add("testID", typeof(long));
                dt.Columns.Add("score", typeof(decimal));
                dt.Columns.Add("rank", typeof(int));
                dt.Columns.Add("rankStr", typeof(string));
                foreach(long sameNameTestId in sameNameTestIDList)
                {
                    DataTable scoreDt = GetTestScoreDataTable(sameNameTestId);
                    if (scoreDt != null)
                    {
                        foreach (DataRow row in scoreDt.Rows)
                        {
                            // Only rows flagged as having examinee data are ranked. bool.Parse
                            // accepts only "True" or "False", so an empty or DBNull value throws
                            // FormatException.
                            if (bool.Parse(row["existsExamineeData"].ToString()))
                            {
                                DataRow dr = dt.NewRow();
                                dr["examineeID"] = row["NAMELISTID"];
                                dr["testID"] = sameNameTestId;
                                // The score comes from the score table's named score column. It is
                                // parsed from its string form, which throws if the cell is empty.
                                dr["score"] = decimal.Parse(row["得点"].ToString());
                                dt.Rows.Add(dr);
                            }
                        }
                    }
                }
                //rankランク算出
                if(dt.Rows.Count > 0)
                {
                    int i = 1;
                    // Sorting the view by descending score gives standard competition ranking.
                    // Equal scores share a rank, and the next lower score takes its position. For
                    // example, scores 90, 80, 80, 70 get ranks 1, 2, 2, 4.
                    using (DataView dataView = new DataView(dt, "", "[score] DESC", DataViewRowState.CurrentRows))
                    {
                        decimal topScore = decimal.Parse(dataView[0]["score"].ToString());
                        dataView[0]["rank"] = i;
                        for(int s = 1; s < dataView.Count; s ++)
                        {
                            decimal score = decimal.Parse(dataView[s]["score"].ToString());
                            if(topScore > score)
                            {
                                // On a drop in score, the rank jumps to the 1-based position s + 1
                                // and skips the places taken by ties.
                                i = s + 1;
                            }
                            // Writing through the DataView row updates the underlying row in dt.
                            dataView[s]["rank"] = i;
                            topScore = score;
                        }
                    }
                }
                // GetRankDataSet has already run above, so the field is non-null here. Adding a
                // second table with the same name would throw, which the cache check prevents.
                this.rankDataSet.Tables.Add(dt);
                return dt;
            }
        }
        /// <summary>
        /// Same pooled ranking as the single-argument overload, restricted to examinees whose
        /// NAMELISTID is in examineeIdList. Ranks are relative to that subset only. The result is
        /// not cached, so each call rebuilds it.
        /// </summary>
        public DataTable GetTestRankDt(long testId,List<long> examineeIdList)
        {
            List<long> sameNameTestIDList = GetTestIDList_SameFolder_SameName(testId);
            DataSet rankDataset = new DataSet();
            foreach (long sameNameTestID in sameNameTestIDList)
            {
                rankDataset.Tables.Add(GetExamineeDt(sameNameTestID).Copy());
            }
            DataTable dt = new DataTable(testId.ToString());
            dt.Columns.Add("examineeID", typeof(long));
            dt.Columns.Add("testID", typeof(long));
            dt.Columns.Add("score", typeof(decimal));
            dt.Columns.Add("rank", typeof(int));
            dt.Columns.Add("rankStr", typeof(string));
            foreach (long sameNameTestId in sameNameTestIDList)
            {
                DataTable scoreDt = GetTestScoreDataTable(sameNameTestId);
                if (scoreDt != null)
                {
                    foreach (DataRow row in scoreDt.Rows)
                    {
                        if (bool.Parse(row["existsExamineeData"].ToString())
                            && examineeIdList.Contains(row.Field<long>("NAMELISTID")))
                        {
                            DataRow dr = dt.NewRow();
                            dr["examineeID"] = row["NAMELISTID"];
                            dr["testID"] = sameNameTestId;
                            dr["score"] = decimal.Parse(row["得点"].ToString());
                            dt.Rows.Add(dr);
                        }
                    }
                }
            }
            //rankランク算出
            if (dt.Rows.Count > 0)
            {
                // Ranks ties the same way as the cached overload: scores 90, 80, 80, 70 become 1,
                // 2, 2, 4.
                int i = 1;
                using (DataView dataView = new DataView(dt, "", "[score] DESC", DataViewRowState.CurrentRows))
                {
                    decimal topScore = decimal.Parse(dataView[0]["score"].ToString());
                    dataView[0]["rank"] = i;
                    for (int s = 1; s < dataView.Count; s++)
                    {
                        decimal score = decimal.Parse(dataView[s]["score"].ToString());
                        if (topScore > score)
                        {
                            i = s + 1;
                        }
                        dataView[s]["rank"] = i;
                        topScore = score;
                    }
                }
            }
            return dt;
        }
        public string getTestName(long testID)
        {
            return dataunitEntity.GetDataunitName(testID);
        }
        /// <summary>
        /// Returns null, not an empty list, when nothing was stored for the test.
        /// </summary>
        public List<DataSet> GetdsList(long testId)
        {

            if (dsListDic.ContainsKey(testId))
            {
                return dsListDic[testId];
            }
            else return null;
        }
        /// <summary>
        /// A second call for the same test ID is ignored, so the first stored list stays in place.
        /// </summary>
        public void adddsList(long testId, List<DataSet> dsList)
        {
            if (!dsListDic.ContainsKey(testId))
            {
                dsListDic.Add(testId, dsList);
            }
        }
        public bool checkExamDt(string examId)
        {
            if (ExamDataDts.ContainsKey(examId))
            {
                return true;
            }
            else{
                return false;
            }
        }
        /// <summary>
        /// Returns null when no table is stored under examId.
        /// </summary>
        public DataTable getExamDataTable(string examineeId,string examId)
        {
            if (ExamDataDts.ContainsKey(examId)) {
                return ExamDataDts[examId];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Replaces any table already stored under examId, so the last table set wins.
        /// </summary>
        public void setExamDataTable(DataTable newdt,string examId)
        {
            if (ExamDataDts.ContainsKey(examId))
            {
                ExamDataDts.Remove(examId);
                ExamDataDts.Add(examId, newdt);
            }
            else
            {
                ExamDataDts.Add(examId, newdt);
            }
        }
        /// <summary>
        /// Set once disposal has run, so later Dispose calls return immediately.
        /// </summary>
        private bool disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern: the flag guards against repeat work, and a true disposing
        /// argument means the call came from Dispose rather than a finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                
            }

            disposed = true;
        }
    }
}
