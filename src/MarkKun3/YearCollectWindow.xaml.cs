/*
 * A WPF window that loads its XAML layout when constructed and closes itself when its end button's
 * click handler runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace MarkKun3
{
    /// <summary>
    /// YearCollectWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class YearCollectWindow : Window
    {
        public YearCollectWindow()
        {
            InitializeComponent();
        }

        private void btnEnd_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
