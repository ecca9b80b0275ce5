/*
 * Shows the given page images top to bottom in a scrolling white panel of an 800 by 900 window
 * centred on its parent.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DigiRakuUI
{
    /// <summary>
    /// シート全体の画像（複数ページなら上から順に）を縦に並べて表示するフォーム。
    /// 確認修正画面のマーク画像をダブルクリックしたときに開かれる。
    /// </summary>
    public class FormShowSheetImage : Form
    {
        public FormShowSheetImage(IList<Image> images)
        {
            this.Text = "シート画像";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Size = new Size(800, 900);

            var panel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.White };
            // y is the top of the next image. With AutoSize each box takes its image's height, so
            // adding Height after each box lays the pages end to end: two pages 1100 high start at
            // 0 and 1100.
            int y = 0;
            foreach (var image in images)
            {
                var pictureBox = new PictureBox
                {
                    Image = image,
                    SizeMode = PictureBoxSizeMode.AutoSize,
                    Location = new Point(0, y),
                };
                panel.Controls.Add(pictureBox);
                y += pictureBox.Height;
            }
            this.Controls.Add(panel);
        }
    }
}
