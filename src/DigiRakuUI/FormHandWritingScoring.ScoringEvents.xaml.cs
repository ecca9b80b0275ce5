/*
 * Handles the scoring actions of the handwriting scoring window. The ○, × and △ buttons either go
 * to Not_Scoring or to Scoring_Correct, Scoring_Incorrect or Scoring_PartialCorrect, and each of
 * these switches on scoringType. The chosen method marks the selected panel in
 * ucImagePanelContainer and records its cell string in scoreStringDict, which is keyed by panel;
 * SetScore and SetGroupScore later turn that dictionary, or the panels themselves, into ScoresStr
 * and GroupScoresStr. Left and right clicks on a panel change the selection and then refresh the
 * screen through setScoringData and visibilityNotScoring. The Next, Prev and Close buttons call
 * whereScore, set DialogResult and nextAction, and close the window. Most handlers catch
 * exceptions and write a log file under a Log folder before reporting the error.
 */
using Core;
using Core.Forms;
using DigiRakuIF;
using DigitalScoring;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static Definition.QuestionSetting.QuestionSettingEntity;

namespace DigiRakuUI
{
    /// <summary>
    /// 手書き採点画面（単体採点画面兼用）
    /// </summary>
    public partial class FormHandWritingScoring : Window
    {
        #region イベント

        /// <summary>
        /// 採点（正）
        /// </summary>
        private void Scoring_Correct()
        {
            // The panel is captured once at the start and then used as the scoreStringDict key, so
            // the dictionary entry and the scoring call refer to the same panel.
            UcImagePanel tmpUcImagePanel = this.ucImagePanelContainer.SelectedImagePanel;

            switch (this.scoringType)
            {
                case ScoringTypeEnum.judgeByUser: // 正20点クリック
                    // The selected panel gets the full Allotment; the cell string below is built
                    // from the panel's resulting Score, so it must come after this call.
                    this.ucImagePanelContainer.Scoring(this.Allotment);

                    // The cell string is built from the panel's current Score together with the
                    // allotment and the three symbols, so it matches what the panel now shows.
                    this.scoreStringDict[tmpUcImagePanel] =
                        DigitalScoringIF.CreateScoreToCellValue(tmpUcImagePanel.Score, this.Allotment, this.symbolCorrect, this.symbolPartial, this.symbolIncorrect);

                    // Copies the typed score into InputScore, or into InputScoreList in group
                    // mode, so the text box and the stored score stay in step.
                    this.GetInputScoreValue();
                    break;
                // Marks are grouped per sheet: GroupDrs.Length panels form one sheet, and the
                // score for the whole group is worked out from all of their marks together.
                case ScoringTypeEnum.judgeByUser_PluralMarkChoice: // 1-9日採点正点数採点書式なし
                    {
                        // Integer division turns the panel's position into a group (sheet) number.
                        // For example, with GroupDrs.Length 3 the panel at index 7 gives 7 / 3 =
                        // 2, so panels 6 to 8 belong to group 2.
                        int iPushImagePanelNo = this.ucImagePanelContainer.ImagePanels.IndexOf(tmpUcImagePanel) / this.GroupDrs.Length;
                        // Sheet rows are read from index 2 on, so group 0 uses row 2 and group 2
                        // uses row 4 of sourceDataTable.
                        int sheetOrderNumber = Convert.ToInt32(this.sourceDataTable.Rows[iPushImagePanelNo + 2]["sheetOrderNumber"]);
                        // The new mark is stored before the group is collected, so that the string
                        // list passed to getScore already contains it.
                        this.scoreStringDict[tmpUcImagePanel] = this.symbolCorrect;
                        List<string> group_score = new List<string>();
                        UcImagePanel firstPanel = null;

                        // i is a 1-based position over scoreStringDict.Keys. The range test below
                        // assumes the keys come out in the same order as ImagePanels.
                        int i = 1; // 問題番号カウント用変数
                        // Only keys at positions g*n+1 through g*n+n are kept, where g is the
                        // group and n is GroupDrs.Length. With g=2 and n=3 that is positions 7, 8
                        // and 9, which are zero-based panels 6 to 8.
                        foreach (UcImagePanel panel in this.scoreStringDict.Keys)
                        {
                            //GroupDrs.Lengthを問題数とし、現問題番号1-問題数 ： 2-問題数 ： ・・ ： 全解答数(シート数問題数)-問題数
                            if (iPushImagePanelNo * GroupDrs.Length < i && i <= (iPushImagePanelNo * GroupDrs.Length) + GroupDrs.Length)
                            {
                                // 先頭のパネルに採点した点数をセットするため保存
                                if (group_score.Count == 0)
                                {
                                    // The first panel found in the range is the head of the group
                                    // and later receives the group score.
                                    firstPanel = panel;
                                }
                                // 採点結果の文字列
                                group_score.Add(this.scoreStringDict[panel]);
                            }
                            // i counts every key, including those outside the range, so it always
                            // matches the key's position.
                            i++;
                        }

                        // 得点取得
                        Decimal allotment = commonConfirmerIF.getScore(this.sourceDataTable, sheetOrderNumber, this.questionName, group_score);
                        // getScore turns the group's mark strings into one decimal score for this
                        // sheet and question. That score is applied to the selected panel and
                        // again to the group's first panel.
                        this.ucImagePanelContainer.Scoring(allotment);
                        // The group's first panel carries the combined score, so the total also
                        // shows there when a panel other than the first was clicked.
                        this.ucImagePanelContainer.Scoring(allotment, firstPanel);
                        // Only the displayed symbol is set here; the string stored for the panel
                        // was written to scoreStringDict above.
                        this.ucImagePanelContainer.setSymbolValue(this.symbolCorrect);
                        break;
                    }
                case ScoringTypeEnum.judgeByUser_ABCScoring: // 1-9日採点ABCカテゴリー
                    // ABC scoring stores a letter rather than points. The same letter goes into
                    // scoreStringDict, which the ABC branch of SetScore reads back.
                    this.ucImagePanelContainer.Scoring("A");
                    this.scoreStringDict[tmpUcImagePanel] = "A";
                    this.ucImagePanelContainer.setSymbolValue(this.symbolCorrect);
                    break;
                // Any other scoring type changes nothing; only the visibility update below still
                // runs.
                default:
                    break;
            }

            // Runs after every case, including default, so the not-scoring controls are refreshed
            // after each mark.
            this.visibilityNotScoring();
        }


