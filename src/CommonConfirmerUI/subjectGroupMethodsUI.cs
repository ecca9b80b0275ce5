/*
 * Keeps one DataSet of subjects, subject groups, exam types, output-pattern rows and past-exam
 * rows for data units, and recomputes the points and names derived between them. The constructor
 * loads the schema and data files, or creates both when either is missing; every method then reads
 * and edits the shared dataSet, and only saveXml writes it back, which some methods call and
 * others leave to the caller. Groups refer to subjects by comma-joined IDs and names, exam types
 * refer to one subject or one group, and output rows summarise subjects and exam types, so the
 * reset methods each read the table the previous one rebuilt.
 */
using Core;
using Definition;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;

using Definition.QuestionSetting;

namespace CommonConfirmerUI
{
    /// <summary>
    /// Instance state is the two file paths, the loaded dataSet and the context of the current
    /// parent unit (testId, pre, isSelfCheck). Methods that take a unit ID work on that argument,
    /// while openDataset and the reset methods always use the testId field.
    /// </summary>
    public class subjectGroupMethodsUI
    {
        /// <summary>
        /// Path of the XML data file; saveXml overwrites it with every table of dataSet.
        /// </summary>
        public String xmlPass;
        /// <summary>
        /// Path of the XML schema file, read before the data so typed columns such as Boolean and
        /// Double come back with their types.
        /// </summary>
        public String xmlSchPass;
        /// <summary>
        /// All tables live here in memory; every method reads and changes this one instance, and
        /// only saveXml puts it back on disk.
        /// </summary>
        public DataSet dataSet;

        /// <summary>
        /// Source of child unit lists, unit names, sheet numbers and the OptionDt and KeyDt tables;
        /// the three-argument constructor leaves it null, so methods that read it need the full
        /// constructor.
        /// </summary>
        public DataunitEntity dataUnitEntity;
        /// <summary>
        /// 接続文字列
        /// </summary>
        public String connectionString;
        /// <summary>
        /// Passed with connectionString into QuestionSettingEntity by gettestPoint and read nowhere
        /// else here.
        /// </summary>
        public SheetInfoEntity sheetInfoEntity;
        /// <summary>
        /// When true, getKamokudt writes 0 as every subject's point instead of calling
        /// gettestPoint.
        /// </summary>
        private Boolean pre;

        /// <summary>
        /// Parent unit whose rows openDataset and the reset methods rebuild; other methods take the
        /// unit ID as an argument instead.
        /// </summary>
        public long testId;
        /// <summary>
        /// Makes openDataset and resetOutPutDt use the fixed 28-subject list of
        /// getSelfCheckKamokuDt instead of the child units read by getKamokudt.
        /// </summary>
        private Boolean isSelfCheck;



        /// <summary>
        /// The tables are created and looked up under literal names such as "tableName_exam"; the
        /// values of these constants reach the code only through the Str accessors and the exam
        /// type label built in resetOutPutDt.
        /// </summary>
        public const string tableName_exam = "試験";
        public const string tableName_subjectGroup = "教科グループ";
        public const string tableName_examType = "受験型";
        public const string tableName_outPutPattern = "出力パターン表示用";
        /// <summary>
        /// Column names shared by createXML and the lookups; a file written earlier keeps the names
        /// stored in its schema, so renaming a constant leaves existing files with the old column
        /// name.
        /// </summary>
        public const string ColumnName_unitId = "unitID";
        public const string ColumnName_id = "ID";
        public const string ColumnName_point = "点数";
        public const string ColumnName_IsSelect = "IsSelect";
        public const string ColumnName_examName = "試験名";
        public const string ColumnName_sheetNum = "シート型番";
        public const string ColumnName_subjectGroupID = "教科グループID";
        public const string ColumnName_subjectGroupName = "教科グループ名";
        public const string ColumnName_textNames = "テスト名一覧";
        public const string ColumnName_scoreChangeType = "満点の処理の方法";
        public const string ColumnName_examTypeId = "受験型ID";
        public const string ColumnName_examTypeName = "受験型名";
        public const string ColumnName_testID = "テストID";
        public const string ColumnName_testName = "テスト名";
        public const string ColumnName_dispName = "科目・教科";
        public const string ColumnName_checkNum = "選択数";
        public const string ColumnName_kajyu = "加重";
        public const string ColumnName_group = "グループ";
        public const string ColumnName_subjectExam = "科目、受験型";
        public const string ColumnName_score = "満点";

        /// <summary>
        /// Loads both files when both exist; otherwise createXML rebuilds both, overwriting
        /// whichever one did exist. Only the openDataset path seeds output rows for testId, and it
        /// reads dataUnitEntity and isSelfCheck, so every field is assigned before the branch.
        /// </summary>
        public subjectGroupMethodsUI(String xmlpass, String xmlSchPass, DataunitEntity dataUnitEntity, string connectionString, SheetInfoEntity sheetInfoEntity, long testId, bool isSelfCheck, bool pre)
        {

            this.xmlPass = xmlpass;
            this.xmlSchPass = xmlSchPass;
            this.dataUnitEntity = dataUnitEntity;
            this.connectionString = connectionString;
            this.sheetInfoEntity = sheetInfoEntity;
            this.testId = testId;
            this.isSelfCheck = isSelfCheck;
            this.pre = pre;

            if (!File.Exists(xmlpass) || !File.Exists(xmlSchPass))
            {
                createXML(xmlpass, xmlSchPass);
            }
            else
            {
                openDataset();
            }
        }
        /// <summary>
        /// Variant that sets only the paths and testId: dataUnitEntity, connectionString and
        /// sheetInfoEntity stay null and no output rows are seeded, so only methods that work on
        /// the stored tables alone can be used on this instance.
        /// </summary>
        public subjectGroupMethodsUI(String xmlpass, String xmlSchPass, long testId)
        {

            this.xmlPass = xmlpass;
            this.xmlSchPass = xmlSchPass;
            this.testId = testId;

            if (!File.Exists(xmlpass) || !File.Exists(xmlSchPass))
            {
                createXML(xmlpass, xmlSchPass);
            }
            else
            {
                dataSet = new DataSet();
                // Schema first, so ReadXml fills the declared column types rather than inferring
                // them from the data.
                dataSet.ReadXmlSchema(this.xmlSchPass);
                dataSet.ReadXml(xmlPass);
            }
        }
        /// <summary>
        /// Reloads dataSet from disk, then seeds output rows the first time testId is seen: when no
        /// output row has unitID equal to testId, it refreshes the subject rows for testId, adds
        /// one output row per subject and saves. A later call finds those rows and only reloads.
        /// </summary>
        public void openDataset()
        {
                dataSet = new DataSet();
                dataSet.ReadXmlSchema(xmlSchPass);
                dataSet.ReadXml(xmlPass);

            // A row whose unitID is null never equals the text of testId, so such rows are skipped
            // rather than failing.
            DataRow[] existRows = dataSet.Tables["tableName_outPutPattern"].AsEnumerable()
                    .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                    .Where(e => e.unitIDstr == testId.ToString())
                    .Select(e => e.row).ToArray();
            if (existRows.Length == 0)
            {
                // Clone copies only the columns, so new rows are built here and added to the
                // stored table by a single Merge.
                DataTable outputPatternDt = dataSet.Tables["tableName_outPutPattern"].Clone();


                int rowCount = 0;
                DataTable kamokuDt = null;
                if (isSelfCheck)
                {
                    kamokuDt = getSelfCheckKamokuDt(testId, null);
                }else
                {
                    kamokuDt = getKamokudt(testId, null);
                }

                // Both subject builders write dataunitId into every row's unitID, so this filter
                // keeps all rows of the returned table.
                DataRow[] kamokuRow = kamokuDt.AsEnumerable()
                   .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                   .Where(e => e.unitIDstr == testId.ToString())
                   .Select(e => e.row).ToArray();
                // Columns are set by position in createXML order: 0 unitID, 1 テストID, 2 受験型ID, 3
                // グループ, 4 科目、受験型, 5 満点. Exam type and group start empty until resetOutPutDt
                // rebuilds these rows.
                foreach (var kamokuDr in kamokuRow)
                {
                    outputPatternDt.Rows.Add();
                    outputPatternDt.Rows[rowCount][0] = testId;
                    outputPatternDt.Rows[rowCount][1] = kamokuDr[ColumnName_idStr()];
                    outputPatternDt.Rows[rowCount][2] = "";
                    outputPatternDt.Rows[rowCount][3] = "";
                    outputPatternDt.Rows[rowCount][4] = kamokuDr[ColumnName_examNameStr()];
                    outputPatternDt.Rows[rowCount][5] = kamokuDr[ColumnName_pointStr()];
                    rowCount++;
                }
                // No primary key is defined on these tables, so Merge appends the new rows instead
                // of matching existing ones.
                dataSet.Tables["tableName_outPutPattern"].Merge(outputPatternDt);
                // Needed because getSelfCheckKamokuDt leaves saving to its caller.
                saveXml();
            }
        }

        /// <summary>
        /// Writes the schema and then the data, overwriting both files with the whole dataSet, not
        /// just the tables a caller changed.
        /// </summary>
        public void saveXml()
        {
            dataSet.WriteXmlSchema(xmlSchPass);
            dataSet.WriteXml(xmlPass);
        }

