/*
 * Implements part of the sheet sort window. It holds the per-sheet image record and the
 * drag-related dependency properties. It swaps the answer-area and name-area crops between a front
 * and back thumbnail. It bulk-unlocks locked rows behind a progress dialog, clears mark-area
 * scoring values before a sheet is recombined, and asks the recombine question through a dialog
 * that returns a three-way answer. For a swap, frontToBackChange first saves both sides' crop
 * geometry, clears the images, and calls replaceNumberImageAndNameImage to recrop from the other
 * side's rectangles. It then applies the saved geometry crosswise. For unlocking, btnUnlock_Click
 * runs sheetUnLock on the UI thread for each qualifying row and advances the progress bar once per
 * row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Core;
using Definition;
using static Definition.Enums;
using Point = System.Windows.Point;
using Control = System.Windows.Controls.Control;
using System.Windows.Media.Media3D;
using System.Data;
using CommonXDAO;
using System.Security.Cryptography;
using DigiRakuUI.Properties;

namespace DigiRakuUI
{
    ///-------------------------------------------------------------------------------------------
    /// <summary>
    ///     Sortフォームのクラス </summary>
    ///-------------------------------------------------------------------------------------------
    public partial class FormFrameLessSheetSort : Window
    {
        /// <summary>
        /// Record for one sheet pairing its front and back images, with no logic of its own. Each
        /// order number has a current value and a "Before..." copy taken at reading or rescan time,
        /// alongside rotations, file paths and flags that mark what changed.
        /// </summary>
        public class ImageData
        {
            /// <summary>
            /// No（自動連番）を取得または設定します。
            /// </summary>
            public long No { get; set; }
            /// <summary>
            /// 読取時の表面の画像順番号を取得または設定します。
            /// </summary>
            public long BeforeFrontFileOrderNumber { get; set; }
            /// <summary>
            /// 表面の画像順番号を取得または設定します。
            /// </summary>
            public long FrontFileOrderNumber { get; set; }
            /// <summary>
            /// 読取時の表面の保存順番号を取得または設定します。
            /// </summary>
            public long BeforeFrontSheetOrderNumber { get; set; }
            /// <summary>
            /// 表面の保存順番号を取得または設定します。
            /// </summary>
            public long SheetOrderNumber { get; set; }
            /// <summary>
            /// 表面のファイル名を取得または設定します。
            /// </summary>
            public string FrontFileName { get; set; }
            /// <summary>
            /// 読取時の裏面の画像順番号を取得または設定します。
            /// </summary>
            public long BeforeBackFileOrderNumber { get; set; }
            /// <summary>
            /// 裏面の画像順番号を取得または設定します。
            /// </summary>
            public long BackFileOrderNumber { get; set; }
            /// <summary>
            /// 読取時の裏面の保存順番号を取得または設定します。
            /// </summary>
            public long BeforeBackSheetOrderNumber { get; set; }
            /// <summary>
            /// 裏面の保存順番号を取得または設定します。
            /// </summary>
            public long BackSheetOrderNumber { get; set; }
            /// <summary>
            /// 裏面のファイル名を取得または設定します。
            /// </summary>
            public string BackFileName { get; set; }
            /// <summary>
            /// 表面の回転数を取得または設定します。
            /// </summary>
            public int FrontRotation { get; set; }
            /// <summary>
            /// 裏面の回転数を取得または設定します。
            /// </summary>
            public int BackRotation { get; set; }
            /// <summary>
            /// 表面の画像パスを取得または設定します。
            /// </summary>
            public string FrontImageFilePath { get; set; }
            /// <summary>
            /// 裏面の画像パスを取得または設定します。
            /// </summary>
            public string BackImageFilePath { get; set; }
            /// <summary>
            /// 回転を変更したかどうかを取得または設定します。
            /// </summary>
            public bool ChangeRotate { get; set; }
            /// <summary>
            /// 表面の順番を変更したかどうかを取得または設定します。
            /// </summary>
            public bool ChangeFrontOrder { get; set; }
            /// <summary>
            /// 裏面の順番を変更したかどうかを取得または設定します。
            /// </summary>
            public bool ChangeBackOrder { get; set; }
            /// <summary>
            /// 表面の再読み込みを行うかどうかを取得または設定します。
            /// </summary>
            public bool ReScanImage { get; set; }
            /// <summary>
            /// 裏面の再読み込みを行うかどうかを取得または設定します。
            /// </summary>
            public bool ReScanBackImage { get; set; }
            /// <summary>
            /// 読取中の表面の保存順番号を取得または設定します。
            /// </summary>
            public long BeforeReScanFrontOrderNumber { get; set; }
            /// <summary>
            /// 読取中の裏面の保存順番号を取得または設定します。
            /// </summary>
            public long BeforeReScanBackOrderNumber { get; set; }

            /// <summary>
            /// All long members start at 0, all bools at false and all strings at null, so every
            /// value the caller needs must be assigned explicitly.
            /// </summary>
            public ImageData()
            {
            }
        }

        /// <summary>
        /// The owner type here is AutoDragScrollingProvider, not this window. The default is
        /// double.NaN, which never equals itself, so a test for an unset value needs double.IsNaN
        /// rather than ==.
        /// </summary>
        public static readonly DependencyProperty LineSizeForVerticalChangeProperty = DependencyProperty.RegisterAttached(
            "LineSizeForVerticalChange", typeof(double), typeof(DigiRakuIF.FrameLessSheetIF.AutoDragScrollingProvider), new PropertyMetadata(double.NaN));
        /// <summary>
        /// Registered without metadata, so the default value is null until a drag assigns an item.
        /// </summary>
        public static readonly DependencyProperty DraggedItemProperty = DependencyProperty.Register(
            "DraggedItem", typeof(FrameLessBindingItem), typeof(FormFrameLessSheetSort));
        /// <summary>
        /// The owner type is UcFrameLessSheetListViewItem, so this name must stay unique among
        /// properties registered on that type. A second registration with the same name and owner
        /// throws when the type initializes.
        /// </summary>
        public static readonly DependencyProperty DraggedCellItemProperty = DependencyProperty.Register(
            "DraggedCellItem", typeof(UcFrameLessSheetListViewItem), typeof(UcFrameLessSheetListViewItem));

        #region 表面と裏面の入れ替え

        /// <summary>
        /// Both items are reference types. The ref modifiers only pass the same variables on to the
        /// two helper calls, and this method never reassigns them.
        /// </summary>
        private void frontToBackChange(ref UcFrameLessSheetListViewItem frontItem, ref UcFrameLessSheetListViewItem backItem)
        {
            // Both sides' widths, heights and margins are copied into locals before anything
            // changes. The recrop and the crosswise assignments below would otherwise overwrite
            // the values still needed for the other side.
            double FrontNumberSessionWidth = frontItem.imgNumberImage.Width;
            double FrontNumberSessionHeight = frontItem.imgNumberImage.Height;
            Thickness FrontNumberSessionMargin = frontItem.imgNumberImage.Margin;
            double FrontNameSessionWidth = frontItem.imgNameImage.Width;
            double FrontNameSessionHeight = frontItem.imgNameImage.Height;
            Thickness FrontNameSessionMargin = frontItem.imgNameImage.Margin;
            double BackNumberSessionWidth = backItem.imgNumberImage.Width;
            double BackNumberSessionHeight = backItem.imgNumberImage.Height;
            Thickness BackNumberSessionMargin = backItem.imgNumberImage.Margin;
            double BackNameSessionWidth = backItem.imgNameImage.Width;
            double BackNameSessionHeight = backItem.imgNameImage.Height;
            Thickness BackNameSessionMargin = backItem.imgNameImage.Margin;
            //画像がないページがあった場合
            if (backItem.ImageFilePath == null)
            {
                // When the back page has no image, its saved geometry is replaced by the front's.
                // The front therefore keeps its own size after the swap: a 200x50 front with an
                // empty back ends as 200x50, and so does the back.
                BackNumberSessionWidth = frontItem.imgNumberImage.Width;
                BackNumberSessionHeight = frontItem.imgNumberImage.Height;
                BackNameSessionWidth = frontItem.imgNameImage.Width;
                BackNameSessionHeight = frontItem.imgNameImage.Height;
                BackNameSessionMargin = frontItem.imgNameImage.Margin;
                BackNumberSessionMargin = frontItem.imgNumberImage.Margin;
            }
            //表面がなかった場合
            if (frontItem.ImageFilePath == null)
            {
                // This mirrors the block above. If both paths are null, the first block only
                // changed locals, so this block still reads the back's real values and the result
                // is a plain swap.
                FrontNumberSessionWidth = backItem.imgNumberImage.Width;
                FrontNumberSessionHeight = backItem.imgNumberImage.Height;
                FrontNameSessionWidth = backItem.imgNameImage.Width;
                FrontNameSessionHeight = backItem.imgNameImage.Height;
                FrontNameSessionMargin = backItem.imgNameImage.Margin;
                FrontNumberSessionMargin = backItem.imgNumberImage.Margin;
            }
            //一旦、表・裏の回路画像、氏名欄画像を削除する
            frontItem.imgNumberImage.Source = null;
            // All four sources are cleared first because replaceNumberImageAndNameImage sets a
            // source only when the item has a file path. An item without an image therefore ends
            // up blank instead of showing its old crop.
            frontItem.imgNameImage.Source = null;
            backItem.imgNumberImage.Source = null;
            backItem.imgNameImage.Source = null;
            //回答欄画像、氏名欄画像
            replaceNumberImageAndNameImage(ref frontItem, ref backItem);
            //フレーム
            frontItem.imgNameImage.Width = BackNameSessionWidth;
            // The front receives the geometry saved from the back and the back receives the
            // front's, matching the rectangles just exchanged. These assignments must come after
            // the locals were filled.
            frontItem.imgNameImage.Height = BackNameSessionHeight;
            frontItem.imgNameImage.Margin = BackNameSessionMargin;
            frontItem.imgNumberImage.Width = BackNumberSessionWidth;
            frontItem.imgNumberImage.Height = BackNumberSessionHeight;
            frontItem.imgNumberImage.Margin = BackNumberSessionMargin;
            backItem.imgNameImage.Width = FrontNameSessionWidth;
            backItem.imgNameImage.Height = FrontNameSessionHeight;
            backItem.imgNameImage.Margin = FrontNameSessionMargin;
            backItem.imgNumberImage.Width = FrontNumberSessionWidth;
            backItem.imgNumberImage.Height = FrontNumberSessionHeight;
            // The thumbnails are then exchanged by passing each item's current order number
            // together with the onePage and twoPage positions.
            backItem.imgNumberImage.Margin = FrontNumberSessionMargin;
            //サムネイル
            replaceImageTumbnail(ref frontItem, ref backItem,
                frontItem.ImageFileOrderNumber, backItem.ImageFileOrderNumber,
                FrameLessSheetWherePage.onePage, FrameLessSheetWherePage.twoPage);
        }

        /// <summary>
        /// 回答欄画像・氏名欄画像を入れ替える
        /// </summary>
        /// <param name="frontItem"></param>
        /// <param name="backItem"></param>
        private void replaceNumberImageAndNameImage(ref UcFrameLessSheetListViewItem frontItem, ref UcFrameLessSheetListViewItem backItem)
        {
            //回答欄(表→裏)
            if (checkRect(numberRectList, (int)backItem.frameLessSheetWherePage))
            {
                // The front takes the first rectangle listed for the back's page index, and only
                // entry [0] of that page's list is used. The rectangle is stored even when there
                // is no image to crop.
                frontItem.NumberRect = numberRectList[(int)backItem.frameLessSheetWherePage][0];
                // The recrop angle is the item's current rotation minus angles[1]. For example,
                // with nowRotation 180 and angles[1] 90, the crop is requested at 90 and the
                // control is then given a RotateTransform of 90.
                int AngleForRecalculation = frontItem.nowRotation - angles[1];
                // With a null path, the NumberRect is still updated but no image is loaded, so the
                // source stays null from the clearing done by the caller.
                if (frontItem.ImageFilePath != null)
                {
                    frontItem.imgNumberImage.Source = ImageControler.GetImageSouce_FreamLessSheetView_RotationChange(
                        frontItem.ImageFilePath, frontItem.NumberRect, 96,
                        96, AngleForRecalculation);
                    frontItem.imgNumberImage.LayoutTransform = new RotateTransform(angles[1]);
                }
            }
            //氏名欄(表→裏)
            if (checkRect(nameRectList, (int)backItem.frameLessSheetWherePage))
            {
                // Same steps as the answer area, using the name rectangle list and still angles[1]
                // for the front item.
                frontItem.NameRect = nameRectList[(int)backItem.frameLessSheetWherePage][0];
                int AngleForRecalculation = frontItem.nowRotation - angles[1];
                if (frontItem.ImageFilePath != null)
                {
                    frontItem.imgNameImage.Source = ImageControler.GetImageSouce_FreamLessSheetView_RotationChange(
                        frontItem.ImageFilePath, frontItem.NameRect, 96,
                        96, AngleForRecalculation);
                    frontItem.imgNameImage.LayoutTransform = new RotateTransform(angles[1]);
                }
            }
            //回答欄(裏→表)
            if (checkRect(numberRectList, (int)frontItem.frameLessSheetWherePage))
            {
                // frameLessSheetWherePage is not changed by the blocks above, so reading it here
                // still gives the front's original page. The back item uses angles[0] where the
                // front used angles[1].
                backItem.NumberRect = numberRectList[(int)frontItem.frameLessSheetWherePage][0];
                int AngleForRecalculation = backItem.nowRotation - angles[0];
                if (backItem.ImageFilePath != null)
                {
                    backItem.imgNumberImage.Source = ImageControler.GetImageSouce_FreamLessSheetView_RotationChange(
                        backItem.ImageFilePath, backItem.NumberRect, 96,
                        96, AngleForRecalculation);
                    backItem.imgNumberImage.LayoutTransform = new RotateTransform(angles[0]);
                }
            }
            //氏名欄(裏→表)
            if (checkRect(nameRectList, (int)frontItem.frameLessSheetWherePage))
            {
                // The name area for the back item follows the same pattern, using the front's page
                // index and angles[0].
                backItem.NameRect = nameRectList[(int)frontItem.frameLessSheetWherePage][0];
                int AngleForRecalculation = backItem.nowRotation - angles[0];
                if (backItem.ImageFilePath != null)
                {
                    backItem.imgNameImage.Source = ImageControler.GetImageSouce_FreamLessSheetView_RotationChange(
                        backItem.ImageFilePath, backItem.NameRect, 96,
                        96, AngleForRecalculation);
                    backItem.imgNameImage.LayoutTransform = new RotateTransform(angles[0]);
                }
            }
        }

        #endregion

        #region ロック解除

        /// <summary>
        /// checkSheetControl receives the message to use when there are no locked sheets and fills
        /// maxcount through ref. Nothing happens unless it returns true, and maxcount then sets the
        /// progress bar's maximum.
        /// </summary>
        private void btnUnlock_Click(object sender, RoutedEventArgs e)
        {
            int maxcount = 0;
            if (checkSheetControl(ref maxcount, "ロックされている答案がありません。", true))
            {
                // The loading ring is created with an empty work handler only to read its size,
                // and it is disposed right away. Example: with the window at screen (100, 50),
                // width 800 and ring width 200, X = 100 + 400 - 100 = 400.
                System.Drawing.Point loadingringpoint;
                using (FormLoadingRing formLoadingRing = new FormLoadingRing(
                    new DoWorkEventHandler((sender2, e2) =>
                    {
                        //特に何もせず終了
                    }), null))
                {
                    Point sp = this.PointToScreen(new Point(0, 0));
                    loadingringpoint = new System.Drawing.Point((int)(sp.X + this.Width / 2 - formLoadingRing.Width / 2),
                        (int)(sp.Y + this.Height / 2 - formLoadingRing.Height / 2));
                }

                // The work handler runs on the progress dialog's background worker. All row
                // changes are marshalled back with Dispatcher.Invoke because they touch the grid's
                // ObservableCollection and its controls.
                DoWorkEventHandler dowork = new DoWorkEventHandler((sender2, e2) =>
                {
                    var bgWorker = ProgressDialog_WPF.GetBackgroundWorker(sender2);
                    bgWorker.SetMaxValue(maxcount);
                    Dispatcher.Invoke((Action)(() =>
                    {
                        ObservableCollection<FrameLessBindingItem> data = (ObservableCollection<FrameLessBindingItem>)dataGrid.ItemsSource;
                        for (int i = 0; i < mainFrameLessBindingItems.Count; i++)
                        {
                            // Only rows flagged as locked whose front thumbnail has an order
                            // number other than -1 are unlocked and counted on the progress bar.
                            if (mainFrameLessBindingItems[i].isSheetLockOrUnLock == true &&
                                mainFrameLessBindingItems[i].ImageTumbnailFront.ImageFileOrderNumber != -1)
                            {
                                sheetUnLock(mainFrameLessBindingItems[i], data);
                                bgWorker.ImageProgress_AddValue(1);

                                // Dispatcher.CurrentDispatcher is the UI dispatcher here because
                                // this code runs inside Invoke. PushFrame runs a nested message
                                // loop, and queuing ExitFrame at Background priority first lets
                                // higher-priority work such as rendering run, so the progress
                                // dialog can repaint between rows.
                                DispatcherFrame frame = new DispatcherFrame();
                                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                                    new DispatcherOperationCallback(ExitFrame), frame);
                                Dispatcher.PushFrame(frame);
                            }
                        }
                        //ページの前後ボタン受付のON/OFFをチェック
                        setUpDownBtnEnable();
                    }));
                });

                // maxValue repeats maxcount so the dialog's scale matches the number of rows
                // unlocked.
                ProgressDialog_WPF.ShowDialog(
                    dowork,
                    this,
                    loadingringpoint,
                    false,
                    ProgressDialog_WPF.ValueStyle.Image,
                    100,
                    maxValue: (long)maxcount
                    );
            }
        }

        //ロック解除
        private void sheetUnLock(FrameLessBindingItem frameLessBindingItem, ObservableCollection<FrameLessBindingItem> data)
        {
            // The item must already be in data. If it were not, IndexOf would return -1, Remove
            // would do nothing and Insert(-1, …) would throw ArgumentOutOfRangeException.
            int index = data.IndexOf(frameLessBindingItem);
            setUcFrameLessLock(frameLessBindingItem.SheetLockOrUnLock, false);
            frameLessBindingItem.isSheetLockOrUnLock = false;
            // FrameLessBindingItem raises no property-change events. Removing the item and
            // inserting it again at the same index fires CollectionChanged, which makes the bound
            // grid regenerate that row with its unlocked state.
            data.Remove(frameLessBindingItem);
            data.Insert(index, frameLessBindingItem);
        }

        #endregion

        #region 再組み合わせ

        /// <summary>
        /// 再組み合わせを行うために既存の採点済み情報を削除する。
        /// </summary>
        /// <param name="sheetOrderNumber"></param>
        private void clearScoringResults(long sheetOrderNumber)
        {
            // Only cells whose group has the markArea read type are reset, and other read types
            // keep their values. A cell is touched only if it has a value or a changed state; for
            // example, "1" with notChanged is cleared, while "" with notChanged is skipped.
            foreach (DataRow dr in scannedDataEntity.GetScannedDataCellRows(sheetOrderNumber))
            {
                if ((dr.Field<string>("cellValue") != "" ||
                    dr.Field<long>("cellState") != (long)CorrectStateType.notChanged)
                    && scannedDataEntity.GetReadType((int)dr.Field<long>("groupID"))
                     == ReadType.markArea)
                {
                    // A null cellValue also counts as different from "", so it is normalized to ""
                    // as well.
                    dr["cellValue"] = "";
                    dr["cellState"] = CorrectStateType.notChanged;
                }
            }
        }

        #endregion

        #region ユーティリティメソッド

        /// <summary>
        /// 再組み合わせをしてもいいかダイアログを開いて確認する（FormMessageBox）
        /// </summary>
        /// <param name="message"></param>
        /// <param name="secondLineMessage1"></param>
        /// <param name="redTextMessage"></param>
        /// <param name="secondLineMessage2"></param>
        /// <param name="questionMessage"></param>
        /// <returns></returns>
        private bool? ReScanMessageShow(string message, string secondLineMessage1, string redTextMessage, string secondLineMessage2, string questionMessage)
        {
            // The dialog is modal and centered on this window. fm.Result is read only after
            // ShowDialog returns.
            FormMessageBox fm = new FormMessageBox(message, secondLineMessage1, redTextMessage, secondLineMessage2, questionMessage);
            fm.Owner = this;
            fm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            fm.Title = "組み合わせ保存";
            fm.ResizeMode = ResizeMode.NoResize;
            fm.ShowDialog();

            bool? result = null;

            // OK maps to true and NO maps to false. Any other result, such as the window being
            // closed, leaves null, so callers must handle three outcomes.
            switch (fm.Result)
            {
                case FormMessageBox.MessageBoxResult.ButtonOK:
                    result = true;
                    break;
                case FormMessageBox.MessageBoxResult.ButtonNO:
                    result = false;
                    break;
                default:
                    break;
            }

            return result;
        }

        #endregion
    }
}
