/*
 * Loads one scanned-data database into memory and writes edits back to it. The public constructor
 * fills the DataSet through a ScannedDataDAO, along with the highest IDs per table, the string
 * conversion rules and the unit value collection. It then builds lookups keyed by
 * (sheetOrderNumber, group displayName) over the ScannedDataCell rows, plus a copy of each cell's
 * value at load time. UpdateDataBase writes the in-memory tables, unit values and conversion rules
 * back, and the display-name queries filter groups by key flag, mark category, page images and
 * IsUsed flags. Each database step opens its own DAO from the stored connection string and DB type
 * and disposes it afterwards.
 */
using CommonXDAO;
using static Core.BaseDAO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Definition
{
    public partial class ScannedDataEntity : IGettableNumberSetting
    {
        /// <summary>
        /// The code reads tables from this DataSet by name: ScannedDataCell, Groups, ImageFile,
        /// OptionValue, MarkCategory, ScannedDataPage and IsUsed. Only the public constructor fills
        /// it; the protected constructor leaves it null.
        /// </summary>
        protected DataSet scannedDataSet = null;

        /// <summary>
        /// 文字列変換ルールを格納するDataTable
        /// </summary>
        protected DataTable StringConvertSettingTable = null; 

        /// <summary>
        /// DataTableから(sheetOrderNumber, displayColumnName)を用いて特定の行を探索するためのディクショナリ。
        /// 高速化のHack
        /// </summary>
        private Dictionary<Tuple<int, String>, DataRow> scannedDataCellDict;

        /// <summary>
        /// DataTableから(sheetOrderNumber, displayColumnName)を用いて特定の行を探索するためのディクショナリ。
        /// 高速化のHack
        /// </summary>
        private Dictionary<Tuple<int, String>, String> originalCellValueDict;

        /// <summary>
        /// Kept so that every later call that opens a DAO reaches the same database the constructor
        /// read.
        /// </summary>
        protected string connectionString = null;

        /// <summary>
        /// 手書きワーク書き込みで使う用の単位数字オブジェクトのコレクション
        /// </summary>
        protected UnitValueCollection unitValueColle = null;

        /// <summary>
        /// UnitValueTableのIDの最大値
        /// </summary>
        protected int unitValueIDMax = 0;

        /// <summary>
        /// Cache filled on the first call to GetUsedUnitMaxValueTable. The sheet type passed on
        /// that first call decides which query fills it, and later calls return the cached table
        /// whatever type they pass.
        /// </summary>
        protected DataTable unitValueMax = null;
        /// <summary>
        /// Maps a table name such as "Groups" to the highest ID that GetMaxIdNumbers read for that
        /// table.
        /// </summary>
        protected Dictionary<String, int> maxIdNumbers = null;
        public List<string> FrameLessSheetRead = null;

        /// <summary>
        /// GetMaxIdNumbers adds a MapFrameLessPart entry only if this is true at the moment it
        /// runs.
        /// </summary>
        public bool isFrameLess = false;
        public bool isExistNotEnoughSheet = false;

        private Dictionary<Tuple<Definition.Enums.Attribute, Int64, string>, DataRow> dictOptionValue =
            new Dictionary<Tuple<Enums.Attribute, Int64, string>, DataRow>();

        private DataTable joined_Group_ScannedDataCell_ImageFile_Dt = null;
        

        /// <summary>
        /// ScannedDataEntityインスタンスを作成します。
        /// </summary>
        /// <param name="connectionString">ScannedDataテーブルを読むのに使われるコネクション文字列</param>
        public static ScannedDataEntity CreateScannedDataEntity(string connectionString, DBType targetDBType)
        {
            return new ScannedDataEntity(connectionString, targetDBType);
        }

        /// <summary>
        /// Kept for older callers; it passes SQLite as the DB type.
        /// </summary>
        [Obsolete("引数でDBTypeを指定してください")]
        public static ScannedDataEntity CreateScannedDataEntity(string connectionString)
        {
            return CreateScannedDataEntity(connectionString, DBType.SQLite);
        }

        public string GetConnectionString()
        {
            return connectionString;
        }

        /// <summary>
        /// Passed to every ScannedDataDAO this class creates, together with connectionString.
        /// </summary>
        public Core.BaseDAO.DBType targetDBType { get; protected set; }
        public MarkErrorSettingEntity markErrorSettingEntity { get; set; }

        /// <summary>
        /// Reads the unit value table directly from the database on each call, not from
        /// unitValueColle.
        /// </summary>
        public DataTable GetAllUnitValueTable()
        {
            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType))
            {
                return dao.GetUnitValueAll();
            }
        }

        /// <summary>
        /// Only the first call queries the database; later calls return unitValueMax until it is
        /// set to null again.
        /// </summary>
        protected DataTable GetUsedUnitMaxValueTable(Enums.readSheettype readSheetType)
        {
            if (unitValueMax == null)
            {
                // The elapsed time is written to the console as minutes, seconds and milliseconds
                // (mm:ss.fff).
                System.Diagnostics.Stopwatch tmpstop = new System.Diagnostics.Stopwatch();
                tmpstop.Start();
                if (readSheetType == Enums.readSheettype.normal)
                {
                    unitValueMax = GetUsedUnitMaxValueFromDB();
                }
                else {
                    unitValueMax = GetUsedUnitMaxValueFromDB_answerSheet();
                }
                 
                Console.WriteLine("GetUsedUnitMaxValueTable " + tmpstop.Elapsed.ToString(@"mm\:ss\.fff"));
                return unitValueMax;
            }
            else
            {
                return unitValueMax;
            }
        }

        protected virtual DataTable GetUsedUnitMaxValueFromDB()
        {
            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType))
            {
                return dao.GetUsedUnitMaxValue();
            }
        }

        protected virtual DataTable GetUsedUnitMaxValueFromDB_answerSheet()
        {
            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType))
            {
                return dao.GetUsedUnitMaxValue_answerSheet();
            }
        }

        /// <summary>
        /// Calls the protected constructor first to reset the unit value fields, then loads every
        /// table through one DAO.
        /// </summary>
        public ScannedDataEntity(string scannedDataConnectionString, DBType targetDBType = DBType.SQLite)
            : this()
        {
            connectionString = scannedDataConnectionString;

            this.targetDBType = targetDBType;

            using (ScannedDataDAO dao =
                new ScannedDataDAO(scannedDataConnectionString, targetDBType))
            {
                scannedDataSet = dao.GetScannedDataSet();
                // Reads the highest IDs after the DataSet is loaded, and the DataSet is passed in
                // for overrides. The base version queries the DAO for each table.
                maxIdNumbers = GetMaxIdNumbers(scannedDataSet, dao);

                // 手書き解答訂正用の文字列変換ルールを取得
                StringConvertSettingTable = dao.GetStringConvertSetting();

                // ★ 手書きワーク用の単位表を取得
                unitValueColle = new UnitValueCollection();
                unitValueColle.LoadFromDB(dao);
            }

            // Runs after the DAO is disposed, so the dictionaries are built only from the DataSet
            // already in memory.
            CreateScannedDataCellDictionaryAndOriginalCellValueDictionary(scannedDataSet);
        }

        /// <summary>
        /// Sets no connection string and no DataSet, so a derived class using this constructor must
        /// fill scannedDataSet itself before calling the methods that read it.
        /// </summary>
        protected ScannedDataEntity()
        {
            // ★ 手書きワーク書き込みのデータ用
            unitValueIDMax = 0;

            unitValueMax = null;

            markErrorSettingEntity = null;
        }

        /// <summary>
        /// The order matters: the original-value dictionary is built from scannedDataCellDict, so
        /// that dictionary must exist first.
        /// </summary>
        protected void CreateScannedDataCellDictionaryAndOriginalCellValueDictionary(DataSet scannedDataSet)
        {
            CreateScannedDataCellDictionary(scannedDataSet);
            CreateOriginalCellValueDictionary(scannedDataCellDict);
        }

        /// <summary>
        /// sheetOrderNumberとDisplayColumnNameをキーに持つDataRowのディクショナリを生成します。
        /// </summary>
        /// <param name="scannedDataSet">データコンストラクタから取得した転記済みデータ</param>
        private void CreateScannedDataCellDictionary(DataSet scannedDataSet)
        {
            // Both joins are inner joins, so a cell whose groupID has no Groups row, or whose
            // imageFileOrderNumber has no ImageFile row, gets no dictionary entry.
            var query =
                from cell in scannedDataSet.Tables["ScannedDataCell"].AsEnumerable()
                join gp in scannedDataSet.Tables["Groups"].AsEnumerable()
                    on cell.Field<long>("groupID") equals gp.Field<long>("groupID")
                join imgFile in scannedDataSet.Tables["ImageFile"].AsEnumerable()
                    on cell.Field<long>("imageFileOrderNumber") equals imgFile.Field<long>("imageFileOrderNumber")
                select new
                {
                    // The sheet number is stored as long in the table and cast to int for the key.
                    sheetOrderNumber = (int)(imgFile.Field<long>("sheetOrderNumber")),
                    displayColumnName = gp.Field<string>("displayName"),
                    cell = cell
                };

            scannedDataCellDict = new Dictionary<Tuple<int, string>, DataRow>();
            foreach (var d in query)
            {
                var key = new Tuple<int, string>(d.sheetOrderNumber, d.displayColumnName);
                // Dictionary.Add throws ArgumentException if two cells share the same sheet number
                // and group display name. For example, two groups both named "Q1" with cells on
                // sheet 3 would collide.
                scannedDataCellDict.Add(key, d.cell);
            }
        }

        private void CreateOriginalCellValueDictionary(Dictionary<Tuple<int, String>, DataRow> scannedDataCellDict)
        {
            originalCellValueDict = new Dictionary<Tuple<int, String>, String>();
            foreach (var pair in scannedDataCellDict)
            {
                // The string is captured now. A later SetField on the cell row changes the row but
                // leaves this entry with the value read at load time.
                var val = pair.Value.Field<String>("cellValue");
                originalCellValueDict.Add(pair.Key, val);
            }
        }

        /// <summary>
        /// scannedDataSetにある全主キーの最大値を取得します。
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="dao"></param>
        /// <returns></returns>
        protected virtual Dictionary<string, int> GetMaxIdNumbers(DataSet ds, ScannedDataDAO dao)
        {
            // Each entry is keyed by table name and holds the result of dao.GetMaxIdNumber for
            // that table's ID column.
            Dictionary<string, int> ret = new Dictionary<string, int>();

            ret.Add("BarcodeValue", dao.GetMaxIdNumber("barcodeValueID", "BarcodeValue"));
            ret.Add("ColumnError", dao.GetMaxIdNumber("columnErrorID", "ColumnError"));
            ret.Add("CorrectGroup", dao.GetMaxIdNumber("correctGroupID", "CorrectGroup"));
            ret.Add("Groups", dao.GetMaxIdNumber("groupID", "Groups"));
            ret.Add("ImageFile", dao.GetMaxIdNumber("imageFileOrderNumber", "ImageFile"));
            ret.Add("IsUsed", dao.GetMaxIdNumber("isUsedID", "IsUsed"));
            ret.Add("OptionValue", dao.GetMaxIdNumber("optionValueID", "OptionValue"));
            ret.Add("ScannedDataPage", dao.GetMaxIdNumber("scannedDataPageID", "ScannedDataPage"));
            ret.Add("ImageAdjustPoint", dao.GetMaxIdNumber("imageAdjustPointID", "ImageAdjustPoint"));
            if (isFrameLess)
            {
                // The frame-less table uses a column called "ID" rather than a name-based ID
                // column.
                ret.Add("MapFrameLessPart", dao.GetMaxIdNumber("ID", "MapFrameLessPart"));
            }

            return ret;
        }

        /// <summary>
        /// 読み取ったデータの変更内容をＤＢに反映させます。
        /// </summary>
        public void UpdateDataBase()
        {
            // The DAO is disposed as soon as the write finishes, even if it throws.
            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType))
            {
                UpdateDataBase(dao);
            }
        }

        /// <summary>
        /// 追加した加算得点タグのIDを格納し、残りをnullに指定して、DataTableにRowを追加
        /// </summary>
        /// <param name="InsertScoringTagIDList"></param>
        public void InsertDataTable(List<Int64> InsertScoringTagIDList)
        {
            // An empty list adds no rows; a null list throws NullReferenceException at Count.
            if (InsertScoringTagIDList.Count != 0)
            {
                // Values are placed by column position. Each ID goes into the first column, then
                // 0, 0, "ScoringTag" and an empty string, so this depends on the column order of
                // the OptionValue table.
                foreach (var i in InsertScoringTagIDList)
                {
                    //要素をDataTableに書き込み
                    scannedDataSet.Tables["OptionValue"].Rows.Add(i, 0, 0, "ScoringTag", "");
                }
            }
        }

        /// <summary>
        /// The state change runs before any write so the saved rows carry corrected_saved. The
        /// tables are written next, then unit values, then conversion rules.
        /// </summary>
        public virtual void UpdateDataBase(ScannedDataDAO dao)
        {
            // 訂正後JはDBに保存されないため、
            // 再読み込みした結果がTであってもJに訂正しておく
            ChangeCorrectStateForUpdateDataBase();

            // 各テーブルを指定したデータベースに対して書き込む
            foreach (DataTable table in scannedDataSet.Tables)
            {
                // Each table is written in the order it appears in the DataSet's Tables
                // collection.
                dao.SetConfirmedData(table);
            }
            UpdateDataBaseForUnitValue(dao);

            // 文字列変換ルールが追加されていれば、UPDATE／INSERT
            dao.CommitStringConvertSetting(StringConvertSettingTable);

        }

        protected void UpdateDataBaseForUnitValue(ScannedDataDAO dao)
        {
            unitValueColle.SaveToDB(dao);
        }

        /// <summary>
        /// ScannedDataCellテーブルから、訂正状態の値を
        /// 訂正済みのものであるとみなして読み込んでいたときの
        /// 問題を是正します。
        /// </summary>
        /// <remarks>
        /// リファクタリング
        /// </remarks>
        protected void ChangeCorrectStateForUpdateDataBase()
        {
            var dt = this.scannedDataSet.Tables["ScannedDataCell"];
            foreach (DataRow row in dt.Rows)
            {
                // cellState is stored as Int64, and both sides are cast to int before comparing.
                if ((int)row.Field<Int64>("cellState") == (int)(Enums.CorrectStateType.corrected))
                {
                    // A row in the corrected state becomes corrected_saved and any other state is
                    // left alone. The change is made in the in-memory DataSet, so it is still
                    // there after the save.
                    row.SetField<Int64>("cellState", (int)(Enums.CorrectStateType.corrected_saved));
                }
            }
        }

        /// <summary>
        /// この表の、群表示名のリストを取得します。
        /// </summary>
        /// <returns></returns>
        public string[] GetColumnDisplayNames(bool? isKey = null)
        {
            var ds = this.scannedDataSet;

            // A null isKey keeps every group. The group join with MarkCategory keeps only groups
            // that have at least one category. A group is dropped if its page has no ImageFile
            // row, or if IsUsed has a row with flag 1 for the same orderNumber, page and group.
            // Names are sorted by orderNumber, page ID and group ID, and repeats are removed by
            // Distinct.
            var names = (from gp in ds.Tables["Groups"].AsEnumerable()
                         where isKey == null ? true : Convert.ToBoolean(gp.Field<object>("isKey")) == isKey
                         join category in ds.Tables["MarkCategory"].AsEnumerable()
                            on gp.Field<long>("groupID") equals category.Field<long>("groupID") into categories
                         where categories.Count() > 0
                         join scannedDataPage in ds.Tables["ScannedDataPage"].AsEnumerable()
                            on gp.Field<long>("scannedDataPageID") equals scannedDataPage.Field<long>("scannedDataPageID")
                         where ds.Tables["ImageFile"].AsEnumerable().Any(
                                        c => c.Field<long>("scannedDataPageID") == scannedDataPage.Field<long>("scannedDataPageID")
                                    )
                         where !ds.Tables["IsUsed"].AsEnumerable().Any(
                            c => c.Field<long>("orderNumber") == gp.Field<long>("orderNumber") &&
                            c.Field<long>("scannedDataPageID") == scannedDataPage.Field<long>("scannedDataPageID") &&
                            c.Field<long>("groupID") == gp.Field<long>("groupID") &&
                            c.Field<long>("isUsedFlag") == 1)
                         orderby gp.Field<long>("orderNumber"), scannedDataPage.Field<long>("scannedDataPageID"), gp.Field<long>("groupID")
                         select gp.Field<string>("displayName")).Distinct();
            // Returns an empty array when no group passes the filters.
            return names.ToArray();
        }

        /// <summary>
        /// この表の、群表示名のリストを取得します。
        /// 自由記述行は除外される。
        /// １つの群に対して個々のセルで情報が登録されている
        /// マーク読取時自由記述で枠押し以外で解答された行は
        /// 自由記述行として再訂正するのが困難であるので
        /// 自由記述行として読み込まない措置を取る
        /// </summary>
        /// <returns></returns>
        public string[] GetColumnDisplayNamesWithoutFreeComment(bool? isKey = null)
        {
            var ds = this.scannedDataSet;

            // Same filters as GetColumnDisplayNames, plus one more that drops groups whose
            // correctType is noCorrect.
            var names = (from gp in ds.Tables["Groups"].AsEnumerable()
                         where isKey == null ? true : Convert.ToBoolean(gp.Field<object>("isKey")) == isKey
                         join category in ds.Tables["MarkCategory"].AsEnumerable()
                            on gp.Field<long>("groupID") equals category.Field<long>("groupID") into categories
                         where categories.Count() > 0
                         join scannedDataPage in ds.Tables["ScannedDataPage"].AsEnumerable()
                            on gp.Field<long>("scannedDataPageID") equals scannedDataPage.Field<long>("scannedDataPageID")
                         where gp.Field<long>("correctType") != (long)(Enums.CorrectType.noCorrect)
                         where ds.Tables["ImageFile"].AsEnumerable().Any(
                                        c => c.Field<long>("scannedDataPageID") == scannedDataPage.Field<long>("scannedDataPageID")
                                    )
                         where !ds.Tables["IsUsed"].AsEnumerable().Any(
                            c => c.Field<long>("orderNumber") == gp.Field<long>("orderNumber") &&
                            c.Field<long>("scannedDataPageID") == scannedDataPage.Field<long>("scannedDataPageID") &&
                            c.Field<long>("groupID") == gp.Field<long>("groupID") &&
                            c.Field<long>("isUsedFlag") == 1)
                         orderby gp.Field<long>("orderNumber"), scannedDataPage.Field<long>("scannedDataPageID"), gp.Field<long>("groupID")
                         select gp.Field<string>("displayName")).Distinct();
            // For the same isKey, the result is a subset of GetColumnDisplayNames, because it adds
            // only one more condition.
            return names.ToArray();
        }
    }
}
