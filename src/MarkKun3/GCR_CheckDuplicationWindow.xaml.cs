/*
 * Displays the scanned sheets that share a student number, one tab per duplicate group, and saves
 * edits made to the scan database. On load, the duplicate groups are read once. The position of
 * each group in `duplicationDict`'s key order becomes its tab index, its `keyList` index and its
 * `tabItemDict` key, so all three stay aligned. Only the selected tab holds image controls.
 * Switching tabs rebuilds the newly selected tab from the current group rows and empties every
 * other tab. `isExistTabItem` is called back by the child controls to drop a sheet from the
 * selected group, but never its last sheet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace MarkKun3
{
    /// <summary>
    /// GCR_CheckDuplicationWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class GCR_CheckDuplicationWindow : Window
    {
        /// <summary>
        /// Source of the duplicate groups and of the student names used as tab headers.
        /// </summary>
        private Definition.DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM;

        /// <summary>
        /// Scan data shared by every child control created for the tabs. The save buttons persist
        /// it with `UpdateDataBase`.
        /// </summary>
        Definition.ScannedDataEntityUseDataUnit scannedDataEntity;

        /// <summary>
        /// スキャン読込DBの接続文字列
        /// </summary>
        private string connStringScannedData;

        private string currentSaveDirectoryPath;//プログラムのデスクトップ上に生成するフォルダパス（＋spfc＋dataunitid）
        /// <summary>
        /// 選択したタブに登録されている様式ファイル画像タブのリストとTabControlのIndexを紐づけている
        /// </summary>
        private Dictionary<int, List<long>> tabItemDict;
        /// <summary>
        /// TabControlのIndexから、判定に使用するstudent_idを取得するのに使用
        /// </summary>
        private List<String> keyList;
        /// <summary>
        /// TabControlのIndexとgroup化された学籍番号情報
        /// </summary>
        private Dictionary<string, List<DataRow>> duplicationDict;
        /// <summary>
        /// Stays false while `Window_Loaded` adds tabs. Setting the first tab's `IsSelected` during
        /// that loop therefore does not trigger a rebuild in `TabDublicate_SelectionChanged`.
        /// </summary>
        private bool isLoaded;

        public GCR_CheckDuplicationWindow(Definition.DownloadDataEntity_GGLCLSRM _downloadDataEntity_GGLCLSRM, long dataunitID, Definition.DataunitEntity dataunitEntity, string _connStringScannedData, string _currentSaveDirectoryPath)
        {
            InitializeComponent();
            downloadDataEntity_GGLCLSRM = _downloadDataEntity_GGLCLSRM;
            connStringScannedData = _connStringScannedData;
            currentSaveDirectoryPath = _currentSaveDirectoryPath;
            // The scan entity is opened on the SQLite database for the given data unit before any
            // tab exists, because every child control receives it.
            scannedDataEntity = Definition.ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, dataunitID, Core.BaseDAO.DBType.SQLite, true, false, false);
        }

        /// <summary>
        /// 起動時、学籍Noがかぶったデータをタブコントロールつきでタブ形式で生成する。
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each entry maps a key to the rows of one duplicate group, and each row carries
            // `StudentId` and `ImageFileOrderNumber`.
            duplicationDict = downloadDataEntity_GGLCLSRM.getDuplicationStudentSubmission();

            tabItemDict = new Dictionary<int, List<long>>();
            keyList = new List<string>();

            // 重複しているデータ分のタブコントロールが生成される。
            int i = 0;
            foreach (string key in duplicationDict.Keys)
            {
                List<DataRow> groupList = duplicationDict[key];
                // The header shows the name looked up from the first row's `StudentId`, since all
                // rows in a group share that student.
                string shimei = downloadDataEntity_GGLCLSRM.getShimei_FromStudentID(groupList[0].Field<string>("StudentId"));
                var list = new List<long>();
                // The list starts empty and is filled only when the tab's content is built in
                // `setTabStacPanel`.
                tabItemDict.Add(i, list);
                setTabItems(groupList, i, shimei);
                keyList.Add(key);
                i++;
            }
            isLoaded = true;
        }

        private void setTabItems(List<DataRow> drList, int tabIndex, string tabHeaderText)
        {
            TabItem tmpTabItem = new TabItem();
            tmpTabItem.Header = tabHeaderText;

            // Only the first tab gets its images now. Other tabs get only a header until they are
            // selected.
            if (tabIndex == 0)
            {
                setTabStacPanel(drList, tabIndex, tmpTabItem);
            }

            if (tabIndex == 0)
            {
                tmpTabItem.IsSelected = true;
            }
            TabDublicate.Items.Add(tmpTabItem);
        }

        private void setTabStacPanel(List<DataRow> drList, int tabIndex, TabItem tmpTabItem)
        {
            ScrollViewer sv = new ScrollViewer();
            sv.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
            sv.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
            StackPanel tmpStackPanel = new StackPanel();
            tmpStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;

            // Sheet numbers are recorded per tab index so that `isExistTabItem` can tell how many
            // sheets the selected tab still shows.
            tabItemDict[tabIndex].Clear();
            foreach (DataRow row in drList)
            {
                // Each row gets one child control, given the shared scan entity, its sheet number,
                // the save folder and this window for the `isExistTabItem` callback.
                ucTabControl_DuplicateStudent uc = new ucTabControl_DuplicateStudent(scannedDataEntity, row.Field<long>("ImageFileOrderNumber"), currentSaveDirectoryPath, this);
                tmpStackPanel.Children.Add(uc);
                // The list is emptied before the tab is rebuilt, so each number appears once
                // and Count equals the number of sheets.
                tabItemDict[tabIndex].Add(row.Field<long>("ImageFileOrderNumber"));
            }
            sv.Content = tmpStackPanel;
            tmpTabItem.Content = sv;
        }

        /// <summary>
        /// 保存ボタンが押されたら、保存して画面を閉じる
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            ((Definition.ScannedDataEntity)scannedDataEntity).UpdateDataBase();
            this.Close();
        }

        /// <summary>
        /// 保存するか確認して画面を閉じる
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("変更を保存しますか？",
                            Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                ((Definition.ScannedDataEntity)scannedDataEntity).UpdateDataBase();
            }
            this.Close();
        }

        /// <summary>
        /// 閉じる
        /// </summary>

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// さらに重複タブが存在しているかをチェックするためのメソッド
        /// </summary>
        /// <param name="ImageFileOrderNumber">除外する様式ファイル画像の番号</param>
        /// <returns>除外後もタブに画像が残っていればtrue</returns>
        public bool isExistTabItem(long ImageFileOrderNumber)
        {

            bool isExist = false;

            // The action always applies to the tab that is selected at the moment of the call.
            int selectTabIndex = this.TabDublicate.SelectedIndex;
            List<long> orderNumberList = tabItemDict[selectTabIndex];

            //もし、存在する様式ファイル画像情報が1枚しかないなら
            if (orderNumberList.Count == 1)
            {
                return isExist;
            }

            orderNumberList.Remove(ImageFileOrderNumber);
            string key = keyList[selectTabIndex];
            List<DataRow> drList = duplicationDict[key];

            foreach (DataRow dr in drList)
            {
                // Values are compared after parsing their text, so the match works whatever
                // numeric type the cell holds.
                if (Int64.Parse(dr["ImageFileOrderNumber"].ToString()) == ImageFileOrderNumber)
                {
                    drList.Remove(dr);
                    // The loop stops right after the removal, because continuing to enumerate a
                    // `List` that has just been modified would throw.
                    break;
                }
            }

            // True is returned even if the number was not in the group, as long as more than one
            // sheet was listed.
            isExist = true;
            return isExist;
        }

        private void TabDublicate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nested selectors can bubble their own `SelectionChanged` events up to this handler.
            // Only the tab control's own events, after loading has finished, cause a rebuild.
            if (e.OriginalSource is System.Windows.Controls.TabControl && isLoaded)
            {
                int selectTabIndex = this.TabDublicate.SelectedIndex;
                foreach (TabItem tabItem in this.TabDublicate.Items)
                {
                    if (tabItem.IsSelected)
                    {
                        string key = keyList[selectTabIndex];
                        List<DataRow> drList = duplicationDict[key];
                        // The tab is rebuilt from the current group rows, so sheets removed
                        // through `isExistTabItem` no longer appear.
                        setTabStacPanel(drList, selectTabIndex, tabItem);
                    }
                    else
                    {
                        // Unselected tabs release their image controls, and a collection is forced
                        // so their memory is freed right away.
                        tabItem.Content = null;
                        GC.Collect();
                    }
                }
            }
        }
    }
}
