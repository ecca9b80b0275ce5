/*
 * Shows working users' scoring status in a grid driven by WorkingUserWindowModel, built from the
 * connection string, database type and license and hooked to the grid's load and selection events.
 * Deletion is delegated to the model. Any exception is written to a log and reported in an error
 * window instead of propagating.
 */
using System;
using System.Windows;
using Core;
using Core.Forms;

namespace DataFolderUI
{
    /// <summary>
    /// WorkingUserWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class WorkingUserWindow : Window
    {
        public WorkingUserWindow(string connectionString,Core.BaseDAO.DBType dbType,Definition.License.License userLicense)
        {
            this.InitializeComponent();
            this.Title = Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", string.Empty) + " " + this.Title;
            this.DataContext = new DataFolderIF.WorkingUserWindowModel(connectionString,dbType,userLicense,this.dataGrid);
            this.dataGrid.Loaded += (this.DataContext as DataFolderIF.WorkingUserWindowModel).dataGrid_Loaded;
            this.dataGrid.SelectionChanged += (this.DataContext as DataFolderIF.WorkingUserWindowModel).dataGrid_SelectionChanged;
        }

        #region イベントハンドラ

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnDelete_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                (this.DataContext as DataFolderIF.WorkingUserWindowModel).btnDelete_Click();
            }
            catch (Exception ex)
            {
                // The log folder is the Log subfolder of the RootSaveDirectoryPath user setting,
                // or of the desktop when that setting is null or not an existing directory, e.g.
                // Desktop\Log.
                var outputExceptionFilePath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", string.Empty);
                //保存先フォルダが存在しない場合はデスクトップ
                if (outputExceptionFilePath == null || !(System.IO.Directory.Exists(outputExceptionFilePath)))
                {
                    outputExceptionFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                outputExceptionFilePath = System.IO.Path.Combine(outputExceptionFilePath, "Log");
                Core.OutputException.OutputExceptionFile(ex, outputExceptionFilePath, true);

                // The full exception text is passed as the window's detail alongside the fixed
                // failure message.
                ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", string.Empty), "採点者作業状況の削除に失敗しました。", ex.ToString());
            }
        }

        #endregion
    }
}
