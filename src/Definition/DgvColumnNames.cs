/*
 * Holds Dgv column names as camelCase const strings, so the code that creates a column and the
 * code that reads it share one spelling.
 */
namespace Definition
{
    /// <summary>
    /// Dgvカラム名の定義
    /// </summary>
    public static class DgvColumnNames
    {
        /// <summary>選択</summary>
        public const string IsChecked = "isChecked";

        /// <summary>エラー種別</summary>
        public const string ErrorTypeName = "errorTypeName";

        /// <summary>件数</summary>
        public const string ErrorCount = "errorCount";

        /// <summary>エラー検出状態</summary>
        public const string MarkErrorType = "markErrorType";

        /// <summary>エラー確認状態</summary>
        public const string CellColor = "cellColor";
        /// <summary>
        /// cellColorChecked is its own column, separate from cellColor.
        /// </summary>
        public const string CellColorChecked = "cellColorChecked";
        public const string JudgeType = "judgeType";
    }

}
