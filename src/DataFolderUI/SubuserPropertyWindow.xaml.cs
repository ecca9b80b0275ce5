/*
 * Modal dialog that checks a new subuser's trimmed name and license code against the entity given
 * at construction, using UserRegister. Invalid input shows the alert text from UserRegister and
 * keeps the dialog open. Valid input closes it with DialogResult true, and the owning window then
 * reads the text boxes itself to add the subuser.
 */
using System;
using System.Windows;

namespace DataFolderUI
{
    /// <summary>
    /// SubuserPropertyWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SubuserPropertyWindow : Window
    {
        private Definition.DataFolderUserEntity entity;

        public SubuserPropertyWindow(Definition.DataFolderUserEntity entity)
        {
            this.InitializeComponent();
            this.entity = entity;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var userName = this.tbxUserName.Text.Trim();
            var userLicenseCode = this.tbxLicenseCode.Text.Trim();

            // Trimmed values are checked, so leading or trailing spaces never reach the check.
            bool flag = DataFolderIF.UserRegister.CheckRegistableSubuser(userName, userLicenseCode, this.entity);

            if (flag == false)
            {
                MessageBox.Show(
                    messageBoxText: DataFolderIF.UserRegister.GetRegistSubuserAlert(userName, userLicenseCode, this.entity),
                    caption: Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", string.Empty),
                    button: MessageBoxButton.OK,
                    icon: MessageBoxImage.Asterisk);
                return;
            }

            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
