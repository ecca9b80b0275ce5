/*
 * Entry point for a Windows Forms process: it turns on visual styles and the GDI text rendering
 * default before any window is created.
 */
using System;
using System.Windows.Forms;

namespace CommonConfirmerUI
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
