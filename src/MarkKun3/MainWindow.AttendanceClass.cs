/*
 * Drives the attendance views of the main window, where years hold subjects and subjects hold
 * coursework, each stored as a data unit with name/value option rows. The window-opening methods
 * first resolve the target TestData from the tree view when ucTvData exists, or otherwise from the
 * attendance panel and subject table selection. They then open a modal window fed from
 * dataunitEntity and the connection strings and paths kept on the window. After the dialog closes,
 * the code refreshes the tree node or the subject and work tables and reselects the affected row.
 * The absence-alert builders group year data units by numbering type into a DataSet whose tables
 * line up index by index with three parallel out lists.
 */
using Core;
using Definition;
using ScoringResultUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MarkKun3
{
    public partial class MainWindow : Window
    {
        #region Const Classs method
        /// <summary>
        /// 年度配下の科目を、日数と時限のチェック条件に応じて表示・非表示にする。
        /// </summary>
        /// <param name="w"></param>
        /// <param name="yearID"></param>
        /// <param name="checkList_Days"></param>
        /// <param name="checkList_Hour"></param>
        private void changevisibleChildren(MainWindow w, long yearID, List<string> checkList_Days, List<string> checkList_Hour)
        {
            // Shows or collapses each direct child of the year. A child is visible only when its
            // att_Days value is in checkList_Days and its att_Hour value is in checkList_Hour, and
            // an empty list accepts any value. Example: an empty days list and an hour list of
            // {"2"} show a child whose att_Hour is "2" whatever its att_Days, and collapse one
            // whose att_Hour is "3". The child ID list comes from this window's dataunitEntity,
            // while each child's DataSet comes from w's.
            List<long> childIdList = dataunitEntity.GetChildDataunitIdList(yearID);
            foreach (long childId in childIdList)
            {
                TestData childTest = GetTestData(w.ucTvData.tvData, childId);
                DataSet childDs = w.dataunitEntity.GetDataunitDs(childId);
                // Both values start empty, so a child without these options matches only an empty
                // check list or a list that contains the empty string.
                string days = "";
                string hour = "";
                bool isVisibleDays = false;
                bool isVisibleHour = false;
                // Option rows are read only when the key table has a row; otherwise days and hour
                // keep their empty defaults. If the same option name appears in more than one row,
                // the last row wins.
                if (childDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
                {
                    foreach (DataRow row in childDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                    {
                        switch ((string)row[DataunitEntity.GetColumnName_OptionTable_OptionName()])
                        {
                            case "att_Days":
                                days = row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                                break;
                            case "att_Hour":
                                hour = row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                                break;
                        }
                    }
                }
                if (checkList_Days.Count == 0)
                {
                    isVisibleDays = true;
                }
                else
                {
                    foreach (string checkDays in checkList_Days)
                    {
                        if (days == checkDays)
                        {
                            isVisibleDays = true;
                            break;
                        }
                    }
                }
                if (checkList_Hour.Count == 0)
                {
                    isVisibleHour = true;
                }
                else
                {
                    foreach (string checkHour in checkList_Hour)
                    {
                        if (hour == checkHour)
                        {
                            isVisibleHour = true;
                            break;
                        }
                    }
                }
                // Both checks must pass. Failing either one collapses the node, so it takes no
                // layout space in the tree.
                if (isVisibleDays & isVisibleHour)
                {
                    childTest.setVisibility(Visibility.Visible);
                }
                else
                {
                    childTest.setVisibility(Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// 選択中の科目のDataUnitIDを返す。
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public static long GetSelectedSubjectID(MainWindow w)
        {
            // Delegates to the attendance panel, which holds the subject selection used by the
            // table-mode paths below.
            return w.ucAttPanel.getSelectionDataUnitID_Subject();
        }

        /// <summary>
        /// 作業を作成するウィンドウを呼び出す。
        /// </summary>
        /// <param name="w"></param>
        /// <param name="parentID"></param>
        /// <param name="testType"></param>
        public static void CallCreateWork(MainWindow w, long parentID, TestData.EnumTestType testType)
        {
            // The DataSet for the newData value is fetched before the dialog and handed to
            // WorkWindow. After an accepted dialog, the created row is read back from
            // ww.dataunitDs.
            DataSet dataUnitDs = w.dataunitEntity.GetDataunitDs(newData);
            List<string> testNameList = new List<string>();
            TestData parentData = null;
            // Without a tree view the parent is looked up as an att_subject node; with one, it is
            // found in the tree items by ID.
            if (w.ucTvData == null)
            {
                parentData = w.getTargetTestData(parentID, TestData.EnumTestType.att_subject);
            }
            else
            {
                parentData = GetTestData(w.ucTvData.tvData, parentID);
            }

            // The names of every existing child of the parent go to WorkWindow, along with
            // parentID, the selected year and the sheet settings.
            foreach (TestData childData in parentData.children)
            {
                testNameList.Add(childData.name);
            }
            WorkWindow ww = new WorkWindow(
                w.dataunitEntity,
                dataUnitDs,
                parentID,
                w.selectDataUnitID_Year,
                testType,
                w.sheetInfoConnectionString,
                w.customSheetDirectoryPath,
                w.markKunSettingFilePath,
                testNameList);
            ww.Owner = w;

            // Only an accepted dialog (true) changes the view; false or null leaves the tree and
            // tables as they were.
            if (ww.ShowDialog() == true)
            {
                // With a populated tree, the dialog's DataSet and parentID are handed to
                // SetTestData and the method returns without touching the work table.
                if (w.ucTvData != null && w.ucTvData.tvData.Items.Count > 0)
                {
                    SetTestData(w, ww.dataunitDs, parentID);
                    return;
                }
                // In table mode the new node is attached under the subject, then the work table is
                // reloaded for that subject. The reload has to come before getRowIndex, or the new
                // row would not be found for selection.
                SetTestData_Att(w, ww.dataunitDs, parentID, TestData.EnumTestType.att_subject);
                w.ucWorkTable.setDataSource(parentID);
                // The new work's ID is read from the first key table row of the dialog's DataSet
                // and then selected in column 1 of the reloaded work table.
                long workDataUnitID = (long)ww.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0]
                                            [DataunitEntity.GetColumnName_KeyTable_ID()];
                w.ucWorkTable.setSelectDataUnitID(workDataUnitID);
                w.ucWorkTable.DataGridSelectCell(w.ucWorkTable.getRowIndex(workDataUnitID), 1, false);
            }
        }

        /// <summary>
        /// Opens the absence-filter window modally with alert tables and parallel lists shaped like
        /// those of getAttendanceAlartDs, then reselects the subject table's current row.
        /// AttendanceRate is truncated by the int cast, so 79.9 is passed as 79.
        /// </summary>
        public void callAttendanceFillterWindow(
            MainWindow w,
            int days,
            DataSet attendanceAlartDs,
            int AbsentCount,
            double AttendanceRate,
            List<string[]> namelistColumnArrayList,
            List<List<string>> isKeyColumnsList,
            List<List<long>> yearIdsList
            )
        {
            AttendanceOutputUI.AttendanceFillterWindow aaw = new AttendanceOutputUI.AttendanceFillterWindow(
                                                                    w.settingConnectionString,
                                                                    attendanceAlartDs,
                                                                    (int)AttendanceRate,
                                                                    AbsentCount,
                                                                    0,
                                                                    days,
                                                                    namelistColumnArrayList,
                                                                    isKeyColumnsList,
                                                                    yearIdsList);
            aaw.Icon = w.Icon;
            aaw.Owner = w;
            aaw.ShowDialog();

            // The row index is looked up from the currently selected data unit ID, so the same
            // subject stays highlighted after the modal window closes.
            w.ucSubjectTable.DataGridSelectCell(w.ucSubjectTable.getRowIndex(w.ucSubjectTable.getSelectionDataUnitID()), 1, false);
        }
        /// <summary>
        /// Returns the year that starts in April: any time from January to March of year Y gives Y
        /// - 1, and April onward gives Y.
        /// </summary>
        private int getNowNendo()
        {
            DateTime time = DateTime.Now;
            //年度の設定
            int nendo = time.Year;
            if (time.Month < 4)
            {
                nendo--;
            }
            return nendo;
        }

        /// <summary>
        /// 出席クラスで使う控え選択欠席アラートを作るためのcolumnbinding情報の作成
        /// </summary>
        /// <param name="w"></param>
        /// <param name="AttendancePercent"></param>
        /// <param name="tmpAbsentCount"></param>
        /// <param name="days"></param>
        /// <param name="namelistColumnArrayList"></param>
        /// <param name="isKeyColumnsList"></param>
        /// <param name="yearIdsList"></param>
        /// <returns></returns>
        public DataSet getAttendanceAlartDs(
           MainWindow w,
           double AttendancePercent,
           int tmpAbsentCount,
           int days,
           out List<string[]> namelistColumnArrayList,
           out List<List<string>> isKeyColumnsList,
           out List<List<long>> yearIdsList)
        {
            // The current April-based year, as text, selects which year data units are searched
            // for each numbering type.
            string nowNendo = w.getNowNendo().ToString();

            // One AttendanceEntity on the settings connection serves all three numbering-type
            // queries.
            AttendanceEntity entity = AttendanceEntity.CreateAttendanceEntity(w.settingConnectionString);
            // yearの情報を得る

            DataSet ds = new DataSet();

            // The three out lists run parallel to ds.Tables: each table added also appends its
            // column array, key column list and year ID list at the same index. Example: if the
            // number query yields rows, the grade-class query none and the custom query some, ds
            // holds 番号 then カスタム and every list has two entries in that order.
            yearIdsList = new List<List<long>>();

            namelistColumnArrayList = new List<string[]>();
            // These locals receive out values from getAttendanceAlartDt. A type with no year data
            // units leaves them null, but then it adds nothing to the lists either.
            string[] namelistNumberColumnArray = null;
            string[] namelistGradeClassNumberColumnArray = null;
            string[] namelistCustomColumnArray = null;

            isKeyColumnsList = new List<List<string>>();
            List<string> NumberIsKeyColumns = null;
            List<string> GradeClassNumberIsKeyColumns = null;
            List<string> CustomIsKeyColumns = null;

            // Year data units of the current year that use the plain number type. An empty list
            // skips the alert query for that type, and the grade-class and custom blocks below
            // repeat the same pattern.
            List<long> numberYearList = entity.getTargetYearDataUnitTable(nowNendo, ((int)MainModel.numberType.number).ToString());
            if (numberYearList.Count > 0)
            {
                DataTable dt = w.getAttendanceAlartDt(
                       w,
                       numberYearList,
                       entity,
                       tmpAbsentCount,
                       AttendancePercent,
                       days,
                       out namelistNumberColumnArray,
                       out NumberIsKeyColumns);
                // A table with no rows is dropped together with its column and key data, so ds
                // holds only types that produced alerts and may have no tables at all.
                if (dt.Rows.Count > 0)
                {
                    // The table name tells consumers which numbering type the table belongs to.
                    // The names must stay distinct, since a DataSet rejects two tables with the
                    // same name.
                    dt.TableName = "番号";
                    ds.Tables.Add(dt);
                    namelistColumnArrayList.Add(namelistNumberColumnArray);
                    isKeyColumnsList.Add(NumberIsKeyColumns);
                    yearIdsList.Add(numberYearList);
                }

            }
            List<long> gradeClassNumberYearList = entity.getTargetYearDataUnitTable(nowNendo, ((int)MainModel.numberType.gradeClassNumber).ToString());
            if (gradeClassNumberYearList.Count > 0)
            {
                DataTable dt = w.getAttendanceAlartDt(
                    w,
                    gradeClassNumberYearList,
                    entity,
                    tmpAbsentCount,
                    AttendancePercent,
                    days,
                    out namelistGradeClassNumberColumnArray,
                    out GradeClassNumberIsKeyColumns);
                if (dt.Rows.Count > 0)
                {
                    dt.TableName = "年クラス番号";
                    ds.Tables.Add(dt);
                    namelistColumnArrayList.Add(namelistGradeClassNumberColumnArray);
                    isKeyColumnsList.Add(GradeClassNumberIsKeyColumns);
                    yearIdsList.Add(gradeClassNumberYearList);
                }
            }
            List<long> customizeYearList = entity.getTargetYearDataUnitTable(nowNendo, ((int)MainModel.numberType.customize).ToString());
            if (customizeYearList.Count > 0)
            {
                DataTable dt = w.getAttendanceAlartDt(
                    w,
                    customizeYearList,
                    entity,
                    tmpAbsentCount,
                    AttendancePercent,
                    days,
                    out namelistCustomColumnArray,
                    out CustomIsKeyColumns);
                if (dt.Rows.Count > 0)
                {
                    dt.TableName = "カスタム";
                    ds.Tables.Add(dt);
                    namelistColumnArrayList.Add(namelistCustomColumnArray);
                    isKeyColumnsList.Add(CustomIsKeyColumns);
                    yearIdsList.Add(customizeYearList);
                }
            }

            return ds;
        }
        /// <summary>
        /// Gives the same output shape as getAttendanceAlartDs, but for the one year selected in
        /// the window. That year's numberType option picks exactly one branch, so ds holds at most
        /// one table and each list at most one entry.
        /// </summary>
        public DataSet getAttendanceAlartDs_TargetYear(
            MainWindow w,
            double AttendancePercent,
            int tmpAbsentCount,
            int days,
            out List<string[]> namelistColumnArrayList,
            out List<List<string>> isKeyColumnsList,
            out List<List<long>> yearIdsList)
        {
            string nowNendo = w.getNowNendo().ToString();

            AttendanceEntity entity = AttendanceEntity.CreateAttendanceEntity(w.settingConnectionString);
            // yearの情報を得る

            DataSet ds = new DataSet();

            yearIdsList = new List<List<long>>();

            namelistColumnArrayList = new List<string[]>();
            string[] namelistNumberColumnArray = null;
            string[] namelistGradeClassNumberColumnArray = null;
            string[] namelistCustomColumnArray = null;

            isKeyColumnsList = new List<List<string>>();
            List<string> NumberIsKeyColumns = null;
            List<string> GradeClassNumberIsKeyColumns = null;
            List<string> CustomIsKeyColumns = null;

            // int.Parse throws if the selected year's numberType value is not an integer. An
            // integer matching none of the three types leaves ds and all three lists empty.
            int numberType = int.Parse(this.dataunitEntity.GetOptionValue(w.selectDataUnitID_Year, "numberType"));

            List<long> targetYearList = new List<long>();
            // This single-element list is both the query input and the year ID list returned next
            // to the table.
            targetYearList.Add(w.selectDataUnitID_Year);

            if (numberType == (int)MainModel.numberType.number)
            {
                DataTable dt = w.getAttendanceAlartDt(
                    w,
                    targetYearList,
                    entity,
                    tmpAbsentCount,
                    AttendancePercent,
                    days,
                    out namelistNumberColumnArray,
                    out NumberIsKeyColumns);
                if (dt.Rows.Count > 0)
                {
                    dt.TableName = "番号";
                    ds.Tables.Add(dt);
                    namelistColumnArrayList.Add(namelistNumberColumnArray);
                    isKeyColumnsList.Add(NumberIsKeyColumns);
                    yearIdsList.Add(targetYearList);
                }

            }
            else if (numberType == (int)MainModel.numberType.gradeClassNumber)
            {
                DataTable dt = w.getAttendanceAlartDt(
                    w,
                    targetYearList,
                    entity,
                    tmpAbsentCount,
                    AttendancePercent,
                    days,
                    out namelistGradeClassNumberColumnArray,
                    out GradeClassNumberIsKeyColumns);
                if (dt.Rows.Count > 0)
                {
                    dt.TableName = "年クラス番号";
                    ds.Tables.Add(dt);
                    namelistColumnArrayList.Add(namelistGradeClassNumberColumnArray);
                    isKeyColumnsList.Add(GradeClassNumberIsKeyColumns);
                    yearIdsList.Add(targetYearList);
                }
            }
            else if (numberType == (int)MainModel.numberType.customize)
            {
                DataTable dt = w.getAttendanceAlartDt(
                    w,
                    targetYearList,
                    entity,
                    tmpAbsentCount,
                    AttendancePercent,
                    days,
                    out namelistCustomColumnArray,
                    out CustomIsKeyColumns);
                if (dt.Rows.Count > 0)
                {
                    dt.TableName = "カスタム";
                    ds.Tables.Add(dt);
                    namelistColumnArrayList.Add(namelistCustomColumnArray);
                    isKeyColumnsList.Add(CustomIsKeyColumns);
                    yearIdsList.Add(targetYearList);
                }
            }
            return ds;
        }


        /// <summary>
        /// 科目の編集ウィンドウを呼び出すメソッド。
        /// 分割しているので、
        /// </summary>
        public void call_EditAtt_Subject_Click(object sender, RoutedEventArgs e)
        {
            // Public wrapper around the private EditAtt_Subject_Click, forwarding sender and e
            // unchanged.
            EditAtt_Subject_Click(sender, e);
        }
        /// <summary>
        /// 科目の内容を編集するためのウィンドウを表示する。
        /// 科目が張り付いているItemの編集ボタンから呼び出されるメソッド。
        /// </summary>
        private void EditAtt_Subject_Click(object sender, RoutedEventArgs e)
        {
            // The subject comes from the attendance panel selection when there is no tree view,
            // and otherwise from the tree's selected item. The as cast leaves test null if that
            // item is not a TestData.
            TestData test = null;

            if (this.ucTvData == null)
            {
                long DataUnitID = ucAttPanel.getSelectionDataUnitID_Subject();
                test = getTargetTestData(DataUnitID, TestData.EnumTestType.att_subject);
            }
            else
            {
                test = this.ucTvData.tvData.SelectedItem as TestData;
            }

            // The subject's own DataSet is what SubjectWindow edits and later exposes as
            // subw.dataunitDs.
            DataSet dataUnitDs = dataunitEntity.GetDataunitDs(test.id);
            DataSet parentDs = dataunitEntity.GetDataunitDs(test.parentID);

            List<string> testNameList = new List<string>();

            TestData yearData = null;

            // The sibling names come from the subject's tree parent when the tree is populated,
            // and otherwise from the year currently selected in the window.
            if (this.ucTvData != null && this.ucTvData.tvData.Items.Count > 0)
            {
                yearData = GetTestData(this.ucTvData.tvData, test.parentID);
            }
            else
            {
                yearData = getTargetTestData(this.selectDataUnitID_Year, TestData.EnumTestType.att_year);
            }

            // 親データすべてを格納
            foreach (TestData childData in yearData.children)
            {
                testNameList.Add(childData.name);
            }
            // 日数と時限の情報を得る
            AttendanceEntity entity = AttendanceEntity.CreateAttendanceEntity(this.settingConnectionString);
            // SubjectWindow receives the names of every subject under that year, including this
            // subject's own, plus the AttendanceEntity created just above on the settings
            // connection.
            SubjectWindow subw = new SubjectWindow(
                dataunitEntity,
                dataUnitDs,
                test.parentID,
                this.markKunSettingFilePath,
                this.sheetInfoConnectionString,
                customSheetDirectoryPath,
                testNameList,
                entity
                );
            subw.Owner = this;
            subw.Icon = this.Icon;

            // 親SubjectのDataRowを取得して、NamelistBaseにその情報を渡す。
            if ((bool)subw.ShowDialog())
            {
                // In tree mode the node's display name is rebuilt from the saved subject name plus
                // the option suffixes. Example: name N with att_Days D, att_Hour 3 and teacher T
                // becomes "N_D_3時限_T", and empty options add nothing.
                string days = "";
                string hour = "";
                string teacher = "";
                if (this.ucTvData != null && this.ucTvData.tvData.Items.Count > 0)
                {
                    getAttSubjectOptionValue(this.dataunitEntity.OptionDt, test.id, out days, out hour, out teacher);
                    test.name = (string)subw.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0]
                                       [DataunitEntity.GetColumnName_keyTable_DataunitName()] + days + hour + teacher;
                }
                else
                {
                    // In table mode the subject table is reloaded for the year and the day/period
                    // filter rows are refreshed. The edited subject is then reselected in column
                    // 0, which lets the panel label read its name from the table.
                    this.ucSubjectTable.setDataSource(this.selectDataUnitID_Year);
                    ucSbjFillterPanel.setFillterRowDayAndHour();
                    this.ucSubjectTable.DataGridSelectCell(this.ucSubjectTable.getRowIndex(test.id), 0, false);
                    // 編集した後、科目名をttlabelに表示する
                    this.ucAttPanel.setSubjectStr(this.ucSubjectTable.getSelectSubjectName());
                }

                // TableのみだとItems欄に存在するが、切り替えた後の再度表示しなおした時に、削除した情報がのこってしまう。
                // その見え方を修正するため
                //状態進行度
                SetStatusOfAtt_Subject(test, this.ucSbjFillterPanel, this.ucSubjectTable);
            }

        }

        /// <summary>
        /// 科目ボタンに情報を表示するメソッド。
        /// </summary>
        /// <param name="exam"></param>
        protected virtual void SetStatusOfAtt_Subject(TestData exam, ucSubjectFillterPanel ucNumValuePanel, UcMainSubjectTable ucMainSbjTable)
        {
            // Forwards to MainModel.SetStatusOfSubject. ucSubject and pnlYearInfo are passed by
            // ref, so that call can replace the values held in these fields. The method is
            // virtual, so a subclass can change how subject status is shown.
            MainModel.SetStatusOfSubject(exam,
                this.settingConnectionString,
                this.dataunitEntity,
                ref this.ucSubject,
                ref ucMainPanel_A.pnlYearInfo,
                ucNumValuePanel,
                ucMainSbjTable);
        }


        /// <summary>
        /// 年のボタンに情報を表示するメソッド。
        /// </summary>
        /// <param name="year"></param>
        protected virtual void SetStatusOfAtt_Year(TestData year, MainWindow w, UcNumberValuePanel ucNumValuePanel)
        {
            // Same pattern for a year: pnlYearInfo goes by ref, and the number-value panel built
            // for that year is passed in.
            MainModel.SetStatusOfYear(year,
                this.settingConnectionString,
                this.dataunitEntity,
                ref this.ucMainPanel_A.pnlYearInfo,
                w,
                ucNumValuePanel
                );
        }

        /// <summary>
        /// UcMainWorkTableの
        /// </summary>
        /// <param name="DataUnitID"></param>
        /// <param name="_w"></param>
        /// <param name="dataunitType"></param>
        public static void call_SelectionChanged_Table(long DataUnitID, MainWindow _w, TestData.EnumTestType dataunitType)
        {
            // Static entry that calls the protected virtual method on the given window instance,
            // so any override on that instance runs.
            _w.SelectionChanged_Table(DataUnitID, dataunitType);
        }
        /// <summary>
        /// SelectTable(StackPanel?)で選択されていたPanelのChildrenを削除して、
        /// 新しいPanelのChildrenを生成するメソッドをCallさせるメソッド。
        /// </summary>
        protected virtual void SelectionChanged_Table(long dataUnitID, TestData.EnumTestType dataunitType)
        {
            //選択項目に応じて、下のボタンを変化させる

            this.stackPanel.Children.Clear();

            // stackPanel has already been emptied, so each branch only adds the panel for the new
            // selection. A null lookup result falls to the else branch, which is the top-folder
            // case.
            TestData test = getTargetTestData(dataUnitID, dataunitType);

            if (test != null)
            {
                //一旦stackPanelはclearする。

                switch (dataunitType)
                {
                    case TestData.EnumTestType.att_year:
                        // A year's UcNumberValuePanel is built once and cached by year ID, and
                        // later selections of that year reuse it. The user config values, with
                        // defaults 100, 0 and 0 when unset, therefore apply only when the panel is
                        // created.
                        if (!ucYearUcNumberValuePanelDictionary.ContainsKey(test.id))
                        {
                            //各テスト種別ごとに保存してある情報を参照し生成する。
                            int AttendancePercentValue = Core.ConfigControler.GetUserConfigValue<int>("AttendancePercentValue", 100);
                            int AttendanceAbsenceCountValue = Core.ConfigControler.GetUserConfigValue<int>("AttendanceAbsenceCountValue", 0);
                            int AttendanceFillterIndex = Core.ConfigControler.GetUserConfigValue<int>("AttendanceFillterIndex", 0);

                            // namelistBaseParentID becomes the first child, in children order,
                            // that has at least one examinee; it stays -1 when none has any. Each
                            // child costs one examinee-count query until a match is found.
                            long namelistBaseParentID = -1;
                            foreach (TestData child in test.children)
                            {
                                int examineeCount = NamelistEntity.GetExamineeCount(this.settingConnectionString, child.id, settingDbType);
                                if (examineeCount > 0)
                                {
                                    namelistBaseParentID = child.id;
                                    break;
                                }
                            }
                            // Both ID arguments are the year's own ID.
                            DataTable nlbProperties = MainModel.GetNamelistbaseProperties_Year(this.dataunitEntity, test.id, test.id, this.markKunSettingFilePath, this.settingConnectionString);

                            UcNumberValuePanel numberPanel = new UcNumberValuePanel(this, namelistBaseParentID, this.settingConnectionString, AttendancePercentValue, AttendanceAbsenceCountValue, AttendanceFillterIndex, nlbProperties);
                            ucYearUcNumberValuePanelDictionary.Add(test.id, numberPanel);
                        }

                        // Runs on every year selection, whether the panel was just created or came
                        // from the cache, and clears the test info text box.
                        this.SetStatusOfAtt_Year(test, this, this.ucYearUcNumberValuePanelDictionary[test.id]);
                        ucMainPanel_P.tbxTestInfo.Text = "";
                        break;
                    case TestData.EnumTestType.att_subject:
                        // For a subject, the subject button panel is shown, its status is
                        // refreshed, and the work table is loaded with that subject's items.
                        this.stackPanel.Children.Add(this.ucSubject);
                        this.SetStatusOfAtt_Subject(test, this.ucSbjFillterPanel, this.ucSubjectTable);
                        this.ucWorkTable.setDataSource(dataUnitID);
                        break;

                    case TestData.EnumTestType.att_coursework:
                        // For coursework, the work panel is shown, its status is set, and the work
                        // table's context menu is tied to that panel.
                        this.stackPanel.Children.Add(this.ucWork);
                        this.SetStatusOfTest(test);
                        this.ucWorkTable.setIsEnabledContextMenu(this.ucWork);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // topfolderをえらんでいるときはこっち
                this.ucSubject = new UcMainSubjectButton(this, this.markKunSetting);

                // A new UcMainSubjectButton replaces the field on each top-folder selection. When
                // no year is selected (stored as -1), its create-subject-list button is disabled.
                if (this.selectDataUnitID_Year == -1)
                {
                    this.ucSubject.btnCreateSubjectList.IsEnabled = false;
                }
                this.stackPanel.Children.Add(this.ucSubject);

                // The work table is loaded for whichever subject the attendance panel currently
                // has selected.
                long subjectDataUnitID = ucAttPanel.getSelectionDataUnitID_Subject();
                ucWorkTable.setDataSource(subjectDataUnitID);
                if (this.ucMainPanel_P != null) { this.ucMainPanel_P.tbxTestInfo.Text = ""; }
            }
        }

        /// <summary>
        /// yearを編集するウィンドウを呼び出すメソッドを呼び出すメソッド。
        /// </summary>
        public void call_EditYear_Click(object sendet, RoutedEventArgs e)
        {
            // Public wrapper forwarding to the private year editor.
            EditYear_Click(sendet, e);
        }
        /// <summary>
        /// 年度を編集するウィンドウを開くメソッドを呼び出す。
        /// </summary>
        private void EditYear_Click(object sendet, RoutedEventArgs e)
        {

            // The year comes from selectDataUnitID_Year when there is no tree view, and otherwise
            // from the tree's selected item.
            TestData test = null;

            if (this.ucTvData == null)
            {
                test = getTargetTestData(this.selectDataUnitID_Year, TestData.EnumTestType.att_year);
            }
            else
            {
                test = this.ucTvData.tvData.SelectedItem as TestData;
            }

            DataSet dataUnitDs = dataunitEntity.GetDataunitDs(test.id);
            DataTable nbProperties = GetNamelistBasePropertiesDt(this, test);

            // dataunitEntity is passed by ref, so YearWindow can replace the entity instance that
            // this window holds.
            YearWindow yw = new YearWindow(
                ref this.dataunitEntity,//とりあえずここはrefです。
                dataUnitDs,
                test.parentID,
                this.markKunSettingFilePath);
            yw.Owner = this;
            yw.Icon = this.Icon;
            if ((bool)yw.ShowDialog())
            {
                // In tree mode the node is renamed from the saved key row and its status is
                // refreshed with the cached number panel. In table mode a fresh node is built from
                // the dialog's DataSet under the year's parent, typed att_topFolder.
                if (this.ucTvData != null && this.ucTvData.tvData.Items.Count > 0)
                {
                    test.name = (string)yw.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0]
                                 [DataunitEntity.GetColumnName_keyTable_DataunitName()];
                    this.SetStatusOfAtt_Year(test, this, ucYearUcNumberValuePanelDictionary[test.id]);
                }
                else
                {
                    SetTestData_Att(this, yw.dataunitDs, test.parentID, TestData.EnumTestType.att_topFolder);
                }
            }
        }

        /// <summary>
        /// OptionTableから、datasetの親IDを指定して、２乗のなかみを展開する。
        /// </summary>
        /// <param name="days"></param>
        /// <param name="hour"></param>
        public static void getAttSubjectOptionValue(DataTable OptionDt, long TestDataID, out string days, out string hour, out string teacherName)
        {
            // All three outputs default to empty, so missing or blank options add nothing to a
            // name built from them.
            days = "";
            hour = "";
            teacherName = "";
            // Only option rows whose parent ID column equals TestDataID are read; Field<long>
            // requires that column to hold a long.
            var query = from DataRow r in OptionDt.AsEnumerable()
                        where r.Field<long>(Definition.DataunitEntity.GetColumnName_OptionTable_ParentID()) == TestDataID
                        select r;
            foreach (DataRow row in query)
            {
                switch ((string)row[DataunitEntity.GetColumnName_OptionTable_OptionName()])
                {
                    // Each non-empty value gets a leading underscore, and the hour also gets the
                    // 時限 suffix, so the values join straight onto a name: att_Hour "3" yields
                    // "_3時限". A later row with the same option name overwrites an earlier one.
                    case "att_Days":
                        if (row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString().Length > 0)
                        {
                            days = "_" + row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                        }
                        ;
                        break;
                    case "att_Hour":
                        if (row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString().Length > 0)
                        {
                            hour = "_" + row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString() + "時限";
                        }
                        break;
                    case "att_TeacherName":
                        if (row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString().Length > 0)
                        {
                            teacherName = "_" + row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// DataunitItemを削除するメソッドを呼び出すメソッドを呼び出す。
        /// 科目の編集ウィンドウを呼び出すメソッド。
        /// </summary>
        public void call_Remove_Click(object sender, RoutedEventArgs e, TestData.EnumTestType testType, long selecctedDataUnitID = -1)
        {
            // The test type is stored on the attendance panel before Remove_Click runs. For a
            // year, a passed ID other than the default -1 also replaces selectDataUnitID_Year, so
            // that year becomes the target.
            ucAttPanel.SelectTestType = testType;
            if (testType == TestData.EnumTestType.att_year && selecctedDataUnitID != -1)
            {
                this.selectDataUnitID_Year = selecctedDataUnitID;
            }

            this.Remove_Click(sender, e);
        }


        /// <summary>
        /// 複数科目削除ボタンのClickイベントから、処理を移動させる。
        /// </summary>
        public void call_RemoveManyItem_Click(object sender, RoutedEventArgs e, TestData.EnumTestType testType, long selecctedDataUnitID = -1)
        {
            // Same preparation as call_Remove_Click, after which the multi-item removal runs.
            ucAttPanel.SelectTestType = testType;
            if (testType == TestData.EnumTestType.att_year && selecctedDataUnitID != -1)
            {
                this.selectDataUnitID_Year = selecctedDataUnitID;
            }

            RemoveManyItems_Click(sender, e);
        }

        /// <summary>
        /// DataunitItemをコピーするメソッドを呼び出すメソッド。
        /// 科目の編集ウィンドウを呼び出すメソッド。
        /// </summary>
        public void call_SubjectCopy_Click(object sender, RoutedEventArgs e, TestData.EnumTestType testType, long selecctedDataUnitID = -1)
        {
            // Only sender and e reach SubjectCopy_Click.
            this.SubjectCopy_Click(sender, e);
        }

        /// <summary>
        /// 新規作成した学年や、クラスの情報が格納されたDataset情報をもとに、
        /// 新規TestDataをとりあえず作成する。
        /// </summary>
        /// <param name="w"></param>
        /// <param name="dataUnitDs"></param>
        /// <param name="parentID"></param>
        public static void SetTestData_Att(MainWindow w, DataSet dataUnitDs, long parentID, TestData.EnumTestType parentTestType)
        {
            //あたらしく親学年IDが指定されたTestData（親IDをparentIDとした学年を親に持つ）を作成するメソッド。
            //そして、その親にこの親IDを格納する。

            //一旦 toplevelYearLevelをもとにTagetTestDataを保持して、そのChildrenに対してDataSetを引数にして
            //新規のTestDataを作成する。
            // 親ID（parentID)を引数として、このメソッドを呼び出す

            //yeardataunitでは０にすることで、
            TestData targetTestId = w.ucTvData == null
                ? w.getTargetTestData(parentID, parentTestType)
                : GetTestData(w.ucTvData.tvData, parentID);

            // 全く新しいtestDataを作成する。
            TestData test = CreateTestData(dataUnitDs, targetTestId, w.dataunitEntity);

            // A positive parentID attaches the new node under the parent found by
            // getTargetTestData with parentTestType, adds it to the parent's children and expands
            // the parent. Zero or less makes it a root entry in testDataList.
            if (parentID > 0)
            {
                //引数に受け取ったparentIDをもとに、対処の親となるTestDataを参照する。
                TestData parentTestData = w.getTargetTestData(parentID, parentTestType);
                //新規のDataUnitに対して親TestDataを設定する。
                test.parent = parentTestData;

                //親TestDataに対して新規作成のTestDataを子に参照する。
                parentTestData.children.Add(test);

                //その親TestDataは子TestDataのインスタンスを参照し、自計（親側）の展開を許可する。
                parentTestData.IsExpanded = true;
            }
            else
            {
                //それ以外
                w.testDataList.Add(test);
            }

            // The new node becomes selected in both cases.
            test.IsSelected = true;

            // Scrolls only in tree mode, and only for a root entry (parentID equal to noParent) or
            // a node directly under a topFolder. Because && binds tighter than ||, test.parent is
            // read only when parentID > 0, the case in which it was assigned above.
            if (w.ucTvData != null && (parentID == noParent || parentID > 0 && test.parent.testType == TestData.EnumTestType.topFolder))
            {
                //一番下の部分までスクロールさせる。
                ScrollViewer sv = w.GetFirstVisualChild<ScrollViewer>(w.ucTvData.tvData);
                // GetFirstVisualChild may find no ScrollViewer, in which case scrolling is
                // skipped.
                if (sv != null)
                {
                    sv.ScrollToEnd();
                }
            }
        }


        //作業を作成するメソッドを呼び出すメソッド
        /// <summary>
        /// 作業を作成するウィンドウを呼び出すメソッドを呼び出す。
        /// </summary>
        private void CreateWork_Click(object sender, RoutedEventArgs e)
        {
            // Creates coursework under the selected parent. OpenTreeViewItem runs only after the
            // dialog closes, because CallCreateWork blocks on ShowDialog.
            long parentID = MainWindow.GetSelectedParentID(this);

            MainWindow.CallCreateWork(this, parentID, TestData.EnumTestType.att_coursework);

            OpenTreeViewItem(this);
        }

        /// <summary>
        /// 出席科目詳細をContolするWindowを呼び出す
        /// </summary>
        /// <param name="w"></param>
        public static void CallAttendanceSubjectDetailWindow(MainWindow w)
        {
            // The subject is resolved by the same rule as the subject editor: panel selection
            // without a tree, tree selection with one.
            TestData test = null;
            if (w.ucTvData == null)
            {
                long DataUnitID = w.ucAttPanel.getSelectionDataUnitID_Subject();
                test = w.getTargetTestData(DataUnitID, TestData.EnumTestType.att_subject);
            }
            else
            {
                test = w.ucTvData.tvData.SelectedItem as TestData;
            }

            // Only the IDs of the subject's direct children are collected.
            List<long> childrenIdList = new List<long>();
            // 現在ある子供の同じ階層のyearTestDataのidだけを格納しておく。
            // 親以上にテストデータが移動することはまずないため
            // 親テストデータへのアクセスは必要ない。
            foreach (TestData childTest in test.children)
            {
                childrenIdList.Add(childTest.id);
            }

            List<string> sheetTypeList = createSheetTypeList(w.dataunitEntity, test);

            SheetInfoEntity sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, sheetTypeList.ToArray());

            // 出力先のディレクトリパスを取得する。
            string currentDepartment = DirectoryPathGetter.GetCurrentSaveDirectoryPath(test.id);

            //保存してある設定情報から、対象年度の名簿の情報のみを取得する
            RegistNamelistProperties(test, w);

            // RegistNamelistProperties has already run when these properties are read, and both ID
            // arguments are the subject's own ID.
            DataTable nlbProperties = MainModel.GetNamelistbaseProperties_Year(w.dataunitEntity, test.id, test.id, w.markKunSettingFilePath, w.settingConnectionString);

            // 選択中の科目の出力を行うウィンドウを呼び出す。
            AttendanceOutputUI.AttendanceSubjectDetailWindow window = new AttendanceOutputUI.AttendanceSubjectDetailWindow(
                                                                    w.settingConnectionString,
                                                                    test.id,
                                                                    w.dataunitEntity,
                                                                    childrenIdList,
                                                                    w.rootSaveDirectoryPath,
                                                                    nlbProperties);
            window.Icon = w.Icon;
            window.Owner = w;
            // The window is modal. Afterwards the subject row is reselected in column 1 and the
            // panel label is refreshed from the table.
            window.ShowDialog();

            w.ucSubjectTable.DataGridSelectCell(w.ucSubjectTable.getRowIndex(test.id), 1, false);
            // 編集した後、科目名をttlabelに表示する
            w.ucAttPanel.setSubjectStr(w.ucSubjectTable.getSelectSubjectName());
        }

        /// <summary>
        /// 出席科目ごとの出力項目管理をContolするWindowを呼び出す
        /// </summary>
        /// <param name="w"></param>
        public static void CallAttendanceSettingWindow(MainWindow w)
        {
            TestData test = null;
            long DataUnitID = 0;
            if (w.ucTvData == null)
            {
                DataUnitID = w.ucAttPanel.getSelectionDataUnitID_Subject();
                test = w.getTargetTestData(DataUnitID, TestData.EnumTestType.att_subject);

            }
            else
            {
                test = w.ucTvData.tvData.SelectedItem as TestData;
            }

            // The symbol file under rootSaveDirectoryPath is created before the subject's settings
            // are read locally.
            Core.attendanceSymbolControler.CreateAttendanceSymbolFile(w.rootSaveDirectoryPath);

            // DataUnitID is reassigned from test, so tree and table modes both read and save the
            // settings of the same node.
            DataUnitID = test.id;
            DataTable dt = Core.attendanceSymbolControler.getAttendanceSettingFromLocal(DataUnitID);

            AttendanceSettingUI.AttendanceSettingWindow asw = new AttendanceSettingUI.AttendanceSettingWindow(dt, Visibility.Collapsed);
            asw.Icon = w.Icon;
            asw.Owner = w;

            // The bool? result becomes "True" or "False" for bool.Parse, while a null result would
            // give an empty string and a FormatException. Only on True is the same DataTable
            // instance that was handed to the window saved back for this subject.
            if (bool.Parse(asw.ShowDialog().ToString()))
            {
                attendanceSymbolControler.setAttendanceSettingForLocal(DataUnitID, dt, w.rootSaveDirectoryPath);
            }
            // The subject row is reselected whether or not the dialog was accepted.
            w.ucSubjectTable.DataGridSelectCell(w.ucSubjectTable.getRowIndex(test.id), 1, false);
            // 編集した後、科目名をttlabelに表示する
            w.ucAttPanel.setSubjectStr(w.ucSubjectTable.getSelectSubjectName());

        }

        /// <summary>
        /// 出席率計算Windowを呼び出す。
        /// </summary>
        /// <param name="w"></param>
        public static void CallAttendanceRateWindow(MainWindow w)
        {
            TestData test = null;

            if (w.ucTvData == null)
            {
                // The year comes from selectDataUnitID_Year without a tree, and otherwise from the
                // tree's selected item.
                test = w.getTargetTestData(w.selectDataUnitID_Year, TestData.EnumTestType.att_year);
            }
            else
            {
                test = w.ucTvData.tvData.SelectedItem as TestData;
            }

            // The rate window receives at most one dictionary entry, keyed by the selected node's
            // ID.
            Dictionary<long, List<long>> childrenSubjectIdList = null;
            getYearChildrenIdList(out childrenSubjectIdList, test);

            DataTable nlbProperties = MainModel.GetNamelistbaseProperties_Year(w.dataunitEntity, test.id, test.id, w.markKunSettingFilePath, w.settingConnectionString);
            // 選択中の科目の出力を行うウィンドウを呼び出す。
            AttendanceOutputUI.AttendanceRateWindow window = new AttendanceOutputUI.AttendanceRateWindow(
                                                                    w.settingConnectionString,
                                                                    test.id,
                                                                    w.dataunitEntity,
                                                                    childrenSubjectIdList,
                                                                    nlbProperties);

            window.Icon = w.Icon;
            window.Owner = w;
            window.ShowDialog();

            w.ucSubjectTable.DataGridSelectCell(w.ucSubjectTable.getRowIndex(w.ucSubjectTable.getSelectionDataUnitID()), 1, false);
            // 編集した後、科目名をttlabelに表示する
            w.ucAttPanel.setSubjectStr(w.ucSubjectTable.getSelectSubjectName());

        }
        /// <summary>
        /// chilrenSubjectIdListをレリンク
        /// </summary>
        /// <param name="childrenSubjectIdList"></param>
        /// <param name="test"></param>
        public static void getYearChildrenIdList(out Dictionary<long, List<long>> childrenSubjectIdList, TestData test)
        {
            // Example: children A with two children, B with none and C with one give {test.id:
            // [A.id, C.id]}. When every child is childless, the dictionary stays empty rather than
            // holding an empty list.
            childrenSubjectIdList = new Dictionary<long, List<long>>();
            List<long> subjectIdList = new List<long>();
            // 現在ある子供の同じ階層のyearTestDataのidだけを格納しておく。
            // 親以上にテストデータが移動することはまずないため
            // 親テストデータへのアクセスは必要ない。
            // ここでは対象となる年（子供を持たない年度は弾かれる）
            foreach (TestData yearTest in test.children)
            {
                if (yearTest.children.Count > 0)
                    subjectIdList.Add(yearTest.id);
            }
            if (subjectIdList.Count > 0)
                childrenSubjectIdList.Add(test.id, subjectIdList);
        }

        /// <summary>
        /// 出席生徒詳細欠席回数グラフをContolするWindowを呼び出す
        /// </summary>
        /// <param name="w"></param>
        public static void CallAttendanceStudentDetailWindow(
            MainWindow w,
            int AttendancePercentValue,
            int AttendanceAbsenceCountValue,
            int AttendanceFillterIndex,
            Dictionary<string, string> keyValueFillterDictionary = null,
            bool existFillter = false
            )
        {
            TestData test = null;

            if (w.ucTvData == null)
            {
                test = w.getTargetTestData(w.selectDataUnitID_Year, TestData.EnumTestType.att_year);
            }
            else
            {
                test = w.ucTvData.tvData.SelectedItem as TestData;
            }
            // This initial list is replaced through the out parameter of
            // getManyYearChildrenIdList.
            List<long> childrenYearIdList = new List<long>();

            // 現在の年度の親の親学年ID
            getManyYearChildrenIdList(out childrenYearIdList, test, w);

            // Both ID arguments are the selected year's ID. The filter dictionary and existFillter
            // pass through unchanged and default to null and false.
            DataTable nlbProperties = MainModel.GetNamelistbaseProperties_Year(w.dataunitEntity, test.id, test.id, w.markKunSettingFilePath, w.settingConnectionString);

            // 選択中の科目の出力を行うウィンドウを呼び出す。
            AttendanceOutputUI.AttendanceStudentDetail window = new AttendanceOutputUI.AttendanceStudentDetail(
                                                                    w.settingConnectionString,
                                                                    test.id,
                                                                    w.dataunitEntity,
                                                                    childrenYearIdList,
                                                                    keyValueFillterDictionary,
                                                                    AttendancePercentValue,
                                                                    AttendanceAbsenceCountValue,
                                                                    AttendanceFillterIndex,
                                                                    existFillter,
                                                                    nlbProperties);

            window.Icon = w.Icon;
            window.Owner = w;
            window.ShowDialog();

            w.ucSubjectTable.DataGridSelectCell(w.ucSubjectTable.getRowIndex(w.ucSubjectTable.getSelectionDataUnitID()), 1, false);
            // 編集した後、科目名をttlabelに表示する
            w.ucAttPanel.setSubjectStr(w.ucSubjectTable.getSelectSubjectName());

        }
        /// <summary>
        /// 現在選択中の年度の横並びの年度で条件に合ったものを取得する
        /// </summary>
        /// <param name="childrenYearIdList"></param>
        /// <param name="test"></param>
        /// <param name="w"></param>
        public static void getManyYearChildrenIdList(out List<long> childrenYearIdList, TestData test, MainWindow w)
        {
            // Collects the siblings of test, meaning the children of its parent with test
            // included, that have at least one child and share test's numbering type, in parent
            // order. test.parent must be set, and each sibling's DataSet is loaded for the
            // comparison.
            childrenYearIdList = new List<long>();
            DataSet ds = w.dataunitEntity.GetDataunitDs(test.id);
            MainModel.numberType numberType = getTargetNumberType(ds);
            int att_Year = getTargetAtt_Year(ds);
            TestData parent = test.parent;
            foreach (TestData yearTest in parent.children)
            {
                if (yearTest.children.Count > 0)
                {
                    if (numberType == getTargetNumberType(w.dataunitEntity.GetDataunitDs(yearTest.id)))
                    {
                        childrenYearIdList.Add(yearTest.id);
                    }
                }
            }
        }
        /// <summary>
        /// 出力対象年度の番号種別をenumで返す
        /// </summary>
        /// <param name="dataunitDs"></param>
        /// <returns></returns>
        public static MainModel.numberType getTargetNumberType(DataSet dataunitDs)
        {
            // Defaults to number when the key table is empty or there is no numberType option.
            // With several numberType rows, the last recognised one wins.
            MainModel.numberType numberType = MainModel.numberType.number;
            // 万が一Columnが１つもなくても、一つだけのコード行で実行される。
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                foreach (DataRow row in dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                {
                    int intgkn;
                    MainModel.numberType tmpnumberType;
                    string optionName = (string)row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionName()];
                    switch (optionName)
                    {
                        case "numberType":
                            // Int32.Parse throws on a value that is not an integer. An integer
                            // matching none of the three types leaves numberType as it was.
                            intgkn = Int32.Parse(row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            tmpnumberType = (MainModel.numberType)Enum.Parse(typeof(MainModel.numberType), row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            if (intgkn == (int)MainModel.numberType.number)
                            {
                                numberType = MainModel.numberType.number;
                            }
                            else if (intgkn == (int)MainModel.numberType.gradeClassNumber)
                            {
                                numberType = MainModel.numberType.gradeClassNumber;
                            }
                            else if (intgkn == (int)MainModel.numberType.customize)
                            {
                                numberType = MainModel.numberType.customize;
                            }
                            break;
                    }
                }
            }
            return numberType;
        }
        /// <summary>
        /// 対象年度の出席番号登録で使う、年度情報をintで返す
        /// </summary>
        /// <param name="dataunitDs"></param>
        /// <returns></returns>
        public static int getTargetAtt_Year(DataSet dataunitDs)
        {
            // Returns 0 when the key table is empty or there is no att_Year option. The last
            // att_Year row wins, and a value that is not an integer throws from Int32.Parse.
            int att_Year = 0;
            // 万が一Columnが１つもなくても、一つだけのコード行で実行される。
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                foreach (DataRow row in dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                {
                    string optionName = (string)row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionName()];
                    switch (optionName)
                    {
                        case "att_Year":
                            att_Year = Int32.Parse(row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            break;
                    }
                }
            }
            return att_Year;
        }
        #endregion

    }
}