        /// <summary>
        /// 採点（誤）
        /// </summary>
        private void Scoring_Incorrect()
        {
            // As in Scoring_Correct, the selected panel is captured up front and used as the
            // dictionary key.
            UcImagePanel tmpUcImagePanel = this.ucImagePanelContainer.SelectedImagePanel;

            switch (this.scoringType)
            {
                case ScoringTypeEnum.judgeByUser: // 正20点クリック
                    // An incorrect mark gives zero points; the cell string is then built from that
                    // zero score.
                    this.ucImagePanelContainer.Scoring(0);
                    this.scoreStringDict[tmpUcImagePanel] =
                        DigitalScoringIF.CreateScoreToCellValue(tmpUcImagePanel.Score, this.Allotment, this.symbolCorrect, this.symbolPartial, this.symbolIncorrect);

                    // Keeps the typed score in step after marking, the same way the correct path
                    // does.
                    this.GetInputScoreValue();
                    break;
                case ScoringTypeEnum.judgeByUser_PluralMarkChoice: // 1-9日採点正点数採点書式なし
                    {
                        // The group number is worked out as in the correct path: the panel index
                        // divided by GroupDrs.Length, using integer division.
                        int iPushImagePanelNo = ucImagePanelContainer.ImagePanels.IndexOf(tmpUcImagePanel) / this.GroupDrs.Length;
                        // The sheet row offset of 2 is the same as in the correct path; group 0
                        // reads row 2.
                        int sheetOrderNumber = Convert.ToInt32(this.sourceDataTable.Rows[iPushImagePanelNo + 2]["sheetOrderNumber"]);
                        // The incorrect symbol is stored before the group is collected, so
                        // getScore sees the updated mark.
                        this.scoreStringDict[tmpUcImagePanel] = this.symbolIncorrect;
                        List<string> group_score = new List<string>();
                        UcImagePanel firstPanel = null;

                        int i = 1; // 問題番号カウント用変数
                        // Collects the mark strings of the same group's positions (g*n+1 to g*n+n)
                        // in key order, remembering the first panel.
                        foreach (UcImagePanel panel in this.scoreStringDict.Keys)
                        {
                            //GroupDrs.Lengthを問題数とし、現問題番号1-問題数 ： 2-問題数 ： ・・ ： 全解答数(シート数問題数)-問題数
                            if (iPushImagePanelNo * GroupDrs.Length < i && i <= (iPushImagePanelNo * GroupDrs.Length) + GroupDrs.Length)
                            {
                                // 先頭のパネルに採点した点数をセットするため保存
                                if (group_score.Count == 0)
                                {
                                    firstPanel = panel;
                                }
                                // 採点結果の文字列
                                group_score.Add(this.scoreStringDict[panel]);
                            }
                            i++;
                        }

                        // The group score is recalculated from all of the group's marks, so
                        // marking one panel incorrect can change the total shown on the first
                        // panel.
                        Decimal allotment = commonConfirmerIF.getScore(this.sourceDataTable, sheetOrderNumber, this.questionName, group_score);
                        this.ucImagePanelContainer.Scoring(allotment);
                        this.ucImagePanelContainer.Scoring(allotment, firstPanel);
                        // Shows the × symbol on the selected panel after the group score has been
                        // applied.
                        this.ucImagePanelContainer.setSymbolValue(this.symbolIncorrect);
                        break;
                    }
                case ScoringTypeEnum.judgeByUser_ABCScoring: // 1-9日採点ABCカテゴリー
                    // In ABC scoring the × button means category B, written to both the panel and
                    // scoreStringDict.
                    this.ucImagePanelContainer.Scoring("B");
                    this.scoreStringDict[tmpUcImagePanel] = "B";
                    this.ucImagePanelContainer.setSymbolValue(this.symbolIncorrect);
                    break;
                default:
                    break;
            }

            // Refreshes the not-scoring controls for every scoring type.
            this.visibilityNotScoring();
        }

