using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Core;
using Definition;
using DigiRakuIF;
using DigitalScoring;
using static Definition.Enums;
using ScoringTypeEnum = Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum;

namespace DigiRakuUI
{
    /// <summary>
    /// The parts of the hand-writing scoring window that its other pieces call: the group
    /// layout, loading a group question's data, keys, scale, the answer area margin, the sort
    /// order, and saving the screen settings on close.
    /// </summary>
    public partial class FormHandWritingScoring : Window
    {
        /// <summary>
        /// 未採点をまとめて採点するときの採点（設定 RightClickScoring：1 正解、2 不正解）
        /// </summary>
        private enum AllCircleMode
        {
            AllCorrect = 1,
            AllIncorrect = 2
        }

        /// <summary>Ends a pushed DispatcherFrame (lets pending rendering run).</summary>
        private object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }

        /// <summary>
        /// Group mode: loads the data of the selected panel's question (its place in the sheet's
        /// group) into the window: scoring type, symbols, allotments, criteria, scoring tags and
        /// the typed score.
        /// </summary>
        private void setScoringData()
        {
            if (!IsGroup || ucImagePanelContainer.SelectedImagePanel == null)
            {
                return;
            }
            int index = ucImagePanelContainer.GroupSelectedImagePanelIndex;
            // An index out of range leaves the whole window on the previous question's data.
            if (index < 0 || GroupScoringType == null || index >= GroupScoringType.Count)
            {
                return;
            }
            groupListNowCnt = index;
            scoringType = GroupScoringType[index];
            symbolCorrect = GroupSymbolCorrect[index];
            symbolPartial = GroupSymbolPartial[index];
            symbolIncorrect = GroupSymbolIncorrect[index];
            // Lists shorter than GroupScoringType are allowed. For an index past their end, the
            // previous question's value stays in place.
            if (index < GroupAllotment.Count)
            {
                _allotment = GroupAllotment[index];
                lblAllotment.Content = _allotment.ToString();
            }
            if (index < GroupAllotmentPartial.Count)
            {
                _allotmentPartial = GroupAllotmentPartial[index];
                lblAllotmentPartial.Content = _allotmentPartial.ToString();
            }
            if (index < GroupScoringCriteriaTable.Count)
            {
                scoringCriteriaTable = GroupScoringCriteriaTable[index];
            }
            if (index < GroupScoringTagIF.Count)
            {
                scoringTagIF = GroupScoringTagIF[index];
            }
            if (index < GroupQuestionName.Count)
            {
                questionName = GroupQuestionName[index];
                ShowGroupQuestionName = GroupQuestionName[index];
            }
            ucHandWritingScoring.Allotment = _allotment;
            ucHandWritingScoring.DefaultAllotmentTriangle = _allotmentPartial;
            ucHandWritingScoring.IsABCScoring = scoringType == ScoringTypeEnum.judgeByUser_ABCScoring;
            // The typed score is shown only when the score list covers this question.
            if (InputScoreList != null && index < InputScoreList.Count)
            {
                ucHandWritingScoring.tbxInputScore.Text = InputScoreList[index].ToString();
            }
        }

