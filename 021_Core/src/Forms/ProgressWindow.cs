using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Core
{
    /// <summary>
    /// 帳票出力などの長い処理の間、件数の進み具合を表示するウィンドウ(WPF)です。
    /// 呼び出し元のスレッドで処理を続けながら使うので、値を変えた後はDoEventsで描画させます。
    /// Closableがfalseの間はユーザーが閉じられません。Disposeで閉じます。
    /// </summary>
    public class ProgressWindow : Window, IDisposable
    {
        private readonly ProgressBar progressBar = new ProgressBar { Height = 18, Minimum = 0, Maximum = 1 };
        private readonly TextBlock valueText = new TextBlock { Margin = new Thickness(0, 6, 0, 0), HorizontalAlignment = HorizontalAlignment.Center };
        private bool disposed;
        private bool closed;

        public ProgressWindow()
        {
            this.Title = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
            // 表示前に位置を計算するので、大きさは最初から決めておく
            this.Width = 360;
            this.Height = 110;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.WindowStyle = WindowStyle.ToolWindow;
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Topmost = true;

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(progressBar);
            panel.Children.Add(valueText);
            this.Content = panel;
            ShowValue();

            this.Closing += (sender, e) => e.Cancel = !Closable;
            this.Closed += (sender, e) => closed = true;
        }

        /// <summary>trueのときだけ閉じられます。</summary>
        public bool Closable { get; set; }

        /// <summary>処理する件数</summary>
        public double Maximum
        {
            get { return progressBar.Maximum; }
            set { progressBar.Maximum = value; ShowValue(); }
        }

        /// <summary>処理済みの件数</summary>
        public double Value
        {
            get { return progressBar.Value; }
            set { progressBar.Value = value; ShowValue(); }
        }

        private void ShowValue()
        {
            valueText.Text = progressBar.Value + " / " + progressBar.Maximum;
        }

        /// <summary>
        /// 溜まっている描画などのメッセージを処理します。
        /// </summary>
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            Closable = true;
            if (IsLoaded && !closed)
            {
                Close();
            }
        }
    }
}
