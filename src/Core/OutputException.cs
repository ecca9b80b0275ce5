/*
 * Writes error text to log files named with a fixed prefix and the current time to the second, and
 * returns each file's full path. Each public overload builds that path and passes it to SaveFile.
 * SaveFile creates the folder if needed and then appends a header from AboutText.getAboutText, a
 * blank line and the text.
 */
using System;
using System.IO;

namespace Core
{
    public class OutputException
    {
        /// <summary>
        /// エラーファイルを出力する
        /// </summary>
        /// <param name="ex">例外</param>
        /// <returns>出力したファイルの絶対パス</returns>
        public static string OutputExceptionFile(Exception ex)
        {
            // エラーファイル出力先(デスクトップ)
            var directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The folder defaults to the current user's desktop.
            return OutputExceptionFile(ex, directoryPath);
        }

        public static string OutputExceptionFile(Exception ex, string directoryPath, bool writeExceptionToLog = true)
        {
            // エラーファイルの絶対パスを作成
            var path = Path.Combine(directoryPath, "ErrorLog_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");

            SaveFile(ex.ToString(), path, writeExceptionToLog);

            // 出力したファイルの絶対パスを戻す
            return path;
        }


        /// <summary>
        /// Writes errorMessage instead of ex's text, with writeExceptionToLog left at its default
        /// of true.
        /// </summary>
        public static string OutputExceptionFile(Exception ex, string errorMessage, string directoryPath)
        {
            var path = Path.Combine(directoryPath, "ErrorLog_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
            SaveFile(errorMessage, path);

            // 出力したファイルの絶対パスを戻す
            return path;
        }

        public static string OutputErrorFile(string exStr, string directoryPath, bool writeExceptionToLog = true)
        {
            // The ErrorLog_GCR_ prefix keeps these files apart from the ErrorLog_ files written by
            // the other overloads.
            var path = Path.Combine(directoryPath, "ErrorLog_GCR_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");

            SaveFile(exStr, path, writeExceptionToLog);

            // 出力したファイルの絶対パスを戻す
            return path;
        }

        /// <summary>
        /// Opens the file with append set to true, in Shift_JIS; writeExceptionToLog is only passed
        /// on to AboutText.getAboutText.
        /// </summary>
        private static void SaveFile(string text, string filePath, bool writeExceptionToLog = true)
        {
            // 出力先のパス
            var directoryPath = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // エラーログファイルに例外を書き込む
            using (var sw = new StreamWriter(filePath, true, System.Text.Encoding.GetEncoding("Shift_JIS")))
            {
                sw.WriteLine(AboutText.getAboutText(writeExceptionToLog));
                sw.WriteLine("");
                sw.WriteLine(text);
                sw.Flush();
                sw.Close();
            }
        }

    }
}
