using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Core;
using DigiRakuCore;
using DigitalScoring;
using static Definition.Enums;
using ScoringTypeEnum = Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum;

namespace DigiRakuUI
{
    /// <summary>
    /// The parts of the scoring window for one answer (or the answers of one sheet to a group of
    /// questions, one column each) that its other pieces call: the columns of a group, the sheet
    /// and correct answer images with the ink canvas laid on the sheet, showing the answer area,
    /// the scoring buttons and keys, the text comments shared by the columns, and loading the
    /// saved ink and comments.
    /// </summary>
    public partial class FormHandWritingScoring_GroupOneAnswer : Window
    {
        /// <summary>この答案に入力した得点（採点コントロールの入力欄）</summary>
        public decimal InputScore { get; set; }

        /// <summary>ABC採点か</summary>
        public bool IsABCscoring { get; set; }

        #region 列と画像

        /// <summary>
        /// Adds a column for each further question of the group (the first column is the
        /// window's own): its question name, correct answer, sheet with ink canvas and student
        /// information, registered in the Group* lists after the window's own entries.
        /// </summary>
        private void AddGroupControl(int addPanelCnt, int columnCnt, string studentInfo, int groupInkCanvasCnt)
        {
            for (int index = 1; index < addPanelCnt; index++)
            {
                var column = new UcHandWritingGroupImagePanel();
                var questionNameText = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(2) };
                var dockPanel = new DockPanel();
                DockPanel.SetDock(questionNameText, Dock.Top);
                dockPanel.Children.Add(questionNameText);
                dockPanel.Children.Add(column);
                Grid.SetRow(dockPanel, 0);
                Grid.SetRowSpan(dockPanel, 2);
                // The added answer columns come after the window's own column and its splitter.
                Grid.SetColumn(dockPanel, index * 2);
                mainGrid.Children.Add(dockPanel);

                if (studentInfo.Length > 0)
                {
                    column.tbxStudentInfo.Text = studentInfo;
                }
                else
                {
                    column.tbxStudentInfo.Visibility = Visibility.Collapsed;
                }

                InkAndStampCanvas canvas = column.InkCanvas1;
                canvas.HorizontalAlignment = HorizontalAlignment.Left;
                canvas.VerticalAlignment = VerticalAlignment.Top;
                canvas.MouseWheel += InkCanvas1_MouseWheel;
                canvas.PreviewMouseDown += InkCanvas1_MouseDown;
                canvas.UndoBufferChanged += InkCanvas1_UndoBufferChanged;
                canvas.StampDoubleClick += InkCanvas1_StampDoubleClick;

                GroupInkCanvas.Add(canvas);
                GroupUcImagePanelAnswer.Add(column.ucImagePanelAnswer);
                GroupUcImagePanelCorrectAnswer.Add(column.ucImagePanelCorrectAnswer);
                GroupScrlImagePanelAnswerList.Add(column.scrlImagePanelAnswer);
                GroupScrlImagePanelCorrectAnswerList.Add(column.scrlImagePanelCorrectAnswer);
                GroupBorderImagePanelAnswer.Add(column.borderImagePanelAnswer);
                GroupCorrectAnswerBorder.Add(column.borderImagePanelCorrectAnswer);
                GroupTbxQuestionNameList.Add(questionNameText);
                groupInkCanvasCnt++;
            }
        }

        /// <summary>Shows the correct answer of the window's own question.</summary>
        private void SetImageCorrectAnswer(SheetImageInfo imageInfo)
        {
            ShowCorrectAnswer(ucImagePanelCorrectAnswer, imageInfo);
        }

        /// <summary>Shows the correct answer of the added question panelCnt.</summary>
        private void SetGroupImageCorrectAnswer(SheetImageInfo imageInfo)
        {
            if (panelCnt >= 0 && panelCnt < GroupUcImagePanelCorrectAnswer.Count)
            {
                ShowCorrectAnswer(GroupUcImagePanelCorrectAnswer[panelCnt], imageInfo);
            }
        }

        private void ShowCorrectAnswer(UcImagePanel panel, SheetImageInfo imageInfo)
        {
            panel.ImageInfo = imageInfo;
            if (imageInfo == null)
            {
                panel.ClearImage();
                return;
            }
            panel.CreateImage(this);
        }

