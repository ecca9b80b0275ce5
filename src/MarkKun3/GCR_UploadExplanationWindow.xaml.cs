/*
 * Dialog that lets the user pick one of two upload options and reports the choice through a public
 * field. Either option button sets selectedCourceType and then sets DialogResult to true. Cancel
 * sets DialogResult to false and leaves the field unchanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace MarkKun3
{
    /// <summary>
    /// GCR_UploadExplanationWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class GCR_UploadExplanationWindow : Window
    {
        public GCR_UploadExplanationWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// This is 0 for the btnSelectedCoureWork choice and 1 for btnNewCourseWork. It stays 0
        /// after Cancel, so callers should check DialogResult before reading it.
        /// </summary>
        public int selectedCourceType = 0;

        private void btnSelectedCoureWork_Click(object sender, RoutedEventArgs e)
        {
            selectedCourceType = 0;
            DialogResult = true;
        }

        private void btnNewCourseWork_Click(object sender, RoutedEventArgs e)
        {
            selectedCourceType = 1;
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
