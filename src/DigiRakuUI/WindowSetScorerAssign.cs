/*
 * Runs a dialog that assigns one scorer to question ranges and answer-sheet serial-number ranges,
 * and saves that assignment through ScorerDAO. The constructor builds the question choice table
 * and a 1–9999 number list and binds the fixed combo boxes. Window_Loaded restores any saved rows
 * from preScorerTable, sets which controls are enabled, and only then attaches the radio-button
 * handlers. Add and delete buttons insert or remove range rows and renumber their control names.
 * OK runs errorCheck and then regist, which deletes and rewrites the stored rows. Range controls
 * are found by a name plus a 1-based row number, so those numbers must stay consecutive.
 */
#pragma warning disable CS1591

namespace DigiRakuUI {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using CommonWpfUI;
    using CommonXDAO;
    using Core;
    using Definition.QuestionSetting;
    using static Definition.QuestionSetting.QuestionSettingEntity;
    
    
    /// <summary>
    /// WindowSetScorerAssign
    /// </summary>
    public partial class WindowSetScorerAssign : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Supplies the question list, the group-owner table and the connection string used when
        /// saving.
        /// </summary>
        private QuestionSettingEntity questionSettingEntity;
        /// <summary>
        /// Question choices shared by every question combo box. Row 0 is a blank row, so
        /// SelectedIndex 0 means no question is chosen, and any other index maps straight back to a
        /// row holding the question ID.
        /// </summary>
        private DataTable displayDt;
        /// <summary>
        /// Label text shown in the window, already prefixed with the scorer caption in the
        /// constructor.
        /// </summary>
        private string scorerName;
        /// <summary>
        /// Filled from the testID and scoreID arguments. They are written to and matched against
        /// the DATAUNITID and SCORERID columns.
        /// </summary>
        private long dataUnitID, dataFolderUserID;
        /// <summary>
        /// Earlier assignments, read only in Window_Loaded. Each row has DATAUNITID, SCORERID,
        /// rangeType, orderNumber and rangeValue, where rangeValue is "all", one ID or "start,end".
        /// </summary>
        private DataTable preScorerTable;
        /// <summary>
        /// Upper limit on range rows per panel, enforced by the add buttons. The warning text
        /// repeats the same number.
        /// </summary>
        private const int MAX_SCORER_ASSIGN_ITEMS = 20;
        /// <summary>
        /// Inserted into control names, so a question row's controls are called, for example,
        /// cmbQuestionStartRange4 and btnQuestionDelete4.
        /// </summary>
        private const string SCORER_ASSIGN_TYPE_QUESTION = "Question";
        private const string SCORER_ASSIGN_TYPE_SHEET = "Sheet";
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WindowSetScorerAssign(QuestionSettingEntity questionSettingEntity, Int64 testID, Int64 scoreID,  string scorerName, DataTable preScorerTable) {
            // InitializeComponent must run first, because every named combo box used below is
            // created by it.
            this.InitializeComponent();
            this.questionSettingEntity = questionSettingEntity;
            this.dataUnitID = testID;
            this.dataFolderUserID = scoreID;
            this.scorerName = "採点者：" + scorerName;
            this.preScorerTable = preScorerTable;
            // Index 0 holds an empty string and index n holds the text of n, making 10000 entries.
            // A sheet combo's SelectedIndex therefore equals the serial number it shows, e.g.
            // index 37 displays "37".
            List<string> numberl = Enumerable.Range(1, 9999).ToList().Select(i => i.ToString()).ToList();
            numberl.Insert(0, ""); 

            // Built once and reused as the DataContext of every question combo, including rows
            // added later, so indexes mean the same question in every row.
            this.displayDt = createComboBoxValues();

            // The three fixed question row pairs all start on the blank entry.
            cmbQuestionStartRange1.DataContext =displayDt;
            cmbQuestionStartRange1.DisplayMemberPath = displayDt.Columns[GetColumnName_displayTable_QuestionName()].ToString();
            cmbQuestionStartRange1.SelectedIndex = 0;

            cmbQuestionEndRange1.DataContext = displayDt;
            cmbQuestionEndRange1.DisplayMemberPath = displayDt.Columns[GetColumnName_displayTable_QuestionName()].ToString();
            cmbQuestionEndRange1.SelectedIndex = 0;

            cmbQuestionStartRange2.DataContext = displayDt;
            cmbQuestionStartRange2.DisplayMemberPath = displayDt.Columns[GetColumnName_displayTable_QuestionName()].ToString();
            cmbQuestionStartRange2.SelectedIndex = 0;

            cmbQuestionEndRange2.DataContext = displayDt;
            cmbQuestionEndRange2.DisplayMemberPath = displayDt.Columns[GetColumnName_displayTable_QuestionName()].ToString();
            cmbQuestionEndRange2.SelectedIndex = 0;

            cmbQuestionStartRange3.DataContext = displayDt;
            cmbQuestionStartRange3.DisplayMemberPath = displayDt.Columns[GetColumnName_displayTable_QuestionName()].ToString();
            cmbQuestionStartRange3.SelectedIndex = 0;

            cmbQuestionEndRange3.DataContext = displayDt;
            cmbQuestionEndRange3.DisplayMemberPath = displayDt.Columns[GetColumnName_displayTable_QuestionName()].ToString();
            cmbQuestionEndRange3.SelectedIndex = 0;

            // Sheet combos bind to the number list and start on the empty entry at index 0.
            cmbSheetStartRange1.DataContext = numberl;
            cmbSheetStartRange1.SelectedIndex = 0;

            cmbSheetEndRange1.DataContext = numberl;
            cmbSheetEndRange1.SelectedIndex = 0;

            cmbSheetStartRange2.DataContext = numberl;
            cmbSheetStartRange2.SelectedIndex = 0;

            cmbSheetEndRange2.DataContext = numberl;
            cmbSheetEndRange2.SelectedIndex = 0;

            cmbSheetStartRange3.DataContext = numberl;
            cmbSheetStartRange3.SelectedIndex = 0;

            cmbSheetEndRange3.DataContext = numberl;
            cmbSheetEndRange3.SelectedIndex = 0;
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // A saved assignment exists when any preScorerTable row matches both IDs. The
            // comparison is done on the string form of each value, so numeric and text columns
            // match alike.
            ScorerName.Content = this.scorerName;

            // 既存の登録が存在する場合は登録内容を読み込んで表示する
            if (preScorerTable.AsEnumerable().Where(x => x["DATAUNITID"].ToString() == dataUnitID.ToString() && x["SCORERID"].ToString() == dataFolderUserID.ToString()).Select(x => x).Any()) {
                // Question-range rows for this unit and scorer, sorted by orderNumber. The first
                // row decides whether the whole section means "all".
                cbxAssign.IsChecked = true;

                var preScorerRecordsQ = preScorerTable.AsEnumerable()
                                        .Where(p => p["DATAUNITID"].ToString() == dataUnitID.ToString()
                                            && p["SCORERID"].ToString() == dataFolderUserID.ToString()
                                            && p["rangeType"].ToString() == "QuestionRange")
                                        .OrderBy(p =>p["orderNumber"]);

                // When no question rows exist at all, FirstOrDefault gives null, the comparison is
                // false, and the range branch runs with an empty loop.
                if (preScorerRecordsQ.FirstOrDefault()?["rangeValue"].ToString() == "all") {
                    rbtQuestionAll.IsChecked = true;
                    questionCmbBoxenable(false);
                    btnAddQuestionRange.IsEnabled = false;
                    questionDeleteButtonEnable(false);
                }
                else {
                    rbtQuestionRange.IsChecked = true;
                    questionCmbBoxenable(true);
                    btnAddQuestionRange.IsEnabled = true;
                    questionDeleteButtonEnable(true);

                    // count is the 1-based position being restored. Controls are looked up by the
                    // stored orderNumber, while new rows are created with count.
                    int count = 1;
                    foreach (var preScorerRecordRow in preScorerRecordsQ) {
                        // A single ID splits into one element and a pair "5,8" into two. Any
                        // length other than two puts the same question in both boxes.
                        string[] rangeValues = preScorerRecordRow["rangeValue"].ToString().Split(',');
                        string orderNumber = preScorerRecordRow["orderNumber"].ToString();

                        // A new row control is created only when the panel has fewer rows than the
                        // saved position. Otherwise the row already present is addressed through
                        // the window's name scope.
                        if (parentQuestionStackPanel.Children.Count < count) {
                            UcSetQuestionScorerAssign uiUser = CreateUcQuestionScorerAssign(count, SCORER_ASSIGN_TYPE_QUESTION);
                            parentQuestionStackPanel.Children.Add(uiUser);

                            if (rangeValues.Length != 2) {
                                // Maps a stored question ID back to its position in displayDt.
                                // First throws if that ID is no longer in the display table, for
                                // example if the question is now skipped or is not a group owner.
                                int index = displayDt.Rows.IndexOf(displayDt.AsEnumerable().Where(x => x[GetColumnName_displayTable_Id()].ToString() == rangeValues[0]).Select(x => x).First());
                                ((ComboBox)uiUser.FindName("cmbQuestionStartRange" + orderNumber)).SelectedIndex = index;
                                ((ComboBox)uiUser.FindName("cmbQuestionEndRange" + orderNumber)).SelectedIndex = index;
                            }else {
                                // Example: rangeValue "5,8" selects the displayDt row whose ID is
                                // 5 in the start box and the row whose ID is 8 in the end box.
                                int start = displayDt.Rows.IndexOf(displayDt.AsEnumerable().Where(x => x[GetColumnName_displayTable_Id()].ToString() == rangeValues[0]).Select(x => x).First());
                                ((ComboBox)uiUser.FindName("cmbQuestionStartRange" + orderNumber)).SelectedIndex = start;

                                int end = displayDt.Rows.IndexOf(displayDt.AsEnumerable().Where(x => x[GetColumnName_displayTable_Id()].ToString() == rangeValues[1]).Select(x => x).First());
                                ((ComboBox)uiUser.FindName("cmbQuestionEndRange" + orderNumber)).SelectedIndex = end;
                            }
                        }else {
                            // Same index lookup as above, but on controls that already existed in
                            // the window.
                            if (rangeValues.Length != 2) {
                                int index = displayDt.Rows.IndexOf(displayDt.AsEnumerable().Where(x => x[GetColumnName_displayTable_Id()].ToString() == rangeValues[0]).Select(x => x).First());
                                ((ComboBox)this.FindName("cmbQuestionStartRange" + orderNumber)).SelectedIndex = index;
                                ((ComboBox)this.FindName("cmbQuestionEndRange" + orderNumber)).SelectedIndex = index;
                            }else {
                                int start = displayDt.Rows.IndexOf(displayDt.AsEnumerable().Where(x => x[GetColumnName_displayTable_Id()].ToString() == rangeValues[0]).Select(x => x).First());
                                ((ComboBox)this.FindName("cmbQuestionStartRange" + orderNumber)).SelectedIndex = start;

                                int end = displayDt.Rows.IndexOf(displayDt.AsEnumerable().Where(x => x[GetColumnName_displayTable_Id()].ToString() == rangeValues[1]).Select(x => x).First());
                                ((ComboBox)this.FindName("cmbQuestionEndRange" + orderNumber)).SelectedIndex = end;
                            }
                        }

                        count++;
                    }
                }

                // Sheet rows are restored the same way, filtered on rangeType
                // SheetSerialNumberRange.
                var preScorerRecordsA = preScorerTable.AsEnumerable()
                                        .Where(p => p["DATAUNITID"].ToString() == dataUnitID.ToString()
                                            && p["SCORERID"].ToString() == dataFolderUserID.ToString()
                                            && p["rangeType"].ToString() == "SheetSerialNumberRange")
                                        .OrderBy(p => p["orderNumber"]);

                // The value "all" on the first sorted sheet row selects the all-sheets option and
                // disables the sheet range controls.
                if (preScorerRecordsA.FirstOrDefault()?["rangeValue"].ToString() == "all") {
                    rbtSheetAll.IsChecked = true;
                    sheetCmbBoxenable(false);
                    btnAddSheetRange.IsEnabled = false;
                    sheetDeleteButtonEnable(false);
                }else {
                    rbtSheetRange.IsChecked = true;
                    sheetCmbBoxenable(true);
                    btnAddSheetRange.IsEnabled = true;
                    sheetDeleteButtonEnable(true);
                    // Stored sheet values are serial numbers used directly as SelectedIndex. Saved
                    // "10,25" selects entries 10 and 25, because index n of the number list shows
                    // n.
                    int count = 1;
                    foreach (var preScorerRecordRow in preScorerRecordsA) {
                        string[] rangeValues = preScorerRecordRow["rangeValue"].ToString().Split(',');
                        string orderNumber = preScorerRecordRow["orderNumber"].ToString();

                        // New sheet rows are created with position count and then looked up by the
                        // stored orderNumber in the new control's own name scope.
                        if (parentSheetStackPanel.Children.Count < count) {
                            var scorerAssign = CreateUcSheetScorerAssign(count, SCORER_ASSIGN_TYPE_SHEET);
                            parentSheetStackPanel.Children.Add(scorerAssign);
                            ((ComboBox)scorerAssign.FindName("cmbSheetStartRange" + orderNumber)).SelectedIndex = int.Parse(rangeValues[0]);
                            // A single stored number puts the same value in both the start and end
                            // boxes.
                            var endRange = scorerAssign.FindName("cmbSheetEndRange" + orderNumber) as ComboBox;
                            if (rangeValues.Length != 2) {
                                endRange.SelectedIndex = int.Parse(rangeValues[0]);
                            } else {
                                endRange.SelectedIndex = int.Parse(rangeValues[1]);
                            }
                        }else {
                            ((ComboBox)this.FindName("cmbSheetStartRange" + orderNumber)).SelectedIndex = int.Parse(rangeValues[0]);
                            var endRange = (ComboBox)this.FindName("cmbSheetEndRange" + orderNumber);
                            if (rangeValues.Length != 2) {
                                endRange.SelectedIndex = int.Parse(rangeValues[0]);
                            } else {
                                endRange.SelectedIndex = int.Parse(rangeValues[1]);
                            }
                        }                        
                        count++;
                    }
                }
                
                
            }else {//既存の登録が存在しない場合は無効化
                // With no saved assignment, the checkbox starts cleared and every range control is
                // disabled until cbxAssign_Checked runs.
                cbxAssign.IsChecked = false;
                rbtQuestionAll.IsEnabled = false;
                rbtQuestionRange.IsEnabled = false;
                rbtSheetAll.IsEnabled = false;
                rbtSheetRange.IsEnabled = false;
                this.questionCmbBoxenable(false);
                this.sheetCmbBoxenable(false);
                btnAddQuestionRange.IsEnabled = false;
                btnAddSheetRange.IsEnabled = false;
                questionDeleteButtonEnable(false);
                sheetDeleteButtonEnable(false);
            }

            // The radio handlers are attached only after the restore above, so setting IsChecked
            // during loading does not call them. The enable state is set explicitly instead.
            SetControl();
        }
        
