/*
 * Builds a kana category value by concatenating each mark area's string in MarkAreaID order, then
 * cleaning up the '?' placeholders in the result. Trailing '?' are dropped, a leading run of '?'
 * is kept as it is, and every other '?' becomes a space, with outer spaces trimmed. A result that
 * is empty or made only of '?' becomes an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CommonReaderBL
{
    /// <summary>️
    /// カテゴリーの値を作るクラス
    /// </summary>
    class CategoryValueCreatorForKana : CategoryValueCreator
    {
        /// <summary>
        /// カテゴリーの値を作る
        /// </summary>
        /// <param name="markCategoryID">解析するカテゴリー</param>
        /// <param name="imageFileOrderNumber">解析するイメージファイル</param>
        /// <param name="threshold">解析するマーク用の閾値</param>
        /// <param name="scannedDataEntity">読み取ったデータ</param>
        /// <param name="readSettingEntity">読み取り設定</param>
        /// <returns>カテゴリーの値</returns>
        public override string GetCategoryValue(
            int markCategoryID, int imageFileOrderNumber,
            Dictionary<Definition.Enums.MarkUnitType, double> threshold,
            Definition.ScannedDataEntity scannedDataEntity,
            Definition.ReadSettingEntity readSettingEntity)
        {
            IEnumerable<Definition.UnitValue> unitValues = scannedDataEntity.GetUsedUnitValueByMarkCategory(
                markCategoryID, imageFileOrderNumber);
            string ret = "";
            // Only MarkAreaID is sorted on, so the units inside an area keep the order that
            // GetUsedUnitValueByMarkCategory returned them in.
            foreach (var areas in unitValues.OrderBy(areas => areas.MarkAreaID).GroupBy(areas => (int)areas.MarkAreaID))
            {
                // エリア区分に応じた進行クラスのインスタンスを生成する
                AreaValueCreater creater = AreaValueCreater.NewAreaValueCreater(
                    (Definition.Enums.MarkAreaValueType)areas.ElementAt(0).MarkAreaValueType);

                string areaValue = creater.GetAreaValue(areas, threshold, scannedDataEntity, readSettingEntity);

                ret += areaValue;
            }
            // Trimming first means a value made only of '?' ends up empty and returns at once
            // below.
            ret = ret.TrimEnd(char.Parse("?"));
            if (ret.Length == 0)
                return string.Empty;
            //先頭に？がつけばそのまま、
            //それ以外の？はスペースにして前後を詰める
            string leadingMarks = string.Empty;
            for (int i = 0; i < ret.Length; i++)
            {
                if (ret[i] == '?')
                    leadingMarks += "?";
                else
                    break;
            }

            // Example: "??ア?イ??" is trimmed to "??ア?イ" and keeps "??" as its leading run. It then
            // becomes "  ア イ", trims to "ア イ", and is returned as "??ア イ".
            string spacedValue = ret.Replace("?", " ");
            ret = spacedValue.Trim();
            ret = leadingMarks + ret;

            return ret;
        }
    }
}
