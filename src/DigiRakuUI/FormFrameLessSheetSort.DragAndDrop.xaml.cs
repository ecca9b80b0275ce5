/*
 * Lets the user reorder scanned answer sheets in the sorting window's data grid by dragging whole
 * rows or single front/back thumbnail cells, and shifts unlocked sheets down into lower rows. A
 * mouse-down on the grid records a dragged row (DraggedItem) or a dragged cell (DraggedCellItem)
 * and sets IsDragging. Mouse moves place the drag popup and scroll the grid near its edges.
 * Mouse-up swaps thumbnails between rows through replaceImageTumbnail, which also rewrites the
 * image-file records in scannedDataEntity, and ends in ResetDragDrop. mainFrameLessBindingItems is
 * the list bound to dataGrid, and its row No values are 1-based while list indexes are 0-based.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Core;


using Definition;
using static Definition.Enums;
using DigiRakuIF;
using System.IO;

namespace DigiRakuUI
{
    /// <summary>
    /// FormFrameLessSheetSort.xaml の相互作用ロジック
    /// </summary>
    public partial class FormFrameLessSheetSort : Window
    {
        /// <summary>
        /// Shifts sheets down from the current row to the end of the list. Validation runs first,
        /// and any error stops the whole operation. Rows are walked from the bottom up so that a
        /// row emptied lower down can take the sheet from the row above it in the same pass. Each
        /// unlocked, non-empty row goes to the nearest unlocked row below it, or to a new row
        /// appended at the end when no such row exists.
        /// </summary>
        public void event_SheetDown(object sender, EventArgs e)
        {
            // checkErrorData fills this list by ref. Its entries are joined with no separator into
            // a single warning, and no rows move.
            List<string> errorID_NotFiledNoStudentImage = new List<string>();
            checkErrorData(ref errorID_NotFiledNoStudentImage);
            if (errorID_NotFiledNoStudentImage.Count > 0)
            {

                string errorMessage = "";
                foreach (var item in errorID_NotFiledNoStudentImage)
                {
                    errorMessage += item;
                }

                MessageBox.Show(this, errorMessage, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Warning);

                
                return;
            }
            //未チェック以外の答案を下監視する範囲を算出
            var flbItem = (FrameLessBindingItem)dataGrid.CurrentItem;
            // This is the 0-based index of the focused row, so rows above the focused row are
            // never moved by this loop.
            int lockNo = flbItem.No - 1;
            
            //最終行に移動する
            int lastIndex = -1;
            //リストの後ろから下げれる所なら下げる
            for (int i = mainFrameLessBindingItems.Count - 1; i >= lockNo; i--)
            {
                // A front ImageFileOrderNumber of -1 marks an empty row, the same test getEmptyNo
                // uses. Locked rows and empty rows stay where they are.
                if (!mainFrameLessBindingItems[i].isSheetLockOrUnLock && mainFrameLessBindingItems[i].ImageTumbnailFront.ImageFileOrderNumber != -1)
                {
                    //下がれるか
                    var emptyDownNoList = getEmptyDownNo(mainFrameLessBindingItems[i].No);
                    // getEmptyDownNo returns every unlocked row below this one, whether or not it
                    // holds a sheet, so this branch runs whenever such a row exists.
                    if (emptyDownNoList.Count > 0)
                    {
                        //変更する一番近い行を探す
                        var index = getFindNearestMoreThan(emptyDownNoList,mainFrameLessBindingItems[i].No - 1);
                        if (index >= 0)
                        {
                            //降りる
                            mainFrameLessBindingItems[index] = replaceFlbItem(mainFrameLessBindingItems[index], mainFrameLessBindingItems[i]);

                            // The source row keeps its No but its content is replaced by an empty
                            // item, which frees it for rows above later in the loop.
                            mainFrameLessBindingItems[i] = setEmptyFrameLessBindingItem(mainFrameLessBindingItems[i].No, mainFrameLessBindingItems[i]);
                            lastIndex = index;
                        }
                    }
                    else
                    {
                        //降りれる所が無いので新しい行を一番下に作る
                        FrameLessBindingItem flbitem = new FrameLessBindingItem();
                        // Count + 1 is the next 1-based row number. The up/down button name embeds
                        // that number and gets its handlers attached before the button is stored
                        // on the row.
                        flbitem.No = mainFrameLessBindingItems.Count + 1;
                        flbitem.NameListSetting = new UcFrameLessNameListSetting();
                        var btn = new UcFrameLessUpAndDownBtn(false);
                        btn.Name = "ucFrameLessUpAndDownBtn_" + flbitem.No.ToString();
                        setUcFrameLessUpAndDownBtnEventAdd(ref btn);
                        flbitem.UpAndDownBtn = btn;

                        flbitem.SheetLockOrUnLock = setSheetLockOrUnLock(flbitem.SheetLockOrUnLock);
                        flbitem.isSheetLockOrUnLock = mainFrameLessBindingItems[i].isSheetLockOrUnLock;
                        if (flbitem.isSheetLockOrUnLock)
                        {
                            setUcFrameLessLock(flbitem.SheetLockOrUnLock, flbitem.isSheetLockOrUnLock);
                        }
                        // replaceFlbItem clones both items and copies the source's front image,
                        // plus the back when sheetPage is 2, into the new row.
                        var changeItem = replaceFlbItem(flbitem, mainFrameLessBindingItems[i]);
                        mainFrameLessBindingItems.Add(changeItem);
                        mainFrameLessBindingItems[i] = setEmptyFrameLessBindingItem(mainFrameLessBindingItems[i].No, mainFrameLessBindingItems[i]);
                        // The loop runs downwards through indexes, so the value left at the end
                        // belongs to the topmost row that moved, and that row receives focus.
                        lastIndex = mainFrameLessBindingItems.Count - 1;
                    }

                }
            }
            setUpDownBtnEnable();
            // The collection is reassigned to ItemsSource after the in-place edits. The grid then
            // shows the replaced and appended items before focus is set.
            dataGrid.ItemsSource = mainFrameLessBindingItems;
            setDataGridFocusForUpDown(lastIndex);
        }

        /// <summary>
        /// Acts only when the sender is a UcFrameLessLock, no drag is in progress and the lock is
        /// currently on. It then unlocks the grid's current row through sheetUnLock and recomputes
        /// which up/down buttons are enabled. An unlocked control is left as it is.
        /// </summary>
        public void event_SheetLockOrUnLock(object sender, EventArgs e)
        {
            UcFrameLessLock ucFrameLessLock = sender as UcFrameLessLock;
            ObservableCollection<FrameLessBindingItem> observableCollection = (ObservableCollection<FrameLessBindingItem>)dataGrid.ItemsSource;
            if ((ucFrameLessLock != null) && !this.IsDragging)
            {
                if (ucFrameLessLock.isSheetLockOrUnLock)
                {
                    var currentItem = dataGrid.CurrentItem as FrameLessBindingItem;
                    if (currentItem != null)
                    {
                        sheetUnLock(currentItem, observableCollection);

                        setUpDownBtnEnable();
                    }
                }
            }
        }

        /// <summary>
        /// Tears down the window's data. The grid is detached before the bound list is cleared, so
        /// the grid does not react to the emptied collection. namelistEntity is null-checked, but
        /// NamelistDt, basePropertiesDt and dataunitEntity are used directly and must exist when
        /// this runs.
        /// </summary>
        public void DisposeAll()
        {
            dataGrid.ItemsSource = null;
            mainFrameLessBindingItems.Clear();

            if (namelistEntity != null)
            {
                namelistEntity.Dispose();
            }
            NamelistDt.Clear();
            NamelistDt.Dispose();
            basePropertiesDt.Clear();
            basePropertiesDt.Dispose();
            dataunitEntity.Dispose();
            scannedDataEntity = null;
            studentImageFilesListDrs = null;

            addReadedSheetList.Clear();

            Console.Out.Flush();
            // The collect, wait, collect sequence lets objects whose finalizers have just run be
            // reclaimed by the second collection.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
        }

        /// <summary>
        /// Row being dragged in row mode, stored in the DraggedItemProperty dependency property. It
        /// is null when no row drag is active.
        /// </summary>
        public FrameLessBindingItem DraggedItem
        {
            get
            {
                return (FrameLessBindingItem)GetValue(DraggedItemProperty);
            }
            set
            {
                SetValue(DraggedItemProperty, value);
            }
        }

        /// <summary>
        /// Thumbnail control being dragged in cell mode. Mouse-up checks it before DraggedItem, and
        /// mouse-down clears DraggedItem when it starts a cell drag, so only one of the two drives
        /// a drop.
        /// </summary>
        public UcFrameLessSheetListViewItem DraggedCellItem
        {
            get
            {
                return (UcFrameLessSheetListViewItem)GetValue(DraggedCellItemProperty);
            }
            set
            {
                SetValue(DraggedCellItemProperty, value);
            }
        }

        /// <summary>
        /// Completes a drag. A dragged cell is swapped with the front or back cell it lands on,
        /// while a dragged row swaps its thumbnails with the target row. The finally block resets
        /// drag state on every path, including the early returns, and refreshes the up/down buttons
        /// only when a swap took place.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool isDataChanged = false;
            bool isUsedGoogleClassroom = false;
            // When the Google Classroom name list is in use, rows are tied to roster entries, so
            // cross-row moves are refused below.
            if(downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                isUsedGoogleClassroom = true;
            }

            try
            {
                // A mouse-up without an active drag, or while an up/down button operation is
                // running, changes nothing.
                if (!this.IsDragging || this.isBtnControlling)
                {
                    return;
                }
                if(DraggedCellItem != null)
                {
                    // Both hit tests use the pointer position relative to dataGrid. The cell
                    // decides the column and the row supplies the target item.
                    DataGridRow sdgr = getDataGridRow(sender, e.GetPosition(dataGrid));
                    DataGridCell sdgc = getDataGridCell(sender, e.GetPosition(dataGrid));
                    int currentIndex = -1;
                    if (sdgc == null)
                    {
                        return;
                    }
                    // Display index 3 is the front-thumbnail column and 4 is the back-thumbnail
                    // column, matching how mouse-down picks ImageTumbnailFront or
                    // ImageTumbnailBack. A drop on any other column falls through to the return
                    // below.
                    switch (sdgc.Column.DisplayIndex)
                    {
                        case 3:
                            
                            // Dropping a cell back onto itself is a no-op.
                            if ((sdgr.Item as FrameLessBindingItem).ImageTumbnailFront == DraggedCellItem)
                            {
                                return;
                            }
                            // Cross-row drops are blocked here. Focus goes back to the origin
                            // cell: row index No - 1, with column 3 for a front-page item or 4 for
                            // a back-page item. For example, a back item from row No 6 refocuses
                            // cell (5, 4). Drag state is reset before the modal message is shown.
                            if (isUsedGoogleClassroom && (sdgr.Item as FrameLessBindingItem).No != DraggedCellItem.No)
                            {
                                int rowIndex = (int)(DraggedCellItem.No - 1);
                                int index = 3;
                                if (DraggedCellItem.frameLessSheetWherePage == FrameLessSheetWherePage.twoPage)
                                {
                                    index = 4;
                                }
                                this.ResetDragDrop();
                                MessageBox.Show(this, "GoogleClassroomの名簿を用いるため、異なる行に存在する答案の入れ替え操作はできません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                                setDataGirdCellFocus(rowIndex, index);
                                return;
                            }
                            if (DraggedCellItem != null)
                            {
                                
                                // isDelete is false, so the source row is found by No. Mouse-down
                                // copied that No onto DraggedCellItem.
                                FrameLessBindingItem sourceFlbItem = getFrameLessBindingItem(DraggedCellItem, false);
                                FrameLessBindingItem destFlbItem = sdgr.Item as FrameLessBindingItem;
                                ObservableCollection<FrameLessBindingItem> observableCollection = (ObservableCollection<FrameLessBindingItem>)dataGrid.ItemsSource;
                                if (DraggedCellItem.frameLessSheetWherePage == FrameLessSheetWherePage.onePage)
                                {
                                    //表同士の入れ替え
                                    isDataChanged = true;
                                    UcFrameLessSheetListViewItem sourceUc = DraggedCellItem;
                                    UcFrameLessSheetListViewItem destUc = (sdgr.Item as FrameLessBindingItem).ImageTumbnailFront;
                                    // The source's order number is passed into the parameter named
                                    // destImageFileOrderNumber. Normally each control therefore
                                    // leaves with the other's original number. For example, source
                                    // 10 holding file A and dest 20 holding file B give sourceUc
                                    // 20 and destUc 10, with record 20 rewritten to A and record
                                    // 10 to B. The controls then swap rows on the next two lines.
                                    replaceImageTumbnail(ref sourceUc, ref destUc, sourceUc.ImageFileOrderNumber, destUc.ImageFileOrderNumber, FrameLessSheetWherePage.onePage, FrameLessSheetWherePage.onePage);
                                    sourceFlbItem.ImageTumbnailFront = destUc;
                                    destFlbItem.ImageTumbnailFront = sourceUc;
                                    // This re-inserts both rows to refresh the grid, and the
                                    // returned destination index is where focus goes.
                                    currentIndex = removeAndInsertData(observableCollection, sourceFlbItem, destFlbItem);

                                }
                                else
                                {
                                    //表に裏を入れる
                                    isDataChanged = true;
                                    UcFrameLessSheetListViewItem sourceUc = DraggedCellItem;
                                    UcFrameLessSheetListViewItem destUc = (sdgr.Item as FrameLessBindingItem).ImageTumbnailFront;
                                    // The helper takes both controls by ref and may replace either
                                    // variable. The assignments below use whatever it leaves,
                                    // putting the back-page control into the target's front cell.
                                    backToFrontChange(ref sourceUc, ref destUc);
                                    sourceFlbItem.ImageTumbnailBack = destUc;
                                    destFlbItem.ImageTumbnailFront = sourceUc;
                                    currentIndex = removeAndInsertData(observableCollection, sourceFlbItem, destFlbItem);
                                }
                                setDataGirdCellFocus(currentIndex, sdgc.Column.DisplayIndex);
                            }
                            break;

                        case 4:
                            if (DraggedCellItem != null)
                            {
                               
                                // Same rules as the front column: a self-drop is ignored, and
                                // Google Classroom blocks moves across rows.
                                if((sdgr.Item as FrameLessBindingItem).ImageTumbnailBack == DraggedCellItem)
                                {
                                    return;
                                }
                                if (isUsedGoogleClassroom && (sdgr.Item as FrameLessBindingItem).No != DraggedCellItem.No)
                                {
                                    int rowIndex = (int)(DraggedCellItem.No - 1);
                                    int index = 3;
                                    if (DraggedCellItem.frameLessSheetWherePage == FrameLessSheetWherePage.twoPage)
                                    {
                                        index = 4;
                                    }
                                    this.ResetDragDrop();
                                    MessageBox.Show(this, "GoogleClassroomの名簿を用いるため、異なる行に存在する答案の入れ替え操作はできません。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                                    setDataGirdCellFocus(rowIndex, index);
                                    return;
                                }
                                FrameLessBindingItem sourceFlbItem = getFrameLessBindingItem(DraggedCellItem, false);
                                FrameLessBindingItem destFlbItem = sdgr.Item as FrameLessBindingItem;
                                ObservableCollection<FrameLessBindingItem> observableCollection = (ObservableCollection<FrameLessBindingItem>)dataGrid.ItemsSource;

                                if (DraggedCellItem.frameLessSheetWherePage == FrameLessSheetWherePage.onePage)
                                {
                                    //表に裏を入れる
                                    isDataChanged = true;
                                    UcFrameLessSheetListViewItem sourceUc = DraggedCellItem;
                                    UcFrameLessSheetListViewItem destUc = (sdgr.Item as FrameLessBindingItem).ImageTumbnailBack;
                                    // A front-page control dropped on a back cell goes through
                                    // frontToBackChange. The source row's front then receives the
                                    // displaced back control.
                                    frontToBackChange(ref sourceUc, ref destUc);
                                    sourceFlbItem.ImageTumbnailFront = destUc;
                                    destFlbItem.ImageTumbnailBack = sourceUc;
                                    currentIndex = removeAndInsertData(observableCollection, sourceFlbItem, destFlbItem);
                                }
                                else
                                {
                                    //裏同士の入れ替え
                                    isDataChanged = true;
                                    UcFrameLessSheetListViewItem sourceUc = DraggedCellItem;
                                    UcFrameLessSheetListViewItem destUc = (sdgr.Item as FrameLessBindingItem).ImageTumbnailBack;
                                    // Both sides are back pages, so the page markers keep their
                                    // values and only order numbers, sheet numbers and files are
                                    // exchanged.
                                    replaceImageTumbnail(ref sourceUc, ref destUc, sourceUc.ImageFileOrderNumber, destUc.ImageFileOrderNumber, FrameLessSheetWherePage.twoPage, FrameLessSheetWherePage.twoPage);
                                    sourceFlbItem.ImageTumbnailBack = destUc;
                                    destFlbItem.ImageTumbnailBack = sourceUc;
                                    currentIndex = removeAndInsertData(observableCollection, sourceFlbItem, destFlbItem);
                                }
                                setDataGirdCellFocus(currentIndex, sdgc.Column.DisplayIndex);
                            }
                            break;

                    }
                    return;
                }
                
                // Row mode: the dragged row swaps its front thumbnail, and its back too when
                // sheetPage is 2, with the row under the pointer.
                if (this.DraggedItem != null)
                {
                    
                    var sourceFlbItem = getFrameLessBindingItem(DraggedItem);
                    DataGridRow targetItem = getDataGridRow(sender, e.GetPosition(dataGrid));
                    if(targetItem != null)
                    {
                        var destFlbItem = targetItem.Item as FrameLessBindingItem;
                        // Dropping a row on itself does nothing. A locked target row refuses the
                        // swap and leaves both rows unchanged.
                        if (sourceFlbItem != destFlbItem)
                        {
                            if (!destFlbItem.isSheetLockOrUnLock)
                            {
                                isDataChanged = true;
                                ObservableCollection<FrameLessBindingItem> observableCollection = (ObservableCollection<FrameLessBindingItem>)dataGrid.ItemsSource;
                                UcFrameLessSheetListViewItem sourceUcFront = DraggedItem.ImageTumbnailFront;
                                UcFrameLessSheetListViewItem destUcFront = (targetItem.Item as FrameLessBindingItem).ImageTumbnailFront;
                                // The target's back control is captured here and paired with the
                                // dragged row's back only in the two-page case.
                                UcFrameLessSheetListViewItem destUcBack = (targetItem.Item as FrameLessBindingItem).ImageTumbnailBack;
                                replaceImageTumbnail(ref sourceUcFront, ref destUcFront, sourceUcFront.ImageFileOrderNumber, destUcFront.ImageFileOrderNumber, FrameLessSheetWherePage.onePage, FrameLessSheetWherePage.onePage);
                                sourceFlbItem.ImageTumbnailFront = destUcFront;
                                destFlbItem.ImageTumbnailFront = sourceUcFront;
                                // Focus uses the index from the front swap. The back swap's
                                // re-insert below only refreshes the rows again.
                                int currentIndex = removeAndInsertData(observableCollection, sourceFlbItem, destFlbItem);
                                if (sheetPage == 2)
                                {
                                    UcFrameLessSheetListViewItem sourceUcBack = DraggedItem.ImageTumbnailBack;
                                    replaceImageTumbnail(ref sourceUcBack, ref destUcBack, sourceUcBack.ImageFileOrderNumber, destUcBack.ImageFileOrderNumber, FrameLessSheetWherePage.twoPage, FrameLessSheetWherePage.twoPage);
                                    sourceFlbItem.ImageTumbnailBack = destUcBack;
                                    destFlbItem.ImageTumbnailBack = sourceUcBack;
                                    removeAndInsertData(observableCollection, sourceFlbItem, destFlbItem);
                                }
                                setDataGridFocusForUpDown(currentIndex);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (isDataChanged)
                {
                    setUpDownBtnEnable();
                }
                this.ResetDragDrop();
            }
        }

        

        /// <summary>
        /// Builds a clone of the receiving item carrying the source's front image, and its back
        /// image when sheetPage is 2. Neither argument is modified, and the caller stores the
        /// returned clone.
        /// </summary>
        private FrameLessBindingItem replaceFlbItem(FrameLessBindingItem replaceFlbItem, FrameLessBindingItem sourceFlbItem)
        {
            var sourceItem = sourceFlbItem.Clone();
            var changeItem = replaceFlbItem.Clone();
            changeItem.ImageTumbnailFront = sourceItem.ImageTumbnailFront;
            if (sheetPage == 2)
            {
                changeItem.ImageTumbnailBack = sourceItem.ImageTumbnailBack;
            }
            return changeItem;
        }

        /// <summary>
        /// Exchanges two thumbnail controls' data and rewrites the matching image-file records in
        /// scannedDataEntity. Callers pass the source's order number into destImageFileOrderNumber
        /// and the destination's into sourceImageFileOrderNumber, and the assignments rely on that
        /// crossing. Controls flagged as deleted first get their order number from
        /// ReplaceDeleteItem, which also moves the delete mark to the other sheet.
        /// </summary>
        public void replaceImageTumbnail(ref UcFrameLessSheetListViewItem sourceImageTumbnail, ref UcFrameLessSheetListViewItem destImageTumbnail, long destImageFileOrderNumber, long sourceImageFileOrderNumber, FrameLessSheetWherePage sourceWherePage, FrameLessSheetWherePage destWherePage)
        {
            // File names and sheet order numbers are read before any field changes, so every later
            // assignment uses the original values.
            string sourcePath = Path.GetFileName(sourceImageTumbnail.ImageFilePath);
            string sourceFileN = sourceImageTumbnail.FileName;
            string destPath = Path.GetFileName(destImageTumbnail.ImageFilePath);
            string destFileN = destImageTumbnail.FileName;
            long destSheetOrderNumber = sourceImageTumbnail.SheetOrderNumber;
            long sourceSheetOrderNumber = destImageTumbnail.SheetOrderNumber;

            // Page number 1 stands for a front page and 2 for a back page. It selects which image
            // row ReplaceDeleteItem reads for a sheet.
            int pageNumber = 1;
            if (destImageTumbnail.IsDeleteFalg)
            {
                if (destWherePage == FrameLessSheetWherePage.twoPage)
                {
                    pageNumber = 2;
                }
                // The out parameter is always reset to -1 first. A deleted destination with no
                // matching delete-list entry therefore forces the negative-number branch below.
                this.ReplaceDeleteItem(sourceSheetOrderNumber, destSheetOrderNumber, destWherePage, sourceWherePage, out sourceImageFileOrderNumber, pageNumber);
            }
            if (sourceImageTumbnail.IsDeleteFalg)
            {
                if (sourceWherePage == FrameLessSheetWherePage.twoPage)
                {
                    pageNumber = 2;
                }
                this.ReplaceDeleteItem(destSheetOrderNumber, sourceSheetOrderNumber, sourceWherePage, destWherePage, out destImageFileOrderNumber, pageNumber);
            }


            // Normally each control ends up with the other's original order number, and each
            // record is rewritten with the other side's file. When either number is negative, the
            // controls keep their own numbers and each record is rewritten with its own control's
            // file. The sourceImageFileOrderNumber < 0 case leaves the controls' numbers
            // untouched.
            if (destImageFileOrderNumber < 0)
            {
                destImageTumbnail.ImageFileOrderNumber = sourceImageFileOrderNumber;
                sourceImageTumbnail.ImageFileOrderNumber = destImageFileOrderNumber;
                scannedDataEntity.SetChangeImageFileDr(sourceImageFileOrderNumber, destPath, destFileN);
                scannedDataEntity.SetChangeImageFileDr(destImageFileOrderNumber, sourcePath, sourceFileN);
            }

            // dest へ入れる取り出しアイテム削除アイテム
            else if (sourceImageFileOrderNumber < 0)
            {
                scannedDataEntity.SetChangeImageFileDr(sourceImageFileOrderNumber, destPath, destFileN);
                scannedDataEntity.SetChangeImageFileDr(destImageFileOrderNumber, sourcePath, sourceFileN);
            }
            else
            {
                destImageTumbnail.ImageFileOrderNumber = destImageFileOrderNumber;
                sourceImageTumbnail.ImageFileOrderNumber = sourceImageFileOrderNumber;
                scannedDataEntity.SetChangeImageFileDr(sourceImageFileOrderNumber, sourcePath, sourceFileN);
                scannedDataEntity.SetChangeImageFileDr(destImageFileOrderNumber, destPath, destFileN);
            }

            // The page markers are crossed, so a control moved to the other side takes that side's
            // page.
            destImageTumbnail.frameLessSheetWherePage = sourceWherePage;
            sourceImageTumbnail.frameLessSheetWherePage = destWherePage;
            // Sheet order numbers are swapped only when both are set. If either is -1, each
            // control keeps its own. For example, 3 and -1 stay 3 and -1, while 3 and 7 become 7
            // and 3.
            if (sourceSheetOrderNumber == -1 || destSheetOrderNumber == -1)
            {
                destImageTumbnail.SheetOrderNumber = sourceSheetOrderNumber;
                sourceImageTumbnail.SheetOrderNumber = destSheetOrderNumber;
            }
            else
            {
                destImageTumbnail.SheetOrderNumber = destSheetOrderNumber;
                sourceImageTumbnail.SheetOrderNumber = sourceSheetOrderNumber;
            }
        }

        /// <summary>
        /// Finds the delete-list entry for the given sheet and page. If one exists, it reads that
        /// sheet's image row for pageNumber and outputs its imageFileOrderNumber. It then removes
        /// the entry and adds a new one for deleteSheetOrderNumber on sourceWherePage, so the
        /// delete mark follows the swap. Without a matching entry or image row, the output stays
        /// -1.
        /// </summary>
        private void ReplaceDeleteItem(long destSheetOrderNubmer, long deleteSheetOrderNumber, FrameLessSheetWherePage destWherePage, FrameLessSheetWherePage sourceWherePage, out long sourceImageFileOrderNumber, int pageNumber)
        {
            var destDeleteItem = deleteItemList.AsEnumerable().Where((item) => item.SheetOrderNumber == destSheetOrderNubmer && (item.WherePage == destWherePage)).FirstOrDefault();
            sourceImageFileOrderNumber = -1;
            if (destDeleteItem != null)
            {
                var destDeleteFileDrs = scannedDataEntity.GetFrameLessLockSheetImageFileAllRows((int)destSheetOrderNubmer);
                foreach (var drs in destDeleteFileDrs)
                {
                    var drsPageNumber = drs.Field<long>("pageNumber");
                    if (drsPageNumber == pageNumber)
                    {
                        sourceImageFileOrderNumber = drs.Field<long>("imageFileOrderNumber");
                        var fileName = drs.Field<string>("fileName");

                        deleteItemList.Remove(destDeleteItem);
                        DeleteItem sourceDeleteItem = new DeleteItem();
                        sourceDeleteItem.SheetOrderNumber = deleteSheetOrderNumber;
                        sourceDeleteItem.WherePage = sourceWherePage;
                        deleteItemList.Add(sourceDeleteItem);
                    }
                }
            }
        }

        /// <summary>
        /// Removes and re-inserts each row at its own index, so the order stays the same. The grid
        /// gets collection-change notifications for both rows and redraws their reassigned
        /// thumbnails. Both items must already be in the list, because IndexOf returns -1 otherwise
        /// and Insert(-1) throws. When source and destination are the same row, it is simply
        /// re-inserted twice.
        /// </summary>
        private int removeAndInsertData(ObservableCollection<FrameLessBindingItem> data, FrameLessBindingItem sourceFlbItem, FrameLessBindingItem destFlbItem)
        {
            var sourceIndex = data.IndexOf(sourceFlbItem);
            var destIndex = data.IndexOf(destFlbItem);
            //値入れ替え
            data.Remove(sourceFlbItem);
            data.Insert(sourceIndex, sourceFlbItem);
            data.Remove(destFlbItem);
            data.Insert(destIndex, destFlbItem);
            return destIndex;
        }

        /// <summary>
        /// Puts the source and then the destination at the same index, so the destination ends at
        /// that index. For example, [A,B,C,D] with source A, dest C and index 2 becomes [B,A,C,D].
        /// </summary>
        private void MultiRemoveAndInsertData(ObservableCollection<FrameLessBindingItem> data, FrameLessBindingItem sourceFlbItem, FrameLessBindingItem destFlbItem, int index)
        {
            data.Remove(sourceFlbItem);
            data.Insert(index, sourceFlbItem);
            data.Remove(destFlbItem);
            data.Insert(index, destFlbItem);
        }

        /// <summary>
        /// Clears every piece of drag state, including the accumulated scroll delta, so the next
        /// drag starts fresh.
        /// </summary>
        private void ResetDragDrop()
        {
            this.IsDragging = false;
            this.dgragPopup.IsOpen = false;
            this.imgDragImgItem.Source = null;
            this.DraggedItem = null;
            this.DraggedCellItem = null;
            this._totalVerticalDelta = 0;
        }

        /// <summary>
        /// Runs only during an active drag with the left button still down. The popup opens on the
        /// first move and is then placed at the pointer, in window coordinates, on each event.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.IsDragging || e.LeftButton != MouseButtonState.Pressed || this.isBtnControlling)
            {
                return;
            }
            if (!this.dgragPopup.IsOpen)
            {
                this.dgragPopup.IsOpen = true;
            }
            Size renderSize = new Size(this.dgragPopup.ActualWidth, this.dgragPopup.ActualHeight);
            this.dgragPopup.PlacementRectangle = new Rect(e.GetPosition(this), renderSize);
            ScrollViewer scrollViewer = FrameLessSheetIF.FindDescendant<ScrollViewer>((UIElement)sender);
            if (scrollViewer != null)
            {
                Point position = e.GetPosition(scrollViewer);
                // With item-based scrolling, ViewportHeight counts rows, so this gives pixels per
                // row. For example, a 400-pixel viewer showing 10 rows gives 40.
                double scaleFactor = scrollViewer.RenderSize.Height / scrollViewer.ViewportHeight;
                // A 40-pixel band at each edge triggers scrolling. At Y = 10 with a scale of 40,
                // the delta is (10 - 40) / 40 = -0.75.
                if (position.Y < 40)
                {
                    double verticalDelta = (position.Y - 40) / scaleFactor;
                    double lineSizeForVerticalChange = GetLineSizeForVerticalChange(scrollViewer);
                    // Deltas build up until their size reaches one line, then the grid scrolls one
                    // line and the total is reset. When no line size is available, the offset is
                    // shifted directly by the delta.
                    if (!double.IsNaN(lineSizeForVerticalChange))
                    {
                        this._totalVerticalDelta += verticalDelta;
                        if (0 - this._totalVerticalDelta >= lineSizeForVerticalChange)
                        {
                            scrollViewer.LineUp();
                            this._totalVerticalDelta = 0;
                        }
                    }
                    else
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + verticalDelta);
                    }
                }
                else if (position.Y > scrollViewer.RenderSize.Height - 40)
                {
                    // Mirror of the top band. At Y = 390 in a 400-pixel viewer with a scale of 40,
                    // the delta is (390 + 40 - 400) / 40 = 0.75.
                    double verticalDelta = (position.Y + 40 - scrollViewer.RenderSize.Height) / scaleFactor;
                    double lineSizeForVerticalChange = GetLineSizeForVerticalChange(scrollViewer);
                    if (!double.IsNaN(lineSizeForVerticalChange))
                    {
                        _totalVerticalDelta += verticalDelta;
                        if (_totalVerticalDelta >= lineSizeForVerticalChange)
                        {
                            scrollViewer.LineDown();
                            _totalVerticalDelta = 0;
                        }
                    }
                    else
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + verticalDelta);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a drag. The press is ignored while left Ctrl is held, while an up/down button
        /// operation runs, or while a drag is already active. The clicked column picks the mode:
        /// columns 0–2 use full-row selection and a row drag, and columns 3–4 use cell selection
        /// and a thumbnail drag. Clicks outside a cell or on other columns start nothing.
        /// </summary>
        private void DataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                return;
            }
            if (this.isBtnControlling)
            {
                return;
            }
            if (this.IsDragging)
            {
                return;
            }
            DataGridRow dataGridRow = getDataGridRow(sender, e.GetPosition(dataGrid));
            DataGridCell sdgc = getDataGridCell(sender, e.GetPosition(dataGrid));
            if (sdgc != null)
            {
                switch (sdgc.Column.DisplayIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                        if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                        {
                            dataGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
                        }
                        break;
                    case 3:
                    case 4:
                        if (dataGrid.SelectionUnit != DataGridSelectionUnit.Cell)
                        {
                            dataGrid.SelectionUnit = DataGridSelectionUnit.Cell;
                        }
                        else
                        {
                            // Already in cell mode, so earlier selected cells are cleared and only
                            // the new press counts.
                            dataGrid.SelectedCells.Clear();
                        }
                        break;
                    default:
                        return;
                }
            }
            else
            {
                return;
            }
            if (dataGrid.SelectionUnit == DataGridSelectionUnit.FullRow)
            {
                this.DraggedCellItem = null;
                // Row dragging is disabled entirely with a Google Classroom roster. Rows of absent
                // students are also not draggable, although the popup label is still set.
                if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
                {
                    return;
                }
                tbxPopup.Text = "移動元：No." + (dataGridRow.Item as FrameLessBindingItem).No;

                if (!((FrameLessBindingItem)dataGridRow.Item).NameListSetting.IsAbsent)
                {
                    dataGrid.SelectedItem = null;
                    this.IsDragging = true;
                    this.DraggedItem = (FrameLessBindingItem)dataGridRow.Item;
                }
            }
            else
            {
                //生成元がセル答案なので
                if (this.DraggedItem != null)
                {
                    this.DraggedItem = null;
                }
                this.IsDragging = true;
                switch (sdgc.Column.DisplayIndex)
                {
                    case 3:
                        // The row's No is copied onto the control so that getFrameLessBindingItem
                        // can find the source row on drop. The popup image copies the thumbnail's
                        // source and its layout transform, so the dragged image looks like the
                        // cell.
                        this.DraggedCellItem = (dataGridRow.Item as FrameLessBindingItem).ImageTumbnailFront;
                        this.DraggedCellItem.No = (dataGridRow.Item as FrameLessBindingItem).No;
                        this.imgDragImgItem.Source = this.DraggedCellItem.imageTumbnail.Source as ImageSource;
                        this.imgDragImgItem.LayoutTransform = this.DraggedCellItem.imageTumbnail.LayoutTransform;
                        tbxPopup.Text = "移動元：No." + (dataGridRow.Item as FrameLessBindingItem).No;
                        break;
                    case 4:
                        this.DraggedCellItem = (dataGridRow.Item as FrameLessBindingItem).ImageTumbnailBack;
                        this.DraggedCellItem.No = (dataGridRow.Item as FrameLessBindingItem).No;
                        this.imgDragImgItem.Source = this.DraggedCellItem.imageTumbnail.Source as ImageSource;
                        this.imgDragImgItem.LayoutTransform = this.DraggedCellItem.imageTumbnail.LayoutTransform;
                        tbxPopup.Text = "移動元：No." + (dataGridRow.Item as FrameLessBindingItem).No;
                        break;
                }
            }

        }

        /// <summary>
        /// Forces a full collection after the window closes, using the same collect, wait, collect
        /// sequence as DisposeAll.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
        }

        /// <summary>
        /// Returns 0-based indexes of rows whose front order number is -1, meaning empty rows.
        /// </summary>
        private List<int> getEmptyNo()
        {
            return mainFrameLessBindingItems.AsEnumerable().Where((item) => { return item.ImageTumbnailFront.ImageFileOrderNumber == -1; }).Select((item) => { return item.No -1; }).ToList();
        }

        /// <summary>
        /// Returns 0-based indexes of unlocked rows above row no, sorted ascending, whether or not
        /// they hold sheets. getEmptyDownNo does the same for rows below. For example, no = 5 with
        /// unlocked rows 2, 4 and 7 gives [1, 3] here and [6] there.
        /// </summary>
        private List<int> getEmptyUpNo(int no)
        {
            return mainFrameLessBindingItems.AsEnumerable().Where((item) => { return !item.isSheetLockOrUnLock && item.No < no; }).OrderBy((item) => { return item.No; }).Select((item) => { return item.No - 1; }).ToList();
        }

        private List<int> getEmptyDownNo(int no)
        {
            return mainFrameLessBindingItems.AsEnumerable().Where((item) => { return !item.isSheetLockOrUnLock && item.No > no; }).OrderBy((item) => { return item.No; }).Select((item) => { return item.No - 1; }).ToList();
        }

        /// <summary>
        /// Returns the list value at or below target that is closest to it, which is the largest
        /// such value, or -1 when none exists. For example, [1,4,7] with target 5 gives 4, and with
        /// target 0 gives -1.
        /// </summary>
        public static int getFindNearestOrLess(IEnumerable<int> noList, int target)
        {
            var source = noList.Where(c => { return c <= target; }).ToArray();
            if (source.Count() == 0) { return -1; }
            var min = source.Min(c => Math.Abs(c - target));
            return source.First(c => Math.Abs(c - target) == min);
        }

        /// <summary>
        /// Returns the smallest value strictly above target. There is no -1 guard, so Min throws
        /// InvalidOperationException when no value qualifies, and callers must ensure one does. For
        /// example, [2,5,9] with target 4 gives 5.
        /// </summary>
        public static int getFindNearestMoreThan(IEnumerable<int> noList, int target)
        {
            var source = noList.Where(c => { return target < c; }).ToArray();
            var min = source.Min(c => Math.Abs(c - target));
            return source.First(c => Math.Abs(c - target) == min);
        }
        /// <summary>
        /// sender must be a UIElement and point must be relative to dataGrid. Callers treat a null
        /// result as a miss.
        /// </summary>
        private DataGridRow getDataGridRow(object sender, Point point)
        {
            return FrameLessSheetIF.TryFindFromPoint<DataGridRow>((UIElement)sender, point);
        }

        private DataGridCell getDataGridCell(object sender, Point point)
        {
            return FrameLessSheetIF.TryFindFromPoint<DataGridCell>((UIElement)sender, point);
        }

        /// <summary>
        /// With isDelete, the row is matched by front or back ImageFileOrderNumber, depending on
        /// the control's page. Otherwise it is matched by row No. The result is null when no row
        /// matches.
        /// </summary>
        private FrameLessBindingItem getFrameLessBindingItem(UcFrameLessSheetListViewItem ucListViewItem, bool isDelete)
        {
            FrameLessBindingItem flbItem;
            if (isDelete)
            {
                if (ucListViewItem.frameLessSheetWherePage == FrameLessSheetWherePage.onePage)
                {
                    flbItem = mainFrameLessBindingItems.AsEnumerable().Where((item) => { return item.ImageTumbnailFront.ImageFileOrderNumber == ucListViewItem.ImageFileOrderNumber; }).FirstOrDefault();
                }
                else
                {
                    flbItem = mainFrameLessBindingItems.AsEnumerable().Where((item) => { return item.ImageTumbnailBack.ImageFileOrderNumber == ucListViewItem.ImageFileOrderNumber; }).FirstOrDefault();
                }
            }
            else
            {
                flbItem = mainFrameLessBindingItems.AsEnumerable().Where((item) => { return item.No == ucListViewItem.No; }).FirstOrDefault();
            }
            return flbItem;
        }
    }
}
