/*
 * Startup helpers for the application: a duplicate-process test, an update check and a prompt for
 * a missing runtime. The update check fetches a short text reply over HTTP and compares the
 * version in it with the running one. If the reply is newer, it shows a dialog with install steps,
 * built by getMsgDgrkPP for the four-line reply format. For the runtime, the prompt either runs an
 * installer bundled in a Components folder or opens the download page through openUrl. Every
 * method except the empty constructor is static, and no state is kept between calls.
 */
using System;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;

namespace Core
{
    /// <summary>
    /// Core.dll　Core.PreProcessorクラス
    /// </summary>
    /// <remarks>
    /// アプリケーション実行前処理をコーディングする場所。
    /// このクラスから実行する処理が適切でないのであればアプリケーションを探索し再配置すること。
    /// </remarks>
    public class PreProcessor
    {
        /// <summary>
        /// The constructor does nothing; callers use the static methods directly.
        /// </summary>
        public PreProcessor() { }

        /// <summary>
        /// 実行時前処理。
        /// </summary>
        /// <fetures>特にデータベースの更新情報の有効性確認は行われていない。</fetures>
        public static void PreProcess()
        {
            // 必要であればはこのメソッド内部に処理を追加してもよい。
            // 適切な前処理だと思われるのであれば、依頼して配置して貰ったほうがよいかも。
        }

        /// <summary>
        /// 多重起動していないかの確認処理。
        /// </summary>
        /// <returns>多重起動を検知していればtrue。</returns>
        public static bool CheckMultipleStarts()
        {
            //多重起動チェック
            return Process.GetProcessesByName("CommaKun3").Length > 1;
        }

