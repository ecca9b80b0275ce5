/*
 * Backs a window that lists scorers' working states and lets the operator delete selected entries.
 * The model loads the table from WorkingUser.GetWorkingUserDtForDisplay and exposes it, together
 * with a delete-button flag, through PropertyChanged. Its handlers are wired to the grid's Loaded
 * and SelectionChanged events. btnDelete_Click builds a confirmation text from the selected rows,
 * removes each row's working state by user ID or by license code depending on the license kind,
 * then reloads the table and reapplies the column layout.
 */
using System;
using System.Linq;
using Definition.License;
using static Core.BaseDAO;
using System.ComponentModel;
using DataFolderBL;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms;
using System.Data;
using Core;
using Core.Forms;

namespace DataFolderIF
{
    public class WorkingUserWindowModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 髮・ｪ髫会ｽ｣陜ｷﾂ陷会ｽｶ鬯ｮ繝ｻ
        /// </summary>
        private System.Windows.Controls.DataGrid dataGrid; 
        /// <summary>
        /// DB郢ｧ蜻域Β隴幢ｽｶ陞｢・･
        /// </summary>
        private String connectionString; 
        /// <summary>
        /// DB郢ｧ蜻域Β隴幢ｽｶ陞｢・･邵ｺ・ｮ郢敖郢晢｣ｰ郢ｧ・ｹ郢ｧ蛛ｵ繝ｻ郢昜ｹ昴・郢晢ｽｳ郢ｧ・ｰ陷会ｽｶ鬯ｮ蟶ｷ・ｳ・｣闕ｳﾂ繝ｻ・･郢ｧ蛛ｵ笳・･ｴ郢晢ｽｻ郢晢ｽｻ繝ｻ
        /// </summary>
        private DBType dbType; 
        /// <summary>
        /// 陷ｷ謔滂ｽｻ・･隰衡ｽｩ郢ｧ螳夲ｽｽ・ｱ郢ｧ蛛ｵ閨城ｬ具ｼ・
        /// </summary>
        private Definition.License.License userLicense; 
        /// <summary>
        /// 隴ｰ・ｴ隰ｨ・｣譁絶・郢敖郢晢｣ｰ郢ｧ・ｿ
        /// </summary>
        private DataTable workingUserDt;
        /// <summary>
        /// 陷ｹ・ｼ闕ｳﾂ◎竏晢ｽｻ・･邵ｺ髦ｪ窶ｲ陟｢譎擾ｽｦ繝ｻ
        /// </summary>
        private Boolean btnDeleteEnabled;
        /// <summary>
        /// 麌包ｽｼ髫ｲ・｢闕ｳ・ｻ雋・イ蒐･邵ｺ霈披・邵ｺ髦ｪ・ｾ謔滂ｽ遺穉
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Loads the table once at construction, and the delete button starts disabled until a
        /// selection exists.
        /// </summary>
        public WorkingUserWindowModel(string connectionString, DBType dbType, Definition.License.License userLicense, System.Windows.Controls.DataGrid datagrid)
        {
            this.connectionString = connectionString;
            this.dbType = dbType;
            this.userLicense = userLicense;
            this.WorkingUserDt = WorkingUser.GetWorkingUserDtForDisplay(connectionString, dbType, userLicense);
            this.BtnDeleteEnabled = false;
            dataGrid = datagrid;
        }

