/*
 * Lets the user register a license by picking a file or by dropping one on the button, with the
 * file handling done by RegistLicenseWindowFromFileModel. Either path closes the window with
 * DialogResult true when the model reports success, which is what the other license windows wait
 * for. Any exception is written to a Log folder and shown in an error window, leaving this window
 * open for another attempt. Drag-over feedback is delegated to the model as well.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using LicenseIF;
using Definition.License;
using Core;
using Core.Forms;

namespace LicenseUI
{
    /// <summary>
    /// ライセンスファイル登録画面
    /// </summary>
    public partial class RegistLicenseWindowFromFile : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RegistLicenseWindowFromFile()
        {
            this.InitializeComponent();

            //データ設定
            this.DataContext = new RegistLicenseWindowFromFileModel();
        }


        private void button1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The model gets this window and returns true only when a license was registered;
                // false leaves the window open without a result.
                if ((this.DataContext as RegistLicenseWindowFromFileModel).SelectLicenseFile(this))
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Log folder is the configured root save directory when it exists, otherwise the
                // desktop. For example, a configured folder that has since been deleted sends the
                // log to Desktop\Log.
                string savePath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (savePath == null || Directory.Exists(savePath) == false)
                {
                    savePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                savePath = System.IO.Path.Combine(savePath, "Log");
                OutputException.OutputExceptionFile(ex, savePath, true);
                // Shows the full exception text, stack trace included, under the application name
                // from the app configuration.
                ErrorMessageWindow.Show(
                    this,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    "ライセンスの登録に失敗しました。",
                    ex.ToString()
                    );
            }
        }

        private void button1_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Mirrors the click path, except that the model reads the dropped data from the
                // event arguments.
                if ((this.DataContext as RegistLicenseWindowFromFileModel).DropLicenseFile(e))
                {
                    //DialogResult返却
                    this.DialogResult = true;
                    //画面を閉じる
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Same log location rule as the click handler: the configured save directory when
                // present, the desktop otherwise.
                string savePath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (savePath == null || Directory.Exists(savePath) == false)
                {
                    savePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                savePath = System.IO.Path.Combine(savePath, "Log");
                OutputException.OutputExceptionFile(ex, savePath, true);
                ErrorMessageWindow.Show(
                    this,
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    "ライセンスの登録に失敗しました。",
                    ex.ToString()
                    );
            }
        }

        /// <summary>
        /// Delegated to the model, which receives the drag arguments before any drop reaches
        /// button1_Drop.
        /// </summary>
        private void button1_PreviewDragOver(object sender, DragEventArgs e)
        {
            (this.DataContext as RegistLicenseWindowFromFileModel).PreviewDragOver(e);
        }
    }
}
