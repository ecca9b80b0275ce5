/*
 * Joins the non-empty values of each unit's judge with "|" in unit order, the same way
 * AreaValueCreaterNormal1 does, and returns the empty string when no unit gives a value. Unlike
 * AreaValueCreaterNormal2, several marked units are all kept instead of becoming "*".
 */
using Core;
using System.Collections.Generic;

namespace CommonReaderBL
{
    internal class AreaValueCreatorFreeField : AreaValueCreater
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
                    // For values "A" and "C" with an empty unit between them, the result is "A|C".
                    if (areaValue.Length > 0) areaValue += "|";

                    areaValue = areaValue + delimiter + markUnitValue;
                }
            }
            return areaValue;
        }
    }
}
