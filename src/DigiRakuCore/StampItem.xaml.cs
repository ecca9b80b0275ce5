/*
 * A WPF wrapper that hosts one element inside a border and lets the user resize it by dragging
 * four corner thumbs. Sizes are kept as scale factors: the size captured on Loaded is the base,
 * the base plus accumulated drag offsets divided by the base gives ScaleHorizontal and
 * ScaleVertical, and SetScale applies them as the border's LayoutTransform. After each drag, the
 * corner handler shifts this control's Margin by the size change along directions derived from
 * rotatedAngle. GroupStampChange then copies the scales, offsets and top and left margin to the
 * stamp with the same GroupTextAddTime on each canvas in GroupInkCanvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Core;

namespace DigiRakuCore
{

    /// <summary>
    /// StampItem.xaml の相互作用ロジック
    /// </summary>
    public partial class StampItem : UserControl
    {
        private bool _selected;

        /// <summary>
        /// Setting this restyles the border and shows or hides the thumbs. The constructors write
        /// _selected directly and call SetSelected themselves.
        /// </summary>
        public bool Selected
        {
            get { return this._selected; }
            set
            {
                this._selected = value;
                SetSelected();
            }
        }


        /// <summary>
        /// Base size captured in UserControl_Loaded; every scale is measured against it. Until then
        /// it is zero, which makes the DragDelta quotients infinite or NaN, so the range check
        /// rejects every drag.
        /// </summary>
        private double startWidth;
        private double startHeight;

        /// <summary>
        /// Sum of all accepted drag offsets since the base was captured; a rejected drag is not
        /// added.
        /// </summary>
        private double deltaWidth;
        private double deltaHeight;

        /// <summary>
        /// Canvases that GroupStampChange searches for partner stamps; null turns group updates
        /// off.
        /// </summary>
        public List<InkAndStampCanvas> GroupInkCanvas;

        /// <summary>
        /// Group key compared with other stamps' GroupTextAddTime in GroupStampChange; both
        /// constructors start it empty.
        /// </summary>
        private string _groupTextAddTime;

        public string GroupTextAddTime
        {
            set => this._groupTextAddTime = value;
            get => this._groupTextAddTime;
        }

        #region スタンプデータ用
        public string Remark { get; set; }
        #endregion
        /// <summary>
        /// Private shortcut to the border's content. Unlike the InnerElement setter, assigning here
        /// does not run SetProperty.
        /// </summary>
        System.Windows.UIElement Child
        {
            get => this.border.Child;
            set => this.border.Child = value;
        }
        private double _scaleHorizontal;

        public double ScaleHorizontal
        {
            get { return _scaleHorizontal; }
            set
            {
                _scaleHorizontal = value;
                SetScale();
            }
        }
        private double _scaleVertical;

        public double ScaleVertical
        {
            get { return _scaleVertical; }
            set
            {
                _scaleVertical = value;
                SetScale();
            }
        }
        private double _rotatedAngle;

        /// <summary>
        /// The setter normalizes into [0, 360) through GetAngle, so 450 is stored as 90 and -90 as
        /// 270.
        /// </summary>
        public double rotatedAngle
        {
            get { return _rotatedAngle; }
            set { _rotatedAngle = GetAngle(value); }
        }

        /// <summary>
        /// Both constructors reset the resize state, then apply selection and child placement once
        /// InitializeComponent has built the border and thumbs.
        /// </summary>
        public StampItem(double rotatedAngle)
        {
            InitializeComponent();
            this._selected = false;
            this.Child = null;
            this.startWidth = 0;
            this.startHeight = 0;
            this.deltaWidth = 0;
            this.deltaHeight = 0;
            this.GroupTextAddTime = "";
            this.rotatedAngle = rotatedAngle;

            SetSelected();
            SetProperty();
        }
        public StampItem(FrameworkElement element, double rotatedAngle)
        {
            this.InitializeComponent();
            this._selected = false;
            this.Child = element;
            this.startWidth = 0;
            this.startHeight = 0;
            this.deltaWidth = 0;
            this.deltaHeight = 0;
            this.GroupTextAddTime = "";
            this.rotatedAngle = rotatedAngle;

            SetSelected();
            SetProperty();
        }

        /// <summary>
        /// Returns null when the content is not a FrameworkElement. The setter re-runs SetProperty
        /// to move the new element's margin and alignment onto this control.
        /// </summary>
        public FrameworkElement InnerElement
        {
            get
            {
                return (this.Child is FrameworkElement ? this.Child as FrameworkElement : null);
            }
            set
            {
                this.Child = value;
                SetProperty();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event, so loading the control again resets the base size while
            // deltaWidth and deltaHeight keep their totals.
            this.startWidth = this.ActualWidth;
            this.startHeight = this.ActualHeight;

        }

        private void SetSelected()
        {
            // Returns early until the control is initialized, because the border and thumbs only
            // exist after InitializeComponent.
            if (!this.IsInitialized)
            { return; }

            if (_selected)
            {
                this.border.BorderBrush = Brushes.DarkGray;
                this.border.BorderThickness = new Thickness(0.5);
                this.thumbLeftTop.Visibility = Visibility.Visible;
                this.thumbRightTop.Visibility = Visibility.Visible;
                this.thumbLeftBottom.Visibility = Visibility.Visible;
                this.thumbRightBottom.Visibility = Visibility.Visible;
            }
            else
            {
                // Only the brush is cleared and the thumbs are Hidden rather than Collapsed, so
                // the border thickness and the thumbs keep their layout space.
                this.border.BorderBrush = null;
                this.thumbLeftTop.Visibility = Visibility.Hidden;
                this.thumbRightTop.Visibility = Visibility.Hidden;
                this.thumbLeftBottom.Visibility = Visibility.Hidden;
                this.thumbRightBottom.Visibility = Visibility.Hidden;
            }
        }

        private void SetProperty()
        {
            if (!this.IsInitialized) { return; }

            // Moves the child's Margin and alignment onto this wrapper and sets the child's margin
            // to zero, so positioning lives on the StampItem, whose Margin ChangeMargin later
            // shifts. Running this twice for the same child copies the margin that was already set
            // to zero.
            if (Child == null) { return; }

            if (!(this.Child is FrameworkElement)) { return; }

            FrameworkElement element = this.Child as FrameworkElement;
            this.Margin = element.Margin;

            element.Margin = new Thickness(0);
            this.HorizontalAlignment = element.HorizontalAlignment;
            this.VerticalAlignment = element.VerticalAlignment;
        }

        private void SetScale()
        {
            // Before Loaded, a handler is added that runs SetScale again. These handlers are never
            // removed, so each later Loaded event applies the current scale values once for every
            // earlier deferred call.
            if (this.IsLoaded)
            {
                border.LayoutTransform = new ScaleTransform(this.ScaleHorizontal, this.ScaleVertical);
            }
            else
            {
                this.Loaded += (sender, e) =>
                {
                    SetScale();
                };
            }
        }

        /// <summary>
        /// Right-bottom corner: the drag changes go to DragDelta unchanged. Width growth is
        /// projected along rotatedAngle and height growth along rotatedAngle - 90. At 0 degrees
        /// these are 0 and 270, and ChangeMargin maps both to no movement, so the control grows
        /// right and down from a fixed top-left.
        /// </summary>
        private void thumbRightBottom_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                double oldScaleHorizontal = ScaleHorizontal;
                double oldScaleVertical = ScaleVertical;
                DragDelta(e.HorizontalChange, e.VerticalChange);

                double rightMove;
                double rightDirAngle;
                double topMove;
                double topDirAngle;

                // Growth in base pixels: a scale rising from 1.0 to 1.2 with startWidth 100 gives
                // rightMove 20.
                rightMove = (ScaleHorizontal - oldScaleHorizontal) * this.startWidth;
                rightDirAngle = rotatedAngle;
                topMove = (ScaleVertical - oldScaleVertical) * this.startHeight;
                topDirAngle = GetAngle(this.rotatedAngle - 90);


                ChangeMargin(rightMove, rightDirAngle, topMove, topDirAngle);
                GroupStampChange();
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed. The file goes to a Log folder under
                // RootSaveDirectoryPath, or under the desktop when that setting is null or names a
                // folder that does not exist.
                string logFolder = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logFolder == null || !System.IO.Directory.Exists(logFolder))
                {
                    logFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logFolder = System.IO.Path.Combine(logFolder, "Log");
                OutputException.OutputExceptionFile(ex, logFolder, true);
            }
        }

        /// <summary>
        /// Left-bottom corner: the horizontal change is negated so that dragging left enlarges the
        /// stamp, and width growth points toward rotatedAngle + 180. At 0 degrees a 10-pixel
        /// widening lowers Margin.Left by 10.
        /// </summary>
        private void thumbLeftBottom_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                double oldScaleHorizontal = ScaleHorizontal;
                double oldScaleVertical = ScaleVertical;
                DragDelta(-e.HorizontalChange, e.VerticalChange);

                double rightMove;
                double rightDirAngle;
                double topMove;
                double topDirAngle;

                rightDirAngle = GetAngle(this.rotatedAngle + 180);
                rightMove = (ScaleHorizontal - oldScaleHorizontal) * this.startWidth;
                topDirAngle = GetAngle(this.rotatedAngle - 90);
                topMove = (ScaleVertical - oldScaleVertical) * this.startHeight;


                ChangeMargin(rightMove, rightDirAngle, topMove, topDirAngle);
                GroupStampChange();
            }
            catch (Exception ex)
            {
                string logFolder = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logFolder == null || !System.IO.Directory.Exists(logFolder))
                {
                    logFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logFolder = System.IO.Path.Combine(logFolder, "Log");
                OutputException.OutputExceptionFile(ex, logFolder, true);
            }
        }

        /// <summary>
        /// Right-top corner: the vertical change is negated so that dragging up enlarges the stamp,
        /// and height growth points along rotatedAngle + 90. At 0 degrees the whole growth is
        /// subtracted from Margin.Top.
        /// </summary>
        private void thumbRightTop_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                double oldScaleHorizontal = ScaleHorizontal;
                double oldScaleVertical = ScaleVertical;
                DragDelta(e.HorizontalChange, -e.VerticalChange);

                double rightMove;
                double rightDirAngle;
                double topMove;
                double topDirAngle;

                rightMove = (ScaleHorizontal - oldScaleHorizontal) * this.startWidth;
                rightDirAngle = this.rotatedAngle;
                topDirAngle = GetAngle(this.rotatedAngle + 90);
                topMove = (ScaleVertical - oldScaleVertical) * this.startHeight;

                ChangeMargin(rightMove, rightDirAngle, topMove, topDirAngle);
                GroupStampChange();
            }
            catch (Exception ex)
            {
                string logFolder = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logFolder == null || !System.IO.Directory.Exists(logFolder))
                {
                    logFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logFolder = System.IO.Path.Combine(logFolder, "Log");
                OutputException.OutputExceptionFile(ex, logFolder, true);
            }
        }

        /// <summary>
        /// Left-top corner combines both negations: at 0 degrees, widening by 10 and heightening by
        /// 5 lower Margin.Left by 10 and Margin.Top by 5.
        /// </summary>
        private void thumbLeftTop_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                double oldScaleHorizontal = ScaleHorizontal;
                double oldScaleVertical = ScaleVertical;
                DragDelta(-e.HorizontalChange, -e.VerticalChange);

                double rightMove;
                double rightDirAngle;
                double topMove;
                double topDirAngle;

                rightDirAngle = GetAngle(rotatedAngle + 180);
                rightMove = (ScaleHorizontal - oldScaleHorizontal) * this.startWidth;
                topDirAngle = GetAngle(rotatedAngle + 90);
                topMove = (ScaleVertical - oldScaleVertical) * this.startHeight;

                ChangeMargin(rightMove, rightDirAngle, topMove, topDirAngle);
                GroupStampChange();
            }
            catch (Exception ex)
            {
                string logFolder = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logFolder == null || !System.IO.Directory.Exists(logFolder))
                {
                    logFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logFolder = System.IO.Path.Combine(logFolder, "Log");
                OutputException.OutputExceptionFile(ex, logFolder, true);
            }
        }


        /// <summary>
        /// デルタに基づいて拡大率を算出する
        /// </summary>
        /// <param name="deltaWidth">横方向の長さ</param>
        /// <param name="deltaHeight">縦方向の長さ</param>
        private void DragDelta(double deltaWidth, double deltaHeight)
        {
            // The scale is recomputed from the base plus all accepted offsets, not from the
            // current scale. Example: startWidth 100, deltaWidth 20 and a drag of 30 give 150 /
            // 100 = 1.5, which is accepted, and deltaWidth becomes 50.
            double tmpScaleHorizontal = (startWidth + this.deltaWidth + deltaWidth) / startWidth;//拡大倍率の計算
            // The vertical scale is calculated the same way from height values.
            double tmpScaleVertical = (startHeight + this.deltaHeight + deltaHeight) / startHeight;//拡大倍率の計算
            // Each axis is checked on its own, and a rejected axis keeps its old scale and offset.
            // With startWidth 100 and deltaWidth 50, a drag of -145 gives 0.05 and is ignored.
            if (0.1 < tmpScaleHorizontal && tmpScaleHorizontal < 100)//一定以下，もしくは一定以上（つまり0か無限）になるのを防止
            {
                // The backing fields are written directly so that SetScale runs once below, rather
                // than once from each property setter.
                this._scaleHorizontal = tmpScaleHorizontal;
                this.deltaWidth += deltaWidth;
            }
            if (0.1 < tmpScaleVertical && tmpScaleVertical < 100)//一定以下，もしくは一定以上（つまり0か無限）になるのを防止
            {
                this._scaleVertical = tmpScaleVertical;
                this.deltaHeight += deltaHeight;
            }

            SetScale();
        }

        /// <summary>
        /// マージンの変化
        /// </summary>
        /// <param name="deltaLength1">使用する長さベクトル1</param>
        /// <param name="directionAngle1">長さベクトル1の向き</param>
        /// <param name="deltaLength2">使用する長さベクトル2</param>
        /// <param name="directionAngle2">長さベクトル2の向き</param>
        private void ChangeMargin(double deltaLength1, double directionAngle1, double deltaLength2, double directionAngle2)
        {
            // A sine part is used only for directions strictly between 0 and 180 degrees, and a
            // cosine part only strictly between 90 and 270; otherwise that part stays 0. Sine
            // parts are subtracted from Margin.Top and cosine parts are added to Margin.Left. All
            // four callers pass angles already in [0, 360), either through GetAngle or the
            // rotatedAngle setter.
            double leftMove1 = 0;
            double topMove1 = 0;

            if (0 < directionAngle1 && directionAngle1 < 180)
            {
                leftMove1 = deltaLength1 * Math.Sin(ToRadian(directionAngle1));
            }

            if (90 < directionAngle1 && directionAngle1 < 270)
            {
                topMove1 = deltaLength1 * Math.Cos(ToRadian(directionAngle1));
            }

            double leftMove2 = 0;
            double topMove2 = 0;

            if (0 < directionAngle2 && directionAngle2 < 180)
            {
                leftMove2 = deltaLength2 * Math.Sin(ToRadian(directionAngle2));
            }

            if (90 < directionAngle2 && directionAngle2 < 270)
            {
                topMove2 = deltaLength2 * Math.Cos(ToRadian(directionAngle2));
            }

            // Thickness is a struct, so the copy is edited and then assigned back for the change
            // to take effect.
            Thickness margin = this.Margin;
            margin.Top -= (leftMove1 + leftMove2);
            margin.Left += (topMove1 + topMove2);
            this.Margin = margin;
        }

        /// <summary>
        /// 角度を0度から360度の範囲内に収め直す
        /// </summary>
        /// <param name="angle">角度</param>
        /// <returns></returns>
        private static double GetAngle(double angle)
        {
            // NaN fails both loop tests and is returned unchanged.
            while (angle >= 360)
            {
                angle -= 360;
            }
            while (angle < 0)
            {
                angle += 360;
            }
            return angle;
        }

        /// <summary>
        /// 角度を弧度法に変換
        /// </summary>
        /// <param name="angle">角度</param>
        /// <returns>弧度</returns>
        private static double ToRadian(double angle)
        {
            return (angle * Math.PI / 180);
        }

        public void GroupStampChange()
        {
            if (GroupInkCanvas != null)
            {
                // 取り敢えずグループテキストが一緒のものをすべて変更
                for (int i = 0; i < GroupInkCanvas.Count; i++)
                {
                    // FirstOrDefault gives null when a canvas has no stamp with this
                    // GroupTextAddTime, and the next line then throws. The drag handlers log that
                    // exception, but a direct call lets it propagate. This stamp can be its own
                    // match.
                    var tmpStamp = GroupInkCanvas[i].TextStamps.Where((tmpStampItem) => tmpStampItem.GroupTextAddTime == GroupTextAddTime).FirstOrDefault();
                    // Private fields are set directly, so the partner's SetScale does not run; its
                    // transform is set just below instead.
                    tmpStamp._scaleHorizontal = _scaleHorizontal;
                    tmpStamp.deltaWidth = deltaWidth;
                    tmpStamp._scaleVertical = _scaleVertical;
                    tmpStamp.deltaHeight = deltaHeight;

                    // The transform is copied only when this stamp is loaded; otherwise the
                    // partner keeps its old transform even though its scale fields have changed.
                    if (this.IsLoaded)
                    {
                        tmpStamp.border.LayoutTransform = new ScaleTransform(
                            this.ScaleHorizontal, this.ScaleVertical
                            );
                    }
                    // Only Top and Left are copied; the partner keeps its own Right and Bottom
                    // margins.
                    Thickness Sizeof = tmpStamp.Margin;
                    Sizeof.Top = this.Margin.Top;
                    Sizeof.Left = this.Margin.Left;

                    tmpStamp.Margin = Sizeof;
                }
            }
        }
    }
}