        /// <summary>
        /// 「OK」ボタンのクリック時イベントハンドラです。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベント発生時の状態を格納したEventArgs</param>
        private void btnOK_Click(object sender, RoutedEventArgs e) {
            // errorCheck returns an empty string when nothing is wrong. Otherwise the messages are
            // shown and the dialog stays open without saving.
            string errorMsg = this.errorCheck();
            if (errorMsg.Length > 0) {
                DisplayMessageWindow.ShowDialog(
                    "以下の設定に誤りがあります。\n\n" + errorMsg,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    MessageBoxButton.OK, Icon, this, MessageBoxResult.OK, null, Visibility.Collapsed);
                return;
            }
            
            // Saving happens before DialogResult is set. Setting DialogResult closes a dialog
            // shown with ShowDialog, so an exception from regist leaves the window open.
            this.regist();
            this.DialogResult = true;
        }
        
        /// <summary>
        /// 「Cancel」ボタンのクリック時イベントハンドラです。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベント発生時の状態を格納したEventArgs</param>
        private void btnCasel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Builds the question combo table: a blank first row, then one row per selectable
        /// question. Skipped questions and non-owner members of a group are left out.
        /// </summary>
        private DataTable createComboBoxValues() {
            // Starts at -1, a value that is not a named member, and later holds the last scoring
            // type that was not Skip.
            ScoringTypeEnum preSelectedScoringType = (ScoringTypeEnum)(-1);
            DataTable questionTableGroupOwner = questionSettingEntity.QuestionTableGroupOwner;

            // Clone copies only the schema, so the result has the same columns as the display
            // table but none of its rows.
            DataTable resultCmbTbl = questionSettingEntity.DisplayQuestionSettingDt.Clone();
            // This blank row is what lets index 0 stand for "no selection" in every question
            // combo.
            resultCmbTbl.Rows.Add(resultCmbTbl.NewRow()); //空行
            
            foreach(DataRow row in questionSettingEntity.DisplayQuestionSettingDt.Rows) {
                // グループ設問の場合、グループ主のみ記録する
                DataRow addRow = resultCmbTbl.NewRow();
   
                // Enum.Parse throws if the stored scoring-type text is not a member name or number
                // of ScoringTypeEnum.
                ScoringTypeEnum curScoringType = (ScoringTypeEnum)Enum.Parse(typeof(ScoringTypeEnum), row[GetColumnName_displayTable_ScoringType()].ToString());
                if (curScoringType != ScoringTypeEnum.Skip) { //移し替えの場合は保存しておく
                    preSelectedScoringType = curScoringType;
                }
                
                // Rows whose type is -1 or Skip are dropped from the choices entirely.
                if((int)curScoringType == -1 || curScoringType == ScoringTypeEnum.Skip || (curScoringType == ScoringTypeEnum.Skip && preSelectedScoringType == ScoringTypeEnum.Skip)) {
                    //採用しない条件
                    continue;
                }
                //グループIDが設定されていて、グループ代表設問として記録されていたら
                
                if (questionSettingEntity.checkExistGroup(row["設問"].ToString())) {//もし、グループだったら
                    // For a grouped question, only the row whose name equals the QUESTIONNAME of
                    // its group owner is kept, with a group suffix added to its label. First
                    // throws if the owner table has no row for that group ID.
                    long groupOwnerID = questionSettingEntity.getGroupOwnerID(row["設問"].ToString());
                    if (questionTableGroupOwner.AsEnumerable().Where(x => long.Parse(x["GROUPID"].ToString()) == groupOwnerID).Select(x => x["QUESTIONNAME"].ToString()).First() == row["設問"].ToString()) {//グループ代表かどうか
                        addRow["設問"] = row["設問"].ToString() + "（グループ設定）";

                    }else {
                        continue;
                    }
                    
                }else {
                    addRow["設問"] = row["設問"];
                }
                
                // ID and parent columns are copied so regist and errorCheck can read the question
                // ID back from the selected row.
                addRow[GetColumnName_displayTable_Id()] = row[GetColumnName_displayTable_Id()];
                addRow[GetColumnName_displayTable_Parent()] = row[GetColumnName_displayTable_Parent()];

                resultCmbTbl.Rows.Add(addRow);


            }
            
            return resultCmbTbl;
        }
        
