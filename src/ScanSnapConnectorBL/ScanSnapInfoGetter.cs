/*
 * Reads what is installed of the scanner software from the App Paths registry entry for
 * PfuSsMon.exe under HKEY_LOCAL_MACHINE. The default value gives the executable path and the
 * "Path" value gives its folder. Most checks compare the executable's file version against fixed
 * thresholds. CheckInstalledScanSnapHome11_1_0_30 instead reads a VERSION string from
 * PfuSsMonVL.ini in that folder and parses it with the private ScanSnapVersion struct. The display
 * name is worked out once and cached in a static field.
 */
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

using SSCore;

namespace ScanSnapConnectorBL
{
    public class ScanSnapInfoGetter
    {
        /// <summary>
        /// Empty until GetScanSnapManagerDisplayName first runs; after that the cached name is
        /// returned without reading the registry again, even if the installation changes.
        /// </summary>
        private static string scansnapManagerDisplayName;

        public static bool CheckInstalledScanSnapManager()
        {
            string path = GetScanSnapManagerPath();
            // Installed means only that the App Paths default value is non-empty; the file itself
            // is not checked.
            return !string.IsNullOrEmpty(path);
        }

        /// <summary>
        /// ScanSnap Homeのインストールパスを、レジストリから取得
        /// </summary>
        /// <returns></returns>
        public static string GetScanSnapManagerPath()
        {
            string scanSnapManager_path = "";

            // The key is opened read-only. A missing key leaves the result as "".
            using (RegistryKey scanSnapManager_registryKey
                = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\PfuSsMon.exe", false))
            {
                if (scanSnapManager_registryKey != null)
                {
                        scanSnapManager_path = scanSnapManager_registryKey.GetValue("").ToString();
                        scanSnapManager_registryKey.Close();
                        scanSnapManager_registryKey.Flush();
                }
            }

            return scanSnapManager_path;
        }


        /// <summary>
        /// ScanSnap Homeのインストールパスを、レジストリから取得
        /// </summary>
        /// <returns></returns>
        public static string GetScanSnapManagerFolderPath()
        {
            string scanSnapManager_path = "";

            using (RegistryKey scanSnapManager_registryKey
                = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\PfuSsMon.exe", false))
            {
                if (scanSnapManager_registryKey != null)
                {
                    // Convert.ToString turns a missing Path value into an empty string.
                    scanSnapManager_path = Convert.ToString(scanSnapManager_registryKey.GetValue("Path"));
                    scanSnapManager_registryKey.Close();
                    scanSnapManager_registryKey.Flush();
                }
            }

            return scanSnapManager_path;
        }

        /// <summary>
        /// 自動スキャンに対応しているか
        /// </summary>
        /// <returns></returns>
        public static bool GetSupportedAutoScan()
        {
            string path = GetScanSnapManagerPath();
            if (string.IsNullOrEmpty(path))
                return false;

            // The version comes from the executable's file version resource, not from the ini
            // file.
            var info = FileVersionInfo.GetVersionInfo(path);

            // Worked cases: 7.0.0 passes here; 6.1.0 and 6.0.10 pass on the next line; 6.0.9 and
            // every 5.x fail.
            if (info.FileMajorPart > 6)
                return true;

            if (info.FileMajorPart == 6 && (info.FileMinorPart > 0 || info.FileBuildPart >= 10))
                return true;

            return false;
        }

        /// <summary>
        /// 自動スキャンの設定のみに対応しているか
        /// </summary>
        /// <returns></returns>
        public static bool GetSupportedAutoScanSettingOnly()
        {
            string path = GetScanSnapManagerPath();
            if (string.IsNullOrEmpty(path))
                return false;

            var info = FileVersionInfo.GetVersionInfo(path);

            // Same scheme with a lower threshold: 6.x and 5.1.0 pass, 5.0.20 passes, and 5.0.19
            // fails.
            if (info.FileMajorPart > 5)
                return true;

            if (info.FileMajorPart == 5 && (info.FileMinorPart > 0 || info.FileBuildPart >= 20))
                return true;

            return false;
        }

        public static string GetScanSnapManagerDisplayName()
        {
            // An empty cache triggers the lookup, so the version is read at most once while the
            // name stays cached.
            if (string.IsNullOrEmpty(scansnapManagerDisplayName))
            {
                string path = GetScanSnapManagerPath();
                // With no installation found, the same name as for major version 10 or later is
                // chosen.
                if (string.IsNullOrEmpty(path)) {
                    scansnapManagerDisplayName = "ScanSnap Home";
                    return scansnapManagerDisplayName;
                }

                if (FileVersionInfo.GetVersionInfo(path).FileMajorPart >= 10) {
                    scansnapManagerDisplayName = "ScanSnap Home";
                    return scansnapManagerDisplayName;
                }

                scansnapManagerDisplayName = "ScanSnap Manager";
                return scansnapManagerDisplayName;
            }
            else
                return scansnapManagerDisplayName;
        }

        /// <summary>
        /// Scan10以上のバージョンの有無
        /// </summary>
        /// <returns></returns>
        public static bool CheckInstalledScanSnapHome()
        {
            string path = ScanSnapInfoGetter.GetScanSnapManagerPath();
            if (string.IsNullOrEmpty(path))
                return false;

            // Only the major part counts: 10.0.0 passes and 9.9.99 fails.
            var version = FileVersionInfo.GetVersionInfo(path).FileMajorPart;
            if (version >= 10)
                return true;

            return false;
        }

        /// <summary>
        /// Scan11_1_0_30以上のバージョンの有無
        /// </summary>
        /// <returns></returns>
        public static bool CheckInstalledScanSnapHome11_1_0_30()
        {
            {
                string path = ScanSnapInfoGetter.GetScanSnapManagerPath();
                if (string.IsNullOrEmpty(path))
                    return false;
            }

            // The ini file must exist in the registered folder; without it the answer is false
            // whatever the executable's version.
            string iniPath = Path.Combine(ScanSnapInfoGetter.GetScanSnapManagerFolderPath(), "PfuSsMonVL.ini");
            if (File.Exists(iniPath)) {
                try {
                    var version = getSanSnapVersionFromIni();
                    
                    if (version.MajorPart > 11) {
                        return true;
                    }
                    else if (version.MajorPart == 11) {
                        if (version.MinorPart > 1) {
                            return true;
                        }
                        else if (version.MinorPart == 1) {
                            if (version.BuildPart > 0) {
                                return true;
                            }
                            else if (version.BuildPart == 0) {
                                if (version.PrivatePart >= 30) {
                                    return true;
                                }
                                else return false;
                            }
                            else return false;
                        }
                        else return false;
                    }

                    else return false;
                }
                catch (Exception e) {
                    return false;
                }
            }
            else return false;
        }

        /// <summary>
        /// Parses a dotted version of one to four numeric parts, with missing trailing parts set to
        /// 0: "11.1" gives 11, 1, 0, 0. Split always yields at least one element, so an empty
        /// string reaches int.Parse and throws, and five or more parts throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        struct ScanSnapVersion
        {
            public int MajorPart;
            public int MinorPart;
            public int BuildPart;
            public int PrivatePart;

            public ScanSnapVersion(string versionString)
            {
                var lst = versionString.Split('.');
                switch (lst.Length) {
                    case 4:
                        MajorPart = int.Parse(lst[0]);
                        MinorPart = int.Parse(lst[1]);
                        BuildPart = int.Parse(lst[2]);
                        PrivatePart = int.Parse(lst[3]);
                        break;
                    case 3:
                        MajorPart = int.Parse(lst[0]);
                        MinorPart = int.Parse(lst[1]);
                        BuildPart = int.Parse(lst[2]);
                        PrivatePart = 0;
                        break;
                    case 2:
                        MajorPart = int.Parse(lst[0]);
                        MinorPart = int.Parse(lst[1]);
                        BuildPart = 0;
                        PrivatePart = 0;
                        break;
                    case 1:
                        MajorPart = int.Parse(lst[0]);
                        MinorPart = 0;
                        BuildPart = 0;
                        PrivatePart = 0;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        static ScanSnapVersion getSanSnapVersionFromIni()
        {
            // Rebuilds the same ini path that the caller has already checked for existence.
            string iniPath =
                    Path.Combine(ScanSnapInfoGetter.GetScanSnapManagerFolderPath(), "PfuSsMonVL.ini");

            string versionString = "";
            using (var fcgi = new Core.FileContentsGetter_Ini(iniPath)) {
                // Reads the VERSION entry of the COMMON section; the reader is disposed before the
                // string is parsed.
                versionString = fcgi.getValueString(@"COMMON", "VERSION");
            }

            return new ScanSnapVersion(versionString);
        }
    }
}
