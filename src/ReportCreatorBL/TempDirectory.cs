/*
 * Creates and clears the report creator's scratch folders under the user's temp path: work folders
 * for unpacking and building reports, and output folders for finished ones. Each Create method
 * makes a new folder with a GUID or timestamp name, so separate runs do not share a folder, and
 * returns its path. DeleteOutputTempDirectories clears only output folders, never work folders.
 */
using System;
using System.IO;

namespace ReportCreatorBL
{
    /// <summary>
    /// 帳票作成で使う一時フォルダ。すべて %TEMP%\ReportCreator の下に作ります。
    /// work: 帳票定義(zip)を展開して作成に使うフォルダ、output: 作成した帳票を出力先へ写す前に置くフォルダ。
    /// </summary>
    public static class TempDirectory
    {
        private static string RootDirectoryPath
        {
            get { return Path.Combine(Path.GetTempPath(), "ReportCreator"); }
        }

        private static string WorkDirectoryPath
        {
            get { return Path.Combine(RootDirectoryPath, "work"); }
        }

        private static string OutputDirectoryPath
        {
            get { return Path.Combine(RootDirectoryPath, "output"); }
        }

        private static string CreateDirectory(string path)
        {
            // Directory.CreateDirectory also creates any missing parents (ReportCreator, work or
            // output) and does nothing if the folder already exists.
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>作成用一時出力フォルダを新しく作り、そのパスを返します。</summary>
        public static string CreateTempDirectory()
        {
            return CreateDirectory(Path.Combine(WorkDirectoryPath, Guid.NewGuid().ToString("N")));
        }

        /// <summary>一括出力用の作成用一時フォルダを作ります。フォルダ名はzipファイル名(拡張子なし)です。</summary>
        public static string CreateZipTempDirectory(string zipFileName)
        {
            // The GUID level keeps the zip-named folder unique: two exports both named class1 go
            // to work\{guid1}\class1 and work\{guid2}\class1.
            return CreateDirectory(Path.Combine(WorkDirectoryPath, Guid.NewGuid().ToString("N"), zipFileName));
        }

        /// <summary>出力用一時フォルダを新しく作り、そのパスを返します。</summary>
        public static string CreateOutputTempDirectory()
        {
            return CreateDirectory(Path.Combine(OutputDirectoryPath, Guid.NewGuid().ToString("N")));
        }

        /// <summary>出力用一時フォルダを作成日時の名前(yyyyMMddHHmmssfff)で作ります。同じ名前があれば連番を付けます。</summary>
        public static string CreateOutputTempDirectory_Now()
        {
            string path = Path.Combine(OutputDirectoryPath, DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            string newPath = path;
            // Two calls in the same millisecond would get the same name; the second then gets that
            // name plus _1, and a third gets _2.
            for (int i = 1; Directory.Exists(newPath); i++)
            {
                newPath = path + "_" + i;
            }
            return CreateDirectory(newPath);
        }

        /// <summary>出力用一時フォルダをすべて削除します。使用中で消せないフォルダは残します。</summary>
        public static void DeleteOutputTempDirectories()
        {
            if (!Directory.Exists(OutputDirectoryPath))
            {
                return;
            }
            foreach (string directoryPath in Directory.GetDirectories(OutputDirectoryPath))
            {
                try
                {
                    Directory.Delete(directoryPath, true);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>フォルダの中身をすべて別のフォルダへ写します。</summary>
        public static void DirectoryCopy(string sourcePath, string destinationPath)
        {
            Core.DirectoryCopier.CopyDirectory(sourcePath, destinationPath);
        }

        /// <summary>帳票の出力先にする出力用一時フォルダを作り、そのパスを返します。</summary>
        public static string SetOutputTempDirectory()
        {
            // Each call creates a new GUID-named folder rather than reusing the one from an
            // earlier call.
            return CreateOutputTempDirectory();
        }
    }
}
