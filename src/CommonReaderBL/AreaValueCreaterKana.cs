/*
 * Reads a one-character kana area by joining each unit's result, as decided by the MarkUnitJudge
 * for that unit's type, and then mapping the joined string through the kana dictionary from the
 * read settings.
 */
using CommonXDAO;
using Definition;
using static Definition.Enums;
using System.Collections;
using System.Collections.Generic;

namespace CommonReaderBL
{
    /// <summary>
    /// カナ　１文字で組み合わせるときのマーク検査
    /// </summary>
    internal class AreaValueCreaterKana : AreaValueCreater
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
                // Empty unit results are dropped, so only marked units add characters, in the
                // order unitValues supplies them.
                if (result.Length > 0)
                {
                    ret += result;
                }
            }

            // With no marks at all, "?" is used, and it is still looked up in the dictionary.
            if (ret.Length == 0) { ret = "?"; }
            Dictionary<string, string> dictionaryAreaValueKana = readSettingEntity.GetAreaValueKanaDictionary();
            // A string with no dictionary entry, such as a combination of several marks, is
            // returned unchanged.
            if (dictionaryAreaValueKana.ContainsKey(ret))
            {
                ret = dictionaryAreaValueKana[ret];
            }

            return ret;
        }


    }
}
