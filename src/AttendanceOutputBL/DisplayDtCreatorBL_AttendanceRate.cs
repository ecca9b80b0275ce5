/*
 * Builds the tables behind the attendance rate views. getAllDisplayNameDt produces one row per
 * distinct combination of the name list's key columns, plus an empty 氏名 column, and returns those
 * key names. The subject methods then add, per subject, a label column and hidden _Attend and
 * _Total int columns, filling them by finding each display row's subject row with a
 * DataTable.Select filter built from the key columns. Subject columns keyed by dataunit ID can
 * instead be renamed to labels with hidden Per companions. The roster path reuses
 * DisplayDtCreatorBL's column setup and scanned-data loading but records each work only as 出席 or
 * 欠席.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Core;

using CommonConfirmerBL;
using Definition;

namespace AttendanceOutputBL
{
    public class DisplayDtCreatorBL_AttendanceRate
    {

        #region カラムに命名する名前（決まった名前）

        /// <summary>
        /// Suffixes appended to a subject column's name to form its helper columns: for a column
        /// "X" these are "X_Attend", "X_Total", "XPer" and "X_Rate".
        /// </summary>
        public const string colName_Attend = "_Attend";
        public const string colName_Total = "_Total";
        public const string colName_Per = "Per";
        public const string colName_Rate = "_Rate";
        
        
        public static string get_colName_Attend(){ return colName_Attend;}
        public static string get_colName_Total() { return colName_Total; }
        public static string get_colName_Per() { return colName_Per; }
        public static string get_colName_Rate() { return colName_Rate; }
        
        
        #endregion

        #region 出席管理表用の表示Dt
        /// <summary>
        /// 出欠管理表の列DTに科目名,科目の情報を書き込む
        /// </summary>
        /// <param name="displayNameTable"></param>
        /// <param name="ChildrenSubjectIdList"></param>
        /// <param name="dataunitEntity"></param>
        /// <param name="subjectColumnList"></param>
        public static void setSubjectColumnName(ref DataTable displayNameTable, List<long> ChildrenSubjectIdList, DataunitEntity dataunitEntity, out List<string> subjectColumnList)
        {
            // Only subjects whose ID already appears as a column are renamed; others are skipped
            // and never enter subjectColumnList, which holds labels in ChildrenSubjectIdList
            // order.
            subjectColumnList = new List<string>();
            DataColumn dc = null;
            foreach (long childDataunitID in ChildrenSubjectIdList)
            {
                DataSet unitDs = dataunitEntity.GetDataunitDs(childDataunitID);

                //列名はDataUnitIDとしてきた。
                string colName = childDataunitID.ToString();
                //列が存在するとき命名する
                if (displayNameTable.Columns.Contains(colName))
                {
                    // Label is the dataunit name from the first key-table row, a newline, then the
                    // att_Days and att_Hour options joined by "_".
                    string colValue = (string)unitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()]
                                                                   + "\n" + dataunitEntity.GetOptionValue(childDataunitID, "att_Days") + "_" + dataunitEntity.GetOptionValue(childDataunitID, "att_Hour");

                    // The label goes through editSameWorkName together with the labels already
                    // taken in this call before it is recorded and used as the new column name.
                    colValue = DisplayDtCreatorBL_SutudentDetail.editSameWorkName(colValue, colValue, subjectColumnList, 2);
                    subjectColumnList.Add(colValue);

                    displayNameTable.Columns[colName].ColumnName = colValue;

                    //%計算のためのカラムを修正
                    dc = displayNameTable.Columns[colName + colName_Per];
                        // Each renamed subject needs a companion "<id>Per" column; without it dc
                        // is null and this line throws NullReferenceException. The new
                        // DefaultValue applies to rows added later, not to rows already present.
                        dc.DefaultValue = 0;
                        dc.ExtendedProperties.Add("Visible", false.ToString());
                        dc.ColumnName = colValue + colName_Per;
                    

                }
            }
        }


        /// <summary>
        /// Same renaming as setSubjectColumnName, but the IDs and label parts come from the
        /// DATAUNITID, 科目名, 曜日 and 時限 fields of AttendanceRateTableColumnName rows, with no call to
        /// dataunitEntity.
        /// </summary>
        public static void setSubjectColumnName2(ref DataTable displayNameTable, DataTable AttendanceRateTableColumnName, out List<string> subjectColumnList)
        {
            subjectColumnList = new List<string>();
            DataColumn dc = null;
            foreach (DataRow dr in AttendanceRateTableColumnName.Rows)
            {
                //列名はDataUnitIDとしてきた。
                string colName = dr["DATAUNITID"].ToString();
                //列が存在するとき命名する
                if (displayNameTable.Columns.Contains(colName))
                {
                    // Example: 科目名 "Math", 曜日 "Mon" and 時限 "2" give the label "Math\nMon_2".
                    string colValue = dr["科目名"].ToString()   + "\n"   + dr["曜日"].ToString() + "_" + dr["時限"].ToString();

                    colValue = DisplayDtCreatorBL_SutudentDetail.editSameWorkName(colValue, colValue, subjectColumnList, 2);
                    subjectColumnList.Add(colValue);

                    displayNameTable.Columns[colName].ColumnName = colValue;

                    //%計算のためのカラムを修正
                    dc = displayNameTable.Columns[colName + colName_Per];
                    dc.DefaultValue = 0;
                    dc.ExtendedProperties.Add("Visible", false.ToString());
                    dc.ColumnName = colValue + colName_Per;
                }
            }
        }

        /// <summary>
        /// Each table in subjectDs must be named by its subject's dataunit ID, or long.Parse throws
        /// FormatException. That ID must also be a key of ChildrenWorkIdList, or the lookup throws
        /// KeyNotFoundException. The total written per person is the subject's work count, not a
        /// count taken from its rows.
        /// </summary>
        public static DataTable getAttendanceDetailDisplayDt_View(DataSet subjectDs, DataTable displayNameTable, List<long> ChildrenSubjectIdList, Dictionary<long, List<long>> ChildrenWorkIdList, string[] keyColumnArray, DataunitEntity dataunitEntity, out List<string> subjectColumnList)
        {
            subjectColumnList = new List<string>();
            DataColumn dc = null;

            foreach (System.Data.DataTable subjectDt in subjectDs.Tables)
            {
                //列名はDataUnitIDとしてきた。
                long dataunitID = long.Parse(subjectDt.TableName);
                //作業数取得
                long workCout = ChildrenWorkIdList[dataunitID].Count();

                long childDataunitID = long.Parse(subjectDt.TableName);
                DataSet unitDs = dataunitEntity.GetDataunitDs(childDataunitID);
                string colValue =   (string)unitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()]
                                    + "\n" + dataunitEntity.GetOptionValue(childDataunitID, "att_Days") + "_" + dataunitEntity.GetOptionValue(childDataunitID, "att_Hour");

                //列の存在チェック
                if (!displayNameTable.Columns.Contains(colValue))
                {
                    //列作成
                    subjectColumnList.Add(colValue);




                    // A subject whose label is already a column is skipped whole, so of two
                    // subjects sharing a label only the first appears; the label column itself
                    // gets no values here, only the hidden counts do.
                    displayNameTable.Columns.Add(colValue, typeof(string));

                    dc = new DataColumn(colValue + colName_Attend, typeof(Int32));
                    dc.ExtendedProperties.Add("Visible", false.ToString());
                    displayNameTable.Columns.Add(dc);

                    dc = new DataColumn(colValue + colName_Total, typeof(Int32));
                    dc.ExtendedProperties.Add("Visible", false.ToString());
                    displayNameTable.Columns.Add(dc);

                    //値を書き込む
                    foreach (DataRow dr in displayNameTable.Rows)
                    {
                        // Rows are matched on the key columns returned by getAllDisplayNameDt.
                        DataRow targetDr = getTargetSubjectDr(subjectDt, dr, keyColumnArray);

                        string name = "";
                        long attendCount = 0;
                        long total = 0;

                        if (targetDr != null)
                        {
                            name = targetDr.Field<string>("氏名");

                            // Example: a subject with 15 works and a matched row with ATTENDCOUNT
                            // 12 gives _Attend 12 and _Total 15; an unmatched person gets 0 and 0,
                            // so a zero total marks someone with no row for that subject.
                            attendCount = targetDr.Field<long>("ATTENDCOUNT");
                            total = workCout;

                        }

                        dr[colValue + colName_Attend] = attendCount;
                        dr[colValue + colName_Total] = total;

                        // 氏名 is overwritten by each later subject whose matched row carries a
                        // non-empty name.
                        if (name.Length > 0)
                        {
                            dr["氏名"] = name;
                        }
                    }
                }
            }

            return displayNameTable;
        }

        /// <summary>
        /// Same layout as the _View method, but the subject table's own name is the column label,
        /// and the counts come from that table's 出席 and 欠席 int columns.
        /// </summary>
        public static DataTable getAttendanceDetailDisplayDt(DataSet subjectDs, DataTable displayNameTable, List<long> ChildrenSubjectIdList, string[] keyColumnArray)
        {


            DataColumn dc = null;

            foreach (System.Data.DataTable subjectDt in subjectDs.Tables)
            {
                //列の存在チェック
                if (!displayNameTable.Columns.Contains(subjectDt.TableName))
                {

                    //列作成
                    displayNameTable.Columns.Add(subjectDt.TableName, typeof(string));
                    dc = new DataColumn(subjectDt.TableName + colName_Attend, typeof(Int32));
                    dc.ExtendedProperties.Add("Visible", false.ToString());
                    displayNameTable.Columns.Add(dc);
                    dc = new DataColumn(subjectDt.TableName + colName_Total, typeof(Int32));
                    dc.ExtendedProperties.Add("Visible", false.ToString());
                    displayNameTable.Columns.Add(dc);

                    //値を書き込む
                    foreach (DataRow dr in displayNameTable.Rows)
                    {
                        DataRow targetDr = getTargetSubjectDr(subjectDt, dr, keyColumnArray);

                        string name = "";
                        int attendCount = 0;
                        int total  =0;
                        
                        if (targetDr != null)
                        {
                            name = targetDr.Field<string>("氏名");

                            attendCount = targetDr.Field<int>("出席");
                            // Only 出席 and 欠席 make up the total: 出席 10 and 欠席 2 give _Attend 10 and
                            // _Total 12, whatever other state columns hold.
                            total = targetDr.Field<int>("出席") + targetDr.Field<int>("欠席");
                        }

                        dr[subjectDt.TableName + colName_Attend] = attendCount;
                        dr[subjectDt.TableName + colName_Total] = total;

                        if (name.Length > 0)
                        {
                            dr["氏名"] = name;
                        }
                    }
                }
            }

            return displayNameTable;
        }

        /// <summary>
        /// Counts one person's rows, matched on every key column, in one subject whose
        /// ATTENDANCEVALUE is 出席. Example: keys CLASS and NO with values 1A and O'B give CLASS =
        /// '1A' AND NO = 'O''B' AND [ID_SUBJECT] = 7 AND  [ATTENDANCEVALUE] = '出席'. Key names are
        /// inserted unbracketed, and an empty keyColumnArray leaves a filter starting with AND,
        /// which makes Select throw.
        /// </summary>
        public static int getTargetSubject_AttendCount(DataTable subjectDt, DataRow dispDr, string[] keyColumnArray, long subjectId)
        {

            string targetRule = "";
            foreach (string colName in keyColumnArray)
            {
                if (targetRule.Length > 0)
                {
                    targetRule += " AND ";
                }
                // Values are quoted with single quotes doubled, and a null key becomes ''.
                targetRule += colName + " = '" + (dispDr.Field<string>(colName) ?? "").Replace("'", "''") + "'";
            }
            targetRule += " AND [ID_SUBJECT] = " + subjectId.ToString() + " AND  [ATTENDANCEVALUE] = '出席'";
            DataRow[] drList = subjectDt.Select(targetRule);


            return drList.Length;
        }


        /// <summary>
        /// Same filter without the attendance condition, so it counts all of that person's rows in
        /// the subject; together with the previous method it gives attended over total.
        /// </summary>
        public static int getTargetSubject_AttendTotalCount(DataTable subjectDt, DataRow dispDr, string[] keyColumnArray, long subjectId)
        {

            string targetRule = "";
            foreach (string colName in keyColumnArray)
            {
                if (targetRule.Length > 0)
                {
                    targetRule += " AND ";
                }
                targetRule += colName + " = '" + (dispDr.Field<string>(colName) ?? "").Replace("'", "''") + "'";
            }
            targetRule += " AND [ID_SUBJECT] = " + subjectId.ToString();
            DataRow[] drList = subjectDt.Select(targetRule);


            return drList.Length;
        }



        /// <summary>
        /// Returns the first row matching every key column, or null. With an empty keyColumnArray
        /// the filter is empty and Select returns every row, so the table's first row would come
        /// back for anyone.
        /// </summary>
        public static DataRow getTargetSubjectDr(DataTable subjectDt, DataRow dispDr, string[] keyColumnArray)
        {
            string targetRule = "";
            foreach (string colName in keyColumnArray)
            {
                if (targetRule.Length > 0)
                {
                    targetRule += " AND ";
                }
                targetRule += colName + " = '" + (dispDr.Field<string>(colName) ?? "").Replace("'", "''") + "'";
            }
            DataRow[] drList = subjectDt.Select(targetRule);

            if (drList.Length > 0)
            {
                return drList.First();
            }
            else
            {
                return null;
            }
        }



        #endregion

        #region 出席簿用の表示Dt



        /// <summary>
        /// Uses the same columns and work tables as
        /// DisplayDtCreatorBL.getAttendanceDetailDisplayDt, but adds no per-work columns and
        /// changes only the 出席 and 欠席 counts, leaving 出席点 and other states at 0. The symbol
        /// settings must therefore define states named 出席 and 欠席.
        /// </summary>
        public static DataTable getAttendanceRateDt(long parentID, List<long> childrenTestIDList, DataunitEntity dataunitEntity, Namelist namelist, string connectionString_scannedData, BaseDAO.DBType dbType_scannedData, out List<string> workColumnNameList)
        {
            //1:出席表示の設定テーブルからローカルDTを取得する
            DataTable attendanceSymbolDt = attendanceSymbolControler.getAttendanceSettingFromLocal(parentID);
            //2:表示用の氏名リストDTを作成する
            DataTable displayDt = DisplayDtCreatorBL.setColumnsDisplayAttendanceDt(attendanceSymbolDt, namelist.ConfirmingNamelistDt);
            //3:作業の出席用のデータセットを作成する
            DataSet displayWorkDs = DisplayDtCreatorBL.getWorkAttedanceDataSet(childrenTestIDList, dataunitEntity, namelist, connectionString_scannedData, dbType_scannedData, out workColumnNameList);
            //4:作業出席表示DTの作成
            createAttendanceRateDt(ref displayDt, displayWorkDs, attendanceSymbolDt);

            return displayDt;
        }

        /// <summary>
        /// Any value other than 出席 counts as 欠席, as does a person with no row in the work, so each
        /// work adds exactly 1 to one of the two. Example: three works reading 出席, 遅刻 and nothing
        /// give 出席 = 1 and 欠席 = 2.
        /// </summary>
        public static void createAttendanceRateDt(ref DataTable displayDt, DataSet displayWorkDs, DataTable attendanceSymbolDt)
        {



            foreach (DataTable displayWorkDt in displayWorkDs.Tables)
            {
                string attStateName = "";//出席　欠席　遅刻 etc

                foreach (System.Data.DataRow dr in displayDt.Rows)
                {
                    var enumerable = displayWorkDt.AsEnumerable().
                       Where(w => w.Field<long>(NamelistEntity.GetColumnName_attribute_NAMELISTID()).ToString() == dr.Field<long>(NamelistEntity.GetColumnName_attribute_NAMELISTID()).ToString())
                       .Select(w => w.Field<string>(DisplayScannedDataTableCreator.GetColumnName_col_Attendance()));

                    //1人のデータに作業がInputされたのが、複数である可能性がある
                    if (enumerable.Count() > 0)
                    {
                        attStateName = enumerable.First().ToString();
                        if (attStateName != "出席")
                        {
                            attStateName = "欠席";
                        }
                    }
                    else
                    {
                        attStateName = "欠席";
                    }

                    // Throws ArgumentException if the settings created no column with this name.
                    dr[attStateName] = dr.Field<int>(attStateName) + 1;

                }
            }
        }








        #endregion




        /// <summary>
        /// Loads a Namelist for the parent and subject IDs and copies its confirming table.
        /// DataView.ToTable(true, keys) then keeps only the key columns and drops repeated
        /// combinations. keyColumnArray is the key list the Select-based lookups use, and 氏名 stays
        /// empty until a subject row supplies it.
        /// </summary>
        public static DataTable getAllDisplayNameDt(long namelistParentID, string connectionString_namelist,
                                            Core.BaseDAO.DBType dbType_namelist, List<long> ChildrenSubjectIdList, out string[] keyColumnArray)
        {
            CommonConfirmerBL.Namelist namelist = new CommonConfirmerBL.Namelist(connectionString_namelist, namelistParentID, ChildrenSubjectIdList, dbType_namelist);

            DataTable dt = namelist.ConfirmingNamelistDt.Copy();
            DataView dataView = new DataView(dt);
            keyColumnArray = namelist.keyColumnNameList.ToArray();
            DataTable displayNamelistDt = dataView.ToTable(true, keyColumnArray);

            displayNamelistDt.Columns.Add("氏名", typeof(string));



            return displayNamelistDt;

        }

    }

}
