namespace Definition
{
    /// <summary>
    /// KeyPropertyの値を管理する構造体
    /// </summary>
    public struct KeyProperty
    {
        /// <summary>
        /// 項目名
        /// </summary>
        public string propertyName;
        /// <summary>
        /// 桁数の上限
        /// </summary>
        public int maximumDigit;
        /// <summary>
        /// 桁数の下限
        /// </summary>
        public int minimumDigit;
        /// <summary>
        /// 形式
        /// </summary>
        public string format;
        /// <summary>
        /// キー項目Flag, Trueならkey項目
        /// </summary>
        public bool isKey;
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="propertyName">項目名</param>
        /// <param name="maximumDigit">桁数の上限</param>
        /// <param name="minimumDigit">桁数の下限</param>
        /// <param name="format">形式</param>
        /// <param name="isKey">キー項目Flag, Trueならkey項目</param>
        public KeyProperty(string propertyName, int maximumDigit, int minimumDigit, string format, bool isKey = true)
        {
            this.propertyName = propertyName;
            // Note the argument order: the maximum comes before the minimum. The two are not
            // checked against each other.
            this.maximumDigit = maximumDigit;
            this.minimumDigit = minimumDigit;
            this.format = format;
            this.isKey = isKey;
        }
    }
}
