// Stands in for the Ghostscript (gsdll32) wrapper "PdfToJpg" that renders PDF pages to JPEG files,
// which no registry here serves. It renders each page through PDFium (served package Docnet.Core,
// native pdfium copied next to the output as libpdfium.so for Mono) and writes the JPEGs with
// System.Drawing. With OutputToMultipleFile, page N goes to the output name with N before the
// extension ("x.jpg" gives x1.jpg, x2.jpg ...); otherwise only the first page is written.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Converters;
using Docnet.Core.Models;

namespace PdfDealer
{
    public class PdfToJpg
    {
        /// <summary>Text anti-aliasing bits (1, 2 or 4); 1 renders text without anti-aliasing.</summary>
        public int TextAlphaBit { get; set; } = 4;
        /// <summary>Graphics anti-aliasing bits (1, 2 or 4); 1 renders paths and images without it.</summary>
        public int GraphicsAlphaBit { get; set; } = 4;
        public bool OutputToMultipleFile { get; set; }
        public int FirstPageToConvert { get; set; } = 1;
        public int LastPageToConvert { get; set; } = 1;
        /// <summary>Pages are rendered at their own size, so fitting to the page changes nothing.</summary>
        public bool FitPage { get; set; }
        public int ResolutionX { get; set; } = 72;
        public int ResolutionY { get; set; } = 72;
        public int JPEGQuality { get; set; } = 75;
        public string OutputFormat { get; set; } = "jpeg";

        public bool Convert(string inputFile, string outputFile)
        {
            if (!string.Equals(OutputFormat, "jpeg", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Output format " + OutputFormat + " is not supported.");
            }

            var flags = RenderFlags.RenderAnnotations;
            if (TextAlphaBit <= 1) flags |= RenderFlags.DisableTextAntialiasing;
            if (GraphicsAlphaBit <= 1) flags |= RenderFlags.DisablePathAntialiasing | RenderFlags.DisableImageAntialiasing;

            var jpegCodec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            var encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)JPEGQuality);

            // The file is read here (not by path in PDFium) so the managed file API resolves the path.
            using (var docReader = DocLib.Instance.GetDocReader(File.ReadAllBytes(inputFile), new PageDimensions(ResolutionX / 72.0)))
            {
                int last = OutputToMultipleFile ? Math.Min(LastPageToConvert, docReader.GetPageCount()) : FirstPageToConvert;
                for (int pageNumber = FirstPageToConvert; pageNumber <= last; pageNumber++)
                {
                    using (var pageReader = docReader.GetPageReader(pageNumber - 1))
                    using (var bitmap = ToBitmap(pageReader.GetImage(new NaiveTransparencyRemover(255, 255, 255), flags), pageReader.GetPageWidth(), pageReader.GetPageHeight()))
                    using (var scaled = ScaleHeight(bitmap))
                    {
                        scaled.SetResolution(ResolutionX, ResolutionY);
                        string extension = Path.GetExtension(outputFile);
                        string path = OutputToMultipleFile
                            ? outputFile.Substring(0, outputFile.Length - extension.Length) + pageNumber + extension
                            : outputFile;
                        var jpeg = new MemoryStream();
                        scaled.Save(jpeg, jpegCodec, encoderParams);
                        File.WriteAllBytes(path, SetJfifDensity(jpeg.ToArray(), ResolutionX, ResolutionY));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the resolution into the JFIF header as dots per inch (libgdiplus leaves it out),
        /// so readers of the JPEG see the resolution it was rendered at.
        /// </summary>
        private static byte[] SetJfifDensity(byte[] jpeg, int dpiX, int dpiY)
        {
            if (jpeg.Length > 17 && jpeg[2] == 0xFF && jpeg[3] == 0xE0 &&
                jpeg[6] == 'J' && jpeg[7] == 'F' && jpeg[8] == 'I' && jpeg[9] == 'F' && jpeg[10] == 0)
            {
                jpeg[13] = 1;
                jpeg[14] = (byte)(dpiX >> 8); jpeg[15] = (byte)dpiX;
                jpeg[16] = (byte)(dpiY >> 8); jpeg[17] = (byte)dpiY;
            }
            return jpeg;
        }

        /// <summary>BGRA rows from PDFium into a 24-bit bitmap.</summary>
        private static Bitmap ToBitmap(byte[] bgra, int width, int height)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            var row = new byte[bits.Stride];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int src = (y * width + x) * 4;
                    row[x * 3] = bgra[src];
                    row[x * 3 + 1] = bgra[src + 1];
                    row[x * 3 + 2] = bgra[src + 2];
                }
                Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, bits.Stride);
            }
            bitmap.UnlockBits(bits);
            return bitmap;
        }

        /// <summary>Pages are rendered at ResolutionX; a different ResolutionY stretches the height.</summary>
        private Bitmap ScaleHeight(Bitmap bitmap)
        {
            int height = (int)Math.Round(bitmap.Height * (double)ResolutionY / ResolutionX);
            if (height == bitmap.Height) return bitmap;
            var scaled = new Bitmap(bitmap.Width, height, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(scaled))
            {
                g.DrawImage(bitmap, 0, 0, bitmap.Width, height);
            }
            return scaled;
        }
    }
}
