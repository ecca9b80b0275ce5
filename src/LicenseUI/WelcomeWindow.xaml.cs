/*
 * Shows a welcome dialog offering either the free version or registration of a license file, with
 * its content bound to a WelcomeWindowModel. The constructor is private, so callers go through the
 * two static ShowDialog overloads, and the one-argument form shows the free option. The model's
 * Window_Closing handler is attached to the Closing event, so it runs whenever the window closes,
 * including after either button sets DialogResult true.
 */
using Core;
using LicenseIF;
using System.Windows;
using System.Windows.Controls;

namespace LicenseUI
{
    /// <summary>
    /// ようこそ画面イメージ
    /// </summary>
    public partial class WelcomeWindow : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="stackPanelFreeVisiblity">無料ボタン表示有無</param>
        private WelcomeWindow(Visibility stackPanelFreeVisiblity = Visibility.Visible)
        {
            this.InitializeComponent();

            // 画面表示データ設定
            this.DataContext = new WelcomeWindowModel();

            // 無料ボタン表示有無の設定
            stackPanelFree.Visibility = stackPanelFreeVisiblity;

            //終了イベント設定
            this.Closing += (this.DataContext as WelcomeWindowModel).Window_Closing;
        }


        public static bool ShowDialog(Window owner)
        {
            // Same as the two-argument overload with the free panel visible.
            WelcomeWindow wnd = new WelcomeWindow(Visibility.Visible);
            wnd.Owner = owner;
            return wnd.ShowDialog().Value;
        }

        public static bool ShowDialog(Window owner, Visibility stackPanelFreeVisiblity)
        {
            WelcomeWindow wnd = new WelcomeWindow(stackPanelFreeVisiblity);
            wnd.Owner = owner;
            return wnd.ShowDialog().Value;
        }

        /// <summary>
        /// 無料版選択ボタン押下時処理
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //DialogResult返却
            this.DialogResult = true;
            //画面を閉じる
            this.Close();
        }

        /// <summary>
        /// ライセンスの登録ボタン押下時処理
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            //ライセンス登録画面表示
            RegistLicenseWindowFromFile wnd = new RegistLicenseWindowFromFile();
            wnd.Owner = this;
            // Only a successful registration closes this window. Cancelling registration returns
            // here with both choices still open.
            if (wnd.ShowDialog().Value)
            {
                //DialogResult返却
                this.DialogResult = true;
                //画面を閉じる
                this.Close();
            }
        }
    }
}
