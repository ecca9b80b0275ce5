/*
 * Holds string constants that name option values. Each member is a compile-time const, so its text
 * is copied into every place that uses it, and callers refer to these fields instead of spelling
 * out the strings themselves.
 */
using Core;

namespace Definition
{
    /// <summary>
    /// オプション値の名称を管理する
    /// </summary>
    public class OptionValueNames
    {
        /// <summary>
        /// 記入枠ID
        /// </summary>
        public const string ParentDataUnit = "ParentDataUnitID";
        /// <summary>
        /// 認識対象属性
        /// </summary>
        public const string CheckAttribute = "checkAttribute";

        public const string FindPeakFlag = "FindPeakFlag";

        /// <summary>
        /// The stored text starts in lowercase, although the field name does not.
        /// </summary>
        public const string Threshold = "threshold";

        public const string ParentSheetPageID = "parentSheetPageID";

        /// <summary>
        /// 準記入枠・解答枠
        /// </summary>
        public const string PartType = "partType";

        public const string PartName = "partName";

        public const string EnableMarkErrorSetting = "EnableMarkErrorSetting";

        /// <summary>
        /// 読み込んだシートの回転角度
        /// </summary>
        public const string turnSheetPageAngle = "turnSheetPageAngle";

        /// <summary>
        /// The field name and its text are identical and written in capitals.
        /// </summary>
        public const string DATAUNITVISIBLITY = "DATAUNITVISIBLITY";

        public const string FreeComment = "freeComment";

        public const string SheetPageAnswerAreaMaxScale = "sheetPageAnswerAreaMaxScale";

        /// <summary>
        /// 記述式特別対応（赤ペン字認識伸ばし度の評価）
        /// </summary>
        public const string ScoreArea_AbcScoring = "scoreArea_AbcScoring";
    }
}