        /// <summary>
        /// Returns true only when the server reports a newer version and the dialog has been shown
        /// and closed. It returns false on a network error, an empty version string, a reply line
        /// count other than 2, 3 or 4, or a version that is not newer. With a null owner the dialog
        /// is shown without an owner window.
        /// </summary>
        public static bool CheckNewVersion(string assemblyName, string assemblyVersion, System.Drawing.Icon icon, IWin32Window owner = null )
        {
            HttpWebRequest hwRe;
            // One id is queried with a 4 appended to its name; every other id is sent unchanged in
            // the query string.
            if (assemblyName == "DigiRaku_PP")
            {
                hwRe = (HttpWebRequest)WebRequest.Create("http://updates.vendor.example/softv/index?sof=" + assemblyName + "4");
            }
            else
            {
                hwRe = (HttpWebRequest)WebRequest.Create("http://updates.vendor.example/softv/index?sof=" + assemblyName);
            }

            // After 5000 ms without a reply, GetResponse throws a WebException, which is caught
            // below and turns into a false result.
            hwRe.Timeout = 5000;
            HttpWebResponse hrWs;
            try
            {
                // Only WebException is caught; any other exception from the request propagates to
                // the caller.
                hrWs = (HttpWebResponse)hwRe.GetResponse();
            }
            catch (WebException)
            {
                return false;
            }

            // The reply body is decoded as EUC-JP.
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("euc-jp");
            System.IO.Stream stm = hrWs.GetResponseStream();
            // The whole body is read, trailing CR/LF characters are trimmed, and each run of CR/LF
            // becomes one CRLF before splitting. Blank lines and mixed line endings therefore do
            // not change the line count: "a\n\nb\r\n" gives ["a", "b"].
            System.IO.StreamReader srd = new System.IO.StreamReader(stm, enc);
            //改行は\r\nで統一し.
            //0:バージョン
            //1:リリース日
            //2:ダウンロード・マニュアルページのアドレス
            //3:ダウンロードURL
            string[] gotStrs = Strings.Split(Regex.Replace(Regex.Replace(srd.ReadToEnd(), @"[\n\r]*$", ""), @"[\n\r]+", "\r\n"), "\r\n");
            srd.Close();
            hrWs.Close();

            // Known ids map to a display name; any other id is shown as the raw assemblyName.
            string dispName;
            switch (assemblyName)
            {
                case "RakutenTeacher":
                    dispName = "らく点先生２";
                    break;
                case "CommaKun":
                    dispName = "カンマくん２";
                    break;
                case "QA-Navi":
                    dispName = "QA-Navi2";
                    break;
                case "QA-Navi_Free":
                    dispName = "QA-Navi2無料版";
                    break;
                case "MarkkunLite":
                    dispName = "らく点マークくん Lite";
                    break;
                case "MarkkunJyusei":
                    dispName = "らく点マークくん 柔整";
                    break;
                case "MarkkunStd":
                    dispName = "らく点マークくん";
                    break;
                case "CommaKun3":
                    dispName = "カンマくん3";
                    break;
                case "MarkKun3":
                    dispName = "らく点マークくん3";
                    break;
                case "DigiRaku":
                    dispName = "デジらく採点2";
                    break;
                case "DigiRaku_PP":
                    dispName = "デジらく採点2 普通紙対応版";
                    break;
                case "MarkKun3Lite":
                    dispName = "らく点マークくん3 Lite";
                    break;
                case "StressCheck":
                    dispName = "ストレスチェック実施ソフト";
                    break;
                case "ElectionManagement":
                    dispName = "選挙管理ソフト";
                    break;
                default:
                    dispName = assemblyName;
                    break;
            }

            // Four-line reply: version, release date, page URL for manuals and direct download
            // URL.
            if (gotStrs.Length == 4)
            {
                string versionStr = gotStrs[0];

                // If either version string is empty, no comparison is made and the method falls
                // through to return false.
                if (versionStr.Length > 0 && assemblyVersion.Length > 0)
                {
                    // The date line may carry a time after a space; everything from the first
                    // space is cut and the rest is split on '-'. The code expects three parts
                    // (year, month, day); fewer parts make the indexing in the message builder
                    // throw.
                    string[] dateStr = Regex.Replace(gotStrs[1], @" .*$", "").Split('-');
                    string dowloadPageUrl = gotStrs[2];//ダウンロードページのURL

                    string[] newerVer = versionStr.Split('.');
                    string[] currentVer = assemblyVersion.Split('.');

                    // The comparison is part by part and numeric, so "1.10" counts as newer than
                    // "1.9".
                    bool res = CompairVersionString(newerVer, currentVer);

                    if (res == true)
                    {

                        //新しいバージョンがある
                        string msg = getMsgDgrkPP(dispName, versionStr, dateStr, assemblyVersion, dowloadPageUrl, gotStrs[3]);

                        // Only this format passes an explicit dialog size; the other formats use
                        // the form's default size.
                        FormCheckNewerVersion fcnv = new FormCheckNewerVersion(msg, icon, new Size(448, 440));

                        if (owner == null) fcnv.ShowDialog();
                        else fcnv.ShowDialog(owner);

                        return true;
                    }
                }

            }
            else if (gotStrs.Length == 3)
            {
                //旧バージョン判定

                string versionStr = gotStrs[0];

                // Three-line reply: version, release date, page URL. The guard and comparison are
                // the same as in the four-line case, but the message is built here and lists only
                // the page URL.
                if (versionStr.Length > 0 && assemblyVersion.Length > 0)
                {
                    string[] dateStr = Regex.Replace(gotStrs[1], @" .*$", "").Split('-');
                    string dowloadPageUrl = gotStrs[2];//ダウンロードページのURL

                    string[] newerVer = versionStr.Split('.');
                    string[] currentVer = assemblyVersion.Split('.');

                    bool res = CompairVersionString(newerVer, currentVer);

                    if (res == true)
                    {
                        //新しいバージョンがある
                        StringBuilder sb = new StringBuilder();

                        sb.Append(dispName);
                        sb.AppendLine(" の新しいバージョンがリリースされています。");
                        sb.Append("Version: ");
                        sb.AppendLine(versionStr);
                        sb.Append("リリース日: ");
                        sb.Append(dateStr[0]);
                        sb.Append("年");
                        // Leading zeros are stripped from month and day, so "03" prints as 3.
                        sb.Append(Regex.Replace(dateStr[1], @"^0+", ""));
                        sb.Append("月");
                        sb.Append(Regex.Replace(dateStr[2], @"^0+", ""));
                        sb.AppendLine("日");
                        sb.Append("（現在お使いのバージョン: ");
                        sb.Append(assemblyVersion);
                        sb.AppendLine("）");
                        sb.AppendLine();
                        sb.AppendLine("最新版のインストール方法：");
                        sb.AppendLine("1）次のURLにアクセスして最新版のインストーラをダウンロードしてください。");
                        sb.Append("2）このウィンドウのOKボタンをクリックし、メインメニューで「終了」ボタンをクリックして");
                        sb.Append(dispName);
                        sb.AppendLine("を終了してください。");
                        sb.AppendLine("3）ダウンロードしたインストーラに含まれている　setup というファイルを起動してインストール作業を行ってください。");
                        sb.AppendLine();

                        // For three ids, an extra note about an additional runtime is added when
                        // the running version is below 1.1.57. For example, current "1.1.40" gives
                        // 57 > 40, so the comparison returns true and the note is appended.
                        switch (assemblyName)
                        {
                            case "MarkkunLite":
                            case "MarkkunJyusei":
                            case "MarkkunStd":
                                //1.1.57未満の場合は、CrystalReport2010を入れる旨を表示する。
                                string[] teisu = new string[] { "1", "1", "57" };
                                System.Boolean bln = CompairVersionString(teisu, currentVer);
                                if (bln == true)
                                {
                                    sb.AppendLine("更新に伴い以下のソフトをインストールして頂く必要があります。");//for マークくん１
                                    sb.AppendLine("CrystalRepors2010ランタイム…本ソフトを起動した時にインストールされます。");
                                    sb.AppendLine();
                                }
                                break;
                        }

                        sb.AppendLine("ダウンロードページURL：");
                        sb.Append(dowloadPageUrl);

                        FormCheckNewerVersion fcnv = new FormCheckNewerVersion(sb.ToString(), icon);

                        if (owner == null) fcnv.ShowDialog();
                        else fcnv.ShowDialog(owner);

                        return true;
                    }
                }
            }
            else if (gotStrs.Length == 2)
            {
                //超旧バージョン判定

                string versionStr = gotStrs[0];
                // Two-line reply: version and page URL only, with no date.
                string dowloadPageUrl = gotStrs[1];//ダウンロードページのURL


                // Plain string inequality, not numeric ordering: a server version that is older,
                // or "1.0" against "1.0.0", also shows the dialog.
                if (versionStr != assemblyVersion)
                {
                    //新しいバージョンがある

                    StringBuilder sb = new StringBuilder();

                    sb.Append(dispName);
                    sb.AppendLine(" の新しいバージョンがリリースされています。");
                    sb.Append("（現在お使いのバージョン: ");
                    sb.Append(assemblyVersion);
                    sb.AppendLine("）");
                    sb.AppendLine();
                    sb.AppendLine("最新版のインストール方法：");
                    sb.AppendLine("1）次のURLにアクセスして最新版のインストーラをダウンロードしてください。");
                    sb.Append("2）このウィンドウのOKボタンをクリックし、メインメニューで「終了」ボタンをクリックして");
                    sb.Append(dispName);
                    sb.AppendLine("を終了してください。");
                    sb.AppendLine("3）ダウンロードしたインストーラに含まれている　setup というファイルを起動してインストール作業を行ってください。");
                    sb.AppendLine();
                    sb.AppendLine("ダウンロードページURL：");
                    sb.Append(dowloadPageUrl);

                    FormCheckNewerVersion fcnv = new FormCheckNewerVersion(sb.ToString(), icon);

                    if (owner == null) fcnv.ShowDialog();
                    else fcnv.ShowDialog(owner);

                    return true;
                }
            }

            // Reached for any other line count, or when no newer version was found.
            return false;
        }

