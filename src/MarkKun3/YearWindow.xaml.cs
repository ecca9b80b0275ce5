/*
 * Provides a modal window that registers a new year-based aggregation data unit or edits an
 * existing one, chosen by whether the key table of the passed DataSet already has a row. On load,
 * it builds the number-digit input controls from the setting XML, restores values from the option
 * rows or the user config, and loads the half/full-width conversion settings into a
 * NumberConverter. The three radio buttons decide which list of UcNumber controls is shown, which
 * conversion table colours the convert button and which settings are saved. Apply writes the name,
 * number type, digits and year through DataunitManager, saves the conversion settings and, when
 * editing, pushes the new digits down to child and grandchild units.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Core;
using DataunitIF;
using Definition;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Xml;

namespace MarkKun3
{
    /// <summary>
    /// YearWindowxaml の相互作用ロジック
    /// </summary>
    public partial class YearWindow : Window
    {
        /// <summary>
        /// Passed by ref into AddDataunit and EditDataunit, so those calls may replace the instance
        /// this window keeps using afterwards.
        /// </summary>
        private DataunitEntity dataunitEntity;
        /// <summary>
        /// The key table's row count is the single switch between edit mode (one row) and register
        /// mode (no rows) throughout this class.
        /// </summary>
        public DataSet dataunitDs;
        /// <summary>
        /// Used only when registering, as the parent passed to MainModel.SetDatataTable.
        /// </summary>
        long parentID;
        /// <summary>
        /// Read in SetNumberControl for the numberInfo nodes and passed to
        /// GetNamelistbaseProperties when editing.
        /// </summary>
        string settingXmlFilePath;
        /// <summary>
        /// One list per number type, filled from the XML in SetNumberControl; the radio handlers
        /// move the same instances in and out of stackNumber, so entered values survive switching
        /// types.
        /// </summary>
        List<UcNumber> ucNumberList;
        List<UcNumber> ucGradeClassNumberList;
        List<UcNumber> ucCustomizeNumberList;

        /// <summary>
        /// Replaced in SetNumberControl; BtnNumberConbert_Click may swap it back to a snapshot when
        /// its dialog is cancelled.
        /// </summary>
        NumberConverter convertNumber;
        /// <summary>
        /// Index 0 is number, 1 is gradeClassNumber and 2 is customize, each taken from the node's
        /// numberConvertButton attribute.
        /// </summary>
        bool[] numberConvertsetting;

        /// <summary>
        /// Items of cmbYear as strings, which selectedYear compares against.
        /// </summary>
        List<string> yearList;

        /// <summary>
        /// 額縁の初期化メソッドです。
        /// </summary>
        public YearWindow(ref DataunitEntity dataunitEntity, DataSet _dataUnitDs, long _parentID, string _settingXmlFilePath)
        {
            // Only stores the arguments; nothing reads the DataSet or the XML until Window_Loaded.
            InitializeComponent();
            this.dataunitEntity = dataunitEntity;
            dataunitDs = _dataUnitDs;
            parentID = _parentID;
            settingXmlFilePath = _settingXmlFilePath;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Caps the name box at the length DataunitEntity defines for data unit names.
            tbxFolderName.MaxLength = DataunitEntity.dataunitName_MaxLength;
            // These lists must exist before SetControl, because SetNumberControl appends to them.
            ucNumberList = new List<UcNumber>();
            ucGradeClassNumberList = new List<UcNumber>();
            ucCustomizeNumberList = new List<UcNumber>();

            // Must run before SetControl, which calls selectedYear and so needs yearList already
            // filled.
            setYear();

            SetControl();
            SetEnabledControl();
            
            // Runs after SetControl so the colour reflects the conversion settings loaded there
            // for the finally checked radio.
            CheckNumberConvert();

            tbxFolderName.Focus();
        }

        /// <summary>
        /// Builds the digit controls, then fills them from the stored option rows in edit mode or
        /// from the user config in register mode, and selects the year.
        /// </summary>
        private void SetControl()
        {
            // Must come first: it creates convertNumber and the UcNumber lists that every branch
            // below indexes.
            SetNumberControl();
            
            //変更の場合
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                // In edit mode the single key row carries the current data unit name.
                tbxFolderName.Text = (string)dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];
            }

#region 番号指定ラジオボタンの設定

            //変更画面表示
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                //変更の場合
                foreach (DataRow dr in dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                {
                    // Only the numberType and att_Year options are acted on here; number_digit is
                    // looked up from within the numberType case.
                    string name = (string)dr[DataunitEntity.GetColumnName_OptionTable_OptionName()];

                    switch (name)
                    {
                        case "numberType":
                            //-----------------数値確認とsetBar-----------------

                            int value = int.Parse(dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());

                            // The same option string is parsed twice; Enum.Parse accepts the
                            // numeric text, so "1" becomes the enum member with value 1, which is
                            // passed to the conversion loading below.
                            MainModel.numberType numberType = (MainModel.numberType)Enum.Parse(typeof(MainModel.numberType), dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());

                            if (value == 0)
                            {
                                rdbNumber.IsChecked = true;

                                // Assumes a number_digit row exists; an empty result would make
                                // opDrs[0] throw.
                                DataRow[] opDrs = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");

                                ucNumberList[0].numericUpDown.Value = int.Parse(opDrs[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            }
                            else if (value == 1)
                            {
                                rdbGradeClassNumber.IsChecked = true;

                                DataRow[] opDrs = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");

                                // Digits are stored pipe-joined, e.g. "1|2|3" for three controls;
                                // on a count mismatch, such as "1|2" against three controls, the
                                // XML defaults are kept.
                                string[] values = opDrs[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString().Split('|');

                                //学年-組-番号単体の数
                                if (ucGradeClassNumberList.Count == values.Length)
                                {
                                    for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                                    {
                                        ucGradeClassNumberList[i].numericUpDown.Value = int.Parse(values[i]);
                                    }
                                }

                            }
                            else if (value == 2)
                            {
                                rdbCustom.IsChecked = true;

                                DataRow[] opDrs = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");

                                string[] values = opDrs[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString().Split('|');

                                //学年-組-番号単体の数
                                if (ucCustomizeNumberList.Count == values.Length)
                                {
                                    for (int i = 0; i < ucCustomizeNumberList.Count; i++)
                                    {
                                        ucCustomizeNumberList[i].numericUpDown.Value = int.Parse(values[i]);
                                    }
                                }
                            }

                            // Loads the conversion settings for this unit's key ID and stored
                            // number type, replacing the fresh state that SetNumberControl
                            // created.
                            convertNumber.SetStringConvertSettingDataset(long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString()), dataunitEntity.ConnectionString, numberType);

                            break;
                        case "att_Year":
                            string year = dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();

                            // A stored year outside 2015 to current fiscal year + 2 is not in the
                            // list and leaves the combo selection unchanged.
                            selectedYear(year);

                            break;
                    }
                }
                // Relabels the window and button for edit mode; register mode keeps the XAML
                // texts.
                this.Title = "集計データ変更";

                btnApply.Content = "変更";
            }
            else
            {
                //登録の場合
                string numberType = ConfigControler.GetUserConfigValue("NumberType", "");

                //番号指定の設定がない場合は、デフォルトのチェック状態を使用
                if ((numberType.Length == 0 && rdbNumber.IsChecked == true) || (numberType.Length > 0 && int.Parse(numberType) == 0))
                {
                    // An empty NumberType config falls back to whichever radio the XML isChecked
                    // attribute set; a non-numeric value makes int.Parse throw.
                    rdbNumber.IsChecked = true;

                    string numberDigit = ConfigControler.GetUserConfigValue("DigitNumber", "");
                    // For the single number type, DigitNumber is one integer; values outside the
                    // control's Minimum..Maximum are ignored, e.g. 12 against a 1..9 range keeps
                    // the default.
                    if (int.TryParse(numberDigit, out Int32 num))
                    {
                        if (ucNumberList[0].numericUpDown.Minimum <= num && ucNumberList[0].numericUpDown.Maximum >= num)
                        {
                            ucNumberList[0].numericUpDown.Value = num;
                        }
                    }

                    //コンバート設定をリセット
                    convertNumber.SetStringConvertSettingDatasetForConfig(MainModel.numberType.number);
                }
                else if ((numberType.Length == 0 && rdbGradeClassNumber.IsChecked == true) || (numberType.Length > 0 && int.Parse(numberType) == 1))
                {
                    rdbGradeClassNumber.IsChecked = true;

                    string numberDigit = ConfigControler.GetUserConfigValue("DigitNumber", "");

                    // An empty config string splits into one empty element, so with two or more
                    // controls the count check skips it, and with exactly one, TryParse fails and
                    // the default stays.
                    string[] values = numberDigit.Split('|');

                    //学年-組-番号単体の数
                    if (ucGradeClassNumberList.Count == values.Length)
                    {
                        for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                        {
                            UcNumericUpDown numericUpDown = ucGradeClassNumberList[i].numericUpDown;

                            int num = 0;

                            if (int.TryParse(values[i], out num))
                            {
                                if (numericUpDown.Minimum <= num && numericUpDown.Maximum >= num)
                                {
                                    numericUpDown.Value = num;
                                }
                            }
                        }
                    }

                    // Each register branch resets the converter to the config-stored settings for
                    // its own type.
                    convertNumber.SetStringConvertSettingDatasetForConfig(MainModel.numberType.gradeClassNumber);
                }
                else if ((numberType.Length == 0 && rdbCustom.IsChecked == true) || (numberType.Length > 0 && int.Parse(numberType) == 2))
                {
                    rdbCustom.IsChecked = true;

                    string numberDigit = ConfigControler.GetUserConfigValue("DigitNumber", "");

                    // Unlike the gradeClassNumber branch, customize skips an empty DigitNumber
                    // before splitting.
                    if (numberDigit.Length > 0)
                    {
                        string[] values = numberDigit.Split('|');

                        //学年-組-番号単体の数
                        if (ucCustomizeNumberList.Count == values.Length)
                        {
                            for (int i = 0; i < ucCustomizeNumberList.Count; i++)
                            {
                                UcNumericUpDown numericUpDown = ucCustomizeNumberList[i].numericUpDown;

                                int num = 0;

                                if (int.TryParse(values[i], out num))
                                {
                                    if (numericUpDown.Minimum <= num && numericUpDown.Maximum >= num)
                                    {
                                        numericUpDown.Value = num;
                                    }
                                }
                            }
                        }
                    }
                    convertNumber.SetStringConvertSettingDatasetForConfig(MainModel.numberType.customize);
                }

                // New units default to the current fiscal year, so cmbYear has a selection for
                // btnApply_Click to read.
                selectedYear(getNowNendo().ToString());

                // Records this window's Top in the user config under MainFormLocationY.
                ConfigControler.SetUserConfigValue("MainFormLocationY", Top.ToString());
            }
#endregion
        }

        /// <summary>
        /// Reads each //numberInfo/numberType node, creates UcNumber controls per type, sets radio
        /// visibility, sets default check states and sets the convert button flags.
        /// </summary>
        private void SetNumberControl()
        {
            // A fresh converter each time; SetControl then loads the actual settings into it.
            convertNumber = new NumberConverter();

            //number, gradeClassNumber, customize
            numberConvertsetting = new bool[3] { false, false, false };

            // XControler is disposed when the using block ends, so all node values are read inside
            // it.
            using (XControler xc = new XControler(settingXmlFilePath))
            {
                string xPath = @"//numberInfo/numberType";
                XmlNodeList xnl = xc.getSelectNodes(xPath);

                foreach (XmlNode node in xnl)
                {
                    // Each of these attributes is required: a missing one returns null from
                    // Attributes and the .Value access throws; only digitSettingVisible is
                    // optional.
                    string type = node.Attributes["type"].Value;

                    string displayName = node.Attributes["name"].Value;
                    string defalutDigit = node.Attributes["defaultDigit"].Value;
                    string minDigit = node.Attributes["minDigit"].Value;
                    string maxDigit = node.Attributes["maxDigit"].Value;
                    string format = node.Attributes["format"].Value;

                    // bool.Parse accepts "true" or "false" in any letter case and throws on
                    // anything else.
                    bool visibleControl = bool.Parse(node.Attributes["visible"].Value);
                    bool defalutIsChecked = bool.Parse(node.Attributes["isChecked"].Value);

                    bool numberConvertsettingValue = bool.Parse(node.Attributes["numberConvertButton"].Value);

                    switch (type)
                    {
                        case "number":
                            // Each number node adds one control; only ucNumberList[0] is ever read
                            // elsewhere.
                            ucNumberList.Add(new UcNumber(displayName, double.Parse(minDigit), double.Parse(maxDigit), int.Parse(defalutDigit)));
                            if (visibleControl == false)
                            {
                                rdbNumber.Visibility = Visibility.Collapsed;
                            }
                            numberConvertsetting[0] = numberConvertsettingValue;
                            break;
                        case "gradeClassNumber":
                        case "customize":
                            // Comma lists are parallel: name "A,B,C" with minDigit "1,1,1",
                            // maxDigit "2,2,3" and defaultDigit "1,1,2" gives three controls, and
                            // each other list needs at least as many entries as the names.
                            string[] displayNameArray = displayName.Split(',');
                            string[] defalutDigitArray = defalutDigit.Split(',');
                            string[] minDigitArray = minDigit.Split(',');
                            string[] maxDigitArray = maxDigit.Split(',');

                            // Visibility and the convert flag are set inside this loop, so a node
                            // with a name list is repeated per entry with the same result.
                            for (int i = 0; i < displayNameArray.Length; i++)
                            {
                                if (type == "gradeClassNumber")
                                {
                                    ucGradeClassNumberList.Add(new UcNumber(displayNameArray[i], double.Parse(minDigitArray[i]), double.Parse(maxDigitArray[i]), int.Parse(defalutDigitArray[i])));
                                    if (visibleControl == false)
                                    {
                                        rdbGradeClassNumber.Visibility = Visibility.Collapsed;
                                    }
                                    numberConvertsetting[1] = numberConvertsettingValue;
                                }
                                else if (type == "customize")
                                {
                                    // For customize, visible="true" can only show the radio; false
                                    // leaves the XAML visibility as it is, whereas the other two
                                    // types can only be collapsed.
                                    if (visibleControl == true)
                                    {
                                        rdbCustom.Visibility = Visibility.Visible;
                                    }
                                    if (DigitSettingVisible(node))
                                    {
                                        ucCustomizeNumberList.Add(new UcNumber(displayNameArray[i], double.Parse(minDigitArray[i]), double.Parse(maxDigitArray[i]), int.Parse(defalutDigitArray[i])));
                                    }
                                    else
                                    {
                                        // With digit setting hidden, the control is built from its
                                        // display name alone.
                                        ucCustomizeNumberList.Add(new UcNumber(displayNameArray[i]));
                                    }
                                    numberConvertsetting[2] = numberConvertsettingValue;
                                }
                            }
                            break;
                    }

                    // The check state is set after the node's controls are added, so a Checked
                    // handler raised here finds its list filled.
                    if (type == "number")
                    {
                        rdbNumber.IsChecked = defalutIsChecked;
                    }
                    else if (type == "gradeClassNumber")
                    {
                        rdbGradeClassNumber.IsChecked = defalutIsChecked;
                    }
                    else if (type == "customize")
                    {
                        rdbCustom.IsChecked = defalutIsChecked;
                    }
                }
            }
        }
        /// <summary>
        /// 桁数設定を表示するかどうか
        /// </summary>
        public static bool DigitSettingVisible(XmlNode ArrayNode)
        {
            // A missing digitSettingVisible attribute means the digit setting is shown; otherwise
            // the parsed value decides, and bool.Parse throws on text other than true or false.
            if (ArrayNode.Attributes["digitSettingVisible"] == null)
            {
                //属性がない場合は表示
                return true;
            }
            bool visibleDigitSetting = bool.Parse(ArrayNode.Attributes["digitSettingVisible"].Value);

            if (visibleDigitSetting)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// In edit mode, locks the number type group and the digit panel when DataunitManager
        /// reports they can no longer change; register mode leaves both as the XAML sets them.
        /// </summary>
        private void SetEnabledControl()
        {
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                long examID = long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());

                // The same connection string and SQLite type are passed for all three connection
                // parameter pairs.
                bool existsData = DataunitManager.ChangeableExamKeytype(examID, dataunitEntity, dataunitEntity.ConnectionString, BaseDAO.DBType.SQLite, dataunitEntity.ConnectionString, BaseDAO.DBType.SQLite, dataunitEntity.ConnectionString, BaseDAO.DBType.SQLite);
                gbxSelectNumber.IsEnabled = existsData;

                existsData = DataunitManager.ChangeableExamNumberDigit(examID, dataunitEntity, dataunitEntity.ConnectionString, BaseDAO.DBType.SQLite, dataunitEntity.ConnectionString, BaseDAO.DBType.SQLite, dataunitEntity.ConnectionString, BaseDAO.DBType.SQLite);
                // Disabling stackNumber is also reported to the conversion dialog through its
                // IsEnabled value.
                stackNumber.IsEnabled = existsData;
            }
        }

        /// <summary>
        /// 集計データ登録・変更
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            string dataunitName = tbxFolderName.Text.Trim();
            // A name of only spaces counts as empty because it was trimmed above.
            if (dataunitName.Length == 0)
            {
                MessageBox.Show("集計データ名を入力してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            string numberTypeValue = "";
            
            bool changeDigit = false;

            bool isUpdate = false;

            // No key row means register mode: options go into a Hashtable and a new unit is added.
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count == 0)
            {
                // Each key is added exactly once, since Hashtable.Add throws on a duplicate key.
                Hashtable ht = new Hashtable();

                string config = "";
                if (rdbNumber.IsChecked == true)
                {
                    ht.Add("numberType", 0);
                    // numberTypeValue holds the digit text, not the type, and is stored as
                    // DigitNumber below.
                    ht.Add("number_digit", ucNumberList[0].numericUpDown.Value);
                    config = ((int)0).ToString();

                    numberTypeValue = ucNumberList[0].numericUpDown.Value.ToString();
                } 
                else if (rdbGradeClassNumber.IsChecked == true)
                {
                    ht.Add("numberType", 1);
                    string digitValue = "";

                    // Joins the control values with pipes, e.g. 1, 2 and 3 become "1|2|3", the
                    // format SetControl splits again.
                    for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                    {
                        if (digitValue.Length > 0) {
                            digitValue += "|";
                        }
                        digitValue += ucGradeClassNumberList[i].numericUpDown.Value.ToString();
                    }
                    ht.Add("number_digit", digitValue);
                    config = ((int)1).ToString();

                    numberTypeValue = digitValue;

                }
                else if (rdbCustom.IsChecked == true)
                { 
                    ht.Add("numberType", 2);
                    string digitValue = "";

                    for (int i = 0; i < ucCustomizeNumberList.Count; i++)
                    {
                        if (digitValue.Length > 0)
                        {
                            digitValue += "|";
                        }
                        digitValue += ucCustomizeNumberList[i].numericUpDown.Value.ToString();
                    }
                    ht.Add("number_digit", digitValue);
                    config = ((int)2).ToString();

                    numberTypeValue = digitValue;
                }

                // Requires a year to be selected, which SetControl ensures by selecting the stored
                // or current fiscal year.
                ht.Add("att_Year", cmbYear.SelectedValue.ToString());
                
                //登録
                MainModel.SetDatataTable(ref dataunitDs,parentID, TestData.EnumTestType.att_year, dataunitName, ht);
                // After this call, SaveNumberConvert reads the new unit's ID from the key table's
                // row 0.
                DataunitManager.AddDataunit(dataunitDs, ref dataunitEntity);

                // These values are what SetControl restores the next time a unit is registered.
                ConfigControler.SetUserConfigValue("NumberType",config);
                ConfigControler.SetUserConfigValue("DigitNumber",numberTypeValue);
            }
            else
            {
                // Edit mode rewrites the existing option rows in place instead of building new
                // ones.
                isUpdate = true;

                dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()] = dataunitName;
                // Each option row is handled by its name; unknown names reach default and are
                // skipped.
                foreach (DataRow drow in dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                {
                    // Captures the stored value before the switch overwrites it.
                    string befaultDigit = drow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                    string nowNumberDigit = "";
                    // In this switch, continue moves straight to the next row and skips the code
                    // after the switch, which only the number_digit case reaches through break.
                    switch ((string)drow[DataunitEntity.GetColumnName_OptionTable_OptionName()])
                    {
                        case "numberType":
                            if (rdbNumber.IsChecked == true)
                            {
                                drow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = 0;
                            }
                            else
                            {
                                if (rdbGradeClassNumber.IsChecked == true)
                                {
                                    drow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = 1;
                                }
                                else
                                {
                                    drow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = 2;
                                }
                            }

                            nowNumberDigit = drow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                            continue;
                        case "att_Year":
                            // Same selected-year precondition as in register mode.
                            drow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = cmbYear.SelectedValue.ToString();
                            continue;
                        case "number_digit":
                            if (rdbNumber.IsChecked == true)
                            {
                                drow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = ucNumberList[0].numericUpDown.Value;
                            }
                            else if (rdbGradeClassNumber.IsChecked == true)
                            {
                                string digitValue = "";

                                for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                                {
                                    if (digitValue.Length > 0)
                                    {
                                        digitValue += "|";
                                    }
                                    digitValue += ucGradeClassNumberList[i].numericUpDown.Value.ToString();
                                }
                                drow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = digitValue;
                            }
                            else
                            {
                                string digitValue = "";

                                for (int i = 0; i < ucCustomizeNumberList.Count; i++)
                                {
                                    if (digitValue.Length > 0)
                                    {
                                        digitValue += "|";
                                    }
                                    digitValue += ucCustomizeNumberList[i].numericUpDown.Value.ToString();
                                }
                                drow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = digitValue;
                            }

                            nowNumberDigit = drow[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                            break;
                        default:
                            continue;
                    }

                    if (befaultDigit != nowNumberDigit)
                    {
                        changeDigit = true;
                    }

                    // Ends holding the new digit text, which the child update below writes into
                    // every descendant's number_digit row.
                    numberTypeValue = nowNumberDigit;
                }

                //更新
                DataunitManager.EditDataunit(dataunitDs, ref dataunitEntity);
            }

            // Runs in both modes, after the unit exists and has a key ID.
            SaveNumberConvert();

            //level1から
            if (isUpdate)
            {
                // Only edits propagate: the unit, its children and its grandchildren get the new
                // digits and name list properties; deeper levels are not visited.
                long examID = long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());

                // This property table is built once from the edited unit and reused for every
                // descendant.
                DataTable properties = MainModel.GetNamelistbaseProperties(dataunitEntity, examID, examID, settingXmlFilePath, dataunitEntity.ConnectionString, BaseDAO.DBType.SQLite);
                // Name list properties are updated only where they already exist for this ID.
                if (NamelistEntity.ExistsNamelistProperty(dataunitEntity.ConnectionString, examID, BaseDAO.DBType.SQLite))
                {
                    NamelistEntity.EditKeyNumberDigitAndFormat(properties, dataunitEntity.ConnectionString, examID, BaseDAO.DBType.SQLite);
                }

                //level2
                List<long> idList = dataunitEntity.GetChildDataunitIdList(examID);
                // Two nested loops cover exactly children and grandchildren of the edited unit.
                foreach (long chilId2 in idList)
                {
                    updateChildrenDataUnitOption(chilId2, numberTypeValue, properties);
                    //level3
                    List<long> idList3 = dataunitEntity.GetChildDataunitIdList(chilId2);
                    foreach (long chilId3 in idList3)
                    {
                        updateChildrenDataUnitOption(chilId3, numberTypeValue, properties);
                    }
                }
            }
            
            // Setting DialogResult to true tells the ShowDialog caller that a unit was saved.
            DialogResult = true;
            this.Close();
        }


        /// <summary>
        /// 子データユニットオプションの更新
        /// </summary>
        /// <param name="dataunitID"></param>
        /// <param name="numberDigit"></param>
        /// <param name="basePropertiesDt"></param>
        private void updateChildrenDataUnitOption(long dataunitID, string numberDigit, DataTable basePropertiesDt)
        {
            // Loads the descendant's own DataSet, rewrites its digit option, saves it, then copies
            // the parent's conversion settings onto it and refreshes its name list properties.
            DataSet childDataunitDs = dataunitEntity.GetDataunitDs(dataunitID);

            DataTable dt = childDataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()];
            // Rows deleted in the DataSet are skipped, because only current rows are selected.
            DataRow[] drs = dt.Select("[" + DataunitEntity.GetColumnName_OptionTable_OptionName() + "] = 'number_digit'", null, DataViewRowState.CurrentRows);

            foreach (DataRow dr in drs)
            {
                // Every matching row gets the parent's digit text, e.g. "1|2|3".
                dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = numberDigit;
            }

            //更新
            DataunitManager.EditDataunit(childDataunitDs, ref dataunitEntity);

            // When neither of the first two radios is checked, the else branch below makes this
            // customize.
            MainModel.numberType numberType = MainModel.numberType.number;

            if (rdbNumber.IsChecked == true)
            {
                numberType = MainModel.numberType.number;
            }
            else if (rdbGradeClassNumber.IsChecked == true)
            {
                numberType = MainModel.numberType.gradeClassNumber;
            }
            else
            {
                numberType = MainModel.numberType.customize;
            }

            NumberConverter changeConvertNumber = new NumberConverter();
            // The copy returned by Copy is used, so re-targeting it to the child below leaves
            // convertNumber as is.
            changeConvertNumber = convertNumber.Copy();
            // Points the copy at the child's ID and connection string before saving.
            changeConvertNumber.SetScannedDataEntity(dataunitID, dataunitEntity.ConnectionString, true);

            // Writes the conversion settings under the child's ID for the current number type.
            changeConvertNumber.Save(dataunitID, numberType, dataunitEntity.ConnectionString);

            //ネームリストプロパティ更新
            if (NamelistEntity.ExistsNamelistProperty(dataunitEntity.ConnectionString, dataunitID, BaseDAO.DBType.SQLite))
            {
                // Uses the property table of the edited parent, not one built for this child.
                NamelistEntity.EditKeyNumberDigitAndFormat(basePropertiesDt, dataunitEntity.ConnectionString, dataunitID, BaseDAO.DBType.SQLite);
            }
        }


        /// <summary>
        /// 集計データ変更キャンセル
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // False tells the caller nothing was saved; no data is written here.
            DialogResult = false;
            this.Close();
        }


        /// <summary>
        /// 年度リスト設定
        /// </summary>
        private void setYear()
        {
            //2015年度から
            int startYear = 2015;

            //今年度取得、年度を返す:4月開始年度 or 3月終了年度
            int nowNendo = getNowNendo();

            // Lists years from 2015 to current fiscal year + 2; e.g. in February 2025 the fiscal
            // year is 2024, so the items are 2015 through 2026, twelve years.
            yearList = new List<string>();
            for (int i = startYear; i <= nowNendo + 2; i++)
            {
                yearList.Add(i.ToString());
            }
            cmbYear.ItemsSource = yearList;
        }


        /// <summary>
        /// Returns the April-start fiscal year from the local clock: 15 March 2025 gives 2024,
        /// while 1 April 2025 gives 2025.
        /// </summary>
        private int getNowNendo()
        {
            //今年度取得
            DateTime dt = DateTime.Now;

            //現在の年度
            int year = dt.Year;
            if (dt.Month < 4)
            {
                year--;
            }

            return year;
        }

        /// <summary>
        /// 年度を選択する
        /// </summary>
        /// <param name="targetYear">選択する年度</param>
        private void selectedYear(string targetYear)
        {
            // String comparison against the list items; the first match is selected, and no match
            // leaves the current selection unchanged.
            for (int i = 0; i < yearList.Count; i++)
            {
                if (yearList[i].ToString() == targetYear)
                {
                    cmbYear.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// ラジオボタンの番号表記：チェック状態変更
        /// </summary>
        private void rdbNumber_Checked(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps the panel to one type's controls; adding a control that is
            // already in the panel would throw.
            stackNumber.Children.Clear();
            // Requires at least one number node in the XML, or the [0] index throws.
            stackNumber.Children.Add((UcNumber)ucNumberList[0]);

            CheckNumberConvert();
        }

        /// <summary>
        /// ラジオボタンの学年-組-番号表記：チェック状態変更
        /// </summary>
        private void rdbGradeClassNumber_Checked(object sender, RoutedEventArgs e)
        {
            // Shows every grade-class-number control in XML order.
            stackNumber.Children.Clear();

            for (int i = 0; i < ucGradeClassNumberList.Count; i++)
            {
                stackNumber.Children.Add((UcNumber)ucGradeClassNumberList[i]);
            }

            CheckNumberConvert();
        }

        private void rdbCustom_Checked(object sender, RoutedEventArgs e)
        {
            // Shows every customize control, including ones built without a digit setting.
            stackNumber.Children.Clear();

            for (int i = 0; i < ucCustomizeNumberList.Count; i++)
            {
                stackNumber.Children.Add((UcNumber)ucCustomizeNumberList[i]);
            }

            CheckNumberConvert();
        }

        /// <summary>
        /// Opens the conversion dialog on the live converter; only a true result keeps its changes,
        /// and nothing is saved until Apply.
        /// </summary>
        private void BtnNumberConbert_Click(object sender, RoutedEventArgs e)
        {
            // The snapshot lets a cancelled dialog restore the converter as it was before opening.
            NumberConverter convertNumberBase = convertNumber.Copy();

            // The dialog gets the converter itself, a table built from the visible controls, the
            // current type and whether digits may still be edited.
            NumberConvertWindow numberConvertWindow = new NumberConvertWindow(convertNumber, CreateNumberTypeDt(), GetNumberType(), dataunitEntity.ConnectionString, stackNumber.IsEnabled);
            numberConvertWindow.Owner = this;
            numberConvertWindow.Icon = this.Icon;
            bool? result = numberConvertWindow.ShowDialog();

            bool isApply = true;

            // A bool? equals true only on true, so a dialog closed without a result (null) is
            // handled like Cancel.
            if (result == isApply)
            {
                // 半角／全角コンバート一覧の色を変更
                CheckNumberConvert();

                //保存はしない
            }
            else
            {
                // Restores the snapshot, dropping whatever the dialog changed.
                convertNumber = convertNumberBase;
            }
        }

        /// <summary>
        /// Builds the table for the conversion dialog from the checked type's control list; null
        /// when no radio is checked.
        /// </summary>
        private DataTable CreateNumberTypeDt()
        {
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

        /// <summary>
        /// Picks the conversion table named after the checked type's enum name, such as
        /// "gradeClassNumber"; with no radio checked, the colour is left unchanged.
        /// </summary>
        private void CheckNumberConvert()
        {
            if (rdbNumber.IsChecked == true)
            {
                // Assumes stringConvertSettingDs holds a table for that name, as ChangeButtonColor
                // reads DefaultView on it.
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
        /// <summary>
        /// Colours the convert button orange (255, 80, 0) when the table has rows visible through
        /// its default view, and black otherwise, so the user can see that conversions are set for
        /// the current type.
        /// </summary>
        private void ChangeButtonColor(DataTable stringConvertSettingDt)
        {
            if (stringConvertSettingDt.DefaultView.Count > 0)
            {
                this.btnNumberConvert.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 80, 0));
            }
            else
            {
                this.btnNumberConvert.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            }
        }

        /// <summary>
        /// コンバート設定を保存
        /// </summary>
        private void SaveNumberConvert()
        {
            // Reads the key ID from row 0, which AddDataunit or EditDataunit must have left in the
            // key table.
            long EXAM_ID = long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());

            // Only the checked type's settings are written, both to the database under this ID and
            // to the user config that register mode reads next time.
            if (rdbNumber.IsChecked == true)
            {
                convertNumber.Save(EXAM_ID, MainModel.numberType.number, dataunitEntity.ConnectionString);
                convertNumber.SaveForConfig(MainModel.numberType.number);
            }
            else if (rdbGradeClassNumber.IsChecked == true)
            {
                convertNumber.Save(EXAM_ID, MainModel.numberType.gradeClassNumber, dataunitEntity.ConnectionString);
                convertNumber.SaveForConfig(MainModel.numberType.gradeClassNumber);
            }
            else if (rdbCustom.IsChecked == true)
            {
                convertNumber.Save(EXAM_ID, MainModel.numberType.customize, dataunitEntity.ConnectionString);
                convertNumber.SaveForConfig(MainModel.numberType.customize);
            }
        }


        /// <summary>
        /// Returns the checked radio's type and falls back to number when none is checked.
        /// </summary>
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

            return MainModel.numberType.number;
        }

    }
}