        private void regist() {
            // Five untyped columns are built in the shape ScorerDAO.InsertPreScorerTableScorerID
            // receives. They match the columns read back from preScorerTable.
            DataTable dt = new DataTable();
            dt.Columns.Add("DATAUNITID");
            dt.Columns.Add("SCORERID");
            dt.Columns.Add("orderNumber");
            dt.Columns.Add("rangeType");
            dt.Columns.Add("rangeValue");

            // A cleared checkbox means no assignment, so the else branch below only deletes the
            // stored rows.
            if (cbxAssign.IsChecked == true) {
                // "All questions" is stored as one row with orderNumber 1 and rangeValue "all",
                // which Window_Loaded checks for on the first sorted row.
                if (rbtQuestionAll.IsChecked == true) { //「すべて」の時は専用の値を入れる
                    DataRow dr = dt.NewRow();
                    dr["DATAUNITID"] = dataUnitID;
                    dr["SCORERID"] = dataFolderUserID;
                    dr["orderNumber"] = 1;
                    dr["rangeType"] = "QuestionRange";
                    dr["rangeValue"] = "all";
                    dt.Rows.Add(dr);
                } else {
                    // Rows are found by the names 1..Count, which UpdateOrderNumbers keeps
                    // consecutive. newOrderNumber skips blank rows, so rows 1 blank and 2 = Q5..Q8
                    // are stored as orderNumber 1 with value "5,8".
                    int newOrderNumber = 1;
                    for (int i = 1; i <= parentQuestionStackPanel.Children.Count; i++) {
                        var cmbStart = LogicalTreeHelper.FindLogicalNode(parentQuestionStackPanel, "cmbQuestionStartRange" + i.ToString()) as ComboBox;
                        var cmbEnd = LogicalTreeHelper.FindLogicalNode(parentQuestionStackPanel, "cmbQuestionEndRange" + i.ToString()) as ComboBox;
                        int selectedIndexStart = cmbStart.SelectedIndex;
                        int selectedIndexEnd = cmbEnd.SelectedIndex;
                        // A row counts only if at least one of its boxes is not the blank entry.
                        // errorCheck has already rejected rows with just one side set.
                        if (!(selectedIndexStart == 0 && selectedIndexEnd == 0)) {
                            DataRow dr = dt.NewRow();
                            dr["DATAUNITID"] = dataUnitID;
                            dr["SCORERID"] = dataFolderUserID;
                            dr["orderNumber"] = newOrderNumber;
                            dr["rangeType"] = "QuestionRange";
                            // Identical start and end IDs are stored as one ID, e.g. "7" rather
                            // than "7,7". Window_Loaded reads a one-element value back into both
                            // boxes.
                            if (int.Parse(displayDt.Rows[selectedIndexStart]["QUESTIONID"].ToString()) == int.Parse(displayDt.Rows[selectedIndexEnd]["QUESTIONID"].ToString())) {
                                dr["rangeValue"] = int.Parse(displayDt.Rows[selectedIndexStart]["QUESTIONID"].ToString());
                            } else {
                                dr["rangeValue"] = int.Parse(displayDt.Rows[selectedIndexStart]["QUESTIONID"].ToString()).ToString() + "," + int.Parse(displayDt.Rows[selectedIndexEnd]["QUESTIONID"].ToString()).ToString();
                            }
                            dt.Rows.Add(dr);
                            newOrderNumber++;
                        }
                    }
                }

                // Same single "all" row as for questions, but under the sheet range type.
                if (rbtSheetAll.IsChecked == true) { //「すべて」の時は専用の値を入れる
                    DataRow dr = dt.NewRow();
                    dr["DATAUNITID"] = dataUnitID;
                    dr["SCORERID"] = dataFolderUserID;
                    dr["orderNumber"] = 1;
                    dr["rangeType"] = "SheetSerialNumberRange";
                    dr["rangeValue"] = "all";
                    dt.Rows.Add(dr);
                } else {
                    // Sheet rows are gathered the same way, with consecutive order numbers over
                    // the non-blank rows only.
                    int newOrderNumber = 1;
                    for (int i = 1; i <= parentSheetStackPanel.Children.Count; i++) {
                        var cmbStart = LogicalTreeHelper.FindLogicalNode(parentSheetStackPanel, "cmbSheetStartRange" + i.ToString()) as ComboBox;
                        var cmbEnd = LogicalTreeHelper.FindLogicalNode(parentSheetStackPanel, "cmbSheetEndRange" + i.ToString()) as ComboBox;
                        int selectedIndexStart = cmbStart.SelectedIndex;
                        int selectedIndexEnd = cmbEnd.SelectedIndex;
                        // Index -1 (no selection) is treated like the blank entry, so a row with
                        // nothing selected in either box is skipped.
                        if (!(selectedIndexStart == 0 && selectedIndexEnd == 0)) {
                            if (!(selectedIndexStart == -1 && selectedIndexEnd == -1)) {
                                DataRow dr = dt.NewRow();
                                dr["DATAUNITID"] = dataUnitID;
                                dr["SCORERID"] = dataFolderUserID;
                                dr["orderNumber"] = newOrderNumber;
                                dr["rangeType"] = "SheetSerialNumberRange";
                                // The displayed text is parsed rather than the index. Since index
                                // n shows n, both give the same serial number.
                                if (int.Parse(cmbStart.Text) == int.Parse(cmbEnd.Text)) {
                                    dr["rangeValue"] = int.Parse(cmbStart.Text);
                                } else {
                                    dr["rangeValue"] = int.Parse(cmbStart.Text).ToString() + "," + int.Parse(cmbEnd.Text).ToString();
                                }
                                dt.Rows.Add(dr);
                                newOrderNumber++;
                            }
                        }
                    }
                }
                
                // Delete runs before insert, so the new rows fully replace the earlier assignment
                // for this unit and scorer rather than adding to it.
                using (ScorerDAO dao = new ScorerDAO(questionSettingEntity.ConnectionString)) {
                    dao.DeletePreScorerTableByDataUnitIDScorerID(dataUnitID, dataFolderUserID);
                    dao.InsertPreScorerTableScorerID(dataUnitID, dataFolderUserID, dt);
                }

            } else {
                // Clearing the checkbox removes every stored row for this unit and scorer.
                using (ScorerDAO dao = new ScorerDAO(questionSettingEntity.ConnectionString)) {
                    dao.DeletePreScorerTableByDataUnitIDScorerID(dataUnitID, dataFolderUserID);
                }
            }
        }
        
