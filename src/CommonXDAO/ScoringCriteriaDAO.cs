/*
 * Saves scoring criteria for a question as linked option-value records in a SQLite database. Each
 * criterion is one parent record owned by the question and tagged ATTRIBUTE_QUESTIONTABLE, with
 * child records for Text, Score and OrderNumber owned by that parent and tagged
 * ATTRIBUTE_OPTIONVALUE. SaveScoringCriteria routes each DataTable row by its RowState to insert,
 * update or delete helpers, and each helper pulls its query template from the settings file by its
 * own method name. Deletes are physical or logical, chosen by the remove flag.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using Core;

namespace CommonXDAO
{
	public class ScoringCriteriaDAO : BaseDAO
	{
		private const string NAME_SCORINGCRITERIA = "ScoringCriteria";
		private const string NAME_SCORINGCRITERIA_ID = "ScoringCriteriaID";
		
		private const string NAME_TEXT = "Text";
		private const string NAME_SCORE = "Score";
		private const string NAME_ORDERNUMBER = "OrderNumber";
		
		private const long ATTRIBUTE_QUESTIONTABLE = 4096;
		private const long ATTRIBUTE_OPTIONVALUE = 256;
		
		private XControler xc;
		
		private const string COLUMNNAMES_OPTIONVALUE_ID = "optionValueID";
		private const string COLUMNNAMES_OPTIONNAME = "optionName";

		public ScoringCriteriaDAO(string connectionString)
			:base(connectionString, DBType.SQLite)
		{
			xc = new XControler(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ScoringCriteriaQuery.sssetting"));
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// マネージ状態を破棄します  (マネージ オブジェクト)
				if (disposing)
				{
					xc.Dispose();					
				}
								
				base.Dispose(disposing);
			}
		}

		public DataTable GetScoringCriteria(long questionID)
		{
			
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, questionID);

			DataTable dt = Execute(query);
			// Names the returned table ScoringCriteria whatever the query produced.
			dt.TableName = NAME_SCORINGCRITERIA;
			
			return dt;
		}

		/// <summary>
		/// Unchanged rows are skipped, and row states are not reset here, so passing the same table
		/// again repeats the same writes.
		/// </summary>
		public void SaveScoringCriteria(DataTable scoringCriteriaTable, long questionID, bool remove = false)
		{
			foreach (DataRow dr in scoringCriteriaTable.Rows)
			{
				switch(dr.RowState)
				{
					case DataRowState.Added:
						InsertScoringCriteriaRow(dr, questionID);
						break;
					
					case DataRowState.Deleted:
						DeleteScoringCriteriaRow(dr, remove);
						break;
					
					case DataRowState.Modified:
						UpdateScoringCriteriaRow(dr);
						break;
					
					default:
						break;
				}
				
				
			}

		}

		/// <summary>
		/// Deletes every row whatever its state; each row must have an Original version, so rows
		/// added and never accepted throw when their ID is read.
		/// </summary>
		public void DeleteScoringCriteria(DataTable scoringCriteriaTable, long questionID, bool remove = false)
		{
			foreach (DataRow dr in scoringCriteriaTable.Rows)
			{
				DeleteScoringCriteriaRow(dr, remove);
			}
		}

		private void InsertScoringCriteriaRow(DataRow row, long questionID)
		{
			// questionTableの"ScoringCriteria"にquestionIDをオーナーにしたレコードを作成
			long optionValueID = InsertOptionValue(ATTRIBUTE_QUESTIONTABLE, questionID, NAME_SCORINGCRITERIA, "");

			// The new parent ID is written back into the row so later updates and deletes can find
			// its child records.
			row[NAME_SCORINGCRITERIA_ID] = optionValueID;

			// optionValueの"Text"と"Score"に採点基準とOrderNumber値をオーナーにしたレコードを作成
			InsertOptionValue(ATTRIBUTE_OPTIONVALUE, optionValueID, NAME_TEXT, row.Field<string>(NAME_TEXT));
			// Field<string> requires the Score and OrderNumber columns to hold strings; any other
			// column type throws InvalidCastException.
			InsertOptionValue(ATTRIBUTE_OPTIONVALUE, optionValueID, NAME_SCORE, row.Field<string>(NAME_SCORE));
			InsertOptionValue(ATTRIBUTE_OPTIONVALUE, optionValueID, NAME_ORDERNUMBER, row.Field<string>(NAME_ORDERNUMBER));

		}

		private void UpdateScoringCriteriaRow(DataRow row)
		{
			// Reading through object and Convert.ToInt64 accepts the ID whether the column holds
			// an int or a long.
			long optionValueID = Convert.ToInt64(row.Field<object>(NAME_SCORINGCRITERIA_ID));

			// 採点基準Itemに属する採点基準の属性値を取得
			using(DataTable dt = SelectOptionValue(ATTRIBUTE_OPTIONVALUE, optionValueID))
			{
				foreach(DataRow attributeRow in dt.Rows)
				{
					long attributeValueID = attributeRow.Field<long>(COLUMNNAMES_OPTIONVALUE_ID);// 属性値ID
					string optionName = attributeRow.Field<string>(COLUMNNAMES_OPTIONNAME);// 属性A
					// Each stored child's optionName picks the row column to copy, so the table
					// needs a column for every child name found, such as Text or Score.
					string optionValue = row.Field<string>(optionName);// 属性値

					// 採点基準の属性値を更新
					UpdateOptionValue(attributeValueID, optionValue);
				}
			}

		}

		private void DeleteScoringCriteriaRow(DataRow row, bool remove = false)
		{
			// Deleted rows expose only their Original values; reading the current version of a
			// deleted row throws.
			long optionValueID = Convert.ToInt64(row[NAME_SCORINGCRITERIA_ID, DataRowVersion.Original]);
			
			// 採点基準Itemに属するOrderNumber、Score、Textの属性値を取得
			using(DataTable dt = SelectOptionValue(ATTRIBUTE_OPTIONVALUE, optionValueID))
			{
				// Child records are handled first, then the parent record they belong to.
				foreach(DataRow attributeRow in dt.Rows)
				{
					long attributeValueID = attributeRow.Field<long>(COLUMNNAMES_OPTIONVALUE_ID);
					// 物理削除または論理削除
					if (remove)
					{
						DeleteOptionValue(attributeValueID);
					}
					else
					{
						LogicalDeleteOptionValue(attributeValueID);
					}
				}
			}
			
			// 採点基準Itemを削除
			if (remove)
			{
				DeleteOptionValue(optionValueID);
			}
			else
			{
				LogicalDeleteOptionValue(optionValueID);
			}
		}
		
		private long InsertOptionValue(long attribute, long targetID, string optionName, string optionValue)
		{
			// Null becomes an empty string and single quotes are doubled, so the text It's is
			// written into the query as It''s.
			optionValue = (optionValue ?? "").Replace("'", "''");

			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, attribute, targetID, optionName, optionValue);

			// The value from ExecuteInsertQuery is used as the new record's ID, which
			// InsertScoringCriteriaRow keeps as the parent ID.
			return ExecuteInsertQuery(query);
			
		}

		private DataTable SelectOptionValue(long attribute, long targetID)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, attribute, targetID);

			return Execute(query);
		}

		private void UpdateOptionValue(long optionValueID, string optionValue)
		{
			optionValue = (optionValue ?? "").Replace("'", "''");

			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, optionValueID, optionValue);

			ExecuteNonQuery(query);
		}

		private void LogicalDeleteOptionValue(long optionValueID)
		{

			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, optionValueID);

			ExecuteNonQuery(query);
		}

		private void DeleteOptionValue(long optionValueID)
		{
			string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name);
			query = string.Format(query, optionValueID);

			ExecuteNonQuery(query);
		}

	}
}
