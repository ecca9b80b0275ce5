/*
 * Extends the WPF InkCanvas so that, besides freehand ink, it holds movable text, vertical-text
 * and image stamps and can draw straight lines. Each stamp is wrapped in a StampItem that is kept
 * both in Children and in the TextStamps list. The load and save methods turn that list into
 * StampData entries and back, placing each entry through AddText or AddImageStamp and then
 * AddControl. Every change to the Strokes collection is recorded in two parallel added/removed
 * buffers indexed by bufferIndex, which Undo and Redo replay with recording switched off. On group
 * canvases, moves, deletions, ink and history are pushed from this canvas to the other canvases in
 * GroupInkCanvas, matching stamps by their time key. TextStampAddMode, and tbxBlk for the edit
 * modes, must be set before a placement that uses them, and each placement resets the mode to
 * Normal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.VisualBasic;
using Core;
using Tategaki;

namespace DigiRakuCore
{
    //手書きAnnotationを追加して、スタンプを押せるようにしたInkCanvas
    public class InkAndStampCanvas : InkCanvas
    {
        /// <summary>
        /// Bubbling event raised after each change is recorded in the undo buffers, so an enclosing
        /// control can refresh its undo and redo state. Undo and Redo themselves do not raise it.
        /// </summary>
        public static readonly RoutedEvent UndoBufferChangedEvent = EventManager.RegisterRoutedEvent("UndoBufferChanged", routingStrategy: RoutingStrategy.Bubble, handlerType: typeof(RoutedEventHandler), ownerType: typeof(InkAndStampCanvas));
        /// <summary>
        /// Bubbling event raised when a stamp is double-clicked, with the stamp as the event
        /// source. Its registered name is TextStampDoubleClick, while the CLR event that wraps it
        /// is StampDoubleClick.
        /// </summary>
        public static readonly RoutedEvent StampDoubleClickEvent = EventManager.RegisterRoutedEvent("TextStampDoubleClick", routingStrategy: RoutingStrategy.Bubble, handlerType: typeof(RoutedEventHandler), ownerType: typeof(InkAndStampCanvas));
        #region コンストラクタ

        #region 各モード列挙体
        /// <summary>
        /// 複数カンバスのモード制御列挙型
        /// </summary>
        public enum CustomModeEnum
        {
            /// <summary>
            /// Default mode: stamps can be selected and dragged with the mouse, and the
            /// line-drawing handlers do nothing.
            /// </summary>
            Nomal = 0,
            /// <summary>
            /// Straight-line mode: mouse down fixes the start point, dragging shows a preview line,
            /// and mouse up turns that preview into an ink stroke.
            /// </summary>
            Line = 1,
            /// <summary>
            /// Text and ImageStamp are not tested anywhere in this class. In these modes neither
            /// stamp dragging nor line drawing reacts to the mouse, because both check for Nomal or
            /// Line.
            /// </summary>
            Text = 2,
            ImageStamp = 3
        }

        /// <summary>
        /// 文字スタンプの追加モード列挙体
        /// </summary>
        public enum textStampAddMode
        {
            /// <summary>
            /// 通常
            /// </summary>
            Normal = 0,
            /// <summary>
            /// 行を新規追加(スタンプ時)
            /// </summary>
            Add = 1,
            /// <summary>
            /// 行を追加(編集時)
            /// </summary>
            EditSplit = 2,
            /// <summary>
            /// 改行を追加(編集時)
            /// </summary>
            EditLine = 3,
            /// <summary>
            /// 方向変更
            /// </summary>
            EditDirection = 4
        }
        #endregion
        /// <summary>
        /// Rectangle that the load methods fill from each image entry's location and size just
        /// before calling AddImageStamp, which tests the sheet rectangle against it. This is shared
        /// state, so any other caller of AddImageStamp sees whatever value the last load left here.
        /// </summary>
        private Rect IntersectRect;

        /// <summary>
        /// Sets up an ordinary, non-group canvas: an empty stamp list, empty undo buffers, Normal
        /// mode, zero rotation, and the mouse handlers for dragging and line drawing. The
        /// StrokesChanged handler is attached later, in Loaded, once the Strokes collection in use
        /// is known.
        /// </summary>
        public InkAndStampCanvas()
        {
            _rotateAngle = 0;

            TextStamps = new List<StampItem>();
            // This MouseMove handler moves a stamp that is being dragged. The second MouseMove
            // handler added below draws the line preview, and each handler checks its own mode.
            MouseMove += new MouseEventHandler(inkCanvas_MouseMove);

            lineStart = null;
            _customMode = CustomModeEnum.Nomal;
            Loaded += new RoutedEventHandler(InkAndStampCanvas_Loaded);
            MouseDown += new MouseButtonEventHandler(InkAndStampCanvas_MouseDown);
            MouseMove += new MouseEventHandler(InkAndStampCanvas_MouseMove);
            MouseUp += new MouseButtonEventHandler(InkAndStampCanvas_MouseUp);
            // An empty history: with bufferIndex 0 and empty lists, CanUndo and CanRedo are both
            // false.
            bufferIndex = 0;
            strokes_AddedBuffer = new List<StrokeCollection>();
            strokes_RemovedBuffer = new List<StrokeCollection>();
            isErasing = false;

            //手書き画像の不透明度
            OPACITY_CORRECT_IMAGE = ConfigControler.GetUserConfigOrApplicationConfigValue("OpacityCorrectImage", 1d);
        }

        /// <summary>
        /// グループ専用コンストラクタ
        /// </summary>
        public InkAndStampCanvas(bool isGroup)
        {
            // The argument's value is never read, so any call to this constructor makes a group
            // canvas. Apart from the group flag, it repeats the setup done by the parameterless
            // constructor.
            _rotateAngle = 0;

            TextStamps = new List<StampItem>();
            MouseMove += new MouseEventHandler(inkCanvas_MouseMove);

            lineStart = null;
            _customMode = CustomModeEnum.Nomal;
            Loaded += new RoutedEventHandler(InkAndStampCanvas_Loaded);
            MouseDown += new MouseButtonEventHandler(InkAndStampCanvas_MouseDown);
            MouseMove += new MouseEventHandler(InkAndStampCanvas_MouseMove);
            MouseUp += new MouseButtonEventHandler(InkAndStampCanvas_MouseUp);
            bufferIndex = 0;
            strokes_AddedBuffer = new List<StrokeCollection>();
            strokes_RemovedBuffer = new List<StrokeCollection>();

            // This flag switches on the group paths: key de-duplication in AddControl,
            // GroupStampMove on mouse up, groupDeleteSelectedStamp, GroupStrokes_StrokesChanged
            // and groupBufferControl.
            this.isGroup = true;
            isErasing = false;

            //手書き画像の不透明度
            OPACITY_CORRECT_IMAGE = ConfigControler.GetUserConfigOrApplicationConfigValue("OpacityCorrectImage", 1d);
        }

        #endregion
        /// <summary>
        /// 画像スタンプ
        ///  スタンプ画像を血に値するSheetImageインスタンスを保持しておきたいため、
        ///  Controlを継承したSheetControlクラスのみ内部使用
        /// </summary>
        class SheetImage : Image
        {
            #region プロパティ

            /// <summary>
            /// スタンプ画像に相当するシート情報
            /// </summary>
            public SheetImageInfo SheetImageInfo { get; set; }
            #endregion
        }

        #region 描画モードの制御

        #region プロパティ

        /// <summary>
        /// 描画モード
        /// </summary>
        public CustomModeEnum CustomMode
        {
            get { return _customMode; }
            set
            {
                // Any assignment, even of the same mode, removes a half-drawn preview line so that
                // it never lingers into another tool.
                _customMode = value;

                //ツールの切り替えを行ったら、プレビューの線を削除する
                RemovePreviewLine();
            }
        }

        /// <summary>
        /// スタンプの回転角度
        /// </summary>
        public double StampRotateAngle
        {
            get { return _rotateAngle; }
            set
            {
                // The angle is in degrees, and the location helpers branch on the exact values 0,
                // 90, -90 and ±180, so any other angle falls into their default cases. Setting it
                // re-rotates the stamps already placed, but only once the canvas is loaded.
                _rotateAngle = value;

                //回転角度のセットを行ったら、保持しているテキストスタンプの回転をする
                RotateStamp();
            }
        }

        #endregion
        #endregion

        #region Undo Redoのイベント

        #region プロパティ


        /// <summary>
        /// Subscriptions go through the routed event, so handlers attached to ancestor elements
        /// also receive it as it bubbles up.
        /// </summary>
        public event RoutedEventHandler UndoBufferChanged
        {
            add { AddHandler(UndoBufferChangedEvent, value); }
            remove { RemoveHandler(UndoBufferChangedEvent, value); }
        }

        #endregion
        #region メソッド

        /// <summary>
        /// Undo Redoバッファが更新したイベントを起こす
        /// </summary>
        void RaiseUndoBufferChangedEvent()
        {
            //大枠のControlにUndoBufferChangedが発生したことを伝える
            RoutedEventArgs newEventArgs = new RoutedEventArgs(InkAndStampCanvas.UndoBufferChangedEvent);
            RaiseEvent(newEventArgs);
        }

        #endregion
        #endregion
        #region テキスト/画像スタンプDoubleClickイベント

        #region プロパティ


        public event RoutedEventHandler StampDoubleClick
        {
            add { AddHandler(StampDoubleClickEvent, value); }
            remove { RemoveHandler(StampDoubleClickEvent, value); }
        }

        #endregion
        #region メソッド

        /// <summary>
        /// テキスト/画像スタンプのDoubleClickイベントを起こす
        /// </summary>
        /// <param name="source">テキスト/画像スタンプのコントロール</param>
        void RaiseStampDoubleClickEvent(object source)
        {
            //大枠のControlにStampDoubleClickが発生したことを伝える
            RoutedEventArgs newEventArgs = new RoutedEventArgs(InkAndStampCanvas.StampDoubleClickEvent, source);
            // The stamp control is passed as the source of the event arguments, which lets
            // handlers tell which stamp was double-clicked.
            RaiseEvent(newEventArgs);
        }

        #endregion
        #endregion

        /// <summary>
        /// 周期的に初期化すべき情報をまとめてロードする
        /// </summary>
        void InkAndStampCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies an angle that was set before loading, because RotateStamp does nothing until
            // IsLoaded is true.
            RotateStamp();
            if (this.isGroup)
            {
                // The handler is detached before it is attached, so it stays attached exactly once
                // even when Loaded fires again, for example after the canvas is removed from the
                // visual tree and added back.
                Strokes.StrokesChanged -= Strokes_StrokesChanged;
                Strokes.StrokesChanged += Strokes_StrokesChanged;
            }
            else
            {
                this.Strokes.StrokesChanged -= Strokes_StrokesChanged;
                this.Strokes.StrokesChanged += Strokes_StrokesChanged;
            }
        }

        #region テキストスタンプ制御メソッド

        /// <summary>
        /// テキストスタンプを押す
        /// </summary>
        /// <param name="text">テキスト</param>
        /// <param name="locationX">X座標</param>
        /// <param name="locationY">Y座標</param>
        /// <param name="fontSize">フォントサイズ</param>
        /// <param name="color">色</param>
        public void AddText(String text, double locationX, double locationY, double fontSize, System.Windows.Media.Color color, bool selected, string remark = "", double scaleHorizontal = 1, double scaleVertical = 1, bool writingStyle = false, string sUpdateDate = "", bool isHandWriteLoaded = false)
        {
            // The time key is the time to the second, in yyyyMMdd_HHmmss form, and a unique suffix,
            // so that stamps made or loaded within the same second keep keys of their own.
            if (sUpdateDate == null || sUpdateDate == "")
            {
                DateTime dateTime = DateTime.Now;
                sUpdateDate = dateTime.ToString("yyyyMMdd_HHmmss_") + Guid.NewGuid().ToString("N");
            }

            // Horizontal text goes into a TextBlock, and vertical text (writingStyle true) goes
            // into a TategakiMultiline. Each path first adjusts the requested point for the
            // rotation and TextStampAddMode, and that adjustment resets the mode afterwards.
            if (!writingStyle)
            {
                TextBlock txtBlk = new TextBlock();
                // Moves the point in place by measuring the text, so the location that is stored
                // is the adjusted one, not the click point.
                newLocation(ref locationX, ref locationY, text, fontSize, scaleVertical);
                AddTextBlock(text,
                             txtBlk,
                             locationX,
                             locationY,
                             fontSize, color,
                             selected,
                             remark,
                             scaleHorizontal,
                             scaleVertical,
                             writingStyle,
                             sUpdateDate,
                             isHandWriteLoaded);
            }
            else
            {
                TategakiMultiline tateBlk = new TategakiMultiline();
                // Converts half-width characters to full-width under locale 1041 (Japanese), so
                // each character fills a full cell. newTategakiLocation relies on this when it
                // sizes a line as its character count times the font size.
                text = Strings.StrConv(text, VbStrConv.Wide, 1041);
                newTategakiLocation(ref locationX, ref locationY, text, fontSize);
                AddTextBlock(text,
                             tateBlk,
                             locationX,
                             locationY,
                             fontSize, color,
                             selected,
                             remark,
                             scaleHorizontal,
                             scaleVertical,
                             writingStyle,
                             sUpdateDate,
                             isHandWriteLoaded);
            }
        }

        /// <summary>
        /// Fills either a TextBlock or a TategakiMultiline through dynamic dispatch, so every
        /// property used here must exist on both types. A name that is absent from one of them
        /// fails only at run time.
        /// </summary>
        private void AddTextBlock(string text, dynamic txtBlock, double locationX, double locationY, double fontSize, System.Windows.Media.Color color, bool selected, string remark = "", double scaleHorizontal = 1, double scaleVertical = 1, bool writingStyle = false, string sUpdateDate = "", bool isHandWriteLoaded = false)
        {
            txtBlock.Text = text;
            txtBlock.Foreground = new SolidColorBrush(color);
            txtBlock.FontSize = fontSize;
            txtBlock.HorizontalAlignment = HorizontalAlignment.Left;
            txtBlock.VerticalAlignment = VerticalAlignment.Top;
            // The position is held as a left and top margin rather than as Canvas attached
            // coordinates.
            txtBlock.Margin = new Thickness(locationX, locationY, 0, 0);

            // Only a load from handwriting data applies the scale visually here. Otherwise the
            // scale values are just stored on the StampItem by AddControl.
            if (isHandWriteLoaded)
            {
                txtBlock.RenderTransform = new ScaleTransform()
                {
                    ScaleX = scaleHorizontal,
                    ScaleY = scaleVertical
                };
            }
            
            // The canvas's current angle is passed explicitly, so a new stamp is rotated like the
            // existing ones at the moment it is added.
            AddControl(txtBlock, selected, remark, scaleHorizontal, scaleVertical, _rotateAngle, sUpdateDate: sUpdateDate);
        }

        /// <summary>
        /// コントロールをカンバス上に配置して、保持するリストに追加する
        /// </summary>
        /// <param name="element">追加するコントロール</param>
        /// <param name="selected">選択状態</param>
        /// <param name="remark">備考</param>
        /// <param name="scaleHorizontal">横拡大率</param>
        /// <param name="scaleVertical">縦拡大率</param>
        /// <param name="rotateAngle">回転する角度</param>
        /// <param name="sUpdateDate">更新日</param>
        private void AddControl(FrameworkElement element, bool selected, string remark, double scaleHorizontal = 1, double scaleVertical = 1, double? rotateAngle = null, string sUpdateDate = "")
        {
            // The StampItem is built with the negated angle, while its LayoutTransform below gets
            // the positive angle, and a null angle makes both fall back to StampRotateAngle.
            // Example: at 90 the item is built with -90 and is laid out rotated by 90.
            StampItem stamp = new StampItem(element, (rotateAngle ?? StampRotateAngle) * -1d);
            // Each stamp forwards mouse down, up, leave and double click to this canvas, which
            // uses them to drive dragging, group moves and the double-click event.
            stamp.MouseDown += new MouseButtonEventHandler(FrameworkElement_MouseDown);
            stamp.MouseUp += new MouseButtonEventHandler(FrameworkElement_MouseUp);
            stamp.MouseLeave += new MouseEventHandler(FrameworkElement_MouseLeave);
            stamp.MouseDoubleClick += new MouseButtonEventHandler(Stamp_MouseDoubleClick);
            stamp.Remark = remark;
            stamp.ScaleHorizontal = scaleHorizontal;
            stamp.ScaleVertical = scaleVertical;
            // Every stamp receives a reference to the same group list, so the list is shared
            // rather than copied.
            stamp.GroupInkCanvas = GroupInkCanvas;
            stamp.LayoutTransform = new RotateTransform(rotateAngle ?? StampRotateAngle, 0, 0);
            //グループ編集だったら
            if (sUpdateDate != "" && this.isGroup)
            {
                stamp.GroupTextAddTime = sUpdateDate;
                //編集後のスタンプ一覧に既に存在しているか確認
                StampItem[] sText = this.TextStamps.AsEnumerable().Where(tmpStamp => tmpStamp.GroupTextAddTime == stamp.GroupTextAddTime).ToArray();
                if (sText.Length == 0)
                {
                    this.TextStamps.Add(stamp);
                    this.Children.Add(stamp);
                }
            }
            else
            {
                // On non-group canvases, and for group stamps whose key is empty, the stamp is
                // always added, even when its key repeats.
                stamp.GroupTextAddTime = sUpdateDate;
                this.TextStamps.Add(stamp);
                this.Children.Add(stamp);
            }

            //追加したコントロールを選択状態にする
            AllUnSelect();
            stamp.Selected = selected;
        }

        /// <summary>
        /// グループ編集画面でのスタンプ保存機能
        /// </summary>
        /// <param name="stampDatas">保存したいstampDataのリスト</param>
        public void GroupTextStampAdd(ref List<StampData> stampDatas)
        {
            StampDataEntity stampDataEntity = new StampDataEntity();

            foreach (var stamp in TextStamps)
            {
                FrameworkElement element = stamp.InnerElement;

                StampData stampData = new StampData();
                // X and Y come from the StampItem's margin, which dragging updates, so the saved
                // position follows the last move.
                stampData.AddProperty("X", stamp.Margin.Left.ToString());
                stampData.AddProperty("Y", stamp.Margin.Top.ToString());
                stampData.AddProperty("Remark", stamp.Remark);
                if (element is TextBlock)
                {
                    stampData.StampType = StampTypeEnum.Text;
                    var txtBlk = element as TextBlock;
                    stampData.AddProperty("Text", txtBlk.Text);
                    stampData.AddProperty("FontSize", txtBlk.FontSize.ToString());
                    // The brush is cast to SolidColorBrush, which is the brush type AddTextBlock
                    // creates. A stamp whose Foreground holds another brush type would throw here.
                    String strColor = RGBColorForWPF.ColorToRGBCode(((SolidColorBrush)txtBlk.Foreground).Color);
                    stampData.AddProperty("Color", strColor);
                    stampData.AddProperty("ScaleHorizontal", stamp.ScaleHorizontal.ToString());
                    stampData.AddProperty("ScaleVertical", stamp.ScaleVertical.ToString());
                    // GroupControlAddTime is written only on group canvases. It is the key that
                    // the duplicate check below and GroupTextStampLoad use to match stamps.
                    if (isGroup)
                    {
                        stampData.AddProperty("GroupControlAddTime", stamp.GroupTextAddTime);
                    }
                }
                else if (element is TategakiMultiline)
                {
                    stampData.StampType = StampTypeEnum.Tategaki;
                    var tateBlk = element as TategakiMultiline;
                    stampData.AddProperty("TateText", tateBlk.Text);
                    stampData.AddProperty("FontSize", tateBlk.FontSize.ToString());
                    String strColor = RGBColorForWPF.ColorToRGBCode(((SolidColorBrush)tateBlk.Foreground).Color);
                    stampData.AddProperty("Color", strColor);
                    stampData.AddProperty("ScaleHorizontal", stamp.ScaleHorizontal.ToString());
                    stampData.AddProperty("ScaleVertical", stamp.ScaleVertical.ToString());
                    if (isGroup)
                    {
                        stampData.AddProperty("GroupControlAddTime", stamp.GroupTextAddTime);
                    }
                }
                else if (element is SheetImage)
                {
                    stampData.StampType = StampTypeEnum.Image;
                    var img = element as SheetImage;
                    // Image stamps store their source file path and their sheet rectangle in
                    // millimetres, not the picture as shown, and the loaders rebuild the image
                    // from these values.
                    stampData.AddProperty("FilePath", img.SheetImageInfo.FilePath);
                    stampData.AddProperty("RectX_mm", img.SheetImageInfo.Rect_mm.X.ToString());
                    stampData.AddProperty("RectY_mm", img.SheetImageInfo.Rect_mm.Y.ToString());
                    stampData.AddProperty("RectWidth_mm", img.SheetImageInfo.Rect_mm.Width.ToString());
                    stampData.AddProperty("RectHeight_mm", img.SheetImageInfo.Rect_mm.Height.ToString());
                    stampData.AddProperty("ScaleHorizontal", stamp.ScaleHorizontal.ToString());
                    stampData.AddProperty("ScaleVertical", stamp.ScaleVertical.ToString());
                    if (isGroup)
                    {
                        stampData.AddProperty("GroupControlAddTime", stamp.GroupTextAddTime);
                    }
                }

                // An entry is appended only if the list has no entry with the same type and the
                // same group key. This lets several group canvases append into one list while each
                // shared stamp is kept once.
                if (stampDatas.AsEnumerable().Where(r => (r.StampType == stampData.StampType
                                                    && r.GetProperty("GroupControlAddTime") == stampData.GetProperty("GroupControlAddTime"))).ToList().Count == 0)
                {
                    stampDatas.Add(stampData);
                }
            }
        }

        ///<summary>
        ///グループ編集画面でのスタンプ保存機能
        ///</summary>
        /// <param name="saveFilePath">保存先ファイルパス</param>
        /// <param name="stampDatas">保存したいstampDataのリスト</param>

        public void GroupTextStampSave(string saveFilePath, List<StampData> stampDatas)
        {
            // Writes the given entries exactly as they are, without reading TextStamps.
            // GroupTextStampAdd is the step that collects these entries from a canvas.
            StampDataEntity stampDataEntity = new StampDataEntity();
            foreach (StampData stampData in stampDatas)
            {
                stampDataEntity.stampDataList.Add(stampData);
            }
            String basePath = System.IO.Path.GetDirectoryName(saveFilePath);
            // The target folder is created first, so SaveStampData can write a file into a path
            // that does not exist yet.
            if (!System.IO.Directory.Exists(basePath))
            {
                System.IO.Directory.CreateDirectory(basePath);
            }
            stampDataEntity.SaveStampData(saveFilePath);
        }

        /// <summary>
        /// スタンプ情報をファイルに保存する
        /// </summary>
        /// <param name="saveFilePath">保存先ファイルパス</param>
        public void TextStampSave(String saveFilePath)
        {
            // Writes every stamp in TextStamps to the file, so the file ends up holding this
            // canvas's current stamps. Text, vertical text and images each use their own set of
            // properties.
            StampDataEntity stampDataEntity = new StampDataEntity();

            foreach (var stamp in TextStamps)
            {
                FrameworkElement element = stamp.InnerElement;

                StampData stampData = new StampData();

                stampData.AddProperty("X", stamp.Margin.Left.ToString());
                stampData.AddProperty("Y", stamp.Margin.Top.ToString());
                stampData.AddProperty("Remark", stamp.Remark);
                if (element is TextBlock)
                {
                    stampData.StampType = StampTypeEnum.Text;
                    var txtBlk = element as TextBlock;
                    stampData.AddProperty("Text", txtBlk.Text);
                    stampData.AddProperty("FontSize", txtBlk.FontSize.ToString());
                    String strColor = RGBColorForWPF.ColorToRGBCode(((SolidColorBrush)txtBlk.Foreground).Color);
                    stampData.AddProperty("Color", strColor);
                    stampData.AddProperty("ScaleHorizontal", stamp.ScaleHorizontal.ToString());
                    stampData.AddProperty("ScaleVertical", stamp.ScaleVertical.ToString());
                    // The time key is kept whenever the stamp has one, on group and non-group
                    // canvases alike, so it survives a save and a reload.
                    if (stamp.GroupTextAddTime != "")
                    {
                        stampData.AddProperty("GroupControlAddTime", stamp.GroupTextAddTime);
                    }
                }
                else if (element is TategakiMultiline)
                {
                    stampData.StampType = StampTypeEnum.Tategaki;
                    var tateBlk = element as TategakiMultiline;
                    stampData.AddProperty("TateText", tateBlk.Text);
                    stampData.AddProperty("FontSize", tateBlk.FontSize.ToString());
                    String strColor = RGBColorForWPF.ColorToRGBCode(((SolidColorBrush)tateBlk.Foreground).Color);
                    stampData.AddProperty("Color", strColor);
                    stampData.AddProperty("ScaleHorizontal", stamp.ScaleHorizontal.ToString());
                    stampData.AddProperty("ScaleVertical", stamp.ScaleVertical.ToString());
                    if (stamp.GroupTextAddTime != "")
                    {
                        stampData.AddProperty("GroupControlAddTime", stamp.GroupTextAddTime);
                    }
                }
                else if (element is SheetImage)
                {
                    stampData.StampType = StampTypeEnum.Image;
                    var img = element as SheetImage;
                    stampData.AddProperty("FilePath", img.SheetImageInfo.FilePath);
                    stampData.AddProperty("RectX_mm", img.SheetImageInfo.Rect_mm.X.ToString());
                    stampData.AddProperty("RectY_mm", img.SheetImageInfo.Rect_mm.Y.ToString());
                    stampData.AddProperty("RectWidth_mm", img.SheetImageInfo.Rect_mm.Width.ToString());
                    stampData.AddProperty("RectHeight_mm", img.SheetImageInfo.Rect_mm.Height.ToString());
                    stampData.AddProperty("ScaleHorizontal", stamp.ScaleHorizontal.ToString());
                    stampData.AddProperty("ScaleVertical", stamp.ScaleVertical.ToString());
                    if (stamp.GroupTextAddTime != "")
                    {
                        stampData.AddProperty("GroupControlAddTime", stamp.GroupTextAddTime);
                    }
                }

                // An element that is none of the three types still gets an entry, holding only X,
                // Y and Remark, and its StampType is not set here.
                stampDataEntity.stampDataList.Add(stampData);
            }

            String basePath = System.IO.Path.GetDirectoryName(saveFilePath);
            if (!System.IO.Directory.Exists(basePath))
            {
                System.IO.Directory.CreateDirectory(basePath);
            }
            stampDataEntity.SaveStampData(saveFilePath);
        }

        /// <summary>
        /// Places stamps from entries that are already loaded, without clearing the canvas.
        /// Together with the key check in AddControl, loading the same list into a group canvas
        /// again adds only the entries whose keys are new. Unlike TextStampLoad, a bad entry throws
        /// straight out and stops the loop, and scales are not capped.
        /// </summary>
        public void GroupTextStampLoad(List<StampData> stampDatas)
        {
            foreach (var stampData in stampDatas)
            {
                string groupControlTime = "";

                switch (stampData.StampType)
                {
                    case StampTypeEnum.Text:

                        var text = stampData.GetProperty("Text");
                        var X = Convert.ToDouble(stampData.GetProperty("X"));
                        var Y = Convert.ToDouble(stampData.GetProperty("Y"));
                        var fontSize = Convert.ToDouble(stampData.GetProperty("FontSize"));
                        var color = RGBColorForWPF.RGBCodeToColor(stampData.GetProperty("Color"));
                        var remark = stampData.GetProperty("Remark");
                        groupControlTime = stampData.GetProperty("GroupControlAddTime");

                        // When an entry has no scale key, its scale defaults to 1, which means
                        // unscaled.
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

                        // Added unselected, with the key passed as sUpdateDate so that AddText
                        // keeps it instead of generating a new one.
                        this.AddText(text, X, Y, fontSize, color, false, remark: remark, scaleHorizontal: scaleHorizontal, scaleVertical: scaleVertical, sUpdateDate: groupControlTime);
                        break;

                    case StampTypeEnum.Tategaki:
                        var multiline = stampData.GetProperty("TateText");
                        var multiLineX = Convert.ToDouble(stampData.GetProperty("X"));
                        var multiLineY = Convert.ToDouble(stampData.GetProperty("Y"));
                        var multiLinefontSize = Convert.ToDouble(stampData.GetProperty("FontSize"));
                        var multiLinecolor = RGBColorForWPF.RGBCodeToColor(stampData.GetProperty("Color"));
                        var multiLineremark = stampData.GetProperty("Remark");
                        double multiLinescaleHorizontal = 1;
                        groupControlTime = stampData.GetProperty("GroupControlAddTime");
                        if (stampData.ContainsKey("ScaleHorizontal"))
                        {
                            multiLinescaleHorizontal = Convert.ToDouble(stampData.GetProperty("ScaleHorizontal"));
                        }

                        double multiLinescaleVertical = 1;
                        if (stampData.ContainsKey("ScaleVertical"))
                        {
                            multiLinescaleVertical = Convert.ToDouble(stampData.GetProperty("ScaleVertical"));
                        }

                        // writingStyle true makes AddText widen the text again, and characters
                        // that are already full-width stay as they are.
                        this.AddText(multiline, multiLineX, multiLineY, multiLinefontSize, multiLinecolor, false, remark: multiLineremark, scaleHorizontal: multiLinescaleHorizontal, scaleVertical: multiLinescaleVertical, writingStyle: true, sUpdateDate: groupControlTime);
                        break;

                    case StampTypeEnum.Image:
                        var filePath = stampData.GetProperty("FilePath");
                        var rect = new Rect();
                        rect.X = Convert.ToDouble(stampData.GetProperty("RectX_mm"));
                        rect.Y = Convert.ToDouble(stampData.GetProperty("RectY_mm"));
                        rect.Width = Convert.ToDouble(stampData.GetProperty("RectWidth_mm"));
                        rect.Height = Convert.ToDouble(stampData.GetProperty("RectHeight_mm"));
                        // The image info is rebuilt at 96 by 96 dpi from the saved rectangle, and
                        // the other constructor arguments are fixed values.
                        var info = new SheetImageInfo(filePath, "", rect, 96, 96, SheetImageInfo.Type.Type1, "", false, false);
                        var imgLocationX= Convert.ToDouble(stampData.GetProperty("X"));
                        var imgLocationY = Convert.ToDouble(stampData.GetProperty("Y"));
                        var imageRemark= stampData.GetProperty("Remark");

                        double imgScaleHorizontal = 1;
                        // The stored X and Y are used as they are, while TextStampLoad first
                        // converts them from pixels to millimetres.
                        IntersectRect.X = imgLocationX;
                        IntersectRect.Y = imgLocationY;
                        IntersectRect.Width = rect.Width;
                        IntersectRect.Height = rect.Height;
                        groupControlTime = stampData.GetProperty("GroupControlAddTime");
                        // The key is also set on the info, which stops AddImageStamp from
                        // generating a fresh key.
                        info.GroupImageAddTime = groupControlTime;
                        if (stampData.ContainsKey("ScaleHorizontal"))
                        {
                            imgScaleHorizontal = Convert.ToDouble(stampData.GetProperty("ScaleHorizontal"));
                        }

                        double imgScaleVertical = 1;
                        if (stampData.ContainsKey("ScaleVertical"))
                        {
                            imgScaleVertical = Convert.ToDouble(stampData.GetProperty("ScaleVertical"));
                        }

                        // The image is rotated with the canvas's current angle, because no angle
                        // is stored with the stamp.
                        this.AddImageStamp(info, imgLocationX, imgLocationY, false, this.StampRotateAngle, imageRemark, scaleHorizontal: imgScaleHorizontal, scaleVertical: imgScaleVertical, groupTextAddTime: groupControlTime);

                        break;
                }
            }
        }
        /// <summary>
        /// 保存しておいたスタンプ情報を再ロードする
        /// </summary>
        /// <param name="filePath">再ロードしたいファイルパス</param>
        public void TextStampLoad(String filePath, bool isHandWriteLoaded = false, SheetImageInfo SheetImageInfo = null)
        {
            // Clearing Children removes every child, including stamps and any preview line. The
            // stamp list is then emptied so that both start from the file's content alone.
            this.Children.Clear();
            this.TextStamps.Clear();

            StampDataEntity stampDataEntity = new StampDataEntity();
            stampDataEntity.LoadStampData(filePath);
            // Errors are collected per entry, so one bad entry does not stop the rest. Stamps that
            // loaded stay on the canvas even when the combined exception is thrown at the end.
            List<StampLoadException> stampLoadExceptions = new List<StampLoadException>();
            foreach (var stampData in stampDataEntity.stampDataList)
            {
                try
                {
                    switch (stampData.StampType)
                    {
                        case StampTypeEnum.Text:
                            // Both text kinds go through SetText, which differs only in the name
                            // of the property that holds the text.
                            SetText(stampData, "Text", isHandWriteLoaded: isHandWriteLoaded);
                            break;

                        case StampTypeEnum.Tategaki:
                            SetText(stampData, "TateText", isHandWriteLoaded: isHandWriteLoaded);
                            break;

                        case StampTypeEnum.Image:
                            var imageFilePath = stampData.GetProperty("FilePath");
                            var rect = new Rect();
                            rect.X = Convert.ToDouble(stampData.GetProperty("RectX_mm"));
                            rect.Y = Convert.ToDouble(stampData.GetProperty("RectY_mm"));
                            rect.Width = Convert.ToDouble(stampData.GetProperty("RectWidth_mm"));
                            rect.Height = Convert.ToDouble(stampData.GetProperty("RectHeight_mm"));
                            var info = new SheetImageInfo(imageFilePath, "", rect, 96, 96, SheetImageInfo.Type.Type1, "", false, false);
                            var imgLocationX = Convert.ToDouble(stampData.GetProperty("X"));
                            var imgLocationY = Convert.ToDouble(stampData.GetProperty("Y"));
                            var imageRemark = stampData.GetProperty("Remark");
                            string groupControlTime = "";
                            double stampScale = 1;
                            // The location is converted from pixels to millimetres at 96 dpi and
                            // then cut to a whole number by the int cast, so that it can be
                            // compared with the sheet rectangle, which is in millimetres.
                            IntersectRect.X = (int)ImageControler.ConvertPixelToMillimeter(imgLocationX, 96d);
                            IntersectRect.Y = (int)ImageControler.ConvertPixelToMillimeter(imgLocationY, 96d);
                            IntersectRect.Width = rect.Width;
                            IntersectRect.Height = rect.Height;

                            // Group canvases read the key unconditionally, while other canvases
                            // read it only when the entry has one. The key set on info is passed
                            // on, so the image keeps it.
                            if (isGroup)
                            {
                                groupControlTime = stampData.GetProperty("GroupControlAddTime");
                                info.GroupImageAddTime = groupControlTime;
                            }
                            else
                            {
                                if (!isGroup && stampData.ContainsKey("GroupControlAddTime"))
                                {
                                    groupControlTime = stampData.GetProperty("GroupControlAddTime");
                                    info.GroupImageAddTime = groupControlTime;
                                }
                            }

                            if (stampData.ContainsKey("ScaleHorizontal"))
                            {
                                stampScale = Convert.ToDouble(stampData.GetProperty("ScaleHorizontal"));
                                // Scales above 100 are capped at 100, while any smaller value is
                                // kept as it is, including zero or a negative value.
                                if (stampScale > 100)
                                {
                                    stampScale = 100;
                                }
                            }

                            double imgScaleVertical = 1;
                            if (stampData.ContainsKey("ScaleVertical"))
                            {
                                imgScaleVertical = Convert.ToDouble(stampData.GetProperty("ScaleVertical"));
                                if (imgScaleVertical > 100)
                                {
                                    imgScaleVertical = 100;
                                }
                            }

                            // Passing SheetImageInfo makes AddImageStamp create the picture only
                            // when the sheet rectangle overlaps the IntersectRect that was filled
                            // just above.
                            this.AddImageStamp(info, imgLocationX, imgLocationY, false, this.StampRotateAngle, imageRemark, scaleHorizontal: stampScale, scaleVertical: imgScaleVertical, groupTextAddTime: info.GroupImageAddTime, isHandWriteLoaded: isHandWriteLoaded, sheetImageInfo: SheetImageInfo);

                            break;
                    }
                }
                catch (Exception e)
                {
                    var exception = new StampLoadException("スタンプの読み込みに失敗しました", stampData, e);
                    stampLoadExceptions.Add(exception);
                }
            }
            // Thrown once, after all entries have been tried, and it wraps each failure together
            // with its StampData so the caller can tell which entries failed.
            if (stampLoadExceptions.Count > 0)
            {
                throw new AggregateStampLoadException(stampLoadExceptions);
            }
        }

        /// <summary>
        /// スタンプをカンバスに配置する
        /// </summary>
        /// <param name="imageInfo">スタンプする画像</param>
        /// <param name="locationX">X座標</param>
        /// <param name="locationY">Y座標</param>
        /// <param name="selected">選択済み</param>
        /// <param name="remark">備考</param>
        public void AddImageStamp(SheetImageInfo imageInfo, double locationX, double locationY, bool selected, double tmpRotateEnum, string remark = "", double scaleHorizontal = 1, double scaleVertical = 1, string groupTextAddTime = "", bool isHandWriteLoaded = false, SheetImageInfo sheetImageInfo = null)
        {
            // Wraps the picture in a SheetImage so that the save methods can later read its
            // SheetImageInfo back.
            SheetImage sheetImage = new SheetImage();

            // An image with no time key receives one to the second with a unique suffix, as a text
            // stamp does, and that key becomes its group key in AddControl.
            if ((imageInfo.GroupImageAddTime == "" || imageInfo.GroupImageAddTime == null))
            {
                DateTime dateTime = DateTime.Now;
                imageInfo.GroupImageAddTime = dateTime.ToString("yyyyMMdd_HHmmss_") + Guid.NewGuid().ToString("N");

            }

            // The generated key is written onto the passed info object itself, so the caller's
            // object is changed as well.
            sheetImage.SheetImageInfo = imageInfo;
            // When a sheet rectangle is given, the source is created only if that rectangle
            // intersects IntersectRect; otherwise Source stays null and the stamp is added without
            // a picture. Without a sheet rectangle, the source is always created.
            if (sheetImageInfo != null)
            {
                if (sheetImageInfo.Rect_mm.IntersectsWith(IntersectRect))
                {
                    sheetImage.Source = imageInfo.CreateImageSource_Red(tmpRotateEnum, isHandWriteLoaded: isHandWriteLoaded, scaleHorizontal: scaleHorizontal,
                        scaleVertical: scaleVertical);
                }
            }
            else
            {
                sheetImage.Source = imageInfo.CreateImageSource_Red(tmpRotateEnum, isHandWriteLoaded: isHandWriteLoaded, scaleHorizontal: scaleHorizontal,
                    scaleVertical: scaleVertical);
            }
            sheetImage.HorizontalAlignment = HorizontalAlignment.Left;
            sheetImage.VerticalAlignment = VerticalAlignment.Top;
            // Shifts the point by the picture's size when an add mode is pending. This step reads
            // Source, so it needs the picture created above whenever the mode is not Normal.
            newImageLocation(ref locationX, ref locationY, sheetImage);
            sheetImage.Margin = new Thickness(locationX, locationY, 0, 0);

            //色調補正
            sheetImage.Opacity = OPACITY_CORRECT_IMAGE;

            // The image key also serves as the StampItem key, so group moves and deletions match
            // images the same way they match text.
            AddControl(sheetImage, selected, remark, scaleHorizontal, scaleVertical, tmpRotateEnum, sUpdateDate: imageInfo.GroupImageAddTime);
        }

        /// <summary>
        /// Works on the file only, not on this canvas. It removes every entry whose Remark equals
        /// questionName and rewrites the file only if at least one entry matched, returning true in
        /// that case. Example: with three entries, two of them remarked Q1, a call with Q1 leaves
        /// one entry and returns true.
        /// </summary>
        public bool replaceStampText(string filePath, string questionName)
        {
            bool isEdited = false;
            StampDataEntity stampEntity = new StampDataEntity();
            stampEntity.LoadStampData(filePath);
            // The match test checks ContainsKey before it reads Remark.
            if (stampEntity.stampDataList.AsEnumerable().Where(stamp => stamp.ContainsKey("Remark") && stamp.GetProperty("Remark") == questionName).Count() > 0)
            {
                stampEntity.stampDataList.RemoveAll(s => s.GetProperty("Remark") == questionName);
                stampEntity.SaveStampData(filePath);
                isEdited = true;
            }
            return isEdited;

        }

        /// <summary>
        /// テキストスタンプを更新する
        /// </summary>
        /// <param name="stampData">テキスト情報</param>
        /// <param name="TextName">テキストのプロパティ名</param>
        private void SetText(StampData stampData, string TextName, bool isHandWriteLoaded = false)
        {
            // Used by TextStampLoad for both text kinds. TextName selects the property that holds
            // the text, and the value TateText also switches on vertical writing.
            var text = stampData.GetProperty(TextName);
            var X = Convert.ToDouble(stampData.GetProperty("X"));
            var Y = Convert.ToDouble(stampData.GetProperty("Y"));
            var fontSize = Convert.ToDouble(stampData.GetProperty("FontSize"));
            var color = RGBColorForWPF.RGBCodeToColor(stampData.GetProperty("Color"));
            var remark = stampData.GetProperty("Remark");
            double scaleHorizontal = 1;
            bool isTategaki = false;
            string groupTextAddTime = "";

            // Group canvases read the key even when the entry has none, while other canvases read
            // it only when it is present.
            if (isGroup)
            {
                groupTextAddTime = stampData.GetProperty("GroupControlAddTime");
            }
            else
            {
                if (!isGroup && stampData.ContainsKey("GroupControlAddTime"))
                {
                    groupTextAddTime = stampData.GetProperty("GroupControlAddTime");
                }
            }

            if (TextName == "TateText")
            {
                isTategaki = true;
            }
            if (stampData.ContainsKey("ScaleHorizontal"))
            {
                scaleHorizontal = Convert.ToDouble(stampData.GetProperty("ScaleHorizontal"));
                // Each scale is capped at 100 in the same way as for image stamps.
                if (scaleHorizontal > 100)
                {
                    scaleHorizontal = 100;
                }
            }

            double scaleVertical = 1;
            if (stampData.ContainsKey("ScaleVertical"))
            {
                scaleVertical = Convert.ToDouble(stampData.GetProperty("ScaleVertical"));
                if (scaleVertical > 100)
                {
                    scaleVertical = 100;
                }
            }

            // isHandWriteLoaded is passed on, so that AddTextBlock applies the saved scale as a
            // render transform.
            this.AddText(text, X, Y, fontSize, color, false, remark: remark, scaleHorizontal: scaleHorizontal, scaleVertical: scaleVertical, writingStyle: isTategaki, sUpdateDate: groupTextAddTime, isHandWriteLoaded: isHandWriteLoaded);
        }

        /// <summary>
        /// スタンプのmouseDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrameworkElement_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // While isHandWritingEdit is set, one mouse down on a stamp is swallowed and clears
            // the flag, so the next press starts a drag again.
            if (!isHandWritingEdit)
            {
                if (this.CustomMode == CustomModeEnum.Nomal)
                {
                    // Only this stamp is selected, and the mouse point and margin at the start are
                    // recorded. Later moves are computed as offsets from these values, not from
                    // the previous event.
                    AllUnSelect();
                    (sender as StampItem).Selected = true;
                    draggedStamp = sender as FrameworkElement;
                    startMousePosition = e.GetPosition(this);
                    startControlMargin = (sender as FrameworkElement).Margin;
                }
            }
            else
            {
                isHandWritingEdit = false;
            }
        }

        /// <summary>
        /// スタンプのmouseUp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrameworkElement_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the drag. On a group canvas, the final position is first copied to the matching
            // stamps on the other canvases, so those canvases update only on release.
            if (this.CustomMode == CustomModeEnum.Nomal)
            {
                //グループ編集だったら
                if (this.isGroup)
                {
                    GroupStampMove(sender, e);
                }
                draggedStamp = null;
            }
        }

        /// <summary>
        /// スタンプのmouseLeave
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrameworkElement_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.CustomMode == CustomModeEnum.Nomal)
            {
                // Applies the same offset as the canvas MouseMove handler when the pointer leaves
                // the dragged stamp with the button still held, so the stamp catches up after a
                // fast move. Example: a start margin of (100, 50), a press at (10, 10) and the
                // pointer now at (25, 40) give a margin of (115, 80).
                if (sender == draggedStamp && e.LeftButton == MouseButtonState.Pressed)
                {
                    Point currentPosition = e.GetPosition(this);
                    double deltaX = currentPosition.X - startMousePosition.X;
                    double deltaY = currentPosition.Y - startMousePosition.Y;
                    (sender as FrameworkElement).Margin = new Thickness(startControlMargin.Left + deltaX, startControlMargin.Top + deltaY, 0, 0);
                }
            }
        }


        private void Stamp_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Surfaces as StampDoubleClick, with this stamp as the source.
            RaiseStampDoubleClickEvent(sender);
        }

        /// <summary>
        /// スタンプのマウスを移動させるイベント
        /// </summary>
        private void inkCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.CustomMode == CustomModeEnum.Nomal)
            {
                // Runs for every move over the canvas, but a stamp moves only between its own
                // mouse down and the mouse up, while the left button is held.
                if (draggedStamp != null && e.LeftButton == MouseButtonState.Pressed)
                {
                    Point currentPosition = e.GetPosition(this);
                    double deltaX = currentPosition.X - startMousePosition.X;
                    double deltaY = currentPosition.Y - startMousePosition.Y;
                    draggedStamp.Margin = new Thickness(startControlMargin.Left + deltaX, startControlMargin.Top + deltaY, 0, 0);
                }
            }
        }

        /// <summary>
        /// TextStampのすべての選択状態を解除する
        /// </summary>
        public void AllUnSelect()
        {
            // Clears the selection only on this canvas's stamps; other canvases in a group keep
            // their own selection.
            foreach (var stamp in TextStamps)
            {
                stamp.Selected = false;
            }
        }
        /// <summary>
        /// 選択中のスタンプだけを削除する
        /// </summary>
        public void DeleteSelectedStamp()
        {
            // Walks the list backwards, so that removing an item does not shift the items not yet
            // visited. Every selected stamp is removed, not only the first one found.
            for (int i = TextStamps.Count - 1; i >= 0; i--)
            {
                var stamp = TextStamps[i];
                if (stamp.Selected)
                {
                    this.Children.Remove(stamp);
                    TextStamps.Remove(stamp);

                    //グループだったら
                    if (isGroup)
                    {
                        // The key of each deleted stamp is then removed from the other group
                        // canvases.
                        groupDeleteSelectedStamp(stamp);
                    }
                }
            }
        }
        //グループキャンバスにも削除を行う
        private void groupDeleteSelectedStamp(StampItem item)
        {
            // Skips the canvas at index selectGroupIndex. Each other canvas loses at most one
            // stamp, the first one whose key matches.
            for (int i = 0; i < GroupInkCanvas.Count; i++)
            {
                if (selectGroupIndex != i)
                {
                    var stamp = GroupInkCanvas[i].TextStamps.AsEnumerable().Where(tmpStamp => item.GroupTextAddTime == tmpStamp.GroupTextAddTime)
                        .FirstOrDefault();
                    if (stamp != null)
                    {
                        GroupInkCanvas[i].Children.Remove(stamp);
                        GroupInkCanvas[i].TextStamps.Remove(stamp);

                    }
                }

            }
        }

        #endregion

        /// <summary>
        /// キャンバスに配置したスタンプをPNG出力する
        /// </summary>
        /// <param name="stream">出力ストリーム</param>
        /// <param name="rect">切り取る範囲</param>
        public void SaveToBmp(Stream stream, Rect rect)
        {
            // The bitmap is sized to the rectangle's right and bottom edges at 96 dpi, so the crop
            // below stays inside it. Only the stamps are rendered, not the ink strokes. Example: a
            // rect of (10, 20, 100, 50) makes a 110 by 70 bitmap, which is then cropped back to
            // 100 by 50.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)(rect.X + rect.Width), (int)(rect.Y + rect.Height), 96, 96, PixelFormats.Pbgra32);
            foreach (StampItem item in TextStamps)
            {
                bmp.Render(item);
            }

            // The int casts drop any fractional part of the rectangle's values.
            Int32Rect cutRect = new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
            CroppedBitmap cutBmp = new CroppedBitmap(bmp, cutRect);
            // Although the method name says Bmp, the output is encoded as PNG.
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(cutBmp));
            encoder.Save(stream);
        }

        #region 座標制御

        /// <summary>
        /// プレビュー用の線を描画する
        /// </summary>
        /// <param name="point1">始点</param>
        /// <param name="point2">終点</param>
        public void DrawPreviewLine(Point point1, Point point2)
        {
            // The Line is created once and afterwards only its ends are moved, so repeated mouse
            // moves do not pile up children. Its color is taken from the ink color at the moment
            // it is created.
            if (previewLine == null)
            {
                previewLine = new Line();
                previewLine.Stroke = new SolidColorBrush(DefaultDrawingAttributes.Color);
                previewLine.StrokeThickness = 0.3;
                previewLine.X1 = point1.X;
                previewLine.Y1 = point1.Y;
                previewLine.X2 = point2.X;
                previewLine.Y2 = point2.Y;
                this.Children.Add(previewLine);
            }
            else
            {
                previewLine.X1 = point1.X;
                previewLine.Y1 = point1.Y;
                previewLine.X2 = point2.X;
                previewLine.Y2 = point2.Y;
            }
        }

        /// <summary>
        /// プレビュー用の線を削除する
        /// </summary>
        public void RemovePreviewLine()
        {
            // Does nothing when no preview exists, so mode changes and mouse down can call it at
            // any time.
            if (previewLine != null)
            {
                this.Children.Remove(previewLine);
                previewLine = null;
            }
        }

        /// <summary>
        /// プレビューをInkにして追加する
        /// </summary>
        public void DrawLineFromPreviewLine()
        {
            // Turns the preview into a real stroke and then removes the preview. When no preview
            // exists, nothing is drawn.
            if (previewLine != null)
            {
                Point point1 = new Point(previewLine.X1, previewLine.Y1);
                Point point2 = new Point(previewLine.X2, previewLine.Y2);

                DrawLine(point1, point2);

                RemovePreviewLine();
            }
        }

        /// <summary>
        /// 線を引く
        /// </summary>
        /// <param name="point1">始点</param>
        /// <param name="point2">終点</param>
        public void DrawLine(Point point1, Point point2)
        {
            // A two-point stroke with pressure ignored draws a straight line of even width, using
            // the current pen size and color.
            StylusPointCollection stylusPointCollection = new StylusPointCollection();
            stylusPointCollection.Add(new StylusPoint(point1.X, point1.Y));
            stylusPointCollection.Add(new StylusPoint(point2.X, point2.Y));

            DrawingAttributes drawingAttributes = new DrawingAttributes();
            drawingAttributes.IgnorePressure = true;
            drawingAttributes.Width = DefaultDrawingAttributes.Width;
            drawingAttributes.Height = DefaultDrawingAttributes.Height;
            drawingAttributes.Color = DefaultDrawingAttributes.Color;

            Stroke stroke = new Stroke(stylusPointCollection, drawingAttributes);
            // Adding the stroke fires StrokesChanged, so the line becomes one undo step, just like
            // a freehand stroke.
            Strokes.Add(stroke);
        }
        #endregion

        #region 線を引く制御

        #region 変数
        /// <summary>
        /// Start point of the line being drawn, or null when no line drag is in progress.
        /// </summary>
        private Point? lineStart;
        /// <summary>
        /// Temporary Line shown while dragging in Line mode, or null when none is on the canvas.
        /// </summary>
        Line previewLine;
        #endregion

        /// <summary>
        /// mouseDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InkAndStampCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // Starts a new line and discards any preview left over from before.
            if (CustomMode == CustomModeEnum.Line)
            {
                RemovePreviewLine();
                lineStart = e.GetPosition(this);
            }
        }

        /// <summary>
        /// mouseMove
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InkAndStampCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (CustomMode == CustomModeEnum.Line)
            {
                if (lineStart != null)
                {
                    // The preview follows the pointer only while the left button is held.
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        var point = e.GetPosition(this);
                        DrawPreviewLine((Point)lineStart, point);
                    }
                    else
                    {
                        // If the button was released without a MouseUp reaching the canvas, the
                        // start point is dropped, so a later move does not continue the old line.
                        lineStart = null;
                    }
                }
            }
        }

        /// <summary>
        /// mouseUP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InkAndStampCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (CustomMode == CustomModeEnum.Line)
            {
                // Commits the line when the button is released.
                DrawLineFromPreviewLine();
                lineStart = null;
            }
            // Releasing the mouse ends an erase gesture, so the next erase starts its own undo
            // entry instead of merging into the last one.
            isErasing = false;
        }
        #endregion
        #region 文字回転制御

        /// <summary>
        /// スタンプの回転操作を行う
        /// </summary>
        void RotateStamp()
        {
            // Does nothing before the canvas is loaded, and Loaded calls it again at that point.
            if (this.IsLoaded)
            {
                // All stamps share one RotateTransform at the canvas angle, which replaces the
                // transform each stamp received in AddControl.
                var rotateTrans = new RotateTransform(StampRotateAngle, 0, 0);
                foreach (var stamp in TextStamps)
                {
                    var el = stamp.InnerElement;
                    stamp.LayoutTransform = rotateTrans;
                }
            }
        }
        #endregion

        #region Undo Redo制御

        /// <summary>
        /// bufferIndex counts the changes that are currently applied, and the entries at and after
        /// that index are redo steps.
        /// </summary>
        public bool CanUndo { get { return 0 < bufferIndex; } }
        public bool CanRedo { get { return bufferIndex < strokes_AddedBuffer.Count; } }


        private void Strokes_StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            // Skipped while isGroupErasin is set, which groupBufferControl does during a group
            // undo or redo so that replaying strokes is not recorded.
            if (!isGroupErasin)
            {
                try
                {
                    // A new change after an undo drops the redo tail from both lists, which keeps
                    // them the same length. Example: with 5 entries and bufferIndex 3, entries 3
                    // and 4 are removed.
                    if (this.bufferIndex < strokes_AddedBuffer.Count)
                    {
                        strokes_AddedBuffer.RemoveRange(bufferIndex, strokes_AddedBuffer.Count - bufferIndex);
                        strokes_RemovedBuffer.RemoveRange(bufferIndex, strokes_RemovedBuffer.Count - bufferIndex);
                    }
                    // While an erase gesture is in progress, each later removal is folded into the
                    // last entry, so the whole gesture undoes as one step. The strokes that the
                    // change adds, such as pieces left by a point erase, are appended to that
                    // entry's added list.
                    if (e.Removed.Count > 0 && this.isErasing)
                    {
                        // Remove時、すでにあるものから削除しないといけない
                        StrokeCollection strokes1 = new StrokeCollection();
                        StrokeCollection strokes2 = new StrokeCollection();
                        for (int i = 0; i < strokes_AddedBuffer[bufferIndex - 1].Count; i++)
                        {
                            strokes1.Add(strokes_AddedBuffer[bufferIndex - 1][i]);
                        }
                        for (int i = 0; i < strokes_RemovedBuffer[bufferIndex - 1].Count; i++)
                        {
                            strokes2.Add(strokes_RemovedBuffer[bufferIndex - 1][i]);
                        }
                        foreach (Stroke s in e.Removed)
                        {
                            // A removed stroke that this same entry had added cancels out, so it
                            // is dropped from the added list instead of being recorded as removed.
                            if (strokes1.Contains(s))
                            {
                                strokes1.Remove(s);
                            }
                            else
                            {
                                // StrokeCollection.Add throws when the stroke is already in the
                                // collection, and that error is ignored, so a stroke is never
                                // listed twice.
                                try { strokes2.Add(s); } catch { }
                            }
                        }
                        // Any error from this Add is likewise ignored.
                        try { strokes1.Add(e.Added); } catch { }
                        strokes_AddedBuffer[bufferIndex - 1] = strokes1;
                        strokes_RemovedBuffer[bufferIndex - 1] = strokes2;
                    }
                    else
                    {
                        // Buffer更新
                        strokes_AddedBuffer.Add(e.Added);
                        strokes_RemovedBuffer.Add(e.Removed);
                        // Any other change, including the first removal of a gesture, becomes its
                        // own entry and moves bufferIndex forward by one.
                        bufferIndex++;
                    }
                    if (isGroup)
                    {
                        // Every recorded change is then pushed to the other canvases of the group.
                        GroupStrokes_StrokesChanged();
                    }

                    // A change that removes strokes starts or continues an erase gesture, and a
                    // change that removes nothing ends it.
                    if (e.Removed.Count > 0)
                    {
                        // 基本的にRemoveは一題ずつ消す
                        this.isErasing = true;
                    }
                    else
                    {
                        this.isErasing = false;
                    }
                    // Reached only when recording succeeded. On an exception, the empty catch
                    // leaves the buffers as they were at that point and raises no event.
                    RaiseUndoBufferChangedEvent();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Hands this canvas's StrokeCollection and both history lists to every other canvas in the
        /// group by reference. All of them then show and edit the same ink and share one history,
        /// and only bufferIndex is copied as a value.
        /// </summary>
        public void GroupStrokes_StrokesChanged()
        {
            for (int i = 0; i < GroupInkCanvas.Count; i++)
            {
                if (selectGroupIndex != i)
                {
                    GroupInkCanvas[i].Strokes = this.Strokes;
                    GroupInkCanvas[i].bufferIndex = bufferIndex;
                    GroupInkCanvas[i].strokes_AddedBuffer = strokes_AddedBuffer;
                    GroupInkCanvas[i].strokes_RemovedBuffer = strokes_RemovedBuffer;
                }
            }
        }
        

        public void Undo()
        {
            // Nothing happens at index 0. Otherwise the last applied change is reversed: its
            // removed strokes are added back and its added strokes are removed, with recording
            // switched off so that the replay does not become a new entry.
            if (bufferIndex >= 1)
            {
                // Kept so that the catch can still step back one entry if the replay failed
                // partway.
                int startIndex = bufferIndex;
                try
                {
                    // A group canvas switches recording off on every member through
                    // groupBufferControl, while a single canvas just detaches its own handler.
                    if (isGroup)
                    {
                        groupBufferControl(true);
                    }
                    else
                    {
                        this.Strokes.StrokesChanged -= Strokes_StrokesChanged;
                    }

                    // Example: with bufferIndex 3, entry 2 is replayed in reverse and bufferIndex
                    // ends at 2, so Redo can apply entry 2 again.
                    bufferIndex--;
                    this.Strokes.Add(strokes_RemovedBuffer[bufferIndex]);
                    this.Strokes.Remove(strokes_AddedBuffer[bufferIndex]);

                    if (isGroup)
                    {
                        // This also copies the lowered bufferIndex to the group members and
                        // attaches the handlers again.
                        groupBufferControl(false);
                    }
                    else
                    {
                        this.Strokes.StrokesChanged += new StrokeCollectionChangedEventHandler(Strokes_StrokesChanged);

                    }
                }
                catch (Exception)
                {
                    try
                    {
                        // After a failure, the index is still moved one step back and only the
                        // removal is retried, and any error from that retry is ignored.
                        bufferIndex = startIndex - 1;
                        this.Strokes.Remove(strokes_AddedBuffer[bufferIndex]);
                    }
                    catch
                    {

                    }
                    finally
                    {
                        // On a group canvas, groupBufferControl(true) has already detached the
                        // handlers and set isGroupErasin, so both are restored here.
                        if (isGroup)
                        {
                            groupBufferControl(false);
                        }
                        else
                        {
                            this.Strokes.StrokesChanged += new StrokeCollectionChangedEventHandler(Strokes_StrokesChanged);
                        }
                    }

                }
            }
        }
        
        public void Redo()
        {
            // Runs only when a step is left to redo. It applies entry bufferIndex forwards,
            // bringing back its added strokes and taking away its removed strokes, and then moves
            // the index past that entry.
            if (bufferIndex < strokes_AddedBuffer.Count)
            {
                try
                {
                    // Unlike Undo, this canvas's own handler is detached in both cases, and on a
                    // group canvas groupBufferControl also turns recording off on the members.
                    this.Strokes.StrokesChanged -= Strokes_StrokesChanged;
                    if (isGroup)
                    {
                        groupBufferControl(true);
                    }
                    this.Strokes.Add(strokes_AddedBuffer[bufferIndex]);
                    this.Strokes.Remove(strokes_RemovedBuffer[bufferIndex]);
                    this.Strokes.StrokesChanged += new StrokeCollectionChangedEventHandler(Strokes_StrokesChanged);
                    bufferIndex++;
                    if (isGroup)
                    {
                        groupBufferControl(false);
                    }
                }
                catch
                {
                    // On failure the index still advances past the entry, and this canvas's
                    // handler is attached again.
                    bufferIndex++;
                    this.Strokes.StrokesChanged += new StrokeCollectionChangedEventHandler(Strokes_StrokesChanged);
                }
            }
        }

        /// <summary>
        /// グループキャンバスのバッファ操作関数
        /// </summary>
        /// <param name="isControl">操作を止めるならtrue 止めないならfalse</param>
        private void groupBufferControl(bool isControl)
        {
            // true turns recording off: it sets isGroupErasin here and on each group canvas and
            // detaches the handler from their collections. false turns recording back on,
            // detaching before attaching so each collection ends up with exactly one such handler.
            isGroupErasin = isControl;
            foreach (var canvas in GroupInkCanvas)
            {
                if (isControl)
                {
                    // Strokes_StrokesChanged here is this canvas's method, so the handler attached
                    // to every member's collection belongs to this instance, not to the member
                    // itself.
                    canvas.Strokes.StrokesChanged -= Strokes_StrokesChanged;
                }
                else
                {
                    canvas.Strokes.StrokesChanged -= Strokes_StrokesChanged;
                    canvas.Strokes.StrokesChanged += Strokes_StrokesChanged;
                }
                canvas.isGroupErasin = isControl;
                // In both cases every member receives this canvas's bufferIndex.
                canvas.bufferIndex = bufferIndex;
            }
        }


        #endregion
        #region 変数
        //テキストスタンプリスト ※テキストの編集追加削除はほかのコントロールと同様に扱う
        public List<StampItem> TextStamps;
        /// <summary>
        /// The canvases of a group. Moves, deletions, ink and history are copied to every entry
        /// except the one at index selectGroupIndex. GroupStampMove checks the list for null, while
        /// the other group methods use it without that check.
        /// </summary>
        public List<InkAndStampCanvas> GroupInkCanvas;



        //マウスドラッグでコントロールを移動する用
        private FrameworkElement draggedStamp;
        /// <summary>
        /// Mouse point and stamp margin at the start of a drag, from which the drag offsets are
        /// measured.
        /// </summary>
        private Point startMousePosition;
        private Thickness startControlMargin;
        /// <summary>
        /// True between a change that removed strokes and either the next change that removes
        /// nothing or the next mouse up. While it is true, removals merge into the last undo entry.
        /// </summary>
        private bool isErasing;
        public bool isGroup;
        /// <summary>
        /// Position of this canvas within GroupInkCanvas, and the group propagation methods skip
        /// that index.
        /// </summary>
        public int selectGroupIndex;
        /// <summary>
        /// True while a group undo or redo is replaying strokes, and StrokesChanged records nothing
        /// during that time.
        /// </summary>
        public bool isGroupErasin;
        #endregion

        #region メンバー変数

        /// <summary>
        /// 描画モード
        /// </summary>
        private CustomModeEnum _customMode;

        /// <summary>
        /// スタンプ回転角度
        /// </summary>
        private double _rotateAngle;

        /// <summary>
        /// When true, the next mouse down on a stamp is ignored and resets this flag to false.
        /// </summary>
        public bool isHandWritingEdit = false;

        /// <summary>
        /// 文字スタンプの追加モード
        /// </summary>
        public textStampAddMode TextStampAddMode = textStampAddMode.Normal;

        /// <summary>
        /// スタンプの文字部分
        /// </summary>
        public dynamic tbxBlk;

        public bool oldDirection = false;

        /// <summary>
        /// 画像を補正するときの不透明度
        /// </summary>
        double OPACITY_CORRECT_IMAGE = 1d;
        #endregion

        #region ツール側から参照するメンバー変数

        /// <summary>
        /// Number of undo entries currently applied, kept between 0 and the length of the buffer
        /// lists.
        /// </summary>
        private int bufferIndex;
        /// <summary>
        /// Entry i holds the strokes that change i added, and entry i of strokes_RemovedBuffer
        /// holds the strokes it removed, so the two lists stay the same length. They are public so
        /// that group canvases can share them.
        /// </summary>
        public List<StrokeCollection> strokes_AddedBuffer;
        public List<StrokeCollection> strokes_RemovedBuffer;
        #endregion

        #region プライベートメソッド


        #region スタンプの座標制御

        /// <summary>
        /// 文字スタンプの座標を文字のリーダーに合わせて補正する
        /// </summary>
        /// <param name="locationX">X座標</param>
        /// <param name="locationY">Y座標</param>
        /// <param name="text">スタンプに押す文字</param>
        /// <param name="fontSize">フォントサイズ</param>
        private void newLocation(ref double locationX, ref double locationY, string text, double fontSize, double scaleVertical)
        {
            // A throwaway TextBlock supplies the default font family, style, weight and stretch
            // used to measure the new text, and it is never shown.
            TextBlock txtBlk = new TextBlock();
            txtBlk.Text = text;
            txtBlk.FontSize = fontSize;
            txtBlk.HorizontalAlignment = HorizontalAlignment.Left;
            txtBlk.VerticalAlignment = VerticalAlignment.Center;
            txtBlk.Margin = new Thickness(locationX, locationY, 0, 0);

            // The text is measured as one left-to-right block at the stamp's font size; for
            // multi-line text, Width is the widest line and Height is the total height.
            FormattedText formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(txtBlk.FontFamily, txtBlk.FontStyle, txtBlk.FontWeight, txtBlk.FontStretch), fontSize, Brushes.Black);

            FormattedText pastFormattedText = null;
            // Upright and upside-down angles share one branch that shifts along the text's width
            // and height. Any other angle, such as ±90, uses the default branch, where the axes
            // are swapped.
            switch (_rotateAngle)
            {
                case 0:
                case 180:
                case -180:
                    switch (TextStampAddMode)
                    {
                        // Add places the text so that the given point becomes its bottom-right
                        // corner. Example: text measuring 120 by 20 that is clicked at (300, 200)
                        // starts at (180, 180).
                        case textStampAddMode.Add:
                            locationX -= formattedText.Width;
                            locationY -= formattedText.Height;
                            break;
                        // EditSplit compares the new height with the height of the text being
                        // edited, taken from tbxBlk, and moves up by the growth so the bottom edge
                        // stays in place. Example: a height of 20 before and 40 after moves Y up
                        // by 20.
                        case textStampAddMode.EditSplit:
                            //シートの文字幅を取得
                            pastFormattedText = new FormattedText(tbxBlk.Text,
                                                                    CultureInfo.CurrentCulture,
                                                                    FlowDirection.LeftToRight,
                                                                    new Typeface(
                                                                        tbxBlk.FontFamily,
                                                                        tbxBlk.FontStyle,
                                                                        tbxBlk.FontWeight,
                                                                        tbxBlk.FontStretch),
                                                                    fontSize, Brushes.Black);

                            if (formattedText.Height != pastFormattedText.Height)
                            {
                                double minusWidth = formattedText.Height - pastFormattedText.Height;
                                locationY = locationY - minusWidth;
                            }
                            break;
                        // EditLine keeps the right edge in place instead, moving left by the
                        // growth in width.
                        case textStampAddMode.EditLine:
                            //シートの文字幅を取得
                            pastFormattedText = new FormattedText(tbxBlk.Text,
                                                                    CultureInfo.CurrentCulture,
                                                                    FlowDirection.LeftToRight,
                                                                    new Typeface(
                                                                        tbxBlk.FontFamily,
                                                                        tbxBlk.FontStyle,
                                                                        tbxBlk.FontWeight,
                                                                        tbxBlk.FontStretch),
                                                                    fontSize, Brushes.Black);

                            if (formattedText.Width != pastFormattedText.Width)
                            {
                                double minusWidth = formattedText.Width - pastFormattedText.Width;
                                locationX = locationX - minusWidth;
                            }

                            break;
                        // EditDirection measures the new text in the old stamp's font and shifts
                        // by the old stamp's rendered height and the new width. tbxBlk must be the
                        // stamp being turned and must already be laid out, so that its
                        // ActualHeight holds a value.
                        case textStampAddMode.EditDirection:
                            //シートの文字幅を取得
                            pastFormattedText = new FormattedText(txtBlk.Text,
                                                                    CultureInfo.CurrentCulture,
                                                                    FlowDirection.LeftToRight,
                                                                    new Typeface(
                                                                        tbxBlk.FontFamily,
                                                                        tbxBlk.FontStyle,
                                                                        tbxBlk.FontWeight,
                                                                        tbxBlk.FontStretch),
                                                                    fontSize, Brushes.Black);

                            locationY = locationY + tbxBlk.ActualHeight - pastFormattedText.Height;
                            locationX = locationX - pastFormattedText.Width;
                            break;
                    }
                    break;

                default:
                    //通常時
                    switch (TextStampAddMode)
                    {
                        // For rotated text, Add moves left by one text height, because the height
                        // runs along X at these angles.
                        case textStampAddMode.Add:
                            locationX = locationX - formattedText.Height;
                            break;
                        // Both edit modes compare heights and shift X, because in this rotation
                        // the text's height runs along X.
                        case textStampAddMode.EditSplit:
                        case textStampAddMode.EditLine:
                            //シートの文字幅を取得
                            pastFormattedText = new FormattedText(tbxBlk.Text,
                                                                        CultureInfo.CurrentCulture,
                                                                        FlowDirection.LeftToRight,
                                                                        new Typeface(
                                                                            tbxBlk.FontFamily,
                                                                            tbxBlk.FontStyle,
                                                                            tbxBlk.FontWeight,
                                                                            tbxBlk.FontStretch),
                                                                        fontSize, Brushes.Black);

                            if (formattedText.Height != pastFormattedText.Height)
                            {
                                double minusWidth = formattedText.Height - pastFormattedText.Height;
                                locationX = locationX - minusWidth;
                            }
                            break;

                        case textStampAddMode.EditDirection:
                            //シートの文字幅を取得
                            pastFormattedText = new FormattedText(txtBlk.Text,
                                                                        CultureInfo.CurrentCulture,
                                                                        FlowDirection.LeftToRight,
                                                                        new Typeface(
                                                                            tbxBlk.FontFamily,
                                                                            tbxBlk.FontStyle,
                                                                            tbxBlk.FontWeight,
                                                                            tbxBlk.FontStretch),
                                                                        fontSize, Brushes.Black);
                            locationX = locationX + tbxBlk.ActualHeight - pastFormattedText.Height;
                            locationY = locationY + tbxBlk.ActualWidth;
                            break;
                    }
                    break;
            }
            // Resetting the mode means it applies to this one placement only.
            TextStampAddMode = textStampAddMode.Normal;
        }

        /// <summary>
        /// 縦書きスタンプの座標を文字のリーダーに合わせて補正する
        /// </summary>
        /// <param name="locationX">X座標</param>
        /// <param name="locationY">Y座標</param>
        /// <param name="text">スタンプに押す文字</param>
        /// <param name="fontSize">フォントサイズ</param>
        private void newTategakiLocation(ref double locationX, ref double locationY, string text, double fontSize)
        {
            double minusWidth;
            // Vertical text is sized on a grid of fontSize squares: across the lines it spans the
            // line count times fontSize, and along a line the longest line's character count times
            // fontSize. Split always returns at least one element, even for empty text, so Max
            // always has a value.
            var splitStringList = text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                                         .ToList();
            List<string> pastStringLines = new List<string>();
            string pastString = "";
            string pastLongestText = "";
            int newTextLength;
            string newLongestText;
            switch (_rotateAngle)
            {
                // At 0 degrees only the width across lines matters, and any non-Normal mode moves
                // left by that whole width. Example: three lines at font size 20 move X left by
                // 60.
                case 0:
                    if (TextStampAddMode != textStampAddMode.Normal)
                    {
                        locationX -= text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                                            .Count() * fontSize;
                    }
                    break;

                case 180:
                case -180:
                    switch (TextStampAddMode)
                    {
                        case textStampAddMode.Add:
                            // FirstOrDefault finds the first line of the greatest length, and only
                            // its length is used after this.
                            newTextLength = splitStringList.Max(s => s.Length);
                            newLongestText = splitStringList.FirstOrDefault(s => s.Length == newTextLength);
                            // Example: a longest line of 5 characters at size 20 moves Y up by
                            // 100.
                            double addLongestLen = newLongestText.Length * fontSize;
                            locationY -= addLongestLen;

                            break;
                        case textStampAddMode.EditSplit:
                        case textStampAddMode.EditLine:

                            //テキスト部分の取得
                            pastString = tbxBlk.Text;
                            // The old text comes from tbxBlk, the stamp being edited, so tbxBlk
                            // must be set before either edit mode is used.
                            pastStringLines = pastString.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                                                    .ToList();
                            var pastTextLength = pastStringLines.Max(s => s.Length);
                            pastLongestText = pastStringLines.FirstOrDefault(s => s.Length == pastTextLength);
                            newTextLength = splitStringList.Max(s => s.Length);
                            newLongestText = splitStringList.FirstOrDefault(s => s.Length == newTextLength);
                            if (pastLongestText.Length != newLongestText.Length)
                            {
                                // Only the change in the longest line's length moves Y; a change
                                // in the line count does not.
                                minusWidth = (newLongestText.Length - pastLongestText.Length) * fontSize;
                                locationY -= minusWidth;
                            }

                            break;

                        case textStampAddMode.EditDirection:
                            newTextLength = splitStringList.Max(s => s.Length);
                            newLongestText = splitStringList.FirstOrDefault(s => s.Length == newTextLength);

                            // Shifts by the old stamp's rendered size and back by the new longest
                            // line, so tbxBlk must already be laid out.
                            locationX = locationX + tbxBlk.ActualWidth;
                            locationY = locationY - (newLongestText.Length * fontSize) + tbxBlk.ActualHeight;
                            break;
                    }
                    break;

                default:
                    switch (TextStampAddMode)
                    {
                        // At other angles, Add moves X by the longest line and Y by the line
                        // count, because the rotation swaps the two extents.
                        case textStampAddMode.Add:
                            newTextLength = splitStringList.Max(s => s.Length);
                            newLongestText = splitStringList.FirstOrDefault(s => s.Length == newTextLength);
                            double addLongestLen = newLongestText.Length * fontSize;
                            locationX -= addLongestLen;
                            locationY -= text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                                                .Count() * fontSize;
                            break;
                        case textStampAddMode.EditSplit:

                            //テキスト部分の取得
                            string oldText = tbxBlk.Text;

                            //シートの文字幅を取得
                            double oldLine = oldText.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                                                    .Count();
                            double newLine = splitStringList.Count();

                            // X follows the change in the longest line and Y follows the change in
                            // line count. Example: an old text of 2 lines with a longest line of
                            // 4, and a new text of 3 lines with a longest line of 6, at size 20,
                            // move X left by 40 and Y up by 20.
                            locationX = getNewLocationX(oldText, splitStringList, locationX, fontSize);

                            locationY -= (newLine - oldLine) * fontSize;

                            break;
                        case textStampAddMode.EditLine:

                            //テキスト部分の取得
                            string oldString = tbxBlk.Text;
                            pastStringLines = oldString.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                                                    .ToList();
                            var pastTextLength = pastStringLines.Max(s => s.Length);
                            pastLongestText = pastStringLines.FirstOrDefault(s => s.Length == pastTextLength);
                            newTextLength = splitStringList.Max(s => s.Length);
                            newLongestText = splitStringList.FirstOrDefault(s => s.Length == newTextLength);
                            // Uses the same longest-line rule as at ±180, but applied along X.
                            if (pastLongestText.Length != newLongestText.Length)
                            {
                                minusWidth = (newLongestText.Length - pastLongestText.Length) * fontSize;
                                locationX -= minusWidth;
                            }

                            break;
                        case textStampAddMode.EditDirection:
                            newTextLength = splitStringList.Max(s => s.Length);
                            newLongestText = splitStringList.FirstOrDefault(s => s.Length == newTextLength);

                            // Moves by the old stamp's height less the new longest line along X,
                            // and up by the new line count along Y.
                            locationX = locationX + tbxBlk.ActualHeight - (newLongestText.Length * fontSize);
                            locationY -= text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                                                .Count() * fontSize;
                            break;
                    }
                    break;
            }
            // Resetting the mode means it applies to this one placement only.
            TextStampAddMode = textStampAddMode.Normal;
        }

        /// <summary>
        /// NewLocationXを作成する
        /// </summary>
        private double getNewLocationX(string oldText, List<string> splitNewStringList, double locationX, double fontSize)
        {
            // Returns locationX moved left by the change in the longest line's length times
            // fontSize. When the lengths are equal it is returned unchanged, and a shorter new
            // text moves it to the right.
            var splitOldStringList = oldText.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                                .ToList();
            int oldTextLength = splitOldStringList.Max(s => s.Length);
            string longestOldText = splitOldStringList.FirstOrDefault(s => s.Length == oldTextLength);
            int newTextLength = splitNewStringList.Max(s => s.Length);
            string longestNewText = splitNewStringList.FirstOrDefault(s => s.Length == newTextLength);

            if (longestOldText.Length != longestNewText.Length)
            {
                double minusWidth = (longestNewText.Length - longestOldText.Length) * fontSize;
                locationX = locationX - minusWidth;
            }

            return locationX;
        }

        /// <summary>
        /// 画像スタンプの座標を添付位置に合わせて補正する
        /// </summary>
        /// <param name="locationX">X座標</param>
        /// <param name="locationY">Y座標</param>
        /// <param name="img">スタンプ用画像</param>
        private void newImageLocation(ref double locationX, ref double locationY, SheetImage img)
        {
            // Normal leaves the point unchanged. Other modes shift it by the picture's size
            // according to the angle, and angles other than 0, ±90 and ±180 are also left
            // unchanged. Example: at 180, a 50 by 30 picture placed at (200, 100) starts at (150,
            // 70).
            switch (TextStampAddMode)
            {
                case textStampAddMode.Normal:
                    break;
                default:
                    switch (_rotateAngle)
                    {
                        case 0:
                            break;
                        case 90:
                            // At 90 the picture's height runs along X.
                            locationX -= img.Source.Height;
                            break;
                        case 180:
                        case -180:
                            locationY -= img.Source.Height;
                            locationX -= img.Source.Width;
                            break;
                        case -90:
                            locationY -= img.Source.Width;
                            break;
                    }
                    break;
            }
            // Resetting the mode means it applies to this one placement only.
            TextStampAddMode = textStampAddMode.Normal;
        }
        /// <summary>
        /// グループで編集されたときのスタンプ動かす制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GroupStampMove(object sender, MouseButtonEventArgs e)
        {
            // Copies the final margin of the moved stamp onto the first stamp with the same key on
            // every other group canvas, and canvases that have no stamp with that key are left as
            // they are.
            StampItem senderStamp = sender as StampItem;
            if (this.GroupInkCanvas != null)
            {
                for (int i = 0; i < GroupInkCanvas.Count; i++)
                {
                    if (selectGroupIndex != i)
                    {
                        var Y = senderStamp.Margin.Top;
                        var stamp = GroupInkCanvas[i].TextStamps.AsEnumerable().Where(tmpStamp => tmpStamp.GroupTextAddTime == senderStamp.GroupTextAddTime).FirstOrDefault();
                        if (stamp != null)
                        {
                            // Left and top come from the moved stamp, and its right and bottom
                            // margins are copied as well.
                            stamp.Margin = new Thickness(senderStamp.Margin.Left, Y, senderStamp.Margin.Right, senderStamp.Margin.Bottom);
                        }
                    }
                }
            }
        }
        #endregion

        #endregion
    }

}
