using Definition;
using Definition.License;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using CommonConfirmerIF;
using System.Windows.Threading;

namespace CommonConfirmerUI
{
    /// <summary>
    /// WindowAttendanceStatus.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowAttendanceStatus : Window
    {
        /// <summary>
        /// Private copy of the read data, so changing CaseSensitive while matching never touches
        /// the caller's table.
        /// </summary>
        protected DataTable yomitoriDt = null;

        /// <summary>
        /// Supplies the name list and the key-column display names used for matching.
        /// </summary>
        protected ScoringConfirmerIF commonConfirmerIF = null;

        /// <summary>
        /// Name-list copy with the attendance columns added, bound to the grid.
        /// </summary>
        protected DataTable displayDt;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dt">読み取りデータ</param>
        /// <param name="commonConfirmerIF">スコアリング確認画面インターフェース</param>
        public WindowAttendanceStatus(DataTable dt, ScoringConfirmerIF commonConfirmerIF)
        {
            InitializeComponent();
            this.yomitoriDt = dt.Copy();
            this.commonConfirmerIF = commonConfirmerIF;
        }

        /// <summary>
        /// 画面ロード時動作
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Columns are added to a copy, so the table returned from the name list keeps its
            // original columns.
            DataTable namelistDt = ScoringConfirmerIF.GetNameListTable(this.commonConfirmerIF.GetNameList());
            DataTable workDt = namelistDt.Copy();

            // The attendance column goes right after the parent-ID column, or after StudentId when
            // that exists. For example, StudentId at ordinal 2 puts attendance at ordinal 3. If
            // neither column is found, IndexOf gives -1 and the column lands at ordinal 0.
            int index = workDt.Columns.IndexOf(NamelistEntity.GetColumnName_namelist_PARENTID());
            if (workDt.Columns.Contains("StudentId"))
            {
                index = workDt.Columns.IndexOf("StudentId");
            }

            if (!workDt.Columns.Contains(NamelistEntity.GetColumnName_namelist_ATTENDANCE()))
            {
                workDt.Columns.Add(NamelistEntity.GetColumnName_namelist_ATTENDANCE(), typeof(string)).SetOrdinal(index + 1);
            }
            // Holds the strings "True" or "False", because the cell-style DataTrigger below
            // compares against the string "False".
            workDt.Columns.Add("AttendanceFlag");

            // Case-sensitive matching means a key of "abc" does not match "ABC". It is set back to
            // false after the loop.
            yomitoriDt.CaseSensitive = true;
            // 読み取りと名簿を比較する
            // 判別はキー項目で行われる
            IList<string> displayNameList = this.commonConfirmerIF.GetKeyColumnDisplayNames();
            foreach (DataRow namelistRow in workDt.Rows)
            {
                // Builds a filter such as "Col1 = 'a''b' AND Col2 = '3'". Each display name must
                // be a column in both the name list and the read data.
                string searchString = "";
                foreach (string displayName in displayNameList)
                {
                    if (searchString.Length > 0)
                    {
                        searchString += " AND ";
                    }

                    string columnBindName = displayName;
                    // Single quotes are doubled, as DataTable filter expressions require inside a
                    // quoted literal.
                    searchString += displayName + " = '" + namelistRow[columnBindName].ToString().Replace("'", "''") + "'";
                }

                // 名簿のキー項目が一致する読み取りデータを検索する
                DataTable yomitoriDt = this.yomitoriDt;
                // The local variable refers to the same table as the field, so the
                // case-sensitivity setting applies here.
                DataRow[] selectDr = yomitoriDt.Select(searchString);

                string attendanceValue = "";
                // Only a single exact match marks a row present. A duplicate match gets its own
                // attendance value, but it is flagged "False" and shown red like an absence.
                if (selectDr.Length == 1)
                {
                    // 出席
                    attendanceValue = NamelistEntity.GetAttendance_Attend();
                    namelistRow["AttendanceFlag"] = "True";
                }
                else if (selectDr.Length > 1)
                {
                    // 出席同姓同名
                    attendanceValue = NamelistEntity.GetAttendance_AbsenceDuplication();
                    namelistRow["AttendanceFlag"] = "False";
                }
                else
                {
                    // 欠席
                    attendanceValue = NamelistEntity.GetAttendance_Absence();
                    namelistRow["AttendanceFlag"] = "False";
                }

                namelistRow[NamelistEntity.GetColumnName_namelist_ATTENDANCE()] = attendanceValue;

            }
            yomitoriDt.CaseSensitive = false;

            displayDt = workDt;
            dgAttendanceStatus.ItemsSource = displayDt.DefaultView;

            // A light red is built as a System.Drawing color and then converted to a WPF color for
            // the brush.
            System.Drawing.Color dColor = System.Drawing.Color.FromArgb(255, 128, 128);
            Color color = Color.FromArgb(dColor.A, dColor.R, dColor.G, dColor.B);
            Brush brush1 = new SolidColorBrush(color);
            Brush brush2 = new SolidColorBrush(Color.FromRgb(0,150,255));
            for (int j = 0; j < dgAttendanceStatus.Columns.Count; j++) {
                DataGridTextColumn column = dgAttendanceStatus.Columns[j] as DataGridTextColumn;
                Style style = new Style();

                // Paints cells red for every row whose flag is "False", meaning absent or
                // duplicate.
                System.Windows.DataTrigger trigger = new System.Windows.DataTrigger();
                trigger.Binding = new Binding("AttendanceFlag");
                trigger.Value = "False";
                System.Windows.Setter setter1 = new Setter(Control.BackgroundProperty, brush1);
                trigger.Setters.Add(setter1);
                System.Windows.Setter setter2 = new Setter(Control.BorderBrushProperty, brush1);
                trigger.Setters.Add(setter2);
                style.Triggers.Add(trigger);

                // The focus and selection triggers come after the flag trigger, so in a red row a
                // focused or selected cell shows blue instead.
                Trigger trigger2 = new Trigger();
                trigger2.Property = DataGridCell.IsFocusedProperty;
                trigger2.Value = true;
                System.Windows.Setter setter3 = new Setter(Control.BackgroundProperty, brush2);
                trigger2.Setters.Add(setter3);
                System.Windows.Setter setter4 = new Setter(Control.BorderBrushProperty, new SolidColorBrush(Colors.Black));
                trigger2.Setters.Add(setter4);
                style.Triggers.Add(trigger2);

                Trigger trigger3 = new Trigger();
                trigger3.Property = DataGridCell.IsSelectedProperty;
                trigger3.Value = true;
                System.Windows.Setter setter5 = new Setter(Control.BackgroundProperty, brush2);
                trigger3.Setters.Add(setter5);
                System.Windows.Setter setter6 = new Setter(Control.BorderBrushProperty, new SolidColorBrush(Colors.Black));
                trigger3.Setters.Add(setter6);
                // A selected cell also gets a thin black border.
                System.Windows.Setter setter7 = new Setter(Control.BorderThicknessProperty, new Thickness(0.3, 0.3, 0.3, 0.3));
                trigger3.Setters.Add(setter7);
                style.Triggers.Add(trigger3);

                column.CellStyle = style;
            }


            // 欠席カラム名を修正
            foreach (DataGridColumn dgc in dgAttendanceStatus.Columns)
            {
                if (dgc.Header.ToString() == NamelistEntity.GetColumnName_namelist_ATTENDANCE())
                {
                    dgc.Header = NamelistEntity.GetColumnText_namelist_ATTENDANCE();
                }
            }
        }

