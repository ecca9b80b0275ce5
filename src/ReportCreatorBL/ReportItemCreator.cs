/*
 * Builds the values that fill cells of an Excel report for one parent data unit. Each cell query
 * arrives as a DataTable whose first row carries parameters such as ExamineeId, a property name, a
 * test name or a choice index. The constructor stores the connection settings and loads optional
 * setting files found two directory levels above customSheetInfoDirectoryPath. It then obtains
 * resultDataFactory from a lazily created ResultDataFactory_All, and almost every query method
 * reads its data through that factory. Most methods map display names to stored names or codes
 * with ArgumentConverter before looking anything up. Several methods also write into the caller's
 * DataTable as a side effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;

using Core;
using static Core.BaseDAO;


using Definition;
using Definition.QuestionSetting;


namespace ReportCreatorBL
{    /// <summary>
     /// エクセルの出力に必要なデータを生成する。
     /// </summary>
    public partial class ReportItemCreator : IDisposable
    {
        /// <summary>
        /// 教科リスト
        /// 国語
        /// </summary>
        public int kokugoKamokuCount = 0;
        /// <summary>
        /// 接続文字列
        /// </summary>
        [Obsolete("我が名はアシタカ、")]
        string connectionString_Master;

        /// <summary>
        /// DB様式
        /// </summary>
        [Obsolete("黙れ小僧!!")]
        DBType dbType_Master;

        /// <summary>
        /// Sheet-info connection settings; within this class they are only handed on to
        /// ResultDataFactory_All when GetResultDataFactory_All first creates it.
        /// </summary>
        string connectionString_SheetInfo;
        Core.BaseDAO.DBType dbType_SheetInfo;

        /// <summary>
        /// The constructor climbs two directory levels from this path to find its setting files:
        /// for "a\b\c" it looks in "a", but for "a\b\c\" the trailing separator shifts the result
        /// to "a\b".
        /// </summary>
        string customSheetInfoDirectoryPath;
        /// <summary>
        /// 親階層の値
        /// </summary>
        long parentDataunitId;

        /// <summary>
        /// Used only as the unitID filter on the output-pattern table in
        /// GetExamineeTestIdList_Attending.
        /// </summary>
        long FolderID;
        /// <summary>
        /// シートの情報
        /// </summary>
        private DataunitEntity dataUnitEntity;
        /// <summary>
        /// Together with parentDataunitId, this selects the ResultDataFactory in the constructor.
        /// </summary>
        [Obsolete("そなたはたちは//")]
        SheetInfoEntity sheetInfoEntity;

        /// <summary>
        /// ディレクトリパス
        /// </summary>
        [Obsolete("バルス!!")]
        Dictionary<long, string> directoryPathDictionary;

        /// <summary>
        /// 帳票にデータを追加するクラス
        /// </summary>
        ResultDataFactory resultDataFactory;

        /// <summary>
        /// ex:知能診断結果表のみ複数疇らないか？	複数なら、deleteSheetAllDataを複数実行する必要がある。
        /// </summary>
        Hashtable resultDataFactoryHt;
        /// <summary>
        /// ex:知能診断結果表のみ複数疇らないか？	複数なら、deleteSheetAllDataを複数実行する必要がある。
        /// </summary>
        ResultDataFactory_All resultDataFactory_All;


        /// <summary>
        /// Stays null unless outputSettingMrk.xssd exists; when loaded it holds the
        /// tableName_outPutPattern and tableName_examType tables that getOutPutPatternDt and
        /// GetExamineeTestIdList_Attending read.
        /// </summary>
        public DataSet examTypeds;
        public long[] oldExamIDs;
        /// <summary>
        /// The "choiceOutPut" table of choiceOutPutsetting.xml, with string columns itemName and
        /// checkCol; null when the file or the table is absent, and the choice methods then return
        /// null or "".
        /// </summary>
        private DataTable choiceOutPutdt;
        /// <summary>
        /// The whole choice-setting DataSet, kept so that getIsOutputChartImage can read its
        /// choiceGraphOutPut table.
        /// </summary>
        private DataSet choiceOutPutsettingDs;

        /// <summary>
        /// Column names expected in the parameter DataTable's first row; the public static getters
        /// below expose several of them so other code can build matching tables.
        /// </summary>
        const string columnName_DataunitId = "DataunitId";
        const string columnName_NamelistParentId = "NamelistParentId";
        const string columnName_ExamineeId = "ExamineeId";
        const string columnName_ExamineePropertyName = "ExamineePropertyName";
        const string columnName_ExamineePropertyValue = "ExamineePropertyValue";
        /// <summary>
        /// These two names are Japanese column headers and must match the headers in the report
        /// setting exactly, or the row lookups that use them throw.
        /// </summary>
        const string columnName_TestName = "テスト";
        const string columnName_TestCategoryName = "categoryName";
        const string columnName_ChoiceOutPut = "ChoiceOutPut";
        //設定帳票(xmslx)の科目と同名カラムにコードを当てる時に使用
        const string columnName_TestCategoryItemName = "categoryItemName";
        const string columnName_TestOptionName = "テスト属性名称";
        const string columnName_Format = "format";
        const string columnName_QuestionNumber = "QuestionNumber";
        /// <summary>
        /// Marker strings; in this class they are only exposed through the static getters further
        /// down.
        /// </summary>
        const string multiMarkString = "M";
        const string noMarkString = "N";

        const string allCorrectAnswerString = "*";
        const string answerningCorrectAnswersString = "#";

        const string columnName_subjectName = "subjectName";
        const string columnName_examTypeName = "examTypeName";
        const string columnName_examKamokuName = "examKamokuName";
        const string columnName_OldExamNum = "OldExamNum";
        const string columnName_YearValue = "YearValue";
        const string columnName_ClassValue = "ClassValue";
        DataTable aveDevDt;

        public List<long[]> ExamineeIdList_Attending_Exam = null;
        private Dictionary<string, long[]> dict_ExamineeIdList_Attending_Exam_SelectID = new Dictionary<string, long[]>();
        public List<string> ExamineeAve_Tests_Sougou;
        public List<string> ExamineeMax_Tests_Sougou;
        public List<string> ExamineeMin_Tests_Sougou;
        public List<string> TestsDev_Sougou;

        #region IDisposable メンバ

        private bool disposed = false;
        /// <summary>
        /// Stores every argument first, then loads the optional settings files. The factory is
        /// created during construction, so parentDataunitId and sheetInfoEntity are fixed for its
        /// whole lifetime.
        /// </summary>
        public ReportItemCreator(string connectionString, long parentDataunitId, SheetInfoEntity sheetInfoEntity,
            DBType dbType, Dictionary<long, string> directoryPathDictionary,
            string connectionString_SheetInfo, Core.BaseDAO.DBType dbType_SheetInfo, string customSheetInfoDirectoryPath, long FolderID, DataunitEntity dataUnitEntity
            , DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            this.connectionString_Master = connectionString;
            this.parentDataunitId = parentDataunitId;
            this.FolderID = FolderID;
            this.sheetInfoEntity = sheetInfoEntity;
            this.dbType_Master = dbType;
            this.directoryPathDictionary = directoryPathDictionary;
            this.connectionString_SheetInfo = connectionString_SheetInfo;
            this.dbType_SheetInfo = dbType_SheetInfo;
            this.customSheetInfoDirectoryPath = customSheetInfoDirectoryPath;
            this.dataUnitEntity = dataUnitEntity;
            // Assigned before the factory is requested below, because GetResultDataFactory_All
            // passes this property into the ResultDataFactory_All constructor; moving it later
            // would hand that constructor null.
            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;

            // The data file is read only when the schema file exists, and the schema is read first
            // so the data loads with typed columns; if the .xssd exists but the .xmsl does not,
            // ReadXml throws.
            string outPutPatternXmsl = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(customSheetInfoDirectoryPath)), "outputSettingMrk.xmsl");
            string outPutPatternXssd = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(customSheetInfoDirectoryPath)), "outputSettingMrk.xssd");
            if (System.IO.File.Exists(outPutPatternXssd))
            {
                examTypeds = new DataSet();
                examTypeds.ReadXmlSchema(outPutPatternXssd);
                examTypeds.ReadXml(outPutPatternXmsl);
            }
            //試験情報関連の取得
            resultDataFactory = GetResultDataFactory_All().GetResultDataFactory(parentDataunitId, sheetInfoEntity);


            // Read without a schema, so the columns are inferred as strings; that is why callers
            // compare checkCol against the text "True".
            string choiceOutputPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(customSheetInfoDirectoryPath)), "choiceOutPutsetting.xml");
            if (System.IO.File.Exists(choiceOutputPath))
            {
                DataSet choicedataset = new DataSet();
                choicedataset.ReadXml(choiceOutputPath);
                this.choiceOutPutsettingDs = choicedataset;
                // The indexer returns null when the file has no choiceOutPut table, so
                // choiceOutPutdt can still be null here even though the file was loaded.
                this.choiceOutPutdt = choicedataset.Tables["choiceOutPut"];
            }
        }
        /// <summary>
        /// Returns the master connection string held since construction.
        /// </summary>
        public string getConnectionString()
        {
            return connectionString_Master;
        }

        /// <summary>
        /// Write-only. It changes the id used by later queries that take parentDataunitId, but
        /// resultDataFactory was built in the constructor for the earlier id and is not rebuilt.
        /// </summary>
        public long setParentDataunitId
        {
            set { parentDataunitId = value; }
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM { get; private set; }

        /// <summary>
        /// 教科科目グラフを生成するかチェックする
        /// </summary>
        /// <returns></returns>
        public bool getIsOutputChartImage()
        {
            // Defaults to true. Only the exact text "False" in checkCol of the "グラフ出力" row turns
            // chart output off, so "false" or an empty value still gives true.
            bool isTrue = true;
            if (choiceOutPutsettingDs != null && choiceOutPutsettingDs.Tables.Contains("choiceGraphOutPut") && choiceOutPutsettingDs.Tables["choiceGraphOutPut"].Rows.Count > 0)
            {
                // First() throws InvalidOperationException if the table has rows but none of them
                // has itemName "グラフ出力".
                string isOutPut = choiceOutPutsettingDs.Tables["choiceGraphOutPut"].AsEnumerable().Where(r => r.Field<string>("itemName") == "グラフ出力").Select(r => r["checkCol"].ToString()).First();
                if (isOutPut == "False")
                {
                    isTrue = false;
                }
                else
                {
                    isTrue = true;
                }
            }
            return isTrue;
        }

        /// <summary>
        /// Returns the itemName of every checked row in table order, leaving out any name listed in
        /// exitItemNameArr. For rows A=True, B=False, C=True with exitItemNameArr ["C"], the result
        /// is ["A"]. It returns null without choice settings and an empty list when nothing is
        /// checked.
        /// </summary>
        public List<string> getChoiceOutputRowCorrection_isTrue(string[] exitItemNameArr = null)
        {
            if (choiceOutPutdt != null)
            {
                List<string> _choiceOutPutEnameList = new List<string>();
                // A null or empty exclusion array falls through to the unfiltered branch.
                if (exitItemNameArr != null && exitItemNameArr.Length > 0)
                {
                    _choiceOutPutEnameList = choiceOutPutdt.AsEnumerable().Where(dr => dr["checkCol"].ToString() == "True" && !exitItemNameArr.Contains(dr["itemName"].ToString())).Select(dr => dr["itemName"].ToString()).ToList();
                }
                else
                {
                    _choiceOutPutEnameList = choiceOutPutdt.AsEnumerable().Where(dr => dr["checkCol"].ToString() == "True").Select(dr => dr["itemName"].ToString()).ToList();
                }
                return _choiceOutPutEnameList;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the ResultDataFactory_All on the first call and returns the same instance
        /// afterwards, so every caller shares one factory set.
        /// </summary>
        public ResultDataFactory_All GetResultDataFactory_All()
        {
            if (resultDataFactory_All == null)
            {
                resultDataFactory_All = new ResultDataFactory_All(connectionString_Master, dbType_Master,
                    directoryPathDictionary, connectionString_SheetInfo, dbType_SheetInfo,
                    customSheetInfoDirectoryPath,this.downloadDataEntity_GGLCLSRM, "");
            }
            return resultDataFactory_All;
        }

        /// <summary>
        /// Static accessors that expose the private column-name constants to other classes.
        /// </summary>
        public static string GetColumnName_ExamineeId()
        {
            return columnName_ExamineeId;
        }

        public static string GetColumnName_ExamineePropertyName()
        {
            return columnName_ExamineePropertyName;
        }

        public static string GetColumnName_ExamineePropertyValue()
        {
            return columnName_ExamineePropertyValue;
        }

        public static string GetColumnName_TestCategoryName()
        {
            return columnName_TestCategoryName;
        }

        public static string GetColumnName_TestName()
        {
            return columnName_TestName;
        }

        /// <summary>
        /// Static accessors for the mark and correct-answer marker strings.
        /// </summary>
        public static string MultiMarkString()
        {
            return multiMarkString;
        }
        public static string NoMarkString()
        {
            return noMarkString;
        }
        public static string AllCorrectAnswerString()
        {
            return allCorrectAnswerString;
        }
        public static string AnswerningCorrectAnswersString()
        {
            return answerningCorrectAnswersString;
        }

        public static string GetColumnName_subjectName()
        {
            return columnName_subjectName;
        }



        public static string GetColumnName_examTypeName()
        {
            return columnName_examTypeName;
        }

        public static string GetColumnName_examKamokuName()
        {
            return columnName_examKamokuName;
        }
        public static string GetColumnName_OldExamNum()
        {
            return columnName_OldExamNum;
        }

        public static string GetColumnName_YearValue()
        {
            return columnName_YearValue;
        }

        public static string GetColumnName_ClassValue()
        {
            return columnName_ClassValue;
        }

        // getOutPutPatternDt
        public DataTable getOutPutPatternDt()
        {
            // Requires examTypeds to be loaded, which needs outputSettingMrk.xssd; otherwise this
            // throws NullReferenceException. It returns null if the loaded set has no such table.
            return examTypeds.Tables["tableName_outPutPattern"];
        }

        /// <summary>
        /// Resolves the name of the data unit whose id is in row 0's DataunitId column.
        /// </summary>
        public string GetDataunitName(DataTable dt)
        {

            // A DBNull or empty DataunitId becomes "" and long.Parse throws FormatException.
            long dataunitId = long.Parse(dt.Rows[0][columnName_DataunitId].ToString());
            return resultDataFactory.GetDataunitEntity().GetDataunitName(dataunitId);
        }






        /// <summary>
        /// Ignores dt and always returns the parent data unit id.
        /// </summary>
        public long GetTestID(DataTable dt)
        {
            return parentDataunitId;
        }



        /// <summary>
        /// 対象の受験者リストを取得するメソッド
        /// </summary>
        /// <returns></returns>
        public List<long> GetExamineeIdList()
        {


            // A new getter is created on every call, so nothing is cached here; each call runs the
            // full lookup again.
            ExamineeIdListGetter getter = new ExamineeIdListGetter();
            return getter.GetExamineeIdList(resultDataFactory);
        }

        public List<long> GetExamineeIdList_Attending()
        {

            ExamineeIdListGetter getter = new ExamineeIdListGetter();
            // Restricted to examinees attending under parentDataunitId.
            return getter.GetExamineeIdList_Attending(parentDataunitId, resultDataFactory);
        }
        public List<long> GetExamineeIdList_NoAttending()
        {

            ExamineeIdListGetter getter = new ExamineeIdListGetter();
            return getter.GetExamineeIdList_NoAttending(parentDataunitId, resultDataFactory);
        }

        /// <summary>
        /// 属性のパラメータを設定し、該当する受験者IDリストを返す
        /// </summary>
        /// <param name="dt">エクセルの１行分の設定値</param>
        /// <returns></returns>
        public List<long> GetExamineeIdList_Property(DataTable dt)
        {
            //属性名
            string propertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            // 属性名のDBの物理名への変換
            propertyName = ArgumentConverter.ConvertNamelistProperty(propertyName, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());

            // An unmappable property name throws here, whereas GetExamineePropertyValue and
            // GetPropertyValue return "" in the same case.
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentOutOfRangeException();
            }

            //属性値
            string propertyValue = dt.Rows[0][columnName_ExamineePropertyValue].ToString();
            //属性値をコード化．csvアップロードで作成した属性値のコードへ変換
            propertyValue = ArgumentConverter.ConvertNamelistPropertyValue(propertyValue,
                propertyName, resultDataFactory.GetNamelistPropertyValueDictionary());

            // The value has already been converted to its uploaded code, so the getter compares
            // codes, not display text.
            ExamineeIdListGetter getter = new ExamineeIdListGetter();
            return getter.GetExamineeIdList_Property(resultDataFactory, propertyName, propertyValue);
        }

        /// <summary>
        /// Same conversion steps as GetExamineeIdList_Property, but restricted to examinees
        /// attending under parentDataunitId.
        /// </summary>
        public List<long> GetExamineeIdList_Attending_Property(DataTable dt)
        {
            //属性名
            string propertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            // 属性名のDBの物理名への変換
            propertyName = ArgumentConverter.ConvertNamelistProperty(propertyName, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentOutOfRangeException();
            }

            //属性値
            string propertyValue = dt.Rows[0][columnName_ExamineePropertyValue].ToString();
            //属性値をコード化．csvアップロードで作成した属性値のコードへ変換
            propertyValue = ArgumentConverter.ConvertNamelistPropertyValue(propertyValue,
                propertyName, resultDataFactory.GetNamelistPropertyValueDictionary());

            ExamineeIdListGetter getter = new ExamineeIdListGetter();
            return getter.GetExamineeIdList_Attending_Property(resultDataFactory, parentDataunitId, propertyName, propertyValue);
        }


        public List<long> GetExamineeIdList_Attending_OrderByScore_Property(DataTable dt)
        {
            //属性名
            string propertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            // 属性名のDBの物理名への変換
            propertyName = ArgumentConverter.ConvertNamelistProperty(propertyName, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentOutOfRangeException();
            }

            //属性値
            string propertyValue = dt.Rows[0][columnName_ExamineePropertyValue].ToString();
            //属性値をコード化．csvアップロードで作成した属性値のコードへ変換
            propertyValue = ArgumentConverter.ConvertNamelistPropertyValue(propertyValue,
                propertyName, resultDataFactory.GetNamelistPropertyValueDictionary());
            ExamineeIdListGetter getter = new ExamineeIdListGetter();
            // Passes dt and this instance so the getter can read the row and call back into this
            // class while ordering by score.
            return getter.GetExamineeIdList_Attending_OrderByScore_Property(dt, resultDataFactory, this, propertyName, propertyValue);
        }





        public List<long> GetExamineeTestIdList_Attending()
        {
            //共通帳票に設定されている科目グループのテストとテストの入っている科目グループのテストも実施しているかを調べる
            DataRow[] outPutPatternDr = examTypeds.Tables["tableName_outPutPattern"].Select("unitID = '" + this.FolderID + "'");

            // Collects test ids for every output-pattern row of this folder. The Select above
            // compares unitID as quoted text, e.g. "unitID = '5'".
            List<long> examTypesIDList = new List<long>();
            for (int i = 0; i < outPutPatternDr.Count(); i++)
            {
                // A row with a direct テストID adds it without the duplicate check applied to group
                // ids below, so the same id can appear twice.
                if (outPutPatternDr[i]["テストID"].ToString() != "")
                {
                    examTypesIDList.Add(long.Parse(outPutPatternDr[i]["テストID"].ToString()));
                }
                else
                {
                    // Without a direct test id, the row's 受験型ID selects examType rows, and each
                    // non-empty 教科グループID on them is a comma-separated list of ids.
                    string juken_id_ =  outPutPatternDr[i]["受験型ID"].ToString();
                    string[] examGroupIDArray = examTypeds.Tables["tableName_examType"].AsEnumerable().Where(x => x["受験型ID"].ToString() == juken_id_ && x["教科グループID"].ToString() != "").Select(x => x["教科グループID"].ToString()).ToArray();
                    foreach (string egID in examGroupIDArray)
                    {
                        // Group lists "10,11" and "11,12" add 10, 11 and 12 once each. An empty
                        // element, as in "10,,11", makes long.Parse throw.
                        string[] tsd = egID.Split(',');
                        for (int j = 0; j < tsd.Length; j++)
                        {
                            if (examTypesIDList.Contains(long.Parse(tsd[j])) == false)
                            {
                                examTypesIDList.Add(long.Parse(tsd[j]));
                            }
                        }
                    }
                }
            }
            ExamineeIdListGetter getter = new ExamineeIdListGetter();
            return getter.GetExamineeTestIdList_Attending(examTypesIDList.ToArray(), resultDataFactory);
        }

        /// <summary>
        /// Uses the child unit ids that GetChildDataunitIdList_removeJikosaiten returns for
        /// parentDataunitId, then asks the getter for examinees attending those units.
        /// </summary>
        public List<long> GetExamineeExamIdList_Attending()
        {
            //试验单元
            List<long> unitIds = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(parentDataunitId, dataUnitEntity);

            //unitIds for(unitIdのリスト)
            ExamineeIdListGetter getter = new ExamineeIdListGetter();
            return getter.GetExamineeIdList_Attending(unitIds, resultDataFactory);
        }
        
        /// <summary>
        /// Same unit list as GetExamineeExamIdList_Attending, but passed to the getter's NoSort
        /// variant.
        /// </summary>
        public List<long> GetExamineeExamIdList_Attending_NoSort()
        {
            //试验单元
            List<long> unitIds = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(parentDataunitId, dataUnitEntity);

            ExamineeIdListGetter getter = new ExamineeIdListGetter();
            return getter.GetExamineeIdList_Attending_NoSort(unitIds, resultDataFactory);
        }

        /// <summary>
        /// Wraps one unit id in a single-element array so the array-based getter can be reused.
        /// </summary>
        public List<long> GetExamineeTestIdList_Attending(long unitId)
        {
            //unitIds for(unitIdのリスト)
            long[] unitIds = new long[1];
            unitIds[0] = unitId;
            ExamineeIdListGetter getter = new ExamineeIdListGetter();
            return getter.GetExamineeTestIdList_Attending(unitIds, resultDataFactory);
        }

        /// <summary>
        /// Joins the values of the name list's key properties, each followed by a unit suffix: keys
        /// [学年, 組, 番号] with values 2, 3 and 15 give "2年3組15番". Unknown keys add their value with no
        /// suffix, and a missing value adds "".
        /// </summary>
        public string GetExamineeKeyValueString(DataTable dt)
        {
            // Adds the property-name column if it is missing, because the loop below writes each
            // key name into row 0 and GetExamineePropertyValue reads it back; the caller's table
            // keeps that last name afterwards.
            if (!dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                dt.Columns.Add(columnName_ExamineePropertyName, Type.GetType("System.String"));
            }
            string examKeyValueString = "";
            List<string> NamelistsKeyPropertyNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();
            for (int i = 0; i < NamelistsKeyPropertyNameList.Count; i++)
            {
                dt.Rows[0][columnName_ExamineePropertyName] = NamelistsKeyPropertyNameList[i];
                examKeyValueString += GetExamineePropertyValue(dt);
                // Both spellings of each key map to the same suffix.
                switch (NamelistsKeyPropertyNameList[i])
                {
                    case "番号":
                    case "学籍番号":
                        examKeyValueString += "番";
                        break;
                    case "年":
                    case "学年":
                        examKeyValueString += "年";
                        break;
                    case "組":
                    case "クラス":
                        examKeyValueString += "組";
                        break;
                    default:
                        break;
                }
            }
            return examKeyValueString;
        }
        /// <summary>
        /// Returns the value of the first key property named 年 or 学年, or "" when there is none; row
        /// 0's property-name column is left holding the last key tried.
        /// </summary>
        public string getExamineeYear(DataTable dt)
        {
            if (!dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                dt.Columns.Add(columnName_ExamineePropertyName, Type.GetType("System.String"));
            }
            string examKeyValueString = "";
            List<string> NamelistsKeyPropertyNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();
            for (int i = 0; i < NamelistsKeyPropertyNameList.Count; i++)
            {
                dt.Rows[0][columnName_ExamineePropertyName] = NamelistsKeyPropertyNameList[i];
                examKeyValueString = GetExamineePropertyValue(dt);
                if (NamelistsKeyPropertyNameList[i] == "年" || NamelistsKeyPropertyNameList[i] == "学年")
                {
                    return examKeyValueString;
                }
            }
            return "";
        }

        /// <summary>
        /// Same scan as getExamineeYear, matching the key names 組 or クラス.
        /// </summary>
        public string getExamineeClass(DataTable dt)
        {
            if (!dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                dt.Columns.Add(columnName_ExamineePropertyName, Type.GetType("System.String"));
            }
            string examKeyValueString = "";
            List<string> NamelistsKeyPropertyNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();
            for (int i = 0; i < NamelistsKeyPropertyNameList.Count; i++)
            {
                dt.Rows[0][columnName_ExamineePropertyName] = NamelistsKeyPropertyNameList[i];
                examKeyValueString = GetExamineePropertyValue(dt);
                if (NamelistsKeyPropertyNameList[i] == "組" || NamelistsKeyPropertyNameList[i] == "クラス")
                {
                    return examKeyValueString;
                }
            }
            return "";
        }

        /// <summary>
        /// Same scan as getExamineeYear, matching the key names 番号 or 学籍番号.
        /// </summary>
        public string getExamineeNum(DataTable dt)
        {
            if (!dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                dt.Columns.Add(columnName_ExamineePropertyName, Type.GetType("System.String"));
            }
            string examKeyValueString = "";
            List<string> NamelistsKeyPropertyNameList = resultDataFactory.GetNamelistsKeyPropertyNameList();
            for (int i = 0; i < NamelistsKeyPropertyNameList.Count; i++)
            {
                dt.Rows[0][columnName_ExamineePropertyName] = NamelistsKeyPropertyNameList[i];
                examKeyValueString = GetExamineePropertyValue(dt);
                if (NamelistsKeyPropertyNameList[i] == "番号" || NamelistsKeyPropertyNameList[i] == "学籍番号")
                {
                    return examKeyValueString;
                }
            }
            return "";
        }
        /// <summary>
        /// 氏名を返す
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeName(DataTable dt)
        {
            // Overwrites row 0's property name with 氏名 before the lookup, so the caller's table
            // keeps that name afterwards.
            if (!dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                dt.Columns.Add(columnName_ExamineePropertyName, Type.GetType("System.String"));
            }
            dt.Rows[0][columnName_ExamineePropertyName] = "氏名";
            return GetExamineePropertyValue(dt);
        }





        /// <summary>
        /// Looks up one examinee's property value. It returns "" when the name cannot be mapped,
        /// when the examinee table has no column for it, or when no row has the examinee's id.
        /// </summary>
        public string GetExamineePropertyValue(DataTable dt)
        {
            // Parsing normalises the id: "0042" becomes 42 and is compared below as "42".
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            string propertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();



            // Converts the display property name to its stored name before it is turned into a
            // column name.
            propertyName = ArgumentConverter.ConvertNamelistProperty(propertyName, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());

            if (string.IsNullOrEmpty(propertyName))
            {
                return "";
            }

            // The examinee table names its columns by GetPropertyColumnName, so the stored
            // property name must be mapped again before the column check.
            string columnName = ExamineeDtCreator.GetPropertyColumnName(propertyName);
            if (resultDataFactory.GetExamineeDt().Columns.Contains(columnName))
            {
                System.Data.DataTable examineeDt = resultDataFactory.GetExamineeDt();
                foreach (System.Data.DataRow examineeDr in examineeDt.Rows)
                {
                    // A linear scan that compares both ids as strings and returns the first match.
                    if (examineeDr[NamelistEntity.GetColumnName_displayDt_Id()].ToString() == examineeId.ToString())
                    {
                        return examineeDr[columnName].ToString();
                    }
                }
                return "";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns how many values the value dictionary lists for the property, and 0 when the name
        /// cannot be mapped, the dictionary is null, the key is missing or its list is null.
        /// </summary>
        public int GetPropertyValueCount(DataTable dt)
        {

            string propertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();

            propertyName = ArgumentConverter.ConvertNamelistProperty(propertyName, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());

            if (string.IsNullOrEmpty(propertyName))
            {
                return 0;
            }


            // Each null or missing level is checked in turn, so no lookup here can throw
            // KeyNotFoundException.
            Dictionary<string, List<string>> namelistPropertyValueDictionary = resultDataFactory.GetNamelistPropertyValueDictionary();
            if (namelistPropertyValueDictionary == null)
            {
                return 0;
            }
            if (!namelistPropertyValueDictionary.ContainsKey(propertyName))
            {
                return 0;
            }
            if (namelistPropertyValueDictionary[propertyName] == null)
            {
                return 0;
            }
            return namelistPropertyValueDictionary[propertyName].Count;
        }






        /// <summary>
        /// Returns the coded form of row 0's property value, which is what the examinee table
        /// stores, or "" if the property name cannot be mapped.
        /// </summary>
        public string GetPropertyValue(DataTable dt)
        {
            //属性名
            string propertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();

            propertyName = ArgumentConverter.ConvertNamelistProperty(propertyName, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());

            if (string.IsNullOrEmpty(propertyName))
            {
                return "";
            }

            //属性値
            string propertyValue = dt.Rows[0][columnName_ExamineePropertyValue].ToString();


            //属性値をコード化．csvアップロードで作成した属性値のコードへ変換
            return ArgumentConverter.ConvertNamelistPropertyValue(propertyValue,
                propertyName, resultDataFactory.GetNamelistPropertyValueDictionary());
        }

        /// <summary>
        /// Counts the examinee rows whose column for the property equals the coded value; 0 when
        /// the name cannot be mapped or the column is missing.
        /// </summary>
        public int GetPropertyValueExamineeCount(DataTable dt)
        {



            string propertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();



            propertyName = ArgumentConverter.ConvertNamelistProperty(propertyName, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());

            if (string.IsNullOrEmpty(propertyName))
            {
                return 0;
            }

            //属性値
            string propertyValue = dt.Rows[0][columnName_ExamineePropertyValue].ToString();


            //属性値をコード化．csvアップロードで作成した属性値のコードへ変換
            propertyValue = ArgumentConverter.ConvertNamelistPropertyValue(propertyValue,
                propertyName, resultDataFactory.GetNamelistPropertyValueDictionary());
            string columnName = ExamineeDtCreator.GetPropertyColumnName(propertyName);

            if (resultDataFactory.GetExamineeDt().Columns.Contains(columnName))
            {
                // Single quotes are doubled for the filter syntax, so a value O'Neil becomes the
                // literal 'O''Neil'.
                DataRow[] examineeDr = resultDataFactory.GetExamineeDt().Select("[" + columnName.Replace("'", "''") + "] = '" + propertyValue.Replace("'", "''") + "'");
                return examineeDr.Length;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Returns the stored name of the test named in row 0, or "" when
        /// ArgumentConverter.ConvertTest yields an id below 1.
        /// </summary>
        public string GetTestName(DataTable dt)
        {
            //テスト名
            string testName = dt.Rows[0][columnName_TestName].ToString();

            //テストIDに変換
            long testID = ArgumentConverter.ConvertTest(parentDataunitId,
                testName, resultDataFactory.GetDataunitEntity());

            if (testID < 1)
            {
                return "";
            }


            return resultDataFactory.GetDataunitEntity().GetDataunitName(testID);
        }
        /// <summary>
        /// Unlike the DataTable overload, this one passes the name through
        /// Core.Normalization.ToSafetyNameWithoutBackQuart before returning it.
        /// </summary>
        public string GetTestName(long testId)
        {
            if (testId < 1)
            {
                return "";
            }
            return Core.Normalization.ToSafetyNameWithoutBackQuart(resultDataFactory.GetDataunitEntity().GetDataunitName(testId));
        }
        /// <summary>
        /// Does not read dt. Every call also resets the public kokugoKamokuCount field to 0.
        /// </summary>
        public string GetExamName(DataTable dt)
        {
            kokugoKamokuCount = 0;

            return resultDataFactory.GetDataunitEntity().GetDataunitName(parentDataunitId);
        }



        /// <summary>
        /// Resolves the test named in row 0, then returns that test's option named in the テスト属性名称
        /// column; "" when the test is not found.
        /// </summary>
        public string GetTestPropertyValue(DataTable dt)
        {
            //テスト名
            string testName = dt.Rows[0][columnName_TestName].ToString();

            //テストIDに変換
            long testID = ArgumentConverter.ConvertTest(parentDataunitId,
                testName, resultDataFactory.GetDataunitEntity());

            if (testID < 1)
            {
                return "";
            }

            //オプションの値を取得
            string optionName = dt.Rows[0][columnName_TestOptionName].ToString();
            return resultDataFactory.GetDataunitEntity().GetOptionValue(testID, optionName);
        }
        public string GetTestPropertyValue(long testId, string optionName)
        {
            if (testId < 1)
            {
                return "";
            }

            return resultDataFactory.GetDataunitEntity().GetOptionValue(testId, optionName);
        }

        /// <summary>
        /// Reads the option from the parent data unit itself, so no test name is needed.
        /// </summary>
        public string GetExamPropertyValue(DataTable dt)
        {
            //オプションの値を取得
            string optionName = dt.Rows[0][columnName_TestOptionName].ToString();
            return resultDataFactory.GetDataunitEntity().GetOptionValue(parentDataunitId, optionName);
        }

        /// <summary>
        /// Ignores dt and returns the company recorded in the license.
        /// </summary>
        public string GetSchoolName(DataTable dt)
        {
            //学校名
            Definition.License.License license = Definition.License.License.GetLicense();
            return license.LicenseCompany;
        }

        /// <summary>
        /// Formats a test's date option with the format in row 0. A value that does not parse,
        /// including an empty option, falls back to the current time in the same format.
        /// </summary>
        public string GetTestDateTimePropertyValueAndFormat(DataTable dt)
        {
            //テスト名
            string testName = dt.Rows[0][columnName_TestName].ToString();

            //テストIDに変換
            long testID = ArgumentConverter.ConvertTest(parentDataunitId,
                testName, resultDataFactory.GetDataunitEntity());

            if (testID < 1)
            {
                return "";
            }

            //オプションの値を取得
            string optionName = dt.Rows[0][columnName_TestOptionName].ToString();
            string optionValue = resultDataFactory.GetDataunitEntity().GetOptionValue(testID, optionName);

            //出力フォーマット
            DateTime date = DateTime.Now;
            // TryParse uses the current culture, so the accepted date layouts depend on the
            // machine settings; an invalid format string makes ToString throw FormatException.
            if (DateTime.TryParse(optionValue, out date))
            {
                string format = dt.Rows[0][columnName_Format].ToString();
                return date.ToString(format);
            }
            else
            {
                string format = dt.Rows[0][columnName_Format].ToString();
                return DateTime.Now.ToString(format);
            }
        }

        /// <summary>
        /// Sums full marks over every row's test. For test A with PointAllocation 50 and test B
        /// with isBigQuestionChoice True and perfectScore 80, the result is 130.
        /// </summary>
        public decimal GetPointAllocation_Test(DataTable dt)
        {
            decimal returnValue = 0;
            foreach (DataRow dr in dt.Rows)
            {
                //テスト名
                string testName = dr[columnName_TestName].ToString();

                //テストIDに変換
                long testID = ArgumentConverter.ConvertTest(parentDataunitId,
                    testName, resultDataFactory.GetDataunitEntity());

                //テスト中の問題の配点を取得する
                QuestionSettingEntity questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID, resultDataFactory.GetQuestionSettingEntityList());

                // A test name that does not resolve, or a test without question settings, adds
                // nothing.
                if (questionSettingEntity == null)
                {
                    continue;
                }
                //大問が使われているか
                DataRow[] rows = dataUnitEntity.OptionDt.Select("DATAUNITID =" + testID.ToString() + " AND DATAUNITOPTIONNAME = 'isBigQuestionChoice'");
                // When the isBigQuestionChoice option is "True", the perfectScore option of that
                // test is added in place of its PointAllocation. If that
                // option row is missing, rows2[0] throws, and a non-numeric value makes
                // decimal.Parse throw.
                if (rows.Length != 0 && rows[0]["DATAUNITOPTIONTYPE"].ToString() == "True")
                {
                    DataRow[] rows2 = dataUnitEntity.OptionDt.Select("DATAUNITID =" + testID.ToString() + " AND DATAUNITOPTIONNAME = 'perfectScore'");
                    decimal score = decimal.Parse(rows2[0]["DATAUNITOPTIONTYPE"].ToString());
                    returnValue += score;
                    continue;
                }

                // Reached only when the big-question option is absent or not "True".
                returnValue += questionSettingEntity.PointAllocation;
            }
            return returnValue;
        }


        /// <summary>
        /// Sums one examinee's scores over the tests named in dt's rows, each row supplying both
        /// the test name and the ExamineeId. For test A scoring "72" and test B with a blank score,
        /// the result is 72.
        /// </summary>
        public decimal GetExamineeScore_Test(DataTable dt)
        {
            decimal returnValue = 0;
            foreach (DataRow dr in dt.Rows)
            {
                //テスト名
                string testName = dr[columnName_TestName].ToString();

                //テストIDに変換
                long testID = ArgumentConverter.ConvertTest(parentDataunitId,
                    testName, resultDataFactory.GetDataunitEntity());

                //テスト用のテストスコアデータテーブルを取得する
                DataTable testScoreDataTable = resultDataFactory.GetTestScoreDataTable(testID);

                // A test with no score table adds nothing.
                if (testScoreDataTable == null)
                {
                    continue;
                }

                // The id is parsed per row, so the rows may in principle name different examinees
                // and their scores are still added together.
                long examineeId = long.Parse(dr[columnName_ExamineeId].ToString());
                decimal score = 0;
                using (DataView dataView = new DataView(testScoreDataTable,
                    "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(),
                    "", DataViewRowState.CurrentRows))
                {
                    // Zero or more than one matching score row is skipped rather than summed.
                    if (dataView.Count != 1)
                    {
                        continue;
                    }

                    string scoreString = dataView[0][TestScoreDtCreator.GetColumnNameScore()].ToString();
                    // A failed parse leaves score at 0, so blank or non-numeric scores count as
                    // zero.
                    decimal.TryParse(scoreString, out score);
                }

                returnValue += score;
            }
            return returnValue;
        }
        /// <summary>
        /// Returns the examinee's ClassID from the named test's score table; "" when the table is
        /// missing or the examinee does not match exactly one row.
        /// </summary>
        public string GetExamineeClassID_GoogleClassroom(string testName, long examineeId)
        {
            string classID = "";
            long testID = ArgumentConverter.ConvertTest(parentDataunitId,
                    testName, resultDataFactory.GetDataunitEntity());

            DataTable testScoreDataTable = resultDataFactory.GetTestScoreDataTable(testID);
            if (testScoreDataTable == null)
            {
                return classID;
            }

            using (DataView dataView = new DataView(testScoreDataTable,
            "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(),
            "", DataViewRowState.CurrentRows))
            {
                if (dataView.Count != 1)
                {
                    return classID;
                }
                // The ClassID column is named through GetPropertyColumnName; if the score table
                // lacks that column, the indexer throws.
                string ClassID = dataView[0][ExamineeDtCreator.GetPropertyColumnName("ClassID")].ToString();
                classID = ClassID;
            }

            return classID;
        }

        /// <summary>
        /// Same as GetExamineeScore_Test, except that one fixed testId is used for every row
        /// instead of a per-row test name.
        /// </summary>
        public decimal GetExamineeScore_Test_id(DataTable dt, long testId)
        {
            decimal returnValue = 0;
            foreach (DataRow dr in dt.Rows)
            {
              
                //テスト用のテストスコアデータテーブルを取得する
                DataTable testScoreDataTable = resultDataFactory.GetTestScoreDataTable(testId);

                // The table is fetched again on every loop pass, so a null table skips every row
                // and the result is 0.
                if (testScoreDataTable == null)
                {
                    continue;
                }

                long examineeId = long.Parse(dr[columnName_ExamineeId].ToString());
                decimal score = 0;
                using (DataView dataView = new DataView(testScoreDataTable,
                    "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(),
                    "", DataViewRowState.CurrentRows))
                {
                    if (dataView.Count != 1)
                    {
                        continue;
                    }

                    string scoreString = dataView[0][TestScoreDtCreator.GetColumnNameScore()].ToString();
                    decimal.TryParse(scoreString, out score);
                }

                returnValue += score;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the factory's score table for the test as is, possibly null; callers share that
        /// instance, not a copy made here.
        /// </summary>
        public DataTable getExamineeSoreDt_Test(long testId)
        {
            //テスト用のテストスコアデータテーブルを取得する
            return resultDataFactory.GetTestScoreDataTable(testId);
        }

        /// <summary>
        /// Returns the item name at a zero-based position among checked choice rows. For rows
        /// A=True, B=False, C=True and ChoiceOutPut 1, A moves the counter to 1, B is skipped, and
        /// C is returned. An index past the last checked row gives "".
        /// </summary>
        public string getChoiceOutPutName(DataTable dt)
        {
            if (choiceOutPutdt == null)
            {
                return "";
            }
            //選択した帳票の項目
            int next = int.Parse(dt.Rows[0][columnName_ChoiceOutPut].ToString());
            //出力する帳票項目のカウンタ
            int exitCounter = 0;
            // Unchecked rows are skipped before the counter, so only checked rows take up index
            // positions.
            foreach (DataRow dr in choiceOutPutdt.Rows)
            {
                if (dr["checkCol"].ToString() != "True") { continue; }
                if (next != exitCounter) { exitCounter++; continue; }
                string itemName = dr["itemName"].ToString();
                // These two item names are returned with a full-width space inserted.
                if (itemName == "得点率自分")
                {
                    itemName = "得点率　自分";
                }
                else if (itemName == "得点率全体平均")
                {
                    itemName = "得点率　全体平均";
                }
                return itemName;
            }
            return "";
        }

        /// <summary>
        /// Like getChoiceOutPutName, but 受験者数 never takes an index position. With rows 受験者数=True
        /// and 平均=True, index 0 gives 平均 here but 受験者数 in getChoiceOutPutName.
        /// </summary>
        public string getChoiceOutPutName_Exam(DataTable dt)
        {
            if (choiceOutPutdt == null)
            {
                return "";
            }
            //選択した帳票の項目
            int next = int.Parse(dt.Rows[0][columnName_ChoiceOutPut].ToString());
            //出力する帳票項目のカウンタ
            int exitCounter = 0;
            foreach (DataRow dr in choiceOutPutdt.Rows)
            {
                // Excluding the row here, before the counter, shifts every later index down by one
                // relative to getChoiceOutPutName.
                if (dr["checkCol"].ToString() != "True" || dr["itemName"].ToString() == "受験者数") { continue; }
                if (next != exitCounter) { exitCounter++; continue; }
                string itemName = dr["itemName"].ToString();
                if (itemName == "得点率自分")
                {
                    itemName = "得点率　自分";
                }
                else if (itemName == "得点率全体平均")
                {
                    itemName = "得点率　全体平均";
                }
                return itemName;
            }
            return "";
        }



        #endregion


    }
}