        /// <summary>
        /// Checks each range section when ranges are enabled. It returns the question messages and
        /// the sheet messages joined by a newline, or an empty string when everything is valid.
        /// </summary>
        private string errorCheck() {
            string qErrMsg = "";
            string sErrMsg = "";

            // Nothing is checked when the assignment checkbox is cleared, because regist then only
            // deletes.
            if (this.cbxAssign.IsChecked == true) {
                if (this.rbtQuestionAll.IsChecked == false) {
                    // Each entry holds a range that passed the earlier checks: start ID, end ID
                    // and the row label, used to find overlaps with later rows.
                    List<object[]> checkRange = new List<object[]>();

                    // Counts rows with both boxes blank. If every row is blank, or the panel has
                    // no rows, the section is reported as empty because 0 equals 0.
                    int blankCount = 0;
                    for (int i = 1; i <= parentQuestionStackPanel.Children.Count; i++) {
                        var cmbStart = LogicalTreeHelper.FindLogicalNode(parentQuestionStackPanel, "cmbQuestionStartRange" + i.ToString()) as ComboBox;
                        var cmbEnd = LogicalTreeHelper.FindLogicalNode(parentQuestionStackPanel, "cmbQuestionEndRange" + i.ToString()) as ComboBox;
                        var lblQuestionOrderNumber = LogicalTreeHelper.FindLogicalNode(parentQuestionStackPanel, "lblQuestionOrderNumber" + i.ToString()) as Label;
                        int selectedIndexStart = cmbStart.SelectedIndex;
                        int selectedIndexEnd = cmbEnd.SelectedIndex;
                        // The label text is used as the row number in messages, falling back to
                        // the loop position when no label is found.
                        string lblNo = lblQuestionOrderNumber?.Content?.ToString() ?? $"{i}";


                        // Both blank is allowed and skipped. One side blank is an error.
                        if (selectedIndexStart == 0 && selectedIndexEnd == 0) {
                            blankCount++;
                        } else if (selectedIndexStart == 0) {
                            qErrMsg += $"設問の{lblNo}番目：選択範囲が設定されていません。\n";
                        } else if (selectedIndexEnd == 0) {
                            qErrMsg += $"設問の{lblNo}番目：選択範囲が設定されていません。\n";
                        } else {
                            // The comparison is on question IDs, not combo positions. The IDs
                            // therefore decide order and overlap.
                            int intSelectedRangeStart = int.Parse(displayDt.Rows[selectedIndexStart]["QUESTIONID"].ToString());
                            int intSelectedRangeEnd = int.Parse(displayDt.Rows[selectedIndexEnd]["QUESTIONID"].ToString());


                            // A reversed range is reported and kept out of checkRange, so it is
                            // not also reported as overlapping.
                            if (intSelectedRangeStart > intSelectedRangeEnd) {
                                qErrMsg += $"設問の{lblNo}番目：選択範囲が正しくありません。\n";
                                continue;
                            }
                            // Two closed ranges overlap if an end of either lies inside the other.
                            // For example, 3–5 against 5–9 matches on 5, and 2–10 against 4–6
                            // matches because 4 lies in 2–10.
                            foreach (object[] checkRangeObj in checkRange) {
                                int checkFrom = (int)checkRangeObj[0];
                                int checkTo = (int)checkRangeObj[1];
                                string compareNo = (string)checkRangeObj[2];
                                if ((checkFrom <= intSelectedRangeStart && intSelectedRangeStart <= checkTo)
                                    || (checkFrom <= intSelectedRangeEnd && intSelectedRangeEnd <= checkTo)
                                    || (intSelectedRangeStart <= checkFrom && checkFrom <= intSelectedRangeEnd)
                                    || (intSelectedRangeStart <= checkTo && checkTo <= intSelectedRangeEnd)
                                    ) {
                                    qErrMsg += $"設問の{compareNo}番目と{lblNo}番目：選択範囲が重なっています。\n";
                                }
                            }
                            // Only ranges that pass the order check are recorded, so each overlap
                            // is reported once, naming the earlier row first.
                            checkRange.Add(new object[] { intSelectedRangeStart, intSelectedRangeEnd, lblNo });
                        }
                    }
                    // The message is added only when no row in the section has any value.
                    if (blankCount == parentQuestionStackPanel.Children.Count) {
                        qErrMsg += "設問の選択範囲が一つも設定されていません。\n";
                    }
                }

                // The sheet checks mirror the question checks but compare combo indexes directly,
                // because index n is serial number n.
                if (this.rbtSheetAll.IsChecked == false) {
                    List<object[]> checkRange = new List<object[]>();
                    int blankCount = 0;

                    for (int i = 1; i <= parentSheetStackPanel.Children.Count; i++) {
                        var cmbStart = LogicalTreeHelper.FindLogicalNode(parentSheetStackPanel, "cmbSheetStartRange" + i.ToString()) as ComboBox;
                        var cmbEnd = LogicalTreeHelper.FindLogicalNode(parentSheetStackPanel, "cmbSheetEndRange" + i.ToString()) as ComboBox;
                        var lblSheetOrderNumberNumber = LogicalTreeHelper.FindLogicalNode(parentSheetStackPanel, "lblSheetOrderNumber" + i.ToString()) as Label;
                        int selectedIndexStart = cmbStart.SelectedIndex;
                        int selectedIndexEnd = cmbEnd.SelectedIndex;
                        string lblNo = lblSheetOrderNumberNumber?.Content?.ToString() ?? $"{i}"; ;


                        // Index -1 (nothing selected) counts as blank, the same as the empty entry
                        // at index 0.
                        if ((selectedIndexStart == 0 && selectedIndexEnd == 0) || (selectedIndexStart == -1 && selectedIndexEnd == -1)) {
                            blankCount++;
                        } else if (selectedIndexStart == 0 || selectedIndexStart == -1) {
                            sErrMsg += $"答案シートの{lblNo}番目：選択範囲が設定されていません。\n";
                        } else if (selectedIndexEnd == 0 || selectedIndexEnd == -1) {
                            sErrMsg += $"答案シートの{lblNo}番目：選択範囲が設定されていません。\n";
                        } else if (selectedIndexStart > selectedIndexEnd) {
                            sErrMsg += $"答案シートの{lblNo}番目：選択範囲が正しくありません。\n";
                        } else {
                            // Same four-way closed-interval overlap test as for questions, applied
                            // to serial numbers.
                            foreach (object[] checkRangeObj in checkRange) {
                                int checkFrom = (int)checkRangeObj[0];
                                int checkTo = (int)checkRangeObj[1];
                                string compareNo = (string)checkRangeObj[2];
                                if ((checkFrom <= selectedIndexStart && selectedIndexStart <= checkTo)
                                    || (checkFrom <= selectedIndexEnd && selectedIndexEnd <= checkTo)
                                    || (selectedIndexStart <= checkFrom && checkFrom <= selectedIndexEnd)
                                    || (selectedIndexStart <= checkTo && checkTo <= selectedIndexEnd)
                                    ) {
                                    sErrMsg += $"答案シートの{compareNo}番目と{lblNo}番目：選択範囲が重なっています。\n";
                                }
                            }
                            // Only valid, non-overlap-checked-yet ranges reach this point and are
                            // added for comparison with later rows.
                            checkRange.Add(new object[] { selectedIndexStart, selectedIndexEnd, lblNo });
                        }
                    }
                    // A section whose rows are all blank, or that has no rows, produces the
                    // message.
                    if (blankCount == parentSheetStackPanel.Children.Count) {
                        sErrMsg += "答案シートの選択範囲が一つも設定されていません。\n";
                    }
                }
            }

            // Empty section messages are dropped, so a single section's errors are not surrounded
            // by extra blank lines.
            return string.Join("\n", new string[] { qErrMsg, sErrMsg }.Where(msg => !string.IsNullOrEmpty(msg)));
        }

