using System.Windows.Forms;

namespace Core.Forms
{
	public class VersionForm
	{
		/// <summary>
		/// Shows the about box modally and returns its result once it is closed.
		/// </summary>
		public static DialogResult Show(System.Drawing.Bitmap logoBitmap, string productName, string versionString, string copyright, string companyName)
		{
			AboutBox aboutBox = new AboutBox(logoBitmap, productName, versionString, copyright, companyName);
			return aboutBox.ShowDialog();
		}
	}
}