        /// <summary>
        /// Swaps dr with the row above ("up") or below ("down") by inserting copies and removing
        /// both originals; nothing happens at the top or bottom edge or for any other Case text.
        /// Trace for up with rows A,B,C and dr=B: insert B' at 0 gives B',A,B,C; remove B gives
        /// B',A,C; insert A' at 1 gives B',A',A,C; remove A gives B',A',C. The original row objects
        /// leave the table, so callers holding dr or its neighbour must look the rows up again.
        /// </summary>
        public void changeRow(DataTable dt, DataRow dr, String Case)
        {
            var cRow = dt.Rows.IndexOf(dr);
            switch (Case)
            {
                case "up":
                    if (cRow > 0)
                    {
                        // NewRow only builds a detached row with the table's columns; assigning
                        // ItemArray copies every column value into it.
                        var InsertRow = dt.NewRow();
                        InsertRow.ItemArray = dr.ItemArray;
                        var InsertRow2 = dt.NewRow();
                        var DeleteRow = dt.Rows[cRow - 1];
                        InsertRow2.ItemArray = DeleteRow.ItemArray;
                        dt.Rows.InsertAt(InsertRow, cRow - 1);
                        dt.Rows.Remove(dr);
                        dt.Rows.InsertAt(InsertRow2, cRow);
                        dt.Rows.Remove(DeleteRow);
                    }
                    break;
                // Trace for down with A,B,C and dr=B: insert B' at 2 gives A,B,B',C; remove B
                // gives A,B',C; insert C' at 1 gives A,C',B',C; remove C gives A,C',B'.
                case "down":
                    if (cRow < dt.Rows.Count - 1)
                    {
                        var InsertRow = dt.NewRow();
                        InsertRow.ItemArray = dr.ItemArray;
                        var InsertRow2 = dt.NewRow();
                        var DeleteRow = dt.Rows[cRow + 1];
                        InsertRow2.ItemArray = DeleteRow.ItemArray;
                        dt.Rows.InsertAt(InsertRow, cRow + 1);
                        dt.Rows.Remove(dr);
                        dt.Rows.InsertAt(InsertRow2, cRow);
                        dt.Rows.Remove(DeleteRow);
                    }
                    break;

            }
        }

        /// <summary>
        /// Asks for delete confirmation with OK and Cancel, focusing Cancel by default; returns
        /// true only for OK, so closing the box counts as not confirmed.
        /// </summary>
        public Boolean showMsgBox()
        {
            Boolean check = false;
            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("削除しますか？", "確認", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button2);


            if (result == System.Windows.Forms.DialogResult.OK)
            {
                check = true;
            }

            return check;
        }

        /// <summary>
        /// Creates five empty tables and writes both files at once, replacing existing ones.
        /// openDataset, resetSubjectGroupDt and resetExamTypeDt write columns by index, so the
        /// column order set here must stay as it is for those indexes to hit the right columns.
        /// </summary>
        private void createXML(String xmlpass, String xmlSchPass)
        {
            DataSet ds = new DataSet();

            // One row per subject of a parent unit: unitID is the parent, ID the subject, IsSelect
            // marks subjects picked through the caller's IDs, and 点数 is the subject's full mark.
            DataTable examDt = ds.Tables.Add("tableName_exam");
            examDt.Columns.Add(ColumnName_unitId, typeof(String));
            examDt.Columns.Add(ColumnName_IsSelect, typeof(Boolean));
            examDt.Columns.Add(ColumnName_id, typeof(String));
            examDt.Columns.Add(ColumnName_examName, typeof(String));
            examDt.Columns.Add(ColumnName_point, typeof(Double));
            examDt.Columns.Add(ColumnName_sheetNum, typeof(String));


            // 教科グループID and テスト名一覧 hold comma-joined subject IDs and names; 満点の処理の方法 holds Boolean
            // text, where "True" sums member points and otherwise the largest member point is
            // taken.
            DataTable subjectGroupDt = ds.Tables.Add("tableName_subjectGroup");
            subjectGroupDt.Columns.Add(ColumnName_unitId, typeof(String));
            subjectGroupDt.Columns.Add(ColumnName_subjectGroupID, typeof(String));
            subjectGroupDt.Columns.Add(ColumnName_subjectGroupName, typeof(String));
            subjectGroupDt.Columns.Add(ColumnName_point, typeof(Double));
            subjectGroupDt.Columns.Add(ColumnName_textNames, typeof(String));
            subjectGroupDt.Columns.Add(ColumnName_scoreChangeType, typeof(String));

            // Several rows may share one 受験型ID; each row points at either one subject through
            // テストID or a group through 教科グループID, and the exam type's full mark is the sum of 点数
            // over its rows.
            DataTable examTypeDt = ds.Tables.Add("tableName_examType");
            examTypeDt.Columns.Add(ColumnName_unitId, typeof(String));
            examTypeDt.Columns.Add(ColumnName_examTypeId, typeof(String));
            examTypeDt.Columns.Add(ColumnName_examTypeName, typeof(String));
            examTypeDt.Columns.Add(ColumnName_testID, typeof(String));
            examTypeDt.Columns.Add(ColumnName_testName, typeof(String));
            examTypeDt.Columns.Add(ColumnName_subjectGroupID, typeof(String));
            examTypeDt.Columns.Add(ColumnName_subjectGroupName, typeof(String));
            examTypeDt.Columns.Add(ColumnName_dispName, typeof(String));
            examTypeDt.Columns.Add(ColumnName_checkNum, typeof(String));
            examTypeDt.Columns.Add(ColumnName_kajyu, typeof(String));
            examTypeDt.Columns.Add(ColumnName_point, typeof(Double));



            // One row per subject, with テストID set, plus one per exam type, with 受験型ID set; every
            // column including 満点 is text.
            DataTable outPutDt = ds.Tables.Add("tableName_outPutPattern");
            outPutDt.Columns.Add(ColumnName_unitId, typeof(String));
            outPutDt.Columns.Add(ColumnName_testID, typeof(String));
            outPutDt.Columns.Add(ColumnName_examTypeId, typeof(String));
            outPutDt.Columns.Add(ColumnName_group, typeof(String));
            outPutDt.Columns.Add(ColumnName_subjectExam, typeof(String));
            outPutDt.Columns.Add(ColumnName_score, typeof(String));

            // Starts with only three columns; the Merge in resetOldExam adds KeyDt's columns such
            // as DATAUNITID, which is why DeleteTest checks for that column.
            DataTable oldExamDt = ds.Tables.Add("tableName_oldExam");
            oldExamDt.Columns.Add(ColumnName_unitId, typeof(String));
            oldExamDt.Columns.Add("checkCol", typeof(Boolean));
            oldExamDt.Columns.Add("dateCol", typeof(String));

            // Assigned here so the instance works on the new tables without reading the files
            // back.
            this.dataSet = ds;

            ds.WriteXmlSchema(xmlSchPass);
            ds.WriteXml(xmlpass);

        }

        /// <summary>
        /// These accessors return the constants unchanged, letting callers fetch table and column
        /// names through an instance.
        /// </summary>
        public String tableName_tableName_examStr()
        {
            return tableName_exam;
        }

        public String tableName_subjectGroupStr()
        {
            return tableName_subjectGroup;
        }

        public String tableName_examTypeStr()
        {
            return tableName_examType;
        }

        public String tableName_outPutPatternStr()
        {
            return tableName_outPutPattern;
        }
        public String ColumnName_unitIdStr()
        {
            return ColumnName_unitId;
        }
        public String ColumnName_idStr()
        {
            return ColumnName_id;
        }
        public String ColumnName_pointStr()
        {
            return ColumnName_point;
        }
        public String ColumnName_IsSelectStr()
        {
            return ColumnName_IsSelect;
        }
        public String ColumnName_examNameStr()
        {
            return ColumnName_examName;
        }
        public String ColumnName_sheetNumStr()
        {
            return ColumnName_sheetNum;
        }
        public String ColumnName_subjectGroupIDStr()
        {
            return ColumnName_subjectGroupID;
        }
        public String ColumnName_subjectGroupNameStr()
        {
            return ColumnName_subjectGroupName;
        }
        public String ColumnName_textNamesStr()
        {
            return ColumnName_textNames;
        }
        public String ColumnName_scoreChangeTypeStr()
        {
            return ColumnName_scoreChangeType;
        }
        public String ColumnName_examTypeIdStr()
        {
            return ColumnName_examTypeId;
        }
        public String ColumnName_examTypeNameStr()
        {
            return ColumnName_examTypeName;
        }
        public String ColumnName_testIDStr()
        {
            return ColumnName_testID;
        }
        public String ColumnName_testNameStr()
        {
            return ColumnName_testName;
        }
        public String ColumnName_groupStr()
        {
            return ColumnName_group;
        }
        public String ColumnName_subjectExamStr()
        {
            return ColumnName_subjectExam;
        }


        /// <summary>
        /// Builds a detached subject table for testID from its child units without touching dataSet
        /// or the files. Unlike getKamokudt it always calls gettestPoint, even when pre is set.
        /// Inside the loop the variable testId hides the field of the same name.
        /// </summary>
        public DataTable setTestDataTable(long testID)
        {
            DataTable setDt = this.dataSet.Tables["tableName_exam"].Clone();


            // Row order follows the order of this child list.
            List<long> testIdList = this.dataUnitEntity.GetChildDataunitIdList(testID);

            //行数
            int rowCount = 0;

            foreach (long testId in testIdList)
            {

                long selfCheckId = 0;
                DataRow[] selfCheckRows = null;

                
                // A child is skipped when OptionDt holds a row for it whose DATAUNITOPTIONTYPE is
                // 自己採点シート, because the ID read back then equals the child ID. Without such a row
                // selfCheckId stays 0, and the child is kept as long as its ID is not 0.
                selfCheckRows = this.dataUnitEntity.OptionDt.Select("DATAUNITID = '" + testId.ToString() +"' AND DATAUNITOPTIONTYPE = '自己採点シート'");
                if (selfCheckRows.Length != 0) 
                {
                    selfCheckId = long.Parse(selfCheckRows[0]["DATAUNITID"].ToString());
                }

                if( selfCheckId != testId) {

                    //追加
                    setDt.Rows.Add();

                    // The long IDs are written into String columns, so they are stored as their
                    // decimal text and later compared as text.
                    setDt.Rows[rowCount][ColumnName_unitIdStr()] = testID;
                    setDt.Rows[rowCount][ColumnName_IsSelectStr()] = false;
                    setDt.Rows[rowCount][ColumnName_idStr()] = testId;
                    setDt.Rows[rowCount][ColumnName_examNameStr()] = this.dataUnitEntity.GetDataunitName(testId);
                    setDt.Rows[rowCount][ColumnName_pointStr()] = gettestPoint(testId);
                    setDt.Rows[rowCount][ColumnName_sheetNumStr()] = this.dataUnitEntity.getSheetNum(testId);

                    rowCount++;
                }
                    
            }

            return setDt;
        }

