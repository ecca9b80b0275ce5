/*
 * Tests two zip classes and an image aligner on files built in a temporary folder that each test
 * instance creates in its constructor and deletes in Dispose. The zip tests build a small tree
 * with MakeFolder, pack and unpack it, then compare the two trees with Listing. The aligner tests
 * draw synthetic sheets with DrawSheet and check the result through the aligner's own similarity
 * score or by raw pixel difference with MeanDiff.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using OpenCvSharp;
using Xunit;
using Zfm = ZipFileManager.ZipFileManager;
using Zfm7 = ZipFileManager.ZipFileManagerSeven;

namespace MarkKun3.Tests
{
	public class ZipAndAlignerTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits without dashes, so every test instance writes into
		/// its own folder.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "zipalign_" + Guid.NewGuid().ToString("N"));

		public ZipAndAlignerTests() { Directory.CreateDirectory(dir); }

		/// <summary>
		/// A delete that fails with an IOException, such as a file still in use, is ignored so that
		/// cleanup cannot fail a test that passed.
		/// </summary>
		public void Dispose() { try { Directory.Delete(dir, true); } catch (IOException) { } }

		private string MakeFolder()
		{
			var src = Path.Combine(dir, "画像");
			Directory.CreateDirectory(Path.Combine(src, "sub"));
			File.WriteAllText(Path.Combine(src, "設定.info"), "情報");
			// Writes 5000 bytes of the repeating pattern 0..6, so the file has a known non-zero
			// length for Listing to check.
			File.WriteAllBytes(Path.Combine(src, "sub", "p1.jpg"), Enumerable.Range(0, 5000).Select(i => (byte)(i % 7)).ToArray());
			return src;
		}

		/// <summary>
		/// Each entry is a path relative to root plus its byte length, such as "/sub/p1.jpg:5000"
		/// with the platform's separator. Sorting makes the result independent of enumeration
		/// order. Contents are compared by length only.
		/// </summary>
		private static string[] Listing(string root) =>
			Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f => f.Substring(root.Length) + ":" + new FileInfo(f).Length).OrderBy(s => s).ToArray();

		[Fact]
		public void SaveZip64Encoding_then_OpenZipEncoding_gives_back_the_folder_and_file()
		{
			var src = MakeFolder();
			var info = Path.Combine(dir, "q.info");
			File.WriteAllText(info, "xlsx");
			var zip = Path.Combine(dir, "out.zip");
			// As QuestionSettingWindow exports: the .info file and the image folder, utf-8 names.
			Zfm.SaveZip64Encoding(new[] { info }, new[] { src }, zip, "utf-8", "", Zfm.CompLevel.Level9);
			var dest = Path.Combine(dir, "dest");
			// The asserts below expect the .info file at the destination root and the image folder
			// under its own name.
			Assert.True(Zfm.OpenZipEncoding(zip, dest, "utf-8", ""));
			Assert.Equal("xlsx", File.ReadAllText(Path.Combine(dest, "q.info")));
			Assert.Equal(Listing(src), Listing(Path.Combine(dest, "画像")));
		}

		[Fact]
		public void Password_protected_zip_needs_its_password_and_bad_passwords_are_refused()
		{
			var src = MakeFolder();
			var zip = Path.Combine(dir, "pw.zip");
			Assert.True(Zfm.SaveZip_Folder(src, zip, "abc123"));
			// Any exception type is accepted for a wrong password.
			Assert.ThrowsAny<Exception>(() => Zfm.OpenZip(zip, Path.Combine(dir, "no"), "zzz999"));
			Assert.True(Zfm.OpenZip(zip, Path.Combine(dir, "ok"), "abc123"));
			Assert.Equal(Listing(src), Listing(Path.Combine(dir, "ok")));
			// Only ASCII letters and digits pass the password check, in both classes.
			Assert.Throws<ArgumentException>(() => Zfm.SaveZip_Folder(src, Path.Combine(dir, "x.zip"), "abc-1"));
			Assert.Throws<ArgumentException>(() => Zfm7.OpenZip(zip, Path.Combine(dir, "y"), "パス"));
		}

		// As the offline distributed scoring export saves (no password): the entries are plain, so any
		// zip tool opens the file without asking for a password.
		[Fact]
		public void SaveZip_Folder_without_a_password_writes_unencrypted_entries()
		{
			var zip = Path.Combine(dir, "plain.zip");
			Assert.True(Zfm.SaveZip_Folder(MakeFolder(), zip));
			using (var read = Ionic.Zip.ZipFile.Read(zip))
				Assert.All(read.Entries, e => Assert.False(e.UsesEncryption, e.FileName));
		}

		[Fact]
		public void Seven_SaveZip_Folder_as_zip_then_OpenZip_gives_back_the_folder_contents()
		{
			var src = MakeFolder();
			var zip = Path.Combine(dir, "pdf.zip");
			// As the digital-scoring PDF download calls it.
			Zfm7.SaveZip_Folder(src, zip, "", Zfm7.MethodType.LZMA, Zfm7.LevelType.Ultra, Zfm7.ArchiveFormat.Zip);
			var dest = Path.Combine(dir, "dest7");
			Assert.True(Zfm7.OpenZip(zip, dest, ""));
			Assert.Equal(Listing(src), Listing(dest));
		}

		// Drawn with System.Drawing (150 dpi PNG), as a scanner would hand a sheet in.
		private static void DrawSheet(string path, int dx, int dy, bool frame = true)
		{
			// At 150 dpi, 600 x 850 pixels is 4 x about 5.67 inches.
			using (var bmp = new Bitmap(600, 850))
			using (var g = Graphics.FromImage(bmp))
			{
				bmp.SetResolution(150, 150);
				g.Clear(Color.White);
				if (frame)
				{
					// A 480 x 690 frame with a crossing line; the last test shows that a sheet
					// without it cannot be aligned.
					g.DrawRectangle(new Pen(Color.Black, 4), 60 + dx, 80 + dy, 480, 690);
					g.DrawLine(new Pen(Color.Black, 3), 60 + dx, 300 + dy, 540 + dx, 300 + dy);
				}
				// Six 20 x 25 blocks start at x = 100 and are spaced 60 pixels apart, moved by the
				// same dx and dy as the frame.
				for (var i = 0; i < 6; i++)
					g.FillRectangle(Brushes.Black, 100 + dx + i * 60, 150 + dy, 20, 25);
				bmp.Save(path, ImageFormat.Png);
			}
		}

		private static double MeanDiff(string a, string b)
		{
			using (var x = Cv2.ImRead(a, ImreadModes.Grayscale))
			using (var y = Cv2.ImRead(b, ImreadModes.Grayscale))
			using (var d = new Mat())
			{
				Cv2.Absdiff(x, y, d);
				// Val0 is the mean absolute grey difference over all pixels, from 0 (identical) to
				// 255.
				return Cv2.Mean(d).Val0;
			}
		}

		[Fact]
		public void A_shifted_sheet_is_measured_and_aligned_back_onto_the_reference()
		{
			var reference = Path.Combine(dir, "ref.png");
			var same = Path.Combine(dir, "same.png");
			var target = Path.Combine(dir, "target.png");
			var aligned = Path.Combine(dir, "aligned.jpg");
			DrawSheet(reference, 0, 0);
			DrawSheet(same, 0, 0);
			// The target is moved 14 pixels right and 9 pixels up.
			DrawSheet(target, 14, -9);
			using (var aligner = new ImageAligner.ImageAligner(reference))
			{
				Assert.True(aligner.CanAlignImage);
				// As SheetPageReader.ImageAlignment: initialize, measure, align.
				aligner.InitializeTargetImage(target);
				// The upper bound of 100.01 leaves room for rounding just above 100.
				Assert.InRange(aligner.GetSimilarity(same), 99.0, 100.01);
				Assert.True(aligner.GetSimilarity(target) < 90.0);
				aligner.AlignImage(target, aligned);
			}
			// (Under Mono, libgdiplus writes the aligned JPEG without its dpi, so GetSimilarity
			// refuses it there; the pixels are compared directly.)
			var before = MeanDiff(reference, target);
			var after = MeanDiff(reference, aligned);
			// Alignment must cut the mean pixel difference to under a third of its shifted value.
			Assert.True(after < before / 3, $"before {before}, after {after}");
		}

		[Fact]
		public void InitializeTargetImage_resizes_a_smaller_scan_to_the_reference_size()
		{
			var reference = Path.Combine(dir, "ref.png");
			var small = Path.Combine(dir, "small.jpg");
			DrawSheet(reference, 0, 0);
			// The Mat arguments are rows, then columns, so this is a 300 x 425 image, half the
			// reference in each direction.
			using (var m = new Mat(425, 300, MatType.CV_8UC3, Scalar.White))
				Cv2.ImWrite(small, m);
			using (var aligner = new ImageAligner.ImageAligner(reference))
				aligner.InitializeTargetImage(small);
			// The small file is rewritten in place, and OpenCvSharp's Size is width then height,
			// matching 600 x 850.
			using (var m = Cv2.ImRead(small))
				Assert.Equal(new OpenCvSharp.Size(600, 850), m.Size());
		}

		[Fact]
		public void A_sheet_without_a_frame_is_refused()
		{
			var blank = Path.Combine(dir, "blank.png");
			DrawSheet(blank, 0, 0, frame: false);
			using (var aligner = new ImageAligner.ImageAligner(blank))
			{
				Assert.False(aligner.CanAlignImage);
				Assert.Throws<InvalidOperationException>(() => aligner.AlignImage(blank, Path.Combine(dir, "a.jpg")));
			}
		}
	}
}
