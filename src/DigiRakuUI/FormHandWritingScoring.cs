/*
 * Part of a WPF scoring window: it schedules on-demand creation of answer images, keeps floating
 * popups aligned with the window, and runs the batch "score every blank cell" action and its undo.
 * Scroll and mono-image radio events only raise the _needCreateImage or _needReCreateImage flags,
 * and StartImageCreateTask later turns them into at most one background task at a time.
 * NotScoringToScoring records the panels it scored in notScoringToScoringUcImgPanelList, and
 * ScoringToNotScoring consumes and clears that list, so the two must alternate. Resetting a cell
 * clears its entry in scoreStringDict, recomputes group scores where needed, and removes the
 * matching stamp from the .stamp file derived from the panel's stroke path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Definition.QuestionSetting;
using System.Data;
using System.IO;
using Core;
using Core.Forms;
using System.Windows.Controls;
using System.Windows.Markup;
using System.IO.IsolatedStorage;
using DigiRakuIF;
using System.Windows.Shapes;
using CommonSettingIF;
using CommonReaderUI;
using CommonConfirmerIF;
using System.Drawing;
using CommonXDAO;
using System.Threading.Tasks;
using System.Windows.Ink;
using DigitalScoring;
using DigiRakuCore;
using Point = System.Windows.Point;
using Path = System.IO.Path;
using Image = System.Windows.Controls.Image;
using System.Xml.Serialization;
using System.Windows.Threading;
using System.Speech.Synthesis;
using Tategaki;
using static DigiRakuIF.ScoringCriteriaIF;
using static Definition.QuestionSetting.QuestionSettingEntity;
using System.Security.Cryptography;

namespace DigiRakuUI
{
    /// <summary>
    /// Interaction logic for FormHandWritingScoring.xaml
    /// </summary>
    public partial class FormHandWritingScoring : Window
    {
        /// <summary>
        /// 画像幅の幅指定
        /// </summary>
        private void setGrdCorrectAnswerMaxSize()
        {
            // For tall layouts only the width is capped, and otherwise only the height, so the
            // correct-answer image keeps its aspect inside the panel; for example, an ActualWidth
            // of 1000 gives a MaxWidth of 800.
            if (isVerticallyLong)
            {
                // PositiveInfinity removes any earlier cap, which matters when the layout flips
                // between vertical and horizontal.
                grdCorrectAnswer.MaxHeight = Double.PositiveInfinity;
                grdCorrectAnswer.MaxWidth = dcPnlImages.ActualWidth * 0.8;
            }
            else
            {
                // Example: dcPnlImages.ActualHeight of 600 caps the correct-answer grid at 480
                // pixels high.
                grdCorrectAnswer.MaxHeight = dcPnlImages.ActualHeight * 0.8;
                grdCorrectAnswer.MaxWidth = Double.PositiveInfinity;
            }
        }

        /// <summary>
        /// 親フォームのLocationChangeを検出する（Popupフォームをウィンドウの移動に連動）
        /// </summary>
        /// <param name="sender">label</param>
        private void PopupFollow(object sender)
        {
            // The sender must be the form itself; any other sender is ignored silently.
            FormHandWritingScoring mainFrom = sender as FormHandWritingScoring;
            if (mainFrom == null) { return; }
            // The handlers are attached to the window that hosts the label, so moving or resizing
            // that window triggers a popup refresh.
            Window window = Window.GetWindow(mainFrom.label);
            // LocationChanged and SizeChanged carry different argument types, but both fit
            // OnFollowWindowChanged's (object, EventArgs) signature.
            window.LocationChanged += new EventHandler(mainFrom.OnFollowWindowChanged);
            window.SizeChanged += new SizeChangedEventHandler(mainFrom.OnFollowWindowChanged);
        }

        /// <summary>
        /// ウィンドウ位置の再計算/再描画
        /// </summary>
        /// <param name="sender">親フォーム</param>
        /// <param name="e"></param>
        private void OnFollowWindowChanged(object sender, EventArgs e)
        {
            //	Tricky! HorizontalOffset is forcibly re-calculated by this way :(
            double x_scoring = popup_scoring.HorizontalOffset;
            // Setting HorizontalOffset to its current value raises no change, so the popup would
            // stay put; shifting it by one and back makes WPF recompute the popup's screen
            // position against the moved owner.
            popup_scoring.HorizontalOffset = x_scoring + 1;
            popup_scoring.HorizontalOffset = x_scoring;

            double x_questionnaire_filter = popup_questionnaire_filter.HorizontalOffset;
            popup_questionnaire_filter.HorizontalOffset = x_questionnaire_filter + 1;
            popup_questionnaire_filter.HorizontalOffset = x_questionnaire_filter;

            double x_questionnaire_answered = popup_questionnaire_answered.HorizontalOffset;
            popup_questionnaire_answered.HorizontalOffset = x_questionnaire_answered + 1;
            popup_questionnaire_answered.HorizontalOffset = x_questionnaire_answered;

            // Each of the four popups gets the same nudge; a popup added later needs the same
            // three lines to follow the window.
            double x = popup_questionnaire_none.HorizontalOffset;
            popup_questionnaire_none.HorizontalOffset = x + 1;
            popup_questionnaire_none.HorizontalOffset = x;
        }

        /// <summary>
        /// 画像作成をスタートする。
        /// </summary>
        /// <param name="monoImageUse"></param>
        private void StartImageCreateTask(Core.SheetImageInfo.MonoImageUse? monoImageUse = null)
        {
            // Nothing happens unless scrolling or a mono-image option change asked for images
            // since the last run.
            if (_needCreateImage || _needReCreateImage)
            {
                // When the layout is changing or a task is still running, the flags are left set,
                // so the request is kept and a later call picks it up.
                if (_imageLayoutChanging == false &&
                    imageCreateTask == null)
                {
                    //画面に表示されている範囲を求める
                    int startIndex;
                    int count;

                    // The recreate flag is captured before both flags are cleared, and the
                    // clearing happens before the task starts. A scroll that arrives while the
                    // task runs therefore sets the flag again and is not lost.
                    bool reCreate = this._needReCreateImage;

                    this._needCreateImage = false;
                    this._needReCreateImage = false;

                    // Only panels currently inside the scroll viewer's visible area are processed,
                    // which keeps each run small regardless of how many panels exist.
                    ucImagePanelContainer.GetDisplayImagePanelIndex(scrlImagePanels, out startIndex, out count);
                    // The work runs on a thread-pool thread and receives this form and the shared
                    // cancellation token, so CancelImageCreateTask can stop it midway.
                    var task = Task.Factory.StartNew(() =>
                    {
                        // A mono-image option change must redraw images that already exist, so it
                        // regenerates every visible one; scrolling only fills in panels that have
                        // no image yet.
                        if (reCreate)
                        {
                            this.ucImagePanelContainer.CreateImages_OnlyDisplayImage(startIndex, count, tokenSource.Token, this, monoImageUse, false);
                        }
                        else
                        {
                            this.ucImagePanelContainer.CreateImagesIfNothing_OnlyDisplayImage(startIndex, count, tokenSource.Token, this, monoImageUse, false);
                        }
                    });

                    imageCreateTask = task;

                    // The continuation resets imageCreateTask to null, which is what allows the
                    // next StartImageCreateTask call to start a new run, whether the task
                    // finished, faulted or was cancelled.
                    task.ContinueWith((thisTask) =>
                    {
                        imageCreateTask = null;
                        thisTask.Dispose();
                    });
                }
            }
        }

        /// <summary>
        /// 画像作成をキャンセルする
        /// </summary>
        private void CancelImageCreateTask()
        {
            // A CancellationTokenSource cannot be un-cancelled, so later tasks that read
            // tokenSource.Token receive an already-cancelled token unless the field is given a new
            // source.
            this.tokenSource.Cancel();
        }

        private void UcScoringTag_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // checkPannelVisible shows its own warning when no visible panel is selected, so
                // an invalid selection only produces that message and the colour is not applied.
                if(checkPannelVisible())
                {
                    ucImagePanelContainer.SelectedImagePanel.ScoringTagkColor = ucScoringTag.ScoringTagColor;
                }
            }
            catch (Exception ex)
            {
                // Logs go to a Log folder under the configured save directory. If that setting is
                // missing or the folder does not exist, they go to the user's desktop instead.
                var logDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (logDir == null || Directory.Exists(logDir) == false)
                {
                    logDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDir = Path.Combine(logDir, "Log");
                OutputException.OutputExceptionFile(ex, logDir, true);

                // After logging, the user sees the full exception text and the window closes, so a
                // failure here ends the scoring session rather than leaving partial state on
                // screen.
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());
                this.Close();

            }
        }

        private void rbtnUseMonoImage_Individually_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checked also fires while the XAML initialises the radio buttons, before the
                // window is loaded; the IsLoaded test keeps that startup event from forcing a
                // needless regeneration.
                if (this.IsLoaded)
                {
                    // Only the flag is raised; the images are rebuilt when StartImageCreateTask
                    // next runs.
                    _needReCreateImage = true;
                }
            }
            catch (Exception ex)
            {
                var logDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (logDir == null || Directory.Exists(logDir) == false)
                {
                    logDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDir = Path.Combine(logDir, "Log");
                OutputException.OutputExceptionFile(ex, logDir, true);

                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());
                this.Close();

            }
        }

        private void rbtnUseMonoImage_Use_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same handling as the individual option: after load, any mono-image choice forces
                // visible images to be regenerated.
                if (this.IsLoaded)
                {
                    _needReCreateImage = true;
                }
            }
            catch (Exception ex)
            {
                var logDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (logDir == null || Directory.Exists(logDir) == false)
                {
                    logDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDir = Path.Combine(logDir, "Log");
                OutputException.OutputExceptionFile(ex, logDir, true);

                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());
                this.Close();

            }
        }

        private void rbtnUseMonoImage_NotUse_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same handling as the other two mono-image options.
                if (this.IsLoaded)
                {
                    _needReCreateImage = true;
                }
            }
            catch (Exception ex)
            {
                var logDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (logDir == null || Directory.Exists(logDir) == false)
                {
                    logDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDir = Path.Combine(logDir, "Log");
                OutputException.OutputExceptionFile(ex, logDir, true);

                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());
                this.Close();

            }
        }

        /// <summary>
        /// 表示されている未採点欄をまとめて採点する／未採点に戻すボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UcHandWriting_CheckedNotScoringToScoringButton(object sender, RoutedEventArgs e)
        {
            // The button acts as a toggle. An empty list means no batch is pending, so blank cells
            // are scored; a non-empty list means the last batch is undone.
            if (notScoringToScoringUcImgPanelList.Count == 0)
            {
                NotScoringToScoring();
            }
            else
            {
                ScoringToNotScoring();
            }
            // The reset button's visibility depends on the selected panel's new state, so it is
            // refreshed after either branch.
            visibilityNotScoring();
        }

        /// <summary>
        /// 正解or不正解にしたい未採点ボタン押下時
        /// </summary>
        private void NotScoringToScoring()
        {
            // The mode comes from the RightClickScoring user setting, default "2". It is kept in
            // iAllCircleMode because ScoringToNotScoring later needs the same mode to recognise
            // the scores it set. A non-numeric value makes Int32.Parse throw.
            iAllCircleMode = Int32.Parse(ConfigControler.GetUserConfigValue("RightClickScoring", "2"));
            // For the all-incorrect mode this is 0; otherwise it is the full Allotment, so every
            // blank non-group cell gets the same score.
            var allotment = GetScore(iAllCircleMode);
            //未採点になったかどうかリスト作成
            notScoringToScoringUcImgPanelList = new List<UcImagePanel>();
            // Every panel is visited, including ones hidden by a filter, which is why
            // checkAllScoringPannelVisible warns about hidden blank cells.
            foreach (UcImagePanel ucImagePanel in ucImagePanelContainer.ImagePanels)
            {

                // A cell counts as unscored only when its symbol text is empty; cells already
                // marked are left untouched and are not added to the undo list.
                if (ucImagePanel.getSymbolValueStr() == "")//空欄の時
                {
                    if (IsGroup) //グループ問題の時
                    {
                        // For group questions, setScoringData works on the selected panel, so each
                        // blank panel is selected first and its score is then read again through
                        // GetScore.
                        ucImagePanelContainer.SelectedImagePanel = ucImagePanel;    //選択させないと、さっき押した不正解がボタン押下時の解答欄に適用されない
                        setScoringData();
                        ucImagePanel.Score = GetScore(iAllCircleMode);
                    }
                    else
                    {
                        ucImagePanel.Score = allotment;
                    }
                    // Confirming the panel is what commits the new score to the container; it is
                    // followed by the per-type update of scoreStringDict.
                    ucImagePanelContainer.ComfirmNotScoringToScoringPanel(ucImagePanel);


                    switch (scoringType)
                    {
                        // Judged and full-match types store the score as a symbol string built
                        // from Allotment, for example the correct symbol for a full mark and the
                        // incorrect symbol for 0.
                        case ScoringTypeEnum.judgeByUser://●型
                        case ScoringTypeEnum.PluralMarkMatchFull:
                            //全角丸ボタン押下時
                            scoreStringDict[ucImagePanel] = DigitalScoringIF.CreateScoreToCellValue(ucImagePanel.Score, Allotment, symbolCorrect, symbolPartial, symbolIncorrect);
                            break;
                        case ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                            //全角丸ボタン押下時
                            scoreStringDict[ucImagePanel] = DigitalScoringIF.CreateScoreToCellValue(ucImagePanel.Score, Allotment, symbolCorrect, symbolPartial, symbolIncorrect);

                            // Panels are laid out GroupDrs.Length per sheet, so integer division
                            // gives the sheet's group. Example: 3 fields per group and panel index
                            // 7 give groupCount 2.
                            int groupCount = ucImagePanelContainer.ImagePanels.IndexOf(ucImagePanel) / GroupDrs.Length;
                            // The sheet order number comes from sourceDataTable offset by two
                            // rows, so group 2 reads row 4; the table's row layout must keep that
                            // offset.
                            int sheetNo = Convert.ToInt32(sourceDataTable.Rows[groupCount + 2]["sheetOrderNumber"]);
                            List<string> strList = new List<string>();
                            UcImagePanel ucDropPanel = null;
                            int n = 1;  //解答用答案欄変数
                            // This loop depends on scoreStringDict's key order matching the panel
                            // order. With n counting from 1, group 2 of size 3 collects n = 7 to
                            // 9, which are the 7th to 9th keys.
                            foreach (var ucPanel in scoreStringDict.Keys)
                            {
                                // The first key in the group's range becomes ucDropPanel, the
                                // panel that carries the combined score for the whole group.
                                if (groupCount * GroupDrs.Length < n && n <= groupCount * GroupDrs.Length + GroupDrs.Length)
                                {
                                    if (strList.Count == 0)
                                    {
                                        ucDropPanel = ucPanel;
                                    }
                                    strList.Add(scoreStringDict[ucPanel]);
                                }
                                n++;
                            }

                            // The combined score is computed from the symbol strings of all fields
                            // of that sheet's group together, not from this one panel alone.
                            var score = commonConfirmerIF.getScore(sourceDataTable, sheetNo, questionName, strList);
                            // Scoring overwrites the drop panel's symbol, so the symbol is saved
                            // first and written back afterwards, keeping the per-field mark while
                            // the score holds the group result.
                            var sym = ucDropPanel.getSymbolValueStr();
                            ucImagePanelContainer.Scoring(score, ucDropPanel);
                            ucDropPanel.setSymbolValue(sym);
                            break;
                        case ScoringTypeEnum.pointAddition:
                            // Point-addition panels must already have a key in scoreStringDict;
                            // the existing cell string is rewritten by the scoring-criteria table
                            // rather than replaced.
                            var cell = scoreStringDict[ucImagePanel];
                            // The correct and incorrect branches pass the partial and incorrect
                            // symbols in different argument orders, matching what each
                            // ScoringCriteriaIF method expects.
                            if (iAllCircleMode == (int)AllCircleMode.AllIncorrect)
                            {
                                scoreStringDict[ucImagePanel] = ScoringCriteriaIF.SetIncorrect(scoringCriteriaTable, cell, scoringType, Allotment, symbolCorrect, symbolIncorrect, symbolPartial);
                            }
                            else
                            {
                                scoreStringDict[ucImagePanel] = ScoringCriteriaIF.SetCorrect(scoringCriteriaTable, cell, scoringType, Allotment, symbolCorrect, symbolPartial, symbolIncorrect);
                            }
                            break;
                    }

                    //リストに追加
                    notScoringToScoringUcImgPanelList.Add(ucImagePanel);
                }
            }

        }

        /// <summary>
        /// 未採点に戻したいボタン押下時
        /// </summary>
        private void ScoringToNotScoring()
        {
            // The mode saved by the last NotScoringToScoring call is reused, so the expected score
            // matches the batch that is being undone.
            var allotment = GetScore(iAllCircleMode);
            foreach (UcImagePanel ucImagePanel in notScoringToScoringUcImgPanelList)
            {
                if (IsGroup) //グループ問題の時
                {
                    SetScoringToNotScoring(ucImagePanel,ucImagePanel.GroupQuestionName);
                }
                else
                {
                    // A non-group cell is reverted only if its score still equals the batch value;
                    // a cell the user rescored by hand after the batch keeps its new score.
                    if (ucImagePanel.Score == allotment)
                    {
                        SetScoringToNotScoring(ucImagePanel, ucImagePanel.ShowGroupQuestionName);
                    }
                }
            }
            // Clearing the list returns the toggle button to "score blanks" mode for its next
            // press.
            ucHandWritingScoring.rbtnAllCircle.IsChecked = false;   //chkを押下したままだと次に入った未採点が不正解になってしまう。
            notScoringToScoringUcImgPanelList = new List<UcImagePanel>();
        }


        /// <summary>
        /// 採点済みの解答欄を未採点に戻す
        /// </summary>
        /// <param name="uc"></param>
        /// <param name="ucQuestionName"></param>
        private void SetScoringToNotScoring(UcImagePanel uc,string ucQuestionName)
        {
            // Score is cleared before the confirm call so that the container commits the unscored
            // state.
            uc.Score = null;
            ucImagePanelContainer.ComfirmScoringToNotScoringPanel(uc);
            switch (scoringType)
            {
                case ScoringTypeEnum.judgeByUser://●型
                case ScoringTypeEnum.PluralMarkMatchFull:
                    //全角丸ボタン押下時
                    scoreStringDict[uc] = "";
                    break;
                case ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                    //全角丸ボタン押下時
                    scoreStringDict[uc] = "";
                    // The group's combined score is recalculated with this field now empty, using
                    // the same index arithmetic and dictionary-order assumption as
                    // NotScoringToScoring.
                    int groupCount = ucImagePanelContainer.ImagePanels.IndexOf(uc) / GroupDrs.Length;
                    int sheetNo = Convert.ToInt32(sourceDataTable.Rows[groupCount + 2]["sheetOrderNumber"]);
                    List<string> strList = new List<string>();
                    UcImagePanel ucDropPanel = null;
                    int n = 1;  //解答用答案欄変数
                    foreach (var ucPanel in scoreStringDict.Keys)
                    {
                        if (groupCount * GroupDrs.Length < n && n <= groupCount * GroupDrs.Length + GroupDrs.Length)
                        {
                            if (strList.Count == 0)
                            {
                                ucDropPanel = ucPanel;
                            }
                            strList.Add(scoreStringDict[ucPanel]);
                        }
                        n++;
                    }

                    var score = commonConfirmerIF.getScore(sourceDataTable, sheetNo, ucQuestionName, strList);
                    var sym = ucDropPanel.getSymbolValueStr();
                    ucImagePanelContainer.Scoring(score, ucDropPanel);
                    ucDropPanel.setSymbolValue(sym);
                    break;
                case ScoringTypeEnum.pointAddition:
                    scoreStringDict[uc] = "";
                    break;
            }

            // The stroke and stamp files are indexed by position in ImageInfoAnswer, found by
            // matching file path; First throws if no entry has that path.
            int index = ImageInfoAnswer.IndexOf(ImageInfoAnswer.Where(image => image.FilePath == uc.ImageInfo.FilePath).AsEnumerable().First());
            // The question name passed on picks which stamp text is removed, so group questions
            // pass the group name.
            setNullStampImage_ScoringToNotScoring(uc, index, ucQuestionName);
        }

        /// <summary>
        /// 未採点時、優先する右クリック採点の必要得点を求める
        /// </summary>
        /// <param name="iRightClickScoring"></param>
        /// <returns></returns>
        private decimal? GetScore(int iRightClickScoring)
        {
            // This local shadows the Allotment property, which is why the else branch needs this.
            // to read the field.
            decimal? Allotment;
            if (iRightClickScoring == (int)AllCircleMode.AllIncorrect)
            {
                Allotment = 0;
            }
            else
            {
                Allotment = this.Allotment;
            }
            return Allotment;
        }

        /// <summary>
        /// 未採点ボタン押下時
        /// </summary>
        private void Not_Scoring()
        {
            UcImagePanel SelectedImagePanel = ucImagePanelContainer.SelectedImagePanel;
            // This resets only the currently selected panel, so SelectedImagePanel is captured
            // before the container changes.
            ucImagePanelContainer.NotScoring();
            ucImagePanelContainer.ComfirmSelectedPanel();
            switch (scoringType)
            {
                case ScoringTypeEnum.judgeByUser://●型
                    //全角丸ボタン押下時
                    scoreStringDict[SelectedImagePanel] = "";
                    break;
                case ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                    //全角丸ボタン押下時
                    scoreStringDict[SelectedImagePanel] = "";
                    // The group sum is recalculated so that resetting one field also lowers the
                    // group score. Unlike the batch path, the drop panel's symbol is not restored
                    // after Scoring.
                    int groupCount = ucImagePanelContainer.ImagePanels.IndexOf(SelectedImagePanel) / GroupDrs.Length;
                    int sheetNo = Convert.ToInt32(sourceDataTable.Rows[groupCount + 2]["sheetOrderNumber"]);
                    List<string> strList = new List<string>();
                    UcImagePanel ucDropPanel = null;
                    int n = 1;  //解答用答案欄変数
                    foreach (var ucPanel in scoreStringDict.Keys)
                    {
                        if (groupCount * GroupDrs.Length < n && n <= groupCount * GroupDrs.Length + GroupDrs.Length)
                        {
                            if (strList.Count == 0)
                            {
                                ucDropPanel = ucPanel;
                            }
                            strList.Add(scoreStringDict[ucPanel]);
                        }
                        n++;
                    }

                    // The form-level questionName is used here, while SetScoringToNotScoring
                    // receives the name from its caller.
                    var score = commonConfirmerIF.getScore(sourceDataTable, sheetNo, questionName, strList);
                    ucImagePanelContainer.Scoring(score, ucDropPanel);
                    break;
                case ScoringTypeEnum.PluralMarkMatchFull:
                case ScoringTypeEnum.pointAddition:
                    scoreStringDict[SelectedImagePanel] = "";
                    break;
            }

            //リストから削除
            notScoringToScoringUcImgPanelList.Remove(SelectedImagePanel);

            // The removal happens before this step, so a later batch undo never touches this
            // panel.
            int index = ImageInfoAnswer.IndexOf(ImageInfoAnswer.Where(x => x.FilePath == SelectedImagePanel.ImageInfo.FilePath).AsEnumerable().First());
            setNullStampImage(SelectedImagePanel, index);   //スタンプはがし
            visibilityNotScoring();
        }

        /// <summary>
        /// 未採点ボタンの表示非表示
        /// </summary>
        private void visibilityNotScoring()
        {
            // With no selected panel there is nothing to show, and the button keeps its current
            // visibility.
            if (ucImagePanelContainer.SelectedImagePanel == null) { return; }
            // Judged-by-user panels count as scored when they have score text. Other types need
            // both a numeric score and a symbol before the reset button is shown.
            if (scoringType == ScoringTypeEnum.judgeByUser)
            {
                if (ucImagePanelContainer.SelectedImagePanel.ScoreStr == null || ucImagePanelContainer.SelectedImagePanel.ScoreStr == "")
                {
                    ucHandWritingScoring.gridNotScorin.Visibility = Visibility.Hidden;
                }
                else
                {
                    ucHandWritingScoring.gridNotScorin.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (ucImagePanelContainer.SelectedImagePanel.Score == null || ucImagePanelContainer.SelectedImagePanel.getSymbolValueStr() == "")
                {
                    ucHandWritingScoring.gridNotScorin.Visibility = Visibility.Hidden;
                }
                else
                {
                    ucHandWritingScoring.gridNotScorin.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// スタンプを削除する
        /// </summary>
        /// <param name="uc">押下したuc</param>
        private void setNullStampImage(UcImagePanel uc,int index)
        {
            try
            {
                InkAndStampCanvas ic = new InkAndStampCanvas();
                // Every path here swaps the .isf extension for .stamp with String.Replace, which
                // replaces each occurrence in the full path; for example, answer1.isf becomes
                // answer1.stamp.
                var path = new DigitalScoring.InkImagePathGetterIF(StrokesFilePaths[index].Replace(".isf", ".stamp"));
                var strokePath = DigitalScoring.InkImagePathGetterIF.GetFilePath(StrokesFilePaths[index]);  //ストロークデータの場所
                if (strokePath != null)
                {
                    // A null result means the stroke file could not be resolved; the null path
                    // then fails File.Exists, and only an existing temp copy is used.
                    strokePath = strokePath.Replace(".isf", ".stamp");
                }
                string tempPath = path.CreateTempFilePath(Path.GetFileName(StrokesFilePaths[index]).Replace(".isf", ".stamp"));
                // The stamp file is copied to a temp path before it is edited, and the copy is
                // skipped when both paths are the same file.
                if (File.Exists(strokePath) && strokePath != tempPath)
                {
                    System.IO.File.Copy(strokePath, tempPath, true);
                }

                //スタンプを読み込みレポートに貼付
                if (File.Exists(tempPath))
                {
                    // replaceStampText reports whether a stamp carried this question's remark; a
                    // false result leaves the stamp file untouched in ResetScoring_StampFile.
                    bool usedRemark = ic.replaceStampText(tempPath, uc.ShowGroupQuestionName);
                    notScoringMode(uc, usedRemark);
                }
            }
            catch (System.Exception)
            {
            }
            // This runs after the try block even when the stamp work failed, because the catch
            // swallows every exception.
            uc.Selected = true;     //これをTrueにしないと解答欄の得点に反映されてしまう？
        }

        private void notScoringMode(UcImagePanel targetImagePanel, bool usedRemark)
        {
            // The selected panel is confirmed first, so its cleared score is committed before the
            // stamp file is rewritten.
            ucImagePanelContainer.ComfirmSelectedPanel();

            // The panel is matched to its answer image by file path, giving the index used into
            // StrokesFilePaths.
            int index = ImageInfoAnswer.IndexOf(ImageInfoAnswer.Where(x => x.FilePath == targetImagePanel.ImageInfo.FilePath).AsEnumerable().First());

            ResetScoring_StampFile(targetImagePanel, index, usedRemark);
        }

        /// <summary>
        /// スタンプ情報の削除処理
        /// </summary>
        /// <param name="targetImagePanel"></param>
        /// <param name="index"></param>
        /// <param name="usedRemark"></param>
        private void ResetScoring_StampFile(UcImagePanel targetImagePanel, int index, bool usedRemark)
        {
            // The stamp file is rewritten only when it exists and the remark was actually found.
            // An unstamped cell therefore causes no file write.
            var stampfile = DigitalScoring.InkImagePathGetterIF.GetFilePath(StrokesFilePaths[index].Replace(".isf", ".stamp"));
            if (File.Exists(stampfile) && usedRemark)
            {
                //スタンプファイル上書き
                var safetyName = Normalization.ToSafetyName(targetImagePanel.ShowGroupQuestionName);
                var stampFilePath = DigitalScoring.InkImagePathGetterIF.GetFilePath(StrokesFilePaths[index].Replace(".isf", ".stamp"));
                List<StampItem> stampItemList = new List<StampItem>();
                // TextStampLoad returns the list it fills, and the result is assigned back to
                // stampItemList.
                stampItemList = TextStampLoad(stampFilePath, stampItemList);

                // Only the first item whose Remark matches is removed, so a cell stamped twice
                // keeps one stamp per reset.
                foreach (StampItem s in stampItemList)
                {
                    if (s.Remark == targetImagePanel.ShowGroupQuestionName)
                    {
                        stampItemList.Remove(s);
                        // Breaking out right after Remove is required, because continuing a
                        // foreach over a list that was just changed throws
                        // InvalidOperationException.
                        break;
                    }
                }

                //stampItemsListの順番とucImagePanelの順番は基本的に一致しているはずなので使ってる
                var n = ucImagePanelContainer.ImagePanels.IndexOf(targetImagePanel);
                // The stamp is saved under the panel's position in the container and a file-safe
                // version of the question name.
                this.saveStamp(index, stampItemList, safetyName, n);
            }
        }


        /// <summary>
        /// スタンプ情報の削除処理
        /// </summary>
        /// <param name="targetImagePanel"></param>
        /// <param name="index"></param>
        /// <param name="usedRemark"></param>
        private void notScoringMode(UcImagePanel targetImagePanel, int index, bool usedRemark)
        {
            // The criteria table is copied so that the helper form cannot change this window's
            // table.
            System.Data.DataTable data_scoringCriteria = this.scoringCriteriaTable == null ? null : this.scoringCriteriaTable.Copy();
            var stampfile = DigitalScoring.InkImagePathGetterIF.GetFilePath(StrokesFilePaths[index].Replace(".isf", ".stamp"));
            // Group questions are reset through GoGroupScoringMode. Other questions go through a
            // hidden single-answer form that recomputes the score string.
            if (this.IsGroup)
            {
                if (targetImagePanel != null && File.Exists(stampfile) && usedRemark)
                {
                    // After the group reset, the stamp overlay image for this panel is reloaded
                    // from the regenerated png.
                    GoGroupScoringMode(targetImagePanel, true, -1, true);

                    if (index < StrokesFilePaths.Count)
                    {
                        int n = ucImagePanelContainer.ImagePanels.IndexOf(targetImagePanel);
                        //解答欄用
                        var safetyName = Normalization.ToSafetyName(targetImagePanel.GroupQuestionName);
                        // The overlay png sits beside the stroke file and is named from the stroke
                        // name, the safe question name and _stamp.png.
                        var filePath1 = StrokesFilePaths[index].Replace(".isf", "_" + safetyName + "_stamp.png");
                        filePath1 = DigitalScoring.InkImagePathGetterIF.GetFilePath(filePath1);
                        if (!string.IsNullOrEmpty(filePath1))
                        {
                            // stampImageList is indexed by panel position. A missing overlay is
                            // created and added to the panel, and an existing one just gets a new
                            // source.
                            var img = stampImageList[n];
                            if (img == null)
                            {
                                var imageSource = ImageControler.GetImageSouceNotLock(filePath1);
                                Image image;
                                targetImagePanel.AddChildElement(imageSource, out image);
                                stampImageList[n] = image;
                            }
                            else
                            {
                                var bmpimage = ImageControler.GetImageSouceNotLock(filePath1);
                                img.Source = bmpimage;
                            }
                        }
                    }
                }
            }
            else
            {
                // Nothing is recalculated unless a stamp file exists and one of its stamps carried
                // this question's remark.
                if (File.Exists(stampfile) && usedRemark)
                {
                    // The helper form gets one answer rectangle wrapped in a nested list, plus
                    // this window's symbols, scoring type, correct-answer image and criteria copy.
                    FormHandWritingScoring_GroupOneAnswer frm
                        = new FormHandWritingScoring_GroupOneAnswer(
                            this.symbolCorrect, this.symbolPartial, this.symbolIncorrect, this.scoringType, ImageInfoCorrectAnswer, 0, new List<IList<Rect>> { new List<Rect> { this.partRects[index] } }, isVerticallyLong, targetImagePanel, data_scoringCriteria, new List<string> { this.questionName });

                    try
                    {
                        frm.UseNextAndPrevButton = true;
                        frm.Allotment = this.Allotment;
                        frm.AllotmentPartial = this.AllotmentPartial;
                        frm.ImageInfoCorrectAnswer = ImageInfoCorrectAnswer;

                        // Secret rectangles are optional; when secretPartRects is null, the answer
                        // image is built without any.
                        IList<Rect> secretRects = null;
                        if (secretPartRects != null)
                        {
                            secretRects = secretPartRects[index];
                        }
                        int imageWidth, imageHeight;
                        float horizontalResolution, verticalResolution;
                        // Resolution is read from the answer file itself, so the rebuilt
                        // SheetImageInfo matches the real image DPI.
                        ImageControler.GetImageProperty(this.ImageFilePathAnswer[index], out imageWidth, out imageHeight, out horizontalResolution, out verticalResolution);
                        frm.ImageInfoAnswer = new SheetImageInfo(this.ImageFilePathAnswer[index],
                                                             targetImagePanel.ImageInfo.MonoImageFilePath,
                                                                    this.partRects[index],
                                                                    horizontalResolution,
                                                                    verticalResolution,
                                                                    SheetImageInfo.Type.Type1,
                                                                    questionName,
                                                                    targetImagePanel.ImageInfo.IsUsedMonoImage,
                                                                    targetImagePanel.ImageInfo.IsLight, 0,
                            secretRects, 0, null, 0);

                        // The form starts from the current score string, and notScoring tells it
                        // to produce the reset state.
                        frm.ScoreStr = this.scoreStringDict[targetImagePanel];
                        frm.questionName = this.questionName;
                        frm.StrokesFilePath = this.StrokesFilePaths[index];
                        frm.PartRect = this.partRects[index];
                        frm.rotateAngle = this.rotateAngle;
                        frm.notScoring = true;

                        // The form is shown minimized, outside the taskbar and without taking
                        // focus, and then hidden at once, so its show-time processing runs without
                        // a visible window.
                        frm.ShowInTaskbar = false;
                        frm.ShowActivated = false; //追加2013/5/15
                        frm.WindowState = WindowState.Minimized;
                        frm.Show();
                        frm.Hide();
                        frm.WindowState = WindowState.Normal;
                        // The updated score string is read back from the form and converted into a
                        // numeric Score.
                        scoreStringDict[targetImagePanel] = frm.ScoreStr;
                        // Only judged, full-match and point-addition types are converted here; for
                        // other types Score keeps its earlier value.
                        switch (scoringType)
                        {
                            case ScoringTypeEnum.judgeByUser://●型
                            case ScoringTypeEnum.PluralMarkMatchFull:
                                targetImagePanel.Score = DigitalScoringIF.CreateCellValueToScore(scoreStringDict[targetImagePanel], Allotment, symbolCorrect, symbolPartial, symbolIncorrect);
                                break;
                            case ScoringTypeEnum.pointAddition:
                                targetImagePanel.Score = DigiRakuIF.ScoringCriteriaIF.GetScoreFromScoreString(scoreStringDict[targetImagePanel], scoringCriteriaTable, Allotment, scoringType);
                                break;
                        }
                    }
                    finally
                    {
                        // Closing in finally releases the helper form even if the recalculation
                        // threw, and the overlay is still refreshed.
                        frm.Close();

                        // The bounds check guards the StrokesFilePaths access before the overlay
                        // path is built.
                        if (index < StrokesFilePaths.Count)
                        {
                            int n = ucImagePanelContainer.ImagePanels.IndexOf(targetImagePanel);
                            //解答欄用
                            var safetyName = Normalization.ToSafetyName(questionName);
                            var filePath1 = StrokesFilePaths[index].Replace(".isf", "_" + safetyName + "_stamp.png");
                            filePath1 = DigitalScoring.InkImagePathGetterIF.GetFilePath(filePath1);
                            if (!string.IsNullOrEmpty(filePath1))
                            {
                                var img = stampImageList[n];
                                if (img == null)
                                {
                                    var imageSource = ImageControler.GetImageSouceNotLock(filePath1);
                                    Image image;
                                    targetImagePanel.AddChildElement(imageSource, out image);
                                    stampImageList[index] = image;
                                }
                                else
                                {
                                    var bmpimage = ImageControler.GetImageSouceNotLock(filePath1);
                                    img.Source = bmpimage;
                                }
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// スタンプを削除する(ScoringtoNotScored)
        /// </summary>
        /// <param name="uc">押下したuc</param>
        private void setNullStampImage_ScoringToNotScoring(UcImagePanel uc, int index, string ucQuestionName)
        {
            try
            {
                InkAndStampCanvas ic = new InkAndStampCanvas();
                // This variant does not copy the stamp file to the temp path first; it only
                // proceeds when a temp copy already exists.
                var path = new DigitalScoring.InkImagePathGetterIF(StrokesFilePaths[index].Replace(".isf", ".stamp"));
                var strokePath = DigitalScoring.InkImagePathGetterIF.GetFilePath(StrokesFilePaths[index]);  //ストロークデータの場所
                // A stroke path that cannot be resolved skips the whole stamp cleanup, and the
                // cell keeps only its cleared score.
                if (strokePath != null)
                {
                    strokePath = strokePath.Replace(".isf", ".stamp");
                    string tempPath = path.CreateTempFilePath(Path.GetFileName(StrokesFilePaths[index]).Replace(".isf", ".stamp"));

                    //スタンプを読み込みレポートに貼付
                    if (File.Exists(tempPath))
                    {
                        // The caller's question name is used, so group cells match stamps by their
                        // group question name.
                        bool usedRemark = ic.replaceStampText(tempPath, ucQuestionName);
                        notScoringMode_ScoringToNotScoring(uc, index, usedRemark);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// スタンプ情報の削除処理(ScoringtoNotScored)
        /// </summary>
        /// <param name="targetImagePanel"></param>
        /// <param name="index"></param>
        /// <param name="usedRemark"></param>
        private void notScoringMode_ScoringToNotScoring(UcImagePanel targetImagePanel, int index, bool usedRemark)
        {
            // The selected panel is confirmed before the stamp file is rewritten, the same order
            // notScoringMode uses.
            ucImagePanelContainer.ComfirmSelectedPanel();

            //スタンプファイル削除
            ResetScoring_StampFile(targetImagePanel, index, usedRemark);
        }

        /// <summary>
        /// 画像作成用の任意
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ucImagePanelContainer_ScrollChanged(object sender, EventArgs e)
        {
            try
            {
                // Scrolling only marks that images are needed. Many scroll events collapse into
                // one flag, and StartImageCreateTask does the actual work later.
                this._needCreateImage = true;
            }
            catch (Exception ex)
            {
                var logDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (logDir == null || Directory.Exists(logDir) == false)
                {
                    logDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logDir = Path.Combine(logDir, "Log");
                OutputException.OutputExceptionFile(ex, logDir, true);

                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());
                this.Close();

            }
        }

        /// <summary>
        /// 画像分割採点ボタンがクリックされたかチェックする
        /// </summary>
        /// <returns></returns>
        private bool checkPannelVisible()
        {
            // This guard warns the user and returns false, so callers can stop without showing
            // their own message.
            if (ucImagePanelContainer.SelectedImagePanel == null)
            {
                MessageBox.Show("対象を選択してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // Hidden and Collapsed panels are treated like no selection, because the user cannot
            // see what would change.
            switch (ucImagePanelContainer.SelectedImagePanel.Visibility)
            {
                case Visibility.Visible:
                    return true;
                case Visibility.Hidden:
                case Visibility.Collapsed:
                    MessageBox.Show("対象を選択してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
            }
            // This fallback return is reached only for a Visibility value other than the three
            // listed.
            return true;
        }

        /// <summary>
        /// 表示されていない採点欄がないかチェック
        /// </summary>
        /// <returns>bool</returns>
        private bool checkAllScoringPannelVisible()
        {
            // マルバツOで表示されていない未採点欄がないかチェックする
            foreach (UcImagePanel ucImagePanel in ucImagePanelContainer.ImagePanels)
            {
                // パネルが表示されていない場合、まとめて採点がoff、notScoringToScoringUcImgPanelListが0件でないと不正解にしてしまう
                if (!ucImagePanel.IsVisible)
                {
                    // A hidden cell counts as unscored when its score is null or its symbol text
                    // is empty.
                    if (ucImagePanel.Score == null || ucImagePanel.getSymbolValueStr() == "")
                    {
                        // The label text shows which batch action the next press will do; a "score
                        // as correct" or "score as incorrect" label with an empty list means the
                        // batch would also score this hidden cell.
                        if (ucHandWritingScoring.lblAllCircle.Text.Contains("【正解にする】") || ucHandWritingScoring.lblAllCircle.Text.Contains("【不正解にする】"))
                        {
                            if (notScoringToScoringUcImgPanelList.Count == 0)
                            {
                                MessageBox.Show("表示されていない未採点欄が存在します。\r\nフィルタを確認してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                    }
                    // パネルが表示されていない場合、まとめて採点がonの時、notScoringToScoringUcImgPanelListが1件以上残っていると
                    // 元に戻したくても、表示されていない採点欄は戻してくれないので、注意を促す
                    if (ucImagePanel.Score != null || ucImagePanel.getSymbolValueStr() != "")
                    {
                        // A "revert" label means a batch is pending; a hidden cell that the batch
                        // scored raises the warning.
                        if (ucHandWritingScoring.lblAllCircle.Text.Contains("【戻す】"))
                        {
                            // The warning is limited to hidden cells that the pending batch
                            // actually scored; cells scored by hand are ignored.
                            if (notScoringToScoringUcImgPanelList.Count > 0 && notScoringToScoringUcImgPanelList.Contains(ucImagePanel))
                            {
                                MessageBox.Show("表示されていない採点欄が存在します。\r\n未採点に戻すことはできません。\r\nフィルタを確認してください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                    }
                }
            }
            // True means no hidden cell is affected by the pending batch action, or no cell is
            // hidden.
            return true;
        }

        private void UcHandWriting_CheckedVisibleAnswer(object sender, RoutedEventArgs e)
        {
            // Without a visible selected panel, the IsCheckedVisible flag is reset to false, so
            // the answer-display option does not stay on for a panel that is not shown.
            if (!checkPannelVisible())
            {
                UcHandWritingScoring_OXTriangle.IsCheckedVisible = false;
                return;
            }
            UcHandWritingScoring_OXTriangle.IsCheckedVisible = true;
        }

    }
}
