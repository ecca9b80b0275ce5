/*
 * Gathers digital scoring helpers as static calls forwarding to DigitalScoringBL, each passing its
 * arguments unchanged. They convert between scores and cell text using the correct, partial and
 * incorrect symbols, and read or write an image scale file for a part size. They clear point
 * addition and deduction data and check or change per-data-unit options. They also remove an
 * individual cell value for a sheet. CheckUseDistributedScoring and CheckIsPermitNotScoring return
 * bool?, so callers handle a third, null result.
 */
using System.Collections.Generic;
using Definition;
using QuestionSetting = Definition.QuestionSetting;
using DigiRakuBL;

namespace DigitalScoring
{
    /// <summary>
    /// Holds no state.
    /// </summary>
    public class DigitalScoringIF
    {
        /// <summary>
        /// 点数を設定します。
        /// </summary>
        /// <param name="score">点数</param>
        public static string CreateScoreToCellValue(decimal? score, decimal allocationCorrect, string symbolCorrect, string symbolPartial, string symbolIncorrect)
        {
            // Symbol order here is correct, partial, incorrect. ScoringCriteriaIF takes correct,
            // incorrect, partial, and all three are strings, so a swap between the two still
            // compiles.
            return DigitalScoringBL.CreateScoreToCellValue(score, allocationCorrect, symbolCorrect, symbolPartial, symbolIncorrect);
        }

        /// <summary>
        /// 点数を取得します。
        /// </summary>
        /// <param name="cellValue">セルの値</param>
        public static decimal? CreateCellValueToScore(string cellValue, decimal allocationCorrect, string symbolCorrect, string symbolPartial, string symbolIncorrect)
        {
            // The inverse of CreateScoreToCellValue, taking the same allotment and symbols in the
            // same order; the result is nullable.
            return DigitalScoringBL.CreateCellValueToScore(cellValue, allocationCorrect, symbolCorrect, symbolPartial, symbolIncorrect);
        }

        /// <summary>
        /// 画像の尺度を取得する
        /// </summary>
        /// <param name="scaleFilePath">尺度ファイル(scale.ini)のパス</param>
        /// <param name="partWidth">対象パーツの幅</param>
        /// <param name="partHeight">対象パーツの高さ</param>
        /// <returns>画像の尺度</returns>
        public static double? GetScaleFromFile(string scaleFilePath, double partWidth, double partHeight)
        {
            // Takes the same width and height as SetScaleToFile, so a reader and writer for one
            // part should pass matching sizes; the result is nullable.
            return DigitalScoringBL.GetScaleFromFile(scaleFilePath, partWidth, partHeight);
        }

        /// <summary>
        /// 画像の尺度をファイルに保存する
        /// </summary>
        /// <param name="scaleFilePath">尺度ファイルのパス</param>
        /// <param name="partWidth">対象パーツの幅</param>
        /// <param name="partHeight">対象パーツの高さ</param>
        /// <param name="scale">画像の尺度</param>
        public static void SetScaleToFile(string scaleFilePath, double partWidth, double partHeight, double scale)
        {
            DigitalScoringBL.SetScaleToFile(scaleFilePath, partWidth, partHeight, scale);
        }

        #region Extensionポイント「加点減点」

        public static void ClearPointAdditionDeductionData(IEnumerable<long> questionIDs,string connectionStringScannedData, long parentID, Core.BaseDAO.DBType dbType, QuestionSetting.QuestionSettingEntity questionSettingEntity, string imageFileSaveDirectory)
        {
            // Takes the question IDs to clear, the database type and the image save directory, all
            // passed straight through.
            DigitalScoringBL.ClearPointAdditionDeductionData(questionIDs, connectionStringScannedData, parentID, dbType, questionSettingEntity, imageFileSaveDirectory);
        }

        #endregion Extensionポイント「加点減点」

        public static bool CheckAdvancedScorerSetting(string connectionString,long dataUnitID)
        {
            return DigitalScoringBL.CheckAdvancedScorerSetting(connectionString, dataUnitID);
        }

        public static bool CheckScorerSetting(string connectionString, long dataUnitID)
        {
            return DigitalScoringBL.CheckScorerSetting(connectionString,dataUnitID);
        }

        /// <summary>
        /// Nullable result; callers must handle null as well as true and false.
        /// </summary>
        public static bool? CheckUseDistributedScoring(string connectionString, long dataUnitID)
        {
            return DigitalScoringBL.CheckUseDistributedScoring(connectionString, dataUnitID);
        }

        public static bool? CheckIsPermitNotScoring(string connectionString, long dataUnitID)
        {
            return DigitalScoringBL.CheckIsPermitNotScoring(connectionString, dataUnitID);
        }

        /// <summary>
        /// The option is identified by DataUnitID and name, and the type is a string;
        /// UpdateDataUnitOption uses the same key to change the type.
        /// </summary>
        public static void InsertDataUnitOption(string connectionString, long dataUnitID, string dataunitOptionName, string dataUnitOptionType)
        {
            DigitalScoringBL.InsertDataUnitOption(connectionString, dataUnitID, dataunitOptionName, dataUnitOptionType);
        }

        public static void UpdateDataUnitOption(string connectionString, long dataUnitID, string dataunitOptionName, string newDataUnitOptionType)
        {
            DigitalScoringBL.UpdateDataUnitOption(connectionString, dataUnitID, dataunitOptionName, newDataUnitOptionType);
        }

        /// <summary>
        /// Takes only the connection and DataUnitID; nothing is returned.
        /// </summary>
        public static void UnSetUseDistributedScoring(string connectionString, long dataUnitID)
        {
            DigitalScoringBL.UnSetUseDistributedScoring(connectionString, dataUnitID);
        }

        public static bool CheckChangeOldVersion(string connectionString, long dataUnitID)
        {
            return DigitalScoringBL.CheckChangeOldVersion(connectionString, dataUnitID);
        }

        public static bool CheckPreScorerSetting(string connectionString, long dataUnitID)
        {
            return DigitalScoringBL.CheckPreScorerSetting(connectionString, dataUnitID);
        }

        public static void RemoveIndividualCellValueFrameLessUnlockSheet(string connectionString, long imageFileOrderNumber, long dataunitID)
        {
            // Identifies the sheet by image file order number within the data unit.
            DigitalScoringBL.RemoveIndividualCellValueFrameLessUnlockSheet(connectionString,imageFileOrderNumber,dataunitID);
        }
    }
}
