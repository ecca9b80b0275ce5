/*
 * Holds shared constants, interop structures and path helpers for talking to a scanner manager
 * process through Windows messages and for locating its settings files. The structs mirror native
 * layouts so they can be marshaled into a WM_COPYDATA payload. The static helpers build
 * per-executable settings paths and map numeric auto-scan error codes to Japanese user messages.
 * The only state is the public static registry strings at the end, which any caller can reassign.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SSCore
{
    public static class Defs
    {

        /// <summary>
        /// Windows message id for WM_COPYDATA (0x4A).
        /// </summary>
        public const int WM_COPYDATA = 74;

        /// <summary>
        /// Field order and types follow the Win32 COPYDATASTRUCT; cbData is the byte count of the
        /// buffer at lpData.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        // スキャンスナップのトリガーイベント専用構造体
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct SS_NOTIFY
        {
            public int Mode;
            /// <summary>
            /// Marshals as an inline 255-byte block right after Mode, so the native struct takes 4
            /// + 255 bytes, padded to 260 under Pack 4.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public byte[] AppName;
        }

        // スキャンスナップのスキャンイベントに渡すパラメータ
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct SS_SCAN
        {
            public int Mode;	// スキャンかプレスキャンか
            /// <summary>
            /// A bool field marshals as a 4-byte Win32 BOOL by default, so this struct is 8 bytes
            /// natively.
            /// </summary>
            public bool ScanningSide;	// 両面スキャンかどうか
        }

        /// <summary>
        /// Registry App Paths entry for the manager executable, whose default value normally holds
        /// that executable's full path.
        /// </summary>
        public const string registryKeyPath_scansnapManager = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\PfuSsMon.exe";
        /// <summary>
        /// Each group of constants is a version split into major, minor, build and, for the last
        /// group, revision; the last group spells 11.1.0.30.
        /// </summary>
        public const int correspondingMajorVersion_AutoScan = 6;
        public const int correspondingMinorVersion_AutoScan = 0;
        public const int correspondingBuildVersion_AutoScan = 10;
        public const int correspondingMajorVersion_AutoScanSettingOnly = 5;
        public const int correspondingMinorVersion_AutoScanSettingOnly = 0;
        public const int correspondingBuildVersion_AutoScanSettingOnly = 20;
        public const int correspondingMajorVersion_ScanSnapHome = 10;
        public const int correspondingMajorVersion_ScanSnapHome11_1_0_30 = 11;
        public const int correspondingMinorVersion_ScanSnapHome11_1_0_30 = 1;
        public const int correspondingBuildVersion_ScanSnapHome11_1_0_30 = 0;
        public const int correspondingRevision_ScanSnapHome11_1_0_30 = 30;
        public const string iniFileName = "PfuSsMonVL.ini";
        private const string autoScanSettingFileName = "ScanSetting2.ini";
        private static string getAutoScanSettingDirectoryPath(string executableFilePath)
        {
            // Builds LocalApplicationData\<fixed folder>\<executable name without extension>; for
            // C:\apps\Tool.exe the last segment is Tool, so each executable gets its own
            // directory.
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Drasanor" ), Path.GetFileNameWithoutExtension(executableFilePath));
        }
        public static string GetAutoScanSettingFilePath(string executableFilePath)
        {
            return Path.Combine(getAutoScanSettingDirectoryPath(executableFilePath), autoScanSettingFileName);
        }
        /// <summary>
        /// Uses the same file name, but under a Components folder next to the executing assembly
        /// rather than a per-user folder.
        /// </summary>
        public static string GetAutoScanSettingFilePath_Original()
        {
			return Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Components"), autoScanSettingFileName);
        }
        public static string GetFailToAutoScanMessage(int errorCode)
        {
            // Codes are grouped by the advice shown: 101 and 201 ask the user to close the manager
            // window or retry later, and 103 asks them to quit the manager. 106, 206 and 207 ask
            // them to check power, connection and mobile use. Any other code gets only the code
            // line and the contact footer.
            switch (errorCode)
            {
                case 101:
                case 201:
                    return $"ScanSnap自動スキャンを実行できません（{errorCode.ToString()}）。" + Environment.NewLine + "ScanSnap Home（Manager）のウィンドウを閉じるか、時間を置いて再度お試し下さい。 " + Environment.NewLine + Environment.NewLine + "ScanSnap自動スキャンに関するお問い合わせはスキャネット株式会社まで";
                case 103:
                    return $"ScanSnap自動スキャンを実行できません（{errorCode.ToString()}）。" + Environment.NewLine + "ScanSnap Home（Manager）を終了してから再度お試し下さい。" + Environment.NewLine + Environment.NewLine + "ScanSnap自動スキャンに関するお問い合わせはスキャネット株式会社まで";
                case 106:
                case 206:
                case 207:
                    return $"ScanSnap自動スキャンを実行できません（{errorCode.ToString()}）。" + Environment.NewLine + "ScanSnapの電源がONになっているか、" + Environment.NewLine + "ScanSnapとPCが正しく接続されているか、" + Environment.NewLine + "または、ScanSnapがモバイル機器で使用中でないかご確認ください。" + Environment.NewLine + Environment.NewLine + "ScanSnap自動スキャンに関するお問い合わせはスキャネット株式会社まで";
                default:
                    return $"ScanSnap自動スキャンを実行できません（{errorCode.ToString()}）。" + Environment.NewLine + Environment.NewLine + "ScanSnap自動スキャンに関するお問い合わせはスキャネット株式会社まで";
            }
        }


        /// <summary>
        /// Ends with a backslash so a subkey name can be appended directly; these fields are
        /// mutable statics, not constants.
        /// </summary>
        public static string registryKeyParentPath = @"SOFTWARE\PFU\ScanSnap Extension\";
        public static string userConfigKey_registryKeyName = "SSRegistryKeyName";
        public static string userConfigKey_confirmedSetAutoSettingOnLoading = "confirmedSetAutoSettingOnLoading";
    }
}
