/*
 * Dialog that copies an existing exam into a new one. On load it fills in the name and dates from
 * the source exam and restores seven tri-state checkbox choices from user config. A guard flag
 * stops the checkbox handlers, which keep parent and child boxes consistent, from reacting to
 * changes they make themselves. On OK it checks the input, runs the exam copy and a copy of the
 * string conversion settings inside a loading ring, saves the checkbox states, and closes with
 * DialogResult true; callers then read the new ID through NewExamID. Failures are written to a log
 * file and shown in an error window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MarkKun3
{
    /// <summary>
    /// ExamCopyWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ExamCopyWindow : Window
    {
        /// <summary>
        /// User config keys holding each checkbox's state; SetCheckBoxStateByConfigValue reads them
        /// and a successful OK writes them back.
        /// </summary>
        private const string configName_copyTest = "copyTest";
        private const string configName_copyExamNamelist = "copyExamNamelist";
        private const string configName_copyTestNamelist = "copyTestNamelist";
        private const string configName_copyTestQuestionSetting = "copyTestQuestionSetting";
        private const string configName_copyTestQuestionSetting_Category = "copyTestQuestionSetting_Category";
        private const string configName_copyTestQuestionSetting_Question = "copyTestQuestionSetting_Question";
        private const string configName_copyExamType = "examType";
        private Definition.DataunitEntity dataunitEntity;
        private long sourceExamID;
        /// <summary>
        /// Assigned inside the copy work and read by callers through NewExamID once DialogResult is
        /// true; it stays 0 until a copy has run.
        /// </summary>
        private long newExamID;
        private string connectionString;
        private string rootSaveDirectoryPath;
        /// <summary>
        /// False while the window loads and while a handler is changing boxes itself; every
        /// checkbox handler does nothing while it is false, so programmatic IsChecked changes do
        /// not cascade back through the handlers.
        /// </summary>
        private bool hasUserHandle;
        private Definition.SheetInfoEntity sheetInfoEntity;
        private string connStringScannedData;
        private bool isFrameLess;

        /// <summary>
        /// Only stores the arguments for Window_Loaded and btnOK_Click. CopyExam later receives the
        /// field by ref, so any replacement it makes lands in this field and not in the caller's
        /// variable.
        /// </summary>
        public ExamCopyWindow(ref Definition.DataunitEntity dataunitEntity, long sourceExamID, string connectionString, string rootSaveDirectoryPath, Definition.SheetInfoEntity sheetInfoEntity, string connStringScannedData, bool isFrameLess)
        {
            InitializeComponent();
            this.dataunitEntity = dataunitEntity;
            this.sourceExamID = sourceExamID;
            this.connectionString = connectionString;
            this.rootSaveDirectoryPath = rootSaveDirectoryPath;
            this.sheetInfoEntity = sheetInfoEntity;
            this.connStringScannedData = connStringScannedData;
            this.isFrameLess = isFrameLess;
        }
        public long NewExamID
        {
            get
            {
                return newExamID;
            }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The default name is the source name plus a suffix meaning "copy". Start and end
            // dates are parsed from the source exam's startDate and endDate option values, so
            // those options must hold text that DateTime.Parse accepts.
            tbxExamName.Text = dataunitEntity.GetDataunitName(sourceExamID) + " のコピー";
            dpStart.SelectedDate = DateTime.Parse(dataunitEntity.GetOptionValue(sourceExamID, "startDate").ToString());
            dpEnd.SelectedDate = DateTime.Parse(dataunitEntity.GetOptionValue(sourceExamID, "endDate").ToString());
            SetCheckBoxStateByConfigValue();
            // Enabled only after the stored states are applied, so restoring them does not trigger
            // the parent and child cascade.
            hasUserHandle = true;
        }

        /// <summary>
        /// Each key defaults to True when unset. Stored "True" or "False" sets that checked state,
        /// and an empty string sets null (indeterminate), matching what
        /// Nullable&lt;bool&gt;.ToString writes in btnOK_Click. Any other stored text throws
        /// InvalidOperationException.
        /// </summary>
        private void SetCheckBoxStateByConfigValue()
        {
            string value = Core.ConfigControler.GetUserConfigValue(configName_copyTest, "True");
            switch (value)
            {
                case "True":
                case "False":
                    cbxCopyTest.IsChecked = Boolean.Parse(value);
                    break;
                case "":
                    cbxCopyTest.IsChecked = null;
                    break;
                default:
                    throw new InvalidOperationException();
            }
            value = Core.ConfigControler.GetUserConfigValue(configName_copyExamNamelist, "True");
            switch (value)
            {
                case "True":
                case "False":
                    cbxCopyExamNamelist.IsChecked = Boolean.Parse(value);
                    break;
                case "":
                    cbxCopyExamNamelist.IsChecked = null;
                    break;
                default:
                    throw new InvalidOperationException();
            }
            value = Core.ConfigControler.GetUserConfigValue(configName_copyTestNamelist, "True");
            switch (value)
            {
                case "True":
                case "False":
                    cbxCopyTestNamelist.IsChecked = Boolean.Parse(value);
                    break;
                case "":
                    cbxCopyTestNamelist.IsChecked = null;
                    break;
                default:
                    throw new InvalidOperationException();
            }
            value = Core.ConfigControler.GetUserConfigValue(configName_copyTestQuestionSetting, "True");
            switch (value)
            {
                case "True":
                case "False":
                    cbxCopyTestQuestionSetting.IsChecked = Boolean.Parse(value);
                    break;
                case "":
                    cbxCopyTestQuestionSetting.IsChecked = null;
                    break;
                default:
                    throw new InvalidOperationException();
            }
            value = Core.ConfigControler.GetUserConfigValue(configName_copyTestQuestionSetting_Category, "True");
            switch (value)
            {
                case "True":
                case "False":
                    cbxCopyTestQuestionSetting_Category.IsChecked = Boolean.Parse(value);
                    break;
                case "":
                    cbxCopyTestQuestionSetting_Category.IsChecked = null;
                    break;
                default:
                    throw new InvalidOperationException();
            }
            value = Core.ConfigControler.GetUserConfigValue(configName_copyTestQuestionSetting_Question, "True");
            switch (value)
            {
                case "True":
                case "False":
                    cbxCopyTestQuestionSetting_Question.IsChecked = Boolean.Parse(value);
                    break;
                case "":
                    cbxCopyTestQuestionSetting_Question.IsChecked = null;
                    break;
                default:
                    throw new InvalidOperationException();
            }
            // This key is plain examType, without the copy prefix the other keys use.
            value = Core.ConfigControler.GetUserConfigValue(configName_copyExamType, "True");
            switch (value)
            {
                case "True":
                case "False":
                    cbxCopyExamType.IsChecked = Boolean.Parse(value);
                    break;
                case "":
                    cbxCopyExamType.IsChecked = null;
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // A DialogResult of false tells the ShowDialog caller that no copy was made.
            DialogResult = false;
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The name is trimmed, so a name made only of spaces counts as empty and the
                // dialog stays open with a message.
                string examName = tbxExamName.Text.Trim();
                if (examName.Length == 0)
                {
                    MessageBox.Show("試験名を入力してください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // Each date is checked for null separately; the casts below rely on both checks
                // having passed.
                if (dpStart.SelectedDate == null)
                {
                    MessageBox.Show("開始日を設定してください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                       MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (dpEnd.SelectedDate == null)
                {
                    MessageBox.Show("終了日を設定してください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                       MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                DateTime startDate = (DateTime)dpStart.SelectedDate;
                DateTime endDate = (DateTime)dpEnd.SelectedDate;
                // Reversed dates are swapped rather than rejected: a start on day 20 and an end on
                // day 5 become a start on day 5 and an end on day 20.
                if (dpStart.SelectedDate > dpEnd.SelectedDate)
                {
                    //ここで自動入れ替え
                    startDate = (DateTime)dpEnd.SelectedDate;
                    endDate = (DateTime)dpStart.SelectedDate;
                }
                // Each flag starts true, but Boolean.TryParse sets it to false when parsing fails.
                // An indeterminate box gives an empty string from ToString, so null means that
                // part is not copied. The parent boxes cbxCopyTest and cbxCopyTestQuestionSetting
                // are not read here; their children carry the choice.
                bool copyExamNamelist = true;
                Boolean.TryParse(cbxCopyExamNamelist.IsChecked.ToString(), out copyExamNamelist);
                bool copyTestNamelist = true;
                Boolean.TryParse(cbxCopyTestNamelist.IsChecked.ToString(), out copyTestNamelist);
                bool copyTestQuestionSetting_Category = true;
                Boolean.TryParse(cbxCopyTestQuestionSetting_Category.IsChecked.ToString(), out copyTestQuestionSetting_Category);
                bool copyTestQuestionSetting_Question = true;
                Boolean.TryParse(cbxCopyTestQuestionSetting_Question.IsChecked.ToString(), out copyTestQuestionSetting_Question);
                bool copyExamType = true;
                Boolean.TryParse(cbxCopyExamType.IsChecked.ToString(), out copyExamType);
                // The copy work is passed to the loading ring as a DoWork handler. It uses the
                // locals captured above and reads no controls.
                using (Core.FormLoadingRing formLoadingRing = new Core.FormLoadingRing(new DoWorkEventHandler((object sender2, DoWorkEventArgs e2) =>
                {
                    // The same SQLite connection string is passed for the source, the destination
                    // and a later argument. The returned ID identifies the new exam and is needed
                    // by the settings copy below.
                    newExamID = DataunitIF.CopierIF.CopyExam(ref dataunitEntity, sourceExamID, examName,
                    startDate, endDate,
                    copyExamNamelist,
                    copyTestNamelist,
                    copyTestQuestionSetting_Category,
                    copyTestQuestionSetting_Question,
                    connectionString,
                    Core.BaseDAO.DBType.SQLite,
                    connectionString,
                    Core.BaseDAO.DBType.SQLite,
                    copyExamType,
                    rootSaveDirectoryPath,
                    sheetInfoEntity,
                    connStringScannedData,
                    connectionString,
                    isFrameLess
                    );
                    //文字コンバート設定はコピーする

                    Definition.ScannedDataEntity srcScannedDataEntity = new Definition.ScannedDataEntityUseDataUnit(connectionString,
                sourceExamID, Core.BaseDAO.DBType.SQLite, true, false, false);

                    // String conversion settings are copied separately after the exam copy. The
                    // table is read from the source exam's scanned data entity, saved into an
                    // entity for newExamID, and UpdateDataBase writes it. This depends on
                    // newExamID being set just above.
                    System.Data.DataTable scannFileBuild_ExtractInfo = CommonSettingIF.StringConvertSettingIF.GetStringConvertSettingTable(srcScannedDataEntity);

                    Definition.ScannedDataEntity scannedDataEntity = new Definition.ScannedDataEntityUseDataUnit(connectionString,
                newExamID, Core.BaseDAO.DBType.SQLite, true, false, false);
                    CommonSettingIF.StringConvertSettingIF.SaveStringConvertSettingTable(scannedDataEntity, scannFileBuild_ExtractInfo);
                    scannedDataEntity.UpdateDataBase();

                }), null))
                {


                    // Centres the ring over this window in screen coordinates. With the window's
                    // left edge at X 100, Width 600 and a ring width of 200, X is 100 + 300 - 100
                    // = 300; Y is worked out the same way.
                    Point busyWindowPosition = PointToScreen(new Point(0, 0));
                    formLoadingRing.Location = new System.Drawing.Point((int)((busyWindowPosition.X + this.Width / 2) - formLoadingRing.Width / 2), (int)((busyWindowPosition.Y + this.Height / 2) - formLoadingRing.Height / 2));
                    // ShowDialog is modal, so the lines below run only once the ring has closed.
                    formLoadingRing.ShowDialog();
                }

                // States are saved only after a copy that did not throw. ToString writes True,
                // False, or an empty string for null, which are the three forms
                // SetCheckBoxStateByConfigValue accepts.
                Core.ConfigControler.SetUserConfigValue(configName_copyTest, cbxCopyTest.IsChecked.ToString());
                Core.ConfigControler.SetUserConfigValue(configName_copyExamNamelist, cbxCopyExamNamelist.IsChecked.ToString());
                Core.ConfigControler.SetUserConfigValue(configName_copyTestNamelist, cbxCopyTestNamelist.IsChecked.ToString());
                Core.ConfigControler.SetUserConfigValue(configName_copyTestQuestionSetting, cbxCopyTestQuestionSetting.IsChecked.ToString());
                Core.ConfigControler.SetUserConfigValue(configName_copyTestQuestionSetting_Category, cbxCopyTestQuestionSetting_Category.IsChecked.ToString());
                Core.ConfigControler.SetUserConfigValue(configName_copyTestQuestionSetting_Question, cbxCopyTestQuestionSetting_Question.IsChecked.ToString());
                Core.ConfigControler.SetUserConfigValue(configName_copyExamType, cbxCopyExamType.IsChecked.ToString());
                // DialogResult true tells the caller that NewExamID now holds the copied exam's
                // ID.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // Logs go to a Log folder under the root save directory, or under the desktop when
                // that setting is null or does not name an existing folder. The dialog stays open
                // after the error, so the user can retry.
                string logDirectory = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logDirectory == null || !System.IO.Directory.Exists(logDirectory))
                {
                    logDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDirectory = System.IO.Path.Combine(logDirectory, "Log");
                Core.OutputException.OutputExceptionFile(ex, logDirectory, true);
                Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                "試験のコピーに失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// Checking or unchecking the top box pushes its state to all four child boxes.
        /// </summary>
        private void cbxCopyTest_Checked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                SetCbxCopyTest();
            }
        }

        private void cbxCopyTest_Unchecked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                SetCbxCopyTest();
            }
        }

        /// <summary>
        /// Copies the top box's state, including null, to the name list box, the question setting
        /// box and both question setting children.
        /// </summary>
        private void SetCbxCopyTest()
        {
            // The guard is turned off so the assignments below do not run their own handlers and
            // rewrite cbxCopyTest; it is restored at the end.
            hasUserHandle = false;
            cbxCopyTestNamelist.IsChecked = cbxCopyTest.IsChecked;
            cbxCopyTestQuestionSetting.IsChecked = cbxCopyTest.IsChecked;
            cbxCopyTestQuestionSetting_Category.IsChecked = cbxCopyTest.IsChecked;
            cbxCopyTestQuestionSetting_Question.IsChecked = cbxCopyTest.IsChecked;
            hasUserHandle = true;
        }



        /// <summary>
        /// Checking the name list box makes the top box checked only if the question setting box is
        /// also checked; otherwise the top box becomes indeterminate.
        /// </summary>
        private void cbxCopyTestNamelist_Checked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                if (cbxCopyTestQuestionSetting.IsChecked == true)
                {
                    cbxCopyTest.IsChecked = true;
                }
                else
                {
                    cbxCopyTest.IsChecked = null;
                }
                hasUserHandle = true;
            }
        }

        /// <summary>
        /// Unchecking the name list box clears the top box only if the question setting box is also
        /// unchecked; otherwise the top box becomes indeterminate.
        /// </summary>
        private void cbxCopyTestNamelist_Unchecked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                if (cbxCopyTestQuestionSetting.IsChecked == false)
                {
                    cbxCopyTest.IsChecked = false;
                }
                else
                {
                    cbxCopyTest.IsChecked = null;
                }
                hasUserHandle = true;
            }
        }



        /// <summary>
        /// Checking the question setting box checks both of its children, then sets the top box
        /// from the name list box, as cbxCopyTestNamelist_Checked does the other way round.
        /// </summary>
        private void cbxCopyTestQuestionSetting_Checked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                cbxCopyTestQuestionSetting_Category.IsChecked = true;
                cbxCopyTestQuestionSetting_Question.IsChecked = true;
                if (cbxCopyTestNamelist.IsChecked == true)
                {
                    cbxCopyTest.IsChecked = true;
                }
                else
                {
                    cbxCopyTest.IsChecked = null;
                }
                hasUserHandle = true;
            }
        }

        /// <summary>
        /// Unchecking the question setting box unchecks both of its children; the top box is
        /// cleared only if the name list box is unchecked, and otherwise becomes indeterminate.
        /// </summary>
        private void cbxCopyTestQuestionSetting_Unchecked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                cbxCopyTestQuestionSetting_Category.IsChecked = false;
                cbxCopyTestQuestionSetting_Question.IsChecked = false;
                if (cbxCopyTestNamelist.IsChecked == false)
                {
                    cbxCopyTest.IsChecked = false;
                }
                else
                {
                    cbxCopyTest.IsChecked = null;
                }
                hasUserHandle = true;
            }
        }



        /// <summary>
        /// The category box is a child of the question setting box. The parent becomes checked only
        /// when both children are checked, and the top box then follows the name list box. If the
        /// children differ, both the parent and the top box become indeterminate.
        /// </summary>
        private void cbxCopyTestQuestionSetting_Category_Checked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;

                if (cbxCopyTestQuestionSetting_Question.IsChecked == true)
                {
                    cbxCopyTestQuestionSetting.IsChecked = true;
                    if (cbxCopyTestNamelist.IsChecked == true)
                    {
                        cbxCopyTest.IsChecked = true;
                    }
                    else
                    {
                        cbxCopyTest.IsChecked = null;
                    }
                }
                else
                {
                    cbxCopyTestQuestionSetting.IsChecked = null;
                    cbxCopyTest.IsChecked = null;
                }
                hasUserHandle = true;
            }
        }

        /// <summary>
        /// Unchecking the category box clears the parent only when the question box is unchecked
        /// too, and the top box then follows the name list box. If the children differ, both the
        /// parent and the top box become indeterminate.
        /// </summary>
        private void cbxCopyTestQuestionSetting_Category_Unchecked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                if (cbxCopyTestQuestionSetting_Question.IsChecked == false)
                {
                    cbxCopyTestQuestionSetting.IsChecked = false;
                    if (cbxCopyTestNamelist.IsChecked == false)
                    {
                        cbxCopyTest.IsChecked = false;
                    }
                    else
                    {
                        cbxCopyTest.IsChecked = null;
                    }
                }
                else
                {
                    cbxCopyTestQuestionSetting.IsChecked = null;
                    cbxCopyTest.IsChecked = null;
                }
                hasUserHandle = true;
            }
        }



        /// <summary>
        /// Mirror of cbxCopyTestQuestionSetting_Category_Checked with the two children's roles
        /// swapped.
        /// </summary>
        private void cbxCopyTestQuestionSetting_Question_Checked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                if (cbxCopyTestQuestionSetting_Category.IsChecked == true)
                {
                    cbxCopyTestQuestionSetting.IsChecked = true;
                    if (cbxCopyTestNamelist.IsChecked == true)
                    {
                        cbxCopyTest.IsChecked = true;
                    }
                    else
                    {
                        cbxCopyTest.IsChecked = null;
                    }
                }
                else
                {
                    cbxCopyTestQuestionSetting.IsChecked = null;
                    cbxCopyTest.IsChecked = null;
                }
                hasUserHandle = true;
            }
        }

        /// <summary>
        /// Mirror of cbxCopyTestQuestionSetting_Category_Unchecked with the two children's roles
        /// swapped.
        /// </summary>
        private void cbxCopyTestQuestionSetting_Question_Unchecked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                if (cbxCopyTestQuestionSetting_Category.IsChecked == false)
                {
                    cbxCopyTestQuestionSetting.IsChecked = false;
                    if (cbxCopyTestNamelist.IsChecked == false)
                    {
                        cbxCopyTest.IsChecked = false;
                    }
                    else
                    {
                        cbxCopyTest.IsChecked = null;
                    }
                }
                else
                {
                    cbxCopyTestQuestionSetting.IsChecked = null;
                    cbxCopyTest.IsChecked = null;
                }
                hasUserHandle = true;
            }
        }
    }
}
