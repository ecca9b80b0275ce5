/*
 * Loads, edits and saves the scanned-sheet data that belongs to one parent data unit, on top of
 * the shared scanned-data entity base. The constructor pulls everything for that unit through one
 * ScannedDataDAO: the scanned data set, the ID counters, the unit values, the string convert
 * settings and the correct-answer image file table. Each Add override then tags its new row with a
 * ParentDataUnitID option value. UpdateDataBase writes the whole set back, reloads the counters
 * and refreshes the attendance and download data from this entity. The static helpers count or
 * delete read data without building an entity, each with its own short-lived DAO.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonXDAO;
using Core;
using DBType = Core.BaseDAO.DBType;

namespace Definition
{
	public class ScannedDataEntityUseDataUnit : ScannedDataEntity
	{
		/// <summary>
		/// Image file rows for this parent unit, loaded by the constructor and read by the
		/// Get...ImageFile... queries. Those queries read readErrorType, sheetImageType and
		/// sheetOrderNumber with Field&lt;long&gt;, so these columns must hold Int64 values or the
		/// queries throw InvalidCastException when enumerated.
		/// </summary>
		protected DataTable correctAnswerImageFile;

		#region コンストラクタの代わりにしているメソッド

		//引き継ぎ元と引き継ぎ先がデータ構造上異なる場合はこちらを使ってください
		public static ScannedDataEntityUseDataUnit CreateScannedDataEntity(string connectionString, long parentDataUnitID, DBType targetDBType
			, bool createUnitValueCollection = true, bool isFrameLess = false, bool isIndividual = false)
		{
			return new ScannedDataEntityUseDataUnit(connectionString, parentDataUnitID, targetDBType, createUnitValueCollection, isFrameLess, isIndividual);
		}

		/// <summary>
		/// Passing true to Obsolete makes any call a compile error, and `new` hides the base
		/// factory, so callers must pass a parentDataUnitID.
		/// </summary>
		[Obsolete("オーバーロードされたメソッドを使用してください", true)]
		public static new ScannedDataEntity CreateScannedDataEntity(string connectionString, DBType targetDBType = DBType.SQLite)
		{
			throw new System.Exception();
		}

		#endregion 

		/// <summary>
		/// Counts read sheets through the image-file query, opening and disposing its own DAO.
		/// </summary>
		public static int GetReadCount(string connectionString, long parentDataUnitID, DBType targetDBType)
		{
			using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType, false))
			{
				return dao.GetReadCountByParentDataUnitID_FromImageFile(parentDataUnitID);
			}
		}

		public static int GetReadCount_Exam(string connectionString, long parentDataUnitID_Exam, DBType targetDBType)
		{
			using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType, false))
			{
				return dao.GetReadCountByParentDataUnitID_FromImageFile_Exam(parentDataUnitID_Exam);
			}
		}

		/// <summary>
		/// Uses the caller's DAO and does not dispose it, and calls a different DAO query from the
		/// image-file based overload above.
		/// </summary>
		public static int GetReadCount(long parentDataUnitID, ScannedDataDAO dao)
		{
			return dao.GetReadCountByParentDataUnitID(parentDataUnitID);
		}

		/// <summary>
		/// True when the image-file based count is at least one.
		/// </summary>
		public static bool GetExistReadSheet(string connectionString, long parentDataUnitID, DBType targetDBType)
		{
			return GetReadCount(connectionString, parentDataUnitID, targetDBType) > 0;
		}


		public static void DeleteData(string connectionString, long targetDataUnitID, DBType targetDBType)
		{
			using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType, false))
			{
				// 読み取りデータの削除を行う。
				dao.DeleteData(targetDataUnitID);
			}
		}

		public static void DeleteDataNotImageFileTable(string connectionString, long targetDataUnitID, DBType targetDBType)
		{
			using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType, false))
			{
				// 読み取りデータ（画像ファイル以外）の削除を行う。
				dao.DeleteDataNotImageFileTable(targetDataUnitID);
			}
		}


		/// <summary>
		/// Scopes every query, ID counter and ParentDataUnitID tag in this entity.
		/// </summary>
		public long parentDataUnitID { get; protected set; }

		protected ScannedDataEntityUseDataUnit()
		:base()
		{
		}

		/// <summary>
		/// The fields are set before loading on purpose, because the GetMaxIdNumbers override reads
		/// parentDataUnitID. If createUnitValueCollection is false, this constructor leaves
		/// unitValueColle unset. The cell dictionaries are built after the DAO is disposed, from
		/// the set that is already in memory.
		/// </summary>
		public ScannedDataEntityUseDataUnit(string scannedDataConnectionString, long parentDataUnitID, DBType targetDBType
			, bool createUnitValueCollection = true, bool isFrameLess = false, bool isIndividual = false)
		:base()
		{
			connectionString = scannedDataConnectionString;
			this.targetDBType = targetDBType;
			this.parentDataUnitID = parentDataUnitID;
			this.isFrameLess = isFrameLess;

			using (ScannedDataDAO dao = new ScannedDataDAO(scannedDataConnectionString, targetDBType, false))
			{
				scannedDataSet = dao.GetScannedDataSet(parentDataUnitID, "", true, this.isFrameLess, isIndividual);
				maxIdNumbers = GetMaxIdNumbers(scannedDataSet, dao);
				if (createUnitValueCollection)
				{
					unitValueColle = new UnitValueCollection();
					unitValueColle.LoadFromDB(dao, parentDataUnitID);
				}

				StringConvertSettingTable = dao.GetStringConvertSettingByParentDataUnitID(parentDataUnitID);
				correctAnswerImageFile = dao.GetCorrctAnswerImageFileByParentDataUnitID(parentDataUnitID);
			}

			CreateScannedDataCellDictionaryAndOriginalCellValueDictionary(scannedDataSet);
		}

		/// <summary>
		/// Starts from the base counters and always sets sheetOrderNumber from the database maximum
		/// for this parent unit, whether or not the base already added that key.
		/// </summary>
		protected override Dictionary<string, int> GetMaxIdNumbers(DataSet ds, ScannedDataDAO dao)
		{
			Dictionary<string, int> maxIdNums = base.GetMaxIdNumbers(ds, dao);

			int maxSheetOrderNumber = dao.GetMaxSheetOrderNumber(parentDataUnitID);
			if (maxIdNums.ContainsKey("sheetOrderNumber"))
			{
				maxIdNums["sheetOrderNumber"] = maxSheetOrderNumber;
			}
			else
			{
				maxIdNums.Add("sheetOrderNumber", maxSheetOrderNumber);
			}
			return maxIdNums;
		}


		/// <summary>
		/// Each Generate method pre-increments its counter and returns the new value, so a stored
		/// maximum of 7 yields 8 and then 9. The counters come from GetMaxIdNumbers, and a key that
		/// was never loaded throws KeyNotFoundException.
		/// </summary>
		public override int GenerateBarcodeValueID()
		{
			maxIdNumbers["BarcodeValue"]++;
			return maxIdNumbers["BarcodeValue"];
		}

		public override int GenerateColumnErrorID()
		{
			maxIdNumbers["ColumnError"]++;
			return maxIdNumbers["ColumnError"];
		}

		public override int GenerateCorrectGroupID()
		{
			maxIdNumbers["CorrectGroup"]++;
			return maxIdNumbers["CorrectGroup"];
		}

		public override int GenerateGroupID()
		{
			maxIdNumbers["Groups"]++;
			return maxIdNumbers["Groups"];
		}

		public override int GenerateImageFileOrderNumber()
		{
			maxIdNumbers["ImageFile"]++;
			return maxIdNumbers["ImageFile"];
		}

		public override int GenerateIsUsedID()
		{
			maxIdNumbers["IsUsed"]++;
			return maxIdNumbers["IsUsed"];
		}

		public override int GenerateScannedDataPageID()
		{
			maxIdNumbers["ScannedDataPage"]++;
			return maxIdNumbers["ScannedDataPage"];
		}

		public override int GenerateSheetOrderNumber()
		{
			maxIdNumbers["sheetOrderNumber"]++;
			return maxIdNumbers["sheetOrderNumber"];
		}

		public int GenerateImageAdjustPointID()
		{
			maxIdNumbers["ImageAdjustPoint"]++;
			return maxIdNumbers["ImageAdjustPoint"];
		}

		#region データの更新

		
		/// <summary>
		/// After the base adds the row, its ID is cast from long to int and used to attach a
		/// ParentDataUnitID option carrying this entity's unit ID. The four overrides below follow
		/// the same pattern.
		/// </summary>
		public override void AddCorrectGroupRow(DataRow newRow)
		{
			base.AddCorrectGroupRow(newRow);
			SetOptionValue(
				Enums.Attribute.CorrectGroup,
				(int)newRow.Field<long>("correctGroupID"),
				"ParentDataUnitID",
				parentDataUnitID.ToString()
				);
		}
		public override void AddColumnErrorRow(DataRow newRow)
		{
			base.AddColumnErrorRow(newRow);
			SetOptionValue(
				Enums.Attribute.ColumnError,
				(int)newRow.Field<long>("columnErrorID"),
				"ParentDataUnitID",
				parentDataUnitID.ToString()
				);
		}
		public override void AddScannedDataPageRow(DataRow newRow)
		{
			base.AddScannedDataPageRow(newRow);
			SetOptionValue(
				Enums.Attribute.ScannedDataPage,
				(int)newRow.Field<long>("scannedDataPageID"),
				"ParentDataUnitID",
				parentDataUnitID.ToString()
				);
		}
		public override void AddImageFileRow(DataRow row)
		{
			base.AddImageFileRow(row);
			SetOptionValue(
				Enums.Attribute.ImageFile,
				(int)row.Field<long>("imageFileOrderNumber"),
				"ParentDataUnitID",
				parentDataUnitID.ToString()
				);
		}

		public override void AddIsUsedRow(DataRow newRow)
		{
			base.AddIsUsedRow(newRow);
			SetOptionValue(
				Enums.Attribute.IsUsed,
				(int)newRow.Field<long>("isUsedID"),
				"ParentDataUnitID",
				parentDataUnitID.ToString()
				);
		}

		/// <summary>
		/// The name check keeps a ParentDataUnitID option row from being given a ParentDataUnitID
		/// tag of its own.
		/// </summary>
		public override void AddOptionValueRow(DataRow newRow)
		{
			base.AddOptionValueRow(newRow);
			if (newRow.Field<string>("optionName") != "ParentDataUnitID")
			{
				SetOptionValue(
				 Enums.Attribute.OptionValue,
				 (int)newRow.Field<long>("optionValueID"),
				 "ParentDataUnitID",
				 parentDataUnitID.ToString()
				 );
			}
		}

		#endregion

		//解析結果の修正状態から取得した解析結果の有効状態の情報を運用データに反映する
		public override void UpdateDataBase(ScannedDataDAO dao)
		{
			// Newly added Part, MapMarkCategoryPart and OptionValue rows are first merged into the
			// full database tables. AcceptChanges then marks them Unchanged, so ContainAddRow no
			// longer reports them before the per-table save loop runs.
			if (ContainAddRow(scannedDataSet.Tables["Part"]))
			{
				DataTable part = scannedDataSet.Tables["Part"];
				UpdatePartTable(part, dao);
				part.AcceptChanges();
			}
			if (ContainAddRow(scannedDataSet.Tables["MapMarkCategoryPart"]))
			{
				DataTable mapMarkCategoryPart = scannedDataSet.Tables["MapMarkCategoryPart"];
				UpdateMapMarkCategoryPartTable(mapMarkCategoryPart, dao);
				mapMarkCategoryPart.AcceptChanges();
			}
			if (ContainAddRow(scannedDataSet.Tables["OptionValue"]))
			{
				DataTable optionValue = scannedDataSet.Tables["OptionValue"];
				UpdateOptionValueTable(optionValue, dao);
				optionValue.AcceptChanges();
			}
			ChangeCorrectStateForUpdateDataBase();

			//DB操作
			foreach (DataTable t in scannedDataSet.Tables)
			{
				if (t.TableName != "FrameLessLockSheetImageFileAll")
				{
					try
					{
						dao.SetConfirmedData(t);
					}
					catch(System.Exception)
					{
						throw;
					}
				}
			}
			UpdateDataBaseForUnitValue(dao);

			dao.CommitStringConvertSetting(StringConvertSettingTable, parentDataUnitID);

			// The counters are reloaded from the database after saving, so later Generate calls
			// continue from the stored maximums.
			maxIdNumbers = GetMaxIdNumbers(scannedDataSet, dao);

			// Both refreshes receive this entity, so they see the state that was just saved.
			setAttendanceValue();
			setDownloadFile();
        }

		private void setAttendanceValue()
		{
			AttendanceEntity attendanceEntity = AttendanceEntity.CreateAttendanceEntity(connectionString, targetDBType);
			attendanceEntity.UpdateAttendanceValue(this, parentDataUnitID);
		}


		private void setDownloadFile()
		{
			DownloadDataEntity_GGLCLSRM downloadDataEntity = DownloadDataEntity_GGLCLSRM.CreateDownloadDataEntity(connectionString, targetDBType, parentDataUnitID);
			downloadDataEntity.UpdateDownloadFileValue(this, parentDataUnitID);
		}

		private void setReportValue()
		{
			System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
			sw.Start();

			ReportEntity reportEntity = ReportEntity.CreateReportEntity(connectionString, targetDBType);
			reportEntity.UpdateReportValue(this, parentDataUnitID);

			sw.Stop();
			System.Console.WriteLine("reportEntity : " + sw.ElapsedMilliseconds.ToString());
		}


		/// <summary>
		/// Stops at the first row in Added state; an empty table returns false.
		/// </summary>
		protected bool ContainAddRow(DataTable targetDataTable)
		{
			foreach (DataRow r in targetDataTable.Rows)
			{
				if (r.RowState == DataRowState.Added)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds each local Part row whose partID is not yet present to the database-wide Part
		/// table, then saves that table.
		/// </summary>
		protected void UpdatePartTable(DataTable dt, ScannedDataDAO dao)
		{
			DataTable partTable = dao.GetPart();
			MargeDataTable(partTable, dt, new List<string>() { "partID" });
			dt.AcceptChanges();
			dao.SetConfirmedData(partTable);
		}

		/// <summary>
		/// Uses partID and markCategoryID together as the key, so a row (3, 5) is added only if no
		/// stored row has both values.
		/// </summary>
		protected void UpdateMapMarkCategoryPartTable(DataTable dt, ScannedDataDAO dao)
		{
			DataTable mapMarkCategoryPart = dao.GetMapMarkCategoryPart();
			MargeDataTable(mapMarkCategoryPart, dt, new List<string>() { "partID", "markCategoryID"});
			dt.AcceptChanges();
			dao.SetConfirmedData(mapMarkCategoryPart);
		}

		protected void UpdateOptionValueTable(DataTable dt, ScannedDataDAO dao)
		{
			DataTable optionValue = dao.GetOptionValue();
			MargeDataTable(optionValue, dt, new List<string>() { "optionValueID" });
			dt.AcceptChanges();
			dao.SetConfirmedData(optionValue);
		}

		/// <summary>
		/// Only inserts, never updates. A merge row is copied only when no base row matches it on
		/// all key columns, with keys compared as strings. Every base column is copied by name from
		/// the merge row, so the merge table must contain all of the base table's columns or the
		/// indexer throws ArgumentException.
		/// </summary>
		private void MargeDataTable(DataTable baseDataTable, DataTable margeDataTable, IEnumerable<string> keyColumnNames)
		{
			foreach (DataRow margeDataRow in margeDataTable.Rows)
			{
				var existRows = baseDataTable.AsEnumerable().Where(row =>
								{
									foreach (string s in keyColumnNames)
									{
										if (row[s].ToString() != margeDataRow[s].ToString())
										{
											return false;
										}
									}
									return true;
								});
				if (existRows.Count() == 0)
				{
					DataRow newRow = baseDataTable.NewRow();
					foreach (DataColumn dc in baseDataTable.Columns)
					{
						newRow[dc] = margeDataRow[dc.ColumnName];
					}
					baseDataTable.Rows.Add(newRow);
				}
			}
		}

		/// <summary>
		/// Limits the used-unit maximum values to this parent unit, through a DAO opened for this
		/// call only.
		/// </summary>
		protected override DataTable GetUsedUnitMaxValueFromDB()
		{
			DataTable usedMaxValue;
			using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType, false))
			{
				usedMaxValue = dao.GetUsedUnitMaxValueByParentDataUnitID(parentDataUnitID);
			}
			return usedMaxValue;
		}

		// 正答画像ファイルを取得(エラーでない)
		public IEnumerable<DataRow> GetCorrectAnswerImageFileNames()
		{
			// Takes the last non-error row, in table order, whose sheetImageType has bit value 8
			// set, and returns every flagged row with that sheetOrderNumber. Without such a row it
			// returns every non-error row at the highest sheetOrderNumber. Example: rows (1, type
			// 8), (2, type 5), (3, type 1) return the order-1 row, and without the flag the
			// order-3 row. The result is lazy, so it reflects the table at enumeration time.
			var notErrorRows = from row in correctAnswerImageFile.AsEnumerable()
							   where Convert.ToInt32(row.Field<object>("readErrorType")) == 0
							   select row;
			IEnumerable<DataRow> rows = null;
			var sheetOrderNumber = (from row in notErrorRows
									where (row.Field<long>("sheetImageType") & 8L) == 8L
									select new { number = row.Field<long>("sheetOrderNumber")}).LastOrDefault();
			if (sheetOrderNumber == null)
			{
				// Max runs only while rows are being filtered, so an empty non-error set yields an
				// empty result rather than an exception.
				rows = from row in notErrorRows
						   where row.Field<long>("sheetOrderNumber") == (from r in notErrorRows select r.Field<long>("sheetOrderNumber")).Max()
						   select row;
			}
			else
			{
				rows = from row in notErrorRows
					   where ((row.Field<long>("sheetImageType") & 8L)  == 8L)
					   && row.Field<long>("sheetOrderNumber") == sheetOrderNumber.number
					   select row;
			}

			return rows;
		}

		//正答画像ファイルを取得(エラーでない＆列の表示名が一致、会計フラグ有りがあれば最後の会計フラグ有り、それ以外は最大)
		public DataRow GetCorrectAnswerImageFileName(string columnDisplayName)
		{
			// Uses the same sheet selection as GetCorrectAnswerImageFileNames, but joins each
			// image row to the Groups rows with the same scannedDataPageID and keeps only groups
			// whose displayName equals columnDisplayName.
			var notErrorRows = from row in correctAnswerImageFile.AsEnumerable()
							   where Convert.ToInt32(row["readErrorType"]) == (int)Enums.ReadErrorType.NoError
							   select row;
			var sheetOrderNumber = (from row in notErrorRows
									where (row.Field<long>("sheetImageType") & 8L) == 8L
									select new { number = row.Field<long>("sheetOrderNumber") }).LastOrDefault();
			IEnumerable<DataRow> rows = null;
			if (sheetOrderNumber == null)
			{
				rows =
					(from imageFileRow in notErrorRows
					 join groupRow in scannedDataSet.Tables["Groups"].AsEnumerable() on Convert.ToInt64(imageFileRow["scannedDataPageID"]) equals Convert.ToInt64(groupRow["scannedDataPageID"])
					 where Convert.ToInt64(imageFileRow["sheetOrderNumber"]) == (from r in notErrorRows select Convert.ToInt64(r["sheetOrderNumber"])).Max()
					 && groupRow["displayName"].ToString() == columnDisplayName
					 select imageFileRow);
			}
			else
			{
				rows =
					(from imageFileRow in notErrorRows
					 join groupRow in scannedDataSet.Tables["Groups"].AsEnumerable() on Convert.ToInt64(imageFileRow["scannedDataPageID"]) equals Convert.ToInt64(groupRow["scannedDataPageID"])
					 where (imageFileRow.Field<long>("sheetImageType") & 8L) == 8L
					 && imageFileRow.Field<long>("sheetOrderNumber") == sheetOrderNumber.number
					 && groupRow["displayName"].ToString() == columnDisplayName
					 select imageFileRow);
			}
			// Returns the first match, or null when nothing matches.
			return rows.DefaultIfEmpty(null).First();
		}

		//画像ファイルを取得(エラーでない＆最大値)
		public IEnumerable<DataRow> GetImageFileNamesWhereMax()
		{
			// Returns every non-error row that shares the highest sheetOrderNumber.
			var notErrorRows = from row in correctAnswerImageFile.AsEnumerable()
							   where Convert.ToInt32(row.Field<object>("readErrorType")) == 0
							   select row;
			var rows = from row in notErrorRows
					   where row.Field<long>("sheetOrderNumber") == (from r in notErrorRows select r.Field<long>("sheetOrderNumber")).Max()
					   select row;
			return rows;
		}

		//画像ファイルを取得(エラーでない＆2つ目に大きい値)
		public IEnumerable<DataRow> GetImageFileNamesWhereMaxSecond()
		{
			var notErrorRows = from row in correctAnswerImageFile.AsEnumerable()
							   where Convert.ToInt32(row.Field<object>("readErrorType")) == 0
							   select row;
			// Drops the rows at the maximum, then keeps those at the new maximum. For orders 1, 2,
			// 2, 4 it returns both rows at 2. When only one order value exists, the result is
			// empty.
			var notErrorRows2 = from row in notErrorRows
							   where row.Field<long>("sheetOrderNumber") < (from r in notErrorRows select r.Field<long>("sheetOrderNumber")).Max()
							   select row;
			var rows = from row in notErrorRows2
					   where row.Field<long>("sheetOrderNumber") == (from r in notErrorRows2 select r.Field<long>("sheetOrderNumber")).Max()
					   select row;
			return rows;
		}

		public int[] GetSheetOrderNumbersAnsSort()
		{
			// Keeps non-error rows whose sheetImageType is exactly 5 and returns their sheet order
			// numbers, ascending and without duplicates, so 3, 1, 3, 2 becomes [1, 2, 3].
			var rows = from imgFile in correctAnswerImageFile.AsEnumerable()
					   where imgFile.Field<long>("readErrorType") == (long)Enums.ReadErrorType.NoError && imgFile.Field<long>("sheetImageType") == 5
					   orderby imgFile.Field<long>("sheetOrderNumber")
					   select (int)imgFile.Field<long>("sheetOrderNumber");
			return rows.Distinct().ToArray();
		}

		/// <summary>
		/// Clone copies only the schema, so the returned table has the image file columns and no
		/// rows.
		/// </summary>
		public DataTable getCorrectAnswerImageFileClone()
		{
			return correctAnswerImageFile.Clone();
		}

		/// <summary>
		/// Reads the whole OptionValue table, not only this unit's rows, with a DAO opened for this
		/// call only.
		/// </summary>
		public DataTable GetOptionValueTable()
		{
			DataTable table;
			using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType, false))
			{
				 table = dao.GetOptionValue();
			}
			return table;
		}


		/// <summary>
		/// Saves any table the caller passes through a DAO that lives only for this call.
		/// </summary>
		public void UpdateDataBaseOfDataTable(DataTable dt)
		{
			using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, targetDBType, false))
			{
				dao.SetConfirmedData(dt);
			}
		}


		/// <summary>
		/// Static read of the string convert settings for a unit; it uses SQLite when no DB type is
		/// given.
		/// </summary>
		public static DataTable GetStringConvertSettingByParentDataUnitID(long parentDataUnitID, string connectionString, DBType dBType = DBType.SQLite)
		{
			using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, dBType, false))
			{
				return dao.GetStringConvertSettingByParentDataUnitID(parentDataUnitID);
			}
		}

	}

	/// <summary>
	/// Loads its scanned data through GetScannedDataSetCA in place of the standard data set.
	/// </summary>
	public class ScannedDataEntityUseDataUnitCA : ScannedDataEntityUseDataUnit
	{
		/// <summary>
		/// The base constructor runs first and loads the standard data set and the unit values.
		/// This body then replaces the data set, counters, string convert settings and image files
		/// with those read through GetScannedDataSetCA, and keeps the unit values loaded by the
		/// base. parentDataUnitID already holds the same value from the base constructor, so the
		/// GetMaxIdNumbers call here sees the right unit.
		/// </summary>
		public ScannedDataEntityUseDataUnitCA(string scannedDataConnectionString, long parentDataUnitID, DBType targetDBType)
			:base(scannedDataConnectionString, parentDataUnitID, targetDBType)
		{
			connectionString = scannedDataConnectionString;
			this.targetDBType = targetDBType;

			using (ScannedDataDAO dao = new ScannedDataDAO(scannedDataConnectionString, targetDBType, false))
			{
				scannedDataSet = dao.GetScannedDataSetCA(parentDataUnitID);
				maxIdNumbers = GetMaxIdNumbers(scannedDataSet, dao);
				StringConvertSettingTable = dao.GetStringConvertSettingByParentDataUnitID(parentDataUnitID);
				correctAnswerImageFile = dao.GetCorrctAnswerImageFileByParentDataUnitID(parentDataUnitID);
			}

			CreateScannedDataCellDictionaryAndOriginalCellValueDictionary(scannedDataSet);
			this.parentDataUnitID = parentDataUnitID;
		}
	}
}
