/*
 * Builds DataTables that show each person's attendance across a set of work units, with a count
 * per attendance state and an attendance point total. There are two pipelines. The first copies
 * the confirming name list, loads one scanned-data table per work into a DataSet and merges those
 * tables by NAMELISTID. The _View pipeline takes a table that already holds per-work columns named
 * "work_<id>", inserts the tally columns, renames the work columns to date-and-name labels and
 * then tallies. In both, the tally columns are added with default 0 before tallying, which reads
 * them as int and adds to them, while points per state come from the local symbol settings for the
 * parent ID.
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
   public class DisplayDtCreatorBL
    {

        /// <summary>
        /// Returns the name-list copy with one added string column per work, named by that work's
        /// date-and-name label, plus filled counts and points; workColumnNameList receives those
        /// labels in the order of childrenTestIDList.
        /// </summary>
        public static DataTable getAttendanceDetailDisplayDt(long parentID, List<long> childrenTestIDList, DataunitEntity dataunitEntity, Namelist namelist, string connectionString_scannedData, BaseDAO.DBType dbType_scannedData, out List<string> workColumnNameList)
        {
            //1:出席表示の設定テーブルからローカルDTを取得する
            DataTable attendanceSymbolDt = attendanceSymbolControler.getAttendanceSettingFromLocal(parentID);
            //2:表示用の氏名リストDTを作成する
            DataTable displayDt = setColumnsDisplayAttendanceDt(attendanceSymbolDt, namelist.ConfirmingNamelistDt);
            //3:作業の出席用のデータセットを作成する
            DataSet displayWorkDs = getWorkAttedanceDataSet(childrenTestIDList, dataunitEntity, namelist, connectionString_scannedData, dbType_scannedData, out workColumnNameList);
            //4:作業出席表示DTの作成
            createAttendanceSettingDisplayDt(ref displayDt, displayWorkDs, attendanceSymbolDt);

            return displayDt;
        }
        /// <summary>
        /// SubjectMaitaiten用の新関数　旧関数は崩したくないので複製
        /// </summary>
        /// <param name="parentID"></param>
        /// <param name="childrenTestIDList"></param>
        /// <param name="dataunitEntity"></param>
        /// <param name="namelist"></param>
        /// <param name="connectionString_scannedData"></param>
        /// <param name="dbType_scannedData"></param>
        /// <param name="workColumnNameList"></param>
        /// <returns></returns>
        public static DataTable getAttendanceDetailDisplayDt_View(long parentID, List<long> childrenTestIDList, DataunitEntity dataunitEntity, Namelist namelist, string connectionString_scannedData, BaseDAO.DBType dbType_scannedData,DataTable NamelistbasePropertiesDt, out List<string> workColumnNameList)
        {
            //1:出席表示の設定テーブルからローカルDTを取得する
            DataTable attendanceSymbolDt = attendanceSymbolControler.getAttendanceSettingFromLocal(parentID);

            //2:各作業ごとの出席情報用のデータセットを作成する
            AttendanceEntity attendanceEntity = AttendanceEntity.CreateAttendanceEntity(connectionString_scannedData, dbType_scannedData);
            // The returned table must contain the NAMELISTID column, which the next step hides;
            // work columns it lacks are added empty by changeColumnName_Work.
            DataTable displayDt = attendanceEntity.getSubjectDetailDt(
                                                                            namelist.namelistEntity.PropertyDt,
                                                                            NamelistbasePropertiesDt,
                                                                            parentID , 
                                                                            childrenTestIDList
                                                                      );

            //3：用の氏名リストDTを作成する
            setColumnsDisplayAttendanceDt_View(attendanceSymbolDt, namelist.namelistEntity.PropertyDt,ref displayDt);
            //4：作業のデータテーブルの名称変更
            changeColumnName_Work(childrenTestIDList, dataunitEntity, connectionString_scannedData, dbType_scannedData, ref displayDt, out workColumnNameList);
            //5：作業出席表示DTの作成
            createAttendanceSettingDisplayDt_View(ref displayDt,  attendanceSymbolDt, workColumnNameList);

            return displayDt;
        }



        /// <summary>
        /// Tallies every column listed in workColumnNameList into each row's count columns, so
        /// counts and 出席点 accumulate over all works. Example: a row with 出席 in one work and 遅刻 in
        /// another ends with 出席 = 1, 遅刻 = 1 and 出席点 = points of 出席 + points of 遅刻. Values that do
        /// not name a column go to その他, so the columns from setColumnsDisplayAttendanceDt_View must
        /// already exist.
        /// </summary>
        public static void createAttendanceSettingDisplayDt_View(ref DataTable displayDt, DataTable attendanceSymbolDt, List<string> workColumnNameList)
        {
            // In the first query the assignment sits inside the Select lambda, so the trailing
            // ToList is what makes it run; only the literal text "null" is replaced, not DBNull,
            // which Field<string> reads as null.
            foreach (string colName in workColumnNameList)
            {
                //nullだったら欠席に変更
                displayDt.AsEnumerable().
                   Where(r => r.Field<string>(colName) == "null").
                   Select(r => r[colName] = "欠席").ToList();

                //日付順になるように，出席値ごとに集計
                foreach (System.Data.DataRow dr in displayDt.Rows)
                {
                    string attValue = dr.Field<string>(colName);

                    if (displayDt.Columns.Contains(attValue))
                    {
                        // State columns are int with DefaultValue 0, so the first read gives 0
                        // rather than DBNull.
                        dr[attValue] = dr.Field<int>(attValue) + 1;

                        // Points are looked up in the symbol settings again for every row and
                        // every work.
                        int addPoint = attendanceSymbolControler.getPointNum_FromAttendanceState(attendanceSymbolDt, attValue);
                        dr["出席点"] = (dr.Field<int>("出席点") + addPoint);
                    }
                    else
                    {
                        // Any value without a count column of its own, including unrecognised
                        // text, counts once in その他.
                        dr["その他"] = (dr.Field<int>("その他") + 1);
                    }
                }
            }


        }


        /// <summary>
        /// 作業ごとに出席用のデータセットを作る
        /// </summary>
        /// <param name="childrenTestIDList"></param>
        /// <param name="dataunitEntity"></param>
        /// <param name="namelist"></param>
        /// <param name="connectionString_scannedData"></param>
        /// <param name="dbType_scannedData"></param>
        /// <returns></returns>
        public static DataSet getWorkAttedanceDataSet(List<long> childrenTestIDList, DataunitEntity dataunitEntity, Namelist namelist, string connectionString_scannedData, BaseDAO.DBType dbType_scannedData, out List<string> workColumnNameList)
        {
            DataSet displayWorkDs = new DataSet();
            // Filled in step with the DataSet, so entry n is the name of the nth table and of the
            // display column later made from it.
            workColumnNameList = new List<string>();
            foreach (long childDataunitID in childrenTestIDList)
            {
                ScannedDataEntity scannedDataEntity = new ScannedDataEntityUseDataUnit(connectionString_scannedData, childDataunitID, dbType_scannedData, true, false, false);
                DataSet unitDs = dataunitEntity.GetDataunitDs(childDataunitID);

                // Rows of this table are later matched to display rows by NAMELISTID and read
                // through the attendance column name.
                DataTable workScannedDt = CommonConfirmerBL.DisplayScannedDataTableCreator.CreateDisplayAttendanceValue(scannedDataEntity,namelist);
                // Table name is the work's startDate formatted yyyy/MM/dd with the slashes swapped
                // for full-width ／, then "_", a newline and the dataunit name from the first
                // key-table row, so the key table needs at least one row.
                workScannedDt.TableName = DateTime.Parse(dataunitEntity.GetOptionValue(childDataunitID, "startDate").ToString()).ToString("yyyy/MM/dd").Replace("/","／") 
                                                        + "_\n" + (string)unitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];
                workColumnNameList.Add(workScannedDt.TableName.ToString());
                // DataSet table names must be unique, so two works with the same date and name
                // make this Add throw DuplicateNameException.
                displayWorkDs.Tables.Add(workScannedDt);
            }

            return displayWorkDs;
        }

        /// <summary>
        /// For each work table, adds a string column named after the table to displayDt and fills
        /// it per row, so no display column of that name may exist yet. NAMELISTID values are read
        /// as long on both sides and compared as strings. When several work rows match a person,
        /// only the first value is used; a person with no row is recorded as 欠席. There is no その他
        /// bucket here: a state without its own column is shown but not counted.
        /// </summary>
        public static void createAttendanceSettingDisplayDt(ref DataTable displayDt, DataSet displayWorkDs, DataTable attendanceSymbolDt)
        {
            foreach (DataTable displayWorkDt in displayWorkDs.Tables)
            {
                displayDt.Columns.Add(displayWorkDt.TableName, typeof(string));
                string attStateName = "";//出席　欠席　遅刻 etc

                foreach (System.Data.DataRow dr in displayDt.Rows)
                {
                    var enumerable = displayWorkDt.AsEnumerable().
                       Where(w => w.Field<long>(NamelistEntity.GetColumnName_attribute_NAMELISTID()).ToString() == dr.Field<long>(NamelistEntity.GetColumnName_attribute_NAMELISTID()).ToString())
                       .Select(w => w.Field<string>(DisplayScannedDataTableCreator.GetColumnName_col_Attendance()));

                    //1人のデータに作業がInputされたのが、複数である可能性がある
                    if(enumerable.Count() > 0)
                    {
                        attStateName = enumerable.First() ?? "";
                    }
                    else
                    {
                        attStateName = "欠席";
                    }
                    // An entry whose attendance value is null is stored as an empty string.
                    dr[displayWorkDt.TableName] = attStateName;

                    //出席 ⇒　出席の場合　
                    if (displayDt.Columns.Contains(attStateName))
                    {
                        // Example: if the settings give 遅刻 a column worth 1 point, a row reading
                        // 遅刻 in two works ends with 遅刻 = 2 and 出席点 raised by 2.
                        dr[attStateName] = dr.Field<int>(attStateName) + 1;

                        int addPoint = attendanceSymbolControler.getPointNum_FromAttendanceState(attendanceSymbolDt, attStateName);
                        dr["出席点"] = (dr.Field<int>("出席点") + addPoint);
                    }
                }
            }



        }

        //配布リストの色々一緒に
        public static System.Data.DataTable setColumnsDisplayAttendanceDt(System.Data.DataTable attendanceSymbolDt, System.Data.DataTable namelistDt)
        {
            // Works on a copy so the name list's own table is untouched; the PARENTID column must
            // exist in it, since Remove throws ArgumentException otherwise.
            System.Data.DataTable resultDt = namelistDt.Copy();
            //set visible
            resultDt.Columns.Remove(NamelistEntity.GetColumnName_property_PARENTID());
            // Visibility is stored as the string "False" under the key "Visible"; adding the key a
            // second time to the same column would throw.
            resultDt.Columns[NamelistEntity.GetColumnName_attribute_NAMELISTID()].
                    ExtendedProperties.Add("Visible", false.ToString());
            System.Data.DataColumn dc = new System.Data.DataColumn("出席点", typeof(Int32));
            // DefaultValue 0 also fills the rows already copied in, so later Field<int> reads
            // never meet DBNull.
            dc.DefaultValue = 0;
            resultDt.Columns.Add(dc);


            // One int column per state name, in settings order; a repeated state name, or one
            // equal to a name-list column, makes Columns.Add throw DuplicateNameException.
            foreach (System.Data.DataRow dr in attendanceSymbolDt.Rows)
            {
                dc = new System.Data.DataColumn(dr.Field<string>(Core.attendanceSymbolControler.col_AttendanceState), typeof(Int32));
                dc.DefaultValue = 0;
                resultDt.Columns.Add(dc);
            }

            return resultDt;
        }

        /// <summary>
        /// SubjectMaitaiten用の新関数　旧関数は崩したくないので複製
        /// </summary>
        /// <param name="attendanceSymbolDt"></param>
        /// <param name="namelistEntity_PropertyDt"></param>
        /// <param name="displayDt"></param>
        public static void setColumnsDisplayAttendanceDt_View(System.Data.DataTable attendanceSymbolDt, System.Data.DataTable namelistEntity_PropertyDt,ref System.Data.DataTable displayDt)
        {
            //set visible
            displayDt.Columns[NamelistEntity.GetColumnName_attribute_NAMELISTID()].
                    ExtendedProperties.Add("Visible", false.ToString());

            //日付　時限の後に出席点を入れる
            int ordinal = namelistEntity_PropertyDt.Rows.Count+1;

            // Example: with three property rows, 出席点 goes to index 4, the states to 5, 6 and on in
            // settings order, and その他 right after them; SetOrdinal throws if an index falls
            // outside the table's columns, so displayDt must already be wide enough.
            System.Data.DataColumn dc = new System.Data.DataColumn("出席点", typeof(Int32));
            dc.DefaultValue = 0;
            displayDt.Columns.Add(dc);
            dc.SetOrdinal(ordinal);
            ordinal++;


            foreach (System.Data.DataRow dr in attendanceSymbolDt.Rows)
            {
                dc = new System.Data.DataColumn(dr.Field<string>(Core.attendanceSymbolControler.col_AttendanceState), typeof(Int32));
                dc.DefaultValue = 0;
                displayDt.Columns.Add(dc);
                dc.SetOrdinal(ordinal);
                ordinal++;
            }

            // その他 receives values that have no column of their own in
            // createAttendanceSettingDisplayDt_View.
            dc = new System.Data.DataColumn("その他", typeof(Int32));
            dc.DefaultValue = 0;
            displayDt.Columns.Add(dc);
            dc.SetOrdinal(ordinal);
            ordinal++;
        }
        /// <summary>
        /// 作業のキーテーブル／作業テーブルの名前 とデータセットの名前 を変更
        /// </summary>
        /// <param name="childrenTestIDList"></param>
        /// <param name="dataunitEntity"></param>
        /// <param name="displayDt"></param>
        /// <param name="workColumnNameList"></param>
        public static void changeColumnName_Work(List<long> childrenTestIDList,DataunitEntity dataunitEntity, string connectionString_scannedData, BaseDAO.DBType dbType_scannedData, ref DataTable displayDt, out List<string> workColumnNameList)
        {
            workColumnNameList = new List<string>();
            foreach (long childDataunitID in childrenTestIDList)
            {
                DataSet unitDs = dataunitEntity.GetDataunitDs(childDataunitID);


                string columnName = "work_" + childDataunitID.ToString();
                string daisplayName = DateTime.Parse(dataunitEntity.GetOptionValue(childDataunitID, "startDate").ToString()).ToString("yyyy/MM/dd").Replace("/", "／") 
                                                      + "_\n" + (string)unitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];

                // Existing columns get the same date-and-name label that getWorkAttedanceDataSet
                // builds; a missing one is added empty under its raw name and the list records
                // that raw name, so every entry names a real column for the tally step.
                if (displayDt.Columns[columnName] != null)
                {
                    // Renaming to a label another column already has throws
                    // DuplicateNameException.
                    displayDt.Columns[columnName].ColumnName = daisplayName;
                }
                else
                {
                    //出席のない場合
                    daisplayName = columnName;
                    displayDt.Columns.Add(columnName, typeof(string));
                }
                workColumnNameList.Add(daisplayName);
            }

        }
    }

}
