/*
 * Builds the per-question columns of an errata sheet and of an error summary (SP) sheet for one
 * test, from its question settings, per-examinee errata flags and mark values.
 * GetQuestionNumberListForErrata yields display row numbers, GetErrataValueListForErrata yields
 * one examinee's symbols, and the GetCorrectAnswerCountListForErrata methods count the examinees
 * judged correct, optionally limited to a property value or a year and class. The value and count
 * lists put a set's result in its first slot and empty strings in the later ones. getCorrect is
 * the judgment shared by values and counts. The SP methods pair the lists by index, keep one entry
 * per question set and sort them by count, highest first, then by question number.
 */
using Definition.QuestionSetting;
using QuestionSettingBL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ReportCreatorBL
{
    /// <summary>
    /// エラータ票用の帳票内容作成クラス
    /// </summary>
    class ErrataReport
    {
    #region "Constantメンバ"

        /// <summary>
        /// The symbols written into the value list. The SP methods also compare against literal ○
        /// and × characters, so these must stay in step with those literals.
        /// </summary>
        private const string errataValueMaru = "○";
        private const string errataValueBatsu = "×";
        private const string errataValueSankaku = "△";
        private const string errataValueHyphen = "-";

    #endregion

        /// <summary>
        /// エラータ票の問番号のリストを取得する
        /// </summary>
        /// <param name="testId">testId</param>
        /// <param name="resultDataFactory_All">resultDataFactory_All</param>
        /// <returns>問番号リスト</returns>
        public List<string> GetQuestionNumberListForErrata(long testId, ResultDataFactory_All resultDataFactory_All)
        {

            List<string> questionNumberList = new List<string>();

            // The setting entity for testId is chosen from the factory's list, and its
            // DisplayQuestionSettingDt drives the numbering.
            QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory_All.GetQuestionSettingEntityList(testId));

            // row is 1-based, and the number written out is that display row. It is not a running
            // count, so skipped rows leave gaps; for example, rows 1 normal, 2 Skip, 3 normal give
            // "1" and "3".
            int row = 1;
            while (row <= qEntity.DisplayQuestionSettingDt.Rows.Count)
            {
                DataRow dr = qEntity.DisplayQuestionSettingDt.Rows[row - 1];
                // The scoring type is stored as integer text, and int.Parse throws on a value that
                // is not numeric.
                QuestionSettingEntity.ScoringTypeEnum scoringTypeEnum = (QuestionSettingEntity.ScoringTypeEnum)int.Parse(dr[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

                switch (scoringTypeEnum)
                {
                    // These types do not appear on the errata sheet. Their row and any following
                    // Cluster rows are skipped together, so no number is produced for any of them.
                    // An unused question (none) is left out as the value and count lists leave it.
                    case QuestionSettingEntity.ScoringTypeEnum.none:
                    case QuestionSettingEntity.ScoringTypeEnum.Skip:
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
                    case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse:
                        // Worked case: row 3 Skip, rows 4 and 5 repeat, row 6 normal. The count is
                        // 3, so row jumps from 3 to 6 and none of 3, 4 or 5 is listed.
                        row += sameScoringTypeQuestionCount(qEntity.DisplayQuestionSettingDt, row);
                        continue;
                }

                // Each kept row gets its own number, including repeat rows that follow a kept
                // type. A normal row 1 followed by a repeat row 2 gives "1" and "2", one per
                // sub-question slot.
                questionNumberList.Add(row.ToString());

                row++;
            }

            return questionNumberList;

        }


        /// <summary>
        /// 同じ設定区の小問数をカウントする
        /// </summary>
        /// <param name="questionSettingDt">questionSettingDt</param>
        /// <param name="rowIndex">rowIndex</param>
        /// <returns>同じ設定区の小問数</returns>
        private int sameScoringTypeQuestionCount(DataTable questionSettingDt, int rowIndex)
        {

            // The count starts at 1 for the row at rowIndex itself, and the scan begins at the row
            // after it.
            int sameCount = 1;

            int row = rowIndex + 1;
            while (row <= questionSettingDt.Rows.Count)
            {
                DataRow dr = questionSettingDt.Rows[row - 1];
                QuestionSettingEntity.ScoringTypeEnum scoringTypeEnum = (QuestionSettingEntity.ScoringTypeEnum)int.Parse(dr[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

                switch (scoringTypeEnum)
                {
                    // Only repeat rows extend the group; the first row of any other type ends it
                    // and returns the count so far.
                    case QuestionSettingEntity.ScoringTypeEnum.repeat:
                        sameCount += 1;
                        row += 1;
                        continue;
                }

                return sameCount;
            }

            // Reaching the end of the table also returns the count, so a skipped last row returns
            // 1.
            return sameCount;
        }


        /// <summary>
        /// エラータ記入者× 問毎のエラータ値リストを取得する
        /// </summary>
        /// <param name="testId">testId</param>
        /// <param name="examineeId">examineeId</param>
        /// <param name="resultDataFactory_All">resultDataFactory_All</param>
        /// <returns>エラータ記入者別エラータ値リスト</returns>
        public List<string> GetErrataValueListForErrata(long testId, long examineeId, ResultDataFactory_All resultDataFactory_All)
        {

            List<string> errataVlaueList = new List<string>();
            QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory_All.GetQuestionSettingEntityList(testId));
            // Every early return gives an empty list, which GetErrataValueListForSP and its
            // variants take as nothing to output.
            if (qEntity == null)
                return errataVlaueList;

            DataTable errataDt = resultDataFactory_All.GetTestErrataDataTable(testId);
            if (errataDt == null)
                return errataVlaueList;

            // The errata row is matched on NAMELISTID. Exactly one row is required; none or
            // duplicates give an empty list, and the mark value lookup below follows the same
            // rule.
            DataRow[] errataRow = errataDt.Select("[NAMELISTID] = " + examineeId.ToString(), null, DataViewRowState.CurrentRows);
            if (errataRow.Length != 1)
                return errataVlaueList;

            DataTable markValueDt = resultDataFactory_All.GetTestMarkValueDataTable(testId);
            if (markValueDt == null)
                return errataVlaueList;

            DataRow[] markValueRow = markValueDt.Select("[NAMELISTID] = " + examineeId.ToString(), null, DataViewRowState.CurrentRows);
            if (markValueRow.Length != 1)
                return errataVlaueList;

            // Examinees flagged as having no data get an empty list, which the SP methods pass on
            // as an empty list.
            if (!bool.Parse(errataRow[0][ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                return errataVlaueList;


            QuestionSettingDsListGetter getter = new QuestionSettingDsListGetter();
            // Each DataSet covers one question set, and getErrataValueList reads from it the
            // sub-question column names, the scoring type and the correct-answer table.
            List<DataSet> questionDsList = getter.GetQuestionSettingDsList_WithoutABCScoring(qEntity.DisplayQuestionSettingDt, qEntity.GetQuestionCategoryNameList());

            List<string> skipColumnNameList = new List<string>();
            // Skip columns are computed only when big-question settings exist; otherwise the list
            // stays empty and nothing counts as skipped. They come from this examinee's mark row,
            // so they differ between examinees.
            if (qEntity.BigQuestionSettingDt.Rows.Count > 0)
            {
                Scorer scorer = new Scorer(qEntity);
                skipColumnNameList = scorer.GetSkipColumnNameList(markValueRow[0]);
            }

            int listIndex = 0;
            while (listIndex < questionDsList.Count)
            {
                // The per-set results are concatenated in set order. The position in this list is
                // the only link to the question numbers and counts that the SP methods pair it
                // with.
                errataVlaueList.AddRange(getErrataValueList(questionDsList[listIndex], errataRow[0], markValueRow[0], skipColumnNameList));
                listIndex++;
            }

            return errataVlaueList;

        }


        /// <summary>
        /// エラータ値リストを取得する
        /// </summary>
        /// <param name="questionDs">questionDs</param>
        /// <param name="errataDr">errataDr</param>
        /// <param name="mvDr">mvDr</param>
        /// <param name="skipColumnNameList">skipColumnNameList</param>
        /// <returns>１小問分のエラータ値リスト</returns>
        private List<string> getErrataValueList(DataSet questionDs, DataRow errataDr, DataRow mvDr, List<string> skipColumnNameList)
        {

            List<string> questionNamelist = QuestionSettingDsListGetter.GetQuestionNamelist(questionDs);
            QuestionSettingEntity.ScoringTypeEnum scoringTypeEnum = QuestionSettingDsListGetter.GetScoringTypeEnum(questionDs);
            DataTable correctAnswerDt = QuestionSettingDsListGetter.GetCorrectAnswerDt(questionDs);

            List<string> errataValueList = new List<string>();

            // The default section sits before the later case labels, but C# still sends only types
            // that have no case label of their own to it, such as judgeByUser.
            switch (scoringTypeEnum)
            {
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
                    return errataValueList;

                default:
                    {

                        // getCorrect decides by type: judgeByUser ANDs all sub-question flags, and
                        // other unlisted types parse the first column.
                        bool? correct = getCorrect(questionNamelist, errataDr, scoringTypeEnum, mvDr, correctAnswerDt, skipColumnNameList);

                        if (correct == null)
                        {
                            string value = errataDr[questionNamelist[0]].ToString();
                            // A blank entry, or a set whose later sub-question was skipped, shows
                            // a hyphen.
                            if (value == "" || questionNamelist.Any(skipColumnNameList.Contains))
                            {
                                errataValueList.Add(errataValueHyphen);
                            }
                        }
                        else
                        {
                            // correct is known to be non-null here, so ?? false only unwraps it.
                            if (correct ?? false)
                            {
                                errataValueList.Add(errataValueMaru);
                            }
                            else
                            {
                                errataValueList.Add(errataValueBatsu);
                            }
                        }

                        // The remaining sub-questions of the set get empty strings, so the list
                        // keeps one slot per sub-question as the count list does.
                        int index = 1;
                        while (index < questionNamelist.Count)
                        {
                            errataValueList.Add("");
                            index++;
                        }
                        return errataValueList;
                    }

                // Each sub-question is shown separately, so every slot is filled and nothing is
                // padded.
                case QuestionSettingEntity.ScoringTypeEnum.MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers:
                    int i = 0;
                    while (i < questionNamelist.Count)
                    {
                        bool boolValue = false;
                        // TryParse accepts True or False in any letter case. Anything else,
                        // including a blank entry, becomes a hyphen.
                        if (bool.TryParse(errataDr[questionNamelist[i]].ToString(), out boolValue))
                        {
                            if (boolValue)
                            {
                                errataValueList.Add(errataValueMaru);
                            }
                            else
                            {
                                errataValueList.Add(errataValueBatsu);
                            }
                        }
                        else
                        {
                            errataValueList.Add(errataValueHyphen);
                        }
                        i++;
                    }
                    return errataValueList;

                case QuestionSettingEntity.ScoringTypeEnum.numMark:

                    string errataValue = "";

                    // When the first column is skipped, a single hyphen is added and break falls
                    // through to the final return.
                    bool skip_ns = skipColumnNameList.Contains(questionNamelist[0]);
                    if (skip_ns)
                    {
                        errataValueList.Add(errataValueHyphen);
                        break;

                    }

                    // Both the marks and the correct answer are '|'-separated lists; only the
                    // first row and column of the correct-answer table is read.
                    string[] mvArray = mvDr[questionNamelist[0]].ToString().Split('|');
                    string[] caArray = correctAnswerDt.Rows[0][0].ToString().Split('|');

                    // When there are more marks than correct answers, every correct answer is
                    // marked wrong. For example, correct "1|3" and marks "1|2|3" give "××".
                    if (caArray.Length < mvArray.Length)
                    {
                        foreach (string mv in caArray)
                        {
                            errataValue = errataValue + "×";
                        }
                    }
                    else
                    {
                        // Otherwise there is one symbol per correct answer, in correct-answer
                        // order, ○ when that answer appears among the marks. For example, correct
                        // "1|3" and marks "3" give "×○".
                        for (int mvCount = 0; mvCount < caArray.Length; mvCount++)
                        {
                            bool exists = false;
                            string ca = caArray[mvCount];
                            foreach (string mv in mvArray)
                            {
                                if (ca == mv)
                                {
                                    exists = true;
                                    break;
                                }
                            }

                            if (exists)
                            {
                                errataValue = errataValue + "○";
                            }
                            else
                            {
                                errataValue = errataValue + "×";
                            }
                        }
                    }

                    // The whole symbol string is one entry, not padded per sub-question. The SP
                    // methods later collapse a string of several symbols to a single ○ or ×.
                    errataValueList.Add(errataValue);
                    break;

                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.normal:

                    // normal uses the AND over all sub-questions, while PluralMarkChoice and
                    // digiRakuQuestionnaireSelection parse only the first column.
                    bool? correctCB = getCorrect(questionNamelist, errataDr, scoringTypeEnum, mvDr, correctAnswerDt, skipColumnNameList);

                    if (correctCB == null)
                    {
                        // A null result with a blank first entry leaves the slot empty, and a
                        // non-blank one shows △. For normal, null comes only from a skipped
                        // sub-question.
                        bool blank = errataDr[questionNamelist[0]].ToString() == "";
                        if (blank)
                        {
                            errataValueList.Add("");
                        }
                        else
                        {
                            errataValueList.Add(errataValueSankaku);
                        }
                    }
                    else
                    {
                        // correctCB is non-null here, so this is plain negation: false gives ×,
                        // true gives ○.
                        if (!correctCB ?? false)
                        {
                            errataValueList.Add(errataValueBatsu);
                        }
                        else
                        {
                            errataValueList.Add(errataValueMaru);
                        }
                    }

                    int k = 1;
                    while (k < questionNamelist.Count)
                    {
                        errataValueList.Add("");
                        k++;
                    }
                    return errataValueList;

                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.markScore:

                    // For MCAS, partial score and point selection types, null with a blank entry
                    // or a skipped sub-question shows a hyphen.
                    bool? correctMs = getCorrect(questionNamelist, errataDr, scoringTypeEnum, mvDr, correctAnswerDt, skipColumnNameList);

                    if (correctMs == null)
                    {
                        string valueMs = errataDr[questionNamelist[0]].ToString();
                        if (valueMs == "" || questionNamelist.Any(skipColumnNameList.Contains))
                        {
                            errataValueList.Add(errataValueHyphen);
                        }
                    }
                    else
                    {
                        // For PluralMarkMatchFull and markScore the result is the first column's
                        // flag; for MatchPartial it is the AND of all sub-questions.
                        if (correctMs ?? false)
                        {
                            errataValueList.Add(errataValueMaru);
                        }
                        else
                        {
                            // A wrong result becomes △ when any sub-question's raw mark value
                            // contains △, and × otherwise. For example, a false flag with mark "△"
                            // shows △.
                            bool existsSankaku = false;

                            foreach (string questionName in questionNamelist)
                            {
                                if (mvDr[questionName].ToString().Contains(errataValueSankaku))
                                {
                                    existsSankaku = true;
                                    break;
                                }
                            }
                            if (existsSankaku)
                            {
                                errataValueList.Add(errataValueSankaku);
                            }
                            else
                            {
                                errataValueList.Add(errataValueBatsu);
                            }
                        }
                    }

                    // The rest of the set is padded with empty strings after the first slot.
                    int l = 1;
                    while (l < questionNamelist.Count)
                    {
                        errataValueList.Add("");
                        l++;
                    }
                    return errataValueList;


                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse:

                    // Raw mark values are copied as they are, one per sub-question, with no
                    // judgment.
                    int j = 0;
                    while (j < questionNamelist.Count)
                    {
                        errataValueList.Add(mvDr[questionNamelist[j]].ToString());
                        j++;
                    }
                    return errataValueList;


            }

            // Reached only from the numMark section through its break statements.
            return errataValueList;

        }

        /// <summary>
        /// エラータに設定された値が正しい場合はtrue、間違っている場合はfalseを返す
        /// </summary>
        /// <param name="questionNamelist">questionNamelist</param>
        /// <param name="scoringTypeEnum">scoringTypeEnum</param>
        /// <param name="errataDr">errataDr</param>
        /// <param name="correctAnswerDt">correctAnswerDt</param>
        /// <returns>正解判定結果</returns>
        private bool? getCorrect(List<string> questionNamelist, DataRow errataDr, QuestionSettingEntity.ScoringTypeEnum scoringTypeEnum, DataRow markValueDr, DataTable correctAnswerDt, List<string> skipColumnNameList)
        {

            // Returns true or false for a judged answer, and null when no judgment is possible (a
            // skipped sub-question or text that is not a boolean). Value callers map null to a
            // hyphen, an empty string or △, while the count caller treats it as not correct.
            switch (scoringTypeEnum)
            {
                // These types are fixed as false, so they are never counted as correct.
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse:
                    return false;

                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.markScore:
                default:
                    
                    bool boolCB;
                    // Only the first sub-question's flag is read, and any other sub-questions of
                    // the set are ignored.
                    if (bool.TryParse(errataDr[questionNamelist[0]].ToString(), out boolCB))
                    {
                        return boolCB;
                    }
                    else
                    {
                        return null;
                    }

                case QuestionSettingEntity.ScoringTypeEnum.MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.normal:

                    // ANDs the sub-question flags in order and stops at the first false. Names q1
                    // true, q2 false give false. Because the loop stops, a skip is noticed only up
                    // to the first false. An empty name list returns true, and bool.Parse throws
                    // FormatException on blank or non-boolean text in a sub-question that is not
                    // skipped.
                    bool correct = true;
                    foreach (string q in questionNamelist)
                    {
                        bool skip = skipColumnNameList.Contains(q);
                        if (skip)
                        {
                            return null;
                        }

                        correct = bool.Parse(errataDr[q].ToString());
                        if (!correct)
                        {
                            break;
                        }
                    }
                    return correct;

                case QuestionSettingEntity.ScoringTypeEnum.numMark:
                    // A skipped first column gives null. Otherwise the whole mark string must
                    // equal the whole correct answer exactly, so "3|1" against "1|3" is false even
                    // though the symbol string for it shows "○○".
                    bool skip_ns = skipColumnNameList.Contains(questionNamelist[0]);
                    if (skip_ns)
                    {
                        return null;
                    }

                    string errataValue = markValueDr[questionNamelist[0]].ToString();
                    string correctValue = correctAnswerDt.Rows[0][0].ToString();
                    return errataValue == correctValue;

                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                    // The same first-column parse as default; boolCB is in scope here because all
                    // switch sections share one block.
                    if (bool.TryParse(errataDr[questionNamelist[0]].ToString(), out boolCB))
                    {
                        return boolCB;
                    }
                    else
                    {
                        return null;
                    }

            }

        }

        /// <summary>
        /// 別帳票のSPのエラー集計表用に、問番号リストを取得する
        /// </summary>
        /// <param name="testId">testId</param>
        /// <param name="resultDataFactory_All">resultDataFactory_All</param>
        /// <returns>問番号リスト</returns>
        public List<string> GetQuestionNumberListForSP(long testId, ResultDataFactory_All resultDataFactory_All)
        {
            List<string> questionNumberList = new List<string>();

            // Question numbers and counts are paired by index, so both lists must hold one slot
            // per sub-question in the same order.
            List<string> errataQuestionNumberList = GetQuestionNumberListForErrata(testId, resultDataFactory_All);
            List<string> correctAnswerList = GetCorrectAnswerCountListForErrata(testId, resultDataFactory_All);
            // No counts, for example when the test's tables cannot be loaded, gives an empty list.
            if (correctAnswerList.Count < 1)
                return questionNumberList;

            DataTable sortTable = new DataTable();
            sortTable.Columns.Add("correctCount", typeof(int));
            // questionNumber is an int column, so the number strings are converted on assignment
            // and sorted numerically ("9" before "10").
            sortTable.Columns.Add("questionNumber", typeof(int));

            int i = 0;
            while (i < correctAnswerList.Count)
            {
                string correctValue = correctAnswerList[i];
                // Blank counts are the padding slots of later sub-questions. Skipping them keeps
                // one row per set, carrying the number of its first sub-question.
                if (correctValue.Length < 1)
                {
                    i++;
                    continue;
                }

                int intCorrectValue = int.Parse(correctValue);

                DataRow dr = sortTable.NewRow();
                dr["correctCount"] = intCorrectValue;
                dr["questionNumber"] = errataQuestionNumberList[i];
                sortTable.Rows.Add(dr);

                i++;
            }

            // Counts are sorted highest first and ties by question number. GetErrataValueListForSP
            // uses the same keys, so positions in the two results line up.
            using (DataView sortView = new DataView(sortTable, null, "[correctCount] DESC, [questionNumber]", DataViewRowState.CurrentRows))
            {
                for(int j =0; j < sortView.Count; j++)
                {
                    questionNumberList.Add(sortView[j]["questionNumber"].ToString());
                }
            }

            return questionNumberList;

        }

        /// <summary>
        /// The same as GetQuestionNumberListForSP, but the counts, and therefore the order, come
        /// only from examinees whose property column equals propertyValue. The numbers themselves
        /// are not filtered.
        /// </summary>
        public List<string> GetQuestionNumberListForSP_Property(long testId, ResultDataFactory_All resultDataFactory_All,string propertyName,string propertyValue)
        {
            List<string> questionNumberList = new List<string>();

            List<string> errataQuestionNumberList = GetQuestionNumberListForErrata(testId, resultDataFactory_All);
            List<string> correctAnswerList = GetCorrectAnswerCountListForErrata_Property(testId, resultDataFactory_All,propertyName,propertyValue);
            if (correctAnswerList.Count < 1)
                return questionNumberList;

            DataTable sortTable = new DataTable();
            sortTable.Columns.Add("correctCount", typeof(int));
            sortTable.Columns.Add("questionNumber", typeof(int));

            int i = 0;
            while (i < correctAnswerList.Count)
            {
                string correctValue = correctAnswerList[i];
                if (correctValue.Length < 1)
                {
                    i++;
                    continue;
                }

                int intCorrectValue = int.Parse(correctValue);

                DataRow dr = sortTable.NewRow();
                dr["correctCount"] = intCorrectValue;
                dr["questionNumber"] = errataQuestionNumberList[i];
                sortTable.Rows.Add(dr);

                i++;
            }

            using (DataView sortView = new DataView(sortTable, null, "[correctCount] DESC, [questionNumber]", DataViewRowState.CurrentRows))
            {
                for (int j = 0; j < sortView.Count; j++)
                {
                    questionNumberList.Add(sortView[j]["questionNumber"].ToString());
                }
            }

            return questionNumberList;

        }

        /// <summary>
        /// 別帳票のSPのエラー集計表用に、問番号リストを取得する
        /// </summary>
        /// <param name="testId">testId</param>
        /// <param name="resultDataFactory_All">resultDataFactory_All</param>
        /// <returns>問番号リスト</returns>
        public List<string> GetQuestionNumberListForSP_YearClass(long testId, ResultDataFactory_All resultDataFactory_All,string yearValue, string ClassValue,List<string> pNameList)
        {
            // The same ordering built from counts restricted to one year and class. pNameList[0]
            // names the year property and pNameList[1] the class property.
            List<string> questionNumberList = new List<string>();

            List<string> errataQuestionNumberList = GetQuestionNumberListForErrata(testId, resultDataFactory_All);
            List<string> correctAnswerList = GetCorrectAnswerCountListForErrata_YearClass(testId, resultDataFactory_All,yearValue,ClassValue,pNameList);
            if (correctAnswerList.Count < 1)
                return questionNumberList;

            DataTable sortTable = new DataTable();
            sortTable.Columns.Add("correctCount", typeof(int));
            sortTable.Columns.Add("questionNumber", typeof(int));

            int i = 0;
            while (i < correctAnswerList.Count)
            {
                string correctValue = correctAnswerList[i];
                if (correctValue.Length < 1)
                {
                    i++;
                    continue;
                }

                int intCorrectValue = int.Parse(correctValue);

                DataRow dr = sortTable.NewRow();
                dr["correctCount"] = intCorrectValue;
                dr["questionNumber"] = errataQuestionNumberList[i];
                sortTable.Rows.Add(dr);

                i++;
            }

            using (DataView sortView = new DataView(sortTable, null, "[correctCount] DESC, [questionNumber]", DataViewRowState.CurrentRows))
            {
                for (int j = 0; j < sortView.Count; j++)
                {
                    questionNumberList.Add(sortView[j]["questionNumber"].ToString());
                }
            }

            return questionNumberList;

        }

        /// <summary>
        /// 別帳票のSPのエラー集計表用に、値リストを取得する
        /// </summary>
        /// <param name="testId">testId</param>
        /// <param name="resultDataFactory_All">resultDataFactory_All</param>
        /// <returns>値リスト</returns>
        public List<string> GetErrataValueListForSP(long testId, long examineeId, ResultDataFactory_All resultDataFactory_All)
        {
            List<string> valueList = new List<string>();

            List<string> errataQuestionNumberList = GetQuestionNumberListForErrata(testId, resultDataFactory_All);
            // The counts cover all examinees and give both the sort order and the set boundaries,
            // while the values belong only to examineeId.
            List<string> correctAnswerList = GetCorrectAnswerCountListForErrata(testId, resultDataFactory_All);
            List<string> errataValueList = GetErrataValueListForErrata(testId, examineeId, resultDataFactory_All);
            // An examinee with no data, or no single matching row, produces no SP output at all.
            if (errataValueList.Count < 1)
                return valueList;

            DataTable sortTable = new DataTable();
            sortTable.Columns.Add("correctCount", typeof(int));
            sortTable.Columns.Add("questionNumber", typeof(int));
            sortTable.Columns.Add("errataValue", typeof(string));

            int i = 0;
            // i always points at the first slot of a set, where the count is non-blank, because
            // int.Parse below needs a number there.
            while (i < correctAnswerList.Count)
            {
                string correctValue = correctAnswerList[i];
                string errataValue = errataValueList[i];
                // A symbol string of several characters, as numMark produces, collapses to × when
                // it holds any × and to ○ otherwise. For example, "×○" gives × and "○○" gives ○;
                // single characters are left as they are.
                if(errataValue.Length > 1)
                {
                    string recordValue = errataValue;
                    errataValue = "○";
                    foreach(char c in recordValue)
                    {
                        if(c.ToString() == "×")
                        {
                            errataValue = "×";
                            break;
                        }
                    }
                    
                }

                int intCorrectValue = int.Parse(correctValue);

                // The slots after i with blank counts belong to the same set and are folded into
                // its one entry.
                int next = i + 1;

                while (next < correctAnswerList.Count)
                {
                    string nextCorrectValue = correctAnswerList[next];
                    if (nextCorrectValue.Length > 0)
                        break;

                    string nextErrataValue = errataValueList[next];
                    // Only a ○ can be replaced, by the next non-blank later value. For example,
                    // MatchFull values ○, × give ×, and ○, - give -; once the value is no longer ○
                    // it stays.
                    if (nextErrataValue.Length > 0 && errataValue == "○")
                    {
                        errataValue = nextErrataValue;
                    }

                    next++;
                }

                DataRow dr = sortTable.NewRow();
                dr["correctCount"] = intCorrectValue;
                dr["questionNumber"] = errataQuestionNumberList[i];
                dr["errataValue"] = errataValue;
                sortTable.Rows.Add(dr);

                // The next set starts at the first slot with a non-blank count.
                i = next;
                   
                   
            }

            // The sort keys match GetQuestionNumberListForSP, so each value sits at the same
            // position as its question number.
            using (DataView sortView = new DataView(sortTable, null, "[correctCount] DESC, [questionNumber]", DataViewRowState.CurrentRows))
            {
                for (int j = 0; j < sortView.Count; j++)
                {
                    valueList.Add(sortView[j]["errataValue"].ToString());
                }
            }

            return valueList;

        }

        /// <summary>
        /// The same as GetErrataValueListForSP, but the order and set boundaries come from counts
        /// limited to the given property value. The examinee's own values are not filtered.
        /// </summary>
        public List<string> GetErrataValueListForSP_Property(long testId, long examineeId, ResultDataFactory_All resultDataFactory_All,string propertyName,string propertyValue)
        {
            List<string> valueList = new List<string>();

            List<string> errataQuestionNumberList = GetQuestionNumberListForErrata(testId, resultDataFactory_All);
            List<string> correctAnswerList = GetCorrectAnswerCountListForErrata_Property(testId, resultDataFactory_All,propertyName,propertyValue);
            List<string> errataValueList = GetErrataValueListForErrata(testId, examineeId, resultDataFactory_All);
            if (errataValueList.Count < 1)
                return valueList;

            DataTable sortTable = new DataTable();
            sortTable.Columns.Add("correctCount", typeof(int));
            sortTable.Columns.Add("questionNumber", typeof(int));
            sortTable.Columns.Add("errataValue", typeof(string));

            int i = 0;
            while (i < correctAnswerList.Count)
            {
                string correctValue = correctAnswerList[i];
                string errataValue = errataValueList[i];
                if (errataValue.Length > 1)
                {
                    string recordValue = errataValue;
                    errataValue = "○";
                    foreach (char c in recordValue)
                    {
                        if (c.ToString() == "×")
                        {
                            errataValue = "×";
                            break;
                        }
                    }

                }

                int intCorrectValue = int.Parse(correctValue);

                int next = i + 1;

                while (next < correctAnswerList.Count)
                {
                    string nextCorrectValue = correctAnswerList[next];
                    if (nextCorrectValue.Length > 0)
                        break;

                    string nextErrataValue = errataValueList[next];
                    if (nextErrataValue.Length > 0 && errataValue == "○")
                    {
                        errataValue = nextErrataValue;
                    }

                    next++;
                }

                DataRow dr = sortTable.NewRow();
                dr["correctCount"] = intCorrectValue;
                dr["questionNumber"] = errataQuestionNumberList[i];
                dr["errataValue"] = errataValue;
                sortTable.Rows.Add(dr);

                i = next;


            }

            using (DataView sortView = new DataView(sortTable, null, "[correctCount] DESC, [questionNumber]", DataViewRowState.CurrentRows))
            {
                for (int j = 0; j < sortView.Count; j++)
                {
                    valueList.Add(sortView[j]["errataValue"].ToString());
                }
            }

            return valueList;

        }


        /// <summary>
        /// The same as GetErrataValueListForSP, ordered by counts limited to the given year and
        /// class. pNameList must hold the year and class property names in that order.
        /// </summary>
        public List<string> GetErrataValueListForSP_YearClass(long testId, long examineeId, ResultDataFactory_All resultDataFactory_All,string yearValue,string classValue,List<string> pNameList)
        {
            List<string> valueList = new List<string>();

            List<string> errataQuestionNumberList = GetQuestionNumberListForErrata(testId, resultDataFactory_All);
            List<string> correctAnswerList = GetCorrectAnswerCountListForErrata_YearClass(testId, resultDataFactory_All, yearValue, classValue,pNameList);
            List<string> errataValueList = GetErrataValueListForErrata(testId, examineeId, resultDataFactory_All);
            if (errataValueList.Count < 1)
                return valueList;

            DataTable sortTable = new DataTable();
            sortTable.Columns.Add("correctCount", typeof(int));
            sortTable.Columns.Add("questionNumber", typeof(int));
            sortTable.Columns.Add("errataValue", typeof(string));

            int i = 0;
            while (i < correctAnswerList.Count)
            {
                string correctValue = correctAnswerList[i];
                string errataValue = errataValueList[i];
                if (errataValue.Length > 1)
                {
                    string recordValue = errataValue;
                    errataValue = "○";
                    foreach (char c in recordValue)
                    {
                        if (c.ToString() == "×")
                        {
                            errataValue = "×";
                            break;
                        }
                    }

                }

                int intCorrectValue = int.Parse(correctValue);

                int next = i + 1;

                while (next < correctAnswerList.Count)
                {
                    string nextCorrectValue = correctAnswerList[next];
                    if (nextCorrectValue.Length > 0)
                        break;

                    string nextErrataValue = errataValueList[next];
                    if (nextErrataValue.Length > 0 && errataValue == "○")
                    {
                        errataValue = nextErrataValue;
                    }

                    next++;
                }

                DataRow dr = sortTable.NewRow();
                dr["correctCount"] = intCorrectValue;
                dr["questionNumber"] = errataQuestionNumberList[i];
                dr["errataValue"] = errataValue;
                sortTable.Rows.Add(dr);

                i = next;


            }

            using (DataView sortView = new DataView(sortTable, null, "[correctCount] DESC, [questionNumber]", DataViewRowState.CurrentRows))
            {
                for (int j = 0; j < sortView.Count; j++)
                {
                    valueList.Add(sortView[j]["errataValue"].ToString());
                }
            }

            return valueList;

        }


        /// <summary>
        /// エラータ集計表用の、グループ別正解数リストを取得する
        /// </summary>
        /// <param name="testId">testId</param>
        /// <param name="resultDataFactory_All">resultDataFactory_All</param>
        /// <returns>正解数リスト</returns>
        public List<string> GetCorrectAnswerCountListForErrata(long testId, ResultDataFactory_All resultDataFactory_All)
        {

            List<string> correctAnswerCountList = new List<string>();

            QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory_All.GetQuestionSettingEntityList(testId));
            if (qEntity == null)
                return correctAnswerCountList;

            // A missing errata or mark value table gives an empty list, which the SP methods treat
            // as nothing to sort.
            DataTable errataDt = resultDataFactory_All.GetTestErrataDataTable(testId);
            if (errataDt == null)
                return correctAnswerCountList;


            DataTable markValueDt = resultDataFactory_All.GetTestMarkValueDataTable(testId);
            if (markValueDt == null)
                return correctAnswerCountList;

            QuestionSettingDsListGetter getter = new QuestionSettingDsListGetter();
            List<DataSet> questionDsList = getter.GetQuestionSettingDsList_WithoutABCScoring(qEntity.DisplayQuestionSettingDt, qEntity.GetQuestionCategoryNameList());

            for (int dsIndex = 0; dsIndex < questionDsList.Count; dsIndex++)
            {
                // One count is returned per set, padded to its sub-question count, and
                // concatenated in the same set order as the value list.
                correctAnswerCountList.AddRange(getCorrectAnswerCountList(questionDsList[dsIndex], errataDt, markValueDt, qEntity));
            }

            return correctAnswerCountList;


        }

        /// <summary>
        /// Counts only the examinees whose property column, in both the errata and mark value
        /// tables, equals propertyValue.
        /// </summary>
        public List<string> GetCorrectAnswerCountListForErrata_Property(long testId, ResultDataFactory_All resultDataFactory_All,string propertyName,string propertyValue)
        {

            List<string> correctAnswerCountList = new List<string>();

            QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory_All.GetQuestionSettingEntityList(testId));
            if (qEntity == null)
                return correctAnswerCountList;

            DataTable allErrataDt = resultDataFactory_All.GetTestErrataDataTable(testId);
            if (allErrataDt == null)
                return correctAnswerCountList;

            //プロパティ絞り込み
            var pCName = ExamineeDtCreator.GetPropertyColumnName(propertyName);
            // Field<string> reads DBNull as null, so such rows match only a null propertyValue.
            var query = from r in allErrataDt.AsEnumerable()
                        where r.Field<string>(pCName) == propertyValue
                        select r;
            DataTable errataDt = null;
            // CopyToDataTable throws on an empty sequence, so no matching rows returns the empty
            // list first.
            if(query == null || query.Count() < 1)
            {
                return correctAnswerCountList;
            }
            else
            {
                errataDt = query.CopyToDataTable();
            }

            


            DataTable allMarkValueDt = resultDataFactory_All.GetTestMarkValueDataTable(testId);
            if (allMarkValueDt == null)
                return correctAnswerCountList;

            //プロパティ絞り込み
            var pmCName = ExamineeDtCreator.GetPropertyColumnName(propertyName);
            // The mark values are filtered the same way, so the NAMELISTID lookups in
            // getCorrectAnswerCountList see only the same group.
            var pmQuery = from r in allMarkValueDt.AsEnumerable()
                        where r.Field<string>(pmCName) == propertyValue
                        select r;
            DataTable markValueDt = null;
            if (pmQuery == null || pmQuery.Count() < 1)
            {
                return correctAnswerCountList;
            }
            else
            {
                markValueDt = pmQuery.CopyToDataTable();
            }

            QuestionSettingDsListGetter getter = new QuestionSettingDsListGetter();
            List<DataSet> questionDsList = getter.GetQuestionSettingDsList_WithoutABCScoring(qEntity.DisplayQuestionSettingDt, qEntity.GetQuestionCategoryNameList());

            for (int dsIndex = 0; dsIndex < questionDsList.Count; dsIndex++)
            {
                correctAnswerCountList.AddRange(getCorrectAnswerCountList(questionDsList[dsIndex], errataDt, markValueDt, qEntity));
            }

            return correctAnswerCountList;


        }

        /// <summary>
        /// Counts only examinees matching both yearValue and classValue. pNameList needs at least
        /// two entries, [0] for the year property and [1] for the class property, or indexing
        /// throws.
        /// </summary>
        public List<string> GetCorrectAnswerCountListForErrata_YearClass(long testId, ResultDataFactory_All resultDataFactory_All,string yearValue,string classValue, List<string> pNameList)
        {

            List<string> correctAnswerCountList = new List<string>();

            QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory_All.GetQuestionSettingEntityList(testId));
            if (qEntity == null)
                return correctAnswerCountList;

            DataTable allErrataDt = resultDataFactory_All.GetTestErrataDataTable(testId);
            if (allErrataDt == null)
                return correctAnswerCountList;

            //プロパティ絞り込み
            var pCNameYear = ExamineeDtCreator.GetPropertyColumnName(pNameList[0]);
            var pCNameClass = ExamineeDtCreator.GetPropertyColumnName(pNameList[1]);
            var query = from r in allErrataDt.AsEnumerable()
                        where r.Field<string>(pCNameYear) == yearValue && r.Field<string>(pCNameClass) == classValue
                        select r;
            DataTable errataDt = null;
            if (query == null || query.Count() < 1)
            {
                return correctAnswerCountList;
            }
            else
            {
                errataDt = query.CopyToDataTable();
            }




            DataTable allMarkValueDt = resultDataFactory_All.GetTestMarkValueDataTable(testId);
            if (allMarkValueDt == null)
                return correctAnswerCountList;

            //プロパティ絞り込み
            var pmCNameYear = ExamineeDtCreator.GetPropertyColumnName(pNameList[0]);
            var pmCNameClass = ExamineeDtCreator.GetPropertyColumnName(pNameList[1]);
            var pmQuery = from r in allMarkValueDt.AsEnumerable()
                          where r.Field<string>(pmCNameYear) == yearValue && r.Field<string>(pmCNameClass) == classValue
                          select r;
            DataTable markValueDt = null;
            if (pmQuery == null || pmQuery.Count() < 1)
            {
                return correctAnswerCountList;
            }
            else
            {
                markValueDt = pmQuery.CopyToDataTable();
            }

            QuestionSettingDsListGetter getter = new QuestionSettingDsListGetter();
            List<DataSet> questionDsList = getter.GetQuestionSettingDsList_WithoutABCScoring(qEntity.DisplayQuestionSettingDt, qEntity.GetQuestionCategoryNameList());

            for (int dsIndex = 0; dsIndex < questionDsList.Count; dsIndex++)
            {
                correctAnswerCountList.AddRange(getCorrectAnswerCountList(questionDsList[dsIndex], errataDt, markValueDt, qEntity));
            }

            return correctAnswerCountList;


        }


        /// <summary>
        /// 正解数リストを取得する
        /// </summary>
        /// <param name="questionDs">questionDs</param>
        /// <param name="errataDt">errataDt</param>
        /// <param name="markValueDt">markValueDt</param>
        /// <returns>正解数リスト</returns>
        private List<string> getCorrectAnswerCountList(DataSet questionDs, DataTable errataDt, DataTable markValueDt, QuestionSettingEntity qEntity)
        {

            List<string> questionNamelist = QuestionSettingDsListGetter.GetQuestionNamelist(questionDs);
            QuestionSettingEntity.ScoringTypeEnum scoringTypeEnum = QuestionSettingDsListGetter.GetScoringTypeEnum(questionDs);
            List<string> correctAnswerCountList = new List<string>();

            // Skip and judgeByUser_ABCScoring add no slots, just as getErrataValueList adds none
            // for them, which keeps the two lists aligned.
            switch (scoringTypeEnum)
            {
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
                    return correctAnswerCountList;

                case QuestionSettingEntity.ScoringTypeEnum.MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                case QuestionSettingEntity.ScoringTypeEnum.numMark:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.markScore:
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                // Every other type is counted the same way, through getCorrect.
                default:

                    {

                        int sum = 0;

                        int rowIndex = 0;
                        while (rowIndex < errataDt.Rows.Count)
                        {
                            DataRow errataRow = errataDt.Rows[rowIndex];
                            // Examinees flagged as having no data are not counted, and bool.Parse
                            // throws when the flag is not boolean text.
                            if (!bool.Parse(errataRow[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                            {
                                rowIndex++;
                                continue;
                            }

                            // Examinees without exactly one mark value row, or who are absent from
                            // a filtered mark table, are left out.
                            DataRow[] markValueRow = markValueDt.Select("[NAMELISTID] = " + errataRow["NAMELISTID"].ToString(), null, DataViewRowState.CurrentRows);
                            if (markValueRow.Length != 1)
                            {
                                rowIndex++;
                                continue;
                            }

                            // The skip list is rebuilt for each examinee because it depends on
                            // that examinee's marks.
                            List<string> skipColumnNameList = new List<string>();
                            if (qEntity.BigQuestionSettingDt.Rows.Count > 0)
                            {
                                Scorer scorer = new Scorer(qEntity);
                                skipColumnNameList = scorer.GetSkipColumnNameList(markValueRow[0]);
                            }

                            bool? correct = getCorrect(questionNamelist, errataRow, scoringTypeEnum, markValueRow[0], QuestionSettingDsListGetter.GetCorrectAnswerDt(questionDs), skipColumnNameList);

                            // A null (unjudged) result counts as not correct.
                            bool correctValue = correct ?? false;

                            if (correctValue)
                            {
                                sum++;
                            }


                            rowIndex++;
                        }

                        // The sum goes in the set's first slot, with empty strings for the rest.
                        // For example, 3 examinees judged true, null and true on a
                        // two-sub-question set give "2" and "".
                        correctAnswerCountList.Add(sum.ToString());

                        int i = 1;
                        while (i < questionNamelist.Count)
                        {
                            correctAnswerCountList.Add("");
                            i++;
                        }
                        return correctAnswerCountList;

                    }
            }

        }


    }
}