        /// <summary>
        /// Sets the display scale of the answer panels and the correct answer (kept between
        /// MinimumImageScale_IsMatomete and MaximumImageScale_IsMatomete). A scale the user chose
        /// is saved for this answer area size. When the flow direction changed the panels are
        /// aligned again.
        /// </summary>
        private void TransformScale(double newScale, bool isSortChanged = false, bool changeTransForm = false)
        {
            if (newScale < MinimumImageScale_IsMatomete)
            {
                newScale = MinimumImageScale_IsMatomete;
            }
            if (newScale > MaximumImageScale_IsMatomete)
            {
                newScale = MaximumImageScale_IsMatomete;
            }
            scale = newScale;
            foreach (UcImagePanel imagePanel in ucImagePanelContainer.ImagePanels)
            {
                TransformImagePanel(imagePanel, scale, false);
            }
            if (ucCorrectAnswer != null)
            {
                TransformImagePanel(ucCorrectAnswer, scale, true);
            }
            if (changeTransForm || isSortChanged)
            {
                // The layout is brought up to date first, so the widths are measured at the new
                // scale before the panels are aligned.
                ucImagePanelContainer.UpdateLayout();
                if (IsGroup)
                {
                    ucImagePanelContainer.GroupUnificationWidth();
                }
                else
                {
                    ucImagePanelContainer.UnificationWidth();
                }
            }
            // The scale is saved only once it counts as the user's choice (scaleChanged). A
            // fit-to-window scale is not saved.
            if (scaleChanged && partRects != null && partRects.Any())
            {
                try
                {
                    // The size of the first answer area is the key for the saved scale.
                    // GroupAnswerCreate reads it back with the same width and height, so a later
                    // session with the same area size starts at this scale.
                    DigitalScoringIF.SetScaleToFile(ScaleFilePath, partRects.First().Width, partRects.First().Height, scale);
                }
                catch (Exception)
                {
                    // The scale file is a convenience; failing to write it keeps the window working.
                }
            }
            _needCreateImage = true;
        }

        /// <summary>
        /// Applies the answer area margin of the settings (DigitalScoring_extensionArea_mm) to
        /// every answer panel; their images are made again.
        /// </summary>
        private void UpdateExtensionArea()
        {
            double extensionAreaMM;
            // A missing or unreadable setting means no margin.
            if (!double.TryParse(ConfigControler.GetUserConfigOrApplicationConfigValue("DigitalScoring_extensionArea_mm", "0.0"), out extensionAreaMM))
            {
                extensionAreaMM = 0.0;
            }
            foreach (UcImagePanel imagePanel in ucImagePanelContainer.ImagePanels)
            {
                // Only panels whose margin differs are cleared. A panel with no ImageInfo is left
                // as it is.
                if (imagePanel.ImageInfo != null && imagePanel.ImageInfo.ExtensionArea_mm != extensionAreaMM)
                {
                    imagePanel.SetExtensionArea(extensionAreaMM, false);
                    imagePanel.ClearImage();
                }
            }
            _needCreateImage = true;
            _needReCreateImage = true;
        }