        /// <summary>
        /// Returns a unit's full mark. When OptionDt has an isBigQuestionChoice row whose
        /// DATAUNITOPTIONTYPE is "True", the perfectScore row's DATAUNITOPTIONTYPE is parsed, and
        /// that row must exist or indexing [0] throws. Otherwise the mark is the PointAllocation of
        /// a QuestionSettingEntity built over SQLite from the unit's sheet number, or 0 when the
        /// sheet number is empty. Example: isBigQuestionChoice True and perfectScore 150 give 150
        /// without building a QuestionSettingEntity.
        /// </summary>
        public double gettestPoint(long dataunitId) {

            DataRow[] rowIsPointSelect = this.dataUnitEntity.OptionDt.Select("DATAUNITID =" + dataunitId + " AND DATAUNITOPTIONNAME = 'isBigQuestionChoice'");
            //大問選択ありなら
            if (rowIsPointSelect.Length != 0 && rowIsPointSelect[0]["DATAUNITOPTIONTYPE"].ToString() == "True"){

                //満点を返却 
                DataRow[] rowIsPointSelect2 = this.dataUnitEntity.OptionDt.Select("DATAUNITID =" + dataunitId.ToString() + " AND DATAUNITOPTIONNAME = 'perfectScore'");

                return double.Parse(rowIsPointSelect2[0]["DATAUNITOPTIONTYPE"].ToString());
                
            }else
            {       
                String sheetNum = this.dataUnitEntity.getSheetNum(dataunitId);

                if (sheetNum == ""){
                    return 0;
                }
                QuestionSettingEntity qse = new QuestionSettingEntity(this.connectionString, dataunitId, this.sheetInfoEntity, sheetNum, Core.BaseDAO.DBType.SQLite);
                // Parsed through its text, so PointAllocation must print as a number the current
                // culture can read back.
                double point = double.Parse(qse.PointAllocation.ToString());

                return point;
            }

        }

        /// <summary>
        /// Replaces the subject rows of dataunitId and returns the new ones: existing rows are
        /// marked deleted, one row per child unit that is not a self-check sheet is merged in, and
        /// both files are saved. IDs holds child unit IDs as text to set IsSelect; null selects
        /// none. Example: IDs {"11"} with children 11 and 12 give IsSelect true for 11 and false
        /// for 12.
        /// </summary>
        public DataTable getKamokudt(long dataunitId, String[] IDs) {
            String tableName = "tableName_exam";
            
                //既存のrowを削除
                DataRow[] deleteRow = dataSet.Tables[tableName].AsEnumerable()
                    .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                    .Where(e => e.unitIDstr == dataunitId.ToString())
                    .Select(e => e.row).ToArray();
                // The clone has no rows, so the returned table holds only the rebuilt subjects,
                // not the rows just marked deleted.
                DataTable kamokuDt = dataSet.Tables[tableName].Clone();
                foreach (var dr in deleteRow)
                {
                    dr.Delete();
                }
                int rowCount = 0;
                List<long> dataunitIdList = this.dataUnitEntity.GetChildDataunitIdList(dataunitId);
                foreach (long kamokuDataunitID in dataunitIdList)
                {
                    long selfCheckId = 0;
                    // The same self-check test as in setTestDataTable, written with LINQ;
                    // Field<long> needs OptionDt's DATAUNITID column to hold Int64 values.
                    DataRow[] selfCheckRows = this.dataUnitEntity.OptionDt.AsEnumerable()
                        .Select(row => new { row, DATAUNITID = row.Field<long>("DATAUNITID") })
                        .Select(e => new { e, DATAUNITOPTIONTYPE = e.row.Field<String>("DATAUNITOPTIONTYPE") })
                        .Where(e => e.e.DATAUNITID == kamokuDataunitID)
                        .Where(e => e.DATAUNITOPTIONTYPE == "自己採点シート")
                        .Select(e => e.e.row).ToArray();
                    
                    
                    if (selfCheckRows.Length != 0)
                    {
                        selfCheckId = long.Parse(selfCheckRows[0]["DATAUNITID"].ToString());
                    }

                    if ( selfCheckId != kamokuDataunitID ) {
                        kamokuDt.Rows.Add();
                        kamokuDt.Rows[rowCount][ColumnName_unitIdStr()] = dataunitId;
                        if (IDs != null)
                        {
                            if (Array.IndexOf(IDs, kamokuDataunitID.ToString()) >= 0)
                            {
                                kamokuDt.Rows[rowCount][ColumnName_IsSelectStr()] = true;
                            }else
                            {
                                kamokuDt.Rows[rowCount][ColumnName_IsSelectStr()] = false;
                            }
                        }else
                        {
                            kamokuDt.Rows[rowCount][ColumnName_IsSelectStr()] = false;
                        }
                        kamokuDt.Rows[rowCount][ColumnName_idStr()] = kamokuDataunitID;
                        kamokuDt.Rows[rowCount][ColumnName_examNameStr()] = this.dataUnitEntity.GetDataunitName(kamokuDataunitID);
                        // The text "0" is converted by the Double column; with pre set, no option
                        // row or question setting is read for the point.
                        if (this.pre)
                        {
                            kamokuDt.Rows[rowCount][ColumnName_pointStr()] = "0";
                        }
                        else
                        {
                            kamokuDt.Rows[rowCount][ColumnName_pointStr()] = gettestPoint(kamokuDataunitID);
                        }
                        kamokuDt.Rows[rowCount][ColumnName_sheetNumStr()] = this.dataUnitEntity.getSheetNum(kamokuDataunitID);

                        rowCount++;
                    }
                }



                // Merge appends because no key is defined, which is why the old rows were marked
                // deleted first.
                dataSet.Tables[tableName].Merge(kamokuDt);
                saveXml();
                return kamokuDt;
                         
        }

        /// <summary>
        /// Replaces the subject rows of dataunitId with the fixed list of getKamokuArry and
        /// getKamokuPointArry, one row per index. Row IDs are the indexes "0" to "27", so IDs here
        /// holds indexes, not unit IDs, and every row gets the parent's own sheet number. Unlike
        /// getKamokudt it does not save.
        /// </summary>
        public DataTable getSelfCheckKamokuDt(long dataunitId, string[] IDs) {
            string tableName = "tableName_exam";
            DataRow[] deleteRow;
            // Selects the parent's existing rows with a filter expression on unitID.
            deleteRow = dataSet.Tables[tableName].Select(ColumnName_unitIdStr() + "= '" + dataunitId.ToString() + "'");
            DataTable kamokuDt = dataSet.Tables[tableName].Clone();
            //既存のrowを削除
            foreach (var dr in deleteRow)
            {
                dr.Delete();
            }

            string[] kamokuName = getKamokuArry();
            string[] kamokuPoint = getKamokuPointArry();

            // All rows are added first so the second loop can address each by index i, which is
            // also the subject index.
            for (int i = 0; i < kamokuName.Length; i++)
            {
                kamokuDt.Rows.Add();

            }

            for (int i = 0; i < kamokuName.Length; i++)
            {
                kamokuDt.Rows[i][ColumnName_unitIdStr()] = dataunitId;
                if (IDs != null)
                {
                    if (Array.IndexOf(IDs, i.ToString()) >= 0)
                    {
                        kamokuDt.Rows[i][ColumnName_IsSelectStr()] = true;
                    }
                    else
                    {
                        kamokuDt.Rows[i][ColumnName_IsSelectStr()] = false;
                    }
                }else
                {
                    kamokuDt.Rows[i][ColumnName_IsSelectStr()] = false;
                }
                kamokuDt.Rows[i][ColumnName_idStr()] = i.ToString();
                kamokuDt.Rows[i][ColumnName_examNameStr()] = kamokuName[i];
                kamokuDt.Rows[i][ColumnName_pointStr()] = kamokuPoint[i];
                kamokuDt.Rows[i][ColumnName_sheetNumStr()] = this.dataUnitEntity.getSheetNum(dataunitId);
            }



            dataSet.Tables[tableName].Merge(kamokuDt);

            return kamokuDt;
        }

        /// <summary>
        /// Fixed list of 28 subject names; the index is the subject's ID in getSelfCheckKamokuDt
        /// and also the index into getKamokuPointArry, so both arrays must change together.
        /// </summary>
        public string[] getKamokuArry()
        {
            string[] kamoku = new string[28];
            kamoku[0] = "国語";
            kamoku[1] = "現代文";
            kamoku[2] = "古文";
            kamoku[3] = "漢文";
            kamoku[4] = "英語";
            kamoku[5] = "英語リスニング";
            kamoku[6] = "数学Ⅰ";
            kamoku[7] = "数学Ⅰ・A";
            kamoku[8] = "数学Ⅱ";
            kamoku[9] = "数学Ⅱ・B";
            kamoku[10] = "物理基礎";
            kamoku[11] = "化学基礎";
            kamoku[12] = "生物基礎";
            kamoku[13] = "地学基礎";
            kamoku[14] = "物理";
            kamoku[15] = "化学";
            kamoku[16] = "生物";
            kamoku[17] = "地学";
            kamoku[18] = "世界史A";
            kamoku[19] = "世界史B";
            kamoku[20] = "日本史A";
            kamoku[21] = "日本史B";
            kamoku[22] = "地理A";
            kamoku[23] = "地理B";
            kamoku[24] = "現代社会";
            kamoku[25] = "倫理";
            kamoku[26] = "政治・経済";
            kamoku[27] = "倫理、政治・経済";
            return kamoku;
        }

