/*
 * Wraps a WPF window so callers can reach its Grid and show it modally.
 */
using System.Windows;
using System.Windows.Controls;


using System.Windows.Interop;

using System.Data.SqlClient;


 

namespace DigitalScoring
{
    /// <summary>
    /// Interaction logic for dammyWindow.xaml
    /// </summary>
    public partial class dammyWindow : Window
    {
        public dammyWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands callers the XAML-named grid canvas1, so they can fill it before showing the
        /// window.
        /// </summary>
        public Grid canvas
        {
            get { return canvas1; }
        }

        /// <summary>
        /// Hides Window.ShowDialog with a void version that drops the dialog result.
        /// </summary>
        public void ShowDialog()
        {
            base.ShowDialog();
            Close();
        }
    }
}
