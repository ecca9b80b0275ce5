using Definition;
using QuestionSetting = Definition.QuestionSetting;
using DigiRakuBL;
using System.Data;

namespace DigiRakuIF
{
    /// <summary>
    /// Stateless forwarding to ScoringCriteriaBL for criteria lookup and for turning the
    /// correct/incorrect buttons into cell values.
    /// </summary>
    public class ScoringCriteriaIF
    {
        /// <summary>
        /// 採点基準を取得する
        /// </summary>
        /// <param name="connectionString">採点DB接続文字列</param>
        /// <param name="questionID">問題ID</param>
        /// <returns>採点基準</returns>
        public static DataTable GetScoringCriteriaTable(string connectionString, long questionID)
        {
            return ScoringCriteriaBL.GetScoringCriteriaTable(connectionString, questionID);
        }

        /// <summary>
        /// 採点基準から得点を取得する
        /// </summary>
        /// <param name="scoreStr">得点の文字列</param>
        /// <param name="scoringCriteriaTable">採点基準テーブル</param>
        /// <param name="allotment">配点</param>
        /// <param name="scoringType">採点タイプ</param>
        /// <returns></returns>
        public static decimal? GetScoreFromScoreString(string scoreStr, DataTable scoringCriteriaTable, decimal allotment, QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            return ScoringCriteriaBL.GetScoreFromScoreString(scoreStr, scoringCriteriaTable, allotment, scoringType);
        }

        /// <summary>
        /// 正答ボタンが押下された時の処理
        /// </summary>
        /// <param name="scoringCriteriaTable">採点基準テーブル</param>
        /// <param name="scoreStr">得点の文字列</param>
        /// <param name="scoringType">採点タイプ</param>
        /// <param name="allotment">配点</param>
        /// <param name="symbolCorrect">正解記号</param>
        /// <param name="symbolIncorrect">不正解記号</param>
        /// <param name="symbolPartial">部分正答記号</param>
        /// <returns></returns>
        public static string SetCorrect(DataTable scoringCriteriaTable, string scoreStr, QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoringType, decimal allotment, string symbolCorrect, string symbolIncorrect, string symbolPartial)
        {
            // SetCorrect and SetIncorrect take their parameters in a different order from
            // GetScoreFromScoreString (allotment comes after scoringType), so check call sites
            // when editing.
            return ScoringCriteriaBL.SetCorrect(scoringCriteriaTable, scoreStr, scoringType, allotment, symbolCorrect, symbolIncorrect, symbolPartial);
        }

        /// <summary>
        /// 誤答ボタンが押下された時の処理
        /// </summary>
        /// <param name="scoringCriteriaTable">採点基準テーブル</param>
        /// <param name="scoreStr">得点</param>
        /// <param name="scoringType">採点タイプ</param>
        /// <param name="allotment">配点</param>
        /// <param name="symbolCorrect">正解記号</param>
        /// <param name="symbolIncorrect">不正解記号</param>
        /// <param name="symbolPartial">部分正答記号</param>
        /// <returns></returns>
        public static string SetIncorrect(DataTable scoringCriteriaTable, string scoreStr, QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoringType, decimal allotment, string symbolCorrect, string symbolIncorrect, string symbolPartial)
        {
            return ScoringCriteriaBL.SetIncorrect(scoringCriteriaTable, scoreStr, scoringType, allotment, symbolCorrect, symbolIncorrect, symbolPartial);
        }

        /// <summary>
        /// 表示用のセルの値を生成する
        /// </summary>
        /// <param name="cellValue">セルの値</param>
        /// <returns>大文字アルファベットや、記号を表示用に置き換えた文字列</returns>
        public static string CreateDisplayCellValue(string cellValue)
        {
            return ScoringCriteriaBL.CreateDisplayCellValue(cellValue);
        }
    }
}
