/*
 * Edits the exam types of one test. Each type is a numbered group shown as "受験型N", with a name and
 * a list of subjects and subject groups; each entry carries a selection count, a weight and a
 * computed score. On load, every row for the test is copied into examDataTable, and the rows of
 * the selected type are copied again into dispTable, which the lower list shows and the buttons
 * edit. After each edit, UpdatelvwEPList deletes that type's rows from examDataTable and merges
 * dispTable back in. examtypeDict and the cmbTypeList items hold the same type numbers and must be
 * changed together. Register validates every type, replaces the test's rows in the sgM data set
 * with examDataTable and saves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Text.RegularExpressions;

using Definition;
using CommonConfirmerUI;
using ScoringResultUI;
using ReadSheetSorter;

namespace MarkKun3
{
    /// <summary>
    /// FormExamTypeSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class FormExamTypeSetting : Window
    {
        /// <summary>
        /// Supplies OptionDt, which UpdatecmbSelectCount searches to decide whether a subject group
        /// offers the 国語 part choices.
        /// </summary>
        private DataunitEntity dataUnitEntity;

        /// <summary>
        /// Owns the data set and the column-name helpers used by every filter and row write in this
        /// window.
        /// </summary>
        private subjectGroupMethodsUI sgM;

        /// <summary>
        /// Unit id used to filter the data set tables, and written into column 0 of every new
        /// exam-type row.
        /// </summary>
        private long testId;

        /// <summary>
        /// Working copy of all exam-type rows for this test, across every type. It is written to
        /// the data set only by btnRegist_Click.
        /// </summary>
        private DataTable examDataTable;

        /// <summary>
        /// Rows of the currently selected type only, copied out of examDataTable. It is the source
        /// for lvwEPList and the target of add, delete and reorder.
        /// </summary>
        private DataTable dispTable;

        /// <summary>
        /// 管理データ用の辞書
        /// </summary>
        private Dictionary<int, string> examtypeDict;

        /// <summary>
        /// Chooses which table feeds the subject list in updateWindow.
        /// </summary>
        private bool isSelfCheck;

        public FormExamTypeSetting(DataunitEntity dataUnitEntity, subjectGroupMethodsUI sgM, long testId, bool isSelfCheck)
        {
            // The constructor only stores its arguments. All data loading waits for the Loaded
            // event, once the controls exist.
            this.dataUnitEntity = dataUnitEntity;
            this.sgM = sgM;
            this.testId = testId;
            this.isSelfCheck = isSelfCheck;
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written back on cancel, because all edits live in examDataTable and
            // dispTable until Register merges them into the data set.
            this.Close();
        }

        private void createExamTypeDict(DataTable examDt)
        {
            // Keys come from column 1 (type number) and values from column 2 (type name). A type
            // spread over several rows keeps the name of its first row; later rows with the same
            // number are skipped.
            examtypeDict = new Dictionary<int, string>();
            foreach (DataRow examRow in examDt.Rows)
            {
                // int.Parse throws if column 1 is empty or not a whole number.
                int key = int.Parse(examRow[1].ToString());
                if (!examtypeDict.ContainsKey(key))
                {
                    examtypeDict.Add(key, examRow[2].ToString());
                }


            }
        }

        /// <summary>
        /// ウィンドウが開いたときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormExamTypeSetting1_Loaded(object sender, RoutedEventArgs e)
        {

            
            // examDataTable is filled through the out parameter before anything else, since the
            // dictionary, the combo box and dispTable are all built from it.
            this.sgM.createExamTypeDtSortByExamTypeID(this.testId,out this.examDataTable);

            createExamTypeDict(examDataTable);

            sgM.getKamokudt(testId, null);

            // The dictionary keys come back in no set order, so they are sorted to give the combo
            // box ascending items, for example 1, 2, 4 shown as 受験型1, 受験型2, 受験型4.
            List<int> typeNumList = getExamTypeNumList(examtypeDict);
            typeNumList.Sort();
            for(int i=0; i < typeNumList.Count;i++)
            {
                this.cmbTypeList.Items.Add("受験型" + typeNumList[i]);
            }
            // With no types yet, no item is selected here; the first later call to
            // getSelectIndexNum then creates type 1.
            if (cmbTypeList.Items.Count > 0)
            {
                // SelectedIndex is set before dispTable exists, so setWindow is not run from this
                // selection; dispTable is built here instead.
                this.cmbTypeList.SelectedIndex = 0;
                int targetNum = typeNumList[0];

                // The filter quotes the number, for example "<type id column>= '2'", so only rows
                // of the first type are copied.
                var filterRows = this.examDataTable.Select(sgM.ColumnName_examTypeIdStr() + "= '" + targetNum + "'");
                DataTable dispTable = this.examDataTable.Clone();
                foreach (var row in filterRows)
                {
                    dispTable.ImportRow(row);
                }

                this.dispTable = dispTable;
                // The name comes from the first copied row of the type, and
                // tbxTypeName_TextChanged then writes it back into every row of dispTable.
                this.tbxTypeName.Text = dispTable.Rows[0][sgM.ColumnName_examTypeNameStr()].ToString();

            }


            updateWindow();


        }

        /// <summary>
        /// ウィンドウを更新
        /// </summary>
        private void updateWindow()
        {
            // Rebuilds both source lists and all dependent controls. It is called on load and
            // after each add, so the weight and count combos reset each time.
            DataTable kamokuDt = null;
            if (this.isSelfCheck)
            {
                kamokuDt = sgM.getSelfCheckKamokuDt(this.testId, null);
            }
            else
            {
                kamokuDt = sgM.setTestDataTable(this.testId);
            }
            
            // DataContext is set as well as ItemsSource because btnAddSubject_Click reads the
            // table back from DataContext and indexes it by SelectedIndex.
            this.lvwSubjectList.DataContext = kamokuDt;
            this.lvwSubjectList.ItemsSource = kamokuDt.DefaultView;
            this.lvwSubjectList.UpdateLayout();


            // Subject groups are filtered to this test through dtFilter, which returns a detached
            // copy, so this list never changes the data set.
            var dt = dtFilter("tableName_subjectGroup");
            this.lvwSGList.DataContext = dt;
            this.lvwSGList.ItemsSource = dt.DefaultView;
            this.lvwSGList.UpdateLayout();

            // The order matters: the exam-pattern list is refreshed first, then the count combo,
            // which reads the current selections of both source lists.
            UpdatelvwEPList();
            UpdatecmbSelectCount();
            UpdatecmbWeightScore();


            return;
        }

        /// <summary>
        /// 回答科目数コンボボックスを更新する。
        /// </summary>
        private void UpdatecmbSelectCount()
        {
            // The choices depend on which source list has a selection. The two lists are kept
            // mutually exclusive by their SelectionChanged handlers, so only one branch below
            // normally applies.
            this.cmbSelectCount.Items.Clear();
            if (this.lvwSubjectList.SelectedItems.Count != 0)
            {
                this.cmbSelectCount.Items.Add("必須");
            }
            
            if (this.lvwSGList.SelectedItems.Count != 0)
            {
                // A fresh dtFilter copy is indexed by lvwSGList.SelectedIndex. This works because
                // it is built by the same filter as the list's own source, so the rows are in the
                // same order.
                DataTable dt = dtFilter("tableName_subjectGroup");

                int tmpIndex = this.lvwSGList.SelectedIndex;
                var tmpRow = dt.Rows[tmpIndex];
                string subjectGroupId = tmpRow[sgM.ColumnName_subjectGroupIDStr()].ToString();
                // A group id may list several ids separated by commas. The number of parts is the
                // group's subject count; for example "3,5,7" gives 3.
                var splitSubjectGroupId = subjectGroupId.Split(',');
                int splitCount = splitSubjectGroupId.Length;
                if (splitCount == 1)
                {
                    // A single-id group whose option table holds exactly one 科目/国語 entry offers
                    // the six part combinations instead of numbers. The early return leaves no
                    // item selected in that case.
                    var kokugoOpts = dataUnitEntity.OptionDt.Select("DATAUNITID =" + subjectGroupId + " AND DATAUNITOPTIONNAME = '科目' AND DATAUNITOPTIONTYPE = '国語'");
                    if (kokugoOpts.Length == 1)
                    {
                        this.cmbSelectCount.Items.Add("現代文");
                        this.cmbSelectCount.Items.Add("古文");
                        this.cmbSelectCount.Items.Add("漢文");
                        this.cmbSelectCount.Items.Add("現代文+古文");
                        this.cmbSelectCount.Items.Add("現代文+漢文");
                        this.cmbSelectCount.Items.Add("古文+漢文");
                        return;
                    }
                }


                // When the group's score-change flag is True, only the full count is offered:
                // "3,5,7" gives just 3. Otherwise every count from 1 up is offered: 1, 2 and 3.
                if (bool.Parse(dt.Rows[this.lvwSGList.SelectedIndex][this.sgM.ColumnName_scoreChangeTypeStr()].ToString()))
                {
                    this.cmbSelectCount.Items.Add(splitCount);

                }
                else
                {
                    for (int i = 1; i <= splitCount; i++)
                    {

                        cmbSelectCount.Items.Add(i);
                    }
                }

            }


            // Selects the first choice, so an added entry has a count text without the user
            // touching the combo.
            this.cmbSelectCount.SelectedIndex = 0;
        }

        private void UpdatecmbWeightScore()
        {
            // These are preset weights only. btnAddSubject_Click parses whatever text the combo
            // holds, so typed values such as "3/4" also work.
            this.cmbWeightScore.Items.Clear();
            this.cmbWeightScore.Items.Add("1");
            this.cmbWeightScore.Items.Add("2");
            this.cmbWeightScore.Items.Add("1/2");
            this.cmbWeightScore.Items.Add("2/3");
            this.cmbWeightScore.Items.Add("0.1");
            this.cmbWeightScore.Items.Add("0.25");
            this.cmbWeightScore.Text = "1";
            this.cmbWeightScore.SelectedIndex = 0;

            return;
        }

        /// <summary>
        /// 追加ボタンのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddSubject_Click(object sender, RoutedEventArgs e)
        {
            // wPoint is the multiplier parsed from the weight text, and it defaults to 1. Both
            // blocks below can run in one click only if both lists had a selection.
            double wPoint = 1;
            int targetExamTypeId = getSelectIndexNum();
            if(lvwSubjectList.SelectedItems.Count !=0)
            {

                // The selected row is read by index from the table behind the list, so the list
                // must show that table unsorted and unfiltered.
                var tmpTable = (DataTable)this.lvwSubjectList.DataContext;
     
                int tmpIndex = this.lvwSubjectList.SelectedIndex;    
                var tmpRow = tmpTable.Rows[tmpIndex];
                string subjectId = tmpRow[sgM.ColumnName_idStr()].ToString();
                //既に追加済みかどうか判定
                foreach (DataRow dr in this.dispTable.Rows)
                {
                    // A subject counts as already added when a live row's テストID equals the subject
                    // id. Select-free iteration of Rows would also see deleted rows, but Deleted
                    // rows cannot be read this way, so this check assumes none are present.
                    if (dr["テストID"].ToString() == subjectId)
                    {
                        MessageBox.Show("既に同一テストが登録されています。", this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }


                // Columns are filled by position, so this code depends on dispTable's column
                // order: test id, type number, type name, subject id, subject name, two group
                // columns left empty, display name, count text, weight text, score.
                DataRow newRow = this.dispTable.NewRow();
                int incId = 0;
                newRow[incId] = this.testId;
                incId++;
                newRow[incId] = targetExamTypeId;
                incId++;
                newRow[incId] = this.tbxTypeName.Text;
                incId++;
                newRow[incId] = tmpRow[sgM.ColumnName_idStr()];
                incId++;
                newRow[incId] = tmpRow[sgM.ColumnName_examNameStr()];
                incId++;
                newRow[incId] = "";
                incId++;
                newRow[incId] = "";
                incId++;
                newRow[incId] = tmpRow[sgM.ColumnName_examNameStr()];
                incId++;
                newRow[incId] = this.cmbSelectCount.Text;
                incId++;
                newRow[incId] = this.cmbWeightScore.Text;

                // Everything except digits, '.' and '/' is stripped before parsing. For example
                // "2/3" splits into 2 and 3, giving 0.666…, and "1/2" gives 0.5.
                Regex r = new Regex(@"[^0-9./]");
                string result = r.Replace(this.cmbWeightScore.Text, "");
                if (this.cmbWeightScore.Text.Contains("/"))
                {
                    string[] splitStrArray = result.Split('/');
                    double num, den;
                    // A fraction needs exactly two numeric parts. "1/2/3" or "/2" fall back to a
                    // weight of 1.
                    if (splitStrArray.Length == 2 && double.TryParse(splitStrArray[0], out num) && double.TryParse(splitStrArray[1], out den))
                    {
                        wPoint = (num / den);
                    }
                    else
                    {
                        //なんかおかしな文字列が記入されている場合は1とする。
                        wPoint = 1;
                    }
                }
                else if (result.Length == 0)
                {
                    //なんかおかしな文字列が記入されている場合は1とする。　例えば漢字の「二」とかを入れられた場合を想定
                    wPoint = 1;
                }
                else
                {
                    // Anything left that is not a valid number, such as "1.2.3", is taken
                    // as 1.
                    if (!double.TryParse(result, out wPoint))
                    {
                        wPoint = 1;
                    }

                }

                incId++;
                // A subject's score is its point times the weight. For example, point 100 with
                // weight "1/2" gives 50.
                newRow[incId] = double.Parse(tmpRow[sgM.ColumnName_pointStr()].ToString()) * wPoint;
                incId++;

                this.dispTable.Rows.Add(newRow);
            
            
            }

            // Group entries fill the same columns as subject entries, but leave the subject id and
            // name empty and set the group id and name instead.
            if(lvwSGList.SelectedItems.Count != 0)
            {
                
                
                

                int tmpIndex = this.lvwSGList.SelectedIndex;
                var tmpTable = (DataTable)this.lvwSGList.DataContext;
                var tmpRow = tmpTable.Rows[tmpIndex];
                string subjectGroupId = tmpRow[sgM.ColumnName_subjectGroupIDStr()].ToString();

                //既に追加済みかどうか判定
                foreach (DataRow dr in this.dispTable.Rows)
                {
					// A group is a duplicate only if both its id and its name match a row already
					// in this type.
					if(dr["教科グループID"].ToString() == subjectGroupId && dr["教科グループ名"].ToString()== tmpRow["教科グループ名"].ToString())
					{
                        MessageBox.Show("既に同一教科グループが登録されています。", this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                DataRow newRow = this.dispTable.NewRow();
                int incId = 0;
                newRow[incId] = this.testId;
                incId++;
                newRow[incId] = targetExamTypeId;
                incId++;
                newRow[incId] = this.tbxTypeName.Text;
                incId++;
                newRow[incId] = "";
                incId++;
                newRow[incId] = "";
                incId++;
                // The group's values are read again from tmpTable by index instead of tmpRow, but
                // they point to the same row.
                newRow[incId] = tmpTable.Rows[tmpIndex][sgM.ColumnName_subjectGroupIDStr()];
                incId++;
                newRow[incId] = tmpTable.Rows[tmpIndex][sgM.ColumnName_subjectGroupNameStr()];
                incId++;
                newRow[incId] = tmpTable.Rows[tmpIndex][sgM.ColumnName_subjectGroupNameStr()];
                incId++;
                newRow[incId] = this.cmbSelectCount.Text;
                incId++;
                newRow[incId] = this.cmbWeightScore.Text;

                // Same weight parsing as for subjects: "2/3" gives 0.666…, and text with no digits
                // gives 1.
                Regex r = new Regex(@"[^0-9./]");
                string result = r.Replace(this.cmbWeightScore.Text, "");
                if (this.cmbWeightScore.Text.Contains("/"))
                {
                    string[] splitStrArray = result.Split('/');
                    double num, den;
                    if (splitStrArray.Length == 2 && double.TryParse(splitStrArray[0], out num) && double.TryParse(splitStrArray[1], out den))
                    {
                        wPoint = (num / den);
                    }
                    else
                    {
                        //なんかおかしな文字列が記入されている場合は1とする。
                        wPoint = 1;
                    }
                }
                else if(result.Length == 0)
                {
                    //なんかおかしな文字列が記入されている場合は1とする。　例えば漢字の「二」とかを入れられた場合を想定
                    wPoint = 1;
                }
                else
                {
                    if (!double.TryParse(result, out wPoint))
                    {
                        wPoint = 1;
                    }

                }

                incId++;

                //教科に得点の異なる科目タイプがあるかどうか。
                if (tmpTable.Rows[tmpIndex][sgM.ColumnName_scoreChangeTypeStr()].ToString() == "True")
                {
                    // A count text containing '文' is one of the six 国語 choices. The score is built
                    // from fixed shares of the group point: 現代文 1/2, 古文 1/4, 漢文 1/4. For example,
                    // point 200 with "現代文+古文" gives 100 + 50 = 150, then times the weight.
                    if (this.cmbSelectCount.Text.Contains('文'))
                    {
                        double tmpPoint = 0;

                        if (this.cmbSelectCount.Text.Contains('現'))
                        {
                            tmpPoint += double.Parse(tmpTable.Rows[tmpIndex][sgM.ColumnName_pointStr()].ToString()) * (1.0 / 2.0);
                        }
                        if (this.cmbSelectCount.Text.Contains('古'))
                        {
                            tmpPoint += double.Parse(tmpTable.Rows[tmpIndex][sgM.ColumnName_pointStr()].ToString()) * (1.0 / 4.0);
                        }
                        if (this.cmbSelectCount.Text.Contains('漢'))
                        {
                            tmpPoint += double.Parse(tmpTable.Rows[tmpIndex][sgM.ColumnName_pointStr()].ToString()) * (1.0 / 4.0);

                        }
                        newRow[incId] = tmpPoint * wPoint;
                    }
                    else
                    {
                        // A group with the score-change flag takes its full point regardless of
                        // the count, since the count combo offered only the total number of
                        // subjects.
                        newRow[incId] = double.Parse(tmpTable.Rows[tmpIndex][sgM.ColumnName_pointStr()].ToString()) * wPoint;

                    }

                }
                else
                {
                    if (this.cmbSelectCount.Text.Contains('文'))
                    {
                        double tmpPoint = 0;

                        if (this.cmbSelectCount.Text.Contains('現'))
                        {
                            tmpPoint += double.Parse(tmpTable.Rows[tmpIndex][sgM.ColumnName_pointStr()].ToString()) * (1.0 / 2.0);
                        }
                        if (this.cmbSelectCount.Text.Contains('古'))
                        {
                            tmpPoint += double.Parse(tmpTable.Rows[tmpIndex][sgM.ColumnName_pointStr()].ToString()) * (1.0 / 4.0);
                        }
                        if (this.cmbSelectCount.Text.Contains('漢'))
                        {
                            tmpPoint += double.Parse(tmpTable.Rows[tmpIndex][sgM.ColumnName_pointStr()].ToString()) * (1.0 / 4.0);

                        }
                        newRow[incId] = tmpPoint * wPoint;
                    }
                    else
                    {

                        // Otherwise the point counts once per chosen subject. For example, point
                        // 100 with count "2" and weight "0.25" gives 50. The count text must parse
                        // as a number here.
                        newRow[incId] = double.Parse(tmpTable.Rows[tmpIndex][sgM.ColumnName_pointStr()].ToString()) * double.Parse(this.cmbSelectCount.Text) * wPoint;


                    }


                }

                incId++;

                this.dispTable.Rows.Add(newRow);
            
            }

            // Rebuilding the window refreshes lvwEPList, which merges the new row into
            // examDataTable, and resets the count and weight combos.
            updateWindow();


            

            return;
        }

        private void lvwSubjectList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a subject clears the group selection so that Add and the count combo see
            // only one source. The SelectionChanged raised by the clear then rebuilds the count
            // combo again.
            if (e.AddedItems.Count > 0)
            {
                this.lvwSGList.UnselectAll();
            }
            this.UpdatecmbSelectCount();
        }

        private void lvwSGList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mirror of the subject list handler. Only additions clear the other list, so the
            // UnselectAll raised by the other handler does not start a loop.
            if (e.AddedItems.Count > 0)
            {
                lvwSubjectList.UnselectAll();
            }
            this.UpdatecmbSelectCount();
        }


        /// <summary>
        /// 削除ボタンを押したときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lvwEPList.SelectedItems.Count != 0)
            {
                // Delete marks the row, and UpdatelvwEPList then merges that state into
                // examDataTable. The selected item is the row's view, since deleted rows stay in dispTable.Rows.
                ((DataRowView)lvwEPList.SelectedItem).Row.Delete();


                // UpdatelvwEPList also recomputes the total score, which skips the deleted row.
                this.UpdatelvwEPList();

            }

            return;
        }

        /// <summary>
        /// ExamPaternList上に表示されているデータを上方向にひとつ繰り上げるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            //指定した科目を一つ前の順位に上げます。
            if (lvwEPList.SelectedIndex != -1)
            {
                // The list's selected index is used as a position in dispTable.Rows; sgM.changeRow
                // is passed the row and the direction text "up".
                DataRow[] changedData = new DataRow[2];
                changedData[0] = this.dispTable.Rows[this.lvwEPList.SelectedIndex];

                this.sgM.changeRow(dispTable, changedData[0], "up");
                // The reordered dispTable is merged back into examDataTable and shown again.
                this.UpdatelvwEPList();
            }


            return;
        }

        /// <summary>
        /// ExamPaternList上に表示されているデータを下方向にひとつ繰り下げるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            //指定した科目を一つ後の順位に下げます。
            if (this.lvwEPList.SelectedIndex != -1)
            {
                DataRow[] changedData = new DataRow[2];
                // Same as btnUp_Click, but with the direction text "down".
                changedData[0] = dispTable.Rows[this.lvwEPList.SelectedIndex];

                this.sgM.changeRow(dispTable, changedData[0], "down");
                this.UpdatelvwEPList();
            }
            return;
        }

        /// <summary>
        /// Reads type numbers back from combo items by stripping the "受験型" prefix. For example,
        /// "受験型12" gives 12.
        /// </summary>
        private List<int> getExamTypeNumList(ComboBox comboBox)
        {
            List<int> exTypeNumIntList = new List<int>();
            for(int i=0;i < comboBox.Items.Count;i++)
            {
                var tmpNumStr = comboBox.Items[i].ToString().Replace("受験型", "");
                exTypeNumIntList.Add(int.Parse(tmpNumStr));
            }

            return exTypeNumIntList;
        }
        private List<int> getExamTypeNumList(DataTable examDt)
        {
            // Collects the distinct values of column 1 in row order, without sorting.
            List<int> exTypeNumIntList = new List<int>();
            for (int i = 0; i < examDt.Rows.Count; i++)
            {
                var tmpRow =  examDt.Rows[i];
                var tmpNumStr =tmpRow[1].ToString();
                int typeNum = int.Parse(tmpNumStr);
                if (!exTypeNumIntList.Contains(typeNum))
                {
                    exTypeNumIntList.Add(int.Parse(tmpNumStr));
                }
            }

            return exTypeNumIntList;
        }

        private List<int> getExamTypeNumList(Dictionary<int,string> examTypeDict)
        {
            // Returns the dictionary keys in the dictionary's own order. Every caller sorts the
            // result before using positions from it.
            List<int> exTypeNumIntList = new List<int>();
            foreach(var examTypeKey in examTypeDict.Keys)
            {

                exTypeNumIntList.Add(examTypeKey);
            }

            return exTypeNumIntList;
        }

        /// <summary>
        /// False while the code itself changes the type combo or the name box, so that
        /// cmbTypeList_SelectionChanged and tbxTypeName_TextChanged skip their work. Each caller
        /// that clears it sets it back to true.
        /// </summary>
        private bool hasUserHandle = true;

        /// <summary>
        /// 受験型追加操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddType_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared first: otherwise clearing the name box would rename the previous
            // type's rows, and selecting the new item would run setWindow.
            this.hasUserHandle = false;

            // Picks the smallest unused positive number. For example, with types 1, 2 and 4 it
            // picks 3, which sorts to position 2 and is inserted there in the combo.
            int addingTypeNum = 1;
            while (this.examtypeDict.ContainsKey(addingTypeNum) == true)
            {
                addingTypeNum++;
            }

            this.tbxTypeName.Text = "";
            this.examtypeDict.Add(addingTypeNum, "");
            List<int> typeNumList = getExamTypeNumList(examtypeDict);
            typeNumList.Sort();

            var typeLocation = typeNumList.IndexOf(addingTypeNum);

            this.cmbTypeList.Items.Insert(typeLocation, "受験型" + addingTypeNum);
            this.cmbTypeList.SelectedIndex = typeLocation;

            // Clear drops the old type's rows from dispTable only. Those rows stay in
            // examDataTable because dispTable holds copies, so the new type starts with an empty
            // list.
            if(this.dispTable != null)
            {
                this.dispTable.Clear();

            }

            this.hasUserHandle = true;

        }

        /// <summary>
        /// ExampaternList上に表示されている物をアップデートする
        /// </summary>
        private void UpdatelvwEPList()
        {
            // Merges the edited type back into the full table. It first deletes all of that type's
            // rows in examDataTable, then merges dispTable, so rows removed or reordered in
            // dispTable do not survive as stale copies.
            int targetInt = this.getSelectIndexNum();
            if(targetInt == 0)
            {
                return;
            }
            var filterRows = examDataTable.Select(sgM.ColumnName_examTypeIdStr() + "= '" + targetInt + "'");
            foreach (var row in filterRows)
            {
                row.Delete();
            }
            examDataTable.Merge(dispTable);

            // Rebinding the list after each merge keeps lvwEPList on the current dispTable object,
            // which setWindow and btnDeleteType_Click replace.
            this.lvwEPList.DataContext = this.dispTable;
            this.lvwEPList.ItemsSource = dispTable.DefaultView;
            this.lvwEPList.UpdateLayout();
            double totalScore = 0;
            for (int i = 0; i < dispTable.Rows.Count; i++)
            {
                // Deleted rows stay in Rows until changes are accepted, and reading their fields
                // throws, so they are skipped.
                if (dispTable.Rows[i].RowState == DataRowState.Deleted)
                {
                    continue;
                }
                // The total is the sum of the 点数 column. For example, rows scoring 100, 50 and 150
                // show 300.
                totalScore += double.Parse(dispTable.Rows[i]["点数"].ToString());
            }

            this.lblScore.Content = totalScore.ToString();
            return;

        }

        /// <summary>
        /// 受験型名変更操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxTypeName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs only when the user edits the name of a loaded type. The trimmed name is written
            // into every live row of the type and into examtypeDict, which btnRegist_Click checks.
            if (this.dispTable != null && this.hasUserHandle == true)
            {
                string newTypeName = this.tbxTypeName.Text.Trim();
                int typeNum = this.getSelectIndexNum();
                for (int i = 0; i < this.dispTable.Rows.Count; i++)
                {
                    if (this.dispTable.Rows[i].RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    this.dispTable.Rows[i][sgM.ColumnName_examTypeNameStr()] = newTypeName;
                }
                this.examtypeDict[typeNum] = newTypeName;
                // The rename is flushed into examDataTable immediately, so switching types keeps
                // it.
                this.UpdatelvwEPList();

            }

        }


        /// <summary>
        /// 指定したテーブルを現在のテストIDでフィルタリングする。
        /// </summary>
        /// <param name="tblName"></param>
        /// <returns></returns>
        private DataTable dtFilter(string tblName)
        {
            // The filter compares the unit id column with this test's id as quoted text, for
            // example "<unit id column>= '42'".
            var filterRows = this.sgM.dataSet.Tables[tblName].Select(sgM.ColumnName_unitIdStr() + "= '" + this.testId + "'");
            // Clone copies only the schema. ImportRow then copies each matching row, so the
            // returned table is detached from the data set.
            DataTable filterTable = this.sgM.dataSet.Tables[tblName].Clone();
            foreach (var row in filterRows)
            {
                filterTable.ImportRow(row);
            }

            return filterTable;
        }

        /// <summary>
        /// 設定画面登録時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRegist_Click(object sender, RoutedEventArgs e)
        {
            //登録時 受験型名が記入されていない場合はエラー
            foreach(int key in this.examtypeDict.Keys)
            {
                // Each type needs a non-empty name, at least one entry in examDataTable, and a
                // name that no other type uses. The first failure shows a warning and stops the
                // registration.
                string typeName = this.examtypeDict[key];
                if(string.IsNullOrEmpty(typeName))
                {
                    MessageBox.Show("受験型" + key + "の受験型名称が未入力です。" + Environment.NewLine + "登録できません。", this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Select skips rows marked as deleted, so a type whose entries were all deleted
                // counts as empty.
                var targetRows = this.examDataTable.Select(sgM.ColumnName_examTypeIdStr() + "= '" + key + "'");
                if (targetRows.Length == 0)
                {
                    MessageBox.Show("受験型" + key + "に科目、教科グループが設定されていません。" + Environment.NewLine + "登録できません。", this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;

                }

                // Every other type is compared with the current one. The message names the other
                // type, the one holding the same name.
                foreach (int checkKey in this.examtypeDict.Keys)
                {
                    if (key != checkKey && typeName == this.examtypeDict[checkKey])
                    {
                        MessageBox.Show("受験型" + checkKey + "の受験型名は既に登録されています。" + Environment.NewLine + "登録できません。", this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
            }

            var tableName = "tableName_examType";

            // All existing exam-type rows of this test are marked deleted in the data set, so the
            // merge below replaces them rather than adding to them.
            var filterRows = this.sgM.dataSet.Tables[tableName].Select(sgM.ColumnName_unitIdStr() + "= '" + this.testId + "'");
            foreach (var row in filterRows)
            {
                row.Delete();
            }


            //ExamPaternListをDBにExamTypeをつける
            this.UpdatelvwEPList();

            // The merge also brings in examDataTable's deleted rows, which Select above would not
            // have returned.
            this.sgM.dataSet.Tables[tableName].Merge(this.examDataTable);

            // Only after the merged table is in place does sgM reset its output table and write
            // the data set to XML; the window then closes.
            this.sgM.resetOutPutDt();

            this.sgM.saveXml();
            this.Close();

            return;
        }

        /// <summary>
        /// 受験型一件削除操作。
        /// 現在選択されている受験型に対して削除操作を行う。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDeleteType_Click(object sender, RoutedEventArgs e)
        {
            // The flag stops the combo changes below from running setWindow while the tables are
            // being rebuilt.
            this.hasUserHandle = false;

            int typeId = this.getSelectIndexNum();

            if(typeId == 0)
            {
                return;
            }

            // Output-pattern rows for this test and type are deleted straight in sgM's data set.
            // They are not staged like exam-type rows, so cancelling afterwards keeps this
            // deletion in that data set.
            var deleteFilterRows = this.sgM.dataSet.Tables["tableName_outPutPattern"].Select(sgM.ColumnName_unitIdStr() + "= '" + this.testId + "'" 
                + " AND " + sgM.ColumnName_examTypeIdStr() + " = '" + typeId + "'");

            foreach (var row in deleteFilterRows)
            {
                row.Delete();
            }


            // The type's own rows are deleted from the working table only. They reach the data set
            // at registration.
            var filterRows = this.examDataTable.Select(this.sgM.ColumnName_examTypeIdStr() +" = '" + typeId + "'");                


            foreach (var row in filterRows)
            {
                row.Delete();
            }

          

            // Removing the selected item leaves the combo with no selection, which is why the
            // index is reset below.
            this.cmbTypeList.Items.Remove("受験型" + typeId);
            this.examtypeDict.Remove(typeId);




            // With types left, the first one is selected and its rows are copied into a new
            // dispTable. Its name is shown when it has at least one row.
            if (this.cmbTypeList.Items.Count > 0)
            {
                if (this.cmbTypeList.SelectedIndex < 0)
                {
                    this.cmbTypeList.SelectedIndex = 0;

                }
                //現在選択インデックスの受験型データを一時テーブルに持ってくる。
                int currentIndex = this.getSelectIndexNum();

              

                var filterRowsByType = this.examDataTable.Select(sgM.ColumnName_examTypeIdStr() + "= '" + currentIndex + "'");
                DataTable dispTable = this.examDataTable.Clone();
                foreach (var row in filterRowsByType)
                {
                    dispTable.ImportRow(row);
                }

                if (dispTable.Rows.Count > 0)
                {
                    this.tbxTypeName.Text = dispTable.Rows[0][sgM.ColumnName_examTypeNameStr()].ToString();

                }

                this.dispTable = dispTable;

            }
            else
            {
                // With no types left, dispTable becomes an empty copy of the schema.
                // UpdatelvwEPList then calls getSelectIndexNum with no selection, which recreates
                // an empty type 1.
                this.dispTable = this.examDataTable.Clone();
            }


            // Done while the flag is still false, so the name shown above does not trigger a
            // second rename and flush.
            UpdatelvwEPList();

            this.hasUserHandle = true;


        }

        /// <summary>
        /// 受験型コンボボックスのドロップダウンを閉じた時の動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbTypeList_DropDownClosed(object sender, EventArgs e)
        {
            

        }

        /// <summary>
        /// 受験型が変更された時の動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbTypeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //hasUserHandleフラグはプログラム側で設定更新しているときに処理しないようにするためのフラグ。
            if (this.hasUserHandle == true)
            {
                // Runs only for a change the user made in the combo. Changes made by the code
                // itself load dispTable on their own.
                setWindow();
            }
        }
        /// <summary>
        /// 選択された受験型に応じて、画面の表示を更新する。
        /// </summary>
        private void setWindow()
        {
            int cmbSelectedIndex = cmbTypeList.SelectedIndex;
            int selIndexNum = this.getSelectIndexNum();
            // dispTable is rebuilt from examDataTable, which already holds the last edits of the
            // previous type because every edit calls UpdatelvwEPList.
            var filterRows = this.examDataTable.Select(sgM.ColumnName_examTypeIdStr() + "= '" + selIndexNum + "'");
            DataTable filterTable = this.examDataTable.Clone();
            foreach (var row in filterRows)
            {
                filterTable.ImportRow(row);
            }
            //表示全体を更新
            dispTable = filterTable;

            UpdatelvwEPList();



            // Setting the name raises tbxTypeName_TextChanged while the flag is true, which writes
            // the same name back into the rows and flushes again.
            this.tbxTypeName.Text = examtypeDict[selIndexNum];
        }

        /// <summary>
        /// 現在選択されている受験型コンボボックスのIndexをintで取得する。
        /// 未入力の場合は、デフォルトで1を採用し、コンボボックスも追加する。
        /// </summary>
        /// <returns>現在選択されているExamTypeNum</returns>
        private int getSelectIndexNum()
        {
            // Reads the type number from the selected combo item's text. For example, "受験型3" gives
            // 3.
            int selIndexNum = 0;
            if (this.cmbTypeList.SelectedIndex >= 0)
            {
                selIndexNum = int.Parse(this.cmbTypeList.Items[this.cmbTypeList.SelectedIndex].ToString().Replace("受験型", ""));

            }
            else
            {
                // With no item selected, type 1 is created with an empty name, inserted at its
                // sorted position and selected. Adding to examtypeDict throws if key 1 already
                // exists.
                tbxTypeName.Text = "";
                examtypeDict.Add(1, "");
                List<int> typeNumList = getExamTypeNumList(examtypeDict);
                typeNumList.Sort();

                var typeLocation = typeNumList.IndexOf(1);

                this.cmbTypeList.Items.Insert(typeLocation, "受験型" + 1);
                this.cmbTypeList.SelectedIndex = typeLocation;
                selIndexNum = 1;
            }

            return selIndexNum;

        }


    }
}
