/*
 * Holds the state both halves of the form share: the designer's controls behind their event-wiring
 * properties, a loaded flag, and the download address.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;

namespace SetScanSnapSetting3
{
	[Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
	public partial class FormMain : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		[AccessedThroughProperty("btnClose")]
		private System.Windows.Forms.Button _btnClose;

		[AccessedThroughProperty("rTbxDirectDownload")]
		private System.Windows.Forms.RichTextBox _rTbxDirectDownload;

		/// <summary>
		/// Set only after the load handler returns; once true, closing the form ends the process
		/// with exit code -1.
		/// </summary>
		private bool isLoaded;

		private string dUrl;
	}
}
