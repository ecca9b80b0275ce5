/*
 * Dialog that lists a copy of a table of exam types, each with a check column, and closes with
 * DialogResult true on OK. createTest then builds data for one exam unit. First it adds a subject
 * data unit for each requested name that is not yet a child of the exam, copying the exam's
 * numberType and number_digit options. Next, for each checked exam type not yet present, it copies
 * from mstsgM the master rows (unit id 0) for that type's subject groups and the type itself into
 * sgM. mstsgM is only read, while sgM receives the additions.
 */
using CommonXDAO;
using Definition;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataFolderIF;
using System.Data;
using CommonConfirmerIF;
using QuestionSettingIF;
using static MarkKun3.TestData;
using DataunitIF;
using CommonConfirmerUI;

namespace MarkKun3
{
    /// <summary>
    /// FormExamTypeSelect.xaml の相互作用ロジック
    /// </summary>
    public partial class FormExamTypeSelect : Window
    {
        subjectGroupMethodsUI mstsgM;

        /// <summary>
        /// Holds the edited copy, so the check state can be read after the dialog closes.
        /// </summary>
        public DataTable dt; 
        Definition.DataunitEntity dataunitEntity;
        private bool isCreateExam;
        private List<string> testList;
        public bool isTestCreate = false;
        public FormExamTypeSelect(subjectGroupMethodsUI mstsgM, DataunitEntity dataunitEntity, bool isCreateExam, DataTable dt, List<string> testList)
        {
            this.mstsgM = mstsgM;
            this.dataunitEntity = dataunitEntity;
            this.isCreateExam = isCreateExam;
            // Copying keeps check-box edits off the caller's table.
            this.dt = dt.Copy();
            this.testList = testList;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //リストビューをセットする
            lvwEPList.DataContext = dt;
            // Binding the DefaultView lets edits in the list write straight into the copied rows.
            lvwEPList.ItemsSource = dt.DefaultView;
        }

        private void OKbtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();

        }

