/*
 * Turns a flat display table of question settings into a list of DataSets, one for each scoring
 * group. A group starts at a row whose scoring type is not filtered out, and takes in the
 * consecutive repeat rows that follow it. GetDatarowList finds the group's rows. Seven Create
 * helpers then each build one named table from those rows and the start row's scoring type:
 * question names, scoring type, score, score down, partial score, correct answer and category. The
 * static getters at the end read the tables back by name, so the names given in the Create methods
 * must stay in step with them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Definition.QuestionSetting
{
    /// <summary>
    ///     QuestionSettingDsのListを作成するクラス。
    /// </summary>
    public class QuestionSettingDsListGetter
    {
        /// <summary>
        ///     表示用の問題設定データテーブルから,QuestionSettingDsのリストを作成する。
        /// </summary>
        /// <param name="displayQuestionSettingDt">表示用問題設定データテーブル</param>
        /// <returns>QuestionSettingDsのリスト</returns>
        public List<DataSet> GetQuestionSettingDsList(DataTable displayQuestionSettingDt, List<string> questionCategoryNameList)
        {
            // Walks the display table with a hand-moved index, and each pass either skips one row
            // or uses up a whole group. For example, with row types [normal, repeat, repeat, none,
            // markScore], index 0 forms a group of three rows and i jumps to 3. Row 3 (none) is
            // skipped, and row 4 forms a one-row group, giving two DataSets.
            List<DataSet> questionSettingDsList = new List<DataSet>();

            int i = 0;
            while (i < displayQuestionSettingDt.Rows.Count)
            {
                DataRow dr = displayQuestionSettingDt.Rows[i];
                // The scoring type column holds integer text, so int.Parse throws on empty or
                // non-numeric text. The enum cast does not check the value, so a number outside
                // the enum passes the filter and later reaches the default case in CreateScoreDt,
                // which throws ArgumentOutOfRangeException.
                QuestionSettingEntity.ScoringTypeEnum scoringType =
                    (QuestionSettingEntity.ScoringTypeEnum)int.Parse(
                        dr[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

                // 採点タイプが「なし」の場合は飛ばす
                if (!(scoringType != QuestionSettingEntity.ScoringTypeEnum.none
                      && scoringType != QuestionSettingEntity.ScoringTypeEnum.Skip
                      && scoringType != QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse
                      && scoringType != QuestionSettingEntity.ScoringTypeEnum.repeat)
                    || (scoringType == QuestionSettingEntity.ScoringTypeEnum.markScoreAdd
                        && (dr[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString().Length == 0
                            || double.Parse(dr[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString()) == 0)))
                {
                    // 次の行を読みに進める。
                    i++;
                    // Rows are skipped when the type is none, Skip, digiRakuQuestionnaireNotUse or
                    // repeat. A markScoreAdd row is also skipped when its score text is empty or
                    // parses to 0; for example, "0.0" is skipped, and double.Parse throws on other
                    // non-numeric text. A repeat row only joins a group when it directly follows a
                    // start row, so repeat rows after a skipped row are dropped one at a time
                    // here.
                    continue;
                }

                // The returned list always holds at least the start row, so the index below always
                // moves forward and the loop ends.
                List<DataRow> drList = GetDatarowList(displayQuestionSettingDt, i);

                // Every table is built from the same group rows, and the scoring type of the start
                // row applies to the repeat rows too. Most helpers read group-wide values such as
                // the score only from drList[0].
                DataSet questionSettingDs = new DataSet();
                questionSettingDs.Tables.Add(CreateQuestionNameDt(drList));
                questionSettingDs.Tables.Add(CreateScoringTypeDt(scoringType));
                questionSettingDs.Tables.Add(CreateScoreDt(drList, scoringType));
                questionSettingDs.Tables.Add(CreateScoreDownDt(drList, scoringType));
                questionSettingDs.Tables.Add(CreatePartialPartialScoreDt(drList, scoringType));
                questionSettingDs.Tables.Add(CreateCorrectAnswerDt(drList, scoringType));
                questionSettingDs.Tables.Add(CreateCategoryDt(drList, questionCategoryNameList));
                questionSettingDsList.Add(questionSettingDs);

                // Moves past the whole group, so its trailing repeat rows are never looked at
                // again as possible start rows.
                i += drList.Count;
            }

            return questionSettingDsList;
        }

        /// <summary>
        ///     QuestionSettingDsのListを作成する。
        /// </summary>
        public List<DataSet> GetQuestionSettingDsList_WithoutABCScoring(DataTable displayQuestionSettingDt,
            List<string> questionCategoryNameList)
        {
            // Same walk as GetQuestionSettingDsList, except that judgeByUser_ABCScoring rows are
            // also skipped, so they produce no DataSet. Any repeat rows after such a row are then
            // skipped one at a time as well, because repeat is also in the skip set.
            List<DataSet> questionSettingDsList = new List<DataSet>();

            int i = 0;
            while (i < displayQuestionSettingDt.Rows.Count)
            {
                DataRow dr = displayQuestionSettingDt.Rows[i];
                QuestionSettingEntity.ScoringTypeEnum scoringType =
                    (QuestionSettingEntity.ScoringTypeEnum)int.Parse(
                        dr[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

                // 採点タイプが「なし」の場合は飛ばす
                if (!(scoringType != QuestionSettingEntity.ScoringTypeEnum.none
                      && scoringType != QuestionSettingEntity.ScoringTypeEnum.Skip
                      && scoringType != QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse
                      && scoringType != QuestionSettingEntity.ScoringTypeEnum.repeat
                      && scoringType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring)
                    || (scoringType == QuestionSettingEntity.ScoringTypeEnum.markScoreAdd
                        && (dr[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString().Length == 0
                            || double.Parse(dr[QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString()) == 0)))
                {
                    // 次の行を読みに進める。
                    i++;
                    continue;
                }

                List<DataRow> drList = GetDatarowList(displayQuestionSettingDt, i);

                DataSet questionSettingDs = new DataSet();
                questionSettingDs.Tables.Add(CreateQuestionNameDt(drList));
                questionSettingDs.Tables.Add(CreateScoringTypeDt(scoringType));
                questionSettingDs.Tables.Add(CreateScoreDt(drList, scoringType));
                questionSettingDs.Tables.Add(CreateScoreDownDt(drList, scoringType));
                questionSettingDs.Tables.Add(CreatePartialPartialScoreDt(drList, scoringType));
                questionSettingDs.Tables.Add(CreateCorrectAnswerDt(drList, scoringType));
                questionSettingDs.Tables.Add(CreateCategoryDt(drList, questionCategoryNameList));
                questionSettingDsList.Add(questionSettingDs);

                i += drList.Count;
            }

            return questionSettingDsList;
        }

        /// <summary>
        ///     displayQuestionSettingDtから,連続した一連の採点タイプのDataRowが並んだリストを作成する。
        /// </summary>
        /// <param name="startRowNum">DataRowが存在するdisplayQuestionSettingDtの行数</param>
        private List<DataRow> GetDatarowList(DataTable displayQuestionSettingDt, int startRowNum)
        {
            // Precondition: startRowNum is less than Rows.Count, or the indexer throws. The start
            // row is added whatever its type, and then consecutive repeat rows are collected. For
            // example, with startRowNum 2, rows 3 and 4 as repeat and row 5 as normal, rows 2, 3
            // and 4 are returned.
            List<DataRow> drList = new List<DataRow>();

            int i = startRowNum;
            DataRow dr = displayQuestionSettingDt.Rows[i];
            QuestionSettingEntity.ScoringTypeEnum scoringType =
                (QuestionSettingEntity.ScoringTypeEnum)int.Parse(
                    dr[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

            //採点タイプがrepeat以外だった場合それのみを
            //採点タイプがrepeatだった場合は,連続した採点タイプがrepeatの行も含める。
            drList.Add(dr);

            i = startRowNum + 1;
            while (i < displayQuestionSettingDt.Rows.Count)
            {
                dr = displayQuestionSettingDt.Rows[i];
                scoringType =
                    (QuestionSettingEntity.ScoringTypeEnum)int.Parse(
                        dr[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

                if (scoringType == QuestionSettingEntity.ScoringTypeEnum.repeat)
                {
                    drList.Add(dr);
                    i++;
                }
                else
                {
                    // The first row that is not repeat ends the group, and that row becomes the
                    // caller's next start candidate.
                    break;
                }
            }

            return drList;
        }

        private DataTable CreateQuestionNameDt(List<DataRow> drList)
        {
            // The table and its single column are both named "設問名", which GetQuestionNameDt looks
            // up. There is one row for each group row, in display order, so repeat rows add extra
            // names.
            DataTable questionNameDt = new DataTable("設問名");

            questionNameDt.Columns.Add("設問名");

            for (int i = 0; i < drList.Count; i++)
            {
                DataRow newDr = questionNameDt.NewRow();
                newDr[0] = drList[i][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()];
                questionNameDt.Rows.Add(newDr);
            }

            return questionNameDt;
        }

        private DataTable CreateScoringTypeDt(QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            DataTable scoringTypeDt = new DataTable("ScoringType");
            // The column is typed Int32, so the cell holds a boxed int, which GetScoringTypeEnum
            // casts back to the enum.
            scoringTypeDt.Columns.Add("scoringType", Type.GetType("System.Int32"));

            DataRow newDr = scoringTypeDt.NewRow();
            newDr[0] = (int)scoringType;
            scoringTypeDt.Rows.Add(newDr);

            return scoringTypeDt;
        }

        private DataTable CreateScoreDt(List<DataRow> drList, QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            // Column 0, correctCount, links a number of correct items to a score. Score columns
            // named score0, score1 and so on follow it, so scoreN sits at column index N+1. How
            // many columns and rows there are depends on the scoring type.
            DataTable scoreDt = new DataTable("Score");

            scoreDt.Columns.Add("correctCount");

            switch (scoringType)
            {
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                case QuestionSettingEntity.ScoringTypeEnum.MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
                case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                case QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
                case QuestionSettingEntity.ScoringTypeEnum.numMark:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:

                    // One row: correctCount 1, with the start row's score text copied as is.
                    scoreDt.Columns.Add("score0");

                    DataRow scoreDr = scoreDt.NewRow();
                    scoreDr[0] = 1;
                    scoreDr[1] = drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                    scoreDt.Rows.Add(scoreDr);
                    break;

                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:

                    // For the judgeByUser match types, the score cell holds two parts split by the
                    // GetDelimiter_Comma character. Only the first part is used here, and
                    // CreatePartialPartialScoreDt reads the second. If the delimiter is a comma,
                    // "10,5" stores 10 here.
                    scoreDt.Columns.Add("score0");

                    DataRow scoreDrJudgeByUser = scoreDt.NewRow();
                    scoreDrJudgeByUser[0] = 1;
                    scoreDrJudgeByUser[1] =
                        drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString()
                            .Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()))
                            .First();
                    scoreDt.Rows.Add(scoreDrJudgeByUser);
                    break;

                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:

                    scoreDt.Columns.Add("score0");

                    // The start row's score is a per-item score: row k gets correctCount k and
                    // score k times that value, one row per group row. For example, a base of 2
                    // with three group rows gives (1,2), (2,4), (3,6). decimal.Parse throws on
                    // empty text.
                    decimal tempScore =
                        decimal.Parse(drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString());

                    for (int i = 0; i < drList.Count; i++)
                    {
                        DataRow newDr = scoreDt.NewRow();
                        newDr[0] = i + 1;
                        newDr[1] = tempScore * (i + 1);
                        scoreDt.Rows.Add(newDr);
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:

                    scoreDt.Columns.Add("score0");

                    string[] splitScoreDrJudgeByUser1 =
                        drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString()
                            .Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                    // Same scaling as MatchPartial, but the base is only the first delimited part
                    // of the score, so "2,1" with two rows gives (1,2), (2,4).
                    decimal tempScoreJudgeByUser = decimal.Parse(splitScoreDrJudgeByUser1[0]);

                    for (int i = 0; i < drList.Count; i++)
                    {
                        DataRow newDr = scoreDt.NewRow();
                        newDr[0] = i + 1;
                        newDr[1] = tempScoreJudgeByUser * (i + 1);
                        scoreDt.Rows.Add(newDr);
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers:

                    scoreDt.Columns.Add("score0");

                    // Counts go down: group row i gets correctCount drList.Count - i and its own
                    // score text. Three rows therefore map counts 3, 2 and 1 to the scores of rows
                    // 0, 1 and 2.
                    for (int i = 0; i < drList.Count; i++)
                    {
                        DataRow newDr = scoreDt.NewRow();
                        newDr[0] = drList.Count - i;
                        newDr[1] = drList[i][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                        scoreDt.Rows.Add(newDr);
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
                    scoreDt.Columns.Add("score0");

                    // Same countdown as MatchPartialCorrectAnswers, keeping only the first
                    // delimited part of each row's score.
                    for (int i = 0; i < drList.Count; i++)
                    {
                        DataRow newDr = scoreDt.NewRow();
                        newDr[0] = drList.Count - i;
                        newDr[1] = drList[i][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString()
                            .Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()))
                            .First();
                        scoreDt.Rows.Add(newDr);
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:

                    scoreDt.Columns.Add("score0");

                    // The rows come from the delimited parts of the start row's score, not from
                    // the group rows, and they are read in reverse. correctCount i+1 takes part
                    // score.Length-(i+1), so with comma delimiters "6,4,2" gives (1,2), (2,4),
                    // (3,6).
                    string[] score = drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString()
                            .Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));

                    for (int i = 0; i < score.Length; i++)
                    {
                        DataRow newDr = scoreDt.NewRow();
                        newDr[0] = i + 1;
                        newDr[1] = score[score.Length - (i + 1)];
                        scoreDt.Rows.Add(newDr);
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:

                    // The delimited scores are parsed to decimals and sorted ascending. One score
                    // column is added for each part, and a single row is filled from the end of
                    // the sorted list: index i goes to column Count - i. For example, "3,5,1"
                    // sorts to [1,3,5] and gives the row 1, 5, 3, 1, so score0 always holds the
                    // highest value.
                    string[] rows =
                        drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString()
                            .Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                    List<decimal> scores = new List<decimal>();
                    foreach (var row in rows)
                    {
                        scores.Add(decimal.Parse(row));
                    }
                    scores.Sort();

                    for (int i = 0; i < rows.Length; i++)
                    {
                        scoreDt.Columns.Add("score" + i.ToString());
                    }
                    DataRow workDr = scoreDt.NewRow();
                    workDr[0] = 1;
                    for (int i = scores.Count - 1; i >= 0; i--)
                    {
                        workDr[scores.Count - i] = scores[i];
                    }
                    scoreDt.Rows.Add(workDr);

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:

                    // The number of score columns is the number of delimited parts in the start
                    // row's correct answer. Every column gets the same, unsplit score text of the
                    // start row.
                    string[] column =
                        drList[0][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString()
                            .Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));

                    for (int i = 0; i < column.Length; i++)
                    {
                        scoreDt.Columns.Add("score" + i.ToString());
                    }

                    DataRow drs = scoreDt.NewRow();
                    drs[0] = 1;

                    for (int i = 0; i < column.Length; i++)
                    {
                        drs[i + 1] = drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                    }

                    scoreDt.Rows.Add(drs);

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice:

                    // The column count comes from the start row's correct answer split on the
                    // comma delimiter. Each column receives the start row's whole score text
                    // without splitting, including any second part.
                    string[] judgeByUser_column =
                        drList[0][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString().Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));

                    for (int i = 0; i < judgeByUser_column.Length; i++)
                    {
                        scoreDt.Columns.Add("score" + i.ToString());
                    }

                    DataRow judgeByUser_drs = scoreDt.NewRow();
                    judgeByUser_drs[0] = 1;

                    for (int i = 0; i < judgeByUser_column.Length; i++)
                    {
                        judgeByUser_drs[i + 1] = drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                    }

                    scoreDt.Rows.Add(judgeByUser_drs);

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:

                    // There is one score column for each delimited part of the start row's score,
                    // filled in the given order on a single row with correctCount 1.
                    string[] score1 =
                        drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString()
                            .Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));

                    for (int i = 0; i < score1.Length; i++)
                    {
                        scoreDt.Columns.Add("score" + i.ToString());
                    }

                    DataRow drss = scoreDt.NewRow();
                    drss[0] = 1;

                    for (int i = 0; i < score1.Length; i++)
                    {
                        drss[i + 1] = score1[i];
                    }

                    scoreDt.Rows.Add(drss);

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.markScore:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                case QuestionSettingEntity.ScoringTypeEnum.markScoreAdd:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:

                    // One row with correctCount 1 and the start row's score text as is, delimiters
                    // included.
                    scoreDt.Columns.Add("score0");

                    DataRow newDrs = scoreDt.NewRow();
                    newDrs[0] = 1;
                    newDrs[1] = drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                    scoreDt.Rows.Add(newDrs);

                    break;

                // These types leave only the correctCount column and no rows. Both public methods
                // skip them before calling here.
                case QuestionSettingEntity.ScoringTypeEnum.none:
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse:

                    //フォルダ、採点タイプがnoneの場合
                    break;

                // The type passed in comes from a group's start row, which the public methods
                // never let be repeat.
                case QuestionSettingEntity.ScoringTypeEnum.repeat:

                    //本来通ることはない
                    throw new Exception("不正な採点タイプです。");

                // Any value not named above, such as an out-of-range number cast from the display
                // table, ends up here.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return scoreDt;
        }

        private DataTable CreateScoreDownDt(List<DataRow> drList, QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            // Copies the start row's ScoreDown cell into a single row for every scoring type,
            // keeping the cell's original object rather than converting it to a string.
            DataTable scoreDownDt = new DataTable("ScoreDown");

            scoreDownDt.Columns.Add("scoreDown");

            DataRow newDr = scoreDownDt.NewRow();
            newDr[0] = drList[0][QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()];
            scoreDownDt.Rows.Add(newDr);

            return scoreDownDt;
        }

        private DataTable CreatePartialPartialScoreDt(List<DataRow> drList, QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            // Column 0, "PartialScore", holds the count, and any partialScoreN columns follow it.
            // Only the judgeByUser types below add columns and rows; every other type returns this
            // one-column table with no rows. The partial values come from the second delimited
            // part of the score text.
            DataTable partialScoreDt = new DataTable("PartialScore");
            partialScoreDt.Columns.Add("PartialScore");

            switch (scoringType)
            {
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:

                    partialScoreDt.Columns.Add("partialScore0");

                    DataRow newPartialScoreDrJudgeByUser1 = partialScoreDt.NewRow();
                    newPartialScoreDrJudgeByUser1[0] = 1;
                    string[] splitScoreDrJudgeByUser2 = drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score
                        ()].ToString().Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                    // With no second part, the cell stays DBNull instead of being set to 0.
                    if (splitScoreDrJudgeByUser2.Length >= 2)
                    {
                        newPartialScoreDrJudgeByUser1[1] = splitScoreDrJudgeByUser2[1];
                    }

                    partialScoreDt.Rows.Add(newPartialScoreDrJudgeByUser1);

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:

                    partialScoreDt.Columns.Add("partialScore0");

                    string[] splitScoreDrJudgeByUser1 = drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString().Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                    // The && means TryParse only runs when a second part exists.
                    // tempScoreJudgeByUser ends up as 0 when the part is missing or does not
                    // parse, because TryParse sets its out value to 0 on failure. For example,
                    // "10,3" with two group rows gives (1,3), (2,6), while "10" gives (1,0),
                    // (2,0).
                    decimal tempScoreJudgeByUser = default(decimal);
                    if (splitScoreDrJudgeByUser1.Length >= 2 && decimal.TryParse(splitScoreDrJudgeByUser1[1], out tempScoreJudgeByUser))
                    {

                    }

                    for (int i = 0; i < drList.Count; i++)
                    {
                        DataRow newDr = partialScoreDt.NewRow();
                        newDr[0] = i + 1;
                        newDr[1] = tempScoreJudgeByUser * (i + 1);
                        partialScoreDt.Rows.Add(newDr);
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:

                    partialScoreDt.Columns.Add("partialScore0");

                    // Counts go down as in CreateScoreDt's MatchPartialCorrectAnswers case. Each
                    // group row's own second part is used, or 0 when there isn't one.
                    for (int i = 0; i < drList.Count; i++)
                    {
                        DataRow newDr = partialScoreDt.NewRow();
                        newDr[0] = drList.Count - i;
                        string[] splitScoreDrJudgeByUser3 = drList[i][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString().Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                        if (splitScoreDrJudgeByUser3.Length >= 2)
                        {
                            newDr[1] = splitScoreDrJudgeByUser3[1];
                        }
                        else
                        {
                            newDr[1] = 0;
                        }
                        partialScoreDt.Rows.Add(newDr);
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice:

                    // The column count comes from splitting the start row's correct answer on the
                    // GetDelimiter_Pipe character. CreateScoreDt splits the same cell on the comma
                    // delimiter for this type.
                    string[] judgeByUser_column =
                        drList[0][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString().Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));

                    for (int i = 0; i < judgeByUser_column.Length; i++)
                    {
                        partialScoreDt.Columns.Add("partialScore" + i.ToString());
                    }

                    DataRow newPartialScoreDr = partialScoreDt.NewRow();
                    newPartialScoreDr[0] = 1;

                    for (int i = 0; i < judgeByUser_column.Length; i++)
                    {
                        // Every column gets the same value: the second delimited part of the start
                        // row's score, or 0 when there isn't one. The split is redone on each
                        // pass, but the result is the same each time.
                        string[] splitScore = drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString()
                            .Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));

                        if (splitScore.Length >= 2)
                        {
                            newPartialScoreDr[i + 1] = splitScore[1];
                        }
                        else
                        {
                            newPartialScoreDr[i + 1] = 0;
                        }

                    }

                    partialScoreDt.Rows.Add(newPartialScoreDr);

                    break;

                // These types get a partial score table with only the PartialScore column and no
                // rows.
                case QuestionSettingEntity.ScoringTypeEnum.none:
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                case QuestionSettingEntity.ScoringTypeEnum.MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:
                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
                case QuestionSettingEntity.ScoringTypeEnum.markScore:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                case QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
                case QuestionSettingEntity.ScoringTypeEnum.numMark:
                case QuestionSettingEntity.ScoringTypeEnum.markScoreAdd:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:

                    //フォルダ、採点タイプがnoneの場合
                    break;

                case QuestionSettingEntity.ScoringTypeEnum.repeat:

                    //本来通ることはない
                    throw new Exception("不正な採点タイプです。");

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return partialScoreDt;
        }

        private DataTable CreateCorrectAnswerDt(List<DataRow> drList, QuestionSettingEntity.ScoringTypeEnum scoringType)
        {
            // Columns are named correctAnswer0, correctAnswer1 and so on without gaps, because
            // GetCorrectAnswerListList reads them in that order and stops at the first missing
            // name.
            DataTable correctAnswerDt = new DataTable("CorrectAnswer");

            switch (scoringType)
            {
                case QuestionSettingEntity.ScoringTypeEnum.normal:
                case QuestionSettingEntity.ScoringTypeEnum.MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.numMark:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:

                    // One column, with one row per group row holding that row's correct answer
                    // text.
                    correctAnswerDt.Columns.Add("correctAnswer0");

                    for (int i = 0; i < drList.Count; i++)
                    {
                        DataRow newDr = correctAnswerDt.NewRow();
                        newDr[0] = drList[i][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();
                        correctAnswerDt.Rows.Add(newDr);
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:

                    correctAnswerDt.Columns.Add("correctAnswer0");

                    for (int i = 0; i < drList.Count; i++)
                    {
                        DataRow newDr = correctAnswerDt.NewRow();
                        // Same as above, but each comma delimiter in the answer text is replaced
                        // by the pipe delimiter.
                        newDr[0] = drList[i][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString().Replace(QuestionSettingEntity.GetDelimiter_Comma(), QuestionSettingEntity.GetDelimiter_Pipe());
                        correctAnswerDt.Rows.Add(newDr);
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:

                    // Reorders each group row's delimited answers by descending score. score[i] is
                    // read for every answer index, so the score text needs at least as many parts
                    // as the start row's answer, or score[i] throws IndexOutOfRangeException. For
                    // example, with comma delimiters, answer "A,B,C" and score "1,5,3" sort to
                    // indexes 1, 2, 0, so the row becomes B, C, A.
                    string[] score =
                        drList[0][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString()
                            .Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                    //数字と得点の対応付けをする
                    string[] column =
                        drList[0][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString()
                            .Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                    for (int i = 0; i < column.Length; i++)
                    {
                        correctAnswerDt.Columns.Add("correctAnswer" + i.ToString());
                    }

                    // Scratch table pairing each answer index with its parsed score, used only to
                    // sort the indexes.
                    DataTable workTable = new DataTable();
                    workTable.Columns.Add("num", typeof(int));
                    workTable.Columns.Add("score", typeof(decimal));

                    //てーブルに(数値, 得点)を挿入する
                    for (int i = 0; i < column.Length; i++)
                    {
                        DataRow workDr = workTable.NewRow();
                        workDr["num"] = i;
                        workDr["score"] = decimal.Parse(score[i].ToString());
                        workTable.Rows.Add(workDr);
                    }

                    //柱（必要回数分）を追加
                    for (int i = 0; i < drList.Count; i++)
                    {
                        DataRow newDr = correctAnswerDt.NewRow();
                        correctAnswerDt.Rows.Add(newDr);
                    }

                    //数値挿入
                    using (DataView dataView = new DataView(workTable, null, "score DESC", DataViewRowState.CurrentRows))
                    {
                        for (int i = 0; i < dataView.Count; i++)
                        {
                            int num = (int)dataView[i]["num"];

                            for (int j = 0; j < drList.Count; j++)
                            {
                                DataRow dr = drList[j];
                                DataRow targetrow = correctAnswerDt.Rows[j];

                                column =
                                    dr[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString().Split(
                                        Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                                targetrow[i] = column[num].ToString();
                            }
                        }
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:

                    // The start row's answer sets the number of columns. Each group row's own
                    // parts are then placed by position: a row with fewer parts leaves the
                    // trailing cells DBNull, and a row with more parts throws on newDr[col].
                    string[] column1 =
                        drList[0][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString()
                            .Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));
                    for (int i = 0; i < column1.Length; i++)
                    {
                        correctAnswerDt.Columns.Add("correctAnswer" + i.ToString());
                    }

                    for (int i = 0; i < drList.Count; i++)
                    {
                        column1 = drList[i][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString().Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Comma()));

                        DataRow newDr = correctAnswerDt.NewRow();

                        for (int col = 0; col < column1.Length; col++)
                        {
                            string temp = column1[col];

                            newDr[col] = temp;
                        }

                        correctAnswerDt.Rows.Add(newDr);
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:

                    // Splits the start row's answer on the pipe delimiter, one column per part.
                    // Every group row gets those same start-row parts, with the comma delimiters
                    // inside each part turned into pipes. For example, "A,B|C" becomes "A|B" and
                    // "C".
                    string[] column3 =
                        drList[0][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString()
                            .Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));
                    for (int i = 0; i < column3.Length; i++)
                    {
                        correctAnswerDt.Columns.Add("correctAnswer" + i.ToString());
                    }

                    for (int i = 0; i < drList.Count; i++)
                    {
                        DataRow newDr = correctAnswerDt.NewRow();

                        for (int col = 0; col < column3.Length; col++)
                        {
                            string temp = column3[col].Replace(QuestionSettingEntity.GetDelimiter_Comma(), QuestionSettingEntity.GetDelimiter_Pipe());

                            newDr[col] = temp;
                        }

                        correctAnswerDt.Rows.Add(newDr);
                    }

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:

                    // One column, with each group row's raw answer text, delimiters included.
                    correctAnswerDt.Columns.Add("correctAnswer0");

                    for (int i = 0; i < drList.Count; i++)
                    {
                        DataRow newDr = correctAnswerDt.NewRow();
                        newDr[0] = drList[i][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();
                        correctAnswerDt.Rows.Add(newDr);
                    }

                    break;

                // No columns are added, so GetCorrectAnswerListList returns an empty list for
                // these types.
                case QuestionSettingEntity.ScoringTypeEnum.none:
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                case QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
                case QuestionSettingEntity.ScoringTypeEnum.markScore:
                case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                case QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
                case QuestionSettingEntity.ScoringTypeEnum.markScoreAdd:
                case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse:

                    break;

                case QuestionSettingEntity.ScoringTypeEnum.repeat:

                    //本来通ることはない
                    throw new Exception("不正な採点タイプです。");

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return correctAnswerDt;
        }

        private DataTable CreateCategoryDt(List<DataRow> drList, List<string> questionCategoryNameList)
        {
            // Adds one column per category name and a single row, copying from the start row the
            // cell in the display-table column with the same name. A name missing from the display
            // table makes the indexer throw, and a duplicate name in the list throws on
            // Columns.Add. An empty list gives a table with no columns and one row.
            DataTable categoryDt = new DataTable("分野");

            //カラムを作成する
            for (int i = 0; i < questionCategoryNameList.Count; i++)
            {
                categoryDt.Columns.Add(questionCategoryNameList[i]);
            }

            DataRow dr = categoryDt.NewRow();
            foreach (DataColumn col in categoryDt.Columns)
            {
                dr[col] = drList[0][col.ColumnName];
            }

            categoryDt.Rows.Add(dr);

            return categoryDt;
        }

        /// <summary>
        ///     QuestionSettingのDataSetから,設問名のDataTableを取得します。
        /// </summary>
        public static DataTable GetQuestionNameDt(DataSet ds)
        {
            // DataTableCollection's string indexer returns null when no table has that name, so a
            // DataSet not built by this class gives null here.
            return ds.Tables["設問名"];
        }

        public static List<string> GetQuestionNamelist(DataSet ds)
        {
            // Returns one name per group row in display order, so a group with repeat rows gives
            // several names.
            List<string> questionNameList = new List<string>();

            DataTable workDt = GetQuestionNameDt(ds);

            for (int i = 0; i < workDt.Rows.Count; i++)
            {
                questionNameList.Add(workDt.Rows[i][0].ToString());
            }

            return questionNameList;
        }

        public static List<List<string>> GetCorrectAnswerListList(DataSet questionSettingDs)
        {
            // Builds the list column by column: the outer list has one entry per correctAnswerN
            // column, and each inner list holds that column's value for every row. For example,
            // two columns over three rows give two lists of three. DBNull cells come out as their
            // ToString text.
            DataTable correctAnswerDt = questionSettingDs.Tables["CorrectAnswer"];

            List<List<string>> correctAnswerListList = new List<List<string>>();
            int i = 0;
            string columnName = "correctAnswer" + i.ToString();

            while (correctAnswerDt.Columns.Contains(columnName))
            {
                List<string> correctAnswerList = new List<string>();
                for (int k = 0; k < correctAnswerDt.Rows.Count; k++)
                {
                    DataRow correctAnswerDr = correctAnswerDt.Rows[k];
                    correctAnswerList.Add(correctAnswerDr[columnName].ToString());
                }

                correctAnswerListList.Add(correctAnswerList);

                i++;
                columnName = "correctAnswer" + i.ToString();
            }

            return correctAnswerListList;
        }

        public static QuestionSettingEntity.ScoringTypeEnum GetScoringTypeEnum(DataSet ds)
        {
            // Reads the single Int32 cell written by CreateScoringTypeDt. It throws if the
            // ScoringType table is missing or has no rows.
            return (QuestionSettingEntity.ScoringTypeEnum)ds.Tables["ScoringType"].Rows[0][0];
        }

        public static DataTable GetCorrectAnswerDt(DataSet ds)
        {
            return ds.Tables["CorrectAnswer"];
        }

        public static DataTable GetScoreDt(DataSet ds)
        {
            // The Score table's column 0 is correctCount, and its score columns start at index 1,
            // as laid out in CreateScoreDt.
            return ds.Tables["Score"];
        }
    }
}
