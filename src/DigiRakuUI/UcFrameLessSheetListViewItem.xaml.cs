using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static Definition.Enums;

namespace DigiRakuUI
{
    /// <summary>
    /// One sheet page in a cell of the sort grid (FormFrameLessSheetSort): its thumbnail, the
    /// number and name crops under it, a Ctrl-hover magnifier (ClipGrid) and the rotate and delete
    /// buttons (GridControl), which raise event_LeftRotation, event_RightRotation and event_Delete
    /// with this control as sender.
    /// </summary>
    public partial class UcFrameLessSheetListViewItem : UserControl
    {
        /// <summary>並べ替え画面（ボタン操作中フラグを立てる先）</summary>
        private readonly FormFrameLessSheetSort ownerWindow;

        public event EventHandler event_Delete;
        public event EventHandler event_RightRotation;
        public event EventHandler event_LeftRotation;

        /// <summary>行番号（ドラッグ元の行を探すために押されます）</summary>
        public int No { get; set; }
        /// <summary>画像順番号（-1 は空き）</summary>
        public long ImageFileOrderNumber { get; set; }
        /// <summary>保存順番号</summary>
        public long SheetOrderNumber { get; set; }
        /// <summary>表面か裏面か</summary>
        public FrameLessSheetWherePage frameLessSheetWherePage { get; set; }
        /// <summary>ファイル名</summary>
        public string FileName { get; set; }
        /// <summary>画像ファイルのパス</summary>
        public string ImageFilePath { get; set; }
        /// <summary>番号欄の領域</summary>
        public Rect NumberRect { get; set; }
        /// <summary>氏名欄の領域</summary>
        public Rect NameRect { get; set; }
        /// <summary>現在の表示角度</summary>
        public int nowRotation { get; set; }
        /// <summary>削除済み（または空き）の枠かどうか</summary>
        public bool IsDeleteFalg { get; set; }

        public UcFrameLessSheetListViewItem(FormFrameLessSheetSort ownerWindow)
        {
            InitializeComponent();
            this.ownerWindow = ownerWindow;
        }

        /// <summary>
        /// Shows a sheet page: the thumbnail and the number and name crops, all turned by angle,
        /// in a cell of the given size.
        /// </summary>
        public void NewListboxItem(BitmapSource tumbnailSource, BitmapSource numberSource, BitmapSource nameSource,
                                   int angle, double width, double height)
        {
            this.Width = width;
            this.Height = height;
            this.nowRotation = angle;
            this.imageTumbnail.Source = tumbnailSource;
            this.imgNumberImage.Source = numberSource;
            this.imgNameImage.Source = nameSource;
            this.imageTumbnail.LayoutTransform = new RotateTransform(angle);
            this.imageZoom.LayoutTransform = new RotateTransform(angle);
            this.imgNumberImage.LayoutTransform = new RotateTransform(angle);
            this.imgNameImage.LayoutTransform = new RotateTransform(angle);
            this.GridControl.Visibility = Visibility.Visible;
            this.IsDeleteFalg = false;
        }

        private void btnLeftRotation_Click(object sender, RoutedEventArgs e)
        {
            event_LeftRotation?.Invoke(this, EventArgs.Empty);
        }

        private void btnRightRotation_Click(object sender, RoutedEventArgs e)
        {
            event_RightRotation?.Invoke(this, EventArgs.Empty);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            event_Delete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// While the pointer is over the buttons the grid starts no drag and a double click opens
        /// no sheet (FormFrameLessSheetSort.isBtnControlling).
        /// </summary>
        private void Buttons_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ownerWindow != null)
            {
                ownerWindow.isBtnControlling = true;
            }
        }

        private void Buttons_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ownerWindow != null)
            {
                ownerWindow.isBtnControlling = false;
            }
        }

        /// <summary>
        /// A cell taken out of the grid under the pointer (deleted or replaced) gets no MouseLeave.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ownerWindow != null && this.IsMouseOver)
            {
                ownerWindow.isBtnControlling = false;
            }
        }
    }
}
