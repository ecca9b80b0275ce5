/*
 * Builds per-student attendance tables for display: one row per subject, with subject details, one
 * string column per attendance session (work), and an integer 出席点 column that sums the points each
 * attendance value is worth under that subject's symbol settings from attendanceSymbolControler.
 * One path reads per-subject DataTables from a DataSet and copies the target member's attendance
 * cells. The other paths join a subject table with a work-date table and the student's attendance
 * records on DATAUNITID_SUBJECT and DATAUNITID_WORK. Before that join, a setWorkColumn helper must
 * add the workColumn column that names each session, renaming repeats of a date within one subject
 * with a ＿n suffix through editSameWorkName_toTable. Subject rows with no sessions or no records
 * are deleted and committed before the table is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Core;
using Definition.DataNM;
using Definition;



namespace AttendanceOutputBL
{
    /// <summary>
    /// 対象者の表示データテーブルを作成するクラス
    /// </summary>
    public class DisplayDtCreatorBL_TargetSutudentDetail
    {
        /// <summary>
        /// 集計データ名の列名
        /// </summary>
        public const string colName_Year = "集計データ名";

        /// <summary>
        /// 科目名の列名
        /// </summary>
        public const string colName_SubjectName = "科目";

        /// <summary>
        /// 曜日の列名
        /// </summary>
        public const string colName_Days = "曜日";

        /// <summary>
        /// 時限の列名
        /// </summary>
        public const string colName_Hour = "時限";

        /// <summary>
        /// 出席点の列名
        /// </summary>
        public const string colName_AttendanceScore = "出席点";

        /// <summary>
        /// 科目IDの列名
        /// </summary>
        public const string colName_subjectID = "subjectID";


        /// <summary>
        /// 集計データ名の列名を取得する
        /// </summary>
        /// <returns></returns>
        public static string get_colName_Year()
        {
            return DisplayDtCreatorBL_TargetSutudentDetail.colName_Year;
        }


        /// <summary>
        /// 科目名の列名を取得する
        /// </summary>
        /// <returns></returns>
        public static string get_colName_SubjectName()
        {
            return DisplayDtCreatorBL_TargetSutudentDetail.colName_SubjectName;
        }


        /// <summary>
        /// 曜日の列名を取得する
        /// </summary>
        /// <returns></returns>
        public static string get_colName_Days()
        {
            return DisplayDtCreatorBL_TargetSutudentDetail.colName_Days;
        }


        /// <summary>
        /// 時限の列名を取得する
        /// </summary>
        /// <returns></returns>
        public static string get_colName_Hour()
        {
            return DisplayDtCreatorBL_TargetSutudentDetail.colName_Hour;
        }


        /// <summary>
        /// 出席点の列名を取得する
        /// </summary>
        /// <returns></returns>
        public static string get_colName_AttendanceScore()
        {
            return DisplayDtCreatorBL_TargetSutudentDetail.colName_AttendanceScore;
        }


        /// <summary>
        /// 科目IDの列名を取得する
        /// </summary>
        /// <returns></returns>
        public static string get_colName_subjectID()
        {
            return DisplayDtCreatorBL_TargetSutudentDetail.colName_subjectID;
        }
        


        /// <summary>
        /// 対象者の表示データテーブルを作成する
        /// </summary>
        /// <param name="subjectDs"></param>
        /// <param name="ChildrenSubjectIdList"></param>
        /// <param name="ChildrenWorkIdList"></param>
        /// <param name="targetMemberDataRow"></param>
        /// <param name="keyColumnArray"></param>
        /// <param name="dataunitEntity"></param>
        /// <param name="ChildrenYearIdList"></param>
        /// <param name="subjectColumnList"></param>
        /// <returns></returns>
        public static DataTable getTargetStudentDetailDisplayDt(DataSet subjectDs, Dictionary<long, List<long>> ChildrenSubjectIdList, Dictionary<long, List<long>> ChildrenWorkIdList, DataRow targetMemberDataRow, string[] keyColumnArray, DataunitEntity dataunitEntity, List<long> ChildrenYearIdList, out List<string> subjectColumnList)
        {
            // Receives the names of the attendance columns added to displayDt, in first-seen
            // order; the final pass uses it to fill blanks with "-".
            subjectColumnList = new List<string>();
            
            // Starts with only the fixed columns; attendance columns are appended below as
            // subjects reveal them.
            DataTable displayDt = createDisplayDataTable( keyColumnArray );
            
            string attendanceState = "";


            // ChildrenSubjectIdList must hold an entry for every year ID in ChildrenYearIdList, or
            // the indexer throws KeyNotFoundException.
            foreach( long yearID in ChildrenYearIdList ){
                
                List<long> subjectIdList = ChildrenSubjectIdList[ yearID ];

                DataSet yearDs = dataunitEntity.GetDataunitDs( yearID );
                // The year name comes from the first row of the year's key table; an empty key
                // table makes Rows[0] throw.
                string yearName = ( string )yearDs.Tables[ DataunitEntity.GetTableName_KeyTable() ].Rows[ 0 ][ DataunitEntity.GetColumnName_keyTable_DataunitName() ];
                
                foreach( long subjectID in subjectIdList ){

                    // Subject tables are looked up by the subject ID as text, e.g. ID 12 reads the
                    // table named "12".
                    DataTable subjectDt = subjectDs.Tables[ subjectID.ToString() ];
                    DataRow subjectKeyCaptionDr = DisplayDtCreatorBL_AttendanceRate.getTargetSubjectDr( subjectDt, targetMemberDataRow, keyColumnArray );

                    // A subject where the target member has no row produces no display row at all.
                    if( subjectKeyCaptionDr == null ) continue;

                    // NewRow fills 出席点 with its column default 0, which the point additions below
                    // build on.
                    DataRow displayDr = displayDt.NewRow();


                    /// 行に値を設定していく
                    DataSet subjectDs0 = dataunitEntity.GetDataunitDs( subjectID );

                    displayDr[ colName_Year ] = yearName;
                    displayDr[ colName_subjectID ] = subjectID;
                    displayDr[ colName_SubjectName ] = ( string )subjectDs0.Tables[ DataunitEntity.GetTableName_KeyTable() ].Rows[ 0 ][ DataunitEntity.GetColumnName_keyTable_DataunitName() ];
                    // Every option row is scanned; 曜日 and 時限 stay empty when the option is absent,
                    // and a repeated option name leaves the last value written.
                    foreach( DataRow durDr in subjectDs0.Tables[ DataunitEntity.GetTableName_OptionTable() ].Rows ){

                        switch( ( string )durDr[ DataunitEntity.GetColumnName_OptionTable_OptionName() ] ){
                            
                            case "att_Days":
                                displayDr[ colName_Days ] = durDr[ DataunitEntity.GetColumnName_OptionTable_OptionValue() ].ToString();
                                break;

                            case "att_Hour":
                                displayDr[ colName_Hour ] = durDr[ DataunitEntity.GetColumnName_OptionTable_OptionValue() ].ToString();
                                break;
                        
                        }
                    }

                    // Loaded once per subject and reused for every attendance column of that
                    // subject.
                    DataTable ColsonKeyTable = attendanceSymbolControler.getAttendanceSettingFromLocal( subjectID ); 

                    // Columns before startColIndex plus the key column count are not attendance
                    // columns and are skipped; if startColIndex were 2 with three key columns,
                    // reading would begin at index 5.
                    for( int colIndex = DisplayDtCreatorBL_SutudentDetail.startColIndex + keyColumnArray.Length; colIndex < subjectDt.Columns.Count ; colIndex++ )
                    {
                        string colName = subjectDt.Columns[ colIndex ].ColumnName;

                        // A column first seen in a later subject is added only then, so rows built
                        // earlier hold DBNull in it until the final fill pass.
                        if( !displayDt.Columns.Contains( colName ) )
                        {
                            displayDt.Columns.Add( colName, typeof(string) );
                            subjectColumnList.Add( colName );
                        }
                    
                        attendanceState = "-";
                        // Field<string> yields null for a DBNull cell, so a missing mark is stored
                        // and looked up for points as null.
                        attendanceState = subjectKeyCaptionDr.Field< string >( colName );
                        displayDr[ colName ] = attendanceState;

                        int pointNum = attendanceSymbolControler.getPointNum_FromAttendanceState( ColsonKeyTable, attendanceState );
                        // Points accumulate across columns: two columns worth 2 and 1 leave 出席点 at
                        // 3.
                        displayDr[ colName_AttendanceScore ] = displayDr.Field< int >( colName_AttendanceScore ) + pointNum ;
                    }
                    
                    displayDt.Rows.Add( displayDr );
                }
            }

            foreach( string colName in subjectColumnList )
            {   
                // Replaces null cells with "-", covering columns that did not yet exist when
                // earlier rows were built; ToList forces the lazy Select to run, since the
                // assignment happens inside it.
                displayDt.AsEnumerable().Where( r => r.Field< string >( colName ) == null ).Select( r => r[ colName ] = "-" ).ToList();
            }

            return displayDt;
        }




        /// <summary>
        /// 出欠の科目列、回数分の列を作成した科目表を返す
        /// </summary>
        /// <param name="TargetStudentAttendTable"></param>
        /// <param name="subjectTable"></param>
        /// <param name="workDateTable"></param>
        /// <returns></returns>
        public static DataTable getTargetStudentDetailDisplayDt_View( DataTable TargetStudentAttendTable,  DataTable subjectTable, DataTable workDateTable, out List<string> workColumnList)
        {
            workColumnList = new List<string>();
            
            string attendanceState = "";

            // Adds and fills workColumn on the caller's work-date table, so a second call on the
            // same table fails when the column is added again.
            setWorkColumn2( ref workDateTable );

            // 出席点列を親テーブルに作成・挿入
            DataColumn scoreCol = new DataColumn( colName_AttendanceScore, typeof( int ) );
            scoreCol.DefaultValue = 0; 
            // Alters the caller's subjectTable; Columns.Add throws DuplicateNameException if 出席点
            // already exists, so a table can pass through here only once.
            subjectTable.Columns.Add( scoreCol );




            scoreCol = subjectTable.Columns[ colName_subjectID ];
            // Flags the subject ID column as hidden with a "Visible" = "False" extended property;
            // adding the same key twice would throw.
            scoreCol.ExtendedProperties.Add( "Visible", false.ToString() );


            foreach ( DataRow subjectDr in subjectTable.Rows ) 
            { 
                long subjectID = subjectDr.Field<long>( colName_subjectID ); 

                // Both queries are lazy and select every row of this subject, across all its
                // sessions and records.
                IEnumerable<DataRow>  workDr = workDateTable.AsEnumerable().Where( r => r.Field< Int64 >( "DATAUNITID_SUBJECT" ) == subjectID );
                IEnumerable<DataRow> attendDr = TargetStudentAttendTable.AsEnumerable().Where( r => r.Field< Int64 >( "DATAUNITID_SUBJECT" ) == subjectID );
                
                // A subject needs at least one session and one attendance record to stay;
                // otherwise its row is deleted below.
                if( workDr.Count() > 0 && attendDr.Count() > 0 )
                {
                    DataTable attendSymbol = attendanceSymbolControler.getAttendanceSettingFromLocal( subjectID );
                    // Copies the matches into standalone tables so each inner search scans only
                    // this subject's rows.
                    DataTable workDt   = workDr.CopyToDataTable();
                    DataTable attendDt = attendDr.CopyToDataTable();
                    
                    // One pass per session of this subject, in the work-date table's row order,
                    // which also sets the order in which new columns are appended.
                    foreach( DataRow tmpDr in workDt.Rows )
                    {   
                        // 回、科目IDが一致する出席記録を検索
                        IEnumerable<string> attendState 
                            = attendDt.AsEnumerable()
                                        .Where
                                        ( 
                                            r => r[ "DATAUNITID_WORK" ] != DBNull.Value
                                                && r.Field< Int64 >( "DATAUNITID_WORK" ) == tmpDr.Field< Int64 >( "DATAUNITID_WORK" ) 
                                            )
                                        .Select( r => r.Field< string >( "ATTENDANCEVALUE" ) );
                                        

                        // A session with no matching record, or only records whose DATAUNITID_WORK
                        // is null, counts as 欠席.
                        attendanceState = "欠席";

                        // 出欠の種類が特定できると、科目名と回_回数を行列にして各科目ごとにデータテーブルに追加
                        if( attendState.Count() > 0){
                            // With several records for one session, the first in table order wins.
                            attendanceState = attendState.First();
                        }



                        // The column is added on first encounter with default "-", so subjects
                        // lacking that session show "-" there and score nothing for it.
                        if(  ! subjectTable.Columns.Contains( tmpDr.Field< string >( "workColumn" ) ) )
                        {
                            scoreCol = new DataColumn(  tmpDr.Field< string >( "workColumn" ), typeof( string ) );
                            scoreCol.DefaultValue = "-";
                            subjectTable.Columns.Add( scoreCol );
                            workColumnList.Add(  tmpDr.Field< string >( "workColumn" ) );
                                
                        }
                        subjectDr[ tmpDr.Field< string >( "workColumn" ) ] = attendanceState;
                    
                        // 科目の出欠の表示設定から、出欠状況の準拠する出欠割合値の点数を探し、その値を出席点に加算する

                        int pointNum = attendanceSymbolControler.getPointNum_FromAttendanceState( attendSymbol, attendanceState );
                    
                    
                        // Adds this session's points to the row's running 出席点, which started at
                        // the column default 0.
                        subjectDr[ colName_AttendanceScore ] = subjectDr.Field<int>( colName_AttendanceScore ) + pointNum ;
                    }

                }    
                else{
                    // Delete marks an Unchanged or Modified row and detaches an Added one at once;
                    // the AcceptChanges after the loop removes the marked rows.
                    subjectDr.Delete();
                }
            }
            subjectTable.AcceptChanges();


            return subjectTable;
        }


        

        /// <summary>
        /// 出欠の科目列、回数分の列を作成した科目表を返す
        /// </summary>
        /// <param name="TargetStudentAttendTable"></param>
        /// <param name="subjectTable"></param>
        /// <param name="workDateTable"></param>
        /// <returns></returns>
        public static DataTable getTargetStudentDetailDisplayDt(DataTable TargetStudentAttendTable, DataTable subjectTable, DataTable workDateTable, out List<string> workColumnList)
        {
            string attendanceState = "";
            int point = 0;
            
            // setWorkColumn3 names each session and returns the distinct names sorted, so the
            // columns below appear in sorted order rather than first-seen order.
            setWorkColumn3( workDateTable, out workColumnList );
            
            // 出席点列を親テーブルに作成・挿入
            DataColumn scoreCol = new DataColumn( colName_AttendanceScore, typeof( int ) );
            scoreCol.DefaultValue = 0; 
            subjectTable.Columns.Add( scoreCol );

            // Every session column exists before any row is filled, defaulting to "-", so a
            // subject without that session shows "-" there.
            foreach( string colName in workColumnList ){
                scoreCol = new DataColumn( colName, typeof( string ) );
                scoreCol.DefaultValue = "-";
                subjectTable.Columns.Add( scoreCol );
            }



            scoreCol = subjectTable.Columns[ colName_subjectID ];
            scoreCol.ExtendedProperties.Add( "Visible", false.ToString() );



            foreach ( DataRow subjectDr in subjectTable.Rows ) 
            { 
                long subjectID = subjectDr.Field<long>( colName_subjectID ); 

                IEnumerable<DataRow>  workDr = workDateTable.AsEnumerable().Where( r => r.Field< Int64 >( "DATAUNITID_SUBJECT" ) == subjectID );
                IEnumerable<DataRow> attendDr = TargetStudentAttendTable.AsEnumerable().Where( r => r.Field< Int64 >( "DATAUNITID_SUBJECT" ) == subjectID );
                
                // Any() stops at the first match instead of counting all rows.
                if( workDr.Any() && attendDr.Any() )
                {
                    DataTable attendSymbol = attendanceSymbolControler.getAttendanceSettingFromLocal( subjectID );
                    
                    
                    // workDr and attendDr are not copied, so they are re-filtered on each
                    // enumeration, including every inner search.
                    foreach( DataRow tmpWork in workDr )
                    {   
                        // 回、科目IDが一致する出席記録を検索
                        IEnumerable<string> attendState 
                            = attendDr
                                        .Where
                                        ( 
                                            r => r[ "DATAUNITID_WORK" ] != DBNull.Value
                                                && r.Field< Int64 >( "DATAUNITID_WORK" ) == tmpWork.Field< Int64 >( "DATAUNITID_WORK" ) 
                                            )
                                        .Select( r => r.Field< string >( "ATTENDANCEVALUE" ) );
                                        

                        attendanceState = "欠席";

                        // 出欠の種類が特定できると、科目名と回_回数を行列にして各科目ごとにデータテーブルに追加
                        if( attendState.Any() )
                        {
                            attendanceState = attendState.First();
                        }
                        
                        // The column exists because workColumnList was built from these same
                        // workColumn values.
                        subjectDr[ tmpWork.Field< string >( "workColumn" ) ] = attendanceState;
                    
                        // 科目の出欠の表示設定から、出欠状況の準拠する出欠割合値の点数を探し、その値を出席点に加算する

                        point = attendanceSymbolControler.getPointNum_FromAttendanceState( attendSymbol, attendanceState );

                        // For example, three sessions whose values are worth 3, 3 and 0 leave 出席点
                        // at 6.
                        subjectDr[ colName_AttendanceScore ] = subjectDr.Field<int>( colName_AttendanceScore ) + point ;
                    }

                }    
                else{
                    subjectDr.Delete();
                }
            }
            
            // Commits the deletions so the returned table holds only subjects that had both
            // sessions and records.
            subjectTable.AcceptChanges();

            return subjectTable;
        }





        /// <summary>
        /// Gives the same result as the overload above, except that each subject's sessions and
        /// records are copied into standalone tables before matching.
        /// </summary>
        public static DataTable getTargetStudentDetailDisplayDt_old( DataTable TargetStudentAttendTable, DataTable subjectTable, DataTable workDateTable, out List<string> workColumnList)
        {
            string attendanceState = "";

            setWorkColumn3( workDateTable, out workColumnList );
            
            // 出席点列を親テーブルに作成・挿入
            DataColumn scoreCol = new DataColumn( colName_AttendanceScore, typeof( int ) );
            scoreCol.DefaultValue = 0; 
            subjectTable.Columns.Add( scoreCol );

            foreach( string colName in workColumnList ){
                scoreCol = new DataColumn( colName, typeof( string ) );
                scoreCol.DefaultValue = "-";
                subjectTable.Columns.Add( scoreCol );
            }

            scoreCol = subjectTable.Columns[ colName_subjectID ];
            scoreCol.ExtendedProperties.Add( "Visible", false.ToString() );
            
            
            
            foreach ( DataRow subjectDr in subjectTable.Rows ) 
            { 
                long subjectID = subjectDr.Field<long>( colName_subjectID ); 

                IEnumerable<DataRow>  workDr = workDateTable.AsEnumerable().Where( r => r.Field< Int64 >( "DATAUNITID_SUBJECT" ) == subjectID );
                IEnumerable<DataRow> attendDr = TargetStudentAttendTable.AsEnumerable().Where( r => r.Field< Int64 >( "DATAUNITID_SUBJECT" ) == subjectID );
                
                if( workDr.Any() && attendDr.Any() )
                {
                    DataTable attendSymbol = attendanceSymbolControler.getAttendanceSettingFromLocal( subjectID );
                    DataTable workDt   = workDr.CopyToDataTable();
                    DataTable attendDt = attendDr.CopyToDataTable();
                    
                    foreach( DataRow tmpDr in workDt.Rows )
                    {   
                        // 回、科目IDが一致する出席記録を検索
                        IEnumerable<string> attendState 
                            = attendDt.AsEnumerable()
                                        .Where
                                        ( 
                                            r => r[ "DATAUNITID_WORK" ] != DBNull.Value
                                                && r.Field< Int64 >( "DATAUNITID_WORK" ) == tmpDr.Field< Int64 >( "DATAUNITID_WORK" ) 
                                            )
                                        .Select( r => r.Field< string >( "ATTENDANCEVALUE" ) );
                                        

                        attendanceState = "欠席";

                        // 出欠の種類が特定できると、科目名と回_回数を行列にして各科目ごとにデータテーブルに追加
                        if( attendState.Count() > 0){
                            attendanceState = attendState.First();
                        }
                        subjectDr[ tmpDr.Field< string >( "workColumn" ) ] = attendanceState;
                    
                        // 科目の出欠の表示設定から、出欠状況の準拠する出欠割合値の点数を探し、その値を出席点に加算する

                        int pointNum = attendanceSymbolControler.getPointNum_FromAttendanceState( attendSymbol, attendanceState );
                    
                    
                        subjectDr[ colName_AttendanceScore ] = subjectDr.Field<int>( colName_AttendanceScore ) + pointNum ;

                    }

                }    
                else{
                    subjectDr.Delete();
                }
            }
            
            subjectTable.AcceptChanges();
            return subjectTable;
        }





        /// <summary>
        /// 1つ1科目1行になる表示データテーブルにworkColumnを追加、値を設定していく。
        /// </summary>
        /// <param name="TargetStudentAttendTable"></param>
        /// <param name="workColumnList"></param>
        /// <returns></returns>
        public static void setWorkColumn( ref DataTable TargetStudentAttendTable, out List< string > workColumnList )
        {
            // The new column starts null in every row, so during the loop only rows already
            // processed count as holders of a name.
            TargetStudentAttendTable.Columns.Add( "workColumn", typeof( string ) );

            
            foreach( DataRow dr in TargetStudentAttendTable.Rows ){

                string baseWorkColumnName = dr.Field< string >( "workDate" );

                // Within one subject, rows sharing a date get the date, then date＿2, date＿3 in row
                // order; the same date in another subject keeps the plain name.
                baseWorkColumnName = editSameWorkName_toTable(
                                                                    baseWorkColumnName,
                                                                    baseWorkColumnName,
                                                                    TargetStudentAttendTable,
                                                                    2, // addValue
                                                                    dr.Field< long >( "DATAUNITID_SUBJECT" )
                                                                );

                dr[ "workColumn" ] = baseWorkColumnName;

            }

            // Distinct names sorted by workColumn; how repeats collapse depends on
            // WorkColumnItem's equality.
            IEnumerable< WorkColumnItem< string > > sortedList
                = TargetStudentAttendTable.AsEnumerable()
                .Select( r => new WorkColumnItem< string >( r.Field< string >( "workColumn" ) ) )
                .Distinct()
                .OrderBy( x => x.workColumn );

            workColumnList = new List< string >();
            foreach( var tmpItem in sortedList ){
                string colName = tmpItem.workColumn.ToString();
                workColumnList.Add( colName );
            }
        }


        /// <summary>
        /// 1つ1科目1行になる表示データテーブルにworkColumnを追加、値を設定していく。
        /// </summary>
        /// <param name="WorkDateDt"></param>
        /// <returns></returns>
        public static void setWorkColumn2( ref DataTable WorkDateDt )
        {
            // Same naming as setWorkColumn without returning a column list; the table must not
            // already have a workColumn column.
            WorkDateDt.Columns.Add( "workColumn", typeof( string ) );

            
            foreach( DataRow dr in WorkDateDt.Rows ){

                string baseWorkColumnName = dr.Field< string >( "workDate" );

                baseWorkColumnName = editSameWorkName_toTable(
                                                                    baseWorkColumnName,
                                                                    baseWorkColumnName,
                                                                    WorkDateDt,
                                                                    2, // addValue
                                                                    dr.Field< long >( "DATAUNITID_SUBJECT" )
                                                                );

                dr[ "workColumn" ] = baseWorkColumnName;

            }

        }


        /// <summary>
        /// 分かり易い記録名（日付）をworkColumnに設定し、列名のリストを返す。
        /// 同じ科目で日付が重複する場合は連番を付けた名前にする。
        /// </summary>
        /// <param name="WorkDateDt"></param>
        /// <param name="workColumnList"></param>
        public static void setWorkColumn3( DataTable WorkDateDt, out List< string > workColumnList )
        {
            WorkDateDt.Columns.Add( "workColumn", typeof( string ) );

            // Set when any subject has two sessions on the same workDate; only then are suffixes
            // applied, and then to all rows.
            bool hasSamedateCombo = false;
            foreach( DataRow dr in WorkDateDt.Rows ){
                string  date = dr["workDate"].ToString();
                string  subjectIDString = dr["DATAUNITID_SUBJECT"].ToString();
                // Compute counts rows matching both workDate and subject; single quotes in the
                // date are doubled for the filter syntax, the subject ID goes in unquoted as a
                // number, and rows with an empty date or subject are not tested.
                if( date != "" && subjectIDString != "" && ((int)WorkDateDt.Compute( "COUNT(workDate)", "workDate= '" + date.Replace( "'", "''" ) + "' AND DATAUNITID_SUBJECT = " + subjectIDString ) ) > 1 )
                {
                    hasSamedateCombo = true;
                    break;
                }
            }

            if( hasSamedateCombo )
            {
                foreach( DataRow dr in WorkDateDt.Rows ){

                    string baseWorkColumnName = dr.Field< string >( "workDate" );
    
                    // Only rows already named count as taken, so the first row of each repeated
                    // date in a subject keeps the plain date.
                    baseWorkColumnName = editSameWorkName_toTable(
                                                                        baseWorkColumnName,
                                                                        baseWorkColumnName,
                                                                        WorkDateDt,
                                                                        2, // addValue
                                                                        dr.Field< long >( "DATAUNITID_SUBJECT" )
                                                                    );

                    dr[ "workColumn" ] = baseWorkColumnName;
                }
            }
            else{
                // No repeats, so each session column is named by its date as is.
                foreach( DataRow dr in WorkDateDt.Rows ){
                    dr[ "workColumn" ] = dr.Field< string >( "workDate" );
                }
            }

            // Distinct names sorted by their string form; ToList runs the query once here.
            IEnumerable< WorkColumnItem< string > > sortedList
                = WorkDateDt.AsEnumerable()
                .Select( r => new WorkColumnItem< string >( r.Field< string >( "workColumn" ) ) )
                .Distinct()
                .OrderBy( x => x.workColumn.ToString() )
                .ToList();

            workColumnList = new List< string >();
            foreach( var tmpItem in sortedList ){
                string colName = tmpItem.workColumn.ToString();
                workColumnList.Add( colName );
            }



        }


        



        /// <summary>
        /// workColumnが重複する行の名前を書き換え、列名のリストを返す。
        /// </summary>
        /// <param name="WorkDateDt"></param>
        /// <param name="workColumnList"></param>
        public static void setWorkColumn4( DataTable WorkDateDt, out List< string > workColumnList )
        {
            
            // Expects workColumn already filled; the list receives only names produced by
            // renaming, not every name.
            workColumnList = new List< string >();

            // Selects rows whose workColumn appears more than once anywhere in the table, across
            // subjects, by comparing every pair of rows; the query is lazy, so each row is tested
            // when the loop reaches it, after earlier renames.
            var workDateDr = WorkDateDt.AsEnumerable().Where( row => WorkDateDt.AsEnumerable().Where( _row => ( string )row["workColumn"] == ( string )_row["workColumn"] ).Select( _row => _row["workColumn"] ).Count() > 1 );



            // Trace: two rows in one subject both named A. The first row still sees two As; its
            // own workColumn already reads A, so the count is 2 and it becomes A＿2. The second row
            // then sees one A, is skipped and keeps A.
            foreach( DataRow dr in workDateDr ){

                string baseWorkColumnName = dr.Field< string >( "workColumn" );

                baseWorkColumnName = editSameWorkName_toTable(
                                                                    baseWorkColumnName,
                                                                    baseWorkColumnName,
                                                                    WorkDateDt,
                                                                    2, // addValue
                                                                    dr.Field< long >( "DATAUNITID_SUBJECT" )
                                                                );

                dr[ "workColumn" ] = baseWorkColumnName;

                // Skips names already listed so each renamed name appears once.
                if( ! ( workColumnList.Contains( baseWorkColumnName ) ) )
                {
                    workColumnList.Add( baseWorkColumnName );
                }

            }

            // Sorted with the default string comparer.
            workColumnList.Sort();
            
        }


        /// <summary>
        /// 列名を設定する。被りがあれば「授業⇒授業＿2」のように書き換えて列名を確定させる。
        /// </summary>
        /// <param name="WorkName"></param>
        /// <param name="baseWorkName"></param>
        /// <param name="TargetStudentAttendTable"></param>
        /// <param name="addValue"></param>
        /// <param name="DATAUNITID_SUBJECT"></param>
        /// <returns></returns>
        public static string editSameWorkName_toTable( string WorkName, string baseWorkName, DataTable TargetStudentAttendTable, int addValue, long DATAUNITID_SUBJECT )
        {
            string resultWorkName = WorkName;
            // Counts rows of the same subject whose workColumn already equals the candidate; rows
            // of other subjects never cause a rename.
            int sameNameCount = TargetStudentAttendTable.AsEnumerable().Where( r => r.Field< long >( "DATAUNITID_SUBJECT" ) == DATAUNITID_SUBJECT && r.Field< string >( "workColumn" ) == WorkName ).Count(); // 被り数
            
            if( sameNameCount > 0 )
            {
                // Suffixes always build on baseWorkName, not on the previous candidate: if X and
                // X＿2 are taken, the next try is X＿3, not X＿2＿2.
                resultWorkName = baseWorkName + "＿" + addValue;
                addValue++;
                
                // Recurses until a free name is found, trying one higher suffix per step.
                resultWorkName = editSameWorkName_toTable( resultWorkName, baseWorkName, TargetStudentAttendTable, addValue, DATAUNITID_SUBJECT );
            }

            return resultWorkName;
        }



        /// <summary>
        /// Creates the fixed columns in display order: 集計データ名, 科目, 曜日, 時限, 出席点, then the hidden
        /// subjectID; callers append attendance columns after these.
        /// </summary>
        public static DataTable createDisplayDataTable( string[] keyColumnArray )
        {
            DataTable targetStudentDetailDt = new DataTable();

            targetStudentDetailDt.Columns.Add( colName_Year, typeof( string ) );
            targetStudentDetailDt.Columns.Add( colName_SubjectName, typeof(string) );
            targetStudentDetailDt.Columns.Add( colName_Days, typeof(string) );
            targetStudentDetailDt.Columns.Add( colName_Hour, typeof(string) );

            
            DataColumn scoreCol = new DataColumn( colName_AttendanceScore, typeof( int ) );
            // Default 0 lets callers add points to 出席点 on a fresh row without a null check.
            scoreCol.DefaultValue = 0;
            targetStudentDetailDt.Columns.Add( scoreCol );


            scoreCol = new DataColumn( colName_subjectID, typeof( long ) );
            // The "Visible" extended property set to "False" flags subjectID as a hidden column.
            scoreCol.ExtendedProperties.Add( "Visible", false.ToString() );
            targetStudentDetailDt.Columns.Add( scoreCol ); 


            return targetStudentDetailDt;

        }

    }
}
