/*
 * Lists output-setting zip files for a data-unit type, found by the pattern "r??" + type +
 * "_*.zip"; "r01Test_score.zip" matches for type "Test". Standard files come from
 * Components/OutputSettingFiles beside the assembly, and custom files from an optional folder.
 * GetFiles returns standard then custom files, each group sorted on its own. GetFiles_Standard
 * filters standard files by the license output list, and GetFiles_Customs returns custom files
 * only. GetOutputWindowDisplaySettingDs loads the display-control table for the selection screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using System.IO;

namespace ReportCreatorBL
{
    public class OutputFilesGetter
    {
        /// <summary>
        /// 出力設定ファイルリストを、単一のリストで返します。
        /// </summary>
        /// <returns></returns>
        public static string[] GetFiles(string dataunitTypeName, string customReportDirectoryPath = null)
        {
            // フォルダ取得
            string currentDirectoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string standardOutputSettingFileDirectoryPath = Path.Combine(Path.Combine(currentDirectoryPath, "Components"), "OutputSettingFiles");

            // 標準フォルダから取得
            string target = "r??" + dataunitTypeName + "_*.zip";
            List<string> standardFileArray = new List<string>();
            // Directory.GetFiles throws when the standard folder is missing, whereas a missing
            // custom folder is simply skipped.
            standardFileArray.AddRange(
                Directory.GetFiles(standardOutputSettingFileDirectoryPath, target, SearchOption.TopDirectoryOnly));
            standardFileArray.Sort();
            
            // カスタムフォルダから取得
            List<string> customFileArray = new List<string>();

            // カスタムフォルダが指定され、存在する場合のみ取得
            if (!string.IsNullOrEmpty(customReportDirectoryPath) && Directory.Exists(customReportDirectoryPath))
            {
                customFileArray.AddRange(
                    Directory.GetFiles(customReportDirectoryPath, target, SearchOption.TopDirectoryOnly));
            }
            // Because each list is sorted separately, every standard file stays ahead of every
            // custom file in the result.
            customFileArray.Sort();

            // 両者を結合する
            List<string> outputFile = new List<string>();
            outputFile.AddRange(standardFileArray);
            outputFile.AddRange(customFileArray);

            // 戻り値用に配列化
            return outputFile.ToArray();
        }




        public static string [] GetFiles_Standard(string dataunitTypeName)
        {
            // フォルダ取得
            string currentDirectoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string standardOutputSettingFileDirectoryPath = Path.Combine(Path.Combine(currentDirectoryPath, "Components"), "OutputSettingFiles");
            // 検索パターン
            string target = "r??" + dataunitTypeName + "_*.zip";
            // 標準フォルダから取得
            List<string> standardFileArray = new List<string>();
            //ファイルを探す
            standardFileArray.AddRange(
                Directory.GetFiles(standardOutputSettingFileDirectoryPath, target, SearchOption.TopDirectoryOnly));
            standardFileArray.Sort();


            // ライセンス取得
            Definition.License.License license = Definition.License.License.GetLicense();
            string[] CorrectArray;
            // 戻り値用に配列化
            List<string> outputFile = new List<string>();
            // With no license output list, or when its first entry is "all" or empty, every
            // standard file is returned, and "nothing" returns none. Only the first entry is
            // checked for these keywords.
            outputFile.AddRange(standardFileArray);

            //ライセンスファイルが存在しない場合は、下記のたビット分類は行わない
            if (license.LicenseOutputStr == null || license.LicenseOutputStr.Length == 0)
            {
                //無条件でライセンス所持出力対象ファイル全て出力に為の処理のファイル名表示リスト作成
                return outputFile.ToArray();
                
            }

            // 標準ファイルからライセンス対象ファイルを識別して格納する
            CorrectArray = license.LicenseOutputStr;

            // 許可済みファイルのリストを作成
            if(CorrectArray[0] == "all" || CorrectArray[0] == "")
            {
                //無条件でライセンス所持出力対象ファイル全て出力に為の処理のファイル名表示リスト作成
                return outputFile.ToArray();
            }
            else if(CorrectArray[0] == "nothing")
            {
                //リストの作り直し(出力ファイル表示リストを何もない状態にする為の処理)
                outputFile = new List<string>();
                return outputFile.ToArray();

            }
            else
            {
                //ファイル名表示リスト(出力ファイルが何かを表示するリスト)の作り直し
                List<string> RebuildOutputFile = new List<string>();
            
                foreach (var filename in standardFileArray)
                {
                    var temp = Path.GetFileNameWithoutExtension(filename);
                    
                    // Otherwise, entries are file names without extension. Listing "r01Test_score"
                    // keeps r01Test_score.zip, unlisted files are dropped, and listed names with
                    // no file have no effect.
                    if (CorrectArray.Contains(temp))
                    {
                        RebuildOutputFile.Add(filename);
                    }
                    

                }
                return RebuildOutputFile.ToArray();
               
            }
        }

        /// <summary>
        /// Custom files are not filtered by the license. A null, empty or missing folder gives an
        /// empty result.
        /// </summary>
        public static string [] GetFiles_Customs(string dataunitTypeName, string customReportDirectoryPath = null)
        {
            
             // 検索パターン
             string target = "r??" + dataunitTypeName + "_*.zip";
            // カスタムフォルダから取得
            List<string> customFileArray = new List<string>();

            // カスタムフォルダが指定され、存在する場合のみ取得
            if (!string.IsNullOrEmpty(customReportDirectoryPath) && Directory.Exists(customReportDirectoryPath))
            {
                customFileArray.AddRange(
                    Directory.GetFiles(customReportDirectoryPath, target, SearchOption.TopDirectoryOnly));
            }
            customFileArray.Sort();
            List<string> outputFile = new List<string>();
            outputFile.AddRange(customFileArray);

            // 戻り値用に配列化
            return outputFile.ToArray();
            
        }



        /// <summary>
        /// 出力設定ファイル選択画面の表示制御ファイルを取得します。
        /// </summary>
        /// <returns></returns>
        public static DataTable GetOutputWindowDisplaySettingDs()
        {
            string currentDirectoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string settingFilePath = Path.Combine(Path.Combine(currentDirectoryPath, "Components"), "GroupingItemSettingDt.xml");
            DataTable fileInfoDt = new DataTable();
            // When the XML file is absent, an empty table with no columns is returned.
            if (File.Exists(settingFilePath))
            {
                fileInfoDt.ReadXml(settingFilePath);
            }
            return fileInfoDt;
        }
    }
}
