/*
 * Runs one automatic scan by sending WM_COPYDATA messages to the scanner manager's main window,
 * which is found by its window class. If the window is missing, the registered executable is
 * started and polled for. Then a connect request (mode 0), a start-scan request, and a disconnect
 * request (mode 1) are sent in that order. The result is not returned; it is left in
 * ScanSnapAlert.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using SSCore;

namespace ScanSnapConnectorBL
{
    public class ScanningManager
    {
        /// <summary>
        /// Set to null at the start of every Scan and to a message on failure. The last assignment
        /// wins, so a failed disconnect replaces an earlier start-scan message.
        /// </summary>
        public static string ScanSnapAlert;

        #region internal DLL_USER32
        
        [DllImport(@"USER32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName,  string lpWindowName);

        #endregion

        #region internal DLL_ADVAPI32

        /// <summary>
        /// These wrappers read the executable path directly through the Win32 registry API.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, uint samDesired, out UIntPtr phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, IntPtr lpReserved, out uint lpType, StringBuilder lpData, ref uint lpcbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegCloseKey(UIntPtr hKey);

        [DllImport("User32.dll", CharSet = CharSet.Unicode)]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, uint wParam, ref SSCore.Defs.COPYDATASTRUCT lParam);

        [DllImport("User32.dll", CharSet = CharSet.Unicode)] //GetClassName用
        private static extern int GetClassNameA(IntPtr hWnd, byte[] lpClassName, int nMaxCount);

        #endregion

        public static void Scan(string parentExecutableFilePath)
        {
            ScanSnapAlert = null;

            #region Find ScanSnap Manager window.

            int ret;

           var hWnd_owner = IntPtr.Zero;
            // A null window name matches any window of this class.
            hWnd_owner = FindWindow("ScanSnap Manager MainWndClass", null);

            if (hWnd_owner == IntPtr.Zero)
            {
                // The path is read from the same App Paths default value that ScanSnapInfoGetter
                // uses.
                string ssmanager_path = getSsManagerPath();
                if (!string.IsNullOrEmpty(ssmanager_path))
                {
                    try
                    {
                        Process.Start(ssmanager_path);

                        // Polls up to 10 times at 500 ms intervals, so at most about 5 seconds are
                        // spent waiting for the started application to show its window.
                        for (int i = 0; i < 10; i++)
                        {
                            System.Threading.Thread.Sleep(500);
                            hWnd_owner = FindWindow("ScanSnap Manager MainWndClass", null);
                            if (hWnd_owner != IntPtr.Zero)
                                break;
                        }
                    }
                    catch
                    {
                        ScanSnapAlert =
                            "ScanSnap自動スキャンが実行できません。" + Environment.NewLine +
                            "ScanSnap Home（Manager）が起動されている事をご確認ください。";

                        return;
                    }
                }

                // Also reached when no path is registered or the window never appeared during
                // polling.
                if (hWnd_owner == IntPtr.Zero)
                {
                    ScanSnapAlert =
                        "ScanSnap自動スキャンが実行できません。" + Environment.NewLine +
                        "ScanSnap Home（Manager）が起動されている事をご確認ください。";

                    return;
                }
            }

            #endregion

            
            // Failure codes are offset by stage so one message table tells them apart: a connect
            // result of 2 becomes 102, and a start-scan result of 2 becomes 202.
            ret = sendControlCommand(hWnd_owner, 0, parentExecutableFilePath);
            if (ret != 0)
            {
                ScanSnapAlert = SSCore.Defs.GetFailToAutoScanMessage(ret + 100);
                return;
            }

            // Once the connect request has succeeded, the finally block always sends the
            // disconnect request, even if sendStartScan throws.
            try
            {
                ret = sendStartScan(hWnd_owner);
                if (ret != 0)
                    ScanSnapAlert = SSCore.Defs.GetFailToAutoScanMessage(ret + 200);
            }
            finally
            {
                ret = sendControlCommand(hWnd_owner, 1, parentExecutableFilePath);
                // A disconnect result of 0 or 1 is accepted; any other value becomes a 300-range
                // message.
                if (ret != 0 && ret != 1)
                    ScanSnapAlert = SSCore.Defs.GetFailToAutoScanMessage(ret + 300);

            }
        }

        /// <summary>
        /// ScanSnapのインストールパス取得
        /// </summary>
        /// <returns></returns>
        private static string getSsManagerPath()
        {
            UIntPtr hKey = new UIntPtr();

            uint samDesired = 0x20019;

            // 0x80000002 is HKEY_LOCAL_MACHINE, so this reads the same key as ScanSnapInfoGetter.
            int ret = RegOpenKeyEx(new UIntPtr(0x80000002u), @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\PfuSsMon.exe", 0, samDesired, out hKey);
            if (ret == 0)
            {
                // strLength is a byte count on input and receives the data size on success. Data
                // larger than 1024 bytes makes the query fail, and null is returned.
                uint strLength = 1024;
                uint regType;
                string scanSnapManager_path = null;
                StringBuilder outputStrBldr = new StringBuilder((int)strLength);

                if (RegQueryValueEx(hKey, "", IntPtr.Zero, out regType, outputStrBldr, ref strLength) == 0)
                    scanSnapManager_path = outputStrBldr.ToString();

                // The key is closed whether or not the query succeeded.
                RegCloseKey(hKey);

                return scanSnapManager_path;
            }

            return null;
        }

        /// <summary>
        /// ScanSnap連携の接続制御
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="mode"></param>
        /// <param name="parentExecutableFilePath"></param>
        /// <returns></returns>
        private static int sendControlCommand(IntPtr hWnd, int mode, string parentExecutableFilePath)
        {
            SSCore.Defs.COPYDATASTRUCT cds;
            cds = new SSCore.Defs.COPYDATASTRUCT();
            // dwData tells the receiver which structure follows: 2 here, 3 in sendStartScan.
            cds.dwData = (IntPtr)2;
      
            SSCore.Defs.SS_NOTIFY notify;
            notify = new SSCore.Defs.SS_NOTIFY();
            notify.Mode = mode;
            // The application is identified by the registry key name saved in the user config. It
            // is encoded as ASCII into a zero-filled 255-byte buffer, so non-ASCII characters
            // become '?', and a name longer than 255 bytes makes Array.Copy throw.
            notify.AppName = new byte[255];
            byte[] tmp = System.Text.Encoding.ASCII.GetBytes(SSRegistryKey.GetRegistryKeyNameFromUserConfig(parentExecutableFilePath));
            Array.Copy(tmp, notify.AppName, tmp.Length);

            // MemoryAllocate
            cds.lpData = Marshal.AllocCoTaskMem(Marshal.SizeOf(notify));
            Marshal.StructureToPtr(notify, cds.lpData, true);

            // cbData must equal the marshalled size so the receiver reads exactly one structure.
            cds.cbData = Marshal.SizeOf(notify);

            // Send connection control request to ScanSnap Manager
            int ret = SendMessage(
                hWnd,
                0x4A,
                0,
                ref cds
                );

            // MemoryFree
            Marshal.FreeCoTaskMem(cds.lpData);

            // SendMessage returns only after the receiving window has handled the message, so the
            // buffer is freed only after it has been read. ret is that window's result, and Scan
            // treats 0 as success.
            return ret;
        }

        /// <summary>
        /// ScanSnapのスキャン開始指示
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        private static int sendStartScan(IntPtr hWnd)
        {
            SSCore.Defs.COPYDATASTRUCT cds;
            cds = new SSCore.Defs.COPYDATASTRUCT();
            cds.dwData = (IntPtr)3;

            SSCore.Defs.SS_SCAN scan;
            scan = new SSCore.Defs.SS_SCAN();
            // Mode 0 and ScanningSide false are fixed; the caller cannot choose them.
            scan.Mode = 0;
            scan.ScanningSide = false;

            // MemoryAllocate
            cds.lpData = Marshal.AllocCoTaskMem(Marshal.SizeOf(scan));
            Marshal.StructureToPtr(scan, cds.lpData, true);

            cds.cbData = Marshal.SizeOf(scan);

            // Send StartScan request to ScanSnap Manager
            int ret = SendMessage(
                hWnd,
                0x4A,
                0,
                ref cds
                );

            // MemoryFree
            Marshal.FreeCoTaskMem(cds.lpData);

            return ret;
        }
    }
}
