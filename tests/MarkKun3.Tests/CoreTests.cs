/*
 * Runs three Core helpers on files in a temporary folder for each test: the XML setting file that
 * ConfigControler reads and writes, SQLite SQL and DataTable write-back through a BaseDAO
 * subclass, and ImageControler's conversion of a Bitmap into a bottom-up 32-bit BMP byte array and
 * back. The constructor makes the folder and Dispose removes it, so tests share no files.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using Core;
using Xunit;

namespace MarkKun3.Tests
{
	public class CoreTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets its own GUID-named folder.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "core_" + Guid.NewGuid().ToString("N"));

		public CoreTests() { Directory.CreateDirectory(dir); }

		/// <summary>
		/// An IOException while deleting is swallowed, so cleanup never fails a test.
		/// </summary>
		public void Dispose() { try { Directory.Delete(dir, true); } catch (IOException) { } }

		[Fact]
		public void Config_values_are_read_from_and_written_to_the_setting_file()
		{
			var path = Path.Combine(dir, "user.config");
			File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Settings><RootSaveDirectoryPath>C:\\data</RootSaveDirectoryPath></Settings>");

			Assert.Equal("C:\\data", ConfigControler.GetUserConfigValue(path, "RootSaveDirectoryPath", "x"));
			// A key missing from the file, or a file that doesn't exist, gives back the default
			// that was passed in.
			Assert.Equal("x", ConfigControler.GetUserConfigValue(path, "Missing", "x"));
			Assert.Equal("x", ConfigControler.GetConfigValue(Path.Combine(dir, "none.config"), "RootSaveDirectoryPath", "x"));

			// A new key is added under the root, an existing one overwritten; both are saved on dispose.
			ConfigControler.SetUserConfigValue(path, "Threshold", "0.8");
			ConfigControler.SetUserConfigValue(path, "RootSaveDirectoryPath", "D:\\d");
			Assert.Equal("0.8", ConfigControler.GetUserConfigValue(path, "Threshold", ""));
			Assert.Equal("D:\\d", ConfigControler.GetUserConfigValue(path, "RootSaveDirectoryPath", ""));
			// After both writes the file still parses, and its root element is unchanged.
			Assert.Equal("Settings", new XmlDocument { InnerXml = File.ReadAllText(path) }.DocumentElement.Name);

			// A broken file is an XmlException, which CreateUserConfigFile takes as a corrupt config.
			File.WriteAllText(path, "<Settings><a>");
			Assert.Throws<XmlException>(() => ConfigControler.GetUserConfigValue(path, "a", ""));
		}

		private class NoteDAO : BaseDAO
		{
			public NoteDAO(string path) : base("Data Source=" + path + ";Cache=Shared;PRAGMA journal_mode=WAL;", DBType.SQLite) { }
			public void Create() => ExecuteNonQuery("CREATE TABLE NOTE (ID INTEGER PRIMARY KEY AUTOINCREMENT, TEXT TEXT)");
			public long Insert(string text) => ExecuteInsertQuery("INSERT INTO NOTE (TEXT) VALUES ('" + text + "')");
			public long Count() => Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM NOTE"));
			public DataTable All() => Execute("SELECT ID, TEXT FROM NOTE ORDER BY ID");
			/// <summary>
			/// The DataTable overload of ExecuteScalar is the write-back path: it is given only the
			/// table, and the test expects true.
			/// </summary>
			public bool Update(DataTable dt) => ExecuteScalar(dt);
		}

		[Fact]
		public void BaseDAO_inserts_return_new_ids_and_a_changed_table_is_written_back()
		{
			var path = Path.Combine(dir, "notes.SSDATA");
			using (var dao = new NoteDAO(path))
			{
				dao.Create();
				Assert.Equal(1L, dao.Insert("a"));
				Assert.Equal(2L, dao.Insert("b"));
				Assert.Equal(2L, dao.Count());

				var dt = dao.All();
				// The write-back receives nothing but the table, so the name of the database table
				// is set on it here.
				dt.TableName = "NOTE";
				dt.Rows[1]["TEXT"] = "B";
				// Delete only marks the row, so Rows[0] and Rows[1] keep their indexes; the edit
				// and the delete go out together in one write-back.
				dt.Rows[0].Delete();
				Assert.True(dao.Update(dt));
			}
			// A second DAO on the same file shows the changes were stored.
			using (var dao = new NoteDAO(path))
			{
				var dt = dao.All();
				Assert.Single(dt.Rows);
				Assert.Equal(2L, Convert.ToInt64(dt.Rows[0]["ID"]));
				Assert.Equal("B", dt.Rows[0]["TEXT"]);
				// A new connection still gets the next id of the table.
				Assert.Equal(3L, dao.Insert("c"));
			}
		}

		[Fact]
		public void Reader_byte_array_is_a_bottom_up_32bit_bmp_that_round_trips()
		{
			using (var bmp = new Bitmap(5, 4, PixelFormat.Format24bppRgb))
			{
				using (var g = Graphics.FromImage(bmp)) g.Clear(Color.White);
				bmp.SetPixel(1, 0, Color.Red);
				bmp.SetPixel(3, 2, Color.Blue);
				bmp.SetResolution(300, 200);

				ImageControler.GetImageProperty(bmp, out byte[] bytes, out uint offBits, out int w, out int h, out float hr, out float vr);
				// 54 header bytes come before 5 x 4 pixels of 4 bytes each, so 54 + 80 = 134
				// bytes.
				Assert.Equal(new object[] { 5, 4, 300f, 200f, 54u, 54 + 5 * 4 * 4 }, new object[] { w, h, hr, vr, offBits, bytes.Length });
				// The readers find pixel (x, y) at offBits + 4 * (w * (h - y - 1) + x), bytes B,G,R.
				Assert.Equal(255, bytes[offBits + 4 * (5 * 3 + 1) + 2]);
				// Blue at (3, 2) lies in stored row 4 - 2 - 1 = 1, so its B byte is at 54 + 4 * (5
				// * 1 + 3) = 86.
				Assert.Equal(Color.Blue.ToArgb(), ImageControler.GetColorFromByteArray(bytes, offBits, w, h, 3, 2).ToArgb());
				// x = -1 lies outside the image; the white expected there is also the cleared
				// background.
				Assert.Equal(Color.White.ToArgb(), ImageControler.GetColorFromByteArray(bytes, offBits, w, h, -1, 0).ToArgb());

				// A sheet read upside down is tried again turned 180 degrees.
				var turned = ImageControler.RotateImage(bytes, offBits);
				// A 180-degree turn maps (x, y) to (w - 1 - x, h - 1 - y), so red at (1, 0) moves
				// to (3, 3).
				Assert.Equal(Color.Red.ToArgb(), ImageControler.GetColorFromByteArray(turned, offBits, w, h, 3, 3).ToArgb());

				using (var back = (Bitmap)ImageControler.ByteArrayToImage(bytes, PixelFormat.Format32bppArgb, 300, 200))
				{
					Assert.Equal(Color.Red.ToArgb(), back.GetPixel(1, 0).ToArgb());
					Assert.Equal(Color.Blue.ToArgb(), back.GetPixel(3, 2).ToArgb());
					Assert.Equal(300f, back.HorizontalResolution);
				}
				// 25.4 mm is one inch, so at 300 dpi it is 300 pixels, checked to six decimal
				// places.
				Assert.Equal(300.0, ImageControler.ConvertMillimeterToPixel(25.4, 300), 6);
			}
		}
	}
}
