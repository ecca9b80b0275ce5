using System.Drawing;
using System.Windows.Forms;

namespace CommonSettingIF
{
    /// <summary>
    /// 起動時に一度だけ出す案内ダイアログ。ScanSnapの自動スキャン設定に切り替えるかを尋ねる。
    /// OK で切り替え（レジストリへの書き込み）、Cancel で切り替えない。
    /// </summary>
    public class FormInformation : Form
    {
        public FormInformation()
            : this("自動スキャン設定のご案内",
                "ScanSnapでスキャンした画像を、このアプリケーションで自動的に読み取れるように設定できます。" + System.Environment.NewLine
                + "自動スキャン設定に変更しますか？",
                "設定する", "設定しない")
        {
        }

        /// <summary>
        /// 案内文と OK / Cancel の二つのボタンを持つダイアログ（FormScanSnapHome も同じ形）。
        /// </summary>
        protected FormInformation(string title, string message, string okText, string cancelText)
        {
            this.Text = title;
            // A fixed border with no maximize or minimize box keeps the 420 x 150 client area, so
            // the hard-coded positions below stay in place.
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(420, 150);

            Label label = new Label();
            label.Text = message;
            label.Location = new Point(16, 16);
            label.Size = new Size(388, 80);
            this.Controls.Add(label);

            Button btnOK = new Button();
            btnOK.Text = okText;
            // A button's DialogResult closes a modal ShowDialog with that result, so no click
            // handler is needed.
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(216, 108);
            btnOK.Size = new Size(90, 28);
            this.Controls.Add(btnOK);

            Button btnCancel = new Button();
            btnCancel.Text = cancelText;
            btnCancel.DialogResult = DialogResult.Cancel;
            // Cancel's right edge is at 404 (314 + 90), which leaves the same 16-pixel margin as
            // the label's left edge.
            btnCancel.Location = new Point(314, 108);
            btnCancel.Size = new Size(90, 28);
            this.Controls.Add(btnCancel);

            // Enter maps to OK and Esc maps to Cancel.
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }
    }
}
