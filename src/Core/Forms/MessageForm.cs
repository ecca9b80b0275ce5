using System;
using System.Drawing;
using System.Windows.Forms;

namespace Core.Forms
{
	/// <summary>
	/// A message box for long messages: the text sits in a scrolling read-only box, so a list of
	/// many question names stays readable, with the usual buttons and icon below it.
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
			this.ClientSize = new Size(460, 260);

			PictureBox iconBox = new PictureBox { Location = new Point(12, 12), Size = new Size(32, 32) };
			Icon systemIcon = GetSystemIcon(icon);
			if (systemIcon != null)
			{
				iconBox.Image = systemIcon.ToBitmap();
			}

			TextBox textBox = new TextBox
			{
				Location = new Point(56, 12),
				Size = new Size(392, 196),
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Vertical,
				BorderStyle = BorderStyle.None,
				BackColor = this.BackColor,
				TabStop = false,
				Text = (text ?? "").Replace("\r\n", "\n").Replace("\n", Environment.NewLine),
			};

			FlowLayoutPanel buttonPanel = new FlowLayoutPanel
			{
				FlowDirection = FlowDirection.RightToLeft,
				Location = new Point(12, 218),
				Size = new Size(436, 32),
			};
			DialogResult[] results = GetResults(buttons);
			Button[] buttonControls = new Button[results.Length];
			// Added right to left, so the last result goes in first.
			for (int i = results.Length - 1; i >= 0; i--)
			{
				buttonControls[i] = new Button { Text = GetButtonText(results[i]), DialogResult = results[i], Width = 88 };
				buttonPanel.Controls.Add(buttonControls[i]);
			}

			int defaultIndex = defaultButton == MessageBoxDefaultButton.Button3 ? 2 : defaultButton == MessageBoxDefaultButton.Button2 ? 1 : 0;
			if (defaultIndex >= buttonControls.Length) defaultIndex = 0;
			this.AcceptButton = buttonControls[defaultIndex];
			// Closing the window answers Cancel or No when the box offers one, as MessageBox does.
			foreach (Button button in buttonControls)
			{
				if (button.DialogResult == DialogResult.Cancel || (button.DialogResult == DialogResult.No && this.CancelButton == null))
				{
					this.CancelButton = button;
				}
			}

			this.Controls.Add(iconBox);
			this.Controls.Add(textBox);
			this.Controls.Add(buttonPanel);
			this.ActiveControl = buttonControls[defaultIndex];
		}

		/// <summary>
		/// Shows the message modally and returns the button the user chose.
		/// </summary>
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			using (MessageForm form = new MessageForm(text, caption, buttons, icon, defaultButton))
			{
				return form.ShowDialog();
			}
		}

		private static DialogResult[] GetResults(MessageBoxButtons buttons)
		{
			switch (buttons)
			{
				case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
				case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
				case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
				case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
				case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
				default: return new[] { DialogResult.OK };
			}
		}

		private static string GetButtonText(DialogResult result)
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

		private static Icon GetSystemIcon(MessageBoxIcon icon)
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
