/*
 * Dialog that restores a saved speed-priority checkbox from user config on load and, on OK, saves
 * it back and exposes it to the caller through a public field.
 */
using System.Windows;
using System.Windows.Controls;

namespace DigiRakuUI
{
    /// <summary>
    /// WindowOutputDistributedScoringDataSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowOutputDistributedScoringDataSetting : Window
    {
        /// <summary>
        /// 音読速度を重視しているならtrue、正確性を重視しているならfalse。
        /// </summary>
        public bool isCheckedSpeedPriority = false;

        public WindowOutputDistributedScoringDataSetting()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Falls back to false, meaning accuracy priority, when nothing has been saved yet.
            cbxSpeedPriority.IsChecked = Core.ConfigControler.GetUserConfigValue<bool>("IsCheckedSpeedPriority", false);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Core.ConfigControler.SetUserConfigValue("IsCheckedSpeedPriority", cbxSpeedPriority.IsChecked.ToString());
            // Callers read this field once ShowDialog returns true.
            this.isCheckedSpeedPriority = cbxSpeedPriority.IsChecked.Value;
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult stays unset, so ShowDialog returns false and neither config nor field
            // changes.
            Close();
        }
    }
}
