/*
 * Builds a per-question answer-statistics table for one test. For each question it gives correct,
 * incorrect and no-mark counts with their percentages, plus a discrimination index, as rows of a
 * DataTable whose first row repeats the column headings. The four public methods differ only in
 * how they narrow the examinee rows: not at all, by one attribute value through LINQ, by a
 * year-and-class pair, or by one attribute value through a DataView filter. Each one loads the
 * question settings, the errata table and the mark-value table, stopping with the title-only table
 * if any is null. It then calls addValueDt once per question data set, and addValueDt labels each
 * row's scoring type through getCorrectAnswer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Definition;
using Definition.QuestionSetting;

namespace ReportCreatorBL
{
    /// <summary>
    /// Holds no state beyond the constant column names, and every public method starts from a
    /// freshly created table, so one instance can serve repeated calls for different tests or
    /// groups.
    /// </summary>
    class PercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex
    {
        /// <summary>
        /// Each constant is both the key used for every cell assignment and the text written into
        /// the title row, so changing one changes the heading and the column key together.
        /// </summary>
        private const string columnName_QuestionNumber = "マーク欄番号";
        private const string columnName_ScoringType = "採点種別";
        private const string columnName_CorrectAnswerCount = "正答数";
        /// <summary>
        /// The three rate columns receive percentages in the range 0 to 100 as unrounded decimals;
        /// in the title row these cells read （率） instead of the column name.
        /// </summary>
        private const string columnName_CorrectAnswerRate = "正答率";
        private const string columnName_InCorrectAnswerCount = "誤答数";
        private const string columnName_InCorrectAnswerRate = "誤答率";
        private const string columnName_NomarkCount = "無答数";
        private const string columnName_NomarkRate = "無答率";
        private const string columnName_DiscriminationIndex = "識別指数";

        /// <summary>
        /// 設問別正答率
        /// </summary>
        /// <returns></returns>
        public DataTable GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex(
            long testID,
            ResultDataFactory_All resultDataFactory_All)
        {
            // The title row is added before any lookup, so every return path, including the early
            // ones, yields a table with at least that row.
            var returnDt = createNewPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndexDt();

            addTitleDr(ref returnDt);


            // 該当テストにおける設問セッティング
            var qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID, resultDataFactory_All.GetQuestionSettingEntityList(testID));
            // A null at any of the three lookups ends the method with the title-only table instead
            // of an error.
            if (qEntity == null)
                return returnDt;

            // エラータ情報
            var errataDt = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataDt == null)
                return returnDt;

            // 該当テストにおけるMarkValue情報
            var markValueDt = resultDataFactory_All.GetTestMarkValueDataTable(testID);
            if (markValueDt == null)
                return returnDt;

            // 問題設定のデータセット属性リストの取得
            var questionFset_Properties = new QuestionSettingDsListGetter();
            // This whole-test method uses GetQuestionSettingDsList_WithoutABCScoring, as the
            // year-class method does, whereas the two single-attribute methods call
            // GetQuestionSettingDsList.
            var dsList = questionFset_Properties.GetQuestionSettingDsList_WithoutABCScoring(
                qEntity.DisplayQuestionSettingDt,
                qEntity.GetQuestionCategoryNameList());

            // 問題名の表示種別を取得する
            string questionNameType = resultDataFactory_All.dataunitEntity.GetOptionValue(testID, "questionNameType");


            // 大問選択肢情報
            bool isBigQuestionChoice = false;
            // The big-question flag is true when the sheet found by the test's sheet number has
            // any bigQuestion option values; the sheet row's long ID is narrowed to int for that
            // lookup.
            var sheetInfo = resultDataFactory_All.GetSheetInfoEntity(testID);
            string sheetNum = resultDataFactory_All.dataunitEntity.getSheetNum(testID);
            var currentSheetRow = sheetInfo.GetSheet(sheetNum);
            string[] arrayBigQuestionChoices =
                sheetInfo.GetOptionValueOrderByOptionValueID(Definition.Enums.Attribute.Sheet, (int)currentSheetRow.Field<long>("ID"), "bigQuestion");
            if (arrayBigQuestionChoices.Length != 0)
            {
                isBigQuestionChoice = true;
            }

            // Rows are appended in dsList order, so each question's summary row, and its breakdown
            // rows where they exist, come after those of the previous question.
            for (int i = 0; i < dsList.Count; i++)
            {
                // returnDt is passed by ref, but addValueDt only appends rows to it; the
                // unfiltered errata and mark-value tables are counted here.
                addValueDt(
                    dsList[i],
                    qEntity,
                    errataDt,
                    markValueDt,
                    testID,
                    resultDataFactory_All,
                    ref returnDt,
                    questionNameType,
                    isBigQuestionChoice);
            }

            return returnDt;
        }

        /// <summary>
        /// 属性毎の設問別正答率
        /// </summary>
        /// <returns></returns>
        public DataTable GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_Property(
            long testID,
            ResultDataFactory_All resultDataFactory_All,
            string propertyName,
            string propertyValue
            )
        {
            // Same flow as the whole-test method, except that the errata and mark-value tables are
            // first cut down to the rows whose attribute column equals propertyValue. As a result
            // every count, rate and discrimination index describes only that group.
            var returnDt = createNewPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndexDt();

            addTitleDr(ref returnDt);


            // 該当テストにおける設問セッティング
            var qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID, resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qEntity == null)
                return returnDt;

            // エラータ情報
            var errataDt = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataDt == null)
                return returnDt;



            //------------------------------
            // 属性に紐づく情報に絞込する
            //------------------------------
            // "属性名を取得する"
            propertyName = ExamineeDtCreator.GetPropertyColumnName(propertyName);

            // The match is plain string equality on the cell value, with no trimming or case
            // folding; a null propertyValue matches only rows whose cell is null.
            var erratasRows =
                from r in errataDt.AsEnumerable()
                where r.Field<string>(propertyName) == propertyValue
                select r;

            DataTable erratasSet = null;
            // CopyToDataTable throws on an empty sequence, so emptiness is checked first; a group
            // with no errata rows returns only the title row.
            if (erratasRows != null && erratasRows.Any())
            {
                erratasSet = erratasRows.CopyToDataTable();
            }
            else
                return returnDt;


            // 該当テストにおけるMarkValue情報
            var markValueDt = resultDataFactory_All.GetTestMarkValueDataTable(testID);
            // A null mark-value table ends the method here, after the errata filtering has already
            // been done.
            if (markValueDt == null)
                return returnDt;


            //------------------------------
            // 属性に紐づく情報に絞込する
            //------------------------------
            var markValueRows = from r in markValueDt.AsEnumerable()
                                where r.Field<string>(propertyName) == propertyValue
                                select r;

            DataTable markValueSet = null;
            // An empty mark-value result also ends with the title-only table, even when errata
            // rows were found for the group.
            if (markValueRows != null && markValueRows.Any())
                markValueSet = markValueRows.CopyToDataTable();
            else
                return returnDt;



            // 問題設定のデータセット属性リストの取得
            var questionFset_Properties = new QuestionSettingDsListGetter();
            // Unlike the whole-test and year-class methods, this one uses
            // GetQuestionSettingDsList.
            var dsList = questionFset_Properties.GetQuestionSettingDsList(
                qEntity.DisplayQuestionSettingDt,
                qEntity.GetQuestionCategoryNameList());

            // 問題名の表示種別を取得する
            string questionNameType = resultDataFactory_All.dataunitEntity.GetOptionValue(testID, "questionNameType");


            // 大問選択肢情報
            bool isBigQuestionChoice = false;
            // Same sheet-based big-question flag as in the whole-test method.
            var sheetInfo = resultDataFactory_All.GetSheetInfoEntity(testID);
            string sheetNum = resultDataFactory_All.dataunitEntity.getSheetNum(testID);
            var currentSheetRow = sheetInfo.GetSheet(sheetNum);
            string[] arrayBigQuestionChoices =
                sheetInfo.GetOptionValueOrderByOptionValueID(Definition.Enums.Attribute.Sheet, (int)currentSheetRow.Field<long>("ID"), "bigQuestion");
            if (arrayBigQuestionChoices.Length != 0)
            {
                isBigQuestionChoice = true;
            }

            for (int i = 0; i < dsList.Count; i++)
            {
                // The filtered copies, not the full tables, are what addValueDt counts from.
                addValueDt(
                    dsList[i],
                    qEntity,
                    erratasSet,
                    markValueSet,
                    testID,
                    resultDataFactory_All,
                    ref returnDt,
                    questionNameType,
                    isBigQuestionChoice);
            }

            return returnDt;
        }

        /// <summary>
        /// 学年および組属性毎の設問別正答率
        /// </summary>
        /// <returns></returns>
        public DataTable GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_yearClass(
            long testID,
            ResultDataFactory_All resultDataFactory_All,
            string yearValue,
            string classValue,
            List<string> pNameList
            )
        {
            // Same flow as the single-attribute LINQ method, but a row is kept only when both its
            // year cell and its class cell match.
            var returnDt = createNewPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndexDt();

            addTitleDr(ref returnDt);

            // 該当テストにおける設問セッティング
            var qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID, resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qEntity == null)
                return returnDt;

            // エラータ情報
            var errataDt = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataDt == null)
                return returnDt;



            //------------------------------
            // 属性に紐づく情報に絞込する
            //------------------------------
            // "属性名を取得する"
            string columnNameYear = ExamineeDtCreator.GetPropertyColumnName(pNameList[0]);
            string columnNameClass = ExamineeDtCreator.GetPropertyColumnName(pNameList[1]);

            // Both conditions must hold, so the same class value in a different year is excluded.
            var erratasRows =
                from r in errataDt.AsEnumerable()
                where r.Field<string>(columnNameYear) == yearValue && r.Field<string>(columnNameClass) == classValue
                select r;

            DataTable erratasSet = null;
            // CopyToDataTable cannot take an empty sequence; no matching errata rows returns the
            // title-only table.
            if (erratasRows != null && erratasRows.Any())
            {
                erratasSet = erratasRows.CopyToDataTable();
            }
            else
                return returnDt;

            // 該当テストにおけるMarkValue情報
            var markValueDt = resultDataFactory_All.GetTestMarkValueDataTable(testID);
            if (markValueDt == null)
                return returnDt;

            //------------------------------
            // 属性に紐づく情報に絞込する
            //------------------------------
            var markValueRows = from r in markValueDt.AsEnumerable()
                                where r.Field<string>(columnNameYear) == yearValue && r.Field<string>(columnNameClass) == classValue
                                select r;


            DataTable markValueSet = null;
            // As with errata, no matching mark-value rows ends with the title-only table.
            if (markValueRows != null && markValueRows.Any())
                markValueSet = markValueRows.CopyToDataTable();
            else
                return returnDt;




            // 問題設定のデータセット属性リストの取得
            var questionFset_Properties = new QuestionSettingDsListGetter();
            // Like the whole-test method, this uses the WithoutABCScoring list.
            var dsList = questionFset_Properties.GetQuestionSettingDsList_WithoutABCScoring(
                qEntity.DisplayQuestionSettingDt,
                qEntity.GetQuestionCategoryNameList());

            // 問題名の表示種別を取得する
            string questionNameType = resultDataFactory_All.dataunitEntity.GetOptionValue(testID, "questionNameType");


            // 大問選択肢情報
            bool isBigQuestionChoice = false;
            var sheetInfo = resultDataFactory_All.GetSheetInfoEntity(testID);
            string sheetNum = resultDataFactory_All.dataunitEntity.getSheetNum(testID);
            var currentSheetRow = sheetInfo.GetSheet(sheetNum);
            string[] arrayBigQuestionChoices =
                sheetInfo.GetOptionValueOrderByOptionValueID(Definition.Enums.Attribute.Sheet, (int)currentSheetRow.Field<long>("ID"), "bigQuestion");
            if (arrayBigQuestionChoices.Length != 0)
            {
                isBigQuestionChoice = true;
            }


            for (int i = 0; i < dsList.Count; i++)
            {
                // The year-class subsets are what addValueDt counts from, including for the
                // discrimination index.
                addValueDt(
                    dsList[i],
                    qEntity,
                    erratasSet,
                    markValueSet,
                    testID,
                    resultDataFactory_All,
                    ref returnDt,
                    questionNameType,
                    isBigQuestionChoice);
            }

            return returnDt;
        }


        /// <summary>
        /// 属性毎の設問別正答率
        /// </summary>
        /// <returns></returns>
        public DataTable GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex(
            long testID,
            ResultDataFactory_All resultDataFactory_All,
            string propertyName,
            string propertyValue
            )
        {
            // An overload of the whole-test method for one attribute value. It filters through a
            // DataView row filter instead of LINQ, and it takes its big-question flag from a test
            // option rather than from the sheet.
            var returnDt = createNewPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndexDt();

            addTitleDr(ref returnDt);


            // 該当テストにおける設問セッティング
            var qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID, resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qEntity == null)
                return returnDt;

            // エラータ情報
            var errataDt = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataDt == null)
                return returnDt;

            // 該当テストにおけるMarkValue情報
            var markValueDt = resultDataFactory_All.GetTestMarkValueDataTable(testID);
            if (markValueDt == null)
                return returnDt;

            // 問題設定のデータセット属性リストの取得
            var questionFsetProperties = new QuestionSettingDsListGetter();
            // Uses GetQuestionSettingDsList, as the LINQ-based single-attribute method does.
            var dsList = questionFsetProperties.GetQuestionSettingDsList(
                qEntity.DisplayQuestionSettingDt,
                qEntity.GetQuestionCategoryNameList());

            // 授業属性で絞込利用する列名
            var columnName_jugyoAttr = ExamineeDtCreator.GetPropertyColumnName(propertyName);

            // マークDTからの絞込み 
            string filterString = "[" + columnName_jugyoAttr + "] = '" + (propertyValue ?? "").Replace("'", "''") + "'";

            // The filter string wraps the column name in brackets and doubles every single quote
            // in the value, so ab'c is matched as 'ab''c'; a null value is matched as an empty
            // string. Clone copies only the schema, and ImportRow then copies each matching row
            // in, leaving the source tables unchanged.
            var _errataDt = errataDt.Clone();
            // Only current row versions are visited, and the view is disposed once its rows are
            // copied.
            using (var dt = new DataView(errataDt, filterString, null, DataViewRowState.CurrentRows))
            {
                foreach (DataRowView row in dt)
                {
                    _errataDt.ImportRow(row.Row);
                }
            }
            // Same filter on the mark-value table. Unlike the LINQ-based methods, a value with no
            // matching rows does not return early: the empty copies go on to addValueDt.
            var _markvalueDt = markValueDt.Clone();
            using (var dt = new DataView(markValueDt, filterString, null, DataViewRowState.CurrentRows))
            {
                foreach (DataRowView row in dt)
                {
                    _markvalueDt.ImportRow(row.Row);
                }
            }

            // 問題名の表示種別を取得する
            string questionNameType = resultDataFactory_All.dataunitEntity.GetOptionValue(testID, "questionNameType");
            // 大問選択肢情報
            string isBigQuestion = resultDataFactory_All.dataunitEntity.GetOptionValue(testID, "isBigQuestionChoice");

            // The flag is true whenever the isBigQuestionChoice option string is non-empty,
            // whatever its content.
            bool bIsBigQuestionEnabled = false;
            if (isBigQuestion.Length > 0)
                bIsBigQuestionEnabled = true;

            for (int i = 0; i < dsList.Count; i++)
            {
                // The filtered copies are passed on, so counts and the discrimination index cover
                // only the matching rows.
                addValueDt(
                    dsList[i],
                    qEntity,
                    _errataDt,
                    _markvalueDt,
                    testID,
                    resultDataFactory_All,
                    ref returnDt,
                    questionNameType,
                    bIsBigQuestionEnabled
                    );
            }


            return returnDt;
        }

        /// <summary>
        /// returnDtに表示用のカラムを追加したデータテーブルを作成して返す
        /// </summary>
        /// <returns></returns>
        private DataTable createNewPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndexDt()
        {
            // Columns.Add with only a name creates string columns, so the ints, decimals and "-"
            // markers written later all share the same text-typed cells.
            var returnDt = new DataTable();

            // The order of these calls is the column order of the report table.
            returnDt.Columns.Add(columnName_QuestionNumber);
            returnDt.Columns.Add(columnName_ScoringType);
            returnDt.Columns.Add(columnName_CorrectAnswerCount);
            returnDt.Columns.Add(columnName_CorrectAnswerRate);
            returnDt.Columns.Add(columnName_InCorrectAnswerCount);
            returnDt.Columns.Add(columnName_InCorrectAnswerRate);
            returnDt.Columns.Add(columnName_NomarkCount);
            returnDt.Columns.Add(columnName_NomarkRate);
            returnDt.Columns.Add(columnName_DiscriminationIndex);

            return returnDt;
        }

        /// <summary>
        /// returnDtにタイトル行のデータを追加する
        /// </summary>
        /// <param name="returnDt"></param>
        private void addTitleDr(ref DataTable returnDt)
        {
            // This becomes row 0 of every returned table, so data rows start at index 1.
            var dr = returnDt.NewRow();

            dr[columnName_QuestionNumber] = columnName_QuestionNumber;
            dr[columnName_ScoringType] = columnName_ScoringType;
            dr[columnName_CorrectAnswerCount] = columnName_CorrectAnswerCount;
            dr[columnName_CorrectAnswerRate] = "（率）";
            dr[columnName_InCorrectAnswerCount] = columnName_InCorrectAnswerCount;
            dr[columnName_InCorrectAnswerRate] = "（率）";
            dr[columnName_NomarkCount] = columnName_NomarkCount;
            dr[columnName_NomarkRate] = "（率）";
            dr[columnName_DiscriminationIndex] = columnName_DiscriminationIndex;

            // Added immediately, so it stays ahead of every data row appended later.
            returnDt.Rows.Add(dr);
        }

        /// <summary>
        /// returnDtに値を追加する
        /// </summary>
        /// <param name="questionDs"></param>
        /// <param name="errataDt"></param>
        /// <param name="returnDt"></param>
        private void addValueDt(
            DataSet questionDs,
            QuestionSettingEntity qEntity,
            DataTable errataDt,
            DataTable markValueDt,
            long testID,
            ResultDataFactory_All resultDataFactory_All,
            ref DataTable returnDt,

            string questionNameTypeOptionName,
            bool isBigQuestion
            )
        {
            //------------------------------
            // 初期化
            //------------------------------
            var dr = returnDt.NewRow();
            // The row is added before it is filled; later assignments go to the same DataRow
            // object. Adding it first keeps the summary row ahead of the breakdown rows appended
            // below.
            returnDt.Rows.Add(dr);


            //------------------------------
            // マーク欄番号
            //------------------------------
            dr[columnName_QuestionNumber] =
                QuestionDisplayNumberCreator.GetDisplayName(QuestionSettingDsListGetter.GetQuestionNameDt(questionDs));

            //------------------------------
            // 設問タイプ
            //------------------------------
            var correctAnswerString = getCorrectAnswer(questionDs);
            var scoringTypeEnum = QuestionSettingDsListGetter.GetScoringTypeEnum(questionDs);
            dr[columnName_ScoringType] = ScoringTypeName.GetScoringTypeNameForReportItem2(scoringTypeEnum, correctAnswerString);

            //------------------------------
            // 識別指数
            //------------------------------
            var questionNameElementList = QuestionSettingDsListGetter.GetQuestionNamelist(questionDs);
            // Computed from the errataDt passed in, which in the filtered methods is already the
            // group subset; it is set for every scoring type, Skip included.
            dr[columnName_DiscriminationIndex] =
                new DiscriminationIndex()
                .GetDiscriminationIndex_Fillter(testID, questionNameElementList, resultDataFactory_All, errataDt);

            //------------------------------
            // 以下 MarkValueDT を使う列
            //------------------------------
            string questionNameElement = questionNameElementList[0];

            // Each case fills the six count and rate cells. PluralMarkChoice, pointDeduction and
            // MatchPartial also append one breakdown row per partial-correct count, while the
            // hand-judged types and pointDeduction write "-" for no-mark.
            switch (scoringTypeEnum)
            {
                case QuestionSettingEntity.ScoringTypeEnum.normal:             // 1問1答
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:            // 1問1答
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR: // 特殊複数解答
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:      // 正答(偏差値通過)
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution: // 行指定大問1問1答
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:              // 全員正解
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:                  // 答者全員正解
                case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:  // 複数解答（分離線あり）
                // The errata incorrect count is treated as including blanks, so the no-mark count
                // is subtracted for display, while the rate base stays correct plus the unreduced
                // incorrect count. Example: correct 30, incorrect 10 and no-mark 4 give incorrect
                // shown 6, a base of 40, and rates 75, 15 and 10, which sum to 100.
                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:               // 空欄正解

                    // 正答数
                    int correctAnswerCount = CorrectAnswerCount.GetCorrectAnswerCount(errataDt, questionNameElementList, true, scoringTypeEnum);
                    // 誤答数
                    int inCorrectAnswerCount = CorrectAnswerCount.GetCorrectAnswerCount(errataDt, questionNameElementList, false, scoringTypeEnum);
                    // 無答数
                    int nomarkCount = NomarkCounter.GetNomarkAnswerCount(markValueDt, questionNameElementList, scoringTypeEnum, resultDataFactory_All.GetQuestionSettingEntityList(testID)[0]);

                    // 誤答数 = （正誤CSVの誤答数） - （解答用紙CSVの無答数）
                    int inCorrectAnswerCountWithoutNomark = inCorrectAnswerCount - nomarkCount;

                    // 率の母数 = 正答数 + （正誤CSVの誤答数）
                    int totalCount = correctAnswerCount + inCorrectAnswerCount;

                    // 正答率
                    decimal correctAnswerRate = totalCount > 0 & correctAnswerCount > 0 ? decimal.Divide(correctAnswerCount, totalCount) * 100 : 0;
                    // 誤答率
                    decimal inCorrectAnswerRate = totalCount > 0 & inCorrectAnswerCountWithoutNomark > 0 ? decimal.Divide(inCorrectAnswerCountWithoutNomark, totalCount) * 100 : 0;
                    // 無答率
                    decimal nomarkRate = totalCount > 0 & nomarkCount > 0 ? decimal.Divide(nomarkCount, totalCount) * 100 : 0;

                    // A rate is 0 when the base is 0 or its own count is not positive; the &
                    // operators evaluate both comparisons, but division happens only in the true
                    // branch, so a zero base never divides.
                    dr[columnName_CorrectAnswerCount] = correctAnswerCount;
                    dr[columnName_CorrectAnswerRate] = correctAnswerRate;
                    dr[columnName_InCorrectAnswerCount] = inCorrectAnswerCountWithoutNomark;
                    dr[columnName_InCorrectAnswerRate] = inCorrectAnswerRate;
                    dr[columnName_NomarkCount] = nomarkCount;
                    dr[columnName_NomarkRate] = nomarkRate;

                    break;


                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:                 // 記述問題
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:              // ABCDの場合
                //正解数 = 正答数 + 誤答数
                // 正答数
                int correctAnswerCountInMultipleChoice = CorrectAnswerCount.GetCorrectAnswerCount(errataDt, questionNameElementList, true, scoringTypeEnum);

                // 誤答数
                int inCorrectAnswerCountInMultipleChoice = CorrectAnswerCount.GetCorrectAnswerCount(errataDt, questionNameElementList, false, scoringTypeEnum);
                // For hand-judged types no mark-value lookup is made: this variable simply takes
                // the incorrect count, and that count is what goes into the incorrect column.
                int nomarkCountInMultipleChoice = inCorrectAnswerCountInMultipleChoice;


                // 正答率
                decimal correctAnswerRateInMultipleChoice = correctAnswerCountInMultipleChoice + inCorrectAnswerCountInMultipleChoice;
                // Each rate variable first holds the base, correct plus incorrect, and is then
                // overwritten with the percentage. Example: correct 18 and incorrect 6 give a base
                // of 24, a correct rate of 75 and an incorrect rate of 25.
                correctAnswerRateInMultipleChoice = correctAnswerRateInMultipleChoice > 0 & correctAnswerCountInMultipleChoice > 0 ? decimal.Divide(correctAnswerCountInMultipleChoice, correctAnswerRateInMultipleChoice) * 100 : 0;
                // 誤答率
                decimal inCorrectAnswerRateInMultipleChoice = correctAnswerCountInMultipleChoice + inCorrectAnswerCountInMultipleChoice;
                inCorrectAnswerRateInMultipleChoice = inCorrectAnswerRateInMultipleChoice > 0 & nomarkCountInMultipleChoice > 0 ? decimal.Divide(nomarkCountInMultipleChoice, inCorrectAnswerRateInMultipleChoice) * 100 : 0;

                dr[columnName_CorrectAnswerCount] = correctAnswerCountInMultipleChoice;
                dr[columnName_CorrectAnswerRate] = correctAnswerRateInMultipleChoice;
                dr[columnName_InCorrectAnswerCount] = nomarkCountInMultipleChoice;
                dr[columnName_InCorrectAnswerRate] = inCorrectAnswerRateInMultipleChoice;
                // The no-mark cells get "-" because no no-mark count exists for these types.
                dr[columnName_NomarkCount] = "-";
                dr[columnName_NomarkRate] = "-";


                break;

                //複数解答
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:     // 複数解答

                    // allCount is the number of question-name elements in the group, and
                    // partial-correct counts run from 1 to allCount - 1; with a single element
                    // both loops are skipped and only the summary row is written.
                    int allCount = questionNameElementList.Count;

                    // 正答数
                    int correctAnswerCountInMultipleChoice2 = CorrectAnswerCount.GetCorrectAnswerCount(errataDt, questionNameElementList, true, scoringTypeEnum);
                    // 誤答数
                    int inCorrectAnswerCountInMultipleChoice2 = CorrectAnswerCount.GetCorrectAnswerCount(errataDt, questionNameElementList, false, scoringTypeEnum);
                    // 無答数
                    int nomarkCountInMultipleChoice2 = NomarkCounter.GetNomarkAnswerCount(markValueDt, questionNameElementList, scoringTypeEnum, resultDataFactory_All.GetQuestionSettingEntityList(testID)[0]);

                    //複数解答の正解数
                    Dictionary<int, int> n_multipleChoice2 = CorrectAnswerCount.GetCorrectCountDictionary(errataDt, questionNameElementList);
                    int tensuuCount = 0;
                    // The dictionary is indexed directly, so it must hold every key from 1 to
                    // allCount - 1, or KeyNotFoundException is thrown.
                    for (int cnt = 1; cnt < allCount; cnt++)
                    {
                        tensuuCount += n_multipleChoice2[cnt];
                    }


                    //誤答数
                    int inCorrectAnswerCountWithoutNomark2 = inCorrectAnswerCountInMultipleChoice2 - nomarkCountInMultipleChoice2;

                    // 率の母数 = 正答数 + 誤答数 + 部分正解数
                    int totalCountInMultipleChoice2 = correctAnswerCountInMultipleChoice2 + inCorrectAnswerCountInMultipleChoice2 + tensuuCount;

                    // 正答率
                    decimal correctAnswerRateInMultipleChoice2 = totalCountInMultipleChoice2 > 0 & correctAnswerCountInMultipleChoice2 > 0 ?
                                                          decimal.Divide(correctAnswerCountInMultipleChoice2, totalCountInMultipleChoice2) * 100 : 0;
                    // 誤答率
                    decimal inCorrectAnswerRateInMultipleChoice2 = totalCountInMultipleChoice2 > 0 & inCorrectAnswerCountWithoutNomark2 > 0 ?
                                                           decimal.Divide(inCorrectAnswerCountWithoutNomark2, totalCountInMultipleChoice2) * 100 : 0;
                    // 無答率
                    decimal nomarkRateInMultipleChoice2 = totalCountInMultipleChoice2 > 0 & nomarkCountInMultipleChoice2 > 0 ?
                                                           decimal.Divide(nomarkCountInMultipleChoice2, totalCountInMultipleChoice2) * 100 : 0;


                    //1行目に集計した数字を格納

                    dr[columnName_CorrectAnswerCount] = correctAnswerCountInMultipleChoice2;
                    // The rate base here adds the partial-correct total to correct and the
                    // unreduced incorrect count. Example with three elements: correct 10,
                    // incorrect 6, no-mark 2, and partial counts of 3 for one right and 1 for two
                    // right give a partial total of 4 and a base of 20. The summary rates are 50,
                    // 20 and 10, and the breakdown rates 5 and 15, together making 100.
                    dr[columnName_CorrectAnswerRate] = correctAnswerRateInMultipleChoice2;
                    dr[columnName_InCorrectAnswerCount] = inCorrectAnswerCountWithoutNomark2;
                    dr[columnName_InCorrectAnswerRate] = inCorrectAnswerRateInMultipleChoice2;
                    dr[columnName_NomarkCount] = nomarkCountInMultipleChoice2;
                    dr[columnName_NomarkRate] = nomarkRateInMultipleChoice2;

                    //2行目以下の出力
                    //正解数を上から降順（数字が大きい方が最初の行に表示される）に数えて表示させる
                    for (int cnt = allCount - 1; cnt > 0; cnt--)
                    {
                        // Breakdown rows run from the highest partial count down, labelled 正解数
                        // plus that count, and share the summary row's base. Their question-number
                        // cell is left empty and the remaining cells, including the discrimination
                        // index, hold "-".
                        int w_tensuuCount = n_multipleChoice2[cnt];

                        decimal w_tensuuCountRate = 0;
                        w_tensuuCountRate = w_tensuuCount > 0 & totalCountInMultipleChoice2 > 0 ?
                                                              decimal.Divide(w_tensuuCount, totalCountInMultipleChoice2) * 100 : 0;

                        var wdr = returnDt.NewRow();

                        wdr[columnName_QuestionNumber] = "";   //マーク欄番号
                        wdr[columnName_ScoringType] = "正解数" + cnt;
                        wdr[columnName_CorrectAnswerCount] = w_tensuuCount;
                        wdr[columnName_CorrectAnswerRate] = w_tensuuCountRate;
                        wdr[columnName_InCorrectAnswerCount] = "-";
                        wdr[columnName_InCorrectAnswerRate] = "-";
                        wdr[columnName_NomarkCount] = "-";
                        wdr[columnName_NomarkRate] = "-";
                        wdr[columnName_DiscriminationIndex] = "-";

                        // Each breakdown row is added only after it is filled, directly after the
                        // summary row of the same question.
                        returnDt.Rows.Add(wdr);
                    }
                    break;

                // Same structure as PluralMarkChoice but with no mark-value lookup: the incorrect
                // count is written unreduced, and the no-mark cells get "-".
                case QuestionSettingEntity.ScoringTypeEnum.pointDeduction:         // 総失点記述
                    //複数の場合と同じ処理
                    int allCount_multipleChoice = questionNameElementList.Count;

                    // 正答数
                    int correctAnswerCountInMultipleChoice_multipleChoice = CorrectAnswerCount.GetCorrectAnswerCount(errataDt, questionNameElementList, true, scoringTypeEnum);
                    // 誤答数
                    int inCorrectAnswerCountInMultipleChoice_multipleChoice = CorrectAnswerCount.GetCorrectAnswerCount(errataDt, questionNameElementList, false, scoringTypeEnum);

                    // 複数解答の正解数
                    int tensuuCount_multipleChoice = 0;
                    //複数解答の正解数
                    Dictionary<int, int> n_multipleChoice = CorrectAnswerCount.GetCorrectCountDictionary(errataDt, questionNameElementList);
                    // Same dictionary precondition: keys 1 to allCount - 1 must exist. Example
                    // over three elements: correct 5, incorrect 3 and partial counts 1 and 1 give
                    // a base of 10, rates 50 and 30, and two breakdown rows of 10 each.
                    for (int cnt = 1; cnt < allCount_multipleChoice; cnt++)
                    {
                        tensuuCount_multipleChoice += n_multipleChoice[cnt];    // そのまま足します
                    }

                    // 率の母数 = 正答数 + 誤答数 + 部分正解数
                    int totalCount_multipleChoice = correctAnswerCountInMultipleChoice_multipleChoice + inCorrectAnswerCountInMultipleChoice_multipleChoice + tensuuCount_multipleChoice;

                    // 正答率
                    decimal correctAnswerRateInMultipleChoice_multipleChoice = totalCount_multipleChoice > 0 & correctAnswerCountInMultipleChoice_multipleChoice > 0 ?
                                                          decimal.Divide(correctAnswerCountInMultipleChoice_multipleChoice, totalCount_multipleChoice) * 100 : 0;
                    // 誤答率
                    decimal inCorrectAnswerRateInMultipleChoice_multipleChoice = totalCount_multipleChoice > 0 & inCorrectAnswerCountInMultipleChoice_multipleChoice > 0 ?
                                                           decimal.Divide(inCorrectAnswerCountInMultipleChoice_multipleChoice, totalCount_multipleChoice) * 100 : 0;


                    //1行目に集計した数字を格納

                    dr[columnName_CorrectAnswerCount] = correctAnswerCountInMultipleChoice_multipleChoice;
                    dr[columnName_CorrectAnswerRate] = correctAnswerRateInMultipleChoice_multipleChoice;
                    dr[columnName_InCorrectAnswerCount] = inCorrectAnswerCountInMultipleChoice_multipleChoice;
                    dr[columnName_InCorrectAnswerRate] = inCorrectAnswerRateInMultipleChoice_multipleChoice;
                    dr[columnName_NomarkCount] = "-";
                    dr[columnName_NomarkRate] = "-";

                    //2行目以下の出力
                    //正解数を上から降順（数字が大きい方が最初の行に表示される）に数えて表示させる
                    for (int cnt = allCount_multipleChoice - 1; cnt > 0; cnt--)
                    {
                        // Breakdown rows descend from the highest partial count, each rated
                        // against the same base as the summary row.
                        int w_tensuuCount = n_multipleChoice[cnt];

                        decimal w_tensuuCountRate = 0;
                        w_tensuuCountRate = w_tensuuCount > 0 & totalCount_multipleChoice > 0 ?
                                                              decimal.Divide(w_tensuuCount, totalCount_multipleChoice) * 100 : 0;

                        var wdr = returnDt.NewRow();

                        wdr[columnName_QuestionNumber] = "";   //マーク欄番号
                        wdr[columnName_ScoringType] = "正解数" + cnt;
                        wdr[columnName_CorrectAnswerCount] = w_tensuuCount;
                        wdr[columnName_CorrectAnswerRate] = w_tensuuCountRate;
                        wdr[columnName_InCorrectAnswerCount] = "-";
                        wdr[columnName_InCorrectAnswerRate] = "-";
                        wdr[columnName_NomarkCount] = "-";
                        wdr[columnName_NomarkRate] = "-";
                        wdr[columnName_DiscriminationIndex] = "-";

                        returnDt.Rows.Add(wdr);
                    }
                    break;

                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:  // 行指定複数解答大問1問1答

                    // 正解記号の区切り数
                    var correctAnswerDt_bg = QuestionSettingDsListGetter.GetCorrectAnswerDt(questionDs);
                    // The part count comes from the first cell of the correct-answer table split
                    // on "|", not from the question-name list. A|B|C gives three parts and
                    // breakdown keys 1 and 2, while a cell with no "|" gives one part and no
                    // breakdown rows.
                    string[] correctAnswerArray_bg = correctAnswerDt_bg.Rows[0][0].ToString().Split('|');
                    int abcd_allCount_bg = correctAnswerArray_bg.Length;

                    // 正答数
                    int abcd_correctAnswerCount_bg = CorrectAnswerCount.GetCorrectAnswerCount(errataDt, questionNameElementList, true, scoringTypeEnum);
                    // 誤答数
                    int abcd_inCorrectAnswerCount_bg = CorrectAnswerCount.GetCorrectAnswerCount(errataDt, questionNameElementList, false, scoringTypeEnum);
                    // 無答数
                    int abcd_nomarkCount_bg = NomarkCounter.GetNomarkAnswerCount(markValueDt, questionNameElementList, scoringTypeEnum, resultDataFactory_All.GetQuestionSettingEntityList(testID)[0]);

                    // This overload of GetCorrectCountDictionary works from the first
                    // question-name element, the correct-answer table, the mark-value table and
                    // the test's first question setting entity; keys 1 to parts - 1 must be
                    // present.
                    Dictionary<int, int> abcd_n_multipleChoice2_bg = CorrectAnswerCount.GetCorrectCountDictionary(errataDt, questionNameElement, correctAnswerDt_bg, markValueDt,
                        resultDataFactory_All.GetQuestionSettingEntityList(testID)[0]);

                    //--正答の数を足す
                    int abcd_tensuuCount_bg = 0;
                    for (int cnt = 1; cnt < abcd_allCount_bg; cnt++)
                    {
                        abcd_tensuuCount_bg += abcd_n_multipleChoice2_bg[cnt];
                    }

                    //誤答数
                    int abcd_inCorrectAnswerCountWithoutNomark_bg = abcd_inCorrectAnswerCount_bg - (abcd_nomarkCount_bg + abcd_tensuuCount_bg);

                    // 率の母数 = 正答数 + （正誤CSVの誤答数）
                    int abcd_totalCount_bg = abcd_correctAnswerCount_bg + abcd_inCorrectAnswerCount_bg;

                    // 正答率
                    decimal abcd_correctAnswerRate_bg = abcd_totalCount_bg > 0 & abcd_correctAnswerCount_bg > 0 ?
                                                          decimal.Divide(abcd_correctAnswerCount_bg, abcd_totalCount_bg) * 100 : 0;
                    // 誤答率
                    decimal abcd_inCorrectAnswerRate_bg = abcd_totalCount_bg > 0 & abcd_inCorrectAnswerCountWithoutNomark_bg > 0 ?
                                                           decimal.Divide(abcd_inCorrectAnswerCountWithoutNomark_bg, abcd_totalCount_bg) * 100 : 0;
                    // 無答率
                    decimal abcd_nomarkRate_bg = abcd_totalCount_bg > 0 & abcd_nomarkCount_bg > 0 ?
                                                          decimal.Divide(abcd_nomarkCount_bg, abcd_totalCount_bg) * 100 : 0;

                    // Partial-correct answers are treated as part of the errata incorrect count:
                    // both the no-mark and partial totals are subtracted for the shown incorrect
                    // count, and the base is only correct plus incorrect. Example: correct 20,
                    // incorrect 20, no-mark 5 and partial counts 4 and 3 give shown incorrect 8
                    // and a base of 40. The rates are 50, 20 and 12.5, with breakdown rates 7.5
                    // and 10.
                    dr[columnName_CorrectAnswerCount] = abcd_correctAnswerCount_bg;
                    dr[columnName_CorrectAnswerRate] = abcd_correctAnswerRate_bg;
                    dr[columnName_InCorrectAnswerCount] = abcd_inCorrectAnswerCountWithoutNomark_bg;
                    dr[columnName_InCorrectAnswerRate] = abcd_inCorrectAnswerRate_bg;
                    dr[columnName_NomarkCount] = abcd_nomarkCount_bg;
                    dr[columnName_NomarkRate] = abcd_nomarkRate_bg;

                    //正解数を上から降順（数字が大きい方が最初の行に表示される）に数えて表示させる
                    for (int cnt = abcd_allCount_bg - 1; cnt > 0; cnt--)
                    {
                        // Breakdown rows use the same base of correct plus incorrect as the
                        // summary row, from the highest partial count down.
                        int w_tensuuCount = abcd_n_multipleChoice2_bg[cnt];

                        decimal w_tensuuCountRate = 0;
                        w_tensuuCountRate = w_tensuuCount > 0 & abcd_totalCount_bg > 0 ?
                                                              decimal.Divide(w_tensuuCount, abcd_totalCount_bg) * 100 : 0;

                        var wdr = returnDt.NewRow();

                        wdr[columnName_QuestionNumber] = "";   //マーク欄番号
                        wdr[columnName_ScoringType] = "正解数" + cnt;
                        wdr[columnName_CorrectAnswerCount] = w_tensuuCount;
                        wdr[columnName_CorrectAnswerRate] = w_tensuuCountRate;
                        wdr[columnName_InCorrectAnswerCount] = "-";
                        wdr[columnName_InCorrectAnswerRate] = "-";
                        wdr[columnName_NomarkCount] = "-";
                        wdr[columnName_NomarkRate] = "-";
                        wdr[columnName_DiscriminationIndex] = "-";

                        returnDt.Rows.Add(wdr);
                    }
                    break;

            // Skip leaves all six count and rate cells empty, while the row still carries its
            // number, scoring-type label and discrimination index.
            case QuestionSettingEntity.ScoringTypeEnum.Skip:
                break;

            // getCorrectAnswer accepts the same scoring types as this switch and throws first for
            // any other, so keep the two lists in step.
            default:
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// 複数正解対応の正解記号を取得する
        /// </summary>
        /// <param name="questionDs"></param>
        /// <returns></returns>
        private string getCorrectAnswer(DataSet questionDs)
        {
            // Builds the correct-answer text passed to GetScoringTypeNameForReportItem2.
            // Fixed-label and "-" cases ignore the table, and the others read it row-wise or
            // column-wise as each case shows.
            string returnValue = null;

            var scoringTypeEnum = QuestionSettingDsListGetter.GetScoringTypeEnum(questionDs);
            var correctAnswerDt = QuestionSettingDsListGetter.GetCorrectAnswerDt(questionDs);

            switch (scoringTypeEnum)
            {
                case QuestionSettingEntity.ScoringTypeEnum.normal:            // 1問1答
                    // Only the correctAnswer0 cell of the first row is used, so a correct-answer
                    // table with no rows throws here.
                    returnValue = correctAnswerDt.Rows[0]["correctAnswer0"].ToString();
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:             // 全員正解
                    returnValue = "全員正解";
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:                 // 答者全員正解
                    returnValue = "解答者全員正解";
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:              // 空欄正解
                    returnValue = "空欄正解";
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:     // 正答(偏差値通過)
                    var hensaCorrectAnswer = "";
                    // Every column of the first row is concatenated with no separator; cells A and
                    // C give AC.
                    for (int i = 0; i < correctAnswerDt.Columns.Count; i++)         // 正解記号列
                    {
                        hensaCorrectAnswer += correctAnswerDt.Rows[0][i].ToString();
                    }
                    returnValue = hensaCorrectAnswer;
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:                // 行指定大問1問1答
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:  // 行指定複数解答大問1問1答
                    var lineSpecified = "";
                    // Reads correctAnswer0 from every row, strips the comma and pipe delimiters,
                    // and joins the rows with no separator.
                    for (int i = 0; i < correctAnswerDt.Rows.Count; i++)
                    {
                        lineSpecified += correctAnswerDt.Rows[i]["correctAnswer0"].ToString().Replace(QuestionSettingEntity.GetDelimiter_Comma(), "").Replace(QuestionSettingEntity.GetDelimiter_Pipe(), "");
                    }
                    returnValue = lineSpecified;
                    break;
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:           // 1問1答
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:         // 複数解答
                    var multipleChoice = "";
                    for (int i = 0; i < correctAnswerDt.Rows.Count; i++)
                    {
                        var correctAnswerString_multipleChoice2 = correctAnswerDt.Rows[i]["correctAnswer0"].ToString().Replace(QuestionSettingEntity.GetDelimiter_Comma(), "").Replace(QuestionSettingEntity.GetDelimiter_Pipe(), "");
                        // A row that is empty after stripping is replaced by
                        // ReportItemCreator.AllCorrectAnswerString(), so every row still
                        // contributes text.
                        if (correctAnswerString_multipleChoice2 == "")
                            correctAnswerString_multipleChoice2 = ReportItemCreator.AllCorrectAnswerString();

                        multipleChoice += correctAnswerString_multipleChoice2;
                    }
                    returnValue = multipleChoice;
                    break;

                case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:  // 複数解答（分離線あり）
                    var multipleChoice_separate = "";
                    // Columns of the first row are joined with the comma delimiter, added only
                    // once the text is non-empty. Leading empty cells add nothing, but an empty
                    // cell after a non-empty one leaves two delimiters in a row: A, empty, B gives
                    // A, two delimiters, then B.
                    for (int i = 0; i < correctAnswerDt.Columns.Count; i++)
                    {
                        if (multipleChoice_separate.Length > 0)
                            multipleChoice_separate += QuestionSettingEntity.GetDelimiter_Comma();
                        multipleChoice_separate = multipleChoice_separate + correctAnswerDt.Rows[0][i].ToString().Replace(QuestionSettingEntity.GetDelimiter_Comma(), "").Replace(QuestionSettingEntity.GetDelimiter_Pipe(), "");
                    }
                    returnValue = multipleChoice_separate;
                    break;

                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:    // 特殊複数解答
                    var consecutionOrAnswers = "";
                    // Walks column by column and, inside each column, row by row. With two rows
                    // and two columns the order is row 0 col 0, row 1 col 0, row 0 col 1, row 1
                    // col 1; separators follow the same non-empty rule as MarkMatchOR.
                    for (int i = 0; i < correctAnswerDt.Columns.Count; i++)
                    {
                        for (int j = 0; j < correctAnswerDt.Rows.Count; j++)
                        {
                            if (consecutionOrAnswers.Length > 0)
                                consecutionOrAnswers += QuestionSettingEntity.GetDelimiter_Comma();
                            consecutionOrAnswers = consecutionOrAnswers + correctAnswerDt.Rows[j][i].ToString().Replace(QuestionSettingEntity.GetDelimiter_Comma(), "").Replace(QuestionSettingEntity.GetDelimiter_Pipe(), "");
                        }
                    }
                   returnValue = consecutionOrAnswers;
                    break;

                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:                 // 記述問題
                case QuestionSettingEntity.ScoringTypeEnum.pointDeduction:                     // 総失点記述
                    // Uses the first cell of the first row whatever its column name, and shows "-"
                    // when it is empty.
                    var descriptivetestChoiceNumber = correctAnswerDt.Rows[0][0].ToString();
                    if (descriptivetestChoiceNumber == "")
                        descriptivetestChoiceNumber = "-";
                    returnValue = descriptivetestChoiceNumber;
                    break;

                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:              // ABCDの場合
                case QuestionSettingEntity.ScoringTypeEnum.Skip:                          // 集計しない
                    // These types show "-" without reading the table.
                    returnValue = "-";
                    break;

                default:
                    // Any other scoring type fails here, and because addValueDt calls this method
                    // first, this exception comes before that method's own default.
                    throw new ArgumentOutOfRangeException();
            }

            return returnValue;
        }
    }
}
