/*
 * Dialog that edits a proxy address and port, starting from the given values; OK stores the
 * trimmed text in the properties and closes it with DialogResult true.
 */
using System.Windows;

namespace MarkKun3
{
    /// <summary>
    /// プロキシ（アドレスとポート）の設定。空のままならプロキシを使わない。
    /// </summary>
    public partial class WindowProxySetting : Window
    {
        public string IpAddress { get; private set; }
        public string Port { get; private set; }

        public WindowProxySetting(string ipAddress, string port)
        {
            InitializeComponent();
            IpAddress = ipAddress;
            Port = port;
            tbxIpAddress.Text = ipAddress;
            tbxPort.Text = port;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Trimmed, so a field holding only spaces is stored as an empty string.
            IpAddress = tbxIpAddress.Text.Trim();
            Port = tbxPort.Text.Trim();
            DialogResult = true;
        }
    }
}
