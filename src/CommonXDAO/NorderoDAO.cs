/*
 * Resolves a data-unit ID from descriptive keys and loads tables linked to a data unit or its
 * parent: questions, groups, mark categories, parts, category scores, scanned pages and image
 * files. All SQL comes from NorderoQuery.sssetting, looked up by the calling method's name, with
 * IDs and keys put in through string.Format. Most loaders set a fixed TableName on the result. The
 * scalar helpers turn DBNull into 0 or an empty string.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Core;

namespace CommonXDAO
{
    public class NorderoDAO : BaseDAO
    {
        /// <summary>
        /// Query store for NorderoQuery.sssetting, owned by this instance and released in Dispose.
        /// </summary>
        private XControler xc;

        public NorderoDAO(string connString, DBType targetDB)
            : base(connString, targetDB)
        {
            xc = new XControler(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "NorderoQuery.sssetting"));
        }
        /// <summary>
        /// Disposes the query store only on explicit disposal; the guard makes later calls do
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

        public long GetDATAUNITID(string nenndo, string subject, string grade, string times)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The four keys fill {0} to {3} without escaping or quoting by this code, so any
            // quoting must be part of the stored text.
            sql = string.Format(sql, nenndo, subject, grade, times);
            object obj = ExecuteScalar(sql);
            // DBNull returns 0, and a null scalar also gives 0 through Convert.ToInt32, so 0 means
            // no match either way.
            if (obj == DBNull.Value) return 0;
            return System.Convert.ToInt32(obj);
        }

        public int GetDATAUNITID_2023ScienceTests(string nenndo, string subject, string publisher, string grade, string type, string times)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Six keys fill {0} to {5} in parameter order, with publisher third, between subject
            // and grade.
            sql = string.Format(sql, nenndo, subject, publisher, grade, type, times);
            object obj = ExecuteScalar(sql);
            if (obj == DBNull.Value) return 0;
            return System.Convert.ToInt32(obj);
        }

        public int GetDATAUNITID_2023Tests(string nenndo, string subject, string grade, string type, string times)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, nenndo, subject, grade, type, times);
            // Same zero-on-DBNull rule as the other ID lookups, with five keys and no publisher.
            object obj = ExecuteScalar(sql);
            if (obj == DBNull.Value) return 0;
            return System.Convert.ToInt32(obj);
        }

        public DataTable GetQUESTIONTABLE(long dataunitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The ID fills {0}; the table keeps whatever name Execute gives it, unlike the renamed
            // loaders below.
            sql = string.Format(sql, dataunitID);
            return Execute(sql);
        }

        public DataTable GetQUESTIONTABLEGROUPOWNER(string parentid)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // parentid is a string here and goes into {0} as passed.
            sql = string.Format(sql, parentid);
            return Execute(sql);
        }

        public DataTable GetCATEGORYSCOREAREA(long dataunitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, dataunitID);
            return Execute(sql);
        }

        public DataTable GetGroupByParentDataUnitID(long parentDataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, parentDataUnitID);
            DataTable dt = Execute(sql);
            // Fixed name Groups; the other loaders use MarkCategory, MapFrameLessPart, Part,
            // CategoryScore, ScannedDataPage, MapMarkCategoryPart and ImageFile, and these names
            // must stay distinct if the tables are held together.
            dt.TableName = "Groups";
            return dt;
        }

        public DataTable GetMarkCategoryByParentDataUnitID(long parentDataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, parentDataUnitID);
            DataTable dt = Execute(sql);
            dt.TableName = "MarkCategory";
            return dt;
        }

        public DataTable GetMapFrameLessPart(long parentid)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, parentid);
            DataTable dt = Execute(sql);
            dt.TableName = "MapFrameLessPart";
            return dt;
        }
        public DataTable GetPartByParentDataUnitID(long parentDataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, parentDataUnitID);
            DataTable dt = Execute(sql);
            dt.TableName = "Part";
            return dt;
        }

        public DataTable GetCategoryScoreByParentDataUnitID(long dataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The single ID argument fills {0}, as in the parent-ID loaders.
            sql = string.Format(sql, dataUnitID);
            DataTable dt = Execute(sql);
            dt.TableName = "CategoryScore";
            return dt;
        }

        public DataTable GetScannedDataPageByParentDataUnitID(long parentDataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, parentDataUnitID);
            DataTable dt = Execute(sql);
            dt.TableName = "ScannedDataPage";
            return dt;
        }

        public DataTable GetMapMarkCategoryPartByParentDataUnitID(long parentDataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, parentDataUnitID);
            DataTable dt = Execute(sql);
            dt.TableName = "MapMarkCategoryPart";
            return dt;
        }

        public DataTable GetImageFileByParentDataUnitIDCA(long parentDataUnitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, parentDataUnitID);
            DataTable dt = Execute(sql);
            dt.TableName = "ImageFile";
            return dt;
        }

        public string getSheetType(long dataunitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, dataunitID);
            // ToString turns a DBNull result into an empty string, so a unit with no stored value
            // returns "".
            return ExecuteScalar(sql).ToString();
        }

        public string getDataUnitName(long dataunitID)
        {
            string sql = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            sql = string.Format(sql, dataunitID);
            // Same scalar-to-string conversion, applied to the unit's name query.
            return ExecuteScalar(sql).ToString();
        }
    }
}
