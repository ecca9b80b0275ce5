/*
 * Helpers of the sheet-sort window that build the per-student name table, create empty placeholder
 * rows, wire child-control events, swap sheets between grid rows, recompute which move buttons are
 * enabled, and check the rows before saving. setWindowLoad must run first: it stores its arguments
 * in fields that getNamelistEntity and getAngles read, and it loads frameLessLockSheetDt before
 * the name table is built. A row whose front thumbnail has ImageFileOrderNumber -1 is treated as
 * an empty slot, and a row whose isSheetLockOrUnLock is true is skipped when moving sheets. When
 * sheetPage is 2, each row also carries a back thumbnail that is swapped and checked like the
 * front. When the Google Classroom name list option is on, the name table comes from the
 * downloaded student table and all move buttons are disabled.
 */
using DataFolderIF;
using Definition;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System;
using System.Windows.Input;
using System.Data;
using CommonWpfUI;
using Core;
using DigiRakuIF;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommonXDAO;
using System.ComponentModel;

namespace DigiRakuUI
{
    /// <summary>
    /// フレームレスフォームの並び替えフォーム
    /// </summary>
    public partial class FormFrameLessSheetSort : Window
    {
        /// <summary>
        /// Flbアイテムを取得
        /// </summary>
        /// <param name="flbItem"></param>
        /// <returns></returns>
        private FrameLessBindingItem getFrameLessBindingItem(FrameLessBindingItem flbItem)
        {
            // Looks flbItem up in the grid's ItemsSource, which must be an
            // ObservableCollection<FrameLessBindingItem>, comparing with ==; returns the matching
            // element, or null when flbItem is not in the collection.
            return (dataGrid.ItemsSource as ObservableCollection<FrameLessBindingItem>)
                                    .AsEnumerable()
                                    .Where(item => item == flbItem)
                                    .FirstOrDefault();
        }

