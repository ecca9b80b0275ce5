/*
 * Builds names of .isf stroke files tied to an image's base name, adding a serial number when the
 * license calls for one. The two GetFileName overloads return bare file names. GetFileNamesAllUser
 * instead probes a directory and returns full paths of the stroke files that exist there. It picks
 * the serials to try from the license type and a list of user codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Definition.License;

namespace CommonConfirmerBL
{
    public class StrokeFileNameManager
    {
        private const string extension = ".isf";

        /// <summary>
        /// ISFファイル名取得(引数無し)
        /// </summary>
        /// <param name="imageFileNameWithoutExtension">拡張子なしのファイル名</param>
        /// <returns>ISFファイル名</returns>
        /// <remarks>open版ライセンスの場合はシリアル番号をファイル名(拡張子除く)に付加する</remarks>
        public static string GetFileName(string imageFileNameWithoutExtension)
        {
            // A registered license gets its serial added, e.g. img001 with serial 1234567 becomes
            // img001_1234567.isf. Otherwise the name is just img001.isf.
            if (License.GetLicense().IsRegistedLicense)
            {
                return imageFileNameWithoutExtension + "_" + License.GetLicense().SerialNumber + extension;
            }
            else
            {
                return imageFileNameWithoutExtension + extension;
            }
        }

        /// <summary>
        /// ISFファイル名取得（引数：シリアル番号）
        /// </summary>
        /// <param name="imageFileNameWithoutExtension">拡張子なしのファイル名</param>
        /// <param name="serialNumber">シリアル番号</param>
        /// <returns>ISFファイル名</returns>
        public static string GetFileName(string imageFileNameWithoutExtension, string serialNumber)
        {
            // Same pattern with an explicit serial, applied whatever the license state.
            return imageFileNameWithoutExtension + "_" + serialNumber + extension;
        }

        /// <summary>
        /// ISFファイル名の一覧を取得（引数：認証IDリスト）
        /// </summary>
        /// <param name="imageSaveDirectoryPath">画像保存ディレクトリパス</param>
        /// <param name="imageFileNameWithoutExtension">拡張子なしの画像ファイル名</param>
        /// <param name="userCodeList">認証IDコードリスト</param>
        /// <returns>ISFファイル名の一覧</returns>
        public static IEnumerable<string> GetFileNamesAllUser(string imageSaveDirectoryPath, string imageFileNameWithoutExtension, IEnumerable<string> userCodeList)
        {
            List<string> fileList = new List<string>();

            // 得点PPの場合
            if (DigiRakuCore.LicenseForPP.IsLicenseForPP())
            {
                // Under the PP license, serials 0 to 99 are tried, each written as seven digits (5
                // becomes 0000005). Only files that exist are collected, in ascending order.
                for (int i = 0; i < 100; i++)
                {
                    string tmpSN = i.ToString("0000000");
                    string fileName = Path.Combine(imageSaveDirectoryPath, imageFileNameWithoutExtension + "_" + tmpSN + extension);
                    if (File.Exists(fileName))
                    {
                        fileList.Add(fileName);
                    }
                }
            }
            else
            {
                // 認証IDリストがある場合
                if (userCodeList.Count() > 0)
                {
                    foreach (string userCode in userCodeList)
                    {
                        // Each user code is mapped to its serial. Duplicate codes, or codes that
                        // map to the same serial, add the same path more than once.
                        string sn = License.GetSerialNumber(userCode);
                        string fileName = Path.Combine(imageSaveDirectoryPath, imageFileNameWithoutExtension + "_" + sn + extension);
                        if (File.Exists(fileName))
                        {
                            fileList.Add(fileName);
                        }
                    }
                }
                else
                {
                    // sn.isfを削除できなくなったので追加
                    string fileName = Path.Combine(imageSaveDirectoryPath, imageFileNameWithoutExtension + extension);
                    // With no user codes, only the name without a serial is checked, matching the
                    // unregistered form produced by GetFileName.
                    if (File.Exists(fileName))
                    {
                        fileList.Add(fileName);
                    }
                }
            }
            // An empty list is returned when none of the candidate files exists.
            return fileList;
        }

    }
}
