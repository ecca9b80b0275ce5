/*
 * Provides file and folder helpers: copying and moving files with optional numbered renaming and
 * retries, creating folders under unused names, listing folders and files, and taking and pruning
 * timestamped backups of a save directory. The copy and move overloads pick a free name through
 * RenameFile when overwrite is false, then go through waitInVain_Copy, which the move reuses
 * before deleting the source. The backup methods work on the BackUpData folder under the root they
 * are given and log errors to a folder from GetLogDirectoryPath. DeleteBackupData stores its root
 * in a static field that RemoveAttribute_Readonly later reads for that log folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Core
{
	public class FileControler
	{
		private bool disposed = false;

		/// <summary>
		/// Used as a numeric format string: 2 gives "_02", 9 gives "_09" and 120 gives "_120".
		/// </summary>
		private const string suffix = "_00";

		/// <summary>
		/// Set only by DeleteBackupData and read only by RemoveAttribute_Readonly; before any
		/// DeleteBackupData call it is null, and that log output falls back to the desktop.
		/// </summary>
		private static string RootSaveDirectoryPath;

		#region "ファイルの移動・複製"

		#region "ファイルの移動"

		/// <summary>
		/// ファイルを移動する（別名で移動できる）
		/// </summary>
		/// <param name="sourcePath">移動させるファイルの実体</param>
		/// <param name="destinationDirectory">移動先のディレクトリ</param>
		/// <param name="overwrite">上書きしたいとき:true、上書きしたくないとき:false</param>
		/// <returns>移動結果のファイル名</returns>
		public string MoveFile(string sourceFilePath, string destinationDirectoryPath, bool overwrite)
		{
			string destinationFileName = Path.GetFileName(sourceFilePath);
			return MoveFile(sourceFilePath, destinationDirectoryPath, destinationFileName, overwrite);
		}

		/// <summary>
		/// ファイルを移動する（別名で移動できる）
		/// </summary>
		/// <param name="sourceFilePath">移動させるファイルの実体</param>
		/// <param name="destinationDirectoryPath">移動先のディレクトリの実体</param>
		/// <param name="destinationFileName">移動先のファイル名</param>
		/// <param name="overwrite">上書きしたいとき:true、上書きしたくないとき:false</param>
		/// <returns>移動結果のファイル名</returns>
		public string MoveFile(string sourceFilePath, string destinationDirectoryPath, string destinationFileName, bool overwrite)
		{

			if (overwrite == false)
			{
				// RenameFile returns a full path; only its file name is kept. With "a.csv" already
				// in the destination, the file lands as "a_02.csv", or the next free number.
				destinationFileName = Path.GetFileName(RenameFile(destinationDirectoryPath, destinationFileName, 2));
			}
			string destinationFilePath = Path.Combine(destinationDirectoryPath, destinationFileName);

			// The name is chosen before copying, so a file created at that path in between makes
			// the non-overwriting copy fail on every retry and finally throw.
			waitInVain_Move(sourceFilePath, destinationFilePath, overwrite);

			// Returns the name actually used, which differs from the requested one when renaming
			// happened.
			return destinationFileName;
		}

		#endregion "ファイルの移動"

		#region "ファイルの複製"

		/// <summary>
		/// ファイルを複製する（複製時に別名に出来る）
		/// </summary>
		/// <param name="sourceFilePath">複製するファイルの実体</param>
		/// <param name="destinationFolderPath">複製先のフォルダ名</param>
		/// <param name="overwrite">上書きしたいとき:true、上書きしたくないとき:false</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public string CopyFile(string sourceFilePath, string destinationDirectoryPath,
							   bool overwrite)
		{
			string destinationFileName = Path.GetFileName(sourceFilePath);
			return CopyFile(sourceFilePath, destinationDirectoryPath, destinationFileName,
							overwrite);
		}

		/// <summary>
		/// ファイルを複製する（複製時に別名に出来る）
		/// </summary>
		/// <param name="sourceFilePath">複製するファイルの実体</param>
		/// <param name="destinationDiurectoryPath">複製先のフォルダの名前の名前</param>
		/// <param name="destinationFileName">複製したファイルに付ける名前</param>
		/// <param name="overwrite">上書きしたいとき:true、上書きしたくないとき:false</param>
		/// <returns>複製結果のファイル名</returns>
		/// <remarks></remarks>
		public string CopyFile(string sourceFilePath, string destinationDirectoryPath, string destinationFileName, bool overwrite)
		{
			if (overwrite == false)
			{
				// Same renaming as MoveFile; the return value is the final file name, not the full
				// path.
				destinationFileName = Path.GetFileName(RenameFile(destinationDirectoryPath, destinationFileName, 2));
			}
			string destinationFilePath = Path.Combine(destinationDirectoryPath, destinationFileName);

			waitInVain_Copy(sourceFilePath, destinationFilePath, overwrite);

			return destinationFileName;
		}

		/// <summary>
		/// 回答用紙を一時フォルダにコピーする処理
		/// </summary>
		/// <param name="sourceFilePath">回答用紙画像のパス</param>
		/// <returns>回答用紙のパス</returns>
		public string CopyAnswerFile(string sourceFilePath)
		{
			string tempFolderPath = Path.GetTempPath();
			// The timestamp goes down to milliseconds, so two calls clash only within the same
			// millisecond; that case is still handled below.
			string time =DateTime.Now.ToString("yyyyMMddHHmmssfff");
			string answerFileName = "AnswerSheet_" + time + ".jpg";
			string destinationFilePath = Path.Combine(tempFolderPath, answerFileName);

            //万が一同じパスのファイルがあれば、処理を行い保存を行う
            if (File.Exists(destinationFilePath))
            {
                // Unlike the move and copy methods, this keeps RenameFile's full path, giving e.g.
                // "AnswerSheet_<time>_02.jpg" in the temp folder.
                destinationFilePath = RenameFile(tempFolderPath, answerFileName, 2);
            }

			//保存
			waitInVain_Copy(sourceFilePath, destinationFilePath, true);
			//パスを返す
			return destinationFilePath;
		}
		#endregion "ファイルの複製"

		#region "ファイルコピー及び移動補助"

		/// <summary>
		/// ファイル名を変えるためのメソッド
		/// </summary>
		/// <param name="newDirectoryPath">変えた名前のファイルを作製するディレクトリパス</param>
		/// <param name="sourceFileName">変える前のファイル名</param>
		/// <param name="startNum">ファイル名の添え字の番号の数を指定する（～_120とかだと120を指定する必要がある）</param>
		/// <returns>変えた後のファイルのパス</returns>
		/// <remarks></remarks>
		private string RenameFile(string directoryPath, string sourceFileName, int startNum)
		{
			//ファイルの名前
			string sourceFilePath = Path.Combine(directoryPath, sourceFileName);
			//ファイルパスから、添え字無しのファイルパスを算出する
			string tmpNewFilePath = Path.Combine(Path.GetDirectoryName(sourceFilePath), Path.GetFileNameWithoutExtension(sourceFilePath));
			//ファイル形態(.xlsxなど）
			string extension = Path.GetExtension(sourceFilePath);

			//同じ名前のファイルが無くなるまで最後に連番を付けてみる
			string newFilePath = sourceFilePath;
			int count = startNum;
			while (File.Exists(newFilePath))
			{
				// The number goes before the extension: with "report.xlsx" taken, this tries
				// "report_02.xlsx", then "report_03.xlsx", until a name is free. A free first name
				// is returned unchanged.
				newFilePath = tmpNewFilePath + count.ToString(suffix) + extension;
				count += 1;
			}

			return newFilePath;
		}

		/// <summary>
		/// 実際にファイルを移動しようとするメソッド（コピーした後に元ファイルを削除する）
		/// </summary>
		/// <param name="sourcePath">移動させるファイルの実体</param>
		/// <param name="destinationFilePath">移動先のファイルパス</param>
		/// <remarks></remarks>
		private void waitInVain_Move(string sourceFilePath, string destinationFilePath, bool overwrite)
		{
            //コピープラス残ファイルを消す処理で対応（ネットワーク介してファイルを移動移動できないみたい）
            waitInVain_Copy(sourceFilePath, destinationFilePath, overwrite);
            // The source is deleted only after the copy succeeded; if the copy throws after all
            // retries, the source stays in place.
            File.Delete(sourceFilePath);

			return;
		}

		/// <summary>
		/// 実際にファイルをコピーしようとするメソッド（複製に失敗したら少し待って、100回まで複製を試してみる）
		/// </summary>
		/// <param name="sourceFilePath">複製するファイルの実体</param>
		/// <param name="destinationFilePath">複製先のファイルパス</param>
		/// <param name="overwrite">上書きしたいとき:true、上書きしたくないとき:false</param>
		/// <remarks></remarks>
		private void waitInVain_Copy(string sourceFilePath, string destinationFilePath, bool overwrite)
		{
			// One first attempt plus up to 100 retries 10 ms apart, so a copy that keeps failing
			// throws its last error after 101 tries and at least about one second of waiting. With
			// overwrite false and an existing destination File.Copy fails every time, so that case
			// also ends in the throw.
			int delayMs = 10;
			int tryLimit = 100;

			int count = 0;
			while (true)
			{
				try
				{
					//複製処理
                    File.Copy(sourceFilePath, destinationFilePath, overwrite);
				}
				catch
				{
					//指定回数挑戦して、ファイルが複製出来なかったとき
					if (count >= tryLimit)
					{
						throw;
					}
					//複製できなかったときは、少し0.字凍結をしてから再度チェレンジ
					Thread.Sleep(delayMs);

					//指定回数移動を試したら再度挑戦する
					count += 1;

					//次の処理に直接飛ばすため、これ以下の処理の意味がない
					continue;

				}

				// Reached only after a successful copy.
				break;
			}

			return;
		}



		#endregion "ファイルコピー及び移動補助"

		#endregion "ファイルの移動・複製"

		#region "フォルダ"

		/// <summary>
		/// フォルダを作成する（別名で作成できる）
		/// </summary>
		/// <remarks></remarks>
		public string CreateFolder(string folderPath)
		{
			//確実に同名のフォルダが無いところを算出する
			folderPath = renameFolder(folderPath, 2);

			//ディレクトリを作成する
			Directory.CreateDirectory(folderPath);

			// Returns the path actually created, e.g. "D:\out_02" when "D:\out" already exists.
			return folderPath;
		}

		/// <summary>
		/// 同名のフォルダが無いフォルダパスを算出する（フォルダは作成しない）
		/// </summary>
		/// <remarks></remarks>
		public string EditFolder(string folderPath)
		{
			//確実に同名のフォルダが無いところを算出する
			folderPath = renameFolder(folderPath, 2);

			// Same computation as CreateFolder, but nothing is created, so the path may be taken
			// before the caller uses it.
			return folderPath;
		}

		/// <summary>
		/// baseFolderNameの後ろに(baseFolderName)_02,(baseFolderName)_100といった名前を付け、
		/// 同名のフォルダが存在しないフォルダパスを算出する
		/// </summary>
		/// <param name="sourceFolderPath">元のフォルダのパス</param>
		/// <param name="startNum">フォルダ名の添え字の番号の数を指定する（～_120とかだと120を指定する必要がある）</param>
		/// <returns>変えた後のフォルダのパス</returns>
		/// <remarks></remarks>
		private string renameFolder(string sourceFolderPath, int startNum)
		{
			//同じ名前のフォルダが無くなるまで最後に連番を付けてみる
			string folderPath = sourceFolderPath;
			int count = startNum;
			while (Directory.Exists(folderPath))
			{
				// The number is appended to the whole path: "C:\work\data" is followed by
				// "C:\work\data_02", "C:\work\data_03" and so on.
				folderPath = sourceFolderPath + count.ToString(suffix);
				count += 1;
			}

			return folderPath;
		}

		#region "フォルダ一覧検索"

		/// <summary>
		/// 指定したディレクトリの下にあるサブフォルダのパスを返す
		/// </summary>
		/// <param name="targetDirectoryPath">探したいディレクトリパス</param>
		/// <returns>targetDirectoryPathの下にある、サブフォルダのパス（なければ空）</returns>
		public static string[] GetSubFolders(string targetDirectoryPath)
		{
			List<string> subFolders = new List<string>();
			// Only immediate subdirectories are returned; copying them into a list neither filters
			// nor reorders them.
			string[] subDirPaths = System.IO.Directory.GetDirectories(targetDirectoryPath);
			foreach (string subDirPath in subDirPaths)
			{
				subFolders.Add(subDirPath);
			}
			return subFolders.ToArray();
		}

		/// <summary>
		/// 指定したディレクトリの下にあるサブフォルダのパスを返す
		/// </summary>
		/// <param name="targetDirectoryPath">探したいディレクトリパス</param>
		/// <param name="targetFileNames">サブフォルダの下にあるか確認したファイル名</param>
		/// <remarks></remarks>
		/// <returns>targetDirectoryPathの下にあるサブフォルダで、targetFileNamesが下にあるフォルダのパス群（なければ空）</returns>
		public static string[] GetSubFolders(string targetDirectoryPath, string targetFileNames)
		{
			List<string> subFolders = new List<string>();
			string[] subDirPaths = System.IO.Directory.GetDirectories(targetDirectoryPath);
			foreach (string subDirPath in subDirPaths)
			{
				//サブフォルダ下にファイルがあったら保存する
				string subFilePath = Path.Combine(subDirPath, targetFileNames);

				// A subdirectory is kept only when the named file sits directly inside it; deeper
				// files are not looked at.
				if (File.Exists(subFilePath))
				{
					subFolders.Add(subDirPath);
				}
			}
			return subFolders.ToArray();
		}

		#endregion "フォルダ一覧検索"

		#endregion "フォルダ"

		#region "ファイル一覧検索"

		/// <summary>
		/// 指定したフォルダ直下にあるファイルを返す
		/// </summary>
		/// <param name="targetPath">ファイルを探したいフォルダのパス</param>
		/// <returns>targetPathの直下にあるファイルのパス（なければ空）</returns>
		public string[] GetFiles(string targetPath)
		{
			// Returns full paths of files directly in the folder; a missing folder throws, unlike
			// the extension overloads below.
			return Directory.GetFiles(targetPath);
		}

		/// <summary>
		/// 指定した拡張子のファイルを、大文字小文字を区別せずに取得する
		/// </summary>
		/// <param name="targetFolderPath"></param>
		/// <param name="targetExtension"></param>
		/// <param name="searchOption"></param>
		/// <returns></returns>
		public static string[] GetFiles(string targetFolderPath, string targetExtension, System.IO.SearchOption searchOption)
		{
			// A single extension is wrapped in an array so both overloads share one filter.
			return GetFiles(targetFolderPath, new string[]{targetExtension},  searchOption);
		}
		
		public static string[] GetFiles(string targetFolderPath, IEnumerable<string> targetExtensions, System.IO.SearchOption searchOption)
		{
			if (System.IO.Directory.Exists(targetFolderPath))
			{
				// Each wanted extension has its dots removed and one leading dot added, so "csv",
				// ".csv" and "CSV" all match "report.Csv" in a case-insensitive comparison with
				// Path.GetExtension. searchOption decides whether subfolders are searched.
				return System.IO.Directory.GetFiles(targetFolderPath, "*", searchOption).Where(path => targetExtensions.Select(ext => "." + ext.Replace(".","")).Contains(System.IO.Path.GetExtension(path), StringComparer.OrdinalIgnoreCase)).ToArray();
			}
			// A missing folder gives an empty array instead of an exception.
			return new string[0];
		}

		public static bool CheckFileWritable(string filePath)
		{
			// A missing file counts as writable; an existing one is writable only if it can be
			// opened for writing right now, so a file locked elsewhere or marked read-only gives
			// false.
			if (System.IO.File.Exists(filePath))
			{
				try
				{
					using (var fs = System.IO.File.OpenWrite(filePath))
					{
						fs.Close();
					}
				}
				catch
				{
					return false;
				}
			}
			return true;
		}

		public static bool CheckUsableFilename(string filename)
		{
			var badchars = System.IO.Path.GetInvalidFileNameChars();
			// True when the name contains none of the characters from
			// Path.GetInvalidFileNameChars; a null name throws.
			if (filename.IndexOfAny(badchars) < 0)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// tryLimit回繰り返して、ファイルが消せなかったら例外を投げる（根本的な原因がわからないので仕方ないみたいです。）
		/// </summary>
		/// <param name="filepath"></param>
		/// <param name="tryLimit">削除するリトライの最大回数</param>
		public void DeleteFileRepeatUntilSuccess(string filepath, int tryLimit = 100)
		{
			int repeatCount = 0;
			// The loop ends as soon as the file is gone, so a missing file returns at once. Failed
			// deletes are retried immediately with no pause; after tryLimit retries (101 attempts
			// with the default) the last exception is thrown.
			while (System.IO.File.Exists(filepath))
			{
				try
				{
					System.IO.File.Delete(filepath);
				}
				catch (Exception ex)
				{
					if (repeatCount < tryLimit)
					{
						repeatCount++;
						continue;
					}

					throw ex;
				}
			}
		}


		#endregion "ファイル一覧検索"

		~FileControler()
		{
			// Dispose(false) changes nothing, since only the disposing branch sets the flag.
			Dispose(false);
		}

		public void Dispose()
		{
			//必要なときにユーザーで消してもらいましょう
			Dispose(true);
			GC.SuppressFinalize(this);

		}

		/// <summary>
		/// Releases nothing; disposing only marks the instance as disposed, and no other member
		/// reads that flag.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					//今まではエクセル以外特に何も消してなかったから、何も消さない
					//何かあった時は、ここで消してねー
					disposed = true;

				}
			}
		}


		#region "データバックアップ処理"

		/// <summary>
		/// ログ出力先のフォルダパスを取得する（保存先フォルダが無い場合はデスクトップ）
		/// </summary>
		/// <param name="rootPath">保存先フォルダのパス</param>
		/// <returns>ログ出力先のフォルダパス</returns>
		private static string GetLogDirectoryPath(string rootPath)
		{
			string logDirectoryPath = rootPath;
			// An existing root "D:\save" gives "D:\save\Log"; a null or missing root gives the
			// desktop's Log folder. The Log folder is not created here.
			if (logDirectoryPath == null || Directory.Exists(logDirectoryPath) == false)
			{
				logDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			}
			return Path.Combine(logDirectoryPath, "Log");
		}

		/// <summary>
		/// ユニット機能用のデータバックアップ。
		/// 保存ロジック、正規化ロジックをリリース単位のフォルダ直下で使っているのをバックアップする。
		/// 指定したフォルダ内にバックアップフォルダを作成し、そこにバックアップ画像をコピーする
		/// </summary>
		public static void SaveDataBackupData(string rootSaveDirectoryPath, string backupInfo = null)
		{
			//設定値から保存先フォルダパスを取得する
			string backUpDir = rootSaveDirectoryPath;

			//データバックアップ用ディレクトリパスを作成する
			backUpDir = Path.Combine(backUpDir, "BackUpData");

			//ディレクトリが存在しないとき、予税し生成する
			if (Directory.Exists(backUpDir) == false)
			{
				// If BackUpData cannot be created, the error is logged and no backup is taken.
				try
				{
					Directory.CreateDirectory(backUpDir);
				}
				catch (Exception e)
				{
					//バックアップ用フォルダ生成で失敗したら処理しない
                    OutputException.OutputExceptionFile(e, GetLogDirectoryPath(rootSaveDirectoryPath), true);

					return;
				}
			}



			//取得元のファイルのパスを取得する
			string[] filePathArray = Directory.GetFiles(rootSaveDirectoryPath);

			//指定した親ディレクトリ内にバックアップフォルダを作成する
			string bkupFolderPath;

			// The folder is named after the current second; if that name and the suffixes _1 to
			// _50 all exist, createDataBackupFolder returns the existing "_50" path without
			// creating anything, and the files below are copied into that folder.
			try
			{
				//バックアップフォルダを作成した結果のパスを取得する
				createDataBackupFolder(backUpDir, out bkupFolderPath);
			}
			catch (Exception e)
			{
                //バックアップ用フォルダ生成で失敗したら処理しない
                OutputException.OutputExceptionFile(e, GetLogDirectoryPath(rootSaveDirectoryPath), true);

                return;
			}


			//バックアップフォルダにバックアップファイルをコピーする
			foreach (string filePath in filePathArray)
			{
				//コピー先ファイルパス
				string copyStFilePath = Path.Combine(bkupFolderPath, Path.GetFileName(filePath));

				//ファイルをコピーする。エラーなら規定値に処理を行う。
				try
				{
					// Only files directly in the root are copied, not subfolders, and same-named
					// files in the backup folder are overwritten. The first failing copy is logged
					// and stops the backup, keeping the files copied so far.
					System.IO.File.Copy(filePath, copyStFilePath, true);
				}
				catch (Exception e)
				{
                    //バックアップファイルのコピーで失敗したら処理しない
                    OutputException.OutputExceptionFile(e, GetLogDirectoryPath(rootSaveDirectoryPath), true);

                    return;
				}
			}

            //フリーフォーマット判定データのバックアップ
            try
			{
                // Fills a FreeFormat subfolder from DiagnosticsData's file list; a failure here
                // still leaves the plain file copies above.
                string[] filePaths = DiagnosticsData.GetFreeFormatFilepaths(rootSaveDirectoryPath);
                CopyFreeFormatFiles(bkupFolderPath, filePaths);
            }
			catch (Exception e)
			{
                //フリーフォーマット判定データのバックアップで失敗したら処理しない
                OutputException.OutputExceptionFile(e, GetLogDirectoryPath(rootSaveDirectoryPath), true);

                return;
            }

            //バックアップ作業の備考を出力する場合
            if (string.IsNullOrEmpty(backupInfo) == false)
			{
				// Appends the note to a "backupinfo" file in the backup folder in Shift_JIS; null
				// or empty backupInfo writes nothing. This write has no try, so its errors reach
				// the caller.
				using (StreamWriter sw = new StreamWriter(Path.Combine(bkupFolderPath, "backupinfo"), true, System.Text.Encoding.GetEncoding("Shift_JIS")))
				{
					sw.WriteLine(backupInfo);
					sw.Close();
				}
			}

		}


		/// <summary>
		/// フリーフォーマット判定用ファイルのコピー処理
		/// </summary>
		/// <param name="tmpDirectory">バックアップ先親ディレクトリ</param>
		/// <param name="sourceFiles">逆正規化に使用しているファイル</param>
		/// <remarks></remarks>
		public static void CopyFreeFormatFiles(string tmpDirectory, string[] sourceFiles)
		{
			// The FreeFormat folder is created even when sourceFiles is null. Copies do not
			// overwrite, so two sources with the same file name make the second copy throw.
			string targetFolderPath = Path.Combine(tmpDirectory, "FreeFormat");
			Directory.CreateDirectory(targetFolderPath);
			if (sourceFiles == null)
			{
				return;
			}

			foreach (var item in sourceFiles)
			{
				File.Copy(item, Path.Combine(targetFolderPath, Path.GetFileName(item)));
			}
		}

		/// <summary>
		/// 指定した親ディレクトリ内に
		/// YYYYMMDD_hhmmssというフォルダを生成する。
		/// </summary>
		/// <param name="parentDirecoty">データバックアップを生成する親ディレクトリ</param>
		/// <param name="savedDirectory">YYYYMMDD_hhmmssが代入される</param>
		/// <remarks></remarks>
		private static void createDataBackupFolder(string parentDirecoty, out string backupDirectory)
		{
			//同名のディレクトリがあるか（バックアップ取り損ね防止策）
			string shortDirName = DateTime.Now.ToString("yyyyMMdd_HHmmss");
			// Names have one-second resolution (yyyyMMdd_HHmmss), so backups within the same
			// second get "_1", "_2" and so on appended.
			backupDirectory = Path.Combine(parentDirecoty, shortDirName);

			if (Directory.Exists(backupDirectory))
			{
				int count = 1;
				while (true)
				{
					backupDirectory = Path.Combine(parentDirecoty, shortDirName + "_" + count.ToString());

					if (Directory.Exists(backupDirectory))
					{
						//50回続けて同名のファイルが有るのは不正と判断する（現状の処理速度では、延々と有る可能性は無いと思われる）
						if (count == 50)
						{
							// After 50 collisions, backupDirectory is left pointing at the
							// existing "_50" folder and nothing is created.
							return;
						}
						//もし仮に存在したら+1加算する
						count += 1;
					}
					else
					{
						//無いことを確認出来たら抜ける
						//フォルダ生成
						Directory.CreateDirectory(backupDirectory);
						return;
					}
				}
			}
			else
			{
				//無いことを確認出来たら抜ける
				//フォルダ生成
				Directory.CreateDirectory(backupDirectory);
				return;
			}
		}

		/// <summary>
		/// バックアップフォルダ一覧から、[backupDay]日以上前のバックアップを削除。
		/// ただし[backupDay]日以上前のバックアップのうち、新しいものからoldBackupCount個は残す
		/// </summary>
		/// <param name="backupDay">バックアップデータを保存する日数</param>
		/// <param name="oldBackupCount">指定した日数より前のバックアップのうち、削除せず保管するバックアップ数</param>
		public static void DeleteBackupData(string rootSaveDirectoryPath, int backupDay = 7, int oldBackupCount = 5)
		{
			// Stored for RemoveAttribute_Readonly, which takes no root and needs it to find the
			// log folder.
			RootSaveDirectoryPath = rootSaveDirectoryPath;
			//ディレクトリパス文字列を作成する
			string backUpDir = Path.Combine(rootSaveDirectoryPath, "BackUpData");

			//ディレクトリが存在するか
			if (Directory.Exists(backUpDir))
			{
				//更新時刻の新しい順にソートされたディレクトリ配列を代入する
				List<string> backupFilders = Directory.GetDirectories(backUpDir, "*", SearchOption.TopDirectoryOnly)
              .OrderByDescending(directoryPath => Directory.GetLastWriteTime(directoryPath).Date)
              .ThenByDescending(directoryPath => Directory.GetLastWriteTime(directoryPath).TimeOfDay)
              .ToList();


				//現在の時間を取得する
				DateTime nowDate = DateTime.Now;
				//指定のディレクトリパスのディレクトリがすべて削除対象に該当したら、
				//フォルダが無くなるのはバックアップできていないから抑止
				int oldBackups = 0;
				// Folders are visited newest first by last write time, but age is judged by
				// creation time. Those created more than backupDay days ago are old; the first
				// oldBackupCount old ones met are kept, later ones deleted. With the defaults and
				// eight old folders, the five most recently written stay and three go; newer
				// folders are neither touched nor counted.
				foreach (string backupFolderPath in backupFilders)
				{
					//ディレクトリ作成日を取得する
					DateTime createDateTime = Directory.GetCreationTime(backupFolderPath);

					//現在の時間よりbackupDay日前の時刻をを取得する
					DateTime borderDateTiem = nowDate.AddDays(-backupDay);

					//ディレクトリ作成日がbackupDayより古いなら削除する
					if (createDateTime < borderDateTiem)
					{
						// oldBackups counts old folders already passed, so deletion starts at the
						// (oldBackupCount + 1)-th old folder; an oldBackupCount of 0 deletes every
						// old folder.
						if (oldBackupCount <= oldBackups)
						{
							try
							{
								//指定のフォルダの読み取り専用属性を削除
								RemoveAttribute_Readonly(backupFolderPath);
								//指定のフォルダ以下のフォルダの読み取り専用属性も削除
								foreach (string subFolderPath in Directory.GetDirectories(backupFolderPath, "*", SearchOption.TopDirectoryOnly))
								{
									// Only the folder and its direct subfolders have the read-only
									// flag cleared before the recursive delete; files and deeper
									// folders keep theirs.
									RemoveAttribute_Readonly(subFolderPath);
								}

								//バックアップフォルダ削除
								Directory.Delete(backupFolderPath, true);
							}
							catch (Exception e)
							{
                                //バックアップフォルダの削除で失敗したら処理しない
                                OutputException.OutputExceptionFile(e, GetLogDirectoryPath(rootSaveDirectoryPath), true);
                                // A failed delete is logged and ends the pass, so later old
                                // folders stay until the next call.
                                return;
							}
						}

						//古いバックアップを1つ数える
						oldBackups++;
						continue;
					}
				}
			}
		}

		public static void RemoveAttribute_Readonly(string targetPath)
		{
			// Errors are logged to the folder derived from RootSaveDirectoryPath and swallowed, so
			// the caller goes on even when the flag stays set.
			try
			{
				DirectoryInfo directory = new DirectoryInfo(targetPath);
				//読み取り専用属性の場合は、削除する
				if ((directory.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					// Assigning Normal replaces every attribute, so flags such as Hidden are
					// cleared along with ReadOnly.
					directory.Attributes = FileAttributes.Normal;
				}
			}
			catch (Exception e)
			{
				//属性の削除で失敗してもログを出力して処理を続行する
				OutputException.OutputExceptionFile(e, "属性の削除中にエラーが発生しましたが、処理を続行しました。" + "\r\n" + e.ToString(), GetLogDirectoryPath(RootSaveDirectoryPath));
			}
		}
		#endregion //データバックアップ処理

	}
}
