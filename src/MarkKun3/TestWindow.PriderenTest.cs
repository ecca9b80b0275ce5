/*
 * Switches the test window between ordinary sheets, frame-less sheets and Nordero print sets. It
 * also fills the Nordero selection controls from a local XML file. setNumberControl saves the
 * values of the outgoing number controls into prideren_defaultDigitList,
 * frameLess_defaultDigitList or nowNumberDigitList, then rebuilds or reuses ucGradeClassNumberList
 * and places the controls in stackNumber. The two mode radio-button handlers show or hide panels
 * and then call setNumberControl. SetNorderoControls checks the XML at the NorderoSetting paths
 * against a downloaded info text and shows an update prompt, and btnNorderoUpdate_Click downloads
 * and unzips new data before calling SetNorderoControls again. The subject, grade and book
 * handlers query the same XML with LINQ to XML to fill the grade and times combo boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using Core;
using Definition;
using static Definition.Enums;
using Definition.License;
using DigiRakuUI;
using ZipFileManager;

namespace MarkKun3
{
    public partial class TestWindow : Window
    {
        /// <summary>
        /// Copies frameLessSheetSize and frameLessSheetSide into their radio buttons; a value with
        /// no matching case leaves every button in that group as it was.
        /// </summary>
        void setFrameLessController()
        {
            switch (this.frameLessSheetSize)
            {
                case FrameLessSheetSize.A5:
                    this.rbtnA5.IsChecked = true;
                    break;
                case FrameLessSheetSize.A4:
                    this.rbtnA4.IsChecked = true;
                    break;
                case FrameLessSheetSize.A3:
                    this.rbtnA3.IsChecked = true;
                    break;
                case FrameLessSheetSize.B5:
                    this.rbtnB5.IsChecked = true;
                    break;
                case FrameLessSheetSize.B4:
                    this.rbtnB4.IsChecked = true;
                    break;
            }
            switch (this.frameLessSheetSide)
            {
                case FrameLessSheetSide.SingleSide:
                    this.rbtnSingleSide.IsChecked = true;
                    break;
                case FrameLessSheetSide.DoubleSide:
                    this.rbtnDoubleSide.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// 明治図書用Test編集かを判認してコントロールを生成する。
        /// </summary>
        /// <param name="isPriderenTestEdit"></param>
        void setNumberControl(bool isPriderenTestEdit, bool isFrameless)
        {
            // Print-set path: first the values of whichever controls are showing are saved, then
            // three fresh print-set controls replace them.
            if (isPriderenTestEdit)
            {
                // When the frame-less type is checked, ucGradeClassNumberList holds frame-less
                // controls, so their values go index by index into frameLess_defaultDigitList,
                // which must have at least as many slots as the list.
                if (this.rbtnAFrameLessType.IsChecked == true)
                {
                    for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
                    {
                        this.frameLess_defaultDigitList[i] = this.ucGradeClassNumberList[i].numericUpDown.Value.ToString();
                    }
                }
                else
                {
                    // nextIsInputerCode records the active numbering mode: "0" for number only,
                    // "1" for year/class/number, and empty when rdbNumber.IsChecked is null.
                    string nextIsInputerCode = "";
                    if (this.rdbNumber.IsChecked.HasValue)
                    {
                        if (this.rdbNumber.IsChecked.GetValueOrDefault())
                        {
                            nextIsInputerCode = "0";
                            this.rdbNumber.IsChecked = true;
                        }
                        else
                        {
                            nextIsInputerCode = "1";
                            this.rdbGradeClassNumber.IsChecked = true;
                        }
                    }
                    // The number-only values are saved when the code is "0"; otherwise the
                    // year/class/number values are saved, so the length of nowNumberDigitList
                    // follows whichever list was active.
                    if (nextIsInputerCode.Length == 0 && this.rdbNumber.IsChecked.Value || nextIsInputerCode.Length > 0 && int.Parse(nextIsInputerCode) == 0)
                    {
                        this.nowNumberDigitList = new string[this.ucNumberList.Count];
                        for (int i = 0; i < this.ucNumberList.Count; i++)
                        {
                            this.nowNumberDigitList[i] = this.ucNumberList[i].numericUpDown.Value.ToString();
                        }
                    }
                    else
                    {
                        this.nowNumberDigitList = new string[this.ucGradeClassNumberList.Count];
                        for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
                        {
                            this.nowNumberDigitList[i] = this.ucGradeClassNumberList[i].numericUpDown.Value.ToString();
                        }
                    }
                }

                // Replacing the list drops the old control objects, whose values were already
                // copied above.
                this.ucGradeClassNumberList = new List<UcNumber>();
                this.prideren_minDigitList = "0,0,0".Split(',');
                // Each field gets a range from these parallel arrays: year 0 to 1, class 0 to 2,
                // number 0 to 11, matched by index with the three labels below.
                this.prideren_maxDigitList = "1,2,11".Split(',');
                string[] strArray = new string[] { "年", "クラス", "番号" };
                for (int i = 0; i < strArray.Length; i++)
                {
                    // Starting values come from prideren_defaultDigitList, which the non-print
                    // path fills before it leaves. For example, if the number was left at 7,
                    // leaving stores "7", and coming back builds the number control at 7.
                    this.ucGradeClassNumberList.Add(new UcNumber(strArray[i], double.Parse(this.prideren_minDigitList[i]), double.Parse(this.prideren_maxDigitList[i]), int.Parse(this.prideren_defaultDigitList[i])));
                }
                // Clearing first keeps the controls of the previous mode from staying in the panel
                // next to the new ones.
                this.stackNumber.Children.Clear();
                for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
                {
                    this.stackNumber.Children.Add(this.ucGradeClassNumberList[i]);
                }
                // Returning here skips the number-convert visibility step at the end, so the
                // button keeps whatever SetNorderoControls set.
                return;
            }
            else
            {
                // Leaving print-set mode: the three controls showing are the print-set ones, so
                // their values are stored for the next return to print sets.
                for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
                {
                    this.prideren_defaultDigitList[i] = this.ucGradeClassNumberList[i].numericUpDown.Value.ToString();
                }
                // The frame-less path builds new controls with the same limits and starts them
                // from frameLess_defaultDigitList.
                if (isFrameless)
                {
                    this.ucGradeClassNumberList = new List<UcNumber>();
                    this.frameLess_minDigitList = "0,0,0".Split(',');
                    this.frameLess_maxDigitList = "1,2,11".Split(',');
                    string[] strArray = new string[] { "年", "クラス", "番号" };
                    for (int i = 0; i < strArray.Length; i++)
                    {
                        this.ucGradeClassNumberList.Add(new UcNumber(strArray[i], double.Parse(this.frameLess_minDigitList[i]), double.Parse(this.frameLess_maxDigitList[i]), int.Parse(this.frameLess_defaultDigitList[i])));
                    }
                    this.stackNumber.Children.Clear();
                    for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
                    {
                        this.stackNumber.Children.Add(this.ucGradeClassNumberList[i]);
                    }
                    // Like the print-set path, this returns before the number-convert step.
                    return;
                }
                else
                {
                    // Ordinary sheet path: the existing controls are reused rather than rebuilt.
                    string nextIsInputerCode = "";
                    if (this.rdbNumber.IsChecked.HasValue)
                    {
                        if (this.rdbNumber.IsChecked.GetValueOrDefault())
                        {
                            nextIsInputerCode = "0";
                            this.rdbNumber.IsChecked = true;

                            this.stackNumber.Children.Clear();
                            // Number-only mode shows just the first control of ucNumberList.
                            this.stackNumber.Children.Add(this.ucNumberList[0]);
                        }
                        else
                        {
                            nextIsInputerCode = "1";
                            this.rdbGradeClassNumber.IsChecked = true;

                            // With no snapshot yet, the values currently in the year/class/number
                            // controls become the snapshot.
                            if (this.nowNumberDigitList == null)
                            {
                                if (nextIsInputerCode != "0")
                                {
                                    this.nowNumberDigitList = new string[this.ucGradeClassNumberList.Count];
                                    for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
                                    {
                                        this.nowNumberDigitList[i] = this.ucGradeClassNumberList[i].numericUpDown.Value.ToString();
                                    }
                                }
                            }
                            // Reapplies the grade/class/number limits and values to the controls
                            // in ucGradeClassNumberList, which may still be the ones built by the
                            // print-set or frame-less path, overwriting their ranges. Minimum and
                            // Maximum are set before Value, so the value is applied within the new
                            // range. The loop runs to nowNumberDigitList.Length, so the
                            // gradeClassNumber_* arrays and the control list need at least that
                            // many entries.
                            for (int i = 0; i < this.nowNumberDigitList.Length; i++)
                            {
                                this.ucGradeClassNumberList[i].numericUpDown.Minimum = int.Parse(this.gradeClassNumber_minDigitList[i]);
                                this.ucGradeClassNumberList[i].numericUpDown.Maximum = int.Parse(this.gradeClassNumber_maxDigitList[i]);
                                this.ucGradeClassNumberList[i].numericUpDown.Value = int.Parse(this.nowNumberDigitList[i]);
                            }

                            this.stackNumber.Children.Clear();
                            for (int i = 0; i < this.ucGradeClassNumberList.Count; i++)
                            {
                                this.stackNumber.Children.Add(this.ucGradeClassNumberList[i]);
                            }
                        }
                    }

                }
            }

            // Only the ordinary sheet path reaches here. The button shows only when the first
            // numberConvertsetting flag is set and the test type is test or questionnaire.
            if (this.numberConvertsetting[0])
            {
                if (this.testType == TestData.EnumTestType.test || this.testType == TestData.EnumTestType.questionnaire)
                {
                    this.btnNumberConvert.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnNumberConvert.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                this.btnNumberConvert.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Undoes the panel changes made by SetNorderoControls, then rebuilds the number controls
        /// for ordinary or frame-less sheets.
        /// </summary>
        private void rbtnNotUsePriderenTest_Click(object sender, RoutedEventArgs e)
        {
            // 明治図書パネルは隠す。
            this.stpPriderenPanel.Visibility = Visibility.Hidden;
            this.mItemNorderoTool.Visibility = Visibility.Hidden;
            this.stpPriderenTestProperty.Visibility = Visibility.Hidden;
            this.stpTestName.Visibility = Visibility.Visible;
            this.stpSheetTypeSetting.Visibility = Visibility.Visible;

            // Google Classroomパネルはライセンスがある場合のみ表示する。
            if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2" || 
                ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
            {
                // The license option is checked only when the configured display name matches one
                // of the two names above; for any other name the classroom panel stays hidden.
                if (Definition.License.License.GetLicense().CheckExistOption("GoogleClassRoom"))
                {
                    this.pnlGoogleClassroomSetting.Visibility = Visibility.Visible;
                }
                else
                {
                    this.pnlGoogleClassroomSetting.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                this.pnlGoogleClassroomSetting.Visibility = Visibility.Hidden;
            }
           
            // Brings back the distributed-scoring group that SetNorderoControls hides.
            this.gbxUseDistributedScoring.Visibility = Visibility.Visible;

            // The number settings are locked only when both flags are true; SetNorderoControls
            // always re-enables them.
            if (this.isCreateGoogleClassroomSetting && this.isCheckcUsedNameList_GoogleClassroom)
            {
                this.gbxNumberSetting.IsEnabled = false;
            }
            else
            {
                this.gbxNumberSetting.IsEnabled = true;
            }

            // Hiding examinee data forces student info off and disabled. When it is unchecked,
            // chkVisibleStudentInfo keeps its current enabled state.
            if (this.cbxHiddenExamineeData.IsChecked == true)
            {
                this.chkVisibleStudentInfo.IsChecked = false;
                this.chkVisibleStudentInfo.IsEnabled = false;
            }

            // A checked rbtnSheetType selects the ordinary path; otherwise the frame-less path is
            // used.
            if (this.rbtnSheetType.IsChecked == true)
            {
                this.setNumberControl(false, false);
            }
            else
            {
                this.setNumberControl(false, true);
            }
        }

        private void rbtnUsePriderenTest_Click(object sender, RoutedEventArgs e)
        {
            // A new NorderoSetting is created on every click and must be assigned before
            // SetNorderoControls, which reads its directory and file paths.
            this.NorderoSetting = new NorderoSetting();

            this.SetNorderoControls();

            // Print sets use the print-set path of setNumberControl, which restores the print-set
            // grade, class and number values.
            this.setNumberControl(true, false);
        }

        /// <summary>
        /// Shows the print-set panels and hides the ordinary ones. Unless an existing print-set
        /// test is being edited, it then checks whether local data is present and whether it is up
        /// to date.
        /// </summary>
        private void SetNorderoControls()
        {
            // 明治図書パネルは表示する。
            this.stpPriderenPanel.Visibility = Visibility.Visible;
            this.mItemNorderoTool.Visibility = Visibility.Visible;
            this.stpPriderenTestProperty.Visibility = Visibility.Visible;
            this.stpTestName.Visibility = Visibility.Hidden;
            this.stpSheetTypeSetting.Visibility = Visibility.Hidden;
            this.pnlGoogleClassroomSetting.Visibility = Visibility.Hidden;
            this.gbxUseDistributedScoring.Visibility = Visibility.Hidden;
            this.btnNumberConvert.Visibility = Visibility.Hidden;
            this.chkVisibleStudentInfo.IsEnabled = true;
            this.gbxNumberSetting.IsEnabled = true;

            string norderoDirectoryPath = this.NorderoSetting.norderoDirectoryPath;
            string txtFilePath = this.NorderoSetting.rootSaveNorderoTextFile;
            string xmlFilePath = this.NorderoSetting.rootSaveElderaXmlFile;

            // While editing, the update check is skipped and SetNorderoTestControls is not called
            // from here.
            if (this.isPriderenTestEdit)
            {
                this.stpNorderoUpdate.Visibility = Visibility.Hidden;
            }
            else
            {
                // Both the data directory and the XML file must exist before an update comparison
                // is tried.
                if (Directory.Exists(norderoDirectoryPath) && File.Exists(xmlFilePath))
                {
                    string url = @"https://content.example/DigiRaku_PP/Nordero/norderoInfo.txt";
                    // When offline, the update prompt stays hidden but the local data is still
                    // loaded below.
                    if (DigitalScoringMainWindowModel.IsInternetConnected(url))
                    {
                        using (WebClient webClient = new WebClient())
                        {
                            // Writes the remote info text to txtFilePath so that updateMessage can
                            // compare it with the local XML.
                            webClient.DownloadFile(@"https://content.example/DigiRaku_PP/Nordero/norderoInfo.txt", txtFilePath);
                        }
                        // A non-empty result is shown with a request to press the update button;
                        // an empty result hides the prompt.
                        string updateMessage = this.NorderoSetting.updateMessage(xmlFilePath, txtFilePath);
                        if (updateMessage != "")
                        {
                            this.tblNorderoUpdateMsg.Text = updateMessage + "\r\n更新ボタンをクリックして最新のプリントデータをダウンロードしてください。";
                            this.stpNorderoUpdate.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.stpNorderoUpdate.Visibility = Visibility.Hidden;
                        }
                        // The info text is removed after the comparison, so it exists on disk only
                        // during this check.
                        File.Delete(txtFilePath);
                    }
                    else
                    {
                        this.stpNorderoUpdate.Visibility = Visibility.Hidden;
                    }
                    // Fills the year label from the local XML, whether or not the online check
                    // ran.
                    this.SetNorderoTestControls();
                }
                else
                {
                    // With no local data, the prompt offers an online update or a manual import,
                    // and the property panel is hidden so no print set can be chosen.
                    this.tblNorderoUpdateMsg.Text = "明治図書出版のプリントデータが見つかりませんでした。\r\n更新ボタンをクリックして最新のプリントデータをダウンロードしてください。\r\n※更新を行うには、インターネットに繋がっている必要があります。\r\n　繋がっていない場合、「ツール」メニューの「明治図書出版ファイルインポート」\r\n　から更新を行ってください。";
                    this.stpNorderoUpdate.Visibility = Visibility.Visible;
                    this.stpPriderenTestProperty.Visibility = Visibility.Hidden;
                }
            }
           
        }

        /// <summary>
        /// Downloads the info text, stops if the app version fails the minimum-version check, and
        /// otherwise replaces the local data directory with the contents of the downloaded archive.
        /// </summary>
        private void btnNorderoUpdate_Click(object sender, RoutedEventArgs e)
        {
            string url = @"https://content.example/DigiRaku_PP/Nordero/norderoInfo.txt";
            if (DigitalScoringMainWindowModel.IsInternetConnected(url))
            {
                string norderoDirectoryPath = this.NorderoSetting.norderoDirectoryPath;
                string txtFilePath = this.NorderoSetting.rootSaveNorderoTextFile;
                string xmlFilePath = this.NorderoSetting.rootSaveElderaXmlFile;

                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(@"https://content.example/DigiRaku_PP/Nordero/norderoInfo.txt", txtFilePath);
                }
                // The product version and the info text's appMinVersion are each split on dots;
                // when CompairVersionString returns true, the update is abandoned.
                string[] appVersions = AssemblyInfoGetter.GetProductVersion().Split('.');
                string[] minimumAppVersionFolder = this.NorderoSetting.GetValueFromSettingFile(txtFilePath, "appMinVersion").Split('.');
                if (this.NorderoSetting.CompairVersionString(appVersions, minimumAppVersionFolder))
                {
                    // アブリケーション名
                    MessageBox.Show("更新を行うにはアプリのバージョンアップが必要です。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                    // The info text is deleted on this early exit as well.
                    File.Delete(txtFilePath);
                    return;
                }


                string appExecutableDirectoryPath = ConfigControler.GetUserConfigDirectoryPath();
                // Downloads are staged in a temp folder under the user config directory, which is
                // created on first use.
                string tempFolderPath = Path.Combine(appExecutableDirectoryPath, "temp");
                if (!Directory.Exists(tempFolderPath))
                {
                    Directory.CreateDirectory(tempFolderPath);
                }
                string tempNorderoDataFilePath = Path.Combine(tempFolderPath, "Nordero.zisp");

                // The old data directory is removed before the download starts; OpenZip then
                // extracts into the same path.
                if (Directory.Exists(norderoDirectoryPath))
                {
                    Directory.Delete(norderoDirectoryPath, true);
                }


                // The archive name comes from the fileName entry of the info text and is appended
                // to the base URL.
                string downloadFileName = this.NorderoSetting.GetValueFromSettingFile(txtFilePath, "fileName");
                // Download and extraction are passed as a DoWork-style handler to FormLoadingRing,
                // and ShowDialog keeps this method waiting until that dialog closes.
                using (FormLoadingRing formLoadingRing = new FormLoadingRing(delegate (object sender2, DoWorkEventArgs e2)
                {
                    using (WebClient webClient = new WebClient())
                    {
                        webClient.DownloadFile(@"https://content.example/DigiRaku_PP/Nordero/" + downloadFileName, tempNorderoDataFilePath);
                    }
                    // The archive is extracted with the password held in
                    // NorderoSetting.zipFilePassword.
                    ZipFileManagerSeven.OpenZip(tempNorderoDataFilePath, norderoDirectoryPath, NorderoSetting.zipFilePassword);
                }, null))
                {
                    formLoadingRing.ShowDialog();
                }

                // The info text is deleted only after extraction, because fileName was read from
                // it.
                File.Delete(txtFilePath);
            }
            else
            {
                MessageBox.Show("インターネットに接続できないため、更新ができませんでした。\r\n「ツール」メニューの「明治図書出版ファイルインポート」から更新を行って下さい。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Only the online path reaches here. SetNorderoControls runs the comparison again on
            // the new data and refreshes the controls.
            this.SetNorderoControls();
        }

        /// <summary>
        /// Opens the import window on the current NorderoSetting and refreshes the Nordero controls
        /// only after a successful import.
        /// </summary>
        private void MenuItemPriderenFileImport_Click(object sender, RoutedEventArgs e)
        {
            Nordero_ImportWindow nordero_ImportWindow = new Nordero_ImportWindow(this.NorderoSetting);
            nordero_ImportWindow.Owner = this;
            bool? flag = nordero_ImportWindow.ShowDialog();
            // True only when the dialog returned true; false or null skip the refresh.
            if (flag.GetValueOrDefault() == true && flag != null)
            {
                this.SetNorderoControls();
                // Called here as well because SetNorderoControls skips it in edit mode.
                this.SetNorderoTestControls();
            }
        }

        /// <summary>
        /// Resets the book, score and question panels and the three combo boxes, then shows only
        /// the parts that the XML lists for the chosen subject.
        /// </summary>
        public void selectSubjectRadioButton_Click(object sender, EventArgs e)
        {
            // 控えのコントロールは一旦すべて隠す。
            this.lblNorderoBook.Visibility = Visibility.Hidden;
            this.stpNorderoBook.Visibility = Visibility.Hidden;
            this.lblNorderoScore.Visibility = Visibility.Hidden;
            this.stpNorderoScore.Visibility = Visibility.Hidden;
            this.lblNorderoQuestion.Visibility = Visibility.Hidden;
            this.stpNorderoQuestion.Visibility = Visibility.Hidden;

            // 水準と回数を表示状態にする。
            this.stpNorderoGradeTimes.Visibility = Visibility.Visible;
            this.stpNorderoTimes.Visibility = Visibility.Visible;

            // 明治図書出版用パネルの「水準」と「回数」を初期化する。
            this.cmbGrade.ItemsSource = new List<string>();
            this.cmbTimes.ItemsSource = new List<string>();
            this.cmbQuestionTimes.ItemsSource = new List<string>();

            // 図書のラジオボタンのチェックが外れた状態にする。
            foreach (var child in this.stpNorderoBook.Children)
            {
                if (child is RadioButton radioButton)
                {
                    radioButton.IsChecked = false;
                }
            };


            // The sender's Content text is the subject name that is matched against name
            // attributes in the XML.
            RadioButton radioButton2 = (RadioButton)sender;
            string selectedSubjectName = radioButton2.Content.ToString();

            List<string> gradelist = new List<string>();
            string filepath = this.NorderoSetting.rootSaveElderaXmlFile;

            XDocument xdoc = XDocument.Load(filepath);

            // Finds every element anywhere in the file whose name attribute equals the subject and
            // takes its direct children. For example, a subject node containing grade number="1",
            // grade number="2" and score yields those three children.
            IEnumerable<XElement> nodes =
                  from element in xdoc.Descendants()
                  where (string)element.Attribute("name") == selectedSubjectName
                  from el in element.Elements()
                  select el;

            foreach (var node in nodes)
            {
                // A grade adds its number to the grade list, a score shows the score panel, and a
                // publisher shows the book and question panels while hiding the times panel. Any
                // other child is ignored.
                switch (node.Name.ToString())
                {
                    case "grade":
                        // 教材を指定していない場合は、教科から設定する。
                        gradelist.Add(node.Attribute("number").Value);
                        break;
                    case "score":
                        // 「スコア」ラベルを表示する
                        this.lblNorderoScore.Visibility = Visibility.Visible;
                        // 「スコア」パネルを表示する。
                        this.stpNorderoScore.Visibility = Visibility.Visible;
                        break;
                    case "publisher":
                        // 教科にすでに教科書が登録済である。
                        // 「教科書」ラベルを表示する
                        this.lblNorderoBook.Visibility = Visibility.Visible;
                        // 「教科書一覧」パネルを表示する。
                        this.stpNorderoBook.Visibility = Visibility.Visible;
                        // 「問題集」ラベルを表示する
                        this.lblNorderoQuestion.Visibility = Visibility.Visible;
                        // 「問題集一覧」パネルを表示する。
                        this.stpNorderoQuestion.Visibility = Visibility.Visible;
                        // 「回数一覧」パネルを表示しない
                        this.stpNorderoTimes.Visibility = Visibility.Hidden;
                        break;
                }
            }
            // The grade box is replaced only when at least one grade was found; otherwise it keeps
            // the empty list set above.
            if (gradelist.Count > 0)
            {
                this.cmbGrade.ItemsSource = gradelist;
            }
        }

        /// <summary>
        /// Fills the times list for the selected grade. Two subjects read it straight from the
        /// subject node, and "理科" reads it from under the checked book. First() needs exactly one
        /// subject radio button to be checked.
        /// </summary>
        public void cmbGrade_SelectionChanged(object sender, EventArgs e)
        {
            // 選択されている教科ラジオボタンの名前
            string selectedSubjectName = new StackPanel[]
            {
               this.stpNorderoSubject
            }.SelectMany((StackPanel stp) => stp.Children.OfType<RadioButton>().Where((RadioButton rb) =>rb.IsChecked == true).Select((RadioButton rb) => rb.Content)).First().ToString();


            // SelectedItem becomes null when ItemsSource is replaced, so that change does nothing
            // here.
            if (this.cmbGrade.SelectedItem == null)
            {
                return;
            }
            string selectegGrade = this.cmbGrade.SelectedItem.ToString();

            // The book panel is hidden here and shown again only in the "理科" case.
            this.stpNorderoBook.Visibility = Visibility.Hidden;

            if (selectedSubjectName != "")
            {
                string filepath = this.NorderoSetting.rootSaveElderaXmlFile;

                XDocument xdoc = XDocument.Load(filepath);

                IEnumerable<XElement> nodes =
                    from element in xdoc.Descendants()
                    where (string)element.Attribute("name") == selectedSubjectName
                    select element;

                if (nodes.Any())
                {
                    // Subjects other than the three cases leave both times lists unchanged.
                    switch (selectedSubjectName)
                    {
                        case "社会":
                        case "数学":
                            // 回数を設定する
                            string times = new XDocument(nodes.FirstOrDefault()).Descendants().Where(x => (string)x.Attribute("number") == selectegGrade).Select(x => x.Element("times").Value).FirstOrDefault();
                            this.cmbTimes.ItemsSource = times.Split(',');
                            break;

                        case "理科":
                            // 選択されているラジオボタンの内容取得
                            this.stpNorderoBook.Visibility = Visibility.Visible;
                            // First() needs a checked book radio button in stpNorderoBook.
                            string selectedBookName = new StackPanel[]
                            {
                                this.stpNorderoBook
                            }.SelectMany((StackPanel stp) => stp.Children.OfType<RadioButton>().Where((RadioButton rb) => rb.IsChecked == true).Select((RadioButton rb) => rb.Content)).First().ToString();

                            // 書籍名の下の水準を取得する。
                            foreach (var element in nodes.FirstOrDefault().Elements())
                            {
                                // Only direct children of the subject node are compared by name,
                                // and break stops at the first match, whose times fill
                                // cmbQuestionTimes.
                                if (element.Attribute("name").Value == selectedBookName)
                                {
                                    // そのシートを特定し、回数を設定する。
                                    string times2 = new XDocument(element).Descendants().Where(x => (string)x.Attribute("number") == selectegGrade).Select(x => x.Element("times").Value).FirstOrDefault();
                                    this.cmbQuestionTimes.ItemsSource = times2.Split(',');
                                    break;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Lists the grades under the chosen book of the checked subject. Only "理科" has this book
        /// level here; any other subject leaves the grade list empty.
        /// </summary>
        public void selectBookRadioButton_Click(object sender, EventArgs e)
        {
            // 水準パネルの「水準」と「回数」を初期化する。
            this.cmbGrade.ItemsSource = new List<string>();
            this.cmbQuestionTimes.ItemsSource = new List<string>();
            List<string> gradelist = new List<string>();

            // 選択されている教科ラジオボタンの名前
            string selectedSubjectName = new StackPanel[]
            {
               this.stpNorderoSubject
            }.SelectMany((StackPanel stp) => stp.Children.OfType<RadioButton>().Where((RadioButton rb) =>rb.IsChecked == true).Select((RadioButton rb) => rb.Content)).First().ToString();

            RadioButton radioButton2 = (RadioButton)sender;
            string selectedBookName = radioButton2.Content.ToString();
            if (selectedSubjectName != "")
            {
                string filepath = this.NorderoSetting.rootSaveElderaXmlFile;

                XDocument xdoc = XDocument.Load(filepath);

                IEnumerable<XElement> nodes =
                    from element in xdoc.Descendants()
                    where (string)element.Attribute("name") == selectedSubjectName
                    select element;

                if (nodes.Any())
                {
                    switch (selectedSubjectName)
                    {
                        case "理科":
                            // 選択されているラジオボタンの内容取得
                            IEnumerable<XElement> nodes2 =
                                from element in nodes.FirstOrDefault().Descendants()
                                where (string)element.Attribute("name") == selectedBookName
                                select element;

                            // nodes2 searches all descendants of the first subject node for the
                            // book name; the grades are the direct children of the first match,
                            // each contributing its number attribute.
                            if (nodes2.Any())
                            {
                                // 書籍名の下の水準を取得する。
                                foreach (var element in nodes2.FirstOrDefault().Elements())
                                {
                                    gradelist.Add(element.Attribute("number").Value);
                                };
                            }
                            break;
                    }
                }
                else
                {
                    return;
                }
            }


            // As in the subject handler, the grade box is replaced only when grades were found.
            if (gradelist.Count > 0)
            {
                this.cmbGrade.ItemsSource = gradelist;
            }
        }

        /// <summary>
        /// Reads the local XML with XmlDocument and looks only at the direct children of the root.
        /// A "year" element's text goes to lblNendo, and with several year elements the last one
        /// wins; "subject" and any other names change nothing.
        /// </summary>
        private void SetNorderoTestControls()
        {
            string norderoDirectoryPath = this.NorderoSetting.norderoDirectoryPath;
            string xmlFilePath = this.NorderoSetting.rootSaveElderaXmlFile;

            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(xmlFilePath);

            XmlNode rootNode = xdoc.DocumentElement;
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "year":
                        this.lblNendo.Content = ((XmlElement)node).InnerText;
                        break;
                    case "subject":
                        break;
                }
            }
        }
    }
}
