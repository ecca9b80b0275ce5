/*
 * Manages a SQLite table of downloaded files keyed by data unit and image-file order number. It
 * can create the table, check that it exists, add optional StudentID and StudentName columns and
 * test for them, and insert, list and delete rows. Each method fetches its SQL from
 * ScannedDataQuery.sssetting by its own name, fills placeholders and runs the text through the
 * base executors.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Core;

namespace CommonXDAO
{
    public class DownloadDAO : BaseDAO
    {
        private XControler xc;
        /// <summary>
        /// The base is always opened with DBType.SQLite.
        /// </summary>
        public DownloadDAO(string connectionString, BaseDAO.DBType targetD)
            : base(connectionString, BaseDAO.DBType.SQLite)
        {
            xc = new XControler(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ScannedDataQuery.sssetting"));
        }
        /// <summary>
        /// Releases the query store on explicit disposal only; the disposed flag makes repeat calls
        /// do nothing.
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

        public void CreateTableDownloadFile()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Executes the stored create statement through ExecuteScalar and ignores the result.
            ExecuteScalar(sql);
        }

        public bool ExecuteScalarTable(DataTable dt)
        {
            return ExecuteScalar(dt);
        }

        public void DeleteDownLoadFile(long imageFileOrderNumber)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, imageFileOrderNumber);
            ExecuteNonQuery(sql);
        }

        public void DeleteDownLoadFile_DataUnitID(long dataunitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, dataunitID);
            ExecuteNonQuery(sql);
        }

        public bool ExisitTable(string tableName)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, tableName);
            var exisit = ExecuteScalar(sql);
            // The scalar is unboxed as long, which matches SQLite's 64-bit integer results; a
            // count of 1 gives true and 0 gives false, and any other boxed type throws
            // InvalidCastException.
            if ((long)exisit > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public DataTable GetSelectTableDownloadFile(long DataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, DataUnitID);
            DataTable dt = Execute(sql);
            // Gives the result the fixed name DownLoadFile; anything that looks the table up by
            // name depends on this exact spelling.
            dt.TableName = "DownLoadFile";
            return dt;
        }

        public void InsertDownloadFile(long DATAUNITID,
            string DOWNLOADFILENAME,
            long ImageFileOrderNumber,
            string CLASSID, string COURSEWORKID, string STUDENTSUBMISSIONID, string GOOGLEDRIVEFILEID, string STUDENTID, string STUDENTNAME )
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Placeholders {0} to {8} follow the parameter order; every string is escaped so a
            // quote in a file or student name stays inside its literal, while the two numbers are
            // formatted directly.
            sql = string.Format(sql, DATAUNITID, EscapeLiteral(DOWNLOADFILENAME), ImageFileOrderNumber, EscapeLiteral(CLASSID), EscapeLiteral(COURSEWORKID), EscapeLiteral(STUDENTSUBMISSIONID), EscapeLiteral(GOOGLEDRIVEFILEID), EscapeLiteral(STUDENTID), EscapeLiteral(STUDENTNAME));
            ExecuteNonQuery(sql);
        }

        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public void addColumn_StudentID()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Runs the stored column-adding statement with no existence check of its own;
            // ExistStudentIDColumn is the matching test.
            ExecuteNonQuery(sql);
        }

        public bool ExistStudentIDColumn()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Convert.ToBoolean turns a numeric scalar into a flag, e.g. 1 gives true and 0 gives
            // false.
            return Convert.ToBoolean(ExecuteScalar(sql));
        }

        public void addColumn_StudentName()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Like addColumn_StudentID, this adds the column without checking;
            // ExistStudentNameColumn is its matching test.
            ExecuteNonQuery(sql);
        }

        public bool ExistStudentNameColumn()
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            return Convert.ToBoolean(ExecuteScalar(sql));
        }
    }
}
