/*
 * Copies an existing exam into a new one and hands the new exam's ID back through NewExamID once
 * the dialog returns true. Window_Loaded fills in the name and dates from the source exam and
 * restores each checkbox from user config. The Checked and Unchecked handlers keep two nested
 * tri-state checkbox groups in step, and they share the hasUserHandle flag so that changes they
 * make themselves do not trigger the cascade again. The OK handler validates the input, checks for
 * duplicates, runs CopierIF.CopyExam behind a modal loading form, copies the string conversion
 * settings, saves the checkbox states, and closes the window.
 */
using Core;
using Core.Forms;
using DataunitIF;
using Definition;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualBasic.FileIO;
using System.Data;
using CommonSettingIF;
using CommonSettingUI;

namespace MarkKun3
{
    /// <summary>
    /// 既存の試験をコピーするウィンドウ
    /// 戻り値としてコピー先の試験を返す
    /// </summary>
    public partial class SubjectCopyWindow : Window
    {
        /// <summary>
        /// User config keys under which the checkbox states are stored between sessions; each key
        /// is read in SetCheckBoxStateByConfigValue and written back in btnOK_Click.
        /// </summary>
        private const string configName_copyTest = "copyTest";
        private const string configName_copyExamNamelist = "copyExamNamelist";
        private const string configName_copyTestNamelist = "copyTestNamelist";
        private const string configName_copyTestQuestionSetting = "copyTestQuestionSetting";
        private const string configName_copyTestQuestionSetting_Category = "copyTestQuestionSetting_Category";
        private const string configName_copyTestQuestionSetting_Question = "copyTestQuestionSetting_Question";
        /// <summary>
        /// This key is the plain string "examType", so its stored value is whatever other code
        /// saves under that same key.
        /// </summary>
        private const string configName_copyExamType = "examType";

        /// <summary>
        /// This field is passed by ref to CopierIF.CopyExam, so any reassignment that call makes
        /// lands on this field and not on the caller's variable.
        /// </summary>
        private DataunitEntity dataunitEntity;
        private long sourceExamID;
        /// <summary>
        /// Assigned only inside the loading-form callback in btnOK_Click, so it keeps the long
        /// default of 0 until a copy has run.
        /// </summary>
        private long newExamID;
        private string connectionString;
        private string rootSaveDirectoryPath;
        /// <summary>
        /// Stays false until Window_Loaded has restored the config states, so Checked/Unchecked
        /// events raised during that restore do not cascade. Each handler also clears it while it
        /// sets other boxes.
        /// </summary>
        private bool hasUserHandle;
        private SheetInfoEntity sheetInfoEntity;
        private string connStringScannedData;
        private string currentSaveDirecrotyPath;
        private bool isFrameLess;

        public SubjectCopyWindow(ref DataunitEntity dataunitEntity, long sourceExamID, string connectionString, string rootSaveDirectoryPath, SheetInfoEntity sheetInfoEntity, string connStringScannedData, string currentSaveDirecrotyPath, bool isFrameLess)
        {
            // The constructor only stores its arguments; nothing is read from the entity or
            // database until Window_Loaded.
            InitializeComponent();

            this.dataunitEntity = dataunitEntity;
            this.sourceExamID = sourceExamID;
            this.connectionString = connectionString;
            this.rootSaveDirectoryPath = rootSaveDirectoryPath;
            this.sheetInfoEntity = sheetInfoEntity;
            this.connStringScannedData = connStringScannedData;
            this.currentSaveDirecrotyPath = currentSaveDirecrotyPath;
            this.isFrameLess = isFrameLess;
        }

        /// <summary>
        /// コピーで作成された試験のID
        /// </summary>
        public long NewExamID
        {
            get
            {
                // Meaningful only after the dialog closed with DialogResult true; after Cancel or
                // a failed copy it is 0.
                return newExamID;
            }
        }

