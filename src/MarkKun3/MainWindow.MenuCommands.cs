/*
 * Handlers and static helpers behind MainWindow's menus, buttons, tree and attendance views. Most
 * actions find their target with getTargetOfWork and prepare namelist properties, sheet types and
 * optional Google Classroom submission data. They then open a modal window and afterwards refresh
 * the status, and also the work table when there is no tree. Handler failures are logged and shown
 * through showError. The drag helpers share the window's drag fields: mouse-down records the item,
 * mouse-move starts the drag past the system threshold, drag-over decides whether a drop is
 * allowed, and drop hands off to treeViewItem_Drop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Core;
using Definition;
using NamelistIF;
using ReadSheetSorter;
using static Definition.Enums;

namespace MarkKun3
{
    /// <summary>
    /// MainWindow の、他の部分（ボタン・メニュー・ツリー・各画面）から呼ばれるメソッド群。
    /// 選択中の項目はツリーの選択、ツリーの無い出席管理の表では講義の表の選択から取る。
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 採点データ（SCANNEDDATABOOK）は SQLite のファイルで持つ
        /// </summary>
        private const Core.BaseDAO.DBType settingDbType = Core.BaseDAO.DBType.SQLite;

        #region メニュー・ボタン

        /// <summary>
        /// Each create menu item forwards to the matching ...ToTop handler, so both entry points
        /// run the same code.
        /// </summary>
        private void MenuItem_CreateFolder_Click(object sender, RoutedEventArgs e)
        {
            CreateFolderToTop_Click(sender, e);
        }

        private void MenuItem_CreateExam_Click(object sender, RoutedEventArgs e)
        {
            CreateExamToTop_Click(sender, e);
        }

        private void MenuItem_CreateTest_Click(object sender, RoutedEventArgs e)
        {
            CreateTestToTop_Click(sender, e);
        }

        private void MenuItem_CreateCombineTest_Click(object sender, RoutedEventArgs e)
        {
            CreateTestToTop_CombineTest_Click(sender, e);
        }

        private void MenuItem_CreateQuestionnaire_Click(object sender, RoutedEventArgs e)
        {
            CreateQuestionnaireToTop_Click(sender, e);
        }

        /// <summary>
        /// 科目作成（選択中の年度に作る）
        /// </summary>
        private void MenuItem_CreateSubject_Click(object sender, RoutedEventArgs e)
        {
            // The subject is created under the year id held in selectDataUnitID_Year.
            CallCreateAttSubjectWindow(this, this.selectDataUnitID_Year);
        }

        private void MenuItem_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnEnd_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 読み込み方法の設定
        /// </summary>
        private void MenuItem_ReadSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The read-setting form is disposed as soon as its dialog closes; a failure while
                // opening it is logged and shown instead of being thrown.
                using (CommonSettingUI.FormSetReadSetting form = new CommonSettingUI.FormSetReadSetting(readSettingConnectionString, Core.BaseDAO.DBType.SQLite, false))
                {
                    form.ShowDialog(new Wpf32Window(this));
                }
            }
            catch (Exception ex)
            {
                showError(ex, "読み込み方法の設定画面の表示に失敗しました。");
            }
        }

        /// <summary>
        /// データ保存先の指定。OKなら新しい保存先で今の画面を作り直す。
        /// </summary>
        protected virtual void MenuItem_RootSaveDirectory_Click(object sender, RoutedEventArgs e)
        {
            RootSaveDirectoryWindow window = new RootSaveDirectoryWindow();
            window.Owner = this;
            window.Icon = this.Icon;
            if (window.ShowDialog() == true)
            {
                // The new root is read back from user config, not taken from the window.
                rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

                // The Components folder beside the executing assembly is passed, together with the
                // new root, to InstalledCustomSettingManager.
                string customSettingDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Components");
                new CustomSettingIF.InstalledCustomSettingManager().SetInstalledCustomSetting(rootSaveDirectoryPath, customSettingDirectoryPath);

                // 今と同じ画面構成で作り直す（出席管理の表・タブ・ツリー）
                if (ucTvData == null && ucTabCon == null && ucAttPanel != null)
                {
                    SetUpWindow_AttendanceManagementTable();
                }
                else if (ucTabCon != null)
                {
                    SetUpWindow_Markkun3_AttendanceManagement();
                }
                else
                {
                    SetUpWindow();
                }
                // After the layout is rebuilt, the watch directory is created again from the
                // read-setting connection.
                CreateWatchDirectoryPath(readSettingConnectionString);
            }
        }

        /// <summary>
        /// バージョン情報
        /// </summary>
        protected virtual void MunuItem_Version_Click(object sender, RoutedEventArgs e)
        {
            CommonSettingUI.Forms.AboutBoxWindow.Show(this, versionLogo, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                AssemblyInfoGetter.GetProductVersion(), AssemblyInfoGetter.GetCopyright(), AssemblyInfoGetter.GetCompany());
        }

        /// <summary>
        /// 閉じるときに、画面の位置と大きさ、選択中のタブ、科目一覧の並び順を記録する（次の起動で MainModel.SetLocation などが読む）
        /// </summary>
        protected virtual void Window_Closing(object sender, CancelEventArgs e)
        {
            // Bounds are saved only in the normal state, so a maximized or minimized window does
            // not overwrite the last normal size. Left and Top are truncated to int (100.7 becomes
            // "100"), while Width and Height keep their fractional text.
            if (this.WindowState == WindowState.Normal)
            {
                ConfigControler.SetUserConfigValue("MainFormLocationX", ((int)this.Left).ToString());
                ConfigControler.SetUserConfigValue("MainFormLocationY", ((int)this.Top).ToString());
                ConfigControler.SetUserConfigValue("MainFormWidth", this.Width.ToString());
                ConfigControler.SetUserConfigValue("MainFormHeight", this.Height.ToString());
            }
            // The tab index and the sort settings are written only when those controls exist in
            // the current layout.
            if (ucTabCon != null)
            {
                ConfigControler.SetUserConfigValue("SelectionMainMenuTabIndex", ucTabCon.mainTab.SelectedIndex.ToString());
            }
            if (ucSubjectTable != null)
            {
                ConfigControler.SetUserConfigValue("AttendanceSubjectSortColumnName", ucSubjectTable.sortedColumnName);
                ConfigControler.SetUserConfigValue("AttendanceSubjectSortAccending", ucSubjectTable.sortedIsAccending.ToString());
            }
        }

        protected virtual void CorrectData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from the correcting flow ends here, is logged and shown, and does
                // not close the main window.
                CorrectData(this);
            }
            catch (Exception ex)
            {
                showError(ex, "データ確認・修正に失敗しました。");
            }
        }

        protected virtual void ScoringResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CallScoringResultWIndow(this);
            }
            catch (Exception ex)
            {
                showError(ex, "採点結果表示に失敗しました。");
            }
        }

        protected virtual void Output_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CallOutputWindow(this);
            }
            catch (Exception ex)
            {
                showError(ex, "帳票出力に失敗しました。");
            }
        }

        /// <summary>
        /// 例外をログ（データ保存先のLog、無ければデスクトップのLog）に書き、エラー画面を出す
        /// </summary>
        private void showError(Exception ex, string message)
        {
            // A null or missing root sends the log to the desktop; "Log" is appended either way,
            // e.g. a root of D:\Data logs to D:\Data\Log.
            string logFolder = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
            if (logFolder == null || !Directory.Exists(logFolder))
            {
                logFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            logFolder = System.IO.Path.Combine(logFolder, "Log");
            OutputException.OutputExceptionFile(ex, logFolder, true);
            // The full exception text is passed to the error window along with the short message.
            Core.Forms.ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), message, ex.ToString());
        }

        #endregion

        #region 選択中の項目

        /// <summary>
        /// 操作の対象：ツリーの選択項目、ツリーの無い出席管理の表では講義の表で選択中の講義
        /// </summary>
        private static TestData getTargetOfWork(MainWindow w)
        {
            // With no tree, the work selected on the attendance panel is looked up as coursework;
            // otherwise the tree's selected item is used, and it is null when that item is not
            // TestData.
            if (w.ucTvData == null)
            {
                return w.getTargetTestData(w.ucAttPanel.getSelectionDataUnitID_Work(), TestData.EnumTestType.att_coursework);
            }
            return w.ucTvData.tvData.SelectedItem as TestData;
        }

        /// <summary>
        /// 項目（と、その子）のシート型番（オプション sheetType）の一覧。重複と空は除く。
        /// </summary>
        public static List<string> createSheetTypeList(DataunitEntity dataunitEntity, TestData test)
        {
            List<string> sheetTypeList = new List<string>();
            List<long> idList = new List<long>();
            // The item's own id comes first, so its sheet type leads the list; e.g. an item "A"
            // whose children have "A", "" and "B" gives ["A", "B"].
            idList.Add(test.id);
            idList.AddRange(dataunitEntity.GetChildDataunitIdList(test.id));
            foreach (long id in idList)
            {
                string sheetType = dataunitEntity.GetOptionValue(id, "sheetType");
                if (!string.IsNullOrEmpty(sheetType) && !sheetTypeList.Contains(sheetType))
                {
                    sheetTypeList.Add(sheetType);
                }
            }
            return sheetTypeList;
        }

        /// <summary>
        /// ビジュアルツリーを深さ優先でたどり、最初に見つかった T を返す（無ければ null）
        /// </summary>
        public T GetFirstVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                // A null parent gives null without touching VisualTreeHelper.
                return null;
            }
            // Depth-first preorder: each child is tested before its own descendants, and the next
            // sibling is visited only after that whole subtree found nothing.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    return found;
                }
                T descendant = GetFirstVisualChild<T>(child);
                if (descendant != null)
                {
                    return descendant;
                }
            }
            return null;
        }

        #endregion

        #region 名簿

        /// <summary>
        /// 名簿の基本プロパティ（番号の各部分と氏名）の表。番号の形式は、出席管理では年度の設定、他は項目自身の設定から作る。
        /// </summary>
        public static DataTable GetNamelistBasePropertiesDt(MainWindow w, TestData test)
        {
            // The second id decides whose number format applies: a year uses itself, a subject
            // uses its parent year, and coursework uses its grandparent through two
            // GetParentDataunitID calls. For example, coursework 30 under subject 20 under year 10
            // uses 10. Any other type uses the item itself.
            switch (test.testType)
            {
                case TestData.EnumTestType.att_year:
                    return MainModel.GetNamelistbaseProperties(w.dataunitEntity, test.id, test.id, w.markKunSettingFilePath, w.settingConnectionString, settingDbType);
                case TestData.EnumTestType.att_subject:
                    return MainModel.GetNamelistbaseProperties(w.dataunitEntity, test.id, w.dataunitEntity.GetParentDataunitID(test.id), w.markKunSettingFilePath, w.settingConnectionString, settingDbType);
                case TestData.EnumTestType.att_coursework:
                    long subjectID = w.dataunitEntity.GetParentDataunitID(test.id);
                    return MainModel.GetNamelistbaseProperties(w.dataunitEntity, test.id, w.dataunitEntity.GetParentDataunitID(subjectID), w.markKunSettingFilePath, w.settingConnectionString, settingDbType);
                default:
                    return MainModel.GetNamelistbaseProperties(w.dataunitEntity, test.id, test.id, w.markKunSettingFilePath, w.settingConnectionString, settingDbType);
            }
        }

        /// <summary>
        /// 項目の名簿（採点・確認修正で使う名簿の持ち主）に、まだ登録されていない基本プロパティを登録する
        /// </summary>
        public static void RegistNamelistProperties(TestData test, MainWindow w)
        {
            // The id of the namelist the test uses, which can differ from the test's own id.
            long namelistParentID = DataunitEntity.GetNamelistParentIDForCorrectData(test.id, w.dataunitEntity, w.dataunitEntity.ConnectionString, settingDbType);
            TestData namelistOwner = test;
            // The parent's data is used for the property table only when the namelist belongs to
            // the direct parent; in every other case the test's own settings are used, even if the
            // namelist id differs.
            if (namelistParentID != test.id && test.parent != null && test.parent.id == namelistParentID)
            {
                namelistOwner = test.parent;
            }
            DataTable basePropertiesDt = GetNamelistBasePropertiesDt(w, namelistOwner);
            NamelistEntity namelistEntity = new NamelistEntity(w.dataunitEntity.ConnectionString, namelistParentID, basePropertiesDt, settingDbType);
            // The entity goes by ref, so the registration call may hand back a different instance.
            NamelistManager.RegistUnregisteredProperties(w.dataunitEntity.ConnectionString, ref namelistEntity);
        }

        #endregion

        #region 読み取り・確認修正・採点結果・帳票

        /// <summary>
        /// 読み取り画面を開き、監視フォルダのシートを dataunitID の項目に読み取る
        /// </summary>
        public static void StartReadSheet(MainWindow w, string title, long dataunitID, string[] sheetTypes)
        {
            // The save folder is created if it is missing, before default values are written and
            // sheets are read.
            string currentSaveDirPath = DirectoryPathGetter.GetCurrentSaveDirectoryPath(dataunitID);
            if (!Directory.Exists(currentSaveDirPath))
            {
                Directory.CreateDirectory(currentSaveDirPath);
            }
            // Any non-empty value of the option turns on frameless reading, which also gives the
            // reading form the FrameLessSheetRead callback.
            bool isFrameLess = !string.IsNullOrEmpty(w.dataunitEntity.GetOptionValue2(dataunitID, "isUsed_FrameLessSheet"));

            // Default values for these sheet types are written before the reading form opens.
            CommonSettingIF.ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(sheetTypes, w.settingConnectionString, dataunitID,
                w.sheetInfoConnectionString, w.customSheetDirectoryPath, settingDbType, Core.BaseDAO.DBType.SQLite, isFrameLess);

            DownloadDataEntity_GGLCLSRM downloadDataEntity = null;
            readSheettype_DownloadSheet downloadSheetMode = readSheettype_DownloadSheet.normal;
            // If checking the Google Classroom settings throws, the error is shown, the stored
            // account token is cleared with SetAccount_Await, and nothing is read.
            try
            {
                downloadDataEntity = w.isExistGoogleClassroomSeeeting(dataunitID, w);
            }
            catch (Exception ex)
            {
                w.showError(ex, "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。");
                w.SetAccount_Await();
                return;
            }
            if (downloadDataEntity != null)
            {
                // Items with Google Classroom settings switch the reading form to downloaded-sheet
                // mode.
                downloadSheetMode = readSheettype_DownloadSheet.GoogleClassroomSheet;
            }

            CommonReaderUI.FormReading formReading = new CommonReaderUI.FormReading(w.settingConnectionString, dataunitID, w.readSettingConnectionString,
                w.sheetInfoConnectionString, w.customSheetDirectoryPath, title, currentSaveDirPath, new SheetSaveDirectoryPathCreatorForScoring(),
                settingDbType, Core.BaseDAO.DBType.SQLite, Core.BaseDAO.DBType.SQLite, 0, readSheettype.normal, downloadSheetMode,
                downloadDataEntity, isFrameLess, isFrameLess ? FrameLessSheetRead : null, false);
            // 監視フォルダが無いときは、フォームが自分で知らせて閉じる
            if (formReading.WatchFolderPath)
            {
                if (downloadDataEntity != null)
                {
                    // 読み取る提出物のコースと課題を選び、そのダウンロードを始める（読み取りはダウンロードの終わりを待つ）
                    GCR_SelectClassWIndow selectClassWindow = new GCR_SelectClassWIndow(dataunitID, currentSaveDirPath, w.settingConnectionString, settingDbType, downloadDataEntity);
                    selectClassWindow.Owner = w;
                    // Cancelling the course and assignment choice ends here, without opening the
                    // reading form.
                    if (selectClassWindow.ShowDialog() != true)
                    {
                        return;
                    }
                }
                formReading.ShowDialog(new Wpf32Window(w));
                // 同じ生徒の提出物から二枚以上のシートを読み取ったら、残すシートを選ぶ
                if (downloadDataEntity != null && w.isExistDuplicationSutudentSubmissionID(dataunitID, out downloadDataEntity, w))
                {
                    GCR_CheckDuplicationWindow checkDuplicationWindow = new GCR_CheckDuplicationWindow(downloadDataEntity, dataunitID, w.dataunitEntity, w.settingConnectionString, currentSaveDirPath);
                    checkDuplicationWindow.Owner = w;
                    checkDuplicationWindow.ShowDialog();
                }
            }
        }

        /// <summary>
        /// CSVファイルの回答を、選択中のテストの読み取りデータとして取り込む
        /// </summary>
        public static void ReadCsv(MainWindow w)
        {
            TestData test = getTargetOfWork(w);
            // The "SheetType" option can hold several types; MultiSheetType_Reading turns it into
            // the array that is used for default values, sheet info and the CSV reader.
            string sheetType = w.dataunitEntity.GetOptionValue(test.id, "SheetType");
            string[] sheetTypes;
            using (MultiSheetType_Reading sheetTypeReading = new MultiSheetType_Reading())
            {
                sheetTypes = sheetTypeReading.GetSheetTypes(sheetType);
            }

            string importDirectory = ConfigControler.GetUserConfigValue("ImportDirectory", "");
            // Falls back to the user's Documents folder when the config value is empty or the
            // folder no longer exists.
            if (string.IsNullOrEmpty(importDirectory) || !Directory.Exists(importDirectory))
            {
                importDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "CSVファイル(*.csv)|*.csv";
            dialog.InitialDirectory = importDirectory;
            // Cancelling returns before any folder or default value is created.
            if (dialog.ShowDialog(w) != true)
            {
                return;
            }

            string currentSaveDirPath = DirectoryPathGetter.GetCurrentSaveDirectoryPath(test.id);
            if (!Directory.Exists(currentSaveDirPath))
            {
                Directory.CreateDirectory(currentSaveDirPath);
            }
            CommonSettingIF.ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(sheetTypes, w.settingConnectionString, test.id,
                w.sheetInfoConnectionString, w.customSheetDirectoryPath, settingDbType, Core.BaseDAO.DBType.SQLite, test.IsFrameLess);

            SheetInfoEntity sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, sheetTypes, Core.BaseDAO.DBType.SQLite);
            ScannedDataEntity scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(w.settingConnectionString, test.id, settingDbType, true, test.IsFrameLess, false);
            // The CSV read runs in the delegate given to FormLoadingRing; the status refresh below
            // waits until its ShowDialog returns.
            using (FormLoadingRing loading = new FormLoadingRing((sender2, e2) =>
            {
                // sheetTypes.Length is passed as the number of sheet types, alongside the array
                // itself.
                new CommonReaderBL.CsvFileReader().ReadCsvFile(scannedDataEntity, sheetInfoEntity, dialog.FileName, sheetTypes.Length, sheetTypes);
            }, null))
            {
                loading.ShowDialog();
            }

            w.SetStatusOfTest(test);
            // Without the tree, the work table is reloaded for the parent and the test's row is
            // selected again at column 1, so the new status is visible.
            if (w.ucTvData == null)
            {
                w.ucWorkTable.setDataSource(test.parentID);
                w.ucWorkTable.DataGridSelectCell(w.ucWorkTable.getRowIndex(test.id), 1, false);
            }
        }

        /// <summary>
        /// 読み取りデータの確認・修正画面を開く。閉じたらデータ保存先をバックアップする。
        /// </summary>
        public static void CorrectData(MainWindow w)
        {
            TestData test = getTargetOfWork(w);
            // When the check fails, the method returns silently: nothing is registered and nothing
            // is backed up.
            if (!MainModel.CheckUserCorrectableTest(w.settingConnectionString, test.id))
            {
                return;
            }
            // Namelist properties are registered before the form opens, so the form finds them.
            RegistNamelistProperties(test, w);

            // Unlike ReadCsv, the option value is passed as a single entry without splitting.
            string[] sheetTypes = { w.dataunitEntity.GetOptionValue(test.id, "SheetType") };
            string currentSaveDirPath = DirectoryPathGetter.GetCurrentSaveDirectoryPath(test.id);
            using (CommonConfirmerUI.FormCorrecting formCorrecting = new CommonConfirmerUI.FormCorrecting(test.id, test.name, w.settingConnectionString,
                w.sheetInfoConnectionString, w.readSettingConnectionString, w.customSheetDirectoryPath, sheetTypes, currentSaveDirPath,
                readSheettype.normal, settingDbType, Core.BaseDAO.DBType.SQLite))
            {
                formCorrecting.ShowDialog(new Wpf32Window(w));
            }

            // The save root is backed up only when that folder exists, and old backups are then
            // pruned through DeleteBackupData.
            if (Directory.Exists(w.rootSaveDirectoryPath))
            {
                FileControler.SaveDataBackupData(w.rootSaveDirectoryPath, "データ確認修正後のバックアップ");
                FileControler.DeleteBackupData(w.rootSaveDirectoryPath, 7, 5);
            }

            w.SetStatusOfTest(test);
            if (w.ucTvData == null)
            {
                w.ucWorkTable.setDataSource(test.parentID);
                w.ucWorkTable.DataGridSelectCell(w.ucWorkTable.getRowIndex(test.id), 1, false);
            }
        }

        /// <summary>
        /// 採点結果画面を開く
        /// </summary>
        public static void CallScoringResultWIndow(MainWindow w)
        {
            TestData test = getTargetOfWork(w);
            // Uses the lowercase "sheetType" key, as createSheetTypeList does, while ReadCsv and
            // CorrectData use "SheetType".
            string[] sheetTypes = { w.dataunitEntity.GetOptionValue(test.id, "sheetType") };
            string currentSaveDirPath = DirectoryPathGetter.GetCurrentSaveDirectoryPath(test.id);

            DownloadDataEntity_GGLCLSRM downloadDataEntity = null;
            // The Google Classroom check runs before namelist registration, so a failure exits
            // without registering anything.
            try
            {
                downloadDataEntity = w.isExistGoogleClassroomSeeeting(test.id, w);
            }
            catch (Exception ex)
            {
                w.showError(ex, "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。");
                w.SetAccount_Await();
                return;
            }

            RegistNamelistProperties(test, w);
            SheetInfoEntity sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, sheetTypes, Core.BaseDAO.DBType.SQLite);
            ScoringResultUI.ScoringResultWindow window = new ScoringResultUI.ScoringResultWindow(sheetInfoEntity, w.settingConnectionString, test.id,
                sheetTypes[0], currentSaveDirPath, w.dataunitEntity, downloadDataEntity);
            window.Owner = w;
            window.Icon = w.Icon;
            window.ShowDialog();
        }

        /// <summary>
        /// 帳票出力画面を開く（試験ではその下のテストのシートも対象）
        /// </summary>
        public static void CallOutputWindow(MainWindow w)
        {
            TestData test = getTargetOfWork(w);

            DownloadDataEntity_GGLCLSRM downloadDataEntity = null;
            try
            {
                downloadDataEntity = w.isExistGoogleClassroomSeeeting(test.id, w);
            }
            catch (Exception ex)
            {
                w.showError(ex, "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。");
                w.SetAccount_Await();
                return;
            }

            // Takes the sheet types of the item and its children, so the output of an exam also
            // covers its tests' sheets.
            SheetInfoEntity sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath,
                createSheetTypeList(w.dataunitEntity, test).ToArray(), Core.BaseDAO.DBType.SQLite);
            long namelistParentID = DataunitEntity.GetNamelistParentIDForCorrectData(test.id, w.dataunitEntity, w.dataunitEntity.ConnectionString, settingDbType);
            // Unlike RegistNamelistProperties, the base property table is built from the test
            // itself, not from the namelist's owner.
            DataTable basePropertiesDt = GetNamelistBasePropertiesDt(w, test);

            // The test type is passed as the text of its enum name.
            OutputWindow window = new OutputWindow(sheetInfoEntity, w.settingConnectionString, test.id, test.testType.ToString(), test.name, w.dataunitEntity,
                w.sheetInfoConnectionString, Core.BaseDAO.DBType.SQLite, w.customSheetDirectoryPath, basePropertiesDt, namelistParentID, downloadDataEntity, test.IsFrameLess);
            window.Owner = w;
            window.Icon = w.Icon;
            window.ShowDialog();
        }

        /// <summary>
        /// 選択中の試験の読み取りデータを、その下のテストに振り分ける画面を開く
        /// </summary>
        public static void ReadDataSort(MainWindow w)
        {
            TestData exam;
            if (w.ucTvData == null)
            {
                // Without the tree, the subject selected on the attendance panel plays the role of
                // the exam.
                exam = w.getTargetTestData(w.ucAttPanel.getSelectionDataUnitID_Subject(), TestData.EnumTestType.att_subject);
            }
            else
            {
                exam = w.ucTvData.tvData.SelectedItem as TestData;
            }

            List<string> allSheetTypes = new List<string>();
            // Sheet types from all children are gathered in first-seen order without duplicates;
            // children yielding [A, B] and [B, C] give [A, B, C].
            foreach (TestData child in exam.children)
            {
                // Each child gets its own reader, which is disposed after use.
                using (MultiSheetType_Reading sheetTypeReading = new MultiSheetType_Reading())
                {
                    foreach (string type in sheetTypeReading.GetSheetTypes(w.dataunitEntity.GetOptionValue(child.id, "SheetType")))
                    {
                        if (!allSheetTypes.Contains(type))
                        {
                            allSheetTypes.Add(type);
                        }
                    }
                }
            }
            SheetInfoEntity sheetEntity = SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, allSheetTypes.ToArray(), Core.BaseDAO.DBType.SQLite);
            OpenReadSortWindow(w, sheetEntity, exam.id);
            // Only the tree view gets its exam status refreshed here.
            if (w.ucTvData != null)
            {
                w.SetStatusOfExam(exam);
            }
        }

        /// <summary>
        /// 読み取りデータ振り分け画面（試験の読み取りデータと、試験・各テストのシート一覧）
        /// </summary>
        public static void OpenReadSortWindow(MainWindow w, SheetInfoEntity sheetInfoEntity, long examID)
        {
            // ReadDataSorter builds the sorter for the exam before the window opens, so the window
            // starts with it.
            ReadSorterWindow window = new ReadSorterWindow(w.dataunitEntity, sheetInfoEntity,
                new ReadDataSorter().GetReadSheetSorter(examID, w.dataunitEntity, w.settingConnectionString));
            window.Owner = w;
            window.Icon = w.Icon;
            window.ShowDialog();
        }

        #endregion

        #region GoogleClassroom

        /// <summary>
        /// GoogleClassroom 連携の設定（ライセンスのオプション GoogleClassRoom と、項目のオプション GCR_CourseId）があれば、
        /// その項目の提出物の情報を返す。無ければ null。
        /// </summary>
        public DownloadDataEntity_GGLCLSRM isExistGoogleClassroomSeeeting(long testID, MainWindow w)
        {
            // Both conditions are needed, the license option first and then the item's course id;
            // if either is missing, the result is null and no entity is created.
            if (!Definition.License.License.GetLicense().CheckExistOption("GoogleClassRoom"))
            {
                return null;
            }
            if (string.IsNullOrEmpty(w.dataunitEntity.GetOptionValue2(testID, "GCR_CourseId")))
            {
                return null;
            }
            return new DownloadDataEntity_GGLCLSRM(w.settingConnectionString, settingDbType, testID);
        }

        /// <summary>
        /// GoogleClassroom から取り込んだ提出物で、一人の生徒の提出が二枚以上のシートになったものがあるか
        /// </summary>
        public bool isExistDuplicationSutudentSubmissionID(long testID, out DownloadDataEntity_GGLCLSRM downloadDataEntity, MainWindow w)
        {
            // The out value is always assigned; the result is false when there is no setting or no
            // duplicate submission.
            downloadDataEntity = isExistGoogleClassroomSeeeting(testID, w);
            return downloadDataEntity != null && downloadDataEntity.getDuplicationStudentSubmission().Count > 0;
        }

        /// <summary>
        /// Googleアカウントの認証情報（トークン）を消す。次の連携でアカウントの選択からやり直す。
        /// </summary>
        public void SetAccount_Await()
        {
            // The token folder is deleted with its contents when present; the message is shown in
            // both cases.
            string tokenDirPath = Definition.ReportUploadDefs.tokenDirectory();
            if (Directory.Exists(tokenDirPath))
            {
                Directory.Delete(tokenDirPath, true);
            }
            MessageBox.Show(this, "Googleアカウントの情報を消去しました。" + Environment.NewLine + "次の連携でアカウントを選択してください。",
                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion

        #region ツリーのドラッグ＆ドロップ

        public static void Call_TreeViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e, MainWindow w)
        {
            TreeViewItem item = sender as TreeViewItem;
            // 入れ子の項目では、押された一番内側の項目だけを掴む（外側の項目にも同じイベントが来る）
            if (item == null || w.GetNearestContainer(e.OriginalSource) != item)
            {
                return;
            }
            // The item, its data and the press point relative to the item are kept for MouseMove;
            // no drag starts yet and the event is not handled, so a plain click still selects.
            w.dragItem = item;
            w.testDragItem = item.DataContext as TestData;
            w.dragStartPos = e.GetPosition(item);
        }

        public static void Call_TreeViewItem_PreviewMouseMove(object sender, MouseEventArgs e, MainWindow w)
        {
            // Ignored when nothing was pressed, when a drag is already running, or when the left
            // button is up.
            if (w.dragItem == null || w.testDragItem == null || w._isDragging || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Point position = e.GetPosition(w.dragItem);
            // The drag begins only when the movement reaches the system minimum on at least one
            // axis; e.g. with a minimum of 4 on both axes, a move of (3, 2) waits and (5, 0)
            // starts.
            if (Math.Abs(position.X - w.dragStartPos.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(position.Y - w.dragStartPos.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(w.ucTvData);
            w.dragGhost = new DragAdorner(w.ucTvData, w.dragItem, 0.5, w.dragStartPos);
            // Without an adorner layer, the drag still runs with no drag image shown.
            if (layer != null)
            {
                layer.Add(w.dragGhost);
            }
            w._isDragging = true;
            // Drop permission starts each drag as allowed; DragOver sets it again for each target.
            w.isDropForbidden = false;
            // OnRendering runs on every rendered frame while the drag lasts.
            CompositionTarget.Rendering += w.OnRendering;
            try
            {
                // DoDragDrop blocks until the drop or cancel, and carries the dragged TestData
                // keyed by its type.
                DragDrop.DoDragDrop(w.dragItem, new DataObject(typeof(TestData), w.testDragItem), DragDropEffects.Move);
            }
            finally
            {
                // Cleanup runs in finally, so the frame handler and adorner are removed and the
                // drag state is cleared even when a drop handler throws.
                CompositionTarget.Rendering -= w.OnRendering;
                if (layer != null)
                {
                    layer.Remove(w.dragGhost);
                }
                w.dragGhost = null;
                w._isDragging = false;
                w.dragItem = null;
            }
        }

        public static void Call_TreeViewItem_DragOver(object sender, DragEventArgs e, MainWindow w)
        {
            TreeViewItem target = w.GetNearestContainer(e.OriginalSource);
            // Without drag data or a container under the pointer, the effects are left as they are
            // and the event is not handled.
            if (w.testDragItem == null || target == null)
            {
                return;
            }
            TestData targetData = target.DataContext as TestData;
            // A drop is forbidden when the target has no TestData or IsDropRefused rejects the
            // pair; the result is also kept in isDropForbidden.
            w.isDropForbidden = targetData == null || w.IsDropRefused(w.testDragItem, targetData);
            e.Effects = w.isDropForbidden ? DragDropEffects.None : DragDropEffects.Move;

            // The first ScrollViewer inside the tree is searched for on every DragOver and passed
            // with the pointer position to HandleScrollDuringDrag.
            ScrollViewer scrollViewer = w.GetFirstVisualChild<ScrollViewer>(w.ucTvData);
            if (scrollViewer != null)
            {
                w.HandleScrollDuringDrag(scrollViewer, e.GetPosition(scrollViewer), new Point(0, 0));
            }
            // Marked handled so that outer items do not work out the effects again for the same
            // event.
            e.Handled = true;
        }

        public static void Call_TreeViewItem_Drop(object sender, DragEventArgs e, MainWindow w)
        {
            // Ignored without drag data or when the drop was already handled further in the tree,
            // so the move runs once.
            if (w.testDragItem == null || e.Handled)
            {
                return;
            }
            w.treeViewItem_Drop(sender, e);
        }

        #endregion
    }
}
