/*
 * Runs SQL text obtained from an XControler, opened on ScannedDataQuery.sssetting, against the
 * database through BaseDAO. Every query method passes its own method name to xc.GetStringBy and
 * treats the returned string as SQL. It then does one of three things: runs the text as is,
 * appends caller-written WHERE or ORDER BY text, or fills string.Format placeholders with ids and
 * names. Overloads share a name, so a filtered overload starts from the same text as its
 * unfiltered twin. Max-ID methods map an empty scalar to 0, and Update methods hand a DataTable to
 * the base class.
 */
using Core;
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommonXDAO
{
    /// <summary>
    /// Each instance owns one XControler for its whole life, so dispose it to release that object
    /// along with whatever BaseDAO releases.
    /// </summary>
    public class Question : BaseDAO
    {
        /// <summary>
        /// Set once in the constructor and read by every query method. Dispose releases it, so
        /// query methods are not usable after disposal.
        /// </summary>
        private XControler xc;

        public Question(string connString, DBType targetDB) : base(connString, targetDB)
        {
            // The file is resolved beside the executing assembly's file, not the working
            // directory, so ScannedDataQuery.sssetting must be deployed next to this DLL. The
            // connection string and database type go to BaseDAO unchanged.
            this.xc = new XControler(System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "ScannedDataQuery.sssetting"));
        }

        /// <summary>
        /// xc is released only on the disposing path, never from a finalizer. base.Dispose runs
        /// inside the same guard, so a second call does nothing here.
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
        public DataTable GetQUESTION()
        {
            // GetCurrentMethod().Name gives "GetQUESTION" for both overloads, so this and the
            // filtered overload below read the same text. Renaming either method changes the key
            // passed to xc.
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            return base.Execute(query);
        }

        public DataTable GetQUESTION(string whereStr)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // whereStr is appended as given after " WHERE ", so it must be a bare condition such
            // as ID = 5 without the keyword. An empty whereStr leaves a dangling WHERE.
            query += " WHERE ";
            query += whereStr;
            return base.Execute(query);
        }

        public DataTable GetQUESTIONCATEGORYITEM()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            return base.Execute(query);
        }

        public DataTable GetQUESTIONCATEGORYITEM(string whereStr)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query += " WHERE ";
            query += whereStr;
            return base.Execute(query);
        }

        public DataTable GetQUESTIONCATEGORY()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            return base.Execute(query);
        }

        public DataTable GetQUESTIONCATEGORY(string whereStr)
        {
            StringBuilder query = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            query.Append(" WHERE ");
            query.Append(whereStr);
            // Unlike the other filtered queries, this one appends a semicolon after the condition,
            // so nothing can be added after whereStr.
            return base.Execute(query.ToString() + ";");

        }
        public int GetMaxIDQUESTION()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");

            // The scalar is read as text so that an empty result can be detected.
            // DBNull.Value.ToString() returns an empty string.
            string maxID = this.ExecuteScalar(query).ToString();

            // An empty text, as a MAX over no rows would give, maps to 0, so max + 1 yields 1 for
            // an empty table. Otherwise "17" parses to 17.
            if (string.IsNullOrEmpty(maxID))
            {
                return 0;
            }
            else
            {
                return int.Parse(maxID);
            }


        }


        public int GetMaxIDQUESTIONCATEGORY()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
             
            // Same empty-to-0 rule as GetMaxIDQUESTION.
            string maxID = this.ExecuteScalar(query).ToString();

            if (string.IsNullOrEmpty(maxID))
            {
                return 0;
            }
            else
            {
                return int.Parse(maxID);
            }


        }


        public int GetMaxIDQUESTIONSCORER()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");

            string maxID = this.ExecuteScalar(query).ToString();

            if (string.IsNullOrEmpty(maxID))
            {
                return 0;
            }
            else
            {
                return int.Parse(maxID);
            }


        }

        public bool UpdateQUESTION(DataTable dt)
        {
            // The method name is not passed on, so the DataTable is the only input. All Update
            // methods here forward to the same base overload and return its bool unchanged.
            return this.ExecuteScalar(dt);
        }

        public bool UpdateQUESTIONCATEGORY(DataTable dt)
        {
            return this.ExecuteScalar(dt);
        }

        public bool UpdateQUESTIONCATEGORYITEM(DataTable dt)
        {
            return this.ExecuteScalar(dt);
        }
        public bool UpdateQUESTIONCATEGORYITEMMASTER(DataTable dt)
        {
            return this.ExecuteScalar(dt);
        }
        public bool UpdateQUESTIONSCORER(DataTable dt)
        {
            return this.ExecuteScalar(dt);
        }
        public DataTable GetQUESTIONCATEGORYITEMMASTER(string whereStr)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query += " WHERE ";
            query += whereStr;
            return base.Execute(query);
        }

        public DataTable GetQUESTIONCATEGORYITEMMASTER(string whereStr, string orderStr)
        {
            // The WHERE and ORDER BY texts are appended in that order, so whereStr must not
            // contain its own ORDER BY. orderStr takes column text such as ID DESC.
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query += " WHERE ";
            query += whereStr;
            query += " ORDER BY ";
            query += orderStr;
            return base.Execute(query);
        }


        public int GetMaxIDQUESTIONCATEGORYITEMMASTER()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
 
            string maxID = this.ExecuteScalar(query).ToString();

            if (string.IsNullOrEmpty(maxID))
            {
                return 0;
            }
            else
            {
                return int.Parse(maxID);
            }


        }

        public int GetCountIDQUESTION()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
             
            // The cast unboxes, so it succeeds only when the scalar is a boxed Int32. The filtered
            // overload uses Convert.ToInt32, which also converts other numeric types such as
            // Int64.
            return (int)this.ExecuteScalar(query);
        }

        public int GetCountIDQUESTION(string whereStr)
        {
            StringBuilder query = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            query.Append(" WHERE ");
            query.Append(whereStr);
            return Convert.ToInt32(this.ExecuteScalar(query.ToString()));
        }

        public void DeleteQUESTION(string whereStr)
        {
            // The delete text receives the caller's condition as given. An empty whereStr leaves a
            // bare WHERE with nothing after it.
            StringBuilder query = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            query.Append(" WHERE ");
            query.Append(whereStr);
            this.Execute(query.ToString());

        }

        public void DeleteQUESTIONCATEGORY(string whereStr)
        {
            StringBuilder query = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            query.Append(" WHERE ");
            query.Append(whereStr);
            this.Execute(query.ToString());

        }

        public void DeleteQUESTIONCATEGORYITEM(string whereStr)
        {
            StringBuilder query = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            query.Append(" WHERE ");
            query.Append(whereStr);
            this.Execute(query.ToString());

        }

        public void DeleteQUESTIONCATEGORYITEMMASTER(string whereStr)
        {
            StringBuilder query = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            query.Append(" WHERE ");
            query.Append(whereStr);
            this.Execute(query.ToString());

        }

        public void DeleteQUESTIONSCORER(string whereStr)
        {
            StringBuilder query = new StringBuilder(xc.GetStringBy(MethodBase.GetCurrentMethod().Name, ""));
            query.Append(" WHERE ");
            query.Append(whereStr);
            this.Execute(query.ToString());
        }


        public DataTable GetQUESTIONSCORER(long dataUnitID) 
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The fetched text acts as a composite format string: the id's text fills {0}, and
            // literal braces in the text must be doubled or Format throws FormatException.
            query = string.Format(query, dataUnitID.ToString());
            return base.Execute(query);
        }

        public DataTable DeleteUnusedRowQUESTIONSCORER(long dataUnitID) 
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, dataUnitID.ToString());
            // The statement runs through Execute, and the DataTable that Execute produces is
            // returned to the caller.
            return base.Execute(query);
        }

        public void DeleteScorerQUESTIONSCORERTABLE(string sql)
        {
            // Runs caller-built SQL directly, with no lookup in xc.
            base.Execute(sql);
        }

        public int GetScorerCount(long scorerID, long testID) 
        { 
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // scorerID fills {0} and testID fills {1}.
            query = string.Format(query, scorerID, testID);
            // int.Parse on the scalar's text. Unlike the Max methods, an empty result throws
            // FormatException instead of returning 0.
            return int.Parse(this.ExecuteScalar(query).ToString());
        }

        public DataTable GetDataunitOption(string whereStr)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query += " WHERE ";
            query += whereStr;
            // ORDER BY is added after whereStr, so whereStr must be a condition only. Rows come
            // back sorted by DATAUNITOPTIONID.
            query += " ORDER BY DATAUNITOPTIONID";
            return base.Execute(query);
        }

        


        public void CreateTableMapFrameLessPart()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            base.Execute(query);
        }

        public bool ExistAreaIsFaceSideColumn()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Convert.ToBoolean maps a nonzero numeric scalar to true and zero to false, and also
            // accepts the strings "True" and "False".
            return Convert.ToBoolean(ExecuteScalar(query));

        }
        public void AddColumnAreaIsFaceSide()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Runs the stored column-adding text without checking first. ExistAreaIsFaceSideColumn
            // reports whether the column is already there.
            base.Execute(query);
        }

        public DataTable GetMapFrameLessPart(long parentid)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // parentid fills {0} of the stored text.
            query = string.Format(query, parentid);
            return base.Execute(query);
        }

        public void DeleteMapFrameLessPart(long parentid)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, parentid);
            base.Execute(query.ToString());


        }

        public int GetMaxIDMapFrameLessPart()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");

            string maxID = this.ExecuteScalar(query).ToString();

            if (string.IsNullOrEmpty(maxID))
            {
                return 0;
            }
            else
            {
                return int.Parse(maxID);
            }


        }
        public bool UpdateMapFrameLessPart(DataTable dt)
        {
            return this.ExecuteScalar(dt);
        }

        public void CreateTableQUESTIONTABLEGROUPOWNER()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            base.Execute(query);
        }
        public DataTable GetQUESTIONTABLEGROUPOWNER(string parentid)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // parentid is a string here, inserted as given into {0}, while the delete method below
            // takes a long.
            query = string.Format(query, parentid);
            return base.Execute(query);
        }

        public void DeleteQUESTIONTABLEGROUPOWNER(long parentid)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, parentid);
            base.Execute(query.ToString());

        }

        public int GetMaxIDQUESTIONTABLEGROUPOWNER()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");

            string maxID = this.ExecuteScalar(query).ToString();

            if (string.IsNullOrEmpty(maxID))
            {
                return 0;
            }
            else
            {
                return int.Parse(maxID);
            }


        }

        public bool UpdateQUESTIONTABLEGROUPOWNER(DataTable dt)
        {
            return this.ExecuteScalar(dt);
        }
        public void updateScannedDataCell(long parentId, string questionName)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // parentId fills {0} and questionName fills {1} as plain text, so a quote or brace
            // inside questionName changes the resulting SQL or format.
            query = string.Format(query, parentId, questionName);
            base.Execute(query.ToString());
        }

        public void RemoveIndividualCellValue(long parentId, string questionName)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Same placeholder order as updateScannedDataCell: {0} parentId, {1} questionName.
            query = string.Format(query, parentId, questionName);
            base.Execute(query.ToString());
        }
        public void RemoveIndividualCellValueAdministrator(long parentId, string questionName)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Same {0} parentId, {1} questionName order, read from this method's own key in xc.
            query = string.Format(query, parentId, questionName);
            base.Execute(query.ToString());
        }
    }
}