        /// <summary>Shows the sheet of the window's own answer under its ink canvas.</summary>
        private void SetImageAnswer(SheetImageInfo imageInfo)
        {
            ShowSheet(ucImagePanelAnswer, InkCanvas1, imageInfo);
        }

        /// <summary>Shows the sheet of the added question panelCnt under its ink canvas.</summary>
        private void SetGroupImageAnswer(SheetImageInfo imageInfo)
        {
            // The window's own canvas stands first in GroupInkCanvas, the added ones after it.
            if (panelCnt >= 0 && panelCnt < GroupUcImagePanelAnswer.Count && panelCnt + 1 < GroupInkCanvas.Count)
            {
                ShowSheet(GroupUcImagePanelAnswer[panelCnt], GroupInkCanvas[panelCnt + 1], imageInfo);
            }
        }

        /// <summary>
        /// The whole sheet is shown (without the mono image, which is cut to the answer area) and
        /// the ink canvas gets the sheet's size, so ink and comments stay in sheet coordinates
        /// (as they are saved) whatever answer area is shown.
        /// </summary>
        private void ShowSheet(UcImagePanel panel, InkAndStampCanvas canvas, SheetImageInfo answerInfo)
        {
            if (answerInfo == null || string.IsNullOrEmpty(answerInfo.FilePath) || !File.Exists(answerInfo.FilePath))
            {
                return;
            }
            int width, height;
            float resolutionX, resolutionY;
            ImageControler.GetImageProperty(answerInfo.FilePath, out width, out height, out resolutionX, out resolutionY);
            var sheetRect_mm = new Rect(0, 0, width / resolutionX * 25.4, height / resolutionY * 25.4);
            var sheetInfo = new SheetImageInfo(answerInfo.FilePath, "", sheetRect_mm, 96, 96, SheetImageInfo.Type.Type1, questionName, false, answerInfo.IsLight);
            panel.ImageInfo = sheetInfo;
            panel.CreateImage(this);
            canvas.Width = sheetInfo.Width;
            canvas.Height = sheetInfo.Height;
        }

        /// <summary>
        /// The answer area (PartRect and the margin around it) of the shown question in sheet
        /// pixels, with the same margin rule as the saved images.
        /// </summary>
        private Rect GetAnswerAreaRect_pix()
        {
            double extension = ImageInfoAnswer == null ? 0 : ImageInfoAnswer.ExtensionArea_mm;
            double sheetWidth = ImageInfoAnswer == null ? double.MaxValue : ImageInfoAnswer.Width;
            double sheetHeight = ImageInfoAnswer == null ? double.MaxValue : ImageInfoAnswer.Height;
            Rect rect_mm = PartRect;
            if (PartRect.X - extension > 0 && PartRect.Y - extension > 0 &&
                PartRect.Width + extension * 2 < sheetWidth && PartRect.Height + extension * 2 < sheetHeight)
            {
                rect_mm = new Rect(PartRect.X - extension, PartRect.Y - extension, PartRect.Width + extension * 2, PartRect.Height + extension * 2);
            }
            return new Rect(ImageControler.ConvertMillimeterToPixel(rect_mm.X, 96d), ImageControler.ConvertMillimeterToPixel(rect_mm.Y, 96d),
                            ImageControler.ConvertMillimeterToPixel(rect_mm.Width, 96d), ImageControler.ConvertMillimeterToPixel(rect_mm.Height, 96d));
        }

        /// <summary>
        /// Shows the answer area of the sheet: the view is fitted to the area (TransformScale)
        /// and scrolled to it.
        /// </summary>
        private void SetSplitImageWindow(Rect partRect, RotateEnum rotateAngle)
        {
            if (!this.IsLoaded || borderImagePanelAnswer.ActualWidth <= 0 || partRect.Width <= 0 || partRect.Height <= 0)
            {
                // Before the window is laid out the area is shown from Window_ContentRendered.
                return;
            }
            TransformScale(scale);
            if (ucImagePanelCorrectAnswer.ActualWidth > 0 && ucImagePanelCorrectAnswer.ActualHeight > 0)
            {
                TransformScale_CorrectAnswer(scale);
            }
            SetPartRectToImagePanel();
        }

