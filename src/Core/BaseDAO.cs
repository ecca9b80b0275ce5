/*
 * Wraps a single ADO.NET connection, either OleDb for Access or SQLite, chosen once in the
 * constructor. Every command, adapter and builder is created through the private factory methods,
 * which switch on that same type. Two styles of call coexist. ExecuteNonQuery and
 * ExecuteNonQueries open the connection, run in their own transaction and close it again. The
 * methods that use the shared transaction field expect the caller to run ConnectionOpen, then
 * BeginTransaction, and finally TransactionCommit or TransactionRollback, followed by
 * ConnectionClose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Text;
using System.Text.RegularExpressions;

namespace Core
{
	/// <summary>
	/// Access, SQLite, etc. 되도록 범용적으로 사용할 수 있도록 하기 위해.
	/// 기본적인 ICRUD 구현체임
	/// </summary>
	public abstract class BaseDAO : IDisposable
	{
		/// <summary>
		/// Set to true only by an explicit Dispose call; the finalizer path never changes it.
		/// </summary>
		protected bool disposed = false;

		DbConnection conn;
		DbCommand command = null;
		/// <summary>
		/// Shared transaction used by the methods that do not commit; it is set only by
		/// BeginTransaction and is not cleared after a commit or rollback.
		/// </summary>
		DbTransaction tran = null;
		public enum DBType { Access=1, SQLite=2 }
		DBType dbType;
        protected BaseDAO(string connString, DBType targetDB)
		{
			dbType = targetDB;
			switch (dbType)
			{
				case DBType.Access:
					conn = new OleDbConnection();
					break;
				case DBType.SQLite:
					conn = new SQLiteConnection();
					break;
			}

			conn.ConnectionString = createEscapedConnectionString(connString, dbType);

			try
			{
				// Disposed를 초기화
				disposed = false;
			}
			catch (Exception)
			{
				throw;
			}
		}

        private string createEscapedConnectionString(string sourceConnectionString, DBType targetDB)
        {
			switch (dbType)
            {
				// 스케이프 처리할 필요없음. 이중슬레시를 reg으로 치환하면 오히려 문제발생.
                case DBType.Access:
					return sourceConnectionString;
				/// AccessDB정보를 지우고 SQLiteDB정보를 기록할 때 문제생김
				/// 이후 이중슬래시를 단일슬래시로 바꾸더라도 C//와 같이 앞 단어와 붙으면 못바꿈
				case DBType.SQLite:
                    // Replaces each run of exactly two backslashes with four, leaving longer runs
                    // untouched. For example, a path written with two backslashes between the
                    // drive and the folder comes out with four.
                    return  Regex.Replace(sourceConnectionString, @"(?<!\\)\\\\(?!\\)", @"\\\\") ;
				default:
					throw new ArgumentOutOfRangeException();
            }
        }


        // 실제로 우리가 Dispose할 일은 없을 거지만 명시적으로 해주자.
        ~BaseDAO()
		{
			// With disposing false, Dispose does nothing, so the finalizer releases neither the
			// connection nor the transaction.
			Dispose(false);      
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// The transaction is disposed before the connection it belongs to.
					if (tran != null) tran.Dispose();
					if (conn != null) conn.Dispose();
					disposed = true;
				}
			}
		}

		protected DataTable Execute(string query)
		{
			var dt = new DbCommandExecutor().Execute(conn, query, dbType);
			return (DataTable)dt;
		}

		// ExecuteScalar이 반환형이 각각 일 수 있어서...
		// 다형성 활용
		protected object ExecuteScalar(string query) =>
			new DbCommandExecutor_ExecuteScalar_ReturnObject().Execute(conn, query, dbType);

		protected long ExecuteInsertQuery(string query) =>
			(long)new DbCommandExecutor_Insert_ReturnLong().Execute(conn, query, dbType);

		// DataTable 갱신
		// 그냥 UPDATE DB
		protected bool ExecuteScalar(DataTable dt) =>
			(bool) new DbCommandExecutor_UpdateDt_ReturnBool().Execute(conn, dt, dbType);

		/// <summary>
		/// Pushes each table through the DataTable overload in order; the per-table results are not
		/// checked, and the method returns true once the loop finishes.
		/// </summary>
		protected bool ExecuteScalar(DataSet ds)
		{
			foreach (DataTable dataTable in ds.Tables)
			{
				ExecuteScalar(dataTable);
			}

			return true;
		}

		private string CreateSelectCommand(DataTable dt)
		{
			// Select 쿼리 스트링을 만든다. columnString = [mediaName], [startTime], [endTime], [location]
			var stringBuilder = new StringBuilder();
			// SELECT [Col1], [Col2], [Col3]
			stringBuilder.Append("SELECT ");
			// For columns a and b in table T, the builder produces "SELECT [a], [b] FROM [T];".
			for (int i = 0; i < dt.Columns.Count; i++)
			{
				var column = dt.Columns[i];
				if (i != 0) stringBuilder.Append(", ");
				stringBuilder.Append("[");
				stringBuilder.Append(column.ColumnName);
				stringBuilder.Append("]");
			}
			// FROM [Table]
			stringBuilder.Append(" FROM [");
			stringBuilder.Append(dt.TableName);
			stringBuilder.Append("];");
			return stringBuilder.ToString();
		}

		// execute query that does not have result set
		// insert, delete, update
		protected int ExecuteNonQuery(string query)
		{
			int recordsAffected;
			try
			{
				// This method opens the connection itself, so the connection is expected to be
				// closed on entry.
				conn.Open();
				// This local transaction hides the shared tran field. If ExecuteNonQuery throws,
				// the using block disposes it without a commit.
				using (var tran = conn.BeginTransaction())
				{
					using (var command = this.myDBCommand(query, conn, tran))
					{
						recordsAffected = command.ExecuteNonQuery();
					}
					tran.Commit();
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				conn.Close();
			}
			return recordsAffected;
		}

		// Multiple queries in single transaction.
		protected IEnumerable<int> ExecuteNonQueries(IEnumerable<string> queries)
		{
			// Row counts are added in the same order as the queries. All of them commit together,
			// or none do if any query throws.
			var result = new List<int>();
			try
			{
				conn.Open();
				using (var tran = conn.BeginTransaction())
				{
					foreach (var query in queries)
					{
						using (var command = this.myDBCommand(query, conn, tran))
						{
							result.Add(command.ExecuteNonQuery());
						}
					}
					tran.Commit();
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				conn.Close();
			}
			return result;
		}

		// Multiple queries in single transaction.
		protected IEnumerable<int> ExecuteNonQueries_TransactionNotCommit(IEnumerable<string> queries)
		{
			var result = new List<int>();
			try
			{
				// The connection is not opened here; the statements join the shared tran, which
				// the caller must already have begun.
				foreach (var query in queries)
				{
					using (var command = this.myDBCommand(query, conn, tran))
					{
						result.Add(command.ExecuteNonQuery());
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
			return result;
		}

		// Successive targeted-transactions.
		protected int ExecuteNonQuery2(string query)
		{
			int recordsAffected;
			// Runs in the shared transaction and leaves the connection state and the commit to the
			// caller.
			using (var command = this.myDBCommand(query, conn, tran))
			{
				recordsAffected = command.ExecuteNonQuery();
			}
		
			return recordsAffected;
		}

		// BulkInsert用。トランザクションコミットは最後の最後にやってほしい。
		protected int ExecuteNonQuery_TransactionNotCommit(string query)
		{
			int recordsAffected;
			using (var command = this.myDBCommand(query, conn, tran))
			{
				recordsAffected = command.ExecuteNonQuery();
			}

			return recordsAffected;
		}

		// execute query that has single result.
		// select count(*) from BOOKMARK
		protected object ExecuteScalar_TransactionNotCommit(string query)
		{
			object result;
			using (var command = this.myDBCommand(query, conn, tran))
			{
				result = command.ExecuteScalar();
			}
			return result;
		}

		// 트랜잭션이 있는 커맨드.
		private DbCommand myDBCommand(string query, DbConnection conn, DbTransaction tran)
		{
			// The casts must match the connection that the constructor created; the transaction
			// may be null, giving a command with no transaction.
			switch (dbType)
			{
				case DBType.Access:
					return new OleDbCommand(query, conn as OleDbConnection, tran as OleDbTransaction);
				case DBType.SQLite:
					return new SQLiteCommand(query, conn as SQLiteConnection, tran as SQLiteTransaction);
				default:
					throw new ArgumentException();
			}
		}

		// 트랜잭션이 없는 커맨드.
		private DbCommand myDBCommand(string query, DbConnection conn)
		{
			switch (dbType)
			{
				case DBType.Access:
					return new OleDbCommand(query, conn as OleDbConnection);
				case DBType.SQLite:
					return new SQLiteCommand(query, conn as SQLiteConnection);
				default:
					throw new ArgumentException();
			}
		}

		// adapter for OleDb
		private DbDataAdapter myAdapter(DbCommand command)
		{
			switch (dbType)
			{
				case DBType.Access:
					return new OleDbDataAdapter(command as OleDbCommand);
				case DBType.SQLite:
					return new SQLiteDataAdapter(command as SQLiteCommand);
				default:
					throw new ArgumentException();
			}
		}

		private DbDataAdapter myAdapter()
		{
			switch (dbType)
			{
				case DBType.Access:
					return new OleDbDataAdapter();
				case DBType.SQLite:
					return new SQLiteDataAdapter();
				default:
					throw new ArgumentException();
			}
		}

		// command builder for OleDb
		private DbCommandBuilder myBuilder(DbDataAdapter adapter)
		{
			switch (dbType)
			{
				case DBType.Access:
					return new OleDbCommandBuilder(adapter as OleDbDataAdapter);
				case DBType.SQLite:
					return new SQLiteCommandBuilder(adapter as SQLiteDataAdapter);
				default:
					throw new ArgumentException();
			}
		}

		// this should be called while transaction is opened.
		protected long GetLastInsertID()
		{
			// The command is created once and reused. It must run on the same connection and
			// transaction as the insert, because both identity queries report the last insert of
			// that connection.
			if (command == null) command = this.myDBCommand(string.Empty, conn, tran);
			command.Transaction = tran;
			switch (dbType)
			{
				case DBType.Access:
					command.CommandText = "SELECT @@IDENTITY;";
					return Convert.ToInt64(command.ExecuteScalar());
				case DBType.SQLite:
					command.CommandText = "SELECT last_insert_rowid();";
					return Convert.ToInt64(command.ExecuteScalar());
				default:
					throw new ArgumentException();
			}
		}

		// execute query that has resultSet
		// select A, B, C, D from Table
		protected DbDataReader ExecuteReader(string query)
		{
			DbDataReader reader = null;
			try
			{
				// Opens the connection only when needed and leaves it open, because the returned
				// reader still depends on it.
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}

				// Disposing the command here does not close the reader. The caller must close the
				// reader and then call ConnectionClose.
				using (var command = this.myDBCommand(query, conn, tran))
				{
					reader = command.ExecuteReader();
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally // 닫지 않고 사용중인 reader를 넘김.
			{
			}
			return reader;
		}

		protected DbDataReader ExecuteReader2(string query)
		{
			// Unlike ExecuteReader, this one never opens the connection, so ConnectionOpen must be
			// called first.
			DbDataReader reader = null;
			try
			{
				using (var command = this.myDBCommand(query, conn, tran))
				{
					reader = command.ExecuteReader();
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally // 닫지 않고 사용중인 reader를 넘김.
			{
			}
			return reader;
		}

		public void ConnectionOpen()
		{
			conn.Open();
		}

		public void BeginTransaction()
		{
			// The connection must already be open. The new transaction replaces any earlier one
			// held in tran.
			tran = conn.BeginTransaction();
		}

		public void TransactionCommit()
		{
			// Throws if BeginTransaction has not been called, since tran would still be null.
			tran.Commit();
		}

		public void TransactionRollback()
		{
			tran.Rollback();
		}

		public void ConnectionClose()
		{
			// Checks the state first so that calling it twice, or on a connection that was never
			// opened, does no harm.
			if (conn.State == ConnectionState.Open)
			{
				conn.Close();
			};
		}
	}
}
