using System.Drawing;
using System.Windows.Forms;

namespace CommonSettingIF
{
    /// <summary>
    /// ScanSnap Home 環境で、連携方法を自動スキャンに切り替えたことを知らせる案内ダイアログ。
    /// OK で連携を続け、Cancel で ScanSnap との連携をやめる。
    /// </summary>
    public class FormScanSnapHome : Form
    {
        public FormScanSnapHome()
        {
            this.Text = "ScanSnap Home との連携について";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(420, 150);

            Label label = new Label();
            label.Text = "ScanSnap Home をお使いのため、連携方法を自動スキャンに変更しました。" + System.Environment.NewLine
                + "自動スキャンで ScanSnap との連携を続けますか？";
            label.Location = new Point(16, 16);
            label.Size = new Size(388, 80);
            this.Controls.Add(label);

            Button btnOK = new Button();
            btnOK.Text = "連携する";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(216, 108);
            btnOK.Size = new Size(90, 28);
            this.Controls.Add(btnOK);

            Button btnCancel = new Button();
            btnCancel.Text = "連携しない";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(314, 108);
            btnCancel.Size = new Size(90, 28);
            this.Controls.Add(btnCancel);

            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }
    }
}