        /// <summary>
        /// 採点（部分正解）
        /// </summary>
        private void Scoring_PartialCorrect()
        {
            // The panel selected at entry is the key for all dictionary writes in this method.
            UcImagePanel tmpUcImagePanel = this.ucImagePanelContainer.SelectedImagePanel;

            switch (this.scoringType)
            {
                case ScoringTypeEnum.judgeByUser: // 正20点クリック

                    // A partial mark gives the triangle allotment set in the scoring control
                    // rather than the full Allotment.
                    this.ucImagePanelContainer.Scoring(this.ucHandWritingScoring.AllotmentTriangle);

                    this.scoreStringDict[tmpUcImagePanel] =
                        DigitalScoringIF.CreateScoreToCellValue(tmpUcImagePanel.Score, this.Allotment, this.symbolCorrect, this.symbolPartial, this.symbolIncorrect);

                    // Updates InputScore or InputScoreList from the text box, as the other marks
                    // do.
                    this.GetInputScoreValue();
                    break;
                case ScoringTypeEnum.judgeByUser_PluralMarkChoice: // 1-9日採点正点数採点書式なし

                    {
                        // The group number comes from the panel index divided by GroupDrs.Length,
                        // using integer division.
                        int iPushImagePanelNo = ucImagePanelContainer.ImagePanels.IndexOf(tmpUcImagePanel) / this.GroupDrs.Length;
                        int sheetOrderNumber = Convert.ToInt32(this.sourceDataTable.Rows[iPushImagePanelNo + 2]["sheetOrderNumber"]);

                        // 採点結果の文字列
                        this.scoreStringDict[tmpUcImagePanel] =
                        DigitalScoringIF.CreateScoreToCellValue(this.ucHandWritingScoring.AllotmentTriangle, this.Allotment, this.symbolCorrect, this.symbolPartial, this.symbolIncorrect);

                        // The partial-mark string was built from AllotmentTriangle rather than
                        // from the panel's Score, because the panel has not been scored yet at
                        // this point.
                        List<string> group_score = new List<string>();
                        UcImagePanel firstPanel = null;

                        int i = 1; // 問題番号カウント用変数
                        // Same range selection as the other marks: only the positions that belong
                        // to the pushed panel's group are collected.
                        foreach (UcImagePanel panel in this.scoreStringDict.Keys)
                        {
                            //GroupDrs.Lengthを問題数とし、現問題番号1-問題数 ： 2-問題数 ： ・・ ： 全解答数(シート数問題数)-問題数
                            if (iPushImagePanelNo * GroupDrs.Length < i && i <= (iPushImagePanelNo * GroupDrs.Length) + GroupDrs.Length)
                            {
                                // 先頭のパネルに採点した点数をセットするため保存
                                if (group_score.Count == 0)
                                {
                                    firstPanel = panel;
                                }
                                // 採点結果の文字列
                                group_score.Add(this.scoreStringDict[panel]);
                            }
                            i++;
                        }

                        // getScore combines the group's strings, including the partial mark, into
                        // the sheet's score.
                        Decimal allotment = commonConfirmerIF.getScore(this.sourceDataTable, sheetOrderNumber, this.questionName, group_score);
                        this.ucImagePanelContainer.Scoring(allotment);
                        // The group's first panel receives the combined score so the total is
                        // visible there.
                        this.ucImagePanelContainer.Scoring(allotment, firstPanel);

                        // 採点結果の文字列
                        this.scoreStringDict[tmpUcImagePanel] =
                        DigitalScoringIF.CreateScoreToCellValue(this.ucHandWritingScoring.AllotmentTriangle, this.Allotment, this.symbolCorrect, this.symbolPartial, this.symbolIncorrect);

                        break;
                    }

                case ScoringTypeEnum.judgeByUser_ABCScoring: // 1-9日採点ABCカテゴリー
                    this.ucImagePanelContainer.Scoring("C");
                    this.scoreStringDict[tmpUcImagePanel] = "C";
                    // In ABC scoring the △ button means category C and shows the partial symbol.
                    this.ucImagePanelContainer.setSymbolValue(this.symbolPartial);
                    break;
                default:
                    break;

            }
            // Only the partial path confirms the selected panel here, after the mark and before
            // the visibility refresh.
            this.ucImagePanelContainer.ComfirmSelectedPanel();

            this.visibilityNotScoring();
        }