        /// <summary>
        /// Full marks as text, paired with getKamokuArry by index: index 0 pairs 国語 with 200, index
        /// 5 pairs 英語リスニング with 50.
        /// </summary>
        public string[] getKamokuPointArry()
        {
            string[] kamokuPoint = new string[28];
            kamokuPoint[0] = "200";
            kamokuPoint[1] = "100";
            kamokuPoint[2] = "50";
            kamokuPoint[3] = "50";
            kamokuPoint[4] = "200";
            kamokuPoint[5] = "50";
            kamokuPoint[6] = "100";
            kamokuPoint[7] = "100";
            kamokuPoint[8] = "100";
            kamokuPoint[9] = "100";
            kamokuPoint[10] = "50";
            kamokuPoint[11] = "50";
            kamokuPoint[12] = "50";
            kamokuPoint[13] = "50";
            kamokuPoint[14] = "100";
            kamokuPoint[15] = "100";
            kamokuPoint[16] = "100";
            kamokuPoint[17] = "100";
            kamokuPoint[18] = "100";
            kamokuPoint[19] = "100";
            kamokuPoint[20] = "100";
            kamokuPoint[21] = "100";
            kamokuPoint[22] = "100";
            kamokuPoint[23] = "100";
            kamokuPoint[24] = "100";
            kamokuPoint[25] = "100";
            kamokuPoint[26] = "100";
            kamokuPoint[27] = "100";
            return kamokuPoint;
        }

        /// <summary>
        /// Returns true when a group of dataunitId already uses groupName. Single quotes are
        /// doubled so a name such as a'b stays a literal in the filter expression; a null name is
        /// joined as empty text.
        /// </summary>
        public Boolean checkDuplicationGroupName(long dataunitId, string groupID, String groupName){
            String tableName = "tableName_subjectGroup";
            DataRow[] rows = dataSet.Tables[tableName].Select(ColumnName_unitIdStr() + "= '" + dataunitId.ToString() + "' AND [教科グループ名] = '" + groupName?.Replace("'", "''") + "'");
            if (rows.Length == 0)
            {
                return false;
            }else
            {
                return true;
            }
        }

        /// <summary>
        /// 受験形態テーブルをIDでソートしたDataTable を作成
        /// </summary>
        public void createExamTypeDtSortByExamTypeID(long testID, out DataTable examTypeDt)
        {
            //受験型Dt
            using (DataTable examTypeDtDummy = this.dataSet.Tables["tableName_examType"].Copy())
            {
                // The copy gets an int helper column so IDs sort numerically: as text "10" sorts
                // before "2", as numbers 2 comes before 10. IDs that do not parse leave it null.
                // examTypeDt is cloned after the column is added, so ImportRow keeps the sort
                // value until the column is removed; the copy itself is disposed by the using
                // block.
                examTypeDtDummy.Columns.Add("受験型IDソート", typeof(int));
                examTypeDt = examTypeDtDummy.Clone();

                foreach (DataRow dr in examTypeDtDummy.Rows)
                {

                    //数値と数字以外が混ざっている場合を考慮）
                    int num = 0;
                    if (int.TryParse(dr[ColumnName_examTypeId].ToString(), out num))
                    {
                        dr["受験型IDソート"] = num.ToString();
                    }
                }

                //列名を指定して昇順にソート
                using (DataView dv = new DataView(examTypeDtDummy, "[" + ColumnName_unitIdStr() + "] = '" + testID.ToString() + "'", "[受験型IDソート]",
                      DataViewRowState.CurrentRows))
                {
                    // Only rows whose unitID equals testID pass the view's filter, and reading the
                    // view by index yields them in ascending helper-column order.
                    for (int i = 0; i < dv.Count; i++)
                    {
                        examTypeDt.ImportRow(dv[i].Row);
                    }
                }
                // Removing the helper column leaves examTypeDt with the same columns as the stored
                // table.
                examTypeDt.Columns.Remove("受験型IDソート");

            }
        }

        /// <summary>
        /// Lists the subject names of one exam type: a row without a group ID contributes its テスト名,
        /// a group row contributes the name of each ID in its comma-joined list, looked up in the
        /// exam table of the same unit. Every listed ID needs an exam row, or indexing [0] throws.
        /// Example: group ID "11,13" adds the names of subjects 11 and 13 in that order.
        /// </summary>
        public List<String> getKamoku(long unitID, long examId)
        {
            String tableName = "tableName_examType";
            DataRow[] groupRows = dataSet.Tables[tableName].Select(ColumnName_unitIdStr() + "= '" + unitID.ToString() + "' AND " + ColumnName_examTypeIdStr() + "= '" + examId.ToString() + "'");
            List<String> examList = new List<String>();
            foreach (var dr in groupRows)
            {
                if (dr[ColumnName_subjectGroupIDStr()].ToString() == "")
                {
                    examList.Add(dr[ColumnName_testNameStr()].ToString());
                }else
                {
                    String kamokuID = dr[ColumnName_subjectGroupIDStr()].ToString();
                    String[] IDs = kamokuID.Split(',');
                    foreach(var ID in IDs)
                    {
                        DataRow[] examRows = dataSet.Tables["tableName_exam"].Select(ColumnName_unitIdStr() + "= '" + unitID.ToString() + "' AND " + ColumnName_idStr() + "= '" + ID + "'");
                        examList.Add(examRows[0][ColumnName_examNameStr()].ToString());
                    }
                }
            }
            return examList;

        }

        /// <summary>
        /// Each name appears once, in the order of its first row; the name-list methods below work
        /// the same way on other tables or columns.
        /// </summary>
        public List<String> getExamTypeNameList(long unitID)
        {
            List<String> examTypeNameList = new List<String>();

            String tableName = "tableName_examType";
            DataRow[] examTypeRows = dataSet.Tables[tableName].AsEnumerable()
                    .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                    .Where(e => e.unitIDstr == unitID.ToString())
                    .Select(e => e.row).ToArray();

            for (int j = 0; j < examTypeRows.Length; j++)
            {
                if (!examTypeNameList.Contains(examTypeRows[j][ColumnName_examTypeName].ToString()))
                {
                    examTypeNameList.Add(examTypeRows[j][ColumnName_examTypeName].ToString());
                }
            }

            return examTypeNameList;
        }

        public List<String> getExamTestNameList(long unitID)
        {
            List<String> examNameList = new List<String>();

            String tableName = "tableName_exam";
            DataRow[] examRows = dataSet.Tables[tableName].AsEnumerable()
                    .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                    .Where(e => e.unitIDstr == unitID.ToString())
                    .Select(e => e.row).ToArray();

            for (int j = 0; j < examRows.Length; j++)
            {
                if (!examNameList.Contains(examRows[j][ColumnName_examName].ToString()))
                {
                    examNameList.Add(examRows[j][ColumnName_examName].ToString());
                }
            }

            return examNameList;
        }

        public List<String> getExamGroupList(long unitID)
        {
            List<String> examGroupList = new List<String>();

            String tableName = "tableName_subjectGroup";
            DataRow[] groupRows = dataSet.Tables[tableName].AsEnumerable()
                     .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                    .Where(e => e.unitIDstr == unitID.ToString())
                     .Select(e => e.row).ToArray();

            for (int j = 0; j < groupRows.Length; j++)
            {
                if (!examGroupList.Contains(groupRows[j][ColumnName_subjectGroupName].ToString()))
                {
                    examGroupList.Add(groupRows[j][ColumnName_subjectGroupName].ToString());
                }
            }

            return examGroupList;

        }

        /// <summary>
        /// Like the overload above but over the exam type table, keeping only rows of the named
        /// exam type, so it lists the group names found on that exam type's rows.
        /// </summary>
        public List<String> getExamGroupList(long unitID, String ExamTypeName)
        {
            List<String> examGroupList = new List<String>();

            String tableName = "tableName_examType";
            DataRow[] groupRows = dataSet.Tables[tableName].AsEnumerable()
                     .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                     .Select(e => new { e, examTypeNameStr = e.row.Field<String>(ColumnName_examTypeNameStr()) })
                    .Where(e => e.e.unitIDstr == unitID.ToString())
                    .Where(e => e.examTypeNameStr == ExamTypeName)
                     .Select(e => e.e.row).ToArray();

            for (int j = 0; j < groupRows.Length; j++)
            {
                if (!examGroupList.Contains(groupRows[j][ColumnName_subjectGroupName].ToString()))
                {
                    examGroupList.Add(groupRows[j][ColumnName_subjectGroupName].ToString());
                }
            }

            return examGroupList;
        }

        /// <summary>
        /// Returns the stored テスト名一覧 of the first group with that name, split on commas; these are
        /// subject names, not IDs. A name matching no group makes indexing [0] throw.
        /// </summary>
        public List<String> getExamGroupKamokuList(long unitID, String GroupName)
        {
            List<String> examNameList = new List<String>();

            String tableName = "tableName_subjectGroup";

            //教科グループ名列が同じ名前を選択
            DataRow[] subjectGroupRows = dataSet.Tables[tableName].AsEnumerable()
                     .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                     .Select(e => new { e, subjectGroupNameStr = e.row.Field<String>(ColumnName_subjectGroupNameStr()) })
                    .Where(e => e.e.unitIDstr == unitID.ToString())
                    .Where(e => e.subjectGroupNameStr == GroupName)
                     .Select(e => e.e.row).ToArray();

            //教科グループ名の選ばれた教科のリストを返却
            string[] kamokuGroupID = subjectGroupRows[0][ColumnName_textNamesStr()].ToString().Split(',');


            examNameList.AddRange(kamokuGroupID);

            return examNameList;
        }

