/*
 * Handles the OK button of the test settings window. It checks the user's choices, builds a set of
 * named options for a data unit, and then either creates a new unit or updates the existing one
 * before closing the dialog with a true result. Three paths shape the options first: a Prideren
 * test path that gets its name, sheet type and properties from NorderoSetting, a frameless-sheet
 * path that builds a sheet type code from size and side, and the sheet-type path. Whether the unit
 * is new depends on whether dataunitDs's key table is empty: new units go through
 * MainModel.SetDatataTable and DataunitManager.AddDataunit, while existing ones have their option
 * rows rewritten in place and go through DataunitManager.EditDataunit. A failed check shows a
 * message box and returns before any unit is added or edited, which leaves the dialog open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Core;
using DataunitIF;
using Definition;
using static Definition.Enums;
using Definition.License;
using ReportCreatorIF;
using ScannedDataIF;

namespace MarkKun3
{
    public partial class TestWindow : Window
    {
        /// <summary>
        /// Runs the checks in order and stops at the first failure. Later checks depend on earlier
        /// steps: the Prideren path fills tbxTestName and cmbSheetType and sets the numbering
        /// radios, and only then do the common name, sheet-type and key-type checks read those
        /// controls.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Timestamp of fourteen digits (year, month, day, hour, minute, second), taken once
            // per click so that CreatePropertyHt and SetQuestionDataForDigitalScoring receive the
            // same value.
            string dataStr = DateTime.Now.ToString("yyyyMMddHHmmss");

            // Stays null unless the Prideren path runs for a test that is not being edited. Its
            // only later use, SetQuestionDataForDigitalScoring, is guarded by the same visibility
            // and radio conditions plus isPriderenTestEdit being false.
            NorderoSetting norderoSetting = null;
            // Starts empty and is replaced by CreatePropertyHt's result on the Prideren path. For
            // a new Prideren unit this table becomes the option set itself, so every key it holds
            // is later stored as a data unit option.
            Hashtable dataConvertProp = new Hashtable();
            // Prideren path, taken only while its panel is shown and the use radio is checked. The
            // frameless branch below is an else-if, so a checked Prideren radio wins over a
            // checked frameless radio.
            if (stpPrideren.Visibility == Visibility.Visible && ((bool)rbtnUsePriderenTest.IsChecked) == true)
            {
                // Values gathered from the subject, textbook, grade and times controls and passed
                // to NorderoSetting. Pieces that the chosen subject does not use stay empty, for
                // example kyokasyoSubject and prideren_kamoku outside science.
                string number_digit = "";
                string sheetType = "";
                string gradeName = "";
                string str_number_digit = "";
                string kyokasyoSubject = "";
                string prideren_kamoku = "";

                // When an existing Prideren test is being edited, nothing is re-validated or
                // rebuilt here. The test name and sheet type already in the window are kept, and
                // only the classroom flag and the numbering radios below are reset.
                if (!isPriderenTestEdit)
                {
                    // Each panel is checked only while it is visible, so a hidden panel never
                    // blocks the click. One of social, math or science must be selected.
                    if (stpNorderoSubject.Visibility == Visibility.Visible)
                    {
                        if (!((bool)rbtnSocial.IsChecked ||
                                (bool)rbtnMath.IsChecked ||
                                (bool)rbtnScience.IsChecked))
                        {
                            System.Windows.MessageBox.Show("教科を選択してください。",
                                                            ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                            MessageBoxButton.OK,
                                                            MessageBoxImage.Asterisk);
                            return;
                        }
                    }

                    // The textbook choice matters to the science branch, which reads the checked
                    // radio inside stpNorderoBook.
                    if (stpNorderoBook.Visibility == Visibility.Visible)
                    {
                        if ((bool)rbtnKeirin.IsChecked == false &&
                            (bool)rbtnTokyoShoseki.IsChecked == false)
                        {
                            System.Windows.MessageBox.Show("教科書を選択してください。",
                                                            ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                            MessageBoxButton.OK,
                                                            MessageBoxImage.Asterisk);
                            return;
                        }
                    }

                    // A grade must be selected whenever the grade/times panel is shown. The grade
                    // text is later turned into gradeName.
                    if (stpNorderoGradeTimes.Visibility == Visibility.Visible && cmbGrade.SelectedIndex == -1)
                    {
                        System.Windows.MessageBox.Show("学年を選択してください。",
                                                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Asterisk);
                        return;
                    }

                    // The times check passes when either combo has a selection, because science
                    // reads cmbQuestionTimes and the other subjects read cmbTimes.
                    if (stpNorderoGradeTimes.Visibility == Visibility.Visible && 
                        cmbTimes.SelectedIndex == -1 && cmbQuestionTimes.SelectedIndex == -1)
                    {
                        System.Windows.MessageBox.Show("回数を選択してください。",
                                                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Asterisk);
                        return;
                    }

                    // The score is required while its panel is visible, because the math branch
                    // reads the content of the checked score radio.
                    if (stpNorderoScore.Visibility == Visibility.Visible)
                    {
                        if ((bool)rbtnScore100.IsChecked == false && 
                            (bool)rbtnScore50.IsChecked == false)
                        {
                            System.Windows.MessageBox.Show("点数を選択してください。",
                                                            ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                            MessageBoxButton.OK,
                                                            MessageBoxImage.Asterisk);
                            return;
                        }
                    }

                    // The subject decides which controls feed the setting. Math takes its times
                    // from cmbTimes and number_digit from the score radio. Social takes its times
                    // from cmbTimes and leaves number_digit empty. Science, the fallback when
                    // neither math nor social is checked, takes the textbook radio, lblQuestion
                    // and cmbQuestionTimes.
                    PriderenSubject priderenSubject;
                    if ((bool)rbtnMath.IsChecked == true)
                    {
                        priderenSubject = PriderenSubject.math;
                        // prideren_Subject is a field rather than a local, because
                        // SetQuestionDataForDigitalScoring reads it after the data unit has been
                        // added.
                        prideren_Subject = "数学";
                        // Stores the combo's zero-based index as text, not its label: the third
                        // entry gives "2". The visible label goes to sheetType instead.
                        str_number_digit = cmbTimes.SelectedIndex.ToString();
                        sheetType = cmbTimes.Text;
                        // Takes the content of the first checked radio in the score panel. First
                        // throws when no radio is checked; the score check above prevents that
                        // while the panel is visible.
                        number_digit = (from stp in new[] { stpNorderoScore }
                                        from rb in stp.Children.OfType<RadioButton>()
                                        where (bool)rb.IsChecked
                                        select rb.Content).First().ToString();
                    }
                    else if ((bool)rbtnSocial.IsChecked == true)
                    {
                        priderenSubject = PriderenSubject.social;
                        prideren_Subject = "社会";
                        str_number_digit = cmbTimes.SelectedIndex.ToString();
                        sheetType = cmbTimes.Text;
                    }
                    else
                    {
                        // Reached when neither math nor social is checked, which the subject check
                        // above limits to science while the subject panel is visible.
                        priderenSubject = PriderenSubject.science;
                        prideren_Subject = "理科";
                        // Takes the content of the first checked textbook radio. First throws when
                        // no radio is checked, which the textbook check prevents while that panel
                        // is visible.
                        kyokasyoSubject = (from stp in new[] { stpNorderoBook }
                                           from rb in stp.Children.OfType<RadioButton>()
                                           where (bool)rb.IsChecked
                                           select rb.Content).First().ToString();
                        // The same lblQuestion text is used both as number_digit and as
                        // prideren_kamoku, and both are passed to CreatePropertyHt.
                        number_digit = lblQuestion.Content.ToString();
                        prideren_kamoku = number_digit;
                        str_number_digit = cmbQuestionTimes.SelectedIndex.ToString();
                        sheetType = cmbQuestionTimes.Text;
                    }

                    // Appends the grade suffix to the combo text, so a grade text of "3" becomes
                    // "3年生".
                    gradeName = cmbGrade.Text + "年生";

                    // At least one grade/class/number digit box must be above zero. Digits 0, 0, 2
                    // pass and digits 0, 0, 0 stop the click. The common path repeats this rule
                    // later for grade-class mode.
                    bool isZeroDigit2 = false;
                    List<UcNumber> ucNumbers = ucGradeClassNumberList;
                    foreach (var item in ucNumbers)
                    {
                        if (item.numericUpDown.Value > 0)
                        {
                            isZeroDigit2 = true;
                            break;
                        }
                    }
                    if (!isZeroDigit2)
                    {
                        System.Windows.MessageBox.Show("番号欄は全て0桁での登録は出来ません。",
                                                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Asterisk);
                        return;
                    }

                    norderoSetting = new NorderoSetting();
                    // The setting object is built here and kept in norderoSetting. It is used
                    // again after the data unit is added, to write question data for digital
                    // scoring.
                    norderoSetting.CreateNorderoSetting(parentID,
                                                                this.lblNendo.Content.ToString() + "年度",
                                                                priderenSubject,
                                                                kyokasyoSubject,
                                                                gradeName,
                                                                number_digit,
                                                                str_number_digit);

                    // The year label gets the 年度 suffix here as it does in CreateNorderoSetting.
                    // The returned Hashtable later becomes the option set, so any key it already
                    // holds must not be added again with Hashtable.Add, which throws on a
                    // duplicate key.
                    dataConvertProp = norderoSetting.CreatePropertyHt(this.lblNendo.Content.ToString() + "年度",
                                                                            priderenSubject,
                                                                            gradeName,
                                                                            sheetType,
                                                                            number_digit,
                                                                            kyokasyoSubject,
                                                                            prideren_kamoku,
                                                                            dataStr);

                    // Writes the generated test name and sheet type into the window controls. The
                    // common checks, the sheet info lookup and the option writes below then read
                    // them like user input.
                    this.tbxTestName.Text = norderoSetting.GetNorderoTestName();
                    this.cmbSheetType.Text = norderoSetting.GetSheetType();
                }

                // Both Prideren cases, new and edited, clear the classroom flag and force
                // grade-class numbering. The key-type checks, the digit checks and the
                // number_digit rewrite in the edit path read these radios.
                isCreateGoogleClassroomSetting = false;

                rdbNumber.IsChecked = false;
                rdbGradeClassNumber.IsChecked = true;
            }
            else if (rbtnAFrameLessType.IsChecked == true)
            {
                // A sheet type code is generated by default. When a unit is being edited (the key
                // table already has a row) and a .sssetting file named after sheetType exists
                // under the FreeFormat folder, the current cmbSheetType text is kept instead.
                bool setFrameLess = true;
                if (dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
                {
                    // An empty RootSaveDirectoryPath makes Path.Combine return just "FreeFormat",
                    // so the file is then looked up relative to the current working directory.
                    string rootDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "FreeFormat");
                    if (System.IO.File.Exists(Path.Combine(rootDirectoryPath, sheetType + ".sssetting")))
                    {
                        setFrameLess = false;
                    }
                }

                if (setFrameLess == true)
                {
                    // Builds the frameless code from size and then side: A4 with DoubleSide gives
                    // "SN-PFLA4D", and B5 with SingleSide gives "SN-PFLB5S". A size outside the
                    // five cases leaves only the side letter, and a side outside the two cases
                    // leaves only the size part.
                    string strTemp = "";
                    switch (frameLessSheetSize)
                    {
                        case FrameLessSheetSize.A5:

                            strTemp = "SN-PFLA5";
                            break;
                        case FrameLessSheetSize.A4:

                            strTemp = "SN-PFLA4";
                            break;
                        case FrameLessSheetSize.A3:

                            strTemp = "SN-PFLA3";
                            break;
                        case FrameLessSheetSize.B5:

                            strTemp = "SN-PFLB5";
                            break;
                        case FrameLessSheetSize.B4:

                            strTemp = "SN-PFLB4";
                            break;
                    }

                    switch (frameLessSheetSide)
                    {
                        case FrameLessSheetSide.SingleSide:

                            strTemp = strTemp + "S";
                            break;
                        case FrameLessSheetSide.DoubleSide:

                            strTemp = strTemp + "D";
                            break;
                    }
                    // Writing the code into cmbSheetType means the sheet info lookup and the
                    // empty-sheet-type check below see the generated value.
                    cmbSheetType.Text = strTemp;
                }
                // Frameless sheets, like Prideren tests, are registered with grade-class
                // numbering, so the number-type options below follow the grade-class rules.
                rdbNumber.IsChecked = false;
                rdbGradeClassNumber.IsChecked = true;
            }

            // The trimmed name is the one stored and compared against other units, so a name made
            // only of spaces counts as empty. The message prefix comes from the name field.
            string testName = tbxTestName.Text.Trim();
            if (testName.Length == 0)
            {
                System.Windows.MessageBox.Show(name + "名を入力してください。",
                                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Asterisk);
                return;
            }

            // A sheet type is needed before the sheet info lookup below, which searches by this
            // text.
            if (cmbSheetType.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("シート型番を設定してください。",
                                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Asterisk);
                return;
            }

            // The start date is required because both the new-unit and the edit paths store it as
            // the startDate option.
            if (dpStartDate.SelectedDate == null)
            {
                System.Windows.MessageBox.Show("開始日を設定してください。",
                                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Asterisk);
                return;
            }

            // Looks up the chosen sheet type in the sheet info source, which uses SQLite and the
            // custom sheet directory.
            string[] sheetTypeNames = { cmbSheetType.Text };
            SheetInfoEntity sieSheetInfo =
                    SheetInfoEntity.CreateSheetInfoEntity(sheetInfoConnectionString,
                                                                customSheetDirectoryPath,
                                                                sheetTypeNames,
                                                                Core.BaseDAO.DBType.SQLite);

            System.Data.DataTable dtSheetTypeInfo = sieSheetInfo.GetSheettypenameAndKeyTypeDt();

            // Takes the key type from the first returned row. Rows[0] and int.Parse need the
            // lookup to return a row whose key type column holds an integer; otherwise an
            // exception is thrown here instead of a message being shown.
            int keyType = int.Parse(dtSheetTypeInfo.Rows[0][SheetInfoEntity.GetColumnName_SheetTypeAndKeyTypeDt_KeyType()].ToString());

            // Checks that the key type fits the numbering mode, and is skipped for frameless
            // sheets. Key types 4 and 5 refuse plain number mode, and key type 1 (next check)
            // refuses grade-class mode. Custom mode is not checked against the key type.
            if (rbtnAFrameLessType.IsChecked == false &&
                (rdbNumber.IsChecked == true && (keyType == 5 || keyType == 4)))
            {
                System.Windows.MessageBox.Show("この型番は年クラス番号にしか対応していません。",
                                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Asterisk);
                return;
            }

            if (rbtnAFrameLessType.IsChecked == false && rdbGradeClassNumber.IsChecked == true && keyType == 1)
            {
                System.Windows.MessageBox.Show("この型番は年クラス番号に対応していません。",
                                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Asterisk);
                return;
            }
            else if ((rdbGradeClassNumber.IsChecked == true ||
                        (rdbCustom.IsChecked == true &&
                            this.ucCustomizeNumberList[0].gbxNumber.Visibility == Visibility.Visible)))
            {
                // isZeroDigit becomes true as soon as a box above zero is found, so a false value
                // after the loop means every box is zero.
                bool isZeroDigit = false;
                List<UcNumber> ucNumbers;
                if (rdbGradeClassNumber.IsChecked == true)
                {
                    ucNumbers = ucGradeClassNumberList;
                }
                else
                {
                    ucNumbers = ucCustomizeNumberList;
                }

                foreach (var item in ucNumbers)
                {
                    if (item.numericUpDown.Value > 0)
                    {
                        isZeroDigit = true;
                        break;
                    }
                }
                if (!isZeroDigit)
                {
                    System.Windows.MessageBox.Show("番号欄は全て0桁での登録は出来ません。",
                                                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Asterisk);
                    return;
                }
            }

            // Number conversion settings are checked only while the numbering panel is enabled and
            // only on the sheet-type path. For the active mode, CheckConvertNumberDigit runs only
            // if that mode's conversion table has rows. An empty table leaves errMsg empty, and
            // the check passes.
            if (this.stackNumber.IsEnabled == true)
            {
                if (rbtnAFrameLessType.IsChecked == false && rbtnUsePriderenTest.IsChecked == false)
                {
                    string errMsg = string.Empty;

                    if (rdbNumber.IsChecked == true)
                    {
                        // Each numbering mode's conversion table is found by the enum member's
                        // name, for example numberType.number.ToString().
                        if (convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.number.ToString()].Rows.Count > 0)
                        {
                            errMsg = convertNumber.CheckConvertNumberDigit(MainModel.numberType.number, ucNumberList);
                        }
                    }
                    else if (rdbGradeClassNumber.IsChecked == true)
                    {
                        if (convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.gradeClassNumber.ToString()].Rows.Count > 0)
                        {
                            errMsg = convertNumber.CheckConvertNumberDigit(MainModel.numberType.gradeClassNumber, ucGradeClassNumberList);
                        }
                    }
                    else
                    {
                        if (convertNumber.stringConvertSettingDs.Tables[MainModel.numberType.customize.ToString()].Rows.Count > 0)
                        {
                            errMsg = convertNumber.CheckConvertNumberDigit(MainModel.numberType.customize, ucCustomizeNumberList);
                        }
                    }

                    // Any text returned by CheckConvertNumberDigit is appended to the fixed
                    // message after a line break.
                    if (errMsg.Length > 0)
                    {
                        System.Windows.MessageBox.Show("番号変換設定でエラーがあるため登録が出来ません。 \n\r" + errMsg,
                                                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Asterisk);
                        return;
                    }
                }
            }

            // The explanation window can appear only when the license options contain "c4th", the
            // user config flag IsCheckedC4thDescriptionAgain is false, and the test is not a
            // questionnaire. bool.Parse requires the stored flag to be "true" or "false" in any
            // letter case.
            License testLicense = License.GetLicense();
            bool IsCheckedC4thDescriptionAgain = bool.Parse(ConfigControler.GetUserConfigValue("IsCheckedC4thDescriptionAgain", "false"));

            if (testLicense.LicenseOptions_org.Contains("c4th") &&
                !IsCheckedC4thDescriptionAgain && 
                testType != TestData.EnumTestType.questionnaire)
            {
                // isZero ends up true when any grade-class box, or any visible custom box, is
                // zero. In plain number mode the window is shown regardless of the digit value.
                bool isZero = false;
                if (rdbGradeClassNumber.IsChecked == true ||
                        (rdbCustom.IsChecked == true &&
                            this.ucCustomizeNumberList[0].gbxNumber.Visibility == Visibility.Visible))
                {

                    List<UcNumber> ucNumbers;
                    if (rdbGradeClassNumber.IsChecked == true)
                    {
                        ucNumbers = ucGradeClassNumberList;
                    }
                    else
                    {
                        ucNumbers = ucCustomizeNumberList;
                    }

                    foreach (var item in ucNumbers)
                    {
                        // Unlike the earlier rule, which needs one box above zero, this looks for
                        // any box equal to zero: 2, 0, 3 opens the window, and 2, 1, 3 does not.
                        if (item.numericUpDown.Value == 0)
                        {
                            isZero = true;
                            break;
                        }
                    }
                }
                if (isZero == true || rdbNumber.IsChecked == true)
                {
                    var w = new C4th_TestExplanationWindow();
                    w.Owner = this;
                    w.Title = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
                    // Closing the explanation window with a false result cancels the whole click
                    // before anything is saved.
                    if ((bool)w.ShowDialog() == false)
                    {
                        return;
                    }
                }
            }

            // An empty key table means a new data unit is being created; otherwise key table row 0
            // is the unit being edited.
            if (dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows.Count == 0)
            {
                // Duplicate checks run only when a subject (selectKamoku) is set. Among units
                // under the same PARENTID, the click is refused when a unit has the same name or
                // when its 科目 option already holds the same subject.
                if (!string.IsNullOrEmpty(selectKamoku))
                {
                    DataRow[] rows = dataunitEntity.KeyDt.Select("PARENTID = '" + parentID.ToString() + "'");
                    for (int i = 0; i < rows.Length; i++)
                    {
                        if (rows[i]["DATAUNITNAME"].ToString() == testName)
                        {
                            System.Windows.MessageBox.Show("既にその" + name + "名は登録されています。 \n\r",
                                                            ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                            MessageBoxButton.OK,
                                                            MessageBoxImage.Asterisk);
                            return;
                        }


                        if (!string.IsNullOrEmpty(selectKamoku))
                        {

                            // Single quotes in the subject are doubled, which is how a quote is
                            // written inside a DataTable.Select string literal, so a subject such
                            // as a'b matches itself.
                            DataRow[] dataOptionRows = dataunitEntity.OptionDt.Select("DATAUNITID = '" +
                                                                        rows[i]["DATAUNITID"].ToString() +
                                                                        "' AND DATAUNITOPTIONNAME = '科目' AND DATAUNITOPTIONTYPE = '" +
                                                                        selectKamoku.Replace("'", "''") + "'");
                            if (dataOptionRows.Length > 0)
                            {
                                System.Windows.MessageBox.Show("試験内に同じ" + KamokuErrorName + "が設定されているため登録が出来ません。 \n\r",
                                                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                                MessageBoxButton.OK,
                                                                MessageBoxImage.Asterisk);
                                return;
                            }
                        }
                    }
                }

                // When distributed scoring is offered, one of its two radios must be chosen,
                // because the option is later stored from the Use radio.
                if (this.gbxUseDistributedScoring.Visibility == Visibility.Visible)
                {
                    if ((bool)rbtUseDistributedScoring_Use.IsChecked == false && (bool)rbtUseDistributedScoring_NotUse.IsChecked == false)
                    {
                        System.Windows.MessageBox.Show("分散採点を利用する／しないを選択してください。",
                                                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Asterisk);
                        return;
                    }
                }

                // Option set for the new unit; SetDatataTable turns each key into an option row.
                // Hashtable.Add throws ArgumentException on a repeated key, so option names added
                // below must not repeat earlier ones or custom property names.
                Hashtable setDataunitOptionHt = new Hashtable();
                setDataunitOptionHt.Add("startDate", dpStartDate.SelectedDate);

                string str_numberType = "";
                string str_number_digit = "";
                // Records the Prideren radio state in user config whenever isPrideren is set,
                // before the remaining checks run.
                if (isPrideren == true)
                {
                    ConfigControler.SetUserConfigValue("IsCheckedUsePriderenTest", ((bool)rbtnUsePriderenTest.IsChecked).ToString());
                }
                // The Prideren path drops the table just built, uses CreatePropertyHt's result,
                // and adds startDate to it again. The SetQuestionDataForDigitalScoring step later
                // reads that table's "sheetType" entry, so only the other paths add sheetType
                // here.
                if (stpPrideren.Visibility == Visibility.Visible && rbtnUsePriderenTest.IsChecked == true)
                {
                    setDataunitOptionHt = dataConvertProp;
                    setDataunitOptionHt.Add("startDate", dpStartDate.SelectedDate);
                }
                else
                {
                    setDataunitOptionHt.Add("sheetType", cmbSheetType.Text);
                }

                // number_digit joins each digit box value with "|" in list order. Boxes 1, 2, 3
                // give "1|2|3", and zero boxes are kept, so 1, 0, 2 gives "1|0|2". str_numberType
                // and str_number_digit keep the same values for the user config writes after
                // saving.
                if (stpPrideren.Visibility == Visibility.Visible && rbtnUsePriderenTest.IsChecked == true)
                {
                    setDataunitOptionHt.Add("numberType", (int)MainModel.numberType.gradeClassNumber);
                    string number_digit = "";
                    for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                    {
                        if (number_digit.Length > 0)
                        {
                            number_digit += "|";
                        }
                        number_digit += ucGradeClassNumberList[i].numericUpDown.Value;
                    }
                    setDataunitOptionHt.Add("number_digit", number_digit);
                    str_numberType = ((int)MainModel.numberType.gradeClassNumber).ToString();
                    str_number_digit = number_digit;
                }
                else
                {
                    // Frameless sheets store grade-class numbering in the same joined form; the
                    // previous step forced the grade-class radio on for them.
                    if (rbtnAFrameLessType.IsChecked == true)
                    {
                        setDataunitOptionHt.Add("numberType", (int)MainModel.numberType.gradeClassNumber);
                        string number_digit = "";
                        for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                        {
                            if (number_digit.Length > 0)
                            {
                                number_digit += "|";
                            }
                            number_digit += ucGradeClassNumberList[i].numericUpDown.Value;
                        }
                        setDataunitOptionHt.Add("number_digit", number_digit);
                        str_numberType = ((int)MainModel.numberType.gradeClassNumber).ToString();
                        str_number_digit = number_digit;
                    }
                    else if (rdbNumber.IsChecked == true)
                    {
                        // Plain number mode stores the single box value as it is, not as a joined
                        // string.
                        setDataunitOptionHt.Add("numberType", (int)MainModel.numberType.number);
                        setDataunitOptionHt.Add("number_digit", ucNumberList[0].numericUpDown.Value);
                        str_numberType = ((int)MainModel.numberType.number).ToString();
                        str_number_digit = ucNumberList[0].numericUpDown.Value.ToString();
                    }
                    else if (rdbGradeClassNumber.IsChecked == true)
                    {
                        setDataunitOptionHt.Add("numberType", (int)MainModel.numberType.gradeClassNumber);
                        string number_digit = "";
                        for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                        {
                            if (number_digit.Length > 0)
                            {
                                number_digit += "|";
                            }
                            number_digit += ucGradeClassNumberList[i].numericUpDown.Value;
                        }
                        setDataunitOptionHt.Add("number_digit", number_digit);
                        str_numberType = ((int)MainModel.numberType.gradeClassNumber).ToString();
                        str_number_digit = number_digit;
                    }
                    else if (rdbCustom.IsChecked == true)
                    {
                        // Custom mode always stores the customize number type. The digit string is
                        // built only while the custom boxes are visible.
                        setDataunitOptionHt.Add("numberType", (int)MainModel.numberType.customize);
                        if (ucCustomizeNumberList[0].gbxNumber.Visibility == Visibility.Visible)
                        {
                            string number_digit = "";
                            for (int i = 0; i < ucCustomizeNumberList.Count; i++)
                            {
                                if (number_digit.Length > 0)
                                {
                                    number_digit += "|";
                                }
                                number_digit += ucCustomizeNumberList[i].numericUpDown.Value;
                            }
                            setDataunitOptionHt.Add("number_digit", number_digit);
                            str_numberType = ((int)MainModel.numberType.customize).ToString();
                            str_number_digit = number_digit;
                        }
                        else
                        {
                            // With the custom digit boxes hidden, the unit stores "NONE" and turns
                            // isUsedNamelist off. str_numberType and str_number_digit stay empty
                            // and are later saved to user config as empty strings.
                            setDataunitOptionHt.Add("number_digit", "NONE");
                            setDataunitOptionHt.Add("isUsedNamelist", "false");
                        }
                    }
                }

                // Each custom property is stored under its own name with the value currently in
                // its control.
                if (customDataunitPropertyManager.ExistsCustomProperties)
                {
                    foreach (string propName in customDataunitPropertyManager.PropertyNameList)
                    {
                        setDataunitOptionHt.Add(propName, customDataunitPropertyManager.GetControlValue(propName));
                    }
                }

                // The 科目 option is always written, as an empty string when no subject is selected,
                // so the subject lookup on other units can compare against it.
                if (string.IsNullOrEmpty(selectKamoku))
                {
                    setDataunitOptionHt.Add("科目", "");
                }
                else
                {
                    setDataunitOptionHt.Add("科目", selectKamoku);
                }

                // This block applies only when ApplicationDisplayName equals one of the three
                // listed names. Any other name stores only isUsedNamelist_GoogleClassroom as
                // false.
                if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点" ||
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2" ||
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
                {
                    if (testType == TestData.EnumTestType.test)
                    {
                        // The HideNamePart checkbox is found by name among
                        // stackPanelDigitalScoring's children, and each child is treated as a
                        // Control during the search. When the checkbox is absent, the option is
                        // not written.
                        CheckBox chkHideNamePart = null;
                        foreach (Control ctl in this.stackPanelDigitalScoring.Children)
                        {
                            if (ctl.Name == "chkHideNamePart")
                            {
                                chkHideNamePart = (CheckBox)ctl;
                                break;
                            }
                        }
                        if (chkHideNamePart != null)
                        {
                            setDataunitOptionHt.Add("HideNamePart", chkHideNamePart.IsChecked);
                        }
                    }

                    // VisibleStudentInfo is stored both as a unit option and as a user config
                    // value.
                    setDataunitOptionHt.Add("VisibleStudentInfo", (bool)chkVisibleStudentInfo.IsChecked);
                    ConfigControler.SetUserConfigValue("VisibleStudentInfo", ((bool)chkVisibleStudentInfo.IsChecked).ToString());

                    //クラスルームのクラス設定で決定ボタンを押していれば
                    if (this.GCR_SettingClassWindow != null && this.GCR_SettingClassWindow.DialogResult == true)
                    {
                        // Course work is created only for non-Prideren tests and only after the
                        // class window has selected at least one course. Otherwise the click stops
                        // here, before any data unit is added.
                        if ((bool)rbtnNotUsePriderenTest.IsChecked == true)
                        {
                            if (this.GCR_SettingClassWindow.IsExistsTargetCourses == false)
                            {
                                System.Windows.MessageBox.Show("GoogleClassroom連携でエラーがあるため登録が出来ません。 \n\r" + "クラスが一つも選択されていません。",
                                                            ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                            MessageBoxButton.OK,
                                                            MessageBoxImage.Asterisk);
                                return;
                            }

                            // The course work is created with the test name. The course id and
                            // course work id that the window then exposes are stored as options,
                            // and the course name and test name are kept in fields alongside
                            // isCreateGoogleClassroomSetting.
                            this.GCR_SettingClassWindow.createCourseWork(testName);

                            setDataunitOptionHt.Add("GCR_CourseId", this.GCR_SettingClassWindow.dataunitOptionValue_couseId);
                            setDataunitOptionHt.Add("GCR_CourseWorkId", this.GCR_SettingClassWindow.dataunitOptionValue_couseWorkId);
                            setDataunitOptionHt.Add("isUsedNamelist_GoogleClassroom", isCheckcUsedNameList_GoogleClassroom.ToString());

                            isCreateGoogleClassroomSetting = true;

                            //GoogleClassroomで必要となる情報を設定
                            mem_googleClassroomCourseName = this.GCR_SettingClassWindow.getCourseNameString();
                            mem_googleClassroomCourseWork = testName;
                        }
                    }

                    // useDistributedScoring follows the Use radio when its group is visible. It is
                    // stored as false for a combined test whose group is hidden, and it is not
                    // stored at all otherwise.
                    if (this.gbxUseDistributedScoring.Visibility == Visibility.Visible)
                    {
                        setDataunitOptionHt.Add("useDistributedScoring", (bool)this.rbtUseDistributedScoring_Use.IsChecked);
                    }
                    else if (isCombineTest)
                    {
                        setDataunitOptionHt.Add("useDistributedScoring", false);
                    }

                    // HiddenExamineeData is stored only for non-Prideren tests, and it is true
                    // only when the checkbox is checked.
                    if ((bool)rbtnUsePriderenTest.IsChecked == false)
                    {
                        setDataunitOptionHt.Add("HiddenExamineeData", this.cbxHiddenExamineeData.IsChecked == true);
                    }
                }
                else
                {
                    setDataunitOptionHt.Add("isUsedNamelist_GoogleClassroom", false);
                }

                // Prideren tests add no frameless options. Frameless sheets add the flag together
                // with the size and side enum values, and sheet-type tests add none. isCombineTest
                // is written on every path.
                if (stpPrideren.Visibility == Visibility.Visible && rbtnUsePriderenTest.IsChecked == true)
                {
                    //処理なし
                }
                else if (rbtnAFrameLessType.IsChecked == true)
                {
                    setDataunitOptionHt.Add("isUsed_FrameLessSheet", true);
                    setDataunitOptionHt.Add("FrameLessSheetSize", frameLessSheetSize);
                    setDataunitOptionHt.Add("FrameLessSheetSide", frameLessSheetSide);
                }
                setDataunitOptionHt.Add("isCombineTest", isCombineTest);
                // SetDatataTable turns the options into rows of dataunitDs, and AddDataunit then
                // saves them. The new ID is read from key table row 0, which depends on
                // AddDataunit having filled that row.
                MainModel.SetDatataTable(ref dataunitDs,
                                            parentID,
                                            testType,
                                            testName,
                                            setDataunitOptionHt);

                //データユニットを追加する。
                DataunitManager.AddDataunit(dataunitDs, ref dataunitEntity);
                long dataunitID = long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());


                if (stpPrideren.Visibility == Visibility.Visible && rbtnUsePriderenTest.IsChecked == true &&
                        isPriderenTestEdit == false)
                {
                    // Only new Prideren tests write question data for digital scoring, using the
                    // first nine characters of the sheetType option. Substring throws if that
                    // value is shorter than nine characters.
                    string wkSheetType = setDataunitOptionHt["sheetType"].ToString().Substring(0, 9);
                    norderoSetting.SetQuestionDataForDigitalScoring(dataunitEntity.ConnectionString,
                                                                        parentID,
                                                                        dataunitID,
                                                                        sieSheetInfo,
                                                                        wkSheetType,
                                                                        this.lblNendo.Content.ToString(),
                                                                        prideren_Subject,
                                                                        dataStr);
                }

                // Reloads the conversion settings under the new unit's ID, so that convertNumber
                // refers to this unit.
                convertNumber.GetStringConvertSettingTable(long.Parse(dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString()),
                                                            dataunitEntity.ConnectionString);

                // Each path remembers its own choices under separate user config keys.
                // IsSheetTypeOrFrameLessType records which of the frameless and sheet-type paths
                // was last used, and Prideren stores only its digit string.
                if (stpPrideren.Visibility == Visibility.Visible && rbtnUsePriderenTest.IsChecked == true)
                {
                    ConfigControler.SetUserConfigValue("Prideren_DigitNumber", str_number_digit);
                }
                else if (rbtnAFrameLessType.IsChecked == true)
                {
                    ConfigControler.SetUserConfigValue("FrameLess_NumberType", str_numberType);
                    ConfigControler.SetUserConfigValue("FrameLess_DigitNumber", str_number_digit);
                    ConfigControler.SetUserConfigValue("FrameLess_SheetType", frameLessSheetSize.ToString());
                    ConfigControler.SetUserConfigValue("FrameLess_SheetSide", frameLessSheetSide.ToString());
                    ConfigControler.SetUserConfigValue("IsSheetTypeOrFrameLessType", "FrameLessType");
                }
                else
                {
                    ConfigControler.SetUserConfigValue("NumberType", str_numberType);
                    ConfigControler.SetUserConfigValue("DigitNumber", str_number_digit);
                    ConfigControler.SetUserConfigValue("SheetType", cmbSheetType.Text);
                    ConfigControler.SetUserConfigValue("IsSheetTypeOrFrameLessType", "SheetType");
                }

            }
            else
            {
                // The edit path uses the same duplicate rules as a new unit. The unit being
                // edited, identified by DATAUNITID in key table row 0, is skipped so that its own
                // name and subject do not count.
                if (!string.IsNullOrEmpty(selectKamoku))
                {
                    string currentunitID = dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0]["DATAUNITID"].ToString();
                    DataRow[] rows = dataunitEntity.KeyDt.Select("PARENTID = '" + parentID.ToString() + "'");
                    for (int i = 0; i < rows.Length; i++)
                    {
                        if (currentunitID != rows[i]["DATAUNITID"].ToString())
                        {
                            if (rows[i]["DATAUNITNAME"].ToString() == testName)
                            {
                                System.Windows.MessageBox.Show("既にその" + name + "名は登録されています。 \n\r",
                                                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                                MessageBoxButton.OK,
                                                                MessageBoxImage.Asterisk);
                                return;
                            }

                            if (!string.IsNullOrEmpty(selectKamoku))
                            {

                                DataRow[] dataOptionRows = dataunitEntity.OptionDt.Select("DATAUNITID = '" +
                                                                            rows[i]["DATAUNITID"].ToString() +
                                                                            "' AND DATAUNITOPTIONNAME = '科目' AND DATAUNITOPTIONTYPE = '" +
                                                                            selectKamoku.Replace("'", "''") + "'");
                                if (dataOptionRows.Length > 0)
                                {
                                    System.Windows.MessageBox.Show("試験内に同じ" + KamokuErrorName + "が設定されているため登録が出来ません。 \n\r",
                                                                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                                    MessageBoxButton.OK,
                                                                    MessageBoxImage.Asterisk);
                                    return;
                                }
                            }
                        }
                    }
                }

                // The name is changed in place in key table row 0, and EditDataunit saves it at
                // the end.
                dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()] = testName;
                // A Prideren edit rewrites only the startDate and number_digit rows, so sheetType
                // and the other options keep their stored values. When the Prideren path above ran
                // it checked rdbGradeClassNumber, so number_digit becomes the joined grade-class
                // digits.
                if (rbtnUsePriderenTest.IsChecked == true)
                {
                    foreach (DataRow dtRow in dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                    {
                        // The option name column is cast directly to string, which requires every
                        // option row to hold a non-null name.
                        string optionName = (string)dtRow[DataunitEntity.GetColumnName_OptionTable_OptionName()];
                        switch (optionName)
                        {
                            case "startDate":
                                dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = MainModel.ChangeDate(this.dpStartDate.SelectedDate.ToString(), true);
                                break;
                            case "number_digit":
                                if (rdbNumber.IsChecked == true)
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = ucNumberList[0].numericUpDown.Value;
                                }
                                else if (rdbGradeClassNumber.IsChecked == true)
                                {
                                    string number_digit = "";
                                    for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                                    {
                                        if (number_digit.Length > 0)
                                        {
                                            number_digit += "|";
                                        }
                                        number_digit += ucGradeClassNumberList[i].numericUpDown.Value;
                                    }
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = number_digit;
                                }
                                else if (ucCustomizeNumberList[0].gbxNumber.Visibility == Visibility.Visible)
                                {
                                    string number_digit = "";
                                    for (int i = 0; i < ucCustomizeNumberList.Count; i++)
                                    {
                                        if (number_digit.Length > 0)
                                        {
                                            number_digit += "|";
                                        }
                                        number_digit += ucCustomizeNumberList[i].numericUpDown.Value;
                                    }
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = number_digit;
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // A non-Prideren edit walks every option row and rewrites it by name. A name
                    // outside the listed cases falls to default and, when custom properties exist,
                    // takes GetControlValue for that name, even when the row did not come from a
                    // custom property. The digital-scoring block below rewrites the options it
                    // handles afterwards, so its values are the ones that remain.
                    foreach (DataRow dtRow in dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                    {
                        string optionName = (string)dtRow[DataunitEntity.GetColumnName_OptionTable_OptionName()];
                        switch (optionName)
                        {
                            case "startDate":
                                dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = MainModel.ChangeDate(this.dpStartDate.SelectedDate.ToString(), true);
                                break;
                            case "sheetType":
                                dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = this.cmbSheetType.Text;
                                break;
                            // The number type follows the radios; when neither number nor
                            // grade-class is checked, customize is stored.
                            case "numberType":
                                if (rdbNumber.IsChecked == true)
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = (int)MainModel.numberType.number;
                                }
                                else if (rdbGradeClassNumber.IsChecked == true)
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = (int)MainModel.numberType.gradeClassNumber;
                                }
                                else
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = (int)MainModel.numberType.customize;
                                }
                                break;
                            // In custom mode with hidden digit boxes none of the branches match,
                            // so the stored number_digit value (such as "NONE") is left as it is.
                            case "number_digit":
                                if (rdbNumber.IsChecked == true)
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = ucNumberList[0].numericUpDown.Value;
                                }
                                else if (rdbGradeClassNumber.IsChecked == true)
                                {
                                    string number_digit = "";
                                    for (int i = 0; i < ucGradeClassNumberList.Count; i++)
                                    {
                                        if (number_digit.Length > 0)
                                        {
                                            number_digit += "|";
                                        }
                                        number_digit += ucGradeClassNumberList[i].numericUpDown.Value;
                                    }
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = number_digit;
                                }
                                else if (ucCustomizeNumberList[0].gbxNumber.Visibility == Visibility.Visible)
                                {
                                    string number_digit = "";
                                    for (int i = 0; i < ucCustomizeNumberList.Count; i++)
                                    {
                                        if (number_digit.Length > 0)
                                        {
                                            number_digit += "|";
                                        }
                                        number_digit += ucCustomizeNumberList[i].numericUpDown.Value;
                                    }
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = number_digit;
                                }
                                break;
                            // As for new units, no subject is stored as an empty string rather
                            // than left at its old value.
                            case "科目":
                                if (string.IsNullOrEmpty(selectKamoku))
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = "";
                                }
                                else
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = selectKamoku;
                                }
                                break;
                            // This option is rewritten only when it already holds a non-empty
                            // value. DBNull.ToString returns an empty string, so a null value is
                            // left alone.
                            case "isUsedNamelist_GoogleClassroom":
                                object objValue = dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()];
                                string strValue = objValue.ToString();
                                if (strValue.Length > 0)
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = isCheckcUsedNameList_GoogleClassroom.ToString();
                                }
                                break;
                            // The three frameless options are blanked rather than removed when
                            // frameless is not selected. Rows are removed only in the switch
                            // blocks further down.
                            case "isUsed_FrameLessSheet":
                                if (rbtnAFrameLessType.IsChecked == true)
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = rbtnAFrameLessType.IsChecked;
                                }
                                else
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = "";
                                }
                                break;
                            case "FrameLessSheetSide":
                                if (rbtnAFrameLessType.IsChecked == true)
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = frameLessSheetSide;
                                }
                                else
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = "";
                                }
                                break;
                            case "FrameLessSheetSize":
                                if (rbtnAFrameLessType.IsChecked == true)
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = frameLessSheetSize;
                                }
                                else
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = "";
                                }
                                break;
                            default:
                                if (customDataunitPropertyManager.ExistsCustomProperties)
                                {
                                    dtRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = customDataunitPropertyManager.GetControlValue(optionName);
                                }
                                break;
                        }
                    }
                }

                if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点" ||
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2" ||
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
                {
                    if (testType == TestData.EnumTestType.test)
                    {
                        CheckBox chkHideNamePart = null;
                        foreach (Control ctl in this.stackPanelDigitalScoring.Children)
                        {
                            if (ctl.Name == "chkHideNamePart")
                            {
                                chkHideNamePart = (CheckBox)ctl;
                                break;
                            }
                        }
                        if (chkHideNamePart != null)
                        {
                            // Every HideNamePart row is set to the checkbox state; unlike
                            // VisibleStudentInfo below, no row is added when none exists.
                            var VisibleStudentInfo = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(r =>
                            {
                                return r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "HideNamePart";
                            });

                            if (VisibleStudentInfo.Count() > 0)
                            {
                                foreach (var row in VisibleStudentInfo)
                                {
                                    row[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = chkHideNamePart.IsChecked;
                                }
                            }
                        }
                    }

                    // VisibleStudentInfo rows are updated in place. When none exists, a new row is
                    // added with the next option ID and with the unit's key ID as its parent.
                    var dataunitOptionRows_VisibleStudentInfo = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(r =>
                    {
                        return r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "VisibleStudentInfo";
                    });
                    if (dataunitOptionRows_VisibleStudentInfo.Count() > 0)
                    {
                        foreach (var row in dataunitOptionRows_VisibleStudentInfo)
                        {
                            row[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = (bool)chkVisibleStudentInfo.IsChecked;
                        }
                    }
                    else
                    {
                        //なかったら追加する。
                        DataRow rowData = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].NewRow();
                        rowData[DataunitEntity.GetColumnName_OptionTable_ID()] = DataunitManager.getMaxIDt_DataUnitOption(ref dataunitEntity);
                        rowData[DataunitEntity.GetColumnName_OptionTable_ParentID()] =
                                    dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()];
                        rowData[DataunitEntity.GetColumnName_OptionTable_OptionName()] = "VisibleStudentInfo";
                        rowData[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = (bool)chkVisibleStudentInfo.IsChecked;
                        dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows.Add(rowData);

                    }
                    ConfigControler.SetUserConfigValue("VisibleStudentInfo", ((bool)chkVisibleStudentInfo.IsChecked).ToString());
                    // Only existing useDistributedScoring rows are updated; none is added during
                    // an edit.
                    if (this.gbxUseDistributedScoring.Visibility == Visibility.Visible)
                    {
                        var dataunitOptionRows_UseDistributedScoring = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(r =>
                        {
                            return r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "useDistributedScoring";
                        });
                        foreach (var row in dataunitOptionRows_UseDistributedScoring)
                        {
                            row[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = this.rbtUseDistributedScoring_Use.IsChecked;
                        }
                    }

                    // HiddenExamineeData rows are updated whenever they exist, including for
                    // Prideren tests, and nothing happens when there is none. The new-unit path
                    // adds this option only for non-Prideren tests.
                    var dataunitOptionRows_HiddenExamineeData = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(r =>
                    {
                        return r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "HiddenExamineeData";
                    });
                    foreach (var row in dataunitOptionRows_HiddenExamineeData)
                    {
                        row[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = this.cbxHiddenExamineeData.IsChecked;
                    }

                    var dataUnitID = dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0].Field<long>(DataunitEntity.GetColumnName_OptionTable_ParentID());
                    // Switching to frameless while oldTestType is false: matching frameless rows
                    // are collected with ToArray first, because removing rows while enumerating a
                    // table throws. They are then detached with Rows.Remove from both dataunitDs
                    // and dataunitEntity.OptionDt before three fresh rows are added.
                    if (rbtnAFrameLessType.IsChecked == true && oldTestType == false)
                    {
                        var dataRows1 = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable()
                            .Where(r => r.Field<long>(DataunitEntity.GetColumnName_OptionTable_ParentID()) == dataUnitID
                                        && (r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) == "isUsed_FrameLessSheet"
                                        || r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) == "FrameLessSheetSize"
                                        || r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) == "FrameLessSheetSide")
                                    ).ToArray();

                        var dataRows2 = dataunitEntity.OptionDt.AsEnumerable()
                            .Where(r => r.Field<long>(DataunitEntity.GetColumnName_OptionTable_ParentID()) == dataUnitID
                                        && (r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) == "isUsed_FrameLessSheet"
                                        || r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) == "FrameLessSheetSize"
                                        || r.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) == "FrameLessSheetSide")
                                    ).ToArray();

                        foreach (var dataRow in dataRows1)
                        {
                            dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows.Remove(dataRow);
                        }

                        foreach (var dataRow in dataRows2)
                        {
                            dataunitEntity.OptionDt.Rows.Remove(dataRow);
                        }

                        // The three new rows get consecutive IDs starting at the value returned by
                        // getMaxIDt_DataUnitOption: a value of 120 gives 120, 121 and 122.
                        long id = DataunitManager.getMaxIDt_DataUnitOption(ref dataunitEntity);
                        DataRow dataRow3 = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].NewRow();
                        dataRow3[DataunitEntity.GetColumnName_OptionTable_ID()] = id;
                        dataRow3[DataunitEntity.GetColumnName_OptionTable_ParentID()] = dataUnitID;
                        dataRow3[DataunitEntity.GetColumnName_OptionTable_OptionName()] = "isUsed_FrameLessSheet";
                        dataRow3[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = true;
                        dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows.Add(dataRow3);
                        id += 1;

                        DataRow dataRow4 = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].NewRow();
                        dataRow4[DataunitEntity.GetColumnName_OptionTable_ID()] = id;
                        dataRow4[DataunitEntity.GetColumnName_OptionTable_ParentID()] = dataUnitID;
                        dataRow4[DataunitEntity.GetColumnName_OptionTable_OptionName()] = "FrameLessSheetSize";
                        dataRow4[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = frameLessSheetSize;
                        dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows.Add(dataRow4);
                        id += 1;

                        DataRow dataRow5 = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].NewRow();
                        dataRow5[DataunitEntity.GetColumnName_OptionTable_ID()] = id;
                        dataRow5[DataunitEntity.GetColumnName_OptionTable_ParentID()] = dataUnitID;
                        dataRow5[DataunitEntity.GetColumnName_OptionTable_OptionName()] = "FrameLessSheetSide";
                        dataRow5[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = frameLessSheetSide;
                        dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows.Add(dataRow5);
                    }
                }

                // Switching to sheet type while oldTestType is true, for non-Prideren tests only:
                // the frameless rows are detached from dataunitDs. In dataunitEntity.OptionDt they
                // are marked with Delete, which records a deletion instead of detaching them.
                // ParentID is compared after long.Parse of its text.
                if (rbtnSheetType.IsChecked == true && oldTestType == true)
                {
                    if ((bool)rbtnUsePriderenTest.IsChecked == false)
                    {
                        var dataUnitID = dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0].Field<long>(DataunitEntity.GetColumnName_OptionTable_ParentID());
                        var dataRows1 = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable()
                            .Where(r => long.Parse(r[DataunitEntity.GetColumnName_OptionTable_ParentID()].ToString()) == dataUnitID).ToArray();
                        if (dataRows1 != null && dataRows1.Length > 0)
                        {
                            foreach (var dataRow in dataRows1)
                            {
                                var val = dataRow[DataunitEntity.GetColumnName_OptionTable_OptionName()] as string;
                                if (val != null)
                                {
                                    if (val == "isUsed_FrameLessSheet" || val == "FrameLessSheetSize" || val == "FrameLessSheetSide")
                                    {
                                        dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows.Remove(dataRow);
                                    }
                                }
                            }
                        }

                        // The query is deferred, so Any and the foreach each run it over OptionDt
                        // again.
                        var dataRows2 = dataunitEntity.OptionDt.AsEnumerable()
                            .Where(r => long.Parse(r[DataunitEntity.GetColumnName_OptionTable_ParentID()].ToString()) == dataUnitID &&
                                        (r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "isUsed_FrameLessSheet" ||
                                         r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "FrameLessSheetSize" ||
                                         r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "FrameLessSheetSide"));
                        if (dataRows2.Any())
                        {
                            foreach (var row in dataRows2)
                            {
                                row.Delete();
                            }
                        }
                    }
                }

                // Saves the edited name and option rows held in dataunitDs through dataunitEntity.
                DataunitManager.EditDataunit(dataunitDs, ref dataunitEntity);
            }

            // Only the sheet-type path saves the number conversion settings and records the sheet
            // type in the history; the Prideren and frameless paths skip both.
            if (rbtnAFrameLessType.IsChecked == false && rbtnUsePriderenTest.IsChecked == false)
            {
                SaveNumberConvert();

                string saveType = cmbSheetType.Text;
                sheetTypeHistory.InsertSheetType(saveType);
            }

            // Reached only when no check failed, after the unit has been added or edited; a true
            // DialogResult closes the window as accepted.
            this.DialogResult = true;
            this.Close();
        }
    }
}