        /// <summary>
        /// デジらく採点2普通紙版用の処理。
        /// </summary>
        private static string getMsgDgrkPP(string dispName, string versionStr, string[] dateStr, string assemblyVersion, string dowloadPageUrl, string dlUrl)
        {
            //新しいバージョンがある
            StringBuilder sb = new StringBuilder();

            // Builds the four-line message. It has the same header and install steps as the
            // three-line one, then the direct download URL and, separately, the page URL for
            // manuals.
            sb.Append(dispName);
            sb.AppendLine(" の新しいバージョンがリリースされています。");
            sb.Append("Version: ");
            sb.AppendLine(versionStr);
            sb.Append("リリース日: ");
            sb.Append(dateStr[0]);
            sb.Append("年");
            sb.Append(Regex.Replace(dateStr[1], @"^0+", ""));
            sb.Append("月");
            sb.Append(Regex.Replace(dateStr[2], @"^0+", ""));
            sb.AppendLine("日");
            sb.Append("（現在お使いのバージョン: ");
            sb.Append(assemblyVersion);
            sb.AppendLine("）");
            sb.AppendLine();
            sb.AppendLine("最新版のインストール方法：");
            sb.AppendLine("1）次のURLにアクセスして最新版のインストーラをダウンロードしてください。");
            sb.Append("2）このウィンドウのOKボタンをクリックし、メインメニューで「終了」ボタンをクリックして");
            sb.Append(dispName);
            sb.AppendLine("を終了してください。");
            sb.AppendLine("3）ダウンロードしたインストーラに含まれている　setup というファイルを起動してインストール作業を行ってください。");

            sb.AppendLine();
            sb.AppendLine("ダウンロードURL：");
            sb.AppendLine(dlUrl);
            sb.AppendLine();
            sb.AppendLine("以下のページでマニュアルなどその他資料のダウンロードが可能です。");
            sb.Append(dowloadPageUrl);

            return sb.ToString();//表示させるメッセージ
        }

