/*
 * Builds the text and flag values of an individual report, one examinee and one question at a
 * time, from a test's question settings and its errata, mark and score tables, all fetched from a
 * ResultDataFactory_All. Most public methods take the same path. They get the
 * QuestionSettingEntity for the test, find the examinee's rows by parsing each row's id column,
 * make sure the factory holds the per-question DataSet list for the test, turn the 1-based
 * question number into a question name, pick the DataSet containing that name through
 * getQuestionDs, and switch on that DataSet's scoring type. The DataSet list is the only state
 * shared between calls: whichever method first finds it missing builds it and stores it in the
 * factory with adddsList, and later calls read the stored list. Missing settings, tables or names
 * usually end the call early with "", false or 0.
 */
using Definition;
using Definition.QuestionSetting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ReportCreatorBL
{
    /// <summary>
    /// Holds no fields, so each call reads everything again from the factory it is given, and calls
    /// can come in any order as long as the factory is filled for the test.
    /// </summary>
    internal class IndividualReport
    {
        /// <summary>
        /// Finds the 1-based number of the question's category value among the numbered items of a
        /// category. It reads the cell in column categoryName of the question's display row, then
        /// asks ArgumentConverter for categoryNameArg + "_1", "_2" and so on, and returns the first
        /// number whose item equals that cell. For example, if the question's cell is "Grammar",
        /// "_1" gives "Reading" and "_2" gives "Grammar", the result is "2". The search gives ""
        /// when it reaches an empty item first.
        /// </summary>
        public string GetCategoryItemNumber(long testID, int questionNumber, string categoryName,
                                            ResultDataFactory_All resutlDataFactory_All, string categoryNameArg)
        {

            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID,
                                                                     resutlDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qse == null)
            {
                return "";
            }

            // questionNumber is 1-based, so a count below it means there is no display row for the
            // question. With 10 rows, question 10 reads row 9 and question 11 returns "" here.
            if (qse.DisplayQuestionSettingDt.Rows.Count < questionNumber)
            {
                return "";
            }

            string currentCategoryItem = qse.DisplayQuestionSettingDt.Rows[questionNumber-1][categoryName].ToString();
            // This guard is needed because the loop compares for a match before it checks for the
            // empty end item. Without it, an empty cell would match the first empty item and
            // return its number instead of "".
            if (string.IsNullOrEmpty(currentCategoryItem))
            {
                return "";
            }


            // The bound is int.MaxValue, so the loop is limited by the category items, not by the
            // counter. Each pass builds the argument name from the counter, such as "Area_3" for a
            // categoryNameArg of "Area" and an i of 3.
            for (int i = 1; i < int.MaxValue; i++)
            {
                string categoryItem = ArgumentConverter.ConvertQuestionCategoryItem(testID,
                                                                                    categoryNameArg + "_" + i.ToString(),
                                                                                    qse);
                if (currentCategoryItem == categoryItem)
                {
                    return i.ToString();
                }

                if (string.IsNullOrEmpty(categoryItem))
                {
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the correct answer as shown in the report for one question, shaped by its
        /// scoring type. For the grouped types (MatchFull, MatchPartial, MatchConsecution,
        /// judgeByUser), each member shows its own correct-answer row. The first member opens the
        /// group's bracket and the last closes it, so a three-member MatchFull group with answers
        /// 1, 2 and 3 reads "(1", "2", "3)" across its cells. Types that have no single answer
        /// return fixed strings from ReportItemCreator or a dash.
        /// </summary>
        public string GetCorrectAnswer(long testID, int questionNumber, ResultDataFactory_All resultDataFactory_All, long examineeID)
        {
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID,
                                                                     resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qse == null)
            {
                return "";
            }

            // Errata cells are read below as "True" or "False" text with bool.TryParse, and only
            // the types that can show the examinee's own mark use them. A null errata table or
            // mark table still ends the call with "" for every type.
            DataTable errataTable = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataTable == null)
            {
                return "";
            }
            DataTable markTable = resultDataFactory_All.GetTestMarkValueDataTable(testID);
            if (markTable == null)
            {
                return "";
            }

            DataRow errataRow = null;
            // This is a linear scan that keeps the first row whose id cell, parsed as long, equals
            // examineeID. No match leaves the row null. A non-numeric id cell makes long.Parse
            // throw before any match is found.
            foreach (DataRow currentRow in errataTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    errataRow = currentRow;
                    break;
                }
            }
            DataRow markRow = null;
            foreach (DataRow currentRow in markTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    markRow = currentRow;
                    break;
                }
            }

            // GetdsList returns null until some call has stored a list for this testID. The first
            // caller builds the list from the display settings and category names and stores it
            // with adddsList, so later calls for the same test reuse that list instead of building
            // another one.
            List<DataSet> dsList = resultDataFactory_All.GetdsList(testID);
            if (dsList == null)
            {
                QuestionSettingDsListGetter dslGetter = new QuestionSettingDsListGetter();
                dsList = dslGetter.GetQuestionSettingDsList(qse.DisplayQuestionSettingDt,
                                                            qse.GetQuestionCategoryNameList());
                resultDataFactory_All.adddsList(testID, dsList);
            }

            string questionName = "";
            if (qse.DisplayQuestionSettingDt.Rows.Count >= questionNumber)
            {
                questionName = qse.DisplayQuestionSettingDt.Rows[questionNumber - 1][
                    QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
            if (string.IsNullOrEmpty(questionName))
            {
                return "";
            }
            // Questions that are scored together share one DataSet. questionNameList gives the
            // order of the members of the group, and that order is the row index into the
            // correct-answer table used below.
            DataSet ds = getQuestionDs(dsList, questionName);
            if (ds == null)
            {
                return "";
            }
            List<string> questionNameList = QuestionSettingDsListGetter.GetQuestionNamelist(ds);
            QuestionSettingEntity.ScoringTypeEnum scoringType = QuestionSettingDsListGetter.GetScoringTypeEnum(ds);
            DataTable correctAnswerDt = QuestionSettingDsListGetter.GetCorrectAnswerDt(ds);

            switch (scoringType)
            {

                case QuestionSettingEntity.ScoringTypeEnum.normal:
                    // A normal question has a single correct answer, held in the first cell of the
                    // first row.
                    return correctAnswerDt.Rows[0][0].ToString();
                case QuestionSettingEntity.ScoringTypeEnum.MatchFull:
                    // index is the question's place within its group and also selects its
                    // correct-answer row. An empty cell shows the all-correct string. A
                    // single-member group is both first and last, so an answer of 4 shows as
                    // "(4)".
                    int index = questionNameList.IndexOf(questionName);
                    string c = correctAnswerDt.Rows[index][0].ToString();
                    if (c == "") c = ReportItemCreator.AllCorrectAnswerString();
                    if (index == 0) c = "(" + c;
                    if (index == questionNameList.Count - 1) c = c + ")";
                    return c;
                // Same scheme as MatchFull with braces. For example, a two-member group with
                // answers 2 and 5 shows "{2" and "5}".
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                    int index3 = questionNameList.IndexOf(questionName);
                    string c3 = correctAnswerDt.Rows[index3][0].ToString();
                    if (c3 == "") c3 = ReportItemCreator.AllCorrectAnswerString();
                    if (index3 == 0) c3 = "{" + c3;
                    if (index3 == questionNameList.Count - 1) c3 = c3 + "}";
                    return c3;
                // Same scheme with angle brackets. A single-member group with the answer 1 shows
                // "〈1〉".
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                    int index4 = questionNameList.IndexOf(questionName);
                    string c4 = correctAnswerDt.Rows[index4][0].ToString();
                    if (c4 == "") c4 = ReportItemCreator.AllCorrectAnswerString();
                    if (index4 == 0) c4 = "〈" + c4;
                    if (index4 == questionNameList.Count - 1) c4 = c4 + "〉";
                    return c4;
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                    // When the examinee's errata cell parses as true, the examinee's own mark is
                    // shown as the correct answer. When it parses as false, the first
                    // correct-answer row is shown. When it is not "True" or "False", the result is
                    // "". With no mark row for the examinee, the first correct answer is shown.
                    if (markRow != null)
                    {
                        string item1 = markRow[questionName].ToString();
                        bool result1 = false;
                        if (!bool.TryParse(errataRow[questionName].ToString(), out result1))
                        {
                            return "";
                        }
                        if (result1)
                        {
                            return item1;
                        }
                    }
                    return correctAnswerDt.Rows[0][0].ToString();
                // Both plural types join column 0 of every correct-answer row and then remove the
                // "|" separators. For example, rows "1|3" and "2" give "132".
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                    string c7 = "";
                    for (int i = 0; i < correctAnswerDt.Rows.Count; i++)
                    {
                        c7 += correctAnswerDt.Rows[i][0].ToString();
                    }
                    return c7.Replace("|", "");

                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                    // A true errata cell shows the examinee's mark and a false one shows row 0.
                    // Both have "|" removed. With no mark row, row 0 is shown.
                    if (markRow != null)
                    {
                        string item2 = markRow[questionName].ToString();
                        bool result2 = false;
                        if (!bool.TryParse(errataRow[questionName].ToString(), out result2))
                        {
                            return "";
                        }
                        if (result2)
                        {
                            return item2.Replace("|", "");
                        }
                    }
                    return correctAnswerDt.Rows[0][0].ToString().Replace("|", "");

                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    // The cell is the examinee's mark when the errata cell is true, otherwise the
                    // correct-answer row at the member position. It is then bracketed with [ ]
                    // across the group in the same way as the other grouped types. With no mark
                    // row, the correct-answer row is used directly.
                    int index5 = questionNameList.IndexOf(questionName);
                    string c5 = "";
                    if (markRow != null)
                    {
                        string item5 = markRow[questionName].ToString();
                        bool result5 = false;
                        if (!bool.TryParse(errataRow[questionName].ToString(), out result5))
                        {
                            return "";
                        }
                        if (result5)
                        {
                            c5 = item5;
                        }
                        else
                        {
                            c5 = correctAnswerDt.Rows[index5][0].ToString();
                        }
                    }
                    else
                    {
                        c5 = correctAnswerDt.Rows[index5][0].ToString();
                    }
                    if (c5 == "") c5 = ReportItemCreator.AllCorrectAnswerString();
                    if (index5 == 0) c5 = "[" + c5;
                    if (index5 == questionNameList.Count - 1) c5 = c5 + "]";
                    return c5;
                // These three types have no per-question answer to show, so each returns a fixed
                // string from ReportItemCreator.
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                    return ReportItemCreator.AllCorrectAnswerString();
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
                    return ReportItemCreator.AnswerningCorrectAnswersString();
                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
                    return ReportItemCreator.NoMarkString(); ;
                // In this method these types show a dash instead of an answer. GetCorrectAnswer2
                // shows a real value for the questionnaire mark types and the judgeByUser_
                // variants.
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
                    return "‐";;
                // Any scoring type not listed above throws ArgumentOutOfRangeException. Skip is
                // one of these in this method.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gives the same correct-answer lookup as GetCorrectAnswer, but with no group brackets,
        /// and it covers more types. Each grouped member, including the judgeByUser_ variants,
        /// shows its own row. AllCorrectAnswers and AnswerningCorrectAnswers return the full-width
        /// literals "＃" and "＊". The questionnaire mark types show their own row. pointAddition and
        /// Skip show a dash. The lookup steps before the switch are the same as in
        /// GetCorrectAnswer.
        /// </summary>
        public string GetCorrectAnswer2(long testID, int questionNumber, ResultDataFactory_All resultDataFactory_All, long examineeID)
        {
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID,
                                                                     resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qse == null)
            {
                return "";
            }

            DataTable errataTable = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataTable == null)
            {
                return "";
            }
            DataTable markTable = resultDataFactory_All.GetTestMarkValueDataTable(testID);
            if (markTable == null)
            {
                return "";
            }

            DataRow errataRow = null;
            foreach (DataRow currentRow in errataTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    errataRow = currentRow;
                    break;
                }
            }
            DataRow markRow = null;
            foreach (DataRow currentRow in markTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    markRow = currentRow;
                    break;
                }
            }

            List<DataSet> dsList = resultDataFactory_All.GetdsList(testID);
            if (dsList == null)
            {
                QuestionSettingDsListGetter dslGetter = new QuestionSettingDsListGetter();
                dsList = dslGetter.GetQuestionSettingDsList(qse.DisplayQuestionSettingDt,
                                                            qse.GetQuestionCategoryNameList());
                resultDataFactory_All.adddsList(testID, dsList);
            }

            string questionName = "";
            if (qse.DisplayQuestionSettingDt.Rows.Count >= questionNumber)
            {
                questionName = qse.DisplayQuestionSettingDt.Rows[questionNumber - 1][
                    QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
            if (string.IsNullOrEmpty(questionName))
            {
                return "";
            }
            DataSet ds = getQuestionDs(dsList, questionName);
            if (ds == null)
            {
                return "";
            }
            List<string> questionNameList = QuestionSettingDsListGetter.GetQuestionNamelist(ds);
            QuestionSettingEntity.ScoringTypeEnum scoringType = QuestionSettingDsListGetter.GetScoringTypeEnum(ds);
            DataTable correctAnswerDt = QuestionSettingDsListGetter.GetCorrectAnswerDt(ds);

            switch (scoringType)
            {

                case QuestionSettingEntity.ScoringTypeEnum.normal:
                    return correctAnswerDt.Rows[0][0].ToString();
                // Every grouped type, including the four judgeByUser_ variants, shows the row at
                // the member's index with no bracket. An empty row shows the all-correct string.
                // For example, the second member of a group with answers A and B shows "B".
                case QuestionSettingEntity.ScoringTypeEnum.MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
                    int index = questionNameList.IndexOf(questionName);
                    string c = correctAnswerDt.Rows[index][0].ToString();
                    if (c == "") c = ReportItemCreator.AllCorrectAnswerString();
                    return c;
                // Works as in GetCorrectAnswer. A "True" errata cell shows the examinee's mark, an
                // unparsable one gives "", and otherwise the first correct-answer row is shown.
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                    if (markRow != null)
                    {
                        string item1 = markRow[questionName].ToString();
                        bool result1 = false;
                        if (!bool.TryParse(errataRow[questionName].ToString(), out result1))
                        {
                            return "";
                        }
                        if (result1)
                        {
                            return item1;
                        }
                    }
                    return correctAnswerDt.Rows[0][0].ToString();
                // Joins column 0 of all rows and removes "|". Rows "2|4" and "1" give "241".
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                    string c7 = "";
                    for (int i = 0; i < correctAnswerDt.Rows.Count; i++)
                    {
                        c7 += correctAnswerDt.Rows[i][0].ToString();
                    }
                    return c7.Replace("|", "");

                // A "True" errata cell shows the examinee's mark without "|". A "False" cell, or
                // no mark row, shows row 0 without "|". An errata value that is neither gives "".
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                    {
                        if (markRow != null)
                        {
                            string item2 = markRow[questionName].ToString();
                            bool result2 = false;
                            if (!bool.TryParse(errataRow[questionName].ToString(), out result2))
                            {
                                return "";
                            }
                            if (result2)
                            {
                                return item2.Replace("|", "");
                            }
                        }
                        return correctAnswerDt.Rows[0][0].ToString().Replace("|", "");
                    }

                // Chooses the examinee's mark or the correct row at the member index in the same
                // way as GetCorrectAnswer, but returns the value without the [ ] group brackets.
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    int index5 = questionNameList.IndexOf(questionName);
                    string c5 = "";
                    if (markRow != null)
                    {
                        string item5 = markRow[questionName].ToString();
                        bool result5 = false;
                        if (!bool.TryParse(errataRow[questionName].ToString(), out result5))
                        {
                            return "";
                        }

                        if (result5)
                        {
                            c5 = item5;
                        }
                        else
                        {
                            c5 = correctAnswerDt.Rows[index5][0].ToString();
                        }
                    }
                    else
                    {
                        c5 = correctAnswerDt.Rows[index5][0].ToString();
                    }
                    if (c5 == "") c5 = ReportItemCreator.AllCorrectAnswerString();
                    return c5;
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                    return "＃";
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
                    return "＊";
                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
                    return ReportItemCreator.NoMarkString(); ;
                // Both questionnaire mark types show the correct-answer row at the member's index,
                // and show a dash in place of an empty row.
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                    {
                        int index16 = questionNameList.IndexOf(questionName);
                        string c16 = correctAnswerDt.Rows[index16][0].ToString();
                        if (c16 == "") c16 = "‐";
                        return c16;
                    }
                // pointAddition and Skip have no answer to show, so they show a dash.
                case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                    return "‐";;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Returns the points of the question's DataSet: column 1 of row 0 of its score table.
        /// Because row 0 is always used, every member of a group gets the same cell. For the listed
        /// types the cell can be a comma list, and only the part before the first comma is
        /// returned. Every other type returns the cell as it is. The examinee's rows are looked up,
        /// and the method returns "" when either table is null, but neither row decides the result.
        /// </summary>
        public string GetAnswerScore(long testID, int questionNumber, ResultDataFactory_All resultDataFactory_All, long examineeID)
        {
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID,
                                                                     resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qse == null)
            {
                return "";
            }

            DataTable errataTable = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataTable == null)
            {
                return "";
            }
            DataTable markTable = resultDataFactory_All.GetTestMarkValueDataTable(testID);
            if (markTable == null)
            {
                return "";
            }

            DataRow errataRow = null;
            foreach (DataRow currentRow in errataTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    errataRow = currentRow;
                    break;
                }
            }
            DataRow markRow = null;
            foreach (DataRow currentRow in markTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    markRow = currentRow;
                    break;
                }
            }

            List<DataSet> dsList = resultDataFactory_All.GetdsList(testID);
            if (dsList == null)
            {
                dsList =
                    new QuestionSettingDsListGetter().GetQuestionSettingDsList(qse.DisplayQuestionSettingDt,
                                                            qse.GetQuestionCategoryNameList());
                resultDataFactory_All.adddsList(testID, dsList);
            }

            string questionName = "";
            if (qse.DisplayQuestionSettingDt.Rows.Count >= questionNumber)
            {
                questionName = qse.DisplayQuestionSettingDt.Rows[questionNumber - 1][
                    QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
            if (string.IsNullOrEmpty(questionName))
            {
                return "";
            }
            DataSet ds = getQuestionDs(dsList, questionName);
            if (ds == null)
            {
                return "";
            }
            List<string> questionNameList = QuestionSettingDsListGetter.GetQuestionNamelist(ds);
            QuestionSettingEntity.ScoringTypeEnum scoringType = QuestionSettingDsListGetter.GetScoringTypeEnum(ds);
            DataTable scoreDt = QuestionSettingDsListGetter.GetScoreDt(ds);

            switch (scoringType)
            {

                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
                    string item6 = scoreDt.Rows[0][1].ToString();
                    if (string.IsNullOrEmpty(item6))
                    {
                        return "";
                    }
                    // Only the first entry of a comma list is kept. For example, "5,3,1" gives
                    // "5", and a cell with no comma, such as "4", is returned whole.
                    if (item6.Contains(','))
                    {
                        return item6.Substring(0, item6.IndexOf(','));
                    }
                    return item6;
                default:
                    return scoreDt.Rows[0][1].ToString();
            }
        }
        /// <summary>
        /// Returns the score display for a question. The grouped types show their score only on the
        /// first member of the group, inside a bracket that depends on the type, and "" on the
        /// other members. The pairs are these: MatchFull and judgeByUser_MatchFull use ( ).
        /// MatchPartial, judgeByUser_MatchConsecution and judgeByUser_MatchPartialCorrectAnswers
        /// use { }. MatchConsecution and judgeByUser_MatchPartial use 〈 〉. judgeByUser uses [ ].
        /// Plural types list every row's points, joined by commas.
        /// </summary>
        public string GetAnswerScore2(long testID, int questionNumber, ResultDataFactory_All resultDataFactory_All, long examineeID)
        {
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID,
                                                                     resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qse == null)
            {
                return "";
            }

            DataTable errataTable = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataTable == null)
            {
                return "";
            }
            // This method takes markTable from GetTestScoreTable, unlike the other methods. So
            // markRow is the examinee's row of the score table, and markRow[questionName] below
            // reads that table.
            DataTable markTable = resultDataFactory_All.GetTestScoreTable(testID);
            if (markTable == null)
            {
                return "";
            }

            DataRow errataRow = null;
            foreach (DataRow currentRow in errataTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    errataRow = currentRow;
                    break;
                }
            }
            DataRow markRow = null;
            foreach (DataRow currentRow in markTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    markRow = currentRow;
                    break;
                }
            }

            List<DataSet> dsList = resultDataFactory_All.GetdsList(testID);
            if (dsList == null)
            {
                dsList =
                    new QuestionSettingDsListGetter().GetQuestionSettingDsList(qse.DisplayQuestionSettingDt,
                                                            qse.GetQuestionCategoryNameList());
                resultDataFactory_All.adddsList(testID, dsList);
            }

            string questionName = "";
            if (qse.DisplayQuestionSettingDt.Rows.Count >= questionNumber)
            {
                questionName = qse.DisplayQuestionSettingDt.Rows[questionNumber - 1][
                    QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
            if (string.IsNullOrEmpty(questionName))
            {
                return "";
            }
            DataSet ds = getQuestionDs(dsList, questionName);
            if (ds == null)
            {
                return "";
            }
            List<string> questionNameList = QuestionSettingDsListGetter.GetQuestionNamelist(ds);
            QuestionSettingEntity.ScoringTypeEnum scoringType = QuestionSettingDsListGetter.GetScoringTypeEnum(ds);
            DataTable scoreDt = QuestionSettingDsListGetter.GetScoreDt(ds);

            switch (scoringType)
            {

                case QuestionSettingEntity.ScoringTypeEnum.normal:
                    return scoreDt.Rows[0][1].ToString();
                case QuestionSettingEntity.ScoringTypeEnum.MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                    {
                        // Only the group's first member shows anything. For example, in a
                        // three-member group worth 6, the first cell shows "(6)" and the other two
                        // show "". An empty score shows the all-correct string inside the
                        // brackets.
                        int index = questionNameList.IndexOf(questionName);
                        if (index != 0)
                        {
                            return "";
                        }
                        string c = scoreDt.Rows[index][1].ToString();
                        if (c == "") c = ReportItemCreator.AllCorrectAnswerString();
                        return "(" + c + ")";
                    }
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
                    {
                        // Uses the first-member rule of the MatchFull case, with braces. A group
                        // worth 4 shows "{4}" on its first member only.
                        int index3 = questionNameList.IndexOf(questionName);
                        if (index3 != 0)
                        {
                            return "";
                        }
                        string c3 = scoreDt.Rows[index3][1].ToString();
                        if (c3 == "") c3 = ReportItemCreator.AllCorrectAnswerString();
                        return "{" + c3 + "}";
                    }
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                    {
                        // Uses the same first-member rule with angle brackets. A group worth 3
                        // shows "〈3〉" on its first member.
                        int index4 = questionNameList.IndexOf(questionName);
                        if (index4 != 0)
                        {
                            return "";
                        }
                        string c4 = scoreDt.Rows[index4][1].ToString();
                        if (c4 == "") c4 = ReportItemCreator.AllCorrectAnswerString();
                        return "〈" + c4 + "〉";
                    }
                // When the errata cell is "True", the value from the examinee's score-table row is
                // shown. When it is "False", or there is no row, the question's points are shown.
                // Any other errata text gives "".
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                    if (markRow != null)
                    {
                        string item1 = markRow[questionName].ToString();
                        bool result1 = false;
                        if (!bool.TryParse(errataRow[questionName].ToString(), out result1))
                        {
                            return "";
                        }
                        if (result1)
                        {
                            return item1;
                        }
                    }
                    return scoreDt.Rows[0][1].ToString();

                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                    // Joins column 1 of every score row with commas and then removes "|". For
                    // example, rows worth 2, 1 and 1 give "2,1,1".
                    string c7 = scoreDt.Rows[0][1].ToString();
                    for (int i = 1; i < scoreDt.Rows.Count; i++)
                    {
                        c7 = c7 + "," + scoreDt.Rows[i][1].ToString();
                    }
                    return c7.Replace("|", "");

                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                    {
                        if (markRow != null)
                        {
                            string item2 = markRow[questionName].ToString();
                            bool result2 = false;
                            if (!bool.TryParse(errataRow[questionName].ToString(), out result2))
                            {
                                return "";
                            }
                            if (result2)
                            {
                                return item2.Replace("|", "");
                            }
                        }
                        return scoreDt.Rows[0][1].ToString().Replace("|", "");
                    }

                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    {
                        // Uses the first-member rule with [ ]. In that first cell, a "True" errata
                        // cell puts the examinee's score-table value inside the brackets, and
                        // otherwise the group's points go there.
                        int index5 = questionNameList.IndexOf(questionName);
                        if (index5 != 0)
                        {
                            return "";
                        }
                        string c5 = "";
                        if (markRow != null)
                        {
                            string item5 = markRow[questionName].ToString();
                            bool result5 = false;
                            if (!bool.TryParse(errataRow[questionName].ToString(), out result5))
                            {
                                return "";
                            }
                            if (result5)
                            {
                                c5 = item5;
                            }
                            else
                            {
                                c5 = scoreDt.Rows[index5][1].ToString();
                            }
                        }
                        else
                        {
                            c5 = scoreDt.Rows[index5][1].ToString();
                        }
                        if (c5 == "") c5 = ReportItemCreator.AllCorrectAnswerString();
                        return "[" + c5 + "]";
                    }
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
                    {
                        // The fixed-answer types show the points on the first member only, with no
                        // bracket. An empty cell is replaced by the all-correct string.
                        int index13 = questionNameList.IndexOf(questionName);
                        if (index13 != 0)
                        {
                            return "";
                        }
                        string item13 = scoreDt.Rows[index13][1].ToString();
                        if (item13 == "")
                        {
                            item13 = ReportItemCreator.AllCorrectAnswerString();
                        }
                        return item13;
                    }
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                    {
                        // The errata text "Neither" is accepted here as well as "True" and
                        // "False". TryParse leaves result1 false for it, so "Neither" falls
                        // through to the points instead of returning "". The points are then cut
                        // at the first comma, as in GetAnswerScore, so "3,2" gives "3".
                        if (markRow != null)
                        {
                            string item1 = markRow[questionName].ToString();
                            bool result1 = false;
                            if (!bool.TryParse(errataRow[questionName].ToString(), out result1) && errataRow[questionName].ToString() != "Neither")
                            {
                                return "";
                            }
                            if (result1)
                            {
                                return item1;
                            }
                        }
                        string item17 = scoreDt.Rows[0][1].ToString();
                        if (string.IsNullOrEmpty(item17))
                        {
                            return "";
                        }
                        if (item17.Contains(','))
                        {
                            return item17.Substring(0, item17.IndexOf(','));
                        }
                        return item17;
                    }
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                    // These types show the first comma entry of their points cell, or "" when the
                    // cell is empty. For example, "10,5" gives "10".
                    string item16 = scoreDt.Rows[0][1].ToString();
                    if (string.IsNullOrEmpty(item16))
                    {
                        return "";
                    }
                    if (item16.Contains(','))
                    {
                        return item16.Substring(0, item16.IndexOf(','));
                    }
                    return item16;
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                    return "‐";
                default:
                    // Any type not listed above shows the points cell as it is, without removing
                    // commas.
                    return scoreDt.Rows[0][1].ToString();
            }
        }
        /// <summary>
        /// Returns the examinee's score for one question, read from the test score table by
        /// examinee id and question column. The question DataSet and scoring type play no part
        /// here. The result is "" unless exactly one row matches the id and the table has a column
        /// named after the question. The errata and mark tables are still required to be non-null.
        /// </summary>
        public string GetQuestionScore(long testID, int questionNumber, ResultDataFactory_All resultDataFactory_All, long examineeID)
        {
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID,
                                                                     resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qse == null)
            {
                return "";
            }

            DataTable errataTable = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataTable == null)
            {
                return "";
            }
            DataTable markTable = resultDataFactory_All.GetTestMarkValueDataTable(testID);
            if (markTable == null)
            {
                return "";
            }

            DataRow errataRow = null;
            foreach (DataRow currentRow in errataTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    errataRow = currentRow;
                    break;
                }
            }
            DataTable scoreTable = resultDataFactory_All.GetTestScoreTable(testID);
            if (scoreTable == null)
            {
                return "";
            }
            DataRow markRow = null;
            foreach (DataRow currentRow in markTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    markRow = currentRow;
                    break;
                }
            }

            List<DataSet> dsList = resultDataFactory_All.GetdsList(testID);
            if (dsList == null)
            {
                dsList =
                    new QuestionSettingDsListGetter().GetQuestionSettingDsList(qse.DisplayQuestionSettingDt,
                                                            qse.GetQuestionCategoryNameList());
                resultDataFactory_All.adddsList(testID, dsList);
            }

            string questionName = "";
            if (qse.DisplayQuestionSettingDt.Rows.Count >= questionNumber)
            {
                questionName = qse.DisplayQuestionSettingDt.Rows[questionNumber - 1][
                    QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
            if (string.IsNullOrEmpty(questionName))
            {
                return "";
            }
            // DataTable.Select filters on the NAMELISTID column with a numeric comparison built
            // from the id. For example, the id 42 gives the filter "NAMELISTID =42". Zero or
            // several matching rows lead to "" below.
            DataRow[] markColumn = scoreTable.Select("NAMELISTID =" + examineeID.ToString());


            if(markColumn.Length==1 && markColumn[0].Table.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName))
            {
                return markColumn[0][questionName].ToString();
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Returns what the examinee marked for one question, formatted by scoring type. Questions
        /// in the examinee's skip list show a dash before any formatting. Single-answer types show
        /// a multi-mark string when the mark holds more than one answer. Plural types show all
        /// their marks joined together. The listed mark-value types show only their first
        /// character.
        /// </summary>
        public string GetExamineeAnswer(long testID, int questionNumber, ResultDataFactory_All resultDataFactory_All, long examineeID)
        {
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID,
                                                                     resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qse == null)
            {
                return "";
            }

            DataTable errataTable = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataTable == null)
            {
                return "";
            }
            DataTable markTable = resultDataFactory_All.GetTestMarkValueDataTable(testID);
            if (markTable == null)
            {
                return "";
            }

            DataRow errataRow = null;
            foreach (DataRow currentRow in errataTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    errataRow = currentRow;
                    break;
                }
            }
            DataRow markRow = null;
            foreach (DataRow currentRow in markTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    markRow = currentRow;
                    break;
                }
            }

            List<DataSet> dsList = resultDataFactory_All.GetdsList(testID);
            if (dsList == null)
            {
                dsList =
                    new QuestionSettingDsListGetter().GetQuestionSettingDsList(qse.DisplayQuestionSettingDt,
                                                            qse.GetQuestionCategoryNameList());
                resultDataFactory_All.adddsList(testID, dsList);
            }

            string questionName = "";
            if (qse.DisplayQuestionSettingDt.Rows.Count >= questionNumber)
            {
                questionName = qse.DisplayQuestionSettingDt.Rows[questionNumber - 1][
                    QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
            // A question with no column in the mark table, or an examinee without a mark row,
            // gives "" before any row is read.
            if (string.IsNullOrEmpty(questionName) || markRow == null ||
                !markTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName))
            {
                return "";
            }

            List<string> skipColumnNameList = new List<string>();
            if (qse.BigQuestionSettingDt.Rows.Count > 0)
            {
                // A skip list exists only when there are big-question settings. Scorer works out
                // from the examinee's mark row which question columns were skipped, and a skipped
                // question shows a dash whatever its mark cell holds.
                var scorer = new QuestionSettingBL.Scorer(qse);
                skipColumnNameList = scorer.GetSkipColumnNameList(markRow);
                if (skipColumnNameList.Contains(questionName))
                {
                    return "‐";
                }
            }
            string markValue = markRow[questionName].ToString();
            DataSet ds = getQuestionDs(dsList, questionName);
            QuestionSettingEntity.ScoringTypeEnum scoringType = QuestionSettingDsListGetter.GetScoringTypeEnum(ds);
            DataTable correctAnswerDt = QuestionSettingDsListGetter.GetCorrectAnswerDt(ds);
            switch (scoringType)
            {

                case QuestionSettingEntity.ScoringTypeEnum.normal:
                case QuestionSettingEntity.ScoringTypeEnum.MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
                    {
                        // A "|" in a single-answer mark means more than one mark was made. That
                        // check runs before the empty check. For example, "2|4" shows the
                        // multi-mark string, "" shows the no-mark string and "3" shows "3".
                        if (markValue.Contains('|'))
                        {
                            return ReportItemCreator.MultiMarkString();
                        }
                        if (string.IsNullOrEmpty(markValue))
                        {
                            return ReportItemCreator.NoMarkString();
                        }
                        return markValue;
                        
                    }
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                    {
                        // Plural types allow several marks, so the separators are only removed.
                        // For example, "1|3" shows "13", and an empty mark shows the no-mark
                        // string.
                        if (string.IsNullOrEmpty(markValue))
                        {
                            return ReportItemCreator.NoMarkString();
                        }
                        return markValue.Replace("|", "");

                    }
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                    {
                        // An empty mark gives "" instead of the no-mark string. Otherwise only the
                        // first character is kept, so "4" stays "4" and "4|2" shows "4".
                        if (string.IsNullOrEmpty(markValue))
                        {
                            return "";
                        }
                        return markValue.Substring(0,1);
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Returns the first DataSet in list order whose question-name list contains the name, or
        /// null when none does. A name listed in two DataSets resolves to the earlier one.
        /// </summary>
        private DataSet getQuestionDs(List<DataSet> dsList, string questionName)
        {
            foreach (DataSet ds in dsList)
            {
                List<string> qNameList = QuestionSettingDsListGetter.GetQuestionNamelist(ds);
                if (qNameList.Contains(questionName))
                {
                    return ds;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the percentage of correct answers to the question's group across every examinee
        /// in the errata table, as decimal text with no rounding. For example, 3 correct and 1
        /// wrong give "75", and 1 correct and 2 wrong give a long decimal beginning "33.333". The
        /// counts come from CorrectAnswerCount, which is given the group's member names and the
        /// scoring type.
        /// </summary>
        public string GetCorrectAnswerRate(long testID, int questionNumber, ResultDataFactory_All resultDataFactory_All, long examineeID)
        {
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID,
                                                                     resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qse == null)
            {
                return "";
            }

            DataTable errataTable = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataTable == null)
            {
                return "";
            }
            DataTable markTable = resultDataFactory_All.GetTestMarkValueDataTable(testID);
            if (markTable == null)
            {
                return "";
            }

            DataRow errataRow = null;
            foreach (DataRow currentRow in errataTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    errataRow = currentRow;
                    break;
                }
            }
            DataRow markRow = null;
            foreach (DataRow currentRow in markTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    markRow = currentRow;
                    break;
                }
            }

            List<DataSet> dsList = resultDataFactory_All.GetdsList(testID);
            if (dsList == null)
            {
                QuestionSettingDsListGetter dslGetter = new QuestionSettingDsListGetter();
                dsList = dslGetter.GetQuestionSettingDsList(qse.DisplayQuestionSettingDt,
                                                            qse.GetQuestionCategoryNameList());
                resultDataFactory_All.adddsList(testID, dsList);
            }

            string questionName = "";
            if (qse.DisplayQuestionSettingDt.Rows.Count >= questionNumber)
            {
                questionName = qse.DisplayQuestionSettingDt.Rows[questionNumber - 1][
                    QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
            if (string.IsNullOrEmpty(questionName))
            {
                return "";
            }
            DataSet ds = getQuestionDs(dsList, questionName);
            if (ds == null)
            {
                return "";
            }
            QuestionSettingEntity.ScoringTypeEnum scoringType = QuestionSettingDsListGetter.GetScoringTypeEnum(ds);
            DataTable correctAnswerDt = QuestionSettingDsListGetter.GetCorrectAnswerDt(ds);
            List<string> questionNameList = QuestionSettingDsListGetter.GetQuestionNamelist(ds);

            switch (scoringType)
            {

                case QuestionSettingEntity.ScoringTypeEnum.normal:
                case QuestionSettingEntity.ScoringTypeEnum.MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                    {
                        int correctCnt = CorrectAnswerCount.GetCorrectAnswerCount(errataTable, questionNameList, true, scoringType);
                        int missCnt = CorrectAnswerCount.GetCorrectAnswerCount(errataTable, questionNameList, false, scoringType);
                        int allCnt = correctCnt + missCnt;

                        decimal rate = 0;
                        // Zero correct answers gives 0 without dividing, and the allCnt guard
                        // keeps the division from running on an empty table.
                        if (allCnt > 0 && correctCnt > 0)
                        {
                            rate = (decimal)correctCnt / (decimal)(allCnt) * 100;
                        }
                        return rate.ToString();
                    }
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
                    {
                        // For partial types, the denominator also counts the entries of
                        // GetCorrectCountDictionary for keys 1 through the member count minus 1.
                        // Each of those keys must exist or the indexer throws. For example, a
                        // three-member group with entries 2 and 1, 4 correct and 1 miss gives 4 /
                        // (4 + 1 + 3) * 100 = 50.
                        int cnt1 = questionNameList.Count;
                        int correctCnt1 = CorrectAnswerCount.GetCorrectAnswerCount(errataTable, questionNameList, true, scoringType);
                        int missCnt1 = CorrectAnswerCount.GetCorrectAnswerCount(errataTable, questionNameList, false, scoringType);
                        Dictionary<int, int> rate1 = CorrectAnswerCount.GetCorrectCountDictionary(errataTable, questionNameList);

                        int notCorrectCnt = 0;
                        for (int j = 1; j < cnt1; j++)
                        {
                            notCorrectCnt = notCorrectCnt + rate1[j];
                        }

                        int allCnt = correctCnt1 + missCnt1 + notCorrectCnt;
                        decimal rate = 0;
                        if (allCnt > 0 && correctCnt1 > 0)
                        {
                            rate = (decimal)correctCnt1 / (decimal)(allCnt) * 100;
                        }

                        return rate.ToString();
                    }
                // Skip questions have no rate, so the result is a dash.
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                    {
                        return "‐";
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }



        //正解不正解の棒グラフ枠のぶん
        public bool GetDrawAnswerString(long testID, int questionNumber, ResultDataFactory_All resultDataFactory_All, long examineeID)
        {
            // Returns true when the examinee's answer to this question is not correct, and false
            // when it is correct. It also returns false when a table, the question name or its
            // DataSet is missing, and when the question is of type Skip. Only the errata cell
            // decides the result; the mark row and correct answers play no part in it.
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID,
                                                                     resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qse == null)
            {
                return false;
            }

            DataTable errataTable = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataTable == null)
            {
                return false;
            }
            DataTable markTable = resultDataFactory_All.GetTestMarkValueDataTable(testID);
            if (markTable == null)
            {
                return false;
            }

            DataRow errataRow = null;
            foreach (DataRow currentRow in errataTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    errataRow = currentRow;
                    break;
                }
            }
            DataRow markRow = null;
            foreach (DataRow currentRow in markTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    markRow = currentRow;
                    break;
                }
            }

            List<DataSet> dsList = resultDataFactory_All.GetdsList(testID);
            if (dsList == null)
            {
                QuestionSettingDsListGetter dslGetter = new QuestionSettingDsListGetter();
                dsList = dslGetter.GetQuestionSettingDsList(qse.DisplayQuestionSettingDt,
                                                            qse.GetQuestionCategoryNameList());
                resultDataFactory_All.adddsList(testID, dsList);
            }

            string questionName = "";
            if (qse.DisplayQuestionSettingDt.Rows.Count >= questionNumber)
            {
                questionName = qse.DisplayQuestionSettingDt.Rows[questionNumber - 1][
                    QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
            if (string.IsNullOrEmpty(questionName))
            {
                return false;
            }
            DataSet ds = getQuestionDs(dsList, questionName);
            if (ds == null)
            {
                return false;
            }
            QuestionSettingEntity.ScoringTypeEnum scoringType = QuestionSettingDsListGetter.GetScoringTypeEnum(ds);
            if (scoringType == QuestionSettingEntity.ScoringTypeEnum.Skip)
            {
                return false;
            }
            DataTable correctAnswerDt = QuestionSettingDsListGetter.GetCorrectAnswerDt(ds);
            List<string> questionNameList = QuestionSettingDsListGetter.GetQuestionNamelist(ds);
            
            bool result;
            // Any errata value that is not "True" or "False", such as an empty cell, counts as not
            // correct and gets the mark, and so does an examinee without an errata row.
            if (errataRow == null || !bool.TryParse(errataRow[questionName].ToString(), out result))
            {
                return true;
            }
            return !result;
        }

        //下位率のグラフのときに×マークを描くものを指示

        public bool GetFalseAndRate50Over(long testID, int questionNumber, ResultDataFactory_All resultDataFactory_All, long examineeID)
        {
            // Returns true only when the examinee's answer is not correct and the question's
            // correct rate across all examinees is 50 percent or more. A correct examinee returns
            // false before any counting. The rate is worked out as in GetCorrectAnswerRate, with
            // one difference: judgeByUser_MatchConsecution is counted in the plain group here. As
            // a result, the rate this method tests for that type can differ from the one
            // GetCorrectAnswerRate returns.
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID,
                                                                     resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qse == null)
            {
                return false;
            }

            DataTable errataTable = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataTable == null)
            {
                return false;
            }
            DataTable markTable = resultDataFactory_All.GetTestMarkValueDataTable(testID);
            if (markTable == null)
            {
                return false;
            }

            DataRow errataRow = null;
            foreach (DataRow currentRow in errataTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    errataRow = currentRow;
                    break;
                }
            }
            DataRow markRow = null;
            foreach (DataRow currentRow in markTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    markRow = currentRow;
                    break;
                }
            }

            List<DataSet> dsList = resultDataFactory_All.GetdsList(testID);
            if (dsList == null)
            {
                QuestionSettingDsListGetter dslGetter = new QuestionSettingDsListGetter();
                dsList = dslGetter.GetQuestionSettingDsList(qse.DisplayQuestionSettingDt,
                                                            qse.GetQuestionCategoryNameList());
                resultDataFactory_All.adddsList(testID, dsList);
            }

            string questionName = "";
            if (qse.DisplayQuestionSettingDt.Rows.Count >= questionNumber)
            {
                questionName = qse.DisplayQuestionSettingDt.Rows[questionNumber - 1][
                    QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
            if (string.IsNullOrEmpty(questionName))
            {
                return false;
            }
            DataSet ds = getQuestionDs(dsList, questionName);
            if (ds == null)
            {
                return false;
            }
            QuestionSettingEntity.ScoringTypeEnum scoringType = QuestionSettingDsListGetter.GetScoringTypeEnum(ds);
            DataTable correctAnswerDt = QuestionSettingDsListGetter.GetCorrectAnswerDt(ds);
            List<string> questionNameList = QuestionSettingDsListGetter.GetQuestionNamelist(ds);

            bool result;
            // An errata value that cannot be parsed, or no errata row for the examinee, is treated
            // as not correct. A correct examinee returns false before any counting.
            if (errataRow == null || !bool.TryParse(errataRow[questionName].ToString(), out result))
            {
                result = false;
            }
            if (result)
            {
                return false;
            }
            decimal rate = 0;
            switch (scoringType)
            {

                case QuestionSettingEntity.ScoringTypeEnum.normal:
                case QuestionSettingEntity.ScoringTypeEnum.MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                    {
                        // The rate for the plain group is correct divided by correct plus miss.
                        // For example, 6 correct and 4 miss give 60, so a wrong examinee gets
                        // true.
                        int correctCnt = CorrectAnswerCount.GetCorrectAnswerCount(errataTable, questionNameList, true,scoringType);
                        int missCnt = CorrectAnswerCount.GetCorrectAnswerCount(errataTable, questionNameList, false,scoringType);
                        int nomarkCnt = NomarkCounter.GetNomarkAnswerCount(markTable, questionNameList, scoringType, qse);
                        int missMarkCnt = missCnt - nomarkCnt;
                        int allCnt = correctCnt + missCnt;

                        if (allCnt > 0 && correctCnt > 0)
                        {
                            rate = (decimal)correctCnt / (decimal)(allCnt) * 100;
                        }
                        break;
                    }
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
                    {
                        int cnt1 = questionNameList.Count;
                        int correctCnt1 = CorrectAnswerCount.GetCorrectAnswerCount(errataTable, questionNameList, true,scoringType);
                        int missCnt1 = CorrectAnswerCount.GetCorrectAnswerCount(errataTable, questionNameList, false,scoringType);
                        int nomarkCnt = NomarkCounter.GetNomarkAnswerCount(markTable, questionNameList, scoringType, qse);
                        int missMarkCnt = missCnt1 - nomarkCnt;
                        Dictionary<int, int> rate1 = CorrectAnswerCount.GetCorrectCountDictionary(errataTable, questionNameList);

                        // The partial types use the same extra denominator as
                        // GetCorrectAnswerRate: the dictionary entries for keys 1 through the
                        // member count minus 1.
                        int notCorrectCnt = 0;
                        for (int j = 1; j < cnt1; j++)
                        {
                            notCorrectCnt = notCorrectCnt + rate1[j];
                        }

                        int allCnt = correctCnt1 + missCnt1 + notCorrectCnt;
                        if (allCnt > 0 && correctCnt1 > 0)
                        {
                            rate = (decimal)correctCnt1 / (decimal)(allCnt) * 100;
                        }
                        break;
                    }
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The comparison is inclusive, so exactly 5 correct out of 10 gives a rate of 50 and
            // returns true. A rate of 0 never passes.
            return rate >= 50;
        }


        /// <summary>
        /// Sums the points of every question the examinee skipped, with each question worth column
        /// 1 of row 0 of its score table. For example, skipped questions worth 2 and 3 give 5.
        /// Nothing is skipped when there are no big-question settings or the examinee has no mark
        /// row, so the result is 0.
        /// </summary>
        public decimal GetNotSelectScore(long testID, ResultDataFactory_All resultDataFactory_All, long examineeID)
        {
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID,
                                                                     resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qse == null)
            {
                return 0;
            }

            DataTable errataTable = resultDataFactory_All.GetTestErrataDataTable(testID);
            if (errataTable == null)
            {
                return 0;
            }
            DataTable markTable = resultDataFactory_All.GetTestMarkValueDataTable(testID);
            if (markTable == null)
            {
                return 0;
            }

            DataRow errataRow = null;
            foreach (DataRow currentRow in errataTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    errataRow = currentRow;
                    break;
                }
            }
            DataRow markRow = null;
            foreach (DataRow currentRow in markTable.Rows)
            {
                if (long.Parse(currentRow[NamelistEntity.GetColumnName_displayDt_Id()].ToString()) == examineeID)
                {
                    markRow = currentRow;
                    break;
                }
            }

            List<DataSet> dsList = resultDataFactory_All.GetdsList(testID);
            if (dsList == null)
            {
                QuestionSettingDsListGetter dslGetter = new QuestionSettingDsListGetter();
                dsList = dslGetter.GetQuestionSettingDsList(qse.DisplayQuestionSettingDt,
                                                            qse.GetQuestionCategoryNameList());
                resultDataFactory_All.adddsList(testID, dsList);
            }

            string questionName = "";
            decimal all = 0;
            // Walks every display row in order. An empty question name on any row returns 0 for
            // the whole sum, and so does a skipped question whose DataSet cannot be found. Points
            // added before that are dropped.
            for (int i = 0; i < qse.DisplayQuestionSettingDt.Rows.Count; i++)
            {
                questionName = qse.DisplayQuestionSettingDt.Rows[i][
                    QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                if (string.IsNullOrEmpty(questionName))
                {
                    return 0;
                }

                List<string> skipName = new List<string>();
                if (qse.BigQuestionSettingDt.Rows.Count > 0 && markRow != null)
                {
                    // The skip list depends only on qse and markRow, so each pass rebuilds the
                    // same list. Only questions in that list add their points.
                    var scorer = new QuestionSettingBL.Scorer(qse);
                    skipName = scorer.GetSkipColumnNameList(markRow);
                    if (skipName.Contains(questionName))
                    {
                        DataSet ds = getQuestionDs(dsList, questionName);
                        if (ds == null)
                        {
                            return 0;
                        }
                        List<string> questionNameList = QuestionSettingDsListGetter.GetQuestionNamelist(ds);
                        QuestionSettingEntity.ScoringTypeEnum scoringType = QuestionSettingDsListGetter.GetScoringTypeEnum(ds);
                        DataTable scoreDt = QuestionSettingDsListGetter.GetScoreDt(ds);
                        // A comma list counts its first entry, as GetAnswerScore shows it; an empty
                        // cell adds nothing.
                        string points = scoreDt.Rows[0][1].ToString().Split(',')[0];
                        if (points != "")
                        {
                            all += decimal.Parse(points);
                        }
                    }
                }
            }
            return all;
        }

        /// <summary>
        /// Returns the name on the 1-based display row, or "" when the number is past the last row.
        /// It does not touch the DataSet cache.
        /// </summary>
        public string GetQuestionName(long testID, int questionNumber, ResultDataFactory_All resultDataFactory_All)
        {
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID,
                                                                     resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qse == null)
            {
                return "";
            }
            string questionName = "";
            if (qse.DisplayQuestionSettingDt.Rows.Count >= questionNumber)
            {
                questionName = qse.DisplayQuestionSettingDt.Rows[questionNumber - 1][
                    QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
            if (string.IsNullOrEmpty(questionName))
            {
                return "";
            }
            return questionName;
        }



        public string GetScoringType(long testID, int questionNumber, ResultDataFactory_All resultDataFactory_All, string correctAnswer)
        {
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID,
                                                                     resultDataFactory_All.GetQuestionSettingEntityList(testID));
            if (qse == null)
            {
                return "";
            }

            // Builds and stores the DataSet list on first use, as the other methods do, because
            // the scoring type is read from the question's DataSet.
            List<DataSet> dsList = resultDataFactory_All.GetdsList(testID);
            if (dsList == null)
            {
                QuestionSettingDsListGetter dslGetter = new QuestionSettingDsListGetter();
                dsList = dslGetter.GetQuestionSettingDsList(qse.DisplayQuestionSettingDt,
                                                            qse.GetQuestionCategoryNameList());
                resultDataFactory_All.adddsList(testID, dsList);
            }

            string questionName = "";
            if (qse.DisplayQuestionSettingDt.Rows.Count >= questionNumber)
            {
                questionName = qse.DisplayQuestionSettingDt.Rows[questionNumber - 1][
                    QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
            }
            if (string.IsNullOrEmpty(questionName))
            {
                return "";
            }
            DataSet ds = getQuestionDs(dsList, questionName);
            if (ds == null)
            {
                return "";
            }
       
            QuestionSettingEntity.ScoringTypeEnum scoreingType = QuestionSettingDsListGetter.GetScoringTypeEnum(ds);


            // The display text for the type comes from ScoringTypeName, which also receives the
            // correctAnswer string passed in by the caller.
            return ScoringTypeName.GetScoringTypeNameForReportItem2(scoreingType, correctAnswer);
        }
    }
}
