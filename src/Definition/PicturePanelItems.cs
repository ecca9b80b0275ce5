/*
 * Defines an abstract picture-panel item with four operations: loading an image, building a
 * Windows Forms control, listing target cells as (int, string) pairs, and disposing. The Kintai
 * item is a composite that forwards each operation to its child items in enumeration order. Its
 * control is an auto-sizing panel with each child's control laid out horizontally, and its cell
 * list joins the children's lists.
 */
using System;
using System.Collections.Generic;
using Core;

namespace Definition
{
    public abstract class PicturePanelItemBase
    {
        public abstract void LoadImage();

        public abstract System.Windows.Forms.Control GetPictureControl();

        public abstract IEnumerable<Tuple<int, string>> GetTargetCells();

        public abstract void DisposeControl();
    }

    /// <summary>
    /// 勤怠
    /// </summary>
    public class PicturePanelItemForKintai : PicturePanelItemBase
    {
        /// <summary>
        /// Every method enumerates this sequence again, so a lazy sequence is evaluated anew on
        /// each call.
        /// </summary>
        private IEnumerable<PicturePanelItemBase> picturePanelItems;

        public PicturePanelItemForKintai(IEnumerable<PicturePanelItemBase> picturePanelItems)
        {
            this.picturePanelItems = picturePanelItems;
        }

        public override void LoadImage()
        {
            foreach (var picturePanelItem in this.picturePanelItems)
            {
                picturePanelItem.LoadImage();
            }
        }

        public override System.Windows.Forms.Control GetPictureControl()
        {
            var dayPanel = new System.Windows.Forms.Panel();
            dayPanel.Name = "dayPanel";
            dayPanel.AutoSize = true;
            // GrowAndShrink lets the panel shrink as well as grow to fit its children.
            dayPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;

            foreach (var picturePanelItem in this.picturePanelItems)
            {
                var pictureControl = picturePanelItem.GetPictureControl();
                ControlAdder.AddControlHorizontal(dayPanel, pictureControl, 3);
            }

            return dayPanel;
        }

        public override IEnumerable<Tuple<int, string>> GetTargetCells()
        {
            var mergeCells = new List<Tuple<int, string>>();
            foreach (var picturePanelItem in this.picturePanelItems)
            {
                // With no children, the result is an empty list, not null.
                mergeCells.AddRange(picturePanelItem.GetTargetCells());
            }
            return mergeCells;
        }

        public override void DisposeControl()
        {
            foreach (var picturePanelItem in this.picturePanelItems)
            {
                picturePanelItem.DisposeControl();
            }
        }
    }
}
