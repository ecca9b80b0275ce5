/*
 * Runs named SQL templates against the database connection held by BaseDAO, covering scanned
 * answer sheets, their cells, groups, images, option values, frameless lock data and per-scorer
 * cell values. The templates come from an XControler built over ScannedDataQuery.sssetting, which
 * sits beside the executing assembly. Nearly every method looks up its template by its own name
 * through MethodBase.GetCurrentMethod().Name and fills the numbered placeholders with
 * string.Format. It then passes the text to a base Execute, ExecuteScalar, ExecuteReader or
 * ExecuteNonQuery variant. Read methods mostly give the returned DataTable a fixed name, so the
 * GetScannedDataSet family can gather many tables into one DataSet. The *_TransactionNotCommit
 * methods send the same templates through the base class's transaction-not-commit paths.
 */
using Core;
using DigiRakuCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace CommonXDAO {
    /// <summary>
    /// Most methods use their own name as the template key, so renaming a method changes the key it
    /// asks for. Overloads share one name and therefore one key. The matching entry in
    /// ScannedDataQuery.sssetting has to follow any rename. Placeholders {0}, {1} and so on are
    /// filled by string.Format in argument order, so any literal brace inside a template must be
    /// written doubled.
    /// </summary>
    public class ScannedDataDAO : BaseDAO {

		/// <summary>
		/// Holds the source of every query template. It is created in the constructor and released
		/// in Dispose(bool) only when disposing is true.
		/// </summary>
		private XControler xc;
        /// <summary>
        /// Static, and never assigned anywhere in this class.
        /// GetCellValue2_FromView_TransactionNotCommit calls Start and Stop on it, so it must be
        /// set from outside before that method reads a row. It is never reset here, so the elapsed
        /// time builds up across every call and every instance.
        /// </summary>
        public static Stopwatch cellValueReadStopwatch;

		/// <summary>
		/// The settings path is the directory of the executing assembly joined with
		/// ScannedDataQuery.sssetting, so the file has to be deployed next to the DLL, not next to
		/// the working directory.
		/// </summary>
		public ScannedDataDAO(string connString, BaseDAO.DBType targetDB, bool isAppStartUpOrSaveFolderChange = false) : base(connString, targetDB) {
			this.xc = new XControler(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"ScannedDataQuery.sssetting"));

			// This step has to come after xc is assigned, because CreateIndividualCellValueTable
			// looks up its own template through xc. With the flag false, no table is created and
			// the instance is only ready to run queries.
			if(isAppStartUpOrSaveFolderChange) {
                this.CreateIndividualCellValueTable();         // 個人別解答を一時的に保存しておくテーブルを作成
            }
		}

		/// <summary>
		/// The disposed flag from the base guards this block, so a second call does nothing. The
		/// XControler is released only when disposing is true. base.Dispose runs whether disposing
		/// is true or false.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(!disposed) {
				if(disposing) {
					this.xc.Dispose();
				}
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// SQL文字列リテラル用にシングルクォートをエスケープする
		/// </summary>
		private static string EscapeQuote(string value) {
			// Doubles each single quote so the value can sit inside a '...' SQL literal; O'Neil
			// becomes O''Neil. A null value comes back as null, and string.Format then renders
			// that argument as an empty string.
			return value == null ? null : value.Replace("'", "''");
		}

        /// <summary>
        /// 読み込み済みシートのセルに入力された値と状態を返す
        /// </summary>
        /// <returns>値と状態が入ったテーブル</returns>
        public DataTable GetScannedData() {
            // Unlike the named getters below, this table keeps whatever name base.Execute gives
            // it.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

            return base.Execute(query);
        }

		/// <summary>
		/// 読み込み済みのシートに関する情報をDataSet形式で返す
		/// </summary>
		/// <returns></returns>
		public DataSet GetScannedDataSet() {
			// Adds fourteen tables in a fixed order. Each getter sets a different TableName, and
			// that matters: DataSet.Tables.Add throws when a table of the same name is already in
			// the set.
			var ds = new DataSet();
			ds.Tables.Add(this.GetScannedDataCell());
			ds.Tables.Add(this.GetGroup());
			ds.Tables.Add(this.GetCorrectGroup());
			ds.Tables.Add(this.GetImageFile());
			ds.Tables.Add(this.GetColumnError());
			ds.Tables.Add(this.GetColumnErrorOption());
			ds.Tables.Add(this.GetImageAdjustPoint());
			ds.Tables.Add(this.GetMarkCategory());
			ds.Tables.Add(this.GetMapMarkCategoryPart());
			ds.Tables.Add(this.GetPart());
			ds.Tables.Add(this.GetScannedDataPage());
			ds.Tables.Add(this.GetIsUsed());
			ds.Tables.Add(this.GetOptionValue());
			ds.Tables.Add(this.GetBarcodeValue());

			return ds;
		}

        /// <summary>
        /// 読み込み済みシートのセルに入力された値と状態を返す
        /// </summary>
        /// <returns>値と状態が入ったテーブル</returns>
        public DataTable GetScannedDataCell() {
            // Takes no arguments, so the template alone decides which cells are returned.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			// This is the same name that GetScannedDataCellByParentDataUnitID uses, so either
			// table fills the same slot in a DataSet.
			dt.TableName = "ScannedDataCell";

			return dt;
        }

        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetGroup() {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			// The name is Groups, plural, not the method's name.
			dt.TableName = "Groups";

			return dt;
        }

        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetCorrectGroup() {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			// Like the other parameterless getters, the selection is fixed entirely by the
			// template.
			dt.TableName = "CorrectGroup";

			return dt;
        }
        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetImageFile() {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			// GetImageFileByParentDataUnitID, its CA variant and GetAllImageFileByParentDataUnitID
			// use this same name too.
			dt.TableName = "ImageFile";

			return dt;
        }

        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetColumnError() {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			// Named ColumnError. The next method's ColumnErrorOption table stays separate, so both
			// can sit in one DataSet.
			dt.TableName = "ColumnError";

			return dt;
        }
        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetColumnErrorOption() {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			dt.TableName = "ColumnErrorOption";

			return dt;
        }

        /// <summary>
		/// 読み込んだマークシートに関する情報を返す
		/// </summary>
		/// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetColumnValueDictionary() {
            // None of the GetScannedDataSet methods in this class adds this table; it is fetched
            // on its own.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

            DataTable dt = base.Execute(query);
            dt.TableName = "ColumnValueDictionary";

            return dt;
        }

        /// <summary>
		/// 読み込んだマークシートに関する情報を返す
		/// </summary>
		/// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetColumnValueDictionaryValue() {
            // Same as GetColumnValueDictionary: the table is named, but no DataSet builder here
            // includes it.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

            DataTable dt = base.Execute(query);
            dt.TableName = "ColumnValueDictionaryValue";

            return dt;
        }


        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetConvertSetting() {
            // Another standalone table. The name ConvertSetting differs from StringConvertSetting,
            // which GetStringConvertSetting returns.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

            DataTable dt = base.Execute(query);
            dt.TableName = "ConvertSetting";

            return dt;
        }

        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetImageAdjustPoint() {
            // Fetches every stored image adjustment point; the template has no placeholder to
            // fill.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			dt.TableName = "ImageAdjustPoint";

			return dt;
        }
        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetMarkCategory() {
            // Shares its name MarkCategory with GetMarkCategoryByParentDataUnitID, so the two
            // cannot go into the same DataSet.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			dt.TableName = "MarkCategory";

			return dt;
        }
        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetMapMarkCategoryPart() {
            // Same pattern: a fixed template with a fixed table name.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			dt.TableName = "MapMarkCategoryPart";

			return dt;
        }
        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetPart() {
            // Named Part, which matches the per-unit variant.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			dt.TableName = "Part";

			return dt;
        }
        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetScannedDataPage() {
            // Last of the mark-sheet structure tables gathered by the parameterless
            // GetScannedDataSet.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			dt.TableName = "ScannedDataPage";

			return dt;
        }

        /// <summary>
        /// 指定シートの単位情報をデータテーブル形式で返す
        /// </summary>
        /// <param name="imageFileOrderNumbers">シート番号のリスト</param>
        /// <returns>単位内の情報が格納されたテーブル</returns>
        public DataTable GetUnitValue(int[] imageFileOrderNumbers) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// StringControler.ConcatStrings joins the sheet numbers with a comma separator, and
			// the result goes into {0}. The template decides how that list is used.
			query = string.Format(query, StringControler.ConcatStrings(",", imageFileOrderNumbers));

			DataTable dt = base.Execute(query);
			// GetUnitValue, GetUnitValueAll and GetUsedUnitValue all name their table UnitValue,
			// so at most one of them can go into a given DataSet.
			dt.TableName = "UnitValue";

			return dt;
		}

        public DataTable GetUnitValueAll() {
            // Same table name as GetUnitValue, but with no sheet filter argument at all.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			DataTable dt = base.Execute(query);
			dt.TableName = "UnitValue";

			return dt;
		}

		public DbDataReader GetUnitValueAll_Reader() {
			// Looks up the GetUnitValueAll template by literal key instead of this method's own
			// name, so both methods run the same text. The caller receives the open reader and is
			// responsible for disposing it.
			string query = this.xc.GetStringBy("GetUnitValueAll");
			return base.ExecuteReader(query);
		}

        /// <summary>
        /// 指定シートの単位情報をデータテーブル形式で返す
        /// </summary>
        /// <param name="imageFileOrderNumbers">シート番号のリスト</param>
        /// <returns>単位内の情報が格納されたテーブル</returns>
        public DataTable GetUsedUnitValue(int[] imageFileOrderNumbers) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Fills {0} with the joined sheet numbers exactly as GetUnitValue does, but uses its
            // own template.
            query = string.Format(query, StringControler.ConcatStrings(",", imageFileOrderNumbers));

            DataTable dt = base.Execute(query);
            dt.TableName = "UnitValue";

            return dt;
        }

        /// <summary>
        /// 読み込み済みのシートに含まれている単位の最大値をテーブル形式で返す
        /// </summary>
        /// <returns>単位内の情報が格納されたテーブル</returns>
        public DataTable GetUsedUnitMaxValue() {
            // Returns the table unnamed, unlike the neighbouring getters.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

            return base.Execute(query);
        }

        public DataTable GetUsedUnitMaxValue_answerSheet() {
            // A separate template keyed by this method's full name, including the _answerSheet
            // suffix.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

            return base.Execute(query);
        }

        /// <summary>
        /// 指定シートの単位情報をデータテーブル形式で返す
        /// </summary>
        /// <returns>単位内の情報が格納されたテーブル</returns>
        public DataTable GetIsUsed() {
            // Named IsUsed. Both GetScannedDataSet overloads include an IsUsed table.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			dt.TableName = "IsUsed";

			return dt;
        }
        /// <summary>
        /// 指定シートの単位情報をデータテーブル形式で返す
        /// </summary>
        /// <returns>単位内の情報が格納されたテーブル</returns>
        public DataTable GetOptionValue() {
            // Fills the OptionValue slot of the parameterless GetScannedDataSet.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			dt.TableName = "OptionValue";

			return dt;
        }

        public int SetConfirmedData(DataSet dataSet) {
			// Always returns 0, and discards whatever base.ExecuteScalar produces for the DataSet.
			// The return value therefore says nothing about the outcome.
			base.ExecuteScalar(dataSet);
			return 0;
        }

        public int SetConfirmedData(DataTable dataTable) {
            // The DataTable overload behaves the same way: it hands the table to the base and
            // returns 0.
            base.ExecuteScalar(dataTable);
            return 0;
        }


        /// <summary>
        /// 各テーブルの名前を返す
        /// </summary>
        /// <returns>データテーブル</returns>
        public DataTable GetTableName() {
            // Parameterless lookup whose result is named TableName.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

            DataTable dt = base.Execute(query);
            dt.TableName = "TableName";

            return dt;
        }
		/// <summary>
		/// 単位ID格納テーブルの最大のIDを返す
		/// </summary>
		/// <returns></returns>
		public int GetUnitValueIDMax() {
            // MAX over a table with no rows gives NULL, which arrives as DBNull and maps to 0
            // here. Any other value goes through Convert.ToInt32, which throws OverflowException
            // above int.MaxValue.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			object ret = base.ExecuteScalar(query);
			if(ret == DBNull.Value)
				return 0;
			return Convert.ToInt32(ret);
		}

        public int GetMarkAreaCount(int markCategoryID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // The category ID is the only placeholder, {0}.
            query = string.Format(query, markCategoryID);

            // No DBNull check here. Convert.ToInt32 returns 0 for a null reference but throws
            // InvalidCastException for DBNull.Value, so this relies on the template always
            // yielding a number.
            return Convert.ToInt32(base.ExecuteScalar(query));
        }

        public int GetMaxCategoryDigit(int markCategoryID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, markCategoryID);

            // A category with no matching rows yields DBNull, which becomes 0, the same as
            // GetMinCategoryDigit.
            object ret = base.ExecuteScalar(query);
            if(ret == DBNull.Value) {
                return 0;
            }
            else{
                return Convert.ToInt32(ret);
            }
        }

        public int GetMinCategoryDigit(int markCategoryID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, markCategoryID);

            // Mirrors GetMaxCategoryDigit with its own template. The DBNull-to-0 rule means 0 can
            // mean either "no rows" or a real minimum of 0.
            object ret = base.ExecuteScalar(query);
            if(ret == DBNull.Value) {
                return 0;
            }
            else {
                return Convert.ToInt32(ret);
            }
        }

        /// <summary>
        /// 読み込み済みシートのセルに入力された値と状態を返す
        /// 行と列を入れ替える
        /// </summary>
        /// <returns>値と状態が入ったテーブル</returns>
        public DataTable GetScannedDataCellTransposeRowColumn() {
            // Any transposing of rows and columns happens in the template; the C# side only names
            // the result.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			dt.TableName = "ScannedDataCellTransposeRowColumn";

			return dt;
        }

        /// <summary>
        /// 指定シートの単位情報をデータテーブル形式で返す
        /// </summary>
        /// <returns>単位内の情報が格納されたテーブル</returns>
        public DataTable GetBarcodeValue() {
            // Named BarcodeValue. It is the last table in both the parameterless and per-unit
            // DataSet builders.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

            DataTable dt = base.Execute(query);
            dt.TableName = "BarcodeValue";

            return dt;
        }

		/// <summary>
		/// 読み込み済みシートのセルに入力された値と状態を返す
		/// </summary>
		/// <returns>値と状態が入ったテーブル</returns>
		public DataSet GetScannedDataSet(long parentDataUnitID, string userSerialNumber = "", bool isMainUser = true, bool isFrameLess = false, bool isIndividual = false) {

			// Builds the same fourteen tables as the parameterless GetScannedDataSet, each
			// filtered by parentDataUnitID. The cell table switches to a per-scorer query when
			// userSerialNumber is given.
			var ds = new DataSet();
			ds.Tables.Add(this.GetScannedDataCellByParentDataUnitID(parentDataUnitID, userSerialNumber, isMainUser));
			ds.Tables.Add(this.GetGroupByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetCorrectGroupByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetImageFileByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetColumnErrorByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetColumnErrorOptionByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetImageAdjustPointByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetMarkCategoryByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetMapMarkCategoryPartByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetPartByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetScannedDataPageByParentDataUnitID(parentDataUnitID));
            ds.Tables.Add(this.GetIsUsedByParentDataUnitID(parentDataUnitID));
            ds.Tables.Add(this.GetOptionValueByParentDataUnitID(parentDataUnitID));
            ds.Tables.Add(this.GetBarcodeValueByParentDataUnitID(parentDataUnitID));

			// isIndividual is read only inside this block, so with isFrameLess false it has no
			// effect. Frameless with individual gives 18 tables, frameless alone gives 17, and
			// non-frameless gives 14.
			if(isFrameLess) {
				ds.Tables.Add(this.GetMapFrameLessPart(parentDataUnitID));
				ds.Tables.Add(this.GetFrameLessLockSheet(parentDataUnitID));
				ds.Tables.Add(this.GetFrameLessLockSheetImageFileByParentDataUnitID(parentDataUnitID));

                if(isIndividual) {
					// GetIndividualCellValue3 names its table IndividualCellValue, a name no other
					// table in this set uses.
					ds.Tables.Add(this.GetIndividualCellValue3(parentDataUnitID));
				}
			}

			return ds;
		}

		/// <summary>
		/// 読み込み済みのシートに関する情報をDataSet形式で返す
		/// </summary>
		/// <returns></returns>
		public DataSet GetScannedDataSetCA(long parentDataUnitID) {
			// Differs from GetScannedDataSet(long) in three ways. The image table comes from
			// GetImageFileByParentDataUnitIDCA, the cell table always uses the default per-unit
			// template, and no frameless or individual tables are added.
			var ds = new DataSet();
			ds.Tables.Add(this.GetScannedDataCellByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetGroupByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetCorrectGroupByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetImageFileByParentDataUnitIDCA(parentDataUnitID));
			ds.Tables.Add(this.GetColumnErrorByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetColumnErrorOptionByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetImageAdjustPointByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetMarkCategoryByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetMapMarkCategoryPartByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetPartByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetScannedDataPageByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetIsUsedByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetOptionValueByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetBarcodeValueByParentDataUnitID(parentDataUnitID));

			return ds;
		}

		/// <summary>
		/// 読み込み済みのシートに関する情報をDataSet形式で返す
		/// </summary>
		/// <returns></returns>
		public DataSet GetScannedDataSetPreInstall(long parentDataUnitID, string userSerialNumber = "", bool isMainUser = true, bool isFrameLess = false) {
			// Like GetScannedDataSet(long), but it uses the CA image query, has no isIndividual
			// option and always appends a CategoryScore table last. The result is 15 tables, or 18
			// when isFrameLess is true.
			var ds = new DataSet();
            ds.Tables.Add(this.GetScannedDataCellByParentDataUnitID(parentDataUnitID, userSerialNumber, isMainUser));
			ds.Tables.Add(this.GetGroupByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetCorrectGroupByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetImageFileByParentDataUnitIDCA(parentDataUnitID));
			ds.Tables.Add(this.GetColumnErrorByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetColumnErrorOptionByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetImageAdjustPointByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetMarkCategoryByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetMapMarkCategoryPartByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetPartByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetScannedDataPageByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetIsUsedByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetOptionValueByParentDataUnitID(parentDataUnitID));
			ds.Tables.Add(this.GetBarcodeValueByParentDataUnitID(parentDataUnitID));

			if(isFrameLess) {
				ds.Tables.Add(this.GetMapFrameLessPart(parentDataUnitID));
				ds.Tables.Add(this.GetFrameLessLockSheet(parentDataUnitID));
				ds.Tables.Add(this.GetFrameLessLockSheetImageFileByParentDataUnitID(parentDataUnitID));
			}

            ds.Tables.Add(this.GetCategoryScoreByParentDataUnitID(parentDataUnitID));

			return ds;
		}

        /// <summary>
        /// 読み込み済みシートのセルに入力された値と状態を返す
        /// </summary>
        /// <returns>値と状態が入ったテーブル</returns>
        public DataTable GetScannedDataCellByParentDataUnitID(long parentDataUnitID, string userSerialNumber = "", bool isMainUser = true) {
            string query;
            // A null or empty serial selects the default template, with only {0} filled. Otherwise
            // a main user gets the _ForMainUser template, and anyone else gets the _PP or plain
            // individual template depending on the PP license. isMainUser is ignored when the
            // serial is empty, so ("", false) still takes this first branch.
            if(String.IsNullOrEmpty(userSerialNumber)) {
                query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
                query = string.Format(query, parentDataUnitID);
            }
            else if(isMainUser) {
                query = xc.GetStringBy("GetIndividualCellValueByParentDataUnitID_ForMainUser");
                // The per-scorer templates take the unit ID in {0} and the serial number in {1}.
                query = string.Format(query, parentDataUnitID, userSerialNumber);
            }
            else {
                // This licence check runs on every call, so the choice of template can change
                // between calls if the licence state changes.
                if(LicenseForPP.IsLicenseForPP()) {
                    query = xc.GetStringBy("GetIndividualCellValueByParentDataUnitID_PP");
                }
                else {
                    query = xc.GetStringBy("GetIndividualCellValueByParentDataUnitID");
                }
                query = string.Format(query, parentDataUnitID, userSerialNumber);
            }

            DataTable dt = base.Execute(query);
			// Every branch names the table ScannedDataCell, so a DataSet sees the same name
			// whether the rows are shared or per scorer.
			dt.TableName = "ScannedDataCell";

			return dt;
        }

        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetGroupByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Only the parent unit ID fills the template; the remaining per-unit getters follow
            // the same one-placeholder pattern.
            query = string.Format(query, parentDataUnitID);

            DataTable dt = base.Execute(query);
            dt.TableName = "Groups";

            return dt;
        }

        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetCorrectGroupByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Named CorrectGroup, the same as the parameterless variant.
            query = string.Format(query, parentDataUnitID);

            DataTable dt = base.Execute(query);
            dt.TableName = "CorrectGroup";

            return dt;
        }
        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetImageFileByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Shares the ImageFile name with the CA and All variants, so only one of them can be
            // in a DataSet.
            query = string.Format(query, parentDataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "ImageFile";

			return dt;
        }

		public DataTable GetImageFileByParentDataUnitIDCA(long parentDataUnitID) {
			// Same shape and table name as GetImageFileByParentDataUnitID, but with its own
			// template key. GetScannedDataSetCA and GetScannedDataSetPreInstall use this one.
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, parentDataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "ImageFile";

			return dt;
		}

        public DataTable GetAllImageFileByParentDataUnitID(long parentDataUnitID) {
            // A third ImageFile query for the unit. No DataSet builder in this class uses it.
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, parentDataUnitID);
            DataTable dt = base.Execute(query);
            dt.TableName = "ImageFile";
            return dt;
        }

        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetColumnErrorByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Per-unit counterpart of GetColumnError.
            query = string.Format(query, parentDataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "ColumnError";

			return dt;
        }
        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetColumnErrorOptionByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Per-unit counterpart of GetColumnErrorOption.
            query = string.Format(query, parentDataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "ColumnErrorOption";

			return dt;
        }

        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetImageAdjustPointByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Each per-unit getter has its own template, so changing the filter for one table
            // leaves the others as they are.
            query = string.Format(query, parentDataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "ImageAdjustPoint";

			return dt;
        }
        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetMarkCategoryByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Named MarkCategory.
            query = string.Format(query, parentDataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "MarkCategory";

			return dt;
        }
        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetMapMarkCategoryPartByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Named MapMarkCategoryPart.
            query = string.Format(query, parentDataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "MapMarkCategoryPart";

			return dt;
        }
        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetPartByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Named Part.
            query = string.Format(query, parentDataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "Part";

			return dt;
        }
        /// <summary>
        /// 読み込んだマークシートに関する情報を返す
        /// </summary>
        /// <returns>グループの情報が入ったテーブル</returns>
        public DataTable GetScannedDataPageByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Named ScannedDataPage.
            query = string.Format(query, parentDataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "ScannedDataPage";

			return dt;
        }

        public DataTable GetUnitValueAllByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // The table is returned unnamed, unlike the other per-unit getters.
            query = string.Format(query, parentDataUnitID);
            return base.Execute(query);
        }

		public DbDataReader GetUnitValueAllByParentDataUnitID_Reader(long parentDataUnitID) {
			// Reuses the GetUnitValueAllByParentDataUnitID template by literal key. The caller
			// owns the returned reader and must dispose it.
			string query = this.xc.GetStringBy("GetUnitValueAllByParentDataUnitID");
			query = string.Format(query, parentDataUnitID);
			return base.ExecuteReader(query);
		}

        /// <summary>
        /// 読み込み済みのシートに含まれている単位の最大値をテーブル形式で返す
        /// </summary>
        /// <returns>単位内の情報が格納されたテーブル</returns>
        public DataTable GetUsedUnitMaxValueByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Also returned unnamed.
            query = string.Format(query, parentDataUnitID);
            return base.Execute(query);
        }

        /// <summary>
        /// 読み込み済みのシートに含まれている問題の状態をテーブル形式で返す
        /// </summary>
        /// <returns>問題の状態が格納されたテーブル</returns>
        public DataTable GetIsUsedByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Named IsUsed.
            query = string.Format(query, parentDataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "IsUsed";

			return dt;
        }
        /// <summary>
        /// 指定シートの単位情報をデータテーブル形式で返す
        /// </summary>
        /// <returns>単位内の情報が格納されたテーブル</returns>
        public DataTable GetOptionValueByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Named OptionValue.
            query = string.Format(query, parentDataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "OptionValue";

			return dt;
        }

        /// <summary>
        /// 指定シートの単位情報をデータテーブル形式で返す
        /// </summary>
        /// <returns>単位内の情報が格納されたテーブル</returns>
        public DataTable GetBarcodeValueByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Named BarcodeValue.
            query = string.Format(query, parentDataUnitID);

            DataTable dt = base.Execute(query);
            dt.TableName = "BarcodeValue";

            return dt;
        }

        /// <summary>
        /// 各フレームレスシートのロックシート情報を削除する
        /// </summary>
        /// <param name="dataUnitID">親データユニットのID</param>
        public void DeleteFrameLessLockSheet(long dataUnitID) {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // The unit ID goes into {0}. DeleteData calls this near its end, after the unit's
            // other rows are gone.
            query = string.Format(query, dataUnitID);

			base.ExecuteScalar(query);
		}

		/// <summary>
		/// 現在のデータの中のFrameLessLockSheetテーブルの最大のIDナンバーを返す
		/// </summary>
		/// <returns>現在利用されているFrameLessLockSheetテーブルの最大のIDナンバー</returns>
		public int GetFrameLessLockSheetMaxIdNumber() {
			// Delegates to GetMaxIdNumber on the ID column of FrameLessLockSheet, so an empty
			// table yields 0.
			return this.GetMaxIdNumber("ID", "FrameLessLockSheet");
		}

		/// <summary>
		/// FrameLessLockSheetテーブルを一時ユニットデータベースへ作成する
		/// </summary>
		public void CreateTableFrameLessLockSheet() {
            // Runs through ExecuteScalar, and any result it returns is ignored.
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			base.ExecuteScalar(query);
		}

		/// <summary>
		/// MapFrameLessPartテーブルを一時ユニットデータベースへ作成する
		/// </summary>
		public void CreateTableMapFrameLessPart() {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Runs through Execute instead of ExecuteScalar; the DataTable it returns is
			// discarded.
			base.Execute(query);
		}

        /// <summary>
        /// フレームレスシートのタブレットと紙の対応付けを取得
        /// </summary>
        public DataTable GetMapFrameLessPart(long parentid) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // parentid fills {0}. This table is added only when a DataSet builder has isFrameLess
            // set.
            query = string.Format(query, parentid);

			DataTable dt = base.Execute(query);
			dt.TableName = "MapFrameLessPart";

			return dt;
        }

        /// <summary>
        /// フレームレスシートのタブレットのロック情報を取得
        /// </summary>
        public DataTable GetFrameLessLockSheet(long dataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Named FrameLessLockSheet, the second of the three frameless tables.
            query = string.Format(query, dataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "FrameLessLockSheet";

			return dt;
        }

        /// <summary>
        /// 指定したテストに含まれる全てのフレームレスシートとシートイメージの紐付け情報を取得
        /// </summary>
        public DataTable GetFrameLessLockSheetImageFileByParentDataUnitID(long dataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, dataUnitID);

			DataTable dt = base.Execute(query);
			// Named FrameLessLockSheetImageFileAll rather than after the method.
			dt.TableName = "FrameLessLockSheetImageFileAll";

			return dt;
        }

        public void DeleteMapFrameLessPart(long parentid) {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // The unit ID fills {0}. The statement runs through Execute, so any rows it returns
            // are discarded.
            query = string.Format(query, parentid);

			base.Execute(query.ToString());
		}

		#region 個人採点データ

		/// <summary>
		/// 指定シートの単位情報をデータテーブル形式で返す
		/// </summary>
		/// <returns>単位内の情報が格納されたテーブル</returns>
		public DataTable GetCategoryScoreByParentDataUnitID(long dataUnitID) {
			// Named CategoryScore. Only GetScannedDataSetPreInstall includes it.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "CategoryScore";

			return dt;
		}


		/// <summary>
		/// テーブルの読みと指定されたidの最大のナンバーを返す
		/// </summary>
		/// <param name="idColumnName">id列の名前</param>
		/// <param name="tableName">テーブル名</param>
		/// <returns></returns>
		public int GetMaxIdNumber(string idColumnName, string tableName) {
			// Column and table names fill {0} and {1} as raw identifiers, so they must be valid
			// names exactly as written. For example, ("ImageFileOrderNumber", "ImageFile") targets
			// that column of ImageFile. An empty table yields DBNull, which becomes 0.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, idColumnName, tableName);

			object ret = base.ExecuteScalar(query);
			if(ret == DBNull.Value)
				return 0;
			return Convert.ToInt32(ret);
		}

		/// <summary>
		/// 現在のデータの中の画像ファイルの最大の値を返す
		/// </summary>
		/// <returns>現在利用されているSheetPageOrderNumberの最大値</returns>
		public int GetMaxSheetOrderNumber(long parentDataUnitID) {
			// Per-unit maximum. The DBNull-to-0 rule means a unit with no sheets reports 0.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, parentDataUnitID);

			object ret = base.ExecuteScalar(query);
			if(ret == DBNull.Value)
				return 0;
			return Convert.ToInt32(ret);
		}

		/// <summary>
		/// 現在のデータの中の画像ファイルの最大の値を返す
		/// </summary>
		/// <returns>現在利用されているImageFileOrderNumberの最大値</returns>
		public int GetImageFileMaxIdNumber() {
			// Thin wrapper that fixes the column and table passed to GetMaxIdNumber.
			return this.GetMaxIdNumber("ImageFileOrderNumber", "ImageFile");
		}

		/// <summary>
		/// 読み込み済みのシートの件数を返す
		/// </summary>
		/// <returns>件数</returns>
		public int GetReadCount() {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// A COUNT query gives 0 rather than NULL when nothing matches, so Convert.ToInt32 gets
			// a number here.
			var ret = base.ExecuteScalar(query);

			return Convert.ToInt32(ret);
		}

		/// <summary>
		/// ユニットの読み込み済みのシートの件数を返す
		/// </summary>
		/// <returns>件数</returns>
		public int GetReadCountByParentDataUnitID(long parentDataUnitID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Unit ID in {0}; the count comes back through the same Convert.ToInt32 path.
			query = string.Format(query, parentDataUnitID);
			var ret = base.ExecuteScalar(query);

			return Convert.ToInt32(ret);
		}

		/// <summary>
		///  ユニットの読み込み済みのシートの件数を返す(イメージファイルから取得)
		/// </summary>
		/// <returns>件数</returns>
		public int GetReadCountByParentDataUnitID_FromImageFile(long parentDataUnitID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// A separate template for the same kind of count, keyed by this method's name.
			query = string.Format(query, parentDataUnitID);
			var ret = base.ExecuteScalar(query);

			return Convert.ToInt32(ret);
		}

		/// <summary>
		/// ユニットの読み込み済みのシートの件数を返す(イメージファイルから取得)
		/// </summary>
		/// <returns>件数</returns>
		public int GetReadCountByParentDataUnitID_FromImageFile_Exam(long parentDataUnitID_Exam) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Takes the exam-level unit ID; otherwise it is identical in shape to the method
			// above.
			query = string.Format(query, parentDataUnitID_Exam);
			var ret = base.ExecuteScalar(query);

			return Convert.ToInt32(ret);
		}

		/// <summary>
		/// Removes one unit's data in three stages. First come the deletes that take dataUnitID,
		/// using the _SingleOption page, correct-group and column-error templates. Then come ten
		/// parameterless deletes whose scope is set entirely by their templates. Last come the
		/// frameless and administrator deletes, again by ID. Each step is a separate call, so an
		/// exception part way stops the sequence with the earlier deletes already done.
		/// </summary>
		public void DeleteData(long dataUnitID) {
			this.DeleteBarcodeValueByParentDataUnitID(dataUnitID);
			this.DeleteScannedDataPageByParentDataUnitID_SingleOption(dataUnitID);
			this.DeleteUseMonochromeByParentDataUnitID(dataUnitID);
			this.DeleteImageFileByParentDataUnitID(dataUnitID);
			this.DeleteCorrectGroupByParentDataUnitID_SingleOption(dataUnitID);
			this.DeleteColumnErrorByParentDataUnitID_SingleOption(dataUnitID);
			this.DeleteIsUsedByParentDataUnitID(dataUnitID);
			this.DeleteQUESTIONSCORERByParentDataUnitID(dataUnitID);
			this.DeleteOptionValueByParentDataUnitID(dataUnitID);

			// From here on the calls take no unit ID; whatever limits them is inside each
			// template.
			this.DeleteImageAdjustPoint();
			this.DeleteGroup();
			this.DeleteScannedDataCell();
			this.DeleteIndividualCellValueGroup();
			this.DeleteMarkCategory();
			this.DeleteUnitValue();
			this.DeleteBarcodeValue();
			this.DeleteMapMarkCategoryPart();
			this.DeletePart();
			this.DeleteColumnErrorOption();
			// DeleteImageFileData and DeleteDataNotImageFileTable have no equivalent of these last
			// three steps.
			this.DeleteMapFrameLessPart(dataUnitID);
			this.DeleteFrameLessLockSheet(dataUnitID);
			this.DeleteIndividualCellValueAdministratorByParentDataUnitID(dataUnitID);
		}

		/// <summary>
		/// A narrower sweep. Only the page and image-file deletes take the unit ID, followed by the
		/// same ten parameterless deletes as DeleteData. Barcode-by-unit, monochrome, IsUsed,
		/// option-value, question-scorer, frameless and administrator rows are not touched.
		/// </summary>
		public void DeleteImageFileData(long dataUnitID) {
			this.DeleteScannedDataPageByParentDataUnitID_SingleOption(dataUnitID);
			this.DeleteImageFileByParentDataUnitID(dataUnitID);

			this.DeleteImageAdjustPoint();
			this.DeleteGroup();
			this.DeleteScannedDataCell();
			this.DeleteIndividualCellValueGroup();
			this.DeleteMarkCategory();
			this.DeleteUnitValue();
			this.DeleteBarcodeValue();
			this.DeleteMapMarkCategoryPart();
			this.DeletePart();
			this.DeleteColumnErrorOption();
		}

		/// <summary>
		/// Leaves ImageFile rows in place. The per-unit steps use the page, correct-group and
		/// column-error templates without the _SingleOption suffix, then the same ten parameterless
		/// deletes run.
		/// </summary>
		public void DeleteDataNotImageFileTable(long dataUnitID) {
			this.DeleteScannedDataPageByParentDataUnitID(dataUnitID);
			this.DeleteCorrectGroupByParentDataUnitID(dataUnitID);
			this.DeleteColumnErrorByParentDataUnitID(dataUnitID);
			this.DeleteIsUsedByParentDataUnitID(dataUnitID);
			this.DeleteOptionValueByParentDataUnitID(dataUnitID);

			this.DeleteImageAdjustPoint();
			this.DeleteGroup();
			this.DeleteScannedDataCell();
			this.DeleteIndividualCellValueGroup();
			this.DeleteMarkCategory();
			this.DeleteUnitValue();
			this.DeleteBarcodeValue();
			this.DeleteMapMarkCategoryPart();
			this.DeletePart();
			this.DeleteColumnErrorOption();
		}

		/// <summary>
		/// Used only by DeleteDataNotImageFileTable. DeleteData and DeleteImageFileData use the
		/// _SingleOption template below instead.
		/// </summary>
		private void DeleteScannedDataPageByParentDataUnitID(long dataUnitID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			base.ExecuteScalar(query);
		}

		/// <summary>
		/// A separate template key from the method above, even though both take the same single
		/// unit ID.
		/// </summary>
		private void DeleteScannedDataPageByParentDataUnitID_SingleOption(long dataUnitID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			base.ExecuteScalar(query);
		}

		/// <summary>
		/// イメージファイルテーブルを削除する。
		/// </summary>
		private void DeleteImageFileByParentDataUnitID(long dataUnitID) {
			// The unit ID goes into {0}. DeleteData and DeleteImageFileData both call this, and
			// DeleteDataNotImageFileTable does not.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			base.ExecuteScalar(query);
		}

        /// <summary>
        /// Non-_SingleOption variant, reached only from DeleteDataNotImageFileTable.
        /// </summary>
        private void DeleteCorrectGroupByParentDataUnitID(long dataUnitID) {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, dataUnitID);

            base.ExecuteScalar(query);
        }

        /// <summary>
        /// _SingleOption variant, reached only from DeleteData.
        /// </summary>
        private void DeleteCorrectGroupByParentDataUnitID_SingleOption(long dataUnitID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			base.ExecuteScalar(query);
		}

        /// <summary>
        /// Non-_SingleOption variant, reached only from DeleteDataNotImageFileTable.
        /// </summary>
        private void DeleteColumnErrorByParentDataUnitID(long dataUnitID) {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, dataUnitID);

			base.ExecuteScalar(query);
        }

        /// <summary>
        /// _SingleOption variant, reached only from DeleteData.
        /// </summary>
        private void DeleteColumnErrorByParentDataUnitID_SingleOption(long dataUnitID) {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, dataUnitID);

			base.ExecuteScalar(query);
        }

        /// <summary>
        /// Called by both DeleteData and DeleteDataNotImageFileTable.
        /// </summary>
        private void DeleteIsUsedByParentDataUnitID(long dataUnitID) {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, dataUnitID);

			base.ExecuteScalar(query);
        }

        /// <summary>
        /// Called by both DeleteData and DeleteDataNotImageFileTable.
        /// </summary>
        private void DeleteOptionValueByParentDataUnitID(long dataUnitID) {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, dataUnitID);

			base.ExecuteScalar(query);

		}

		/// <summary>
		/// Per-unit barcode delete, called only from DeleteData. The parameterless
		/// DeleteBarcodeValue also runs later in all three delete sequences.
		/// </summary>
		private void DeleteBarcodeValueByParentDataUnitID(long dataUnitID) {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, dataUnitID);

			base.ExecuteScalar(query);

		}

		/// <summary>
		/// OptionValueに記録された問題得点を削除する。
		/// </summary>
		private void DeleteQUESTIONSCORERByParentDataUnitID(long dataUnitID) {
            // Called only from DeleteData, before the option values themselves are removed.
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, dataUnitID);

			base.ExecuteScalar(query);
        }

		/// <summary>
		/// モノクロ画像使用の情報を削除する。
		/// </summary>
		private void DeleteUseMonochromeByParentDataUnitID(long dataUnitID) {
			// Called only from DeleteData, second in its sequence.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			base.ExecuteScalar(query);
		}

		/// <summary>
		/// 位置補正テーブルを削除する
		/// </summary>
		private void DeleteImageAdjustPoint() {
            // Takes no unit ID, so every condition lives in the template. The same holds for the
            // parameterless deletes that follow.
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			base.ExecuteScalar(query);
        }

        /// <summary>
        /// グループテーブルを削除する
        /// </summary>
        private void DeleteGroup() {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			base.ExecuteScalar(query);
        }

        /// <summary>
        /// First of the cell-level removals in each sweep; DeleteIndividualCellValueGroup runs
        /// right after it.
        /// </summary>
        private void DeleteScannedDataCell() {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			base.ExecuteScalar(query);
        }

        private void DeleteMarkCategory() {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			base.ExecuteScalar(query);
        }

        private void DeleteUnitValue() {
            // One of the ten shared deletes, run by DeleteData, DeleteImageFileData and
            // DeleteDataNotImageFileTable alike.
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			base.ExecuteScalar(query);
        }

        /// <summary>
        /// バーコードテーブルを削除する
        /// </summary>
        private void DeleteBarcodeValue() {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			base.ExecuteScalar(query);
        }

        private void DeleteMapMarkCategoryPart() {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			base.ExecuteScalar(query);
		}

		private void DeletePart() {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			base.ExecuteScalar(query);
		}

		/// <summary>
		/// エラーオプションのテーブルを削除する
		/// </summary>
		private void DeleteColumnErrorOption() {
            // Always the last of the ten parameterless deletes in each delete sequence.
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			base.ExecuteScalar(query);
        }

        public DataTable GetCorrctAnswerImageFileByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, parentDataUnitID);

            DataTable dt = base.Execute(query);
            // Named CorrctAnswerImageFile, spelled exactly as the method name spells it.
            dt.TableName = "CorrctAnswerImageFile";

            return dt;
        }
        #endregion

        private long InsertOptionValue(long attribute, long targetID, string optionName, string optionValue) {
            // Doubles the quotes in the value before formatting; optionName is placed as given. A
            // null optionValue makes Replace throw NullReferenceException, so an empty value has
            // to be passed as "", as the root record in CommitStringConvertSetting does.
            optionValue = optionValue.Replace("'", "''");

            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, attribute, targetID, optionName, optionValue);

			// Returns whatever ExecuteInsertQuery reports for the new row.
			// CommitStringConvertSetting uses that number as the targetID of child records, which
			// chains the settings into a tree.
			return base.ExecuteInsertQuery(query);
        }
        #region 文字変換の保存

        /// <summary>
        /// 文字変換の設定を取得
        /// </summary>
        public DataTable GetStringConvertSetting() {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			// Named StringConvertSetting. The per-unit variant below uses a different name.
			dt.TableName = "StringConvertSetting";

			return dt;
        }

        /// <summary>
        /// 文字変換の設定を取得
        /// </summary>
        public DataTable GetStringConvertSettingByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, parentDataUnitID);

			DataTable dt = base.Execute(query);
			// This name matches GetCorrctAnswerImageFileByParentDataUnitID's table, so the two
			// cannot share a DataSet.
			dt.TableName = "CorrctAnswerImageFile";

			return dt;
        }

        /// <summary>
        /// 文字変換の設定情報を削除する
        /// </summary>
        public void DeleteStringConvertSetting() {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Runs through Execute, and the returned table is discarded.
			// CommitStringConvertSetting calls this before rewriting.
			base.Execute(query);
		}

		/// <summary>
		/// 文字変換の設定情報を削除する
		/// </summary>
		public void DeleteStringConvertSettingByParentDataUnitID(long parentDataUnitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, parentDataUnitID);
            
			// Clears only the unit's settings, which lets the per-unit commit overload rewrite one
			// unit without touching the rest.
			base.Execute(query);
		}

		/// <summary>
		/// 文字変換の設定情報を保存する
		/// </summary>
		/// <param name="dt"></param>
		public void CommitStringConvertSetting(DataTable dt) {
			// Runs only when at least one row is Added, Modified or Deleted. A table whose rows
			// are all Unchanged, or an empty table, writes nothing.
			if(dt.AsEnumerable().Any(r => r.RowState != DataRowState.Unchanged)) {
				// Existing settings are removed first and then rewritten in full from dt, so what
				// remains is the table's current non-deleted rows.
				this.DeleteStringConvertSetting();

				// Root record: attribute 0, target 0, value "". The ID it returns becomes the
				// parent of every OrderNumber record below.
				long idNum1 = this.InsertOptionValue(0L, 0L, "StringConvertSetting", "");

				foreach(DataRow row in dt.Rows) {
					// Deleted rows stay in dt.Rows until AcceptChanges, and reading Field on them
					// would throw, so they are skipped here.
					if(row.RowState == DataRowState.Deleted)
						continue;

					// The order number is the row's index in dt.Rows, which still counts deleted
					// rows. With rows 0, 1 and 2 and row 1 deleted, the stored numbers are "0" and
					// "2". The next three records hang under this OrderNumber record's ID with
					// attribute 256.
					long idNum2 = this.InsertOptionValue(256L, idNum1, "OrderNumber", dt.Rows.IndexOf(row).ToString());
					// Field<string> returns null for a DBNull cell, and InsertOptionValue then
					// throws, so ColumnName, StartDigit and PatternName must hold text. idNum3 to
					// idNum5 are not used again in this overload.
					long idNum3 = this.InsertOptionValue(256L, idNum2, "ColumnName", row.Field<string>("ColumnName"));
					long idNum4 = this.InsertOptionValue(256L, idNum2, "StartDigit", row.Field<string>("StartDigit"));
					long idNum5 = this.InsertOptionValue(256L, idNum2, "PatternName", row.Field<string>("PatternName"));
				}
			}
		}

		/// <summary>
		/// 文字変換の設定情報を保存する
		/// </summary>
		public void CommitStringConvertSetting(DataTable dt, long parentDataUnitID) {
			if(dt.AsEnumerable().Any(r => r.RowState != DataRowState.Unchanged)) {
				// Deletes only this unit's settings before rewriting. The new root also gets a
				// ParentDataUnitID child; unit 42 stores "42".
				this.DeleteStringConvertSettingByParentDataUnitID(parentDataUnitID);

				var idNum1 = this.InsertOptionValue(0L, 0L, "StringConvertSetting", "");
				this.InsertOptionValue(256L, idNum1, "ParentDataUnitID", parentDataUnitID.ToString());

				foreach(DataRow row in dt.Rows) {
					if(row.RowState == DataRowState.Deleted)
						continue;

					// Same order-number rule as the single-table overload: the index counts
					// deleted rows, so gaps are possible.
					var idNum2 = this.InsertOptionValue(256L, idNum1, "OrderNumber", dt.Rows.IndexOf(row).ToString());
					var idNum3 = this.InsertOptionValue(256L, idNum2, "ColumnName", row.Field<string>("ColumnName"));
					var idNum4 = this.InsertOptionValue(256L, idNum2, "StartDigit", row.Field<string>("StartDigit"));
					var idNum5 = this.InsertOptionValue(256L, idNum2, "PatternName", row.Field<string>("PatternName"));

					// Every OrderNumber, ColumnName, StartDigit and PatternName record gets its
					// own ParentDataUnitID child, so each live row writes eight records in all.
					this.InsertOptionValue(256L, idNum2, "ParentDataUnitID", parentDataUnitID.ToString());
					this.InsertOptionValue(256L, idNum3, "ParentDataUnitID", parentDataUnitID.ToString());
					this.InsertOptionValue(256L, idNum4, "ParentDataUnitID", parentDataUnitID.ToString());
					this.InsertOptionValue(256L, idNum5, "ParentDataUnitID", parentDataUnitID.ToString());
				}
			}
		}

		/// <summary>
		/// 指定した文字変換パターンが使われている数を返す
		/// </summary>
		/// <param name="patternName">パターンの名前</param>
		/// <returns></returns>
		public int GetCountStringConvertPatternUsed(string patternName) {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// The pattern name is quote-escaped. int.Parse on the scalar's text throws
			// FormatException when the text is not an integer, and a null scalar throws
			// NullReferenceException at ToString.
			query = string.Format(query, EscapeQuote(patternName));

			return int.Parse(base.ExecuteScalar(query).ToString());
		} 
		#endregion

        #region 個別採点者用テーブル
		public DataTable GetDataFolderUserDt() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			// Named DATAFOLDERUSER, in capitals, matching the table name passed to GetMaxIdNumber.
			dt.TableName = "DATAFOLDERUSER";

			return dt;
		}

		public DataTable GetDataFolderUserOptionDt() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			// Named DATAFOLDERUSEROPTION.
			dt.TableName = "DATAFOLDERUSEROPTION";

			return dt;
		}

		public long GetMaxDataFolderUserID() {
			// The int from GetMaxIdNumber widens to long; an empty table gives 0.
			return this.GetMaxIdNumber("DATAFOLDERUSERID", "DATAFOLDERUSER");
		}

		public void UpdateDataFolderUser(DataTable dt) {
			// Passes the whole table to base.ExecuteScalar(DataTable), which decides how its rows
			// are written. The same applies to the other Update*(DataTable) methods.
			base.ExecuteScalar(dt);
		}

		public void UpdateDataFolderUserOption(DataTable dt) {
			base.ExecuteScalar(dt);
		}

		public long GetDataFolderUserID(string licenseCode) {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, licenseCode);

			// The cast unboxes, so the scalar must be a boxed Int64. A boxed Int32 throws
			// InvalidCastException, and a null result throws NullReferenceException. The licence
			// code goes into {0} as given.
			return (long)base.ExecuteScalar(query);
		}

		public void UpdateImageFile(long newScannedDataPageID, long oldScannedDataPageID, long pageNumber) {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Placeholders in order: {0} new page ID, {1} old page ID, {2} page number.
			query = string.Format(query, newScannedDataPageID, oldScannedDataPageID, pageNumber);

			base.ExecuteNonQuery(query);
		}

        public DataTable GetWorkingUserDt() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			// Named WORKINGUSER. GetWorkingUserOnlineDt reads the parallel WORKINGUSERONLINE
			// table.
			dt.TableName = "WORKINGUSER";

			return dt;
		}

        public DataTable GetWorkingUserOnlineDt() {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

            DataTable dt = base.Execute(query);
            // Named WORKINGUSERONLINE.
            dt.TableName = "WORKINGUSERONLINE";

            return dt;
        }

		public DataTable GetWorkingUserJoinDataFolderUserDt() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // The joined result is returned unnamed, as are the two join queries below.
            return base.Execute(query);
		}

        public DataTable GetOnlineWorkingUserJoinDataFolderUserDt() {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            return base.Execute(query);
        }

		public DataTable GetWorkingUserJoinDataFolderUserDtDistinct() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            return base.Execute(query);
		}

		public long GetMaxWorkingUserID() {
			// Max ID over WORKINGUSERID; an empty table gives 0.
			return this.GetMaxIdNumber("WORKINGUSERID", "WORKINGUSER");
		}

        public long GetMaxOnlineWorkingUserID() {
            // Same column name as the offline table, but read from WORKINGUSERONLINE.
            return this.GetMaxIdNumber("WORKINGUSERID", "WORKINGUSERONLINE");
        }

		public void UpdateWorkingUser(DataTable dt) {
			// Writes go through base.ExecuteScalar(DataTable).
			base.ExecuteScalar(dt);
		}

        public void UpdateWorkingUserOnline(DataTable dt) {
            base.ExecuteScalar(dt);
        }

        public void CreateQUESTIONSCORERTABLE() {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Table creation goes through ExecuteScalar here. Later create methods use
			// ExecuteNonQuery.
			base.ExecuteScalar(query);
		}

		public void CreateTableDATAFOLDERUSER() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			base.ExecuteScalar(query);
		}

		public void CreateTableDATAFOLDERUSEROPTION() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			base.ExecuteScalar(query);
		}

        public DataTable getQuestionTable(long dataunitID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // The unit ID fills {0}; the result is returned unnamed.
            query = string.Format(query, dataunitID);
            return base.Execute(query);
        }

		public void CreateTableWORKINGUSER() {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			base.ExecuteScalar(query);
		}

        public void CreateTableWORKINGUSERONLINE() {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            base.ExecuteScalar(query);
        }
        #endregion

		public DataTable GetJoinedScannedDataCell() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			DataTable dt = base.Execute(query);
			// Named JOINED_SCANNEDDATACELL.
			dt.TableName = "JOINED_SCANNEDDATACELL";

			return dt;
		}

		/// <summary>
		/// パブリックメソッドを公開
		/// </summary>
		public void ExecuteNonQuery(string query) {
			// Public pass-through that lets code outside this class run any SQL text. The methods
			// below that call this.ExecuteNonQuery arrive here and are then forwarded to the base.
			base.ExecuteNonQuery(query);
		}

		/// <summary>
		/// パブリックメソッドを公開
		/// </summary>
		public void ExecuteNonQuerys(IEnumerable<string> querys) {
			// Forwards the whole batch to base.ExecuteNonQueries. InsertUseMonochromeImages calls
			// the base method directly with the same kind of list.
			base.ExecuteNonQueries(querys);
		}

		/// <summary>
		/// 指定したテストIDに関する、ScannedDataCellとIndividualCellValueテーブルの採点状況をクリアする
		/// </summary>
		/// <param name="testID"></param>
		public void ClearScoringResult(long testID) {
			// The test ID goes into {0}. The statement runs through the public wrapper above.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, testID);

			this.ExecuteNonQuery(query);
		}

		/// <summary>
		/// 個人採点の解答状態を一時的に保存しておくテーブルを作成する
		/// </summary>
		public void CreateIndividualCellValueTable() {
			// Also called from the constructor when isAppStartUpOrSaveFolderChange is true.
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			this.ExecuteNonQuery(query);
		}

		public string MakeQuery_InsertCellValue(long imageFileOrderNumber, long groupID, string cellValue, long cellState) {
			// Returns the filled SQL without running it, so the text can be collected and passed
			// to ExecuteNonQuerys. cellValue has its quotes doubled; the numbers go in as their
			// default text.
			string query = this.xc.GetStringBy("InsertCellValue");

			return string.Format(query, imageFileOrderNumber, groupID, EscapeQuote(cellValue), cellState);
		}

		public string MakeQuery_InsertIndividualCellValue(string userSerialNumber, long imageFileOrderNumber, long groupID, string cellValue, long cellState, string note, bool merged, bool adopted) {
			// userSerialNumber, cellValue and note are quote-escaped. merged and adopted become
			// "True" or "False" through bool.ToString, so the template has to store or compare
			// them in that form.
			string query = this.xc.GetStringBy("InsertIndividualCellValue");

			return string.Format(query, EscapeQuote(userSerialNumber), imageFileOrderNumber, groupID, EscapeQuote(cellValue), cellState, EscapeQuote(note), merged.ToString(), adopted.ToString());
		}

		public string MakeQuery_InsertOrReplaceCellValue(long imageFileOrderNumber, long groupID, string cellValue, long cellState) {
			// Same argument order as MakeQuery_InsertCellValue, but a different template key.
			string query = this.xc.GetStringBy("InsertOrReplaceCellValue");

			return string.Format(query, imageFileOrderNumber, groupID, EscapeQuote(cellValue), cellState);
		}

		public string MakeQuery_InsertOrReplaceIndividualCellValue(string userSerialNumber, long imageFileOrderNumber, long groupID, string cellValue, long cellState, string note, bool merged, bool adopted) {
			// Same placeholders as MakeQuery_InsertIndividualCellValue, with the
			// InsertOrReplaceIndividualCellValue template.
			string query = this.xc.GetStringBy("InsertOrReplaceIndividualCellValue");

			return string.Format(query, EscapeQuote(userSerialNumber), imageFileOrderNumber, groupID, EscapeQuote(cellValue), cellState, EscapeQuote(note), merged.ToString(), adopted.ToString());
		}

        public string MakeQuery_InsertOrReplaceIndividualCellValue(string userSerialNumber, long imageFileOrderNumber, long groupID, string cellValue, long cellState, string note) {
            // The six-argument overload uses the InsertOrReplaceIndividualCellValue2 template,
            // which receives no merged or adopted values.
            string query = this.xc.GetStringBy("InsertOrReplaceIndividualCellValue2");

            return string.Format(query, EscapeQuote(userSerialNumber), imageFileOrderNumber, groupID, EscapeQuote(cellValue), cellState, EscapeQuote(note));
        }

		/// <summary>
		/// 最終採点者のデータを削除する
		/// </summary>
		public void DeleteIndividualCellValue(long scorerID, long imageFileOrderNumber, long groupID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Placeholders in order: {0} scorer ID, {1} image order number, {2} group ID.
			query = string.Format(query, scorerID, imageFileOrderNumber, groupID);

			this.ExecuteNonQuery(query);
		}

		/// <summary>
		/// 最終採点者のデータを削除する
		/// </summary>
		public void DeleteIndividualCellValueGroup() {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// No arguments. The three delete sequences above run this right after
			// DeleteScannedDataCell.
			this.ExecuteNonQuery(query);
		}

		/// <summary>
		/// 最終採点者のデータを削除する
		/// </summary>
		public void DeleteIndividualCellValueAdministratorByParentDataUnitID(long dataunitID) {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // The unit ID goes into {0}. DeleteData calls this as its last step.
            query = string.Format(query, dataunitID);
			this.ExecuteNonQuery(query);
		}

		/// <summary>
		/// 回収物(スキャン結果)が所属する全てのデータユニットから、指定したマークに関する情報とマーク状態を返す
		/// </summary>
		public DataTable GetIndividualCellValue(long dataUnitID) {
			string query;
			// With the PP licence the _PP template is used; both templates take only the unit ID.
			if(LicenseForPP.IsLicenseForPP()) {
				query = this.xc.GetStringBy("GetIndividualCellValue_PP");
			}
			else {
				query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			}
			query = string.Format(query, dataUnitID);

			DataTable dt = base.Execute(query);
			// Named IndividualCellValue, as are GetIndividualCellValue2 and 3 and
			// GetOnlineIndividualCellValue2.
			dt.TableName = "IndividualCellValue";

			return dt;
		}

        public bool ExistIndividualCellValue(string userSerialNumber, long imageFileOrderNumber, long groupID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, userSerialNumber, imageFileOrderNumber, groupID);
            // Any count above zero means at least one matching row exists.
            int count = Convert.ToInt32(base.ExecuteScalar(query));

            return count > 0;
        }

        public Dictionary<st_seriNum_imgOrder_grpID, int> ExistIndividualCellValue2(long dataUnitID) {
			// Builds a set-like dictionary in which every row adds a new key object with value 0.
			// Columns are read by position, so the template must return serial, image order number
			// and group ID in that order.
			var query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			var dt = new Dictionary<st_seriNum_imgOrder_grpID, int>();
			using (var dr = base.ExecuteReader2(query)) {
				while(dr.Read()) {
					var key = new st_seriNum_imgOrder_grpID();
					key.UserSerialNumber = dr[0].ToString();
					key.ImageFileOrderNumber = Convert.ToInt64(dr[1]);
					key.GroupID = Convert.ToInt64(dr[2]);

					dt.Add(key, 0);
				}
				dr.Close();
			}

			return dt;
		}

        public Dictionary<string, int> ExistIndividualCellValue2_StringKey(long dataUnitID) {
            // Uses the same template as ExistIndividualCellValue2, but the key is the three
            // columns joined with commas. Serial A7, image 12 and group 305 give "A7,12,305". A
            // repeated triple makes Add throw ArgumentException.
            var query = xc.GetStringBy("ExistIndividualCellValue2");
            query = string.Format(query, dataUnitID);

            var dt = new Dictionary<string, int>();
            using(var dr = base.ExecuteReader2(query)) {
                while(dr.Read()) {
                    var key = string.Join(",", new string[]{ dr[0].ToString(), dr[1].ToString(), dr[2].ToString() });
                    dt.Add(key, 0);
                }
                dr.Close();
            }
            return dt;
        }

		/// <summary>
		/// IndividualCellValueを再取得
		/// </summary>
		/// <param name="userSerialNumber"></param>
		/// <param name="imageFileOrderNumber"></param>
		/// <param name="groupID"></param>
		/// <returns></returns>
		public bool ExistIndividualCellValue_TransactionNotCommit(string userSerialNumber, long imageFileOrderNumber, long groupID) {
			// Uses the same template as ExistIndividualCellValue, run through
			// base.ExecuteScalar_TransactionNotCommit instead of ExecuteScalar.
			var query = xc.GetStringBy("ExistIndividualCellValue");
			query = string.Format(query, userSerialNumber, imageFileOrderNumber, groupID);
			var count = Convert.ToInt32(base.ExecuteScalar_TransactionNotCommit(query));

			return count > 0;
		}

        /// <summary>
        /// 回収物(スキャン結果)が所属する全てのデータユニットから、指定したマークに関する情報とマーク状態を返す
        /// </summary>
        public DataTable GetIndividualCellValue2(long dataUnitID, string userSerialNumber) {
			string query;
			// The licence picks the _PP template. Both receive the unit ID in {0} and the serial
			// in {1}.
			if(LicenseForPP.IsLicenseForPP()) {
				query = this.xc.GetStringBy("GetIndividualCellValue2_PP");
			}
			else {
                query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            }
            query = string.Format(query, dataUnitID, userSerialNumber);

            DataTable dt = base.Execute(query);
            dt.TableName = "IndividualCellValue";

            return dt;
        }

		public DataTable GetIndividualCellValue3(long dataUnitID) {
			// No licence branch, unlike GetIndividualCellValue and GetIndividualCellValue2.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			DataTable dt = base.Execute(query);
			dt.TableName = "IndividualCellValue";

			return dt;
		}


		/// <summary>
		/// 最終採点結果を返す
		/// </summary>
		public DataTable GetIndividualCellValueAdministrator(long dataUnitID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			DataTable dt = base.Execute(query);
			// Named IndividualCellValue_Administrator, so it can sit beside an IndividualCellValue
			// table.
			dt.TableName = "IndividualCellValue_Administrator";

			return dt;
		}

		public void UpdateIndividualCellValueAdministrator(DataTable dt) {
			// The table goes to base.ExecuteScalar(DataTable) as a whole.
			base.ExecuteScalar(dt);
		}

		/// <summary>
		/// 個人採点の解答状態を一時的に保存しておくテーブル
		/// </summary>
		public void CreateTableIndividualCellValueAdministrator() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			// Creates the table that GetIndividualCellValueAdministrator reads and
			// UpdateIndividualCellValueAdministrator writes.
			this.ExecuteNonQuery(query);
		}

		#region オンライン採点関連


		/// <summary>
		/// 個人別採点データを返す。採点者(自分を除く)の変更箇所のみを返す。
		/// オンライン採点のみ利用される。
		/// </summary>
		/// <returns></returns>
		public DataTable GetChangedScannedDataCell_forOnlineDistributedScoring() {
			// No arguments; the rows returned are decided by the template alone.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			return base.Execute(query);
		}

		public DataTable GetOnlineIndividualCellValue2(long dataUnitID, string userSerialNumber) {
			string query;
			// Online counterpart of GetIndividualCellValue2, with the same licence switch and
			// placeholders.
			if(LicenseForPP.IsLicenseForPP()) {
				query = this.xc.GetStringBy("GetOnlineIndividualCellValue2_PP");
			}
			else {
				query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			}
			query = string.Format(query, dataUnitID, userSerialNumber);

			DataTable dt = base.Execute(query);
			dt.TableName = "IndividualCellValue";

			return dt;
		}
		#endregion

		#region オプション抽象化対応


		public DataTable GetDataunitOption(string whereStr) {
			// whereStr is appended verbatim after " WHERE " and followed by " ORDER BY
			// DATAUNITOPTIONID". The template must therefore end where a WHERE clause can follow,
			// and whereStr must be a complete condition.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query += " WHERE ";
			query += whereStr;
			query += " ORDER BY DATAUNITOPTIONID";
			return this.Execute(query);
		}

		public string GetDataunitOptionValue(string whereStr) {
			var ret = "";
			var query = this.xc.GetStringBy("GetDataunitOption");	// 共有DBからオプションを取得するときは[GetDataunitOption]を使用するので注意
			query += " WHERE ";
			query += whereStr;
			query += " ORDER BY DATAUNITOPTIONID";
			// Reads every matching row and keeps column 3 of the last one. Because of the ORDER
			// BY, that is the row with the highest DATAUNITOPTIONID; with IDs 4 and 9, the value
			// comes from 9. No match leaves "".
			using(var reader = base.ExecuteReader(query)) {
				while(reader.Read()) {
					ret = reader[3].ToString();
				}
			}
			return ret;
		}

		#endregion

		#region 設定保持テーブル用メソッド
		/// <summary>
		/// 未登録状態の回答が存在するかを返す
		/// </summary>
		/// <param name="dataUnitID"></param>
		/// <returns></returns>
		public bool ExistNotMergedValue(long dataUnitID) {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			// Any count above zero means true.
			return Convert.ToInt64(this.ExecuteScalar(query)) > 0;
		}

		/// <summary>
		/// 採点対象となっているgroupIDを再取得
		/// </summary>
		/// <param name="dataUnitID"></param>
		/// <returns></returns>
		public List<long> GetGroupIDList_ScoringQuestion(long dataUnitID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			var ret = new List<long>();
			// Each row's first column becomes a long. ConnectionClose runs only after the using
			// block has disposed the reader.
			using(var reader = this.ExecuteReader(query)) {
				while(reader.Read()) {
					ret.Add(Convert.ToInt64(reader[0]));
				}
			}

			this.ConnectionClose();

			return ret;
		}

		/// <summary>
		/// 回収物の場所を更新する際、それに伴いオプション情報も更新がかかるので、
		/// オプション情報を更新をする
		/// </summary>
		/// <param name="oldParentID"></param>
		/// <param name="sheetType"></param>
		/// <param name="newParentID"></param>
		public void UpdateOptionValueToParentIDAndSheetType(long oldParentID, string sheetType, long newParentID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Placeholders in order: {0} old parent ID, {1} sheet type, {2} new parent ID. The
			// other sheet-type update methods in this region use the same order.
			query = string.Format(query, oldParentID, sheetType, newParentID);

			this.ExecuteNonQuery(query);
		}

		public void UpdateOptionValueToParentID(long oldParentID, long imageFileOrderNumber, long newParentID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// The image order number takes {1}, where the sheet-type variants put the type.
			query = string.Format(query, oldParentID, imageFileOrderNumber, newParentID);

			this.ExecuteNonQuery(query);
		}

		public void UpdateOptionValueToParentID_SubjectValue(long oldParentID, string sheetType, long newParentID, string subjectValue) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// The _SubjectValue variants add subjectValue as {3} after the same three arguments.
			query = string.Format(query, oldParentID, sheetType, newParentID, subjectValue);

			this.ExecuteNonQuery(query);
		}
		/// <summary>
		/// 回収物の場所を更新する際、それに伴いオプション情報も更新がかかるので、
		/// オプション情報を更新をする
		/// </summary>
		/// <param name="oldParentID"></param>
		/// <param name="sheetType"></param>
		/// <param name="newParentID"></param>
		public void UpdateOptionValueThreShold(long oldParentID, string sheetType, long newParentID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Same argument order as UpdateOptionValueToParentIDAndSheetType, with the threshold
			// template.
			query = string.Format(query, oldParentID, sheetType, newParentID);

			this.ExecuteNonQuery(query);
		}

		public void UpdateOptionValueThreShold_SubjectValue(long oldParentID, string sheetType, long newParentID, string subjectValue) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Threshold update with subjectValue in {3}.
			query = string.Format(query, oldParentID, sheetType, newParentID, subjectValue);

			this.ExecuteNonQuery(query);
		}

		public void UpdateOptionValueThreSholdToImageFileOrderNumber(long oldParentID, long ImageFileOrderNumber, long newParentID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Image-order variant: {0} old parent, {1} image order number, {2} new parent.
			query = string.Format(query, oldParentID, ImageFileOrderNumber, newParentID);

			this.ExecuteNonQuery(query);
		}

		/// <summary>
		/// 回収物の場所を更新する際、それに伴いオプション情報も更新がかかるので、
		/// オプション情報を更新をする
		/// </summary>
		/// <param name="oldParentID"></param>
		/// <param name="sheetType"></param>
		/// <param name="newParentID"></param>
		public void UpdateOptionValueThreSholdAnyType(long oldParentID, string sheetType, long newParentID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Same three placeholders, using the AnyType threshold template.
			query = string.Format(query, oldParentID, sheetType, newParentID);

			this.ExecuteNonQuery(query);
		}

		public void UpdateOptionValueThreSholdAnyType_SubjectValue(long oldParentID, string sheetType, long newParentID, string subjectValue) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// AnyType threshold with subjectValue in {3}.
			query = string.Format(query, oldParentID, sheetType, newParentID, subjectValue);

			this.ExecuteNonQuery(query);
		}

		public void UpdateOptionValueThreSholdAnyTypeToImageFileOrderNumber(long oldParentID, long ImageOrderNumber, long newParentID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// AnyType threshold keyed by image order number in {1}.
			query = string.Format(query, oldParentID, ImageOrderNumber, newParentID);

			this.ExecuteNonQuery(query);
		}

		/// <summary>
		/// 回収物の場所を更新する際、それに伴いオプション情報も更新がかかるので、
		/// オプション情報を更新をする
		/// </summary>
		/// <param name="oldParentID"></param>
		/// <param name="sheetType"></param>
		/// <param name="newParentID"></param>
		public void UpdateOptionValueToUnitValue(long oldParentID, string sheetType, long newParentID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Unit-value counterpart with the same {0} to {2} order.
			query = string.Format(query, oldParentID, sheetType, newParentID);

			this.ExecuteNonQuery(query);
		}

		public void UpdateOptionValueToUnitValue_subjectValue(long oldParentID, string sheetType, long newParentID, string subjectValue) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Unit-value update with subjectValue in {3}.
			query = string.Format(query, oldParentID, sheetType, newParentID, subjectValue);

			this.ExecuteNonQuery(query);
		}

		public void UpdateOptionValueToUnitValueToImageFileOrderNumber(long oldParentID, long ImageOrderNumber, long newParentID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Unit-value update keyed by image order number in {1}.
			query = string.Format(query, oldParentID, ImageOrderNumber, newParentID);

			this.ExecuteNonQuery(query);
		}

		/// <summary>
		/// オプション情報を挿入する。挿入先のIDは既に存在していることを前提とする
		/// </summary>
		public void InsertOptionValueTargetExist(long Attribute, long targetID, string optionName, string optionValue) {
			// Quotes are doubled inline rather than with EscapeQuote, so a null value throws
			// NullReferenceException instead of passing through.
			optionValue = optionValue.Replace("'", "''");

			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Placeholders in order: {0} attribute, {1} target ID, {2} option name, {3} escaped
			// value.
			query = string.Format(query, Attribute, targetID, optionName, optionValue);

			this.ExecuteNonQuery(query);
		}

		/// <summary>
		/// Both overloads share the method name and so the same template. Here it is filled once
		/// per row with that row's attribute, targetID and optionName and the shared value. The
		/// results are appended back to back into one string, so each filled template must be a
		/// complete statement that can directly follow another.
		/// </summary>
		public void InsertOptionValueTargetExist(DataTable optionTable, string optionValue) {
			optionValue = optionValue.Replace("'", "''");

			var baseQuery = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			string query = "";
			foreach(DataRow row in optionTable.Rows) {
				query += string.Format(baseQuery, row["attribute"], row["targetID"], row["optionName"], optionValue);
			}
			// A table with no rows leaves the string empty, and nothing is executed.
			if(query == "") return;

			this.ExecuteNonQuery(query);
		}

		public DataTable GetOptionValueFromScannedDataPage(string optionValue, string sheetType) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			// {0} takes the option value and {1} the sheet type; the next two methods use the same
			// pair.
			query = string.Format(query, optionValue, sheetType);

			return this.Execute(query);
		}

		public DataTable GetOptionValueFromCorrectGroup(string optionValue, string sheetType) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			// Same two placeholders, read against the correct-group template.
			query = string.Format(query, optionValue, sheetType);

			return this.Execute(query);
		}

		public DataTable GetOptionValueFromColumnError(string optionValue, string sheetType) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			// Same two placeholders, read against the column-error template.
			query = string.Format(query, optionValue, sheetType);

			return this.Execute(query);
		}

		public DataTable GetImageFile_SubjectValue(long oldParentID, string sheetType, string subjectValue) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Placeholders in order: {0} old parent ID, {1} sheet type, {2} subject value.
			query = string.Format(query, oldParentID, sheetType, subjectValue);

			return this.Execute(query);
		}

		public int GetsheetOrderNumberMax(long parentID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, parentID);
            object o = base.ExecuteScalar(query);
            // A unit with no sheets yields DBNull, which becomes 0.
            if(o == DBNull.Value) return 0;
            return Convert.ToInt32(o);
        }

		public void UpdateImageFileSheetOrderNumber(long updateSheetOrderNumber, long imageFileOrderNumber) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// {0} takes the new sheet order number and {1} picks the image row.
			query = string.Format(query, updateSheetOrderNumber, imageFileOrderNumber);

			this.ExecuteNonQuery(query);
		}

		public void UpdateImageFileName(string fileName, long imageFileOrderNumber) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// The file name is quote-escaped into {0}; the image order number goes into {1}.
			query = string.Format(query, EscapeQuote(fileName), imageFileOrderNumber);

			this.ExecuteNonQuery(query);
		}

		public void UpdateImageOriginalFileName(string originalFileName, long imageFileOrderNumber) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Same shape as UpdateImageFileName, applied to the original file name.
			query = string.Format(query, EscapeQuote(originalFileName), imageFileOrderNumber);

			this.ExecuteNonQuery(query);
		}

		public void UpdateImageFileScannedDataPageID(long sheetPageID, long imageFileOrderNumber) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// {0} takes the new page ID and {1} the image order number.
			query = string.Format(query, sheetPageID, imageFileOrderNumber);

			this.ExecuteNonQuery(query);
		}

		public void UpdateImageFileScannedDataPageIDFromPageNumber(long testID, long pageNumber, long scannedDataPageID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Placeholders in order: {0} test ID, {1} page number, {2} scanned data page ID.
			query = string.Format(query, testID, pageNumber, scannedDataPageID);

			this.ExecuteNonQuery(query);
		}

		/// <summary>
		/// GroupIDの変更に伴ってScannedDataCellも更新する
		/// </summary>
		public void UpdateScannedDataCell_GroupID(long newGroupID, long imageFileOrderNumber, long oldGroupID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Placeholders in order: {0} new group ID, {1} image order number, {2} old group ID.
			query = string.Format(query, newGroupID, imageFileOrderNumber, oldGroupID);

			this.ExecuteNonQuery(query);
		}

		/// <summary>
		/// GroupIDの変更に伴ってScannedDataCellも更新する
		/// </summary>
		public void UpdateScannedDataCell_GroupID_many(DataRow[] groupsRows, long imageFileOrderNumber, DataRow[] scannedDataCellRows, string columnName = "groupID") {
			// Pairs rows by position: the new ID is groupsRows[i][columnName] and the old ID is
			// scannedDataCellRows[i][columnName]. Both are unboxed with (long), so the column must
			// hold Int64 values. groupsRows needs at least as many entries as scannedDataCellRows,
			// or the index throws. With the default "groupID", old groups 12 and 13 paired with
			// new groups 40 and 41 add two statements to one batch.
			var query = this.xc.GetStringBy("UpdateScannedDataCell_GroupID");

			var buf = "";
			for(var i = 0; i < scannedDataCellRows.Count(); i++) {
				buf += string.Format(query, (long)groupsRows[i][columnName], imageFileOrderNumber, (long)scannedDataCellRows[i][columnName]);
			}

			// An empty scannedDataCellRows array still calls ExecuteNonQuery, passing an empty
			// string.
			this.ExecuteNonQuery(buf);
		}

		/// <summary>
		/// グループ名を変更する
		/// </summary>
		public void UpdateGruopName(string newGroupName, long GroupID, string oldGroupName) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Both names are quote-escaped. The old name goes into {2}, alongside the group ID in
			// {1}.
			query = string.Format(query, EscapeQuote(newGroupName), GroupID, EscapeQuote(oldGroupName));

			this.ExecuteNonQuery(query);
		}
		#endregion

		#region モノクロ画像使用テーブル
		/// <summary>
		/// モノクロ画像使用テーブルを作成する
		/// </summary>
		public void CreateTableUseMonochromeImage() {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			// Creates the table that the monochrome methods below read and write.
			this.ExecuteNonQuery(query);
		}

		/// <summary>
		/// モノクロ画像使用テーブルを取得する
		/// </summary>
		public DataTable GetUseMonochromeImageTable(long parentID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, parentID);

			DataTable dt = base.Execute(query);
			// Named UseMonochromeImage.
			dt.TableName = "UseMonochromeImage";

			return dt;
		}

		/// <summary>
		/// モノクロを使用したいグループをテーブルに登録する
		/// </summary>
		public void InsertUseMonochromeImage(long imageFileOrderNumber, long groupID, bool isUsed, bool isLight) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// isUsed and isLight become "True" or "False" through bool.ToString.
			query = string.Format(query, imageFileOrderNumber, groupID, isUsed.ToString(), isLight.ToString());

			this.ExecuteNonQuery(query);
		}

		/// <summary>
		/// モノクロを使用したいグループをテーブルに登録する(複数)
		/// </summary>
		public void InsertUseMonochromeImages(IList<long> imageFileOrderNumberList, IList<long> groupIDList, IList<bool> isUsedList, IList<bool> isLightList) {
			// The four lists are parallel: index i of each describes one row. The loop runs to
			// imageFileOrderNumberList.Count, so the other three lists must be at least that long.
			// Each row gets its own statement, and all of them go to base.ExecuteNonQueries as one
			// list.
			var queryList = new List<string>();
			for(int i = 0; i < imageFileOrderNumberList.Count; i++) {
				// Reuses the single-row InsertUseMonochromeImage template by literal key, so both
				// methods write the same statement shape.
				var query = this.xc.GetStringBy("InsertUseMonochromeImage");
				query = string.Format(query,
					imageFileOrderNumberList[i],
					groupIDList[i],
					isUsedList[i].ToString(),
					isLightList[i].ToString()
				);

				queryList.Add(query);
			}

			base.ExecuteNonQueries(queryList);
		}

		/// <summary>
		/// モノクロを使用したいグループを更新する
		/// </summary>
		public void UpdateUseMonochromeImage(long imageFileOrderNumber, long groupID, bool isUsed) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Only isUsed is updated. isLight keeps its stored value as far as this call's
			// arguments go.
			query = string.Format(query, imageFileOrderNumber, groupID, isUsed.ToString());

			this.ExecuteNonQuery(query);
		}

        public void DeleteUseMonochromeImage(long parentID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // The parent ID goes into {0}.
            query = string.Format(query, parentID);

            this.ExecuteNonQuery(query);
        }
		#endregion

		#region 親子テスト関連

		/// <summary>
		/// 指定された試験へ紐づく成績データのうち、「親テスト回収読取用データ」と「分割」が
		/// 記録されたデータを返す
		/// </summary>
		/// <param name="examID">指定する試験ID</param>
		public DataTable GetTestData_IsReadSheet(long examID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// The exam ID goes into {0}; the result is unnamed.
			query = string.Format(query, examID);

			return base.Execute(query);
		}

		/// <summary>
		/// 指定された試験へ紐づく成績データのうち、
		/// 「親テスト回収読取用データ」と「分割」が
		/// 記録されたデータを返す
		/// </summary>
		/// <param name="lstTestId">指定するテストIDのリスト</param>
		public DataTable GetTestData_IsReadSheet_FromTestId(List<long> lstTestId) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// string.Join turns IDs 3, 5 and 8 into "3,5,8" in {0}. An empty list places an empty
			// string there.
			query = string.Format(query, string.Join(",", lstTestId));

			return base.Execute(query);
		}

		/// <summary>
		/// 指定された試験へ紐づく成績データのうち、
		/// 「親テスト回収読取用データ」と「分割」が
		/// 記録されたデータを返す
		/// </summary>
		/// <param name="lstTestId">指定するテストIDのリスト</param>
		public DataTable GetTestData_IsReadSheet_FromTestId_Multi(List<long> lstTestId) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Same joining as GetTestData_IsReadSheet_FromTestId, with a separate template key.
			query = string.Format(query, string.Join(",", lstTestId));

			return base.Execute(query);
		}

		/// <summary>
		/// 指定された親試験の子にあたるデータを取得する
		/// In句を使用し、子となるDataUnitIDが複数ヒットするため
		/// </summary>
		/// <param name="dataunitID_exam">指定する親試験のID</param>
		/// <returns></returns>
		public DataTable GetChildrenTest_SubjectValue(long dataunitID_exam) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// A single exam-level ID fills {0}. The summary notes that the template can match
			// several child units.
			query = string.Format(query, dataunitID_exam);

			return base.Execute(query);
		}

		#endregion

		#region オフライン用

		public void DeleteDataUnit_forOfflineDistributedScoring(IList<long> withoutDataUnitID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// The IDs are joined with commas into {0}; [4, 9] gives "4,9".
			query = string.Format(query, string.Join(",", withoutDataUnitID));

			this.ExecuteNonQuery(query);
		}

		public long GetParentDataUnitID_forOfflineDistributedScoring(long dataUnitID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			// DBNull returns -1 here, whereas the max-number helpers in this class return 0.
			var ret = base.ExecuteScalar(query);
			if(ret == DBNull.Value)
				return -1;
			return Convert.ToInt64(ret);
		}

		public void CreateOfflineDistributedScoringDataInfoTable() {
			// Creates the info table that the two Insert methods and
			// GetOfflineDistributedScoringDataInfo use.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			this.ExecuteNonQuery(query);
		}

		public void InsertOfflineDistributedScoringDataInfo_MainOutput(string mainUserLicenceCode, string subUserLicenceCode, string subUserID, string subUserName, string mainUserOutputDate) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// The two licence codes, the sub-user ID and the sub-user name have their quotes
			// doubled inline, and a null among them throws NullReferenceException. The output date
			// goes into {4} as given.
			query = string.Format(query, mainUserLicenceCode.Replace("'", "''"), subUserLicenceCode.Replace("'", "''"), subUserID.Replace("'", "''"), subUserName.Replace("'", "''"), mainUserOutputDate);

			this.ExecuteNonQuery(query);
		}

		public void InsertOfflineDistributedScoringDataInfo_SubOutput(string subUserOutputDate) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Only the sub-user output date is filled, in {0}.
			query = string.Format(query, subUserOutputDate);

			this.ExecuteNonQuery(query);
		}

		public DataTable GetOfflineDistributedScoringDataInfo() {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			// The table is returned unnamed.
			return base.Execute(query);
		}

		public bool ExistTableOfflineDistributedScoringDataInfo() {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			// Any count above zero is taken as the table existing.
			return Convert.ToInt32(base.ExecuteScalar(query)) > 0;
		}


		/// <summary>
		/// 個人別採点データ保存用テーブル作成
		/// </summary>
		public void CreateCopyTable_ScannedDataCell() {
			// One of four create-copy methods, each keyed by its own name, for the offline and
			// online cell and individual-value copies.
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			this.ExecuteNonQuery(query);
		}

		public void CreateCopyTable_IndividualCellValue() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			this.ExecuteNonQuery(query);
		}

		public void CreateCopyTable_OnlineScoringScannedDataCell() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			this.ExecuteNonQuery(query);
		}

		public void CreateCopyTable_OnlineScoringIndividualCellValue() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			this.ExecuteNonQuery(query);
		}

		/// <summary>
		/// 個人別採点データを返す。採点者(自分を除く)の変更箇所のみを返す。
		/// </summary>
		/// <returns></returns>
		public DataTable GetChangedScannedDataCell_forOfflineDistributedScoring() {
			// Offline counterpart of GetChangedScannedDataCell_forOnlineDistributedScoring.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			return base.Execute(query);
		}

		public DataTable GetChangedIndividualCellValue_forOfflineDistributedScoring() {
			// Returns the changed individual cell values for the offline flow, unnamed.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			return base.Execute(query);
		}

		public DataTable GetChangedIndividualCellValue_forOnlineDistributedScoring() {
			// Online flow version, unnamed.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			return base.Execute(query);
		}

		public void UpdateScannedDataCell_forOnlineDistributedScoring_TransactionNotCommit(string cellValue, long cellState, long imageFileOrderNumber, long groupID) {
			// Looks up the UpdateScannedDataCell_forOnlineDistributedScoring template by literal
			// key, then runs it through base.ExecuteNonQuery_TransactionNotCommit.
			var query = this.xc.GetStringBy("UpdateScannedDataCell_forOnlineDistributedScoring");
			query = string.Format(query, EscapeQuote(cellValue), cellState, imageFileOrderNumber, groupID);

			base.ExecuteNonQuery_TransactionNotCommit(query);
		}

		public void UpdateIndividualDataCell_forOnlineDistributedScoring_TransactionNotCommit(string cellValue, long cellState, string note, string merged, string adopted, long imageFileOrderNumber, long groupID, string userSerialNumber) {
			var query = this.xc.GetStringBy("UpdateIndividualDataCell_forOnlineDistributedScoring");
			// The update template takes the value fields first and the row key last: {5} image,
			// {6} group, {7} serial. merged and adopted arrive as strings and are quote-escaped,
			// unlike the bool arguments of the MakeQuery methods.
			query = string.Format(query, EscapeQuote(cellValue), cellState, EscapeQuote(note), EscapeQuote(merged), EscapeQuote(adopted), imageFileOrderNumber, groupID, EscapeQuote(userSerialNumber));

			base.ExecuteNonQuery_TransactionNotCommit(query);
		}

		public void InsertIndividualDataCell_forOnlineDistributedScoring_TransactionNotCommit(string cellValue, long cellState, string note, string merged, string adopted, long imageFileOrderNumber, long groupID, string userSerialNumber) {
			var query = this.xc.GetStringBy("InsertIndividualDataCell_forOnlineDistributedScoring");
			// The insert template takes the key first: {0} serial, {1} image, {2} group, followed
			// by value, state, note, merged and adopted.
			query = string.Format(query, EscapeQuote(userSerialNumber), imageFileOrderNumber, groupID, EscapeQuote(cellValue), cellState, EscapeQuote(note), EscapeQuote(merged), EscapeQuote(adopted));

			base.ExecuteNonQuery_TransactionNotCommit(query);
		}

		public void UpdateScannedDataCell_forOfflineDistributedScoring(string cellValue, long cellState, long imageFileOrderNumber, long groupID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Update order: {0} value, {1} state, {2} image, {3} group.
			query = string.Format(query, EscapeQuote(cellValue), cellState, imageFileOrderNumber, groupID);

			base.ExecuteNonQuery(query);
		}

		public void InsertScannedDataCell_forOfflineDistributedScoring(string cellValue, long cellState, long imageFileOrderNumber, long groupID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// The insert puts image and group in {0} and {1} and the value in {2}, the reverse of
			// the update's order.
			query = string.Format(query, imageFileOrderNumber, groupID, EscapeQuote(cellValue), cellState);

			base.ExecuteNonQuery(query);
		}

		public void UpdateScannedDataCell_forOfflineDistributedScoring_TransactionNotCommit(string cellValue, long cellState, long imageFileOrderNumber, long groupID) {
			// Same template as UpdateScannedDataCell_forOfflineDistributedScoring, run through the
			// transaction-not-commit path.
			var query = this.xc.GetStringBy("UpdateScannedDataCell_forOfflineDistributedScoring");
			query = string.Format(query, EscapeQuote(cellValue), cellState, imageFileOrderNumber, groupID);

			base.ExecuteNonQuery_TransactionNotCommit(query);
		}

		public void InsertScannedDataCell_forOfflineDistributedScoring_TransactionNotCommit(string cellValue, long cellState, long imageFileOrderNumber, long groupID) {
			// Same template and argument order as
			// InsertScannedDataCell_forOfflineDistributedScoring.
			var query = this.xc.GetStringBy("InsertScannedDataCell_forOfflineDistributedScoring");
			query = string.Format(query, imageFileOrderNumber, groupID, EscapeQuote(cellValue), cellState);

			base.ExecuteNonQuery_TransactionNotCommit(query);
		}

		public void UpdateIndividualDataCell_forOfflineDistributedScoring_TransactionNotCommit(string cellValue, long cellState, string note, string merged, string adopted, long imageFileOrderNumber, long groupID, string userSerialNumber) {
			// Offline update with the same eight-placeholder order as the online update.
			var query = this.xc.GetStringBy("UpdateIndividualDataCell_forOfflineDistributedScoring");
			query = string.Format(query, EscapeQuote(cellValue), cellState, EscapeQuote(note), EscapeQuote(merged), EscapeQuote(adopted), imageFileOrderNumber, groupID, EscapeQuote(userSerialNumber));

			base.ExecuteNonQuery_TransactionNotCommit(query);
		}

		public void InsertIndividualDataCell_forOfflineDistributedScoring_TransactionNotCommit(string cellValue, long cellState, string note, string merged, string adopted, long imageFileOrderNumber, long groupID, string userSerialNumber) {
			// Offline insert with the key-first order of the online insert.
			var query = this.xc.GetStringBy("InsertIndividualDataCell_forOfflineDistributedScoring");
			query = string.Format(query, EscapeQuote(userSerialNumber), imageFileOrderNumber, groupID, EscapeQuote(cellValue), cellState, EscapeQuote(note), EscapeQuote(merged), EscapeQuote(adopted));

			base.ExecuteNonQuery_TransactionNotCommit(query);
		}

		public bool ExistNotScoringScannedDataCell_forOfflineDistributedScoring(long dataUnitID, string serialNumber) {
			string query;
			// With the PP licence the _PP template is used. Both take the unit ID in {0} and the
			// serial in {1}.
			if(LicenseForPP.IsLicenseForPP()) {
				query = this.xc.GetStringBy("ExistNotScoringScannedDataCell_forOfflineDistributedScoring_PP");
			}
			else {
				query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			}
			query = string.Format(query, dataUnitID, serialNumber);

			// Returns true as soon as the reader yields one row, and false when there are no rows.
			// The using block disposes the reader on return.
			using(var dr = base.ExecuteReader(query)) {
				return dr.Read();
			}
		}

		public bool ExistNotScoringScannedDataCell_forOfflineDistributedScoring_IndividualCellValue(long dataUnitID, string serialNumber) {
			string query;
			if(LicenseForPP.IsLicenseForPP()) {
				// Same licence switch and placeholders as the method above, against the
				// IndividualCellValue templates.
				query = this.xc.GetStringBy("ExistNotScoringScannedDataCell_forOfflineDistributedScoring_PP_IndividualCellValue");
			}
			else {
				query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			}
			query = string.Format(query, dataUnitID, serialNumber);

			using(var dr = base.ExecuteReader(query)) {
				return dr.Read();
			}
		}

		public List<long> GetTestIDList() {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			var ret = new List<long>();
			// Each row's first column becomes a long. The using block disposes the reader, and no
			// ConnectionClose follows.
			using(var dr = base.ExecuteReader(query)) {
				while(dr.Read()) {
					ret.Add(Convert.ToInt64(dr[0]));
				}
			}

			return ret;
		}



		public void EXISTSDropOnlineScannedDataCellCopy() {
			// Takes no arguments; the template alone decides what is removed.
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			this.ExecuteNonQuery(query);
		}

		public void EXISTSDropOnlineIndividualCellValueCopy() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			this.ExecuteNonQuery(query);
		}

		public DataTable GetAdministratorLicense() {
			string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			// The table is returned unnamed.
			DataTable dt = base.Execute(query);

			return dt;
		}

        public int GetCountIndividualCellValue(string userSerialNumber, long imageFileOrderNumber, long groupID) {
            string query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Placeholders in order: {0} serial, {1} image order number, {2} group ID.
            query = string.Format(query, userSerialNumber, imageFileOrderNumber, groupID);

            return Convert.ToInt32(base.ExecuteScalar(query));
        }

        /// <summary>
        /// Only the first row is read, and columns are looked up by name: ImageFileOrderNumber,
        /// groupID and cellValue. With no row, both outputs are 0 and the result is "".
        /// ConnectionClose runs after the reader is disposed.
        /// </summary>
        public string GetCellValue2(long dataUnitID, long sheetOrderNumber, string displayName, out long imageOrderNumber, out long groupID) {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            query = string.Format(query, dataUnitID, sheetOrderNumber, displayName);

            string ret;
            using(var dr = this.ExecuteReader(query)) {
                if(dr.Read()) {
                    imageOrderNumber = Convert.ToInt64(dr["ImageFileOrderNumber"]);
                    groupID = Convert.ToInt64(dr["groupID"]);
                    ret = dr["cellValue"].ToString();
                }
                else {
                    ret = "";
                    imageOrderNumber = 0;
                    groupID = 0;
                }
                dr.Close();
            }

            this.ConnectionClose();

            return ret;
        }

        /// <summary>
        /// Same template and outputs as GetCellValue2, but read through ExecuteReader2 and without
        /// the ConnectionClose call.
        /// </summary>
        public string GetCellValue2_TransactionNotCommit(long dataUnitID, long sheetOrderNumber, string displayName, out long imageOrderNumber, out long groupID) {
            var query = this.xc.GetStringBy("GetCellValue2");
            query = string.Format(query, dataUnitID, sheetOrderNumber, displayName);

            string ret;
            using(var dr = this.ExecuteReader2(query)) {
                if(dr.Read()) {
                    imageOrderNumber = Convert.ToInt64(dr["ImageFileOrderNumber"]);
                    groupID = Convert.ToInt64(dr["groupID"]);
                    ret = dr["cellValue"].ToString();
                }
                else {
                    ret = "";
                    imageOrderNumber = 0;
                    groupID = 0;
                }
                dr.Close();
            }

            return ret;
        }


        /// <summary>
        /// Runs the view-creation template for one unit through
        /// ExecuteNonQuery_TransactionNotCommit. GetCellValue2_FromView_TransactionNotCommit takes
        /// no unit ID, and GetCellValue2_DeleteView takes the same ID as this method.
        /// </summary>
        public void GetCellValue2_CreateView(long dataUnitID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			base.ExecuteNonQuery_TransactionNotCommit(query);
		}

		/// <summary>
		/// Columns are read by position, so the template must return image order number, group ID
		/// and cell value in that order. GetCellValue2 reads the same fields by name.
		/// </summary>
		public string GetCellValue2_FromView_TransactionNotCommit(long sheetOrderNumber, string displayName, out long imageOrderNumber, out long groupID) {
            var query = this.xc.GetStringBy("GetCellValue2_FromView");
            query = string.Format(query, sheetOrderNumber, displayName);
            string ret;
            using(var dr = this.ExecuteReader2(query)) {
				if(dr.Read()) {
					// Only the three indexer reads are timed; the conversions run after Stop.
					ScannedDataDAO.cellValueReadStopwatch.Start();

					var imageOrderNumberField = dr[0];
					var groupIDField = dr[1];
					var cellValueField = dr[2];

					ScannedDataDAO.cellValueReadStopwatch.Stop();

					imageOrderNumber = Convert.ToInt64(imageOrderNumberField);
					groupID = Convert.ToInt64(groupIDField);
					ret = cellValueField.ToString();
				}
				else {
					ret = "";
					imageOrderNumber = 0;
					groupID = 0;
				}
				dr.Close();
			}

			return ret;
		}

		public void GetCellValue2_DeleteView(long dataUnitID) {
			// The unit ID goes into {0} and the statement runs on the transaction-not-commit path,
			// the same as the creating method.
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			base.ExecuteNonQuery_TransactionNotCommit(query);
		}

        /// <summary>
        /// Plain holder of a sheet order number and a display name, used as the key type of
        /// GetCellValue3's dictionary. The parameterless constructor starts it at 0 and "".
        /// </summary>
        public class DictKey {
            public long SheetOrderNumber;
            public string DisplayName;

            public DictKey() {
                SheetOrderNumber = 0;
                DisplayName = string.Empty;
            }

            public DictKey(long sheetOrderNumber, string displayName) {
                SheetOrderNumber = sheetOrderNumber;
                DisplayName = displayName;
            }

        }

        /// <summary>
        /// Plain holder of one cell's image order number, group ID, value and state, used as the
        /// value type of GetCellValue3 and GetCellValue_StringKey.
        /// </summary>
        public class DictValue {
            public long ImageFileOrderNumber;
            public long GroupID;
            public string CellValue;
            public int CellState;
            public DictValue() {
                ImageFileOrderNumber = 0;
                GroupID = 0;
                CellValue = string.Empty;
                CellState = 0;
            }
            public DictValue(long imageFileOrderNumber, long groupID, string cellValue, int cellState) {
                ImageFileOrderNumber = imageFileOrderNumber;
                GroupID = groupID;
                CellValue = cellValue;
                CellState = cellState;
            }
        }

        /// <summary>
        /// Plain holder of serial, image order number and group ID, used as the key type returned
        /// by ExistIndividualCellValue2.
        /// </summary>
        public class st_seriNum_imgOrder_grpID {
            public string UserSerialNumber;
            public long ImageFileOrderNumber;
            public long GroupID;
            public st_seriNum_imgOrder_grpID() {
                UserSerialNumber = string.Empty;
                ImageFileOrderNumber = 0;
                GroupID = 0;
            }

            public st_seriNum_imgOrder_grpID(string userSerialNumber, long imageFileOrderNumber, long groupID) {
                UserSerialNumber = userSerialNumber;
                ImageFileOrderNumber = imageFileOrderNumber;
                GroupID = groupID;
            }

        }

        public Dictionary<DictKey, DictValue> GetCellValue3(long dataUnitID) {
            // Uses the GetCellValue3 template, as GetCellValue_StringKey and GetCellValue4 also
            // do.
            var query = this.xc.GetStringBy("GetCellValue3");
            query = string.Format(query, dataUnitID);

            var dt = new Dictionary<DictKey, DictValue>();
            using(var dr = this.ExecuteReader2(query)) {
                while(dr.Read()) {
                    // Rows with a DBNull cellState are skipped. Every other row gives one entry
                    // keyed by sheet order number and display name.
                    if(dr["cellState"] != System.DBNull.Value) {
                        var key = new DictKey(
                            Convert.ToInt64(dr["sheetOrderNumber"]),
                            dr["displayName"].ToString()
                        );

                        var value = new DictValue(
                            Convert.ToInt64(dr["ImageFileOrderNumber"]),
                            Convert.ToInt64(dr["groupID"]),
                            dr["cellValue"].ToString(),
                            Convert.ToInt32(dr["cellState"])
                        );
                        dt.Add(key, value);
                    }
                }
                dr.Close();
            }
            return dt;
        }

        public Dictionary<string, DictValue> GetCellValue_StringKey(long dataUnitID) {
            // Same template and row filter as GetCellValue3; only the key type differs.
            var query = this.xc.GetStringBy("GetCellValue3");
            query = string.Format(query, dataUnitID);

            var dt = new Dictionary<string, DictValue>();
            using(var dr = this.ExecuteReader2(query)) {
                while(dr.Read()) {
                    if(dr["cellState"] != System.DBNull.Value) {
                        // The key is the sheet order number and display name joined with a comma,
                        // so 3 and "Q1" give "3,Q1". A repeated pair makes Add throw
                        // ArgumentException.
                        var key = string.Join(",",
                            dr["sheetOrderNumber"].ToString(),
                            dr["displayName"].ToString()
                        );

                        var value = new DictValue(
                            Convert.ToInt64(dr["ImageFileOrderNumber"]),
                            Convert.ToInt64(dr["groupID"]),
                            dr["cellValue"].ToString(),
                            Convert.ToInt32(dr["cellState"])
                        );
                        dt.Add(key, value);
                    }
                }
                dr.Close();
            }
            return dt;
        }

        public DataTable GetCellValue4(long dataUnitID) {
            // Same GetCellValue3 template, returned as an unnamed DataTable without skipping rows
            // whose cellState is DBNull.
            var query = this.xc.GetStringBy("GetCellValue3");
            query = string.Format(query, dataUnitID);

            return this.Execute(query);
        }


        public void DeleteOptionValueDataRow(long attribute, long targetID) {
			var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// {0} takes the attribute and {1} the target ID.
			query = string.Format(query, attribute, targetID);

            this.ExecuteNonQuery(query);
        }

        public bool ExistIsAlignedColumn() {
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            // Convert.ToBoolean on the scalar: a numeric 0 gives false and any other number gives
            // true. A string result must read True or False.
            return Convert.ToBoolean(base.ExecuteScalar(query));
        }

        public void AddIsAlignedColumnToImageFile() {
            // Adds the column whose presence ExistIsAlignedColumn reports.
            var query = this.xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
            this.ExecuteNonQuery(query);
        }

        #endregion

    }
}
