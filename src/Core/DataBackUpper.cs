/*
 * Makes a zip backup of a root save directory in its BackUp subfolder on a background thread and
 * keeps a bounded set of numbered generations. BackUp packs the directory path and the generation
 * count into a list and starts a BackgroundWorker. The worker removes .tmp files, skips the run if
 * the newest numbered zip was created today, deletes the oldest numbered zips, renumbers the rest
 * from 2, and writes the new archive as 1_ plus a timestamp through SaveZip64. SaveZip64 checks
 * any password, then builds a maximum-compression zip with Shift_JIS entry names.
 */
using MelveLorLib;
using Ionic.Zip;
using Ionic.Zlib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Core
{
    public class DataBackUpper
    {

        //ルート保存ディレクトリを圧縮してバックアップ
        public static void BackUp(string rootSaveDirectoryPath, int recordCount = 3)
        {
            // BackUp returns as soon as the worker starts. No RunWorkerCompleted handler is
            // attached, so the caller gets no completion signal and no error.
            var worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);

            // RunWorkerAsync takes a single argument, so the path and the count travel as a list,
            // and the worker reads them back from positions 0 and 1 in that order.
            var doWorkArgument = new List<object>();               //引数用リスト
            doWorkArgument.Add(rootSaveDirectoryPath);
            doWorkArgument.Add(recordCount);
            worker.RunWorkerAsync(doWorkArgument);                  //引数はリストに格納したので１つ

        }

        /*バックグランドワーカー用メソッド*/
        private static void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Every exception below ends the run in the empty catch. Steps already done, such as
            // deletions and renames, stay done.
            try
            {
                var argument = e.Argument as List<object>;
                var rootSaveDirectoryPath = argument[0].ToString();
                // Convert.ToInt16 limits the count to the Int16 range. A larger value throws,
                // which ends the run in the catch.
                var recordCount = Convert.ToInt16(argument[1]);

                string backupDirectoryPath = Path.Combine(rootSaveDirectoryPath, "BackUp");
                if (!Directory.Exists(backupDirectoryPath))
                {
                    Directory.CreateDirectory(backupDirectoryPath);
                }

                // zipファイルのあるフォルダ以下の.tmpファイルはすべて削除する
                string[] tmpFiles=Directory.GetFiles(backupDirectoryPath, "*.tmp", SearchOption.TopDirectoryOnly).OrderByDescending(f => File.GetCreationTime(f)).ToArray<string>();
                // Only .tmp files directly inside BackUp are removed. Subfolders are not searched.
                foreach (string f in tmpFiles)
                {
                    File.Delete(f);
                }

                // zipファイルのあるフォルダ以下のzipファイルを取得し
                string[] zipFiles = Directory.GetFiles(backupDirectoryPath, "*.zip", SearchOption.TopDirectoryOnly).OrderByDescending(f => File.GetCreationTime(f)).ToArray<string>();
               
                // **_　を含むファイルは世代管理対象
                List<string> protectedFiles = new List<string>();
                // zipFiles is ordered newest first by creation time, and protectedFiles keeps that
                // order, so protectedFiles[0] is the most recent numbered backup and is the one
                // the same-day check compares with today. The digit-underscore test is run on the
                // full path, not only the file name.
                foreach (string f in zipFiles)
                {
                    if (Regex.IsMatch(f, @"\d_"))
                    {
                        protectedFiles.Add(f);
                    }
                    else
                    {
                        continue;
                    }
                }

                // **_　から始まるファイルをチェック
                if (0 != protectedFiles.Count)
                {
                    // FileSystemZip保存ファイルがある場合の処理
                    //　前回書き込んだ**_ファイルの作成時刻と今回書き込もうとしているファイルの時刻を比較し
                    //　年月日が等しい場合は処理をしない
                    if (DateTime.Now.ToString("yyyy/M/d") == File.GetCreationTime(protectedFiles[0]).ToString("yyyy/M/d"))
                        return;
                    else
                    {
                        // 年月日が等しくない場合は、保存件数を超える古いファイルを削除する
                        for (int i = protectedFiles.Count; i >= recordCount; i--)
                        {
                            // Worked example: with 3 numbered zips and recordCount 3, i starts at
                            // 3, index 2 is deleted, and the loop stops at 2. That leaves 2 old
                            // files, and the new archive written below makes 3 again. With
                            // recordCount 1, every old numbered zip is deleted.
                            File.Delete(protectedFiles[i - 1]);
                            protectedFiles.RemoveAt(i - 1);
                        }

                        // ファイルのリネーム ** を2から振り直す
                        int fileIndex = 2;
                        foreach (string fileName in protectedFiles)
                        {
                            string renameFileName = Path.GetFileName(fileName);
                            // The newest remaining zip becomes 2_, the next 3_, and so on, which
                            // frees 1_ for the new archive. For example, "1_x.zip" becomes
                            // "2_x.zip". Regex.Replace rewrites every digit-underscore pair in the
                            // name, not only the first.
                            string renamedFileName = Regex.Replace(renameFileName, @"\d_", fileIndex.ToString()+"_");
                            // File.Move throws if a file with the target name already exists, and
                            // that ends the run in the catch.
                            File.Move(fileName, Path.Combine(backupDirectoryPath, renamedFileName));
                            fileIndex++;
                        }
                    }
                }

                // バックアップをするフォルダ以下のファイルを取得
                string[] savingFiles = Directory.GetFiles(rootSaveDirectoryPath, "*", SearchOption.TopDirectoryOnly);
                // バックアップをするフォルダ以下のディレクトリを取得し、Tests,CustomSetting,BackUp,Log以下は保存しない
                string[] savingDir = Directory.GetDirectories(rootSaveDirectoryPath, "*", SearchOption.TopDirectoryOnly);
                // Only top-level files and directories of the root are gathered. Each kept
                // directory is later added to the zip with its whole contents.
                List<string> savingDirProcessed = new List<string>();
                foreach(var path in savingDir)
                {
                    var directoryname = Path.GetFileName(path);
                    // The continue inside the switch applies to the foreach. Directories with
                    // these names, and any name containing CustomSetting, are left out. Leaving
                    // out BackUp keeps earlier archives out of the new one.
                    switch (directoryname)
                    {
                        case "Tests":
                        case "CustomSetting":
                        case "BackUp":
                        case "Log":
                            continue;
                    }

                    if (directoryname.Contains("CustomSetting"))
                    {
                        continue;
                    }

                    savingDirProcessed.Add(path);
                }


                // The 1_ prefix is the pattern the generation logic above looks for on the next
                // run. The time part uses the 12-hour hh format.
                var saveFilePath = Path.Combine(backupDirectoryPath, "1_" + DateTime.Now.ToString("yyyyMMddhhmm") + ".zip");

                SaveZip64(savingFiles, savingDirProcessed, saveFilePath);
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Zip圧縮（ファイルサイズ制限無し）
        /// </summary>
        /// <param name="files"></param>
        /// <param name="directories"></param>
        /// <param name="zipFilePath"></param>
        /// <param name="password"></param>
        public static bool SaveZip64(IEnumerable<string> files, IEnumerable<string> directories, string zipFilePath, string password = "")
        {
            // A non-empty password with anything other than ASCII letters and digits throws
            // ArgumentException before any zip work begins.
            CheckPassword(password);

            // Entry names are stored in the Shift_JIS code page, so Japanese file names are
            // written in that encoding.
            using (var zip = new ZipFile(Encoding.GetEncoding("shift_jis")))
            {
                if (password.Length > 0)
                {
                    zip.Password = password;
                }

                // 圧縮レベル
                zip.CompressionLevel = CompressionLevel.Level9;
                // A threshold of -1 turns off DotNetZip's parallel deflate, so entries are
                // compressed on a single thread.
                zip.ParallelDeflateThreshold = -1L;

                // ディレクトリではないもの
                zip.AddFiles(files, "");

                // ディレクトリ
                foreach (var directory in directories)
                {
                    // Each directory becomes a top-level folder with its own name in the archive.
                    // The loose files added above sit at the archive root.
                    zip.AddDirectory(directory, Path.GetFileName(directory));
                }

                // Zip64オプションを有効にしないと
                // 4GB が Zipファイルの上限になる
                zip.UseZip64WhenSaving = Zip64Option.AsNecessary;

                zip.Save(zipFilePath);
            }
            // The method returns true whenever it gets this far; failures come out as exceptions,
            // not as false.
            return true;
        }


        /// <summary>
        /// Null and empty passwords pass without a check. Anything else must match the
        /// letters-and-digits pattern.
        /// </summary>
        private static void CheckPassword(string password)
        {
            if (!string.IsNullOrEmpty(password))
            {
                if (!Regex.IsMatch(password, @"^[0-9a-zA-Z]+$"))
                {
                    throw new ArgumentException();
                }
            }
        }
    }
}
