/*
 * Runs report SQL against SQLite, taking each statement from ReportQuery.sssetting by the calling
 * method's name. It fills each statement's numbered placeholders with ids or with caller-built SQL
 * fragments. Existence checks read a count and gate creating tables and dropping views, as
 * createTable_Report and DropView show. Display queries splice column lists and join text into the
 * stored template and name the returned table. The max-ID and average methods map an empty scalar
 * to 0. DataTable writes and deletes go through BaseDAO.
 */
using Core;
using System.Data;
using System.Reflection;
namespace CommonXDAO
{
    public class ReportDAO : BaseDAO
    {
        #region "定数

        /// <summary>
        /// Used as TableName for both REPORT select results. It is not the name ExisitTable checks,
        /// which is REPORTDATA.
        /// </summary>
        private const string Table_Report = "REPORT";

        #endregion
        private XControler xc;

        /// <summary>
        /// The targetD argument is ignored: BaseDAO always receives DBType.SQLite, whatever the
        /// caller passes.
        /// </summary>
        public ReportDAO(string connectionString, DBType targetD) : base(connectionString, DBType.SQLite)
        {
            // ReportQuery.sssetting is resolved beside the executing assembly, so it must be
            // deployed next to this DLL.
            this.xc = new XControler(System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "ReportQuery.sssetting"));

        }
        /// <summary>
        /// xc is released only when disposing is true, and base.Dispose runs inside the same guard,
        /// so a repeated call does nothing here.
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

        /// <summary>
        /// SQL実行
        /// </summary>
        public void excecuteNonQUery(string query)
        {
            // Passes the caller's SQL straight to ExecuteNonQuery, with no lookup in xc.
            base.ExecuteNonQuery(query);
        }

        /// <summary>
        ///  設問に紐づく親データユニットの設問属性を取得する。
        /// </summary>
        public object GetParentDataType(long DataUnitID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // DataUnitID fills {0}. The raw scalar object is returned unconverted, so type
            // handling is left to the caller.
            query = string.Format(query, DataUnitID);

            return base.ExecuteScalar(query);
        }

        /// <summary>
        /// 設問項目マスターテーブルから表示名称を取得する。
        /// </summary>
        public object SelectOptionValue(string attribute, string targetID, string optionName)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // {0} attribute, {1} targetID, {2} optionName, all inserted as text.
            query = string.Format(query, attribute, targetID, optionName);

