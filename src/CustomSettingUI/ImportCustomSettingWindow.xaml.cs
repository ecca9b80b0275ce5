/*
 * Hands a file import to ImporterViewModel, which is built from the user's root save directory and
 * the app display name. The dialog closes with DialogResult true only when the view model's Import
 * or Drop returns true. An exception from either path is logged to a Log folder and shown to the
 * user as a format error, and the dialog stays open.
 */
using CustomSettingIF;
using Core;
using System;
using System.Windows;

namespace CustomSettingUI
{
    /// <summary>
    /// ImportCustomSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ImportCustomSettingWindow : Window
    {
        private ImporterViewModel vm;
        public ImportCustomSettingWindow()
        {
            InitializeComponent();
            vm = new ImporterViewModel(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), this);
            this.DataContext = vm;
            // Loaded and DragOver go straight to the view model, and nothing here checks their
            // outcome.
            this.Loaded += vm.Window_Loaded;
            this.DragOver += vm.Window_DragOver;
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A false result leaves the dialog open with no message, so the user can retry or
                // cancel.
                if (vm.Import())
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                string path = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                // Falls back to the Desktop when the configured root is empty or no longer exists,
                // so the exception log still has a folder to go under.
                if (string.IsNullOrEmpty(path) || !System.IO.Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                OutputException.OutputExceptionFile(ex, path, true);

                MessageBox.Show(this, "ファイルを開けません。\r\n" +
                    "指定されたファイルが正しいフォーマットでない可能性があります。",
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        private void Window_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Handled the same way as the Import button: true closes the dialog with success,
                // and an exception is logged and reported.
                if (vm.Drop(e))
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                string path = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (string.IsNullOrEmpty(path) || !System.IO.Directory.Exists(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                path = System.IO.Path.Combine(path, "Log");
                OutputException.OutputExceptionFile(ex, path, true);

                MessageBox.Show(this, "ファイルを開けません。\r\n" +
                    "指定されたファイルが正しいフォーマットでない可能性があります。",
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult false lets the caller of ShowDialog tell a cancel from a successful
            // import.
            this.DialogResult = false;
            this.Close();
        }
    }
}
