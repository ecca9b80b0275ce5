namespace Definition
{
    /// <summary>
    /// 外部リソースファイルの名前の定数置き場
    /// </summary>
    public static class ResourceFileNames
    {
        /// <summary>
        /// マークくん/こころちゃんの最新版書き出しファイルRegisterOutPut
        /// </summary>
        public const string outputSettingMrkXML = "outputSettingMrk.xmsl";
        /// <summary>
        /// マークくん/こころちゃんの最新版書き出しファイルRegisterOutPutのXML定義
        /// </summary>
        public const string outputSettingMrkXSD = "outputSettingMrk.xssd";
        /// <summary>
        /// マークくん/こころちゃんの書き出しファイルRegisterOutPut
        /// </summary>
        public const string outputSettingMstMrkXML = "outputSettingMstMrk.xmsl";
        /// <summary>
        /// マークくん/こころちゃんの書き出しファイルRegisterOutPutのXML定義
        /// </summary>
        public const string outputSettingMstMrkXSD = "outputSettingMstMrk.xssd";
    }
}
