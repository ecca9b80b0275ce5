/*
 * Dialog that asks how much of a sheet to read. Read closes it with DialogResult true and Cancel
 * with false, and the caller then reads GetReadCount.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuestionSettingUI
{
    /// <summary>
    /// ReadSheetSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ReadSheetSettingWindow : Window
    {
        /// <summary>
        /// Returns 2 when the allocation checkbox is ticked and 1 otherwise. Because IsChecked is a
        /// nullable bool, an unset (null) state also gives 1.
        /// </summary>
        public int GetReadCount
        {
            get
            {
                if ( cbxReadAllocation.IsChecked == true)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
        }
        public ReadSheetSettingWindow()
        {
            InitializeComponent();
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
