using System;
using System.Windows;
using System.Windows.Controls;

namespace DigiRakuUI
{
    /// <summary>
    /// The move buttons of one row of the sort grid (FormFrameLessSheetSort): up into the empty
    /// rows above (event_SheetUp), one row up or down (event_SheetOneUp, event_SheetOneDown) and
    /// down into the rows below (event_SheetDown). The window acts on its current row.
    /// </summary>
    public partial class UcFrameLessUpAndDownBtn : UserControl
    {
        public event EventHandler event_SheetUp;
        public event EventHandler event_SheetDown;
        public event EventHandler event_SheetOneUp;
        public event EventHandler event_SheetOneDown;

        /// <param name="isDeleted">空き（削除済み）の行なら、ボタンは押せない状態で作ります</param>
        public UcFrameLessUpAndDownBtn(bool isDeleted)
        {
            InitializeComponent();
            btnUp.IsEnabled = !isDeleted;
            btnOneUp.IsEnabled = !isDeleted;
            btnOneDown.IsEnabled = !isDeleted;
            btnDown.IsEnabled = !isDeleted;
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            event_SheetUp?.Invoke(this, EventArgs.Empty);
        }

        private void btnOneUp_Click(object sender, RoutedEventArgs e)
        {
            event_SheetOneUp?.Invoke(this, EventArgs.Empty);
        }

        private void btnOneDown_Click(object sender, RoutedEventArgs e)
        {
            event_SheetOneDown?.Invoke(this, EventArgs.Empty);
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            event_SheetDown?.Invoke(this, EventArgs.Empty);
        }
    }
}
