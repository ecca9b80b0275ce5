using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Definition;
using Core;
using System.Xml;
using System.Diagnostics;
using MarkKun3.CustomDataunitProperty;
using CustomSettingIF;


namespace MarkKun3
{
    /// <summary>
    /// SubjectWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SubjectWindow : Window
    {
        /// <summary>
        /// The record being created or edited. An empty key table means a new subject. OK mutates
        /// it in place before handing it to AddDataunit or EditDataunit, and Dispose disposes it.
        /// </summary>
        public DataSet dataunitDs;
        /// <summary>
        /// ID of the parent aggregate. It scopes the duplicate check, becomes the parent of a new
        /// record in SetDatataTable, and is used to fetch the parent's dataunit for a default
        /// number rule.
        /// </summary>
        long parentID;

        /// <summary>
        /// Weekday character set by rbtGroupNameDays_Checked. It stays empty until a day radio is
        /// checked, OK refuses to save while it is empty, and it is stored as the att_Days option.
        /// </summary>
        string selectDays = "";
        /// <summary>
        /// Period "1" to "10" set by rbtGroupNameHour_Checked. It stays empty until a period radio
        /// is checked, OK requires it, and it is stored as att_Hour.
        /// </summary>
        string selectHour = "";

        /// <summary>
        /// Spinners for the "number" rule. SetControl, OK and the edit path only ever read index 0.
        /// </summary>
        private List<UcNumber> ucNumberList;
        /// <summary>
        /// One spinner per comma-separated name on the gradeClassNumber XML node. Their values are
        /// saved joined with '|', in list order.
        /// </summary>
        private List<UcNumber> ucGradeClassNumberList;
        /// <summary>
        /// Same as the grade/class list, built from the customize XML node, and saved as a
        /// '|'-joined string.
        /// </summary>
        private List<UcNumber> ucCustomizeNumberList;
        private Definition.DataunitEntity dataunitEntity;
        private Definition.AttendanceEntity attendanceEntity;

        /// <summary>
        /// XML file that SetNumberControl reads for the numberInfo/numberType nodes that define the
        /// spinners.
        /// </summary>
        private string settingXmlFilePath;

        //デフォルトレポートの独自プロパティ系の変数たち
        private Manager customDataunitPropertyManager;

        /// <summary>
        /// Created in SetNumberControl and loaded by SetStringConvertSettingDataset in SetControl.
        /// SaveNumberConvert writes it on OK, and btnCancel_Click calls SaveOfPatternList on
        /// cancel.
        /// </summary>
        private NumberConverter convertNumber;
        private string sheetInfoDbConnectionString;
        //カスタムシートディレクトリパス
        private string customSheetDirectoryPath;

        //他の科目の科目名
        private List<string> otherSubjectNameList;

        /// <summary>
        /// Guards Dispose(bool) so that dataunitDs is disposed at most once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Only stores state and builds custom-property controls. Spinners and field values are
        /// filled later, in Window_Loaded.
        /// </summary>
        public SubjectWindow(DataunitEntity _dataunitEntity, DataSet _dataunitDs, long _parentID, string _settingXmlFilePath
            , string sheetInfoDbConnectionString, string customSheetDirectoryPath, List<string> _otherSubjectNameList, Definition.AttendanceEntity _attendanceEntity)
        {
         // Must run first, because stackPanelCustomProperties used below is one of the generated
         // controls.
         InitializeComponent();
            dataunitEntity = _dataunitEntity;
            dataunitDs = _dataunitDs;
            parentID = _parentID;
            settingXmlFilePath = _settingXmlFilePath;
            attendanceEntity = _attendanceEntity;

            // Derives the ID passed to Manager. No key row gives "0". A key row whose ID is DBNull
            // gives "" from ToString, which is also turned into "0", so long.Parse below never
            // sees an empty string.
            string dataunitId = "";
            //試験データIDがなければ、「0」を指定
            if (dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows.Count < 1)
            {
                dataunitId = "0";
            }
            else
            {
                dataunitId = dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows[0][Definition.DataunitEntity.GetColumnName_KeyTable_ID()].ToString();
                if (!(dataunitId != null && dataunitId.Length != 0))
                {
                    dataunitId = "0";
                }
            }
            // The custom-property settings are looked up in a "report" subfolder of the shared
            // custom setting directory.
            string customSettingDirectoryPath = System.IO.Path.Combine(CustomSettingIF.CustomSettingDirectory.GetCustomSettingDirectoryPath(), "report");


            //デフォルトレポートの独自プロパティ系の変数たち
            this.customDataunitPropertyManager = new Manager(
                MarkKun3.CustomDataunitProperty.Manager.CustomPropertyMode.exam,
                long.Parse(dataunitId),
                parentID,
                dataunitEntity,
                customSettingDirectoryPath);

            // Each named property's control is appended in PropertyNameList order. btnOK_Click
            // asks the manager for the controls again by the same names when saving.
            if (this.customDataunitPropertyManager.ExistsCustomProperties)
            {
                foreach (string customPropertyName in this.customDataunitPropertyManager.PropertyNameList)
                {
                    this.stackPanelCustomProperties.Children.Add(this.customDataunitPropertyManager.GetControl(customPropertyName));
                }
            }

            this.sheetInfoDbConnectionString = sheetInfoDbConnectionString;
            this.customSheetDirectoryPath = customSheetDirectoryPath;


            this.otherSubjectNameList = _otherSubjectNameList;
        }

        /// <summary>
        /// The order matters here. The spinner lists must exist before SetControl fills them,
        /// SetControl creates convertNumber, and CheckNumberConvert reads it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            //集計名の長さを制限
            this.tbxSubjectName.MaxLength = Definition.DataunitEntity.dataunitName_MaxLength_Attendance;


            //横リストの設定
            ucNumberList = new List<UcNumber>();
            // Both lists must be empty and non-null before SetNumberControl appends to them inside
            // SetControl.
            ucGradeClassNumberList = new List<UcNumber>();
            ucCustomizeNumberList = new List<UcNumber>();
            // Also decides between edit mode and new mode by checking whether the key table has a
            // row.
            SetControl();

            //試験データが存在しているなら、一部の属性は編集不可
            SetEnabledControl();

            // Uses whichever number-rule radio ended up checked after SetControl to select a
            // conversion table.
            CheckNumberConvert();
            this.tbxSubjectName.Focus();
        }

