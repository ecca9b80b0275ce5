/*
 * Builds a score-mark category value on top of the mark-area rules, then checks the result for the
 * full-score mark. A value that contains "F" anywhere becomes "100"; otherwise only its leading
 * '?' are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonReaderBL
{
    /// <summary>️
    /// カテゴリーの値を作るクラス
    /// </summary>
    public class CategoryValueCreatorForScoreMark : CategoryValueCreatorForMarkArea
    {
        #region 定数

        /// <summary>
        /// 満点上マーク値
        /// </summary>
        private const string FULL_SCORE_MARK_VALUE = "F";

        /// <summary>
        /// 満点上カテゴリ値
        /// </summary>
        private const string FULL_SCORE_CATEGORY_VALUE = "100";

        #endregion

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
            // The base call has already applied this category's zero padding and attendance
            // handling.
            string ret = base.GetCategoryValue(markCategoryID, imageFileOrderNumber,
                threshold, scannedDataEntity, readSettingEntity);

            // string.Contains is ordinal and case-sensitive, so "?F" or "8F" give "100" but "f"
            // does not. Without an "F", "??85" gives "85", and a trailing '?' is left in place.
            if (ret.Contains(FULL_SCORE_MARK_VALUE))
                // {満点上}マークであるかチェック
                ret = FULL_SCORE_CATEGORY_VALUE;
            else
                // 前の?を削除する
                ret = ret.TrimStart('?');

            return ret;
        }
    }
}