        /// <summary>
        /// 入力された点数の取得
        /// </summary>
        private void GetInputScoreValue()
        {
            // An empty box resets InputScore to 0 and leaves InputScoreList unchanged, even in
            // group mode.
            if (string.IsNullOrEmpty(this.ucHandWritingScoring.tbxInputScore.Text))
            {
                this.InputScore = 0;
            }
            else
            {

                // In group mode each panel has its own slot in InputScoreList, indexed by
                // GroupSelectedImagePanelIndex in the container.
                if (this.IsGroup)
                {
                    // 次の問題
                    int index = ucImagePanelContainer.GroupSelectedImagePanelIndex;
                    // Convert.ToDecimal throws a FormatException on text that is not a number;
                    // this method does not catch it.
                    this.InputScoreList[index] = Convert.ToDecimal(this.ucHandWritingScoring.tbxInputScore.Text);
                }
                else
                {
                    // Outside group mode a single InputScore holds the typed value.
                    this.InputScore = Convert.ToDecimal(this.ucHandWritingScoring.tbxInputScore.Text);
                }
            }
        }

        /// <summary>
        /// 採点イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UcHandWritingScoring_OXTriangle_Changed(object sender, EventArgs e)
        {
            // The catch block logs the error, shows a message and closes the window, so a failure
            // here ends the scoring session.
            try
            {
                // Only judgeByUser copies the control's score to the panel; other types go
                // straight to confirming and moving on.
                switch (this.scoringType)
                {
                    case ScoringTypeEnum.judgeByUser: // 正20点クリック

                        UcImagePanel tmpSelectPanel = this.ucImagePanelContainer.SelectedImagePanel;

                        // With no panel selected, nothing is scored, but confirmation and moving
                        // on still run.
                        if (tmpSelectPanel != null)
                        {
                            // The score is read from the sending control and may be null, and it
                            // is assigned to the panel as it is.
                            Decimal? score = (sender as UcHandWritingScoring_OXTriangle).Score;

                            if (!this.IsGroup)
                            {
                                // テキストボックス内の点数を表示
                                // 答案の部分に点数が入力されていない場合は配点点数を入れる
                                this.ucHandWritingScoring.tbxInputScore.Text = this.InputScore != 0 ? InputScore.ToString() : AllotmentPartial.ToString();
                                // Clears the key-down flag of the scoring control after the text
                                // box has been filled from code.
                                ucHandWritingScoring.ontbx_keyDown = false;
                            }

                            // The panel's Score is set only after the text box has been updated.
                            tmpSelectPanel.Score = score;
                        }
                        break;
                }

                // 入力確定
                ucImagePanelContainer.ComfirmSelectedPanel();

                // 入力専用の場合（ボタンの操作は無し）は、解答部分が確定したタイミングで次の部分に移動する。
                if (!ucHandWritingScoring.isNotScoring)
                {
                    // In scoring mode the selection then moves one panel on, in the direction
                    // given by moveMode; group mode also reloads the scoring data for the newly
                    // selected panel.
                    if (this.IsGroup)
                    {
                        // 次の問題
                        ucImagePanelContainer.SelectNext(1, moveMode);
                        setScoringData();
                    }
                    else
                    {
                        ucImagePanelContainer.SelectNext(1, moveMode);
                    }
                }
            }
            catch (Exception ex)
            {
                // 例外処理
                // RootSaveDirectoryPathを取得する。
                string rootDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                // If no log root is configured, or the configured folder does not exist, the
                // desktop is used, and a Log folder is added below whichever root is chosen.
                if (rootDir == null || !Directory.Exists(rootDir))
                {
                    // 保存用パスをデスクトップに設定
                    rootDir =
                        Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                // ログフォルダパスを作成
                rootDir = Path.Combine(rootDir, "Log");
                //ログファイルを作成
                OutputException.OutputExceptionFile(ex, rootDir, true);

                // When the window is run for a group owner form, the error message is shown over
                // that form instead of over this window.
                if (groupOwnerForm != null)
                {
                    ErrorMessageWindow.Show(this.groupOwnerForm, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());
                }
                else
                {
                    ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());
                }

                // Closing after an error stops the user from going on with scoring in a state that
                // may be inconsistent.
                this.Close();
            }
        }

        /// <summary>
        /// ○ボタンが押下されたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UcHandWritingScoring_CheckedCircleButton(object sender, RoutedEventArgs e)
        {
            // In input-only mode the ○ button does not score; Not_Scoring handles it instead.
            if (ucHandWritingScoring.isNotScoring)
            {
                Not_Scoring();
                return;
            }
            this.Scoring_Correct();
        }

        /// <summary>
        /// ×ボタンが押下されたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UcHandWritingScoring_CheckedCrossButton(object sender, RoutedEventArgs e)
        {
            // The × button follows the same rule: in input-only mode it goes to Not_Scoring.
            if (ucHandWritingScoring.isNotScoring)
            {
                Not_Scoring();
                return;
            }
            this.Scoring_Incorrect();
        }

        /// <summary>
        /// △ボタンが押下されたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UcHandWritingScoring_CheckedTriangleButton(object sender, RoutedEventArgs e)
        {
            // The △ button follows the same rule: in input-only mode it goes to Not_Scoring.
            if (ucHandWritingScoring.isNotScoring)
            {
                Not_Scoring();
                return;
            }
            this.Scoring_PartialCorrect();
        }

