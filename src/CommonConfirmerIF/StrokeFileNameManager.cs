/*
 * Reduces an image path to its bare file name and asks CommonConfirmerBL.StrokeFileNameManager for
 * a stroke file name based on it, optionally with a serial number.
 */
using System.IO;
using CommonConfirmerBL;

namespace CommonConfirmerIF
{
    /// <summary>
    /// 存在しないファイル名を返す。
    /// </summary>
    public class StrokeFileNameManager
    {
        /// <summary>
        /// 存在せず、かつアクセスできないファイル名を返す。
        /// </summary>
        /// <param name="imageFilePath">拡張子を除いた画像のフルパス</param>
        public static string GetFileName(string imageFilePath)
        {
           // Path.GetFileNameWithoutExtension drops the directory and the last extension, so
           // "C:\scan\img01.png" becomes "img01".
           return CommonConfirmerBL.StrokeFileNameManager.GetFileName(Path.GetFileNameWithoutExtension(imageFilePath));
        }

        /// <summary>
        /// 存在せず、かつアクセスできないファイル名を返す。
        /// </summary>
        /// <param name="imageFilePath">拡張子を除いた画像のフルパス</param>
        /// <param name="serialNumber">ブロックファイル名の通し番号</param>
        public static string GetFileName(string imageFilePath, string serialNumber)
        {
           return CommonConfirmerBL.StrokeFileNameManager.GetFileName(Path.GetFileNameWithoutExtension(imageFilePath), serialNumber);
        }

    }
}
