/*
 * Backs a WPF dialog for creating or editing a test or questionnaire record held in a DataSet with
 * a key table and an option table of name/value rows. The constructor stores the passed entity,
 * data and flags. It builds custom-property controls and reads option rows to tell a Prideren test
 * edit from a frame-less sheet edit. Window_Loaded then runs a fixed sequence. It builds the
 * sheet-type table, fills controls from the setting XML in SetControl, calls the data-setting
 * methods, and creates the sheet-type history last, because that step reads customizeSheetList,
 * which SetControl fills. Option rows, the PP license check and the configured display name
 * together decide which panels are visible.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using CommonSettingIF;
using Core;
using Definition;

namespace MarkKun3
{
    #region TestWindow

    public partial class TestWindow : Window {
        /// <summary>
        /// Set true in the constructor when the option table has an "isUsed_FrameLessSheet" row
        /// with a non-empty value; setFrameLessInfomation is called at the same moment.
        /// </summary>
        private bool isFrameLessEdit;
        // 入力中データの保持用メンバ変数
        private Enums.FrameLessSheetSize frameLessSheetSize; //フリー様式：用紙サイズ
        /// <summary>
        /// The constructor sets this to SingleSide, and the size to A4, only when no
        /// "isUsed_FrameLessSheet" row exists at all; a row with an empty value leaves both fields
        /// unset.
        /// </summary>
        private Enums.FrameLessSheetSide frameLessSheetSide; //フリー様式：用紙の面
        private string[] frameLess_minDigitList;
        private string[] frameLess_maxDigitList;
        /// <summary>
        /// Window_Loaded allocates this with three empty entries before SetControl runs.
        /// </summary>
        private string[] frameLess_defaultDigitList;
        /// <summary>
        /// The constructor sets this true when the PP license is present and isFrameLess was passed
        /// in.
        /// </summary>
        private bool oldTestType;
        /// <summary>
        /// Starts false in the constructor.
        /// </summary>
        private bool changedSheetType;
        private string[] nowNumberDigitList;
        /// <summary>
        /// Filled in SetControl by splitting the gradeClassNumber node's comma-separated
        /// attributes; entry i of the name, min, max and default lists describes the same field.
        /// </summary>
        private string[] gradeClassNumber_nameList; //学年組番号用：スプレッドシート書き込み用文字列一覧
        private string[] gradeClassNumber_minDigitList; //学年組番号用：スプレッドシートに書き込む文字の最小桁数一覧
        private string[] gradeClassNumber_maxDigitList; //学年組番号用：スプレッドシートに書き込む文字の最大桁数一覧
        private string[] gradeClassNumber_defaultDigitList; //学年組番号用：スプレッドシートに書き込む文字の既定桁数一覧
        /// <summary>
        /// Split from the "number" node, although only one UcNumber is built for that node, from
        /// the unsplit attribute strings.
        /// </summary>
        private string[] number_nameList; //番号用：スプレッドシート書き込み用文字列一覧
        private string[] number_minDigitList; //番号用：スプレッドシートに書き込む文字の最小桁数一覧
        private string[] number_maxDigitList; //番号用：スプレッドシートに書き込む文字の最大桁数一覧
        private string[] number_defaultDigitList; //番号用：スプレッドシートに書き込む文字の既定桁数一覧
        /// <summary>
        /// Split from the "customize" node; these hold values even when the node's digit settings
        /// are not visible.
        /// </summary>
        private string[] customizeNumber_nameList; //カスタマイズ番号用：スプレッドシート書き込み用文字列一覧
        private string[] customizeNumber_minDigitList; //カスタマイズ番号用：スプレッドシートに書き込む文字の最小桁数一覧
        private string[] customizeNumber_maxDigitList; //カスタマイズ番号用：スプレッドシートに書き込む文字の最大桁数一覧
        private string[] customizeNumber_defaultDigitList; //カスタマイズ番号用：スプレッドシートに書き込む文字の既定桁数一覧
        /// <summary>
        /// Window_Loaded allocates prideren_defaultDigitList with three empty entries.
        /// </summary>
        private string[] prideren_minDigitList; //明治図書用：スプレッドシートに書き込む文字の最小桁数一覧
        private string[] prideren_maxDigitList; //明治図書用：スプレッドシートに書き込む文字の最大桁数一覧
        private string[] prideren_defaultDigitList; //明治図書用：スプレッドシートに書き込む文字の既定桁数一覧
        /// <summary>
        /// Supplies the table and column names used to read dataunitDs, and the connection string
        /// for the distributed scoring check.
        /// </summary>
        private DataunitEntity dataunitEntity;
        /// <summary>
        /// An empty key table means a new record; option rows are looked up by name throughout the
        /// constructor and Window_Loaded.
        /// </summary>
        public DataSet dataunitDs;
        /// <summary>
        /// When above 0, createSheetTypeHistory looks up the parent's DataunitType to pick the
        /// SheetTypeHistory constructor.
        /// </summary>
        private long parentID;
        private TestData.EnumTestType testType;
        /// <summary>
        /// The three UcNumber lists are created in Window_Loaded just before SetControl, which
        /// appends to them.
        /// </summary>
        private List<UcNumber> ucNumberList;
        private List<UcNumber> ucGradeClassNumberList;
        private List<UcNumber> ucCustomizeNumberList;
        /// <summary>
        /// Rows offered in cmbSheetType; Window_Loaded maps a row to a combo position with
        /// Rows.IndexOf, so row order and combo order must match.
        /// </summary>
        private DataTable sheetDt;
        /// <summary>
        /// Shares sheetDt's schema through Clone and receives only rows whose type contains
        /// "SN-PFL".
        /// </summary>
        private DataTable frameLessSheetDt;
        /// <summary>
        /// Sheet types from customize numberType nodes under sheetInfo; rows of these types survive
        /// the visible="false" removals in SetControl, and the list is passed to SheetTypeHistory
        /// for type1 parents.
        /// </summary>
        private List<string> customizeSheetList;

        //MarkKunSettingはここで受け取る。
        //スプレッドシートに書き込む文字列形式・設定できる桁数をmarkkun.xml の設定から決めるため
        private MarkKunSetting markKunSetting;

        /// <summary>
        /// フリー様式かどうか
        /// </summary>
        private bool isFrameLess;

        private string sheetInfoConnectionString;
        private string customSheetDirectoryPath;
        private string readSettingConnectionString;
        private string name;
        /// <summary>
        /// SetControl reads this from //setting/defaultSheetType; Window_Loaded then selects the
        /// matching row or imports it from the free format sheets.
        /// </summary>
        private string sheetType;
        private string settingXmlFilePath;

        /// <summary>
        /// カスタムプロパティを管理するクラスのインスタンス
        /// </summary>
        private CustomDataunitProperty.Manager customDataunitPropertyManager;

        /// <summary>
        /// Created in Window_Loaded after SetControl; when its table has no rows, cbxSheetHistory
        /// is disabled.
        /// </summary>
        private SheetTypeHistory sheetTypeHistory;

        /// <summary>
        /// 管理番号変換機
        /// </summary>
        private MarkKun3.NumberConverter convertNumber;
        /// <summary>
        /// Three flags taken from the numberConvertButton attribute: index 0 for number, 1 for
        /// gradeClassNumber, 2 for customize.
        /// </summary>
        private bool[] numberConvertsetting;

        // 科目コマンボボックスで選択されている科目
        string selectKamoku;
        /// <summary>
        /// Readable by callers, but only assignable inside this class.
        /// </summary>
        public bool isCreateGoogleClassroomSetting { get; private set; }
        public string mem_googleClassroomCourseName { get; private set; }
        public string mem_googleClassroomCourseWork { get; private set; }
        private string KamokuErrorName = "解答科目";
        private string Kamokus;
        private WrapPanel tmpWPanel_customs;

        // 明治図書が有効かどうか
        private bool isPrideren;
        // 明治図書テストの編集をしているかどうか
        private bool isPriderenTestEdit;
        // 合算テストかどうか
        private bool isCombineTest;
        GCR_SettingClassWindow GCR_SettingClassWindow;
        string courseIdStr = "";
        private bool isCheckcUsedNameList_GoogleClassroom;

        private string prideren_Subject;
        private bool disposed;
        private bool hasUserHandle;
        private NorderoSetting NorderoSetting;

        /// <summary>
        /// Stores its arguments and sets the initial visibility of the sheet-type and Prideren
        /// controls. InitializeComponent must run first, because later steps touch named XAML
        /// controls such as stackPanelCustomProperties, rbtnA4 and gbxSheetType.
        /// </summary>
        public TestWindow(DataunitEntity _dataunitEntity, DataSet _dataunitDs, long _parentID, TestData.EnumTestType _testType, string _sheetInfoConnectionString, string _customSheetDirectoryPath, string _settingXmlFilePath, MarkKunSetting markKunSetting, string readSettingConnectionString, bool isFrameLess, bool isPrideren, bool isCombineTest) {
            InitializeComponent();

            dataunitEntity = _dataunitEntity;
            dataunitDs = _dataunitDs;
            parentID = _parentID;
            testType = _testType;
            sheetInfoConnectionString = _sheetInfoConnectionString;
            customSheetDirectoryPath = _customSheetDirectoryPath;
            settingXmlFilePath = _settingXmlFilePath;
            this.markKunSetting = markKunSetting;
            this.isFrameLess = isFrameLess;
            string tID = "";
            changedSheetType = false;
            this.readSettingConnectionString = readSettingConnectionString;
            this.isPrideren = isPrideren;
            this.isCombineTest = isCombineTest;

            // A new record has no key row, so ID "0" is used; an existing row whose ID is DBNull
            // or empty gives "" from ToString and also falls back to "0", so long.Parse below gets
            // a number.
            if(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count < 1)
            {
                tID = "0";
            }
            else
            {
                tID = dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString();
                if(tID==null || tID.Length==0)
                {
                    tID = "0";
                }
            }
            // Custom property definitions are read from the "report" subfolder of the custom
            // setting directory.
            string customSettingFilesPath = System.IO.Path.Combine(CustomSettingIF.CustomSettingDirectory.GetCustomSettingDirectoryPath(), "report");
            this.customDataunitPropertyManager = new CustomDataunitProperty.Manager(CustomDataunitProperty.Manager.CustomPropertyMode.test, long.Parse(tID), parentID, dataunitEntity, customSettingFilesPath);

            // カスタムプロパティが定義されていれば
            if (this.customDataunitPropertyManager.ExistsCustomProperties)
            {
                // One control per property name is added in PropertyNameList order; the result of
                // GetControl is cast to UIElement, so any other object type throws
                // InvalidCastException here.
                foreach (string name in this.customDataunitPropertyManager.PropertyNameList)
                {
                    this.stackPanelCustomProperties.Children.Add((System.Windows.UIElement)this.customDataunitPropertyManager.GetControl(name));
                }
            }
            // Without the PP license, the sheet-type group is hidden, and none of the Prideren or
            // frame-less option rows are read.
            if (DigiRakuCore.LicenseForPP.IsLicenseForPP())
            {
                if (isFrameLess)
                {
                    oldTestType = true;
                }
                // 明治図書テスト
                if (isPrideren)
                {
                    // The panel appears only for a Prideren setup that is neither a questionnaire
                    // nor a combine test; Window_Loaded applies the same three checks again.
                    if (testType != TestData.EnumTestType.questionnaire)
                    {
                        if (!isCombineTest)
                        {
                            stpPrideren.Visibility = Visibility.Visible;
                        }
                    }
                }
                // 明治図書テスト
                DataRow[] dRs_Prideren = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(
                   (r) => { return r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "isPriderenTest"; }).ToArray();
                // 明治図書テストの編集をしている場合
                if (dRs_Prideren.Length > 0)
                {
                    // Only the presence of an "isPriderenTest" row is tested, not its value, and
                    // in that case the frame-less option is not looked at.
                    setNorderoControlsForEdit();
                    isPriderenTestEdit = true;
                }
                else
                {
                    // フリー様式テスト
                    DataRow[] dRs = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(
                        (r) => { return r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "isUsed_FrameLessSheet"; }).ToArray();
                    // Three outcomes: a non-empty value means a frame-less edit; an empty value
                    // changes nothing; a missing row sets the A4 single-side defaults and checks
                    // their radio buttons.
                    if (dRs.Length > 0)
                    {
                        if (!string.IsNullOrEmpty(dRs[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString()))
                        {
                            isFrameLessEdit = true;
                            setFrameLessInfomation();
                        }
                    }else
                    {
                        frameLessSheetSize = Enums.FrameLessSheetSize.A4;
                        frameLessSheetSide = Enums.FrameLessSheetSide.SingleSide;
                        rbtnA4.IsChecked = true;
                        rbtnSingleSide.IsChecked = true;
                    }
                }
            }
            else
            {
                gbxSheetType.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The call order matters: CreateSheerDataTable must fill sheetDt before SetControl binds
        /// it and removes rows from it; the UcNumber lists and digit arrays must exist before
        /// SetControl appends to them; createSheetTypeHistory needs the customizeSheetList that
        /// SetControl builds.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Any exception from sizing, such as the main window having no presentation source
            // yet, is caught so loading goes on with the XAML height limit.
            try { setWindowMaxHeight(); } catch { }
            //テスト作成中にシート数が変わることはないので、呼び出し直後に変数を作成
            CreateSheerDataTable();
            tbxTestName.MaxLength = DataunitEntity.dataunitName_MaxLength;
            this.ucNumberList = new List<UcNumber>();
            this.ucGradeClassNumberList = new List<UcNumber>();
            this.ucCustomizeNumberList = new List<UcNumber>();
            this.frameLess_defaultDigitList = new string[3];
            this.prideren_defaultDigitList = new string[3];
            SetControl();
            SetTestData();
            SetParentData();
            SetEnabledControl();
            CheckNumberConvert();
            createSheetTypeHistory();
            if (sheetTypeHistory.SheetTypeHistoryDt.Rows.Count == 0) {
                this.cbxSheetHistory.IsEnabled = false;
            }

            tbxTestName.Focus();

            if (sheetType != null && sheetType.Length > 0) {
                // Single quotes are doubled so the DataTable.Select filter stays valid; for
                // example, a type O'X becomes the filter type = 'O''X'.
                DataRow[] dr = this.sheetDt.Select("type = '" + sheetType.Replace("'", "''") + "'");
                if (dr.Length == 0) {
                    // The configured sheet type was not kept in sheetDt, for example because a
                    // filter in CreateSheerDataTable dropped it, so it is searched for among the
                    // free format sheets. Only columns that exist in both tables are copied, and
                    // the new row, being last, is selected by index. With no match, SetControl's
                    // initial selection of index 0 stays.
                    DataRow[] drWK = SelectScannedDataIF.GetFreeFormatSheets();
                    foreach (DataRow row in drWK) {
                        if (row["type"].ToString() == sheetType.ToString()) {
                            DataRow newRow = sheetDt.NewRow();

                            foreach (DataColumn col in this.sheetDt.Columns) {
                                if (row.Table.Columns.Contains(col.ColumnName)) {
                                    newRow[col.ColumnName] = row[col.ColumnName];
                                }
                            }

                            this.sheetDt.Rows.Add(newRow);

                            cmbSheetType.SelectedIndex = this.sheetDt.Rows.Count - 1;
                            break;
                        }
                    }
                } else {
                    // Row position and combo index are the same, because the combo is bound to
                    // this table.
                    int id = this.sheetDt.Rows.IndexOf(dr[0]);
                    this.cmbSheetType.SelectedIndex = id;
                }
            }

            setKamokuDbx(sheetType);
            SelectKamoku();

            // デジらく採点でのみ表示する
            if (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点" ||
                Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2" ||
                Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版"
                ) {
                if (testType == TestData.EnumTestType.test) {
                    
                    // This checkbox is built in code and stays hidden; its checked state still
                    // mirrors the HideNamePart option of an existing test.
                    System.Windows.Controls.CheckBox chkHideName = new System.Windows.Controls.CheckBox();
                    chkHideName.Name = "chkHideNamePart";
                    chkHideName.Content = "サブ採点者に氏名を隠す";
                    chkHideName.IsChecked = false;
                    chkHideName.Visibility = System.Windows.Visibility.Hidden;
                    this.stackPanelDigitalScoring.Children.Add(chkHideName);

                    bool newNotReadAloudTest = false;
                    // A new record has no option rows to read, so the checkbox stays unchecked.
                    if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count == 0) {
                        newNotReadAloudTest = true;
                    }
                    if (!newNotReadAloudTest) {
                        // The && short-circuits, so Convert.ToBoolean runs only on HideNamePart
                        // rows; a value such as "True" converts, while text that is not a boolean
                        // throws FormatException.
                        bool bHidePart = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(
                            (r) => { return r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "HideNamePart" && System.Convert.ToBoolean(r[DataunitEntity.GetColumnName_OptionTable_OptionValue()]) == true; }).Any();
                        if (bHidePart) {
                            chkHideName.IsChecked = true;
                        }
                    }
                }

                this.chkVisibleStudentInfo.Visibility = System.Windows.Visibility.Visible;
                // An existing record is checked only when a VisibleStudentInfo option row is true.
                // A new record takes its default from the all-user or user config, with false when
                // the key is absent.
                if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0) {
                    bool bVisible = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(
                        (r) => { return r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "VisibleStudentInfo" && System.Convert.ToBoolean(r[DataunitEntity.GetColumnName_OptionTable_OptionValue()]) == true; }).Any();
                    if (bVisible) {
                        this.chkVisibleStudentInfo.IsChecked = true;
                    }
                } else {
                    this.chkVisibleStudentInfo.IsChecked = ConfigControler.GetAlluserConfigOrUserConfigValue<bool>("VisibleStudentInfo", false);
                }

                // Same pattern as VisibleStudentInfo: option row for an existing record, config
                // default for a new one.
                if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0) {
                    bool bHiddenExamineeData = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(
                        (r) => { return r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "HiddenExamineeData" && System.Convert.ToBoolean(r[DataunitEntity.GetColumnName_OptionTable_OptionValue()]) == true; }).Any();
                    if (bHiddenExamineeData) {
                        this.cbxHiddenExamineeData.IsChecked = true;
                    }
                } else {
                    this.cbxHiddenExamineeData.IsChecked = ConfigControler.GetAlluserConfigOrUserConfigValue<bool>("HiddenExamineeData", false);
                }

                if (DigiRakuCore.LicenseForPP.IsLicenseForPP()) {
                    // A new test may still choose distributed scoring, so the group is shown
                    // enabled.
                    if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count == 0) {
                        this.gbxUseDistributedScoring.Visibility = System.Windows.Visibility.Visible;
                    } else {
                        long testID = long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
                        Nullable<bool> useDistributedScoringFlag = DigitalScoring.DigitalScoringIF.CheckUseDistributedScoring(this.dataunitEntity.ConnectionString, testID);
                        // The not-used state combined with the Prideren choice is also hidden,
                        // because distributed scoring does not apply to Prideren tests.
                        if (!useDistributedScoringFlag.HasValue || (useDistributedScoringFlag == false && this.rbtnUsePriderenTest.IsChecked == true)) {
                            this.gbxUseDistributedScoring.Visibility = System.Windows.Visibility.Hidden;
                        } else {
                            // The stored choice of an existing test is checked and the group
                            // disabled, so the choice shows but cannot be changed.
                            this.gbxUseDistributedScoring.Visibility = System.Windows.Visibility.Visible;
                            if (useDistributedScoringFlag.Value) {
                                this.rbtUseDistributedScoring_Use.IsChecked = true;
                            } else {
                                this.rbtUseDistributedScoring_NotUse.IsChecked = true;
                            }
                            this.gbxUseDistributedScoring.IsEnabled = false;
                        }
                    }
                } else {
                    gbxUseDistributedScoring.Visibility = System.Windows.Visibility.Hidden;
                }
            }

            // Setting IsChecked in code does not raise Click, so the handler is called directly,
            // with null sender and args, to apply the questionnaire layout.
            if (testType == TestData.EnumTestType.questionnaire) {
                pnlGoogleClassroomSetting.Visibility = Visibility.Hidden;
                rbtnSheetType.IsChecked = true;
                rbtnSheetType_Click(null, null);
            }
            if (isPrideren) {
                if (testType != TestData.EnumTestType.questionnaire) {
                    if (!isCombineTest) {
                        stpPrideren.Visibility = Visibility.Visible;

                        // 編集時、初期表示
                        if (stpPrideren.IsEnabled) {
                            // The initial Prideren choice comes from the user config key
                            // IsCheckedUsePriderenTest, defaulting to "False". bool.Parse throws
                            // on any other text. Each click handler is called directly, because
                            // setting IsChecked does not raise Click.
                            if (bool.Parse(ConfigControler.GetUserConfigValue("IsCheckedUsePriderenTest", "False"))) {
                                rbtnUsePriderenTest.IsChecked = true;
                                rbtnUsePriderenTest_Click(null, null);
                            } else {
                                rbtnNotUsePriderenTest.IsChecked = true;
                                rbtnNotUsePriderenTest_Click(null, null);
                            }
                        }

                        // Choosing the Prideren test hides distributed scoring again, even if
                        // the license branch above showed it.
                        if (rbtnUsePriderenTest.IsChecked == true) {
                            this.gbxUseDistributedScoring.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }
                }
            }
            // Runs after every other visibility decision, so a combine test always hides these
            // three panels, whatever the license or option rows set.
            if (isCombineTest) {
                this.pnlGoogleClassroomSetting.Visibility = System.Windows.Visibility.Hidden;
                this.chkVisibleStudentInfo.Visibility = System.Windows.Visibility.Hidden;
                this.gbxUseDistributedScoring.Visibility = System.Windows.Visibility.Hidden;
            }
            // Set as the last step, after all programmatic IsChecked changes and direct handler
            // calls above.
            this.hasUserHandle = true;
        }

        /// <summary>
        /// Caps this window's height at the working area of the screen holding the main window, in
        /// device-independent units, minus 20. For example, a 1040-pixel working area at 150%
        /// scaling (M22 = 1.5) gives 693.3, so MaxHeight becomes 673.3.
        /// </summary>
        private void setWindowMaxHeight() {
            Window mainWindow = Application.Current.MainWindow;
            var source = System.Windows.PresentationSource.FromVisual(mainWindow);
            var matrix = source.CompositionTarget.TransformToDevice;
            double dpiScale = matrix.M22;//device-independent units (1/96 inch) to pixels

            System.IntPtr hWnd = new WindowInteropHelper(mainWindow).Handle;
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(hWnd);
            double screenHeight = screen.WorkingArea.Height / dpiScale;
            this.MaxHeight = screenHeight - 20;
        }

        /// <summary>
        /// Only a type1 parent passes the parent's number type and customizeSheetList to
        /// SheetTypeHistory; every other parent type, and a parentID of 0 or less, uses the
        /// three-argument constructor.
        /// </summary>
        private void createSheetTypeHistory() {
            if (parentID > 0) {
                DataunitType parentDataunitType = dataunitEntity.GetDataunitType(parentID);
                switch (parentDataunitType) {
                    case DataunitType.type1:
                        this.sheetTypeHistory = new SheetTypeHistory(sheetInfoConnectionString, customSheetDirectoryPath, Core.BaseDAO.DBType.SQLite, getParentNumberType(), customizeSheetList);
                        break;

                    case DataunitType.type0:
                        this.sheetTypeHistory = new SheetTypeHistory(sheetInfoConnectionString, customSheetDirectoryPath, Core.BaseDAO.DBType.SQLite);
                        break;

                    case DataunitType.type_minus1:
                        this.sheetTypeHistory = new SheetTypeHistory(sheetInfoConnectionString, customSheetDirectoryPath, Core.BaseDAO.DBType.SQLite);
                        break;

                    default:
                        this.sheetTypeHistory = new SheetTypeHistory(sheetInfoConnectionString, customSheetDirectoryPath, Core.BaseDAO.DBType.SQLite);
                        break;
                }
            } else {
                this.sheetTypeHistory = new SheetTypeHistory(sheetInfoConnectionString, customSheetDirectoryPath, Core.BaseDAO.DBType.SQLite);
            }
        }

        /// <summary>
        /// Fills sheetDt with the sheets offered for this test type and frameLessSheetDt with the
        /// frame-less sheets, both on the same nine-column schema.
        /// </summary>
        private void CreateSheerDataTable() {
            Enums.SHEET_APP seet_app = getSheetApp();
            DataRow[] dRs = SelectScannedDataIF.GetCustomSheetsAndUseSheets(sheetInfoConnectionString, customSheetDirectoryPath, Core.BaseDAO.DBType.SQLite, seet_app);
            this.sheetDt = new DataTable();
            this.sheetDt.Columns.Add("ID", typeof(long));
            this.sheetDt.Columns.Add("type", typeof(string));
            this.sheetDt.Columns.Add("model", typeof(string));
            this.sheetDt.Columns.Add("class", typeof(string));
            this.sheetDt.Columns.Add("sheetPageCount", typeof(long));
            this.sheetDt.Columns.Add("sheetSideCount", typeof(long));
            this.sheetDt.Columns.Add("markGroupType", typeof(long));
            this.sheetDt.Columns.Add("markGroupType_scoring", typeof(long));
            this.sheetDt.Columns.Add("kamokuType", typeof(string));
            this.frameLessSheetDt = this.sheetDt.Clone();
            // ここから該当が有る場合はそれぞれの情報を作る
            string type = "";
            // A row goes to sheetDt unless it is SN-0432F, SN-0431L or SN-0431R for a subject,
            // SN-0431 for a test, or contains SN-PFL. Only SN-PFL rows go to frameLessSheetDt; the
            // other excluded rows are dropped. For example, SN-0431 is kept for a subject but
            // dropped for a test.
            foreach (var row in dRs) {
                type = row["type"].ToString();
                if (type != "SN-0432F") {
                    if (!(this.testType == TestData.EnumTestType.subject && (type == "SN-0431L" || type == "SN-0431R"))) {
                        if (!(this.testType == TestData.EnumTestType.test && type == "SN-0431")) {
                            if (!type.Contains("SN-PFL")) {
                                this.sheetDt.ImportRow(row);
                                continue;
                            }
                        }
                    } 
                }

                if (type.Contains("SN-PFL")) {
                    this.frameLessSheetDt.ImportRow(row);
                }
            }
        }

        private Enums.SHEET_APP getSheetApp() {
            // The SHEET_APP config value is parsed as an int and cast to the enum; an empty or
            // non-numeric value makes int.Parse throw FormatException.
            Enums.SHEET_APP sheet_App = (Enums.SHEET_APP)int.Parse(Core.ConfigControler.GetAppConfigValue("SHEET_APP", "").ToString());
            if (sheet_App == Enums.SHEET_APP.MARKKUN3 && Definition.License.License.GetLicense().IsRegistedLicense) {
                sheet_App = Enums.SHEET_APP.MARKKUN3;
            }
            return sheet_App;
        }

        /// <summary>
        /// Reads the setting XML to pick the default sheet type, the customize sheet list and the
        /// number-field definitions, and removes sheet rows that don't fit the number layout.
        /// numberConvertsetting is reallocated on each call, while the UcNumber lists are not
        /// cleared here, so a second call appends to them again.
        /// </summary>
        private void SetControl() {
            // 管理番号変換機
            convertNumber = new NumberConverter();
            numberConvertsetting = new bool[3];

            #region 用紙タイプ情報のグループはここで設定
            this.cmbSheetType.DataContext = this.sheetDt;
            this.cmbSheetType.DisplayMemberPath = "type";
            this.cmbSheetType.SelectedValuePath = "type";
            // Index 0 is selected before the visible="false" passes below may remove rows from the
            // bound table.
            this.cmbSheetType.SelectedIndex = 0;

            using (XControler x = new XControler(this.settingXmlFilePath)) {
                string xPath = "//setting/defaultSheetType";
                XmlNode node = x.getTargetSingleNode(xPath);
                this.sheetType = node.InnerText;

                // この中にあるデータはunimarkered版を選択しているとき
                // カスタマイズされたテスト用紙を取得
                this.customizeSheetList = new List<string>();
                // Only child nodes of a numberType whose type is "customize" are collected, each
                // child's InnerText being one sheet type; other numberType nodes under sheetInfo
                // are read but add nothing.
                xPath = "//sheetInfo/numberType";
                XmlNodeList nodes = x.getSelectNodes(xPath);
                foreach (XmlNode sheetNumberType in nodes) {
                    string type = sheetNumberType.Attributes["type"].Value;
                    foreach (XmlNode n in sheetNumberType.ChildNodes) {
                        if (type == "customize") {
                            this.customizeSheetList.Add(n.InnerText);
                        }
                    }
                }

                // この中にあるデータはunimarkered版を使っていないとき
                xPath = "//numberInfo/numberType";
                XmlNodeList nodes_numberInfo = x.getSelectNodes(xPath);
                // Each numberType node must carry all eight attributes read here; a missing one
                // makes .Value throw NullReferenceException, and a numberConvertButton that isn't
                // "true" or "false" makes bool.Parse throw.
                foreach (XmlNode node_numberInfo in nodes_numberInfo) {
                    string type = node_numberInfo.Attributes["type"].Value;
                    string scanName = node_numberInfo.Attributes["name"].Value;
                    string defaultDigit = node_numberInfo.Attributes["defaultDigit"].Value;
                    string minDigit = node_numberInfo.Attributes["minDigit"].Value;
                    string maxDigit = node_numberInfo.Attributes["maxDigit"].Value;
                    string format = node_numberInfo.Attributes["format"].Value;
                    string visible = node_numberInfo.Attributes["visible"].Value;
                    string[] names = scanName.Split(',');
                    string[] defaultDigits = defaultDigit.Split(',');
                    string[] minDigits = minDigit.Split(',');
                    string[] maxDigits = maxDigit.Split(',');
                    bool settingIsEnabled = bool.Parse(node_numberInfo.Attributes["numberConvertButton"].Value);
                    switch (type) {
                        case "number":
                            // A single UcNumber is built from the whole attribute strings;
                            // rdbNumber is checked whenever a number node exists.
                            this.ucNumberList.Add(new UcNumber(scanName, double.Parse(minDigit), double.Parse(maxDigit), int.Parse(defaultDigit)));
                            numberConvertsetting[0] = settingIsEnabled;
                            rdbNumber.IsChecked = true;

                            #region 番号用紙以外のコンボボックスに入れないようにするもの
                            // numberInfoに該当するコンボボックスの情報

                            if (visible == "false") {
                                // ここはSetControlの2回目以上の呼び出しの場合に該当
                                // sheetDtがはじめに作られた値を保持して、2回目以降も値が消えてしまうことを想定したため
                                // for文でやっている

                                // cmbSheetTypeに入っている値を削除
                                for (int i = this.sheetDt.Rows.Count - 1; i >= 0 ; --i) {
                                    // This tests the number bit: any row with bit 1 set is
                                    // removed, whatever other bits it carries, unless the sheet
                                    // type is listed in customizeSheetList.
                                    if (!this.sheetDt.Rows[i].IsNull("markGroupType") && ((long)this.sheetDt.Rows[i]["markGroupType"] & 1L) == 1L) {
                                        // Worked cases: markGroupType 3 (bits 1 and 2) is removed,
                                        // 2 is kept, and customize-listed types are kept whatever
                                        // their bits.
                                        if (!customizeSheetList.Contains(this.sheetDt.Rows[i]["type"].ToString())) {
                                            this.sheetDt.Rows.Remove(this.sheetDt.Rows[i]);
                                        }
                                    } else if (this.sheetDt.Rows[i]["markGroupType"].ToString().Length == 0) {
                                        this.sheetDt.Rows.Remove(this.sheetDt.Rows[i]);
                                    }
                                }
                            }
                            #endregion

                            number_nameList = names;
                            number_minDigitList = minDigits;
                            number_maxDigitList = maxDigits;
                            number_defaultDigitList = defaultDigits;
                            break;

                        case "gradeClassNumber":
                            for (int i = 0; i < names.Length; i++) {
                                // One UcNumber per comma-separated name, using entry i of each
                                // list; a min, max or default list shorter than the name list
                                // throws IndexOutOfRangeException.
                                this.ucGradeClassNumberList.Add(new UcNumber(names[i], double.Parse(minDigits[i]), double.Parse(maxDigits[i]), int.Parse(defaultDigits[i])));
                            }

                            #region 学年組番号用紙以外のコンボボックスに入れないようにするもの
                            if (visible == "false") {
                                // ここはSetControlの2回目以上の呼び出しの場合に該当
                                // sheetDtがはじめに作られた値を保持して、2回目以降も値が消えてしまうことを想定したため
                                // for文でやっている

                                // cmbSheetTypeに入っている値を削除
                                for (int i = this.sheetDt.Rows.Count - 1; i >= 0 ; --i) {
                                    // Like the number case, this tests a single bit: any row
                                    // with bit 4 set is removed unless its type is in
                                    // customizeSheetList. For example, markGroupType 5 (bits 1 and
                                    // 4) is removed here.
                                    if (!this.sheetDt.Rows[i].IsNull("markGroupType") && ((long)this.sheetDt.Rows[i]["markGroupType"] & 4L) == 4L) {
                                        if (!customizeSheetList.Contains(this.sheetDt.Rows[i]["type"].ToString())) {
                                            this.sheetDt.Rows.Remove(this.sheetDt.Rows[i]);
                                        }
                                    } else if (this.sheetDt.Rows[i]["markGroupType"].ToString().Length == 0) {
                                        this.sheetDt.Rows.Remove(this.sheetDt.Rows[i]);
                                    }
                                }
                            }
                            #endregion

                            numberConvertsetting[1] = settingIsEnabled;
                            gradeClassNumber_nameList = names;
                            gradeClassNumber_minDigitList = minDigits;
                            gradeClassNumber_maxDigitList = maxDigits;
                            gradeClassNumber_defaultDigitList = defaultDigits;
                            break;

                        case "customize":
                            for (int i = 0; i < names.Length; i++) {
                                // The check is on the same node for every name, so all customize
                                // fields either get digit ranges or are built from the name alone.
                                if (ExamWindow.DigitSettingVisible(node_numberInfo)) {
                                    this.ucCustomizeNumberList.Add(new UcNumber(names[i], double.Parse(minDigits[i]), double.Parse(maxDigits[i]), int.Parse(defaultDigits[i])));
                                } else {
                                    this.ucCustomizeNumberList.Add(new UcNumber(names[i]));
                                }
                            }
                            numberConvertsetting[2] = settingIsEnabled;
                            customizeNumber_nameList = names;
                            customizeNumber_minDigitList = minDigits;
                            customizeNumber_maxDigitList = maxDigits;
                            customizeNumber_defaultDigitList = defaultDigits;
                            break;
                        default:
                            // numberType nodes with any other type attribute are skipped without
                            // error.
                            break; // ここにはファイルがもんだいだったとき
                    }
                }
            }
            #endregion

            #region テスト名
            // A combine test always gets a fixed name; otherwise the name comes from
            // markKunSetting, with the questionnaire text only for questionnaires.
            if (this.isCombineTest) {
                name = "採点結果合算用テスト";
            } else {
                switch (testType) {
                    case TestData.EnumTestType.subject://教科書
                        name = markKunSetting.textTestNameT;
                        // Subject and questionnaire each show a red note that the type can't be
                        // changed after creation; a questionnaire also swaps the window icon and
                        // hides the frame-less option.
                        this.run2Red.Text = "（※テスト作成後に変更はできません。）";
                        break;

                    case TestData.EnumTestType.questionnaire://アンケート
                        name = markKunSetting.textQuestionnaireNameQ;
                        this.Icon = Core.ImageControler.BitmapToBitmapSource(Properties.Resources.Enquete);
                        this.run2Red.Text = "（※アンケート作成後に変更はできません。）";
                        this.rbtnAFrameLessType.Visibility = System.Windows.Visibility.Hidden;
                        break;

                    default://テスト
                        //名称の変更
                        name = markKunSetting.textTestNameT;
                        break;
                }
            }
            #endregion
        }
    }
    #endregion
}
