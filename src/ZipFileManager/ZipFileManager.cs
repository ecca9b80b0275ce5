/*
 * Two static classes wrap archive libraries. ZipFileManager uses DotNetZip (Ionic.Zip) to build
 * zip archives from a file list, a folder, or both, and to extract archives while overwriting
 * existing files. Entry names use Shift_JIS unless a caller passes another encoding name.
 * ZipFileManagerSeven uses SevenZipSharp with the 7z.dll found in the current working directory to
 * compress a folder's contents into 7z or another format, and to extract archives. Each of its
 * operations runs on a separate thread that the caller joins, and any exception caught there is
 * rethrown to the caller. Both classes reject a non-empty password that is not plain ASCII letters
 * and digits, and every public method returns true once it completes, so failures reach callers
 * only as exceptions.
 */
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using System.Text.RegularExpressions;
using System;
using System.Text;
using System.Threading;
using SevenZip;	//7zSharpを使用したい場合はこちらを使用してください。




namespace ZipFileManager
{
	/// <summary>
	/// zipファイルを作成する
	/// </summary>
	public class ZipFileManager
	{
		/// <summary>
		/// 圧縮方法
		/// </summary>
		public enum CompLevel
		{
			/// <summary>
			/// 圧縮なし
			/// </summary>
			None = 0,
			/// <summary>
			/// 最も速い圧縮
			/// </summary>
			BestSpeed = 1,
			/// <summary>
			/// Values match DotNetZip's Ionic.Zlib.CompressionLevel numbering, because SaveZip and
			/// its siblings cast this enum to that type by numeric value.
			/// </summary>
			Default = 6,
			/// <summary>
			/// 最も圧縮率が高い
			/// </summary>
			BestCompression = 9,
			/// <summary>
			/// The LevelN members duplicate the named members' values (Level6 and Default are both
			/// 6), so Enum.ToString on such a value may return either name.
			/// </summary>
			Level0 = 0,
			Level1 = 1,
			Level2 = 2,
			Level3 = 3,
			Level4 = 4,
			Level5 = 5,
			Level6 = 6,
			Level7 = 7,
			Level8 = 8,
			Level9 = 9,

		}

		/// <summary>
		/// 使える文字？（とりあえず）
		/// </summary>
		private const string encodeName = "shift_jis";

		#region Public Method

		/// <summary>
		/// zipファイル（プロジェクト内フォルダを含む)の新規作成
		/// </summary>
		/// <param name="files">圧縮するファイルの絶対パス配列</param>
		/// <param name="zipFilePath">出力するzipファイルの絶対パス</param>
		/// <param name="password">パスワード</param>
		/// <param name="compressionLevel">圧縮レベル</param>
		/// <returns>true:成功 false:失敗</returns>
		public static bool SaveZip(string[] files, string zipFilePath, string password = "", CompLevel compressionLevel = CompLevel.BestCompression)
		{
			// Runs before the ZipFile is created, so a password like "pass word" throws
			// ArgumentException without creating or touching the output file.
			CheckPassword(password);
			// The encoding given here is used for entry names when saving, so names written as
			// Shift_JIS must be read back with the same encoding (see OpenZip).
			using (ZipFile zip = new ZipFile(Encoding.GetEncoding(encodeName)))
			{
				//パスワードの参照
				if (!String.IsNullOrEmpty(password)) zip.Password = password;

				//圧縮率を設定
				zip.CompressionLevel = (Ionic.Zlib.CompressionLevel)compressionLevel;

				// A threshold of -1 tells DotNetZip never to use its parallel deflate path, so
				// each entry is compressed on the calling thread.
				zip.ParallelDeflateThreshold = -1;//Directory圧縮中.NET4.0以降のIonic.Zip.dllを使用の場合
				// ファイルを圧縮
				zip.AddFiles(files, "");
				// Zipを保存
				zip.Save(zipFilePath);
			}
			// Reaching this line means Save did not throw; there is no path that returns false.
			return true;
		}

