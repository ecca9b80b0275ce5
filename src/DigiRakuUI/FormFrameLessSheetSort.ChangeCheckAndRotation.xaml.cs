/*
 * Works out what the user changed on the frameless sheet sort screen and applies bulk image
 * rotation. checkChangeDatas compares the grid rows with the beforeDataList snapshot by position
 * and by file name. It fills afterDataList, changeDataList and reScanDataList, and appends order
 * numbers to unLockSheetImageFileOrderNumber and changeFileOrderNumber. The rotation button opens
 * a dialog, and rotationMultyPage then splits mainFrameLessBindingItems into up to three index
 * ranges. Each range runs threadRotationChange on the dispatcher under a progress dialog. The
 * remaining helpers size the list view cells from name and number part rectangles, build or insert
 * grid rows, and handle the up and down move buttons after checkErrorData passes.
 */
using Core;
using Definition;
using static Definition.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;

namespace DigiRakuUI
{
    public partial class FormFrameLessSheetSort : System.Windows.Window
    {
        /// <summary>
        /// 読取値チェック
        /// </summary>
        private void checkChangeDatas()
        {
            // The grid source must be an ObservableCollection of FrameLessBindingItem, or the cast
            // throws. The three result lists are rebuilt on every call.
            // unLockSheetImageFileOrderNumber and changeFileOrderNumber are only appended to later
            // and are not cleared here, so entries from earlier calls remain.
            ObservableCollection<FrameLessBindingItem> frameLessBindingItems = (ObservableCollection<FrameLessBindingItem>)this.dataGrid.ItemsSource;
            this.afterDataList.Clear();
            this.changeDataList.Clear();
            this.reScanDataList.Clear();

            // 追加生徒分補完
            if (frameLessBindingItems.Count != this.beforeDataList.Count)
            {
                // Pads the snapshot so that every grid row has a before entry at the same index,
                // because later steps index beforeDataList[i] by grid position. For example, with
                // 30 before entries and 32 rows, entries 30 and 31 are added with order numbers -1
                // and the rotations of entry 0.
                for (int i = this.beforeDataList.Count; i < frameLessBindingItems.Count; i++)
                {
                    // For two-page sheets the padded entry also carries a back order number and
                    // back rotation. For single-page sheets only front values are set.
                    if (this.sheetPage == 2)
                    {
                        this.beforeDataList.Add(new ImageData()
                        {
                            No = frameLessBindingItems[i].No,
                            FrontFileOrderNumber = -1,
                            BackFileOrderNumber = -1,
                            SheetOrderNumber = -1,
                            FrontRotation = this.beforeDataList[0].FrontRotation,
                            BackRotation = this.beforeDataList[0].BackRotation
                        });
                    }
                    else
                    {
                        this.beforeDataList.Add(new ImageData()
                        {
                            No = frameLessBindingItems[i].No,
                            FrontFileOrderNumber = -1,
                            SheetOrderNumber = -1,
                            FrontRotation = this.beforeDataList[0].FrontRotation
                        });
                    }
                }
            }

            // 保存前データの補完
            foreach (ImageData beforeData in this.beforeDataList)
            {
                // A snapshot entry with no front file takes the default angles, angles[0] for the
                // front and angles[1] for the back. Blank rows then compare rotation against the
                // sheet default and not against an unset value.
                if (beforeData.FrontFileName == null)
                {
                    beforeData.FrontRotation = this.angles[0];
                    if (this.sheetPage == 2)
                    {
                        beforeData.BackRotation = this.angles[1];
                    }
                }
            }

            // Collects the No of each row whose front and back file names together match a before
            // entry of a different No, meaning the whole sheet pair came from another student.
            // Those rows are left out of the rescan list. A No can be added more than once, which
            // only matters for the Contains check later.
            List<long> changeByStudentNo = new List<long>();

            for (int i = 0; i < frameLessBindingItems.Count; i++)
            {
                // -1 marks "no before entry matched this file name". The values stay -1 when the
                // row shows a file that was not in the snapshot.
                long beforeOrderNumber = -1;
                long beforeBackOrderNumber = -1;
                long beforeReScanOrderNumber = -1;
                long beforeReScanBackOrderNumber = -1;

                // The whole-sheet-move check runs only for two-page sheets and only when the row
                // has a front file.
                if (frameLessBindingItems[i].ImageTumbnailFront.FileName != null && this.sheetPage == 2)
                {
                    foreach (ImageData beforeData in this.beforeDataList)
                    {
                        if (frameLessBindingItems[i].No != beforeData.No)
                        {
                            if (frameLessBindingItems[i].ImageTumbnailFront.FileName == beforeData.FrontFileName && frameLessBindingItems[i].ImageTumbnailBack.FileName == beforeData.BackFileName)
                            {
                                changeByStudentNo.Add(frameLessBindingItems[i].No);
                            }
                        }
                    }
                }

                // Set when a file now on one side was on the other side before, that is, front and
                // back were swapped. These flags force a rescan of that side even with no rotation
                // change.
                bool isAfterFrontChange = false;
                bool isAfterBackChange = false;

                // Scans every before entry and keeps the order numbers of the last one whose file
                // name matches, so with duplicate names the later entry wins. Names are compared
                // with string equality, so a null name also matches a null name.
                foreach (ImageData beforeData in this.beforeDataList)
                {
                    if (this.sheetPage == 2)
                    {
                        // The front image was the front before, so its original front order
                        // numbers are taken and no swap is flagged.
                        if (frameLessBindingItems[i].ImageTumbnailFront.FileName == beforeData.FrontFileName)
                        {
                            beforeOrderNumber = beforeData.FrontFileOrderNumber;
                            beforeReScanOrderNumber = beforeData.SheetOrderNumber;
                        }
                        else if (frameLessBindingItems[i].ImageTumbnailFront.FileName == beforeData.BackFileName)
                        {
                            // The front image was a back image before, so the back order numbers
                            // are taken and a front-side change is flagged.
                            beforeOrderNumber = beforeData.BackFileOrderNumber;
                            beforeReScanOrderNumber = beforeData.BackSheetOrderNumber;
                            isAfterFrontChange = true;
                        }

                        // The same lookup for the back image. A back that was a front before flags
                        // a back-side change.
                        if (frameLessBindingItems[i].ImageTumbnailBack.FileName == beforeData.FrontFileName)
                        {
                            beforeBackOrderNumber = beforeData.FrontFileOrderNumber;
                            beforeReScanBackOrderNumber = beforeData.SheetOrderNumber;
                            isAfterBackChange = true;
                        }
                        else if (frameLessBindingItems[i].ImageTumbnailBack.FileName == beforeData.BackFileName)
                        {
                            beforeBackOrderNumber = beforeData.BackFileOrderNumber;
                            beforeReScanBackOrderNumber = beforeData.BackSheetOrderNumber;
                        }
                    }
                    else
                    {
                        if (frameLessBindingItems[i].ImageTumbnailFront.FileName == beforeData.FrontFileName)
                        {
                            beforeOrderNumber = beforeData.FrontFileOrderNumber;
                            beforeReScanOrderNumber = beforeData.SheetOrderNumber;
                        }
                    }
                }

                // These flags compare against the snapshot at the same index, the sheet that used
                // to sit in this row, unlike the name lookup above, which follows the file
                // wherever it moved.
                bool isAfterFrontChangeRotation = false;
                bool isAfterBackChangeRotation = false;
                bool isAfterChangeFrontFileOrderNumber = false;
                bool isAfterChangeBackFileOrderNumber = false;

                if (this.sheetPage == 2)
                {
                    // In two-page mode ChangeRotate is later built from the front rotation only. A
                    // back-only rotation shows up through ReScanBackImage.
                    isAfterFrontChangeRotation = frameLessBindingItems[i].ImageTumbnailFront.nowRotation != this.beforeDataList[i].FrontRotation;
                    isAfterBackChangeRotation = frameLessBindingItems[i].ImageTumbnailBack.nowRotation != this.beforeDataList[i].BackRotation;
                    isAfterChangeFrontFileOrderNumber = frameLessBindingItems[i].ImageTumbnailFront.FileName != this.beforeDataList[i].FrontFileName;
                    isAfterChangeBackFileOrderNumber = frameLessBindingItems[i].ImageTumbnailBack.FileName != this.beforeDataList[i].BackFileName;
                }
                else
                {
                    isAfterFrontChangeRotation = frameLessBindingItems[i].ImageTumbnailFront.nowRotation != this.beforeDataList[i].FrontRotation;
                    isAfterChangeFrontFileOrderNumber = frameLessBindingItems[i].ImageTumbnailFront.FileName != this.beforeDataList[i].FrontFileName;
                }

                // Records the row's current state next to its before order numbers.
                // BeforeReScan*OrderNumber repeats the file order numbers found by name.
                if (this.sheetPage == 2)
                {
                    this.afterDataList.Add(new ImageData()
                    {
                        No = frameLessBindingItems[i].No,
                        BeforeFrontFileOrderNumber = beforeOrderNumber,
                        FrontFileOrderNumber = frameLessBindingItems[i].ImageTumbnailFront.ImageFileOrderNumber,
                        BeforeFrontSheetOrderNumber = beforeReScanOrderNumber,
                        SheetOrderNumber = frameLessBindingItems[i].ImageTumbnailFront.SheetOrderNumber,
                        FrontFileName = frameLessBindingItems[i].ImageTumbnailFront.FileName,
                        BeforeBackFileOrderNumber = beforeBackOrderNumber,
                        BackFileOrderNumber = frameLessBindingItems[i].ImageTumbnailBack.ImageFileOrderNumber,
                        BeforeBackSheetOrderNumber = beforeReScanBackOrderNumber,
                        BackSheetOrderNumber = frameLessBindingItems[i].ImageTumbnailBack.SheetOrderNumber,
                        BackFileName = frameLessBindingItems[i].ImageTumbnailBack.FileName,
                        FrontRotation = frameLessBindingItems[i].ImageTumbnailFront.nowRotation,
                        BackRotation = frameLessBindingItems[i].ImageTumbnailBack.nowRotation,
                        FrontImageFilePath = frameLessBindingItems[i].ImageTumbnailFront.ImageFilePath,
                        BackImageFilePath = frameLessBindingItems[i].ImageTumbnailBack.ImageFilePath,
                        ChangeRotate = isAfterFrontChangeRotation,
                        ChangeFrontOrder = isAfterChangeFrontFileOrderNumber,
                        ChangeBackOrder = isAfterChangeBackFileOrderNumber,
                        ReScanImage = (isAfterFrontChangeRotation || isAfterFrontChange) && (frameLessBindingItems[i].ImageTumbnailFront.FileName != null),
                        ReScanBackImage = (isAfterBackChangeRotation || isAfterBackChange) && (frameLessBindingItems[i].ImageTumbnailFront.FileName != null),
                        BeforeReScanFrontOrderNumber = beforeOrderNumber,
                        BeforeReScanBackOrderNumber = beforeBackOrderNumber
                    });
                }
                else
                {
                    // In single-page mode No is taken from the snapshot at the same index, not
                    // from the grid row.
                    this.afterDataList.Add(new ImageData()
                    {
                        No = this.beforeDataList[i].No,
                        BeforeFrontFileOrderNumber = beforeOrderNumber,
                        FrontFileOrderNumber = frameLessBindingItems[i].ImageTumbnailFront.ImageFileOrderNumber,
                        BeforeFrontSheetOrderNumber = beforeReScanOrderNumber,
                        SheetOrderNumber = frameLessBindingItems[i].ImageTumbnailFront.SheetOrderNumber,
                        FrontFileName = frameLessBindingItems[i].ImageTumbnailFront.FileName,
                        FrontRotation = frameLessBindingItems[i].ImageTumbnailFront.nowRotation,
                        FrontImageFilePath = frameLessBindingItems[i].ImageTumbnailFront.ImageFilePath,
                        ChangeRotate = isAfterFrontChangeRotation,
                        ChangeFrontOrder = isAfterChangeFrontFileOrderNumber,
                        ReScanImage = isAfterFrontChangeRotation && (frameLessBindingItems[i].ImageTumbnailFront.FileName != null),
                        BeforeReScanFrontOrderNumber = beforeOrderNumber
                    });
                }
            }

            if (this.sheetPage == 2)
            {
                // A row counts as changed when, against the same index in the snapshot, its front
                // or back file name differs or its front rotation changed. Rows with no front file
                // are excluded. Both order numbers of each changed row are added to the unlock
                // list.
                this.changeDataList = this.afterDataList.Where((afterData, i) => (afterData.FrontFileName != this.beforeDataList[i].FrontFileName || afterData.BackFileName != this.beforeDataList[i].BackFileName || afterData.ChangeRotate) && afterData.FrontFileName != null).ToList();
                foreach (ImageData changeData in this.changeDataList)
                {
                    this.unLockSheetImageFileOrderNumber.Add(changeData.FrontFileOrderNumber);
                    this.unLockSheetImageFileOrderNumber.Add(changeData.BackFileOrderNumber);
                }
                // Rescan candidates are rows flagged on either side, excluding rows whose whole
                // sheet pair came from another student and rows with no front file.
                this.reScanDataList = this.afterDataList.Where((afterData) => {
                    if (afterData.ReScanImage || afterData.ReScanBackImage)
                    {
                        if (!changeByStudentNo.Contains(afterData.No))
                        {
                            return afterData.FrontFileName != null;
                        }
                    }
                    return false;
                }).ToList();
                // Only the sides actually flagged are added. A row with only ReScanBackImage adds
                // just its back order number.
                foreach (ImageData reScanData in this.reScanDataList)
                {
                    if (reScanData.ReScanImage)
                    {
                        this.changeFileOrderNumber.Add(reScanData.FrontFileOrderNumber);
                    }
                    if (reScanData.ReScanBackImage)
                    {
                        this.changeFileOrderNumber.Add(reScanData.BackFileOrderNumber);
                    }
                }
            }
            else
            {
                // In single-page mode a row is changed only when its front file name differs from
                // the snapshot at the same index and is not null. A rotation alone does not put it
                // in the unlock list.
                this.changeDataList = this.afterDataList.Where((afterData, i) => afterData.FrontFileName != this.beforeDataList[i].FrontFileName && afterData.FrontFileName != null).ToList();
                foreach (ImageData changeData in this.changeDataList)
                {
                    this.unLockSheetImageFileOrderNumber.Add(changeData.FrontFileOrderNumber);
                }
                // The single-page rescan set is every row with a front rotation change and a front
                // file, whether or not it moved.
                this.reScanDataList = this.afterDataList.Where((afterData, i) => afterData.ChangeRotate && afterData.FrontFileName != null).ToList();
                foreach (ImageData reScanData in this.reScanDataList)
                {
                    this.changeFileOrderNumber.Add(reScanData.FrontFileOrderNumber);
                }
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => this.Close();

        /// <summary>
        /// DispatcherOperationCallback that ends the nested DispatcherFrame pushed in
        /// threadRotationChange. Setting Continue to false lets PushFrame return once the queued
        /// Background-priority call runs.
        /// </summary>
        public static object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

        /// <summary>
        /// Opens the rotation dialog centred over this window. On OK, applies the chosen angle to
        /// the chosen page set of every unlocked sheet.
        /// </summary>
        private void btnRotation_Click(object sender, RoutedEventArgs e)
        {
            var windowFramLessSheetRotation = new WindowFramLessSheetRotation();
            windowFramLessSheetRotation.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            windowFramLessSheetRotation.Owner = this;

            // Single-page sheets have no back side, so the two-page option is unchecked and
            // hidden.
            if (this.sheetPage == 1)
            {
                windowFramLessSheetRotation.cbxTwoPage.IsChecked = false;
                windowFramLessSheetRotation.cbxTwoPage.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (windowFramLessSheetRotation.ShowDialog() == true)
            {
                // All three cases pass the same value to rotationMultyPage. A value outside these
                // three does nothing.
                switch (windowFramLessSheetRotation.FrameLessSheetWherePage)
                {
                    case FrameLessSheetWherePage.onePage:
                        rotationMultyPage(windowFramLessSheetRotation, FrameLessSheetWherePage.onePage);
                        break;
                    case FrameLessSheetWherePage.twoPage:
                        rotationMultyPage(windowFramLessSheetRotation, FrameLessSheetWherePage.twoPage);
                        break;
                    case FrameLessSheetWherePage.allPage:
                        rotationMultyPage(windowFramLessSheetRotation, FrameLessSheetWherePage.allPage);
                        break;
                }
            }
        }
        /// <summary>
        /// Rewrites an image file so that it moves from the item's nowRotation to the target angle.
        /// A nowRotation of 0 is treated as 360 so the difference is non-negative. For example, 0
        /// to 90 gives 360 - 90 = 270, so Rotate270FlipNone, and 90 to 270 gives -180, so
        /// Rotate180FlipNone.
        /// </summary>
        private void rotationSave(UcFrameLessSheetListViewItem ucFrameLessSheetListViewItem, int angle)
        {
            if (ucFrameLessSheetListViewItem.nowRotation != angle)
            {
                string imagePath = ucFrameLessSheetListViewItem.ImageFilePath;
                int rotation = ucFrameLessSheetListViewItem.nowRotation == 0 ? 0 + 360 : ucFrameLessSheetListViewItem.nowRotation;
                int changeAngle = rotation - angle;
                // A difference of 360 or more is brought back below 360. Any value not listed
                // below, including 0, uses RotateNoneFlipNone, and the file is still rewritten.
                if (changeAngle >= 360)
                {
                    changeAngle = changeAngle - 360;
                }
                RotateFlipType rotateFlipType;
                switch (changeAngle)
                {
                    case 90:
                    case -270:
                        rotateFlipType = RotateFlipType.Rotate90FlipNone;
                        break;
                    case 180:
                    case -180:
                        rotateFlipType = RotateFlipType.Rotate180FlipNone;
                        break;
                    case 270:
                    case -90:
                        rotateFlipType = RotateFlipType.Rotate270FlipNone;
                        break;
                    default:
                        rotateFlipType = RotateFlipType.RotateNoneFlipNone;
                        break;
                }
                try
                {
                    // The bitmap is loaded from a tmp_ copy in the same folder. A Bitmap opened
                    // from a file keeps that file open, so loading the original directly would
                    // block saving over it. Any exception is swallowed, and the tmp_ copy is then
                    // left in place.
                    string tmpPath = Path.Combine(Path.GetDirectoryName(imagePath), "tmp_" + Path.GetFileName(imagePath));
                    File.Copy(imagePath, tmpPath, true);
                    using (System.Drawing.Image img = new System.Drawing.Bitmap(tmpPath))
                    {
                        img.RotateFlip(rotateFlipType);
                        img.Save(imagePath);
                    }

                    File.Delete(tmpPath);
                }
                catch { }
            }
        }
        /// <summary>
        /// Sets up the progress dialog and splits rows 0 to maxCount into three ranges. For
        /// example, maxCount 10 gives 0 to 3, 3 to 6 and 6 to 10, and under 3 rows a single range 0
        /// to maxCount is used. Every range is run through Dispatcher.Invoke, so the row work
        /// itself executes on the UI thread.
        /// </summary>
        private void rotationMultyPage(WindowFramLessSheetRotation windowFramLessSheetRotation, FrameLessSheetWherePage enumChangePage)
        {
            var threadCount = 3;
            var oneTaskEndIndex = 0;
            var twoTaskEndIndex = 0;

            if (this.maxCount < 3)
            {
                threadCount = 1;
                oneTaskEndIndex = this.maxCount;
            }
            else
            {
                oneTaskEndIndex = this.maxCount / 3;
                twoTaskEndIndex = oneTaskEndIndex * 2;
            }

            // The progress maximum is the number of unlocked rows that have a front image. The
            // same rule is applied per row in threadRotationChange, so each counted row adds
            // exactly one step.
            int bgWorkerMaxCount = this.mainFrameLessBindingItems.AsEnumerable().
                Where(item => !item.isSheetLockOrUnLock && item.ImageTumbnailFront.ImageFileOrderNumber != -1).Count();

            // With nothing unlocked there is nothing to rotate, so the user is told to unlock
            // sheets and no dialog is shown.
            if (bgWorkerMaxCount == 0)
            {
                System.Windows.MessageBox.Show(this, "回転対象のシートがありません。\r\nロック解除が必要です。", ConfigControler.GetAppConfigValue("ApplicationDisplayName",""), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            var taskCreateDataArray = new Task[threadCount];
            System.Drawing.Point point;
            // The loading ring is created with a no-op handler only to read its size. The progress
            // dialog's top-left point is then placed so that it is centred on this window.
            using (var progress = new FormLoadingRing(new DoWorkEventHandler((sender2, e2) =>
            {
                return;
            }), null))
            {
                var pos = this.PointToScreen(new System.Windows.Point(0, 0));
                point = new System.Drawing.Point((int)(pos.X + (this.Width / 2) - progress.Width / 2),
                        (int)(pos.Y + (this.Height / 2) - progress.Height / 2));
            }

            ProgressDialog_WPF.ShowDialog(new DoWorkEventHandler((sender2, e2) =>
            {
                var bgWorker = ProgressDialog_WPF.GetBackgroundWorker(sender2);
                bgWorker.SetMaxValue(bgWorkerMaxCount);

                var angle = 0;
                // Maps the dialog choice to the angle passed on to rotationListviewItem: Left90 is
                // 90, Right180 is 180 and Right90 is 270. Any other value leaves 0.
                switch (windowFramLessSheetRotation.RotateEnum)
                {
                    case RotateEnum.Left90:
                        angle = 90;
                        break;
                    case RotateEnum.Right180:
                        angle = 180;
                        break;
                    case RotateEnum.Right90:
                        angle = 270;
                        break;
                }

                taskCreateDataArray[0] = System.Threading.Tasks.Task.Factory.StartNew(new Action(() =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        threadRotationChange(enumChangePage, angle, bgWorker, 0, oneTaskEndIndex);
                    }));
                }));

                // The second and third tasks exist only when the array was sized for three, so
                // WaitAll never sees a null slot.
                if (threadCount > 2)
                {
                    taskCreateDataArray[1] = System.Threading.Tasks.Task.Factory.StartNew(new Action(() =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            threadRotationChange(enumChangePage, angle, bgWorker, oneTaskEndIndex, twoTaskEndIndex);
                        }));
                    }));
                }
                if (threadCount > 2)
                {
                    taskCreateDataArray[2] = System.Threading.Tasks.Task.Factory.StartNew(new Action(() =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            threadRotationChange(enumChangePage, angle, bgWorker, twoTaskEndIndex, this.maxCount);
                        }));
                    }));
                }

                // Blocks the progress handler until every range has finished, so the dialog closes
                // only after all rows are processed. A task failure surfaces here and is rethrown.
                try
                {
                    System.Threading.Tasks.Task.WaitAll(taskCreateDataArray);
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }

                return;
            }), this, point, false, ProgressDialog_WPF.ValueStyle.Image, 100, null, null, bgWorkerMaxCount);
        }
        /// <summary>
        /// Same rotation as rotationSave, but the current rotation is passed in and 0 is not mapped
        /// to 360. For example, 0 to 90 gives -90, so Rotate270FlipNone, the same result
        /// rotationSave reaches through 270. The tmp_ copy and the swallowed exceptions behave the
        /// same way.
        /// </summary>
        private void imageFileRotationSave(string imagePath, int rotation, int angle)
        {
            if (rotation != angle)
            {
                int changeAngle = rotation - angle;
                if (changeAngle >= 360)
                {
                    changeAngle = changeAngle - 360;
                }
                RotateFlipType rotateFlipType;
                switch (changeAngle)
                {
                    case 90:
                    case -270:
                        rotateFlipType = RotateFlipType.Rotate90FlipNone;
                        break;
                    case 180:
                    case -180:
                        rotateFlipType = RotateFlipType.Rotate180FlipNone;
                        break;
                    case 270:
                    case -90:
                        rotateFlipType = RotateFlipType.Rotate270FlipNone;
                        break;
                    default:
                        rotateFlipType = RotateFlipType.RotateNoneFlipNone;
                        break;
                }
                try
                {
                    string tmpPath = Path.Combine(Path.GetDirectoryName(imagePath), "tmp_" + Path.GetFileName(imagePath));
                    File.Copy(imagePath, tmpPath, true);
                    using (System.Drawing.Image img = new System.Drawing.Bitmap(tmpPath))
                    {
                        img.RotateFlip(rotateFlipType);
                        img.Save(imagePath);
                    }

                    File.Delete(tmpPath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Processes rows from startIndex up to but not including endIndex. Each row is handled in
        /// its own synchronous dispatcher call, so the captured i is read before the loop advances
        /// it. Rows that are locked or have no front image (order number -1) are skipped and add no
        /// progress.
        /// </summary>
        private void threadRotationChange(FrameLessSheetWherePage enumChangePage, int angle, BackgroundWorkerCustom bgWorker, int startIndex, int endIndex)
        {
            UcFrameLessSheetListViewItem frameLessFrontSheetListViewItem;
            UcFrameLessSheetListViewItem frameLessBackSheetListViewItem;

            for (int i = startIndex; i < endIndex; i++)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (!this.mainFrameLessBindingItems[i].isSheetLockOrUnLock &&
                    this.mainFrameLessBindingItems[i].ImageTumbnailFront.ImageFileOrderNumber != -1)
                    {
                        switch (enumChangePage)
                        {
                            // onePage rotates only the front thumbnail, twoPage only the back and
                            // allPage both. In every case progress advances by one per row.
                            case FrameLessSheetWherePage.onePage:
                                frameLessFrontSheetListViewItem = this.mainFrameLessBindingItems[i].ImageTumbnailFront;
                                rotationListviewItem(angle, frameLessFrontSheetListViewItem);
                                break;
                            case FrameLessSheetWherePage.twoPage:
                                frameLessBackSheetListViewItem = this.mainFrameLessBindingItems[i].ImageTumbnailBack;
                                rotationListviewItem(angle, frameLessBackSheetListViewItem);
                                break;
                            case FrameLessSheetWherePage.allPage:
                                frameLessFrontSheetListViewItem = this.mainFrameLessBindingItems[i].ImageTumbnailFront;
                                rotationListviewItem(angle, frameLessFrontSheetListViewItem);
                                frameLessBackSheetListViewItem = this.mainFrameLessBindingItems[i].ImageTumbnailBack;
                                rotationListviewItem(angle, frameLessBackSheetListViewItem);
                                break;
                        }

                        // メモリあふれを避けるため。
                        bgWorker.ImageProgress_AddValue(1);
                        // Pushes a nested frame that exits only when the Background-priority
                        // ExitFrame call runs. Pending higher-priority dispatcher work, such as
                        // rendering and the progress update, is processed before the next row.
                        DispatcherFrame frame = new DispatcherFrame();
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
                        System.Windows.Threading.Dispatcher.PushFrame(frame);
                    }
                }));
            }
            return;
        }

        /// <summary>
        /// Rebuilds the name and number part rectangles per sheet side from the first sheet and its
        /// first page. It also grows listViewItemWidth and listViewItemHeight to fit the largest
        /// part. Those two sizes are only raised here and never reset, so a larger earlier value is
        /// kept.
        /// </summary>
        private void createPartRect()
        {
            this.numberRectList = new SortedDictionary<int, List<Rect>>();
            this.nameRectList = new SortedDictionary<int, List<Rect>>();
            this.sheetRec = new Rect(0, 0, 0, 0);
            DataRow[] scannedNameListPartDrs = this.scannedDataEntity.GetMapFrameLessPartForFreeFormatTabEnum((long)FreeFormatTabEnum.NameRec, this.dataUnitID);
            DataRow[] scannedNumberPartDrs = this.scannedDataEntity.GetMapFrameLessPartForFreeFormatTabEnum((long)FreeFormatTabEnum.NumberRec, this.dataUnitID);

            int sheetId = (int)this.sheetInfoEntity.GetSheets()[0].Field<long>("ID");
            DataRow sheetPageDr = this.sheetInfoEntity.GetSheetPages(sheetId)[0];
            foreach (DataRow scannerNumberdr in scannedNumberPartDrs)
            {
                List<Rect> partRects = new List<Rect>();
                // areaIsFaceSide is the side number, 1 for front and so on. It keys the dictionary
                // and, minus one, indexes angles. SortedDictionary.Add throws if two number parts
                // share a side.
                int areaIsFaceSide = (int)scannerNumberdr.Field<long>("areaIsFaceSide");
                DataRow sheetInfoSpareFormatPagedr = this.sheetInfoEntity.GetFrameLessgradeClassNumbePartDr(1, (int)scannerNumberdr.Field<long>("partID"), (int)sheetPageDr.Field<long>("ID"));
                Rect numberRect = new Rect(sheetInfoSpareFormatPagedr.Field<double>("X"), sheetInfoSpareFormatPagedr.Field<double>("Y"), sheetInfoSpareFormatPagedr.Field<double>("width"), sheetInfoSpareFormatPagedr.Field<double>("height"));
                partRects.Add(numberRect);

                this.numberRectList.Add(areaIsFaceSide, partRects);
                // For sides shown at 90 or 270 degrees, width and height are swapped before the
                // millimetre-to-pixel conversion at 96 dpi. For example, a 100 mm wide, 50 mm tall
                // part sizes the cell as 50 mm wide and 100 mm tall. Other angles leave the cell
                // size unchanged.
                switch (this.angles[areaIsFaceSide - 1])
                {
                    case 0:
                    case 180:
                        {
                            var pixelSheetWidth = ImageControler.ConvertMillimeterToPixel(sheetInfoSpareFormatPagedr.Field<double>("width"),96);
                            if (this.listViewItemWidth < pixelSheetWidth)
                            {
                                this.listViewItemWidth = pixelSheetWidth;
                            }
                            var pixelSheetHeight = ImageControler.ConvertMillimeterToPixel(sheetInfoSpareFormatPagedr.Field<double>("height"),96);
                            if (this.listViewItemHeight < pixelSheetHeight)
                            {
                                this.listViewItemHeight = pixelSheetHeight;
                            }
                        }
                        break;
                    case 90:
                    case 270:
                        {
                            var pixelSheetWidth = ImageControler.ConvertMillimeterToPixel(sheetInfoSpareFormatPagedr.Field<double>("height"),96);
                            if (this.listViewItemWidth < pixelSheetWidth)
                            {
                                this.listViewItemWidth = pixelSheetWidth;
                            }
                            var pixelSheetHeight = ImageControler.ConvertMillimeterToPixel(sheetInfoSpareFormatPagedr.Field<double>("width"),96);
                            if (this.listViewItemHeight < pixelSheetHeight)
                            {
                                this.listViewItemHeight = pixelSheetHeight;
                            }
                        }
                        break;
                }
            }
            // Same handling for the name part rectangles, which go into nameRectList and can also
            // widen or heighten the cell.
            foreach (DataRow scannerNameListdr in scannedNameListPartDrs)
            {
                List<Rect> partRects = new List<Rect>();
                int areaIsFaceSide = (int)scannerNameListdr.Field<long>("areaIsFaceSide");
                DataRow sheetInfoSpareFormatPagedr = this.sheetInfoEntity.GetFrameLessgradeClassNumbePartDr(1, (int)scannerNameListdr.Field<long>("partID"), (int)sheetPageDr.Field<long>("ID"));
                Rect nameListRect = new Rect(sheetInfoSpareFormatPagedr.Field<double>("X"), sheetInfoSpareFormatPagedr.Field<double>("Y"), sheetInfoSpareFormatPagedr.Field<double>("width"), sheetInfoSpareFormatPagedr.Field<double>("height"));
                partRects.Add(nameListRect);

                this.nameRectList.Add(areaIsFaceSide, partRects);
                switch (this.angles[areaIsFaceSide - 1])
                {
                    case 0:
                    case 180:
                        {
                            var pixelSheetWidth = ImageControler.ConvertMillimeterToPixel(sheetInfoSpareFormatPagedr.Field<double>("width"),96);
                            if (this.listViewItemWidth < pixelSheetWidth)
                            {
                                this.listViewItemWidth = pixelSheetWidth;
                            }
                            var pixelSheetHeight = ImageControler.ConvertMillimeterToPixel(sheetInfoSpareFormatPagedr.Field<double>("height"),96);
                            if (this.listViewItemHeight < pixelSheetHeight)
                            {
                                this.listViewItemHeight = pixelSheetHeight;
                            }
                        }
                        break;
                    case 90:
                    case 270:
                        {
                            var pixelSheetWidth = ImageControler.ConvertMillimeterToPixel(sheetInfoSpareFormatPagedr.Field<double>("height"),96);
                            if (this.listViewItemWidth < pixelSheetWidth)
                            {
                                this.listViewItemWidth = pixelSheetWidth;
                            }
                            var pixelSheetHeight = ImageControler.ConvertMillimeterToPixel(sheetInfoSpareFormatPagedr.Field<double>("width"),96);
                            if (this.listViewItemHeight < pixelSheetHeight)
                            {
                                this.listViewItemHeight = pixelSheetHeight;
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Builds the name column control for grid row cellIndex. Its label shows the 年クラス番号氏名
        /// column of the NamelistDt row at that index.
        /// </summary>
        private UcFrameLessNameListSetting createFrameLessNameListSetting(int cellIndex, ref DataRow studentImageFilesListDr, bool isDeleteSheet)
        {
            var ucFrameLessNameListSetting = new UcFrameLessNameListSetting()
            {
                rowIndex = cellIndex,
            };
            ucFrameLessNameListSetting.lblGrade.Content = this.NamelistDt.Rows[cellIndex]["年クラス番号氏名"];

            return ucFrameLessNameListSetting;
        }
        /// <summary>
        /// Builds one grid row from its controls and adds it to the list. When listViewItemBack is
        /// null the row is single-page and ImageTumbnailBack is left unset. isSheetLockOrUnLock is
        /// copied from the lock control's value at the time the row is created.
        /// </summary>
        private FrameLessBindingItem createFrameLessBingding(int rowIndex, UcFrameLessSheetListViewItem listViewItemFront, UcFrameLessNameListSetting ucFrameLessNameListSetting, bool isAddSheet, UcFrameLessUpAndDownBtn ucFrameLessUpAndDownBtn, List<FrameLessBindingItem> frameLessBindingItems, UcFrameLessLock ucFrameLessLock, int nameListID, UcFrameLessSheetListViewItem listViewItemBack = null, bool isAddMode = false)
        {
            FrameLessBindingItem frameLessBindingItem;
            if (listViewItemBack == null)
            {
                frameLessBindingItem = new FrameLessBindingItem()
                {
                    NameListID = nameListID,
                    ImageTumbnailFront = listViewItemFront,
                    NameListSetting = ucFrameLessNameListSetting,
                    UpAndDownBtn = ucFrameLessUpAndDownBtn,
                    SheetLockOrUnLock = ucFrameLessLock,
                    isSheetLockOrUnLock = ucFrameLessLock.isSheetLockOrUnLock,
                    IsAddSheet = isAddSheet
                };
                frameLessBindingItemAddOrInsert(isAddMode, frameLessBindingItem, rowIndex, frameLessBindingItems);
                return frameLessBindingItem;
            }


            frameLessBindingItem = new FrameLessBindingItem()
            {
                NameListID = nameListID,
                ImageTumbnailFront = listViewItemFront,
                ImageTumbnailBack = listViewItemBack,
                NameListSetting = ucFrameLessNameListSetting,
                UpAndDownBtn = ucFrameLessUpAndDownBtn,
                SheetLockOrUnLock = ucFrameLessLock,
                isSheetLockOrUnLock = ucFrameLessLock.isSheetLockOrUnLock,
                IsAddSheet = isAddSheet
            };
            frameLessBindingItemAddOrInsert(isAddMode, frameLessBindingItem, rowIndex, frameLessBindingItems);
            return frameLessBindingItem;
        }
        /// <summary>
        /// In add mode the row is appended. Otherwise it is inserted at rowIndex, shifting later
        /// rows down, and List.Insert throws if rowIndex is greater than the current count.
        /// </summary>
        private void frameLessBindingItemAddOrInsert(bool isAddMode, FrameLessBindingItem frameLessBindingItem, int rowIndex, List<FrameLessBindingItem> frameLessBindingItems)
        {
            if (isAddMode)
            {
                frameLessBindingItems.Add(frameLessBindingItem);
            }
            else
            {
                frameLessBindingItems.Insert(rowIndex, frameLessBindingItem);
            }
        }
        #region 移動イベント
        /// <summary>
        /// Moves the selected sheet up by one slot. Validation errors are joined with no separator
        /// and shown in one warning, and nothing moves.
        /// </summary>
        public void event_SheetOneUp(object sender, EventArgs e)
        {
            List<string> errorDataList = new List<string>();
            this.checkErrorData(ref errorDataList);
            if (errorDataList.Count > 0)
            {
                string message = "";
                foreach (string errorData in errorDataList)
                {
                    message += errorData;
                }
                System.Windows.MessageBox.Show(this, message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            this.setChangeUpDownSheet(-1);
        }

        public void event_SheetOneDown(object sender, EventArgs e)
        {
            List<string> errorDataList = new List<string>();
            this.checkErrorData(ref errorDataList);
            if (errorDataList.Count > 0)
            {
                string message = "";
                foreach (string errorData in errorDataList)
                {
                    message += errorData;
                }
                System.Windows.MessageBox.Show(this, message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            // Moves the selected sheet down by one slot through the same helper as the up button,
            // with direction 1.
            this.setChangeUpDownSheet(1);
        }
        /// <summary>
        /// Packs sheets upward from the current row. Each unlocked row with a front image, from the
        /// current row to the end, moves into the slot chosen by getFindNearestOrLess from
        /// getEmptyNo, and its old slot is emptied.
        /// </summary>
        public void event_SheetUp(object sender, EventArgs e)
        {
            List<string> errorDataList = new List<string>();
            this.checkErrorData(ref errorDataList);
            if (errorDataList.Count > 0)
            {
                string message = "";
                foreach (string errorData in errorDataList)
                {
                    message += errorData;
                }
                System.Windows.MessageBox.Show(this, message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            var selectedItemTag = dataGrid.CurrentItem as FrameLessBindingItem;

            // No is 1-based, so No - 1 is the row's index in mainFrameLessBindingItems.
            var rowIndex = selectedItemTag.No - 1;

            int retStudentNo = -1;

            for (int j = rowIndex; j < this.mainFrameLessBindingItems.Count; j++)
            {
                // ロックされていないシートのみ移動。
                if (!this.mainFrameLessBindingItems[j].isSheetLockOrUnLock && this.mainFrameLessBindingItems[j].ImageTumbnailFront.ImageFileOrderNumber != -1)
                {
                    // getEmptyNo is called afresh for each row. A negative result means no target
                    // slot, and the row stays where it is.
                    int changeIndex = getFindNearestOrLess(getEmptyNo(), this.mainFrameLessBindingItems[j].No - 1);

                    if (changeIndex >= 0)
                    {
                        this.mainFrameLessBindingItems[changeIndex] = this.replaceFlbItem(this.mainFrameLessBindingItems[changeIndex], this.mainFrameLessBindingItems[j]);
                        this.mainFrameLessBindingItems[j] = this.setEmptyFrameLessBindingItem(this.mainFrameLessBindingItems[j].No, this.mainFrameLessBindingItems[j]);
                        // Remembers only the first target index, so focus goes to the slot the
                        // first moved sheet landed in. It stays -1 when nothing moved.
                        if (retStudentNo < 0)
                        {
                            retStudentNo = changeIndex;
                        }
                    }
                }
            }

            // ボタンアクティブ
            this.setUpDownBtnEnable();
            // The grid is re-bound to the updated list before focus is set on the remembered row.
            this.dataGrid.ItemsSource = this.mainFrameLessBindingItems;

            this.setDataGridFocusForUpDown(retStudentNo);
        }
        #endregion
    }
}
