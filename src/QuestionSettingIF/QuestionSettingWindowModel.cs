/*
 * Drives reading answer-and-score mark sheets from the question setting window and copies the
 * results into a QuestionSettingEntity's display table. The constructor stores connection strings,
 * directories, IDs, sheet types and the selected data unit set for later calls.
 * SetCorrectAnswerAndScoreFromMarkSheet runs a reading form, for one data unit or for its parent
 * when multiple sheets are used, and sorts the read sheets in the multi case. It then opens the
 * correction form and, only after an OK result, fills the correct-answer, score and scoring-type
 * columns from the highest-numbered sheets. Finally it sets blank scores to 0. ResetSheetTypeList
 * replaces the sheet types whose first entry the read helpers use.
 */
using CommonConfirmerBL;
using CommonConfirmerUI;
using CommonReaderUI;
using CommonSettingIF;
using static Core.BaseDAO;
using CustomSettingIF;
using Definition;
using static Definition.Enums;
using Definition.QuestionSetting;
using ReadSheetSorter;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuestionSettingIF
{
    /// <summary>
    /// 問題設定ウィンドウ側から問題設定を扱う際に利用するモデルクラス
    /// </summary>
    public class QuestionSettingWindowModel
    {
        /// <summary>
        /// 検索対象のConnectionString
        /// </summary>
        private string connectionStringScannedData;

        /// <summary>
        /// 画像読取設定読み取り対象のConnectionString
        /// </summary>
        private string connectionStringReadSetting;

        /// <summary>
        /// シート構造情報ファイルへのConnectionString
        /// </summary>
        private string connectionStringSheetInfo;

        /// <summary>
        /// 画像保存先のディレクトリパス
        /// </summary>
        private string currentSaveDirectoryPath;

        /// <summary>
        /// データユニット親ID
        /// </summary>
        private long parentDataunitID;
        
        //データベースのシートタイプ情報
        private string[] sheetTypes;

        /// <summary>
        /// カスタムシードディレクトリパス
        /// </summary>
        private string customSheetDirectoryPath;

        /// <summary>
        /// Used only by ReadMultiSheet, where it replaces currentSaveDirectoryPath as the save
        /// location passed to the reading form.
        /// </summary>
        private string parentCustomSheetDirectoryPath;
        /// <summary>
        /// 複数データユニット有無
        /// </summary>
        private bool ismultiSheet;



        /// <summary>
        /// 選択したデータユニット(マーク分類項目の値をもつ)
        /// </summary>
        private DataSet dataunitDs;

        /// <summary>
        /// 画像データベースからデータを取得して、一時データベースから問題設定情報を取得して、
        /// ビューに渡せる形にするためのコンストラクタ
        /// </summary>
        /// <param name="connectionStringScannedData">検索対象のConnectionString</param>
        /// <param name="connectionStringReadSetting">画像読取設定読み取り対象のConnectionString</param>
        /// <param name="connectionStringSheetInfo">シート構造情報ファイルへのConnectionString</param>
        /// <param name="currentSaveDirectoryPath">画像保存先のディレクトリパス</param>
        /// <param name="parentDataunitID">データユニット親ID</param>
        /// <param name="sheetTypes">シートタイプの一覧</param>
        /// <param name="dataunitDs">選択したデータユニット(マーク分類項目の値をもつ)</param>
        /// <param name="customSheetDirectoryPath">カスタムシートディレクトリのパス</param>
        /// <param name="ismultiSheet">複数シート有無</param>
        public QuestionSettingWindowModel(string connectionStringScannedData,string connectionStringReadSetting,string connectionStringSheetInfo, string currentSaveDirectoryPath, long parentDataunitID, string[] sheetTypes, DataSet dataunitDs,string customSheetDirectoryPath,string parentCustomSheetDirectoryPath, bool ismultiSheet)
        {
            // The constructor only stores what it is given; the data unit set must hold at least
            // one row in its key table, because later reads take Rows[0] without a check.
            this.connectionStringScannedData = connectionStringScannedData;
            this.connectionStringReadSetting = connectionStringReadSetting;
            this.connectionStringSheetInfo = connectionStringSheetInfo;
            this.currentSaveDirectoryPath = currentSaveDirectoryPath;
            this.parentDataunitID = parentDataunitID;
            this.sheetTypes = sheetTypes;
            this.dataunitDs = dataunitDs;
            this.customSheetDirectoryPath = customSheetDirectoryPath;
            this.parentCustomSheetDirectoryPath = parentCustomSheetDirectoryPath;
            this.ismultiSheet = ismultiSheet;
        }

        /// <summary>
        /// 正解配点シートを読み取り、正解と配点を問題設定エンティティにセットする
        /// </summary>
        /// <param name="readCountLimit">最大読取枚数</param>
        /// <param name="questionSettingEntity">問題設定情報を保持するエンティティ</param>
        /// <returns>読み取りが成功できたかどうか　true:成功　false:読み取りが失敗または中断する</returns>
        public bool SetCorrectAnswerAndScoreFromMarkSheet(int readCountLimit, ref QuestionSettingEntity questionSettingEntity)
        {
            // 読み取りシート枚数
            int totalCount = 0;

            // Rows[0] of the key table gives the selected data unit; an empty table throws here
            // before any form opens.
            long currentDataunitID= (long)dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()];
            // With multiple sheets, reading and sorting run against the parent data unit taken
            // from the same key row; otherwise only this model's parentDataunitID is read.
            if (ismultiSheet)
            {
                DataunitEntity due = new DataunitEntity(this.connectionStringScannedData, DBType.SQLite);
                //親データユニットのID
                long multiID = (long)dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_KeyTable_ParentID()];
                // The parent ID from the ParentID column, not currentDataunitID, identifies what
                // gets read.
                totalCount = ReadMultiSheet(readCountLimit,due, multiID);

                ReadSheetSorter.ReadDataSorter rds = new ReadSheetSorter.ReadDataSorter();
                // Sorting runs right after reading whatever count came back, so it also runs when
                // nothing was read and the method is about to return false.
                rds.StartSortReadSheet(multiID, due, connectionStringScannedData, connectionStringSheetInfo,
                    customSheetDirectoryPath, this.parentDataunitID.ToString());
            }
            else
            {
                // Uses this.parentDataunitID and currentSaveDirectoryPath through the single-sheet
                // helper.
                totalCount = this.readSheet(readCountLimit);
            }
            // 読み取りシートの数が0だったら失敗
            if (totalCount < 1)
            {
                // Zero also covers a reading form that was never shown because its watch-folder
                // check failed.
                return false;
            }

            // 選択したシート(データユニット)の名前を取得
            string unitName = (string)dataunitDs.Tables[DataunitEntity.GetTableName_KeyTable()].Rows[0][DataunitEntity.GetColumnName_keyTable_DataunitName()];
            // One sheet read is the answer sheet alone and more than one the answer and score
            // sheets, which decides how the correction form opens the data.
            readSheettype type;
            if (totalCount == 1)
            {
                type = readSheettype.AnswerSheet;
            }
            else
            {
                type = readSheettype.ansAndScoreSheets;
            }

            //修正確認の起動
            FormCorrecting fc = new FormCorrecting(currentDataunitID, unitName, connectionStringScannedData, connectionStringSheetInfo, connectionStringReadSetting, customSheetDirectoryPath, sheetTypes, currentSaveDirectoryPath, type, DBType.SQLite, DBType.SQLite);
            // The dialog is modal, so the result below is only read after the user closes the
            // correction form.
            fc.ShowDialog();
            // Built from this.parentDataunitID in both the single and multi cases, so results are
            // read from that unit.
            ScannedDataEntityUseDataUnitCA sduc = new ScannedDataEntityUseDataUnitCA(this.connectionStringScannedData, this.parentDataunitID, DBType.SQLite);

            // 問題設定ウィンドウに正解と配点を表示(取得)
            if (fc.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                // One sheet read means answers come from the newest sheet and the existing scores
                // are trimmed; with two or more, answers come from the second-newest sheet and
                // scores from the newest.
                switch (totalCount)
                {
                    case 1:
                        IEnumerable<DataRow> deMax = sduc.GetImageFileNamesWhereMax();

                        // First() throws when no row comes back, and the order number is parsed
                        // from its string form.
                        long orderMax = long.Parse(deMax.First()["sheetOrderNumber"].ToString());
                        setCorrectAnswer(sduc, orderMax, ref questionSettingEntity);
                        // With no score sheet, the scores already in the table are kept but cut to
                        // their first comma-separated value.
                        setScore_NotReadSheet(sduc, orderMax, ref questionSettingEntity);
                        break;
                    default:
                        // With three sheets numbered 1, 2 and 3, answers are taken from sheet 2
                        // here and scores from sheet 3 below.
                        IEnumerable<DataRow> deSecond = sduc.GetImageFileNamesWhereMaxSecond();
                        long orderSecond = long.Parse(deSecond.First()["sheetOrderNumber"].ToString());

                        setCorrectAnswer(sduc, orderSecond, ref questionSettingEntity);

                        IEnumerable<DataRow> deSMax = sduc.GetImageFileNamesWhereMax();
                        long orderSMax = long.Parse(deSMax.First()["sheetOrderNumber"].ToString());

                        // Scores are written after answers, so a nonzero score can reset to normal
                        // a Skip type that setCorrectAnswer gave to a row with an empty answer.
                        setScore(sduc, orderSMax, ref questionSettingEntity);
                        break;
                }

                // Runs after both fills so any score or deduction cell still blank ends up as 0.
                this.SetZeroToScoreAndScoreDowun(ref questionSettingEntity);
                return true;
            }
            else
            {
                // A correction dialog closed without OK also returns true, but the entity is left
                // untouched.
                return true;
            }
        }

        /// <summary>
        /// For each display row not handled as a free-format choice question, looks up the cell
        /// read for that question name, strips it with RemoveQuestion and stores it with "|" turned
        /// into ",". It then sets the scoring type from the value before that replacement.
        /// </summary>
        private void setCorrectAnswer(ScannedDataEntityUseDataUnit entity, long sheetOrderNumber, ref QuestionSettingEntity questionSettingEntity)
        {
            Dictionary<DataRow, string> cellValueDictionary = entity.GetCellValue((int)sheetOrderNumber);
            foreach (DataRow dr in questionSettingEntity.DisplayQuestionSettingDt.Rows)
            {
                string questionName = dr[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                //採点尊重の項目の場合はスキップ
                if (QuestionSettingEntity.AddFreeFormatQuestionCorrectAnswer_Choices(questionSettingEntity.sheetInfoEntity, questionName))
                {
                    continue;
                }
                string correctAnswer = getCellValue(entity, questionName, cellValueDictionary);
                int score = 0;
                // A score that is blank or not an integer leaves score at 0, which matters for the
                // Skip test below.
                int.TryParse(dr[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString(), out score);

                int startIndex = 1;
                int endIndex = -1;

                //1列タイプは|を外してセットする
                correctAnswer = DisplayScannedDataTableCreator.RemoveQuestion(correctAnswer, startIndex, endIndex, entity, questionName, sheetOrderNumber);

                // Only the stored copy has "|" replaced; correctAnswer itself still holds "|",
                // which the scoring-type test below depends on.
                dr[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = correctAnswer.Replace("|", ",");

                //複数回答のときはIDがなくて、RemoveQuestionではずしてもデータベースに保存するときに2:数字とみなして登録しているので
                QuestionSettingEntity.ScoringTypeEnum qset = QuestionSettingEntity.ScoringTypeEnum.normal;

                // For example "1|3" is stored as "1,3" with type PluralMarkChoice, an empty answer
                // with a score of 0 becomes Skip, and anything else is normal.
                if (correctAnswer.Contains("|"))
                {
                    qset = QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice;
                }
                else if (correctAnswer == "" && score == 0)
                {
                    qset = QuestionSettingEntity.ScoringTypeEnum.Skip;
                }
                // The scoring type is overwritten for every row not skipped above, whatever it
                // held before.
                dr[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = (int)qset;
            }
        }

        /// <summary>
        /// Used when only one sheet was read: the existing score in each non-category row is
        /// reduced to its first comma-separated part.
        /// </summary>
        private void setScore_NotReadSheet(ScannedDataEntityUseDataUnit entity, long sheetOrderNumber, ref QuestionSettingEntity questionSettingEntity)
        {
            Dictionary<DataRow, string> cellValueDictionary = entity.GetCellValue((int)sheetOrderNumber);
            foreach (DataRow dr in questionSettingEntity.DisplayQuestionSettingDt.Rows)
            {
                string questionName = dr[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                bool isDegitalScoringMarkCategory = questionSettingEntity.CheckDegitalScoringMarkCategory(questionName);

                //区分の設問のときはスキップ
                if (isDegitalScoringMarkCategory)
                {
                    continue;
                }
                string score = dr[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                // For example "5,3" becomes "5"; a score without a comma is left as it is.
                if(score.Contains(","))
                {
                    dr[QuestionSettingEntity.GetColumnName_displayTable_Score()] = score.Split(',')[0];
                }
            }
        }
        
        /// <summary>
        /// Scans the read cells for the one whose displayName equals questionName. Only cells whose
        /// group has at least one mark category flagged as used for the question table count. The
        /// first match wins, and "" is returned when none matches. Each key checked costs a
        /// GetMarkCategory call until a match is found.
        /// </summary>
        private static string getCellValue(ScannedDataEntityUseDataUnit entity, string questionName, Dictionary<DataRow, string> cellValueDictionary)
        {
            foreach (DataRow key in cellValueDictionary.Keys)
            {
                // marksheet_signature_Group_masterから id = 問題ID の項目名を引く
                var questionDataRows = entity.GetMarkCategory((int)key.Field<long>("groupID"))
                    .Where(r => entity.GetIsUsed(Attribute.QUESTIONTABLE, System.Convert.ToInt32(r.Field<object>("markCategoryID"))));

                // Cells whose group has no mark category used in the question table are never
                // matched by name.
                if (questionDataRows.Count() > 0)
                {
                    string keyQuestionName = key.Field<string>("displayName");

                    if (keyQuestionName == questionName)
                    {
                        return cellValueDictionary[key];
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Fills every non-category row's score from the newest sheet's cell, converted to a number
        /// by ScoreMarkValueConverter.
        /// </summary>
        private void setScore(ScannedDataEntityUseDataUnit entity, long sheetOrderNumber, ref QuestionSettingEntity questionSettingEntity)
        {
            Dictionary<DataRow, string> cellValueDictionary = entity.GetCellValue((int)sheetOrderNumber);
            foreach (DataRow dr in questionSettingEntity.DisplayQuestionSettingDt.Rows)
            {
                string questionName = dr[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                bool isDegitalScoringMarkCategory = questionSettingEntity.CheckDegitalScoringMarkCategory(questionName);

                //区分の設問のときはスキップ
                if (isDegitalScoringMarkCategory)
                {
                    continue;
                }
                string score = getCellValue(entity, questionName, cellValueDictionary);
                //フリーフォーマットや得点記入欄の場合は割り当て必要あり
                int k = ScoreMarkValueConverter.ConvertScore(score);
                // The converted number replaces whatever score was there, including one parsed by
                // setCorrectAnswer.
                dr[QuestionSettingEntity.GetColumnName_displayTable_Score()] = k;

                //0点表示しない
                if (k != 0 && dr[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString() == "")
                {
                    // A row with a nonzero score but no correct answer is forced to normal, which
                    // undoes a Skip set earlier for that row.
                    dr[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = (int)QuestionSettingEntity.ScoringTypeEnum.normal;
                }
            }
        }
        private void SetZeroToScoreAndScoreDowun(ref Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity)
        {
            // ToList forces the lazy Select, whose lambda does the assignment; without it no cell
            // would change. Blank and DBNull cells both give an empty string, so both become 0.
            questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable().Where(x => x[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString().Length == 0).Select(x => x[QuestionSettingEntity.GetColumnName_displayTable_Score()] = 0).ToList();
            questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable().Where(x => x[QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()].ToString().Length == 0).Select(x => x[QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()] = 0).ToList();
        }
        /// <summary>
        /// Public wrapper that only runs the single-sheet read, with no sorting or correction form,
        /// and reports true when at least one sheet was read successfully.
        /// </summary>
        public bool ReadSheet(int readCountLimit)
        {
            return this.readSheet(readCountLimit) > 0;
        }
        /// <summary>
        /// Sets default values for the data unit, then shows the reading form in answer-and-score
        /// mode and returns its success count. It returns 0 without showing the form when the
        /// form's watch-folder check fails.
        /// </summary>
        private int readSheet(int readCountLimit)
        {
            SheetSaveDirectoryPathCreator directoryCreator = new SheetSaveDirectoryPathCreatorForScoring();

            //複数シートでない場合
            string[] readSeetpageAngle;
            using (var mst = new MultiSheetType_Reading())
            {
                // Only the first sheet type is used, so sheetTypes must have at least one entry or
                // this throws.
                readSeetpageAngle = mst.GetSheetTypes(sheetTypes[0]);
            }
            // Default values are written before the form opens, so the reading form starts from
            // them.
            ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(readSeetpageAngle,
                connectionStringScannedData, parentDataunitID,
                connectionStringSheetInfo, CustomSettingDirectory.GetCustomSheetDirectoryPath(), DBType.SQLite, DBType.SQLite, false);
            //フォーム表示(フォームの中で例外発生時の処理を行う)
            FormReading fr = new FormReading(connectionStringScannedData, this.parentDataunitID, connectionStringReadSetting, connectionStringSheetInfo, CustomSettingDirectory.GetCustomSheetDirectoryPath(),  //読取関連
                "正解配点シート読み取り", currentSaveDirectoryPath, directoryCreator, DBType.SQLite, DBType.SQLite, DBType.SQLite, //保存関連
                readCountLimit, readSheettype.ansAndScoreSheets, readSheettype_DownloadSheet.normal, //読取枚数上限・読取シートの種類
                null, false, null, false);
            // When this is false the dialog is never shown and 0 is returned, which the caller
            // treats as a failed read.
            if (fr.WatchFolderPath)
            {
                fr.ShowDialog();
            }
            else
            {
                return 0;
            }
            // The count comes from the form after the dialog closes.
            return fr.totalSuccessCount;
        }
        /// <summary>
        /// Multi-sheet version of readSheet: it reads the "科目" option of the given data unit, then
        /// reads for that unit and saves under parentCustomSheetDirectoryPath.
        /// </summary>
        private int ReadMultiSheet(int readCountLimit,DataunitEntity due, long DataunitID)
        {
            //科目の重複を防ぐ覧
            List<string> sheetType = new List<string>();
            List<string> dupSheetType = new List<string>();
            string tempName = due.GetOptionValue(DataunitID, "科目");
            if (tempName.Length > 0 && tempName != "自己採点シート")
            {
                if (sheetType.Contains(tempName))
                {
                    dupSheetType.Add(tempName);
                }
                sheetType.Add(tempName);
            }

            //同じ科目があった場合は読み取らない
            if (dupSheetType.Count > 0)
            {
                // Zero makes SetCorrectAnswerAndScoreFromMarkSheet return false, although its sort
                // step still runs first.
                return 0;
            }
            else
            {

                SheetSaveDirectoryPathCreator directoryCreator = new SheetSaveDirectoryPathCreatorForScoring();
                //複数シートでない場合
                string[] readSeetpageAngle;
                using (var mst = new MultiSheetType_Reading())
                {
                    // As in readSheet, only the first sheet type is used and sheetTypes must not
                    // be empty.
                    readSeetpageAngle = mst.GetSheetTypes(sheetTypes[0]);
                }                
                // Defaults are set for the data unit passed in, not for this.parentDataunitID.
                ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(readSeetpageAngle,
                    connectionStringScannedData, DataunitID,
                    connectionStringSheetInfo, CustomSettingDirectory.GetCustomSheetDirectoryPath(), DBType.SQLite, DBType.SQLite, false);
                //フォーム表示(フォームの中で例外発生時の処理を行う)
                FormReading fr = new FormReading(connectionStringScannedData, DataunitID, connectionStringReadSetting, connectionStringSheetInfo, CustomSettingDirectory.GetCustomSheetDirectoryPath(),  //読取関連
                    "正解配点シート読み取り", parentCustomSheetDirectoryPath, directoryCreator, DBType.SQLite, DBType.SQLite, DBType.SQLite, //保存関連
                    readCountLimit, readSheettype.ansAndScoreSheets, readSheettype_DownloadSheet.normal, //読取枚数上限・読取シートの種類
                    null, false, null, false);
                // Same watch-folder check as readSheet: no dialog and 0 when it is false.
                if (fr.WatchFolderPath)
                {
                    fr.ShowDialog();
                }
                else
                {
                    return 0;
                }
                return fr.totalSuccessCount;
            }
        }


        /// <summary>
        /// 新たに読取・確認する場合、シートタイプ情報をリセットする
        /// </summary>
        /// <param name="sheetTypes">シートタイプ情報</param>
        public void ResetSheetTypeList(string[] sheetTypes)
        {
            // The next read takes element 0 of this array, so it must not be empty.
            this.sheetTypes = sheetTypes;
        }
    }
}
