using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using WinForms = System.Windows.Forms;
using Definition.License;
using Definition;
using DataFolderIF;
using DigiRakuCore;
using CommonConfirmerUI;

namespace DigitalScoring
{
    /// <summary>
    /// デジらく採点2メイン画面
    /// </summary>
    public class DigitalScoringMainWindow : MarkKun3.MainWindow
    {
        private License license;
        private UserAuthority authority;
        private MarkKun3.UcMainTestButton ucTest_NotScoring;
        private UcMainTestButtonForDigitalScoring ucTest_Scoring;
        private UcMainExamButtonForDigitalScoring ucExam_Scoring;
        private UcMainQuestionnaireButtonForDigitalScoring ucQuestionnaire_Scoring;
        private string outputFileUserName = "";
        private bool setWorkingState = false;
        System.Drawing.Bitmap versionImage;
        public static System.Drawing.Bitmap VersionImageCorrectionWindow;

        private MarkKun3.DigitalScoringMainWindowModel windowModel;

        private MenuItem MenuItemOfflineDistributedScoringDataImport;
        private MenuItem MenuItemOfflineDistributedScoringResultExport;
        private MenuItem MenuItemOfflineDistributedScoringResultImport;

        private static bool isAllLock = false;

        public DigitalScoringMainWindow(System.Windows.Media.ImageSource icon, System.Drawing.Bitmap versionImage)
        {
            // NaN is WPF's Auto, so the stack panel sizes to its content.
            stackPanel.Height = Double.NaN;
            this.Icon = icon;
            this.versionImage = versionImage;
            // Tool items are added before the window model is created. setToolItem assigns the
            // offline menu fields that SetUpWindow later dereferences.
            setToolItem(ref this.mItemTool);
            this.windowModel = new MarkKun3.DigitalScoringMainWindowModel(this);
        }

        private void setToolItem(ref MenuItem menuItemTool)
        {
            System.Windows.Controls.MenuItem subUserItem = new System.Windows.Controls.MenuItem();
            subUserItem.Name = "MenuItemSubuser";
            subUserItem.Header = "採点者の管理";
            subUserItem.Click += new System.Windows.RoutedEventHandler(this.MenuItem_SUBUSER_Click);
            menuItemTool.Items.Add(subUserItem);

            System.Windows.Controls.MenuItem workingUserItem = new System.Windows.Controls.MenuItem();
            workingUserItem.Name = "MenuItemWorkingUser";
            workingUserItem.Header = "採点者作業状況確認";
            workingUserItem.Click += new System.Windows.RoutedEventHandler(this.MenuItem_WORKINGUSER_Click);
            menuItemTool.Items.Add(workingUserItem);

            System.Windows.Controls.MenuItem drawSymbolSettingItem = new System.Windows.Controls.MenuItem();
            drawSymbolSettingItem.Name = "MenuItemDrawSymbolSetting";
            drawSymbolSettingItem.Header = "採点記号（○×△）の設定(_D)";
            drawSymbolSettingItem.Click += new System.Windows.RoutedEventHandler(this.MenuItem_DrawSymbolSetting_Click);
            menuItemTool.Items.Add(drawSymbolSettingItem);

            MenuItemOfflineDistributedScoringDataImport = new MenuItem();
            MenuItemOfflineDistributedScoringDataImport.Name = "MenuItemOfflineDistributedScoringDataImport";
            MenuItemOfflineDistributedScoringDataImport.Header = "オフライン分散採点用データ選択";
            MenuItemOfflineDistributedScoringDataImport.Click += new RoutedEventHandler(MenuItem_SelectOfflineDistributedScoringData_Click);
            menuItemTool.Items.Add(MenuItemOfflineDistributedScoringDataImport);

            MenuItemOfflineDistributedScoringResultExport = new MenuItem();
            MenuItemOfflineDistributedScoringResultExport.Name = "MenuItemOfflineDistributedScoringResultExport";
            MenuItemOfflineDistributedScoringResultExport.Header = "オフライン分散採点結果データ出力";
            MenuItemOfflineDistributedScoringResultExport.Click += new RoutedEventHandler(MenuItem_OfflineDistributedScoringResultExport_Click);
            menuItemTool.Items.Add(MenuItemOfflineDistributedScoringResultExport);

            MenuItemOfflineDistributedScoringResultImport = new MenuItem();
            MenuItemOfflineDistributedScoringResultImport.Name = "MenuItemOfflineDistributedScoringResultImport";
            MenuItemOfflineDistributedScoringResultImport.Header = "オフライン分散採点結果データ取り込み";
            MenuItemOfflineDistributedScoringResultImport.Click += new RoutedEventHandler(MenuItem_OfflineDistributedScoringResultImport_Click);
            menuItemTool.Items.Add(MenuItemOfflineDistributedScoringResultImport);

            // The password menu is added only for the plain-paper edition, matched on the exact
            // display name from app config.
            if (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
            {
                System.Windows.Controls.MenuItem passwordItem = new System.Windows.Controls.MenuItem();
                passwordItem.Name = "MenuItemSetPassword";
                passwordItem.Header = "パスワード設定";
                passwordItem.Click += new System.Windows.RoutedEventHandler(this.MenuItem_SetPassword_Click);
                menuItemTool.Items.Add(passwordItem);
            }
        }

        protected override void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Base cleanup runs first. Then the working state is removed, the admin data folder is
            // restored, and a backup is taken.
            base.Window_Closing(sender, e);

            // 作業状況削除
            if (setWorkingState)
            {
                WorkingUser.RemoveOnlineWorkingState(settingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense());
            }

            // A saved admin path means the session was switched to offline data. The admin folder
            // is written back so the next launch opens it, and the key is cleared so this runs
            // only once.
            string adminpath = Core.ConfigControler.GetUserConfigValue("AdminRootSaveDirectoryPath", "");
            if (!string.IsNullOrEmpty(adminpath))
            {
                Core.ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", adminpath);
                rootSaveDirectoryPath = adminpath;
                Core.ConfigControler.SetUserConfigValue("AdminRootSaveDirectoryPath", null);
            }

            // バックアップ
            if (Directory.Exists(rootSaveDirectoryPath))
            {
                Core.FileControler.SaveDataBackupData(rootSaveDirectoryPath, "アプリ終了時のバックアップ");
                // 古いデータを削除
                Core.FileControler.DeleteBackupData(rootSaveDirectoryPath, 7, 5);
            }
        }

        protected override void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The same admin-path restore as on closing runs at load, which covers a previous
            // session that ended without Window_Closing.
            string adminpath = Core.ConfigControler.GetUserConfigValue("AdminRootSaveDirectoryPath", "");
            if (!string.IsNullOrEmpty(adminpath))
            {
                Core.ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", adminpath);
                Core.ConfigControler.SetUserConfigValue("AdminRootSaveDirectoryPath", null);
            }

            Definition.UserInfo userInfo = null;
            if (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
            {
                userInfo = MarkKun3.DigitalScoringMainWindowModel.CreateUserInfo();
            }

            // 使用可能か
            try
            {
                // CheckStartable returning false closes the window silently. An exception closes
                // it after logging and showing an error.
                if (!windowModel.CheckStartable())
                {
                    this.Close();
                    return;
                }
            }
            catch (Exception ex)
            {
                // ログ出力
                string pathErr = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                // When the configured data folder is missing, the log goes under the desktop
                // instead, so the error can still be written.
                if (pathErr == null || !Directory.Exists(pathErr))
                {
                    pathErr = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                pathErr = System.IO.Path.Combine(pathErr, "Log");
                Core.OutputException.OutputExceptionFile(ex, pathErr, true);

                Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "起動に失敗しました。", ex.ToString());
                this.Close();
                return;
            }

            windowModel.CreateDbTables();

            string dataFolderPath = DataFolderIF.DataFolder.GetDataFolderPath();

            string scannedDB = Path.Combine(dataFolderPath, "SCANNEDDATABOOK.SSDATA");
            // The SQLite-style connection uses a shared cache and WAL, and the same format is
            // rebuilt wherever the folder changes.
            string connStr = "Data Source=" + scannedDB + ";Cache=Shared;PRAGMA journal_mode=WAL;";
            windowModel.SetPcAccountName(connStr);

            // 新しいバージョンのチェック
            try
            {
                Core.PreProcessor.CheckNewVersion(
                    Core.AssemblyInfoGetter.GetProductName(),
                    Core.AssemblyInfoGetter.GetProductVersion(), null);
            }
            catch(System.Exception ex)
            {
                // ログ出力
                string pathErr = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (pathErr == null || !Directory.Exists(pathErr))
                {
                    pathErr = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                pathErr = System.IO.Path.Combine(pathErr, "Log");
                Core.OutputException.OutputExceptionFile(ex, pathErr, true);

                // A failed version check is shown but does not stop startup.
                Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "新しいバージョンのチェックに失敗しました。", ex.ToString());
            }                                           
            
            this.rootSaveDirectoryPath = MarkKun3.MainModel.SetRootSaveDirectoryOnWindowLoaded();
            this.sheetInfoConnectionString = MarkKun3.MainModel.SetSheetInfoConnectionStringOnWindowLoaded();

            // データベースを変更し、対象アプリケーションの決定、更新
            if (DigiRakuCore.LicenseForPP.IsLicenseForPP())
            {
                windowModel.CheckLicenseExpirPresently();

                // Under a PP license, authority selection must succeed or the window closes.
                // Otherwise the authority row is hidden by collapsing grid row 1 to height 0.
                if (!SelectAuthority(dataFolderPath, connStr, userInfo, true))
                {
                    this.Close();
                    return;
                }

                string appFileName = Core.ConfigControler.GetAppConfigFilePath();
                using (Core.ApplicationConfig app = new Core.ApplicationConfig(appFileName))
                {
                    windowModel.SetupQASiteLink(app);
                }
            }
            else
            {
                this.grid0.RowDefinitions[1].Height = new GridLength(0);
            }

            // rootSaveDirectoryPath is reset from the data folder after authority selection,
            // because that selection may have switched folders.
            rootSaveDirectoryPath = DataFolderIF.DataFolder.GetDataFolderPath();

            if ((Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版" ||
                Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2")
                && (DataFolderUI.SelectDataFolderParentWindow.Window_Closed_BybtnOK_Click))
            {
                try
                {
                    DataFolderIF.SelectDataFolderHistoryModel.SetHistoryConfigFile(rootSaveDirectoryPath, DataFolderUI.SelectDataFolderParentWindow.RootSaveDirectoryMemo);
                }
                catch (System.Exception ex)
                {
                    // ログ出力
                    string pathErr = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    if (pathErr == null || !Directory.Exists(pathErr))
                    {
                        pathErr = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    pathErr = System.IO.Path.Combine(pathErr, "Log");
                    Core.OutputException.OutputExceptionFile(ex, pathErr, true);

                    Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "履歴情報の登録に失敗しました。", ex.ToString());
                }
            }

            // SetUpWindow must run before the auto-scan setup, because it registers the working
            // state and sets up the button controls.
            SetUpWindow();

            // *.db読み取り設定ファイルの変更＆自動スキャンの開始
            windowModel.AddColumnToReadSettingDB(readSettingConnectionString);
            windowModel.SetAutoScanOnAppLoading(readSettingConnectionString, new Core.Wpf32Window(this), settingConnectionString);
            // フォルダウォッチャの生成
            CreateWatchDirectoryPath(readSettingConnectionString);
        }

        protected override void TreeViewItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;

            if (item != null)
            {
                item.IsSelected = true;
                // Handled stops the click from bubbling to parent tree items, which would
                // otherwise take selection or open their own menu.
                e.Handled = true;

                // TestDataを取得する
                MarkKun3.TestData test = item.DataContext as MarkKun3.TestData;
                ContextMenu menu = createContextMenu(test);

                windowModel.SetTreeViewContextMenuEnabled(settingConnectionString, menu);

                // コンテキストメニューを表示する
                item.ContextMenu = menu;
            }
            else
            {
                // Treeview以外　
                if (ucTvData.tvData.SelectedItem != null)
                {
                    // The tree is bound to TestData, so its selected item is a TestData; its
                    // IsSelected is bound to the item's.
                    MarkKun3.TestData selectedTest = ucTvData.tvData.SelectedItem as MarkKun3.TestData;
                    selectedTest.IsSelected = false;

                }
            }
        }

