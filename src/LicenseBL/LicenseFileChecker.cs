/*
 * Reads a license file as Shift_JIS CSV through FileContentsGetter_Csv and returns its single row
 * as a five-element string array: application name, license code, file result, options and company
 * name. Checksum verification passes straight through to License.CheckSum.
 */
using Core;
using Definition.License;
using System.Data;
using System.Text;

namespace LicenseBL
{
    /// <summary>
    /// ライセンスファイルチェック
    /// </summary>
    public class LicenseFileChecker
    {
        /// <summary>
        /// ライセンスファイル内容取得
        /// </summary>
        /// <param name="filePath">ライセンスファイルパス</param>
        /// <returns>アプリケーション名、ライセンスコード、ファイル結果コード、オプション、会社名</returns>
        public static string[] GetLicenseFileContents(string filePath)
        {
            // ファイル内容取得処理呼出し
            using (FileContentsGetter_Csv getter = new FileContentsGetter_Csv(filePath, Encoding.GetEncoding("Shift_JIS")))
            using (DataTable dtContents = getter.GetFileContents())
            {
                // 1行だけ読み込まれたか
                if (dtContents.Rows.Count == 1)
                {
                    // データを参照するためlicenceFileのチェック処理へ
                    if (dtContents.Columns.Count == 3
                        || dtContents.Columns.Count == 4
                        || dtContents.Columns.Count == 5)
                    {
                        // Data is used only when the file has exactly one row and three, four or
                        // five columns.
                        DataRow row = dtContents.Rows[0];
                        if (dtContents.Columns.Count == 3)
                        {
                            // Missing trailing fields are padded with empty strings, so callers
                            // can always read indexes 0 to 4. Only the first field is trimmed.
                            return new string[]
                            {
                                row[0].ToString().Trim(),
                                row[1].ToString(), 
                                row[2].ToString(),
                                "",
                                ""
                            };
                        }
                        else if(dtContents.Columns.Count == 4)
                        {
                            return new string[]
                            {
                                row[0].ToString().Trim(),
                                row[1].ToString(),
                                row[2].ToString(),
                                row[3].ToString(),
                                ""
                            };
                        }
                        else
                        {
                            return new string[]
                            {
                                row[0].ToString().Trim(),
                                row[1].ToString(),
                                row[2].ToString(),
                                row[3].ToString(),
                                row[4].ToString()
                            };
                        }
                    }
                }
            }
            // Returns null for zero rows, several rows or any other column count, so callers must
            // check for null before indexing.
            return null;
        }

        /// <summary>
        /// ファイルから取得した情報からチェックを実施し、チェック結果を返す。
        /// </summary>
        /// <param name="licenseCode">複合化したライセンスコード</param>
        /// <param name="companyName">読み込んだ会社名</param>
        /// <param name="fileResult">読み込んだファイル結果値</param>
        /// <param name="options">読み込んたオプション</param>
        /// <returns>
        /// 正常判断の場合はTrue、<para />
        /// 異常の場合はFalse
        /// </returns>
        public static bool CheckSum(string licenseCode, string companyName, string fileResult, string options)
        {
            // Passes the arguments to License.CheckSum unchanged.
            return License.CheckSum(licenseCode, companyName, fileResult, options);
        }

        public static bool CheckSum(string licenseCode, string companyName, string fileResult, string options, string outputStr)
        {
            // Same as the four-argument overload, with outputStr passed through as well.
            return License.CheckSum(licenseCode, companyName, fileResult, options, outputStr);
        }
    }
}