        /// <summary>
        /// 全データを取得
        /// </summary>
        private DataTable getNamelistEntity(List<long> ExamDataunitIds)
        {
            // Returns one row per student; the columns depend on the branch: the local name list
            // branch adds key columns, the lock-sheet columns and isAbsence, while the Google
            // Classroom branch adds only name and display columns plus the lock-sheet columns.
            DataTable tmp = new DataTable();
            // The local name list is used when no Google Classroom download is given or its name
            // list option is off; otherwise the download's student table is used.
            if (downloadDataEntity_GGLCLSRM == null || !downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                namelistEntity = new NamelistEntity(
                                        this.scannedDataEntity.GetConnectionString(),
                                        this.dataUnitID,
                                        basePropertiesDt,
                                        Core.BaseDAO.DBType.SQLite);

                // Replaces the keyNames that setWindowLoad set with this name list's key property
                // names; 氏名 is appended last, so the display string ends with the name.
                keyNames = namelistEntity.GetKeyPropertyNameList();

                keyNames.Add("氏名");

                // dt is the source of the rows; it starts as this data unit's own name list and
                // may be replaced below.
                DataTable dt = namelistEntity.DisplayNamelistDt.Copy();
                DataTable faDt = new DataTable();
                // The absence table for this data unit is read once and filtered per student
                // below; the DAO is disposed when the block ends.
                using (AttendanceDAO attendDao = new AttendanceDAO(this.scannedDataEntity.GetConnectionString(), Core.BaseDAO.DBType.SQLite))
                {
                    faDt = attendDao.GetFrameLessAbsenceTable(this.dataUnitID);
                }

                //フレームレスで採用された名簿のデータ
                List<NamelistEntity> adoptedFlNamelist = new List<NamelistEntity>();
                // One NamelistEntity is built per exam data unit ID, without base properties; an
                // empty ID list leaves adoptedFlNamelist empty.
                foreach (long examDataunitId in ExamDataunitIds)
                {
                    NamelistEntity useNamelistEntity = new NamelistEntity(
                                                    this.scannedDataEntity.GetConnectionString(),
                                                    examDataunitId,
                                                    (DataTable)null,
                                                    Core.BaseDAO.DBType.SQLite);
                    adoptedFlNamelist.Add(useNamelistEntity);
                }
                // Only the first adopted name list is used, and only when it has rows; otherwise
                // dt stays the data unit's own list.
                if (adoptedFlNamelist.Count > 0 && adoptedFlNamelist[0].DisplayNamelistDt.Rows.Count > 0)
                {
                    dt = adoptedFlNamelist[0].DisplayNamelistDt.Copy();
                }
                tmp.Columns.Add("NAMELISTID", typeof(Int64));
                tmp.Columns.Add("PARENTID", typeof(Int64));
                // A key column is added only when dt has it, so a key property missing from the
                // name list yields no column and is skipped again when rows are filled.
                foreach (string keyName in keyNames)
                {
                    if (dt.Columns.Contains(keyName))
                    {
                        tmp.Columns.Add(keyName, typeof(string));
                    }
                }
                tmp.Columns.Add("年クラス番号氏名", typeof(string));
                tmp.Columns.Add("sheetOrderNumber", typeof(long));
                // Columns from index 4 onward of frameLessLockSheetDt are copied with their types,
                // so it must be loaded before this method runs; if it has four or fewer columns,
                // none are added.
                for (int colindex = 4; colindex < frameLessLockSheetDt.Columns.Count; colindex++)
                {
                    Type dataType = frameLessLockSheetDt.Columns[colindex].DataType;
                    tmp.Columns.Add(frameLessLockSheetDt.Columns[colindex].ColumnName, dataType);
                }
                tmp.Columns.Add("isAbsence", typeof(bool));
                // For each name list row, builds the display string and a DataTable.Select filter
                // from the 年, クラス and 番号 values, then copies the IDs and key values.
                foreach (DataRow row in dt.Rows)
                {
                    DataRow setRow = tmp.NewRow();
                    string gakunenKumitubanSimei = "";
                    string nonSqlSelectString = "";
                    // Example: with keyNames 年, クラス, 番号, 氏名 and values 3, 2, 15 and a name, the
                    // display becomes "3年2組15番" followed by a full-width space and the name, and
                    // the filter becomes grade = '3' AND class = '2' AND number = '15'.
                    foreach (string nl in keyNames)
                    {
                        if (dt.Columns.Contains(nl))
                        {
                            // " AND " is written only between clauses; 氏名 adds no clause, so no
                            // separator is written for it.
                            if (nonSqlSelectString.Length > 0 && nl != "氏名")
                            {
                                nonSqlSelectString += " AND ";
                            }
                            switch (nl)
                            {
                                case "年":
                                    gakunenKumitubanSimei += row[nl].ToString() + "年";
                                    nonSqlSelectString += $"grade = '{row[nl]}'";
                                    break;
                                case "クラス":
                                    gakunenKumitubanSimei += row[nl].ToString() + "組";
                                    nonSqlSelectString += $"class = '{row[nl]}'";
                                    break;
                                case "番号":
                                    gakunenKumitubanSimei += row[nl].ToString() + "番";
                                    nonSqlSelectString += $"number = '{row[nl]}'";
                                    break;
                                case "氏名":
                                    gakunenKumitubanSimei += "　" + row[nl].ToString();
                                    break;
                            }
                        }
                    }

                    // NAMELISTID and PARENTID are copied from dt, so the chosen name list must
                    // have both columns.
                    setRow["NAMELISTID"] = row["NAMELISTID"];
                    setRow["PARENTID"] = row["PARENTID"];
                    foreach (string nl in keyNames)
                    {
                        if (dt.Columns.Contains(nl))
                        {
                            setRow[nl] = row[nl];
                        }
                    }
                    setRow["年クラス番号氏名"] = gakunenKumitubanSimei;
                    // The first matching absence row decides isAbsence; when nothing matches, the
                    // student is marked not absent.
                    DataRow[] faDrs = faDt.Select(nonSqlSelectString);
                    if (faDrs.Length > 0)
                    {
                        setRow["isAbsence"] = faDrs[0]["isAbsence"];
                    }
                    else
                    {
                        // The DataTable converts the string "False" to false for the bool column.
                        setRow["isAbsence"] = "False";
                    }
                    tmp.Rows.Add(setRow);
                }
            }

            else
            {
                // In this branch NAMELISTID is a string column holding the classroom StudentId,
                // and there are no key or isAbsence columns.
                tmp.Columns.Add("NAMELISTID", typeof(string));
                tmp.Columns.Add("PARENTID", typeof(Int64));
                tmp.Columns.Add("氏名", typeof(string));
                tmp.Columns.Add("年クラス番号氏名", typeof(string));
                tmp.Columns.Add("sheetOrderNumber", typeof(long));
                for (int colindex = 4; colindex < frameLessLockSheetDt.Columns.Count; colindex++)
                {
                    Type dataType = frameLessLockSheetDt.Columns[colindex].DataType;
                    tmp.Columns.Add(frameLessLockSheetDt.Columns[colindex].ColumnName, dataType);
                }
                // Each student row uses 氏名 as both name and display text; PARENTID comes from the
                // parentID field, which setWindowLoad sets before calling this method, and
                // sheetOrderNumber and the copied lock-sheet columns stay null.
                foreach (DataRow dr in this.downloadDataEntity_GGLCLSRM.studentDt.Rows)
                {
                    DataRow setStudentDr = tmp.NewRow();
                    string fullName = dr["氏名"].ToString();
                    setStudentDr["NAMELISTID"] = dr["StudentId"];
                    setStudentDr["PARENTID"] = this.parentID;
                    setStudentDr["氏名"] = fullName;
                    setStudentDr["年クラス番号氏名"] = fullName;

                    tmp.Rows.Add(setStudentDr);
                }
            }
            return tmp;
        }


        /// <summary>
        /// 回転角度取得
        /// </summary>
        private void getAngles()
        {
            // Fills angles with one entry per scanned page, in the order GetScannedDataPages
            // returns them; Convert.ToInt32 throws if an angle value is DBNull or not numeric.
            DataRow[] drs = this.scannedDataEntity.GetScannedDataPages();
            angles = new int[drs.Length];
            for (int i = 0; i < drs.Length; i++)
            {
                angles[i] = Convert.ToInt32(drs[i]["angle"]);
            }
        }