        /// <summary>
        /// "All questions" disables every question combo, the add button and the delete buttons.
        /// They are enabled again only by choosing ranges.
        /// </summary>
        private void rbtQuestionAll_Checked(object sender, RoutedEventArgs e) {
            questionCmbBoxenable(false);
            btnAddQuestionRange.IsEnabled = false;
            questionDeleteButtonEnable(false);
        }

        private void rbtQuestionRange_Checked(object sender, RoutedEventArgs e) {
            questionCmbBoxenable(true);
            btnAddQuestionRange.IsEnabled = true;
            questionDeleteButtonEnable(true);
        }

        private void rbtSheetAll_Checked(object sender, RoutedEventArgs e) {
            sheetCmbBoxenable(false);
            btnAddSheetRange.IsEnabled = false;
            sheetDeleteButtonEnable(false);
        }

        private void rbtSheetRange_Checked(object sender, RoutedEventArgs e) {
            sheetCmbBoxenable(true);
            btnAddSheetRange.IsEnabled = true;
            sheetDeleteButtonEnable(true);
        }

        /// <summary>
        /// Called once, at the end of Window_Loaded. Calling it again would attach each handler a
        /// second time.
        /// </summary>
        private void SetControl() {
            this.rbtQuestionAll.Checked += rbtQuestionAll_Checked;
            this.rbtQuestionRange.Checked += rbtQuestionRange_Checked;
            this.rbtSheetAll.Checked += rbtSheetAll_Checked;
            this.rbtSheetRange.Checked += rbtSheetRange_Checked;
        }

