/*
 * Presents an expired-license dialog whose content binds to an ExpiredWindowModel, with an
 * optional free-use panel, links that open outside the application, and a button that opens
 * license file registration. The static ShowDialog creates the window with the requested panel
 * visibility, sets the owner and returns the dialog result. Both the free button and a successful
 * registration close the window with true, and closing it any other way gives false.
 */
using Core;
using LicenseIF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LicenseUI
{
    /// <summary>
    /// 有効期限切れ通知WEBサイトイメージ
    /// </summary>
    public partial class ExpiredWindow : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="stackPanelFreeVisiblity">無料ボタン表示有無</param>
        public ExpiredWindow(Visibility stackPanelFreeVisiblity = Visibility.Visible)
        {
            this.InitializeComponent();

            // 画面表示データ設定
            this.DataContext = new ExpiredWindowModel();

            // 無料ボタン表示有無の設定
            stackPanelFree.Visibility = stackPanelFreeVisiblity;
        }

        /// <summary>
        /// リンクをクリックしたら指定したURLへ飛ぶ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Hands the link's NavigateUri, as written in the XAML, to the operating system to
            // open.
            System.Diagnostics.Process.Start(((Hyperlink)sender).NavigateUri.ToString());
        }

        /// <summary>
        /// 無料ボタンを押すとデフォルトライセンスへ変更する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Definition.License.License license = Definition.License.License.GetLicense();
            // Switches the stored license to the free license before reporting success, so the
            // caller sees true without any registration.
            license.FreeLicense();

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
            if (wnd.ShowDialog().Value)
            {
                //DialogResult返却
                this.DialogResult = true;
                //画面を閉じる
                this.Close();
            }
        }

        public static bool ShowDialog(Window owner, Visibility stackPanelFreeVisiblity)
        {
            ExpiredWindow wnd = new ExpiredWindow(stackPanelFreeVisiblity);
            wnd.Owner = owner;
            // WPF gives false, not null, when the dialog closes without a result, so .Value yields
            // false in that case.
            return wnd.ShowDialog().Value;
        }
    }
}