        /// <summary>
        /// Adds one group to unitID from subject names and saves. Each name resolves to the ID of
        /// the first exam row of unitID with that name, and IDs and names are joined in list order:
        /// names A,B with IDs 11,12 give 教科グループID "11,12" and テスト名一覧 "A,B". The point starts at 0
        /// until resetSubjectGroupDt recomputes it. A name without an exam row makes indexing [0]
        /// throw before any row is added.
        /// </summary>
        public void addGroup(long unitID, List<String> kamokuList, String GroupName, String scoreChangeType)
        {
            //単独科目が集合して、IDの文字列を作成
            String groupID = "";
            String kamokuName = "";

            foreach (String name in kamokuList)
            {
                DataRow[] kamokuRows = dataSet.Tables["tableName_exam"].AsEnumerable()
                    .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                    .Select(e => new { e, examNameStr = e.row.Field<String>(ColumnName_examNameStr()) })
                    .Where(e => e.e.unitIDstr == unitID.ToString())
                    .Where(e => e.examNameStr == name)
                    .Select(e => e.e.row).ToArray();

                String ID = kamokuRows[0][ColumnName_idStr()].ToString();

                // An empty groupID marks the first item, so no comma is written before it.
                if (groupID == "")
                {
                    groupID = groupID + ID;
                    kamokuName = kamokuName + name;
                }
                else
                {
                    groupID = groupID + "," + ID;
                    kamokuName = kamokuName + "," + name;
                }
            }

            DataRow kamokuGroupRow = dataSet.Tables["tableName_subjectGroup"].NewRow();
            kamokuGroupRow[ColumnName_unitIdStr()] = unitID;
            kamokuGroupRow[ColumnName_subjectGroupIDStr()] = groupID;
            kamokuGroupRow[ColumnName_subjectGroupNameStr()] = GroupName;
            kamokuGroupRow[ColumnName_pointStr()] = "0";
            kamokuGroupRow[ColumnName_textNamesStr()] = kamokuName;
            kamokuGroupRow[ColumnName_scoreChangeTypeStr()] = scoreChangeType;

            dataSet.Tables["tableName_subjectGroup"].Rows.Add(kamokuGroupRow);
            saveXml();

        }


        /// <summary>
        /// Adds one exam type to unitID under a new ID shared by every row of mstExamGroupRows,
        /// then saves. Each source row's subject and group are looked up again by name to store
        /// their current IDs; a name without a match makes indexing [0] throw partway, after
        /// earlier rows were already added to the table but before saveXml.
        /// </summary>
        public void addExamType(long unitID, DataRow[] mstExamGroupRows)
        {
                int newExamId = 1;
                List<int> examIDList = new List<int>();

                //「受験型」テーブルを取得
                DataRow[] examTypeRows = this.dataSet.Tables["tableName_examType"].AsEnumerable()
                     .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                     .Where(e => e.unitIDstr == unitID.ToString())
                     .Select(e => e.row).ToArray();

                // Every existing 受験型ID of the unit must parse as an int, or int.Parse throws.
                for (int i = 0; i < examTypeRows.Length; i++)
                {
                    int examId = int.Parse(examTypeRows[i][ColumnName_examTypeIdStr()].ToString());

                    if (!examIDList.Contains(examId))
                    {
                        examIDList.Add(examId);
                    }
                }

                // Finds the smallest positive ID not in use; the list has n entries, so n steps
                // always reach a free one. Used {1,2,4}: 1 and 2 are taken, 3 is free, stop at 3.
                // Used {1,2,3}: all three steps run and the result is 4. An empty list keeps 1.
                foreach (int usedId in examIDList)
                {
                    if (!examIDList.Contains(newExamId))
                    {
                        break;
                    }
                    newExamId++;
                }


                //受験型作成
                foreach (DataRow mstDr in mstExamGroupRows)
                {
                    DataRow examTypeRow = dataSet.Tables["tableName_examType"].NewRow();

                    examTypeRow[ColumnName_unitIdStr()] = unitID;
                    examTypeRow[ColumnName_examTypeId] = newExamId.ToString();
                    examTypeRow[ColumnName_examTypeName] = mstDr[ColumnName_examTypeName];

                    // A non-empty テストID marks a subject row; the stored ID is taken from the exam
                    // row of the same unit with the same テスト名.
                    if (mstDr[ColumnName_testID].ToString() != "")
                    {
                        //試験から探す
                        DataRow[] examRows = dataSet.Tables["tableName_exam"].AsEnumerable()
                            .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                            .Select(e => new { e, examNameStr = e.row.Field<String>(ColumnName_examNameStr()) })
                            .Where(e => e.e.unitIDstr == unitID.ToString())
                            .Where(e => e.examNameStr == mstDr[ColumnName_testName].ToString())
                            .Select(e => e.e.row).ToArray();

                        String ID = examRows[0][ColumnName_idStr()].ToString();
                        examTypeRow[ColumnName_testID] = ID;
                    }
                    else
                    {
                        examTypeRow[ColumnName_testID] = "";
                    }

                    examTypeRow[ColumnName_testName] = mstDr[ColumnName_testName];

                    // A non-empty group ID marks a group row; the group is found by name and its
                    // current comma-joined ID list is stored.
                    if (mstDr[ColumnName_subjectGroupID].ToString() != "")
                    {
                        //教科グループから探す
                        DataRow[] groupRows = dataSet.Tables["tableName_subjectGroup"].AsEnumerable()
                        .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                        .Select(e => new { e, examNameStr = e.row.Field<String>(ColumnName_subjectGroupName) })
                        .Where(e => e.e.unitIDstr == unitID.ToString())
                        .Where(e => e.examNameStr == mstDr[ColumnName_subjectGroupName].ToString())
                        .Select(e => e.e.row).ToArray();

                        String groupID = groupRows[0][ColumnName_subjectGroupID].ToString();

                        examTypeRow[ColumnName_subjectGroupID] = groupID;
                    }
                    else
                    {
                        examTypeRow[ColumnName_subjectGroupID] = "";
                    }

                    examTypeRow[ColumnName_subjectGroupName] = mstDr[ColumnName_subjectGroupName];

                    examTypeRow[ColumnName_dispName] = mstDr[ColumnName_dispName];
                    examTypeRow[ColumnName_checkNum] = mstDr[ColumnName_checkNum];
                    examTypeRow[ColumnName_kajyu] = mstDr[ColumnName_kajyu];
                    examTypeRow[ColumnName_point] = mstDr[ColumnName_point];

                    dataSet.Tables["tableName_examType"].Rows.Add(examTypeRow);
                }
                saveXml();

        }



