/*
 * Guards against starting the program twice. CheckSameProcess asks ExistsSameProcess whether
 * another process shares this one's name, and if so shows a notice and ends this process.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace MarkKun3
{
    /// <summary>
    /// 二重起動の確認
    /// </summary>
    public static class ProcessManager
    {
        /// <summary>
        /// 同じプログラムがすでに動いていれば、そのことを知らせてこのプロセスを終える
        /// </summary>
        public static void CheckSameProcess()
        {
            if (ExistsSameProcess())
            {
                MessageBox.Show("すでに起動しています。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                // Environment.Exit ends the process right away, with exit code 0.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// 自分以外に、同じ実行ファイル名のプロセスがあるか
        /// </summary>
        public static bool ExistsSameProcess()
        {
            using (Process current = Process.GetCurrentProcess())
            {
                // Matching is by process name (the executable name without extension), and the
                // list includes this process itself.
                Process[] same = Process.GetProcessesByName(current.ProcessName);
                try
                {
                    foreach (Process p in same)
                    {
                        // Ids tell this process apart from the others with the same name.
                        if (p.Id != current.Id)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                finally
                {
                    // Each Process object in the list is disposed in the finally block, including
                    // on the early return true.
                    foreach (Process p in same)
                    {
                        p.Dispose();
                    }
                }
            }
        }
    }
}
