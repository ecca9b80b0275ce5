/*
 * Computes question-level answer statistics and score-distribution figures for the answer-tally
 * reports, each from a DataTable whose first row carries the report arguments (test name, question
 * number, score range, category, examinee attribute). Every method first turns the test name into
 * a test id with ArgumentConverter.ConvertTest, then reads per-examinee tables (errata, mark
 * values, scores, category scores, ranks) either from the resultDataFactory field or, in the
 * _SameFolder_SameTestName variants, from GetResultDataFactory_All() summed over the test ids
 * returned by GetTestIDList_SameFolder_SameName. Only rows whose exists-examinee flag parses as
 * true are counted. Count methods return a numeric string or "" when the table or question column
 * is absent. Rate methods call the matching count, treat "" as no value, and return "0" rather
 * than divide when either side is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Definition;
using Definition.QuestionSetting;

namespace ReportCreatorBL
{
    /// <summary>
    /// 帳票版：解答集計帳票で使用。タグ名から値を返す。
    /// </summary>
    public partial class ReportItemCreator : IDisposable
    {
        /// <summary>
        /// 個人票用：配点（当該受験者の正誤）
        /// </summary>
        public string GetScoringTypeForIndividualReport(System.Data.DataTable dt, string correctAnswer)
        {
            // Every method here reads its arguments from the first row only, so dt must contain at
            // least one row or the Rows[0] access throws.
            string testName = dt.Rows[0][ReportItemCreator.columnName_TestName].ToString();
            // Resolves the displayed test name to a numeric test id within the parentDataunitId
            // scope; the same lookup opens nearly every method below.
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // int.Parse throws if the question-number cell is empty or not an integer.
            int questionNumber = int.Parse(dt.Rows[0][ReportItemCreator.columnName_QuestionNumber].ToString());
            // The individual examinee's scoring type is computed by IndividualReport from the test
            // id, question number and the factory returned by GetResultDataFactory_All, together
            // with the caller's correctAnswer text.
            return new IndividualReport().GetScoringType(testId, questionNumber, GetResultDataFactory_All() ,correctAnswer);
        }
        /// <summary>
        /// 全テストから該当する度数／配置フォルダ配下の全受験者の度数
        /// </summary>
        public Double GetScoreRateFrequencyPercentage_Test(System.Data.DataTable dt)
        {
            // The max and min cells hold percentages of this allotment, so the allotment is needed
            // to turn them into points.
            decimal pointAllocation = GetPointAllocation_Test(dt);
            string testName = dt.Rows[0][ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            decimal maxValue = decimal.Parse(dt.Rows[0]["max"].ToString());
            decimal minValue = decimal.Parse(dt.Rows[0]["min"].ToString());
            // Converts percent to points, e.g. an allotment of 20 with max 80 gives 20 × 0.8 = 16
            // points, and min 50 gives 10 points.
            decimal maxPercentage = pointAllocation * (maxValue / (decimal)100);
            decimal minPercentage = pointAllocation * (minValue / (decimal)100);
            // Works on a copy so that rewriting max and min does not alter the caller's table.
            DataTable workDt = dt.Copy();
            workDt.Rows[0]["max"] = maxPercentage;
            workDt.Rows[0]["min"] = minPercentage;
            // The copy, now holding point values in max and min, is passed to
            // GetFrequencyPercentage_Test and its result is returned unchanged.
            return GetFrequencyPercentage_Test(workDt);
        }

        /// <summary>
        /// 解答集計データを対象テストID／対象問題番号で絞込み正答数を表示
        /// </summary>
        public string GetQuestionCorrectAnswerCount(DataTable dt)
        {
            DataRow dr = dt.Rows[0];
            string testName = dr[ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());

            // Errata data for this single test only; a null table gives "", which the rate methods
            // below read as "no value".
            DataTable errataDt = resultDataFactory.GetTestErrataDataTable(testId);
            if (errataDt == null)
            {
                return "";
            }
            int questionNumber = int.Parse(dr[ReportItemCreator.columnName_QuestionNumber].ToString());
            // The question name doubles as the column name in the errata table.
            string itemName = this.GetQuestionName(dt);
            //存在チェック
            if (!errataDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(itemName))
            {
                // A question not present as a column gives "" rather than "0", so callers can tell
                // missing data from a zero count.
                return "";
            }
            int correctAnswerCount = 0;
            // One row per examinee entry; rows without a matching examinee record are skipped by
            // the flag test inside the loop.
            foreach (DataRow r in errataDt.Rows)
            {
                //【除外】EXAMINEEのない者は除外する。
                if (bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                {
                    // The cell must read "True" or "False"; bool.Parse throws on an empty or
                    // DBNull cell, so every flagged row is expected to hold a value.
                    if (bool.Parse(r[itemName].ToString()))
                    {
                        correctAnswerCount++;
                    }
                }
            }
            // E.g. four flagged rows of which three hold True give "3".
            return correctAnswerCount.ToString();
        }
        /// <summary>
        /// 解答集計データを対象テストID／対象問題番号で絞込み正答数を表示
        /// </summary>
        public string GetQuestionCorrectAnswerCount_SameFolder_SameTestName(DataTable dt)
        {
            DataRow dr = dt.Rows[0];
            string testName = dr[ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // The target test's errata table serves only as a gate here: if it is null or lacks
            // the question column the whole result is "", even though other tests in the list
            // might have data.
            DataTable errataDt = GetResultDataFactory_All().GetTestErrataDataTable(testId);//正誤データ
            if (errataDt == null)
            {
                return "";
            }
            // Ids of same-named tests in the same folder; the count below is summed over every id
            // in this list.
            List<long> testIDList_SameFolder_SameName = GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(testId);
            int questionNumber = int.Parse(dr[ReportItemCreator.columnName_QuestionNumber].ToString());
            string itemName = this.GetQuestionName(dt);
            //存在チェック
            if (!errataDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(itemName))
            {
                return "";
            }
            int correctAnswerCount = 0;
            // Each test is checked on its own, and a test with no errata table or no such question
            // column is skipped with continue instead of ending the count.
            foreach (long TestIdForAll in testIDList_SameFolder_SameName)
            {
                DataTable testErrataDt_ = GetResultDataFactory_All().GetTestErrataDataTable(TestIdForAll);
                if (testErrataDt_ == null)
                {
                    continue;
                }
                if (!testErrataDt_.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(itemName))
                {
                    continue;
                }
                foreach (DataRow r in testErrataDt_.Rows)
                {
                    //【除外】EXAMINEEのない者は除外する。
                    if (bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                    {
                        // Same True/False rule as the single-test count, applied to each test's
                        // rows in turn.
                        if (bool.Parse(r[itemName].ToString()))
                        {
                            correctAnswerCount++;
                        }
                    }
                }
            }
            // E.g. two tests with 3 and 5 correct flagged rows give "8".
            return correctAnswerCount.ToString();
        }
        /// <summary>
        /// 正答率＝正答数÷受験者数　
        /// </summary>
        /// <returns></returns>
        public string GetQuestionCorrectAnswerRate(DataTable dt)
        {
            // Denominator comes from GetExamineeCount_Test, computed apart from the errata rows
            // that produce the numerator.
            int examineeCount = GetExamineeCount_Test(dt);
            string correctAnswerCount = GetQuestionCorrectAnswerCount(dt);
            int returnValue = 0;
            // TryParse fails only when the count came back as "", so missing data propagates as
            // "".
            if (int.TryParse(correctAnswerCount, out returnValue))
            {
                // A zero numerator or zero examinee count returns "0" directly, which also keeps
                // the division from running with a zero divisor.
                if (examineeCount > 0 && returnValue > 0)
                {
                    // Decimal division, e.g. 7 correct out of 20 examinees gives "0.35", and 1 of
                    // 3 gives a 28-digit fraction; ToString follows the current culture's number
                    // format.
                    return (((decimal)returnValue / (decimal)examineeCount).ToString());
                }
                else 
                    return "0";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 正答率＝正答数÷受験者数　
        /// </summary>
        /// <returns></returns>
        public string GetQuestionCorrectAnswerRate_SameFolder_SameTestName(DataTable dt)
        {
            DataRow dr = dt.Rows[0];
            string testName = dr[ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // Denominator is the examinee count over all same-named tests in the folder, matching
            // the numerator's scope.
            int examineeCount = getExamineeCount_Test_SameFolder_SameTestName(testId);//全受験者数
            // Numerator spans the same test-id list, so both parts of the ratio cover the same set
            // of tests.
            string correctAnswerCount = GetQuestionCorrectAnswerCount_SameFolder_SameTestName(dt);
            int returnValue = 0;
            if (int.TryParse(correctAnswerCount, out returnValue))
            {
                if (examineeCount > 0 && returnValue > 0)
                {
                    // E.g. 12 correct over 40 examinees across the folder gives "0.3".
                    return (((decimal) returnValue / (decimal)examineeCount).ToString());
                }
                else 
                    return "0";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// （全科目共通帳票用）
        /// </summary>
        public string GetQuestionCorrectAnswerPercentage_SameFolder_SameTestName(DataTable dt)
        {
            // Reuses the folder-wide rate string; "" is passed straight through as "".
            string rate = this.GetQuestionCorrectAnswerRate_SameFolder_SameTestName(dt);
            if (rate.Length == 0)
            {
                return "";
            }
            decimal rate_;
            rate_ = 0;
            // Parses with the current culture, the same one used when the rate was formatted, so
            // the round trip stays consistent.
            if (decimal.TryParse(rate, out rate_))
            {
                if (rate_ == 0)
                {
                    // An exact zero is returned as "0" rather than scaled.
                    return "0";
                }
                else
                {
                    // Scales the ratio to a percentage; decimal keeps the scale, so "0.35" becomes
                    // "35.00".
                    return (rate_ * 100).ToString();
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 誤答数
        /// </summary>
        public string GetQuestionIncorrectAnswerCount(DataTable dt)
        {
            #region 誤答率＝誤答数÷受験者数　誤答数の設定について
            //取得 対象テスト名＞対象テストid
            //取得 対象テストid＞同フォルダ同名テストid
            //  取得 誤データtId=対象テストid
            //  取得 to誤データ対象問題Id=誤データtId×対象問題名
            //  集計部分：to誤答マスタのtidと同じとき、０でないときのカウント(if=0)以外
            //誤答率を求める場合
            //  取得  受験者数
            //  誤答率＝誤答数÷受験者数
            #endregion
            DataRow dr = dt.Rows[0];
            string testName = dr[ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());

            // Same errata table and null rule as the correct-answer count, read from
            // resultDataFactory for this test only.
            DataTable errataDt = resultDataFactory.GetTestErrataDataTable(testId);
            if (errataDt == null)
            {
                return "";
            }
            int questionNumber = int.Parse(dr[ReportItemCreator.columnName_QuestionNumber].ToString());
            string itemName = this.GetQuestionName(dt);
            //存在チェック
            if (!errataDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(itemName))
            {
                // A missing question column again yields "" rather than "0".
                return "";
            }
            int incorrectAnswerCount = 0;
            // Within the flagged rows every cell is True or False, so this count plus the correct
            // count equals the number of flagged rows.
            foreach (DataRow r in errataDt.Rows)
            {
                //【除外】EXAMINEEのない者は除外する。
                if (bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                {
                    // Any False cell counts here, with no separate handling of unanswered
                    // questions; the RemoveNomark variants add that check.
                    if (!bool.Parse(r[itemName].ToString()))
                    {
                        incorrectAnswerCount++;
                    }
                }
            }
            // E.g. 20 flagged rows with 14 True give "6".
            return incorrectAnswerCount.ToString();
        }
        /// <summary>
        /// 誤答数／配置フォルダ配下の同名テストの全受験者
        /// </summary>
        public string GetQuestionIncorrectAnswerCount_SameFolder_SameTestName(DataTable dt)
        {
            #region 誤答率＝誤答数÷受験者数　誤答数の設定について
            //取得 対象テスト名＞対象テストid
            //取得 対象テストid＞同フォルダ同名テストid
            //  取得 誤データtId=対象テストid
            //  取得 to誤データ対象問題Id=誤データtId×対象問題名
            //  集計部分：to誤答マスタのtidと同じとき、０でないときのカウント(if=0)以外
            //誤答率を求める場合
            //  取得  受験者数
            //  誤答率＝誤答数÷受験者数
            #endregion
            DataRow dr = dt.Rows[0];
            string testName = dr[ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // The id list is fetched before the gate check below, so it is built even when the
            // method then returns "".
            List<long> testIDList_SameFolder_SameName = GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(testId);
            int questionNumber = int.Parse(dr[ReportItemCreator.columnName_QuestionNumber].ToString());
            string itemName = this.GetQuestionName(dt);
            //正誤データ
            DataTable testErrataDt = GetResultDataFactory_All().GetTestErrataDataTable(testId);
            //存在チェック
            if (testErrataDt == null)
            {
                // The target test's own errata table decides availability; null or a missing
                // column ends with "".
                return "";
            }
            else if (!testErrataDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(itemName))
            {
                return "";
            }
            int incorrectAnswerCount = 0;
            foreach (long TestIdForAll in testIDList_SameFolder_SameName)
            {
                // Each listed test's errata table is fetched again from the same factory and
                // skipped if null.
                DataTable testErrataDt_ = GetResultDataFactory_All().GetTestErrataDataTable(TestIdForAll);
                if (testErrataDt_ == null)
                {
                    continue;
                }
                if (!testErrataDt_.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(itemName))
                {
                    continue;
                }
                // Counts False cells across all same-named tests, again only for rows with the
                // exists-examinee flag.
                foreach (DataRow r in testErrataDt_.Rows)
                {
                    //【除外】EXAMINEEのない者は除外する。
                    if (bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                    {
                        if (!bool.Parse(r[itemName].ToString()))
                        {
                            incorrectAnswerCount++;
                        }
                    }
                }
            }
            // The total across tests, e.g. 6 and 4 incorrect give "10".
            return incorrectAnswerCount.ToString();
        }
        /// <summary>
        /// 誤答数（無解答を除く）
        /// </summary>
        public string GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount(DataTable dt)
        {
            #region 誤答率＝誤答数÷受験者数　誤答数の設定について
            //取得 対象テスト名＞対象テストid
            //取得 対象テストid＞同フォルダ同名テストid
            //  取得 誤データtId=対象テストid
            //  取得 to誤データ対象問題Id=誤データtId×対象問題名
            //  集計部分：to誤答マスタのtidと同じとき、０でないときのカウント(if=0)以外
            //誤答率を求める場合
            //  取得  受験者数
            //  誤答率＝誤答数÷受験者数
            #endregion
            DataRow dr = dt.Rows[0];
            string testName = dr[ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // Errata data for this single test; null gives "".
            DataTable errataDt = resultDataFactory.GetTestErrataDataTable(testId);
            if (errataDt == null)
            {
                return "";
            }
            int questionNumber = int.Parse(dr[ReportItemCreator.columnName_QuestionNumber].ToString());
            string itemName = this.GetQuestionName(dt);
            //存在チェック
            if (!errataDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(itemName))
            {
                return "";
            }
            int incorrectAnswerCount = 0;
            foreach (DataRow r in errataDt.Rows)
            {
                //【除外】EXAMINEEのない者は除外する。
                if (bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                {
                    // Only incorrect answers go on to the unanswered check, so correct rows never
                    // trigger the lookup below.
                    if (!bool.Parse(r[itemName].ToString()))
                    {
                        // NAMELISTID identifies the examinee row; long.Parse throws if the column
                        // is empty or non-numeric.
                        long namelistId=long.Parse(r["NAMELISTID"].ToString());
                        // The unanswered flag for this examinee and question comes back as text
                        // from getQuestionNomark.
                        string nomarkFlag = getQuestionNomark(testId,namelistId,itemName);
                        bool isNomark = true;
                        // If the text does not parse as a boolean nothing is counted, because
                        // TryParse then sets isNomark to false but the branch is skipped.
                        if (bool.TryParse(nomarkFlag, out isNomark))
                        {
                            // Only answers explicitly flagged as not unanswered are counted, e.g.
                            // 6 incorrect rows of which 2 are blank give "4".
                            if (!isNomark)
                            {
                                incorrectAnswerCount++;
                            }
                        }
                    }
                }
            }
            // The result counts marked-but-wrong answers for this test.
            return incorrectAnswerCount.ToString();
        }
        /// <summary>
        /// 誤答数（無解答を除く）／配置フォルダ配下の同名テストの全受験者
        /// </summary>
        public string GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount_SameFolder_SameTestName(DataTable dt)
        {
            #region 誤答率＝誤答数÷受験者数　誤答数の設定について
            //取得 対象テスト名＞対象テストid
            //取得 対象テストid＞同フォルダ同名テストid
            //  取得 誤データtId=対象テストid
            //  取得 to誤データ対象問題Id=誤データtId×対象問題名
            //  集計部分：to誤答マスタのtidと同じとき、０でないときのカウント(if=0)以外
            //誤答率を求める場合
            //  取得  受験者数
            //  誤答率＝誤答数÷受験者数
            #endregion
            DataRow dr = dt.Rows[0];
            string testName = dr[ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // Same-named test ids, collected before the availability gate below.
            List<long> testIDList_SameFolder_SameName = GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(testId);
            int questionNumber = int.Parse(dr[ReportItemCreator.columnName_QuestionNumber].ToString());
            string itemName = this.GetQuestionName(dt);
            //正誤データ
            DataTable testErrataDt = GetResultDataFactory_All().GetTestErrataDataTable(testId);
            //存在チェック
            if (testErrataDt == null)
            {
                // Gate on the target test's errata table, as in the other folder-wide counts.
                return "";
            }
            else if (!testErrataDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(itemName))
            {
                return "";
            }
            int incorrectAnswerCount = 0;
            foreach (long TestIdForAll in testIDList_SameFolder_SameName)
            {
                DataTable testErrataDt_ = GetResultDataFactory_All().GetTestErrataDataTable(TestIdForAll);
                if (testErrataDt_ == null)
                {
                    continue;
                }
                if (!testErrataDt_.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(itemName))
                {
                    continue;
                }
                foreach (DataRow r in testErrataDt_.Rows)
                {
                    //【除外】EXAMINEEのない者は除外する。
                    if (bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                    {
                        // Incorrect rows proceed to the unanswered check; correct rows are
                        // ignored.
                        if (!bool.Parse(r[itemName].ToString()))
                        {
                            long namelistId = long.Parse(r["NAMELISTID"].ToString());
                            // The unanswered lookup is keyed by the loop's test id, not the target
                            // test, so each examinee is checked against their own test; this
                            // helper returns a bool directly.
                            if (!getQuestionNomark_SameFolder_SameTestName(TestIdForAll, namelistId, itemName))
                            {
                                incorrectAnswerCount++;
                            }
                        }
                    }
                }
            }
            // Sum across all same-named tests of answers that were wrong but not blank.
            return incorrectAnswerCount.ToString();
        }

        /// <summary>
        /// 誤答率＝誤答数÷受験者数
        /// </summary>
        /// <returns></returns>
        public string GetQuestionIncorrectAnswerRate(DataTable dt)
        {
            // Test-level examinee count is the denominator for the single-test incorrect rate.
            int examineeCount = GetExamineeCount_Test(dt);
            // "" from the count means the errata table or question column was missing.
            string incorrectAnswerCount = GetQuestionIncorrectAnswerCount(dt);
            int returnValue = 0;
            if (int.TryParse(incorrectAnswerCount, out returnValue))
            {
                if (examineeCount > 0 && returnValue > 0)
                {
                    // E.g. 6 incorrect over 20 examinees gives "0.3".
                    return (((decimal)returnValue / (decimal)examineeCount).ToString());
                }
                else
                    return "0";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 誤答率＝誤答数÷受験者数
        /// </summary>
        /// <returns></returns>
        public string GetQuestionIncorrectAnswerRate_SameFolder_SameTestName(DataTable dt)
        {
            DataRow dr = dt.Rows[0];
            string testName = dr[ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // Folder-wide examinee count, matching the folder-wide numerator on the next line.
            int examineeCount = getExamineeCount_Test_SameFolder_SameTestName(testId);
            string incorrectAnswerCount = GetQuestionIncorrectAnswerCount_SameFolder_SameTestName(dt);
            int returnValue = 0;
            if (int.TryParse(incorrectAnswerCount, out returnValue))
            {
                if (examineeCount > 0 && returnValue > 0)
                {
                    // Same zero and "" rules as the single-test rate.
                    return (((decimal)returnValue / (decimal)examineeCount).ToString());
                }
                else
                    return "0";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 誤答率＝誤答数÷受験者数
        /// </summary>
        /// <returns></returns>
        public string GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate(DataTable dt)
        {
            // The denominator still includes examinees who left the question blank, while the
            // numerator excludes them.
            int examineeCount = GetExamineeCount_Test(dt);
            // Numerator omits blank answers, so this rate can be lower than
            // GetQuestionIncorrectAnswerRate for the same question.
            string incorrectAnswerCount = GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount(dt);
            int returnValue = 0;
            if (int.TryParse(incorrectAnswerCount, out returnValue))
            {
                if (examineeCount > 0 && returnValue > 0)
                {
                    // E.g. 4 marked-but-wrong answers over 20 examinees give "0.2".
                    return (((decimal)returnValue / (decimal)examineeCount).ToString());
                }
                else
                    return "0";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 誤答率＝誤答数÷受験者数
        /// </summary>
        /// <returns></returns>
        public string GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate_SameFolder_SameTestName(DataTable dt)
        {
            DataRow dr = dt.Rows[0];
            string testName = dr[ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // Folder-wide examinee count for the same-named tests.
            int examineeCount = getExamineeCount_Test_SameFolder_SameTestName(testId);
            // Numerator counts wrong, non-blank answers over all same-named tests.
            string incorrectAnswerCount = GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount_SameFolder_SameTestName(dt);
            int returnValue = 0;
            if (int.TryParse(incorrectAnswerCount, out returnValue))
            {
                if (examineeCount > 0 && returnValue > 0)
                {
                    // Zero on either side returns "0"; a missing table returns "".
                    return (((decimal)returnValue / (decimal)examineeCount).ToString());
                }
                else
                    return "0";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 未解答数
        /// </summary>
        public string GetQuestionNoAnswerCount(DataTable dt)
        {//マーク情報テーブルの（テスト×問題番号）＝＝EMPTY／値なし のケースを数える
            DataRow dr = dt.Rows[0];
            string testName = dr[ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // Reads the mark-value table, which holds raw marks, rather than the True/False errata
            // table used by the answer counts.
            DataTable testMarkValueDt = this.resultDataFactory.GetTestMarkValueDataTable(testId);
            if (testMarkValueDt == null)
            {
                return "";
            }
            int questionNumber = int.Parse(dr[ReportItemCreator.columnName_QuestionNumber].ToString());
            string itemName = this.GetQuestionName(dt);
            // A question absent from the mark table gives "" instead of "0".
            if (!testMarkValueDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(itemName))
            {
                return "";
            }
            int questionNoAnswerCount = 0;
            foreach (DataRow r in testMarkValueDt.Rows)
            {
                //【除外】EXAMINEEのない者は除外する。
                if (bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                {
                    // An empty cell, including DBNull whose ToString is "", counts as unanswered.
                    if(String.IsNullOrEmpty(r[itemName].ToString()))
                        questionNoAnswerCount++;
                }
            }
            // E.g. 20 flagged rows with 3 empty marks give "3".
            return questionNoAnswerCount.ToString();
        }
        /// <summary>
        /// 未解答数／配置フォルダ配下の同名テストの全受験者
        /// </summary>
        public string GetQuestionNoAnswerCount_SameFolder_SameTestName(DataTable dt)
        {
            DataRow dr = dt.Rows[0];
            string testName = dr[ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // Folder-wide list of same-named test ids to sum over.
            List<long> testIDList_SameFolder_SameName = GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(testId);
            int questionNumber = int.Parse(dr[ReportItemCreator.columnName_QuestionNumber].ToString());
            string itemName = this.GetQuestionName(dt);
            //テストマーク情報
            DataTable testMarkValueDt = GetResultDataFactory_All().GetTestMarkValueDataTable(testId);
            // The target test's mark table gates the whole result; null or a missing column yields
            // "".
            if (testMarkValueDt == null)
            {
                return "";
            }
            else if (!testMarkValueDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(itemName))
            {
                return "";
            }
            int questionNoAnswerCount = 0;
            foreach (long TestIdForAll in testIDList_SameFolder_SameName)
            {
                // Each listed test's mark table is fetched separately and skipped when null or
                // lacking the question column.
                DataTable testMarkValueDt_ = GetResultDataFactory_All().GetTestMarkValueDataTable(TestIdForAll);
                if (testMarkValueDt_ == null)
                {
                    continue;
                }
                if (!testMarkValueDt_.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(itemName))
                {
                    continue;
                }
                foreach (DataRow r in testMarkValueDt_.Rows)
                {
                    //【除外】EXAMINEEのない者は除外する。
                    if (bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                    {
                        // Blank or DBNull marks count as unanswered, as in the single-test
                        // version.
                        if (String.IsNullOrEmpty(r[itemName].ToString()))
                            questionNoAnswerCount++;
                    }
                }
            }
            // Total unanswered across all same-named tests.
            return questionNoAnswerCount.ToString();
        }
        /// <summary>
        /// 未解答率＝未解答数÷受験者数
        /// </summary>
        public string GetQuestionNoAnswerRate(DataTable dt)
        {
            // Denominator for the single-test unanswered rate.
            int examineeCount = GetExamineeCount_Test(dt);
            string noAnswerCount = GetQuestionNoAnswerCount(dt);
            int returnValue = 0;
            if (int.TryParse(noAnswerCount, out returnValue))
            {
                if (examineeCount > 0 && returnValue > 0)
                {
                    // E.g. 3 unanswered out of 20 gives "0.15".
                    return (((decimal)returnValue / (decimal)examineeCount).ToString());
                }
                else
                    return "0";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 未解答率＝未解答数÷受験者数
        /// </summary>
        public string GetQuestionNoAnswerRate_SameFolder_SameTestName(DataTable dt)
        {
            DataRow dr = dt.Rows[0];
            string testName = dr[ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // Folder-wide denominator, consistent with the folder-wide unanswered count.
            int examineeCount = getExamineeCount_Test_SameFolder_SameTestName(testId);
            string noAnswerCount = GetQuestionNoAnswerCount_SameFolder_SameTestName(dt);
            int returnValue = 0;
            if (int.TryParse(noAnswerCount, out returnValue))
            {
                if (examineeCount > 0 && returnValue > 0)
                {
                    // Zero on either side returns "0" without dividing.
                    return (((decimal)returnValue / (decimal)examineeCount).ToString());
                }
                else
                    return "0";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 受験者別順位：配置フォルダ内の同名テストの順位
        /// </summary>
        public string GetExamineeRank_Test_SameFolder_SameTestName(DataTable dt)
        {
            DataRow dr = dt.Rows[0];
            string testName = dr[ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // Rank table for the target test, taken from the factory returned by
            // GetResultDataFactory_All.
            DataTable rankDt = GetResultDataFactory_All().GetTestRankDt(testId);
            // The examinee to look up comes from the examinee-id column of dt's first row.
            long examineeId = long.Parse(dt.Rows[0][ReportItemCreator.columnName_ExamineeId].ToString());
            // Linear scan; the first row whose examineeID matches wins.
            foreach (DataRow r in rankDt.Rows)
            {
                if (long.Parse(r["examineeID"].ToString()) == examineeId)
                {
                    // The rank is returned as stored, converted to text.
                    return r["rank"].ToString();
                }
            }
            // An examinee absent from the rank table gives "".
            return "";
        }
        /// <summary>
        /// 度数：配置フォルダ内の同名テストの全受験者の度数
        /// </summary>
        public int GetFrequencyCount_Test_SameFolder_SameTestName(System.Data.DataTable dt)
        {
            string testName = dt.Rows[0][ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // Frequencies are summed over every same-named test in the folder.
            List<long> testIDList = GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(testId);
            int count = 0;
            foreach (long t in testIDList)
            {
                DataTable scoreDt = GetResultDataFactory_All().GetTestScoreDataTable(t);
                // Tests without a score table add nothing.
                if (scoreDt == null)
                {
                    continue;
                }
                // Builds a DataTable.Select filter from the caller's operators and bounds, e.g.
                // minSign ">=", min 60, maxSign "<", max 80 give "得点 >= 60 AND 得点 < 80 AND
                // existsExamineeData = 'True'"; the sign and bound cells are inserted as raw text,
                // so they must form a valid expression.
                DataRow[] rows = scoreDt.Select(
                    "得点 " + dt.Rows[0]["minSign"].ToString() + " " + dt.Rows[0]["min"].ToString()
                    + " AND 得点 " + dt.Rows[0]["maxSign"].ToString() + " " + dt.Rows[0]["max"].ToString()
                    + " AND existsExamineeData = '" + true.ToString() + "'", null);
                // Adds the number of matching rows of this test to the running total.
                count += rows.Length;
            }
            return count;
        }
        /// <summary>
        /// 度数の割合：配置フォルダ内の同名テストの度数÷全受験者数
        /// </summary>
        public double GetFrequencyPercentage_Test_SameFolder_SameTestName(System.Data.DataTable dt)
        {
            string testName = dt.Rows[0][ReportItemCreator.columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // Numerator is the folder-wide frequency for the range in dt.
            int frequencyCount = GetFrequencyCount_Test_SameFolder_SameTestName(dt);
            // Denominator is the folder-wide examinee count for the resolved test.
            int examineeCount = getExamineeCount_Test_SameFolder_SameTestName(testId);
            if (frequencyCount > 0 && examineeCount > 0)
            {
                // Double division, e.g. 12 in range out of 48 examinees gives 0.25.
                return (double)frequencyCount / (double)examineeCount;
            }
            else
            {
                // Returns 0 when either value is zero, which also covers an empty range.
                return 0;
            }
        }
        /// <summary>
        /// 母集団の標準偏差：配置フォルダ内の全受験者の標準偏差／テスト単位
        /// </summary>
        /// <remarks>標準偏差を０として検査する際はUtil.IsEqual(double v1,double v2,double precision)メソッドを使用すること</remarks>
        public double GetStandardDiviation_Test_SameFolder_SameTestName(System.Data.DataTable dt)
        {
            // The mean is computed over the same folder-wide population before the deviations are
            // summed.
            decimal average = GetAverage_Test_SameFolder_SameTestName(dt);
            DataTable workT = dt.Copy();
            if (!workT.Columns.Contains(columnName_ExamineeId))
            {
                workT.Columns.Add(columnName_ExamineeId);
            }
            //渡されたdtを元にtestIDを求める
            string testName=dt.Rows[0][columnName_TestName].ToString();
            long testId=ArgumentConverter.ConvertTest(this.parentDataunitId,testName,this.resultDataFactory.GetDataunitEntity ());
            // Population spans every same-named test in the folder.
            List<long> testIDList = this.GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(testId);
            decimal total=0;
            int count=0;
            foreach(long t in testIDList)
            {
                DataTable workT2 = this.GetResultDataFactory_All().GetTestScoreDataTable(t);
                // A test without a score table is skipped.
                if (workT2 != null)
                {
                    foreach (DataRow dr in workT2.Rows)
                    {
                        // Only rows whose exists-examinee flag parses as true join the population.
                        if (bool.Parse(dr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                        {//EXAMINEE_に登録のない受験者は母集団の対象外
                            // The score column name is supplied by TestScoreDtCreator, and
                            // decimal.Parse throws on an empty score cell.
                            decimal rowScore = decimal.Parse(dr[TestScoreDtCreator.GetColumnNameScore()].ToString());
                            // Squared distance from the mean, kept in decimal until the final
                            // step.
                            decimal deviationValue = average - rowScore;
                            deviationValue *= deviationValue;
                            total += deviationValue;
                            count++;
                        }
                    }
                }
            }
            // Population deviation divides by count, not count − 1, e.g. scores 60 and 80 with
            // mean 70 give sqrt((100 + 100) / 2) = 10; with no flagged rows this is 0.0 / 0, which
            // yields NaN.
            return Math.Sqrt((double)total / count);
        }
        /// <summary>
        /// 受験者別偏差値：配置フォルダ内の全受験者の偏差値／受験者別
        /// </summary>
        /// <returns></returns>
        public decimal GetExamineeDeviation_Test_SameFolder_SameTestName(System.Data.DataTable dt)
        {
            // An examinee who did not sit the test gets 0 instead of a standard score.
            if (!GetExamineeAttendance_Test(dt))
            {
                return (decimal)0;
            }
            // A copy with the examinee-id column removed is used for the population figures;
            // Columns.Remove throws if dt has no such column.
            DataTable dt_old = dt.Copy();
            dt_old.Columns.Remove(ReportItemCreator.columnName_ExamineeId);
            // The folder-wide deviation is computed from the copy without the id column.
            double standardDiviation = GetStandardDiviation_Test_SameFolder_SameTestName(dt_old);
            if (standardDiviation == 0)
            {
                // A zero deviation would make the division below impossible, so the midpoint 50 is
                // returned.
                return (decimal)50;
            }
            // Mean is taken from the same id-less copy so it matches the deviation's population.
            decimal average = GetAverage_Test_SameFolder_SameTestName(dt_old);
            // The examinee's own score uses the original dt, which still carries the examinee id.
            decimal examineeScore = GetExamineeScore_Test(dt);
            decimal subtractionValue = examineeScore - average;
            if (subtractionValue == 0)
            {
                // A score equal to the mean maps to exactly 50.
                return (decimal)50;
            }
            else
                return (subtractionValue / (decimal)standardDiviation) * (decimal)10 + (decimal)50;
        }
        /// <summary>
        /// 母集団の標準偏差：配置フォルダ内の全受験者の標準偏差／カテゴリ単位
        /// </summary>
        /// <remarks>標準偏差を０として検査する際はUtil.IsEqual(double v1,double v2,double precision)メソッドを使用すること</remarks>
        public double GetStandardDiviation_Category(System.Data.DataTable dt)
        {
            // Mean for the category item from GetAverage_Category, computed before the deviations.
            decimal average = GetAverage_Category(dt);

            DataTable workT = dt.Copy();
            if (!workT.Columns.Contains(columnName_ExamineeId))
            {
                workT.Columns.Add(columnName_ExamineeId);
            }
            //渡されたdtを元にtestIDを求める
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());

            //問題設定（＝＞問題設定マスタ）
            QuestionSettingEntity qsEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(
                testId,
                this.resultDataFactory.GetQuestionSettingEntityList());
            // Without a question setting for the test no category can be resolved, so 0 is
            // returned.
            if (qsEntity == null)
            {
                return 0;
            }
            //カテゴリ
            string testCategoryName = dt.Rows[0][ReportItemCreator.columnName_TestCategoryName].ToString();
            // The displayed category name is converted using the question setting; an empty result
            // gives 0.
            testCategoryName = ArgumentConverter.ConvertQuestionCategory(testCategoryName,
                QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(testCategoryName))
            {
                return 0;
            }
            //カテゴリ項目
            string testCategoryItemName = dt.Rows[0][ReportItemCreator.columnName_TestCategoryItemName].ToString();
            // The category item is resolved the same way, within the test's question setting.
            testCategoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(testId, testCategoryItemName,
                QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(testCategoryItemName))
            {
                return 0;
            }
            //カテゴリ集計データテーブル
            DataTable categoryScoreDt = this.resultDataFactory.GetCategoryScoreDt(testId, testCategoryName);
            // The category score table from resultDataFactory must contain the item as a column,
            // otherwise 0.
            if (!categoryScoreDt.Columns.Contains(testCategoryItemName))
            {
                return 0;
            }
            decimal total = 0;
            int count = 0;
            foreach (DataRow dr in categoryScoreDt.Rows)
            {
                // Only rows whose exists-examinee flag parses as true join the population.
                if (bool.Parse(dr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                {//EXAMINEE_に登録のない受験者は母集団の対象外
                    // The item column holds each examinee's score for this category item and must
                    // parse as decimal.
                    decimal rowScore = decimal.Parse(dr[testCategoryItemName].ToString());
                    decimal deviationValue = average - rowScore;
                    deviationValue *= deviationValue;
                    total += deviationValue;
                    count++;
                }
            }
            // Population formula as in the test-level version; with no flagged rows the result is
            // NaN, not 0.
            return Math.Sqrt((double)total / count);
        }

        /// <summary>
        /// 母集団の標準偏差：配置フォルダ内の全受験者の標準偏差／カテゴリ単位×属性値
        /// </summary>
        /// <remarks>標準偏差を０として検査する際はUtil.IsEqual(double v1,double v2,double precision)メソッドを使用すること</remarks>
        public double GetStandardDiviation_CategoryxPropertyValue(System.Data.DataTable dt)
        {
            // The mean is restricted to the same attribute value as the rows counted below.
            decimal average = GetAverage_CategoryxPropertyValue(dt);

            //渡されたdtを元にtestIDを求める
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());

            //問題設定（＝＞問題設定マスタ）
            QuestionSettingEntity qsEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(
                    testId,
                    this.resultDataFactory.GetQuestionSettingEntityList());
            // No question setting means no category can be resolved, so 0 is returned.
            if (qsEntity == null)
            {
                return 0;
            }
            //カテゴリ
            string testCategoryName = dt.Rows[0][columnName_TestCategoryName].ToString();
            // The category name is converted through the question setting, and an empty result
            // returns 0.
            testCategoryName = ArgumentConverter.ConvertQuestionCategory(testCategoryName,
                QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(testCategoryName))
            {
                return 0;
            }
            //カテゴリ項目
            string testCategoryItemName = dt.Rows[0][columnName_TestCategoryItemName].ToString();
            // The item name is resolved likewise, and an empty result returns 0.
            testCategoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(testId, testCategoryItemName,
                QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(testCategoryItemName))
            {
                return 0;
            }
            //カテゴリ集計データテーブル
            DataTable categoryScoreDt = this.resultDataFactory.GetCategoryScoreDt(testId, testCategoryName);
            // The item must be a column of the category score table.
            if (!categoryScoreDt.Columns.Contains(testCategoryItemName))
            {
                return 0;
            }

            //名簿属性名
            string namelistPropertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            // The displayed attribute name is converted using the namelist entities and the
            // examinee table.
            namelistPropertyName = ArgumentConverter.ConvertNamelistProperty(namelistPropertyName,
                this.resultDataFactory.GetNamelistEntityList(), this.resultDataFactory.GetExamineeDt());
            // The attribute's column name in the category score table comes from
            // ExamineeDtCreator.
            string examineePropertyColumnName = ExamineeDtCreator.GetPropertyColumnName(namelistPropertyName);
            if (!categoryScoreDt.Columns.Contains(examineePropertyColumnName))
            {
                // Without that attribute column no rows can be filtered, so 0 is returned.
                return 0;
            }
            //名簿属性名：属性値
            string examineePropertyValue = dt.Rows[0][columnName_ExamineePropertyValue].ToString();
            // The attribute value is converted with the value dictionary so it matches the text
            // stored in the rows.
            examineePropertyValue = ArgumentConverter.ConvertNamelistPropertyValue(examineePropertyValue, namelistPropertyName,
                this.resultDataFactory.GetNamelistPropertyValueDictionary());

            decimal total = 0;
            int count = 0;
            foreach (DataRow dr in categoryScoreDt.Rows)
            {
                if (bool.Parse(dr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                {
                    // Exact string match of the row's attribute cell against the converted value.
                    if (dr[examineePropertyColumnName].ToString() == examineePropertyValue)
                    {
                        decimal rowScore = decimal.Parse(dr[testCategoryItemName].ToString());
                        decimal deviationValue = average - rowScore;
                        deviationValue *= deviationValue;
                        total += deviationValue;
                        count++;
                    }
                }
            }
            // Unlike the unfiltered versions, an empty subgroup returns 0 instead of dividing by
            // zero.
            if (count > 0)
            {
                return Math.Sqrt((double)total / count);
            }
            else
                return 0;
        }
        /// <summary>
        /// 母集団の標準偏差：配置フォルダ内の全受験者の標準偏差／カテゴリ単位×年組（名簿属性ではなく）
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public double GetStandardDiviation_CategoryxPropertyValue_TestYearClass(System.Data.DataTable dt)
        {

            //年・組・番号でなければ０を返す
            List<string> nameListPropertyNameList = this.GetExamineeKeyPropertyNameList();
            // Runs only when the key attributes are exactly three, in the order year (年 or 学年),
            // class (組 or クラス), number (番号 or 学籍番号); any other layout returns 0.
            if (nameListPropertyNameList.Count != 3
                || (nameListPropertyNameList[0] != "年" && nameListPropertyNameList[0] != "学年")
                || (nameListPropertyNameList[1] != "組" && nameListPropertyNameList[1] != "クラス")
                || (nameListPropertyNameList[2] != "番号" && nameListPropertyNameList[2] != "学籍番号")
            )
            {
                return 0;
            }

            // Mean over the same year/class subgroup that is filtered below.
            decimal average = GetAverage_CategoryxPropertyValue_TestYearClass(dt);

            //渡されたdtを元にtestIDを求める
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());

            //問題設定（＝＞問題設定マスタ）
            QuestionSettingEntity qsEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(
                    testId,
                    this.resultDataFactory.GetQuestionSettingEntityList());
            // No question setting for the test gives 0.
            if (qsEntity == null)
            {
                return 0;
            }
            //カテゴリ
            string testCategoryName = dt.Rows[0][columnName_TestCategoryName].ToString();
            // Category resolution follows the same steps as the other category methods; an empty
            // name gives 0.
            testCategoryName = ArgumentConverter.ConvertQuestionCategory(testCategoryName,
                QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(testCategoryName))
            {
                return 0;
            }
            //カテゴリ項目
            string testCategoryItemName = dt.Rows[0][columnName_TestCategoryItemName].ToString();
            // An item name that cannot be resolved gives 0.
            testCategoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(testId, testCategoryItemName,
                QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(testCategoryItemName))
            {
                return 0;
            }
            //カテゴリ集計データテーブル
            DataTable categoryScoreDt = this.resultDataFactory.GetCategoryScoreDt(testId, testCategoryName);
            // The item must be a column in the category score table.
            if (!categoryScoreDt.Columns.Contains(testCategoryItemName))
            {
                return 0;
            }

            // Subgroup membership is given by examinee ids from GetExamineeIdList_YearClass, not
            // by an attribute column.
            List<long> examineeIdList = GetExamineeIdList_YearClass(dt);

            decimal total = 0;
            int count = 0;
            foreach (DataRow dr in categoryScoreDt.Rows)
            {
                if (bool.Parse(dr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                {
                    // A row belongs to the subgroup when its NAMELISTID is in the list; Contains
                    // scans the list for each row.
                    if (examineeIdList.Contains(long.Parse(dr["NAMELISTID"].ToString())))
                    {
                        // Squared deviation from the subgroup mean is summed, as in the other
                        // variants.
                        decimal rowScore = decimal.Parse(dr[testCategoryItemName].ToString());
                        decimal deviationValue = average - rowScore;
                        deviationValue *= deviationValue;
                        total += deviationValue;
                        count++;
                    }
                }
            }
            // An empty subgroup returns 0 rather than dividing by zero.
            if (count > 0)
            {
                return Math.Sqrt((double)total / count);
            }
            else
                return 0;
            
        }
    }
}
