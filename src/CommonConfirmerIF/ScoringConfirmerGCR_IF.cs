/*
 * Wraps a CorrectingManagerForScoring_GCR for scoring confirmation. Each constructor builds that
 * manager into the inherited correctingManager field, and each instance member casts the field
 * back to that type and forwards the call. The members are declared with new, so they hide
 * ScoringConfirmerIF's members rather than override them. A call through a ScoringConfirmerGCR_IF
 * reference lands here, while the same call through a ScoringConfirmerIF reference runs the base
 * version, which reaches this manager through its own runtime type tests. The static column-name
 * and table members forward to Namelist, QuestionSetting or the manager class and never touch an
 * instance.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Definition;
using CommonConfirmerBL;
using static Core.BaseDAO;
using QuestionSettingEntity = Definition.QuestionSetting.QuestionSettingEntity;

namespace CommonConfirmerIF
{
    /// <summary>
    /// Every constructor here chains implicitly to the protected parameterless ScoringConfirmerIF
    /// constructor, which builds no manager, so the manager created in these bodies is the only one
    /// assigned to correctingManager.
    /// </summary>
    public class ScoringConfirmerGCR_IF : ScoringConfirmerIF
    {
        /// <summary>
        /// Overload without exam data unit IDs. The download entity and the optional
        /// useDistributedScoring flag go straight to the manager; when the caller omits the flag,
        /// the manager receives null for it.
        /// </summary>
        public ScoringConfirmerGCR_IF(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string[] sheetTypes, long parentID, long namelistParentDuID, string connStringNameList, string connStringQuestionSetting, DBType dbType, bool isDigiRakuQuestionnaire, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool? useDistributedScoring = null)
        {
            correctingManager = new CorrectingManagerForScoring_GCR(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID, namelistParentDuID, connStringNameList, connStringQuestionSetting, dbType, isDigiRakuQuestionnaire, downloadDataEntity_GGLCLSRM, useDistributedScoring);
        }

        /// <summary>
        /// Same as the first overload, except that ExamDataunitIds is passed to the manager between
        /// dbType and isDigiRakuQuestionnaire.
        /// </summary>
        public ScoringConfirmerGCR_IF(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string[] sheetTypes, long parentID, long namelistParentDuID, string connStringNameList, string connStringQuestionSetting, DBType dbType, List<long> ExamDataunitIds, bool isDigiRakuQuestionnaire, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool? useDistributedScoring = null)
        {
            correctingManager = new CorrectingManagerForScoring_GCR(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID, namelistParentDuID, connStringNameList, connStringQuestionSetting, dbType, ExamDataunitIds, isDigiRakuQuestionnaire, downloadDataEntity_GGLCLSRM, useDistributedScoring);
        }

        /// <summary>
        /// Accepts sheetTypes as any IEnumerable&lt;string&gt; and adds a DataFolderUserEntity,
        /// which the manager receives just before the ID list.
        /// </summary>
        public ScoringConfirmerGCR_IF(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IEnumerable<string> sheetTypes, long parentID, long namelistParentDuID, string connStringNameList, string connStringQuestionSetting, DBType dbType, DataFolderUserEntity dataFolderUserEntity, List<long> ExamDataunitIds, bool isDigiRakuQuestionnaire, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool? useDistributedScoring = null)
        {
            correctingManager = new CorrectingManagerForScoring_GCR(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID, namelistParentDuID, connStringNameList, connStringQuestionSetting, dbType, dataFolderUserEntity, ExamDataunitIds, isDigiRakuQuestionnaire, downloadDataEntity_GGLCLSRM, useDistributedScoring);
        }

        /// <summary>
        /// Smallest overload: it passes no connection strings, DB type, name-list parent ID or
        /// download entity, only the read sheet type, so the manager gets no database details from
        /// this path.
        /// </summary>
        public ScoringConfirmerGCR_IF(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string[] sheetTypes, long parentID, Enums.readSheettype readSheetType)
        {
            // This is the only constructor that hands the read sheet type to the manager; the
            // other overloads pass the database and name-list arguments instead.
            correctingManager = new CorrectingManagerForScoring_GCR(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID, readSheetType);
        }

        /// <summary>
        /// 名簿情報を取得する
        /// </summary>
        /// <returns>名簿</returns>
        public new object GetNameList()
        {
            // The cast succeeds as long as the field still holds the
            // CorrectingManagerForScoring_GCR that these constructors assigned.
            return ((CorrectingManagerForScoring_GCR)correctingManager).NameList;
        }

        /// <summary>
        /// 採点指示情報を取得する
        /// </summary>
        /// <returns>採点指示情報</returns>
        public new object questionSetting()
        {
            // Unlike the base version, which returns the questionSettingEntity inside
            // QuestionSetting, this returns the manager's whole QuestionSetting object, typed as
            // object.
            return ((CorrectingManagerForScoring_GCR)correctingManager).QuestionSetting;
        }

        /// <summary>
        /// 名簿テーブルを取得する。
        /// </summary>
        /// <param name="nameList">名簿情報</param>
        /// <returns>名簿テーブル</returns>
        public static DataTable GetNameListTable(object nameList)
        {
            // Static and manager-free: it expects the object that GetNameList returns. A null
            // argument makes the property read throw NullReferenceException, and any non-Namelist
            // object throws InvalidCastException.
            return ((Namelist)nameList).ConfirmingNamelistDt;
        }

        /// <summary>
        /// 名簿の値を反映する
        /// </summary>
        /// <param name="targetRow">配列項目</param>
        public new void AddToNameList(DataRow targetRow)
        {
            ((CorrectingManagerForScoring_GCR)correctingManager).AddToNameList(targetRow);
        }

        /// <summary>
        /// 名簿エラーがあったら追加する。
        /// </summary>
        /// <param name="sheetOrderNumber">シート番号</param>
        /// <returns>名簿エラーの追加していたらtrue</returns>
        public new bool AddToNameListIfNameListError(int sheetOrderNumber)
        {
            return ((CorrectingManagerForScoring_GCR)correctingManager).AddToNameListIfNameListError(sheetOrderNumber);
        }

        /// <summary>
        /// 変更した名簿をデータベースに反映する
        /// </summary>
        public new void UpdateNameListToDB()
        {
            ((CorrectingManagerForScoring_GCR)correctingManager).UpdateNameListToDB();
        }


        /// <summary>
        /// 登録項目．名簿が存在するか? true:存在しない = ERROR false:存在する　= 正常
        /// </summary>
        /// <param name="targetRow">行情報</param>
        /// <returns>名簿エラーがあったらtrue、なければfalse</returns>
        public new bool CheckNotExistNameListError(DataRow targetRow)
        {
            // The manager checks the row against its own current name list, which is read here and
            // passed back to it. A true result means the row has no match in that list, which is
            // the error case.
            CorrectingManagerForScoring_GCR tmpManager = ((CorrectingManagerForScoring_GCR)correctingManager);
            Namelist tmpNamelist = tmpManager.NameList;
            return tmpManager.CheckNotExistNameListError(targetRow, tmpNamelist);
        }

        /// <summary>
        /// 氏名を更新する。
        /// </summary>
        /// <param name="targetRow">更新対象の行</param>
        public new void UpdateShimei(ref DataRow targetRow)
        {
            ((CorrectingManagerForScoring_GCR)correctingManager).UpdateShimei(ref targetRow);
        }

        /// <summary>
        /// 得点を更新する。
        /// </summary>
        /// <param name="targetRow">更新対象の行</param>
        public new void UpdateScore(ref DataRow targetRow)
        {
            ((CorrectingManagerForScoring_GCR)correctingManager).UpdateScore(ref targetRow);
        }

        /// <summary>
        /// 得点欄が含まれるか。
        /// </summary>
        /// <param name="targetTable">判定するテーブル</param>
        /// <returns>得点欄が含まれるならtrue</returns>
        public new bool ContainScoreColumn(DataTable targetTable)
        {
            // Needs no runtime type test, unlike the base version, because the cast assumes the
            // GCR manager outright.
            return ((CorrectingManagerForScoring_GCR)correctingManager).ContainScoreColumn(targetTable);
        }

        /// <summary>
        /// 氏名列名を取得する
        /// </summary>
        public new static string GetShimeiColumnName()
        {
            // Static members cannot reach the instance manager, so the shimei, correct-answer and
            // score column names come from Namelist and QuestionSetting directly. They are the
            // same values the base class's static getters return.
            return Namelist.GetShimeiColumnName();
        }

        /// <summary>
        /// 正答列名を取得する
        /// </summary>
        public new static string GetCorrectAnsColumnName()
        {
            return Namelist.GetCorrectAnsColumnName();
        }

        /// <summary>
        /// 得点列名を取得する
        /// </summary>
        public new static string GetScoreColumnName()
        {
            return CommonConfirmerBL.QuestionSetting.GetScoreColumnName();
        }


        /// <summary>
        /// マーク分類コードが「判定」の場合の得点（正答）を返す。
        /// </summary>
        /// <param name="questionName">項目名</param>
        /// <returns>「判定」を示すマーク分類コードの得点（正答）。</returns>
        public new decimal GetDecisionTypeScore_Correct(string questionName)
        {
            // This and the four lookups below all take the question name and differ only in what
            // the manager returns: the score or the symbol for a correct, partial or incorrect
            // decision.
            return ((CorrectingManagerForScoring_GCR)correctingManager).GetDecisionTypeScore_Correct(questionName);
        }

        /// <summary>
        /// マーク分類コードが「判定」の場合の得点（部分点）を返す。
        /// </summary>
        /// <param name="questionName">項目名</param>
        /// <returns>「判定」を示すマーク分類コードの得点（部分点）。</returns>
        public new decimal GetDecisionTypeScore_Partial(string questionName)
        {
            return ((CorrectingManagerForScoring_GCR)correctingManager).GetDecisionTypeScore_Partial(questionName);
        }

        /// <summary>
        /// マーク分類コードが「判定」の場合の判定記号（正答）を返す。
        /// </summary>
        /// <param name="questionName">項目名</param>
        /// <returns>「判定」を示すマーク分類コードの判定記号（正答）。</returns>
        public new string GetDecisionSymbol_Correct(string questionName)
        {
            return ((CorrectingManagerForScoring_GCR)correctingManager).GetDecisionSymbol_Correct(questionName);
        }

        /// <summary>
        /// マーク分類コードが「判定」の場合の判定記号（部分点）を返す。
        /// </summary>
        /// <param name="questionName">項目名</param>
        /// <returns>「判定」を示すマーク分類コードの判定記号（部分点）。</returns>
        public new string GetDecisionSymbol_Partial(string questionName)
        {
            return ((CorrectingManagerForScoring_GCR)correctingManager).GetDecisionSymbol_Partial(questionName);
        }

        /// <summary>
        /// マーク分類コードが「判定」の場合の判定記号（誤答）を返す。
        /// </summary>
        /// <param name="questionName">項目名</param>
        /// <returns>「判定」を示すマーク分類コードの判定記号（誤答）。</returns>
        public new string GetDecisionSymbol_Incorrect(string questionName)
        {
            return ((CorrectingManagerForScoring_GCR)correctingManager).GetDecisionSymbol_Incorrect(questionName);
        }


        /// <summary>
        /// マーク（記述式）テーブルの未採点欄のうち最良の位置の列名と、タブ文字で区切られた項目名を返す
        /// </summary>
        /// <param name="targetCheckCell">チェック対象の欄</param>
        /// <param name="startColumnIndex">チェック開始列</param>
        /// <returns>マーク（記述式）テーブルの未採点欄のうち左の列名と、タブ文字で区切られた項目名</returns>
        public new Tuple<int, string> GetNotScoringCellFirst(bool targetCheckCell, int startColumnIndex)
        {
            // Both arguments pass through unchanged; the index and names in the returned tuple
            // come entirely from the manager.
            return ((CorrectingManagerForScoring_GCR)correctingManager).GetNotScoringCellFirst(targetCheckCell, startColumnIndex);
        }


        /// <summary>
        /// 採点の方式を取得する。
        /// </summary>
        /// <param name="columnName">項目名</param>
        public new QuestionSettingEntity.ScoringTypeEnum GetScoringType(string columnName)
        {
            // Through this hiding method, an unknown column name produces whatever the manager's
            // GetScoringType does, with no extra checks added here.
            return ((CorrectingManagerForScoring_GCR)correctingManager).GetScoringType(columnName);
        }

        /// <summary>
        /// 設問IDを取得する。
        /// </summary>
        /// <param name="columnName">項目名</param>
        public new long GetQuestionID(string columnName)
        {
            return ((CorrectingManagerForScoring_GCR)correctingManager).GetQuestionID(columnName);
        }


        /// <summary>
        /// 氏名列名を変更する
        /// </summary>
        /// <param name="value">氏名列名</param>
        public new static void SetShimeiColumnName(string value)
        {
            // The change is made on Namelist, not on this instance, so GetShimeiColumnName on
            // either confirmer class reads the new value afterwards.
            Namelist.SetShimeiColumnName(value);
        }


        /// <summary>
        /// 名簿テーブルを取得する。
        /// </summary>
        /// <param name="connStringNameList">名簿DBの接続情報</param>
        /// <param name="namelistParentDuId">現在実行中の親データ入力単位ID</param>
        /// <param name="dbType">DBの種類</param>
        /// <returns>名簿テーブル</returns>
        public static new DataTable GetNameListTable(string connStringNameList, long namelistParentDuId, DBType dbType)
        {
            // Reads the name-list table through the GCR manager's static method without any
            // confirmer instance. The base class's method with the same signature goes through
            // CorrectingManagerForScoring instead.
            return CorrectingManagerForScoring_GCR.GetNameListTable(connStringNameList, namelistParentDuId, dbType);
        }
    }
}
