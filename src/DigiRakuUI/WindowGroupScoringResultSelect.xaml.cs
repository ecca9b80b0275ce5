/*
 * Shows a modal window in which one scorer's group of results is chosen as the adopted result for
 * a set of questions, then records that choice. The constructor joins the question names into the
 * title and may insert a read-only correct-answer row first. It may also append an administrator
 * row built from the administrator job table, then adds one grid row per inner list, each pairing
 * a radio button in a shared group with a UcScoringResultForMerge control. Those radio buttons and
 * lists are kept in _mergeScorerInfos, which the OK handler walks after checkMergeable passes to
 * set adopted and merged flags and fill NewCellValue. Zoom and margin buttons act on every result
 * control in stackPanel, and closing saves changed scales and the window placement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DigiRakuIF;
using Forms = Core.Forms;
using ConfigControler = Core.ConfigControler;
using CommonConfirmerIF;
using Core;
using DigiRakuCore;
using Definition;
using Definition.QuestionSetting;

namespace DigiRakuUI
{
    /// <summary>
    /// WindowGroupScoringResultSelect.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowGroupScoringResultSelect : Window
    {
        public string OldCellValue { get; set; }
        /// <summary>
        /// Filled by the OK handler with the DisplayCellValue of each item in the checked row, in
        /// item order; it is an empty list from construction on and stays empty when the window is
        /// cancelled.
        /// </summary>
        public List<string> NewCellValue { get; private set; } = null;

        /// <summary>
        /// One entry per scorer row, in display order, pairing the row's radio button with its
        /// scorer list; the correct-answer row is not included, so validation and saving never see
        /// it.
        /// </summary>
        private List<Tuple<RadioButton, List<MergeScorerInfo>>> _mergeScorerInfos;
        QuestionSettingEntity.ScoringTypeEnum _scoringType;
        ScoringMergeIF _scoringMergeIF;
        /// <summary>
        /// Set only when a row whose first item carries the administrator serial is built;
        /// btnAdmin_Click passes it to WindowScoringResultSelect.BtnAdminClick.
        /// </summary>
        Tuple<UcScoringResultForMerge, RadioButton> _ucAdministrator;
        ScoringConfirmerIF _scoringConfirmerIF;

        /// <summary>
        /// 画面表示サイズに変更があったかどうか
        /// </summary>
        private bool ScaleChanged;

        /// <summary>
        /// Each inner list holds one scorer's results and must not be empty, because its first item
        /// drives the row's radio state; haitensList and scoringConfirmerIF are only handed on to
        /// each result control.
        /// </summary>
        public WindowGroupScoringResultSelect(
            List<List<MergeScorerInfo>> mergeScorerInfoList,
            List<SheetImageInfo> CorrectAnswerSheetImageInfoList,
            QuestionSettingEntity.ScoringTypeEnum scoringType,
            List<string[]> haitensList,
            ScoringMergeIF scoringMergeIF,
            ScoringConfirmerIF scoringConfirmerIF
            )
        {
            InitializeComponent();
            NewCellValue = new List<string>();

            _scoringType = scoringType;
            _scoringMergeIF = scoringMergeIF;
            _scoringConfirmerIF = scoringConfirmerIF;
            ScaleChanged = false;

            //採点名
            tbkQuestionname.Text = "";
            // Each item of the first scorer's list adds its QuestionName, so names Q1 and Q2 give
            // the title "Q1, Q2"; an empty outer list makes this indexer throw
            // ArgumentOutOfRangeException.
            foreach (MergeScorerInfo info in mergeScorerInfoList[0])
            {
                if (tbkQuestionname.Text.ToString().Length > 0)
                {
                    tbkQuestionname.Text = tbkQuestionname.Text.ToString() + ", ";
                }
                tbkQuestionname.Text = tbkQuestionname.Text.ToString() + info.QuestionName;
            }

            //正答例を先頭に追加
            if (CorrectAnswerSheetImageInfoList != null)
            {
                if (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser 
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser 
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser)
                {
                    // Added before any scorer rows so the correct answer appears at the top; only
                    // the first scorer's list is passed, and only its first item is used.
                    AddCorrectAnswerControl(CorrectAnswerSheetImageInfoList, mergeScorerInfoList[0]);
                }
            }

            //普通紙対応版の場合、思案官用情報を付加する
            if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
            {
                // For this edition an extra administrator list is built with one entry per item of
                // the first scorer's list, so both lists line up item by item.
                List<MergeScorerInfo> mergeScorerInfoAdministratorList = new List<MergeScorerInfo>();
                for (var i = 0; i < mergeScorerInfoList[0].Count; i++)
                {
                    var firstScorersMergeScorerInfo = mergeScorerInfoList[0][i];
                    MergeScorerInfo mergeScorerInfoAdministrator;
                    createMergeScorerInfoAdministrator(firstScorersMergeScorerInfo, out mergeScorerInfoAdministrator);

                    mergeScorerInfoAdministratorList.Add(mergeScorerInfoAdministrator);
                }

                // Appending to the caller's outer list makes the administrator row the last one
                // shown, and the caller's list grows by one entry.
                mergeScorerInfoList.Add(mergeScorerInfoAdministratorList);
            }

            // Runs after the administrator list is appended so that list also gets a row and an
            // entry in _mergeScorerInfos.
            addControlAndCreateMergeScoringInfos(mergeScorerInfoList,haitensList);

        }

        /// <summary>
        /// 追加するJOB情報を作る
        /// </summary>
        /// <param name="firstScorersMergeScorerInfo"></param>
        private void createMergeScorerInfoAdministrator(MergeScorerInfo firstScorersMergeScorerInfo, out MergeScorerInfo mergeScorerInfoAdministrator)
        {
            // The out value is always assigned; both branches copy the first scorer's image,
            // allotment and question name and differ only in cell value and item.
            mergeScorerInfoAdministrator = new MergeScorerInfo();
            //ID1で取得する用JOB数の管理テーブルから取得
            var firstScorers = _scoringMergeIF.GetDataRowFromIndividualCellValueAdminTable(
                    firstScorersMergeScorerInfo.individualCellValueItem.SheetOrderNumber,
                    firstScorersMergeScorerInfo.individualCellValueItem.QuestionName);

            // A null row from the administrator job table, looked up by sheet order and question
            // name, means no administrator result exists yet, so the entry gets an empty CellValue
            // and a newly built item.
            if (firstScorers == null)
            {
                //未完了の場合
                //未完了の部分にその情報をセット
                mergeScorerInfoAdministrator.SheetImageInfo = firstScorersMergeScorerInfo.SheetImageInfo;
                mergeScorerInfoAdministrator.CellValue = "";
                mergeScorerInfoAdministrator.Allotment = firstScorersMergeScorerInfo.Allotment;
                //採点ストロークを特定する
                FileInfo scoringImageFileInfo = new FileInfo(mergeScorerInfoAdministrator.SheetImageInfo.FilePath);
                // The stroke file sits in the same folder as the sheet image and is named by
                // StrokeFileNameManager from the image's full path and the administrator serial.
                mergeScorerInfoAdministrator.StrokeFilePath = Path.Combine(scoringImageFileInfo.Directory.FullName, StrokeFileNameManager.GetFileName(scoringImageFileInfo.FullName, c_scoringAdminUserSerialNumber.ToString()));
                mergeScorerInfoAdministrator.QuestionName = firstScorersMergeScorerInfo.QuestionName;
                // The literal serial equals c_scoringAdminUserSerialNumber.ToString(), so row
                // building, validation and saving all recognise this item as the administrator's.
                mergeScorerInfoAdministrator.individualCellValueItem = IndividualCellValueItem.GetIndividualCellValueItem("-9999999", "自分", firstScorersMergeScorerInfo.individualCellValueItem.SheetOrderNumber, firstScorersMergeScorerInfo.individualCellValueItem.QuestionName, "");

            }
            else
            {
                // When a table row exists, imageFileOrderNumber and groupID must be boxed longs
                // for the casts, and merged and adopted must render as text bool.Parse accepts,
                // such as True or False; otherwise the exception escapes the constructor.
                var notScoringInfo =
                    _scoringMergeIF.GetNotScoringDataRowForAdministrator(
                        c_scoringAdminUserSerialNumber.ToString(),
                        (long)firstScorers["imageFileOrderNumber"],
                        (long)firstScorers["groupID"],
                        firstScorers["cellValue"].ToString(),
                        firstScorersMergeScorerInfo.QuestionName,
                        firstScorersMergeScorerInfo.individualCellValueItem.SheetOrderNumber,
                        "自分",
                        bool.Parse(firstScorers["merged"].ToString()),
                        bool.Parse(firstScorers["adopted"].ToString())
                        );

                //採点者の場合は、採用されていないとそもそも来ないので最初に読んだ採点者のセル内容を表示する
                //採点ストロークを特定する
                mergeScorerInfoAdministrator = new MergeScorerInfo();
                mergeScorerInfoAdministrator.SheetImageInfo = firstScorersMergeScorerInfo.SheetImageInfo;
                // The value shown is the one already stored in the administrator row, not the
                // first scorer's value.
                mergeScorerInfoAdministrator.CellValue = firstScorers["cellValue"].ToString();
                mergeScorerInfoAdministrator.Allotment = firstScorersMergeScorerInfo.Allotment;
                FileInfo scoringImageFileInfo = new FileInfo(mergeScorerInfoAdministrator.SheetImageInfo.FilePath);
                mergeScorerInfoAdministrator.StrokeFilePath = Path.Combine(scoringImageFileInfo.Directory.FullName, StrokeFileNameManager.GetFileName(scoringImageFileInfo.FullName, c_scoringAdminUserSerialNumber.ToString()));
                mergeScorerInfoAdministrator.QuestionName = firstScorersMergeScorerInfo.QuestionName;
                mergeScorerInfoAdministrator.individualCellValueItem = new IndividualCellValueItem(notScoringInfo);
            }
        }


        private void addControlAndCreateMergeScoringInfos(List<List<MergeScorerInfo>> mergeScorerInfo, List<string[]> haitensList)
        {
            // Rebuilt on each call; entries are added in outer-list order so each radio button
            // stays paired with its own scorer list.
            _mergeScorerInfos = new List<Tuple<RadioButton, List<MergeScorerInfo>>>();

            //マージが必用なデータがある場合
            for (var i = 0; i < mergeScorerInfo.Count; i++)
            {
                // Each row is a two-column grid: a fixed 24-unit column for the radio button and a
                // second column taking the remaining width for the result control.
                Grid grid = new Grid();
                //ラジオボタン部の列定義
                ColumnDefinition columnDefinition = new ColumnDefinition();
                columnDefinition.Width = new GridLength(24);
                grid.ColumnDefinitions.Add(columnDefinition);
                //採点結果部の列定義
                ColumnDefinition columnDefinition2 = new ColumnDefinition();
                grid.ColumnDefinitions.Add(columnDefinition2);

                //ラジオボタンを追加
                RadioButton rbtn = new RadioButton();
                rbtn.HorizontalAlignment = HorizontalAlignment.Center;
                rbtn.VerticalAlignment = VerticalAlignment.Center;
                // All rows share one group name, so checking one row unchecks the others and at
                // most one row is adopted.
                rbtn.GroupName = "group1";

                var scoringType = _scoringType;
                if (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                    )
                {
                    // For judgeByUser the button is hidden when the first item has no
                    // IndividualCellValueRow, so that row cannot be picked through its button.
                    if (mergeScorerInfo[i][0].individualCellValueItem.IndividualCellValueRow == null)
                    {
                        //追加情報（IndividualCellValueRow）がnullの場合、まだ時間切れ採点を完了していないので非表示
                        rbtn.Visibility = Visibility.Hidden;
                        rbtn.Checked += new RoutedEventHandler(radioButton_Checked);
                    }
                    else
                    {
                        rbtn.Visibility = Visibility.Visible;
                        if (mergeScorerInfo[i][0].individualCellValueItem.Adopted == true)
                        {
                            // IsChecked is set before the Checked handler is attached, so a
                            // preselection from the stored Adopted flag does not raise
                            // radioButton_Checked; Window_Loaded calls SetButtonEnable to reflect
                            // it instead.
                            rbtn.IsChecked = true;
                        }
                        rbtn.Checked += new RoutedEventHandler(radioButton_Checked);
                    }
                    grid.Children.Add(rbtn);
                    Grid.SetColumn(rbtn, 0);
                }
                else
                {
                    // For other scoring types each row's button is visible and preselected when
                    // its first item is already adopted.
                    rbtn.Visibility = Visibility.Visible;
                    if (mergeScorerInfo[i][0].individualCellValueItem.Adopted == true)
                    {
                        rbtn.IsChecked = true;
                    }
                    rbtn.Checked += new RoutedEventHandler(radioButton_Checked);
                    grid.Children.Add(rbtn);
                    Grid.SetColumn(rbtn, 0);
                }

                //回答エリアを追加
                // mergeScorerInfo に渡す用の情報を作る
                UcScoringResultForMerge ucScoringResultForMerge = new UcScoringResultForMerge(mergeScorerInfo[i], _scoringType, this, haitensList, _scoringConfirmerIF);
                //ラジオボタンをくっつける
                ucScoringResultForMerge.Click += (sender, e) =>
                {
                    // Clicking the result area selects the row only when its button is visible;
                    // for a hidden button it sets IsChecked to false, which selects no other row.
                    rbtn.IsChecked = rbtn.Visibility == Visibility.Visible;
                };
                //縦を下寄せ
                ucScoringResultForMerge.VerticalAlignment = VerticalAlignment.Bottom;
                grid.Children.Add(ucScoringResultForMerge);
                Grid.SetColumn(ucScoringResultForMerge, 1);
                grid.UpdateLayout();

                stackPanel.Children.Add(grid);
                // The pair is stored whatever the visibility, so hidden rows are still visited by
                // validation and saving.
                _mergeScorerInfos.Add(new Tuple<RadioButton, List<MergeScorerInfo>>(rbtn, mergeScorerInfo[i]));

                //マージ対象が管理者であれば、
                if (mergeScorerInfo[i][0].individualCellValueItem != null)
                {
                    // A row counts as the administrator's when its first item carries the
                    // administrator serial.
                    if (mergeScorerInfo[i][0].individualCellValueItem.UserSerialNumber == c_scoringAdminUserSerialNumber.ToString())
                    {
                        // isEdit stays true only when no item in the row has an
                        // IndividualCellValueRow; then the result control is hidden and a start
                        // button takes its column.
                        bool isEdit = true;
                        foreach (var info in mergeScorerInfo[i])
                        {
                            if (info.individualCellValueItem.IndividualCellValueRow != null)
                            {
                                isEdit = false;
                                break;
                            }
                        }
                        if (isEdit)
                        {
                            //管理者用なので、情報を見えなくして、編集可能な管理者用情報を作り出す
                            ucScoringResultForMerge.Visibility = Visibility.Hidden;
                            //「採点開始」ボタン
                            Button btnAdminScoringStart;
                            // The button is built by WindowScoringResultSelect and wired to
                            // btnAdmin_Click, which later works on the control and radio pair
                            // stored below.
                            WindowScoringResultSelect.CreateBtnAdminScoringStart(out btnAdminScoringStart, this.btnAdmin_Click);
                            grid.Children.Add(btnAdminScoringStart);
                            Grid.SetColumn(btnAdminScoringStart, 1);
                            //ボタン半端が表示されているので、ラジオボタンは個々で非表示に、他では表示する
                            rbtn.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            // Once any item has a row, the administrator's button is shown again,
                            // overriding a hidden setting from the judgeByUser branch.
                            rbtn.Visibility = Visibility.Visible;
                        }
                        //===表示のための処理を終えたので、保存処理のときに使えるように情報を保存しておく
                        _ucAdministrator = new Tuple<UcScoringResultForMerge, RadioButton>(ucScoringResultForMerge, rbtn);
                    }
                }

            }
        }
    
        /// <summary>
        /// 正答例表示エリアを追加
        /// </summary>
        /// <param name="CorrectAnswerSheetImageInfoList"></param>
        /// <param name="mergeScorerInfoList"></param>
        private void AddCorrectAnswerControl(List<SheetImageInfo> CorrectAnswerSheetImageInfoList, List<MergeScorerInfo> mergeScorerInfoList)
        {

            // Mirrors the scorer rows' two-column layout so the correct answer lines up with them;
            // its button is hidden, has no Checked handler and is kept out of _mergeScorerInfos,
            // so it never takes part in selection or saving.
            Grid grid = new Grid();
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            //ラジオボタン部の列定義
            ColumnDefinition columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(24);
            grid.ColumnDefinitions.Add(columnDefinition);
            //採点結果部の列定義
            ColumnDefinition columnDefinition2 = new ColumnDefinition();
            grid.ColumnDefinitions.Add(columnDefinition2);

            //ラジオボタンを追加
            RadioButton rbtn = new RadioButton();
            rbtn.HorizontalAlignment = HorizontalAlignment.Center;
            rbtn.VerticalAlignment = VerticalAlignment.Center;
            rbtn.GroupName = "group1";
            //非表示に
            rbtn.Visibility = Visibility.Hidden;
            grid.Children.Add(rbtn);
            Grid.SetColumn(rbtn, 0);

            //正答例を追加
            UcScoringResultForMerge ucScoringResultForMerge = new UcScoringResultForMerge(CorrectAnswerSheetImageInfoList, this, mergeScorerInfoList[0]);
            grid.Children.Add(ucScoringResultForMerge);
            Grid.SetColumn(ucScoringResultForMerge, 1);

            //追加
            this.stackPanel.Children.Add(grid);
        }


        #region イベント

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Enables OK when a row was preselected from a stored adoption, since that
            // preselection happened without raising Checked.
            SetButtonEnable();
            SetButtonVisible();
            // Restores the window placement saved under c_windowName.
            WindowControler.SetToWindow(this, c_windowName);
        }

        /// <summary>
        /// チェックを実行
        /// </summary>
        /// <param name="alert"></param>
        /// <returns></returns>
        private bool checkMergeable(out string alert)
        {
            alert = "";

            //DigitalScoring
            string appname = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
            // A display name matching neither case reaches the default branch and throws
            // ArgumentOutOfRangeException, which btnOK_Click does not catch.
            switch (appname)
            {
                // Here any item in any row whose CellValue is the unscored marker blocks the
                // merge, whether or not that row is selected; that a row is selected rests on OK
                // staying disabled until one is checked.
                case "デジらく採点2":
                    //この版の場合、通常採点と同じチェック
                    if ((from mergeScorerInfo in _mergeScorerInfos
                         from item in mergeScorerInfo.Item2
                         where item.CellValue == "未採点"
                         select item).Any())
                    {
                        alert = "未採点の採点者が存在します。\r\n採点結果を選択できません。";
                        return false;
                    }
                    else
                    {
                        return true;
                    }

                // In this edition only visible, checked rows are examined: administrator items
                // need a non-empty DisplayCellValue and other items need an
                // IndividualCellValueRow, so a checked row whose second scorer item has no row
                // fails with the in-group unscored message.
                case "デジらく採点2 普通紙対応版":
                    //グループ内に未採点があるとはならない
                    bool mergeable = false;
                    foreach (var group in _mergeScorerInfos)
                    {
                        var rbtn = group.Item1;
                        var infos = group.Item2;
                        if (rbtn.Visibility == Visibility.Visible)
                        {
                            if (rbtn.IsChecked == true)
                            {
                                foreach (var info in infos)
                                {
                                    if (info.individualCellValueItem.UserSerialNumber == c_scoringAdminUserSerialNumber.ToString())
                                    {
                                        if (!string.IsNullOrEmpty(info.individualCellValueItem.DisplayCellValue))
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            alert = "グループ内に未採点のある採点結果を選択できません。";
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        if (info.individualCellValueItem.IndividualCellValueRow == null)
                                        {
                                            alert = "グループ内に未採点のある採点結果を選択できません。";
                                            return false;
                                        }
                                    }
                                }
                                // Set only after every item in a visible checked row passed; a
                                // checked but hidden row leaves it false and yields the
                                // select-a-result message.
                                mergeable = true;
                            }
                        }
                    }
                    if (mergeable)
                    {
                        return true;
                    }
                    else
                    {
                        alert = "採点結果を選択してください。";
                        return false;
                    }

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string alert;
            // Nothing is written unless checkMergeable passes; the warning uses the display name
            // as its caption.
            if (!checkMergeable(out alert))
            {
                MessageBox.Show(alert, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Every row is visited, not just the checked one, so unchecked rows also get adopted
            // cleared and merged set.
            foreach (var mergeScorerInfoTuple in _mergeScorerInfos)
            {
                var rbtn = mergeScorerInfoTuple.Item1;
                var mergeScorerInfo = mergeScorerInfoTuple.Item2;

                foreach (var info in mergeScorerInfo)
                {
                    if (info.individualCellValueItem.UserSerialNumber == c_scoringAdminUserSerialNumber.ToString())
                    {
                        //採点者用で作成
                        if (info.individualCellValueItem.IndividualCellValueRow == null)
                        {
                            // An administrator item without a row is saved only when its row is
                            // chosen, by adding an admin table row marked merged and adopted with
                            // the display value; when not chosen nothing is recorded for it.
                            if (rbtn.IsChecked == true)
                            {
                                //JOB数の管理テーブルに情報がない時のみ、追加情報があるため入る
                                var row = _scoringMergeIF.AddNewRowForIndividualCellValueAdminTable(info.individualCellValueItem.DisplayCellValue, info.individualCellValueItem.SheetOrderNumber, info.individualCellValueItem.QuestionName);
                                NewCellValue.Add(info.individualCellValueItem.DisplayCellValue);
                                //完了
                                row["merged"] = true;
                                //採用
                                row["adopted"] = true;
                                //書き込んだ値
                                row["cellValue"] = info.individualCellValueItem.DisplayCellValue;
                            }
                        }
                        else
                        {
                            //JOB数の管理テーブルからの場合
                            var row = _scoringMergeIF.GetDataRowFromIndividualCellValueAdminTable(info.individualCellValueItem.SheetOrderNumber, info.individualCellValueItem.QuestionName);
                            //採用なので、採用を１に
                            if (rbtn.IsChecked == true)
                            {
                                // For an existing admin table row, adopted follows the selection,
                                // cellValue is overwritten only when chosen, and merged is set
                                // either way.
                                NewCellValue.Add(info.individualCellValueItem.DisplayCellValue);
                                row["adopted"] = true;
                                row["cellValue"] = info.individualCellValueItem.DisplayCellValue;

                            }
                            else
                            {
                                //採用ではないので0に
                                row["adopted"] = false;
                            }
                            //マージは完了
                            row["merged"] = true;

                        }
                    }
                    else
                    {
                        //通常採点者の場合
                        if (rbtn.IsChecked == true)
                        {
                            // Ordinary scorer items keep their flags on the item itself; with two
                            // items in the chosen row, NewCellValue gets two values in item order.
                            NewCellValue.Add(info.individualCellValueItem.DisplayCellValue);
                            info.individualCellValueItem.Adopted = true;
                        }
                        else
                        {
                            info.individualCellValueItem.Adopted = false;
                        }
                        info.individualCellValueItem.Merged = true;
                    }

                }
            }

            //================すべて保存が終わったら終了

            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves NewCellValue empty and changes no flags or rows.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// ボタンの活性非活性
        /// </summary>
        private void SetButtonEnable()
        {
            // OK is enabled as soon as any tracked row is checked, visible or not; the
            // correct-answer row is not tracked.
            foreach (var mergeScorerInfo in _mergeScorerInfos)
            {
                if (mergeScorerInfo.Item1.IsChecked == true)
                {
                    btnOK.IsEnabled = true;
                    return;
                }
            }

            btnOK.IsEnabled = false;
        }
        /// <summary>
        /// ラジオボタンをチェックしたときにイベントを追加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Only Checked is handled, since a change of selection always raises Checked on the
            // newly chosen button.
            SetButtonEnable();
        }

        /// <summary>
        /// ボタン半端操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdmin_Click(object sender, RoutedEventArgs e)
        {
            // The start button only exists in the pass that also sets _ucAdministrator, so the
            // stored pair is present when this runs.
            WindowScoringResultSelect.BtnAdminClick((Button)sender, _ucAdministrator);
        }

        #region 拡大 縮小

        /// <summary>
        /// 拡大ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnExtension_Click(object sender, RoutedEventArgs e)
        {
            this.ZoomIn();
        }

        /// <summary>
        /// 縮小ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnShrink_Click(object sender, RoutedEventArgs e)
        {
            this.ZoomOut();
        }

        /// <summary>
        /// 余白確保を任意に設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSetMargin_Click(object sender, RoutedEventArgs e)
        {
            this.SetMargin();
        }

        /// <summary>
        /// 拡大
        /// </summary>
        private void ZoomIn()
        {
            // Each grid in stackPanel, the correct-answer row included, has its first
            // UcScoringResultForMerge stepped up by 0.1; other children are skipped.
            foreach (var a in this.stackPanel.Children)
            {
                var gridItem = a as Grid;
                if (gridItem != null)
                {
                    var scoreItem = gridItem.Children.OfType<UcScoringResultForMerge>().FirstOrDefault();
                    if (scoreItem != null)
                    {
                        scoreItem.Zoom(0.1);
                    }
                }
            }
            // Marks that scales must be written back on closing; it is set even when no control
            // was found.
            this.ScaleChanged = true;
        }

        /// <summary>
        /// 縮小
        /// </summary>
        private void ZoomOut()
        {
            foreach (var a in this.stackPanel.Children)
            {
                var gridItem = a as Grid;
                if (gridItem != null)
                {
                    var scoreItem = gridItem.Children.OfType<UcScoringResultForMerge>().FirstOrDefault();
                    if (scoreItem != null)
                    {
                        // Same walk as ZoomIn with a step of -0.1.
                        scoreItem.Zoom(-0.1);
                    }
                }
            }
            this.ScaleChanged = true;
        }


        /// <summary>
        /// 余白確保
        /// </summary>
        private void SetMargin()
        {
            try
            {
                // The margin is read back from configuration only when the dialog returns true,
                // with 0.0 when the key is absent, and applied to every result control.
                FormSettingExtensionArea frmArea = new FormSettingExtensionArea();
                frmArea.Owner = this;
                if (frmArea.ShowDialog() == true)
                {

                    //余白確保を更新
                    var a = Convert.ToDouble(ConfigControler.GetUserConfigOrApplicationConfigValue("DigitalScoring_extensionArea_mm", "0.0"));
                    foreach (var item in this.stackPanel.Children)
                    {
                        var gridItem = item as Grid;
                        if (gridItem != null)
                        {
                            var scoreItem = gridItem.Children.OfType<UcScoringResultForMerge>().FirstOrDefault();
                            if (scoreItem != null)
                            {
                                scoreItem.UpdateExtensionArea(a);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under a Log folder in the configured root save directory, or
                // on the desktop when that setting is null or the folder does not exist, then
                // reported in an error window without rethrowing.
                string rootSaveDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (rootSaveDir == null || !Directory.Exists(rootSaveDir))
                {
                    rootSaveDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                rootSaveDir = Path.Combine(rootSaveDir, "Log");
                OutputException.OutputExceptionFile(ex, rootSaveDir, true);

                Forms.ErrorMessageWindow.Show(this,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    "採点結果選択画面の処理に失敗しました。",
                    ex.ToString());
            }
        }

        /// <summary>
        /// 拡大・縮小の表示非表示
        /// </summary>
        private void SetButtonVisible()
        {
            var scoringType = this._scoringType;
            switch (scoringType)
            {
                // Zoom and margin buttons are made visible only for judgeByUser; for other types
                // they keep the visibility set in the markup.
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    this.btnExtension.Visibility = Visibility.Visible;
                    this.btnShrink.Visibility = Visibility.Visible;
                    this.btnSetMargin.Visibility = Visibility.Visible;
                    break;
            }
        }

        #endregion 拡大 縮小

        /// <summary>
        /// 画面が閉じるとき
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {

            try
            {
                // Scales are written to file only after a zoom changed them, so closing without
                // zooming leaves stored scales alone.
                if (this.ScaleChanged)
                {
                    foreach (var item in this.stackPanel.Children)
                    {
                        var gridItem = item as Grid;
                        if (gridItem != null)
                        {
                            var scoreItem = gridItem.Children.OfType<UcScoringResultForMerge>().FirstOrDefault();
                            if (scoreItem != null)
                            {
                                scoreItem.SetScaleToFile();
                            }
                        }
                    }
                }

                // Placement is saved on cancel as well as OK; a failure here is logged and shown
                // but does not stop closing, since e.Cancel is never set.
                WindowControler.SaveToConfigFile(this, c_windowName);
            }
            catch (Exception ex)
            {
                string rootSaveDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (rootSaveDir == null || !Directory.Exists(rootSaveDir))
                {
                    rootSaveDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                rootSaveDir = Path.Combine(rootSaveDir, "Log");
                OutputException.OutputExceptionFile(ex, rootSaveDir, true);

                Forms.ErrorMessageWindow.Show(this,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    "採点結果選択画面の処理に失敗しました。",
                    ex.ToString());
            }
        }


        #endregion

        /// <summary>
        /// Key under which WindowControler restores and saves this window's placement.
        /// </summary>
        private const string c_windowName = "WindowScoringResultSelect";

        /// <summary>
        /// Marks administrator items; compared as text through ToString, giving "-9999999", which
        /// matches the literal used when a new administrator item is created.
        /// </summary>
        private const long c_scoringAdminUserSerialNumber = -9999999;
    }
}
