/*
 * Runs the main window's startup and its left-hand status area. On load it validates the license
 * data stored in user config, offering to wipe it if invalid, then loads the license, checks that
 * startup is allowed and resolves the root save directory. From that directory it derives the
 * connection strings and the data-unit hierarchy. Depending on the application display name it
 * then builds one of two layouts: the folder and test tree, or the year, subject and work tables.
 * The setup methods fill the shared fields (connection strings, dataunitEntity, markKunSetting,
 * the panels and button controls), so the selection and status handlers rely on one of them having
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Core;
using DataunitIF;
using Definition;
using Definition.License.Enums;
using DigiRakuIF;
using DigiRakuUI;
using MarkKun3;
using Microsoft.Win32;

namespace MarkKun3
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// シート種類名がNameかRollNumberのシートを読ませるさいに、枠なしシートであることを示し、
        /// また、この中に該当するシート種類名があれば枠なしシートとして取り込む。
        /// </summary>
        public static List<string> FrameLessSheetRead = new List<string>
        {
            "1版枠なし（内容あり）", "1版枠なし空欄", "1版枠なし（内容あり）A版", "1版枠なし空欄A版", "2版枠なし（内容あり）", "2版枠なし空欄", 
            "3版枠なし企画票", "1版枠なし記入者コード", "1版枠なし氏名", "1版枠なし7コード", 
            "3版枠なし所見原紙（1-1-4汎用）", "1版枠なし（内容あり）（名簿別内容あり）", "1版枠なし空（名簿別内容あり）", "1版枠なし（内容あり）（名簿別内容あり）A版", 
            "1版枠なし空（名簿別内容あり）A版", "2版枠なし（内容あり）（名簿別内容あり）", "2版枠なし空（名簿別内容あり）",
            "2版（obrotor「個人確認票」用）", "2版木更津高校の名前の配列の所見原紙の順に無記名"
        };

        /// <summary>
        /// Stays null until SetUpWindow or SetUpWindow_AttendanceManagementTable assigns it from
        /// the root save directory.
        /// </summary>
        public string SettingConnectionString { get => settingConnectionString; }

        /// <summary>
        /// Set in Window_Loaded before any setup method runs. The read-setting and scanned-data
        /// connection strings and the attendance symbol file are all derived from this path, so it
        /// must be assigned before them.
        /// </summary>
        protected string rootSaveDirectoryPath;
        /// <summary>
        /// Used only lazily, by SetStatusOfExam, to open the sheet info DAO the first time an exam
        /// is selected.
        /// </summary>
        protected string sheetInfoConnectionString;
        /// <summary>
        /// Assigned by the setup methods. Window_Loaded reads it afterwards for the auto-scan setup
        /// and for CreateWatchDirectoryPath, so that order must be kept.
        /// </summary>
        protected string readSettingConnectionString;
        protected string settingConnectionString;

        /// <summary>
        /// In the tree layout this is the ItemsSource of ucTvData.tvData. In the attendance layout
        /// it holds the nodes built from the selected year.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<TestData> testDataList;
        /// <summary>
        /// Database-backed data-unit hierarchy with key and option tables. Every status, seeding
        /// and option lookup in this window goes through this one instance, which the setup methods
        /// replace.
        /// </summary>
        protected Definition.DataunitEntity dataunitEntity;
        protected string customSheetDirectoryPath;

        /// <summary>
        /// Parent id for root-level data units, such as the seeded top folder and the attendance
        /// top folder.
        /// </summary>
        private const long noParent = 0;
        /// <summary>
        /// Passed to GetDataunitDs to obtain an empty dataset that is filled in and then inserted
        /// as a new data unit.
        /// </summary>
        private const long newData = -1;

        protected UcMainFolderButton ucFolder;
        protected UcMainTestButton ucTest;
        protected UcMainExamButton ucExam;
        protected UcMainQuestionnaireButton ucQuestionnaire;

        protected Dictionary<long, UcNumberValuePanel> ucYearUcNumberValuePanelDictionary;

        protected UcMainSubjectButton ucSubject;
        protected UcMainWorkButton ucWork;
        protected UcMainAttFolderButton ucAtt_Folder;

        protected UcTreeView ucTvData;
        protected UcMainSubjectTable ucSubjectTable;
        protected UcMainWorkTable ucWorkTable;
        protected ucMainAttendancePanel ucAttPanel;

        protected ucSubjectFillterPanel ucSbjFillterPanel;
        /// <summary>
        /// Loaded from the "SelectionYearDataUnitID" user setting, with -1 when none is stored. If
        /// no att_year node matches it, the year selection window is shown.
        /// </summary>
        public long selectDataUnitID_Year;

        protected UcMainTabControl ucTabCon;
        protected UcMainPanel_Point ucMainPanel_P;
        protected UcMainPanel_Attendance ucMainPanel_A;
        private string markKunSettingFilePath;

        /// <summary>
        /// Loaded by updateMarkKunSetting. It decides which creation buttons and menu items appear
        /// and what labels folders, exams, tests and questionnaires get.
        /// </summary>
        protected MarkKunSetting markKunSetting;
        protected System.Drawing.Bitmap versionLogo;
        protected bool IsDisplayAttendanceAlarm = true;
        /// <summary>
        /// Filled on the first exam selection and then reused for the rest of the window's life. It
        /// is never reloaded even if the sheet info database changes.
        /// </summary>
        protected System.Data.DataTable kamokuTypesDt;
        private DateTime lastUpdateTime = DateTime.Now;
        public bool isFrameLess = false;

        private TreeViewItem dragItem;
        private TestData testDragItem;
        private Point dragStartPos;
        private DragAdorner dragGhost;
        private bool isDropForbidden;
        private bool _isDragging;
        /// <summary>
        /// The user config file is created here, before Window_Loaded reads or writes any user
        /// setting. MainModel.SetLocation then positions the window.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
            this.Title = Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") + " メイン画面";
            Core.ConfigControler.CreateUserConfigFile();

            MainModel.SetLocation(this);
        }

        /// <summary>
        /// アイコンとバージョン表示画像をセットする。
        /// ShowDialogの前に実行すべし。
        /// </summary>
        /// <param name="icon"></param>
        /// <param name="versionImage"></param>
        public void SetIconAndVersionImage(ImageSource icon, System.Drawing.Bitmap versionImage)
        {
            // Window_Loaded swaps in the built-in logo whenever versionLogo is still null. A
            // bitmap set after the window has loaded therefore arrives after that check.
            Icon = icon;
            versionLogo = versionImage;
        }

        protected virtual void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When the stored license values fail validation, the user is asked to delete them.
            // The tail of the message depends on the application display name.
            if (!Definition.License.LicenseUserConfigValueValidator.CheckValidLicenseUserConfigValue())
            {
                string msg = "記録されているライセンス情報が不正です。" + Environment.NewLine +
                "記録されているライセンス情報を削除してもよろしいですか。" + Environment.NewLine +
                "この操作は元に戻せません。" + Environment.NewLine + Environment.NewLine;

                string appName = Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
                switch (appName)
                {
                    // The first two names continue as the free edition after the wipe, and the
                    // next group require a license to be registered. Any other name is treated as
                    // a startup failure: it is logged, an error window is shown and the window
                    // closes.
                    case "らく点マークくん3":
                    case "MarkKun3":
                        msg += "無料版として起動します。";
                        break;
                    case "らく点マークくん3Lite":
                    case "ストレスチェック実施ソフト":
                    case "授業アンケート実施ソフト":
                    case "出席管理くん":
                    case "デジらく採点2 普通紙対応版":
                    case "選挙管理ソフト":
                        msg += "アプリを起動するにはライセンス情報の登録が必要です。";
                        break;
                    default:
                        System.Exception eei = new NotImplementedException("アプリケーション名が不正です。");
                        // rootSaveDirectoryPath is not assigned yet at this point, so the log
                        // folder comes straight from user config. It falls back to the desktop
                        // when that setting is null or names a missing directory, then "Log" is
                        // appended.
                        string logFolder = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                        if (logFolder == null || !Directory.Exists(logFolder))
                        {
                            logFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        }
                        logFolder = System.IO.Path.Combine(logFolder, "Log");
                        Core.OutputException.OutputExceptionFile(eei, logFolder, true);

                        Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "起動に失敗しました。", eei.ToString());
                        this.Close();
                        return;
                }

                // Yes clears the five license keys; the checksum is set to the literal
                // "NoCheckSum" rather than left empty. No closes the window without going further.
                if (MessageBox.Show(this, msg, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    Core.ConfigControler.SetUserConfigValue("LicenseCode", "");
                    Core.ConfigControler.SetUserConfigValue("LicenseCompany", "");
                    Core.ConfigControler.SetUserConfigValue("LicenseCheckSum", "NoCheckSum");
                    Core.ConfigControler.SetUserConfigValue("LicenseOptions", "");
                    Core.ConfigControler.SetUserConfigValue("LicenseOutputStr", "");
                }
                else
                {
                    this.Close();
                    return;
                }
            }
            // Loads the license and refreshes it from user config. Any exception here, whatever
            // its type, ends startup with a message and closes the window.
            try
            {
                Definition.License.License license2 = Definition.License.License.GetLicense();
                license2.UpdateLicenseByUserConfig();
            }
            catch (Exception)
            {
                MessageBox.Show(this, "記録されているライセンス情報が不正です。" + System.Environment.NewLine + "起動できません。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.Close();
                return;
            }
            if (this.versionLogo == null)
            {
                this.versionLogo = Properties.Resources.logo_256x256;
            }
            // Every early exit in this method closes the window and returns, so nothing below runs
            // once startup has been refused.
            if (!MainModel.CheckStartable(this))
            {
                this.Close();
                return;
            }

            // Must come before the custom setting installation and the setup methods, because both
            // build their paths from this directory.
            rootSaveDirectoryPath = MainModel.SetRootSaveDirectoryOnWindowLoaded();

            // Custom settings are looked up in a "Components" folder next to the executing
            // assembly.
            string customSettingDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Components");
            CustomSettingIF.InstalledCustomSettingManager installedCustomSetting = new CustomSettingIF.InstalledCustomSettingManager();
            installedCustomSetting.SetInstalledCustomSetting(rootSaveDirectoryPath, customSettingDirectoryPath);

            sheetInfoConnectionString = MainModel.SetSheetInfoConnectionStringOnWindowLoaded();
            PreProcessor.CheckNewVersion(AssemblyInfoGetter.GetProductName(), AssemblyInfoGetter.GetProductVersion(), null, null);

            // Chooses the layout by application display name. For the first two names, the
            // presence of either attendance license option selects the attendance variant;
            // otherwise the plain tree is built with the attendance top folder hidden.
            if (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3")
            {
                if (Definition.License.License.GetLicense().CheckExistOption("出欠管理") || Definition.License.License.GetLicense().CheckExistOption("出欠管理無料"))//らく点マークくん3 の場合のみ、デジらく採点２のパージョンが、無料と出欠管理の場合。
                {
                    attendanceSymbolControler.CreateAttendanceSymbolFile(rootSaveDirectoryPath);
                    SetUpWindow_Markkun3_AttendanceManagement();
                }
                else
                {
                    SetUpWindow();
                    CollapsedTest_AttTop();
                }
                // Runs after setup because SetUpWindow is what assigns
                // readSettingConnectionString.
                MainModel.SetAutoScanOnAppLoading(readSettingConnectionString, new Wpf32Window(this));
            }
            else if (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "出席管理くん")
            {
                attendanceSymbolControler.CreateAttendanceSymbolFile(rootSaveDirectoryPath);
                // A false result means the user cancelled year selection. The setup method has
                // already closed the window, so the rest of startup is skipped.
                if (!SetUpWindow_AttendanceManagementTable())
                {
                    return;
                }
                // Alarm thresholds come from user config, defaulting to 50 percent, 3 absences and
                // 8 days when unset.
                double subjectPercent = Core.ConfigControler.GetUserConfigValue("AttendanceFillterPercent", 50);
                int absentCount = Core.ConfigControler.GetUserConfigValue("AttendanceFillterAbsentCount", 3);
                int targetDays = Core.ConfigControler.GetUserConfigValue("AttendanceFillterDays", 8);
                checkAttendanceAlart(subjectPercent, absentCount, targetDays);

                MainModel.SetAutoScanOnAppLoading(readSettingConnectionString, new Wpf32Window(this));

                chengeTitle_Trial();
                // The setup placed ucSbjFillterPanel as the first child. Removing the first child
                // and adding the panel again leaves exactly one child: for example, a count of 1
                // goes to 0 and back to 1.
                ucMainPanel_A.pnlYearInfo.Visibility = System.Windows.Visibility.Visible;
                if (ucMainPanel_A.pnlYearInfo.Children.Count > 0)
                {
                    ucMainPanel_A.pnlYearInfo.Children.RemoveAt(0);
                }
                ucMainPanel_A.pnlYearInfo.Children.Add(ucSbjFillterPanel);
                ucMainPanel_A.pnlYearInfo.IsEnabled = true;
                MainModel.updateChildrenStringComvertNumber(this, dataunitEntity);
            }
            else
            {
                SetUpWindow();
                MainModel.SetAutoScanOnAppLoading(readSettingConnectionString, new Wpf32Window(this));
            }



            // Runs last because it needs the read-setting connection string that the setup methods
            // assign.
            CreateWatchDirectoryPath(readSettingConnectionString);
        }

        /// <summary>
        /// Hides the attendance top-folder node in the tree layout when such a node exists. A null
        /// result from the lookup leaves the tree unchanged.
        /// </summary>
        private void CollapsedTest_AttTop()
        {
            TestData targettdt = getTargetTestData_att_topFolder();
            if (targettdt != null)
            {
                targettdt.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Makes sure the scan watch directory is set and exists. A blank stored path is replaced
        /// by "ScanTmp" under the user's documents folder, and that value is written back to the
        /// read-setting database. Any failure is logged to the Log folder and swallowed, so startup
        /// still finishes.
        /// </summary>
        protected virtual void CreateWatchDirectoryPath(string readSettingConnectionString)
        {
            try
            {
                ReadSettingEntity readSettingEntity = ReadSettingEntity.CreateReadSettingEntity(readSettingConnectionString, Core.BaseDAO.DBType.SQLite);

                string watchDirectoryPath = readSettingEntity.GetWatchDirectoryPath();

                if (string.IsNullOrWhiteSpace(watchDirectoryPath))
                {
                    string childrenPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    watchDirectoryPath = System.IO.Path.Combine(childrenPath, "ScanTmp");
                    readSettingEntity.SetWatchDirectoryPath(watchDirectoryPath);
                }

                if (!System.IO.Directory.Exists(watchDirectoryPath))
                {
                    System.IO.Directory.CreateDirectory(watchDirectoryPath);
                }
            }
            catch (Exception e)
            {
                string logFolder = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logFolder == null || !Directory.Exists(logFolder))
                {
                    logFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logFolder = System.IO.Path.Combine(logFolder, "Log");
                Core.OutputException.OutputExceptionFile(e, logFolder, true);
            }
        }

        /// <summary>
        /// Builds the folder and test tree layout. It derives the connection strings from the root
        /// save directory, loads the settings, seeds a top folder into an empty database, binds the
        /// tree, builds the menus from markKunSetting and fills the button panel.
        /// </summary>
        protected virtual void SetUpWindow()
        {
            readSettingConnectionString = MainModel.SetReadSettingConnectionString(rootSaveDirectoryPath);
            settingConnectionString = MainModel.SetScannedDataConnectionString(rootSaveDirectoryPath);
            customSheetDirectoryPath = CustomSettingIF.CustomSettingDirectory.GetCustomSheetDirectoryPath();

            updateMarkKunSetting();

            string exeFolderPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            MainModel.SetPatternSetting();

            dataunitEntity = new DataunitEntity(settingConnectionString, BaseDAO.DBType.SQLite);

            // An empty key table means a fresh database. A single top-level "トップ" folder is
            // created under noParent from the empty dataset that newData returns.
            if (dataunitEntity.KeyDt.Rows.Count == 0)
            {
                System.Data.DataSet ds = dataunitEntity.GetDataunitDs(newData);
                MainModel.SetDatataTable(ref ds, noParent, TestData.EnumTestType.topFolder, "トップ");
                DataunitManager.AddDataunit(ds, ref dataunitEntity);
            }

            this.ucTvData = new UcTreeView(this);
            ucMainPanel_P = new UcMainPanel_Point();

            // Clearing the panel first keeps repeated setup calls from stacking a second tree
            // panel.
            this.mainDockPanel.Children.Clear();
            testDataList = new MainModel().GetTestDataTreeView(dataunitEntity);
            this.ucTvData.tvData.ItemsSource = testDataList;

            this.ucMainPanel_P.panel_View.Children.Add(this.ucTvData);
            this.mainDockPanel.Children.Add(ucMainPanel_P);

            // Selection and expansion are applied only when the first root is the top folder.
            if (testDataList.Count > 0 && testDataList[0].testType == TestData.EnumTestType.topFolder)
            {
                testDataList[0].IsSelected = true;
                testDataList[0].IsExpanded = true;
            }

            // When the first root is the top folder, each creation item shown in the context menu
            // is labelled for the top folder, and the matching main-menu item gets the same label
            // with an access key. A hidden flag collapses that menu item. In the other branch only
            // context menu items are added, the main menu is left as is, and there is no
            // questionnaire entry.
            ContextMenu cm = new ContextMenu();
            if (testDataList.Count > 0 && testDataList[0].testType == TestData.EnumTestType.topFolder)
            {
                if (markKunSetting.isVisibleBtnFolderCreateF)
                {
                    cm.Items.Add(getMenuItem("「トップ」に" + markKunSetting.textFolderNameF + "作成", CreateFolderToTop_Click));
                    this.MenuItemCreateFolder.Header = "「トップ」に" + markKunSetting.textFolderNameF + "作成(_F)";
                }
                else
                {
                    this.MenuItemCreateFolder.Visibility = Visibility.Collapsed;
                }
                if (markKunSetting.isVisibleBtnExamCreateF)
                {
                    cm.Items.Add(getMenuItem("「トップ」に" + markKunSetting.textExamNameE + "作成", CreateExamToTop_Click));
                    this.MenuItemCreateExam.Header = "「トップ」に" + markKunSetting.textExamNameE + "作成(_E)";
                }
                else
                {
                    this.MenuItemCreateExam.Visibility = Visibility.Collapsed;
                }
                if (markKunSetting.isVisibleBtnTestCreateF)
                {
                    cm.Items.Add(getMenuItem("「トップ」に" + markKunSetting.textTestNameT + "作成", CreateTestToTop_Click));
                    this.MenuItemCreateTest.Header = "「トップ」に" + markKunSetting.textTestNameT + "作成(_T)";
                }
                else
                {
                    this.MenuItemCreateTest.Visibility = Visibility.Collapsed;
                }
                if (markKunSetting.isVisibleBtnCombineTestCreateF)
                {
                    cm.Items.Add(getMenuItem("「トップ」に採点結果合算用テスト作成", CreateTestToTop_CombineTest_Click));
                    this.MenuItemCreateCombineTest.Header = "「トップ」に採点結果合算用テスト作成(_M)";
                }
                else
                {
                    this.MenuItemCreateCombineTest.Visibility = Visibility.Collapsed;
                }
                if (markKunSetting.isVisibleBtnQuestionnaireCreateF)
                {
                    cm.Items.Add(getMenuItem("「トップ」に" + markKunSetting.textQuestionnaireNameQ + "作成", CreateQuestionnaireToTop_Click));
                    this.MenuItemCreateQuestionnaire.Header = "「トップ」に" + markKunSetting.textQuestionnaireNameQ + "作成(_N)";
                }
                else
                {
                    this.MenuItemCreateQuestionnaire.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (markKunSetting.isVisibleBtnFolderCreateF)
                {
                    cm.Items.Add(getMenuItem(markKunSetting.textFolderNameF + "作成", CreateFolderToTop_Click));
                }
                if (markKunSetting.isVisibleBtnExamCreateF)
                {
                    cm.Items.Add(getMenuItem(markKunSetting.textExamNameE + "作成", CreateExamToTop_Click));
                }
                if (markKunSetting.isVisibleBtnTestCreateF)
                {
                    cm.Items.Add(getMenuItem(markKunSetting.textTestNameT + "作成", CreateTestToTop_Click));
                }
                if (markKunSetting.isVisibleBtnCombineTestCreateF)
                {
                    cm.Items.Add(getMenuItem("採点結果合算用テスト作成", CreateTestToTop_CombineTest_Click));
                }
            }
            this.ucTvData.ContextMenu = cm;

            // The four button controls are created once here. SelectionChanged swaps them into
            // stackPanel later, and the folder buttons show first.
            this.stackPanel.Children.Clear();
            ucFolder = new UcMainFolderButton(this, markKunSetting);
            ucExam = new UcMainExamButton(this, markKunSetting);
            ucTest = new UcMainTestButton(this, markKunSetting);
            ucQuestionnaire = new UcMainQuestionnaireButton(this, markKunSetting);
            this.stackPanel.Children.Add(this.ucFolder);

            // Ensures the scanned-data table exists before any test work reads from it.
            Definition.ScannedDataEntity.CheckCreateTeble(settingConnectionString, Core.BaseDAO.DBType.SQLite);

            setMenuView();
        }

        /// <summary>
        /// MenuItemSetDataunitVisiblity is removed rather than collapsed, so that HasItems reflects
        /// only the items left and an empty View menu is hidden. bool.Parse throws on any app
        /// config value other than true or false, ignoring case.
        /// </summary>
        private void setMenuView()
        {
            if (markKunSetting.IsVisible_SetDataunitVisiblity)
            {
                this.MenuItemSetDataunitVisiblity.Visibility = Visibility.Visible;
            }
            else
            {
                this.mItemView.Items.Remove(MenuItemSetDataunitVisiblity);
            }

            if (this.mItemView.HasItems)
            {
                this.mItemView.Visibility = Visibility.Visible;
            }
            else
            {
                this.mItemView.Visibility = Visibility.Collapsed;
            }

            bool isVisible_Maintenance = bool.Parse(ConfigControler.GetAppConfigValue("MaintenanceMenu_Visible", "false"));
            if (isVisible_Maintenance)
            {
                this.mItemMaintenance.Visibility = Visibility.Visible;
            }
            else
            {
                this.mItemMaintenance.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The title is rebuilt from the display name each time, so calling this again does not
        /// append the trial suffix twice.
        /// </summary>
        private void chengeTitle_Trial()
        {
            this.Title = Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") + " メイン画面";

            if (Definition.License.License.GetLicense().AppEdition == AppEdition.trial)
            {
                this.Title += " 体験版";
            }
        }

        /// <summary>
        /// Builds the attendance layout: the year, subject and work tables and the filter panel. It
        /// returns false, after closing the window, only when no year node matches the stored id
        /// and the user cancels year selection.
        /// </summary>
        protected virtual bool SetUpWindow_AttendanceManagementTable()
        {
            readSettingConnectionString = MainModel.SetReadSettingConnectionString(rootSaveDirectoryPath);
            settingConnectionString = MainModel.SetScannedDataConnectionString(rootSaveDirectoryPath);
            customSheetDirectoryPath = CustomSettingIF.CustomSettingDirectory.GetCustomSheetDirectoryPath();

            updateMarkKunSetting();

            string exeFolderPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            MainModel.SetPatternSetting();

            dataunitEntity = new DataunitEntity(settingConnectionString, BaseDAO.DBType.SQLite);

            ucSbjFillterPanel = new ucSubjectFillterPanel(this);

            // Looks for an attendance top folder directly under noParent. If there is none, one
            // named "出席管理" is seeded.
            DataSet dsOfYear = dataunitEntity.GetDataunitDs_TargetDataUnitType(
                noParent, (int)TestData.EnumTestType.att_topFolder);
            if (dsOfYear.Tables[0].Rows.Count == 0)
            {
                //年度ないとき → トップフォルダを作る
                System.Data.DataSet ds = dataunitEntity.GetDataunitDs(newData);
                MainModel.SetDatataTable(ref ds, noParent, TestData.EnumTestType.att_topFolder, "出席管理");
                DataunitManager.AddDataunit(ds, ref dataunitEntity);
            }

            // long.Parse throws if the stored value is not numeric. The default of -1 matches no
            // data unit.
            this.selectDataUnitID_Year = long.Parse(Core.ConfigControler.GetUserConfigValue("SelectionYearDataUnitID", "-1"));
            Stopwatch stp = new Stopwatch();
            stp.Start();
            // The load time of the tree data is measured and written to the console only.
            testDataList = new MainModel().GetTestDataTreeView_Top(dataunitEntity, (int)noParent, null, (int)selectDataUnitID_Year,
                TestData.EnumTestType.att_year);
            stp.Stop();
            Console.WriteLine("GetTestDataTreeView : " + stp.ElapsedMilliseconds.ToString());

            this.stackPanel.Children.Clear();
            this.ucAtt_Folder = new UcMainAttFolderButton(this, markKunSetting);

            ucYearUcNumberValuePanelDictionary = new Dictionary<long, UcNumberValuePanel>();

            ucSubject = new UcMainSubjectButton(this, markKunSetting);
            ucWork = new UcMainWorkButton(this, markKunSetting);
            ucSbjFillterPanel = new ucSubjectFillterPanel(this);

            ucMainPanel_A = new UcMainPanel_Attendance();
            
            ucMainPanel_A.pnlYearInfo.Children.Add(ucSbjFillterPanel);
            ucAttPanel = new ucMainAttendancePanel();
            string sortColumnName = Core.ConfigControler.GetUserConfigValue("AttendanceSubjectSortColumnName", "");
            bool sortAscending = Core.ConfigControler.GetUserConfigValue("AttendanceSubjectSortAccending", false);
            ucSubjectTable = new UcMainSubjectTable(this, dataunitEntity, selectDataUnitID_Year, ucAttPanel,sortColumnName,sortAscending);
            ucAttPanel.setSubjectTable(ucSubjectTable);


            TestData targetTestData = getTargetTestData(this.selectDataUnitID_Year, TestData.EnumTestType.att_year);
            if (targetTestData != null)
            {
                DataSet dsOfYearTestdata = dataunitEntity.GetDataunitDs(targetTestData.id);
                string year = "";
                if (dsOfYearTestdata.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
                {
                    foreach (DataRow dRow in dsOfYearTestdata.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                    {
                        string optionName2 = (string)dRow[DataunitEntity.GetColumnName_OptionTable_OptionName()];
                        if (optionName2 == "att_Year")
                        {
                            year = dRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                        }
                    }
                }

                ucAttPanel.setYearStr(year + "年度　" + targetTestData.name);
            }

            // The work table shows the works of whichever subject the subject table currently has
            // selected.
            long dataUnitId = ucSubjectTable.getSelectionDataUnitID();
            ucWorkTable = new UcMainWorkTable(this, dataunitEntity, dataUnitId, ucAttPanel);
            ucAttPanel.setWorkTable(ucWorkTable);
            ucMainPanel_A.panel_View.Children.Add(ucAttPanel);

            this.mainDockPanel.Children.Clear();
            this.mainDockPanel.Children.Add(ucMainPanel_A);

            // An id of -1 means no subject is selected, and the table selection handler is told so
            // explicitly.
            if (ucSubjectTable.getSelectionDataUnitID() == -1)
            {
                this.SelectionChanged_Table(-1, TestData.EnumTestType.att_subject);
            }
            else
            {
                ucWorkTable = new UcMainWorkTable(this, dataunitEntity, ucSubjectTable.getSelectionDataUnitID(), ucAttPanel);
                ucAttPanel.setWorkTable(ucWorkTable);
            }


            if (testDataList.Count > 0 && testDataList[0].testType == TestData.EnumTestType.topFolder)
            {
                testDataList[0].IsSelected = true;
                testDataList[0].IsExpanded = true;
            }

            // A stored year id with no matching att_year node opens the year selection window.
            // Cancelling it closes the main window and reports failure.
            if (getTargetTestData(this.selectDataUnitID_Year, TestData.EnumTestType.att_year) == null)
            {
                bool isSelectedYear = CallYearSelectWindow(this);
                if (!isSelectedYear)
                {
                    this.Close();
                    return false;
                }
            }

            //MenuItem
            this.MenuItemAttendanceSetting.Visibility = System.Windows.Visibility.Visible;
            // The attendance layout shows the attendance, year and subject menu items and
            // collapses the folder, exam and test creation items.
            this.MenuItemAttendanceFillterSetting.Visibility = System.Windows.Visibility.Visible;
            this.MenuItemCreateSubjectFromExcel.Visibility = System.Windows.Visibility.Visible;

            this.MenuItemCreateFolder.Visibility = System.Windows.Visibility.Collapsed;
            this.MenuItemCreateExam.Visibility = System.Windows.Visibility.Collapsed;
            this.MenuItemCreateTest.Visibility = System.Windows.Visibility.Collapsed;
            this.MenuItemCreateCombineTest.Visibility = System.Windows.Visibility.Collapsed;
            this.MenuItemChangeYear.Visibility = System.Windows.Visibility.Visible;
            this.MenuItemCreateSubject.Visibility = System.Windows.Visibility.Visible;

            Definition.ScannedDataEntity.CheckCreateTeble(settingConnectionString, Core.BaseDAO.DBType.SQLite);
            return true;
        }

        /// <summary>
        /// Starts from Components\MarkKunSetting.xml beside the executable. A MarkKunSetting.xml
        /// found in the custom setting directory takes precedence, and the chosen path is kept in
        /// markKunSettingFilePath.
        /// </summary>
        private void updateMarkKunSetting()
        {
            string exeFolderPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            markKunSettingFilePath = System.IO.Path.Combine(exeFolderPath, "Components", "MarkKunSetting.xml");

            if (CustomSettingIF.CustomSettingDirectory.ExistsCustomSettingDirectoryPath())
            {
                var file = System.IO.Path.Combine(CustomSettingIF.CustomSettingDirectory.GetCustomSettingDirectoryPath(), "MarkKunSetting.xml");
                if (System.IO.File.Exists(file))
                {
                    markKunSettingFilePath = file;
                }
            }

            markKunSetting = new MarkKunSetting(markKunSettingFilePath);
        }

        /// <summary>
        /// Swaps the button panel for the newly selected tree node. Subject and test nodes share
        /// the test buttons. A null selection falls back to the folder buttons with the info text
        /// cleared. Any other node type leaves the panel empty.
        /// </summary>
        protected virtual void SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.stackPanel.Children.Clear();
            TestData test = (TestData)e.NewValue;
            if (test != null)
            {
                switch (test.testType)
                {
                    case TestData.EnumTestType.topFolder:
                    case TestData.EnumTestType.folder:
                        this.stackPanel.Children.Add(this.ucFolder);
                        if (this.ucMainPanel_P != null)
                        {
                            this.ucMainPanel_P.tbxTestInfo.Text = "";
                        }
                        break;
                    case TestData.EnumTestType.subject:
                    case TestData.EnumTestType.test:
                        this.stackPanel.Children.Add(this.ucTest);
                        SetStatusOfTest(test);
                        break;
                    case TestData.EnumTestType.exam:
                        this.stackPanel.Children.Add(this.ucExam);
                        SetStatusOfExam(test);
                        break;
                    case TestData.EnumTestType.questionnaire:
                        this.stackPanel.Children.Add(this.ucQuestionnaire);
                        SetStatusOfQuestionnaire(test);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                this.stackPanel.Children.Add(this.ucFolder);
                if (this.ucMainPanel_P != null)
                {
                    this.ucMainPanel_P.tbxTestInfo.Text = "";
                }
            }
        }

        /// <summary>
        /// Gathers the sheet types used by the exam's child tests, maps each one to its subject
        /// type, and passes the result on to MainModel.SetStatusOfExam.
        /// </summary>
        protected virtual void SetStatusOfExam(TestData exam)
        {
            //各テストの情報を読出し、チェック内容のマージンをここで行う
            List<string> _sheetTypes = new List<string>();
            foreach (TestData test in exam.children)
            {
                string usesSheetType = dataunitEntity.GetOptionValue2(test.id, "sheetType");
                using (MultiSheetType_Reading msrobj = new MultiSheetType_Reading())
                {
                    string[] types = msrobj.GetSheetTypes(usesSheetType);
                    // A child's expanded types are added unless its stored sheetType string is
                    // already in the list. For example, two children that both store "X", which
                    // expands to ["X"], contribute "X" only once.
                    if (_sheetTypes.Contains(usesSheetType) == false)
                    {
                        _sheetTypes.AddRange(types);
                    }
                }
            }
            if (kamokuTypesDt == null)
            {
                using (CommonXDAO.SheetInfoDAO sheetInfoDAO = new CommonXDAO.SheetInfoDAO(sheetInfoConnectionString, BaseDAO.DBType.SQLite))
                {
                    kamokuTypesDt = sheetInfoDAO.GetKamokuTypes();
                }
            }

            // This array runs parallel to _sheetTypes. An entry with no matching row stays null
            // rather than empty: for sheet types [X, Y] where only X has a row, the result is
            // [value, null].
            string[] _kamokuTypes = new string[_sheetTypes.Count];
            var allRows = kamokuTypesDt.AsEnumerable();
            for (int i = 0; i < _sheetTypes.Count; ++i)
            {
                string usesSheetType = _sheetTypes[i];
                // When several rows share a type, only the first match is used.
                string metterKamokuType = allRows.Where(r => r["type"].ToString() == usesSheetType).Select(r => r["optionValue"].ToString()).FirstOrDefault() ?? ""; // 複数候補があった場合は最初のものをとっておく
                if (metterKamokuType.Length > 0)
                {
                    _kamokuTypes[i] = metterKamokuType;
                }
            }

            // The status is written only when the tree layout's panel exists, so selecting an exam
            // does nothing in the attendance layout.
            if (ucMainPanel_P != null)
            {
                MarkKun3.MainModel.SetStatusOfExam(exam, this.settingConnectionString, dataunitEntity, ref this.ucMainPanel_P.tbxTestInfo, ref this.ucExam, _kamokuTypes, markKunSetting);
            }
        }

        /// <summary>
        /// Test and subject nodes write their status into the tree panel's info box, so
        /// ucMainPanel_P must exist. Coursework nodes instead update ucWork using the number of
        /// selected work rows, and then enable the work table's context menu from the result.
        /// </summary>
        protected virtual void SetStatusOfTest(TestData test)
        {
            if (test.testType == TestData.EnumTestType.test || test.testType == TestData.EnumTestType.subject)
            {
                System.Windows.Controls.TextBox tbx = ucMainPanel_P.tbxTestInfo;
                MainModel.SetStatusOfTest(test, settingConnectionString, dataunitEntity, ref tbx, ref ucTest, markKunSetting, getIsUsedAnswerSetting(test));

            }
            else if (test.testType == TestData.EnumTestType.att_coursework)
            {
                MainModel.SetStatusOfWork(test, settingConnectionString, dataunitEntity, ref ucWork, getIsUsedAnswerSetting(test), this, ucWorkTable.dgWork.SelectedItems.Count);
                ucWorkTable.setIsEnabledContextMenu(ucWork);
            }

        }

        /// <summary>
        /// Writes into the tree panel's info box, so ucMainPanel_P must already exist. A null panel
        /// raises NullReferenceException.
        /// </summary>
        protected virtual void SetStatusOfQuestionnaire(TestData test)
        {
            System.Windows.Controls.TextBox tbx = ucMainPanel_P.tbxTestInfo;
            MainModel.SetStatusOfQuestionnaire(test, settingConnectionString, dataunitEntity, ref tbx, ref ucQuestionnaire, markKunSetting, getIsUsedAnswerSetting(test));


        }

    }
}
