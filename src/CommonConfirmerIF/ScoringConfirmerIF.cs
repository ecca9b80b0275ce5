/*
 * Holds one correcting manager in the inherited correctingManager field and turns each call into a
 * call on it. The public constructors create a CorrectingManagerForScoring, while the protected
 * parameterless one leaves the field for a subclass to fill. Most methods test the exact runtime
 * type and dispatch to CorrectingManagerForScoring or CorrectingManagerForScoring_GCR, throwing
 * ArgumentException, or returning null or false, for any other type. For each column of a row,
 * CellValueConvert_Scoring finds the cell's mark category in the scanned data, converts the value
 * by that category's read type, and then strips a bracketed suffix for point-addition and
 * point-deduction items.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Definition;
using CommonConfirmerBL;
using static Core.BaseDAO;
using QuestionSettingEntity = Definition.QuestionSetting.QuestionSettingEntity;

namespace CommonConfirmerIF
{
    public class ScoringConfirmerIF : CommonConfirmerIF
    {
        /// <summary>
        /// Builds no manager. ScoringConfirmerGCR_IF chains to this constructor and assigns its own
        /// CorrectingManagerForScoring_GCR afterwards, so no CorrectingManagerForScoring is created
        /// first.
        /// </summary>
        protected ScoringConfirmerIF()
        {
        }

        public ScoringConfirmerIF(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string[] sheetTypes, long parentID, long namelistParentDuID, string connStringNameList, string connStringQuestionSetting, DBType dbType, bool isDigiRakuQuestionnaire)
        {
            // Passes null as the manager's final argument. The GCR subclass's matching overload
            // passes its download entity and distributed-scoring flag at the end instead.
            correctingManager = new CorrectingManagerForScoring(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID, namelistParentDuID, connStringNameList, connStringQuestionSetting, dbType, isDigiRakuQuestionnaire, null);
        }

        /// <summary>
        /// Identical to the first overload, including the trailing null, except that the exam data
        /// unit ID list is passed after dbType.
        /// </summary>
        public ScoringConfirmerIF(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string[] sheetTypes, long parentID, long namelistParentDuID, string connStringNameList, string connStringQuestionSetting, DBType dbType, List<long> ExamDataunitIds, bool isDigiRakuQuestionnaire)
        {
            //GC取り込み
            correctingManager = new CorrectingManagerForScoring(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID, namelistParentDuID, connStringNameList, connStringQuestionSetting, dbType, ExamDataunitIds, isDigiRakuQuestionnaire, null);
        }

        /// <summary>
        /// Here useDistributedScoring precedes isDigiRakuQuestionnaire in the manager call, the
        /// reverse of the GCR manager's overload. Argument order must follow this manager's own
        /// signature when editing.
        /// </summary>
        public ScoringConfirmerIF(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IEnumerable<string> sheetTypes, long parentID, long namelistParentDuID, string connStringNameList, string connStringQuestionSetting, DBType dbType, DataFolderUserEntity dataFolderUserEntity, List<long> ExamDataunitIds, bool isDigiRakuQuestionnaire, bool? useDistributedScoring = null)
        {
            correctingManager = new CorrectingManagerForScoring(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID, namelistParentDuID, connStringNameList, connStringQuestionSetting, dbType, dataFolderUserEntity, ExamDataunitIds, useDistributedScoring, isDigiRakuQuestionnaire, null);
        }

        /// <summary>
        /// Passes no connection strings, DB type or name-list parent ID, so the manager created
        /// here is given only the read sheet type and the scan inputs.
        /// </summary>
        public ScoringConfirmerIF(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string[] sheetTypes, long parentID, Enums.readSheettype readSheetType)
        {
            correctingManager = new CorrectingManagerForScoring(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, parentID, readSheetType);
        }

        /// <summary>
        /// 名簿情報を取得する
        /// </summary>
        /// <returns>名簿</returns>
        public object GetNameList()
        {
            // Compares exact runtime types, so a manager of any other class, including one derived
            // from either of these, yields null rather than a name list.
            if (correctingManager.GetType() == typeof(CorrectingManagerForScoring))
                return ((CorrectingManagerForScoring)correctingManager).NameList;
            else if (correctingManager.GetType() == typeof(CorrectingManagerForScoring_GCR))
                return ((CorrectingManagerForScoring_GCR)correctingManager).NameList;
            else
                return null;
        }

        /// <summary>
        /// 採点指示情報を取得する
        /// </summary>
        /// <returns>採点指示情報</returns>
        public QuestionSettingEntity questionSetting()
        {
            // Returns the entity inside the manager's QuestionSetting. The GCR subclass hides this
            // method and returns the QuestionSetting object itself.
            return ((CorrectingManagerForScoring)correctingManager).QuestionSetting.questionSettingEntity;
        }

        /// <summary>
        /// 名簿テーブルを取得する。
        /// </summary>
        /// <param name="nameList">名簿情報</param>
        /// <returns>名簿テーブル</returns>
        public static DataTable GetNameListTable(object nameList)
        {
            // Expects the object from GetNameList. When that method returned null for an
            // unrecognised manager, the property read here throws NullReferenceException.
            return ((Namelist)nameList).ConfirmingNamelistDt;
        }

        /// <summary>
        /// 名簿の値を反映する
        /// </summary>
        /// <param name="targetRow">配列項目</param>
        public void AddToNameList(DataRow targetRow)
        {
            ((CorrectingManagerForScoring)correctingManager).AddToNameList(targetRow);
        }

        /// <summary>
        /// 名簿エラーがあったら追加する。
        /// </summary>
        /// <param name="sheetOrderNumber">シート番号</param>
        /// <returns>名簿エラーの追加していたらtrue</returns>
        public bool AddToNameListIfNameListError(int sheetOrderNumber)
        {
            return ((CorrectingManagerForScoring)correctingManager).AddToNameListIfNameListError(sheetOrderNumber);
        }

        /// <summary>
        /// 変更した名簿をデータベースに反映する
        /// </summary>
        public void UpdateNameListToDB()
        {
            ((CorrectingManagerForScoring)correctingManager).UpdateNameListToDB();
        }


        /// <summary>
        /// 登録項目．名簿が存在するか? true:存在しない = ERROR false:存在する　= 正常
        /// </summary>
        /// <param name="targetRow">行情報</param>
        /// <returns>名簿エラーがあったらtrue、なければfalse</returns>
        public bool CheckNotExistNameListError(DataRow targetRow)
        {
            // The manager's own current name list is fetched and passed back to it for the check.
            // A true result means the row matches no name-list entry, which is the error case.
            CorrectingManagerForScoring tmpManager = ((CorrectingManagerForScoring)correctingManager);
            Namelist tmpNamelist = tmpManager.NameList;
            return tmpManager.CheckNotExistNameListError(targetRow, tmpNamelist);
        }


        /// <summary>
        /// 氏名を更新する。
        /// </summary>
        /// <param name="targetRow">更新対象の行</param>
        public void UpdateShimei(ref DataRow targetRow)
        {
            // The row is passed by ref so the manager can replace it and the caller sees the
            // replacement. A manager of any other type throws ArgumentException with no message.
            if ((typeof(CorrectingManagerForScoring) == correctingManager.GetType()))
                ((CorrectingManagerForScoring)correctingManager).UpdateShimei(ref targetRow);
            else if ((typeof(CorrectingManagerForScoring_GCR) == correctingManager.GetType()))
                ((CorrectingManagerForScoring_GCR)correctingManager).UpdateShimei(ref targetRow);
            else
                throw new ArgumentException();
        }


        /// <summary>
        /// 得点を更新する。
        /// </summary>
        /// <param name="targetRow">更新対象の行</param>
        public void UpdateScore(ref DataRow targetRow)
        {
            // The dispatch is the same as in UpdateShimei. Because the test is on the exact type,
            // the GCR manager reaches its own UpdateScore even when this object is used through a
            // ScoringConfirmerIF reference.
            if ((typeof(CorrectingManagerForScoring) == correctingManager.GetType()))
                ((CorrectingManagerForScoring)correctingManager).UpdateScore(ref targetRow);
            else if ((typeof(CorrectingManagerForScoring_GCR) == correctingManager.GetType()))
                ((CorrectingManagerForScoring_GCR)correctingManager).UpdateScore(ref targetRow);
            else
                throw new ArgumentException();
        }


        /// <summary>
        /// 得点欄が含まれるか。
        /// </summary>
        /// <param name="targetTable">判定するテーブル</param>
        /// <returns>得点欄が含まれるならtrue</returns>
        public bool ContainScoreColumn(DataTable targetTable)
        {
            if ((typeof(CorrectingManagerForScoring) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring)correctingManager).ContainScoreColumn(targetTable);
            else if ((typeof(CorrectingManagerForScoring_GCR) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring_GCR)correctingManager).ContainScoreColumn(targetTable);
            else
                throw new ArgumentException();
        }


        /// <summary>
        /// 氏名列名を取得する
        /// </summary>
        public static string GetShimeiColumnName()
        {
            // Static getters cannot reach a manager instance, so these column names come straight
            // from Namelist and QuestionSetting and are the same for every confirmer.
            return Namelist.GetShimeiColumnName();
        }

        /// <summary>
        /// 正答列名を取得する
        /// </summary>
        public static string GetCorrectAnsColumnName()
        {
            return Namelist.GetCorrectAnsColumnName();
        }

        /// <summary>
        /// 得点列名を取得する
        /// </summary>
        public static string GetScoreColumnName()
        {
            return CommonConfirmerBL.QuestionSetting.GetScoreColumnName();
        }


        /// <summary>
        /// マーク分類コードが「判定」の場合の得点（正答）を返す。
        /// </summary>
        /// <param name="questionName">項目名</param>
        /// <returns>「判定」を示すマーク分類コードの得点（正答）。</returns>
        public decimal GetDecisionTypeScore_Correct(string questionName)
        {
            // Through a ScoringConfirmerIF reference the subclass's hiding new method is not
            // called, so this runtime type test is what routes a GCR manager to its own decision
            // lookups.
            if ((typeof(CorrectingManagerForScoring) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring)correctingManager).GetDecisionTypeScore_Correct(questionName);
            else if ((typeof(CorrectingManagerForScoring_GCR) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring_GCR)correctingManager).GetDecisionTypeScore_Correct(questionName);
            else
                throw new ArgumentException();
        }

        /// <summary>
        /// マーク分類コードが「判定」の場合の得点（部分点）を返す。
        /// </summary>
        /// <param name="questionName">項目名</param>
        /// <returns>「判定」を示すマーク分類コードの得点（部分点）。</returns>
        public decimal GetDecisionTypeScore_Partial(string questionName)
        {
            if ((typeof(CorrectingManagerForScoring) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring)correctingManager).GetDecisionTypeScore_Partial(questionName);
            else if ((typeof(CorrectingManagerForScoring_GCR) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring_GCR)correctingManager).GetDecisionTypeScore_Partial(questionName);
            else
                throw new ArgumentException();
        }

        /// <summary>
        /// マーク分類コードが「判定」の場合の判定記号（正答）を返す。
        /// </summary>
        /// <param name="questionName">項目名</param>
        /// <returns>「判定」を示すマーク分類コードの判定記号（正答）。</returns>
        public string GetDecisionSymbol_Correct(string questionName)
        {
            if ((typeof(CorrectingManagerForScoring) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring)correctingManager).GetDecisionSymbol_Correct(questionName);
            else if ((typeof(CorrectingManagerForScoring_GCR) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring_GCR)correctingManager).GetDecisionSymbol_Correct(questionName);
            else
                throw new ArgumentException();
        }

        /// <summary>
        /// マーク分類コードが「判定」の場合の判定記号（部分点）を返す。
        /// </summary>
        /// <param name="questionName">項目名</param>
        /// <returns>「判定」を示すマーク分類コードの判定記号（部分点）。</returns>
        public string GetDecisionSymbol_Partial(string questionName)
        {
            if ((typeof(CorrectingManagerForScoring) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring)correctingManager).GetDecisionSymbol_Partial(questionName);
            else if ((typeof(CorrectingManagerForScoring_GCR) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring_GCR)correctingManager).GetDecisionSymbol_Partial(questionName);
            else
                throw new ArgumentException();
        }

        /// <summary>
        /// マーク分類コードが「判定」の場合の判定記号（誤答）を返す。
        /// </summary>
        /// <param name="questionName">項目名</param>
        /// <returns>「判定」を示すマーク分類コードの判定記号（誤答）。</returns>
        public string GetDecisionSymbol_Incorrect(string questionName)
        {
            if ((typeof(CorrectingManagerForScoring) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring)correctingManager).GetDecisionSymbol_Incorrect(questionName);
            else if ((typeof(CorrectingManagerForScoring_GCR) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring_GCR)correctingManager).GetDecisionSymbol_Incorrect(questionName);
            else
                throw new ArgumentException();
        }


        /// <summary>
        /// マーク（記述式）テーブルの未採点欄のうち最良の位置の列名と、タブ文字で区切られた項目名を返す
        /// </summary>
        /// <param name="targetCheckCell">チェック対象の欄</param>
        /// <param name="startColumnIndex">チェック開始列</param>
        /// <returns>マーク（記述式）テーブルの未採点欄のうち左の列名と、タブ文字で区切られた項目名</returns>
        public Tuple<int, string> GetNotScoringCellFirst(bool targetCheckCell, int startColumnIndex)
        {
            // Both arguments pass through unchanged; the column index and names in the tuple are
            // produced by the manager alone.
            if ((typeof(CorrectingManagerForScoring) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring)correctingManager).GetNotScoringCellFirst(targetCheckCell, startColumnIndex);
            else if ((typeof(CorrectingManagerForScoring_GCR) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring_GCR)correctingManager).GetNotScoringCellFirst(targetCheckCell, startColumnIndex);
            else
                throw new ArgumentException();
        }


        /// <summary>
        /// 採点の方式を取得する。
        /// </summary>
        /// <param name="columnName">項目名</param>
        public QuestionSettingEntity.ScoringTypeEnum GetScoringType(string columnName)
        {
            // Throws ArgumentException for an unknown manager type.
            // replaceCellValue_pointAdditionOrpointDeduction calls this only after
            // isExistQuestionSetting has returned true, which never happens for such a type.
            if ((typeof(CorrectingManagerForScoring) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring)correctingManager).GetScoringType(columnName);
            else if ((typeof(CorrectingManagerForScoring_GCR) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring_GCR)correctingManager).GetScoringType(columnName);
            else
                throw new ArgumentException();
        }




        /// <summary>
        /// 採点指示が存在するか判定する。
        /// </summary>
        /// <param name="columnName">項目名</param>
        public bool isExistQuestionSetting(string columnName)
        {
            // Returns false rather than throwing for an unknown manager type, so cell values are
            // then left unchanged instead of causing a failure during conversion.
            if ((typeof(CorrectingManagerForScoring) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring)correctingManager).isExistQuestionSetting(columnName);
            else if ((typeof(CorrectingManagerForScoring_GCR) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring_GCR)correctingManager).isExistQuestionSetting(columnName);
            else            
                return false;
        }

        /// <summary>
        /// 設問IDを取得する。
        /// </summary>
        /// <param name="columnName">項目名</param>
        public long GetQuestionID(string columnName)
        {
            if ((typeof(CorrectingManagerForScoring) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring)correctingManager).GetQuestionID(columnName);
            else if ((typeof(CorrectingManagerForScoring_GCR) == correctingManager.GetType()))
                return ((CorrectingManagerForScoring_GCR)correctingManager).GetQuestionID(columnName);
            else
                throw new ArgumentException();
        }



        /// <summary>
        /// 氏名列名を変更する
        /// </summary>
        /// <param name="value">氏名列名</param>
        public static void SetShimeiColumnName(string value)
        {
            // The change is made on Namelist, not on this instance, so later calls to
            // GetShimeiColumnName on either confirmer class read the new value.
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
            // Static lookup through CorrectingManagerForScoring with no confirmer instance; the
            // GCR subclass hides it with a version that uses its own manager class.
            return CorrectingManagerForScoring.GetNameListTable(connStringNameList, namelistParentDuId, dbType);
        }

        /// <summary>
        /// キー項目情報を取得する
        /// </summary>
        /// <returns>キー項目情報</returns>
        public IList<string> GetKeyColumnDisplayNames()
        {
            // Calls the manager through the field's declared type without a runtime test, so it
            // works for whichever manager the field holds.
            return correctingManager.GetKeyColumnDisplayNames();
        }

        /// <summary>
        /// Rewrites the cells of row in place. A column is left as it is when the scanned data has
        /// no cell for this sheet and column, when the cell's group is missing, or when the group
        /// has no mark category.
        /// </summary>
        public void CellValueConvert_Scoring(ref DataRow row, int sheetOrderNumber)
        {
            // 値の置換
            ScannedDataEntity scannedDataEntity = correctingManager.GetScannedDataEntity();

            foreach (DataColumn column in row.Table.Columns)
            {
                // The cell is looked up by sheet order number and column name. Columns with no
                // scanned cell give null and are skipped.
                DataRow cellData = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, column.ColumnName);

                if (cellData != null)
                {
                    // The cell's groupID selects the group row, and the group row's own groupID
                    // then selects its mark categories.
                    DataRow group = scannedDataEntity.GetGroup(Convert.ToInt32(cellData.Field<object>("groupID")));

                    if (group != null)
                    {
                        // Only the group's first mark category is used. FirstOrDefault gives null
                        // for a group without categories, and the cell is then skipped.
                        DataRow markCategory = scannedDataEntity.GetMarkCategory(Convert.ToInt32(group.Field<object>("groupID"))).FirstOrDefault();

                        if (markCategory != null)
                        {
                            //読み取り形式
                            Enums.ReadType readType = (Enums.ReadType)Convert.ToInt32(markCategory.Field<object>("readType"));

                            // The factory picks a converter for the read type. A DBNull cell
                            // reaches it as an empty string, because DBNull.ToString returns one.
                            CellValueConverter cellValueConverter = CellValueConverterFactory.NewCellValueConverter(readType);
                            row[column] = cellValueConverter.CellValueConvert(row[column].ToString());

                            // Runs after conversion, on the converted text, and uses the
                            // category's displayName as the question name for the question-setting
                            // lookup.
                            row[column] = replaceCellValue_pointAdditionOrpointDeduction(row[column].ToString(), markCategory.Field<string>("displayName"));
                        }
                    }
                }
            }
        }


        // 得点の加点・減点を削除する処理
        public string replaceCellValue_pointAdditionOrpointDeduction(string cellValue, string questionName)
        {
            // Without a question setting for this name the value is returned untouched. This check
            // also keeps GetScoringType from being reached for an unknown manager type.
            if (isExistQuestionSetting(questionName))
            {
                //// 配点タイプの取得
                Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoringType = GetScoringType(questionName);

                switch (scoringType)
                {
                    case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                    case QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
                        // Keeps only the text before the first '['. For example, "7[2]" becomes
                        // "7", "[2]" becomes an empty string, and a value with no '[' stays as it
                        // is.
                        if (cellValue.Contains('[')) cellValue = cellValue.Substring(0, cellValue.IndexOf('['));
                        break;

                    default:
                        break;
                }
            }

            return cellValue;
        }



        /// <summary>
        /// 回答欄データと名簿から、表示用のデータテーブルを作成して取得する
        /// </summary>
        /// <param name="scannedDataEntity">回答欄データ</param>
        /// <param name="namelistEntity">名簿</param>
        /// <returns>表示用のデータテーブル</returns>
        public static DataTable CreateDisplayNumberValue(ScannedDataEntity scannedDataEntity, NamelistEntity namelistEntity)
        {
            //回答欄テーブルの作成
            return DisplayScannedDataTableCreator.CreateDisplayNumberValue(scannedDataEntity, namelistEntity);
        }



    }
}
