/*
 * Shows a dialog telling the user that a license key is needed for the named application. One
 * button opens the key-issuing web site for the stored application value, and another opens the
 * license file registration dialog. The constructor stores both arguments before
 * InitializeComponent, and the Loaded handler builds the message from the display name. The window
 * closes with DialogResult true only when registration reports success.
 */
using LicenseIF;
using System;
using System.Windows;
using System.Windows.Controls;
using Definition.License.Enums;

namespace LicenseUI
{
    /// <summary>
    /// 製品申し込みWEBサイトイメージ
    /// </summary>
    public partial class AccessLicenseKeySiteWindow : Window
    {
        private Definition.License.Enums.Application application;
        private string ApplicationDisplayName;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AccessLicenseKeySiteWindow(Definition.License.Enums.Application application, string applicationDisplayName)
        {
            this.application = application;
            this.ApplicationDisplayName = applicationDisplayName;
            this.InitializeComponent();
        }

        /// <summary>
        /// 製品申し込みWEBサイトへアクセスボタン押下時処理
        /// </summary>
        private void btnAccess_Click(object sender, RoutedEventArgs e)
        {
            // Passes the enum value given to the constructor; the display name is used only in the
            // message text.
            LicenseKeySite.ShowWebSite(this.application);
        }

        /// <summary>
        /// ライセンスの登録ボタン押下時処理
        /// </summary>
        private void btnRegist_Click(object sender, RoutedEventArgs e)
        {
            //ライセンス登録画面表示
            RegistLicenseWindowFromFile wnd = new RegistLicenseWindowFromFile();
            wnd.Owner = this;
            // ShowDialog returns a nullable bool read here with .Value. A registration window
            // closed without a result gives false, so this window stays open for another try.
            if (wnd.ShowDialog().Value)
            {
                //DialogResult返却
                this.DialogResult = true;
                //画面を閉じる
                this.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set in Loaded, once InitializeComponent has created textBlock. A null display name
            // just drops out of the sentence, because string concatenation treats null as empty.
            textBlock.Text = this.ApplicationDisplayName + "をお使いになるにはライセンスキーが必要です。" + Environment.NewLine +
                 "以下のボタンをクリックしてライセンスキー発行サイトから取得してください。" + Environment.NewLine +
                 "取得後に届いたメールに添付されているライセンスキーの登録をお願いします。";
        }
    }
}
