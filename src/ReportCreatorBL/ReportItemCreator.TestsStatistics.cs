/*
 * Computes per-test statistics for a report row held in a DataTable: an examinee's standard score,
 * the group average, standard deviation, maximum, minimum, head count and rank, plus self-scoring
 * sheet lookups and exam-type fields. Most statistic methods take testId = -100 to mean "resolve
 * from the table", picking ids[returnNumOnly(category item cell) - kokugoKamokuCount] from
 * GetExamineeAttendance_Tests. Each statistic then follows one of two paths. When
 * checkSetBunya(testId) holds, it walks the rows returned by setBunyaNum and reads category score
 * tables for every id from GetTestIDList_SameFolder_SameName. Otherwise it loops over the
 * attending examinee ids, writing each id into a copied table and reusing the per-examinee score
 * methods. GetExamineeDeviation_Tests chains the deviation, average and examinee-score methods,
 * and GetExamineeRankCount_Tests joins rank and count.
 */
using System;
using System.Data;
using Definition;
using QuestionSetting = Definition.QuestionSetting;
using System.Collections.Generic;
using System.Linq;

namespace ReportCreatorBL
{
    public partial class ReportItemCreator : IDisposable
    {
        /// <summary>
        /// Returns the standard score (score − mean) / SD × 10 + 50, or 0 when the resolved test
        /// index is out of range or nobody in the table attended. When testId is -100 it stays -100
        /// here, so each helper resolves the test again itself.
        /// </summary>
        public decimal GetExamineeDeviation_Tests(DataTable dt, long testId = -100)
        {
            if (testId == -100)
            {
                long[] ids = GetExamineeAttendance_Tests(dt);
                // The number from the category item cell minus kokugoKamokuCount indexes the
                // attendance id array. For example, returnNumOnly giving 4 with kokugoKamokuCount
                // 1 selects ids[3], and with only three ids the method returns 0.
                int cnt = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString()) - kokugoKamokuCount;
                if (!(cnt < ids.Length))
                {
                    return 0;
                }
                // CheckAttendance_Tests receives the index with testId still -100, so it picks
                // ids[cnt] itself; 0 is returned when no row's examinee attended that test.
                if (!(CheckAttendance_Tests(dt, cnt, testId)))
                {
                    return 0;
                }
            }
            else
            {
                // With an explicit testId the index argument is not read by CheckAttendance_Tests,
                // so 0 is passed.
                if (!(CheckAttendance_Tests(dt, 0, testId)))
                {
                    return 0;
                }
            }

            //偏差値
            DataTable dtCopy = dt.Copy();

            //偏差値=(回答者の素点-全員の教科平均点)➗全員の教科標準偏差点×10＋50
            double doubleDenominator = GetStandardDiviation_Tests(dtCopy, testId);
            // A zero deviation, which GetStandardDiviation_Tests also returns when its index
            // lookup is out of range, yields the midpoint 50 rather than a division by zero.
            if (doubleDenominator == 0)
            {
                return 50;
            }
            else
            {
                // The mean is read from the copy, while the examinee's own score is read from the
                // caller's table.
                decimal numerator = GetAverage_Tests(dtCopy, testId);
                decimal totalScore = GetExamineeScore_Tests(dt, testId);
                decimal decimalNumerator = totalScore - numerator;
                // A score exactly at the mean returns 50 directly, the same value the formula
                // would give.
                if (decimalNumerator == 0)
                {
                    return 50;
                }
                else
                {
                    // Worked example: score 72, mean 60 and deviation 8 give (12 / 8) × 10 + 50 =
                    // 65; a score below the mean gives a value under 50.
                    return (decimalNumerator / (decimal)doubleDenominator) * 10 + 50;
                }
            }
        }

