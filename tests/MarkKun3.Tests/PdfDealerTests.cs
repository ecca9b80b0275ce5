/*
 * Writes pictures into PDFs with PdfDealer and PdfCreator, then reads them back to check them:
 * page counts through PdfCreator, rendered page JPEGs through GSConvertToJpgFiles, and embedded
 * images through ConvertToJpgFiles. Each test object gets its own folder under the temp path. The
 * constructor makes it, and Dispose removes it with everything in it, so no test sees another's
 * files. The half-black Sheet picture lets a test tell from pixel brightness where a picture
 * landed on the rendered page.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using PdfDealer;
using Xunit;
using Dealer = PdfDealer.PdfDealer;

namespace MarkKun3.Tests
{
    public class PdfDealerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pdfdealer_" + Guid.NewGuid().ToString("N"));

        public PdfDealerTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        // A picture whose left half is black and right half white.
        private static Bitmap Sheet(int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Black, 0, 0, width / 2, height);
            }
            return bitmap;
        }

        /// <summary>
        /// Writes count copies of the Sheet picture as a count-page A4 PDF in the test folder; name
        /// may contain a subfolder such as "src/b".
        /// </summary>
        private string WriteImages(string name, int count, int width = 300, int height = 200)
        {
            string path = Path.Combine(dir, name + ".pdf");
            new Dealer().OutputImage(Enumerable.Range(0, count).Select(i => (Image)Sheet(width, height)).ToList(), path, Dealer.PageSize.A4);
            return path;
        }

        private static int Pages(string path)
        {
            var creator = new PdfCreator();
            creator.ReadTempFile(path);
            int pages = creator.GetNumberOfPage();
            creator.Dispose();
            return pages;
        }

        [Fact]
        public void OutputImage_PagesRenderBackAsJpegs_WideImageOnLandscapePage()
        {
            string pdf = Path.Combine(dir, "sheets.pdf");
            new Dealer().OutputImage(new Image[] { Sheet(300, 200), Sheet(200, 300) }, pdf, Dealer.PageSize.A4);
            string dest = Directory.CreateDirectory(Path.Combine(dir, "jpg")).FullName;

            // At 72 dpi one PDF point is one pixel, so an A4 page of 595 by 842 points renders at
            // that size, and at 842 by 595 when it is turned for the wide picture.
            var jpgs = PdfConverter.GSConvertToJpgFiles(pdf, dest, 72);

            Assert.True(File.Exists(pdf));
            // Rendered page files carry a five-digit number; images extracted in the next test
            // carry six.
            Assert.Equal(new[] { "sheets_00001.jpg", "sheets_00002.jpg" }, jpgs.Select(Path.GetFileName));
            using (var landscape = new Bitmap(jpgs[0]))
            using (var portrait = new Bitmap(jpgs[1]))
            {
                Assert.Equal(new Size(842, 595), landscape.Size);
                Assert.Equal(new Size(595, 842), portrait.Size);
                // The picture fills the page: left quarter black, right quarter white.
                Assert.True(landscape.GetPixel(200, 300).GetBrightness() < 0.2f);
                Assert.True(landscape.GetPixel(640, 300).GetBrightness() > 0.8f);
            }
        }

        [Fact]
        public void ConvertToJpgFiles_ExtractsEachEmbeddedImageAtItsPixelSize()
        {
            string pdf = Path.Combine(dir, "scan.pdf");
            new Dealer().OutputImage(new Image[] { Sheet(300, 200), Sheet(120, 160) }, pdf, Dealer.PageSize.B4);

            // No resolution is passed: each embedded image comes out at its stored pixel size,
            // 300x200 and 120x160, whatever the B4 page size.
            var jpgs = PdfConverter.ConvertToJpgFiles(pdf, dir);

            Assert.Equal(new[] { "scan_000001.jpg", "scan_000002.jpg" }, jpgs.Select(Path.GetFileName));
            using (var first = new Bitmap(jpgs[0]))
            using (var second = new Bitmap(jpgs[1]))
            {
                Assert.Equal(new Size(300, 200), first.Size);
                Assert.Equal(new Size(120, 160), second.Size);
                // x 30 lies in the black left half, which covers x 0 to 149 of the 300-pixel-wide
                // picture.
                Assert.True(first.GetPixel(30, 100).GetBrightness() < 0.2f);
            }
        }

        [Fact]
        public void PdfCreator_ImageAndBarcodeDrawnOnPage_ImageReadBack()
        {
            string jpg = Path.Combine(dir, "logo.jpg");
            using (var logo = Sheet(80, 40)) { logo.Save(jpg, System.Drawing.Imaging.ImageFormat.Jpeg); }
            string pdf = Path.Combine(dir, "report.pdf");
            var creator = new PdfCreator();
            creator.OpenDocument(pdf, "B5横", 10, 10, 10, 10);
            creator.NewCreate();
            creator.SetImage(jpg, 40, 20, 10, 10);
            creator.SetCode39("12345", 1f, 10f, 10, 40);
            creator.SetQuadrangle(5, 5, 100, 150);
            creator.Dispose();

            // The file is read only after Dispose, so the document has been closed before its
            // pages are counted.
            Assert.Equal(1, Pages(pdf));
            var images = PdfConverter.ConvertToJpgFiles(pdf, dir);
            // The barcode and the rectangle add no embedded image, so exactly one JPEG comes out,
            // at the logo's 80x40 pixels.
            using (var image = new Bitmap(Assert.Single(images))) { Assert.Equal(new Size(80, 40), image.Size); }
        }

        // Files of 3 and 2 pages in last-write order, and a 1-page filler.
        [Theory]
        [InlineData("merge", 5)]
        [InlineData("oneSides", 5)]
        [InlineData("bothSides", 6)]     // 3 + filler + 2: the next file starts on a front side
        [InlineData("forDetails", 7)]    // a filler after the first page of each file
        public void Merge_PageCountsFollowTheFillerRules(string how, int expected)
        {
            // src has to exist before WriteImages puts two files there. The filler stays outside
            // it, and the oneSides count of 3 + 2 = 5 shows it is not merged as a source.
            string src = Directory.CreateDirectory(Path.Combine(dir, "src")).FullName;
            string a = WriteImages("src/b", 3), b = WriteImages("src/a", 2), filler = WriteImages("blank", 1);
            // The file named b is made older than a, so last-write order puts the 3-page file
            // first; in name order, bothSides would merge 2 + 3 pages with no filler and give 5,
            // not 6.
            File.SetLastWriteTime(a, DateTime.Now.AddMinutes(-2));
            File.SetLastWriteTime(b, DateTime.Now.AddMinutes(-1));
            string output = Path.Combine(dir, "merged.pdf");
            var dealer = new Dealer();

            switch (how)
            {
                case "merge": dealer.Merge(output, new[] { a, b }, new System.Collections.Generic.Dictionary<string, string> { { a, "A" } }); break;
                case "oneSides": dealer.Merge_Report_oneSides(src, output, filler); break;
                case "bothSides": dealer.Merge_Report_bothSides(src, output, filler); break;
                case "forDetails": dealer.Merge_Report_bothSides_forDetails(src, output, filler); break;
            }

            Assert.Equal(expected, Pages(output));
        }
    }
}
