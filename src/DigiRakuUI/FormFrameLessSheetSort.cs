/*
 * Matches scanned sheet images to rows of the student roster table NamelistDt, builds one grid
 * item per roster row and binds the items to the window's DataGrid. During load, one of two
 * preparation methods walks the image rows (in front/back pairs when sheetPage is 2) and reads
 * each sheet's key values from the scanned data, or the student id from the Google Classroom
 * download table. Each sheet is then either attached to the matching roster row or added as a new
 * row, and the extra rows are merged back into NamelistDt. Window_Loaded builds the grid items
 * under a progress dialog from that table and stores a snapshot in beforeDataList for later
 * comparison. When it is opened for added sheets, it then saves and locks every unlocked item that
 * has a front image. getFilterNameListDrs overwrites the sheetOrderNumber field on each call, and
 * the row-filling helpers depend on the column order of NamelistDt and frameLessLockSheetDt.
 */
using CommonReaderUI;
using CommonWpfUI;
using CommonXDAO;
using Core;
using Definition;
using static Definition.Enums;
using DigiRakuBL;
using DigiRakuCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Point = System.Drawing.Point;

namespace DigiRakuUI
{
    /// <summary>
    /// FormFrameLessSheetSort.xaml の相互作用ロジック
    /// </summary>
    public partial class FormFrameLessSheetSort : Window
    {
        public List<DeleteItem> deleteItemList;

        /// <summary>
        /// Holds the collection that becomes dataGrid.ItemsSource. mergeMainFrameLessBindingItem
        /// fills it and numbers No from 1, and the lock pass in Window_Loaded removes and
        /// re-inserts items at the same index.
        /// </summary>
        public ObservableCollection<FrameLessBindingItem> mainFrameLessBindingItems
                                            = new ObservableCollection<FrameLessBindingItem>();

        /// <summary>保存前のデータリスト</summary>
        private List<ImageData> beforeDataList = new List<ImageData>();
        /// <summary>変更のあったデータのシート順序番号</summary>
        private List<long> changeFileOrderNumber = new List<long>();
        /// <summary>読み直し用データ</summary>
        public List<long> unLockSheetImageFileOrderNumber;
        /// <summary>変更のあったデータリスト</summary>
        private List<ImageData> changeDataList = new List<ImageData>();
        /// <summary>回転のあったデータリスト</summary>
        private List<ImageData> changeRotation = new List<ImageData>();
        /// <summary>保存後のデータリスト</summary>
        private List<ImageData> afterDataList = new List<ImageData>();
        /// <summary>再スキャン対象ファイル名</summary>
        private List<Tuple<string, string>> reScanImageFileNameList = new List<Tuple<string, string>>();
        /// <summary>途中保存状態のシートリスト</summary>
        private List<string> addReadedSheetList = new List<string>();
        /// <summary>再スキャン対象の行データリスト</summary>
        private List<ImageData> reScanDataList = new List<ImageData>();
        /// <summary>マーク取得領域数の最大値</summary>
        private int maxCount;
        /// <summary>DataGrid のボタン操作中有効のフラグ</summary>
        public bool isBtnControlling = false;
        /// <summary>シートの順序番号</summary>
        private int sheetOrderNumber = 1;
        /// <summary>ファイル名に使用するシート数値</summary>
        private int imageFileId;
        /// <summary>SheetInfo.sdb接続文字列</summary>
        private string connStringSheetInfo;
        /// <summary>前スキャン時に使用していた監視フォルダ</summary>
        private string beforeWatchDirectoryPath;
        /// <summary>前スキャン時に使用していた整合性調査項目</summary>
        private ImageFilesSortItem[] beforeImageFilesSortItems;
        /// <summary>シートページ</summary>
        private int sheetPage;
        /// <summary>データアイテムの幅</summary>
        private double listViewItemWidth = 230d;
        /// <summary>データアイテムの高さ</summary>
        private double listViewItemHeight = 230d;
        /// <summary>採点管理者使用設定</summary>
        private bool useScorerSetting;
        private NamelistEntity namelistEntity;
        /// <summary>生徒名簿のテーブルデータ</summary>
        private DataTable NamelistDt;
        /// <summary>調査行設定のテーブルデータ</summary>
        private DataTable basePropertiesDt;
        /// <summary>
        /// Provides the SQLite connection string for the attendance DAO and, through
        /// GetScannedDataCell, the key values read from each sheet by sheetOrderNumber.
        /// </summary>
        private ScannedDataEntity scannedDataEntity;
        private DataunitEntity dataunitEntity;
        private long parentID;
        /// <summary>
        /// Passed to GetFrameLessAbsenceTable when the absence table is refreshed.
        /// </summary>
        private long dataUnitID;
        /// <summary>
        /// Its columns from index 4 onward name the sheet columns copied into roster rows, and its
        /// front/back order numbers with isLocked decide the lock flag in gettingReadyDisplayList.
        /// </summary>
        private DataTable frameLessLockSheetDt;
        /// <summary>
        /// Holds one row per image. When sheetPage is 2, a front row is always followed by its back
        /// row, so the helpers read the back from index + 1.
        /// </summary>
        private DataRow[] studentImageFilesListDrs;
        private int[] angles;
        /// <summary>整合性調査を行うシートの領域</summary>
        private Rect sheetRec;
        /// <summary>整合性（番号系）領域のリストとキー（行）のディクショナリー</summary>
        private SortedDictionary<int, List<Rect>> numberRectList;
        /// <summary>整合性（名前系）領域のリストとキー（行）のディクショナリー</summary>
        private SortedDictionary<int, List<Rect>> nameRectList;
        /// <summary>途中保存中フラグ</summary>
        private bool isSheetReadAfter;
        /// <summary>データーベース名</summary>
        private string connectionString;
        /// <summary>
        /// Roster column names used to match sheets. 氏名 is left out of the match filters but used
        /// when sorting the unmatched rows.
        /// </summary>
        private List<string> keyNames;
        /// <summary>ファイル名一覧取得方式情報（Google Classroom用設定）</summary>
        private DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM;
        private bool isAddSheetAfterWindow = false;
        private SheetInfoEntity sheetInfoEntity;
        /// <summary>ロックされていない Image パスです。</summary>
        private const string unlockImgeName = @"Resources\FrameLessUnLock.png";
        /// <summary>ロックされている Image パスです。</summary>
        private const string lockImgeName = @"Resources\FrameLessLock.png";
        /// <summary>
        /// Opens the window for a normal sort: addReadedSheetList stays empty, so Window_Loaded
        /// uses gettingReadyDisplayListNotReading and skips the save-and-lock pass.
        /// </summary>
        public FormFrameLessSheetSort(long dataUnitID, ScannedDataEntity scannedDataEntity, int frameLessSheetSide,
                                        DataRow[] studentImageFilesListDrs, DataTable basePropertiesDt, DataunitEntity dataunitEntity, long parentID, Window ownerWindow, SheetInfoEntity sheetInfoEntity, List<long> ExamDataunitIds,
                                        DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            // Creates the XAML controls, such as dataGrid and btnSheetChange, which the load code
            // uses later.
            InitializeComponent();

            setWindowLoad(dataUnitID, frameLessSheetSide, studentImageFilesListDrs, basePropertiesDt, dataunitEntity, 
                            scannedDataEntity, parentID, false, ownerWindow, sheetInfoEntity, ExamDataunitIds,
                            false, downloadDataEntity_GGLCLSRM);
        }


