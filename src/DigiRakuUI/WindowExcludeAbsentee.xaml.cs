/*
 * Lets the user mark which students on the name list are absent for one data unit, and saves those
 * flags to the attendance table in the SQLite store. On load, the window reads the stored absence
 * rows and deletes from the database those whose key values no longer match any name-list row. It
 * then removes from the in-memory name list every student whose scanned sheet matches, and binds
 * the remaining students, each with its current absence flag, to the grid. The OK handler walks
 * the same reduced name list, updates or adds absence rows from the grid's values, and writes the
 * whole table back. Search moves the grid selection through rows whose name contains the typed
 * text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonXDAO;
using Core;
using DigiRakuBL;
using Definition;

namespace DigiRakuUI
{
    /// <summary>
    /// WindowExcludeAbsentee.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowExcludeAbsentee : Window
    {
        /// <summary>
        /// Name-list table from the entity. After Window_Loaded it holds only students without a
        /// scanned sheet, and the OK handler relies on that reduced content.
        /// </summary>
        private DataTable NamelistDt;
        /// <summary>
        /// Supplies the connection string, the scanned image-file rows and the per-sheet cell
        /// values used for matching.
        /// </summary>
        private ScannedDataEntity scannedDataEntity;
        /// <summary>
        /// Test identifier used to read and delete absence rows and written into the testID column
        /// of every row built here.
        /// </summary>
        private long dataUnitID;
        /// <summary>
        /// May be null. When set and its Google Classroom name-list option is on, sheets are
        /// matched to students by student ID instead of by key columns.
        /// </summary>
        private DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM;

        /// <summary>
        /// 検索対象として使用するデータの列
        /// </summary>
        private List<string> keyNames;

        /// <summary>
        /// 欠席情報のデータテーブル
        /// </summary>
        private DataTable AbsenceDt;

        /// <summary>
        /// 名簿がスキャン結果に記入されているかどうか
        /// </summary>
        private bool existsNameList;
        public WindowExcludeAbsentee(long dataUnitID, NamelistEntity namelistEntity, ScannedDataEntity scannedDataEntity, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            InitializeComponent();
            this.dataUnitID = dataUnitID;
            NamelistDt = namelistEntity.DisplayNamelistDt;
            // Recorded before Window_Loaded removes scanned students, so it tells whether the list
            // was non-empty at the start, not after filtering.
            if (NamelistDt.Rows.Count > 0)
            {
                this.existsNameList = true;
            }
            else
            {
                this.existsNameList = false;
            }
            this.scannedDataEntity = scannedDataEntity;
            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
            this.keyNames = namelistEntity.GetKeyPropertyNameList();
            // 氏名 is appended so grid rows copy the name, but every filter and key string below
            // skips 氏名, so students are matched by the other key columns alone.
            this.keyNames.Add("氏名");
        }

        /// <summary>
        /// ロード処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using (AttendanceDAO dao = new AttendanceDAO(this.scannedDataEntity.GetConnectionString(), BaseDAO.DBType.SQLite))
            {
                // Frameless absence rows stored for this test; later steps compare against this
                // table and the OK handler saves it back.
                this.AbsenceDt = dao.GetFrameLessAbsenceTable(this.dataUnitID);

                if (this.AbsenceDt.Rows.Count > 0)
                {
                    // Must run before scanned students are removed from NamelistDt below, because
                    // it compares against the full list; running it later would also delete the
                    // rows of scanned students.
                    var DeleteRowList = this.getDeleteRowList();

                    if (DeleteRowList.Any())
                    {
                        // Only database rows are deleted here; the list is passed to the DAO,
                        // which enumerates the lazy sequence.
                        dao.DeleteFrameLessAbsenceTable(this.dataUnitID, DeleteRowList);
                    }
                }
            }

            // Clone copies only the schema of AbsenceDt. The added name column carries the student
            // name for display and for btnSearch_Click.
            DataTable tempDataTable = this.AbsenceDt.Clone();
            tempDataTable.Columns.Add("name", typeof(string));

            DataRow[] imageFilesDrs = scannedDataEntity.GetStudentImageFilesListDrs();
            Dictionary<string, string> keyMerge_notTarget = new Dictionary<string, string>();

            //スキャン済の生徒は名簿からデータを除く
            foreach (DataRow imageFileDr in imageFilesDrs)
            {
                // A sheet can match zero or more name-list rows, and each match is removed. Select
                // returns an array, so removing rows from the table inside this loop does not
                // disturb the enumeration.
                foreach(DataRow namelistDr in this.getFilterNameListDrs(imageFileDr, "", out keyMerge_notTarget))
                {
                    this.NamelistDt.Rows.Remove(namelistDr);
                }
            }

            foreach (DataRow namelistDr in NamelistDt.Rows)
            {
                DataRow tempDr = tempDataTable.NewRow();
                tempDr["testID"] = this.dataUnitID;

                string conditionFilter = "";

                //検索対象のデータの列をテーブルに挿入
                foreach (string keyName in keyNames)
                {
                    if (NamelistDt.Columns.Contains(keyName))
                    {
                        // Maps 年, クラス, 番号 and 氏名 to grade, class, number and name.
                        string absenceDtColumnName = getAbsenceDtColumnName(keyName);

                        tempDr[absenceDtColumnName] = namelistDr[keyName];

                        if (keyName != "氏名")
                        {
                            if (conditionFilter.Length > 0)
                            {
                                conditionFilter += " AND ";
                            }

                            // For a student 2, 3, 15 this builds grade = '2' AND class = '3' AND
                            // number = '15'.
                            conditionFilter += absenceDtColumnName + " = '" + namelistDr[keyName]?.ToString() + "'";
                        }
                    }
                }

                //欠席データの一致検索
                DataRow[] drs = this.AbsenceDt.Select(conditionFilter);
                // Reuses the stored flag of the first matching absence row; a student with no
                // stored row starts as not absent.
                if (drs.Length > 0)
                {
                    tempDr["isAbsence"] = drs[0]["isAbsence"];
                }
                else
                {
                    tempDr["isAbsence"] = "False";
                }

                tempDataTable.Rows.Add(tempDr);
            }

            // 除外一括設定ウィンドウのデータグリッドにデータを挿入
            this.dataGrid.DataContext = tempDataTable;

            // Hides key columns according to the scanned data's column list, after the grid is
            // bound.
            this.setDataGridColumnVisible();

            //全員答案が読み込まれている場合もしくは全員が欠席の場合はメッセージを表示
            if (tempDataTable.Rows.Count > 0)
            {
                this.label.Visibility = Visibility.Collapsed;
            }
            else
            {
                // An empty grid means either every listed student was scanned or the name list was
                // empty from the start.
                this.label.Visibility = Visibility.Visible;

                //全員答案が読み込まれている場合
                if (existsNameList)
                {
                    // Only shown when the list had rows at construction, since then every row was
                    // removed as scanned; otherwise the label keeps its default content.
                    this.label.Content = "全員答案が読み取られています。";
                }
            }
        }

        /// <summary>
        /// データグリッドの列の表示・非表示を入力された名簿データの内容に合わせて表示する
        /// </summary>
        private void setDataGridColumnVisible()
        {
            // Column names come from the scanned data entity; each name that is not a key property
            // hides the matching grid column.
            List<string> columnNames = this.scannedDataEntity.GetNumberMarkColumnNames_noRead().ToList();

            foreach (string columnName in columnNames)
            {
                // Key-property columns keep their grid column visible.
                if (keyNames.Contains(columnName))
                {
                    continue;
                }

                switch (columnName)
                {
                    case "年":
                        this.column_grade.Visibility = Visibility.Collapsed;
                        break;
                    case "クラス":
                        this.column_class.Visibility = Visibility.Collapsed;
                        break;
                    case "番号":
                        this.column_number.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 渡された欠席情報のテーブルの列名に対応した名簿データのテーブルの列名に変換
        /// </summary>
        /// <param name="targetStr"></param>
        /// <returns></returns>
        private string getAbsenceDtColumnName(string targetStr)
        {
            // Any other name falls through to the empty string.
            string convertStr = "";

            switch (targetStr)
            {
                case "年":
                    convertStr = "grade";
                    break;
                case "クラス":
                    convertStr = "class";
                    break;
                case "番号":
                    convertStr = "number";
                    break;
                case "氏名":
                    convertStr = "name";
                    break;
                default:
                    break;
            }

            return convertStr;
        }

        /// <summary>
        /// 名簿データから削除されたデータを探し削除用配列として返す
        /// </summary>
        /// <returns></returns>
        private IEnumerable<DataRow> getDeleteRowList()
        {
            // Each name-list row becomes a key string such as 2315 for grade 2, class 3, number
            // 15. Absence rows whose key string is not in this list are returned.
            List<string> gradeClassNumberList = NamelistDt.AsEnumerable().Select(x => this.getCellValueExitsColumn(x, true)).ToList();
            return this.AbsenceDt.AsEnumerable().Where(x => !gradeClassNumberList.Contains(this.getCellValueExitsColumn(x, false)));
        }

        /// <summary>
        /// 氏名以外の検索対象の列の値を連結した文字列を返す。第2引数で名簿データと欠席情報のどちらの列名を使うか指定する
        /// </summary>
        /// <param name="x"></param>
        /// <param name="isNamelistDt"></param>
        private string getCellValueExitsColumn(DataRow x, bool isNamelistDt)
        {
            // Values are joined in keyNames order with no separator, so a name-list row and an
            // absence row for the same student produce equal strings. 氏名 and name are left out on
            // both sides.
            string cellValue = "";
            foreach (string keyName in this.keyNames)
            {
                if (isNamelistDt)
                {
                    if (NamelistDt.Columns.Contains(keyName))
                    {
                        if (keyName != "氏名")
                        {
                            cellValue += x[keyName]?.ToString();
                        }
                    }
                }
                else
                {
                    string absenceDtColumnName = this.getAbsenceDtColumnName(keyName);
                    if (AbsenceDt.Columns.Contains(absenceDtColumnName))
                    {
                        if (absenceDtColumnName != "name")
                        {
                            cellValue += x[absenceDtColumnName]?.ToString();
                        }
                    }
                }
            }
            return cellValue;
        }

        /// <summary>
        /// フィルターを使って名簿データと契約記入情報の候補を絞る 他のデータとの照合をこのメソッド内で行いqueryには名前のフィルターを入力する
        /// </summary>
        /// <param name="imageFileDr"></param>
        /// <param name="query"></param>
        /// <param name="keyMerge"></param>
        private DataRow[] getFilterNameListDrs(DataRow imageFileDr, string query, out Dictionary<string, string> keyMerge)
        {
            // sheetOrderNumber is stored as long and narrowed to int for GetScannedDataCell.
            int orderNumber = (int)imageFileDr.Field<long>("sheetOrderNumber");
            // The incoming query argument is always overwritten. keyMerge is filled only in the
            // key-column branch below.
            query = "";
            keyMerge = new Dictionary<string, string>();
            if ((this.downloadDataEntity_GGLCLSRM != null) && this.downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                // The download row is found by imageFileOrderNumber; its STUDENTID is compared
                // with the name list's NAMELISTID column.
                DataRow downloadDataRow = this.downloadDataEntity_GGLCLSRM.DownloadDataTable.AsEnumerable().Where(r => r.Field<long>("imageFileOrderNumber") == imageFileDr.Field<long>("imageFileOrderNumber")).FirstOrDefault();
                if (downloadDataRow == null)
                {
                    // With no download row, the filter looks for an empty NAMELISTID.
                    query = "NAMELISTID = ''";
                }
                else
                {
                    query = "NAMELISTID = '" + downloadDataRow.Field<string>("STUDENTID") + "'";
                }
            }
            else
            {
                //フィルターの作成
                foreach (string keyName in this.keyNames)
                {
                    if (NamelistDt.Columns.Contains(keyName))
                    {
                        if (keyName != "氏名")
                        {
                            DataRow drToReferFromScandata = this.scannedDataEntity.GetScannedDataCell(orderNumber, keyName);
                            if (query.Length > 0)
                            {
                                query += " AND ";
                            }
                            // Single quotes are stripped from the scanned value before it goes
                            // into the filter, e.g. 年 = '2' AND クラス = '3'; keyMerge keeps the
                            // unstripped value.
                            query += keyName + " = '" + drToReferFromScandata["cellValue"].ToString().Replace("'", "") + "'";
                            keyMerge.Add(keyName, drToReferFromScandata["cellValue"].ToString());
                        }
                    }
                }
            }

            // Rows matching every scanned key value are returned; no match gives an empty array.
            return NamelistDt.Select(query);
        }

        /// <summary>
        /// OKボタンのクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Copy of the grid's current rows, including any isAbsence values the user changed.
            DataTable sortedTable = ((DataView)dataGrid.ItemsSource).ToTable();

            //欠席情報データテーブルに名簿データから検索した一致データの欠席情報を挿入 一致データがない場合は除外対象としてfalseを入力
            foreach (DataRow namelistDr in NamelistDt.Rows)
            {
                // NamelistDt no longer holds scanned students here, so only students shown in the
                // grid have absence rows updated or added.
                string conditionFilter = "";

                //検索対象のデータの列をフィルターに挿入
                foreach (string keyName in this.keyNames)
                {
                    if (NamelistDt.Columns.Contains(keyName))
                    {
                        string absenceDtColumnName = getAbsenceDtColumnName(keyName);

                        if (keyName != "氏名")
                        {
                            if (conditionFilter.Length > 0)
                            {
                                conditionFilter += " AND ";
                            }

                            conditionFilter += absenceDtColumnName + " = '" + namelistDr[keyName]?.ToString() + "'";
                        }
                    }
                }

                DataRow[] drs = this.AbsenceDt.Select(conditionFilter);
                if (drs.Length > 0)
                {
                    // The same filter works on the grid copy because it carries the absence column
                    // names grade, class and number.
                    DataRow[] drsFromSortedTable = sortedTable.Select(conditionFilter);

                    if (drsFromSortedTable.Length > 0)
                    {
                        drs[0]["isAbsence"] = drsFromSortedTable[0]["isAbsence"];
                    }
                    else
                    {
                        // A student missing from the grid copy is saved as not absent.
                        drs[0]["isAbsence"] = "False";
                    }
                }
                else
                {
                    conditionFilter = "";

                    // No stored row exists for this student, so a new absence row is built from
                    // the name-list values.
                    DataRow tempDr = AbsenceDt.NewRow();
                    tempDr["testID"] = this.dataUnitID;

                    //検索対象のデータの列をフィルターに挿入
                    foreach (string keyName in this.keyNames)
                    {
                        string absenceDtColumnName = getAbsenceDtColumnName(keyName);

                        if (NamelistDt.Columns.Contains(keyName))
                        {
                            if (keyName != "氏名")
                            {
                                tempDr[absenceDtColumnName] = namelistDr[keyName];

                                if (conditionFilter.Length > 0)
                                {
                                    conditionFilter += " AND ";
                                }

                                conditionFilter += absenceDtColumnName + " = '" + namelistDr[keyName]?.ToString() + "'";
                            }
                        }
                        else
                        {
                            if (keyName != "氏名")
                            {
                                // Key columns the name list lacks are written as empty strings, so
                                // the new row still has a value for them.
                                tempDr[absenceDtColumnName] = "";
                            }
                        }
                    }

                    DataRow[] drsFromSortedTable = sortedTable.Select(conditionFilter);

                    if (drsFromSortedTable.Length > 0)
                    {
                        tempDr["isAbsence"] = drsFromSortedTable[0]["isAbsence"];
                    }
                    else
                    {
                        tempDr["isAbsence"] = "False";
                    }

                    // Every column still DBNull after filling is set to the empty string before
                    // the row is added.
                    foreach(DataColumn column in AbsenceDt.Columns)
                    {
                        if (tempDr[column.ColumnName] is DBNull)
                        {
                            tempDr[column.ColumnName] = "";
                        }
                    }

                    AbsenceDt.Rows.Add(tempDr);
                }
            }

            using (AttendanceDAO dao = new AttendanceDAO(this.scannedDataEntity.GetConnectionString(), BaseDAO.DBType.SQLite))
            {
                // The whole AbsenceDt, with updated and newly added rows, is passed to the DAO in
                // one call.
                dao.ExecuteScalarAbsence(this.AbsenceDt);
            }

            // Setting DialogResult on a window opened with ShowDialog closes it and returns true
            // to the caller.
            DialogResult = true;
        }

        /// <summary>
        /// キャンセルボタンのクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Returns false to the caller; the absence table is not saved on this path.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// 検索ボタンのクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            string searchPattern = this.tbxSearch.Text.ToString();

            // An empty search box does nothing.
            if (searchPattern == "")
            {
                return;
            }

            //SelectedIndex -1 は未選択
            int dataGridSelectedIndex = this.dataGrid.SelectedIndex;

            //名前の列でテーブルを並び替え
            //並び替えてdataGrid.DataContextに代入してもdataGrid.SelectedItem[column.ColumnName]のものとは別物になっているので、こちらのテーブルでcolumn.ColumnNameを探しインデックス取得する必要がある
            DataTable sortedTable = ((DataView)this.dataGrid.ItemsSource).ToTable();

            //名前の格納されているcolumn.ColumnNameを探し行の一致検索する
            //※名前だけでなく列を増やした場合はここに追加する
            var getIndexList = sortedTable.AsEnumerable().Where(x => x["name"].ToString().Contains(searchPattern)).Select(x => sortedTable.Rows.IndexOf(x));

            //配列が空でない場合
            if (getIndexList.Any())
            {
                //一致した最後の行が選択中の行以前の場合は先頭から探し直す
                if (getIndexList.Last() <= dataGridSelectedIndex)
                {
                    // With matches at 2, 5 and 9 and row 9 selected, the search wraps to -1 and
                    // selects row 2; with row 5 selected, it selects row 9.
                    dataGridSelectedIndex = -1;
                }

                foreach (int dataIndex in getIndexList)
                {
                    if (dataIndex > dataGridSelectedIndex)
                    {
                        this.dataGrid.Focus();
                        // Puts the current cell in column index 4 of the matched row and selects
                        // that row.
                        DataGridCellInfo dataGridCellInfo = new DataGridCellInfo(this.dataGrid.Items[dataIndex], this.dataGrid.Columns[4]);
                        this.dataGrid.CurrentCell = dataGridCellInfo;
                        this.dataGrid.SelectedIndex = dataIndex;
                        break;
                    }
                }
            }
            else
            {
                // Uses the application display name from the config as the message box caption.
                MessageBox.Show(this, "検索対象が見つかりません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
    }
}