        /// <summary>
        /// 解答欄ユーザーコントロールがクリックされたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ucImagePanel_Click(object sender, RoutedEventArgs e)
        {
            // コントロールキー押下による複数解答欄のフォーカス制御を実装
            try
            {
                // 複数解答欄の選択フラグ
                bool IsSet = true;
                // 複数選択フラグ
                bool IsSelectd = false;

                // アンケート採点のみ複数選択の処理を行う
                if (isDigiRakuQuestionnaire == true && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    // Multi-selection happens only on the questionnaire screen while either Ctrl
                    // key is held; every other click replaces the selection.
                    IsSelectd = true;
                    // 選択中の複数解答欄
                    UcImagePanel tmpUcImagePanel = sender as UcImagePanel;
                    // Ctrl-clicking a panel that is already selected removes it from the
                    // selection, but only if the container says it can be removed.
                    if (tmpUcImagePanel.Selected == true)
                    {
                        // 単一または複数回答欄が複数選択されている場合
                        if (ucImagePanelContainer.CheckRemovable_SelectedImagePanel(tmpUcImagePanel))
                        {
                            // After removal, if exactly one panel is left, its score box is
                            // enabled, focused and fully selected, ready for typing.
                            ucImagePanelContainer.RemoveSelectedImagePanel(tmpUcImagePanel);
                            // 複数選択回答欄リスト情報を取得
                            IList<UcImagePanel> imagePanelList = ucImagePanelContainer.SelectedImagePanels;
                            // 選択された回答欄の点数の入力を可能にする
                            if (imagePanelList.Count == 1)
                            {
                                imagePanelList[0].InputTextBox.IsEnabled = true;
                                imagePanelList[0].InputTextBox.Focus();
                                imagePanelList[0].InputTextBox.SelectAll();
                            }
                            // IsSet false skips the enable-and-confirm step below, so the removed
                            // panel is not confirmed again.
                            IsSet = false;
                        }
                        // 複数選択済みの単一回答欄の場合は処理を行わない
                        else
                        {
                            // A panel that cannot be removed stays selected and is confirmed
                            // below.
                            IsSet = true;
                        }

                    }
                    else
                    {
                        // 選択されていた回答欄の点数の入力を不可にする
                        UcImagePanel selected = ucImagePanelContainer.SelectedImagePanel;
                        // Adding a panel to a multi-selection disables the score box of the
                        // previous selection, so typing is not left open on it.
                        if (selected != null)
                        {
                            selected.InputTextBox.IsEnabled = false;
                        }
                        // 対象のActiveなパネルを追加
                        ucImagePanelContainer.AddSelectedImagePanel(tmpUcImagePanel);
                        IsSet = true;
                    }
                }
                else
                {
                    // A plain click makes the clicked panel the only selection.
                    UcImagePanel tmpUcImagePanel = sender as UcImagePanel;
                    ucImagePanelContainer.SelectedImagePanel = tmpUcImagePanel;
                    IsSet = true;
                }

                // 選択された回答欄の点数の入力を可能にする
                if (isDigiRakuQuestionnaire == true && IsSet == true)
                {
                    // During a Ctrl multi-selection the box is not enabled; the clicked panel is
                    // still confirmed.
                    UcImagePanel selected = sender as UcImagePanel;
                    if (!IsSelectd)
                    {
                        selected.InputTextBox.IsEnabled = true;
                        selected.InputTextBox.Focus();
                        selected.InputTextBox.SelectAll();
                    }

                    // Confirms the clicked panel, which is only done on the questionnaire screen.
                    ucImagePanelContainer.ComfirmPanel(selected);
                }
            }
            catch (Exception ex)
            {
                // 例外処理
                // RootSaveDirectoryPathを取得する。
                string rootDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (rootDir == null || !Directory.Exists(rootDir))
                {
                    // 保存用パスをデスクトップに設定
                    rootDir =
                        Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                // ログフォルダパスを作成
                rootDir = Path.Combine(rootDir, "Log");
                //ログファイルを作成
                OutputException.OutputExceptionFile(ex, rootDir, true);
                // An exception is logged only; returning here skips setScoringData and the
                // visibility update.
                return;
            }
            // Reloads the scoring data for the new selection before the not-scoring controls are
            // refreshed.
            this.setScoringData();
            this.visibilityNotScoring();
        }

        /// <summary>
        /// 右クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ucImagePanel_RightClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The questionnaire screen ignores right clicks, as its multi-selection would
                // clash with right-click scoring.
                if (isDigiRakuQuestionnaire == true)
                {
                    //デジデラは複数選択ありのため、右クリック採点する場合、複数選択機能で不具合がでないように右クリック採点は使用不可にする
                    return;
                }
                // ABCカテゴリー採点では右クリック出来ない
                if (this.scoringType == ScoringTypeEnum.judgeByUser_ABCScoring)
                {
                    // ABC category scoring ignores right clicks as well.
                    return;
                }

                // 右クリックされた回答欄を取得
                UcImagePanel tmpUcImagePanel = sender as UcImagePanel;
                // 右クリックされた回答欄をアクティブにする
                ucImagePanelContainer.SelectedImagePanel = tmpUcImagePanel;
                // The clicked panel is made the selection and its data loaded before anything is
                // scored.
                setScoringData();
                //右クリック採点する解答欄の確認
                int rightConfirm = int.Parse(ConfigControler.GetUserConfigValue("GradedAnswerColumn", "1"));
                //右クリック採点するときの正・誤
                int rightClickScoring = int.Parse(ConfigControler.GetUserConfigValue("RightClickScoring", "2"));
                // The GradedAnswerColumn setting defaults to "1" and RightClickScoring to "2";
                // int.Parse throws on non-numeric settings, which the catch block handles. A panel
                // whose symbol is empty is scored right away, with no confirmation.
                if (ucImagePanelContainer.SelectedImagePanel != null && (ucImagePanelContainer.SelectedImagePanel.getSymbolValueStr() == ""))
                {
                    this.rightClickScoring(rightClickScoring, sender, e);
                }
                else
                {
                    // With setting 1, a panel that already has a mark asks for confirmation,
                    // unless it already has the very mark the right click would give.
                    if (rightConfirm == 1)//1（設定されているとき）
                    {
                        // A panel already marked ○ under the all-correct mode, or × under the
                        // all-incorrect mode, is left as it is without asking.
                        if ((rightClickScoring == (int)AllCircleMode.AllCorrect && ucImagePanelContainer.SelectedImagePanel.getSymbolValueStr() == "○")
                            || (rightClickScoring == (int)AllCircleMode.AllIncorrect && ucImagePanelContainer.SelectedImagePanel.getSymbolValueStr() == "×"))
                        {
                            //後の確認を行わず、右クリック採点を行わない
                        }
                        else
                        {
                            // The question asked depends on the mode: all-correct asks about
                            // marking the panel correct, any other value asks about marking it
                            // incorrect.
                            MessageBoxResult result = MessageBoxResult.None;
                            if (rightClickScoring == (int)AllCircleMode.AllCorrect)
                            {
                                result = MessageBox.Show("クリックした解答欄を正解としてしまってよろしいでしょうか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                                MessageBoxButton.YesNo, MessageBoxImage.Warning);
                            }
                            else
                            {
                                result = MessageBox.Show("クリックした解答欄を不正解としてしまってよろしいでしょうか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName"),
                                MessageBoxButton.YesNo, MessageBoxImage.Warning);
                            }
                            // Only Yes scores the panel; No leaves its existing mark.
                            if (result == MessageBoxResult.Yes)
                            {
                                int index = ImageInfoAnswer.IndexOf(tmpUcImagePanel.ImageInfo);
                                this.rightClickScoring(rightClickScoring, sender, e);
                            }
                        }
                    }
                    else if (rightConfirm == 2)
                    {
                        int index = ImageInfoAnswer.IndexOf(tmpUcImagePanel.ImageInfo);
                        this.rightClickScoring(rightClickScoring, sender, e);
                    }
                }
                //右クリックされた回答欄をアクティブにする
                ucImagePanelContainer.SelectedImagePanel = tmpUcImagePanel;
                // The clicked panel was made the selection once more just before this, after the
                // scoring calls, and the not-scoring controls are then refreshed.
                this.visibilityNotScoring();
            }
            catch (Exception ex)
            {
                // 例外処理
                // RootSaveDirectoryPathを取得する。
                string rootDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (rootDir == null || !Directory.Exists(rootDir))
                {
                    // 保存用パスをデスクトップに設定
                    rootDir =
                        Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                // ログフォルダパスを作成
                rootDir = Path.Combine(rootDir, "Log");
                //ログファイルを作成
                OutputException.OutputExceptionFile(ex, rootDir, true);
                // Unlike the OX handler, the error message is always shown over this window.
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());

                // The window is closed after the error has been logged and shown.
                this.Close();
            }

        }