        /// <summary>
        /// Opens the window for sheets added to a part-saved set. It passes true for both flags of
        /// setWindowLoad and keeps readDataList.
        /// </summary>
        public FormFrameLessSheetSort(List<string> readDataList, long dataUnitID, int frameLessSheetSide, 
                                        DataRow[] studentImageFilesListDrs, DataTable basePropertiesDt, DataunitEntity dataunitEntity, 
                                        ScannedDataEntity scannedDataEntity, long parentID, Window ownerWindow, 
                                        SheetInfoEntity sheetInfoEntity, List<long> ExamDataunitIds,
                                        DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            InitializeComponent();

            // A non-empty list here switches Window_Loaded to gettingReadyDisplayList and turns on
            // the save-and-lock pass at the end of loading.
            addReadedSheetList = readDataList;
            setWindowLoad(dataUnitID, frameLessSheetSide, studentImageFilesListDrs, basePropertiesDt, dataunitEntity,
                            scannedDataEntity, parentID, true, ownerWindow, sheetInfoEntity, ExamDataunitIds,
                            true, downloadDataEntity_GGLCLSRM);
        }

        /// <summary>
        /// 縦の変化量
        /// </summary>
        private double _totalVerticalDelta;

        /// <summary>
        /// UI要素をドラッグ中かどうか
        /// </summary>
        public bool IsDragging{get ; set;}

        #region プロパティ

        /// <summary>
        /// Getter in the attached-property pattern: reads LineSizeForVerticalChangeProperty from
        /// any DependencyObject. The cast requires the stored value to be a double, or an
        /// InvalidCastException is thrown.
        /// </summary>
        public static double GetLineSizeForVerticalChange(DependencyObject obj)
        {
            return (double)obj.GetValue(LineSizeForVerticalChangeProperty);
        }

        #endregion

        #region ロード処理

        /// <summary>
        /// フォームのロード
        /// </summary>
        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            // Split point between the two build calls: rows [0, oneTaskEndIndex) go to the first
            // half, and the rest go to the second.
            int oneTaskEndIndex;
            using (AttendanceDAO attendanceDAO = new AttendanceDAO(scannedDataEntity.GetConnectionString(), BaseDAO.DBType.SQLite))
            {
            }

            // Sheets added to a part-saved set go through the path that checks the lock table.
            // Otherwise every new sheet row is created locked.
            if (addReadedSheetList.Count > 0)
            {
                gettingReadyDisplayList();
            }
            else
            {
                gettingReadyDisplayListNotReading();
            }

            // Read only after preparation, because both preparation methods add or insert rows
            // into NamelistDt, so the count includes sheets that matched no roster entry.
            maxCount = NamelistDt.Rows.Count;

            // oneItem and twoItem receive the two halves from the closures below. nameListFlbItem
            // is never filled here.
            List<FrameLessBindingItem> oneItem = new List<FrameLessBindingItem>();
            List<FrameLessBindingItem> twoItem = new List<FrameLessBindingItem>();
            List<FrameLessBindingItem> nameListFlbItem = new List<FrameLessBindingItem>();

            // Starting row counters handed to sheetImageCreate. twoRowCount changes only in the
            // two-page case.
            int oneRowCount = 1;
            int twoRowCount = 1;
            int threadCount = 2;
            
            // With fewer than two rows, only one task slot is allocated, so the second build is
            // never started and WaitAll sees a single slot.
            if (maxCount < 2)
            {
                threadCount = 1;
            }
             
