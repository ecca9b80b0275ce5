/*
 * Builds a digital-scoring category value. The category's used units are grouped by mark area, an
 * area creator chosen by each area's value type produces that area's string, and the strings are
 * concatenated. The joined text is then reduced to a mark: a value that parses as false gives "×",
 * while true, or any text that is not a boolean, gives an empty string.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CommonReaderBL
{
    /// <summary>️
    /// カテゴリーの値を作るクラス
    /// </summary>
    public class CategoryValueCreatorForDigitalScoring : CategoryValueCreator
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
            IEnumerable<Definition.UnitValue> unitValues =
                scannedDataEntity.GetUsedUnitValueByMarkCategory(
                    markCategoryID, imageFileOrderNumber);

            string ret = "";
            // LINQ OrderBy is stable, so sorting by MarkAreaID after MarkUnitID leaves the units
            // in MarkUnitID order inside each area, and the groups arrive in ascending area order.
            foreach (var areas in unitValues.OrderBy(areas => areas.MarkUnitID).OrderBy(areas => areas.MarkAreaID).GroupBy(areas => (int)areas.MarkAreaID))
            {
                // エリア区分に応じた進行クラスのインスタンスを生成する
                AreaValueCreater creater = AreaValueCreater.NewAreaValueCreater(
                    (Definition.Enums.MarkAreaValueType)areas.ElementAt(0).MarkAreaValueType);

                string areaValue = creater.GetAreaValue(areas, threshold, scannedDataEntity, readSettingEntity);

                ret += areaValue;
            }

            //Falseの場合×を表示する、Trueの場合は空白
            //それ以外の場合は空白
            bool resVal;
            // bool.TryParse ignores case and surrounding white space, so "false" or " False "
            // gives "×". Two areas joined as "TrueFalse" do not parse and give an empty string.
            if (bool.TryParse(ret, out resVal))
            {
                if (resVal)
                    return string.Empty;
                else
                    return "×";
            }
            else
                return string.Empty;
        }
    }
}
