/*
 * Static Yes/No completion prompts that open an output location only when the user answers Yes.
 * The overloads differ in the owner type: none, a WinForms IWin32Window, or a WPF Window. The WPF
 * overloads turn MessageBoxResult into DialogResult Yes or No, so every overload returns the same
 * type. The overloads with four or more strings put the caption above the text as the body and use
 * formText as the window title. The last overload opens Explorer with one file selected.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Core.Forms
{
	public class OutputCompleteForm
	{
		public static DialogResult Show(string text, string caption, string outputFolderPath)
		{
			DialogResult dialogResult = MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
			if (dialogResult == DialogResult.Yes)
			{
				// The process is started only on Yes, and the result is returned either way so
				// callers can react to it.
				Process.Start(outputFolderPath);
			}
			return dialogResult;
		}

		public static DialogResult Show(string text, string caption, string outputFolderPath, Window owner)
		{
			// Any result other than Yes is reported as DialogResult.No.
			MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show(owner, text, caption, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
			if (messageBoxResult == MessageBoxResult.Yes)
			{
				Process.Start(outputFolderPath);
				return DialogResult.Yes;
			}
			return DialogResult.No;
		}

		public static DialogResult Show(string text, string caption, string formText, string outputFolderPath)
		{
			// For example, caption "Done" and text "3 files" give the body "Done\r\n3 files" under
			// the title formText.
			DialogResult dialogResult = MessageBox.Show(caption + "\r\n" + text, formText, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
			if (dialogResult == DialogResult.Yes)
			{
				Process.Start(outputFolderPath);
			}
			return dialogResult;
		}

		public static DialogResult Show(string text, string caption, string outputFolderPath, IWin32Window owner)
		{
			DialogResult dialogResult = MessageBox.Show(owner, text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
			if (dialogResult == DialogResult.Yes)
			{
				Process.Start(outputFolderPath);
			}
			return dialogResult;
		}

		public static DialogResult Show(string text, string caption, string formText, string outputFolderPath, IWin32Window owner)
		{
			DialogResult dialogResult = MessageBox.Show(owner, caption + "\r\n" + text, formText, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
			if (dialogResult == DialogResult.Yes)
			{
				Process.Start(outputFolderPath);
			}
			return dialogResult;
		}

		public static DialogResult Show(string text, string caption, string formText, string outputFolderPath, Window owner)
		{
			MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show(owner, caption + "\r\n" + text, formText, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
			if (messageBoxResult == MessageBoxResult.Yes)
			{
				Process.Start(outputFolderPath);
				return DialogResult.Yes;
			}
			return DialogResult.No;
		}

		public static DialogResult Show(string text, string caption, string formText, Window owner, string selectFilePath)
		{
			MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show(owner, text, caption, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
			if (messageBoxResult == MessageBoxResult.Yes)
			{
				// Explorer's /select switch opens the folder that contains the file with the file
				// highlighted. The path is quoted so spaces in it stay in one argument.
				Process.Start("EXPLORER.EXE", "/select," + "\"" + selectFilePath + "\"");
				return DialogResult.Yes;
			}
			return DialogResult.No;
		}
	}
}
