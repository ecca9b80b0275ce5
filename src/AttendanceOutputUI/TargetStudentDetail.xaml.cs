/*
 * Shows a detail window for one aggregated student row. On load it builds a DataTable through
 * DisplayDtCreatorIF while a loading ring is shown, binds the table to dgScoringResullt and lists
 * the row's key values above the grid. Each table column can carry a "Visible" extended property,
 * and column generation, the month filter and file export all read it, so that flag decides
 * whether a column is shown or written. Attendance cells named in SubjectColumnNameList can be
 * rewritten in place between attendance-state text and display symbols. They are recoloured after
 * the first render and on every scroll, because only realized rows have cell containers. Export
 * copies the table, drops the hidden columns and writes CSV or Excel.
 */
using Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using AttendanceOutputIF;
using Microsoft.Win32;
using System.Windows.Threading;

namespace AttendanceOutputUI
{
    /// <summary>TargetStudentDetail.xaml の相互作用ロジック</summary>
    public partial class TargetStudentDetail : Window
    {

        protected long testID;
        /// <summary>
        /// Table bound to the grid. The symbol switch rewrites its cells and the month filter
        /// changes its column flags, so both act on the bound data itself.
        /// </summary>
        protected DataTable displayDt;
        private List<long> childrenYearIdList;
        private DataRow TargetDataRow;
        private string[] PropertyKeyNameList;
        private List<string> IsKeyNameList;
        /// <summary>
        /// Filled through the out parameter of the table builder. It names the attendance columns
        /// that are recoloured, converted between state and symbol, and filtered by month.
        /// </summary>
        private List<string> SubjectColumnNameList;

        private string connectionString;
        /// <summary>
        /// Decides which conversion changeSymbol applies and which colour dictionary
        /// DrawingDataGrid uses for lookups, so it must match the kind of text currently in the
        /// cells.
        /// </summary>
        private displayModeEnum dispModeEnum;
        /// <summary>
        /// Attendance setting table read once in the constructor; DrawingDataGrid builds the state
        /// and symbol colour dictionaries from it.
        /// </summary>
        DataTable attSettingSymbolDt;
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        int Date = 0;
        private bool hasUserHandle = false;