        /// <summary>
        /// 閉じるボタンクリック時動作
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 画面クローズ中
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// カラム自動生成イベント
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">DataGridAutoGeneratingColumnEventArgs</param>
        private void dgAttendanceStatus_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Hides the name-list ID, parent ID, AttendanceFlag, CLASSID and StudentId columns.
            // They are still used for ordering and styling.
            if (e.PropertyName == NamelistEntity.GetColumnName_namelist_NAMELISTID())
            {
                e.Column.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (e.PropertyName == NamelistEntity.GetColumnName_namelist_PARENTID())
            {
                e.Column.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (e.PropertyName == "AttendanceFlag")
            {
                e.Column.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (e.PropertyName == "CLASSID")
            {
                e.Column.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (e.PropertyName == "StudentId")
            {
                e.Column.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void dgAttendanceStatus_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // The grid cycles a header between ascending and descending by default. Handling the
            // click when the column is descending makes the cycle ascending, descending, then the
            // original order.
            ListSortDirection? column = e.Column.SortDirection;

            // 降順の状態でクリックされた場合は、並び替えを解除して元の順序に戻す
            if (column == ListSortDirection.Descending)
            {
                e.Handled = true;
                e.Column.SortDirection = null;
                this.dgAttendanceStatus.Items.SortDescriptions.Clear();
            }
        }

    }
}
