/*
 * Loads the name-list rows, the property definitions and the attribute values for one parent ID,
 * or for a list of parent IDs, through the NameList DAO into one DataSet of three tables. It then
 * pivots them into DisplayNamelistDt, which has one column per property name and one row per
 * name-list row. Each data-loading constructor must fill the DataSet before building the display
 * table, because that step reads all three tables. Key lookups chain GetKeyPropertyNameList,
 * GetKeyValueList and SelectDataRowsFromDisplayNamelistDtByKeyValueList. Copy writes the whole set
 * under another parent with fresh IDs, and the static getters expose the table and column names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using CommonXDAO;
using Core;
using DBType = Core.BaseDAO.DBType;

namespace Definition
{
    /// <summary>
    /// ネームリストを扱います
    /// </summary>
    public class NamelistEntity : IDisposable
    {
        /// <summary>
        /// Holds the NAMELIST, NAMELISTPROPERTY and NAMELISTATTRIBUTE tables. Only the three
        /// data-loading constructors create it, so after the protected or parentId-only constructor
        /// the three table properties have nothing to read from.
        /// </summary>
        protected DataSet dataset;

        /// <summary>
        /// Exposed through GetDatasetName so callers can refer to the same DataSet name.
        /// </summary>
        private const string DatasetName = "Namelist";

        private const string tablename_namelist = "NAMELIST";

        /// <summary>
        /// NAMELISTID identifies a name-list row and is what attribute rows point back to. PARENTID
        /// is the filter column every load, count and delete in this class uses.
        /// </summary>
        private const string columnName_namelist_NAMELISTID = "NAMELISTID";
        private const string columnName_namelist_PARENTID = "PARENTID";

        private const string tablename_property = "NAMELISTPROPERTY";

        private const string columnName_property_PROPERTYID = "PROPERTYID";
        private const string columnName_property_PARENTID = "PARENTID";

        /// <summary>
        /// Holds a NamelistPropertyType value stored as a long. createDisplayDt unboxes it to long
        /// and then casts it to the enum to pick the display column type.
        /// </summary>
        private const string columnName_property_propertyType = "propertyType";

        private const string columnName_property_PROPERTYNAME = "propertyName";
        /// <summary>
        /// Read back as text with bool.Parse or Convert.ToBoolean, so the stored value must be a
        /// recognisable true or false.
        /// </summary>
        private const string columnName_property_ISKEY = "ISKEY";

        private const string columnName_property_minimumDigit = "minimumDigit";
        private const string columnName_property_maximumDigit = "maximumDigit";
        private const string columnName_property_checkDigit = "checkDigit";

        private const string columnName_property_checkFormat = "checkFormat";
        private const string columnName_property_format = "format";

        /// <summary>
        /// Each attribute row stores one VALUE for one pair of NAMELISTID and NAMELISTPROPERTYID.
        /// That pair is how createDisplayDt finds the cell for a given row and column.
        /// </summary>
        private const string tablename_attribute = "NAMELISTATTRIBUTE";

        private const string columnName_attribute_ATTRIBUTEID = "ATTRIBUTEID";
        private const string columnName_attribute_PARENTID = "PARENTID";
        private const string columnName_attribute_NAMELISTID = "NAMELISTID";
        private const string columnName_attribute_NAMELISTPROPERTYID = "NAMELISTPROPERTYID";
        private const string columnName_attribute_VALUE = "VALUE";

        /// <summary>
        /// The attendance column name, label text and status strings are not used inside this
        /// class. They are only handed out by the getters near the end.
        /// </summary>
        private const string columnName_namelist_ATTENDANCE = "ATTENDANCE";

        private const string columnText_namelist_ATTENDANCE = "出欠";

        private const string attendance_Attend = "出席";
        private const string attendance_Absence = "欠席";
        private const string attendance_AbsenceDuplication = "欠席（重複エラー）";

        /// <summary>
        /// The display table reuses the NAMELISTID and PARENTID column names, because it starts as
        /// a copy of the name-list table.
        /// </summary>
        private const string tablename_displayDt = "DISPLAYTABLE";
        private const string columnName_displayDt_Id = "NAMELISTID";
        private const string columnName_displayDt_Parent = "PARENTID";

        /// <summary>
        /// Makes a second Dispose call return at once instead of disposing the tables again.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// BasePropertiesDt is assigned before createDataset because createPropertyDt falls back to
        /// its rows when the database has no properties for this parent. createDisplayDt has to
        /// come last, since it reads all three loaded tables.
        /// </summary>
        public NamelistEntity(string connectionString, long parentId, System.Data.DataTable basePropertiesDt, DBType dbType)
        {
            ConnectionString = connectionString;
            DbType = dbType;
            ParentID = parentId;
            BasePropertiesDt = basePropertiesDt;
            this.createDataset();
            this.createDisplayDt();

        }

        /// <summary>
        /// Loads rows for every parent ID in childrenIDList. ParentID is still set to parentId, and
        /// AddRow_AttributeDt stamps that value on new attribute rows.
        /// </summary>
        public NamelistEntity(string connectionString, long parentId, System.Data.DataTable basePropertiesDt, DBType dbType, List<long> childrenIDList)
        {
            ConnectionString = connectionString;
            DbType = dbType;
            ParentID = parentId;
            BasePropertiesDt = basePropertiesDt;
            this.createDataset_ChildrenList(childrenIDList);
            this.createDisplayDt();

        }

        /// <summary>
        /// Builds the base property table from the key list before loading. If the database returns
        /// no properties for this parent, those generated rows become the property table.
        /// </summary>
        public NamelistEntity(string connectionString, long parentId, List<KeyProperty> keyPropertyList, DBType dbType)
        {
            ConnectionString = connectionString;
            DbType = dbType;
            ParentID = parentId;
            this.createBasePropertiesDt(parentId, keyPropertyList, connectionString);
            this.createDataset();
            this.createDisplayDt();
        }

        /// <summary>
        /// Leaves every table unset, so any code using this constructor has to set the protected
        /// properties and the DataSet itself.
        /// </summary>
        protected NamelistEntity()
        {
        }

        /// <summary>
        /// Sets only ParentID. No data is loaded, so only the static helpers and setParentID are
        /// usable on the result.
        /// </summary>
        public NamelistEntity(long parentId)
        {
            ParentID = parentId;
        }

        /// <summary>
        /// 申込データID
        /// </summary>
        public long ParentID { get; private set; }

        /// <summary>
        /// Changes ParentID without reloading anything. Only later calls see the new value, for
        /// example AddRow_AttributeDt.
        /// </summary>
        public void setParentID(long parentId)
        {
            ParentID = parentId;
        }


        public string ConnectionString { get; private set; }

        public DBType DbType { get; private set; }

        /// <summary>
        /// ネームリスト取得
        /// </summary>
        public DataTable NamelistDt
        {
            // Looks the table up by name on every access. It returns whatever table currently
            // carries that name in the DataSet.
            get { return dataset.Tables[tablename_namelist]; }
        }

        /// <summary>
        /// ネームリスト属性を取得
        /// </summary>
        public DataTable AttributeDt
        {
            get { return dataset.Tables[tablename_attribute]; }
        }

        /// <summary>
        /// ネームリストの属性を取得
        /// </summary>
        public DataTable PropertyDt
        {
            get { return dataset.Tables[tablename_property]; }
        }

        /// <summary>
        /// 申込情報取得時に作成した基礎属性情報
        /// </summary>
        public DataTable BasePropertiesDt { get; protected set; }

        /// <summary>
        /// 表示して使用するネームリスト
        /// </summary>
        public DataTable DisplayNamelistDt { get; protected set; }

        /// <summary>
        /// The DataSet is created before createPropertyDt runs, because that method adds its table
        /// to it. The property table is therefore added first, then the name-list and attribute
        /// tables.
        /// </summary>
        private void createDataset()
        {
            using (NameList dao = new NameList(this.ConnectionString, this.DbType))
            {
                dataset = new DataSet(DatasetName);

                // The filter text is passed to the DAO as a condition on PARENTID.
                DataTable dt_Namelist = dao.GetNAMELIST("PARENTID = " + this.ParentID.ToString());
                dt_Namelist.TableName = tablename_namelist;

                // Relies on BasePropertiesDt already being set when the database holds no
                // properties for this parent.
                this.createPropertyDt(dao);

                DataTable dt_attribute = dao.GetNAMELISTATTRIBUTE("PARENTID = " + this.ParentID.ToString());
                dt_attribute.TableName = tablename_attribute;

                this.dataset.Tables.Add(dt_Namelist);
                this.dataset.Tables.Add(dt_attribute);
            }
        }

        /// <summary>
        /// Same steps as createDataset, but all three queries use one IN condition built from the
        /// ID list.
        /// </summary>
        private void createDataset_ChildrenList(List<long> childrenIDList)
        {
            using (NameList dao = new NameList(this.ConnectionString, this.DbType))
            {
                dataset = new DataSet(DatasetName);

                string whereStr = "";

                whereStr += "PARENTID IN (";

                string idStr = "";

                // Joins the IDs with " ,". For example, [5, 7] gives "5 ,7" and the full condition
                // "PARENTID IN (5 ,7)". An empty list leaves the parentheses empty.
                foreach (long id in childrenIDList)
                {
                    if (idStr.Length > 0)
                    {
                        idStr += " ,";
                    }

                    idStr += id.ToString();
                }

                idStr += ")";

                whereStr += idStr;

                DataTable dt_Namelist = dao.GetNAMELIST(whereStr);
                dt_Namelist.TableName = tablename_namelist;

                // The same condition serves all three tables because each of them has a PARENTID
                // column.
                this.createPropertyDt(dao, whereStr);

                DataTable dt_attribute = dao.GetNAMELISTATTRIBUTE(whereStr);
                dt_attribute.TableName = tablename_attribute;

                this.dataset.Tables.Add(dt_Namelist);
                this.dataset.Tables.Add(dt_attribute);
            }
        }

        private void createBasePropertiesDt(long parentID, List<KeyProperty> basePropertyList, string connectionString)
        {
            long maxIDProperty;

            using (NameList dao = new NameList(this.ConnectionString, this.DbType))
            {
                // New base property IDs start just above the highest existing ID. For example,
                // with a maximum of 40 and three key properties, they get 41, 42 and 43.
                maxIDProperty = dao.GetMaxIDProperty();
            }

            this.BasePropertiesDt = new DataTable();
            this.BasePropertiesDt.Columns.Add(columnName_property_PROPERTYID, typeof(long));
            this.BasePropertiesDt.Columns.Add(columnName_property_PARENTID, typeof(long));
            this.BasePropertiesDt.Columns.Add(columnName_property_PROPERTYNAME, typeof(string));
            this.BasePropertiesDt.Columns.Add(columnName_property_propertyType, typeof(long));
            // ISKEY, checkDigit and checkFormat are text columns, so the boolean values assigned
            // below are stored as text.
            this.BasePropertiesDt.Columns.Add(columnName_property_ISKEY, typeof(string));
            this.BasePropertiesDt.Columns.Add(columnName_property_checkDigit, typeof(string));
            this.BasePropertiesDt.Columns.Add(columnName_property_maximumDigit, typeof(long));
            this.BasePropertiesDt.Columns.Add(columnName_property_minimumDigit, typeof(long));
            this.BasePropertiesDt.Columns.Add(columnName_property_checkFormat, typeof(string));
            this.BasePropertiesDt.Columns.Add(columnName_property_format, typeof(string));

            DataRow nDr = null;

            for (int idx = 0; idx < basePropertyList.Count; idx++)
            {
                var prop = basePropertyList[idx];

                nDr = this.BasePropertiesDt.NewRow();
                nDr[columnName_property_PROPERTYID] = idx + 1 + maxIDProperty;
                nDr[columnName_property_PARENTID] = parentID;
                nDr[columnName_property_PROPERTYNAME] = prop.propertyName;
                // Type 1 is NamelistPropertyType.text, so every base property becomes a string
                // column in the display table.
                nDr[columnName_property_propertyType] = 1;
                nDr[columnName_property_ISKEY] = prop.isKey;

                // Every key property from the list has digit and format checking switched on, with
                // limits taken from the KeyProperty.
                nDr[columnName_property_checkDigit] = true;
                nDr[columnName_property_maximumDigit] = prop.maximumDigit;
                nDr[columnName_property_minimumDigit] = prop.minimumDigit;

                nDr[columnName_property_checkFormat] = true;
                nDr[columnName_property_format] = prop.format;

                this.BasePropertiesDt.Rows.Add(nDr);
            }

            // An extra "氏名" row is always appended after the key properties. It has PROPERTYID 0,
            // is not a key and has no checks. An empty key list still produces this one row.
            nDr = this.BasePropertiesDt.NewRow();
            nDr[columnName_property_PROPERTYID] = 0;
            nDr[columnName_property_PARENTID] = parentID;
            nDr[columnName_property_PROPERTYNAME] = "氏名";
            nDr[columnName_property_propertyType] = 1;
            nDr[columnName_property_ISKEY] = false;

            nDr[columnName_property_checkDigit] = false;
            nDr[columnName_property_maximumDigit] = 0;
            nDr[columnName_property_minimumDigit] = 0;
            nDr[columnName_property_checkFormat] = false;
            nDr[columnName_property_format] = "";

            this.BasePropertiesDt.Rows.Add(nDr);
        }

        /// <summary>
        /// Uses the stored property definitions for ParentID. Only when the database returns none
        /// are the base property rows imported instead. If there is no base table either, the
        /// property table stays empty.
        /// </summary>
        private void createPropertyDt(NameList dao)
        {
            DataTable dt_property = dao.GetNAMELISTPROPERTY("PARENTID = " + ParentID.ToString());

            if (dt_property.Rows.Count == 0)
            {
                if (this.BasePropertiesDt != null)
                {
                    // 基礎属性情報をDataTableに追加

                    foreach (DataRow dr in this.BasePropertiesDt.Rows)
                    {
                        dt_property.ImportRow(dr);
                    }
                }
            }

            dt_property.TableName = tablename_property;

            this.dataset.Tables.Add(dt_property);
        }

        /// <summary>
        /// Same fallback as the overload above, but filtered by the caller's condition, for example
        /// the IN list built for the child parent IDs.
        /// </summary>
        private void createPropertyDt(NameList dao, string whereStr)
        {
            DataTable propertyDt = dao.GetNAMELISTPROPERTY(whereStr);

            if (propertyDt.Rows.Count == 0)
            {
                if (this.BasePropertiesDt != null)
                {
                    // 基礎属性情報をDataTableに追加

                    foreach (DataRow dr in this.BasePropertiesDt.Rows)
                    {
                        propertyDt.ImportRow(dr);
                    }
                }
            }

            propertyDt.TableName = tablename_property;

            this.dataset.Tables.Add(propertyDt);
        }

        /// <summary>
        /// Starts from a Copy of NamelistDt, with both schema and rows, so later changes to one
        /// table do not affect the other. Setting CaseSensitive makes Select string matches on this
        /// table case-sensitive.
        /// </summary>
        private void createDisplayDt()
        {

            // テーブル作成
            this.DisplayNamelistDt = this.NamelistDt.Copy();

            // 大文字小文字を区別するようにする
            this.DisplayNamelistDt.CaseSensitive = true;

            // -------- 属性行をカラムを生成して追加していく
            for (int i = 0; i < this.PropertyDt.Rows.Count; i++)
            {
                // When several property rows share a name, as can happen across child parents,
                // only the first adds a column. The later rows reuse that column and its type.
                DataRow row = this.PropertyDt.Rows[i];

                // カラム名が重複しているか判定
                if (!this.DisplayNamelistDt.Columns.Contains(row[columnName_property_PROPERTYNAME].ToString()))
                {
                    // The propertyType cell must hold a boxed long, or the unboxing cast throws.
                    // Any value other than 0 or 1 makes GetType throw ArgumentOutOfRangeException.
                    this.DisplayNamelistDt.Columns.Add(row[columnName_property_PROPERTYNAME].ToString(), GetType((NamelistPropertyType)(long)row[columnName_property_propertyType]));
                }

            }

            // -------- 各属性に該当する値を格納する
            foreach (DataRow dr in this.DisplayNamelistDt.Rows)
            {
                // The NAMELISTID cell must be an Int64 for this unboxing cast to succeed.
                long namelistId = (Int64)dr[Definition.NamelistEntity.GetColumnName_namelist_NAMELISTID()];

                for (int i = 0; i < this.PropertyDt.Rows.Count; i++)
                {
                    DataRow row = this.PropertyDt.Rows[i];
                    string propertyName = row[columnName_property_PROPERTYNAME].ToString();
                    long PropertyId = (long)row[columnName_property_PROPERTYID];

                    // 各列及びProperty属性に該当する値を見つける
                    DataRow[] foundRows = this.AttributeDt.Select(
                     "NAMELISTID = " + namelistId.ToString() +
                      " AND NAMELISTPROPERTYID = " + PropertyId.ToString());

                    // Only the first matching attribute is used. When there is no match the cell
                    // keeps its default, usually DBNull.
                    if (foundRows.Length > 0)
                    {
                        // すでに属性行の値がある場合に、属性行値を挿入
                        dr[propertyName] = foundRows[0][columnName_attribute_VALUE].ToString();
                    }
                }
            }


        }

        #region 項目に関する情報取得系

        /// <summary>
        /// 属性名列を取得
        /// </summary>
        /// <returns></returns>
        public List<string> GetPropertyNameList()
        {
            // Returns names in PropertyDt row order and keeps duplicates, so a name shared by
            // several parents appears more than once.
            List<string> propertyNameList = new List<string>();

            for (int i = 0; i < this.PropertyDt.Rows.Count; i++)
            {
                propertyNameList.Add(this.PropertyDt.Rows[i][columnName_property_PROPERTYNAME].ToString());
            }

            return propertyNameList;
        }

        /// <summary>
        /// Key properties, "氏名" and NAMELISTID come back unchanged. Any other name gets the "（属性）"
        /// suffix, so a non-key "Class" becomes "Class（属性）".
        /// </summary>
        public string GetPropertyColumnName(string propertyName)
        {
            List<string> keyPropertyNameList = this.GetKeyPropertyNameList();

            if (keyPropertyNameList.Contains(propertyName) || propertyName == "氏名" || propertyName == GetColumnName_displayDt_Id())
            {
                return propertyName;
            }
            else
            {
                return propertyName + "（属性）";
            }

        }

        /// <summary>
        /// キーとして使用している属性名列を取得
        /// </summary>
        /// <returns></returns>
        public List<string> GetKeyPropertyNameList()
        {
            // Returns key names in PropertyDt row order, each name once. bool.Parse throws
            // FormatException if an ISKEY cell is empty, DBNull or not a true/false text.
            List<string> keyPropertyNameList = new List<string>();

            for (int i = 0; i < this.PropertyDt.Rows.Count; i++)
            {
                var row = this.PropertyDt.Rows[i];
                if (bool.Parse(row[columnName_property_ISKEY].ToString()))
                    if (!keyPropertyNameList.Contains(row[columnName_property_PROPERTYNAME].ToString())) keyPropertyNameList.Add(row[columnName_property_PROPERTYNAME].ToString());
            }

            return keyPropertyNameList;
        }

        /// <summary>
        /// 申込に基本的な属性</summary>
        /// <returns></returns>
        public bool CheckBaseProperty(string propertyName)
        {
            // Needs BasePropertiesDt to be set. The name comparison is exact and case-sensitive.
            foreach (DataRow dr in this.BasePropertiesDt.Rows)
            {
                var value = dr[columnName_property_PROPERTYNAME].ToString();
                if (value == propertyName)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region 受検者データに関するメソッド

        /// <summary>
        /// 受験者データの数を取得
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static int GetExamineeCount(string connectionString, long parentId, DBType dbType)
        {
            // Counts by loading every row for the parent and reading the row count.
            int count = 0;

            using (var dao = new NameList(connectionString, dbType))
            {
                var namelistDt = dao.GetNAMELIST("[PARENTID] = " + parentId.ToString());

                count = namelistDt.Rows.Count;
            }

            return count;
        }

        public static int GetExamineeCount_Children(string connectionString, long parentId, DBType dbType)
        {
            int count = 0;

            using (var dao = new NameList(connectionString, dbType))
            {
                // Here the DAO returns the count directly instead of a table.
                count = dao.GetNAMELIST_Children(parentId);
            }

            return count;
        }

        /// <summary>
        /// Uses a DAO owned by the caller, which this method does not dispose.
        /// </summary>
        public static int GetExamineeCount(long parentId, NameList dao)
        {
            int count = 0;

            var namelistDt = dao.GetNAMELIST("[PARENTID] = " + parentId.ToString());

            count = namelistDt.Rows.Count;

            return count;
        }

        /// <summary>
        /// 受験者データが存在するかを取得
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static bool ExistsExaminee(string connectionString, long parentId, DBType dbType)
        {
            // True when at least one name-list row exists for this parent.
            return NamelistEntity.GetExamineeCount(connectionString, parentId, dbType) > 0;
        }

        /// <summary>
        /// 受験者データが存在するかを取得（子供検索を含む）
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="parentId"></param>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public static bool ExistsExaminee_Children(string connectionString, long parentId, DBType dbType)
        {
            // Same as ExistsExaminee but counts through the DAO's child search.
            return NamelistEntity.GetExamineeCount_Children(connectionString, parentId, dbType) > 0;
        }


        #endregion

        #region 受検者属性データに関するメソッド

        /// <summary>
        /// 受験者属性が存在するかを取得
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static bool ExistsNamelistProperty(string connectionString, long parentId, DBType dbType)
        {
            // The DAO is still disposed even though the method returns from inside the using
            // block.
            using (var dao = new NameList(connectionString, dbType))
            {
                var properties = dao.GetNAMELISTPROPERTY("[PARENTID] = " + parentId.ToString());

                return properties.Rows.Count > 0;
            }
        }

        /// <summary>
        /// 属性のうち基礎属性で記述されているキー属性の桁数と書式について指定のパラメータで更新する
        /// </summary>
        public static void EditKeyNumberDigitAndFormat(DataTable baseProperties, string connectionString, long parentId, DBType dbType)
        {
            // Loads the whole property table, filters it in memory by parent, edits the matching
            // rows in place and passes the whole table to UpdateNAMELISTPROPERTY. Only key rows
            // whose name matches a base row are changed; checkDigit and checkFormat are left as
            // they are.
            using (var dao = new NameList(connectionString, dbType))
            {
                // 属性を取得する
                DataTable namelistPropertyDt = dao.GetNAMELISTPROPERTY();
                // Gives the loaded table the same name the entity uses for its property table.
                namelistPropertyDt.TableName = Definition.NamelistEntity.GetTableName_Property();

                // 条件に合致する行を取り出す
                DataRow[] properties = namelistPropertyDt.Select("[PARENTID] = " + parentId.ToString());

                // 基礎属性であるか判定し、属性情報を更新する
                foreach (var property in properties)
                {
                    // もし、キー項目だった場合
                    if (bool.Parse(property[columnName_property_ISKEY].ToString()))
                    {
                        // キーを取得する
                        string key = property[columnName_property_PROPERTYNAME].ToString();

                        // 基礎属性から一致したかを見て、行を抜ければよい。
                        foreach (DataRow baseProperty in baseProperties.Rows)
                        {
                            // The first base row with the same name wins, and break stops the
                            // search there.
                            if (baseProperty[columnName_property_PROPERTYNAME].ToString() == key)
                            {
                                property[columnName_property_maximumDigit] = baseProperty[columnName_property_maximumDigit];
                                property[columnName_property_minimumDigit] = baseProperty[columnName_property_minimumDigit];
                                property[columnName_property_format] = baseProperty[columnName_property_format];

                                break;
                            }
                        }
                    }
                }
                
                // DBを更新する
                dao.UpdateNAMELISTPROPERTY(namelistPropertyDt);
            }
        }

        #endregion

        #region displayDt（用途応じた表示用テーブル）にまつわる仕様ストレッチ処理

        /// <summary>
        /// 生徒番号（与えられた番号）と名前の項目で作成されるキー情報を取得する
        /// </summary>
        /// <returns></returns>
        public static List<string> GetKeyValueList(DataRow displayNamelistDr, NamelistEntity namelistEntity)
        {
            // Builds the values in the same order as GetKeyPropertyNameList, which is what
            // SelectDataRowsFromDisplayNamelistDtByKeyValueList expects. DBNull cells become empty
            // strings, and a key with no matching column in the row throws ArgumentException.
            List<string> keyvalueList = new List<string>();

            //----------------キー情報を取得
            {
                // ======生徒番号等ほかの属性と共同してキー情報に寄与している属性を取得
                var keyPropertyNameList = namelistEntity.GetKeyPropertyNameList();

                // キーになる属性を取得
                for (int i = 0; i < keyPropertyNameList.Count; i++)
                {
                    // テーブル名を取得
                    var tableName = keyPropertyNameList[i];
                    // テーブル名に該当する値を取得
                    keyvalueList.Add(displayNamelistDr[tableName].ToString());
                }
            }

            return keyvalueList;
        }

        /// <summary>
        /// 生徒番号（与えられた番号）と名前の項目で作成されるキー情報を取得する
        /// </summary>
        /// <returns></returns>
        public static List<string> GetKeyValueList(Dictionary<string, string> examineeDictionary, NamelistEntity namelistEntity)
        {
            // Same ordering as the DataRow overload. A key name missing from the dictionary throws
            // KeyNotFoundException.
            List<string> keyvalueList = new List<string>();

            //----------------キー情報を取得
            {
                // ======生徒番号等ほかの属性と共同してキー情報に寄与している属性を取得
                var keyPropertyNameList = namelistEntity.GetKeyPropertyNameList();

                // キーになる属性を取得
                for (int i = 0; i < keyPropertyNameList.Count; i++)
                {
                    // テーブル名を取得
                    var tableName = keyPropertyNameList[i];
                    // テーブル名に該当する値を取得
                    keyvalueList.Add(examineeDictionary[tableName]);
                }
            }

            return keyvalueList;
        }

        // キーの値リストから該当の行を取り出す
        public DataRow[] SelectDataRowsFromDisplayNamelistDtByKeyValueList(List<string> keyvalueList)
        {
            // Needs at least as many values as there are distinct key names, or indexing throws
            // ArgumentOutOfRangeException. If there are no keys, the filter stays empty and Select
            // returns every row.
            var selectStr = "";

            int keyNumber = 0;
            var keyNameList = new List<string>();

            // Key values are consumed in the order of the ISKEY rows, one for each key name, as
            // GetKeyPropertyNameList lists them: a name that several units' rows repeat is used once.
            for (int i = 0; i < PropertyDt.Rows.Count; i++)
            {
                var dr = PropertyDt.Rows[i];
                var propertyName = dr[columnName_property_PROPERTYNAME].ToString();

                // Uses Convert.ToBoolean here, while GetKeyPropertyNameList uses bool.Parse on the
                // text; both produce the same key names.
                if (Convert.ToBoolean(dr[GetColumnName_property_ISKEY()]) && !keyNameList.Contains(propertyName))
                {
                    keyNameList.Add(propertyName);
                    if (selectStr.Length > 0)
                    {
                        selectStr += " AND ";
                    }

                    // Brackets let a column name contain spaces, and doubling apostrophes keeps a
                    // value inside its quoted literal. A null value becomes ''. For keys A and B
                    // with values "1" and "x'y", the filter is "[A] = '1' AND [B] = 'x''y'".
                    selectStr += "[" + propertyName + "] = '" + (keyvalueList[keyNumber] ?? "").Replace("'", "''") + "'";

                    keyNumber++;
                }
            }

            // Matches against the display table, where CaseSensitive is true, so "abc" does not
            // match "ABC". The empty sort keeps table order.
            return this.DisplayNamelistDt.Select(selectStr, "");
        }

        /// <summary>
        /// ネームリストに保存されているのリスト
        /// </summary>
        /// <returns></returns>
        public List<long> GetNamelistIdList()
        {
            // Returns IDs in display-table row order. Rows added later through AddRow_NamelistDt
            // are not included, because the display table is a separate copy.
            List<long> idList = new List<long>();

            for (int i = 0; i < this.DisplayNamelistDt.Rows.Count; i++)
            {
                idList.Add((long)this.DisplayNamelistDt.Rows[i]["NAMELISTID"]);
            }

            return idList;
        }

        public List<string> GetKeyValueListByNamelistId(long namelistId)
        {
            List<string> keyValueList = new List<string>();

            // The lookup must find exactly one row. Both no row and several rows with the same ID
            // throw the "not found" exception.
            var foundDr = this.DisplayNamelistDt.Select("[NAMELISTID] = " + namelistId.ToString());

            if (foundDr.Length == 1)
            {
                return GetKeyValueList(foundDr[0], this);
            }
            else
            {
                throw new Exception("対象のデータが見つかりません。");
            }
        }

        /// <summary>
        /// IDで指定したネームリストエンティティの項目情報を取得する
        /// </summary>
        /// <param name="namelistId"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public string GetPropertyValue(long namelistId, string propertyName)
        {
            // propertyName must be the raw display column name, not the suffixed form from
            // GetPropertyColumnName. A DBNull cell comes back as an empty string.
            var foundDr = this.DisplayNamelistDt.Select("[NAMELISTID] = " + namelistId.ToString());

            if (foundDr.Length == 1)
            {
                return foundDr[0][propertyName].ToString();
            }
            else
            {
                throw new Exception("対象のデータが見つかりません。");
            }
        }

        #endregion

        #region ネームリストエンティティにデータ追加を行う処理

        /// <summary>
        /// ネームリストテーブルに新しく生徒を新規登録する
        /// </summary>
        /// <param name="namelistId"></param>
        /// <param name="parentId"></param>
        public void AddRow_NamelistDt(long namelistId, long parentId)
        {
            // Adds the row only to NamelistDt in memory and writes nothing to the database.
            // DisplayNamelistDt is a copy made at construction and does not receive the row; any
            // other columns keep their defaults.
            DataRow nDr = this.NamelistDt.NewRow();

            nDr[Definition.NamelistEntity.GetColumnName_namelist_NAMELISTID()] = namelistId;
            nDr[Definition.NamelistEntity.GetColumnName_namelist_PARENTID()] = parentId;

            this.NamelistDt.Rows.Add(nDr);
        }

        /// <summary>
        /// 属性テーブルに新しく生徒を新規登録する
        /// </summary>
        public void AddRow_AttributeDt(long attributeId, long namelistId, long propertyId, object value)
        {
            // The caller supplies every ID. PARENTID is taken from the entity's ParentID, not from
            // the name-list row being referenced.
            DataRow nDr = this.AttributeDt.NewRow();

            // 属性ID
            nDr[columnName_attribute_ATTRIBUTEID] = attributeId;
            // ネームリストID
            nDr[columnName_attribute_NAMELISTID] = namelistId;
            // ネームリスト属性ID
            nDr[columnName_attribute_NAMELISTPROPERTYID] = propertyId;
            // 値
            nDr[columnName_attribute_VALUE] = value;
            // 親
            nDr[columnName_attribute_PARENTID] = this.ParentID;

            this.AttributeDt.Rows.Add(nDr);
        }

        #endregion

        #region 属性情報追加メソッド

        /// <summary>
        /// 属性情報が存在しているか判定
        /// </summary>
        /// <returns>属性情報が存在する場合にはTrue</returns>
        public bool CheckExistsProperty(string propertyName)
        {

            // Skips deleted rows, because reading a field of a Deleted row throws
            // DeletedRowInaccessibleException.
            foreach (DataRow dr in this.PropertyDt.Rows)
            {
                if (dr.RowState == DataRowState.Deleted)
                {
                    continue;
                }

                var value = dr[columnName_property_PROPERTYNAME].ToString();
                if (value == propertyName) {
                    return true;
                }
            }
            return false;

        }

        #endregion

        /// <summary>
        /// Always deletes the destination parent's name-list, attribute and property rows first.
        /// Copying happens only when the first property row has a PROPERTYID.
        /// </summary>
        public void Copy(long destParentID)
        {
            var dtProperty = this.dataset.Tables[tablename_property];
            var dtNamelist = this.dataset.Tables[tablename_namelist];
            var dtAttribute = this.dataset.Tables[tablename_attribute];

            // A DBNull PROPERTYID becomes an empty string here, so it takes the delete-only
            // branch, just like an empty property table.
            if (dtProperty.Rows.Count < 1 || string.IsNullOrEmpty(dtProperty.Rows[0][columnName_property_PROPERTYID].ToString()))
            {
                using (var dao = new NameList(ConnectionString, DbType))
                {
                    dao.DeleteNAMELIST(GetColumnName_namelist_PARENTID() + " = " + destParentID.ToString());
                    dao.DeleteNAMELISTATTRIBUTE(GetColumnName_namelist_PARENTID() + " = " + destParentID.ToString());
                    dao.DeleteNAMELISTPROPERTY(GetColumnName_namelist_PARENTID() + " = " + destParentID.ToString());
                }
            }
            else
            {
                using (var dao = new NameList(ConnectionString, DbType))
                {
                    dao.DeleteNAMELIST(GetColumnName_namelist_PARENTID() + " = " + destParentID.ToString());
                    dao.DeleteNAMELISTATTRIBUTE(GetColumnName_namelist_PARENTID() + " = " + destParentID.ToString());
                    dao.DeleteNAMELISTPROPERTY(GetColumnName_namelist_PARENTID() + " = " + destParentID.ToString());

                    // Clone copies only the schema, so the loops below fill new, unattached rows.
                    var copyDtProperty = this.dataset.Tables[tablename_property].Clone();
                    var copyDtNamelist = this.dataset.Tables[tablename_namelist].Clone();
                    var copyDtAttribute = this.dataset.Tables[tablename_attribute].Clone();

                    foreach (DataRow dr in dtProperty.Rows)
                    {
                        var row = copyDtProperty.NewRow();
                        // Values are copied column by column by name, and then PARENTID is pointed
                        // at the destination.
                        foreach (DataColumn column in dtProperty.Columns)
                        {
                            row[column.ColumnName] = dr[column.ColumnName];
                        }
                        row["PARENTID"] = destParentID;
                        copyDtProperty.Rows.Add(row);
                    }

                    foreach (DataRow dr in dtNamelist.Rows)
                    {
                        var row = copyDtNamelist.NewRow();
                        foreach (DataColumn column in dtNamelist.Columns)
                        {
                            row[column.ColumnName] = dr[column.ColumnName];
                        }
                        row["PARENTID"] = destParentID;
                        copyDtNamelist.Rows.Add(row);
                    }

                    foreach (DataRow dr in dtAttribute.Rows)
                    {
                        var row = copyDtAttribute.NewRow();
                        foreach (DataColumn column in dtAttribute.Columns)
                        {
                            row[column.ColumnName] = dr[column.ColumnName];
                        }
                        row["PARENTID"] = destParentID;
                        copyDtAttribute.Rows.Add(row);
                    }

                    // IDs are read after the deletes, so they continue from the maximum left in
                    // the database. For example, a maximum of 40 turns copied property IDs 3 and 4
                    // into 41 and 42, and attributes that pointed to 3 now point to 41.
                    long newPropertyId = dao.GetMaxIDProperty() + 1;

                    foreach (DataRow dr in copyDtProperty.Rows)
                    {
                        long olbPropertyId = long.Parse(dr[columnName_property_PROPERTYID].ToString());

                        dr[columnName_property_PROPERTYID] = newPropertyId;

                        foreach (DataRow dr2 in copyDtAttribute.Rows)
                        {
                            long changePropertyId = long.Parse(dr2[columnName_attribute_NAMELISTPROPERTYID].ToString());
                            if (changePropertyId == olbPropertyId)
                            {
                                dr2[columnName_attribute_NAMELISTPROPERTYID] = newPropertyId;
                            }
                        }

                        newPropertyId++;
                    }

                    // Name-list IDs are renumbered the same way, and each attribute's NAMELISTID
                    // follows its row's new ID.
                    long newNamelistId = dao.GetMaxIDNameList() + 1;

                    foreach (DataRow dr in copyDtNamelist.Rows)
                    {
                        long olbNamelistId = long.Parse(dr["NAMELISTID"].ToString());

                        dr["NAMELISTID"] = newNamelistId;

                        foreach (DataRow dr2 in copyDtAttribute.Rows)
                        {
                            long changeNamelistId = long.Parse(dr2["NAMELISTID"].ToString());
                            if (changeNamelistId == olbNamelistId)
                            {
                                dr2["NAMELISTID"] = newNamelistId;
                            }
                        }

                        newNamelistId++;
                    }

                    // Attribute rows simply get consecutive new IDs; no other table refers to
                    // them.
                    long newAttributeId = dao.GetMaxIDAttribute() + 1;

                    foreach (DataRow dr in copyDtAttribute.Rows)
                    {
                        dr[columnName_attribute_ATTRIBUTEID] = newAttributeId;
                        newAttributeId++;
                    }

                    // Inserts properties and name-list rows before the attributes that refer to
                    // them by ID.
                    dao.InsertNAMELISTPROPERTY(copyDtProperty);
                    dao.InsertNAMELIST(copyDtNamelist);
                    dao.InsertNAMELISTATTRIBUTE(copyDtAttribute);
                }
            }

        }

        /// <summary>
        /// SuppressFinalize follows the usual dispose pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                // DisplayNamelistDt was created by Copy and is not part of the DataSet, so it is
                // disposed separately.
                this.dataset.Dispose();
                this.DisplayNamelistDt.Dispose();
            }

            disposed = true;
        }


        /// <summary>
        /// These getters return the private constants, so other code can use the same table and
        /// column names without repeating the literals.
        /// </summary>
        public static string GetDatasetName()
        {
            return DatasetName;
        }

        public static string GetColumnName_namelist_NAMELISTID()
        {
            return columnName_namelist_NAMELISTID;
        }

        public static string GetColumnName_namelist_PARENTID()
        {
            return columnName_namelist_PARENTID;
        }

        public static string GetTableName_Property()
        {
            return tablename_property;
        }

        public static string GetColumnName_property_PROPERTYID()
        {
            return columnName_property_PROPERTYID;
        }

        public static string GetColumnName_property_PARENTID()
        {
            return columnName_property_PARENTID;
        }

        public static string GetColumnName_property_propertyType()
        {
            return columnName_property_propertyType;
        }

        public static string GetColumnName_property_PROPERTYNAME()
        {
            return columnName_property_PROPERTYNAME;
        }

        public static string GetColumnName_property_ISKEY()
        {
            return columnName_property_ISKEY;
        }

        public static string GetColumnName_property_minimumDigit()
        {
            return columnName_property_minimumDigit;
        }

        public static string GetColumnName_property_maximumDigit()
        {
            return columnName_property_maximumDigit;
        }

        public static string GetColumnName_property_checkDigit()
        {
            return columnName_property_checkDigit;
        }

        public static string GetColumnName_property_checkFormat()
        {
            return columnName_property_checkFormat;
        }

        public static string GetColumnName_property_format()
        {
            return columnName_property_format;
        }

        public static string GetColumnName_attribute_ATTRIBUTEID()
        {
            return columnName_attribute_ATTRIBUTEID;
        }

        public static string GetColumnName_attribute_PARENTID()
        {
            return columnName_attribute_PARENTID;
        }

        public static string GetColumnName_attribute_NAMELISTID()
        {
            return columnName_attribute_NAMELISTID;
        }

        public static string GetColumnName_attribute_NAMELISTPROPERTYID()
        {
            return columnName_attribute_NAMELISTPROPERTYID;
        }

        public static string GetColumnName_attribute_VALUE()
        {
            return columnName_attribute_VALUE;
        }

        /// <summary>
        /// These return the attendance column name, its label text and the three status strings,
        /// none of which this class uses itself.
        /// </summary>
        public static string GetColumnName_namelist_ATTENDANCE()
        {
            return columnName_namelist_ATTENDANCE;
        }

        public static string GetColumnText_namelist_ATTENDANCE()
        {
            return columnText_namelist_ATTENDANCE;
        }

        public static string GetAttendance_Attend()
        {
            return attendance_Attend;
        }

        public static string GetAttendance_Absence()
        {
            return attendance_Absence;
        }

        public static string GetAttendance_AbsenceDuplication()
        {
            return attendance_AbsenceDuplication;
        }

        /// <summary>
        /// These return the display table's name and the NAMELISTID and PARENTID columns it copies
        /// from the name-list table.
        /// </summary>
        public static string GetTableName_displayDt()
        {
            return tablename_displayDt;
        }

        public static string GetColumnName_displayDt_Id()
        {
            return columnName_displayDt_Id;
        }

        public static string GetColumnName_displayDt_Parent()
        {
            return columnName_displayDt_Parent;
        }

        /// <summary>
        /// ネームリストの項目型からSystem.Typeを取得
        /// </summary>
        /// <param name="propertyType"></param>
        /// <returns></returns>
        public static System.Type GetType(NamelistPropertyType propertyType)
        {
            // numeric maps to Int64 and text to String. Any other value, such as 2 cast from a
            // stored long, throws ArgumentOutOfRangeException.
            switch (propertyType)
            {
                case NamelistPropertyType.numeric:
                    return System.Type.GetType("System.Int64");
                case NamelistPropertyType.text:
                    return System.Type.GetType("System.String");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// These values are stored as long in the propertyType column. createBasePropertiesDt
        /// always writes 1 (text).
        /// </summary>
        public enum NamelistPropertyType
        {
            numeric = 0,
            text = 1
        }


    }
}
