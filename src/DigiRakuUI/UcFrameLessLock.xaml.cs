using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DigiRakuUI
{
    /// <summary>
    /// The lock of one row of the sort grid (FormFrameLessSheetSort). Its image and label are set
    /// by the window (setUcFrameLessLock); a click raises event_LockOrUnLock with this control as
    /// sender, and the window unlocks its current row when the row is locked.
    /// </summary>
    public partial class UcFrameLessLock : UserControl
    {
        /// <summary>並べ替え画面（ボタン操作中フラグを立てる先）</summary>
        private readonly FormFrameLessSheetSort ownerWindow;

        public event EventHandler event_LockOrUnLock;

        /// <summary>ロックしているかどうか</summary>
        public bool isSheetLockOrUnLock { get; set; }

        public UcFrameLessLock(FormFrameLessSheetSort ownerWindow)
        {
            InitializeComponent();
            this.ownerWindow = ownerWindow;
        }

        private void btnLockOrUnLock_Click(object sender, RoutedEventArgs e)
        {
            event_LockOrUnLock?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// While the pointer is over the lock the grid starts no drag, so the click reaches the
        /// window (which ignores lock clicks during a drag).
        /// </summary>
        private void btnLockOrUnLock_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ownerWindow != null)
            {
                ownerWindow.isBtnControlling = true;
            }
        }

        private void btnLockOrUnLock_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ownerWindow != null)
            {
                ownerWindow.isBtnControlling = false;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ownerWindow != null && this.IsMouseOver)
            {
                ownerWindow.isBtnControlling = false;
            }
        }
    }
}
