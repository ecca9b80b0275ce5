/*
 * Data access for three runner tables, RUNNER, RUNNERATTRIBUTE and RUNNERPROPERTY, with queries
 * taken from ElectionSettingQuery.sssetting by method name. Each reader first checks that its
 * table exists and creates it if not, so reads work on a fresh database. Insert, update and delete
 * skip that check and need the table to exist already. Max-ID lookups turn an empty table into 0,
 * and two extra readers pull columns tied to a parent data unit.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Core;

namespace CommonXDAO
{
    public class ElectionSettingDAO : BaseDAO
    {
        /// <summary>
        /// Query store built from ElectionSettingQuery.sssetting, not the
        /// ScannedDataQuery.sssetting used by the sibling DAOs; owned and disposed by this
        /// instance.
        /// </summary>
        private XControler xc;

        public ElectionSettingDAO(string connString, DBType targetDB)
            : base(connString, targetDB)
        {
            xc = new XControler(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ElectionSettingQuery.sssetting"));
        }

        /// <summary>
        /// Disposes the query store once, and only when disposing is true, before the base releases
        /// its own resources.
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

        public bool ExisitTable(string tableName)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, tableName);
            var exisit = ExecuteScalar(sql);
            // Unboxes the scalar as long, so the stored count query must yield a 64-bit integer;
            // any positive count means the table exists.
            if ((long)exisit > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void GetCreateTableRunner()
        {
            // Runs the stored create statement for RUNNER and discards the result; the readers
            // below call it only after ExisitTable reports the table missing.
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            ExecuteScalar(sql);
        }
        public void GetCreateTableRunnerAttribute()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            ExecuteScalar(sql);
        }
        public void GetCreateTableRUNNERProperty()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            ExecuteScalar(sql);
        }
        public DataTable GetRUNNER()
        {
            // Create-if-missing runs on every call, adding one existence query before the read
            // itself.
            if (!ExisitTable("RUNNER"))
            {
                GetCreateTableRunner();
            }
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            return Execute(sql);
        }
        public DataTable GetRUNNER(string target)
        {
            if (!ExisitTable("RUNNER"))
            {
                GetCreateTableRunner();
            }
            // Both overloads share the text stored under GetRUNNER; this one appends WHERE and the
            // caller's condition verbatim, so the stored text must not already end in a WHERE
            // clause.
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return Execute(sql.ToString());
        }
        public bool InsertRUNNER(DataTable dt)
        {
            // The DataTable write wrappers have identical bodies and never create the table, so on
            // a new database a reader or creator must run first.
            return ExecuteScalar(dt);
        }
        public bool UpdateRUNNER(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool DeleteRUNNER(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public int DeleteRUNNER(string target)
        {
            // Filtered delete that returns the count from ExecuteNonQuery; unlike the readers, it
            // does not create the table first.
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return ExecuteNonQuery(sql.ToString());
        }

        public DataTable GetRUNNERATTRIBUTE()
        {
            // Same create-then-read pattern for RUNNERATTRIBUTE, with the check using the literal
            // table name.
            if (!ExisitTable("RUNNERATTRIBUTE"))
            {
                GetCreateTableRunnerAttribute();
            }
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            return Execute(sql);
        }
        public DataTable GetRUNNERATTRIBUTE(string target)
        {
            if (!ExisitTable("RUNNERATTRIBUTE"))
            {
                GetCreateTableRunnerAttribute();
            }
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return Execute(sql.ToString());
        }
        public bool InsertRUNNERATTRIBUTE(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool UpdateRUNNERATTRIBUTE(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool DeleteRUNNERATTRIBUTE(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public int DeleteRUNNERATTRIBUTE(string target)
        {
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return ExecuteNonQuery(sql.ToString());
        }

        public DataTable GetRUNNERPROPERTY()
        {
            // The name passed to ExisitTable must match the table built by the stored create
            // statement, or the check fails on every call and the create is attempted each time.
            if (!ExisitTable("RUNNERPROPERTY"))
            {
                GetCreateTableRUNNERProperty();
            }
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            return Execute(sql);
        }
        public DataTable GetRUNNERPROPERTY(string target)
        {
            if (!ExisitTable("RUNNERPROPERTY"))
            {
                GetCreateTableRUNNERProperty();
            }
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return Execute(sql.ToString());
        }
        public bool InsertRUNNERPROPERTY(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool UpdateRUNNERPROPERTY(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool DeleteRUNNERPROPERTY(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public int DeleteRUNNERPROPERTY(string target)
        {
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return ExecuteNonQuery(sql.ToString());
        }

        public int GetMaxIDRUNNER()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // DBNull from MAX on an empty table turns into an empty string and then 0; rows with
            // IDs 3 and 7 give 7.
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
        public int GetMaxIDAttribute()
        {
            // Looked up as GetMaxIDAttribute in this class's own settings file, so it can run
            // different SQL from the same-named method in NameList.
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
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
        public int GetMaxIDProperty()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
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

        public DataTable getReadData(string columnStr, string parentDataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // columnStr fills {0} verbatim, so it must already be a valid column list such as "A,
            // B"; the parent ID fills {1}.
            sql = string.Format(sql, columnStr, parentDataUnitID);
            return Execute(sql);
        }

        public DataTable getColumnNameFromMarkCategory(string parentDataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The parent ID string fills the single {0} placeholder as passed.
            sql = string.Format(sql, parentDataUnitID);
            return Execute(sql);
        }
    }
}
