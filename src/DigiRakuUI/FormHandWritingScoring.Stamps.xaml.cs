/*
 * Places text, vertical-text and image stamps over handwritten answer images in the scoring
 * window, saves and reloads them, and renders them into a PNG for each answer region. AddStamp and
 * AddImageStamp set up the inner element, and AddControl wraps it in a StampItem and appends it to
 * the caller's list. TextStampSave and TextStampLoad use the same property keys, so a file written
 * by one can be read by the other. saveStamp writes the .stamp file first, then renders the PNG
 * and updates the matching entry in stampImageList. All of these read the window's shared IsGroup
 * and rotateAngle state, and saveStamp also reads StrokesFilePaths and partRects.
 */
namespace DigiRakuUI
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using DigiRakuCore;
    using Core;
    using System.Windows.Ink;
    using System.IO;
    using System.Windows.Media.Imaging;
    using Tategaki;
    using Definition;
    using static Definition.Enums;
    using System.Xml.Linq;
    using System.Windows.Interop;
    using DigitalScoring;

    /// <summary> 
    /// 手書きの採点に使う処理をまとめたウィンドウです。
    /// 印の描画、テキスト、画像の貼り付けが可能です。
    /// </summary>
    public partial class FormHandWritingScoring : Window
    {
        /// <summary> 「スタンプリストにスタンプを追加する共通処理」のみを行うプライベートの別名メソッドです。</summary>
        /// <remarks>
        /// テキストの設定を行った後、スタンプリストへの追加処理を行います。
        /// </remarks>
        /// <param name="text"></param>
        /// <param name="txtBlock"></param>
        /// <param name="locationX"></param>
        /// <param name="locationY"></param>
        /// <param name="fontSize"></param>
        /// <param name="color"></param>
        /// <param name="selected"></param>
        /// <param name="remark"></param>
        /// <param name="scaleHorizontal"></param>
        /// <param name="scaleVertical"></param>
        /// <param name="dRotateAngle"></param>
        private List<StampItem> AddStamp(List<StampItem> lstStampItem, string text, 
            dynamic txtBlock, double locationX, double locationY, 
            double fontSize, Color color, bool selected, string remark = "", 
            double scaleHorizontal = 1, double scaleVertical = 1, 
            double? dRotateAngle = null, string groupTextAddTime = "")
        {
            // txtBlock is dynamic so that a TextBlock and a TategakiMultiline can go through the
            // same property assignments. Member binding happens at run time, so an object without
            // these properties throws only when the line runs.
            txtBlock.Text = text;
            txtBlock.Foreground = new SolidColorBrush(color);
            txtBlock.FontSize = fontSize;
            txtBlock.HorizontalAlignment = HorizontalAlignment.Left;
            // The element is placed by its left and top Margin, so the alignment has to be
            // Left/Top for the Margin to act as an offset from the canvas origin.
            txtBlock.VerticalAlignment = VerticalAlignment.Top;
            //該当部分に書き込むためにX軸方向位置を補正
            txtBlock.Margin = new Thickness(locationX, locationY, 0, 0);
            // No rotation angle is passed on, so dRotateAngle stays null and AddControl uses the
            // window's current rotateAngle. The list is changed in place and the same instance is
            // returned.
            AddControl(lstStampItem, txtBlock, selected, remark, scaleHorizontal, scaleVertical, dRotateAngle, groupTextAddTime: groupTextAddTime);

            return lstStampItem;
        }
        /// <summary>
        /// 指定した配置領域内にスタンプされているコントロールを保存します。
        /// </summary>
        private void saveStamp(int index, List<StampItem> lstStampItem, string questionNameSafety, int groupStampImageListIndex = -1)
        {
            //グループ画像では必要、グループ・非グループ双方で常時参照するインデックスが違うため、それぞれで指定して参照させる。
            int indexUse = index;
            // In group mode, stampImageList is indexed by groupStampImageListIndex, while
            // StrokesFilePaths and partRects are still indexed by index. Group callers therefore
            // have to pass a real index, because the default of -1 is not a valid position.
            if (IsGroup == true)
            {
                indexUse = groupStampImageListIndex;
            }

            //保存先フォルダが存在する場合のみ処理する
            string directoryName = System.IO.Path.GetDirectoryName(StrokesFilePaths[index]);
            // If the folder of the stroke file is missing, nothing is saved or rendered, and no
            // error is raised.
            if (System.IO.Directory.Exists(directoryName))
            {
                //手書き図形ファイルのコピーが既に存在していない場合、作成する
                var path = new DigitalScoring.InkImagePathGetterIF(directoryName);
                string inkImageTempFilePath = path.CreateTempFilePath(System.IO.Path.GetFileName(StrokesFilePaths[index]));
                // File.Copy without overwrite throws when the target already exists, so the copy
                // is made only the first time. A temp copy made earlier is left as it is.
                if (System.IO.File.Exists(inkImageTempFilePath) == false)
                {
                    System.IO.File.Copy(StrokesFilePaths[index], inkImageTempFilePath);
                }
                //Tempに保存元となるスタンプ結合後の画像がない場合、保存先にある画像をコピーする
                string beforeStampFilePath = StrokesFilePaths[index].Replace(".isf", "_" + questionNameSafety + ".png");
                string beforeStampFileTempFilePath = inkImageTempFilePath.Replace(".isf", "_" + questionNameSafety + ".png");
                // The image is copied only when the temp copy is missing and the original exists,
                // so a region that has no image yet is skipped without an error.
                if (System.IO.File.Exists(beforeStampFileTempFilePath) == false && File.Exists(beforeStampFilePath))
                {
                    System.IO.File.Copy(beforeStampFilePath, beforeStampFileTempFilePath);
                }
                Rect rect = new Rect();
                // The region rectangle is stored in millimetres and converted to pixels at 96 DPI.
                // This matches the 96 DPI bitmap below, so one pixel here is one
                // device-independent unit in WPF.
                rect.X = Core.ImageControler.ConvertMillimeterToPixel(this.partRects[index].X, 96);
                rect.Y = Core.ImageControler.ConvertMillimeterToPixel(this.partRects[index].Y, 96);
                rect.Width = Core.ImageControler.ConvertMillimeterToPixel(this.partRects[index].Width, 96);
                rect.Height = Core.ImageControler.ConvertMillimeterToPixel(this.partRects[index].Height, 96);

                // The stamp data goes into the temp folder beside the stroke copy, for example
                // "p1.stamp", and is written before rendering starts.
                TextStampSave(inkImageTempFilePath.Replace(".isf", ".stamp"), lstStampItem);
                // Following the same example, the rendered output is "p1_Q1_stamp.png" in the temp
                // folder. FileMode.Create replaces any earlier render.
                string saveFilePath = inkImageTempFilePath.Replace(".isf", "_" + questionNameSafety + "_stamp.png");
                dammyWindow dammy = new dammyWindow();
                try
                {
                    using (var fs = new FileStream(saveFilePath, System.IO.FileMode.Create))
                    {
                        // The bitmap runs from the canvas origin to the far corner of the region,
                        // so elements positioned in canvas coordinates land where they belong. For
                        // example, a region of X=100, Y=50, W=200, H=80 gives a 300×130 bitmap,
                        // which is later cropped back to 200×80 at (100,50).
                        RenderTargetBitmap renderTgBitmap =
                            new RenderTargetBitmap(
                                (int)(rect.X + rect.Width),
                                (int)(rect.Y + rect.Height),
                                96,
                                96,
                                System.Windows.Media.PixelFormats.Pbgra32);
                        //保存したスタンプを表示する
                        InkAndStampCanvas stampCanvas = new InkAndStampCanvas();
                        // The stamp canvas uses the negated window rotation, the same sign that
                        // AddControl applies to each item's LayoutTransform.
                        stampCanvas.StampRotateAngle = (int)this.rotateAngle * -1;
                        foreach (StampItem stampItem in lstStampItem)
                        {
                            // Every item is deselected before rendering, and the flag stays false
                            // after the save.
                            stampItem.Selected = false;
                            // A WPF element can have only one parent panel. Adding an item that is
                            // still a child of another panel throws InvalidOperationException, so
                            // the items must be detached at this point.
                            stampCanvas.Children.Add(stampItem);
                            stampCanvas.TextStamps.Add(stampItem);
                        }
                        dammy.canvas.Children.Add(stampCanvas);
                        // ShowDialog returns only after dammyWindow closes. By then the window has
                        // been shown and the items have been laid out in it, which Render needs in
                        // order to draw them at their measured size.
                        dammy.ShowDialog();
                        foreach (UIElement element in lstStampItem)
                        {
                            // Each stamp item is rendered into the bitmap on its own, at its
                            // arranged position, in list order, so later items are drawn over
                            // earlier ones.
                            renderTgBitmap.Render(element);
                        }
                        // The crop keeps only the answer region. The truncating int casts can drop
                        // fractions of a pixel at the edges.
                        Int32Rect Irect = new Int32Rect((int)(rect.X), (int)rect.Y, (int)rect.Width, (int)rect.Height);
                        CroppedBitmap cbmp = new CroppedBitmap(renderTgBitmap, Irect);
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(cbmp));
                        encoder.Save(fs);
                        fs.Close();
                    }
                    // The first save for a slot creates a new Image in the selected image panel
                    // and stores it. Later saves only swap the Source of that stored Image, so one
                    // slot never produces duplicate images.
                    var image = stampImageList[indexUse];
                    if (image == null)
                    {
                        System.Windows.Media.Imaging.BitmapSource imageSource = ImageControler.GetImageSouceNotLock(saveFilePath);
                        ucImagePanelContainer.SelectedImagePanel.AddChildElement(imageSource, out Image outImage);
                        stampImageList[indexUse] = outImage;
                    }
                    else
                    {
                        ImageSource imageSource = ImageControler.GetImageSouceNotLock(saveFilePath);
                        image.Source = imageSource;
                    }
                }
                finally
                {

                    // The hidden window is closed in finally, so it is closed even when writing or
                    // encoding throws.
                    dammy.Close();

                }
            }


        }
        /// <summary>
        /// ファイルに格納されている文字・画像の情報を読み込みます。
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="lstStampItem"></param>
        public List<StampItem> TextStampLoad(string filePath, List<StampItem> lstStampItem)
        {
            DigiRakuCore.StampDataEntity entity = new DigiRakuCore.StampDataEntity();
            // Every entry in the file is turned back into a stamp and appended to the caller's
            // list. Entries whose StampType matches none of the cases are skipped with no error.
            entity.LoadStampData(filePath);
            // 読み込みで例外が発生した個所を保持するリスト
            List<StampLoadException> loadExceptions = new List<StampLoadException>();
            // データからスタンプ（テキスト、イメージ）を作成・表示する処理部分
            foreach (DigiRakuCore.StampData stampData in entity.stampDataList)
            {
                // スタンプ情報が取得できなかった場合（ないはずだが）、次の処理へ
                if (stampData == null)
                    continue;
                // 個々のコントロールの読み込みで発生した例外は、それぞれ例外インスタンスに記録するが続行する
                try
                {
                    switch (stampData.StampType)
                    {
                        case StampTypeEnum.Text:
                            // The key names "Text" and "TateText" are the ones TextStampSave
                            // writes for horizontal and vertical text.
                            SetText(lstStampItem, stampData, "Text");
                            break;
                        case StampTypeEnum.Tategaki:
                            SetText(lstStampItem, stampData, "TateText");
                            break;
                        case StampTypeEnum.Image:
                            // These keys mirror the image branch of TextStampSave. The millimetre
                            // rectangle and the 96 DPI values rebuild the SheetImageInfo that the
                            // image source is created from.
                            string inputFilePath = stampData.GetProperty("FilePath");
                            var rect = new Rect();
                            rect.X = Convert.ToDouble(stampData.GetProperty("RectX_mm"));
                            rect.Y = Convert.ToDouble(stampData.GetProperty("RectY_mm"));
                            rect.Width = Convert.ToDouble(stampData.GetProperty("RectWidth_mm"));
                            rect.Height = Convert.ToDouble(stampData.GetProperty("RectHeight_mm"));
                            SheetImageInfo imageInfo = new SheetImageInfo(inputFilePath, "", rect, 96, 96, SheetImageInfo.Type.Type1, "", false, false);
                            var locationX = Convert.ToDouble(stampData.GetProperty("X"));
                            var locationY = Convert.ToDouble(stampData.GetProperty("Y"));
                            string remark = stampData.GetProperty("Remark");
                            string groupTextAddTime = "";
                            // In group mode, GroupControlAddTime is read without checking that it
                            // exists. Outside group mode it is read only when the entry has it,
                            // and otherwise stays "".
                            if(IsGroup==true){
                            groupTextAddTime = stampData.GetProperty("GroupControlAddTime");
                            imageInfo.GroupImageAddTime = groupTextAddTime;
                            }
                            else if (IsGroup == false&&stampData.ContainsKey("GroupControlAddTime"))
                            {
                                groupTextAddTime = stampData.GetProperty("GroupControlAddTime");
                                imageInfo.GroupImageAddTime = groupTextAddTime;
                            }
                            // Scale keys that are missing default to 1, which means the image is
                            // not scaled.
                            double scaleHorizontal = 1;
                            if (stampData.ContainsKey("ScaleHorizontal"))
                            {
                                scaleHorizontal = Convert.ToDouble(stampData.GetProperty("ScaleHorizontal"));
                            }
                            double scaleVertical = 1;
                            if (stampData.ContainsKey("ScaleVertical"))
                            {
                                scaleVertical = Convert.ToDouble(stampData.GetProperty("ScaleVertical"));
                            }
                            // The group time reaches the image here and through
                            // imageInfo.GroupImageAddTime. AddImageStamp passes the group time on
                            // to AddControl.
                            AddImageStamp(lstStampItem, imageInfo, locationX, locationY, false, (int)rotateAngle * -1, remark, scaleHorizontal, scaleVertical, groupTextAddTime); ;
                            break;
                    };
                }
                catch (Exception ex)
                {
                    var loadException = new DigiRakuCore.StampLoadException("スタンプの読み込みに失敗しました", stampData, ex);
                    loadExceptions.Add(loadException);
                }
            }
            // All failures are reported together, after every entry has been tried: one aggregate
            // exception is written to the log and shown once.
            if (loadExceptions.Count > 0)
            {
                Exception exception = new DigiRakuCore.AggregateStampLoadException(loadExceptions);

                // 出力先はユーザー設定ファイルから 1 つ前のフォルダを使って、そこからパス生成。取れない場合はデスクトップ
                string saveFolderPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                // If the configured root folder is not set or does not exist, the log goes under
                // the desktop instead, always in a "Log" subfolder.
                if (saveFolderPath == null || !System.IO.Directory.Exists(saveFolderPath))
                {
                    // 該当するフォルダが無い場合はデスクトップに出力所得とする
                    saveFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                // エラーログ出力先にLogフォルダを固定で追加する
                saveFolderPath = System.IO.Path.Combine(saveFolderPath, "Log");
                Core.OutputException.OutputExceptionFile(exception, saveFolderPath, true);
                // エラーを通知する
                Core.Forms.ErrorMessageWindow.Show(
                    this,
                    Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    "コメントの読み込みに失敗しました",
                    exception.ToString());
            }
            // The same list instance that was passed in is returned, now with the loaded stamps
            // added.
            return lstStampItem;

        }
        /// <summary>
        /// Builds one text stamp from a loaded entry. TextName is both the property key for the
        /// text and the switch between horizontal and vertical text.
        /// </summary>
        private void SetText(List<StampItem> lstStampItem, DigiRakuCore.StampData stampData, string TextName)
        {
            var text = stampData.GetProperty(TextName);
            var locationX = Convert.ToDouble(stampData.GetProperty("X"));
            var locationY = Convert.ToDouble(stampData.GetProperty("Y"));
            var fontSize = Convert.ToDouble(stampData.GetProperty("FontSize"));
            var color = Core.RGBColorForWPF.RGBCodeToColor(stampData.GetProperty("Color"));
            string remark = stampData.GetProperty("Remark");

            double scaleHorizontal = 1;
            bool isTate = false;
            string groupTextAddTime = "";
            // The group time is handled the same way as in the image branch of TextStampLoad. It
            // is read without a check in group mode, and only when present otherwise.
            if (IsGroup == true)
            {
                groupTextAddTime = stampData.GetProperty("GroupControlAddTime");
            }
            else if (IsGroup == false && stampData.ContainsKey("GroupControlAddTime"))
            {
                groupTextAddTime = stampData.GetProperty("GroupControlAddTime");
            }

            if (TextName == "TateText")
            {
                isTate = true;
            }
            if (stampData.ContainsKey("ScaleHorizontal"))
            {
                scaleHorizontal = Convert.ToDouble(stampData.GetProperty("ScaleHorizontal"));
            }
            double scaleVertical = 1;
            if (stampData.ContainsKey("ScaleVertical"))
            {
                scaleVertical = Convert.ToDouble(stampData.GetProperty("ScaleVertical"));
            }
            // Text stamps pass no rotation angle, so they take the window's current rotateAngle.
            // Image stamps loaded in the same call get the negated angle instead.
            if (isTate == false)
            {
                TextBlock txtBlock = new TextBlock();
                // テキストのスタンプ処理を頭だしのみこちらで行う
                lstStampItem = this.AddStamp(lstStampItem, text, txtBlock, locationX, locationY, fontSize, color, false, remark, scaleHorizontal, scaleVertical, groupTextAddTime: groupTextAddTime);
            }
            else
            {
                TategakiMultiline tyougoTextBlock = new TategakiMultiline();
                lstStampItem = this.AddStamp(lstStampItem, text, tyougoTextBlock, locationX, locationY, fontSize, color, false, remark, scaleHorizontal, scaleVertical, groupTextAddTime: groupTextAddTime);
            }
        }
        /// <summary>
        /// インク画像と等倍で重ねて表示する拡大図（お手本ではない部分）用に画像を登録するメソッドです。
        /// <paramref name="imageInfo"/>には登録する画像の情報を入れて下さい。
        /// </summary>
        /// <param name="imageInfo"></param>
        /// <param name="locationX"></param>
        /// <param name="locationY"></param>
        /// <param name="selected"></param>
        /// <param name="remark"></param>
        /// <param name="scaleHorizontal"></param>
        /// <param name="scaleVertical"></param>
        public void AddImageStamp(List<StampItem> lstStampItem, SheetImageInfo imageInfo, double locationX, double locationY,
            bool selected, double tmpRotateEnum, string remark = "", double scaleHorizontal = 1, double scaleVertical = 1, string groupTextAddTime = "")
        {
            var image = new SheetImage();
            image.SheetImageInfo = imageInfo;
            // The displayed source is built from imageInfo using the given angle, so the image
            // content and the wrapper's LayoutTransform both come from tmpRotateEnum.
            ImageSource source = imageInfo.CreateImageSource_Red(
                tmpRotateEnum,
                isHandWriteLoaded: false);
            image.Source = source;
            image.HorizontalAlignment = HorizontalAlignment.Left;
            image.VerticalAlignment = VerticalAlignment.Top;
            image.Margin = new Thickness(locationX, locationY, 0, 0);

            // The opacity comes from user settings, falls back to application settings, and
            // defaults to 1.0, which is fully opaque.
            image.Opacity = ConfigControler.GetUserConfigOrApplicationConfigValue<double>("OpacityCorrectImage", 1.0d);

            // tmpRotateEnum becomes AddControl's dRotateAngle, so image stamps never fall back to
            // the window's rotateAngle.
            lstStampItem = AddControl(lstStampItem, image, selected, remark, scaleHorizontal, scaleVertical, tmpRotateEnum, groupTextAddTime);
        }
        /// <summary>
        /// スタンプリストにスタンプを追加する共通処理を行うプライベートメソッドとメソッドの数が多くなり、
        /// 今後改造時に全てのメソッドに変更を加えるのが難しいと思い、
        /// ここにスタンプリストにスタンプを追加する共通処理を行うメソッドを作りました。
        /// </summary>
        /// <param name="element"></param>
        /// <param name="selected"></param>
        /// <param name="remark"></param>
        /// <param name="scaleHorizontal"></param>
        /// <param name="scaleVertical"></param>
        /// <param name="dRotateAngle"></param>
        private List<StampItem> AddControl(List<StampItem> lstStampItem, FrameworkElement element, bool selected, string remark, double scaleHorizontal = 1, double scaleVertical = 1, double? dRotateAngle = null, string groupTextAddTime = "")
        {
            try
            {
                // The angle is resolved from dRotateAngle when it is given and otherwise from
                // rotateAngle truncated to int. For example, null with a rotateAngle of 90.7 gives
                // 90 for the StampItem and a LayoutTransform of -90.
                var stampItem = new StampItem(element, dRotateAngle ?? (int)this.rotateAngle);
                stampItem.Remark = remark;
                stampItem.ScaleHorizontal = scaleHorizontal;
                stampItem.ScaleVertical = scaleVertical;
                // The layout rotation is the negation of the resolved angle, so the stamp is
                // turned against the page rotation.
                stampItem.LayoutTransform = new RotateTransform((dRotateAngle ?? (int)this.rotateAngle) * -1, 0, 0);
                stampItem.Selected = selected;
                stampItem.GroupTextAddTime = groupTextAddTime;
                // If the StampItem constructor or any of the setters throws, the exception is
                // discarded and the item is not added. The caller gets back its list without the
                // item.
                lstStampItem.Add(stampItem);
                stampItem.Selected = selected;
            }
            catch (Exception)
            {
            }
            return lstStampItem;
        }
        /// <summary>
        /// ストローク・コメント以外の印（スタンプ）のみ保存する
        /// </summary>
        public void TextStampSave(string saveFilePath, List<StampItem> lstStamp)
        {
            // スタンプデータの作成
            var entity = new DigiRakuCore.StampDataEntity();
            // Each stamp becomes one entry. The position comes from the wrapper's Margin and not
            // from the inner element.
            foreach (var stamp in lstStamp)
            {
                var element = stamp.InnerElement;
                var stampData = new StampData();

                stampData.AddProperty("X", stamp.Margin.Left.ToString());
                stampData.AddProperty("Y", stamp.Margin.Top.ToString());
                stampData.AddProperty("Remark", stamp.Remark);

                // Only TextBlock, TategakiMultiline and SheetImage get type-specific data. Any
                // other element still produces an entry that holds only X, Y and Remark.
                if (element is TextBlock)
                {
                    // テキスト
                    stampData.StampType = StampTypeEnum.Text;
                    var txtBlock = element as TextBlock;
                    stampData.AddProperty("Text", txtBlock.Text);
                    stampData.AddProperty("FontSize", txtBlock.FontSize.ToString());

                    // The cast requires a SolidColorBrush foreground, which is what AddStamp
                    // always sets. Any other brush would throw InvalidCastException and abort the
                    // whole save.
                    string codeString = Core.RGBColorForWPF.ColorToRGBCode(((SolidColorBrush)txtBlock.Foreground).Color);
                    stampData.AddProperty("Color", codeString);
                    stampData.AddProperty("ScaleHorizontal", stamp.ScaleHorizontal.ToString());
                    stampData.AddProperty("ScaleVertical", stamp.ScaleVertical.ToString());
                    // An empty group time is not written. TextStampLoad outside group mode treats
                    // a missing key as "".
                    if (stamp.GroupTextAddTime != "")
                    {
                        stampData.AddProperty("GroupControlAddTime", stamp.GroupTextAddTime);
                    }
                }
                else if (element is TategakiMultiline)
                {
                    // テキスト
                    stampData.StampType = StampTypeEnum.Tategaki;
                    var txtBlock = element as TategakiMultiline;
                    stampData.AddProperty("TateText", txtBlock.Text);
                    stampData.AddProperty("FontSize", txtBlock.FontSize.ToString());
                    string codeString = Core.RGBColorForWPF.ColorToRGBCode(((SolidColorBrush)txtBlock.Foreground).Color);
                    stampData.AddProperty("Color", codeString);
                    stampData.AddProperty("ScaleHorizontal", stamp.ScaleHorizontal.ToString());
                    stampData.AddProperty("ScaleVertical", stamp.ScaleVertical.ToString());
                    if (stamp.GroupTextAddTime != "")
                    {
                        stampData.AddProperty("GroupControlAddTime", stamp.GroupTextAddTime);
                    }
                }
                else if (element is SheetImage)
                {
                    // 画像
                    stampData.StampType = StampTypeEnum.Image;
                    SheetImageInfo imageInfo = (element as SheetImage).SheetImageInfo;
                    // The rectangle is saved in millimetres, which is the unit TextStampLoad
                    // passes back into SheetImageInfo.
                    Rect rect = imageInfo.Rect_mm;

                    stampData.AddProperty("FilePath", imageInfo.FilePath);
                    stampData.AddProperty("RectX_mm", rect.X.ToString());
                    stampData.AddProperty("RectY_mm", rect.Y.ToString());
                    stampData.AddProperty("RectWidth_mm", rect.Width.ToString());
                    stampData.AddProperty("RectHeight_mm", rect.Height.ToString());
                    stampData.AddProperty("ScaleHorizontal", stamp.ScaleHorizontal.ToString());
                    stampData.AddProperty("ScaleVertical", stamp.ScaleVertical.ToString());
                    if (stamp.GroupTextAddTime != "")
                    {
                        stampData.AddProperty("GroupControlAddTime", stamp.GroupTextAddTime);
                    }
                }
                entity.stampDataList.Add(stampData);
            }
            // ファイル保存先フォルダの存在をチェック
            string saveDirectory = System.IO.Path.GetDirectoryName(saveFilePath);
            // The destination folder is created when it is missing, so the save does not depend on
            // saveStamp's folder check.
            if (!System.IO.Directory.Exists(saveDirectory))
            {
                // 保存先フォルダが存在しない場合は作成
                System.IO.Directory.CreateDirectory(saveDirectory);
            }
            // ファイルに保存
            entity.SaveStampData(saveFilePath);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // All key handling takes place in keyDown. Its exceptions are caught here so that
                // the window stays open.
                keyDown(sender, e);
                // グループ化フォームなど頻発する場合に備えて、GCを呼び出してメモリリーク対応
                GC.Collect();
                // A full collection is forced after every key press, whether it succeeds or fails.
                // WaitForPendingFinalizers blocks the UI thread until the finalizers have run.
                GC.WaitForPendingFinalizers();

            }
            catch (Exception ex)
            {
                // グループ化フォームなど頻発する場合に備えて、GCを呼び出してメモリリーク対応
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // 出力先はユーザー設定ファイルから 1 つ前のフォルダを使って、そこからパス生成。取れない場合はデスクトップ
                string saveFolderPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                // The log folder is chosen the same way as in TextStampLoad: the configured root
                // folder, or the desktop, each with a "Log" subfolder added.
                if (saveFolderPath == null || !System.IO.Directory.Exists(saveFolderPath))
                {
                    // 該当するフォルダが無い場合はデスクトップに出力所得とする
                    saveFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                // エラーログ出力先にLogフォルダを固定で追加する
                saveFolderPath = System.IO.Path.Combine(saveFolderPath, "Log");
                // The exception is written to a file before the message window opens, so the log
                // exists even if the user closes the message straight away.
                Core.OutputException.OutputExceptionFile(ex, saveFolderPath, true);
                // エラーを通知する
                Core.Forms.ErrorMessageWindow.Show(
                    this,
                    Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    "KeyDownイベントの処理に失敗しました。",
                    ex.ToString());
            }
        }
    }
}
