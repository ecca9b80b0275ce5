/*
 * Validates and applies edits to a question setting held in the DataTables of a
 * QuestionSettingEntity, and writes it to the database through the Question,
 * CharacterRecognitionDAO and ScoringCriteriaDAO classes. Category edits change both the category
 * table and a same-named column of the display table, whose rows are the working copy of each
 * question. Saving first normalises scoring types and collects character-recognition settings. It
 * then fills new category IDs, category-item master rows, question rows with fresh IDs, category
 * items, scorers and group owners in that order, because later steps read the IDs that earlier
 * steps assign. A questionnaire variant writes question rows from a list of items instead of the
 * display table. Deletion removes each table keyed by one parent ID, and two helpers normalise a
 * delimited score string to one or two decimal parts.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using Definition.QuestionSetting;
using CommonXDAO;
using static Core.CharacterRecognition;
using Core;

namespace QuestionSettingBL
{
    public class QuestionSettingManager
    {
        /// <summary>
        /// 問題設定に保存可能かチェック
        /// </summary>
        /// <param name="questionSettingDisplayDt"></param>
        /// <param name="questionSettingEntity"></param>
        /// <returns></returns>
        public static bool CheckRegisterableEntity(DataTable questionSettingDisplayDt, QuestionSettingEntity questionSettingEntity)
        {
            // Delegates to a new RegisterableCheckerForQuestionSettingEntity on each call, so no
            // checker state carries over between checks.
            return new RegisterableCheckerForQuestionSettingEntity().CheckRegisterable(questionSettingDisplayDt, questionSettingEntity);
        }

        /// <summary>
        /// 問題設定に保存可能かチェック
        /// </summary>
        /// <param name="questionnaireTableItems"></param>
        /// <returns></returns>
        public static bool CheckRegisterableEntity_Questionnaire(IList<QuestionnaireTableItem> questionnaireTableItems)
        {
            // Same delegation as above, but checks a list of questionnaire items instead of the
            // display table and entity.
            return new RegisterableCheckerForQuestionSettingEntity().CheckRegisterable_Questionnaire(questionnaireTableItems);
        }


        #region 分類の追加・削除・編集

        /// <summary>
        /// Returns an empty string when the name is acceptable, otherwise a message to show. The
        /// checks run in a fixed order and stop at the first failure: empty name, square brackets,
        /// a name that already exists as a display-table column, then a name equal to an existing
        /// question name.
        /// </summary>
        public static string GetAlert_AddCategory(string categoryName, QuestionSettingEntity questionSettingEntity)
        {
            // An empty name is rejected before any lookup, so the later checks never see a
            // zero-length column name.
            if (categoryName.Length == 0)
            {
                return "分類名が入力されていません。";
            }
            else if (categoryName.Contains("[") || categoryName.Contains("]"))
            {
                return "分類名に \"[\" , \"]\" 大カッコは使用できません。";
            }
            else if (questionSettingEntity.DisplayQuestionSettingDt.Columns.Contains(categoryName))
            {
                return "分類名に \"" + categoryName + "\" は使用できません。";
            }
            else if (questionSettingEntity.GetQuestionNamelist().Contains(categoryName))
            {
                return "分類名に \"" + categoryName + "\" は使用できません。";
            }
            else return "";
        }

        /// <summary>
        /// Renaming a category to its own name is allowed. Without this early return, the
        /// column-exists check in GetAlert_AddCategory would reject it, because the old column is
        /// still present.
        /// </summary>
        public static string GetAlert_EditCategory(string oldCategoryName, string newCategoryName, QuestionSettingEntity questionSettingEntity)
        {
            if (oldCategoryName == newCategoryName)
            {
                return "";
            }
            else return GetAlert_AddCategory(newCategoryName, questionSettingEntity);
        }

        /// <summary>
        /// The caller should run GetAlert_AddCategory first. This method adds the name as a display
        /// column without checking it, so a duplicate name would make Columns.Add throw.
        /// </summary>
        public static void AddQuestionCategory(string categoryName, long parentID, ref QuestionSettingEntity questionSettingEntity)
        {
            //QuestionCategoryの追加
            DataRow CategoryRow = questionSettingEntity.QuestionCategoryDt.NewRow();
            // An ID of 0 marks the row as new. RegistDB_QuestionCategory later replaces every ID
            // below 1 with a real one from the database maximum.
            CategoryRow[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()] = 0;
            CategoryRow[QuestionSettingEntity.GetColumnName_QuestionCategory_Parent()] = parentID;
            CategoryRow[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()] = categoryName;
            // The category table and the display column are kept in step.
            // RegistDB_QUESTIONCATEGORYITEMTABLE reads each question's item name from
            // displayQuestionRow[categoryName].
            questionSettingEntity.QuestionCategoryDt.Rows.Add(CategoryRow);

            //問題設定表示テーブルのカラムを追加
            questionSettingEntity.DisplayQuestionSettingDt.Columns.Add(categoryName);
        }

        /// <summary>
        /// Renames the first non-deleted category row whose name matches, then renames the display
        /// column. Renaming the column keeps the per-question item values stored in it.
        /// </summary>
        public static void EditQuestionCategory(string oldCategoryName, string newCategoryName, ref QuestionSettingEntity questionSettingEntity)
        {
            foreach (DataRow dr in questionSettingEntity.QuestionCategoryDt.Rows)
            {
                // Rows marked Deleted throw when their current values are read, so they are
                // skipped before the name is compared.
                if (dr.RowState != DataRowState.Deleted)
                {
                    if (oldCategoryName == dr[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString())
                    {
                        dr[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()] = newCategoryName;
                        // Only the first match is renamed. Category names are kept distinct by
                        // GetAlert_AddCategory, so at most one live row is expected to match.
                        break;
                    }
                }
            }
            questionSettingEntity.DisplayQuestionSettingDt.Columns[oldCategoryName].ColumnName = newCategoryName;
        }

        /// <summary>
        /// Removes a category from both places: the first live row with that name in the category
        /// table, and the display column of the same name.
        /// </summary>
        public static void RemoveQuestionCategory(string categoryName, ref QuestionSettingEntity questionSettingEntity)
        {
            foreach (DataRow dr in questionSettingEntity.QuestionCategoryDt.Rows)
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    if (categoryName == dr[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString())
                    {
                        // Delete marks an already stored row as Deleted, so the later
                        // UpdateQUESTIONCATEGORY can remove it from the database. A row still in
                        // the Added state, such as one given ID 0 by AddQuestionCategory, is
                        // removed from the table outright.
                        dr.Delete();
                        break;
                    }
                }
            }

            //データテーブルのカラムを削除
            questionSettingEntity.DisplayQuestionSettingDt.Columns.Remove(categoryName);
        }
        #endregion

        #region 保存

        //問題設定を保存
        public static void SaveQuestionSetting(ref QuestionSettingEntity questionSettingEntity, long parentId, bool bMenuItemExportEntry = false)
        {
            // This runs before any database write because it can change the display table's
            // scoring-type column. RegistDB_QUESTIONTABLE then copies that column into
            // QUESTIONTABLE, so the changed values are saved.
            List<CharacterRecognitionSetting> characterRecognitionSettingList = SetScoringTypeForRegistable(ref questionSettingEntity);
            using (Question dao = new Question(questionSettingEntity.ConnectionString, questionSettingEntity.DbType))
            {
                //QUESTIONCATEGORYTABLEを更新
                RegistDB_QuestionCategory(dao, ref questionSettingEntity);
                RegistDB_QuestionCategoryMaster(dao, ref questionSettingEntity);

                // Assigns IDs to new questions in the display table and copies every display row
                // into QuestionDt. The category-item, scorer, group-owner and scoring-criteria
                // steps all read those IDs, so this must come before them.
                RegistDB_QUESTIONTABLE(dao, ref questionSettingEntity);
                RegistDB_QUESTIONCATEGORYITEMTABLE(dao, ref questionSettingEntity, bMenuItemExportEntry);


                // Only an entity of the scorer-capable subtype gets scorer rows saved.
                if (questionSettingEntity is QuestionSettingEntityWithScorer)
                {
                    //DB登録
                    QuestionSettingEntityWithScorer.DataUnitID_SubSerialNumberList = new List<string>();
                    QuestionSettingEntityWithScorer questionSettingEntityWithScorer = (QuestionSettingEntityWithScorer)questionSettingEntity;
                    RegistDB_QUESTIONTSCORERTABLE(dao, ref questionSettingEntityWithScorer);
                    dao.DeleteUnusedRowQUESTIONSCORER(questionSettingEntity.ParentID);
                    // The cast gives back the same object, so this assignment passes back through
                    // ref the same reference the caller already holds.
                    questionSettingEntity = questionSettingEntityWithScorer;
                }
                // Existing group-owner rows for this parent are deleted before
                // RegistDB_QUESTIONTABLEGROUPOWNER re-adds them as new rows with fresh question
                // IDs.
                dao.DeleteQUESTIONTABLEGROUPOWNER(questionSettingEntity.ParentID);
                RegistDB_QUESTIONTABLEGROUPOWNER(dao, ref questionSettingEntity);

            }
            // Scoring criteria are saved after the Question DAO has been disposed, using their own
            // DAO. They rely on the question IDs placed in the display table by
            // RegistDB_QUESTIONTABLE.
            RegistDB_ScoringCriteria(questionSettingEntity);
            using (CharacterRecognitionDAO characterRecognitionDAO = new CharacterRecognitionDAO(questionSettingEntity.ConnectionString, questionSettingEntity.DbType))
            {
                // The recognition settings collected at the start are stored under the parentId
                // argument, not under the entity's ParentID.
                characterRecognitionDAO.SetCharacterRecognitionSetting(parentId, characterRecognitionSettingList);
            }
        }

        //アンケートマスタの問題設定を保存
        public static void SaveQuestionSetting_forQuestionnaire(ref QuestionSettingEntity questionSettingEntity, List<QuestionnaireTableItem> questionnaireTableItemList, bool settingFreeFormat, long parentId, bool bMenuItemExportEntry = false)
        {
            List<CharacterRecognitionSetting> characterRecognitionSettingList;
            // In free format, settings come from the display table's normal rows. Otherwise they
            // come from the questionnaire items whose answer type is Character.
            if (settingFreeFormat)
            {
                // 自由記述の場合
                characterRecognitionSettingList = SetScoringTypeForRegistable_forQuestionnaire_settingFreeFormat(ref questionSettingEntity);
            }
            else
            {
                characterRecognitionSettingList = SetScoringTypeForRegistable_forQuestionnaire(ref questionSettingEntity, questionnaireTableItemList);
            }

            using (Question dao = new Question(questionSettingEntity.ConnectionString, questionSettingEntity.DbType))
            {
                // New question IDs are handed to the items and to matching display rows here,
                // before the scorer pass reads the display table's IDs.
                RegistDB_QUESTIONTABLE_Questionnaire(dao, ref questionSettingEntity, questionnaireTableItemList);

                //DB登録
                if (questionSettingEntity is QuestionSettingEntityWithScorer)
                {
                    QuestionSettingEntityWithScorer questionSettingEntityWithScorer = (QuestionSettingEntityWithScorer)questionSettingEntity;
                    RegistDB_QUESTIONTSCORERTABLE(dao, ref questionSettingEntityWithScorer);
                    dao.DeleteUnusedRowQUESTIONSCORER(questionSettingEntity.ParentID);
                    questionSettingEntity = questionSettingEntityWithScorer;
                }
            }
            using (CharacterRecognitionDAO characterRecognitionDAO = new CharacterRecognitionDAO(questionSettingEntity.ConnectionString, questionSettingEntity.DbType))
            {
                characterRecognitionDAO.SetCharacterRecognitionSetting(parentId, characterRecognitionSettingList);
            }

        }

        //登録可能な設問の連想のみ(CharacterRecognitionTypeが0以外)選択する
        public static List<CharacterRecognitionSetting> SetScoringTypeForRegistable(ref QuestionSettingEntity questionSettingEntity)
        {
            // Collects a recognition setting for each numMark row that the entity reports as
            // digital scoring. A normal row with an empty correct answer has its scoring type set
            // to none in the display table.
            List<CharacterRecognitionSetting> characterRecognitionSettingList = new List<CharacterRecognitionSetting>();

            foreach (DataRow questionRow in questionSettingEntity.DisplayQuestionSettingDt.Rows)
            {
                // The scoring-type cell is parsed from its string form, so a blank or non-numeric
                // cell makes int.Parse throw and stops the save before anything is written.
                QuestionSettingEntity.ScoringTypeEnum scoringType = (QuestionSettingEntity.ScoringTypeEnum)int.Parse(questionRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

                switch (scoringType)
                {
                    case QuestionSettingEntity.ScoringTypeEnum.normal:
                        string correctAnswerText = questionRow[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();

                        //正解が空白の場合
                        if (correctAnswerText.Length < 1)
                        {
                            string scoreText = questionRow[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                            decimal score;
                            // TryParse leaves score at 0 when the text is not a number. Either way
                            // the result is the same, because both branches below assign none.
                            decimal.TryParse(scoreText, out score);
                            if (score == Decimal.Zero)
                            {
                                //除外
                                questionRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = (int)QuestionSettingEntity.ScoringTypeEnum.none;
                            }
                            else
                            {
                                //空白
                                questionRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = (int)QuestionSettingEntity.ScoringTypeEnum.none;
                            }
                        }
                        break;

                    case QuestionSettingEntity.ScoringTypeEnum.numMark:
                        // Only numMark questions that the entity reports as digital scoring
                        // produce a setting. Other numMark rows and all remaining scoring types
                        // are left unchanged.
                        if (questionSettingEntity.isDigitalScoringQuestion(questionRow[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString()))
                        {
                            CharacterRecognitionSetting characterRecognitionSetting = new CharacterRecognitionSetting();
                            characterRecognitionSetting.QuestionName = questionRow[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                            // The recognition type is derived from the correct-answer text by
                            // CharacterRecognition.GetCharacterRecognitionType, and that same text
                            // is stored as the expected answer.
                            characterRecognitionSetting.CharacterRecognitionType = CharacterRecognition.GetCharacterRecognitionType(questionRow[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString());
                            characterRecognitionSetting.CorrectAnswer = questionRow[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();
                            characterRecognitionSettingList.Add(characterRecognitionSetting);
                        }
                        break;
                }
            }

            return characterRecognitionSettingList;
        }

        /// <summary>
        /// Builds one recognition setting for each item whose answer type is Character. Other
        /// answer types are skipped, and the ref entity is not read.
        /// </summary>
        public static List<CharacterRecognitionSetting> SetScoringTypeForRegistable_forQuestionnaire(ref QuestionSettingEntity questionSettingEntity, List<QuestionnaireTableItem> questionnaireTableItemList)
        {
            List<CharacterRecognitionSetting> characterRecognitionSettingList = new List<CharacterRecognitionSetting>();

            foreach (QuestionnaireTableItem questionnaireTableItem in questionnaireTableItemList)
            {
                QuestionnaireTableItem.AnswerTypeEnum answerType = questionnaireTableItem._answerType;
                switch (answerType)
                {
                    case QuestionnaireTableItem.AnswerTypeEnum.Character:
                        // An item with no recognition value gets a one-character default chosen by
                        // its recognition type. This value is then saved as the expected answer
                        // here and as QUESTIONTABLE's correct value in
                        // RegistDB_QUESTIONTABLE_Questionnaire.
                        if (string.IsNullOrEmpty(questionnaireTableItem.CharacterRecognitionValue))
                        {
                            switch (questionnaireTableItem._characterRecognitionType)
                            {
                                case QuestionnaireTableItem.CharacterRecognitionTypeEnum.Calculated:
                                    questionnaireTableItem.CharacterRecognitionValue = "0";
                                    break;
                                case QuestionnaireTableItem.CharacterRecognitionTypeEnum.Hiragana:
                                    questionnaireTableItem.CharacterRecognitionValue = "ア";
                                    break;
                                case QuestionnaireTableItem.CharacterRecognitionTypeEnum.EnglishCapital:
                                    questionnaireTableItem.CharacterRecognitionValue = "A";
                                    break;
                                case QuestionnaireTableItem.CharacterRecognitionTypeEnum.EnglishSmall:
                                    questionnaireTableItem.CharacterRecognitionValue = "a";
                                    break;
                                // CheckPrint keeps its empty value, so its setting is saved with a
                                // null or empty correct answer.
                                case QuestionnaireTableItem.CharacterRecognitionTypeEnum.CheckPrint:
                                    // 何もしない
                                    break;
                            }
                        }

                        CharacterRecognitionSetting characterRecognitionSetting = new CharacterRecognitionSetting();
                        characterRecognitionSetting.QuestionName = questionnaireTableItem.QuestionName;
                        // The item's enum is converted to the Core enum through its numeric value,
                        // so the two enums must share numbering for the type to carry over.
                        characterRecognitionSetting.CharacterRecognitionType = (CharacterRecognitionTypeEnum)(long)questionnaireTableItem._characterRecognitionType;
                        characterRecognitionSetting.CorrectAnswer = questionnaireTableItem.CharacterRecognitionValue;
                        characterRecognitionSettingList.Add(characterRecognitionSetting);
                        break;
                }
            }

            return characterRecognitionSettingList;
        }

        /// <summary>
        /// In free format, every display row whose scoring type is normal becomes a setting, with
        /// its type derived from the correct-answer text. No display values are changed here.
        /// </summary>
        public static List<CharacterRecognitionSetting> SetScoringTypeForRegistable_forQuestionnaire_settingFreeFormat(ref QuestionSettingEntity questionSettingEntity)
        {
            List<CharacterRecognitionSetting> characterRecognitionSettingList = new List<CharacterRecognitionSetting>();


            foreach (DataRow questionRow in questionSettingEntity.DisplayQuestionSettingDt.Rows)
            {
                QuestionSettingEntity.ScoringTypeEnum answerType = (QuestionSettingEntity.ScoringTypeEnum)int.Parse(questionRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                switch (answerType)
                {
                    case QuestionSettingEntity.ScoringTypeEnum.normal:
                        CharacterRecognitionSetting characterRecognitionSetting = new CharacterRecognitionSetting();
                        characterRecognitionSetting.QuestionName = questionRow[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                        characterRecognitionSetting.CharacterRecognitionType = CharacterRecognition.GetCharacterRecognitionType(questionRow[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString());
                        characterRecognitionSetting.CorrectAnswer = questionRow[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();
                        characterRecognitionSettingList.Add(characterRecognitionSetting);
                        break;

                }
            }

            return characterRecognitionSettingList;
        }
        #endregion

        #region DB登録
        /// <summary>
        /// Rebuilds this parent's category items from scratch: one row for each live category and
        /// each display row, holding the text that question has in that category's column.
        /// </summary>
        private static void RegistDB_QUESTIONCATEGORYITEMTABLE(Question dao, ref QuestionSettingEntity questionSettingEntity, bool bMenuItemExportEntry)
        {
            //問題カテゴリテーブル[QUESTIONCATEGORYITEMTABLE]
            if (bMenuItemExportEntry)
            {
                // With bMenuItemExportEntry, Clear removes the rows without marking them Deleted,
                // so the update sends no deletes for them, only inserts for the rows added below.
                questionSettingEntity.QuestionCategoryItemDt.Rows.Clear();
            }
            else
            {
                //一旦全て削除
                foreach (DataRow dr in questionSettingEntity.QuestionCategoryItemDt.Rows)
                {
                    // Otherwise, each existing row is marked Deleted so the update removes it, and
                    // the rebuilt rows below are inserted as new.
                    dr.Delete();
                }
            }

            foreach (DataRow category in questionSettingEntity.QuestionCategoryDt.Rows)
            {
                if (category.RowState != DataRowState.Deleted)
                {
                    // The cast needs the ID cell to hold a boxed long. This works because
                    // RegistDB_QuestionCategory has already replaced the placeholder 0 IDs with
                    // real ones.
                    long categoryId = (long)category[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()];
                    string categoryName = category[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString();

                    //該当カテゴリの全問題を更新
                    for (int questionIndex = 0; questionIndex < questionSettingEntity.DisplayQuestionSettingDt.Rows.Count; questionIndex++)
                    {
                        DataRow displayQuestionRow = questionSettingEntity.DisplayQuestionSettingDt.Rows[questionIndex];
                        // Display rows and QuestionDt rows are paired by index.
                        // RegistDB_QUESTIONTABLE has just grown QuestionDt to at least the display
                        // count and copied the IDs in display order.
                        DataRow questionRow = questionSettingEntity.QuestionDt.Rows[questionIndex];

                        // The item name is whatever the user entered in the column named after the
                        // category. That column exists because AddQuestionCategory and
                        // EditQuestionCategory keep the column names and category names in step.
                        string questionCategoryItemName = displayQuestionRow[categoryName].ToString();
                        long questionId = (long)questionRow[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_QUESTIONID()];

                        DataRow row = questionSettingEntity.QuestionCategoryItemDt.NewRow();
                        row[QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONID()] = questionId;
                        row[QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYID()] = categoryId;
                        row[QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_PARENTID()] = questionSettingEntity.ParentID;
                        row[QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYITEMNAME()] = questionCategoryItemName;
                        questionSettingEntity.QuestionCategoryItemDt.Rows.Add(row);
                    }
                }
            }
            // Added and Deleted rows are passed to the DAO in one call.
            dao.UpdateQUESTIONCATEGORYITEM(questionSettingEntity.QuestionCategoryItemDt);
        }

        /// <summary>
        /// Grows QuestionDt to match the display table, giving each new display row a fresh
        /// question ID. It then copies each display row into the next live QuestionDt row and
        /// deletes live rows left over.
        /// </summary>
        private static void RegistDB_QUESTIONTABLE(Question dao, ref QuestionSettingEntity questionSettingEntity)
        {
            //問題テーブル[QUESTIONTABLE]
            if (questionSettingEntity.QuestionDt.Rows.Count < questionSettingEntity.DisplayQuestionSettingDt.Rows.Count)
            {
                //今ある最大の設問IDより+1した値から設定（デフォルトの設問IDは1）
                long nextQuestionId = dao.GetMaxIDQUESTION() + 1;

                // New IDs continue from the database maximum. For example, with a maximum of 12,
                // three existing rows and five display rows, display rows 3 and 4 get IDs 13 and
                // 14.
                for (int i = questionSettingEntity.QuestionDt.Rows.Count; i < questionSettingEntity.DisplayQuestionSettingDt.Rows.Count; i++)
                {
                    questionSettingEntity.QuestionDt.Rows.Add(questionSettingEntity.QuestionDt.NewRow());
                    questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Id()] = nextQuestionId;

                    nextQuestionId++;
                }
            }

            // displayIndex advances only for live rows, so rows already marked Deleted are passed
            // over without using up a display row.
            int displayIndex = 0;
            for (int i = 0; i < questionSettingEntity.QuestionDt.Rows.Count; i++)
            {
                if (questionSettingEntity.QuestionDt.Rows[i].RowState != DataRowState.Deleted)
                {
                    DataRow _rowQuestion = questionSettingEntity.QuestionDt.Rows[i];
                    // Live question rows beyond the display count are questions the user has
                    // removed. For example, with four live rows and three display rows, the fourth
                    // row is deleted.
                    if (questionSettingEntity.DisplayQuestionSettingDt.Rows.Count > displayIndex)
                    {
                        DataRow _rowDisplay = questionSettingEntity.DisplayQuestionSettingDt.Rows[displayIndex];
                        _rowQuestion[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_QUESTIONID()] = _rowDisplay[QuestionSettingEntity.GetColumnName_displayTable_Id()];
                        _rowQuestion[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_PARENTID()] = _rowDisplay[QuestionSettingEntity.GetColumnName_displayTable_Parent()];
                        _rowQuestion[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_QUESTIONNAME()] = _rowDisplay[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()];
                        _rowQuestion[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_CORRECT()] = _rowDisplay[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()];
                        _rowQuestion[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_SCORE()] = _rowDisplay[QuestionSettingEntity.GetColumnName_displayTable_Score()];
                        _rowQuestion[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_SCOREDOWN()] = _rowDisplay[QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()];
                        // The scoring type copied here already includes any change to none made by
                        // SetScoringTypeForRegistable.
                        _rowQuestion[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_SCORINGTYPE()] = _rowDisplay[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()];
                        displayIndex++;
                    }
                    else
                    {
                        _rowQuestion.Delete();
                    }
                }
            }
            dao.UpdateQUESTION(questionSettingEntity.QuestionDt);
        }

        /// <summary>
        /// Same grow-copy-trim pattern as RegistDB_QUESTIONTABLE, but the rows come from the
        /// questionnaire item list, which sets their order and count.
        /// </summary>
        private static void RegistDB_QUESTIONTABLE_Questionnaire(Question dao, ref QuestionSettingEntity questionSettingEntity, List<QuestionnaireTableItem> questionnaireTableItemList)
        {
            //問題テーブル[QUESTIONTABLE]
            if (questionSettingEntity.QuestionDt.Rows.Count < questionnaireTableItemList.Count)
            {
                //今ある最大の設問IDより+1した値から設定（デフォルトの設問IDは1）
                long nextQuestionId = dao.GetMaxIDQUESTION() + 1;

                // New IDs go to items from the old row count onward, in list order. Items before
                // that index are expected to carry their IDs already.
                for (int i = questionSettingEntity.QuestionDt.Rows.Count; i < questionnaireTableItemList.Count; i++)
                {
                    questionSettingEntity.QuestionDt.Rows.Add(questionSettingEntity.QuestionDt.NewRow());

                    questionnaireTableItemList[i].QuestionID = nextQuestionId;

                    // The display row is found by question name, not by index. Only the first row
                    // with that name gets the ID, and when no row matches, only the item is
                    // updated.
                    DataRow foundRow = questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable()
                                        .Where(r => r[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString() == questionnaireTableItemList[i].QuestionName).FirstOrDefault();
                    if (foundRow != null)
                    {
                        foundRow[QuestionSettingEntity.GetColumnName_displayTable_Id()] = nextQuestionId;
                    }

                    nextQuestionId++;
                }
            }

            int displayIndex = 0;

            for (int i = 0; i < questionSettingEntity.QuestionDt.Rows.Count; i++)
            {
                if (questionSettingEntity.QuestionDt.Rows[i].RowState != DataRowState.Deleted)
                {
                    DataRow questionRow = questionSettingEntity.QuestionDt.Rows[i];
                    if (questionnaireTableItemList.Count > displayIndex)
                    {
                        QuestionnaireTableItem questionnaireTableItem = questionnaireTableItemList[displayIndex];

                        questionRow[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_QUESTIONID()] = questionnaireTableItem.QuestionID;
                        questionRow[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_PARENTID()] = questionnaireTableItem.ParentID;
                        questionRow[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_QUESTIONNAME()] = questionnaireTableItem.QuestionName;
                        // In a questionnaire, the correct-answer column holds the recognition
                        // value, which may be the default set in
                        // SetScoringTypeForRegistable_forQuestionnaire.
                        questionRow[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_CORRECT()] = questionnaireTableItem.CharacterRecognitionValue;

                        // The score column holds a flag here: "1" when NoSelectError is set,
                        // otherwise "0".
                        if (questionnaireTableItem.NoSelectError)
                        {
                            questionRow[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_SCORE()] = "1";
                        }
                        else
                        {
                            questionRow[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_SCORE()] = "0";
                        }

                        if (questionnaireTableItem._answerType == QuestionnaireTableItem.AnswerTypeEnum.SelectCount)
                        {
                            // For SelectCount, the lower and upper answer counts are joined with a
                            // pipe. For example, 1 and 3 give "1|3". Other answer types store 0.
                            questionRow[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_SCOREDOWN()] = questionnaireTableItem.AnswerCountLower + "|" + questionnaireTableItem.AnswerCountUpper;
                        }
                        else
                        {
                            questionRow[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_SCOREDOWN()] = 0;
                        }
                        // The scoring-type column holds the item's answer type as a number, not a
                        // ScoringTypeEnum value.
                        questionRow[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_SCORINGTYPE()] = (int)questionnaireTableItem._answerType;
                        displayIndex++;
                    }
                    else
                    {
                        questionRow.Delete();
                    }
                }
            }
            dao.UpdateQUESTION(questionSettingEntity.QuestionDt);
        }

        /// <summary>
        /// Gives each live category whose ID is below 1 a real ID, counting up from the database
        /// maximum plus one. For example, with a maximum of 7, two new categories get 8 and 9.
        /// </summary>
        private static void RegistDB_QuestionCategory(Question dao, ref QuestionSettingEntity questionSettingEntity)
        {
            //設問分類テーブル[QUESTION_CATEGORY]
            //今ある最大の分類IDより＋１した値から設定する
            long categoryId = dao.GetMaxIDQUESTIONCATEGORY() + 1;
            foreach (DataRow category in questionSettingEntity.QuestionCategoryDt.Rows)
            {
                // The live-row check comes first, because reading the ID of a Deleted row would
                // throw. The cast needs the cell to hold a long.
                if ((category.RowState != DataRowState.Deleted)
                    && ((Int64)category[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()]) < 1)
                {
                    category[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()] = categoryId;
                    categoryId++;
                }
            }
            // Runs before the category-master and category-item steps, so they see the final IDs.
            dao.UpdateQUESTIONCATEGORY(questionSettingEntity.QuestionCategoryDt);
        }

        /// <summary>
        /// Gives new master rows IDs and resolves each missing category ID by matching category
        /// names. The update is sent from a copy without the name column, and the entity's table is
        /// then accepted.
        /// </summary>
        private static void RegistDB_QuestionCategoryMaster(Question dao, ref QuestionSettingEntity questionSettingEntity)
        {
            //分類アイテムマスタテーブル
            long nextId = dao.GetMaxIDQUESTIONCATEGORYITEMMASTER() + 1;
            Dictionary<string, long> keys = new Dictionary<string, long>();


            // A master row with an ID below 1 is new and gets the next ID. One with a category ID
            // below 1 has its category looked up by the name it carries.
            foreach (DataRow row in questionSettingEntity.QuestionCategoryItemMaster.Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    //IDを更新
                    if (long.Parse(row["QUESTIONCATEGORYITEMMASTERID"].ToString()) < 1)
                    {
                        row["QUESTIONCATEGORYITEMMASTERID"] = nextId;
                        nextId = nextId + 1;
                    }
                    //問題カテゴリテーブルから、該当するカテゴリ名の分類IDを取るようにする
                    if (long.Parse(row["QUESTIONCATEGORYID"].ToString()) < 1)
                    {
                        string categoryName = row["QUESTIONCATEGORYNAME"].ToString();

                        // keys caches name-to-ID lookups, so several master rows under the same
                        // new category scan QuestionCategoryDt only once.
                        if (keys.ContainsKey(categoryName))
                        {
                            row["QUESTIONCATEGORYID"] = keys[categoryName];
                        }
                        else
                        {
                            // The first category row with the same name supplies the ID. If none
                            // matches, QUESTIONCATEGORYID stays below 1 and that name is not
                            // cached.
                            foreach (DataRow data in questionSettingEntity.QuestionCategoryDt.Rows)
                            {
                                if (data[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString() == categoryName)
                                {
                                    long id = long.Parse(data[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()].ToString());
                                    row["QUESTIONCATEGORYID"] = id;
                                    keys.Add(categoryName, id);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Copy keeps the data and row states. Only the copy has QUESTIONCATEGORYNAME removed,
            // so the entity's table still has that column for later name lookups.
            DataTable dtCopy = questionSettingEntity.QuestionCategoryItemMaster.Copy();
            dtCopy.Columns.Remove("QUESTIONCATEGORYNAME");

            dao.UpdateQUESTIONCATEGORYITEMMASTER(dtCopy);
            // AcceptChanges marks the entity's rows unchanged after the copy has been sent, so the
            // same inserts and updates are not sent again by a later save.
            questionSettingEntity.QuestionCategoryItemMaster.AcceptChanges();
        }

        //採点者を登録
        private static void RegistDB_QUESTIONTSCORERTABLE(Question dao, ref QuestionSettingEntityWithScorer questionSettingEntity)
        {
            //問題テーブル[QUESTIONSCORERTABLE]
            if (questionSettingEntity.QuestionScorerDt.Rows.Count < (questionSettingEntity.DisplayQuestionSettingDt.Rows.Count))
            {
                //今ある最大の設問IDより+1した値から設定（デフォルトの設問IDは1）
                long nextQuestionScorerId = dao.GetMaxIDQUESTIONSCORER() + 1;

                // New rows are first given IDs from the database maximum in the scorer-ID column,
                // but the fill loop below overwrites that column with GetScorerID's result for
                // each row it fills.
                for (int i = questionSettingEntity.QuestionScorerDt.Rows.Count; i < (questionSettingEntity.DisplayQuestionSettingDt.Rows.Count); i++)
                {
                    questionSettingEntity.QuestionScorerDt.Rows.Add(questionSettingEntity.QuestionScorerDt.NewRow());
                    questionSettingEntity.QuestionScorerDt.Rows[i][QuestionSettingEntityWithScorer.GetColumnName_QUESTIONSCORERTABLE_SCORERID()] = nextQuestionScorerId;

                    nextQuestionScorerId++;
                }
            }

            int displayIndex = 0;
            for (int i = 0; i < questionSettingEntity.QuestionScorerDt.Rows.Count; i++)
            {
                DataRow _rowQuestion = questionSettingEntity.QuestionScorerDt.Rows[i];
                if (_rowQuestion.RowState != DataRowState.Deleted)
                {
                    // Rows are filled while i is below the display count. At the first live row at
                    // or past that count, every row from there to the end is removed. This shrinks
                    // Rows.Count to the display count and ends the loop.
                    if ((questionSettingEntity.DisplayQuestionSettingDt.Rows.Count) > i)
                    {
                        DataRow _rowDisplay = questionSettingEntity.DisplayQuestionSettingDt.Rows[displayIndex];
                        _rowQuestion[QuestionSettingEntityWithScorer.GetColumnName_QUESTIONSCORERTABLE_QUESTIONID()] = _rowDisplay[QuestionSettingEntity.GetColumnName_displayTable_Id()];
                        _rowQuestion[QuestionSettingEntityWithScorer.GetColumnName_QUESTIONSCORERTABLE_PARENTID()] = _rowDisplay[QuestionSettingEntity.GetColumnName_displayTable_Parent()];
                        _rowQuestion[QuestionSettingEntityWithScorer.GetColumnName_QUESTIONSCORERTABLE_ORDERNUMBER()] = 1;
                        // GetScorerID returns -1 when the name is empty, the scorer table is null
                        // or no scorer matches.
                        _rowQuestion[QuestionSettingEntityWithScorer.GetColumnName_QUESTIONSCORERTABLE_SCORERID()] = GetScorerID(_rowDisplay[QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer()].ToString(), questionSettingEntity.ScorerDt);

                        //採点割り当てありのデータユニットIDを入れる
                        if ((_rowQuestion[QuestionSettingEntityWithScorer.GetColumnName_QUESTIONSCORERTABLE_SCORERID()].ToString() != "-1") && (_rowQuestion[QuestionSettingEntityWithScorer.GetColumnName_QUESTIONSCORERTABLE_SCORERID()].ToString() != "0"))
                        {
                            int iScorerId = Convert.ToInt32(_rowQuestion[QuestionSettingEntityWithScorer.GetColumnName_QUESTIONSCORERTABLE_SCORERID()].ToString());
                            string strDataUnitId = _rowDisplay[QuestionSettingEntity.GetColumnName_displayTable_Parent()].ToString() + "_" + iScorerId.ToString("0000000");
                            // Each data-unit ID is added to the shared list only once, even when
                            // several questions share a scorer.
                            if (QuestionSettingEntityWithScorer.DataUnitID_SubSerialNumberList.Contains(strDataUnitId) == false)
                            {
                                QuestionSettingEntityWithScorer.DataUnitID_SubSerialNumberList.Add(strDataUnitId);
                            }
                        }

                        displayIndex++;
                    }
                    else
                    {
                        for (int j = questionSettingEntity.QuestionScorerDt.Rows.Count - 1; j >= (questionSettingEntity.DisplayQuestionSettingDt.Rows.Count); j--)
                        {
                            questionSettingEntity.QuestionScorerDt.Rows.RemoveAt(j);
                        }
                    }
                }
            }
            dao.UpdateQUESTIONSCORER(questionSettingEntity.QuestionScorerDt);
        }

        /// <summary>
        /// ScorerDtから採点者IDを取得
        /// </summary>
        /// <param name="scorerName"></param>
        /// <param name="scorerDt"></param>
        /// <returns></returns>
        private static long GetScorerID(string scorerName, DataTable scorerDt)
        {
            // An empty name or a null table returns -1 straight away, without querying.
            if ((scorerDt != null) && (scorerName.Length > 0))
            {
                var query = scorerDt.AsEnumerable().Select(row => new
                {
                    row,
                    SCORERNAME = row.Field<String>("採点者名"),
                });
                DataRow[] kobetsu = query.Where(i => i.SCORERNAME == scorerName).Select(i => i.row).ToArray();
                if (kobetsu.Length > 0)
                {
                    // The first row whose scorer-name column equals the name supplies the ID. The
                    // cast needs DATAFOLDERUSERID to hold a boxed long.
                    return (long)kobetsu[0]["DATAFOLDERUSERID"];
                }
            }
            return -1;
        }

        /// <summary>
        /// 採点基準テーブルをDBに登録処理
        /// </summary>
        private static void RegistDB_ScoringCriteria(QuestionSettingEntity questionSettingEntity)
        {
            // This DAO is opened with the connection string only, unlike the Question DAO, which
            // also takes the DbType.
            using (ScoringCriteriaDAO dao = new ScoringCriteriaDAO(questionSettingEntity.ConnectionString))
            {
                for (int questionDtIndex = 0; questionDtIndex < questionSettingEntity.DisplayQuestionSettingDt.Rows.Count; questionDtIndex++)
                {
                    // Only rows for which the entity reports a scoring-criteria table are saved.
                    // Each is saved under the question ID in the display row at the same index.
                    if (questionSettingEntity.CheckScoringCriteriaTable(questionDtIndex))
                    {
                        dao.SaveScoringCriteria(questionSettingEntity.GetScoringCriteriaTable(questionDtIndex), (long)questionSettingEntity.DisplayQuestionSettingDt.Rows[questionDtIndex][QuestionSettingEntity.GetColumnName_displayTable_Id()], false);
                        // Changes are accepted for that index only after its save call has
                        // returned.
                        questionSettingEntity.AcceptChange_ScoringCriteriaTable(questionDtIndex);
                    }
                }
            }
        }
        #endregion

        #region DBから削除
        /// <summary>
        /// 問題設定をDBから削除
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbType"></param>
        /// <param name="parentId"></param>
        public static void RemoveQuestionSettingFromDb(string connectionString, BaseDAO.DBType dbType, long parentId)
        {
            // Removes everything stored under one parent ID. Scoring criteria go first because
            // they are found through the question rows, which are deleted in the next step.
            using (Question dao = new Question(connectionString, dbType))
            {
                // The filter is built by joining the parent column name, " = " and the number.
                // Because parentId is a long, only digits and a sign can enter the text.
                DataTable questionDt_Temp = dao.GetQUESTION(QuestionSettingEntity.GetColumnName_QUESTIONTABLE_PARENTID() + " = " + parentId.ToString());

                //採点基準テーブルの削除
                RemoveScoringCriteria(questionDt_Temp, connectionString, parentId);

                //問題テーブルの削除
                dao.DeleteQUESTION(QuestionSettingEntity.GetColumnName_QUESTIONTABLE_PARENTID() + " = " + parentId.ToString());

                //分類情報テーブルを削除
                dao.DeleteQUESTIONCATEGORY(QuestionSettingEntity.GetColumnName_QuestionCategory_Parent() + " = " + parentId.ToString());

                //問題カテゴリテーブル
                dao.DeleteQUESTIONCATEGORYITEM(QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_PARENTID() + " = " + parentId.ToString());
                //分類マスタ
                dao.DeleteQUESTIONCATEGORYITEMMASTER("PARENTID = " + parentId.ToString());

                //採点者を使うアプリケーションの場合
                string appName = Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
                // The scorer table is deleted only when the configured display name is one of
                // these three values. Any other value, including the empty default, leaves scorer
                // rows in place.
                if (appName == "デジらく採点" || appName == "デジらく採点2" || appName == "デジらく採点2 普通紙対応版")
                {
                    //採点者テーブルの削除
                    dao.DeleteQUESTIONSCORER(QuestionSettingEntityWithScorer.GetColumnName_QUESTIONSCORERTABLE_PARENTID() + " = " + parentId.ToString());
                }
            }
        }

        /// <summary>
        /// 指定した問題設定に紐付いた採点基準テーブルを削除処理
        /// </summary>
        /// <param name="questionDt"></param>
        /// <param name="connectionString"></param>
        /// <param name="parentId"></param>
        private static void RemoveScoringCriteria(DataTable questionDt, string connectionString, long parentId)
        {
            // For each stored question whose scoring type is pointAddition or pointDeduction,
            // fetches its criteria rows, marks them all Deleted and saves the table, passing true
            // as the last argument.
            using (ScoringCriteriaDAO dao = new ScoringCriteriaDAO(connectionString))
            {
                foreach (DataRow questionRow in questionDt.Rows)
                {
                    // The stored scoring type is parsed from its string form, so a non-numeric
                    // value makes int.Parse throw and stops the removal.
                    QuestionSettingEntity.ScoringTypeEnum scoringType = (QuestionSettingEntity.ScoringTypeEnum)int.Parse(questionRow[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_SCORINGTYPE()].ToString());
                    if (scoringType == QuestionSettingEntity.ScoringTypeEnum.pointAddition
                        || scoringType == QuestionSettingEntity.ScoringTypeEnum.pointDeduction)
                    {
                        long questionId = (long)questionRow[QuestionSettingEntity.GetColumnName_QUESTIONTABLE_QUESTIONID()];
                        DataTable scoringCriteriaTable = dao.GetScoringCriteria(questionId);
                        foreach (DataRow scoringCriteriaRow in scoringCriteriaTable.Rows)
                        {
                            scoringCriteriaRow.Delete();
                        }
                        dao.SaveScoringCriteria(scoringCriteriaTable, parentId, true);
                    }
                }
            }
        }
        #endregion

        #region 採点配点テキストの変換
        /// <summary>
        /// When the entity reports a digital-scoring mark category for the question, the score
        /// becomes two parts joined by a comma. Otherwise it becomes only the first part. A missing
        /// or unparsable part becomes 0.
        /// </summary>
        public static string TransformScoreText(string scoreText, string questionName, QuestionSettingEntity questionSettingEntity)
        {
            string transformScoreText = "";
            if (questionSettingEntity.CheckDegitalScoringMarkCategory(questionName))
            {
                //分類番号付ける場合のみキャリア分離
                string[] scoreParts = scoreText.Replace("、", ",").Replace("､", ",").Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                decimal maxScore = 0;
                // Exactly two parts are always written, whatever the input has. For example, a
                // single part 7 gives "7,0", and three parts keep only the first two.
                for (int i = 0; i < 2; i++)
                {
                    if (i > 0)
                    {
                        transformScoreText += ",";
                    }

                    decimal scorePart = 0;
                    if (scoreParts.Length > i)
                    {
                        string scorePartText = scoreParts[i];
                        decimal.TryParse(scorePartText, out scorePart);
                        if (i == 0)
                        {
                            maxScore = scorePart;
                        }
                        if (i > 0)
                        {
                            // The second part is kept only when it is below the first. For
                            // example, first 10 and second 3 give "10,3", while first 5 and second
                            // 8 give "5,0". An equal second part also becomes 0.
                            if (scorePart >= maxScore)
                            {
                                scorePart = 0;
                            }
                        }
                    }
                    transformScoreText += scorePart.ToString();
                }

                //旧データベースの場合は配点がない場合が存在するので0にする
                if (string.IsNullOrEmpty(transformScoreText))
                {
                    transformScoreText = "0,0";
                }
            }
            else
            {
                // Without the digital mark category, only the first delimited part is kept. No
                // comma replacement is done here, so an ideographic comma stays inside that part,
                // and TryParse then fails to 0.
                string[] scoreParts = scoreText.Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                for (int i = 0; i < 1; i++)
                {
                    if (i > 0)
                    {
                        transformScoreText += ",";
                    }

                    decimal scorePart = 0;
                    if (scoreParts.Length > i)
                    {
                        string scorePartText = scoreParts[i];
                        decimal.TryParse(scorePartText, out scorePart);
                    }
                    transformScoreText += scorePart.ToString();
                }

                //旧データベースの場合は配点がない場合が存在するので0にする
                if (string.IsNullOrEmpty(transformScoreText))
                {
                    transformScoreText = "0";
                }
            }
            return transformScoreText;
        }

        /// <summary>
        /// Same normalisation as the overload above, but the caller decides the digital case, and
        /// the second part is not compared with the first, so first 5 and second 8 give "5,8".
        /// </summary>
        public static string TransformScoreText(string scoreText, bool isDigitalScoring)
        {
            string transformScoreText = "";
            if (isDigitalScoring)
            {
                //分類番号付ける場合のみキャリア分離
                string[] scoreParts = scoreText.Replace("、", ",").Replace("､", ",").Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                // Two parts are always produced: an unparsable or missing part becomes 0. For
                // example, "abc" gives "0,0".
                for (int i = 0; i < 2; i++)
                {
                    if (i > 0)
                    {
                        transformScoreText += ",";
                    }

                    decimal scorePart = 0;
                    if (scoreParts.Length > i)
                    {
                        string scorePartText = scoreParts[i];
                        decimal.TryParse(scorePartText, out scorePart);
                    }
                    transformScoreText += scorePart.ToString();
                }

                //旧データベースの場合は配点がない場合が存在するので0にする
                if (string.IsNullOrEmpty(transformScoreText))
                {
                    transformScoreText = "0,0";
                }
            }
            else
            {
                // The non-digital case keeps only the first part as a decimal. For example, an
                // empty string gives "0".
                string[] scoreParts = scoreText.Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                for (int i = 0; i < 1; i++)
                {
                    if (i > 0)
                    {
                        transformScoreText += ",";
                    }

                    decimal scorePart = 0;
                    if (scoreParts.Length > i)
                    {
                        string scorePartText = scoreParts[i];
                        decimal.TryParse(scorePartText, out scorePart);
                    }
                    transformScoreText += scorePart.ToString();
                }

                //旧データベースの場合は配点がない場合が存在するので0にする
                if (string.IsNullOrEmpty(transformScoreText))
                {
                    transformScoreText = "0";
                }

            }
            return transformScoreText;
        }
        #endregion


        #region QUESTIONTABLEGROUPOWNERテーブルをDBに登録処理
        /// <summary>
        /// Rebuilds the group-owner rows as new Added rows copied from a snapshot, then sets each
        /// row's QUESTIONID from the display row whose question column ("設問") equals the row's
        /// QUESTIONNAME.
        /// </summary>
        private static void RegistDB_QUESTIONTABLEGROUPOWNER(Question dao, ref QuestionSettingEntity questionSettingEntity)
        {
            //一時的なテーブルにコピー
            DataTable _tempDt = questionSettingEntity.QuestionTableGroupOwner.Copy();

            //全部削除
            questionSettingEntity.QuestionTableGroupOwner.Clear();

            for (int i = 0; i < _tempDt.Rows.Count; i++)
            {
                // The re-added rows are all Added, so the update inserts them. SaveQuestionSetting
                // deletes this parent's stored group owners beforehand.
                DataRow _newRow = questionSettingEntity.QuestionTableGroupOwner.NewRow();

                _newRow["GROUPID"] = _tempDt.Rows[i]["GROUPID"];
                _newRow["GROUPOWNERID"] = _tempDt.Rows[i]["GROUPOWNERID"];
                _newRow["PARENTID"] = _tempDt.Rows[i]["PARENTID"];

                _newRow["QUESTIONID"] = _tempDt.Rows[i]["QUESTIONID"];
                _newRow["QUESTIONNAME"] = _tempDt.Rows[i]["QUESTIONNAME"];
                _newRow["LISTNUMBER"] = _tempDt.Rows[i]["LISTNUMBER"];
                _newRow["PAGENUMBER"] = _tempDt.Rows[i]["PAGENUMBER"];

                questionSettingEntity.QuestionTableGroupOwner.Rows.Add(_newRow);
            }

            //表示問題表から問題IDを取り出して登録する
            for (int i = 0; i < questionSettingEntity.QuestionTableGroupOwner.Rows.Count; i++)
            {
                DataRow _drQuestionTableGroupOwner = questionSettingEntity.QuestionTableGroupOwner.Rows[i];
                var rows = questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable().Where(
                        r => r.Field<string>("設問") ==
                              _drQuestionTableGroupOwner.Field<string>("QUESTIONNAME"));

                // The first display row with the same question name supplies the ID. That ID was
                // set by RegistDB_QUESTIONTABLE, so newly added questions get their new IDs.
                DataRow _drDisplay = rows.FirstOrDefault();
                _drQuestionTableGroupOwner["QUESTIONID"] = _drDisplay["QUESTIONID"];
            }

            // The update is skipped when there are no group-owner rows.
            if (questionSettingEntity.QuestionTableGroupOwner.Rows.Count > 0)
            {
                dao.UpdateQUESTIONTABLEGROUPOWNER(questionSettingEntity.QuestionTableGroupOwner);
            }
        }
        #endregion


        /// <summary>
        /// Returns the shared static list itself, as filled by the scorer pass of the most recent
        /// save, not a copy of it.
        /// </summary>
        public static List<string> GetDataUnitID_SubSerialNumberList()
        {
            return QuestionSettingEntityWithScorer.DataUnitID_SubSerialNumberList;
        }
    }
}
