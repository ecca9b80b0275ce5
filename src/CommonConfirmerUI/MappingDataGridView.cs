/*
 * Reshapes a wide source grid into a tall one. SetData takes each row of a target DataGridView
 * and, using a built-in mapping table, expands it into 31 display rows of 11 columns. Bound
 * display cells hold BindCellValue objects that point at target coordinates and read the target's
 * current value whenever their text is taken, while fixed cells hold CellValue text. After each
 * binding completes, target cell styles are copied over and an index from target coordinates to
 * display cells is built, which later target style changes use to restyle the matching cells.
 * Selection, double-clicks and cell lookups are passed from display cells to the target cells they
 * point at, so SetData must run before any of them.
 */
namespace CommonConfirmerUI {
    using System;
    using System.Data;
    using System.Linq;
    using System.Windows.Forms;
    /// <summary>
    /// A read-only view grid whose cells never hold raw data, only CellValue or BindCellValue
    /// instances. Every handler below tells the two apart by type, and only bound cells are passed
    /// through to the target.
    /// </summary>
    public class MappingDataGridView : DataGridView {
        /// <summary>
        /// The grid whose rows are reshaped. It is null from construction until SetData runs, and
        /// the selection, style, double-click and lookup paths all read it, so they expect SetData
        /// to have run first.
        /// </summary>
        protected DataGridView targetDataGridView;
        /// <summary>
        /// The handler supplied by the caller. A double-click on a bound cell invokes it with the
        /// target grid as sender and the target cell's coordinates in the arguments.
        /// </summary>
        protected DataGridViewCellEventHandler CellDoubleClickEvent;
        /// <summary>
        /// Maps target (row, column) to the display cells bound there. It is rebuilt on each
        /// DataBindingComplete and is null before the first one, in which case lookups return no
        /// cells.
        /// </summary>
        protected DataTable mappingCellTable;
        /// <summary>
        /// Event wiring in InitializeComponent happens first. The handler is only invoked from the
        /// double-click branch for bound cells, so it must be non-null by the time such a cell is
        /// double-clicked.
        /// </summary>
        public MappingDataGridView(DataGridViewCellEventHandler CellDoubleClickEvent) {
            this.InitializeComponent();
            this.CellDoubleClickEvent = CellDoubleClickEvent;
            this.targetDataGridView = null;
        }