        /// <summary>Scrolls the selected column to its answer area.</summary>
        private void SetPartRectToImagePanel()
        {
            if (scrlImagePanelAnswer == null || PartRect.Width <= 0)
            {
                return;
            }
            scrlImagePanelAnswer.UpdateLayout();
            Transform transform = ucImagePanelAnswer.LayoutTransform ?? Transform.Identity;
            double sheetWidth = double.IsNaN(InkCanvas1.Width) ? ucImagePanelAnswer.ActualWidth : InkCanvas1.Width;
            double sheetHeight = double.IsNaN(InkCanvas1.Height) ? ucImagePanelAnswer.ActualHeight : InkCanvas1.Height;
            // A layout transform puts the turned sheet's bounds at 0,0, so the area's place is
            // measured from those bounds.
            Rect sheetBounds = transform.TransformBounds(new Rect(0, 0, sheetWidth, sheetHeight));
            Rect areaBounds = transform.TransformBounds(GetAnswerAreaRect_pix());
            scrlImagePanelAnswer.ScrollToHorizontalOffset(areaBounds.X - sheetBounds.X);
            scrlImagePanelAnswer.ScrollToVerticalOffset(areaBounds.Y - sheetBounds.Y);
        }

        /// <summary>
        /// Applies the answer area margin of the settings (DigitalScoring_extensionArea_mm) to the
        /// shown question and shows its area again.
        /// </summary>
        private void UpdateExtensionArea()
        {
            double extensionAreaMM;
            if (!double.TryParse(ConfigControler.GetUserConfigOrApplicationConfigValue("DigitalScoring_extensionArea_mm", "0.0"), out extensionAreaMM))
            {
                extensionAreaMM = 0.0;
            }
            if (ImageInfoAnswer != null)
            {
                ImageInfoAnswer.SetExtensionArea(extensionAreaMM);
            }
            if (GroupImageInfoAnswerList != null && SelectedIndex >= 0 && SelectedIndex < GroupImageInfoAnswerList.Count
                && GroupImageInfoAnswerList[SelectedIndex] != ImageInfoAnswer)
            {
                GroupImageInfoAnswerList[SelectedIndex].SetExtensionArea(extensionAreaMM);
            }
            if (this.IsLoaded)
            {
                SetPartRectToImagePanel();
            }
        }

        /// <summary>Releases the images of every column.</summary>
        public void DisposeImage()
        {
            var panels = new List<UcImagePanel> { ucImagePanelAnswer, ucImagePanelCorrectAnswer };
            if (GroupUcImagePanelAnswer != null)
            {
                panels.AddRange(GroupUcImagePanelAnswer);
            }
            if (GroupUcImagePanelCorrectAnswer != null)
            {
                panels.AddRange(GroupUcImagePanelCorrectAnswer);
            }
            foreach (UcImagePanel panel in panels.Where(p => p != null).Distinct())
            {
                panel.ClearImage();
            }
        }

        #endregion

        #region 読み込み

        /// <summary>
        /// Opened for one answer (no group lists given) the question's data is put into
        /// one-entry group lists; then the saved ink and comments of the sheet are loaded into
        /// every column, the settings are read and the score is shown.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowControler.SetToWindow(this, WINDOW_NAME);
            if (GroupAllotment == null)
            {
                GroupAllotment = new List<decimal> { Allotment };
            }
            if (GroupAllotmentPartial == null)
            {
                GroupAllotmentPartial = new List<decimal> { AllotmentPartial };
            }
            if (InputScoreList == null)
            {
                InputScoreList = new List<decimal> { InputScore };
            }
            if (GroupScoringType == null)
            {
                GroupScoringType = new List<ScoringTypeEnum> { scoringType };
            }
            if (GroupSymbolCorrect == null)
            {
                GroupSymbolCorrect = new List<string> { symbolCorrect };
                GroupSymbolPartial = new List<string> { symbolPartial };
                GroupSymbolIncorrect = new List<string> { symbolIncorrect };
            }
            if (GroupScoringCriteriaTable == null)
            {
                GroupScoringCriteriaTable = new List<DataTable> { scoringCriteriaTable };
            }
            if (GroupImageInfoAnswerList.Count == 0 && ImageInfoAnswer != null)
            {
                GroupImageInfoAnswerList.Add(ImageInfoAnswer);
            }
            if (GroupScoreStrs.Length > 0 && GroupScoreStrs[0] == null)
            {
                GroupScoreStrs[0] = _scoreStr;
                GroupScore[0] = DigitalScoringIF.CreateCellValueToScore(_scoreStr, Allotment, symbolCorrect, symbolPartial, symbolIncorrect);
            }
            Allotment = GroupAllotment[0];
            AllotmentPartial = GroupAllotmentPartial.Count > 0 ? GroupAllotmentPartial[0] : AllotmentPartial;

