/*
 * Builds a display DataTable of question settings, with one row for each row of categoryChoicesDt
 * and one extra column for each question category. Row i of categoryChoicesDt is paired by
 * position with row i of questionDt, and the Get* helpers supply fallback values when questionDt
 * has fewer rows. When questionDt is empty, the second and third builders also load a default
 * category file and merge it into the caller's questionCategoryDt, questionCategoryItemMaster and
 * the new display table. Those two builders then add a katakana name column when the sheet option
 * asks for it, and only the first adds a scorer column.
 */
using Definition.QuestionSetting;
using System;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Definition.QuestionSetting
{
    /// <summary>
    /// The class has no fields, so every result depends only on the arguments.
    /// setDefaultQuestionCategory changes the caller's questionCategoryDt and
    /// questionCategoryItemMaster in place, so those tables come back larger after a call on an
    /// empty questionDt.
    /// </summary>
    class questionSettingDisplayDtCreator
    {

        //作成する問題設定用のデータ表
        //列　DisplayName_displayTableに結びつけられたものは項目として表示されます。
        //  Id                  IDが格納されている列です。名称等には関連しません。
        //  Choice              選択肢の橋渡しという専用の名前空間も誰が設定したか区別するために分けました。 
        //  CorrectAnswer       正解が入ります
        //  Score               得点が入ります
        //  ScoringType         採点方法
        //  QuestionSettingCategory   設定の分類(NullならRoot)
        public DataTable CreateDisplayDt(DataTable questionDt, DataTable categoryChoicesDt
            , DataTable questionCategoryDt, DataTable questionCategoryItemDt
            , DataTable questionScorerDt, DataTable scorerDt, long parentID, bool kamokuIsJikosaitenn)
        {
            // 作成するデータ表
            DataTable displayDt = new DataTable(QuestionSettingEntity.GetTableName_displayTable());
            // Only Id and Parent are typed Int64. Every other column, including the category
            // columns, uses the default string type, so Score holds text such as "0" or "0,0" as
            // returned by GetScore.
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_Id(), typeof(System.Int64));//ID
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_Parent(), typeof(System.Int64));//親ID
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_QuestionName());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_Choices());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_Score());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_ScoreDown());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_ScoringType());
            // The Scorer column exists only in this overload, and it is filled by GetScorer from
            // questionScorerDt and scorerDt.
            displayDt.Columns.Add(QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer());

            // This makes string comparisons in Select, filters and sorts on displayDt
            // case-sensitive, matching the exact-text category name comparisons used elsewhere in
            // this class.
            displayDt.CaseSensitive = true;

            // Each category row adds one column named after the category. Category names must
            // therefore be distinct, because DataColumnCollection.Add throws
            // DuplicateNameException on a repeated name.
            for (int i = 0; i < questionCategoryDt.Rows.Count; i++)
            {
                displayDt.Columns.Add(questionCategoryDt.Rows[i][QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString());
            }

            // The row count comes from categoryChoicesDt, not from questionDt. For example, with 5
            // choice rows and 3 question rows, display rows 3 and 4 get ID 0, an empty correct
            // answer, ScoreDown "0" and the GetScore fallback. Inside the loop, markType is parsed
            // with int.Parse, so a non-numeric MarkGroupType throws FormatException. For markType
            // 528, 528 & 512 == 512 sets isDigitalScoringQuestion, and 528 & 16 == 16 satisfies
            // the first test of experimentalChangeableScoreDisplay.
            for (int i = 0; i < categoryChoicesDt.Rows.Count; i++)
            {
                DataRow categoryChoicesRow = categoryChoicesDt.Rows[i];

                //データ行の作成
                DataRow row = displayDt.NewRow();
                //IDの取得(取得には、問題設定データテーブルが必要)
                long id = GetQuestionId(questionDt, i);
                // This ID also keys the category item lookup below and the scorer lookup, so rows
                // without a question row are all looked up under ID 0.
                row[QuestionSettingEntity.GetColumnName_displayTable_Id()] = id;
                // Every row gets the same parentID.
                row[QuestionSettingEntity.GetColumnName_displayTable_Parent()] = parentID;

                //名称取得
                row[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()] = categoryChoicesRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkCategoryName()].ToString();

                //選択肢取得
                row[QuestionSettingEntity.GetColumnName_displayTable_Choices()] = categoryChoicesRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_Choices()].ToString();

                //正解の取得
                row[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = GetCorrect(questionDt, i);

                //式2つ目：実験用に付加させていただいているもので不要であれば削除してもらって構いません。
                int markType = int.Parse(categoryChoicesRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkGroupType()].ToString());
                // markType
                bool isDigitalScoringQuestion = (markType & 512) == 512;
                // Score（数値レイアウトエディットエリアの項目） は、手入力/ 読み込んだ答えを採用するの内容を持っていない あるいは、自己採点項目ではない場合、入力を可にする。
                bool experimentalChangeableScoreDisplay = ((markType & 16) == 16 && GetScoringType(questionDt, i, isDigitalScoringQuestion, kamokuIsJikosaitenn) != (long) QuestionSettingEntity.ScoringTypeEnum.pointAddition && GetScoringType(questionDt, i, isDigitalScoringQuestion, kamokuIsJikosaitenn) != (long) QuestionSettingEntity.ScoringTypeEnum.pointDeduction);
                // 得点の取得
                row[QuestionSettingEntity.GetColumnName_displayTable_Score()] = GetScore(questionDt, i, experimentalChangeableScoreDisplay);
                // 減点の取得
                row[QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()] = GetScoreDown(questionDt, i);
                //採点方法取得
                row[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = GetScoringType(questionDt, i, isDigitalScoringQuestion, kamokuIsJikosaitenn);

                //採点者の取得
                row[QuestionSettingEntityWithScorer.GetColumnName_displayTable_Scorer()] =GetScorer( GetQuestionId(questionDt, i), questionScorerDt, scorerDt);

                //カテゴリーの取得
                for (int j = 0; j < questionCategoryDt.Rows.Count; j++)
                {
                    // The inner loop visits every category for every display row, so the work
                    // grows with choices × categories, and each visit runs a Select.
                    DataRow categoryRow = questionCategoryDt.Rows[j];
                    // An unboxing cast, so the category Id column must hold Int64 values. Another
                    // numeric type or DBNull throws InvalidCastException.
                    long qestionCategoryId = (long)categoryRow[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()];
                    string qestionCategoryName = (categoryRow[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString());

                    // The filter is built from numeric text. For example, id 42 and category 7
                    // give "<questionIdCol> = 42 AND <categoryIdCol> = 7", where the column names
                    // come from QuestionSettingEntity.
                    DataRow[] selectDtRows = questionCategoryItemDt.Select(
                            QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONID() + " = " + id.ToString() + " AND "
                            + QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYID() + " = " + qestionCategoryId.ToString()
                            );

                    // With no matching item, the category cell stays DBNull. With several matches,
                    // only the first returned row is used.
                    if (selectDtRows.Length > 0)
                    {
                        // Cells are addressed by category name, which works because the column was
                        // created under that same name above.
                        row[qestionCategoryName] = selectDtRows[0][QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYITEMNAME()].ToString();
                    }
                }

                // The new row enters the table in the Added state.
                displayDt.Rows.Add(row);
            }

            // AcceptChanges turns every row Unchanged, so later edits show as Modified. When
            // questionDt is empty, the rows stay Added.
            if (questionDt.Rows.Count > 0)
                displayDt.AcceptChanges();

            return displayDt;

        }

        //作成する問題設定用のデータ表
        //列　DisplayName_displayTableに結びつけられたものは項目として表示されます。
        //  Id                  IDが格納されている列です。名称等には関連しません。
        //  Choice              選択肢の橋渡しという専用の名前空間も誰が設定したか区別するために分けました。 
        //  CorrectAnswer       正解が入ります
        //  Score               得点が入ります
        //  ScoringType         採点方法
        //  QuestionSettingCategory   設定の分類(NullならRoot)
        public DataTable CreateDisplayDt(DataTable questionDt, DataTable categoryChoicesDt
            , DataTable questionCategoryDt, DataTable questionCategoryItemDt
            , long parentID,string sheetType
            , DataTable questionCategoryItemMaster,bool kamokuIsJikosaitenn
            , SheetInfoEntity sheetInfoEntity)
        {
            // 作成するデータ表
            DataTable displayDt = new DataTable(QuestionSettingEntity.GetTableName_displayTable());
            // Same layout as the first overload but without the Scorer column. This overload also
            // takes sheet information for the default categories and the katakana option.
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_Id(), typeof(System.Int64));//ID
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_Parent(), typeof(System.Int64));//親ID
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_QuestionName());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_Choices());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_Score());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_ScoreDown());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_ScoringType());

            displayDt.CaseSensitive = true;

            for (int i = 0; i < questionCategoryDt.Rows.Count; i++)
            {
                displayDt.Columns.Add(questionCategoryDt.Rows[i][QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString());
            }

            // The rows are built exactly as in the first overload, with positional pairing with
            // questionDt and the same fallbacks, but no scorer lookup.
            for (int i = 0; i < categoryChoicesDt.Rows.Count; i++)
            {
                DataRow categoryChoicesRow = categoryChoicesDt.Rows[i];

                //データ行の作成
                DataRow row = displayDt.NewRow();
                //IDの取得(取得には、問題設定データテーブルが必要)
                long id = GetQuestionId(questionDt, i);
                row[QuestionSettingEntity.GetColumnName_displayTable_Id()] = id;
                row[QuestionSettingEntity.GetColumnName_displayTable_Parent()] = parentID;

                //名称取得
                row[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()] = categoryChoicesRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkCategoryName()].ToString();
                
                //選択肢取得
                row[QuestionSettingEntity.GetColumnName_displayTable_Choices()] = categoryChoicesRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_Choices()].ToString();

                //正解の取得
                row[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = GetCorrect(questionDt, i);

                //式2つ目：実験用に付加させていただいているもので不要であれば削除してもらって構いません。
                int markType = int.Parse(categoryChoicesRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkGroupType()].ToString());
                // markType
                bool isDigitalScoringQuestion = (markType & 512) == 512;
                // Score（数値レイアウトエディットエリアの項目） は、手入力 / 読み込んだ答えを採用するの内容を持っていない あるいは、自己採点項目ではない場合、入力を可にする。
                bool experimentalChangeableScoreDisplay = ((markType & 16) == 16 && GetScoringType(questionDt, i, isDigitalScoringQuestion,kamokuIsJikosaitenn) != (long)QuestionSettingEntity.ScoringTypeEnum.pointAddition && GetScoringType(questionDt, i, isDigitalScoringQuestion,kamokuIsJikosaitenn) != (long)QuestionSettingEntity.ScoringTypeEnum.pointDeduction);
                // 得点の取得
                row[QuestionSettingEntity.GetColumnName_displayTable_Score()] = GetScore(questionDt, i, experimentalChangeableScoreDisplay);
                // 減点の取得
                row[QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()] = GetScoreDown(questionDt, i);
                //採点方法取得
                row[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = GetScoringType(questionDt, i, isDigitalScoringQuestion,kamokuIsJikosaitenn);

                //カテゴリーの取得
                for (int j = 0; j < questionCategoryDt.Rows.Count; j++)
                {
                    DataRow categoryRow = questionCategoryDt.Rows[j];
                    long qestionCategoryId = (long)categoryRow[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()];
                    string qestionCategoryName = (categoryRow[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString());

                    DataRow[] selectDtRows =questionCategoryItemDt.Select(
                            QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONID()+" = "+id.ToString()  +" AND "
                            + QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYID() + " = "+qestionCategoryId.ToString()
                            );

                    if (selectDtRows.Length > 0)
                    {
                        row[qestionCategoryName] = selectDtRows[0][QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYITEMNAME()].ToString();
                    }
                }

                displayDt.Rows.Add(row);
            }

            // AcceptChanges runs only when questionDt has rows. On an empty questionDt the rows
            // stay Added, and the default category values below are written into them.
            if (questionDt.Rows.Count > 0)
                displayDt.AcceptChanges();
            else
            {
                //設問データテーブルが空だった場合、ディフォルト設問カテゴリーが存在するか調べる。

                //ディフォルト設問カテゴリー
                DataSet defaultQuestionCategory = null;

                // defaultQuestionCategory stays null when no file is found in the user or common
                // directory. In that case no defaults are applied.
                getDefaultQuestionCategory(sheetType, ref defaultQuestionCategory);

                if (defaultQuestionCategory != null)
                {
                    //ディフォルト設問カテゴリーが存在した場合
                    setDefaultQuestionCategory(defaultQuestionCategory, displayDt, questionCategoryDt, questionCategoryItemDt, (int)parentID, questionCategoryItemMaster);
                }
            }

            //テンキー設定に応じて出力する内容を選択する(テンキー設定無しの場合は出力しない)

            //該当する帳票の36個表示のNOだけを表示するのかそうじゃないか
            DataRow sheet = sheetInfoEntity.GetSheet(sheetType);
            // Field<long> requires the sheet's ID to be a non-null Int64. GetSheet must return a
            // row for sheetType, otherwise this dereference fails.
            long sheetID = sheet.Field<long>("ID");

            // The sheet ID is narrowed to int for the option lookup, and only the
            // "questionNameType" option is read.
            string[] option = sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.Sheet, (int)sheetID, "questionNameType");
            // An empty option array means no katakana column is added.
            if (option.Length > 0)
            {
                // Only the first option value is compared, as text, against the Katakana enum
                // member's integer value.
                if (option[0] == ((int)QuestionNameConverter.QuestionNameTypeEnum.Katakana).ToString())
                {
                    // カタカナ変換後の設問と表示される列
                    displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_QuestionNameKatakana());

                    // 各設問名に変換を反映
                    foreach (DataRow row in displayDt.Rows)
                    {
                        // Every row is converted, including rows filled from default categories.
                        // When AcceptChanges ran above, these writes leave the rows in the
                        // Modified state.
                        row[QuestionSettingEntity.GetColumnName_displayTable_QuestionNameKatakana()] = QuestionNameConverter.ConvertQuestionNameNumberToKatakana(row[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString());
                    }
                }
            }

            return displayDt;

        }

        //作成する問題設定用のデータ表
        //列　DisplayName_displayTableに結びつけられたものは項目として表示されます。
        //  Id                  IDが格納されている列です。名称等には関連しません。
        //  Choice              選択肢の橋渡しという専用の名前空間も誰が設定したか区別するために分けました。 
        //  CorrectAnswer       正解が入ります
        //  Score               得点が入ります
        //  ScoringType         採点方法
        //  QuestionSettingCategory   設定の分類(NullならRoot)
        public DataTable CreateDisplayDt_Notcommit(DataTable questionDt, DataTable categoryChoicesDt
            , DataTable questionCategoryDt, DataTable questionCategoryItemDt
            , long parentID, string sheetType
            , DataTable questionCategoryItemMaster, bool kamokuIsJikosaitenn
            , SheetInfoEntity sheetInfoEntity)
        {
            // 作成するデータ表
            DataTable displayDt = new DataTable(QuestionSettingEntity.GetTableName_displayTable());
            // Same as the second overload, except that CaseSensitive is not set and Score,
            // ScoreDown and ScoringType are fixed at 1, 0 and 0. Because AcceptChanges is never
            // called, every row is returned in the Added state.
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_Id(), typeof(System.Int64));//ID
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_Parent(), typeof(System.Int64));//親ID
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_QuestionName());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_Choices());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_Score());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_ScoreDown());
            displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_ScoringType());

            for (int i = 0; i < questionCategoryDt.Rows.Count; i++)
            {
                displayDt.Columns.Add(questionCategoryDt.Rows[i][QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString());
            }

            // GetQuestionId, GetCorrect and the category lookups still read questionDt by
            // position, as in the other builders. GetScoringType is also still called, but its
            // result is not written to the row.
            for (int i = 0; i < categoryChoicesDt.Rows.Count; i++)
            {
                DataRow categoryChoicesRow = categoryChoicesDt.Rows[i];

                //データ行の作成
                DataRow row = displayDt.NewRow();
                //IDの取得(取得には、問題設定データテーブルが必要)
                long id = GetQuestionId(questionDt, i);
                row[QuestionSettingEntity.GetColumnName_displayTable_Id()] = id;
                row[QuestionSettingEntity.GetColumnName_displayTable_Parent()] = parentID;

                //名称取得
                row[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()] = categoryChoicesRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkCategoryName()].ToString();

                //選択肢取得
                row[QuestionSettingEntity.GetColumnName_displayTable_Choices()] = categoryChoicesRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_Choices()].ToString();

                //正解の取得
                row[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = GetCorrect(questionDt, i);

                //式2つ目：実験用に付加させていただいているもので不要であれば削除してもらって構いません。
                int markType = int.Parse(categoryChoicesRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkGroupType()].ToString());
                // markType
                bool isDigitalScoringQuestion = (markType & 512) == 512;
                // Score（数値レイアウトエディットエリアの項目） は、手入力 / 読み込んだ答えを採用するの内容を持っていない あるいは、自己採点項目ではない場合、入力を可にする。
                bool experimentalChangeableScoreDisplay = ((markType & 16) == 16 && GetScoringType(questionDt, i, isDigitalScoringQuestion, kamokuIsJikosaitenn) != (long)QuestionSettingEntity.ScoringTypeEnum.pointAddition && GetScoringType(questionDt, i, isDigitalScoringQuestion, kamokuIsJikosaitenn) != (long)QuestionSettingEntity.ScoringTypeEnum.pointDeduction);
                // 得点の取得
                row[QuestionSettingEntity.GetColumnName_displayTable_Score()] = 1;
                // 減点の取得
                row[QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()] = 0;
                //採点方法取得
                row[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = 0;

                //カテゴリーの取得
                for (int j = 0; j < questionCategoryDt.Rows.Count; j++)
                {
                    DataRow categoryRow = questionCategoryDt.Rows[j];
                    long qestionCategoryId = (long)categoryRow[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()];
                    string qestionCategoryName = (categoryRow[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString());

                    DataRow[] selectDtRows = questionCategoryItemDt.Select(
                            QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONID() + " = " + id.ToString() + " AND "
                            + QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYID() + " = " + qestionCategoryId.ToString()
                            );

                    if (selectDtRows.Length > 0)
                    {
                        row[qestionCategoryName] = selectDtRows[0][QuestionSettingEntity.GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYITEMNAME()].ToString();
                    }
                }

                displayDt.Rows.Add(row);
            }

            // The non-empty branch does nothing, so rows are not accepted in either case.
            if (questionDt.Rows.Count > 0)
            {
            }
            else
            {
                //設問データテーブルが空だった場合、ディフォルト設問カテゴリーが存在するか調べる。

                //ディフォルト設問カテゴリー
                DataSet defaultQuestionCategory = null;

                // The default lookup is the same as in the second overload: user directory first,
                // then the common directory.
                getDefaultQuestionCategory(sheetType, ref defaultQuestionCategory);

                if (defaultQuestionCategory != null)
                {
                    //ディフォルト設問カテゴリーが存在した場合
                    setDefaultQuestionCategory(defaultQuestionCategory, displayDt, questionCategoryDt, questionCategoryItemDt, (int)parentID, questionCategoryItemMaster);
                }
            }

            //テンキー設定に応じて出力する内容を選択する(テンキー設定無しの場合は出力しない)

            //該当する帳票の36個表示のNOだけを表示するのかそうじゃないか
            DataRow sheet = sheetInfoEntity.GetSheet(sheetType);
            // As above, the sheet row must exist and carry an Int64 ID.
            long sheetID = sheet.Field<long>("ID");

            string[] option = sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.Sheet, (int)sheetID, "questionNameType");
            if (option.Length > 0)
            {
                if (option[0] == ((int)QuestionNameConverter.QuestionNameTypeEnum.Katakana).ToString())
                {
                    // カタカナ変換後の設問と表示される列
                    displayDt.Columns.Add(QuestionSettingEntity.GetColumnName_displayTable_QuestionNameKatakana());

                    // 各設問名に変換を反映
                    foreach (DataRow row in displayDt.Rows)
                    {
                        // These writes keep the rows in the Added state, because no AcceptChanges
                        // precedes them.
                        row[QuestionSettingEntity.GetColumnName_displayTable_QuestionNameKatakana()] = QuestionNameConverter.ConvertQuestionNameNumberToKatakana(row[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString());
                    }
                }
            }

            return displayDt;

        }

        //ディフォルト設問カテゴリーの取得
        private void getDefaultQuestionCategory(string sheetType, ref DataSet defaultQC)
        {

            //RootSaveDirectoryに格納されたものを対象にする

            //RootSaveDirectoryPath取得
            string configRootSaveDirectoryPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

            //Custom格納位置
            string configUserCustomDir = System.IO.Path.Combine(configRootSaveDirectoryPath, "CustomSetting");
            // The user-specific location is
            // <RootSaveDirectoryPath>/CustomSetting/QuestionCategory. When the config value is
            // empty, Path.Combine yields a path relative to the working directory.
            string configUserQuestionCategorySettingDir = System.IO.Path.Combine(configUserCustomDir, "QuestionCategory");
            //config共通格納位置
            string currentDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The common location is a QuestionCategory folder beside the executing assembly.
            string commonQuestionCategorySettingDir = System.IO.Path.Combine(currentDir, "QuestionCategory");

            // A user file named after sheetType takes precedence, and the common file is read only
            // when the user file is absent.
            if (System.IO.File.Exists(System.IO.Path.Combine(configUserQuestionCategorySettingDir, sheetType + ".xmsl")))
            {

                // A DataSet is created only when a file exists, so the caller's null check tells
                // it whether defaults were found.
                defaultQC = new DataSet();
                ReadXmlWithoutDtd(defaultQC, System.IO.Path.Combine(configUserQuestionCategorySettingDir, sheetType + ".xmsl"));
            }
            else if (System.IO.File.Exists(System.IO.Path.Combine(commonQuestionCategorySettingDir, sheetType + ".xmsl")))
            {
                defaultQC = new DataSet();
                // Same read as above, but from the common directory.
                ReadXmlWithoutDtd(defaultQC, System.IO.Path.Combine(commonQuestionCategorySettingDir, sheetType + ".xmsl"));
            }
        }

        //DTDと外部エンティティを解決せずにXMLを読み込む
        private static void ReadXmlWithoutDtd(DataSet dataSet, string path)
        {
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            // Any DOCTYPE in the file makes XmlReader throw XmlException, and nothing here catches
            // it.
            settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
            // With no resolver, no external resources referenced by the XML are fetched.
            settings.XmlResolver = null;
            // The using block disposes the reader and releases the file even if ReadXml throws.
            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(path, settings))
            {
                // ReadXml builds the DataSet's tables and columns from the XML content, because
                // the DataSet passed in has no schema.
                dataSet.ReadXml(reader);
            }
        }

        //ディフォルト設問カテゴリーの設定
        private void setDefaultQuestionCategory(DataSet defaultQC, DataTable displayDt, DataTable questionCategoryDt, DataTable questionCategoryItemDt, int parentID, DataTable questionCategoryItemMaster)
        {

            // The file must contain tables named QUESTIONCATEGORY and QUESTION. A missing table
            // gives null here, and the loops below then fail.
            DataTable qCDt = defaultQC.Tables["QUESTIONCATEGORY"];
            // This local questionDt is the file's question table, not the caller's questionDt.
            DataTable questionDt = defaultQC.Tables["QUESTION"];

            // Each row holds one category name and one item name. A category repeated across rows
            // is added once, but each of its rows adds another master item.
            foreach (DataRow qCRow in qCDt.Rows)
            {
                string qCName = qCRow["QUESTIONCATEGORYNAME"].ToString();

                string qCItemName = qCRow["QUESTIONCATEGORYITEMNAME"].ToString();

                //カテゴリー
                bool chkExists = false;
                // The existence check is an exact, case-sensitive string comparison on the
                // category name.
                foreach (DataRow chkRow in questionCategoryDt.Rows)
                {
                    if (chkRow[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString() == qCName)
                    {
                        chkExists = true;
                        break;
                    }
                }
                // A new category is appended to questionCategoryDt, so later rows with the same
                // name find it. It also becomes a display column, so the second pass can fill it.
                if (!chkExists)
                {

                    DataRow questionCategoryRow;
                    questionCategoryRow = questionCategoryDt.NewRow();
                    // The new category row gets ID 0 and the caller's parentID.
                    questionCategoryRow[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()] = 0;
                    questionCategoryRow[QuestionSettingEntity.GetColumnName_QuestionCategory_Parent()] = parentID;
                    questionCategoryRow[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()] = qCName;
                    questionCategoryDt.Rows.Add(questionCategoryRow);

                    // Existing display rows have DBNull in the new column until the second pass
                    // writes them.
                    displayDt.Columns.Add(qCName);

                }

                // order counts the master items already listed for this category, including any
                // added earlier in this loop.
                int order = 0;
                // The comparison is exact on QUESTIONCATEGORYNAME, as in the category check above.
                foreach (DataRow chkRow in questionCategoryItemMaster.Rows)
                {
                    if (chkRow["QUESTIONCATEGORYNAME"].ToString() == qCName)
                        order = order + 1;
                }

                DataRow qCItemRow;
                qCItemRow = questionCategoryItemMaster.NewRow();
                // The master ID and the category ID are both set to 0.
                qCItemRow["QUESTIONCATEGORYITEMMASTERID"] = 0;
                qCItemRow["PARENTID"] = parentID;
                qCItemRow["QUESTIONCATEGORYID"] = 0;
                qCItemRow["QUESTIONCATEGORYNAME"] = qCName;
                qCItemRow["QUESTIONCATEGORYITEMNAME"] = qCItemName;
                // The new item goes after the existing ones. For example, with 2 items already
                // under the category, order is 2 and the new item is numbered 3.
                qCItemRow["QUESTIONCATEGORYITEMORDER"] = order + 1;
                questionCategoryItemMaster.Rows.Add(qCItemRow);

            }

            //カテゴリーの項目
            for (int i = 0; i < displayDt.Rows.Count; i++)
            {
                // Display rows are matched by 1-based position, so display row 0 takes
                // QUESTIONNUMBER 1 from the file.
                int qn = i + 1;
                // This loop covers every category in questionCategoryDt, both pre-existing ones
                // and ones added above, and every category has a display column by now.
                foreach (DataRow chkRow in questionCategoryDt.Rows)
                {
                    string qCName = chkRow[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString();
                    foreach (DataRow chkRow2 in questionDt.Rows)
                    {
                        // QUESTIONNUMBER is parsed with int.Parse, so non-numeric text throws
                        // FormatException.
                        if (chkRow2["QUESTIONCATEGORYNAME"].ToString() == qCName && int.Parse(chkRow2["QUESTIONNUMBER"].ToString()) == qn)
                        {
                            // The first matching file row wins, and the break skips any later
                            // duplicates.
                            displayDt.Rows[i][qCName] = chkRow2["QUESTIONCATEGORYITEMNAME"].ToString();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 得点の取得
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="questionDt"></param>
        /// <returns></returns>
        public static string GetScore(DataTable questionDt, int rowIndex, bool isDigitalScoringQuestion)
        {
            // The flag passed here is experimentalChangeableScoreDisplay from the callers. A
            // missing question row yields "0,0" when it is true and "0" otherwise.
            if (questionDt.Rows.Count <= rowIndex)
            {
                return isDigitalScoringQuestion ? "0,0" : "0";
            }

            // A DBNull score becomes an empty string through ToString.
            return questionDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_QUESTIONTABLE_SCORE()].ToString();
        }

        /// <summary>
        /// 減点の取得
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="questionDt"></param>
        /// <returns></returns>
        private string GetScoreDown(DataTable questionDt, int rowIndex)
        {
            // A missing question row yields a reduction of "0".
            if (questionDt.Rows.Count <= rowIndex)
            {
                return "0";
            }
            return questionDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_QUESTIONTABLE_SCOREDOWN()].ToString();
        }

        /// <summary>
        /// 採点方法の取得
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="questionDt"></param>
        /// <returns></returns>
        private long GetScoringType(DataTable questionDt, int rowIndex, bool isMarkScore,bool kamokuIsJikosaitenn)
        {
            // This check runs before the range check, so a mark-score item under a self-scoring
            // subject returns markScore even when questionDt has no row for it.
            if(isMarkScore && kamokuIsJikosaitenn)
            {
                return (long)QuestionSettingEntity.ScoringTypeEnum.markScore;
            }

            if (questionDt.Rows.Count <= rowIndex)
            {
                // -1 marks a missing question row, and callers write it into the ScoringType
                // column as is.
                return -1;
            }

            // An unboxing cast, so the stored value must be Int64. DBNull or another numeric type
            // throws InvalidCastException.
            return (long)questionDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_QUESTIONTABLE_SCORINGTYPE()];
        }

        /// <summary>
        /// 問題確認項目IDの取得
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="questionDt"></param>
        /// <returns></returns>
        private long GetQuestionId(DataTable questionDt, int rowIndex)
        {
            // A missing question row yields ID 0. That ID then drives the category item Select and
            // the scorer lookup.
            if (questionDt.Rows.Count <= rowIndex)
            {
                return 0;
            }

            return (long)questionDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_QUESTIONTABLE_QUESTIONID()];
        }

        /// <summary>
        /// 正解の取得
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="questionDt"></param>
        /// <returns></returns>
        private string GetCorrect(DataTable questionDt, int rowIndex)
        {
            // A missing question row yields an empty correct answer.
            if (questionDt.Rows.Count <= rowIndex)
            {
                return "";
            }

            return questionDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_QUESTIONTABLE_CORRECT()].ToString();
        }

        /// <summary>
        /// 採点者の取得
        /// </summary>
        /// <param name="questionID"></param>
        /// <param name="questionScorerDt"></param>
        /// <returns></returns>
        private string GetScorer(long questionID,DataTable questionScorerDt,DataTable scorerDt)
        {
            // If either table is null, the scorer name is "".
            if(scorerDt != null && questionScorerDt != null)
            {
                DataRow selectedQuestionScorerRow = null;
                // The loop does not stop at the first match, so the last questionScorerDt row with
                // this question ID is the one used.
                for (int i = 0; i < questionScorerDt.Rows.Count; i++)
                {
                    // Convert.ToInt64 accepts any numeric storage type, but throws on DBNull.
                    if (Convert.ToInt64(questionScorerDt.Rows[i][QuestionSettingEntityWithScorer.GetColumnName_QUESTIONSCORERTABLE_QUESTIONID()]) == questionID)
                    {
                        selectedQuestionScorerRow = questionScorerDt.Rows[i];
                    }
                }

                // No scorer row for the question gives an empty name.
                if (selectedQuestionScorerRow == null)
                    return "";

                var scoreID = selectedQuestionScorerRow[QuestionSettingEntityWithScorer.GetColumnName_QUESTIONSCORERTABLE_SCORERID()];

                // DBNull renders as "", so a null scorer ID also gives an empty name.
                if (scoreID != null && scoreID.ToString().Length > 0)
                {
                    // scoreID is parsed again on every row of scorerDt, and Field<long> throws if
                    // DATAFOLDERUSERID is DBNull.
                    var searchArray = scorerDt.AsEnumerable().Select(row=>new {row, SCORERID=row.Field<long>("DATAFOLDERUSERID") }).Where(c => c.SCORERID == long.Parse(scoreID.ToString())).Select(c => c.row).ToArray();
                    if (searchArray.Length > 0)
                    {
                        // The first matching scorer supplies the name from the 採点者名 column.
                        return searchArray[0]["採点者名"].ToString();
                    }
                }
            }

            return "";
        }
    }
}
