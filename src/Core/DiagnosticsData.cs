/*
 * Gathers diagnostic material for the program and packs it into a zip. The Get… methods list files
 * in the Log, FreeFormat, StringConvertPattern and Nordero folders under a data root, and in the
 * user config directory. The four root-based methods return null when a folder is absent.
 * WriteDiagInfo appends the sizes of those lists and the About text to a text file. The Copy…
 * methods place the listed files into a temp folder laid out as Log, RootSaveDirectory (with
 * FreeFormat, StringConvertPattern and Nordero inside it) and local_drasanor_app, optionally
 * leaving out .SSDATA files. SaveZip_Folder compresses a folder's contents into a zip with
 * Shift_JIS entry names.
 */
using System.IO;
using System.Reflection;
using System.Text;

using Ionic.Zip;
using Ionic.Zlib;

namespace Core
{
    /// <summary>
    /// 診断情報
    /// </summary>
    public static class DiagnosticsData
    {
        /// <summary>
        /// ログファイルのファイスパス一覧を返す
        /// </summary>
        /// <param name="applicationRootSaveDirectoryPath">{0}データ保存ルートディレクトリ</param>
        /// <returns>ログファイルのファイルパス配列</returns>
        public static string[] GetLogfilepaths(string applicationRootSaveDirectoryPath)
        {
            // データ保存ルートディレクトリが存在しない場合はnull
            if (applicationRootSaveDirectoryPath == null ||
                !Directory.Exists(applicationRootSaveDirectoryPath))
            {
                // A missing root gives null rather than an empty array. WriteDiagInfo and the
                // Copy… methods in this class accept null as "no files".
                return null;
            }

            var logDirectoryPath = Path.Combine(applicationRootSaveDirectoryPath, "Log");

            // データ保存ルートディレクトリ配下にログファイル情報が無い場合はnull
            if (Directory.Exists(logDirectoryPath))
            {
                // Only files directly in Log are listed, not files in its subfolders. An existing
                // but empty folder gives an empty array, not null.
                return Directory.GetFiles(logDirectoryPath);
            }

            return null;
        }

        /// <summary>
        /// local_drasanor_app配下のファイスパス一覧を返す
        /// </summary>
        /// <returns>local_drasanor_app配下のファイルパス配列</returns>
        public static string[] GetLocalScantAppFilepaths()
        {
            // The config directory is found from the entry program's file name without its
            // extension, so a different host executable looks in a different directory.
            // Directory.GetFiles throws if that directory does not exist, instead of returning
            // null like the methods around it.
            var executingassembly = Assembly.GetEntryAssembly().Location;
            var executingFilename = Path.GetFileNameWithoutExtension(executingassembly);
            var returnvalue = ConfigControler.GetUserConfigDirectoryPath(executingFilename);
            return Directory.GetFiles(returnvalue);
        }

        /// <summary>
        /// データ保存ルートディレクトリ配下のフリーフォーマットファイスパス一覧を返す
        /// </summary>
        /// <param name="applicationRootSaveDirectoryPath">{0}データ保存ルートディレクトリ</param>
        /// <returns>データ保存ルートディレクトリ配下のフリーフォーマットファイルパス配列</returns>
        public static string[] GetFreeFormatFilepaths(string applicationRootSaveDirectoryPath)
        {
            // データ保存ルートディレクトリが存在しない場合はnull
            if (applicationRootSaveDirectoryPath == null ||
                !Directory.Exists(applicationRootSaveDirectoryPath))
            {
                return null;
            }

            // Same null rules as GetLogfilepaths, applied to the FreeFormat folder under the root.
            var directoryPath = Path.Combine(applicationRootSaveDirectoryPath, "FreeFormat");

            // データ保存ルートディレクトリ配下に該当情報が無い場合はnul
            if (Directory.Exists(directoryPath))
            {
                // Only the top level of FreeFormat is listed, with every extension included.
                return Directory.GetFiles(directoryPath);
            }

            return null;
        }

