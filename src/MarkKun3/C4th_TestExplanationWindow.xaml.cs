/*
 * Dialog whose Yes and No buttons both save the checkbox state to the user setting
 * IsCheckedC4thDescriptionAgain, then close it with DialogResult true or false.
 */
using System.Windows;
using System.Windows.Controls;
using Core;

namespace MarkKun3 {
	/// <summary>
	/// C4th_TestExplanationWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class C4th_TestExplanationWindow : Window {
		public C4th_TestExplanationWindow() {
			InitializeComponent();
		}

		private void btn_Yes_Click(object sender, RoutedEventArgs e) {
			ConfigControler.SetUserConfigValue("IsCheckedC4thDescriptionAgain", cbxC4thMsgSetting.IsChecked.Value.ToString());
			// Setting DialogResult tells the caller of ShowDialog which button was chosen.
			this.DialogResult = true;
			Close();
		}

		private void btn_No_Click(object sender, RoutedEventArgs e) {
			ConfigControler.SetUserConfigValue("IsCheckedC4thDescriptionAgain", cbxC4thMsgSetting.IsChecked.Value.ToString());
			this.DialogResult = false;
			Close();
		}
	}
}
