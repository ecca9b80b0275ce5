/*
 * WPF dialog titled with the application's display name setting, with a hyperlink to a help page
 * in a Components folder beside the entry executable. Callers open it only through the static
 * ShowDialog, because the constructor is private; Cancel closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Core
{
    /// <summary>
    /// SetScanSnapAutoConnectSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SetScanSnapAutoConnectSettingWindow : Window
    {
        private SetScanSnapAutoConnectSettingWindow()
        {
            InitializeComponent();
            this.Title = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
            setHyperLink();
        }


        private void setHyperLink()
        {
            Assembly ent = Assembly.GetEntryAssembly();
            // The path is based on the entry assembly's location rather than this library's, so
            // the help files must sit beside the launching executable.
            string dirPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ent.Location), "Components");
            string downDir = System.IO.Path.Combine(dirPath, "scansnapautoconnecthelp");
            hyperlink.NavigateUri = new Uri(System.IO.Path.Combine(downDir, "f2.html")); 
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("未実装");
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passes the link's URI to Process.Start and marks the event as handled.
            System.Diagnostics.Process.Start(new ProcessStartInfo(hyperlink.NavigateUri.ToString()));
            e.Handled = true;
        }

        public static void ShowDialog(Window owner)
        {
            SetScanSnapAutoConnectSettingWindow myself = new SetScanSnapAutoConnectSettingWindow();
            // Owner is set before the modal ShowDialog so the dialog belongs to the calling
            // window.
            myself.Owner = owner;
            myself.ShowDialog();
        }
    }
}