            return base.ExecuteScalar(query);
        }

        #region "REPORや属性のDTをセットし、RTをそのままreturnで返却する"

        
        /// <summary>
        /// テーブル作成
        /// </summary>
        private DataTable createTable_Report(ReportDAO dao, long dataunitID, bool isGetTable = true)
        {

            // Works on the dao passed in, not on this instance. The table is created only when
            // ExisitTable reports a zero count, and with isGetTable false the method returns null
            // once the table is ensured.
            if (!dao.ExisitTable("REPORTDATA"))
            {
                dao.GetCreateTableReport();
            }

            DataTable rt = null;
            if (isGetTable)
            {
                rt = dao.GetSelectTableREPORT(dataunitID);
            }
            return rt;
        }
        private DataTable createTable_ReportAttribute(ReportDAO dao, long dataunitID, bool isGetTable = true)
        {

            // Same steps as createTable_Report, for REPORTDATAATTRIBUTE, loading rows through
            // GetSelectTableREPORTATTRIBUTE.
            if (!dao.ExisitTable("REPORTDATAATTRIBUTE"))
            {
                dao.GetCreateTableReportAttribute();
            }

            DataTable rt = null;
            if (isGetTable)
            {
                rt = dao.GetSelectTableREPORTATTRIBUTE(dataunitID);
            }
            return rt;
        }

        #endregion

        public void GetCreateTableReport()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The DDL runs through ExecuteScalar and its result is ignored. createTable_Report
            // calls this only after ExisitTable returned false, so the create is not repeated
            // there.
            base.ExecuteScalar(query);
        }

        public void GetCreateTableReportAttribute()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            base.ExecuteScalar(query);
        }

        public bool ExisitTable(string tableName)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, tableName);
            object result = base.ExecuteScalar(query);
            // The cast unboxes, so the scalar must be a boxed Int64, and any other boxed type
            // throws InvalidCastException. A count of 1 gives true and 0 gives false.
            if ((long)result > 0)
                return true;
            return false;
        }

        public DataTable getDataUnit_TargetParentID(long dataunitID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, dataunitID);
            return base.Execute(query);
        }

        public string getDataUnitType(long dataunitID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, dataunitID);
            // These string getters return the scalar's ToString, so a DBNull value comes back as
            // an empty string. dataunitID fills {0}.
            return base.ExecuteScalar(query).ToString();
        }

        /// <summary>
        /// The id arrives as a string and is inserted into {0} as given.
        /// </summary>
        public string getDataUnitName(string dataunitID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, dataunitID);
            return base.ExecuteScalar(query).ToString();
        }

        public string getStartDate(string dataunitID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, dataunitID);
            return base.ExecuteScalar(query).ToString();
        }

        public string getSheetType(string dataunitID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, dataunitID);
            return base.ExecuteScalar(query).ToString();
        }

        public DataTable GetSelectTableREPORT(long dataunitID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, dataunitID);
            DataTable rt = base.Execute(query);
            rt.TableName = Table_Report;
            return rt;
        }

        public DataTable GetCountREPORTID(long dataunitID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, dataunitID);
            DataTable rt = base.Execute(query);
            // Tagged REPORT, the same name GetSelectTableREPORT uses, so the two results cannot be
            // added to one DataSet together.
            rt.TableName = Table_Report;
            return rt;
        }

        public DataTable GetSelectTableREPORTATTRIBUTE(long workID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, workID);
            DataTable rt = base.Execute(query);
            // workID fills {0}. The label REPORTATTRIBUTE only names the returned table, and
            // differs from the REPORTDATAATTRIBUTE name used by the existence check.
            rt.TableName = "REPORTATTRIBUTE";
            return rt;
        }

        public DataTable getDisplayTable(string colStr_display,
                                         string colStr_DATAUNIT,
                                         string colstr_NameList,
                                         string dataUnitID_NameList,
                                         string colStr_Report,
                                         string dataUnitID_Report,
                                         string JoinStr,
                                         string colStr_Att)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Eight fragments fill {0} to {7} in parameter order, from display columns through
            // attribute columns. They are raw SQL text, so each must already be valid where its
            // slot sits in the template.
            query = string.Format(query, colStr_display,
                                         colStr_DATAUNIT,
                                         colstr_NameList,
                                         dataUnitID_NameList,
                                         colStr_Report,
                                         dataUnitID_Report,
                                         JoinStr,
                                         colStr_Att);
            DataTable rt = base.Execute(query);
            rt.TableName = "Display";
            return rt;
        }

        public DataTable getDisplayTable_addCellValue(string colStr_display,
                                                      string colStr_DATAUNIT,
                                                      string colstr_NameList,
                                                      string dataUnitID_NameList,
                                                      string colStr_Report,
                                                      string dataUnitID_Report,
                                                      string JoinStr,
                                                      string colStr_Att,
                                                      string colStr_CellValue,
                                                      string namelistType)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Uses the same first eight slots as getDisplayTable, plus {8} for cell-value columns
            // and {9} for namelistType. Both methods name the result Display.
            query = string.Format(query, colStr_display,
                                         colStr_DATAUNIT,
                                         colstr_NameList,
                                         dataUnitID_NameList,
                                         colStr_Report,
                                         dataUnitID_Report,
                                         JoinStr,
                                         colStr_Att,
                                         colStr_CellValue,
                                         namelistType);
            DataTable rt = base.Execute(query);
            rt.TableName = "Display";
            return rt;
        }


        /// <summary>
        /// 採点結果ファイル作成画面用
        /// </summary>
        public void CreateViewDisplayTable_addCellValue(string colStr_display,
                                                            string colStr_DATAUNIT,
                                                            string colstr_NameList,
                                                            string dataUnitID_NameList,
                                                            string colStr_Report,
                                                            string dataUnitID_Report,
                                                            string JoinStr,
                                                            string colStr_Att,
                                                            string colStr_CellValue)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Fills the same nine slots as getDisplayTable_addCellValue, without namelistType.
            query = string.Format(query, colStr_display, 
                                         colStr_DATAUNIT,
                                         colstr_NameList,
                                         dataUnitID_NameList, 
                                         colStr_Report, 
                                         dataUnitID_Report,
                                         JoinStr, 
                                         colStr_Att, 
                                         colStr_CellValue);

            // The filled statement runs through ExecuteScalar and its result is not read, so
            // nothing comes back.
            base.ExecuteScalar(query);
        }

        public DataTable getReportDt_AddCellValue(string colStr_Att, string colStr_CellValue, string colStr_Report, string dataUnitID_Report)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Slot order differs from the display methods: {0} attribute columns, {1} cell-value
            // columns, {2} report columns, {3} report data unit id.
            query = string.Format(query, colStr_Att, colStr_CellValue, colStr_Report, dataUnitID_Report);
            DataTable rt = base.Execute(query);
            rt.TableName = "Display";
            return rt;
        }

        /// <summary>
        /// グループ設定と日付情報を表示させる。
        /// </summary>
        public DataTable GetGroupByParentDataUnitID(long parentDataUnitID, string sheetType)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // {0} parentDataUnitID, {1} sheetType. This result and
            // GetImageFileByParentDataUnitID's both carry the name Groups.
            query = string.Format(query, parentDataUnitID, sheetType);
            DataTable rt = base.Execute(query);
            rt.TableName = "Groups";
            return rt;
        }
        public DataTable GetImageFileByParentDataUnitID(long parentDataUnitID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, parentDataUnitID);
            DataTable rt = base.Execute(query);
            rt.TableName = "Groups";
            return rt;
        }
        public double getScoreAverage(long parentDataUnitID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, parentDataUnitID);
            string scoreAverage = base.ExecuteScalar(query).ToString();



            // Empty text maps to 0. Otherwise double.Parse applies the current culture, so "72.5"
            // gives 72.5 where the decimal separator is a dot.
            if (string.IsNullOrEmpty(scoreAverage))
            {
                return 0;
            }
            else
            {
                return double.Parse(scoreAverage);
            }
        }

        public double getScoreAverage_view()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Format with no arguments still parses the text, so doubled braces collapse to single
            // ones and any {0} placeholder throws FormatException.
            query = string.Format(query);
            string scoreAverage = base.ExecuteScalar(query).ToString();



            if (string.IsNullOrEmpty(scoreAverage))
            {
                return 0;
            }
            else
            {
                return double.Parse(scoreAverage);
            }
        }

        public int getNameListCount(long DataUnitID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, DataUnitID);
            object valueNameListCount = base.ExecuteScalar(query);
            // Unlike the other scalar readers, this checks for a null reference before ToString,
            // so both null and empty text give 0.
            if (valueNameListCount == null || string.IsNullOrEmpty(valueNameListCount.ToString()))
                return 0;
            else
                return int.Parse(valueNameListCount.ToString());
        }

        /// <summary>
        /// READTYPEからデーターユニットのマーク読取種類を取得する。
        /// </summary>
        public DataTable getMarkCategory_ReadType(long DataUnitID, int ReadType)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // DataUnitID fills {0} and ReadType fills {1}.
            query = string.Format(query, DataUnitID, ReadType);
            return base.Execute(query);
        }

        public DataTable getParentDataUnit(long DataUnitID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, DataUnitID);
            return base.Execute(query);
        }

        public DataTable getDisplayName(long DataUnitID, string isKey)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, DataUnitID, isKey);
            return base.Execute(query);
        }

        public DataTable getDisplayName_AddSheetType(long DataUnitID, string isKey,string sheetType)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // {0} DataUnitID, {1} isKey, {2} sheetType.
            query = string.Format(query, DataUnitID, isKey,sheetType);
            return base.Execute(query);
        }
             

        #region "共通"
        /// <summary>
        /// 親IDを取得する。
        /// </summary>
        public long GetParentID(long DataUnitID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, DataUnitID);
            // long.Parse throws on empty scalar text instead of returning 0, so a missing parent
            // surfaces as an exception.
            return long.Parse(base.ExecuteScalar(query).ToString());
        }

        /// <summary>
        /// テーブルに存在しているマックスIDを返却する。
        /// </summary>
        public int GetMaxIDREPORT()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            string maxID = base.ExecuteScalar(query).ToString();

            // Same empty-to-0 rule as the other max-ID readers: "9" gives 9, and an empty table
            // gives 0.
            if (string.IsNullOrEmpty(maxID))
            {
                return 0;
            }
            else
            {
                return int.Parse(maxID);
            }
        }

        /// <summary>
        /// テーブルに存在しているマックスIDを返却する。
        /// </summary>
        public int GetMaxIDREPORTATTRIBUTE()
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            string maxID = base.ExecuteScalar(query).ToString();

            if (string.IsNullOrEmpty(maxID))
            {
                return 0;
            }
            else
            {
                return int.Parse(maxID);
            }
        }
        #endregion


        #region "REPORTのCRUD"
        /// <summary>
        /// セットしたREPORTをデータベースにアップデートする。
        /// </summary>
        public bool ExecuteScalarReport(DataTable dt)
        {
            // The DataTable is the only input, and the base overload's bool is returned unchanged.
            return base.ExecuteScalar(dt);
        }

        /// <summary>
        /// REPORTを削除する。
        /// </summary>
        public void DeleteREPORT(long Id)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, Id);
            // Id fills {0}. The delete runs through ExecuteNonQuery, so the affected count is not
            // returned.
            base.ExecuteNonQuery(query);
        }

        public void DeleteREPORT_DataUnitID(long DATAUNITID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, DATAUNITID);
            base.ExecuteNonQuery(query);
        }

        public void DeleteReportAttribute_DataUnitID(long DATAUNITID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Removes by data unit id rather than by row id, through the same ExecuteNonQuery
            // path.
            query = string.Format(query, DATAUNITID);
            base.ExecuteNonQuery(query);
        }
        #endregion

        #region " RETORTATTRIBUTEのCRUD"
       
      
        /// <summary>
        /// データベースにセットしたデータをアップデートする。
        /// </summary>
        public bool ExecuteScalarReportAttribute(DataTable dt)
        {
            return base.ExecuteScalar(dt);
        }

        /// <summary>
        ///  REPORTATTTRIBUTEを削除する。
        /// </summary>
        public void DeleteREPORTAttribute(long attributeID)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, attributeID);
            base.ExecuteNonQuery(query);
        }
        #endregion

        public void DropView(string viewName)
        {
            // The existence check runs first, so an absent view is skipped instead of running the
            // drop text.
            if(this.ExisitView(viewName))
            {
                string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
                query = string.Format(query, viewName);
                base.ExecuteScalar(query);
            }
          
        }

        public bool ExisitView(string viewName)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            query = string.Format(query, viewName);
            object result = base.ExecuteScalar(query);
            // Same Int64 unboxing as ExisitTable: any count above 0 means the view exists.
            if ((long)result > 0)
                return true;
            return false;
        }

        /// <summary>
        /// カテゴリースコアを取得
        /// </summary>
        public DataTable GetCategoryScorePart(long DataUnitID, string partAttribute, string optionName, string optionValue, string optionValueAttribute)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Argument order differs from parameter order: {0} partAttribute, {1} optionName, {2}
            // optionValue, {3} DataUnitID, {4} optionValueAttribute.
            query = string.Format(query, partAttribute, optionName, optionValue, DataUnitID, optionValueAttribute);
            return base.Execute(query);
        }
        /// <summary>
        /// ABC評価記号を取得
        /// </summary>
        public DataTable GetAbcScoringPart(long DataUnitID, string partAttribute, string optionName, string optionValueAttribute)
        {
            string query = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // {0} partAttribute, {1} optionName, {2} DataUnitID, {3} optionValueAttribute. There
            // is no optionValue slot, unlike GetCategoryScorePart.
            query = string.Format(query, partAttribute, optionName, DataUnitID, optionValueAttribute);
            return base.Execute(query);
        }
    }
}