        /// <summary>
        /// Window ロード イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Defaults the new name to the source exam's name followed by " のコピー", which the user
            // may edit before pressing OK.
            tbxExamName.Text = dataunitEntity.GetDataunitName(sourceExamID) + " のコピー";
            // DateTime.Parse uses the current culture, and a stored value it cannot parse throws
            // out of this handler, which has no catch.
            dpStart.SelectedDate = DateTime.Parse(dataunitEntity.GetOptionValue(sourceExamID, "startDate").ToString());
            dpEnd.SelectedDate = DateTime.Parse(dataunitEntity.GetOptionValue(sourceExamID, "endDate").ToString());

            // This must run while hasUserHandle is still false; otherwise setting cbxCopyTest here
            // would overwrite the children that are restored just after it.
            SetCheckBoxStateByConfigValue();

            hasUserHandle = true;
        }

        /// <summary>
        /// コンフィグの値に基づいて全チェックボックスの状態を設定
        /// </summary>
        private void SetCheckBoxStateByConfigValue()
        {
            // A key that has never been saved defaults to "True". "True"/"False" map to checked or
            // unchecked, and "" maps to null (indeterminate), which is what bool?.ToString()
            // yields for null when btnOK_Click saves it. Any other string leaves the checkbox as
            // the XAML set it.
            string configValue = ConfigControler.GetUserConfigValue(configName_copyTest, "True");
            switch (configValue)
            {
                case "True":
                case "False":
                    cbxCopyTest.IsChecked = bool.Parse(configValue);
                    break;
                case "":
                    cbxCopyTest.IsChecked = null;
                    break;
            }

            configValue = ConfigControler.GetUserConfigValue(configName_copyExamNamelist, "True");
            switch (configValue)
            {
                case "True":
                case "False":
                    cbxCopyExamNamelist.IsChecked = bool.Parse(configValue);
                    break;
                case "":
                    cbxCopyExamNamelist.IsChecked = null;
                    break;
            }

            configValue = ConfigControler.GetUserConfigValue(configName_copyTestNamelist, "True");
            switch (configValue)
            {
                case "True":
                case "False":
                    cbxCopyTestNamelist.IsChecked = bool.Parse(configValue);
                    break;
                case "":
                    cbxCopyTestNamelist.IsChecked = null;
                    break;
            }

            configValue = ConfigControler.GetUserConfigValue(configName_copyTestQuestionSetting, "True");
            switch (configValue)
            {
                case "True":
                case "False":
                    cbxCopyTestQuestionSetting.IsChecked = bool.Parse(configValue);
                    break;
                case "":
                    cbxCopyTestQuestionSetting.IsChecked = null;
                    break;
            }

            configValue = ConfigControler.GetUserConfigValue(configName_copyTestQuestionSetting_Category, "True");
            switch (configValue)
            {
                case "True":
                case "False":
                    cbxCopyTestQuestionSetting_Category.IsChecked = bool.Parse(configValue);
                    break;
                case "":
                    cbxCopyTestQuestionSetting_Category.IsChecked = null;
                    break;
            }

            configValue = ConfigControler.GetUserConfigValue(configName_copyTestQuestionSetting_Question, "True");
            switch (configValue)
            {
                case "True":
                case "False":
                    cbxCopyTestQuestionSetting_Question.IsChecked = bool.Parse(configValue);
                    break;
                case "":
                    cbxCopyTestQuestionSetting_Question.IsChecked = null;
                    break;
            }

            configValue = ConfigControler.GetUserConfigValue(configName_copyExamType, "True");
            switch (configValue)
            {
                case "True":
                case "False":
                    cbxCopyExamType.IsChecked = bool.Parse(configValue);
                    break;
                case "":
                    cbxCopyExamType.IsChecked = null;
                    break;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes without copying, so NewExamID stays 0 and no checkbox state is saved.
            DialogResult = false;
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The name is trimmed first, so a name of only spaces counts as empty and is
                // rejected.
                string examName = tbxExamName.Text.Trim();
                if (examName.Length == 0)
                {
                    System.Windows.MessageBox.Show("科目名を入力してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if (dpStart.SelectedDate == null)
                {
                    System.Windows.MessageBox.Show("開始日を設定してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (dpEnd.SelectedDate == null)
                {
                    System.Windows.MessageBox.Show("終了日を設定してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // If the user picks the dates in reverse order they are swapped rather than
                // rejected. For example, start 10th and end 3rd become the range 3rd to 10th.
                DateTime startDate;
                DateTime endDate;
                startDate = (DateTime)dpStart.SelectedDate;
                endDate = (DateTime)dpEnd.SelectedDate;
                if (dpStart.SelectedDate > dpEnd.SelectedDate)
                {
                    startDate = (DateTime)dpEnd.SelectedDate;
                    endDate = (DateTime)dpStart.SelectedDate;
                }

                //同じ集計データ内に同じ設定の科目が存在しないか判定しておく
                DataunitType seltednodeType = dataunitEntity.GetDataunitType(sourceExamID);
                // The duplicate-subject check runs only when the source is DataunitType.type2;
                // other types go straight to the copy.
                if (seltednodeType == DataunitType.type2)
                {
                    DataSet ds = dataunitEntity.GetDataunitDs(sourceExamID);
                    long parentDataunitID = dataunitEntity.GetParentDataunitID(sourceExamID);
                    string subjectName = (string)ds.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];
                    string days = "";
                    string hours = "";
                    string teacher = "";
                    string subConde = "";
                    string remarks = "";
                    // Only these five options are collected. Any option that is absent stays "",
                    // and that empty string is what gets compared.
                    if (ds.Tables[DataunitEntity.GetTableName_KeyTable()].Rows.Count > 0)
                    {
                        foreach (DataRow rw in ds.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                        {
                            switch ((string)rw[DataunitEntity.GetColumnName_OptionTable_OptionName()])
                            {
                                case "att_Days":
                                    days = rw[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                                    break;
                                case "att_Hour":
                                    hours = rw[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                                    break;
                                case "att_TeacherName":
                                    teacher = rw[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                                    break;
                                case "att_SubjectCode":
                                    subConde = rw[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                                    break;
                                case "att_remarks":
                                    remarks = rw[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                                    break;
                            }
                        }
                    }
                    AttendanceEntity checkAttendanceEntity = new AttendanceEntity(connectionString, Core.BaseDAO.DBType.SQLite);
                    // Compares against the parent of the source exam, using the new name together
                    // with the source's option values. Any returned row stops the copy before
                    // anything has been written.
                    DataTable subjectList = checkAttendanceEntity.getSameSettingSubject(parentDataunitID.ToString(), examName, days, hours, teacher,
                        subConde, remarks, "");
                    if (subjectList.Rows.Count > 0)
                    {
                        System.Windows.MessageBox.Show("一つの集計データに同名の" + examName + "は作成することができません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }

                bool copyExamNamelist = true;
                // IsChecked null gives "", which TryParse rejects, and TryParse then sets the out
                // value to false. So an indeterminate child means "do not copy", and the initial
                // true is always replaced. cbxCopyTest and cbxCopyTestQuestionSetting are not
                // passed; only their children decide.
                bool.TryParse(cbxCopyExamNamelist.IsChecked.ToString(), out copyExamNamelist);
                bool copyTestNamelist = true;
                bool.TryParse(cbxCopyTestNamelist.IsChecked.ToString(), out copyTestNamelist);
                bool copyTestQuestionSetting_Category = true;
                bool.TryParse(cbxCopyTestQuestionSetting_Category.IsChecked.ToString(), out copyTestQuestionSetting_Category);
                bool copyTestQuestionSetting_Question = true;
                bool.TryParse(cbxCopyTestQuestionSetting_Question.IsChecked.ToString(), out copyTestQuestionSetting_Question);
                bool copyExamType = true;
                bool.TryParse(cbxCopyExamType.IsChecked.ToString(), out copyExamType);

                // The copy runs in the callback handed to the loading form, and newExamID is set
                // there. The code after ShowDialog reads newExamID, so it depends on that callback
                // having finished.
                using (FormLoadingRing form = new FormLoadingRing((sender2, e2) =>
                {
                    // The same connectionString is passed for the source, the destination and a
                    // later connection argument, and both DB types are SQLite.
                    newExamID = CopierIF.CopyExam(ref dataunitEntity, sourceExamID, examName, startDate, endDate, copyExamNamelist, copyTestNamelist, copyTestQuestionSetting_Category, copyTestQuestionSetting_Question, connectionString, Core.BaseDAO.DBType.SQLite, this.connectionString, Core.BaseDAO.DBType.SQLite, copyExamType, rootSaveDirectoryPath, sheetInfoEntity, connStringScannedData, connectionString, isFrameLess);
                }, null
                ))
                {
                    var parentPoint = this.PointToScreen(new System.Windows.Point(0, 0));
                    // Centres the loading form over this window's screen position. For example,
                    // with the window's left edge at 100, Width 600 and form width 200, X = 100 +
                    // 300 - 100 = 300.
                    form.Location = new System.Drawing.Point((int)(parentPoint.X + Width / 2 - form.Width / 2), (int)(parentPoint.Y + Height / 2 - form.Height / 2));
                    form.ShowDialog();
                }

                //文字列変換設定のコピー
                ScannedDataEntity sourceScannedDataEnity = new ScannedDataEntityUseDataUnit(connectionString, sourceExamID, Core.BaseDAO.DBType.SQLite, true ,false, false);
                DataTable strconDt = StringConvertSettingIF.GetStringConvertSettingTable(sourceScannedDataEnity);
                ScannedDataEntity destScannedDataEnity = new ScannedDataEntityUseDataUnit(connectionString, newExamID, Core.BaseDAO.DBType.SQLite ,true ,false, false);
                StringConvertSettingIF.SaveStringConvertSettingTable(destScannedDataEnity, strconDt);
                // SaveStringConvertSettingTable only changes the entity; UpdateDataBase is the
                // call that writes it back.
                destScannedDataEnity.UpdateDataBase();

                //設定の格納
                ConfigControler.SetUserConfigValue(configName_copyTest, cbxCopyTest.IsChecked.ToString());
                ConfigControler.SetUserConfigValue(configName_copyExamNamelist, cbxCopyExamNamelist.IsChecked.ToString());
                ConfigControler.SetUserConfigValue(configName_copyTestNamelist, cbxCopyTestNamelist.IsChecked.ToString());
                ConfigControler.SetUserConfigValue(configName_copyTestQuestionSetting, cbxCopyTestQuestionSetting.IsChecked.ToString());
                ConfigControler.SetUserConfigValue(configName_copyTestQuestionSetting_Category, cbxCopyTestQuestionSetting_Category.IsChecked.ToString());
                ConfigControler.SetUserConfigValue(configName_copyTestQuestionSetting_Question, cbxCopyTestQuestionSetting_Question.IsChecked.ToString());
                ConfigControler.SetUserConfigValue(configName_copyExamType, cbxCopyExamType.IsChecked.ToString());

                // Setting DialogResult true is how the caller knows NewExamID holds the created
                // exam.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // The exception log goes into a "Log" subfolder of the configured root save
                // directory. If that directory is unset or missing, the Desktop is used instead.
                string filePath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (filePath == null || !System.IO.Directory.Exists(filePath))
                {
                    filePath = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                filePath = System.IO.Path.Combine(filePath, "Log");
                OutputException.OutputExceptionFile(ex, filePath, true);

                // After a failure the window stays open with DialogResult unset, so the user can
                // retry or cancel; any partial copy is left as it is.
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "試験のコピーに失敗しました。", ex.ToString());
            }
        }

        /// <summary>
        /// テストのチェック状態を下位のチェックボックスに反映する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxCopyTest_Checked(object sender, RoutedEventArgs e)
        {
            // cbxCopyTest is the top of the hierarchy, with cbxCopyTestNamelist and
            // cbxCopyTestQuestionSetting below it. cbxCopyTestQuestionSetting in turn sits above
            // Category and Question. The guard skips this when another handler or the loader set
            // the box.
            if (hasUserHandle)
            {
                SetCbxCopyTest();
            }
        }

        /// <summary>
        /// テストのチェック解除を下位のチェックボックスに反映する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxCopyTest_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same cascade as the Checked handler, so unchecking the top box clears all four boxes
            // below it.
            if (hasUserHandle)
            {
                SetCbxCopyTest();
            }
        }

        /// <summary>
        /// テストのチェック状態を下位のチェックボックスに設定する
        /// </summary>
        private void SetCbxCopyTest()
        {
            // Clearing the flag makes the Checked/Unchecked events raised by the four assignments
            // below return at once. Otherwise each child handler would recompute cbxCopyTest
            // partway through this update.
            hasUserHandle = false;

            // All four descendants copy the top box's value, including the grandchildren Category
            // and Question, so the whole tree ends up the same.
            cbxCopyTestNamelist.IsChecked = cbxCopyTest.IsChecked;
            cbxCopyTestQuestionSetting.IsChecked = cbxCopyTest.IsChecked;
            cbxCopyTestQuestionSetting_Category.IsChecked = cbxCopyTest.IsChecked;
            cbxCopyTestQuestionSetting_Question.IsChecked = cbxCopyTest.IsChecked;

            // The flag is restored so the next user click cascades again.
            hasUserHandle = true;
        }

        /// <summary>
        /// 名簿がチェックされた場合、設問設定もチェック済みならテストをチェック、そうでなければ中間状態にする。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxCopyTestNamelist_Checked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                // The top box becomes checked only when the sibling cbxCopyTestQuestionSetting is
                // also checked. If the sibling is unchecked or indeterminate, the top box shows
                // indeterminate.
                if (cbxCopyTestQuestionSetting.IsChecked == true)
                {
                    cbxCopyTest.IsChecked = true;
                }
                else
                {
                    cbxCopyTest.IsChecked = null;
                }
                // While the flag was false, the assignments to cbxCopyTest above did not run
                // SetCbxCopyTest, so the children were not overwritten.
                hasUserHandle = true;
            }
        }

        /// <summary>
        /// 名簿のチェックが外された場合、設問設定も未チェックならテストのチェックを外し、そうでなければ中間状態にする。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxCopyTestNamelist_Unchecked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                // Mirror of the Checked case: the top box is unchecked only if the sibling is also
                // unchecked; a checked or null sibling makes the top box indeterminate.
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
        /// 設問設定がチェックされた場合、分類と設問をチェックし、テストの状態を更新する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxCopyTestQuestionSetting_Checked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                // Checking the question-setting group forces both of its children on before the
                // top box is recomputed from cbxCopyTestNamelist.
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
        /// 設問設定のチェックが外された場合、分類と設問のチェックを外し、テストの状態を更新する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxCopyTestQuestionSetting_Unchecked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                // Unchecking the group clears both children. The top box is unchecked only if
                // cbxCopyTestNamelist is unchecked too, and otherwise becomes indeterminate.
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
        /// 分類がチェックされた場合、設問の状態に応じて設問設定とテストの状態を更新する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxCopyTestQuestionSetting_Category_Checked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                // The group becomes checked only when both Category and Question are checked, and
                // the top box then follows cbxCopyTestNamelist. If Question is not checked, the
                // group and the top box both become indeterminate, whatever the name list state.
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
        /// 分類のチェックが外された場合、設問の状態に応じて設問設定とテストの状態を更新する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxCopyTestQuestionSetting_Category_Unchecked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                // If both Category and Question are now unchecked, the group is unchecked and the
                // top box depends on cbxCopyTestNamelist. A Question still checked or null makes
                // the group and the top box indeterminate.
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
        /// 設問がチェックされた場合、分類の状態に応じて設問設定とテストの状態を更新する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxCopyTestQuestionSetting_Question_Checked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                // Same rule as the Category handler with the roles swapped: the group is checked
                // only when its other child, Category, is also checked.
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
        /// 設問のチェックが外された場合、分類の状態に応じて設問設定とテストの状態を更新する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxCopyTestQuestionSetting_Question_Unchecked(object sender, RoutedEventArgs e)
        {
            if (hasUserHandle)
            {
                hasUserHandle = false;
                // The group is unchecked only when Category is also unchecked. For example, if
                // Category is checked and Question is unchecked, the group and the top box both
                // become null.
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
