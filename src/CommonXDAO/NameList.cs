/*
 * Data access for the NAMELIST table and its ATTRIBUTE and PROPERTY companions, with SQL read from
 * ScannedDataQuery.sssetting under each calling method's name. Readers either run the stored query
 * or append a WHERE condition written by the caller. Writers hand a DataTable to the base
 * ExecuteScalar or run a filtered delete. Max-ID helpers map an empty table to 0, and a children
 * lookup turns one parent's scalar into an int. Nothing here creates missing tables.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Core;

namespace CommonXDAO
{
    public class NameList : BaseDAO
    {
        /// <summary>
        /// Query store shared by every method and disposed together with this object.
        /// </summary>
        private XControler xc;

        public NameList(string connString, DBType targetDB)
            : base(connString, targetDB)
        {
            xc = new XControler(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ScannedDataQuery.sssetting"));
        }
        /// <summary>
        /// Only explicit disposal releases the query store; once disposed is set, repeat calls do
        /// nothing.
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

        public DataTable GetNAMELIST()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            return Execute(sql);
        }
        public DataTable GetNAMELIST(string target)
        {
            // Shares its stored text with the no-argument overload; target is appended after WHERE
            // exactly as written.
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return Execute(sql.ToString());
        }
        public int GetNAMELIST_Children(long parentId)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, parentId);
            object obj = ExecuteScalar(sql);
            // Convert.ToInt32 maps a null scalar to 0, and a numeric result such as 3L becomes 3.
            return Convert.ToInt32(obj);
        }
        /// <summary>
        /// Insert, Update and Delete have identical bodies; what they do depends on the base
        /// ExecuteScalar(DataTable) and the rows in dt.
        /// </summary>
        public bool InsertNAMELIST(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool UpdateNAMELIST(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool DeleteNAMELIST(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public int DeleteNAMELIST(string target)
        {
            // Returns the count from ExecuteNonQuery; the two filtered deletes further down use
            // the same WHERE-append pattern.
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return ExecuteNonQuery(sql.ToString());
        }

        public DataTable GetNAMELISTATTRIBUTE()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            return Execute(sql);
        }
        public DataTable GetNAMELISTATTRIBUTE(string target)
        {
            // Mirrors the NAMELIST reader, pulling the text stored under GetNAMELISTATTRIBUTE and
            // adding the caller's condition.
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return Execute(sql.ToString());
        }
        public bool InsertNAMELISTATTRIBUTE(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool UpdateNAMELISTATTRIBUTE(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool DeleteNAMELISTATTRIBUTE(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public int DeleteNAMELISTATTRIBUTE(string target)
        {
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return ExecuteNonQuery(sql.ToString());
        }

        public DataTable GetNAMELISTPROPERTY()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            return Execute(sql);
        }
        public DataTable GetNAMELISTPROPERTY(string target)
        {
            // The property readers and writers repeat the same pattern, each keyed by its own
            // method name.
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return Execute(sql.ToString());
        }
        public bool InsertNAMELISTPROPERTY(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool UpdateNAMELISTPROPERTY(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public bool DeleteNAMELISTPROPERTY(DataTable dt)
        {
            return ExecuteScalar(dt);
        }
        public int DeleteNAMELISTPROPERTY(string target)
        {
            StringBuilder sql = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            sql.Append(" WHERE ");
            sql.Append(target);
            return ExecuteNonQuery(sql.ToString());
        }

        public int GetMaxIDNameList()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // An empty table gives DBNull, which becomes an empty string and then 0, while IDs 1
            // to 5 give 5.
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
            // Shares its name with ElectionSettingDAO.GetMaxIDAttribute but reads from
            // ScannedDataQuery.sssetting, so the two can run different SQL.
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
                // int.Parse throws on any non-integer text, so the stored query must return an
                // integral value within int range.
                return int.Parse(result);
            }
        }
    }
}
