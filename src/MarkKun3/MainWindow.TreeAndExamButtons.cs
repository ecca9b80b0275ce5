/*
 * Handles the main window's tree-menu and exam-management buttons: editing, deleting, hiding and
 * copying tests, opening the name-list and question-setting dialogs, and reading answer sheets.
 * Each action first resolves a target TestData. When ucTvData exists, the target is the selected
 * tree item; when it is null, the target comes from the attendance panel's selection through
 * getTargetTestData. Dialog actions show a modal window owned by this window. On success they
 * write back through dataunitEntity and refresh the status buttons through the SetStatusOf…
 * methods. Deletion updates the subject-group settings files first, then the database through
 * DataunitRemover, then the in-memory testDataList. Most handlers catch exceptions, write them to
 * a Log folder and show ErrorMessageWindow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Data;
using System.IO;
using Definition;
using Definition.License;
using Core;
using Core.Forms;
using static Definition.Enums;
using CommonConfirmerUI;
using NamelistIF;
using ReadSheetSorter;


namespace MarkKun3
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {

        #region 「ツリーメニュー」ボタン　クリックイベント

        /// <summary>
        /// Opens TestWindow modally for the test selected in the tree. If the user confirms, it
        /// takes back the edited name, optionally syncs name-list properties, renames the test in
        /// the subject-group settings and refreshes its status. It needs ucTvData to be non-null.
        /// testType is only passed through to the window.
        /// </summary>
        private void EditTest(TestData.EnumTestType testType)
        {
            // The cast yields null when the selection is not a TestData; the next line then
            // throws, because editData.id is read at once.
            TestData editData = ucTvData.tvData.SelectedItem as TestData;
            DataSet ds = dataunitEntity.GetDataunitDs(editData.id);

            bool isPrideren = License.GetLicense().CheckExistOption("prideren");
            string isCombineTestStr = dataunitEntity.GetOptionValue2(editData.id, "isCombineTest");
            // The option is stored as text. An empty string gives false, "True" or "false" are
            // parsed by bool.Parse regardless of case, and any other non-empty text throws
            // FormatException.
            bool isCombineTest = isCombineTestStr.Length > 0 ? bool.Parse(isCombineTestStr) : false;
            TestWindow window = new TestWindow(dataunitEntity, ds, editData.parentID, testType, sheetInfoConnectionString, customSheetDirectoryPath,
                 this.markKunSettingFilePath, markKunSetting, this.readSettingConnectionString, editData.IsFrameLess, isPrideren, isCombineTest);

            // Setting Owner keeps the dialog centred over and above this window while ShowDialog
            // blocks.
            window.Owner = this;
            window.Icon = this.Icon;
            // Only a true result triggers the write-back below; false or null (closed without
            // accepting) leaves the tree item and the settings files unchanged.
            bool? result = window.ShowDialog();
            if (result == true)
            {
                // The new name is read from row 0 of the key table in the window's own dataunitDs,
                // so that table must hold at least one row after editing.
                editData.name = (string)window.dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];

                // Name-list sync runs only when the copyNamelist_Test setting is on; the merged
                // property table is built first because CopyNamelist_Me takes it as input.
                if (this.markKunSetting.copyNamelist_Test)
                {
                    //名簿のプロパティに試験のプロパティを結合したDataTableを作る
                    DataTable npdt = GetNamelistBasePropertiesDt(this, editData);
                    //名簿管理測験群と試験のプロパティを同期とる
                    MainModel.CopyNamelist_Me(this.settingConnectionString, editData, npdt, this.dataunitEntity, this.markKunSettingFilePath);
                }
                //その後試験のステータスボタンの更新
                string subjectGroupXmslFilePath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(customSheetDirectoryPath)), "outputSettingMrk.xmsl");
                // The settings files sit two directory levels above customSheetDirectoryPath; for
                // example, C:\Data\Sheets\Custom resolves to C:\Data\outputSettingMrk.xssd.
                // RemoveData instead looks for the same file names directly under
                // rootSaveDirectoryPath.
                string subjectGroupXssdFilePath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(customSheetDirectoryPath)), "outputSettingMrk.xssd");
                subjectGroupMethodsUI subjectGroupUI = new subjectGroupMethodsUI(subjectGroupXmslFilePath, subjectGroupXssdFilePath, editData.id);

                // ChangeTest receives the freshly read name, so subject-group entries follow the
                // rename.
                subjectGroupUI.ChangeTest(editData.id, editData.name);

                // The status buttons are refreshed last, after the database and the settings files
                // reflect the edit.
                SetStatusOfTest(editData);
            }
        }
        
       
        /// <summary>
        /// ツリービューの削除ボタンがクリックされた時に行われるメッソド
        /// </summary>
       protected virtual void Remove_Click(object sender, RoutedEventArgs e)
        {
             // All deletion work happens in RemoveData. Any exception it throws ends here,
             // including one from a null target.
             try
             {
                 RemoveData();
             }
             catch (Exception exception)
             {
                 // Picks the log folder: the user setting RootSaveDirectoryPath is used when it
                 // names an existing directory. Null, an empty string or a missing directory fall
                 // back to the desktop. "Log" is then appended, e.g. D:\Saves\Log, or Desktop\Log
                 // if D:\Saves is gone. Every catch block in this class repeats this logic.
                 string logDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                 if (logDir == null || (logDir != null && Directory.Exists(logDir) == false))
                 {
                     logDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                 }
                 logDir = Path.Combine(logDir, "Log");

                 // The exception is written to a file under logDir and also shown in full via
                 // exception.ToString(), with a short task-specific message.
                 OutputException.OutputExceptionFile(exception, logDir, true);
                 ErrorMessageWindow.Show(
                     this,
                     ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                     "削除処理に失敗しました。",
                     exception.ToString());
             }
            }

       /// <summary>
       /// HideFolder_Click, HideExam_Click and HideTest_Click all make the identical
       /// MainModel.HideData call with this window, the tree control and the entity; only the
       /// failure message text differs between the three.
       /// </summary>
       protected virtual void HideFolder_Click(object sender, RoutedEventArgs e)
        {
             try
             {
                 MainModel.HideData(this, ucTvData, dataunitEntity);
             }
             catch (Exception exception)
             {
                 string logDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                 if (logDir == null || (logDir != null && Directory.Exists(logDir) == false))
                 {
                     logDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                 }
                 logDir = Path.Combine(logDir, "Log");

                 OutputException.OutputExceptionFile(exception, logDir, true);
                 ErrorMessageWindow.Show(
                     this,
                     ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                     "フォルダの非表示に失敗しました。",
                     exception.ToString());
             }
            }

       /// <summary>
       /// Same call as HideFolder_Click; only the error message differs.
       /// </summary>
       protected virtual void HideExam_Click(object sender, RoutedEventArgs e)
       {
            try
            {
                MainModel.HideData(this, ucTvData, dataunitEntity);
            }
            catch (Exception exception)
            {
                string logDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logDir == null || (logDir != null && Directory.Exists(logDir) == false))
                {
                    logDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDir = Path.Combine(logDir, "Log");

                OutputException.OutputExceptionFile(exception, logDir, true);
                ErrorMessageWindow.Show(
                    this,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    "試験の非表示に失敗しました。",
                    exception.ToString());
            }
        }

        /// <summary>
        /// Same call as HideFolder_Click; only the error message differs.
        /// </summary>
        protected virtual void HideTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainModel.HideData(this, ucTvData, dataunitEntity);
            }
            catch (Exception exception)
            {
                string logDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logDir == null || (logDir != null && Directory.Exists(logDir) == false))
                {
                    logDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDir = Path.Combine(logDir, "Log");

                OutputException.OutputExceptionFile(exception, logDir, true);
                ErrorMessageWindow.Show(
                    this,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    "テストの非表示に失敗しました。",
                    exception.ToString());
            }
        }

        
       
        /// <summary>
        /// Deletes one test after confirmation. The order is: resolve the target, drop its online
        /// working-user entry, delete it from the subject-group settings, remove the dataunit from
        /// the database, remove it from testDataList, and finally refresh the attendance tables
        /// when there is no tree.
        /// </summary>
        private void RemoveData()
        {
            // Cancel, or closing the OK/Cancel box with its close button (which reports Cancel),
            // leaves everything untouched.
            MessageBoxResult r = MessageBox.Show(
                this,
                "選択されている項目を削除してもよろしいでしょうか？",
                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                MessageBoxButton.OKCancel,
                MessageBoxImage.Exclamation);

            if (r == MessageBoxResult.OK)
            {
                TestData data = null;

                // Without a tree control, the target id depends on the panel's current test type.
                if (this.ucTvData == null)
                {
                    long dataUnitID = -1;
                    // att_subject and att_coursework read the panel's current selection, and
                    // att_year uses the stored year id. Any other type leaves dataUnitID at -1,
                    // which is passed to getTargetTestData as is.
                    switch (ucAttPanel.SelectTestType)
                    {
                        case TestData.EnumTestType.att_subject:
                            dataUnitID = ucAttPanel.getSelectionDataUnitID_Subject();
                            break;
                        case TestData.EnumTestType.att_coursework:
                            dataUnitID = ucAttPanel.getSelectionDataUnitID_Work();
                            break;
                        case TestData.EnumTestType.att_year:
                            dataUnitID = selectDataUnitID_Year;
                            break;
                    }
                    data = getTargetTestData(dataUnitID, ucAttPanel.SelectTestType);
                }
                else
                {
                    data = ucTvData.tvData.SelectedItem as TestData;
                }
                // data must be non-null from here on; its id drives every later deletion step.
                DataFolderIF.WorkingUser.RemoveOnlineWorkingUserForUserIDAndDataunitID(settingConnectionString, rootSaveDirectoryPath,
                    Core.BaseDAO.DBType.SQLite, data.id,this.dataunitEntity);

                string subjectGroupXmslFilePath = Path.Combine(rootSaveDirectoryPath, "outputSettingMrk.xmsl");
                string subjectGroupXssdFilePath = Path.Combine(rootSaveDirectoryPath, "outputSettingMrk.xssd");
                // Each deletion builds a fresh subjectGroupMethodsUI over the two settings files;
                // DeleteTest drops the entry for data.id.
                subjectGroupMethodsUI subjectGroupUI = new subjectGroupMethodsUI(subjectGroupXmslFilePath, subjectGroupXssdFilePath,data.id);
                subjectGroupUI.DeleteTest(data.id);
                //DataunitManager以下はデータベースの話
                DataunitRemover datuReme = new DataunitRemover();
                // dataunitEntity is passed by ref, so RemoveDataunit may replace the field's
                // instance; all later code reads whatever instance it leaves.
                datuReme.RemoveDataunit(dataunitEntity.ConnectionString, data.id, Core.BaseDAO.DBType.SQLite, ref dataunitEntity);

                //masterDataControlViewにあるつい表示データからのデータを削除と画面の更新
                RemoveTestData(this.testDataList,data.id);
                //出席ツリービュー削除
                if (this.ucTvData == null)
                {
                    // After a subject is removed, the subject table is rebound for the current
                    // year and the day, hour and text filters are reapplied. A new row is then
                    // selected so that the panel label matches the refreshed table.
                    if (ucAttPanel.SelectTestType == TestData.EnumTestType.att_subject)
                    { 
                        ucSubjectTable.setDataSource(selectDataUnitID_Year);
                        changevisibleRowChildren(this,this.selectDataUnitID_Year,ucSbjFillterPanel.checkList_Days,ucSbjFillterPanel.checkList_Hour,ucSbjFillterPanel.tbxSubjectFillter.Text);
                    
                        //科目一覧が更新されたので、クリアする。
                        int index = ucSubjectTable.getRowIndex(0); //クリアした
                        // Selects column 1 of the row that getRowIndex(0) returned, with the last
                        // argument false, then copies that row's subject name to the panel.
                        this.ucSubjectTable.DataGridSelectCell(index, 1, false);
                        ucAttPanel.setSubjectStr(this.ucSubjectTable.getSelectSubjectName());
                        
                    }
                    else if (ucAttPanel.SelectTestType == TestData.EnumTestType.att_coursework)
                    {
                        // After a coursework item is removed, the work table is rebound to the
                        // parent subject's items.
                        ucWorkTable.setDataSource(data.parentID);
                        
                        long rowDataUnitID = ucWorkTable.getSelectionDataUnitID();
                        // -1 means nothing is selected in the rebound table. The parent subject
                        // row is then selected and the subject selection-change handler is run, so
                        // the views that depend on it are rebuilt.
                        if (rowDataUnitID == -1)
                        {
                            ucSubjectTable.DataGridSelectCell(ucSubjectTable.getRowIndex(data.parentID), 1, false);
                            call_SelectionChanged_Table(data.parentID, this, TestData.EnumTestType.att_subject);
                        }
                        else
                        {
                            // Otherwise, the selection that remains is re-selected by its row
                            // index.
                            this.ucWorkTable.DataGridSelectCell(ucWorkTable.getRowIndex(rowDataUnitID), 1, false);
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Bulk deletion for the attendance panel's multi-selection. Only att_subject and
        /// att_coursework are handled; any other type returns after the confirmation without
        /// changes. Each id gets the settings-file, database and in-memory removal steps. There is
        /// no working-user removal or try/catch here, so exceptions propagate to the caller.
        /// </summary>
        protected virtual void RemoveManyItems_Click(object sender, RoutedEventArgs e)
        {
            // This overload of MessageBox.Show has no owner window, unlike the one in RemoveData.
            MessageBoxResult r = MessageBox.Show(
            "選択されている項目を削除してもよろしいでしょうか？",
            ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
            MessageBoxButton.OKCancel,
            MessageBoxImage.Exclamation);

            if (r == MessageBoxResult.OK)
            {
                // The empty initial list is always replaced by the switch or left by the return in
                // the default branch.
                List<long> all_selectDataUnitIDList = new List<long> { };

                switch (ucAttPanel.SelectTestType)
                {
                    case TestData.EnumTestType.att_subject:
                        all_selectDataUnitIDList = ucAttPanel.getSelectionDataUnitIDList_Subject();
                        break;
                    case TestData.EnumTestType.att_coursework:
                        all_selectDataUnitIDList = ucAttPanel.getSelectionDataUnitIDList_Work();
                        break;
                    default:
                        return;
                }


                // Each selected id is resolved and deleted in turn. A failure partway through
                // leaves the earlier ids already deleted.
                foreach (long select_dataUnitID in all_selectDataUnitIDList)
                {

                    TestData data = null;
                    if (this.ucTvData == null)
                    {
                        data = getTargetTestData(select_dataUnitID, ucAttPanel.SelectTestType);
                    }
                    else
                    {
                        data = ucTvData.tvData.SelectedItem as TestData;
                    }

                    // The settings paths are recomputed on each pass from two levels above
                    // customSheetDirectoryPath, as in EditTest.
                    string subjectGroupXmslFilePath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(customSheetDirectoryPath)), "outputSettingMrk.xmsl");
                    string subjectGroupXssdFilePath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(customSheetDirectoryPath)), "outputSettingMrk.xssd");
                    subjectGroupMethodsUI subjectGroupUI = new subjectGroupMethodsUI(subjectGroupXmslFilePath, subjectGroupXssdFilePath, data.id);
                    subjectGroupUI.DeleteTest(data.id);
                    //DataunitManager以下はデータベースの話
                    DataunitRemover datuReme = new DataunitRemover();
                    datuReme.RemoveDataunit(dataunitEntity.ConnectionString, data.id, Core.BaseDAO.DBType.SQLite, ref dataunitEntity);

                    //masterDataControlViewにあるつい表示データからのデータを削除と画面の更新
                    RemoveTestData(this.testDataList, data.id);

                }

                // The subject table is refreshed once after the loop, and only for subjects in the
                // attendance layout; the work table is not rebound here.
                if (this.ucTvData == null && ucAttPanel.SelectTestType == TestData.EnumTestType.att_subject)
                {
                    ucSubjectTable.setDataSource(selectDataUnitID_Year);
                    changevisibleRowChildren(this, this.selectDataUnitID_Year, ucSbjFillterPanel.checkList_Days, ucSbjFillterPanel.checkList_Hour, ucSbjFillterPanel.tbxSubjectFillter.Text);

                    //科目一覧が更新されたので、クリアする。
                    int index = ucSubjectTable.getRowIndex(0); //クリアした
                    this.ucSubjectTable.DataGridSelectCell(index, 1, false);
                    ucAttPanel.setSubjectStr(this.ucSubjectTable.getSelectSubjectName());
                }
            }
        }

        /// <summary>
        /// Copies the exam selected in the tree through ExamCopyWindow. It first gathers the exam's
        /// sheet types into a SheetInfoEntity and finds the parent's save folder. If the copy is
        /// accepted, it adds the new exam and its direct children to the displayed data.
        /// </summary>
        private void ExamCopy_Click(object sender, RoutedEventArgs e)
        {
            TestData copyData = ucTvData.tvData.SelectedItem as TestData;
            List<string> sheetTypeList = createSheetTypeList(this.dataunitEntity, copyData);

            DataTable namelisttProperties = null;
            string isUsedNamelisttStr = dataunitEntity.GetOptionValue(copyData.id, "isUsedNamelist");
            if (string.IsNullOrEmpty(isUsedNamelisttStr) || bool.Parse(isUsedNamelisttStr))
            {
                namelisttProperties = MainWindow.GetNamelistBasePropertiesDt(this, copyData);
            }
            // When the list contains SN-0431, the names SN-0431L and SN-0431R are also added and
            // SN-0431 itself stays, so the sheet info entity is created for all three.
            if (sheetTypeList.Contains("SN-0431"))
            { sheetTypeList.Add("SN-0431L");
              sheetTypeList.Add("SN-0431R");}

            SheetInfoEntity sheetEntity =
                SheetInfoEntity.CreateSheetInfoEntity(sheetInfoConnectionString, customSheetDirectoryPath, 
                    sheetTypeList.ToArray(), Core.BaseDAO.DBType.SQLite);

            // The save folder is taken for the copied exam's parent, the place where the copy is
            // created.
            string saveFolderPath = DirectoryPathGetter.GetCurrentSaveDirectoryPath(copyData.parentID);
            // dataunitEntity is passed by ref, so the copy window may replace the field's instance
            // before the tree is updated below.
            ExamCopyWindow window = new ExamCopyWindow(ref this.dataunitEntity, copyData.id, this.settingConnectionString, rootSaveDirectoryPath, sheetEntity, saveFolderPath,this.isFrameLess);

            window.Owner = this;
            bool? checkResult = window.ShowDialog();
            if (checkResult == true)
            {
                // NewExamID is read only after a true result; cancelling adds nothing.
                long newExamID = window.NewExamID;

                //masterデータについ表示
                SetTestData(this, dataunitEntity.GetDataunitDs(newExamID), dataunitEntity.GetParentDataunitID(newExamID));

                // The new exam is added under its parent first. Its direct children are then added
                // with newExamID as their parent id; deeper descendants are not added by this
                // loop.
                List<long> idList_key = dataunitEntity.GetChildDataunitIdList(newExamID);
                //ツリービューに追加
                foreach (long id_key in idList_key)
                {
                    SetTestData(this, dataunitEntity.GetDataunitDs(id_key), newExamID);
                }
            }
        }


       /// <summary>
       /// Searches the tree collection depth-first. At each level, the first item whose id matches
       /// is removed, and that call returns true. A non-matching item has its children searched by
       /// a recursive call, and the loop then continues with the next sibling. The boolean only
       /// reports a match in the collection passed to that call.
       /// </summary>
       private bool RemoveTestData(ObservableCollection<TestData> testData, long id)
        {
            for (int i = 0; i < testData.Count; i++)
            {
                if (id == testData[i].id)
                {
                    testData.RemoveAt(i);
                    return true;
                }
                else
                {
                    this.RemoveTestData(testData[i].children, id);
                }       
            }
            return false;
        }
       #endregion

       #region 初めから表示される「試験管理」のボタン　クリックイベント

       /// <summary>
       /// 名簿管理からクリックイベント切り出しメソッド
       /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
        protected void NameList_Click(object sender, RoutedEventArgs e)
        {
            CallNamelistWindow(this);

        }

        /// <summary>
       /// ツリービューの名簿作成ボタンがクリックされた時のイベントを取得
       /// </summary>
       /// <param name="w"></param>
        public static void CallNamelistWindow(MainWindow w)
        {
            
            // Opens the name-list window for the target, then applies follow-up work per test
            // type. With no tree control, the target is the attendance subject selected in the
            // panel. The merged name-list property table is built before the dialog opens and is
            // used again afterwards for the sync.
            try
            {
                TestData targetData = null;
                if (w.ucTvData == null)
                {
                    long select_DataUnitID = w.ucAttPanel.getSelectionDataUnitID_Subject();
                    targetData = w.getTargetTestData(select_DataUnitID, TestData.EnumTestType.att_subject);
                }
                else
                { targetData = w.ucTvData.tvData.SelectedItem as TestData; }


                //名簿のプロパティに試験のプロパティを結合したDataTableを作る
                DataTable dt = GetNamelistBasePropertiesDt(w, targetData);
                // The external-ID radio button stays enabled unless two conditions both hold: the
                // application display name equals one of the two literals checked below, and the
                // license edition is free.
                bool isEnabledExternalIDRadioButton = true;
                if ((ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3")
                    && License.GetLicense().AppEdition == Definition.License.Enums.AppEdition.free)
                {
                    isEnabledExternalIDRadioButton = false;
                }
                NamelistUI.NamelistWindow namelistWindow = new NamelistUI.NamelistWindow(w.settingConnectionString, targetData.id, dt, Core.BaseDAO.DBType.SQLite, isEnabledExternalIDRadioButton,w.dataunitEntity, w.isFrameLess);
                namelistWindow.Owner = w;
                namelistWindow.Icon = w.Icon;
                // The dialog result is not checked, so the follow-up below runs however the window
                // was closed.
                namelistWindow.ShowDialog();

                // Sync is controlled by a different setting per type: subject, test and
                // questionnaire use copyNamelist_Test, exam uses copyNamelist_Exam, and the
                // attendance types never sync. Each type then refreshes its own status view; types
                // not listed get no follow-up.
                switch (targetData.testType)
                {
                    case TestData.EnumTestType.subject:
                    case TestData.EnumTestType.test:
                        
                        if (w.markKunSetting.copyNamelist_Test)
                        {
                            //名簿管理測験群と試験のプロパティを同期とる
                            MainModel.CopyNamelist_Other(w.settingConnectionString, targetData, dt, w.dataunitEntity, w.markKunSettingFilePath);
                        }
                        w.SetStatusOfTest(targetData);
                        break;
                    case TestData.EnumTestType.exam:
                        
                        if (w.markKunSetting.copyNamelist_Exam)
                        {
                            //名簿管理測験群と試験のプロパティを同期とる
                            MainModel.CopyNamelist_Other(w.settingConnectionString, targetData, dt, w.dataunitEntity, w.markKunSettingFilePath);
                        }
                        w.SetStatusOfExam(targetData);
                        break;
                    case TestData.EnumTestType.questionnaire:
                        
                        if (w.markKunSetting.copyNamelist_Test)
                        {
                            //名簿管理測験群と試験のプロパティを同期とる
                            MainModel.CopyNamelist_Other(w.settingConnectionString, targetData, dt, w.dataunitEntity, w.markKunSettingFilePath);
                        }
                        w.SetStatusOfQuestionnaire(targetData);
                        break;
                    case TestData.EnumTestType.att_subject:
                        // For an attendance subject, the status is updated first. The table is
                        // then rebound for the year, the day and hour filter is reapplied, the
                        // same subject's row is reselected by id, and the panel label is refreshed
                        // from it.
                        w.SetStatusOfAtt_Subject(targetData, w.ucSbjFillterPanel, w.ucSubjectTable);
                        w.ucSubjectTable.setDataSource(w.selectDataUnitID_Year);
                        w.ucSbjFillterPanel.setFillterRowDayAndHour();
                        w.ucSubjectTable.DataGridSelectCell(w.ucSubjectTable.getRowIndex(targetData.id), 1, false);
                        w.ucAttPanel.setSubjectStr(w.ucSubjectTable.getSelectSubjectName());
                        break;
                    case TestData.EnumTestType.att_coursework:
                        w.SetStatusOfTest(targetData);
                        break;
                }
            }
            catch (Exception ex)
            {
                string logDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logDir == null || (logDir != null && Directory.Exists(logDir) == false))
                {
                    logDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDir = Path.Combine(logDir, "Log");

                OutputException.OutputExceptionFile(ex, logDir, true);
                ErrorMessageWindow.Show(
                    w,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    "名簿管理画面の表示に失敗しました。",
                    ex.ToString());
            }

        }

        /// <summary>
        /// ツリービューの正解配点登録ボタンがクリックされた時のイベントを取得
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void QuestionSetting_Click(object sender, RoutedEventArgs e)
        {
            CallQuestionSettingWindow(this);
        }

        /// <summary>
        /// Opens the question-setting window for the target test (the panel's coursework selection
        /// when there is no tree). It first merges online data, then works out sheet types and
        /// feature flags, and shows the dialog. If the user saved, it writes a backup and prunes
        /// older backups; it then refreshes the status.
        /// </summary>
        public static void CallQuestionSettingWindow(MainWindow w)
        {
            try
            {
                //設定するテストのデータを取得
                TestData data = null;
                if (w.ucTvData == null)
                {
                    long select_DataUnitID = w.ucAttPanel.getSelectionDataUnitID_Work();
                    data = w.getTargetTestData(select_DataUnitID, TestData.EnumTestType.att_coursework);
                }
                else
                { data = w.ucTvData.tvData.SelectedItem as TestData; }

                // Runs before GetDataunitDs, so the dataset handed to the window is read after the
                // merge step.
                MainWindow.onlineMergDataCheckAndMerge(data.id, w);

                DataSet ds = w.dataunitEntity.GetDataunitDs(data.id);

                //過去の設定を取得
                long dataunitID = data.id;
                // Reads the option under the key "sheetType". SN-0431 is replaced by SN-0431L as
                // the main type, with SN-0431R as the second entry and isDan set to true; any
                // other value becomes a one-element array.
                string sheetType = (string)w.dataunitEntity.GetOptionValue(data.id, "sheetType");
                bool isDan = false;
                string[] sheetTypes = { sheetType };
                if (sheetType == "SN-0431")
                {
                    sheetType = "SN-0431L";
                    isDan = true;
                    sheetTypes = new string[] { sheetType, "SN-0431R" };
                }

                //SheetInfoEntity作成
                SheetInfoEntity sheetInfo = SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, sheetTypes, Core.BaseDAO.DBType.SQLite);


                string saveDirectoryPath = DirectoryPathGetter.GetCurrentSaveDirectoryPath(dataunitID);

                bool isPriderenCustomMade = true;
                // Same display-name and free-edition test as in CallNamelistWindow; here it turns
                // off isPriderenCustomMade.
                if ((ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3")
                    && License.GetLicense().AppEdition == Definition.License.Enums.AppEdition.free)
                {
                    isPriderenCustomMade = false;
                }

                // useSubScorer starts from UseSubScorer. It is forced to false when the
                // distributed-scoring check returns false, while a null result leaves it as it
                // was. Questionnaires also force it to false below.
                bool useSubScorer = UseSubScorer(w.SettingConnectionString);
                bool? isUsedDistributedScoring = DigitalScoring.DigitalScoringIF.CheckUseDistributedScoring(w.settingConnectionString, data.id);
                if (isUsedDistributedScoring == false)
                {
                    useSubScorer = false;
                }

                // templateType receives the save directory path of the test's parent, not a type
                // name.
                string templateType = DirectoryPathGetter.GetCurrentSaveDirectoryPath(data.parentID);
                
                bool isQuestionnaire;
                // Only the questionnaire test type sets isQuestionnaire; every other type maps to
                // false.
                switch (data.testType)
                {
                    case TestData.EnumTestType.questionnaire:
                        isQuestionnaire = true;
                        break;
                    default:
                        isQuestionnaire = false;
                        break;
                }

                //アンケートの時は使用できないように設定
                if (isQuestionnaire)
                { useSubScorer = false; }


                QuestionSettingUI.QuestionSettingWindow window = new QuestionSettingUI.QuestionSettingWindow(
                    w.settingConnectionString, dataunitID, sheetInfo, sheetType, w.dataunitEntity, ds, useSubScorer,
                    w.readSettingConnectionString, saveDirectoryPath, w.customSheetDirectoryPath, isPriderenCustomMade, isDan, sheetTypes,
                    templateType, data.name, isQuestionnaire, data.IsFrameLess);

               
                window.Icon = w.Icon;
                window.Owner = w;
                // The dialog result is ignored; the window's saved flag decides whether a backup
                // is taken.
                window.ShowDialog();


                // A backup labelled as "after question setting" is written only when the user
                // saved and the root save directory exists. DeleteBackupData then runs with the
                // fixed arguments 7 and 5.
                if (window.saved && Directory.Exists(w.rootSaveDirectoryPath))
                {
                    FileControler.SaveDataBackupData(w.rootSaveDirectoryPath, "正解配点登録後のバックアップ");
                    FileControler.DeleteBackupData(w.rootSaveDirectoryPath, 7, 5);
                }

                // The status is refreshed whether or not anything was saved.
                w.SetStatusOfTest(data);

                if (w.ucTvData == null)
                {
                    // In the attendance layout, the edited coursework row is reselected by its id.
                    w.ucWorkTable.DataGridSelectCell(w.ucWorkTable.getRowIndex(data.id), 1, false);
                }
            }
            catch (Exception ex)
            {
                string logDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logDir == null || (logDir != null && Directory.Exists(logDir) == false))
                {
                    logDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDir = Path.Combine(logDir, "Log");

                OutputException.OutputExceptionFile(ex, logDir, true);
                ErrorMessageWindow.Show(
                    w,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    "正解配点登録画面の表示に失敗しました。",
                    ex.ToString());
            }

        }

        /// <summary>
        /// Returns true only when three things hold: the application display name equals one of the
        /// three listed literals, the license is registered, and the data-folder user entity built
        /// from the given connection string reports a registered sub-user. Every other combination
        /// returns false without opening the entity.
        /// </summary>
        public static bool UseSubScorer(string scannedDataConnectionString)
        {


            if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点"
                 || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2"
                 || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
            {
                //ライセンスを取得し、登録が行われているかを確認する
                if (License.GetLicense().IsRegistedLicense)
                {
                    DataFolderUserEntity userEntity = DataFolderUserEntity.GetDataFolderUserEntity(scannedDataConnectionString, Core.BaseDAO.DBType.SQLite, false);
                    return userEntity.IsRegistedSubUser();
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a table holding one typed column and one row. For example, ("T", "C",
        /// "System.Int32", 5) yields table T with an Int32 column C whose single row holds 5.
        /// </summary>
        public static DataTable CreateDataTableOfOneRowOneColumn(string tableName, string columnName, string type, object value)
        {
            DataTable dt = new DataTable(tableName);
            // type must be a name Type.GetType can resolve, such as "System.String". value must
            // fit that column type, since the DataRow assignment below rejects values it cannot
            // store.
            dt.Columns.Add(columnName, Type.GetType(type));

            DataRow newRow = dt.NewRow();
            newRow[0] = value;
            dt.Rows.Add(newRow);
            return dt;
        }

        protected virtual void ReadSheet_Click(object sender, RoutedEventArgs e)
        {
            ReadSheet(this);
        }


        protected virtual void Readcsv_Click(object sender, RoutedEventArgs e)
        {
            ReadCsv(this);
        }
        /// <summary>
        /// シートを読み取る時のメソッド
        /// </summary>
        /// <param name="w"></param>
        public static void ReadSheet(MainWindow w)
        {
            // Reads answer sheets for one test. With no tree control, the target is the coursework
            // item selected in the panel.
            TestData targetData = null;

            
            if (w.ucTvData == null)
            {
                targetData = w.getTargetTestData(w.ucAttPanel.getSelectionDataUnitID_Work(), TestData.EnumTestType.att_coursework);
            }
            else
            {
                targetData = w.ucTvData.tvData.SelectedItem as TestData;
            }

            long dataunitID = targetData.id;

            bool isFrameLess = false;
            // Any non-empty value of the isUsed_FrameLessSheet option turns on frame-less handling
            // and resets the static FrameLessSheetRead list before reading.
            if (!string.IsNullOrEmpty(w.dataunitEntity.GetOptionValue2(dataunitID, "isUsed_FrameLessSheet")))
            {
                isFrameLess = true;
                FrameLessSheetRead = new List<string>();

                // For this one display name, the working state is set to sheetReading while
                // absentees are handled, and back to scoring afterwards.
                if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
                {
                    DataFolderIF.WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), WorkingState.sheetReading, dataunitID);
                    #region 欠席
                    DataTable namelistBaseProperties = GetNamelistBasePropertiesDt(w, targetData);
                    long namelistParentID = DataunitEntity.GetNamelistParentIDForCorrectData(targetData.id, w.dataunitEntity, w.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite);
                    NamelistEntity namelistDefinition = new NamelistEntity(w.dataunitEntity.ConnectionString, namelistParentID, namelistBaseProperties, Core.BaseDAO.DBType.SQLite);
                    ScannedDataEntity scannedDataDefinition = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(w.dataunitEntity.ConnectionString, dataunitID, Core.BaseDAO.DBType.SQLite, true, isFrameLess, false);

                    DownloadDataEntity_GGLCLSRM downloadDataEntity = CheckGoogleClassRoomForFrameLess(w, targetData);
                    // The absentee-exclusion window is shown unless downloadDataEntity exists and
                    // its dataunitOptionValue_isUsedNamelist_GoogleClassroom flag is true.
                    if (downloadDataEntity == null || (downloadDataEntity != null && downloadDataEntity.dataunitOptionValue_isUsedNamelist_GoogleClassroom == false))
                    {
                        DigiRakuUI.WindowExcludeAbsentee window = new DigiRakuUI.WindowExcludeAbsentee(dataunitID, namelistDefinition, scannedDataDefinition, downloadDataEntity);
                        window.Icon = w.Icon;
                        window.Owner = w;
                        bool? result = window.ShowDialog();
                        // A false result returns at once: no reading happens and the working state
                        // is not moved to scoring. A true or null result continues.
                        if (result != null)
                        {
                            if (result == false)
                            {
                                return;
                            }
                        }
                    }
                    DataFolderIF.WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), WorkingState.scoring, dataunitID);
                    #endregion
                }
            }

            // Reads the option under the key "SheetType". SN-0431 goes to ReadMultiSheet with
            // examMode false, which reads through the parent and skips SetStatusOfExam.
            string sheetType = w.dataunitEntity.GetOptionValue(dataunitID, "SheetType");
            if (sheetType == "SN-0431")
            {
                ReadMultiSheet(w, false);
            }
            else
            {
                string[] types;
                // Other sheet types are expanded into the list of types to read; the helper is
                // disposed right after.
                using (MultiSheetType_Reading sheetTypeReading = new MultiSheetType_Reading())
                {
                    types = sheetTypeReading.GetSheetTypes(sheetType);
                }

                // For this display name, the parent subject's name-list properties that are not
                // yet registered are registered before reading.
                if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "出席管理くん")
                {
                    TestData subjectData = w.getTargetTestData(targetData.parentID, TestData.EnumTestType.att_subject);
                    DataTable namelistBaseProperties = GetNamelistBasePropertiesDt(w, subjectData);
                    NamelistEntity namelistDefinition = new NamelistEntity(w.dataunitEntity.ConnectionString, subjectData.id, namelistBaseProperties, Core.BaseDAO.DBType.SQLite);
                    NamelistManager.RegistUnregisteredProperties(w.dataunitEntity.ConnectionString, ref namelistDefinition);
                }

                StartReadSheet(w, targetData.name, dataunitID, types);


                // In the attendance layout, the work table is rebound to the parent subject and
                // the read row is reselected.
                if (w.ucTvData == null)
                {
                    w.ucWorkTable.setDataSource(targetData.parentID);
                    w.ucWorkTable.DataGridSelectCell(w.ucWorkTable.getRowIndex(dataunitID), 1, false);
                }
            }
            // The status is refreshed after either branch, including the multi-sheet path.
            w.SetStatusOfTest(targetData);
        }

        protected virtual void ReadMultiSheet_Click(object sender, RoutedEventArgs e)
        {
            ReadMultiSheet(this);
        }
        /// <summary>
        /// 複数シートをまとめて読み取る時のメソッド
        /// </summary>
        /// <param name="w"></param>
        /// <param name="examMode"></param>
        public static void ReadMultiSheet(MainWindow w, bool examMode = true)
        {
            // Reads sheets for every child test of one exam in a single pass, then sorts new scans
            // to their tests. With examMode true, the selected item is the exam; with false, the
            // selected item's parent is used.
            TestData exam= null;
            if (w.ucTvData == null)
            {
                exam = w.getTargetTestData(w.ucAttPanel.getSelectionDataUnitID_Subject(), TestData.EnumTestType.att_subject);
            }
            else
            {
                exam = w.ucTvData.tvData.SelectedItem as TestData;
            }

            if (examMode == false)
            {
                exam = exam.parent;
            }
            //取り込み前のスキャンデータのデータ数取得
            long testCountBefore = ScannedDataEntityUseDataUnit.GetReadCount(w.settingConnectionString, exam.id, Core.BaseDAO.DBType.SQLite);


            List<string> allSheetTypes = new List<string>();
            List<string> allKamokuMeigi = new List<string>();
            List<string> yobiKamokuMeigi = new List<string>();
            // Collects the sheet types to read and each child's "科目" option value. Empty values
            // and the excluded literal are skipped. A value seen before is also added to
            // yobiKamokuMeigi. For example, children valued X, Y, X give allKamokuMeigi [X, Y, X]
            // and yobiKamokuMeigi [X].
            foreach (TestData childData in exam.children)
            {
                string sheetType = w.dataunitEntity.GetOptionValue(childData.id, "SheetType");
                string kamokuMeigi = w.dataunitEntity.GetOptionValue(childData.id, "科目");
                if (kamokuMeigi.Length > 0 && kamokuMeigi != "自己採点シート")
                {
                    if (allKamokuMeigi.Contains(kamokuMeigi)) { yobiKamokuMeigi.Add(kamokuMeigi); }
                    allKamokuMeigi.Add(kamokuMeigi);
                }

                // SN-0450 is added as is, once. Any other type is expanded through
                // MultiSheetType_Reading, and its types are added only when the child's own type
                // name is not already in the list.
                if (sheetType == "SN-0450")
                {
                    if (!allSheetTypes.Contains(sheetType))
                    {
                        allSheetTypes.Add(sheetType);
                    }
                }
                else
                {
                    using (MultiSheetType_Reading multiSheet_reading = new MultiSheetType_Reading())
                    {
                        string[] types = multiSheet_reading.GetSheetTypes(sheetType);
                        if (!allSheetTypes.Contains(sheetType))
                        {
                            allSheetTypes.AddRange(types);
                        }
                    }
                }
            }

            // Duplicates are joined with commas for the warning, e.g. [X, X] gives "X,X". The
            // method then returns before any reading.
            if (yobiKamokuMeigi.Count > 0)
            {
                string yobistring = "";
                foreach (string ystr in yobiKamokuMeigi)
                {
                    if (yobistring.Length > 0) { yobistring += ","; }
                    yobistring += ystr;
                }
                MessageBox.Show(yobistring + "の解答科目が複数設定されています。" + Environment.NewLine + "確認をよろしくお願いします。", w.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        

            StartReadSheet(w, exam.name, exam.id, allSheetTypes.ToArray());

            //取り込み後のスキャンデータのデータ数取得
            long testCountAfter = ScannedDataEntityUseDataUnit.GetReadCount(w.settingConnectionString, exam.id, Core.BaseDAO.DBType.SQLite);
            // Sorting runs only when reading added scans. Otherwise the method ends here without a
            // status refresh.
            if (testCountBefore < testCountAfter)
            {
                // The sorter runs in the ring's background work delegate while the modal loading
                // ring is shown.
                using (FormLoadingRing ring = new FormLoadingRing(
                                                        new System.ComponentModel.DoWorkEventHandler(
                                                            delegate (object sender, System.ComponentModel.DoWorkEventArgs e)
                                                            {
                                                                ReadDataSorter readDataSorter = new ReadDataSorter();
                                                                readDataSorter.StartSortReadSheet_NotCopy(exam.id, w.dataunitEntity, w.settingConnectionString, w.sheetInfoConnectionString,
                                                    w.customSheetDirectoryPath, "");
                                                            }), null))
                {
                    System.Windows.Point w_point = w.PointToScreen(new System.Windows.Point(0, 0));
                    // Centres the ring over the window. For example, a window at screen (100, 50)
                    // sized 800×600 with a 200×100 ring gives (100+400−100, 50+300−50) = (400,
                    // 300).
                    ring.Location = new System.Drawing.Point((int)(w_point.X + w.Width / 2 - ring.Width / 2), (int)(w_point.Y + w.Height / 2 - ring.Height / 2));
                    ring.ShowDialog();
                }

                // If the count is still above the starting count after sorting, some scans stayed
                // unsorted, and the prompt says so. Either way, OK opens the sort window.
                long testCountAfterSort = ScannedDataEntityUseDataUnit.GetReadCount(w.settingConnectionString, exam.id, Core.BaseDAO.DBType.SQLite);
                //振り分け前の読み取り数とその後の数が違うとき＝＞振り分け出来ていないシートがあったことになる
                bool isOpenReadSortWindow = false;
                if (testCountBefore < testCountAfterSort)
                {
                    if (System.Windows.MessageBox.Show("読み取りデータの振り分けが終わりました。\r\n未振り分けのデータがあります。\r\n読み取りデータ振り分け画面を表示しますか？", w.Title, MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                    {
                        isOpenReadSortWindow = true;
                    }
                }
                else
                {
                    if (System.Windows.MessageBox.Show("読み取りデータの振り分けが終わりました。\r\n今回の読み取りでは未振り分けのデータはありませんでしたが、\r\n読み取りデータ振り分け画面を表示しますか？", w.Title, MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                    {
                        isOpenReadSortWindow = true;
                    }
                }

                if (isOpenReadSortWindow)
                {
                    // The sort window gets sheet info built from the same allSheetTypes used for
                    // reading.
                    SheetInfoEntity sheetEntity = SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, allSheetTypes.ToArray(), Core.BaseDAO.DBType.SQLite);
                    OpenReadSortWindow(w, sheetEntity, exam.id);
                }
                // The exam status is refreshed only in exam mode; ReadSheet refreshes the test
                // status itself.
                if (examMode)
                {
                    w.SetStatusOfExam(exam);
                }
            }
        }


        protected virtual void ReadDataSort_Click(object sender, RoutedEventArgs e)
        {
            // Delegates to the static ReadDataSort, passing this window.
            ReadDataSort(this);
        }

        #endregion






    }
}
