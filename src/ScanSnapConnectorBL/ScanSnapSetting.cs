namespace ScanSnapConnectorBL
{
    /// <summary>
    /// ifVersion holds "11", "10" or "1", as chosen by ScanSnapSettingCreator.
    /// A class: CommonReaderIF.ScanSettingWriter starts its variable at null before the out call.
    /// </summary>
    public class ScanSnapSetting
    {
        public string ifVersion;
        public string label;
        public string profileName;
    }
}
