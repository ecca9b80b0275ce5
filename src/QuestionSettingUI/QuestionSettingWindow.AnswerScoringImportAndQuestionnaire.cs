/*
 * Partial of QuestionSettingWindow holding four separate jobs. It draws blue borders around
 * scoring-group rows in the question grid. It handles the steps of the answer/score import: it
 * copies answer-sheet images and relinks the correct-answer image records, writes free-format
 * entry frames back to the custom sheet, rebuilds the group-owner table from the imported group
 * column, and saves the sheet type option. It carries categories and category items edited in the
 * correction answer-field settings over into the question setting. For the digital-scoring
 * questionnaire it converts display-table rows into QuestionnaireTableItem objects and back, fills
 * the setting combos, and applies range and per-row edits, each of which sets isEdited.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommonXDAO;
using Core;
using Definition;
using Definition.QuestionSetting;
using DataunitIF;
using QuestionSettingIF;

namespace QuestionSettingUI
{
    /// <summary>
    /// QuestionSettingWindow.xaml の相互作用ロジック
    /// (採点グループの囲み線、正解配点情報インポートの各処理、添削解答欄設定後のカテゴリ更新、デジタル採点アンケートの設問設定)
    /// </summary>
    public partial class QuestionSettingWindow : Window
    {
        #region 採点グループの設定線

        /// <summary>
        /// 採点グループの囲み線を引く。グループの先頭の設問に上線、最後の設問に下線を引く。
        /// </summary>
        /// <param name="rowIndex">表示行</param>
        /// <param name="groupDt">表示行の設問が属するグループの設問（QUESTIONTABLEGROUPOWNERの行、グループ内の順）</param>
        private void setGroupSettingLine(int rowIndex, DataTable groupDt)
        {
            // Rows that have not been generated (for example, virtualized off-screen rows) have no
            // container, and nothing is drawn for them.
            DataGridRow row = this.dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (row == null || groupDt.Rows.Count == 0)
            {
                return;
            }

            // rowIndex is used for both the grid and the display table, so the grid's item order
            // must match the display table's row order.
            long questionId = this.questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex].Field<long>("QUESTIONID");
            bool isFirst = groupDt.Rows[0].Field<long>("QUESTIONID") == questionId;
            // In a one-question group that question is both first and last and gets both lines; a
            // middle question gets only the thin side lines.
            bool isLast = groupDt.Rows[groupDt.Rows.Count - 1].Field<long>("QUESTIONID") == questionId;

            for (int k = 0; k < this.dataGrid.Columns.Count; k++)
            {
                // Collapsed columns are not drawn, so no border is set on them.
                if (this.dataGrid.Columns[k].Visibility == Visibility.Collapsed)
                {
                    continue;
                }
                var content = this.dataGrid.Columns[k].GetCellContent(row) as FrameworkElement;
                var cell = content == null ? null : content.Parent as DataGridCell;
                if (cell == null)
                {
                    continue;
                }
                cell.BorderBrush = new SolidColorBrush(Colors.Blue);
                // Thickness is (left, top, right, bottom). For a group of three rows the first
                // gets (0.3,2,0.3,0), the middle (0.3,0,0.3,0) and the last (0.3,0,0.3,2).
                cell.BorderThickness = new Thickness(0.3, isFirst ? 2 : 0, 0.3, isLast ? 2 : 0);
            }
        }

        #endregion

        #region 正解配点情報インポート

        /// <summary>
        /// インポートファイルの正解シート画像を読取画像フォルダにコピーし、
        /// テストの正答画像（エラーでない行、順に）のファイル名を取り込んだ画像に差し替える
        /// </summary>
        /// <param name="sSheetTypeFolder">インポートファイル内のシート型番フォルダ</param>
        /// <param name="dsAnswerScoringInfo">正解配点情報（ImageFileテーブル）</param>
        private void copyAnswerSheet(string sSheetTypeFolder, DataSet dsAnswerScoringInfo)
        {
            // Without an ImageFile table or a fileName column, nothing is copied and no record is
            // changed.
            if (dsAnswerScoringInfo == null || !dsAnswerScoringInfo.Tables.Contains("ImageFile"))
            {
                return;
            }
            DataTable imageFileDt = dsAnswerScoringInfo.Tables["ImageFile"];
            if (!imageFileDt.Columns.Contains("fileName"))
            {
                return;
            }

            string imageFolder = Path.Combine(currentSaveDirecrotyPath, "Image");
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(imageFolder);

            ScannedDataEntity scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connectionString, parentId, BaseDAO.DBType.SQLite, true, false, false);
            // The test's correct-answer image rows are read once and paired with import rows by
            // position.
            List<DataRow> correctAnswerImageRows = ((ScannedDataEntityUseDataUnit)scannedDataEntity).GetCorrectAnswerImageFileNames().ToList();

            using (ScannedDataDAO scannedDataDao = new ScannedDataDAO(connectionString, BaseDAO.DBType.SQLite))
            {
                for (int i = 0; i < imageFileDt.Rows.Count; i++)
                {
                    string fileName = imageFileDt.Rows[i].Field<string>("fileName");
                    // A blank file name is skipped but still uses up index i, so the i-th import
                    // row always pairs with the i-th correct-answer row.
                    if (string.IsNullOrEmpty(fileName))
                    {
                        continue;
                    }
                    // An image with the same name in the Image folder is overwritten; a missing
                    // source file makes File.Copy throw.
                    File.Copy(Path.Combine(sSheetTypeFolder, fileName), Path.Combine(imageFolder, fileName), true);

                    // Import rows beyond the number of correct-answer rows are copied but linked
                    // to no record.
                    if (i < correctAnswerImageRows.Count)
                    {
                        long imageFileOrderNumber = Convert.ToInt64(correctAnswerImageRows[i]["imageFileOrderNumber"]);
                        scannedDataDao.UpdateImageFileName(fileName, imageFileOrderNumber);
                        // The original name is written only when the import has that column and
                        // the cell is not DBNull.
                        if (imageFileDt.Columns.Contains("originalFileName") && imageFileDt.Rows[i]["originalFileName"] != DBNull.Value)
                        {
                            scannedDataDao.UpdateImageOriginalFileName(imageFileDt.Rows[i].Field<string>("originalFileName"), imageFileOrderNumber);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 自由様式シートの場合、インポートした設問の記入枠（X, Y, 幅, 高さ, シート面）でシートの設問領域を更新する
        /// </summary>
        /// <param name="dsAnswerScoringInfo">正解配点情報</param>
        /// <param name="isFreeFormat">テストのシートが自由様式か</param>
        private void setFreeFormatInfo(DataSet dsAnswerScoringInfo, bool isFreeFormat)
        {
            // Only free-format sheets are updated, and only when the import carries the display
            // table.
            if (!isFreeFormat || dsAnswerScoringInfo == null || !dsAnswerScoringInfo.Tables.Contains(QuestionSettingEntity.GetTableName_displayTable()))
            {
                return;
            }
            DataTable kaitou = dsAnswerScoringInfo.Tables[QuestionSettingEntity.GetTableName_displayTable()];
            string[] frameColumns = new string[] { "X", "Y", "幅", "高さ", "シート面" };
            // All five frame columns must exist, or the custom sheet is left unchanged.
            if (frameColumns.Any(c => !kaitou.Columns.Contains(c)))
            {
                return;
            }

            DigiRakuFreeFormatIF.IF digiRakuFF = new DigiRakuFreeFormatIF.IF(
                sheetInfoEntity.connectionString,
                customSheetDirectoryPath,
                new string[] { sheetType },
                BaseDAO.DBType.SQLite,
                connectionString,
                parentId,
                isFrameLess);

            DataTable questionDt = digiRakuFF.createQuestionSettingDt();
            // idx counts only the rows added, so question indices run 0, 1, 2 … without gaps even
            // when rows are skipped.
            long idx = 0;
            foreach (DataRow row in kaitou.Rows)
            {
                double x, y, width, height;
                long sheetFace;
                // A row is used only if all five values parse (X, Y, width and height as double,
                // sheet face as long), for example "12.5", "30", "80", "20", "1". No culture is
                // passed, so the current culture's number format applies.
                if (!double.TryParse(row["X"].ToString(), out x)
                    || !double.TryParse(row["Y"].ToString(), out y)
                    || !double.TryParse(row["幅"].ToString(), out width)
                    || !double.TryParse(row["高さ"].ToString(), out height)
                    || !long.TryParse(row["シート面"].ToString(), out sheetFace))
                {
                    // 記入枠のない設問（マーク欄など）は対象外
                    continue;
                }
                digiRakuFF.addRow_QuestionDt(ref questionDt, idx, row[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString(), x, y, width, height, sheetFace, "");
                idx++;
            }
            // If no row had a frame, the custom sheet is not rewritten.
            if (questionDt.Rows.Count == 0)
            {
                return;
            }

            List<string> categoryDisplayNameList = new List<string>();
            List<long> sheetPageAngleList = new List<long>();
            long pageCount = digiRakuFF.getSheetPageCount();
            // Pages are numbered from 1. The angle list gets one entry per page in page order, and
            // category display names are gathered across all pages with null entries skipped.
            for (int page = 1; page <= pageCount; page++)
            {
                sheetPageAngleList.Add(digiRakuFF.getSheetPage_sheetAngle(page));
                foreach (DataRow category in digiRakuFF.getFreeFormatCategoryDrArray(page))
                {
                    if (category != null)
                    {
                        categoryDisplayNameList.Add(category.Field<string>("displayName"));
                    }
                }
            }

            // The frames, the category names and the page angles are written back together for
            // this sheet type.
            digiRakuFF.UpdateCustomFreeSheetInfo(questionDt, categoryDisplayNameList, sheetPageAngleList, new string[] { sheetType });
        }

        /// <summary>
        /// インポートした設問のグループ設定（グループ設定列の値が同じ設問を一つのグループにする）を設問設定に取り込む。
        /// グループの先頭の設問のGROUPIDが、グループ全体のGROUPOWNERIDになる。
        /// </summary>
        private void importGroupSetting()
        {
            string groupColumnName = QuestionSettingEntity.GetColumnName_displayTable_GroupSetting();
            // The check comes before Clear, so without imported group data the existing groups are
            // kept.
            if (groupSettingCopy == null || !groupSettingCopy.Columns.Contains(groupColumnName))
            {
                return;
            }

            DataTable groupOwnerDt = questionSettingEntity.QuestionTableGroupOwner;
            // All group rows are removed and rebuilt only from the imported rows.
            groupOwnerDt.Clear();

            Dictionary<string, long> groupOwnerIdByName = new Dictionary<string, long>();
            Dictionary<long, long> listNumberByOwner = new Dictionary<long, long>();
            long groupId = 1;
            foreach (DataRow row in groupSettingCopy.Rows)
            {
                // The group value is trimmed, and a blank value leaves the question out of every
                // group.
                string groupName = row[groupColumnName].ToString().Trim();
                if (groupName.Length == 0)
                {
                    continue;
                }
                string questionName = row[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                // Questions are matched to display rows by name, and imported names with no
                // display row are skipped.
                DataRow displayRow = questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable()
                    .FirstOrDefault(r => r[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString() == questionName);
                if (displayRow == null)
                {
                    continue;
                }

                long groupOwnerId;
                // The first question seen with a group name supplies its own GROUPID as the owner
                // ID for that whole group.
                if (!groupOwnerIdByName.TryGetValue(groupName, out groupOwnerId))
                {
                    groupOwnerId = groupId;
                    groupOwnerIdByName.Add(groupName, groupOwnerId);
                    listNumberByOwner.Add(groupOwnerId, 0);
                }
                // LISTNUMBER is the question's 1-based position within its group, in import row
                // order.
                listNumberByOwner[groupOwnerId]++;

                DataRow newRow = groupOwnerDt.NewRow();
                newRow["GROUPID"] = groupId;
                newRow["GROUPOWNERID"] = groupOwnerId;
                newRow["PARENTID"] = parentId;
                newRow["QUESTIONID"] = displayRow[QuestionSettingEntity.GetColumnName_displayTable_Id()];
                newRow["QUESTIONNAME"] = questionName;
                newRow["LISTNUMBER"] = listNumberByOwner[groupOwnerId];
                groupOwnerDt.Rows.Add(newRow);
                // Example with rows q1 "A", q2 "B" and q3 "A": q1 gets GROUPID 1, owner 1, list 1;
                // q2 gets 2, 2, 1; q3 gets 3, 1, 2. GROUPIDs run from 1 with no gaps.
                groupId++;
            }
        }

        /// <summary>
        /// テストのシート型番（データユニットのsheetTypeオプション）を設定して保存する
        /// </summary>
        /// <param name="newSheetType">シート型番</param>
        private void settingDataUnitDs(string newSheetType)
        {
            DataTable optionDt = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()];
            // Deleted rows are left out because reading their fields throws. Every remaining
            // sheetType row is set to the new value.
            var query = optionDt.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted && x[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "sheetType").ToList();
            if (query.Count > 0)
            {
                foreach (DataRow optionRow in query)
                {
                    optionRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = newSheetType;
                }
            }
            else
            {
                DataRow optionRow = optionDt.NewRow();
                optionRow[DataunitEntity.GetColumnName_OptionTable_ParentID()] = parentId;
                optionRow[DataunitEntity.GetColumnName_OptionTable_OptionName()] = "sheetType";
                optionRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = newSheetType;
                optionDt.Rows.Add(optionRow);
            }
            // dataunitEntity is passed by ref, so the manager can replace the window's entity.
            DataunitManager.AddAndEditOption(dataunitDs, ref dataunitEntity);
        }

        #endregion

        #region 添削解答欄設定後のカテゴリ更新

        /// <summary>
        /// 添削解答欄設定で編集されたカテゴリとカテゴリ項目を設問設定に反映する
        /// </summary>
        /// <param name="questionCategory">添削解答欄設定のカテゴリ(QUESTIONCATEGORYNAME列)</param>
        /// <param name="questionCategoryItem">添削解答欄設定のカテゴリ項目マスタ</param>
        private void modifiFreeFormatQuestionCategory(DataTable questionCategory, DataTable questionCategoryItem)
        {
            // A null category table leaves categories and items unchanged.
            if (questionCategory == null)
            {
                return;
            }
            string categoryColumnName = QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName();
            List<string> newCategoryNames = questionCategory.AsEnumerable()
                .Where(r => r.RowState != DataRowState.Deleted)
                .Select(r => r[categoryColumnName].ToString()).ToList();
            // Read before any change, so both comparisons below use the categories as they were.
            List<string> currentCategoryNames = questionSettingEntity.GetQuestionCategoryNameList();

            // 無くなったカテゴリを削除
            foreach (string categoryName in currentCategoryNames.Where(n => !newCategoryNames.Contains(n)).ToList())
            {
                deleteFreeFormaQuestionCategoryItem(categoryName);
            }
            // 増えたカテゴリを追加
            foreach (string categoryName in newCategoryNames.Where(n => !currentCategoryNames.Contains(n)))
            {
                QuestionSettingManager.AddQuestionCategory(categoryName, parentId, ref questionSettingEntity);
            }

            // Without an item table, only the categories are synchronized.
            if (questionCategoryItem == null)
            {
                return;
            }
            // カテゴリ項目マスタに無い項目を追加
            DataTable master = questionSettingEntity.QuestionCategoryItemMaster;
            foreach (DataRow item in questionCategoryItem.Rows)
            {
                if (item.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                string categoryName = item["QUESTIONCATEGORYNAME"].ToString();
                string itemName = item["QUESTIONCATEGORYITEMNAME"].ToString();
                // Items of categories that are no longer in the list, and items with blank names,
                // are not added.
                if (!newCategoryNames.Contains(categoryName) || itemName.Length == 0)
                {
                    continue;
                }
                // Items are only added here and never removed; an existing, non-deleted item with
                // the same category and name is kept as is.
                bool exists = master.AsEnumerable().Any(r => r.RowState != DataRowState.Deleted
                    && r["QUESTIONCATEGORYNAME"].ToString() == categoryName
                    && r["QUESTIONCATEGORYITEMNAME"].ToString() == itemName);
                if (exists)
                {
                    continue;
                }
                DataRow newRow = master.NewRow();
                newRow["QUESTIONCATEGORYITEMMASTERID"] = 0;
                newRow["PARENTID"] = questionSettingEntity.ParentID;
                newRow["QUESTIONCATEGORYID"] = questionSettingEntity.GetCategoryID(categoryName);
                newRow["QUESTIONCATEGORYNAME"] = categoryName;
                newRow["QUESTIONCATEGORYITEMNAME"] = itemName;
                // The order puts the item after those already in its category, and the count
                // includes rows added earlier in this loop. For example, a category with 3 items
                // gets new items at 4 and then 5.
                newRow["QUESTIONCATEGORYITEMORDER"] = master.AsEnumerable().Count(r => r.RowState != DataRowState.Deleted && r["QUESTIONCATEGORYNAME"].ToString() == categoryName) + 1;
                master.Rows.Add(newRow);
            }
        }

        #endregion

        #region デジタル採点アンケート

        /// <summary>マーク設問の回答タイプ（グリッドと設定欄の選択肢）</summary>
        public List<QuestionnaireTableItem.AnswerTypeEnum> QuestionnaireAnswerTypes
        {
            // Enum.GetValues returns the values sorted by their underlying values, so index 0 in
            // the combos is the lowest value.
            get { return Enum.GetValues(typeof(QuestionnaireTableItem.AnswerTypeEnum)).Cast<QuestionnaireTableItem.AnswerTypeEnum>().ToList(); }
        }

        /// <summary>記述設問の文字種類（グリッドと設定欄の選択肢）</summary>
        public List<QuestionnaireTableItem.CharacterRecognitionTypeEnum> QuestionnaireCharacterRecognitionTypes
        {
            // Same ordering as the answer types; index 0 is the lowest value.
            get { return Enum.GetValues(typeof(QuestionnaireTableItem.CharacterRecognitionTypeEnum)).Cast<QuestionnaireTableItem.CharacterRecognitionTypeEnum>().ToList(); }
        }

        /// <summary>選択数の上限・下限の選択肢（0～選択肢の最大数）</summary>
        public List<int> QuestionnaireAnswerCounts
        {
            get
            {
                // Starting at 1 guarantees the list holds at least 0 and 1, even with no choices.
                int max = 1;
                foreach (DataRow row in questionSettingEntity.DisplayQuestionSettingDt.Rows)
                {
                    string choices = row[QuestionSettingEntity.GetColumnName_displayTable_Choices()].ToString();
                    if (choices.Length > 0)
                    {
                        // Example: choices "a|b|c|d" split into 4 pieces and give the list 0 to 4.
                        // GetDelimiter_Pipe must return exactly one character, or Convert.ToChar
                        // throws.
                        max = Math.Max(max, choices.Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe())).Length);
                    }
                }
                return Enumerable.Range(0, max + 1).ToList();
            }
        }

        /// <summary>
        /// 設問設定の表示テーブルからアンケートの設問一覧を作る
        /// (正解列に文字認識の値、配点列に無回答エラー"1"/"0"、減点列に選択数"下限|上限"、採点タイプ列に回答タイプ)
        /// </summary>
        private List<QuestionnaireTableItem> CreateQuestionnaireTableItemList(DataTable displayDt)
        {
            List<QuestionnaireTableItem> list = new List<QuestionnaireTableItem>();
            foreach (DataRow row in displayDt.Rows)
            {
                // Deleted rows are skipped because reading their fields throws.
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                QuestionnaireTableItem item = new QuestionnaireTableItem();
                item.QuestionID = Convert.ToInt64(row[QuestionSettingEntity.GetColumnName_displayTable_Id()]);
                item.ParentID = Convert.ToInt64(row[QuestionSettingEntity.GetColumnName_displayTable_Parent()]);
                item.QuestionName = row[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                SetQuestionnaireTableItemValues(item, row);
                list.Add(item);
            }
            // The change flags are cleared after every item is filled, so they start from the
            // values just loaded.
            QuestionnaireTableItem.ClearChangesFlag(list);
            return list;
        }

        /// <summary>
        /// 表示テーブルの行の値を設問に設定する
        /// </summary>
        private void SetQuestionnaireTableItemValues(QuestionnaireTableItem item, DataRow row)
        {
            item.CharacterRecognitionValue = row[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();
            // The recognition type is taken from the stored value through CharacterRecognition,
            // not from a column of its own.
            item._characterRecognitionType = (QuestionnaireTableItem.CharacterRecognitionTypeEnum)(long)CharacterRecognition.GetCharacterRecognitionType(item.CharacterRecognitionValue);
            // Only the exact string "1" turns the no-answer error on.
            item.NoSelectError = row[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString() == "1";
            int answerType;
            // If the value does not parse, the item keeps its default answer type.
            if (int.TryParse(row[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString(), out answerType))
            {
                item._answerType = (QuestionnaireTableItem.AnswerTypeEnum)answerType;
            }
            string[] counts = row[QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()].ToString().Split('|');
            int lower, upper;
            // Example: "1|3" gives lower 1 and upper 3. The "0" written for types other than
            // SelectCount gives one piece, so the counts keep their defaults.
            if (counts.Length == 2 && int.TryParse(counts[0], out lower) && int.TryParse(counts[1], out upper))
            {
                item.AnswerCountLower = lower;
                item.AnswerCountUpper = upper;
            }
        }

        /// <summary>
        /// アンケートの設問一覧の値を設問設定の表示テーブルに書き戻す（設問名で対応付ける）
        /// </summary>
        private void SetDisplayTable_DigiRakuQuestionnaire(ref DataTable displayDt, List<QuestionnaireTableItem> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (QuestionnaireTableItem item in items)
            {
                // Items are matched to rows by name: an item with no matching row is dropped, and
                // if names repeat, only the first non-deleted row is written.
                DataRow row = displayDt.AsEnumerable().FirstOrDefault(r => r.RowState != DataRowState.Deleted
                    && r[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString() == item.QuestionName);
                if (row != null)
                {
                    SetDisplayRowValues(row, item);
                }
            }
        }

        /// <summary>
        /// 設問の値を表示テーブルの行に設定する
        /// </summary>
        private static void SetDisplayRowValues(DataRow row, QuestionnaireTableItem item)
        {
            row[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = item.CharacterRecognitionValue ?? "";
            row[QuestionSettingEntity.GetColumnName_displayTable_Score()] = item.NoSelectError ? "1" : "0";
            // A "lower|upper" pair is written only for SelectCount; every other type overwrites
            // the column with "0".
            row[QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()] = item._answerType == QuestionnaireTableItem.AnswerTypeEnum.SelectCount
                ? item.AnswerCountLower + "|" + item.AnswerCountUpper
                : "0";
            // Stored as the enum's integer text, which SetQuestionnaireTableItemValues parses back
            // with int.TryParse.
            row[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = ((int)item._answerType).ToString();
        }

        /// <summary>
        /// 添削解答欄設定で増えた設問（採点タイプ未設定の行）に設問の初期値を設定する
        /// </summary>
        private void SetNewFreeFormatRowValue(DataTable displayDt)
        {
            foreach (DataRow row in displayDt.Rows)
            {
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                string type = row[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString();
                // An empty or "-1" scoring type marks a row as new; rows with any other value keep
                // their settings.
                if (type.Length > 0 && type != "-1")
                {
                    continue;
                }
                QuestionnaireTableItem item = new QuestionnaireTableItem();
                item.QuestionName = row[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                item.SetDefaultValue();
                // All four questionnaire columns of a new row are overwritten with the item's
                // default values.
                SetDisplayRowValues(row, item);
            }
        }

        /// <summary>
        /// アンケートの設定欄（マーク設問・記述設問）の選択肢と範囲を設定する
        /// </summary>
        private void SetQuestionnaireSettingControl()
        {
            cmbQuestionnaireMark_AnswerType.ItemsSource = QuestionnaireAnswerTypes;
            cmbQuestionnaireMark_AnswerType.SelectedIndex = 0;
            cmbQuestionnaireWriting_AnswerType.ItemsSource = QuestionnaireAnswerTypes;
            cmbQuestionnaireWriting_AnswerType.SelectedIndex = 0;
            cmbQuestionnaireWriting_CharacterRecognitionType.ItemsSource = QuestionnaireCharacterRecognitionTypes;
            cmbQuestionnaireWriting_CharacterRecognitionType.SelectedIndex = 0;

            List<int> counts = QuestionnaireAnswerCounts;
            cmbStartMarkCount.ItemsSource = counts;
            cmbStartMarkCount.SelectedIndex = 0;
            cmbEndMarkCount.ItemsSource = counts;
            // The count range starts at 0 and ends at the largest choice count, so the default
            // SelectCount range allows any number of marks.
            cmbEndMarkCount.SelectedIndex = counts.Count - 1;

            // All four range combos share one name list built in questionnaireTableItemList order,
            // which lets GetQuestionnaireRange treat a combo index as a list index.
            List<string> questionNames = questionnaireTableItemList == null ? new List<string>() : questionnaireTableItemList.Select(i => i.QuestionName).ToList();
            foreach (ComboBox range in new ComboBox[] { cmbStartRange_QuestionnaireMark, cmbEndRange_QuestionnaireMark, cmbStartRange_QuestionnaireWriting, cmbEndRange_QuestionnaireWriting })
            {
                range.ItemsSource = questionNames;
            }
            cmbStartRange_QuestionnaireMark.SelectedIndex = 0;
            // With no questions, Count - 1 is -1, which leaves the combo with no selection, and
            // GetQuestionnaireRange then returns an empty list.
            cmbEndRange_QuestionnaireMark.SelectedIndex = questionNames.Count - 1;
            cmbStartRange_QuestionnaireWriting.SelectedIndex = 0;
            cmbEndRange_QuestionnaireWriting.SelectedIndex = questionNames.Count - 1;
        }

        /// <summary>
        /// 設定欄で選んだ範囲の設問（開始・終了は逆でもよい）
        /// </summary>
        private List<QuestionnaireTableItem> GetQuestionnaireRange(ComboBox start, ComboBox end)
        {
            int s = start.SelectedIndex;
            int e = end.SelectedIndex;
            if (questionnaireTableItemList == null || s < 0 || e < 0)
            {
                return new List<QuestionnaireTableItem>();
            }
            // Example: start 5 and end 2 are swapped and give items 2 to 5, four items.
            if (s > e)
            {
                int t = s;
                s = e;
                e = t;
            }
            // This works only while questionnaireTableItemList is still the list the combo names
            // were built from.
            return questionnaireTableItemList.Skip(s).Take(e - s + 1).ToList();
        }

        /// <summary>
        /// マーク設問の設定ボタン：範囲の設問に回答タイプ、無回答エラー、選択数を設定する
        /// </summary>
        private void btnQuestionnaireSettingMark_Click(object sender, RoutedEventArgs e)
        {
            if (cmbQuestionnaireMark_AnswerType.SelectedItem == null)
            {
                return;
            }
            var answerType = (QuestionnaireTableItem.AnswerTypeEnum)cmbQuestionnaireMark_AnswerType.SelectedItem;
            foreach (QuestionnaireTableItem item in GetQuestionnaireRange(cmbStartRange_QuestionnaireMark, cmbEndRange_QuestionnaireMark))
            {
                item._answerType = answerType;
                // The no-answer error is overwritten on every item in the range, both when the box
                // is checked and when it is not.
                item.NoSelectError = chkQuestionnaireMark_NoSelectError.IsChecked == true;
                if (answerType == QuestionnaireTableItem.AnswerTypeEnum.SelectCount && cmbStartMarkCount.SelectedItem != null && cmbEndMarkCount.SelectedItem != null)
                {
                    // Min and Max keep lower ≤ upper even if the two picks are reversed: start 3
                    // and end 1 give 1 to 3. Other answer types keep their earlier counts, and
                    // SetDisplayRowValues writes "0" for them anyway.
                    item.AnswerCountLower = Math.Min((int)cmbStartMarkCount.SelectedItem, (int)cmbEndMarkCount.SelectedItem);
                    item.AnswerCountUpper = Math.Max((int)cmbStartMarkCount.SelectedItem, (int)cmbEndMarkCount.SelectedItem);
                }
            }
            // The grid re-reads the items so that the values changed above are shown.
            dataGrid2.Items.Refresh();
            isEdited = true;
        }

        /// <summary>
        /// 記述設問の設定ボタン：範囲の設問に回答タイプ、無回答エラー、文字種類を設定する
        /// </summary>
        private void btnQuestionnaireSettingWriting_Click(object sender, RoutedEventArgs e)
        {
            if (cmbQuestionnaireWriting_AnswerType.SelectedItem == null || cmbQuestionnaireWriting_CharacterRecognitionType.SelectedItem == null)
            {
                return;
            }
            var answerType = (QuestionnaireTableItem.AnswerTypeEnum)cmbQuestionnaireWriting_AnswerType.SelectedItem;
            var characterRecognitionType = (QuestionnaireTableItem.CharacterRecognitionTypeEnum)cmbQuestionnaireWriting_CharacterRecognitionType.SelectedItem;
            foreach (QuestionnaireTableItem item in GetQuestionnaireRange(cmbStartRange_QuestionnaireWriting, cmbEndRange_QuestionnaireWriting))
            {
                item._answerType = answerType;
                item.NoSelectError = chkQuestionnaireWriting_NoSelectError.IsChecked == true;
                // Unlike the mark button, this button does not change the select counts.
                item._characterRecognitionType = characterRecognitionType;
            }
            dataGrid2.Items.Refresh();
            isEdited = true;
        }

        /// <summary>
        /// 一覧の回答タイプ変更
        /// </summary>
        private void cmbAnswerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cmb = sender as ComboBox;
            var item = cmb == null ? null : cmb.DataContext as QuestionnaireTableItem;
            // A change with no added item (a selection that was cleared) is ignored, so clearing
            // does not change the item or set isEdited.
            if (item == null || cmb.SelectedItem == null || e.AddedItems.Count == 0)
            {
                return;
            }
            item._answerType = (QuestionnaireTableItem.AnswerTypeEnum)cmb.SelectedItem;
            isEdited = true;
        }

        /// <summary>
        /// 一覧の選択数（下限）変更
        /// </summary>
        private void cmbAnswerCountLower_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cmb = sender as ComboBox;
            var item = cmb == null ? null : cmb.DataContext as QuestionnaireTableItem;
            if (item == null || cmb.SelectedItem == null || e.AddedItems.Count == 0)
            {
                return;
            }
            // The lower and upper grid combos each set one bound on their own; only the setting
            // button puts the pair in order with Min and Max.
            item.AnswerCountLower = (int)cmb.SelectedItem;
            isEdited = true;
        }

        /// <summary>
        /// 一覧の選択数（上限）変更
        /// </summary>
        private void cmbAnswerCountUpper_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cmb = sender as ComboBox;
            var item = cmb == null ? null : cmb.DataContext as QuestionnaireTableItem;
            if (item == null || cmb.SelectedItem == null || e.AddedItems.Count == 0)
            {
                return;
            }
            // The upper bound is stored as picked, with no check against the lower bound.
            item.AnswerCountUpper = (int)cmb.SelectedItem;
            isEdited = true;
        }

        #endregion
    }
}