		/// <summary>
		/// zipファイル（プロジェクト内フォルダを含む)の新規作成
		/// </summary>
		/// <param name="folder">圧縮するフォルダパス</param>
		/// <param name="zipFilePath">出力するzipファイルの絶対パス</param>
		/// <param name="password">パスワード</param>
		/// <param name="compressionLevel">圧縮レベル</param>
		/// <returns>true:成功 false:失敗</returns>
		public static bool SaveZip_Folder(string folder, string zipFilePath, string password = "", CompLevel compressionLevel = CompLevel.BestCompression)
		{
			// Same validation as SaveZip: an empty or null password skips the check, and anything
			// else must match only ASCII letters and digits.
			CheckPassword(password);
			using (ZipFile zip = new ZipFile(Encoding.GetEncoding(encodeName)))
			{
				//パスワードの参照
				if (!String.IsNullOrEmpty(password)) zip.Password = password;

				//圧縮率を設定
				zip.CompressionLevel = (Ionic.Zlib.CompressionLevel)compressionLevel;

				// Kept identical to SaveZip so that folder archives are produced with the same
				// single-threaded deflate behaviour.
				zip.ParallelDeflateThreshold = -1;//Directory圧縮中.NET4.0以降のIonic.Zip.dllを使用の場合
				// フォルダを掘り下げて圧縮
				zip.AddDirectory(folder, "");
				// Zipを保存
				zip.Save(zipFilePath);
			}
			// Errors from AddDirectory or Save (missing folder, locked output) propagate as
			// exceptions rather than a false result.
			return true;
		}
		/// <summary>
		/// Zipファイルを開く
		/// </summary>
		/// <param name="zipFilePath">ファイルパス</param>
		/// <param name="destDirectoryPath">展開先フォルダ</param>
		/// <param name="password">パスワード</param>
		/// <returns>true:成功 false:失敗</returns>
		public static bool OpenZip(string zipFilePath, string destDirectoryPath, string password = "")
		{
			// Validating before ZipFile.Read means a rejected password fails without opening the
			// archive file.
			CheckPassword(password);
			ReadOptions option = new ReadOptions();



			// Entry names are decoded as Shift_JIS here; OpenZipEncoding is the variant for
			// archives written with another code page.
			option.Encoding = Encoding.GetEncoding(encodeName);
			using (ZipFile zip = ZipFile.Read(zipFilePath, option))
			{
				// Assigned even when empty; DotNetZip applies it when extracting entries, so
				// encrypted entries need the matching password here.
				zip.Password = password;
				// Files already present under destDirectoryPath are replaced without prompting or
				// raising an error.
				zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
				zip.ExtractAll(destDirectoryPath);
			} // ファイルを展開
			// As with the save methods, a wrong password or bad archive surfaces as an exception
			// thrown from ExtractAll, not as false.
			return true;
		}


		/// <summary>
		/// zipファイルを開く\
		/// 指定の文字エンコード
		/// </summary>
		/// <param name="zipFilePath">ファイルパス</param>
		/// <param name="destDirectoryPath">展開先フォルダ</param>
		/// <param name="sEncoding"></param>
		/// <param name="password">パスワード</param>
		/// <returns>true:成功 false:失敗</returns>
		public static bool OpenZipEncoding(string zipFilePath, string destDirectoryPath, string sEncoding = encodeName, string password = "")
		{
			CheckPassword(password);
			ReadOptions option = new ReadOptions();

			// sEncoding is a code page name such as "shift_jis" or "utf-8"; an unknown name makes
			// GetEncoding throw before the archive is read.
			option.Encoding = Encoding.GetEncoding(sEncoding);
			using (ZipFile zip = ZipFile.Read(zipFilePath, option))
			{
				zip.Password = password;
				zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
				// Extraction happens inside the using block so the archive's file handle is
				// released as soon as ExtractAll returns or throws.
				zip.ExtractAll(destDirectoryPath);
			} // ファイルを展開
			return true;
		}

