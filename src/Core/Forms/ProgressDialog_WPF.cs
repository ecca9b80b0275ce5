using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;

namespace Core
{
    /// <summary>
    /// 処理の進み具合を表示するダイアログ(WPF)です。表示されると渡された処理をBackgroundWorkerCustomで実行し、
    /// 終わると閉じます。処理で起きた例外はShowDialogの呼び出し元にそのまま投げ直します。
    /// </summary>
    public class ProgressDialog_WPF : Window
    {
        /// <summary>進捗の文字表示の形式</summary>
        public enum ValueStyle
        {
            /// <summary>バーのみ</summary>
            Normal,
            /// <summary>百分率</summary>
            PERSENTAGE,
            /// <summary>件数と百分率</summary>
            CountAndPercent,
            /// <summary>画像の枚数</summary>
            Image,
        }

        private readonly BackgroundWorkerCustom worker = new BackgroundWorkerCustom();
        private readonly ProgressBar progressBar = new ProgressBar { Height = 18, Minimum = 0 };
        private readonly TextBlock valueText = new TextBlock { Margin = new Thickness(0, 6, 0, 0), HorizontalAlignment = HorizontalAlignment.Center };
        private readonly ValueStyle valueStyle;
        private Exception error;
        private bool completed;

        private ProgressDialog_WPF(DoWorkEventHandler doWork, bool canCancel, ValueStyle valueStyle, int percentMax, string title, string message, long maxValue)
        {
            this.valueStyle = valueStyle;
            this.Title = title ?? ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
            this.Width = 360;
            this.SizeToContent = SizeToContent.Height;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.WindowStyle = WindowStyle.ToolWindow;
            this.progressBar.Maximum = percentMax;

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = message ?? "処理中です。しばらくお待ちください。", TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(progressBar);
            panel.Children.Add(valueText);
            if (canCancel)
            {
                var cancel = new Button { Content = "キャンセル", Width = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
                cancel.Click += (sender, e) => { worker.CancelAsync(); cancel.IsEnabled = false; };
                panel.Children.Add(cancel);
            }
            this.Content = panel;
            if (valueStyle == ValueStyle.Normal)
            {
                valueText.Visibility = Visibility.Collapsed;
            }

            worker.DoWork += doWork;
            worker.ProgressChanged += (sender, e) => ShowProgress(e.ProgressPercentage);
            worker.RunWorkerCompleted += (sender, e) =>
            {
                error = e.Error;
                completed = true;
                this.Close();
            };
            this.ContentRendered += (sender, e) =>
            {
                worker.SetMaxValue(maxValue);
                worker.RunWorkerAsync();
            };
            // 処理が終わるまでは閉じない
            this.Closing += (sender, e) => e.Cancel = !completed;
        }

        private void ShowProgress(int percent)
        {
            progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, percent));
            switch (valueStyle)
            {
                case ValueStyle.PERSENTAGE:
                    valueText.Text = percent + "%";
                    break;
                case ValueStyle.CountAndPercent:
                    valueText.Text = worker.CurrentValue + " / " + worker.MaxValue + " (" + percent + "%)";
                    break;
                case ValueStyle.Image:
                    valueText.Text = worker.CurrentValue + " / " + worker.MaxValue + " 枚";
                    break;
            }
        }

        /// <summary>DoWorkのsenderから、進捗を報告できるBackgroundWorkerCustomを取り出します。</summary>
        public static BackgroundWorkerCustom GetBackgroundWorker(object sender)
        {
            return (BackgroundWorkerCustom)sender;
        }

        /// <summary>ownerの中央に表示して処理を実行します。</summary>
        public static void ShowDialog(DoWorkEventHandler doWork, Window owner, bool canCancel = false, ValueStyle valueStyle = ValueStyle.Normal)
        {
            var dialog = new ProgressDialog_WPF(doWork, canCancel, valueStyle, 100, null, null, 100);
            if (owner != null && owner.IsLoaded)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            Run(dialog);
        }

        /// <summary>画面上のlocation(左上)に表示して処理を実行します。maxValueは進捗の全件数です。</summary>
        public static void ShowDialog(DoWorkEventHandler doWork, Window owner, System.Drawing.Point location, bool canCancel = false, ValueStyle valueStyle = ValueStyle.Normal, int percentMax = 100, string title = null, string message = null, long maxValue = 100)
        {
            var dialog = new ProgressDialog_WPF(doWork, canCancel, valueStyle, percentMax, title, message, maxValue);
            if (owner != null && owner.IsLoaded)
            {
                dialog.Owner = owner;
            }
            dialog.WindowStartupLocation = WindowStartupLocation.Manual;
            dialog.Left = location.X;
            dialog.Top = location.Y;
            Run(dialog);
        }

        private static void Run(ProgressDialog_WPF dialog)
        {
            try
            {
                dialog.ShowDialog();
            }
            finally
            {
                dialog.worker.Dispose();
            }
            if (dialog.error != null)
            {
                ExceptionDispatchInfo.Capture(dialog.error).Throw();
            }
        }
    }
}