            //Taskに処理させるuc数
            Task[] taskCreateDataArray = new Task[threadCount];
            // Its only slot is never assigned in this method, so the null check below always skips
            // this wait.
            Task[] taskNameListDataArray = new Task[1];
            if (sheetPage == 2)
            {//2ページの時

                // Worked example for two pages with 7 rows: mx = 1, oneTaskEndIndex = 3 + 1 = 4
                // and twoRowCount = 4 / 2 + 1 = 3. The first half gets rows 0–3 and the second
                // gets rows 4–6.
                int mx = maxCount % 2;//奇数の場合は、
                oneTaskEndIndex = (maxCount / 2) + mx;
                twoRowCount = ((oneTaskEndIndex) / 2) + 1;
            }
            else
            {//1ページの時
                // A one-page sheet has no back to switch to. Here the split is maxCount / 2 + 1: 7
                // rows split at 4, and 8 rows split at 5.
                btnSheetChange.Visibility = Visibility.Hidden;
                oneTaskEndIndex = (maxCount / 2) + 1;
            }
            createPartRect();//番号系トレース領域を作る

            //アニメーション表示する座標位置を指定する時の基準座標を取得するため、ダミーのアニメーション用comp
            Point animationOffset;
            // The ring is created only to read its size and is disposed straight away, and its
            // work handler does nothing. The offset centres the progress animation on this window.
            using (FormLoadingRing frmAnimation = new FormLoadingRing(
                                    (sender2, e2) =>
                                    {
                                        return;
                                    }))
            {//フォーム表示位置にアニメーションを表示する
                // Example: window top-left on screen at (100, 50), Width 800, Height 600, ring 200
                // × 100 gives (100 + 400 − 100, 50 + 300 − 50) = (400, 300).
                System.Windows.Point ownerWindowRelativPos = this.PointToScreen(new System.Windows.Point(0, 0));
                animationOffset = new Point((int)(ownerWindowRelativPos.X + (this.Width / 2) - (frmAnimation.Width / 2)),
                                                (int)(ownerWindowRelativPos.Y + (this.Height / 2) - (frmAnimation.Height / 2)));
            }

