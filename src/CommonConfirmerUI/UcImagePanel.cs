/*
 * Lays out the added controls left to right and wraps each one that would cross the client width
 * onto a new row, with auto-scroll for overflow. The items list keeps the order for ReSetControl,
 * and AddControl re-lays out after every addition; SetMargin does not, so set margins before
 * adding controls or call ReSetControl afterwards.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CommonConfirmerUI
{
    /// <summary>
    /// 画像コントロールを左から右へ並べ、幅に収まらなければ次の段へ折り返して表示するパネル（空欄まとめて確認画面用）。
    /// </summary>
    public class UcImagePanel : UserControl
    {
        private readonly List<Control> items = new List<Control>();
        private int marginX;
        private int marginY;

        public UcImagePanel()
        {
            this.AutoScroll = true;
        }

        /// <summary>
        /// コントロール同士の横と縦の間隔を設定する。
        /// </summary>
        public void SetMargin(int x, int y)
        {
            marginX = x;
            marginY = y;
        }

        /// <summary>
        /// コントロールを末尾に追加して並べ直す。
        /// </summary>
        public void AddControl(Control control)
        {
            items.Add(control);
            this.Controls.Add(control);
            ReSetControl();
        }

        /// <summary>
        /// 表示中のコントロールをすべて外す（破棄はしない）。
        /// </summary>
        public void ClearControls()
        {
            items.Clear();
            this.Controls.Clear();
        }

        /// <summary>
        /// 現在の幅に合わせてコントロールを並べ直す。
        /// </summary>
        public void ReSetControl()
        {
            int x = marginX;
            int y = marginY;
            int rowHeight = 0;
            int width = this.ClientSize.Width;
            foreach (var control in items)
            {
                // 段の先頭でなく、右端からはみ出すなら次の段へ
                if (x > marginX && x + control.Width > width)
                {
                    // Example: width 300, margins 10, controls 120 wide go to x=10 and x=140; the
                    // third would start at 270, and 270+120 exceeds 300, so it wraps.
                    x = marginX;
                    y += rowHeight + marginY;
                    rowHeight = 0;
                }
                // AutoScrollPosition is negative while scrolled, so adding it turns layout
                // coordinates into current client coordinates.
                control.Location = new Point(x + this.AutoScrollPosition.X, y + this.AutoScrollPosition.Y);
                x += control.Width + marginX;
                // The next row starts below the tallest control of this row.
                if (rowHeight < control.Height) rowHeight = control.Height;
            }
        }
    }
}
