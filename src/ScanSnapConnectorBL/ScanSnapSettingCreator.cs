/*
 * Fills a new ScanSnapSetting with an interface version chosen from the installed software's
 * version, and sets the fixed label used as the profile name.
 */
using SSCore;

namespace ScanSnapConnectorBL
{
    public class ScanSnapSettingCreator
    {
        public static void CreateScanSnapSetting(out ScanSnapSetting scansnapsetting)
        {
            scansnapsetting = new ScanSnapSetting();

            if(ScanSnapInfoGetter.CheckInstalledScanSnapHome11_1_0_30()) {
                scansnapsetting.ifVersion = "11";
            }
            else if (ScanSnapInfoGetter.CheckInstalledScanSnapHome()) {
                scansnapsetting.ifVersion = "10";
            }
            else {
                scansnapsetting.ifVersion = "1";
            }

            scansnapsetting.label = "スキャネットシート®";
            scansnapsetting.profileName = scansnapsetting.label;
        }
    }
}
