/*
 * Variant of the sub user dialog view model for the _PP user entity. New sub users take this
 * installation's license code instead of an entered one, and the deletion check is made per
 * selected user ID rather than per license code. Deleting removes the users from the entity, the
 * in-memory table, the question scorer assignments and the pre-scorer records kept through
 * ScorerDAO. It then raises PropertyChanged for SubuserDt.
 */
using CommonXDAO;
using Core;
using Definition;
using Definition.License;
using Definition.QuestionSetting;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace DataFolderIF
{
    public class SubuserWindowModel2 : System.ComponentModel.INotifyPropertyChanged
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

        /// <summary>
        /// Held as the _PP entity type, but exposed through the DataFolderUserEntity-typed Entity
        /// property.
        /// </summary>
        private DataFolderUserEntity_PP entity;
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

        public SubuserWindowModel2(DataFolderUserEntity_PP entity, DataGrid datagrid, string connectionStringQuestionSetting)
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
            // Hides columns 0, 2, 3, 4 and 6 and leaves 1 and 5 visible with fixed widths. The
            // grid needs at least seven columns, or the indexing throws
            // ArgumentOutOfRangeException.
            datagrid.Columns[0].Visibility = Visibility.Hidden;
            datagrid.Columns[2].Visibility = Visibility.Hidden;
            datagrid.Columns[3].Visibility = Visibility.Hidden;
            datagrid.Columns[4].Visibility = Visibility.Hidden;
            datagrid.Columns[6].Visibility = Visibility.Hidden;
            datagrid.Columns[6].IsReadOnly = true;
            datagrid.Columns[1].Width = 160;
            datagrid.Columns[5].Width = 120;
        }
        public void AddSubuser(string userName)
        {
            // Every sub user added here carries the current installation's license code, so many
            // rows can share one code.
            var licensecode = License.GetLicense().LicenseCode;
            var id = entity.AddSubuser(userName, licensecode);

            var newRow = SubuserDt.NewRow();
            newRow["DATAFOLDERUSERID"] = id;
            newRow["採点者名"] = userName;
            newRow["ライセンスコード"] = licensecode;
            SubuserDt.Rows.Add(newRow);

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SubuserDt"));
        }
        public List<string> GetSelectedSubuserLicenseCodeList()
        {
            var codeList = new List<string>();

            foreach (var selectedItem in datagrid.SelectedItems)
            {
                var item = (DataRowView)selectedItem;
                var licenseCodeStr = item["ライセンスコード"].ToString();

                if(!codeList.Contains(licenseCodeStr))
                {
                    codeList.Add(licenseCodeStr);
                }
            }

            return codeList;
        }

        public List<long> GetSelectedSubuserIdList()
        {
            var idList = new List<long>();

            foreach (var selectedItem in datagrid.SelectedItems)
            {
                var item = (DataRowView)selectedItem;
                // Convert.ToInt64 accepts whatever numeric type the cell holds. Duplicate IDs are
                // dropped, and first-selected order is kept.
                var id = System.Convert.ToInt64(item["DATAFOLDERUSERID"]);

                if (!idList.Contains(id))
                {
                    idList.Add(id);
                }
            }

            return idList;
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

            // Goes backwards because deleting a row added in this session removes it from Rows
            // immediately, which would shift the indexes of a forward loop.
            for (int i = subuserDt.Rows.Count - 1; i > -1; i--)
            {
                var row = subuserDt.Rows[i];
                if (idList.Contains((long)row["DATAFOLDERUSERID"]))
                {
                    row.Delete();
                }
            }
            // Commits the deletions so the removed rows drop out of the table rather than staying
            // in the Deleted state.
            subuserDt.AcceptChanges();

            QuestionSettingEntity.RemoveQuestionScorer(idList, connectionStringQuestionSetting, Core.BaseDAO.DBType.SQLite);
            // One DAO, disposed by the using block, removes the pre-scorer entries for each
            // deleted ID in turn, after the question scorer assignments are cleared.
            using (var scorerDAO = new ScorerDAO(connectionStringQuestionSetting))
            {
                foreach (var id in idList)
                {
                    scorerDAO.DeletePreScorerTableScorerID(id);
                }
            }

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SubuserDt"));
        }

        private void setBtnDeleteEnabled(DataGrid datagrid)
        {
            // Any selected cell enables the button.
            BtnDeleteEnabled = datagrid.SelectedCells.Count > 0;
        }

        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            setDataGridColumnProperties(datagrid);
        }
        public void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Each selected user ID is checked in turn; the first one that fails ends the click
            // with nothing deleted.
            foreach (var licenseCodeStr in GetSelectedSubuserIdList())
            {
                if (!WorkingUser.CheckDeletableSubuser_PP(this.connectionStringQuestionSetting, Core.BaseDAO.DBType.SQLite, licenseCodeStr))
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