        protected override void setExamContextMenu(MarkKun3.TestData testData, ref ContextMenu cMenu)
        {
            //メニュー　オフライン分散採点用データ出力
            MenuItem item0 = getMenuItem("オフライン分散採点用データ出力", new System.Windows.RoutedEventHandler(this.OutputDistributedScoringData_Click));
            License license = License.GetLicense();
            if (license.IsRegistedLicense)
            {
                DataFolderUserEntity dataFolderUserEntity = DataFolderUserEntity.GetDataFolderUserEntity(settingConnectionString, Core.BaseDAO.DBType.SQLite, false);
                License administratorLicense = dataFolderUserEntity.GetAdministratorLicense();
                // Exporting a whole exam is allowed only for the administrator and only when the
                // exam has child tests.
                if (license.IsAdministrator(administratorLicense) && testData.children.Count > 0)
                {
                    item0.IsEnabled = true;
                }
                else
                {
                    item0.IsEnabled = false;
                }
                
                bool? isUseDistributedScoring = DigitalScoringIF.CheckUseDistributedScoring(settingConnectionString, testData.id);
                // A null result is not false, so when usage is unknown the item stays visible with
                // whatever enabled state it already had.
                if (isUseDistributedScoring == false)
                {
                    item0.IsEnabled = false;
                    item0.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                item0.IsEnabled = false;
            }
            cMenu.Items.Add(item0);
        }

        protected override void setTestContextMenu(MarkKun3.TestData testData, ref ContextMenu cMenu)
        {

            if (markKunSetting.isVisibleBtnNameListT)
            {
                MenuItem item0 = getMenuItem("名簿登録", new System.Windows.RoutedEventHandler(this.NameList_Click));
                item0.IsEnabled = this.ucTest.btnNameList.IsEnabled;
                cMenu.Items.Add(item0);

            }
            // 学年情報の設定フラグ
            bool useLearningBehavior = false;

            if (markKunSetting.isVisibleBtnAnswerSettingT)
            {
                MenuItem item1 = getMenuItem("正解配点登録", new System.Windows.RoutedEventHandler(this.QuestionSetting_Click));
                using (CommonXDAO.DataUnitDAO DAO = new CommonXDAO.DataUnitDAO(settingConnectionString, Core.BaseDAO.DBType.SQLite))
                {
                    // インストール済データの判定
                    bool isPreinstallData = DAO.CheckIsPreInstallData(testData.id);
                    if (isPreinstallData)
                    {
                        item1.IsEnabled = false;
                    }
                    else
                    {
                        item1.IsEnabled = true;
                        // useLearningBehavior is true only when the answer-setting item is shown
                        // and the data is not preinstalled. It gates the combine-file export item
                        // below.
                        useLearningBehavior = true; 
                    }
                }
                cMenu.Items.Add(item1);
            }

            // 帳票出力メニューを挿入するインデックス
            int itemIdxOutput = -1;

            if (testData.IsCombineTest)
            {
                // 採点結果合算テストのメニュー
                MenuItem itemImportCombineFile = getMenuItem("採点結果合算用ファイル取り込み", new System.Windows.RoutedEventHandler(this.ImportCombineFile_Click));
                itemImportCombineFile.IsEnabled = ucTest.btnImportCombimeFile.IsEnabled;
                cMenu.Items.Add(itemImportCombineFile);
            }
            else
            {
                if (markKunSetting.isVisibleBtnOutputT)
                {
                    MenuItem item2 = getMenuItem("シート読み取り", new System.Windows.RoutedEventHandler(this.ReadSheet_Click));
                    item2.IsEnabled = this.ucTest.btnRead.IsEnabled;
                    cMenu.Items.Add(item2);
                }
                if (markKunSetting.isVisibleBtnFrameLessSheetSort && this.ucTest.btnFrameLessSheetSort.IsVisible)
                {
                    MenuItem item2 = getMenuItem("組み合わせ確認", new System.Windows.RoutedEventHandler(this.FrameLessSheetSort_Click));
                    item2.IsEnabled = this.ucTest.btnFrameLessSheetSort.IsEnabled;
                    cMenu.Items.Add(item2);
                }
                if (markKunSetting.isVisibleBtnReadCsv)
                {
                    MenuItem item3 = getMenuItem("csv読み取り", new System.Windows.RoutedEventHandler(this.Readcsv_Click));
                    item3.IsEnabled = this.ucTest.btnReadCsv.IsEnabled;
                    cMenu.Items.Add(item3);
                }
                if (markKunSetting.isVisibleBtnCorrectT)
                {
                    MenuItem item4 = getMenuItem("データ確認・修正", new System.Windows.RoutedEventHandler(this.CorrectData_Click));
                    item4.IsEnabled = this.ucTest.btnCorrect.IsEnabled;
                    cMenu.Items.Add(item4);
                }

                // itemIdxOutput records where the 採点 item is inserted, so the distributed-scoring
                // block can hide it later. It stays -1 for combine tests, which have no 採点 item.
                itemIdxOutput = cMenu.Items.Count;

                MenuItem item45 = getMenuItem("採点", new System.Windows.RoutedEventHandler(this.Scoring_Click));
                item45.IsEnabled = this.ucTest.btnCorrect.IsEnabled;
                cMenu.Items.Add(item45);

            }

            if (markKunSetting.isVisibleBtnScoreResultT)
            {
                MenuItem item5 = getMenuItem("採点結果表示", new System.Windows.RoutedEventHandler(this.ScoringResult_Click));
                item5.IsEnabled = this.ucTest.btnScoreResult.IsEnabled;
                cMenu.Items.Add(item5);
            }
            if (markKunSetting.isVisibleBtnOutputT)
            {
                MenuItem item5 = getMenuItem("帳票出力", new System.Windows.RoutedEventHandler(this.Output_Click));
                item5.IsEnabled = this.ucTest.btnOutput.IsEnabled;
                cMenu.Items.Add(item5);
            }

            if (testData.IsCombineTest)
            {
                // 採点結果合算テストのメニュー
                MenuItem itemDeleteCombineData = getMenuItem("採点結果合算データ削除", new System.Windows.RoutedEventHandler(this.DeleteCombineData_Click));
                itemDeleteCombineData.IsEnabled = this.ucTest.btnScoreResult.IsEnabled;
                cMenu.Items.Add(itemDeleteCombineData);

                if(testData.testType == MarkKun3.TestData.EnumTestType.test)
                {
                    cMenu.Items.Add(getMenuItem("採点結果合算用テスト情報変更", new System.Windows.RoutedEventHandler(this.EditTest_Click)));
                }else{
                    cMenu.Items.Add(getMenuItem("採点結果合算用テスト情報変更", new System.Windows.RoutedEventHandler(this.EditSubject_Click)));
                }
            }
            else
            {
                if (testData.testType == MarkKun3.TestData.EnumTestType.test)
                {
                    cMenu.Items.Add(getMenuItem("テスト情報変更", new System.Windows.RoutedEventHandler(this.EditTest_Click)));
                }
                else
                {
                    cMenu.Items.Add(getMenuItem("テスト情報変更", new System.Windows.RoutedEventHandler(this.EditSubject_Click)));
                }
            }

            MenuItem itemRemove = getMenuItem("削除", new System.Windows.RoutedEventHandler(this.Remove_Click));
            itemRemove.IsEnabled = true;
            cMenu.Items.Add(itemRemove);

            //メニュー　オフライン分散採点用データ出力
            MenuItem item = getMenuItem("オフライン分散採点用データ出力", new System.Windows.RoutedEventHandler(this.OutputDistributedScoringData_Click));
            License license = License.GetLicense();
            if (license.IsRegistedLicense)
            {
                DataFolderUserEntity dataFolderUserEntity = DataFolderUserEntity.GetDataFolderUserEntity(settingConnectionString, Core.BaseDAO.DBType.SQLite, false);
                License administratorLicense = dataFolderUserEntity.GetAdministratorLicense();
                if (license.IsAdministrator(administratorLicense))
                {
                    item.IsEnabled = ucTest.btnCorrect.IsEnabled;
                }
                else
                {
                    item.IsEnabled = false;
                }
                
                bool? isUseDistributedScoring = DigitalScoringIF.CheckUseDistributedScoring(settingConnectionString, testData.id);
                if (isUseDistributedScoring == false)
                {
                    item.IsEnabled = false;
                    item.Visibility = Visibility.Collapsed;
                }
                else if (isUseDistributedScoring == true && license.IsAdministrator(administratorLicense) && itemIdxOutput > 0)
                {
                    // オフライン分散採点用データ出力メニュー表示時は「採点」メニューを非表示に変更
                    ((MenuItem)cMenu.Items[itemIdxOutput]).Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                item.IsEnabled = false;
            }
            cMenu.Items.Add(item);

            //メニュー　採点結果合算用ファイル出力
            if (markKunSetting.isVisibleBtnImportCombineFileT &&
                            (!testData.IsCombineTest) &&
                            useLearningBehavior &&
                            this.ucTest.btnNameList.IsEnabled)
            {
                MenuItem outputCombineFileItem = getMenuItem("採点結果合算用ファイル出力", new System.Windows.RoutedEventHandler(this.OutputCombineFile_Click));
                outputCombineFileItem.IsEnabled = this.ucTest.btnOutput.IsEnabled;
                cMenu.Items.Add(outputCombineFileItem);
            }

            if (markKunSetting.IsVisible_SetDataunitVisiblity && testData.IsSetableVisiblity)
            {
                cMenu.Items.Add(getMenuItem("非表示", new System.Windows.RoutedEventHandler(this.HideTest_Click)));
            }
        }

        protected override void setQuestionnaireContextMenu(MarkKun3.TestData testData, ref ContextMenu cMenu)
        {
            if (markKunSetting.isVisibleBtnNameListQ)
            {
                MenuItem item0 = getMenuItem("名簿登録", new System.Windows.RoutedEventHandler(this.NameList_Click));
                cMenu.Items.Add(item0);
                item0.IsEnabled = this.ucQuestionnaire.btnNameList.IsEnabled;
            }
            if (markKunSetting.isVisibleBtnAnswerSettingQ)
            {
                MenuItem item1 = getMenuItem("設問設定", new System.Windows.RoutedEventHandler(this.QuestionSetting_Click));
                item1.IsEnabled = this.ucQuestionnaire.btnAnswerSetting.IsEnabled;
                cMenu.Items.Add(item1);
            }
            if (markKunSetting.isVisibleBtnReadQ)
            {
                MenuItem item2 = getMenuItem("シート読み取り", new System.Windows.RoutedEventHandler(this.ReadSheet_Click));
                item2.IsEnabled = this.ucQuestionnaire.btnRead.IsEnabled;
                cMenu.Items.Add(item2);
            }
            if (markKunSetting.isVisibleBtnReadCsv)
            {
                MenuItem item3 = getMenuItem("csv読み取り", new System.Windows.RoutedEventHandler(this.Readcsv_Click));
                item3.IsEnabled = this.ucQuestionnaire.btnReadCsv.IsEnabled;
                cMenu.Items.Add(item3);
            }
            if (markKunSetting.isVisibleBtnCorrectQ)
            {
                MenuItem item4 = getMenuItem("データ確認・修正", new System.Windows.RoutedEventHandler(this.CorrectData_Click));
                item4.IsEnabled = this.ucQuestionnaire.btnCorrect.IsEnabled;
                cMenu.Items.Add(item4);
            }
            if (markKunSetting.isVisibleBtnScoreResultQ)
            {
                MenuItem item5 = getMenuItem("アンケート結果表示", new System.Windows.RoutedEventHandler(this.ScoringResult_Click));
                item5.IsEnabled = this.ucQuestionnaire.btnScoreResult.IsEnabled;
                cMenu.Items.Add(item5);
            }

            cMenu.Items.Add(getMenuItem(markKunSetting.textQuestionnaireNameQ + "情報変更", new System.Windows.RoutedEventHandler(this.EditQuestionnaire_Click)));
            
            string qCode = dataunitEntity.GetOptionValue(testData.id, "qCode");
            // Questionnaires with a qCode option cannot be deleted from this menu.
            if (qCode.Length == 0)
            {
                cMenu.Items.Add(getMenuItem("削除", new System.Windows.RoutedEventHandler(this.Remove_Click)));
            }

            // The 非表示 item is added here and again at the end, so when both conditions hold it
            // appears twice.
            if (markKunSetting.IsVisible_SetDataunitVisiblity && testData.IsSetableVisiblity)
            {
                cMenu.Items.Add(getMenuItem("非表示", new System.Windows.RoutedEventHandler(this.HideTest_Click)));
            }

            //メニュー　オフライン分散採点用データ出力
            MenuItem item = getMenuItem("オフライン分散採点用データ出力", new System.Windows.RoutedEventHandler(this.OutputDistributedScoringData_Click));
            License license = License.GetLicense();
            if (license.IsRegistedLicense)
            {
                DataFolderUserEntity dataFolderUserEntity = DataFolderUserEntity.GetDataFolderUserEntity(settingConnectionString, Core.BaseDAO.DBType.SQLite, false);
                License administratorLicense = dataFolderUserEntity.GetAdministratorLicense();
                if (license.IsAdministrator(administratorLicense))
                {
                    item.IsEnabled = ucQuestionnaire.btnCorrect.IsEnabled;
                }
                else
                {
                    item.IsEnabled = false;
                }

                bool? isUseDistributedScoring = DigitalScoringIF.CheckUseDistributedScoring(settingConnectionString, testData.id);
                if (isUseDistributedScoring == false)
                {
                    item.IsEnabled = false;
                    item.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                item.IsEnabled = false;
            }
            cMenu.Items.Add(item);

            if (markKunSetting.IsVisible_SetDataunitVisiblity && testData.IsSetableVisiblity)
            {
                cMenu.Items.Add(getMenuItem("非表示", new System.Windows.RoutedEventHandler(this.HideTest_Click)));
            }
        }

        protected override void SetUpWindow()
        {
            base.SetUpWindow();

            ContextMenu menu = ucTvData.ContextMenu;
            MarkKun3.DigitalScoringMainWindowModel.SetTvDataContextMenuEnabled(settingConnectionString, ref menu);

            MarkKun3.DigitalScoringMainWindowModel.SetMainWindowMenuItem(settingConnectionString, this);

            MarkKun3.DigitalScoringMainWindowModel.SetUcFolderButtonsEnabled(settingConnectionString, this.ucFolder);

            // 作業状況設定
            WorkingUserForDigitalScoring.UpdateWorkingState(settingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), Definition.Enums.WorkingState.waitingMainWindow);
            // This flag tells closing and folder changes that an online working state exists and
            // must be removed.
            setWorkingState = true;

            // The original button control is kept, and SelectionChanged swaps in the scoring
            // versions.
            this.ucTest_NotScoring = ucTest;
            this.ucTest_Scoring = new UcMainTestButtonForDigitalScoring(this, markKunSetting);
            this.ucExam_Scoring = new UcMainExamButtonForDigitalScoring(this, markKunSetting);
            this.ucQuestionnaire_Scoring = new UcMainQuestionnaireButtonForDigitalScoring(this, markKunSetting);

            license = License.GetLicense();

            // checkOffline must run before the menu enabling below, which reads OnlineOrOffline.
            checkOffline();

            if (license.IsRegistedLicense)
            {
                DataFolderUserEntity dataFolderUserEntity = DataFolderUserEntity.GetDataFolderUserEntity(settingConnectionString, Core.BaseDAO.DBType.SQLite, false);
                License administratorLicense = dataFolderUserEntity.GetAdministratorLicense();
                if (license.IsAdministrator(administratorLicense))
                {
                    MenuItemOfflineDistributedScoringDataImport.IsEnabled = true;
                    // Result export is enabled only in offline mode, and the license menu only in
                    // online mode (an empty string).
                    MenuItemOfflineDistributedScoringResultExport.IsEnabled = MarkKun3.DigitalScoringMainWindowModel.OnlineOrOffline == "オフライン";
                    MenuItemOfflineDistributedScoringResultImport.IsEnabled = true;
                    MenuItemLicense.IsEnabled = MarkKun3.DigitalScoringMainWindowModel.OnlineOrOffline == "";
                }
                else
                {
                    // Non-admin PP users may pick offline data only when already offline. Non-PP
                    // non-admins always may.
                    if (DigiRakuCore.LicenseForPP.IsLicenseForPP())
                    {
                        MenuItemOfflineDistributedScoringDataImport.IsEnabled = MarkKun3.DigitalScoringMainWindowModel.OnlineOrOffline == "オフライン";
                    }
                    else
                    {
                        MenuItemOfflineDistributedScoringDataImport.IsEnabled = true;
                    }
                    MenuItemOfflineDistributedScoringResultExport.IsEnabled = MarkKun3.DigitalScoringMainWindowModel.OnlineOrOffline == "オフライン";
                    MenuItemOfflineDistributedScoringResultImport.IsEnabled = false;
                    MenuItemLicense.IsEnabled = MarkKun3.DigitalScoringMainWindowModel.OnlineOrOffline == "";
                }
            }
            else
            {
                MenuItemOfflineDistributedScoringDataImport.IsEnabled = false;
                MenuItemOfflineDistributedScoringResultExport.IsEnabled = false;
                MenuItemOfflineDistributedScoringResultImport.IsEnabled = false;
            }
        }
        
        protected override void SetStatusOfTest(MarkKun3.TestData test)
        {
            switch (test.testType)
            {
                case MarkKun3.TestData.EnumTestType.subject:
                case MarkKun3.TestData.EnumTestType.test:
                    MarkKun3.MainModel.SetStatusOfTest(test, settingConnectionString, this.dataunitEntity, ref this.ucMainPanel_P.tbxTestInfo, ref this.ucTest, markKunSetting);
                    windowModel.SetUcTestButtonsEnabled(test, settingConnectionString, this.ucTest as UcMainTestButtonForDigitalScoring, this.dataunitEntity);
                    break;

                case MarkKun3.TestData.EnumTestType.questionnaire:
                    MarkKun3.MainModel.SetStatusOfQuestionnaire(test, settingConnectionString, this.dataunitEntity, ref this.ucMainPanel_P.tbxTestInfo, ref this.ucQuestionnaire, markKunSetting);
                    windowModel.SetUcQuestionnaireButtonsEnabled(test, settingConnectionString, this.ucQuestionnaire as UcMainQuestionnaireButtonForDigitalScoring);
                    break;
            }
        }

        protected override void SetStatusOfExam(MarkKun3.TestData exam)
        {
            List<string> sheetTypeList = new List<string>();
            foreach (MarkKun3.TestData test in exam.children)
            {
                string sheetTypeName = this.dataunitEntity.GetOptionValue2(test.id, "sheetType");
                using (Definition.MultiSheetType_Reading msType = new Definition.MultiSheetType_Reading())
                {
                    string[] usesSheetTypes = msType.GetSheetTypes(sheetTypeName);
                    // The check looks at the raw sheet type name, while AddRange adds the split
                    // names. So a composite name is not recognized as already added, and
                    // duplicates can enter the list.
                    if (!sheetTypeList.Contains(sheetTypeName))
                    {
                        sheetTypeList.AddRange(usesSheetTypes);
                    }
                }
            }

            string[] examDataunitKamokuType = new string[sheetTypeList.Count];

            // Kamoku types are loaded once and cached on the window for later exams.
            if (this.kamokuTypesDt == null)
            {
                using (CommonXDAO.SheetInfoDAO sheetInfoDAO = new CommonXDAO.SheetInfoDAO(sheetInfoConnectionString, Core.BaseDAO.DBType.SQLite))
                {
                    this.kamokuTypesDt = sheetInfoDAO.GetKamokuTypes();
                }
            }

            EnumerableRowCollection<DataRow> kamokuTypeEnm = this.kamokuTypesDt.AsEnumerable();
            for (int i = 0; i < sheetTypeList.Count; i++)
            {
                string usesSheetType = sheetTypeList[i];
                string kt = kamokuTypeEnm.Where(r => r["type"].ToString() == usesSheetType).Select(r => r["optionValue"].ToString()).FirstOrDefault() ?? "";
                // Slots with no match stay null in the array instead of becoming an empty string.
                if (kt.Length > 0) examDataunitKamokuType[i] = kt;
            }

            MarkKun3.MainModel.SetStatusOfExam(exam, settingConnectionString, this.dataunitEntity, ref this.ucMainPanel_P.tbxTestInfo, ref this.ucExam, examDataunitKamokuType, markKunSetting);
            windowModel.SetUcExamButtonsEnabled(settingConnectionString, this.ucExam);
        }

        protected override void SetStatusOfQuestionnaire(MarkKun3.TestData test)
        {
            switch (test.testType)
            {
                case MarkKun3.TestData.EnumTestType.subject:
                case MarkKun3.TestData.EnumTestType.test:
                    MarkKun3.MainModel.SetStatusOfTest(test, settingConnectionString, this.dataunitEntity, ref this.ucMainPanel_P.tbxTestInfo, ref this.ucTest, markKunSetting);
                    windowModel.SetUcTestButtonsEnabled(test, settingConnectionString, this.ucTest as UcMainTestButtonForDigitalScoring, this.dataunitEntity);
                    break;
                case MarkKun3.TestData.EnumTestType.questionnaire:
                    MarkKun3.MainModel.SetStatusOfQuestionnaire(test, settingConnectionString, this.dataunitEntity, ref this.ucMainPanel_P.tbxTestInfo, ref this.ucQuestionnaire, markKunSetting);
                    windowModel.SetUcQuestionnaireButtonsEnabled(test, settingConnectionString, this.ucQuestionnaire as UcMainQuestionnaireButtonForDigitalScoring);
                    break;
            }
        }

        /// <summary>
        /// 採点ボタンのハンドラ
        /// </summary>
        /// <param name="sendet"></param>
        /// <param name="e"></param>
        private void Scoring_Click(object sendet, RoutedEventArgs e)
        {
            DigitalScoring(this);
        }

        protected override void ScoringResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CallScoringResultWIndowForDigitalScoring(this);
            }
            catch (Exception ex)
            {
                // ログ出力
                string pathErr = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (pathErr == null || !Directory.Exists(pathErr))
                {
                    pathErr = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                pathErr = System.IO.Path.Combine(pathErr, "Log");
                Core.OutputException.OutputExceptionFile(ex, pathErr, true);

                Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "採点結果表示に失敗しました。", ex.ToString());
            }
        }