        /// <summary>コンストラクタ</summary>
        public TargetStudentDetail(string ConnectionString, List<long> childrenYearIdList, DataRow targetDataRow, string[] propertyKeyNameArray, List<string> isKeyNameArray, bool visibleMonth , int date = 0)
        {
            InitializeComponent();
            
            connectionString = ConnectionString;
            this.childrenYearIdList = childrenYearIdList;
            TargetDataRow = targetDataRow;

            PropertyKeyNameList = propertyKeyNameArray;
            IsKeyNameList = isKeyNameArray;
            dispModeEnum = displayModeEnum.attendanceState;
            attSettingSymbolDt = attendanceSymbolControler.getAttendanceSettingFromBace();
            Date = date;

            // When visibleMonth is false, neither the month checkbox nor the filter panel is
            // shown.
            if(!visibleMonth)
            {
                //月毎の表示切り替えは出さない
                cbxIsUsed.Visibility = Visibility.Collapsed;
                pnlFillter.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Copies position and size from Owner, so Owner must be set before the window is shown. It
        /// then builds the table on the loading ring's worker and binds it, and only afterwards
        /// sets up the key labels and the month filter, which need displayDt and
        /// SubjectColumnNameList.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Top = this.Owner.Top;
            Left = this.Owner.Left;
            this.Width = this.Owner.Width;
            this.Height = this.Owner.Height;


            // The delegate fills displayDt and SubjectColumnNameList; the lines after this using
            // block read displayDt and assume the delegate has already run.
            using (var r = new FormLoadingRing(delegate (object obj2, DoWorkEventArgs dwEvent2)
            {
                //集計対象学生詳細表示用データ
                this.displayDt =
                    DisplayDtCreatorIF.CreateDisplayTargetSutudentDetailDt_View(childrenYearIdList, connectionString, BaseDAO.DBType.SQLite,
                    TargetDataRow, PropertyKeyNameList, IsKeyNameList, out SubjectColumnNameList , Date);

                foreach (DataColumn dc in this.displayDt.Columns)
                {
                    dc.ColumnName = dc.ColumnName.Replace("[", "「").Replace("]", "」");
                }

            }, null))
            {
                Point loc = this.PointToScreen(new Point(0, 0));
                // Centres the ring on this window: the window's screen X plus half its width minus
                // half the ring width. For a window 800 wide at X 100 and a ring 200 wide, that
                // gives 100 + 400 - 100 = 400.
                r.Location = new System.Drawing.Point((int)(loc.X + this.Width / 2.0 - r.Width / 2), (int)(loc.Y + this.Height / 2.0 - r.Height / 2));
                r.ShowDialog();
            }

            dgScoringResullt.CanUserAddRows = false;
            dgScoringResullt.DataContext = displayDt;

            // The ScrollViewer inside the grid exists only once the visual tree is built, so
            // hooking the scroll handler and the first colouring wait for ContentRendered.
            this.ContentRendered += delegate (object s, EventArgs ea)
            {
                Window_ContentRendered();
            };

            setDisplayKeyNumberStr();

            setFillterYearAndMonth();
            // The explicit isChecked call applies the unfiltered state (panel hidden, every
            // subject column flagged visible) whether or not setting the checkbox raised
            // Unchecked.
            cbxIsUsed.IsChecked = false;
            isChecked();
        }
        /// <summary>フィルターの年月を指定する</summary>
        private void setFillterYearAndMonth()
        {
            setYear();

            //月をプルダウンに入れる
            List<string> monthList = new List<string>();
            // Months 1 to 12. Index 0 selects "1" and index 11 selects "12", so the default range
            // is the whole year; both combos share this one list instance.
            for (int i = 1; i <= 12; i++)
            {
                monthList.Add(i.ToString());
            }

            this.cmbStartMonth.ItemsSource = monthList;
            this.cmbStartMonth.SelectedIndex = 0;


            this.cmbEndMonth.ItemsSource = monthList;
            this.cmbEndMonth.SelectedIndex = 11;
        }

        private void setYear()
        {
            // The list runs from startYear to two years after the current year in steps of one, so
            // index nowYear - startYear selects the current year.
            int startYear = 2015;
            //フィルターの年を指定する（2015年～2年後）
            int nowYear = System.DateTime.Now.Year;
            List<string> yearList = new List<string>();
            for (int i = startYear; i <= nowYear + 2; i++)
            {
                yearList.Add(i.ToString());
            }
            

            this.cmbStartYear.ItemsSource = yearList;
            this.cmbStartYear.SelectedIndex = nowYear - startYear;
            this.cmbEndYear.ItemsSource = yearList;
            this.cmbEndYear.SelectedIndex = nowYear - startYear;
        }
        /// <summary>
        /// Returns the fiscal year that starts on 1 April: a date in February gives the previous
        /// calendar year, and a date in May gives the same year.
        /// </summary>
        private int getNowNendo()
        {
            //現在の年度を出すが、年度の切り替わりが4月1日としている
            System.DateTime dtNow = System.DateTime.Now;

            int r_num = dtNow.Year;

            if (dtNow.Month < 4)
            {
                r_num--;                        //1月、2月、3月は-1年する
            }
            return r_num;
        }

        /// <summary>
        /// Attaches the scroll handler to the ScrollViewer found inside the grid, then does the
        /// first colouring.
        /// </summary>
        private void Window_ContentRendered()
        {
            //DataGridのスクロールを検知して、再度背景を変更する
            var sv = GetScrollViewer(dgScoringResullt);
            sv.ScrollChanged += new ScrollChangedEventHandler(Scroll_ScrollChanged);

            DrawingDataGrid(attSettingSymbolDt);
        }


        private void dataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void dataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }



