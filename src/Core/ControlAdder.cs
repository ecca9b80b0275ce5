using System.Drawing;
using System.Windows.Forms;

namespace Core
{
    /// <summary>
    /// Windows Formsのコントロールを、親の中にある既存の子コントロールの右隣または下に並べて追加するクラスです。
    /// </summary>
    public static class ControlAdder
    {
        /// <summary>
        /// 既存の子コントロールの右端からmarginだけ空けた位置に追加します(最初の1つは左端)。縦位置は変えません。
        /// </summary>
        public static void AddControlHorizontal(Control parent, Control child, int margin = 0)
        {
            int right = 0;
            bool hasChild = false;
            foreach (Control control in parent.Controls)
            {
                // Right is Left plus Width. The maximum over all children, hidden ones included,
                // puts the new one past the farthest edge, not just after the last one added.
                right = System.Math.Max(right, control.Right);
                hasChild = true;
            }
            // The margin goes only between controls, so the first child sits at 0.
            child.Location = new Point(hasChild ? right + margin : 0, child.Top);
            parent.Controls.Add(child);
        }

        /// <summary>
        /// 既存の子コントロールの下端からmarginだけ空けた位置に追加します(最初の1つは上端)。横位置は変えません。
        /// </summary>
        public static void AddControlVertical(Control parent, Control child, int margin = 0)
        {
            int bottom = 0;
            bool hasChild = false;
            foreach (Control control in parent.Controls)
            {
                bottom = System.Math.Max(bottom, control.Bottom);
                hasChild = true;
            }
            // With children ending at 30 and 50 and margin 5, the new one gets Top 55.
            child.Location = new Point(child.Left, hasChild ? bottom + margin : 0);
            parent.Controls.Add(child);
        }
    }
}
