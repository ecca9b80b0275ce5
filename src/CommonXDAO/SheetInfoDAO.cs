/*
 * Loads sheet-definition data from the database through BaseDAO and returns each result as a named
 * DataTable: sheets, pages, mark categories and areas, parts, options, draw settings and related
 * tables. Each query method fetches its SQL text from SheetInfoQuery.sssetting, using its own
 * method name as the key. It fills any {0}/{1} placeholders with string.Format and runs the
 * finished text through GetDataTable. String arguments have their single quotes doubled before
 * formatting, while numeric ID arrays are passed to ConcatStrings with a comma separator. The
 * control file is opened in the constructor and released in Dispose before the base Dispose runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Common;

using System.Reflection;
using System.IO;

using Core;

namespace CommonXDAO {
	/// <summary>
	/// The lookup key for every query is read at run time through
	/// MethodInfo.GetCurrentMethod().Name, so renaming a public query method also changes which
	/// entry of SheetInfoQuery.sssetting it loads; the file entry must be renamed with it.
	/// </summary>
	public class SheetInfoDAO : BaseDAO {
		/// <summary>
		/// コントロールファイル
		/// </summary>
		private XControler xc;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="connString">接続文字列</param>
		/// <param name="targetDB">対象データベースの種類</param>
		public SheetInfoDAO(string connString, DBType targetDB)
			: base(connString, targetDB) {
			// コントロールファイルを開く
			string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// The path is built from the folder holding this assembly's file, not the process
			// working directory, so the control file has to sit beside the DLL. The XControler is
			// created once here and shared by every query method until Dispose.
			xc = new XControler(Path.Combine(dir, "SheetInfoQuery.sssetting"));
		}

		/// <summary>
		/// リソースの解放
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing) {
			// The disposed flag from the base class guards the whole block; once it is set,
			// neither the XControler nor the base is disposed again.
			if (!this.disposed) {
				// Managed objects are touched only when disposing is true, i.e. on an explicit
				// Dispose call; on a finalizer path (false) the XControler may already have been
				// finalized and must not be used.
				if (disposing) {
					// ★マネージリソースの解放処理

					xc.Dispose();
				}

				// ★アンマネージリソースの解放

				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Sheet読取設定ファイルからSheetType、modelを取得する
		/// </summary>
		/// <returns>「Sheet」テーブル（SheetType、model列がある）</returns>
		public DataTable GetSheetTypeAndModel() {
			// Sheet読取設定ファイルから全シートを取得する
			DataTable dtSheet = GetAllSheets();

			// SheetType、model列だけを取得する
			var sheetTypeAndModels =
				from dr in dtSheet.AsEnumerable()
				select new {
					// Reading the ID as object and passing it through Convert.ToInt32 accepts
					// whatever numeric type the provider returns: a long 7 becomes int 7. A null
					// ID becomes 0, and a value beyond the int range throws OverflowException.
					id = Convert.ToInt32(dr.Field<object>("ID")),
					type = dr.Field<string>("type"),
					model = dr.Field<string>("model")
				};

			// 返却用Tableを作る
			DataTable dt = new DataTable();
			dt.Columns.Add("ID", typeof(int));
			dt.Columns.Add("type", typeof(string));
			dt.Columns.Add("model", typeof(string));

			// 結果をTableに入れる
			DataRow result;
			// The LINQ projection is deferred, so each ID conversion actually runs during this
			// loop, and any conversion exception is raised from here rather than from the query
			// expression above.
			foreach (var sheetTypeAndModel in sheetTypeAndModels) {
				result = dt.NewRow();
				result["ID"] = sheetTypeAndModel.id;
				result["type"] = sheetTypeAndModel.type;
				result["model"] = sheetTypeAndModel.model;
				dt.Rows.Add(result);
			}

			return dtSheet;
		}

		/// <summary>
		/// Sheet読取設定ファイルから全Sheetを取得する
		/// </summary>
		/// <returns>「Sheets」テーブル（Sheet_App列がnullでない、オプション以外のシートのみを取得）</returns>
		public DataTable GetAllSheets() {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			// Several methods label their result "Sheet" (and the max-ID methods all use "maxID"),
			// so their tables carry the same TableName; putting two of them into one DataSet would
			// throw DuplicateNameException.
			string tableName = "Sheet";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// Sheet読取設定ファイルから全Sheetを、JoinOptionもつけて取得する
		/// </summary>
		/// <returns>「Sheets」テーブル</returns>
		public DataTable GetAllSheetsAndJoinOption() {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			string tableName = "Sheet";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// 「Sheet_OptionValue」紐づけSheetのOption「スキップ欠損確認」の
		/// 「スキップしない」または「スキップする」がSheet_Appの値を
		/// 取得する
		/// Sheet読取設定ファイルから全Sheetを、JoinOptionもつけて取得する
		/// </summary>
		/// <returns>「Sheets」テーブル</returns>
		public DataTable GetSheetJoinOptionValueSHEET_APP() {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			string tableName = "Sheet";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// 帳票選択画面で必要なSheet情報を取得する
		/// </summary>
		/// <returns></returns>
		public DataTable GetSheetsForSelectSheet() {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			string tableName = "Sheet";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// Sheet、Sheet_APP、MarkGroup結合Tableを取得する
		/// </summary>
		/// <returns>「Sheets」テーブル</returns>
		public DataTable GetSheetsJoinSheet_APPAndMarkGroup() {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			string tableName = "Sheet";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// Sheet、Sheet_APP、MarkGroup、ScoringSheet_Area結合Tableを取得する
		/// </summary>
		/// <returns>「Sheets」テーブル</returns>
		public DataTable GetSheetsJoinSheet_APPAndMarkGroup_AndScoringSheet() {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			string tableName = "Sheet";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// Sheet、Sheet_APP結合Tableを取得する
		/// </summary>
		/// <returns>「Sheets」テーブル</returns>
		public DataTable GetSheetsJoinSheet_APP(string[] sheetTypes, long sheet_App) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			// Each sheet type has its quotes doubled before joining, and the joined text is
			// wrapped in an outer pair of single quotes; for example a type B'C is passed on as
			// B''C, so the quote cannot end the SQL literal early.
			string sheetTypesStr = "'" + StringControler.ConcatStrings("','", EscapeQuotes(sheetTypes)) + "'";
			// {0} receives the quoted literal list and {1} the sheet_App value as plain digits.
			// Any other unescaped brace in the stored SQL would make string.Format throw
			// FormatException.
			query = string.Format(query, sheetTypesStr, sheet_App);
			string tableName = "Sheet";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// 指定帳票のSheetを取得する
		/// </summary>
		/// <param name="sheetTypes">帳票種類を格納したstringの配列</param>
		/// <returns>「Sheet」テーブル</returns>
		public DataTable GetSheet(string[] sheetTypes) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			string sheetTypesStr = "'" + StringControler.ConcatStrings("','", EscapeQuotes(sheetTypes)) + "'";
			// Only one argument is supplied here, so a stored query for GetSheet that referenced
			// {1} would make string.Format throw FormatException.
			query = string.Format(query, sheetTypesStr);
			string tableName = "Sheet";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// クエリを実行し、テーブル名をセットしてDataTableを返す
		/// </summary>
		/// <param name="query"></param>
		/// <param name="tableName"></param>
		/// <returns></returns>
		private DataTable GetDataTable(string query, string tableName) {
			// This is the shared execution step for every query method except GetTableName. The
			// SQL must arrive fully formatted, since no parameters are bound here; the base
			// Execute runs it, and the table is stamped with the caller's name.
			var dt = Execute(query);

			dt.TableName = tableName;

			return dt;
		}

		/// <summary>
		/// SQL文字列リテラル用にシングルクォートをエスケープする
		/// </summary>
		/// <param name="value">値</param>
		/// <returns>エスケープ後の値</returns>
		private static string EscapeQuote(string value) {
			// Doubling is the standard SQL escape for a quote inside a string literal: O'Neil
			// becomes O''Neil. A null is passed through unchanged, and string.Format later renders
			// a null argument as an empty string.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// SQL文字列リテラル用に配列の各要素のシングルクォートをエスケープする
		/// </summary>
		/// <param name="values">値の配列</param>
		/// <returns>エスケープ後の配列</returns>
		private static string[] EscapeQuotes(string[] values) {
			// Select with ToArray builds a new array, so the caller's array is left unmodified. A
			// null array stays null, and null elements stay null inside the result.
			return values == null ? null : values.Select(v => EscapeQuote(v)).ToArray();
		}

		/// <summary>
		/// Sheet_IDからSheetPageDAOを取得する
		/// </summary>
		/// <param name="sheetIDs">Sheet_IDの配列</param>
		/// <returns>「SheetPage」テーブル</returns>
		public DataTable GetSheetPage(long[] sheetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			// The IDs are longs and cannot contain a quote, so they go to ConcatStrings with a
			// comma separator and no escaping. The same pattern fills {0} in every ID-array method
			// below.
			query = string.Format(query, StringControler.ConcatStrings(",", sheetIDs));
			string tableName = "SheetPage";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// SheetPage_IDから「MarkCategory」を取得する
		/// </summary>
		/// <param name="sheetPageIDs">SheetPage_IDの配列</param>
		/// <returns>「MarkCategory」テーブル</returns>
		public DataTable GetMarkCategory(long[] sheetPageIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", sheetPageIDs));
			string tableName = "MarkCategory";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// MarkCategory_IDから「MarkCategory_Barcode_NW-7」を取得する
		/// </summary>
		/// <param name="markCategoryIDs">MarkCategory_IDの配列</param>
		/// <returns>「MarkCategory_Barcode_NW-7」テーブル</returns>
		public DataTable GetMarkCategoryBarcodeNW7(long[] markCategoryIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", markCategoryIDs));
			string tableName = "MarkCategory_Barcode_NW-7";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// MarkCategory_IDから「MarkCategory_Tesseract」を取得する
		/// </summary>
		/// <param name="markCategoryIDs">MarkCategory_IDの配列</param>
		/// <returns>「MarkCategory_Tesseract」テーブル</returns>
		public DataTable GetMarkCategoryTesseract(long[] markCategoryIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", markCategoryIDs));
			string tableName = "MarkCategory_Tesseract";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// MarkCategory_IDから「MarkCategory_QRcode」を取得する
		/// </summary>
		/// <param name="markCategoryIDs">MarkCategory_IDの配列</param>
		/// <returns>「MarkCategory_QRcode」テーブル</returns>
		public DataTable GetMarkCategoryQRcode(long[] markCategoryIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", markCategoryIDs));
			string tableName = "MarkCategory_QRcode";

			return GetDataTable(query, tableName);
		}


		/// <summary>
		/// MarkCategory_IDから「MarkArea」を取得する
		/// </summary>
		/// <param name="markCategoryIDs">MarkCategory_IDの配列</param>
		/// <returns>「MarkArea」テーブル</returns>
		public DataTable GetMarkArea(long[] markCategoryIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", markCategoryIDs));
			string tableName = "MarkArea";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// MarkUnitを取得する
		/// </summary>
		/// <param name="markAreaIDs">「MarkArea」テーブルのID</param>
		/// <returns>「MarkUnit」テーブル</returns>
		public DataTable GetMarkUnit(long[] markAreaIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", markAreaIDs));
			string tableName = "MarkUnit";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// 「AdjustPoint」テーブルを取得する
		/// </summary>
		/// <returns></returns>
		public DataTable GetAdjustPoint() {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			// Queries without parameters skip string.Format entirely, so braces in their stored
			// SQL are passed through unchanged instead of being treated as placeholders.
			string tableName = "AdjustPoint";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// 「識別子」テーブルを取得する
		/// </summary>
		/// <returns></returns>
		public DataTable GetIdentifier() {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			string tableName = "Identifier";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		///「パーツ」テーブルを取得する
		/// </summary>
		/// <param name="partIDs">パーツIDの配列</param>
		/// <returns>「パーツ」テーブル</returns>
		public DataTable GetPart(IEnumerable<long> partIDs) {
			// Count() enumerates the sequence, and ConcatStrings below enumerates it again, so a
			// lazily evaluated partIDs is evaluated twice; a null partIDs throws
			// ArgumentNullException here.
			if (partIDs.Count() > 0) {
				// コントロールファイルから取得
				string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
				query = string.Format(query, StringControler.ConcatStrings(",", partIDs));
				string tableName = "Part";

				return GetDataTable(query, tableName);
			} else {
				// For an empty ID list no query is run and null is returned instead of an empty
				// table, so callers must check for null before reading the result.
				return null;
			}
		}

		/// <summary>
		/// SheetPage_IDに紐づくMap_SheetPage_AdjustPoint」を取得する
		/// </summary>
		/// <param name="sheetPageIDs">SheetPage_IDの配列</param>
		/// <returns>「Map_SheetPage_AdjustPoint」テーブル</returns>
		public DataTable GetMapSheetPageAdjustPoint(long[] sheetPageIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", sheetPageIDs));
			string tableName = "Map_SheetPage_AdjustPoint";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// MarkCategory_IDに紐づく「Map_MarkCategory_Part」を取得する
		/// </summary>
		/// <param name="markCategoryIDs">MarkCategory_IDの配列</param>
		/// <returns>「Map_MarkCategory_Part」テーブル</returns>
		public DataTable GetMapMarkCategoryPart(long[] markCategoryIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", markCategoryIDs));
			string tableName = "Map_MarkCategory_Part";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// MarkCategoryIDから「MarkCategory_Description」を取得する
		/// </summary>
		/// <param name="markCategoryIDs">MarkCategory_IDの配列</param>
		/// <returns>「MarkCategory_Description」テーブル</returns>
		public DataTable GetMarkCategoryDescription(long[] markCategoryIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", markCategoryIDs));
			string tableName = "MarkCategory_Description";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// SheetPage_IDに紐づく「CategoryScoreArea」テーブルを取得する
		/// </summary>
		/// <param name="sheetPageIDs">SheetPage_IDの配列</param>
		/// <returns>「CategoryScoreArea」テーブル</returns>
		public DataTable GetCategoryScoreArea(long[] sheetPageIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", sheetPageIDs));
			string tableName = "CategoryScoreArea";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// 「OptionValue」テーブルを Optionの順番で取得する
		/// </summary>
		/// <returns></returns>
		public DataTable GetOptionValue() {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			string tableName = "OptionValue";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// 「Sheet」テーブルと「Column_Error」テーブルを JOINして取得する
		/// </summary>
		/// <returns></returns>
		public DataTable GetColumnError(long[] sheetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", sheetIDs));
			string tableName = "ColumnError";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		///「CorrectGroup」テーブルと「補正項目」テーブルを JOINして取得する
		/// </summary>
		/// <returns></returns>
		public DataTable GetCorrectGroup(long[] sheetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", sheetIDs));
			string tableName = "CorrectGroup";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		///「Sheet」テーブルと「MarkGroup」テーブルと「Group」テーブルをJOINして取得する
		/// </summary>
		/// <returns></returns>
		public DataTable GetGroups(long[] sheetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", sheetIDs));
			string tableName = "Groups";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		///「IsUsed」テーブルを Optionの順番で取得する
		/// </summary>
		/// <returns></returns>
		public DataTable GetIsUsed(long[] sheetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", sheetIDs));
			string tableName = "IsUsed";

			return GetDataTable(query, tableName);
		}
		
		/// <summary>
		/// 「Sheet」テーブルと「Column_ErrorOption」テーブルを JOINして取得する
		/// </summary>
		/// <returns></returns>
		public DataTable GetColumnErrorOption(long[] sheetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", sheetIDs));
			string tableName = "ColumnErrorOption";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// 帳票、SheetPage、MarkCategory、Part、DrawSetting結合テーブルを返す
		/// </summary>
		/// <param name="sheetIDs">SheetIDの配列</param>
		/// <returns></returns>
		public DataTable GetDrawSetting(long[] sheetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", sheetIDs));
			string tableName = "DrawSetting";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// ScannedDataPage結合テーブルを返す
		/// </summary>
		/// <param name="sheetIDs">SheetIDの配列</param>
		/// <returns></returns>
		public DataTable GetScannedDataPage(long[] sheetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", sheetIDs));
			string tableName = "ScannedDataPage";

			return GetDataTable(query, tableName);
		}

		/// <summary>
		/// Group_IDから「MarkCategory」を取得する
		/// </summary>
		/// <param name="sheetIDs">Group_IDの配列</param>
		/// <returns>「MarkCategory」テーブル</returns>
		public DataTable GetMapGroupMarkCategory(long[] sheetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", sheetIDs));
			string tableName = "MapGroupMarkCategory";

			return GetDataTable(query, tableName);
		}
		
		/// <summary>
		/// IDの大きな順番をプロパティで取得する
		/// </summary>
		/// <param name="targetIDs"></param>
		public long GetMaxIDForCustomFreeFomatAllSheet(long[] targetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", targetIDs));
			string tableName = "maxID";
			DataTable dt = GetDataTable(query, tableName);
			// The max value is read from the first row's 最大値 column. An empty result throws
			// IndexOutOfRangeException, a DBNull value (e.g. when no rows matched the aggregate)
			// throws InvalidCastException, and the column must be stored exactly as Int64, because
			// Field<long> does not convert an Int32.
			return dt.Rows[0].Field<long>("最大値");
		}

		/// <summary>
		/// IDの大きな順番をプロパティで取得する
		/// </summary>
		/// <param name="targetIDs"></param>
		public long GetMaxIDForSheet(long[] targetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", targetIDs));
			string tableName = "maxID";
			DataTable dt = GetDataTable(query, tableName);
			return dt.Rows[0].Field<long>("最大値");
		}

		/// <summary>
		/// IDの大きな順番をプロパティで取得する
		/// </summary>
		/// <param name="targetIDs"></param>
		public long GetMaxIDForSheetPage(long[] targetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", targetIDs));
			string tableName = "maxID";
			DataTable dt = GetDataTable(query, tableName);
			return dt.Rows[0].Field<long>("最大値");
		}

		/// <summary>
		/// IDの大きな順番をプロパティで取得する
		/// </summary>
		/// <param name="targetIDs"></param>
		public long GetMaxIDForMarkCategory(long[] targetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", targetIDs));
			string tableName = "maxID";
			DataTable dt = GetDataTable(query, tableName);
			return dt.Rows[0].Field<long>("最大値");
		}

		/// <summary>
		/// IDの大きな順番をプロパティで取得する
		/// </summary>
		/// <param name="targetIDs"></param>
		public long GetMaxIDForMarkArea(long[] targetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", targetIDs));
			string tableName = "maxID";
			DataTable dt = GetDataTable(query, tableName);
			return dt.Rows[0].Field<long>("最大値");
		}

		/// <summary>
		/// IDの大きな順番をプロパティで取得する
		/// </summary>
		/// <param name="targetIDs"></param>
		public long GetMaxIDForMarkUnit(long[] targetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", targetIDs));
			string tableName = "maxID";
			DataTable dt = GetDataTable(query, tableName);
			return dt.Rows[0].Field<long>("最大値");
		}

		/// <summary>
		/// IDの大きな順番をプロパティで取得する
		/// </summary>
		/// <param name="targetIDs"></param>
		public long GetMaxIDForPart(long[] targetIDs) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			query = string.Format(query, StringControler.ConcatStrings(",", targetIDs));

			string tableName = "maxID";
			DataTable dt = GetDataTable(query, tableName);
			return dt.Rows[0].Field<long>("最大値");
		}

		/// <summary>
		/// データベースに存在するテーブル名の一覧を取得する
		/// </summary>
		/// <returns></returns>
		public DataTable GetTableName() {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			// This method calls base.Execute directly instead of GetDataTable, but the effect is
			// the same: the query result is named "TableName".
			DataTable dt = base.Execute(query);
			dt.TableName = "TableName";

			return dt;
		}

		/// <summary>
		/// 作図エリア情報の取得
		/// </summary>
		/// <returns></returns>
		public DataTable GetDrawArea(string sheetType) {
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			// The single sheetType is quote-escaped and substituted for {0}; whatever quoting the
			// literal needs must already be in the stored SQL text.
			query = string.Format(query, EscapeQuote(sheetType));
			string tableName = "DrawArea";

			return GetDataTable(query, tableName);
		}
		
		/// <summary>
		/// TotalPartを取得する
		/// </summary>
		public DataTable GetTotalPart(String sheetType, String identifierValue) {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			// sheetType fills {0} and identifierValue fills {1}, both quote-escaped; a null for
			// either becomes an empty string in the query.
			query = string.Format(query, EscapeQuote(sheetType), EscapeQuote(identifierValue));
			string tableName = "TotalPart";

			return GetDataTable(query, tableName);
		}
		/// <summary>
		/// Runs the parameterless query stored under GetKamokuTypes and returns it named
		/// "KamokuTypes", following the same pattern as GetAdjustPoint.
		/// </summary>
		public DataTable GetKamokuTypes() {
			// コントロールファイルから取得
			string query = xc.GetStringBy(MethodInfo.GetCurrentMethod().Name);
			string tableName = "KamokuTypes";

			return GetDataTable(query, tableName);

		}

	}
}
