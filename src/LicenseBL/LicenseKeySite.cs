/*
 * Opens one of three license-code web pages with Process.Start, one method per page. A failure to
 * launch is ignored and never reported to the caller.
 */
using System.Diagnostics;

namespace LicenseBL
{
    public class LicenseKeySite
    {
        public static void ShowWebSite_cocorochan()
        {
            try
            {
                // The URL is passed straight to Process.Start, which opens it with the default
                // handler.
                Process.Start(@"https://license.vendor.example/cocoro/licensecode.php");
            }
            catch
            {
                // 環境により、処理が失敗するケースがあるため、無視。
            }
        }
        public static void ShowWebSite_courseeval()
        {
            try
            {
                Process.Start(@"https://license.vendor.example/course/licensecode.php");
            }
            catch
            {
                // 環境により、処理が失敗するケースがあるため、無視。
            }
        }
        public static void ShowWebSite_election()
        {
            try
            {
                Process.Start(@"https://license.vendor.example/election/licensecode.php");
            }
            catch
            {
                // 環境により、処理が失敗するケースがあるため、無視。
            }
        }
    }
}
