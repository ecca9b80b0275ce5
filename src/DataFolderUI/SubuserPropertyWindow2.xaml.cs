/*
 * Single-field variant of the subuser dialog: only the trimmed user name is checked, through the
 * _PP methods of UserRegister, against the entity from the constructor. A failed check shows the
 * alert and leaves the dialog open. Success closes it with DialogResult true so the owner can read
 * tbxUserName.
 */
using System;
using System.Windows;

namespace DataFolderUI
{
    /// <summary>
    /// SubuserPropertyWindow2.xaml の相互作用ロジック
    /// </summary>
    public partial class SubuserPropertyWindow2 : Window
    {
        private Definition.DataFolderUserEntity entity;

        public SubuserPropertyWindow2(Definition.DataFolderUserEntity entity)
        {
            this.InitializeComponent();
            this.entity = entity;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var userName = this.tbxUserName.Text.Trim();
            var flag = DataFolderIF.UserRegister.CheckRegistableSubuser_PP(userName, this.entity);

            if(flag == false)
            {
                MessageBox.Show(
                    messageBoxText:DataFolderIF.UserRegister.GetRegistSubuserAlert_PP(userName,this.entity),
                    caption: Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", string.Empty),
                    button: MessageBoxButton.OK,
                    icon: MessageBoxImage.Exclamation);
                return;
            }
            // Reached only when the check passed; cancel goes through btnCancel_Click with false
            // instead.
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