        /// <summary>
        /// データ保存ルートディレクトリ配下の文字列変換パターンファイスパス一覧を返す
        /// </summary>
        /// <param name="applicationRootSaveDirectoryPath">{0}データ保存ルートディレクトリ</param>
        /// <returns>データ保存ルートディレクトリ配下の文字列変換パターンファイルパス配列</returns>
        public static string[] GetSringConvertPatternFilepaths(string applicationRootSaveDirectoryPath)
        {
            // データ保存ルートディレクトリが存在しない場合はnull
            if (applicationRootSaveDirectoryPath == null ||
                !Directory.Exists(applicationRootSaveDirectoryPath))
            {
                return null;
            }

            // Same null rules, applied to StringConvertPattern. Only its top level is listed.
            var directoryPath = Path.Combine(applicationRootSaveDirectoryPath, "StringConvertPattern");

            // データ保存ルートディレクトリ配下に該当情報が無い場合はnul
            if (Directory.Exists(directoryPath))
            {
                return Directory.GetFiles(directoryPath);
            }

            return null;
        }

        /// <summary>
        /// データ保存ルートディレクトリ配下のNorderoフォルダのファイスパス一覧を返す
        /// </summary>
        /// <param name="applicationRootSaveDirectoryPath">{0}データ保存ルートディレクトリ</param>
        /// <returns>データ保存ルートディレクトリ配下のNorderoフォルダのファイルパス配列</returns>
        public static string[] GetNorderoFilepaths(string applicationRootSaveDirectoryPath)
        {
            // データ保存ルートディレクトリが存在しない場合はnull
            if (applicationRootSaveDirectoryPath == null ||
                !Directory.Exists(applicationRootSaveDirectoryPath))
            {
                return null;
            }

            // Nordero files are listed whatever their extension. The .SSDATA filter is applied
            // later, in CopyNorderoFiles.
            var directoryPath = Path.Combine(applicationRootSaveDirectoryPath, "Nordero");

            // データ保存ルートディレクトリ配下に該当情報が無い場合はnul
            if (Directory.Exists(directoryPath))
            {
                return Directory.GetFiles(directoryPath);
            }

            return null;
        }

        /// <summary>
        /// 指定ファイスに診断情報を出力する
        /// （追記モードで出力）
        /// </summary>
        /// <param name="diagInfoFilepath">診断情報ファイルのファイルパス</param>
        /// <param name="logFilepaths">ログファイルパス一覧</param>
        /// <param name="rootSaveDirFilepaths">データ保存ルートディレクトリ配下のファイルパス一覧</param>
        /// <param name="localDrasanorAppFilepaths">local_drasanor_app配下のファイルパス一覧</param>
        /// <param name="freeFormatFiles">フリーフォーマットファイルパス一覧</param>
        /// <param name="stringConvertPatternFiles">文字列変換パターンファイルパス一覧</param>
        /// <param name="outputSSDATA">SSDATA出力フラグ（下記参照）
        /// true: local_drasanor_app配下のフォルダに含まれるSSDATAも含めたログ・設定ファイルを出力
        /// false: local_drasanor_app配下のフォルダに含まれるSSDATAを含めない、ログ・設定ファイルを出力
        /// </param>
        public static void WriteDiagInfo
        (
            string diagInfoFilepath,
            string[] logFilepaths, string[] rootSaveDirFilepaths, string[] localDrasanorAppFilepaths, string[] freeFormatFiles, string[] stringConvertPatternFiles, 
            bool outputSSDATA
        )
        {
            // The file is opened in append mode and created if it is absent. Repeated calls
            // therefore add another block to the same file instead of replacing it. The text is
            // written as Shift_JIS.
            using (var sw = new StreamWriter(diagInfoFilepath, true, Encoding.GetEncoding("Shift_JIS")))
            {
                sw.Write("ログファイル件数：");
                // A null list is written as 0, which matches the null the Get… methods return for
                // an absent folder. For example, a Log folder holding 4 files gives "ログファイル件数：4件".
                if (logFilepaths == null)
                {
                    sw.Write("0");
                }
                else
                {
                    sw.Write(logFilepaths.Length);
                }
                sw.WriteLine("件");


                // The count is the length of whatever array the caller passes, so it reflects how
                // that list was built, not a fresh scan of the disk.
                sw.Write("データ保存先ファイル件数：");
                if (rootSaveDirFilepaths == null)
                {
                    sw.Write("0");
                }
                else
                {
                    sw.Write(rootSaveDirFilepaths.Length);
                }
                sw.WriteLine("件");


                sw.Write("LocalDrasanorAppファイル件数：");
                if (localDrasanorAppFilepaths == null)
                {
                    sw.Write("0");
                }
                else
                {
                    sw.Write(localDrasanorAppFilepaths.Length);
                }
                sw.WriteLine("件");
                
                sw.Write("FreeFormatファイル件数：");
                if (freeFormatFiles == null)
                {
                    sw.Write("0");
                }
                else
                {
                    sw.Write(freeFormatFiles.Length);
                }
                sw.WriteLine("件");

                sw.Write("StringConvertPatternファイル件数：");
                if (stringConvertPatternFiles == null)
                {
                    sw.Write("0");
                }
                else
                {
                    sw.Write(stringConvertPatternFiles.Length);
                }
                sw.WriteLine("件");


                sw.Write("詳細出力：");
                // Writes True or False for the flag. The flag changes nothing else in this method.
                sw.WriteLine(outputSSDATA.ToString());

                sw.WriteLine();

                // The About text follows a blank line and closes the block, so several appended
                // blocks stay separated.
                var about = AboutText.getAboutText(false);
                sw.WriteLine(about);
            }
        }