        /// <summary>
        /// The keys of the scoring screen (set in FormSettingKeyBinding): ○ △ ×, previous and next
        /// answer, open the answer for scoring, previous and next question, zoom, scoring tags,
        /// unscored, score all unscored, partial scores 0-9. In a questionnaire text box Enter
        /// confirms the text and moves on.
        /// </summary>
        private void keyDown(object sender, KeyEventArgs e)
        {
            // Every key in a questionnaire text box stays with the box. Only Enter is taken here.
            if (sender is TextBox)
            {
                // Questionnaire text: Enter confirms the typed text and moves to the next answer.
                if (e.Key == Key.Enter)
                {
                    textBoxKeyDown = true;
                    ucImagePanelContainer.ComfirmSelectedPanel();
                    ucImagePanelContainer.SelectNext(1, false);
                    UcImagePanel next = ucImagePanelContainer.SelectedImagePanel;
                    if (next != null)
                    {
                        next.InputTextBox.IsEnabled = true;
                        next.InputTextBox.Focus();
                        next.InputTextBox.SelectAll();
                    }
                    // The scoring selection is reset after moving to the next answer.
                    cmbInit();
                    e.Handled = true;
                }
                return;
            }
            // Keys typed into the score box of the scoring control are its own.
            if (Keyboard.FocusedElement is TextBox)
            {
                return;
            }
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey. This
            // lets Alt combinations match the bindings.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (isDigiRakuQuestionnaire)
            {
                if (key == keyPrevImage)
                {
                    ucImagePanelContainer.SelectNext(-1, false);
                    e.Handled = true;
                }
                else if (key == keyNextImage)
                {
                    ucImagePanelContainer.SelectNext(1, false);
                    e.Handled = true;
                }
                return;
            }
            if (key == keyCorrect)
            {
                UcHandWritingScoring_CheckedCircleButton(this, new RoutedEventArgs());
            }
            else if (key == keyIncorrect)
            {
                UcHandWritingScoring_CheckedCrossButton(this, new RoutedEventArgs());
            }
            else if (key == keyPartialCorrect)
            {
                // The △ key does nothing while the partial button is hidden, but it still counts
                // as handled.
                if (ucHandWritingScoring.VisibilityTriangle == Visibility.Visible)
                {
                    UcHandWritingScoring_CheckedTriangleButton(this, new RoutedEventArgs());
                }
            }
            else if (key == keyPrevImage)
            {
                ucImagePanelContainer.SelectNext(-1, false);
                setScoringData();
            }
            else if (key == keyNextImage)
            {
                ucImagePanelContainer.SelectNext(1, false);
                setScoringData();
            }
            else if (key == keyGotoScoring)
            {
                GoScoringMode();
            }
            else if (key == keyPrevQuestion)
            {
                // The question keys do nothing while the matching button is hidden.
                if (btnPrev.IsVisible)
                {
                    btnPrev_Click(btnPrev, new RoutedEventArgs());
                }
            }
            else if (key == keyNextQuestion)
            {
                if (btnNext.IsVisible)
                {
                    btnNext_Click(btnNext, new RoutedEventArgs());
                }
            }
            else if (key == keyZoomIn)
            {
                zoomin();
            }
            else if (key == keyZoomOut)
            {
                zoomout();
            }
            else if (key == keyScoringTagBlue)
            {
                SetScoringTagByKey(DigiRakuCore.ScoringTagColors.ScoringTagColorEnum.blue);
            }
            else if (key == keyScoringTagRed)
            {
                SetScoringTagByKey(DigiRakuCore.ScoringTagColors.ScoringTagColorEnum.red);
            }
            else if (key == keyScoringTagGreen)
            {
                SetScoringTagByKey(DigiRakuCore.ScoringTagColors.ScoringTagColorEnum.green);
            }
            else if (key == keyScoringTagYellow)
            {
                SetScoringTagByKey(DigiRakuCore.ScoringTagColors.ScoringTagColorEnum.yellow);
            }
            else if (key == keyScoringKeyBindingNotScoring)
            {
                if (ucImagePanelContainer.SelectedImagePanel != null)
                {
                    Not_Scoring();
                }
            }
            else if (key == keyNotScoringToScoring)
            {
                UcHandWriting_CheckedNotScoringToScoringButton(this, new RoutedEventArgs());
            }
            else
            {
                int partialScore = PartialScoreOfKey(key);
                if (partialScore < 0)
                {
                    return;
                }
                // A digit key puts the partial score into the scoring control.
                ucHandWritingScoring.tbxInputScore.Text = partialScore.ToString();
                // The flag tells the scoring control that the score came from a key. The typed
                // value is then taken at once.
                ucHandWritingScoring.ontbx_keyDown = true;
                GetInputScoreValue();
            }
            e.Handled = true;
        }

        private int PartialScoreOfKey(Key key)
        {
            Key[] keys = { keyPartialScore_Zero, keyPartialScore_One, keyPartialScore_Two, keyPartialScore_Three, keyPartialScore_Four,
                           keyPartialScore_Five, keyPartialScore_Six, keyPartialScore_Seven, keyPartialScore_Eight, keyPartialScore_Nine };
            // The index in the array is the score: Zero gives 0 and Nine gives 9. A key that is
            // not a digit binding gives -1. The bindings above are checked first, so a digit key
            // bound to another action never sets a score.
            return Array.IndexOf(keys, key);
        }

