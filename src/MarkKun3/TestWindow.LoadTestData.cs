/*
 * Loads the create/change test window's controls from a dataunit DataSet, from the parent dataunit
 * and from user configuration. SetTestData is the main entry. When the key table has a row, it
 * maps each option row onto controls and fields and switches the window into change mode. When the
 * key table is empty, it hands off to setDefaultTestData, which fills everything from user config.
 * SetParentData forces a subject to use its parent's numbering format and prunes sheetDt to match.
 * SetEnabledControl locks controls that an existing test may no longer change. The methods share
 * state through instance fields such as sheetType, sheetDt, frameLess_defaultDigitList and
 * prideren_defaultDigitList, so later steps see what earlier ones wrote. A recursive XML search
 * finds a test node by subject and times.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Core;
using DataunitIF;
using DigiRakuIF;

using read = CommonReaderBL;
using Definition;
using Definition.License;
using static Definition.Enums;
using MarkKun3.CustomDataunitProperty;
using System.Xml;
using static MarkKun3.MainModel;

namespace MarkKun3
{
    public partial class TestWindow : Window
    {
        #region enum-----------------------------------

        #endregion

        #region variable-------------------------------
        #endregion

        #region default---------------------------------
        #endregion

        #region event-----------------------------------

        #endregion

        #region method----------------------------------
        /// <summary>
        /// Decides between change mode and create mode by whether the key table has any row. In
        /// change mode it walks every option row in table order and applies each known option name.
        /// It then shows or hides the Google Classroom panel and sets the title and OK button text.
        /// In create mode it delegates to setDefaultTestData. The prompt text is set in both cases.
        /// </summary>
        private void SetTestData()
        {

            // Row 0 of the key table carries the dataunit name; an empty key table means no
            // existing test is being edited.
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                tbxTestName.Text = (String)dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];
            }

            // Becomes true when any GCR_CourseId option holds a non-empty value. It is read only
            // after the loop, to choose how the Google Classroom panel looks.
            bool isSettingGoogleClassroom = false;
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                //実行年度
                foreach (DataRow row in dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                {
                    // Every option value is read through ToString, except in the sheetType case
                    // and the split digit strings, which use a direct string cast; a DBNull value
                    // there would throw InvalidCastException.
                    string optionName = row[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString();
                    switch (optionName)
                    {
                        case "sheetType":
                            // Stores the test's sheet type in the field that SetEnabledControl
                            // later switches on to decide which sheet controls stay editable.
                            sheetType = (string)row[DataunitEntity.GetColumnName_OptionTable_OptionValue()];
                            break;
                        case "startDate":
                            // The stored value passes through ChangeDate with true before
                            // DateTime.Parse; a result that Parse cannot read throws
                            // FormatException and stops the whole load.
                            dpStartDate.SelectedDate = DateTime.Parse(ChangeDate(row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString(), true));
                            break;
                        case "numberType":
                            // The option value must be an integer that matches a numberType
                            // member. int.Parse throws on text. A number that matches no branch
                            // sets no digit controls but still reaches the convertNumber call
                            // below.
                            var typeNum = int.Parse(row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());

                            //Configから番号桁数の取得用のフレームレス設定読み込み(デフォルト値を代入しないと、背景機能で存在しない番号桁数を参照してエラーになる)
                            string frameLessNumberType = Core.ConfigControler.GetUserConfigValue("FrameLess_NumberType", "");
                            string frameLessDigitNumber = Core.ConfigControler.GetUserConfigValue("FrameLess_DigitNumber", "");
                            string digitNumber = Core.ConfigControler.GetUserConfigValue("DigitNumber", "");
                            // An empty config value would split into a single empty entry, and the
                            // code below writes indexes 0 to 2, so a three-entry default is used
                            // instead.
                            if (frameLessDigitNumber == "")
                            {
                                frameLessDigitNumber = "1|2|11";
                            }
                            //
                            if (!this.isFrameLessEdit)
                            {
                                // When an existing frameless layout is being edited, the sheet
                                // size and side already held are kept; otherwise they come from
                                // config, with A3 and SingleSide as the config defaults.
                                // Enum.TryParse leaves the enum's default value on unparsable
                                // text.
                                Enum.TryParse(Core.ConfigControler.GetUserConfigValue("FrameLess_SheetType", FrameLessSheetSize.A3.ToString()),
                                out frameLessSheetSize);
                                Enum.TryParse(Core.ConfigControler.GetUserConfigValue("FrameLess_SheetSide", FrameLessSheetSide.SingleSide.ToString()),
                                out frameLessSheetSide);
                            }

                            // For example, the default "1|2|11" becomes ["1","2","11"]. The
                            // branches below overwrite entries of this array by index.
                            frameLess_defaultDigitList = frameLessDigitNumber.Split('|');
                            string priderenDigitNumber = Core.ConfigControler.GetUserConfigValue("Prideren_DigitNumber", "");
                            if (priderenDigitNumber == "")
                            {
                                priderenDigitNumber = "1|1|2";
                            }
                            // The default "1|1|2" becomes ["1","1","2"]; the grade/class branch
                            // overwrites it entry by entry when a Prideren test is being edited.
                            prideren_defaultDigitList = priderenDigitNumber.Split('|');

                            // Plain number format: number_digit holds a single digit count.
                            // number[0] throws IndexOutOfRangeException if no number_digit option
                            // row exists.
                            if (typeNum == (int)numberType.number)
                            {
                                rdbNumber.IsChecked = true;
                                DataRow[] number = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                                ucNumberList[0].numericUpDown.Value = int.Parse(number[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                                // In frameless mode the three frameless defaults become 0, 0 and
                                // the digit count. For example, number_digit "4" gives
                                // ["0","0","4"].
                                if (this.isFrameLess)
                                {
                                    //フレームレスは番号入力に指定できないため、デフォルト値をセット(テスト取込み時のみ)
                                    frameLess_defaultDigitList[0] = "0";
                                    frameLess_defaultDigitList[1] = "0";
                                    frameLess_defaultDigitList[2] = number[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                                }
                            }
                            else if (typeNum == (int)numberType.gradeClassNumber)
                            {
                                rdbGradeClassNumber.IsChecked = true;
                                DataRow[] number = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                                // Grade/class format: number_digit holds one pipe-separated count
                                // per control, for example "1|2|2". If the number of entries
                                // differs from the number of grade/class controls, nothing is
                                // applied and the controls keep their current values.
                                var gradeClassDigitNumberArray = ((string)number[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()]).Split('|');
                                if (this.ucGradeClassNumberList.Count == gradeClassDigitNumberArray.Length)
                                {
                                    for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
                                    {
                                        // Only one target is chosen per digit. Prideren edits
                                        // update both the Prideren defaults and the visible
                                        // controls. Frameless tests update only the frameless
                                        // defaults and leave the controls alone. All other tests
                                        // update only the controls.
                                        if (this.isPriderenTestEdit)
                                        {
                                            prideren_defaultDigitList[i] = gradeClassDigitNumberArray[i];
                                            this.ucGradeClassNumberList[i].numericUpDown.Value = int.Parse(gradeClassDigitNumberArray[i]);
                                        }
                                        else if (this.isFrameLess)
                                        {
                                            //フレームレスは指定できないため、デフォルト値をセット(テスト取込み時のみ)
                                            frameLess_defaultDigitList[i] = gradeClassDigitNumberArray[i];
                                        }
                                        else
                                        {
                                            this.ucGradeClassNumberList[i].numericUpDown.Value = int.Parse(gradeClassDigitNumberArray[i]);
                                        }
                                    }
                                }
                            }
                            else if (typeNum == (int)numberType.customize)
                            {
                                rdbCustom.IsChecked = true;
                                DataRow[] number = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                                // Custom format: the same pipe-separated layout as grade/class,
                                // matched against the customize controls. Here the controls are
                                // always set, and frameless tests also copy each digit into the
                                // frameless defaults.
                                var customDigitNumberArray = ((string)number[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()]).Split('|');

                                if (this.ucCustomizeNumberList.Count == customDigitNumberArray.Length)
                                {
                                    for (int i = 0; i < this.ucCustomizeNumberList.Count; i++)
                                    {
                                        this.ucCustomizeNumberList[i].numericUpDown.Value = int.Parse(customDigitNumberArray[i]);
                                        if (this.isFrameLess)
                                        {
                                            //フレームレスは指定できないため、デフォルト値をセット(テスト取込み時のみ)
                                            frameLess_defaultDigitList[i] = customDigitNumberArray[i];
                                        }
                                    }
                                }
                            }
                            
                            
                            
                            // Loads the number conversion settings for this test, using the key
                            // table's ID parsed as long, the dataunit connection string and the
                            // stored number type. It runs for every numberType option, whichever
                            // branch above matched.
                            this.convertNumber.SetStringConvertSettingDataset(
                                long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString())
                                , this.dataunitEntity.ConnectionString, (numberType)typeNum);
                            // Frameless tests resize the form before the frameless radio is
                            // checked. The click handler is then called directly, because setting
                            // IsChecked in code does not raise WPF's Click event, and without this
                            // call the handler's logic would not run.
                            if (!this.isPriderenTestEdit)
                            {
                                if (this.isFrameLess)
                                {
                                    //フォームのサイズを変更する
                                    setFrameLessController();
                                    //フレームレスにチェック
                                    rbtnAFrameLessType.IsChecked = true;
                                    rbtnAFrameLessType_Click(null, null);
                                }
                                else
                                {
                                    rbtnSheetType.IsChecked = true;
                                }
                            }
                            else
                            {
                                //専用テストのプロパティ変更の場合
                                this.setNumberControl(this.isPriderenTestEdit, false);
                                //個人・グループ・クラスの変更は出来ないようにする。
                                this.btnNumberConvert.Visibility = Visibility.Collapsed;
                            }
                            break;
                        case "GCR_CourseId":
                            string courseId = row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                            // A null or empty course ID counts as not linked.
                            if (!string.IsNullOrEmpty(courseId))
                            {
                                isSettingGoogleClassroom = true;
                            }
                            break;
                        case "isUsedNamelist_GoogleClassroom":
                            string usedNamelistStr = row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                            bool usedNamelist = false;
                            // bool.TryParse accepts "True" or "false" in any letter case.
                            // Unparsable text leaves isCheckcUsedNameList_GoogleClassroom
                            // unchanged, and SetEnabledControl reads that field later.
                            if (bool.TryParse(usedNamelistStr, out usedNamelist))
                            {
                                this.isCheckcUsedNameList_GoogleClassroom = usedNamelist;
                            }
                            break;
                        default:
                            // Any other option is passed to the custom property manager only when
                            // it declares custom properties and lists that exact name. Options
                            // that match neither are ignored without error.
                            if (this.customDataunitPropertyManager.ExistsCustomProperties)
                            {
                                if (this.customDataunitPropertyManager.PropertyNameList.Contains(optionName))
                                {
                                    this.customDataunitPropertyManager.SetControlValue(optionName
                                    , row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                                }
                            }
                            break;
                    }
                }

                tbxTestName.Text = (String)dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];

                // The Google Classroom panel applies only when the application display name equals
                // one of two configured values and the license carries the GoogleClassRoom option.
                // A linked test shows the panel disabled, with the already-linked label, and the
                // window grows by 100 on each such call. An unlinked test hides the panel.
                if ((Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2"
                    || Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
                    && License.GetLicense().CheckExistOption("GoogleClassRoom"))
                {
                    if (isSettingGoogleClassroom)
                    {
                        this.Height += 100;
                        this.pnlGoogleClassroomSetting.Visibility = Visibility.Visible;
                        this.pnlGoogleClassroomSetting.IsEnabled = false;
                        this.tbkIsSettingGoogleClassroom.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.pnlGoogleClassroomSetting.Visibility = Visibility.Collapsed;
                        this.pnlGoogleClassroomSetting.IsEnabled = false;
                        this.tbkIsSettingGoogleClassroom.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // Outside those conditions the window gets a fixed height, and
                    // isCreateGoogleClassroomSetting is cleared so that no Classroom setting is
                    // created.
                    this.Height = 402.209;
                    this.pnlGoogleClassroomSetting.Visibility = Visibility.Collapsed;
                    this.isCreateGoogleClassroomSetting = false;
                }

                // The title and button text switch to change wording, while the create path below
                // uses create wording.
                this.Title = this.name + "変更";
                btnOK.Content = "変更";
            }
            else
            {
                this.setDefaultTestData();
                this.Title = this.name + "作成";
            }

            this.TextBlock1.Text = this.name + "名を入力してください";
        }

        /// <summary>
        /// Fills a new test from user configuration. The start date is set to now. The numbering
        /// format comes from the NumberType config value, or from whichever radio is already
        /// checked when that value is empty. Digit counts are applied only when they parse and fall
        /// within each up-down control's Minimum to Maximum range. Frameless defaults and the sheet
        /// type are then read, and the Google Classroom panel is shown or hidden. If no branch
        /// matches, no digits are applied and convertNumber is not loaded.
        /// </summary>
        private void setDefaultTestData()
        {
            this.dpStartDate.SelectedDate = DateTime.Now;
            //数字の桁数
            string numberType = Core.ConfigControler.GetUserConfigValue("NumberType", "");
            // A non-empty NumberType must be numeric; int.Parse throws otherwise. An empty value
            // falls back to the radio state, so the first checked radio among number, grade/class
            // and custom wins.
            if ((numberType.Length == 0 && rdbNumber.IsChecked == true) || (numberType.Length > 0 && int.Parse(numberType) == (int)MainModel.numberType.number))
            {
                //set radiobutton
                rdbNumber.IsChecked = true;
                //set number
                string numberDigitStr = Core.ConfigControler.GetUserConfigValue("DigitNumber", "");
                int numberDigit = 0;
                var numberDigitUpDown = this.ucNumberList[0].numericUpDown;
                // An out-of-range or unparsable DigitNumber leaves the control at its current
                // value. For example, "3" is applied only if 3 lies between the control's Minimum
                // and Maximum.
                if (int.TryParse(numberDigitStr, out numberDigit) && (numberDigitUpDown.Minimum <= numberDigit && numberDigitUpDown.Maximum >= numberDigit))
                {
                    this.ucNumberList[0].numericUpDown.Value = numberDigit;
                }
                this.convertNumber.SetStringConvertSettingDatasetForConfig(MainModel.numberType.number);
            }
            else if ((numberType.Length == 0 && rdbGradeClassNumber.IsChecked == true) || (numberType.Length > 0 && int.Parse(numberType) == (int)MainModel.numberType.gradeClassNumber))
            {
                //set radiobutton
                rdbGradeClassNumber.IsChecked = true;
                //set number
                string numberDigitStr = Core.ConfigControler.GetUserConfigValue("DigitNumber", "");
                // An empty DigitNumber splits into one empty entry, which int.TryParse rejects, so
                // that entry changes nothing. Counts such as "1|2|2" are applied only when the
                // entry count matches the number of controls.
                var numberDigitArray = numberDigitStr.Split('|');
                if (this.ucGradeClassNumberList.Count == numberDigitArray.Length)
                {
                    for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
                    {
                        UcNumericUpDown uc = this.ucGradeClassNumberList[i].numericUpDown;
                        int numberDigit = 0;
                        if (int.TryParse(numberDigitArray[i], out numberDigit) && (uc.Minimum <= numberDigit && uc.Maximum >= numberDigit))
                        {
                            uc.Value = numberDigit;
                        }
                    }
                }
                this.convertNumber.SetStringConvertSettingDatasetForConfig(MainModel.numberType.gradeClassNumber);
            }
            else if ((numberType.Length == 0 && rdbCustom.IsChecked == true) || (numberType.Length > 0 && int.Parse(numberType) == (int)MainModel.numberType.customize))
            {
                //set radiobutton
                rdbCustom.IsChecked = true;
                //set number
                string numberDigitStr = Core.ConfigControler.GetUserConfigValue("DigitNumber", "");
                // In the custom branch an empty DigitNumber is skipped before splitting; the
                // conversion settings below are still loaded from config.
                if (numberDigitStr.Length > 0)
                {
                    var numberDigitArray = numberDigitStr.Split('|');
                    if (this.ucCustomizeNumberList.Count == numberDigitArray.Length)
                    {
                        for (int i = 0; i < this.ucCustomizeNumberList.Count; i++)
                        {
                            UcNumericUpDown uc = this.ucCustomizeNumberList[i].numericUpDown;
                            int numberDigit = 0;
                            if (int.TryParse(numberDigitArray[i], out numberDigit) && (uc.Minimum <= numberDigit && uc.Maximum >= numberDigit))
                            {
                                uc.Value = numberDigit;
                            }
                        }
                    }
                }
                this.convertNumber.SetStringConvertSettingDatasetForConfig(MainModel.numberType.customize);
            }

            //フレームレス読み込み
            if (Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
            {
                //Configから読み込み
                string frameLessNumberType = Core.ConfigControler.GetUserConfigValue("FrameLess_NumberType", "");
                string frameLessDigitNumber = Core.ConfigControler.GetUserConfigValue("FrameLess_DigitNumber", "");
                Enum.TryParse(Core.ConfigControler.GetUserConfigValue("FrameLess_SheetType", FrameLessSheetSize.A3.ToString()),
                out frameLessSheetSize);
                Enum.TryParse(Core.ConfigControler.GetUserConfigValue("FrameLess_SheetSide", FrameLessSheetSide.SingleSide.ToString()),
                out frameLessSheetSide);

                if (frameLessDigitNumber == "")
                {
                    frameLessDigitNumber = "1|2|11";
                }
                frameLess_defaultDigitList = frameLessDigitNumber.Split('|');
                string priderenDigitNumber = Core.ConfigControler.GetUserConfigValue("Prideren_DigitNumber", "");
                if (priderenDigitNumber == "")
                {
                    priderenDigitNumber = "1|1|2";
                }
                prideren_defaultDigitList = priderenDigitNumber.Split('|');

                //フォームのサイズを変更する
                setFrameLessController();

                //configの設定を読み込んでチェックを入れる

                string isFrameLessStr = Core.ConfigControler.GetUserConfigValue("IsSheetTypeOrFrameLessType", "SheetType");
                // Only the exact value "FrameLessType" selects frameless and runs
                // firstLoadEvent(true). Any other value, including the "SheetType" default for a
                // missing key, selects the mark sheet radio.
                if (isFrameLessStr == "FrameLessType")
                {
                    //フレームレス
                    rbtnAFrameLessType.IsChecked = true;
                    firstLoadEvent(true);
                }
                else
                {
                    //マークシート
                    rbtnSheetType.IsChecked = true;
                }
            }

            //シートの設定読み込み（初期値)
            string sheetTypeStr = Core.ConfigControler.GetUserConfigValue("SheetType", "");
            // An empty SheetType config leaves the sheetType field at whatever value it already
            // had.
            if (sheetTypeStr.Length > 0)
            {
                this.sheetType = sheetTypeStr;
            }

            if ((Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2"
                || Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
                && License.GetLicense().CheckExistOption("GoogleClassRoom"))
            {
                // A new test has no course linked yet, so the panel is visible and left enabled
                // while the already-linked label stays hidden.
                this.Height += 100;
                this.pnlGoogleClassroomSetting.Visibility = Visibility.Visible;
                this.tbkIsSettingGoogleClassroom.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Height = 402.209;
                this.pnlGoogleClassroomSetting.Visibility = Visibility.Collapsed;
                this.isCreateGoogleClassroomSetting = false;
            }
        }

        /// <summary>
        /// Returns the parent dataunit's numberType option. This works only for subject tests. Any
        /// other test type, or a parent with no numberType option, ends in
        /// ArgumentOutOfRangeException. The option name is cast to String, so a DBNull name throws.
        /// </summary>
        private MainModel.numberType getParentNumberType()
        {
            var ds = dataunitEntity.GetDataunitDs(this.parentID);

            if (testType == TestData.EnumTestType.subject)
            {
                //科目
                foreach (DataRow row in ds.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                {
                    var optionName = (String)row[DataunitEntity.GetColumnName_OptionTable_OptionName()];

                    if (optionName == "numberType")
                    {
                        return (MainModel.numberType)int.Parse(row[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                    }
                }
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// For subject tests, copies the parent dataunit's numbering format and digit counts into
        /// this window, removes sheets that do not fit that format from sheetDt, and locks the
        /// numbering controls. The parent DataSet is loaded here and once more inside
        /// getParentNumberType. Other test types change nothing.
        /// </summary>
        private void SetParentData()
        {
            var ds = dataunitEntity.GetDataunitDs(this.parentID);

            if (testType == TestData.EnumTestType.subject)
            {
                //科目
                var numberType = this.getParentNumberType();
                // A Prideren subject cannot choose a dedicated test, so the panel is disabled with
                // the not-use option checked.
                if (this.isPrideren)
                {
                    //コントロールを利用不可にする
                    this.stpPrideren.IsEnabled = false;
                    this.rbtnNotUsePriderenTest.IsChecked = true;

                }

                // Rows are walked from the end so that removing one does not shift rows that have
                // not been visited yet. A row is removed when its markGroupType has bit 2 set
                // (value 4), when its type is in customizeSheetList, or when markGroupType is
                // empty; DBNull converts to an empty string. For example, markGroupType 5 (binary
                // 101) is removed.
                if (numberType == MainModel.numberType.number)
                {
                    //アカウント移行のための処理-----------
                    //SNマークシートを削除する
                    for (int i = this.sheetDt.Rows.Count - 1; i >= 0; i--)
                    {
                        if ((!this.sheetDt.Rows[i].IsNull("markGroupType") && (((long)this.sheetDt.Rows[i]["markGroupType"] & (1 << 2)) == (1 << 2))
                            || this.customizeSheetList.Contains(this.sheetDt.Rows[i]["type"].ToString()))
                            || this.sheetDt.Rows[i]["markGroupType"].ToString().Length == 0)
                        {
                            this.sheetDt.Rows.Remove(this.sheetDt.Rows[i]);
                        }
                    }


                    rdbNumber.IsChecked = true;
                    DataRow[] number = ds.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                    // The number_digit option must exist in the parent. Frameless defaults become
                    // 0, 0 and the count. When frameless is already checked, the first three
                    // grade/class controls receive the same values, so at least three such
                    // controls are needed.
                    ucNumberList[0].numericUpDown.Value = int.Parse(number[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                    //フレームレスは番号入力に指定できないため、デフォルト値をセット(テスト取込み時のみ)
                    frameLess_defaultDigitList[0] = "0";
                    frameLess_defaultDigitList[1] = "0";
                    frameLess_defaultDigitList[2] = number[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                    //フレームレスに強制上書き
                    if (this.rbtnAFrameLessType.IsChecked == true)
                    {
                        this.ucGradeClassNumberList[0].numericUpDown.Value = 0;
                        this.ucGradeClassNumberList[1].numericUpDown.Value = 0;
                        this.ucGradeClassNumberList[2].numericUpDown.Value = int.Parse(number[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                    }
                }
                else if (numberType == MainModel.numberType.gradeClassNumber)
                {
                    //アカウント移行のための処理-----------
                    //SNマークシートを削除する
                    for (int i = this.sheetDt.Rows.Count - 1; i >= 0; i--)
                    {
                        // Same pruning as the number branch, but testing bit 0 (value 1).
                        // markGroupType 5 also has this bit set, so it is removed here as well.
                        if ((!this.sheetDt.Rows[i].IsNull("markGroupType") && (((long)this.sheetDt.Rows[i]["markGroupType"] & (1 << 0)) == (1 << 0))
                            || this.customizeSheetList.Contains(this.sheetDt.Rows[i]["type"].ToString())
                            || this.sheetDt.Rows[i]["markGroupType"].ToString().Length == 0))
                        {
                            this.sheetDt.Rows.Remove(this.sheetDt.Rows[i]);
                        }
                    }

                    rdbGradeClassNumber.IsChecked = true;
                    DataRow[] number = ds.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                    var numberDigitArray = ((string)number[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()]).Split('|');
                    // nowNumberDigitList keeps the parent's split digit counts even when the count
                    // check below fails and no control is updated.
                    this.nowNumberDigitList = ((string)number[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()]).Split('|');

                    //フレームレスは指定できないため、デフォルト値をセット(テスト取込み時のみ)
                    if (this.ucGradeClassNumberList.Count == numberDigitArray.Length)
                    {
                        for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
                        {
                            this.ucGradeClassNumberList[i].numericUpDown.Value = int.Parse(numberDigitArray[i]);
                            //フレームレスは指定できないため、デフォルト値をセット(テスト取込み時のみ)
                            frameLess_defaultDigitList[i] = numberDigitArray[i];
                        }
                    }
                }
                else if (numberType == MainModel.numberType.customize)
                {
                    //アカウント移行のための処理-----------
                    //SNマークシートを削除する
                    for (int i = this.sheetDt.Rows.Count - 1; i >= 0; i--)
                    {
                        // The custom format keeps only rows whose type appears in
                        // customizeSheetList and drops every other sheet.
                        if (!this.customizeSheetList.Contains(this.sheetDt.Rows[i]["type"].ToString()))
                        {
                            this.sheetDt.Rows.Remove(this.sheetDt.Rows[i]);
                        }
                    }

                    rdbCustom.IsChecked = true;
                    DataRow[] number = ds.Tables[DataunitEntity.GetTableName_OptionTable()].Select(DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                    var customDigitNumberArray = ((string)number[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()]).Split('|');

                    if (this.ucCustomizeNumberList.Count == customDigitNumberArray.Length)
                    {
                        for (int i = 0; i < this.ucCustomizeNumberList.Count; i++)
                        {
                            this.ucCustomizeNumberList[i].numericUpDown.Value = int.Parse(customDigitNumberArray[i]);
                        }
                    }




                }

                // The conversion settings come from the parent's key ID, not this test's, so the
                // subject converts numbers the way its parent does.
                this.convertNumber.SetStringConvertSettingDataset(long.Parse(ds.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString())
                , this.dataunitEntity.ConnectionString, numberType);

                // The number type group and the digit stack are disabled, so the user cannot move
                // away from the parent's format.
                this.gbxNumberType.IsEnabled = false;
                this.stackNumber.IsEnabled = false;
            }


            // Disposes only the DataSet loaded here; the one loaded inside getParentNumberType is
            // a separate instance.
            ds.Dispose();
        }

        /// <summary>
        /// 「変更」時の変更箇所をセットする。
        /// </summary>
        private void SetEnabledControl()
        {

            // Runs only for an existing test. It locks settings that stored data no longer allows
            // to change: the dedicated test choice, the number layout, the number settings when a
            // Classroom name list is in use, and the sheet type.
            if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                //専用テスト有りか判別
                var examRows = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(r => r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "isPriderenTest").ToArray()
                ;
                // The mere presence of an isPriderenTest option marks a dedicated test, whatever
                // its value.
                if (examRows.Length > 0)
                {
                    //専用テストを利用する
                    this.stpPrideren.Visibility = Visibility.Visible;
                    // A dedicated test keeps its panels visible but disabled, with the use option
                    // checked.
                    this.stpPrideren.IsEnabled = false;
                    this.stpPriderenTestProperty.Visibility = Visibility.Visible;
                    this.rbtnUsePriderenTest.IsChecked = true;
                }
                else
                {
                    //専用テストでない場合は番号の桁数、形式コントロールを利用不可
                    if (this.stpPrideren.Visibility == Visibility.Visible)
                    {
                        this.stpPrideren.IsEnabled = false;
                    }
                    this.rbtnNotUsePriderenTest.IsChecked = true;
                    // The handler is invoked directly because checking the radio in code does not
                    // raise Click, and without the call its logic would not run.
                    this.rbtnNotUsePriderenTest_Click(null, null);
                }

                //テスト番号変更出来るかどうかチェック
                var testid = long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
                // The same SQLite connection string is passed for both database pairs. When the
                // test number may not change, the digit stack is disabled.
                bool isTestNumberChangeable = DataunitManager.ChangeableTestNumber(testid
                                                            , dataunitEntity, dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite
                                                            , dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite);
                if (!isTestNumberChangeable)
                {
                    this.stackNumber.IsEnabled = false;
                }

                if (this.isCheckcUsedNameList_GoogleClassroom)
                {
                    // When the Classroom name list is in use, the whole number setting group is
                    // disabled.
                    this.gbxNumberSetting.IsEnabled = false;
                }

                //シートタイプ変更出来るかどうかチェック
                switch (this.sheetType)
                {
                    // For the two SN-0431 sheet types, any read sheet disables the sheet panel and
                    // returns at once, which skips the pruning below. If no sheet has been read
                    // but question settings exist, sheetDt is cut down to those two types only.
                    case "SN-0431L":
                    case "SN-0431R":
                        //読取ってるかどうか
                        bool isSheetRead = ScannedDataEntityUseDataUnit.GetExistReadSheet(
                                dataunitEntity.ConnectionString, testid,
                                Core.BaseDAO.DBType.SQLite);
                        if (isSheetRead)
                        {
                            this.sPanelSheetSetting.IsEnabled = false;
                            return;
                        }

                        //設問設定しているかどうか
                        if (Definition.QuestionSetting.QuestionSettingEntity.CheckRegistedQuestionSetting(dataunitEntity.ConnectionString, testid, Core.BaseDAO.DBType.SQLite))
                        {
                            //シートの種類を絞り込む
                            //SN-％以外のシートを削除する
                            for (int i = this.sheetDt.Rows.Count - 1; i >= 0; i--)
                            {
                                string type = this.sheetDt.Rows[i]["type"].ToString();
                                switch (type)
                                {
                                    case "SN-0431L":
                                    case "SN-0431R":
                                        break;
                                    default:
                                        this.sheetDt.Rows.Remove(this.sheetDt.Rows[i]);
                                        break;
                                }
                            }
                        }
                        break;
                    default:
                        //汎用マークシートは設問設定する場合はすべてのシートを使用可としているので
                        //マークシートタイプに変更できるチェックをしない。
                        if (!DataunitManager.ChangeableTestSheetType(testid,
                            dataunitEntity, dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite,
                            dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite
                            , dataunitEntity.ConnectionString, Core.BaseDAO.DBType.SQLite
                            ))
                        {
                            this.sPanelSheetSetting.IsEnabled = false;
                            this.gbxSheetType.IsEnabled = false;
                            this.stpFrameLessType.IsEnabled = false;
                        }
                        break;
                }
            }


        }

        /// <summary>
        /// Depth-first search of the XML tree for a test node. As folder elements of type subject
        /// or grade are visited, their name attributes are written into the ref parameters
        /// subjectName and grade. Those values carry over into later siblings and deeper calls. A
        /// test element matches when targetSubjectName equals the current subjectName and its times
        /// attribute equals times. A child's match replaces the node's own, and later siblings
        /// replace earlier ones, so the last match in pre-order wins. Null means no match.
        /// </summary>
        private XmlNode RecursiveShowToTreeNodeForDigitalScoring(XmlNode Parentnode, long parentID, DataunitEntity dataunitEntity, SheetInfoEntity sheetInfoEntity, ref List<long> addExamIDList,
            string settingConnectionString, string readSettingConnectionString, string targetSubjectName, ref string subjectName, string targetGrade, ref string grade,
            string times)
        {
            XmlNode result = null;

            foreach (XmlNode node in Parentnode.ChildNodes)
            {
                var ds = dataunitEntity.GetDataunitDs(-1/*parentTreeNode.Tag と同義*/);
                TestData.EnumTestType type = TestData.EnumTestType.folder;


                switch (node.Name)
                {
                    case "folder":
                        {
                            var attr = ((XmlElement)node).GetAttribute("type");

                            switch (attr)
                            {
                                case "subject":
                                    subjectName = ((XmlElement)node).GetAttribute("name");
                                    break;
                                case "grade":
                                    grade = ((XmlElement)node).GetAttribute("name");
                                    break;
                            }
                        }
                        break;
                    case "test":
                        // GetAttribute returns an empty string for a missing attribute, so a test
                        // element without times matches only when times is empty.
                        if (targetSubjectName == subjectName && ((XmlElement)node).GetAttribute("times") == times)
                        {
                            result = node;
                        }
                        break;
                }
                // Every child is searched recursively, whatever its name, including folders and
                // test nodes, so matches at any depth are found.
                XmlNode childResult = RecursiveShowToTreeNodeForDigitalScoring(node, parentID, dataunitEntity, sheetInfoEntity, ref addExamIDList,
                    settingConnectionString, readSettingConnectionString, targetSubjectName, ref subjectName, targetGrade,
                    ref grade, times);
                if (childResult != null)
                {
                    result = childResult;
                }


            }
            return result;
        }
        #endregion

    }

}