        /// <summary>
        /// 右クリック採点
        /// </summary>
        /// <param name="iRightClickScoring">1:正解 それ以外:不正解</param>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rightClickScoring(int iRightClickScoring, object sender, RoutedEventArgs e)
        {
            // Only the all-correct value gives a ○; every other value, including unknown settings,
            // gives a ×.
            if (iRightClickScoring == (int)AllCircleMode.AllCorrect)
            {
                ucHandWritingScoring.scoringCircle(sender, e);
            }
            else
            {
                ucHandWritingScoring.scoringCross(sender, e);
            }
        }
        #endregion

        #region 単一答案採点画面関連
        /// <summary>
        /// 次へクリックイベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント変数</param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The score is handled by whereScore before the dialog result is set and the
                // window closes.
                whereScore();

                // Flags that the score was set on purpose before the window closes.
                setScoreBeforeWindowClose = true;

                // OK:True, Cancel:False
                this.DialogResult = true;

                // 必要な情報をpublicフィールドに書き出し

                this.nextAction = FormHandWritingScoring.NextActionEnum.GoNextQuestion;
                // The selected panel is confirmed after nextAction is set to move to the next
                // question, and before the window closes.
                this.ucImagePanelContainer.ComfirmSelectedPanel();
                // The caller reads DialogResult true and nextAction to move to the next question.
                this.Close();

