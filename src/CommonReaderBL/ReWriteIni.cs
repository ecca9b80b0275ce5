using System.Reflection;
using Core;

namespace CommonReaderBL
{
    /// <summary>
    /// Writes the ScanSnap scan setting file (ReadingManager.WriteIni), the same file
    /// ReadingStart writes in manual ScanSnap mode.
    /// </summary>
    public static class ReWriteIni
    {
        /// <param name="windowTitle">title of the window the scanner software connects to</param>
        /// <param name="saveFolder">folder the scanned images go to (the watch folder)</param>
        /// <param name="sideCount">sides read per sheet</param>
        public static void reWriteini(string windowTitle, string saveFolder, int sideCount)
        {
            ScanSnapConnectorBL.ScanSnapSetting ss;
            ScanSnapConnectorBL.ScanSnapSettingCreator.CreateScanSnapSetting(out ss);
            new ScanSnapConnectorBL.ScanSettingWriter().WriteSetting(saveFolder, ss.label, Assembly.GetEntryAssembly().Location, new ClassNameGetter().GetClassName(windowTitle), sideCount, ss.ifVersion);
        }
    }
}
