using System.Drawing;
using System.Windows.Forms;

namespace Core.Forms
{
	/// <summary>
	/// A message box as a Windows Forms form: the text stands in a read-only box that scrolls, so
	/// a long list (for example every row about to be deleted) stays readable. Buttons, icon and
	/// default button are given as for MessageBox.Show.
	/// </summary>
	public class MessageForm : Form
	{
		private MessageForm(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			this.Text = caption;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.ClientSize = new Size(460, 240);

			var iconBox = new PictureBox { Location = new Point(12, 12), Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.CenterImage };
			Icon systemIcon = getSystemIcon(icon);
			if (systemIcon != null)
			{
				iconBox.Image = systemIcon.ToBitmap();
			}
			var textBox = new TextBox
			{
				Location = new Point(56, 12),
				Size = new Size(392, 176),
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Vertical,
				BorderStyle = BorderStyle.None,
				BackColor = this.BackColor,
				TabStop = false,
				Text = text,
			};
			this.Controls.Add(iconBox);
			this.Controls.Add(textBox);

			DialogResult[] results = getResults(buttons);
			int right = this.ClientSize.Width - 12;
			Button[] buttonControls = new Button[results.Length];
			for (int i = results.Length - 1; i >= 0; i--)
			{
				var button = new Button { Text = getButtonText(results[i]), DialogResult = results[i], Size = new Size(88, 26) };
				button.Location = new Point(right - button.Width, this.ClientSize.Height - button.Height - 12);
				right -= button.Width + 8;
				buttonControls[i] = button;
				this.Controls.Add(button);
			}

			// The default button gets the focus and Enter; Esc answers like closing the box
			// (Cancel or No when the box has one, otherwise its only button).
			int defaultIndex = defaultButton == MessageBoxDefaultButton.Button3 ? 2 : defaultButton == MessageBoxDefaultButton.Button2 ? 1 : 0;
			if (defaultIndex >= buttonControls.Length)
			{
				defaultIndex = 0;
			}
			this.AcceptButton = buttonControls[defaultIndex];
			this.ActiveControl = buttonControls[defaultIndex];
			foreach (Button button in buttonControls)
			{
				if (button.DialogResult == DialogResult.Cancel || (button.DialogResult == DialogResult.No && buttons == MessageBoxButtons.YesNo))
				{
					this.CancelButton = button;
				}
			}
			if (buttonControls.Length == 1)
			{
				this.CancelButton = buttonControls[0];
			}
		}

		/// <summary>
		/// Shows the message modally and returns the button the user pressed.
		/// </summary>
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			using (var form = new MessageForm(text, caption, buttons, icon, defaultButton))
			{
				return form.ShowDialog();
			}
		}

		private static DialogResult[] getResults(MessageBoxButtons buttons)
		{
			switch (buttons)
			{
				case MessageBoxButtons.OKCancel:
					return new[] { DialogResult.OK, DialogResult.Cancel };
				case MessageBoxButtons.AbortRetryIgnore:
					return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
				case MessageBoxButtons.YesNoCancel:
					return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
				case MessageBoxButtons.YesNo:
					return new[] { DialogResult.Yes, DialogResult.No };
				case MessageBoxButtons.RetryCancel:
					return new[] { DialogResult.Retry, DialogResult.Cancel };
				default:
					return new[] { DialogResult.OK };
			}
		}

		private static string getButtonText(DialogResult result)
		{
			switch (result)
			{
				case DialogResult.Yes: return "はい(&Y)";
				case DialogResult.No: return "いいえ(&N)";
				case DialogResult.Cancel: return "キャンセル";
				case DialogResult.Abort: return "中止(&A)";
				case DialogResult.Retry: return "再試行(&R)";
				case DialogResult.Ignore: return "無視(&I)";
				default: return "OK";
			}
		}

		private static Icon getSystemIcon(MessageBoxIcon icon)
		{
			switch (icon)
			{
				case MessageBoxIcon.Error: return SystemIcons.Error;
				case MessageBoxIcon.Question: return SystemIcons.Question;
				case MessageBoxIcon.Warning: return SystemIcons.Warning;
				case MessageBoxIcon.Information: return SystemIcons.Information;
				default: return null;
			}
		}
	}
}
