using System.Runtime.InteropServices;

namespace SetScanSnapSetting3
{
    /// <summary>
    /// Windows API functions FormMain calls. Where the DLL is absent (not Windows), the call throws
    /// and FormMain_Load's own error path runs.
    /// </summary>
    internal static class Win32API
    {
        // True when the current user is a member of the Administrators group.
        [DllImport("shell32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsUserAnAdmin();
    }
}
