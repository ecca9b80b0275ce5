/*
 * Moves question settings between the display table of a QuestionSettingEntity and the flat
 * DataTables used as import and export files. Import looks each file row up by question name or
 * katakana name through FindDisplayRow and writes only the columns both tables have. Export walks
 * the display rows in order and writes every value as text. The full export reuses the plain
 * export and pairs its rows with the display rows by index. The free-format methods merge window
 * edits, rebuild group owners and collect questions whose scoring type no longer fits, while
 * CheckDiffPointAdditionDeduction compares a file with the setting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Definition;
using Definition.QuestionSetting;
using static Core.CharacterRecognition;

namespace QuestionSettingBL
{
    /// <summary>
    /// Converts between a question setting and the tables of the question setting file (the file
    /// the question setting window imports and exports): one row per question with the columns
    /// 設問, 正解, 配点, 減点, 採点タイプ, (採点者, グループ設定) and one column per category.
    /// </summary>
    public class QuestionSettingEntityConveter
    {
        /// <summary>
        /// Key column of every file: rows are matched to questions by this text, and the exports
        /// write the question name or katakana name here.
        /// </summary>
        private const string columnName_Question = "設問";
        /// <summary>
        /// Like 設問, this column is skipped when the file columns are turned into categories.
        /// </summary>
        private const string columnName_BigQuestion = "大問";

        // アンケートのファイルの列
        private const string columnName_Type = "タイプ";
        private const string columnName_NoSelectError = "無回答をエラーにする";
        private const string columnName_AnswerCountLower = "選択数下限";
        private const string columnName_AnswerCountUpper = "選択数上限";
        private const string columnName_CharacterType = "文字種類";

        // 正解配点情報(全情報)の列
        private const string columnName_X = "X";
        private const string columnName_Y = "Y";
        private const string columnName_Height = "高さ";
        private const string columnName_Width = "幅";
        private const string columnName_SheetPage = "シート面";
        /// <summary>
        /// Holds "1" for a question listed in an enabled big-question choice, blank otherwise.
        /// </summary>
        private const string columnName_BigQuestionChoice = "選択設問設定";

        #region ファイル → 問題設定

        /// <summary>
        /// Each file row is written to the display row of the same question name (設問). Correct
        /// answer, score, deduction, scoring type, scorer and group setting are taken when the file
        /// has the column. Every other column is a category: its name is the title the file gives
        /// it in titleDt (or the column name), and a category the setting lacks is added.
        /// </summary>
        public static void ConvertFileContentsToQuestionSetting(SheetInfoEntity sheetInfoEntity, string sheetType, DataTable fileContentsDt, ref QuestionSettingEntity questionSettingEntity, DataTable titleDt)
        {
            // Rows are found and written in place; this import adds no row to the display table
            // and removes none.
            DataTable displayDt = questionSettingEntity.DisplayQuestionSettingDt;
            // These columns are copied as plain text when both the file and the display table have
            // them; the scoring type is handled apart because the file holds text that is
            // converted to a number.
            string[] settingColumnNames = new string[]
            {
                QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer(),
                QuestionSettingEntity.GetColumnName_displayTable_Score(),
                QuestionSettingEntity.GetColumnName_displayTable_ScoreDown(),
                QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer(),
                QuestionSettingEntity.GetColumnName_displayTable_GroupSetting(),
            };

            // ファイルの列 → 分類名
            Dictionary<string, string> categoryNameByColumn = new Dictionary<string, string>();
            // First pass over the columns: every column not excluded below becomes a category, so
            // any extra column in the file also turns into one.
            foreach (DataColumn column in fileContentsDt.Columns)
            {
                string columnName = column.ColumnName;
                if (columnName == columnName_Question || columnName == columnName_BigQuestion
                    || columnName == QuestionSettingEntity.GetColumnName_displayTable_ScoringType()
                    || settingColumnNames.Contains(columnName))
                {
                    continue;
                }
                string categoryName = columnName;
                // The title comes from the first row of titleDt under the same column name; a null
                // or empty table, a missing column or a blank title keeps the column name. For
                // example, column 分類1 with title 知識 gives category 知識.
                if (titleDt != null && titleDt.Rows.Count > 0 && titleDt.Columns.Contains(columnName) && titleDt.Rows[0][columnName].ToString().Trim().Length > 0)
                {
                    categoryName = titleDt.Rows[0][columnName].ToString().Trim();
                }
                // Two columns with the same title map to one category; both are written to it in
                // column order below, so the later column's value is the one kept.
                categoryNameByColumn[columnName] = categoryName;
                // The category is created before any row is written, because the row loop writes
                // to a display column named after it.
                if (!questionSettingEntity.GetQuestionCategoryNameList().Contains(categoryName))
                {
                    QuestionSettingManager.AddQuestionCategory(categoryName, questionSettingEntity.ParentID, ref questionSettingEntity);
                }
            }

            // One converter serves every row of the import and is disposed when the loop ends.
            using (ImportScoringTypeConverter converter = new ImportScoringTypeConverter())
            {
                foreach (DataRow fileRow in fileContentsDt.Rows)
                {
                    // A file row whose 設問 matches neither the question name nor the katakana name
                    // of any display row is ignored.
                    DataRow displayRow = FindDisplayRow(displayDt, fileRow[columnName_Question].ToString());
                    if (displayRow == null) continue;

                    foreach (string columnName in settingColumnNames)
                    {
                        // A column the file lacks leaves the question's current value unchanged;
                        // for example, a file without 減点 keeps each question's deduction.
                        if (fileContentsDt.Columns.Contains(columnName) && displayDt.Columns.Contains(columnName))
                        {
                            displayRow[columnName] = fileRow[columnName].ToString();
                        }
                    }
                    string scoringTypeColumnName = QuestionSettingEntity.GetColumnName_displayTable_ScoringType();
                    if (fileContentsDt.Columns.Contains(scoringTypeColumnName))
                    {
                        // The file gives the scoring type as text; it is stored as the enum's
                        // integer, the same number the export writes back out.
                        displayRow[scoringTypeColumnName] = (int)converter.ConvertToScoringTypeEnum(fileRow[scoringTypeColumnName].ToString());
                    }
                    foreach (KeyValuePair<string, string> category in categoryNameByColumn)
                    {
                        // Every category column is written for every matched row, so a blank file
                        // cell writes an empty string to that category.
                        displayRow[category.Value] = fileRow[category.Key].ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Each file row sets the questionnaire item of the same question name (設問): its type
        /// (タイプ), whether no answer is an error (無回答をエラーにする = 1), the selection count
        /// limits (a blank or "-" is unset, -1) and the character type (文字種類).
        /// </summary>
        public static void ConvertFileContentsToQuestionnaireTableItems(DataTable fileContentsDt, IList<QuestionnaireTableItem> questionnaireTableItemList)
        {
            // Items are matched by exact question name only; unlike the question setting import,
            // the katakana name is not tried.
            foreach (DataRow fileRow in fileContentsDt.Rows)
            {
                string questionName = fileRow[columnName_Question].ToString();
                QuestionnaireTableItem item = questionnaireTableItemList.FirstOrDefault(x => x.QuestionName == questionName);
                if (item == null) continue;

                int number;
                // A type that does not parse as an integer leaves the item's answer type as it
                // was.
                if (int.TryParse(GetText(fileRow, columnName_Type), out number))
                {
                    item._answerType = (QuestionnaireTableItem.AnswerTypeEnum)number;
                }
                // True only when the cell text equals the number of DisableNonAnswer, which is
                // what the export writes for true; a missing column, a blank or any other text
                // gives false.
                item.NoSelectError = GetText(fileRow, columnName_NoSelectError) == ((int)QuestionnaireTableItem.AnswerTypeEnum.DisableNonAnswer).ToString();
                // A blank, "-", a missing column or any non-number gives -1, which the export
                // writes back as a blank; "3" gives 3.
                item.AnswerCountLower = int.TryParse(GetText(fileRow, columnName_AnswerCountLower), out number) ? number : -1;
                item.AnswerCountUpper = int.TryParse(GetText(fileRow, columnName_AnswerCountUpper), out number) ? number : -1;
                // A missing column passes an empty string to the parser.
                item._characterRecognitionType = QuestionnaireTableItem.CharacterRecognitionTypeEnumEx.ParseFromFileImportValue(GetText(fileRow, columnName_CharacterType));
            }
        }

        #endregion

        #region 問題設定 → ファイル

        /// <summary>
        /// The question setting file: 設問 (the katakana name when selectedQuestionNameType is 1 and
        /// the setting has one), 正解, 配点, 減点, 採点タイプ as its number, then the scorer and
        /// group setting when the setting has them, then one column per category.
        /// </summary>
        public static DataTable ConvertQuestionSettingEntityToOutputFileDt(QuestionSettingEntity questionSettingEntity, int selectedQuestionNameType)
        {
            DataTable displayDt = questionSettingEntity.DisplayQuestionSettingDt;
            // Fixed order of the value columns; 設問 is added in front of them below, so the file
            // starts 設問, 正解, 配点, 減点, 採点タイプ.
            List<string> columnNames = new List<string>
            {
                QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer(),
                QuestionSettingEntity.GetColumnName_displayTable_Score(),
                QuestionSettingEntity.GetColumnName_displayTable_ScoreDown(),
                QuestionSettingEntity.GetColumnName_displayTable_ScoringType(),
            };
            // Scorer and group columns are written only when the display table has them, so a file
            // exported without them also imports without touching those values.
            if (displayDt.Columns.Contains(QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer()))
            {
                columnNames.Add(QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer());
            }
            if (displayDt.Columns.Contains(QuestionSettingEntity.GetColumnName_displayTable_GroupSetting()))
            {
                columnNames.Add(QuestionSettingEntity.GetColumnName_displayTable_GroupSetting());
            }
            // Category columns come last, named by category, in the setting's category order.
            columnNames.AddRange(questionSettingEntity.GetQuestionCategoryNameList());

            DataTable outputDt = new DataTable(QuestionSettingEntity.GetTableName_displayTable());
            outputDt.Columns.Add(columnName_Question);
            foreach (string columnName in columnNames)
            {
                outputDt.Columns.Add(columnName);
            }
            // One output row per display row, in the same order;
            // ConvertAllQuestionSettingEntityToOutputFileDt pairs rows by index on the strength of
            // this.
            foreach (DataRow displayRow in displayDt.Rows)
            {
                DataRow outputRow = outputDt.NewRow();
                outputRow[columnName_Question] = GetQuestionName(displayRow, selectedQuestionNameType);
                foreach (string columnName in columnNames)
                {
                    // Every value becomes text, so the scoring type goes out as its stored
                    // integer.
                    outputRow[columnName] = displayRow[columnName].ToString();
                }
                outputDt.Rows.Add(outputRow);
            }
            return outputDt;
        }

        /// <summary>
        /// The questionnaire file, in the columns ConvertFileContentsToQuestionnaireTableItems reads.
        /// Unset selection counts are written blank.
        /// </summary>
        public static DataTable ConvertQuestionnaireTableItemToOutputFileDt(IList<QuestionnaireTableItem> questionnaireTableItems)
        {
            DataTable outputDt = new DataTable("Questionnaire");
            foreach (string columnName in new[] { columnName_Question, columnName_Type, columnName_NoSelectError, columnName_AnswerCountLower, columnName_AnswerCountUpper, columnName_CharacterType })
            {
                outputDt.Columns.Add(columnName);
            }
            foreach (QuestionnaireTableItem item in questionnaireTableItems)
            {
                DataRow outputRow = outputDt.NewRow();
                outputRow[columnName_Question] = item.QuestionName;
                outputRow[columnName_Type] = ((int)item._answerType).ToString();
                // NoSelectError is written as the number of DisableNonAnswer or EnableNonAnswer,
                // the form the import compares against.
                outputRow[columnName_NoSelectError] = ((int)(item.NoSelectError ? QuestionnaireTableItem.AnswerTypeEnum.DisableNonAnswer : QuestionnaireTableItem.AnswerTypeEnum.EnableNonAnswer)).ToString();
                // A negative count means unset and is written blank; the import turns a blank back
                // into -1, so the value round-trips.
                outputRow[columnName_AnswerCountLower] = item.AnswerCountLower < 0 ? "" : item.AnswerCountLower.ToString();
                outputRow[columnName_AnswerCountUpper] = item.AnswerCountUpper < 0 ? "" : item.AnswerCountUpper.ToString();
                // Written as a number through long; the import reads this cell back through
                // ParseFromFileImportValue.
                outputRow[columnName_CharacterType] = ((long)item._characterRecognitionType).ToString();
                outputDt.Rows.Add(outputRow);
            }
            return outputDt;
        }

        /// <summary>
        /// 正解配点情報: one sheet per table. The display table sheet is the question setting file
        /// plus 選択肢, the position of each question's part on its page (X, Y, 高さ, 幅, シート面,
        /// for the categories listed per page in categoryNameListSD with their parts in
        /// FreeFormatPartDrArray), and whether it is in a big-question choice (選択設問設定). The
        /// scorer is written as the key dicGrader lists it under. The other sheets hold the
        /// categories, the character recognition settings, each page's angle, the answer sheet
        /// images and, when given, the score parts.
        /// </summary>
        public static DataSet ConvertAllQuestionSettingEntityToOutputFileDt(QuestionSettingEntity questionSettingEntity, ScannedDataEntityUseDataUnit scannedDataEntity, int selectedQuestionNameType, SortedDictionary<int, IEnumerable<DataRow>> FreeFormatPartDrArray, SortedDictionary<int, List<string>> categoryNameListSD, List<CharacterRecognitionSetting> tempCharRecSettingList, Dictionary<int, long> dicSheetPageAngle, Dictionary<string, string> dicGrader, IEnumerable<DataRow> categoryScoreParts)
        {
            DataSet sheetDs = new DataSet();

            // Starts from the plain export, so this sheet has the same rows and columns, then
            // gains the extra columns below, blank until filled.
            DataTable displayDt = ConvertQuestionSettingEntityToOutputFileDt(questionSettingEntity, selectedQuestionNameType);
            string scorerColumnName = QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer();
            foreach (string columnName in new[] { QuestionSettingEntity.GetColumnName_displayTable_Choices(), columnName_X, columnName_Y, columnName_Height, columnName_Width, columnName_SheetPage, columnName_BigQuestionChoice })
            {
                displayDt.Columns.Add(columnName);
            }
            // The list stays empty when there is no big-question setting or its choice is off, so
            // every 選択設問設定 cell is then blank.
            List<string> bigQuestionNameList = questionSettingEntity.BigQuestionSetting != null && questionSettingEntity.BigQuestionSetting.isBigQuestionChoice
                ? questionSettingEntity.BigQuestionSetting.targetQuestionNameList : new List<string>();
            for (int i = 0; i < displayDt.Rows.Count; i++)
            {
                DataRow outputRow = displayDt.Rows[i];
                // Output row i pairs with display row i because the plain export adds one row per
                // display row, in order.
                DataRow displayRow = questionSettingEntity.DisplayQuestionSettingDt.Rows[i];
                // The plain question name is used for the lookups below even when the 設問 column
                // holds the katakana name.
                string questionName = displayRow[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                outputRow[QuestionSettingEntity.GetColumnName_displayTable_Choices()] = displayRow[QuestionSettingEntity.GetColumnName_displayTable_Choices()].ToString();
                outputRow[columnName_BigQuestionChoice] = bigQuestionNameList.Contains(questionName) ? "1" : "";
                if (displayDt.Columns.Contains(scorerColumnName) && dicGrader != null)
                {
                    string scorer = outputRow[scorerColumnName].ToString();
                    // dicGrader maps a key to a scorer text; the scorer is replaced by the first
                    // key whose value matches, and kept as is when none does. For example, with an
                    // entry k1 → x, a scorer of x is written as k1.
                    string key = dicGrader.Where(x => x.Value == scorer).Select(x => x.Key).FirstOrDefault();
                    outputRow[scorerColumnName] = key ?? scorer;
                }
                // Without both the part rows and the per-page category lists, the position columns
                // stay blank.
                if (FreeFormatPartDrArray == null || categoryNameListSD == null) continue;
                foreach (KeyValuePair<int, List<string>> page in categoryNameListSD)
                {
                    // The question's place in a page's category list is taken as the index of its
                    // part among that page's part rows.
                    int partIndex = page.Value.IndexOf(questionName);
                    IEnumerable<DataRow> parts;
                    // Pages are tried in key order; a page without the name, without part rows or
                    // with too few parts is passed over.
                    if (partIndex < 0 || !FreeFormatPartDrArray.TryGetValue(page.Key, out parts) || parts.Count() <= partIndex) continue;
                    DataRow part = parts.ElementAt(partIndex);
                    outputRow[columnName_X] = part["X"].ToString();
                    outputRow[columnName_Y] = part["Y"].ToString();
                    outputRow[columnName_Height] = part["height"].ToString();
                    outputRow[columnName_Width] = part["width"].ToString();
                    // Page keys start at zero and シート面 counts from one, so key 0 is written as 1.
                    // Because of the break, only the first page holding the question is written.
                    outputRow[columnName_SheetPage] = (page.Key + 1).ToString();
                    break;
                }
            }
            sheetDs.Tables.Add(displayDt);

            // One row per category name, in the setting's order.
            DataTable categoryDt = new DataTable(QuestionSettingEntity.GetTableName_QuestionCategory());
            categoryDt.Columns.Add(QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName());
            foreach (string categoryName in questionSettingEntity.GetQuestionCategoryNameList())
            {
                categoryDt.Rows.Add(categoryName);
            }
            sheetDs.Tables.Add(categoryDt);

            DataTable characterRecognitionDt = new DataTable("CharacterRecognition");
            characterRecognitionDt.Columns.Add("QuestionName");
            characterRecognitionDt.Columns.Add("CharacterRecognitionType");
            characterRecognitionDt.Columns.Add("CorrectAnswer");
            // A null list still adds an empty sheet, so the category, character recognition, angle
            // and image sheets are present in every result.
            foreach (CharacterRecognitionSetting setting in tempCharRecSettingList ?? new List<CharacterRecognitionSetting>())
            {
                characterRecognitionDt.Rows.Add(setting.QuestionName, ((long)setting.CharacterRecognitionType).ToString(), setting.CorrectAnswer);
            }
            sheetDs.Tables.Add(characterRecognitionDt);

            DataTable sheetAngleDt = new DataTable("SheetAngle");
            sheetAngleDt.Columns.Add("pageNumber");
            sheetAngleDt.Columns.Add("sheetAngle");
            foreach (KeyValuePair<int, long> angle in dicSheetPageAngle ?? new Dictionary<int, long>())
            {
                // Page keys are written as given, not shifted by one as シート面 is.
                sheetAngleDt.Rows.Add(angle.Key.ToString(), angle.Value.ToString());
            }
            sheetDs.Tables.Add(sheetAngleDt);

            DataTable imageFileDt = new DataTable("ImageFile");
            imageFileDt.Columns.Add("fileName");
            if (scannedDataEntity != null)
            {
                foreach (DataRow imageRow in scannedDataEntity.GetCorrectAnswerImageFileNames())
                {
                    // Only images read with no error are listed, and null rows are skipped;
                    // Field<T> expects a long readErrorType and a string fileName.
                    if (imageRow != null && imageRow.Field<long>("readErrorType") == (long)Enums.ReadErrorType.NoError)
                    {
                        imageFileDt.Rows.Add(imageRow.Field<string>("fileName"));
                    }
                }
            }
            sheetDs.Tables.Add(imageFileDt);

            // This sheet is added only when parts are given, so the set then holds six tables, and
            // five otherwise.
            if (categoryScoreParts != null)
            {
                DataTable partDt = new DataTable("CategoryScorePart");
                foreach (string columnName in new[] { "ID", "X", "Y", "width", "height" })
                {
                    partDt.Columns.Add(columnName);
                }
                foreach (DataRow part in categoryScoreParts)
                {
                    partDt.Rows.Add(part["ID"].ToString(), part["X"].ToString(), part["Y"].ToString(), part["width"].ToString(), part["height"].ToString());
                }
                sheetDs.Tables.Add(partDt);
            }

            return sheetDs;
        }

        #endregion

        #region フリーフォーマット

        /// <summary>
        /// Takes the settings edited in the free-format window (changedQuestionDt, by question name;
        /// a name the setting lacks is added) into the question setting, reloads the category
        /// choices of the (new) sheet type from sheetInfoEntity, which the caller has made for it,
        /// and replaces the group owners with changedQuestionGroupOwnerDt. The display row index of
        /// every question still set to a written-answer scoring type whose category is no longer a
        /// digital-scoring field is added to cancelScoringTypeList.
        /// </summary>
        public static void ConvertQuestionSettingEntityToFreeFormat(ref QuestionSettingEntity questionSettingEntity, ref SheetInfoEntity sheetInfoEntity, string sheetType, DataTable changedQuestionDt, ref List<int> cancelScoringTypeList, bool isDigiRakuQuestionnaire, DataTable changedQuestionGroupOwnerDt)
        {
            DataTable displayDt = questionSettingEntity.DisplayQuestionSettingDt;
            // The category choices are reloaded from the sheet before any edits are merged and
            // before the scoring types are checked at the end.
            questionSettingEntity.SetCategroyChoicesDt(sheetInfoEntity.GetMarkCategoryAndChoicesDt(sheetType, QuestionSettingEntity.GetDelimiter_Pipe()));

            // Skipped when the caller passes the display table itself, as its edits are then
            // already in place.
            if (changedQuestionDt != null && !ReferenceEquals(changedQuestionDt, displayDt))
            {
                string questionColumnName = QuestionSettingEntity.GetColumnName_displayTable_QuestionName();
                foreach (DataRow changedRow in changedQuestionDt.Rows)
                {
                    // Deleted rows are skipped, since their current values can no longer be read.
                    if (changedRow.RowState == DataRowState.Deleted) continue;
                    DataRow displayRow = FindDisplayRow(displayDt, changedRow[questionColumnName].ToString());
                    // A name found neither as a question name nor as a katakana name becomes a new
                    // display row.
                    if (displayRow == null)
                    {
                        // An area drawn in the free-format window is a new question of the new sheet.
                        displayRow = displayDt.NewRow();
                        displayRow[questionColumnName] = changedRow[questionColumnName];
                        displayDt.Rows.Add(displayRow);
                    }
                    foreach (DataColumn column in changedQuestionDt.Columns)
                    {
                        // The name column is the match key and is not rewritten; read-only columns
                        // are left alone, as a row already in the table cannot change them.
                        if (column.ColumnName != questionColumnName && displayDt.Columns.Contains(column.ColumnName) && !displayDt.Columns[column.ColumnName].ReadOnly)
                        {
                            displayRow[column.ColumnName] = changedRow[column];
                        }
                    }
                }
            }

            // When the caller passes the group owner table itself, it is left untouched; clearing
            // it would empty the source before the copy.
            if (changedQuestionGroupOwnerDt != null && !ReferenceEquals(changedQuestionGroupOwnerDt, questionSettingEntity.QuestionTableGroupOwner))
            {
                DataTable groupOwnerDt = questionSettingEntity.QuestionTableGroupOwner;
                // The group owners are replaced, not merged: every row is removed, then each live
                // changed row is copied in.
                groupOwnerDt.Clear();
                foreach (DataRow changedRow in changedQuestionGroupOwnerDt.Rows)
                {
                    if (changedRow.RowState == DataRowState.Deleted) continue;
                    DataRow newRow = groupOwnerDt.NewRow();
                    // Only columns both tables share are copied; the rest keep the new row's
                    // defaults.
                    foreach (DataColumn column in groupOwnerDt.Columns)
                    {
                        if (changedQuestionGroupOwnerDt.Columns.Contains(column.ColumnName))
                        {
                            newRow[column] = changedRow[column.ColumnName];
                        }
                    }
                    groupOwnerDt.Rows.Add(newRow);
                }
            }

            // Questionnaires skip the scoring type check, leaving cancelScoringTypeList as it was.
            if (isDigiRakuQuestionnaire) return;
            for (int i = 0; i < displayDt.Rows.Count; i++)
            {
                DataRow displayRow = displayDt.Rows[i];
                int scoringTypeNumber;
                // A scoring type cell that does not parse as an integer is not checked.
                if (!int.TryParse(displayRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString(), out scoringTypeNumber)) continue;
                // Listed when the type is one of the judgeByUser kinds and the question is not a
                // digital-scoring one; the index is the row's place in the display table, counted
                // after any rows added above.
                if (IsWrittenAnswerScoringType((QuestionSettingEntity.ScoringTypeEnum)scoringTypeNumber)
                    && !questionSettingEntity.isDigitalScoringQuestion(displayRow[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString())
                    && !cancelScoringTypeList.Contains(i))
                {
                    cancelScoringTypeList.Add(i);
                }
            }
        }

        /// <summary>
        /// The IDs of the questions whose scoring type the file changes to or from point addition
        /// or point deduction (their scoring criteria no longer apply), in display order.
        /// </summary>
        public static List<long> CheckDiffPointAdditionDeduction(DataTable fileContentsDt, QuestionSettingEntity questionSettingEntity)
        {
            List<long> questionIdList = new List<long>();
            string scoringTypeColumnName = QuestionSettingEntity.GetColumnName_displayTable_ScoringType();
            // A file without a scoring type column changes nothing, so the list comes back empty.
            if (!fileContentsDt.Columns.Contains(scoringTypeColumnName)) return questionIdList;

            using (ImportScoringTypeConverter converter = new ImportScoringTypeConverter())
            {
                // Walks the display rows so the IDs come out in display order; each is matched to
                // the first file row with the same 設問, by exact name only.
                foreach (DataRow displayRow in questionSettingEntity.DisplayQuestionSettingDt.Rows)
                {
                    string questionName = displayRow[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                    DataRow fileRow = fileContentsDt.AsEnumerable().FirstOrDefault(r => r[columnName_Question].ToString() == questionName);
                    // A missing file row, or scoring type text the converter cannot read, counts
                    // as no change.
                    if (fileRow == null || !converter.ConvertableToScoringTypeEnum(fileRow[scoringTypeColumnName].ToString())) continue;

                    QuestionSettingEntity.ScoringTypeEnum newType = converter.ConvertToScoringTypeEnum(fileRow[scoringTypeColumnName].ToString());
                    int currentNumber;
                    // A current type that does not parse counts as none, so a blank current type
                    // with a file giving point addition is a change.
                    QuestionSettingEntity.ScoringTypeEnum currentType = int.TryParse(displayRow[scoringTypeColumnName].ToString(), out currentNumber)
                        ? (QuestionSettingEntity.ScoringTypeEnum)currentNumber : QuestionSettingEntity.ScoringTypeEnum.none;
                    // For example, point addition to point deduction is listed; judgeByUser to
                    // judgeByUser_MatchFull is not, since neither side adds or deducts; the same
                    // type on both sides is never listed.
                    if (newType != currentType && (IsPointAdditionOrDeduction(newType) || IsPointAdditionOrDeduction(currentType)))
                    {
                        questionIdList.Add(Convert.ToInt64(displayRow[QuestionSettingEntity.GetColumnName_displayTable_Id()]));
                    }
                }
            }
            return questionIdList;
        }

        /// <summary>
        /// Adds to the question setting the group owner row of one question (ownerDr, a mark
        /// category of the sheet) in one answer group (groupDr) and returns it. Its list number is
        /// its place among the group's rows already set, its page the page of the category.
        /// </summary>
        public static DataRow SetGroupSettingDr(ref QuestionSettingEntity questionSettingEntity, DataRow groupDr, DataRow ownerDr, SheetInfoEntity sheetInfoEntity)
        {
            DataTable groupOwnerDt = questionSettingEntity.QuestionTableGroupOwner;
            // The owner's displayName is the question name, matched below to a display row for the
            // question ID.
            string questionName = ownerDr["displayName"].ToString();
            long groupId = Convert.ToInt64(groupDr["ID"]);

            DataRow newRow = groupOwnerDt.NewRow();
            newRow["GROUPID"] = groupId;
            newRow["GROUPOWNERID"] = Convert.ToInt64(ownerDr["ID"]);
            newRow["PARENTID"] = questionSettingEntity.ParentID;
            newRow["QUESTIONNAME"] = questionName;
            DataRow displayRow = FindDisplayRow(questionSettingEntity.DisplayQuestionSettingDt, questionName);
            if (displayRow != null)
            {
                // When no display row matches, QUESTIONID is left unset.
                newRow["QUESTIONID"] = displayRow[QuestionSettingEntity.GetColumnName_displayTable_Id()];
            }
            // Counted before the new row is added, and without deleted rows: with two live rows
            // already in the group, the new row gets 3.
            newRow["LISTNUMBER"] = groupOwnerDt.AsEnumerable().Count(r => r.RowState != DataRowState.Deleted && Convert.ToInt64(r["GROUPID"]) == groupId) + 1;
            // The page number is copied from the sheet page of the owner's sheetPageID and stays
            // unset when that page is not found.
            DataRow sheetPage = sheetInfoEntity.GetSheetPage(Convert.ToInt32(ownerDr["sheetPageID"]));
            if (sheetPage != null)
            {
                newRow["PAGENUMBER"] = sheetPage["pageNumber"];
            }
            groupOwnerDt.Rows.Add(newRow);
            return newRow;
        }

        #endregion

        private static bool IsPointAdditionOrDeduction(QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            return scoringType == QuestionSettingEntity.ScoringTypeEnum.pointAddition || scoringType == QuestionSettingEntity.ScoringTypeEnum.pointDeduction;
        }

        /// <summary>
        /// True for the judgeByUser scoring types listed here; every other type, none included,
        /// gives false.
        /// </summary>
        private static bool IsWrittenAnswerScoringType(QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            switch (scoringType)
            {
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MarkMatchOR:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the first live row whose question name, or katakana name when the table has that
        /// column, equals the text exactly; null when none does.
        /// </summary>
        private static DataRow FindDisplayRow(DataTable displayDt, string questionName)
        {
            string questionColumnName = QuestionSettingEntity.GetColumnName_displayTable_QuestionName();
            string katakanaColumnName = QuestionSettingEntity.GetColumnName_displayTable_QuestionNameKatakana();
            foreach (DataRow displayRow in displayDt.Rows)
            {
                // Deleted rows are skipped, since reading their values would throw.
                if (displayRow.RowState == DataRowState.Deleted) continue;
                if (displayRow[questionColumnName].ToString() == questionName
                    || (displayDt.Columns.Contains(katakanaColumnName) && displayRow[katakanaColumnName].ToString() == questionName))
                {
                    return displayRow;
                }
            }
            return null;
        }

        private static string GetQuestionName(DataRow displayRow, int selectedQuestionNameType)
        {
            string katakanaColumnName = QuestionSettingEntity.GetColumnName_displayTable_QuestionNameKatakana();
            // Type 1 picks the katakana name only when the table has that column; any other value,
            // or no such column, gives the plain name.
            if (selectedQuestionNameType == 1 && displayRow.Table.Columns.Contains(katakanaColumnName))
            {
                return displayRow[katakanaColumnName].ToString();
            }
            return displayRow[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
        }

        private static string GetText(DataRow row, string columnName)
        {
            // A missing column reads as an empty string, so optional columns may be absent from a
            // file.
            return row.Table.Columns.Contains(columnName) ? row[columnName].ToString().Trim() : "";
        }
    }
}
