namespace ScanSnapConnectorBL
{
    /// <summary>
    /// ifVersion holds "11", "10" or "1", as chosen by ScanSnapSettingCreator.
    /// </summary>
    public struct ScanSnapSetting
    {
        public string ifVersion;
        public string label;
        public string profileName;
    }
}
