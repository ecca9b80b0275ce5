/*
 * Manages a data folder's subusers in a grid backed by SubuserWindowModel, which receives the
 * entity, the grid and the question-setting connection string and handles the load and selection
 * events. Adding opens SubuserPropertyWindow and passes its trimmed values to the model. Deleting
 * runs WorkingUser checks first and may ask for confirmation. On close, isChanged becomes the
 * dialog result, telling the caller whether anything may have changed.
 */
using Core;
using static Core.BaseDAO;
using System;
using System.Data;
using System.Windows;

namespace DataFolderUI
{
    /// <summary>
    /// SubuserWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SubuserWindow : Window
    {
        /// <summary>
        /// Returned as DialogResult by btnClose_Click; set by add and by any delete that reaches
        /// the model.
        /// </summary>
        private bool isChanged;
        private string connectionStringQuestionSetting;

        public SubuserWindow(Definition.DataFolderUserEntity entity,string connectionStringQuestionSetting)
        {
            this.InitializeComponent();
            this.isChanged = false;
            this.Title = Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", string.Empty) + " " + this.Title;
            this.DataContext = new DataFolderIF.SubuserWindowModel(entity, this.dataGrid, connectionStringQuestionSetting);
            // Handlers are wired after DataContext is set, since they belong to that model
            // instance.
            this.Loaded += (this.DataContext as DataFolderIF.SubuserWindowModel).Window_Loaded;
            this.dataGrid.SelectionChanged += (this.DataContext as DataFolderIF.SubuserWindowModel).dataGrid_SelectionChanged;
            this.connectionStringQuestionSetting = connectionStringQuestionSetting;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The dialog validates against the model's Entity; the add itself happens here only
            // when ShowDialog returns true.
            var win = new SubuserPropertyWindow((this.DataContext as DataFolderIF.SubuserWindowModel).Entity);
            win.Icon = this.Icon;
            win.Owner = this;

            //採点者を追加
            if ((bool)win.ShowDialog())
            {
                (this.DataContext as DataFolderIF.SubuserWindowModel).AddSubuser(win.tbxUserName.Text.Trim(), win.tbxLicenseCode.Text.Trim());
            }
			this.isChanged = true;
		}

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = this.isChanged;
            this.Close();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var licenseCodes = (this.DataContext as DataFolderIF.SubuserWindowModel).GetSelectedSubuserLicenseCodeList();
            if (licenseCodes.Count > 0)
            {
				// Only the first selected license code is checked for deletability and scorer use.
				var licenseCode = licenseCodes[0];
                //削除できるか
                if (DataFolderIF.WorkingUser.CheckDeletableSubuser(this.connectionStringQuestionSetting, DBType.SQLite, licenseCode))
                {
                    //採点者を削除
                    DataTable checkOnlineUsePrivUserID;
                    DataTable checkDistributedScoringUsePrivUserID;
                    // When CheckScorerAdded returns true, the two tables it fills are shown in
                    // ConfirmDeletionWindow, and deletion goes ahead only if the user confirms;
                    // otherwise the model deletes directly.
                    if (DataFolderIF.WorkingUser.CheckScorerAdded(this.connectionStringQuestionSetting, licenseCode, out checkOnlineUsePrivUserID, out checkDistributedScoringUsePrivUserID))
                    {
                        var confirmDeletionWindow = new ConfirmDeletionWindow(checkOnlineUsePrivUserID,checkDistributedScoringUsePrivUserID);
                        confirmDeletionWindow.Owner = this;
                        if ((bool)confirmDeletionWindow.ShowDialog())
                        {
                            this.isChanged = true;
                            (this.DataContext as DataFolderIF.SubuserWindowModel).btnDelete_Click(sender, e);
                        }
                    }
                    else
                    {
                        this.isChanged = true;
                        (this.DataContext as DataFolderIF.SubuserWindowModel).btnDelete_Click(sender, e);
                    }
                }
            }
        }
    }
}
