/*
 * Read dialog for fixed-format sheets, which adds a choice to read the correct answers. The
 * allocation checkbox can be used only while that choice is ticked. Read and Cancel set
 * DialogResult to true or false, and the caller then reads both properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuestionSettingUI
{
    /// <summary>
    /// ReadSheetSettingWindow_forFixedFormatSheet.xaml の相互作用ロジック
    /// </summary>
    public partial class ReadSheetSettingWindow_forFixedFormatSheet : Window
    {
        public ReadSheetSettingWindow_forFixedFormatSheet()
        {
            InitializeComponent();
        }

        //参照ファイルを配点設定まで読込するかどうか
        public int GetReadCount
        {
            get
            {
                // The value is 2 only if the allocation box is ticked, and that box can only be
                // ticked while correct answers are chosen.
                if (cbxReadAllocation.IsChecked == true)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
        }
        //正答を読込するかどうか
        public bool GetCorrectAnswer
        {
            get
            {
                // A null check state counts as false.
                return cbxReadCorrectAnswer.IsChecked == true;
            }
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void cbxReadCorrectAnswer_Checked(object sender, RoutedEventArgs e)
        {
            // This only re-enables the allocation box and leaves it unticked, so the user still
            // makes that choice.
            cbxReadAllocation.IsEnabled = true;
        }

        private void cbxReadCorrectAnswer_Unchecked(object sender, RoutedEventArgs e)
        {
            cbxReadAllocation.IsEnabled = false;
            // Clearing the tick as well as disabling the box keeps GetReadCount at 1 whenever
            // correct answers are not read. A tick left from earlier would otherwise still count.
            cbxReadAllocation.IsChecked = false;
        }
    }
}
