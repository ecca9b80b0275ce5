using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Core.Forms
{
    /// <summary>
    /// エラーを知らせるウィンドウ(WPF)です。メッセージと、開いて見られる詳細(例外の内容など)を表示します。
    /// </summary>
    public class ErrorMessageWindow : Window
    {
        public ErrorMessageWindow(string title, string message, string detail)
        {
            this.Title = title;
            this.Width = 520;
            this.SizeToContent = SizeToContent.Height;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.ShowInTaskbar = false;

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            if (!string.IsNullOrEmpty(detail))
            {
                panel.Children.Add(new Expander
                {
                    Header = "詳細",
                    Content = new TextBox
                    {
                        Text = detail,
                        IsReadOnly = true,
                        TextWrapping = TextWrapping.NoWrap,
                        Height = 200,
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    },
                });
            }
            var ok = new Button { Content = "OK", Width = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true, IsCancel = true };
            ok.Click += (sender, e) => this.Close();
            panel.Children.Add(ok);
            this.Content = panel;
        }

        /// <summary>ownerのWPFウィンドウの上にモーダルで表示します。</summary>
        public static void Show(Window owner, string title, string message, string detail = "")
        {
            var window = new ErrorMessageWindow(title, message, detail);
            if (owner != null && owner.IsLoaded)
            {
                window.Owner = owner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            window.ShowDialog();
        }

        /// <summary>ownerのWindows Formsのフォームの上にモーダルで表示します。</summary>
        public static void Show(System.Windows.Forms.IWin32Window owner, string title, string message, string detail = "")
        {
            var window = new ErrorMessageWindow(title, message, detail);
            if (owner != null)
            {
                new WindowInteropHelper(window).Owner = owner.Handle;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            window.ShowDialog();
        }
    }
}