        /// <summary>Gives the selected answer a scoring tag colour (the same key again takes it off).</summary>
        private void SetScoringTagByKey(DigiRakuCore.ScoringTagColors.ScoringTagColorEnum color)
        {
            UcImagePanel panel = ucImagePanelContainer.SelectedImagePanel;
            if (panel == null || !pnlScoringTag.IsVisible)
            {
                return;
            }
            // The same colour again sets the tag back to none.
            panel.ScoringTagkColor = panel.ScoringTagkColor == color ? DigiRakuCore.ScoringTagColors.ScoringTagColorEnum.none : color;
            SetScoringTagColorToControl();
        }

        /// <summary>Shows the whole scanned sheet of an answer (questionnaire double click).</summary>
        private void showWholeSheetImage(string imageFilePath)
        {
            if (string.IsNullOrEmpty(imageFilePath) || !File.Exists(imageFilePath))
            {
                return;
            }
            using (var image = new System.Drawing.Bitmap(imageFilePath))
            {
                // The copy is not tied to the file, so the file is released when the using block
                // disposes the original.
                var images = new List<System.Drawing.Image> { new System.Drawing.Bitmap(image) };
                using (var form = new FormShowSheetImage(images) { Text = "シート画像" })
                {
                    form.ShowDialog();
                }
            }
        }

        /// <summary>Whether the answer (sheet of the image file, question) was confirmed before.</summary>
        private bool checkCellStatusConfirmed(string imageFilePath, string columnName)
        {
            if (scannedDataEntity == null || string.IsNullOrEmpty(imageFilePath))
            {
                return false;
            }
            string fileName = Path.GetFileName(imageFilePath);
            DataRow imageFile = scannedDataEntity.GetImageFileRows().FirstOrDefault(row => row["fileName"].ToString() == fileName);
            if (imageFile == null)
            {
                return false;
            }
            int sheetOrderNumber = Convert.ToInt32(imageFile["sheetOrderNumber"]);
            return scannedDataEntity.GetCorrectState(sheetOrderNumber, columnName) == CorrectStateType.confirmed;
        }

        /// <summary>
        /// Restores the saved order of the panels (HandWritingScoringSort holds a
        /// UcImagePanelContainer.FlowOrder name; left to right in rows when none is saved).
        /// </summary>
        private void SortChecker(string sort)
        {
            UcImagePanelContainer.FlowOrder flowOrder;
            if (!Enum.TryParse(sort, out flowOrder))
            {
                flowOrder = UcImagePanelContainer.FlowOrder.Horizontal_LeftToRight;
            }
            ToggleButton target;
            switch (flowOrder)
            {
                case UcImagePanelContainer.FlowOrder.Horizontal_RightToLeft:
                    target = tbtnHorizontalRightToLeft;
                    break;
                case UcImagePanelContainer.FlowOrder.Vertical_LeftToRight:
                    target = tbtnVerticalLeftToRight;
                    break;
                case UcImagePanelContainer.FlowOrder.Vertical_RightToLeft:
                    target = tbtnVerticalRightToLeft;
                    break;
                default:
                    target = tbtnHorizontalLeftToRight;
                    break;
            }
            // Setting IsChecked on a button that is already checked raises no Checked event. In
            // that case the order is applied by calling the handler directly.
            if (target.IsChecked == true)
            {
                ToggleButton_Checked();
            }
            else
            {
                target.IsChecked = true;
            }
        }

