/*
 * A WPF user control that shows one parent's work rows in the dgWork grid and passes selection
 * changes, context-menu clicks and button clicks on to MainWindow, tagged with
 * EnumTestType.att_coursework. setDataSource loads the rows, marks the DATAUNITID column hidden
 * through an extended property, and binds the grid; the AutoGeneratingColumn handler reads that
 * property back through displayDt. Column 0 of each row is read as the long data unit ID for
 * selection, lookup and removal lists. parentID decides whether the create-work menu item is
 * enabled, and it is re-checked both in setDataSource and when the menu is built on Loaded, so
 * either can run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Input;
using Definition;
using static MarkKun3.TestData;

namespace MarkKun3
{
    /// <summary>
    /// UcMainWorkTable.xaml の相互作用ロジック
    /// </summary>
    public partial class UcMainWorkTable : UserControl
    {
        /// <summary>
        /// Owning window, handed to MainWindow's static helpers and used for its instance handlers.
        /// </summary>
        private MainWindow w = null;

        private DataunitEntity dataunitEntity = null;
        /// <summary>
        /// -1 means no parent, which disables the create-work menu item.
        /// </summary>
        private long parentID = -1;
        /// <summary>
        /// -1 means no pending selection; the value is only applied in UserControl_Loaded.
        /// </summary>
        private long selectDataUnitID = -1;

        /// <summary>
        /// The column-generation handler reads this table's columns, so it must be assigned before
        /// the grid generates its columns.
        /// </summary>
        private DataTable displayDt = null;

        private ucMainAttendancePanel ucAttPanel = null;

        public UcMainWorkTable(MainWindow _w, DataunitEntity _dataunitEntity, long _parentID, ucMainAttendancePanel _ucAttPanel)
        {
            InitializeComponent();

            w = _w;
            dataunitEntity = _dataunitEntity;
            ucAttPanel = _ucAttPanel;
            parentID = _parentID;
        }

        public void setDataSource(long parentID)
        {
            this.parentID = parentID;

            // The parameter hides the field, which was already updated on the line above.
            displayDt = dataunitEntity.GetDataUnit_Work(parentID);

            // PropertyCollection.Add needs the key to be absent; the stored value is the string
            // form of false, which the column handler compares against.
            displayDt.Columns["DATAUNITID"].ExtendedProperties.Add("Visible", false.ToString());

            dgWork.ItemsSource = displayDt.AsDataView();

            // Before Loaded the grid has no menu yet, so this call does nothing and setContextMenu
            // applies the same check later.
            changeContextMenuIsEnabled();

        }



        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
            dgWork.CanUserAddRows = false;

            //列を決める
            if (selectDataUnitID > -1)
            {
                // getRowIndex returns 0 for an unknown ID, so a missing ID selects the first row;
                // an empty grid fails the bounds check and nothing is selected.
                DataGridSelectCell(getRowIndex(selectDataUnitID), 1, false);
            }

             
            setContextMenu();

        }

        /// <summary>
        /// Replaces the grid's menu with a single item; changeContextMenuIsEnabled relies on that
        /// item being at index 0.
        /// </summary>
        private void setContextMenu()
        {
            ContextMenu menu = new ContextMenu();

            menu.Items.Add(getMenuItem("講義作成", CreateWork_Click)); 
            this.dgWork.ContextMenu = menu;
            
            changeContextMenuIsEnabled();
            
        }

        private void changeContextMenuIsEnabled()
        {
            if (this.dgWork.ContextMenu != null)
            {
                MenuItem mnuItem = this.dgWork.ContextMenu.Items[0] as MenuItem;

                if (parentID > -1)
                {
                    mnuItem.IsEnabled = true;
                }
                else
                {
                    mnuItem.IsEnabled = false;
                }
            }

        }

        protected MenuItem getMenuItem(string header, RoutedEventHandler reHandler)
        {
            MenuItem mnuItem = new MenuItem();
            mnuItem.Header = header;
            mnuItem.Click += new RoutedEventHandler(reHandler);

            return mnuItem;
        }

        /// <summary>
        /// Out-of-range indexes are ignored without error; for example, with 3 items, row 3 returns
        /// at once.
        /// </summary>
        public void DataGridSelectCell(int row, int column, bool isBeginEdit = false)
        {
            if (row < 0 || this.dgWork.Items.Count <= row || column < 0 || this.dgWork.Columns.Count <= column)
            {
                return;
            }

            DataGridCellInfo info = new DataGridCellInfo(this.dgWork.Items[row], this.dgWork.Columns[column]);


            this.dgWork.Focus();
            // Changing SelectedIndex raises the grid's SelectionChanged event.
            this.dgWork.SelectedIndex = row;
            this.dgWork.CurrentCell = info;

            if (isBeginEdit)
            {
                this.dgWork.BeginEdit();
            }

        }

        public void setSelectDataUnitID(long _selectDataUnitID) 
        {
            selectDataUnitID = _selectDataUnitID;
        }

        /// <summary>
        /// Cancelling every edit keeps the grid read-only.
        /// </summary>
        protected virtual void dgScoringResullt_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            e.Cancel = true;

        }

        /// <summary>
        /// A column is collapsed only when its DataTable column has a Visible property whose text
        /// equals false; columns without the key stay visible, and the loop stops at the first
        /// column with the same name.
        /// </summary>
        private void dgScoringResullt_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {

            foreach (DataColumn col in displayDt.Columns)
            {
                if (e.PropertyName == col.ColumnName)
                {
                    if (col.ExtendedProperties.ContainsKey("Visible") == false)
                    {
                        break;
                    }

                    
                    if (col.ExtendedProperties["Visible"].ToString() == false.ToString())
                    {
                        e.Column.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }


                }
               
            }


            // WPF treats a single underscore in a header as an access-key marker, so doubling it
            // makes a name like A_B display unchanged.
            e.Column.Header = e.Column.Header.ToString().Replace("_", "__");

            e.Column.CanUserSort = false; //ソート機能を禁止

        }

        private void dgWork_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView drv = this.dgWork.SelectedItem as DataRowView;
            if (drv != null)
            {
                // The cast requires column 0 to hold a long; any other type throws here.
                MainWindow.call_SelectionChanged_Table((long)drv[0], w, EnumTestType.att_coursework);
            }

            // Runs even when the selection became empty.
            ucAttPanel.selectedClear_Subject();

            e.Handled = true;
        }

        /// <summary>
        /// Linear scan over the grid items. It clears the current selection as a side effect. For
        /// IDs 10, 20 and 30, looking up 20 returns 1; looking up 99 returns 0, the same as for the
        /// first row.
        /// </summary>
        public int getRowIndex(long dataUnitID)
        {
            int rowIndex = 0;



            this.dgWork.SelectedItem = null;

            for (int i = 0; i < this.dgWork.Items.Count; i++)
            {
                DataRowView drv = this.dgWork.Items[i] as DataRowView;

                if (drv != null)
                {
                    if ((long)drv[0] == dataUnitID)
                    {
                        rowIndex = i;
                        break;
                    }
                }

            }


            return rowIndex;
        }

        public void dgWork_clearSelectedItem()
        {
            this.dgWork.SelectedItem = null;
        }

        /// <summary>
        /// Falls back to the first row's ID when nothing is selected, so -1 comes back only for an
        /// empty grid or when the first item is not a DataRowView.
        /// </summary>
        public long getSelectionDataUnitID()
        {
            long dataUnitID = -1;


            DataRowView drv = this.dgWork.SelectedItem as DataRowView;

            if (drv != null)
            {
                dataUnitID = (long)drv[0];
            }

            // A selected row whose ID is itself -1 also takes this fallback.
            if (dataUnitID == -1)
            {
                if (this.dgWork.Items.Count > 0)
                {
                    DataRowView firstDataRow = this.dgWork.Items[0] as DataRowView;

                    if (firstDataRow != null)
                    {
                        dataUnitID = (long)firstDataRow[0];
                    }
                }
            }


            return dataUnitID;
        }

        /// <summary>
        /// Returns the IDs of all selected rows, or an empty list when nothing is selected.
        /// </summary>
        public List<long> getSelectionDataUnitIDList()
        {
            List<long> dataUnitIDList = new List<long>();

            foreach (DataRowView drv in this.dgWork.SelectedItems)
            {
                if (drv != null)
                {
                    dataUnitIDList.Add((long)drv[0]);
                }
            }

            return dataUnitIDList;
        }



        

        /// <summary>
        /// Chooses, from the grid's resources, the multi-selection menu when more than one row is
        /// selected and the single-row menu otherwise.
        /// </summary>
        private void MyDataGrid_Row_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            //複数選択されてるなら
            if (this.dgWork.SelectedItems.Count > 1)
            {
                (sender as DataGridRow).ContextMenu = this.dgWork.Resources["DataGridContextMenu_manySelection"] as ContextMenu;
            }
            else
            {
                (sender as DataGridRow).ContextMenu = this.dgWork.Resources["DataGridContextMenu"] as ContextMenu;
            }
        }



        private void CreateWork_Click(Object sender, RoutedEventArgs e)
        {
            // Uses the parentID last given by the constructor or setDataSource.
            MainWindow.CallCreateWork(this.w, parentID, EnumTestType.att_coursework);
        }

        private void EditWork_Click(object sender, RoutedEventArgs e)
        {
            this.w.call_EditWork_Click(sender, e);
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            this.w.call_Remove_Click(sender, e, EnumTestType.att_coursework, -1);
        }

        private void RemoveManyItem_Click(object sender, RoutedEventArgs e)
        {
            this.w.call_RemoveManyItem_Click(sender, e, EnumTestType.att_coursework, -1);
        }

        protected virtual void btnAnswerSetting_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallQuestionSettingWindow(this.w);
        }

        protected virtual void btnScoringResult_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallScoringResultWIndow(this.w);
        }

        protected virtual void btnRead_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ReadSheet(this.w);
        }

        protected virtual void btnCorrect_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CorrectData(this.w);
        }

        private void btnReadCsv_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ReadCsv(this.w);
        }

        /// <summary>
        /// Copies the visibility and enabled state of five buttons onto the first five items of the
        /// single-row menu, by position. The menu's item order must therefore be answer setting,
        /// read, CSV read, correct, result. The multi-selection menu is not updated here.
        /// </summary>
        public void setIsEnabledContextMenu(UcMainWorkButton ucWork)
        {
            ContextMenu menu = this.dgWork.Resources["DataGridContextMenu"] as ContextMenu;

            //解答設定
            MenuItem item_AnswerSetting = menu.Items[0] as MenuItem;
            item_AnswerSetting.Visibility = ucWork.btnAnswerSetting.Visibility;
            item_AnswerSetting.IsEnabled = ucWork.btnAnswerSetting.IsEnabled;

            //読取
            MenuItem item_Read = menu.Items[1] as MenuItem;
            item_Read.Visibility = ucWork.btnRead.Visibility;
            item_Read.IsEnabled = ucWork.btnRead.IsEnabled;



            //csv読込
            MenuItem item_ReadCsv = menu.Items[2] as MenuItem;
            item_ReadCsv.Visibility = ucWork.btnReadCsv.Visibility;
            item_ReadCsv.IsEnabled = ucWork.btnReadCsv.IsEnabled;

            

            //読取修正
            MenuItem item_Correct = menu.Items[3] as MenuItem;
            item_Correct.Visibility = ucWork.btnCorrect.Visibility;
            item_Correct.IsEnabled = ucWork.btnCorrect.IsEnabled;

            //集計結果
            MenuItem item_Result = menu.Items[4] as MenuItem;
            item_Result.Visibility = ucWork.btnScoreResult.Visibility;
            item_Result.IsEnabled = ucWork.btnScoreResult.IsEnabled;
        }
    }
}
