using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Core
{
    /// <summary>
    /// ImageControlerのうち、WPFの画像(BitmapSource)を返すものです。
    /// 矩形(Rect)はすべて帳票上のmm単位で、画像の解像度でピクセルに直して使います。
    /// 返す画像は指定のdpiに合わせて画素数を変えてあるので、WPF上の大きさは実寸どおりになります。
    /// </summary>
    public static partial class ImageControler
    {
        /// <summary>
        /// ファイルをロックせずに読み込んだ画像を返します(読み込み後はファイルを閉じ、凍結済みの画像を返します)。
        /// </summary>
        public static BitmapSource GetImageSouceNotLock(string filePath)
        {
            byte[] bytes = File.ReadAllBytes(filePath);
            var bitmapImage = new BitmapImage();
            using (var ms = new MemoryStream(bytes))
            {
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();
            }
            bitmapImage.Freeze();
            return bitmapImage;
        }

        /// <summary>System.DrawingのBitmapをWPFの画像にします(解像度は元のまま)。</summary>
        public static BitmapSource BitmapToBitmapSource(Bitmap bitmap)
        {
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }

        /// <summary>
        /// 画像全体を、EXIFの向きを直し、角度だけ右回りに回転して、指定dpiの画像にして返します。
        /// </summary>
        public static BitmapSource GetImageSouce(string filePath, double dpiX, double dpiY, double angle = 0)
        {
            using (var bitmap = LoadBitmapNotLock(filePath))
            {
                ApplyOrientation(bitmap);
                using (var rotated = Rotate(bitmap, angle))
                {
                    return ToBitmapSource(rotated, dpiX, dpiY);
                }
            }
        }

        /// <summary>
        /// 画像からrect_mmの領域を切り出して返します。hiddenRects_mm(受験者情報の欄)は塗りつぶし、
        /// isLight(薄い画像)なら濃くします。
        /// </summary>
        public static BitmapSource GetImageSouce(string filePath, Rect rect_mm, double dpiX, double dpiY, bool isLight, List<Rect> hiddenRects_mm = null)
        {
            using (var bitmap = LoadBitmapNotLock(filePath))
            {
                if (hiddenRects_mm != null)
                {
                    FillRects(bitmap, ToRectangleF(hiddenRects_mm));
                }
                using (var cropped = Crop(bitmap, ToRectangleF(rect_mm)))
                {
                    if (isLight)
                    {
                        Darken(cropped);
                    }
                    return ToBitmapSource(cropped, dpiX, dpiY);
                }
            }
        }

        /// <summary>
        /// シート全体の画像を返します。th(0より大きければ)で2値化し、モノクロ化画像を使うならrect_mmの位置に重ね、
        /// 秘密領域と受験者情報の欄を塗りつぶします。
        /// </summary>
        public static BitmapSource GetImageSouce2(string filePath, Rect rect_mm, double dpiX, double dpiY, byte th, IEnumerable<Rect> secretAreaRectList_mm,
            bool isUsedMonoImage, bool isLight, string monoImageFilePath, List<Rect> hiddenRects_mm)
        {
            using (var bitmap = LoadBitmapNotLock(filePath))
            {
                if (th > 0)
                {
                    Binarize(bitmap, th);
                }
                else if (isLight && !isUsedMonoImage)
                {
                    Darken(bitmap);
                }
                if (isUsedMonoImage && !string.IsNullOrEmpty(monoImageFilePath) && File.Exists(monoImageFilePath))
                {
                    using (var mono = LoadBitmapNotLock(monoImageFilePath))
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        g.DrawImage(mono, ToPixelRect(ToRectangleF(rect_mm), bitmap.HorizontalResolution, bitmap.VerticalResolution));
                    }
                }
                if (secretAreaRectList_mm != null)
                {
                    FillRects(bitmap, ToRectangleF(secretAreaRectList_mm));
                }
                if (hiddenRects_mm != null)
                {
                    FillRects(bitmap, ToRectangleF(hiddenRects_mm));
                }
                return ToBitmapSource(bitmap, dpiX, dpiY);
            }
        }

        /// <summary>
        /// rect_mmの領域の筆跡を赤、それ以外を透明にした画像を、角度だけ右回りに回転して返します。
        /// </summary>
        public static BitmapSource GetImageSouce_Red(string filePath, Rect rect_mm, double dpiX, double dpiY, double angle)
        {
            return GetImageSouce_Red_ForHandWrite(filePath, rect_mm, dpiX, dpiY, angle, 1.0, 1.0);
        }

        /// <summary>GetImageSouce_Redの画像を、さらに横scaleHorizontal倍・縦scaleVertical倍にして返します。</summary>
        public static BitmapSource GetImageSouce_Red_ForHandWrite(string filePath, Rect rect_mm, double dpiX, double dpiY, double angle, double scaleHorizontal, double scaleVertical)
        {
            using (var bitmap = LoadBitmapNotLock(filePath))
            using (var cropped = Crop(bitmap, ToRectangleF(rect_mm)))
            {
                ToRedStroke(cropped);
                using (var rotated = Rotate(cropped, angle))
                {
                    return ToBitmapSource(rotated, dpiX, dpiY, scaleHorizontal, scaleVertical);
                }
            }
        }

        /// <summary>
        /// 枠なし帳票の一覧表示用の画像です。rect_mmが空(幅か高さが0)なら画像全体、そうでなければその領域を、
        /// 角度だけ右回りに回転し、横scaleX倍・縦scaleY倍にして返します。
        /// </summary>
        public static BitmapSource GetImageSouce_FreamLessSheetView(string filePath, Rect rect_mm, double dpiX, double dpiY, double angle, double scaleX, double scaleY)
        {
            using (var bitmap = LoadBitmapNotLock(filePath))
            {
                Bitmap area = (rect_mm.IsEmpty || rect_mm.Width <= 0 || rect_mm.Height <= 0) ? new Bitmap(bitmap) : Crop(bitmap, ToRectangleF(rect_mm));
                area.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
                using (area)
                using (var rotated = Rotate(area, angle))
                {
                    return ToBitmapSource(rotated, dpiX, dpiY, scaleX, scaleY);
                }
            }
        }

        /// <summary>回転を変えたときの番号・氏名欄の切り出し画像です(GetImageSouce_FreamLessSheetViewと同じ)。</summary>
        public static BitmapSource GetImageSouce_FreamLessSheetView_RotationChange(string filePath, Rect rect_mm, double dpiX, double dpiY, double angle, double scaleX = 1, double scaleY = 1)
        {
            return GetImageSouce_FreamLessSheetView(filePath, rect_mm, dpiX, dpiY, angle, scaleX, scaleY);
        }

        /// <summary>
        /// 画像の画素数を「元の画素数 × dpi / 元の解像度 × 倍率」にし、解像度をdpiにしてWPFの画像にします。
        /// WPF上の大きさは実寸の倍率倍になり、dpiは画素の細かさだけを決めます。
        /// </summary>
        private static BitmapSource ToBitmapSource(Bitmap bitmap, double dpiX, double dpiY, double scaleX = 1.0, double scaleY = 1.0)
        {
            int width = (int)Math.Round(bitmap.Width * dpiX / bitmap.HorizontalResolution * scaleX);
            int height = (int)Math.Round(bitmap.Height * dpiY / bitmap.VerticalResolution * scaleY);
            using (var resized = Resize(bitmap, width, height))
            {
                resized.SetResolution((float)dpiX, (float)dpiY);
                return BitmapToBitmapSource(resized);
            }
        }

        private static RectangleF ToRectangleF(Rect rect)
        {
            return new RectangleF((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
        }

        private static List<RectangleF> ToRectangleF(IEnumerable<Rect> rects)
        {
            var list = new List<RectangleF>();
            foreach (var rect in rects)
            {
                list.Add(ToRectangleF(rect));
            }
            return list;
        }
    }
}