            double? savedScale = PartRect.Width > 0 ? DigitalScoringIF.GetScaleFromFile(ScaleFilePath, PartRect.Width, PartRect.Height) : null;
            scale = savedScale ?? 1.0;
            GroupScaleList.Clear();
            for (int i = 0; i < GroupInkCanvas.Count; i++)
            {
                GroupScaleList.Add(scale);
                GroupInkCanvas[i].isGroup = true;
                GroupInkCanvas[i].GroupInkCanvas = GroupInkCanvas;
                GroupInkCanvas[i].selectGroupIndex = i;
            }
            LoadSavedInkAndComments();

            if (IsABCscoring)
            {
                ucHandWritingScoring.IsABCScoring = true;
            }
            ucHandWritingScoring.Allotment = Allotment;
            ucHandWritingScoring.DefaultAllotmentTriangle = AllotmentPartial;
            ucHandWritingScoring.tbxInputScore.Text = InputScoreList.Count > 0 ? InputScoreList[0].ToString() : InputScore.ToString();
            GetValueFromUserConfig();
            GetDrawingSymbolSettingFromUserConfig();
            GetChkAddStampFromConfig();
            groupPenColorChange();
            try
            {
                SetScore();
            }
            catch (ArgumentException)
            {
                // SetScore knows the hand-scored types only; for another type the dialog still
                // opens, its score kept as the string it was given.
            }
            if (notScoring)
            {
                // Opened to take the score back: the question's comments go and it becomes unscored.
                foreach (InkAndStampCanvas canvas in GroupInkCanvas)
                {
                    foreach (StampItem stamp in canvas.TextStamps.Where(s => s.Remark == questionName).ToList())
                    {
                        canvas.Children.Remove(stamp);
                        canvas.TextStamps.Remove(stamp);
                    }
                }
                _scoreStr = "";
                _score = null;
                if (GroupScoreStrs.Length > 0)
                {
                    GroupScoreStrs[0] = "";
                    GroupScore[0] = null;
                }
            }
        }

        /// <summary>
        /// The saved strokes of the sheet (one collection shared by the columns) and its saved
        /// comments go onto every column's canvas.
        /// </summary>
        private void LoadSavedInkAndComments()
        {
            if (string.IsNullOrEmpty(StrokesFilePath))
            {
                return;
            }
            string strokesPath = InkImagePathGetterIF.GetFilePath(StrokesFilePath);
            if (!string.IsNullOrEmpty(strokesPath) && File.Exists(strokesPath))
            {
                StrokeCollection strokes;
                using (var stream = new FileStream(strokesPath, FileMode.Open, FileAccess.Read))
                {
                    strokes = new StrokeCollection(stream);
                }
                foreach (InkAndStampCanvas canvas in GroupInkCanvas)
                {
                    canvas.Strokes = strokes;
                }
            }
            string stampPath = InkImagePathGetterIF.GetFilePath(StrokesFilePath.Replace(".isf", ".stamp"));
            if (!string.IsNullOrEmpty(stampPath) && File.Exists(stampPath))
            {
                for (int i = 0; i < GroupInkCanvas.Count; i++)
                {
                    SheetImageInfo info = i < GroupImageInfoAnswerList.Count ? GroupImageInfoAnswerList[i] : ImageInfoAnswer;
                    try
                    {
                        GroupInkCanvas[i].TextStampLoad(stampPath, true, info);
                    }
                    catch (AggregateStampLoadException ex)
                    {
                        string logDirectory = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                        if (logDirectory == null || !Directory.Exists(logDirectory))
                        {
                            logDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        }
                        OutputException.OutputExceptionFile(ex, Path.Combine(logDirectory, "Log"), true);
                        Core.Forms.ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "コメントの読み込みに失敗しました", ex.ToString());
                    }
                }
            }
        }

        /// <summary>Once shown, the column double clicked in the list is selected and its area shown.</summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (IsFinished_FirstWindowContentRendered)
            {
                return;
            }
            IsFinished_FirstWindowContentRendered = true;
            int index = Math.Max(0, Math.Min(DoubleClickGroupIndex, GroupInkCanvas.Count - 1));
            selectCanvas(GroupInkCanvas[index], true);
            TransformScale(scale);
            TransformScale_CorrectAnswer(scale);
            SetPartRectToImagePanel();
            IsFinished_FirstWindowLayoutUpdated_AfterWindowSizeChanged = true;
        }

        /// <summary>After the window size changed the answer area is fitted again.</summary>
        private void Window_LayoutUpdated(object sender, EventArgs e)
        {
            if (!IsFinished_FirstWindowContentRendered || IsFinished_FirstWindowLayoutUpdated_AfterWindowSizeChanged)
            {
                return;
            }
            IsFinished_FirstWindowLayoutUpdated_AfterWindowSizeChanged = true;
            TransformScale(scale);
            if (ucImagePanelCorrectAnswer.ActualWidth > 0 && ucImagePanelCorrectAnswer.ActualHeight > 0)
            {
                TransformScale_CorrectAnswer(scale);
            }
            SetPartRectToImagePanel();
        }

        #endregion

        #region 採点

        /// <summary>The score of the shown question is kept where the caller reads it.</summary>
        private void CommitScore()
        {
            _scoreStr = ScoreStr;
            if (SelectedIndex >= 0 && SelectedIndex < GroupScoreStrs.Length)
            {
                GroupScoreStrs[SelectedIndex] = _scoreStr;
                GroupScore[SelectedIndex] = _score;
            }
            ucImagePanelAnswer.Score = _score;
        }

        private void UcHandWritingScoring_CheckedCircleButton(object sender, RoutedEventArgs e)
        {
            _score = Allotment;
            CommitScore();
        }

        private void UcHandWritingScoring_CheckedCrossButton(object sender, RoutedEventArgs e)
        {
            _score = 0;
            CommitScore();
        }

        private void UcHandWritingScoring_CheckedTriangleButton(object sender, RoutedEventArgs e)
        {
            // △ gives the partial score typed into the scoring control (its default otherwise).
            decimal partial;
            if (!decimal.TryParse(ucHandWritingScoring.tbxInputScore.Text, out partial))
            {
                partial = ucHandWritingScoring.AllotmentTriangle;
            }
            _score = partial;
            CommitScore();
        }

        private void ucPointAdditionAndDeduction_ValueChanged(object sender, RoutedEventArgs e)
        {
            _score = ucPointAdditionAndDeduction.Score;
            ucHandWritingScoring.Score = _score;
            CommitScore();
        }

        /// <summary>The score typed into the scoring control is kept for the shown question.</summary>
        private void TextBoxLostFocus(object sender, EventArgs e)
        {
            decimal typed;
            if (decimal.TryParse(ucHandWritingScoring.tbxInputScore.Text, out typed))
            {
                InputScore = typed;
                if (InputScoreList != null && SelectedIndex >= 0 && SelectedIndex < InputScoreList.Count)
                {
                    InputScoreList[SelectedIndex] = typed;
                }
            }
        }

        /// <summary>Keeps the score typed for the shown question (after ○ or ×).</summary>
        private void InputScoreListUpdate()
        {
            TextBoxLostFocus(this, EventArgs.Empty);
            CommitScore();
        }

        /// <summary>
        /// After a question is scored the next column is selected; after the last one the next
        /// sheet is opened when the window moves through sheets.
        /// </summary>
        private void GroupScoringNextAction()
        {
            if (SelectedIndex + 1 < GroupInkCanvas.Count)
            {
                selectCanvas(GroupInkCanvas[SelectedIndex + 1], false);
                TransformScale(scale);
                SetPartRectToImagePanel();
            }
            else if (UseNextAndPrevButton)
            {
                GoTo(NextActionEnum.next);
            }
        }

        private void GoTo(NextActionEnum nextAction)
        {
            CommitScore();
            NextAction = nextAction;
            Close();
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            GoTo(NextActionEnum.prev);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            GoTo(NextActionEnum.next);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            GoTo(NextActionEnum.none);
        }

        /// <summary>
        /// Keys (FormSettingKeyBinding): ○ × △, previous and next answer, close, next question,
        /// zoom, unscored, comment history, partial scores 0-9.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.FocusedElement is TextBox)
            {
                return;
            }
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == keyCorrect)
            {
                ucHandWritingScoring.scoringCircle(this, new RoutedEventArgs());
            }
            else if (key == keyIncorrect)
            {
                ucHandWritingScoring.scoringCross(this, new RoutedEventArgs());
            }
            else if (key == keyPartialCorrect)
            {
                UcHandWritingScoring_CheckedTriangleButton(this, new RoutedEventArgs());
            }
            else if (key == keyPrevImage)
            {
                if (UseNextAndPrevButton)
                {
                    GoTo(NextActionEnum.prev);
                }
            }
            else if (key == keyNextImage)
            {
                if (UseNextAndPrevButton)
                {
                    GoTo(NextActionEnum.next);
                }
            }
            else if (key == keyGotoScoring)
            {
                GoTo(NextActionEnum.none);
            }
            else if (key == keyNextQuestion)
            {
                GroupScoringNextAction();
            }
            else if (key == keyZoomIn)
            {
                TransformScale(scale + 0.1);
            }
            else if (key == keyZoomOut)
            {
                TransformScale(scale - 0.1);
            }
            else if (key == keyScoringKeyBindingNotScoring)
            {
                _score = null;
                ucHandWritingScoring.Score = null;
                CommitScore();
            }
            else if (key == keyCommentHistory)
            {
                setCommentForHistory();
            }
            else
            {
                Key[] keys = { keyPartialScore_Zero, keyPartialScore_One, keyPartialScore_Two, keyPartialScore_Three, keyPartialScore_Four,
                               keyPartialScore_Five, keyPartialScore_Six, keyPartialScore_Seven, keyPartialScore_Eight, keyPartialScore_Nine };
                int partialScore = Array.IndexOf(keys, key);
                if (partialScore < 0)
                {
                    return;
                }
                ucHandWritingScoring.tbxInputScore.Text = partialScore.ToString();
                ucHandWritingScoring.ontbx_keyDown = true;
                TextBoxLostFocus(this, EventArgs.Empty);
            }
            e.Handled = true;
        }

        #endregion

        #region 手書き・コメント

        /// <summary>
        /// A click on a column's canvas selects that column; in the text mode of the tool box it
        /// adds a comment at the clicked point (on every column).
        /// </summary>
        private void InkCanvas1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var canvas = sender as InkAndStampCanvas;
            if (canvas == null)
            {
                return;
            }
            if (canvas != InkCanvas1)
            {
                selectCanvas(canvas, false);
                TransformScale(scale);
            }
            if (ucHandWritingToolBox.SelectedEditingMode != UcHandWritingToolBox.EditingModeEnum.Text || e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            Point point = e.GetPosition(InkCanvas1);
            var window = new WindowInputText
            {
                Owner = this,
                inkCanvas = InkCanvas1,
                FontSize = ucHandWritingToolBox.FontSize,
                FontColor = ucHandWritingToolBox.PenColor
            };
            if (window.ShowDialog() == true)
            {
                bool writingStyle = GetTextInputMode(window);
                InkCanvas1.AddText(window.Text, point.X, point.Y, window.FontSize, window.FontColor, false, questionName, 1.0, 1.0, writingStyle, window.GroupAddTextTime);
                groupTextAdd(writingStyle, window, point);
                SetConfigInputTextMode(window, window.FontSize.ToString());
            }
            e.Handled = true;
        }

        /// <summary>The pen of the tool box (mode, weight, colour) goes to every column.</summary>
        private void ucHandWritingToolBox_PenSettingChanged(object sender, EventArgs e)
        {
            InkCanvas1.EditingMode = ucHandWritingToolBox.InkCanvasEditingMode;
            InkAndStampCanvas.CustomModeEnum customMode;
            switch (ucHandWritingToolBox.SelectedEditingMode)
            {
                case UcHandWritingToolBox.EditingModeEnum.Line:
                    customMode = InkAndStampCanvas.CustomModeEnum.Line;
                    break;
                case UcHandWritingToolBox.EditingModeEnum.Text:
                    customMode = InkAndStampCanvas.CustomModeEnum.Text;
                    break;
                default:
                    customMode = InkAndStampCanvas.CustomModeEnum.Nomal;
                    break;
            }
            foreach (InkAndStampCanvas canvas in GroupInkCanvas)
            {
                canvas.CustomMode = customMode;
            }
            InkCanvas1.DefaultDrawingAttributes.Width = ucHandWritingToolBox.PenWidth;
            InkCanvas1.DefaultDrawingAttributes.Height = ucHandWritingToolBox.PenHeight;
            InkCanvas1.EraserShape = ucHandWritingToolBox.EraserShape;
            groupPenColorChange();
        }

        private void ucHandWritingToolBox_ClickedUndoButton(object sender, EventArgs e)
        {
            InkCanvas1.Undo();
        }

        private void ucHandWritingToolBox_ClickedRedoButton(object sender, EventArgs e)
        {
            InkCanvas1.Redo();
        }

        private void ucHandWritingToolBox_ClickedZoomInButton(object sender, EventArgs e)
        {
            TransformScale(scale + 0.1);
        }

        private void ucHandWritingToolBox_ClickedZoomOutButton(object sender, EventArgs e)
        {
            TransformScale(scale - 0.1);
        }

        /// <summary>
        /// A comment added or changed on the shown column is put on the other columns (same
        /// sheet) under the same add time, or changed there.
        /// </summary>
        private void groupTextAdd(bool writingStyle, WindowInputText window, Point point)
        {
            groupTextAdd(writingStyle, window.Text, point.X, point.Y, window.FontColor, window.FontSize, window.GroupAddTextTime);
        }

        private void groupTextAdd(bool writingStyle, string text, double locationX, double locationY, Color color, double fontSize, string groupTextAddTime)
        {
            foreach (InkAndStampCanvas canvas in GroupInkCanvas)
            {
                if (canvas == InkCanvas1)
                {
                    continue;
                }
                StampItem existing = canvas.TextStamps.FirstOrDefault(s => s.GroupTextAddTime == groupTextAddTime);
                if (existing != null)
                {
                    canvas.Children.Remove(existing);
                    canvas.TextStamps.Remove(existing);
                }
                canvas.AddText(text, locationX, locationY, fontSize, color, false, questionName, 1.0, 1.0, writingStyle, groupTextAddTime);
            }
        }

        /// <summary>The edited comment is measured again for its new text.</summary>
        private void txtBox_ReSize(WindowInputText window, StampItem stamp, dynamic txtBlk)
        {
            stamp.Width = double.NaN;
            stamp.Height = double.NaN;
            stamp.InvalidateMeasure();
        }

        /// <summary>The comment's size, colour and writing direction are kept for the next comment.</summary>
        private void SetConfigInputTextMode(WindowInputText window, string newFontSize)
        {
            ConfigControler.SetUserConfigValue("HandWritingFontSize", newFontSize);
            ConfigControler.SetUserConfigValue("HandWritingFontColor", window.FontColor.ToString());
            ConfigControler.SetUserConfigValue("HandWritingFontInputMode", GetTextInputMode(window).ToString());
        }

        /// <summary>On a cancelled edit the writing direction goes back to the comment's own.</summary>
        private void SetCancelControl(WindowInputText window, bool writingStyle)
        {
            if (writingStyle)
            {
                window.rbtnInputMode_VerticalWriting.IsChecked = true;
            }
            else
            {
                window.rbtnInputMode_HorizontalWriting.IsChecked = true;
            }
        }

        #endregion
    }
}
