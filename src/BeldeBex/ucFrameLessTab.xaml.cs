/*
 * Code-behind for a user control that turns clicks on its next and cancel buttons, and a
 * left-button release on its manual image, into its own events. Each event is raised with the
 * control as sender and a fresh RoutedEventArgs. A host can therefore react without reaching into
 * the control's children. The manual image grows to 25 by 25 while the mouse is over it and
 * returns to 20 by 20 when it leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BeldeBex
{
    /// <summary>
    /// ucFrameLessTab.xaml の相互作用ロジック
    /// </summary>
    public partial class ucFrameLessTab : UserControl
    {
        #region ルーティング作成(次へボタンクリック)
        //（1）ルーティングイベントの作成
        public event RoutedEventHandler ClickNextButton;
        #endregion

        #region ルーティング作成(キャンセルボタンクリック)
        //（1）ルーティングイベントの作成
        public event RoutedEventHandler ClickCancelButton;
        #endregion

        #region ルーティング作成(délelte keyのキー押下処理)
        //（1）ルーティングイベントの作成
        public event RoutedEventHandler DeleteListBoxItem_KeyDown;
        #endregion

        #region ルーティング作成(ヘルプボタンクリック)
        //（1）ルーティングイベントの作成
        public event RoutedEventHandler ClickHelpButton;
        #endregion

        #region 番号無しコンストラクタ
        public ucFrameLessTab()
        {
            // The handlers below can only fire after this has built the child elements from the
            // markup.
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// 番号無しのNEXTボタンを押したとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNumberNext_Click_1(object sender, RoutedEventArgs e)
        {
            // These are plain CLR events typed as RoutedEventHandler, not registered routed
            // events. They do not travel through the element tree, so only handlers subscribed
            // directly on this control receive them.
            if (ClickNextButton != null)
            {
                ClickNextButton(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// 番号無しタブのキャンセルボタンを押したとき
        /// </summary>
        /// 
        private void BtnNumberCancel_Click_1(object sender, RoutedEventArgs e)
        {
            if (ClickCancelButton != null)
            {
                // The args carry no routed event or source, so a handler should read the sender
                // parameter to know which control raised it.
                ClickCancelButton(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// 番号無しタブのリストボックスのキー押下処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxFrameLess_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// 番号無しタブのマウスエンターイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgManual_MouseEnter(object sender, MouseEventArgs e)
        {
            // The as cast gives null for a sender that is not an Image, and the size assignments
            // then throw.
            Image img = sender as Image;
            img.Width = 25;
            img.Height = 25;
        }

        /// <summary>
        /// 番号無しタブのマウスリーブイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgManual_MouseLeave(object sender, MouseEventArgs e)
        {
            Image img = sender as Image;
            // This undoes the 25 by 25 enlargement from the enter handler.
            img.Width = 20;
            img.Height = 20;
        }

        /// <summary>
        /// 番号無しタブのマニュアル画像左クリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgManual_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ClickHelpButton != null)
            {
                // A left-button release on the manual image is reported as the help request, with
                // the same no-subscriber check as the buttons.
                ClickHelpButton(this, new RoutedEventArgs());
            }
        }
    }
}
