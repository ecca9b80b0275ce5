using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace Core
{
    /// <summary>
    /// 処理中であることを示す小さなフォーム(Windows Forms)です。表示されると渡された処理をバックグラウンドで実行し、
    /// 終わると閉じます。処理で起きた例外はShowDialogの呼び出し元にそのまま投げ直します。
    /// </summary>
    public class FormLoadingRing : Form
    {
        /// <summary>
        /// Work starts on Shown from the UI thread, so RunWorkerCompleted runs back on that thread,
        /// and the form exists when it closes itself.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private readonly object argument;
        private Exception error;

        public FormLoadingRing(DoWorkEventHandler doWork, object argument = null)
        {
            this.argument = argument;
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.ClientSize = new Size(220, 70);
            this.ControlBox = false;

            this.Controls.Add(new Label { Text = "処理中です。しばらくお待ちください。", AutoSize = true, Location = new Point(12, 12) });
            // At x 12, a width of 196 leaves the same 12-unit margin on the right of the 220-wide
            // client area.
            this.Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Location = new Point(12, 38), Size = new Size(196, 18) });

            worker.DoWork += doWork;
            worker.RunWorkerCompleted += (sender, e) =>
            {
                error = e.Error;
                this.DialogResult = e.Error == null ? DialogResult.OK : DialogResult.Abort;
                this.Close();
            };
            this.Shown += (sender, e) => worker.RunWorkerAsync(this.argument);
        }

        /// <summary>
        /// This hides rather than overrides, so calling ShowDialog through a Form reference skips
        /// the rethrow.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            return ThrowIfFailed(base.ShowDialog());
        }

        public new DialogResult ShowDialog(IWin32Window owner)
        {
            return ThrowIfFailed(base.ShowDialog(owner));
        }

        private DialogResult ThrowIfFailed(DialogResult result)
        {
            if (error != null)
            {
                // The error is rethrown only after the dialog has closed, keeping the worker's
                // original stack trace.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                worker.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
