/*
 * Declares read-only lookups: the set of number column names, then, for a given name, its smallest
 * and largest digit count; nothing here sets values.
 */
using System.Collections.Generic;

namespace Definition
{
    /// <summary>
    /// OptionMarkの値の取得/設定をするインターフェース
    /// </summary>
    public interface IGettableNumberSetting
    {
        /// <summary>
        /// 採点用途では部分点を示す【記号】セットはステート値が混在するため対象外としている。
        /// 【記号】セットのカラム名はリターンしない。
        /// Enum化もしない（部分点を売り不可能な読取セットも対象。だがこれをEnumで統制するのは不可能に近いと考えるため）。
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetNumberColumnNames();

        int GetMaxDigit(string columnName);
        int GetMinDigit(string columnName);
    }
}
