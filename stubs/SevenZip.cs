// Stands in for SevenZipSharp (namespace SevenZip), a wrapper of the native 7-Zip library, which no
// registry here serves (nor the native 7z library). Only the members ZipFileManager calls.
// Reading hands the work on to SharpCompress (7z, zip, tar, gzip, rar ...); writing hands it on to
// DotNetZip, for the zip format the callers ask for (ZipFileManagerSeven.ArchiveFormat.Zip). DotNetZip
// writes Deflate, BZip2 or stored entries, so LZMA/LZMA2/PPMd/Deflate64 asked for a zip are written
// as Deflate. Other output formats (7z, gzip, bzip2, tar, xz) are not written by this stand-in.
using System;
using System.IO;
using System.Text;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace SevenZip
{
	/// <summary>Output archive format. ZipFileManagerSeven.ArchiveFormat is cast to it by position.</summary>
	public enum OutArchiveFormat
	{
		SevenZip,
		Zip,
		GZip,
		BZip2,
		Tar,
		XZ,
	}

	/// <summary>Compression method. ZipFileManagerSeven.MethodType is cast to it by position.</summary>
	public enum CompressionMethod
	{
		Copy,
		Deflate,
		Deflate64,
		BZip2,
		Lzma,
		Lzma2,
		Ppmd,
		Default,
	}

	/// <summary>Compression level. ZipFileManagerSeven.LevelType is cast to it by value.</summary>
	public enum CompressionLevel
	{
		None = 0,
		Fast = 1,
		Low = 2,
		Normal = 3,
		High = 5,
		Ultra = 6,
	}

	/// <summary>Create: the archive is written anew, replacing any file at the path.</summary>
	public enum CompressionMode
	{
		Create,
	}

	public class SevenZipCompressor
	{
		/// <summary>Kept for the callers; no native library is loaded.</summary>
		public static void SetLibraryPath(string libraryPath)
		{
		}

		public event EventHandler<EventArgs> Compressing;
		public event EventHandler<EventArgs> CompressionFinished;

		public CompressionMethod CompressionMethod { get; set; } = CompressionMethod.Default;
		public CompressionMode CompressionMode { get; set; } = CompressionMode.Create;
		public CompressionLevel CompressionLevel { get; set; } = CompressionLevel.Normal;
		public OutArchiveFormat ArchiveFormat { get; set; } = OutArchiveFormat.SevenZip;

		/// <summary>Archives the contents of the folder (not the folder itself), sub folders included.</summary>
		public void CompressDirectory(string directory, string archiveName)
		{
			CompressDirectory(directory, archiveName, "");
		}

		public void CompressDirectory(string directory, string archiveName, string password)
		{
			if (ArchiveFormat != OutArchiveFormat.Zip)
			{
				throw new NotSupportedException("The SevenZip stand-in writes zip archives only, not " + ArchiveFormat + ".");
			}
			if (!Directory.Exists(directory))
			{
				throw new DirectoryNotFoundException(directory);
			}
			using (var zip = new Ionic.Zip.ZipFile())
			{
				// Non-ASCII names are stored as UTF-8 with the UTF-8 flag set.
				zip.AlternateEncoding = Encoding.UTF8;
				zip.AlternateEncodingUsage = Ionic.Zip.ZipOption.AsNecessary;
				if (!string.IsNullOrEmpty(password))
				{
					zip.Password = password;
				}
				zip.CompressionMethod = CompressionMethod == CompressionMethod.BZip2 ? Ionic.Zip.CompressionMethod.BZip2 : Ionic.Zip.CompressionMethod.Deflate;
				zip.CompressionLevel = ToZlibLevel(CompressionLevel);
				if (CompressionMethod == CompressionMethod.Copy)
				{
					zip.CompressionMethod = Ionic.Zip.CompressionMethod.None;
					zip.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
				}
				zip.UseZip64WhenSaving = Ionic.Zip.Zip64Option.AsNecessary;
				zip.SaveProgress += (sender, e) =>
				{
					if (e.EventType == Ionic.Zip.ZipProgressEventType.Saving_BeforeWriteEntry)
					{
						Compressing?.Invoke(this, EventArgs.Empty);
					}
				};
				zip.AddDirectory(directory, "");
				// CompressionMode.Create: a file already at the path is replaced.
				zip.Save(archiveName);
			}
			CompressionFinished?.Invoke(this, EventArgs.Empty);
		}

		private static Ionic.Zlib.CompressionLevel ToZlibLevel(CompressionLevel level)
		{
			switch (level)
			{
				case CompressionLevel.None: return Ionic.Zlib.CompressionLevel.None;
				case CompressionLevel.Fast: return Ionic.Zlib.CompressionLevel.BestSpeed;
				case CompressionLevel.Low: return Ionic.Zlib.CompressionLevel.Level3;
				case CompressionLevel.High: return Ionic.Zlib.CompressionLevel.Level7;
				case CompressionLevel.Ultra: return Ionic.Zlib.CompressionLevel.BestCompression;
				default: return Ionic.Zlib.CompressionLevel.Default;
			}
		}
	}

	public class SevenZipExtractor : IDisposable
	{
		private readonly string archiveFullName;
		private readonly string password;

		public event EventHandler<EventArgs> Extracting;
		public event EventHandler<EventArgs> ExtractionFinished;

		public SevenZipExtractor(string archiveFullName) : this(archiveFullName, null)
		{
		}

		public SevenZipExtractor(string archiveFullName, string password)
		{
			this.archiveFullName = archiveFullName;
			this.password = password;
		}

		/// <summary>Extracts every entry with its folders below the directory, replacing existing files.</summary>
		public void ExtractArchive(string directory)
		{
			var readerOptions = new ReaderOptions { Password = string.IsNullOrEmpty(password) ? null : password };
			// Zip names without the UTF-8 flag are read in the Japanese code page, as 7-Zip does on
			// the Japanese Windows the program runs on.
			readerOptions.ArchiveEncoding = new ArchiveEncoding { Default = Encoding.GetEncoding(932) };
			Directory.CreateDirectory(directory);
			var extractionOptions = new ExtractionOptions { ExtractFullPath = true, Overwrite = true };
			using (var archive = ArchiveFactory.Open(archiveFullName, readerOptions))
			{
				foreach (var entry in archive.Entries)
				{
					Extracting?.Invoke(this, EventArgs.Empty);
					entry.WriteToDirectory(directory, extractionOptions);
				}
			}
			ExtractionFinished?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Nothing is held between calls: each extraction opens and closes the archive.</summary>
		public void Dispose()
		{
		}
	}
}
