/*
 * Shows the image crops for one cell, identified by sheet order number and column name, as a
 * bordered panel of picture boxes, one per part row. GetPictureControl builds the panel on first
 * use and reuses it until it is disposed. LoadImage cuts each part's region out of the image file
 * once. If the panel already exists, LoadImage puts the images into its boxes by position; if the
 * images come first, the panel picks them up while it is being built, so the two calls work in
 * either order. DisposeControl frees both the panel and the images, so the next calls rebuild
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Data;
using System.Collections.Concurrent;

namespace Definition
{
    public class PicturePanelItem : PicturePanelItemBase
    {
        /// <summary>
        /// Null or empty means not yet loaded; element i belongs to the i-th part row, in the same
        /// order the boxes are created.
        /// </summary>
        IEnumerable<Image> images;
        Panel picturePanel;

        int sheetOrderNumber;
        string columnName;//PictureBoxに持たせる列名
        string imageFilePath;
        IEnumerable<DataRow> parts;
        int angle;
        Core.LocationAdjuster locationAdjuster;
        EventHandler pictureBoxDoubleClickEvent;
        private bool isFrameLess;

        public PicturePanelItem(int sheetOrderNumber, string columnName, string imageFilePath, DataRow[] parts, int angle, Core.LocationAdjuster locationAdjuster, EventHandler pictureBoxDoubleClickEvent, bool isFrameLess)
        {
            this.sheetOrderNumber = sheetOrderNumber;
            this.columnName = columnName;
            this.imageFilePath = imageFilePath;
            this.parts = parts;
            this.angle = angle;
            this.locationAdjuster = locationAdjuster;
            this.pictureBoxDoubleClickEvent = pictureBoxDoubleClickEvent;
            this.isFrameLess = isFrameLess;
        }

        public override void LoadImage()
        {
            // Skips the work when images are already held, so repeated calls do not read the file
            // again.
            if (images == null || images.Count() == 0)
            {
                //実画像を読み込んでいないなら、読む。
                List<Image> loadImages = new List<Image>();

                foreach (DataRow row in parts)//partsはコントロールの元になるパーツ単位でDBからレコードを持ってきたデータ
                {
                    // The Field calls need the columns to be typed exactly Double and Int64; any
                    // other stored type throws InvalidCastException.
                    double X = row.Field<Double>("X");
                    double Y = row.Field<Double>("Y");
                    double width = row.Field<Double>("width");
                    double height = row.Field<Double>("height");
                    int dispWidth = (int)row.Field<Int64>("dispWidth");
                    int dispHeight = (int)row.Field<Int64>("dispHeight");
                    int angle = (int)row.Field<Int64>("angle");
                    // Each row's own angle, display size, the location adjuster and the frameless
                    // flag are passed in, so every part is cut and sized on its own.
                    Image mask = Core.ImageControler.GetMarkImage(imageFilePath, X, Y, width, height, angle, dispWidth, dispHeight, locationAdjuster, isFrameLess);
                    loadImages.Add(mask);
                }

                this.images = loadImages;

                if (picturePanel != null && !picturePanel.IsDisposed)
                {
                    //中のPictureBoxにマスクファイルを読んだものを設定する
                    for (int i = 0; i < picturePanel.Controls.Count; i++)
                    {
                        // Controls are matched to images by index, which relies on the panel
                        // holding only the boxes GetPictureControl added, in part order.
                        if (picturePanel.Controls[i] is PictureBox)
                        {
                            (picturePanel.Controls[i] as PictureBox).Image = images.ElementAt(i);
                        }
                    }
                }
            }
        }

        public override Control GetPictureControl()
        {
            // Returns the same panel while it is alive, so a caller that asks again gets the
            // existing control instead of a duplicate.
            if (picturePanel != null && !picturePanel.IsDisposed)
            {
                return picturePanel;
            }

            picturePanel = new Panel();
            picturePanel.Name = "pixBoxPanel";
            picturePanel.BorderStyle = BorderStyle.FixedSingle;

            // Tracks the farthest right and bottom edges of the added boxes. For example, a 100x30
            // box placed at (0,40) gives maxX 100 and maxY 70, and the panel is sized to enclose
            // every box.
            int maxX = 0;   //PictureBoxの最大サイズを把握しておいて、そこまでPanelのサイズを広げる。
            int maxY = 0;

            for (int i = 0; i < parts.Count(); i++)
            {
                DataRow row = parts.ElementAt(i);

                //コントロールを作成
                Hashtable pictureControlInformation = new Hashtable();
                // Each box carries its cell's sheet order number and column name in a Hashtable,
                // passed to PictureBoxWithTable.
                pictureControlInformation.Add("sheetOrderNumber", sheetOrderNumber);//後で使いそうな大事なもの。
                pictureControlInformation.Add("columnName", columnName);//後で使いそうな大事なもの。
                PictureBox pictureControl = new PictureBoxWithTable(pictureControlInformation);

                int dispWidth = (int)row.Field<Int64>("dispWidth");
                int dispHeight = (int)row.Field<Int64>("dispHeight");
                pictureControl.Size = new Size(dispWidth, dispHeight);
                pictureControl.DoubleClick += pictureBoxDoubleClickEvent;
                // Fills the box only when LoadImage has already run; otherwise LoadImage assigns
                // the image later through the index loop.
                if (images != null && images.Count() > i)
                {
                    pictureControl.Image = images.ElementAt(i);
                }
                Core.ControlAdder.AddControlVertical(picturePanel, pictureControl, 0);

                maxX = Math.Max(maxX, (pictureControl.Location.X + pictureControl.Width));
                maxY = Math.Max(maxY, (pictureControl.Location.Y + pictureControl.Height));
            }

            picturePanel.Size = new Size(maxX, maxY);

            return picturePanel;
        }

        private void SetImageDoubleClickEvent(IEnumerable<Panel> panels, EventHandler eventHandler)
        {
            //各PictureBoxにダブルクリック時の処理を設定
            foreach (Panel panel in panels)
            {
                Control[] pictureControls = Core.FormControler.GetControlFromChildren<PictureBox>(panel);
                foreach (PictureBox pictureControl in pictureControls)
                {
                    pictureControl.DoubleClick += eventHandler;
                }
            }
        }

        public override IEnumerable<Tuple<int, string>> GetTargetCells()
        {
            // Always names exactly one cell, the one this item was built for.
            return new Tuple<int, string>[] { new Tuple<int, string>(sheetOrderNumber, columnName) };
        }

        /// <summary>
        /// Disposing the panel also disposes its child boxes; both fields are reset to null so
        /// LoadImage reloads and GetPictureControl rebuilds on the next use.
        /// </summary>
        public override void DisposeControl()
        {
            if (picturePanel != null)
            {
                if (!picturePanel.IsDisposed)
                {
                    picturePanel.Dispose();
                }
                picturePanel = null;
            }

            if (images != null)
            {
                foreach (Image image in images)
                {
                    image.Dispose();
                }
                images = null;
            }

        }


    }
}