		/// <summary>
		/// 指定したエンコードで 64bitのzipの圧縮を行います。
		/// .NET 4.0以上でのみ使用の場合はIonic.Zip用に変更.
		/// </summary>
		/// <param name="files">圧縮するファイルの絶対パス</param>
		/// <param name="directories">圧縮するフォルダパス</param>
		/// <param name="zipFilePath">出力するzipファイルの絶対パス</param>
		/// <param name="sEncoding">エンコード</param>
		/// <param name="password">パスワード</param>
		/// <returns>true:成功 false:失敗</returns>
		public static bool SaveZip64Encoding(IEnumerable<string> files, IEnumerable<string> directories, string zipFilePath, string sEncoding = encodeName, string password = "", CompLevel compressionLevel = CompLevel.BestCompression)
		{
			CheckPassword(password);
			// The same sEncoding is used for names of both the loose files and the directory
			// contents added below.
			using (ZipFile zip = new ZipFile(Encoding.GetEncoding(sEncoding)))
			{

				if (password.Length > 0)
				{
					zip.Password = password;
				}

				//圧縮率を設定
				zip.CompressionLevel = (Ionic.Zlib.CompressionLevel)compressionLevel;

				// Single-threaded deflate, matching the other save methods.
				zip.ParallelDeflateThreshold = -1;//Directory圧縮中.NET4.0以降のIonic.Zip.dllを使用の場合
				// ファイルを圧縮
				zip.AddFiles(files, "");
				// フォルダを圧縮
				foreach (var d in directories)
				{
					// Unlike SaveZip_Folder, each directory goes under its own last path segment;
					// for example C:\data\photos is stored as photos\... inside the archive.
					zip.AddDirectory(d, Path.GetFileName(d));
				}

				// 64bit形式で保存
				zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
				// Zipを保存
				zip.Save(zipFilePath);
			}
			return true;
		}

		/// <summary>
		/// パスワードチェック 英数文字以外が含まれていたらエラー(無効な文字列)
		/// </summary>
		/// <param name="password">チェック文字列</param>
		private static void CheckPassword(string password)
		{
			if (!String.IsNullOrEmpty(password))
			{
				// 英数文字以外が含まれていたら（空だったらスキップ
				if (!Regex.IsMatch(password, @"^[0-9a-zA-Z]+$"))
					throw new ArgumentException(); // 実行エラー
			}
		}
		#endregion
	}



	/// <summary>
	/// SevenZipSharpを使用する場合はこちらを使ってください。
	/// </summary>
	public class ZipFileManagerSeven
	{
		/// <summary>
		/// アーカイブされる対象
		/// </summary>
		public enum ArchiveFormat
		{
			/// <summary>
			/// Members after SevenZip take the implicit values 1 to 5; SaveZip_Folder casts this
			/// enum to OutArchiveFormat by value, so the order must follow SevenZipSharp's enum.
			/// </summary>
			SevenZip = 0, // !defalut
			Zip, // .*Zip*
			GZip, // .gz
			BZip2, // .bz2
			Tar, // .tar
			XZ, // .xz
		}
		/// <summary>
		/// 圧縮メソッドタイプ
		/// </summary>
		public enum MethodType
		{
			/// <summary>
			/// Cast by numeric value to SevenZip.CompressionMethod, so each member's position must
			/// match the member of the same value in that library.
			/// </summary>
			Copy,		 //Store only（zipのみ指定可能（無圧縮の時））
			Deflate,	 //zipのMethodとして指定可能
			Deflate64,	 //zipのMethodとして指定可能
			BZip2,		 //anotherZip
			LZMA,		 //default 7zip（7zのみ指定）
			LZMA2,		 //7zのMethodとして指定可能
			Ppmd,		 //7zのMethodとして指定可能
			Default		 //LZMA
		}
		/// <summary>
		/// 圧縮レベル
		/// </summary>
		public enum LevelType
		{
			/// <summary>
			/// 無圧縮
			/// </summary>
			None = 0,
			/// <summary>
			/// 高速
			/// </summary>
			Fast = 1,
			/// <summary>
			/// 低率
			/// </summary>
			Low = 2,
			/// <summary>
			/// 標準
			/// </summary>
			Normal = 3,
			/// <summary>
			/// 拡張
			/// </summary>
			High = 5,
			/// <summary>
			/// 最大
			/// </summary>
			Ultra = 6
		}


        /// <summary>
        /// Declared alongside the other class's encodeName; no member of this class reads it.
        /// </summary>
        private const string encodeName = "shift_jis";

        #region Public Method