        /// <summary>
        /// Locks the grid against user edits, row adds and deletes, and row resizing, and fixes the
        /// row height at 21. It also attaches the four handlers that keep this grid tied to the
        /// target. The BeginInit/EndInit and SuspendLayout/ResumeLayout pairs bracket the property
        /// changes.
        /// </summary>
        protected void InitializeComponent() {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            this.AllowUserToAddRows = false;
            this.AllowUserToDeleteRows = false;
            this.AllowUserToResizeRows = false;
            this.ReadOnly = true;
            this.RowTemplate.Height = 21;
            this.CellDoubleClick += new DataGridViewCellEventHandler(this.UcMappingDataGridView_CellDoubleClick);
            this.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(this.MappingDataGridView_DataBindingComplete);
            this.SelectionChanged += new EventHandler(this.MappingDataGridView_SelectionChanged);
            this.SortCompare += new DataGridViewSortCompareEventHandler(this.MappingDataGridView_SortCompare);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }
        /// <summary>
        /// The public entry point and the only place DataSource is set. It subscribes to the
        /// target's DataSourceChanged and CellStyleChanged, then builds the display table by
        /// expanding each target row through the mapping table. Example: a target with 2 rows
        /// yields 62 display rows before any sorting, with rows 0–30 pointing at target row 0 and
        /// rows 31–61 at target row 1.
        /// </summary>
        public virtual void SetData(DataGridView targetDataGridView) {
            this.targetDataGridView = targetDataGridView;
            this.targetDataGridView.DataSourceChanged += new EventHandler(this.TargetDataGridView_DataSourceChanged);
            this.targetDataGridView.CellStyleChanged += new DataGridViewCellEventHandler(this.TargetDataGridView_CellStyleChanged);
            // The mapping table is rebuilt on every SetData call; its entries are the same each
            // time.
            var mappingTable = this.CreateMappingTable();
            var displayDgvSouceTable = this.CreateDisplayDgvSouceTable();
            // Rows are appended in target order, and each target row adds one contiguous block
            // whose height is one more than the largest newRowIndex in the mapping.
            foreach (DataGridViewRow targetRow in this.targetDataGridView.Rows) {
                DataRow[] dataRows = this.CreateOneRow(targetRow, mappingTable, displayDgvSouceTable);
                foreach (DataRow dr in dataRows) {
                // Rows are added in array order, that is by newRowIndex, so each block reads top
                // to bottom as display rows 0 through 30.
                displayDgvSouceTable.Rows.Add(dr);
            }
        }
            // Setting DataSource triggers binding, whose DataBindingComplete handler applies
            // styles and builds mappingCellTable. Both steps read targetDataGridView, which is why
            // it is stored at the top of this method.
            this.DataSource = displayDgvSouceTable;
        }
        /// <summary>
        /// Walks every display cell, column by column. For each bound cell whose target coordinates
        /// fall inside the target grid, it assigns the target cell's Style to that display cell.
        /// Fixed CellValue cells and unfilled cells keep their own style.
        /// </summary>
        private void SetStyle(DataGridView targetDataGridView) {
            for (int columnIndex = 0; columnIndex < this.Columns.Count; columnIndex++) {
                for (int rowIndex = 0; rowIndex < this.Rows.Count; rowIndex++) {
                    var bindCellValue = this.Rows[rowIndex].Cells[columnIndex].Value;
                    if (bindCellValue is BindCellValue bindCell) {
                        // Guards against a target that has shrunk: for example, a binding to
                        // target row 3 is skipped when the target now has only 2 rows.
                        if (bindCell.targetRowIndex < targetDataGridView.RowCount && bindCell.targetColumnIndex < targetDataGridView.ColumnCount) {
                            this.Rows[rowIndex].Cells[columnIndex].Style = targetDataGridView.Rows[bindCell.targetRowIndex].Cells[bindCell.targetColumnIndex].Style;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns one target row into a block of new display rows, one per newRowIndex from 0 to the
        /// mapping's maximum. Each mapping entry fills one display cell: an empty cellValue binds
        /// the cell to oldColumnIndex of this target row, and any other text is placed as a fixed
        /// CellValue. Cells no entry names stay DBNull. The rows are created with NewRow but not
        /// added here; SetData adds them. The method is virtual, so a subclass can lay out a block
        /// differently.
        /// </summary>
        protected virtual DataRow[] CreateOneRow(DataGridViewRow targetRow, DataTable mappingTable, DataTable displayDgvSouceTable) {
            // The block height comes from the mapping itself: with newRowIndex running 0–30 the
            // maximum is 30, so 31 rows are made. An empty mapping table makes Max throw
            // InvalidOperationException.
            int maxNewRowIndex = mappingTable.AsEnumerable()
                .Select(row => Convert.ToInt32(row.Field<object>("newRowIndex"))).Max();
           
            DataRow[] daterows = new DataRow[maxNewRowIndex + 1];
            for (int i = 0; i <= maxNewRowIndex; i++) {
               // NewRow gives rows with the display table's 11 columns, all DBNull until a mapping
               // entry fills them.
               daterows[i] = displayDgvSouceTable.NewRow();
            }

            foreach (DataRow mappingRow in mappingTable.Rows) {
                // newRowIndex indexes the array and newColumnIndex indexes the DataRow, so they
                // must stay within 0..max and 0..10 respectively.
                int newRowIndex = Convert.ToInt32(mappingRow.Field<object>("newRowIndex"));
                int newColumnIndex = Convert.ToInt32(mappingRow.Field<object>("newColumnIndex"));
                // Field<string> returns null for DBNull, and IsNullOrEmpty treats null and ""
                // alike, so either one marks a bound cell.
                if (String.IsNullOrEmpty(mappingRow.Field<string>("cellValue"))) {
                    //binding data.
                    int targetTableRow = targetRow.Index;
                    // oldColumnIndex is only read on this path; fixed-text entries carry 0 there
                    // and it is ignored.
                    int targetTableColumn = Convert.ToInt32(mappingRow.Field<object>("oldColumnIndex"));
                    // The binding stores coordinates, not the value. The grid reference comes from
                    // the row itself and the row index is the row's current Index, so later
                    // changes in that target cell appear when the display repaints.
                    var bindCellValue = new BindCellValue(targetRow.DataGridView, targetTableRow, targetTableColumn);
                    daterows[newRowIndex][newColumnIndex] = bindCellValue;
                    continue;
                } else {
                    //fixed data.
                    daterows[newRowIndex][newColumnIndex] = new CellValue(mappingRow.Field<string>("cellValue"));
                }

            }
            return daterows;
        }
        /// <summary>
        /// Builds the layout as rows of (newRowIndex, newColumnIndex, oldColumnIndex, cellValue),
        /// one per display cell of a block: 341 entries covering 31 rows × 11 columns. Display
        /// columns 0–2 repeat target columns 0–2 on every row, and column 3 holds fixed text.
        /// Columns 4–10 of display row r bind to target column 3 + 7·r + (c − 4), so bindings reach
        /// up to target column 219.
        /// </summary>
        private DataTable CreateMappingTable() {
            var result = new DataTable();
            result.Columns.Add("newRowIndex", typeof(int));
            result.Columns.Add("newColumnIndex", typeof(int));
            result.Columns.Add("oldColumnIndex", typeof(int));
            result.Columns.Add("cellValue", typeof(string));
            // Display column 0 in all 31 rows binds to target column 0; the next two groups do the
            // same for columns 1 and 2.
            result.Rows.Add(new object[] { 0, 0, 0, "" });
            result.Rows.Add(new object[] { 1, 0, 0, "" });
            result.Rows.Add(new object[] { 2, 0, 0, "" });
            result.Rows.Add(new object[] { 3, 0, 0, "" });
            result.Rows.Add(new object[] { 4, 0, 0, "" });
            result.Rows.Add(new object[] { 5, 0, 0, "" });
            result.Rows.Add(new object[] { 6, 0, 0, "" });
            result.Rows.Add(new object[] { 7, 0, 0, "" });
            result.Rows.Add(new object[] { 8, 0, 0, "" });
            result.Rows.Add(new object[] { 9, 0, 0, "" });
            result.Rows.Add(new object[] { 10, 0, 0, "" });
            result.Rows.Add(new object[] { 11, 0, 0, "" });
            result.Rows.Add(new object[] { 12, 0, 0, "" });
            result.Rows.Add(new object[] { 13, 0, 0, "" });
            result.Rows.Add(new object[] { 14, 0, 0, "" });
            result.Rows.Add(new object[] { 15, 0, 0, "" });
            result.Rows.Add(new object[] { 16, 0, 0, "" });
            result.Rows.Add(new object[] { 17, 0, 0, "" });
            result.Rows.Add(new object[] { 18, 0, 0, "" });
            result.Rows.Add(new object[] { 19, 0, 0, "" });
            result.Rows.Add(new object[] { 20, 0, 0, "" });
            result.Rows.Add(new object[] { 21, 0, 0, "" });
            result.Rows.Add(new object[] { 22, 0, 0, "" });
            result.Rows.Add(new object[] { 23, 0, 0, "" });
            result.Rows.Add(new object[] { 24, 0, 0, "" });
            result.Rows.Add(new object[] { 25, 0, 0, "" });
            result.Rows.Add(new object[] { 26, 0, 0, "" });
            result.Rows.Add(new object[] { 27, 0, 0, "" });
            result.Rows.Add(new object[] { 28, 0, 0, "" });
            result.Rows.Add(new object[] { 29, 0, 0, "" });
            result.Rows.Add(new object[] { 30, 0, 0, "" });

            result.Rows.Add(new object[] { 0, 1, 1, "" });
            result.Rows.Add(new object[] { 1, 1, 1, "" });
            result.Rows.Add(new object[] { 2, 1, 1, "" });
            result.Rows.Add(new object[] { 3, 1, 1, "" });
            result.Rows.Add(new object[] { 4, 1, 1, "" });
            result.Rows.Add(new object[] { 5, 1, 1, "" });
            result.Rows.Add(new object[] { 6, 1, 1, "" });
            result.Rows.Add(new object[] { 7, 1, 1, "" });
            result.Rows.Add(new object[] { 8, 1, 1, "" });
            result.Rows.Add(new object[] { 9, 1, 1, "" });
            result.Rows.Add(new object[] { 10, 1, 1, "" });
            result.Rows.Add(new object[] { 11, 1, 1, "" });
            result.Rows.Add(new object[] { 12, 1, 1, "" });
            result.Rows.Add(new object[] { 13, 1, 1, "" });
            result.Rows.Add(new object[] { 14, 1, 1, "" });
            result.Rows.Add(new object[] { 15, 1, 1, "" });
            result.Rows.Add(new object[] { 16, 1, 1, "" });
            result.Rows.Add(new object[] { 17, 1, 1, "" });
            result.Rows.Add(new object[] { 18, 1, 1, "" });
            result.Rows.Add(new object[] { 19, 1, 1, "" });
            result.Rows.Add(new object[] { 20, 1, 1, "" });
            result.Rows.Add(new object[] { 21, 1, 1, "" });
            result.Rows.Add(new object[] { 22, 1, 1, "" });
            result.Rows.Add(new object[] { 23, 1, 1, "" });
            result.Rows.Add(new object[] { 24, 1, 1, "" });
            result.Rows.Add(new object[] { 25, 1, 1, "" });
            result.Rows.Add(new object[] { 26, 1, 1, "" });
            result.Rows.Add(new object[] { 27, 1, 1, "" });
            result.Rows.Add(new object[] { 28, 1, 1, "" });
            result.Rows.Add(new object[] { 29, 1, 1, "" });
            result.Rows.Add(new object[] { 30, 1, 1, "" });

            result.Rows.Add(new object[] { 0, 2, 2, "" });
            result.Rows.Add(new object[] { 1, 2, 2, "" });
            result.Rows.Add(new object[] { 2, 2, 2, "" });
            result.Rows.Add(new object[] { 3, 2, 2, "" });
            result.Rows.Add(new object[] { 4, 2, 2, "" });
            result.Rows.Add(new object[] { 5, 2, 2, "" });
            result.Rows.Add(new object[] { 6, 2, 2, "" });
            result.Rows.Add(new object[] { 7, 2, 2, "" });
            result.Rows.Add(new object[] { 8, 2, 2, "" });
            result.Rows.Add(new object[] { 9, 2, 2, "" });
            result.Rows.Add(new object[] { 10, 2, 2, "" });
            result.Rows.Add(new object[] { 11, 2, 2, "" });
            result.Rows.Add(new object[] { 12, 2, 2, "" });
            result.Rows.Add(new object[] { 13, 2, 2, "" });
            result.Rows.Add(new object[] { 14, 2, 2, "" });
            result.Rows.Add(new object[] { 15, 2, 2, "" });
            result.Rows.Add(new object[] { 16, 2, 2, "" });
            result.Rows.Add(new object[] { 17, 2, 2, "" });
            result.Rows.Add(new object[] { 18, 2, 2, "" });
            result.Rows.Add(new object[] { 19, 2, 2, "" });
            result.Rows.Add(new object[] { 20, 2, 2, "" });
            result.Rows.Add(new object[] { 21, 2, 2, "" });
            result.Rows.Add(new object[] { 22, 2, 2, "" });
            result.Rows.Add(new object[] { 23, 2, 2, "" });
            result.Rows.Add(new object[] { 24, 2, 2, "" });
            result.Rows.Add(new object[] { 25, 2, 2, "" });
            result.Rows.Add(new object[] { 26, 2, 2, "" });
            result.Rows.Add(new object[] { 27, 2, 2, "" });
            result.Rows.Add(new object[] { 28, 2, 2, "" });
            result.Rows.Add(new object[] { 29, 2, 2, "" });
            result.Rows.Add(new object[] { 30, 2, 2, "" });

            // From here, each display row r takes seven consecutive target columns into display
            // columns 4–10: row 0 gets 3–9, row 1 gets 10–16, and so on up to row 30, which gets
            // 213–219. Display column 3 is not touched in this group.
            result.Rows.Add(new object[] { 0, 4, 3, "" });

            result.Rows.Add(new object[] { 0, 5, 4, "" });

            result.Rows.Add(new object[] { 0, 6, 5, "" });

            result.Rows.Add(new object[] { 0, 7, 6, "" });

            result.Rows.Add(new object[] { 0, 8, 7, "" });

            result.Rows.Add(new object[] { 0, 9, 8, "" });

            result.Rows.Add(new object[] { 0, 10, 9, "" });

            result.Rows.Add(new object[] { 1, 4, 10, "" });

            result.Rows.Add(new object[] { 1, 5, 11, "" });

            result.Rows.Add(new object[] { 1, 6, 12, "" });

            result.Rows.Add(new object[] { 1, 7, 13, "" });

            result.Rows.Add(new object[] { 1, 8, 14, "" });

            result.Rows.Add(new object[] { 1, 9, 15, "" });

            result.Rows.Add(new object[] { 1, 10, 16, "" });

            result.Rows.Add(new object[] { 2, 4, 17, "" });

            result.Rows.Add(new object[] { 2, 5, 18, "" });

            result.Rows.Add(new object[] { 2, 6, 19, "" });

            result.Rows.Add(new object[] { 2, 7, 20, "" });

            result.Rows.Add(new object[] { 2, 8, 21, "" });

            result.Rows.Add(new object[] { 2, 9, 22, "" });

            result.Rows.Add(new object[] { 2, 10, 23, "" });

            result.Rows.Add(new object[] { 3, 4, 24, "" });

            result.Rows.Add(new object[] { 3, 5, 25, "" });

            result.Rows.Add(new object[] { 3, 6, 26, "" });

            result.Rows.Add(new object[] { 3, 7, 27, "" });

            result.Rows.Add(new object[] { 3, 8, 28, "" });

            result.Rows.Add(new object[] { 3, 9, 29, "" });

            result.Rows.Add(new object[] { 3, 10, 30, "" });

            result.Rows.Add(new object[] { 4, 4, 31, "" });

            result.Rows.Add(new object[] { 4, 5, 32, "" });

            result.Rows.Add(new object[] { 4, 6, 33, "" });

            result.Rows.Add(new object[] { 4, 7, 34, "" });

            result.Rows.Add(new object[] { 4, 8, 35, "" });

            result.Rows.Add(new object[] { 4, 9, 36, "" });

            result.Rows.Add(new object[] { 4, 10, 37, "" });

            result.Rows.Add(new object[] { 5, 4, 38, "" });

            result.Rows.Add(new object[] { 5, 5, 39, "" });

            result.Rows.Add(new object[] { 5, 6, 40, "" });

            result.Rows.Add(new object[] { 5, 7, 41, "" });

            result.Rows.Add(new object[] { 5, 8, 42, "" });

            result.Rows.Add(new object[] { 5, 9, 43, "" });

            result.Rows.Add(new object[] { 5, 10, 44, "" });

            result.Rows.Add(new object[] { 6, 4, 45, "" });

            result.Rows.Add(new object[] { 6, 5, 46, "" });

            result.Rows.Add(new object[] { 6, 6, 47, "" });

            result.Rows.Add(new object[] { 6, 7, 48, "" });

            result.Rows.Add(new object[] { 6, 8, 49, "" });

            result.Rows.Add(new object[] { 6, 9, 50, "" });

            result.Rows.Add(new object[] { 6, 10, 51, "" });

            result.Rows.Add(new object[] { 7, 4, 52, "" });

            result.Rows.Add(new object[] { 7, 5, 53, "" });

            result.Rows.Add(new object[] { 7, 6, 54, "" });

            result.Rows.Add(new object[] { 7, 7, 55, "" });

            result.Rows.Add(new object[] { 7, 8, 56, "" });

            result.Rows.Add(new object[] { 7, 9, 57, "" });

            result.Rows.Add(new object[] { 7, 10, 58, "" });

            result.Rows.Add(new object[] { 8, 4, 59, "" });

            result.Rows.Add(new object[] { 8, 5, 60, "" });

            result.Rows.Add(new object[] { 8, 6, 61, "" });

            result.Rows.Add(new object[] { 8, 7, 62, "" });

            result.Rows.Add(new object[] { 8, 8, 63, "" });

            result.Rows.Add(new object[] { 8, 9, 64, "" });

            result.Rows.Add(new object[] { 8, 10, 65, "" });

            result.Rows.Add(new object[] { 9, 4, 66, "" });

            result.Rows.Add(new object[] { 9, 5, 67, "" });

            result.Rows.Add(new object[] { 9, 6, 68, "" });

            result.Rows.Add(new object[] { 9, 7, 69, "" });

            result.Rows.Add(new object[] { 9, 8, 70, "" });

            result.Rows.Add(new object[] { 9, 9, 71, "" });

            result.Rows.Add(new object[] { 9, 10, 72, "" });

            result.Rows.Add(new object[] { 10, 4, 73, "" });

            result.Rows.Add(new object[] { 10, 5, 74, "" });

            result.Rows.Add(new object[] { 10, 6, 75, "" });

            result.Rows.Add(new object[] { 10, 7, 76, "" });

            result.Rows.Add(new object[] { 10, 8, 77, "" });

            result.Rows.Add(new object[] { 10, 9, 78, "" });

            result.Rows.Add(new object[] { 10, 10, 79, "" });

            result.Rows.Add(new object[] { 11, 4, 80, "" });

            result.Rows.Add(new object[] { 11, 5, 81, "" });

            result.Rows.Add(new object[] { 11, 6, 82, "" });

            result.Rows.Add(new object[] { 11, 7, 83, "" });

            result.Rows.Add(new object[] { 11, 8, 84, "" });

            result.Rows.Add(new object[] { 11, 9, 85, "" });

            result.Rows.Add(new object[] { 11, 10, 86, "" });

            result.Rows.Add(new object[] { 12, 4, 87, "" });

            result.Rows.Add(new object[] { 12, 5, 88, "" });

            result.Rows.Add(new object[] { 12, 6, 89, "" });

            result.Rows.Add(new object[] { 12, 7, 90, "" });

            result.Rows.Add(new object[] { 12, 8, 91, "" });

            result.Rows.Add(new object[] { 12, 9, 92, "" });

            result.Rows.Add(new object[] { 12, 10, 93, "" });

            result.Rows.Add(new object[] { 13, 4, 94, "" });

            result.Rows.Add(new object[] { 13, 5, 95, "" });

            result.Rows.Add(new object[] { 13, 6, 96, "" });

            result.Rows.Add(new object[] { 13, 7, 97, "" });

            result.Rows.Add(new object[] { 13, 8, 98, "" });

            result.Rows.Add(new object[] { 13, 9, 99, "" });

            result.Rows.Add(new object[] { 13, 10, 100, "" });

            result.Rows.Add(new object[] { 14, 4, 101, "" });

            result.Rows.Add(new object[] { 14, 5, 102, "" });

            result.Rows.Add(new object[] { 14, 6, 103, "" });

            result.Rows.Add(new object[] { 14, 7, 104, "" });

            result.Rows.Add(new object[] { 14, 8, 105, "" });

            result.Rows.Add(new object[] { 14, 9, 106, "" });

            result.Rows.Add(new object[] { 14, 10, 107, "" });

            result.Rows.Add(new object[] { 15, 4, 108, "" });

            result.Rows.Add(new object[] { 15, 5, 109, "" });

            result.Rows.Add(new object[] { 15, 6, 110, "" });

            result.Rows.Add(new object[] { 15, 7, 111, "" });

            result.Rows.Add(new object[] { 15, 8, 112, "" });

            result.Rows.Add(new object[] { 15, 9, 113, "" });

            result.Rows.Add(new object[] { 15, 10, 114, "" });

            result.Rows.Add(new object[] { 16, 4, 115, "" });

            result.Rows.Add(new object[] { 16, 5, 116, "" });

            result.Rows.Add(new object[] { 16, 6, 117, "" });

            result.Rows.Add(new object[] { 16, 7, 118, "" });

            result.Rows.Add(new object[] { 16, 8, 119, "" });

            result.Rows.Add(new object[] { 16, 9, 120, "" });

            result.Rows.Add(new object[] { 16, 10, 121, "" });

            result.Rows.Add(new object[] { 17, 4, 122, "" });

            result.Rows.Add(new object[] { 17, 5, 123, "" });

            result.Rows.Add(new object[] { 17, 6, 124, "" });

            result.Rows.Add(new object[] { 17, 7, 125, "" });

            result.Rows.Add(new object[] { 17, 8, 126, "" });

            result.Rows.Add(new object[] { 17, 9, 127, "" });

            result.Rows.Add(new object[] { 17, 10, 128, "" });

            result.Rows.Add(new object[] { 18, 4, 129, "" });

            result.Rows.Add(new object[] { 18, 5, 130, "" });

            result.Rows.Add(new object[] { 18, 6, 131, "" });

            result.Rows.Add(new object[] { 18, 7, 132, "" });

            result.Rows.Add(new object[] { 18, 8, 133, "" });

            result.Rows.Add(new object[] { 18, 9, 134, "" });

            result.Rows.Add(new object[] { 18, 10, 135, "" });

            result.Rows.Add(new object[] { 19, 4, 136, "" });

            result.Rows.Add(new object[] { 19, 5, 137, "" });

            result.Rows.Add(new object[] { 19, 6, 138, "" });

            result.Rows.Add(new object[] { 19, 7, 139, "" });

            result.Rows.Add(new object[] { 19, 8, 140, "" });

            result.Rows.Add(new object[] { 19, 9, 141, "" });

            result.Rows.Add(new object[] { 19, 10, 142, "" });

            result.Rows.Add(new object[] { 20, 4, 143, "" });

            result.Rows.Add(new object[] { 20, 5, 144, "" });

            result.Rows.Add(new object[] { 20, 6, 145, "" });

            result.Rows.Add(new object[] { 20, 7, 146, "" });

            result.Rows.Add(new object[] { 20, 8, 147, "" });

            result.Rows.Add(new object[] { 20, 9, 148, "" });

            result.Rows.Add(new object[] { 20, 10, 149, "" });

            result.Rows.Add(new object[] { 21, 4, 150, "" });

            result.Rows.Add(new object[] { 21, 5, 151, "" });

            result.Rows.Add(new object[] { 21, 6, 152, "" });

            result.Rows.Add(new object[] { 21, 7, 153, "" });

            result.Rows.Add(new object[] { 21, 8, 154, "" });

            result.Rows.Add(new object[] { 21, 9, 155, "" });

            result.Rows.Add(new object[] { 21, 10, 156, "" });

            result.Rows.Add(new object[] { 22, 4, 157, "" });

            result.Rows.Add(new object[] { 22, 5, 158, "" });

            result.Rows.Add(new object[] { 22, 6, 159, "" });

            result.Rows.Add(new object[] { 22, 7, 160, "" });

            result.Rows.Add(new object[] { 22, 8, 161, "" });

            result.Rows.Add(new object[] { 22, 9, 162, "" });

            result.Rows.Add(new object[] { 22, 10, 163, "" });

            result.Rows.Add(new object[] { 23, 4, 164, "" });

            result.Rows.Add(new object[] { 23, 5, 165, "" });

            result.Rows.Add(new object[] { 23, 6, 166, "" });

            result.Rows.Add(new object[] { 23, 7, 167, "" });

            result.Rows.Add(new object[] { 23, 8, 168, "" });

            result.Rows.Add(new object[] { 23, 9, 169, "" });

            result.Rows.Add(new object[] { 23, 10, 170, "" });

            result.Rows.Add(new object[] { 24, 4, 171, "" });

            result.Rows.Add(new object[] { 24, 5, 172, "" });

            result.Rows.Add(new object[] { 24, 6, 173, "" });

            result.Rows.Add(new object[] { 24, 7, 174, "" });

            result.Rows.Add(new object[] { 24, 8, 175, "" });

            result.Rows.Add(new object[] { 24, 9, 176, "" });

            result.Rows.Add(new object[] { 24, 10, 177, "" });

            result.Rows.Add(new object[] { 25, 4, 178, "" });

            result.Rows.Add(new object[] { 25, 5, 179, "" });

            result.Rows.Add(new object[] { 25, 6, 180, "" });

            result.Rows.Add(new object[] { 25, 7, 181, "" });

            result.Rows.Add(new object[] { 25, 8, 182, "" });

            result.Rows.Add(new object[] { 25, 9, 183, "" });

            result.Rows.Add(new object[] { 25, 10, 184, "" });

            result.Rows.Add(new object[] { 26, 4, 185, "" });

            result.Rows.Add(new object[] { 26, 5, 186, "" });

            result.Rows.Add(new object[] { 26, 6, 187, "" });

            result.Rows.Add(new object[] { 26, 7, 188, "" });

            result.Rows.Add(new object[] { 26, 8, 189, "" });

            result.Rows.Add(new object[] { 26, 9, 190, "" });

            result.Rows.Add(new object[] { 26, 10, 191, "" });

            result.Rows.Add(new object[] { 27, 4, 192, "" });

            result.Rows.Add(new object[] { 27, 5, 193, "" });

            result.Rows.Add(new object[] { 27, 6, 194, "" });

            result.Rows.Add(new object[] { 27, 7, 195, "" });

            result.Rows.Add(new object[] { 27, 8, 196, "" });

            result.Rows.Add(new object[] { 27, 9, 197, "" });

            result.Rows.Add(new object[] { 27, 10, 198, "" });

            result.Rows.Add(new object[] { 28, 4, 199, "" });

            result.Rows.Add(new object[] { 28, 5, 200, "" });

            result.Rows.Add(new object[] { 28, 6, 201, "" });

            result.Rows.Add(new object[] { 28, 7, 202, "" });

            result.Rows.Add(new object[] { 28, 8, 203, "" });

            result.Rows.Add(new object[] { 28, 9, 204, "" });

            result.Rows.Add(new object[] { 28, 10, 205, "" });

            result.Rows.Add(new object[] { 29, 4, 206, "" });

            result.Rows.Add(new object[] { 29, 5, 207, "" });

            result.Rows.Add(new object[] { 29, 6, 208, "" });

            result.Rows.Add(new object[] { 29, 7, 209, "" });

            result.Rows.Add(new object[] { 29, 8, 210, "" });

            result.Rows.Add(new object[] { 29, 9, 211, "" });

            result.Rows.Add(new object[] { 29, 10, 212, "" });

            result.Rows.Add(new object[] { 30, 4, 213, "" });

            result.Rows.Add(new object[] { 30, 5, 214, "" });

            result.Rows.Add(new object[] { 30, 6, 215, "" });

            result.Rows.Add(new object[] { 30, 7, 216, "" });

            result.Rows.Add(new object[] { 30, 8, 217, "" });

            result.Rows.Add(new object[] { 30, 9, 218, "" });

            result.Rows.Add(new object[] { 30, 10, 219, "" });

            // Display column 3 holds fixed text rather than a binding: display row r shows the
            // string r + 1, giving "1" through "31". The oldColumnIndex of 0 in these entries is
            // unused.
            result.Rows.Add(new object[] { 0, 3, 0, "1" });

            result.Rows.Add(new object[] { 1, 3, 0, "2" });

            result.Rows.Add(new object[] { 2, 3, 0, "3" });

            result.Rows.Add(new object[] { 3, 3, 0, "4" });

            result.Rows.Add(new object[] { 4, 3, 0, "5" });

            result.Rows.Add(new object[] { 5, 3, 0, "6" });

            result.Rows.Add(new object[] { 6, 3, 0, "7" });

            result.Rows.Add(new object[] { 7, 3, 0, "8" });

            result.Rows.Add(new object[] { 8, 3, 0, "9" });

            result.Rows.Add(new object[] { 9, 3, 0, "10" });

            result.Rows.Add(new object[] { 10, 3, 0, "11" });

            result.Rows.Add(new object[] { 11, 3, 0, "12" });

            result.Rows.Add(new object[] { 12, 3, 0, "13" });

            result.Rows.Add(new object[] { 13, 3, 0, "14" });

            result.Rows.Add(new object[] { 14, 3, 0, "15" });

            result.Rows.Add(new object[] { 15, 3, 0, "16" });

            result.Rows.Add(new object[] { 16, 3, 0, "17" });

            result.Rows.Add(new object[] { 17, 3, 0, "18" });

            result.Rows.Add(new object[] { 18, 3, 0, "19" });

            result.Rows.Add(new object[] { 19, 3, 0, "20" });

            result.Rows.Add(new object[] { 20, 3, 0, "21" });

            result.Rows.Add(new object[] { 21, 3, 0, "22" });

            result.Rows.Add(new object[] { 22, 3, 0, "23" });

            result.Rows.Add(new object[] { 23, 3, 0, "24" });

            result.Rows.Add(new object[] { 24, 3, 0, "25" });

            result.Rows.Add(new object[] { 25, 3, 0, "26" });

            result.Rows.Add(new object[] { 26, 3, 0, "27" });

            result.Rows.Add(new object[] { 27, 3, 0, "28" });

            result.Rows.Add(new object[] { 28, 3, 0, "29" });

            result.Rows.Add(new object[] { 29, 3, 0, "30" });

            result.Rows.Add(new object[] { 30, 3, 0, "31" });
            // Entry order does not affect the result, since every entry addresses its own cell and
            // CreateOneRow fills cells by index.
            return result;
        }
        /// <summary>
        /// Eleven object-typed columns, so cells can hold CellValue and BindCellValue instances
        /// rather than plain strings. Their order matches newColumnIndex 0–10 in the mapping.
        /// </summary>
        private DataTable CreateDisplayDgvSouceTable() {
            DataTable table = new DataTable();
            table.Columns.Add("社員コード", typeof(object));
            table.Columns.Add("年", typeof(object));
            table.Columns.Add("月", typeof(object));
            table.Columns.Add("日", typeof(object));
            table.Columns.Add("始業_時", typeof(object));
            table.Columns.Add("始業_分", typeof(object));
            table.Columns.Add("終業_時", typeof(object));
            table.Columns.Add("終業_分", typeof(object));
            table.Columns.Add("区分", typeof(object));
            table.Columns.Add("休憩時間", typeof(object));
            table.Columns.Add("残業時間", typeof(object));
            return table;
        }
        /// <summary>
        /// Clears any existing columns and adds an unbound set of eleven text columns, each with
        /// its name equal to its header. The names match the display table's columns.
        /// </summary>
        private void CreateDataGridViewColumns() {
            this.Columns.Clear();
            this.Columns.Add("社員コード", "社員コード");
            this.Columns.Add("年", "年");
            this.Columns.Add("月", "月");
            this.Columns.Add("日", "日");
            this.Columns.Add("始業_時", "始業_時");
            this.Columns.Add("始業_分", "始業_分");
            this.Columns.Add("終業_時", "終業_時");
            this.Columns.Add("終業_分", "終業_分");
            this.Columns.Add("区分", "区分");
            this.Columns.Add("休憩時間", "休憩時間");
            this.Columns.Add("残業時間", "残業時間");
        }
        /// <summary>
        /// Header clicks, which have row or column index -1, are ignored. Only bound cells pass the
        /// event on: the caller's handler receives the target grid as sender and new arguments
        /// holding the target cell's coordinates, so it can act as if the target cell itself had
        /// been double-clicked. Fixed-text cells do nothing.
        /// </summary>
        private void UcMappingDataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0) {
                var value = this.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                if (value is BindCellValue bindCellValue) {
                    // The DataGridViewCellEventArgs constructor takes the column index first, then
                    // the row index.
                    DataGridViewCellEventArgs ex = new DataGridViewCellEventArgs(bindCellValue.targetColumnIndex, bindCellValue.targetRowIndex);
                    this.CellDoubleClickEvent(this.targetDataGridView, ex);
                }
            }
        }
        /// <summary>
        /// Only repaints; the display table is not rebuilt. Bound cells re-read the target through
        /// ToString at the same coordinates, and cells that now point past the target's size show
        /// empty text.
        /// </summary>
        private void TargetDataGridView_DataSourceChanged(object sender, EventArgs e) {
            this.Invalidate();
        }
        /// <summary>
        /// Copies a changed target cell's style to every display cell bound to it, found through
        /// mappingCellTable. For example, target cell (row 0, column 1) is bound from 31 display
        /// cells, one per row of its block, while target column 10 of that row is bound from only
        /// one display cell.
        /// </summary>
        private void TargetDataGridView_CellStyleChanged(object sender, DataGridViewCellEventArgs e) {
            var targetCell = this.targetDataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
            var mappingCells = GetMappingTableCells(e.RowIndex, e.ColumnIndex);
            foreach (DataGridViewCell cell in mappingCells) {
                cell.Style = targetCell.Style;
            }
            // Invalidate repaints the whole grid so the new style shows at once.
            this.Invalidate();
        }

        /// <summary>
        /// Indexes every bound display cell by its target coordinates so that style changes on the
        /// target can find them. It scans columns, then rows, and reads cells of the bound rows, so
        /// it is only meaningful after binding has completed.
        /// </summary>
        private DataTable CreateMappingCellTable() {
            DataTable result = new DataTable();
            result.Columns.Add("targetRowIndex", typeof(int));
            result.Columns.Add("targetColumnIndex", typeof(int));
            result.Columns.Add("dataGridViewCell", typeof(DataGridViewCell));
            for (int columnIndex = 0; columnIndex < this.ColumnCount; columnIndex++) {
                for (int rowIndex = 0; rowIndex < this.RowCount; rowIndex++) {

                    DataGridViewCell cell = this.Rows[rowIndex].Cells[columnIndex];
                    if (cell.Value is BindCellValue bindCellValue) {

                        DataRow newRow = result.NewRow();
                        newRow.SetField<int>("targetRowIndex", bindCellValue.targetRowIndex);
                        newRow.SetField<int>("targetColumnIndex", bindCellValue.targetColumnIndex);
                        // Stores the DataGridViewCell object itself, so later lookups return live
                        // cells whose Style can be set directly.
                        newRow.SetField<DataGridViewCell>("dataGridViewCell", this.Rows[rowIndex].Cells[columnIndex]);
                        result.Rows.Add(newRow);

                    }
                }

            }
            return result;
        }
        /// <summary>
        /// A linear scan over all index rows that compares both coordinates. It returns an empty
        /// array when the index has not been built yet, so a style change arriving before the first
        /// binding completes does nothing.
        /// </summary>
        private DataGridViewCell[] GetMappingTableCells(int beforeTableRowIndex, int beforeTableColumnIndex) {
            if (this.mappingCellTable != null) {
                var selectCell = this.mappingCellTable.AsEnumerable()
                    .Where(row => Convert.ToInt32(row.Field<object>("targetRowIndex")) == beforeTableRowIndex
                        && Convert.ToInt32(row.Field<object>("targetColumnIndex")) == beforeTableColumnIndex)
                    .Select(row => row.Field<DataGridViewCell>("dataGridViewCell"));

                return selectCell.ToArray();
            } else {
                return new DataGridViewCell[0];
            }
        }


        /// <summary>
        /// Runs after each binding of this grid. Styles are copied from the target first, then the
        /// coordinate index is rebuilt from the current cells, replacing the previous index.
        /// </summary>
        private void MappingDataGridView_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e) {
            this.SetStyle(targetDataGridView);
            this.mappingCellTable = CreateMappingCellTable();
        }
        /// <summary>
        /// Mirrors selection one way: the target's selection is cleared, then each selected bound
        /// cell within the target's bounds selects its target cell. Selected fixed-text cells
        /// select nothing. Example: selecting display row 1, columns 4 and 5 of the first block
        /// selects target row 0, columns 10 and 11.
        /// </summary>
        private void MappingDataGridView_SelectionChanged(object sender, EventArgs e) {
            this.targetDataGridView.ClearSelection();
            foreach (DataGridViewCell cell in this.SelectedCells) {
                var value = cell.Value;
                if (value is BindCellValue bindCellValue) {
                    // Only upper bounds are checked, which skips bindings to rows or columns the
                    // target no longer has.
                    if (bindCellValue.targetRowIndex < this.targetDataGridView.RowCount
                        && bindCellValue.targetColumnIndex < this.targetDataGridView.ColumnCount)
                        this.targetDataGridView.Rows[bindCellValue.targetRowIndex].Cells[bindCellValue.targetColumnIndex].Selected = true;
                }
            }
        }
        /// <summary>
        /// Sorts numerically when both values' text parses as an integer: "9" comes before "10"
        /// because 9 − 10 = −1, whereas text order would put "10" first. If either value fails to
        /// parse, Handled is false and the grid's own comparison applies.
        /// </summary>
        private void MappingDataGridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e) {
            int int1, int2;
            // Both values are turned into text first, so CellValue and BindCellValue instances
            // compare by their displayed text.
            if (int.TryParse(e.CellValue1.ToString(), out int1)) {
                if (int.TryParse(e.CellValue2.ToString(), out int2)) {
                    e.SortResult = int1 - int2;
                    e.Handled = true;
                    return;
                }
            }
            e.Handled = false;
        }
        /// <summary>
        /// Resolves a display cell to the target cell it is bound to; note that the indexer takes
        /// the column first, then the row. It returns null for fixed-text or unfilled cells and for
        /// bindings that now fall outside the target's bounds.
        /// </summary>
        public DataGridViewCell GetTargetDataGridViewCell(int rowIndex, int columnIndex) {
            var value = this[columnIndex, rowIndex].Value;
            if (value is BindCellValue bindCellValue) {
                if (bindCellValue.targetRowIndex < this.targetDataGridView.RowCount
                    && bindCellValue.targetColumnIndex < this.targetDataGridView.ColumnCount)
                    return this.targetDataGridView.Rows[bindCellValue.targetRowIndex].Cells[bindCellValue.targetColumnIndex];
                else
                    return null;
            } else {
                return null;
            }
        }
        /// <summary>
        /// Wraps fixed text from the mapping. ToString returns that text, and CompareTo orders
        /// numerically when both sides allow it.
        /// </summary>
        protected class CellValue : IComparable {
            string value;
            public CellValue(string value) {
                this.value = value;
            }
            public override string ToString() {
                return this.value;
            }
            public int CompareTo(object obj) {
                // StrConv with VbStrConv.Narrow turns full-width characters into half-width ones,
                // so full-width digits parse as numbers: "１０" against "9" narrows to "10" and "9",
                // giving 10 − 9 = 1. Otherwise a culture-sensitive string comparison decides. obj
                // is compared by its ToString, so a CellValue can be compared with a
                // BindCellValue.
                var thisValue = Microsoft.VisualBasic.Strings.StrConv(this.ToString(), Microsoft.VisualBasic.VbStrConv.Narrow, 1041);
                var objValue = Microsoft.VisualBasic.Strings.StrConv(obj.ToString(), Microsoft.VisualBasic.VbStrConv.Narrow, 1041);
                int thisInt, objInt;
                if (int.TryParse(thisValue, out thisInt) && int.TryParse(objValue, out objInt)) {
                    return thisInt - objInt;
                } else
                    return thisValue.CompareTo(objValue);
            }
        }
        /// <summary>
        /// Points at one target cell by grid, row index and column index. It holds no value of its
        /// own and reads the target each time its text is requested.
        /// </summary>
        protected class BindCellValue : IComparable {
            /// <summary>
            /// Set once by the constructor; the private setters keep a binding fixed after it is
            /// created.
            /// </summary>
            public DataGridView targetDataGridView { get; private set; }
            public int targetRowIndex  { get; private set; }
            public int targetColumnIndex { get; private set; }
            public BindCellValue(DataGridView targetDataGridView, int targetRowIndex, int targetColumnIndex) {
                this.targetDataGridView = targetDataGridView;
                this.targetRowIndex = targetRowIndex;
                this.targetColumnIndex = targetColumnIndex;
            }
            /// <summary>
            /// Checks bounds against the target's current size, so out-of-range coordinates, such
            /// as after the target shrinks, yield "" instead of an exception. Convert.ToString also
            /// gives "" for a null value.
            /// </summary>
            public override string ToString() {
                if ((this.targetRowIndex < this.targetDataGridView.RowCount && this.targetColumnIndex < this.targetDataGridView.ColumnCount))
                    return Convert.ToString(this.targetDataGridView[this.targetColumnIndex, this.targetRowIndex].Value);
                else
                    return "";
            }
            /// <summary>
            /// The same ordering as CellValue.CompareTo, applied to the live text from ToString, so
            /// the result changes when the target cell's value changes.
            /// </summary>
            public int CompareTo(object obj) {
                var thisValue = Microsoft.VisualBasic.Strings.StrConv(this.ToString(), Microsoft.VisualBasic.VbStrConv.Narrow, 1041);
                var objValue = Microsoft.VisualBasic.Strings.StrConv(obj.ToString(), Microsoft.VisualBasic.VbStrConv.Narrow, 1041);
                int thisInt, objInt;
                if (int.TryParse(thisValue, out thisInt) && int.TryParse(objValue, out objInt)) {
                    return thisInt - objInt;
                } else
                    return thisValue.CompareTo(objValue);
            }
        }
    }

}
