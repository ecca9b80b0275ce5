using System;
using System.Drawing;
using System.Windows.Forms;

namespace Core
{
    /// <summary>
    /// 帳票出力などの長い処理の間、件数の進み具合を表示する小さなウィンドウです(FormLoadingRingと同じく
    /// Windows Formsで作るので、WPFの画面からもWindows Formsの画面からも使えます)。
    /// 位置と大きさは画面座標(ピクセル)で、WPFの画面と同じくdoubleで受け渡します。
    /// 呼び出し元のスレッドで処理を続けながら使うので、値を変えた後はDoEventsで描画させます。
    /// Closableがfalseの間は閉じられません。Disposeで閉じます。
    /// </summary>
    public class ProgressWindow : IDisposable
    {
        private readonly Form form;
        private readonly ProgressBar progressBar;
        private readonly Label valueLabel;
        private double maximum = 1;
        private double value = 0;

        public ProgressWindow()
        {
            form = new Form
            {
                Text = ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                StartPosition = FormStartPosition.Manual,
                ShowInTaskbar = false,
                TopMost = true,
                ClientSize = new Size(360, 70),
            };
            progressBar = new ProgressBar { Left = 12, Top = 12, Width = 336, Height = 18, Minimum = 0 };
            valueLabel = new Label { Left = 12, Top = 40, Width = 336, Height = 20, TextAlign = ContentAlignment.MiddleCenter };
            form.Controls.Add(progressBar);
            form.Controls.Add(valueLabel);
            form.FormClosing += (sender, e) => e.Cancel = !Closable;
            ShowValue();
        }

        /// <summary>タイトル</summary>
        public string Title
        {
            get { return form.Text; }
            set { form.Text = value; }
        }

        public double Left
        {
            get { return form.Left; }
            set { form.Left = (int)Math.Round(value); }
        }

        public double Top
        {
            get { return form.Top; }
            set { form.Top = (int)Math.Round(value); }
        }

        public double Width
        {
            get { return form.Width; }
            set { form.Width = (int)Math.Round(value); }
        }

        public double Height
        {
            get { return form.Height; }
            set { form.Height = (int)Math.Round(value); }
        }

        /// <summary>trueのときだけ閉じられます。</summary>
        public bool Closable { get; set; }

        /// <summary>処理する件数</summary>
        public double Maximum
        {
            get { return maximum; }
            set { maximum = value; ShowValue(); }
        }

        /// <summary>処理済みの件数</summary>
        public double Value
        {
            get { return value; }
            set { this.value = value; ShowValue(); }
        }

        private void ShowValue()
        {
            // バーは件数を整数で持つので、件数が最大を超えた分は最大で止める
            progressBar.Maximum = Math.Max(1, (int)Math.Ceiling(maximum));
            progressBar.Value = Math.Max(0, Math.Min(progressBar.Maximum, (int)Math.Floor(value)));
            valueLabel.Text = value + " / " + maximum;
        }

        public void Show()
        {
            form.Show();
        }

        public void Close()
        {
            form.Close();
        }

        /// <summary>
        /// 溜まっている描画などのメッセージを処理します。
        /// </summary>
        public static void DoEvents()
        {
            Application.DoEvents();
        }

        public void Dispose()
        {
            Closable = true;
            form.Dispose();
        }
    }
}
