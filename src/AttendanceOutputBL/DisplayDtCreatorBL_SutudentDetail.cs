/*
 * Builds student attendance tables: each row is one student or key combination, with visible rate
 * columns for overall, 30-day and 60-day attendance and hidden _Percent, _Attend and _Total
 * companions, plus hidden ID, output-flag and maximum-absence columns. setColumns creates those
 * column groups. The builder methods then fill _Attend and _Total from different sources.
 * getStudentDetailDisplayDt_View counts raw attendance values per row,
 * getStudentDetailDisplayDt_View2 uses a per-test attended count against the test's work count,
 * and getStudentDetailDisplayDt sums counts already aggregated per subject.
 * getAttendanceStudentDetailDt loads scanned data per test and appends one dated column per work
 * before counting. All windowed figures rely on isOverDays, comparing a start date with the
 * current time.
 */
using Core;
using Definition;
using CommonConfirmerBL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace AttendanceOutputBL
{
    /// <summary>
    /// Every member is static; the only mutable shared state is startColIndex.
    /// </summary>
    public class DisplayDtCreatorBL_SutudentDetail{
        // 列名
        public const string colName_OutputFlag = "出力";
        public const string colName_AttendanceRate = "全体出席率";
        public const string colName_AttendanceRate_30Days = "30日間";
        public const string colName_AttendanceRate_60Days = "60日間";
        /// <summary>
        /// The three suffixes are appended to a rate name to form its hidden columns, e.g. "30日間" +
        /// "_Attend" gives "30日間_Attend", the literal name the builders write to.
        /// </summary>
        public  const string colName_Percent = "_Percent";
        public  const string colName_Attend = "_Attend";
        public  const string colName_Total = "_Total";
        public const string colName_ID = "ID";
        public const string colName_MaximumAbsenceCount = "最大欠席数";

        /// <summary>
        /// Each get_ accessor returns the matching constant unchanged.
        /// </summary>
        public static  string get_colName_OutputFlag()
        {
            return colName_OutputFlag;
        }

        public static string get_colName_AttendanceRate()
        {
            return colName_AttendanceRate;
        }

        public static string get_colName_AttendanceRate_30Days()
        {
            return colName_AttendanceRate_30Days;
        }

        public static string get_colName_AttendanceRate_60Days()
        {
            return colName_AttendanceRate_60Days;
        }

        public static string get_colName_Percent()
        {
            return colName_Percent;
        }

        public static string get_colName_Attend()
        {
            return colName_Attend;
        }

        public static string get_colName_Total()
        {

            return colName_Total;
        }

        public static string get_colName_ID()
        {
           
            return colName_ID;
        }


        public static string get_colName_MaximumAbsenceCount()
        {

            return colName_MaximumAbsenceCount;
        }


        /// <summary>
        /// Prepares an already populated table rather than building one. The three _Percent columns
        /// and the three maximum-absence columns must already exist, or the indexer returns null
        /// and the next line throws. ExtendedProperties.Add throws on a key that is already
        /// present, so those absence columns must not yet carry "Visible".
        /// </summary>
        public static void setColumnStudentDetailDisplayDt(ref DataTable displayNameTable, string[] keyColumnArray){
            DataColumn column = null;

            // 表示/未表示のフラグ列
            column = new DataColumn(colName_OutputFlag, typeof(bool));
            column.DefaultValue = false;
            displayNameTable.Columns.Add(column);

            // Puts the flag right after the key columns, assuming they occupy the first positions;
            // with two key columns the flag lands at index 2.
            displayNameTable.Columns[colName_OutputFlag].SetOrdinal(keyColumnArray.Length);

            column = new DataColumn(colName_ID, typeof(int));
            column.ExtendedProperties.Add("Visible", false.ToString());
            displayNameTable.Columns.Add(column);

            // ID列のIDを設定
            for (int i = 0; i < displayNameTable.Rows.Count; i++)
            {
                // IDs follow current row order, 0 to n-1.
                displayNameTable.Rows[i][colName_ID] = i;
            }

            // 出席率
            setColumnsVisible(ref displayNameTable, colName_AttendanceRate);

            // 30日間
            setColumnsVisible(ref displayNameTable, colName_AttendanceRate_30Days);

            // 60日間
            setColumnsVisible(ref displayNameTable, colName_AttendanceRate_60Days);

            //最大欠席数
            column = displayNameTable.Columns[colName_MaximumAbsenceCount];
            column.ExtendedProperties.Add("Visible", false.ToString());

            //最大欠席数
            column = displayNameTable.Columns["30日間_最大欠席数"];
            column.ExtendedProperties.Add("Visible", false.ToString());

            //最大欠席数
            column = displayNameTable.Columns["60日間_最大欠席数"];
            column.ExtendedProperties.Add("Visible", false.ToString());

        }

        public static DataTable getStudentDetailDisplayDt_View(DataSet subjectDs,  DataTable displayNameTable, Dictionary<long, List<long>> ChildrenSubjectIdList, string[] keyColumnArray){

            DataColumn column = null;

            column = new DataColumn(colName_ID, typeof(int));
            column.ExtendedProperties.Add("Visible", false.ToString());
            displayNameTable.Columns.Add(column);

            // 表示/未表示のフラグ列
            column = new DataColumn(colName_OutputFlag, typeof(bool));
            column.DefaultValue = false;
            displayNameTable.Columns.Add(column);

            // 出席率
            setColumns(ref displayNameTable, colName_AttendanceRate);

            // 30日間
            setColumns(ref displayNameTable, colName_AttendanceRate_30Days);

            // 60日間
            setColumns(ref displayNameTable, colName_AttendanceRate_60Days);

            //最大欠席数
            column = new DataColumn(colName_MaximumAbsenceCount, typeof(int));
            column.DefaultValue = 0;
            column.ExtendedProperties.Add("Visible", false.ToString());
            displayNameTable.Columns.Add(column);


            // Each table is matched against every display row. The query before the counter sets
            // null ATTENDANCEVALUE cells to "欠席" in the caller's tables, and ToList forces it to
            // run so the writes happen before counting.
            foreach (DataTable dt in subjectDs.Tables)
            {

                // 空欄を欠席
                (from r in dt.AsEnumerable()
                 where r.Field<string>("ATTENDANCEVALUE") == null
                 select (object)(r["ATTENDANCEVALUE"] = "欠席")).ToList();




                // The index restarts for every table, so each pass rewrites the same IDs 0 to n-1.
                int i = 0;
                foreach (DataRow dispDr in displayNameTable.Rows)
                {

           

                    // ID列のIDを設定
                    displayNameTable.Rows[i][colName_ID] = i;

                    //行(列名をキーした(提出用)科目情報)を取得
                    var subjectArray = getTargetSubjectDrArray(dt, dispDr, keyColumnArray);

                

                    // 行がnullではない場合
                    if (subjectArray != null)
                    {
                        // A null name throws here. An empty name is skipped, so it never
                        // overwrites a name already copied from an earlier table.
                        if (subjectArray.Rows[0].Field<string>("氏名").Length > 0)
                        {
                            dispDr["氏名"] = subjectArray.Rows[0].Field<string>("氏名");
                        }

                        // Counts add onto the value already in the row, so totals accumulate
                        // across all tables. The starting value is the column default of 0.
                        dispDr["全体出席率_Attend"] = dispDr.Field<int>("全体出席率_Attend") + getAttendCount(subjectArray, "出席");
                        dispDr["全体出席率_Total"] = dispDr.Field<int>("全体出席率_Total") + getTotalCount(subjectArray);

                        // In the 30- and 60-day sums, each record is filtered by its own
                        // startDate, unlike the whole-test rule in
                        // getStudentDetailDisplayDt_View2.
                        dispDr["30日間_Attend"] = dispDr.Field<int>("30日間_Attend") + getAttendCount(subjectArray, "出席", 30);
                        dispDr["30日間_Total"] = dispDr.Field<int>("30日間_Total") + getTotalCount(subjectArray, 30);

                        dispDr["60日間_Attend"] = dispDr.Field<int>("60日間_Attend") + getAttendCount(subjectArray, "出席", 60);
                        dispDr["60日間_Total"] = dispDr.Field<int>("60日間_Total") + getTotalCount(subjectArray, 60);

                        // Keeps the largest per-subject absence count seen over all tables, not a
                        // sum.
                        dispDr[colName_MaximumAbsenceCount] = Math.Max(dispDr.Field<int>(colName_MaximumAbsenceCount), getMaxAbsentCount(subjectArray));

                    }

                    i++;

                }

            }
            return displayNameTable;



        }

        public static DataTable getStudentDetailDisplayDt_View2(DataSet subjectDs, DataTable displayNameTable, Dictionary<long, List<long>> ChildrenSubjectIdList,Dictionary<long, List<long>> ChildrenWorkIdList, string[] keyColumnArray)
        {

            DataColumn column = null;

            column = new DataColumn(colName_ID, typeof(int));
            column.ExtendedProperties.Add("Visible", false.ToString());
            displayNameTable.Columns.Add(column);

            // 表示/未表示のフラグ列
            column = new DataColumn(colName_OutputFlag, typeof(bool));
            column.DefaultValue = false;
            displayNameTable.Columns.Add(column);

            // 出席率
            setColumns(ref displayNameTable, colName_AttendanceRate);

            // 30日間
            setColumns(ref displayNameTable, colName_AttendanceRate_30Days);

            // 60日間
            setColumns(ref displayNameTable, colName_AttendanceRate_60Days);

            //最大欠席数
            column = new DataColumn(colName_MaximumAbsenceCount, typeof(int));
            column.DefaultValue = 0;
            column.ExtendedProperties.Add("Visible", false.ToString());
            displayNameTable.Columns.Add(column);


            // Each table is one test. Its name must parse as a long that is a key of
            // ChildrenWorkIdList, or the lookup throws. At least one row must have a non-null
            // startDate, or First throws.
            foreach (DataTable dt in subjectDs.Tables)
            {

                // テストの開始日を取得
                DataRow StartDate = dt.AsEnumerable().Where(r => r["startDate"] != DBNull.Value).First<DataRow>();
                // Only the first dated row is used, so the whole test falls inside or outside a
                // window together.
                var test_StartDate = DateTime.Parse(StartDate.Field<string>("startDate"));

     

                // テストIDを取得
                var testID = long.Parse(dt.TableName);

                // テストIDに紐づくワークの個数を取得
                var NamelistCount = ChildrenWorkIdList[testID].Count<long>();

                // IDに30日以上経過したテスト
                var Test_OverDaysIn30 = isOverDays(test_StartDate, DateTime.Now, 30);

                // IDに60日以上経過したテスト
                var Test_OverDaysIn60 = isOverDays(test_StartDate, DateTime.Now, 60);


                // For each matched row, the test's work count is the denominator and ATTENDCOUNT
                // is the numerator.
                foreach (DataRow dispDr in displayNameTable.Rows)
                {



                    // キー列で対応する行を1行取得
                    var targetDr = DisplayDtCreatorBL_AttendanceRate.getTargetSubjectDr(dt, dispDr, keyColumnArray);

                    // 行がnullではない場合
                    if (targetDr != null)
                    {
                        if (targetDr.Field<string>("氏名").Length > 0)
                        {
                            dispDr["氏名"] = targetDr.Field<string>("氏名");
                        }

                        // The value is a long; assigning the long sum into the int column relies
                        // on DataRow converting it.
                        var targetID = targetDr.Field<long>("ATTENDCOUNT");

                        // 出席率の出席者数
                        dispDr["全体出席率_Attend"] = dispDr.Field<int>("全体出席率_Attend") + targetID;

                        // 出席率の母数
                        dispDr["全体出席率_Total"] = dispDr.Field<int>("全体出席率_Total") + NamelistCount;

                        // A test started more than 30 days ago still counts toward the overall
                        // rate but adds nothing to the 30-day pair.
                        if (!Test_OverDaysIn30)
                        {

                            dispDr["30日間_Attend"] = dispDr.Field<int>("30日間_Attend") + targetID;
                            dispDr["30日間_Total"] = dispDr.Field<int>("30日間_Total") + NamelistCount;

                        }
                        if (!Test_OverDaysIn60)
                        {

                            dispDr["60日間_Attend"] = dispDr.Field<int>("60日間_Attend") + targetID;
                            dispDr["60日間_Total"] = dispDr.Field<int>("60日間_Total") + NamelistCount;

                        }

                        // Example: a test with 5 works and ATTENDCOUNT 3 gives 2 absences. The
                        // column keeps the largest such value over all tests.
                        var MaxAbsentForTest = (int)(NamelistCount - targetID);
                        if (dispDr.Field<int>(colName_MaximumAbsenceCount) < MaxAbsentForTest)
                        {
                            dispDr[colName_MaximumAbsenceCount] = MaxAbsentForTest;
                        }

                    }



                }

                // Runs after every table, rewriting the same IDs each time; the result matches a
                // single pass.
                for (int i = 0; i < displayNameTable.Rows.Count; i++)
                {
                    displayNameTable.Rows[i][colName_ID] = i;
                }
            }

            return displayNameTable;



        }
            /// <summary>
            /// Builds a DataView row filter of the form col1 = 'v1' AND col2 = 'v2'. Single quotes
            /// are doubled, so a value a'b becomes 'a''b'. A null key value throws here. Column
            /// names are inserted unbracketed.
            /// </summary>
            public static string getFillterKeyStr(DataRow dispDr, string[] keyColumnArray)
        {
    
            string FilterKey = "";

            //動的にkeyColumnArrayを作成
            foreach (var columnName in keyColumnArray)
            {
                // The separator goes only between conditions, never before the first one.
                if (FilterKey.Length > 0)
                {
                    FilterKey = FilterKey + " AND ";
                }

                // 検索条件を作成
                FilterKey = FilterKey + columnName + " = '" + dispDr.Field<string>(columnName).Replace("'", "''") + "'";
            }

            return FilterKey;
        }

        /// <summary>
        /// Returns a new table copied from the rows of subjectDt whose key columns equal the
        /// display row's values, or null when nothing matches.
        /// </summary>
        public static DataTable getTargetSubjectDrArray(DataTable subjectDt, DataRow dispDr, string[] keyColumnArray)
        {
            string FilterKey = "";

            //動的にkeyColumnArrayを作成
            foreach (var columnName in keyColumnArray)
            {
                if (FilterKey.Length > 0)
                {
                    FilterKey = FilterKey + " AND ";
                }
                // Unlike getFillterKeyStr, a null key value is treated as an empty string, so it
                // matches only empty strings.
                FilterKey = FilterKey + columnName + " = '" + (dispDr.Field<string>(columnName) ?? "").Replace("'", "''") + "'";
            }


            //作成したfilterで出力したいdrを絞込む
            DataView dv = new DataView(subjectDt, FilterKey, "", DataViewRowState.CurrentRows);
   
            if (dv.Count > 0)
            {               
                // ToTable copies the matches, so later reads do not depend on the view.
                return dv.ToTable();
            }
            return null;

        }


        /// <summary>
        /// Gets the distinct ID_SUBJECT values, then for each subject counts rows whose value is
        /// anything other than "出席", including null. It returns the largest count. Example:
        /// subjects with 2 and 4 such rows give 4. An empty table gives 0. ID_SUBJECT must be a
        /// non-null long.
        /// </summary>
        public static int getMaxAbsentCount(DataTable targetDt)
        {
            EnumerableRowCollection<DataRow> attendRow = null;
            var subjectIdDt = targetDt.DefaultView.ToTable(true, new string[] { "ID_SUBJECT" });

            int MaxAbsentCount = 0;

            foreach (DataRow subjectDr in subjectIdDt.Rows)
            {

                attendRow = targetDt.AsEnumerable().Where(r => (r.Field<long>("ID_SUBJECT") == subjectDr.Field<long>("ID_SUBJECT")) && (r.Field<string>("ATTENDANCEVALUE") != "出席"));

                if (MaxAbsentCount < attendRow.Count())
                {
                    MaxAbsentCount = attendRow.Count();
                }
            }

            return MaxAbsentCount;
        }

        /// <summary>
        /// dateCount 0 means no window. Otherwise only rows whose startDate is at most dateCount
        /// whole days before now are counted.
        /// </summary>
        public static int getAttendCount(DataTable targetDt, string attendValue, int dateCount= 0)
        {

            int AttendCount = 0;
            if (dateCount == 0)
            {
                AttendCount = targetDt.AsEnumerable().Where(r => r.Field<string>("ATTENDANCEVALUE") == attendValue).Count();

            }
            else
            {
                // startDate is parsed per row with DateTime.Parse, so every counted-candidate row
                // needs a parseable date string.
                AttendCount = targetDt.AsEnumerable().Where(r => r.Field<string>("ATTENDANCEVALUE") == attendValue &&
                                        !isOverDays(DateTime.Parse(r.Field<string>("startDate")), DateTime.Now, dateCount)).Count();
            }

            return AttendCount;

        }

        /// <summary>
        /// Counts rows whose value is not the text "null"; a null value compares unequal to that
        /// text and so is counted.
        /// </summary>
        public static int getTotalCount(DataTable targetDt, int dateCount = 0)
        {
            int TotalCount = 0;
            if (dateCount == 0)
            {
                // With dateCount 0, each row of the table except those holding that text is
                // counted.
                TotalCount = targetDt.AsEnumerable().Where(r => r.Field<string>("ATTENDANCEVALUE") != "null").Count();
            }
            else
            {
                TotalCount = targetDt.AsEnumerable().Where(r => (r.Field<string>("ATTENDANCEVALUE") != "null" && 
                                        !isOverDays(DateTime.Parse(r.Field<string>("startDate")), DateTime.Now, dateCount))).Count();
            }

            return TotalCount;

        }



        /// <summary>
        /// Works on a copy of displayNameTable and returns it. The caller's table only gains the
        /// plain columns added below. Each subject row is expected to carry int _Attend and _Total
        /// columns for all three windows already.
        /// </summary>
        public static DataTable getStudentDetailDisplayDt(DataSet subjectDs,  DataTable displayNameTable, Dictionary<long, List<long>> ChildrenSubjectIdList, string[] keyColumnArray)
        {
            DataColumn column = null;

            //コピー
            var displayWorkingVtr = displayNameTable.Copy();
            
            // Adding a column whose name already exists throws, so the input table must not
            // contain these names.
            column = new DataColumn(colName_ID, typeof(int));
            column.ExtendedProperties.Add("Visible", false.ToString());
            displayWorkingVtr.Columns.Add(column);

            // 表示/未表示のフラグ列
            column = new DataColumn(colName_OutputFlag, typeof(bool));
            column.DefaultValue = false;
            displayWorkingVtr.Columns.Add(column);
      
            // 出席率
            setColumns(ref displayWorkingVtr, colName_AttendanceRate);

            // 30日間
            setColumns(ref displayWorkingVtr, colName_AttendanceRate_30Days);

            // 60日間
            setColumns(ref displayWorkingVtr, colName_AttendanceRate_60Days);

            //最大欠席数
            column = new DataColumn(colName_MaximumAbsenceCount, typeof(int));
            column.DefaultValue = 0;
            column.ExtendedProperties.Add("Visible", false.ToString());
            displayWorkingVtr.Columns.Add(column);


            foreach (DataTable dt in subjectDs.Tables)
            {

                // 取得した科目をキーにして対応表を初期化する
                if (!displayNameTable.Columns.Contains(dt.TableName))
                {
                    // The subject's name is added to the caller's table, not the copy. In a later
                    // call that reuses that table, the same subject is skipped and not counted
                    // again.
                    displayNameTable.Columns.Add(dt.TableName, typeof(string));

                    foreach (DataRow displayWorkingDr in displayWorkingVtr.Rows)
                    {

                        //列名をキーして一時対応表と科目データを結合
                        var subjectRow = DisplayDtCreatorBL_AttendanceRate.getTargetSubjectDr(dt, displayWorkingDr, keyColumnArray);

                        // 行がnullではない場合
                        if (subjectRow != null)
                        {
                            // Empty names are not copied, keeping any name set from an earlier
                            // subject.
                            if (subjectRow.Field<string>("氏名").Length > 0)
                            {
                                displayWorkingDr["氏名"] = subjectRow.Field<string>("氏名");
                            }

                            // 出席率の出席者数
                            displayWorkingDr["全体出席率_Attend"] = displayWorkingDr.Field<int>("全体出席率_Attend") + subjectRow.Field<int>("全体出席率_Attend");

                            // 出席率の母数
                            displayWorkingDr["全体出席率_Total"] = displayWorkingDr.Field<int>("全体出席率_Total") + subjectRow.Field<int>("全体出席率_Total");

                            // 出席率の出席者数
                            displayWorkingDr["30日間_Attend"] = displayWorkingDr.Field<int>("30日間_Attend") + subjectRow.Field<int>("30日間_Attend");

                            // 出席率の母数
                            displayWorkingDr["30日間_Total"] = displayWorkingDr.Field<int>("30日間_Total") + subjectRow.Field<int>("30日間_Total");

                            // 出席率の出席者数
                            displayWorkingDr["60日間_Attend"] = displayWorkingDr.Field<int>("60日間_Attend") + subjectRow.Field<int>("60日間_Attend");

                            // 出席率の母数
                            displayWorkingDr["60日間_Total"] = displayWorkingDr.Field<int>("60日間_Total") + subjectRow.Field<int>("60日間_Total");

                            // A subject's absences are its overall total minus attended, e.g. 10 -
                            // 7 = 3. The row keeps the maximum over subjects.
                            var MaxAbsenceCount = subjectRow.Field<int>("全体出席率_Total") - subjectRow.Field<int>("全体出席率_Attend"); 
                            if (displayWorkingDr.Field<int>(colName_MaximumAbsenceCount) < MaxAbsenceCount)
                            {
                                displayWorkingDr[colName_MaximumAbsenceCount] = MaxAbsenceCount;
                            }


                        }


                    }

                }


            }
            // ID列のIDを設定
            for (int i = 0; i < displayWorkingVtr.Rows.Count; i++)
            {
                // IDs are assigned once after all subjects, in row order.
                displayWorkingVtr.Rows[i][colName_ID] = i;
            }
            return displayWorkingVtr;
    


        }

        /// <summary>
        /// Holds the index of the last column before per-work date columns are appended. Because it
        /// is static, every caller sees the value from the most recent call to
        /// getAttendanceStudentDetailDt.
        /// </summary>
        public  static int startColIndex = 5;

        /// <summary>
        /// Order matters: columns are built from the confirming name list, scanned data is fetched,
        /// and startColIndex is recorded before work columns are added. workColumnNameList returns
        /// the test IDs as strings in list order.
        /// </summary>
        public static DataTable getAttendanceStudentDetailDt(long parentID, List<long> childrenTestIDList, DataunitEntity dataunitEntity, Namelist namelist, string connectionString_scannedData, BaseDAO.DBType dbType_scannedData, out List<string> workColumnNameList)
        {
            DataTable attendanceSymbolDt = Core.attendanceSymbolControler.getAttendanceSettingFromLocal(parentID);
            //コピー
            DataTable displayWorkingVtr = setColumnsDisplayAttendanceStudentDetailDt(attendanceSymbolDt, namelist.ConfirmingNamelistDt);


            // 全ワーク分のスキャンデータを取得
            DataSet displayWorkDs = getWorkAttedanceSutudentDetailSet(childrenTestIDList, dataunitEntity, namelist, connectionString_scannedData, dbType_scannedData, out workColumnNameList);
            // At this point the last column is 60日間_Total, the final column added by
            // setColumnsDisplayAttendanceStudentDetailDt.
            startColIndex = displayWorkingVtr.Columns.Count - 1;

            //対応表作成
            createAttendanceStudentDetailDt(ref displayWorkingVtr, displayWorkDs, attendanceSymbolDt, dataunitEntity);

            return displayWorkingVtr;
        }

        /// <summary>
        /// Each table in displayWorkDs is one work, named by its ID. The work adds one column to
        /// displayDt and one count to every row's totals.
        /// </summary>
        public static void createAttendanceStudentDetailDt(ref DataTable displayDt, DataSet displayWorkDs, DataTable attendanceSymbolDt, DataunitEntity dataunitEntity)
        {
            // The current time is read once, so all works are measured against the same moment.
            var sysDt = DateTime.Now;
            List<string>workNameList = new List<string>();

            //ワークデータ毎にまわす
            foreach (DataTable dt in displayWorkDs.Tables)
            {
                //ワークID
                long workID = long.Parse(dt.TableName);
                //ワーク情報
                DataSet dataunitDs = dataunitEntity.GetDataunitDs(workID);
                //ワーク開始日
                DateTime workStartDate = DateTime.Parse(dataunitEntity.GetOptionValue(workID, "startDate"));

                //開始日からワーク名を作成
                var workName = DateTime.Parse(dataunitEntity.GetOptionValue(workID, "startDate").ToString()).ToString("yyyy/MM/dd").Replace("/", "／");
                // Works with the same start date get distinct column names. The first keeps the
                // date; later ones get _2, _3 and so on.
                workName = editSameWorkName(workName, workName, workNameList, 2);
                // The name is recorded so the next work's check sees it.
                workNameList.Add(workName);


                //test名の表示追記
                displayDt.Columns.Add(workName, typeof(string));

                //30日・60日を超えたか
                bool overDaysIn30 = isOverDays(workStartDate, sysDt, 30);
                // Example: a work started 45 days ago counts toward the overall and 60-day pairs
                // but not the 30-day pair.
                bool overDaysIn60 = isOverDays(workStartDate, sysDt, 60);

                string attendanceValue = "";


                // Rows are matched by name-list ID, compared as strings. Only the first matching
                // attendance value is used.
                foreach (DataRow dispDr in displayDt.Rows)//各ワークの結果で対応行を探して
                {
                    //対応行の列・行を探して
                    var workingDt = dt.AsEnumerable().Where(w => w.Field<long>(NamelistEntity.GetColumnName_attribute_NAMELISTID()).ToString() == dispDr.Field<long>(NamelistEntity.GetColumnName_attribute_NAMELISTID()).ToString()).Select(w => w.Field<string>(DisplayScannedDataTableCreator.GetColumnName_col_Attendance()));
                    //対応行の出席入力値が無ければ欠席と登録する
                    if (workingDt.Count() > 0)
                    {
                        attendanceValue = workingDt.First().ToString();
                    }
                    else
                    {
                        // A student with no scanned row for this work counts as absent, so still
                        // adds to every total.
                        attendanceValue = "欠席";
                    }

                    //対応行の出席入力値を登録する
                    dispDr[workName] = attendanceValue;

                    // Every work adds 1 to the overall total for every row; only "出席" adds to
                    // attended.
                    dispDr["全体出席率_Total"] = dispDr.Field<int>("全体出席率_Total") + 1;

                    if (attendanceValue == "出席")
                    {
                        dispDr["全体出席率_Attend"] = dispDr.Field<int>("全体出席率_Attend") + 1;
                    }

                    // The windowed totals move only when the work falls inside the window. The
                    // attended count within a window is increased only together with its total.
                    if (!overDaysIn30)
                    {
                        dispDr["30日間_Total"] = dispDr.Field<int>("30日間_Total") + 1;
                        if(attendanceValue == "出席")
                        {
                            dispDr["30日間_Attend"] = dispDr.Field<int>("30日間_Attend") + 1;
                        }
                    }

                    if (!overDaysIn60)
                    {
                        dispDr["60日間_Total"] = dispDr.Field<int>("60日間_Total") + 1;
                        if (attendanceValue == "出席")
                        {
                            dispDr["60日間_Attend"] = dispDr.Field<int>("60日間_Attend") + 1;
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Recurses until a free name is found. Example: with "D" and "D_2" taken, a call with "D"
        /// and 2 tries "D_2", then "D_3", and returns "D_3". addValue is the first suffix tried.
        /// </summary>
        public static string editSameWorkName(string WorkName, string baseWorkName, List<string> otherWorkNameList,int addValue)
        {
            string workingWorkName = WorkName;
            // The base name is kept separate so suffixes never stack, e.g. "D_2_3".
            if (otherWorkNameList.Contains(WorkName))
            {
                workingWorkName = baseWorkName + "_" + addValue.ToString();
                addValue++;
                workingWorkName = editSameWorkName(workingWorkName, baseWorkName, otherWorkNameList, addValue);
            }
            return workingWorkName;
        }

        /// <summary>
        /// True only when elapsed whole days exceed baseDaysCount. Exactly 30 days is still within
        /// a 30-day window. A future date gives a negative difference and is never over.
        /// </summary>
        public static bool isOverDays(DateTime targetDays,DateTime today, int baseDaysCount)
        {
            bool isOverdaysIn = false;

            if (DifferenceDaysCount(targetDays, today) > baseDaysCount)
            {
                isOverdaysIn = true;
            }
            return isOverdaysIn;
        }
        public static int DifferenceDaysCount(DateTime targetDays, DateTime today)
        {
            // TimeSpan.Days drops the partial day, so 30 days 23 hours counts as 30.
            return (today - targetDays).Days;
        }

        /// <summary>
        /// Returns one table per test, in list order, named by the test ID so
        /// createAttendanceStudentDetailDt can parse it back. A repeated ID would give two tables
        /// the same name, which DataSet rejects.
        /// </summary>
        public static DataSet getWorkAttedanceSutudentDetailSet(List<long> childrenTestIDList, DataunitEntity dataunitEntity, Namelist namelist, string connectionString_scannedData, BaseDAO.DBType dbType_scannedData, out List<string> workColumnNameList)
        {
            DataSet displayWorkDs = new DataSet();
            workColumnNameList = new List<string>();
            //IDからスキャンデータを取得
            foreach (long testId in childrenTestIDList)
            {
                ScannedDataEntity scannedDataEntity = new ScannedDataEntityUseDataUnit(connectionString_scannedData, testId, dbType_scannedData, true, false, false);
                DataTable displayWork = DisplayScannedDataTableCreator.CreateDisplayAttendanceValue(scannedDataEntity, namelist);
                displayWork.TableName = testId.ToString();
                // The same ID string is also returned as a work column key.
                workColumnNameList.Add(displayWork.TableName.ToString());
                displayWorkDs.Tables.Add(displayWork);
            }
            return displayWorkDs;
        }

        /// <summary>
        /// The result keeps the name list's columns and adds the three rate groups after them. The
        /// namelist ID stays present but hidden, since rows are later matched on it.
        /// </summary>
        public static DataTable setColumnsDisplayAttendanceStudentDetailDt(DataTable attendanceSymbolDt, DataTable namelistDt)
        {
            //コピー
            DataTable displayWorkingVtr = namelistDt.Copy();

            // Remove throws if the parent-ID column is absent, so the name list must contain it.
            displayWorkingVtr.Columns.Remove(NamelistEntity.GetColumnName_property_PARENTID());

            //名寄せIDを非表示にする
            displayWorkingVtr.Columns[NamelistEntity.GetColumnName_attribute_NAMELISTID()].ExtendedProperties.Add("Visible", false.ToString());

            //出席率を表示（固定値）
            setColumns(ref displayWorkingVtr, colName_AttendanceRate);

            // 30日間
            setColumns(ref displayWorkingVtr, colName_AttendanceRate_30Days);

            // 60日間
            setColumns(ref displayWorkingVtr, colName_AttendanceRate_60Days);

            return displayWorkingVtr;
        }

        /// <summary>
        /// Adds the display column colName, typed string, and three hidden companions: "X_Percent"
        /// (double), "X_Attend" and "X_Total" (int). Each companion has a default of 0.
        /// </summary>
        public static void setColumns(ref DataTable displayDt, string colName)
        {
            DataColumn column;

            // 出席率
            column = new DataColumn(colName, typeof(string));
            displayDt.Columns.Add(column);

            // _Percent
            column = new DataColumn(colName + colName_Percent, typeof(double));
            // DataTable applies the default to rows that already exist. That lets the builders
            // read Field<int> and add to it on the first pass without hitting DBNull.
            column.DefaultValue = 0;
            column.ExtendedProperties.Add("Visible", false.ToString());
            displayDt.Columns.Add(column);

            // _Attend
            column = new DataColumn(colName + colName_Attend, typeof(int));
            column.DefaultValue = 0;
            column.ExtendedProperties.Add("Visible", false.ToString());
            displayDt.Columns.Add(column);

            // _Total
            column = new DataColumn(colName + colName_Total, typeof(int));
            column.DefaultValue = 0;
            column.ExtendedProperties.Add("Visible", false.ToString());
            displayDt.Columns.Add(column);
        }

        /// <summary>
        /// Hides only the _Percent column. It expects that column to exist already; a "Visible"
        /// property already set on it is overwritten.
        /// </summary>
        public static void setColumnsVisible(ref DataTable displayDt, string colName)
        {
            // _Percent
            DataColumn column = displayDt.Columns[colName + colName_Percent];
            // Setting through the indexer replaces an existing entry; ExtendedProperties.Add used
            // elsewhere would throw on a duplicate key.
            column.ExtendedProperties["Visible"] = false.ToString();
        }

    }
}
