/*
 * Runs a WPF dialog that creates or edits one lecture record: its name, start date, answer-sheet
 * type, numbering scheme with digit counts, and any custom properties. Window_Loaded fills the
 * fields in a fixed order. First it builds the sheet-type table, then reads the numbering layout
 * from the settings XML, then applies saved options or user-config defaults. After that it lets a
 * parent record narrow the sheet list and lock the numbering, and it disables editing when the
 * record's sheet type may no longer change. The three radio buttons decide which list of UcNumber
 * controls is shown and saved. btnOK_Click validates the form, writes the option rows through
 * DataunitManager, and saves the number-conversion settings and the sheet-type history.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Text.RegularExpressions;
using Core;
using static MarkKun3.TestData;
using Definition;
using CommonSettingIF;
using DataunitIF;
using MarkKun3.CustomDataunitProperty;
using DBType = Core.BaseDAO.DBType;

namespace MarkKun3
{
    /// <summary>
    /// WorkWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class WorkWindow : Window
    {
        /// <summary>
        /// Record accessor shared by every load and save step; btnOK_Click passes it by ref to
        /// AddDataunit and EditDataunit.
        /// </summary>
        private DataunitEntity dataunitEntity;
        /// <summary>
        /// Key table plus option table for the record. An empty key table means a new record is
        /// being created and a filled one means an existing record is being edited, and most
        /// methods branch on that row count.
        /// </summary>
        public DataSet dataunitDs;
        /// <summary>
        /// ID of the parent record. Values above zero make createSheetTypeHistory ask for the
        /// parent's type, and SetParentData reads the parent's numbering option rows from it.
        /// </summary>
        private long parentID;
        private long yearID;
        private EnumTestType testType;
        /// <summary>
        /// Holds one UcNumber for the plain number type; code everywhere reads only element 0.
        /// </summary>
        private List<UcNumber> ucNumberList;
        /// <summary>
        /// Digit controls for the grade-class numbering, one per comma-separated name in the
        /// settings XML; their values are saved joined with '|'.
        /// </summary>
        private List<UcNumber> ucGradeClassNumberList;
        /// <summary>
        /// Digit controls for the free numbering, built and saved the same way as
        /// ucGradeClassNumberList.
        /// </summary>
        private List<UcNumber> ucCustomizeNumberList;
        private DataTable sheetDt;     //コンボボックスに表示するシート型番一覧
        /// <summary>
        /// Copy of sheetDt taken before hidden rows are removed. GetSheetTypesAddTrimnSheet looks
        /// rows up here, so it also finds types that are not offered in the combo box.
        /// </summary>
        private DataTable baseSheetDt;
        private List<string> customizeSheetList;   //自由設定シート一覧

        private string sheetInfoConnectionString;
        private string customSheetDirectoryPath;
        /// <summary>
        /// Word used in validation messages; SetControl sets it to the same text for every test
        /// type.
        /// </summary>
        private string name;
        /// <summary>
        /// Sheet type to preselect at load. It comes first from the XML default, then from a saved
        /// "sheetType" option or the "SheetType" user setting.
        /// </summary>
        private string sheetType;
        private string settingXmlFilePath;

        /// <summary>
        /// Builds the custom-property controls and moves their values between the option rows and
        /// the UI.
        /// </summary>
        private Manager customDataunitPropertyManager;
        /// <summary>
        /// Recently used sheet types. Its table is the combo box source while the history checkbox
        /// is ticked, and btnOK_Click adds the saved type to it.
        /// </summary>
        private SheetTypeHistory sheetTypeHistory;
        /// <summary>
        /// Number-conversion settings, created in SetControl and loaded in SetTestData.
        /// BtnNumberConbert_Click may replace the instance, so always read it through this field.
        /// </summary>
        NumberConverter convertNumber;

        /// <summary>
        /// Names already used by sibling records; a name in this list is renamed at load and
        /// rejected on OK.
        /// </summary>
        private List<string> otherWorkNameList;

        #region IDispose
        // Flag: Has Dispose already been called?
        bool disposed = false;

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            // Suppressing finalization is fine because this class declares no finalizer that would
            // still need to run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // The flag turns every call after the first into a no-op, so disposing the dataset
            // twice is avoided.
            if (disposed)
                return;

            if (disposing)
            {
                // Disposes the DataSet handed in by the caller, so the caller must not use it
                // after this window is disposed.
                dataunitDs.Dispose();
            }

            disposed = true;
        }
        #endregion

        /// <summary>
        /// Only stores the arguments and sets up custom properties; controls that depend on
        /// settings are filled later in Window_Loaded. InitializeComponent has to run first because
        /// the constructor adds children to stackPanelCustomProperties.
        /// </summary>
        public WorkWindow(DataunitEntity _dataunitEntity, DataSet _dataunitDs, long _parentID, long _yearID, EnumTestType _testType, string _sheetInfoConnectionString, string _customSheetDirectoryPath, string _settingXmlFilePath,List<string> _otherWorkNameList)
        {
            InitializeComponent();

            dataunitEntity = _dataunitEntity;
            dataunitDs = _dataunitDs;
            parentID = _parentID;
            yearID = _yearID;
            testType = _testType;
            sheetInfoConnectionString = _sheetInfoConnectionString;
            customSheetDirectoryPath = _customSheetDirectoryPath;
            settingXmlFilePath = _settingXmlFilePath;
            otherWorkNameList = _otherWorkNameList;
            var testID = "";
            // With no key row, or an ID that is null or empty, the ID falls back to "0" so that
            // long.Parse below always gets a number.
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count < 1)
            {
                testID = "0";
            }
            else
            {
                testID = dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString();
                if (testID == null || testID.Length == 0)
                    testID = "0";
            }

            //カスタム出力のプロパティをセットする
            string stringCreateFolderPath = System.IO.Path.Combine(CustomSettingIF.CustomSettingDirectory.GetCustomSettingDirectoryPath(), "report");
            // The custom-property manager works in test mode for this record and its parent, and
            // uses a "report" folder under the custom settings directory.
            customDataunitPropertyManager = new Manager(Manager.CustomPropertyMode.test, long.Parse(testID), parentID, dataunitEntity, stringCreateFolderPath);

            if (customDataunitPropertyManager.ExistsCustomProperties)
            {
                foreach (var propertyName in customDataunitPropertyManager.PropertyNameList)
                {
                    // Each custom property gets its control stacked in PropertyNameList order;
                    // SetTestData and btnOK_Click later read and write values by the same names.
                    stackPanelCustomProperties.Children.Add((UIElement)customDataunitPropertyManager.GetControl(propertyName));
                }
            }
        }

        /// <summary>
        /// The steps depend on each other in order. SetControl binds sheetDt, which
        /// CreateSheerDataTable builds, and fills the three UcNumber lists created just above.
        /// SetTestData uses convertNumber from SetControl. SetParentData overrides what SetTestData
        /// chose. createSheetTypeHistory needs customizeSheetList, which SetControl reads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CreateSheerDataTable();
            tbxWorkName.MaxLength = DataunitEntity.dataunitName_MaxLength;
            ucNumberList = new List<UcNumber>();
            ucGradeClassNumberList = new List<UcNumber>();
            ucCustomizeNumberList = new List<UcNumber>();

            SetControl();
            SetTestData();
            SetParentData();
            SetEnabledControl();
            CheckNumberConvert();

            createSheetTypeHistory();
            // An empty history leaves nothing to show, so the history checkbox starts disabled;
            // tbxInputSheet_TextChanged enables it again only when rows exist.
            if (sheetTypeHistory.SheetTypeHistoryDt.Rows.Count == 0)
                cbxSheetHistory.IsEnabled = false;

            tbxWorkName.Focus();

            //シレットと同じ型番の場合
            if ((sheetType != null && sheetType.Length > 0))
            {
                // Looks up the type among the visible rows still in sheetDt after SetParentData
                // filtered it. On a match the combo box index is the row's position in sheetDt.
                var targetRows = sheetDt.Select("type = '" + sheetType + "'");
                // 変更先が規定以内の構造(シレット規定用紙)の場合
                if (targetRows.Length != 0)
                {
                    cmbSheetType.SelectedIndex = sheetDt.Rows.IndexOf(targetRows[0]);
                }
                // 自由フォーマット
                else
                {
                    // When the type is not in the list, it is searched among free-format sheets.
                    // On a match the row is copied column by column into sheetDt and also into
                    // baseSheetDt, so that GetSheetTypesAddTrimnSheet can find it later. Because
                    // the row is appended last, Count - 1 selects it.
                    var rows = (SelectScannedDataIF.GetFreeFormatSheets()).AsEnumerable();
                    foreach (var freeFormatRow in rows)
                    {
                        if (freeFormatRow["type"].ToString() == sheetType.ToString())
                        {
                            var newRow = sheetDt.NewRow();
                            foreach (DataColumn dc in sheetDt.Columns)
                            {
                                newRow[dc.ColumnName] = freeFormatRow[dc.ColumnName];
                            }

                            sheetDt.Rows.Add(newRow);
                            baseSheetDt.ImportRow(newRow);
                            cmbSheetType.SelectedIndex = sheetDt.Rows.Count - 1;
                            break;
                        }
                    } 
                }
            }
        }

        /// <summary>
        /// For a parent of DataunitType.type5, the history only keeps sheet types that fit the
        /// parent's numbering type and the customize sheet list. Every other case, including a
        /// record with no parent, builds an unrestricted history. getParentNumberType throws if the
        /// parent has no "numberType" option.
        /// </summary>
        private void createSheetTypeHistory()
        {
            if (parentID > 0)
            {
                var dataunitType = dataunitEntity.GetDataunitType(parentID);
                if (dataunitType == DataunitType.type5)
                    //科目の作業の場合、作成できるのは科目で使用できる番号型の型番だけに制限する
                    sheetTypeHistory = new SheetTypeHistory(sheetInfoConnectionString, customSheetDirectoryPath, DBType.SQLite, getParentNumberType(), customizeSheetList);
                else if (dataunitType == DataunitType.type2)
                    sheetTypeHistory = new SheetTypeHistory(sheetInfoConnectionString, customSheetDirectoryPath, DBType.SQLite);
                else
                    sheetTypeHistory = new SheetTypeHistory(sheetInfoConnectionString, customSheetDirectoryPath, DBType.SQLite);
            }
            else
            {
                sheetTypeHistory = new SheetTypeHistory(sheetInfoConnectionString, customSheetDirectoryPath, DBType.SQLite);
            }
        }

        /// <summary>
        /// コンボボックスに表示するための型番一覧（クラスプロパティ sheetDt）を作成する
        /// </summary>
        private void CreateSheerDataTable()
        {
            // The sheet list depends on the SHEET_APP setting from getSheetApp.
            var sheetApp = getSheetApp();
            var enableSheets = SelectScannedDataIF.GetCustomSheetsAndUseSheets(sheetInfoConnectionString, customSheetDirectoryPath, DBType.SQLite, sheetApp);

            //データテーブルの作成
            sheetDt = new DataTable();
            sheetDt.Columns.Add("ID", typeof(long));
            sheetDt.Columns.Add("type", typeof(string));
            sheetDt.Columns.Add("model", typeof(string));
            sheetDt.Columns.Add("class", typeof(string));
            sheetDt.Columns.Add("sheetPageCount", typeof(long));
            sheetDt.Columns.Add("sheetSideCount", typeof(long));
            sheetDt.Columns.Add("trimedSheetType", typeof(string));
            sheetDt.Columns.Add("visibleSheetType", typeof(string));

            // ImportRow copies only the columns that match the eight declared above by name; other
            // source columns are dropped.
            foreach (DataRow dr in enableSheets)
            {
                sheetDt.ImportRow(dr);
            }
            // The copy is taken before hidden rows are removed, so baseSheetDt keeps every enabled
            // sheet and sheetDt keeps only the selectable ones.
            baseSheetDt = sheetDt.Copy();
            // Only a visibleSheetType equal to the exact string "FALSE" hides a row; any other
            // value, including a lower-case one, stays visible.
            var visibleRows = sheetDt.AsEnumerable().Where(row => row["visibleSheetType"].ToString() == "FALSE").ToArray();
            Array.ForEach(visibleRows, row => sheetDt.Rows.Remove(row));
        }

        private Enums.SHEET_APP getSheetApp()
        {
            // Reads SHEET_APP from the app config as an integer and casts it to the enum; a
            // missing or non-numeric value makes int.Parse throw.
            var sheetApp = (Definition.Enums.SHEET_APP)int.Parse(ConfigControler.GetAppConfigValue("SHEET_APP", "").ToString());

            if (sheetApp == Enums.SHEET_APP.MARKKUN3 )
            {
                if (Definition.License.License.GetLicense().IsRegistedLicense)// リーダーでライセンス登録をしているならフル版を表示する
                    sheetApp = Definition.Enums.SHEET_APP.MARKKUN3;
            }
            return sheetApp;
        }

        /// <summary>
        /// 画面項目をセットする
        /// </summary>
        private void SetControl()
        {
            convertNumber = new NumberConverter();

            // Both the displayed text and the selected value are the "type" column, so
            // SelectedValue and Text both hold the sheet type name.
            cmbSheetType.DataContext = sheetDt;
            cmbSheetType.DisplayMemberPath = "type";
            cmbSheetType.SelectedValuePath = "type";

            cmbSheetType.SelectedIndex = 0;

            using (XControler xControler = new XControler(settingXmlFilePath))
            {
                string strXPath = "//numberInfo/numberType";

                XmlNodeList xmlNodeList = xControler.getSelectNodes(strXPath);

                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    // Every //numberInfo/numberType node must carry all seven attributes, because
                    // a missing one leaves Attributes[...] null and the .Value access throws.
                    string type = xmlNode.Attributes["type"].Value;
                    string name = xmlNode.Attributes["name"].Value;
                    string defaultDigit = xmlNode.Attributes["defaultDigit"].Value;
                    string minDigit = xmlNode.Attributes["minDigit"].Value;
                    string maxDigit = xmlNode.Attributes["maxDigit"].Value;
                    string format = xmlNode.Attributes["format"].Value;
                    string visible = xmlNode.Attributes["visible"].Value;//xml情報内にプロパティのVisibleがあります。

                    switch (type)
                    {
                        case "number":
                            ucNumberList.Add(new UcNumber(name, double.Parse(minDigit), double.Parse(maxDigit), int.Parse(defaultDigit)));
                            // A "number" entry in the XML makes the plain number type the starting
                            // radio choice, before any saved or default option is applied.
                            rdbNumber.IsChecked = true;
                            break;
                        case "gradeClassNumber":
                        case "customize":
                            // Grade-class and customize entries list several fields in parallel
                            // comma-separated attributes that must line up by index. For example,
                            // name "a,b,c" with minDigit "0,0,0", maxDigit "9,9,9" and
                            // defaultDigit "1,2,3" yields three UcNumber controls.
                            string[] names = name.Split(',');
                            string[] defaultDigits = defaultDigit.Split(',');
                            string[] minDigits = minDigit.Split(',');
                            string[] maxDigits = maxDigit.Split(',');
                            for (int i = 0; i < names.Length; i++)
                            {
                                if (type == "gradeClassNumber")
                                {
                                    ucGradeClassNumberList.Add(new UcNumber(names[i], double.Parse(minDigits[i]), double.Parse(maxDigits[i]), int.Parse(defaultDigits[i])));
                                }
                                else if (type == "customize")
                                {
                                    ucCustomizeNumberList.Add(new UcNumber(names[i], double.Parse(minDigits[i]), double.Parse(maxDigits[i]), int.Parse(defaultDigits[i])));
                                }
                            }
                            break;
                    }
                }

                strXPath = "//setting/defaultSheetType";
                XmlNode sheetNode = xControler.getTargetSingleNode(strXPath);
                // The XML default sheet type; SetTestData or setDefaultTestData may replace it
                // before Window_Loaded selects it.
                sheetType = sheetNode.InnerText;

                customizeSheetList = new List<string>();
                strXPath = "//sheetInfo/numberType";
                XmlNodeList sheetNodeList = xControler.getSelectNodes(strXPath);
                // Collects the sheet names listed under the "customize" numbering type.
                // SetParentData uses them to filter sheetDt and createSheetTypeHistory uses them
                // to limit the history.
                foreach (XmlNode sheetInfoNameNumberType in sheetNodeList)
                {
                    string numberType = sheetInfoNameNumberType.Attributes["type"].Value;
                    foreach (XmlNode SheetName in sheetInfoNameNumberType.ChildNodes)
                    {
                        switch (numberType){
                            case "customize": customizeSheetList.Add(SheetName.InnerText); break;
                        };
                    }
                }
            }

            if (testType == EnumTestType.subject)
                name = "講義";
            else if (testType == EnumTestType.att_coursework)
                name = "講義";
            else
                name = "講義";
        }


        /// <summary>
        /// 科目、講義名が被った場合、末尾にナンバリング文字列を返す
        /// </summary>
        /// <param name="WorkName">比較対象の科目名、講義名</param>
        /// <param name="baseWorkName">比較対象の科目名、講義名</param>
        /// <param name="otherWorkNameList">比較するための科目名、もしくは講義名</param>
        /// <param name="addValue">ナンバリングのための数値</param>
        /// <returns></returns>
        private string editSameWorkName(string WorkName, string baseWorkName, List<string> otherWorkNameList, int addValue){
            // Recursion stops at the first name not in the list; the counter only grows, so a list
            // with a finite number of entries always ends it. For example, "Math" with the list
            // {"Math", "Math_1"} becomes "Math_1", then "Math_2", which is returned.
            var editWorkName = WorkName;
            // Each suffix is appended to baseWorkName, not to the previous result, so a name gets
            // "_2" and never "_1_2".
            if (otherWorkNameList.Contains(WorkName)){
                editWorkName = baseWorkName + "_" + addValue.ToString();
                addValue++;
                editWorkName = editSameWorkName(editWorkName, baseWorkName, otherWorkNameList,addValue);
            }
            return editWorkName;
        }

        /// <summary>
        /// 科目、講義名が被った場合、trueを返す
        /// </summary>
        /// <param name="WorkName">比較対象の科目名、講義名</param>
        /// <param name="otherWorkNameList">比較するための科目名、もしくは講義名</param>
        /// <returns></returns>
        private bool isCheckSameWorkName(string WorkName, List<string> otherWorkNameList){
            if (otherWorkNameList.Contains(WorkName))
            {
                return true;
            }
            return false;
        }

        private void dpStartDate_CalendarClosed(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// テスト設定データをセットする
        /// </summary>
        private void SetTestData()
        {
            // An existing record starts from its stored name; a new one starts from today's date
            // as yyyyMMdd. Either way the name is then made unique against otherWorkNameList.
            var testName = "";
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                testName = (string)dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];
            }
            else { 
                var dt = DateTime.Now;
                testName = dt.ToString("yyyyMMdd");
            }
            tbxWorkName.Text = editSameWorkName(testName, testName, otherWorkNameList,1);
            // The parent's dataset is fetched here but only read when a new record is being
            // created.
            DataSet manageDs = dataunitEntity.GetDataunitDs(parentID);
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                foreach (DataRow dr in dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                {
                    string optionName = dr[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString();
                    switch (optionName)
                    {
                        case "sheetType":
                            // Options are read in table order, so the sheetType value here
                            // replaces the XML default that SetControl set.
                            sheetType = (string)dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()];
                            break;
                        case "startDate":
                            dpStartDate.SelectedDate = DateTime.Parse(dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            break;
                        case "numberType":
                            int numberType = int.Parse(dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            if (numberType == (int)MainModel.numberType.number)
                            {
                                rdbNumber.IsChecked = true;
                                // Each numbering branch needs a matching "number_digit" option
                                // row, because digitDrs[0] is read without a count check.
                                DataRow[] digitDrs = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                                ucNumberList[0].numericUpDown.Value = int.Parse(digitDrs[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            }
                            else if (numberType == (int)MainModel.numberType.gradeClassNumber)
                            {
                                rdbGradeClassNumber.IsChecked = true;
                                DataRow[] digitDrs = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                                // The grade-class and customize digits are stored as '|'-joined
                                // integers. They are applied only when their count equals the
                                // number of controls; otherwise the XML defaults stay.
                                string[] digits = ((string)digitDrs[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()]).Split('|');
                                if (ucGradeClassNumberList.Count == digits.Length)
                                {
                                    for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                                    {
                                        ucGradeClassNumberList[i].numericUpDown.Value = int.Parse(digits[i]);
                                    }
                                }
                            }
                            else if (numberType == (int)MainModel.numberType.customize)
                            {
                                rdbCustom.IsChecked = true;
                                DataRow[] digitDrs = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                                string[] digits = ((string)digitDrs[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()]).Split('|');
                                if (ucCustomizeNumberList.Count == digits.Length)
                                {
                                    for (int i = 0; i < ucCustomizeNumberList.Count; i++)
                                    {
                                        ucCustomizeNumberList[i].numericUpDown.Value = int.Parse(digits[i]);
                                    }
                                }
                            }
                            //番号変換の設定初期化
                            convertNumber.SetStringConvertSettingDataset(long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString()), dataunitEntity.ConnectionString, (MainModel.numberType)numberType);
                            break;
                        default: //カスタムプロパティのセットを行っている
                            // Any option name not handled above is treated as a custom property,
                            // but only names the manager knows are applied.
                            if (customDataunitPropertyManager.ExistsCustomProperties)
                            {
                                if (customDataunitPropertyManager.PropertyNameList.Contains(optionName))
                                {
                                    customDataunitPropertyManager.SetControlValue(optionName, dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                                }
                            }
                            break;
                    }
                }
                if (testType == EnumTestType.subject)
                {
                    TextBlock1.Text = "講義名を入力してください";
                    this.Title = "講義変更";
                }
                else
                {
                    this.Title = "講義変更";
                }
                btnOK.Content = "変更";
            }
            else
            {
                // A new record gets defaults from the user config first. Then the parent's
                // numberType loads conversion settings under the parent's ID, and the parent's
                // other options are applied to matching custom-property controls.
                setDefaultTestData();
                foreach (DataRow dr in manageDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                {
                    string optionName = dr[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString();
                    if (optionName == "numberType")
                    {
                        int numberType = int.Parse(dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                        convertNumber.SetStringConvertSettingDataset(long.Parse(manageDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString()), dataunitEntity.ConnectionString, (MainModel.numberType)numberType);
                    }
                    else
                    {
                        if (customDataunitPropertyManager.ExistsCustomProperties)
                        {
                            if (customDataunitPropertyManager.PropertyNameList.Contains(optionName))
                            {
                                customDataunitPropertyManager.SetControlValue(optionName, dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            }
                        }
                    }
                }
                if (testType == EnumTestType.subject)
                {
                    TextBlock1.Text = "講義名を入力してください";
                    this.Title = "講義作成";
                }
            }
        }

        /// <summary>
        /// 設定データがなく、デフォルトの値が必要な場合
        /// </summary>
        private void setDefaultTestData()
        {
            dpStartDate.SelectedDate = DateTime.Now;

            // An empty NumberType setting means none was saved, so the branch follows whichever
            // radio button is already checked.
            string sNumberType = ConfigControler.GetUserConfigValue("NumberType", "");

            if ((sNumberType.Length == 0 && rdbNumber.IsChecked == true) || (sNumberType.Length > 0 && int.Parse(sNumberType) == (int)MainModel.numberType.number))
            {
                // ひとつめの"？"が呼出し側で定義したユーザー設定値名で、ふたつめの"？"がデフォルト値になります
                rdbNumber.IsChecked = true;
                // The default for the DigitNumber lookup is the control's current value, so with
                // nothing saved the XML default digit stays.
                String sDigitNumber = ConfigControler.GetUserConfigValue("DigitNumber", ucNumberList[0].numericUpDown.Value.ToString());
                int num = 0;
                if (Int32.TryParse(sDigitNumber, out num))
                {                   
                    // A saved digit count outside the control's Minimum..Maximum range is ignored
                    // rather than clamped.
                    if ((ucNumberList[0].numericUpDown.Minimum <= num) && (ucNumberList[0].numericUpDown.Maximum >= num))
                        ucNumberList[0].numericUpDown.Value = num;
                }
            }
            else if ((sNumberType.Length == 0 && rdbGradeClassNumber.IsChecked == true) || (sNumberType.Length > 0 && int.Parse(sNumberType) == (int)MainModel.numberType.gradeClassNumber))
            {
                rdbGradeClassNumber.IsChecked = true;
                // The "1|2|3" default only applies when exactly three grade-class controls exist,
                // because of the count check below.
                String sDigitNumber = ConfigControler.GetUserConfigValue("DigitNumber", "1|2|3");
                string[] digits = sDigitNumber.Split('|');
                if (ucGradeClassNumberList.Count == digits.Length)
                {
                    for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                    {
                        var ucNum = ucGradeClassNumberList[i].numericUpDown;
                        int num = 0;
                        if (Int32.TryParse(digits[i], out num)
                            && (ucNum.Minimum <= num) && (ucNum.Maximum >= num))
                                ucNum.Value = num;
                    }
                }
            }
            else if ((sNumberType.Length == 0 && rdbCustom.IsChecked == true) || (sNumberType.Length > 0 && int.Parse(sNumberType) == (int)MainModel.numberType.customize))
            {
                rdbCustom.IsChecked = true;
                String sDigitNumber = ConfigControler.GetUserConfigValue("DigitNumber", "");
                // The customize branch has no default digits; an empty setting keeps the XML
                // defaults.
                if (sDigitNumber.Length > 0)
                {
                    string[] digits = sDigitNumber.Split('|');
                    if (ucCustomizeNumberList.Count == digits.Length)
                    {
                        for (int i = 0; i < ucCustomizeNumberList.Count; i++)
                        {
                            var ucNum = ucCustomizeNumberList[i].numericUpDown;
                            int num = 0;
                            if (Int32.TryParse(digits[i], out num)
                                && (ucNum.Minimum <= num) && (ucNum.Maximum >= num))
                                ucNum.Value = num;
                        }
                    }
                }
            }

            // A saved SheetType overrides the XML default that SetControl set; Window_Loaded
            // selects it at the end of loading.
            String sSheetType = ConfigControler.GetUserConfigValue("SheetType", "");
            if (sSheetType.Length > 0)
            {
                sheetType = sSheetType;
            }
        }

        /// <summary>
        /// Returns the parent's "numberType" option as the enum and throws
        /// ArgumentOutOfRangeException when the parent has no such option row. Callers reach it
        /// only for a parent with option rows or a type5 parent.
        /// </summary>
        private MainModel.numberType getParentNumberType()
        {
            DataSet manageDs = dataunitEntity.GetDataunitDs(parentID);
            if (manageDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows.Count > 0)
            {
                foreach (DataRow dr in manageDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                {
                    string optionName = (string)dr[DataunitEntity.GetColumnName_OptionTable_OptionName()];
                    if (optionName == "numberType")
                    {
                        return (MainModel.numberType)int.Parse(dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                    }
                }
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// 親データがある場合に親データの番号設定を優先して表示させる
        /// </summary>
        private void SetParentData()
        {
            DataSet manageDs = dataunitEntity.GetDataunitDs(parentID);
            // With no parent option rows nothing changes here; otherwise the parent's numbering is
            // copied in and the numbering controls are locked.
            if (manageDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows.Count > 0)
            {
                var parentNumberType = getParentNumberType();
                if (parentNumberType == MainModel.numberType.number)
                {
                    // Rows are removed from the end backwards, so the removals do not shift the
                    // indexes still to be visited.
                    for (int i = sheetDt.Rows.Count - 1; i >= 0; i--)
                    {
                        // A plain-number parent keeps only sheets whose model lacks "年クラス番号" and
                        // whose type is not a customize sheet.
                        if (sheetDt.Rows[i]["model"].ToString().Contains("年クラス番号") || customizeSheetList.Contains(sheetDt.Rows[i]["type"].ToString()))
                        {
                            sheetDt.Rows.Remove(sheetDt.Rows[i]);
                        }
                    }

                    rdbNumber.IsChecked = true;
                    DataRow[] digitDrs = manageDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                    ucNumberList[0].numericUpDown.Value = int.Parse(digitDrs[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                }
                else if (parentNumberType == MainModel.numberType.gradeClassNumber)
                {
                    for (int i = sheetDt.Rows.Count - 1; i >= 0; i--)
                    {
                        // A grade-class parent keeps only sheets whose model contains "年クラス番号" and
                        // that are not customize sheets.
                        if (!sheetDt.Rows[i]["model"].ToString().Contains("年クラス番号") || customizeSheetList.Contains(sheetDt.Rows[i]["type"].ToString()))
                        {
                            sheetDt.Rows.Remove(sheetDt.Rows[i]);
                        }
                    }

                    rdbGradeClassNumber.IsChecked = true;
                    DataRow[] digitDrs = manageDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                    string[] digits = ((string)digitDrs[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()]).Split('|');
                    if (ucGradeClassNumberList.Count == digits.Length)
                    {
                        for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                        {
                            ucGradeClassNumberList[i].numericUpDown.Value = int.Parse(digits[i]);
                        }
                    }
                }
                else if (parentNumberType == MainModel.numberType.customize)
                {
                    for (int i = sheetDt.Rows.Count - 1; i >= 0; i--)
                    {
                        // A customize parent keeps only the sheet types listed as customize sheets
                        // in the settings XML.
                        if (!customizeSheetList.Contains(sheetDt.Rows[i]["type"].ToString()))
                        {
                            sheetDt.Rows.Remove(sheetDt.Rows[i]);
                        }
                    }

                    rdbCustom.IsChecked = true;
                    DataRow[] digitDrs = manageDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                    string[] digits = ((string)digitDrs[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()]).Split('|');
                    if (ucCustomizeNumberList.Count == digits.Length)
                    {
                        for (int i = 0; i < ucCustomizeNumberList.Count; i++)
                        {
                            ucCustomizeNumberList[i].numericUpDown.Value = int.Parse(digits[i]);
                        }
                    }
                }
                // The record must use the parent's numbering, so the type group and the digit
                // controls are disabled. A disabled stackNumber also skips the conversion digit
                // check in btnOK_Click.
                gbxNumberType.IsEnabled = false;
                stackNumber.IsEnabled = false;
            }
            // getParentNumberType fetched its own copy of the parent's data; only the dataset
            // fetched here is disposed.
            manageDs.Dispose();
        }

        /// <summary>
        /// 各コントロールの有効、無効の切り替え
        /// </summary>
        private void SetEnabledControl()
        {
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                var testID = long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
                //作成済みのテストで子データ(回答データも含む)が存在する場合にシート型番が変更できたら困るのでコンボボックスは参照モードにしておく
                if (DataunitManager.ChangeableTestSheetType(testID, dataunitEntity, dataunitEntity.ConnectionString, DBType.SQLite, dataunitEntity.ConnectionString, DBType.SQLite, dataunitEntity.ConnectionString, DBType.SQLite) == false)
                {
                    sPanelSheetSetting.IsEnabled = false;
                    stackNumber.IsEnabled = false;
                }
            }
            return;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The checks below run in order and the first one that fails shows a message and
            // returns: empty name, duplicate name, no sheet type, no start date, numbering that
            // does not fit the sheet's key type, all digits zero, and conversion errors.
            var testName = tbxWorkName.Text.Trim();

            if (testName.Length == 0)
            {
                MessageBox.Show(this.name + "名を入力してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (isCheckSameWorkName(testName, otherWorkNameList))
            {
                MessageBox.Show("一つの科目に同名の" + this.name + "は作成することができません。" , ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (cmbSheetType.Text.Length == 0)
            {
                MessageBox.Show("シート型番を設定してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (dpStartDate.SelectedDate == null)
            {
                MessageBox.Show("開始日を設定してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // 変換の型番の場合はその元となった型番を使用する
            var sheetTypes = GetSheetTypesAddTrimnSheet(cmbSheetType.SelectedValue.ToString());
            SheetInfoEntity sie = SheetInfoEntity.CreateSheetInfoEntity(sheetInfoConnectionString, customSheetDirectoryPath, sheetTypes, DBType.SQLite);
            var dtSheetType = sie.GetSheettypenameAndKeyTypeDt();
            int keyType = int.Parse(dtSheetType.Rows[0][SheetInfoEntity.GetColumnName_SheetTypeAndKeyTypeDt_KeyType()].ToString());

            // Key types 4 and 5 accept only grade-class numbering, and key type 1 rejects it;
            // other key types pass both checks.
            if (rdbNumber.IsChecked == true && (keyType == 5 || keyType == 4))
            {
                MessageBox.Show("この型番は年クラス番号にしか対応していません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            else if (rdbGradeClassNumber.IsChecked == true && keyType == 1)
            {
                MessageBox.Show("この型番は年クラス番号に対応していません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // For grade-class or customize numbering at least one field needs a digit count above
            // zero. For example, digits 0|0|0 are rejected and 0|2|0 pass.
            if (rdbGradeClassNumber.IsChecked == true || rdbCustom.IsChecked == true)
            {
                bool isValid = false;
                List<UcNumber> ucList = rdbGradeClassNumber.IsChecked == true ? ucGradeClassNumberList : ucCustomizeNumberList;

                foreach (UcNumber uc in ucList)
                {
                    if (uc.numericUpDown.Value > 0)
                    {
                        isValid = true;
                        break;
                    }
                }

                if (isValid == false)
                {
                    MessageBox.Show("番号欄は全て0桁での登録は出来ません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            //番号設定が有効になっている場合にチェックする
            if (stackNumber.IsEnabled == true)
            {
                string message = "";
                if (rdbNumber.IsChecked == true)
                {
                    if (convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.number.ToString()].Rows.Count > 0)
                    {
                        var winUcList = ucNumberList;
                        message = convertNumber.CheckConvertNumberDigit(MainModel.numberType.number, winUcList);
                    }
                }
                else if (rdbGradeClassNumber.IsChecked == true)
                {
                    if (convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.gradeClassNumber.ToString()].Rows.Count > 0)
                    {
                        var winUcList = ucGradeClassNumberList;
                        message = convertNumber.CheckConvertNumberDigit(MainModel.numberType.gradeClassNumber, winUcList);
                    }
                }
                else
                {
                    if (convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.customize.ToString()].Rows.Count > 0)
                    {
                        var winUcList = ucCustomizeNumberList;
                        message = convertNumber.CheckConvertNumberDigit(MainModel.numberType.customize, winUcList);
                    }
                }
                if (message.Length > 0)
                {
                    System.Windows.MessageBox.Show("番号変換設定でエラーがあるため登録が出来ません。 \n\r" + message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            // A new record gets its options from a Hashtable that SetDatataTable turns into rows
            // before AddDataunit stores them.
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count == 0)
            {
                var testParams = new Hashtable();
                testParams.Add("startDate", dpStartDate.SelectedDate.Value.ToString("yyyy/MM/dd HH:mm:ss"));
                testParams.Add("sheetType", cmbSheetType.Text);
                string numberType = "";
                string digitNumbers = "";
                if (rdbNumber.IsChecked == true)
                {
                    testParams.Add("numberType", (int)MainModel.numberType.number);
                    testParams.Add("number_digit", ucNumberList[0].numericUpDown.Value);
                    numberType = ((int)MainModel.numberType.number).ToString();
                    digitNumbers = ucNumberList[0].numericUpDown.Value.ToString();
                }
                else if (rdbGradeClassNumber.IsChecked == true)
                {
                    testParams.Add("numberType", (int)MainModel.numberType.gradeClassNumber);
                    string sDigitNumber = "";
                    // Digit counts are joined with '|' in control order, for example 1, 2 and 3
                    // become "1|2|3". This is the format that SetTestData, SetParentData and
                    // setDefaultTestData split again.
                    for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                    {
                        if (sDigitNumber.Length > 0)
                            sDigitNumber += "|";
                        sDigitNumber += ucGradeClassNumberList[i].numericUpDown.Value.ToString();
                    }
                    testParams.Add("number_digit", sDigitNumber);
                    numberType = ((int)MainModel.numberType.gradeClassNumber).ToString();
                    digitNumbers = sDigitNumber;
                }
                else if (rdbCustom.IsChecked == true)
                {
                    testParams.Add("numberType", (int)MainModel.numberType.customize);
                    string sDigitNumber = "";
                    for (int i = 0; i < ucCustomizeNumberList.Count; i++)
                    {
                        if (sDigitNumber.Length > 0)
                            sDigitNumber += "|";
                        sDigitNumber += ucCustomizeNumberList[i].numericUpDown.Value.ToString();
                    }
                    testParams.Add("number_digit", sDigitNumber);
                    numberType = ((int)MainModel.numberType.customize).ToString();
                    digitNumbers = sDigitNumber;
                }

                //カスタムプロパティの値を設定
                if (customDataunitPropertyManager.ExistsCustomProperties)
                {
                    foreach (var propertyName in customDataunitPropertyManager.PropertyNameList)
                    {
                        testParams.Add(propertyName, customDataunitPropertyManager.GetControlValue(propertyName));
                    }
                }

                MainModel.SetDatataTable(ref dataunitDs, parentID, testType, testName, testParams);
                DataunitManager.AddDataunit(dataunitDs, ref dataunitEntity);
                // These three user settings are what setDefaultTestData reads the next time a
                // record is created.
                ConfigControler.SetUserConfigValue("NumberType", numberType);
                ConfigControler.SetUserConfigValue("DigitNumber", digitNumbers);
                ConfigControler.SetUserConfigValue("SheetType", cmbSheetType.Text);
            }
            else
            {
                // For an existing record only the option rows already present are updated; no new
                // option rows are added here.
                dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()] = testName;

                foreach (DataRow dr in dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                {
                    string optionName = (string)dr[DataunitEntity.GetColumnName_OptionTable_OptionName()];
                    switch (optionName)
                    {
                        case "startDate":
                            dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = dpStartDate.SelectedDate.Value.ToString("yyyy/MM/dd HH:mm:ss");
                            break;
                        case "sheetType":
                            dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = cmbSheetType.Text;
                            break;
                        case "numberType":
                            if (rdbNumber.IsChecked == true)
                            {
                                dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = (int)MainModel.numberType.number;
                            }
                            else if (rdbGradeClassNumber.IsChecked == true)
                            {
                                dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = (int)MainModel.numberType.gradeClassNumber;
                            }
                            else
                            {
                                dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = (int)MainModel.numberType.customize;
                            }
                            break;
                        case "number_digit":
                            if (rdbNumber.IsChecked == true)
                            {
                                dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = ucNumberList[0].numericUpDown.Value;
                            }
                            else if (rdbGradeClassNumber.IsChecked == true)
                            {
                                string sDigitNumber = "";
                                for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                                {
                                    if (sDigitNumber.Length > 0)
                                        sDigitNumber += "|";
                                    sDigitNumber += ucGradeClassNumberList[i].numericUpDown.Value.ToString();
                                }
                                dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = sDigitNumber;
                            }
                            else
                            {
                                string sDigitNumber = "";
                                for (int i = 0; i < ucCustomizeNumberList.Count; i++)
                                {
                                    if (sDigitNumber.Length > 0)
                                        sDigitNumber += "|";
                                    sDigitNumber += ucCustomizeNumberList[i].numericUpDown.Value.ToString();
                                }
                                dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = sDigitNumber;
                            }
                            break;
                        // Every other option name gets its value from the custom-property manager
                        // whenever custom properties exist.
                        default:
                            //カスタムプロパティの値を設定
                            if (customDataunitPropertyManager.ExistsCustomProperties)
                            {
                                dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = customDataunitPropertyManager.GetControlValue(optionName);
                            }
                            break;
                    }
                }
                DataunitManager.EditDataunit(dataunitDs, ref dataunitEntity);
            }
            // Runs after both the add and the edit paths; SaveNumberConvert reads the first
            // key-table row's ID, so the key table must hold a row by now.
            SaveNumberConvert();
            var saveSheetType = cmbSheetType.Text;
            sheetTypeHistory.InsertSheetType(saveSheetType);

            DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel still calls SaveOfPatternList on the converter before closing with a false
            // result.
            convertNumber.SaveOfPatternList();
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// 番号タイプ　番号型　4桁
        /// </summary>
        private void rdbNumber_Checked(object sender, RoutedEventArgs e)
        {
            // Each radio handler replaces the digit panel's children with the controls for its
            // numbering type and then runs CheckNumberConvert.
            stackNumber.Children.Clear();
            stackNumber.Children.Add(ucNumberList[0]);
            CheckNumberConvert();
        }

        /// <summary>
        /// 番号タイプ　年クラス番号型
        /// </summary>
        private void rdbGradeClassNumber_Checked(object sender, RoutedEventArgs e)
        {
            stackNumber.Children.Clear();
            for (int i = 0; i < ucGradeClassNumberList.Count; i++)
            {
                stackNumber.Children.Add(ucGradeClassNumberList[i]);
            }
            CheckNumberConvert();
        }

        /// <summary>
        /// 番号タイプ　自由型
        /// </summary>
        private void rdbCustom_Checked(object sender, RoutedEventArgs e)
        {
            stackNumber.Children.Clear();
            for (int i = 0; i < ucCustomizeNumberList.Count; i++)
            {
                stackNumber.Children.Add(ucCustomizeNumberList[i]);
            }
            CheckNumberConvert();
        }

        /// <summary>
        /// 型番名の検索文字を反映
        /// </summary>
        private void tbxInputSheet_TextChanged(object sender, TextChangedEventArgs e)
        {
            cmbSheetType.DataContext = null;
            // Strips ', %, [, ] and * because these characters have special meaning in a DataView
            // LIKE filter. The remaining text becomes a prefix after "SN-", so typing "12" lists
            // only types starting with "SN-12".
            var text = Regex.Replace(tbxInputSheet.Text, @"['%\[\]\*]", "");
            tbxInputSheet.Text = text;
            string filterStr = string.Format(@"type LIKE 'SN-{0}%'", text);
            // Filters sheetDt, so the history table is not searched; while text is entered the
            // history checkbox is unticked and disabled.
            var dv = new DataView(sheetDt, filterStr, "", DataViewRowState.CurrentRows);
            cmbSheetType.DataContext = dv;
            cmbSheetType.SelectedIndex = 0;

            //テキストボックスに文字が入っていたら履歴チェックボタンを非表示にする
            if (tbxInputSheet.Text.Length > 0)
            {
                cbxSheetHistory.IsChecked = false;
                cbxSheetHistory.IsEnabled = false;
            }
            else
            {
                if (sheetTypeHistory.SheetTypeHistoryDt.Rows.Count > 0)
                    cbxSheetHistory.IsEnabled = true;
            }
        }

        /// <summary>
        /// 型番名の履歴を表示
        /// </summary>
        private void cbxSheetHistory_Checked(object sender, RoutedEventArgs e)
        {
            cmbSheetType.DataContext = null;
            // DataContext is cleared first so the combo box rebinds to the new source, and the
            // first entry is selected.
            cmbSheetType.DataContext = sheetTypeHistory.SheetTypeHistoryDt;
            cmbSheetType.SelectedIndex = 0;
        }

        /// <summary>
        /// 型番名の全部を表示
        /// </summary>
        private void cbxSheetHistory_Unchecked(object sender, RoutedEventArgs e)
        {
            cmbSheetType.DataContext = null;
            // Rebinding to sheetDt shows the full list again and drops any text filter that a
            // DataView had applied.
            cmbSheetType.DataContext = sheetDt;
            cmbSheetType.SelectedIndex = 0;
        }

        /// <summary>
        /// シート型番履歴を削除する
        /// </summary>
        private void btnDeleteHystorySheet_Click(object sender, RoutedEventArgs e)
        {
            // After the history is deleted there is nothing to show, so the checkbox is unticked,
            // which restores the full list, and disabled.
            sheetTypeHistory.DeleteSheetTypeHistory();
            cbxSheetHistory.IsChecked = false;
            cbxSheetHistory.IsEnabled = false;
        }

        private void cmbSheetType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //空があったら処理を抜ける
            if (cmbSheetType.Items.Count == 0 || cmbSheetType.SelectedValue == null)
                return;

            //番号型を設定するために番号情報を取得
            using (XControler xController = new XControler(settingXmlFilePath))
            {
                string xPath = "//sheetInfo/numberType";
                XmlNodeList xmlNodeList = xController.getSelectNodes(xPath);
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    string numberType = xmlNode.Attributes["type"].Value;
                    foreach (XmlNode number in xmlNode.ChildNodes)
                    {
                        // A sheet listed under a numberType in the settings XML sets that radio
                        // button and returns at once, so the key-type lookup below is not reached.
                        if (number.InnerText == cmbSheetType.SelectedValue.ToString())
                        {
                            switch (numberType)
                            {
                                case "number": rdbNumber.IsChecked = true; return;
                                case "gradeClassNumber": rdbGradeClassNumber.IsChecked = true; return;
                                case "customize": rdbCustom.IsChecked = true; return;
                            };
                        }
                    }
                }
            }

            var sheetTypes = GetSheetTypesAddTrimnSheet(cmbSheetType.SelectedValue.ToString());
            SheetInfoEntity sie = SheetInfoEntity.CreateSheetInfoEntity(sheetInfoConnectionString, customSheetDirectoryPath, sheetTypes, DBType.SQLite);
            var dtSheetType = sie.GetSheettypenameAndKeyTypeDt();
            int keyType = int.Parse(dtSheetType.Rows[0][SheetInfoEntity.GetColumnName_SheetTypeAndKeyTypeDt_KeyType()].ToString());

            // Otherwise the sheet's key type decides: 1 selects plain numbering, and 4 or 5 select
            // grade-class numbering. Any other key type leaves the radio choice as it is.
            if (keyType == 1)
            {
                rdbNumber.IsChecked = true;
            }
            else if (keyType == 4 || keyType == 5)
            {
                rdbGradeClassNumber.IsChecked = true;
            }
        }

        /// <summary>
        /// 選択されている型番一覧に自動出力用シートと試験データ出力用シートを追加する
        /// </summary>
        /// <param name="selectedSheetType"> 型番</param>
        /// <returns></returns>
        public string[] GetSheetTypesAddTrimnSheet(string selectedSheetType)
        {
            var sheetType = new List<string>();
            sheetType.Add(selectedSheetType);
            // First() throws InvalidOperationException when the type is not in baseSheetDt.
            // Window_Loaded imports free-format rows into baseSheetDt for that reason.
            var row = baseSheetDt.AsEnumerable().Where(r => r.Field<string>("type") == selectedSheetType).First();
            if (row.Table.Columns.Contains("trimedSheetType"))
            {
                // A DBNull value turns into an empty string through ToString, so records without a
                // trimmed type add nothing.
                if (!string.IsNullOrEmpty((row["trimedSheetType"] ?? "").ToString()))
                {
                    sheetType.Add(row["trimedSheetType"].ToString());
                }
            }
            return sheetType.ToArray();
        }

        private void BtnNumberConbert_Click(object sender, RoutedEventArgs e)
        {
            // The NumberConvertWindow works on convertNumber itself. When the dialog does not
            // return true, the field is replaced with the Copy result taken before it opened.
            NumberConverter tempNumcon = convertNumber.Copy();
            // The dialog gets the digit layout of the currently selected numbering type, and
            // whether the digit controls are enabled.
            var win = new NumberConvertWindow(convertNumber, this.CreateNumberTypeDt(), this.GetNumberType(), dataunitEntity.ConnectionString, stackNumber.IsEnabled);
            win.Owner = this;
            win.Icon = Icon;
            if (win.ShowDialog() == true)
            {
                //番号型のチェックを行い、設定エラーだったら赤くボタンに表示する
                CheckNumberConvert();
            }
            else
            {
                convertNumber = tempNumcon;
            }
        }

        /// <summary>
        /// Returns null when no numbering radio button is checked.
        /// </summary>
        private DataTable CreateNumberTypeDt()
        {
            //番号変換の行を編集する
            if (rdbNumber.IsChecked == true)
            {
                return convertNumber.GetNumberTypeDt(ucNumberList);
            }
            else if (rdbGradeClassNumber.IsChecked == true)
            {
                return convertNumber.GetNumberTypeDt(ucGradeClassNumberList);
            }
            else if (rdbCustom.IsChecked == true)
            {
                return convertNumber.GetNumberTypeDt(ucCustomizeNumberList);
            }
            return null;
        }

        private void CheckNumberConvert()
        {
            if (rdbNumber.IsChecked == true)
            {
                // Picks the conversion table named after the selected numbering type and passes it
                // on.
                ChangeButtonColor(convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.number.ToString()]);
            }
            else if (rdbGradeClassNumber.IsChecked == true)
            {
                ChangeButtonColor(convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.gradeClassNumber.ToString()]);
            }
            else if (rdbCustom.IsChecked == true)
            {
                ChangeButtonColor(convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.customize.ToString()]);
            }
        }

        private void ChangeButtonColor(DataTable stringConvertSettingDt)
        {
        }

        private void SaveNumberConvert()
        {
            // Uses the ID in the first key-table row, which for a new record exists only after the
            // add path has run.
            var dataunitID = long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
            if (rdbNumber.IsChecked == true)
            {
                // Saves the conversion settings for the selected numbering type under the record's
                // ID, then also through SaveForConfig.
                convertNumber.Save(dataunitID, MainModel.numberType.number, dataunitEntity.ConnectionString);
                convertNumber.SaveForConfig(MainModel.numberType.number);
            }
            else if (rdbGradeClassNumber.IsChecked == true)
            {
                convertNumber.Save(dataunitID, MainModel.numberType.gradeClassNumber, dataunitEntity.ConnectionString);
                convertNumber.SaveForConfig(MainModel.numberType.gradeClassNumber);
            }
            else if (rdbCustom.IsChecked == true)
            {
                convertNumber.Save(dataunitID, MainModel.numberType.customize, dataunitEntity.ConnectionString);
                convertNumber.SaveForConfig(MainModel.numberType.customize);
            }
        }

        private MainModel.numberType GetNumberType()
        {
            if (rdbNumber.IsChecked == true)
            {
                return MainModel.numberType.number;
            }
            else if (rdbGradeClassNumber.IsChecked == true)
            {
                return MainModel.numberType.gradeClassNumber;
            }
            else if (rdbCustom.IsChecked == true)
            {
                return MainModel.numberType.customize;
            }
            // With no radio button checked, the plain number type is returned.
            return MainModel.numberType.number;
        }
    }
}