        /// <summary>
        /// Removes a unit and updates the rows that refer to it, then saves. If unitId is the ID of
        /// an exam row it is handled as one subject of a parent; otherwise it is handled as a
        /// parent and its rows in every table go. Rows.Remove takes rows out at once instead of
        /// marking them deleted, and each loop walks a Select result array, so removing during the
        /// loop does not disturb it.
        /// </summary>
        public void DeleteTest(long unitId)
        {
            //テストの場合
            DataRow[] examRow = dataSet.Tables["tableName_exam"].Select("ID = '" + unitId.ToString() + "'");
            if (examRow.Length != 0)
            {

                // Only the first matching exam row is handled; its name and parent are kept for
                // the group and exam type updates below.
                DataRow dr = examRow[0];
                String chengeTestName = dr[ColumnName_examName].ToString();
                String testDataUnitID = dr[ColumnName_unitId].ToString();
                dataSet.Tables["tableName_exam"].Rows.Remove(dr);

                //出力テーブルから削除
                DataRow[] deleteRow = dataSet.Tables["tableName_outPutPattern"].Select("テストID = '" + unitId.ToString() + "'");
                foreach (var dr4 in deleteRow)
                {
                    dataSet.Tables["tableName_outPutPattern"].Rows.Remove(dr4);
                }

                DataRow[] delRow = dataSet.Tables["tableName_examType"].Select("テストID = '" + unitId.ToString() + "'");

                foreach (var dr5 in delRow)
                {
                    dataSet.Tables["tableName_examType"].Rows.Remove(dr5);
                }

                // Each group of the parent is rebuilt without the removed subject: the remaining
                // IDs are rejoined and the group mark is recomputed from their exam rows, summing
                // when 満点の処理の方法 is True and taking the largest otherwise. Example: IDs "11,12,13"
                // with points 100, 50 and 200, removing 12, give "11,13" with 300 when summing or
                // 200 otherwise. Boolean.Parse needs "True" or "False" in that column.
                DataRow[] subjectGroupDr = dataSet.Tables["tableName_subjectGroup"].Select("unitID = '" + testDataUnitID + "'");
                foreach (var gdr in subjectGroupDr)
                {
                    double point = 0;
                    Boolean checkChangeType = Boolean.Parse(gdr[ColumnName_scoreChangeType].ToString());
                    String[] dataunitIds = gdr[ColumnName_subjectGroupID].ToString().Split(',');
                    String groupIdStr = "";
                    //残すやつを回す
                    foreach (var dataunit in dataunitIds)
                    {
                        if (dataunit != unitId.ToString())
                        {
                            if (groupIdStr == "")
                            {
                                groupIdStr = dataunit;
                            }
                            else
                            {
                                groupIdStr = groupIdStr + "," + dataunit;
                            }
                            // Exam rows are matched on ID alone, so a subject ID present under
                            // several parents adds the points of each of those rows.
                            DataRow[] pointRow = dataSet.Tables["tableName_exam"].Select("ID = '" + dataunit + "'");
                            foreach (var pr in pointRow)
                            {
                                double testpoint = double.Parse(pr[ColumnName_point].ToString());
                                if (checkChangeType)
                                {
                                    point = point + testpoint;
                                }
                                else
                                {
                                    if (testpoint > point)
                                    {
                                        point = testpoint;
                                    }
                                }
                            }

                        }
                    }

                    //ここまで
                    String[] testNames = gdr[ColumnName_textNames].ToString().Split(',');
                    // The name list is rebuilt the same way, and testNamesCount counts the names
                    // left, which is the group's new size used to cap 選択数.
                    String testNameStr = "";
                    int testNamesCount = 0;
                    foreach (var test in testNames)
                    {
                        if (test != chengeTestName.ToString())
                        {
                            if (testNameStr == "")
                            {
                                testNameStr = test;
                            }
                            else
                            {
                                testNameStr = testNameStr + "," + test;
                            }
                            testNamesCount++;
                        }
                    }

                    // Selected with the group's old ID list before gdr is rewritten below; after
                    // the rewrite these exam type rows would no longer match.
                    DataRow[] delExamTypeRow = dataSet.Tables["tableName_examType"].Select("unitID = '" + testDataUnitID + "' AND 教科グループID = '" + gdr[ColumnName_subjectGroupID].ToString() + "'");
                    foreach (var ExamTypeRow in delExamTypeRow)
                    {
                        // An emptied group, or a parent whose ID equals the removed ID, removes
                        // the exam type row; otherwise the row takes the new ID list.
                        if (groupIdStr == "" || testDataUnitID == unitId.ToString())
                        {
                            dataSet.Tables["tableName_examType"].Rows.Remove(ExamTypeRow);
                        }
                        else
                        {
                            ExamTypeRow[ColumnName_subjectGroupID] = groupIdStr;
                            // 選択数 is lowered and the point recomputed only when 選択数 exceeds the
                            // names left: sum times 加重 for summing groups, largest times count
                            // times 加重 otherwise. Example: 選択数 3, two names left, largest 200, 加重
                            // 1 give 選択数 2 and point 400. Here 加重 must parse as a plain number.
                            if (decimal.Parse(ExamTypeRow[ColumnName_checkNum].ToString()) > testNamesCount)
                            {
                                ExamTypeRow[ColumnName_checkNum] = testNamesCount;
                                if (checkChangeType)
                                {
                                    ExamTypeRow[ColumnName_point] = point * double.Parse(ExamTypeRow[ColumnName_kajyu].ToString());
                                }
                                else
                                {
                                    ExamTypeRow[ColumnName_point] = point * testNamesCount * double.Parse(ExamTypeRow[ColumnName_kajyu].ToString());
                                }
                            }
                        }
                    }
                    if (groupIdStr == "" || testDataUnitID == unitId.ToString())
                    {
                        dataSet.Tables["tableName_subjectGroup"].Rows.Remove(gdr);
                    }
                    else
                    {
                        gdr[ColumnName_subjectGroupID] = groupIdStr;
                        gdr[ColumnName_textNames] = testNameStr;
                    }

                }

                // Exam type output rows of the parent are then checked: one whose exam type no
                // longer exists is removed, and the rest get 満点 reset to the sum of 点数 over that
                // exam type's rows. Rows with an empty 受験型ID are skipped.
                DataRow[] outputPatternRows = dataSet.Tables["tableName_outPutPattern"].Select("unitID = '" + testDataUnitID + "'");
                foreach (var outputPatternRow in outputPatternRows)
                {
                    if (outputPatternRow[ColumnName_examTypeId].ToString().Length > 0)
                    {
                        DataRow[] examTypeRows = dataSet.Tables["tableName_examType"].Select("unitID = '" + testDataUnitID + "' AND 受験型ID = '" + outputPatternRow[ColumnName_examTypeId].ToString() + "'");
                        if (examTypeRows.Length == 0)
                        {
                            dataSet.Tables["tableName_outPutPattern"].Rows.Remove(outputPatternRow);
                        }else
                        {

                            //満点修正
                            decimal sumPoint;
                            sumPoint = 0;
                            foreach(var examTypeRow in examTypeRows)
                            {

                                sumPoint = sumPoint + decimal.Parse(examTypeRow[ColumnName_point].ToString());
                            }
                            outputPatternRow[ColumnName_score] = sumPoint;
                        }
                    }
                    
                }
                


            }else
            {
                // Parent branch: every table loses the rows whose unitID is unitId.
                examRow = dataSet.Tables["tableName_exam"].Select("unitID = '" + unitId.ToString() + "'");
                foreach (var dr in examRow)
                {
                    dataSet.Tables["tableName_exam"].Rows.Remove(dr);
                }
                DataRow[] groupDr = dataSet.Tables["tableName_subjectGroup"].Select("unitID = '" + unitId.ToString() + "'");
                foreach (var gdr in groupDr)
                {
                    dataSet.Tables["tableName_subjectGroup"].Rows.Remove(gdr);
                }
                DataRow[] examDr = dataSet.Tables["tableName_examType"].Select("unitID = '" + unitId.ToString() + "'");
                foreach (var edr in examDr)
                {
                    dataSet.Tables["tableName_examType"].Rows.Remove(edr);
                }
                DataRow[] outputDr = dataSet.Tables["tableName_outPutPattern"].Select("unitID = '" + unitId.ToString() + "'");
                foreach (var op in outputDr)
                {
                    dataSet.Tables["tableName_outPutPattern"].Rows.Remove(op);
                }
                DataRow[] pastdr = dataSet.Tables["tableName_oldExam"].Select("unitID = '" + unitId.ToString() + "'");
                foreach (var pad in pastdr)
                {
                    dataSet.Tables["tableName_oldExam"].Rows.Remove(pad);
                }
                // DATAUNITID exists only after resetOldExam has merged KeyDt's columns in; a
                // filter on a missing column would throw.
                if (dataSet.Tables["tableName_oldExam"].Columns.Contains("DATAUNITID"))
                {
                    DataRow[] pastdrT = dataSet.Tables["tableName_oldExam"].Select("DATAUNITID = '" + unitId.ToString() + "'");
                    foreach (var pad in pastdrT)
                    {
                        dataSet.Tables["tableName_oldExam"].Rows.Remove(pad);
                    }
                }

            }


            // Saved once for both branches.
            saveXml();
        }


