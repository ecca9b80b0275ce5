/*
 * Shows the current license details from a LicenseWindowModel and lets the user register a new
 * license file, reporting to the caller whether the license was actually updated. Only the static
 * ShowDialog creates the window, because the constructor is private, and the window keeps the
 * scanned-data path for the model. After a successful file registration the model is replaced, and
 * the display name from the app configuration decides whether the new license must also be applied
 * to that path. The caller receives the updatedLicense flag rather than the dialog result.
 */
using Core;
using LicenseIF;
using System.Windows;
using System.Windows.Controls;
using Definition.License;

namespace LicenseUI
{
    /// <summary>
    /// ライセンスウィンドウ
    /// </summary>
    public partial class LicenseWindow : Window
    {
        /// <summary>
        /// Stays false unless a registration completes and the configured application counts it as
        /// applied; ShowDialog returns it after the window closes.
        /// </summary>
        private bool updatedLicense;
        private string scannedDataFilePath;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="scannedDataFilePath">指定されている設定フォルダパス</param>
        private LicenseWindow(string scannedDataFilePath)
        {
            InitializeComponent();

            //データ設定
            this.DataContext = new LicenseWindowModel();
            this.scannedDataFilePath = scannedDataFilePath;
        }

        /// <summary>
        /// ライセンスを更新したか。
        /// </summary>
        private bool UpdatedLicense
        {
            get
            {
                return this.updatedLicense;
            }
        }

        /// <summary>
        /// 閉じるボタン押下時処理
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public static bool ShowDialog(Window owner, string scannedDataFilePath)
        {
            LicenseWindow wnd = new LicenseWindow(scannedDataFilePath);
            wnd.Owner = owner;
            // The dialog result is ignored because the close button never sets one, so the flag is
            // the only outcome passed back.
            wnd.ShowDialog();

            return wnd.UpdatedLicense;
        }

        /// <summary>
        /// ライセンス登録ボタン押下時処理
        /// </summary>
        private void btnRegistLicense_Click(object sender, RoutedEventArgs e)
        {
            License license = License.GetLicense();
            // Stays empty when no license was registered before, so the model receives "" as the
            // old code in that case.
            string oldLicenseCode = "";
            if (license.IsRegistedLicense)
            {
                oldLicenseCode = license.LicenseCode;
            }

            //ライセンス登録画面表示
            RegistLicenseWindowFromFile wnd = new RegistLicenseWindowFromFile();
            wnd.Owner = this;
            // The registration window returns true only after a license file is accepted; a plain
            // close gives false and leaves everything unchanged.
            if ((bool)wnd.ShowDialog())
            {
                // Replacing the DataContext rebinds the window to a fresh model. RegistLicense
                // below is then called on this new instance, not the earlier one.
                this.DataContext = new LicenseWindowModel();

                //デジらく画面採点の場合
                if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点"
                    || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2"
                    || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
                {
                    //ライセンス反映
                    if ((this.DataContext as LicenseWindowModel).RegistLicense(oldLicenseCode, this.scannedDataFilePath, this))
                    {
                        this.updatedLicense = true;
                    }
                }

                //らく点マークくんの場合
                else if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "らく点マークくん3" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3")
                {
                    this.updatedLicense = true;
                }
            }
        }

        /// <summary>
        /// チェックデジット判定処理
        /// </summary>
        /// <param name="licenseCode">入力されたライセンスコード6or12桁</param>
        /// <param name="code12">ライセンスコード12桁</param>
        /// <param name="code6">ライセンスコード6桁</param>
        /// <returns></returns>
        public static bool checkDigit(string licenseCode, out string code12, out string code6)
        {
            // Delegates to the model's static check, so callers can validate a 6- or 12-digit code
            // without opening this window.
            return LicenseWindowModel.checkDigit(licenseCode, out code12, out code6);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