        /// <summary>
        /// ログファイルを一時フォルダ配下にコピーする
        /// </summary>
        /// <param name="tmpDirectory">一時フォルダ</param>
        /// <param name="sourceLogFiles">ログファイルパス一覧</param>
        /// <remarks>
        /// 対象一時フォルダ
        /// +---Log
        /// +---RootSaveDirectory
        /// +---freeFormat
        /// +---local_drasanor_app
        /// </remarks>
        public static void CopyLogFilesToTmpDirectory(string tmpDirectory, string[] sourceLogFiles)
        {
            // The target folder is created before the null check, so Log exists in the temp tree
            // even when there are no log files. CreateDirectory does nothing if the folder is
            // already there.
            var copyTargetFolder = Path.Combine(tmpDirectory, "Log");
            Directory.CreateDirectory(copyTargetFolder);

            if (sourceLogFiles == null)
            {
                return;
            }

            foreach (var f in sourceLogFiles)
            {
                // File.Copy without an overwrite flag throws if the file already exists. Copying
                // into the same temp folder twice therefore fails on the first repeated name.
                File.Copy(f, Path.Combine(copyTargetFolder, Path.GetFileName(f)));
            }
        }

        /// <summary>
        /// ルート保存ディレクトリ配下のファイルを一時フォルダ配下にコピーする
        /// SSDATA出力フラグにより、SSDATAファイルを出力するかを決める
        /// </summary>
        /// <param name="tmpDirectory">一時フォルダ</param>
        /// <param name="sourceFiles">ルート保存ディレクトリ配下のファイルパス一覧</param>
        /// <remarks>
        /// 対象一時フォルダ
        /// +---Log
        /// +---RootSaveDirectory
        /// +---FreeFormat
        /// +---local_drasanor_app
        /// </remarks>
        public static void CopyRootSaveDirecotyFilesToTmpDirectory(string tmpDirectory, string[] sourceFiles, bool copySSDATA)
        {
            // RootSaveDirectory is created even when sourceFiles is null, so the subfolder copies
            // below always have a parent.
            var copyTargetFolder = Path.Combine(tmpDirectory, "RootSaveDirectory");
            Directory.CreateDirectory(copyTargetFolder);

            if (sourceFiles == null)
            {
                return;
            }

            foreach (var f in sourceFiles)
            {
                // The extension test is an exact, case-sensitive match. When copySSDATA is false,
                // only names ending in upper-case ".SSDATA" are held back, and every other file is
                // copied.
                switch (Path.GetExtension(f))
                {
                    case ".SSDATA":
                        if (copySSDATA)
                        {
                            File.Copy(f, Path.Combine(copyTargetFolder, Path.GetFileName(f)));
                        }

                        break;

                    default:
                        // Every file not ending in ".SSDATA" is copied, including files with no
                        // extension.
                        File.Copy(f, Path.Combine(copyTargetFolder, Path.GetFileName(f)));
                        break;
                }
            }
        }

