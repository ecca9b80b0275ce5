/*
 * Keeps an in-memory bitmap copy of an image file so callers can draw lines, rectangles, red text
 * and other images onto it, rotate it, then save it or show it in a scrollable modal window. One
 * shared instance sits in a static property, and assigning a new one disposes the old. Each
 * drawing call opens and releases its own Graphics, so calls can come in any order until Dispose
 * frees the bitmap.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CommonReaderBL
{
    public class DebugImageCreator : System.IDisposable
    {
        private static DebugImageCreator _debugImageCreator;
        public static DebugImageCreator debugImageCreator
        {
            get
            {
                return (_debugImageCreator);
            }
            set
            {
                // The old instance is disposed before it is replaced, so assigning the instance
                // that is already stored would leave a disposed object in the property.
                if (_debugImageCreator != null)
                {
                    _debugImageCreator.Dispose();
                }
                _debugImageCreator = value;
            }
        }

        private Image img;
        private bool disposed = false;

        public DebugImageCreator(string originalImageFilePath)
        {
            using (FileStream fileStream = new FileStream(originalImageFilePath, FileMode.Open))
            using (var copyOriginalImage = Image.FromStream(fileStream))
            {
                // Copying into a new Bitmap lets both usings close the stream, because an image
                // from Image.FromStream needs its stream to stay open for as long as it is used.
                this.img = new Bitmap(copyOriginalImage);
            }
        }

        public void DrawLine(Color color, int startX, int startY, int endX, int endY)
        {
            using (Graphics graphics = Graphics.FromImage(img))
            using (Pen pen = new Pen(color))
            {
                graphics.DrawLine(pen, new Point(startX, startY), new Point(endX, endY));
            }
        }

        public void DrawRectangle(Color color, int x, int y, int width, int height)
        {
            using (Graphics graphics = Graphics.FromImage(img))
            using (Pen pen = new Pen(color))
            {
                graphics.DrawRectangle(pen, x, y, width, height);
            }
        }

        public void DrawString(RectangleF rect, string value)
        {
            using (Graphics graphics = Graphics.FromImage(img))
            using (Font font = new Font("MSゴシック", 9))
            {
                graphics.DrawString(value, font, Brushes.Red, rect);
            }
        }

        public void RotateImage(RotateFlipType rotateFlipType)
        {
            img.RotateFlip(rotateFlipType);
        }

        public void SetByteArray(byte[] byteArray)
        {
            ImageConverter imageConverter = new ImageConverter();
            // The bytes are decoded as an encoded image and drawn at the top-left corner at their
            // own size, over the current pixels, without resizing the target.
            using (Image convertedImage = (Image)imageConverter.ConvertFrom(byteArray))
            using (Graphics graphics = Graphics.FromImage(img))
            {
                graphics.DrawImage(convertedImage, 0, 0);
            }
        }

        public void SaveImage(string filePath)
        {
            string folderPath = Path.GetDirectoryName(filePath);
            // The folder part of the path is created on demand, so filePath should include a
            // directory.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            img.Save(filePath);
        }

        public void ShowImage()
        {
            PictureBox pictureBox = new PictureBox();
            pictureBox.Image = img;
            pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            Panel panel = new Panel();
            panel.Dock = DockStyle.Fill;
            panel.AutoScroll = true;
            panel.Controls.Add(pictureBox);
            Form form = new Form();
            form.Controls.Add(panel);
            // ShowDialog blocks the caller until the window is closed.
            form.ShowDialog();
        }

        public void Dispose() { Dispose(true); System.GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing)
        {
            // This guard makes a second Dispose call do nothing.
            if (disposed) return;

            if (disposing)
            {
                img.Dispose();
            }

            disposed = true;
        }
    }
}
