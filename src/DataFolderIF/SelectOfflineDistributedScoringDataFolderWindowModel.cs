/*
 * Manages the list of imported offline distributed scoring data. The list is a settings file,
 * offlineDistributedScoring.sssetting, in an オフライン分散採点データ folder; it holds a registration date,
 * test name, scorer and folder name for each entry, and each entry's data sits in a subfolder
 * beside the file. An instance works under the root path given to its constructor: it loads the
 * list into OfflineDistributedScoringDt newest first, and on delete removes the selected entries
 * from the file, the table and the disk. The static methods that create the file and append to it
 * resolve the folder from user config instead, preferring AdminRootSaveDirectoryPath over
 * RootSaveDirectoryPath. Window_Loaded prepares the grid, folder and file before the list is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Core;

namespace DataFolderIF
{
    public class SelectOfflineDistributedScoringDataFolderWindowModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private DataTable offlineDistributedScoringDt;

        /// <summary>
        /// オフライン分散採点データ一覧用のDataTable
        /// </summary>
        public DataTable OfflineDistributedScoringDt
        {
            get { return offlineDistributedScoringDt; }

            // The private setter raises PropertyChanged so the grid's binding picks up each
            // rebuilt table.
            private set
            {
                offlineDistributedScoringDt = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("OfflineDistributedScoringDt"));
                }
            }
        }

        /// <summary>
        /// オフライン分散採点データ一覧ファイル名
        /// </summary>
        private const string OFFLINE_DISTRIBUTED_SCORING_FILE_NAME = "offlineDistributedScoring.sssetting";

        /// <summary>
        /// 登録日時
        /// </summary>
        private const string SSSETTING_REGISTERED_DATE = "RegisteredDate";
        /// <summary>
        /// テスト名
        /// </summary>
        private const string SSSETTING_TEST_NAME = "TestName";
        /// <summary>
        /// 採点者
        /// </summary>
        private const string SSSETTING_SCORER = "Scorer";
        /// <summary>
        /// フォルダ名
        /// </summary>
        private const string SSSETTING_FOLDER_NAME = "FolderName";

        /// <summary>
        /// Root taken from the constructor. The instance methods build the data folder and list
        /// file paths under it, while the static methods use the user-config root.
        /// </summary>
        private string rootSaveDirectoryPath;
        private DataGrid dataGrid;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dataGrid">dataGrid</param>
        /// <param name="rootSaveDirectoryPath">rootSaveDirectoryPath</param>
        public SelectOfflineDistributedScoringDataFolderWindowModel(DataGrid dataGrid, string rootSaveDirectoryPath)
        {
            this.dataGrid = dataGrid;
            this.rootSaveDirectoryPath = rootSaveDirectoryPath;
            // Built before Window_Loaded has created the folder or the file, so this first list
            // may be empty; UpdateDataGrid rebuilds it.
            this.OfflineDistributedScoringDt = this.CreateOfflineDistributedScoringDt();
        }

        /// <summary>
        /// オフライン分散採点ファイル情報リストを作成
        /// </summary>
        /// <returns>オフライン分散採点データ一覧</returns>
        private DataTable CreateOfflineDistributedScoringDt()
        {
            // The columns mirror the file's four fields in the same order, so column 3 holds the
            // folder name both here and in the file.
            DataTable dt = new DataTable();
            dt.Columns.Add("取り込んだ日時", typeof(string));
            dt.Columns.Add("テスト名", typeof(string));
            dt.Columns.Add("採点者", typeof(string));
            dt.Columns.Add("フォルダ名", typeof(string));
            string offlineDistributedScoringFilePath = Path.Combine(Path.Combine(this.rootSaveDirectoryPath, "オフライン分散採点データ"), OFFLINE_DISTRIBUTED_SCORING_FILE_NAME);

            // 一覧ファイルが存在しない場合は空のデータを返す
            if (offlineDistributedScoringFilePath != null && File.Exists(offlineDistributedScoringFilePath))
            {
                DataTable xmlDt = new DataTable();
                // Reads the schema stored with the file, so RegisteredDate comes back as DateTime
                // for the cast below.
                xmlDt.ReadXml(offlineDistributedScoringFilePath);

                DataTable sortedDt;

                using (DataView dv = new DataView(xmlDt))
                {
                    //登録日時で降順ソート
                    dv.Sort = "[" + SSSETTING_REGISTERED_DATE + "] DESC";
                    sortedDt = dv.ToTable();
                }

                foreach (DataRow xmlDr in sortedDt.Rows)
                {
                    DataRow dr = dt.NewRow();

                    dr["取り込んだ日時"] = ((DateTime)xmlDr[SSSETTING_REGISTERED_DATE]).ToString("yyyy/MM/dd HH:mm:ss");
                    dr["テスト名"] = xmlDr[SSSETTING_TEST_NAME];
                    dr["採点者"] = xmlDr[SSSETTING_SCORER];
                    dr["フォルダ名"] = xmlDr[SSSETTING_FOLDER_NAME];

                    dt.Rows.Add(dr);
                }
            }

            return dt;
        }

        /// <summary>
        /// データグリッドの設定
        /// </summary>
        /// <param name="datagrid">データグリッド</param>
        private void SetDatagridColumnProperties(DataGrid datagrid)
        {
            // Needs at least three generated columns. The fourth, the folder name, is hidden when
            // present, but GetSelectedOfflineDistributedScoring still reads it from the row view.
            datagrid.Columns[0].Width = 134;
            datagrid.Columns[1].Width = 274;
            datagrid.Columns[2].Width = 144;
            datagrid.Columns[0].IsReadOnly = true;
            datagrid.Columns[1].IsReadOnly = true;
            datagrid.Columns[2].IsReadOnly = true;
            if (datagrid.Columns.Count > 3)
            {
                datagrid.Columns[3].Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// 選択オフライン分散採点データを削除
        /// </summary>
        /// <param name="datagrid">データグリッド</param>
        private void DeleteSelectedOfflineDistributedScoring(DataGrid datagrid)
        {

            // Entries are matched by folder name, taken from column 3 of each selected row.
            List<string> selectedData = GetSelectedOfflineDistributedScoring();

            // 一覧ファイルから削除
            DataTable xmlDataTable = new DataTable("OfflineDistributedScoring");
            string offlineDistributedScoringFolderPath = Path.Combine(this.rootSaveDirectoryPath, "オフライン分散採点データ");
            string offlineDistributedScoringFilePath = Path.Combine(offlineDistributedScoringFolderPath, OFFLINE_DISTRIBUTED_SCORING_FILE_NAME);
            // The list file is read from under the constructor's root, and ReadXml throws if the
            // file is missing.
            xmlDataTable.ReadXml(offlineDistributedScoringFilePath);
            // Reverse order keeps unvisited indexes valid if deleted rows leave the collection.
            // Column 3 is FolderName.
            for (int i = xmlDataTable.Rows.Count - 1; -1 < i; i--)
            {
                DataRow dr = xmlDataTable.Rows[i];

                if (selectedData.Contains(dr[3] as string))
                {
                    dr.Delete();
                }
            }

            // Rewritten with schema so later reads keep the column types.
            xmlDataTable.WriteXml(offlineDistributedScoringFilePath, XmlWriteMode.WriteSchema);


            // DataGridのデータソースの情報を修正
            for (int i = this.OfflineDistributedScoringDt.Rows.Count - 1; -1 < i; i--)
            {
                // Same match on column 3, フォルダ名, to drop the rows shown in the grid.
                DataRow dr = this.OfflineDistributedScoringDt.Rows[i];

                if (selectedData.Contains(dr[3] as string))
                {
                    dr.Delete();
                }
            }

            // オフライン分散採点フォルダを削除
            foreach (var fileName in selectedData)
            {
                // Each entry's data lives in a subfolder named by its folder name.
                string targetFolderPath = Path.Combine(offlineDistributedScoringFolderPath, fileName);

                // An empty name is skipped, because Path.Combine would then return the
                // オフライン分散採点データ folder itself, and deleting that would remove every entry.
                if (!string.IsNullOrEmpty(fileName) && Directory.Exists(targetFolderPath))
                {
                    // Read-only attributes are cleared first, since a recursive Directory.Delete
                    // fails on read-only entries.
                    Core.FileControler.RemoveAttribute_Readonly(targetFolderPath);
                    Directory.Delete(targetFolderPath, true);
                }
            }

            // Raised by hand because rows were changed in place and the setter was not called.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("OfflineDistributedScoringDt"));
            }
        }

        /// <summary>
        /// 選択オフライン分散採点データを取得
        /// </summary>
        /// <returns>選択オフライン分散採点データ</returns>
        public List<string> GetSelectedOfflineDistributedScoring()
        {
            // Collects column 3, the folder name, from each selected row view; an empty selection
            // gives an empty list.
            List<string> selectedDataFolderName = new List<string>();
            foreach (DataRowView item in this.dataGrid.SelectedItems)
            {
                selectedDataFolderName.Add(item[3].ToString());
            }

            return selectedDataFolderName;
        }

        /// <summary>
        /// オフライン分散採点データ一覧ファイルを作成
        /// </summary>
        public static void CreateOfflineDistributedScoringXmlFile()
        {
            // オフライン分散採点データ一覧ファイルの保存先
            string offlineDistributedScoringFilePath = Path.Combine(GetOfflineDistributedScoringFolderPath(), OFFLINE_DISTRIBUTED_SCORING_FILE_NAME);

            // Creates an empty list file, schema only, just when none exists, so existing entries
            // are never overwritten. The folder must already exist for the write to succeed.
            if (!File.Exists(offlineDistributedScoringFilePath))
            {
                DataTable offlineDistributedScoringDt = new DataTable("OfflineDistributedScoring");
                AddColumnOfflineDistributedScoring(offlineDistributedScoringDt);
                offlineDistributedScoringDt.WriteXml(offlineDistributedScoringFilePath, XmlWriteMode.WriteSchema);
            }
        }

        /// <summary>
        /// オフライン分散採点データ一覧ファイルに登録
        /// </summary>
        /// <param name="registeredDate">登録日時</param>
        /// <param name="testName">テスト名</param>
        /// <param name="scorer">採点者</param>
        /// <param name="folderName">フォルダ名</param>
        public static void SetOfflineDistributedScoringXmlFile(DateTime? registeredDate, string testName, string scorer, string folderName)
        {
            // オフライン分散採点データ一覧ファイルの保存先
            string offlineDistributedScoringFilePath = Path.Combine(GetOfflineDistributedScoringFolderPath(), OFFLINE_DISTRIBUTED_SCORING_FILE_NAME);

            // Appends one entry, with no duplicate check and no limit on the count.
            DataTable offlineDistributedScoringDt = new DataTable("OfflineDistributedScoring");

            //Fileが存在しないか、columnが0の場合 → 新規
            if (!File.Exists(offlineDistributedScoringFilePath))
            {
                // 新規作成
                AddColumnOfflineDistributedScoring(offlineDistributedScoringDt);
            }
            else
            {
                offlineDistributedScoringDt.ReadXml(offlineDistributedScoringFilePath);

                // A file that yields no columns gets the four columns before the row is added.
                if (offlineDistributedScoringDt.Columns.Count == 0)
                {
                    AddColumnOfflineDistributedScoring(offlineDistributedScoringDt);
                }
            }

            //最下部に新規データを追加
            DataRow newRow = offlineDistributedScoringDt.NewRow();
            // Nulls become defaults: no date means the current time, and missing text becomes an
            // empty string. An entry with an empty folder name is later skipped when folders are
            // deleted.
            newRow[SSSETTING_REGISTERED_DATE] = registeredDate ?? DateTime.Now;
            newRow[SSSETTING_TEST_NAME] = testName ?? string.Empty;
            newRow[SSSETTING_SCORER] = scorer ?? string.Empty;
            newRow[SSSETTING_FOLDER_NAME] = folderName ?? string.Empty;
            offlineDistributedScoringDt.Rows.Add(newRow);

            // DataTableをファイルに出力
            offlineDistributedScoringDt.WriteXml(offlineDistributedScoringFilePath, XmlWriteMode.WriteSchema);
        }


        /// <summary>
        /// オフライン分散採点データ一覧ファイルの格納されたフォルダパスを取得
        /// </summary>
        /// <returns>オフライン分散採点データ一覧ファイルの格納されたフォルダパス</returns>
        private static string GetOfflineDistributedScoringFolderPath()
        {
            // Prefers AdminRootSaveDirectoryPath when it is set; otherwise it uses
            // RootSaveDirectoryPath, and if that is empty the result is just the relative folder
            // name.
            if (!string.IsNullOrEmpty(ConfigControler.GetUserConfigValue("AdminRootSaveDirectoryPath", "")))
            {
                return Path.Combine(ConfigControler.GetUserConfigValue("AdminRootSaveDirectoryPath", ""), "オフライン分散採点データ");
            }
            else
            {
                return Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "オフライン分散採点データ");
            }
        }

        /// <summary>
        /// オフライン分散採点データ一覧ファイルにカラム情報を追加する
        /// （登録日時、テスト名、採点者、フォルダ名）
        /// </summary>
        private static void AddColumnOfflineDistributedScoring(DataTable xmlDt)
        {
            // Column order matters, because deletion reads FolderName by position 3.
            xmlDt.Columns.Add(SSSETTING_REGISTERED_DATE, typeof(DateTime));
            xmlDt.Columns.Add(SSSETTING_TEST_NAME, typeof(string));
            xmlDt.Columns.Add(SSSETTING_SCORER, typeof(string));
            xmlDt.Columns.Add(SSSETTING_FOLDER_NAME, typeof(string));
        }

        /// <summary>
        /// データグリッドの内容を更新する。
        /// </summary>
        public void UpdateDataGrid()
        {
            //データグリッドの内容更新
            this.OfflineDistributedScoringDt = this.CreateOfflineDistributedScoringDt();
            //列幅等の設定更新
            SetDatagridColumnProperties(this.dataGrid);
            //候補がある場合は最上項目を選択項目に
            if (this.dataGrid.Items.Count > 0)
            {
                // Selects and scrolls to the top row, the latest import, and gives the grid focus.
                this.dataGrid.SelectedIndex = 0;
                this.dataGrid.ScrollIntoView(this.dataGrid.SelectedItem);
                this.dataGrid.Focus();
            }
        }

        /// <summary>
        /// ウインドウのロード時に実行する処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters: sizing needs the generated columns, and the list file can only be
            // written once its folder exists. The folder is made under the constructor's root,
            // while the file goes under the user-config root.
            SetDatagridColumnProperties(this.dataGrid);
            //オフライン分散採点データ用のフォルダを作成
            CreateOfflineDistributedScoringDirectory();
            CreateOfflineDistributedScoringXmlFile();
        }

        /// <summary>
        /// 削除ボタンクリック時
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        public void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedOfflineDistributedScoring(this.dataGrid);
        }

        /// <summary>
        /// オフライン分散採点用データフォルダを作成する
        /// </summary>
        private void CreateOfflineDistributedScoringDirectory()
        {
            string rootSaveDirectoryPath = this.rootSaveDirectoryPath;
            rootSaveDirectoryPath = Path.Combine(rootSaveDirectoryPath, "オフライン分散採点データ");

            // The folder is only created when missing; existing contents are left alone.
            if (!Directory.Exists(rootSaveDirectoryPath))
            {
                try
                {
                    Directory.CreateDirectory(rootSaveDirectoryPath);
                }
                catch (Exception ex)
                {
                    // The log goes to a Log folder under the target if that folder exists,
                    // otherwise under the desktop; since creation has just failed, the desktop is
                    // the usual case. The exception is not rethrown, so loading continues.
                    string logPath = rootSaveDirectoryPath;

                    if (logPath == null || !Directory.Exists(logPath))
                    {
                        logPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    OutputException.OutputExceptionFile(ex, Path.Combine(logPath, "Log"), true);
                }
            }
        }
    }
}
