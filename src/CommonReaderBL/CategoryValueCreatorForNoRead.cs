/*
 * Category value creator that reads nothing. It returns an empty string for every category and
 * image, and ignores the thresholds, scanned data and settings it is given.
 */
using System.Collections.Generic;

namespace CommonReaderBL
{
    /// <summary>️
    /// カテゴリーの値を作るクラス
    /// </summary>
    public class CategoryValueCreatorForNoRead : CategoryValueCreator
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
            // An empty result still takes its slot when GetCellValue joins the category values
            // with '|'.
            return string.Empty;
        }
    }
}