        /// <summary>
        /// Returns the three fixed question row pairs and the three fixed sheet row pairs to their
        /// blank entry.
        /// </summary>
        private void SetButtonEnabled() {
            cmbQuestionStartRange1.SelectedIndex = 0;
            cmbQuestionEndRange1.SelectedIndex = 0;

            cmbQuestionStartRange2.SelectedIndex = 0;
            cmbQuestionEndRange2.SelectedIndex = 0;

            cmbQuestionStartRange3.SelectedIndex = 0;
            cmbQuestionEndRange3.SelectedIndex = 0;

            cmbSheetStartRange1.SelectedIndex = 0;
            cmbSheetEndRange1.SelectedIndex = 0;

            cmbSheetStartRange2.SelectedIndex = 0;
            cmbSheetEndRange2.SelectedIndex = 0;

            cmbSheetStartRange3.SelectedIndex = 0;
            cmbSheetEndRange3.SelectedIndex = 0;
        }

        /// <summary>
        /// Finds combo boxes by name prefix anywhere in the window's visual tree. Both the fixed
        /// rows and rows created later match, as long as they are already in the visual tree.
        /// </summary>
        private void questionCmbBoxenable(bool isEnabled) {
            foreach (var child in FindVisualChildren<ComboBox>(this)) {
                if (child.Name.StartsWith("cmbQuestionStartRange") || child.Name.StartsWith("cmbQuestionEndRange")) {
                    child.IsEnabled = isEnabled;
                }
            }
        }

        /// <summary>
        /// Same prefix search as for question combos, applied to the sheet start and end boxes.
        /// </summary>
        private void sheetCmbBoxenable(bool isEnabled) {
            foreach (var child in FindVisualChildren<ComboBox>(this)) {
                if (child.Name.StartsWith("cmbSheetStartRange") || child.Name.StartsWith("cmbSheetEndRange")) {
                    child.IsEnabled = isEnabled;
                }
            }
        }

        /// <summary>
        /// Matches every button whose name begins with the question delete prefix, including
        /// renamed ones such as btnQuestionDelete3.
        /// </summary>
        private void questionDeleteButtonEnable(bool isEnabled) {
            foreach (var child in FindVisualChildren<Button>(this)) {
                if (child.Name.StartsWith("btnQuestionDelete")) {
                    child.IsEnabled = isEnabled;
                }
            }
        }

        private void sheetDeleteButtonEnable(bool isEnabled) {
            foreach (var child in FindVisualChildren<Button>(this)) {
                if (child.Name.StartsWith("btnSheetDelete")) {
                    child.IsEnabled = isEnabled;
                }
            }
        }

        /// <summary>
        /// Depth-first search that yields a matching parent before its descendants. A null parent
        /// yields nothing, and the search keeps going below matches too.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject {
            if (parent == null) yield break;

