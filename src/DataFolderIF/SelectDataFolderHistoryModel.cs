/*
 * Keeps the list of previously chosen data save folders in SaveDirectoryHistory.config under the
 * user config directory and shows it in a grid. The static SetHistoryConfigFile records a folder,
 * updating an existing entry or appending one and dropping the oldest past twenty. The static
 * GetRootSaveDirectoryMemo reads an entry's memo, and both work on the file alone. An instance
 * loads the file into HistoryDt newest first, sizes the grid columns when the window loads, and on
 * delete removes the selected folders from both the file and HistoryDt. The file is always written
 * with its schema so that RegisteredDate reads back as DateTime.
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
    public class SelectDataFolderHistoryModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private DataTable historyDt;
        private DataGrid datagrid;

        /// <summary>
        /// 保存先フォルダ履歴一覧用のDataTable
        /// </summary>
        public DataTable HistoryDt
        {
            get { return historyDt; }

            // The private setter raises PropertyChanged so a binding to HistoryDt picks up the new
            // table.
            private set
            {
                historyDt = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("HistoryDt"));
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="datagrid">datagrid</param>
        public SelectDataFolderHistoryModel(DataGrid datagrid)
        {
            this.datagrid = datagrid;
            // Loads the history once; only the constructor calls CreateHistoryDt, so later writes
            // by SetHistoryConfigFile do not reach this table.
            this.HistoryDt = CreateHistoryDt();
        }

        /// <summary>
        /// 履歴リストを作成
        /// </summary>
        /// <returns>履歴リスト</returns>
        private DataTable CreateHistoryDt()
        {
            // Display table with text columns; the file's RegisteredDate, FolderPath and Memo are
            // copied into them in that order.
            DataTable dt = new DataTable();
            dt.Columns.Add("登録日時", typeof(string));
            dt.Columns.Add("データ保存先", typeof(string));
            dt.Columns.Add("メモ", typeof(string));
            string historyFilePath = Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "SaveDirectoryHistory.config");

            // 履歴データファイルが存在しない場合は空の履歴データを返す
            if (historyFilePath != null && File.Exists(historyFilePath))
            {
                DataTable xmlDt = new DataTable();

                // Relies on the schema written by WriteXml, which restores RegisteredDate as
                // DateTime so the cast below succeeds.
                xmlDt.ReadXml(historyFilePath);

                DataTable sortedDt;

                using (DataView dv = new DataView(xmlDt))
                {
                    //登録日時で降順ソート
                    dv.Sort = "[RegisteredDate] DESC";
                    sortedDt = dv.ToTable();
                }

                foreach (DataRow xmlDr in sortedDt.Rows)
                {
                    DataRow dr = dt.NewRow();

                    // The date is stored as text in a fixed year/month/day, 24-hour format.
                    dr["登録日時"] = ((DateTime)xmlDr["RegisteredDate"]).ToString("yyyy/MM/dd HH:mm:ss");
                    dr["データ保存先"] = xmlDr["FolderPath"];
                    dr["メモ"] = xmlDr["Memo"];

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
            // Assumes the grid already has at least three columns, generated from HistoryDt, which
            // is why it runs from Window_Loaded; fewer columns would throw. All three columns are
            // read-only, so the grid only serves for selection.
            datagrid.Columns[0].Width = 118;
            datagrid.Columns[1].Width = 214;
            datagrid.Columns[2].Width = 214;
            datagrid.Columns[0].IsReadOnly = true;
            datagrid.Columns[1].IsReadOnly = true;
            datagrid.Columns[2].IsReadOnly = true;
        }

        /// <summary>
        /// 選択履歴を削除
        /// </summary>
        /// <param name="datagrid">データグリッド</param>
        private void DeleteSelectedHistory(DataGrid datagrid)
        {
            
            // Selected folder paths are taken from the grid before anything changes. An empty
            // selection still rewrites the file, unchanged.
            List<string> selectedData = GetSelectedHistory();

            //historyデータの削除
            DataTable xmlDataTable = new DataTable("History");
            string historyConfigPath = Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "SaveDirectoryHistory.config");
            // Without a history file nothing is deleted, not even from the displayed table.
            if (!File.Exists(historyConfigPath))
            {
                return;
            }
            xmlDataTable.ReadXml(historyConfigPath);
            // Walks backwards so that a row leaving the collection does not shift rows still to be
            // visited. Column 1 is FolderPath in the file.
            for (int i = xmlDataTable.Rows.Count - 1; -1 < i; i--)
            {
                DataRow dr = xmlDataTable.Rows[i];

                if (selectedData.Contains(dr[1] as string))
                {
                    dr.Delete();
                }
            }

            // Written with schema to keep the file readable by CreateHistoryDt and
            // SetHistoryConfigFile.
            xmlDataTable.WriteXml(historyConfigPath, XmlWriteMode.WriteSchema);

            //データソースの修正
            for (int i = this.historyDt.Rows.Count - 1; -1 < i; i--)
            {
                // Column 1 here is データ保存先, the same path text, so rows with a selected path are
                // dropped from the grid as well.
                DataRow dr = this.historyDt.Rows[i];

                if (selectedData.Contains(dr[1] as string))
                {
                    dr.Delete();
                } 
            }

            // Raised by hand because the rows were changed in place and the setter was not called.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("HistoryDt"));
            }
        }

        /// <summary>
        /// 選択データを取得
        /// </summary>
        /// <returns>選択データ</returns>
        public List<string> GetSelectedHistory()
        {
            // Reads column 1, the データ保存先 path, from each selected row view.
            List<string> selectedDataFolderPath = new List<string>();
            foreach (DataRowView item in this.datagrid.SelectedItems)
            {
                selectedDataFolderPath.Add(item[1].ToString());
            }

            return selectedDataFolderPath;
        }

        /// <summary>
        /// 保存先履歴のファイルを更新
        /// </summary>
        /// <param name="dataFolderPath">データフォルダパス</param>
        /// <param name="dataFolderMemo">データフォルダメモ</param>
        public static void SetHistoryConfigFile(string dataFolderPath,string dataFolderMemo)
        {
            // The stored path is the parent of dataFolderPath; for example, C:\Data\Test1 is saved
            // as C:\Data.
            string configFilePath = Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "SaveDirectoryHistory.config");
            DataTable historyDt = new DataTable("History");

            //Configファイルが存在する場合はconfigファイル値確保
            if (File.Exists(configFilePath))
            {
                // 既存の履歴を読み込み
                historyDt.ReadXml(configFilePath);

                // Matches on the text of the stored FolderPath against that parent path, and only
                // the first match is updated.
                DataRow[] matchingForlderDrArray = historyDt.AsEnumerable().Where(x => x["FolderPath"].ToString() == Path.GetDirectoryName(dataFolderPath)).ToArray();

                // 同じフォルダパスが存在していた場合→ 日時、Memoを上書き
                // Memoに変更がない場合、日時のみの変更、ファイルの書き換え
                // Memoに変更がある場合、日時とMemoの変更、ファイルの書き換え
                // 存在しない場合→ 新規追加、20件より多い場合は古いデータから削除
                if (matchingForlderDrArray.Any())
                {
                    // Refreshing the date moves this entry to the top of the newest-first list and
                    // takes it out of the oldest-first removal.
                    matchingForlderDrArray[0]["RegisteredDate"] = DateTime.Now;
                    matchingForlderDrArray[0]["FolderPath"] = Path.GetDirectoryName(dataFolderPath);
                    matchingForlderDrArray[0]["Memo"] = dataFolderMemo;
                }
                else
                {
                    //既に20件以上ある場合は古いデータから削除
                    if (historyDt.Rows.Count >= 20)
                    {
                        //登録日時が最も古いものを検索し削除
                        DataRow[] removeDrArray = historyDt.Select("RegisteredDate = MIN(RegisteredDate)");
                        historyDt.Rows.Remove(removeDrArray[0]);
                    }
                    //最下部に新規履歴を追加
                    DataRow newRow = historyDt.NewRow();
                    // Columns are set by position, relying on the RegisteredDate, FolderPath, Memo
                    // order read from the file.
                    newRow[0] = DateTime.Now;
                    newRow[1] = Path.GetDirectoryName(dataFolderPath);
                    newRow[2] = dataFolderMemo;
                    historyDt.Rows.Add(newRow);
                }
            }
            else
            {
                //Configファイルが存在しない場合
                //itemのカラム情報追加
                historyDt.Columns.Add("RegisteredDate", typeof(DateTime));
                historyDt.Columns.Add("FolderPath", typeof(string));
                historyDt.Columns.Add("Memo", typeof(string));

                //先頭行に現在のパスを追加
                DataRow newRow = historyDt.NewRow();
                newRow[0] = DateTime.Now;
                newRow[1] = Path.GetDirectoryName(dataFolderPath);
                newRow[2] = dataFolderMemo;
                historyDt.Rows.Add(newRow);
            }

            // DataTableをファイルに出力
            historyDt.WriteXml(configFilePath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        ///ルート保存先フォルダのメモを取得
        /// </summary>
        /// <returns>ルート保存先フォルダのメモ</returns>
        public static string GetRootSaveDirectoryMemo(string dataFolderPath)
        {
            // Looks up the memo for dataFolderPath itself, compared as a full path rather than as
            // its parent. An unknown folder or a missing file gives an empty string.
            string configFilePath = Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "SaveDirectoryHistory.config");
            if (File.Exists(configFilePath))
            {
                DataTable historyDt = new DataTable("History");
                historyDt.ReadXml(configFilePath);
                DataRow[] matchingForlderDrArray = historyDt.AsEnumerable().Where(x => x["FolderPath"].ToString() == Path.GetFullPath(dataFolderPath)).ToArray();
                if (matchingForlderDrArray.Any())
                {
                    return matchingForlderDrArray[0]["Memo"].ToString();
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// ウインドウのロード時に実行する処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs at load, once the grid's columns exist.
            SetDatagridColumnProperties(this.datagrid);
        }

        /// <summary>
        /// 削除ボタンクリック時
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        public void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedHistory(this.datagrid);
        }
    }
}
