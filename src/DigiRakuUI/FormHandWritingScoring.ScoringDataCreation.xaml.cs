/*
 * Builds the batch view for scoring handwritten answers. It makes one image panel per answer sheet
 * and attaches a handwriting-ink image and a stamp image to each. When no PNG is found, those
 * images are rendered from the sheet's stroke (.isf) and .stamp files and saved as PNGs. A helper
 * window is shown before any work and closed in the finally block; its canvas hosts each
 * off-screen ink canvas while strokes are saved. After the per-sheet loop, config values,
 * questionnaire-mode controls, dock orientation and sorting are applied, and a Loaded handler on
 * the last panel evens out widths and scale. cmbInit rebuilds the questionnaire filter list from
 * the texts typed into the panels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Core;
using Core.Forms;
using Definition;
using static Definition.Enums;
using Definition.QuestionSetting;
using DigitalScoring;

namespace DigiRakuUI
{
    /// <summary>
    /// 記述問題まとめて採点ウィンドウ
    /// </summary>
    public partial class FormHandWritingScoring : System.Windows.Window
    {
        /// <summary>
        /// Fills the window from ImageInfoAnswer, StrokesFilePaths, StudentInfoList,
        /// Scores/ScoresStr and partRects, which are read by the same index i. The background
        /// worker gets one progress step per panel. Group mode hands the same helper window and
        /// worker to GroupAnswerCreate. setScoringData, GetCorrectAnswer and
        /// UpdateAutoScoringButtonVisibility run only when construction did not throw, because the
        /// catch block closes the window and returns first.
        /// </summary>
        private void createHandWritingScoringData(BackgroundWorkerCustom bgWorker)
        {
            // The helper window is closed in the finally block whatever path the method takes,
            // including the early return from the catch block.
            dammyWindow dammyWindow = new dammyWindow();
            dammyWindow.ShowDialog();
            try
            {
                // One ScaleTransform is shared by the correct-answer grid and the panel container,
                // so any later change to its scale zooms both areas together.
                scaleTransform = new System.Windows.Media.ScaleTransform();
                grdCorrectAnswer.LayoutTransform = scaleTransform;
                ucImagePanelContainer.LayoutTransform = scaleTransform;
                // Defaults to true when neither config has the key; only the correct-answer panel
                // gets this value, while every answer panel is created with false.
                bool isAutoSize = ConfigControler.GetAlluserConfigOrUserConfigValue<bool>("DigitalScoringSymbolAutoSize", true);
                //回答をまとめて表記
                if (IsGroup)
                {
                    // Group mode builds its panels elsewhere, and none of the per-sheet logic
                    // below runs for it.
                    ucImagePanelContainer.IsGroup = true;
                    GroupAnswerCreate(true, dammyWindow, bgWorker);
                }
                else
                {
                    // Single-question mode: one panel per answer sheet.
                    ucImagePanelContainer.IsGroup = false;
                    double? getScale;
                    string questionNameEx;

                    // Size and resolution of the sheet for which transparentBitmap was last
                    // allocated. They start at 0x0 and 96 dpi, and a new bitmap is allocated only
                    // when a sheet differs in any of the four values.
                    int beforWidth;
                    int beforeHeight;
                    float beforeHor;
                    float beforeVer;
                    // One shared bitmap, reused across sheets for rendering stamps and cleared
                    // after each use; it stays null until the first sheet that needs it.
                    RenderTargetBitmap transparentBitmap = null;
                    // Pixel size of the current transparentBitmap, also used to measure and
                    // arrange the stamp canvas; it is 0x0 until a bitmap has been allocated.
                    Size size = new Size();

                    //switch文細分化
                    switch (this.scoringType)
                    {
                        case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:

                            // Selection, ABC and plain user-judged scoring all show the
                            // partial-credit symbol.
                            this.ucHandWritingScoring.VisibilityTriangle = Visibility.Visible;

                            break;
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                            // Full-match scoring has no partial credit, so both the triangle and
                            // the partial allotment labels are hidden.
                            this.ucHandWritingScoring.VisibilityTriangle = Visibility.Collapsed;
                            pnlLabelsAllotmentPartial.Visibility = Visibility.Collapsed;
                            break;
                    }

                    // Reads a saved zoom for the first answer area's size. partRects must not be
                    // empty, because First() would throw and the outer catch would close the
                    // window.
                    getScale = DigitalScoringIF.GetScaleFromFile(this.ScaleFilePath, this.partRects.First().Width,
                                                                 this.partRects.First().Height);
                    // No saved scale: start at 1 and leave scaleChanged false, so the last panel's
                    // Loaded handler calls AdjustScale to fit the panels.
                    if (getScale == null)
                    {
                        scale = 1;
                        scaleChanged = false;
                    }
                    else
                    {
                        // A saved scale is kept as is, and AdjustScale is skipped later.
                        scale = (double)getScale;
                        scaleChanged = true;
                    }
                    //ここで採点の形状ではUCを作成する
                    if (ImageInfoCorrectAnswer != null)
                    {
                        // The correct-answer panel is created only when a correct-answer image
                        // exists; it is shown selected with a red background.
                        ucCorrectAnswer = new UcImagePanel(isAutoSize, "");
                        ucCorrectAnswer.ShowGroupQuestionName = ShowGroupQuestionName;
                        ucCorrectAnswer.IsGroupOneAnswer = true;
                        ucCorrectAnswer.ImageInfo = ImageInfoCorrectAnswer;
                        ucCorrectAnswer.CreateImage(this);
                        ucCorrectAnswer.BackgroundBrushSelected = Brushes.Red;
                        ucCorrectAnswer.Selected = true;
                        // The third argument is true only for this correct-answer panel; answer
                        // panels pass false at the end of the loop.
                        TransformImagePanel(ucCorrectAnswer, scale, true);
                        StackPanel panel = new StackPanel();
                        TextBlock t = new TextBlock { Text = ShowGroupQuestionName, Margin = new System.Windows.Thickness(5, 0, 0, 0) };
                        panel.Children.Add(t);
                        // The title text block is added but collapsed, so only the image is
                        // visible.
                        t.Visibility = Visibility.Collapsed;
                        ucCorrectAnswer.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                        panel.Children.Add(ucCorrectAnswer);
                        brdrCorrectAnswer.Child = panel;
                    }

                    // Fresh lists for this build. A null entry means the panel at that position
                    // got no ink (or stamp) image.
                    this.inkImageList = new List<System.Windows.Controls.Image>();
                    this.stampImageList = new List<System.Windows.Controls.Image>();

                    // Safe form of the question name used in derived file names. For example,
                    // "a.isf" maps to "a_<name>.png" for ink and "a_<name>_stamp.png" for stamps.
                    questionNameEx = Core.Normalization.ToSafetyName( this.questionName );

                    // Resetting the last-seen size makes the first sheet with stamps allocate its
                    // own bitmap.
                    beforWidth = 0; beforeHeight = 0; beforeHor = 96f; beforeVer = 96f;
                    for (int i = 0; i < this.ImageInfoAnswer.Count(); i++)
                    {	// １つ１つ解答画面を作る
                        // Each sheet's file path drives the cache lookups below and the
                        // whole-sheet view in questionnaire mode.
                        SheetImageInfo img = this.ImageInfoAnswer.ElementAt(i);
                        string imgFile = img.FilePath;
                        string beforeFile = "";
                        int w, h;
                        float hor, ver;

                        if (imgFile != beforeFile)
                        {
                            // Sheets beyond the end of StrokesFilePaths skip stamp bitmap
                            // preparation and later get null ink and stamp entries.
                            if (i < this.StrokesFilePaths.Count)
                            {
                                // GetFilePath gives an empty result when the file is not found;
                                // both a .stamp file and a stamp PNG for this question are looked
                                // up.
                                string stamp = InkImagePathGetterIF.GetFilePath(this.StrokesFilePaths[i].Replace(".isf", ".stamp"));
                                string existText = InkImagePathGetterIF.GetFilePath(this.StrokesFilePaths[i].Replace(".isf", "_" + questionNameEx + "_stamp.png"));
                                beforeFile = imgFile;
                                // The sheet size is read only when stamps exist but have not yet
                                // been rendered for this question, since only then does the stamp
                                // canvas need a bitmap.
                                if (!string.IsNullOrEmpty(stamp))
                                {
                                    if (string.IsNullOrEmpty(existText))
                                    {
                                        Core.ImageControler.GetImageProperty(imgFile, out w, out h, out hor, out ver);
                                        // For example, two 2480x3508 sheets at 300 dpi in a row
                                        // allocate one bitmap; a third sheet of 2480x3507
                                        // allocates a new one.
                                        if (beforWidth != w || beforeHeight != h || beforeHor != hor || beforeVer != ver)
                                        {
                                            size = new Size(w, h);
                                            // The bitmap uses the sheet's pixel dimensions at 96
                                            // dpi, which matches the 96 dpi millimetre-to-pixel
                                            // conversion of the crop rectangles below.
                                            transparentBitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
                                            beforWidth = w;
                                            beforeHeight = h;
                                            beforeHor = hor;
                                            beforeVer = ver;
                                        }
                                    }
                                }

                            }
                        }

                        // Each panel is labeled with StudentInfoList[i], so that list needs at
                        // least as many entries as ImageInfoAnswer.
                        UcImagePanel ucImagePanel = new UcImagePanel(false, StudentInfoList[i]);

                        if (this.scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring) 
                        {
                            // ABC mode makes the panel show a letter grade string instead of a
                            // number.
                            ucImagePanel.IsABCScoring = true;
                        }
                        ucImagePanel.ShowGroupQuestionName = ShowGroupQuestionName;
                        ucImagePanel.IsGroupOneAnswer = true;
                        ucImagePanel.ImageInfo = img;
                        ucImagePanel.Click += ucImagePanel_Click;
                        ucImagePanel.MouseRightButtonUp += ucImagePanel_RightClick;
                        if (isDigiRakuQuestionnaire)
                        {
                            // Questionnaire mode shows an input box per panel; key presses and
                            // focus changes go to this window's handlers.
                            ucImagePanel.InputTextBox.Visibility = Visibility.Visible;
                            ucImagePanel.InputTextBox.PreviewKeyDown += keyDown;
                            ucImagePanel.InputTextBox.GotFocus += InputTextBox_GotFocus;
                        }
                        else if(this.scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring)
                        {
                            ucImagePanel.InputTextBox.Visibility = Visibility.Collapsed;
                            // ABC panels carry score 0; the grade comes from ScoresStr, and
                            // ElementAtOrDefault gives null when fewer strings than sheets are
                            // supplied.
                            ucImagePanel.Score = 0;
                            ucImagePanel.ScoreStr = ScoresStr.ElementAtOrDefault(i);
                        }
                        else
                        {
                            ucImagePanel.InputTextBox.Visibility = Visibility.Collapsed;
                            // ElementAtOrDefault yields 0 when Scores is shorter than the sheet
                            // list, so missing scores show as 0.
                            ucImagePanel.Score = this.Scores.ElementAtOrDefault(i);
                            ucImagePanel.Allotment = this.Allotment;
                        }
                        // The enum's integer value is used as the panel's rotation angle; the
                        // stamp canvas below gets the negated value.
                        double angle = (int)rotateAngle;
                        ucImagePanel.SetRotateAngle(angle);

                        // Ink and stamp images exist only for sheets that have a strokes path.
                        if (i < StrokesFilePaths.Count)
                        {
                            // Looks for an ink PNG for this question, named from the strokes file
                            // by swapping ".isf" for "_<name>.png".
                            string inkImagePath = this.StrokesFilePaths[i].Replace(".isf", "_" + questionNameEx + ".png");

                            inkImagePath = InkImagePathGetterIF.GetFilePath(inkImagePath);

                            if (!string.IsNullOrEmpty(inkImagePath))
                            {
                                // If the cached PNG cannot be loaded, the panel gets no ink image
                                // and a null list entry.
                                BitmapSource source = Core.ImageControler.GetImageSouceNotLock(inkImagePath);
                                System.Windows.Controls.Image insertImage;
                                if (source != null)
                                {
                                    ucImagePanel.AddChildElement(source, out insertImage);
                                    this.inkImageList.Add(insertImage);
                                }
                                else
                                {
                                    this.inkImageList.Add(null);
                                }
                                source = null;
                            }
                            else
                            {
                                // No cached ink PNG: the strokes are loaded, the area cropped and
                                // rendered to a PNG, and the PNG attached. Because this try has
                                // only a finally, any failure here reaches the outer catch and
                                // closes the window.
                                string strokesPath = InkImagePathGetterIF.GetFilePath(this.StrokesFilePaths[i]);
                                try
                                {
                                    // New canvas per sheet; it holds the loaded strokes only long
                                    // enough to save them.
                                    var cnv = new DigiRakuCore.InkAndStampCanvas();
                                

                                    if (!string.IsNullOrEmpty(strokesPath))
                                    {
                                        // FileMode.Open throws when the file is missing, which the
                                        // outer catch would handle.
                                        using (var stream = new System.IO.FileStream(strokesPath, System.IO.FileMode.Open))
                                        {
                                            var str = new System.Windows.Ink.StrokeCollection(stream);
                                            cnv.Strokes = str;
                                        }
                                        // The canvas is hosted in the helper window until the
                                        // finally block removes it.
                                        dammyWindow.canvas.Children.Add(cnv);

                                        // The output folder comes from the listed strokes path,
                                        // not from the resolved path.
                                        string outputDirectoryPath = System.IO.Path.GetDirectoryName(StrokesFilePaths[i]);
                                        //TempFileに保存
                                        if (System.IO.Directory.Exists(outputDirectoryPath))
                                        {
                                            // Temp paths are built from the file name only, so the
                                            // PNGs below follow the same naming used by the cache
                                            // lookup.
                                            InkImagePathGetterIF IG = new DigitalScoring.InkImagePathGetterIF(outputDirectoryPath);
                                            System.Windows.Ink.StrokeCollection cpyStroke = cnv.Strokes;
                                            string outputpath = IG.CreateTempFilePath(System.IO.Path.GetFileName(StrokesFilePaths[i]));
                                            // The loaded strokes are written unchanged to the temp
                                            // .isf path before they are shifted.
                                            using (var stream = new System.IO.FileStream(outputpath, System.IO.FileMode.Create))
                                            {
                                                cpyStroke.Save(stream);
                                            }
                                            // Crop rectangle in pixels at 96 dpi from the answer
                                            // area in millimetres. It is widened by
                                            // ExtensionArea_mm on every side only when the widened
                                            // area stays strictly inside the sheet's Width/Height.
                                            Rect trimingRect = new Rect();
                                            if (partRects[i].X - _imageInfoAnswers[i].ExtensionArea_mm > 0 &&
                                                partRects[i].Y - _imageInfoAnswers[i].ExtensionArea_mm > 0 &&
                                                partRects[i].Width + (_imageInfoAnswers[i].ExtensionArea_mm * 2) < _imageInfoAnswers[i].Width &&
                                                partRects[i].Height + (_imageInfoAnswers[i].ExtensionArea_mm * 2) < _imageInfoAnswers[i].Height)
                                            {
                                                // Example: area X=10, Y=20, 50x30 with extension 5
                                                // on a 210x297 sheet becomes X=5, Y=15, 60x40 before
                                                // conversion. With X=4, 4-5 is not above 0, so the
                                                // unwidened rectangle is used.
                                                trimingRect.X = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].X - _imageInfoAnswers[i].ExtensionArea_mm, 96);
                                                trimingRect.Y = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].Y - _imageInfoAnswers[i].ExtensionArea_mm, 96);
                                                trimingRect.Width = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].Width + (_imageInfoAnswers[i].ExtensionArea_mm * 2), 96);
                                                trimingRect.Height = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].Height + (_imageInfoAnswers[i].ExtensionArea_mm * 2), 96);

                                            }
                                            else
                                            {
                                                // Fallback: the area exactly as defined, without the
                                                // extra margin.
                                                trimingRect.X = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].X, 96);
                                                trimingRect.Y = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].Y, 96);
                                                trimingRect.Width = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].Width, 96);
                                                trimingRect.Height = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].Height, 96);
                                            }

                                            // createStroke is cleared before saving and read
                                            // afterwards; if it is still false, the panel gets no
                                            // ink image and a null entry.
                                            InkControler.createStroke = false;
                                            // Shifting every stroke by the negative crop origin
                                            // puts the crop's top-left corner at 0,0, so the
                                            // crop-sized image holds just the answer area.
                                            InkControler.MoveStrokes(cpyStroke, trimingRect.X * -1, trimingRect.Y * -1);
                                            using (var stream = new System.IO.FileStream(outputpath.Replace(".isf", "_" + questionNameEx + ".png"), System.IO.FileMode.Create))
                                            {
                                                //記述回答画像作成
                                                InkControler.SaveStrokeToStream(stream, cpyStroke,
                                                    (int)(trimingRect.Width),
                                                    (int)(trimingRect.Height), 96, 96, InkControler.ImageFormatEnum.png);
                                            }

                                            // The PNG is reloaded from disk and attached only when
                                            // strokes were actually drawn.
                                            if (InkControler.createStroke)
                                            {
                                                BitmapSource source = Core.ImageControler.GetImageSouceNotLock(outputpath.Replace(".isf", "_" + questionNameEx + ".png"));

                                                System.Windows.Controls.Image insertImage;
                                                ucImagePanel.AddChildElement(source, out insertImage);
                                                this.inkImageList.Add(insertImage);
                                                source = null;
                                            }
                                            else
                                            {
                                                this.inkImageList.Add(null);
                                            }
                                            // After each rendered sheet the strokes are cleared
                                            // and a full collection is forced, including pending
                                            // finalizers.
                                            cpyStroke.Clear();
                                            System.GC.Collect();
                                            System.GC.WaitForPendingFinalizers();
                                            System.GC.Collect();
                                        }
                                    }
                                    else
                                    {
                                        // No strokes file on disk: the panel has no ink.
                                        this.inkImageList.Add(null);
                                    }
                                }
                                finally
                                {
                                    // Removing the canvas here, even after an exception, leaves
                                    // the helper canvas empty before the next sheet adds its own.
                                    dammyWindow.canvas.Children.Clear();
                                }
                                }

                            // Same lookup pattern for stamps: an existing "_<name>_stamp.png" is
                            // attached directly.
                            string stampImagePath = this.StrokesFilePaths[i].Replace(".isf", "_" + questionNameEx + "_stamp.png");
                            stampImagePath = InkImagePathGetterIF.GetFilePath(stampImagePath);
                            if (!string.IsNullOrEmpty(stampImagePath))
                            {
                                BitmapSource source = Core.ImageControler.GetImageSouceNotLock(stampImagePath);
                                System.Windows.Controls.Image insertImage;
                                ucImagePanel.AddChildElement(source, out insertImage);
                                this.stampImageList.Add(insertImage);
                            }
                            else
                            {
                                // No stamp PNG yet: stamps are loaded from the sheet's .stamp file
                                // and rendered through the shared transparent bitmap.
                                string stampAndStrokePath = InkImagePathGetterIF.GetFilePath(this.StrokesFilePaths[i].Replace(".isf", ".stamp"));
                                DigiRakuCore.InkAndStampCanvas cnv = new DigiRakuCore.InkAndStampCanvas(true);
                                // Stamps get the opposite of the panel rotation.
                                cnv.StampRotateAngle = angle * -1;
                                if (!string.IsNullOrEmpty(stampAndStrokePath))
                                {
                                    if (System.IO.File.Exists(stampAndStrokePath))
                                    {
                                        try
                                        {
                                            // AggregateStampLoadException is logged and shown, and
                                            // rendering continues with whatever the canvas loaded.
                                            // Any other exception reaches the outer catch.
                                            cnv.TextStampLoad(stampAndStrokePath, true, img);

                                        }
                                        catch (DigiRakuCore.AggregateStampLoadException ex)
                                        {
                                            // Logs go to a Log folder under RootSaveDirectoryPath,
                                            // or under the desktop when that setting is missing or
                                            // the folder does not exist.
                                            string outdir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                                            if (outdir == null || !System.IO.Directory.Exists(outdir))
                                            {
                                                outdir = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                                            }
                                            outdir = System.IO.Path.Combine(outdir, "Log");
                                            Core.OutputException.OutputExceptionFile(ex, outdir, true);
                                            Core.Forms.ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "コメントの読み込みに失敗しました", ex.ToString());
                                        }
                                    }

                                    // Rendered stamp files go next to the temp strokes file for
                                    // this sheet.
                                    string outputDirectoryPath = System.IO.Path.GetDirectoryName(StrokesFilePaths[i]);
                                    //TempFileに保存
                                    if (System.IO.Directory.Exists(outputDirectoryPath))
                                    {
                                        InkImagePathGetterIF IG = new DigitalScoring.InkImagePathGetterIF(outputDirectoryPath);
                                        string outputpath = IG.CreateTempFilePath(System.IO.Path.GetFileName(StrokesFilePaths[i]));

                                        //記述回答欄の印刷を大きめにトリミングする範囲
                                        Rect outputRect = new Rect();
                                        // Same widening rule as for ink, so the stamp crop lines
                                        // up exactly with the ink crop of the same sheet.
                                        if (partRects[i].X - _imageInfoAnswers[i].ExtensionArea_mm > 0 &&
                                           partRects[i].Y - _imageInfoAnswers[i].ExtensionArea_mm > 0 &&
                                           partRects[i].Width + (_imageInfoAnswers[i].ExtensionArea_mm * 2) < _imageInfoAnswers[i].Width &&
                                           partRects[i].Height + (_imageInfoAnswers[i].ExtensionArea_mm * 2) < _imageInfoAnswers[i].Height)
                                        {
                                            outputRect.X = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].X - _imageInfoAnswers[i].ExtensionArea_mm, 96);
                                            outputRect.Y = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].Y - _imageInfoAnswers[i].ExtensionArea_mm, 96);
                                            outputRect.Width = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].Width + (_imageInfoAnswers[i].ExtensionArea_mm * 2), 96);
                                            outputRect.Height = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].Height + (_imageInfoAnswers[i].ExtensionArea_mm * 2), 96);


                                        }
                                        else
                                        {
                                            outputRect.X = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].X, 96);
                                            outputRect.Y = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].Y, 96);
                                            outputRect.Width = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].Width, 96);
                                            outputRect.Height = Core.ImageControler.ConvertMillimeterToPixel(partRects[i].Height, 96);
                                        }
                                        // Lays out the stamp canvas at the bitmap's pixel size
                                        // with a transparent background before rendering, so only
                                        // stamps show in the PNG.
                                        cnv.Measure(size);
                                        cnv.Arrange(new Rect(size));
                                        cnv.Background = new SolidColorBrush(Colors.Transparent);
                                        cnv.UpdateLayout();
                                        // Allocates the bitmap here when no earlier step did, for
                                        // example when a stamp PNG existed for the first sheets.
                                        if (transparentBitmap == null)
                                        {
                                            Core.ImageControler.GetImageProperty(imgFile, out w, out h, out hor, out ver);
                                            size = new Size(w, h);
                                            transparentBitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
                                            beforWidth = w;
                                            beforeHeight = h;
                                            beforeHor = hor;
                                            beforeVer = ver;
                                        }
                                        // Renders the whole canvas into the shared bitmap, then
                                        // crops the answer area and encodes it as PNG.
                                        transparentBitmap.Render((Visual)cnv);
                                        // The double pixel values are truncated to whole pixels,
                                        // for example 18.9 becomes 18.
                                        System.Windows.Int32Rect cropedrect = new System.Windows.Int32Rect((int)outputRect.X, (int)outputRect.Y, (int)outputRect.Width, (int)outputRect.Height);
                                        CroppedBitmap cBitmap = new CroppedBitmap(transparentBitmap, cropedrect);
                                        PngBitmapEncoder bmpBitmapEncoder = new PngBitmapEncoder();
                                        bmpBitmapEncoder.Frames.Add(BitmapFrame.Create(cBitmap));

                                        using (System.IO.FileStream stream = new System.IO.FileStream
                                             (outputpath.Replace(".isf", "_" + questionNameEx + "_stamp.png"), System.IO.FileMode.Create))
                                        {
                                            //記述回答欄イメージをすぐに作成して保存する
                                            bmpBitmapEncoder.Save(stream);
                                            // The PNG is written to the same name the cache lookup
                                            // above searches for.
                                            stream.Close();
                                        }
                                        //ここからスタンプを書き込む
                                        cnv.TextStampSave(outputpath.Replace(".isf", ".stamp"));

                                        //ここまでスタンプを書き込む処理 

                                        BitmapSource source = Core.ImageControler.GetImageSouceNotLock(outputpath.Replace(".isf", "_" + questionNameEx + "_stamp.png"));
                                        // The saved PNG is reloaded from disk and attached as the
                                        // panel's stamp layer.
                                        System.Windows.Controls.Image insertImage;
                                        ucImagePanel.AddChildElement(source, out insertImage);
                                        this.stampImageList.Add(insertImage);

                                        // Clearing matters because the next Render draws over the
                                        // existing content; without it, this sheet's stamps would
                                        // appear in the next sheet's image.
                                        transparentBitmap.Clear();


                                        // References are dropped and a full collection forced
                                        // after every stamp render, as for ink.
                                        source = null;
                                        cnv = null;
                                        bmpBitmapEncoder = null;
                                        insertImage = null;
                                        cBitmap = null;

                                        System.GC.Collect();
                                        System.GC.WaitForPendingFinalizers();
                                        System.GC.Collect();
                                    }
                                }
                                else
                                {
                                    // No .stamp file: the panel has no stamp layer.
                                    this.stampImageList.Add(null);
                                }
                            }
                        }
                        else
                        {
                            // No strokes path for this sheet, so both lists get null placeholders.
                            this.inkImageList.Add(null);
                            this.stampImageList.Add(null);
                        }
                        // Answer panels use the file-derived or default scale and are added inside
                        // a scroll viewer.
                        TransformImagePanel(ucImagePanel, this.scale, false);
                        ucImagePanelContainer.AddUcImagePanel_WithScrollViewer(ucImagePanel);
                        //  判定文字列が必要なリストに追加
                        this.scoreStringDict.Add(ucImagePanel, ScoresStr.ElementAtOrDefault(i));
                        // ----------------------------------------------
                        if (!isDigiRakuQuestionnaire)
                        {
                            // Outside questionnaire mode, a left double-click opens detailed
                            // scoring for that panel.
                            ucImagePanel.MouseDoubleClick += (sender2, e2) =>
                            {
                                if (e2.ChangedButton == MouseButton.Left)
                                {
                                    try
                                    {
                                        // After scoring mode returns, a collection is forced. A
                                        // nested frame is then pushed with ExitFrame queued at
                                        // Background priority, so higher-priority queued work such
                                        // as layout and rendering is dispatched before that
                                        // callback.
                                        this.GoScoringMode(sender2 as UcImagePanel);

                                        System.GC.Collect();
                                        System.GC.WaitForPendingFinalizers();
                                        System.GC.Collect();
                                        DispatcherFrame frame = new DispatcherFrame();
                                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(this.ExitFrame), frame);
                                        Dispatcher.PushFrame(frame);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Errors are logged and shown, but the window stays open.
                                        System.GC.Collect();
                                        System.GC.WaitForPendingFinalizers();
                                        string outdir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                                        if (outdir == null || !System.IO.Directory.Exists(outdir))
                                        {
                                            outdir = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                                        }
                                        outdir = System.IO.Path.Combine(outdir, "Log");
                                        Core.OutputException.OutputExceptionFile(ex, outdir, true);
                                        ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "MouseDoubleClickイベントの処理に失敗しました。", ex.ToString());
                                    }
                                }
                            };
                            // ----------------------------------------------
                        }
                        else
                        {
                            // In questionnaire mode a double-click shows the whole sheet. imgFile
                            // is declared inside the loop, so each panel keeps its own sheet path.
                            ucImagePanel.MouseDoubleClick += (sender2, e2) =>
                            {
                                showWholeSheetImage(imgFile);
                            };
                        }
                        // One progress step per panel, however its images were obtained.
                        bgWorker.ImageProgress_AddValue(1);

                        //現在の画像を表示しながら次の画像処理に移る
                        DispatcherFrame frame2 = new DispatcherFrame();
                        // The same nested-frame pattern lets the panel just added be drawn before
                        // the next sheet is processed.
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(this.ExitFrame), frame2);
                        Dispatcher.PushFrame(frame2);
                    }

                    // Settings applied after all panels exist: symbol config, allotments, no
                    // confirmed panels, the first panel selected, and the scoring tags.
                    GetDrawingSymbolSettingFromUserConfig();
                    ucHandWritingScoring.Allotment = Allotment;
                    ucHandWritingScoring.DefaultAllotmentTriangle = AllotmentPartial;
                    ucImagePanelContainer.ConfirmedImagePanels.Clear();
                    ucImagePanelContainer.SelectedImagePanelIndex = 0;
                    ucImagePanelContainer.SetScoringTag(scoringTagIF);
                    if (isDigiRakuQuestionnaire)
                    {
                        // Panels whose cell status is already confirmed are marked as confirmed.
                        foreach (UcImagePanel ip in ucImagePanelContainer.ImagePanels)
                        {
                            if (checkCellStatusConfirmed(ip.ImageInfo.FilePath, ip.ShowGroupQuestionName))
                            {
                                ucImagePanelContainer.ComfirmPanel(ip);
                            }
                        }
                        // Questionnaire mode relabels the window and the radio button, hides
                        // scoring controls and shows the text filter, confirm and zoom controls.
                        Title = "記述回答欄まとめて確認";
                        rbtnUseMonoImage_Individually.Content = "回答欄ごと";
                        ucHandWritingScoring.Visibility = Visibility.Collapsed;
                        pnlScoringTag.Visibility = Visibility.Collapsed;
                        pnlQuestionnaireText.Visibility = Visibility.Visible;
                        pnlAllotment.Visibility = Visibility.Collapsed;
                        lblRightClickKind.Visibility = Visibility.Collapsed;
                        lblKeyZoom.Visibility = Visibility.Collapsed;
                        lblKeyGotoScoring.Visibility = Visibility.Collapsed;
                        pnlFilter.Visibility = Visibility.Collapsed;
                        pnlFilterScoringTag.Visibility = Visibility.Collapsed;
                        cmbFilterQuestionnaireText.Visibility = Visibility.Visible;
                        chkVisibleConfirmedImage.Visibility = Visibility.Visible;
                        btnExtension.Visibility = Visibility.Visible;
                        btnShrink.Visibility = Visibility.Visible;
                        lblExplanationScale.Visibility = Visibility.Visible;
                        btnAllConfirmed.Visibility = Visibility.Visible;
                        AllNotScored.Visibility = Visibility.Collapsed;
                        // ScoresStr texts are copied into panels by index; ScoresStr must not have
                        // more entries than there are panels, or the index throws and the outer
                        // catch closes the window.
                        int i = 0;
                        foreach (string s in this.ScoresStr)
                        {
                            ucImagePanelContainer.ImagePanels[i].InputTextBox.Text = s;
                            // Leaving a box rebuilds the filter list, so newly typed answers
                            // appear as filter choices.
                            ucImagePanelContainer.ImagePanels[i].tbxInputBox.LostFocus += lostForcusEvent;　//入力時に入力文字リストを変更する仕組み

                            i++;
                        }
                        // Builds the filter list once all stored texts are in place.
                        cmbInit();
                    }
                    GetFilterCheckedFromConfig();
                    GetCorrectAnswerFromConfig();
                    GetValueFromUserConfig();

                    // Sets the layout from the first sheet's shape after rotation. Under a
                    // 90-degree rotation, a sheet wider than it is tall ends up tall. Example:
                    // 297x210 with Left90 sets isVerticallyLong and docks the correct answer on
                    // the left. Equal sides give false.
                    if (this.ImageInfoAnswer.Any())
                    {
                        SheetImageInfo img = this.ImageInfoAnswer.ElementAt(0);
                        switch (this.rotateAngle)
                        {
                            case RotateEnum.Left90:
                            case RotateEnum.Right90:
                                if (img.Width > img.Height)
                                {
                                    this.isVerticallyLong = true;
                                    DockPanel.SetDock(this.grdCorrectAnswer, System.Windows.Controls.Dock.Left);
                                    DockPanel.SetDock(this.brdrLine, System.Windows.Controls.Dock.Left);
                                }
                                else
                                {
                                    this.isVerticallyLong = false;
                                }
                                break;
                            case RotateEnum.Right180:
                            // Without rotation, or at 180 degrees, a sheet is tall when its height
                            // exceeds its width.
                            case RotateEnum.Right0:
                                if (img.Width < img.Height)
                                {
                                    this.isVerticallyLong = true;
                                    DockPanel.SetDock(this.grdCorrectAnswer, System.Windows.Controls.Dock.Left);
                                    DockPanel.SetDock(this.brdrLine, System.Windows.Controls.Dock.Left);
                                }
                                else
                                {
                                    this.isVerticallyLong = false;
                                }
                                break;
                            default:
                                // Any other angle throws, and the outer catch closes the window.
                                throw new ArgumentException();
                            }
                    }
                    // 単調画像・原稿をどちらかを読み込むボタン
                    bool isChecked;
                    // "True" or "False" selects the matching radio button; a missing or unparsable
                    // value selects per-answer-area handling.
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

                    // Applies the scoring tag colors to the controls.
                    this.SetScoringTagColorToControl();

                    //未採点→採点リストの作成
                    notScoringToScoringUcImgPanelList = new List<UcImagePanel>();
                    // Refreshes the display of not-yet-scored panels; the list that tracks panels
                    // moving from not scored to scored starts empty.
                    visibilityNotScoring();
                    // From here on, CompositionTarget_Rendering runs on every frame WPF renders.
                    System.Windows.Media.CompositionTarget.Rendering += this.CompositionTarget_Rendering;
                    //並び順の変更
                    SortChecker(ConfigControler.GetUserConfigValue("HandWritingScoringSort"));
                    //画面表示前後関係なく画面のサイズが適用
                    this.ucImagePanelContainer.ImagePanels.Last().Loaded += (sender2, e2) =>
                    {
                        // Runs when the last panel raises Loaded, after all panels are in the
                        // container. If the container has no panels, Last() throws and the window
                        // closes. Width is unified first, then AdjustScale runs only when no saved
                        // scale was found.
                        ucImagePanelContainer.UnificationWidth();
                        if (scaleChanged == false)
                        {
                            AdjustScale();
                        }
                        ucImagePanelContainer.ScrollToSelectedImage();

                        if (isDigiRakuQuestionnaire)
                        {
                            // In questionnaire mode the selected panel is confirmed and its box
                            // focused with the text selected, so typing replaces the answer.
                            var imgPanel = ucImagePanelContainer.SelectedImagePanel;
                            if (imgPanel != null)
                            {
                                ucImagePanelContainer.ComfirmSelectedPanel();
                                imgPanel.InputTextBox.IsEnabled = true;
                                imgPanel.InputTextBox.Focus();
                                imgPanel.InputTextBox.SelectAll();
                            }
                        }
                    };

                }
            }
            catch (Exception ex)
            {
                // Any failure while building is logged, shown and ends with the window closing;
                // the return skips the steps after the finally block.
                string outdir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (outdir == null || !System.IO.Directory.Exists(outdir))
                {
                    outdir = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                outdir = System.IO.Path.Combine(outdir, "Log");
                Core.OutputException.OutputExceptionFile(ex, outdir, true);
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "まとめて採点の処理に失敗しました。", ex.ToString());
                this.Close();
                return;
            }
            finally
            {
                // Runs on success and failure, so the helper window never outlives construction.
                dammyWindow.Close();
            }
            // Reached only after a successful build: scoring data, then correct answers, then the
            // auto-scoring button state.
            setScoringData();
            GetCorrectAnswer();

            // 自動正解判定ボタンの表示を更新
            UpdateAutoScoringButtonVisibility();
        }

        /// <summary>
        /// Public handler that rebuilds the filter choices whenever the hooked text changes.
        /// </summary>
        public void textChangedEvent(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            cmbInit();
        }
        /// <summary>
        /// Attached to each panel's input box in questionnaire mode, so leaving a box after editing
        /// refreshes the filter choices.
        /// </summary>
        private void lostForcusEvent(object sender, System.Windows.RoutedEventArgs e)
        {
            cmbInit();
        }
        /// <summary>
        /// Rebuilds the filter list: distinct non-blank panel texts, sorted, with "すべて" and "（空欄）"
        /// always first. Example: panel texts "B","A","","B" give すべて, （空欄）, A, B. The previous
        /// filter text is reselected if still present, otherwise index 0.
        /// </summary>
        public void cmbInit()
        {
            // The current filter text is read before ItemsSource and SelectedIndex are replaced,
            // because those assignments change the selection.
            string filterString = cmbFilterQuestionnaireText.Text;
            string beforSelectIndex = "";
            List<string> stringsFromInputText = new List<string>();
            //ucImagePanelの入力したテキストを取得
            foreach (UcImagePanel Uc in this.ucImagePanelContainer.ImagePanels)
            {
                // Holds each panel's current text in turn, despite the variable's name.
                beforSelectIndex = Uc.tbxInputBox.Text;
                // Whitespace-only texts are skipped, but kept texts are not trimmed, so "A" and "A
                // " appear as separate choices.
                if (((beforSelectIndex.Trim()) != "") && (!stringsFromInputText.Contains(beforSelectIndex)))
                {
                    stringsFromInputText.Add(beforSelectIndex);
                }
            }
            // Sorted with the default string comparer before the two fixed entries are inserted at
            // the front.
            stringsFromInputText.Sort();
            stringsFromInputText.Insert(0, "（空欄）");
            stringsFromInputText.Insert(0, "すべて");
            cmbFilterQuestionnaireText.ItemsSource = stringsFromInputText.ToArray();
            cmbFilterQuestionnaireText.SelectedIndex = 0;
            // A filter text that is no longer among the choices falls back to "すべて" at index 0.
            if (stringsFromInputText.IndexOf(filterString) >= 0)
            {
                cmbFilterQuestionnaireText.SelectedIndex = stringsFromInputText.IndexOf(filterString);
            }
            else
            {
                cmbFilterQuestionnaireText.SelectedIndex = 0;
            }
        }
    }
}
