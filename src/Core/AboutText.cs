using System;
using System.Text;

namespace Core
{
    /// <summary>
    /// バージョン情報・動作環境の説明文を作るクラスです。ログの先頭やバージョン情報画面に使います。
    /// </summary>
    public static class AboutText
    {
        /// <summary>
        /// 製品名・バージョン・会社名を並べた文を返します。withEnvironmentがtrueなら動作環境も加えます。
        /// </summary>
        public static string getAboutText(bool withEnvironment)
        {
            var sb = new StringBuilder();
            sb.AppendLine("製品名：" + AssemblyInfoGetter.GetProductName());
            sb.AppendLine("バージョン：" + AssemblyInfoGetter.GetProductVersion());
            sb.AppendLine("会社名：" + AssemblyInfoGetter.GetCompany());
            // The slash in the format is the culture's date separator, so its output follows the
            // current culture.
            sb.AppendLine("日時：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            if (withEnvironment)
            {
                sb.AppendLine("OS：" + Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " (64bit)" : " (32bit)"));
                sb.AppendLine("プロセス：" + (Environment.Is64BitProcess ? "64bit" : "32bit"));
                sb.AppendLine("CLR：" + Environment.Version);
                sb.AppendLine("カルチャ：" + System.Globalization.CultureInfo.CurrentCulture.Name);
                sb.AppendLine("プロセッサ数：" + Environment.ProcessorCount);
                // Integer division by 1 MiB drops the remainder, e.g. 157,810,688 bytes gives
                // 150MB.
                sb.AppendLine("作業メモリ：" + (Environment.WorkingSet / (1024 * 1024)) + "MB");
                sb.AppendLine("実行フォルダ：" + AppDomain.CurrentDomain.BaseDirectory);
            }
            return sb.ToString();
        }
    }
}
