/*
 * Loads, for one parent ID, the runner rows, their property definitions and their attribute values
 * from ElectionSettingDAO into one DataSet, then builds a flat display table with one column per
 * property. The full constructor runs CreateDataset and then CreateDisplayDt. The display table is
 * a copy, so rows later added through AddRow_ElectionSettingDt or AddRow_AttributeDt reach the
 * DataSet tables but not the display table. When the parent has no stored properties, the rows of
 * BasePropertiesDt seed the property table. Key lookups pair PropertyDt's key rows, in table
 * order, with value lists built by GetKeyValueList, so both sides depend on that same order.
 * Static members query the database on each call without an instance and expose the table and
 * column names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonXDAO;
using static Core.BaseDAO;

namespace Definition
{
    public class ElectionSettingEntity : IDisposable
    {
        /// <summary>
        /// The enum values match the numeric propertyType column: 0 is numeric and 1 is text, as
        /// GetType maps them and as the base rows store 1L.
        /// </summary>
        public enum ElectionSettingPropertyType { numeric, text };
        /// <summary>
        /// Holds the RUNNER, RUNNERPROPERTY and RUNNERATTRIBUTE tables; only CreateDataset assigns
        /// it, so it stays null with the three-argument constructor.
        /// </summary>
        private DataSet dataset;

        private const string DatasetName = "ElectionSetting";

        private const string tablename_RUNNER = "RUNNER";
        private const string columnName_RUNNER_RUNNERID = "RUNNERID";
        private const string columnName_RUNNER_PARENTID = "PARENTID";

        private const string tablename_property = "RUNNERPROPERTY";
        private const string columnName_property_PROPERTYID = "PROPERTYID";
        private const string columnName_property_PARENTID = "PARENTID";
        private const string columnName_property_propertyType = "propertyType";
        private const string columnName_property_PROPERTYNAME = "propertyName";
        private const string columnName_property_ISKEY = "ISKEY";
        private const string columnName_property_minimumDigit = "minimumDigit";
        private const string columnName_property_maximumDigit = "maximumDigit";
        private const string columnName_property_checkDigit = "checkDigit";
        private const string columnName_property_checkFormat = "checkFormat";
        private const string columnName_property_format = "format";

        private const string tablename_attribute = "RUNNERATTRIBUTE";
        private const string columnName_attribute_ATTRIBUTEID = "ATTRIBUTEID";
        private const string columnName_attribute_PARENTID = "PARENTID";
        /// <summary>
        /// The attribute table's link to a runner row is a column named RUNNERID, the same name as
        /// the runner key column.
        /// </summary>
        private const string columnName_attribute_ElectionSettingID = "RUNNERID";
        private const string columnName_attribute_RUNNERPROPERTYID = "RUNNERPROPERTYID";
        private const string columnName_attribute_VALUE = "VALUE";

        /// <summary>
        /// Exposed only through GetTableName_displayDt; DisplayElectionSettingDt keeps the name
        /// RUNNER, because DataTable.Copy carries over the source table's name.
        /// </summary>
        private const string tablename_displayDt = "DISPLAYTABLE";
        private const string columnName_displayDt_Id = "RUNNERID";
        private const string columnName_displayDt_Parent = "PARENTID";

        /// <summary>
        /// Every query built by instance members filters on this value as PARENTID.
        /// </summary>
        public long ParentID { get; private set; }

        /// <summary>
        /// 新規の場合はこれらのプロパティからテーブルを作成する
        /// </summary>
        public DataTable BasePropertiesDt { get; private set; }

        /// <summary>
        /// CreateDataset must run before CreateDisplayDt, which reads the tables it adds.
        /// basePropertiesDt is used only if the parent has no stored properties, and it must be
        /// assigned before CreateDataset because CreatePropertyDt runs inside it.
        /// </summary>
        public ElectionSettingEntity(string connectionString, long parentId, DataTable basePropertiesDt, DBType dbType)
        {
            ConnectionString = connectionString;
            DbType = dbType;
            ParentID = parentId;
            BasePropertiesDt = basePropertiesDt;

            CreateDataset();
            CreateDisplayDt();
        }

    
        /// <summary>
        /// Loads nothing: dataset and DisplayElectionSettingDt stay null, so the table properties
        /// and members built on them throw NullReferenceException. getChildrenReadDataTable, which
        /// queries on its own, still works.
        /// </summary>
        public ElectionSettingEntity(string connectionString, long parentId, DBType dbType)
        {
            ConnectionString = connectionString;
            DbType = dbType;
            ParentID = parentId;
        }



        /// <summary>
        /// Changes the filter for later queries and new attribute rows only; tables already loaded
        /// keep the rows of the previous parent.
        /// </summary>
        public void setParentID(long parentId) => ParentID = parentId;
        public string ConnectionString { get; private set; }
        public DBType DbType { get; private set; }

        /// <summary>
        /// These three look up a table by name in dataset on each access rather than holding a
        /// reference.
        /// </summary>
        public DataTable ElectionSettingDt => dataset.Tables[tablename_RUNNER];
        public DataTable AttributeDt => dataset.Tables[tablename_attribute];
        public DataTable PropertyDt => dataset.Tables[tablename_property];
        /// <summary>
        /// A copy of the runner rows made once at construction, widened with one column per
        /// property.
        /// </summary>
        public DataTable DisplayElectionSettingDt { get; private set; }

        /// <summary>
        /// Builds one pivot column per mark-category row, joined by commas in the row order of
        /// markCategoryDt, and hands that text to getReadData with the parent ID. With no category
        /// rows targetColumn stays empty.
        /// </summary>
        public DataTable getChildrenReadDataTable()
        {

            DataTable childrenDt = null;

            using (var elecDao = new ElectionSettingDAO(ConnectionString, DbType))
            {
                string targetColumn = "";
                var markCategoryDt = elecDao.getColumnNameFromMarkCategory(ParentID.ToString());
                foreach (DataRow dr in markCategoryDt.Rows)
                {
                    // A comma goes before every column except the first.
                    if (targetColumn.Length > 0)
                    {
                        targetColumn += ",";
                    }
                    // For markCategoryID 5 and displayName A'B the text added is max(case
                    // tmp.markCategoryID when 5 then tmp.cellValue else null end) as 'A''B';
                    // doubling single quotes keeps the name inside the quoted alias.
                    targetColumn += "max(case tmp.markCategoryID when "
                    + dr.Field<long>("markCategoryID").ToString() + " then tmp.cellValue else null end)"
                    + " as '"
                    + dr.Field<string>("displayName").ToString().Replace("'", "''")
                    + "'";
                }
                childrenDt = elecDao.getReadData(targetColumn, ParentID.ToString());
            }

            return childrenDt;
        }

        public void setIsUsed()
        {
        }

        /// <summary>
        /// The DAO lives only for these reads. Each table is renamed before being added because the
        /// accessors find the tables by these names.
        /// </summary>
        void CreateDataset()
        {
            using (var dao = new ElectionSettingDAO(ConnectionString, DbType))
            {
                dataset = new DataSet(DatasetName);

                // ParentID is formatted straight into the filter text passed to GetRUNNER.
                var electionSettingDt = dao.GetRUNNER($"PARENTID = {ParentID.ToString()}");
                electionSettingDt.TableName = tablename_RUNNER;

                CreatePropertyDt(dao);

                var attributeDt = dao.GetRUNNERATTRIBUTE($"PARENTID = {ParentID.ToString()}");
                attributeDt.TableName = tablename_attribute;

                dataset.Tables.Add(electionSettingDt);
                dataset.Tables.Add(attributeDt);
            }
        }

        /// <summary>
        /// Lays out the default properties: one key row per entry of basePropertyList, in list
        /// order, and then a non-key name row last. Keys come first. PROPERTYID is 0 in every row. ISKEY, checkDigit and
        /// checkFormat are string columns, so the booleans are kept as "True"/"False", which
        /// bool.Parse reads back.
        /// </summary>
        void createBasePropertiesDt(long parentID, List<KeyProperty> basePropertyList)
        {
            BasePropertiesDt = new DataTable();
            BasePropertiesDt.Columns.Add(columnName_property_PROPERTYID, typeof(long));
            BasePropertiesDt.Columns.Add(columnName_property_PARENTID, typeof(long));
            BasePropertiesDt.Columns.Add(columnName_property_PROPERTYNAME, typeof(string));
            BasePropertiesDt.Columns.Add(columnName_property_propertyType, typeof(long));
            BasePropertiesDt.Columns.Add(columnName_property_ISKEY, typeof(string));
            BasePropertiesDt.Columns.Add(columnName_property_checkDigit, typeof(string));
            BasePropertiesDt.Columns.Add(columnName_property_maximumDigit, typeof(long));
            BasePropertiesDt.Columns.Add(columnName_property_minimumDigit, typeof(long));
            BasePropertiesDt.Columns.Add(columnName_property_checkFormat, typeof(string));
            BasePropertiesDt.Columns.Add(columnName_property_format, typeof(string));

            DataRow dr = null;

            for (int i = 0; i < basePropertyList.Count; i++)
            {
                var propertyName = basePropertyList[i];
                dr = BasePropertiesDt.NewRow();
                dr[columnName_property_PROPERTYID] = 0;
                dr[columnName_property_PARENTID] = parentID;
                dr[columnName_property_PROPERTYNAME] = propertyName.propertyName;
                // 1L is ElectionSettingPropertyType.text, so CreateDisplayDt gives these columns
                // string type.
                dr[columnName_property_propertyType] = 1L;
                dr[columnName_property_ISKEY] = true;
                dr[columnName_property_checkDigit] = true;
                dr[columnName_property_maximumDigit] = propertyName.maximumDigit;
                dr[columnName_property_minimumDigit] = propertyName.minimumDigit;
                dr[columnName_property_checkFormat] = true;
                dr[columnName_property_format] = propertyName.format;
                BasePropertiesDt.Rows.Add(dr);
            }

            dr = BasePropertiesDt.NewRow();
            dr[columnName_property_PROPERTYID] = 0;
            dr[columnName_property_PARENTID] = parentID;
            dr[columnName_property_PROPERTYNAME] = "氏名";
            dr[columnName_property_propertyType] = 1L;
            dr[columnName_property_ISKEY] = false;
            dr[columnName_property_checkDigit] = false;
            // The name row has no digit limits: both are 0 and format is empty.
            dr[columnName_property_maximumDigit] = 0;
            dr[columnName_property_minimumDigit] = 0;
            dr[columnName_property_checkFormat] = false;
            dr[columnName_property_format] = "";
            BasePropertiesDt.Rows.Add(dr);
        }

        /// <summary>
        /// If the parent already has stored properties they are used unchanged and BasePropertiesDt
        /// is ignored; only an empty result is seeded.
        /// </summary>
        void CreatePropertyDt(ElectionSettingDAO dao)
        {
            var propertyDt = dao.GetRUNNERPROPERTY($"PARENTID = {ParentID.ToString()}");

            if (propertyDt.Rows.Count == 0)
            {
                if (BasePropertiesDt != null)
                {
                    foreach (DataRow dr in BasePropertiesDt.Rows)
                    {
                        // ImportRow copies values column by column by name and keeps the source
                        // row's RowState; columns that BasePropertiesDt lacks stay at their
                        // defaults.
                        propertyDt.ImportRow(dr);
                    }
                }
            }

            // Renamed after seeding so the PropertyDt accessor finds it.
            propertyDt.TableName = tablename_property;
            dataset.Tables.Add(propertyDt);
        }

        /// <summary>
        /// Works in two passes: first one column per property, named by PROPERTYNAME and typed
        /// through GetType, then every runner row filled from the attribute rows. With no runners
        /// the second pass does nothing, so seeded properties with PROPERTYID 0 are never looked
        /// up.
        /// </summary>
        void CreateDisplayDt()
        {
            DisplayElectionSettingDt = ElectionSettingDt.Copy();

            for (int i = 0; i < PropertyDt.Rows.Count; i++)
            {
                var pdr = PropertyDt.Rows[i];
                // propertyType must hold an Int64 for the unboxing cast. A name already in use,
                // such as a property called RUNNERID, makes Columns.Add throw
                // DuplicateNameException.
                DisplayElectionSettingDt.Columns.Add(pdr[columnName_property_PROPERTYNAME].ToString(), GetType((ElectionSettingPropertyType)(long)pdr[columnName_property_propertyType]));
            }

            foreach (DataRow dr in DisplayElectionSettingDt.Rows)
            {
                // RUNNERID must be an Int64 column for this cast.
                var ElectionSettingId = (long)dr[columnName_RUNNER_RUNNERID];

                for (int i = 0; i < PropertyDt.Rows.Count; i++)
                {
                    var adr = PropertyDt.Rows[i];
                    var pName = adr[columnName_property_PROPERTYNAME].ToString();
                    var pId = (long)adr[columnName_property_PROPERTYID];
                    // For runner 7 and property 3 the filter is RUNNERID = 7 AND RUNNERPROPERTYID
                    // = 3.
                    var attributeDrArray = AttributeDt.Select($"RUNNERID = {ElectionSettingId.ToString()} AND RUNNERPROPERTYID = {pId.ToString()}");
                    // Only the first match is used, and its value goes in as text, which a numeric
                    // column converts back to Int64. A runner with no attribute for some property
                    // makes [0] throw IndexOutOfRangeException.
                    dr[pName] = attributeDrArray[0][columnName_attribute_VALUE].ToString();
                }
            }
        }

        /// <summary>
        /// Lists every property name in PropertyDt row order, key and non-key alike.
        /// </summary>
        public List<string> GetPropertyElectionSetting()
        {
            var list = new List<string>();
            for (int i = 0; i < PropertyDt.Rows.Count; i++)
            {
                list.Add(PropertyDt.Rows[i][columnName_property_PROPERTYNAME].ToString());
            }

            return list;
        }

        /// <summary>
        /// Keeps table order, the order the key lookups below rely on.
        /// </summary>
        public List<string> GetKeyPropertyElectionSetting()
        {
            var list = new List<string>();
            for (int i = 0; i < PropertyDt.Rows.Count; i++)
            {
                var pdr = PropertyDt.Rows[i];
                // ISKEY is read as text, so both a string "True" and a boolean column work, in any
                // letter case; an empty or DBNull value makes bool.Parse throw FormatException.
                var isKey = bool.Parse(pdr[columnName_property_ISKEY].ToString());
                if (isKey)
                    list.Add(pdr[columnName_property_PROPERTYNAME].ToString());
            }

            return list;
        }

        /// <summary>
        /// Exact, case-sensitive match. BasePropertiesDt is null after the three-argument
        /// constructor, so the loop then throws.
        /// </summary>
        public bool CheckBaseProperty(string propertyName)
        {
            // 基本項目に含まれるプロパティ名ならば、削除不可
            foreach (DataRow row in BasePropertiesDt.Rows)
            {
                var name = row[columnName_property_PROPERTYNAME].ToString();
                if (name == propertyName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 登録済みの登録簿データ件数を返します。
        /// </summary>
        /// <returns>登録済みの登録簿データ件数</returns>
        public static int GetExamineeCount(string connectionString, long parentId, DBType dbType)
        {
            var count = 0;

            using (var dao = new ElectionSettingDAO(connectionString, dbType))
            {
                var dt = dao.GetRUNNER($"[PARENTID] = {parentId.ToString()}");
                count = dt.Rows.Count;
            }

            return count;
        }

        /// <summary>
        /// 登録済みの登録簿データが存在するか
        /// </summary>
        /// <returns>登録済みの登録簿データが存在する true / 存在しない false</returns>
        public static bool ExistsExaminee(string connectionString, long parentId, DBType dbType)
        {
            return GetExamineeCount(connectionString, parentId, dbType) > 0;
        }

        /// <summary>
        /// 登録簿の登録項目が存在するかチェックします。
        /// </summary>
        /// <returns>登録項目が存在する true / 存在しない false</returns>
        public static bool ExistsElectionSettingProperty(string connectionString, long parentId, DBType dbType)
        {
            using (var dao = new ElectionSettingDAO(connectionString, dbType))
            {
                var dt = dao.GetRUNNERPROPERTY($"[PARENTID] = {parentId.ToString()}");
                return dt.Rows.Count > 0;
            }
        }

        /// <summary>
        /// 登録簿項目（PROPERTY）のキー項目の桁数等を編集する
        /// </summary>
        public static void EditKeyNumberDigitAndFormat(DataTable baseProperties, string connectionString, long parentId, DBType dbType)
        {
            using (var dao = new ElectionSettingDAO(connectionString, dbType))
            {

                var PropertyDt = dao.GetRUNNERPROPERTY();
                PropertyDt.TableName = ElectionSettingEntity.GetTableName_Property();

                // プロパティを取り出し
                DataRow[] PropertyDrArray = PropertyDt.Select($"[PARENTID] = {parentId.ToString()}");

                foreach (DataRow dr in PropertyDrArray)
                {
                    // キー項目なら、最大桁数、最小桁数、書式を更新
                    if (bool.Parse(dr[columnName_property_ISKEY].ToString()))
                    {
                        string propertyName = dr[columnName_property_PROPERTYNAME].ToString();

                        // 基本プロパティからPROPERTYNAMEが一致するものを取り出し
                        foreach (DataRow basePropertyDr in baseProperties.Rows)
                        {
                            if (basePropertyDr[columnName_property_PROPERTYNAME].ToString() == propertyName)
                            {
                                // Only the digit limits and format are copied; checkDigit,
                                // checkFormat and propertyType keep their stored values.
                                dr[columnName_property_maximumDigit] = basePropertyDr[columnName_property_maximumDigit];
                                dr[columnName_property_minimumDigit] = basePropertyDr[columnName_property_minimumDigit];
                                dr[columnName_property_format] = basePropertyDr[columnName_property_format];
                                break;
                            }
                        }
                    }
                }

                dao.UpdateRUNNERPROPERTY(PropertyDt);
            }
        }

        /// <summary>
        /// 表示用DtからキーとなるValueを取り出す
        /// </summary>
        public static List<string> GetKeyValueList(DataRow displayElectionSettingDr, ElectionSettingEntity ElectionEntity)
        {
            // Takes the key property names in PropertyDt order, as GetKeyPropertyElectionSetting
            // returns them. The display row must have a column for each of those names.
            var keyValueList = new List<string>();
            var keyPropertyNameList = ElectionEntity.GetKeyPropertyElectionSetting();
            for (int i = 0; i < keyPropertyNameList.Count; i++)
            {
                var valueName = keyPropertyNameList[i];
                // A DBNull cell becomes an empty string.
                keyValueList.Add(displayElectionSettingDr[valueName].ToString());
            }

            return keyValueList;
        }

        /// <summary>
        /// EntryFormのDictionaryからキーとなるValueを取り出す
        /// </summary>
        public static List<string> GetKeyValueList(Dictionary<string, string> examineeDictionary, ElectionSettingEntity ElectionEntity)
        {
            // Follows the same key order as the DataRow overload. A name missing from the
            // dictionary throws KeyNotFoundException.
            var keyValueList = new List<string>();
            var keyPropertyNameList = ElectionEntity.GetKeyPropertyElectionSetting();
            for (int i = 0; i < keyPropertyNameList.Count; i++)
            {
                var valueName = keyPropertyNameList[i];
                keyValueList.Add(examineeDictionary[valueName]);
            }

            return keyValueList;
        }

        /// <summary>
        /// 候補者リストから該当する候補者データを検索
        /// </summary>
        public DataRow[] SelectDataRowsFromDisplayElectionSettingDtByKeyValueList(List<string> keyvalueList)
        {
            var filter = "";

            int count = 0;
            for (int i = 0; i < PropertyDt.Rows.Count; i++)
            {
                var edr = PropertyDt.Rows[i];
                // Convert.ToBoolean accepts both a bool and the text True or False here.
                if (Convert.ToBoolean(edr[GetColumnName_property_ISKEY()]))
                {
                    var pName = edr[columnName_property_PROPERTYNAME].ToString();

                    if (filter.Length > 0)
                    {
                        filter += " AND ";
                    }

                    filter += "[" + pName + "] = '" + keyvalueList[count]?.Replace("'", "''") + "'";
                    count++;
                }
            }

            // With no key property the filter is empty and Select returns every row.
            return DisplayElectionSettingDt.Select(filter, "");
        }

        /// <summary>
        /// 表示用Dtから候補者IDのリストを作成して返す
        /// </summary>
        public List<long> GetElectionSettingIdList()
        {
            var idList = new List<long>();

            for (int i = 0; i < DisplayElectionSettingDt.Rows.Count; i++)
            {
                idList.Add((long)DisplayElectionSettingDt.Rows[i][GetColumnName_RUNNER_RUNNERID()]);
            }

            return idList;
        }

        /// <summary>
        /// ElectionSettingIdから該当キー項目のValueリストを返す
        /// </summary>
        public List<string> GetKeyValueListByElectionSettingId(long ElectionSettingId)
        {
            var keyValueList = new List<string>();

            var drs = DisplayElectionSettingDt.Select($"[{GetColumnName_RUNNER_RUNNERID()}] = {ElectionSettingId.ToString()}");

            // Zero matches and duplicate matches both throw the same Exception.
            if (drs.Length == 1)
                return GetKeyValueList(drs[0], this);
            else
                throw new Exception("対象のデータが見つかりません。");
        }

        /// <summary>
        /// ElectionSettingIdとPropertyNameから該当のValueを返す
        /// </summary>
        public string GetPropertyValue(long ElectionSettingId, string propertyName)
        {
            // propertyName must be a display column, that is a property name or a runner column,
            // or the indexer throws ArgumentException.
            var drs = DisplayElectionSettingDt.Select($"[{GetColumnName_RUNNER_RUNNERID()}] = {ElectionSettingId.ToString()}");

            if (drs.Length == 1)
                return drs[0][propertyName].ToString();
            else
                throw new Exception("対象のデータが見つかりません。");
        }

        /// <summary>
        /// Adds to ElectionSettingDt only; DisplayElectionSettingDt is a separate copy and does not
        /// get the row.
        /// </summary>
        public void AddRow_ElectionSettingDt(long ElectionSettingId, long parentId)
        {
            var dr = ElectionSettingDt.NewRow();
            dr[GetColumnName_RUNNER_RUNNERID()] = ElectionSettingId;
            dr[GetColumnName_RUNNER_PARENTID()] = parentId;
            ElectionSettingDt.Rows.Add(dr);
        }

        /// <summary>
        /// PARENTID comes from the entity's ParentID, so it follows setParentID rather than a
        /// parameter. value is stored as given, and the column type converts it.
        /// </summary>
        public void AddRow_AttributeDt(long attributeId, long ElectionSettingId, long propertyId, object value)
        {
            var dr = AttributeDt.NewRow();
            dr[GetColumnName_attribute_ATTRIBUTEID()] = attributeId;
            dr[GetColumnName_attribute_ElectionSettingID()] = ElectionSettingId;
            dr[GetColumnName_attribute_RUNNERPROPERTYID()] = propertyId;
            dr[GetColumnName_attribute_VALUE()] = value;
            dr[GetColumnName_attribute_PARENTID()] = ParentID;
            AttributeDt.Rows.Add(dr);
        }

        /// <summary>
        /// Skips Deleted rows because reading a field of a deleted row throws
        /// DeletedRowInaccessibleException; a property removed in memory therefore counts as
        /// absent.
        /// </summary>
        public bool CheckExistsProperty(string propertyName)
        {
            foreach (DataRow row in PropertyDt.Rows)
            {
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }

                var name = row[columnName_property_PROPERTYNAME].ToString();
                if (name == propertyName)
                {
                    return true;
                }
            }

            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Both tables can be null after the three-argument constructor, hence the null-conditional
        /// calls.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                dataset?.Dispose();
                DisplayElectionSettingDt?.Dispose();
            }

            disposed = true;
        }

        /// <summary>
        /// These getters expose the private table and column names so other code can address the
        /// same columns without repeating the literals.
        /// </summary>
        public static string GetDatasetName() => DatasetName;
        public static string GetColumnName_RUNNER_RUNNERID() => columnName_RUNNER_RUNNERID;
        public static string GetColumnName_RUNNER_PARENTID() => columnName_RUNNER_PARENTID;

        public static string GetTableName_Property() => tablename_property;
        public static string GetColumnName_property_PROPERTYID() => columnName_property_PROPERTYID;
        public static string GetColumnName_property_PARENTID() => columnName_property_PARENTID; 
        public static string GetColumnName_property_propertyType() => columnName_property_propertyType;
        public static string GetColumnName_property_PROPERTYNAME() => columnName_property_PROPERTYNAME;
        public static string GetColumnName_property_ISKEY() => columnName_property_ISKEY;
        public static string GetColumnName_property_minimumDigit() => columnName_property_minimumDigit;
        public static string GetColumnName_property_maximumDigit() => columnName_property_maximumDigit;
        public static string GetColumnName_property_checkDigit() => columnName_property_checkDigit; 
        public static string GetColumnName_property_checkFormat() => columnName_property_checkFormat;
        public static string GetColumnName_property_format() => columnName_property_format;

        public static string GetColumnName_attribute_ATTRIBUTEID() => columnName_attribute_ATTRIBUTEID;
        public static string GetColumnName_attribute_PARENTID() => columnName_attribute_PARENTID;
        public static string GetColumnName_attribute_ElectionSettingID() => columnName_attribute_ElectionSettingID;
        public static string GetColumnName_attribute_RUNNERPROPERTYID() => columnName_attribute_RUNNERPROPERTYID;
        public static string GetColumnName_attribute_VALUE() => columnName_attribute_VALUE;
        public static string GetTableName_displayDt() => tablename_displayDt;
        public static string GetColumnName_displayDt_Id() => columnName_displayDt_Id;
        public static string GetColumnName_displayDt_Parent() => columnName_displayDt_Parent; 

        /// <summary>
        /// 対象列のデータ型取得メソッド
        /// </summary>
        public static Type GetType(ElectionSettingPropertyType propertyType)
        {
            switch (propertyType)
            {
                case ElectionSettingPropertyType.numeric:
                    return Type.GetType("System.Int64");
                case ElectionSettingPropertyType.text:
                    return Type.GetType("System.String");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// 属性登録の項目名のリストを取得
        /// </summary>
        public List<string> GetPropertyNameList()
        {
            var list = new List<string>();
            for (int i = 0; i < PropertyDt.Rows.Count; i++)
            {
                list.Add(PropertyDt.Rows[i][columnName_property_PROPERTYNAME].ToString());
            }

            return list;
        }

        /// <summary>
        /// 属性登録のキー項目名のリストを取得
        /// </summary>
        public List<string> GetKeyPropertyNameList()
        {
            var list = new List<string>();
            for (int i = 0; i < PropertyDt.Rows.Count; i++)
            {
                var pdr = PropertyDt.Rows[i];
                var isKey = bool.Parse(pdr[GetColumnName_property_ISKEY()].ToString());
                if (isKey)
                    list.Add(pdr[GetColumnName_property_PROPERTYNAME()].ToString());
            }

            return list;
        }
        /// <summary>
        /// 候補者リストから該当する候補者データを検索
        /// </summary>
        public DataRow[] SelectDataRowsFromDisplayNamelistDtByKeyValueList(List<string> keyvalueList)
        {
            var filter = "";

            int count = 0;
            for (int i = 0; i < PropertyDt.Rows.Count; i++)
            {
                var edr = PropertyDt.Rows[i];
                if (Convert.ToBoolean(edr[NamelistEntity.GetColumnName_property_ISKEY()]))
                {
                    var pName = edr[GetColumnName_property_PROPERTYNAME()].ToString();

                    if (filter.Length > 0)
                    {
                        filter += " AND ";
                    }

                    filter += "[" + pName + "] = '" + keyvalueList[count]?.Replace("'", "''") + "'";
                    count++;
                }
            }

            return DisplayElectionSettingDt.Select(filter, "");
        }
    }
}
