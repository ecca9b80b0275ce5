/*
 * Wraps a raw window handle as an IWin32Window, for example to own message boxes.
 */
using System;
using System.Windows.Forms;

namespace Core.Forms
{
	public class parentForm : IWin32Window
	{
		public IntPtr Handle { get; set; }

		public parentForm(IntPtr handle)
		{
			Handle = handle;
		}
	}
}
