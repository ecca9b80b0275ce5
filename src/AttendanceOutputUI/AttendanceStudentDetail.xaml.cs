/*
 * Shows a per-student attendance list for one test in a grid, lets the user filter it by key text
 * and by absence and attendance-rate thresholds, and exports it. Window_Loaded builds displayDt in
 * a loading dialog, binds it, adds one key text box per property key and the threshold control,
 * and may apply a filter at once. Filtering never changes displayDt: it binds a filtered copy, and
 * Reset binds displayDt again. The grid may therefore show either table. The check buttons and the
 * detail export use whatever is bound, while the list export always copies displayDt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Core;
using Core.Forms;
using AttendanceOutputIF;
using Definition;

namespace AttendanceOutputUI
{
    /// <summary>
    /// AttendanceStudentDetail.xaml の相互作用ロジック
    /// </summary>
    public partial class AttendanceStudentDetail : Window
    {
        protected long testID;                                  //テスト管理ID

        protected DataTable displayDt;                 //出力用DataTable

        private List<long> ChildrenYearIdList;

        private string connectionString;

        /// <summary>
        /// These config reads only set starting values, because the constructor overwrites this
        /// field and the two below with the values passed in.
        /// </summary>
        private int AttendancePercentValue = ConfigControler.GetUserConfigValue<int>("AttendancePercentValue", 100);

        private int AttendanceAbsenceCountValue = ConfigControler.GetUserConfigValue<int>("AttendanceAbsenceCountValue", 0);

        private int AttendanceFillterIndex = ConfigControler.GetUserConfigValue<int>("AttendanceFillterIndex", 0);

        /// <summary>
        /// When true, Window_Loaded applies the filter as soon as the filter controls are built.
        /// </summary>
        private bool ExistFillter = false;

        /// <summary>
        /// Filled by the table creator in Window_Loaded; gives one key text box each and is passed
        /// on to the detail window and the report export.
        /// </summary>
        private string[] propertyKeyNameArray;

        private List<string> isKeyNameList;

        private UcAttendanceFillter ucNewAttFillter;

        /// <summary>
        /// One entry per property key, in the same order as propertyKeyNameArray; displayDt_Fillter
        /// reads their texts and Reset clears them.
        /// </summary>
        private List<UcNumberValue> ucNumValueList;

        /// <summary>
        /// Optional starting texts for the key boxes, looked up by key name; null is allowed and
        /// leaves every box empty.
        /// </summary>
        private Dictionary<string, string> KeyValueFillterDictionary;

        private DataTable NamelistbasePropertiesDt;

        private System.Windows.Forms.Timer updateTimer;

        System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
 



        /// <summary>
        /// Only stores its arguments; the table, the grid and the filter controls are built later,
        /// in Window_Loaded.
        /// </summary>
        public AttendanceStudentDetail(string settingConnectionString, long testID, DataunitEntity dataUnitEntity, List<long> childrenYearIdList, Dictionary<string, string> keyValueFillterDictionary, int attendancePercentValue, int absenceCountValue, int attendanceFillterIndex, bool existFillter, DataTable namelistbasePropertiesDt)
        {
            InitializeComponent();
            
            this.connectionString = settingConnectionString;

            this.testID = testID;

            this.ChildrenYearIdList = childrenYearIdList;

            this.KeyValueFillterDictionary = keyValueFillterDictionary;

            this.AttendancePercentValue = attendancePercentValue;

            this.AttendanceAbsenceCountValue = absenceCountValue;

            this.AttendanceFillterIndex = attendanceFillterIndex;

            this.ExistFillter = existFillter;

            this.NamelistbasePropertiesDt = namelistbasePropertiesDt;

        }


        /// <summary>
        /// ①コントロールの初期化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Copies the owner's bounds, so Owner must be set before the window is shown.
            Top = Owner.Top;
            Left = Owner.Left;
            Width = Owner.Width;
            Height = Owner.Height;

            //①ローディング画面表示
            using (FormLoadingRing frmLoadingRing = new FormLoadingRing(
                delegate (object sender2, System.ComponentModel.DoWorkEventArgs e2)
                {
                    //学生別出欠DataTableを作る
                    displayDt = DisplayDtCreatorIF.CreateDisplayAttendanceSutudentDetailDt_View(testID, this.connectionString, BaseDAO.DBType.SQLite, this.connectionString, BaseDAO.DBType.SQLite, ChildrenYearIdList, NamelistbasePropertiesDt, out propertyKeyNameArray, out isKeyNameList);

                    // The filter wraps each column name in [ ], so a bracket inside a name would
                    // end it early; swapping them for 「」 keeps every name usable in a filter
                    // expression.
                    foreach (DataColumn column in displayDt.Columns)
                    {
                        column.ColumnName = column.ColumnName.Replace("[", "「").Replace("]", "」");

                    }

                }, null))
            {
                // 親ウィンドウの Window クラスの Location.X/Y を、Windows Forms の Form に変換
                System.Windows.Point locationOfThisOnScreen = this.PointToScreen(new System.Windows.Point(0, 0));

                // 親ウィンドウの中央に表示されるように、子ウィンドウの表示座標を調整
                frmLoadingRing.Location = new System.Drawing.Point(
                    (int)(locationOfThisOnScreen.X + (Width / 2) - (frmLoadingRing.Width / 2)),
                    (int)(locationOfThisOnScreen.Y + (Height / 2) - (frmLoadingRing.Height / 2)));

                // The lines after this read displayDt and propertyKeyNameArray, so they depend on
                // the dialog returning only after the work delegate has filled them.
                frmLoadingRing.ShowDialog();
            }

            dgScoringResullt.CanUserAddRows = false;
            dgScoringResullt.DataContext = displayDt;

            // Moves the detail column to the end once the columns have been generated from
            // displayDt.
            setDisplayDtToDataGrid();

            ContentRendered += (s, ea) => Window_ContentRendered();

            this.setDisplayStr();

            this.setDisplayKeyNumberStr();

            // The filter control is seeded with the values passed to the constructor; the trailing
            // 0 is passed unchanged.
            ucNewAttFillter = new UcAttendanceFillter(this.propertyKeyNameArray, this.AttendancePercentValue, this.AttendanceAbsenceCountValue, this.AttendanceFillterIndex, 0);
            ucNewAttFillter.btnFillter.Click += new RoutedEventHandler(btnFillter_Click);
            ucNewAttFillter.btnReset.Click += new RoutedEventHandler(btnReset_Click);

            this.pnlAttendanceFillter.Children.Add(ucNewAttFillter);

            // This must come after the key boxes and the filter control exist, because
            // displayDt_Fillter reads both.
            if (ExistFillter)
            {
                this.displayDt_Fillter();
            }

            // With no rows there is nothing to check or export, so those buttons are disabled; the
            // filter stays usable.
            if ((this.displayDt.Rows.Count == 0))
            {
                this.btnAllCheck.IsEnabled = false;
                this.btnNotAllCheck.IsEnabled = false;
                this.btnCheckStudentOutput.IsEnabled = false;
                this.btnCSV.IsEnabled = false;
                this.btnExcel.IsEnabled = false;

            }


        }

        /// <summary>
        /// 詳細列をカラムの端まで移動する。
        /// </summary>
        private void setDisplayDtToDataGrid()
        {
            // Columns are regenerated whenever DataContext changes, so every caller that rebinds
            // the grid calls this again to keep the 詳細 column last.
            foreach (DataGridColumn column in dgScoringResullt.Columns)
            {
                if (column.Header.ToString() == "詳細")
                {
                    // Setting DisplayIndex to Count - 1 puts it at the end; the other columns
                    // shift left by one.
                    column.DisplayIndex = dgScoringResullt.Columns.Count - 1;
                    break;
                }
            }
        }

        private void setDisplayKeyNumberStr()
        {

            this.ucNumValueList = new List<UcNumberValue>();

            UcNumberValue ucNumValue = null;

            string keyValue = "";

            // Adds one labelled text box per key, in array order; a key missing from the
            // dictionary gets an empty box.
            foreach (string keyName in this.propertyKeyNameArray)
            {
                keyValue = "";

                if ((this.KeyValueFillterDictionary != null) && (this.KeyValueFillterDictionary.Keys.Contains(keyName)))
                {
                    keyValue = this.KeyValueFillterDictionary[keyName];
                }

                ucNumValue = new UcNumberValue(keyName, keyValue);

                this.pnlNumber.Children.Add(ucNumValue);

                this.ucNumValueList.Add(ucNumValue);
            }





        }

        private void btnFillter_Click(object sender, RoutedEventArgs e)
        {
            this.displayDt_Fillter();
        }

        /// <summary>
        /// Builds a DataView RowFilter from the key boxes and the threshold control, then binds a
        /// filtered copy. With key クラス = "A", absence 2 and 以上 80, the filter is [クラス] LIKE '*A*'
        /// AND [absence column] &gt;= 2 AND [rate column] &gt;=80.
        /// </summary>
        private void displayDt_Fillter()
        {
            // SortedList orders the clauses by key name instead of panel order, and Add throws if
            // two boxes show the same key name.
            SortedList<string, string> fillterDictionary = new SortedList<string, string>();

            foreach (UcNumberValue ucNumValue in this.ucNumValueList)
            {
                // Boxes with no text are skipped, so an empty box places no condition on its
                // column.
                if (ucNumValue.tbxKeyValue.Text.Length > 0)
                {
                    fillterDictionary.Add(ucNumValue.tbkKeyName.Text, ucNumValue.tbxKeyValue.Text);
                }

            }

            int absenceCount = this.ucNewAttFillter.nudAbsenceCount.Value;
            int attendancePercentage = this.ucNewAttFillter.nudAttendancePercent.Value;
            string pointNum = this.ucNewAttFillter.cmbPointNum.Text;
            string fillterType = this.ucNewAttFillter.cmbFillterType.Text;

            string rowFilter = "";
            // By default the overall absence and rate columns are used; the 30日間 and 60日間 choices
            // switch both to the columns for that period, joined with "_" for the absence count.
            string addAbsenceCountColName = DisplayDtCreatorIF.get_colName_MaximumAbsenceCount();
            string addAttendancePercentageColName = DisplayDtCreatorIF.get_colName_AttendanceRate() + DisplayDtCreatorIF.get_colName_Percent();
            if (fillterType == "30日間")
            {
                addAbsenceCountColName = DisplayDtCreatorIF.get_colName_AttendanceRate_30Days() + "_" + DisplayDtCreatorIF.get_colName_MaximumAbsenceCount();
                addAttendancePercentageColName = DisplayDtCreatorIF.get_colName_AttendanceRate_30Days() + DisplayDtCreatorIF.get_colName_Percent();
            }
            else if (fillterType == "60日間")
            {
                addAbsenceCountColName = DisplayDtCreatorIF.get_colName_AttendanceRate_60Days() + "_" + DisplayDtCreatorIF.get_colName_MaximumAbsenceCount();
                addAttendancePercentageColName = DisplayDtCreatorIF.get_colName_AttendanceRate_60Days() + DisplayDtCreatorIF.get_colName_Percent();
            }


            for (int i = 0; i < fillterDictionary.Count; i++)
            {
                string keyStr = fillterDictionary.Keys[i];
                // The value is trimmed, so a box holding only spaces passed the length check above
                // but is dropped here.
                string valueStr = fillterDictionary.Values[i].Trim();

                if (valueStr.Length > 0)
                {
                    if (rowFilter.Length > 0)
                    {
                        rowFilter += " AND ";

                    }

                    // The value is wrapped in * wildcards on both sides, so it matches anywhere in
                    // the cell text; escapeLikeValue keeps any wildcard the user types literal.
                    rowFilter += "[" + keyStr + "] LIKE '*" + escapeLikeValue(valueStr) + "*'";

                }

            }

            // The absence clause is always added, even when the count is 0, so an AND is needed
            // whenever a key clause came first.
            if (rowFilter.Length > 0)
            {
                rowFilter += " AND ";
            }

            rowFilter += "[" + addAbsenceCountColName + "] >= " + absenceCount.ToString();


            string operatorStr = "";

            // Any other choice in the combo box leaves operatorStr empty and adds no rate
            // condition.
            if (pointNum == "以上")
            {
                operatorStr = ">=";
            }
            else if (pointNum == "以下")
            {
                operatorStr = "<=";
            }

            // rowFilter always holds the absence clause by this point, so this length check always
            // adds the AND.
            if (operatorStr.Length > 0)
            {
                if (rowFilter.Length > 0)
                {
                    rowFilter += " AND ";
                }

                rowFilter += "[" + addAttendancePercentageColName + "] " + operatorStr + attendancePercentage.ToString();
            }


            // The filter is applied to displayDt itself. ToTable gives the grid a detached copy,
            // so output flags set while filtered do not reach displayDt.
            DataView dv = new DataView(displayDt, rowFilter, "", DataViewRowState.CurrentRows);

            dgScoringResullt.DataContext = dv.ToTable();

            setDisplayDtToDataGrid();

        }

        /// <summary>
        /// LIKE条件に埋め込む値の特殊文字をエスケープする
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string escapeLikeValue(string value)
        {
            // Single quotes are doubled first so the value cannot end the quoted literal. Then *,
            // %, [ and ] are each wrapped in brackets: 50% becomes 50[%], and O'K becomes O''K.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (char c in value.Replace("'", "''"))
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                {
                    sb.Append('[').Append(c).Append(']');
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// フィルターを最初の状態に戻す
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Resets the controls to 0 absences, 100 percent and the first comparison choice; the
            // 30/60-day combo box is left as it is.
            this.ucNewAttFillter.nudAbsenceCount.Value = 0;
            this.ucNewAttFillter.nudAttendancePercent.Value = 100;
            this.ucNewAttFillter.cmbPointNum.SelectedIndex = 0;

            foreach (UcNumberValue ucNumValue in this.ucNumValueList)
            {
                ucNumValue.tbxKeyValue.Text = "";
            }

            // Rebinding displayDt drops the filter without recomputing it.
            dgScoringResullt.DataContext = displayDt;

            setDisplayDtToDataGrid();

        }


        /// <summary>
        /// 戻るボタンを押すとこの画面を閉じる。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Only this button saves the filter values to the user config; closing the window any
            // other way does not save them.
            ConfigControler.SetUserConfigValue("AttendancePercentValue", this.ucNewAttFillter.nudAttendancePercent.Value.ToString());
            ConfigControler.SetUserConfigValue("AttendanceAbsenceCountValue", this.ucNewAttFillter.nudAbsenceCount.Value.ToString());
            ConfigControler.SetUserConfigValue("AttendanceFillterIndex", this.ucNewAttFillter.cmbPointNum.SelectedIndex.ToString());

            this.Close();
        }

        /// <summary>
        /// 画面描画後にスクロールイベントを登録する
        /// </summary>
        void Window_ContentRendered()
        {
            // Searches the grid's visual tree, which exists only after rendering; that is why this
            // runs from ContentRendered and not from Loaded.
            ScrollViewer scrollView = GetScrollViewer(dgScoringResullt);
            scrollView.ScrollChanged += new ScrollChangedEventHandler(Scroll_ScrollChanged);
        }

        private void dataGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            dispatcherTimer.Start();
        }

        private void dataGrid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            dispatcherTimer.Stop();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// データグリッドのスクロールを取得する
        /// </summary>
        /// <param name="fe"></param>
        /// <returns></returns>
        ScrollViewer GetScrollViewer(FrameworkElement fe)
        {
            // Depth-first search. It returns the first ScrollViewer found among the children,
            // searching each child's subtree before moving to the next sibling, and null if there
            // is none.
            int count = VisualTreeHelper.GetChildrenCount(fe);
            for (int i = 0; i < count; i++)
            {
                FrameworkElement childElement =
                    VisualTreeHelper.GetChild(fe, i) as FrameworkElement;

                // Children that are not FrameworkElements are skipped together with their
                // subtrees.
                if (childElement == null)
                    continue;

                if (childElement is ScrollViewer)
                    return (ScrollViewer)childElement;

                ScrollViewer childScroll = GetScrollViewer(childElement);
                if (childScroll != null)
                    return childScroll;
            }
            return null;
        }

        private void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void setDisplayStr()
        {
        }

        /// <summary>
        /// 非表示設定の列を隠し、並べ替えを無効にする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgScoringResullt_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {

            // Matches the generated column to its DataColumn by name; the names were already
            // renamed in Window_Loaded, so they match PropertyName.
            foreach (DataColumn dtColumn in displayDt.Columns)
            {
                if (e.PropertyName == dtColumn.ColumnName)
                {
                    if (dtColumn.ExtendedProperties.ContainsKey("Visible"))
                    {

                        // ExtendedProperties values are compared as text with "False", so the
                        // Visible value may be stored as a bool or as that string.
                        if (dtColumn.ExtendedProperties["Visible"].ToString() == false.ToString())
                        {
                            e.Column.Visibility = Visibility.Collapsed;
                        }
                    }

                    break;
                }
            }

            // Sorting is disabled for every column, hidden or not, so row order always follows the
            // bound table.
            e.Column.CanUserSort = false;
        }

        protected virtual void dgScoringResullt_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Only the 出力 (output flag) column can be edited; editing any other column is
            // cancelled.
            if (e.Column.Header.ToString() != "出力")
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 詳細ボタンを押下して対象学生の詳細画面（TargetStudentDetail）を表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStudentDetail_Click(object sender, RoutedEventArgs e)
        {

            // The button's Tag holds the DataRowView of its grid row, which may come from
            // displayDt or from a filtered copy.
            DataRowView drv = ((Button)sender).Tag as DataRowView;

            // The ID value is used as a row position in displayDt, not as a key to search for.
            // This relies on each row's ID equalling its position, and it finds the same student
            // even when the grid shows a filtered copy.
            int studentIndex = drv.Row.Field<int>(DisplayDtCreatorIF.get_colName_ID());

            DataRow targetRow = displayDt.Rows[studentIndex];

            // The flag true and the 0 are passed through unchanged to the detail window.
            TargetStudentDetail targetStudentDetail = new TargetStudentDetail(connectionString, ChildrenYearIdList, targetRow, this.propertyKeyNameArray, this.isKeyNameList, true, 0);

            targetStudentDetail.Icon = this.Icon;
            targetStudentDetail.Owner = this;
            // Copies this window's own start-up setting; because Owner is set just above,
            // CenterOwner would center it on this window.
            targetStudentDetail.WindowStartupLocation = WindowStartupLocation;
            targetStudentDetail.ShowDialog();

        }

        /// <summary>
        /// 学生別一覧をCSVファイルに出力する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCSV_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The filter string only sets the save dialog's file types; Output is shared by the
            // CSV and Excel exports.
            Output(
              "CSV（カンマ区切り）(*.csv)|*.csv");
        }

        /// <summary>
        /// 学生別一覧をExcelファイルに出力する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExcel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Output(
              "Excelブック(*.xlsx)|*.xlsx|Excel 97-2003 ブック(*.xls)|*.xls");
        }



        /// <summary>
        /// 行ヘッダーに番号を設定する
        /// </summary>
        private void SetHeaderBumber()
        {
            //最後のValueを取得する
            string lastColumn = propertyKeyNameArray[propertyKeyNameArray.Length - 1];

            // Numbers rows from 1 but skips rows whose last key column holds 正解 or 配点. Those rows
            // get an empty header and do not advance the counter.
            int rowNumber = 1;

            for (int i = 0; i < dgScoringResullt.Items.Count; i++)
            {
                string cellValue = displayDt.Rows[i][lastColumn].ToString();

                // ContainerFromIndex returns null for rows that have not been generated, such as
                // off-screen rows when virtualized. Those rows get no header, but still count
                // toward the numbering.
                var row = dgScoringResullt.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                bool existCount = false;

                if (row != null)
                {
                    switch (cellValue)
                    {
                        case "正解":
                        case "配点":
                            row.Header = "";

                            break;

                        default:
                            row.Header = rowNumber.ToString();
                            existCount = true;

                            break;
                    }

                }
                if ((cellValue != "正解") && (cellValue != "配点"))
                {
                    rowNumber++;
                }

            }
        }

        protected virtual void Output(string filter)
        {

            // Falls back to the user's Documents folder when the configured path is empty or no
            // longer exists.
            string outputDir = ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
            if (string.IsNullOrEmpty(outputDir) || !System.IO.Directory.Exists(outputDir))
            {
                outputDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            SaveFileDialog saveFileDiag = new SaveFileDialog();
            saveFileDiag.FileName = "学生別一覧";
            saveFileDiag.InitialDirectory = outputDir;
            saveFileDiag.Filter = filter;
            saveFileDiag.FilterIndex = 0;
            saveFileDiag.Title = "名前を付けて保存";
            saveFileDiag.RestoreDirectory = true;

            if (saveFileDiag.ShowDialog() == true)
            {
                // Only FilePathContainsBlanketException and IOException are shown as messages; any
                // other exception leaves this method.
                try
                {
                    //列を除外した出力用DataTableを作る 
                    DataTable outputDt = displayDt.Copy();
                    // Exports all of displayDt, not the filtered table shown in the grid. Hidden
                    // columns are removed, and the output flag column is then removed by name.
                    removeColumnOutputDt(ref outputDt);
                    outputDt.Columns.Remove(DisplayDtCreatorIF.get_colName_OutputFlag());

                    FileCreator.OutputFile(outputDt, saveFileDiag.FileName, createNumberFormatList(outputDt));

                    FileInfo fi = new FileInfo(saveFileDiag.FileName);

                    // Writes the chosen folder to the OutputDirectory user setting.
                    ConfigControler.SetUserConfigValue("OutputDirectory", fi.Directory.ToString());

                    OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。", this.Title, fi.Directory.FullName);
                }
                catch (FilePathContainsBlanketException e)
                {
                    MessageBox.Show(e.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (System.IO.IOException e)
                {
                    MessageBox.Show(e.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }


        /// <summary>
        /// 出力情報から非表示カラムを除外する
        /// </summary>
        /// <param name="scoringResultDt"></param>
        protected void removeColumnOutputDt(ref DataTable scoringResultDt)
        {
            // Walks the columns backwards so that removing one does not shift the ones still to be
            // checked. The loop stops before index 0, so the first column is never removed.
            for (int ci = scoringResultDt.Columns.Count - 1; ci > (0); ci--)
            {
                DataColumn column = scoringResultDt.Columns[ci];
                if (column.ExtendedProperties.ContainsKey("Visible"))
                {
                    if (column.ExtendedProperties["Visible"].ToString() == false.ToString())
                    {
                        scoringResultDt.Columns.Remove(column.ColumnName);
                    }
                }

            }

        }

        protected List<ExcelDealer.NumberFormat> createNumberFormatList(DataTable outputDt)
        {
            List<ExcelDealer.NumberFormat> nfList = new List<ExcelDealer.NumberFormat>();

            // Adds one format entry with "@", the Excel text format, whose range arguments grow
            // with the table. With 30 rows and 8 columns, it passes 31 and 8.
            nfList.Add(new ExcelDealer.NumberFormat("", "@", 1, 1, outputDt.Rows.Count + 1, outputDt.Columns.Count));

            return nfList;
        }

        private void btnAllCheck_Click(object sender, RoutedEventArgs e)
        {
            DataTable dt = (DataTable)dgScoringResullt.DataContext;
            // ToList forces the Select to run, which sets the flag on every row of the bound
            // table. Without it, the lambda would never run and nothing would be set.
            var ts = dt.AsEnumerable().Select(r => r[DisplayDtCreatorIF.get_colName_OutputFlag()] = true).ToList();

        }

        private void btnNotAllCheck_Click(object sender, RoutedEventArgs e)
        {
            DataTable dt = (DataTable)dgScoringResullt.DataContext;
            // Same as the check-all handler, but sets every flag to false on the bound table,
            // which may be the filtered copy.
            var ts = dt.AsEnumerable().Select(r => r[DisplayDtCreatorIF.get_colName_OutputFlag()] = false).ToList();

        }

        private void btnCheckStudentOutput_Click(object sender, RoutedEventArgs e)
        {
            DataTable dt = (DataTable)dgScoringResullt.DataContext;

            // Field<bool> throws if a flag cell holds DBNull, so every row must hold a real true
            // or false.
            EnumerableRowCollection<DataRow> checkdRows = dt.AsEnumerable().Where(r => r.Field<bool>(DisplayDtCreatorIF.get_colName_OutputFlag()));

            // CopyToDataTable throws on an empty sequence, so this check guards it. With nothing
            // checked, the handler does nothing and shows no message.
            if (checkdRows.Count() > 0)
            {
                //出力する値を検索するDataSetを作る。
                DataSet targetDs = new DataSet();

                DataTable newTargetDt = checkdRows.CopyToDataTable();

                // Builds the per-student detail data for only the checked rows; the report writer
                // receives both this set and the checked rows.
                targetDs = createOutputCorrectDs(newTargetDt);

                string outputDir = ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
                if (string.IsNullOrEmpty(outputDir) || !System.IO.Directory.Exists(outputDir))
                {
                    outputDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                }

                SaveFileDialog saveFileDiag = new SaveFileDialog();
                saveFileDiag.FileName = "学生別詳細一覧";
                saveFileDiag.InitialDirectory = outputDir;
                saveFileDiag.Filter = "Excelブック(*.xlsx)|*.xlsx|Excel 97-2003 ブック(*.xls)|*.xls";
                saveFileDiag.FilterIndex = 0;
                saveFileDiag.Title = "名前を付けて保存";
                saveFileDiag.RestoreDirectory = true;

                if (saveFileDiag.ShowDialog() == true)
                {
                    try
                    {

                        // Writes the report for the checked rows, using the key names to lay out
                        // the per-student details.
                        AttendanceOutputIF.FileCreator.outputAttendanceReport(saveFileDiag.FileName, newTargetDt, this.propertyKeyNameArray, targetDs);

                        FileInfo fi = new FileInfo(saveFileDiag.FileName);

                        ConfigControler.SetUserConfigValue("OutputDirectory", fi.Directory.ToString());

                        // Unlike Output, this uses the application display name from the config as
                        // the dialog caption instead of the window title.
                        OutputCompleteForm.Show("出力が完了しました。\r\n出力先のフォルダを開きますか。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), fi.Directory.FullName);
                    }
                    catch (FilePathContainsBlanketException ex)
                    {
                        MessageBox.Show(ex.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    catch (System.IO.IOException ex)
                    {
                        MessageBox.Show(ex.Message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                                MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

            }
        }

        /// <summary>
        /// 対象概要を含めたオリジナルの概要DSを作成
        /// </summary>
        /// <param name="targetDt"></param>
        /// <returns></returns>
        DataSet createOutputCorrectDs(DataTable targetDt)
        {
            // Builds the data set from the same year ids and connection the window was opened
            // with, for only the rows in targetDt; the trailing 0 is passed unchanged.
            DataSet ds = DisplayDtCreatorIF.CreateDisplayTargetSutudentDetailDs_ToAll(this.ChildrenYearIdList,  this.connectionString, BaseDAO.DBType.SQLite, targetDt, this.propertyKeyNameArray, this.isKeyNameList, 0);

            return ds;

        }
    }
}
