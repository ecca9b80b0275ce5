/*
 * Reads a two-character kana area. Unit results are joined and mapped through the second kana
 * dictionary. Any two-character outcome must be a kana followed by a voiced or semi-voiced sound
 * mark, and one that fails becomes "*".
 */
using System;
using System.Collections.Generic;

using System.Text.RegularExpressions;
using Definition;
using static Definition.Enums;

namespace CommonReaderBL
{
    /// <summary>
    /// カナ ２文字で組み合わせるときのマーク検査
    /// </summary>
    internal class AreaValueCreaterKana2 : AreaValueCreater
    {

        /// <summary>
        /// エリア認識結果を取得します。
        /// </summary>
        /// <param name="unitValues">単位エリア判定結果</param>
        /// <param name="scannedDataEntity"></param>
        /// <param name="readSettingEntity"></param>
        /// <returns>エリア認識結果</returns>
        public override string GetAreaValue(IEnumerable<UnitValue> unitValues, Dictionary<MarkUnitType, double> threshold, ScannedDataEntity scannedDataEntity, ReadSettingEntity readSettingEntity)
        {
            string ret = "";
            foreach (UnitValue unitValue in unitValues)
            {
                MarkUnitType markUnitType = (MarkUnitType)unitValue.UnitType;
                MarkUnitJudge testMarkUnit = MarkUnitJudge.NewMarkUnitJudge(markUnitType);
                string result = testMarkUnit.GetUnitValue(unitValue, threshold, scannedDataEntity, readSettingEntity);
                if (result.Length > 0)
                {
                    ret += result;
                }
            }

            if (ret.Length == 0) { ret = "?"; }
            // More than two joined characters gives "*" before the lookup, so "*" itself may be
            // mapped.
            if (ret.Length > 2) { ret = "*"; }
            Dictionary<string, string> dictionaryAreaValueKana2 = readSettingEntity.GetAreaValueKanaDictionary2();
            if (dictionaryAreaValueKana2.ContainsKey(ret))
            {
                ret = dictionaryAreaValueKana2[ret];
            }
            // One-character results such as "?" and "*" skip the check.
            if (ret.Length == 2)
            {
                if (ret.EndsWith("ﾞ"))
                {
                    //OK
                }
                else if (ret.EndsWith("ﾟ"))
                {
                    // With a semi-voiced mark, the first character must come after ﾉ in the
                    // half-width range; e.g. "ﾊﾟ" passes and "ｶﾟ" becomes "*".
                    if (Regex.IsMatch(ret, @"^[ｱ-ﾉ]"))
                    {
                        ret = "*";
                    }
                    else
                    {
                        //OK
                    }
                }
                else
                {
                    // A second character that is neither sound mark is rejected.
                    ret = "*";
                }
            }

            return ret;

        }
    }
}