        //
        //各種値の初期値の指定
        //
        private void SetControl()
        {
            // Must precede the option switch below, which writes into the spinner lists and into
            // the convertNumber instance created there.
            SetNumberControl();

            //試験名編集のためのデータ取得
            if (dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                //集計名
                tbxSubjectName.Text = (string)dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows[0][Definition.DataunitEntity.GetColumnName_keyTable_DataunitName()];
            }

            //帳票名やプロパティの初期値を設定
            if (dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                // Each option row is matched by name. Names not listed in the switch are ignored,
                // and a missing option simply leaves the control at its default.
                foreach (DataRow row in dataunitDs.Tables[Definition.DataunitEntity.GetTableName_OptionTable()].Rows)
                {
                    string selectOptionName = (string)row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionName()];

                    switch (selectOptionName)
                    {
                        //開始日の設定
                        case "startDate":
                            // The value is stored as a DateTime object by OK and comes back as a
                            // string here, so it is parsed again.
                            dpStart.SelectedDate = DateTime.Parse(row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            break;

                        //終了日の設定
                        case "endDate":
                            dpEnd.SelectedDate = DateTime.Parse(row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            break;

                        case "att_Days":
                            // Only checks the matching radio. selectDays itself is assigned in
                            // rbtGroupNameDays_Checked, not here.
                            setGroupNameDays(row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            break;

                        case "att_Hour":
                            setGroupNameHour(row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            break;

                        case "att_TeacherName":
                            tbxTeacherName.Text = row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                            break;

                        case "att_SubjectCode":
                            tbxSubjectCode.Text = row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                            break;

                        case "att_remarks":
                            tbxRemarks.Text = row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                            break;

                        //番号タイプの設定
                        case "numberType":
                            // The stored value is the integer 0, 1 or 2 written by OK. It is read
                            // both as an int and through Enum.Parse, which accepts the numeric
                            // string.
                            int selectNumberType = int.Parse(row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            MainModel.numberType target = (MainModel.numberType)Enum.Parse
                             (typeof(MainModel.numberType), row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            if (selectNumberType == (int)MainModel.numberType.number)
                            {
                                rdbNumber.IsChecked = true;
                                // number_digit is looked up by name in the whole option table, so
                                // it does not matter whether it comes before or after numberType
                                // in row order.
                                DataRow[] selectedRow = this.dataunitDs.Tables[Definition.DataunitEntity.GetTableName_OptionTable()].Select(Definition.DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                                ucNumberList[0].numericUpDown.Value = int.Parse(selectedRow[0][Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                            }
                            else if (selectNumberType == (int)MainModel.numberType.gradeClassNumber)
                            {
                                rdbGradeClassNumber.IsChecked = true;
                                DataRow[] selectedRow = this.dataunitDs.Tables[Definition.DataunitEntity.GetTableName_OptionTable()].Select(Definition.DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                                // The digits are saved as a '|'-joined list. For example, "1|2|3"
                                // with three spinners sets them to 1, 2 and 3. If the part count
                                // differs from the spinner count, the XML defaults are kept.
                                string[] setDigits = ((String)selectedRow[0][Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()]).Split('|');
                                //桁数設定の数とリストの個数が一致したら
                                if (ucGradeClassNumberList.Count == setDigits.Length)
                                {
                                    for (int j = 0; j < ucGradeClassNumberList.Count; j++)
                                    {
                                        ucGradeClassNumberList[j].numericUpDown.Value = int.Parse(setDigits[j]);
                                    }
                                }
                            }
                            else if (selectNumberType == (int)MainModel.numberType.customize)
                            {
                                rdbCustom.IsChecked = true;
                                DataRow[] selectedRow = this.dataunitDs.Tables[Definition.DataunitEntity.GetTableName_OptionTable()].Select(Definition.DataunitEntity.GetColumnName_OptionTable_OptionName() + "= 'number_digit'");
                                // Same split as the grade/class case, applied to the customize
                                // spinners.
                                string[] setDigits = ((String)selectedRow[0][Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()]).Split('|');
                                //桁数設定の数とリストの個数が一致したら
                                if (ucCustomizeNumberList.Count == setDigits.Length)
                                {
                                    for (int j = 0; j < ucCustomizeNumberList.Count; j++)
                                    {
                                        ucCustomizeNumberList[j].numericUpDown.Value = int.Parse(setDigits[j]);
                                    }
                                }
                            }
                            // Loads the conversion settings stored for this record's ID and its
                            // saved number type.
                            convertNumber.SetStringConvertSettingDataset(
                                long.Parse(dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows[0][Definition.DataunitEntity.GetColumnName_KeyTable_ID()].ToString())
                                , dataunitEntity.ConnectionString, (MainModel.numberType)selectNumberType);
                            break;
                    }

                }
                // Edit mode: the window title and the OK button text are switched to their change
                // wording.
                this.Title = "科目変更";
                btnOK.Content = "変更";
            }
            else
            {
                // New mode: both date pickers start on the current date.
                dpStart.SelectedDate = DateTime.Now;
                dpEnd.SelectedDate = DateTime.Now;


                //データunit取得、番号規則をセットする
                DataSet selectTargetDataset = dataunitEntity.GetDataunitDs(parentID);

                // A new subject takes the parent dataunit's rule as its starting point. First()
                // throws InvalidOperationException if either the numberType or the number_digit
                // option row is absent. Only convertNumber is seeded from it; the spinners keep
                // their XML defaults.
                if (selectTargetDataset.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
                {
                    //前に選択された試験データが番号規則を持っているならそれを表示
                    string selectedNumberType = selectTargetDataset.Tables[Definition.DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(
                    r => r.Field<string>(Definition.DataunitEntity.GetColumnName_OptionTable_OptionName()) == "numberType").Select(r => r.Field<string>(Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue())).First();

                    string digitNumber = selectTargetDataset.Tables[Definition.DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(
                        r => r.Field<string>(Definition.DataunitEntity.GetColumnName_OptionTable_OptionName()) == "number_digit").Select(r => r.Field<string>(Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue())).First();

                    convertNumber.SetStringConvertSettingDataset(long.Parse(selectTargetDataset.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows[0][Definition.DataunitEntity.GetColumnName_KeyTable_ID()].ToString()), this.dataunitEntity.ConnectionString, (MainModel.numberType)int.Parse(selectedNumberType));
                }

                // Writes the window's current Top value into the user config key
                // MainFormLocationY.
                ConfigControler.SetUserConfigValue("MainFormLocationY", this.Top.ToString());

            }

           


        }


        //番号選択系の横リストの挿入
        private void SetNumberControl()
        {
            //変換情報のパスの登録
            convertNumber = new NumberConverter();


            // The XControler is scoped with using so it is disposed as soon as the nodes are read.
            using (XControler cont = new XControler(settingXmlFilePath))
            {
                // The XPath matches every numberType element under any numberInfo element in the
                // file, processed in document order.
                string selectFormNodeStr = "//numberInfo/numberType";
                XmlNodeList selectedNodeList = cont.getSelectNodes(selectFormNodeStr);
                foreach (XmlNode n in selectedNodeList)
                {
                    // All eight attributes are read unconditionally, so each matched node has to
                    // carry every one of them.
                    string type = n.Attributes["type"].Value;
                    string name = n.Attributes["name"].Value;
                    string digit = n.Attributes["defaultDigit"].Value;
                    string minDigit = n.Attributes["minDigit"].Value;
                    string maxDigit = n.Attributes["maxDigit"].Value;
                    string format = n.Attributes["format"].Value;
                    bool visible = bool.Parse(n.Attributes["visible"].Value);
                    bool isChecked = bool.Parse(n.Attributes["isChecked"].Value);

                    switch (type)
                    {
                        case "number":
                            // The "number" rule has exactly one spinner built from the node's min,
                            // max and default digit values.
                            ucNumberList.Add(new UcNumber(name, double.Parse(minDigit), double.Parse(maxDigit), int.Parse(digit)));
                            if (!visible) this.rdbNumber.Visibility = Visibility.Collapsed;
                            break;
                        case "gradeClassNumber":
                        case "customize":
                            // The four attributes are parallel comma lists. For example, name
                            // "A,B", defaultDigit "1,3", minDigit "0,0" and maxDigit "5,5" produce
                            // two spinners defaulting to 1 and 3. The loop runs over the name
                            // count, so the other lists need at least that many entries.
                            string[] nameSplit = name.Split(',');
                            string[] defaultDigitSplit = digit.Split(',');
                            string[] minDigitSplit = minDigit.Split(',');
                            string[] maxDigitSplit = maxDigit.Split(',');
                            for (int count = 0; count < nameSplit.Length; count++)
                            {
                                if (type == "gradeClassNumber")
                                {
                                    this.ucGradeClassNumberList.Add(new UcNumber(nameSplit[count], double.Parse(minDigitSplit[count]), double.Parse(maxDigitSplit[count]), int.Parse(defaultDigitSplit[count])));
                                    if (!visible) this.rdbGradeClassNumber.Visibility = Visibility.Collapsed;
                                }
                                else if (type == "customize")
                                {
                                    this.ucCustomizeNumberList.Add(new UcNumber(nameSplit[count], double.Parse(minDigitSplit[count]), double.Parse(maxDigitSplit[count]), int.Parse(defaultDigitSplit[count])));
                                    // The customize radio is only ever made visible here. When
                                    // visible is false, its visibility is left unchanged.
                                    if (visible) this.rdbCustom.Visibility = Visibility.Visible;
                                }
                            }
                            break;
                    }

                    //選択クラスの表示にNumberTypeをセットする
                    if (type == "number")
                    {
                        // Each node's isChecked sets its own radio. A later node with true can
                        // displace an earlier one, and edit mode in SetControl may override both.
                        this.rdbNumber.IsChecked = isChecked;
                    }
                    else if (type == "gradeClassNumber")
                    {
                        this.rdbGradeClassNumber.IsChecked = isChecked;
                    }
                    else if (type == "customize")
                    {
                        this.rdbCustom.IsChecked = isChecked;
                    }
                }
            }

        }

        /// <summary>
        /// Applies only to an existing record. The number-rule group is enabled according to
        /// ChangeableExamKeytype for its ID, with the same connection string and SQLite passed for
        /// all three connection/type pairs. New records leave the group as it is.
        /// </summary>
        private void SetEnabledControl()
        {
            if (dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
            {
                long dataunitId = long.Parse(dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows[0][Definition.DataunitEntity.GetColumnName_KeyTable_ID()].ToString());

                this.gbxSelectNumber.IsEnabled =
                        DataunitIF.DataunitManager.ChangeableExamKeytype(
                    dataunitId
                    , this.dataunitEntity, this.dataunitEntity.ConnectionString, BaseDAO.DBType.SQLite, this.dataunitEntity.ConnectionString, BaseDAO.DBType.SQLite, this.dataunitEntity.ConnectionString, BaseDAO.DBType.SQLite);
            }
        }


        //重複チェック
        private bool isCheckSameWorkName(string WorkName, List<string> otherWorkNameList)
        {
            // Uses exact, case-sensitive string equality and returns true at the first match. An
            // empty list returns false.
            foreach (string s in otherWorkNameList)
            {
                if (WorkName == s)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every validation failure shows a message and returns with the dialog still open. Nothing
        /// is written until all the checks have passed.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {

            Stopwatch sw = Stopwatch.StartNew();

            //試験名未記入
            string subjectName = tbxSubjectName.Text.Trim();
            // The name is trimmed first, so a whitespace-only entry counts as empty. The trimmed
            // value is what gets stored.
            if (subjectName.Length == 0)
            {
                MessageBox.Show("試験名を入力してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            //開始日、終了日の空欄チェック
            if (!dpStart.SelectedDate.HasValue)
            {
                MessageBox.Show("開始日を設定してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (!dpEnd.SelectedDate.HasValue)
            {
                MessageBox.Show("終了日を設定してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }



            //番号テキストが全て0桁になっていないかをチェック
            if (rdbGradeClassNumber.IsChecked == true || rdbCustom.IsChecked == true)
            {
                // For the multi-part rules, at least one spinner must be above zero. For example,
                // 0|0|2 passes and 0|0|0 is rejected. The single "number" rule is not checked
                // here.
                bool isCheckDigit = false;

                List<UcNumber> targetUcList;
                if (rdbGradeClassNumber.IsChecked == true)
                {
                    targetUcList = ucGradeClassNumberList;
                }
                else
                {
                    targetUcList = ucCustomizeNumberList;
                }

                //桁数確認
                foreach (UcNumber unc in targetUcList)
                {
                    if (unc.numericUpDown.Value > 0)
                    {
                        isCheckDigit = true;
                        break;
                    }
                }

                if (!isCheckDigit)
                {
                    MessageBox.Show("番号欄は全て0桁での登録は出来ません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }


            // 曜日の未選択チェック
            if (this.selectDays.Length == 0)
            {
                // selectDays only becomes non-empty through rbtGroupNameDays_Checked, so a record
                // whose day was never checked in this session is rejected.
                MessageBox.Show("曜日が選択されていない状態での登録は出来ません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // 時限の未選択チェック
            if (this.selectHour.Length == 0)
            {
                MessageBox.Show("時限が選択されていない状態での登録は出来ません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // 教員名の未入力チェック
            if (this.tbxTeacherName.Text.Trim().Length == 0)
            {
                MessageBox.Show("教員名が選択されていない状態での登録は出来ません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            //開始日と終了日の選択
            DateTime startDate = this.dpStart.SelectedDate.Value;
            DateTime endDate = this.dpEnd.SelectedDate.Value;
            // The dates are swapped rather than rejected. A start on the 10th and an end on the
            // 3rd are stored as start the 3rd and end the 10th.
            if (this.dpStart.SelectedDate > this.dpEnd.SelectedDate)
            {
                startDate = this.dpEnd.SelectedDate.Value;
                endDate = this.dpStart.SelectedDate.Value;
            }

            // existsNumberType is set only in the edit branch, when the stored number type or
            // digit string changes. chengedNumberType is set there on every edit.
            bool existsNumberType = false; ;
            bool chengedNumberType = false;
            String digitNumber_str = "";

            
                //新規
            if (dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows.Count == 0)
            {
                //重複チェック
                DataTable sameSettingDt = attendanceEntity.getSameSettingSubject(this.parentID.ToString(), subjectName, this.selectDays, this.selectHour, this.tbxTeacherName.Text, this.tbxSubjectCode.Text, this.tbxRemarks.Text, "");
                // For a new record, the query receives an empty string as its last argument. Any
                // returned row blocks creation.
                if (sameSettingDt.Rows.Count > 0)
                {
                    MessageBox.Show("一つの集計データに同名の" + subjectName + "は作成することができません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                //オプションハッシュテーブルを作成
                Hashtable optHt = new Hashtable();
                // The Hashtable keys become the option names that SetControl later switches on.
                // Hashtable.Add throws on a repeated key, so each key is added exactly once.
                optHt.Add("startDate", startDate);
                optHt.Add("endDate", endDate);
                string digitNumber = "";

                //番号タイプハッシュテーブルを作成
                string numberType_str = "";
                if (rdbNumber.IsChecked == true)
                {
                    //試験自体の番号設定を作成
                    optHt.Add("numberType", 0);
                    // The number rule stores type 0 and the single spinner's value, without
                    // joining anything.
                    optHt.Add("number_digit", ucNumberList[0].numericUpDown.Value);
                    numberType_str = 0.ToString();
                    digitNumber = ucNumberList[0].numericUpDown.Value.ToString();
                }
                else if (rdbGradeClassNumber.IsChecked == true)
                {
                    //学年組み番号の場合に桁数を連結
                    String numberListCountList = "";
                    optHt.Add("numberType", 1);

                    // The '|' separator is added only before the second and later values. For
                    // example, spinners 1, 2 and 3 give "1|2|3", which is the format SetControl
                    // splits.
                    for (int count = 0; count < ucGradeClassNumberList.Count; count++)
                    {
                        if (numberListCountList.Length > 0)
                        {
                            numberListCountList += "|";
                        }
                        numberListCountList += ucGradeClassNumberList[count].numericUpDown.Value.ToString();
                    }
                    optHt.Add("number_digit", numberListCountList);
                    numberType_str = 1.ToString();
                    digitNumber = numberListCountList.ToString();
                }
                else if (rdbCustom.IsChecked == true)
                {
                    //カスタムの場合
                    String numberListCountList = "";
                    optHt.Add("numberType", 2);
                    for (int count = 0; count < ucCustomizeNumberList.Count; count++)
                    {
                        if (numberListCountList.Length > 0)
                        {
                            numberListCountList += "|";
                        }
                        numberListCountList += ucCustomizeNumberList[count].numericUpDown.Value.ToString();
                    }
                    optHt.Add("number_digit", numberListCountList);
                    numberType_str = 2.ToString();
                    digitNumber = numberListCountList.ToString();
                }

                optHt.Add("att_Days",this.selectDays);
                optHt.Add("att_Hour", this.selectHour);
                optHt.Add("att_TeacherName", this.tbxTeacherName.Text);
                optHt.Add("att_SubjectCode", this.tbxSubjectCode.Text);
                optHt.Add("att_remarks", this.tbxRemarks.Text);

                // Fills dataunitDs with the new record's key and option rows for this parent.
                // AddDataunit then persists it. The steps after this read Rows[0] of the key
                // table, so that row must exist once these calls return.
                MainModel.SetDatataTable(ref dataunitDs, parentID, TestData.EnumTestType.att_subject, subjectName, optHt);

                DataunitIF.DataunitManager.AddDataunit(dataunitDs, ref dataunitEntity);

                // Remembers the chosen rule and digits as user config values.
                ConfigControler.SetUserConfigValue("NumberType", numberType_str);
                ConfigControler.SetUserConfigValue("DigitNumber", digitNumber);


                

                 

            }

            //変更
            else
            {
                //重複チェック
                DataTable sameSettingDt = attendanceEntity.getSameSettingSubject(this.parentID.ToString(), subjectName, this.selectDays, this.selectHour, this.tbxTeacherName.Text, this.tbxSubjectCode.Text, this.tbxRemarks.Text, dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows[0][Definition.DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
                // For an edit, the record's own ID is passed as the last argument, where the new
                // branch passes an empty string.
                if (sameSettingDt.Rows.Count > 0)
                {
                    MessageBox.Show("一つの集計データに同じ科目名、曜日、時限の科目は作成することができません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                chengedNumberType = true;
                // The trimmed name is written straight into the key row that EditDataunit will
                // persist.
                this.dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows[0][Definition.DataunitEntity.GetColumnName_keyTable_DataunitName()] = subjectName;


                //オプション変更
                foreach (DataRow row in dataunitDs.Tables[Definition.DataunitEntity.GetTableName_OptionTable()].Rows)
                {
                    // Only option rows that already exist are updated, and no rows are added. The
                    // old value is captured as a string before overwriting so that it can be
                    // compared afterwards.
                    string selectOption_old = row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                    string selectOption_new = "";
                    string selectOptionName = (string)row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionName()];

                    switch (selectOptionName)
                    {
                        //開始日
                        case "startDate":
                            // The value is written as a DateTime, which SetControl later reads
                            // back through ToString and DateTime.Parse.
                            row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()] = startDate;
                            break;

                        //終了日
                        case "endDate":
                            row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()] = endDate;
                            break;

                        //番号タイプ
                        case "numberType":

                            // Any state other than the number or grade/class radio being checked,
                            // including no radio checked, stores 2.
                            if (rdbNumber.IsChecked == true)
                            {
                                row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()] = 0;
                            }
                            else if (rdbGradeClassNumber.IsChecked == true)
                            {
                                row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()] = 1;
                            }
                            else
                            {
                                row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()] = 2;
                            }

                            selectOption_new = row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                            // The comparison uses the string forms. An old value of "1" against a
                            // new value of "2" sets existsNumberType.
                            if (selectOption_old != selectOption_new)
                            {
                                existsNumberType = true;
                            }




                            break;

                        //番号桁数
                        case "number_digit":
                            if (rdbNumber.IsChecked == true)
                            {
                                row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()] = ucNumberList[0].numericUpDown.Value;
                            }
                            else if (rdbGradeClassNumber.IsChecked == true)
                            {
                                // Uses the same '|' join as the new branch, so both paths store an
                                // identical format.
                                String numberListCountList = "";
                                for (int count = 0; count < ucGradeClassNumberList.Count; count++)
                                {
                                    if (numberListCountList.Length > 0)
                                    {
                                        numberListCountList += "|";
                                    }
                                    numberListCountList += ucGradeClassNumberList[count].numericUpDown.Value.ToString();
                                }
                                row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()] = numberListCountList;

                            }
                            else
                            {
                                String numberListCountList = "";
                                for (int count = 0; count < ucCustomizeNumberList.Count; count++)
                                {
                                    if (numberListCountList.Length > 0)
                                    {
                                        numberListCountList += "|";
                                    }
                                    numberListCountList += ucCustomizeNumberList[count].numericUpDown.Value.ToString();
                                }
                                row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()] = numberListCountList;
                            }
                            selectOption_new = row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                            if (selectOption_old != selectOption_new)
                            {
                                existsNumberType = true;
                            }
                           
                            // Keeps the digit string that was just written to the row.
                            digitNumber_str = selectOption_new;
                            break;

                        // 曜日
                        case "att_Days":
                            row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()] = selectDays;
                            break;

                        // 時限
                        case "att_Hour":
                            row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()] = selectHour;
                            break;

                        // 教員名
                        case "att_TeacherName":
                            row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()] = tbxTeacherName.Text;
                            break;

                        // 科目コード
                        case "att_SubjectCode":
                            row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()] = tbxSubjectCode.Text;
                            break;

                        // 備考
                        case "att_remarks":
                            row[Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue()] = tbxRemarks.Text;
                            break;


                    }

                }

                // Persists the in-place edits to the key and option rows.
                DataunitIF.DataunitManager.EditDataunit(dataunitDs, ref dataunitEntity);


            }

            // Only controls whose exact runtime type is UcSelectExamButton are saved, because the
            // comparison is on the exact type, so subclasses are skipped. They are saved under the
            // ID read from the key row.
            if (this.customDataunitPropertyManager.ExistsCustomProperties)
            {
                long subjectId = long.Parse(dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows[0][Definition.DataunitEntity.GetColumnName_KeyTable_ID()].ToString());

                foreach (string customPropertyName in this.customDataunitPropertyManager.PropertyNameList)
                {
                    UserControl uc = this.customDataunitPropertyManager.GetControl(customPropertyName);
                    if (typeof(UcSelectExamButton) == uc.GetType())
                    {
                        ((UcSelectExamButton)uc).Save(subjectId);
                    }
                }
            }

            // Must come after the add or edit step, because it reads the record ID from the key
            // table's first row.
            SaveNumberConvert();

            sw.Stop();
            TimeSpan spandTime = sw.Elapsed;

            // The caller sees true only when every check and save above has completed without an
            // early return.
            DialogResult = true;
            Close();





        }




        //キャンセル
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel still calls SaveOfPatternList on convertNumber before returning false.
            convertNumber.SaveOfPatternList();
            DialogResult = false;
            Close();
        }


        private void rdbNumber_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void rdbGradeClassNumber_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void rdbCustom_Checked(object sender, RoutedEventArgs e)
        {

        }

        //　ラジオボタンがクリックされたとき
        private void rbtGroupNameDays_Checked(object sender, RoutedEventArgs e)
        {
            // Maps the sender's control name to a weekday character. A name outside the list
            // leaves selectDays unchanged. Nothing here runs on uncheck, so the previous value
            // stays until another day is checked.
            RadioButton rbtn = (RadioButton)sender;
            if (rbtn.Name == "mon") { this.selectDays = "月"; }
            else if (rbtn.Name == "tue") { this.selectDays = "火"; }
            else if (rbtn.Name == "wed") { this.selectDays = "水"; }
            else if (rbtn.Name == "thu") { this.selectDays = "木"; }
            else if (rbtn.Name == "fri") { this.selectDays = "金"; }
            else if (rbtn.Name == "sat") { this.selectDays = "土"; }
            else if (rbtn.Name == "sun") { this.selectDays = "日"; }
        }

        private void rbtGroupNameHour_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rbtn = (RadioButton)sender;
            // Maps h1 to h10 to "1" to "10". Any other name leaves selectHour unchanged.
            if (rbtn.Name == "h1") { this.selectHour = "1"; }
            else if (rbtn.Name == "h2") { this.selectHour = "2"; }
            else if (rbtn.Name == "h3") { this.selectHour = "3"; }
            else if (rbtn.Name == "h4") { this.selectHour = "4"; }
            else if (rbtn.Name == "h5") { this.selectHour = "5"; }
            else if (rbtn.Name == "h6") { this.selectHour = "6"; }
            else if (rbtn.Name == "h7") { this.selectHour = "7"; }
            else if (rbtn.Name == "h8") { this.selectHour = "8"; }
            else if (rbtn.Name == "h9") { this.selectHour = "9"; }
            else if (rbtn.Name == "h10") { this.selectHour = "10"; }
        }

        /// <summary>
        /// The inverse of rbtGroupNameDays_Checked. A stored value that matches none of the seven
        /// characters checks no radio.
        /// </summary>
        private void setGroupNameDays(String radioButtonContent)
        {
            if ("月" == radioButtonContent) { this.mon.IsChecked = true; }
            else if ("火" == radioButtonContent) { this.tue.IsChecked = true; }
            else if ("水" == radioButtonContent) { this.wed.IsChecked = true; }
            else if ("木" == radioButtonContent) { this.thu.IsChecked = true; }
            else if ("金" == radioButtonContent) { this.fri.IsChecked = true; }
            else if ("土" == radioButtonContent) { this.sat.IsChecked = true; }
            else if ("日" == radioButtonContent) { this.sun.IsChecked = true; }
        }

        /// <summary>
        /// The inverse of rbtGroupNameHour_Checked for "1" to "10". Unmatched values check no
        /// radio.
        /// </summary>
        private void setGroupNameHour(String radioButtonContent)
        {
            if ("1" == radioButtonContent) { this.h1.IsChecked = true; }
            else if ("2" == radioButtonContent) { this.h2.IsChecked = true; }
            else if ("3" == radioButtonContent) { this.h3.IsChecked = true; }
            else if ("4" == radioButtonContent) { this.h4.IsChecked = true; }
            else if ("5" == radioButtonContent) { this.h5.IsChecked = true; }
            else if ("6" == radioButtonContent) { this.h6.IsChecked = true; }
            else if ("7" == radioButtonContent) { this.h7.IsChecked = true; }
            else if ("8" == radioButtonContent) { this.h8.IsChecked = true; }
            else if ("9" == radioButtonContent) { this.h9.IsChecked = true; }
            else if ("10" == radioButtonContent) { this.h10.IsChecked = true; }
        }

        /// <summary>
        /// A click on the label toggles its radio. Setting it to false does not clear selectDays,
        /// because only the Checked handler writes that field. The following day and period
        /// handlers repeat this pattern for their own radio.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp_mon(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 曜日選択を反転させる
            if (this.mon.IsChecked == true)
            {
                this.mon.IsChecked = false;
            }
            else
            {
                this.mon.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_tue(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 曜日選択を反転させる
            if (this.tue.IsChecked == true)
            {
                this.tue.IsChecked = false;
            }
            else
            {
                this.tue.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_wed(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 曜日選択を反転させる
            if (this.wed.IsChecked == true)
            {
                this.wed.IsChecked = false;
            }
            else
            {
                this.wed.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_thu(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 曜日選択を反転させる
            if (this.thu.IsChecked == true)
            {
                this.thu.IsChecked = false;
            }
            else
            {
                this.thu.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_fri(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 曜日選択を反転させる
            if (this.fri.IsChecked == true)
            {
                this.fri.IsChecked = false;
            }
            else
            {
                this.fri.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_sat(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 曜日選択を反転させる
            if (this.sat.IsChecked == true)
            {
                this.sat.IsChecked = false;
            }
            else
            {
                this.sat.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_sun(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 曜日選択を反転させる
            if (this.sun.IsChecked == true)
            {
                this.sun.IsChecked = false;
            }
            else
            {
                this.sun.IsChecked = true;
            }
        }

        /// <summary>
        /// Same toggle for period 1. Unchecking leaves selectHour at its last value.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp_h1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 時限選択を反転させる
            if (this.h1.IsChecked == true)
            {
                this.h1.IsChecked = false;
            }
            else
            {
                this.h1.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h2(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 時限選択を反転させる
            if (this.h2.IsChecked == true)
            {
                this.h2.IsChecked = false;
            }
            else
            {
                this.h2.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h3(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 時限選択を反転させる
            if (this.h3.IsChecked == true)
            {
                this.h3.IsChecked = false;
            }
            else
            {
                this.h3.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h4(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 時限選択を反転させる
            if (this.h4.IsChecked == true)
            {
                this.h4.IsChecked = false;
            }
            else
            {
                this.h4.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h5(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 時限選択を反転させる
            if (this.h5.IsChecked == true)
            {
                this.h5.IsChecked = false;
            }
            else
            {
                this.h5.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h6(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 時限選択を反転させる
            if (this.h6.IsChecked == true)
            {
                this.h6.IsChecked = false;
            }
            else
            {
                this.h6.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h7(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 時限選択を反転させる
            if (this.h7.IsChecked == true)
            {
                this.h7.IsChecked = false;
            }
            else
            {
                this.h7.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h8(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 時限選択を反転させる
            if (this.h8.IsChecked == true)
            {
                this.h8.IsChecked = false;
            }
            else
            {
                this.h8.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h9(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 時限選択を反転させる
            if (this.h9.IsChecked == true)
            {
                this.h9.IsChecked = false;
            }
            else
            {
                this.h9.IsChecked = true;
            }
        }

        /// <summary>
        /// Same toggle for period 10, the last of the period labels.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp_h10(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 時限選択を反転させる
            if (this.h10.IsChecked == true)
            {
                this.h10.IsChecked = false;
            }
            else
            {
                this.h10.IsChecked = true;
            }
        }


        	/// <summary>
	/// リソースを開放する処理
	/// </summary>

		public void Dispose()
		{
			// Finalization is suppressed after the managed cleanup, since no other work remains
			// for a finalizer.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// リソースを開放する（override可能）
		/// </summary>
		/// <param name="disposing">Finalizerから処理された場合、False。その他の場合、true</param>
		protected virtual void Dispose(bool disposing)
		{
			// 既にリソースが破棄されていないかどうかをチェックする
			if (disposed) return;

			// Finalizerから呼び出された場合、以下のコードは実行させない
			if (disposing)
			{
				// Runs only on an explicit Dispose. This disposes dataunitDs, which is also
				// exposed to callers through the public field.
				dataunitDs.Dispose();
			}

			// Set after the cleanup, so any later call returns at the disposed check.
			disposed = true;
		}

        private void BtnNumberConbert_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 番号のタイプに応じた変換リストのDataTableを作成する。
        /// </summary>
        /// <returns></returns>
        private DataTable CreateNumberTypeDt()
        {
            // The spinner list passed in follows the checked radio. If no number-rule radio is
            // checked, null is returned.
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
            else
            {
                return null;
            }
        }

        private void CheckNumberConvert()
        {
            // The table is selected by the enum member's name, for example "number" for the number
            // rule, from the settings loaded into convertNumber. If no radio is checked, nothing
            // is passed.
            if (rdbNumber.IsChecked == true)
            {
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


        /// <summary>
        /// 番号変換情報を保存
        /// </summary>
        private void SaveNumberConvert()
        {
            // Needs a key row with an ID. After OK's add or edit step, that row is present.
            long dataunitId = long.Parse(dataunitDs.Tables[Definition.DataunitEntity.GetTableName_KeyTable()].Rows[0][Definition.DataunitEntity.GetColumnName_KeyTable_ID()].ToString());

            // Saves the conversion settings for the checked rule to the database under this ID,
            // then to the config. With no radio checked, nothing is saved.
            if (rdbNumber.IsChecked == true)
            {
                convertNumber.Save(dataunitId, MainModel.numberType.number, dataunitEntity.ConnectionString);
                convertNumber.SaveForConfig(MainModel.numberType.number);
            }
            else if (rdbGradeClassNumber.IsChecked == true)
            {
                convertNumber.Save(dataunitId, MainModel.numberType.gradeClassNumber, dataunitEntity.ConnectionString);
                convertNumber.SaveForConfig(MainModel.numberType.gradeClassNumber);
            }
            else if (rdbCustom.IsChecked == true)
            {
                convertNumber.Save(dataunitId, MainModel.numberType.customize, dataunitEntity.ConnectionString);
                convertNumber.SaveForConfig(MainModel.numberType.customize);
            }
        }

        //番号規則のチェックを返す
        private MainModel.numberType GetNumberType()
        {
            // Falls back to the number rule when no radio is checked.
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
            else
            {
                return MainModel.numberType.number;
            }
        }

    }
}
