/*
 * Shows a dialog that lists each scorer's result for one question as a grid row in stackPanel and
 * lets the user pick which result to adopt through radio buttons that share one group. The
 * constructor can add a display-only correct-answer row first. It then adds one row per
 * MergeScorerInfo through addControl, which records each radio button with its info in
 * _mergeScorerInfos. In one edition with none/normal scoring, initialize_Administrator also
 * appends an administrator row. OK validates the choice with checkMergeable, writes adopted/merged
 * flags to admin table rows or to scorer items, sets NewCellValue and closes with DialogResult
 * true. Zoom and margin buttons act on every result control in the panel, and Window_Closing saves
 * the scales only if ScaleChanged was set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Core;
using System.Linq;
using DigiRakuCore;
using Definition.QuestionSetting;
using Core.Forms;
using DigiRakuIF;
using CommonConfirmerIF;
using System.Windows.Ink;

namespace DigiRakuUI
{
    /// <summary>
    /// WindowScoringResultSelect.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowScoringResultSelect : Window
    {
        /// <summary>
        /// Pairs each row's radio button with its scorer info, in display order; the correct-answer
        /// row is never added here, so it takes no part in validation, button enabling or OK
        /// handling.
        /// </summary>
        List<Tuple<RadioButton, MergeScorerInfo>> _mergeScorerInfos;
        public string OldCellValue { get; set; }
        /// <summary>
        /// Set only by btnOK_Click, to the DisplayCellValue of the checked entry; Cancel leaves it
        /// unchanged.
        /// </summary>
        public string NewCellValue { get; private set; }
        QuestionSettingEntity.ScoringTypeEnum _scoringType;
        /// <summary>
        /// Result control and radio button of the administrator entry, assigned in addControl when
        /// the entry's serial matches the administrator marker and read by btnAdmin_Click to reveal
        /// that row.
        /// </summary>
        Tuple<UcScoringResultForMerge,RadioButton> _ucAdministrator;
        ScoringMergeIF _scoringMergeIF;
        ScoringConfirmerIF _scoringConfirmerIF;
        // 表示倍率を変更しているかどうか
        bool ScaleChanged;
        /// <summary>
        /// Key under which WindowControler restores this window's settings in Window_Loaded and
        /// saves them in Window_Closing.
        /// </summary>
        const string WINDOW_NAME = "WindowScoringResultSelect";
        /// <summary>
        /// 
        /// </summary>
        /// <param name="mergeScorerInfoList"></param>
        /// <param name="CorrectAnswerSheetImageInfo"></param>
        /// <param name="scoringType"></param>
        public WindowScoringResultSelect(List<MergeScorerInfo> mergeScorerInfoList, SheetImageInfo CorrectAnswerSheetImageInfo, QuestionSettingEntity.ScoringTypeEnum scoringType,
            string[] haitens, ScoringMergeIF scoringMergeIF, ScoringConfirmerIF scoringConfirmerIF)
        {
            // Must run first so tbkQuestionname, stackPanel and the buttons exist before any row
            // is added.
            InitializeComponent();
            _scoringType = scoringType;
            _scoringMergeIF = scoringMergeIF;
            _scoringConfirmerIF = scoringConfirmerIF;
            ScaleChanged = false;
            // An empty list throws here; the first entry also supplies the data for the
            // correct-answer row and the administrator row.
            tbkQuestionname.Text = mergeScorerInfoList[0].QuestionName;

            // 正解表あるなら適用
            if (CorrectAnswerSheetImageInfo != null)
            {
                // The correct-answer row is added before the scorer rows so it sits at the top;
                // only none/normal add it, Skip is rejected, and other types such as judgeByUser
                // get no correct-answer row.
                switch (_scoringType)
                {
                    case QuestionSettingEntity.ScoringTypeEnum.none:
                    case QuestionSettingEntity.ScoringTypeEnum.normal:
                        AddCorrectAnswerControl(CorrectAnswerSheetImageInfo, mergeScorerInfoList[0]);
                        break;
                    case QuestionSettingEntity.ScoringTypeEnum.Skip:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Created after the correct-answer row, which is why that row is never tracked.
            _mergeScorerInfos = new List<Tuple<RadioButton, MergeScorerInfo>>();
            foreach (var mergeScorerInfo in mergeScorerInfoList)
            {
                addControl(mergeScorerInfo, haitens);
            }

            // Every edition other than the one named here stops after the scorer rows, so only
            // that edition can get an administrator row.
            if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") != "デジらく採点2 普通紙対応版")
                return;

            // 普通紙対応版なので

            switch (_scoringType)
            {
                // judgeByUser gets no administrator row even in this edition.
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.none:
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                    // Appends the administrator row below all scorer rows.
                    initialize_Administrator(mergeScorerInfoList[0], haitens);
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                    throw new ArgumentOutOfRangeException();
                default:
                    break;
            }
        }

        /// <summary>
        /// Each row is a grid with a fixed 24-pixel column for the radio button and the rest for
        /// the result control; every button uses GroupName "group1", so checking one unchecks all
        /// others in the window.
        /// </summary>
        void addControl(MergeScorerInfo mergeScorerInfo, string[] haitens)
        {
            Grid grid = new Grid();
            ColumnDefinition cols1 = new ColumnDefinition();
            cols1.Width = new GridLength(24);
            grid.ColumnDefinitions.Add(cols1);
            ColumnDefinition cols2 = new ColumnDefinition();
            grid.ColumnDefinitions.Add(cols2);
            RadioButton rbtn = new RadioButton();
            rbtn.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            rbtn.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            rbtn.GroupName = "group1";

            switch (_scoringType)
            {
                case QuestionSettingEntity.ScoringTypeEnum.none:
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                    // With none/normal scoring an entry with no stored row is unscored, so its
                    // radio button is hidden and cannot be picked; it still gets the Checked
                    // handler because BtnAdminClick may later show and check it.
                    if (mergeScorerInfo.individualCellValueItem.IndividualCellValueRow == null)
                    {
                        // 管理者セクションで適用させるかどうかのチェックボックスを表示する必要がある
                        rbtn.Visibility = Visibility.Hidden;
                        rbtn.Checked += radioButton_Checked;
                    }
                    else
                    {
                        rbtn.Visibility = Visibility.Visible;
                        if (mergeScorerInfo.individualCellValueItem.Adopted)
                        {
                            // The adopted entry is pre-checked before the handler is attached, so
                            // SetButtonEnable does not fire here; Window_Loaded calls it instead.
                            rbtn.IsChecked = true;
                        }
                        rbtn.Checked += radioButton_Checked;
                    }
                    grid.Children.Add(rbtn);
                    Grid.SetColumn(rbtn, 0);
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                    throw new ArgumentOutOfRangeException();
                default:
                    // Any other scoring type, such as judgeByUser, always shows the button,
                    // whether or not the entry has a stored row.
                    rbtn.Visibility = Visibility.Visible;
                    if (mergeScorerInfo.individualCellValueItem.Adopted)
                    {
                        rbtn.IsChecked = true;
                    }
                    rbtn.Checked += radioButton_Checked;
                    grid.Children.Add(rbtn);
                    Grid.SetColumn(rbtn, 0);
                    break;
            }

            // The serial -9999999, compared as its decimal string, marks the administrator entry
            // built in initialize_Administrator.
            if (mergeScorerInfo.individualCellValueItem.UserSerialNumber == (-9999999L).ToString())
            {
                UcScoringResultForMerge ucSResultForMerge = new UcScoringResultForMerge(mergeScorerInfo, _scoringType, this, haitens, _scoringConfirmerIF);
                // Clicking the result checks the radio button only while it is visible; on a
                // hidden row the same click sets IsChecked to false.
                ucSResultForMerge.Click += (sender, e) => { rbtn.IsChecked = rbtn.Visibility == Visibility.Visible; };
                grid.Children.Add(ucSResultForMerge);
                Grid.SetColumn(ucSResultForMerge, 1);
                // Remembered so btnAdmin_Click can reveal this control and its radio button later.
                _ucAdministrator = new Tuple<UcScoringResultForMerge, RadioButton>(ucSResultForMerge, rbtn);
                // 未採点ならば見えないようにして他人の採点を適用してオペレータに採点してもらう
                if (mergeScorerInfo.individualCellValueItem.IndividualCellValueRow == null)
                {
                    // The start button is placed in the same column as the hidden result and
                    // stands in for it until clicked.
                    ucSResultForMerge.Visibility = Visibility.Hidden;
                    // 管理者が自分で採点を開始するためのボタン追加
                    Button btnAdmin;
                    CreateBtnAdminScoringStart(out btnAdmin, btnAdmin_Click);
                    grid.Children.Add(btnAdmin);
                    Grid.SetColumn(btnAdmin, 1);
                }
            }
            else
            {
                UcScoringResultForMerge ucSResultForMerge = new UcScoringResultForMerge(mergeScorerInfo, _scoringType, this, haitens, _scoringConfirmerIF);
                ucSResultForMerge.Click += (sender, e) => { rbtn.IsChecked = rbtn.Visibility == Visibility.Visible; };
                grid.Children.Add(ucSResultForMerge);
                Grid.SetColumn(ucSResultForMerge, 1);
            }
            stackPanel.Children.Add(grid);
            // Every row is tracked, hidden or not, so btnOK_Click can update administrator and
            // scorer entries alike.
            _mergeScorerInfos.Add(new Tuple<RadioButton, MergeScorerInfo>(rbtn, mergeScorerInfo));
        }
        // 管理者のデータが作成されていないならば、表示するのは未採点だけ
        void initialize_Administrator(MergeScorerInfo firstMergeScorerInfo, string[] haitens)
        {
            // Looks up a stored administrator row for this sheet and question; null means none has
            // been stored yet.
            DataRow adminRow = _scoringMergeIF.GetDataRowFromIndividualCellValueAdminTable
                (
                    firstMergeScorerInfo.individualCellValueItem.SheetOrderNumber, firstMergeScorerInfo.individualCellValueItem.QuestionName
                );
            MergeScorerInfo mergeScorerInfo;
            if (adminRow == null)
            {
                // ディレクトリ調整のフェーズでは管理者採点画像は作成しないので、
                // 管理者の画像はコンストラクト時に作成される状態になる想定

                // 管理者採点テーブルに行を追加せずに採点画面を開いて未採点で閉じた場合に未採点の行のみが
                // 追加されるからここに抵触する
                mergeScorerInfo = new MergeScorerInfo();
                // Builds the administrator entry from the first scorer's image, allotment and
                // question, with an empty CellValue.
                mergeScorerInfo.SheetImageInfo = firstMergeScorerInfo.SheetImageInfo;
                mergeScorerInfo.CellValue = "";
                mergeScorerInfo.Allotment = firstMergeScorerInfo.Allotment;
                FileInfo fileInfo = new FileInfo(mergeScorerInfo.SheetImageInfo.FilePath);
                // The stroke file sits beside the sheet image, named from the image path and the
                // administrator serial, so both branches resolve the same path.
                mergeScorerInfo.StrokeFilePath = Path.Combine(fileInfo.Directory.FullName, CommonConfirmerIF.StrokeFileNameManager.GetFileName(fileInfo.FullName, (-9999999L).ToString()));
                mergeScorerInfo.QuestionName = firstMergeScorerInfo.QuestionName;
                // The administrator item carries the marker serial and the same display name as in
                // the other branch.
                mergeScorerInfo.individualCellValueItem = IndividualCellValueItem.GetIndividualCellValueItem
                    (
                        (-9999999L).ToString(), "自分",
                        firstMergeScorerInfo.individualCellValueItem.SheetOrderNumber, firstMergeScorerInfo.individualCellValueItem.QuestionName,
                        ""
                    );
                addControl(mergeScorerInfo, haitens);
            }
            else
            {
                // 管理者採点テーブルから該当する行を取得
                DataRow row = _scoringMergeIF.GetNotScoringDataRowForAdministrator
                    (
                        (-9999999L).ToString(),
                        (long)adminRow["imageFileOrderNumber"],
                        (long)adminRow["groupID"],
                        adminRow["cellValue"].ToString(),
                        firstMergeScorerInfo.QuestionName,
                        firstMergeScorerInfo.individualCellValueItem.SheetOrderNumber,
                        "自分",
                        bool.Parse(adminRow["merged"].ToString()),
                        bool.Parse(adminRow["adopted"].ToString())
                    );

                // そこから取得できた行に採点した結果が管理者の採点結果として追加される
                mergeScorerInfo = new MergeScorerInfo();
                mergeScorerInfo.SheetImageInfo = firstMergeScorerInfo.SheetImageInfo;
                // Unlike the new-entry branch, CellValue carries the stored administrator value,
                // while the item itself is built from the row fetched above, not from adminRow.
                mergeScorerInfo.CellValue = adminRow["cellValue"].ToString();
                mergeScorerInfo.Allotment = firstMergeScorerInfo.Allotment;
                FileInfo fileInfo = new FileInfo(mergeScorerInfo.SheetImageInfo.FilePath);
                mergeScorerInfo.StrokeFilePath = Path.Combine(fileInfo.Directory.FullName, CommonConfirmerIF.StrokeFileNameManager.GetFileName(fileInfo.FullName, (-9999999L).ToString()));
                mergeScorerInfo.QuestionName = firstMergeScorerInfo.QuestionName;
                mergeScorerInfo.individualCellValueItem = new IndividualCellValueItem(row);
                addControl(mergeScorerInfo, haitens);
            }
        }

        /// <summary>
        /// Static, with the click handler passed in, so it needs no instance of this window; the
        /// label is padded with full-width spaces to widen the button.
        /// </summary>
        public static void CreateBtnAdminScoringStart(out Button btnAdmin, RoutedEventHandler btnClickEvent)
        {
            btnAdmin = new Button();
            btnAdmin.Content = "　　　自分で採点する　　　";
            btnAdmin.HorizontalAlignment = HorizontalAlignment.Center;
            btnAdmin.VerticalAlignment = VerticalAlignment.Top;
            btnAdmin.Margin = new Thickness(10);
            btnAdmin.Height = 40;
            btnAdmin.Click += btnClickEvent;
        }
        /// <summary>
        /// Uses the same layout and radio group as scorer rows, but its button stays hidden, has no
        /// Checked handler and is not tracked, so this row is display only.
        /// </summary>
        void AddCorrectAnswerControl(SheetImageInfo CorrectAnswerSheetImageInfo, MergeScorerInfo mergeScorerInfo)
        {
            Grid grid = new Grid();
            ColumnDefinition cols1 = new ColumnDefinition();
            cols1.Width = new GridLength(24);
            grid.ColumnDefinitions.Add(cols1);
            ColumnDefinition cols2 = new ColumnDefinition();
            grid.ColumnDefinitions.Add(cols2);
            RadioButton rbtn = new RadioButton();
            rbtn.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            rbtn.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            rbtn.GroupName = "group1";
            rbtn.Visibility = Visibility.Hidden;
            grid.Children.Add(rbtn);
            Grid.SetColumn(rbtn, 0);
            UcScoringResultForMerge ucSResultForMerge = new UcScoringResultForMerge(CorrectAnswerSheetImageInfo, this, mergeScorerInfo);
            grid.Children.Add(ucSResultForMerge);
            Grid.SetColumn(ucSResultForMerge, 1);
            stackPanel.Children.Add(grid);
        }

        /// <summary>
        /// Runs after the constructor filled _mergeScorerInfos, so OK starts enabled only if some
        /// entry was pre-checked as adopted.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetButtonEnable();
            SetButtonVisible();
            WindowControler.SetToWindow(this, WINDOW_NAME);
        }
        /// <summary>
        /// 丸秘,秘,部分点では１つしか選択できない
        /// mergeFlagに関しては呼び出し元で保存を行う
        /// </summary>
        /// <param name="alert"></param>
        /// <returns></returns>
        bool checkMergeable(out string alert)
        {
            // alert stays empty on success; which rules apply depends on the configured display
            // name.
            alert = "";

            switch (ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""))
            {
                // In this edition any entry whose CellValue equals the not-scored text blocks the
                // merge, even when a scored entry is checked; whether anything is checked is not
                // tested, as OK stays disabled until a button is checked.
                case "デジらく採点2":
                    {
                        // 未採点がいるなら適用できない
                        if (_mergeScorerInfos.Where(x => x.Item2.CellValue == "未採点").
                            Select(x => x).Any())
                        {
                            alert = "未採点の採点者が存在します。\r\n採点結果を選択できません。";
                            return false;
                        }

                        return true;
                    }
                case "デジらく採点2 普通紙対応版":
                    {
                        // In the other edition only visible, checked buttons are examined, and
                        // because all buttons share one group at most one normally passes both
                        // filters.
                        bool checkedFlag = false;
                        foreach (var item in _mergeScorerInfos)
                        {
                            RadioButton radioButton = item.Item1;
                            MergeScorerInfo mergeScorerInfo = item.Item2;
                            if (radioButton.Visibility != Visibility.Visible)
                                continue;
                            if (radioButton.IsChecked != true)
                                continue;

                            // 管理者で未採点の場合は空データなので
                            if (mergeScorerInfo.individualCellValueItem.UserSerialNumber == (-9999999L).ToString())
                            {
                                if (String.IsNullOrEmpty(mergeScorerInfo.individualCellValueItem.DisplayCellValue))
                                {
                                    alert = "未採点の採点結果を選択できません。";
                                    return false;
                                }
                            }
                            else
                            {
                                // 管理者じゃないなら普通に未採点を弾く
                                if (mergeScorerInfo.individualCellValueItem.IndividualCellValueRow == null)
                                {
                                    alert = "未採点の採点結果を選択できません。";
                                    return false;
                                }
                            }
                            checkedFlag = true;
                        }
                        // 未採点の存在判定は関係ない
                        if (checkedFlag)
                        {
                            return true;
                        }

                        alert = "採点結果を選択してください。";
                        return false;
                    }
                default:
                    // Any other configured display name, including the empty default, throws, and
                    // the exception leaves btnOK_Click.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string alert;
            // On failure the alert is shown as a warning and the dialog stays open with no data
            // changed.
            if (checkMergeable(out alert) == false)
            {
                MessageBox.Show(alert, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Every tracked entry is updated, not only the checked one, so unchecked scorers get
            // Adopted false and all get Merged true.
            foreach (var item in _mergeScorerInfos)
            {
                RadioButton radioButton = item.Item1;
                MergeScorerInfo mergeScorerInfo = item.Item2;
                if (mergeScorerInfo.individualCellValueItem.UserSerialNumber == (-9999999L).ToString())
                {
                    // 管理者採点行を取得
                    // 作成されていないならば作成する
                    if (mergeScorerInfo.individualCellValueItem.IndividualCellValueRow == null)
                    {
                        if (radioButton.IsChecked == true)
                        {
                            DataRow row = _scoringMergeIF.AddNewRowForIndividualCellValueAdminTable
                                (
                                    mergeScorerInfo.individualCellValueItem.DisplayCellValue,
                                    mergeScorerInfo.individualCellValueItem.SheetOrderNumber,
                                    mergeScorerInfo.individualCellValueItem.QuestionName
                                );
                            NewCellValue = mergeScorerInfo.individualCellValueItem.DisplayCellValue;
                            // The new row is marked merged and adopted, and its cellValue is set
                            // to the displayed result.
                            row["merged"] = true;
                            row["adopted"] = true;
                            row["cellValue"] = mergeScorerInfo.individualCellValueItem.DisplayCellValue;
                        }
                    }
                    else
                    {
                        // An administrator entry with a stored row is re-read from the admin table
                        // by sheet and question; adopted follows the button, cellValue is updated
                        // only when checked, and merged is set either way.
                        DataRow row = _scoringMergeIF.GetDataRowFromIndividualCellValueAdminTable
                            (
                                mergeScorerInfo.individualCellValueItem.SheetOrderNumber,
                                mergeScorerInfo.individualCellValueItem.QuestionName
                            );
                        if (radioButton.IsChecked == true)
                        {
                            NewCellValue = mergeScorerInfo.individualCellValueItem.DisplayCellValue;
                            row["adopted"] = true;
                            row["cellValue"] = mergeScorerInfo.individualCellValueItem.DisplayCellValue;
                        }
                        else
                        {
                            row["adopted"] = false;
                        }
                        row["merged"] = true;
                    }
                }
                else
                {
                    // Scorer entries are written through their item's Adopted and Merged
                    // properties rather than a DataRow.
                    if (radioButton.IsChecked == true)
                    {
                        NewCellValue = mergeScorerInfo.individualCellValueItem.DisplayCellValue;
                        mergeScorerInfo.individualCellValueItem.Adopted = true;
                    }
                    else
                    {
                        mergeScorerInfo.individualCellValueItem.Adopted = false;
                    }
                    mergeScorerInfo.individualCellValueItem.Merged = true;
                }
            }
            // Setting DialogResult needs the window to be opened with ShowDialog; true tells the
            // caller to read NewCellValue.
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel writes nothing, so all rows and items keep their previous flags.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// OK is enabled as soon as any tracked button is checked, hidden or not; the untracked
        /// correct-answer button never affects it.
        /// </summary>
        private void SetButtonEnable()
        {
            foreach (var item in _mergeScorerInfos)
            {
                if (item.Item1.IsChecked == true)
                {
                    btnOK.IsEnabled = true;
                    return;
                }
            }
            btnOK.IsEnabled = false;
        }

        /// <summary>
        /// Hooked only to Checked; since all buttons share one group, a later choice still leaves
        /// one checked, so OK stays enabled once enabled.
        /// </summary>
        private void radioButton_Checked(object sender, RoutedEventArgs e)
        {
            SetButtonEnable();
        }

        private void btnAdmin_Click(object sender, RoutedEventArgs e)
        {
            BtnAdminClick((Button)sender,_ucAdministrator);                        
        }
        /// <summary>
        /// Needs only the start button and the administrator pair; checking the revealed radio
        /// button fires radioButton_Checked, which enables OK.
        /// </summary>
        public static void BtnAdminClick(Button btnAdmin, Tuple<UcScoringResultForMerge, RadioButton> ucAdmin)
        {
            // 管理者が自分で採点を開始するためのボタンを非表示
            btnAdmin.Visibility = Visibility.Hidden;
            // 管理者スタンプが押されている画像を表示
            ucAdmin.Item1.Visibility = Visibility.Visible;
            ucAdmin.Item2.Visibility = Visibility.Visible;
            ucAdmin.Item2.IsChecked = true;
        }

        private void BtnExtension_Click(object sender, RoutedEventArgs e)
        {
            ZoomIn();
        }
        private void BtnShrink_Click(object sender, RoutedEventArgs e)
        {
            ZoomOut();
        }
        private void BtnSetMargin_Click(object sender, RoutedEventArgs e)
        {
            SetMargin();
        }
        /// <summary>
        /// Finds the first UcScoringResultForMerge in each grid, the correct-answer row included,
        /// and changes its zoom by +0.1; how scale is applied is left to the control.
        /// </summary>
        private void ZoomIn()
        {
            // 表示倍率変更
            foreach (var item in stackPanel.Children)
            {
                Grid grid = (item as Grid);
                if (grid != null)
                {
                    var ucScoringResultForMerge = grid.Children.OfType<UcScoringResultForMerge>().FirstOrDefault();
                    if (ucScoringResultForMerge != null)
                    {
                        ucScoringResultForMerge.Zoom(0.1);
                    }
                }
            }
            // Never reset, so after a single zoom step the scale of every row is written on close.
            ScaleChanged = true;
        }
        private void ZoomOut()
        {
            foreach (var item in stackPanel.Children)
            {
                Grid grid = (item as Grid);
                if (grid != null)
                {
                    var ucScoringResultForMerge = grid.Children.OfType<UcScoringResultForMerge>().FirstOrDefault();
                    if (ucScoringResultForMerge != null)
                    {
                        // Same walk as ZoomIn, with a step of -0.1.
                        ucScoringResultForMerge.Zoom(-0.1);
                    }
                }
            }
            ScaleChanged = true;
        }

        private void SetMargin()
        {
            // The settings dialog is owned by this window, and only when it returns true is the
            // value re-read from configuration and applied to every row.
            var form = new FormSettingExtensionArea();
            form.Owner = this;
            var dialogResult = form.ShowDialog();
            if (dialogResult == true)
            {
                double margin = Convert.ToDouble(ConfigControler.GetUserConfigOrApplicationConfigValue("DigitalScoring_extensionArea_mm", "0.0"));
                foreach (var item in stackPanel.Children)
                {
                    Grid grid = (item as Grid);
                    if (grid != null)
                    {
                        var ucScoringResultForMerge = grid.Children.OfType<UcScoringResultForMerge>().FirstOrDefault();
                        ucScoringResultForMerge?.UpdateExtensionArea(margin);
                    }
                }
            }
        }

        /// <summary>
        /// Zoom and margin buttons are shown only for none, normal and judgeByUser; other types
        /// keep whatever visibility the XAML gives them.
        /// </summary>
        private void SetButtonVisible()
        {
            switch (_scoringType)
            {
                case QuestionSettingEntity.ScoringTypeEnum.none:
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    // 全てのボタンを表示
                    btnExtension.Visibility = Visibility.Visible;
                    btnShrink.Visibility = Visibility.Visible;
                    btnSetMargin.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Both saves are wrapped so a failure is logged and shown, and because e.Cancel is
            // never set the window still closes.
            try
            {
                if (ScaleChanged == true)
                {
                    // 表示倍率を保存する
                    foreach (var item in stackPanel.Children)
                    {
                        Grid grid = (item as Grid);
                        if (grid != null)
                        {
                            var ucScoringResultForMerge = grid.Children.OfType<UcScoringResultForMerge>().FirstOrDefault();
                            ucScoringResultForMerge?.SetScaleToFile();
                        }
                    }
                }
                // 画面設定保存
                WindowControler.SaveToConfigFile(this, WINDOW_NAME);
            }
            catch (Exception ex)
            {
                // Logs go to a "Log" subfolder of the configured root save directory, or of the
                // desktop when that setting is empty or the folder does not exist.
                string logOutputDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logOutputDir == null || !Directory.Exists(logOutputDir))
                    logOutputDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                logOutputDir = Path.Combine(logOutputDir, "Log");
                OutputException.OutputExceptionFile(ex, logOutputDir, true);
                ErrorMessageWindow.Show
                    (
                        this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        "採点結果選択画面の処理に失敗しました。",
                        ex.ToString()
                    );
            }
        }
    }
}