        /// <summary>
        /// Renames the subject whose exam-row ID is unitId: its exam name, the 科目、受験型 text of its
        /// output rows, and its entry in the テスト名一覧 of every group of the same parent. Example:
        /// テスト名一覧 "A,B,C" with B renamed to X becomes "A,X,C". An unknown unitId changes nothing
        /// and saves nothing.
        /// </summary>
        public void ChangeTest(long unitId, string ChangetestName)
        {

            DataRow[] dr = dataSet.Tables["tableName_exam"].AsEnumerable()
                    .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_id) })
                    .Where(e => e.unitIDstr == unitId.ToString())
                    .Select(e => e.row).ToArray();

            if (dr.Length == 0)
            {
            }
            else
            {
                foreach (var chengeRow in dr)
                {


                    String ExamName = chengeRow[ColumnName_examName].ToString();
                    String ExamId = chengeRow[ColumnName_unitId].ToString();
                    chengeRow[ColumnName_examName] = ChangetestName;


                    // Output rows are matched on テストID alone, across all parents.
                    DataRow[] outputDr = dataSet.Tables["tableName_outPutPattern"].AsEnumerable()
                    .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_testID) })
                    .Where(e => e.unitIDstr == unitId.ToString())
                    .Select(e => e.row).ToArray();
                    foreach (var oldr in outputDr)
                    {
                        oldr[ColumnName_subjectExam] = ChangetestName;
                    }

                    DataRow[] subjectGroupDr = dataSet.Tables["tableName_subjectGroup"].AsEnumerable()
                        .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitId) })
                        .Where(e => e.unitIDstr == ExamId)
                        .Select(e => e.row).ToArray();
                    // Leaves the whole method at once when the parent has no groups.
                    if (subjectGroupDr.Length == 0)
                    {
                        return;
                    }
                    foreach (var sgdr in subjectGroupDr)
                    {
                        String[] testNames = sgdr[ColumnName_textNames].ToString().Split(',');
                        String testNameStr = "";
                        int testNamesCount = 0;
                        foreach (var test in testNames)
                        {
                            // Entries equal to the old name are replaced in place, so order and
                            // count are kept; a name listed twice is replaced both times.
                            if (test != ExamName.ToString())
                            {
                                if (testNameStr == "")
                                {
                                    testNameStr = test;
                                }
                                else
                                {
                                    testNameStr = testNameStr + "," + test;
                                }
                                testNamesCount++;
                            }
                            else
                            {
                                if (testNameStr == "")
                                {
                                    testNameStr = ChangetestName;
                                }
                                else
                                {
                                    testNameStr = testNameStr + "," + ChangetestName;
                                }
                                testNamesCount++;
                            }
                        }   
                        sgdr[ColumnName_textNames] = testNameStr;
                    }
                    
                }
                saveXml();
            }
            
        }

        /// <summary>
        /// Recomputes every group of the testId field from the current exam rows and swaps the new
        /// rows in without saving. A group's point is the sum of its members' 点数 when 満点の処理の方法 is
        /// "True" and the largest otherwise, and its name list is rebuilt from current exam names.
        /// Example: members 11 and 13 with 100 and 200 give 300 or 200. resetExamTypeDt reads these
        /// points, so it sees new values only after this has run.
        /// </summary>
        public void resetSubjectGroupDt()
        {
            DataTable subjectDt = this.dataSet.Tables["tableName_subjectGroup"].Clone();

            int rowCount = 0;
            DataRow[] subjectGroupRows = this.dataSet.Tables["tableName_subjectGroup"].AsEnumerable()
                   .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                       .Where(e => e.unitIDstr == testId.ToString())
                       .Select(e => e.row).ToArray();

            foreach (var subjectGroupRow in subjectGroupRows)
            {
                //教科グループの科目分を算出し教科グループの得点を算出する
                //教科グループのIDの算出
                String dataUnitIDs = subjectGroupRow[ColumnName_subjectGroupID].ToString();
                String[] dataUnitId = dataUnitIDs.Split(',');

                // Columns are filled by position in createXML order: 0 unitID, 1 group IDs, 2
                // name, 3 point, 4 names, 5 score type; the stored ID list is kept unchanged.
                subjectDt.Rows.Add();

                subjectDt.Rows[rowCount][0] = testId;
                subjectDt.Rows[rowCount][1] = dataUnitIDs;
                subjectDt.Rows[rowCount][2] = subjectGroupRow[ColumnName_subjectGroupName].ToString();
                // Names follow the exam table's row order, not the order of the stored ID list,
                // and an ID without an exam row adds neither name nor point.
                DataRow[] examRows = this.dataSet.Tables["tableName_exam"].AsEnumerable()
                .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                 .Where(e => e.unitIDstr == testId.ToString())
                .Select(e => e.row).ToArray();

                double groupPoint = 0;
                String nameList = "";


                if (subjectGroupRow[ColumnName_scoreChangeType].ToString() == "True")
                {
                    foreach (DataRow examRow in examRows)
                    {
                        // Contains runs on the split array, so IDs match whole: "1" does not match
                        // "11".
                        if (dataUnitId.Contains(examRow[ColumnName_id].ToString()))
                        {
                            groupPoint = groupPoint + double.Parse(examRow[ColumnName_point].ToString());
                            if (nameList == "")
                            {
                                nameList = examRow[ColumnName_examName].ToString();
                            }
                            else
                            {
                                nameList = nameList + "," + examRow[ColumnName_examName].ToString();
                            }
                        }
                    }
                }
                else
                {
                    foreach (DataRow examRow in examRows)
                    {
                        if (dataUnitId.Contains(examRow[ColumnName_id].ToString()))
                        {

                            double testpoint = double.Parse(examRow[ColumnName_point].ToString());
                            if (groupPoint < testpoint)
                            {
                                groupPoint = testpoint;
                            }
                            if (nameList == "")
                            {
                                nameList = examRow[ColumnName_examName].ToString();
                            }
                            else
                            {
                                nameList = nameList + "," + examRow[ColumnName_examName].ToString();
                            }
                        }

                    }
                }
                subjectDt.Rows[rowCount][3] = groupPoint;
                subjectDt.Rows[rowCount][4] = nameList;
                subjectDt.Rows[rowCount][5] = subjectGroupRow[ColumnName_scoreChangeType].ToString();

                rowCount++;
            }

            //既存のrowを削除
            foreach (var dr in subjectGroupRows)
            {
                // Old rows are marked deleted and the rebuilt ones appended by Merge.
                dr.Delete();
            }

            dataSet.Tables["tableName_subjectGroup"].Merge(subjectDt);


        }

        /// <summary>
        /// Rebuilds every exam type row of the testId field with current IDs, names and points,
        /// without saving; a row whose subject or group can no longer be found is left out. Points
        /// are the subject or group mark scaled by 加重, and for groups also by 選択数. It reads the
        /// group points left by resetSubjectGroupDt, and resetOutPutDt sums the points written
        /// here.
        /// </summary>
        public void resetExamTypeDt()
        {
            DataTable e = dataSet.Tables["tableName_examType"].Clone();
            int rowCount = 0;

            DataRow[] sModels = this.dataSet.Tables["tableName_examType"].AsEnumerable()
                .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitIdStr()) })
                    .Where(r => r.unitIDstr == testId.ToString())
                    .Select(r => r.row).ToArray();

            //今のデータを退避し、リストに保存
            //科目・教科列のデータを置き換える
            //テーブルから、IDが選択中の試験のIDだったら置換
            foreach (DataRow subexamTypeDr in sModels)
            {

                // Positions follow createXML: 0 unitID, 1 受験型ID, 2 受験型名, 3 テストID, 4 テスト名, 5
                // 教科グループID, 6 教科グループ名, 7 科目・教科, 8 選択数, 9 加重, 10 点数.
                e.Rows.Add();
                e.Rows[rowCount][0] = testId;
                e.Rows[rowCount][1] = subexamTypeDr[ColumnName_examTypeId];
                e.Rows[rowCount][2] = subexamTypeDr[ColumnName_examTypeName];

                //加重改善

                double kajyu;

                //半角数字「0」～「9」、「.」（ピリオド）、「/」（スラッシュ）以外の文字を削除
                Regex rx = new Regex(@"[^0-9./]");
                //置換後の文字列:String型
                string resultStr = rx.Replace(subexamTypeDr[ColumnName_kajyu].ToString(), "");

                // 加重 becomes a factor: characters other than digits, '.' and '/' are stripped, and
                // text with exactly one '/' is a fraction. Examples: "×1/2" gives 0.5, "2倍" gives
                // 2, empty text gives 1 and "1/2/3" gives 1. Both sides of a fraction must then
                // parse, so "/2" throws.
                if (subexamTypeDr[ColumnName_kajyu].ToString().Contains("/"))
                {
                    String[] str = resultStr.Split('/');
                    if (str.Length == 2)
                    {
                        kajyu = (double.Parse(str[0]) / double.Parse(str[1]));
                    }
                    else
                    {
                        kajyu = 1;
                    }

                }
                else
                {
                    if (resultStr.Length == 0)
                    {
                        kajyu = 1;
                    }
                    else
                    {
                        kajyu = double.Parse(resultStr);
                    }
                }


                //テストの場合
                if (subexamTypeDr[ColumnName_testID].ToString() != "")
                {
                    // The subject must belong to the same parent and carry the stored テストID; a
                    // missing subject drops this row.
                    DataRow[] subExamRow = this.dataSet.Tables["tableName_exam"].AsEnumerable()
                     .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitId) })
                    .Select(r => new { r, idStr = r.row.Field<String>(ColumnName_id) })
                          .Where(r => r.r.unitIDstr == testId.ToString())
                          .Where(r => r.idStr == subexamTypeDr[ColumnName_testID].ToString())
                          .Select(r => r.r.row).ToArray();

                    if (subExamRow.Length == 0)
                    {
                        // RemoveAt drops the row just added and continue skips the increment, so
                        // rowCount still indexes the next row to be added.
                        e.Rows.RemoveAt(rowCount);
                        continue;
                    }
                    e.Rows[rowCount][3] = subExamRow[0][ColumnName_id];
                    e.Rows[rowCount][4] = subExamRow[0][ColumnName_examName];
                    e.Rows[rowCount][5] = "";
                    e.Rows[rowCount][6] = "";
                    e.Rows[rowCount][7] = subExamRow[0][ColumnName_examName];
                    // Example: subject 点数 100 with 加重 "1/2" gives 50.
                    e.Rows[rowCount][10] = double.Parse(subExamRow[0][ColumnName_point].ToString()) * kajyu;
                }
                //グループの場合
                else
                {

                    // A group is found only when both its ID list and its name equal those stored
                    // on the exam type row; otherwise this row is dropped.
                    DataRow[] subGroupRow = this.dataSet.Tables["tableName_subjectGroup"].AsEnumerable()
                    .Select(row => new { row, unitIDstr = row.Field<String>(ColumnName_unitId) })
                          .Select(r => new { r, subjectGroupIDstr = r.row.Field<String>(ColumnName_subjectGroupID) })
                          .Select(r => new { r, subjectGroupName = r.r.row.Field<String>(ColumnName_subjectGroupName) })
                          .Where(r => r.r.r.unitIDstr == testId.ToString())
                          .Where(r => r.r.subjectGroupIDstr == subexamTypeDr[ColumnName_subjectGroupID].ToString())
                          .Where(r => r.subjectGroupName == subexamTypeDr[ColumnName_subjectGroupName].ToString())
                          .Select(r => r.r.r.row).ToArray();

                    if (subGroupRow.Length == 0)
                    {
                        e.Rows.RemoveAt(rowCount);
                        continue;
                    }

                    e.Rows[rowCount][3] = "";
                    e.Rows[rowCount][4] = "";
                    e.Rows[rowCount][5] = subGroupRow[0][ColumnName_subjectGroupID];
                    e.Rows[rowCount][6] = subGroupRow[0][ColumnName_subjectGroupName];
                    e.Rows[rowCount][7] = subGroupRow[0][ColumnName_subjectGroupName];

                    if (subGroupRow[0][ColumnName_scoreChangeTypeStr()].ToString() == "True")
                    {
                        // When 選択数 contains 文, the point is built from fixed shares of the group
                        // point: half for 現 and a quarter each for 古 and 漢. Example: group point
                        // 200 with 現 and 古 in 選択数 gives 100 + 50 = 150, times 加重. The same branch
                        // appears for both score types.
                        if (subexamTypeDr[ColumnName_checkNum].ToString().Contains('文'))
                        {
                            double point = 0;
                            if (subexamTypeDr[ColumnName_checkNum].ToString().Contains('現'))
                            {
                                point = point + (double.Parse(subGroupRow[0][ColumnName_pointStr()].ToString()) / 2);
                            }
                            if (subexamTypeDr[ColumnName_checkNum].ToString().Contains('古'))
                            {
                                point = point + (double.Parse(subGroupRow[0][ColumnName_pointStr()].ToString()) / 4);
                            }
                            if (subexamTypeDr[ColumnName_checkNum].ToString().Contains('漢'))
                            {
                                point = point + (double.Parse(subGroupRow[0][ColumnName_pointStr()].ToString()) / 4);
                            }
                            e.Rows[rowCount][10] = point * kajyu;
                        }
                        else
                        {
                            // A summing group already holds the total, so only 加重 applies.
                            e.Rows[rowCount][10] = double.Parse(subGroupRow[0][ColumnName_pointStr()].ToString()) * kajyu;
                        }
                    }
                    else
                    {
                        if (subexamTypeDr[ColumnName_checkNum].ToString().Contains('文'))
                        {
                            double point = 0;
                            if (subexamTypeDr[ColumnName_checkNum].ToString().Contains('現'))
                            {
                                point = point + (double.Parse(subGroupRow[0][ColumnName_pointStr()].ToString()) / 2);
                            }
                            if (subexamTypeDr[ColumnName_checkNum].ToString().Contains('古'))
                            {
                                point = point + (double.Parse(subGroupRow[0][ColumnName_pointStr()].ToString()) / 4);
                            }
                            if (subexamTypeDr[ColumnName_checkNum].ToString().Contains('漢'))
                            {
                                point = point + (double.Parse(subGroupRow[0][ColumnName_pointStr()].ToString()) / 4);
                            }
                            e.Rows[rowCount][10] = point * kajyu;
                        }
                        else
                        {
                            // The group point here is the largest member mark, so it is multiplied
                            // by 選択数, which must be a number: 100 with 選択数 "2" and 加重 1 gives 200.
                            e.Rows[rowCount][10] = double.Parse(subGroupRow[0][ColumnName_pointStr()].ToString()) * double.Parse(subexamTypeDr[ColumnName_checkNum].ToString()) * kajyu;
                        }
                    }
                }

                // 選択数 and the raw 加重 text are copied unchanged; only 点数 holds the computed factor.
                e.Rows[rowCount][8] = subexamTypeDr[ColumnName_checkNum];
                e.Rows[rowCount][9] = subexamTypeDr[ColumnName_kajyu];
                rowCount++;

            }

            //既存のrowを削除
            foreach (var dr in sModels)
            {
                dr.Delete();
            }

            dataSet.Tables["tableName_examType"].Merge(e);
        }


        /// <summary>
        /// Rebuilds the output rows of the testId field without saving, though the subject refresh
        /// at the start saves when getKamokudt is used. Subject rows come first, then one row per
        /// distinct exam type in ascending numeric ID order. Subject rows of testId are replaced on
        /// the way, so their points are recomputed and every IsSelect flag becomes false.
        /// </summary>
        public void resetOutPutDt()
        {
            DataTable outPutPatternDt = dataSet.Tables["tableName_outPutPattern"].Clone();
            int rowCount = 0;
            DataTable kamokuDt = null;
            if (isSelfCheck)
            {
                kamokuDt = getSelfCheckKamokuDt(testId, null);
            }
            else
            {
                kamokuDt = getKamokudt(testId, null);
            }
            DataRow[] currentKamokuRows = kamokuDt.Select(ColumnName_unitIdStr() + "='" + testId.ToString() + "'");


            foreach (var kamokuDr in currentKamokuRows)
            {
                outPutPatternDt.Rows.Add();
                outPutPatternDt.Rows[rowCount][ColumnName_unitIdStr()] = this.testId;
                outPutPatternDt.Rows[rowCount][ColumnName_testIDStr()] = kamokuDr[ColumnName_idStr()];
                outPutPatternDt.Rows[rowCount][ColumnName_examTypeIdStr()] = "";


                // The group label is the name of the first group of testId whose ID list contains
                // this subject, or the subject's own name when none does.
                DataRow[] subjectGroupDr = this.dataSet.Tables["tableName_subjectGroup"].Select(ColumnName_unitIdStr() + "='" + testId.ToString() + "'");
                String groupName = "";
                foreach (var subjectGroupRow in subjectGroupDr)
                {
                    string[] dataunitIDs = subjectGroupRow[ColumnName_subjectGroupIDStr()].ToString().Split(',');

                    foreach (String id in dataunitIDs)
                    {
                        if (kamokuDr[ColumnName_id].ToString() == id)
                        {
                            groupName = subjectGroupRow[ColumnName_subjectGroupNameStr()].ToString();
                            break;
                        }
                    }
                    // groupName equals this group's name only when the inner loop just matched,
                    // since a match in an earlier group would already have ended this loop.
                    if (groupName == subjectGroupRow[ColumnName_subjectGroupNameStr()].ToString())
                    {
                        break;
                    }
                }
                if (groupName == "")
                {
                    groupName = kamokuDr[ColumnName_examNameStr()].ToString();
                }

                outPutPatternDt.Rows[rowCount][ColumnName_groupStr()] = groupName;
                outPutPatternDt.Rows[rowCount][ColumnName_subjectExamStr()] = kamokuDr[ColumnName_examNameStr()];
                // 満点 is a text column, so the subject's Double point is stored as its text.
                outPutPatternDt.Rows[rowCount][ColumnName_score] = kamokuDr[ColumnName_pointStr()];
                rowCount++;


            }

            DataTable subexamTypeDt;
            // Sorted so exam type output rows come in ascending numeric ID order.
            createExamTypeDtSortByExamTypeID(testId, out subexamTypeDt);

            ArrayList typeIdList = new ArrayList(subexamTypeDt.Rows.Count);

            //DataRow[]の格納に時間がかかったのでdataset走査に切り替え
            foreach (DataRow examTypeDr in subexamTypeDt.Rows)
            {
                // typeIdList records IDs already written, so an exam type with several rows yields
                // one output row.
                if (typeIdList.IndexOf(examTypeDr[ColumnName_examTypeIdStr()].ToString()) == -1)
                {
                    typeIdList.Add(examTypeDr[ColumnName_examTypeIdStr()].ToString());
                    outPutPatternDt.Rows.Add();
                    outPutPatternDt.Rows[rowCount][ColumnName_unitIdStr()] = this.testId;
                    outPutPatternDt.Rows[rowCount][ColumnName_testIDStr()] = "";
                    outPutPatternDt.Rows[rowCount][ColumnName_examTypeIdStr()] = examTypeDr[ColumnName_examTypeIdStr()];
                    // The label is the constant tableName_examType followed by the ID, so exam
                    // type 3 is labelled 受験型3.
                    outPutPatternDt.Rows[rowCount][ColumnName_groupStr()] = tableName_examType + examTypeDr[ColumnName_examTypeIdStr()]?.ToString();
                    outPutPatternDt.Rows[rowCount][ColumnName_subjectExamStr()] = examTypeDr[ColumnName_examTypeNameStr()];
                    double examTypePoint = 0;
                    // The exam type's full mark is the sum of 点数 over all its rows, e.g. rows of
                    // 200 and 150 give 350.
                    for (int i = 0; i < subexamTypeDt.Rows.Count; i++)
                    {
                        DataRow examDr = subexamTypeDt.Rows[i];
                        if (examDr[ColumnName_examTypeIdStr()].ToString() == examTypeDr[ColumnName_examTypeIdStr()].ToString())
                        {
                            examTypePoint = examTypePoint + double.Parse(examDr[ColumnName_pointStr()].ToString());
                        }
                    }
                    outPutPatternDt.Rows[rowCount][ColumnName_score] = examTypePoint;
                    rowCount++;
                }
            }

            //出力用テーブルの削除

            String tableName = "tableName_outPutPattern";
            // Old rows are marked deleted before the merge so the unit keeps a single set of
            // output rows.
            DataRow[] deleteOutputRow = dataSet.Tables[tableName].Select(ColumnName_unitIdStr() + "= '" + testId.ToString() + "'");

            foreach (var dr in deleteOutputRow)
            {
                dr.Delete();
            }
            dataSet.Tables[tableName].Merge(outPutPatternDt);

        }

        /// <summary>
        /// Rebuilds the past-exam rows of the testId field from every KeyDt row with DATAUNITTYPE
        /// '1', without saving. Each copy gets unitID set to testId, a checkCol carried over from
        /// an earlier checked row for the same DATAUNITID, and dateCol from the unit's startDate
        /// option.
        /// </summary>
        public void resetOldExam()
        {
            DataTable tempDt = new DataTable();
            DataRow examRow = null;


            DataRow[] examKeyRows = dataUnitEntity.KeyDt.Select("DATAUNITTYPE = '1'");
            // Copying values into a clone leaves KeyDt itself unchanged while the extra columns
            // are added to tempDt.
            tempDt = dataUnitEntity.KeyDt.Clone();

            for (int i = 0; i < examKeyRows.Length; i++)
            {
                examRow = tempDt.NewRow();
                for (int j = 0; j < examKeyRows[i].ItemArray.Length; j++)
                {
                    examRow[j] = examKeyRows[i][j];
                }
                tempDt.Rows.Add(examRow);
            }

            tempDt.Columns.Add(ColumnName_unitId, typeof(String));
            tempDt.Columns.Add("checkCol", typeof(Boolean));
            tempDt.Columns.Add("dateCol", typeof(String));

            DataRow[] OldRow = dataSet.Tables["tableName_oldExam"].Select(ColumnName_unitIdStr() + " = '" + testId.ToString() + "'");

            for (int i = 0; i < tempDt.Rows.Count; i++)
            {
                tempDt.Rows[i][ColumnName_unitId] = testId.ToString();

                for (int j = 0; j < OldRow.Length; j++)
                {
                    // checkCol becomes true only when an earlier row of this testId for the same
                    // unit was checked; comparing with true.ToString() matches "True" whether the
                    // column holds a Boolean or its text.
                    if (OldRow[j]["DATAUNITID"].ToString() == tempDt.Rows[i]["DATAUNITID"].ToString() && OldRow[j]["checkCol"].ToString() == true.ToString())
                    {
                        tempDt.Rows[i]["checkCol"] = true;
                        break;
                    }
                }
                // Columns added after the rows start out null, so unchecked rows need an explicit
                // false.
                if (tempDt.Rows[i]["checkCol"].ToString() != true.ToString())
                {
                    tempDt.Rows[i]["checkCol"] = false;
                }
                DataRow[] startDateOptionRows = dataUnitEntity.OptionDt.Select("DATAUNITOPTIONNAME = 'startDate'");

                for (int j2 = 0; j2 < startDateOptionRows.Length; j2++)
                {

                    // dateCol takes the DATAUNITOPTIONTYPE text of the first startDate row for the
                    // unit and stays null when there is none.
                    if (startDateOptionRows[j2]["DATAUNITID"].ToString() == tempDt.Rows[i]["DATAUNITID"].ToString())
                    {
                        tempDt.Rows[i]["dateCol"] = startDateOptionRows[j2]["DATAUNITOPTIONTYPE"].ToString();
                        break;
                    }
                }
            }
            // The old rows are selected again and marked deleted only after their checkCol values
            // were read above.
            DataRow[] deleteRow = dataSet.Tables["tableName_oldExam"].Select(ColumnName_unitIdStr() + " = '" + testId.ToString() + "'");
            for (int i = 0; i < deleteRow.Length; i++)
            {
                deleteRow[i].Delete();
            }
            // Merge with its default schema action adds KeyDt's columns missing from the stored
            // table, such as DATAUNITID.
            dataSet.Tables["tableName_oldExam"].Merge(tempDt);
        }


    }
}