        /// <summary>
        /// 並び替えのキー押下時のフォーカス変更
        /// </summary>
        /// <param name="selectedIndex"></param>
        private void setDataGridFocusForUpDown(int selectedIndex)
        {
            // selectedIndex must be a valid index into both mainFrameLessBindingItems and the
            // grid's items.
            dataGrid.Focus();

            //選択状態が変更された(ハイライトで表示する)DataGridの行の添え字番号
            dataGrid.SelectedIndex = selectedIndex;

            //現在選択状態(ハイライトで表示する)のDataGridの行
            dataGrid.SelectedItem = mainFrameLessBindingItems[selectedIndex];

            // The layout is updated before scrolling so the grid's rows reflect the latest move.
            dataGrid.UpdateLayout();

            // Scrolls to the first row and then to the selected row; indexing Items[0] requires
            // the grid to have at least one row.
            dataGrid.ScrollIntoView(dataGrid.Items[0]);
            dataGrid.ScrollIntoView(dataGrid.SelectedItem);

            // Setting CurrentItem matters because setChangeUpDownSheet reads CurrentItem to decide
            // which row to move next.
            dataGrid.CurrentItem = dataGrid.SelectedItem;
        }

        /// <summary>
        /// セル移動状態設定
        /// </summary>
        /// <param name="destRowIndex"></param>
        /// <param name="destCellIndex"></param>
        private void setDataGirdCellFocus(int destRowIndex, int destCellIndex)
        {
            // destRowIndex and destCellIndex must be within the grid's items and columns; the cell
            // is added to SelectedCells without clearing earlier selections.
            dataGrid.Focus();

            DataGridCellInfo currentCellInfo = new DataGridCellInfo(dataGrid.Items[destRowIndex],
                                                                    dataGrid.Columns[destCellIndex]);
            dataGrid.CurrentCell = currentCellInfo;
            dataGrid.SelectedCells.Add(currentCellInfo);
        }

        /// <summary>
        /// 空白データのイメージ取得
        /// </summary>
        /// <param name="no"></param>
        /// <param name="flbItem"></param>
        /// <returns></returns>
        private FrameLessBindingItem setEmptyFrameLessBindingItem(int no, FrameLessBindingItem flbItem)
        {
            //フレームレスLVアイテム
            UcFrameLessSheetListViewItem ucFrameLessSheetListViewItem =
                                        new UcFrameLessSheetListViewItem(this);
            // The placeholder hides its content grid and is flagged deleted; checkErrorData reads
            // this flag to find rows that have only one side.
            ucFrameLessSheetListViewItem.GridControl.Visibility = Visibility.Collapsed;
            ucFrameLessSheetListViewItem.IsDeleteFalg = true;
            // Front placeholders are named "sheetListboxItem1_" plus no, back placeholders
            // "sheetListboxItem2_" plus no.
            ucFrameLessSheetListViewItem.Name = "sheetListboxItem" + 1 + "_" + no;

            //削除イベント
            ucFrameLessSheetListViewItem.event_Delete +=
                new EventHandler(event_Delete);

            //回転イベント
            ucFrameLessSheetListViewItem.event_RightRotation +=
                new EventHandler(event_RightRotation);
            ucFrameLessSheetListViewItem.event_LeftRotation +=
                new EventHandler(event_LeftRotation);

            //ダブルクリックイベント
            ucFrameLessSheetListViewItem.MouseDoubleClick +=
                new MouseButtonEventHandler(ListView_MouseDoubleClick);

            //アイテムのドラッグドロップイベント
            ucFrameLessSheetListViewItem.MouseLeave +=
                new MouseEventHandler(ClipGrid_MouseLeave);
            ucFrameLessSheetListViewItem.MouseMove +=
                new MouseEventHandler(ClipGrid_MouseMove);
            ucFrameLessSheetListViewItem.MouseEnter +=
                new MouseEventHandler(ClipGrid_MouseEnter);

            //ページ設定
            ucFrameLessSheetListViewItem.frameLessSheetWherePage = Enums.FrameLessSheetWherePage.onePage;
            // ImageFileOrderNumber -1 marks the slot as empty; setUpDownBtnEnable disables all
            // four move buttons of such a row and treats it as a free slot when deciding btnUp for
            // rows below.
            ucFrameLessSheetListViewItem.ImageFileOrderNumber = -1;
            ucFrameLessSheetListViewItem.SheetOrderNumber = -1;
            FrameLessBindingItem setEmptyItem = new FrameLessBindingItem();
            setEmptyItem.No = no;
            // The name list settings, ID and lock state are taken from flbItem, so the row keeps
            // its student and lock state and only the images are blank.
            setEmptyItem.NameListSetting = flbItem.NameListSetting;
            setEmptyItem.NameListID = flbItem.NameListID;
            setEmptyItem.SheetLockOrUnLock = flbItem.SheetLockOrUnLock;
            setEmptyItem.isSheetLockOrUnLock = flbItem.isSheetLockOrUnLock;
            setEmptyItem.ImageTumbnailFront = ucFrameLessSheetListViewItem;
            UcFrameLessUpAndDownBtn upDownBtn =
                new UcFrameLessUpAndDownBtn(true);
            // Each call to the helper adds handlers, so it runs once per newly created button
            // control.
            setUcFrameLessUpAndDownBtnEventAdd(ref upDownBtn);

            setEmptyItem.UpAndDownBtn = upDownBtn;
            // Only two-sided sheets (sheetPage 2) get a back placeholder; otherwise
            // ImageTumbnailBack is not set here.
            if (sheetPage == 2)
            {
                //フレームレスLVアイテム
                UcFrameLessSheetListViewItem backSheet =
                                            new UcFrameLessSheetListViewItem(this);
                backSheet.GridControl.Visibility = Visibility.Collapsed;
                backSheet.IsDeleteFalg = true;
                backSheet.Name = "sheetListboxItem" + 2 + "_" + no;

                //フレームレス削除イベント
                backSheet.event_Delete +=
                    new EventHandler(event_Delete);

                //フレームレス回転イベント
                backSheet.event_RightRotation +=
                    new EventHandler(event_RightRotation);
                backSheet.event_LeftRotation +=
                    new EventHandler(event_LeftRotation);

                //フレームレスダブルクリックイベント
                backSheet.MouseDoubleClick +=
                    new MouseButtonEventHandler(ListView_MouseDoubleClick);


                backSheet.MouseLeave +=
                    new MouseEventHandler(ClipGrid_MouseLeave);
                backSheet.MouseMove +=
                    new MouseEventHandler(ClipGrid_MouseMove);
                backSheet.MouseEnter +=
                    new MouseEventHandler(ClipGrid_MouseEnter);

                //ページ設定
                backSheet.frameLessSheetWherePage = Enums.FrameLessSheetWherePage.twoPage;
                backSheet.ImageFileOrderNumber = -1;
                backSheet.SheetOrderNumber = -1;
                setEmptyItem.ImageTumbnailBack = backSheet;
            }

            return setEmptyItem;
        }