        public static void CopyFreeFormatFiles(string tmpDirectory, string[] sourceFiles)
        {
            // The three-part Path.Combine nests this folder under RootSaveDirectory, and
            // CreateDirectory makes both levels if needed. This method can therefore run before or
            // after CopyRootSaveDirecotyFilesToTmpDirectory.
            var copyTargetFolder = Path.Combine(tmpDirectory, "RootSaveDirectory", "FreeFormat");
            Directory.CreateDirectory(copyTargetFolder);

            if (sourceFiles == null)
            {
                return;
            }

            foreach (var f in sourceFiles)
            {
                // Free-format files are copied whatever their extension; no SSDATA filter applies
                // here.
                File.Copy(f, Path.Combine(copyTargetFolder, Path.GetFileName(f)));
            }
        }

        public static void CopyStringConvertPatternFiles(string tmpDirectory, string[] sourceFiles)
        {
            // Same layout rule as CopyFreeFormatFiles, placed under
            // RootSaveDirectory\StringConvertPattern.
            var copyTargetFolder = Path.Combine(tmpDirectory, "RootSaveDirectory", "StringConvertPattern");
            Directory.CreateDirectory(copyTargetFolder);

            if (sourceFiles == null)
            {
                return;
            }

            foreach (var f in sourceFiles)
            {
                // String-pattern files are copied with no extension filter and, as elsewhere,
                // throw on a name that already exists.
                File.Copy(f, Path.Combine(copyTargetFolder, Path.GetFileName(f)));
            }
        }

        public static void CopyLocalDrasanorAppFilesToTmpDirectory(string tmpDirectory, string[] sourceFiles, bool copySSDATA)
        {
            // local_drasanor_app sits beside Log and RootSaveDirectory, not inside
            // RootSaveDirectory.
            var copyTargetFolder = Path.Combine(tmpDirectory, "local_drasanor_app");
            Directory.CreateDirectory(copyTargetFolder);

            if (sourceFiles == null)
            {
                return;
            }

            foreach (var f in sourceFiles)
            {
                switch (Path.GetExtension(f))
                {
                    // Same case-sensitive ".SSDATA" rule as the root save directory copy,
                    // controlled by this call's own copySSDATA argument.
                    case ".SSDATA":
                        if (copySSDATA)
                        {
                            File.Copy(f, Path.Combine(copyTargetFolder, Path.GetFileName(f)));
                        }

                        break;

                    default:
                        File.Copy(f, Path.Combine(copyTargetFolder, Path.GetFileName(f)));
                        break;
                }
            }
        }

        public static void CopyNorderoFiles(string tmpDirectory, string[] sourceFiles, bool copySSDATA)
        {
            // Nordero files go under RootSaveDirectory\Nordero and keep the .SSDATA filter, unlike
            // the free-format and string-pattern copies.
            var copyTargetFolder = Path.Combine(tmpDirectory, "RootSaveDirectory", "Nordero");
            Directory.CreateDirectory(copyTargetFolder);

            if (sourceFiles == null)
            {
                return;
            }

            foreach (var f in sourceFiles)
            {
                switch (Path.GetExtension(f))
                {
                    case ".SSDATA":
                        if (copySSDATA)
                        {
                            File.Copy(f, Path.Combine(copyTargetFolder, Path.GetFileName(f)));
                        }

                        break;

                    default:
                        File.Copy(f, Path.Combine(copyTargetFolder, Path.GetFileName(f)));
                        break;
                }
            }
        }

        /// <summary>
        /// ダンプジップ出力
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="zipFilePath"></param>
        public static void SaveZip_Folder(string folder, string zipFilePath, string password = "")
        {
            // Entry names use Shift_JIS, as in DataBackUpper.SaveZip64.
            using (var zip = new ZipFile(Encoding.GetEncoding("shift_jis")))
            {
                // The password is set only when one is given. Unlike SaveZip64, there is no
                // character check here and no Zip64 option, so the archive keeps the ordinary zip
                // size limits.
                if (!string.IsNullOrEmpty(password)) zip.Password = password;

                // 圧縮レベル
                zip.CompressionLevel = CompressionLevel.Level9;
                // A threshold of -1 turns off parallel deflate, as in SaveZip64.
                zip.ParallelDeflateThreshold = -1L;
                // The empty directory-in-archive argument puts the folder's contents at the
                // archive root instead of under the folder's own name.
                zip.AddDirectory(folder, "");
                zip.Save(zipFilePath);
            }
        }
    }
}