        /// <summary>
        /// Depth-first search that tests each child, then descends into it before moving to the
        /// next sibling. It returns the first ScrollViewer met, or null when the subtree has none;
        /// children that are not FrameworkElement are skipped together with their subtrees.
        /// </summary>
        private ScrollViewer GetScrollViewer(FrameworkElement fe)
        {
            var count = VisualTreeHelper.GetChildrenCount(fe);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(fe, i) as FrameworkElement;
                if (child == null)
                    continue;

                var viewer = child as ScrollViewer;
                if (viewer != null)
                    return viewer;

                var v = GetScrollViewer(child);
                if (v != null)
                    return v;
            }
            return null;
        }
        /// <summary>
        /// Recolours because scrolling realizes new row containers whose cells have not been
        /// painted yet.
        /// </summary>
        private void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            DrawingDataGrid(attSettingSymbolDt);
        }

        /// <summary>保存対象列を表示する</summary>
        private void setDisplayKeyNumberStr()
        {
            UcNumberValue r = null;

            // Adds one UcNumberValue per key, in PropertyKeyNameList order, holding the key and
            // the target row's string value for it.
            foreach (string key in PropertyKeyNameList)
            {
                r = new UcNumberValue(key, TargetDataRow.Field<string>(key));
                this.pnlNumber.Children.Add(r);
            }
        }

        /// <summary>
        /// Hides a generated column when its table column has "Visible" set to false; columns
        /// without the flag stay visible. Sorting is turned off for every column.
        /// </summary>
        private void dgScoringResullt_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            foreach (DataColumn dc in displayDt.Columns)
            {
                if (e.PropertyName == dc.ColumnName)
                {
                    if (dc.ExtendedProperties.ContainsKey("Visible"))
                    {
                        if (dc.ExtendedProperties["Visible"].ToString() == false.ToString())
                        {
                            e.Column.Visibility = Visibility.Collapsed;
                        }
                    }
                    break;
                }
            }
            //headerに不正な文字列（__など）があるとエラーになる為、それを回避するvalue
            e.Column.Header = ((string)e.Column.Header).Replace("_", "__");
            e.Column.CanUserSort = false;
        }

        /// <summary>
        /// Cancels editing for every column except the one headed "出力"; the method is virtual, so a
        /// derived window can change which columns are editable.
        /// </summary>
        protected virtual void dgScoringResullt_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            //集計対象学生詳細では除外対象の設定を無くしたのでここでのケアは不要
            if (e.Column.Header.ToString() != "出力")
            {
                e.Cancel = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void btnCSV_Click(object sender, RoutedEventArgs e)
        {
            Output("CSV（カンマ区切り）(*.csv)|*.csv");
        }
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            Output("Excelブック(*.xlsx)|*.xlsx|Excel 97-2003 ブック(*.xls)|*.xls");
        }

        /// <summary>
        /// Offers the stored output folder, or the user's documents folder when that setting is
        /// empty or not on disk, then writes a copy of displayDt without its hidden columns. Only
        /// FilePathContainsBlanketException and IOException are caught and shown in a message box;
        /// any other exception leaves the method.
        /// </summary>
        protected virtual void Output(string filter)
        {
            string initDir = ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
            if (initDir == null || initDir.Length == 0 || !Directory.Exists(initDir))
            {
                initDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = "";

            // The default file name joins the key values with "_" and adds no separator before an
            // empty value: "A", "", "B" gives "A_B". The result then goes through
            // Normalization.ToSafetyName.
            foreach (string key in PropertyKeyNameList)
            {
                if (sfd.FileName.Length > 0 && TargetDataRow.Field<string>(key).Length > 0)
                {
                    sfd.FileName += "_";
                }
                sfd.FileName += TargetDataRow.Field<string>(key);
            }
            sfd.FileName = Normalization.ToSafetyName(sfd.FileName);

            sfd.InitialDirectory = initDir;
            sfd.Filter = filter;
            sfd.FilterIndex = 0;
            sfd.Title = "名前を付けて保存";
            sfd.RestoreDirectory = true;

            if (true == sfd.ShowDialog())
            {
                try
                {
                    // Works on a copy, so removing hidden columns for the file leaves the bound
                    // table and the grid untouched.
                    DataTable outputDt = displayDt.Copy();
                    removeColumnOutputDt(ref outputDt);

                    //出力
                    FileCreator.OutputFile(
                        outputDt,
                        sfd.FileName,
                        createNumberFormatList(outputDt));
                    FileInfo fi = new FileInfo(sfd.FileName);
                    ConfigControler.SetUserConfigValue("OutputDirectory", fi.Directory.ToString());    //出力先ディレクトリを保存
                    Core.Forms.OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。", this.Title, fi.Directory.FullName);
                }
                catch (Core.FilePathContainsBlanketException ex)
                {
                    MessageBox.Show(ex.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (IOException ex)
                {
                    MessageBox.Show(ex.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Walks the columns from last to first so that removing one does not shift the indexes
        /// still to be visited, and removes each column whose "Visible" is "False". The loop stops
        /// before index 0, so the first column is kept whatever its flag.
        /// </summary>
        protected void removeColumnOutputDt(ref DataTable scoringResultDt)
        {
            for (int i = scoringResultDt.Columns.Count - 1; i > 0; i--)
            {
                DataColumn dc = scoringResultDt.Columns[i];
                if (dc.ExtendedProperties.ContainsKey("Visible"))
                {
                    if (dc.ExtendedProperties["Visible"].ToString() == false.ToString())
                    {
                        scoringResultDt.Columns.Remove(dc.ColumnName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a single entry with format "@" and the bounds 1, 1, row count + 1 and column
        /// count; for 10 rows and 5 columns that is 1, 1, 11, 5.
        /// </summary>
        protected List<ExcelDealer.NumberFormat> createNumberFormatList(DataTable outputDt)
        {
            List<ExcelDealer.NumberFormat> r_list = new List<ExcelDealer.NumberFormat>();
            //現状は集計対象学生データのみを書式設定する
            r_list.Add(new ExcelDealer.NumberFormat("", "@", 1, 1, outputDt.Rows.Count + 1, outputDt.Columns.Count));
            return r_list;
        }

        /// <summary>出欠の表記変更ボタンをクリックしたとき</summary>
        private void btnChangeSymbol_Click(object sender, RoutedEventArgs e)
        {
            // The button text names the mode that the next click switches to.
            switch (dispModeEnum)
            {
                case displayModeEnum.attendanceState:
                    dispModeEnum = displayModeEnum.displaySymbol;
                    btnChangeSymbol.Content = "出欠の表記を\nテキストで表示する";
                    break;
                case displayModeEnum.displaySymbol:
                    dispModeEnum = displayModeEnum.attendanceState;
                    btnChangeSymbol.Content = "出欠の表記を\n記号で表示する";
                    break;
            }

            //表記設定を切り替える
            changeSymbol();
        }

        /// <summary>出欠の表記を切り替える</summary>
        private void changeSymbol()
        {
            switch (dispModeEnum)
            {
                case displayModeEnum.attendanceState:
                    displayChangeStr_attendanceState();
                    break;
                case displayModeEnum.displaySymbol:
                    displayChangeStr_DisplaySymbol();
                    break;
            }

        }

        /// <summary>表示記号で表示する</summary>
        private void displayChangeStr_DisplaySymbol()
        {
            // For each row, the subject id selects that subject's settings, so the same state text
            // can map to different symbols in different subjects. A value with no mapping comes
            // back empty, and its cell is left unchanged.
            foreach (DataRow dr in displayDt.Rows)
            {
                long subjectId = dr.Field<long>(DisplayDtCreatorIF.get_colName_subjectID());
                //科目ごとの設定を取得
                DataTable subjectAttSettingDt = attendanceSymbolControler.getAttendanceSettingFromLocal(subjectId);

                foreach (string colName in SubjectColumnNameList)
                {
                    string dispStr = attendanceSymbolControler.getDisplaySymbol_FromAttendanceState(subjectAttSettingDt, dr.Field<string>(colName));
                    if (dispStr.Length > 0)
                    {
                        dr[colName] = dispStr;
                    }
                }
            }
        }

        /// <summary>出欠状態で表示する</summary>
        private void displayChangeStr_attendanceState()
        {
            // Reverse of displayChangeStr_DisplaySymbol, using the same per-subject settings; a
            // symbol with no matching state is left unchanged.
            foreach (DataRow dr in displayDt.Rows)
            {
                long subjectId = dr.Field<long>(DisplayDtCreatorIF.get_colName_subjectID());
                //科目ごとの設定を取得
                DataTable subjectAttSettingDt = attendanceSymbolControler.getAttendanceSettingFromLocal(subjectId);

                foreach (string colName in SubjectColumnNameList)
                {
                    string AttState = attendanceSymbolControler.getAttendaneState_FromDisplaySymbol(subjectAttSettingDt, dr.Field<string>(colName));
                    if (AttState.Length > 0)
                    {
                        dr[colName] = AttState;
                    }
                }
            }
        }

        private void cbxIsUsed_Checked(object sender, RoutedEventArgs e)
        {
            isChecked();
        }
        /// <summary>
        /// Shared by both checkbox events and the combo selection handler, so changing any year or
        /// month re-runs the filter while it is on. When off, the panel is Hidden rather than
        /// Collapsed, so it keeps its layout space.
        /// </summary>
        private void isChecked()
        {
            if ((bool)cbxIsUsed.IsChecked)
            {
                this.pnlFillter.Visibility = Visibility.Visible;
                setFillter();
            }
            else
            {
                this.pnlFillter.Visibility = Visibility.Hidden;
                resetFillter();
            }
        }
        private void cbxIsUsed_Unchecked(object sender, RoutedEventArgs e)
        {
            isChecked();
        }
        /// <summary>
        /// Builds first-of-month dates from the four combos and swaps them when the start is after
        /// the end. A start of April and an end of January in the same year give the range January
        /// to April, both months included.
        /// </summary>
        private void setFillter()
        {

            DateTime StartDate = new DateTime(int.Parse(cmbStartYear.SelectedValue.ToString()), int.Parse(cmbStartMonth.SelectedValue.ToString()), 1);
            DateTime EndDate = new DateTime(int.Parse(cmbEndYear.SelectedValue.ToString()), int.Parse(cmbEndMonth.SelectedValue.ToString()), 1);

            DateTime MinDate;
            DateTime MaxDate;
            if (StartDate > EndDate)
            {
                MinDate = EndDate;
                MaxDate = StartDate;
            }
            else
            {
                MinDate = StartDate;
                MaxDate = EndDate;
            }

            foreach (string key in SubjectColumnNameList)
            {
                // Keys are split on the full-width slash. Only keys with at least three parts are
                // read as year, month and the rest, and such a column is shown when its month lies
                // in the range. Keys with fewer parts are hidden while the filter is on.
                string[] arKeyList = key.Split('／');

                if (arKeyList.Count() > 2)
                {
                    int idx_year = 0;
                    int idx_month = 1;
                    int year = int.Parse(arKeyList[idx_year]);
                    int month = int.Parse(arKeyList[idx_month]);
                    DateTime dtSubject = new DateTime(year, month, 1);
                    if (MinDate <= dtSubject && dtSubject <= MaxDate)
                    {
                        //期
                        displayDt.Columns[key].ExtendedProperties["Visible"] = true.ToString();
                    }
                    else
                    {
                        //期
                        displayDt.Columns[key].ExtendedProperties["Visible"] = false.ToString();
                    }
                }
                else
                {
                    displayDt.Columns[key].ExtendedProperties["Visible"] = false.ToString();
                }
            }
            // The flags change only the table; changeColumnVisible pushes them to the grid
            // columns.
            changeColumnVisible();
        }
        /// <summary>
        /// Marks every subject column visible again.
        /// </summary>
        private void resetFillter()
        {
            foreach (string key in SubjectColumnNameList)
            {

                //期
                displayDt.Columns[key].ExtendedProperties["Visible"] = true.ToString();

            }
            changeColumnVisible();
        }
        /// <summary>
        /// Matches grid columns to table columns by header text. A grid column with no table column
        /// of that name, or whose column has no flag, keeps its current visibility.
        /// </summary>
        private void changeColumnVisible()
        {
            for (int i = 0; i < dgScoringResullt.Columns.Count; i++)
            {
                string HeaderText = dgScoringResullt.Columns[i].Header.ToString();
                if (displayDt.Columns.Contains(HeaderText))
                {
                    DataColumn dc = displayDt.Columns[HeaderText];
                    if (dc.ExtendedProperties.ContainsKey("Visible"))
                    {
                        if (dc.ExtendedProperties["Visible"].ToString() == false.ToString())
                        {
                            dgScoringResullt.Columns[i].Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            dgScoringResullt.Columns[i].Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }

        private void cmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            isChecked();
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            DrawingDataGrid(attSettingSymbolDt);
        }

        /// <summary>DataGridをの背景色変更する</summary>
        private void DrawingDataGrid(DataTable attSettingSymbolDt)
        {
            //背景色
            Color cellColor = Colors.Transparent;

            // One dictionary maps attendance-state text to a colour and the other maps display
            // symbols; the current mode decides which one a cell value is looked up in.
            Dictionary<string, Color> AttendanceSymbolColorDictionary = attendanceSymbolControler.getAttendanceSymbolColorDictionary(attSettingSymbolDt);
            Dictionary<string, Color> AttendanceStateColorDictionary = attendanceSymbolControler.getAttendanceStateColorDictionary(attSettingSymbolDt);

            //DataGridの行の分だけ繰り返す
            for (int viRow = 0; viRow < this.displayDt.Rows.Count; viRow++)
            {
                // ContainerFromIndex returns null for rows the virtualizing grid has not
                // generated, so only realized rows are painted; the scroll handler repaints as
                // others appear.
                var row = dgScoringResullt.ItemContainerGenerator.ContainerFromIndex(viRow) as DataGridRow;

                if ((row != null))
                {
                    //DataGridの列の分だけ繰り返す
                    for (int viCol = 0; viCol < dgScoringResullt.Columns.Count; viCol++)
                    {
                        // Pairs grid column viCol with table column viCol, so this relies on the
                        // grid columns being generated in the table's column order.
                        string ColumnName = this.displayDt.Columns[viCol].ColumnName;
                        if (SubjectColumnNameList.Contains(ColumnName) && dgScoringResullt.Columns[viCol].Visibility != Visibility.Collapsed)
                        {

                            var cell = dgScoringResullt.Columns[viCol].GetCellContent(row).Parent as DataGridCell;

                            //指定した列が見えている時は処理をする
                            if (IsInViewPort(dgScoringResullt, cell))
                            {
                                // Resets the cell first, so a reused container does not keep the
                                // colour of the value it showed before.
                                cell.Background = new SolidColorBrush(Colors.Transparent);
                                cell.Foreground = new SolidColorBrush(Colors.Black);
                                cell.BorderBrush = new SolidColorBrush(Colors.Black);
                                cell.BorderThickness = new Thickness(0, 0, 0, 0);

                                string cellData = this.displayDt.Rows[viRow].Field<string>(ColumnName);

                                // Red is the fallback for values found in neither dictionary.
                                // Cells holding "-" skip the block below and keep the transparent
                                // background set above.
                                cellColor = Color.FromRgb(244, 000, 0);
                                if (cellData != "-")
                                {                                    
                                    switch (dispModeEnum)
                                    {
                                        case displayModeEnum.attendanceState:
                                            if (AttendanceStateColorDictionary.Keys.Contains(cellData))
                                            {
                                                cellColor = AttendanceStateColorDictionary[cellData];
                                            }
                                            break;
                                        case displayModeEnum.displaySymbol:
                                            if (AttendanceSymbolColorDictionary.Keys.Contains(cellData))
                                            {
                                                cellColor = AttendanceSymbolColorDictionary[cellData];
                                            }
                                            break;
                                    }
                                    //セルの背景色を指定
                                    cell.Background = new SolidColorBrush(cellColor);
                                    cell.BorderThickness = new Thickness(0, 0, 0, 0);
                                    cell.BorderBrush = new SolidColorBrush(Colors.Black);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A cell counts as in view when it is visible and either its top-left or its bottom-right
        /// corner, converted to grid coordinates, lies inside the grid's bounds. A cell crossing an
        /// edge with one corner inside still counts.
        /// </summary>
        private bool IsInViewPort(DataGrid dataGrid, DataGridCell dataGridCell)
        {
            if (dataGridCell == null || !dataGridCell.IsVisible)
                return false;

            var rect = dataGridCell
                .TransformToAncestor(dataGrid)
                .TransformBounds(new Rect(0.0, 0.0, dataGridCell.ActualWidth, dataGridCell.ActualHeight));
            var rect2 = new Rect(0.0, 0.0, dataGrid.ActualWidth, dataGrid.ActualHeight);

            bool judge = rect2.Contains(rect.TopLeft) || rect2.Contains(rect.BottomRight);

            return judge;
        }
    }
}
