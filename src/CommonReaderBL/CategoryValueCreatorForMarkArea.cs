/*
 * Builds the value of a mark-area category. Area strings are concatenated in MarkAreaID order,
 * with units in MarkUnitID order, and the code notes whether any area carries the Normal1 flag.
 * The category's own row then supplies the insertZero, zero and markGroupType columns. For mark
 * areas or answer groups, ReplaceNoMarkDigit resolves the '?' placeholders according to those two
 * flags. An attendance category whose value ends up empty reports "出席". ReplaceNoMarkDigit is
 * protected, so a subclass that calls this method through base gets the same rules.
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
    public class CategoryValueCreatorForMarkArea : CategoryValueCreator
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
            bool isMarkTypeArea = false;

            // The second OrderBy is a stable sort, so MarkUnitID order survives inside each area
            // group.
            foreach (var areas in unitValues.OrderBy(areas => areas.MarkUnitID).OrderBy(areas => areas.MarkAreaID).GroupBy(areas => (int)areas.MarkAreaID))
            {

                // エリア区分に応じた進行クラスのインスタンスを生成する
                Definition.Enums.MarkAreaValueType areaType = (Definition.Enums.MarkAreaValueType)areas.ElementAt(0).MarkAreaValueType;
                AreaValueCreater creater = AreaValueCreater.NewAreaValueCreater(areaType);

                // The area type is also kept for the Normal1 test below. That test checks the flag
                // bit rather than equality, so a type that combines Normal1 with other bits still
                // counts as a mark area.
                string areaValue = creater.GetAreaValue(areas, threshold, scannedDataEntity, readSettingEntity);

                ret += areaValue;

                // マーク欄か否か
                if ((int)(areaType & Definition.Enums.MarkAreaValueType.Normal1) ==
                    (int)Definition.Enums.MarkAreaValueType.Normal1)
                    isMarkTypeArea = true;
            }

            // First throws if the category ID has no row, so every category read here must exist
            // in the scanned data.
            DataRow category = scannedDataEntity.GetMarkCategoryToCategoryID(markCategoryID).First();
            // Field<object> yields null for a database null, and Convert.ToBoolean(null) is false,
            // so a missing flag reads as off.
            bool insertZero = Convert.ToBoolean(category.Field<object>("insertZero"));
            bool zero = Convert.ToBoolean(category.Field<object>("zero"));
            Definition.Enums.MarkGroupType markGroupType = (Definition.Enums.MarkGroupType)category.Field<long>("markGroupType");

            // マークを含む数字であるとき
            if (isMarkTypeArea || (markGroupType & Definition.Enums.MarkGroupType.answer) == Definition.Enums.MarkGroupType.answer)
                ret = ReplaceNoMarkDigit(ret, insertZero, zero);

            // カテゴリーに出欠が含まれるかチェック
            if ((Convert.ToInt64(category.Field<object>("markGroupType")) & (long)Definition.Enums.MarkGroupType.attendance) == (long)Definition.Enums.MarkGroupType.attendance)
            {
                // Only an empty result is replaced; an attendance value that holds a mark is
                // returned as read.
                if (string.IsNullOrEmpty(ret))
                    ret = "出席";
            }

            return ret;
        }

        /// <summary>
        /// マーク欄に含まれる?を変換する
        ///                 ?なし,0に詰める,しないしない⇒"?"              ⇒何も読み取れないので外に出力
        ///                 ?なし,0に詰める,しない     ⇒"?"              ⇒何も読み取れず0指定もないので外に出力
        ///                 ?  , 0に詰める,しない     ⇒"000000?"         ⇒何か読み取ったので??を0にして出力
        ///                 ?  , 0に詰める,する       ⇒"000000000000"    ⇒何か読み取ったので??を0にして、0を詰める
        ///                 ?  , 0に詰める,しない     ⇒"000000?"         ⇒何か読み取ったので??を0にして出力
        ///                 なし,0に詰める,する       ⇒"000000"          ⇒何も読み取れないが0指定があるから0で出力
        ///                 ?あり,0に詰めない,しない  ⇒"?３４?"ABCDE    ⇒外に出力
        ///                 ?あり,0に詰めない,する    ⇒"?３４?"ABCDE    ⇒外に出力
        ///                 ?あり,0に詰める,しない    ⇒"03400"ABCDE      ⇒数字のみ残して外出力
        ///                 ?あり,0に詰める,する      ⇒"00034"ABCDE      ⇒数字のみ残して他を0埋めして外出力
        /// </summary>
        /// <param name="sourceValue">変換する値</param>
        /// <param name="insertZero">0に詰めるか</param>
        /// <param name="zero">しないしないか</param>
        protected string ReplaceNoMarkDigit(string sourceValue, bool insertZero, bool zero)
        {
            // 前後の?を除去する
            string resultString = sourceValue.TrimStart('?').TrimEnd('?');

            // 全てが?のケース
            if (resultString.Length == 0)
            {
                // しないしないか
                if (zero)
                    // 0を付加する
                    resultString += "0";
                else
                    // 読み取れないのでそのまま外へ
                    return resultString;
            }
            else
            {
                // 0に詰めるかどうか
                if (!insertZero)
                    return sourceValue;
            }

            // 0に詰めるかどうか
            if (insertZero)
            {
                // Pads the value on the left with zeros until it is back to its original length.
                // For example, "??34?" trims to "34" and becomes "00034". Inner '?' stay in place,
                // so "?3?4?" gives "003?4".
                while (resultString.Length < sourceValue.Length)
                {
                    // 0を付加していく
                    resultString = resultString.Insert(0, "0");
                }
            }

            // With insertZero off, this point is reached only for an all-'?' value with zero set,
            // which yields "0". With insertZero on, "???" with zero set gives "000".
            return resultString;
        }
    }
}