            // Runs inside the progress dialog. Each task at once marshals sheetImageCreate onto
            // the UI thread with Dispatcher.Invoke, so the two halves run one after the other on
            // the dispatcher, and the tasks only wait for them.
            DoWorkEventHandler bgWork =
            (sender2, e2) =>
            {
                BackgroundWorkerCustom bgWorker = ProgressDialog_WPF.GetBackgroundWorker(sender2);
                // Progress runs over every roster row, which is the same total the two halves
                // cover between them.
                bgWorker.SetMaxValue(maxCount);

                if (NamelistDt.Rows.Count > 0)
                {
                    // First half: rows 0 up to oneTaskEndIndex, counted from oneRowCount. The
                    // result replaces the captured oneItem list.
                    taskCreateDataArray[0] = Task.Factory.StartNew(
                        () =>
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {

                                oneItem = sheetImageCreate(sheetPage, bgWorker, 0, oneTaskEndIndex,oneRowCount);
                            }));
                            return;
                        });
                }

                // Second half: rows oneTaskEndIndex to the end, counted from twoRowCount. It is
                // started only when a second slot exists.
                if (NamelistDt.Rows.Count > 1 && threadCount > 1)
                {
                    taskCreateDataArray[1] = Task.Factory.StartNew(
                        () =>
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                twoItem = sheetImageCreate(sheetPage, bgWorker, oneTaskEndIndex, NamelistDt.Rows.Count, twoRowCount);
                            }));
                            return;
                        });
                }

                try
                {
                    // The wait runs only when there are image rows.
                    if (studentImageFilesListDrs.Length != 0)
                    {
                        Task.WaitAll(taskCreateDataArray);
                    }

                    if (taskNameListDataArray[0] != null)
                    {
                        Task.WaitAll(taskNameListDataArray);
                    }

                    // The first half is appended before the second, so the No values follow the
                    // roster order across the split.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        mergeMainFrameLessBindingItem(threadCount, oneItem, twoItem, nameListFlbItem);
                    }));
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                return;
            };
            // Shows the dialog that runs bgWork with maxCount as its maximum. The code below reads
            // the items that bgWork merged.
            Core.ProgressDialog_WPF.ShowDialog(bgWork, this, animationOffset, maxValue: maxCount);

            // The button states are set before the grid is bound to the filled collection.
            setUpDownBtnEnable();
            dataGrid.ItemsSource = mainFrameLessBindingItems;

            //初期表示状態の列データを取得する処理
            //ここでコレクションに保存したデータは、各シートに対する変更が発生した時に参照するためのもの
            foreach (FrameLessBindingItem item in mainFrameLessBindingItems)
            {
                // Two-sided rows record the front and back. Each Before* value starts equal to its
                // current value, so a later difference between the pair shows that a sheet was
                // moved.
                if (item.ImageTumbnailBack != null)//プロパティは、nullが返されることに注意されたし。
                {
                    beforeDataList.Add(new ImageData
                    {
                        No = item.No,
                        BeforeFrontFileOrderNumber = item.ImageTumbnailFront.ImageFileOrderNumber,
                        FrontFileOrderNumber = item.ImageTumbnailFront.ImageFileOrderNumber,
                        BeforeFrontSheetOrderNumber = item.ImageTumbnailFront.SheetOrderNumber,
                        SheetOrderNumber = item.ImageTumbnailFront.SheetOrderNumber,
                        FrontFileName = item.ImageTumbnailFront.FileName,
                        FrontImageFilePath = item.ImageTumbnailFront.ImageFilePath,
                        FrontRotation = item.ImageTumbnailFront.nowRotation,
                        BeforeBackFileOrderNumber = item.ImageTumbnailBack.ImageFileOrderNumber,
                        BackFileOrderNumber = item.ImageTumbnailBack.ImageFileOrderNumber,
                        BeforeBackSheetOrderNumber = item.ImageTumbnailBack.SheetOrderNumber,
                        BackSheetOrderNumber = item.ImageTumbnailBack.SheetOrderNumber,
                        BackFileName = item.ImageTumbnailBack.FileName,
                        BackImageFilePath = item.ImageTumbnailBack.ImageFilePath,
                        BackRotation = item.ImageTumbnailBack.nowRotation
                    });

                }
                else
                {
                    // Front-only rows leave every back field of ImageData at its default value.
                    beforeDataList.Add(new ImageData
                    {
                        No = item.No,
                        BeforeFrontFileOrderNumber = item.ImageTumbnailFront.ImageFileOrderNumber,
                        FrontFileOrderNumber = item.ImageTumbnailFront.ImageFileOrderNumber,
                        BeforeFrontSheetOrderNumber = item.ImageTumbnailFront.SheetOrderNumber,
                        SheetOrderNumber = item.ImageTumbnailFront.SheetOrderNumber,
                        FrontFileName = item.ImageTumbnailFront.FileName,
                        FrontImageFilePath = item.ImageTumbnailFront.ImageFilePath,
                        FrontRotation = item.ImageTumbnailFront.nowRotation
                    });
                }
                
            }

            // The second Collect reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers after the first pass.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // Added-sheet path: the data is saved first, then each item is locked. The window
            // stays disabled until the loading ring closes.
            if (addReadedSheetList.Count > 0)
            {
                //ローディング表示しない為にこの記述を行い完了するまで操作させないようにする
                this.IsEnabled = false;
                saveFrameLessData_LoadingRing(true, false);
                using (FormLoadingRing flr = new FormLoadingRing(
                                (sender2, e2) =>
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        for (int i = 0; i < mainFrameLessBindingItems.Count; i++)
                                        {
                                            var item = mainFrameLessBindingItems[i];
                                            // Locks only items that are still unlocked and have a
                                            // front image order number other than -1.
                                            if (item.isSheetLockOrUnLock == false && item.ImageTumbnailFront.ImageFileOrderNumber != -1)
                                            {
                                                setUcFrameLessLock(item.SheetLockOrUnLock, true);
                                                item.isSheetLockOrUnLock = true;
                                                // Removing and re-inserting at the same index raises
                                                // collection-change notifications, so bound views
                                                // rebuild that row. The count does not change, so i
                                                // stays valid for the loop.
                                                mainFrameLessBindingItems.Remove(item);
                                                mainFrameLessBindingItems.Insert(i, item);
                                            }
                                        }                              
                                    }));
                                }))
                {
                    // Centres the ring on this window using the same arithmetic as the progress
                    // animation above.
                    System.Windows.Point ownerWindowRelativPos = this.PointToScreen(new System.Windows.Point(0, 0));

                    flr.Location = new Point((int)(ownerWindowRelativPos.X + (this.Width / 2) - (flr.Width / 2)),
                                                    (int)(ownerWindowRelativPos.Y + (this.Height / 2) - (flr.Height / 2)));

                    flr.ShowDialog();
                }
                // Control returns to the user only after the ring's ShowDialog returns.
                this.IsEnabled = true;
            }
        }
        #endregion

        /// <summary>
        /// 出欠ツールの欠席データ最新化（フレームレスで手動操作した部分を反映させる）
        /// </summary>
        private void updateAbsenceTable()
        {
            // Opens an AttendanceDAO on the scanned data's SQLite connection, calls
            // GetFrameLessAbsenceTable for this dataUnitID, and disposes the DAO when the using
            // block ends.
            using (AttendanceDAO attendanceDAO = new AttendanceDAO(scannedDataEntity.GetConnectionString(), BaseDAO.DBType.SQLite))
            {
                attendanceDAO.GetFrameLessAbsenceTable(dataUnitID);
            }
        }

        /// <summary>
        /// mainFrameLessBindingItemsに値を入れる
        /// </summary>
        /// <param name="threadCount"></param>
        /// <param name="oneFlbItem"></param>
        /// <param name="twoFlbItem"></param>
        /// <param name="nameListFlbItem"></param>
        private void mergeMainFrameLessBindingItem(int threadCount, List<FrameLessBindingItem> oneFlbItem,
                                                    List<FrameLessBindingItem> twoFlbItem, List<FrameLessBindingItem> nameListFlbItem)
        {
            // Numbering runs on across both lists. With 4 items in the first list and 3 in the
            // second, No becomes 1–4 and then 5–7. nameListFlbItem is not read.
            int itemNo = 1;

            // A null list is skipped, so a half that built nothing adds no items.
            if (oneFlbItem != null)
            {
                foreach (var item in oneFlbItem)
                {
                    item.No = itemNo;
                    mainFrameLessBindingItems.Add(item);
                    itemNo++;
                }
            }

            // The second list is used only when two halves were built.
            if (threadCount > 1 && twoFlbItem != null)
            {
                foreach (var item in twoFlbItem)
                {
                    item.No = itemNo;
                    mainFrameLessBindingItems.Add(item);
                    itemNo++;
                }
            }
        }

        #region 表示用のリストの準備

        /// <summary>
        /// 生徒名簿とフィルタリングしたNamelistDtを読み込んだデータに埋め込む
        /// </summary>
        private void gettingReadyDisplayList(bool isReadnig = false)
        {
            // Clone copies only the schema, so this table collects just the new rows for sheets
            // that match no roster entry.
            DataTable filterNamelistDt = NamelistDt.Clone();
            Dictionary<string, string> keyMerge = new Dictionary<string, string>();
            // In two-page mode the extra i++ below makes each pass take a front/back pair. With 6
            // images, i takes the values 0, 2 and 4.
            for (int i = 0; i < studentImageFilesListDrs.Length; i++)
            {
                DataRow imageFileDr = studentImageFilesListDrs[i];
                // Passed by value: getFilterNameListDrs builds its own filter and leaves this
                // string empty.
                string query = "";
                //使用キー項目を集計して当該シートの異なる行を格納する。
                if (frameLessLockSheetDt.AsEnumerable().Where(r => r.Field<long>("frontImageFileOrderNumber") == imageFileDr.Field<long>("imageFileOrderNumber")
                || (r.Field<long>("backImageFileOrderNumber") == imageFileDr.Field<long>("imageFileOrderNumber") && r.Field<bool>("isLocked") == false)).Any())
                {
                    // When several roster rows match, only the first one, filterNameListDrs[0],
                    // receives the sheet.
                    DataRow[] filterNameListDrs = getFilterNameListDrs(imageFileDr, query, ref keyMerge);
                    //マークの座標情報がない場合
                    if (filterNameListDrs.Length == 0)
                    {
                        //NamelistDt　のデータをそのまま取得
                        DataRow ucItem = setNotSameNumberDr(keyMerge, filterNamelistDt, imageFileDr, i, true);
                        filterNamelistDt.Rows.Add(ucItem);
                    }
                    else
                    {//座標情報が取得できた場合
                        setSameNumberDr(keyMerge, ref filterNameListDrs[0], imageFileDr, i);
                    }

                    if (sheetPage == 2)
                    {
                        i++;
                    }
                }
                else
                {
                    // Same handling as above, but a sheet with no roster match starts unlocked
                    // unless key values were read for it.
                    DataRow[] filterNameListDrs = getFilterNameListDrs(imageFileDr, query, ref keyMerge);

                    //マークの座標情報がない場合
                    if (filterNameListDrs.Length == 0)
                    {
                     //NamelistDt　のデータをそのまま取得
                        DataRow ucItem = setNotSameNumberDr(keyMerge, filterNamelistDt, imageFileDr, i, false);
                        filterNamelistDt.Rows.Add(ucItem);
                    }
                    else
                    {//座標情報が取得できた場合
                        setSameNumberDr(keyMerge, ref filterNameListDrs[0], imageFileDr, i);
                    }

                    if (sheetPage == 2)
                    {
                        i++;
                    }
                }

            }


            //名簿に存在しない情報が入ることがあるのでこの下で処理を行う。
            if (filterNamelistDt.Rows.Count > 0)
            {
                // Sorts the unmatched rows by the roster key columns in keyNames order. In Google
                // Classroom mode the sort string stays empty.
                DataView dv = new DataView(filterNamelistDt);
                string query = "";
                if (downloadDataEntity_GGLCLSRM == null || !downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
                {
                    foreach (string keyName in keyNames)
                    {
                        if (NamelistDt.Columns.Contains(keyName))
                        {
                            if (query.Length > 0)
                            {
                                query += ",";
                            }
                            query += "[" + keyName + "]";
                        }
                    }
                }
                dv.Sort = query;

                filterNamelistDt = dv.ToTable();
                int maxLockCnt = -1;
                // DBNull.ToString() is empty, so this counts roster rows whose isLocked has any
                // value, true or false. If every row has one, the new rows are merged as they are.
                maxLockCnt = NamelistDt.AsEnumerable().Where(x => x["isLocked"].ToString() != "").Count(); //ロック済みのマーク行があれば取得
                if (maxLockCnt == NamelistDt.Rows.Count)
                {//すべてのマークがロック済みだった場合
                    NamelistDt.Merge(filterNamelistDt);
                    return;
                }

                if (maxLockCnt < 0)
                {
                    maxLockCnt = 0;
                }

                // Builds a filter for unlocked sheets whose key marks read blank. With keys 年,
                // クラス, 番号, 氏名 it becomes "年 = '' AND クラス = '' AND 番号 = '' AND isLocked = False".
                int orderNumberCount = 0;
                string lq = "";
                foreach (string keyName in keyNames)
                {
                    if (NamelistDt.Columns.Contains(keyName)
                        && keyName != "氏名")
                    {
                        if (lq.Length > 0)
                        {
                            lq += " AND ";
                        }
                        lq += keyName + " = ''";
                    }
                }

                // The lock condition is joined with AND only when a key condition came before it.
                if (lq.Length > 0)
                {
                    lq += " AND ";
                }
                lq += "isLocked = False";
                //未ロックかつ座標情報もない場合
                DataRow[] lackDataRow = filterNamelistDt.Select(lq);
                // Each blank sheet is given to the first roster row that is not absent, not locked
                // and not used yet in this pass. A roster row whose isAbsence is DBNull gives "",
                // not "False", so it is never chosen.
                if (lackDataRow.Length > 0)
                {
                    List<int> notInputedName01s = new List<int>();
                    List<int> usedRowIndexes = new List<int>();
                    int sheetOrderNumberIndex = NamelistDt.Columns.IndexOf("sheetOrderNumber");
                    foreach (DataRow row01 in lackDataRow)
                    {
                        for (int i02 = 0; i02 < NamelistDt.Rows.Count; i02++)
                        {
                            DataRow notInputedNameList = NamelistDt.Rows[i02];
                            if (notInputedNameList["isAbsence"].ToString() == "False"
                                && notInputedNameList["isLocked"].ToString() != "True"
                                && !usedRowIndexes.Contains(i02))
                            {
                                // Copies every column from sheetOrderNumber to the last one,
                                // leaving the roster's own columns before it unchanged. The code
                                // relies on the sheet columns coming after sheetOrderNumber.
                                for (int j01 = sheetOrderNumberIndex; j01 < NamelistDt.Columns.Count; j01++)
                                {
                                    string columnName = NamelistDt.Columns[j01].ColumnName;
                                    notInputedNameList[columnName] = row01[columnName];
                                }
                                // The inner loop stops at the first free roster row. A row already
                                // used in this pass is not chosen again for the next blank sheet.
                                usedRowIndexes.Add(i02);
                                // Records the sheet's order number so that its row can be removed
                                // from the unmatched list below.
                                notInputedName01s.Add(int.Parse(row01["sheetOrderNumber"].ToString()));
                                orderNumberCount += 1;
                                break;
                            }
                        }
                    }

                    // Example: 5 unmatched rows, of which 3 are blank, and 2 roster rows are free.
                    // Two rows are removed, and the other 3 are merged as new rows. If every
                    // unmatched row was given to a roster row, the counts are equal and nothing is
                    // merged.
                    if (orderNumberCount < filterNamelistDt.Rows.Count)
                    {//名簿の未入力行に割り当てたものは、フィルタリング済みのリストから消す。
                        foreach (int sheetOrderNumber in notInputedName01s)
                        {
                            var testDataRow = filterNamelistDt.AsEnumerable().Where(x => int.Parse(x["sheetOrderNumber"].ToString()) == sheetOrderNumber);
                            if (testDataRow.Any())
                            {
                                // Removes only the first row with that order number.
                                filterNamelistDt.Rows.Remove(testDataRow.First());
                            }
                        }
                        NamelistDt.Merge(filterNamelistDt);
                        return;
                    }
                }
                else
                {
                    // No blank unlocked sheets, so every unmatched row is merged into the roster.
                    NamelistDt.Merge(filterNamelistDt);
                }
            }
        }

        /// <summary>
        /// 生徒名簿とフィルタリングしたNamelistDtを読み込んだデータに埋め込む（再読み込みの場合）
        /// </summary>
        private void gettingReadyDisplayListNotReading()
        {
            // Reloading path: unlike gettingReadyDisplayList, it does not check the lock table,
            // and new unmatched rows are always created locked.
            Dictionary<string, string> keyMerge = new Dictionary<string, string>();
            //この後データテーブルをマージするだけなので新規の物でおｋ
            DataTable filterNamelistDt = NamelistDt.Clone();
            for (int i = 0; i < studentImageFilesListDrs.Length; i++)
            {
                DataRow imageFileDr = studentImageFilesListDrs[i];
                string query = "";
                //使用キー項目を集計して当該シートの異なる行を格納する。
                DataRow[] filterNamelistDrs = getFilterNameListDrs(imageFileDr, query, ref keyMerge);
                {
                    //マークの座標情報がない場合
                    if (filterNamelistDrs.Length == 0)
                    {
                        DataRow ucItem = setNotSameNumberDr(keyMerge, filterNamelistDt, imageFileDr, i, true);
                        filterNamelistDt.Rows.Add(ucItem);
                    }
                    else
                    {//座標情報が取得できた場合
                        // Looked up before setSameNumberDr, which may insert a copy after this
                        // row. The variable holds the row object, so later inserts do not change
                        // which row it refers to.
                        DataRow filterNameListDr = NamelistDt.Rows[NamelistDt.Rows.IndexOf(filterNamelistDrs[0])];
                        setSameNumberDr(keyMerge, ref filterNamelistDrs[0], imageFileDr, i);
                        // Copies the sheet columns, from sheetOrderNumber to the end, from the
                        // matched row into that roster row.
                        for (int j = NamelistDt.Columns.IndexOf("sheetOrderNumber"); j < NamelistDt.Columns.Count; j++)
                        {
                            string columnName = NamelistDt.Columns[j].ColumnName;
                            filterNameListDr[columnName] = filterNamelistDrs[0][columnName];
                        }
                    }
                }
                // In two-page mode this skips the back image, which the helpers already read from
                // index i + 1.
                if (sheetPage == 2)
                {
                    i++;
                }
            }
            //名簿とフィルタリング済みシートリストのマージ
            NamelistDt.Merge(filterNamelistDt);
        }

        /// <summary>
        /// 生徒名簿からマーク（キー）情報を元に該当する行をフィルタリングしたものを取得する
        /// </summary>
        /// <param name="imageFileDr">シートの表裏情報</param>
        /// <param name="query">フィルタリング用の検索命令</param>
        /// <param name="keyMerge">年クラス番号氏名用</param>
        /// <returns></returns>
        private DataRow[] getFilterNameListDrs(DataRow imageFileDr, string query, ref Dictionary<string, string> keyMerge)
        {
            // Side effect: the sheetOrderNumber field is overwritten with this image's value,
            // narrowed from long to int. GetScannedDataCell reads that value.
            sheetOrderNumber = (int)imageFileDr.Field<long>("sheetOrderNumber");
            query = "";
            // Through ref, the caller's dictionary is replaced by a new one, so it holds only this
            // sheet's keys. A key listed twice in keyNames makes Add throw.
            keyMerge = new Dictionary<string, string>();

            if (downloadDataEntity_GGLCLSRM == null || !downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                #region [名簿使用時]
                //使用キー項目を集計して当該シートの行を格納する。
                foreach (string keyName in keyNames)
                {
                    if (NamelistDt.Columns.Contains(keyName)
                        && keyName != "氏名")
                    {//テーブルのカラムにキーの名前が含まれ、かつキーの名前が氏名ではない
                        DataRow cellDr = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, keyName);
                        if (query.Length > 0)
                        {
                            query += " AND ";
                        }
                        // Single quotes are removed from the filter value but kept in keyMerge.
                        // Values 2 and 3 give "年 = '2' AND クラス = '3'".
                        query += keyName + " = '" + cellDr["cellValue"].ToString().Replace("'", "") + "'";
                        keyMerge.Add(keyName, cellDr["cellValue"].ToString());
                    }
                }

                return NamelistDt.Select(query);
                #endregion
            }
            else
            {
                #region [Google Classroom連携時]
                // Google Classroom mode matches by the STUDENTID of the downloaded row with the
                // same image order number. keyMerge stays empty, so the year/class labels built
                // later are empty.
                DataRow studentDataRow = downloadDataEntity_GGLCLSRM.DownloadDataTable.AsEnumerable().Where(r => r.Field<long>("imageFileOrderNumber") == imageFileDr.Field<long>("imageFileOrderNumber")).FirstOrDefault();
                if (studentDataRow == null)
                {
                    // Without a downloaded row, the filter matches roster rows whose NAMELISTID is
                    // an empty string.
                    query = "NAMELISTID = ''";
                }
                else
                {
                    query = "NAMELISTID = '" + studentDataRow.Field<string>("STUDENTID") + "'";
                }
                return NamelistDt.Select(query);
                #endregion
            }
        }

        /// <summary>
        /// 読んだマークの座標情報が名簿のデータと一致しなかった時のColumns設定
        /// </summary>
        /// <param name="keyMerge">名簿情報のKeyNames merge</param>
        /// <param name="notSameNameListDt">名簿情報のコピーしたDataTable</param>
        /// <param name="imageFileDr">検索してきた名簿情報</param>
        /// <param name="imageIndex">StudentIdImageFlesDrsのIndex</param>
        /// <param name="isLockSheet">シートロックの可否</param>
        /// <returns></returns>
        private DataRow setNotSameNumberDr(Dictionary<string, string> keyMerge, DataTable notSameNameListDt, DataRow imageFileDr, int imageIndex, bool isLockSheet)
        {
            // The new row uses the cloned roster schema. Every column assigned below must
            // therefore exist in NamelistDt, or the assignment throws.
            DataRow ucItem = notSameNameListDt.NewRow();
            string yearClassNumberName = "";
            string yearClassNumber = "";
            //codeの初期化
            foreach (KeyValuePair<string, string> codeNumbers in keyMerge)
            {
                ucItem[codeNumbers.Key] = codeNumbers.Value;
                switch (codeNumbers.Key)
                {
                    case "年":
                        yearClassNumber += codeNumbers.Value;
                        yearClassNumberName += codeNumbers.Value + "年";
                        break;
                    case "クラス":
                        yearClassNumber += codeNumbers.Value;
                        yearClassNumberName += codeNumbers.Value + "組";
                        break;
                    case "番号":
                        yearClassNumber += codeNumbers.Value;
                        yearClassNumberName += codeNumbers.Value + "番";
                        break;
                    default:
                        break;
                }
            }

            // If the combined values are blank after Trim, for example all spaces, the label is
            // cleared instead of showing bare 年, 組 and 番.
            if (yearClassNumber.Trim() == "")
            {
                yearClassNumberName = "";
            }
            ucItem["年クラス番号氏名"] = yearClassNumberName;
            ucItem["sheetOrderNumber"] = imageFileDr["sheetOrderNumber"];


            // Lock-table columns from index 4 decide which sheet columns are filled. Names not
            // listed in the switch are ignored.
            for (int i = 4; i < frameLessLockSheetDt.Columns.Count; i++)
            {//略して書いているカラムが始まる場所から取得
                string columnName = frameLessLockSheetDt.Columns[i].ColumnName;

                switch (columnName)
                {
                    case "frontImageFileOrderNumber":
                        ucItem[columnName] = imageFileDr["imageFileOrderNumber"];
                        break;
                    case "frontFileName":
                        ucItem[columnName] = imageFileDr["fileName"];
                        ucItem["originalFrontFileName"] = imageFileDr["originalFileName"];
                        break;
                    // In two-page mode the back values come from the next image row, so a front
                    // image must not be the last row.
                    case "backImageFileOrderNumber":
                        if (sheetPage != 2)
                        {
                            break;
                        }

                        DataRow imageFileDr2 = studentImageFilesListDrs[imageIndex + 1];
                        ucItem[columnName] = imageFileDr2["imageFileOrderNumber"];
                        break;
                    case "backFileName":
                        if (sheetPage != 2)
                        {
                            break;
                        }

                        DataRow imageFileDr4 = studentImageFilesListDrs[imageIndex + 1];
                        ucItem[columnName] = imageFileDr4["fileName"];
                        ucItem["originalBackFileName"] = imageFileDr4["originalFileName"];
                        break;
                    // A non-empty label forces a lock even when the caller passed false. A sheet
                    // therefore starts unlocked only when no key value was read.
                    case "isLocked":
                        if (yearClassNumberName.Trim() != "")
                        {
                            isLockSheet = true;
                        }
                        ucItem[columnName] = isLockSheet;
                        break;
                    case "isDeleted":
                        ucItem[columnName] = false;
                        break;
                    default:
                        break;
                }
            }
            return ucItem;
        }

        /// <summary>
        /// 読んだマークの座標情報が名簿のデータと一致した時のColumns設定
        /// </summary>
        /// <param name="keyMerge">名簿情報のKeyNames merge</param>
        /// <param name="filterNameListDr">キー情報でフィルタリングしたNamelistDt1行</param>
        /// <param name="imageFileDr">該当する名簿情報</param>
        /// <param name="imageIndex">StudentIdImageFlesDrsのIndex</param>
        private void setSameNumberDr(Dictionary<string, string> keyMerge, ref DataRow filterNameListDr,
            DataRow imageFileDr, int imageIndex)
        {
            string yearClassNumberName = "";
            foreach (KeyValuePair<string, string> codeNumbers in keyMerge)
            {

                switch (codeNumbers.Key)
                {
                    case "年":
                        yearClassNumberName += codeNumbers.Value + "年";
                        break;
                    case "クラス":
                        yearClassNumberName += codeNumbers.Value + "組";
                        break;
                    case "番号":
                        yearClassNumberName += codeNumbers.Value + "番";
                        break;
                    default:
                        break;
                }
            }
            //名簿に氏名の列が存在した場合
            if (filterNameListDr.Table.Columns.Contains("氏名"))
            {
                yearClassNumberName += "　" + filterNameListDr["氏名"].ToString();
            }


            // A sheetOrderNumber that is already set means another sheet already holds this roster
            // row. In that case a duplicate row is inserted rather than overwriting the first
            // sheet.
            if (filterNameListDr["sheetOrderNumber"].ToString().Trim() != "")
            {//対象行と、それに対する座標情報が名簿に存在する時

                //対象行 //年クラス番号氏名初期化
                int orderNumber = NamelistDt.Rows.IndexOf(filterNameListDr);

                // IndexOf returns -1 for a row that is not in NamelistDt, and then nothing is
                // inserted.
                if (orderNumber != -1)
                {
                    DataRow sameSheetOrderNumberDr = NamelistDt.NewRow();
                    sameSheetOrderNumberDr["年クラス番号氏名"] = yearClassNumberName;
                    sameSheetOrderNumberDr["sheetOrderNumber"] = imageFileDr["sheetOrderNumber"];
                    //対象行のデータをコピー
                    for (int copyCnt = 0; copyCnt < 7; copyCnt++)
                    {
                        string columnName2 = NamelistDt.Columns[copyCnt].ColumnName;
                        sameSheetOrderNumberDr[columnName2] = NamelistDt.Rows[orderNumber][columnName2];
                    }

                    setFilterNameListDr(ref sameSheetOrderNumberDr, imageFileDr, imageIndex);

                    // Inserts the copy directly after its source, so sheets for the same student
                    // stay next to each other. A source at index 4 gives a copy at index 5.
                    int rowIndex = orderNumber + 1;
                    NamelistDt.Rows.InsertAt(sameSheetOrderNumberDr, rowIndex);
                    return;
                }
            }
            else
            {//対象行に対する座標情報が名簿に存在しない時。
                // The roster row has no sheet yet, so the label and sheet values are written into
                // it.
                filterNameListDr["年クラス番号氏名"] = yearClassNumberName;
                filterNameListDr["sheetOrderNumber"] = imageFileDr["sheetOrderNumber"];
                setFilterNameListDr(ref filterNameListDr, imageFileDr, imageIndex);
            }
        }

        /// <summary>
        /// 対象NamelistDt1行に対する列の中身の設定
        /// </summary>
        /// <param name="filterNameListDr"></param>
        /// <param name="imageFileDr"></param>
        /// <param name="imageIndex"></param>
        private void setFilterNameListDr(ref DataRow filterNameListDr, DataRow imageFileDr, int imageIndex)
        {
            // Same column walk as in setNotSameNumberDr, but isLocked is always set to true and
            // the original file names are filled through their own columns.
            for (int i = 4; i < frameLessLockSheetDt.Columns.Count; i++)
            {
                string columnName = frameLessLockSheetDt.Columns[i].ColumnName;

                switch (columnName)
                {
                    case "frontImageFileOrderNumber":
                        filterNameListDr[columnName] = imageFileDr["imageFileOrderNumber"];
                        break;
                    // Unlike setNotSameNumberDr, this case does not set originalFrontFileName.
                    // That column is filled only when the lock table lists it.
                    case "frontFileName":
                        filterNameListDr[columnName] = imageFileDr["fileName"];
                        break;
                    case "originalFrontFileName":
                        filterNameListDr["originalFrontFileName"] = imageFileDr["originalFileName"];
                        break;
                    case "backImageFileOrderNumber":
                        if (sheetPage != 2)
                        {//シートが2ページではない場合はなにもしない
                            break;
                        }

                        // The back values come from the following image row, which exists only
                        // when the image list holds complete front/back pairs.
                        DataRow imageFileDr2 = studentImageFilesListDrs[imageIndex + 1];
                        filterNameListDr[columnName] = imageFileDr2["imageFileOrderNumber"];
                        break;
                    case "backFileName":
                        if (sheetPage != 2)
                        {//シートが2ページではない場合はなにもしない
                            break;
                        }

                        DataRow imageFileDr3 = studentImageFilesListDrs[imageIndex + 1];
                        filterNameListDr[columnName] = imageFileDr3["fileName"];
                        break;
                    case "originalBackFileName":
                        if (sheetPage != 2)
                        {//シートが2ページではない場合はなにもしない
                            break;
                        }

                        DataRow imageFileDr4 = studentImageFilesListDrs[imageIndex + 1];
                        filterNameListDr["originalBackFileName"] = imageFileDr4["originalFileName"];
                        break;
                    case "isLocked":
                        filterNameListDr[columnName] = true;
                        break;
                    case "isDeleted":
                        filterNameListDr[columnName] = false;
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
