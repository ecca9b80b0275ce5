/*
 * Builds the sheet-sorting window's grid of answer-sheet thumbnails and handles what the user does
 * with them. sheetImageCreate walks rows of NamelistDt and, for each row, makes a front item and
 * an optional back item (through createUcFrameLessSheetListViewItem, or as blank placeholders), a
 * name label, a lock button and an up/down button, then passes them to createFrameLessBingding.
 * Every list-view item is wired to the same delete, rotate, double-click and Ctrl-zoom handlers
 * defined here. Each item keeps its rotation in nowRotation, which is measured against the
 * per-side base angles in angles; an ImageFileOrderNumber of -1 marks an item that has no image to
 * show. Deletions queue up in deleteItemList and reach the database only through BtnSave_Click,
 * and closing the window runs DisposeAll.
 */
using Core;
using CommonReaderUI;
using Definition;
using static Definition.Enums;
using DigiRakuBL;
using DigiRakuCore;
using DigiRakuIF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CommonSettingIF;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Text;

namespace DigiRakuUI
{
    /// <summary>
    /// FormFrameLessSheetSort.xaml の相互作用ロジック
    /// </summary>
    public partial class FormFrameLessSheetSort : Window
    {
        /// <summary>
        /// シートイメージを生成し、リスト項目を返します
        /// </summary>
        /// <param name="sheetPage">シートページ</param>
        /// <param name="bgWorker">プログレスバー用背景ワーカー</param>
        /// <param name="startIndex">データテーブル開始indexNo</param>
        /// <param name="endIndex">データテーブル終了indexNo＋1</param>
        /// <param name="count">行カウント</param>
        /// <returns>作成したシートイメージ</returns>
        private List<FrameLessBindingItem> sheetImageCreate(int sheetPage, BackgroundWorkerCustom bgWorker, int startIndex, int endIndex, int count)
        {
            // Nothing in this method adds to the list directly; it is passed to
            // createFrameLessBingding for each row and is returned only when every row succeeds.
            List<FrameLessBindingItem> newFrameLessBindingItemList = new List<FrameLessBindingItem>();
            try
            {
                // For single-sided sheets the back-image column of the grid is hidden; nothing
                // here makes it visible again for a later two-sided call.
                if (sheetPage == 1)
                {
                    dgColBack.Visibility = System.Windows.Visibility.Collapsed;
                }

                // endIndex is exclusive, so startIndex 10 and endIndex 15 handles rows 10 to 14;
                // count runs alongside i and feeds the control names, so the two need not be
                // equal.
                for (int i = startIndex; i < endIndex; i++)
                {
                    //UcFrameLessSettingが空のものはImageの色セットを無しにする（gridBackgroundカラー設定）
                    //番号とか名前の設定欄を表示しない用に。
                    bool isNoSetting = false;

                    //テストフォルダ
                    string testFolderPath = Path.Combine(ConfigControler.GetUserConfigValue(ConstSettings.ConstSettingsKey.RootSaveDirectoryPath), "Tests",dataUnitID.ToString(), ConstSettings.ConstFolderName.Image);

                    //ファイルパス
                    string imagePath = Path.Combine(testFolderPath, NamelistDt.Rows[i]["frontFileName"].ToString());

                    // A lock button is made for every row, placeholders included, and it is named
                    // with the same prefix and count as the up/down button built further down.
                    UcFrameLessLock ucFrameLessBtn = new UcFrameLessLock(this);

                    ucFrameLessBtn.Name = "ucFrameLessUpAndDownBtn_" + count.ToString();
                    ucFrameLessBtn.event_LockOrUnLock += new EventHandler(event_SheetLockOrUnLock);

                    bool isLocked = false;
                    // An empty isLocked cell counts as unlocked; any other text goes through
                    // Convert.ToBoolean, which accepts only "True" or "False" and otherwise
                    // throws, which sends the whole batch to the catch below.
                    if (NamelistDt.Rows[i]["isLocked"].ToString() !="")
                    {
                        isLocked = Convert.ToBoolean(NamelistDt.Rows[i]["isLocked"].ToString());
                    }

                    if (isLocked)
                    {
                        setUcFrameLessLock(ucFrameLessBtn,true);
                        
                    }

                    // isDeleted follows the same empty-means-false rule; deleted rows still get
                    // items, but no images are loaded for them.
                    bool isDeleted = false;

                    if (NamelistDt.Rows[i]["isDeleted"].ToString() != "")
                    {
                        isDeleted = Convert.ToBoolean(NamelistDt.Rows[i]["isDeleted"].ToString());
                    }

                    System.Data.DataRow imageFileDr = NamelistDt.Rows[i];
                    // A row whose frontFileName is blank or whitespace gets placeholder items and
                    // no file is opened; the test looks only at the front name, so such a row also
                    // gets a blank back placeholder even when backFileName is set.
                    if (NamelistDt.Rows[i]["frontFileName"].ToString().Trim() != "") {
                        
                        UcFrameLessSheetListViewItem ucframelessListviewItem1 = createUcFrameLessSheetListViewItem(imagePath, 1, count, FrameLessSheetWherePage.onePage, imageFileDr, isDeleted);
                        // angles[0] is the base rotation for front pages and angles[1] for back
                        // pages; all four image layers of the item start at that angle.
                        createRotationListviewItem(angles[0], ucframelessListviewItem1);

                        //FrameLessメイン名簿に当該生徒の名前があリ、連携している試験でない場合
                        var dataRow = NamelistDt.Rows[i];

                        UcFrameLessNameListSetting ucFrameLessSetting = createFrameLessNameListSetting(i, ref dataRow,isDeleted);
                        
                        UcFrameLessUpAndDownBtn ucFrameLessSheetIdImageBtn = new UcFrameLessUpAndDownBtn(isDeleted);
                        ucFrameLessSheetIdImageBtn.Name = "ucFrameLessUpAndDownBtn_" + count.ToString();
                        setUcFrameLessUpAndDownBtnEventAdd(ref ucFrameLessSheetIdImageBtn);
                        // Only sheetPage 2 builds a back item; for any other value the back slot
                        // is passed as null.
                        if(sheetPage == 2) {
                            string imagePathBack = Path.Combine(testFolderPath, NamelistDt.Rows[i]["backFileName"].ToString());
                            UcFrameLessSheetListViewItem ucframelessListviewItem2 = createUcFrameLessSheetListViewItem(imagePathBack, 2, count, FrameLessSheetWherePage.twoPage, imageFileDr, isDeleted);
                            createRotationListviewItem(angles[1], ucframelessListviewItem2);
                            // Every call in this method passes -1 and true for these two
                            // arguments.
                            createFrameLessBingding(count, ucframelessListviewItem1, ucFrameLessSetting, isNoSetting, ucFrameLessSheetIdImageBtn, newFrameLessBindingItemList, ucFrameLessBtn, -1, ucframelessListviewItem2, true);
                        }
                        else {
                            createFrameLessBingding(count, ucframelessListviewItem1, ucFrameLessSetting, isNoSetting, ucFrameLessSheetIdImageBtn, newFrameLessBindingItemList, ucFrameLessBtn, -1, null, true);
                        }
                    }
                    else {
                        // The placeholder's grid is collapsed and it is flagged as deleted, but it
                        // gets the same handlers as a real item. Its ImageFilePath is never
                        // assigned, and ImageFileOrderNumber -1 makes double-click skip it.
                        UcFrameLessSheetListViewItem ucframelessListviewItem1 = new UcFrameLessSheetListViewItem(this);
                        ucframelessListviewItem1.GridControl.Visibility = Visibility.Collapsed;
                        ucframelessListviewItem1.IsDeleteFalg = true;
                        ucframelessListviewItem1.Name = "sheetListboxItem" + ((int)FrameLessSheetWherePage.onePage).ToString() + "_" + count.ToString();
                        ucframelessListviewItem1.event_Delete += new EventHandler(event_Delete);
                        ucframelessListviewItem1.event_RightRotation += new EventHandler(event_RightRotation);
                        ucframelessListviewItem1.event_LeftRotation += new EventHandler(event_LeftRotation);
                        ucframelessListviewItem1.MouseDoubleClick += new MouseButtonEventHandler(ListView_MouseDoubleClick);
                        ucframelessListviewItem1.MouseLeave += new MouseEventHandler(ClipGrid_MouseLeave);
                        ucframelessListviewItem1.MouseMove += new MouseEventHandler(ClipGrid_MouseMove);
                        ucframelessListviewItem1.MouseEnter += new MouseEventHandler(ClipGrid_MouseEnter);
                        ucframelessListviewItem1.frameLessSheetWherePage = FrameLessSheetWherePage.onePage;
                        // -1 in both order numbers marks an item with no image file; no rotation
                        // is applied to placeholders.
                        ucframelessListviewItem1.ImageFileOrderNumber = -1;
                        ucframelessListviewItem1.SheetOrderNumber = -1;

                        //FrameLessメイン名簿に当該生徒の名前があリ、連携している試験でない場合
                        UcFrameLessNameListSetting ucFrameLessSetting = new UcFrameLessNameListSetting();
                        // rowIndex ties the label back to its NamelistDt row.
                        ucFrameLessSetting.rowIndex = i;

                        //Gridに表示するデータをセット
                        string str = "";
                        if (downloadDataEntity_GGLCLSRM == null || !downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
                        {
                            foreach (string keyName in keyNames)
                            {
                                if (NamelistDt.Columns.Contains(keyName))
                                {
                                    switch (keyName)
                                    {
                                        case "年":
                                            str += NamelistDt.Rows[i][keyName].ToString() + "年";
                                            break;
                                        case "クラス":
                                            str += NamelistDt.Rows[i][keyName].ToString() + "組";
                                            break;
                                        case "番号":
                                            str += NamelistDt.Rows[i][keyName].ToString() + "番";
                                            break;
                                        case "氏名":
                                            str += "\u3000" + NamelistDt.Rows[i][keyName].ToString();
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With the linked list only 氏名 is shown; this indexer throws if that
                            // column is missing.
                            str += NamelistDt.Rows[i]["氏名"].ToString();
                        }

                        ucFrameLessSetting.lblGrade.Content = str;

                        // In both branches the up/down button is built from the row's isDeleted
                        // flag.
                        UcFrameLessUpAndDownBtn ucFrameLessSheetIdImageBtn = new UcFrameLessUpAndDownBtn(isDeleted);
                        ucFrameLessSheetIdImageBtn.Name = "ucFrameLessUpAndDownBtn_" + count.ToString();
                        setUcFrameLessUpAndDownBtnEventAdd(ref ucFrameLessSheetIdImageBtn);
                        // The back placeholder mirrors the front one but is named with the twoPage
                        // number, for example "sheetListboxItem2_5" when count is 5.
                        if(sheetPage == 2) {
                            UcFrameLessSheetListViewItem ucframelessListviewItem2 = new UcFrameLessSheetListViewItem(this);
                            ucframelessListviewItem2.GridControl.Visibility = Visibility.Collapsed;
                            ucframelessListviewItem2.IsDeleteFalg = true;
                            ucframelessListviewItem2.Name = "sheetListboxItem" + ((int)FrameLessSheetWherePage.twoPage).ToString() + "_" + count.ToString();
                            ucframelessListviewItem2.event_Delete += new EventHandler(event_Delete);
                            ucframelessListviewItem2.event_RightRotation += new EventHandler(event_RightRotation);
                            ucframelessListviewItem2.event_LeftRotation += new EventHandler(event_LeftRotation);
                            ucframelessListviewItem2.MouseDoubleClick += new MouseButtonEventHandler(ListView_MouseDoubleClick);
                            ucframelessListviewItem2.MouseLeave += new MouseEventHandler(ClipGrid_MouseLeave);
                            ucframelessListviewItem2.MouseMove += new MouseEventHandler(ClipGrid_MouseMove);
                            ucframelessListviewItem2.MouseEnter += new MouseEventHandler(ClipGrid_MouseEnter);
                            ucframelessListviewItem2.frameLessSheetWherePage = FrameLessSheetWherePage.twoPage;
                            ucframelessListviewItem2.ImageFileOrderNumber = -1;
                            ucframelessListviewItem2.SheetOrderNumber = -1;
                            createFrameLessBingding(count, ucframelessListviewItem1, ucFrameLessSetting, isNoSetting, ucFrameLessSheetIdImageBtn, newFrameLessBindingItemList, ucFrameLessBtn, -1, ucframelessListviewItem2, true);
                        }
                        else {
                            createFrameLessBingding(count, ucframelessListviewItem1, ucFrameLessSetting, isNoSetting, ucFrameLessSheetIdImageBtn, newFrameLessBindingItemList, ucFrameLessBtn, -1, null, true);
                        }
                    }

                    // count moves forward once per row in every branch, and the progress bar moves
                    // by one.
                    count++;
                    bgWorker.ImageProgress_AddValue(1);
                    // Pushes a nested dispatcher loop so that work queued above Background
                    // priority, such as layout, rendering and the progress bar update, runs before
                    // the next row. ExitFrame is queued at Background priority with this frame as
                    // its argument.
                    DispatcherFrame frame = new DispatcherFrame();
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
                    Dispatcher.PushFrame(frame);
                }
                return newFrameLessBindingItemList;
            }
            catch (Exception ex)
            {
                // Any failure ends up here, including the rethrown exceptions from
                // createUcFrameLessSheetListViewItem. A full collection runs, then pending
                // finalizers, then a second collection that picks up objects released by those
                // finalizers.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
                // Logging and the message box run through this window's dispatcher.
                Dispatcher.Invoke(new Action(() =>
                {
                    string logPath = ConfigControler.GetUserConfigValue(ConstSettings.ConstSettingsKey.RootSaveDirectoryPath);
                    // The log goes under the configured root save folder, or under the desktop
                    // when that setting is null or the folder does not exist.
                    if (logPath == null || !Directory.Exists(logPath))
                    {
                        logPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    logPath = Path.Combine(logPath, ConstSettings.ConstFolderName.Log);
                    OutputException.OutputExceptionFile(ex, logPath, true);
                    Core.Forms.ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue(ConstSettings.ConstSettingsKey.ApplicationDisplayName),
                        "組み合わせ確認画面表示の処理に失敗しました。",
                        ex.ToString());

                    // Close raises Window_Closing, which runs DisposeAll; if that throws, the
                    // close is cancelled and the window stays open.
                    Close();
                    return;
                }));
                // After a failure the caller gets null rather than a partial list.
                return null;
            }
        }

        /// <summary>
        ///シートリストボックス作成処理
        /// </summary>
        /// <param name="imagePath">イメージファイル名</param>
        /// <param name="itemNumber">シート番号</param>
        /// <param name="count">作成回数</param>
        /// <param name="frameLessSheetWherePage">裏表フラグ</param>
        /// <param name="imageFileDr">[ImageFile]List<DataRow></param>
        /// <returns></returns>
        private UcFrameLessSheetListViewItem createUcFrameLessSheetListViewItem(string imagePath, int itemNumber,int count, FrameLessSheetWherePage frameLessSheetWherePage, System.Data.DataRow imageFileDr, bool isDeleteSheet)
        {
            // The item is created before the try so that this same instance is returned; on
            // failure an exception is thrown instead of returning anything.
            UcFrameLessSheetListViewItem ucframelessListviewItem = new UcFrameLessSheetListViewItem(this);
            try
            {
                //値設定
                int rotationNo = itemNumber - 1;

                string filePathColStr = "frontFileName";
                string imageFileOrderNumberColStr = "frontImageFileOrderNumber";
                if (itemNumber == 2)
                {
                    filePathColStr = "backFileName";
                    imageFileOrderNumberColStr = "backImageFileOrderNumber";
                }
                // Field<long> needs a non-null integer sheetOrderNumber; a DBNull value throws
                // here, and the catch below reports it.
                ucframelessListviewItem.SheetOrderNumber = imageFileDr.Field<long>("sheetOrderNumber");

                // Deleted sheets skip all image loading and end up collapsed and flagged like
                // placeholders, but they still get their order numbers, name and handlers.
                if (!isDeleteSheet && imagePath != "")
                {
                    // The thumbnail source is cut from the sheetRec area of the file.
                    BitmapSource zoomImageSouce = ImageControler.GetImageSouce_FreamLessSheetView(imagePath,this.sheetRec , 20, 20, 0, 0.3, 0.3);

                    BitmapSource numberBitmapSource = null;

                    // Number and name crops use the first rectangle configured for this side; a
                    // side with no entry in numberRectList or nameRectList gets a null source and
                    // its rect stays unset.
                    if (numberRectList.ContainsKey(itemNumber)) {
                        ucframelessListviewItem.NumberRect = numberRectList[itemNumber][0];
                        numberBitmapSource = ImageControler.GetImageSouce(imagePath, numberRectList[itemNumber][0], 96, 96, false);
                        // The crop is adjusted for this side's base angle, the same angle the
                        // item's layers start at.
                        rescaleNumberRectOrNameRect(angles[rotationNo], ref numberBitmapSource);
                    }

                    BitmapSource nameBitmapSource = null;

                    if (nameRectList.ContainsKey(itemNumber)) {
                        nameBitmapSource = ImageControler.GetImageSouce(imagePath, nameRectList[itemNumber][0], 96, 96, false);
                        ucframelessListviewItem.NameRect = nameRectList[itemNumber][0];
                        rescaleNumberRectOrNameRect(angles[rotationNo], ref nameBitmapSource);
                    }
                    
                    ucframelessListviewItem.FileName =imageFileDr.Field<string>(filePathColStr);
                    ucframelessListviewItem.NewListboxItem(zoomImageSouce,
                                                           numberBitmapSource,
                                                           nameBitmapSource,
                                                           angles[rotationNo],
                                                           listViewItemWidth, listViewItemHeight);

                    // ImageFilePath is set only after a successful load; the rotation handler
                    // checks it for null before doing anything.
                    ucframelessListviewItem.ImageFilePath = imagePath;

                    // The local references are dropped before the finally block forces a
                    // collection.
                    numberBitmapSource = null;
                    nameBitmapSource = null;
                }
                else {
                    ucframelessListviewItem.GridControl.Visibility = Visibility.Collapsed;
                    ucframelessListviewItem.IsDeleteFalg = true;
                }

                //listBoxItem名は名簿の行数（削除の際、復活等の介して再び見るとき判断する
                ucframelessListviewItem.Name = "sheetListboxItem" + itemNumber.ToString() + "_" + count.ToString();
                // Every item sends its events to this window's handlers; the placeholder code in
                // sheetImageCreate repeats this same list.
                ucframelessListviewItem.event_Delete += new EventHandler(event_Delete);
                ucframelessListviewItem.event_RightRotation += new EventHandler(event_RightRotation);
                ucframelessListviewItem.event_LeftRotation += new EventHandler(event_LeftRotation);
                ucframelessListviewItem.MouseDoubleClick += new MouseButtonEventHandler(ListView_MouseDoubleClick);
                ucframelessListviewItem.MouseLeave += new MouseEventHandler(ClipGrid_MouseLeave);
                ucframelessListviewItem.MouseMove += new MouseEventHandler(ClipGrid_MouseMove);
                ucframelessListviewItem.MouseEnter += new MouseEventHandler(ClipGrid_MouseEnter);
                ucframelessListviewItem.frameLessSheetWherePage = frameLessSheetWherePage;
                // Deleted sheets still carry their real image file order number here; only
                // event_Delete sets it to -1.
                ucframelessListviewItem.ImageFileOrderNumber = imageFileDr.Field<long>(imageFileOrderNumberColStr);
                
            }
            catch (Exception ex)
            {
                // If the file exists, the message becomes the original message followed by "||
                // 対象ファイル（path）", with the original exception kept as inner. If the file is absent,
                // a FileNotFoundException naming the path is thrown, whatever the underlying error
                // was.
                if (File.Exists(imagePath))
                {
                    StringBuilder exMsg = new StringBuilder();
                    exMsg.Append(ex.Message);
                    exMsg.Append(" || ");
                    exMsg.Append("対象ファイル");
                    exMsg.Append("（");
                    exMsg.Append(imagePath);
                    exMsg.Append("）");
                    throw new Exception(exMsg.ToString(), ex);
                }
                else
                {
                    StringBuilder exMsg = new StringBuilder();
                    exMsg.Append("ファイル");
                    exMsg.Append("（");
                    exMsg.Append(imagePath);
                    exMsg.Append("）");
                    exMsg.Append("が見つかりません。");
                    throw new FileNotFoundException(exMsg.ToString(), ex);
                }
            }
            finally 
            {
                // A full collection, the finalizers and a second collection run after every item,
                // whether or not it failed.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }

            return ucframelessListviewItem;
        }

        /// <summary>
        /// Opens a modal viewer of one sheet image at the item's current rotation; it does nothing
        /// while isBtnControlling is set.
        /// </summary>
        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (!isBtnControlling) {
                var selectedItem = (UcFrameLessSheetListViewItem)sender;
                // Drag state is reset before the checks, even when the item turns out to have no
                // image.
                ResetDragDrop();
                // ImageFileOrderNumber -1 marks placeholders and deleted sheets, which have
                // nothing to show.
                if (selectedItem != null && selectedItem.ImageFileOrderNumber != -1 && selectedItem.ImageFilePath != null) {
                    var imagePathList = new List<Tuple<string, int>>();
                    // Looks up the page's stored angle through the image file's scannedDataPageID.
                    var imageDr = scannedDataEntity.GetImageFile((int)selectedItem.ImageFileOrderNumber);
                    string path = selectedItem.ImageFilePath;
                    int agnle = Convert.ToInt32(scannedDataEntity.GetScannedDataPage(Convert.ToInt32(imageDr["scannedDataPageID"]))["angle"]);
                    imagePathList.Add(new Tuple<string, int>(path, agnle));


                    var imageList = new List<System.Drawing.Image>();
                    foreach (var filePath in imagePathList) {
                        // The whole file is loaded into a GDI+ bitmap; the bitmaps are passed to
                        // FormShowSheetImage and are not disposed in this method.
                        System.Drawing.Image singleImage = new Bitmap(filePath.Item1);

                        int angle = filePath.Item2;
                        // nowRotation wins whenever it differs from the stored angle, so the angle
                        // used always equals nowRotation; for example, stored 0 and nowRotation
                        // 270 rotates the bitmap by 270.
                        if (filePath.Item2 != selectedItem.nowRotation) {
                            angle = selectedItem.nowRotation;
                        }

                        // Negative angles map to their positive equivalents, so -90 is treated as
                        // 270; any value not listed leaves the image unrotated.
                        switch (angle) {
                            case 0:
                                singleImage.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipNone);
                                break;
                            case 90:
                            case -270:
                                singleImage.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                                break;
                            case 180:
                            case -180:
                                singleImage.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                                break;
                            case 270:
                            case -90:
                                singleImage.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                                break;
                        }

                        imageList.Add(singleImage);
                    }

                    var formSheet = new FormShowSheetImage(imageList) {
                        Text = "答案確認"
                    };
                    // ShowDialog blocks until the viewer is closed.
                    formSheet.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Deletes one side of a sheet after a Yes/No prompt whose default answer is No; the
        /// database is not touched until BtnSave_Click saves.
        /// </summary>
        public void event_Delete(object sender, EventArgs e) {
            var selectItem = sender as UcFrameLessSheetListViewItem;
            if (selectItem != null && System.Windows.MessageBox.Show(this, "削除してもよろしいですか？", ConfigControler.GetAppConfigValue(ConstSettings.ConstSettingsKey.ApplicationDisplayName), MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // The grid's ItemsSource is cast to the ObservableCollection of binding items, so
                // the grid must be bound to that type.
                var frameLessBindingItemList = (ObservableCollection<FrameLessBindingItem>)dataGrid.ItemsSource;

                if (selectItem.frameLessSheetWherePage == FrameLessSheetWherePage.onePage) {
                    //Frontにいるので操作としては(Front,1)になる
                    FrameLessBindingItem selectItemFlbItem = getFrameLessBindingItem(selectItem, true);
                    int index = frameLessBindingItemList.IndexOf(selectItemFlbItem);

                    // removeFlbItem returns the thumbnail that takes the front item's place in
                    // this row.
                    selectItemFlbItem.ImageTumbnailFront = removeFlbItem(frameLessBindingItemList, selectItemFlbItem.ImageTumbnailFront);

                    // The row is removed and then reinserted at its old index, which raises
                    // collection change notifications so the grid redraws it with the new
                    // thumbnail.
                    frameLessBindingItemList.Remove(selectItemFlbItem);

                    selectItemFlbItem.ImageTumbnailFront.IsDeleteFalg = true;
                    DeleteItem deleteItem = new DeleteItem();
                    // The deletion is recorded by sheet order number and side; a non-empty
                    // deleteItemList makes BtnSave_Click write to the database.
                    deleteItem.SheetOrderNumber = selectItemFlbItem.ImageTumbnailFront.SheetOrderNumber;
                    deleteItem.WherePage = FrameLessSheetWherePage.onePage;
                    deleteItemList.Add(deleteItem);
                    // Setting -1 makes double-click ignore this item from now on.
                    selectItemFlbItem.ImageTumbnailFront.ImageFileOrderNumber = -1;

                    frameLessBindingItemList.Insert(index, selectItemFlbItem);
                }
                else {

                    // The back side follows the same steps but records twoPage.
                    FrameLessBindingItem selectItemFlbItem = getFrameLessBindingItem(selectItem, true);
                    int index = frameLessBindingItemList.IndexOf(selectItemFlbItem);

                    selectItemFlbItem.ImageTumbnailBack = removeFlbItem(frameLessBindingItemList, selectItemFlbItem.ImageTumbnailBack);

                    frameLessBindingItemList.Remove(selectItemFlbItem);

                    selectItemFlbItem.ImageTumbnailBack.IsDeleteFalg = true;

                    DeleteItem deleteItem = new DeleteItem();
                    deleteItem.SheetOrderNumber = selectItemFlbItem.ImageTumbnailBack.SheetOrderNumber;
                    deleteItem.WherePage = FrameLessSheetWherePage.twoPage;
                    deleteItemList.Add(deleteItem);
                    selectItemFlbItem.ImageTumbnailBack.ImageFileOrderNumber = -1;

                    frameLessBindingItemList.Insert(index, selectItemFlbItem);
                }
                // Up/down button enablement is recalculated after the rows change.
                setUpDownBtnEnable();
            }
        }

        /// <summary>
        /// Sets the starting rotation on all four layers and records it as nowRotation; unlike
        /// rotationListviewItem, it does not reload the number or name crops.
        /// </summary>
        private void createRotationListviewItem(int angle, UcFrameLessSheetListViewItem ucListViewItem)
        {
            ucListViewItem.nowRotation = angle;
            ucListViewItem.imageZoom.LayoutTransform = new RotateTransform(angle);
            ucListViewItem.imageTumbnail.LayoutTransform = new RotateTransform(angle);
            ucListViewItem.imgNumberImage.LayoutTransform = new RotateTransform(angle);
            ucListViewItem.imgNameImage.LayoutTransform = new RotateTransform(angle);
        }
        /// <summary>
        /// Turns an item clockwise by angle from nowRotation; 90 and 270 are the values passed in.
        /// Any other value leaves the angle unchanged, but the crops are still rebuilt.
        /// </summary>
        private void rotationListviewItem(int angle, UcFrameLessSheetListViewItem ucListViewItem)
         {
            

            // 1 selects the front base angle, angles[0]; back items switch to 2.
            int rotationNo = 1;
            

            // Items without a loaded file are left untouched.
            if (ucListViewItem.ImageFilePath != null)
            {
                int nowAngle = ucListViewItem.nowRotation;

                switch (angle)
                {
                    case 90:
                        nowAngle += 90;
                        break;
                    case 180:
                        nowAngle += 180;
                        break;
                    case 270:
                        nowAngle += 270;
                        break;
                }
                // Wraps past a full turn, so 180 + 270 = 450 becomes 90; 270 + 90 = 360 is not
                // above 360 and is handled by the branch below.
                if (nowAngle > 360)
                {
                    nowAngle -= 360;
                }

                //裏かどうか
                if (ucListViewItem.frameLessSheetWherePage == FrameLessSheetWherePage.twoPage)
                {
                    rotationNo = 2;
                }

                //表示画像が360度になった時
                if (nowAngle == 360)
                {
                    // A full turn is stored as 0, but nowAngle keeps the value 360 for the crop
                    // calculation below.
                    ucListViewItem.nowRotation = 0;
                    ucListViewItem.imageZoom.LayoutTransform = new RotateTransform(0);
                    ucListViewItem.imageTumbnail.LayoutTransform = new RotateTransform(0);
                }
                else
                {
                    // Only the zoom and thumbnail layers get the total angle here; the number and
                    // name layers are handled separately below.
                    ucListViewItem.nowRotation = nowAngle;
                    ucListViewItem.imageZoom.LayoutTransform = new RotateTransform(nowAngle);
                    ucListViewItem.imageTumbnail.LayoutTransform = new RotateTransform(nowAngle);
                }

                // Turns the total into an angle relative to this side's base. Base 90 with a total
                // of 180 gives 90, a full turn from base 90 gives 360 - 90 = 270, and base 270
                // with a total of 180 gives -90.
                if (angles[(rotationNo - 1)] != 0)
                {
                    nowAngle -= angles[(rotationNo - 1)];
                }

                if (ucListViewItem.imgNumberImage.Source != null)
                {

                    // The number crop is rebuilt from the file at the relative angle; only when
                    // that angle is 0 is its layout transform reset to the base angle, otherwise
                    // the earlier transform stays.
                    ucListViewItem.imgNumberImage.Source = ImageControler.GetImageSouce_FreamLessSheetView_RotationChange(ucListViewItem.ImageFilePath, ucListViewItem.NumberRect, 96, 96, nowAngle, 1, 1);
                    if (nowAngle == 0)
                    {
                        ucListViewItem.imgNumberImage.LayoutTransform = new RotateTransform(angles[(rotationNo - 1)]);
                    }
                }

               if (ucListViewItem.imgNameImage.Source != null)
               {
                    // The name crop follows the same rule as the number crop.
                    ucListViewItem.imgNameImage.Source = ImageControler.GetImageSouce_FreamLessSheetView_RotationChange(ucListViewItem.ImageFilePath, ucListViewItem.NameRect, 96, 96, nowAngle, 1, 1);
                    if (nowAngle == 0)
                    {
                        ucListViewItem.imgNameImage.LayoutTransform = new RotateTransform(angles[(rotationNo - 1)]);
                    }
                }
            }
        }

        /// <summary>
        /// A positive RotateTransform turns clockwise, so this is a quarter turn to the right.
        /// </summary>
        public void event_RightRotation(object sender, EventArgs e)
        {
            var selectItem = sender as UcFrameLessSheetListViewItem;
            rotationListviewItem(90, selectItem);
        }


        public void event_LeftRotation(object sender, EventArgs e)
        {
            var selectItem = sender as UcFrameLessSheetListViewItem;
            // 270 clockwise gives the same result as a quarter turn to the left.
            rotationListviewItem(270, selectItem);
        }

        /// <summary>
        /// Releases resources through DisposeAll; if that throws, the error is logged and shown,
        /// and e.Cancel keeps the window open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) {
            try {
                DisposeAll();
            }
            catch (Exception ex) {
                string logPath = ConfigControler.GetUserConfigValue(ConstSettings.ConstSettingsKey.RootSaveDirectoryPath);
                if (logPath == null || !Directory.Exists(logPath)) {
                    logPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                logPath = Path.Combine(logPath, ConstSettings.ConstFolderName.Log);
                OutputException.OutputExceptionFile(ex, logPath, true);
                Core.Forms.ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue(ConstSettings.ConstSettingsKey.ApplicationDisplayName),
                    "組み合わせ確認画面の処理に失敗しました。",
                    ex.ToString());

                e.Cancel = true;
            }
        }

        private void ClipGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            // While a drag is in progress the zoom lens is left alone.
            if (IsDragging)
            {
                return;
            }
            var selectItem = sender as UcFrameLessSheetListViewItem;
            if (selectItem.imageZoom.Source != null)
            {
                // Drops the full-size zoom bitmap and forces a collection, so zoomfiter loads it
                // from the file again on the next Ctrl hover.
                selectItem.imageZoom.Source = null;
                Console.Out.Flush();
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            selectItem.ClipGrid.Visibility = Visibility.Hidden;

        }

        private void ClipGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsDragging)
            {
                return;
            }
            var selectItem = sender as UcFrameLessSheetListViewItem;

            // Only the left Ctrl key turns on the lens; while it is held the lens follows the
            // pointer, and releasing it hides the lens at the next move.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                zoomfiter(selectItem, e);
                if (selectItem.ClipGrid.Visibility == Visibility.Hidden)
                {
                    selectItem.ClipGrid.Visibility = Visibility.Visible;
                }
            }
            else
            {
                selectItem.ClipGrid.Visibility = Visibility.Hidden;
            }
        }
        private void ClipGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (IsDragging)
            {
                return;
            }
            // Works like the move handler, except that entering without Ctrl leaves the lens
            // visibility as it is.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                var selectItem = sender as UcFrameLessSheetListViewItem;
                zoomfiter(selectItem, e);
                if (selectItem.ClipGrid.Visibility == Visibility.Hidden)
                {
                    selectItem.ClipGrid.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Loads the zoom source once per hover, centres the scale transform on the pointer and
        /// clips to an 80 by 80 square around it; a pointer at (100, 50) gives Rect(60, 10, 80,
        /// 80).
        /// </summary>
        private void zoomfiter(UcFrameLessSheetListViewItem ucListViewItem, MouseEventArgs e)
        {
            if (ucListViewItem.imageZoom.Source == null)
            {
                 ucListViewItem.imageZoom.Source = ImageControler.GetImageSouce_FreamLessSheetView(ucListViewItem.ImageFilePath ,this.sheetRec , 96, 96, 0, 1, 1);
                }

            var pnt = e.GetPosition(ucListViewItem.ClipGrid);
            var x = pnt.X;
            var y = pnt.Y;

            // The pointer position is in ClipGrid coordinates, so the magnification centre and the
            // clip square stay in the same space.
            ucListViewItem.ScaleTr.CenterX = x;
            ucListViewItem.ScaleTr.CenterY = y;

            ucListViewItem.ClipRctGeo.Rect = new Rect(x - 40, y - 40, 80, 80);
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e) {
            var errMsgStrList = new List<string>();
            // checkErrorData returns true when it finds problems; the messages are joined with no
            // separator, so any line breaks have to come from the messages themselves.
            if (checkErrorData(ref errMsgStrList)) {
                string showMsg = "";
                foreach (var sortErrMsg in errMsgStrList) {
                    showMsg += sortErrMsg;
                }

                System.Windows.MessageBox.Show(this, showMsg, ConfigControler.GetAppConfigValue(ConstSettings.ConstSettingsKey.ApplicationDisplayName), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else {
                // checkChangeDatas runs before reScanDataList, changeDataList and
                // changeFileOrderNumber are read below.
                checkChangeDatas();

                if (reScanDataList.Count > 0) {
                    //確認メッセージ
                    //回転もしくはオモテ面とウラ面の入れ替えリストが0以上なら
                    //回転もしくはおもて面とウラ面の入れ替えを行った（全シート，生徒ごとの採点結果はすべて未採点になります）
                    //文字認識判定を行いますか
                    System.Nullable<bool> result = ReScanMessageShow("回転もしくはオモテ面とウラ面の入れ替えを行ったシート画像があります。", "それらの採点結果はすべて", "未採点", "になります。", "文字認識，空欄不正解の判定処理のためにシートの再読み取りを行いますか？\n※「はい」をクリック：シートの再読み取りを行います。\n\u3000「いいえ」をクリック：すべて未採点になります。\n\u3000「キャンセル」をクリック：保存をキャンセルします。");

                    // Yes writes the database, rescans the images, saves and closes the window. A
                    // null result (Cancel) matches neither branch, so nothing is saved and the
                    // window stays open.
                    if (result == true) {
                        scannedDataEntity.UpdateDataBase();
                        imageFileReScan();

                        // The dialog result is passed through as the second argument.
                        saveFrameLessData_LoadingRing(false, result);

                        Close();
                    }
                    else if (result == false) {
                        // No saves without rescanning, then clears the scoring results of every
                        // changed image, and its individual cell values too when useScorerSetting
                        // is on; the second UpdateDataBase writes those clears.
                        scannedDataEntity.UpdateDataBase();

                        saveFrameLessData_LoadingRing(false, result);

                        foreach (long fileOrderNumber in changeFileOrderNumber) {
                            clearScoringResults(fileOrderNumber);
                            //個人間の点数設定を時はそれも削除
                            if (useScorerSetting) {
                                scannedDataEntity.DeleteIndividualCellValue(fileOrderNumber);
                            }
                        }

                        //DataBase反映
                        scannedDataEntity.UpdateDataBase();
                        Close();
                    }
                }
                else {
                    // When there was no rotation or side swap, the database is written only if
                    // something changed or was deleted; in every case the window then closes.
                    if (changeDataList.Count > 0 || deleteItemList.Count > 0) {
                        scannedDataEntity.UpdateDataBase();

                        saveFrameLessData_LoadingRing(false, false);
                        Close();
                    }
                    else {
                        Close();
                    }
                }

            }
        }
    }
}
