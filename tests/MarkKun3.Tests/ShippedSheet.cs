using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace MarkKun3.Tests
{
    /// <summary>
    /// The sheet layout the SHEETINFO template ships, as a new install has it: copies of the
    /// templates a data folder starts from, and a filled-in sheet scanned at 200 dpi, drawn from the
    /// shipped rows.
    /// </summary>
    static class ShippedSheet
    {
        /// <summary>The shipped sheet's type, as the test window lists it.</summary>
        public const string Type = "A4-5Q";

        /// <summary>Its items in order: the key 番号 (four digits), then 問1..問5 (choices 1..4).</summary>
        public static readonly string[] Items = { "番号", "問1", "問2", "問3", "問4", "問5" };

        public const float Dpi = 200;

        /// <summary>
        /// Statements that take the shipped layout out of a copy of SHEETINFO, for a test of a rule
        /// that sets up a layout of its own.
        /// </summary>
        public static readonly string[] Remove = new[] { "Sheet", "OptionValue", "SheetPage", "Identifier", "AdjustPoint", "Map_SheetPage_AdjustPoint",
            "MarkCategory", "MarkArea", "MarkUnit", "Part", "Map_MarkCategory_Part" }.Select(t => "DELETE FROM " + t).ToArray();

        static readonly string components = Path.Combine(Path.GetDirectoryName(typeof(ShippedSheet).Assembly.Location), "Components");

        /// <summary>
        /// A copy of Components/<paramref name="template"/>.SSDATA in <paramref name="dir"/>; its
        /// connection string as the program builds it.
        /// </summary>
        public static string Copy(string dir, string template)
        {
            string path = Path.Combine(dir, template + ".SSDATA");
            File.Copy(Path.Combine(components, template + ".SSDATA"), path);
            return "Data Source=" + path + ";Cache=Shared;PRAGMA journal_mode=WAL;";
        }

        /// <summary>
        /// A copy of Components/READSETTING.SSDATA in <paramref name="dir"/> that reads the image files
        /// dropped in <paramref name="watch"/> (no TWAIN scanner); its connection string.
        /// </summary>
        public static string ReadSetting(string dir, string watch)
        {
            string readSetting = Copy(dir, "READSETTING");
            using (var conn = new SQLiteConnection(readSetting.Split(';')[0]))
            using (var cmd = new SQLiteCommand("UPDATE ReadSetting SET watchDirectoryPath = @p, usesTwainScanner = 'False'", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@p", watch);
                cmd.ExecuteNonQuery();
            }
            return readSetting;
        }

        /// <summary>
        /// Draws the shipped page into a JPEG at <paramref name="path"/> as a scanner saves it, with
        /// one value an item in the order of <see cref="Items"/>: 番号 one digit a column ("0012"),
        /// a question its choice ("2"), several joined by '|' ("1|3"), or "" for none; a seventh
        /// marks 科目, a subject of the sheet's kamokuType ("国語").
        /// </summary>
        public static void Draw(string sheetInfo, string path, params string[] values)
        {
            using (var conn = new SQLiteConnection(sheetInfo.Split(';')[0]))
            {
                conn.Open();
                var page = Rows(conn, "SELECT P.width, P.height, P.identifier, I.orientation, I.x, I.y, I.width, I.height, I.difference, P.ID FROM SheetPage P JOIN Identifier I ON I.ID = P.identifierID JOIN Sheet S ON S.ID = P.sheetID WHERE S.type = @p", Type).Single();
                float k = Dpi / 25.4f;
                RectangleF Px(object x, object y, object w, object h) =>
                    new RectangleF((float)(double)x * k, (float)(double)y * k, (float)(double)w * k, (float)(double)h * k);
                using (var bmp = new Bitmap((int)((double)page[0] * k), (int)((double)page[1] * k)))
                {
                    bmp.SetResolution(Dpi, Dpi);
                    using (var g = Graphics.FromImage(bmp))
                    using (var dropOut = new Pen(Color.FromArgb(255, 128, 160)))
                    {
                        g.Clear(Color.White);
                        foreach (var a in Rows(conn, "SELECT A.x, A.y, A.width, A.height FROM AdjustPoint A JOIN Map_SheetPage_AdjustPoint M ON M.adjustPointID = A.ID WHERE M.sheetPageID = @p", page[9]))
                            g.FillRectangle(Brushes.Black, Px(a[0], a[1], a[2], a[3]));
                        string identifier = (string)page[2];
                        for (int i = 0; i < identifier.Length; i++)
                        {
                            double step = (double)page[8] * i;
                            if (identifier[i] == '1')
                                g.FillRectangle(Brushes.Black, (long)page[3] == 2 ? Px(page[4], (double)page[5] + step, page[6], page[7]) : Px((double)page[4] + step, page[5], page[6], page[7]));
                        }
                        var units = Rows(conn, "SELECT C.orderNumber, A.ID, U.markValue, U.x, U.y, U.width, U.height FROM MarkCategory C JOIN MarkArea A ON A.markCategoryId = C.ID JOIN MarkUnit U ON U.markAreaId = A.ID WHERE C.sheetPageID = @p ORDER BY C.orderNumber, A.ID, U.orderNumber", page[9]);
                        foreach (var category in units.GroupBy(u => u[0]).Select((c, i) => new { areas = c.GroupBy(u => u[1]).ToArray(), value = i < values.Length ? values[i] : "" }))
                            for (int a = 0; a < category.areas.Length; a++)
                            {
                                var marked = category.areas.Length > 1 ? new[] { a < category.value.Length ? category.value[a].ToString() : "" } : category.value.Split('|');
                                foreach (var u in category.areas[a])
                                {
                                    var r = Px(u[3], u[4], u[5], u[6]);
                                    if (marked.Contains((string)u[2])) g.FillEllipse(Brushes.Black, r);
                                    else g.DrawEllipse(dropOut, r);
                                }
                            }
                    }
                    Jpeg(bmp, path);
                }
            }
        }

        /// <summary>
        /// Saves a page as a scanner's JPEG, which states its resolution (<see cref="Dpi"/>) in the
        /// JFIF header (units 1 = dots per inch).
        /// </summary>
        public static void Jpeg(Bitmap bmp, string path)
        {
            var jpg = new MemoryStream();
            bmp.Save(jpg, ImageFormat.Jpeg);
            var bytes = jpg.ToArray();
            bytes[13] = 1; bytes[14] = 0; bytes[15] = (byte)Dpi; bytes[16] = 0; bytes[17] = (byte)Dpi;
            File.WriteAllBytes(path, bytes);
        }

        static List<object[]> Rows(SQLiteConnection conn, string sql, params object[] values)
        {
            var rows = new List<object[]>();
            using (var cmd = new SQLiteCommand(sql, conn))
            {
                if (values.Length > 0) cmd.Parameters.AddWithValue("@p", values[0]);
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }
    }
}
