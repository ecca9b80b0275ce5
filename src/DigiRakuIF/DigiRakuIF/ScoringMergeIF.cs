/*
 * Gives the scoring merge screen one ScoringMergeBL, built in the constructor from the scanned
 * data, scorer entity, confirmer and distributed-scoring flag. Every method forwards its arguments
 * unchanged to that one object. The only change is that the two GetMergeScorerInfoList variants
 * each add a fixed final flag. Because all calls share the instance, the effect of SetCellValue,
 * AddNewRowForIndividualCellValueAdminTable or RemoveNotScoringUser reaches later reads only
 * through what that object keeps. A new ScoringMergeIF starts from a new business object. The
 * calls supply the display table, cell colours, key columns, row and question lookups, per-scorer
 * comparison lists, answer images and merge error checks.
 */
using Core;
using Definition;
using QuestionSetting = Definition.QuestionSetting;
using DigiRakuBL;
using DigiRakuCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Media;
using CommonConfirmerIF;

namespace DigiRakuIF
{
    public class ScoringMergeIF
    {
        /// <summary>
        /// Set once by the constructor; no method replaces it, so it lives as long as this wrapper.
        /// </summary>
        private ScoringMergeBL scoringMergeBL = null;

        /// <summary>
        /// useDistributedScoring is nullable, the same type
        /// DigitalScoringIF.CheckUseDistributedScoring returns, and is handed over without
        /// conversion.
        /// </summary>
        public ScoringMergeIF(ScannedDataEntity scannedDataEntity, ScorerEntity scorerEntity,ScoringConfirmerIF scoringConfirmerIF, bool? useDistributedScoring)
        {
            scoringMergeBL = new ScoringMergeBL(scannedDataEntity, scorerEntity, scoringConfirmerIF, useDistributedScoring);
        }

        public DataTable GetDisplayTable()
        {
            return this.scoringMergeBL.GetDisplayTable();
        }

        /// <summary>
        /// rowIndex and columnIndex are grid positions passed unchanged to the shared business
        /// object.
        /// </summary>
        public Color GetCellColor(int rowIndex, int columnIndex)
        {
            return this.scoringMergeBL.GetCellColor(rowIndex, columnIndex);
        }

        public List<string> GetKeyColumnNameList()
        {
            return this.scoringMergeBL.GetKeyColumnNameList();
        }

        /// <summary>
        /// Maps a display row position to its sheet order number; GetQuestionName does the same for
        /// a display column.
        /// </summary>
        public long GetSheetOrderNumber(int displayRowIndex)
        {
            return this.scoringMergeBL.GetSheetOrderNumber(displayRowIndex);
        }

        public string GetQuestionName(int displayColumnIndex)
        {
            return this.scoringMergeBL.GetQuestionName(displayColumnIndex);
        }

        /// <summary>
        /// 採点コメント作成のための採点タイプを取得する
        /// </summary>
        /// <param name="questionName">問題名</param>
        /// <returns></returns>
        public QuestionSetting.QuestionSettingEntity.ScoringTypeEnum GetScoringType(string questionName)
        {
            return this.scoringMergeBL.GetScoringType(questionName);
        }

        /// <summary>
        /// Looks up the candidate scores for one question by its name.
        /// </summary>
        public string[] GetScores(string questionName)
        {
            return this.scoringMergeBL.GetScores(questionName);
        }

        public DataRow GetTargetScannedDataRow(int rowIndex, string questionName)
        {
            return this.scoringMergeBL.GetTargetScannedDataRow(rowIndex, questionName);
        }

        public void SetCellValue(string columnName, int rowIndex, string newCellValue)
        {
            this.scoringMergeBL.SetCellValue(columnName, rowIndex, newCellValue);
        }

