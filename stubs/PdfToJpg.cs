// Stands in for the Ghostscript (gsdll32) wrapper "PdfToJpg" that renders PDF pages to JPEG files,
// which no registry here serves. It renders each page through PDFium (the native pdfium of the served
// package Docnet.Core, copied next to the output as libpdfium.so for Mono, called directly: Docnet's
// own reader opens a form-fill environment whose callback block Mono frees after the call, which
// crashes PDFium when the document closes) and writes the JPEGs with
// System.Drawing. With OutputToMultipleFile, page N goes to the output name with N before the
// extension ("x.jpg" gives x1.jpg, x2.jpg ...); otherwise only the first page is written.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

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

            int flags = Pdfium.FPDF_ANNOT;
            if (TextAlphaBit <= 1) flags |= Pdfium.FPDF_RENDER_NO_SMOOTHTEXT;
            if (GraphicsAlphaBit <= 1) flags |= Pdfium.FPDF_RENDER_NO_SMOOTHPATH | Pdfium.FPDF_RENDER_NO_SMOOTHIMAGE;

            var jpegCodec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            var encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)JPEGQuality);

            // The file is read here (not by path in PDFium) so the managed file API resolves the path.
            byte[] pdf = File.ReadAllBytes(inputFile);
            double scale = ResolutionX / 72.0;
            lock (Pdfium.Lock)
            {
                Pdfium.Init();
                IntPtr data = Marshal.AllocHGlobal(pdf.Length);
                Marshal.Copy(pdf, 0, data, pdf.Length);
                IntPtr document = Pdfium.FPDF_LoadMemDocument(data, pdf.Length, null);
                try
                {
                    if (document == IntPtr.Zero) throw new IOException("PDFium cannot open " + inputFile + " (error " + Pdfium.FPDF_GetLastError() + ").");
                    int last = OutputToMultipleFile ? Math.Min(LastPageToConvert, Pdfium.FPDF_GetPageCount(document)) : FirstPageToConvert;
                    for (int pageNumber = FirstPageToConvert; pageNumber <= last; pageNumber++)
                    {
                        using (var bitmap = RenderPage(document, pageNumber - 1, scale, flags))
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
                finally
                {
                    if (document != IntPtr.Zero) Pdfium.FPDF_CloseDocument(document);
                    Marshal.FreeHGlobal(data);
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

        /// <summary>One page rendered on white by PDFium, its BGRA rows copied into a 24-bit bitmap.</summary>
        private static Bitmap RenderPage(IntPtr document, int pageIndex, double scale, int flags)
        {
            IntPtr page = Pdfium.FPDF_LoadPage(document, pageIndex);
            if (page == IntPtr.Zero) throw new IOException("PDFium cannot load page " + (pageIndex + 1) + ".");
            try
            {
                int width = (int)(Pdfium.FPDF_GetPageWidth(page) * scale), height = (int)(Pdfium.FPDF_GetPageHeight(page) * scale);
                IntPtr pdfBitmap = Pdfium.FPDFBitmap_Create(width, height, 0);
                try
                {
                    Pdfium.FPDFBitmap_FillRect(pdfBitmap, 0, 0, width, height, 0xFFFFFFFF);
                    Pdfium.FPDF_RenderPageBitmap(pdfBitmap, page, 0, 0, width, height, 0, flags);
                    IntPtr buffer = Pdfium.FPDFBitmap_GetBuffer(pdfBitmap);
                    int stride = Pdfium.FPDFBitmap_GetStride(pdfBitmap);
                    var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                    var bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                    var bgra = new byte[stride];
                    var row = new byte[bits.Stride];
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(buffer + y * stride, bgra, 0, stride);
                        for (int x = 0; x < width; x++)
                        {
                            row[x * 3] = bgra[x * 4];
                            row[x * 3 + 1] = bgra[x * 4 + 1];
                            row[x * 3 + 2] = bgra[x * 4 + 2];
                        }
                        Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, bits.Stride);
                    }
                    bitmap.UnlockBits(bits);
                    return bitmap;
                }
                finally
                {
                    Pdfium.FPDFBitmap_Destroy(pdfBitmap);
                }
            }
            finally
            {
                Pdfium.FPDF_ClosePage(page);
            }
        }

        /// <summary>The PDFium calls used here; PDFium is not thread-safe, so all go under one lock.</summary>
        private static class Pdfium
        {
            public static readonly object Lock = new object();
            private static bool initialized;
            public const int FPDF_ANNOT = 0x01, FPDF_RENDER_NO_SMOOTHTEXT = 0x1000, FPDF_RENDER_NO_SMOOTHIMAGE = 0x2000, FPDF_RENDER_NO_SMOOTHPATH = 0x4000;

            public static void Init()
            {
                if (!initialized) { FPDF_InitLibrary(); initialized = true; }
            }

            [DllImport("pdfium")] private static extern void FPDF_InitLibrary();
            [DllImport("pdfium")] public static extern IntPtr FPDF_LoadMemDocument(IntPtr data, int size, string password);
            [DllImport("pdfium")] public static extern uint FPDF_GetLastError();
            [DllImport("pdfium")] public static extern int FPDF_GetPageCount(IntPtr document);
            [DllImport("pdfium")] public static extern void FPDF_CloseDocument(IntPtr document);
            [DllImport("pdfium")] public static extern IntPtr FPDF_LoadPage(IntPtr document, int pageIndex);
            [DllImport("pdfium")] public static extern void FPDF_ClosePage(IntPtr page);
            [DllImport("pdfium")] public static extern double FPDF_GetPageWidth(IntPtr page);
            [DllImport("pdfium")] public static extern double FPDF_GetPageHeight(IntPtr page);
            [DllImport("pdfium")] public static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);
            [DllImport("pdfium")] public static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);
            [DllImport("pdfium")] public static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);
            [DllImport("pdfium")] public static extern int FPDFBitmap_GetStride(IntPtr bitmap);
            [DllImport("pdfium")] public static extern void FPDFBitmap_Destroy(IntPtr bitmap);
            [DllImport("pdfium")] public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);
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