            // The child count is read again on each pass. Changing the tree while enumerating
            // could shift which children are visited.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); ++i) {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T t) {
                    yield return t;
                }
                foreach (var childOfChild in FindVisualChildren<T>(child)) {
                    yield return childOfChild;
                }
            }
        }

        /// <summary>
        /// Enabling the assignment turns the four radios back on. The range controls and add
        /// buttons follow whichever radio is selected, with a null IsChecked treated as false.
        /// </summary>
        private void cbxAssign_Checked(object sender, RoutedEventArgs e) {
            rbtQuestionAll.IsEnabled = true;
            rbtQuestionRange.IsEnabled = true;
            rbtSheetAll.IsEnabled = true;
            rbtSheetRange.IsEnabled = true;
            questionCmbBoxenable(rbtQuestionRange.IsChecked.GetValueOrDefault());
            sheetCmbBoxenable(rbtSheetRange.IsChecked.GetValueOrDefault());
            questionDeleteButtonEnable(rbtQuestionRange.IsChecked.GetValueOrDefault());
            sheetDeleteButtonEnable(rbtSheetRange.IsChecked.GetValueOrDefault());
            btnAddQuestionRange.IsEnabled = rbtQuestionRange.IsChecked.GetValueOrDefault();
            btnAddSheetRange.IsEnabled = rbtSheetRange.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// Clearing the assignment disables every section control but keeps selections, so checking
        /// the box again restores them.
        /// </summary>
        private void cbxAssign_Unchecked(object sender, RoutedEventArgs e) {
            rbtQuestionAll.IsEnabled = false;
            rbtQuestionRange.IsEnabled = false;
            rbtSheetAll.IsEnabled = false;
            rbtSheetRange.IsEnabled = false;
            questionCmbBoxenable(false);
            sheetCmbBoxenable(false);
            questionDeleteButtonEnable(false);
            sheetDeleteButtonEnable(false);
            btnAddQuestionRange.IsEnabled = false;
            btnAddSheetRange.IsEnabled = false;
        }

        /// <summary>
        /// The new row is numbered Count + 1, which keeps names consecutive as long as deletes
        /// renumber the rows. The cap stops at 20 rows.
        /// </summary>
        private void btnAddQuestionRange_Click(object sender, RoutedEventArgs e) {
            if (parentQuestionStackPanel.Children.Count >= MAX_SCORER_ASSIGN_ITEMS) {
                MessageBox.Show(this, "20個までしか登録できません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            UcSetQuestionScorerAssign uiUser = CreateUcQuestionScorerAssign(parentQuestionStackPanel.Children.Count + 1, SCORER_ASSIGN_TYPE_QUESTION);
            parentQuestionStackPanel.Children.Add(uiUser);
        }

        private void btnAddSheetRange_Click(object sender, RoutedEventArgs e) {
            if (parentSheetStackPanel.Children.Count >= MAX_SCORER_ASSIGN_ITEMS) {
                MessageBox.Show(this, "20個までしか登録できません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var uiUser = CreateUcSheetScorerAssign(parentSheetStackPanel.Children.Count + 1, SCORER_ASSIGN_TYPE_SHEET);
            parentSheetStackPanel.Children.Add(uiUser);
        }
        
        /// <summary>
        /// Creates a question row. The template names inside the user control get the index
        /// appended and are registered under the new name, so FindName with a suffix such as
        /// "cmbQuestionStartRange4" finds them.
        /// </summary>
        private UcSetQuestionScorerAssign CreateUcQuestionScorerAssign(int index, string type) {
            var scorerAssign = new UcSetQuestionScorerAssign();

            // Lookups use the unsuffixed template names. Any control not found is simply left
            // unconfigured because of the null checks below.
            var cmbStartRange = scorerAssign.FindName($"cmb{type}StartRange") as ComboBox;
            var cmbEndRange = scorerAssign.FindName($"cmb{type}EndRange") as ComboBox;
            var lblOrderNumber = scorerAssign.FindName($"lbl{type}OrderNumber") as Label;
            var btnDelete = scorerAssign.FindName($"btn{type}Delete") as Button;

            if (cmbStartRange != null) {
                // The Name property must carry the index, because regist and errorCheck locate
                // rows with LogicalTreeHelper.FindLogicalNode, which matches Name.
                cmbStartRange.Name = $"cmb{type}StartRange{index}";
                scorerAssign.RegisterName(cmbStartRange.Name, cmbStartRange);
                cmbStartRange.DataContext = displayDt;
                cmbStartRange.DisplayMemberPath = displayDt.Columns[GetColumnName_displayTable_QuestionName()].ToString();
                cmbStartRange.SelectedIndex = 0;
            }

            if (cmbEndRange != null) {
                cmbEndRange.Name = $"cmb{type}EndRange{index}";
                scorerAssign.RegisterName(cmbEndRange.Name, cmbEndRange);
                cmbEndRange.DataContext = displayDt;
                cmbEndRange.DisplayMemberPath = displayDt.Columns[GetColumnName_displayTable_QuestionName()].ToString();
                cmbEndRange.SelectedIndex = 0;
            }

            // The label shows the 1-based row number that errorCheck uses in its messages.
            if (lblOrderNumber != null) {
                lblOrderNumber.Name = $"lbl{type}OrderNumber{index}";
                scorerAssign.RegisterName(lblOrderNumber.Name, lblOrderNumber);
                lblOrderNumber.Content = index.ToString();
            }

            // Every row's delete button shares one handler, which works out the row from the
            // button's parents.
            if (btnDelete != null) {
                btnDelete.Name = $"btn{type}Delete{index}";
                scorerAssign.RegisterName(btnDelete.Name, btnDelete);
                btnDelete.Click += this.btnDeleteStackPanel_Click;
            }

            return scorerAssign;
        }

        /// <summary>
        /// Sheet rows get the same renaming and registration as question rows, but bind to a number
        /// list instead of displayDt.
        /// </summary>
        private UcSetSheetScorerAssign CreateUcSheetScorerAssign(int index, string type) {
            // A new list is built for each row with the same layout as in the constructor: index 0
            // empty and index n showing n.
            List<string> numberl = Enumerable.Range(1, 9999).ToList().Select(i => i.ToString()).ToList();
            numberl.Insert(0, "");
            var scorerAssign = new UcSetSheetScorerAssign();

            var cmbStartRange = scorerAssign.FindName($"cmb{type}StartRange") as ComboBox;
            var cmbEndRange = scorerAssign.FindName($"cmb{type}EndRange") as ComboBox;
            var lblOrderNumber = scorerAssign.FindName($"lbl{type}OrderNumber") as Label;
            var btnDelete = scorerAssign.FindName($"btn{type}Delete") as Button;

            if (cmbStartRange != null) {
                cmbStartRange.Name = $"cmb{type}StartRange{index}";
                scorerAssign.RegisterName(cmbStartRange.Name, cmbStartRange);
                cmbStartRange.DataContext = numberl;
                cmbStartRange.SelectedIndex = 0;
            }

            if (cmbEndRange != null) {
                cmbEndRange.Name = $"cmb{type}EndRange{index}";
                scorerAssign.RegisterName(cmbEndRange.Name, cmbEndRange);
                cmbEndRange.DataContext = numberl;
                cmbEndRange.SelectedIndex = 0; 
            }

            if (lblOrderNumber != null) {
                lblOrderNumber.Name = $"lbl{type}OrderNumber{index}";
                scorerAssign.RegisterName(lblOrderNumber.Name, lblOrderNumber);
                lblOrderNumber.Content = index.ToString();
            }

            if (btnDelete != null) {
                btnDelete.Name = $"btn{type}Delete{index}";
                scorerAssign.RegisterName(btnDelete.Name, btnDelete);
                btnDelete.Click += this.btnDeleteStackPanel_Click;
            }

            return scorerAssign;
        }
        
        /// <summary>
        /// Removes the row that contains the clicked button and renumbers the rest of that panel.
        /// The button is expected to sit in a StackPanel that is either a user control's content or
        /// itself a row of the panel.
        /// </summary>
        private void btnDeleteStackPanel_Click(object sender, RoutedEventArgs e) {
            if (sender is Button deleteButton) {
                // If the button's parent is not a StackPanel, nothing happens.
                if (deleteButton.Parent is StackPanel targetStackPanel) {
                    // User-control rows are removed as a whole, checking the question panel first
                    // and then the sheet panel.
                    if (targetStackPanel.Parent is FrameworkElement userControlParent && userControlParent is UserControl userControl) {
                        if (parentQuestionStackPanel.Children.Contains(userControl)) {
                            parentQuestionStackPanel.Children.Remove(userControl);
                            this.UpdateOrderNumbers(parentQuestionStackPanel, SCORER_ASSIGN_TYPE_QUESTION);
                            return;
                        }
                        if (parentSheetStackPanel.Children.Contains(userControl)) {
                            parentSheetStackPanel.Children.Remove(userControl);
                            this.UpdateOrderNumbers(parentSheetStackPanel, SCORER_ASSIGN_TYPE_SHEET);
                            return;
                        }
                    } else {
                        // This branch handles rows that are StackPanels placed directly in a range
                        // panel, such as rows not wrapped in a user control.
                        if (parentQuestionStackPanel.Children.Contains(targetStackPanel)) {
                            parentQuestionStackPanel.Children.Remove(targetStackPanel);
                            this.UpdateOrderNumbers(parentQuestionStackPanel, SCORER_ASSIGN_TYPE_QUESTION);
                            return;
                        }
                        if (parentSheetStackPanel.Children.Contains(targetStackPanel)) {
                            parentSheetStackPanel.Children.Remove(targetStackPanel);
                            this.UpdateOrderNumbers(parentSheetStackPanel, SCORER_ASSIGN_TYPE_SHEET);
                            return;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Renumbers rows 1..n in their current order. After deleting row 2 of 3, the former row 3
        /// becomes row 2, keeping the 1..Count lookups in regist and errorCheck complete.
        /// </summary>
        private void UpdateOrderNumbers(Panel targetPanel, string type) {
            int count = 1;
            // count advances only for rows it can renumber, so an unexpected child triggers a
            // message and does not use up a number.
            foreach (var child in targetPanel.Children) {
                if (child is StackPanel childPanel) {
                    UpdateChildElements(childPanel.Children, type, count);
                    count++;
                } else if (child is UserControl userControl) {
                    if (userControl.Content is StackPanel userControlPanel) {
                        UpdateChildElements(userControlPanel.Children, type, count);
                        count++;
                    } else {
                        // A user control whose content is not a StackPanel is reported and left
                        // with its old names.
                        MessageBox.Show(this, "UserControl内にStackPanelが見つかりませんでした", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                    }                    
                } else {
                    // Any other kind of child is reported by type name and skipped.
                    MessageBox.Show(this, "処理対象外の型: " + child.GetType().Name, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Renames only the direct children of one row. The names are changed on the elements
        /// themselves, and no new name-scope registration is made here.
        /// </summary>
        private void UpdateChildElements(UIElementCollection children, string type, int count) {
            foreach (FrameworkElement child in children) {
                if (child is Label label) {
                    // Only labels whose name contains OrderNumber are renumbered. Their text
                    // changes too, so error messages show the new position.
                    if (label.Name.Contains("OrderNumber")) {
                        label.Name = $"lbl{type}OrderNumber{count}";
                        label.Content = $"{count}";
                    }
                } else if (child is ComboBox comboBox) {
                    if (comboBox.Name.Contains("StartRange")) {
                        comboBox.Name = $"cmb{type}StartRange{count}";
                    } else if (comboBox.Name.Contains("EndRange")) {
                        comboBox.Name = $"cmb{type}EndRange{count}";
                    }
                } else if (child is Button button) {
                    // Every button in the row takes the delete name, since the delete button is
                    // the only button these renaming rules expect.
                    button.Name = $"btn{type}Delete{count}";
                }
            }
        }

        /// <summary>
        /// Splits the window height between the two group boxes. With ActualHeight 800, available
        /// is 600, each group box 300, and each scroll viewer 215.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
            // 200 is held back for the outer margins and the scorer name label, and 85 more per
            // section for the add button and inner margins.
            double availableHeight = this.ActualHeight - 200; //上下余白lblScorerName
            double cmbGroupBoxHeight = availableHeight / 2;
            double scrollViewerHeight = (availableHeight / 2) - 85;  //btnAddRange、上下余白
            groupBoxQuestionScorerAssign.Height = cmbGroupBoxHeight;
            groupBoxSheetScorerAssign.Height = cmbGroupBoxHeight;
            scrollViewerQuestionScorerAssign.Height = scrollViewerHeight;
            scrollViewerSheetScorerAssign.Height = scrollViewerHeight;
        }
    }
}