        /// <summary>
        /// 個人票面の最高得点・最低得点の表示用コメントをリストに格納して処理
        /// </summary>
        /// <param name="questionName">問題名</param>
        /// <param name="rowIndex">行番号</param>
        /// <param name="sheetInfoEntity">画像回転情報</param>
        /// <param name="currentSaveDirectoryPath">処理中データ保存先ディレクトリパス</param>
        /// <param name="allotment">配点</param>
        public List<MergeScorerInfo> GetMergeScorerInfoList(string questionName, int rowIndex, SheetInfoEntity sheetInfoEntity, string currentSaveDirectoryPath, decimal allotment, ScoringConfirmerIF scoringConfirmerIF)
        {
            // Passes false as the final flag; this and the administrator variant below differ only
            // in that flag. The confirmer is given here as well as to the constructor.
            return this.scoringMergeBL.GetMergeScorerInfoList(questionName, rowIndex, sheetInfoEntity, currentSaveDirectoryPath, allotment, scoringConfirmerIF, false);
        }

        public List<MergeScorerInfo> GetAdministratorsMergeScorerInfoList_NotScoring(string questionName, int rowIndex, SheetInfoEntity sheetInfoEntity, string currentSaveDirectoryPath, decimal allotment, ScoringConfirmerIF scoringConfirmerIF)
        {
            // Same call as GetMergeScorerInfoList but with true as the final flag, for the
            // administrator and not-scored case its name describes.
            return this.scoringMergeBL.GetMergeScorerInfoList(questionName, rowIndex, sheetInfoEntity, currentSaveDirectoryPath, allotment, scoringConfirmerIF, true);
        }

        /// <summary>
        /// 画像ファイルの読込,回転
        /// </summary>
        /// <param name="questionName">問題名</param>
        /// <param name="sheetInfoEntity">画像回転情報</param>
        /// <param name="currentSaveDirectoryPath">処理中データ保存先ディレクトリパス</param>
        public SheetImageInfo GetCorrectAnswerSheetImageInfo(string questionName, SheetInfoEntity sheetInfoEntity, string currentSaveDirectoryPath)
        {
            return this.scoringMergeBL.GetCorrectAnswerSheetImageInfo(questionName, sheetInfoEntity, currentSaveDirectoryPath);
        }

        /// <summary>
        /// Takes no arguments, so it saves whatever individual cell values the shared business
        /// object holds at the time of the call.
        /// </summary>
        public void SaveIndividualCellValue()
        {
            this.scoringMergeBL.SaveIndividualCellValue();
        }

        public bool ExistMergeError()
        {
            return this.scoringMergeBL.ExistMergeError();
        }

        public IEnumerable<string> GetNotScoringUserNameList()
        {
            return this.scoringMergeBL.GetNotScoringUserNameList();
        }

        /// <summary>
        /// Each Tuple holds two ints; what they index is defined by ScoringMergeBL.
        /// </summary>
        public Tuple<int, int>[] GetScoringErrors()
        {
            return this.scoringMergeBL.GetScoringErrors();
        }

        /// <summary>
        /// Keyed by sheet order number and question name, the same pair
        /// GetDataRowFromIndividualCellValueAdminTable takes to read a row back.
        /// </summary>
        public DataRow AddNewRowForIndividualCellValueAdminTable(string cellValue, long sheetOrderNumber, string questionName)
        {
            return this.scoringMergeBL.AddNewRowForIndividualCellValueAdminTable(cellValue, sheetOrderNumber, questionName);
        }

        /// <summary>
        /// Identifies the entry by sheet order number and key column name.
        /// </summary>
        public void RemoveNotScoringUser(long keySheetOrderNumber, string keyColumnName)
        {
            this.scoringMergeBL.RemoveNotScoringUser(keySheetOrderNumber, keyColumnName);
        }

        public DataRow GetDataRowFromIndividualCellValueAdminTable(long sheetOrderNumber, string questionName)
        {
            return this.scoringMergeBL.GetDataRowFromIndividualCellValueAdminTable(sheetOrderNumber, questionName);
        }

        /// <summary>
        /// Every value for the administrator row is supplied by the caller, including the merged
        /// and adopted flags.
        /// </summary>
        public DataRow GetNotScoringDataRowForAdministrator(string administratorSerialNumber, long imageFileOrderNumber, long groupID, string cellValue, string questionName, long sheetOrderNumber, string administratorName, bool merged, bool adopted)
        {
            return scoringMergeBL.GetNotScoringDataRowForAdministrator(administratorSerialNumber, imageFileOrderNumber, groupID, cellValue, questionName, sheetOrderNumber, administratorName, merged, adopted);
        }
    }
}
