/*
 * View model for a dialog listing a data folder's sub users in a DataGrid. The table is read from
 * the user entity once, at construction. Adding and deleting write to the entity first and then
 * patch the same DataTable in place, raising PropertyChanged for SubuserDt so bound views refresh.
 * Deletion goes ahead only after every selected license code passes the working-user check, and it
 * also clears those users from question scorer assignments.
 */
using Definition;
using Definition.QuestionSetting;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace DataFolderIF
{
    public class SubuserWindowModel: System.ComponentModel.INotifyPropertyChanged
    {
        #region バインディング用プロパティ
        private DataTable subuserDt;
        public DataTable SubuserDt
        {
            get
            {
                return subuserDt;
            }
            private set
            {
                subuserDt = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SubuserDt"));
            }
        }

        private bool btnDeleteEnabled;
        public bool BtnDeleteEnabled
        {
            get
            {
                return btnDeleteEnabled;
            }
            private set
            {
                btnDeleteEnabled = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("BtnDeleteEnabled"));
            }
        }

        private DataFolderUserEntity entity;
        public DataFolderUserEntity Entity
        {
            get
            {
                return entity;
            }
        }

        #endregion

        private DataGrid datagrid;
        private string connectionStringQuestionSetting;

        public SubuserWindowModel(DataFolderUserEntity entity, DataGrid datagrid, string connectionStringQuestionSetting)
        {
            this.entity = entity;
            SubuserDt = this.entity.GetSubusersDt();

            BtnDeleteEnabled = false;
            this.datagrid = datagrid;
            this.connectionStringQuestionSetting = connectionStringQuestionSetting;
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void setDataGridColumnProperties(DataGrid datagrid)
        {
            // The indexes assume the grid's column order and at least six columns; fewer would
            // throw ArgumentOutOfRangeException. Column 5 stays visible but cannot be edited.
            datagrid.Columns[0].Visibility = Visibility.Hidden;
            datagrid.Columns[3].Visibility = Visibility.Hidden;
            datagrid.Columns[4].Visibility = Visibility.Hidden;
            datagrid.Columns[5].IsReadOnly = true;
        }
        public void AddSubuser(string userName, string licensecode)
        {
            // The database row is written first so that its returned ID can fill DATAFOLDERUSERID
            // in the new grid row.
            var id = entity.AddSubuser(userName, licensecode);

            var newRow = SubuserDt.NewRow();
            newRow["DATAFOLDERUSERID"] = id;
            newRow["採点者名"] = userName;
            newRow["ライセンスコード"] = licensecode;
            SubuserDt.Rows.Add(newRow);

            // Raised explicitly because adding a row does not pass through the SubuserDt setter.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SubuserDt"));
        }
        public List<string> GetSelectedSubuserLicenseCodeList()
        {
            var codeList = new List<string>();

            foreach (var selectedItem in datagrid.SelectedItems)
            {
                var item = (DataRowView)selectedItem;
                var licenseCodeStr = item["ライセンスコード"].ToString();

                // Selected rows that share a code yield it once, in first-seen order: rows with
                // codes A, B, A give [A, B].
                if(!codeList.Contains(licenseCodeStr))
                {
                    codeList.Add(licenseCodeStr);
                }
            }

            return codeList;
        }
        private void deleteUser(DataGrid datagrid)
        {
            var idList = new List<long>();

            foreach (var selectedItem in datagrid.SelectedItems)
            {
                var item = (DataRowView)selectedItem;
                var id = (long)item["DATAFOLDERUSERID"];

                if (!idList.Contains(id))
                {
                    idList.Add(id);
                }
            }

            entity.DeleteUsers(idList);

            // Walks backwards because Delete on a row still in the Added state, such as one added
            // by AddSubuser in this session, removes it from Rows at once; in a forward loop that
            // would shift the later indexes.
            for (int i = subuserDt.Rows.Count - 1; i > -1; i--)
            {
                var row = subuserDt.Rows[i];
                if (idList.Contains((long)row["DATAFOLDERUSERID"]))
                {
                    row.Delete();
                }
            }
            // Commits the deletions so deleted rows leave the table instead of lingering in the
            // Deleted state.
            subuserDt.AcceptChanges();

            // Scorer assignments for the removed IDs are cleared after the users themselves are
            // deleted from the entity.
            QuestionSettingEntity.RemoveQuestionScorer(idList, connectionStringQuestionSetting, Core.BaseDAO.DBType.SQLite);

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SubuserDt"));
        }

        private void setBtnDeleteEnabled(DataGrid datagrid)
        {
            // Counts selected cells, so any selection at all enables the button.
            BtnDeleteEnabled = datagrid.SelectedCells.Count > 0;
        }

        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            setDataGridColumnProperties(datagrid);
        }
        public void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // A single failing code cancels the whole deletion and nothing is removed. With no
            // selection the loop is empty, and deleteUser runs with an empty ID list.
            foreach (var licenseCodeStr in GetSelectedSubuserLicenseCodeList())
            {
                if (!WorkingUser.CheckDeletableSubuser(this.connectionStringQuestionSetting, Core.BaseDAO.DBType.SQLite, licenseCodeStr))
                {
                    return;
                }
            }

            deleteUser(datagrid);
        }

        public void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setBtnDeleteEnabled(datagrid);
        }
    }
}
