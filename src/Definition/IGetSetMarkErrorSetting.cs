/*
 * Declares the contract for writing and reading mark-error checks column by column. Each Set
 * method configures one kind of check for a named column or set of columns, by a bool or by
 * limits, a regex pattern or a match value, and every one takes an errorName. GetCheckErrorType
 * returns a long per column, and GetMarkErrorSettings returns the MarkErrorSetting entries for it.
 */
using System.Collections.Generic;

namespace Definition
{
    /// <summary>
    /// OptionMarkの値の取得/設定をするインターフェース
    /// </summary>
    public interface IGetSetMarkErrorSetting
    {
        void SetNoMarkError(string columnName, bool setValue, string errorName);
        void SetNoMarkError(string columnName, bool setValue, string errorName, int answerCount, string startRange, string endRange);
        void SetMultiMarkError(string columnName, bool setValue, string errorName);
        void SetMarkCountError(string columnName, int minMarkCount, int maxMarkCount, string errorName);
        /// <summary>
        /// 選挙管理システム用のエラー設定オーバーロード
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="minMarkCount"> 「無得点」以外を選択する方の設定値を入れてください。</param>
        /// <param name="maxMarkCount"></param>
        /// <param name="errorName"></param>
        void SetMarkCountError_ElectionManagement(string columnName, int minMarkCount, int maxMarkCount, string errorName, string namelistColumnName);
        void SetMarkDigitError(string columnName, int minDigit, int maxDigit, string errorName);
        void SetMarkRangeError(string columnName, int minRange, int maxRange, string errorName);
        void SetKanaConversionError(string columnName, bool setValue, string errorName);
        void SetFormatError(string columnName, string regexPattern, string errorName);
        void SetFormatAndNoMarkError(string columnName, string regexPattern, string errorName);
        void SetMatchValueError(string columnName, string matchValue, string errorName);
        /// <summary>
        /// Duplication and name-list checks take several column names at once, unlike the
        /// single-column setters.
        /// </summary>
        void SetDuplicationError(IEnumerable<string> columnNames, bool setValue, string errorName);
        void SetNameListError(IEnumerable<string> columnNames, bool setValue, string errorName);
        void SetDigitalMarkMultiSelectionError(string columnName, bool setValue, string errorName);
        void SetNotScoringError(string columnName, bool setValue, string errorName);
        void SetNoAnswerError(string columnName, bool setValue, string errorName);
        void SetBlankFreeField(string columnName, string parentColumnName, bool setValue, string errorName);
        /// <summary>
        /// Returns long, the same width as MarkErrorNumber's Int64 base, rather than an enum.
        /// </summary>
        long GetCheckErrorType(string columnName);

        MarkErrorSetting[] GetMarkErrorSettings(string columnName);
    }
}