        protected override void Output_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CallOutputWindowForDigitalScoring(this);
            }
            catch(Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), "デジらく採点2", "帳票出力に失敗しました。", ex.ToString());
            }
        }

        public static void CorrectDataForDigitalScoring(DigitalScoringMainWindow w)
        {
            MarkKun3.TestData selectItem = w.ucTvData.tvData.SelectedItem as MarkKun3.TestData;
            long dataUnitID = selectItem.id;
            // isFrameLess is stored on the window before the checks, so the correction window and
            // status refresh see the current item's value.
            w.isFrameLess = selectItem.IsFrameLess;

            // 採点者使用可能か確認
            if (!WorkingUser.CheckSubuserStartableScoring(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), dataUnitID))
            {
                return;
            }

            License license = License.GetLicense();
            if (license.IsRegistedLicense)
            {
                DataFolderUserEntity dataFolderUserEntity = DataFolderUserEntity.GetDataFolderUserEntity(w.settingConnectionString, Core.BaseDAO.DBType.SQLite, false);
                // Sub-scorers, meaning non-administrators, must also pass the pre-scorer-setting
                // check.
                if (!dataFolderUserEntity.CheckUserIsAdministrator(License.GetLicense()))
                {
                    if (!WorkingUser.CheckSubuserStartableScoring_PreScorerSetting(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), dataUnitID))
                    {
                        return;
                    }
                }
            }

            // レーベルレス採点、PP採点者設定可能か問い合わせ
            if (selectItem.IsFrameLess && !checkLockSheet(w.SettingConnectionString, selectItem))
            {
                return;
            }
            if (!checkMerging(w, dataUnitID))
            {
                return;
            }

            // 作業状況設定
            WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), Definition.Enums.WorkingState.scoring, dataUnitID);

            Definition.DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM = null;
            try
            {
                downloadDataEntity_GGLCLSRM = w.isExistGoogleClassroomSeeeting(selectItem.id, w);
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(w, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。", ex.ToString());

                w.SetAccount_Await();
                return;
            }

            if (downloadDataEntity_GGLCLSRM == null || !downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                //採点コンテロールの設定
                MarkKun3.MainWindow.RegistNamelistProperties(selectItem, w);
            }

            // These checks query w.dataunitEntity, which still points at the main DB because the
            // connection switch happens later, inside the try.
            if (!Definition.QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(w.dataunitEntity.ConnectionString, selectItem.id, Core.BaseDAO.DBType.SQLite))
            {
                MessageBox.Show("正解・配点が登録されていません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (!Definition.ScannedDataEntityUseDataUnit.GetExistReadSheet(w.dataunitEntity.ConnectionString, selectItem.id, Core.BaseDAO.DBType.SQLite))
            {
                MessageBox.Show("シートが読み取られていません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (license.IsRegistedLicense)
            {
                // ユーザーの採点設定を反映させる
                DataFolderUserEntity dataFolderUserEntity = DataFolderUserEntity.GetDataFolderUserEntity(w.settingConnectionString, Core.BaseDAO.DBType.SQLite, false);
                if (!dataFolderUserEntity.CheckUserIsAdministrator(License.GetLicense()))
                {
                    // For sub-scorers, pending pre-scorer rows are converted now, with the state
                    // left at Scoring.
                    string[] preSheetType = { w.dataunitEntity.GetOptionValue(selectItem.id, "SheetType") };
                    Definition.SheetInfoEntity preSheetInfoEntity = Definition.SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, preSheetType, Core.BaseDAO.DBType.SQLite);
                    Definition.QuestionSetting.QuestionSettingEntity preQuestionSetting_Entity = new Definition.QuestionSetting.QuestionSettingEntityWithScorer(w.settingConnectionString, selectItem.id, preSheetInfoEntity, preSheetType[0], Core.BaseDAO.DBType.SQLite);
                    ConvertPreScorerTableToScorerSetting(w.settingConnectionString, selectItem.id, preQuestionSetting_Entity, Definition.Enums.WorkingState.scoring);
                }
            }

            if(!MarkKun3.MainModel.CheckUserCorrectableTest(w.dataunitEntity.ConnectionString, selectItem.id))
            {
                return;
            }
            try
            {
                bool isVisible;
                // A missing or invalid VisibleStudentInfo option hides student info.
                if (!bool.TryParse(w.dataunitEntity.GetOptionValue(dataUnitID, "VisibleStudentInfo"), out isVisible))
                {
                    isVisible = false;
                }

                // DB変更
                checkOnlineScorerAndSetSettingConnectionString(w, dataUnitID);

                long namelistParentId = Definition.DataunitEntity.GetNamelistParentIDForCorrectData(selectItem.id, w.dataunitEntity, w.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite);

                long dataUnitId = selectItem.id;
                string testName = selectItem.name;
                string settingConnStr = w.settingConnectionString;
                string sheetInfoConnStr = w.sheetInfoConnectionString;
                string readSettingConnStr = w.readSettingConnectionString;
                string customSheetDirPath = w.customSheetDirectoryPath;
                string[] sheetTypes = { w.dataunitEntity.GetOptionValue(dataUnitId, "SheetType") };
                string currentSaveDirPath = MarkKun3.DirectoryPathGetter.GetCurrentSaveDirectoryPath(dataUnitId);
                List<long> examDataunitIds = new List<long>();
                if (w.dataunitEntity.GetDataunitType(dataUnitId) == Definition.DataunitType.type1)
                {
                    List<long> examChildDuIds = w.dataunitEntity.GetChildDataunitIdList(dataUnitId);
                    foreach (long childExamDataunitId in examChildDuIds)
                    {
                        examDataunitIds.Add(childExamDataunitId);
                    }
                }
                else if (w.dataunitEntity.GetDataunitType(dataUnitId) == Definition.DataunitType.type2)
                {
                    // For a test, the list holds the parent exam followed by its siblings,
                    // excluding this test itself.
                    long parentExamId = w.dataunitEntity.GetParentDataunitID(dataUnitId);
                    List<long> examChildDuIds = w.dataunitEntity.GetChildDataunitIdList(parentExamId);
                    examDataunitIds.Add(parentExamId);
                    foreach (long childExamDataunitId in examChildDuIds)
                    {
                        if (dataUnitId != childExamDataunitId)
                        {
                            examDataunitIds.Add(childExamDataunitId);
                        }
                    }
                }

                bool isDigiRakuQuestionnaire = (selectItem.testType == MarkKun3.TestData.EnumTestType.questionnaire);
                
                if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
                {
                    FormCorrectingForDigitalScoring w_fcs = new FormCorrectingForDigitalScoring(dataUnitId, testName, settingConnStr, sheetInfoConnStr, readSettingConnStr, customSheetDirPath, sheetTypes, currentSaveDirPath, examDataunitIds, Core.BaseDAO.DBType.SQLite, Core.BaseDAO.DBType.SQLite, namelistParentId, settingConnStr, settingConnStr, Core.BaseDAO.DBType.SQLite, Convert.ToBoolean(isVisible), downloadDataEntity_GGLCLSRM, DigitalScoringMainWindow.VersionImageCorrectionWindow, isDigiRakuQuestionnaire, w.isFrameLess);
                    w_fcs.ShowDialog();

                    if (Directory.Exists(w.rootSaveDirectoryPath))
                    {
                        Core.FileControler.SaveDataBackupData(w.rootSaveDirectoryPath, "データ確認修正後のバックアップ");
                        // 古いデータを削除
                        Core.FileControler.DeleteBackupData(w.rootSaveDirectoryPath, 7, 5);
                    }
                }
                else
                {
                    FormCorrectingForDigitalScoring w_fcs = new FormCorrectingForDigitalScoring(dataUnitId, testName, settingConnStr, sheetInfoConnStr, readSettingConnStr, customSheetDirPath, sheetTypes, currentSaveDirPath, examDataunitIds, Core.BaseDAO.DBType.SQLite, Core.BaseDAO.DBType.SQLite, namelistParentId, settingConnStr, settingConnStr, Core.BaseDAO.DBType.SQLite, Convert.ToBoolean(isVisible), null, DigitalScoringMainWindow.VersionImageCorrectionWindow, isDigiRakuQuestionnaire, selectItem.IsFrameLess);
                    w_fcs.ShowDialog();
                    if (Directory.Exists(w.rootSaveDirectoryPath))
                    {
                        Core.FileControler.SaveDataBackupData(w.rootSaveDirectoryPath, "データ確認修正後のバックアップ");
                        // 古いデータを削除
                        Core.FileControler.DeleteBackupData(w.rootSaveDirectoryPath, 7, 5);
                    }
                }

                w.SetStatusOfTest(selectItem);
            }
            finally
            {
                // ReturnConnectionString repeats this check internally, so the outer check only
                // guards the call.
                if (WorkingUserForDigitalScoring.CheckSubUserAndNotOfflineScoring(w.license, MarkKun3.DigitalScoringMainWindowModel.OnlineOrOffline))
                {
                    ReturnConnectionString(w, dataUnitID);
                }

                // 作業状況設定
                WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), Definition.Enums.WorkingState.waitingMainWindow);
            }
        }

        public static void ReturnConnectionString(DigitalScoringMainWindow w, long testId)
        {
            if (WorkingUserForDigitalScoring.CheckSubUserAndNotOfflineScoring(w.license, MarkKun3.DigitalScoringMainWindowModel.OnlineOrOffline))
            {
                // DB変更　セットする
                w.settingConnectionString = MarkKun3.MainModel.SetScannedDataConnectionString(w.rootSaveDirectoryPath);
                w.dataunitEntity = new Definition.DataunitEntity(MarkKun3.MainModel.SetScannedDataConnectionString(w.rootSaveDirectoryPath), Core.BaseDAO.DBType.SQLite);
                WorkingUserForDigitalScoring.UpdateOnlineWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), Definition.Enums.WorkingStateOnline.exit, testId);
            }
        }

        public static void CallScoringResultWIndowForDigitalScoring(DigitalScoringMainWindow w)
        {
            MarkKun3.TestData test = w.ucTvData.tvData.SelectedItem as MarkKun3.TestData;
            CommonConfirmerIF.ScoringConfirmerIF confirmer = null;
            DigiRakuIF.ScoringMergeIF mergeIfForDigirakuForm = null;
            Definition.ScannedDataEntity scannedData = null;

            string[] sheetTypes = { w.dataunitEntity.GetOptionValue(test.id, "sheetType") };
            string currentSaveDirPath = MarkKun3.DirectoryPathGetter.GetCurrentSaveDirectoryPath(test.id);

            Definition.DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM = null;
            try
            {
                downloadDataEntity_GGLCLSRM = w.isExistGoogleClassroomSeeeting(test.id, w);
            }
            catch (System.Exception ex)
            {
                // ログ出力
                string pathErr = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (pathErr == null || !Directory.Exists(pathErr))
                {
                    pathErr = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                pathErr = System.IO.Path.Combine(pathErr, "Log");
                Core.OutputException.OutputExceptionFile(ex, pathErr, true);

                Core.Forms.ErrorMessageWindow.Show(w, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。", ex.ToString());

                w.SetAccount_Await();
                return;
            }

            Definition.SheetInfoEntity sheetInfoEntity = Definition.SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, sheetTypes, Core.BaseDAO.DBType.SQLite);
            long namelistParentDuId = Definition.DataunitEntity.GetNamelistParentIDForCorrectData(test.id, w.dataunitEntity, w.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite);

            Definition.ScorerEntity scorerEntity = new Definition.ScorerEntity(w.settingConnectionString, test.id);
            Definition.DataFolderUserEntity dataFolderUserEntity = Definition.DataFolderUserEntity.GetDataFolderUserEntity(w.settingConnectionString, Core.BaseDAO.DBType.SQLite, false);

            long dataUnitID = test.id;
            List<long> examDataunitIds = new List<long>();
            if (w.dataunitEntity.GetDataunitType(dataUnitID) == DataunitType.type1)
            {
                List<long> examChildDuIds = w.dataunitEntity.GetChildDataunitIdList(dataUnitID);
                foreach (long childExamDataunitId in examChildDuIds)
                {
                    examDataunitIds.Add(childExamDataunitId);
                }
            }
            else if (w.dataunitEntity.GetDataunitType(dataUnitID) == DataunitType.type2)
            {
                long parentExamId = w.dataunitEntity.GetParentDataunitID(dataUnitID);
                List<long> examChildDuIds = w.dataunitEntity.GetChildDataunitIdList(parentExamId);
                examDataunitIds.Add(parentExamId);
                foreach (long childExamDataunitId in examChildDuIds)
                {
                    if (dataUnitID != childExamDataunitId)
                    {
                        examDataunitIds.Add(childExamDataunitId);
                    }
                }
            }

            var useDistributedScoring = DigitalScoringIF.CheckUseDistributedScoring(w.settingConnectionString, dataUnitID);

            bool isDigiRakuQuestionnaire = (test.testType == MarkKun3.TestData.EnumTestType.questionnaire);

            Definition.QuestionSetting.QuestionSettingEntity preQuestionSetting_Entity = new Definition.QuestionSetting.QuestionSettingEntityWithScorer(w.settingConnectionString, test.id, sheetInfoEntity, sheetTypes[0], Core.BaseDAO.DBType.SQLite);
            // A scorer busy with pre-scorer settings aborts before conversion, so another user's
            // pending rows are not converted mid-edit.
            if (!checkExistsPreScorerSetting(w.settingConnectionString, test.id)) { return; }
            ConvertPreScorerTableToScorerSetting(w.settingConnectionString, dataUnitID, preQuestionSetting_Entity);
            if (test.IsFrameLess && !test.IsCombineTest && !checkLockSheet(w.SettingConnectionString, test))
            {
                return;
            }

            // A null result, meaning usage is unknown, is treated like true, so pending online
            // files are merged.
            if (useDistributedScoring == true || useDistributedScoring == null)
            {
                onlineMergDataCheckAndMerge(dataUnitID, w);
            }
            using (Core.FormLoadingRing formLoading =
                new Core.FormLoadingRing((sender2, e2) =>
                {
                    // The entity is built inside the loading ring, and scannedData is null until
                    // ShowDialog returns. The lines after the using rely on that order.
                    scannedData = Definition.ScannedDataEntityUseDataUnit.CreateScannedDataEntity(w.settingConnectionString, test.id, Core.BaseDAO.DBType.SQLite, true, test.IsFrameLess, false);

                    if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
                    {
                        confirmer = new CommonConfirmerIF.ScoringConfirmerGCR_IF(currentSaveDirPath, scannedData, sheetInfoEntity, sheetTypes, test.id, namelistParentDuId, w.settingConnectionString, w.settingConnectionString, Core.BaseDAO.DBType.SQLite, dataFolderUserEntity, examDataunitIds, isDigiRakuQuestionnaire, downloadDataEntity_GGLCLSRM);
                    }
                    else
                    {
                        confirmer = new CommonConfirmerIF.ScoringConfirmerIF(currentSaveDirPath, scannedData, sheetInfoEntity, sheetTypes, test.id, namelistParentDuId, w.settingConnectionString, w.settingConnectionString, Core.BaseDAO.DBType.SQLite, dataFolderUserEntity, examDataunitIds, isDigiRakuQuestionnaire);
                    }

                    // PPの採点者マージ
                    mergeIfForDigirakuForm = new DigiRakuIF.ScoringMergeIF(scannedData, scorerEntity, confirmer, useDistributedScoring);
                }))
            {
                formLoading.ShowDialog();
            }

            // 他の採点者のマージが未了なら、マージ画面を開く
            bool advancedScorerSetting = DigitalScoringIF.CheckAdvancedScorerSetting(w.settingConnectionString, test.id);
            scannedData.isFrameLess = test.IsFrameLess;

            // Merge errors matter only with the advanced scorer setting. Both Yes and No end here
            // without opening the result window.
            if (advancedScorerSetting && mergeIfForDigirakuForm.ExistMergeError())
            {
                if (MessageBox.Show("採点結果統合できませんでした。\n採点結果統合画面に移動しますか？", w.Title, System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    DigiRakuUI.WindowScoringMerge mergeWindow = new DigiRakuUI.WindowScoringMerge(
                        test.id, scannedData, sheetInfoEntity, scorerEntity, currentSaveDirPath, confirmer, mergeIfForDigirakuForm, scannedData.isFrameLess);
                    mergeWindow.Owner = w;
                    mergeWindow.ShowDialog();

                    if (mergeWindow.DialogResult == true && Directory.Exists(w.rootSaveDirectoryPath))
                    {
                        Core.FileControler.SaveDataBackupData(w.rootSaveDirectoryPath, "採点結果統合後のバックアップ");
                        // 古いデータを削除
                        Core.FileControler.DeleteBackupData(w.rootSaveDirectoryPath, 7, 5);
                    }

                    w.SetStatusOfTest(test);
                    return;

                }
                else
                {
                    return;
                }
            }

            // Per-cell values are saved only once the merge has no errors.
            if (advancedScorerSetting)
            {
                mergeIfForDigirakuForm.SaveIndividualCellValue();
            }

            string isCombine = w.dataunitEntity.GetOptionValue2(test.id, "isCombineTest");
            // An empty option counts as not combined. Any other text that is not true or false
            // makes bool.Parse throw.
            bool isCombineTest = (isCombine.Length > 0 ? bool.Parse(isCombine) : false);

            MarkKun3.MainWindow.RegistNamelistProperties(test, w);

            ScoringResultWindowForDigitalScoring sw = new ScoringResultWindowForDigitalScoring(
                sheetInfoEntity, w.settingConnectionString, test.id, sheetTypes[0], currentSaveDirPath, w.dataunitEntity, w.settingConnectionString, w.customSheetDirectoryPath, downloadDataEntity_GGLCLSRM, isDigiRakuQuestionnaire, scannedData.isFrameLess, isCombineTest);

            sw.Owner = w;
            sw.Icon = w.Icon;
            sw.ShowDialog();
        }

        public static void CallOutputWindowForDigitalScoring(DigitalScoringMainWindow w)
        {
            MarkKun3.TestData selectItem = w.ucTvData.tvData.SelectedItem as MarkKun3.TestData;

            string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
            switch (selectItem.testType)
            {
                case MarkKun3.TestData.EnumTestType.exam:
                    // The backup goes to the configured path without checking that it exists,
                    // unlike the other backup sites.
                    Core.FileControler.SaveDataBackupData(path, "試験帳票出力前のバックアップ");

                    bool isStop = false;
                    foreach (MarkKun3.TestData testData in selectItem.children)
                    {
                        // Each child test is checked on its own read sheets.
                        if (Definition.ScannedDataEntityUseDataUnit.GetReadCount(w.SettingConnectionString, testData.id, Core.BaseDAO.DBType.SQLite) > 0
                            && (testData.IsFrameLess && !testData.IsCombineTest && !checkLockSheet(w.SettingConnectionString, testData)))
                        {
                            // A lock failure returns before the pruning at the end of the case, so
                            // the backup is kept.
                            return;
                        }
                    }
                    foreach (MarkKun3.TestData testData in selectItem.children)
                    {
                        if (!checkExistsPreScorerSetting(w.SettingConnectionString, testData.id)) { return; }
                    }
                    foreach (MarkKun3.TestData testData in selectItem.children)
                    {
                        if (Definition.ScannedDataEntityUseDataUnit.GetReadCount(w.SettingConnectionString, testData.id, Core.BaseDAO.DBType.SQLite) > 0)
                        {
                            string[] preSheetType = { w.dataunitEntity.GetOptionValue(testData.id, "SheetType") };
                            Definition.SheetInfoEntity preSheetInfoEntity = Definition.SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, preSheetType, Core.BaseDAO.DBType.SQLite);
                            Definition.QuestionSetting.QuestionSettingEntity preQuestionSetting_Entity = new Definition.QuestionSetting.QuestionSettingEntityWithScorer(w.settingConnectionString, testData.id, preSheetInfoEntity, preSheetType[0], Core.BaseDAO.DBType.SQLite);
                            ConvertPreScorerTableToScorerSetting(w.settingConnectionString, testData.id, preQuestionSetting_Entity);

                            if (!ScoringMerge(testData, w))
                            {
                                isStop = true;
                                break;
                            }
                        }
                    }
                    // The output window opens only when every child's merge succeeded.
                    if (!isStop) { MarkKun3.MainWindow.CallOutputWindow(w); }

                    // 古いデータを削除
                    Core.FileControler.DeleteBackupData(path, 7, 5);

                    break;

                case MarkKun3.TestData.EnumTestType.test:
                case MarkKun3.TestData.EnumTestType.subject:
                    {
                        Core.FileControler.SaveDataBackupData(path, "テスト帳票出力前のバックアップ");
                        if (selectItem.IsFrameLess && !selectItem.IsCombineTest && !checkLockSheet(w.SettingConnectionString, selectItem))
                        {
                            return;
                        }

                        if (!checkExistsPreScorerSetting(w.SettingConnectionString, selectItem.id)) { return; }
                        string[] preSheetType = { w.dataunitEntity.GetOptionValue(selectItem.id, "SheetType") };
                        Definition.SheetInfoEntity preSheetInfoEntity = Definition.SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, preSheetType, Core.BaseDAO.DBType.SQLite);
                        Definition.QuestionSetting.QuestionSettingEntity preQuestionSetting_Entity = new Definition.QuestionSetting.QuestionSettingEntityWithScorer(w.settingConnectionString, selectItem.id, preSheetInfoEntity, preSheetType[0], Core.BaseDAO.DBType.SQLite);
                        ConvertPreScorerTableToScorerSetting(w.settingConnectionString, selectItem.id, preQuestionSetting_Entity);

                        w.isFrameLess = selectItem.IsFrameLess;
                        if (ScoringMerge(selectItem, w))
                        {
                            MarkKun3.MainWindow.CallOutputWindow(w);
                        }

                        // 古いデータを削除
                        Core.FileControler.DeleteBackupData(path, 7, 5);

                        break;
                    }
            }
        }

        private void ImportCombineFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CallImportCombineFile(this);
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "採点結果合算用ファイルの取り込みに失敗しました。", ex.ToString());
            }
        }

        public static void CallImportCombineFile(DigitalScoringMainWindow w)
        {
            MarkKun3.TestData test = null;
            // A null tree view means the work-table layout, where the test comes from the
            // attendance panel selection.
            if (w.ucTvData == null)
            {
                test = w.getTargetTestData(w.ucAttPanel.getSelectionDataUnitID_Work(), MarkKun3.TestData.EnumTestType.att_coursework);
            }
            else
            {
                test = w.ucTvData.tvData.SelectedItem as MarkKun3.TestData;
            }

            string connStringScannedData = w.settingConnectionString;
            long testId = test.id;
            string readSettingConnectionString = w.readSettingConnectionString;
            string sheetInfoConnectionString = w.sheetInfoConnectionString;
            string customSheetDirectoryPath = w.customSheetDirectoryPath;
            string sheetTypeName = w.dataunitEntity.GetOptionValue(testId, "SheetType");

            string[] usesSheetTypes;
            using (Definition.MultiSheetType_Reading msType = new Definition.MultiSheetType_Reading())
            {
                usesSheetTypes = msType.GetSheetTypes(sheetTypeName);
            }

            Definition.SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator = new Definition.SheetSaveDirectoryPathCreatorForScoring();
            CommonReaderBL.CsvFileReader csvFileReader = new CommonReaderBL.CsvFileReader();

            // ファイル出力設定画面で選択されているフォルダを初期ディレクトリにする
            String importDirectory = Core.ConfigControler.GetUserConfigValue("ImportDirectory", "");
            if (importDirectory == null || importDirectory.Length == 0 || !Directory.Exists(importDirectory))
            {
                importDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            // 採点フォームで扱う読込データ保存先フォルダを作成する。
            String currentSaveDirPath = MarkKun3.DirectoryPathGetter.GetCurrentSaveDirectoryPath(testId);
            if (!Directory.Exists(currentSaveDirPath))
            {
                // The save folder is created before the import, so scanned-data files have
                // somewhere to go.
                Directory.CreateDirectory(currentSaveDirPath);
            }

            CommonSettingIF.ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(usesSheetTypes, connStringScannedData, testId, sheetInfoConnectionString, customSheetDirectoryPath, Core.BaseDAO.DBType.SQLite, Core.BaseDAO.DBType.SQLite);

            // SN-0431/SN-0431Rは同じシート
            string sheetTypeId = w.dataunitEntity.GetOptionValue(test.id, "sheetType");
            string[] combineSheetTypes;
            // SN-0431 data is looked up with the SN-0431R sheet layout, since both are the same
            // sheet.
            if (sheetTypeId == "SN-0431")
            {
                combineSheetTypes = new string[] { "SN-0431R" };
            }
            else
            {
                combineSheetTypes = new string[] { sheetTypeId };
            }

            Definition.SheetInfoEntity sheetInfoEntity = Definition.SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, combineSheetTypes, Core.BaseDAO.DBType.SQLite);
            Definition.ScannedDataEntity scannedDataEntity = Definition.ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, testId, Core.BaseDAO.DBType.SQLite, true, test.IsFrameLess, false);
            Definition.QuestionSetting.QuestionSettingEntity preQuestionSetting_Entity = new Definition.QuestionSetting.QuestionSettingEntityWithScorer(w.settingConnectionString, test.id, sheetInfoEntity, sheetTypeName, Core.BaseDAO.DBType.SQLite);
            long namelistParentDuId = Definition.DataunitEntity.GetNamelistParentIDForCorrectData(test.id, w.dataunitEntity, w.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite);
            Definition.NamelistEntity namelistEntity = new Definition.NamelistEntity(w.dataunitEntity.ConnectionString,
                namelistParentDuId, (DataTable)null, Core.BaseDAO.DBType.SQLite);

            MarkKun3.CombineImportWindow cw = new MarkKun3.CombineImportWindow(
                sheetInfoEntity, scannedDataEntity, preQuestionSetting_Entity, namelistEntity);
            cw.Owner = w;
            cw.Icon = w.Icon;
            if(cw.ShowDialog() == true){

                w.SetStatusOfTest(test);
                if(w.ucTvData == null )
                {
                    w.ucWorkTable.setDataSource(test.parentID);
                    w.ucWorkTable.DataGridSelectCell(w.ucWorkTable.getRowIndex(testId), 1);
                }
            }
        }

        private void OutputCombineFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OutputCombineFile();
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "採点結果合算用ファイルの出力に失敗しました。", ex.ToString());
            }
        }

        private void OutputCombineFile()
        {
            MarkKun3.TestData test = ucTvData.tvData.SelectedItem as MarkKun3.TestData;
            CommonConfirmerIF.ScoringConfirmerIF confirmer = null;
            DigiRakuIF.ScoringMergeIF mergeIfForDigirakuForm = null;
            Definition.ScannedDataEntity scannedData = null;

            string[] sheetTypes = { dataunitEntity.GetOptionValue(test.id, "sheetType") };
            string currentSaveDirPath = MarkKun3.DirectoryPathGetter.GetCurrentSaveDirectoryPath(test.id);

            Definition.DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM = null;
            try
            {
                downloadDataEntity_GGLCLSRM = isExistGoogleClassroomSeeeting(test.id, this);
            }
            catch (System.Exception ex)
            {
                // ログ出力
                string pathErr = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (pathErr == null || !Directory.Exists(pathErr))
                {
                    pathErr = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                pathErr = System.IO.Path.Combine(pathErr, "Log");
                Core.OutputException.OutputExceptionFile(ex, pathErr, true);

                Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。", ex.ToString());

                SetAccount_Await();
                return;
            }

            Definition.SheetInfoEntity sheetInfoEntity = Definition.SheetInfoEntity.CreateSheetInfoEntity(sheetInfoConnectionString, customSheetDirectoryPath, sheetTypes, Core.BaseDAO.DBType.SQLite);
            long namelistParentDuId = Definition.DataunitEntity.GetNamelistParentIDForCorrectData(test.id, dataunitEntity, dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite);

            Definition.ScorerEntity scorerEntity = new Definition.ScorerEntity(settingConnectionString, test.id);
            Definition.DataFolderUserEntity dataFolderUserEntity = Definition.DataFolderUserEntity.GetDataFolderUserEntity(settingConnectionString, Core.BaseDAO.DBType.SQLite, false);

            long dataUnitID = test.id;
            List<long> examDataunitIds = new List<long>();
            if (dataunitEntity.GetDataunitType(dataUnitID) == DataunitType.type1)
            {
                List<long> examChildDuIds = dataunitEntity.GetChildDataunitIdList(dataUnitID);
                foreach (long childExamDataunitId in examChildDuIds)
                {
                    examDataunitIds.Add(childExamDataunitId);
                }
            }
            else if (dataunitEntity.GetDataunitType(dataUnitID) == DataunitType.type2)
            {
                long parentExamId = dataunitEntity.GetParentDataunitID(dataUnitID);
                List<long> examChildDuIds = dataunitEntity.GetChildDataunitIdList(parentExamId);
                examDataunitIds.Add(parentExamId);
                foreach (long childExamDataunitId in examChildDuIds)
                {
                    if (dataUnitID != childExamDataunitId)
                    {
                        examDataunitIds.Add(childExamDataunitId);
                    }
                }
            }

            var useDistributedScoring = DigitalScoringIF.CheckUseDistributedScoring(settingConnectionString, dataUnitID);

            bool isDigiRakuQuestionnaire = (test.testType == MarkKun3.TestData.EnumTestType.questionnaire);

            Definition.QuestionSetting.QuestionSettingEntity preQuestionSetting_Entity = new Definition.QuestionSetting.QuestionSettingEntityWithScorer(settingConnectionString, test.id, sheetInfoEntity, sheetTypes[0], Core.BaseDAO.DBType.SQLite);
            if (!checkExistsPreScorerSetting(settingConnectionString, test.id)) { return; }
            ConvertPreScorerTableToScorerSetting(settingConnectionString, dataUnitID, preQuestionSetting_Entity);
            if (test.IsFrameLess && !checkLockSheet(SettingConnectionString, test))
            {
                return;
            }

            if (useDistributedScoring == true || useDistributedScoring == null)
            {
                onlineMergDataCheckAndMerge(dataUnitID, this);
            }

            using (Core.FormLoadingRing formLoading =
                new Core.FormLoadingRing((sender2, e2) =>
                {
                    scannedData = Definition.ScannedDataEntityUseDataUnit.CreateScannedDataEntity(dataunitEntity.ConnectionString, test.id, Core.BaseDAO.DBType.SQLite, true, test.IsFrameLess, false);

                    if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
                    {
                        // Unlike the result window path, the questionnaire flag is hard-coded to
                        // true here.
                        confirmer = new CommonConfirmerIF.ScoringConfirmerGCR_IF(currentSaveDirPath, scannedData, sheetInfoEntity, sheetTypes, test.id, namelistParentDuId, dataunitEntity.ConnectionString, dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite, dataFolderUserEntity, examDataunitIds, true, downloadDataEntity_GGLCLSRM);
                    }
                    else
                    {
                        confirmer = new CommonConfirmerIF.ScoringConfirmerIF(currentSaveDirPath, scannedData, sheetInfoEntity, sheetTypes, test.id, namelistParentDuId, dataunitEntity.ConnectionString, dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite, dataFolderUserEntity, examDataunitIds, true);
                    }

                    // PPの採点者マージ
                    mergeIfForDigirakuForm = new DigiRakuIF.ScoringMergeIF(scannedData, scorerEntity, confirmer, useDistributedScoring);
                }))
            {
                formLoading.ShowDialog();
            }

            // 他の採点者のマージが未了なら、マージ画面を開く
            bool advancedScorerSetting = DigitalScoringIF.CheckAdvancedScorerSetting(settingConnectionString, test.id);
            scannedData.isFrameLess = test.IsFrameLess;

            if (advancedScorerSetting && mergeIfForDigirakuForm.ExistMergeError())
            {
                if (MessageBox.Show("採点結果統合できませんでした。\n採点結果統合画面に移動しますか？", this.Title, System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    DigiRakuUI.WindowScoringMerge mergeWindow = new DigiRakuUI.WindowScoringMerge(
                        test.id, scannedData, sheetInfoEntity, scorerEntity, currentSaveDirPath, confirmer, mergeIfForDigirakuForm, scannedData.isFrameLess);
                    mergeWindow.Owner = this;
                    mergeWindow.ShowDialog();

                    if (mergeWindow.DialogResult == true && Directory.Exists(rootSaveDirectoryPath))
                    {
                        Core.FileControler.SaveDataBackupData(rootSaveDirectoryPath, "採点結果統合後のバックアップ");
                        // 古いデータを削除
                        Core.FileControler.DeleteBackupData(rootSaveDirectoryPath, 7, 5);
                    }

                    SetStatusOfTest(test);
                    return;

                }
                else
                {
                    return;
                }
            }

            if (advancedScorerSetting)
            {
                // After per-cell values are saved, the scanned data and confirmer are rebuilt, so
                // the export reads the merged values.
                mergeIfForDigirakuForm.SaveIndividualCellValue();

                using (Core.FormLoadingRing formLoading =
                new Core.FormLoadingRing((sender2, e2) =>
                {
                    scannedData = Definition.ScannedDataEntityUseDataUnit.CreateScannedDataEntity(dataunitEntity.ConnectionString, test.id, Core.BaseDAO.DBType.SQLite, true, test.IsFrameLess, false);

                    if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
                    {
                        confirmer = new CommonConfirmerIF.ScoringConfirmerGCR_IF(currentSaveDirPath, scannedData, sheetInfoEntity, sheetTypes, test.id, namelistParentDuId, dataunitEntity.ConnectionString, dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite, dataFolderUserEntity, examDataunitIds, true, downloadDataEntity_GGLCLSRM);
                    }
                    else
                    {
                        confirmer = new CommonConfirmerIF.ScoringConfirmerIF(currentSaveDirPath, scannedData, sheetInfoEntity, sheetTypes, test.id, namelistParentDuId, dataunitEntity.ConnectionString, dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite, dataFolderUserEntity, examDataunitIds, true);
                    }
                }))
                {
                    formLoading.ShowDialog();
                }
            }

            MarkKun3.MainWindow.RegistNamelistProperties(test, this);

            DataTable sourceTable = confirmer.GetGrid();
            DataTable errorCountTable = confirmer.GetErrorCountTable();

            MarkKun3.CombineTest cmnTest = new MarkKun3.CombineTest();

            string errorMessage = cmnTest.Output_NumberErrorCheck(errorCountTable);
            // Any remaining number-field error blocks the export, while ungraded items only ask
            // for confirmation.
            if (errorMessage.Length > 0)
            {
                MessageBox.Show("番号欄で下記のエラーが残っているため、出力ができません。"
                                + "\n" + errorMessage
                                + "\nデータ確認・修正画面で修正を行ってください。",
                    Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            //未採点、未解答があった場合はメッセージを表示。
            if (cmnTest.Output_UngradedErrorCheck(errorCountTable))
            {
                if (MessageBox.Show("未採点が残っていますが、このまま出力を開始してもよろしいでしょうか？\n\n※未採点のデータが残っていると、採点結果合算用テストでファイル取り込みが出来ません。", this.Title, System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // ファイル出力設定画面で選択されているフォルダを初期ディレクトリにする
            String outputDirectory = Core.ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
            if (outputDirectory == null || outputDirectory.Length == 0 || !Directory.Exists(outputDirectory))
            {
                outputDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            // デフォルトのファイル名、拡張子、初期ディレクトリを設定
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.FileName = "採点結果合算_" + test.name + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            sfd.InitialDirectory = outputDirectory;
            sfd.Filter = "Excelブック(*.xlsx)|*.xlsx";
            sfd.Title = "名前を付けて保存";
            sfd.RestoreDirectory = true;

            bool? showDialogResult = sfd.ShowDialog();
            if (showDialogResult == true)
            {
                try
                {
                    // ファイル出力設定画面に、選択されているフォルダを設定
                    FileInfo fi = new FileInfo(sfd.FileName);
                    // The chosen folder is remembered before writing, so it persists even if the
                    // write fails.
                    Core.ConfigControler.SetUserConfigValue("OutputDirectoryPath", fi.Directory.ToString());

                    using (Core.FormLoadingRing formLoading =
                        new Core.FormLoadingRing((sender2, e2) =>
                        {
                            Definition.NamelistEntity namelistEntity = new Definition.NamelistEntity(dataunitEntity.ConnectionString, namelistParentDuId, (DataTable)null, Core.BaseDAO.DBType.SQLite);
                            cmnTest.Output(sfd.FileName, sourceTable, preQuestionSetting_Entity, namelistEntity);
                        }))
                    {
                        formLoading.ShowDialog();
                    }

                    Core.Forms.OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。",
                        this.Title, fi.Directory.FullName);
                }
                catch (Core.FileOverwriteException)
                {
                    MessageBox.Show("ファイルが開かれています。閉じてから出力を行ってください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                catch (IOException ex)
                {
                    MessageBox.Show(ex.Message, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
        }

        private void DeleteCombineData_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("採点結果合算データを削除してもよろしいでしょうか？\n取り込んだデータは全て削除されます。", this.Title, System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) != MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                MarkKun3.TestData test = ucTvData.tvData.SelectedItem as MarkKun3.TestData;

                Definition.ScannedDataEntity scannedData = Definition.ScannedDataEntityUseDataUnit.CreateScannedDataEntity(settingConnectionString, test.id, Core.BaseDAO.DBType.SQLite, true, test.IsFrameLess, false);
                scannedData.DeleteCombineData();
                SetStatusOfTest(test);

                // This branch can never run, because ucTvData was already dereferenced above.
                if(ucTvData == null)
                {
                    ucWorkTable.setDataSource(test.parentID);
                    ucWorkTable.DataGridSelectCell(ucWorkTable.getRowIndex(test.id), 1);
                }
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "採点結果合算データの削除に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// 今既に採点を終えて来ている人のファイルを今結合します
        /// </summary>
        private static bool ScoringMerge(MarkKun3.TestData test, DigitalScoringMainWindow w)
        {
            string[] sheetTypes = { w.dataunitEntity.GetOptionValue(test.id, "sheetType") };
            string currentSaveDirPath = MarkKun3.DirectoryPathGetter.GetCurrentSaveDirectoryPath(test.id);

            Definition.SheetInfoEntity sheetInfoEntity = Definition.SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, sheetTypes, Core.BaseDAO.DBType.SQLite);
            long namelistParentDuId = Definition.DataunitEntity.GetNamelistParentIDForCorrectData(test.id, w.dataunitEntity, w.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite);

            // Pending online files are always merged here, whatever the distributed-scoring
            // setting.
            onlineMergDataCheckAndMerge(test.id, w);
            Definition.ScannedDataEntity scannedData = Definition.ScannedDataEntityUseDataUnit.CreateScannedDataEntity(w.settingConnectionString, test.id, Core.BaseDAO.DBType.SQLite, true, test.IsFrameLess, false);
            Definition.ScorerEntity scorerEntity = new Definition.ScorerEntity(w.settingConnectionString, test.id);
            Definition.DataFolderUserEntity dataFolderUserEntity = Definition.DataFolderUserEntity.GetDataFolderUserEntity(w.settingConnectionString, Core.BaseDAO.DBType.SQLite, false);

            long dataUnitID = test.id;
            List<long> examDataunitIds = new List<long>();
            if (w.dataunitEntity.GetDataunitType(dataUnitID) == DataunitType.type1)
            {
                List<long> examChildDuIds = w.dataunitEntity.GetChildDataunitIdList(dataUnitID);
                foreach (long childExamDataunitId in examChildDuIds)
                {
                    examDataunitIds.Add(childExamDataunitId);
                }
            }
            else if (w.dataunitEntity.GetDataunitType(dataUnitID) == DataunitType.type2)
            {
                long parentExamId = w.dataunitEntity.GetParentDataunitID(dataUnitID);
                List<long> examChildDuIds = w.dataunitEntity.GetChildDataunitIdList(parentExamId);
                examDataunitIds.Add(parentExamId);
                foreach (long childExamDataunitId in examChildDuIds)
                {
                    if (dataUnitID != childExamDataunitId)
                    {
                        examDataunitIds.Add(childExamDataunitId);
                    }
                }
            }

            CommonConfirmerIF.ScoringConfirmerIF confirmer = null;
            DigiRakuIF.ScoringMergeIF mergeIfForDigirakuForm = null;
            bool advancedScorerSetting = false;

            using (Core.FormLoadingRing formLoading =
                new Core.FormLoadingRing((sender2, e2) =>
                {
                    bool isDigiRakuQuestionnaire = (test.testType == MarkKun3.TestData.EnumTestType.questionnaire);

                    confirmer = new CommonConfirmerIF.ScoringConfirmerIF(currentSaveDirPath, scannedData, sheetInfoEntity, sheetTypes, test.id, namelistParentDuId, w.settingConnectionString, w.settingConnectionString, Core.BaseDAO.DBType.SQLite, dataFolderUserEntity, examDataunitIds, isDigiRakuQuestionnaire);
                    var useDistributedScoring = DigitalScoringIF.CheckUseDistributedScoring(w.settingConnectionString, dataUnitID);

                    // PPの採点者マージ
                    mergeIfForDigirakuForm = new DigiRakuIF.ScoringMergeIF(scannedData, scorerEntity, confirmer, useDistributedScoring);

                    advancedScorerSetting = DigitalScoringIF.CheckAdvancedScorerSetting(w.settingConnectionString, test.id);
                }))
            {
                formLoading.ShowDialog();
            }

            if (advancedScorerSetting && mergeIfForDigirakuForm.ExistMergeError())
            {
                if (MessageBox.Show("採点結果統合できませんでした。\n採点結果統合画面に移動しますか？", w.Title, System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    DigiRakuUI.WindowScoringMerge mergeWindow = new DigiRakuUI.WindowScoringMerge(
                        test.id, scannedData, sheetInfoEntity, scorerEntity, currentSaveDirPath, confirmer, mergeIfForDigirakuForm, scannedData.isFrameLess);
                    mergeWindow.Owner = w;
                    mergeWindow.ShowDialog();

                    if (mergeWindow.DialogResult == true && Directory.Exists(w.rootSaveDirectoryPath))
                    {
                        Core.FileControler.SaveDataBackupData(w.rootSaveDirectoryPath, "採点結果統合後のバックアップ");
                        // 古いデータを削除
                        Core.FileControler.DeleteBackupData(w.rootSaveDirectoryPath, 7, 5);
                    }

                    w.SetStatusOfTest(test);
                    // The result is false whenever merge errors exist, even after the merge window
                    // succeeds. Callers then skip the output.
                    return false;

                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (advancedScorerSetting)
                {
                    mergeIfForDigirakuForm.SaveIndividualCellValue();
                }
                return true;
            }
        }

        public static void DigitalScoring(DigitalScoringMainWindow w)
        {
            MarkKun3.TestData selectItem = w.ucTvData.tvData.SelectedItem as MarkKun3.TestData;
            long dataUnitID = selectItem.id;

            // 採点者使用可能か確認
            if (!WorkingUser.CheckSubuserStartableScoring(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), dataUnitID))
            {
                return;
            }

            // Unlike CorrectDataForDigitalScoring, the pre-scorer check here applies to administrators too.
            if (!WorkingUser.CheckSubuserStartableScoring_PreScorerSetting(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), dataUnitID))
            {
                return;
            }

            // レーベルレス採点、PP採点者設定可能か問い合わせ
            if (selectItem.IsFrameLess && !checkLockSheet(w.SettingConnectionString, selectItem))
            {
                return;
            }
            if (!checkMerging(w, dataUnitID))
            {
                return;
            }

            WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), global::Definition.Enums.WorkingState.scoring, dataUnitID);

            Definition.DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM = null;
            try
            {
                downloadDataEntity_GGLCLSRM = w.isExistGoogleClassroomSeeeting(selectItem.id, w);
            }
            catch (System.Exception ex)
            {
                // ログ出力
                string pathErr = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (pathErr == null || !System.IO.Directory.Exists(pathErr))
                {
                    pathErr = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                pathErr = System.IO.Path.Combine(pathErr, "Log");
                Core.OutputException.OutputExceptionFile(ex, pathErr, true);

                Core.Forms.ErrorMessageWindow.Show(w, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "エラーが発生しました。" + System.Environment.NewLine + "Googleアカウントの権限を確認してください。", ex.ToString());

                w.SetAccount_Await();
                return;
            }

            if (downloadDataEntity_GGLCLSRM == null || !downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                //採点コンテロールの設定
                MarkKun3.MainWindow.RegistNamelistProperties(selectItem, w);
            }

            if (!Definition.QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(w.dataunitEntity.ConnectionString, selectItem.id, Core.BaseDAO.DBType.SQLite))
            {
                MessageBox.Show("正解・配点が登録されていません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (!Definition.ScannedDataEntityUseDataUnit.GetExistReadSheet(w.dataunitEntity.ConnectionString, selectItem.id, Core.BaseDAO.DBType.SQLite))
            {
                MessageBox.Show("シートが読み取られていません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            //作業開始
            string[] sheetType = { w.dataunitEntity.GetOptionValue(selectItem.id, "SheetType") };
            Definition.SheetInfoEntity sheetinfoEntity = Definition.SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, sheetType, Core.BaseDAO.DBType.SQLite);
            Definition.QuestionSetting.QuestionSettingEntity preQuestionSetting_Entity = new Definition.QuestionSetting.QuestionSettingEntityWithScorer(w.settingConnectionString, selectItem.id, sheetinfoEntity, sheetType[0], Core.BaseDAO.DBType.SQLite);
            ConvertPreScorerTableToScorerSetting(w.settingConnectionString, selectItem.id, preQuestionSetting_Entity, Definition.Enums.WorkingState.scoring);

            if (!MarkKun3.MainModel.CheckUserCorrectableTest(w.dataunitEntity.ConnectionString, selectItem.id))
            {
                return;
            }

            try
            {
                // 生徒情報の表示可/不可
                string isVisibleStudentInfo = w.dataunitEntity.GetOptionValue(dataUnitID, "VisibleStudentInfo");

                // DB変更
                checkOnlineScorerAndSetSettingConnectionString(w, dataUnitID);
                long namelistParentId = Definition.DataunitEntity.GetNamelistParentIDForCorrectData(selectItem.id, w.dataunitEntity, w.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite);

                long dataUnitId = selectItem.id;
                string testName = selectItem.name;
                string settingConnStr = w.settingConnectionString;
                string sheetInfoConnStr = w.sheetInfoConnectionString;
                string readSettingConnStr = w.readSettingConnectionString;
                string customSheetDirPath = w.customSheetDirectoryPath;
                string currentSaveDirPath = MarkKun3.DirectoryPathGetter.GetCurrentSaveDirectoryPath(dataUnitId);
                List<long> examDataunitIds = new List<long>();
                if (w.dataunitEntity.GetDataunitType(dataUnitId) == Definition.DataunitType.type1)
                {
                    List<long> examChildDuIds = w.dataunitEntity.GetChildDataunitIdList(dataUnitId);
                    foreach (long childExamDataunitId in examChildDuIds)
                    {
                        examDataunitIds.Add(childExamDataunitId);
                    }
                }
                else if (w.dataunitEntity.GetDataunitType(dataUnitId) == Definition.DataunitType.type2)
                {
                    long parentExamId = w.dataunitEntity.GetParentDataunitID(dataUnitId);
                    List<long> examChildDuIds = w.dataunitEntity.GetChildDataunitIdList(parentExamId);
                    examDataunitIds.Add(parentExamId);
                    foreach (long childExamDataunitId in examChildDuIds)
                    {
                        if (dataUnitId != childExamDataunitId)
                        {
                            examDataunitIds.Add(childExamDataunitId);
                        }
                    }
                }

                bool isDigiRakuQuestionnaire = selectItem.testType == MarkKun3.TestData.EnumTestType.questionnaire;

                // An empty or whitespace option means hidden. Other non-boolean text makes
                // Convert.ToBoolean throw.
                FormCorrectingForDigitalScoring w_fcs = new FormCorrectingForDigitalScoring(dataUnitId, testName, settingConnStr, sheetInfoConnStr, readSettingConnStr, customSheetDirPath, sheetType, currentSaveDirPath, examDataunitIds, Core.BaseDAO.DBType.SQLite, Core.BaseDAO.DBType.SQLite, namelistParentId, settingConnStr, settingConnStr, Core.BaseDAO.DBType.SQLite, !string.IsNullOrWhiteSpace(isVisibleStudentInfo) && Convert.ToBoolean(isVisibleStudentInfo), downloadDataEntity_GGLCLSRM, DigitalScoringMainWindow.VersionImageCorrectionWindow, isDigiRakuQuestionnaire, selectItem.IsFrameLess);
                // The window opens directly in scoring mode rather than in data review.
                w_fcs.StartScoringWithLoad = true;
                w_fcs.ShowDialog();

                if (Directory.Exists(w.rootSaveDirectoryPath))
                {
                    Core.FileControler.SaveDataBackupData(w.rootSaveDirectoryPath, "データ確認修正後のバックアップ");
                    // 古いデータを削除
                    Core.FileControler.DeleteBackupData(w.rootSaveDirectoryPath, 7, 5);
                }

                w.SetStatusOfTest(selectItem);
            }
            finally
            {
                if (WorkingUserForDigitalScoring.CheckSubUserAndNotOfflineScoring(w.license, MarkKun3.DigitalScoringMainWindowModel.OnlineOrOffline))
                {
                    ReturnConnectionString(w, dataUnitID);
                }
                WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), Definition.Enums.WorkingState.waitingMainWindow);
            }
        }

        /// <summary>
        /// 採点者作業
        /// </summary>
        /// <param name="w"></param>
        public static void SetScorer(DigitalScoringMainWindow w)
        {
            MarkKun3.TestData selectItem = w.ucTvData.tvData.SelectedItem as MarkKun3.TestData;
            long dataUnitID = selectItem.id;

            if (!WorkingUser.CheckCallableQuestionSettingWindow(w.settingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), dataUnitID))
            {
                return;
            }

            bool? useDistributedScoring = DigitalScoringIF.CheckUseDistributedScoring(w.settingConnectionString, dataUnitID);
            if (useDistributedScoring == true || useDistributedScoring == null)
            {
                onlineMergDataCheckAndMerge(dataUnitID, w);
            }

            WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), global::Definition.Enums.WorkingState.preScorerSetting, dataUnitID);

            //採点コンテロールの設定
            MarkKun3.MainWindow.RegistNamelistProperties(selectItem, w);

            if (!Definition.QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(w.dataunitEntity.ConnectionString, selectItem.id, Core.BaseDAO.DBType.SQLite))
            {
                MessageBox.Show("正解・配点が登録されていません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            string[] sheetType = { w.dataunitEntity.GetOptionValue(selectItem.id, "SheetType") };
            Definition.SheetInfoEntity sheetinfoEntity = Definition.SheetInfoEntity.CreateSheetInfoEntity(w.sheetInfoConnectionString, w.customSheetDirectoryPath, sheetType, Core.BaseDAO.DBType.SQLite);
            Definition.QuestionSetting.QuestionSettingEntity preQuestionSetting_Entity = new Definition.QuestionSetting.QuestionSettingEntityWithScorer(w.settingConnectionString, selectItem.id, sheetinfoEntity, sheetType[0], Core.BaseDAO.DBType.SQLite);

            if (!Definition.ScannedDataEntityUseDataUnit.GetExistReadSheet(w.dataunitEntity.ConnectionString, selectItem.id, Core.BaseDAO.DBType.SQLite))
            {
                // With no sheets read, the pre-assignment window is still allowed for distributed
                // scoring or the standard edition.
                if (DigitalScoringIF.CheckUseDistributedScoring(w.settingConnectionString, selectItem.id) == true || Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2")
                {
                    DigiRakuUI.WindowPreSetScorer wpss = new DigiRakuUI.WindowPreSetScorer(preQuestionSetting_Entity);
                    wpss.Owner = w;
                    wpss.ShowDialog();
                }
                else
                {
                    MessageBox.Show("シートが読み取られていません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
            else
            {
                if (selectItem.IsFrameLess && !checkLockSheet(w.SettingConnectionString, selectItem))
                {
                    return;
                }

                ConvertPreScorerTableToScorerSetting(w.settingConnectionString, selectItem.id, preQuestionSetting_Entity, Definition.Enums.WorkingState.preScorerSetting);

                DigiRakuUI.WindowSetScorer wss = new DigiRakuUI.WindowSetScorer(w.settingConnectionString, selectItem.id);
                wss.Owner = w;
                wss.ShowDialog();

                w.SetStatusOfTest(selectItem);

                // 作業状況設定
                WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), Definition.Enums.WorkingState.waitingMainWindow);
            }

            // バックアップ
            if (Directory.Exists(w.rootSaveDirectoryPath))
            {
                Core.FileControler.SaveDataBackupData(w.rootSaveDirectoryPath, "採点者設定終了時のバックアップ");
                // 古いデータを削除
                Core.FileControler.DeleteBackupData(w.rootSaveDirectoryPath, 7, 5);
            }
        }

        /// <summary>
        /// 採点結果統合
        /// </summary>
        public static void DigitalScoringMerge(DigitalScoringMainWindow w)
        {
            MarkKun3.TestData test = w.ucTvData.tvData.SelectedItem as MarkKun3.TestData;
            long dataUnitID = test.id;

            // 採点者使用可能か確認
            if (!WorkingUser.CheckSubuserStartableScoring(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), dataUnitID))
            {
                return;
            }

            if (!checkExistsPreScorerSetting(w.SettingConnectionString, dataUnitID)) { return; }
            WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), global::Definition.Enums.WorkingState.scoring, dataUnitID);

            //採点コンテロールの設定
            MarkKun3.MainWindow.RegistNamelistProperties(test, w);

            if (!Definition.QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(w.dataunitEntity.ConnectionString, test.id, Core.BaseDAO.DBType.SQLite))
            {
                MessageBox.Show("正解・配点が登録されていません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (!Definition.ScannedDataEntityUseDataUnit.GetExistReadSheet(w.dataunitEntity.ConnectionString, test.id, Core.BaseDAO.DBType.SQLite))
            {
                MessageBox.Show("シートが読み取られていません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            long namelistParentDuId = Definition.DataunitEntity.GetNamelistParentIDForCorrectData(test.id, w.dataunitEntity, w.dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite);

            long dataUnitId = test.id;
            string connStringScannedData = w.settingConnectionString;
            string sheetInfoConnectionString = w.sheetInfoConnectionString;
            string customSheetDirectoryPath = w.customSheetDirectoryPath;
            string[] sheetTypes = { w.dataunitEntity.GetOptionValue(dataUnitId, "SheetType") };
            string currentSaveDirPath = MarkKun3.DirectoryPathGetter.GetCurrentSaveDirectoryPath(dataUnitId);
            List<long> examDataunitIds = new List<long>();
            if (w.dataunitEntity.GetDataunitType(dataUnitId) == DataunitType.type1)
            {
                List<long> examChildDuIds = w.dataunitEntity.GetChildDataunitIdList(dataUnitId);
                foreach (long childExamDataunitId in examChildDuIds)
                {
                    examDataunitIds.Add(childExamDataunitId);
                }
            }
            else if (w.dataunitEntity.GetDataunitType(dataUnitId) == DataunitType.type2)
            {
                long parentExamId = w.dataunitEntity.GetParentDataunitID(dataUnitId);
                List<long> examChildDuIds = w.dataunitEntity.GetChildDataunitIdList(parentExamId);
                examDataunitIds.Add(parentExamId);
                foreach (long childExamDataunitId in examChildDuIds)
                {
                    if (dataUnitId != childExamDataunitId)
                    {
                        examDataunitIds.Add(childExamDataunitId);
                    }
                }
            }

            Definition.SheetInfoEntity sheetInfoEntity = Definition.SheetInfoEntity.CreateSheetInfoEntity(sheetInfoConnectionString, customSheetDirectoryPath, sheetTypes, Core.BaseDAO.DBType.SQLite);
            Definition.QuestionSetting.QuestionSettingEntity preQuestionSetting_Entity = new Definition.QuestionSetting.QuestionSettingEntityWithScorer(w.settingConnectionString, test.id, sheetInfoEntity, sheetTypes[0], Core.BaseDAO.DBType.SQLite);
            ConvertPreScorerTableToScorerSetting(w.settingConnectionString, test.id, preQuestionSetting_Entity, Definition.Enums.WorkingState.scoring);

            var useDistributedScoring = DigitalScoringIF.CheckUseDistributedScoring(w.settingConnectionString, dataUnitID);
            if (useDistributedScoring == true || useDistributedScoring == null)
            {
                onlineMergDataCheckAndMerge(dataUnitID, w);
            }

            Definition.ScannedDataEntity scannedData = null;
            Definition.ScorerEntity scorerEntity = null;
            Definition.DataFolderUserEntity dataFolderUserEntity = null;
            CommonConfirmerIF.ScoringConfirmerIF confirmer = null;
            DigiRakuIF.ScoringMergeIF mergeIfForDigirakuForm = null;

            using (Core.FormLoadingRing formLoading =
                new Core.FormLoadingRing((sender2, e2) =>
                {
                    scannedData = Definition.ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, dataUnitId, Core.BaseDAO.DBType.SQLite, true, test.IsFrameLess, false);
                    scorerEntity = new Definition.ScorerEntity(connStringScannedData, dataUnitId);
                    dataFolderUserEntity = Definition.DataFolderUserEntity.GetDataFolderUserEntity(connStringScannedData, Core.BaseDAO.DBType.SQLite, false);

                    bool isDigiRakuQuestionnaire = (test.testType == MarkKun3.TestData.EnumTestType.questionnaire);

                    confirmer = new CommonConfirmerIF.ScoringConfirmerIF(currentSaveDirPath, scannedData, sheetInfoEntity, sheetTypes, dataUnitId, namelistParentDuId, connStringScannedData, connStringScannedData, Core.BaseDAO.DBType.SQLite, dataFolderUserEntity, examDataunitIds, isDigiRakuQuestionnaire);

                    // PPの採点者マージ
                    mergeIfForDigirakuForm = new DigiRakuIF.ScoringMergeIF(scannedData, scorerEntity, confirmer, useDistributedScoring);
                }))
            {
                formLoading.ShowDialog();
            }

            DigiRakuUI.WindowScoringMerge mergeWindow = new DigiRakuUI.WindowScoringMerge(
                dataUnitId, scannedData, sheetInfoEntity, scorerEntity, currentSaveDirPath, confirmer, mergeIfForDigirakuForm, scannedData.isFrameLess);
            mergeWindow.Owner = w;
            mergeWindow.ShowDialog();

            if (mergeWindow.DialogResult == true && Directory.Exists(w.rootSaveDirectoryPath))
            {
                Core.FileControler.SaveDataBackupData(w.rootSaveDirectoryPath, "採点結果統合後のバックアップ");
                // 古いデータを削除
                Core.FileControler.DeleteBackupData(w.rootSaveDirectoryPath, 7, 5);
            }

            w.SetStatusOfTest(test);

            WorkingUserForDigitalScoring.UpdateWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), global::Definition.Enums.WorkingState.waitingMainWindow);
        }

        protected override void SelectionChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // The scoring button controls are swapped in before the base handler, so the status
            // refresh targets them.
            ucTest = ucTest_Scoring;
            ucExam = ucExam_Scoring;
            ucQuestionnaire = ucQuestionnaire_Scoring;

            // 旧ScannedData.db構造だったら、旧ScannedData.db構造として分散設定を解除する。
            MarkKun3.TestData selectItem = e.NewValue as MarkKun3.TestData;
            if (selectItem != null)
            {
                switch (selectItem.testType)
                {
                    case MarkKun3.TestData.EnumTestType.subject:
                    case MarkKun3.TestData.EnumTestType.test:
                        // Data in the old structure has distributed scoring turned off once, after
                        // a backup taken for this purpose.
                        if (DigitalScoringIF.CheckChangeOldVersion(this.SettingConnectionString, selectItem.id))
                        {
                            Core.FileControler.SaveDataBackupData(rootSaveDirectoryPath, "分散採点利用設定の解除前のバックアップ");
                            // 古いデータを削除
                            Core.FileControler.DeleteBackupData(rootSaveDirectoryPath, 7, 5);

                            DigitalScoringIF.UnSetUseDistributedScoring(this.SettingConnectionString, selectItem.id);
                        }
                        break;
                }
            }

            base.SelectionChanged(sender, e);
        }

        protected override void MunuItem_Version_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string version = WinForms.Application.ProductVersion;
                System.Reflection.AssemblyCopyrightAttribute copyright = (System.Reflection.AssemblyCopyrightAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyCopyrightAttribute));
                System.Reflection.AssemblyCompanyAttribute company = (System.Reflection.AssemblyCompanyAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyCompanyAttribute));
                // AboutBoxWindowのオーバーウィンドウをすればWin32windowにしなくて済む
                CommonSettingUI.Forms.AboutBoxWindow.Show(this, versionImage, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), version, copyright.Copyright, company.Company);
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "バージョン表示に失敗しました。", ex.ToString());
            }
        }

        protected override void Remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarkKun3.TestData test = ucTvData.tvData.SelectedItem as MarkKun3.TestData;
                if (!CheckDeletable(this.settingConnectionString, test))
                {
                    return;
                }
                base.Remove_Click(sender, e);
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "データ削除に失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// 削除可能かどうか
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="test"></param>
        /// <returns></returns>
        private static bool CheckDeletable(string connectionString, MarkKun3.TestData test)
        {
            bool ret;
            
            switch (test.testType)
            {
                case MarkKun3.TestData.EnumTestType.subject:
                case MarkKun3.TestData.EnumTestType.test:
                    // Tests and subjects are checked directly, while containers are deletable only
                    // if every child is. An empty container counts as deletable.
                    return WorkingUser.CheckDeletableDataunit(connectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), test.id);

                default:
                    ret = true;
                    foreach (MarkKun3.TestData item in test.children)
                    {
                        ret = CheckDeletable(connectionString, item);
                        if (!ret)
                        {
                            break;
                        }
                    }
                    return ret;
            }
        }

        protected override void QuestionSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarkKun3.TestData selectItem = ucTvData.tvData.SelectedItem as MarkKun3.TestData;
                long dataUnitID = selectItem.id;

                if (!WorkingUser.CheckCallableQuestionSettingWindow(this.settingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), dataUnitID))
                {
                    return;
                }
                WorkingUserForDigitalScoring.UpdateWorkingState(this.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), global::Definition.Enums.WorkingState.preScorerSetting, dataUnitID);
                base.QuestionSetting_Click(sender, e);
                // If the base handler throws, the state is left as SetScorer, because the reset is
                // not in a finally.
                WorkingUserForDigitalScoring.UpdateWorkingState(this.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), global::Definition.Enums.WorkingState.waitingMainWindow);
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "正解配点登録に失敗しました。", ex.ToString());
            }
        }

        protected override void ReadSheet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarkKun3.TestData selectItem = ucTvData.tvData.SelectedItem as MarkKun3.TestData;
                long dataUnitID = selectItem.id;

                if (!WorkingUser.CheckStartableReadSheet(this.settingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), dataUnitID))
                {
                    return;
                }
                WorkingUserForDigitalScoring.UpdateWorkingState(this.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), global::Definition.Enums.WorkingState.sheetReading, dataUnitID);
                base.ReadSheet_Click(sender, e);
                WorkingUserForDigitalScoring.UpdateWorkingState(this.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), global::Definition.Enums.WorkingState.waitingMainWindow);
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "シート読み取りに失敗しました。", ex.ToString());
            }
        }

        protected override void CorrectData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CorrectDataForDigitalScoring(this);
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "データ確認・修正に失敗しました。", ex.ToString());
            }
        }

        protected override void MenuItem_RootSaveDirectory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string originalRootSaveDirectory = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

                // データ保存先の設定
                var fs = DataFolderUI.SelectDataFolderParentWindow.ShowDialog(Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), this);

                if (fs.Value)
                {
                    string dataFolderPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

                    if (DigiRakuCore.LicenseForPP.IsLicenseForPP())
                    {
                        // The userId is read before the folder changes, so the old folder's
                        // working state is removed under it.
                        long userId = DigiRakuCore.LicenseForPP.GetLicense().Authority.UserID;

                        // 作業状況削除
                        if (this.setWorkingState)
                        {
                            WorkingUser.RemoveOnlineWorkingState(this.settingConnectionString, Core.BaseDAO.DBType.SQLite, userId);
                            this.setWorkingState = false;
                        }

                        string dataFolderDbFile = Path.Combine(dataFolderPath, "SCANNEDDATABOOK.SSDATA");
                        string connStr = "Data Source=" + dataFolderDbFile + ";Cache=Shared;PRAGMA journal_mode=WAL;";

                        Definition.UserInfo userInfo = DigiRakuCore.LicenseForPP.GetLicense().UserInfo;

                        if (!SelectAuthority(dataFolderPath, connStr, userInfo, false))
                        {
                            // When authority selection is cancelled, the previous data folder
                            // setting is restored.
                            Core.ConfigControler.SetUserConfigValue("RootSaveDirectoryPath", originalRootSaveDirectory);
                            return;
                        }

                        dataFolderPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    }
                    else
                    {
                        // For non-PP licenses, the connection is switched first, so the
                        // working-state removal below runs against the new folder's DB.
                        this.settingConnectionString = MarkKun3.MainModel.SetScannedDataConnectionString(dataFolderPath); /* データ保存先 */
                        checkOffline();
                        // 作業状況削除
                        if (this.setWorkingState)
                        {
                            WorkingUser.RemoveOnlineWorkingState(this.settingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense());
                            this.setWorkingState = false;
                        }
                    }

                    this.rootSaveDirectoryPath = dataFolderPath;

                    if ((Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版" ||
                        Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2"))
                    {
                        try
                        {
                            DataFolderIF.SelectDataFolderHistoryModel.SetHistoryConfigFile(rootSaveDirectoryPath, DataFolderUI.SelectDataFolderParentWindow.RootSaveDirectoryMemo);
                        }
                        catch (System.Exception ex)
                        {
                            // ログ出力
                            string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                            if (path == null || !Directory.Exists(path))
                            {
                                path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                            }
                            path = System.IO.Path.Combine(path, "Log");
                            Core.OutputException.OutputExceptionFile(ex, path, true);

                            Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "履歴情報の登録に失敗しました。", ex.ToString());
                        }
                    }

                    SetUpWindow();
                }
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "データ保存先の設定に失敗しました。", ex.ToString());
            }
        }

        private void MenuItem_SUBUSER_Click(object sender, RoutedEventArgs e)
        {
            try {
                if (MarkKun3.DigitalScoringMainWindowModel.ShowSubuserWindow(this, settingConnectionString, Core.BaseDAO.DBType.SQLite).GetValueOrDefault())
                {
                    SetUpWindow();
                }
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "採点者の管理に失敗しました。", ex.ToString());
            }
        }

        private void MenuItem_WORKINGUSER_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarkKun3.DigitalScoringMainWindowModel.ShowWorkingUserWindow(this, settingConnectionString, Core.BaseDAO.DBType.SQLite);
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "採点者作業状況確認に失敗しました。", ex.ToString());
            }
        }

        private void MenuItem_DrawSymbolSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DigiRakuUI.WindowDrawSymbolSetting form = new DigiRakuUI.WindowDrawSymbolSetting();
                form.Owner = this;
                form.ShowDialog();
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "採点記号の設定に失敗しました。", ex.ToString());
            }
        }

        protected void OutputDistributedScoringData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarkKun3.TestData selectItem = ucTvData.tvData.SelectedItem as MarkKun3.TestData;
                if (selectItem == null) return;

                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

                List<long> dataUnitIDList = new List<long>();

                switch (selectItem.testType)
                {
                    case MarkKun3.TestData.EnumTestType.exam:
                        if (selectItem.children.Count == 0)
                        {
                            MessageBox.Show(this, "テストが作成されていません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        foreach (MarkKun3.TestData test in selectItem.children)
                        {
                            if (test.IsFrameLess && !checkLockSheet(settingConnectionString, test))
                            {
                                return;
                            }
                            dataUnitIDList.Add(test.id);
                        }
                        break;

                    case MarkKun3.TestData.EnumTestType.subject:
                    case MarkKun3.TestData.EnumTestType.test:
                    case MarkKun3.TestData.EnumTestType.questionnaire:
                        if (selectItem.IsFrameLess && !checkLockSheet(settingConnectionString, selectItem))
                        {
                            return;
                        }
                        dataUnitIDList.Add(selectItem.id);

                        break;

                    default:
                        return;
                }

                DigiRakuUI.WindowOutputDistributedScoringData windowOutputDistributedScoringData =
                    new DigiRakuUI.WindowOutputDistributedScoringData(settingConnectionString, path, dataUnitIDList, dataunitEntity, sheetInfoConnectionString, customSheetDirectoryPath);
                windowOutputDistributedScoringData.Icon = this.Icon;
                windowOutputDistributedScoringData.Owner = this;
                windowOutputDistributedScoringData.ShowDialog();
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "オフライン分散採点用データ出力に失敗しました。", ex.ToString());
            }
        }

        private void MenuItem_SelectOfflineDistributedScoringData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataFolderUI.SelectOfflineDistributedScoringDataFolderWindow window = null;

                // Once switched to offline data, the dialog opens on the admin folder rather than
                // the current offline one.
                if (MarkKun3.DigitalScoringMainWindowModel.isScreenChanged)
                {
                    window =
                        new DataFolderUI.SelectOfflineDistributedScoringDataFolderWindow(Core.ConfigControler.GetUserConfigValue("AdminRootSaveDirectoryPath", ""));
                }
                else
                {
                    window =
                        new DataFolderUI.SelectOfflineDistributedScoringDataFolderWindow(rootSaveDirectoryPath);
                }

                window.Owner = this;

                if (window.ShowDialog() == true)
                {
                    MarkKun3.DigitalScoringMainWindowModel.OnlineOrOffline = "オフライン";
                    MarkKun3.DigitalScoringMainWindowModel.isScreenChanged = true;
                    // The online working state is removed before the connection switches to the
                    // offline DB.
                    if (setWorkingState) WorkingUser.RemoveOnlineWorkingState(settingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense());
                    settingConnectionString = MarkKun3.MainModel.SetScannedDataConnectionString(Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""));

                    rootSaveDirectoryPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    long userId = 0;
                    string userName = "";
                    using (CommonXDAO.UserInfoDAO userInfo = new CommonXDAO.UserInfoDAO(settingConnectionString))
                    {
                        userId = userInfo.GetOfflineDistributedScoringUserID();
                        userName = userInfo.GetOfflineDistributedScoringUserName();
                    }
                    outputFileUserName = userName;
                    // The offline user is never given administrator rights.
                    UserAuthority authority = new UserAuthority(false, userId, userName);

                    if (DigiRakuCore.LicenseForPP.IsLicenseForPP())
                    {
                        Definition.UserInfo userInfo = DigiRakuCore.LicenseForPP.GetLicense().UserInfo;
                        DigiRakuCore.LicenseForPP.SetUserInfo(userInfo, authority);
                    }
                    else
                    {
                        // Grid row 1 is shown for non-PP licenses, so the authority text set below
                        // becomes visible.
                        this.grid0.RowDefinitions[1].Height = new GridLength(20);
                    }

                    this.tblAuthority.Text = DigiRakuCore.LicenseForPP.GetAuthorityInfoText(authority);
                    this.tblAuthority.Margin = new Thickness(5, 5, 0, 0);
                    this.imgDataSwitching.Visibility = Visibility.Visible;

                    SetUpWindow();
                }
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "オフライン分散採点用データ選択画面表示に失敗しました。", ex.ToString());
            }
        }

        private void MenuItem_OfflineDistributedScoringResultExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarkKun3.TestData selectItem = ucTvData.tvData.SelectedItem as MarkKun3.TestData;
                long selectedDataUnitId = selectItem.id;
                List<long> dataUnitIDList = new List<long>();

                switch (selectItem.testType)
                {
                    case MarkKun3.TestData.EnumTestType.exam:
                        if (selectItem.children.Count == 0)
                        {
                            MessageBox.Show(this, "テストが作成されていません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        foreach (MarkKun3.TestData test in selectItem.children)
                        {
                            dataUnitIDList.Add(test.id);
                        }
                        break;

                    case MarkKun3.TestData.EnumTestType.subject:
                    case MarkKun3.TestData.EnumTestType.test:
                    case MarkKun3.TestData.EnumTestType.questionnaire:
                        dataUnitIDList.Add(selectItem.id);

                        break;

                    default:
                        return;
                }
                
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.DefaultExt = ".zisp";
                if (DigiRakuCore.LicenseForPP.IsLicenseForPP())
                {
                    // For PP licenses, the user name is made safe for file names before it goes
                    // into the export name.
                    dialog.FileName = "オフライン分散採点結果（" + Core.Normalization.ToSafetyName(this.outputFileUserName) + "）.zisp";
                }
                else
                {
                    dialog.FileName = "オフライン分散採点結果.zisp";
                }
                dialog.Filter = "オフライン分散採点結果ファイル|*.zisp";
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                if (dialog.ShowDialog() == true)
                {
                    string outputFilePath = dialog.FileName;
                    bool result = false;
                    Core.ProgressDialog_WPF.ShowDialog(
                        (sender2, e2) => {
                            Core.BackgroundWorkerCustom backgroundWorker = Core.ProgressDialog_WPF.GetBackgroundWorker(sender2);

                            // The result flag is written from the background worker and read only
                            // after the dialog returns.
                            result = DigiRakuIF.OfflineDistributedScoringIF.OutputResult(outputFilePath, rootSaveDirectoryPath, this, dataUnitIDList);

                            backgroundWorker.ReportProgress(100);
                        }, this);

                    if (result)
                    {
                        string directory = System.IO.Path.GetDirectoryName(outputFilePath);
                        Core.Forms.OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。", Title,
                            Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), this, directory);
                    }
                    else
                    {
                        MessageBox.Show(this, "出力できるファイルがありません", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "オフライン分散採点結果データ出力に失敗しました。", ex.ToString());
            }
        }

        private void MenuItem_OfflineDistributedScoringResultImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DigiRakuUI.ImportOfflineDistributedScoringResultWindow window =
                    new DigiRakuUI.ImportOfflineDistributedScoringResultWindow(rootSaveDirectoryPath);
                window.Owner = this;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "オフライン分散採点結果データ取り込みに失敗しました。", ex.ToString());
            }
        }

        private void MenuItem_SetPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LicenseForPP license = Definition.License.License.GetLicense() as LicenseForPP;

                bool isForAdmin;
                string currentPassword;
                if (license.IsAdministrator())
                {
                    isForAdmin = true;
                    currentPassword = Definition.UserInfoBL.GetPassword_Admin(settingConnectionString);
                }
                else
                {
                    isForAdmin = false;
                    currentPassword = Definition.UserInfoBL.GetPassword_Scorer(settingConnectionString, license.Authority.UserID);
                }

                Core.WindowInputPassword passwordWindow = new Core.WindowInputPassword(isForAdmin);
                passwordWindow.Owner = this;
                passwordWindow.AllowBlank = true;
                passwordWindow.Title = "パスワード設定";
                passwordWindow.password = currentPassword;
                if (passwordWindow.ShowDialog() == true)
                {
                    string password;
                    // An empty password is stored as an empty string, not encrypted, which clears
                    // it. AllowBlank permits this.
                    if (string.IsNullOrEmpty(passwordWindow.password))
                    {
                        password = "";
                    }
                    else
                    {
                        password = Definition.UserInfoBL.Encrypt(passwordWindow.password);
                    }

                    if (license.IsAdministrator())
                    {
                        Definition.UserInfoBL.SetPassword_Admin(settingConnectionString, password);
                    }
                    else
                    {
                        Definition.UserInfoBL.SetPassword_Scorer(settingConnectionString, password, license.Authority.UserID);
                    }
                }
            }
            catch (Exception ex)
            {
                // ログ出力
                string path = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (path == null || !System.IO.Directory.Exists(path))
                {
                    path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                Core.OutputException.OutputExceptionFile(ex, path, true);

                Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "パスワード設定に失敗しました。", ex.ToString());
            }
        }

        private void MenuItem_PreInstallSetting_Click(object sender, RoutedEventArgs e)
        {
        }

        private bool SelectAuthority(string dataFolderPath, string connStr, Definition.UserInfo userInfo, bool isStartUp)
        {
            Definition.UserInfo outputUserInfo;
            bool windowDialogResult, convertResult;

            // The loop keeps asking for another data folder until conversion and authority
            // selection both succeed. It returns false as soon as the user cancels a folder
            // dialog.
            while (true)
            {
                if (!MarkKun3.DigitalScoringMainWindowModel.ConvertScannedData(connStr, dataFolderPath, userInfo, out outputUserInfo, this))
                {
                    if (DataFolderUI.SelectDataFolderParentWindow.ShowDialog(Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), this) == true)
                    {
                        dataFolderPath = DataFolderIF.DataFolder.GetDataFolderPath();
                        string dataFolderDbFile = Path.Combine(dataFolderPath, "SCANNEDDATABOOK.SSDATA");
                        // The connection string is rebuilt from the newly chosen folder, and it
                        // must stay in the same format as in Window_Loaded.
                        connStr = "Data Source=" + dataFolderDbFile + ";Cache=Shared;PRAGMA journal_mode=WAL;";
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }

                authority = MarkKun3.DigitalScoringMainWindowModel.SelectAuthority(this, connStr, userInfo, outputUserInfo, isStartUp, out windowDialogResult , out convertResult);

                if (authority == null)
                {
                    // windowDialogResult true with no authority means the user asked to change the
                    // data folder. Otherwise it is treated as a cancel.
                    if (windowDialogResult)
                    {
                        // データ保存先を再選択
                        if (DataFolderUI.SelectDataFolderParentWindow.ShowDialog(Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), this) == true)
                        {
                            dataFolderPath = DataFolderIF.DataFolder.GetDataFolderPath();
                            string dataFolderDbFile = Path.Combine(dataFolderPath, "SCANNEDDATABOOK.SSDATA");
                            connStr = "Data Source=" + dataFolderDbFile + ";Cache=Shared;PRAGMA journal_mode=WAL;";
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
                    continue;
                }
                break;
            }

            // 作業状態を作成
            long currentUserId = authority.UserID;
            if (WorkingUserForDigitalScoring.CheckExistSameIdUser(connStr, Core.BaseDAO.DBType.SQLite, currentUserId))
            {
                string userName;
                // User id 0 is treated as the administrator when building the warning text.
                if (currentUserId == 0)
                {
                    userName = "管理者";
                }
                else
                {
                    userName = authority.UserName;
                    outputFileUserName = userName;
                }

                string msg = string.Format("他のユーザーが {0} として作業をしています。\r\n\r\n" + "複数のユーザーが同時に作業をした場合、データが不整合を起こす可能性があります。\r\n\r\n" + "このまま処理を続行してもよろしいですか？\r\n\r\n" + "※アプリを強制終了した場合は、このまま処理を続行しても問題はありません。", userName);
                MessageBoxResult mesRet = MessageBox.Show(msg, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning, System.Windows.MessageBoxResult.No);
                // The message box defaults to No, so pressing Enter aborts rather than letting two
                // users share one id.
                if (mesRet == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }
            }

            // Machine and account details are written back only when ConvertScannedData reported a
            // conversion.
            if (convertResult)
            {
                using (CommonXDAO.UserInfoDAO userInfoDAO = new CommonXDAO.UserInfoDAO(connStr))
                {
                    userInfoDAO.UpdateUserInfo(userInfo.MachineName, userInfo.AccountName, userInfo.FirstLaunchTime, userInfo.RandomNumber);
                }
            }

            // This is always overwritten with the authority's name, even for the admin whose
            // warning said 管理者. It feeds the offline export file name.
            outputFileUserName = authority.UserName;

            DigiRakuCore.LicenseForPP.SetUserInfo(userInfo, authority);
            this.tblAuthority.Text = DigiRakuCore.LicenseForPP.GetAuthorityInfoText(authority);

            return true;
        }

        private static void onlineMergDataCheckAndMerge(long dataUnitID, DigitalScoringMainWindow w)
        {
            using (Core.FormLoadingRing formLoading =
                new Core.FormLoadingRing((sender2, e2) =>
                {
                    DataRow[] workingDataRows = WorkingUserForDigitalScoring.CheckExistsOnlineScoringGradedWorkingUserForDataUnitID_PP(w.settingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), dataUnitID);
                    if (workingDataRows.Count<DataRow>() > 0)
                    {
                        // IDs are zero-padded to 5 digits, or 7 digits under a LicenseForPP
                        // license. For example, user 42 becomes "00042" or "0000042". This must
                        // match the file naming the merge lookup expects.
                        string str0 = "00000";
                        if (w.license is DigiRakuCore.LicenseForPP) { str0 = "0000000"; }
                        foreach (DataRow row in workingDataRows)
                        {
                            string user = Convert.ToInt64(row["DATAFOLDERUSERID"]).ToString(str0);

                            // ユーザーIDごとのオンラインマージ用データファイルがあるかどうか
                            string onlineDBFile = DigiRakuIF.OnlineDistributedScoringIF.MergeFileCheckToMerge(dataUnitID, user, w.rootSaveDirectoryPath, w);
                            if (onlineDBFile != null)
                            {
                                // After a merged file is found, the user's online working state
                                // for that test is removed before the file is deleted.
                                onlineDbMergedFileDelete(onlineDBFile, Convert.ToInt64(row["DATAFOLDERUSERID"]), w, Convert.ToInt64(row["WORKINGDATAUNITID"]));
                            }
                        }
                    }
                }))
            {
                formLoading.ShowDialog();
            }
        }

        private static void onlineDbMergedFileDelete(string onlineDBFile, long dataFolderUserId, DigitalScoringMainWindow w, long dataUnitId)
        {
            WorkingUser.RemoveOnlineWorkingStateUserOneTest(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, dataFolderUserId, dataUnitId);

            // ファイル消去
            try
            {
                // Failure to delete is swallowed, so a locked file stays on disk while the working
                // state is already gone.
                System.IO.File.Delete(onlineDBFile);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 採点者で、かつオフライン分散採点ではないならば採点者のscannedData.dbをセットする。
        /// </summary>
        /// <param name="w"></param>
        /// <param name="testId"></param>
        private static void checkOnlineScorerAndSetSettingConnectionString(DigitalScoringMainWindow w, long testId)
        {
            if (WorkingUserForDigitalScoring.CheckSubUserAndNotOfflineScoring(w.license, MarkKun3.DigitalScoringMainWindowModel.OnlineOrOffline))
            {
                // PP分散採点対応
                long onlineWorkingStateId = WorkingUserForDigitalScoring.UpdateOnlineWorkingState(w.SettingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), Definition.Enums.WorkingStateOnline.onlineScoringGraded, testId);
                // The padding width must match the one in onlineMergDataCheckAndMerge: 5 digits,
                // or 7 under LicenseForPP. For example, test 12 with state id 3 under LicenseForPP
                // gives "12_0000003".
                string strJihosyoAdr = "00000";
                if (w.license is DigiRakuCore.LicenseForPP) { strJihosyoAdr = "0000000"; }
                string userTestId = testId.ToString() + "_" + onlineWorkingStateId.ToString(strJihosyoAdr);
                string onlineDbDir = Definition.QuestionSetting.QuestionSettingEntityWithScorer.GetOlineScoringDbFile(userTestId, w.rootSaveDirectoryPath);
                // From here on, the window's settingConnectionString and dataunitEntity point at
                // the scorer's own online DB. ReturnConnectionString must run afterwards to point
                // them back at the data folder DB.
                w.settingConnectionString = "Data Source=" + onlineDbDir + ";Cache=Shared;PRAGMA journal_mode=WAL;";
                w.dataunitEntity = new Definition.DataunitEntity("Data Source=" + onlineDbDir + ";Cache=Shared;PRAGMA journal_mode=WAL;", Core.BaseDAO.DBType.SQLite);
                // The online data is created through the connection string that was just switched,
                // so the order of these lines matters.
                DigiRakuIF.OnlineDistributedScoringIF.CreateOnlineData(w.SettingConnectionString);
            }
        }

        /// <summary>
        /// マージ処理中か
        /// </summary>
        /// <param name="w"></param>
        /// <param name="testId"></param>
        /// <returns></returns>
        private static bool checkMerging(DigitalScoringMainWindow w, long testId)
        {
            // Sub-scorers who are not in offline scoring are blocked while an admin merge is
            // running. Everyone else merges any pending online result files first, and is never
            // blocked.
            if (WorkingUserForDigitalScoring.CheckSubUserAndNotOfflineScoring(w.license, MarkKun3.DigitalScoringMainWindowModel.OnlineOrOffline))
            {
                // マージ処理中か。
                if (WorkingUserForDigitalScoring.CheckExistsOnlineScoringMerging_PP(w.settingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), testId).Count<DataRow>() > 0)
                {
                    System.Windows.MessageBox.Show("管理者が作業中です。作業終了までお待ち下さい。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return false;
                }
            }
            else
            {
                onlineMergDataCheckAndMerge(testId, w);
                return true;
            }
            return true;
        }

        private void checkOffline()
        {
            // The online or offline mode is decided only for Scan-application licenses. For
            // others, OnlineOrOffline keeps its previous static value.
            if ((license.Application == Definition.License.Enums.Application.digiraku)){
                using (CommonXDAO.ScannedDataDAO DAO = new CommonXDAO.ScannedDataDAO(settingConnectionString, Core.BaseDAO.DBType.SQLite, false))
                {

                    // The info table is created before it is read, so data folders that lack the
                    // table still return an empty result.
                    DAO.CreateOfflineDistributedScoringDataInfoTable();

                    DataTable dt = DAO.GetOfflineDistributedScoringDataInfo();
                    // Zero rows means online mode, shown as an empty string. Any row at all means
                    // offline, and the menu enabling in SetUpWindow compares against these exact
                    // strings.
                    if( dt.Rows.Count == 0 ){
                        MarkKun3.DigitalScoringMainWindowModel.OnlineOrOffline = "";
                    }
                    else{
                        MarkKun3.DigitalScoringMainWindowModel.OnlineOrOffline = "オフライン";
                    }
                }
            }
        }

        /// <summary>
        /// 採点者と分対応情報を正解配点登録情報に変換
        /// </summary>
        /// <param name="settingConnectionString"></param>
        /// <param name="testId"></param>
        /// <param name="questionSettingEntity"></param>
        /// <param name="workingState"></param>
        private static void ConvertPreScorerTableToScorerSetting(string settingConnectionString, long testId, Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity, Definition.Enums.WorkingState workingState = global::Definition.Enums.WorkingState.waitingMainWindow)
        {
            using (Core.FormLoadingRing formLoading =
                new Core.FormLoadingRing((sender2, e2) =>
                {
                    try
                    {
                        using (CommonXDAO.ScorerDAO scorerDAO = new CommonXDAO.ScorerDAO(settingConnectionString))
                        {
                            // Pre-scorer rows exist only until they are converted. They are
                            // deleted right after UpdateData, so a second call on the same test
                            // does nothing.
                            DataTable preScorerDataTable = scorerDAO.GetPreScorerTable(testId.ToString());
                            if (preScorerDataTable.Rows.Count > 0)
                            {
                                // 作業状況更新
                                WorkingUserForDigitalScoring.UpdateWorkingState(settingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), global::Definition.Enums.WorkingState.preScorerSetting, testId);
                                DigiRakuIF.ScorerIF scorerIF = new DigiRakuIF.ScorerIF(settingConnectionString, testId);
                                DataTable convertedAdvancedScorerDataTable = scorerIF.PreScorerSettingConvertToScorerSetting(questionSettingEntity);

                                scorerIF.UpdateData(convertedAdvancedScorerDataTable);

                                scorerDAO.DeletePreScorerTableDataUnitID(testId);
                            }
                        }
                    }
                    finally
                    {
                        // 作業状況更新
                        WorkingUserForDigitalScoring.UpdateWorkingState(settingConnectionString, Core.BaseDAO.DBType.SQLite, License.GetLicense(), workingState, testId);
                    }
                }))
            {
                formLoading.ShowDialog();
            }
        }

        /// <summary>
        /// 採点者分対応情報の排他処理
        /// </summary>
        /// <param name="settingConnectionString"></param>
        /// <param name="dataUnitID"></param>
        /// <returns></returns>
        private static bool checkExistsPreScorerSetting(string settingConnectionString, long dataUnitID)
        {
            // The ScorerIF here is built with id 0 only to list every scorer. Each scorer is then
            // checked against dataUnitID.
            DigiRakuIF.ScorerIF scorerIF = new DigiRakuIF.ScorerIF(settingConnectionString, 0);
            List<Definition.ScorerData> scorerList = scorerIF.GetListBoxItem();
            foreach (Definition.ScorerData scorer in scorerList)
            {
                bool isScorerWorking;
                if (DigiRakuCore.LicenseForPP.IsLicenseForPP())
                {
                    isScorerWorking = WorkingUserForDigitalScoring.CheckExistsPreScorerSettingWorkingUser_PP(settingConnectionString, Core.BaseDAO.DBType.SQLite, scorer.DataFolderUserID, dataUnitID);
                }
                else
                {
                    License scorerLicense = new License(scorer.LicenseCode);
                    isScorerWorking = WorkingUserForDigitalScoring.CheckExistsPreScorerSettingWorkingUser(settingConnectionString, Core.BaseDAO.DBType.SQLite, scorerLicense, dataUnitID);
                }
                if (isScorerWorking)
                {
                    // The format string has no placeholder, so the scorer name passed in never
                    // shows in the message.
                    string msg = string.Format("採点者が作業中です。作業終了までお待ちください。", scorer.UserName);
                    System.Windows.MessageBox.Show(msg, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// ロックされていないシートが存在するかチェックする
        /// </summary>
        /// <param name="connStringScannedData"></param>
        /// <param name="test"></param>
        /// <returns></returns>
        private static bool checkLockSheet(string connStringScannedData, MarkKun3.TestData test)
        {
            try
            {
                // isAllLock is a static field that the loading-ring callback writes, so it is
                // reset here before each check. Otherwise a true value left over from a previous
                // test would pass this one.
                isAllLock = false;
                checkLockSheetLoadingring(connStringScannedData, test);

                if (!isAllLock)
                {
                    string msg = "ロックされてない答案が存在します。\r\n組み合わせ確認画面でロックされてない答案を確認してください。";
                    System.Windows.MessageBox.Show(msg, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }

                return isAllLock;
            }
            catch (Exception e)
            {
                // The rethrow keeps only the message, so the caller's log loses the original stack
                // trace and exception type.
                throw new Exception(e.Message);
            }
        }

        private static void checkLockSheetLoadingring(string connStringScannedData, MarkKun3.TestData test)
        {
            using (Core.FormLoadingRing formLoading =
                new Core.FormLoadingRing((sender2, e2) =>
                {
                    using (CommonXDAO.ScannedDataDAO scannedDataDAO = new CommonXDAO.ScannedDataDAO(connStringScannedData, Core.BaseDAO.DBType.SQLite, false))
                    {
                        DataTable frameLessDT = scannedDataDAO.GetFrameLessLockSheet(test.id);
                        DataTable imageFileDT = scannedDataDAO.GetImageFileByParentDataUnitID(test.id);
                        // No lock rows at all while images exist means nothing has been locked, so
                        // the loop below is skipped.
                        if (frameLessDT.Rows.Count == 0 && imageFileDT.Rows.Count > 0)
                        {
                            isAllLock = false;
                            return;
                        }

                        foreach (DataRow imageFileDr in imageFileDT.Rows)
                        {
                            Definition.Enums.ReadErrorType readErrorType = (Definition.Enums.ReadErrorType)imageFileDr.Field<long>("readErrorType");
                            // An image counts as unlocked only when it is sheet image type 1, was
                            // read without error, and its order number is neither the front nor
                            // the back order number of any lock row.
                            if (imageFileDr.Field<long>("sheetImageType") == 1
                            && readErrorType == Definition.Enums.ReadErrorType.NoError
                            && frameLessDT.AsEnumerable().Where(r =>
                                r.Field<long>("frontImageFileOrderNumber") == imageFileDr.Field<long>("imageFileOrderNumber") ||
                                r.Field<long>("backImageFileOrderNumber") == imageFileDr.Field<long>("imageFileOrderNumber")).Count() == 0)
                            {
                                isAllLock = false;
                                return;
                            }
                        }
                        // This is reached only when every qualifying image matched a lock row. It
                        // is also reached when there are no images at all, so an empty test
                        // passes.
                        isAllLock = true;
                    }
                }))
            {
                formLoading.ShowDialog();
            }
        }

    }
}