        /// <summary>
        /// フォルダからzipファイルを作成（7zip）
        /// ※フォルダ直下ではなく中身をアーカイブする
        /// </summary>
        /// <param name="folder">最上位のフォルダパス</param>
        /// <param name="zipFilePath">出力するzipファイルの絶対パス</param>
        /// <param name="password">パスワード</param>
        /// <param name="methodType">メソッドタイプ</param>
        /// <param name="levelType">圧縮レベル</param>
        /// <param name="archiveFormat">出力フォーマット</param>
        /// <returns>true:成功 false:失敗</returns>
        public static bool SaveZip_Folder(string folder,
            string zipFilePath,
            string password = "",
            MethodType methodType = MethodType.LZMA,
            LevelType levelType = LevelType.Normal,
            ArchiveFormat archiveFormat = ArchiveFormat.SevenZip)
        {
            //==========================================
            // 別スレッド実行用
            //==========================================
            Exception ex_zipSaveTh = null;
            // The closure writes ex_zipSaveTh on the worker thread; ThreadZip catches everything,
            // so the thread itself never ends with an unhandled exception.
            Thread zipSaveThread = new Thread(() =>
            {
                // zipFile名を使用してZipフォルダから7zを返す
                ex_zipSaveTh = ThreadZip(folder, zipFilePath, password, (SevenZip.CompressionMethod)methodType, (CompressionLevel)levelType, (OutArchiveFormat)archiveFormat);
            });

            //実行して完了まで待つ
            zipSaveThread.Start();
            // Join blocks until the worker ends, which makes the call synchronous and guarantees
            // that the write to ex_zipSaveTh is visible before it is checked.
            zipSaveThread.Join();

            //==========================================
            // 戻り値取得
            //==========================================
            if (ex_zipSaveTh != null)
            {
                // Rethrows the worker's exception on the calling thread, so the stack trace now
                // starts at this throw rather than inside ThreadZip.
                throw ex_zipSaveTh;
            }
            return true;
        }

        /// <summary>
        /// フォルダからzipファイルを作成
        /// スレッド実行用
        /// ※フォルダ直下ではなく中身をアーカイブする
        /// </summary>
        /// <param name="folder">最上位のフォルダパス</param>
        /// <param name="zipFilePath">出力するzipファイルの絶対パス</param>
        /// <param name="password">パスワード</param>
        /// <returns>Exception:失敗 null:成功</returns>
        private static Exception ThreadZip(string folder,
            string zipFilePath,
            string password = "",
            SevenZip.CompressionMethod compMethod = SevenZip.CompressionMethod.Lzma,
            CompressionLevel compLevel = CompressionLevel.Normal,
            OutArchiveFormat archiveFormat = OutArchiveFormat.SevenZip)
        {
            try
            {
                // Inside the try, so an invalid password becomes the returned ArgumentException
                // and is rethrown by SaveZip_Folder.
                CheckPassword(password);

                //==========================================
                // 使用するLibaryの設定
                //==========================================
                var libPath = System.IO.Path.Combine(Directory.GetCurrentDirectory(), "7z.dll");
                // SetLibraryPath is static, process-wide state; the path depends on the current
                // working directory, not on where the executable lives.
                SevenZipCompressor.SetLibraryPath(libPath);

                // All settings below must be assigned before CompressDirectory, which reads them
                // when it builds the archive.
                var sevenZip = new SevenZipCompressor();

                // ファイルが圧縮されるときのイベントハンドラ
                sevenZip.Compressing += (sender, args) =>
                {
                };

                // 処理が完了したときのイベントハンドラ
                sevenZip.CompressionFinished += (sender, args) =>
                {
                };

                // 使用する圧縮メソッド（Lzma）
                sevenZip.CompressionMethod = compMethod;
                // 圧縮を行うモード（単一で実行：Normal）
                sevenZip.CompressionMode = CompressionMode.Create;
                // 圧縮度合い
                sevenZip.CompressionLevel = compLevel;
                // 出力ファイルの形式（7z）
                sevenZip.ArchiveFormat = archiveFormat;

                //7zipを作成
                if (string.IsNullOrEmpty(password))
                {
                    // The overload without a password writes an unencrypted archive; null and ""
                    // both take this branch.
                    sevenZip.CompressDirectory(folder, zipFilePath);
                }
                else
                {
                    // The overload with a password encrypts the archive with the password already
                    // validated by CheckPassword.
                    sevenZip.CompressDirectory(folder, zipFilePath, password);
                }
                
                //取りあえず正常に終了したらnullを返す
                return (null);
            }
            catch (Exception ex)
            {
                //失敗した場合はExceptionを返す
                return (ex);
            }
        }