        /// <summary>
        /// Computes the population standard deviation of the test: the square root of the mean
        /// squared difference between GetAverage_Tests and each attending examinee's score from
        /// GetExamineeScore_IDTests. Returns 0 when the -100 index lookup falls outside the
        /// attendance array.
        /// </summary>
        public double GetStandardDiviation_Tests(DataTable dt, long testId = -100)
        {
            // cnt stays 0 for an explicit testId. After the lookup, testId is never -100, so
            // CheckAttendance_Tests below does not use this index.
            int cnt = 0;
            if (testId == -100)
            {
                long[] ids = GetExamineeAttendance_Tests(dt);
                cnt =returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString()) - kokugoKamokuCount;
                if (!(cnt < ids.Length))
                {
                    return 0;
                }
                // The resolved id replaces -100, so every helper below receives a concrete test.
                testId = ids[cnt];
            }
            else
            {

            }
            //1.全員の平均点を出す
            decimal average = GetAverage_Tests(dt, testId);
            //2.データにあるすべての受験生のID取得
            //3.その受験生のテストの点数を2乗する
            DataTable dtCopy = dt.Copy();
            // The examinee id column is dropped and added again as a new string column. This
            // clears whatever ids the copy held, so each loop pass can write a single id into the
            // first row.
            if (dtCopy.Columns.Contains(columnName_ExamineeId))
            {
                dtCopy.Columns.Remove(columnName_ExamineeId);
                dtCopy.Columns.Add(columnName_ExamineeId);
            }
            else
            {
                dtCopy.Columns.Add(columnName_ExamineeId);
            }
            decimal total = 0;
            // Only examinees returned by GetExamineeTestIdList_Attending are considered, and each
            // must still pass the attendance check inside the loop.
            List<long> examineeTestIdList = GetExamineeTestIdList_Attending(testId);
            long cnt1 = 0;
            if (checkSetBunya(testId))
            {
                // For split tests the copy is replaced by the setBunyaNum result before any id is
                // written into it.
                dtCopy = setBunyaNum(dtCopy,testId);
            }
            foreach (long examineeId in examineeTestIdList)
            {
                // Only the first row receives the current id; CheckAttendance_Tests then tests the
                // copy's rows for attendance at testId.
                dtCopy.Rows[0][columnName_ExamineeId] = examineeId;
                if (CheckAttendance_Tests(dtCopy, cnt, testId))
                {
                    //本人の素点の取得をしてくれる関数
                    decimal personalTestScore = GetExamineeScore_IDTests(dtCopy, testId);
                    // The difference is squared, so scores above and below the mean add equally to
                    // the total.
                    decimal minusScore = average - personalTestScore;
                    minusScore = minusScore * minusScore;
                    total = total + minusScore;
                    // cnt1 counts the examinees that passed the attendance check and is the
                    // divisor below. Example: attending scores 50 and 70 with mean 60 give (100 +
                    // 100) / 2 = 100 and a result of 10.
                    cnt1++;
                }
            }
            //4.2で取り出したデータにあるすべての受験生のテストの点数を取り出し、全部の受験生の科目の総和を求める
            //5.3で求めた総和を受験生の数で割って、平均点を出す
            //6.5で出した平均点を平方根で求める。
            return Math.Sqrt((double)total / cnt1);
        }

        /// <summary>
        /// Returns the group mean for the resolved test, or 0 when the -100 index lookup is out of
        /// range. Split tests sum filtered category item values across the related tests and divide
        /// by a head count; other tests take an average from the per-test score table.
        /// </summary>
        public decimal GetAverage_Tests(DataTable dt, long testId = -100)
        {
            if (testId == -100)
            {
                long[] ids = GetExamineeAttendance_Tests(dt);
                int cnt = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString()) - kokugoKamokuCount;
                if (!(cnt < ids.Length))
                {
                    return 0;
                }
                testId = ids[cnt];
            }
            else
            {

            }
            //全員の点数の平均割る全員
            if (checkSetBunya(testId))
            {
                // Each row of the setBunyaNum result names a test, a category and a category item.
                // A row is skipped when its test has no question setting or when either name
                // converts to an empty value.
                DataTable tb = setBunyaNum(dt.Copy(),testId);
                decimal sumScore = 0;

                int cnt = 0;
                decimal answer;
                foreach (DataRow dr in tb.Rows)
                {
                    string testName = dr[columnName_TestName].ToString();
                    // ConvertTest maps the row's test name, relative to testId, to the test id
                    // whose question setting and category names are then looked up.
                    long lTestId = ArgumentConverter.ConvertTest(testId, testName, resultDataFactory.GetDataunitEntity());
                    QuestionSetting.QuestionSettingEntity questEnt = QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList());
                    if (questEnt == null)
                    {
                        continue;
                    }

                    string categoryName = dr[columnName_TestCategoryName].ToString();
                    categoryName = ArgumentConverter.ConvertQuestionCategory(categoryName, QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList()));
                    if (string.IsNullOrEmpty(categoryName))
                    {
                        continue;
                    }

                    string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                    categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(lTestId, categoryItemName, QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList()));
                    if (string.IsNullOrEmpty(categoryItemName))
                    {
                        continue;
                    }
                    // Scores are gathered from each id GetTestIDList_SameFolder_SameName returns
                    // for the converted test. Tests with no category score table, or without the
                    // item column, are skipped.
                    List<long> idList = GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(lTestId);

                    foreach (long lTestId_one in idList)
                    {
                        DataTable dtScore = GetResultDataFactory_All().GetCategoryScoreDt(lTestId_one, categoryName);
                        if (dtScore == null)
                        {
                            continue;
                        }
                        if (!dtScore.Columns.Contains(categoryItemName))
                        {
                            continue;
                        }

                        // The filter keeps rows whose exists-data column equals 'True', since the
                        // bool is formatted as "True" when concatenated; only those rows are
                        // summed.
                        using (DataView dv = new DataView(dtScore, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '"+ true + "'", null, DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView drDataVeiw in dv)
                            {
                                // decimal.Parse throws on an empty or non-numeric cell, so every
                                // kept row must hold a number in the item column.
                                sumScore = sumScore + decimal.Parse(drDataVeiw[categoryItemName].ToString());
                            }
                        }
                    }
                    // The divisor grows by getExamineeCount_Test_SameFolder_SameTestName once for
                    // each row that passed all the checks above.
                    cnt = cnt + getExamineeCount_Test_SameFolder_SameTestName(lTestId);

                }


                answer = 0;
                // A sum that is not positive, or a zero count, returns 0. Example: sums 120 and 90
                // with counts 3 and 2 give 210 / 5 = 42.
                if (sumScore > 0 && cnt > 0)
                {
                    answer = sumScore / cnt;
                }

                return answer;
            }
            else
            {
                // Each row of dt adds the Avg of the score column over rows flagged 'True' in
                // GetTestScoreDataTable(testId). A DBNull result, which Compute returns when no
                // row matches, adds nothing, and a missing table is skipped.
                decimal sum = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    DataTable testScore = resultDataFactory.GetTestScoreDataTable(testId);
                    if (testScore == null)
                    {
                        continue;
                    }
                    object o = testScore.Compute("Avg([" + TestScoreDtCreator.GetColumnNameScore() + "])","[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() +"] = '" +true + "'");
                    if (!(o is System.DBNull))
                    {
                        sum = sum + (decimal)o;
                    }                    
                }
                return sum;
            }
        }

        /// <summary>
        /// Returns the highest score for the resolved test, or 0 when the index lookup is out of
        /// range or the test id is 0. Split tests scan the filtered category item values of every
        /// related test; other tests score each attending examinee through
        /// GetExamineeScore_IDTests.
        /// </summary>
        public decimal GetMaximumScore_Tests(DataTable dt, long testId = -100)
        {
            if (testId == -100)
            {
                long[] ids = GetExamineeAttendance_Tests(dt);
                int cnt = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString()) - kokugoKamokuCount; ;
                if (!(cnt < ids.Length))
                {
                    return 0;
                }
                testId = ids[cnt];
            }
            else
            {

            }
            // A resolved or given id of 0 returns 0 before any table is read.
            if (testId == 0)
            {
                return 0;
            }
            if (checkSetBunya(testId))
            {
                DataTable tb = setBunyaNum(dt.Copy(), testId);
                decimal score;
                // The running maximum starts at 0, so the result never falls below 0 and stays 0
                // when no row passes the filters.
                score = 0;
                foreach (DataRow dr in tb.Rows)
                {
                    string testName = dr[columnName_TestName].ToString();
                    long lTestId = ArgumentConverter.ConvertTest(testId, testName, resultDataFactory.GetDataunitEntity());
                    QuestionSetting.QuestionSettingEntity questEnt = QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList());
                    if (questEnt == null)
                    {
                        continue;
                    }

                    string categoryName = dr[columnName_TestCategoryName].ToString();
                    categoryName = ArgumentConverter.ConvertQuestionCategory(categoryName, QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList()));
                    if (string.IsNullOrEmpty(categoryName))
                    {
                        continue;
                    }

                    string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                    categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(lTestId, categoryItemName, QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList()));
                    if (string.IsNullOrEmpty(categoryItemName))
                    {
                        continue;
                    }
                    List<long> idList = GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(lTestId);

                    foreach (long lTestId_one in idList)
                    {
                        DataTable dtScore = GetResultDataFactory_All().GetCategoryScoreDt(lTestId_one, categoryName);
                        if (dtScore == null)
                        {
                            continue;
                        }
                        if (!dtScore.Columns.Contains(categoryItemName))
                        {
                            continue;
                        }
                        using (DataView dv = new DataView(dtScore, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true + "'", null, DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView drDataVeiw in dv)
                            {
                                if (score < decimal.Parse(drDataVeiw[categoryItemName].ToString()))
                                {
                                    score = decimal.Parse(drDataVeiw[categoryItemName].ToString());
                                }
                            }
                        }
                    }
                }
                return score;
            }
            else
            {
                decimal case_skillScore = 0;
                DataTable dtCopy = dt.Copy();

                bool isExist = false;
                List<long> examineeTestIdList = GetExamineeTestIdList_Attending(testId);
                // The id column is added only when missing. Ids in the copy are overwritten below,
                // so the caller's table keeps its values.
                if (!(dtCopy.Columns.Contains(columnName_ExamineeId)))
                {
                    dtCopy.Columns.Add(columnName_ExamineeId);
                }
                foreach (long examineeTestId in examineeTestIdList)
                {
                    //受験生リストでぐるぐるする
                    foreach (DataRow dr in dtCopy.Rows)
                    {
                        // Every row of the copy gets the current examinee id before the score
                        // call, so the whole table stands for one examinee at a time.
                        dr[columnName_ExamineeId] = examineeTestId;
                    }
                    isExist = true;
                    //受験生が受けていたテストの最高得点
                    case_skillScore = Math.Max(case_skillScore, GetExamineeScore_IDTests(dtCopy, testId));
                }
                // isExist is false only when the attending list is empty, which gives 0.
                if (!(isExist))
                {
                    return 0;
                }
                return case_skillScore;
            }

        }

        /// <summary>
        /// Returns the lowest score for the resolved test, with the same test resolution, zero-id
        /// check and two paths as GetMaximumScore_Tests.
        /// </summary>
        public decimal GetMinimumScore_Tests(DataTable dt, long testId = -100)
        {
            // decimal.MaxValue makes the first compared score become the minimum. In the
            // split-test path nothing replaces it, so if no score row passes the filters that
            // value is returned.
            decimal case_skillScore = decimal.MaxValue;
            if (testId == -100)
            {
                long[] ids = GetExamineeAttendance_Tests(dt);
                int cnt = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString()) - kokugoKamokuCount;
                if (!(cnt < ids.Length))
                {
                    return 0;
                }
                testId = ids[cnt];
            }
            else
            {

            }
            if (testId == 0)
            {
                return 0;
            }

            // Split tests return from inside this block; every other test falls through to the
            // per-examinee loop below.
            if (checkSetBunya(testId))
            {
                DataTable tb = setBunyaNum(dt.Copy(), testId);
                if (checkSetBunya(testId))
                {
                    DataTable tb1 = setBunyaNum(dt.Copy(), testId);
                    foreach (DataRow dr in tb1.Rows)
                    {
                        string testName = dr[columnName_TestName].ToString();
                        long lTestId = ArgumentConverter.ConvertTest(testId, testName, resultDataFactory.GetDataunitEntity());
                        QuestionSetting.QuestionSettingEntity questEnt = QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList());
                        if (questEnt == null)
                        {
                            continue;
                        }

                        string categoryName = dr[columnName_TestCategoryName].ToString();
                        categoryName = ArgumentConverter.ConvertQuestionCategory(categoryName, QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList()));
                        if (string.IsNullOrEmpty(categoryName))
                        {
                            continue;
                        }

                        string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                        categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(lTestId, categoryItemName, QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList()));
                        if (string.IsNullOrEmpty(categoryItemName))
                        {
                            continue;
                        }
                        List<long> idList = GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(lTestId);

                        foreach (long lTestId_one in idList)
                        {
                            DataTable dtScore = GetResultDataFactory_All().GetCategoryScoreDt(lTestId_one, categoryName);
                            if (dtScore == null)
                            {
                                continue;
                            }
                            if (!dtScore.Columns.Contains(categoryItemName))
                            {
                                continue;
                            }
                            using (DataView dv = new DataView(dtScore, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true + "'", null, DataViewRowState.CurrentRows))
                            {
                                foreach (DataRowView drDataVeiw in dv)
                                {
                                    if (case_skillScore > decimal.Parse(drDataVeiw[categoryItemName].ToString()))
                                    {
                                        case_skillScore = decimal.Parse(drDataVeiw[categoryItemName].ToString());
                                    }
                                }
                            }
                        }
                    }
                    return case_skillScore;
                }

            }

            // For other tests, each attending examinee id is written into every row of a copy and
            // scored with GetExamineeScore_IDTests.
            DataTable dtCopy = dt.Copy();
            bool isExist = false;
            List<long> examineeTestIdList = GetExamineeTestIdList_Attending(testId);
            if (!(dtCopy.Columns.Contains(columnName_ExamineeId)))
            {
                dtCopy.Columns.Add(columnName_ExamineeId);
            }
            foreach (long examineeTestId in examineeTestIdList)
            {
                //受験生リストでぐるぐるする
                foreach (DataRow dr in dtCopy.Rows)
                {
                    dr[columnName_ExamineeId] = examineeTestId;
                }
                isExist = true;
                //受験生が受けていたテストの最低得点
                case_skillScore = Math.Min(case_skillScore, GetExamineeScore_IDTests(dtCopy, testId));
            }
            // With no attending examinees, 0 is returned in place of decimal.MaxValue.
            if (!(isExist))
            {
                return 0;
            }
            return case_skillScore;

        }

        /// <summary>
        /// Formats rank and count as " rank / count " with a space on each side; for example, rank
        /// "3" of 40 gives " 3 / 40 ". An empty string is returned when the count is 0, even if a
        /// rank was found.
        /// </summary>
        public string GetExamineeRankCount_Tests(DataTable dt, long testId = -100)
        {
            string examineeTestCount = GetExamineeCount_Tests(dt, testId).ToString();

            string examineeTestRank = GetExamineeRank_Tests(dt, testId);

            if (examineeTestCount != "0")
            {
                return " " + examineeTestRank + " / " + examineeTestCount + " ";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns how many examinees the resolved test has, or 0 for an out-of-range index or test
        /// id 0. Split tests count every row flagged 'True' in each item column of each related
        /// test, once per accepted row and related test. Other tests return the size of the
        /// attending id list.
        /// </summary>
        public int GetExamineeCount_Tests(DataTable dt, long testId= -100)
        {       
            if (testId == -100)
            {
                long[] ids = GetExamineeAttendance_Tests(dt);
                int cnt = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString()) - kokugoKamokuCount;
                if (!(cnt < ids.Length))
                {
                    return 0;
                }
                testId = ids[cnt];
            }
            else
            {

            }

            if (testId == 0)
            {
                return 0;
            }

            if (checkSetBunya(testId))
            {
                DataTable tb = setBunyaNum(dt.Copy(), testId);
                if (checkSetBunya(testId))
                {
                    DataTable tb1 = setBunyaNum(dt.Copy(), testId);

                    int ans = 0;
                    foreach (DataRow dr in tb1.Rows)
                    {
                        string testName = dr[columnName_TestName].ToString();
                        long lTestId = ArgumentConverter.ConvertTest(testId, testName, resultDataFactory.GetDataunitEntity());
                        QuestionSetting.QuestionSettingEntity questEnt = QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList());
                        if (questEnt == null)
                        {
                            continue;
                        }

                        string categoryName = dr[columnName_TestCategoryName].ToString();
                        categoryName = ArgumentConverter.ConvertQuestionCategory(categoryName, QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList()));
                        if (string.IsNullOrEmpty(categoryName))
                        {
                            continue;
                        }

                        string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                        categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(lTestId, categoryItemName, QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList()));
                        if (string.IsNullOrEmpty(categoryItemName))
                        {
                            continue;
                        }
                        List<long> idList = GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(lTestId);

                        foreach (long lTestId_one in idList)
                        {
                            DataTable dtScore = GetResultDataFactory_All().GetCategoryScoreDt(lTestId_one, categoryName);
                            if (dtScore == null)
                            {
                                continue;
                            }
                            if (!dtScore.Columns.Contains(categoryItemName))
                            {
                                continue;
                            }

                            using (DataView dv = new DataView(dtScore, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true + "'", null, DataViewRowState.CurrentRows))
                            {
                                foreach (DataRowView drDataVeiw in dv)
                                {
                                     ans++;
                                }
                            }
                        }
                    }
                    return ans;
                }

            }

            DataTable dtCopy = dt.Copy();
            List<long> examineeTestIdList = GetExamineeTestIdList_Attending(testId);

            return examineeTestIdList.Count();
        }


        /// <summary>
        /// Returns the examinee's rank as text, or an empty string when no rank can be found. That
        /// happens for an out-of-range index, a negative test id, an empty property or property
        /// value, or a missing rank table.
        /// </summary>
        public string GetExamineeRank_Tests(DataTable dt, long testId = -100)
        {
            if (testId == -100)
            {
                long[] ids = GetExamineeAttendance_Tests(dt);
                int cnt = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString()) - kokugoKamokuCount;
                if (!(cnt < ids.Length))
                {
                    return "";
                }
                testId = ids[cnt];
            }
            else
            {

            }

            // Any negative id is rejected here, while test id 0 passes through.
            if (testId < 0)
            {
                return "";
            }

            if (checkSetBunya(testId))
            {
                DataTable tb = setBunyaNum(dt.Copy(), testId); ;
                decimal score;
                score = 0;
                // First pass: adds up the examinee's own item scores across the setBunyaNum rows,
                // using resultDataFactory's category tables; this pass does not check for a
                // question setting.
                foreach (DataRow dr in tb.Rows)
                {
                    string testName = dr[columnName_TestName].ToString();
                    long lTestId = ArgumentConverter.ConvertTest(testId, testName, resultDataFactory.GetDataunitEntity());

                    string categoryName = dr[columnName_TestCategoryName].ToString();
                    categoryName = ArgumentConverter.ConvertQuestionCategory(categoryName, QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList()));
                    if (string.IsNullOrEmpty(categoryName))
                    {
                        continue;
                    }

                    string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                    categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(lTestId, categoryItemName, QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList()));
                    if (string.IsNullOrEmpty(categoryItemName))
                    {
                        continue;
                    }

                    // The examinee id is read from each row, and long.Parse throws when the cell
                    // is not a number.
                    long examineeId = long.Parse(dr[columnName_ExamineeId].ToString());
                    DataTable dtScore = resultDataFactory.GetCategoryScoreDt(lTestId, categoryName);
                    if (dtScore == null)
                    {
                        continue;
                    }
                    if (!dtScore.Columns.Contains(categoryItemName))
                    {
                        continue;
                    }

                    decimal trueTestScore;
                    trueTestScore = 0;

                    // The view is filtered on NamelistEntity's id column. A score counts only when
                    // exactly one row matches, and TryParse leaves 0 for a value it cannot parse.
                    using (DataView dv = new DataView(dtScore, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(),
                                                                                            "", DataViewRowState.CurrentRows))
                    {
                        if (dv.Count != 1)
                        {
                            continue;
                        }
                        string testScore = dv[0][categoryItemName].ToString();
                        decimal.TryParse(testScore, out trueTestScore);
                    }

                    score = score + trueTestScore;
                }




                int ans;
                // Second pass: the rank starts at 1 and rises by one for each filtered item value,
                // in any related test, that is strictly greater than the summed score, so ties
                // share the better rank. Example: a sum of 150 against values 160, 150 and 140
                // gives rank 2.
                ans = 1;
                foreach (DataRow dr in tb.Rows)
                {
                    string testName = dr[columnName_TestName].ToString();
                    long lTestId = ArgumentConverter.ConvertTest(testId, testName, resultDataFactory.GetDataunitEntity());
                    QuestionSetting.QuestionSettingEntity questEnt = QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList());
                    if (questEnt == null)
                    {
                        continue;
                    }

                    string categoryName = dr[columnName_TestCategoryName].ToString();
                    categoryName = ArgumentConverter.ConvertQuestionCategory(categoryName, QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList()));
                    if (string.IsNullOrEmpty(categoryName))
                    {
                        continue;
                    }

                    string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                    categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(lTestId, categoryItemName, QuestionSettingEntityGetter.GetQuestionSettingEntity(lTestId, resultDataFactory.GetQuestionSettingEntityList()));
                    if (string.IsNullOrEmpty(categoryItemName))
                    {
                        continue;
                    }
                    List<long> idList = GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(lTestId);

                    foreach (long lTestId_one in idList)
                    {
                        DataTable dtScore = GetResultDataFactory_All().GetCategoryScoreDt(lTestId_one, categoryName);
                        if (dtScore == null)
                        {
                            continue;
                        }
                        if (!dtScore.Columns.Contains(categoryItemName))
                        {
                            continue;
                        }

                        using (DataView dv = new DataView(dtScore, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true + "'", null, DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView drDataVeiw in dv)
                            {                           
                                if (score < decimal.Parse(drDataVeiw[categoryItemName].ToString()))
                                {
                                    ans++;
                                }
                            }
                        }
                    }
                }
                return ans.ToString();
            }

            // For other tests, each row's test name is converted to a test id, and the resulting
            // list is passed to GetTestRankDt.
            List<long> List_case_skillTestId = new List<long>();
            foreach (DataRow dr in dt.Rows)
            {
                List_case_skillTestId.Add(ArgumentConverter.ConvertTest(testId, dr[columnName_TestName].ToString(), resultDataFactory.GetDataunitEntity()));
            }
            DataTable Rank = null;
            // When the table has an examinee property column, the rank table is narrowed to
            // examinees sharing the first row's property value. A property or value that converts
            // to empty gives an empty string.
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                string examineeProperty = dt.Rows[0][columnName_ExamineePropertyName].ToString();
                examineeProperty = ArgumentConverter.ConvertNamelistProperty(examineeProperty, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());
                if (string.IsNullOrEmpty(examineeProperty))
                {
                    return "";
                }

                string examineePropretyValue = "";
                // GetExamineePropertyValue receives a one-row clone holding only the first row.
                using (DataTable dt1 = dt.Clone())
                {
                    dt1.ImportRow(dt.Rows[0]);
                    examineePropretyValue = GetExamineePropertyValue(dt1);

                }
                if (string.IsNullOrEmpty(examineePropretyValue))
                {
                    return "";
                }

                Rank = resultDataFactory.GetTestRankDt(List_case_skillTestId, examineeProperty,examineePropretyValue);
            }
            else
            {
                Rank = resultDataFactory.GetTestRankDt(List_case_skillTestId);
            }
            if (Rank == null)
            {
                return "";
            }
            // getRank looks up the first row's examinee id in the rank table.
            return getRank(long.Parse(dt.Rows[0][columnName_ExamineeId].ToString()), Rank);
        }

        /// <summary>
        /// Returns true as soon as any row's examinee attended the test, and false for an empty
        /// table or when none did. Num is read only when testId is -100, to pick ids[Num].
        /// </summary>
        public bool CheckAttendance_Tests(DataTable dt, long Num, long testId = -100)
        {
            if (testId == -100)
            {
                long[] ids = GetExamineeAttendance_Tests(dt);
                testId = ids[Num];
            }
            else
            {

            }
            foreach (DataRow dr in dt.Rows)
            {
                // Every row needs a numeric examinee id; long.Parse throws on an empty cell.
                long examineeId = long.Parse(dr[columnName_ExamineeId].ToString());
                bool isAttendance = getExamineeAttendance(testId, examineeId);
                if (isAttendance)
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Returns the examinee's value from the first child of parentDataunitId whose option row
        /// has type '自己採点シート' and whose table holds a usable row, reading the column chosen below.
        /// Returns an empty string when nothing matches.
        /// </summary>
        public string GetJikoSaitenScore(DataTable dt)
        {
            //受験の教科の子以下にある自己採点データを探す
            List<long> childDataunitIdList = resultDataFactory.GetDataunitEntity().GetChildDataunitIdList(parentDataunitId);
            DataRow[] drOption = new DataRow[1];

            foreach (long childDataunitId in childDataunitIdList)
            {
                drOption = resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID = '" + childDataunitId.ToString() + "' AND DATAUNITOPTIONTYPE = '自己採点シート'");
                if (drOption.Length != 0)
                {

                    // The test is resolved as in the statistics above; an out-of-range index ends
                    // the whole search with an empty string.
                    long[] ids = GetExamineeAttendance_Tests(dt);
                    int testNum = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString()) - kokugoKamokuCount;
                    if (!(testNum < ids.Length))
                    {
                        return "";
                    }
                    long testId = ids[testNum];
                    DataRow[] drs = new DataRow[1];
                    string colemName = "";
                    // For split tests the column name comes from GetTestsName. Otherwise it is the
                    // DATAUNITOPTIONTYPE of the test's option row named '科目', and without that row
                    // the search stops with an empty string.
                    if (checkSetBunya(testId))
                    {
                        colemName = GetTestsName(dt);
                    }
                    else
                    {
                        drs = resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID = '" + testId.ToString() + "' AND DATAUNITOPTIONNAME = '科目'");
                        if (drs.Length != 0)
                        {
                            colemName = drs[0]["DATAUNITOPTIONTYPE"].ToString();
                        }
                        else
                        {
                            return "";
                        }
                    }

                    // The examinee id comes from the first row, and the sheet's dataunit id from
                    // the matched option row.
                    long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

                    long childDataunitId1 = long.Parse(drOption[0]["DATAUNITID"].ToString());


                    // A child whose score table is missing, lacks the examinee's NAMELISTID row or
                    // lacks the column does not end the loop; the search moves on to the next
                    // child.
                    DataTable rankDt = resultDataFactory.GetScoreDataTable(childDataunitId1);
                    if (rankDt!=null)
                    {
                        DataRow[] drScore = rankDt.Select("NAMELISTID = '" + examineeId.ToString() + "'");

                        if (drScore.Length!=0&& rankDt.Columns.Contains(colemName))
                        {
                            return drScore[0][colemName].ToString();
                        }
                    }
                }
            }
            return "";
        }

    /// <summary>
    /// Performs the same lookup as GetJikoSaitenScore, with three differences. It searches the
    /// children of FolderID, falling back to the children of parentDataunitId's parent when
    /// FolderID has none. It takes parentDataunitId as the test id directly. It reads scores
    /// through resultDataFactory_All.GetTestScoreTable.
    /// </summary>
    public string GetJikoSaitenScore_test(DataTable dt)
        {
            //自己採点シートの探し方を変えてみる　教科→テストで選ぶ
            List<long> jikosaitenUpIdList = resultDataFactory.GetDataunitEntity().GetChildDataunitIdList(FolderID);
            DataRow[] drOption = new DataRow[1];

            if (jikosaitenUpIdList.Count==0)
            {
                jikosaitenUpIdList = resultDataFactory.GetDataunitEntity().GetChildDataunitIdList(resultDataFactory.GetDataunitEntity().GetParentDataunitID(parentDataunitId));
            }

            foreach (long childDataunitId in jikosaitenUpIdList)
            {
                drOption = resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID = '" + childDataunitId.ToString() + "' AND DATAUNITOPTIONTYPE = '自己採点シート'");
                if (drOption.Length != 0)
                {
                    long testId = parentDataunitId;
                    DataRow[] drs = new DataRow[1];
                    string colemName = "";
                    if (checkSetBunya(testId))
                    {
                        colemName = GetTestsName(dt);
                    }
                    else
                    {
                        drs = resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID = '" + testId.ToString() + "' AND DATAUNITOPTIONNAME = '科目'");
                        if (drs.Length != 0)
                        {
                            colemName = drs[0]["DATAUNITOPTIONTYPE"].ToString();
                        }
                        else
                        {
                            return "";
                        }
                    }

                    // Both ids are parsed with long.Parse, so the first row's examinee id and the
                    // option row's DATAUNITID must be numeric.
                    long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

                    long childDataunitId1 = long.Parse(drOption[0]["DATAUNITID"].ToString());

                    DataTable rankDt = resultDataFactory_All.GetTestScoreTable(childDataunitId1);
                     
                    if (rankDt != null)
                    {
                        DataRow[] drScore = rankDt.Select("NAMELISTID = '" + examineeId.ToString() + "'");

                        if (drScore.Length != 0 && rankDt.Columns.Contains(colemName))
                        {
                            return drScore[0][colemName].ToString();
                        }
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Returns '自己採点' when any child of parentDataunitId with a '自己採点シート' option has a score
        /// row for the first row's examinee, and '-' otherwise.
        /// </summary>
        public string isReadJikosaitenSheet_exam(DataTable dt)
        {
            //受験の教科の子以下にある自己採点データを探す
            List<long> childDataunitIdList = resultDataFactory.GetDataunitEntity().GetChildDataunitIdList(parentDataunitId);
            DataRow[] drOption = new DataRow[1];

            foreach (long childDataunitId in childDataunitIdList)
            {
                drOption = resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID = '" + childDataunitId.ToString() + "' AND DATAUNITOPTIONTYPE = '自己採点シート'");
                if (drOption.Length != 0)
                {
                    long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
                    long childDataunitId1 = long.Parse(drOption[0]["DATAUNITID"].ToString());
                    // A missing score table for this child is skipped, and the search continues
                    // with the next child.
                    DataTable tb = resultDataFactory.GetScoreDataTable(childDataunitId1);
                    if (tb!=null)
                    {
                        DataRow[] drs = tb.Select("NAMELISTID = '" + examineeId.ToString() + "'");
                        if (drs.Length!=0)
                        {
                            return "自己採点";
                        }
                    }
                }
            }
            return "-";
        }
        /// <summary>
        /// Performs the same check as isReadJikosaitenSheet_exam over the children of FolderID, or
        /// of parentDataunitId's parent when that list is empty, using resultDataFactory_All's
        /// score tables.
        /// </summary>
        public string isReadJikosaitenSheet_test(DataTable dt)
        {
            //受験の教科の子以下にある自己採点データを探す
            List<long> jikosaitenUpIdList = resultDataFactory.GetDataunitEntity().GetChildDataunitIdList(FolderID);

            DataRow[] drOption = new DataRow[1];

            if (jikosaitenUpIdList.Count == 0)
            {
                jikosaitenUpIdList = resultDataFactory.GetDataunitEntity().GetChildDataunitIdList(resultDataFactory.GetDataunitEntity().GetParentDataunitID(parentDataunitId));
            }

            foreach (long childDataunitId in jikosaitenUpIdList)
            {
                drOption = resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID = '" + childDataunitId.ToString() + "' AND DATAUNITOPTIONTYPE = '自己採点シート'");
                if (drOption.Length != 0)
                {
                    long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
                    long childDataunitId1 = long.Parse(drOption[0]["DATAUNITID"].ToString());

                    DataTable tb = resultDataFactory_All.GetTestScoreTable(childDataunitId1);
                    if (tb != null)
                    {
                        DataRow[] drs = tb.Select("NAMELISTID = '" + examineeId.ToString() + "'");
                        if (drs.Length != 0)
                        {
                            return "自己採点";
                        }
                    }
                }
            }
            return "-";
        }

        /// <summary>
        /// Returns the 受験型名 for the first row's examinee. returnNumOnly of the exam type column is
        /// passed with the examinee id to getExamAttId, and a '-' result gives an empty string.
        /// </summary>
        public string getExamTypeName(DataTable dt)
        {
            int num = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            string examineeId = dt.Rows[0][columnName_ExamineeId].ToString();

            string typeID = getExamAttId(examineeId, dt, num);

            if (typeID == "-")
            {
                return "";
            }

            //受験型情報の読み取り
            DataRow[] examTypeDrs = examTypeds.Tables["tableName_examType"].Select("unitID ='" + parentDataunitId.ToString() + "' AND 受験型ID = '" + typeID + "'");
            // Type rows are filtered by parentDataunitId and the type id, and the first match is
            // read without a length check, so at least one row must match.
            return examTypeDrs[0]["受験型名"].ToString();
        }

        /// <summary>
        /// Resolves the type as getExamTypeName does, then uses returnNumOnly of the category item
        /// cell as a position among the matching type rows. It returns that row's 教科グループ名, or its
        /// テスト名 when the group name is empty, and an empty string when the position is past the
        /// end.
        /// </summary>
        public string getSubjectName(DataTable dt)
        {
            int num = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            int num2 = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString());
            string examineeId = dt.Rows[0][columnName_ExamineeId].ToString();
            string typeID = getExamAttId(examineeId, dt, num);

            if (typeID == "-")
            {
                return "";
            }
            
            DataRow[] examTypeDrs = examTypeds.Tables["tableName_examType"].Select("unitID ='" + parentDataunitId.ToString() + "' AND 受験型ID = '" + typeID + "'");
            // Example: with three matching rows, num2 = 2 reads the third row, and num2 = 3
            // returns an empty string.
            if (examTypeDrs.Length>num2)
            {
                string subject_name = examTypeDrs[num2]["教科グループ名"].ToString();
                if (subject_name == "")
                {
                    return examTypeDrs[num2]["テスト名"].ToString();
                }
                else
                {
                    return subject_name;
                }
            }
            return "";

        }
        /// <summary>
        /// Reads the 加重 cell of the positioned type row and converts it through the string overload
        /// of getKajyu. Returns 0 when the type is '-' or the position is out of range.
        /// </summary>
        public decimal getKajyu(DataTable dt)
        {
            int num = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            int num2 = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString());
            string examineeId = dt.Rows[0][columnName_ExamineeId].ToString();

            string typeID = getExamAttId(examineeId, dt, num);

            if (typeID == "-")
            {
                return 0;
            }

            DataRow[] examTypeDrs = examTypeds.Tables["tableName_examType"].Select("unitID ='" + parentDataunitId.ToString() + "' AND 受験型ID = '" + typeID + "'");
            if (examTypeDrs.Length>num2)
            {
                return getKajyu(examTypeDrs[num2]["加重"].ToString());
            }
            else
            {
                return 0;
            }

        }
        /// <summary>
        /// Returns the 点数 cell of the positioned type row as a decimal, or 0 when the type is '-'
        /// or the position is out of range. decimal.Parse throws on a non-numeric cell.
        /// </summary>
        public decimal getMaxScore(DataTable dt)
        {
            int num = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            int num2 = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString());
            string examineeId = dt.Rows[0][columnName_ExamineeId].ToString();

            string typeID = getExamAttId(examineeId, dt, num);

            if (typeID == "-")
            {
                return 0;
            }

            DataRow[] examTypeDrs = examTypeds.Tables["tableName_examType"].Select("unitID ='" + parentDataunitId.ToString() + "' AND 受験型ID = '" + typeID + "'");
            if (examTypeDrs.Length>num2)
            {
                return decimal.Parse(examTypeDrs[num2]["点数"].ToString());
            }
            else
            {
                return 0;
            }
            
        }

    }
}
