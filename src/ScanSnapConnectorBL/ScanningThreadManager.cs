/*
 * Runs ScanningManager.Scan on a background thread, one scan at a time. The constructor stores the
 * values for the settings file. StartScan writes that file with ScanSettingWriter before starting
 * the thread. The outcome of a scan is read from ScanningManager.ScanSnapAlert, not from this
 * class.
 */
using System.Reflection;
using System.Threading;

namespace ScanSnapConnectorBL
{
    public class ScanningThreadManager
    {
        private Thread scanningThread;

        private string destFolder;
        private string applicationDisplayName;
        private string parentWindowClassName;
        private int readSideCount;
        private string ifVersion;

        private bool setScanSetting = false;

        public bool IsScannning
        {
            get { return scanningThread != null && scanningThread.IsAlive; }
        }
        
        public ScanningThreadManager(string destFolder, string applicationDisplayName,
            string parentWindowClassName, int sheetSideCount, string ifVersion)
        {

            this.destFolder = destFolder;
            this.applicationDisplayName = applicationDisplayName;
            this.parentWindowClassName = parentWindowClassName;
            // The side count is stored as readSideCount, which decides BlankPageSkip in the
            // settings file.
            this.readSideCount = sheetSideCount;
            this.ifVersion = ifVersion;
        }

        public bool StartScan()
        {
            // A scan still running makes the call return false without touching the settings file.
            if (IsScannning)
            {
                return false;
            }

            // While setScanSetting is false, the settings file is rewritten before every scan.
            if (!setScanSetting)
            {
                var sw = new ScanSettingWriter();
                sw.WriteSetting(destFolder, applicationDisplayName, Assembly.GetEntryAssembly().Location, parentWindowClassName, readSideCount, ifVersion);
            }

            // A new thread is created for each scan, and IsScannning reports whether the latest
            // one is still alive.
            scanningThread = new Thread(runScanStarter);
            scanningThread.Start();

            return true;
        }

        private void runScanStarter()
        {
            ScanningManager.Scan(Assembly.GetEntryAssembly().Location);
        }
    }
}
