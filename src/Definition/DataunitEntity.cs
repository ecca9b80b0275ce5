/*
 * Loads every data unit and its option rows once through DataUnitDAO into an in-memory DataSet,
 * then answers hierarchy, type, name and option lookups from those two tables. Either constructor
 * fills the dataset, so every instance member that reads KeyDt or OptionDt depends on construction
 * having finished. When a top data-unit ID is given, the key table is cut down to that unit's
 * subtree; the option table keeps every row. Static members open their own DAO or take an existing
 * entity, so they can be used without building one. The static getters expose the table and column
 * names so other code can address the same dataset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using CommonXDAO;
using Core;

namespace Definition {
    /// <summary>
    /// データユニットのデータセット
    /// </summary>
    public class DataunitEntity: IDisposable {

        //データユニットのデータセット名
        private const string datasetName = "データユニット情報";

        //データユニットのキーテーブル用
        private const string keyTableName = "DATAUNIT";
        private const string columnName_keyTable_ID = "DATAUNITID";
        private const string columnName_keyTable_ParentID = "PARENTID";
        private const string columnName_keyTable_DataunitName = "DATAUNITNAME";
        private const string columnName_keyTable_DataunitType = "DATAUNITTYPE";

        public static readonly int dataunitName_MaxLength = 40;
        public static readonly int dataunitName_MaxLength_Attendance = 60;


        //データユニットオプションのテーブル用
        private const string optionTableName = "DATAUNITOPTION";
        private const string columnName_optionTable_ID = "DATAUNITOPTIONID";
        private const string columnName_optionTable_ParentID = "DATAUNITID";
        private const string columnName_optionTable_optionName = "DATAUNITOPTIONNAME";
        private const string columnName_optionTable_optionValue = "DATAUNITOPTIONTYPE";

        /// <summary>
        /// Holds two tables, the key table at index 0 and the option table at index 1; getSheetNum
        /// relies on that index order.
        /// </summary>
        private DataSet dataset;							//データユニット情報のデータセットを格納
        /// <summary>
        /// Used only by GetDataunitTypeName to turn a DataunitType into its display name.
        /// </summary>
        private DataunitTypeNames dataunitTypes = DataunitTypeNames.getInstance();

		//コンストラクタ (connectionString：接続文字列、dbType：DBタイプ)
		public DataunitEntity( string connectionString, BaseDAO.DBType dbType ) {
			this.ConnectionString = connectionString;
			this.DbType = dbType;

            CreateDataset();
		}
        // コンストラクタ (connectionString：接続文字列、dbType：DBタイプ、topDataunitID：最上位データユニットのデータユニットID)
        public DataunitEntity(string connectionString, BaseDAO.DBType dbType, long topDataunitID)
        {
            this.ConnectionString = connectionString;
            this.DbType = dbType;

            // A topDataunitID of zero or less loads the whole table, the same as the two-argument
            // constructor.
            CreateDataset(topDataunitID);
        }

        //接続文字列管理
        public string ConnectionString {
			get;
			private set;
		}
		//DBタイプ管理
		public BaseDAO.DBType DbType {
			get;
			private set;
		}

        //キーテーブルを参照
        public DataTable KeyDt {
			get {
				return dataset.Tables[keyTableName];
			}
		}
		//オプションテーブルを参照
		public DataTable OptionDt {
			get {
				return dataset.Tables[optionTableName];
			}
		}

		//データセットを生成
		private void CreateDataset( long topDataunitID = 0 ) {
			// The DAO is disposed as soon as both tables are copied in, so later lookups run
			// against memory, not the database.
			using( DataUnitDAO dataUnitDao = CreateDao() ) {
				dataset = new DataSet( datasetName );
				dataset.Tables.Add( dataUnitDao.GetDataUnit() );
				// The tables are renamed right after Add, so KeyDt and OptionDt can find them by
				// name whatever the DAO named them.
				dataset.Tables[0].TableName = keyTableName;
				dataset.Tables.Add( dataUnitDao.GetDataunitOption() );
				dataset.Tables[1].TableName = optionTableName;
			}

            if (topDataunitID > 0)
            {
                // 最上位データユニット配下のデータユニットのみのデータセットにする
                List<long> ChildIdList = GetAllChildIdList(topDataunitID);   // 最上位データユニットに紐づく子DataunitIDリスト
                // The top unit itself stays. For top 5 with children 7 and 8, the kept IDs are 5,
                // 7 and 8, plus any descendants of 7 and 8.
                ChildIdList.Insert(0, topDataunitID);   // 最上位自分自身Idを追加

                // Walking backwards keeps RemoveAt from shifting rows that have not yet been
                // checked.
                for (int i = KeyDt.Rows.Count - 1; i >= 0; i--)
                {
                    long ID = long.Parse(KeyDt.Rows[i][columnName_keyTable_ID].ToString());
                    // Only the key table is pruned, so OptionDt can still hold options for units
                    // outside the subtree.
                    if (!ChildIdList.Contains(ID)) KeyDt.Rows.RemoveAt(i);
                }
            }
        }

		//DataUnit_Yearの一覧を取得
		public DataTable GetDataUnit_Year( long dataUnitID ) {
			using( DataUnitDAO dataUnitDao = CreateDao() ) {
				return dataUnitDao.GetDataUnit_Year( dataUnitID.ToString() );
			}
		}

		//DataUnit_Subjectの一覧を取得
		public DataTable GetDataUnit_Subject( long dataUnitID ) {
			using( DataUnitDAO dataUnitDao = CreateDao() ) {
				return dataUnitDao.GetDataUnit_Subject( dataUnitID.ToString() );
			}
		}

		//DataUnit_Workの一覧を取得
		public DataTable GetDataUnit_Work( long dataUnitID ) {
			using( DataUnitDAO dataUnitDao = CreateDao() ) {
				return dataUnitDao.GetDataUnit_Work( dataUnitID.ToString() );
			}
		}

		//データユニットの下位に渡って全ての子データユニットID一覧を取得
		private List<long> GetAllChildIdList(long topDataunitID) {
			// Direct children come from the key table in DATAUNITID order. Each pass appends a
			// child's descendants to the same list, and the loop bound is re-read every pass, so
			// appended IDs are visited as well.
			List<long> list = GetChildDataunitIdList(topDataunitID);

			for (int i = 0; i < list.Count; i++) {
				list.AddRange(GetAllChildIdList(list[i]));
			}

			return list;
		}

		//DataUnitDaoを生成　　
		public DataUnitDAO CreateDao() {
			// Each call returns a new DAO that the caller owns and must dispose, as the using
			// blocks here do.
			return new DataUnitDAO(ConnectionString, DbType);
		}

		//データユニットID毎を抽出したデータセットを取得
		/// データセット[DataUnitDs]を返す
		public DataSet GetDataunitDs(long dataunitId){

			// Clone copies only the schema of both tables, so the result starts empty and holds no
			// references to this entity's rows.
			DataSet ds = dataset.Clone();
			using (DataView keyView = new DataView(KeyDt, "[DATAUNITID] = " + dataunitId.ToString(), "", DataViewRowState.CurrentRows)){
				// Only the first matching key row is imported. For an unknown ID the returned
				// dataset has empty tables instead of throwing.
				if (keyView.Count > 0) ds.Tables[keyTableName].ImportRow(keyView[0].Row);
				using (DataView optionView = new DataView(OptionDt, "[DATAUNITID] = " + dataunitId.ToString(), "", DataViewRowState.CurrentRows)) {
					foreach (DataRowView row in optionView) ds.Tables[optionTableName].ImportRow(row.Row);
				}
			}

			return ds;
		}

		//データユニット親ID、種別毎を抽出したデータセットを取得
		public DataSet GetDataunitDs_TargetDataUnitType(long parentId, long dataunitType) {

			// Filters on both parent and type and imports at most the first match. Unlike
			// GetDataunitDs, it copies no option rows.
			DataSet ds = dataset.Clone();

			using (DataView keyView = new DataView(KeyDt,
				"[PARENTID] = " + parentId.ToString() + 
				" AND [DATAUNITTYPE] = " + dataunitType.ToString(), "", DataViewRowState.CurrentRows)) {
				if (keyView.Count > 0) {
					ds.Tables[keyTableName].ImportRow(keyView[0].Row);
				}
			}

			return ds;
		}

		//データユニットIDとオプション名により、オプションの値を返す
		public string GetOptionValue(long dataunitId, string optionName) {
			string optionValue = "";

			using (DataView optionView = new DataView(OptionDt,
				"[DATAUNITID] = " + dataunitId.ToString() +
				" AND [DATAUNITOPTIONNAME] = '" + optionName + "'", "", DataViewRowState.CurrentRows)) {
				// Requires exactly one match. No match, or two rows with the same option name,
				// both give an empty string.
				if (optionView.Count == 1) {
					optionValue = optionView[0][columnName_optionTable_optionValue].ToString();
				}
			}

			return optionValue;
		}
		
		//	linqで処理できるようにする
		public string GetOptionValue2(long dataunitId, string optionName) {
			// Unlike GetOptionValue, this takes the first match when there are duplicates. The
			// cast to long requires DATAUNITID to be typed Int64. No match gives "" through the
			// null-coalescing operator.
			return OptionDt.AsEnumerable()
					.Where(r => (long)r["DATAUNITID"] == dataunitId && r[columnName_optionTable_optionName].ToString() == optionName)
					.Select(r => { return r[columnName_optionTable_optionValue].ToString(); })
					.FirstOrDefault() ?? "";
		}

		/// <summary>
		/// データユニット名称取得
		/// </summary>
		/// <param name="dataunitId">　データユニットＩＤ</param>
		/// <returns>　指定したデータユニットＩＤに紐付くデータユニット名称</returns>
		public string GetDataunitName(long dataunitId){
			// IDs are compared as strings, so the column's type does not matter here. An absent ID
			// ends in ArgumentOutOfRangeException, not an empty result.
			foreach (DataRow row in KeyDt.Rows){
				if (row["DATAUNITID"].ToString() == dataunitId.ToString()){
					return row[columnName_keyTable_DataunitName].ToString();
				}
			}
			throw new ArgumentOutOfRangeException();
		}

		/// <summary>
		/// 親IDより配下のデータユニットＩＤのリストを取得
		/// </summary>
		/// <returns>　List<long></returns>
		public List<long> GetChildDataunitIdList(long parentId) {

			List<long> list = new List<long>();

			// The view is sorted on DATAUNITID, so children come back in ascending ID order. The
			// cast below requires that column to hold Int64 values.
			using (DataView keyView = new DataView(KeyDt,
				"[PARENTID] = " + parentId.ToString(), "[DATAUNITID]", DataViewRowState.CurrentRows)) {

				for (int i = 0; i < keyView.Count; i++) {
					list.Add((long)(keyView[i]["DATAUNITID"]));	//　 2017/06/24 	 char ⇒　long
				}
			}

			return list;
		}

		/// <summary>
		/// 親IDより配下のデータユニットＩＤのリストを取得
		/// 自己採点シートが設定されているＩＤを除外
		/// </summary>
		/// <returns>　List<long></returns>
		/// 
		/// 2017/06/24 課題No.05-0747 被評価者情報登録時に自己採点ありの科目が表示されない。
		public List<long> GetChildDataunitIdList_removeJikosaiten(long parentId, DataunitEntity dataUnitEntity) {

			List<long> list = new List<long>();

			using (DataView keyView = new DataView(KeyDt,
				"[PARENTID] = " + parentId.ToString(), "[DATAUNITID]", DataViewRowState.CurrentRows)) {

				for (int i = 0; i < keyView.Count; i++) {
                    // Options are read from the entity passed in, not from this instance, so the
                    // caller decides which option table the exclusion is checked against.
                    System.Data.DataRow[] dataunitIdRows = dataUnitEntity.dataset.Tables[optionTableName].Select("DATAUNITID = '" + ((long)keyView[i]["DATAUNITID"]).ToString() + "' AND DATAUNITOPTIONTYPE = '自己採点シート'");
                    //指定したＩＤのオプションテーブルに自己採点シートが設定されている場合
                    if (dataunitIdRows.Length != 0) {
                        continue;
                    }
                    else {
                        list.Add((long)(keyView[i]["DATAUNITID"]));
                    }

                }
			}
			return list;
		}

		/// <summary>
		/// 指定したデータユニットに属する子問題の配点一覧をＤＢから取得
		/// </summary>
		/// <param name="dataunitID"></param>
		/// <returns>List<string></returns>
		public List<string> GetChildrenTest_SubjectValue(long dataunitID) {
			DataTable dt = null;
			List<string> list = null;

			//データユニットに属する子問題の配点一覧を取得
			using (ScannedDataDAO scannedDataDao = new ScannedDataDAO(ConnectionString, DbType, false)) {
				// The DAO is disposed right after the query, and the rows are projected afterwards
				// from the returned table.
				dt = scannedDataDao.GetChildrenTest_SubjectValue(dataunitID);
			}

			// No rows, or a null table, gives null rather than an empty list, so callers must
			// check for null.
			if (dt != null && dt.Rows.Count > 0) {
				list = dt.AsEnumerable().Select(r => r.Field<string>(columnName_optionTable_optionValue)).ToList();
			}

			return list;
		}

		/// <summary>
		/// 記述式問題番号が割り振られているか
		/// </summary>
		/// <param name="dataunitID"></param>
		/// <returns></returns>
		public static bool getExistWQuestionSetting(long dataunitID, string connectionString_dataunit, BaseDAO.DBType dbType_dataunit) {
			bool ret = false;
			using (ScannedDataDAO scannedDataDao = new ScannedDataDAO(connectionString_dataunit, dbType_dataunit, false)) {
				DataTable tmp = scannedDataDao.getQuestionTable(dataunitID);

				// null以外かつ行数=0でないとFalse
				if (tmp != null && tmp.Rows.Count > 0) {
					ret = true;
				}
			}
			return ret;

		}
		/// <summary>
		/// 大親を指定して全ての子孫のデータユニットIDを取得
		/// </summary>
		/// <returns></returns>
		public List<long> GetAllChildDataunitIdList( long bigParentID ) {

			List<long> ret = new List<long>();
			// Depth-first order: direct children come first, then each child's descendants in
			// turn. Children 2 and 3, with 4 under 2, give 2, 3, 4.
			List<long> size1ChildList = GetChildDataunitIdList( bigParentID );

			ret.AddRange( size1ChildList );

			foreach( long parentID in size1ChildList ) {
				ret.AddRange( GetAllChildDataunitIdList( parentID ) );
			}

			return ret;
		}

		/// <summary>
		/// データユニット種別名を取得
		/// </summary>
		/// <param name="dataunitId">データユニットID</param>
		/// <returns></returns>
		public string GetDataunitTypeName(long dataunitId) {
			// An unknown ID reaches GetTypeName as DataunitType.type_minus1.
			return dataunitTypes.GetTypeName(GetDataunitType(dataunitId));
		}

		/// <summary>
		/// データユニット種別を取得
		/// </summary>
		/// <param name="dataunitId">データユニットID</param>
		/// <returns></returns>
		public DataunitType GetDataunitType(long dataunitID) {
			//	linqで処理できるようにする（２次元for形式より短くできる）
			DataRow[] dataunitRows = KeyDt.AsEnumerable().Select(row => new { row, keyTable_ID = row.Field<long>(columnName_keyTable_ID) })
								.Where(c => c.keyTable_ID == dataunitID)
								.Select(c => c.row).ToArray();
			// Exactly one key row must match. Zero or several give type_minus1. The type column is
			// parsed as int before the cast to the enum.
			if (dataunitRows.Length == 1) {
				return (DataunitType)int.Parse(dataunitRows[0][columnName_keyTable_DataunitType].ToString());
			}
			return DataunitType.type_minus1;
		}

		/// <summary>
		/// 指定したデータユニットの親IDを取得
		/// </summary>
		/// <param name="dataunitID"></param>
		public long GetParentDataunitID(long dataunitID) {
			DataRow[] foundRows = KeyDt.Select("DATAUNITID = " + dataunitID.ToString());

			// Zero means not found, which matches the check for no parent in
			// GetNamelistParentIDForCorrectData.
			if (foundRows.Length > 0) {
				return long.Parse(foundRows[0][columnName_keyTable_ParentID].ToString());
			}
			return 0;
		}

		/// <summary>
		/// 引数で与えられたデータユニットか、もしくはその見直しまでで作成された被評価者情報の存在確認を行ないます
		/// </summary>
		/// <param name="dataunitID"></param>
		/// <param name="dataunitEntity"></param>
		/// <returns></returns>
		public static bool ExistsExamineeForCorrectData(long dataunitID, DataunitEntity dataunitEntity, string connectionString_namelist, BaseDAO.DBType dbType_namelist) {
			// The examinee check runs on the unit chosen by the resolver, which may be the parent
			// and not the given unit.
			long namelistParentID = GetNamelistParentIDForCorrectData(dataunitID, dataunitEntity, connectionString_namelist, dbType_namelist);

			if (NamelistEntity.ExistsExaminee(connectionString_namelist, namelistParentID, dbType_namelist)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// データ修正で被評価者情報の取得を行う時の親となるデータユニットIDを取得します
		/// </summary>
		/// <param name="dataunitID"></param>
		/// <param name="dataunitEntity"></param>
		/// <returns></returns>
		public static long GetNamelistParentIDForCorrectData(long dataunitID, DataunitEntity dataunitEntity, string connectionString_namelist, BaseDAO.DBType dbType_namelist) {
			// A parent ID of zero means no parent row, so the given unit is returned unchanged.
			long namelistParentID = dataunitEntity.GetParentDataunitID(dataunitID);

			if (namelistParentID > 0) {
				DataunitType parentDataunitType = dataunitEntity.GetDataunitType(namelistParentID);

				// A type1 parent is chosen only if examinees are already registered under it.
				// Otherwise the search falls back to the unit itself.
				if (parentDataunitType == DataunitType.type1) {
					//直下の親が規準なら被評価者情報が存在する時対象を親に変える
					if (NamelistEntity.ExistsExaminee(connectionString_namelist, namelistParentID, dbType_namelist)) {
						return namelistParentID;
					}
				}
				else if (parentDataunitType == DataunitType.type5) {
					//見直し段階なのでそのまま見直しのＩＤを返す
					return namelistParentID;
				}
			}
			//デフォルトは対象のデータユニットを指しているのでそのまま返す
			return dataunitID;
		}

		/// <summary>
		/// データ修正で被評価者情報の取得を行う時の親となるデータユニットIDを取得します
		/// </summary>
		/// <param name="dataunitID"></param>
		/// <param name="parentDuId"></param>
		/// <param name="repEntity"></param>
		/// <param name="dataunitType"></param>
		/// <returns></returns>
		public static long GetNamelistParentIDForCorrectData(long dataunitID, long parentDuId, ReportEntity repEntity, DataunitType dataunitType)
		{
			if (parentDuId > 0)
			{
				// Same rules as the other overload, but the caller supplies the type and the
				// parent ID, and the examinee count comes from repEntity. Because of &&,
				// getNameListCount is called only for type1.
				if (dataunitType == DataunitType.type1 && repEntity.getNameListCount(parentDuId) > 0)
				{
					return parentDuId;
				}
				if (dataunitType == DataunitType.type5)
				{
					return parentDuId;
				}
			}
			//デフォルトは対象のデータユニットを指しているのでそのまま返す
			return dataunitID;
		}

		//DataunitDSのKeyTableにより、DataunitIdよりDataUnit名称を取得
		//GlobalUtil.vb用
		public static string GetDataunitName(long dataunitID, string connectionString_dataunit, BaseDAO.DBType dbType_dataunit) {
			// Reads the full unit table from the database on every call instead of using any
			// cached dataset.
			using (DataUnitDAO dataunitDao = new DataUnitDAO(connectionString_dataunit, dbType_dataunit)) {
				using (DataTable dataunitTable = dataunitDao.GetDataUnit()) {
					foreach (DataRow row in dataunitTable.Rows) {
						// IDs are compared as parsed longs, so a non-numeric DATAUNITID throws
						// FormatException before the not-found exception.
						if (long.Parse(row["DATAUNITID"].ToString()) == dataunitID) {
							return row[columnName_keyTable_DataunitName].ToString();
						}
					}
				}
			}
			throw new ArgumentOutOfRangeException("対象のデータユニットが見つかりません。");
		}

		/// <summary>
		/// 模試配点表番号（連続数）の取得
		/// </summary>
		/// <param name="dataunitId"></param>
		/// <returns></returns>
        public String getSheetNum(long dataunitId)
        {
            //->生成時に作ることに変更したため、型だけチェック

            //種別：テスト（type2,3）のみ
            DataunitType type = GetDataunitType(dataunitId);
            // Only test types type2 and type3 carry the sheetType option. Any other type,
            // including type_minus1 for an unknown ID, falls through to the exception.
            if (type == DataunitType.type2 || type == DataunitType.type3)
            {
                //テストの場合必ず設定されているのでそのまま取得
                return dataset.Tables[1].Select("DATAUNITID = '" + dataunitId.ToString() + "' AND DATAUNITOPTIONNAME = 'sheetType'")[0][columnName_optionTable_optionValue].ToString();
            }
            throw new System.ArgumentOutOfRangeException("DataUnitID:" + dataunitId.ToString() + "はテストではありません。");
        }

		/// <summary>
		/// 与えられたデータユニットが自己採点かを判定
		/// </summary>
		/// <param name="dataunitID"></param>
		/// <returns></returns>
		public bool KamokuIsJikosaitenn(long dataunitID) {
			using (DataView optionJikoUnder = new DataView(OptionDt,
				"[DATAUNITID] = " + dataunitID.ToString() +
				" AND [DATAUNITOPTIONTYPE] = '自己採点シート'", "", DataViewRowState.CurrentRows)) {
				// True when any option row of the unit has the self-scoring-sheet marker in its
				// value column, whatever the option's name.
				return optionJikoUnder.Count > 0;
			}
		}

		/// <summary>
		/// データユニットの表示/非表示フラグを取得
		/// </summary>
		public DataunitVisiblity GetDataunitVisiblity(long dataunitID) {
			// A missing option reads as "" through GetOptionValue2 and maps to visible. Any other
			// value must parse as an int, or int.Parse throws.
			string visiblityString = GetOptionValue2(dataunitID, "DATAUNITVISIBLITY");

			if (string.IsNullOrEmpty(visiblityString)) {
				return DataunitVisiblity.visible;
			}
			else {
				return (DataunitVisiblity)int.Parse(visiblityString);
			}
		}

		/// <summary>
		/// 指定したデータユニットにオプションを更新
		/// </summary>
		private void setOptionValue(long dataunitID, string optionName, string optionValue) {
			DataTable option = dataset.Tables[GetTableName_OptionTable()];
			// Matches on string forms of the ID and the option name, and updates only the first
			// match if there are duplicates.
			DataRow optionRow = option.AsEnumerable().Where(
									r => r["DATAUNITID"].ToString() == dataunitID.ToString()
									&& r[columnName_optionTable_optionName].ToString() == optionName).ToArray().FirstOrDefault();

			if (optionRow == null) {
				// A new row sets only the unit ID, name and value. DATAUNITOPTIONID is left to the
				// table's default.
				DataRow newRow = option.NewRow();

				newRow["DATAUNITID"] = dataunitID;
				newRow[columnName_optionTable_optionName] = optionName;
				newRow[columnName_optionTable_optionValue] = optionValue;
				option.Rows.Add(newRow);
			}
			else {
				optionRow[columnName_optionTable_optionValue] = optionValue;
			}
			// AcceptChanges marks the rows Unchanged. This method makes no DAO call, so the change
			// stays in this entity's dataset.
			option.AcceptChanges();
		}

		/// <summary>
		/// データユニットの表示/非表示フラグをセット
		/// </summary>
		public void SetDataunitVisiblity(long dataunitID, DataunitVisiblity dataunitVisiblity) {
			// The enum is stored as its integer text, which is the form GetDataunitVisiblity
			// parses back.
			setOptionValue(dataunitID, "DATAUNITVISIBLITY", ((int)dataunitVisiblity).ToString());
		}

		/// <summary>
		/// データセット名を取得
		/// </summary>
		public static string GetDatasetName() {
			// This getter and the ones below return the constants the dataset is built with, so
			// callers can address the same tables and columns without hard-coding names.
			return datasetName;
		}
		/// <summary>
		/// KeyTableの名称を取得
		/// </summary>
		public static string GetTableName_KeyTable() {
			return keyTableName;
		}
		/// <summary>
		/// KeyTableのDataunitIDカラムの名称を取得
		/// </summary>
		public static string GetColumnName_KeyTable_ID() {
			return columnName_keyTable_ID;
		}
		/// <summary>
		/// keyTableのParentIDカラムの名称を取得
		/// </summary>
		/// <returns></returns>
		public static string GetColumnName_KeyTable_ParentID() {
			return columnName_keyTable_ParentID;
		}
		/// <summary>
		/// KeyTableのDataunitNameカラム名称を取得
		/// </summary>
		public static string GetColumnName_keyTable_DataunitName() {
			return columnName_keyTable_DataunitName;
		}
		/// <summary>
		/// KeyTableのDataunitTypeカラムの名称を取得
		/// </summary>
		public static string GetColumnName_KeyTable_DataunitType() {
			return columnName_keyTable_DataunitType;
		}
		/// <summary>
		/// OptionTableの名称を取得
		/// </summary>
		public static string GetTableName_OptionTable() {
			return optionTableName;
		}
		/// <summary>
		/// OptionTableのIDカラム名称を取得
		/// </summary>
		public static string GetColumnName_OptionTable_ID() {
			return columnName_optionTable_ID;
		}
		/// <summary>
		/// OptionTableのParentタイプカラム名称を取得
		/// </summary>
		public static string GetColumnName_OptionTable_ParentID() {
			return columnName_optionTable_ParentID;
		}
		public static string GetColumnName_OptionTable_OptionName() {
			return columnName_optionTable_optionName;
		}
		/// <summary>
		/// オプション値カラムの名称を取得する
		/// </summary>
		public static string GetColumnName_OptionTable_OptionValue() {
			return columnName_optionTable_optionValue;
		}

		#region IDisposable メンバ
		/// <summary>
		/// リソースの解放
		/// </summary>
		public void Dispose() {
			// Disposes the dataset, and SuppressFinalize skips finalization, since the class
			// declares no finalizer to run.
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Guards against disposing the dataset twice when Dispose is called more than once.
		/// </summary>
		private bool disposed = false;
		/// <summary>
		/// With disposing false, nothing is released, because the dataset is a managed object.
		/// </summary>
		protected virtual void Dispose( bool disposing ) {
			// Check to see if Dispose has already been called.
			if( !this.disposed ) {
				// If disposing equals true, dispose all managed
				// and unmanaged resources.
				if( disposing ) {
					// Dispose managed resources.
					if( dataset != null )
						dataset.Dispose();
				}
			}
			disposed = true;
		}
		#endregion
	}
}
