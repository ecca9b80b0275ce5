using System.Drawing;
using System.Windows.Forms;

namespace Core.Forms
{
    /// <summary>
    /// バージョン情報ダイアログ(Windows Forms)です。ロゴ、製品名、バージョン、著作権、会社名と動作環境を表示します。
    /// </summary>
    public class AboutBox : Form
    {
        public AboutBox(Bitmap logoBitmap, string productName, string versionString, string copyright, string companyName)
        {
            this.Text = productName + "のバージョン情報";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(440, 300);

            var logo = new PictureBox
            {
                Image = logoBitmap,
                SizeMode = PictureBoxSizeMode.Zoom,
                Location = new Point(12, 12),
                Size = new Size(96, 96),
            };
            var labels = new[] { productName, "バージョン:" + versionString, copyright, companyName };
            for (int i = 0; i < labels.Length; i++)
            {
                this.Controls.Add(new Label
                {
                    Text = labels[i],
                    AutoSize = true,
                    Location = new Point(120, 12 + i * 24),
                });
            }
            var details = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Location = new Point(12, 116),
                Size = new Size(416, 136),
                Text = AboutText.getAboutText(true).Replace("\n", "\r\n").Replace("\r\r\n", "\r\n"),
            };
            var ok = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(353, 262),
                Size = new Size(75, 26),
            };
            this.Controls.Add(logo);
            this.Controls.Add(details);
            this.Controls.Add(ok);
            this.AcceptButton = ok;
            this.CancelButton = ok;
        }
    }
}
