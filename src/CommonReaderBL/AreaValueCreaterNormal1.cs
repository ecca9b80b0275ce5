/*
 * Joins the non-empty values from each unit's judge in unit order, with "|" between them. Units
 * that return an empty string add nothing, and if no unit returns a value the result is the empty
 * string.
 */
using Core;
using System.Collections.Generic;

namespace CommonReaderBL
{
    internal class AreaValueCreaterNormal1 : AreaValueCreater
    {
        public override string GetAreaValue(IEnumerable<Definition.UnitValue> unitValues, Dictionary<Definition.Enums.MarkUnitType, double> threshold, Definition.ScannedDataEntity scannedDataEntity, Definition.ReadSettingEntity readSettingEntity)
        {
            const string delimiter = "";
            string areaValue = "";

            foreach (Definition.UnitValue unitValue in unitValues)
            {
                Definition.Enums.MarkUnitType markUnitType = (Definition.Enums.MarkUnitType)unitValue.UnitType;
                MarkUnitJudge markUnitJudge = MarkUnitJudge.NewMarkUnitJudge(markUnitType);

                string markUnitValue = markUnitJudge.GetUnitValue(unitValue, threshold, scannedDataEntity, readSettingEntity);

                if (markUnitValue.Length > 0)
                {
                    // The separator is added only when something is already present, so the result
                    // has no leading or trailing bar. For example, values "1", "", "3" give "1|3".
                    if (areaValue.Length > 0) areaValue += "|";

                    areaValue = areaValue + delimiter + markUnitValue;
                }

            }
            return areaValue;
        }
    }
}
