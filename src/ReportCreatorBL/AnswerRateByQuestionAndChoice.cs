/*
 * Builds a per-question answer distribution table for one test: a header row, then three rows per
 * question holding the most frequent answers, their counts and their percentages. Each public
 * method loads the question settings, the errata (scoring result) table and the mark table through
 * ResultDataFactory_All. The two filtered variants first narrow both tables to matching examinees.
 * Each then calls addValueDr once per question DataSet. addValueDr gets the displayed key from
 * getCorrectAnswer and the tallies from getMarkValueCountDt. The errata and mark tables are joined
 * row by row through their displayDt_Id column, so both must describe the same examinees. If any
 * input is missing, only the header row comes back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Definition;
using Definition.QuestionSetting;
using QuestionSetting = Definition.QuestionSetting;

namespace ReportCreatorBL
{
    //2021/08/03 クラス作成 分類別正答率帳票作成用IFから引っ張ってきた
    internal class AnswerRateByQuestionAndChoice
    {
        /// <summary>
        /// Column names of the output table. createNewDt adds them in this order without a type, so
        /// every cell is stored as text, including counts and percentages.
        /// </summary>
        const string columnName_QuestionNumber = "マーク欄番号";
        const string columnName_ScoringType = "採点種別";
        const string columnName_CorrectAnswer = "正解";
        /// <summary>
        /// addValueDr addresses these columns as i.ToString() for i from 1 to 10, so their names
        /// must stay the plain digits "1" to "10". They hold the ten most frequent answers, ranked
        /// by count.
        /// </summary>
        const string columnName_Choice1 = "1";
        const string columnName_Choice2 = "2";
        const string columnName_Choice3 = "3";
        const string columnName_Choice4 = "4";
        const string columnName_Choice5 = "5";
        const string columnName_Choice6 = "6";
        const string columnName_Choice7 = "7";
        const string columnName_Choice8 = "8";
        const string columnName_Choice9 = "9";
        const string columnName_Choice10 = "10";
        /// <summary>
        /// These receive NomarkCounter's count and the error-bucket tally. For questionnaire types
        /// and PluralMarkMatchPartial they receive "-".
        /// </summary>
        const string columnName_Nomark = "ノーマーク";
        const string columnName_Error = "エラー";
        /// <summary>
        /// Written as "tf" + i in step with the choice columns. Each holds the correct flag
        /// recorded for the answer in the choice column with the same number.
        /// </summary>
        const string columnName_IsCorrect1 = "tf1";
        const string columnName_IsCorrect2 = "tf2";
        const string columnName_IsCorrect3 = "tf3";
        const string columnName_IsCorrect4 = "tf4";
        const string columnName_IsCorrect5 = "tf5";
        const string columnName_IsCorrect6 = "tf6";
        const string columnName_IsCorrect7 = "tf7";
        const string columnName_IsCorrect8 = "tf8";
        const string columnName_IsCorrect9 = "tf9";
        const string columnName_IsCorrect10 = "tf10";

        /// <summary>
        ///     指定されたテストのデータテーブルを作成します。
        /// </summary>
        public DataTable GetAnswerRateByQuestionAndChoice_Test(long testID, ResultDataFactory_All resultDataFactory_All)
        {
            // Whole-test variant: the errata and mark tables are used unfiltered, so every
            // examinee row with data is tallied.
            DataTable returnDt = createNewDt();

            // The first row repeats the column names as values, so headers arrive inside the data.
            // Every early return below still includes this row.
            addTitleDr(ref returnDt);//タイトル行作成

            QuestionSetting.QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID, resultDataFactory_All.GetQuestionSettingEntityList(testID));
            // A missing question setting, errata table or mark table returns the table with only
            // the header row instead of throwing.
            if (qEntity == null) return returnDt;

            DataTable errataDt = resultDataFactory_All.GetTestErrataDataTable(testID);//テストの正誤情報取得
            if (errataDt == null) return returnDt;

            DataTable markValueDt = resultDataFactory_All.GetTestMarkValueDataTable(testID);//テストのマーク内容情報
            if (markValueDt == null) return returnDt;

            // One DataSet per displayed question. Each becomes a block of three rows, in list
            // order.
            List<DataSet> questionDs_List = new QuestionSetting.QuestionSettingDsListGetter().GetQuestionSettingDsList(qEntity.DisplayQuestionSettingDt, qEntity.GetQuestionCategoryNameList());

            string questionNameDescription = resultDataFactory_All.dataunitEntity.GetOptionValue(testID, "questionNameType");//大問表示タイプ

            bool isBigQuestion = false;

            SheetInfoEntity sheetInfoEntity = resultDataFactory_All.GetSheetInfoEntity(testID);
            string sheetNum = resultDataFactory_All.dataunitEntity.getSheetNum(testID);
            DataRow sheetDr = sheetInfoEntity.GetSheet(sheetNum);
            // isBigQuestion becomes true when the sheet's question-table attribute has any
            // bigQuestion option value. The sheet ID, stored as long, is narrowed to int for the
            // lookup.
            string[] markSheetBigQuestionExists = sheetInfoEntity.GetOptionValueOrderByOptionValueID(Definition.Enums.Attribute.QUESTIONTABLE, (int)sheetDr.Field<long>("ID"), "bigQuestion");
            if (markSheetBigQuestionExists.Length > 0) isBigQuestion = true;

            for (int i = 0; i < questionDs_List.Count; i++)
            {
                addValueDr(questionDs_List[i], qEntity, errataDt, markValueDt, testID, resultDataFactory_All, ref returnDt, questionNameDescription, isBigQuestion);
            }

            return returnDt;
        }

        /// <summary>
        ///     指定されたプロパティの値でフィルターした、指定されたテストのデータテーブルを作成します。
        /// </summary>
        public DataTable GetAnswerRateByQuestionAndChoice_TestxProperty(long testID, ResultDataFactory_All resultDataFactory_All, string propertyName, string propertyValue)
        {
            // Same pipeline as the whole-test variant, except both source tables are first cut
            // down to examinees whose property column equals propertyValue.
            DataTable returnDt = createNewDt();

            addTitleDr(ref returnDt);//タイトル行作成

            QuestionSetting.QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID, resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qEntity == null) return returnDt;

            DataTable errataDt = resultDataFactory_All.GetTestErrataDataTable(testID);//テストの正誤情報取得
            if (errataDt == null) return returnDt;

            DataTable markValueDt = resultDataFactory_All.GetTestMarkValueDataTable(testID);//テストのマーク内容情報
            if (markValueDt == null) return returnDt;

            //フィルター処理用
            string propertyColumnName = ExamineeDtCreator.GetPropertyColumnName(propertyName);
            // Builds a DataView RowFilter of the form [column] = 'value'. A null propertyValue
            // escapes to null, which concatenates as empty text, giving [column] = ''.
            string rowFilter = "[" + propertyColumnName + "] = '" + escapeRowFilterValue(propertyValue) + "'";

            // Clone copies only the schema and ImportRow copies each matching row. The filtered
            // tables therefore keep the column names that getMarkValueCountDt and NomarkCounter
            // read.
            DataTable errataDt_filtered = errataDt.Clone();
            using (DataView dv_Errata = new DataView(errataDt, rowFilter, null, DataViewRowState.CurrentRows))
            {
                foreach (DataRowView dataRowView in dv_Errata) errataDt_filtered.ImportRow(dataRowView.Row);
            }
            // The mark table is filtered with the same expression, so it must also contain the
            // property column. Keeping both tables on the same examinee set keeps the displayDt_Id
            // matching consistent.
            DataTable markValueDt_filtered = markValueDt.Clone();
            using (DataView dv = new DataView(markValueDt, rowFilter, null, DataViewRowState.CurrentRows))
            {
                foreach (DataRowView dataRowView in dv) markValueDt_filtered.ImportRow(dataRowView.Row);
            }

            List<DataSet> questionDs_List = new QuestionSetting.QuestionSettingDsListGetter().GetQuestionSettingDsList(qEntity.DisplayQuestionSettingDt, qEntity.GetQuestionCategoryNameList());

            string questionNameDescription = resultDataFactory_All.dataunitEntity.GetOptionValue(testID, "questionNameType");//大問表示タイプ

            bool isBigQuestion = false;

            SheetInfoEntity sheetInfoEntity = resultDataFactory_All.GetSheetInfoEntity(testID);
            string sheetNum = resultDataFactory_All.dataunitEntity.getSheetNum(testID);
            DataRow sheetDr = sheetInfoEntity.GetSheet(sheetNum);
            string[] markSheetBigQuestionExists = sheetInfoEntity.GetOptionValueOrderByOptionValueID(Definition.Enums.Attribute.QUESTIONTABLE, (int)sheetDr.Field<long>("ID"), "bigQuestion");
            if (markSheetBigQuestionExists.Length > 0) isBigQuestion = true;



            for (int i = 0; i < questionDs_List.Count; i++)
            {
                addValueDr(questionDs_List[i], qEntity, errataDt_filtered, markValueDt_filtered, testID, resultDataFactory_All, ref returnDt, questionNameDescription, isBigQuestion);
            }
            
            return returnDt;
        }

        /// <summary>
        ///     年度とクラスの組み合わせでフィルターした、指定されたテストのデータテーブルを作成します。
        /// </summary>
        public DataTable GetAnswerRateByQuestionAndChoice_TestxYearClass(long testID, ResultDataFactory_All resultDataFactory_All, string YearValue, string ClassValue, List<string> pNameList)
        {
            // Year-and-class variant: the same as the property variant, except two property
            // columns must match at once.
            DataTable returnDt = createNewDt();

            addTitleDr(ref returnDt);//タイトル行作成

            QuestionSetting.QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID, resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qEntity == null) return returnDt;

            DataTable errataDt = resultDataFactory_All.GetTestErrataDataTable(testID);//テストの正誤情報取得
            if (errataDt == null) return returnDt;

            DataTable markValueDt = resultDataFactory_All.GetTestMarkValueDataTable(testID);//テストのマーク内容情報
            if (markValueDt == null) return returnDt;

            //フィルター処理用
            string propertyColumnName1 = ExamineeDtCreator.GetPropertyColumnName(pNameList[0]);
            // pNameList needs at least two entries: index 0 is matched against YearValue and index
            // 1 against ClassValue.
            string propertyColumnName2 = ExamineeDtCreator.GetPropertyColumnName(pNameList[1]);
            // The two conditions are joined with AND, e.g. [yearColumn] = '3' AND [classColumn] =
            // 'B', with the single quotes in each value doubled.
            string rowFilter = "[" + propertyColumnName1 + "] = '" + escapeRowFilterValue(YearValue) + "' AND " + "[" + propertyColumnName2 + "] = '" + escapeRowFilterValue(ClassValue) + "'";

            DataTable errataDt_filtered = errataDt.Clone();
            using (DataView dv_Errata = new DataView(errataDt, rowFilter, null, DataViewRowState.CurrentRows))
            {
                foreach (DataRowView dataRowView in dv_Errata) errataDt_filtered.ImportRow(dataRowView.Row);
            }
            DataTable markValueDt_filtered = markValueDt.Clone();
            using (DataView dv = new DataView(markValueDt, rowFilter, null, DataViewRowState.CurrentRows))
            {
                foreach (DataRowView dataRowView in dv) markValueDt_filtered.ImportRow(dataRowView.Row);
            }

            List<DataSet> questionDs_List = new QuestionSetting.QuestionSettingDsListGetter().GetQuestionSettingDsList(qEntity.DisplayQuestionSettingDt, qEntity.GetQuestionCategoryNameList());

            string questionNameDescription = resultDataFactory_All.dataunitEntity.GetOptionValue(testID, "questionNameType");//大問表示タイプ

            bool isBigQuestion = false;

            SheetInfoEntity sheetInfoEntity = resultDataFactory_All.GetSheetInfoEntity(testID);
            string sheetNum = resultDataFactory_All.dataunitEntity.getSheetNum(testID);
            DataRow sheetDr = sheetInfoEntity.GetSheet(sheetNum);
            string[] markSheetBigQuestionExists = sheetInfoEntity.GetOptionValueOrderByOptionValueID(Definition.Enums.Attribute.QUESTIONTABLE, (int)sheetDr.Field<long>("ID"), "bigQuestion");
            if (markSheetBigQuestionExists.Length > 0) isBigQuestion = true;


            // Each question appends its three rows in turn, so row order in the result follows
            // questionDs_List.
            for (int i = 0; i < questionDs_List.Count; i++)
            {
                addValueDr(questionDs_List[i], qEntity, errataDt_filtered, markValueDt_filtered, testID, resultDataFactory_All, ref returnDt, questionNameDescription, isBigQuestion);
            }

            return returnDt;
        }


        #region プライベート
        //フィルター値のエスケープ
        private static string escapeRowFilterValue(string value)
        {
            // Doubles every single quote so the value stays inside its quoted RowFilter literal,
            // e.g. ab'c becomes ab''c. Null is passed through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        //列作成
        private DataTable createNewDt()
        {
            // Columns added by name alone default to string, so later assignments of ints, bools
            // or decimals are stored as their text.
            DataTable returnDt = new System.Data.DataTable();

            returnDt.Columns.Add(columnName_QuestionNumber);
            returnDt.Columns.Add(columnName_ScoringType);
            returnDt.Columns.Add(columnName_CorrectAnswer);
            returnDt.Columns.Add(columnName_Choice1);
            returnDt.Columns.Add(columnName_Choice2);
            returnDt.Columns.Add(columnName_Choice3);
            returnDt.Columns.Add(columnName_Choice4);
            returnDt.Columns.Add(columnName_Choice5);
            returnDt.Columns.Add(columnName_Choice6);
            returnDt.Columns.Add(columnName_Choice7);
            returnDt.Columns.Add(columnName_Choice8);
            returnDt.Columns.Add(columnName_Choice9);
            returnDt.Columns.Add(columnName_Choice10);
            returnDt.Columns.Add(columnName_Nomark);
            returnDt.Columns.Add(columnName_Error);
            returnDt.Columns.Add(columnName_IsCorrect1);
            returnDt.Columns.Add(columnName_IsCorrect2);
            returnDt.Columns.Add(columnName_IsCorrect3);
            returnDt.Columns.Add(columnName_IsCorrect4);
            returnDt.Columns.Add(columnName_IsCorrect5);
            returnDt.Columns.Add(columnName_IsCorrect6);
            returnDt.Columns.Add(columnName_IsCorrect7);
            returnDt.Columns.Add(columnName_IsCorrect8);
            returnDt.Columns.Add(columnName_IsCorrect9);
            returnDt.Columns.Add(columnName_IsCorrect10);

            return returnDt;
        }

        //タイトル行作成
        private void addTitleDr(ref DataTable returnDt)
        {
            DataRow dr = returnDt.NewRow();
            // Each cell gets its own column's name, which produces the header row.
            foreach (DataColumn column in returnDt.Columns) dr[column] = column.ColumnName;
            returnDt.Rows.Add(dr);
        }

        //正解取得
        private string getCorrectAnswer(DataSet questionDs)
        {
            //採点種別
            QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoringType = QuestionSettingDsListGetter.GetScoringTypeEnum(questionDs);

            //正解
            DataTable correctAnswerDt = QuestionSettingDsListGetter.GetCorrectAnswerDt(questionDs);

            // Turns the question's correct-answer table into the text shown in the 正解 column and
            // passed to ScoringTypeName. Which cells are read depends on the scoring type. A type
            // not listed throws ArgumentOutOfRangeException.
            switch (scoringType)
            {
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    // Single-answer types read only the correctAnswer0 cell of the first row, so
                    // the table must have at least one row.
                    return correctAnswerDt.Rows[0]["correctAnswer0"].ToString();

                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                    // These scoring types show a fixed label instead of a key read from
                    // correctAnswerDt.
                    return "全員正解";

                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
                    return "解答者全員正解";

                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
                    return "空欄正解";

                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                    string correctAnswer1 = "";
                    // Concatenates every column of the first row with no separator, e.g. cells
                    // "1", "3" and "" give "13".
                    for (int i = 0; i < correctAnswerDt.Columns.Count; i++)
                    {
                        correctAnswer1 += correctAnswerDt.Rows[0][i].ToString();
                    }
                    return correctAnswer1;

                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                    string correctAnswer2 = "";
                    // Walks the rows instead. Comma and pipe delimiters are stripped from each
                    // correctAnswer0 before it is appended, so each row adds only its marks.
                    for (int i = 0; i < correctAnswerDt.Rows.Count; i++)
                    {
                        correctAnswer2 += correctAnswerDt.Rows[i]["correctAnswer0"].ToString().Replace(QuestionSettingEntity.GetDelimiter_Comma(), "").Replace(QuestionSettingEntity.GetDelimiter_Pipe(), "");
                    }
                    return correctAnswer2;

                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                    string correctAnswer3 = "";
                    for (int i = 0; i < correctAnswerDt.Rows.Count; i++)
                    {
                        string value = correctAnswerDt.Rows[i]["correctAnswer0"].ToString().Replace(QuestionSettingEntity.GetDelimiter_Comma(), "").Replace(QuestionSettingEntity.GetDelimiter_Pipe(), "");
                        // A row that is empty after stripping is replaced with ReportItemCreator's
                        // all-correct string, so that position still shows something.
                        if (value == "") value = ReportItemCreator.AllCorrectAnswerString();

                        correctAnswer3 += value;
                    }

                    return correctAnswer3;

                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                    string correctAnswer4 = "";
                    // Joins the first row's columns with the comma delimiter, after removing their
                    // own delimiters. The separator goes only between items, and only once text
                    // exists, so an empty first item means no separator before the second.
                    for (int i = 0; i < correctAnswerDt.Columns.Count; i++)
                    {
                        if (correctAnswer4.Length > 0) correctAnswer4 += QuestionSettingEntity.GetDelimiter_Comma();

                        correctAnswer4 += correctAnswerDt.Rows[0][i].ToString().Replace(QuestionSettingEntity.GetDelimiter_Comma(), "").Replace(QuestionSettingEntity.GetDelimiter_Pipe(), "");
                    }
                    return correctAnswer4;

                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:
                    string correctAnswer5 = "";
                    // Outer loop over columns, inner loop over rows. Each column's row values are
                    // concatenated, and columns are separated by the comma delimiter. Cells 1 and
                    // 3 in row 0 and 2 and 4 in row 1 give 12, the delimiter, then 34.
                    for (int i = 0; i < correctAnswerDt.Columns.Count; i++)
                    {
                        if (correctAnswer5.Length > 0) correctAnswer5 += QuestionSettingEntity.GetDelimiter_Comma();

                        for (int j = 0; j < correctAnswerDt.Rows.Count; j++)
                        {
                            correctAnswer5 += correctAnswerDt.Rows[j][i].ToString().Replace(QuestionSettingEntity.GetDelimiter_Comma(), "").Replace(QuestionSettingEntity.GetDelimiter_Pipe(), "");
                        }
                    }
                    return correctAnswer5;

                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                    string correctAnswer16 = correctAnswerDt.Rows[0][0].ToString();
                    // An empty first cell is shown as "-".
                    if (correctAnswer16 == "") correctAnswer16 = "-";

                    return correctAnswer16;

                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse:
                    return "-";

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        //選択肢のあるもののマークパタンと人数取得
        private DataTable getMarkValueCountDt(DataTable errataDt, List<string> questionNamelist, DataTable markValueDt, QuestionSettingEntity.ScoringTypeEnum scoringTypeEnum)
        {
            // Builds the answer tally: one row per distinct answer text, with how many examinees
            // gave it and whether it was scored correct.
            DataTable returnDt = new DataTable();
            returnDt.Columns.Add("answer");
            returnDt.Columns.Add("count", typeof(int));
            returnDt.Columns.Add("correct", typeof(bool));

            // Row 0 is always the error bucket. Multiple-mark or no-mark answers are counted here
            // instead of under their own text, and addValueDr reads this count from Rows[0].
            DataRow newRow = returnDt.NewRow();
            newRow["answer"] = "error";
            newRow["count"] = 0;
            newRow["correct"] = false;
            returnDt.Rows.Add(newRow);

            foreach (DataRow errataDr in errataDt.Rows)
            {
                // Only errata rows whose ExistsExamineeData cell parses as true are tallied.
                // bool.Parse throws if that cell is not True or False text.
                if (!bool.Parse(errataDr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString())) continue;

                // isCorrect starts true; the questionnaire not-use branch keeps that unless its
                // answer differs from "A". existsDt marks an unparseable result in the
                // multi-column branches.
                bool isCorrect = true;
                bool existsDt = false;

                // displayDt_Id links this errata row to the examinee's row in markValueDt. Each
                // branch scans markValueDt linearly for it, so the cost grows with errata rows
                // times mark rows.
                long displayDt_Id = long.Parse(errataDr[NamelistEntity.GetColumnName_displayDt_Id()].ToString());

                string answer = "";
                bool isSoGokei = false;//複数解答

                switch (scoringTypeEnum)
                {
                    case QuestionSettingEntity.ScoringTypeEnum.normal:
                    case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                        // A result cell that is not bool text, e.g. blank, skips this examinee
                        // entirely for this question.
                        if (!bool.TryParse(errataDr[questionNamelist[0]].ToString(), out isCorrect)) continue;//採点が不定ならスルー

                        // If no mark row has the same displayDt_Id, answer stays empty, and the
                        // length check at the end drops this examinee.
                        foreach (DataRow dr in markValueDt.Rows)
                        {
                            if (long.Parse(dr[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == displayDt_Id)
                            {
                                answer = dr[questionNamelist[0]].ToString();
                                // A pipe means several marks were read. The examinee is then
                                // routed to the error bucket, and the pipes are removed from the
                                // text.
                                if (answer.Contains("|"))
                                {
                                    isSoGokei = true;
                                }
                                answer = answer.Replace("|", "");//複数マーク削除
                                break;
                            }
                        }
                        break;
                    case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                    case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                    case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord:
                    case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:

                        // Questionnaire types also accept "Neither". TryParse then leaves
                        // isCorrect false, so such answers are recorded as not correct.
                        if (!bool.TryParse(errataDr[questionNamelist[0]].ToString(), out isCorrect) && errataDr[questionNamelist[0]].ToString() != "Neither")
                        { continue; }//採点が不定ならスルー

                        foreach (DataRow dr in markValueDt.Rows)
                        {
                            if (long.Parse(dr[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == displayDt_Id)
                            {
                                answer = dr[questionNamelist[0]].ToString();
                                if (!String.IsNullOrEmpty(answer))
                                { if (answer.Contains("[")) { answer = answer.Substring(0, answer.IndexOf('[')); } }
                                break;
                            }
                        }
                        break;


                    case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                        // Every question column must parse as a bool. The loop stops at the first
                        // false, leaving isCorrect false. Any unparseable cell sets existsDt, and
                        // the examinee is skipped.
                        foreach (string categoryName in questionNamelist)
                        {
                            if (bool.TryParse(errataDr[categoryName].ToString(), out isCorrect))
                            {
                                if (!isCorrect) break;//採点に誤りがあるならスルー
                            }
                            else
                            {
                                existsDt = true;
                                break;//採点が不定ならスルー
                            }
                        }

                        if (existsDt) continue;//採点が不定ならスルー

                        foreach (DataRow dr in markValueDt.Rows)
                        {
                            if (long.Parse(dr[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == displayDt_Id)
                            {
                                // Answers from all columns are concatenated in column order, each
                                // cut at its first '['.
                                for (int i = 0; i < questionNamelist.Count; i++)
                                {
                                    string temp = dr[questionNamelist[i]].ToString();

                                    if (!String.IsNullOrEmpty(temp))
                                    { if (temp.Contains("[")) { temp = temp.Substring(0, temp.IndexOf('[')); } }

                                    answer += temp;
                                }
                                break;
                            }
                        }

                        if (!isCorrect)
                        {
                            //無解答のみなら無解答へ変更
                            if (string.IsNullOrEmpty(answer.Replace(ReportItemCreator.NoMarkString(), "")))
                            {
                                answer = "";
                            }

                            if (answer.Contains(ReportItemCreator.MultiMarkString()))
                            {
                                isSoGokei = true;
                            }

                            if (answer.Contains(ReportItemCreator.NoMarkString()))
                            {
                                isSoGokei = true;
                            }
                        }
                        break;
                    case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                    case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                    case QuestionSettingEntity.ScoringTypeEnum.Skip:
                        // These types read only the first column. Pipes are removed, but unlike
                        // the normal branch, a multiple mark is not sent to the error bucket.
                        if (!bool.TryParse(errataDr[questionNamelist[0]].ToString(), out isCorrect)) continue;//採点が不定ならスルー

                        foreach (DataRow dr in markValueDt.Rows)
                        {
                            if (long.Parse(dr[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == displayDt_Id)
                            {
                                answer = dr[questionNamelist[0]].ToString();

                                answer = answer.Replace("|", "");//複数マーク削除
                                break;
                            }
                        }
                        break;
                    case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                    case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:
                    case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                    case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
                    case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
                        foreach (string categoryName in questionNamelist)
                        {
                            if (bool.TryParse(errataDr[categoryName].ToString(), out isCorrect))
                            {
                                if (!isCorrect) break;//採点に誤りがあるならスルー
                            }
                            else
                            {
                                existsDt = true;
                                break;//採点が不定ならスルー
                            }
                        }

                        if (existsDt) continue;//採点が不定ならスルー

                        foreach (DataRow dr in markValueDt.Rows)
                        {
                            if (long.Parse(dr[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == displayDt_Id)
                            {
                                for (int i = 0; i < questionNamelist.Count; i++)
                                {
                                    string temp = dr[questionNamelist[i]].ToString();

                                    // In each column, a multiple mark becomes ReportItemCreator's
                                    // multi-mark string and an empty cell becomes its no-mark
                                    // string, so every column adds a piece to the combined answer.
                                    if (temp.Contains("|"))
                                    {
                                        temp = ReportItemCreator.MultiMarkString();
                                    }
                                    if (string.IsNullOrEmpty(temp)) temp = ReportItemCreator.NoMarkString();

                                    answer += temp;
                                }
                                break;
                            }
                        }

                        // Same rule as the partial-match branch: incorrect answers made only of
                        // no-marks are dropped. Incorrect answers containing a multi-mark or
                        // no-mark piece are counted as errors.
                        if (!isCorrect)
                        {
                            //無解答のみなら無解答へ変更
                            if (string.IsNullOrEmpty(answer.Replace(ReportItemCreator.NoMarkString(), "")))
                            {
                                answer = "";
                            }

                            if (answer.Contains(ReportItemCreator.MultiMarkString()))
                            {
                                isSoGokei = true;
                            }

                            if (answer.Contains(ReportItemCreator.NoMarkString()))
                            {
                                isSoGokei = true;
                            }
                        }
                        break;
                    case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse:
                        foreach (DataRow dr in markValueDt.Rows)
                        {
                            if (long.Parse(dr[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == displayDt_Id)
                            {
                                answer = dr[questionNamelist[0]].ToString();
                                // No result column is read for this type. Any answer other than
                                // "A" is recorded as not correct.
                                if (answer != "A") { isCorrect = false; }
                                break;
                            }
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // Empty answers are never tallied, so they reach neither an answer row nor the
                // error bucket.
                if (answer.Length > 0)
                {
                    DataRow tempDr = null;
                    // Flagged answers raise the error row. Others join the row whose answer text
                    // matches exactly, or start a new one.
                    if (isSoGokei)
                    {
                        tempDr = newRow;
                    }
                    else
                    {
                        foreach (DataRow dr in returnDt.Rows)
                        {
                            if (dr["answer"].ToString() == answer)
                            {
                                tempDr = dr;
                                break;
                            }
                        }
                    }

                    if (tempDr == null)
                    {
                        tempDr = returnDt.NewRow();
                        tempDr["answer"] = answer;
                        tempDr["count"] = 0;
                        // The correct flag is fixed by the first examinee giving this answer;
                        // later ones only raise the count. E.g. normal-type answers "3", "3" and
                        // "2|4" give an error count of 1 and a count of 2 for "3".
                        tempDr["correct"] = isCorrect;
                        returnDt.Rows.Add(tempDr);
                    }

                    tempDr["count"] = int.Parse(tempDr["count"].ToString()) + 1;
                }
            }

            return returnDt;
        }

        //値を設定した行追加
        private void addValueDr(DataSet questionDs, QuestionSetting.QuestionSettingEntity qEntity, DataTable errataDt, DataTable markValueDt, long testID, ResultDataFactory_All resultDataFactory_All, ref DataTable returnDt, string questionNameTypeOptionName, bool isBigQuestion)
        {
            // Appends the question's three rows before filling them. Row one gets the question
            // label, scoring type name, answers and tf flags. Row two gets counts, and row three
            // gets percentages of the denominator non.
            DataRow dr1 = returnDt.NewRow();
            returnDt.Rows.Add(dr1);//人数行追加
            DataRow dr2 = returnDt.NewRow();
            returnDt.Rows.Add(dr2);//比率行追加
            DataRow dr3 = returnDt.NewRow();
            returnDt.Rows.Add(dr3);//マーク率行追加

            //マーク欄番号
            dr1[columnName_QuestionNumber] = QuestionDisplayNumberCreator.GetDisplayName(QuestionSettingDsListGetter.GetQuestionNameDt(questionDs));//マーク欄番号
            dr2[columnName_QuestionNumber] = "";
            dr3[columnName_QuestionNumber] = "";

            //正解
            string correctString = getCorrectAnswer(questionDs);

            //採点種別
            QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoreTypeEnum = QuestionSettingDsListGetter.GetScoringTypeEnum(questionDs);
            
            // The scoring type name receives the correct-answer string, so getCorrectAnswer must
            // run before this line.
            dr1[columnName_ScoringType] = ScoringTypeName.GetScoringTypeNameForReportItem2(scoreTypeEnum, correctString);

            dr2[columnName_ScoringType] = "人数";
            dr3[columnName_ScoringType] = "比率";

            
            List<string> questionNamelist = QuestionSettingDsListGetter.GetQuestionNamelist(questionDs);

            // The no-mark count comes from NomarkCounter, using the first entry of the test's
            // question setting list. It also seeds the denominator non.
            int noMarkCount = NomarkCounter.GetNomarkAnswerCount(markValueDt, questionNamelist, scoreTypeEnum, resultDataFactory_All.GetQuestionSettingEntityList(testID)[0]);

            int non = noMarkCount;
            int correctCount = 0;

            //選択肢毎の結果出力
            DataTable dt = getMarkValueCountDt(errataDt, questionNamelist, markValueDt, scoreTypeEnum);


            // Leaves out the error row and sorts by count descending, so choice column 1 gets the
            // most frequent answer.
            using (DataView dv = new DataView(dt, "[answer] <> 'error'", "[count] DESC", DataViewRowState.CurrentRows))
            {
                for (int i = 1; i <= dv.Count; i++)
                {
                    string answer = dv[i - 1]["answer"].ToString();
                    int count = int.Parse(dv[i - 1]["count"].ToString());
                    bool isCorrect = bool.Parse(dv[i - 1]["correct"].ToString());

                    // Only the ten most frequent answers get a column, but every answer, shown or
                    // not, still adds to correctCount and to non.
                    if (i < 11)
                    {
                        dr1[i.ToString()] = answer;
                        dr2[i.ToString()] = count;
                        dr1["tf" + i.ToString()] = isCorrect;
                    }

                    if (isCorrect) correctCount += count;

                    non += count;
                }
            }

            int errorCount = int.Parse(dt.Rows[0]["count"].ToString());
            // The denominator is the no-mark count plus all tallied answers plus the error bucket.
            // E.g. 2 no-marks, a correct "3" ×5, "1" ×2 and 1 error give non 10, a correct rate of
            // 50, no-mark 20 and error 10.
            non += errorCount;

            dr1[columnName_CorrectAnswer] = correctString;
            dr2[columnName_CorrectAnswer] = correctCount;
            dr3[columnName_CorrectAnswer] = 0;
            // Percentages are computed in decimal and stay 0 when the numerator or denominator is
            // zero, which avoids dividing by zero.
            if (non > 0 && correctCount > 0) dr3[columnName_CorrectAnswer] = (decimal)correctCount / (decimal)non * 100;


            // Questionnaire types and PluralMarkMatchPartial show "-" for no-mark and error,
            // although those counts already entered non.
            switch (scoreTypeEnum)
            {
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse:
                    dr2[columnName_Nomark] = "-";
                    dr3[columnName_Nomark] = "-";
                    dr2[columnName_Error] = "-";
                    dr3[columnName_Error] = "-";
                    break;
                default:
                    dr2[columnName_Nomark] = noMarkCount;
                    dr3[columnName_Nomark] = 0;
                    if (non > 0 && noMarkCount > 0) dr3[columnName_Nomark] = (decimal)noMarkCount / (decimal)non * 100;
                    dr2[columnName_Error] = errorCount;
                    dr3[columnName_Error] = 0;
                    if (non > 0 && errorCount > 0) dr3[columnName_Error] = (decimal)errorCount / (decimal)non * 100;
                    break;
            }

            for (int i = 1; i < 11; i++)
            {
                Int32 result = 0;
                // Unfilled choice columns hold DBNull, whose text is empty, so TryParse fails and
                // their ratio stays empty. Filled ones get count / non × 100, e.g. 2 of 10 gives
                // 20.
                bool isInt = int.TryParse(dr2[i.ToString()].ToString(), out result);
                if (isInt)
                {
                    dr3[i.ToString()] = 0;
                    if (non > 0 && result > 0) dr3[i.ToString()] = (decimal)result / (decimal)non * 100;
                }
            }
        }
        #endregion
    }
}