        private void Cancelbtn_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult stays unset, so ShowDialog returns false.
            Close();
        }

        private static string EscapeFilterValue(string value)
        {
            // Doubles single quotes so a value can sit inside a quoted DataTable.Select literal,
            // e.g. O'Neil becomes O''Neil.
            return value == null ? null : value.Replace("'", "''");
        }

        public List<DataSet> createTest(subjectGroupMethodsUI sgM, long examUnitID, List<string> CreatKamoku)
        {
            List<DataSet> newTestList = new List<DataSet>();//つくったマーク模試のリスト

            // Fallback values used when the exam's option table has no numberType or number_digit
            // row.
            MainModel.numberType mem_num_type = MainModel.numberType.number ;
            string mem_number_digit = "";
            DataSet examDs = dataunitEntity.GetDataunitDs(examUnitID);
            // A null list makes every requested name count as new.
            List<string> childrenNameList = dataunitEntity.GetChildrenTest_SubjectValue(examUnitID);

            foreach (string createTestName in CreatKamoku)
            {
                if (childrenNameList == null || !childrenNameList.Contains(createTestName) == true)
                {
                    // Each requested name must have a master exam row with unit id 0; if none
                    // matches, sz[0] throws.
                    DataRow[] sz = mstsgM.dataSet.Tables["tableName_exam"].Select(
                        mstsgM.ColumnName_unitIdStr() + "= '0' AND " + mstsgM.ColumnName_examNameStr() + "= '" + EscapeFilterValue(createTestName) + "'");
                    string sType = sz[0][mstsgM.ColumnName_sheetNumStr()].ToString();
                    DataSet ds = dataunitEntity.GetDataunitDs(-1);

                    //科目のオプション情報を読み取る
                    foreach (DataRow dr in examDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                    {
                        // Option rows are name/value pairs; numberType is parsed as an int and
                        // cast to the enum, so a non-numeric value throws.
                        if ((string)dr[DataunitEntity.GetColumnName_OptionTable_OptionName()] == "numberType")
                        {
                            mem_num_type = (MainModel.numberType)int.Parse(dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                        }
                        else if ((string)dr[DataunitEntity.GetColumnName_OptionTable_OptionName()] == "number_digit")
                        {
                            mem_number_digit = dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                        }
                    }

                    // These options go to the new subject unit; the subject name is also stored
                    // under 科目.
                    Hashtable optionHash = new Hashtable();
                    optionHash.Add("startDate", DateTime.Now);
                    optionHash.Add("sheetType", sType);
                    optionHash.Add("numberType", (int)mem_num_type);
                    optionHash.Add("number_digit", mem_number_digit);
                    optionHash.Add("科目", createTestName);//科目と同様に入れておく

                    //DataSetを受け取る為のダミーフォルダを用意し該当ファイルを格納
                    MainModel.SetDatataTable(ref ds, examUnitID, EnumTestType.subject, createTestName, optionHash);
                    // Each DataSet is registered and then added to the returned list.
                    DataunitManager.AddDataunit(ds, ref dataunitEntity);

                    //ファイル登録
                    newTestList.Add(ds);

                }
            }

            // 科目グループ生成
            // 科目グループには科目Listと処理方法がある

            List<string> createKamoku = new List<string>();
            //選択科目
            foreach (DataRow row in dt.Rows)
            {
                // A checked Boolean cell gives "True"; DBNull gives an empty string and counts as
                // unchecked.
                if (row["checkCol"].ToString() == "True")
                {
                    createKamoku.Add(row[sgM.ColumnName_subjectExamStr()].ToString());
                }

            }
            sgM.getKamokudt(examUnitID, null);
            List<string> testNameList = sgM.getExamTypeNameList(examUnitID);
            List<string> groupNameList = sgM.getExamGroupList(examUnitID);

            foreach (string testName in createKamoku)
            {
                // Exam types the exam unit already has are skipped, so repeated calls add nothing
                // twice.
                if (!testNameList.Contains(testName))
                {
                    //科目リスト 
                    List<string> kamokuList = new List<string>();

                    // One exam type can match several master rows, each naming a subject group.
                    DataRow[] dataset = mstsgM.dataSet.Tables["tableName_examType"].Select(
                       mstsgM.ColumnName_unitIdStr() + "= '0' AND " + mstsgM.ColumnName_examTypeNameStr() + "= '" + EscapeFilterValue(testName) + "'");

                    foreach (DataRow dr in dataset)
                    {
                        string groupName = dr[mstsgM.ColumnName_subjectGroupNameStr()].ToString();

                        // Empty group names and groups already on the exam are skipped; adding to
                        // groupNameList below stops a group shared by several rows or types from
                        // being added twice.
                        if (groupName != "" && !groupNameList.Contains(groupName))
                        {
                            kamokuList = mstsgM.getExamGroupKamokuList(0, groupName);
                            DataRow[] sz = mstsgM.dataSet.Tables["tableName_subjectGroup"].Select(
                            mstsgM.ColumnName_unitIdStr() + "= '0' AND " + mstsgM.ColumnName_subjectGroupNameStr() + "= '" + EscapeFilterValue(groupName) + "'");
                            // A group is added only if its master subjectGroup row exists, and
                            // that row's score change type is copied with it.
                            if (sz.Length != 0)
                            {
                                sgM.addGroup(examUnitID, kamokuList, groupName, sz[0][mstsgM.ColumnName_scoreChangeTypeStr()].ToString());
                                groupNameList.Add(groupName); //生成した科目名を追加
                            }
                        }
                    }

                    // Every matched master row is passed, including rows whose group was skipped.
                    sgM.addExamType(examUnitID, dataset);//指定模試に科目を追加する
                }
            }

            // Only the new subject DataSets are returned; added groups and exam types are not in
            // the list.
            return newTestList;


        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }



    }
}
