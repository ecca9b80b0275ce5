using System.Windows;
using System.Windows.Controls;

namespace Core
{
    /// <summary>
    /// パスワードを入力するウィンドウ(WPF)です。
    /// new WindowInputPassword(isForAdmin) はパスワードの設定：新しいパスワードを確認とあわせて2回入力し、
    /// OKで閉じると password に入ります（AllowBlank なら空でよく、空は解除）。
    /// ShowDialog(owner, password) はパスワードの確認：入力が一致したときだけ true を返します。
    /// </summary>
    public class WindowInputPassword : Window
    {
        private readonly PasswordBox pbxPassword = new PasswordBox { Margin = new Thickness(0, 0, 0, 8) };
        private readonly PasswordBox pbxConfirm = new PasswordBox { Margin = new Thickness(0, 0, 0, 8) };
        private readonly string correctPassword;
        private readonly bool isSetting;

        /// <summary>空のパスワードを受け付けるか（設定のとき）</summary>
        public bool AllowBlank { get; set; }

        /// <summary>設定するパスワード（設定のとき。開く前は今のパスワード）</summary>
        public string password { get; set; }

        /// <summary>パスワードの設定</summary>
        public WindowInputPassword(bool isForAdmin)
            : this(true, null, (isForAdmin ? "管理者" : "採点者") + "の新しいパスワードを入力してください。")
        {
        }

        private WindowInputPassword(bool isSetting, string correctPassword, string message)
        {
            this.isSetting = isSetting;
            this.correctPassword = correctPassword;
            this.Title = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
            this.Width = 360;
            this.SizeToContent = SizeToContent.Height;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.ShowInTaskbar = false;

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(pbxPassword);
            if (isSetting)
            {
                panel.Children.Add(new TextBlock { Text = "確認のため、もう一度入力してください。", Margin = new Thickness(0, 0, 0, 4) });
                panel.Children.Add(pbxConfirm);
            }
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            var ok = new Button { Content = "OK", Width = 80, IsDefault = true };
            var cancel = new Button { Content = "キャンセル", Width = 80, Margin = new Thickness(6, 0, 0, 0), IsCancel = true };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            this.Content = panel;

            ok.Click += (sender, e) => commit();
            this.Loaded += (sender, e) => pbxPassword.Focus();
        }

        private void commit()
        {
            string title = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
            if (!isSetting)
            {
                if (pbxPassword.Password != (correctPassword ?? ""))
                {
                    MessageBox.Show(this, "パスワードが違います。", title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    pbxPassword.Clear();
                    pbxPassword.Focus();
                    return;
                }
                this.DialogResult = true;
                return;
            }
            if (pbxPassword.Password.Length == 0 && !AllowBlank)
            {
                MessageBox.Show(this, "パスワードを入力してください。", title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (pbxPassword.Password != pbxConfirm.Password)
            {
                MessageBox.Show(this, "確認のパスワードが一致しません。", title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                pbxConfirm.Clear();
                pbxConfirm.Focus();
                return;
            }
            this.password = pbxPassword.Password;
            this.DialogResult = true;
        }

        /// <summary>パスワードの確認：owner の上で入力させ、password と一致したときだけ true。</summary>
        public static bool? ShowDialog(Window owner, string password)
        {
            var window = new WindowInputPassword(false, password, "パスワードを入力してください。");
            if (owner != null && owner.IsLoaded)
            {
                window.Owner = owner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            return window.ShowDialog();
        }
    }
}
