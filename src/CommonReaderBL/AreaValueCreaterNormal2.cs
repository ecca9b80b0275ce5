/*
 * Reads a single-choice area. The answer is the value of the one unit whose judge returns
 * something. "?" means no unit returned a value, and "*" means two or more did. Each judge call is
 * timed, and the elapsed time is written to the debug output.
 */
using Core;
using System.Collections.Generic;

namespace CommonReaderBL
{
    internal class AreaValueCreaterNormal2 : AreaValueCreater
    {
        public override string GetAreaValue(IEnumerable<Definition.UnitValue> unitValues, Dictionary<Definition.Enums.MarkUnitType, double> threshold, Definition.ScannedDataEntity scannedDataEntity, Definition.ReadSettingEntity readSettingEntity)
        {
            string areaValue = "";

            foreach (Definition.UnitValue unitValue in unitValues)
            {
                Definition.Enums.MarkUnitType markUnitType = (Definition.Enums.MarkUnitType)unitValue.UnitType;
                MarkUnitJudge markUnitJudge = MarkUnitJudge.NewMarkUnitJudge(markUnitType);

                System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
                stopwatch.Start();
                string markUnitValue = markUnitJudge.GetUnitValue(unitValue, threshold, scannedDataEntity, readSettingEntity);
                stopwatch.Stop();
                string elapsed = stopwatch.Elapsed.ToString();
                System.Diagnostics.Debug.WriteLine("GetUnitValue:" + elapsed);

                if (markUnitValue.Length > 0)
                {
                    // Returns at the second non-empty value, so the units after it are never
                    // judged.
                    if (areaValue.Length > 0) return "*"; //２つ以上の値があった場合、*として返す。
                    areaValue = markUnitValue;
                }
            }
            // Still empty only when every unit returned an empty string, which includes an empty
            // sequence of units.
            if (areaValue.Length == 0) areaValue = "?";
            return areaValue;
        }
    }
}
