/*
 * Holds plain data for the sort grid. FrameLessBindingItem is one grid row: it bundles the row's
 * user controls (move buttons, front and back thumbnails, name selector, lock control) with a
 * number, a name-list ID, a lock flag and a new-row flag. The sort window reads
 * isSheetLockOrUnLock and ImageTumbnailFront when unlocking rows. DeleteItem pairs a sheet order
 * number with the page side it refers to.
 */
using System.Windows;
using System.Windows.Controls;
using Core;
using Definition;
using static Definition.Enums;
using DigiRakuIF;
using Control = System.Windows.Controls.Control;
using Point = System.Windows.Point;
using System.Resources;
using System.Windows.Markup;
using DigiRakuUI.Properties;

namespace DigiRakuUI
{
    /// <summary>
    /// Properties wrap private fields with no change notification. Changing a value does not
    /// refresh a bound view, which is why the sort window removes the item and inserts it again.
    /// </summary>
    public class FrameLessBindingItem
    {
        private int _no;
        private int _nameListID;
        private UcFrameLessUpAndDownBtn _upAndDownBtn;
        private UcFrameLessSheetListViewItem _imageTumbnail;
        private UcFrameLessSheetListViewItem _imageTumbnail2;
        private UcFrameLessNameListSetting _nameListSetting;
        private UcFrameLessLock _sheetLockOrUnLock;
        private bool _isSheetLockOrUnLock;
        private bool _isAddSheet;

        /// <summary>
        /// 番号を設定または取得
        /// </summary>
        public int No
        {
            get { return this._no; }
            set { this._no = value; }
        }

        /// <summary>
        /// ListIDを設定または取得
        /// </summary>
        public int NameListID
        {
            get { return this._nameListID; }
            set { this._nameListID = value; }
        }

        /// <summary>
        /// 前後へ移動用ボタンを設定または取得
        /// </summary>
        public UcFrameLessUpAndDownBtn UpAndDownBtn
        {
            get { return this._upAndDownBtn; }
            set { this._upAndDownBtn = value; }
        }

        /// <summary>
        /// 表面画像を設定または取得
        /// </summary>
        public UcFrameLessSheetListViewItem ImageTumbnailFront
        {
            get { return this._imageTumbnail; }
            set { this._imageTumbnail = value; }
        }

        /// <summary>
        /// 裏面画像を設定または取得
        /// </summary>
        public UcFrameLessSheetListViewItem ImageTumbnailBack
        {
            get { return this._imageTumbnail2; }
            set { this._imageTumbnail2 = value; }
        }

        /// <summary>
        /// 氏名の選択用コンボボックスを設定または取得
        /// </summary>
        public UcFrameLessNameListSetting NameListSetting
        {
            get { return this._nameListSetting; }
            set { this._nameListSetting = value; }
        }

        /// <summary>
        /// ロック用コントロールを設定または取得
        /// </summary>
        public UcFrameLessLock SheetLockOrUnLock
        {
            get { return this._sheetLockOrUnLock; }
            set { this._sheetLockOrUnLock = value; }
        }

        /// <summary>
        /// ロックしているかどうか
        /// </summary>
        public bool isSheetLockOrUnLock
        {
            // This flag is separate from the SheetLockOrUnLock control. sheetUnLock resets the
            // flag and the control's state together, so the two must be kept in step.
            get { return this._isSheetLockOrUnLock; }
            set { this._isSheetLockOrUnLock = value; }
        }

        /// <summary>
        /// 新規行かどうか
        /// </summary>
        public bool IsAddSheet
        {
            get { return this._isAddSheet; }
            set { this._isAddSheet = value; }
        }

        public FrameLessBindingItem Clone()
        {
            // MemberwiseClone makes a shallow copy. The ints and bools are copied, but the clone
            // shares the same control instances, so a change made to a control through the clone
            // also appears on the original.
            return (FrameLessBindingItem)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Identifies a page to delete by its sheet order number together with the front or back side.
    /// </summary>
    public class DeleteItem
    {
        private long _sheetOrderNumber;
        private FrameLessSheetWherePage _wherePage;

        /// <summary>
        /// 削除用保存順番号を取得または設定
        /// </summary>
        public long SheetOrderNumber
        {
            get { return this._sheetOrderNumber; }
            set { this._sheetOrderNumber = value; }
        }

        /// <summary>
        /// 削除用表面裏面判別を取得または設定
        /// </summary>
        public FrameLessSheetWherePage WherePage
        {
            get { return this._wherePage; }
            set { this._wherePage = value; }
        }
    }
}
