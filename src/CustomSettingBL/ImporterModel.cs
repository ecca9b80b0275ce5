/*
 * Imports a .sssetting package, a zip opened with a fixed password, into the CustomSetting folder.
 * RemoveAndImport copies the package into a timestamped temporary folder beside CustomSetting and
 * extracts it there. It then checks the extracted CustomSettingInfo.sssetting with
 * JudgeAppAndVersion and replaces the installed folder by moving the temporary folder into its
 * place. JudgeAppAndVersion writes the reason for a refusal to errorStr, which RemoveAndImport
 * reads afterwards to decide its result.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ZipFileManager;
using Core;

namespace CustomSettingBL
{
    public class ImporterModel
    {
        private CustomSettingDirectory customSettingDirectory = null;

        /// <summary>
        /// This value is passed to OpenZip when the package is extracted.
        /// </summary>
        private const string password = "ZIP_PASSWORD_PLACEHOLDER";

        private string applicationRootSaveDirectory;

        /// <summary>
        /// Holds the message for the last refusal and is reset to "" at the start of each
        /// JudgeAppAndVersion call.
        /// </summary>
        public string errorStr;

        public ImporterModel(string applicationRootSaveDirectory)
        {
            this.applicationRootSaveDirectory = applicationRootSaveDirectory;

            // The folder comes from the RootSaveDirectoryPath user setting, not from the
            // constructor argument.
            customSettingDirectory = new CustomSettingDirectory();
        }




        /// <summary>
        /// CustomSetting読み込みと削除
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool RemoveAndImport(string filePath)
        {
            bool result = false;


            string tempDir = Path.Combine(Directory.GetParent(customSettingDirectory.DirectoryPath).FullName, "TEMP_" + DateTime.Now.ToString("yyyyMMddssfff"));
            try
            {
                Directory.CreateDirectory(tempDir);

                // .sssetting ファイルを一時ディレクトリにコピー
                string tempSetting = Path.Combine(tempDir, Path.GetFileName(filePath));
                // Working on a copy leaves the caller's file in place, and the copy is deleted
                // after extraction so that only the settings are moved into CustomSetting.
                File.Copy(filePath, tempSetting);

                //取り込む　(読み込み専用で開く)
                ZipFileManager.ZipFileManager.OpenZip(tempSetting, tempDir, password);

                // .sssetting ファイルは削除
                File.Delete(tempSetting);

                //CustomSettingのファイルを一時ディレクトリから取り込み設定する
                // sharing violation への対処(最大1000回リトライする)
                bool retryFlag = false;
                // This counts attempts: a failure rethrows once i exceeds 1000, so up to 1002
                // attempts run back to back with no pause.
                int i = 0;
                do
                {
                    try
                    {
                        // Any exception here, including one from reading the info file or parsing
                        // a version, is caught below and retried like a sharing violation.
                        if (!JudgeAppAndVersion(tempDir))
                        {
                            // 異常(=アプリが違うためリトライ無し)
                            result = false;
                            // The loop exits with retryFlag false; finally removes the temporary
                            // folder, and errorStr keeps the refusal, so the result stays false.
                            break; // 直ちに処理を抜ける
                        }

                        //すでに読み込んでいるCustomSettingがあった時は削除
                        if (customSettingDirectory.Exists)
                        {
                            // The existing settings are removed only after the package passed the
                            // check, so a package refused for the wrong app or version leaves them
                            // installed.
                            customSettingDirectory.RemoveDirectory();
                        }

                        // If the delete succeeded but this move fails, the retry finds no existing
                        // folder and only repeats the move.
                        Directory.Move(tempDir, customSettingDirectory.DirectoryPath);
                        retryFlag = false;

                        break;

                    }
                    catch (Exception exp1)
                    {
                        // 排他エラーと予想されるため、リトライ要求あり
                        retryFlag = true;

                        //無限ループチェック
                        if (i > 1000)
                        {
                            // リトライを断念
                            throw exp1;
                        }

                        i++;
                    }
                } while (retryFlag == true);



                //全ての処理の終了後にエラーの場合はfalse 
                if (errorStr == "")
                {
                    // After a successful move, errorStr is "" because JudgeAppAndVersion reset it,
                    // so this yields true; a refusal leaves a message and keeps the result false.
                    result = true;
                }

            }
            finally
            {
                // 一時ディレクトリがあれば削除
                try
                {
                    // After a successful import, tempDir has been moved away, so this only cleans
                    // up after a refusal or an exception.
                    if (Directory.Exists(tempDir))
                    {
                        Directory.Delete(tempDir, true);
                    }
                }
                catch (Exception e)
                {
                    // A cleanup failure is logged rather than rethrown, under Log in the
                    // configured save folder, or on the Desktop when that folder is unset or
                    // missing.
                    string saveDir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    if (string.IsNullOrEmpty(saveDir) || !Directory.Exists(saveDir))
                    {
                        saveDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    saveDir = Path.Combine(saveDir, @"Log");
                    OutputException.OutputExceptionFile(e, saveDir, true);
                }
            }

            return result;
        }




        /// <summary>
        /// CustomSetting読み取り
        /// </summary>
        /// <returns></returns>
        public bool IsImported()
        {
            return customSettingDirectory.Exists;
        }




        /// <summary>
        /// ファイルの拡張子が.sssettingかどうか
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns></returns>
        public bool JudgeImportable(string filePath)
        {
            // The comparison is exact and case-sensitive, so "a.SSSETTING" is rejected.
            return Path.GetExtension(filePath) == ".sssetting";
        }




        /// <summary>
        /// ファイルのアプリとバージョンを判定
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns></returns>
        public bool JudgeAppAndVersion(string filePath)
        {
            // Customsetting情報のdata tableを作成
            DataTable dt = new DataTable();

            // Errorをリセット
            errorStr = "";

            // ファイルパスから各設定を読み取る

            filePath = Path.Combine(filePath, "CustomSettingInfo.sssetting");

            // filePath now names the info file inside the extracted folder; if it is absent or has
            // no rows, the package is accepted without checks.
            if (File.Exists(filePath))
            {
                dt = ReadSettingTable(filePath);
            }

            if (dt.Rows.Count > 0)
            {
                //アプリの判定
                string appName = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");

                // Packages without an appName column skip the application check.
                if (dt.Columns.Contains("appName"))
                {
                    string judgeAppName = "";
                    // Maps the package's app identifier to the display name expected in
                    // ApplicationDisplayName; an unknown identifier leaves "", which matches no
                    // non-empty name.
                    switch (dt.Rows[0]["appName"].ToString())
                    {
                        case "MarkKun3":
                            judgeAppName = "らく点マークくん3";
                            // This case also accepts the identifier itself when the configured
                            // display name equals it.
                            if (appName == "MarkKun3") judgeAppName = appName;
                            break;
                        case "MarkKun3Lite":
                            judgeAppName = "らく点マークくん3Lite";
                            break;
                        case "CommaKun3":
                            judgeAppName = "カンマくん3";
                            break;
                        case "DigitalScoring":
                            judgeAppName = "デジらく採点";
                            break;
                        case "DigitalScoring2":
                            judgeAppName = "デジらく採点2";
                            break;
                        case "DigitalScoring_PP":
                            judgeAppName = "デジらく採点2 普通紙対応版";
                            break;
                        default:
                            break;

                    }

                    if (appName != judgeAppName)
                    {
                        errorStr = "ファイルを開けません。" + "\r\n" + "指定されたファイルは　" + appName + "　に対応しておりません。";
                        return false;
                    }
                }

                //バージョンの判定
                if (dt.Columns.Contains("appVersion"))
                {

                    // Versions are split on dots and compared segment by segment as integers.
                    string[] settingVer = dt.Rows[0]["appVersion"].ToString().Split('.');

                    string[] currentVer = Application.ProductVersion.ToString().Split('.');

                    // True means the package needs a newer or differently shaped version, so it is
                    // refused; for example, package 1.2.10 against 1.2.9 compares 1, then 2, then
                    // finds 10 > 9 and refuses.
                    if (CompairVersionString(settingVer, currentVer))
                    {
                        errorStr = "ファイルを開けません。" + "\r\n" + "指定されたファイルは　" + appName + " のバージョン " + Application.ProductVersion.ToString() + " に対応しておりません。" + "\r\n" + "最新バージョンをインストールしてください。";
                        return false;
                    }

                }
            }
            return true;
        }




        /// <summary>
        /// 設定ファイルを読み込む(埋め込みスキーマは使わずデータから推論する)
        /// </summary>
        private static DataTable ReadSettingTable(string path)
        {
            DataSet ds = new DataSet();
            using (StreamReader streamReader = new StreamReader(path, Encoding.GetEncoding("Shift_JIS")))
            {
                ds.ReadXml(streamReader, XmlReadMode.InferSchema);
            }
            // Reads the file the same way as CustomSettingInfo: Shift_JIS, inferred schema, and
            // the first table or an empty one.
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }




        /// <summary>
        /// バージョンを比較する
        /// </summary>
        /// <param name="settingVer"></param>
        /// <param name="currentVer"></param>
        /// <returns>CustomSettingのバージョンが現在開いているアプリに対して新しいバージョンならtrue</returns>
        private static bool CompairVersionString(string[] settingVer, string[] currentVer)
        {
            //現在のバージョンの判別
            if (settingVer.Length != currentVer.Length)
            {
                return true;
            }

            for (int i = 0; i <= settingVer.Length - 1; i++)
            {
                if (currentVer.Length > i)
                {
                    // int.Parse throws on a non-numeric segment such as "1.2a".
                    int s = int.Parse(settingVer[i]);
                    int c = int.Parse(currentVer[i]);

                    if (s > c)
                    {
                        return true;
                    }
                    else if (s < c)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
    }
}
