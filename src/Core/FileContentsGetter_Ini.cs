/*
 * Reads string values from one INI file through the Windows profile API. The path given to the
 * constructor is used by every lookup, and the object holds nothing else between calls. Dispose
 * only sets a flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Core
{
    /// <summary>
    /// iniファイルから情報を取得するクラス
    /// </summary>
    public class FileContentsGetter_Ini : IDisposable
    {
        /// <summary>
        /// iniファイルの文字列取得API
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern uint GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            System.Text.StringBuilder lpReturnedString,
            uint nSize,
            string lpFileName);

        /// <summary>
        /// iniファイルの整数値取得API
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern uint GetPrivateProfileInt(
            string lpAppName, // section name
            string lpKeyName, // key name
            int nDefault, // default value
            string lpFileName); // initialization file name

        /// <summary>
        /// Handed to each profile call as is; the constructor does not open or check the file.
        /// </summary>
        private string filePath;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FileContentsGetter_Ini(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// Returns the value under the section and key, or an empty string when the key is absent,
        /// because the empty default is what the API copies into the buffer then.
        /// </summary>
        public string getValueString(string section, string key)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder(1024);
            // The buffer's capacity of 1024 is passed as nSize, so a longer value comes back cut
            // to fit; the count the API returns is not used.
            GetPrivateProfileString(section, key, "", result, System.Convert.ToUInt32(result.Capacity), this.filePath);
            return result.ToString();
        }

        [DllImport("kernel32.dll")]
        private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpstring, string lpFileName);


        #region IDisposable Support
        /// <summary>
        /// Set on the first Dispose call, so later calls do nothing.
        /// </summary>
        private bool disposedValue = false; // 重複する呼び出しを検出するには


        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                disposedValue = true;
            }
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
        }
        #endregion
    }
}
