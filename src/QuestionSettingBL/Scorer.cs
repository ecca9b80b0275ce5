/*
 * Scores one scanned sheet row against a question setting. The constructor splits the display
 * table once into one DataSet per scored question. Each GetScore overload walks those DataSets,
 * reads the marks from the row's columns named after the question's names, and passes the DataSet
 * and marks to the scorer the factory picks. The total and per-category overloads first ask
 * GetSkipColumnNameList which questions the big-question choice leaves out, while the
 * single-question overloads score the question even if it would be skipped. Dispose disposes every
 * DataSet built here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Definition.QuestionSetting;
using QuestionSettingBL.QuestionScorer;

namespace QuestionSettingBL
{
    /// <summary>
    /// Scores one scanned row (one sheet) against a question setting. Each scored question (a row
    /// plus its repeat rows) is scored by the scorer its scoring type names, reading the marks
    /// from the row's columns of the same question names.
    /// </summary>
    public class Scorer : IDisposable
    {
        private readonly QuestionSettingEntity questionSettingEntity;

        /// <summary>
        /// One DataSet per scored question, built once from the display table.
        /// </summary>
        private readonly List<DataSet> questionSettingDsList;

        /// <summary>
        /// Set by the first Dispose call, so later calls return without disposing the DataSets
        /// again.
        /// </summary>
        private bool disposed = false;

        public Scorer(QuestionSettingEntity questionSettingEntity)
        {
            this.questionSettingEntity = questionSettingEntity;
            // The DataSets are built only here, so later edits to the display table are not seen
            // by this instance.
            this.questionSettingDsList = new QuestionSettingDsListGetter().GetQuestionSettingDsList(questionSettingEntity.DisplayQuestionSettingDt, questionSettingEntity.GetQuestionCategoryNameList());
        }

        /// <summary>
        /// 得点の合計. Questions left out by the big-question choice are not counted.
        /// </summary>
        public decimal GetScore(DataRow scannedDataRow)
        {
            List<string> skipColumnNameList = GetSkipColumnNameList(scannedDataRow);
            decimal score = 0;
            foreach (DataSet questionSettingDs in questionSettingDsList)
            {
                List<string> questionNameList = QuestionSettingDsListGetter.GetQuestionNamelist(questionSettingDs);
                // Only the question's first name is checked against the skip list, so skipping a
                // question needs that name in one of the big-question ranges.
                if (skipColumnNameList.Contains(questionNameList[0])) continue;
                // Marks are read in the order of questionNameList; a name with no column in the
                // row's table makes the DataRow indexer throw.
                score += GetScore(questionSettingDs, GetMarkValueList(scannedDataRow, questionNameList));
            }
            return score;
        }

        /// <summary>
        /// 指定した分類項目に属する設問だけの得点の合計
        /// </summary>
        public decimal GetScore(DataRow scannedDataRow, string questionCategoryName, string questionCategoryItemName)
        {
            List<string> skipColumnNameList = GetSkipColumnNameList(scannedDataRow);
            decimal score = 0;
            foreach (DataSet questionSettingDs in questionSettingDsList)
            {
                DataTable categoryDt = questionSettingDs.Tables["分野"];
                // Questions whose 分野 table lacks the category column, or whose first row holds a
                // different value (exact string compare), do not count toward this category total.
                if (!categoryDt.Columns.Contains(questionCategoryName) || categoryDt.Rows[0][questionCategoryName].ToString() != questionCategoryItemName) continue;
                List<string> questionNameList = QuestionSettingDsListGetter.GetQuestionNamelist(questionSettingDs);
                if (skipColumnNameList.Contains(questionNameList[0])) continue;
                score += GetScore(questionSettingDs, GetMarkValueList(scannedDataRow, questionNameList));
            }
            return score;
        }

        /// <summary>
        /// 指定した設問の得点. A question name that is not scored gives 0.
        /// </summary>
        public decimal GetScore_targetQuestion(DataRow scannedDataRow, string questionName)
        {
            // Any name of the set matches, repeat-row names included, so asking for a repeat row
            // scores the whole question.
            DataSet questionSettingDs = FindQuestionSettingDs(questionName);
            if (questionSettingDs == null) return 0;
            return GetScore(questionSettingDs, GetMarkValueList(scannedDataRow, QuestionSettingDsListGetter.GetQuestionNamelist(questionSettingDs)));
        }

        /// <summary>
        /// 指定した設問をマーク内容のリストで採点した得点
        /// </summary>
        public decimal GetScore_targetQuestion(DataRow scannedDataRow, string questionName, List<string> markValueList)
        {
            DataSet questionSettingDs = FindQuestionSettingDs(questionName);
            if (questionSettingDs == null) return 0;
            // The caller's marks are used as given and must follow the order of the question's
            // names; the row is not read.
            return GetScore(questionSettingDs, markValueList);
        }

        /// <summary>
        /// 大問選択で採点しない設問名の一覧. When the setting chooses N big questions, the first N
        /// ranges with any answer are scored and the questions of every other range are listed.
        /// </summary>
        public List<string> GetSkipColumnNameList(DataRow scannedDataRow)
        {
            List<string> skipColumnNameList = new List<string>();
            BigQuestionSetting bigQuestionSetting = questionSettingEntity.BigQuestionSetting;
            if (bigQuestionSetting == null || !bigQuestionSetting.isBigQuestionChoice)
            {
                return skipColumnNameList;
            }

            // Counts how many ranges have been accepted so far; once it reaches
            // answerBigQuestionCount, the && stops IsAnswered from running and every later range
            // is skipped.
            int checkedCount = 0;
            foreach (BigQuestionSetting.RangeCategoryName range in bigQuestionSetting.rangeList)
            {
                List<string> rangeColumnNameList = bigQuestionSetting.GetRangeColumnNamelist(range.startQuestionName, range.endQuestionName, questionSettingEntity.sheetInfoEntity);
                // Example with ranges A, B and C and a count of 2: if A is blank and B and C are
                // answered, B and C are scored and A's columns are skipped. If all three are
                // answered, A and B are scored and C is skipped.
                if (checkedCount < bigQuestionSetting.answerBigQuestionCount && IsAnswered(scannedDataRow, rangeColumnNameList))
                {
                    checkedCount++;
                }
                else
                {
                    skipColumnNameList.AddRange(rangeColumnNameList);
                }
            }
            return skipColumnNameList;
        }

        private static bool IsAnswered(DataRow scannedDataRow, List<string> columnNameList)
        {
            // A column missing from the row's table counts as unanswered, and a DBNull cell gives
            // "" from ToString, so it counts as blank too.
            return columnNameList.Any(columnName => scannedDataRow.Table.Columns.Contains(columnName) && scannedDataRow[columnName].ToString().Length > 0);
        }

        private DataSet FindQuestionSettingDs(string questionName)
        {
            // If a name occurs in more than one DataSet, the first in list order wins; no match
            // gives null.
            return questionSettingDsList.FirstOrDefault(ds => QuestionSettingDsListGetter.GetQuestionNamelist(ds).Contains(questionName));
        }

        private static List<string> GetMarkValueList(DataRow scannedDataRow, List<string> questionNameList)
        {
            return questionNameList.Select(questionName => scannedDataRow[questionName].ToString()).ToList();
        }

        private static decimal GetScore(DataSet questionSettingDs, List<string> markValueList)
        {
            // The factory is asked on every call, so each question's scoring type picks its
            // scorer.
            return IGetScoreFactory.CreateIGetScore(questionSettingDs).GetScore(questionSettingDs, markValueList);
        }

        public void Dispose()
        {
            if (disposed) return;
            foreach (DataSet questionSettingDs in questionSettingDsList)
            {
                questionSettingDs.Dispose();
            }
            disposed = true;
        }
    }
}
