/*
 * Shows a scanned answer sheet in a zoomable view. The constructor stores the file paths and reads
 * one rotation angle for the sheet type; on Loaded the first file is decoded, rotated if needed,
 * and fitted to the viewport. The slider value is the single zoom factor. Ctrl+wheel steps an
 * integer level that GetMagnification turns into a rate, and that rate is written to the slider.
 * The slider's change handler then rescales the canvas, but only after isLoaded is set.
 */
using Definition;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QuestionSettingUI
{
    /// <summary>
    /// DisplayReadSheetWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DisplayReadSheetWindow : Window
	{
		#region(フィールド)

		const double MAGNIFICATION_LEVEL_1 = 1.1;
		/// <summary>
		/// Only half of this angle is used, as tan(VIEW_ANGLE / 2) in GetMagnification, and there
		/// it cancels out of the rate.
		/// </summary>
		const double VIEW_ANGLE = /* 画角をラジアンで表した値 */ Math.PI / 4.0;
		/// <summary>
		/// One group reused for every zoom change; its children are cleared before each add so it
		/// holds only one ScaleTransform.
		/// </summary>
		private TransformGroup canvasTransformGroup = new TransformGroup();
		//画像の拡縮レベル（1刻み）
		private int zoomLevel = 0;
		//画像が読み込めているか確認するフラグ
		private bool isLoaded = false;
		//キャンバスのオリジナルサイズ保持用
		private double canvasOriginalWidth;
		private double canvasOriginalHeight;
        /// <summary>
        /// 回答用紙フルパス
        /// </summary>
        private string[] filePathList;
        /// <summary>
        /// 採点対象の情報
        /// </summary>
        private SheetInfoEntity sheetInfoEntity;
        /// <summary>
        /// 回答用紙の向き
        /// </summary>
        private int sheetAngle;
        #endregion(フィールド)

        #region(イベント)

        /// <summary>
        /// DisplayReadSheetWindowオブジェクトの初期化
        /// </summary>
        /// <param name="filePathList">回答用紙フルパス</param>
        public DisplayReadSheetWindow(string[] filePathList, SheetInfoEntity sheetInfoEntity,string sheetType)
        {
            InitializeComponent();
            //引数を保持
            this.filePathList = filePathList;
            this.sheetInfoEntity = sheetInfoEntity;
            //回答用紙の向きを取得
            sheetAngle = this.sheetInfoEntity.getSheetAngleFromSheetType(sheetType)[0];
        }

        #endregion(イベント)

        /// <summary>
        /// 画像読み込みイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベントパラメータ</param>
        private void window_Loaded(object sender, RoutedEventArgs e)
		{
            // Only the first path is displayed; by Loaded the layout has run, so the fit computed
            // in SetImage sees the real viewport size.
            SetImage(filePathList[0]);
        }

        /// <summary>
        /// 画像ファイル設定
        /// </summary>
        /// <param name="filePath">回答用紙フルパス</param>
        private void SetImage(string filePath)
        {
            //読込中はフラグをfalseにしておく。
            isLoaded = false;

            BitmapImage sourceBitmap = new BitmapImage();
            sourceBitmap.BeginInit();
            sourceBitmap.UriSource = new Uri(filePath);
            if (sheetAngle == 90)
            {
                sourceBitmap.Rotation = Rotation.Rotate90;
            }
            else if (sheetAngle == -90)
            {
                sourceBitmap.Rotation = Rotation.Rotate270;
            }
            sourceBitmap.EndInit();
            image.Source = sourceBitmap;
            //キャンバスサイズを疑似的に拡大縮小する為に、事前にオリジナルのサイズを控えておく。
            canvas.Width = image.Width;
            canvas.Height = image.Height;
            // The unscaled size is kept so each zoom multiplies from the original rather than from
            // an already scaled canvas.
            canvasOriginalWidth = image.Width;
            canvasOriginalHeight = image.Height;
            // The flag must be set before SetLoadImageSize, because sliderZoom_ValueChanged
            // ignores the slider change it causes while the flag is false.
            isLoaded = true;
            //画像の表示位置を調整する
            SetLoadImageSize();
        }

        private void SetLoadImageSize()
        {
            double zoomWidth = 0;
            double zoomHeight = 0;
            //幅から判断
            zoomWidth = scrollViewer.ActualWidth / this.canvas.Width;
            //高さから判断
            zoomHeight = scrollViewer.ActualHeight / this.canvas.Height;
            // The smaller ratio fits the whole sheet: an 800x600 viewport and a 1600x2000 canvas
            // give 0.5 and 0.3, so the slider becomes 0.3 and the height just fits.
            double zoomRate = Math.Min(zoomWidth, zoomHeight);
            this.sliderZoom.Value = zoomRate;
        }

        private void setImageSize(double tmpScale)
        {
            canvasTransformGroup.Children.Clear();
            canvasTransformGroup.Children.Add(new ScaleTransform(sliderZoom.Value, sliderZoom.Value));
            // Canvas要素に対して拡大縮小させる
            canvas.RenderTransform = canvasTransformGroup;
            canvas.Width = canvasOriginalWidth * sliderZoom.Value;
            canvas.Height = canvasOriginalHeight * sliderZoom.Value;
            //表示が中心になるように調整
            double OffsetX1 = (scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth / 2) / sliderZoom.Value;
            double OffsetY1 = (scrollViewer.VerticalOffset + scrollViewer.ViewportHeight / 2) / sliderZoom.Value;
            scrollViewer.ScrollToHorizontalOffset(OffsetX1 * sliderZoom.Value - scrollViewer.ViewportWidth / 2);
            scrollViewer.ScrollToVerticalOffset(OffsetY1 * sliderZoom.Value - scrollViewer.ViewportHeight / 2);
        }

        private void setImageAngle(double angle)
        {
            // Canvas要素に対して回転させる
            canvas.LayoutTransform = new RotateTransform(angle, 0.0, 0);
        }

        private void scrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only Ctrl+wheel zooms; marking the event handled keeps the ScrollViewer from
            // scrolling as well, while a plain wheel still scrolls.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                changeCanvasScale(e.Delta);
                e.Handled = true;
            }
        }

        private void changeCanvasScale(int delta)
        {
            // The previous level is kept so an unusable step can be undone; zoomLevel starts at 0
            // and is not synced with the fit value, so the first step jumps to the rate for level
            // +1 or -1.
            int tempLevel = zoomLevel;
            int zoomType = 1;
            double zoomRate = GetMagnification(zoomType, zoomLevel);

            if (delta > 0)
            {
                zoomLevel++;
            }
            else
            {
                zoomLevel--;
            }

            // Levels 1 to 5 give about 1.1, 1.22, 1.38, 1.57 and 1.83; level 6 gives 2.2, which is
            // capped to 2.0, and levels up to 11 stay at 2.0 (11 divides by zero and the infinity
            // is capped).
            zoomRate = GetMagnification(zoomType, zoomLevel);
            if(zoomRate > 2.0){
                zoomRate = 2.0;
            }

            //倍率が０以下だったり、２より大きくなっても戻す（マックス２倍までの制御）
            if (zoomRate <= 0 || zoomRate >2.0 || Double.IsInfinity(zoomRate) || Double.IsNegativeInfinity(zoomRate))
            {
                // Level 12 gives -11, and levels -11 and below give 0 or less, so the level rolls
                // back; the smallest reachable rate is level -10 at 1/11, about 0.091.
                zoomLevel = tempLevel;
            }
            else {
                // Setting the slider is what applies the zoom, through sliderZoom_ValueChanged.
                this.sliderZoom.Value = zoomRate;
            }
        }

        private double GetMagnification(int zoomType, int zoomLevel)
        {
            //既存の拡大縮小の数値をいじると再度不良な拡大縮小になるとの事で、個別に作り直して対応する。
            /* 描画が求める基本のZ値　L道 * tan(画角の一半)*/
            double distance = 0.1 / (2.2 * Math.Tan(VIEW_ANGLE / 2));
            /* 計算過程で使う比 */
            if (zoomType == 0)
            {
                // The signed level is used here, so level -1 gives 11/12, about 0.917, instead of
                // a reciprocal; changeCanvasScale only uses type 1.
                return 1.0 / (1 - distance * zoomLevel * Math.Tan(VIEW_ANGLE / 2) * 2);
            }
            else
            {
                // distance * tan(VIEW_ANGLE / 2) * 2 reduces to 0.2 / 2.2 = 1/11, so value = 1 /
                // (1 - |level| / 11); level 1 gives 1.1.
                double value = 1.0 / (1 - distance * Math.Abs(zoomLevel) * Math.Tan(VIEW_ANGLE / 2) * 2);

                if (zoomLevel < 0)
                {
                    // Negative levels return the reciprocal, so level -1 gives 1/1.1, about 0.909,
                    // the mirror of level 1.
                    return 1 / value;
                }
                else
                {
                    return value;

                }
            }
        }

        /// <summary>
        /// スライダー値変更イベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベントパラメータ</param>
        private void sliderZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            //初期は読込時のイベントが発生するので、読込中を判断するフラグで処理。
            if (isLoaded)
            {
                // A RenderTransform does not affect layout, so the canvas Width and Height are
                // scaled as well to give the ScrollViewer a matching scroll extent.
                canvasTransformGroup.Children.Clear();
                canvasTransformGroup.Children.Add(new ScaleTransform(sliderZoom.Value, sliderZoom.Value));
                canvas.RenderTransform = canvasTransformGroup;
                canvas.Width = canvasOriginalWidth * sliderZoom.Value;
                canvas.Height = canvasOriginalHeight * sliderZoom.Value;
                //表示が中心になるように調整
                double OffsetX1 = (scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth / 2) / sliderZoom.Value;
                double OffsetY1 = (scrollViewer.VerticalOffset + scrollViewer.ViewportHeight / 2) / sliderZoom.Value;
                scrollViewer.ScrollToHorizontalOffset(OffsetX1 * sliderZoom.Value - scrollViewer.ViewportWidth / 2);
                scrollViewer.ScrollToVerticalOffset(OffsetY1 * sliderZoom.Value - scrollViewer.ViewportHeight / 2);
            }
        }
    }
}
