namespace Definition
{
    /// <summary>
    /// 出席管理の科目の表（DataunitEntity.GetDataUnit_Subject）の列の位置。
    /// </summary>
    public enum Subject
    {
        /// <summary>科目のデータユニットID</summary>
        DATAUNITID = 0,
        /// <summary>科目名</summary>
        SUBJECTNAME = 1,
    }
}
