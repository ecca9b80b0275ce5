/*
 * Reads and writes data-unit and data-unit-option rows, and runs a few scalar checks on a parent
 * data unit. Each method fetches its SQL text from the query store under its own method name. It
 * then fills {n} placeholders with string.Format or appends a WHERE clause, and hands the text to
 * the base Execute, ExecuteScalar or ExecuteNonQuery. Text values that go inside quoted literals
 * pass through EscapeLiteral first. The query store lives as long as the object and is released in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Core;

namespace CommonXDAO
{
    public class DataUnitDAO : BaseDAO
    {
        /// <summary>
        /// Query store loaded from ScannedDataQuery.sssetting, shared by every method and owned by
        /// this instance, so it is unusable after Dispose.
        /// </summary>
        private XControler xc;

        public DataUnitDAO(string connString, DBType targetDB)
            : base(connString, targetDB)
        {
            // The path is built from the folder of the executing assembly, not the working
            // directory, so the settings file must sit beside the DLL.
            xc = new XControler(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ScannedDataQuery.sssetting"));
        }
        /// <summary>
        /// The query store is released only on an explicit Dispose, not from a finalizer path, and
        /// the disposed guard stops a second call from disposing it again before base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    xc.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        public DataTable GetDataUnit()
        {
            // GetCurrentMethod().Name yields "GetDataUnit" for both overloads, so they share one
            // stored query; renaming a method silently changes which text is loaded.
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            return Execute(sql);
        }
        public DataTable GetDataUnit(string target)
        {
            // The stored text must end where a WHERE clause can follow; target is appended
            // verbatim, e.g. "ID = 5" gives "<stored text> WHERE ID = 5".
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return Execute(sql.ToString());
        }
        /// <summary>
        /// The Insert, Update and Delete wrappers that take a DataTable have identical bodies, so
        /// which one is called changes nothing here; the effect depends on the base
        /// ExecuteScalar(DataTable) and the rows in dt.
        /// </summary>
        public bool InsertDataUnit(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool UpdateDataUnit(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool DeleteDataUnit(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        /// <summary>
        /// Same WHERE-append pattern as the filtered reader, but it returns the count reported by
        /// ExecuteNonQuery instead of rows.
        /// </summary>
        public int DeleteDataUnit(string target)
        {
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return ExecuteNonQuery(sql.ToString());
        }

        public DataTable GetDataunitOption()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            return Execute(sql);
        }

        public DataTable GetDataunitOption(string target)
        {
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return Execute(sql.ToString());
        }

        public bool InsertDataunitOption(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool UpdateDataunitOption(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool DeleteDataunitOption(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public int DeleteDataunitOption(string target)
        {
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return ExecuteNonQuery(sql.ToString());
        }

        public void DeleteDataUnitOptionFrameLessInfo(long dataunitID, List<string> dataUnitOptionNameList)
        {
            // Runs one statement per name, so an empty list executes nothing and N names mean N
            // separate executions; {0} takes the ID and {1} the escaped name.
            foreach (string dataUnitOptionName in dataUnitOptionNameList)
            {
                string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
                sql = string.Format(sql, dataunitID, EscapeLiteral(dataUnitOptionName));
                ExecuteScalar(sql);
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal, e.g. it's becomes
        /// it''s; null stays null, and string.Format renders a null argument as an empty string.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Passes its own name so GetMaxID looks up the query stored under GetMaxIDDataUnit;
        /// calling GetCurrentMethod inside GetMaxID would always give "GetMaxID".
        /// </summary>
        public int GetMaxIDDataUnit()
        {
            return GetMaxID(MethodBase.GetCurrentMethod().Name);
        }
        public int GetMaxIDDataunitOption()
        {
            return GetMaxID(MethodBase.GetCurrentMethod().Name);
        }
        public int GetMaxID(string methodName)
        {
            string sql = xc.GetStringBy(methodName, "");
            // A MAX over no rows returns DBNull, whose ToString() is empty, so an empty table
            // yields 0; otherwise a result such as "42" parses to 42.
            string result = ExecuteScalar(sql).ToString();
            if (string.IsNullOrEmpty(result))
            {
                return 0;
            }
            else
            {
                return int.Parse(result);
            }
        }
        /// <summary>
        /// Runs the caller's text as given; the scalar must be a boxed int, because unboxing a long
        /// or decimal with (int) throws InvalidCastException.
        /// </summary>
        public int AddFolder(string target)
        {
            return (int)ExecuteScalar(target);
        }

        public DataTable GetDataUnit_Year(string dataunitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The ID string replaces {0} exactly as passed; the Subject and Work readers below
            // follow the same single-placeholder pattern.
            sql = string.Format(sql, dataunitID);
            return Execute(sql);
        }

        public DataTable GetDataUnit_Subject(string dataunitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, dataunitID);
            return Execute(sql);
        }

        public DataTable GetDataUnit_Work(string dataunitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, dataunitID);
            return Execute(sql);
        }

        public bool? CheckUseDistributedScoring(long parentDataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, parentDataUnitID);
            object res = ExecuteScalar(sql);
            // A null scalar maps to null, so callers can tell "no value" apart from false; any
            // other value goes through Convert.ToBoolean, so 1 gives true and 0 gives false.
            if (res == null)
            {
                return null;
            }
            return Convert.ToBoolean(res);
        }

        /// <summary>
        /// Same null-versus-bool contract as CheckUseDistributedScoring, using its own stored
        /// query.
        /// </summary>
        public bool? CheckIsPermitNotScoring(long parentDataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, parentDataUnitID);
            object res = ExecuteScalar(sql);
            if (res == null)
            {
                return null;
            }
            return Convert.ToBoolean(res);
        }

        public DataTable InsertDataUnitOption(long dataunitId, string dataunitOptionName, string dataUnitOptionType)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The ID fills {0} and the two escaped strings fill {1} and {2}; the statement runs
            // through Execute, so any rows it returns come back as the table.
            sql = string.Format(sql, dataunitId, EscapeLiteral(dataunitOptionName), EscapeLiteral(dataUnitOptionType));
            return Execute(sql);
        }

        public DataTable UpdateDataUnitOption(long dataunitId, string dataunitOptionName, string newDataUnitOptionType)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, dataunitId, EscapeLiteral(dataunitOptionName), EscapeLiteral(newDataUnitOptionType));
            return Execute(sql);
        }

        public void UnSetUseDistributedScoring(long parentDataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, parentDataUnitID);
            // The count returned by ExecuteNonQuery is discarded.
            ExecuteNonQuery(sql);
        }

        public  bool CheckIsPreInstallData(long dataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, dataUnitID);
            object res = ExecuteScalar(sql);
            // Only a null scalar counts as false; any returned value, even 0 or DBNull, makes this
            // true, so the stored query has to return no value when the unit does not qualify.
            if (res == null)
            {
                return false;
            }
            return true;
        }
    }
}
