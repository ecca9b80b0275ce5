using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Core
{
    /// <summary>
    /// 指定したタイトルのウィンドウのウィンドウクラス名を取得するクラスです(スキャナの連携先ウィンドウの指定に使います)。
    /// </summary>
    public class ClassNameGetter
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// タイトルがwindowTitleのウィンドウのクラス名を返します。見つからない(またはWindowsのウィンドウ機能がない)ときは空文字です。
        /// </summary>
        public string GetClassName(string windowTitle)
        {
            try
            {
                IntPtr hWnd = FindWindow(null, windowTitle);
                if (hWnd == IntPtr.Zero)
                {
                    return "";
                }
                var className = new StringBuilder(256);
                int length = GetClassName(hWnd, className, className.Capacity);
                return length > 0 ? className.ToString() : "";
            }
            catch (DllNotFoundException)
            {
                return "";
            }
            catch (EntryPointNotFoundException)
            {
                return "";
            }
        }
    }
}