		/// <summary>
		/// Zipファイル・Archiveを開く
		/// </summary>
		/// <param name="zipFilePath">ファイルパス</param>
		/// <param name="destDirectoryPath">解体先フォルダ</param>
		/// <param name="password">パスワード</param>
		/// <returns>true:成功 false:失敗</returns>
		public static bool OpenZip(string zipFilePath, string destDirectoryPath, string password = "")
		{
            //==========================================
            // 別スレッド実行用
            //==========================================
            Exception ex_zipOpenTh = null;
			Thread zipOpenThread = new Thread(() =>
			{
                // ThreadOpenZip returns null or the caught exception, so this assignment is the
                // worker thread's only output.
                ex_zipOpenTh = ThreadOpenZip(zipFilePath, destDirectoryPath, password);
            });
			
            //実行して完了まで待つ
			zipOpenThread.Start();
            // Blocks the caller until extraction ends, so OpenZip behaves synchronously despite
            // the extra thread.
            zipOpenThread.Join();
            
            //==========================================
            // 戻り値取得
            //==========================================
            if (ex_zipOpenTh != null)
            {
                // Wrong passwords, missing files and a missing 7z.dll all arrive here as the
                // exception captured in ThreadOpenZip.
                throw ex_zipOpenTh;
            }
			return true;
        }

        /// <summary>
        /// Zipファイル・Archiveを開く
        /// スレッド用無名関数
        /// </summary>
        /// <param name="zipFilePath">ファイルパス</param>
        /// <param name="destDirectoryPath">解体先フォルダ</param>
        /// <param name="password">パスワード</param>
        /// <returns>Exception:失敗 null:成功</returns>
        private static Exception ThreadOpenZip(string zipFilePath, string destDirectoryPath, string password = "")
        {

            try
            {
                // 入力された文字列を確認
                CheckPassword(password);


                //==========================================
                // 使用するLibaryの設定
                //==========================================
                var libPath = System.IO.Path.Combine(Directory.GetCurrentDirectory(), "7z.dll");
                // Set on SevenZipCompressor, but the path is static shared state that the
                // extractor below also uses.
                SevenZipCompressor.SetLibraryPath(libPath);


                //==========================================
                // 設定
                //==========================================
                SevenZipExtractor tmp = null;
                // null and "" both open the archive without a password; any other value must
                // already have passed CheckPassword.
                if (string.IsNullOrEmpty(password))
                {
                    tmp = new SevenZipExtractor(zipFilePath);
                }
                else
                {
                    tmp = new SevenZipExtractor(zipFilePath, password);
                }

                // ファイル・フォルダが展開されるときのイベントハンドラ
                tmp.Extracting += (sender, args) =>
                {
                };

                // 処理が完了したときのイベントハンドラ
                tmp.ExtractionFinished += (sender, args) =>
                {
                };
                // The inner try/finally releases the extractor even when extraction throws; that
                // exception then reaches the outer catch and is returned.
                try
                {
                    tmp.ExtractArchive(destDirectoryPath);
                }
                finally
                {
                    tmp.Dispose();
                }

                //取りあえず正常に終了したらnullを返す
                return (null);
            }
            catch (Exception ex)
            {
                //失敗した場合はExceptionを返す
                return (ex);
            }
        }
        #endregion



        #region PrivateMethod

        /// <summary>
        /// パスワードチェック 英数文字以外が含まれていたらエラー(無効な文字列)
        /// </summary>
        /// <param name="password">チェック文字列</param>
        private static void CheckPassword(string password)
        {
            // Shared by both public operations; for example "abc123" passes, while "abc-123" or
            // "パス" throws ArgumentException, which ThreadZip and ThreadOpenZip return to their
            // callers.
            if (!String.IsNullOrEmpty(password))
            {
                // 英数文字以外が含まれていたら（空だったらスキップ
                if (!Regex.IsMatch(password, @"^[0-9a-zA-Z]+$"))
                    throw new ArgumentException(); // 実行エラー
            }
        }
        #endregion
    }
}
