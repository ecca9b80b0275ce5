/*
 * Modal dialog that asks the user for one of four answer-area orders and returns it through
 * SelectedAreaOrder. The constructor can add a prompt label and shifts the button row to make room
 * for it. Each direction button stores its order, sets DialogResult to true and closes, while
 * Cancel sets it to false. SelectedAreaOrder is meaningful only after ShowDialog returns true.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using BeldeBex.Properties;
using System.Drawing.Drawing2D;
using System.Security.Principal;
using System.Windows.Threading;
using Window = System.Windows.Window;
using System.Windows.Forms;
using Image = System.Drawing.Image;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using CommonXDAO;

namespace BeldeBex
{
    /// <summary>
    /// SortAreaWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SortAreaWindow : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isSortAndSearch">自動採点時並び順番変更画面 true：自動採点実行ボタンから起動</param>
        public SortAreaWindow(bool isSortAndSearch = false)
        {
            this.InitializeComponent();

            // Until a direction button is pressed the property holds the enum's default value,
            // which is also what it holds after Cancel or a title-bar close.
            SelectedAreaOrder = default(settingAreaOrder);

            // With the flag set, a centered prompt label is added to grid at run time and the
            // button row is pushed further down to leave room for it.
            if (isSortAndSearch)
            {
                var spQuestion = new StackPanel();
                spQuestion.Margin = new Thickness(0, 5, 0, 0);

                var lbl = new Label();
                lbl.Name = "lblSortSearch";
                lbl.Content = "解答欄を認識する方向を選択してください";
                lbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

                spQuestion.Children.Add(lbl);

                grid.Children.Add(spQuestion);
                // This top margin is 10 larger than the one in the else branch, to fit the prompt;
                // change the two together if the label's size changes.
                spButtons.Margin = new Thickness(0, 36, 0, 0);
            }
            else
            {
                spButtons.Margin = new Thickness(0, 26, 0, 0);
            }

        }

        /// <summary>
        /// 選択した並び順番
        /// </summary>
        public settingAreaOrder SelectedAreaOrder { get; private set; }

        /// <summary>
        /// 横書き（左から右）押下時処理
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベントデータ</param>
        private void btnHorizontalLeftToRight_Click(object sender, RoutedEventArgs e)
        {
            // 横書き左から右を返す
            this.SelectedAreaOrder = settingAreaOrder.HorizontalLeftToRight;
            // DialogResult true makes ShowDialog return true, telling the caller that this click
            // set SelectedAreaOrder; the same three steps repeat in each direction handler.
            this.DialogResult = true;
            // Close runs last, so SelectedAreaOrder and DialogResult are both set before the
            // dialog ends.
            Close();
        }

        /// <summary>
        /// 横書き（右から左）押下時処理
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベントデータ</param>
        private void btnHorizontalRightToLeft_Click(object sender, RoutedEventArgs e)
        {
            // 横書き右から左を返す
            this.SelectedAreaOrder = settingAreaOrder.HorizontalRightToLeft;
            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// 縦書き（左から右）押下時処理
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベントデータ</param>
        private void btnVerticalLeftToRight_Click(object sender, RoutedEventArgs e)
        {
            // 縦書き左から右を返す
            this.SelectedAreaOrder = settingAreaOrder.VerticalLeftToRight;
            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// 縦書き（右から左）押下時処理
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベントデータ</param>
        private void btnVerticalRightToLeft_Click(object sender, RoutedEventArgs e)
        {
            // 縦書き右から左を返す
            this.SelectedAreaOrder = settingAreaOrder.VerticalRightToLeft;
            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// キャンセルボタン押下時処理
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベント情報</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // False tells the caller no order was chosen; SelectedAreaOrder is left at its
            // default.
            this.DialogResult = false;
            Close();
        }

        /// <summary>
        /// ウィンドウロード時処理
        /// </summary>
        /// <param name="sender">イベントの送信者</param>
        /// <param name="e">イベントデータ</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // フォーカスを横書き左から右のボタンにあてる
            btnHorizontalLeftToRight.Focus();
        }
    }
}
