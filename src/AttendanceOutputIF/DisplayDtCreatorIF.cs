/*
 * Builds the DataTables and DataSets shown on attendance output screens by opening an attendance
 * entity or namelist over the given connection, fetching raw tables, and handing them to the
 * matching business-layer formatter. Four views are produced: a per-parent attendance detail, a
 * subject attendance-rate table, a per-student summary, and a per-target-student detail, the last
 * either for one row or for every row of a member table. The column-name getters expose the
 * formatter classes' constant column names so callers can find columns in the returned tables. No
 * state is shared between calls; each method creates its own entity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Definition;
using CommonConfirmerBL;
using AttendanceOutputBL;

namespace AttendanceOutputIF
{
    public class DisplayDtCreatorIF
    {
        //IF層で書かれているのは、ちと気持ち悪い
        public static DataTable CreateDisplayAttendanceDetailDt(long parentID, long namelistParentID, string connectionString_scannedData, Core.BaseDAO.DBType dbType_scannedData,string connectionString_namelist, Core.BaseDAO.DBType dbType_namelist, List<long> childrenTestIDList, DataunitEntity dataunitEntity, DataTable NamelistbasePropertiesDt,out List<String> workColumnNameList, out List<string> propertyKeyNameList)
        {
            // The namelist is opened only for this call and disposed on leaving the block, so its
            // key column names are read inside the block before it closes.
            using (Namelist namelist = new Namelist(connectionString_namelist, namelistParentID,dbType_namelist))
            {
                // The business layer fills workColumnNameList; this method only passes it through
                // to the caller.
                DataTable dt = DisplayDtCreatorBL.getAttendanceDetailDisplayDt_View(parentID, childrenTestIDList, dataunitEntity, namelist, connectionString_scannedData, dbType_scannedData, NamelistbasePropertiesDt, out workColumnNameList);
                
                propertyKeyNameList = namelist.keyColumnNameList;
                return dt;
            }
        }

        /// <summary>
        /// These getters return the column names used by the attendance-rate formatter, so callers
        /// look up columns in the table from CreateDisplayAttendanceRateDt_View without hard-coding
        /// the strings.
        /// </summary>
        public static string get_colName_Attend()
        {
            return DisplayDtCreatorBL_AttendanceRate.colName_Attend;
        }
        public static string get_colName_Total()
        {
            return DisplayDtCreatorBL_AttendanceRate.colName_Total;
        }
        public static string get_colName_Per()
        {
            return DisplayDtCreatorBL_AttendanceRate.colName_Per;
        }
        public static string get_colName_Rate()
        {
            return DisplayDtCreatorBL_AttendanceRate.colName_Rate;
        }


        public static DataTable CreateDisplayAttendanceRateDt_View(long parentID, string connectionString_scannedData, Core.BaseDAO.DBType dbType_scannedData, string connectionString_namelist, Core.BaseDAO.DBType dbType_namelist, List<long> ChildrenSubjectIdList, DataunitEntity dataunitEntity, DataTable NamelistbasePropertiesDt, out List<string> subjectColumnList)
        {
            // A new entity is created for every call, so nothing is cached between screens.
            AttendanceEntity attendanceEntity = AttendanceEntity.CreateAttendanceEntity(connectionString_scannedData, dbType_scannedData);
            // Get DataTable
            DataTable AttendanceRateTable;
            // 年度に属する科目別出欠率表
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            // Each stage is timed and its elapsed milliseconds are written to the console, once
            // for the query and once for the renaming.
            sw.Start();
            AttendanceRateTable = attendanceEntity.getAttendanceRateTable_Year(NamelistbasePropertiesDt, ChildrenSubjectIdList, parentID.ToString(), dataunitEntity);

            sw.Stop();
            Console.WriteLine("getAttendanceRateTable_Year : " + sw.ElapsedMilliseconds.ToString());


            // Set display column name
            sw.Restart();
            // The formatter takes the table by ref and may replace it, so AttendanceRateTable is
            // returned only after this call; it also produces the subject column list handed back
            // to the caller.
            DisplayDtCreatorBL_AttendanceRate.setSubjectColumnName2(ref AttendanceRateTable, attendanceEntity.getAttendanceRateTableColumnName(parentID.ToString()), out subjectColumnList);
            sw.Stop();
            Console.WriteLine("setSubjectColumnName : " + sw.ElapsedMilliseconds.ToString());
            return AttendanceRateTable;
        }
        /// <summary>
        /// These getters return the column names of the per-student summary table built by
        /// CreateDisplayAttendanceSutudentDetailDt_View; get_colName_ID is also used below to name
        /// each per-student table.
        /// </summary>
        public static string get_colName_OutputFlag()
        {
            return DisplayDtCreatorBL_SutudentDetail.colName_OutputFlag;
        }
        public static string get_colName_AttendanceRate()
        {
            return DisplayDtCreatorBL_SutudentDetail.colName_AttendanceRate;
        }
        public static string get_colName_AttendanceRate_30Days()
        {
            return DisplayDtCreatorBL_SutudentDetail.colName_AttendanceRate_30Days;
        }

        public static string get_colName_AttendanceRate_60Days()
        {
            return DisplayDtCreatorBL_SutudentDetail.colName_AttendanceRate_60Days;
        }
        public static string get_colName_MaximumAbsenceCount()
        {
            return DisplayDtCreatorBL_SutudentDetail.colName_MaximumAbsenceCount;
        }
        public static string get_colName_Percent()
        {
            return DisplayDtCreatorBL_SutudentDetail.colName_Percent;
        }
        public static string get_colName_ID()
        {
            return DisplayDtCreatorBL_SutudentDetail.colName_ID;
        }

        public static DataTable CreateDisplayAttendanceSutudentDetailDt_View(long parentID, string connectionString_scannedData, Core.BaseDAO.DBType dbType_scannedData, string connectionString_namelist, Core.BaseDAO.DBType dbType_namelist, List<long> ChildrenYearIdList,DataTable NamelistbasePropertiesDt,out string[] nameColumnArray, out List<string> isKeyColumnArray)
        {
            AttendanceEntity attendanceEntity = AttendanceEntity.CreateAttendanceEntity(connectionString_scannedData, dbType_scannedData);
            // Get DataTable
            DataTable dt = null;
            //年度に属する者別出欠率表
            dt = attendanceEntity.getStudentDetailTable_Year(NamelistbasePropertiesDt, ChildrenYearIdList);

            // Each namelist property row adds its propertyName to the full column list, and also
            // to the key list when ISKEY is exactly the string "True"; any other value, "true"
            // included, counts as not a key.
            isKeyColumnArray = new List<string>();
            List<string> tmpColumnList = new List<string>();
            for (int i = 0; i < NamelistbasePropertiesDt.Rows.Count; i++)
            {
                DataRow nameListProperty = NamelistbasePropertiesDt.Rows[i];
                String nameList_propertyName = nameListProperty.Field<string>("propertyName");
                if (nameListProperty.Field<string>("ISKEY") == "True")
                {
                    isKeyColumnArray.Add(nameList_propertyName);
                }
                tmpColumnList.Add(nameList_propertyName);
            }
            // The order of nameColumnArray follows the row order of NamelistbasePropertiesDt, and
            // that array is what the formatter uses to set the display columns.
            nameColumnArray = tmpColumnList.ToArray();
            DisplayDtCreatorBL_SutudentDetail.setColumnStudentDetailDisplayDt(ref dt, nameColumnArray);
            return dt;
        }

        /// <summary>
        /// These getters return the column names used by the target-student detail formatter.
        /// </summary>
        public static string get_colName_Year()
        {
            return DisplayDtCreatorBL_TargetSutudentDetail.colName_Year;
        }
        public static string get_colName_SubjectName()
        {
            return DisplayDtCreatorBL_TargetSutudentDetail.colName_SubjectName;
        }
        public static string get_colName_Days()
        {
            return DisplayDtCreatorBL_TargetSutudentDetail.colName_Days;
        }
        public static string get_colName_Hour()
        {
            return DisplayDtCreatorBL_TargetSutudentDetail.colName_Hour;
        }
        public static string colName_AttendanceScore()
        {
            return DisplayDtCreatorBL_TargetSutudentDetail.colName_AttendanceScore;
        }
        public static string get_colName_subjectID()
        {
            return DisplayDtCreatorBL_TargetSutudentDetail.colName_subjectID;
        }

        public static DataTable CreateDisplayTargetSutudentDetailDt_View(List<long> ChildrenYearIdList, string connectionString_scannedData, Core.BaseDAO.DBType dbType_scannedData, DataRow targetMemberDataRow, string[] TargetStudentKeyValueArray,List<string> isKeyList, out List<string> subjectColumnList, int date =0)
        {
            AttendanceEntity attendanceEntity = AttendanceEntity.CreateAttendanceEntity(connectionString_scannedData, dbType_scannedData);
            // Get DataTable
            // 個人別出欠詳細表
            List<KeyValuePair<string, string>> TargetStudentDic = new List<KeyValuePair<string, string>>();
            // Each key name is paired with that column's value in targetMemberDataRow, in array
            // order; a name missing from the row's table makes Field throw.
            foreach (var propertyKeyName in TargetStudentKeyValueArray)
            {
                KeyValuePair<string, string> pair = new KeyValuePair<string, string>(propertyKeyName, targetMemberDataRow.Field<string>(propertyKeyName));
                TargetStudentDic.Add(pair);
            }
            // The same key pairs, year list and date filter drive all three queries, so the
            // attendance rows, subject list and work-date list describe the same student.
            DataTable dtSource = attendanceEntity.getTargetStudentAttendTable_Number(TargetStudentDic, isKeyList, ChildrenYearIdList, date);
            DataTable subjectListDt = attendanceEntity.getSubjectDt_ToTargetMember(ChildrenYearIdList, TargetStudentDic);
            DataTable workDateListDt = attendanceEntity.getWorkDateDt_ToTargetMember(ChildrenYearIdList, date, TargetStudentDic);

            DataTable dt = DisplayDtCreatorBL_TargetSutudentDetail.getTargetStudentDetailDisplayDt(dtSource, subjectListDt, workDateListDt, out subjectColumnList);

            return dt;
        }


        public static DataSet CreateDisplayTargetSutudentDetailDs_ToAll(List<long> ChildrenYearIdList, string connectionString_scannedData, Core.BaseDAO.DBType dbType_scannedData, DataTable targetMemberDataTable, string[] TargetStudentKeyValueArray, List<string> isKeyList, int date = 0)
        {
            AttendanceEntity attendanceEntity = AttendanceEntity.CreateAttendanceEntity(connectionString_scannedData, dbType_scannedData);

            // The attendance source for all students is fetched in one query; each student's rows
            // are then cut from it in memory, while the subject and work-date lists are still
            // queried once per student.
            DataTable dtSource = attendanceEntity.getTargetStudentAttendTable2_ToAll(TargetStudentKeyValueArray, isKeyList, ChildrenYearIdList);
            DataSet targetStudentDataset = new DataSet();
            List<string> subjectColumnList = null;
            //すべての対象生徒のデータを作る
            foreach (System.Data.DataRow studentData in targetMemberDataTable.Rows)
            {
                string rowFilter = "";
                List<KeyValuePair<string, string>> TargetStudentDic = new List<KeyValuePair<string, string>>();

                //生徒を特定するためのフィルタ文を作る
                foreach (var propertyKeyName in TargetStudentKeyValueArray)
                {
                    if (rowFilter.Length > 0)
                    {
                        rowFilter = rowFilter + " AND ";
                    }
                    // Values are quoted with single quotes doubled and null taken as empty, so
                    // keys Grade=1 and Name=O'Neil give the filter "[Grade] = '1' AND [Name] =
                    // 'O''Neil'".
                    rowFilter = rowFilter + "[" + propertyKeyName + "] = '" + (studentData.Field<string>(propertyKeyName) ?? "").Replace("'", "''") + "'";
                    
                    KeyValuePair<string, string> pair = new KeyValuePair<string, string>(propertyKeyName, studentData.Field<string>(propertyKeyName));
                    TargetStudentDic.Add(pair);
                }

                // The view keeps only current rows matching the filter, and ToTable copies them
                // into a separate table for this student.
                DataView dv = new DataView(dtSource, rowFilter, "", DataViewRowState.CurrentRows);
                DataTable studentDetailEachTable = dv.ToTable();

                DataTable subjectListDt = attendanceEntity.getSubjectDt_ToTargetMember(ChildrenYearIdList, TargetStudentDic);
                DataTable workDateListDt = attendanceEntity.getWorkDateDt_ToTargetMember(ChildrenYearIdList, date, TargetStudentDic);
                DataTable DisplayTargetSutudentDetailDt = DisplayDtCreatorBL_TargetSutudentDetail.getTargetStudentDetailDisplayDt(studentDetailEachTable, subjectListDt, workDateListDt, out subjectColumnList);

                // Square brackets in column names are replaced with the full-width corner brackets
                // 「」 before the table is added to the set.
                foreach (DataColumn dc in DisplayTargetSutudentDetailDt.Columns)
                {
                    dc.ColumnName = dc.ColumnName.Replace("[", "「").Replace("]", "」");
                }
                // Tables are named by the student's integer ID, so the ID column must hold a
                // non-null int; two students with the same ID would give the DataSet a duplicate
                // table name, which it rejects.
                DisplayTargetSutudentDetailDt.TableName = studentData.Field<int>(get_colName_ID()).ToString();
                // Hidden columns are dropped only after renaming, so the output table holds only
                // what is to be written.
                removeColumnOutputDt(ref DisplayTargetSutudentDetailDt);
                targetStudentDataset.Tables.Add(DisplayTargetSutudentDetailDt);
            }

            return targetStudentDataset;
        }

        public static void removeColumnOutputDt(ref DataTable scoringResultDt)
        {
            // The loop runs from the last column down so removing one does not shift the indexes
            // still to be visited; it stops before index 0, so the first column is always kept.
            for (int index = (scoringResultDt.Columns.Count - 1); index > 0; index--)
            {
                DataColumn column = scoringResultDt.Columns[index];
                if (column.ExtendedProperties.ContainsKey("Visible"))
                {
                    // A column is removed only when its "Visible" extended property's text equals
                    // "False"; columns without the property stay.
                    if (column.ExtendedProperties["Visible"].ToString() == false.ToString())
                    {
                        scoringResultDt.Columns.Remove(column.ColumnName);
                    }
                }
            }
        }
    }
}
