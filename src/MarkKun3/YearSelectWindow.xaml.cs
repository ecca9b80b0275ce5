/*
 * Lets the user pick one year row from the data units under a parent ID, shown in a read-only
 * grid, and returns the choice as a dialog result. The constructor loads the year table and hides
 * its DATAUNITID column through a column extended property that the column-generation handler
 * reads, and Window_Loaded then preselects the row matching the main window's current year. Edit,
 * remove and create actions hand the work to the main window or a YearWindow dialog, then reload
 * the table, rebind the grid and reselect a row. Apply stores the selected ID in yearID and a
 * fresh data set in dataunitDs for the caller to read.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Definition;

using System.Windows.Interop;



namespace MarkKun3
{
    /// <summary>
    /// YearSelectWindow.xaml の相互作用ロジック

    /// </summary>
    /// 
    public partial class YearSelectWindow : Window
    {
        private MainWindow w;
        private DataunitEntity dataunitEntity;
        private long parentID;
        private DataTable displayDt;
        private TestData TestData_att_topFolder;
        private string markKunSettingFilePath;
        /// <summary>
        /// Filled only by btnApply_Click, so it stays null when the dialog is cancelled.
        /// </summary>
        public DataSet dataunitDs;

        /// <summary>
        /// Chosen year's DATAUNITID: starts as the main window's current year, becomes -1 when that
        /// row is removed here, and is overwritten on Apply.
        /// </summary>
        public long yearID;

        public YearSelectWindow(MainWindow _w, DataunitEntity _dataunitEntity, long _parentID, TestData testData_att_topFolder, string _markKunSettingFilePath)
        {
            InitializeComponent();
            w = _w;
            dataunitEntity = _dataunitEntity;
            parentID = _parentID;

            yearID = w.selectDataUnitID_Year;

            displayDt = dataunitEntity.GetDataUnit_Year(parentID);
            // Marking the column "False" here is what makes dgScoringResullt_AutoGeneratingColumn
            // collapse it, so this must happen before the grid is bound on the next line.
            displayDt.Columns["DATAUNITID"].ExtendedProperties.Add("Visible", false.ToString());
            dgYear.ItemsSource = displayDt.AsDataView();

            this.TestData_att_topFolder = testData_att_topFolder;

            this.markKunSettingFilePath = _markKunSettingFilePath;
        }

        //---------------------------------------------------------------

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //  編集完了時に作成される行を抑止する
            dgYear.CanUserAddRows = false;

            //  編集対象となるセルを選択状態にする。
            this.DataGridSelectCell(dgYear, this.getTargetRowIndexFromDataUnitID(this.yearID), 1);

            IsEnableChange();
        }

        /// <summary>
        /// Apply needs at least one row and a selection; this is rerun after every selection change
        /// and reload so the button follows the grid.
        /// </summary>
        public void IsEnableChange()
        {
            if (displayDt.Rows.Count > 0 && dgYear.SelectedItems.Count > 0)
            {
                btnApply.IsEnabled = true;
            }
            else
            {
                btnApply.IsEnabled = false;
            }
        }

        /// <summary>DataGridの対象行へ移動し、編集モードにする。</summary>
        /// <param name="dgTgt">対象DataGrid</param>
        /// <param name="row">対象行インデックス</param>
        /// <param name="column">対象列インデックス</param>
        /// <param name="isBeginEdit">編集モードにするかのbool</param>
        public void DataGridSelectCell(DataGrid dgTgt, int row, int column, bool isBeginEdit = false)
        {
            // 行インデックスのチェック
            if ((row < 0) || (dgTgt.Items.Count <= row))
            {
                // Out-of-range indexes, such as row 0 on an empty grid, return silently instead of
                // throwing from Items[row].
                return;
            }
            // 列インデックスのチェック
            if ((column < 0) || (dgTgt.Columns.Count <= column))
            {
                return;
            }

            // 移動するセル情報作成
            var cellInfo = new DataGridCellInfo(dgTgt.Items[row], dgTgt.Columns[column]);

            // フォーカスを対象DataGridへ移動する。
            dgTgt.Focus();
            // 行選択を移動する。
            dgTgt.SelectedIndex = row;
            // セルを移動する。
            dgTgt.CurrentCell = cellInfo;

            // 編集モード
            if (isBeginEdit)
            {
                dgTgt.BeginEdit();
            }
        }

        /// <summary>dataunitid基準で行位置を取得する</summary>
        /// <param name="dataunitID">目的のdataunitid</param>
        /// <returns> ない場合は最上位行</returns>
        private int getTargetRowIndexFromDataUnitID(long dataunitID)
        {
            for (int i = 0; i < displayDt.Rows.Count; i++)
            {
                // Linear scan of the data table, so the result is a table index; for IDs 5, 9, 12
                // a search for 9 returns 1 and a search for 7 falls through to 0.
                if (dataunitID == displayDt.Rows[i].Field<long>("DATAUNITID")) return i;
            }
            return 0;   //  ない場合は、配列の最上位を表示行にする

        }

        protected virtual void dgScoringResullt_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Cancelling every edit keeps the grid read-only while still allowing row selection.
            e.Cancel = true;
        }

        private void dgScoringResullt_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            foreach (DataColumn column in this.displayDt.Columns)
            {
                if (e.PropertyName == column.ColumnName)
                {
                    if (!column.ExtendedProperties.ContainsKey("Visible")) break;
                    // Only a stored value equal to the text "False" hides the column; a missing
                    // key or any other value leaves it visible.
                    if (!(column.ExtendedProperties["Visible"].ToString() == false.ToString())) break;
                    e.Column.Visibility = Visibility.Collapsed;
                    break;
                }
            }

            // WPF treats a single underscore in the header as an access-key marker and drops it,
            // so doubling it keeps a name like A_B displayed as written.
            e.Column.Header = ((string)e.Column.Header).Replace("_", "__");
        }

        private void dgSubject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var item in dgYear.SelectedItems)
            {
                DataRowView dv = item as DataRowView;
                if (dv != null)
                {
                    
                    // Column 0 is taken as the row's long ID, and each selected row is reported to
                    // the main window with the att_subject type.
                    MainWindow.call_SelectionChanged_Table((long)dv[0], w, TestData.EnumTestType.att_subject);


                }
            }

            IsEnableChange();
        }

        private void dgSubject_GotFocus(object sender, RoutedEventArgs e)
        {
            foreach (var item in dgYear.SelectedItems)
            {
                DataRowView dv = item as DataRowView;
                if (dv != null)
                {
                    MainWindow.call_SelectionChanged_Table((long)dv[0], w, TestData.EnumTestType.att_subject);
                }
            }

            IsEnableChange();
        }


        public long getSelectionDataUnitID()
        {
            // Gives the first selected row's ID; with no selection it falls back to the first
            // table row, and stays -1 only when the table is empty.
            long ret = -1;

            foreach (var item in dgYear.SelectedItems)
            {
                DataRowView dv = item as DataRowView;
                if (dv != null)
                {
                    ret = (long)dv[0];
                    break;
                }
            }

            if (ret == -1 && displayDt != null && displayDt.Rows.Count > 0)
            {
                ret = displayDt.Rows[0].Field<long>(0);
            }

            return ret;
        }


        private void MyDataGrid_Row_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // We need to set the context menu here. If we use the Style, the
            // ContextMenu opens at the same location regardless which row is 
            // right-clicked.  This way, we can set it on a per row basis.
            (sender as DataGridRow).ContextMenu = dgYear.Resources["DataGridContextMenu"] as ContextMenu;
        }

        private void EditAtt_Subject_Click(object sender, RoutedEventArgs e)
        {
            // The main window's edit action works on its selectDataUnitID_Year, so the selection
            // is pushed there before the call.
            w.selectDataUnitID_Year = this.getSelectionDataUnitID();
            w.call_EditYear_Click(sender, e);

            displayDt = dataunitEntity.GetDataUnit_Year(parentID);
            displayDt.Columns["DATAUNITID"].ExtendedProperties.Add("Visible", false.ToString());
            dgYear.ItemsSource = displayDt.AsDataView();

            IsEnableChange();

            // Reselects by ID rather than by index because the reloaded table may order rows
            // differently.
            this.DataGridSelectCell(dgYear, this.getRowIndex(w.selectDataUnitID_Year), 1);

        }


        /// <summary>
        /// Unlike getTargetRowIndexFromDataUnitID, this scans the grid's items; a negative or
        /// unknown ID yields 0, so a missing row falls back to the first.
        /// </summary>
        public int getRowIndex(long dataUnitID)
        {
            int ret = 0;

            if (dataUnitID > -1)
            {
                //  選択行を取得する
                for (int i = 0; i < dgYear.Items.Count; i++)
                {
                    DataRowView rowView = dgYear.Items[i] as DataRowView;
                    if (rowView != null && (long)rowView[0] == dataUnitID)
                    {
                        ret = i;
                        break;
                    }
                }
            }
            else
            {
                ret = 0;
            }

            return ret;
        }


        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            long selectedDataUnitID = this.getSelectionDataUnitID();

            if (selectedDataUnitID == this.yearID)
            {
                // Clears yearID when its row is being deleted, so it never refers to a removed
                // data unit.
                this.yearID = -1;
            }

            w.call_Remove_Click(sender, e, TestData.EnumTestType.att_year, this.getSelectionDataUnitID());

            displayDt = dataunitEntity.GetDataUnit_Year(parentID);
            displayDt.Columns["DATAUNITID"].ExtendedProperties.Add("Visible", false.ToString());
            dgYear.ItemsSource = displayDt.AsDataView();

            IsEnableChange();

            // The main window's selectDataUnitID_Year is used here; if it names the removed row,
            // getRowIndex returns 0 and the first row is selected.
            this.DataGridSelectCell(dgYear, this.getRowIndex(w.selectDataUnitID_Year), 1);

        }


        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Takes a fresh data set after any edits, removals or creations made in this window,
            // so the caller sees the current data.
            this.dataunitDs = dataunitEntity.GetDataunitDs(-1);
            yearID = this.getSelectionDataUnitID();
            // Setting DialogResult on a window shown with ShowDialog closes it, so no Close call
            // is needed here.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnCreateYear_Click(object sender, RoutedEventArgs e)
        {
            // Creating a year is allowed only when this window was given top-folder test data,
            // whose id becomes the new year's parent.
            if (this.TestData_att_topFolder != null && this.TestData_att_topFolder.testType == TestData.EnumTestType.att_topFolder)
            {
                DataSet ds = dataunitEntity.GetDataunitDs(-1);
                YearWindow w2 = new YearWindow(ref this.dataunitEntity, ds, TestData_att_topFolder.id, markKunSettingFilePath);
                w2.Owner = this.w;
                if (w2.ShowDialog() == true)
                {
                    //ターゲットのデータテーブルにないデータセットの中身を追加する
                    MainWindow.SetTestData_Att(w, w2.dataunitDs, parentID, TestData.EnumTestType.att_topFolder);

                    displayDt = dataunitEntity.GetDataUnit_Year(parentID);
                    displayDt.Columns["DATAUNITID"].ExtendedProperties.Add("Visible", false.ToString());
                    dgYear.ItemsSource = displayDt.AsDataView();

                    // Selects the last row of the reloaded table; with three rows, index 2.
                    this.DataGridSelectCell(dgYear, displayDt.Rows.Count-1, 1);
                }

                // Runs whether or not the dialog was accepted.
                IsEnableChange();

            }
        }

    }
}