        /// <summary>
        /// 上下ボタンイベント設定
        /// </summary>
        private void setUcFrameLessUpAndDownBtnEventAdd(ref UcFrameLessUpAndDownBtn ucFrameLessUpAndDownBtn)
        {
            // Adds the four move handlers; calling this twice on the same control would register
            // each handler twice and run a move twice per click.
            ucFrameLessUpAndDownBtn.event_SheetUp += new EventHandler(event_SheetUp);
            ucFrameLessUpAndDownBtn.event_SheetDown += new EventHandler(event_SheetDown);
            ucFrameLessUpAndDownBtn.event_SheetOneDown += new EventHandler(event_SheetOneDown);
            ucFrameLessUpAndDownBtn.event_SheetOneUp += new EventHandler(event_SheetOneUp);
        }

        /// <summary>
        /// ロックのイベント設定
        /// </summary>
        private UcFrameLessLock setSheetLockOrUnLock(UcFrameLessLock flLockItem)
        {
            // The argument is replaced by a new lock control, so callers must use the returned
            // instance; its lock event goes to event_SheetLockOrUnLock.
            flLockItem = new UcFrameLessLock(this);
            flLockItem.event_LockOrUnLock += new EventHandler(event_SheetLockOrUnLock);
            return flLockItem;
        }

        /// <summary>
        /// ウィンドウロード時
        /// </summary>
        private void setWindowLoad(long dataUnitID,
                                    int frameLessSheetSide,
                                    DataRow[] studentImageFilesListDrs,
                                    DataTable basePropertiesDt,
                                    DataunitEntity dataunitEntity,
                                    ScannedDataEntity scannedDataEntity,
                                    long parentID,
                                    bool isSheetReadAfter,
                                    Window ownerWindow,
                                    SheetInfoEntity sheetInfoEntity,
                                    List<long> ExamDataunitIds,
                                    bool isAddSheetAfterWindow,
                                    DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM = null)
        {
            // Fields are stored before any query because getNamelistEntity reads
            // scannedDataEntity, dataUnitID, parentID, basePropertiesDt and
            // downloadDataEntity_GGLCLSRM from fields, not from parameters.
            this.sheetPage = frameLessSheetSide;
            this.scannedDataEntity = scannedDataEntity;
            this.isAddSheetAfterWindow = isAddSheetAfterWindow;
            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;

            //基本項目設定のデータ
            keyNames = this.scannedDataEntity.GetNumberMarkColumnNames().ToList();

            //カラムの固定
            keyNames.Add("氏名");

            //親IDを取得
            this.parentID = parentID;

            this.studentImageFilesListDrs = studentImageFilesListDrs;

            //データ単位の情報を扱う
            this.dataunitEntity = dataunitEntity;

            //データ単位IDを取得
            this.dataUnitID = dataUnitID;

            this.sheetPage = frameLessSheetSide;

            //回転角度取得
            getAngles();

            this.basePropertiesDt = basePropertiesDt;

            //読み込み後のフォームかどうか
            this.isSheetReadAfter = isSheetReadAfter;

            //DBから名簿データを取得
            frameLessLockSheetDt = scannedDataEntity.GetFrameLessLockSheet();
            connectionString = scannedDataEntity.GetConnectionString();
            NamelistDt = getNamelistEntity(ExamDataunitIds);
            this.sheetInfoEntity = sheetInfoEntity;

            //最大化
            this.WindowState = WindowState.Maximized;

            //ロックしているアイテムリスト
            this.unLockSheetImageFileOrderNumber = new List<long>();

            //deletedatatable
            deleteItemList = new List<DeleteItem>();
        }

