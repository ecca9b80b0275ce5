/*
 * Shows one test's attendance results in a read-only DataGrid. The user can reorder rows, switch
 * attendance cells between state text and display symbols, edit the symbol settings, and export
 * the table to CSV or Excel. Window_Loaded builds displayDt through setDataTable, fills the sort
 * combo box and the legend, and hooks ContentRendered, which attaches to the grid's inner
 * ScrollViewer so row numbers and cell colors are reapplied on every scroll. SetHeaderBumber and
 * DrawingDataGrid only touch row containers that exist and read displayDt by row position, so
 * every sort path replaces displayDt with its sorted copy to keep it in the grid's order. Symbol
 * switching rewrites displayDt cells in place and leaves recoloring to a one-shot DispatcherTimer
 * tick.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Core;
using Core.Forms;
using AttendanceOutputIF;
using System.ComponentModel;
using System.Windows.Threading;
using Definition;
using System.Windows.Media;
using AttendanceSettingUI;
using System.Windows.Media.TextFormatting;

namespace AttendanceOutputUI
{
    /// <summary>
    /// 採点結果科目別の詳細画面
    /// </summary>
    public partial class AttendanceSubjectDetailWindow : Window
    {
        /// <summary>
        /// Selects the test whose settings, data and file name are loaded, and is the key under
        /// which edited symbol settings are saved.
        /// </summary>
        protected long testID;
        /// <summary>
        /// Filled by setDataTable from the creator's out parameter. The last name picks the column
        /// that marks 正解/配点 rows, and the whole list, in order, is the 番号順 sort key. It must not be
        /// empty when SetHeaderBumber runs.
        /// </summary>
        List<string> propertyKeyNameList;

        /// <summary>
        /// Table shown in the grid and copied for export. Row i must match grid row i, because
        /// numbering and coloring index it by position.
        /// </summary>
        protected DataTable displayDt;

        string connectionString;
        DataunitEntity dataUnitEntity;

        List<long> ChildrenTestIDList;

        /// <summary>
        /// Columns that hold per-session attendance values; only these are rewritten by the symbol
        /// switch and colored by cell value.
        /// </summary>
        List<string> workColumnNameList;

        /// <summary>
        /// Attendance settings rows, each with a state text, a display symbol and a point value.
        /// The settings dialog receives this same instance.
        /// </summary>
        DataTable attSettingSymbolDt;

        string RootSaveDirectoryPath;

        /// <summary>
        /// Tells whether the attendance columns currently hold state text or symbols. The button
        /// caption and the color lookup in DrawingDataGrid both follow it.
        /// </summary>
        displayModeEnum dispModeEnum = displayModeEnum.attendanceState;

        DataTable NamelistbasePropertiesDt;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AttendanceSubjectDetailWindow(string settingConnectionString, 
                                                        long   testID,
                                                        DataunitEntity dataUnitEntity,
                                                        List<long> childrenTestID, 
                                                        string rootSaveDirectoryPath,
                                                        DataTable namelistbasePropertiesDt)
        {
            InitializeComponent();
            connectionString = settingConnectionString;
            this.testID = testID;
            this.dataUnitEntity = dataUnitEntity;
            ChildrenTestIDList = childrenTestID;
            RootSaveDirectoryPath = rootSaveDirectoryPath;
            NamelistbasePropertiesDt = namelistbasePropertiesDt;
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies the owner's position and size, so the window must be opened with Owner set or
            // this line throws.
            Top = Owner.Top;
            Left = Owner.Left;
            this.Width  = Owner.Width;
            this.Height = Owner.Height;
            // Must come before setAttendanceText, which reads attSettingSymbolDt loaded here.
            setDataTable();
            List<string> cmbdata = new List<string>();
            cmbdata.Add("名簿順に");
            cmbdata.Add("番号順に");
            this.cmbSort.ItemsSource = cmbdata;
            // Index 0 is roster order (NAMELISTID) and index 1 is number order (the property key
            // columns) in cmb_SelectionChanged.
            this.cmbSort.SelectedIndex = 0;
            setAttendanceText();
            dispModeEnum = displayModeEnum.attendanceState;
            // Subscribed here, after Loaded, so the scroll hookup, numbering and coloring run once
            // the grid has rendered its first rows.
            ContentRendered += (s, ea) => Window_ContentRendered( );
            // The timer is only started by changeSymbol, so hooking Tick here is in place before
            // any symbol switch.
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
        }

        /// <summary>
        /// Reloads the attendance settings and rebuilds displayDt plus the work and property key
        /// lists while a loading ring dialog is shown. It only assigns displayDt; the new table
        /// reaches the grid when cmb_SelectionChanged binds it.
        /// </summary>
        private void setDataTable()
        {
            // Read outside the work delegate, because setAttendanceText and the coloring need it
            // even if the table build fails.
            attSettingSymbolDt = Core.attendanceSymbolControler.getAttendanceSettingFromLocal(testID);

            using (var r = new FormLoadingRing(new DoWorkEventHandler((sender,e)=>
            {
                // The roster rows come from the name-list parent test, which may differ from
                // testID.
                var namelistbaseTestID = DataunitEntity.GetNamelistParentIDForCorrectData(testID, dataUnitEntity, connectionString, BaseDAO.DBType.SQLite);

                this.displayDt = AttendanceOutputIF.DisplayDtCreatorIF.CreateDisplayAttendanceDetailDt(testID,
                                                                                                        namelistbaseTestID,
                                                                                                        connectionString,
                                                                                                        BaseDAO.DBType.SQLite,
                                                                                                        connectionString,
                                                                                                        BaseDAO.DBType.SQLite,
                                                                                                        ChildrenTestIDList,
                                                                                                        dataUnitEntity,
                                                                                                        NamelistbasePropertiesDt,
                                                                                                        out workColumnNameList,
                                                                                                        out  propertyKeyNameList);
                // Brackets become 「」 because cmb_SelectionChanged wraps column names in [ ] for
                // DataView.Sort, and a ] inside a name would end that quoting early.
                foreach (DataColumn colum in this.displayDt.Columns)
                {
                    colum.ColumnName = colum.ColumnName.Replace("[", "「").Replace("]", "」");
                }
            }), null))
            {
                Point Pn = this.PointToScreen(new Point(0, 0));

                // Centers the ring on the window, e.g. screen X 100, window width 800 and ring
                // width 200 give 100 + 400 − 100 = 400.
                r.Location = new System.Drawing.Point((int)(Pn.X + this.Width / 2 - r.Width / 2), (int)(Pn.Y + this.Height / 2 - r.Height / 2));
                // The rest of the window reads displayDt and the out lists, so they rely on the
                // work having finished by the time this dialog returns.
                r.ShowDialog();
            }
            this.dgScoringResullt.CanUserAddRows = false;

        }
        /// <summary>
        /// Runs once after the first render; it needs the grid's visual tree, which does not exist
        /// at Loaded.
        /// </summary>
        private void Window_ContentRendered()
        {
            var scrollViwer = GetScrollViewer(dgScoringResullt);
            // Rows scrolled into view get fresh containers that carry no header or colors, so both
            // are reapplied on each scroll.
            scrollViwer.ScrollChanged += Scroll_ScrollChanged;

            SetHeaderBumber();

            DrawingDataGrid(attSettingSymbolDt);
        }
        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found below
        /// fe, or null if there is none.
        /// </summary>
        private ScrollViewer GetScrollViewer(FrameworkElement fe)
        {
            int count = VisualTreeHelper.GetChildrenCount(fe);
            for (int i = 0; i < count; i++)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(fe, i) as FrameworkElement;
                if (child == null) continue;

                if (child is ScrollViewer)
                {
                    return (ScrollViewer)child;
                }

                ScrollViewer scrollViewer = GetScrollViewer(child);
                if (scrollViewer != null)
                {
                    return scrollViewer;
                }
            }
            return null;
        }
        private void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            SetHeaderBumber();
            DrawingDataGrid(this.attSettingSymbolDt);
        }

        /// <summary>
        /// Writes row numbers into the headers of the rows that have a container. Rows whose last
        /// property key cell is 正解 or 配点 get an empty header and do not advance the count, e.g.
        /// rows 正解, 配点, A, B get "", "", 1, 2.
        /// </summary>
        private void SetHeaderBumber()
        {
            string lastPropName = this.propertyKeyNameList[this.propertyKeyNameList.Count - 1];
            int num = 1;
            for (int i = 0; i < this.dgScoringResullt.Items.Count; i++)
            {
                // Reads displayDt by the grid's item index, which relies on displayDt being in the
                // grid's current order.
                var data = this.displayDt.Rows[i][lastPropName].ToString();
                
                //行の情報取得  
                DataGridRow row = this.dgScoringResullt.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                bool headerFlag = false;
                if (row != null)
                {
                    switch (data)
                    {
                        case "正解":
                        case "配点":

                            row.Header = "";
                            break;
                        default:
                            row.Header = num.ToString();
                            headerFlag = true;
                            break;
                    }
                }
                // The counter advances for every data row, including rows without a container, so
                // a row scrolled into view later still gets its true number.
                if (data != "正解" && data != "配点")
                {
                    num += 1;
                }
            }
        }

        /// <summary>
        /// Hides each column whose DataColumn has a "Visible" extended property that prints as
        /// False. removeColumnOutputDt applies the same rule when exporting.
        /// </summary>
        private void dgScoringResullt_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            //Visibility状態の反映
            foreach (DataColumn colum in this.displayDt.Columns)
            {
                if (e.PropertyName == colum.ColumnName)
                {
                    if (colum.ExtendedProperties.ContainsKey("Visible"))
                    {
                        // Compares strings, so a stored bool false or the text "False" both hide
                        // the column.
                        if (colum.ExtendedProperties["Visible"].ToString() == false.ToString())
                        {
                            e.Column.Visibility = Visibility.Collapsed;
                        }
                    }
                    break;
                }
            }
            // A single underscore in a header would be taken as an access-key marker and
            // disappear. After doubling, a name such as A_B has the header A__B.
            e.Column.Header = ((string)e.Column.Header).Replace("_", "__");
            //ソート許可しない
            e.Column.CanUserSort = false;

        }

        /// <summary>
        /// Cancels every edit so the results grid stays read-only.
        /// </summary>
        protected virtual void dgScoringResullt_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            //編集許可しない
            e.Cancel = true;
        }

        /// <summary>
        /// 閉じるボタン押下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// CSVファイル出力
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCSV_Click(object sender, RoutedEventArgs e)
        {
            Output("CSV（カンマ区切り）(*.csv)|*.csv");
        }

        /// <summary>
        /// Excelファイル出力 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            Output("Excelブック(*.xlsx)|*.xlsx|Excel 97-2003 ブック(*.xls)|*.xls");
        }

        /// <summary>
        /// ファイル出力準備
        /// </summary>
        /// <param name="filter"></param>
        protected virtual void Output(string filter)
        {
            //出力先ディレクトリのパス取得
            string OutputDir = Core.ConfigControler.GetUserConfigValue("OutputDirectoryPath","");
            // Falls back to the user's Documents folder when no output folder is configured or the
            // configured one no longer exists.
            if (string.IsNullOrEmpty(OutputDir) || !System.IO.Directory.Exists(OutputDir))
            {
                OutputDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            //保存ファイルダイアログ
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // Suggests 科目別詳細_ followed by the data unit name, passed through
            // Normalization.ToSafetyName.
            saveFileDialog.FileName = Normalization.ToSafetyName("科目別詳細_" + DataunitEntity.GetDataunitName(testID, connectionString, BaseDAO.DBType.SQLite));
            saveFileDialog.InitialDirectory = OutputDir;
            saveFileDialog.Filter = filter;
            saveFileDialog.FilterIndex = 0;
            saveFileDialog.Title = "名前を付けて保存";
            saveFileDialog.RestoreDirectory = true;
            // ShowDialog returns a nullable bool, and only true (Save pressed) continues.
            var dr = saveFileDialog.ShowDialog();

            //保存ボタンが押下された場合
            if (dr == true)
            {
                try
                {
                    //閲覧画面に表示されているDataTableのコピーを作成
                    var outputDt = this.displayDt.Copy();

                    //出力しないカラムをDataTableから削除
                    removeColumnOutputDt(ref outputDt);

                    // Exports a copy of the shown table without hidden columns, so the file
                    // follows the current sort and the current text or symbol mode.
                    FileCreator.OutputFile(outputDt, saveFileDialog.FileName, createNumberFormatList(outputDt));

                    //出力後に遷移画面出力フォルダを設定
                    var Selectinfo = new System.IO.FileInfo(saveFileDialog.FileName);

                    //xamlのファイル保存でエラーがでるため、user.configで一時対応
                    ConfigControler.SetUserConfigValue("OutputDirectory", Selectinfo.Directory.ToString());

                    //出力完了ダイアログの表示
                    OutputCompleteForm.Show("出力が完了しました。\r\n" + "出力先のフォルダを開きますか。", this.Title, Selectinfo.Directory.FullName);
                }
                catch (FilePathContainsBlanketException fe)
                {
                    // Only this exception type is reported here; any other failure while writing
                    // leaves the method.
                    MessageBox.Show(fe.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        #region csv開発

        /// <summary>
        /// 出力用のセルの書式、列、行を設定
        /// </summary>
        /// <returns></returns>
        protected List<ExcelDealer.NumberFormat> createNumberFormatList(DataTable outputDt)
        {
            // Builds one format entry with Excel's text format "@" over the whole output. Its
            // extent is rows+1 by columns, e.g. 10 rows and 5 columns give 11 and 5, which covers
            // a header line above the data.
            List<ExcelDealer.NumberFormat> numFormatList = new List<ExcelDealer.NumberFormat>();

            numFormatList.Add(new ExcelDealer.NumberFormat("", "@", 1, 1, outputDt.Rows.Count + 1, outputDt.Columns.Count));

            return numFormatList;
        }

        /// <summary>
        /// 出力しない列を削除
        /// </summary>
        /// <param name="scoringResultDt"></param>
        protected void removeColumnOutputDt(ref DataTable scoringResultDt)
        {
            // Walks backwards so removing a column does not shift the index of a column not yet
            // checked.
            for (int i = scoringResultDt.Columns.Count - 1; i >= 0; i--)
            {
                var cl = scoringResultDt.Columns[i];
                if (cl.ExtendedProperties.ContainsKey("Visible"))
                {
                    if (cl.ExtendedProperties["Visible"].ToString() == false.ToString())
                    {
                        scoringResultDt.Columns.Remove(cl.ColumnName);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the legend "state:symbol(points)" from the settings rows, with a line break after
        /// every third entry, e.g. four rows give three entries, a break, then the fourth.
        /// </summary>
        private void setAttendanceText()
        {
            string attString = "";
            for (int i = 0; i < attSettingSymbolDt.Rows.Count; i++)
            {
                DataRow dr = attSettingSymbolDt.Rows[i];
                attString += dr.Field<string>(attendanceSymbolControler.col_AttendanceState) + ":"
                                    + dr.Field<string>(attendanceSymbolControler.col_DisplaySymbol) + "(" + dr.Field<int>(attendanceSymbolControler.col_PointNum) + ")"+"  ";
                // (i + 1) % 3 is 0 only for i = 2, 5, 8 and so on, so the i > 0 test never changes
                // the result.
                if (i > 0 && (i + 1) % 3 == 0)
                {
                  
                    attString += " \n";
                }
            }

            this.tblAttendanceValue.Text = attString;
        }

        protected virtual void cmbSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmb_SelectionChanged();
        }
        /// <summary>
        /// Sorts displayDt by the combo choice, replaces it with the sorted copy and binds that
        /// copy, so later numbering and coloring see rows in display order.
        /// </summary>
        private void cmb_SelectionChanged()
        {
            //表示用のビュー取得
            DataView dv = new DataView(displayDt);
            switch (this.cmbSort.SelectedIndex)
            {
                // Builds a multi-key sort such as "[a],[b]" from the property key names in list
                // order.
                case 1:
                    string colNames = "";
                    foreach(string colName in propertyKeyNameList)
                    {
                        if (colNames.Length > 0)
                        {
                            colNames += ",";
                        }
                        colNames += "["+colName+ "]";
                    }
                    dv.Sort = colNames;
                    break;
                case 0:
                    dv.Sort = "[NAMELISTID]";
                    break;
                default:
                    // Any other index leaves the view unsorted, so ToTable keeps the current
                    // order.
                    break;
            }

            displayDt = dv.ToTable();
            this.dgScoringResullt.DataContext = this.displayDt;

            foreach (var column in dgScoringResullt.Columns)
            {
                // Clears the sort arrows that ExecuteSort may have set.
                column.SortDirection = null;
            }
        }

  

        /// <summary>
        /// Does nothing; header-click sorting is already switched off per column by CanUserSort in
        /// AutoGeneratingColumn.
        /// </summary>
        private void dgScoringResullt_Sorting(object sender, DataGridSortingEventArgs e)
        {
        }

        /// <summary>
        /// Sorts the grid's current rows by one column's values and marks the column whose header
        /// text equals columnName.
        /// </summary>
        public void ExecuteSort(string columnName, ListSortDirection direction)
        {
            // Works from the grid's ItemsSource, which has to be a DataView, rather than from
            // displayDt.
            DataView dataView = dgScoringResullt.ItemsSource as DataView;
            DataTable dataTable = dataView.ToTable();

            //DataViewに登録するDataTableの作成
            DataView resultDataView = null;
            if (direction == ListSortDirection.Ascending)
            {
                resultDataView = dataTable.AsEnumerable()
                .OrderBy((r) => r[columnName])
                .AsDataView();
            }
            else
            {
                resultDataView = dataTable.AsEnumerable()
                .OrderByDescending((r) => r[columnName])
                .AsDataView();
            }
            //ソート後のDataViewをセット
            dgScoringResullt.DataContext = resultDataView;
            // Keeps displayDt in the new order so row indexes used by numbering and coloring still
            // match the grid.
            displayDt = resultDataView.ToTable();

            foreach (var column in dgScoringResullt.Columns)
            {
                if (column.Header.ToString() == columnName)
                {
                    column.SortDirection = direction;
                }
            }
        }

        /// <summary>
        /// Same as the name-based overload, but keys on the DataTable column index and marks the
        /// grid column whose DisplayIndex equals it.
        /// </summary>
        public void ExecuteSort(int columnIndex, ListSortDirection direction)
        {
            DataView dataView = dgScoringResullt.ItemsSource as DataView;
            DataTable dataTable = dataView.ToTable();

            //DataViewに登録するDataTableの作成
            DataView resultDataView = null;
            if (direction == ListSortDirection.Ascending)
            {
                resultDataView = dataTable.AsEnumerable()
                .OrderBy((r) => r[columnIndex])
                .AsDataView();
            }
            else
            {
                resultDataView = dataTable.AsEnumerable()
                .OrderByDescending((r) => r[columnIndex])
                .AsDataView();
            }
            //ソート後のDataViewをセット
            dgScoringResullt.DataContext = resultDataView;
            displayDt = resultDataView.ToTable();

            foreach (var column in dgScoringResullt.Columns)
            {
                if (column.DisplayIndex == columnIndex)
                {
                    column.SortDirection = direction;
                }
            }
        }
        #endregion

        /// <summary>
        /// Opens the settings dialog on attSettingSymbolDt. On OK it saves the settings, then
        /// reloads the data, redraws the legend, reapplies the current text or symbol mode and
        /// re-sorts.
        /// </summary>
        private void btnAttendanceSymbol_Click(object sender, RoutedEventArgs e)
        {
            AttendanceSettingWindow attSettingW = new AttendanceSettingWindow(this.attSettingSymbolDt, Visibility.Collapsed);
            attSettingW.Icon = this.Icon;
            attSettingW.Owner = this;
            attSettingW.WindowStartupLocation = this.WindowStartupLocation;
            if (bool.Parse(attSettingW.ShowDialog().ToString()))
            {
                // Saved first, because setDataTable reloads the settings from local storage.
                Core.attendanceSymbolControler.setAttendanceSettingForLocal(testID,attSettingSymbolDt, RootSaveDirectoryPath);
                this.setDataTable();
                this.setAttendanceText();
                // Converts the rebuilt table to the current mode before cmb_SelectionChanged
                // copies and binds it, so the shown table gets the converted values.
                changeSymbol();
                this.cmb_SelectionChanged();
            }
        }

        /// <summary>
        /// Toggles the mode. The caption always offers the other form, e.g. in symbol mode it
        /// offers text.
        /// </summary>
        private void btnChangeSymbol_Click(object sender, RoutedEventArgs e)
        {
            switch (this.dispModeEnum)
            {
                case displayModeEnum.attendanceState:
                    this.dispModeEnum = displayModeEnum.displaySymbol;
                    this.btnChangeSymbol.Content = "出欠の表記を\nテキストで表示する";
                    break;
                case displayModeEnum.displaySymbol:
                    this.dispModeEnum = displayModeEnum.attendanceState;
                    this.btnChangeSymbol.Content = "出欠の表記を\n記号で表示する";
                    break;
            }
            changeSymbol();
        }

        /// <summary>
        /// Rewrites the attendance cells for the current mode, then starts the timer so the recolor
        /// runs on a later dispatcher pass.
        /// </summary>
        private void changeSymbol()
        {
            switch (this.dispModeEnum)
            {
                case displayModeEnum.attendanceState:
                    displayChangeStr_attendanceState();
                    break;
                case displayModeEnum.displaySymbol:
                    displayChangeStr_DisplaySymbol();
                    break;
                default:
                    break;
            }
            dispatcherTimer.Start();
        }

        /// <summary>
        /// For each settings row and each work column, replaces cells equal to the state text with
        /// the display symbol, in settings order.
        /// </summary>
        private void displayChangeStr_DisplaySymbol()
        {
            foreach (DataRow dr in attSettingSymbolDt.Rows)
            {
                foreach (string colName in workColumnNameList)
                {
                    // Select assigns the cell as a side effect, and ToList forces the query to
                    // run; without it no cell would change.
                    var dt = displayDt.AsEnumerable().
                        Where(r => r.Field<string>(colName) == dr.Field<string>(attendanceSymbolControler.col_AttendanceState)).
                        Select(r => r[colName] = dr.Field<string>(attendanceSymbolControler.col_DisplaySymbol)).ToList();
                }
            }

        }
        /// <summary>
        /// Reverse of displayChangeStr_DisplaySymbol: cells equal to a display symbol get the state
        /// text back.
        /// </summary>
        private void displayChangeStr_attendanceState()
        {
            foreach (DataRow dr in attSettingSymbolDt.Rows)
            {
                foreach (string colName in workColumnNameList)
                {
                    var dt = displayDt.AsEnumerable().
                        Where(r => r.Field<string>(colName) == dr.Field<string>(attendanceSymbolControler.col_DisplaySymbol)).
                        Select(r => r[colName] = dr.Field<string>(attendanceSymbolControler.col_AttendanceState)).ToList();
                }
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so each changeSymbol call gives exactly one redraw.
            dispatcherTimer.Stop();
            DrawingDataGrid(this.attSettingSymbolDt);

        }
        /// <summary>
        /// Colors the visible cells of rows that have a container. Every cell is reset to a
        /// transparent background and black text, then settings-named columns, work columns and the
        /// その他 column get a background. Hidden and off-screen cells are skipped.
        /// </summary>
        private void DrawingDataGrid(DataTable attSettingSymbolDt)
        {
            var scoreBrush = Colors.Transparent;

            Dictionary<string, Color> attendanceSymbolBkColorDt = Core.attendanceSymbolControler.getAttendanceStateColorDictionary(attSettingSymbolDt);
            Dictionary<string, Color> attendanceSymbolFontColorDt = Core.attendanceSymbolControler.getAttendanceSymbolColorDictionary(attSettingSymbolDt);

            for (int i = 0; i < this.displayDt.Rows.Count; i++)
            {
                //行の情報取得  
                DataGridRow row = this.dgScoringResullt.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;

                if (row != null)
                {
                    for (int k = 0; k < this.dgScoringResullt.Columns.Count; k++)
                    {
                        // Takes the DataTable column at the grid column's index, which assumes the
                        // generated columns keep the DataTable's column order.
                        var headerString = displayDt.Columns[k].ColumnName;
                        if (dgScoringResullt.Columns[k].Visibility == System.Windows.Visibility.Collapsed)
                        {
                            continue;
                        }

                        // A cell that has not been laid out comes back null and is skipped by
                        // IsInViewPort.
                        DataGridCell gridCell = dgScoringResullt.Columns[k].GetCellContent(row).Parent as DataGridCell;
                        if (!IsInViewPort(dgScoringResullt, gridCell)) {
                            continue;
                        }

                        gridCell.Background = new SolidColorBrush(Colors.Transparent);
                        gridCell.Foreground = new SolidColorBrush(Colors.Black);
                        gridCell.BorderBrush = new SolidColorBrush(Colors.Black);
                        gridCell.BorderThickness = new Thickness(0, 0, 0, 0);

                        //出欠欄の描画
                        if (attendanceSymbolBkColorDt.Keys.Contains(headerString))
                        {
                            // A column whose name is itself a key in the background dictionary is
                            // filled with that key's color, whatever the cell holds.
                            gridCell.Background = new SolidColorBrush(attendanceSymbolBkColorDt[headerString]);
                            gridCell.BorderThickness = new Thickness(0, 0, 0, 0);
                            gridCell.BorderBrush = new SolidColorBrush(Colors.Black);
                            continue;
                        }
                        if (workColumnNameList.Contains(headerString))
                        {
                            // Red is the fallback when the cell text matches no settings entry.
                            scoreBrush = System.Windows.Media.Color.FromRgb(0xf4, 0x00, 0x00);

                            //記号で表記か文字で表記かを判断して、
                            string displayStr = displayDt.Rows[i].Field<string>(headerString);
                            switch (dispModeEnum)
                            {
                                case displayModeEnum.attendanceState:

                                    // In text mode the cell text is looked up in the background
                                    // dictionary; a match replaces the red.
                                    if (attendanceSymbolBkColorDt.Keys.Contains(displayStr))
                                    {
                                        scoreBrush = attendanceSymbolBkColorDt[displayStr];
                                    }
                                    break;
                                case displayModeEnum.displaySymbol:
                                    // In symbol mode the cell text is looked up in the font color
                                    // dictionary, but the color found is still used as the
                                    // background.
                                    if (attendanceSymbolFontColorDt.Keys.Contains(displayStr))
                                    {
                                        scoreBrush = attendanceSymbolFontColorDt[displayStr];
                                    }
                                    break;
                                default:
                                    break;
                            }
                            gridCell.Background = new SolidColorBrush(scoreBrush);
                            gridCell.BorderThickness = new Thickness(0, 0, 0, 0);
                            gridCell.BorderBrush = new SolidColorBrush(Colors.Black);
                        }
                        else if (headerString == "その他")
                        {
                            scoreBrush = System.Windows.Media.Color.FromRgb(0xf4, 0x00, 0x00);
                            gridCell.Background = new SolidColorBrush(scoreBrush);
                            gridCell.BorderThickness = new Thickness(0, 0, 0, 0);
                            gridCell.BorderBrush = new SolidColorBrush(Colors.Black);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A cell counts as in view when its top-left or bottom-right corner lies inside the grid's
        /// area, so partly shown cells are included.
        /// </summary>
        bool IsInViewPort(DataGrid dataGrid, DataGridCell dataGridCell)
        {
            if (dataGridCell == null || !dataGridCell.IsVisible) return false;

            // Maps the cell's bounds into DataGrid coordinates, e.g. a cell spanning y −10 to 20
            // in a 300-high grid counts because its bottom corner is inside.
            Rect cellRect = dataGridCell.TransformToAncestor(dataGrid).TransformBounds(new Rect(0.0, 0.0, dataGridCell.ActualWidth, dataGridCell.ActualHeight));
            Rect scrollRect = new Rect(0.0, 0.0, dataGrid.ActualWidth, dataGrid.ActualHeight);
            return (scrollRect.Contains(cellRect.TopLeft) || scrollRect.Contains(cellRect.BottomRight));
        }

        /// <summary>
        /// Used as a one-shot deferral. It is started by changeSymbol and stopped on its first
        /// tick.
        /// </summary>
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
    }
}
