/*
 * Dialog for editing one stored integer setting: on load it copies the user config value into
 * nudEtensionArea, and only OK writes the control's value back, so Cancel leaves the stored value
 * unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using Core;
using DigiRakuIF;
using DigiRakuBL;
using Tategaki;

namespace DigiRakuUI
{
    /// <summary>
    /// FormSettingExtensionArea.xaml の相互作用ロジック
    /// </summary>
    public partial class FormSettingExtensionArea : Window
    {
        public FormSettingExtensionArea()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GetValueToUserConfig();
        }

        /// <summary>
        /// ユーザー設定値の取得
        /// </summary>
        private void GetValueToUserConfig()
        {
            // Falls back to 0 when no value is stored under this key.
            this.nudEtensionArea.Value = ConfigControler.GetUserConfigValue<int>("DigitalScoring_extensionArea_mm", 0);
        }

        /// <summary>
        /// ユーザー設定値の更新
        /// </summary>
        private void SetValueToUserConfig()
        {
            // Saved as text; GetValueToUserConfig reads it back as an int under the same key.
            ConfigControler.SetUserConfigValue("DigitalScoring_extensionArea_mm", this.nudEtensionArea.Value.ToString());
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            SetValueToUserConfig();
            // True tells the ShowDialog caller that the value was saved, while Cancel reports
            // false.
            this.DialogResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
