/*
 * Tests the reading side of the program. The first test draws a sheet in memory: filled and empty
 * ovals and a CODE39 bar code. It then builds the sheet layout and the scanned-data tables as
 * in-memory DataTables, runs SheetPageReader on the drawn image, and checks the cells it writes.
 * The second test traces one rectangle through a four-point LocationAdjuster on a skewed, shifted
 * sheet. The third checks the Twain wrapper's results when no source manager can be opened. The
 * helpers T and Px build typed tables and turn millimetres into pixels at 200 dpi.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CommonReaderBL;
using Core;
using Definition;
using Xunit;
using static Definition.Enums;

namespace MarkKun3.Tests
{
    public class ReaderTests
    {
        // Mono's Windows Forms reads the desktop's colours through GTK 2 unless the session is
        // KDE; OpenCV (loaded by other tests) brings GTK 3, and the two cannot share a process.
        static ReaderTests() { Environment.SetEnvironmentVariable("DESKTOP_SESSION", "KDE"); }

        // The program loads these tables from its scanned-data file; here they are filled in memory.
        class Scanned : ScannedDataEntity
        {
            /// <summary>
            /// Fills the fields the base class's members work on straight from ds, then builds the
            /// cell dictionaries from ds's tables.
            /// </summary>
            public Scanned(DataSet ds)
            {
                scannedDataSet = ds;
                unitValueColle = new UnitValueCollection();
                maxIdNumbers = new Dictionary<string, int> { { "OptionValue", 0 } };
                CreateScannedDataCellDictionaryAndOriginalCellValueDictionary(ds);
            }
        }

        /// <summary>
        /// Each column spec ends in '$' for string, '#' for double or nothing for long, and the
        /// suffix is trimmed from the name: "x# name$ ID" gives double x, string name and long ID.
        /// Rows must follow the column order. With a null ds the table is only returned.
        /// </summary>
        static DataTable T(DataSet ds, string name, string columns, params object[][] rows)
        {
            var t = new DataTable(name);
            foreach (var c in columns.Split(' '))
                t.Columns.Add(c.TrimEnd('$', '#'), c.EndsWith("$") ? typeof(string) : c.EndsWith("#") ? typeof(double) : typeof(long));
            foreach (var r in rows) t.Rows.Add(r);
            ds?.Tables.Add(t);
            return t;
        }

        /// <summary>
        /// The drawing resolution; Px and SetResolution both use it, so millimetres on the layout
        /// and pixels on the image agree.
        /// </summary>
        const float Dpi = 200;
        static RectangleF Px(double x, double y, double w, double h)
        {
            // Pixels per millimetre, 200 / 25.4 ≈ 7.874, so 80 mm gives about 629.9 px.
            float k = Dpi / 25.4f;
            return new RectangleF((float)x * k, (float)y * k, (float)w * k, (float)h * k);
        }

        [Fact]
        public void ReadSheetPage_DrawnSheet_GivesMarksBlankDoubleAndBarcode()
        {
            string dir = Path.Combine(Path.GetTempPath(), "reader" + Guid.NewGuid().ToString("N"));
            string temp = Path.Combine(dir, "temp"), save = Path.Combine(dir, "save");
            Directory.CreateDirectory(temp);

            // Sheet layout: three single-answer questions of three ovals (values 1 to 3), one CODE39 bar code.
            var units = new List<object[]>();
            // Unit ID q*3+u+1 runs from 1 to 9 and its mark area is q+1. Ovals are 4 × 2.4 mm, 6
            // mm apart, with values "1" to "3". For example, ID 9 (q=2, u=2) sits at (22, 22) mm
            // with value "3".
            for (int q = 0; q < 3; q++)
                for (int u = 0; u < 3; u++)
                    units.Add(new object[] { q * 3 + u + 1, q + 1, 10.0 + 6 * u, 10.0 + 6 * q, 4.0, 2.4, (u + 1).ToString(), (long)MarkUnitType.oval });
            // Q1 marks 2; Q2 is left blank; Q3 marks 1 and 3.
            var filled = new[] { 2, 7, 9 };

            // 80 × 60 mm casts down to a 629 × 472 pixel image.
            var bmp = new Bitmap((int)Px(0, 0, 80, 0).Width, (int)Px(0, 0, 0, 60).Height);
            bmp.SetResolution(Dpi, Dpi);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                foreach (var u in units)
                {
                    var r = Px((double)u[2], (double)u[3], (double)u[4], (double)u[5]);
                    // Filled IDs 2, 7 and 9 are Q1's value 2 and Q3's values 1 and 3. The other
                    // ovals are drawn only as a light outline.
                    if (Array.IndexOf(filled, (int)u[0]) >= 0) g.FillEllipse(Brushes.Black, r);
                    else g.DrawEllipse(new Pen(Color.FromArgb(255, 128, 160)), r);
                }
                // Bars two pixels a module, drawn from ZXing's CODE39 pattern for "*A12*".
                var code = new ZXing.OneD.Code39Writer().encode("A12", ZXing.BarcodeFormat.CODE_39, 0, 1);
                var bar = Px(12, 32, 0, 10);
                // Code39Writer with width 0 yields one pixel per module, so each module becomes
                // two pixels across and row 0 holds the pattern.
                for (int x = 0; x < code.Width; x++)
                    if (code[x, 0]) g.FillRectangle(Brushes.Black, bar.X + 2 * x, bar.Y, 2, bar.Height);
            }
            bmp.Save(Path.Combine(temp, "sheet.png"), ImageFormat.Png);

            // SheetInfoEntity's constructor is not public, so it is called through reflection with
            // the sheet type list {"T1"} and an empty string.
            var sheetInfo = (SheetInfoEntity)Activator.CreateInstance(typeof(SheetInfoEntity), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { new[] { "T1" }, "" }, null);
            // The layout tables link by ID: the page is 1, each category names page 1, each mark
            // area names its category, and each unit names its mark area.
            sheetInfo.ChargeSheetPage(T(null, "SheetPage", "ID identifier$ SheetID pageNumber", new object[] { 1, "P1", 1, 1 }));
            sheetInfo.ChargeMarkCategory(T(null, "MarkCategory", "ID sheetPageID displayName$ foreColor$ markGroupType readType",
                new object[] { 1, 1, "Q1", "#000000", (long)MarkGroupType.answer, (long)ReadType.markArea },
                new object[] { 2, 1, "Q2", "#000000", (long)MarkGroupType.answer, (long)ReadType.markArea },
                new object[] { 3, 1, "Q3", "#000000", (long)MarkGroupType.answer, (long)ReadType.markArea },
                new object[] { 4, 1, "Q4", "#000000", (long)MarkGroupType.barcode, (long)ReadType.barcode_CODE39 }));
            sheetInfo.ChargeMarkArea(T(null, "MarkArea", "ID markCategoryId valueType",
                new object[] { 1, 1, (long)MarkAreaValueType.Normal2 }, new object[] { 2, 2, (long)MarkAreaValueType.Normal2 }, new object[] { 3, 3, (long)MarkAreaValueType.Normal2 }));
            sheetInfo.ChargeMarkUnit(T(null, "MarkUnit", "ID markAreaId x# y# width# height# markValue$ type", units.ToArray()));
            // Category 4's bar-code position goes in through the NW-7 table, while its read type,
            // CODE39, comes from the MarkCategory row above.
            sheetInfo.ChargeMarkCategoryBarcodeNW7(T(null, "MarkCategory_Barcode_NW-7", "markCategoryId x# y# width# height# barcodeDirection decordedStringLength startString$ endString$",
                new object[] { 4, 10.0, 32.0, 60.0, 10.0, (long)BarcodeDirection.toLeft, 5, "*", "*" }));

            var ds = new DataSet();
            // One image row for page 1; the empty tables below are where the reader writes its
            // cells, options and bar-code values.
            T(ds, "ImageFile", "imageFileOrderNumber sheetOrderNumber scannedDataPageID fileName$ pageNumber readErrorType identifierValue$", new object[] { 1, 1, 1, "sheet.png", 1, 0, "P1" });
            T(ds, "ScannedDataPage", "scannedDataPageID sheetType$ pageCount", new object[] { 1, "T1", 1 });
            T(ds, "Groups", "groupID displayName$ scannedDataPageID orderNumber", new object[] { 1, "Q1", 1, 1 }, new object[] { 2, "Q2", 1, 2 }, new object[] { 3, "Q3", 1, 3 }, new object[] { 4, "Q4", 1, 4 });
            T(ds, "MarkCategory", "groupID markCategoryID readType insertZero zero markGroupType",
                new object[] { 1, 1, 0, 0, 0, 2 }, new object[] { 2, 2, 0, 0, 0, 2 }, new object[] { 3, 3, 0, 0, 0, 2 }, new object[] { 4, 4, (long)ReadType.barcode_CODE39, 0, 0, (long)MarkGroupType.barcode });
            T(ds, "ScannedDataCell", "imageFileOrderNumber groupID cellValue$ cellState");
            T(ds, "IsUsed", "attribute targetID isUsed$");
            T(ds, "OptionValue", "optionValueID attribute targetID optionName$ optionValue$");
            T(ds, "BarcodeValue", "barcodeValueID markCategoryID imageFileOrderNumber readValue$");
            var scanned = new Scanned(ds);
            // A read setting with no option rows.
            var readSetting = new ReadSettingEntity(new DataSet { Tables = { T(null, "OptionValue", "optionName$ optionValue$") } });

            // As DecideSheet does for a sheet whose adjust points were found where the layout puts them.
            var points = T(null, "AdjustPoint", "X# Y#", new object[] { 5.0, 5.0 }, new object[] { 75.0, 5.0 }, new object[] { 5.0, 55.0 }, new object[] { 75.0, 55.0 });
            // The same point rows serve as the layout's and the found positions on an 80 × 60
            // sheet.
            var adjuster = LocationAdjuster.NewLocationAdjuster(points.Select(), points.Select(), 80, 60, false);
            ImageControler.GetImageProperty(bmp, out byte[] bytes, out uint offBits, out int w, out int h, out float hr, out float vr);

            using (var form = new Form())
            {
                // Reading Handle creates the form's window handle before the form is passed to the
                // reader.
                var handle = form.Handle;
                var reader = SheetPageReader.NewSheetPageReader("T1", bytes, offBits, w, h, hr, vr, adjuster);
                reader.ReadSheetPage(ds.Tables["ImageFile"].Rows[0], temp, temp, save, scanned, readSetting, sheetInfo,
                    out var success, out var errors, (a, b) => { }, form, CancellationToken.None, new SheetSaveDirectoryPathCreator(),
                    false, false, false, true, "", null, false);

                // Blank comes out empty and a double mark as "*": what the confirmer's no-mark and
                // multi-mark error checks look for.
                Assert.Equal("2", scanned.GetScannedDataCell(1, "Q1")["cellValue"]);
                Assert.Equal("", scanned.GetScannedDataCell(1, "Q2")["cellValue"]);
                Assert.Equal("*", scanned.GetScannedDataCell(1, "Q3")["cellValue"]);
                Assert.Equal("A12", scanned.GetScannedDataCell(1, "Q4")["cellValue"]);
                // One page of type T1 read successfully.
                Assert.Equal(1, success["T1"]);
                Assert.Empty(errors);
                // The read image is saved under the save folder, in a sub-folder named for its
                // sheet type.
                Assert.True(File.Exists(Path.Combine(save, "T1", "sheet.png")));
            }
            // Reached only when every assertion above passes.
            Directory.Delete(dir, true);
        }

        // A sheet scanned skewed and shifted (image x = sheet x + 20, image y = sheet y + x / 10):
        // a mark area is looked for where the 4 adjust points put it.
        [Fact]
        public void FourPointAdjuster_SkewedShiftedSheet_MapsTheAreaOntoTheImage()
        {
            // The four layout corners of a 100 × 100 sheet.
            var sheet = T(null, "AdjustPoint", "X# Y#", new object[] { 0.0, 0.0 }, new object[] { 100.0, 0.0 }, new object[] { 0.0, 100.0 }, new object[] { 100.0, 100.0 });
            // Each corner moved by x + 20 and y + x / 10: (100, 0) becomes (120, 10).
            var image = T(null, "AdjustPoint", "X# Y#", new object[] { 20.0, 0.0 }, new object[] { 120.0, 10.0 }, new object[] { 20.0, 100.0 }, new object[] { 120.0, 110.0 });
            var adjuster = LocationAdjuster.NewLocationAdjuster(sheet.Select(), image.Select(), 100, 100, false);

            // The corner (50, 50) maps to x 50 + 20 = 70 and y 50 + 50 / 10 = 55.
            var area = adjuster.Adjust(new RectangleF(50, 50, 10, 10));
            Assert.Equal(70, area.X, 3);
            Assert.Equal(55, area.Y, 3);
        }

        // No TWAIN source manager on this machine: the code's own no-source path answers.
        [Fact]
        public void Twain_NoSourceManager_FailsToOpenDsmAndReenablesTheForm()
        {
            using (var form = new Form())
            {
                // A Twain wrapper on the form, with the temp folder as its directory.
                var twain = new Twain(form, Path.GetTempPath());
                twain.Init(form.Handle);
                Assert.Equal(NsTwainReturnCode.FailToOpenDSM, twain.SelectDataSource());
                Assert.Equal(NsTwainReturnCode.FailToOpenDSM, twain.StartScanning(true));
                // After both failures the form is still enabled.
                Assert.True(form.Enabled);
            }
        }
    }
}
