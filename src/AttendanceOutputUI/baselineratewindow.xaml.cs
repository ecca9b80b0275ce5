/*
 * A modal dialog edits a whole-number baseline rate from 0 to 100 through a text box and slider,
 * keeping them in step. Apply saves the value to application settings and records the checkbox
 * state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AttendanceOutputUI.Properties;

namespace AttendanceOutputUI
{
    /// <summary>
    /// baselineratewindow.xaml の相互作用ロジック
    /// </summary>
    public partial class BaselineRateWindow : Window
    {

        public int BaselineRateValue;
        public bool isDisplayStartingAlarm = false;

        /// <summary>
        /// The checkbox is shown only when isVisibleCheckbox is true, and only then takes the
        /// preset checked state.
        /// </summary>
        public BaselineRateWindow(int BaselineRateValue,bool isVisibleCheckbox,bool isCheckCheckbox=false)
        {
            InitializeComponent();
            this.BaselineRateValue = BaselineRateValue;
            if(isVisibleCheckbox)
            {
                cbxIsStartingAlarm.Visibility = Visibility.Visible;
                cbxIsStartingAlarm.IsChecked = isCheckCheckbox;

            }
        }


        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true makes ShowDialog return true. Cancel leaves it unset,
            // so ShowDialog returns false.
            DialogResult = true;
            this.BaselineRateValue = int.Parse(tbxSlideValue.Text);
            Settings.Default.BaselineRateValue = this.BaselineRateValue;
            Settings.Default.Save();

            isDisplayStartingAlarm = (bool)cbxIsStartingAlarm.IsChecked;

            this.Close();
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The slider starts from the value passed to the constructor.
            slider.Value = this.BaselineRateValue;
        }

        private void tbxSlideValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool ret = false;
            int result;
            // The typed text is appended to the current text. For example, "10" plus "5" gives
            // "105", which is over 100 and so is rejected.
            string str = tbxSlideValue.Text + e.Text;
            if (str.ToString().Length == 0) { ret = false; }
            ret = int.TryParse(str, out result);
            if (result > 100) ret = false;
            if (result < 0) ret = false;
            ret |= (str.ToString().Length == 0);
            e.Handled = !ret;
        }

        private void tbxSlideValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            int result = 0;
            // When parsing fails, result becomes 0, so empty or non-numeric text resets to "0".
            if (int.TryParse(tbxSlideValue.Text, out result))
            {
                if (result > 100) result = 100;
                if (result < 0) result = 0;
            }
            // The text is rewritten only when it differs. That stops the handler, which fires
            // again after the rewrite, from looping.
            if (tbxSlideValue.Text != result.ToString())
            {
                tbxSlideValue.Text = result.ToString();
                tbxSlideValue.CaretIndex = tbxSlideValue.Text.Length;
            }
            slider.Value = result;
        }
    }

}