        /// <summary>
        /// 判定シートロック・解除
        /// </summary>
        /// <param name="ucFrameLessLock"></param>
        private void setUcFrameLessLock(UcFrameLessLock ucFrameLessLock, bool isLock)
        {
            // A false isLock hides lblUnLock and shows the unlock image; a true isLock shows
            // lblUnLock and the lock image; the flag is then stored on the control.
            if (!isLock)
            {
                ucFrameLessLock.lblUnLock.Visibility = Visibility.Collapsed;
                ucFrameLessLock.imgLockOrUnLock.Source =
                    new BitmapImage(new System.Uri(unlockImgeName, System.UriKind.RelativeOrAbsolute));
            }
            else
            {
                ucFrameLessLock.lblUnLock.Visibility = Visibility.Visible;
                ucFrameLessLock.imgLockOrUnLock.Source =
                    new BitmapImage(new System.Uri(lockImgeName, System.UriKind.RelativeOrAbsolute));
            }

            ucFrameLessLock.isSheetLockOrUnLock = isLock;
            // Forces a full collection, waits for pending finalizers, then collects again so
            // objects released by those finalizers are also reclaimed; this blocks the UI thread
            // while it runs.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// アップダウンボタン有効化
        /// </summary>
        private void setUpDownBtnEnable()
        {
            // Rows are renumbered 1..Count in this pass, and row i gets its new No before
            // getEmptyUpNo and getEmptyDownNo are called with it.
            for (int i = 0; i < mainFrameLessBindingItems.Count; i++)
            {
                // With the Google Classroom name list, all four move buttons are disabled and No
                // is not renumbered.
                if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
                {
                    mainFrameLessBindingItems[i].UpAndDownBtn.btnUp.IsEnabled = false;
                    mainFrameLessBindingItems[i].UpAndDownBtn.btnDown.IsEnabled = false;
                    mainFrameLessBindingItems[i].UpAndDownBtn.btnOneUp.IsEnabled = false;
                    mainFrameLessBindingItems[i].UpAndDownBtn.btnOneDown.IsEnabled = false;
                }
                else
                {
                    //No振り直し
                    mainFrameLessBindingItems[i].No = i + 1;

                    //解除の場合、ロック対象外
                    if (!mainFrameLessBindingItems[i].isSheetLockOrUnLock)
                    {
                        mainFrameLessBindingItems[i].UpAndDownBtn.btnUp.IsEnabled = true;
                        mainFrameLessBindingItems[i].UpAndDownBtn.btnDown.IsEnabled = true;
                        mainFrameLessBindingItems[i].UpAndDownBtn.btnOneUp.IsEnabled = true;
                        mainFrameLessBindingItems[i].UpAndDownBtn.btnOneDown.IsEnabled = true;


                        // An empty slot (ImageFileOrderNumber -1) cannot be moved, so all four of
                        // its buttons are turned off.
                        if (mainFrameLessBindingItems[i].ImageTumbnailFront.ImageFileOrderNumber == -1)
                        {
                            mainFrameLessBindingItems[i].UpAndDownBtn.btnUp.IsEnabled = false;
                            mainFrameLessBindingItems[i].UpAndDownBtn.btnDown.IsEnabled = false;
                            mainFrameLessBindingItems[i].UpAndDownBtn.btnOneUp.IsEnabled = false;
                            mainFrameLessBindingItems[i].UpAndDownBtn.btnOneDown.IsEnabled = false;
                        }
                        else
                        {
                            // Only the Count of the lists from getEmptyUpNo and getEmptyDownNo is
                            // used here: an empty list disables the buttons for that direction.
                            List<int> getEmptyListUp = getEmptyUpNo(mainFrameLessBindingItems[i].No);
                            List<int> getEmptyListDown = getEmptyDownNo(mainFrameLessBindingItems[i].No);
                            //Upボタン
                            if (getEmptyListUp.Count == 0)
                            {
                                mainFrameLessBindingItems[i].UpAndDownBtn.btnUp.IsEnabled = false;

                            }
                            else
                            {
                                // btnUp stays enabled only if the nearest row above whose flag is
                                // false is an empty slot; flagged rows are skipped. Example: for
                                // unflagged rows A (image), B (empty), C (image), the scan from C
                                // hits B and keeps btnUp on, but if B is flagged it reaches A and
                                // turns btnUp off; with no unflagged row above, the earlier value
                                // stays.
                                int iNo = i - 1;
                                if (i != -1)
                                {
                                    for (int j = iNo; j >= 0; j--)
                                    {
                                        if (mainFrameLessBindingItems[j].ImageTumbnailFront.ImageFileOrderNumber != -1
                                            && !mainFrameLessBindingItems[j].isSheetLockOrUnLock)
                                        {
                                            mainFrameLessBindingItems[i].UpAndDownBtn.btnUp.IsEnabled = false;
                                            break;
                                        }
                                        else if (mainFrameLessBindingItems[j].ImageTumbnailFront.ImageFileOrderNumber == -1
                                        && !mainFrameLessBindingItems[j].isSheetLockOrUnLock)
                                        {
                                            mainFrameLessBindingItems[i].UpAndDownBtn.btnUp.IsEnabled = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // For rows with an image, btnDown keeps its initial enabled state;
                            // only btnOneDown depends on the down list.
                            if (getEmptyListDown.Count == 0)
                            {
                                mainFrameLessBindingItems[i].UpAndDownBtn.btnOneDown.IsEnabled = false;
                            }

                            //一個上の場合
                            if (i == 0)
                            {
                                mainFrameLessBindingItems[i].UpAndDownBtn.btnOneUp.IsEnabled = false;
                                if (mainFrameLessBindingItems[i].ImageTumbnailFront == null ||
                                    mainFrameLessBindingItems[i].ImageTumbnailFront.ImageFilePath == null)
                                {
                                    mainFrameLessBindingItems[i].UpAndDownBtn.btnOneDown.IsEnabled = false;

                                }
                                else
                                {
                                    int iOneDownNo = i + 1;
                                    if (mainFrameLessBindingItems.Count > iOneDownNo)
                                    {
                                        if (mainFrameLessBindingItems[iOneDownNo].isSheetLockOrUnLock)
                                        {
                                            mainFrameLessBindingItems[i].UpAndDownBtn.btnOneDown.IsEnabled = false;
                                        }
                                    }
                                    else
                                    {
                                        mainFrameLessBindingItems[i].UpAndDownBtn.btnOneDown.IsEnabled = false;
                                    }

                                }
                            }
                            else
                            {
                                //イメージがない場合
                                if (!mainFrameLessBindingItems[i].isSheetLockOrUnLock)
                                {
                                    // A later row loses both one-step buttons when it has no front
                                    // control or no image path; otherwise each one-step button is
                                    // disabled when the empty list for its direction has no
                                    // entries.
                                    if (mainFrameLessBindingItems[i].ImageTumbnailFront == null ||
                                       mainFrameLessBindingItems[i].ImageTumbnailFront.ImageFilePath == null)
                                    {

                                        mainFrameLessBindingItems[i].UpAndDownBtn.btnOneUp.IsEnabled = false;
                                        mainFrameLessBindingItems[i].UpAndDownBtn.btnOneDown.IsEnabled = false;

                                    }
                                    else
                                    {
                                        if (getEmptyListUp.Count == 0)
                                        {
                                            mainFrameLessBindingItems[i].UpAndDownBtn.btnOneUp.IsEnabled = false;
                                        }

                                        if (getEmptyListDown.Count == 0)
                                        {
                                            mainFrameLessBindingItems[i].UpAndDownBtn.btnOneDown.IsEnabled = false;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// データグリッド入れ替え表示処理
        /// </summary>
        /// <param name="nextIndexOrPrevIndex"></param>
        private void setChangeUpDownSheet(int nextIndexOrPrevIndex)
        {
            // nextIndexOrPrevIndex is a signed offset from the current row, for example -1 to move
            // up and 1 to move down.
            FrameLessBindingItem nextItem = dataGrid.CurrentItem as FrameLessBindingItem;
            int destIndex = dataGrid.Items.IndexOf(nextItem) + nextIndexOrPrevIndex;
            FrameLessBindingItem nowSheetItem = null;
            //「空白が連続してたら」直前の非空白データ
            if (nextIndexOrPrevIndex < 0)
            {
                for (int i = destIndex; i >= 0; i--)
                {
                    if (!(dataGrid.Items[i] as FrameLessBindingItem).isSheetLockOrUnLock)
                    {
                        nowSheetItem = dataGrid.Items[i] as FrameLessBindingItem;
                        break;
                    }
                }
            }
            else
            {
                for (int i = destIndex; i < dataGrid.Items.Count; i++)
                {
                    if (!(dataGrid.Items[i] as FrameLessBindingItem).isSheetLockOrUnLock)
                    {
                        nowSheetItem = dataGrid.Items[i] as FrameLessBindingItem;
                        break;
                    }
                }
            }

            // Nothing happens when no partner was found or when the partner is the current row
            // itself.
            if (nowSheetItem != null && nextItem != nowSheetItem && !nowSheetItem.isSheetLockOrUnLock)
            {
                ObservableCollection<FrameLessBindingItem> itemSource = (ObservableCollection<FrameLessBindingItem>)dataGrid.ItemsSource;
                UcFrameLessSheetListViewItem nfiItemFront = nextItem.ImageTumbnailFront;
                UcFrameLessSheetListViewItem nsiItemFront = nowSheetItem.ImageTumbnailFront;
                // nowSheetItem's back control is read here, before the front swap and the first
                // removeAndInsertData call.
                UcFrameLessSheetListViewItem nsiItemBack = nowSheetItem.ImageTumbnailBack;
                // replaceImageTumbnail receives both front controls by reference, together with
                // their current order numbers; the results are then assigned crosswise, so each
                // row holds the other row's front image.
                replaceImageTumbnail(ref nfiItemFront, ref nsiItemFront,
                                    nfiItemFront.ImageFileOrderNumber, nsiItemFront.ImageFileOrderNumber,
                                    Enums.FrameLessSheetWherePage.onePage,
                                    Enums.FrameLessSheetWherePage.onePage);

                nextItem.ImageTumbnailFront = nsiItemFront;

                nowSheetItem.ImageTumbnailFront = nfiItemFront;

                //removeAndInsertDataしてから更新以下は注意(removeAndInsertData後から呼ぶとおかしくなる)

                //入れ替え後の行番号
                int destinationRow =
                    removeAndInsertData(itemSource, nextItem, nowSheetItem);
                // For two-sided sheets the backs are swapped the same way, and removeAndInsertData
                // runs again with the same two rows.
                if (sheetPage == 2)
                {
                    //背面も同様
                    UcFrameLessSheetListViewItem nfiItemBack = nextItem.ImageTumbnailBack;
                    replaceImageTumbnail(ref nfiItemBack, ref nsiItemBack,
                                        nfiItemBack.ImageFileOrderNumber, nsiItemBack.ImageFileOrderNumber,
                                        Enums.FrameLessSheetWherePage.twoPage,
                                        Enums.FrameLessSheetWherePage.twoPage);
                    nextItem.ImageTumbnailBack = nsiItemBack;

                    nowSheetItem.ImageTumbnailBack = nfiItemBack;
                    removeAndInsertData(itemSource, nextItem, nowSheetItem);
                }
                // Button states are recomputed after the swap, and then the grid focus moves to
                // the row returned by removeAndInsertData.
                setUpDownBtnEnable();
                setDataGridFocusForUpDown(destinationRow);
            }
        }

        /// <summary>
        /// コンボボックスデータ確認
        /// </summary>
        /// <param name="tmpFlbItems"></param>
        /// <param name="flbItem"></param>
        /// <returns></returns>
        private int checkSameData(ObservableCollection<FrameLessBindingItem> tmpFlbItems, FrameLessBindingItem flbItem)
        {
            // Counts rows with the same No and the same grade label content; object.Equals treats
            // two null contents as equal, and if flbItem itself is in the collection it is
            // counted, so a unique entry gives 1.
            return tmpFlbItems.AsEnumerable()
                                    .Where(item => item.No == flbItem.No && object.Equals(item.NameListSetting.lblGrade.Content, flbItem.NameListSetting.lblGrade.Content))
                                    .Count();
        }

        /// <summary>
        /// エラーチェック
        /// </summary>
        /// <returns></returns>
        private bool checkErrorData(ref List<string> errorMessage)
        {
            bool isError = false;
            ObservableCollection<FrameLessBindingItem> itemSource = (ObservableCollection<FrameLessBindingItem>)dataGrid.ItemsSource;

            // index is the 1-based row position that appears in the messages.
            int index = 1;

            // Only two-sided sheets are checked: a row with exactly one side flagged deleted adds
            // a "No.n" message, while rows with both sides present or both deleted pass; every row
            // must have ImageTumbnailBack set in this mode.
            if (sheetPage == 2)
            {
                foreach (FrameLessBindingItem item in itemSource)
                {
                    if (!item.ImageTumbnailFront.IsDeleteFalg &&
                        item.ImageTumbnailBack.IsDeleteFalg)
                    {
                        string message = "No." + index.ToString() +
                                               "が片面しか存在しません。"
                                               + System.Environment.NewLine;
                        errorMessage.Add(message);
                    }
                    else if (item.ImageTumbnailFront.IsDeleteFalg &&
                            !item.ImageTumbnailBack.IsDeleteFalg)
                    {
                        string message = "No." + index.ToString() +
                                               "が片面しか存在しません。"
                                               + System.Environment.NewLine;
                        errorMessage.Add(message);
                    }
                    index++;
                }
            }

            // The result is true whenever errorMessage has entries, including any the caller added
            // before the call.
            if (errorMessage.Count > 0)
            {
                isError = true;
            }

            return isError;
        }

        /// <summary>
        /// 座標の存在チェック
        /// </summary>
        /// <returns></returns>
        private bool checkRect(SortedDictionary<int, List<System.Windows.Rect>> rectList, int pageNumber)
        {
            //座標が取得できていない場合
            if (!rectList.ContainsKey(pageNumber))
            {
                // Returns true only when rectList has an entry for pageNumber; that entry's list
                // may still be empty.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 要素の削除
        /// </summary>
        private UcFrameLessSheetListViewItem removeFlbItem(ObservableCollection<FrameLessBindingItem> data,
                                    UcFrameLessSheetListViewItem ucFlsLvItem)
        {
            // Builds a new hidden placeholder that keeps the old control's image order number,
            // sheet order number and page side, and leaves the passed control unchanged; unlike
            // setEmptyFrameLessBindingItem, it attaches no event handlers and does not set the
            // order numbers to -1.
            long num = ucFlsLvItem.ImageFileOrderNumber;
            long orderNum = ucFlsLvItem.SheetOrderNumber;
            Enums.FrameLessSheetWherePage pageNum = ucFlsLvItem.frameLessSheetWherePage;
            ucFlsLvItem = new UcFrameLessSheetListViewItem(this);
            ucFlsLvItem.ImageFileOrderNumber = num;
            ucFlsLvItem.SheetOrderNumber = orderNum;
            ucFlsLvItem.frameLessSheetWherePage = pageNum;
            ucFlsLvItem.GridControl.Visibility = Visibility.Collapsed;
            ucFlsLvItem.IsDeleteFalg = true;
            return ucFlsLvItem;
        }

        /// <summary>
        /// データグリッドスクロールイベント（ホイール）
        /// </summary>
        private void dataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Looks for the scroll viewer inside the grid; if there is none, the grid's default
            // wheel handling runs.
            System.Windows.Controls.ScrollViewer scrollViewer = FrameLessSheetIF.FindDescendant<System.Windows.Controls.ScrollViewer>(sender as DependencyObject);

            if (scrollViewer == null)
            {
                return;
            }

            // Custom scrolling applies only while the left mouse button is held down; otherwise
            // the event falls through to the grid's own scrolling.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            // Each wheel event scrolls exactly one line, whatever the size of Delta; a negative
            // Delta means the wheel turned toward the user and scrolls down, and setting Handled
            // stops the default scroll from also running.
            if (e.Delta < 0)
            {
                scrollViewer.LineDown();
            }
            else
            {
                scrollViewer.LineUp();
            }
            e.Handled = true;
        }

        /// <summary>
        /// 判定欄の角度に応じて座標のサイズ変更
        /// </summary>
        private void rescaleNumberRectOrNameRect(int angle, ref BitmapSource bitmapSource)
        {

            // Shrinks the image proportionally so that at 0 or 180 degrees it fits 260 wide by 230
            // high; at 90 or 270 degrees the limits are swapped on the unrotated source, so it
            // fits the same box after turning. Scaling only shrinks, and any other angle leaves
            // the image unchanged.
            switch (angle)
            {
                case 0:
                case 180:
                    if (bitmapSource.Height > 230)
                    {
                        // Example: a 500×460 source at 0 degrees scales by 230/460 = 0.5 to
                        // 250×230, and the width check then leaves it as is; a 600×200 source
                        // skips this step and scales by 260/600 ≈ 0.433 to about 260×87.
                        double scale = 230 / bitmapSource.Height;
                        bitmapSource = new TransformedBitmap
                        (
                            bitmapSource,
                            new ScaleTransform(scale, scale));
                    }
                    // The width check runs on the already scaled image, so both limits hold
                    // afterward.
                    if (bitmapSource.Width > 260)
                    {
                        double scale = 260 / bitmapSource.Width;
                        bitmapSource = new TransformedBitmap
                        (
                            bitmapSource,
                            new ScaleTransform(scale, scale));
                    }
                    break;
                case 90:
                case 270:
                    if (bitmapSource.Width > 230)
                    {
                        double scale = 230 / bitmapSource.Width;
                        bitmapSource = new TransformedBitmap
                        (
                            bitmapSource,
                            new ScaleTransform(scale, scale));
                    }
                    if (bitmapSource.Height > 260)
                    {
                        double scale = 260 / bitmapSource.Height;
                        bitmapSource = new TransformedBitmap
                        (
                            bitmapSource,
                            new ScaleTransform(scale, scale));
                    }
                    break;
            }
        }

        /// <summary>
        /// フレームレスデータ保存時のローディングリング処理
        /// </summary>
        /// <param name="loadSave"></param>
        /// <param name="messageResult"></param>
        private void saveFrameLessData_LoadingRing(bool loadSave, bool? messageResult)
        {
            // saveFrameLessData runs inside the loading ring's DoWork handler with the same
            // arguments; ShowDialog blocks until the ring closes, and the ring is disposed on
            // leaving the using block.
            using (FormLoadingRing fr = new FormLoadingRing(new DoWorkEventHandler((sender2, e2) =>
            {
                saveFrameLessData(loadSave, messageResult);
            }),
                                                            null))
            {
                // Centers the ring on this window. Example: a top-left corner at screen point
                // (100, 50), a 1200×800 window and a 200×100 ring give (100 + 600 − 100, 50 + 400
                // − 50) = (600, 400).
                System.Windows.Point p = this.PointToScreen(new System.Windows.Point(0, 0));
                fr.Location = new System.Drawing.Point((int)(p.X + (this.Width / 2) - fr.Width / 2),
                                     (int)(p.Y + (this.Height / 2) - fr.Height / 2));
                fr.ShowDialog();

            }
        }
    }

}
