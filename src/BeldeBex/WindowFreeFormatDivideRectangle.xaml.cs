/*
 * Dialog that asks in which direction, down or right, and into how many pieces a rectangle on a
 * sheet page is to be divided. Window_Loaded preselects the direction given by the caller and sets
 * the count to its maximum. The OK handler rejects a choice whose pieces would measure under 4 mm;
 * otherwise it stores the chosen direction in the public field and closes with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Core;

namespace BeldeBex
{
    /// <summary>
    /// WindowFreeFormatDivideRectangle.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowFreeFormatDivideRectangle : Window
    {
        #region フィールド
        public  Definition.Enums.FrameLessCategoryDirection frameLessCategoryDirection;
        Rect targetRect;
        ucSheetPage ucSheetPage;
        #endregion
        #region コンストラクタ
        public WindowFreeFormatDivideRectangle(Window owner, Definition.Enums.FrameLessCategoryDirection frameLessCategoryDirection,int maximum, Rect rect, ucSheetPage ucSheetPage)
        {
            InitializeComponent();
            this.Owner = owner;
            nudDivide.Maximum = maximum;
            this.frameLessCategoryDirection = frameLessCategoryDirection;
            this.targetRect = rect;
            this.ucSheetPage = ucSheetPage;
        }
        #endregion
        #region コントロールイベント\r\n分割方向

        /// <summary>
        /// 読み込み時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //分割方向の初期選択
            switch (this.frameLessCategoryDirection)
            {
                case Definition.Enums.FrameLessCategoryDirection.toBottom:
                    rbtToBottom.IsChecked = true;
                    break;
                case Definition.Enums.FrameLessCategoryDirection.toRight:
                    rbtToRight.IsChecked = true;
                    break;
                default:
                    //なし
                    break;
            }
            // The count starts at the largest value the caller allows.
            nudDivide.Value = (int)nudDivide.Maximum;
        }
        /// <summary>
        /// OKボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {

            // IsChecked is a nullable bool, hence the comparison with true. Any other state,
            // including neither button checked, takes the right-hand branch.
            if (rbtToBottom.IsChecked == true)
            {

                this.frameLessCategoryDirection = Definition.Enums.FrameLessCategoryDirection.toBottom;
                // On a page turned by 90 or 270 degrees in either direction, the stored width is
                // the side that runs down the screen.
                double Height = targetRect.Height;
                //回転している場合、縦横の大きさを入れ替える

                switch (this.ucSheetPage.SheetPage_Angle)
                {
                    case -90:
                    case -270:
                    case 90:
                    case 270:
                        Height = targetRect.Width;
                        break;

                }

                // Piece size is the side length divided by the count, converted to millimetres and
                // rounded to one decimal. A piece of 3.96 mm rounds to 4.0 and passes, while 3.94
                // mm rounds to 3.9 and is rejected. This branch uses the vertical conversion, the
                // other the horizontal one.
                if (Math.Round(this.ucSheetPage.PixToMmeterY(Height / nudDivide.Value), 1) < 4)
                {
                    MessageBox.Show(this, "分割後のサイズが小さいため分割できません。",
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.OK, MessageBoxImage.Warning);

                    return;
                }

            }
            else
            {
                this.frameLessCategoryDirection = Definition.Enums.FrameLessCategoryDirection.toRight;
                double width = targetRect.Width;
                //回転している場合、縦横の大きさを入れ替える

                switch (this.ucSheetPage.SheetPage_Angle)
                {
                    case -90:
                    case -270:
                    case 90:
                    case 270:
                        width = targetRect.Height;
                        break;

                }

                if (Math.Round(this.ucSheetPage.PixToMmeterX(width / nudDivide.Value), 1) < 4)
                {
                    MessageBox.Show(this, "分割後のサイズが小さいため分割できません。",
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.OK, MessageBoxImage.Warning);

                    return;
                }
            }

            // Reached only when the size check passes. After a warning the window stays open so
            // the user can lower the count.
            this.DialogResult = true;
            this.Close();
        }
        /// <summary>
        /// キャンセルボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        #endregion
    }
}
