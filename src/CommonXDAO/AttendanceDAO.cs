/*
 * Serves the attendance features on SQLite: it creates the attendance tables, inserts and deletes
 * attendance records and their attributes, builds and drops views, and returns DataTables for
 * subjects, years, attendance rates, alerts and absentees outside the frame. Every query text
 * comes from an XControler over AttendanceQuery.sssetting, keyed by the calling method's name, and
 * then has its {n} placeholders filled by String.Format with IDs or with caller-built SQL
 * fragments such as column lists and WHERE conditions. Only free-text values are quote-doubled
 * through EscapeSqlText; every other fragment enters the SQL as given. Result tables get fixed
 * TableName values such as DataUnit or DisplayAttendance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;

using Core;
namespace CommonXDAO
{
    public class AttendanceDAO : BaseDAO
    {

        /// <summary>
        /// Used as the TableName of the table returned by GetSelectTableAttendance.
        /// </summary>
        private const string Table_Attendance = "ATTENDANCE";

        private XControler xc;

        /// <summary>
        /// Initializes a new instance of the <see cref="AttendanceDAO"/> class.
        /// </summary>
        public AttendanceDAO(string connectionString, DBType targetD)
            : base(connectionString, DBType.SQLite)
        {
            // targetD is not passed on, because the base constructor is always given
            // DBType.SQLite. The query file is looked up in the folder of the executing assembly.
            xc = new XControler(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "AttendanceQuery.sssetting"));
        }

        /// <summary>
        /// 内部リソースの解放を行います
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The XControler is released only for an explicit Dispose, and the base is then called
            // with the same flag; an already disposed instance is left untouched.
            if (this.disposed == false)
            {
                if (disposing == true)
                {
                    this.xc.Dispose();
                }
                base.Dispose(disposing);
            }
        }
        /// <summary>
        /// 出欠管理用テーブルが無い場合作成
        /// </summary>
        public void GetCreateTableAttendance()
        {
            string queryStr;
            
            // The stored table-creation statement is run through ExecuteScalar and its result is
            // discarded. GetCreateTableAttendanceAttribute follows the same pattern.
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            base.ExecuteScalar(queryStr);
        }

        public void GetCreateTableAttendanceAttribute()
        {
            string queryStr;

            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            base.ExecuteScalar(queryStr);
        }

        public bool ExecuteScalarAttendance(DataTable dt)
        {
            return base.ExecuteScalar(dt);
        }

        public void InsertAttendance(long DATAUNITID_SUBJECT, long DATAUNIT_WORK, long sheetOrderNumber, string VALUES)
        {
            string queryStr;

            //INSERT INTO ATTENDANCE (DATAUNITID_SUBJECT,DATAUNITID_WORK,SHEETORDERNUMBER,VALUES) VALUES ({0},{1},{2},'{3}');
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Only VALUES is escaped, while the three IDs are formatted as plain numbers. For
            // example, VALUES "a'b" lands in the quoted {3} slot as 'a''b'.
            queryStr = String.Format(queryStr, DATAUNITID_SUBJECT, DATAUNIT_WORK, sheetOrderNumber, EscapeSqlText(VALUES));
            base.ExecuteNonQuery(queryStr);
        }

        public void InsertAttendanceAttribute(long ATTRIBUTEID, long PARENTID, long ORDERNUM, long sheetOrderNumber, string VALUE)
        {
            string queryStr;

            //INSERT INTO ATTENDANCEATTRIBUTE (ATTRIBUTEID,PARENTID,ORDERNUM,SHEETORDERNUMBER,VALUE) VALUES ({0},{1},{2},{3},'{4}');
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The four long IDs are written as numbers, and only VALUE is quote-doubled before it
            // goes into its quoted {4} slot.
            queryStr = String.Format(queryStr, ATTRIBUTEID, PARENTID, ORDERNUM, sheetOrderNumber, EscapeSqlText(VALUE));
            base.ExecuteNonQuery(queryStr);
        }

        private static string EscapeSqlText(string text)
        {
            // Doubles single quotes so the text can sit inside a '...' literal, so "it's" becomes
            // "it''s". Null stays null, and String.Format then renders it as an empty string.
            return text == null ? null : text.Replace("'", "''");
        }


        /// <summary>
        /// 対象のDataUnitIDの親IDを返す
        /// </summary>
        public object GetParentDataType(long DataUnitID)
        {
            string queryStr;
            queryStr = xc.GetStringBy( MethodBase.GetCurrentMethod().Name, "" );
            queryStr = String.Format(queryStr, DataUnitID);
            // Returns the scalar object unconverted, so the caller must deal with its runtime type
            // and with DBNull.
            return base.ExecuteScalar(queryStr);
        }

        public long GetParentID(long DataUnitID)
        {
            string queryStr;
            queryStr = xc.GetStringBy( MethodBase.GetCurrentMethod().Name, "" );
            queryStr = String.Format(queryStr, DataUnitID);
            // The scalar goes through ToString and then long.Parse. A null result throws
            // NullReferenceException, and a DBNull or non-numeric value throws FormatException.
            var parentIDStr =  base.ExecuteScalar(queryStr).ToString();
            return long.Parse( parentIDStr );
        }

        public bool ExecuteScalarAttendanceAttribute(DataTable dt)
        {
            return base.ExecuteScalar(dt);
        }

        /// <summary>
        /// 年度テーブルを取得
        /// </summary>
        public DataTable getDataUnit_Year()
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");

            DataTable dt = base.Execute(queryStr);
            // The table is renamed DataUnit whatever the SQL produced; the other DataUnit getters
            // below do the same.
            dt.TableName = "DataUnit";
            return dt;
        }

        /// <summary>
        /// 指定親IDを持つデータを取ってくる
        /// </summary>
        public DataTable getDataUnit_TargetParentID(long  yearID)
        {
            string queryStr;

            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, yearID);
            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DataUnit";
            return dt;
        }

        /// <summary>
        /// １年分の科目(NameList)を取得
        /// </summary>
        public DataTable getDataUnit_Year_TargetSubjectID(long subjectID)
        {
            string queryStr;

            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, subjectID);
            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DataUnit";
            return dt;
        }

        /// <summary>
        /// １年分のデータ項目名と対応する出欠の連動ビュー作成
        /// </summary>
        public void createViewDataUnitNameListList_DataUnitType_Subject
            (string keyValueColumnStr, string keyValueStr, string whereIDStr)
        {
            string queryStr;

            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The three arguments are SQL fragments inserted verbatim into {0}, {1} and {2}, and
            // the statement is run through ExecuteScalar with its result discarded.
            queryStr = String.Format(queryStr, keyValueColumnStr, keyValueStr, whereIDStr);

            base.ExecuteScalar(queryStr);
        }

        /// <summary>
        /// ビューを削除する
        /// </summary>
        public void DropView(String viewName)
        {

            // The stored statement runs only when ExisitView finds the view, so calling this for
            // an absent view does nothing.
            if (ExisitView(viewName))
            {
                string queryStr;
                queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
                queryStr = String.Format(queryStr, viewName);

                base.ExecuteScalar(queryStr);
            }
        }

        /// <summary>
        /// 出席率テーブル用DataTable取得
        /// </summary>
        /// <param name="subjectID">科目ID文字列</param>
        /// <param name="keyColumnStr"></param>
        /// <param name="groupNumber">科目IDのグループカラム番号</param>
        /// <param name="whereRateStr">出席判定区分の条件</param>
        /// <returns>DataTable</returns>
        public DataTable getAttendRate_Subject(
            string subjectID,
            string keyColumnStr, string groupNumber,
            string whereRateStr)
        {

            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Nine arguments fill {0} to {8}: subjectID is {0}, keyColumnStr is {1}, groupNumber
            // repeats in {2} through {7}, and whereRateStr is {8}. A template that refers to an
            // index above 8 makes String.Format throw FormatException.
            queryStr = String.Format( queryStr, 
                subjectID,
                keyColumnStr, 
                groupNumber, groupNumber, groupNumber,
                groupNumber, groupNumber, groupNumber,
                whereRateStr);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DataUnit";
            return dt;
        }

        /// <summary>
        /// 科目テーブルを取得
        /// </summary>
        public DataTable getSubject(String yearID)
        {
            string queryStr;

            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, yearID);
            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DataUnit";
            return dt;
        }
        /// <summary>
        /// 科目テーブルを取得->新年度に登録する科目
        /// </summary>
        public DataTable getSameSettingSubject(String yearID,String subjectName,String dayStr,String HourStr, String subjectID)
        {
            string queryStr;
            // Only subjectName is quote-doubled; yearID, dayStr, HourStr and subjectID go in as
            // given.
            subjectName = EscapeSqlText(subjectName);

            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, yearID, subjectName, dayStr, HourStr, subjectID);            

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DataUnit";
            return dt;
        }

        public DataTable getSameSettingSubject(String yearID, String subjectName, String dayStr, String HourStr,
            String teacherNameStr, String subjectCodeStr, String remarksStr,String subjectID)
        {
            string queryStr;

            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The eight arguments map to {0} through {7} in the order listed and are inserted as
            // given.
            queryStr = String.Format(queryStr, yearID, subjectName, dayStr, HourStr, teacherNameStr,
                                                subjectCodeStr, remarksStr, subjectID);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DataUnit";
            return dt;
        }

        /// <summary>
        /// 出欠率テーブル用カラム名列が取得できるSQL作成->期区分EXCELの区分における区分変換が必要
        /// DataView作成用SQL？
        /// </summary>
        public DataTable GetColumnName_AttendanceRate(String yearID)
        {
            string queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // yearID is the only argument and fills {0}.
            queryStr = String.Format(queryStr, yearID);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DataUnit";
            return dt;
        }

        /// <summary>
        /// 出欠率テーブル用DataTable取得
        /// </summary>
        /// <param name="namelistColumnStr">科目テーブルの表示したい列(学籍番号，学生名，出席率)</param>
        /// <param name="subjectColumnStr">選択した科目テーブルのカラム</param>
        /// <param name="attendCaseStr">出欠区分</param>
        /// <param name="namelistColumnStr2">名簿のキーカラム2つ目</param>
        /// <param name="yearID">テーブルに保存されている1年のうち，データを使う年ID</param>
        /// <param name="groupNumber">科目IDのグループカラム番号</param>
        /// <param name="whereNumberNullStr">出欠が「未設定」でないクエリ</param>
        /// <returns>DataTable</returns>
        public DataTable getAttendanceRateTable(
            String namelistColumnDisplayStr, String namelistColumnStr,
            String attendColumnStr,String subjectColumnStr,
            String attendCaseStr,
            String namelistColumnStr2, string keyColumnStr, string numberColumnStr,
            string joinKeyStr, string yearID, string groupNumber,
            String whereNumberNullStr, string groupNumber_tmpRate)
        {
            string queryStr;  
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Sixteen slots: {0} namelistColumnDisplayStr, {1} attendColumnStr, {2}
            // subjectColumnStr, {3} namelistColumnStr, {4} attendCaseStr, {5} namelistColumnStr2,
            // {6} and {7} keyColumnStr, {8} numberColumnStr, {9} and {10} keyColumnStr, {11}
            // joinKeyStr, {12} yearID, {13} groupNumber, {14} whereNumberNullStr and {15}
            // groupNumber_tmpRate. Reordering here or in the template shifts every later slot.
            queryStr = String.Format(queryStr, namelistColumnDisplayStr,
                                            attendColumnStr, subjectColumnStr, 
                                            namelistColumnStr,attendCaseStr, 
                                            namelistColumnStr2, keyColumnStr, keyColumnStr, numberColumnStr,
                                            keyColumnStr, keyColumnStr, joinKeyStr, yearID, 
                                            groupNumber, whereNumberNullStr,
                                            groupNumber_tmpRate);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DisplayAttendance";
            return dt;
        }

        public DataTable getStudentDetailTable(
            String namelistColumnStr,
            String namelistColumnStr2, string keyColumnStr, string numberColumnStr,
            string joinKeyStr, string yearID, string groupNumber,
            String whereNumberNullStr, string groupNumber_tmpRate)
        {
            //横表示
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Twelve slots: {0} namelistColumnStr, {1} namelistColumnStr2, {2}, {3}, {5} and {6}
            // keyColumnStr, {4} numberColumnStr, {7} joinKeyStr, {8} yearID, {9} groupNumber, {10}
            // whereNumberNullStr and {11} groupNumber_tmpRate.
            queryStr = String.Format(queryStr, namelistColumnStr,
                                            namelistColumnStr2, keyColumnStr, keyColumnStr, numberColumnStr,
                                            keyColumnStr, keyColumnStr, joinKeyStr, yearID,
                                            groupNumber, whereNumberNullStr,
                                            groupNumber_tmpRate);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DisplayAttendance";
            return dt;
        }

        /// <summary>
        /// 科目を出欠記録の人物(学籍番号とか男子番号)ベースで取得する
        /// </summary>
        public DataTable getSubjectDt_ToTargetMember(String whereYearStr, String namelistKeyColumnStr, String whereMemberStr)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // whereYearStr, namelistKeyColumnStr and whereMemberStr are inserted verbatim into
            // {0}, {1} and {2}.
            queryStr = String.Format(queryStr, whereYearStr, namelistKeyColumnStr, whereMemberStr);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DisplaySubject";
            return dt;
        }

        /// <summary>
        /// 出欠取って来る
        /// </summary>
        public DataTable getWorkDateDt(String whereYearStr, String date)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // whereYearStr fills {0} and date fills {1}; the _ToAllMember variant below adds the
            // key column {2} and member condition {3}.
            queryStr = String.Format(queryStr, whereYearStr, date);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DisplaySubject";
            return dt;
        }

        public DataTable getWorkDateDt_ToTargetMember(String whereYearStr, String date, String namelistKeyColumnStr, String whereMemberStr)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, whereYearStr, date, namelistKeyColumnStr, whereMemberStr);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DisplaySubject";
            return dt;
        }

        /// <summary>
        /// 指定IDの出欠を取って来る
        /// </summary>
        public DataTable getTargetStudentAttendTable(String namelistColumnStr, String keyColumnStr, String whereNumberStr,
                                                    String whereYearStr, String numberColumnStr,
                                                    String joinNumberStr,
            String whereNumberStr_View, String dateStr)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Eight slots: {0} namelistColumnStr, {1} keyColumnStr, {2} whereNumberStr, {3}
            // whereYearStr, {4} numberColumnStr, {5} joinNumberStr, {6} whereNumberStr_View and
            // {7} dateStr. The _ToAllMember variant below fills only {0} to {5}.
            queryStr = String.Format(queryStr, namelistColumnStr, keyColumnStr, whereNumberStr, whereYearStr,
                                                numberColumnStr,
                                                joinNumberStr, whereNumberStr_View, dateStr);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DisplaySubject";
            return dt;
        }

        /// <summary>
        /// 指定IDの出欠を取って来る
        /// </summary>
        public DataTable getTargetStudentAttendTable_ToAllMember(String namelistColumnStr, String keyColumnStr, String whereNumberStr,
                                                    String whereYearStr, String numberColumnStr, 
                                                    String joinNumberStr)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, namelistColumnStr, keyColumnStr, whereNumberStr, whereYearStr,
                                                numberColumnStr,
                                                joinNumberStr);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DisplaySubject";
            return dt;
        }

        public DataTable getAttendanceAlartTable(
            String namelistColumnStr2, string keyColumnStr, 
            string numberColumnStr, string joinKeyStr, 
            string yearIdStr, string groupNumber, string AbsentCount)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The order differs from the parameter list: AbsentCount is {7}, ahead of yearIdStr at
            // {8} and groupNumber at {9}. keyColumnStr fills {1}, {2}, {4} and {5},
            // numberColumnStr fills {3}, and joinKeyStr fills {6}.
            queryStr = String.Format(queryStr,
                                            namelistColumnStr2, keyColumnStr, keyColumnStr, 
                                            numberColumnStr, keyColumnStr, keyColumnStr, 
                                            joinKeyStr, AbsentCount, yearIdStr,
                                            groupNumber);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DisplayAttendance";
            return dt;
        }

        /// <summary>
        /// 対象の年を取り出すWhereひっつけのクエリ
        /// </summary>
        public DataTable getTargetYearDataUnitTable(string yearStr, String numberType)
        {
            string queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // yearStr fills {0} and numberType fills {1}, and the result is named DATAUNITID, as
            // in getParentNendo below.
            queryStr = String.Format(queryStr, yearStr, numberType);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DATAUNITID";
            return dt;
        }
        public DataTable getParentNendo(String subjectID)
        {
            string queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, subjectID);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DATAUNITID";
            return dt;
        }

        /// <summary>
        /// ●回以上の判定を持ったDT取得
        /// </summary>
        public DataTable getAttendanceAlartTable_Week(String namelistColumnStr, String namelistColumnStr2,
                                                        string keyColumnStr, string numberColumnStr,
            string joinKeyStr, string yearID, string groupNumber,
            String whereNumberNullStr, string groupNumber_tmpRate, string dateStr, string whereAttendaneStr)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Fifteen slots: namelistColumnStr appears twice, at {0} and again at {13}, and
            // dateStr {12} and whereAttendaneStr {14} come after groupNumber_tmpRate {11}. The
            // rest follow getStudentDetailTable's layout shifted by one.
            queryStr = String.Format(queryStr, namelistColumnStr, namelistColumnStr2,
                                    keyColumnStr, keyColumnStr, numberColumnStr,
                                    keyColumnStr, keyColumnStr, joinKeyStr, yearID,
                                    groupNumber, whereNumberNullStr,
                                    groupNumber_tmpRate, dateStr, namelistColumnStr, whereAttendaneStr);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DisplayAttendance";
            return dt;
        }


        public DataTable CreateDisplayTable_subject(String selectAttendanceValueStr, string keyColumnStr, string workColumnStr)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // All three arguments are inserted verbatim into {0}, {1} and {2}.
            queryStr = String.Format(queryStr, selectAttendanceValueStr, keyColumnStr, workColumnStr);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "DisplayAttendance";
            return dt;
        }

        /// <summary>
        /// 出欠あれば選択するクエリ
        /// </summary>
        public String selectAttendanceValue(String whereStr, string keyColumnStr,
                                            String namelistKeyColumnStr, String attendanceKeyColumnStr,
                                            String joinKeyStr,
                                            String whereSubjectIDStr_tmpName = "",
                                            String whereSubjectIDStr_tmpAtt = "")
        {
            string queryStr;
            // Builds and returns SQL text without executing it. The two optional filters default
            // to empty, so when they are omitted, their {5} and {6} slots contribute nothing.
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr,
                                    whereStr, keyColumnStr, namelistKeyColumnStr,
                                    attendanceKeyColumnStr, joinKeyStr,
                                    whereSubjectIDStr_tmpName, whereSubjectIDStr_tmpAtt);
            return queryStr;
        }



        /// <summary>
        /// 出欠DataTableを取得
        /// </summary>
        /// <returns>出欠DataTable</returns>
        public DataTable GetSelectTableAttendance(long workID)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, workID);

            DataTable dt = base.Execute(queryStr);
            // Named with the ATTENDANCE constant, whereas the attribute query below uses the
            // literal ATTENDANCEATTRIBUTE.
            dt.TableName = Table_Attendance;
            return dt;
        }


        public DataTable GetSelectTableATTENDANCEATTRIBUTE(long workID)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, workID);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "ATTENDANCEATTRIBUTE";
            return dt;
        }

        /// <summary>
        /// 出欠記録を削除
        /// </summary>
        public void DeleteAttendance(long Id)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Deletes by record id; the _workID variants below take a work unit ID instead, and
            // records and attributes are removed by separate methods.
            queryStr = String.Format(queryStr, Id);
            base.ExecuteNonQuery(queryStr);
        }

        /// <summary>
        /// 出欠記録の属性を削除
        /// </summary>
        public void DeleteAttendanceAttribute(long attributeID)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, attributeID);
            base.ExecuteNonQuery(queryStr);
        }

        public void DeleteAttendance_workID(long DATAUNITID_WORK)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, DATAUNITID_WORK);
            base.ExecuteNonQuery(queryStr);
        }

        public void DeleteAttendanceAttribute_workID(long DATAUNITID_WORK)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, DATAUNITID_WORK);
            base.ExecuteNonQuery(queryStr);
        }
        /// <summary>
        /// 指定OptionValueを論理削除する
        /// </summary>
        /// <param name="optionValueID"></param>
        public void LogicalDeleteOptionValue(long optionValueID)
        {
            // UPDATE OPTIONVALUE SET REVISIONTYPE = 9 WHERE ID = optionValueID ;
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, optionValueID);
            base.ExecuteNonQuery(queryStr);
        }

        /// <summary>
        /// 出欠記録の属性から一番大きなIDを取る
        /// </summary>
        /// <returns>最大ID</returns>
        public int GetMaxIDATTENDANCEATTRIBUTE()
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");

            // A DBNull scalar becomes an empty string and yields 0; otherwise the text is parsed
            // as int. GetMaxIDDATAUNIT below behaves the same way.
            var result = (base.ExecuteScalar(queryStr)).ToString();
            if (String.IsNullOrEmpty(result))
            {
                return 0;
            }
            return int.Parse(result);
        }

        public int GetMaxIDDATAUNIT()
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");

            var result = (base.ExecuteScalar(queryStr)).ToString();
            if (String.IsNullOrEmpty(result))
            {
                return 0;
            }
            return int.Parse(result);
        }

        public bool ExisitTable(String tableName)
        {
            String queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, tableName);

            object result = base.ExecuteScalar(queryStr);

            // The unboxing cast needs the scalar to be a boxed long. Any other boxed type throws
            // InvalidCastException, and a null result throws NullReferenceException. Any value
            // above zero means the table exists.
            if ((long)result > 0)
            {
                return true;
            }

            return false;
        }

        public bool ExisitView(String viewName)
        {
            String queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, viewName);

            object result = base.ExecuteScalar(queryStr);

            // Has the same Int64 requirement as ExisitTable, and DropView depends on this answer.
            if ((long)result > 0)
            {
                return true;
            }

            return false;
        }

        public bool ExecuteScalarAbsence(DataTable dt)
        {
            return base.ExecuteScalar(dt);
        }

        #region 出欠自動取り込みシステム

        //---------------出欠自動取り込みシステム-------------

        /// <summary>
        /// 出欠自動取り込みシステムで使用する枠外の欠席者情報テーブルが無い場合作成
        /// </summary>
        public void CreateFrameLessAbsenceTable()
        {
            string queryStr;

            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Run through Execute; the DataTable it returns is discarded.
            base.Execute(queryStr);
        }

        /// <summary>
        /// 枠外の欠席者情報テーブルを取得
        /// </summary>
        /// <returns>枠外の欠席者情報DataTable</returns>
        public DataTable GetFrameLessAbsenceTable(long testID)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, testID);

            DataTable dt = base.Execute(queryStr);
            dt.TableName = "FrameLessAbsence";
            return dt;
        }

        /// <summary>
        /// DeleteQueryを単体で使用する必要がある場合
        /// </summary>
        public void excecuteNonQUery(String query)
        {
            // Passes the caller's text straight to ExecuteNonQuery without using any stored
            // template.
            base.ExecuteNonQuery(query);
        }

        /// <summary>
        /// 指定された行を削除
        /// </summary>
        public void DeleteFrameLessAbsenceTable(long testID, IEnumerable<DataRow> deleteRowList)
        {
            //学年，年組，識別番号から対象のデータを削除する
            string queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            string query = "";
            // The template is formatted once per row with testID and the row's grade, class and
            // number columns, and the results are joined with no separator, so the stored template
            // must end its own statement. A row without those columns throws ArgumentException,
            // and an empty sequence sends an empty string to Execute.
            foreach (DataRow row in deleteRowList)
            {
                query += String.Format(queryStr, testID, row["grade"], row["class"], row["number"]);
            }
            base.Execute(query);
        }

        public void DeleteFrameLessAbsenceTable_testID(long testID)
        {
            string queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // Deletes by testID alone in one statement, unlike the per-row variant above.
            queryStr = String.Format(queryStr, testID);
            base.Execute(queryStr);
        }

        #endregion //出欠自動取り込みシステム

    }
}
