/*
 * Shows a password dialog that works in one of two modes, depending on whether expectedPassword is
 * set. The static ShowDialog sets it, and OK then closes with true only when the typed text
 * matches it. An instance opened directly leaves it null: Window_Loaded prefills the box from
 * password, and OK copies the typed text back into password, refusing blank input unless
 * AllowBlank is set.
 */
using System.Windows;

namespace Core
{
    /// <summary>
    /// パスワードの入力。ShowDialog(owner, password) は入力が password と一致したときだけ true を返す（照合）。
    /// インスタンスを作って password を入れて開くと、それを初期値として新しいパスワードを入力させ、OKで password に入れる（設定）。
    /// </summary>
    public partial class WindowInputPassword : Window
    {
        /// <summary>
        /// 設定：開いたときの値、OKで入力した値。照合では使わない。
        /// </summary>
        public string password;

        /// <summary>
        /// 空のパスワードでOKできるか
        /// </summary>
        public bool AllowBlank { get; set; }

        /// <summary>
        /// 照合するパスワード（照合のときだけ入る）
        /// </summary>
        private string expectedPassword;

        public WindowInputPassword(bool isForAdmin)
        {
            InitializeComponent();
            tblMessage.Text = isForAdmin ? "管理者のパスワードを入力してください。" : "採点者のパスワードを入力してください。";
        }

        /// <summary>
        /// パスワードを入力させ、password と一致すれば true、違えば知らせて入力し直し、キャンセルなら false
        /// </summary>
        public static bool? ShowDialog(Window owner, string password)
        {
            WindowInputPassword window = new WindowInputPassword(true);
            window.tblMessage.Text = "パスワードを入力してください。";
            // A null password is turned into "", so expectedPassword is never null in this path
            // and OK always takes the matching branch; with "" only an empty input matches.
            window.expectedPassword = password ?? "";
            // A null or not-yet-loaded owner is simply not assigned, and the dialog opens without
            // an owner.
            if (owner != null && owner.IsLoaded)
            {
                window.Owner = owner;
            }
            return window.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefilling happens only in setting mode; in matching mode the box always starts
            // empty.
            if (expectedPassword == null && password != null)
            {
                pbxPassword.Password = password;
            }
            pbxPassword.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string input = pbxPassword.Password;
            if (expectedPassword != null)
            {
                // On a mismatch the dialog stays open with the box cleared, so closing it some
                // other way is the only route to a non-true result.
                if (input != expectedPassword)
                {
                    MessageBox.Show(this, "パスワードが違います。", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    pbxPassword.Clear();
                    pbxPassword.Focus();
                    return;
                }
            }
            else
            {
                if (!AllowBlank && string.IsNullOrEmpty(input))
                {
                    MessageBox.Show(this, "パスワードを入力してください。", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                password = input;
            }
            // Assigning DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
