/*
 * Shows a modal "about" dialog built from a logo bitmap and product strings, and fills its details
 * text box from Core.AboutText.getAboutText(true) once the window has loaded. Two static Show
 * overloads create the window and attach it to its owner: a WPF owner is set directly and also
 * lends its icon, while a WinForms owner is linked through its native window handle.
 * SetReadSettingConnectionString stands apart from the dialog. It builds a connection string for
 * READSETTING.SSDATA under a given root folder, and first copies a seed file from the Components
 * folder beside the executing assembly if the target file is missing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace CommonSettingUI.Forms
{
    /// <summary>
    /// AboutBoxWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutBoxWindow : Window
    {
        string versionString;

        public AboutBoxWindow(Bitmap logoBitmap, string productName, string versionString, string copyright, string companyName)
        {
            InitializeComponent();
            // Window.Icon-style WPF image controls need an ImageSource, so the System.Drawing
            // bitmap is handed over as a GDI bitmap handle and converted to a BitmapSource.
            img.Source = Imaging.CreateBitmapSourceFromHBitmap(
                logoBitmap.GetHbitmap(),
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            this.Title = productName + "のバージョン情報";
            labelProductName.Content = productName;
            this.versionString = versionString;
            labelVersion.Content = "バージョン:" + this.versionString;
            labelCopyright.Content = copyright;
            labelCompanyName.Content = companyName;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        public static void Show(Window owner, Bitmap logoBitmap, string productName, string versionString, string copyright, string companyName)
        {
            AboutBoxWindow fDlg = new AboutBoxWindow(logoBitmap, productName, versionString, copyright, companyName);
            fDlg.Owner = owner;
            // The dialog reuses the owner's icon, so it shows the same icon as the window that
            // opened it.
            fDlg.Icon = owner.Icon;
            fDlg.ShowDialog();
        }

        public static void Show(System.Windows.Forms.Form owner, Bitmap logoBitmap, string productName, string versionString, string copyright, string companyName)
        {
            AboutBoxWindow fDlg = new AboutBoxWindow(logoBitmap, productName, versionString, copyright, companyName);
            // A WinForms form cannot be assigned to Window.Owner, so the form's native handle
            // becomes the owner through WindowInteropHelper; this must happen before ShowDialog to
            // keep the dialog above the form.
            WindowInteropHelper wih = new WindowInteropHelper(fDlg);
            wih.Owner = owner.Handle;
            fDlg.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The details text is filled in the Loaded handler rather than in the constructor, so
            // it is only built when the window actually opens.
            var aboutText = Core.AboutText.getAboutText(true);
            this.tBoxDetails.Text = aboutText;
        }

        public string SetReadSettingConnectionString(string rootSaveDirectoryPath)
        {
            // The folder of the executing assembly is the base for the seed file's path.
            string exeFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var readSettingFile = Path.Combine(rootSaveDirectoryPath, "READSETTING.SSDATA");
            // 条件指定したConnectionStringを作る
            string connString = "Data Source=" + readSettingFile + ";Cache=Shared;PRAGMA journal_mode=WAL;";

            // rootフォルダにファイルがなければ、初期ファイルをコピーしておく
            if (!System.IO.File.Exists(readSettingFile))
            {
                var readSettingFileInsSrc = Path.Combine(Path.Combine(exeFilePath, "Components"), "READSETTING.SSDATA");
                // No overwrite flag is needed here, because this runs only when the target file
                // does not exist; File.Copy throws if the seed file is absent.
                System.IO.File.Copy(readSettingFileInsSrc, readSettingFile);
            }
            return connString;
        }
    }
}
