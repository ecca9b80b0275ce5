/*
 * A WPF confirmation dialog whose layout depends on which constructor built it. One hides or
 * rewrites lines depending on useAutoSave, one fills three text lines, and one builds a
 * black-and-red second line and moves the icon, rows and buttons. Each button handler sets both
 * DialogResult and Result before closing, so a caller of ShowDialog can read either. On load, the
 * system warning icon is drawn into a bitmap sized like the image control, then shown through a
 * GDI handle that is released afterward.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;

namespace Core
{
    /// <summary>
    /// FormMessageBox.xaml の相互作用ロジック
    /// </summary>
    public partial class FormMessageBox : Window
    {
        /// <summary>
        /// Result starts as None, so closing the window without a button also reports None.
        /// </summary>
        public enum MessageBoxResult
        {
            /// <summary>分岐なしクローズ</summary>
            None = 0,
            /// <summary>OKボタン</summary>
            ButtonOK = 1,
            /// <summary>Noボタン</summary>
            ButtonNO = 2,
        }

        /// <summary>
        /// ボタンのどれが押されたか
        /// </summary>
        public MessageBoxResult Result { get; internal set; } = MessageBoxResult.None;

        private bool useAutoSave = false;
        /// <summary>
        /// マネキュメントのデータ等、置き換えor追加の２択の場合
        /// </summary>
        public FormMessageBox( bool useAutoSave, string msgKeyName = "" )
        {
            this.InitializeComponent();
            this.useAutoSave = useAutoSave;

            // Without auto-save, the red line is hidden and the question takes its margin, moving
            // up into its place.
            if( !useAutoSave )
            {
                //中央に持ってくる
                this.lblQuestionMessage.Margin = this.lblRedMessage.Margin;
                this.lblRedMessage.Visibility = Visibility.Hidden;
            }
            else
            {
                //振込等どっちですか？の場合
                if( msgKeyName != "" )
                {
                    // An empty key name leaves the message text from the XAML unchanged.
                    this.lblMessage.Text = msgKeyName + "を差し替えます。";
                }
            }
        }

        /// <summary>
        ///フォームのタイトルを入れてもらう
        /// </summary>
        /// <param name="questionMessage"></param>
        public FormMessageBox( string message, string redTextMessage, string questionMessage )
        {
            this.InitializeComponent();
            // The taller window fits three lines; the red line gets a fixed height and the
            // question is pushed down below it.
            this.Height = 170;

            this.lblMessage.Text = message;

            this.lblRedMessage.Text = redTextMessage;
            this.lblRedMessage.Height = 30;

            this.lblQuestionMessage.Text = questionMessage;
            this.lblQuestionMessage.Margin = new Thickness( 10, 52, 10, 0 );
        }

        /// <summary>
        /// dataFolderを削除しますか？の時に使う
        /// </summary>
        /// <param name="message"></param>
        public FormMessageBox( string message, string secondLineMessage1, string redTextMessage,string secondLineMessage2, string questionMessage )
        {
            this.InitializeComponent();

            this.Height = 200;
            this.MinWidth = 500;
            this.Width = 500;

            //赤文字をinline型に置き換え
            this.lblRedMessage.Inlines.Clear();
            // The second line is built from three runs so that only the middle part is red;
            // clearing Inlines first drops any text the XAML gave this label.
            Run nomalmessage1 = new Run()
            {
                Text = secondLineMessage1,
                Foreground = System.Windows.Media.Brushes.Black,
            };
            Run redmessage = new Run()
            {
                Text = redTextMessage,
                Foreground = System.Windows.Media.Brushes.Red,
            };
            Run nomalmessage2 = new Run()
            {
                Text = secondLineMessage2,
                Foreground = System.Windows.Media.Brushes.Black,
            };

            this.lblRedMessage.Inlines.Add(nomalmessage1);
            this.lblRedMessage.Inlines.Add(redmessage);
            this.lblRedMessage.Inlines.Add(nomalmessage2);

            //アイコン画像を中央に持ってくる
            this.imgIcon.HorizontalAlignment = HorizontalAlignment.Center;
            this.imgIcon.Margin = new Thickness( 0, 10, 0, 0 );

            //ボタンのタブの幅を広くする
            this.centerRow.Height = new GridLength( 75, GridUnitType.Star );
            // The center and bottom rows split their star space 75 to 43.
            this.bottomRow.Height = new GridLength( 43, GridUnitType.Star );

            //上の文章は元々真ん中に表示されるため左右横幅１からずらす
            this.lblMessage.Text = message;

            //関連するブロックを調整
            this.lblQuestionMessage.Height = 100;
            // Both buttons are anchored to the bottom, and their left margins of 20 and 120 place
            // Cancel to the right of OK.
            this.btnOK.VerticalAlignment = VerticalAlignment.Bottom;
            this.btnOK.Margin = new Thickness( 20, 0, 0, 10 );
            this.btnCancel.VerticalAlignment = VerticalAlignment.Bottom;
            this.btnCancel.Margin = new Thickness( 120, 0, 0, 10 );

            // The close button is made visible here, giving a third exit that reports None.
            this.btnClose.Visibility = Visibility.Visible;

            //下にアイテムを降ろしていく！
            this.lblRedMessage.Height = 30;

            this.lblQuestionMessage.Text = questionMessage;

            // All three lines share a left margin of -15 and step down by 16 (5, 21, 37) to stack
            // message, red line and question.
            this.lblMessage.Margin = new Thickness( -15, 5, 10, 0 );
            this.lblRedMessage.Margin = new Thickness( -15, 21, 10, 0 );
            this.lblQuestionMessage.Margin = new Thickness( -15, 37, 10, 0 );
        }


        /// <summary>
        /// OKボタン押下
        /// すべてのボタンのメソッドを流用できるように
        /// テキストボックスの横のボタンがあるため、２択で
        /// </summary>
        private void btnOK_Click( object sender, RoutedEventArgs e )
        {
            this.DialogResult = true;
            // Result is set too, so callers can tell OK from No without reading the nullable
            // DialogResult.
            this.Result = MessageBoxResult.ButtonOK;
            this.Close();
        }

        /// <summary>
        /// NOボタン押下
        /// querterウインドウの３択に使ってるけど、２択で使ってる
        /// </summary>
        private void btnCancel_Click( object sender, RoutedEventArgs e )
        {
            this.DialogResult = false;
            this.Result = MessageBoxResult.ButtonNO;
            this.Close();
        }

        [DllImport( "gdi32.dll" )]
        [return: MarshalAs( UnmanagedType.Bool )]
        private static extern bool DeleteObject( IntPtr hObject );

        //icon画像の貼り付け
        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            // The bitmap takes the image control's declared size, so Width and Height must be
            // numbers in the XAML; the icon is drawn from the top-left corner.
            int w = (int)this.imgIcon.Width;
            int h = (int)this.imgIcon.Height;

            //ビットマップイメージを作成
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap( w, h );
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage( bmp );
            g.DrawIcon( System.Drawing.SystemIcons.Warning, 0, 0 );

            //HBitmap ハンドルを取得
            IntPtr p = bmp.GetHbitmap();

            // CreateBitmapSourceFromHBitmap copies the pixels, so the GDI handle can be deleted
            // right after.
            this.imgIcon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                p, IntPtr.Zero, Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions() );

            // GetHbitmap creates a new GDI object on each call; without DeleteObject, every load
            // would leave one behind.
            DeleteObject( p );
            g.Dispose();
            bmp.Dispose();
        }


        /// <summary>
		/// 閉じるボタンクリック時に呼ばれるメソッド
		/// </summary>
		/// <param name="sender">イベント発生元のオブジェクト</param>
		/// <param name="e">イベントデータ</param>
		private void btnClose_Click( object sender, RoutedEventArgs e )
        {
            // A null DialogResult marks the dialog as neither accepted nor declined.
            this.Result = MessageBoxResult.None;
            this.DialogResult = null;
            this.Close();
        }
    }
}
