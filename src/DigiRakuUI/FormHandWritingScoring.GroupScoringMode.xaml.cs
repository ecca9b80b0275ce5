/*
 * Drives the grouped scoring flow of the handwriting scoring window, plus its auto-save, zoom,
 * bulk-confirm and display toggles. GoGroupScoringMode finds the run of panels that holds one
 * sheet's answers to every grouped question. It fills a FormHandWritingScoring_GroupOneAnswer
 * dialog with per-question image infos, score strings and settings, shows it, and writes the
 * results back into scoreStringDict, panel scores, ink and stamp overlays and monochrome flags.
 * The dialog's prev/next result makes the loop reopen it for a neighbouring visible group, using
 * checkVisibleGroupQuestion. The shared fields symbolCorrect, symbolPartial, symbolIncorrect and
 * scoringType are overwritten question by question, and setScoringText and startAutoSave read
 * them.
 */
using DigiRakuIF;
using DigitalScoring;
using Definition;
using Definition.QuestionSetting;
using Core;
using Core.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Data;
using CommonConfirmerIF;

namespace DigiRakuUI
{
    public partial class FormHandWritingScoring : Window
    {
        /// <summary>
        /// グループ化して複数問をまとめて表示して採点する
        /// </summary>
        /// <param name="targetImagePanel">表示するUcImagePanel</param>
        /// <param name="isMatomete">全問をまとめて採点か</param>
        /// <param name="dataKakuninSelectedColumnIndex">対象問番号</param>
        public void GoGroupScoringMode(UcImagePanel targetImagePanel, bool isMatomete, int dataKakuninSelectedColumnIndex = -1, bool notScoring = false)
        {
            // nextAction begins as none, so the do-while below runs a single pass unless an
            // accepted dialog returns prev or next. Each pass opens the dialog for one sheet's
            // group of panels.
            var nextAction = FormHandWritingScoring_GroupOneAnswer.NextActionEnum.none;

            // groupCount is the number of grouped questions times the number of sheets in the
            // first question's list, which is the total panel count. For example, 3 questions and
            // 40 sheets give 120. The next branch uses it as the upper bound.
            int groupCount = GroupImageFilePathAnswer.Count * GroupImageFilePathAnswer[0].Count;

            do
            {

                symbolCorrect = GroupSymbolCorrect[0];
                symbolIncorrect = GroupSymbolIncorrect[0];
                symbolPartial = GroupSymbolPartial[0];
                scoringType = GroupScoringType[0];

                string filePath = "";
                // panelGroupIndex is the sheet index. It is the position in ImageInfoAnswer of the
                // entry whose file path equals the target panel's image path.
                int panelGroupIndex = ImageInfoAnswer.IndexOf(ImageInfoAnswer.AsEnumerable().Where(img => img.FilePath == targetImagePanel.ImageInfo.FilePath).FirstOrDefault());
                // Panels are laid out sheet by sheet, and each sheet takes GroupQuestionName.Count
                // consecutive panels. With 3 questions, sheet 2 covers panels 6 to 8, so
                // StartGroupCnt is 6 and EndGroupCnt is the exclusive bound 9.
                int StartGroupCnt = panelGroupIndex * GroupQuestionName.Count;
                int EndGroupCnt = StartGroupCnt + GroupQuestionName.Count;
                List<UcImagePanel> targetImagePanelGroup = ucImagePanelContainer.GetGroupUcImagePanelList(StartGroupCnt, EndGroupCnt, panelGroupIndex);

                //スタックパネルに格納されているパネルのインデックスを特定
                int selectedIndex = 0;

                // In all-at-once mode the focused question is the clicked panel's position inside
                // its group. Otherwise the caller supplies the question column index.
                if (isMatomete)
                {
                    selectedIndex = targetImagePanelGroup.IndexOf(targetImagePanel);
                }
                else
                {
                    selectedIndex = dataKakuninSelectedColumnIndex;
                }

                ucImagePanelContainer.ConfirmSlectedGroupPnael(targetImagePanelGroup);
                DataTable scoringCriteriaTableCopy = scoringCriteriaTable == null ? null : scoringCriteriaTable.Copy();

                // Every question of a sheet is cut from the same sheet image file. Grouped data
                // takes the path from the first question's list at the sheet index.
                if (IsGroup)
                {
                    filePath = GroupImageFilePathAnswer[0][panelGroupIndex];
                }
                else
                {
                    filePath = ImageFilePathAnswer[panelGroupIndex];
                }
                int imageWidth, imageHeight;
                float resolutionX, resolutionY;
                // The resolution read here goes into every SheetImageInfo built below. The width
                // and height are not used later in this method.
                ImageControler.GetImageProperty(filePath, out imageWidth, out imageHeight, out resolutionX, out resolutionY);
                int GroupcountNum = GroupQuestionName.Count;

                // From here on, targetImagePanel is the group's first panel. That panel receives
                // question 0's score string, monochrome flag and navigation checks, whichever
                // panel was clicked.
                targetImagePanel = targetImagePanelGroup[0];

                //まとめて一問モードで開いた採点JudgedScoreWindowにグループ情報を渡す
                FormHandWritingScoring_GroupOneAnswer FOGR = new FormHandWritingScoring_GroupOneAnswer(symbolCorrect, symbolPartial, symbolIncorrect, scoringType, ImageInfoCorrectAnswer, GroupcountNum, GroupPartRects, isVerticallyLong, targetImagePanel, scoringCriteriaTableCopy, GroupQuestionName);

                try
                {
                    // The flag is only pushed to the dialog when true, so the dialog's own default
                    // is kept in scoring mode.
                    if (notScoring)
                    {
                        FOGR.notScoring = notScoring;
                    }
                    partRects = GroupPartRects[0];

                    // Only all-at-once mode gives the dialog an owner and prev/next buttons. In
                    // the single-question case the dialog cannot ask this loop to move on by
                    // itself.
                    if (isMatomete)
                    {
                        FOGR.Owner = this;
                        FOGR.UseNextAndPrevButton = true;
                    }
                    else
                    {
                        FOGR.UseNextAndPrevButton = false;
                    }

                    FOGR.Allotment = GroupAllotment[0];
                    FOGR.AllotmentPartial = AllotmentPartial;
                    FOGR.IsGroupOneAnswer = false;
                    FOGR.ShowGroupQuestionName = GroupQuestionName[0];
                    FOGR.tbxQuestionAnswerName.Text = GroupQuestionName[0];

                    // Correct-answer images are assigned only when scoring. In notScoring mode the
                    // dialog runs without them.
                    if (!notScoring)
                    {
                        FOGR.ImageInfoCorrectAnswer = GroupImageInfoCorrectAnswer[0];
                    }

                    FOGR.tbxGroupQuestionInfo.Text += setScoringText(0);
                    FOGR.tbxGroupQuestionInfo.ToolTip = FOGR.tbxGroupQuestionInfo.Text;

                    FOGR.GroupPartIndex = panelGroupIndex;

                    FOGR.GroupScoringCriteriaTable = GroupScoringCriteriaTable;

                    FOGR.GroupSymbolCorrect = GroupSymbolCorrect;
                    FOGR.GroupSymbolPartial = GroupSymbolPartial;
                    FOGR.GroupSymbolIncorrect = GroupSymbolIncorrect;
                    FOGR.GroupScoringType = GroupScoringType;
                    FOGR.GroupAllotment = GroupAllotment;
                    FOGR.GroupAllotmentPartial = InputScoreList;
                    FOGR.InputScoreList = InputScoreList;

                    FOGR.GroupDrs = GroupDrs;
                    FOGR.InkCanvas1.isGroup = true;
                    // Tells the dialog which question of the group to start on, taken from
                    // selectedIndex above.
                    FOGR.DoubleClickGroupIndex = selectedIndex;

                    IList<Rect> monoPartRects = null;
                    FOGR.sourceDataTable = sourceDataTable;
                    FOGR.commonConfirmerIF = commonConfirmerIF;

                    // secretPartRects is optional. When it is present, the sheet's entry goes into
                    // every SheetImageInfo below; otherwise those infos get null.
                    if (secretPartRects != null)
                    {
                        monoPartRects = secretPartRects[panelGroupIndex];
                    }
                    List<decimal?> groupScoreList = new List<decimal?>();

                    // The loop starts at 1 because question 0 is configured after it. Question
                    // GroupCount uses the dialog's extra-question slot GroupCount - 1, so question
                    // 1 goes to slot 0.
                    for (int GroupCount = 1; GroupCount < GroupImageInfoCorrectAnswer.Count; GroupCount++)
                    {
                        FOGR.panelCnt = GroupCount - 1;
                        FOGR.IsGroupOneAnswer = false;
                        FOGR.GroupTbxQuestionNameList[GroupCount - 1].Text = GroupQuestionName[GroupCount];
                        FOGR.ShowGroupQuestionName = GroupQuestionName[GroupCount];

                        if (!notScoring)
                        {
                            FOGR.GroupImageInfoCorrectAnswer = GroupImageInfoCorrectAnswer[GroupCount];
                        }

                        // Each question's answer info uses the same sheet file with that
                        // question's rectangle for this sheet,
                        // GroupPartRects[GroupCount][panelGroupIndex].
                        FOGR.GroupImageInfoAnswer = new SheetImageInfo(filePath, targetImagePanel.ImageInfo.MonoImageFilePath, GroupPartRects[GroupCount][panelGroupIndex], resolutionX, resolutionY, SheetImageInfo.Type.Type1, GroupQuestionName[GroupCount], targetImagePanel.ImageInfo.IsUsedMonoImage, targetImagePanel.ImageInfo.IsLight, 0, monoPartRects, targetImagePanel.ImageInfo.ExtensionArea_mm, null, 0);
                        FOGR.GroupImageInfoAnswerList.Add(FOGR.GroupImageInfoAnswer);

                        // targetImagePanelGroup[GroupCount] is this sheet's panel for the
                        // question. Every group panel must already have a scoreStringDict entry,
                        // or the dictionary indexer throws.
                        FOGR.GroupScoreStrs[GroupCount] = scoreStringDict[targetImagePanelGroup[GroupCount]];

                        symbolCorrect = GroupSymbolCorrect[GroupCount];
                        symbolPartial = GroupSymbolPartial[GroupCount];
                        symbolIncorrect = GroupSymbolIncorrect[GroupCount];

                        FOGR.GroupInkCanvas[GroupCount].isGroup = true;

                        // Turns the stored score string into a numeric score, using the question's
                        // allotment and the symbols set just above.
                        groupScoreList.Add(DigitalScoringIF.CreateCellValueToScore(FOGR.GroupScoreStrs[GroupCount], GroupAllotment[GroupCount], symbolCorrect, symbolPartial, symbolIncorrect));

                        // scoringType is switched before setScoringText so that each header line
                        // reflects that question's scoring type.
                        scoringType = GroupScoringType[GroupCount];

                        FOGR.tbxGroupQuestionInfo.Text += setScoringText(GroupCount);
                        FOGR.tbxGroupQuestionInfo.ToolTip = FOGR.tbxGroupQuestionInfo.Text;
                    }

                    // Question 0's info is built from partRects, the first question's rectangles,
                    // and carries questionName rather than a group question name.
                    FOGR.ImageInfoAnswer = new SheetImageInfo(filePath, targetImagePanel.ImageInfo.MonoImageFilePath, partRects[panelGroupIndex], resolutionX, resolutionY, SheetImageInfo.Type.Type1, questionName, targetImagePanel.ImageInfo.IsUsedMonoImage, targetImagePanel.ImageInfo.IsLight, 0, monoPartRects, targetImagePanel.ImageInfo.ExtensionArea_mm, null, 0);
                    FOGR.GroupImageInfoAnswerList.Insert(0, FOGR.ImageInfoAnswer);

                    FOGR.ScoreStr = scoreStringDict[targetImagePanel];

                    FOGR.GroupScoreStrs[0] = FOGR.ScoreStr;

                    FOGR.questionName = questionName;
                    // The dialog gets this sheet's strokes file plus a list copy of every sheet's
                    // strokes paths.
                    FOGR.StrokesFilePath = StrokesFilePaths[panelGroupIndex];
                    FOGR.GroupStrokesFilePath = StrokesFilePaths.ToList();
                    FOGR.PartRect = partRects[panelGroupIndex];
                    FOGR.rotateAngle = rotateAngle;

                    // Question 0's numeric score goes to the front of groupScoreList, completing
                    // the question-ordered array handed to the dialog.
                    groupScoreList.Insert(0, DigitalScoringIF.CreateCellValueToScore(FOGR.ScoreStr, GroupAllotment[0], symbolCorrect, symbolPartial, symbolIncorrect));

                    FOGR.GroupScore = groupScoreList.ToArray();

                    var r = default(bool?);

                    // Scoring mode shows the dialog modally. notScoring mode shows and hides it at
                    // once instead, and treats the outcome as accepted so its values are still
                    // copied back.
                    if (!FOGR.isClosed && !notScoring)
                    {
                        r = FOGR.ShowDialog();
                    }
                    else if (!FOGR.isClosed && notScoring)
                    {
                        FOGR.Show();
                        FOGR.Hide();
                        r = true;
                    }

                    // Results are copied back only when the dialog returns true, or on the forced
                    // acceptance in notScoring mode.
                    if (r.HasValue && r.Value)
                    {
                        GroupScoreStrs = FOGR.GroupScoreStrs;
                        GroupScore = FOGR.GroupScore;
                        nextAction = FOGR.NextAction;

                        // Each non-null score string is stored in scoreStringDict, and the panel's
                        // score is recomputed according to that question's scoring type. Null
                        // entries leave the panel as it was. Scoring types without a case here
                        // update only the dictionary.
                        for (int i = 0; i < FOGR.GroupScoreStrs.Count(); i++)
                        {

                            if (FOGR.GroupScoreStrs[i] != null)
                            {

                                scoreStringDict[targetImagePanelGroup[i]] = FOGR.GroupScoreStrs[i];

                                switch (GroupScoringType[i])
                                {
                                    case QuestionSettingEntity.ScoringTypeEnum.normal:

                                        targetImagePanelGroup[i].Score = DigitalScoringIF.CreateCellValueToScore(scoreStringDict[targetImagePanelGroup[i]], GroupAllotment[i], GroupSymbolCorrect[i], GroupSymbolPartial[i], GroupSymbolIncorrect[i]);

                                        break;

                                    case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                                        // For a plural-mark-choice group, the first panel's score
                                        // comes from commonConfirmerIF.getScore over all of the
                                        // group's score strings. The other panels are scored cell
                                        // by cell.
                                        if (i == 0)
                                        {
                                            // Dividing the first panel's container index by
                                            // GroupDrs.Length gives the sheet index. With 3 panels
                                            // per sheet, panel 6 is sheet 2, and the +2 offset
                                            // then reads row 4 of sourceDataTable.
                                            int commonValueIndex = ucImagePanelContainer.ImagePanels.IndexOf(targetImagePanel) / GroupDrs.Length;

                                            int sheetOrderNumber = Convert.ToInt32(sourceDataTable.Rows[commonValueIndex + 2]["sheetOrderNumber"]);

                                            string inputScoreStr = FOGR.GroupScoreStrs[i];

                                            targetImagePanelGroup[i].Score = commonConfirmerIF.getScore(sourceDataTable, sheetOrderNumber, questionName, FOGR.GroupScoreStrs.ToList());
                                            // The panel shows the raw input string as its symbol,
                                            // while Score holds the value computed across the
                                            // whole group.
                                            targetImagePanelGroup[i].setSymbolValue(inputScoreStr);
                                        }
                                        else
                                        {
                                            targetImagePanelGroup[i].Score = DigitalScoringIF.CreateCellValueToScore(scoreStringDict[targetImagePanelGroup[i]], GroupAllotment[i], GroupSymbolCorrect[i], GroupSymbolPartial[i], GroupSymbolIncorrect[i]);
                                        }

                                        break;

                                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                                    case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:

                                        targetImagePanelGroup[i].Score = DigitalScoringIF.CreateCellValueToScore(scoreStringDict[targetImagePanelGroup[i]], GroupAllotment[i], GroupSymbolCorrect[i], GroupSymbolPartial[i], GroupSymbolIncorrect[i]);

                                        break;

                                    case QuestionSettingEntity.ScoringTypeEnum.pointAddition:

                                        // Point-addition questions are scored against their own
                                        // criteria table rather than the mark symbols.
                                        targetImagePanelGroup[i].Score = ScoringCriteriaIF.GetScoreFromScoreString(scoreStringDict[targetImagePanelGroup[i]], GroupScoringCriteriaTable[i], GroupAllotment[i], GroupScoringType[i]);

                                        break;
                                }
                            }
                        }


                        // Overlays are refreshed only when the sheet index has a strokes file.
                        // Each question's ink and stamp PNGs sit next to that .isf file.
                        if (panelGroupIndex < StrokesFilePaths.Count())
                        {
                            //部分ファイルを上書き

                            for (int panelIndex = 0; panelIndex < targetImagePanelGroup.Count(); panelIndex++)
                            {
                                // Uses the same sheet-major layout as StartGroupCnt. With sheet 2,
                                // 3 questions and question 1, imageIndex is 2*3+1 = 7.
                                int imageIndex = panelGroupIndex * targetImagePanelGroup.Count + panelIndex;
                                string fileQuestionName = Normalization.ToSafetyName(GroupQuestionName[panelIndex]);
                                // The ink image name is the strokes path with ".isf" replaced by
                                // "_" plus the safe question name plus ".png". For example,
                                // "a.isf" with safe name "Q1" becomes "a_Q1.png".
                                string inkFilePath = StrokesFilePaths[panelGroupIndex].Replace(".isf", "_" + fileQuestionName + ".png");
                                // An empty resolved path means there is no ink image for this
                                // question, so that overlay is skipped.
                                inkFilePath = InkImagePathGetterIF.GetFilePath(inkFilePath);

                                if (!string.IsNullOrEmpty(inkFilePath))
                                {
                                    // inkImageList caches one overlay per panel. The first time, a
                                    // child Image is added to the panel and stored. Later passes
                                    // only replace its Source, so overlays are not stacked.
                                    var inkImage = inkImageList[imageIndex];
                                    if (inkImage == null)
                                    {
                                        BitmapSource source = ImageControler.GetImageSouceNotLock(inkFilePath);

                                        // A null source adds nothing, and the cache slot stays
                                        // null, so a later pass tries again.
                                        if (source != null)
                                        {
                                            Image newInkImage;
                                            targetImagePanelGroup[panelIndex].AddChildElement(source, out newInkImage);
                                            inkImageList[imageIndex] = newInkImage;
                                        }
                                    }
                                    else
                                    {
                                        ImageSource imageSource = ImageControler.GetImageSouceNotLock(inkFilePath);

                                        Image image = new Image();
                                        inkImage.Source = imageSource;
                                    }
                                }

                                // Stamp overlays follow the ink pattern with the "_stamp.png"
                                // suffix and their own cache, stampImageList.
                                string stampSoureFilePath = StrokesFilePaths[panelGroupIndex].Replace(".isf", "_" + fileQuestionName + "_stamp.png");
                                stampSoureFilePath = InkImagePathGetterIF.GetFilePath(stampSoureFilePath);

                                if (!string.IsNullOrEmpty(stampSoureFilePath))
                                {
                                    var stampImage = stampImageList[imageIndex];

                                    if (stampImage == null)
                                    {
                                        BitmapSource stampSource = ImageControler.GetImageSouceNotLock(stampSoureFilePath);
                                        Image newStampImage;
                                        targetImagePanelGroup[panelIndex].AddChildElement(stampSource, out newStampImage);
                                        stampImageList[imageIndex] = newStampImage;
                                    }
                                    else
                                    {
                                        ImageSource imageSource = ImageControler.GetImageSouceNotLock(stampSoureFilePath);

                                        Image image = new Image();
                                        stampImage.Source = imageSource;
                                    }
                                }
                            }
                        }

                        // The first panel takes over the monochrome choice the dialog made for
                        // question 0.
                        if (FOGR.ImageInfoAnswer.IsUsedMonoImage)
                        {
                            targetImagePanel.ImageInfo.SetMonoImageUse(SheetImageInfo.MonoImageUse.Use);
                        }
                        else
                        {
                            targetImagePanel.ImageInfo.SetMonoImageUse(SheetImageInfo.MonoImageUse.NotUse);
                        }

                        // With per-panel monochrome switching active, the first panel's image is
                        // rebuilt so that the new choice shows immediately.
                        if (rbtnUseMonoImage_Individually.IsChecked ?? false)
                        {
                            targetImagePanel.CreateImage(this, 0, null, true);
                        }

                        switch (nextAction)
                        {
                            case FormHandWritingScoring_GroupOneAnswer.NextActionEnum.none:

                                // With no navigation request, the selection advances one panel
                                // only when the first panel now has a score or symbol text.
                                // nextAction stays none, so the loop ends.
                                if (targetImagePanel.Score != null || targetImagePanel.getSymbolValueStr() != "")
                                {
                                    ucImagePanelContainer.SelectNext(1, moveMode);
                                    setScoringData();
                                }

                                break;

                            case FormHandWritingScoring_GroupOneAnswer.NextActionEnum.prev:


                                // The group index is decremented first. If it drops below zero,
                                // the loop stops; otherwise the nearest visible group at or before
                                // it is looked for.
                                ucImagePanelContainer.GroupStackPanelIndex--;

                                //遷移カウントが0より少さくならない処理
                                int currentIdx = ucImagePanelContainer.SelectedImagePanelIndex;

                                if (ucImagePanelContainer.GroupStackPanelIndex < 0)
                                {
                                    nextAction = FormHandWritingScoring_GroupOneAnswer.NextActionEnum.none;
                                }
                                else
                                {
                                    // On success, the first panel of the new group becomes the
                                    // target and the scoring data is reloaded. The next pass of
                                    // the loop opens the dialog for it.
                                    if (checkVisibleGroupQuestion(FormHandWritingScoring_GroupOneAnswer.NextActionEnum.prev, ref nextAction))
                                    {
                                        ucImagePanelContainer.SelectedImagePanelIndex = 0;

                                        targetImagePanel = ucImagePanelContainer.SelectedImagePanel;

                                        setScoringData();
                                    }
                                    else
                                    {
                                        // When no visible group is found, the saved
                                        // SelectedImagePanelIndex is written back into
                                        // GroupStackPanelIndex. checkVisibleGroupQuestion has
                                        // already set nextAction to none.
                                        ucImagePanelContainer.GroupStackPanelIndex = currentIdx;
                                    }
                                }

                                break;

                            case FormHandWritingScoring_GroupOneAnswer.NextActionEnum.next:

                                ucImagePanelContainer.GroupStackPanelIndex++;

                                //遷移カウントが上限を超えない処理
                                int currentIdx_next = ucImagePanelContainer.SelectedImagePanelIndex;

                                // Moving on stops once this group's end reaches the total panel
                                // count, that is, on the last sheet. With 3 questions and 40
                                // sheets, sheet 39 gives EndGroupCnt 120, which is at least 120.
                                if (EndGroupCnt >= groupCount)
                                {
                                    nextAction = FormHandWritingScoring_GroupOneAnswer.NextActionEnum.none;
                                }
                                else
                                {
                                    if (checkVisibleGroupQuestion(FormHandWritingScoring_GroupOneAnswer.NextActionEnum.next, ref nextAction))
                                    {
                                        ucImagePanelContainer.SelectedImagePanelIndex = 0;

                                        targetImagePanel = ucImagePanelContainer.SelectedImagePanel;

                                        setScoringData();
                                    }
                                    else
                                    {
                                        ucImagePanelContainer.GroupStackPanelIndex = currentIdx_next;
                                    }
                                }

                                break;
                        }

                        InputScoreList = FOGR.InputScoreList;
                        SelectIndex = FOGR.SelectedIndex;
                        visibilityNotScoring();
                    }


                    // Runs whether or not the dialog was accepted. For each question it finds the
                    // first stored info with the same file path and copies the dialog's monochrome
                    // flag to both that info and the question's panel.
                    for (int groupCnt = 0; groupCnt < FOGR.GroupImageInfoAnswerList.Count; groupCnt++)
                    {
                        for (int i = 0; i < GroupImageInfoAnswer[groupCnt].Count; i++)
                        {
                            if (GroupImageInfoAnswer[groupCnt][i].FilePath == FOGR.GroupImageInfoAnswerList[groupCnt].FilePath)
                            {
                                if (FOGR.GroupImageInfoAnswerList[groupCnt].IsUsedMonoImage)
                                {
                                    targetImagePanelGroup[groupCnt].SetMonoImageUse(SheetImageInfo.MonoImageUse.Use);
                                    GroupImageInfoAnswer[groupCnt][i].SetMonoImageUse(SheetImageInfo.MonoImageUse.Use);
                                }
                                else
                                {
                                    targetImagePanelGroup[groupCnt].SetMonoImageUse(SheetImageInfo.MonoImageUse.NotUse);
                                    GroupImageInfoAnswer[groupCnt][i].SetMonoImageUse(SheetImageInfo.MonoImageUse.NotUse);
                                }
                                break;
                            }
                        }
                    }

                    if (scoringCriteriaTableCopy != null)
                    {
                        scoringCriteriaTableCopy.Dispose();
                        scoringCriteriaTableCopy = null;
                    }

                    // In scoring mode the dialog's images are released here. notScoring mode
                    // closes and releases the dialog in the finally block instead.
                    if (!notScoring)
                    {
                        FOGR.DisposeImage();
                        FOGR = null;
                    }

                    // The collect, wait for finalizers and collect sequence frees released image
                    // memory before the next pass opens another dialog. The second collect
                    // reclaims objects whose finalizers have just run.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
                finally
                {
                    // Being in finally, the hidden notScoring dialog is closed and its images
                    // released even when the body throws.
                    if (notScoring)
                    {
                        FOGR.Close();
                        FOGR.DisposeImage();
                        FOGR = null;
                    }
                }
            } while (nextAction != FormHandWritingScoring_GroupOneAnswer.NextActionEnum.none);

            // InputScoreList must hold an entry at SelectIndex. The value shown is the one the
            // last dialog returned.
            ucHandWritingScoring.tbxInputScore.Text = InputScoreList[SelectIndex].ToString();
            // User configuration and the extension area are reloaded only after all-at-once
            // scoring, not after single-question or notScoring runs.
            if (isMatomete && !notScoring) {
                GetValueFromUserConfig();
                UpdateExtensionArea();
            }
        }

        public void whereScore()
        {
            // Chooses between the grouped and the single-question score update according to
            // IsGroup.
            if (IsGroup)
            {
                SetGroupScore();
            }
            else
            {
                SetScore();
            }
        }

        private void btnQuestionnaireText_Click(object sender, RoutedEventArgs e)
        {
            // Copies the questionnaire text box into every selected panel and marks those panels
            // confirmed. The Contains check keeps each panel in ConfirmedImagePanels only once.
            foreach (UcImagePanel imagePanel in ucImagePanelContainer.ImagePanels)
            {
                if (imagePanel.Selected)
                {
                    imagePanel.InputTextBox.Text = tbxQuestionnaireText.Text;

                    if (!ucImagePanelContainer.ConfirmedImagePanels.Contains(imagePanel))
                    {
                        ucImagePanelContainer.ConfirmedImagePanels.Add(imagePanel);
                    }
                }
            }
        }

        /// <summary>
        /// 自動保存
        /// </summary>
        /// <param name="index"></param>
        /// <param name="cellValue"></param>
        private void startAutoSave(int index, string cellValue, string columName, SheetImageInfo ImageInfoAnswer, int sheetOrderNumber)
        {
            // Steps run in order: write the cell, apply the judge-by-user display value, store the
            // monochrome flag, rebuild the error table, save ink files and save the scanned data.
            // Any failure stops the rest, logs the exception and exports the scanned data as XML.
            // NowAutoSaving is true throughout and is cleared in finally.
            try
            {
                try
                {
                    commonConfirmerIF.NowAutoSaving = true;

                    string value = cellValue;

                    commonConfirmerIF.ChangeCellValue(value, sourceDataTable, sheetOrderNumber, columName, value);

                    // scoringType is the shared field, so the current question's type decides. For
                    // judge-by-user, the sheet's row is overwritten with the display form of the
                    // value; First throws if no row has that sheetOrderNumber.
                    switch (scoringType)
                    {
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                            sourceDataTable.AsEnumerable().First(r => Convert.ToInt32(r.Field<object>("sheetOrderNumber")) == sheetOrderNumber)[columName] = ScoringCriteriaIF.CreateDisplayCellValue(value);
                            break;
                    }

                    //OrderNumber群番号
                    var groupID = scannedDataEntity.GetGroups(columName).First().Field<long>("groupID");
                    //OrderNumberイメージファイル番号
                    var imageFileOrderNumber = Convert.ToInt64(scannedDataEntity.GetImageFileRow(sheetOrderNumber, columName)["imageFileOrderNumber"]);


                    // The monochrome flag is keyed by image file order number and group ID, both
                    // looked up from the column and sheet. The First call on the groups throws
                    // when the column has no group.
                    useMonochromeImageEntity.SetIsUsed(imageFileOrderNumber, groupID, ImageInfoAnswer.IsUsedMonoImage);

                    // Persists the monochrome entity with retries, because a single failed update
                    // would otherwise abort the auto-save.
                    update_UseMonochromeImageEntity(useMonochromeImageEntity);

                    //正答と誤答の数を更新
                    commonConfirmerIF.ReCreateMarkErrorTable(sourceDataTable);

                    // Ink files are saved before the temporary files are deleted.
                    inkImagePathGetter.SaveFile();
                    inkImagePathGetter.DeleteTempFiles();

                    //スキャンデータ編集ｵﾌﾞｼﾞｪｸﾄを保存
                    commonConfirmerIF.UpdateScannedData();
                }
                catch (Exception ex)
                {
                    // Log directory choice: the configured RootSaveDirectoryPath when it exists,
                    // otherwise the Desktop, in both cases with a "Log" subfolder.
                    string defaultLogDirectory = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

                    if (defaultLogDirectory == null || !Directory.Exists(defaultLogDirectory))
                    {
                        defaultLogDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    }

                    defaultLogDirectory = System.IO.Path.Combine(defaultLogDirectory, "Log");

                    OutputException.OutputExceptionFile(ex, defaultLogDirectory, true);

                    // After a failed save, the whole scanned data set is written out as well.
                    exportScannedDataEToXml();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                commonConfirmerIF.NowAutoSaving = false;
            }
        }

        /// <summary>
        /// Writes the scanned data set with its schema to a time-stamped file
        /// "scannedDataEntity_yyyyMMdd_HHmmss.xml" in the Log folder, using the same directory
        /// choice as the auto-save logging. A failed write is only logged.
        /// </summary>
        private void exportScannedDataEToXml()
        {
            try
            { 
                string defaultLogDirectory = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

                if (defaultLogDirectory == null || !Directory.Exists(defaultLogDirectory))
                {
                    defaultLogDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }

                defaultLogDirectory = System.IO.Path.Combine(defaultLogDirectory, "Log", "scannedDataEntity_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xml");

                scannedDataEntity.WriteXml_ScannedDataSet(defaultLogDirectory, XmlWriteMode.WriteSchema);

            }
            catch (Exception ex)
            {
                string defaultLogDirectory = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

                if (defaultLogDirectory == null || !Directory.Exists(defaultLogDirectory))
                {
                    defaultLogDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }

                defaultLogDirectory = System.IO.Path.Combine(defaultLogDirectory, "Log");

                OutputException.OutputExceptionFile(ex, defaultLogDirectory, true);

            }
        }

        /// <summary>
        /// Calls Update on the form's useMonochromeImageEntity until it succeeds. After
        /// tryCountLimit failures the last exception is rethrown. The defaults allow 50 attempts
        /// with 49 sleeps of 500 ms, about 24.5 seconds of waiting.
        /// </summary>
        private void update_UseMonochromeImageEntity(Definition.UseMonochromeImageEntity useMonochromeImageEntity, int tryCountLimit = 50, int sleepMilliSeconds = 500)
        {
            int tryCount = 0;
            bool isSucceed = false;
            while (!isSucceed)
            {
                try
                {
                    this.useMonochromeImageEntity.Update();
                    isSucceed = true;
                }
                catch (Exception ex)
                {
                    tryCount++;
                    if (tryCount >= tryCountLimit)
                    {
                        //最大トライカウント回数を超えたら例外を投げる
                        throw ex;
                    }
                    //少し時間を掛ける
                    System.Threading.Thread.Sleep(sleepMilliSeconds);
                }
            }
        }
        /// <summary>
        /// Builds one header line for the group info box. The switch reads the shared scoringType
        /// rather than a per-index type, so callers set that field first. For the three matching
        /// types only index 0 yields text; later indexes return an empty string.
        /// </summary>
        private string setScoringText(int groupCnt)
        {
            string scoringText = "";

            switch (scoringType)
            {
                case QuestionSettingEntity.ScoringTypeEnum.normal:

                    if (groupCnt == 0)
                    {
                        // With allotment 5 this gives the type label followed by "○：5", separated
                        // by full-width spaces.
                        scoringText = "順不同全一致" + "　" + "○：" + GroupAllotment[groupCnt].ToString() + "　";
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:

                    if (groupCnt == 0)
                    {
                        scoringText = "順不同部分一致" + "　" + "○：" + GroupAllotment[groupCnt].ToString() + "　" + "△：" + GroupAllotmentPartial[groupCnt].ToString() + "　";
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:

                    if (groupCnt == 0)
                    {
                        scoringText = "連続一致" + "　" + "○：" + GroupAllotment[groupCnt].ToString() + "　";
                    }

                    break;

                default:
                    // Every other type gets the question name with full and partial allotments.
                    // Judge-by-user questions show the full allotment only.
                    if (!(scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser || scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser))
                    {
                        scoringText = GroupQuestionName[groupCnt] + "　" + "○：" + GroupAllotment[groupCnt].ToString() + "　" + "△：" + GroupAllotmentPartial[groupCnt].ToString() + "　";
                    }
                    else
                    {
                        scoringText = GroupQuestionName[groupCnt] + "　" + "○：" + GroupAllotment[groupCnt].ToString() + "　";
                    }

                    break;
            }

            return scoringText;
        }

        private void BtnShrink_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons delegate to zoom helpers that step the scale by 0.1.
            zoomout();
        }

        private void BtnExtension_Click(object sender, RoutedEventArgs e)
        {
            zoomin();
        }

        /// <summary>
        /// 拡大表示
        /// </summary>
        private void zoomin()
        {
            // The window is disabled while the panels rescale and is re-enabled in finally even if
            // TransformScale throws. The selected panel is then scrolled back into view.
            try
            {
                this.IsEnabled = false;
                scaleChanged = true;
                double newScale = scale + 0.1d;
                TransformScale(newScale);
            }
            finally
            {
                this.IsEnabled = true;
                if (ucImagePanelContainer != null && ucImagePanelContainer.SelectedImagePanel != null)
                {
                    ucImagePanelContainer.SetScrollbarPosition(ucImagePanelContainer.SelectedImagePanel);
                }
            }
        }
        /// <summary>
        /// 縮小表示
        /// </summary>
        private void zoomout()
        {
            // Mirrors zoomin with a step of -0.1; no lower bound is applied here.
            try
            {
                this.IsEnabled = false;
                scaleChanged = true;
                double newScale = scale - 0.1d;
                TransformScale(newScale);
            }
            finally
            {
                this.IsEnabled = true;
                if (ucImagePanelContainer != null && ucImagePanelContainer.SelectedImagePanel != null)
                {
                    ucImagePanelContainer.SetScrollbarPosition(ucImagePanelContainer.SelectedImagePanel);
                }
            }
        }

        /// <summary>
        /// Marks every visible panel confirmed, then reapplies the questionnaire-text filter and
        /// flags the images for rebuilding. Any failure is logged, shown to the user and closes the
        /// window.
        /// </summary>
        private void BtnAllConfirmed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.IsLoaded)
                {
                    _imageLayoutChanging = true;

                    bool isFilter = false;
                    string selectItem = "";

                    if (cmbFilterQuestionnaireText.SelectedItem != null)
                    {
                        selectItem = cmbFilterQuestionnaireText.SelectedItem.ToString();

                        // The "すべて" entry turns filtering off, and "（空欄）" filters on empty text.
                        // Any other item filters on its own text.
                        switch (selectItem)
                        {
                            case "すべて":
                                isFilter = false;
                                break;
                            case "（空欄）":
                                isFilter = true;
                                selectItem = "";
                                break;
                            default:
                                isFilter = true;
                                break;
                        }
                    }
                    else
                    {
                        isFilter = false; selectItem = "";
                    }

                    foreach (UcImagePanel imagePanel in ucImagePanelContainer.ImagePanels)
                    {
                        if (imagePanel.Visibility == Visibility.Visible)
                        {
                            // Visible panels are added without a Contains check, unlike
                            // btnQuestionnaireText_Click.
                            ucImagePanelContainer.ConfirmedImagePanels.Add(imagePanel);
                        }
                    }

                    // When the checkbox is checked, the filter also hides the panels just
                    // confirmed.
                    bool isFilterConfirmedImage = chkVisibleConfirmedImage.IsChecked ?? false;

                    ucImagePanelContainer.FilterImagePanel_Questionnaire(isFilter, selectItem, isFilterConfirmedImage);
                    _needCreateImage = true;
                    _needReCreateImage = true;

                    _imageLayoutChanging = false;
                }
            }
            catch (Exception ex)
            {
                //ロガー初期化
                string defaultLogDirectory = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

                if (defaultLogDirectory == null || !Directory.Exists(defaultLogDirectory))
                {
                    defaultLogDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }

                defaultLogDirectory = System.IO.Path.Combine(defaultLogDirectory, "Log");

                OutputException.OutputExceptionFile(ex, defaultLogDirectory, true);

                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "一括確認処理に失敗しました。", ex.ToString());
                Close();
            }
        }

