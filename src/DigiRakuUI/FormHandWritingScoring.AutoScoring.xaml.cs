/*
 * Provides the bulk actions of the handwriting scoring window: setting every visible answer panel
 * back to unscored, and auto-scoring visible panels by recognizing characters in each panel's
 * image region and comparing them with correct answers loaded from the SQLite database.
 * GetCorrectAnswer fills the correct-answer fields that UpdateAutoScoringButtonVisibility and the
 * auto-scoring loop read. The scoring calls act on the container's currently selected panel, so
 * both bulk actions move the selection panel by panel and score whatever is selected. Further
 * handlers set up the panel container when it loads and enter scoring mode when a panel is
 * double-clicked.
 */
using Core.Forms;
using Definition;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DigiRakuUI
{
    /// <summary>
    /// FormHandWritingScoring.xaml の相互作用ロジック
    /// </summary>
    public partial class FormHandWritingScoring : Window
    {
        /// <summary>
        /// Resets visible panels one at a time by making each the selected panel and running
        /// Not_Scoring on it, then leaves only the first visible panel selected and scrolls to the
        /// top; panels hidden by the filter keep their scores.
        /// </summary>
        private void AllNotScored_Click(object sender, RoutedEventArgs e)
        {
            // With every panel filtered out there is nothing to reset, and this check also
            // guarantees uc_first is non-null after the loop.
            if (ucImagePanelContainer.ImagePanels.Where(x => x.IsVisible).Count() == 0)
            {
                System.Windows.MessageBox.Show("解答欄が表示されていません。\nフィルタを確認してください。",
                    Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (System.Windows.MessageBox.Show("表示されている全ての解答欄が未採点になりますがよろしいでしょうか。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                UcImagePanel uc_first = null;
                foreach (UcImagePanel uc in ucImagePanelContainer.ImagePanels)
                {
                    if (uc.IsVisible)
                    {
                        // Not_Scoring works on the selected panel, so the selection has to be set
                        // before the call and then committed by ComfirmSelectedPanel.
                        ucImagePanelContainer.SelectedImagePanel = uc;
                        Not_Scoring();
                        ucImagePanelContainer.ComfirmSelectedPanel();
                        // Only the first visible panel keeps its Selected flag; every later one is
                        // cleared as soon as it has been processed.
                        if (uc_first == null)
                        {
                            uc_first = uc;
                        }
                        else
                        {
                            uc.Selected = false;
                        }
                    }
                }
                uc_first.Selected = true;
                ucImagePanelContainer.ImagePanels.Select(x => x == uc_first);
                // Refreshes the scoring display for the first panel, which is selected again.
                setScoringData();
                scrlImagePanels.ScrollToTop();
            }
        }

        /// <summary>
        /// Runs auto-scoring after a Yes confirmation, with the window disabled for the whole run
        /// so no other input can interleave; the finally block enables it again even after a
        /// failure.
        /// </summary>
        private void btnAutoScoring_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("自動採点を行いますか？", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Without a visible panel, AutoScoringInMatomete's FirstOrDefault would return
                // null, so the run is refused here.
                if (ucImagePanelContainer.ImagePanels.Where(x => x.IsVisible).Count() == 0)
                {
                    System.Windows.MessageBox.Show("解答欄が表示されていません。\nフィルタを確認してください。",
                        Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                try
                {
                    this.IsEnabled = false;

                    AutoScoringInMatomete();
                }
                catch (Exception ex)
                {
                    // If RootSaveDirectoryPath is unset or names a folder that does not exist, the
                    // exception log goes to Desktop\Log instead.
                    string dirReportOut = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    if (dirReportOut == null || Directory.Exists(dirReportOut) == false)
                    {
                        dirReportOut = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    dirReportOut = Path.Combine(dirReportOut, "Log");
                    Core.OutputException.OutputExceptionFile(ex, dirReportOut, true);
                    ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                        , "まとめて採点の処理に失敗しました。", ex.ToString());
                }
                finally
                {
                    this.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Selects the first visible panel, then inside a loading-ring dialog walks the visible
        /// panels in order, recognizes each one's image region and scores the container's selected
        /// panel as correct or incorrect, advancing the selection by one each time. The loop
        /// variable supplies only the image; scoring applies to the selection, so the two have to
        /// advance together.
        /// </summary>
        private void AutoScoringInMatomete() { 
            // Working pool for MarkMatchOR scoring: each matched answer is removed from it, so one
            // correct answer can be credited only once within a round of group questions.
            List<string> groupCorrectAnswerCharacter = new List<string>();

            var uc = ucImagePanelContainer.ImagePanels.FirstOrDefault(p => { return p.IsVisible; });
            int index = ucImagePanelContainer.ImagePanels.IndexOf(uc);
            ucImagePanelContainer.SelectedImagePanelIndex = index;
            // In group mode the group stack is also positioned on the first visible panel's group,
            // so that group's answer panels are the ones shown.
            if (IsGroup)
            {
                ucImagePanelContainer.SelectedImagePanel = uc;
                int groupIndex = GroupQuestionName.IndexOf(uc.ShowGroupQuestionName);
                ucImagePanelContainer.GroupStackPanelIndex = groupIndex;
            }

            using (var loadingRing = new Core.FormLoadingRing((sender2, e2) =>
            {
                // UI changes inside the loop go through Dispatcher.Invoke; recognition itself runs
                // outside those calls.
                foreach (var uc2 in ucImagePanelContainer.ImagePanels.Where(p => { return p.IsVisible; }))
                {
                    var imageInfo = uc2.ImageInfo;
                    string filePath = imageInfo.FilePath; Rect rect_mm = imageInfo.Rect_mm; int rotateAngle = imageInfo.RotateAngle;
                    if (IsGroup)
                    {
                        int groupIndex = GroupQuestionName.IndexOf(uc2.ShowGroupQuestionName);
                        // Group index 0 marks the start of a new round, so the pool is refilled
                        // and answers consumed earlier can be matched again. Example: answers
                        // ["A","B"]; group 0 reads "B" and consumes it, group 1 reading "B" fails,
                        // and the next group 0 starts from ["A","B"] again.
                        if (groupIndex == 0)
                        {
                            groupCorrectAnswerCharacter = new List<string>(_groupCorrectAnswerCharacter);
                        }
                        // A group name missing from GroupQuestionName gives index -1, and this
                        // indexer then throws; the caller's catch reports that.
                        var correctAnswer = _groupCorrectAnswerCharacter[groupIndex];
                        var crType = Core.CharacterRecognition.GetCharacterRecognitionType(correctAnswer);
                        // An answer with no recognition type, such as the empty string stored for
                        // a question without settings, leaves the panel's score untouched and only
                        // moves the selection on.
                        if (crType == Core.CharacterRecognition.CharacterRecognitionTypeEnum.None)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                ucImagePanelContainer.SelectNext(1);
                                setScoringData();
                            }));
                        }
                        else
                        {
                            // In group mode the recognition type comes from this group's own
                            // correct answer, not from the form-level characterRecognitionType.
                            var result = RecognizeCharacter(filePath, rect_mm, rotateAngle, crType);
                            bool isMatch = false;
                            // For MarkMatchOR the result must equal one of the answers still in
                            // the pool and consumes it; otherwise it only needs to appear inside
                            // this group's correct answer.
                            if (scoringType == Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR ||
                                scoringType == Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR)
                            {
                                isMatch = IsMatchCorrectSpecialType(result, groupCorrectAnswerCharacter);
                            }
                            else
                            {
                                isMatch = IsMatchCorrect(result, correctAnswer);
                            }

                            if (isMatch == true)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    Scoring_Correct();
                                    ucImagePanelContainer.ComfirmSelectedPanel();
                                    ucImagePanelContainer.SelectNext(1);
                                    setScoringData();
                                }));
                            }
                            else
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    Scoring_Incorrect();
                                    ucImagePanelContainer.ComfirmSelectedPanel();
                                    ucImagePanelContainer.SelectNext(1);
                                    setScoringData();
                                }));
                            }
                        }
                    }
                    else
                    {
                        // Single-question mode recognizes with the form-level type and compares
                        // against the one correct answer string.
                        if (IsMatchCorrect(RecognizeCharacter(filePath, rect_mm, rotateAngle, characterRecognitionType), _correctAnswerCharacter) == true)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                Scoring_Correct();
                                ucImagePanelContainer.ComfirmSelectedPanel();
                                ucImagePanelContainer.SelectNext(1);
                            }));
                        }
                        else
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                Scoring_Incorrect();
                                ucImagePanelContainer.ComfirmSelectedPanel();
                                ucImagePanelContainer.SelectNext(1);
                            }));
                        }
                    }

                    // Scrolling after every panel keeps the panel currently being scored in view
                    // while the run progresses.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScrollToSelectImagePanel();
                    }));
                }
            }))
            {
                loadingRing.ShowDialog();
            }
        }

        /// <summary>
        /// Converts the millimetre rectangle to pixels using the image file's own resolution,
        /// builds a line-removed monochrome bitmap with DeleteLine, cuts the region out as a mono
        /// array using two thresholds, and passes it to Recognition3 with the rotation and flip.
        /// Right270 maps to Left90, only Right180 also sets a flip, and any other value throws
        /// ArgumentException.
        /// </summary>
        private string RecognizeCharacter(string imageFilePath, Rect rect_mm, int angle, Core.CharacterRecognition.CharacterRecognitionTypeEnum characterRecognitionType)
        {
            Core.CharacterRecognition.RotateAngleEnum rotate;
            System.Drawing.RotateFlipType flip = System.Drawing.RotateFlipType.RotateNoneFlipNone;
            switch (rotateAngle)
            {
                case Enums.RotateEnum.Right0:
                    rotate = Core.CharacterRecognition.RotateAngleEnum.NotRotate;
                    break;
                case Enums.RotateEnum.Right90:
                    rotate = Core.CharacterRecognition.RotateAngleEnum.Right90;
                    break;
                case Enums.RotateEnum.Right180:
                    rotate = Core.CharacterRecognition.RotateAngleEnum.Right180;
                    flip = System.Drawing.RotateFlipType.Rotate180FlipNone;
                    break;
                case Enums.RotateEnum.Right270:
                    rotate = Core.CharacterRecognition.RotateAngleEnum.Left90;
                    break;
                default:
                    throw new ArgumentException();
            }

            int x_pxl, y_pxl, width_pxl, height_pxl;
            float resolutionX, resolutionY;
            byte[] imageData;
            // The file image and its copy are disposed before DeleteLine runs; only the raw bytes,
            // the resolutions and the pixel rectangle are carried forward.
            using (var img = System.Drawing.Image.FromFile(imageFilePath))
            {
                using (var bitmap = new Bitmap(img))
                {
                    // Copying the source resolution onto the bitmap makes the DPI read back below,
                    // and so the millimetre-to-pixel conversion, follow the image file.
                    bitmap.SetResolution(img.HorizontalResolution, img.VerticalResolution);
                    int width, height;
                    Core.ImageControler.GetImageProperty(bitmap, out width, out height, out resolutionX, out resolutionY);
                    uint m_i_stride;
                    Core.ImageControler.GetByteArray(bitmap, out imageData, out m_i_stride);

                    // Each converted coordinate is truncated toward zero by the int cast, so
                    // fractional pixels are dropped.
                    x_pxl = (int)Core.ImageControler.ConvertMillimeterToPixel(rect_mm.X, resolutionX);
                    y_pxl = (int)Core.ImageControler.ConvertMillimeterToPixel(rect_mm.Y, resolutionY);
                    width_pxl = (int)Core.ImageControler.ConvertMillimeterToPixel(rect_mm.Width, resolutionX);
                    height_pxl = (int)Core.ImageControler.ConvertMillimeterToPixel(rect_mm.Height, resolutionY);
                }
            }

            using (Bitmap monoBitmap = Core.CharacterRecognition.DeleteLine(imageData, imageFilePath, resolutionX, resolutionY, ""))
            {
                int monoWidth, monoHeight;
                float monoResolutionX, monoResolutionY;
                Core.ImageControler.GetImageProperty(monoBitmap, out monoWidth, out monoHeight, out monoResolutionX, out monoResolutionY);

                // Both thresholds come from user or application configuration, falling back to
                // 0.92 and 0.7 when neither is set.
                float threshold1 = Core.ConfigControler.GetUserConfigOrApplicationConfigValue<float>("CharacterRecognition_Threshold1", 0.92f);
                float threshold2 = Core.ConfigControler.GetUserConfigOrApplicationConfigValue<float>("CharacterRecognition_Threshold2", 0.7f);

                Core.ImageControler.GetByteArray(monoBitmap, out byte[] m_a_data, out uint m_i_stride);
                byte[] a_monoData = Core.CharacterRecognition.GetMonoArray(monoBitmap, m_a_data, m_i_stride, x_pxl, y_pxl,
                    width_pxl, height_pxl, out int m_w_stride_return, out int m_w_max, threshold1, threshold2);

                // The region's pixel width and height describe the mono array, while the
                // monochrome bitmap's own resolution is passed alongside it.
                return Core.CharacterRecognition.Recognition3(a_monoData, width_pxl, height_pxl, out int scale, characterRecognitionType, rotate, monoResolutionX, monoResolutionY, monoBitmap, true, flip);
            }
        }

        /// <summary>
        /// Loads recognition settings for the parent data unit. In group mode it adds one entry per
        /// group question name, in the order of _groupQuestionName, so list positions match group
        /// indexes; a question without a setting gets an empty string. Entries are added to the
        /// existing list without clearing it.
        /// </summary>
        private void GetCorrectAnswer()
        {
            // If scannedDataEntity is not a ScannedDataEntityUseDataUnit, the as-cast yields null
            // and reading parentDataUnitID throws.
            long id = (scannedDataEntity as ScannedDataEntityUseDataUnit).parentDataUnitID;
            var dao = new CommonXDAO.CharacterRecognitionDAO(scannedDataEntity.GetConnectionString(), Core.BaseDAO.DBType.SQLite);
            List<Core.CharacterRecognition.CharacterRecognitionSetting> settings = dao.GetCharacterRecognitionSetting(id);
            if (IsGroup)
            {
                foreach (var questionName in _groupQuestionName)
                {
                    // When several settings share a question name, the first one wins.
                    var setting = settings.FirstOrDefault(s => s.QuestionName == questionName);
                    if (setting == null)
                    {
                        _groupCorrectAnswerCharacter.Add(string.Empty);
                    }
                    else
                    {
                        _groupCorrectAnswerCharacter.Add(setting.CorrectAnswer);
                    }
                }
            }
            else
            {
                var setting = settings.FirstOrDefault(s => s.QuestionName == this.questionName);
                _correctAnswerCharacter = setting != null ? setting.CorrectAnswer : string.Empty;
            }
        }

        /// <summary>
        /// The button is always hidden for questionnaires. Otherwise it shows in group mode when at
        /// least one group answer is non-blank, and in single mode whenever a recognition type is
        /// set, whatever _correctAnswerCharacter holds.
        /// </summary>
        private void UpdateAutoScoringButtonVisibility()
        {
            bool visible = false;
            if (isDigiRakuQuestionnaire)
            {
                btnAutoScoring.Visibility = Visibility.Collapsed;
                return;
            }
            if (IsGroup)
            {
                if (_groupCorrectAnswerCharacter != null)
                {
                    if (_groupCorrectAnswerCharacter.Any(a => !string.IsNullOrWhiteSpace(a)))
                    {
                        visible = true;
                    }
                }
            }
            else
            {
                if (characterRecognitionType != Core.CharacterRecognition.CharacterRecognitionTypeEnum.None)
                {
                    visible = true;
                }
            }
            btnAutoScoring.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ScrollToSelectImagePanel()
        {
            var selectedImagePanel = ucImagePanelContainer.SelectedImagePanel;
            if (selectedImagePanel != null)
            {
                // UpdateLayout runs first so that ActualWidth and ActualHeight reflect the panel's
                // current size before it is brought into view.
                selectedImagePanel.UpdateLayout();
                selectedImagePanel.BringIntoView(new Rect(0, 0, selectedImagePanel.ActualWidth, selectedImagePanel.ActualHeight));
            }
        }

        /// <summary>
        /// An empty result never matches; any other result matches when it occurs anywhere in the
        /// correct answer. Example: with the answer "ABC", the results "B" and "AB" both count as
        /// correct, while "D" does not.
        /// </summary>
        private static bool IsMatchCorrect(string recognitionResult, string correctAnswerCharacter)
        {
            if (recognitionResult == string.Empty)
            {
                return false;
            }
            if (correctAnswerCharacter.Contains(recognitionResult))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs an exact element match and removes only the first equal entry, which changes the
        /// caller's list. Example: pool ["ア","イ"] with the result "イ" returns true and leaves
        /// ["ア"].
        /// </summary>
        private static bool IsMatchCorrectSpecialType(string recognitionResult, List<string> groupCorrectAnswer)
        {
            if (groupCorrectAnswer.Contains(recognitionResult))
            {
                groupCorrectAnswer.Remove(recognitionResult);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A left double-click opens scoring mode for the clicked panel, then forces two garbage
        /// collections around the finalizer wait.
        /// </summary>
        private void UcImagePanel_MouseDoubleClick(object sender2, System.Windows.Input.MouseButtonEventArgs e2)
        {
            if (e2.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                try
                {
                    var ucImagePanel = sender2 as UcImagePanel;
                    GoScoringMode(ucImagePanel);
                    GC.Collect();
                    // ファイナライザが実行されオブジェクトが開放されるまで待機します
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    // ExitFrame is queued at Background priority and receives the frame; PushFrame
                    // runs a nested message loop, so queued work of higher priority, such as
                    // layout and rendering, is processed before that callback runs.
                    var frame = new System.Windows.Threading.DispatcherFrame();
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Background,
                            new System.Windows.Threading.DispatcherOperationCallback(ExitFrame), frame);
                    System.Windows.Threading.Dispatcher.PushFrame(frame);
                }
                catch (Exception ex)
                {
                    // The failure path also collects garbage, then logs the exception the same way
                    // as auto-scoring, with the same Desktop fallback.
                    GC.Collect();
                    // ファイナライザが実行されオブジェクトが開放されるまで待機します
                    GC.WaitForPendingFinalizers();
                    string dirReportOut = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    if (dirReportOut == null || Directory.Exists(dirReportOut) == false)
                    {
                        dirReportOut = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    dirReportOut = Path.Combine(dirReportOut, "Log");
                    Core.OutputException.OutputExceptionFile(ex, dirReportOut, true);
                    ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                        , "MouseDoubleClickイベントの処理に失敗しました。", ex.ToString());
                }
            }
        }

        /// <summary>
        /// Equalizes panel widths, auto-fits the scale only if the user has not changed it, and
        /// scrolls to the selected image.
        /// </summary>
        private void UcImagePanelContainer_Loaded(object sender2, RoutedEventArgs e2)
        {
            ucImagePanelContainer.UnificationWidth();
            if (scaleChanged == false)
            {
                AdjustScale();
            }
            ucImagePanelContainer.ScrollToSelectedImage();

            // For questionnaires the selected panel is committed and its text box enabled, focused
            // and fully selected, so typing replaces its content at once.
            if (isDigiRakuQuestionnaire)
            {
                var ucImagePanel = ucImagePanelContainer.SelectedImagePanel;
                if (ucImagePanel != null)
                {
                    ucImagePanelContainer.ComfirmSelectedPanel();
                    ucImagePanel.InputTextBox.IsEnabled = true;
                    ucImagePanel.InputTextBox.Focus();
                    ucImagePanel.InputTextBox.SelectAll();
                }
            }
        }
    }
}
