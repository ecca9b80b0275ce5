/*
 * Hosts a read-only grid over a table handed in by an AttendanceFillterWindow, where only the "出力"
 * column accepts edits. Each row's detail button passes the matching DataRow back to that window.
 * Column visibility is read from each DataColumn's "Visible" extended property as columns are
 * generated. The "詳細" column is moved last on load and again on every layout pass, so it stays
 * last after columns are generated later.
 */
using AttendanceOutputIF;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;

namespace AttendanceOutputUI
{
    /// <summary>
    /// ucDgScoringResullt.xaml の相互作用ロジック
    /// </summary>
    public partial class ucDgScoringResullt : System.Windows.Controls.UserControl
    {
        System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        Timer updateTimer;
        DataTable displayDt;
        /// <summary>
        /// Owning window that receives the detail request for a row.
        /// </summary>
        private AttendanceFillterWindow _W;

        public ucDgScoringResullt(DataTable DisplayDt, AttendanceFillterWindow w)
        {
            InitializeComponent();
            displayDt = DisplayDt;
            _W = w;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            dgScoringResullt.CanUserAddRows = false;
            dgScoringResullt.DataContext = displayDt;

            setDisplayDtToDataGrid();
        }

        private void dgScoringResullt_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            foreach (DataColumn dc in displayDt.Columns)
            {
                if (e.PropertyName == dc.ColumnName)
                {
                    if (dc.ExtendedProperties.ContainsKey("Visible"))
                    {
                        // As in the other grids, only the text of false hides a column; sorting is
                        // turned off for every column.
                        if (dc.ExtendedProperties["Visible"].ToString() == false.ToString())
                        {
                            e.Column.Visibility = Visibility.Collapsed;
                        }
                    }
                    break;
                }
            }

            e.Column.CanUserSort = false;
        }

        private void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void Window_ContentRendered()
        {
        }

        private ScrollViewer GetScrollViewer(FrameworkElement fe)
        {
            int vc = VisualTreeHelper.GetChildrenCount(fe);
            for (int i = 0; i < vc; i++)
            {
                var f = VisualTreeHelper.GetChild(fe, i) as FrameworkElement;
                if (f == null)
                {
                    continue;
                }

                if (f is ScrollViewer)
                {
                    return (ScrollViewer)f;
                }

                ScrollViewer sv = GetScrollViewer(f);
                if (sv != null)
                {
                    return sv;
                }
            }

            return null;
        }

        public void setDisplayDtToDataGrid()
        {
            // Moves the first column headed "詳細" to the last display position; the LayoutUpdated
            // handler calls this repeatedly, so it must stay cheap.
            foreach (var colunm in dgScoringResullt.Columns)
            {
                if (colunm.Header.ToString() == "詳細")
                {
                    colunm.DisplayIndex = dgScoringResullt.Columns.Count - 1;
                    break;
                }
            }
        }

        protected virtual void dgScoringResullt_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Cancels edits in every column except "出力".
            if (e.Column.Header.ToString() != "出力")
            {
                e.Cancel = true;
            }
        }

        private void dataGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            dispatcherTimer.Start();
        }

        private void dataGrid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            dispatcherTimer.Stop();
        }

        private void btnStudentDetail_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the bound DataRowView of its row.
            DataRowView dr = ((System.Windows.Controls.Button)sender).Tag as DataRowView;

            // The row's ID column value is used as a row index into displayDt, so IDs must match
            // row positions; ID 3 selects Rows[3].
            int idx = dr.Row.Field<int>(DisplayDtCreatorIF.get_colName_ID());

            DataRow targetRow = displayDt.Rows[idx];
            _W.callStudentDetail(targetRow);
        }

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            setDisplayDtToDataGrid();
        }
    }
}
