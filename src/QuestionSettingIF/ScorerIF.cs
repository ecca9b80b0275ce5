/*
 * Scores one scanned data row against a question setting by creating a Scorer for the entity,
 * asking it for a score and disposing it before returning. One overload gives the row's score, and
 * the other gives the score for a single question category and category item.
 */
using QuestionSettingBL;
using System.Data;
using Definition.QuestionSetting;

namespace QuestionSettingIF
{
    /// <summary>
    /// クライアント側から採点の際に利用するクラス
    /// </summary>
    public class ScorerIF
    {
        /// <summary>
        /// 指定されたシート番号、指定された問題設定の情報をもとに採点を行う
        /// </summary>
        /// <param name="scannedDataDatarow">採点に使用するデータ行</param>
        /// <param name="questionSettingEntity">問題設定情報を保持したエンティティ</param>
        /// <returns>取得した得点</returns>
        public static decimal GetScore(DataRow scannedDataDatarow, QuestionSettingEntity questionSettingEntity)
        {
            decimal score = 0;

            // A new Scorer is built for every call, so scoring many rows repeats its setup for
            // each row; using disposes it even if GetScore throws.
            using (Scorer s = new Scorer(questionSettingEntity))
            {
                score = s.GetScore(scannedDataDatarow);
            }

            // The result is only assigned inside the using block, so an exception there propagates
            // instead of returning the initial 0.
            return score;
        }

        /// <summary>
        /// 問題の分類ごとに配点された値の採点を行う
        /// 例：[数学のグラフ 数学のグラフ、連立 連立、不等式 部分集合、不等式]を指定したとき、
        /// 3 + 2 を返す(数学1の採点、数学2の採点のこと)
        /// </summary>
        /// <param name="scannedDataDatarow">採点に使用するデータ行</param>
        /// <param name="questionSettingEntity">問題設定情報を保持したエンティティ</param>
        /// <param name="questionCategoryName">採点する問題分類名</param>
        /// <param name="questionCategoryItemName">採点する問題分類項目名</param>
        /// <returns>取得した得点</returns>
        public static decimal GetScore(DataRow scannedDataDatarow, QuestionSettingEntity questionSettingEntity, string questionCategoryName, string questionCategoryItemName)
        {
            decimal score = 0;

            // Same per-call Scorer lifetime as the overload above, narrowed to the given category
            // and category item names.
            using (Scorer s = new Scorer(questionSettingEntity))
            {
                score = s.GetScore(scannedDataDatarow, questionCategoryName, questionCategoryItemName);
            }
            return score;
        }
    }
}
