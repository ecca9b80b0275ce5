using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Core;
using Microsoft.Win32;
using ScanSnapConnectorBL;
using SSCore;
using Xunit;

namespace MarkKun3.Tests
{
    public class ScanSnapTests
    {
        // Needs the runner's own process as the entry assembly (xunit.console -noappdomain);
        // Mono keeps HKEY_LOCAL_MACHINE under /etc/mono/registry.
        [Fact]
        public void RunProcess_StartsSSRWriter_WhichWritesTheRegistryEntry()
        {
            string exe = Assembly.GetEntryAssembly().Location;
            // The program starts SSRWriter.exe by its bare name from its own folder, where the build puts it.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(ScanSnapTests).Assembly.Location));
            // The user config exists once the program has started (ConfigControler seeds it).
            string userConfig = ConfigControler.GetUserConfigFilePath(Path.GetFileNameWithoutExtension(exe));
            Directory.CreateDirectory(Path.GetDirectoryName(userConfig));
            if (!File.Exists(userConfig)) File.WriteAllText(userConfig, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Settings />");
            string name = SSRegistryKey.CreateRegistryKeyName(exe);

            Assert.True(SSRegistryWriter.IF.RunProcess());

            string keyPath = SSRegistryKey.GetRegistryKeyPathFromUserConfig(exe);
            try
            {
                Assert.Equal(SSRegistryKey.CreateRegistryKeyPath(name), keyPath);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    Assert.Equal(exe, key.GetValue(""));
                    Assert.Equal(Defs.GetAutoScanSettingFilePath(exe), key.GetValue("Config"));
                    Assert.Equal(Path.GetDirectoryName(exe), key.GetValue("Path"));
                }
                Assert.True(SSRegistryKey.CheckWroteRegistry(exe));
                // The name now taken is skipped by the next probe.
                Assert.NotEqual(name, SSRegistryKey.CreateRegistryKeyName(exe));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(keyPath, false);
            }
        }

        // No scanner software here: its App Paths entry is absent, so the not-installed branches run.
        [Fact]
        public void ScannerSoftwareAbsent_NotInstalledPathsRun()
        {
            Assert.False(ScanSnapInfoGetter.CheckInstalledScanSnapManager());
            Assert.False(ScanSnapInfoGetter.GetSupportedAutoScan());
            Assert.False(ScanSnapInfoGetter.GetSupportedAutoScanSettingOnly());
            Assert.False(ScanSnapInfoGetter.CheckInstalledScanSnapHome11_1_0_30());

            ScanSnapSettingCreator.CreateScanSnapSetting(out ScanSnapSetting setting);
            Assert.Equal("1", setting.ifVersion);
            Assert.Equal(setting.label, setting.profileName);
        }

        // The program is x64: WM_COPYDATA's receiver reads Windows' 64-bit COPYDATASTRUCT
        // (pointer-sized dwData, cbData at 8, lpData at 16).
        [Fact]
        public void CopyDataStruct_HasTheNativeX64Layout()
        {
            Assert.Equal(8, IntPtr.Size);
            Assert.Equal(24, Marshal.SizeOf(typeof(Defs.COPYDATASTRUCT)));
            Assert.Equal(8, (int)Marshal.OffsetOf(typeof(Defs.COPYDATASTRUCT), "cbData"));
            Assert.Equal(16, (int)Marshal.OffsetOf(typeof(Defs.COPYDATASTRUCT), "lpData"));
        }

        [Theory]
        [InlineData(1, "1")]
        [InlineData(2, "0")]
        public void WriteSetting_BlankPageSkipFollowsSheetSides(int sides, string skip)
        {
            string exe = Path.Combine(Path.GetTempPath(), "ScanSnapTest" + sides + ".exe");
            string path = Defs.GetAutoScanSettingFilePath(exe);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            try
            {
                new ScanSettingWriter().WriteSetting("/tmp/watch", "label", exe, "WndClass", sides, "1");

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(2, lines.Count(l => l == "BlankPageSkip=" + skip));
                Assert.Contains("AutoConnectExe=ScanSnapTest" + sides + ".exe", lines);
                Assert.Contains("SaveFolder=/tmp/watch", lines);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(path), true);
            }
        }
    }
}