        /// <summary>
        /// 隴ｰ・ｴ隰ｨ・｣譁絶・郢敖郢晢｣ｰ郢ｧ・ｿ隴弱ｋ・ｫ・ｦ邵ｺ證ｦ窶ｲ隴幢ｽｦ陞ｳ・｣
        /// </summary>
        public DataTable WorkingUserDt
        {
            get
            {
                return workingUserDt;
            }
            // Assigning replaces the whole table rather than editing rows, so bindings see one
            // change notification per reload.
            private set
            {
                workingUserDt = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("WorkingUserDt"));

            }
        }

        /// <summary>
        /// 陷ｹ・ｼ闕ｳﾂ竊醍ｸｺ・ｫ邵ｺ繝ｻﾎ樣包ｽｸ蟶吮・郢ｧ蜑・ｽｿ・ｽ陷ｹ・ｼ闕ｳﾂ竊醍ｸｺ・ｫ邵ｺ蜥ｲ笳・ｹｧ螟佝樣包ｽｸ蟶呻ｼ・
        /// </summary>
        public Boolean BtnDeleteEnabled
        {
            get { return btnDeleteEnabled; }
            private set
            {
                btnDeleteEnabled = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("BtnDeleteEnabled"));
            }
        }

        public void dataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            this.setDataGridColumnVisible();
        }

        /// <summary>
        /// Columns are addressed by position, so the display table must give at least 13 columns in
        /// a fixed order (14 for LicenseForPP). A reordered query would hide or move the wrong
        /// columns.
        /// </summary>
        private void setDataGridColumnVisible()
        {
            dataGrid.Columns[0].Visibility = Visibility.Hidden;
            dataGrid.Columns[1].Visibility = Visibility.Hidden;
            dataGrid.Columns[2].Visibility = Visibility.Hidden;
            dataGrid.Columns[3].DisplayIndex = 2;
            dataGrid.Columns[4].Visibility = Visibility.Hidden;
            dataGrid.Columns[5].Visibility = Visibility.Hidden;
            dataGrid.Columns[6].Visibility = Visibility.Hidden;
            dataGrid.Columns[7].Visibility = Visibility.Hidden;
            dataGrid.Columns[8].DisplayIndex = 0;
            dataGrid.Columns[9].Visibility = Visibility.Hidden;
            dataGrid.Columns[10].Visibility = Visibility.Hidden;
            dataGrid.Columns[11].Visibility = Visibility.Hidden;

            /// PP - MultiOS謗ｱ菴懶ｽｺ謔滂ｽｮ逕ｻ繝ｻ郢晢ｽｻ郢晢ｽｻ D - 陞ｳ螢ｹ闖ｴ蝣､縺咲ｹ晢ｽｼ郢ｧ・ｸ郢晄鱒謫・• 
            if (DigiRakuCore.LicenseForPP.IsLicenseForPP())
            {
                // For LicenseForPP, column 12 is hidden and column 13 takes display position 1;
                // otherwise column 12 takes that position.
                dataGrid.Columns[12].Visibility = Visibility.Hidden;
                dataGrid.Columns[13].DisplayIndex = 1;
            }
            else
            {
                dataGrid.Columns[12].DisplayIndex = 1;
            }
        }

        public void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.setBtnDeleteEnabled(dataGrid);
        }


        private void setBtnDeleteEnabled(System.Windows.Controls.DataGrid datagrid)
        {
            // Enabled whenever at least one cell is selected, so any partial row selection allows
            // deletion.
            this.BtnDeleteEnabled = datagrid.SelectedCells.Count > 0;
        }


        public void btnDelete_Click()
        {
            String deleteMessage = "以下の採点者作業状況を削除します。" + System.Environment.NewLine + "この操作は元に戻せません。" + System.Environment.NewLine + "実行してもよろしいですか。" + System.Environment.NewLine;
            // Selected rows are mapped to their positions in Items, and those positions are then
            // used to index the DataView, which relies on both listing rows in the same order.
            int[] idxArray = dataGrid.SelectedItems.OfType<DataRowView>().Select(i => dataGrid.Items.IndexOf(i)).ToArray();
            foreach (int idx in idxArray)
            {
                deleteMessage += System.Environment.NewLine;
                string scorerAndWorking = "ユーザー：" + ((dataGrid.ItemsSource as DataView)[idx]["ユーザー"]).ToString() + " \u3000作業内容：" + ((dataGrid.ItemsSource as DataView)[idx]["作業内容"]).ToString();
                deleteMessage += scorerAndWorking;
            }
            // Button2 makes No the default, so pressing Enter alone does not delete.
            if (MessageForm.Show(deleteMessage, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                foreach (int idx in idxArray)
                {
                    /// PP - MultiOS謗ｱ菴懶ｽｺ謔滂ｽｮ逕ｻ繝ｻ郢晢ｽｻ郢晢ｽｻ D - 陞ｳ螢ｹ闖ｴ蝣､縺咲ｹ晢ｽｼ郢ｧ・ｸ郢晄鱒謫・• 
                    if (DigiRakuCore.LicenseForPP.IsLicenseForPP())
                    {
                        // LicenseForPP rows are removed by their numeric data-folder user ID.
                        long dataFolderUserId  = Convert.ToInt64(((dataGrid.ItemsSource as DataView)[idx]["DATAFOLDERUSERID"]));
                        WorkingUser.RemoveWorkingState_PP(connectionString, dbType, dataFolderUserId);
                    }
                    else
                    {
                        // Other rows are removed by the license code stored in the row.
                        string dataFolderUserLicenseCode = ((dataGrid.ItemsSource as DataView)[idx]["DATAFOLDERUSERLICENSECODE"]).ToString();
                        WorkingUser.RemoveWorkingState(connectionString, dbType, dataFolderUserLicenseCode);
                    }
                }

                // Reloads from the store instead of dropping rows locally, so the grid shows what
                // remains after deletion; the column layout is then reapplied to the new table.
                this.WorkingUserDt =  WorkingUser.GetWorkingUserDtForDisplay(connectionString, dbType, userLicense);
                this.setDataGridColumnVisible();
            }
        }

    }
}
