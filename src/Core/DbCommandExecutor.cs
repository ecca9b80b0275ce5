using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Text;

namespace Core
{
    /// <summary>
    /// BaseDAOから使うSQL実行クラスの共通部分です。
    /// 接続が閉じていれば開いて実行後に閉じ、開いていれば(トランザクション中など)開いたままにします。
    /// </summary>
    public abstract class DbCommandExecutorBase
    {
        /// <summary>
        /// dbType must match the connection's concrete class. A mismatch fails at the cast, and any
        /// other enum value throws ArgumentException. The two helpers below follow the same rule.
        /// </summary>
        protected static DbCommand CreateCommand(DbConnection conn, string query, BaseDAO.DBType dbType)
        {
            switch (dbType)
            {
                case BaseDAO.DBType.Access:
                    return new OleDbCommand(query, (OleDbConnection)conn);
                case BaseDAO.DBType.SQLite:
                    return new SQLiteCommand(query, (SQLiteConnection)conn);
                default:
                    throw new ArgumentException();
            }
        }

        protected static DbDataAdapter CreateAdapter(DbCommand command, BaseDAO.DBType dbType)
        {
            switch (dbType)
            {
                case BaseDAO.DBType.Access:
                    return new OleDbDataAdapter((OleDbCommand)command);
                case BaseDAO.DBType.SQLite:
                    return new SQLiteDataAdapter((SQLiteCommand)command);
                default:
                    throw new ArgumentException();
            }
        }

        protected static DbCommandBuilder CreateBuilder(DbDataAdapter adapter, BaseDAO.DBType dbType)
        {
            switch (dbType)
            {
                case BaseDAO.DBType.Access:
                    return new OleDbCommandBuilder((OleDbDataAdapter)adapter);
                case BaseDAO.DBType.SQLite:
                    return new SQLiteCommandBuilder((SQLiteDataAdapter)adapter);
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// 接続を開いた状態でworkを実行します。ここで開いた接続だけを閉じます。
        /// </summary>
        protected static object RunOnOpenConnection(DbConnection conn, Func<object> work)
        {
            bool openedHere = false;
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
                openedHere = true;
            }
            try
            {
                return work();
            }
            finally
            {
                // Close runs even when work throws, so a connection opened here never outlives the
                // call. One opened by the caller is never closed here.
                if (openedHere)
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// 結果セットを返すSQLを実行し、DataTableで返します。
    /// </summary>
    public class DbCommandExecutor : DbCommandExecutorBase
    {
        public object Execute(DbConnection conn, string query, BaseDAO.DBType dbType)
        {
            return RunOnOpenConnection(conn, () =>
            {
                var dt = new DataTable();
                // Fill(既定でキー制約なし)を使う。結合の結果などで重複する行があっても読める。
                using (var command = CreateCommand(conn, query, dbType))
                using (var adapter = CreateAdapter(command, dbType))
                {
                    adapter.Fill(dt);
                }
                return dt;
            });
        }
    }

    /// <summary>
    /// 単一の値を返すSQLを実行し、その値をobjectで返します。
    /// </summary>
    public class DbCommandExecutor_ExecuteScalar_ReturnObject : DbCommandExecutorBase
    {
        public object Execute(DbConnection conn, string query, BaseDAO.DBType dbType)
        {
            return RunOnOpenConnection(conn, () =>
            {
                using (var command = CreateCommand(conn, query, dbType))
                {
                    // ExecuteScalar returns the first column of the first row. No rows gives null,
                    // and a NULL value gives DBNull.
                    return command.ExecuteScalar();
                }
            });
        }
    }

    /// <summary>
    /// INSERT文を実行し、同じ接続で採番されたIDをlong(ボックス化)で返します。
    /// </summary>
    public class DbCommandExecutor_Insert_ReturnLong : DbCommandExecutorBase
    {
        public object Execute(DbConnection conn, string query, BaseDAO.DBType dbType)
        {
            return RunOnOpenConnection(conn, () =>
            {
                using (var command = CreateCommand(conn, query, dbType))
                {
                    command.ExecuteNonQuery();
                }
                // 採番値は接続ごとに保持されるので、閉じる前に同じ接続で取得する
                string identityQuery = dbType == BaseDAO.DBType.Access ? "SELECT @@IDENTITY;" : "SELECT last_insert_rowid();";
                using (var command = CreateCommand(conn, identityQuery, dbType))
                {
                    // Convert.ToInt64 turns the provider's numeric type into long. A null result
                    // becomes 0, and DBNull throws InvalidCastException.
                    return (object)Convert.ToInt64(command.ExecuteScalar());
                }
            });
        }
    }

    /// <summary>
    /// DataTableの変更(追加・更新・削除)を、DataAdapterとCommandBuilderで同名のテーブルに反映します。
    /// </summary>
    public class DbCommandExecutor_UpdateDt_ReturnBool : DbCommandExecutorBase
    {
        /// <summary>
        /// dt.TableName must be the database table's name and each column name one of its columns,
        /// since both are built into the SELECT the builder works from.
        /// </summary>
        public object Execute(DbConnection conn, DataTable dt, BaseDAO.DBType dbType)
        {
            return RunOnOpenConnection(conn, () =>
            {
                // The builder derives INSERT, UPDATE and DELETE from this SELECT. Updates and
                // deletes need a primary key or unique column in the table.
                using (var command = CreateCommand(conn, CreateSelectCommand(dt), dbType))
                using (var adapter = CreateAdapter(command, dbType))
                using (var builder = CreateBuilder(adapter, dbType))
                {
                    // Quotes are set before Update, when the commands are generated. The brackets
                    // match those in CreateSelectCommand.
                    builder.QuotePrefix = "[";
                    builder.QuoteSuffix = "]";
                    // Rows are sent according to their RowState and accepted afterwards, so the
                    // table shows no pending changes once this returns.
                    adapter.Update(dt);
                }
                // Always true. A failure comes out as an exception.
                return (object)true;
            });
        }

        /// <summary>
        /// テーブルTに列a,bがあれば "SELECT [a], [b] FROM [T];" を作ります。
        /// </summary>
        private static string CreateSelectCommand(DataTable dt)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("SELECT ");
            // With no columns the text becomes "SELECT  FROM [T];".
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (i != 0) stringBuilder.Append(", ");
                stringBuilder.Append("[");
                stringBuilder.Append(dt.Columns[i].ColumnName);
                stringBuilder.Append("]");
            }
            stringBuilder.Append(" FROM [");
            stringBuilder.Append(dt.TableName);
            stringBuilder.Append("];");
            return stringBuilder.ToString();
        }
    }
}
