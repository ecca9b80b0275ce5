/*
 * Builds a one-student scanned dataset and a sheet definition, then writes a sheet picture and a
 * frame-sized ink picture into a temporary folder. It renders that student's scoring-result PDF,
 * checks pixels of the page image at millimetre positions, and merges the PDF to check its
 * bookmark. The helpers build typed tables and bitmaps and find the page image inside nested form
 * XObjects. Each test instance owns its own folder and deletes it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using Definition;
using DigitalScoring;
using iTextSharp.text.pdf;
using Xunit;

namespace MarkKun3.Tests
{
    public class DigiRakuIFTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "digirakuif_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// An IOException during deletion is ignored, so a file still held open does not fail the
        /// run.
        /// </summary>
        public void Dispose() { try { Directory.Delete(dir, true); } catch (IOException) { } }

        // The test's scanned data, filled in memory as the program loads it from its data file.
        class Scanned : ScannedDataEntityUseDataUnit
        {
            /// <summary>
            /// Assigns the inherited scannedDataSet field, so the entity reads from the given
            /// DataSet.
            /// </summary>
            public Scanned(DataSet ds) { scannedDataSet = ds; }
        }

        /// <summary>
        /// Each column spec is a name with a type suffix: "$" means string, "#" means double, and
        /// no suffix means long. For example, "X# Y#" gives two double columns X and Y. Rows fill
        /// the columns in order.
        /// </summary>
        static DataTable T(string name, string columns, params object[][] rows)
        {
            var t = new DataTable(name);
            foreach (var c in columns.Split(' '))
                t.Columns.Add(c.TrimEnd('$', '#'), c.EndsWith("$") ? typeof(string) : c.EndsWith("#") ? typeof(double) : typeof(long));
            foreach (var r in rows) t.Rows.Add(r);
            return t;
        }

        /// <summary>
        /// At 100 dpi, 1 mm is 100 / 25.4 ≈ 3.94 px; draw runs after the clear.
        /// </summary>
        static Bitmap Picture(int width, int height, Color color, Action<Graphics> draw = null)
        {
            var bmp = new Bitmap(width, height);
            bmp.SetResolution(100, 100);
            using (var g = Graphics.FromImage(bmp)) { g.Clear(color); draw?.Invoke(g); }
            return bmp;
        }

        // The first picture drawn on a page (the merged pages hold each page's content as a form).
        static PrStream FindImage(PdfDictionary resources)
        {
            // Searches the XObjects depth first and returns the first Image, looking into each
            // form's own resources. It returns null when there are no resources.
            var xobjects = resources?.GetAsDict(PdfName.Xobject);
            foreach (var key in xobjects?.Keys ?? Enumerable.Empty<PdfName>())
            {
                var s = (PrStream)PdfReader.GetPdfObject(xobjects.Get(key));
                var found = PdfName.Image.Equals(s.Get(PdfName.Subtype)) ? s : FindImage(s.GetAsDict(PdfName.Resources));
                if (found != null) return found;
            }
            return null;
        }

        // The scoring-result PDF of one student, as the report output makes it, then merged with its bookmark.
        [Fact]
        public void ScoringResultPdf_InkOnItsFrame_BlackAndWhiteSheet_ScoreFrame_Bookmark()
        {
            // An 80 x 60 mm sheet at 100 dpi: a light grey band and a dark grey band; Q1's frame at (10, 30) mm, 20 x 10 mm.
            string image = Directory.CreateDirectory(Path.Combine(dir, "save", "Image")).FullName;
            // 80 mm and 60 mm at 100 dpi give 315 × 236 px. The bands cover y 200–235 (about 51–60
            // mm), light grey at x 0–156 and dark grey at x 158–314.
            using (var sheet = Picture(315, 236, Color.White, g =>
            {
                g.FillRectangle(new SolidBrush(Color.FromArgb(200, 200, 200)), 0, 200, 157, 36);
                g.FillRectangle(new SolidBrush(Color.FromArgb(60, 60, 60)), 158, 200, 157, 36);
            })) sheet.Save(Path.Combine(image, "s1.png"), ImageFormat.Png);
            // The merged result's ink for Q1, cut to the frame.
            using (var ink = Picture(79, 39, Color.Blue)) ink.Save(Path.Combine(image, "s1_-9999999_Q1.png"), ImageFormat.Png);

            var ds = new DataSet();
            ds.Tables.Add(T("ImageFile", "imageFileOrderNumber sheetOrderNumber scannedDataPageID pageNumber fileName$", new object[] { 1, 1, 1, 1, "s1.png" }));
            ds.Tables.Add(T("ScannedDataPage", "scannedDataPageID sheetType$ identifierValue$", new object[] { 1, "T1", "P1" }));
            ds.Tables.Add(T("Groups", "groupID displayName$ scannedDataPageID orderNumber", new object[] { 1, "Q1", 1, 1 }));
            ds.Tables.Add(T("MarkCategory", "groupID markCategoryID", new object[] { 1, 1 }));
            ds.Tables.Add(T("ImageAdjustPoint", "imageFileOrderNumber X# Y#"));
            // The constructor is not public, so it is called by reflection with the sheet-type
            // array and an empty string.
            var sheetInfo = (SheetInfoEntity)Activator.CreateInstance(typeof(SheetInfoEntity), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { new[] { "T1" }, "" }, null);
            sheetInfo.ChargeSheet(T("Sheet", "ID type$", new object[] { 1, "T1" }));
            sheetInfo.ChargeSheetPage(T("SheetPage", "ID identifier$ SheetID width# height#", new object[] { 1, "P1", 1, 80.0, 60.0 }));
            sheetInfo.ChargeMapMarkCategoryPart(T("Map_MarkCategory_Part", "markCategoryId partId", new object[] { 1, 1 }));
            // Part 1 is Q1's frame: 20 × 10 mm at (10, 30) mm on the 80 × 60 mm page.
            sheetInfo.ChargePart(T("Part", "ID X# Y# width# height# angle", new object[] { 1, 10.0, 30.0, 20.0, 10.0, 0 }));

            var display = T("Display", "sheetOrderNumber 氏名$ 得点", new object[] { 1, "山田", 8 });
            string outDir = Path.Combine(dir, "out");
            // Only the display row changes between calls; the file name comes back through name.
            string Pdf(DataRow row, out string name) => ScoringResultPdfCreatorIF.OutputScoringResultPDF_oneFile(sheetInfo, "", "", 1, "T1", Path.Combine(dir, "save"), row, outDir,
                new Scanned(ds), new SheetSaveDirectoryPathCreatorForScoring(), out name, false, true, true, false, null, false, false);
            string pdf = Pdf(display.Rows[0], out string shiori);

            Assert.Equal("山田", shiori);
            // A name-list row with no answer sheet gives no file.
            Assert.Null(Pdf(display.Rows.Add(DBNull.Value, "欠席", DBNull.Value), out _));
            Assert.Empty(ScoringResultPdfCreatorIF.GetNonstopExceptionList());
            var reader = new PdfReader(pdf);
            var stream = FindImage(reader.GetPageN(1).GetAsDict(PdfName.Resources));
            // The page's picture, as the PDF holds it (DCT-coded, or flate-coded RGB samples).
            int w = stream.GetAsNumber(PdfName.Width).IntValue, h = stream.GetAsNumber(PdfName.Height).IntValue;
            Func<int, int, Color> pixel;
            // The sample bytes are read according to the stream's filter.
            if (PdfName.Dctdecode.Equals(stream.Get(PdfName.Filter)))
            {
                var bmp = new Bitmap(new MemoryStream(PdfReader.GetStreamBytesRaw(stream)));
                pixel = bmp.GetPixel;
            }
            else
            {
                byte[] rgb = PdfReader.GetStreamBytes(stream);
                // Three bytes per pixel with no row padding, so the pixel at (x, y) starts at (y·w
                // + x)·3.
                pixel = (x, y) => Color.FromArgb(rgb[(y * w + x) * 3], rgb[(y * w + x) * 3 + 1], rgb[(y * w + x) * 3 + 2]);
            }
            // Converts millimetres to pixels with truncation. For example, (20, 35) mm gives (78,
            // 137) px, which lies inside Q1's frame at x 39–118 and y 118–157.
            Color Px(double xmm, double ymm) => pixel((int)(xmm * 100 / 25.4), (int)(ymm * 100 / 25.4));
            Assert.Equal(new Size(315, 236), new Size(w, h));
            Assert.True(Px(20, 35).B > 200 && Px(20, 35).R < 80);    // ink inside Q1's frame
            Assert.True(Px(5, 35).R > 220 && Px(5, 35).B > 220);     // sheet beside it untouched
            // (20, 56) mm is (78, 220) px, in the light band, and (60, 56) mm is (236, 220) px, in
            // the dark band.
            Assert.True(Px(20, 56).G > 220);                         // light grey went white
            Assert.True(Px(60, 56).G < 40);                          // dark grey went black
            // Scans 300 px leftward from the right edge on row 40, about 10 mm down, for a reddish
            // pixel.
            Assert.Contains(Enumerable.Range(0, 300).Select(x => pixel(314 - x, 40)), c => c.R > 120 && c.G < 80); // red score frame, top right
            reader.Close();

            string merged = Path.Combine(dir, "all.pdf");
            // The dictionary maps each PDF path to its bookmark title, here the student's name.
            ScoringResultPdfCreatorIF.MargePDF(merged, new[] { pdf }, new Dictionary<string, string> { { pdf, shiori } });
            var mergedReader = new PdfReader(merged);
            Assert.Equal("山田", SimpleBookmark.GetBookmark(mergedReader).Single()["Title"]);
            mergedReader.Close();
        }
    }
}
