/*
 * Lets the user open a data folder as administrator or as scorer. Choosing scorer closes the
 * window at once; choosing administrator runs a check that depends on which constructor built the
 * window. With the boolean constructor, an admin user passes straight through and a non-admin is
 * asked whether to overwrite the admin information. With the password constructor, a non-empty
 * password must be entered, and an empty one leads to the same overwrite question.
 */
using System.Windows;
using Definition;

namespace DigiRakuUI
{
    /// <summary>
    /// 採点者の登録されたデータ保存先を開くときの、管理者か採点者かの選択。
    /// 管理者は、このPCの利用者がデータの管理者であるか、管理者にパスワードがあればそれを入力したときに選べる。
    /// 管理者でない利用者が、パスワードの無い管理者を選ぶと、管理者の情報を書き換えるか確かめる（OverrideAdminInfo）。
    /// 「データ保存先を変更」は ChangeDirectory を立てて閉じる（DialogResult は false）。
    /// </summary>
    public partial class WindowSelectAuthority : Window
    {
        public enum Authority
        {
            Admin,
            Scorer,
        }

        public Authority SelectedAuthority { get; private set; }

        /// <summary>管理者の情報をこのPCの利用者で書き換えるか</summary>
        public bool OverrideAdminInfo { get; private set; }

        /// <summary>データ保存先を選び直すか</summary>
        public bool ChangeDirectory { get; private set; }

        /// <summary>
        /// This is false whenever the password constructor was used.
        /// </summary>
        private readonly bool isAdminUser;
        private readonly string adminPassword;

        /// <param name="isAdminUser">このPCの利用者がデータの管理者か（違えば、管理者にパスワードは無い）</param>
        public WindowSelectAuthority(string connectionString, UserInfo userInfo, bool isAdminUser)
        {
            InitializeComponent();
            this.isAdminUser = isAdminUser;
        }

        /// <param name="adminPassword">管理者のパスワード（管理者を選ぶときに入力させる）</param>
        public WindowSelectAuthority(string connectionString, UserInfo userInfo, string adminPassword)
        {
            InitializeComponent();
            this.isAdminUser = false;
            this.adminPassword = adminPassword;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (rbtnScorer.IsChecked == true)
            {
                SelectedAuthority = Authority.Scorer;
                DialogResult = true;
                return;
            }

            SelectedAuthority = Authority.Admin;
            // An admin user needs no further check.
            if (!isAdminUser)
            {
                if (!string.IsNullOrEmpty(adminPassword))
                {
                    // Any result other than true keeps this window open with no DialogResult.
                    if (Core.WindowInputPassword.ShowDialog(this, adminPassword) != true)
                    {
                        return;
                    }
                }
                else
                {
                    string msg = "指定されているデータ保存先には、他のユーザーが作成したデータが存在します。\r\nデータの管理ユーザー情報を書き換えますか。" +
                        "\r\n\r\nこの操作を実行すると元の管理ユーザーはデータにアクセスできなくなります。\r\n実行してもよろしいですか。";
                    if (MessageBox.Show(this, msg, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    // Set only after the user agrees, and read by the caller together with
                    // SelectedAuthority Admin.
                    OverrideAdminInfo = true;
                }
            }
            DialogResult = true;
        }

        private void btnChangeDirectory_Click(object sender, RoutedEventArgs e)
        {
            ChangeDirectory = true;
            // Setting DialogResult closes the window; the caller tells this apart from a cancel
            // through ChangeDirectory.
            DialogResult = false;
        }
    }
}
