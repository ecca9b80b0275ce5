/*
 * Dialog that asks a yes/no question and records whether its checkbox was ticked. Yes and No both
 * save the checkbox state as the user setting IsCheckedGCRDescriptionAgain and then set
 * DialogResult, so the caller gets true or false from ShowDialog. Cancel returns false without
 * saving the setting.
 */
using System.Windows;
using System.Windows.Controls;
using Core;

namespace MarkKun3
{
    /// <summary>
    /// GCR_TestExplanationWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class GCR_TestExplanationWindow : Window
    {
        public GCR_TestExplanationWindow()
        {
            InitializeComponent();
        }
        private void GCR_TestExplanationWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void btn_Yes_Click(object sender, RoutedEventArgs e)
        {
            // The setting is saved as the text True or False, and reading IsChecked.Value requires
            // the checkbox to hold a definite checked state.
            ConfigControler.SetUserConfigValue("IsCheckedGCRDescriptionAgain", cbx_DisplayMsgSetting.IsChecked.Value.ToString());
            this.DialogResult = true;
        }

        private void btn_No_Click(object sender, RoutedEventArgs e)
        {
            ConfigControler.SetUserConfigValue("IsCheckedGCRDescriptionAgain", cbx_DisplayMsgSetting.IsChecked.Value.ToString());
            this.DialogResult = false;
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Keyboard focus starts on No, so a key press that activates the focused button
            // chooses No.
            btn_No.Focus();
        }
    }
}
