/*
 * Reads a kana area of up to three marks. It joins the unit results, maps them through the third
 * kana dictionary, and then checks any multi-character result more strictly than the two-character
 * reader. A voiced mark is allowed only after ｶ through ﾄ or ﾊ through ﾎ, and a semi-voiced mark
 * only after ﾊ through ﾎ.
 */
using Definition;
using static Definition.Enums;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CommonReaderBL
{
    /// <summary>
    /// カナ ３文字で組み合わせるときのマーク検査
    /// </summary>
    class AreaValueCreaterKana3 : AreaValueCreater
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
            // More than three joined characters becomes "*" before the lookup.
            if (ret.Length > 3) { ret = "*"; }
            
            Dictionary<string, string> dictionaryAreaValueKana3 = readSettingEntity.GetAreaValueKanaDictionary3();
            if (dictionaryAreaValueKana3.ContainsKey(ret))
            {
                ret = dictionaryAreaValueKana3[ret];
            }
            // Any result longer than one character must end with ﾞ or ﾟ: "ｶﾞ" passes, "ｱﾞ" and
            // "ｶﾟ" become "*", and a two-letter pair without a mark is rejected.
            if (ret.Length > 1)
            {
                if (ret.EndsWith("ﾞ"))
                {
                    if (Regex.IsMatch(ret, @"^[ｶ-ﾄﾊ-ﾎ]"))
                    {
                        //OK
                    }
                    else { ret = "*"; }

                }
                else if (ret.EndsWith("ﾟ"))
                {
                    if (Regex.IsMatch(ret, @"^[ﾊ-ﾎ]"))
                    {
                        //OK
                    }
                    else { ret = "*"; }
                }
                else
                {
                    ret = "*";
                }
            }
            return ret;

        }

    }
}