        private void btnSetMargin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FormSettingKeyBinding settingKeyBinding = new FormSettingKeyBinding();
                settingKeyBinding.Owner = this;
                // Opens the key binding dialog on its margin tab. Config values are reloaded only
                // when the dialog returns true.
                settingKeyBinding.tCtrlSettings.SelectedItem = settingKeyBinding.tItmMargin;
                var dialogShow = settingKeyBinding.ShowDialog();
                if (dialogShow ?? false)
                {
                    GetValueFromUserConfig();
                }
            }
            catch (Exception ex)
            {
                //ロガー初期化
                string defaultLogDirectory = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

                if (defaultLogDirectory == null || !Directory.Exists(defaultLogDirectory))
                {
                    defaultLogDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }

                defaultLogDirectory = System.IO.Path.Combine(defaultLogDirectory, "Log");

                OutputException.OutputExceptionFile(ex, defaultLogDirectory, true);

                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "まとめて採点の処理に失敗しました。", ex.ToString());
            }
        }

        private void scrlImagePanels_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scroll events can arrive during loading, so they are forwarded to the container only
            // after the window has loaded.
            if (this.IsLoaded)
            {
                ucImagePanelContainer._scrollChanged();
            }
        }

        /// <summary>
        /// Returns true without changes when the group at GroupStackPanelIndex is visible.
        /// Otherwise it moves the index to the nearest visible group in the requested direction. If
        /// none is found, it sets nextAction to none so the scoring loop stops, and returns false.
        /// Each child of pnlImagePanel is cast to a Border.
        /// </summary>
        private bool checkVisibleGroupQuestion(FormHandWritingScoring_GroupOneAnswer.NextActionEnum nextOrPre, ref FormHandWritingScoring_GroupOneAnswer.NextActionEnum nextAction)
        {
            bool pnlDispFlg = false;

            if (!ucImagePanelContainer.getGroupStackPanel(ucImagePanelContainer.pnlImagePanel.Children[ucImagePanelContainer.GroupStackPanelIndex] as Border).IsVisible)
            {
                switch (nextOrPre)
                {
                    case FormHandWritingScoring_GroupOneAnswer.NextActionEnum.prev:
                        // The backward search starts one below the current, hidden group and stops
                        // at index 0.
                        for (var i = ucImagePanelContainer.GroupStackPanelIndex - 1; i >= 0; i--)
                        {
                            if (ucImagePanelContainer.getGroupStackPanel(ucImagePanelContainer.pnlImagePanel.Children[i] as Border).IsVisible)
                            {
                                ucImagePanelContainer.GroupStackPanelIndex = i;
                                pnlDispFlg = true;
                                break;
                            }
                        }

                        break;

                    case FormHandWritingScoring_GroupOneAnswer.NextActionEnum.next:

                        // The forward search starts at the current index, which is hidden, so in
                        // effect it starts at the next group and runs to the last child.
                        for (var i = ucImagePanelContainer.GroupStackPanelIndex; i < ucImagePanelContainer.pnlImagePanel.Children.Count; i++)
                        {
                            if (ucImagePanelContainer.getGroupStackPanel(ucImagePanelContainer.pnlImagePanel.Children[i] as Border).IsVisible)
                            {
                                ucImagePanelContainer.GroupStackPanelIndex = i;
                                pnlDispFlg = true;
                                break;
                            }
                        }

                        break;
                }

                if (!pnlDispFlg)
                {
                    nextAction = FormHandWritingScoring_GroupOneAnswer.NextActionEnum.none;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 正答表示ボタンのクリック、項目を非表示にします。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkDisplaysCorrectAnswer_Checked(object sender, RoutedEventArgs e)
        {
            //正答表示ボタンクリック時に呼びたい処理
            if (grdCorrectAnswer != null)
            {
                //正答と印影の切り替えを行いたい。
                bool isChecked = chkDisplaysCorrectAnswer.IsChecked ?? true;
                // A null IsChecked counts as checked, so the correct answer is shown by default.
                // The null check on grdCorrectAnswer covers the event firing before that element
                // exists.
                if (isChecked)
                {
                    //チェックが付いている時に正答表示(Visible)
                    grdCorrectAnswer.Visibility = Visibility.Visible;
                }
                else
                {
                    //チェックが外れている時に印影表示(Collapsed)
                    grdCorrectAnswer.Visibility = Visibility.Collapsed;
                }

                if (ucImagePanelContainer != null)
                {
                    // The container is made focusable only long enough to take focus, which moves
                    // keyboard focus off the checkbox and back to the panels.
                    ucImagePanelContainer.Focusable = true;
                    ucImagePanelContainer.Focus();
                    ucImagePanelContainer.Focusable = false;
                }
            }

        }

        /// <summary>
        /// 印影と正答の切り替えのチェックをuser.configに登録
        /// </summary>
        private void SetCorrectAnswerToConfig()
        {
            // A null IsChecked is stored as an empty string, and true or false as "True" or
            // "False".
            ConfigControler.SetUserConfigValue("DisplaysCorrectAnswer", chkDisplaysCorrectAnswer.IsChecked.ToString());
        }

        /// <summary>
        /// user.configから印影と正答の切り替えのチェックを取得
        /// </summary>
        private void GetCorrectAnswerFromConfig()
        {
            //「アンケート集計の設定ツール」対応
            //「D-5　記名欄の画像を修正」では「正答」を使用しない
            if (isDigiRakuQuestionnaire)
            {
                // Questionnaire mode hides the checkbox, but its checked state is still restored
                // from user config, defaulting to true.
                chkDisplaysCorrectAnswer.Visibility = Visibility.Collapsed;
            }
            //切り替えチェックの状態を取得
            chkDisplaysCorrectAnswer.IsChecked = ConfigControler.GetUserConfigValue<bool>("DisplaysCorrectAnswer", true);
        }
    }
}
