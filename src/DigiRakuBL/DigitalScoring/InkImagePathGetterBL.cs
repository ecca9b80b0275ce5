/*
 * Resolves image file paths with a per-user temp directory checked before the image directory, so
 * edited copies written to temp are served ahead of the originals. Writes go to paths from
 * CreateTempFilePath. SaveFile copies every temp file over the image directory, and
 * DeleteTempFiles empties the temp directory.
 */
using System;
using System.Collections.Generic;
using CommonXDAO;
using System.IO;
using Core;

namespace DigitalScoring
{
    public class InkImagePathGetterBL
    {
        private string imageFileDirectoryPath;
        private string tempFileDirectoryPath;
        /// <summary>
        /// The temp directory comes only from the user config directory, not from
        /// imageFileDirectoryPath, and it is created if missing.
        /// </summary>
        public InkImagePathGetterBL(string imageFileDirectoryPath)
        {
            this.imageFileDirectoryPath = imageFileDirectoryPath;
            string userConfigDirectory = ConfigControler.GetUserConfigDirectoryPath();
            this.tempFileDirectoryPath = Path.Combine(userConfigDirectory, "temp");
            if (!Directory.Exists(this.tempFileDirectoryPath))
            {
                Directory.CreateDirectory(this.tempFileDirectoryPath);
            }
        }

        /// <summary>
        /// A temp copy wins over the original, and the result is null when neither exists.
        /// </summary>
        public string GetFilePath(string targetFileName) {
            string tempFilePath = Path.Combine(tempFileDirectoryPath, targetFileName);
            if (File.Exists(tempFilePath))
            {
                return tempFilePath;
            }
            else
            {
                string targetFilePath = Path.Combine(this.imageFileDirectoryPath, targetFileName);
                if (File.Exists(targetFilePath))
                {
                    return targetFilePath;
                }
                else {
                    return null;
                }
            }
        }


        /// <summary>
        /// Only builds the path; the file need not exist.
        /// </summary>
        public string CreateTempFilePath(string targetFileName)
        {
            return Path.Combine(tempFileDirectoryPath, targetFileName);
        }

        /// <summary>
        /// 一時ディレクトリのファイル削除
        /// </summary>
        public void DeleteTempFiles() { 
            // Each file is tried even after a failure, and all failures are thrown together at the
            // end as one AggregateException.
            var aggregateException = new List<Exception>();
            foreach (var path in Directory.GetFiles(tempFileDirectoryPath))
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception ex)
                {
                    aggregateException.Add(ex);
                }
            }
            if(aggregateException.Count > 0)
            {
                throw new AggregateException("添削データの一時ファイル削除に失敗しました", aggregateException);
            }
        }

        public void SaveFile()
        {
            var aggregateException = new List<Exception>();
            foreach (var path in Directory.GetFiles(tempFileDirectoryPath))
            {
                string fileName = Path.GetFileName(path);
                string savePath = Path.Combine(imageFileDirectoryPath, fileName);
                try
                {
                    // Overwrites same-named files in the image directory. The temp files remain,
                    // so GetFilePath still returns them until DeleteTempFiles runs.
                    File.Copy(path, savePath, true);
                }
                catch (Exception ex)
                {
                  aggregateException.Add(ex);
                }
            }
            if (aggregateException.Count > 0)
            {
                throw new AggregateException("添削データの一時ファイル削除に失敗しました", aggregateException);
            }
        }
    }
}
