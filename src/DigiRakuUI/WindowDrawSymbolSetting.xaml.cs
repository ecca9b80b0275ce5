/*
 * Dialog that edits two on/off symbol settings, each shown as a pair of radio buttons. On load it
 * checks one button in each pair from the stored value; OK saves the state of the first button of
 * each pair as text to the all-user config, while Cancel saves nothing.
 */
using Core;
using System.Windows;
using System.Windows.Controls;

namespace DigiRakuUI
{
	/// <summary>
	/// WindowDrawSymbolSetting.xaml の相互作用ロジック
	/// </summary>
	public partial class WindowDrawSymbolSetting : Window
	{
		public WindowDrawSymbolSetting()
		{
			InitializeComponent();
		}

		#region ウィンドウイベント
		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// When no value is stored, these defaults apply: symbol auto size is on and
			// handwritten symbols are off.
			if (ConfigControler.GetAlluserConfigOrUserConfigValue<bool>("DigitalScoringSymbolAutoSize", true))
			{
				radioButton1.IsChecked = true;
			}
			else
			{
				radioButton2.IsChecked = true;
			}

			if (ConfigControler.GetAlluserConfigOrUserConfigValue<bool>("DigitalScoringUseHandwriteSymbol", false))
			{
				radioButton3.IsChecked = true;
			}
			else
			{
				radioButton4.IsChecked = true;
			}
		}
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
			ConfigControler.CreateAlluserConfigFile();
			ConfigControler.SetAlluserConfigValue("DigitalScoringSymbolAutoSize", radioButton1.IsChecked.ToString());
            ConfigControler.SetAlluserConfigValue("DigitalScoringUseHandwriteSymbol", radioButton3.IsChecked.ToString());

			// Setting DialogResult closes a window shown with ShowDialog and returns this value to
			// the caller.
			DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
			DialogResult = false;
        }
    }
	#endregion
}
