/*
 * Loads scanned sheet images without keeping the file open, converts between millimetres, pixels
 * and dpi, and turns images into and out of a raw 32-bit bottom-up BMP byte array that reading
 * code indexes by pixel position. Most file operations start from LoadBitmapNotLock, which copies
 * the decoded image into a fresh 32bpp bitmap, so a file can be read and then saved over, as
 * SetResolution, SaveResolutionOverwrite and WriteUserComment do. The Windows Forms helpers turn
 * millimetre rectangles, optionally mapped through a LocationAdjuster, into pixel rectangles at
 * the image's own resolution. They then crop or mask those areas, rotate the result and wrap it in
 * a PictureBox. The private bitmap helpers either return a new bitmap, which the caller must
 * dispose, or change the bitmap passed in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;

namespace Core
{
    /// <summary>
    /// 画像(読み取った帳票シートの画像)を扱うクラスです。
    /// 読み取り処理で使う画素配列は「32bitのBMPファイルそのもの」(ヘッダ付き、行は下から上、行の詰め物なし)で、
    /// offBitsはその画素データの開始位置です。
    /// </summary>
    public static partial class ImageControler
    {
        /// <summary>
        /// Used for every mm/pixel conversion: pixels = mm × dpi / 25.4.
        /// </summary>
        private const double MILLIMETER_PER_INCH = 25.4;
        /// <summary>
        /// Together these make 54 bytes. That is the offBits of every array GetByteArray builds,
        /// and the minimum length ByteArrayToImage needs before it reads header fields.
        /// </summary>
        private const int BMP_FILEHEADER_SIZE = 14;
        private const int BMP_INFOHEADER_SIZE = 40;
        /// <summary>EXIFのUserCommentタグ</summary>
        private const int PROPERTY_ID_USERCOMMENT = 37510;
        /// <summary>EXIFのOrientationタグ</summary>
        private const int PROPERTY_ID_ORIENTATION = 0x0112;

        #region 単位変換

        /// <summary>ミリメートルを指定解像度(dpi、省略時はWPFの96)のピクセル数にします。例: 25.4mm は 300dpi で 300px。</summary>
        public static double ConvertMillimeterToPixel(double millimeter, double resolution = 96.0)
        {
            // Example: 10 mm at 300 dpi gives 10 × 300 / 25.4 ≈ 118.11 px; the caller rounds if it
            // needs whole pixels.
            return millimeter * resolution / MILLIMETER_PER_INCH;
        }

        /// <summary>指定解像度(dpi)のピクセル数をミリメートルにします。</summary>
        public static double ConvertPixelToMillimeter(double pixel, double resolution)
        {
            // Inverse of ConvertMillimeterToPixel: 118.11 px at 300 dpi gives 10 mm. This is
            // double division, so a resolution of 0 yields infinity or NaN rather than an
            // exception.
            return pixel * MILLIMETER_PER_INCH / resolution;
        }

        /// <summary>帳票の実寸(mm)と画像のピクセル数から解像度(dpi)を求めます。例: 210mm で 2480px なら約300dpi。</summary>
        public static double CalculateResolutionFromSheetImage(double sheetSize_mm, double imageSize_pix)
        {
            // Computed as 2480 × 25.4 / 210 ≈ 299.96. A sheet size of 0 gives infinity instead of
            // throwing.
            return imageSize_pix * MILLIMETER_PER_INCH / sheetSize_mm;
        }

        #endregion

        #region 読み込み・プロパティ

        /// <summary>
        /// ファイルをロックせずに画像を読み込みます(メモリに読み込んでから複製するので、ファイルはすぐ閉じます)。
        /// 解像度とプロパティ(EXIF)は元のまま残ります。
        /// </summary>
        public static Bitmap LoadBitmapNotLock(string filePath)
        {
            // The whole file is read into memory and closed first, so callers can later save over
            // the same path.
            byte[] bytes = File.ReadAllBytes(filePath);
            using (var ms = new MemoryStream(bytes))
            using (var image = Image.FromStream(ms))
            {
                // GDI+ needs the stream behind an Image made by FromStream to stay alive, so the
                // pixels are drawn into an independent 32bpp bitmap before the stream is disposed.
                var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                using (var g = Graphics.FromImage(bitmap))
                {
                    // The explicit destination rectangle fixes the drawn size at Width × Height
                    // pixels, whatever the resolution.
                    g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
                }
                // EXIF items such as UserComment and Orientation are carried over. Any item
                // SetPropertyItem rejects is dropped, so one bad tag does not stop the load.
                foreach (PropertyItem item in image.PropertyItems)
                {
                    try
                    {
                        bitmap.SetPropertyItem(item);
                    }
                    catch (Exception)
                    {
                        // 書き込めないプロパティは持ち越さない
                    }
                }
                return bitmap;
            }
        }

        /// <summary>
        /// File-path form: it decodes the file from memory and reports the same four values as the
        /// Image overload.
        /// </summary>
        public static void GetImageProperty(string filePath, out int width, out int height, out float horizontalResolution, out float verticalResolution)
        {
            byte[] bytes = File.ReadAllBytes(filePath);
            using (var ms = new MemoryStream(bytes))
            using (var image = Image.FromStream(ms))
            {
                GetImageProperty(image, out width, out height, out horizontalResolution, out verticalResolution);
            }
        }

        public static void GetImageProperty(Image image, out int width, out int height, out float horizontalResolution, out float verticalResolution)
        {
            width = image.Width;
            height = image.Height;
            horizontalResolution = image.HorizontalResolution;
            verticalResolution = image.VerticalResolution;
        }

        /// <summary>
        /// 画像のサイズと解像度に加え、32bitのBMPファイルとしての画素配列とその画素データ開始位置を返します。
        /// </summary>
        public static void GetImageProperty(Image image, out byte[] byteArray, out uint offBits, out int width, out int height, out float horizontalResolution, out float verticalResolution)
        {
            GetImageProperty(image, out width, out height, out horizontalResolution, out verticalResolution);
            GetByteArray(image, out byteArray, out offBits);
        }

        /// <summary>
        /// 画像を32bitのBMPファイルのバイト列にします。行は下から上、1画素はB,G,R,Aの4バイトです。
        /// 画像上の(x, y)は offBits + 4 * (幅 * (高さ - y - 1) + x) にあります。
        /// </summary>
        public static void GetByteArray(Image image, out byte[] byteArray, out uint offBits)
        {
            int width = image.Width;
            int height = image.Height;
            // 54 bytes is the file header (14) plus BITMAPINFOHEADER (40). A 32-bit BI_RGB bitmap
            // has no palette or bit masks after the header.
            offBits = BMP_FILEHEADER_SIZE + BMP_INFOHEADER_SIZE;
            // Four bytes per pixel and no row padding, because a 32-bit row is always a multiple
            // of 4 bytes. Example: a 10×2 image gives 80 pixel bytes and a 134-byte array.
            int imageSize = width * height * 4;
            byteArray = new byte[offBits + imageSize];

            // BITMAPFILEHEADER
            byteArray[0] = (byte)'B';
            byteArray[1] = (byte)'M';
            // Total file size goes at offset 2 and the pixel data offset at offset 10.
            WriteInt32(byteArray, 2, (int)offBits + imageSize);
            WriteInt32(byteArray, 10, (int)offBits);
            // BITMAPINFOHEADER (BI_RGB)
            WriteInt32(byteArray, 14, BMP_INFOHEADER_SIZE);
            WriteInt32(byteArray, 18, width);
            // A positive height marks the rows as stored bottom-up, which matches the copy loop
            // below.
            WriteInt32(byteArray, 22, height);
            WriteInt16(byteArray, 26, 1);
            WriteInt16(byteArray, 28, 32);
            // Compression 0 (BI_RGB) is one of the fields ByteArrayToImage checks to recognise
            // this layout.
            WriteInt32(byteArray, 30, 0);
            WriteInt32(byteArray, 34, imageSize);
            // Pixels per metre = dpi / 0.0254; for example, 300 dpi is stored as 11811.
            WriteInt32(byteArray, 38, (int)Math.Round(image.HorizontalResolution / 0.0254));
            WriteInt32(byteArray, 42, (int)Math.Round(image.VerticalResolution / 0.0254));

            // Converting first guarantees 4-byte BGRA pixels from LockBits whatever the source
            // format is.
            using (var bitmap = To32bppArgb(image))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < height; y++)
                    {
                        // Image row y (top = 0) goes to file row height − y − 1, so the top row
                        // lands last. Only width × 4 bytes are copied from Scan0 + y × Stride, so
                        // any stride padding is skipped.
                        Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), byteArray, (int)offBits + (height - y - 1) * width * 4, width * 4);
                    }
                }
                finally
                {
                    // Unlocking in finally releases the bits even if a copy throws.
                    bitmap.UnlockBits(data);
                }
            }
        }

        /// <summary>
        /// 画像ファイルのバイト列(GetByteArrayの32bit BMPのほか、画像ファイル全般)から画像を作ります。
        /// 解像度を指定(0より大きい値)すればそれを、しなければファイルの解像度を使います。
        /// </summary>
        public static Image ByteArrayToImage(byte[] byteArray, PixelFormat pixelFormat, float horizontalResolution = 0, float verticalResolution = 0)
        {
            Bitmap bitmap = null;
            // Only the uncompressed 32-bit BMP layout is parsed by hand. Anything else, including
            // BMPs of other bit depths, goes through Image.FromStream.
            if (byteArray.Length >= BMP_FILEHEADER_SIZE + BMP_INFOHEADER_SIZE && byteArray[0] == 'B' && byteArray[1] == 'M'
                && BitConverter.ToUInt16(byteArray, 28) == 32 && BitConverter.ToUInt32(byteArray, 30) == 0)
            {
                uint offBits = BitConverter.ToUInt32(byteArray, 10);
                int width = BitConverter.ToInt32(byteArray, 18);
                int rawHeight = BitConverter.ToInt32(byteArray, 22);
                // A negative header height means the rows are stored top-down; its absolute value
                // is the row count.
                int height = Math.Abs(rawHeight);
                bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    // One row buffer is reused for every row so the alpha bytes can be patched
                    // before copying into the bitmap.
                    var row = new byte[width * 4];
                    for (int y = 0; y < height; y++)
                    {
                        // 高さが正なら行は下から上に並んでいる
                        int fileRow = rawHeight > 0 ? height - y - 1 : y;
                        // Rows are read as width × 4 bytes with no padding, starting at the
                        // offBits from the header.
                        Buffer.BlockCopy(byteArray, (int)offBits + fileRow * width * 4, row, 0, row.Length);
                        // BI_RGBのBMPでは4バイト目に意味がないので不透明にする
                        for (int i = 3; i < row.Length; i += 4)
                        {
                            row[i] = 255;
                        }
                        Marshal.Copy(row, 0, IntPtr.Add(data.Scan0, y * data.Stride), row.Length);
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
                // Resolution is read back from pixels per metre: 11811 gives about 299.9994 dpi. A
                // zero or negative value falls back to 96 dpi.
                int xPelsPerMeter = BitConverter.ToInt32(byteArray, 38);
                int yPelsPerMeter = BitConverter.ToInt32(byteArray, 42);
                bitmap.SetResolution(xPelsPerMeter > 0 ? (float)(xPelsPerMeter * 0.0254) : 96f, yPelsPerMeter > 0 ? (float)(yPelsPerMeter * 0.0254) : 96f);
            }
            else
            {
                // Other formats are decoded and copied with To32bppArgb, so the result no longer
                // depends on the stream.
                using (var ms = new MemoryStream(byteArray))
                using (var image = Image.FromStream(ms))
                {
                    bitmap = To32bppArgb(image);
                }
            }

            // Clone converts to the requested format, and the resolution is copied over before the
            // 32bpp intermediate is released.
            if (pixelFormat != PixelFormat.Format32bppArgb)
            {
                Bitmap converted = bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), pixelFormat);
                converted.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
                bitmap.Dispose();
                bitmap = converted;
            }
            // An explicit resolution applies only when both values are positive; otherwise the
            // header's or file's resolution stays.
            if (horizontalResolution > 0 && verticalResolution > 0)
            {
                bitmap.SetResolution(horizontalResolution, verticalResolution);
            }
            return bitmap;
        }

        /// <summary>
        /// 32bit BMPの画素配列から、画像上の(x, y)(左上が原点)の色を返します。画像の外は白(用紙の色)を返します。
        /// </summary>
        public static Color GetColorFromByteArray(byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, int x, int y)
        {
            if (x < 0 || y < 0 || x >= bmpWidth || y >= bmpHeight)
            {
                return Color.White;
            }
            // Row y counted from the top is stored at row bmpHeight − y − 1. Example: width 100,
            // height 50 and (3, 0) with offBits 54 give 54 + 4 × (100 × 49 + 3) = 19666. The long
            // arithmetic keeps large images from overflowing int.
            long index = offBits + 4L * ((long)bmpWidth * (bmpHeight - y - 1) + x);
            // The bytes are B, G, R at index, +1 and +2. The alpha byte at +3 is ignored, and the
            // returned colour is opaque.
            return Color.FromArgb(byteArray[index + 2], byteArray[index + 1], byteArray[index]);
        }

        /// <summary>
        /// 32bit BMPの画素配列を180度回転した新しい配列を返します(ヘッダはそのまま)。
        /// 行の詰め物がないので、画素を並びごと逆順にすれば180度回転になります。
        /// </summary>
        public static byte[] RotateImage(byte[] byteArray, uint offBits)
        {
            var rotated = new byte[byteArray.Length];
            // Header bytes up to offBits are copied unchanged, so width, height and resolution
            // stay valid.
            Buffer.BlockCopy(byteArray, 0, rotated, 0, (int)offBits);
            int pixelCount = (byteArray.Length - (int)offBits) / 4;
            for (int i = 0; i < pixelCount; i++)
            {
                // Pixel i moves to pixelCount − 1 − i. For a 3×2 image, the bottom-left pixel
                // (index 0) becomes index 5, the top-right corner in bottom-up order.
                Buffer.BlockCopy(byteArray, (int)offBits + i * 4, rotated, (int)offBits + (pixelCount - 1 - i) * 4, 4);
            }
            return rotated;
        }

        /// <summary>
        /// 矩形(左上x, y, 幅, 高さ)を画像(幅imageWidth, 高さimageHeight)の内側に収めます。はみ出した分は幅・高さから削ります。
        /// </summary>
        public static void CheckAndIncludeInImage(ref int x, ref int y, ref int width, ref int height, int imageWidth, int imageHeight)
        {
            // The int form goes through the double version; its inputs are whole numbers, so the
            // casts back lose nothing.
            double dx = x, dy = y, dw = width, dh = height;
            CheckAndIncludeInImage(ref dx, ref dy, ref dw, ref dh, imageWidth, imageHeight);
            x = (int)dx;
            y = (int)dy;
            width = (int)dw;
            height = (int)dh;
        }

        public static void CheckAndIncludeInImage(ref double x, ref double y, ref double width, ref double height, int imageWidth, int imageHeight)
        {
            // A negative origin shortens the size by the overhang. Example: x = −10 and width 50
            // become x 0 and width 40.
            if (x < 0)
            {
                width += x;
                x = 0;
            }
            if (y < 0)
            {
                height += y;
                y = 0;
            }
            // An origin past the far edge is pulled back to the edge, which leaves room only for a
            // zero size.
            if (x > imageWidth) x = imageWidth;
            if (y > imageHeight) y = imageHeight;
            // Example: x 90 and width 20 in a 100-pixel-wide image give width 10.
            if (x + width > imageWidth) width = imageWidth - x;
            if (y + height > imageHeight) height = imageHeight - y;
            // A rectangle wholly outside the image ends with zero size, never a negative one.
            if (width < 0) width = 0;
            if (height < 0) height = 0;
        }

        /// <summary>
        /// EXIFのOrientationから、画像を正しい向きにするための右回りの回転角度(0, 90, 180, 270)を返します。
        /// </summary>
        public static double getImageAngle(string filePath)
        {
            byte[] bytes = File.ReadAllBytes(filePath);
            using (var ms = new MemoryStream(bytes))
            using (var image = Image.FromStream(ms))
            {
                if (!image.PropertyIdList.Contains(PROPERTY_ID_ORIENTATION))
                {
                    return 0;
                }
                // Only the first byte of the tag value is read. Mirrored orientations share the
                // angle of their unmirrored partners: 4 with 3, 5 with 6, 7 with 8.
                switch (image.GetPropertyItem(PROPERTY_ID_ORIENTATION).Value[0])
                {
                    case 3:
                    case 4:
                        return 180;
                    case 5:
                    case 6:
                        return 90;
                    case 7:
                    case 8:
                        return 270;
                    default:
                        return 0;
                }
            }
        }

        #endregion

        #region 解像度・コメントの書き込み

        /// <summary>
        /// 元画像の解像度を変えて保存先に保存します。形式は保存先の拡張子で決めます(不明ならJPEG)。
        /// </summary>
        public static void SetResolution(string sourceFilePath, string destinationFilePath, float horizontalResolution, float verticalResolution)
        {
            // Because the source is loaded into memory, the destination may be the same path as
            // the source.
            using (var bitmap = LoadBitmapNotLock(sourceFilePath))
            {
                bitmap.SetResolution(horizontalResolution, verticalResolution);
                bitmap.Save(destinationFilePath, GetImageFormat(destinationFilePath));
            }
        }

        /// <summary>
        /// 画像を指定のサイズ(ピクセル)と解像度にして、同じファイルに上書き保存します。
        /// </summary>
        public static void SaveResolutionOverwrite(string filePath, float horizontalResolution, float verticalResolution, int width, int height)
        {
            // The bitmap is not in a using block because it may be replaced by the resized copy;
            // the finally block disposes whichever one is current.
            Bitmap bitmap = LoadBitmapNotLock(filePath);
            try
            {
                // Resizing happens only when both target sizes are positive and differ from the
                // current size. Passing 0 for either keeps the pixels and changes only the dpi.
                if (width > 0 && height > 0 && (bitmap.Width != width || bitmap.Height != height))
                {
                    // The resized bitmap keeps the resolution but not the EXIF properties copied
                    // at load, because Resize sets no property items.
                    Bitmap resized = Resize(bitmap, width, height);
                    bitmap.Dispose();
                    bitmap = resized;
                }
                bitmap.SetResolution(horizontalResolution, verticalResolution);
                // Overwriting works because LoadBitmapNotLock closed the file after reading it.
                bitmap.Save(filePath, GetImageFormat(filePath));
            }
            finally
            {
                bitmap.Dispose();
            }
        }

        /// <summary>
        /// 画像のEXIF文字列プロパティ(既定はUserComment)を読みます。なければ空文字を返します。
        /// UserCommentの先頭8バイト(文字コード名)は取り除きます。
        /// </summary>
        public static string ReadUserComment(string filePath, int propertyId = PROPERTY_ID_USERCOMMENT)
        {
            byte[] bytes = File.ReadAllBytes(filePath);
            using (var ms = new MemoryStream(bytes))
            using (var image = Image.FromStream(ms))
            {
                if (!image.PropertyIdList.Contains(propertyId))
                {
                    return "";
                }
                byte[] value = image.GetPropertyItem(propertyId).Value;
                if (value == null)
                {
                    return "";
                }
                // The first 8 bytes name the character code. "UNICODE" decodes the rest as UTF-16
                // little-endian and "ASCII" decodes it as ASCII. Trailing NULs are trimmed in both
                // cases.
                if (value.Length >= 8)
                {
                    string code = Encoding.ASCII.GetString(value, 0, 8);
                    if (code.StartsWith("UNICODE"))
                    {
                        return Encoding.Unicode.GetString(value, 8, value.Length - 8).TrimEnd('\0');
                    }
                    if (code.StartsWith("ASCII"))
                    {
                        return Encoding.ASCII.GetString(value, 8, value.Length - 8).TrimEnd('\0');
                    }
                }
                // Values shorter than 8 bytes, or with any other prefix, are decoded whole as
                // UTF-8, prefix included.
                return Encoding.UTF8.GetString(value).TrimEnd('\0');
            }
        }

        /// <summary>
        /// 画像のEXIF UserCommentに文字列を書き込み、同じファイルに上書き保存します。
        /// </summary>
        public static void WriteUserComment(string filePath, string comment)
        {
            using (var bitmap = LoadBitmapNotLock(filePath))
            {
                // Encoding.ASCII turns non-ASCII characters into '?', and a null comment is
                // written as empty.
                byte[] text = Encoding.ASCII.GetBytes(comment ?? "");
                // The layout is an 8-byte code field holding "ASCII" plus three zero bytes, then
                // the text, which is what ReadUserComment strips.
                byte[] value = new byte[8 + text.Length];
                Encoding.ASCII.GetBytes("ASCII").CopyTo(value, 0);
                text.CopyTo(value, 8);

                // PropertyItem has no public constructor, so an uninitialised instance is created
                // and every field the encoder reads is filled in.
                var item = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
                item.Id = PROPERTY_ID_USERCOMMENT;
                item.Type = 7; // UNDEFINED
                item.Len = value.Length;
                item.Value = value;
                bitmap.SetPropertyItem(item);
                // The format comes from the file extension, and the file is overwritten in place.
                bitmap.Save(filePath, GetImageFormat(filePath));
            }
        }

        #endregion

        #region 切り出し(Windows Forms 用)

        /// <summary>
        /// 画像から帳票上の位置(mm)の領域を切り出し、角度だけ右回りに回転した画像を返します。
        /// 位置は位置補正(adjuster)で読み取り画像上の位置に直してから、画像の解像度でピクセルにします。
        /// </summary>
        public static Image CropImage(Image image, PointF location_mm, SizeF size_mm, int angle, LocationAdjuster locationAdjuster, bool isFrameLess = false)
        {
            RectangleF rect_mm = new RectangleF(location_mm, size_mm);
            // Frameless sheets and a null adjuster skip the mapping, so the rectangle stays in
            // sheet millimetres.
            if (locationAdjuster != null && !isFrameLess)
            {
                rect_mm = locationAdjuster.Adjust(rect_mm);
            }
            // Crop returns a new bitmap and Rotate returns another new one. The crop can be
            // disposed here, and the caller owns the result.
            using (var cropped = Crop(image, rect_mm))
            {
                return Rotate(cropped, angle);
            }
        }

        public static Image GetMarkImage(string filePath, PointF location_mm, SizeF size_mm, Size dispSize, int angle, LocationAdjuster locationAdjuster, bool isFrameLess)
        {
            using (var bitmap = LoadBitmapNotLock(filePath))
            using (var cropped = (Bitmap)CropImage(bitmap, location_mm, size_mm, angle, locationAdjuster, isFrameLess))
            {
                // Both display sizes must be positive for a resize; otherwise an unscaled copy is
                // returned.
                if (dispSize.Width > 0 && dispSize.Height > 0)
                {
                    return Resize(cropped, dispSize.Width, dispSize.Height);
                }
                // A copy is needed because cropped is disposed when the using block ends.
                return new Bitmap(cropped);
            }
        }

        public static Image GetMarkImage(string filePath, double x, double y, double width, double height, int angle, int dispWidth, int dispHeight, LocationAdjuster locationAdjuster, bool isFrameLess)
        {
            // The double coordinates are narrowed to float for the PointF/SizeF overload.
            return GetMarkImage(filePath, new PointF((float)x, (float)y), new SizeF((float)width, (float)height), new Size(dispWidth, dispHeight), angle, locationAdjuster, isFrameLess);
        }

        public static PictureBox GetMarkImagePictureBox(string filePath, double x, double y, double width, double height, int angle, int dispWidth, int dispHeight, LocationAdjuster locationAdjuster, bool isFrameLess)
        {
            var pictureBox = new PictureBox();
            // StretchImage fits the image to dispWidth × dispHeight. When both are positive, the
            // image already has exactly that size.
            pictureBox.Size = new Size(dispWidth, dispHeight);
            pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox.Image = GetMarkImage(filePath, x, y, width, height, angle, dispWidth, dispHeight, locationAdjuster, isFrameLess);
            return pictureBox;
        }

        /// <summary>シート全体の画像を角度だけ右回りに回転して、PictureBoxに入れて返します。</summary>
        public static PictureBox GetSheetImagePictureBox(string filePath, int angle)
        {
            using (var bitmap = LoadBitmapNotLock(filePath))
            {
                // Rotate always returns a new bitmap, so disposing the loaded one is fine; the
                // PictureBox keeps the rotated image.
                return NewPictureBox(Rotate(bitmap, angle));
            }
        }

        /// <summary>
        /// シート全体の画像のうち、受験者情報の部品(X, Y, width, height: mm)の領域を塗りつぶした画像を返します。
        /// </summary>
        public static Bitmap GetSheetImagePicture_HiddenExamineeData(string filePath, IEnumerable<DataRow> partRows, LocationAdjuster locationAdjuster)
        {
            // The caller owns the returned bitmap and must dispose it.
            Bitmap bitmap = LoadBitmapNotLock(filePath);
            var rects_mm = new List<RectangleF>();
            foreach (DataRow row in partRows)
            {
                // Each row needs X, Y, width and height columns convertible to float, in sheet
                // millimetres.
                var rect_mm = new RectangleF(Convert.ToSingle(row["X"]), Convert.ToSingle(row["Y"]), Convert.ToSingle(row["width"]), Convert.ToSingle(row["height"]));
                // Unlike CropImage there is no frameless switch: the adjuster applies whenever one
                // is given.
                if (locationAdjuster != null)
                {
                    rect_mm = locationAdjuster.Adjust(rect_mm);
                }
                rects_mm.Add(rect_mm);
            }
            // The rectangles are painted onto the loaded bitmap itself, using that bitmap's
            // resolution.
            FillRects(bitmap, rects_mm);
            return bitmap;
        }

        public static PictureBox GetSheetImagePictureBox_HiddenExamineeData(string filePath, int angle, IEnumerable<DataRow> partRows, LocationAdjuster locationAdjuster)
        {
            using (var bitmap = GetSheetImagePicture_HiddenExamineeData(filePath, partRows, locationAdjuster))
            {
                return NewPictureBox(Rotate(bitmap, angle));
            }
        }

        /// <summary>
        /// The control is sized to the image's pixel size, so nothing is scaled.
        /// </summary>
        private static PictureBox NewPictureBox(Image image)
        {
            var pictureBox = new PictureBox();
            pictureBox.Image = image;
            pictureBox.Size = image.Size;
            return pictureBox;
        }

        #endregion

        #region 画像処理の下請け

        /// <summary>32bit ARGBの複製を作ります(解像度は元のまま)。</summary>
        private static Bitmap To32bppArgb(Image image)
        {
            // Drawing into an explicit rectangle keeps the pixel size regardless of resolution,
            // and the copy always has an alpha channel.
            var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
            }
            return bitmap;
        }

        /// <summary>
        /// mm単位の矩形を画像の解像度でピクセルにして切り出します。画像の外にはみ出した部分は白になります。
        /// </summary>
        private static Bitmap Crop(Image image, RectangleF rect_mm)
        {
            Rectangle rect = ToPixelRect(rect_mm, image.HorizontalResolution, image.VerticalResolution);
            // A Bitmap cannot have a zero dimension, so an empty rectangle gives a 1×1 white
            // image.
            var cropped = new Bitmap(Math.Max(rect.Width, 1), Math.Max(rect.Height, 1), PixelFormat.Format32bppArgb);
            cropped.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (var g = Graphics.FromImage(cropped))
            {
                // Clearing to white first leaves any area the source does not cover
                // paper-coloured. Example: 10, 20 mm and 25.4 × 12.7 mm at 300 dpi select source
                // pixels (118, 236, 300, 150).
                g.Clear(Color.White);
                g.DrawImage(image, new Rectangle(0, 0, rect.Width, rect.Height), rect, GraphicsUnit.Pixel);
            }
            return cropped;
        }

        private static Rectangle ToPixelRect(RectangleF rect_mm, float horizontalResolution, float verticalResolution)
        {
            // Each component is rounded on its own, so the right or bottom edge can differ by one
            // pixel from rounding that edge directly.
            return new Rectangle(
                (int)Math.Round(ConvertMillimeterToPixel(rect_mm.X, horizontalResolution)),
                (int)Math.Round(ConvertMillimeterToPixel(rect_mm.Y, verticalResolution)),
                (int)Math.Round(ConvertMillimeterToPixel(rect_mm.Width, horizontalResolution)),
                (int)Math.Round(ConvertMillimeterToPixel(rect_mm.Height, verticalResolution)));
        }

        /// <summary>
        /// 右回りに角度だけ回転した新しい画像を返します。90度単位はそのまま回し、それ以外は白地の上に回して描きます。
        /// </summary>
        private static Bitmap Rotate(Image image, double angle)
        {
            // The angle is normalised into [0, 360) even for negatives: −90 gives 270 and 450
            // gives 90.
            double normalized = ((angle % 360) + 360) % 360;
            // The method always works on a copy, so the caller's image is never changed and the
            // result is always a new bitmap.
            var bitmap = To32bppArgb(image);
            if (normalized == 0)
            {
                return bitmap;
            }
            if (normalized == 90 || normalized == 180 || normalized == 270)
            {
                // RotateFlip turns right angles without resampling; 90 and 270 swap width and
                // height.
                bitmap.RotateFlip(normalized == 90 ? RotateFlipType.Rotate90FlipNone : normalized == 180 ? RotateFlipType.Rotate180FlipNone : RotateFlipType.Rotate270FlipNone);
                return bitmap;
            }
            double radian = normalized * Math.PI / 180;
            double cos = Math.Abs(Math.Cos(radian));
            double sin = Math.Abs(Math.Sin(radian));
            // This is the bounding box of the rotated image. Example: 100×50 at 30° gives
            // ceil(86.6 + 25) = 112 by ceil(50 + 43.3) = 94.
            int newWidth = (int)Math.Ceiling(bitmap.Width * cos + bitmap.Height * sin);
            int newHeight = (int)Math.Ceiling(bitmap.Width * sin + bitmap.Height * cos);
            var rotated = new Bitmap(newWidth, newHeight, PixelFormat.Format32bppArgb);
            rotated.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
            using (var g = Graphics.FromImage(rotated))
            {
                // Corners not covered by the rotated image stay white.
                g.Clear(Color.White);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // Moving the origin to the centre before rotating turns the image about its
                // middle. Positive GDI+ angles turn clockwise on screen, since y grows downward.
                g.TranslateTransform(newWidth / 2f, newHeight / 2f);
                g.RotateTransform((float)normalized);
                // The image is drawn centred on the moved origin, so it sits in the middle of the
                // enlarged canvas.
                g.DrawImage(bitmap, new Rectangle(-bitmap.Width / 2, -bitmap.Height / 2, bitmap.Width, bitmap.Height));
            }
            bitmap.Dispose();
            return rotated;
        }

        /// <summary>指定のピクセルサイズに拡大縮小した新しい画像を返します(解像度は元のまま)。</summary>
        private static Bitmap Resize(Image image, int width, int height)
        {
            // Sizes are clamped to at least 1 pixel, for the same zero-dimension reason as in
            // Crop.
            var resized = new Bitmap(Math.Max(width, 1), Math.Max(height, 1), PixelFormat.Format32bppArgb);
            resized.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (var g = Graphics.FromImage(resized))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // HighQuality pixel offset samples pixel centres, which avoids a half-pixel shift
                // along the edges.
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(image, new Rectangle(0, 0, resized.Width, resized.Height));
            }
            return resized;
        }

        /// <summary>mm単位の矩形を灰色で塗りつぶします。</summary>
        private static void FillRects(Bitmap bitmap, IEnumerable<RectangleF> rects_mm)
        {
            using (var g = Graphics.FromImage(bitmap))
            {
                foreach (var rect_mm in rects_mm)
                {
                    // The millimetre rectangles are converted with the bitmap's own dpi and drawn
                    // straight onto the bitmap passed in.
                    g.FillRectangle(Brushes.Gray, ToPixelRect(rect_mm, bitmap.HorizontalResolution, bitmap.VerticalResolution));
                }
            }
        }

        /// <summary>EXIFのOrientationに従って画像を正しい向きにします。</summary>
        private static void ApplyOrientation(Bitmap bitmap)
        {
            if (!bitmap.PropertyIdList.Contains(PROPERTY_ID_ORIENTATION))
            {
                return;
            }
            RotateFlipType type;
            // Each EXIF value from 2 to 8 maps to the RotateFlip that makes the picture upright.
            // Value 1 and unknown values leave the bitmap unchanged.
            switch (bitmap.GetPropertyItem(PROPERTY_ID_ORIENTATION).Value[0])
            {
                case 2: type = RotateFlipType.RotateNoneFlipX; break;
                case 3: type = RotateFlipType.Rotate180FlipNone; break;
                case 4: type = RotateFlipType.Rotate180FlipX; break;
                case 5: type = RotateFlipType.Rotate90FlipX; break;
                case 6: type = RotateFlipType.Rotate90FlipNone; break;
                case 7: type = RotateFlipType.Rotate270FlipX; break;
                case 8: type = RotateFlipType.Rotate270FlipNone; break;
                default: return;
            }
            // RotateFlip changes the pixels in place; for values 5 to 8, width and height swap.
            bitmap.RotateFlip(type);
        }

        /// <summary>
        /// 各画素の明るさ(0～255)を変換します。transformは(R, G, B, A)を受け取り新しい(R, G, B, A)を返します。
        /// </summary>
        private static void TransformPixels(Bitmap bitmap, Func<byte, byte, byte, byte, Color> transform)
        {
            // Locking as 32bpp ARGB gives four bytes per pixel in B, G, R, A order whatever the
            // bitmap's own format.
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[bitmap.Width * 4];
                for (int y = 0; y < bitmap.Height; y++)
                {
                    IntPtr rowPtr = IntPtr.Add(data.Scan0, y * data.Stride);
                    // Each row is copied out, transformed and written back. Row starts come from
                    // Stride, so any padding is left alone.
                    Marshal.Copy(rowPtr, row, 0, row.Length);
                    for (int i = 0; i < row.Length; i += 4)
                    {
                        // The callback receives (r, g, b, a) even though memory holds B, G, R, A.
                        Color c = transform(row[i + 2], row[i + 1], row[i], row[i + 3]);
                        row[i] = c.B;
                        row[i + 1] = c.G;
                        row[i + 2] = c.R;
                        row[i + 3] = c.A;
                    }
                    Marshal.Copy(row, 0, rowPtr, row.Length);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>薄い画像を濃くします(明るさを2乗のカーブで下げるので、白はそのまま、中間の灰色が濃くなります)。</summary>
        private static void Darken(Bitmap bitmap)
        {
            var table = new byte[256];
            for (int v = 0; v < 256; v++)
            {
                // table[v] = 255 × (v/255)²: 0 and 255 stay, 128 becomes 64 and 200 becomes 157.
                table[v] = (byte)Math.Round(255.0 * (v / 255.0) * (v / 255.0));
            }
            // The table is built once and looked up for every pixel, and the alpha channel is kept
            // as it was.
            TransformPixels(bitmap, (r, g, b, a) => Color.FromArgb(a, table[r], table[g], table[b]));
        }

        /// <summary>明るさ(R,G,Bの平均)がしきい値未満なら黒、以上なら白にします。</summary>
        private static void Binarize(Bitmap bitmap, byte threshold)
        {
            // This is an integer average. Example: (100 + 150 + 200) / 3 = 150 is white with
            // threshold 128, and an average equal to the threshold is also white.
            TransformPixels(bitmap, (r, g, b, a) => (r + g + b) / 3 < threshold ? Color.Black : Color.White);
        }

        /// <summary>暗い画素(筆跡)を赤に、それ以外を透明にします。</summary>
        private static void ToRedStroke(Bitmap bitmap)
        {
            // The threshold is fixed at 160: an average of 159 turns red and 160 becomes fully
            // transparent.
            TransformPixels(bitmap, (r, g, b, a) => (r + g + b) / 3 < 160 ? Color.Red : Color.Transparent);
        }

        private static ImageFormat GetImageFormat(string filePath)
        {
            // The comparison is case-insensitive, and no extension or any unlisted one gives JPEG.
            switch (Path.GetExtension(filePath).ToLowerInvariant())
            {
                case ".png": return ImageFormat.Png;
                case ".bmp": return ImageFormat.Bmp;
                case ".tif":
                case ".tiff": return ImageFormat.Tiff;
                case ".gif": return ImageFormat.Gif;
                default: return ImageFormat.Jpeg;
            }
        }

        private static void WriteInt32(byte[] bytes, int index, int value)
        {
            // Copies the 4 bytes from BitConverter.GetBytes into the header array at index,
            // overwriting that field.
            BitConverter.GetBytes(value).CopyTo(bytes, index);
        }

        private static void WriteInt16(byte[] bytes, int index, short value)
        {
            // Same as WriteInt32 but writes 2 bytes, used for the planes and bit-count fields.
            BitConverter.GetBytes(value).CopyTo(bytes, index);
        }

        #endregion
    }
}
