/*
 * Turns rectangular areas of scanned sheets into packed 1-bit pixel arrays, crops and turns those
 * arrays, and hands them to the MelveLorLib engines, which read one handwritten character per
 * call. GetMonoArray thresholds a region by brightness. getArgsForRecognition3 trims a margin and
 * rotates through TrimMonoArray, then writes a temporary BMP with CreateMonoImage and reads it
 * back so that the engines receive a real bitmap header and pixel block. recognition then runs an
 * init, recognise, free sequence on one engine and turns the raw result bytes into a one-character
 * string, with a score in diff. The only shared state is the lazily loaded margin sizes and a
 * cached regex. DeleteLine is a separate path: it uses OpenCV to find long straight segments and
 * paints them white on a copy of the source image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using MelveLorLib;
using OpenCvSharp;
using AN_MelveLorLib = MelveLorLib.AN_MelveLor;
using AN_LOWER_MelveLorLib = MelveLorLib.AN_lower_MelveLor;
using KK_MelveLorLib = MelveLorLib.KKana_MelveLor;

namespace Core
{
    /// <summary>
    /// Static helpers that turn scanned answer-sheet areas into 1-bit arrays, crop and rotate them,
    /// erase ruled lines, and pass the result to the MelveLorLib recognition engines.
    /// </summary>
    public class CharacterRecognition
    {
        /// <summary>
        /// Values start at 1, so default(RotateAngleEnum) is 0, which matches no member;
        /// TrimMonoArray and getArgsForRecognition3 throw ArgumentException for it and for any
        /// other unnamed value. NotRotate and Right180 share one branch in both methods, and only
        /// Left90 and Right90 change the pixel mapping.
        /// </summary>
        public enum RotateAngleEnum : byte
        {
            NotRotate = 1, Left90, Right90, Right180,
        }

        /// <summary>
        /// The values are powers of two, but every recognition switch matches a single member. A
        /// combined value such as Number | Katakana (3), or None, therefore reaches the default
        /// branch and throws NotSupportedException before any engine is called.
        /// </summary>
        public enum CharacterRecognitionTypeEnum : long
        {
            None = 0, Number = 1L, Katakana = 2L, Alphabet_upper = 4L, Alphabet_lower = 8L,
        }

        /// <summary>
        /// Holds one question's recognition settings as public fields with no checks; nothing in
        /// this class reads it.
        /// </summary>
        public class CharacterRecognitionSetting
        {
            public long CharacterRecognitionSettingID;
            public string QuestionName;
            public CharacterRecognition.CharacterRecognitionTypeEnum CharacterRecognitionType;
            public string CorrectAnswer;
            public string GroupOnwer;

            /// <summary>
            /// Sets all strings to empty rather than null, so code that reads a default-built
            /// setting can compare the strings directly.
            /// </summary>
            public CharacterRecognitionSetting()
            {
                this.CharacterRecognitionSettingID = 0;
                this.QuestionName = string.Empty;
                this.CharacterRecognitionType = CharacterRecognition.CharacterRecognitionTypeEnum.None;
                this.CorrectAnswer = string.Empty;
                this.GroupOnwer = string.Empty;
            }

            /// <summary>
            /// This constructor does not assign GroupOnwer, so it stays null, while the
            /// parameterless constructor sets it to an empty string; readers of GroupOnwer must
            /// accept both.
            /// </summary>
            public CharacterRecognitionSetting(long characterRecognitionSettingID, string questionName, CharacterRecognition.CharacterRecognitionTypeEnum characterRecognitionType, string correctAnswer)
            {
                this.CharacterRecognitionSettingID = characterRecognitionSettingID;
                this.QuestionName = questionName;
                this.CharacterRecognitionType = characterRecognitionType;
                this.CorrectAnswer = correctAnswer;
            }
        }

        /// <summary>
        /// 解析用ストップウォッチ
        /// </summary>
        public static System.Diagnostics.Stopwatch stopwatch1;

        /// <summary>
        /// Built once and shared by every call to recognition. It accepts exactly one ASCII digit
        /// or letter, so an empty engine result or one with several characters is rejected.
        /// </summary>
        private static Regex charRecRegex = new Regex("^[0-9A-Za-z]$");

        /// <summary>
        /// double.MinValue marks the value as not yet loaded. The getter reads the config key on
        /// first use and keeps the value for the life of the process, so a config change after that
        /// first read has no effect. A negative configured value never passes the check and is read
        /// again on every access.
        /// </summary>
        private static double _MARGIN_HORIZONTAL_mm = double.MinValue;
        private static double MARGIN_HORIZONTAL_mm
        {
            get
            {
                if (_MARGIN_HORIZONTAL_mm < 0.0)
                {
                    _MARGIN_HORIZONTAL_mm = ConfigControler.GetUserConfigOrApplicationConfigValue("CharacterRecognition_Margin_Horizontal_mm", 2.5);
                }
                return _MARGIN_HORIZONTAL_mm;
            }
        }

        /// <summary>
        /// Same lazy loading as the horizontal margin. The 2.5 mm default applies when neither user
        /// nor application config has the key. Each caller converts the value to pixels with the
        /// vertical resolution of the image it is working on.
        /// </summary>
        private static double _MARGIN_VERTICAL_mm = double.MinValue;
        private static double MARGIN_VERTICAL_mm
        {
            get
            {
                if (_MARGIN_VERTICAL_mm < 0.0)
                {
                    _MARGIN_VERTICAL_mm = ConfigControler.GetUserConfigOrApplicationConfigValue("CharacterRecognition_Margin_Vertical_mm", 2.5);
                }
                return _MARGIN_VERTICAL_mm;
            }
        }

        /// <summary>
        /// 2値化
        /// </summary>
        public static void CreateMonochromeImage(string sourceFilePath, string destinationDirectoryPath)
        {
            // Writes a BMP named after the source file into the destination directory, replacing
            // any file already there with that name.
            Binalize(sourceFilePath, destinationDirectoryPath, ImageFormat.Bmp);
        }

        /// <summary>
        /// デフォルトのしきい値で2値化し OutputDir に保存する
        /// 保存形式：BMP（2値化した結果）
        /// </summary>
        /// <param name="inputFile">ファイル名付き入力画像パス</param>
        /// <param name="outputFolder">出力フォルダ名</param>
        /// <param name="imgFormat">出力画像形式</param>
        private static void Binalize(string inputFile, string outputFolder, ImageFormat imgFormat)
        {
            // Only Bmp and Tiff get a path. The output keeps the source's base name with the
            // matching extension, so "scan01.jpg" becomes "scan01.bmp" inside outputFolder.
            string outputFilePath = null;
            //保存形式が BMP の場合
            if (imgFormat == ImageFormat.Bmp)
            {
                outputFilePath = Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(inputFile) + ".bmp");
            }
                //保存形式が TIFF の場合
            else if (imgFormat == ImageFormat.Tiff)
            {
                outputFilePath = Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(inputFile) + ".tif");
            }

            // The old file is removed before Image.FromFile and Save run, so the new image never
            // merges with or appends to an earlier result.
            if (File.Exists(outputFilePath) == true)
            {
                File.Delete(outputFilePath);
            }
            // Copying into a new Bitmap gives GetPixel a bitmap it can read whatever format the
            // file was loaded in. Both are disposed only after the 1-bit copy has been saved.
            using (Image oImg = Image.FromFile(inputFile))
            using (Bitmap oBmp = new Bitmap(oImg))
            {
                //解像度を取得
                oBmp.SetResolution(oImg.HorizontalResolution, oImg.VerticalResolution);
                //Indexed 1bpp Bitmap、Format1bppIndexed イメージを作る
                // The Format1bppIndexed format.
                using (Bitmap createdImage = create1bppImage(oBmp))
                {
                    createdImage.Save(outputFilePath, imgFormat);
                }
            }
        }

        /// <summary>
        /// Indexed 1bpp Bitmap、Format1bppIndexed イメージを作る
        /// The Format1bppIndexed format.
        /// </summary>
        private static Bitmap create1bppImage(Bitmap img)
        {
            //しきい値
            float ganma = 0.92f;
            //1ビットカラー画像のイメージを作る
            Bitmap dst1bppImg = new Bitmap(img.Width, img.Height, PixelFormat.Format1bppIndexed);
            // The resolution is copied so the 1-bit image keeps the scan's DPI when it is saved.
            dst1bppImg.SetResolution(img.HorizontalResolution, img.VerticalResolution);
            // LockBits supplies Stride, the row length in bytes padded to a multiple of four. The
            // byte array below is laid out with that stride so it can be copied into the locked
            // memory in one block.
            BitmapData dstData = dst1bppImg.LockBits(new Rectangle(0, 0, dst1bppImg.Width, dst1bppImg.Height), ImageLockMode.WriteOnly, dst1bppImg.PixelFormat);

            //２値イメージ元画像の画像のバイト配列
            byte[] dstImageByteArray = new byte[dstData.Stride * dstData.Height];

            //２値イメージ元画像データを, バイト配列に格納する
            for (int y = 0; y < dstData.Height; y++)
            {
                for (int x = 0; x < dstData.Width; x++)
                {
                    // A pixel whose brightness is at or above 0.92 gets its bit set, and a darker
                    // one stays 0. Each byte holds 8 pixels with the leftmost in the high bit. For
                    // example, x = 13 in row y sets mask 0x80 >> 5 = 0x04 in byte 1 + Stride*y.
                    if (img.GetPixel(x, y).GetBrightness() >= ganma)
                    {
                        //配列のインデックスを求める
                        int arrayIndex = (x >> 3) + (dstData.Stride * y);
                        //対象ByteのBit位置にビットを立てる
                        dstImageByteArray[arrayIndex] |= (byte)(0x80 >> (x & 0x0007));
                    }
                }
            }

            // Scan0 points at the locked pixel memory. The copy covers padding bytes too, and they
            // stay zero.
            IntPtr scanPtr = dstData.Scan0;

            //２値イメージのバイト配列を２値イメージにコピーし、退避させたデータを元に戻す。
            System.Runtime.InteropServices.Marshal.Copy(dstImageByteArray, 0, scanPtr, dstImageByteArray.Length);

            // The bits must stay locked until the copy is done and be unlocked before the bitmap
            // is used. The caller owns the returned bitmap and must dispose it.
            dst1bppImg.UnlockBits(dstData);

            return dst1bppImg;
        }

        /// <summary>
        /// 画像ファイル(24bitカラー bitmap or 8bitカラー bitmap)から1bitイメージ画像の配列を取得する
        /// </summary>
        public static byte[] GetMonoArray(string imgFilePath, int x_pix, int y_pix, int width_pix, int height_pix)
        {
            // The counts from the full overload are thrown away; use that overload when the
            // written-pixel or gray-pixel counts are needed.
            int pixCount_written;
            int pixCount_gray;
            return GetMonoArray(imgFilePath, x_pix, y_pix, width_pix, height_pix, out pixCount_written, out pixCount_gray);
        }

        /// <summary>
        /// 画像ファイル(24bitカラー bitmap or 8bitカラー bitmap)から1bitイメージ画像の配列を取得する
        /// </summary>
        public static byte[] GetMonoArray(string imgFilePath, int x_pix, int y_pix, int width_pix, int height_pix, out int pixCount_written, out int pixCount_gray)
        {
            //しきい値
            float th1 = ConfigControler.GetUserConfigOrApplicationConfigValue("CharacterRecognition_Threshold1", 0.92f);
            // th1 separates light (bit set) from dark (bit 0). th2 only divides dark pixels into
            // gray and solid for pixCount_gray and does not change the array. Both are read from
            // config on every call, with 0.92 and 0.7 as defaults.
            float th2 = ConfigControler.GetUserConfigOrApplicationConfigValue("CharacterRecognition_Threshold2", 0.7f);
            pixCount_written = 0;
            pixCount_gray = 0;
            int stride = 0;
            // A throwaway 1bpp bitmap of the region size gives the exact stride GDI+ uses, so the
            // array matches what CreateMonoImage later copies into a bitmap of the same size. A
            // zero or negative size makes the Bitmap constructor throw.
            using (Bitmap dummyBitmap = new Bitmap(width_pix, height_pix, PixelFormat.Format1bppIndexed))
            {
                var dstData = dummyBitmap.LockBits(new Rectangle(0, 0, dummyBitmap.Width, dummyBitmap.Height), ImageLockMode.WriteOnly, dummyBitmap.PixelFormat);
                stride = dstData.Stride;
                dummyBitmap.UnlockBits(dstData);
                dummyBitmap.Dispose();
            }
            // The whole file is loaded for every call, so reading many regions from one file this
            // way loads it once per region.
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(imgFilePath))
            using (System.Drawing.Bitmap imageBitmap = new System.Drawing.Bitmap(image))
            {
                //出力用の配列
                var monoByteArray = new byte[stride * height_pix];
                //出力用の配列を初期化
                for (int i = 0; i < monoByteArray.Length; i++)
                {
                    monoByteArray[i] = 0;
                }

                // The margins are converted with the file's own resolution, and the cast truncates
                // the result. They only limit which pixels are counted, not which pixels are
                // written.
                int margin_horizontal_pix = (int)ImageControler.ConvertMillimeterToPixel(MARGIN_HORIZONTAL_mm, imageBitmap.HorizontalResolution);
                int margin_vertical_pix = (int)ImageControler.ConvertMillimeterToPixel(MARGIN_VERTICAL_mm, imageBitmap.VerticalResolution);

                //2値化ループ
                for (int y = 0; y < height_pix; y++)
                {
                    for (int x = 0; x < width_pix; x++)
                    {
                        // The bit for pixel x sits in byte x/8 of row y. For example, x = 10 with
                        // stride 8 and y = 2 gives index 1 + 16 = 17 and mask 0x80 >> 2 = 0x20.
                        int arrayIndex = (x >> 3) + (stride * y);
                        int imageX = x_pix + x;
                        int imageY = y_pix + y;
                        // Pixels of the region that fall outside the image are skipped. Their bits
                        // stay 0, the same as dark pixels, but they are never counted.
                        if (!(0 <= imageX && imageX < imageBitmap.Width && 0 <= imageY && imageY < imageBitmap.Height))
                        {
                            continue;
                        }
                        float brightness = imageBitmap.GetPixel(x_pix + x, y_pix + y).GetBrightness();
                        if (brightness <= th1)
                        {
                            // Dark pixels are counted only inside the margin frame. With
                            // height_pix 100 and a 10-pixel vertical margin, rows 10 to 89 count
                            // and the rest are ignored.
                            if (margin_vertical_pix <= y && y < height_pix - margin_vertical_pix && margin_horizontal_pix <= x && x < width_pix - margin_horizontal_pix)
                            {
                                pixCount_written++;
                                // Gray means brightness above th2 and at most th1. With the
                                // defaults, 0.8 is gray and 0.5 is solid, and both add to
                                // pixCount_written.
                                if (brightness > th2)
                                {
                                    pixCount_gray++;
                                }
                            }
                        }
                        else
                        {
                            // A light pixel sets its bit. The packed result therefore has 1 for
                            // background and 0 for ink, and TrimMonoArray copies set bits in that
                            // same sense.
                            monoByteArray[arrayIndex] |= (byte)(0x80 >> (x & 0x0007));
                        }
                    }
                }

                return monoByteArray;
            }
        }
        /// <summary>
        /// 画像ファイル(24bitカラー bitmap or 8bitカラー bitmap)から1bitイメージ画像の配列を取得する
        /// </summary>
        public static byte[] GetMonoArray(System.Drawing.Bitmap imageBitmap, byte[] colorByteArray, uint offBits, int x_pix, int y_pix, int width_pix, int height_pix, float th1, float th2)
        {
            int pixCount_written;
            int pixCount_gray;
            // Forwards to the full overload and drops both counts; th1 and th2 come from the
            // caller instead of from config.
            return GetMonoArray(imageBitmap, colorByteArray, offBits, x_pix, y_pix, width_pix, height_pix, out pixCount_written, out pixCount_gray, th1, th2);
        }
        /// <summary>
        /// 画像ファイル(24bitカラー bitmap or 8bitカラー bitmap)から1bitイメージ画像の配列を取得する
        /// </summary>
        public static byte[] GetMonoArray(System.Drawing.Bitmap image, byte[] colorByteArray, uint offBits, int x_pix, int y_pix, int width_pix, int height_pix, out int pixCount_written, out int pixCount_gray, float th1, float th2)
        {
            pixCount_written = 0;
            pixCount_gray = 0;
            int stride = 0;
            using (Bitmap dummyBitmap = new Bitmap(width_pix, height_pix, PixelFormat.Format1bppIndexed))
            {
                var dstData = dummyBitmap.LockBits(new Rectangle(0, 0, dummyBitmap.Width, dummyBitmap.Height), ImageLockMode.WriteOnly, dummyBitmap.PixelFormat);
                stride = dstData.Stride;
                dummyBitmap.UnlockBits(dstData);
                dummyBitmap.Dispose();
            }
            //出力用の配列
            var monoByteArray = Enumerable.Repeat<byte>(0, stride * height_pix).ToArray();

            // The margins are converted with the bitmap's resolution. As in the file overload,
            // they only limit counting.
            int margin_horizontal_pix = (int)ImageControler.ConvertMillimeterToPixel(MARGIN_HORIZONTAL_mm, image.HorizontalResolution);
            int margin_vertical_pix = (int)ImageControler.ConvertMillimeterToPixel(MARGIN_VERTICAL_mm, image.VerticalResolution);

            // colorByteArray is read as 4 bytes per pixel from offBits onward, with rows stored
            // bottom-up and no padding beyond the 4-byte pixels. The start index points at image
            // row y_pix, column x_pix. For example, Width 1000, Height 800, y_pix 100 and x_pix 20
            // give offBits + 4*(1000*699 + 20).
            uint colorImageIndex = offBits + (uint)(4 * (image.Width * (image.Height - y_pix - 1) + x_pix));
            //2値化ループ
            for (int y = 0; y < height_pix; y++)
            {
                int rowIndex = stride * y;

                int imageY = y_pix + y;
                for (int x = 0; x < width_pix; x++)
                {
                    int arrayIndex = (x >> 3) + rowIndex;

                    // The three bytes are read as blue, green and red, and the fourth byte of each
                    // pixel is skipped by the step of 4. Alpha is ignored by GetBrightness.
                    byte b0 = colorByteArray[colorImageIndex];
                    byte b1 = colorByteArray[colorImageIndex + 1];
                    byte b2 = colorByteArray[colorImageIndex + 2];
                    System.Drawing.Color c = System.Drawing.Color.FromArgb(b2, b1, b0);

                    // The threshold rules are the same as in the file overload, but there is no
                    // check against the image bounds here. The region must lie inside the image,
                    // or the index leaves the array and throws IndexOutOfRangeException.
                    float brightness = c.GetBrightness();
                    if (brightness <= th1)
                    {
                        if (margin_vertical_pix <= y && y < height_pix - margin_vertical_pix && margin_horizontal_pix <= x && x < width_pix - margin_horizontal_pix)
                        {
                            pixCount_written++;
                            if (brightness > th2)
                            {
                                pixCount_gray++;
                            }
                        }
                    }
                    else
                    {
                        monoByteArray[arrayIndex] |= (byte)(0x80 >> (x & 0x0007));
                    }

                    // Moves to the next pixel to the right in the same stored row.
                    colorImageIndex += 4;
                }
                // After a row the index has moved forward by 4*width_pix. Subtracting 4*(Width +
                // width_pix) goes back to the same column one stored row earlier, which is the
                // next image row down. With Width 1000 and width_pix 50 the net step is -4000,
                // exactly one row.
                colorImageIndex -= 4 * (uint)(image.Width + width_pix);
            }

            return monoByteArray;
        }

        /// <summary>
        /// 画像配列をトリミングする
        /// </summary>
        public static byte[] TrimMonoArray(byte[] monoByteArray, int x_pix, int y_pix, int width_pix, int height_pix, int width_org_pix, int height_org_pix, RotateAngleEnum rotateAngle)
        {
            // Copies a width_pix by height_pix window out of a packed array of size width_org_pix
            // by height_org_pix, which has its own stride. For the 90-degree cases the window is
            // read from a source area height_pix wide and width_pix tall. Set bits are copied and
            // everything else is left 0.
            switch (rotateAngle)
            {
                case RotateAngleEnum.NotRotate:
                case RotateAngleEnum.Right180:
                    {
                        //出力用の配列
                        int stride_org = GetStride(width_org_pix, height_org_pix);
                        // Each stride comes from GetStride, so both the source and the output
                        // follow GDI+ 1bpp row padding.
                        int stride = GetStride(width_pix, height_pix);
                        var trimedByteArray = new byte[stride * height_pix];

                        //出力用の配列を初期化
                        for (int i = 0; i < trimedByteArray.Length; i++)
                        {
                            trimedByteArray[i] = 0x00;
                        }

                        for (int y = 0; y < height_pix; y++)
                        {
                            for (int x = 0; x < width_pix; x++)
                            {
                                // The source pixel is (x + x_pix, y + y_pix). With x_pix 19 and x
                                // = 0 it reads source byte 2 of its row with mask 0x80 >> 3, and
                                // writes output byte 0 with mask 0x80.
                                int arrayIndex_org = ((x + x_pix) >> 3) + (stride_org * (y + y_pix));
                                int arrayIndex1 = (x >> 3) + (stride * y);
                                if ((monoByteArray[arrayIndex_org] & (0x80 >> ((x + x_pix) & 0x0007))) != 0)
                                {
                                    trimedByteArray[arrayIndex1] |= (byte)(0x80 >> (x & 0x0007));
                                }
                            }
                        }
                        return trimedByteArray;
                    }
                // Output (x, y) takes source column y + x_pix and source row (width_pix - 1 - x) +
                // y_pix. With width_pix 3, output column 0 reads source row y_pix + 2, so the left
                // edge of the output comes from the bottom of the source area.
                case RotateAngleEnum.Right90:
                    {
                        //出力用の配列
                        int stride_org = GetStride(width_org_pix, height_org_pix);
                        int stride = GetStride(width_pix, height_pix);
                        var trimedByteArray = new byte[stride * height_pix];

                        //出力用の配列を初期化
                        for (int i = 0; i < trimedByteArray.Length; i++)
                        {
                            trimedByteArray[i] = 0x00;
                        }
                        for (int y = 0; y < height_pix; y++)
                        {
                            for (int x = 0; x < width_pix; x++)
                            {
                                var x2 = width_pix - x - 1;
                                var y2 = y;
                                int arrayIndex_org = ((y2 + x_pix) >> 3) + (stride_org * (x2 + y_pix));
                                int arrayIndex1 = (x >> 3) + (stride * y);
                                if ((monoByteArray[arrayIndex_org] & (0x80 >> ((y2 + x_pix) & 0x0007))) != 0)
                                {
                                    trimedByteArray[arrayIndex1] |= (byte)(0x80 >> (x & 0x0007));
                                }
                            }
                        }
                        return trimedByteArray;
                    }
                // Output (x, y) takes source column (height_pix - 1 - y) + x_pix and source row x
                // + y_pix. The top output row therefore comes from the rightmost source column,
                // the mirror of the Right90 mapping.
                case RotateAngleEnum.Left90:
                    {
                        //出力用の配列
                        int stride_org = GetStride(width_org_pix, height_org_pix);
                        int stride = GetStride(width_pix, height_pix);
                        var trimedByteArray = new byte[stride * height_pix];

                        //出力用の配列を初期化
                        for (int i = 0; i < trimedByteArray.Length; i++)
                        {
                            trimedByteArray[i] = 0x00;
                        }
                        for (int y = 0; y < height_pix; y++)
                        {
                            for (int x = 0; x < width_pix; x++)
                            {
                                var x2 = x;
                                var y2 = height_pix - y - 1;
                                int arrayIndex_org = ((y2 + x_pix) >> 3) + (stride_org * (x2 + y_pix));
                                int arrayIndex1 = (x >> 3) + (stride * y);
                                if ((monoByteArray[arrayIndex_org] & (0x80 >> ((y2 + x_pix) & 0x0007))) != 0)
                                {
                                    trimedByteArray[arrayIndex1] |= (byte)(0x80 >> (x & 0x0007));
                                }
                            }
                        }
                        return trimedByteArray;
                    }
                default:
                    // Reached for 0 or any other unnamed RotateAngleEnum value.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// デバック用1bit 画像ファイル作成メソッド
        /// </summary>
        /// <param name="orgImageFilePath">原稿イメージファイル</param>
        /// <param name="monoImageFilePath">サンプルイメージファイル</param>
        /// <param name="byteArray">イメージ画像データの配列</param>
        /// <param name="width">サンプルイメージファイル Width</param>
        /// <param name="height">サンプルイメージファイル Height</param>
        [HandleProcessCorruptedStateExceptions]
        public static void CreateMonoImage(string orgImageFilePath, string monoImageFilePath, byte[] byteArray, int width, int height)
        {
            // byteArray must use this bitmap's stride and be no longer than stride*height, because
            // Marshal.Copy writes its whole length into the locked pixel memory.
            using (Bitmap b = new Bitmap(width, height, PixelFormat.Format1bppIndexed))
            {
                //解像度を取得
                using (Image im = Image.FromFile(orgImageFilePath))
                {
                    // Only the resolution is taken from the original file; its pixels are not
                    // used.
                    b.SetResolution(im.HorizontalResolution, im.VerticalResolution);
                    im.Dispose();
                }
                BitmapData bmpData = b.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, b.PixelFormat);
                IntPtr ptr = bmpData.Scan0;
                Marshal.Copy(byteArray, 0, ptr, byteArray.Length);
                b.UnlockBits(bmpData);

                // A failed Save is tried again at once with no delay. The counter allows 102
                // attempts, and the 102nd failure is rethrown to the caller.
                int count = 0;
                bool isTryAgain = false;
                do
                {
                    isTryAgain = false;
                    try
                    {
                        // The 1-bit data is written as JPEG whatever extension monoImageFilePath
                        // has.
                        b.Save(monoImageFilePath, ImageFormat.Jpeg);  //保存
                    }
                    catch
                    {
                        if (count++ > 100)
                        {
                            throw;
                        }
                        isTryAgain = true;
                    }
                } while (isTryAgain);

                b.Dispose();
            }
        }

        /// <summary>
        /// デバック用1bit BMPファイル作成メソッド
        /// </summary>
        /// <param name="image">原稿イメージ</param>
        /// <param name="monoImageFilePath">サンプルイメージファイル</param>
        /// <param name="byteArray">イメージ画像データの配列</param>
        /// <param name="width">サンプルイメージファイル Width</param>
        /// <param name="height">サンプルイメージファイル Height</param>
        [HandleProcessCorruptedStateExceptions]
        public static void CreateMonoImage(Image image, string monoImageFilePath, byte[] byteArray, int width, int height, RotateFlipType monoImageRoate)
        {
            // Same as the file overload, but the resolution comes from an Image already in memory
            // and the bitmap is rotated or flipped by monoImageRoate before it is saved as BMP.
            // getArgsForRecognition3 reads this file back as a BMP, so the format must stay BMP.
            using (Bitmap b = new Bitmap(width, height, PixelFormat.Format1bppIndexed))
            {
                //解像度を取得
                b.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                BitmapData bmpData = b.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, b.PixelFormat);
                IntPtr ptr = bmpData.Scan0;
                Marshal.Copy(byteArray, 0, ptr, byteArray.Length);
                b.UnlockBits(bmpData);

                // The same retry rule as the file overload applies: 102 attempts at most, then the
                // last exception is rethrown.
                int count = 0;
                bool isTryAgain = false;
                do
                {
                    isTryAgain = false;
                    try
                    {
                        b.RotateFlip(monoImageRoate);
                        b.Save(monoImageFilePath, ImageFormat.Bmp);  //保存
                    }
                    catch
                    {
                        if (count++ > 100)
                        {
                            throw;
                        }
                        isTryAgain = true;
                    }
                } while (isTryAgain);

                b.Dispose();
            }
        }

        /// <summary>
        /// 24bitカラー bitmapを8bitカラー bitmapに変換
        /// </summary>
        /// <param name="orgImageFilePath">変換元 24bitカラー bitmapファイル</param>
        /// <param name="destImageFilePath">変換先 8bitカラー bitmapファイル</param>
        public static void CreateIndexColorImage(string orgImageFilePath, string destImageFilePath)
        {
            // The 8-bit bitmap is made by converting the source bitmap with Clone. The result is
            // saved as JPEG, not as an indexed BMP.
            using (System.Drawing.Image orgImage = System.Drawing.Image.FromFile(orgImageFilePath))
            using (System.Drawing.Bitmap orgBitmap = new System.Drawing.Bitmap(orgImage))
            using (System.Drawing.Bitmap destBitmap = orgBitmap.Clone(new System.Drawing.Rectangle(0, 0, orgBitmap.Width, orgBitmap.Height), System.Drawing.Imaging.PixelFormat.Format8bppIndexed))
            {
                destBitmap.Save(destImageFilePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                destBitmap.Dispose();
            }
        }

        /// <summary>
        /// ストライド値を取得する
        /// </summary>
        private static int GetStride(int width_pix, int height_pix)
        {
            // Returns the padded row length GDI+ uses for a 1bpp bitmap of this width. The height
            // only sizes the throwaway bitmap and does not change the stride.
            int stride;
            using (Bitmap dummyBitmap = new Bitmap(width_pix, height_pix, PixelFormat.Format1bppIndexed))
            {
                //元画像の行あたりのバイト数（アドレスは４バイトに補正される）
                var dummyData = dummyBitmap.LockBits(new Rectangle(0, 0, dummyBitmap.Width, dummyBitmap.Height)
                    , ImageLockMode.WriteOnly
                    , dummyBitmap.PixelFormat);
                stride = dummyData.Stride;
                dummyBitmap.UnlockBits(dummyData);

                dummyBitmap.Dispose();
            }
            return stride;
        }

        /// <summary>
        /// 配列から手書文字認識をする
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static string Recognition(byte[] byteData, int width_pix, int height_pix, out int diff, CharacterRecognitionTypeEnum recognitionType)
        {
            // The engine takes sizes as short, so widths or heights above 32767 wrap when cast.
            short imgXp = (short)width_pix;
            short imgYp = (short)height_pix;
            // This is the 4-byte-aligned 1bpp row length. For example, width 50 gives (81/32)*4 =
            // 8 bytes, which must match the stride of byteData.
            short imgNp = (short)((width_pix + 31) / 32 * 4);
            //原画像を2値化画像に変換するときのしきい値
            byte th = 0;
            // The search area is the whole image, from (0, 0) to (width - 1, height - 1).
            POINT threadSPoint;
            threadSPoint.x = 0;
            threadSPoint.y = 0;
            POINT threadEPoint;
            threadEPoint.x = imgXp - 1;
            threadEPoint.y = imgYp - 1;
            //結果格納用
            byte[] strValue1 = new byte[15000];
            // Every byte except the last is filled with 0x41. The last stays 0, so the scan for
            // the terminating zero below stops at the end of the buffer even if the engine writes
            // nothing.
            for (int n = 0; n < strValue1.Length - 1; n++)
            {
                strValue1[n] = 0x41;            // 0x41 で初期化
            }

            //手書文字認識用ログ情報エリア
            int[] pLogInfo1 = new int[600];
            for (int n = 0; n < pLogInfo1.Length - 1; n++)
            {
                pLogInfo1[n] = 0;
            }

            int iRet1;
            try
            {
                // Each engine is initialised, used for one pattern and freed within this call. No
                // engine state is kept between calls, so the three calls must stay in this order.
                switch (recognitionType)
                {
                    // byteData[0] is passed by reference, so the engine reads the packed pixels
                    // straight from the managed array.
                    case CharacterRecognitionTypeEnum.Number:
                        //初期化
                        MelveLorLib.N_MelveLor.N_hordll_init("YOUR_NUMBER_LICENSE_KEY");
                        //認識処理
                        iRet1 = MelveLorLib.N_MelveLor.N_hordll_1pat_rec("YOUR_NUMBER_LICENSE_KEY", imgXp, imgYp, imgNp, (byte)0, th, threadSPoint, threadEPoint, ref byteData[0], ref pLogInfo1[0], ref strValue1[0]);
                        //解放処理
                        MelveLorLib.N_MelveLor.N_hordll_memory_free();
                        break;
                    case CharacterRecognitionTypeEnum.Katakana:
                        byte unusedNumber = 1;
                        //初期化
                        MelveLorLib.KKana_MelveLor.KKana_hordll_init("YOUR_KATAKANA_LICENSE_KEY");
                        //認識処理
                        iRet1 = MelveLorLib.KKana_MelveLor.KKana_hordll_1pat_rec("YOUR_KATAKANA_LICENSE_KEY", unusedNumber, imgXp, imgYp, imgNp, (byte)0, th, threadSPoint, threadEPoint, ref byteData[0], ref pLogInfo1[0], ref strValue1[0]);
                        //解放処理
                        MelveLorLib.KKana_MelveLor.KKana_hordll_memory_free();
                        break;
                    case CharacterRecognitionTypeEnum.Alphabet_upper:
                        byte unusedNumber3 = 2;
                        //初期化
                        MelveLorLib.AN_MelveLor.AN_hordll_init("YOUR_ALPHABET_LICENSE_KEY");
                        //認識処理
                        iRet1 = MelveLorLib.AN_MelveLor.AN_hordll_1pat_rec("YOUR_ALPHABET_LICENSE_KEY", imgXp, imgYp, imgNp, unusedNumber3, th, threadSPoint, threadEPoint, ref byteData[0], ref pLogInfo1[0], ref strValue1[0]);
                        //解放処理
                        MelveLorLib.AN_MelveLor.AN_hordll_memory_free();
                        break;
                    case CharacterRecognitionTypeEnum.Alphabet_lower:
                        byte unusedNumber2 = 2;
                        //初期化
                        MelveLorLib.AN_lower_MelveLor.AN_lower_hordll_init("YOUR_ALPHABET_LOWER_LICENSE_KEY");
                        //認識処理
                        iRet1 = MelveLorLib.AN_lower_MelveLor.AN_lower_hordll_1pat_rec("YOUR_ALPHABET_LOWER_LICENSE_KEY", imgXp, imgYp, imgNp, unusedNumber2, th, threadSPoint, threadEPoint, ref byteData[0], ref pLogInfo1[0], ref strValue1[0]);
                        //解放処理
                        MelveLorLib.AN_lower_MelveLor.AN_lower_hordll_memory_free();
                        break;
                    default:
                        // Thrown inside the try, but only AccessViolationException is caught, so
                        // it reaches the caller.
                        throw new NotSupportedException();
                }
            }
            catch (AccessViolationException)
            {
                iRet1 = -2;
            }

            string result;
            //戻り値が0？ 取り出し正常 ？
            if (iRet1 == 0)
            {
                switch (recognitionType)
                {
                    //数字
                    case CharacterRecognitionTypeEnum.Number:
                    //アルファベット
                    case CharacterRecognitionTypeEnum.Alphabet_upper:
                    case CharacterRecognitionTypeEnum.Alphabet_lower:
                        result = "";                //受け取り変数 初期化
                        // Bytes are read up to the first zero. If the engine writes '7' followed
                        // by 0, the result is "7". If it writes nothing, the 0x41 fill gives a
                        // string of thousands of 'A' characters, which the regex below rejects.
                        foreach (byte b in strValue1)   //配列から値を取り出しループ
                        {
                            //0x00 のバイト列 ＝ null値 ＝ 処理終了
                            if (b == 0x00)
                                break;

                            //0x00 以外の値は、結果変数に格納
                            result += Convert.ToChar(b).ToString();
                        }

                        //結果変数 値の正規表現
                        if (!Regex.IsMatch(result, "^[0-9A-Za-z]$"))
                        {
                            result = "";        //上記以外
                        }
                        break;
                    //カタカナ
                    case CharacterRecognitionTypeEnum.Katakana:
                        //変換処理呼出(バイナリ→文字列)
                        result = SJIS_To_String(strValue1);
                        break;
                    default:
                        throw new ArgumentException();
                }
                // The first log slot from the engine is passed back as diff; this overload applies
                // no cutoff to it.
                diff = pLogInfo1[0];
            }
            else
            {
                diff = int.MaxValue;
                result = "";       //結果変数に空文字をセット
            }

            // Forces a full collection after each call; this costs time when many characters are
            // recognised in a row.
            GC.Collect();

            return result;
        }

        /// <summary>
        /// Looks up only srcValue[0] in a fixed table and ignores later bytes. Several codes map to
        /// the same output, and any code not listed returns an empty string.
        /// </summary>
        private static string SJIS_To_String(byte[] srcValue)
        {
            switch (srcValue[0])
            {
                case 0xB1:
                    return "ア";
                case 0xB2:
                    return "イ";
                case 0xB3:
                    return "ウ";
                case 0xB4:
                    return "エ";
                case 0xB5:
                    return "オ";
                case 0xB6:
                    return "カ";
                case 0xB7:
                    return "キ";
                case 0xB8:
                    return "ク";
                case 0xB9:
                    return "ケ";
                case 0xBA:
                    return "コ";
                case 0xBB:
                    return "サ";
                case 0xBC:
                    return "シ";
                case 0xBD:
                    return "ス";
                case 0xBE:
                    return "セ";
                case 0xBF:
                    return "ソ";
                case 0xC0:
                    return "タ";
                case 0xC1:
                    return "チ";
                case 0xC2:
                    return "ツ";
                case 0xC3:
                    return "テ";
                case 0xC4:
                    return "ト";
                case 0xC5:
                    return "ナ";
                case 0xC6:
                    return "ニ";
                case 0xC7:
                    return "ヌ";
                case 0xC8:
                    return "ネ";
                case 0xC9:
                    return "ノ";
                case 0xCA:
                    return "ハ";
                case 0xCB:
                    return "ヒ";
                case 0xCC:
                    return "フ";
                case 0xCD:
                    return "ヘ";
                case 0xCE:
                    return "ホ";
                case 0xCF:
                    return "マ";
                case 0xD0:
                    return "ミ";
                case 0xD1:
                    return "ム";
                case 0xD2:
                    return "メ";
                case 0xD3:
                    return "モ";
                case 0xD4:
                    return "ヤ";
                case 0xD5:
                    return "ユ";
                case 0xD6:
                    return "ヨ";
                case 0xD7:
                    return "ラ";
                case 0xD8:
                    return "リ";
                case 0xD9:
                    return "ル";
                case 0xDA:
                    return "レ";
                case 0xDB:
                    return "ロ";
                case 0xDC:
                    return "ワ";
                case 0xA6:
                    return "ヲ";
                case 0xDD:
                    return "ン";
                case 0xA7:
                    return "ア";
                case 0xA8:
                    return "イ";
                case 0xA9:
                    return "ウ";
                case 0xAA:
                    return "エ";
                case 0xAB:
                    return "オ";
                case 0xAC:
                    return "ヤ";
                case 0xAD:
                    return "ユ";
                case 0xAE:
                    return "ヨ";
                case 0xAF:
                    return "ツ";
                case 0xB0:
                    return "";
                default:
                    return "";
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static List<CharRecResult> RecognitionMultiType(byte[] byteData, int width_pix, int height_pix, CharacterRecognitionTypeEnum[] recognitionTypes, RotateAngleEnum rotateAngle, float horizontalResolution, float verticalResolution, Image image, RotateFlipType monoImageRoate)
        {
            // The image is trimmed, rotated and written to a BMP once, and every requested type
            // then reads the same prepared bytes.
            int trimWidth_pix;
            int trimHeight_pix;
            short imgXp;
            short imgYp;
            short imgNp;
            byte[] byteData2;
            BITMAPFILEHEADER bitmapFileHeader;
            BITMAPINFOHEADER BitmapInfoHeader;
            getArgsForRecognition3(horizontalResolution, verticalResolution, rotateAngle, width_pix, height_pix, byteData, image
                , out trimWidth_pix, out trimHeight_pix
                , out imgXp, out imgYp, out imgNp
                , out byteData2, out bitmapFileHeader
                , out BitmapInfoHeader, monoImageRoate);
            var result = new List<CharRecResult>();
            // Results come back in the order of recognitionTypes, one entry per element. An empty
            // array gives an empty list, but the temporary image is still built. The engines are
            // called with where = true.
            for (int i = 0; i < recognitionTypes.Length; i++)
            {
                result.Add(recognition(trimWidth_pix, trimHeight_pix, recognitionTypes[i], imgXp, imgYp, imgNp, byteData2, bitmapFileHeader, BitmapInfoHeader, true));
            }
            return result;
        }

        [HandleProcessCorruptedStateExceptions]
        public static string Recognition3(byte[] byteData, int width_pix, int height_pix, out int diff, CharacterRecognitionTypeEnum recognitionType, RotateAngleEnum rotateAngle, float horizontalResolution, float verticalResolution, Image image, bool where, RotateFlipType monoImageRoate)
        {
            // Same preparation as RecognitionMultiType for a single type. where chooses between
            // the two engine call sets in recognition.
            int trimWidth_pix;
            int trimHeight_pix;
            short imgXp;
            short imgYp;
            short imgNp;
            byte[] byteData2;
            BITMAPFILEHEADER bitmapFileHeader;
            BITMAPINFOHEADER BitmapInfoHeader;
            getArgsForRecognition3(horizontalResolution, verticalResolution, rotateAngle, width_pix, height_pix, byteData, image
                , out trimWidth_pix, out trimHeight_pix
                , out imgXp, out imgYp, out imgNp
                , out byteData2, out bitmapFileHeader
                , out BitmapInfoHeader, monoImageRoate);
            var res = recognition(trimWidth_pix, trimHeight_pix, recognitionType, imgXp, imgYp, imgNp, byteData2, bitmapFileHeader, BitmapInfoHeader, where);
            // diff is int.MaxValue when the engine failed; otherwise it is the engine score.
            // recognition has already cleared the text if the score was over 150.
            diff = res.recDiff;
            return res.recResult;
        }

        [HandleProcessCorruptedStateExceptions]
        private static void getArgsForRecognition3(float horizontalResolution, float verticalResolution, RotateAngleEnum rotateAngle, int width_pix, int height_pix, byte[] byteData, Image image
            , out int trimWidth_pix, out int trimHeight_pix
            , out short imgXp, out short imgYp, out short imgNp
            , out byte[] byteData2, out BITMAPFILEHEADER bitmapFileHeader
            , out BITMAPINFOHEADER BitmapInfoHeader, RotateFlipType monoImageRoate)
        {
            // The margins are converted with the resolutions passed in, not with the image's own,
            // and the cast truncates the result.
            int margin_horizontal_pix = (int)ImageControler.ConvertMillimeterToPixel(MARGIN_HORIZONTAL_mm, horizontalResolution);
            int margin_vertical_pix = (int)ImageControler.ConvertMillimeterToPixel(MARGIN_VERTICAL_mm, verticalResolution);
            //切り出しサイズ
            switch (rotateAngle)
            {
                case RotateAngleEnum.NotRotate:
                case RotateAngleEnum.Right180:
                    trimWidth_pix = width_pix - margin_horizontal_pix * 2;
                    trimHeight_pix = height_pix - margin_vertical_pix * 2;
                    break;
                case RotateAngleEnum.Left90:
                case RotateAngleEnum.Right90:
                    trimWidth_pix = height_pix - margin_vertical_pix * 2;
                    trimHeight_pix = width_pix - margin_horizontal_pix * 2;
                    break;
                default:
                    throw new ArgumentException();
            }
            // The margins are the offsets into the source array, and width_pix and height_pix are
            // its full size, so TrimMonoArray drops the frame and rotates in one pass.
            byte[] trimedByteData = TrimMonoArray(byteData, margin_horizontal_pix, margin_vertical_pix, trimWidth_pix, trimHeight_pix, width_pix, height_pix, rotateAngle);
            int stride = 0;
            // GetTempFileName creates an empty file, which CreateMonoImage then overwrites with
            // the BMP.
            var recImageFilePath = System.IO.Path.GetTempFileName();
            try
            {
                CreateMonoImage(image, recImageFilePath, trimedByteData, trimWidth_pix, trimHeight_pix, monoImageRoate);
                var b4 = new byte[4];
                // FileShare.ReadWrite lets the file open even if another handle on it is still
                // open.
                using (FileStream wfs = new FileStream(recImageFilePath, FileMode.Open, FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    // The fields are read in BMP header order, 14 bytes of file header then 40
                    // bytes of info header, each converted from little-endian bytes. Each Read is
                    // assumed to return the full count requested.
                    wfs.Read(b4, 0, 2);
                    bitmapFileHeader.bfType = BitConverter.ToUInt16(b4, 0);
                    wfs.Read(b4, 0, 4);
                    bitmapFileHeader.bfSize = BitConverter.ToUInt32(b4, 0);
                    wfs.Read(b4, 0, 2);
                    bitmapFileHeader.bfReserved1 = BitConverter.ToUInt16(b4, 0);
                    wfs.Read(b4, 0, 2);
                    bitmapFileHeader.bfReserved2 = BitConverter.ToUInt16(b4, 0);
                    wfs.Read(b4, 0, 4);
                    bitmapFileHeader.bfOffBits = BitConverter.ToUInt32(b4, 0);
                    wfs.Read(b4, 0, 4);
                    BitmapInfoHeader.biSize = BitConverter.ToUInt32(b4, 0);
                    wfs.Read(b4, 0, 4);
                    BitmapInfoHeader.biWidth = BitConverter.ToInt32(b4, 0);
                    wfs.Read(b4, 0, 4);
                    BitmapInfoHeader.biHeight = BitConverter.ToInt32(b4, 0);
                    wfs.Read(b4, 0, 2);
                    BitmapInfoHeader.biPlanes = BitConverter.ToUInt16(b4, 0);
                    wfs.Read(b4, 0, 2);
                    BitmapInfoHeader.biBitCount = BitConverter.ToUInt16(b4, 0);
                    wfs.Read(b4, 0, 4);
                    BitmapInfoHeader.biCompression = BitConverter.ToUInt32(b4, 0);
                    wfs.Read(b4, 0, 4);
                    BitmapInfoHeader.biSizeImage = BitConverter.ToUInt32(b4, 0);
                    wfs.Read(b4, 0, 4);
                    BitmapInfoHeader.biXPelsPerMeter = BitConverter.ToInt32(b4, 0);
                    wfs.Read(b4, 0, 4);
                    BitmapInfoHeader.biYPelsPerMeter = BitConverter.ToInt32(b4, 0);
                    wfs.Read(b4, 0, 4);
                    BitmapInfoHeader.biClrUsed = BitConverter.ToUInt32(b4, 0);
                    wfs.Read(b4, 0, 4);
                    BitmapInfoHeader.biClrImportant = BitConverter.ToUInt32(b4, 0);

                    // The row length is recomputed from the header's width and bit count with
                    // 4-byte alignment. For a 44-pixel 1bpp image that is (44 + 31)/32*4 = 8.
                    stride = (short)((BitmapInfoHeader.biWidth * BitmapInfoHeader.biBitCount + 31) / 32 * 4);

                    // The whole file, headers included, is loaded; recognition later points the
                    // engine at bfOffBits inside this array.
                    byteData2 = new byte[bitmapFileHeader.bfSize];
                    wfs.Seek(0, SeekOrigin.Begin);
                    wfs.Read(byteData2, 0, (int)bitmapFileHeader.bfSize);

                    wfs.Close();
                }
            }
            finally
            {
                // The temporary file is deleted on a background task, so the caller does not wait
                // for it. A failed delete is logged under RootSaveDirectoryPath\Log, or
                // Desktop\Log when that setting is empty or missing, and errors in logging itself
                // are ignored.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (File.Exists(recImageFilePath))
                        {
                            File.Delete(recImageFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            System.String rootSaveDirectoryPath = null;
                            rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                            if (rootSaveDirectoryPath == null || Directory.Exists(rootSaveDirectoryPath) == false)
                            {
                                rootSaveDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                            }
                            rootSaveDirectoryPath = Path.Combine(rootSaveDirectoryPath, "Log");
                            OutputException.OutputExceptionFile(ex, rootSaveDirectoryPath, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            }
            // Width and height come from the header written after RotateFlip, so they describe the
            // bitmap as saved rather than trimWidth_pix and trimHeight_pix.
            imgXp = (short)BitmapInfoHeader.biWidth;
            imgYp = (short)BitmapInfoHeader.biHeight;
            imgNp = (short)stride;
        }

        [HandleProcessCorruptedStateExceptions]
        private static CharRecResult recognition(int trimWidth_pix, int trimHeight_pix, CharacterRecognitionTypeEnum recognitionType, short imgXp, short imgYp, short imgNp, byte[] byteData2, BITMAPFILEHEADER bitmapFileHeader, BITMAPINFOHEADER BitmapInfoHeader, bool where = true)
        {
            // The search area starts one pixel in from the trimmed image's top-left corner and
            // ends one pixel in from its bottom-right corner, so a one-pixel border is left out.
            POINT threadSPoint;
            threadSPoint.x = 1;
            threadSPoint.y = 1;
            POINT threadEPoint;
            threadEPoint.x = trimWidth_pix - 2;
            threadEPoint.y = trimHeight_pix - 2;
            byte th = 0;
            //結果格納用
            byte[] strValue1 = new byte[255];
            for (int n = 0; n < strValue1.Length - 1; n++)
            {
                strValue1[n] = 0x41;            // 0x41 で初期化
            }
            //情報エリア
            int[] pLogInfo1 = new int[3];
            for (int n = 0; n < pLogInfo1.Length - 1; n++)
            {
                pLogInfo1[n] = 0;
            }

            // Starting at -2 means that if both attempts throw, the call ends on the failure path.
            int iRet1 = -2;
            // Up to two attempts are made. After an access violation or SEHException the engine's
            // memory is freed and the call is tried once more, while any other exception, such as
            // NotSupportedException for an unmatched type, leaves the method.
            for (var i = 0; i < 2; i++)
            {
                try
                {
                    // where = true uses the init, 1pat_rec and memory_free entry points. false
                    // uses the variants ending in 2, and Hordll_memory_free must be given the same
                    // flag so it frees the same set.
                    if (where)
                    {
                        switch (recognitionType)
                        {
                            case CharacterRecognitionTypeEnum.Number:
                                //初期化
                                MelveLorLib.N_MelveLor.N_hordll_init("YOUR_NUMBER_LICENSE_KEY");
                                //認識処理
                                byte unusedNumber = 0;
                                // The reference to byteData2 at bfOffBits hands the engine the
                                // first pixel byte of the BMP read back from the temporary file.
                                // imgNp must match that file's row length.
                                iRet1 = MelveLorLib.N_MelveLor.N_hordll_1pat_rec("YOUR_NUMBER_LICENSE_KEY", imgXp, imgYp, imgNp, unusedNumber, th, threadSPoint, threadEPoint, ref byteData2[(int)bitmapFileHeader.bfOffBits], ref pLogInfo1[0], ref strValue1[0]);
                                //解放処理
                                MelveLorLib.N_MelveLor.N_hordll_memory_free();
                                break;
                            case CharacterRecognitionTypeEnum.Katakana:
                                byte unusedNumber2 = 1;
                                unusedNumber = 0;
                                //初期化
                                MelveLorLib.KKana_MelveLor.KKana_hordll_init("YOUR_KATAKANA_LICENSE_KEY");
                                //認識処理
                                iRet1 = MelveLorLib.KKana_MelveLor.KKana_hordll_1pat_rec("YOUR_KATAKANA_LICENSE_KEY", unusedNumber2, imgXp, imgYp, imgNp, unusedNumber, th, threadSPoint, threadEPoint, ref byteData2[(int)bitmapFileHeader.bfOffBits], ref pLogInfo1[0], ref strValue1[0]);
                                //解放処理
                                MelveLorLib.KKana_MelveLor.KKana_hordll_memory_free();
                                break;
                            case CharacterRecognitionTypeEnum.Alphabet_upper:
                                unusedNumber = 0;
                                //初期化
                                MelveLorLib.AN_MelveLor.AN_hordll_init("YOUR_ALPHABET_LICENSE_KEY");
                                //認識処理
                                iRet1 = MelveLorLib.AN_MelveLor.AN_hordll_1pat_rec("YOUR_ALPHABET_LICENSE_KEY", imgXp, imgYp, imgNp, unusedNumber, th, threadSPoint, threadEPoint, ref byteData2[(int)bitmapFileHeader.bfOffBits], ref pLogInfo1[0], ref strValue1[0]);
                                //解放処理
                                MelveLorLib.AN_MelveLor.AN_hordll_memory_free();
                                break;
                            case CharacterRecognitionTypeEnum.Alphabet_lower:
                                unusedNumber = 0;
                                //初期化
                                MelveLorLib.AN_lower_MelveLor.AN_lower_hordll_init("YOUR_ALPHABET_LOWER_LICENSE_KEY");
                                //認識処理
                                iRet1 = MelveLorLib.AN_lower_MelveLor.AN_lower_hordll_1pat_rec("YOUR_ALPHABET_LOWER_LICENSE_KEY", imgXp, imgYp, imgNp, unusedNumber, th, threadSPoint, threadEPoint, ref byteData2[(int)bitmapFileHeader.bfOffBits], ref pLogInfo1[0], ref strValue1[0]);
                                //解放処理
                                MelveLorLib.AN_lower_MelveLor.AN_lower_hordll_memory_free();
                                break;
                            default:
                                throw new NotSupportedException();
                        }
                    }
                    else
                    {
                        switch (recognitionType)
                        {
                            case CharacterRecognitionTypeEnum.Number:
                                //初期化
                                MelveLorLib.N_MelveLor.N_hordll_init2("YOUR_NUMBER_LICENSE_KEY");
                                //認識処理
                                var unusedNumber = (byte)0;
                                iRet1 = MelveLorLib.N_MelveLor.N_hordll_1pat_rec2("YOUR_NUMBER_LICENSE_KEY", imgXp, imgYp, imgNp, unusedNumber, th, threadSPoint, threadEPoint, ref byteData2[(int)bitmapFileHeader.bfOffBits], ref pLogInfo1[0], ref strValue1[0]);
                                //解放処理
                                MelveLorLib.N_MelveLor.N_hordll_memory_free2();
                                break;
                            case CharacterRecognitionTypeEnum.Katakana:
                                var unusedNumber2 = (byte)1;
                                unusedNumber = (byte)0;
                                //初期化
                                MelveLorLib.KKana_MelveLor.KKana_hordll_init2("YOUR_KATAKANA_LICENSE_KEY");
                                //認識処理
                                iRet1 = MelveLorLib.KKana_MelveLor.KKana_hordll_1pat_rec2("YOUR_KATAKANA_LICENSE_KEY", unusedNumber2, imgXp, imgYp, imgNp, unusedNumber, th, threadSPoint, threadEPoint, ref byteData2[(int)bitmapFileHeader.bfOffBits], ref pLogInfo1[0], ref strValue1[0]);
                                //解放処理
                                MelveLorLib.KKana_MelveLor.KKana_hordll_memory_free2();
                                break;
                            case CharacterRecognitionTypeEnum.Alphabet_upper:
                                unusedNumber = (byte)0;
                                //初期化
                                MelveLorLib.AN_MelveLor.AN_hordll_init2("YOUR_ALPHABET_LICENSE_KEY");
                                //認識処理
                                iRet1 = MelveLorLib.AN_MelveLor.AN_hordll_1pat_rec2("YOUR_ALPHABET_LICENSE_KEY", imgXp, imgYp, imgNp, unusedNumber, th, threadSPoint, threadEPoint, ref byteData2[(int)bitmapFileHeader.bfOffBits], ref pLogInfo1[0], ref strValue1[0]);
                                //解放処理
                                MelveLorLib.AN_MelveLor.AN_hordll_memory_free2();
                                break;
                            case CharacterRecognitionTypeEnum.Alphabet_lower:
                                unusedNumber = (byte)0;
                                //初期化
                                MelveLorLib.AN_lower_MelveLor.AN_lower_hordll_init2("YOUR_ALPHABET_LOWER_LICENSE_KEY");
                                //認識処理
                                iRet1 = MelveLorLib.AN_lower_MelveLor.AN_lower_hordll_1pat_rec2("YOUR_ALPHABET_LOWER_LICENSE_KEY", imgXp, imgYp, imgNp, unusedNumber, th, threadSPoint, threadEPoint, ref byteData2[(int)bitmapFileHeader.bfOffBits], ref pLogInfo1[0], ref strValue1[0]);
                                //解放処理
                                MelveLorLib.AN_lower_MelveLor.AN_lower_hordll_memory_free2();
                                break;
                            default:
                                throw new NotSupportedException();
                        }
                    }
                    //読み込みに成功したら、ループを抜ける
                    break;
                }
                catch (AccessViolationException)
                {
                    iRet1 = -2;
                    Hordll_memory_free(recognitionType, where);
                }
                catch (SEHException)
                {
                    iRet1 = -2;
                    Hordll_memory_free(recognitionType, where);
                }
            }

            string result;
            int diff;
            //戻り値が0？ 取り出し正常 ？
            if (iRet1 == 0)
            {
                switch (recognitionType)
                {
                    //数字
                    case CharacterRecognitionTypeEnum.Number:
                    //アルファベット
                    case CharacterRecognitionTypeEnum.Alphabet_upper:
                    case CharacterRecognitionTypeEnum.Alphabet_lower:
                        result = "";                //受け取り変数 初期化
                        foreach (byte b in strValue1)   //配列から値を取り出しループ
                        {
                            //0x00 のバイト列 ＝ null値 ＝ 処理終了
                            if (b == 0x00)
                                break;

                            //0x00 以外の値は、結果変数に格納
                            result += Convert.ToChar(b).ToString();
                        }

                        // For the lower-case engine a result of "O" is turned into "o"; no other
                        // letter is changed.
                        if (result == "O" && recognitionType == CharacterRecognitionTypeEnum.Alphabet_lower)
                        {
                            result = "o";
                        }

                        //結果変数 値の正規表現
                        if (!charRecRegex.IsMatch(result))
                        {
                            result = "";        //上記以外
                        }
                        break;
                    //カタカナ
                    case CharacterRecognitionTypeEnum.Katakana:
                        //変換処理呼出(バイナリ→文字列)
                        result = SJIS_To_String(strValue1);
                        break;
                    default:
                        throw new ArgumentException();
                }
                // The first log slot is the score compared with the cutoff below.
                diff = pLogInfo1[0];
            }
            else
            {
                diff = int.MaxValue;
                result = "";       //結果変数に空文字をセット
            }

            // A score over 150 clears the text while keeping the score. For example, 151 gives ""
            // with recDiff 151, and the failure value int.MaxValue also falls on this side.
            if (diff > 150)
                result = "";
            return new CharRecResult
            {
                recognitionType = recognitionType,
                recResult = result,
                recDiff = diff
            };
        }

        /// <summary>
        /// 手書文字認識処理
        /// 画像ファイルをもとに認識を行う
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static string Recognition0(string imageFilePath, int x_pix, int y_pix, int width_pix, int height_pix, out int diff, CharacterRecognitionTypeEnum recognitionType)
        {
            // Unlike Recognition3, the BMP file on disk is passed to the engine as it is, with no
            // binarisation, trimming or rotation here. The region is given to the engine as start
            // and end points.
            BITMAPFILEHEADER bitmapFileHeader;
            BITMAPINFOHEADER BitmapInfoHeader;
            byte[] byteData;
            //ファイルヘッダー情報を取得
            byte[] b4 = new byte[4];
            // The header fields are read in the same order and with the same layout as in
            // getArgsForRecognition3.
            using (FileStream wfs = new FileStream(imageFilePath, FileMode.Open, FileAccess.Read))
            {
                wfs.Read(b4, 0, 2);
                bitmapFileHeader.bfType = BitConverter.ToUInt16(b4, 0);
                wfs.Read(b4, 0, 4);
                bitmapFileHeader.bfSize = BitConverter.ToUInt32(b4, 0);
                wfs.Read(b4, 0, 2);
                bitmapFileHeader.bfReserved1 = BitConverter.ToUInt16(b4, 0);
                wfs.Read(b4, 0, 2);
                bitmapFileHeader.bfReserved2 = BitConverter.ToUInt16(b4, 0);
                wfs.Read(b4, 0, 4);
                bitmapFileHeader.bfOffBits = BitConverter.ToUInt32(b4, 0);
                wfs.Read(b4, 0, 4);
                BitmapInfoHeader.biSize = BitConverter.ToUInt32(b4, 0);
                wfs.Read(b4, 0, 4);
                BitmapInfoHeader.biWidth = BitConverter.ToInt32(b4, 0);
                wfs.Read(b4, 0, 4);
                BitmapInfoHeader.biHeight = BitConverter.ToInt32(b4, 0);
                wfs.Read(b4, 0, 2);
                BitmapInfoHeader.biPlanes = BitConverter.ToUInt16(b4, 0);
                wfs.Read(b4, 0, 2);
                BitmapInfoHeader.biBitCount = BitConverter.ToUInt16(b4, 0);
                wfs.Read(b4, 0, 4);
                BitmapInfoHeader.biCompression = BitConverter.ToUInt32(b4, 0);
                wfs.Read(b4, 0, 4);
                BitmapInfoHeader.biSizeImage = BitConverter.ToUInt32(b4, 0);
                wfs.Read(b4, 0, 4);
                BitmapInfoHeader.biXPelsPerMeter = BitConverter.ToInt32(b4, 0);
                wfs.Read(b4, 0, 4);
                BitmapInfoHeader.biYPelsPerMeter = BitConverter.ToInt32(b4, 0);
                wfs.Read(b4, 0, 4);
                BitmapInfoHeader.biClrUsed = BitConverter.ToUInt32(b4, 0);
                wfs.Read(b4, 0, 4);
                BitmapInfoHeader.biClrImportant = BitConverter.ToUInt32(b4, 0);

                // The buffer is twice the file size. The read stops one byte short of bfSize, so
                // the spare space and that last byte stay 0.
                byteData = new byte[(int)bitmapFileHeader.bfSize * 2];
                wfs.Seek(0, SeekOrigin.Begin);
                wfs.Read(byteData, 0, (int)bitmapFileHeader.bfSize - 1);
                wfs.Close();
            }

            // The size and row length come from the file's own header, so the engine reads the
            // file's pixel format as stored, at any bit depth.
            short imgXp = (short)(BitmapInfoHeader.biWidth);             //イメージの幅
            short imgYp = (short)BitmapInfoHeader.biHeight;             //イメージの高さ
            short imgNp = (short)(((BitmapInfoHeader.biWidth * BitmapInfoHeader.biBitCount) + 31) / 32 * 4); //イメージの1行あたりのバイト数
                                                                                                               //原画像を2値化画像に変換するときのしきい値
            byte th = 0;                                                //変換しない

            // The end point is x + width and y + height, one past the last pixel, unlike
            // Recognition, which ends at size - 1.
            POINT threadSPoint;
            threadSPoint.x = x_pix;
            threadSPoint.y = y_pix;
            POINT threadEPoint;
            threadEPoint.x = x_pix + width_pix;
            threadEPoint.y = y_pix + height_pix;

            //結果格納用
            byte[] strValue1 = new byte[255];
            for (int n = 0; n < strValue1.Length - 1; n++)
            {
                strValue1[n] = 0x41;            // 0x41 で初期化
            }

            uint offBits;

            offBits = bitmapFileHeader.bfOffBits;

            //情報エリア
            int[] pLogInfo1 = new int[3];

            int iRet1;
            try
            {
                switch (recognitionType)
                {
                    case CharacterRecognitionTypeEnum.Number:
                        //初期化
                        MelveLorLib.N_MelveLor.N_hordll_init("YOUR_NUMBER_LICENSE_KEY");
                        // A full collection runs between the engine's init and its recognise call.
                        GC.Collect();
                        //認識処理
                        iRet1 = MelveLorLib.N_MelveLor.N_hordll_1pat_rec("YOUR_NUMBER_LICENSE_KEY", imgXp, imgYp, imgNp, (byte)0, th, threadSPoint, threadEPoint, ref byteData[offBits], ref pLogInfo1[0], ref strValue1[0]);

                        //解放処理
                        MelveLorLib.N_MelveLor.N_hordll_memory_free();
                        break;
                    case CharacterRecognitionTypeEnum.Katakana:
                        byte unusedNumber = 1;
                        //初期化
                        MelveLorLib.KKana_MelveLor.KKana_hordll_init("YOUR_KATAKANA_LICENSE_KEY");
                        GC.Collect();
                        //認識処理
                        iRet1 = MelveLorLib.KKana_MelveLor.KKana_hordll_1pat_rec("YOUR_KATAKANA_LICENSE_KEY", unusedNumber, imgXp, imgYp, imgNp, (byte)0, th, threadSPoint, threadEPoint, ref byteData[offBits], ref pLogInfo1[0], ref strValue1[0]);
                        //解放処理
                        MelveLorLib.KKana_MelveLor.KKana_hordll_memory_free();
                        break;
                    case CharacterRecognitionTypeEnum.Alphabet_upper:
                        //初期化
                        MelveLorLib.AN_MelveLor.AN_hordll_init("YOUR_ALPHABET_LICENSE_KEY");
                        GC.Collect();
                        //認識処理
                        iRet1 = MelveLorLib.AN_MelveLor.AN_hordll_1pat_rec("YOUR_ALPHABET_LICENSE_KEY", imgXp, imgYp, imgNp, (byte)0, th, threadSPoint, threadEPoint, ref byteData[offBits], ref pLogInfo1[0], ref strValue1[0]);
                        //解放処理
                        MelveLorLib.AN_MelveLor.AN_hordll_memory_free();
                        break;
                    case CharacterRecognitionTypeEnum.Alphabet_lower:
                        //初期化
                        MelveLorLib.AN_lower_MelveLor.AN_lower_hordll_init("YOUR_ALPHABET_LOWER_LICENSE_KEY");
                        GC.Collect();
                        //認識処理
                        iRet1 = MelveLorLib.AN_lower_MelveLor.AN_lower_hordll_1pat_rec("YOUR_ALPHABET_LOWER_LICENSE_KEY", imgXp, imgYp, imgNp, (byte)0, th, threadSPoint, threadEPoint, ref byteData[offBits], ref pLogInfo1[0], ref strValue1[0]);
                        //解放処理
                        MelveLorLib.AN_lower_MelveLor.AN_lower_hordll_memory_free();
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            catch (AccessViolationException)
            {
                iRet1 = -2;
            }
            catch (SEHException)
            {
                iRet1 = -2;
            }
            string result;
            //戻り値が0？ 取り出し正常 ？
            if (iRet1 == 0)
            {
                switch (recognitionType)
                {
                    //数字
                    case CharacterRecognitionTypeEnum.Number:
                    //アルファベット
                    case CharacterRecognitionTypeEnum.Alphabet_upper:
                    case CharacterRecognitionTypeEnum.Alphabet_lower:
                        result = "";                //受け取り変数 初期化
                        foreach (byte b in strValue1)   //配列から値を取り出しループ
                        {
                            //0x00 のバイト列 ＝ null値 ＝ 処理終了
                            if (b == 0x00)
                                break;

                            //0x00 以外の値は、結果変数に格納
                            result += Convert.ToChar(b).ToString();
                        }

                        //結果変数 値の正規表現
                        if (!Regex.IsMatch(result, "^[0-9A-Za-z]$"))
                        {
                            result = "";        //上記以外
                        }
                        break;
                    //カタカナ
                    case CharacterRecognitionTypeEnum.Katakana:
                        //変換処理呼出(バイナリ→文字列)
                        result = SJIS_To_String(strValue1);
                        break;
                    default:
                        throw new ArgumentException();
                }
                diff = pLogInfo1[0];
            }
            else
            {
                diff = int.MaxValue;
                result = "";       //結果変数に空文字をセット
            }

            GC.Collect();

            return result;
        }

        /// <summary>
        /// Builds "&lt;dir&gt;\MonoImage2\&lt;name&gt;_&lt;questionName&gt;.bmp" next to the image,
        /// creating the folder only when asked. The same image and question always give the same
        /// path.
        /// </summary>
        public static string GetMonoImageFilePath(string imageFilePath, string questionName, bool createDirectory = false)
        {
            var imageDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(imageFilePath), "MonoImage2");
            if (createDirectory && !System.IO.Directory.Exists(imageDirectoryPath))
            {
                System.IO.Directory.CreateDirectory(imageDirectoryPath);
            }
            return System.IO.Path.Combine(imageDirectoryPath, System.IO.Path.GetFileNameWithoutExtension(imageFilePath) + "_" + questionName + ".bmp");
        }

        /// <summary>
        /// The name is the current local time down to milliseconds, so two calls in the same
        /// millisecond return the same path.
        /// </summary>
        public static string GetRecImageFilePath(string imageFilePath, bool createDirectory = false)
        {
            var imageDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(imageFilePath), "RecPartImage");
            if (createDirectory && !System.IO.Directory.Exists(imageDirectoryPath))
            {
                System.IO.Directory.CreateDirectory(imageDirectoryPath);
            }
            return System.IO.Path.Combine(imageDirectoryPath, DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + DateTime.Now.Millisecond.ToString("000") + ".bmp");
        }

        /// <summary>
        /// Builds "&lt;dir&gt;\RecImage\&lt;name&gt;.jpg" next to the image, so results for one
        /// source file overwrite each other.
        /// </summary>
        public static string GetLinelessImageFilePath(string imageFilePath, bool createDirectory = false)
        {
            var imageDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(imageFilePath), "RecImage");
            if (createDirectory && !System.IO.Directory.Exists(imageDirectoryPath))
            {
                System.IO.Directory.CreateDirectory(imageDirectoryPath);
            }
            return System.IO.Path.Combine(imageDirectoryPath, System.IO.Path.GetFileNameWithoutExtension(imageFilePath) + ".jpg");
        }

        public static Bitmap DeleteLine(byte[] byteArray, string srcImageFilePath, float horizontalResolution, float verticalRezolution, string destMonoImageFilePath = "")
        {
            // byteArray must hold an encoded image such as BMP or JPEG, which OpenCV decodes as
            // 8-bit grayscale.
            var img = OpenCvSharp.Cv2.ImDecode(byteArray, OpenCvSharp.ImreadModes.Grayscale);
            //HoughLines用設定値取得
            double brightness = ConfigControler.GetUserConfigOrApplicationConfigValue("CharacterRecognition_Threshold1", 0.92);
            // The 0-1 brightness threshold is scaled to 0-255. The default 0.92 gives 234.6.
            brightness = 255.0 * brightness;

            double minLineLength_mm = ConfigControler.GetUserConfigOrApplicationConfigValue("HoughLines_minLineLength_mm", 15.0);
            double maxLineGap_mm = ConfigControler.GetUserConfigOrApplicationConfigValue("HoughLines_maxLineGap_mm", 1.0);
            // Both lengths are converted with the horizontal resolution and also applied to
            // vertical segments.
            double minLineLength = ImageControler.ConvertMillimeterToPixel(minLineLength_mm, horizontalResolution);
            double maxLineGap = ImageControler.ConvertMillimeterToPixel(maxLineGap_mm, horizontalResolution);

            double rho = ConfigControler.GetUserConfigOrApplicationConfigValue("HoughLines_rho", 10.0);
            // theta is read in degrees and converted to radians below. The default of 90 lets the
            // Hough search test only two angles.
            double theta = ConfigControler.GetUserConfigOrApplicationConfigValue("HoughLines_theta", 90.0);
            int threshold = ConfigControler.GetUserConfigOrApplicationConfigValue("HoughLines_threshold", 100);
            //しきい値で2値化
            OpenCvSharp.Cv2.Threshold(img, img, brightness, 255, OpenCvSharp.ThresholdTypes.BinaryInv);
            // Segments are found before the background task below changes or disposes img, so the
            // list does not depend on that task.
            var lineSegments = img.HoughLinesP(rho, (Math.PI / 180) * theta, threshold, minLineLength, maxLineGap);
            // Writing the debug image runs in the background and does not delay the return. Any
            // failure is logged the same way as the temp-file cleanup, and img is disposed
            // whatever happens.
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(destMonoImageFilePath))
                        {
                            var destDirectory = System.IO.Path.GetDirectoryName(destMonoImageFilePath);
                            if (!System.IO.Directory.Exists(destDirectory))
                            {
                                System.IO.Directory.CreateDirectory(destDirectory);
                            }
                            // Inverting back gives dark ink on white in the saved file.
                            OpenCvSharp.Cv2.BitwiseNot(img, img);
                            OpenCvSharp.Cv2.ImWrite(destMonoImageFilePath, img);
                        }
                    }
                    catch (Exception ex1)
                    {
                        try
                        {
                            String rootSaveDirectoryPath = null;
                            rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                            if (rootSaveDirectoryPath == null || Directory.Exists(rootSaveDirectoryPath) == false)
                            {
                                rootSaveDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                            }
                            rootSaveDirectoryPath = Path.Combine(rootSaveDirectoryPath, "Log");
                            OutputException.OutputExceptionFile(ex1, rootSaveDirectoryPath, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    finally
                    {
                        img.Dispose();
                    }
                });

            // Each erased segment is painted white with a pen 1 mm wide at the horizontal
            // resolution.
            float lineWidth = (float)ImageControler.ConvertMillimeterToPixel(1, horizontalResolution);
            using (var ms = new MemoryStream())
            {
                //元画像を編集
                using (Bitmap srcImage = new Bitmap(srcImageFilePath))
                {
                    bool isSaved = false;
                    // For the pixel formats listed here the lines are drawn on a new bitmap of the
                    // default format, and the source image is not drawn on; every other format is
                    // drawn on directly.
                    switch ((int)srcImage.PixelFormat)
                    {
                        case 8207:
                        case 196865:
                        case 197634:
                        case 198659:
                            // 新しい32bit画像を作成
                            using (Bitmap newImage = new Bitmap(srcImage.Width, srcImage.Height))
                            {
                                newImage.SetResolution(srcImage.HorizontalResolution, srcImage.VerticalResolution);
                                try
                                {
                                    using (var graphics = Graphics.FromImage(newImage))
                                    {
                                        // DrawImage scales by resolution, so the copy's resolution
                                        // is set to match first.
                                        graphics.DrawImage(srcImage, 0, 0);

                                        foreach (var line in lineSegments)
                                        {
                                            // Only segments classed as near-horizontal or
                                            // near-vertical are erased. Diagonal strokes, which
                                            // are likely to be part of handwriting, are left
                                            // alone.
                                            var direction = GetDirection(line.P1.X, line.P1.Y, line.P2.X, line.P2.Y);
                                            if (direction != DirectionEnum.Horizontal && direction != DirectionEnum.Vertical)
                                                continue;

                                            using (var p = new Pen(Color.White, lineWidth))
                                            {
                                                graphics.DrawLine(p, line.P1.X, line.P1.Y, line.P2.X, line.P2.Y);
                                            }
                                        }
                                        graphics.Dispose();
                                    }
                                }
                                catch
                                {
                                    for (int x = 0; x < newImage.Width; x++)
                                    {
                                        for (int y = 0; y < newImage.Height; y++)
                                        {
                                            newImage.SetPixel(x, y, srcImage.GetPixel(x, y));
                                        }
                                    }
                                    var graphics = Graphics.FromImage(newImage);
                                    foreach (var line in lineSegments)
                                    {
                                        var direction = GetDirection(line.P1.X, line.P1.Y, line.P2.X, line.P2.Y);
                                        if (direction != DirectionEnum.Horizontal && direction != DirectionEnum.Vertical)
                                            continue;

                                        using (var p = new Pen(Color.White, lineWidth))
                                        {
                                            graphics.DrawLine(p, line.P1.X, line.P1.Y, line.P2.X, line.P2.Y);
                                        }
                                    }
                                    graphics.Dispose();
                                }
                                newImage.Save(ms, ImageFormat.Jpeg);
                                isSaved = true;
                            }
                            break;
                        // Here the white lines change srcImage itself, which is then saved to the
                        // stream below.
                        default:
                            using (var graphics = Graphics.FromImage(srcImage))
                            {
                                foreach (var line in lineSegments)
                                {
                                    var direction = GetDirection(line.P1.X, line.P1.Y, line.P2.X, line.P2.Y);
                                    if (direction != DirectionEnum.Horizontal && direction != DirectionEnum.Vertical)
                                        continue;

                                    using (var p = new Pen(Color.White, lineWidth))
                                    {
                                        graphics.DrawLine(p, line.P1.X, line.P1.Y, line.P2.X, line.P2.Y);
                                    }
                                }
                                graphics.Dispose();
                            }
                            break;
                    }
                    // Either way the stream ends up holding one JPEG, so the returned bitmap shows
                    // JPEG artefacts whatever the source format was.
                    if (!isSaved)
                    {
                        srcImage.Save(ms, ImageFormat.Jpeg);
                    }
                    srcImage.Dispose();
                }
                // The bitmap is rebuilt from the stream so it no longer depends on the stream. Its
                // resolution is taken from the decoded JPEG, and the caller owns the returned
                // Bitmap.
                var img2 = Image.FromStream(ms);
                var bitmap = new Bitmap(img2);
                bitmap.SetResolution(img2.HorizontalResolution, img2.VerticalResolution);
                img2.Dispose();
                ms.Dispose();
                return bitmap;
            }
        }

        private static DirectionEnum GetDirection(int x1, int y1, int x2, int y2)
        {
            // Atan2 is given the x difference first, so the angle is measured from the y axis, and
            // its absolute value lies between 0 and π. Below the lower bound and above the upper
            // bound the segment is classed; anything in between is Other. For example,
            // (0,0)-(100,100) gives π/4 ≈ 0.785, which is Other and is not erased.
            var angle = Math.Abs(Math.Atan2(x2 - x1, y2 - y1));
            //横線
            if (angle < 0.0872664625997164788)
            {
                return DirectionEnum.Horizontal;
            }
            //縦線
            if (1.48352986419518022 < angle)
            {
                return DirectionEnum.Vertical;
            }
            else
            {
                return DirectionEnum.Other;
            }
        }

        /// <summary>
        /// Only used inside this class, by GetDirection and its callers. Values start at 1, like
        /// RotateAngleEnum.
        /// </summary>
        private enum DirectionEnum : byte
        {
            Horizontal = 1, Vertical,
            Other,
        }

        /// <summary>
        /// Classifies an answer string by its first comma-separated part, which must be a single
        /// character. value must not be null. For example, "3,5" gives Number and "ab" gives None.
        /// </summary>
        public static CharacterRecognitionTypeEnum GetCharacterRecognitionType(string value)
        {
            if (value.Contains(","))
            {
                value = value.Split(',').First();
            }
            //0～9
            if (Regex.IsMatch(value, "^[0-9０-９]$"))
            {
                return CharacterRecognitionTypeEnum.Number;
            }
            //ア～ン,ｱ～ﾝ
            else if (Regex.IsMatch(value, @"^[アイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワヲンｱｲｳｴｵｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾅﾆﾇﾈﾉﾊﾋﾌﾍﾎﾏﾐﾑﾒﾓﾔﾕﾖﾗﾘﾙﾚﾛﾜｦﾝ]$"))
            {
                return CharacterRecognitionTypeEnum.Katakana;
            }
            //A～Z
            else if (Regex.IsMatch(value, "^[A-ZＡ-Ｚ]$"))
            {
                return CharacterRecognitionTypeEnum.Alphabet_upper;
            }
            //a～z
            else if (Regex.IsMatch(value, "^[a-zａ-ｚ]$"))
            {
                return CharacterRecognitionTypeEnum.Alphabet_lower;
            }
            return CharacterRecognitionTypeEnum.None;
        }

        /// <summary>
        /// recDiff is int.MaxValue when the engine failed. recResult is empty on failure, when the
        /// score is over 150, or when the text is not a single valid character.
        /// </summary>
        public struct CharRecResult
        {
            public CharacterRecognitionTypeEnum recognitionType;
            public string recResult;
            public int recDiff;
        }


        /// <summary>
        /// Frees the engine memory for one type, picking the plain or the 2 entry point by where to
        /// match the call that failed. Access violations and SEHException raised while freeing are
        /// ignored, so cleanup after a crash never throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static void Hordll_memory_free(CharacterRecognitionTypeEnum recognitionType, bool where)
        {
            try
            {
                if (where)
                {
                    switch (recognitionType)
                    {
                        case CharacterRecognitionTypeEnum.Number:
                            N_MelveLor.N_hordll_memory_free();
                            break;
                        case CharacterRecognitionTypeEnum.Katakana:
                            KK_MelveLorLib.KKana_hordll_memory_free();
                            break;
                        case CharacterRecognitionTypeEnum.Alphabet_upper:
                            AN_MelveLorLib.AN_hordll_memory_free();
                            break;
                        case CharacterRecognitionTypeEnum.Alphabet_lower:
                            AN_LOWER_MelveLorLib.AN_lower_hordll_memory_free();
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    switch (recognitionType)
                    {
                        case CharacterRecognitionTypeEnum.Number:
                            N_MelveLor.N_hordll_memory_free2();
                            break;
                        case CharacterRecognitionTypeEnum.Katakana:
                            KK_MelveLorLib.KKana_hordll_memory_free2();
                            break;
                        case CharacterRecognitionTypeEnum.Alphabet_upper:
                            AN_MelveLorLib.AN_hordll_memory_free2();
                            break;
                        case CharacterRecognitionTypeEnum.Alphabet_lower:
                            AN_LOWER_MelveLorLib.AN_lower_hordll_memory_free2();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (AccessViolationException)
            {
            }
            catch (SEHException)
            {
            }
        }
    }
}
