/*
 * Copies a directory tree recursively. The destination is created when missing and given the
 * source's attributes. Each file is copied with overwrite, and each subdirectory is handled by a
 * recursive call.
 */
using System.IO;

namespace Core
{
    /// <summary>
    /// ディレクトリをコピーする
    /// </summary>
    public class DirectoryCopier
    {
        // 引数：コピー対象etc.., コピー先
        public static void CopyDirectory(string sourceDirName, string destDirName)
        {
            // 引数のコピー先ディレクトリがなかったら作る
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
                // Attributes are copied only when the directory is created here, so an existing
                // destination keeps its own attributes.
                File.SetAttributes(destDirName, File.GetAttributes(sourceDirName));
            }
            // ディレクトリの最後が\でなければ\をつける
            if (destDirName[destDirName.Length - 1] != Path.DirectorySeparatorChar)
                destDirName = destDirName + Path.DirectorySeparatorChar;
            // コピー先のディレクトリにファイルをコピー
            string[] files = Directory.GetFiles(sourceDirName);
            foreach (string file in files)
                File.Copy(file, destDirName + Path.GetFileName(file), true);
            // コピー先のディレクトリに再帰を使ってディレクトリをコピー
            string[] dirs = Directory.GetDirectories(sourceDirName);
            // Each child directory keeps its name under the destination, so nested folders are
            // rebuilt depth-first.
            foreach (string dir in dirs)
                CopyDirectory(dir, destDirName + Path.GetFileName(dir));
        }
    }
}
