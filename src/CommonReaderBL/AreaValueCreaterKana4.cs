/*
 * Builds the answer for a kana area from its units. The non-empty values from each unit's judge
 * are joined with no separator, and the joined key is looked up in the reading settings' fourth
 * kana table. If no unit is marked, the result is "?". A key missing from the table gives "*". A
 * mapped value longer than one character must be a base kana followed by a half-width voiced or
 * semi-voiced mark, or it becomes "*" as well.
 */
using Core;
using System;
using System.Collections.Generic;

namespace CommonReaderBL
{
    internal class AreaValueCreaterKana4 : AreaValueCreater
    {
        public override string GetAreaValue(IEnumerable<Definition.UnitValue> unitValues, Dictionary<Definition.Enums.MarkUnitType, double> threshold, Definition.ScannedDataEntity scannedDataEntity, Definition.ReadSettingEntity readSettingEntity)
        {
            const string delimiter = "";
            string areaValue = "";

            foreach (Definition.UnitValue unitValue in unitValues)
            {
                Definition.Enums.MarkUnitType markUnitType = (Definition.Enums.MarkUnitType)unitValue.UnitType;
                // A judge is made for each unit from that unit's own type, so one area can hold
                // units of different mark types.
                MarkUnitJudge markUnitJudge = MarkUnitJudge.NewMarkUnitJudge(markUnitType);

                string markUnitValue = markUnitJudge.GetUnitValue(unitValue, threshold, scannedDataEntity, readSettingEntity);
                if (markUnitValue.Length > 0)
                {

                    areaValue = areaValue + delimiter + markUnitValue;
                }

            }

            Dictionary<string, string> areaValueKanaDictionary = readSettingEntity.GetAreaValueKanaDictionary4();
            if (areaValue.Length == 0)
            {
                areaValue = "?";
            }
            else if (areaValueKanaDictionary.ContainsKey(areaValue))
            {
                areaValue = areaValueKanaDictionary[areaValue];
            }
            else
            {
                areaValue = "*";
            }

            // Single-character results, including "?" and "*", skip the check below and are
            // returned unchanged.
            if (areaValue.Length > 1)
            {
                // Example: "ｶﾞ" ends with ﾞ and starts with ｶ, so it is kept. "ｱﾞ" fails the start
                // pattern and becomes "*".
                if (areaValue.EndsWith("ﾞ"))
                {
                    //先頭がｳ、ｶ～ﾄ、ﾊ行であればOK。
                    if (System.Text.RegularExpressions.Regex.IsMatch(areaValue, "^[ｳｶ-ﾄﾊ-ﾎ]"))
                    {
                    }
                    else
                    {
                        areaValue = "*";
                    }
                }
                else if (areaValue.EndsWith("ﾟ"))
                {
                    //先頭がﾊ行である場合、OK。
                    if (System.Text.RegularExpressions.Regex.IsMatch(areaValue, "^[ﾊ-ﾎ]"))
                    {
                    }
                    else
                    {
                        areaValue = "*";
                    }
                }
                else
                {
                    // Any other value of two or more characters, such as "ｶｷ", is rejected.
                    areaValue = "*";
                }
            }
            return areaValue;
        }
    }
}