        /// <summary>
        /// Compares part by part and returns true only if the first differing part is larger in
        /// newerVer. "1.2.3" against "1.2.1" gives true; equal versions give false.
        /// </summary>
        private static bool CompairVersionString(string[] newerVer, string[] currentVer)
        {
            for (int i = 0; i <= newerVer.Length - 1; i++)
            {
                // If currentVer runs out of parts before a difference is found, the result is
                // false. "1.2.1" against "1.2" is therefore not treated as newer, and a shorter
                // newerVer that matches so far also ends in false.
                if (currentVer.Length > i)
                {
                    // int.Parse throws a FormatException on a non-numeric part such as "2b"; it is
                    // not caught here or in CheckNewVersion.
                    int newerV = int.Parse(newerVer[i]);
                    int currentV = int.Parse(currentVer[i]);

                    if (newerV > currentV)
                    {
                        return true;
                    }
                    else if (newerV < currentV)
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

        /// <summary>
        /// Returns true only after a bundled installer has been run and has exited. Every other
        /// path, including the download-page path, returns false.
        /// </summary>
        public static bool InstallAccessRuntime()
        {
            const string runtimeName = "Access 2007 Runtime";
            const string runtimeURL =
                "http://www.microsoft.com/downloads/details.aspx?FamilyID=D9AE78D9-9DC6-4B38-9FA6-2C745A175AED&displaylang=ja";
            // Looks for Components\AccessRuntime.exe beside the module of this executing assembly.
            string fileName = Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName), "Components"), "AccessRuntime.exe");
            if (File.Exists(fileName))
            {
                if (MessageBox.Show("レジストリを確認できませんでした。\r\n本ソフトを実行するには" + runtimeName + "が必要です。\n\n" + runtimeName + "のインストールを実行してもよろしいですか。",
                    ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    ProcessStartInfo psInfo = new ProcessStartInfo();
                    psInfo.FileName = fileName;
                    Process p;
                    p = Process.Start(psInfo);
                    // Blocks until the installer process exits, then returns true whatever its
                    // exit code.
                    p.WaitForExit();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // With no bundled installer, the user can open the download page; the method
                // returns false in both cases.
                if (MessageBox.Show("レジストリを確認できませんでした。\r\n本ソフトを実行するには" + runtimeName +
                    "が必要です。\n\nAccess 2007をインストールするか、\nもしくはMicrosoft(R)のページより" + runtimeName +
                    "をダウンロードしてください。\n" + runtimeURL + "\n\nダウンロードサイトに接続しますか。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    // After opening the page, the user is told to run the installer and restart,
                    // because processing cannot go on.
                    openUrl(runtimeURL);
                    MessageBox.Show("処理を続行できません。\r\n" + runtimeName +
                        "のインストール実行後に再度アプリケーションを実行してください。",
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information,
                        MessageBoxDefaultButton.Button1);
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Hands the URL to Process.Start with the "open" verb, so the shell opens it with the
        /// default handler for that kind of address.
        /// </summary>
        public static void openUrl(string targetUrl)
        {
            System.Diagnostics.ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo();
            pInfo.FileName = targetUrl;
            pInfo.Verb = "open";
            System.Diagnostics.Process.Start(pInfo);
        }
    }
}
