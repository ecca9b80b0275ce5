/*
 * Reads and writes scorer assignments, pre-scorer ranges and related sheet and cell data in a
 * SQLite database. Each method fetches a query template from the settings file loaded in the
 * constructor, fills its {n} placeholders with string.Format, and runs it through the BaseDAO
 * helpers. Reader-returning methods hand the open reader to the caller, while the list-returning
 * methods drain their reader and call ConnectionClose themselves. The _TransactionNotCommit
 * methods leave committing to the caller, and MakeInsertScorerQuery builds statements for such a
 * batch without running them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using Core;

namespace CommonXDAO
{
	public class ScorerDAO : BaseDAO
	{
		/// <summary>
		/// Holds the query templates; it is disposed together with this object, so no query method
		/// can be called after Dispose.
		/// </summary>
		private XControler xc;
		public ScorerDAO(string connectionString)
			:base(connectionString, DBType.SQLite)
		{
			// The settings file is looked up beside the executing assembly, not in the working
			// directory.
			xc = new XControler(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ScorerQuery.sssetting"));
		}

		/// <summary>
		/// Guarded by the base class's disposed flag, so repeated calls do nothing; xc is released
		/// only when disposing is true, and the base disposal runs in either case.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// マネージ状態を破棄します  (マネージ オブジェクト)
				if (disposing)
				{
					xc.Dispose();					
				}

				// 基本クラスの Dispose(bool)を呼び出します
				base.Dispose(disposing);
			}
		}

		public bool ExistSheetOrderNumberColumn()
		{
			// The template key is the name of the running method, so renaming this method changes
			// which entry in the settings file is read.
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			// A numeric scalar of 0 converts to false and any other number to true.
			return Convert.ToBoolean(ExecuteScalar(query));
		}

		public void AddSheetOrderNumberColumn()
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			ExecuteNonQuery(query);
		}

		public bool ExistAdvancedQuestionScorerView()
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			return Convert.ToBoolean(ExecuteScalar(query));
		}

		public void CreateAdvancedQuestionScorerView()
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);

			ExecuteNonQuery(query);
		}

		public DbDataReader GetScorer(long dataUnitID)
		{

			// The template takes the data unit ID as {0}; long values are formatted as bare digits
			// without quotes.
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);
			// The reader is returned open and no ConnectionClose is called here, so the caller
			// owns the reader and must dispose it.
			return  ExecuteReader(query);
		}

		public DbDataReader GetKeyNumberList(long dataUnitID)
		{
			
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			return  ExecuteReader(query);
		}

		public DbDataReader GetQuestionList(long dataUnitID)
		{

			
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			return  ExecuteReader(query);
		}
		
		public DbDataReader GetQuestionList2(long dataUnitID)
		{

			
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			return ExecuteReader(query);
		}

		public DbDataReader GetCellValue(IEnumerable<long> groupIDs)
		{
			// Builds a comma-separated ID list for the {0} placeholder; for IDs 3 and 7 it yields
			// "3,7", and an empty sequence yields an empty string.
			string groupIDList = "";
			foreach (long groupID in groupIDs)
			{
				if (groupIDList.Length > 0)
				{
					groupIDList += ","  ;
				}

				groupIDList += groupID.ToString();
			
			}

			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, groupIDList);
			return  ExecuteReader(query);
		}

		public DbDataReader GetSubUser()
		{
			
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			return  ExecuteReader(query);
		}

		public DbDataReader GetSubUserInTest(long dataUnitID)
		{
			
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			return  ExecuteReader(query);
		}

		public void DeleteSheetScorer_TransactionNotCommit(long dataUnitID)
		{
			
			// Uses the fixed key DeleteSheetScorer rather than the method name, because this
			// method's name carries the _TransactionNotCommit suffix.
			string query = xc.GetStringBy("DeleteSheetScorer");
			query = string.Format(query, dataUnitID);

			// The delete is left uncommitted so it can share a transaction with the inserts run
			// through ExecuteQueries_TransactionNotCommit.
			ExecuteNonQuery_TransactionNotCommit(query);

		}

		/// <summary>
		/// Static so a caller can build many insert statements from one XControler and pass them to
		/// ExecuteQueries_TransactionNotCommit; the arguments fill placeholders {0} to {4} in the
		/// order given.
		/// </summary>
		public static string MakeInsertScorerQuery(XControler xControler, long questionID, long dataUnitID, long orderNumber, long scorerID, long sheetOrderNumber)
		{
			string query = xControler.GetStringBy("InsertScorer");
			return string.Format(query, questionID, dataUnitID, orderNumber, scorerID, sheetOrderNumber);
		}

		public void ExecuteQueries_TransactionNotCommit(IEnumerable<string> queries)
		{

			ExecuteNonQueries_TransactionNotCommit(queries);
		}

		public List<string> GetTargetQuestionName(long dataUnitID, long scorerID)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// {0} is the data unit ID and {1} the scorer ID.
			query = string.Format(query, dataUnitID, scorerID);

			List<string> retval;
			using(DbDataReader dataReader = ExecuteReader(query))
			{
				// GetList must run inside the using block, because it reads from the reader that
				// the block disposes.
				retval = GetList<string>(dataReader);
			}

			// The connection is closed only after the reader is disposed, so the returned list
			// does not depend on an open connection.
			ConnectionClose();

			return retval;
		}

		public List<long> GetTargetSheetOrderNumber(long dataUnitID, long scorerID)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID, scorerID);

			List<long> retval;
			using(DbDataReader dataReader = ExecuteReader(query))
			{
				retval = GetList<long>(dataReader);
			}

			ConnectionClose();
			
			return retval;
		}

		public DataTable GetTargetCell(long dataUnitID, long scorerID)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID, scorerID);

			// Execute returns the results as a DataTable, so no reader is left for the caller to
			// dispose.
			return Execute(query);

			

		}

		/// <summary>
		/// Takes the first column of every remaining row and converts it with Convert.ChangeType;
		/// for example a stored 5 read as long becomes 5L, and a value that cannot convert to T
		/// throws.
		/// </summary>
		private List<T> GetList<T>(DbDataReader dataReader) where T : IConvertible
		{
			List<T> retval = new List<T>();
			while(dataReader.Read())
			{
				retval.Add((T)Convert.ChangeType(dataReader[0], typeof(T)));
				
			}

			return retval;
		}

		public bool CheckAdvancedScorerSetting(long dataUnitID)
		{

			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			// Any count above zero means a setting exists; a count of 0 gives false.
			if (Convert.ToInt64(ExecuteScalar(query)) > 0)
			{
				return true;
			}

			return false;
		}
		public  bool CheckScorerSetting(long dataUnitID)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			if (Convert.ToInt64(ExecuteScalar(query)) > 0)
			{
				return true;
			}

			return false;
		}

		public string GetCellValue2(long dataUnitID, long sheetOrderNumber, string displayName, out long imageOrderNumber, out long groupID)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Single quotes in the display name are doubled so it fits inside a quoted SQL
			// literal; for example O'Neil becomes O''Neil, and a null name formats as an empty
			// string.
			query = string.Format(query, dataUnitID, sheetOrderNumber, displayName?.Replace("'", "''"));
			
			string retval;
			using(DbDataReader dataReader = ExecuteReader(query))
			{
				// Only the first row is read; with no row the method returns an empty string and
				// sets both out values to 0, since each out parameter must be assigned on every
				// path.
				if (dataReader.Read())
				{
					imageOrderNumber = Convert.ToInt64(dataReader["ImageFileOrderNumber"]);
					groupID = Convert.ToInt64(dataReader["groupID"]);
					retval = dataReader["cellValue"].ToString();
				}
				else
				{
					retval = "";
					imageOrderNumber = 0;
					groupID = 0;
				}

				dataReader.Close();
			}

			// As in GetTargetQuestionName, the connection is closed only after the reader is
			// finished.
			ConnectionClose();

			return retval;

		}

		public DataTable GetTestsForScorer(string userLicenseCode)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// Same quote doubling as in GetCellValue2, applied to the license code.
			query = string.Format(query, userLicenseCode?.Replace("'", "''"));

			return Execute(query);
		}

		public DataTable GetTestsForScorer_PP(long userID)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, userID);

			return Execute(query);
		}

		public DataTable GetTestsForScorer_NotMerge(string userSerialNumber)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, userSerialNumber?.Replace("'", "''"));

			return Execute(query);
		}
		
		public bool ExistCorrected(long dataUnitID)
		{

			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);

			return Convert.ToInt32(ExecuteScalar(query)) > 0;

		}

		public void CreatePreScorerTable()
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			// The DataTable returned by Execute is discarded; only the statement's effect is used.
			Execute(query);
		}

		public DataTable GetPreScorerTable(string parentid)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, parentid?.Replace("'", "''"));
			return Execute(query);
		}
		
		public DataTable GetPreScorerTableScorerID(string parentid, string scorerid)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, parentid?.Replace("'", "''"), scorerid?.Replace("'", "''"));
			return Execute(query);
		}
		
		public void DeletePreScorerTableByDataUnitIDScorerID(long dataUnitID, long parentid)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID, parentid);
			Execute(query);
	
		}
		
		public void DeletePreScorerTableDataUnitID(long dataUnitID)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataUnitID);
			Execute(query);
			
		}
		
		public void DeletePreScorerTableScorerID(long parentid)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, parentid);
			Execute(query);
			
		}
		
		public void InsertPreScorerTableScorerID(long dataUnitID, long parentid, DataTable dt)
		{
			// Runs one statement per row, reading the orderNumber, rangeType and rangeValue
			// columns through EscapeLiteral; an empty table inserts nothing.
			foreach (DataRow dr in dt.Rows)
			{
				string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
				query = string.Format(query, dataUnitID, parentid, EscapeLiteral(dr["orderNumber"]), EscapeLiteral(dr["rangeType"]), EscapeLiteral(dr["rangeValue"]));
				Execute(query);
			}
			
		}

		/// <summary>
		/// Converts any column value to text and doubles its single quotes, so a value A'B becomes
		/// A''B.
		/// </summary>
		private static string EscapeLiteral(object value)
		{
			return Convert.ToString(value)?.Replace("'", "''");
		}

		public bool CheckPreScorerSetting(long dataUnitID)
		{
			// The data unit ID is passed as the parent ID to GetPreScorerTable, so a setting
			// exists when that lookup returns at least one row.
			DataTable dt = GetPreScorerTable(dataUnitID.ToString());
			if (dt.Rows.Count > 0)
			{
				return true;
			}
				
			return false;

		}
		
		public void RemoveIndividualCellValueFrameLessUnlockSheet(long imageFileOrderNumber)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, imageFileOrderNumber);
			Execute(query);
		}
		
		public void RemoveIndividualCellValueAdministratorFrameLessUnlockSheet(long dataunitID, long imageFileOrderNumber)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, dataunitID, imageFileOrderNumber);
			Execute(query);
		}
	}
}
