/*
 * Reads and writes allocation, field and question-category data through BaseDAO, taking each SQL
 * text from an XControler built over ScannedDataQuery.sssetting. Most methods fetch the query
 * stored under their own method name, sometimes append a caller-supplied WHERE condition, and pass
 * it to Execute, ExecuteNonQuery or ExecuteScalar. Several writers instead hand a DataTable to the
 * base ExecuteScalar(DataTable) overload and return its bool. The XControler lives as long as the
 * instance and is released in Dispose.
 */
using Core;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommonXDAO
{
    public class Allocation : BaseDAO
    {
        private XControler xc;
        public Allocation( string connString, DBType targetDB ) : base( connString, targetDB )
        {
            // The settings file is resolved against the folder that holds this assembly, not the
            // working directory, so it has to sit next to the DLL.
            xc = new XControler(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ScannedDataQuery.sssetting"));
        }

        /// <summary>
        /// 内部リソースの解放を行います
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Nothing is done once the instance is already marked disposed. The XControler is
            // released only when disposing is true, meaning an explicit Dispose rather than
            // finalization, and the base always receives the same flag.
            if ( this.disposed == false )
            {
                if ( disposing == true )
                {
                    this.xc.Dispose();
                }
                base.Dispose( disposing );
            }
        }
        #region 配置

        /*
         *配置テーブル
        */

        /// <summary>
        /// 配置を取得する
        /// </summary>
        /// <returns>配置DataTable</returns>
        public DataTable GetAllocation()
        {
            // Queries are keyed by MethodBase.GetCurrentMethod().Name, so both GetAllocation
            // overloads read the same stored text, and renaming a method changes which query it
            // gets.
            string queryStr = xc.GetStringBy( MethodBase.GetCurrentMethod().Name, "" );

            return base.Execute(queryStr);
        }

        /// <summary>
        /// 配置を取得する
        /// </summary>
        /// <returns>配置DataTable</returns>
        public DataTable GetAllocation(string target)
        {
            // target is raw SQL appended after WHERE. For example, target "PARENTID = 3" gives
            // "<stored query> WHERE PARENTID = 3;", so the stored text must be one that a WHERE
            // clause can follow.
            var queryStr = new StringBuilder( xc.GetStringBy( MethodBase.GetCurrentMethod().Name, "" ) );
            queryStr.Append( " WHERE " );
            queryStr.Append( target );

            return base.Execute( queryStr.ToString() + ";" );
        }

        public bool InsertAllocation(DataTable dt)
        {
            string queryStr = xc.GetStringBy( MethodBase.GetCurrentMethod().Name, "" );

            return base.ExecuteScalar( dt );
        }

        public bool DeleteAllocation(DataTable dt)
        {
            string queryStr = xc.GetStringBy( MethodBase.GetCurrentMethod().Name, "" );

            return base.ExecuteScalar( dt );
        }

		/// <summary>
		/// parentID and questionID are placed unquoted, so they must be numeric literal text. Rows
		/// in CORRECTTABLE are removed before those in ALLOCATIONTABLE, each by its own
		/// ExecuteNonQuery call.
		/// </summary>
		public void DeleteAllocation(string parentID, string questionID) {
			int ret = 0;
			string queryStr;

			// DELETE FROM CORRECTTABLE WHERE parentID = ??? AND questionID = ???
    		queryStr = @"DELETE FROM CORRECTTABLE WHERE PARENTID = {0} AND QUESTIONID = {1} ;";
    		queryStr = string.Format(queryStr,
                parentID,
                questionID);
			ret += ExecuteNonQuery(queryStr.ToString());

			// DELETE FROM ALLOCATIONTABLE WHERE parentID = ??? AND questionID = ???
    		queryStr = @"DELETE FROM ALLOCATIONTABLE WHERE PARENTID = {0} AND QUESTIONID = {1} ;";
    		queryStr = string.Format(queryStr,
                parentID,
                questionID);
			ret += ExecuteNonQuery(queryStr.ToString());
		}

		/// <summary>
		/// 配置テーブルの生成と既存テーブルの整備
		/// </summary>
		/// <returns>整備したテーブル数</returns>
		public int GetAllocationNumber()
        {
			string queryStr = xc.GetStringBy( MethodBase.GetCurrentMethod().Name, "" );

			// Returns the row count that ExecuteNonQuery reports for the stored statement.
			return base.ExecuteNonQuery(queryStr);
        }
        #endregion
        #region フィールド

        public bool InsertField(DataTable dt)
        {
            return base.ExecuteScalar( dt );
        }

        public bool UpdateField(DataTable dt)
        {
            return base.ExecuteScalar( dt );
        }

        public bool DeleteField(DataTable dt)
        {
            return base.ExecuteScalar( dt );
        }

        public int DeleteField(string target)
        {
            // Uses the same WHERE-appending pattern as GetAllocation(string), but without a
            // trailing semicolon, and returns the ExecuteNonQuery count instead of rows.
            var queryStr = new StringBuilder( xc.GetStringBy( MethodBase.GetCurrentMethod().Name, "" ) );
            queryStr.Append( " WHERE " );
            queryStr.Append( target );
            return base.ExecuteNonQuery( queryStr.ToString() );
        }

        #endregion
        #region umaTable
        public int GetAllocationCount()
        {
            string queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");

            // The unboxing cast needs the scalar to be a boxed Int32. A boxed long throws
            // InvalidCastException and a null result throws NullReferenceException; GetFieldCount
            // below has the same requirement.
            return (int)base.ExecuteScalar(queryStr);
        }
        public int GetFieldCount()
        {
            string queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");

            return (int)base.ExecuteScalar(queryStr);
        }
        #endregion
        #region 問題分類系DML文
        public DataTable GetQUESTIONCATEGORY( string target )
        {
            var queryStr = new StringBuilder(
                                xc.GetStringBy(
									MethodBase.GetCurrentMethod().Name,
                                    "" ) );
            queryStr.Append( " WHERE " );
            queryStr.Append( target );

            return base.Execute( queryStr.ToString() + ";" );
        }

        public int GetMaxIDQUESTIONCATEGORY()
        {
            string queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // A DBNull scalar becomes an empty string through ToString and yields 0. Otherwise the
            // text is parsed, so "12" gives 12, while text such as "3.5" throws FormatException.
            string result = ( base.ExecuteScalar( queryStr ) ).ToString();
            if ( string.IsNullOrEmpty( result ) )
            {
                return 0;
            }
            return int.Parse( result );
        }

        public bool UpdateQUESTIONCATEGORY(DataTable dt)
        {
            return base.ExecuteScalar( dt );
        }

        #endregion

    }
}
