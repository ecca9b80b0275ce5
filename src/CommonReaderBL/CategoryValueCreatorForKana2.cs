/*
 * Builds a kana category value the same way as the plain kana creator: it joins the area strings
 * in MarkAreaID order, keeps a leading run of '?' and turns the inner '?' into spaces. It then
 * applies a substitution table from the read settings to the finished text, so that each key found
 * in the text is replaced by its mapped value.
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
    class CategoryValueCreatorForKana2 : CategoryValueCreator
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
            foreach (var areas in unitValues.OrderBy(areas => areas.MarkAreaID).GroupBy(areas => (int)areas.MarkAreaID))
            {
                // エリア区分に応じた進行クラスのインスタンスを生成する
                AreaValueCreater creater = AreaValueCreater.NewAreaValueCreater(
                    (Definition.Enums.MarkAreaValueType)areas.ElementAt(0).MarkAreaValueType);

                string areaValue = creater.GetAreaValue(areas, threshold, scannedDataEntity, readSettingEntity);

                ret += areaValue;
            }
            // A value made only of '?' becomes empty here and returns before any substitution is
            // applied.
            ret = ret.TrimEnd(char.Parse("?"));
            if (ret.Length == 0)
                return string.Empty;
            //先頭に？がつけばそのまま、
            //それ以外の？はスペースにして前後を詰める
            //濁音などは文字変換する
            string leadingMarks = string.Empty;
            for (int i = 0; i < ret.Length; i++)
            {
                if (ret[i] == '?')
                    leadingMarks += "?";
                else
                    break;
            }

            // Example: "?ア??イ?" trims to "?ア??イ" and keeps "?" as its leading run. It then becomes
            // " ア  イ", trims to "ア  イ", and gives "?ア  イ"; a run of inner '?' turns into that many
            // spaces.
            string spacedValue = ret.Replace("?", " ");
            ret = spacedValue.Trim();
            ret = leadingMarks + ret;
            var replace = readSettingEntity.GetAreaValueKanaDakuten();
            
            // Replacements run one key at a time, in the order the keys enumerate, on text already
            // changed by earlier keys. A later key can therefore match text that an earlier
            // replacement produced.
            foreach(var rep in replace.Keys)
            {
                ret = ret.Replace(rep, replace[rep]);
            }

            return ret;
        }
    }
}
