/*
 * Exposes the Win32 GetForegroundWindow call, which returns the foreground window's handle as an
 * IntPtr.
 */
using System;

using System.Runtime.InteropServices;

namespace CommonConfirmerBL.CustomReport
{
    public class WinAPI
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern System.IntPtr GetForegroundWindow();
    }
}
