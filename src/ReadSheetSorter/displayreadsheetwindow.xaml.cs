/*
 * A WPF window that shows a scanned sheet image, or a front and back pair, inside a canvas hosted
 * by a scroll viewer. Each image is rotated by the angle that the sheet info entity gives for the
 * sheet type and the current side. Ctrl+wheel steps a zoom level and turns it into a
 * magnification, which is written to the zoom slider. The slider's change handler then scales the
 * canvas and resizes it. The isLoaded flag shared between SetImage and that handler keeps zoom
 * changes from acting until an image is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Definition;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ReadSheetSorter
{
    /// <summary>
    /// DisplayReadSheetWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DisplayReadSheetWindow : Window
    {
        #region 定数

        /// <summary>
        /// 倍率初期値
        /// </summary>
        private const double MAGNIFICATION_LEVEL_1 = 1.1;

        /// <summary>
        /// 倍率変更の感度設定
        /// </summary>
        private const double VIEW_ANGLE = Math.PI / 4;

        #endregion

        #region メンバ変数

        /// <summary>
        /// ズームレベル
        /// </summary>
        private int zoomLevel = 0;

        /// <summary>
        /// キャンバス変換値
        /// </summary>
        private readonly TransformGroup canvasTransformGroup = new TransformGroup();

        /// <summary>
        /// キャンバスの初期幅
        /// </summary>
        private double canvasOriginalWidth;

        /// <summary>
        /// キャンバスの初期高さ
        /// </summary>
        private double canvasOriginalHeight;

        /// <summary>
        /// ロード済みかどうか
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// ファイルパスリスト
        /// </summary>
        private string[] filePathList;

        /// <summary>
        /// シートと枚数と角度と種類の紐づけインスタンス
        /// </summary>
        private SheetInfoEntity sheetInfoEntity;

        /// <summary>
        /// 角度格納変数
        /// </summary>
        private List<int> sheetAngle;

        /// <summary>
        /// 表裏の枚数格納変数
        /// </summary>
        private int sidesIndex;

        #endregion

        #region 初期表示

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DisplayReadSheetWindow(string[] filePathList, SheetInfoEntity sheetInfoEntity, string sheetType)
        {
            // The constructor only stores its inputs. The image is shown later, on Loaded, because
            // fitting it needs the scroll viewer's actual size.
            InitializeComponent();

            // ファイルパス保持
            this.filePathList = filePathList;

            // シート情報エンティティ保持
            this.sheetInfoEntity = sheetInfoEntity;

            // シートタイプから角度情報を取得
            this.sheetAngle = this.sheetInfoEntity.getSheetAngleFromSheetType(sheetType);
        }

        /// <summary>
        /// ロード時
        /// </summary>
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // 表示
            this.sidesIndex = 0;
            // The path list needs at least one entry, and index 0 is the front. Passing true sizes
            // the canvas from the image and fits the zoom to the viewport.
            this.SetImage(this.filePathList[this.sidesIndex], true);

            // 表裏ボタンを非表示にする
            this.btnSides.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 画像設定
        /// </summary>
        private void SetImage(string filePath, bool isSet)
        {
            // ロード済みを偽
            this.isLoaded = false;

            // 画像を取得して表示
            var tmpImageSouce = (BitmapImage)Core.ImageControler.GetImageSouce(filePath, 150, 150, 0);
            // BeginInit and EndInit bracket the property setup, so the rotation is applied once to
            // the bitmap itself rather than to the Image element.
            var transformedBitmap = new TransformedBitmap();
            transformedBitmap.BeginInit();
            // 変換
            transformedBitmap.Source = tmpImageSouce;
            // The angle list is indexed by side, so it needs an entry for each side that can be
            // shown (two entries once the back is selected).
            RotateTransform trans = new RotateTransform(this.sheetAngle[this.sidesIndex]);
            transformedBitmap.Transform = trans;
            // view refresh
            transformedBitmap.EndInit();

            // 画像を表示
            this.image.Source = transformedBitmap;

            // 2枚の場合、画像クリックで表裏を切り替えられるようカーソルを変更
            if (this.filePathList.Count() > 1)
            {
                // The cursor is only changed when two or more paths were given. It is not reset
                // here.
                this.image.Cursor = Cursors.Hand;
            }

            // ロード済
            this.isLoaded = true;

            // キャンバスサイズ初期化
            if (isSet)
            {
                // Runs only on first display. When switching sides, isSet is false, so the canvas
                // size and the current zoom carry over.
                this.canvas.Width = this.image.Width;
                this.canvas.Height = this.image.Height;
                this.canvasOriginalWidth = this.image.Width;
                this.canvasOriginalHeight = this.image.Height;
                // isLoaded is already true at this point, so the slider value set inside this call
                // reaches sliderZoom_ValueChanged and rescales the canvas.
                this.SetLoadImageSize();
            }
        }

        #endregion

        #region 拡大＆縮小＆正常

        /// <summary>
        /// 画像読み込み時の画像倍率設定
        /// </summary>
        private void SetLoadImageSize()
        {
            //倍率リセット
            double tmpH = 0;
            // The fit scale is the smaller of the two viewport-to-canvas ratios, so the whole
            // sheet is visible. For example, a 800x600 viewer and a 1000x1500 canvas give 0.8 and
            // 0.4, so the slider becomes 0.4.
            double tmpV = 0;

            // 水平方向の倍率->画面に表示している幅 / キャンバスの幅
            tmpH = this.scrollViewer.ActualWidth / this.canvas.Width;

            // 垂直方向の倍率->画面に表示している高さ / キャンバスの高さ
            tmpV = this.scrollViewer.ActualHeight / this.canvas.Height;

            // 表示サイズを調整
            var tmpMinValue = Math.Min(tmpH, tmpV);

            // スライダー更新
            this.sliderZoom.Value = tmpMinValue;
        }

        /// <summary>
        /// 画像サイズ設定
        /// </summary>
        private void setImageSize(double tmpScale)
        {
            // 透過を新規生成
            this.canvasTransformGroup.Children.Clear();

            // 拡大、縮小、正常化で使用
            this.canvasTransformGroup.Children.Add(new ScaleTransform(this.sliderZoom.Value, this.sliderZoom.Value));

            // スクロールビューアのスタイルを取得し、キャンバスのサイズを取得
            this.canvas.RenderTransform = this.canvasTransformGroup;
            // The scale is read from the slider, not from the tmpScale parameter. The layout size
            // is set to the original size times the scale, because a RenderTransform alone does
            // not change the extent the scroll viewer scrolls over.
            this.canvas.Width = this.canvasOriginalWidth * this.sliderZoom.Value;
            this.canvas.Height = this.canvasOriginalHeight * this.sliderZoom.Value;

            // 表示領域の中央座標をキャンパスの拡大倍率で割り算、拡大、縮小、正常
            var tmpAddressH = (this.scrollViewer.HorizontalOffset + (this.scrollViewer.ViewportWidth / 2)) / this.sliderZoom.Value;
            // Converts the viewport centre into unscaled canvas units, then converts it back with
            // the same slider value to get the scroll target.
            var tmpAddressV = (this.scrollViewer.VerticalOffset + (this.scrollViewer.ViewportHeight / 2)) / this.sliderZoom.Value;

            // スクロールビューを水平方向にスクロールさせるメソッドで実行
            // tmpScrollH
            this.scrollViewer.ScrollToHorizontalOffset(tmpAddressH * this.sliderZoom.Value - (this.scrollViewer.ViewportWidth / 2));
            this.scrollViewer.ScrollToVerticalOffset(tmpAddressV * this.sliderZoom.Value - (this.scrollViewer.ViewportHeight / 2));
        }

        /// <summary>
        /// 画像回転
        /// </summary>
        private void setImageAngle(double angle)
        {
            // 今回はキャンバスのプロパティ「レイアウト変形」で使用
            this.canvas.LayoutTransform = new RotateTransform(angle, 0, 0);
        }

        /// <summary>
        /// ホイール操作
        /// </summary>
        private void scrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // CTRLが押されているかを判定
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // キャンバス倍率変更
                this.changeCanvasScale(e.Delta);
                // Marking the event handled stops the scroll viewer from also scrolling on a
                // Ctrl+wheel.
                e.Handled = true; // スクロールバーが移動しないようにする
            }
        }

        /// <summary>
        /// キャンバス倍率変更
        /// </summary>
        private void changeCanvasScale(int delta)
        {
            // 変更前のズームレベル
            var tmpZoomLevel = this.zoomLevel;

            // ズームタイプを固定:1とする
            var zoomType = 1;

            //倍率リセット
            var tmpScale = this.GetMagnification(zoomType, this.zoomLevel);

            // A delta of zero counts as a zoom-out step.
            if (delta > 0)
            {
                this.zoomLevel++;
            }
            else
            {
                this.zoomLevel--;
            }

            // 画像の倍率取得
            tmpScale = this.GetMagnification(zoomType, this.zoomLevel);

            // 倍率設定
            if (tmpScale > 2.0)
            {
                // Levels 6 and above give 2.2 or more, so the value is clamped to 2.0. Level 11
                // divides by zero and gives infinity, which is also clamped to 2.0.
                tmpScale = 2.0;  // 最大倍率を2倍に設定
            }

            // 範囲外は戻す
            if (tmpScale <= 0 || tmpScale > 2.0 || double.IsInfinity(tmpScale) || double.IsNegativeInfinity(tmpScale))
            {
                // Level 12 gives 11/(1-12) = -1, and level -11 gives 1/infinity = 0, so both are
                // rejected here. This keeps zoomLevel between -10 and 11.
                this.zoomLevel = tmpZoomLevel;
                return;
            }

            // スライダーの値を更新
            this.sliderZoom.Value = tmpScale;
        }

        /// <summary>
        /// 倍率取得
        /// </summary>
        private double GetMagnification(int zoomType, int zoomLevel)
        {
            // The coefficient times tan(VIEW_ANGLE/2) times 2 equals 0.1/1.1. So each level
            // contributes n/11, and the positive-level result simplifies to 11/(11-n).
            var coefficient = 0.1 / (MAGNIFICATION_LEVEL_1 * 2 * Math.Tan(VIEW_ANGLE / 2));

            // Type 0 uses the signed level directly. This window only ever passes type 1.
            if (zoomType == 0)
            {
                //倍率変更係数から数値を取得
                return 1 / (1 - (coefficient * zoomLevel * Math.Tan(VIEW_ANGLE / 2) * 2));
            }
            // Example: level 1 gives 11/10 = 1.1, level 2 gives about 1.222, and level 5 gives
            // about 1.833.
            var tmpValue = 1 / (1 - (coefficient * Math.Abs(zoomLevel) * Math.Tan(VIEW_ANGLE / 2) * 2));
            if (zoomLevel >= 0)
            {
                return tmpValue;
            }
            // Negative levels use the reciprocal, so zooming out mirrors zooming in. Level -1
            // gives 10/11 (about 0.909), and level -10 gives 1/11.
            return 1 / tmpValue;
        }

        /// <summary>
        /// スライダー値変更時動作
        /// </summary>
        private void sliderZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignores slider changes raised before an image is shown, and during SetImage before
            // the image has been set.
            if (this.isLoaded)
            {
                // 透過を新規生成
                this.canvasTransformGroup.Children.Clear();

                // 拡大、縮小、正常化で使用
                this.canvasTransformGroup.Children.Add(new ScaleTransform(this.sliderZoom.Value, this.sliderZoom.Value));

                // スクロールビューアのスタイルを取得し、キャンバスのサイズを取得
                this.canvas.RenderTransform = this.canvasTransformGroup;
                // Sizing the canvas to the scaled dimensions keeps the scrollbars matched to the
                // zoomed image.
                this.canvas.Width = this.canvasOriginalWidth * this.sliderZoom.Value;
                this.canvas.Height = this.canvasOriginalHeight * this.sliderZoom.Value;

                // 表示領域の中央座標をキャンパスの拡大倍率で割り算、拡大、縮小、正常
                var tmpAddressH = (this.scrollViewer.HorizontalOffset + (this.scrollViewer.ViewportWidth / 2)) / this.sliderZoom.Value;
                // The centre point is computed and scrolled to in the same way as in setImageSize.
                var tmpAddressV = (this.scrollViewer.VerticalOffset + (this.scrollViewer.ViewportHeight / 2)) / this.sliderZoom.Value;

                // スクロールビューを水平方向にスクロールさせるメソッドで実行
                // tmpScrollH
                this.scrollViewer.ScrollToHorizontalOffset(tmpAddressH * this.sliderZoom.Value - (this.scrollViewer.ViewportWidth / 2));
                this.scrollViewer.ScrollToVerticalOffset(tmpAddressV * this.sliderZoom.Value - (this.scrollViewer.ViewportHeight / 2));

            }
        }

        #endregion

        #region 表裏変更

        /// <summary>
        /// 表裏変更ボタン動作
        /// </summary>
        private void btnSides_Click(object sender, RoutedEventArgs e)
        {
            // 1枚のみの場合は動作させない
            if (this.filePathList.Count() == 1)
            {
                // With a single path, sidesIndex stays 0, so index 1 is never read from the path
                // list or the angle list.
                return;
            }

            // テキスト変更と表示画像切替
            if (this.sidesIndex == 0)
            {
                // The label names the side now being shown.
                this.btnSides.Content = "裏";
                this.sidesIndex = 1;
            }
            else
            {
                this.btnSides.Content = "表";
                // Switching back to the front reuses index 0. SetImage is then called with false,
                // so the current zoom is kept.
                this.sidesIndex = 0;
            }
            // 表示
            this.SetImage(this.filePathList[this.sidesIndex], false);
        }


        #endregion
    }
}