                // 2024/08/18 R6.6.0 GIGAスクール誘導、不具合等改修 Add Start
                // アイドル状態が完了した場合はタイマーを停止
                if(timer != null)
                {
                    // The idle timer, if there is one, is stopped after the window is closed.
                    timer.Stop();
                }
                // 2024/08/18 R6.6.0 GIGAスクール誘導、不具合等改修 Add End

            }
            catch (Exception ex)
            {
                // RootSaveDirectoryPathを取得する。
                string rootDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (rootDir == null || !Directory.Exists(rootDir))
                {
                    // 保存用パスをデスクトップに設定
                    rootDir =
                        Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                // ログフォルダパスを作成
                rootDir = Path.Combine(rootDir, "Log");

                //ログファイルを作成
                OutputException.OutputExceptionFile(ex, rootDir, true);
                // Any failure is logged under the Log folder, shown, and ends with the window
                // closing.
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());
                this.Close();
            }
        }

        /// <summary>
        /// 戻るクリックイベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント変数</param>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Previous works like Next, except that nextAction is GoPrevQuestion.
                whereScore();

                setScoreBeforeWindowClose = true;

                // OK:True, Cancel:False
                this.DialogResult = true;

                // 必要な情報をpublicフィールドに書き出し
                this.nextAction = FormHandWritingScoring.NextActionEnum.GoPrevQuestion;
                // The selected panel is confirmed before closing, as in the Next handler.
                this.ucImagePanelContainer.ComfirmSelectedPanel();
                this.Close();

                // 2024/08/18 R6.6.0 GIGAスクール誘導、不具合等改修 Add Start
                // アイドル状態が完了した場合はタイマーを停止
                if (timer != null)
                {
                    // The idle timer, if there is one, is stopped after closing.
                    timer.Stop();
                }
                // 2024/08/18 R6.6.0 GIGAスクール誘導、不具合等改修 Add End

            }
            catch (Exception ex)
            {
                // RootSaveDirectoryPathを取得する。
                string rootDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (rootDir == null || !Directory.Exists(rootDir))
                {
                    // 保存用パスをデスクトップに設定
                    rootDir =
                        Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                // ログフォルダパスを作成
                rootDir = Path.Combine(rootDir, "Log");

                //ログファイルを作成
                OutputException.OutputExceptionFile(ex, rootDir, true);
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());
                this.Close();
            }
        }


        /// <summary>
        /// 閉じるクリックイベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント変数</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close still runs whereScore, so the score is handled even when leaving.
                whereScore();

                // The flag is set here too, even though the dialog result below is false.
                setScoreBeforeWindowClose = true;

                // OK:True, Cancel:False
                this.DialogResult = false;

                // 必要な情報をpublicフィールドに書き出し

                this.nextAction = FormHandWritingScoring.NextActionEnum.None;

                // Unlike Next and Prev, the selected panel is not confirmed before closing, and
                // nextAction is None.
                this.Close();

                // 2024/08/18 R6.6.0 GIGAスクール誘導、不具合等改修 Add Start
                // アイドル状態が完了した場合はタイマーを停止
                if (timer != null)
                {
                    timer.Stop();
                }
                // 2024/08/18 R6.6.0 GIGAスクール誘導、不具合等改修 Add End

            }
            catch (Exception ex)
            {
                // RootSaveDirectoryPathを取得する。
                string rootDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (rootDir == null || !Directory.Exists(rootDir))
                {
                    // 保存用パスをデスクトップに設定
                    rootDir =
                        Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                // ログフォルダパスを作成
                rootDir = Path.Combine(rootDir, "Log");

                //ログファイルを作成
                OutputException.OutputExceptionFile(ex, rootDir, true);
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());
                this.Close();
            }

        }
        /// <summary>
        /// Builds ScoresStr from the panels, using a different source for each scoring type: the
        /// panel score, the stored letter, or the typed text.
        /// </summary>
        private void SetScore()
        {
            // With no container or no panels, ScoresStr is left unchanged.
            if (ucImagePanelContainer != null && ucImagePanelContainer.ImagePanels != null)
            {
                switch (scoringType)
                {
                    case ScoringTypeEnum.judgeByUser: // 正20点クリック
                        // Select is deferred, so the strings are built from each panel's Score
                        // when ScoresStr is enumerated, not at this assignment.
                        this.ScoresStr = ucImagePanelContainer.ImagePanels.Select(uc =>
                             DigitalScoringIF.CreateScoreToCellValue(uc.Score, this.Allotment, this.symbolCorrect, this.symbolPartial, this.symbolIncorrect)
                            );
                        break;
                    case ScoringTypeEnum.judgeByUser_ABCScoring: //ABC

                        // ABC reads the letters stored by the scoring methods; a panel missing
                        // from scoreStringDict would throw KeyNotFoundException when ScoresStr is
                        // enumerated.
                        this.ScoresStr = this.ucImagePanelContainer.ImagePanels.Select(uc =>
                            scoreStringDict[uc]
                            );
                        break;
                    case ScoringTypeEnum.digiRakuQuestionnaireFreeWord:
                        // The free-word questionnaire takes each panel's typed text as its value.
                        this.ScoresStr = ucImagePanelContainer.ImagePanels.Select(uc =>
                             uc.InputTextBox.Text
                            );
                        break;
                    default:
                        // Any other scoring type, including judgeByUser_PluralMarkChoice, throws
                        // ArgumentException.
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// Fills GroupScoresStr from scoreStringDict, based on the scoring types in
        /// GroupScoringType.
        /// </summary>
        private void SetGroupScore()
        {
            if (ucImagePanelContainer != null && ucImagePanelContainer.ImagePanels != null)
            {
                int i = 0;
                for (; i < GroupScoringType.Count;)
                {
                    // All three supported types read the strings from scoreStringDict; any other
                    // type throws ArgumentException.
                    switch (GroupScoringType[i])
                    {
                        case ScoringTypeEnum.judgeByUser: // 正20点クリック
                        case ScoringTypeEnum.judgeByUser_ABCScoring: // ABC
                        // No.60296：複数問＋グループ化実施時の採点画面の点数表示問題
                        case ScoringTypeEnum.judgeByUser_PluralMarkChoice: // 1-9日採点正点数採点書式なし

                            // This too is a deferred query over all panels, so the dictionary is
                            // read when the result is enumerated.
                            this.GroupScoresStr[i] = ucImagePanelContainer.ImagePanels.Select(uc =>
                                scoreStringDict[uc]
                                );
                            break;
                        default:
                            throw new ArgumentException();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// いずれかのボタンがONになっている状態にする
        /// </summary>
        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // If the unchecked button leaves all four direction buttons unchecked, it is checked
            // again, so one direction always stays selected.
            try
            {
                // 何もチェックがなくならないように処理
                if ((this.tbtnHorizontalLeftToRight.IsChecked ?? false) == false &&
                  (this.tbtnHorizontalRightToLeft.IsChecked ?? false) == false &&
                  (this.tbtnVerticalLeftToRight.IsChecked ?? false) == false &&
                  (this.tbtnVerticalRightToLeft.IsChecked ?? false) == false)
                {
                    (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                // RootSaveDirectoryPathを取得する。
                string rootDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (rootDir == null || !Directory.Exists(rootDir))
                {
                    // 保存用パスをデスクトップに設定
                    rootDir =
                        Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                // ログフォルダパスを作成
                rootDir = Path.Combine(rootDir, "Log");

                //ログファイルを作成
                OutputException.OutputExceptionFile(ex, rootDir, true);
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());
                this.Close();
            }
        }


        /// <summary>
        /// 左横書きクリックイベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント変数</param>
        private void tbtnHorizontalLeftToRight_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window is disabled while the buttons are switched, and the finally block
                // enables it again.
                this.IsEnabled = false;
                // 他のボタンのチェックを解除する

                if (this.tbtnHorizontalRightToLeft != null)
                {
                    // Each other direction button is null-checked before it is unchecked, so the
                    // handler also works when some buttons are not assigned yet.
                    this.tbtnHorizontalRightToLeft.IsChecked = false;
                }
                if (this.tbtnVerticalLeftToRight != null)
                {
                    this.tbtnVerticalLeftToRight.IsChecked = false;
                }
                if (this.tbtnVerticalRightToLeft != null)
                {
                    this.tbtnVerticalRightToLeft.IsChecked = false;
                }

                // After the other buttons have been cleared, the shared checked handling runs for
                // the new direction.
                this.ToggleButton_Checked();
            }
            catch (Exception ex)
            {
                // RootSaveDirectoryPathを取得する。
                string rootDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (rootDir == null || !Directory.Exists(rootDir))
                {
                    // 保存用パスをデスクトップに設定
                    rootDir =
                        Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                // ログフォルダパスを作成
                rootDir = Path.Combine(rootDir, "Log");

                //ログファイルを作成
                OutputException.OutputExceptionFile(ex, rootDir, true);
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());
                this.Close();
            }
            finally
            {
                // Runs on success and on failure, so the window is never left disabled.
                this.IsEnabled = true;
                // Scrolls so the active panel stays in view after the direction change, if there
                // is a container with a selected panel.
                if (ucImagePanelContainer != null && ucImagePanelContainer.SelectedImagePanel != null)
                    ucImagePanelContainer.SetScrollbarPosition(ucImagePanelContainer.SelectedImagePanel); // スクロールバー位置変更（アクティブのコントロールに設定）

            }
        }

        #endregion
    }
}
