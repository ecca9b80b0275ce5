/*
 * A read-only grid of subjects for one parent data unit, with day, period and text filtering, a
 * remembered sort, and natural-order string comparers. The table from dataunitEntity is kept in
 * displayDt, and filtering always starts from it. Sorting reorders whatever view the grid
 * currently shows, so a filter survives a sort, and after a new filter dataGridSort reapplies the
 * stored sortedColumnName and sortedIsAccending. Selection is tracked by the DATAUNITID in the
 * first column rather than by row index, so each re-sort or refilter looks the ID up again.
 * Selection changes go to MainWindow and to the attendance panel, which shows the subject name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MarkKun3
{
    /// <summary>
    /// UcMainSubjectTable.xaml の相互作用ロジック
    /// </summary>
    public partial class UcMainSubjectTable : UserControl
    {
        /// <summary>
        /// Header text of the last chosen sort column; empty means no sort, and dataGridSort then
        /// keeps the loaded order. The constructor takes both values, so a new instance can start
        /// with an earlier order.
        /// </summary>
        public string sortedColumnName = "";
        public bool sortedIsAccending = true;

        private MainWindow w;
        private Definition.DataunitEntity dataunitEntity;
        private System.Data.DataTable displayDt;
        private ucMainAttendancePanel ucAttPanel;

        public UcMainSubjectTable(MainWindow _w, Definition.DataunitEntity _dataunitEntity, long _parentID, ucMainAttendancePanel _ucAttPanel, string _sortedColumnName, bool _sortedIsAccending)
        {
            InitializeComponent();
            w = _w;
            sortedColumnName = _sortedColumnName;
            sortedIsAccending = _sortedIsAccending;
            dataunitEntity = _dataunitEntity;
            ucAttPanel = _ucAttPanel;
            setDataSource(_parentID);
        }

        public void setDataSource(long _parentID)
        {
            // DATAUNITID and 曜日Num get a Visible extended property of False.ToString(), which
            // dgScoringResullt_AutoGeneratingColumn reads to hide them; they stay in the table for
            // ID lookup and day sorting.
            displayDt = dataunitEntity.GetDataUnit_Subject(_parentID);

            displayDt.Columns["DATAUNITID"].ExtendedProperties.Add("Visible", false.ToString());
            displayDt.Columns["曜日Num"].ExtendedProperties.Add("Visible", false.ToString());
            dgSubject.ItemsSource = displayDt.AsDataView();
            dataGridSort();
        }

        /// <summary>
        /// ロードイベント時のテーブルリフレッシュ
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Reapplies the stored sort, then selects column 1 of the selected subject's row, or
            // of the first row when nothing is selected, which also pushes the subject name to the
            // attendance panel.
            dgSubject.CanUserAddRows = false;
            dataGridSort();
            this.DataGridSelectCell(this.getRowIndex(this.getSelectionDataUnitID()), 1);
            setContextMenu();
        }

        private void setContextMenu()
        {
            // This menu is set on the grid itself; rows get their own menu from the grid resources
            // in MyDataGrid_Row_MouseRightButtonUp.
            ContextMenu menu = new ContextMenu();

            menu.Items.Add(getMenuItem("科目をまとめて作成", new RoutedEventHandler(CreateSubjectFromExcel_Click)));
            menu.Items.Add(getMenuItem("科目作成", new RoutedEventHandler(CreateSubject_Click)));

            dgSubject.ContextMenu = menu;
        }

        protected System.Windows.Controls.MenuItem getMenuItem(string header, RoutedEventHandler reHandler)
        {
            System.Windows.Controls.MenuItem menu = new System.Windows.Controls.MenuItem();
            menu.Header = header;
            menu.Click += reHandler;
            return menu;
        }


        private void dataGridSort()
        {
            // The ID is read before sorting because each sort replaces ItemsSource with a new
            // view, after which the row is found again by ID; a column named 曜日 is routed to
            // ExecuteSort_Days.
            long selectedDATAUNITID = this.getSelectionDataUnitID();
            System.ComponentModel.ListSortDirection direction = ListSortDirection.Ascending;
            if (sortedIsAccending == false)
            {
                direction = ListSortDirection.Descending;
            }
            if (sortedColumnName == "曜日")
            {
                this.ExecuteSort_Days(direction);
            }
            else if (sortedColumnName != "")
            {
                this.ExecuteSort(sortedColumnName, direction);
            }
            this.DataGridSelectCell(this.getRowIndex(selectedDATAUNITID), 1);
        }


        #region 選択、選択解除
        public void DataGridSelectCell(int row, int column, bool isBeginEdit = false)
        {
            // An out-of-range row or column selects nothing, for example row 0 on an empty grid.
            if (row < 0 || dgSubject.Items.Count <= row || column < 0 || dgSubject.Columns.Count <= column)
            {
                return;
            }

            DataGridCellInfo cellInfoToSelect = new System.Windows.Controls.DataGridCellInfo(this.dgSubject.Items[row], this.dgSubject.Columns[column]);

            // Focus is set first so the selection and current cell show as active; the panel's
            // subject text is refreshed whether or not editing begins.
            this.dgSubject.Focus();
            this.dgSubject.SelectedIndex = row;
            this.dgSubject.CurrentCell = cellInfoToSelect;

            if (isBeginEdit)
            {
                this.dgSubject.BeginEdit();
            }
            ucAttPanel.setSubjectStr(getSelectSubjectName());
        }
        #endregion

        #region 表示・編集制御

        /// <summary>
        /// セル編集の禁止
        /// </summary>
        protected virtual void dgScoringResullt_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Cancelling every BeginningEdit keeps the grid read-only, so even DataGridSelectCell
            // with isBeginEdit true starts no edit unless a subclass overrides this.
            e.Cancel = true;
        }

        /// <summary>
        /// DataGridの列の制御
        /// </summary>
        private void dgScoringResullt_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            //確認テーブルFor
            foreach (DataColumn dcItem in this.displayDt.Columns)
            {
                //テーブル列名とAutoGenerate時のプロパティ名が同一の場合
                if (e.PropertyName == dcItem.ColumnName)
                {
                    //拡張プロパティに"Visible(false)"が設定されている場合
                    if (dcItem.ExtendedProperties.ContainsKey("Visible"))
                    {
                        if (dcItem.ExtendedProperties["Visible"].ToString() == false.ToString())
                        {
                            //列のVisibility要素をHiddenに変更
                            e.Column.Visibility = Visibility.Hidden;
                            break;
                        }
                    }
                }
            }

            //_→__に置換
            e.Column.Header = ((string)e.Column.Header).Replace("_", "__");
        }
        #endregion

        #region DataGrid関連イベント
        //行が選択された
        void dgSubject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Column 0 of each row holds DATAUNITID and is cast straight to long; with no row
            // selected the main window is not told, but the panel's work selection is still
            // cleared and its subject text set to empty.
            System.Data.DataRowView drv = this.dgSubject.SelectedItem as System.Data.DataRowView;

            //空じゃなかったら
            if (null != drv)
            {
                MainWindow.call_SelectionChanged_Table((long)drv[0], w, TestData.EnumTestType.att_subject);
            }
            ucAttPanel.selectedClear_Work();
            ucAttPanel.setSubjectStr(getSelectSubjectName());

            dgSubject_ResetRowColor();
        }

        private void MyDataGrid_Row_MouseLeftButtonup(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Sends the same notification on mouse up, which also covers clicking a row that is
            // already selected, where SelectionChanged does not fire; it leaves the subject text
            // alone, and Handled stops further routing.
            System.Data.DataRowView drv = this.dgSubject.SelectedItem as System.Data.DataRowView;

            //空じゃなかったら
            if (null != drv)
            {
                MainWindow.call_SelectionChanged_Table((long)drv[0], w, TestData.EnumTestType.att_subject);
            }
            ucAttPanel.selectedClear_Work();

            e.Handled = true;
        }

        public void dgSubject_ResetRowColor()
        {
        }

        public void dgSubject_setSelectRowColor()
        {
        }

        public void dgSubject_setSelectRowColor_work()
        {
        }

        //行色を変える
        public void dgSubject_chageRowColor()
        {
            dgSubject_ResetRowColor();
            dgSubject_setSelectRowColor_work();
        }

        public void dgSubject_clearSelectedItem()
        {
            // Clearing SelectedItem when a row was selected raises dgSubject_SelectionChanged with
            // no row, which clears the panel's work selection and subject text.
            dgSubject.SelectedItem = null;
        }

        public long getSelectionDataUnitID()
        {
            // Falls back to the first row's ID when nothing is selected, and returns -1 only when
            // the grid has no rows; with rows 7 and 12 and no selection it returns 7.
            long retDataUnitID = -1;

            System.Data.DataRowView drv = this.dgSubject.SelectedItem as System.Data.DataRowView;
            if (drv != null)
            {
                retDataUnitID = (long)drv[0];
            }

            if (retDataUnitID == -1 && dgSubject.Items.Count > 0)
            {
                System.Data.DataRowView firstDrv = dgSubject.Items[0] as System.Data.DataRowView;
                if (firstDrv != null)
                {
                    retDataUnitID = (long)firstDrv[0];
                }
            }
            return retDataUnitID;
        }

        public List<long> getSelectionDataUnitIDList()
        {
            // Takes the first column of every selected row; items that are not DataRowView are
            // skipped, and an empty selection gives an empty list.
            List<long> retDataUnitIDs = new List<long>();

            foreach (var item in dgSubject.SelectedItems)
            {
                System.Data.DataRowView drv = item as System.Data.DataRowView;
                if (drv != null)
                {
                    retDataUnitIDs.Add((long)drv[0]);
                }
            }

            return retDataUnitIDs;
        }

        public int getRowIndex(long dataUnitID)
        {
            // Returns 0 both for an ID of -1 or less and for an ID not found, so a missing ID
            // lands on the first row: with IDs 7, 12, 30, asking for 30 gives 2 and asking for 99
            // gives 0.
            int index = 0;

            if (dataUnitID > -1)
            {
                for (int i = 0; i < dgSubject.Items.Count; i++)
                {
                    System.Data.DataRowView drv = dgSubject.Items[i] as System.Data.DataRowView;
                    if (drv != null)
                    {
                        if ((long)drv[0] == dataUnitID)
                        {
                            index = i;
                            break;
                        }
                    }
                }
            }
            else
            {
                index = 0;
            }

            return index;
        }

        public string getSelectSubjectName()
        {
            string subjectName = "";

            System.Data.DataRowView drv = dgSubject.SelectedItem as System.Data.DataRowView;
            if (drv != null)
            {
                // The column index is the integer value of Definition.Subject.SUBJECTNAME, so that
                // enum must follow the subject table's column order; with nothing selected the
                // name is empty.
                subjectName = drv[(int)Definition.Subject.SUBJECTNAME].ToString();
            }

            return subjectName;
        }

        public void setFillterDt(List<string> checkList_Days, List<string> checkList_Hour, string fillterStr)
        {
            // The selected ID is saved first because replacing ItemsSource drops the selection.
            long SelectDATAUNITID = -1;
            System.Data.DataRowView drv = dgSubject.SelectedItem as System.Data.DataRowView;
            if (drv != null)
            {
                SelectDATAUNITID = (long)drv[0];
            }

            // Each condition is skipped when its input is empty; otherwise a row must match a
            // checked day, a checked period, and contain fillterStr in one of the four text
            // columns. Since it starts from displayDt, each call replaces the previous filter
            // rather than narrowing it.
            var filteredRows = from r in this.displayDt.AsEnumerable()
                      where checkList_Days.Count() == 0 ||
                        checkList_Days.Contains(r.Field<string>("曜日"))
                      where checkList_Hour.Count() == 0 ||
                        checkList_Hour.Contains(r["時限"].ToString())
                      where fillterStr == "" ||
                        (r["教員名"].ToString().Contains(fillterStr) ||
                        r["科目名"].ToString().Contains(fillterStr) ||
                        r["科目コード"].ToString().Contains(fillterStr) ||
                        r["備考"].ToString().Contains(fillterStr))
                      select r;

            var filteredView = filteredRows.AsDataView();
            dgSubject.ItemsSource = filteredView;

            System.Data.EnumerableRowCollection<System.Data.DataRow> selectedRows = null;
            // When rows remain, the old ID is looked up in the result: if it survived its new row
            // is selected, otherwise row 0, both at column 0.
            if (filteredRows.Any())
            {
                selectedRows = from r in filteredView.ToTable().AsEnumerable()
                       where r.Field<Int64>("DATAUNITID") == SelectDATAUNITID
                       select r;

                if (selectedRows != null && selectedRows.Any() == false)
                {
                    DataGridSelectCell(0, 0);
                }
                else
                {
                    DataGridSelectCell(getRowIndex(SelectDATAUNITID), 0);
                }
            }
            else
            {
                // Nothing matches, so the selection is cleared and the main window is told with ID
                // -1.
                this.dgSubject_clearSelectedItem();
                MainWindow.call_SelectionChanged_Table(-1, w, TestData.EnumTestType.att_subject);
            }

            // The filtered view follows displayDt's order, so the stored sort is reapplied here
            // and the row reselected by ID.
            dataGridSort();
        }

        /// <summary>
        /// Each right-click resets the row's menu from the grid resources: the many-selection menu
        /// when two or more rows are selected, otherwise the single-row menu.
        /// </summary>
        private void MyDataGrid_Row_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as DataGridRow).ContextMenu = null;

            //もし複数選択したら
            if (this.dgSubject.SelectedItems.Count >= 2)
            {
                (sender as DataGridRow).ContextMenu = (this.dgSubject.Resources["DataGridContextMenu_manySelection"] as ContextMenu);
            }
            else
            {
                (sender as DataGridRow).ContextMenu = (this.dgSubject.Resources["DataGridContextMenu"] as ContextMenu);
            }
        }
        #endregion

        #region メニュー上の操作
        /// <summary>
        /// The menu handlers below do no work of their own; they forward to MainWindow, passing
        /// sender and event data where it takes them and att_subject as the item type for remove
        /// and copy.
        /// </summary>
        private void CreateSubjectFromExcel_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallcreateSubject_FromFile(w);
        }

        // 科目作成
        private void CreateSubject_Click(object sender, RoutedEventArgs e)
        {
            // The subject is created under the main window's currently selected year data unit.
            MainWindow.CallCreateAttSubjectWindow(w, w.selectDataUnitID_Year);
        }

        private void btnNameList_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallNamelistWindow(w);
        }

        private void btnWorkCreate_Click(object sender, RoutedEventArgs e)
        {
            long tmpSelectedSubjectID = MainWindow.GetSelectedSubjectID(w);
            MainWindow.CallCreateWork(w, tmpSelectedSubjectID, TestData.EnumTestType.att_coursework);
        }

        private void btnAttendanceSetting_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.CallAttendanceSettingWindow(w);
        }

        //コースを編集する
        private void EditAtt_Subject_Click(object sender, RoutedEventArgs e)
        {
            w.call_EditAtt_Subject_Click(sender, e);
        }

        //コースを削除する（確認あり）
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            w.call_Remove_Click(sender, e, TestData.EnumTestType.att_subject);
        }

        //複数選択下でのみ表示されるため、複数削除をやってOK
        private void RemoveManyItem_Click(object sender, RoutedEventArgs e)
        {
            w.call_RemoveManyItem_Click(sender, e, TestData.EnumTestType.att_subject);
        }

        //重複開講する
        private void SubjectCopy_Click(object sender, RoutedEventArgs e)
        {
            w.call_SubjectCopy_Click(sender, e, TestData.EnumTestType.att_subject);
        }
        #endregion
        #region ソート処理

        private void dgSubject_Sorting(object sender, DataGridSortingEventArgs e)
        {
            long selectedDATAUNITID = this.getSelectionDataUnitID();

            // Toggles from the column's current glyph: Ascending becomes Descending, and
            // Descending or no glyph becomes Ascending, so the first click sorts ascending.
            System.ComponentModel.ListSortDirection direction = (e.Column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;

            // The header text is stored as the column name and ExecuteSort looks cells up by it,
            // so header and data column name must match.
            sortedColumnName = e.Column.Header.ToString();
            if (direction == ListSortDirection.Ascending)
            {
                sortedIsAccending = true;
            }
            else if (direction == ListSortDirection.Descending)
            {
                sortedIsAccending = false;
            }
            // Handling the event stops the DataGrid's own sort, so order and glyph come only from
            // ExecuteSort or ExecuteSort_Days.
            e.Handled = true; //ソートをキャンセル。

            if (sortedColumnName == "曜日")
            {
                ExecuteSort_Days(direction);
            }
            else
            {
                ExecuteSort(sortedColumnName, direction);
            }
            this.DataGridSelectCell(this.getRowIndex(selectedDATAUNITID), 1);
        }

        public void ExecuteSort(string columnName, System.ComponentModel.ListSortDirection direction)
        {
            // ソートを実行する。
            //datasetから生成したdataviewを取得する。
            DataView dataView = (DataView)dgSubject.ItemsSource;

            // Sorting a copy of the current view keeps any filter; the grid then shows a view over
            // that copy rather than over displayDt.
            DataTable dt = dataView.ToTable();
            DataView sortedView;

            // ソートを実行するにはToList<>で配列に取得してから行わないといけない。
            if (direction == ListSortDirection.Ascending)
            {
                // OrderBy compares the raw cell objects with the default comparer, so numbers sort
                // numerically and text by plain string comparison, not by the natural comparers
                // below.
                sortedView = dt.AsEnumerable().OrderBy(r => r[columnName]).AsDataView();
            }
            else
            {
                sortedView = dt.AsEnumerable().OrderByDescending(r => r[columnName]).AsDataView();
            }

            dgSubject.ItemsSource = sortedView;

            // Only the matching header gets the glyph; other columns keep whatever direction they
            // last had.
            foreach (DataGridColumn col in dgSubject.Columns)
            {
                if (col.Header.ToString() == columnName)
                {
                    col.SortDirection = direction;
                }
            }
        }

        public void ExecuteSort_Days(System.ComponentModel.ListSortDirection direction)
        {
            // ソートを実行する。
            //datasetから生成したdataviewを取得する。
            DataView dataView = (DataView)dgSubject.ItemsSource;

            DataTable dt = dataView.ToTable();
            DataView sortedView;
            if (direction == ListSortDirection.Ascending)
            {
                // Days are ordered by the hidden 曜日Num column, so they follow its numbers rather
                // than the alphabetical order of the day text.
                sortedView = dt.AsEnumerable().OrderBy(r => r["曜日Num"]).AsDataView();
            }
            else
            {
                sortedView = dt.AsEnumerable().OrderByDescending(r => r["曜日Num"]).AsDataView();
            }
            dgSubject.ItemsSource = sortedView;

            foreach (DataGridColumn col in dgSubject.Columns)
            {
                if (col.Header.ToString() == "曜日")
                {
                    col.SortDirection = direction;
                }
            }
        }
        #endregion
    }

    #region 自然順ソートのクラス
    ///<summary>自然な順番で比較するクラス</summary>
    /// <remarks>自然な順番で比較するクラス</remarks>
    public class LibraryNoNaturalComparer : NaturalComparer
    {
        /// <summary>
        /// Reverses the base natural order by swapping the arguments whenever the direction is not
        /// Ascending.
        /// </summary>
        ListSortDirection _direction;
        /// <summary>コンストラクタ</summary>
        /// <param name="direction"> Ascendig指定で昇順、Descending指定で降順の並べ替え</param>
        public LibraryNoNaturalComparer(ListSortDirection direction)
        {
            this._direction = direction;
        }

        ///<summary>大小比較</summary>
        /// <param name="x">比較する値１</param>
        /// <param name="y">比較する値２</param>
        public override int Compare(object x, object y)
        {
            if (this._direction != ListSortDirection.Ascending)
            {
                return base.Compare(y, x);
            }
            return base.Compare(x, y);
        }
    }
    public class NaturalComparer : System.Collections.IComparer, IDisposable
    {
        ///<summary>分割済み文字列のテーブル</summary>
        Dictionary<string, string[]> table;

        ///<summary>コンストラクタ</summary>
        public NaturalComparer()
        {
            // Cache of split parts keyed by the original text; it grows with every distinct value
            // compared until Dispose.
            this.table = new Dictionary<string, string[]>();
        }

        ///<summary>大小比較</summary>
        /// <param name="s1">比較する値１</param>
        /// <param name="s2">比較する値２</param>
        /// <returns>s1が小さいときマイナス、大きいときプラス、同じ時ゼロ</returns>
        public virtual int Compare(object s1, object s2)
        {
            // Both arguments are turned into strings first, and identical text returns 0 before
            // any splitting.
            string l = s1.ToString();
            string r = s2.ToString();
            if (l == r)
                return 0;

            //リストにキーが無いときは分割して格納する。
            if (this.table.TryGetValue(l, out string[] a) == false)
            {
                // Spaces are removed, then Regex.Split with a capturing group keeps digit runs as
                // their own parts: A10 splits into A, 10 and an empty tail, and A9 into A, 9 and
                // an empty tail.
                a = System.Text.RegularExpressions.Regex.Split(l.Replace(" ", ""), "([0-9]+)");
                this.table.Add(l, a);
            }
            if (this.table.TryGetValue(r, out string[] b) == false)
            {
                b = System.Text.RegularExpressions.Regex.Split(r.Replace(" ", ""), "([0-9]+)");
                this.table.Add(r, b);
            }

            //それぞれに対して比較する
            for (int i = 0; i < a.Length && i < b.Length; i++)
            {
                //部分文字列が異なっていたら、その段階で結果を返す。
                if (a[i] != b[i])
                {
                    // The first differing part decides; for A10 against A9 that is 10 against 9,
                    // compared as numbers, so A9 sorts first.
                    return PartCompare(a[i], b[i]);
                }
            }
            //部分文字列が全部同じ時は長さで比較
            if (b.Length > a.Length)
                return -1;
            else if (a.Length > b.Length)
                return 1;
            else
                return 0;
        }


        /// <summary>
        /// Clears and drops the cache; because the table is then null, Compare after Dispose
        /// throws.
        /// </summary>
        public void Dispose()
        {
            this.table.Clear();
            this.table = null;
        }

        /// <summary>
        /// Compares as numbers only when both parts parse as int, otherwise as strings, which also
        /// covers digit runs too long for int, such as 99999999999 against 5.
        /// </summary>
        private static int PartCompare(string left, string right)
        {
            if (int.TryParse(left, out int x) == false)
                return left.CompareTo(right);
            if (int.TryParse(right, out int y) == false)
                return left.CompareTo(right);
            return x.CompareTo(y);
        }


    }
    #endregion
}