        /// <summary>The answer whose questionnaire text box got the focus becomes the selected one.</summary>
        private void InputTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            // The focused box is matched to its panel. Selecting an answer that is already
            // selected is skipped, so it is not confirmed twice.
            UcImagePanel panel = ucImagePanelContainer.ImagePanels.FirstOrDefault(p => p.InputTextBox == textBox);
            if (panel != null && !panel.Selected)
            {
                ucImagePanelContainer.SelectedImagePanel = panel;
                ucImagePanelContainer.ComfirmPanel(panel);
            }
        }

        /// <summary>The score typed into the scoring control is taken when it loses the focus.</summary>
        private void TextBoxLostFocus(object sender, EventArgs e)
        {
            GetInputScoreValue();
        }

        /// <summary>Each frame: makes the images of the answers that came into view.</summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (!this.IsLoaded)
            {
                return;
            }
            // null means neither Use nor NotUse is checked, that is, Individually.
            SheetImageInfo.MonoImageUse? monoImageUse = null;
            if (rbtnUseMonoImage_Use.IsChecked == true)
            {
                monoImageUse = SheetImageInfo.MonoImageUse.Use;
            }
            else if (rbtnUseMonoImage_NotUse.IsChecked == true)
            {
                monoImageUse = SheetImageInfo.MonoImageUse.NotUse;
            }
            StartImageCreateTask(monoImageUse);
        }

        /// <summary>
        /// Closing: the scores are taken when the window is closed without its buttons, the
        /// filters, the correct answer switch, the order of the panels and the window position
        /// are saved, and image making stops.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // setScoreBeforeWindowClose is true when the window's own buttons already took the
            // scores. Taking them again here is then skipped.
            if (!setScoreBeforeWindowClose)
            {
                try
                {
                    whereScore();
                }
                catch (ArgumentException ex)
                {
                    // A scoring type the score lists do not know: the window still closes.
                    string logDirectory = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    // An empty or missing save directory sends the log to the desktop.
                    if (logDirectory == null || !Directory.Exists(logDirectory))
                    {
                        logDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    OutputException.OutputExceptionFile(ex, Path.Combine(logDirectory, "Log"), true);
                }
            }
            SetFilterCheckedToConfig();
            SetCorrectAnswerToConfig();
            ConfigControler.SetUserConfigValue("HandWritingScoringSort", ucImagePanelContainer.ImageFlowOrder.ToString());
            // "Individually" is saved as an empty string. bool.TryParse then fails on the next
            // load, and that selects the Individually button again.
            if (rbtnUseMonoImage_Individually.IsChecked != true)
            {
                ConfigControler.SetUserConfigValue("UseMonochromeImage", (rbtnUseMonoImage_Use.IsChecked == true).ToString());
            }
            else
            {
                ConfigControler.SetUserConfigValue("UseMonochromeImage", "");
            }
            WindowControler.SaveToConfigFile(this, WINDOW_NAME);
            // Rendering is unhooked before the task is cancelled, so no new image task starts
            // after the cancel.
            CompositionTarget.Rendering -= this.CompositionTarget_Rendering;
            CancelImageCreateTask();
            if (timer != null)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Group mode: one panel for each question of each sheet (sheet by sheet, the questions
        /// of a sheet together), with the saved ink and stamps of the question, its score, and
        /// then the same settings the one-question layout gets.
        /// </summary>
        private void GroupAnswerCreate(bool addScoringEvents, DigitalScoring.dammyWindow dammyWindow, BackgroundWorkerCustom bgWorker)
        {
            int questionCount = GroupQuestionName.Count;
            // The sheet count comes from the first question's list, and every question's list is
            // read with the same sheet index, so each list must hold at least that many sheets.
            int sheetCount = GroupImageInfoAnswer.Count > 0 ? GroupImageInfoAnswer[0].Count : 0;
            if (GroupRotateAngle.Count > 0)
            {
                rotateAngle = GroupRotateAngle[0];
            }
            if (GroupScoringType.Count > 0)
            {
                scoringType = GroupScoringType[0];
            }

            double? savedScale = null;
            if (GroupPartRects.Count > 0 && GroupPartRects[0].Count > 0)
            {
                savedScale = DigitalScoringIF.GetScaleFromFile(this.ScaleFilePath, GroupPartRects[0][0].Width, GroupPartRects[0][0].Height);
                partRects = GroupPartRects[0];
            }
            // A scale saved for the size of the first question's first answer area wins. The flag
            // below then keeps the fit-to-window AdjustScale from overwriting it once the last
            // panel is loaded.
            scale = savedScale ?? 1;
            scaleChanged = savedScale != null;

            if (GroupImageInfoCorrectAnswer.Count > 0 && GroupImageInfoCorrectAnswer[0] != null)
            {
                ImageInfoCorrectAnswer = GroupImageInfoCorrectAnswer[0];
                ucCorrectAnswer = new UcImagePanel(false, "");
                ucCorrectAnswer.ShowGroupQuestionName = GroupQuestionName[0];
                ucCorrectAnswer.IsGroupOneAnswer = true;
                ucCorrectAnswer.ImageInfo = ImageInfoCorrectAnswer;
                ucCorrectAnswer.CreateImage(this);
                ucCorrectAnswer.BackgroundBrushSelected = Brushes.Red;
                ucCorrectAnswer.Selected = true;
                TransformImagePanel(ucCorrectAnswer, scale, true);
                brdrCorrectAnswer.Child = ucCorrectAnswer;
            }

            this.inkImageList = new List<Image>();
            this.stampImageList = new List<Image>();
            for (int sheet = 0; sheet < sheetCount; sheet++)
            {
                var groupPanels = new List<UcImagePanel>();
                // q is bounded by both counts, so extra names or extra answer lists are skipped.
                for (int q = 0; q < questionCount && q < GroupImageInfoAnswer.Count; q++)
                {
                    SheetImageInfo img = GroupImageInfoAnswer[q][sheet];
                    string studentInfo = q < GroupStudentInfoList.Count && sheet < GroupStudentInfoList[q].Count ? GroupStudentInfoList[q][sheet] : "";
                    var panel = new UcImagePanel(false, studentInfo);
                    // A question with no scoring type of its own uses the first question's type.
                    ScoringTypeEnum questionScoringType = q < GroupScoringType.Count ? GroupScoringType[q] : scoringType;
                    string scoreStr = q < GroupScoresStr.Count ? GroupScoresStr[q].ElementAtOrDefault(sheet) : null;
                    panel.ShowGroupQuestionName = GroupQuestionName[q];
                    panel.GroupQuestionName = GroupQuestionName[q];
                    panel.ImageInfo = img;
                    panel.InputTextBox.Visibility = Visibility.Collapsed;
                    panel.Allotment = GroupAllotment[q];
                    // ABC scoring keeps the raw score string. Its numeric score is always 0.
                    if (questionScoringType == ScoringTypeEnum.judgeByUser_ABCScoring)
                    {
                        panel.IsABCScoring = true;
                        panel.Score = 0;
                        panel.ScoreStr = scoreStr;
                    }
                    else
                    {
                        panel.Score = DigitalScoringIF.CreateCellValueToScore(scoreStr, GroupAllotment[q], GroupSymbolCorrect[q], GroupSymbolPartial[q], GroupSymbolIncorrect[q]);
                    }
                    panel.SetRotateAngle((int)rotateAngle);
                    if (addScoringEvents)
                    {
                        panel.Click += ucImagePanel_Click;
                        panel.MouseRightButtonUp += ucImagePanel_RightClick;
                        panel.MouseDoubleClick += ucImagePanelContainer_MouseDoubleClick;
                    }
                    AddSavedInkAndStamp(panel, sheet, GroupQuestionName[q]);
                    TransformImagePanel(panel, scale, false);
                    // Add throws on a duplicate key. Each panel is new, so every key is distinct.
                    scoreStringDict.Add(panel, scoreStr);
                    groupPanels.Add(panel);
                }
                ucImagePanelContainer.AddGroupUcImagePanels(groupPanels);
                bgWorker.ImageProgress_AddValue(1);

                // Pushes a nested frame that the Background-priority ExitFrame call ends.
                // Rendering and input run at higher priority, so the panels of this sheet and the
                // progress bar are drawn before the next sheet is built. Without it the window
                // stays frozen until every sheet is done.
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(this.ExitFrame), frame);
                Dispatcher.PushFrame(frame);
            }

            GetDrawingSymbolSettingFromUserConfig();
            // The load starts with no panels marked as confirmed.
            ucImagePanelContainer.ConfirmedImagePanels.Clear();
            if (ucImagePanelContainer.ImagePanels.Any())
            {
                ucImagePanelContainer.SelectedImagePanel = ucImagePanelContainer.ImagePanels[0];
            }
            setScoringData();
            if (GroupScoringTagIF.Count > 0)
            {
                ucImagePanelContainer.SetScoringTag(GroupScoringTagIF[0]);
            }
            GetFilterCheckedFromConfig();
            GetCorrectAnswerFromConfig();
            GetValueFromUserConfig();
            bool isChecked;
            if (bool.TryParse(ConfigControler.GetUserConfigOrApplicationConfigValue("UseMonochromeImage"), out isChecked))
            {
                if (isChecked)
                {
                    rbtnUseMonoImage_Use.IsChecked = true;
                }
                else
                {
                    rbtnUseMonoImage_NotUse.IsChecked = true;
                }
            }
            else
            {
                rbtnUseMonoImage_Individually.IsChecked = true;
            }
            this.SetScoringTagColorToControl();
            notScoringToScoringUcImgPanelList = new List<UcImagePanel>();
            visibilityNotScoring();
            // The per-frame image making is hooked only after all panels exist.
            CompositionTarget.Rendering += this.CompositionTarget_Rendering;
            SortChecker(ConfigControler.GetUserConfigValue("HandWritingScoringSort"));
            if (ucImagePanelContainer.ImagePanels.Any())
            {
                // The width unification waits until the last panel is loaded, so all panels have
                // been measured. AdjustScale runs only when no scale was saved for this area size.
                ucImagePanelContainer.ImagePanels.Last().Loaded += (sender2, e2) =>
                {
                    ucImagePanelContainer.GroupUnificationWidth();
                    if (scaleChanged == false)
                    {
                        AdjustScale();
                    }
                    ucImagePanelContainer.ScrollToSelectedImage();
                };
            }
        }

        /// <summary>
        /// Lays the saved ink and stamp images of a question (next to the sheet's strokes file,
        /// named after the question) over the panel; the lists keep one entry a panel.
        /// </summary>
        private void AddSavedInkAndStamp(UcImagePanel panel, int sheetIndex, string panelQuestionName)
        {
            Image inkImage = null;
            Image stampImage = null;
            if (StrokesFilePaths != null && sheetIndex < StrokesFilePaths.Count)
            {
                string safeName = Normalization.ToSafetyName(panelQuestionName);
                // For example, "sheet01.isf" with the question name "Q1" gives "sheet01_Q1.png",
                // and the stamp file below gives "sheet01_Q1_stamp.png". The question name is
                // first made into a safe file name.
                string inkImagePath = InkImagePathGetterIF.GetFilePath(StrokesFilePaths[sheetIndex].Replace(".isf", "_" + safeName + ".png"));
                if (!string.IsNullOrEmpty(inkImagePath))
                {
                    BitmapSource source = ImageControler.GetImageSouceNotLock(inkImagePath);
                    if (source != null)
                    {
                        panel.AddChildElement(source, out inkImage);
                    }
                }
                string stampImagePath = InkImagePathGetterIF.GetFilePath(StrokesFilePaths[sheetIndex].Replace(".isf", "_" + safeName + "_stamp.png"));
                if (!string.IsNullOrEmpty(stampImagePath))
                {
                    BitmapSource source = ImageControler.GetImageSouceNotLock(stampImagePath);
                    if (source != null)
                    {
                        panel.AddChildElement(source, out stampImage);
                    }
                }
            }
            // A null entry is added even when no image exists, so the ink and stamp lists keep one
            // entry for each panel, in the same order as the panels.
            this.inkImageList.Add(inkImage);
            this.stampImageList.Add(stampImage);
        }
    }
}
