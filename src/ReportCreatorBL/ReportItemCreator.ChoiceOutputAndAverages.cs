/*
 * Turns a selected report item into a display string, and computes the score averages, point
 * allocations and score rates behind those items. The getChoiceOutPut overloads either walk the
 * checked rows of choiceOutPutdt up to an index stored in the first row of dt, or take the item
 * name directly, then dispatch to helpers; the _Exam variants pass an explicit test id to the
 * _Tests helpers. The aggregate methods read each row of dt and resolve its test, category, item
 * or examinee property through ArgumentConverter. They then fetch score tables from
 * resultDataFactory and compute over rows whose examinee-data flag column holds "True". Most of
 * them add per-row results together, while GetAverage_Exam and GetAverage_Category_Exam divide by
 * the number of child tests that produced a value. All of them rely on class state such as
 * choiceOutPutdt, parentDataunitId, resultDataFactory, dataUnitEntity and the column-name fields
 * being set beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Definition;
using Definition.QuestionSetting;
using System.Data;

namespace ReportCreatorBL
{
    /// <summary>
    /// **07149 w4 ﾚﾎﾟｰﾄ作成機能
    /// レポート作成に必要な要素を作成するクラス
    /// </summary>
    public partial class ReportItemCreator : IDisposable
    {
        #region 処理
        /// <summary>
        /// 出力項目を取得します
        /// </summary>
        /// <param name="dt">値が出力されているテーブル</param>
        /// <returns>出力して欲しい項目</returns>
        public string getChoiceOutPut(DataTable dt)
        {

            // A null choiceOutPutdt means there is no selection configuration. The method then
            // returns an empty string before dt is read, so an empty dt does not throw on this
            // path.
            if (choiceOutPutdt == null)
            {
                return "";
            }
            // The selected item index comes from the first row of dt only. An empty dt throws
            // IndexOutOfRangeException, and a DBNull or non-numeric cell makes int.Parse throw
            // FormatException.
            int choice = int.Parse(dt.Rows[0][columnName_ChoiceOutPut].ToString());
            // count holds the number of checked rows passed so far, so choice is a zero-based
            // position among checked rows only. Example: rows checked False, True, True with
            // choice 1: the second row has count 0 and does not match, so count becomes 1; the
            // third row then matches and its itemName is used.
            int count = 0;
            foreach (DataRow dr in choiceOutPutdt.Rows)
            {
                // The check is an exact, case-sensitive string comparison. A bool column renders
                // true as "True", but a string column must hold exactly that text, or the row is
                // treated as unchecked and does not advance count.
                if (dr["checkCol"].ToString() != "True")
                {
                    continue;
                }
                // Unchecked rows never reach this test because of the continue above. Only checked
                // rows that are not the chosen one increment count in the else branch.
                if (choice == count)
                {

                    string item = dr["itemName"].ToString();

                    // Each known item name maps to one aggregate helper, and an unrecognised name
                    // falls to the default case and yields an empty string. All numeric results
                    // are formatted with ToString under the current culture.
                    switch (item)
                    {
                        case "平均点":
                            return GetAverage_Test(dt).ToString();
                        case "得点率自分":
                            // The examinee's own score rate is score divided by point allocation,
                            // kept as a fraction rather than a percentage. Example: score 45 with
                            // allocation 60 gives "0.75".
                            decimal examinee = GetExamineeScore_Test(dt);
                            // A zero score or a zero point allocation returns "0" without
                            // dividing, as the overload taking categoryStr does.
                            decimal examineeAllocation = GetPointAllocation_Test(dt);
                            // Because the allocation test is "> 0", a negative allocation also
                            // produces "0" instead of a negative ratio.
                            if (examinee != 0 && examineeAllocation > 0)
                                return (examinee / examineeAllocation).ToString();
                            else
                                return "0";
                        // The overall average score rate divides the value from GetAverage_Test by
                        // the same allocation used for the examinee's rate. Example: average 30
                        // with allocation 50 gives "0.6".
                        case "得点率全体平均":
                            decimal hyouka = GetAverage_Test(dt);
                            decimal hyoukaAllocation = GetPointAllocation_Test(dt);
                            if (hyouka != 0 && hyoukaAllocation > 0)
                                return (hyouka / hyoukaAllocation).ToString();
                            else
                                return "0";
                        case "偏差値":
                            return GetExamineeDeviation_Test(dt).ToString();
                        case "順位":
                            // The rank helper receives a copy of dt with the examinee property
                            // column removed. Copy duplicates both schema and rows, so the
                            // caller's dt keeps its column.
                            DataTable copiedtable = dt.Copy();
                            if (copiedtable.Columns.Contains(columnName_ExamineePropertyName))
                                copiedtable.Columns.Remove(columnName_ExamineePropertyName);
                            return GetExamineeRank_Test(copiedtable).ToString();
                        case "受験者数":
                            return GetExamineeCount_Test(dt).ToString();
                        case "最高点":
                            return GetMaximumScore_Test(dt).ToString();
                        case "最低点":
                            return GetMinimumScore_Test(dt).ToString();
                        // Reached when the checked row at the chosen index names an item this
                        // switch does not know.
                        default:
                            return "";
                    }
                }
                else
                {
                    count++;
                }
            }
            // Reached when choice is negative or not smaller than the number of checked rows, so
            // no row matched.
            return "";

        }
        /// <summary>
        /// 引数のカテゴリの出力項目の値取得
        /// </summary>
        /// <param name="dt">値が出力されているデータテーブル</param>
        /// <param name="categoryStr">カテゴリ</param>
        /// <returns>出力値</returns>
        public string getChoiceOutPut(DataTable dt, string categoryStr)
        {

            // choiceOutPutdt is used here only as a gate. The item itself comes from categoryStr,
            // and neither checkCol nor the index column of dt is read.
            if (choiceOutPutdt == null)
            {
                return "";
            }
            // allocation is shared by the two rate cases below. It stays 0 for every other case.
            decimal allocation = 0;
            // categoryStr is matched against the same item names as the index-based overload, with
            // the same helpers and the same "0" result when the score or allocation is zero.
            switch (categoryStr)
            {
                case "平均点":
                    return GetAverage_Test(dt).ToString();
                case "得点率自分":
                    decimal examinee = GetExamineeScore_Test(dt);
                    allocation = GetPointAllocation_Test(dt);
                    if (examinee != 0 && allocation > 0)
                        return (examinee / allocation).ToString();
                    else
                        return "0";
                case "得点率全体平均":
                    decimal hyouka = GetAverage_Test(dt);
                    allocation = GetPointAllocation_Test(dt);
                    if (hyouka != 0 && allocation > 0)
                        return (hyouka / allocation).ToString();
                    else
                        return "0";
                case "偏差値":
                    return GetExamineeDeviation_Test(dt).ToString();
                case "順位":
                    DataTable copiedtable = dt.Copy();
                    if (copiedtable.Columns.Contains(columnName_ExamineePropertyName))
                        copiedtable.Columns.Remove(columnName_ExamineePropertyName);
                    // The rank helper gets a copy of dt without the examinee property column, so
                    // the caller's table is left unchanged.
                    return GetExamineeRank_Test(copiedtable).ToString();
                case "受験者数":
                    return GetExamineeCount_Test(dt).ToString();
                case "最高点":
                    return GetMaximumScore_Test(dt).ToString();
                case "最低点":
                    return GetMinimumScore_Test(dt).ToString();
                // Any unrecognised categoryStr, including null, returns an empty string.
                default:
                    return "";
            }
        }
        /// <summary>
        /// 転記事項選択マスターからの値を出力
        /// </summary>
        /// <param name="dt">データテーブル</param>
        /// <param name="testId">ﾃｽﾄID</param>
        /// <returns>出力値</returns>
        public string getChoiceOutPut_Exam(DataTable dt, long testId = -100)
        {
            // Without a selection table there is nothing to index into, so the method returns an
            // empty string without reading dt or testId.
            if (choiceOutPutdt == null)
            {
                return "";
            }
            // The chosen index is read from the first row of dt. An empty table or a non-numeric
            // cell throws before the loop starts.
            int choice = int.Parse(dt.Rows[0][columnName_ChoiceOutPut].ToString());
            int count = 0;
            foreach (DataRow dr in choiceOutPutdt.Rows)
            {
                // Rows for the examinee count item are skipped without advancing count, so choice
                // indexes only the remaining checked items. Example: checked rows 平均点, 受験者数, 最高点
                // with choice 1 select 最高点 here, whereas getChoiceOutPut would select 受験者数. For
                // the same reason the switch below has no examinee count case.
                if (dr["checkCol"].ToString() != "True" || dr["itemName"].ToString() == "受験者数")
                {
                    continue;
                }
                // Only a checked, non-skipped row at position choice is evaluated; every other
                // eligible row just increments count.
                if (choice == count)
                {

                    string item = dr["itemName"].ToString();

                    switch (item)
                    {
                        case "平均点":
                            // testId defaults to -100 when omitted. That value is forwarded to
                            // every item here, as in the overload taking categoryStr.
                            return GetAverage_Tests(dt, testId).ToString();
                        case "得点率自分":
                            // Score and allocation are fetched for the given testId. A zero score,
                            // or an allocation that is not positive, yields "0" instead of a
                            // division.
                            decimal examinee = GetExamineeScore_Tests(dt, testId);
                            decimal examineeAllocation = GetPointAllocation_Tests(dt, testId);
                            if (examinee != 0 && examineeAllocation > 0)
                                return (examinee / examineeAllocation).ToString();
                            else
                                return "0";
                        case "得点率全体平均":
                            // The overall average score rate is the test average divided by the
                            // allocation for the same testId. Example: average 42 with allocation
                            // 60 gives "0.7".
                            decimal hyouka = GetAverage_Tests(dt, testId);
                            decimal hyoukaAllocation = GetPointAllocation_Tests(dt, testId);
                            if (hyouka != 0 && hyoukaAllocation > 0)
                                return (hyouka / hyoukaAllocation).ToString();
                            else
                                return "0";
                        case "偏差値":
                            return GetExamineeDeviation_Tests(dt, testId).ToString();
                        case "順位":
                            DataTable copiedtable = dt.Copy();
                            if (copiedtable.Columns.Contains(columnName_ExamineePropertyName))
                                copiedtable.Columns.Remove(columnName_ExamineePropertyName);
                            // The rank here comes from GetExamineeRankCount_Tests, given a copy of
                            // dt without the examinee property column plus testId. The caller's dt
                            // is not modified.
                            return GetExamineeRankCount_Tests(copiedtable, testId).ToString();
                        case "最高点":
                            return GetMaximumScore_Tests(dt, testId).ToString();
                        case "最低点":
                            return GetMinimumScore_Tests(dt, testId).ToString();
                        // An item name this switch does not handle, among the rows counted above,
                        // returns an empty string.
                        default:
                            return "";
                    }
                }
                else
                {
                    count++;
                }
            }
            // Reached when choice is outside the range of eligible checked rows.
            return "";
        }
        /// <summary>
        /// 転記事項選択マスターからの値を出力
        /// </summary>
        /// <param name="dt">データテーブル</param>
        /// <param name="categoryStr">カテゴリ</param>
        /// <param name="testId">ﾃｽﾄID</param>
        /// <returns>出力値</returns>
        public string getChoiceOutPut_Exam(DataTable dt, string categoryStr, long testId = -100)
        {
            // A null selection table short-circuits to an empty string before dt is indexed.
            if (choiceOutPutdt == null)
            {
                return "";
            }
            // The index still comes from the first row of dt, even though the item evaluated below
            // is categoryStr and not the row's itemName. The loop therefore only confirms that
            // choice points at an existing eligible row.
            int choice = int.Parse(dt.Rows[0][columnName_ChoiceOutPut].ToString());
            int count = 0;
            foreach (DataRow dr in choiceOutPutdt.Rows)
            {
                // As in the other _Exam overload, unchecked rows and the examinee count row are
                // skipped without counting. Example: with three eligible rows and choice 5, no row
                // matches and the method returns "".
                if (dr["checkCol"].ToString() != "True" || dr["itemName"].ToString() == "受験者数")
                {
                    continue;
                }
                // allocation is declared fresh for each iteration. It is used only in the two rate
                // cases of the matching row.
                decimal allocation = 0;
                if (choice == count)
                {
                    // Once the index matches, categoryStr decides which value is computed. A
                    // category the switch does not know returns "".
                    switch (categoryStr)
                    {
                        case "平均点":
                            return GetAverage_Tests(dt, testId).ToString();
                        case "得点率自分":
                            decimal examinee = GetExamineeScore_Tests(dt, testId);
                            allocation = GetPointAllocation_Tests(dt, testId);
                            if (examinee != 0 && allocation > 0)
                                return (examinee / allocation).ToString();
                            else
                                return "0";
                        case "得点率全体平均":
                            decimal hyouka = GetAverage_Tests(dt, testId);
                            allocation = GetPointAllocation_Tests(dt, testId);
                            if (hyouka != 0 && allocation > 0)
                                return (hyouka / allocation).ToString();
                            else
                                return "0";
                        case "偏差値":
                            return GetExamineeDeviation_Tests(dt, testId).ToString();
                        case "順位":
                            DataTable copiedtable = dt.Copy();
                            if (copiedtable.Columns.Contains(columnName_ExamineePropertyName))
                                copiedtable.Columns.Remove(columnName_ExamineePropertyName);
                            return GetExamineeRankCount_Tests(copiedtable, testId).ToString();
                        case "最高点":
                            return GetMaximumScore_Tests(dt, testId).ToString();
                        case "最低点":
                            return GetMinimumScore_Tests(dt, testId).ToString();
                        default:
                            return "";
                    }
                }
                else
                {
                    count++;
                }
            }
            // Reached when choice does not land on any eligible checked row.
            return "";
        }
        #endregion


        #region テスト軸


        /// <summary>
        /// 被験者の得点率を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>被験者の得点率</returns>
        public double GetExamineeScoreRate_Test(DataTable dt)
        {
            // The rate is built from GetExamineeScore_Test and GetPointAllocation_Test, the same
            // pair used for the examinee score rate item above.
            decimal examinee = GetExamineeScore_Test(dt);
            decimal allocation = GetPointAllocation_Test(dt);
            // A zero score or zero allocation returns 0. Otherwise the decimal quotient is
            // converted to double, for example 45 / 60 gives 0.75.
            if (examinee == 0 || allocation == 0)
                return 0;
            else
                return (double)(examinee / allocation);
        }

        /// <summary>
        /// 被験者の得点率（％）を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>被験者の得点率</returns>
        public double GetExamineeScorePercentage_Test(DataTable dt)
        {
            // Scales the fraction to a percentage: a rate of 0.75 becomes 75.
            return GetExamineeScoreRate_Test(dt) * 100;
        }

        #region Get平均得点

        /// <summary>
        /// 平均得点を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>平均得点</returns>
        public decimal GetAverage_Test(DataTable dt)
        {
            // average accumulates one value per row of dt. With two rows whose tests average 60
            // and 70, the result is 130.
            decimal average = 0;
            foreach (DataRow dr in dt.Rows)
            {
                string testStr = dr[columnName_TestName].ToString();
                // Each row names its test by text, and ConvertTest resolves it to an id under
                // parentDataunitId using the dataunit entity from resultDataFactory.
                long testId = ArgumentConverter.ConvertTest(parentDataunitId, testStr, resultDataFactory.GetDataunitEntity());
                // A test without a score table contributes nothing, and the loop moves on to the
                // next row.
                DataTable testScoreDatatable = resultDataFactory.GetTestScoreDataTable(testId);
                if (testScoreDatatable == null)
                    continue;
                // Avg runs over the score column, restricted to rows whose examinee-data flag
                // column equals the string form of true, which is "True". When no row matches,
                // Compute returns DBNull.
                object computeResult = testScoreDatatable.Compute("Avg([" + TestScoreDtCreator.GetColumnNameScore() + "])", "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + (true).ToString() + "'");
                if (!(computeResult is System.DBNull))
                {
                    // The unboxing cast only succeeds when the score column is of type decimal,
                    // since Avg returns a value of the column's own type.
                    average += (decimal)computeResult;
                }
            }

            // An empty dt, or rows whose tests all lack data, yield 0.
            return average;
        }

        /// <summary>
        /// 試験ごとでの平均得点を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>平均得点</returns>
        public decimal GetAverage_Exam(DataTable dt)
        {
            // The dt parameter is not read. The tests come from the child data units of
            // parentDataunitId returned by GetChildDataunitIdList_removeJikosaiten.
            decimal average = 0;
            List<long> childIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(parentDataunitId, dataUnitEntity);
            decimal testCount = 0;
            // Each child id is used directly as a test id for the score table lookup.
            foreach (long testId in childIdList)
            {
                DataTable testScoreDatatable = resultDataFactory.GetTestScoreDataTable(testId);
                if (testScoreDatatable == null)
                    continue;
                object computeResult = testScoreDatatable.Compute("Avg([" + TestScoreDtCreator.GetColumnNameScore() + "])", "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + (true).ToString() + "'");
                if (!(computeResult is System.DBNull))
                {
                    average += (decimal)computeResult;
                    // Only tests that produced a non-null average are counted, so the divisor
                    // ignores tests without score tables or flagged rows.
                    testCount += 1;
                }
            }
            // Guards the division when no child test produced an average, returning 0 instead of
            // throwing DivideByZeroException.
            if (testCount == 0)
                return 0;

            // The result is the mean of per-test averages, not of individual scores. Example:
            // averages 60 and 80 plus one test without data give (60 + 80) / 2 = 70.
            return average / testCount;
        }

        /// <summary>
        /// テストかつ被験者プロパティごとの平均得点を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>平均得点</returns>
        public decimal GetAverage_TestxExamineeProperty(DataTable dt)
        {
            decimal average = 0;
            // データユニットに接続しない限りヘッダーテーブルにアクセスできないので
            // 試験全体取るやり方ではなく、元のデータをそのまま使用する
            foreach (DataRow dr in dt.Rows)
            {
                // Each row carries its own test name, examinee property name and value. Every row
                // is resolved independently and its result is added to average.
                string testStr = dr[columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(parentDataunitId, testStr, resultDataFactory.GetDataunitEntity());
                // The row's property name is converted against the name list entities and the
                // examinee table. An empty result means the property cannot be resolved, and the
                // row is skipped.
                string exminieePropName = dr[columnName_ExamineePropertyName].ToString();
                exminieePropName = ArgumentConverter.ConvertNamelistProperty(exminieePropName,
                                                    resultDataFactory.GetNamelistEntityList(),
                                                    resultDataFactory.GetExamineeDt());
                if (string.IsNullOrEmpty(exminieePropName))
                    continue;
                // Maps the resolved property name to the column name used for that property in the
                // score table.
                string examineePropColumnName = ExamineeDtCreator.GetPropertyColumnName(exminieePropName);
                string exminieePropValue = "";
                // A one-row clone of dt lets GetExamineePropertyValue read only this row's
                // property value. The using block disposes the temporary table afterwards.
                using (DataTable exminieePropertydt = dt.Clone())
                {
                    exminieePropertydt.ImportRow(dr);
                    exminieePropValue = GetExamineePropertyValue(exminieePropertydt);
                }
                if (string.IsNullOrEmpty(exminieePropValue))
                    continue;

                DataTable testScoreDatatable = resultDataFactory.GetTestScoreDataTable(testId);
                if (testScoreDatatable == null)
                    continue;
                // A score table without the property column is skipped, because Compute would
                // throw on a filter that names an unknown column.
                if (!testScoreDatatable.Columns.Contains(examineePropColumnName)) continue;
                // Averages the scores of flagged examinees whose property column equals the row's
                // value. Single quotes in the value are doubled so that a value containing an
                // apostrophe stays one string literal in the filter.
                object computeResult = testScoreDatatable.Compute("Avg([" + TestScoreDtCreator.GetColumnNameScore() + "])", "[" + examineePropColumnName.Replace("'", "''") + "] = '" + exminieePropValue.Replace("'", "''") + "' AND [" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + (true).ToString() + "'");
                if (!(computeResult is System.DBNull))
                {
                    average += (decimal)computeResult;
                }
            }

            // Per-row averages are summed, so two rows averaging 55 and 65 return 120.
            return average;
        }

        /// <summary>
        /// テストかつ被験者プロパティ値ごとの平均得点を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>平均得点</returns>
        public decimal GetAverage_TestPropertyValue(DataTable dt)
        {
            // Differs from GetAverage_TestxExamineeProperty in how the property value is obtained:
            // GetPropertyValue reads a small two-column table built from the row.
            decimal average = 0;
            foreach (DataRow dr in dt.Rows)
            {
                string testStr = dr[columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(parentDataunitId, testStr, resultDataFactory.GetDataunitEntity());
                // wrkdt holds only the property name and value columns, both as strings, with a
                // single row copied from dr.
                DataTable wrkdt = new DataTable();
                wrkdt.Columns.Add(columnName_ExamineePropertyName, typeof(string));
                wrkdt.Columns.Add(columnName_ExamineePropertyValue, typeof(string));
                DataRow wrkdr = wrkdt.NewRow();
                wrkdr[columnName_ExamineePropertyName] = dr[columnName_ExamineePropertyName];
                wrkdr[columnName_ExamineePropertyValue] = dr[columnName_ExamineePropertyValue];
                wrkdt.Rows.Add(wrkdr);
                // An empty value skips the row before any score table is fetched.
                string exminieePropValue = GetPropertyValue(wrkdt);
                if (string.IsNullOrEmpty(exminieePropValue))
                    continue;
                DataTable testScoreDatatable = resultDataFactory.GetTestScoreDataTable(testId);
                if (testScoreDatatable == null)
                    continue;

                // The property name is resolved after the value here, and an unresolvable name
                // skips the row.
                string exminieePropName = dr[columnName_ExamineePropertyName].ToString();
                exminieePropName = ArgumentConverter.ConvertNamelistProperty(exminieePropName,
                                                    resultDataFactory.GetNamelistEntityList(),
                                                    resultDataFactory.GetExamineeDt());
                if (string.IsNullOrEmpty(exminieePropName))
                    continue;
                string examineePropColumnName = ExamineeDtCreator.GetPropertyColumnName(exminieePropName);
                // Rows whose score table lacks the property column are skipped so that the filter
                // below only names existing columns.
                if (!testScoreDatatable.Columns.Contains(examineePropColumnName)) continue;

                // Same filtered average as the property variant: property equals value and the
                // flag is "True", with single quotes doubled in the value.
                object computeResult = testScoreDatatable.Compute("Avg([" + TestScoreDtCreator.GetColumnNameScore() + "])", "[" + examineePropColumnName.Replace("'", "''") + "] = '" + exminieePropValue.Replace("'", "''") + "' AND [" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + (true).ToString() + "'");
                if (!(computeResult is System.DBNull))
                {
                    average += (decimal)computeResult;
                }
            }

            return average;
        }

        /// <summary>
        /// 年・組ごとの平均得点を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>平均得点</returns>
        public decimal GetAverage_TestYearClass(DataTable dt)
        {
            // Returns 0 unless the examinee key properties are exactly three, ordered as year,
            // class and number under one of the accepted names.
            decimal average = 0;
            // The key property list is the source of the year and class column names used in the
            // query below. The third entry is only checked, never filtered on.
            List<string> propList = GetExamineeKeyPropertyNameList();
            // プロパティが3以外はとれないので0返却
            if (!(propList.Count == 3 && (propList[0] == "年" || propList[0] == "学年") && (propList[1] == "組" || propList[1] == "クラス") && (propList[2] == "番号" || propList[2] == "学籍番号")))
                return average;

            // Each row supplies a test name plus the year and class values to match.
            foreach (DataRow dr in dt.Rows)
            {
                string testStr = dr[columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(parentDataunitId, testStr, resultDataFactory.GetDataunitEntity());
                DataTable testScoreDatatable = resultDataFactory.GetTestScoreDataTable(testId);
                if (testScoreDatatable == null)
                    continue;
                string YearValue = dr[columnName_YearValue].ToString();
                string ClassValue = dr[columnName_ClassValue].ToString();
                // Selects scores of rows whose year and class columns match this row's values as
                // strings and whose flag parses as true. bool.Parse throws on text other than true
                // or false in any case, and Field<decimal> throws on a DBNull score.
                EnumerableRowCollection<decimal> query = from r in testScoreDatatable.AsEnumerable()
                                                         where r[ExamineeDtCreator.GetPropertyColumnName(propList[0])].ToString() == YearValue
                                                         && r[ExamineeDtCreator.GetPropertyColumnName(propList[1])].ToString() == ClassValue
                                                         && bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString())
                                                         select r.Field<decimal>(TestScoreDtCreator.GetColumnNameScore());
                // Any() is required because Average on an empty sequence throws
                // InvalidOperationException.
                if (query != null && query.Any())
                {
                    // Each row's class average is added, so rows for two classes averaging 50 and
                    // 70 return 120.
                    average += query.Average();
                }
            }

            return average;
        }

        /// <summary>
        /// テスト配点を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>テスト配点</returns>
        public decimal GetPointAllocation_Category(DataTable dt)
        {
            // Sums the point allocation of each row's category item. Example: rows for items worth
            // 20 and 30 give 50.
            decimal PointAllocation = 0;
            foreach (DataRow dr in dt.Rows)
            {
                string testStr = dr[columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(parentDataunitId, testStr, resultDataFactory.GetDataunitEntity());
                // Rows whose test has no question settings contribute nothing.
                QuestionSettingEntity questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList());
                if (questionSettingEntity == null)
                    continue;

                // The category and item names are converted against the same test's question
                // settings. An empty conversion result skips the row.
                string categoryStr = dr[columnName_TestCategoryName].ToString();
                categoryStr = ArgumentConverter.ConvertQuestionCategory(categoryStr,
                                                        QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                        resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryStr))
                    continue;
                string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(testId, categoryItemName,
                                                            QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                            resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryItemName))
                    continue;
                // The allocation comes from the question settings for the converted category and
                // item, not from any score table.
                PointAllocation += questionSettingEntity.GetCategoryItemPointAllocation(categoryStr, categoryItemName);
            }

            return PointAllocation;
        }

        /// <summary>
        /// 被験者得点を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>被験者得点</returns>
        public decimal GetExamineeScore_Category(DataTable dt)
        {
            // Sums, over the rows of dt, the examinee's score on each row's category item.
            decimal examinee = 0;
            foreach (DataRow dr in dt.Rows)
            {
                string testStr = dr[columnName_TestName].ToString();
                // The test id is resolved from each row's test name, so different rows may refer
                // to different tests.
                long testId = ArgumentConverter.ConvertTest(parentDataunitId, testStr, resultDataFactory.GetDataunitEntity());
                string categoryStr = dr[columnName_TestCategoryName].ToString();
                categoryStr = ArgumentConverter.ConvertQuestionCategory(categoryStr,
                                                        QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                        resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryStr))
                    continue;
                string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(testId, categoryItemName,
                                                            QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                            resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryItemName))
                    continue;

                // The examinee id must be numeric text. long.Parse throws on an empty or
                // non-numeric cell.
                long ExamineeId = long.Parse(dr[columnName_ExamineeId].ToString());
                // Category scores are stored per test and category. A missing table, or one
                // without the item column, skips the row.
                DataTable categoryScoreTable = resultDataFactory.GetCategoryScoreDt(testId, categoryStr);
                if (categoryScoreTable == null)
                    continue;
                if (!categoryScoreTable.Columns.Contains(categoryItemName)) continue;
                decimal examineeScore = 0;
                // The DataView keeps only current rows whose id column equals the examinee id,
                // compared as a number because the filter has no quotes.
                using (DataView dataView = new DataView(categoryScoreTable, "[" +
                    NamelistEntity.GetColumnName_displayDt_Id() + "] = " +
                    ExamineeId.ToString(), "", DataViewRowState.CurrentRows))
                {
                    // Zero or several matching rows skip this row entirely; the continue leaves
                    // the using block, so the view is still disposed.
                    if (dataView.Count != 1) continue;
                    string stringScore = dataView[0][categoryItemName].ToString();
                    // TryParse sets examineeScore to 0 when the cell is empty or not numeric, so
                    // such a score adds nothing.
                    decimal.TryParse(stringScore, out examineeScore);
                }
                // Only scores read from exactly one matching row reach this sum.
                examinee += examineeScore;
            }

            return examinee;
        }

        /// <summary>
        /// 被験者得点を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <param name="testId">ﾃｽﾄID</param>
        /// <returns>被験者得点</returns>
        public decimal GetExamineeScore_Category_id(DataTable dt, long testId)
        {
            // Same as GetExamineeScore_Category, except that the caller's testId applies to every
            // row instead of a test resolved from each row's test name.
            decimal examinee = 0;
            foreach (DataRow dr in dt.Rows)
            {
                // Category and item names are converted against the settings of the given testId.
                // Rows that do not convert are skipped.
                string categoryStr = dr[columnName_TestCategoryName].ToString();
                categoryStr = ArgumentConverter.ConvertQuestionCategory(categoryStr,
                                                        QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                        resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryStr))
                    continue;
                string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(testId, categoryItemName,
                                                            QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                            resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryItemName))
                    continue;

                // The examinee id is parsed per row, so one call can sum scores for several
                // examinees if dt holds several.
                long ExamineeId = long.Parse(dr[columnName_ExamineeId].ToString());
                DataTable categoryScoreTable = resultDataFactory.GetCategoryScoreDt(testId, categoryStr);
                if (categoryScoreTable == null)
                    continue;
                if (!categoryScoreTable.Columns.Contains(categoryItemName)) continue;
                decimal examineeScore = 0;
                using (DataView dataView = new DataView(categoryScoreTable, "[" +
                    NamelistEntity.GetColumnName_displayDt_Id() + "] = " +
                    ExamineeId.ToString(), "", DataViewRowState.CurrentRows))
                {
                    if (dataView.Count != 1) continue;
                    string stringScore = dataView[0][categoryItemName].ToString();
                    decimal.TryParse(stringScore, out examineeScore);
                }
                examinee += examineeScore;
            }

            return examinee;
        }

        /// <summary>
        /// 被験者の得点率を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>被験者の得点率</returns>
        public double GetExamineeScoreRate_Category(DataTable dt)
        {
            // Uses the category score and the category allocation of the same dt. Example: 36 out
            // of 48 gives 0.75.
            decimal examinee = GetExamineeScore_Category(dt);
            decimal allocation = GetPointAllocation_Category(dt);
            // A zero score or zero allocation gives 0 without dividing.
            if (examinee == 0 || allocation == 0)
                return 0;
            else
                return (double)(examinee / allocation);
        }

        /// <summary>
        /// 被験者の得点率（％）を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>被験者の得点率</returns>
        public double GetExamineeScorePercentage_Category(DataTable dt)
        {
            // Scales the category rate to a percentage, so 0.75 becomes 75.
            return GetExamineeScoreRate_Category(dt) * 100;
        }


        /// <summary>
        /// 平均得点を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>平均得点</returns>
        public decimal GetAverage_Category(DataTable dt)
        {
            // Adds the flagged-examinee average of each row's category item, so two rows averaging
            // 12 and 15 give 27.
            decimal average = 0;
            foreach (DataRow dr in dt.Rows)
            {
                string testStr = dr[columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(parentDataunitId, testStr, resultDataFactory.GetDataunitEntity());
                QuestionSettingEntity questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList());
                if (questionSettingEntity == null)
                    continue;

                string categoryStr = dr[columnName_TestCategoryName].ToString();
                categoryStr = ArgumentConverter.ConvertQuestionCategory(categoryStr,
                                                        QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                        resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryStr))
                    continue;
                string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(testId, categoryItemName,
                                                            QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                            resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryItemName))
                    continue;

                // The item name doubles as the column name in the category score table, which is
                // why the column check below guards Compute.
                DataTable categoryScoreTable = resultDataFactory.GetCategoryScoreDt(testId, categoryStr);
                if (categoryScoreTable == null)
                    continue;
                if (!categoryScoreTable.Columns.Contains(categoryItemName)) continue;
                // Avg runs over the item column, restricted to rows whose flag column is "True".
                // DBNull means no examinee matched.
                object computeResult = categoryScoreTable.Compute("Avg([" + categoryItemName + "])", "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + (true).ToString() + "'");
                if (!(computeResult is System.DBNull))
                    average += (decimal)computeResult;
            }

            // Rows without settings, names, tables or matching data contribute nothing to the
            // total.
            return average;
        }

        /// <summary>
        /// 試験での平均得点を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>平均得点</returns>
        public decimal GetAverage_Category_Exam(DataTable dt)
        {
            // dt supplies only the category and item names. The tests come from the child data
            // units of parentDataunitId.
            List<long> childIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(parentDataunitId, dataUnitEntity);
            decimal average = 0;
            decimal testCount = 0;
            foreach (long testId in childIdList)
            {
                QuestionSettingEntity questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList());
                if (questionSettingEntity == null)
                    continue;
                //現状単一テスト想定
                string categoryStr = dt.Rows[0][columnName_TestCategoryName].ToString();
                // The first row's category and item names are reused for every child test, but
                // they are converted against that test's own question settings each time.
                categoryStr = ArgumentConverter.ConvertQuestionCategory(categoryStr,
                                                        QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                        resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryStr))
                    continue;
                string categoryItemName = dt.Rows[0][columnName_TestCategoryItemName].ToString();
                categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(testId, categoryItemName,
                                                            QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                            resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryItemName))
                    continue;

                // A test whose category table or item column is missing is left out of both the
                // sum and the count.
                DataTable categoryScoreTable = resultDataFactory.GetCategoryScoreDt(testId, categoryStr);
                if (categoryScoreTable == null)
                    continue;
                if (!categoryScoreTable.Columns.Contains(categoryItemName)) continue;
                // Flagged examinees' average for the item in this test; DBNull results are neither
                // added nor counted.
                object computeResult = categoryScoreTable.Compute("Avg([" + categoryItemName + "])", "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + (true).ToString() + "'");
                if (!(computeResult is System.DBNull))
                {
                    average += (decimal)computeResult;
                    testCount += 1;
                }
            }

            // Returns 0 when no child test produced an average, which avoids dividing by zero.
            if (testCount == 0)
                return 0;

            // Mean of per-test item averages. Example: 8 and 6 over two tests give 7.
            return average / testCount;
        }

        /// <summary>
        /// テストかつ被験者プロパティごとの平均得点を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>平均得点</returns>
        public decimal GetAverage_CategoryxExamineeProperty(DataTable dt)
        {
            // Combines the category item lookup with an examinee property filter. Each row's
            // result is added to average.
            decimal average = 0;
            // データユニットに接続しない限りヘッダーテーブルにアクセスできないので
            // 試験全体取るやり方ではなく、元のデータをそのまま使用する
            foreach (DataRow dr in dt.Rows)
            {
                string testStr = dr[columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(parentDataunitId, testStr, resultDataFactory.GetDataunitEntity());
                QuestionSettingEntity questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList());
                if (questionSettingEntity == null)
                    continue;
                string categoryStr = dr[columnName_TestCategoryName].ToString();
                categoryStr = ArgumentConverter.ConvertQuestionCategory(categoryStr,
                                                        QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                        resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryStr))
                    continue;
                string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(testId, categoryItemName,
                                                            QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                            resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryItemName))
                    continue;

                // The property name is converted against the name list entities and the examinee
                // table. An empty result skips the row.
                string exminieePropName = dr[columnName_ExamineePropertyName].ToString();
                exminieePropName = ArgumentConverter.ConvertNamelistProperty(exminieePropName,
                                                    resultDataFactory.GetNamelistEntityList(),
                                                    resultDataFactory.GetExamineeDt());
                if (string.IsNullOrEmpty(exminieePropName))
                    continue;
                string examineePropColumnName = ExamineeDtCreator.GetPropertyColumnName(exminieePropName);
                string exminieePropValue = "";
                // The row is imported into a one-row clone of dt so that its value cell can be
                // read and converted independently.
                using (DataTable exminieePropertydt = dt.Clone())
                {
                    exminieePropertydt.ImportRow(dr);
                    exminieePropValue = exminieePropertydt.Rows[0][columnName_ExamineePropertyValue].ToString();
                    // The raw value is converted through the name list property value dictionary
                    // for the resolved property name.
                    exminieePropValue = ArgumentConverter.ConvertNamelistPropertyValue(
                                                    exminieePropValue, exminieePropName,
                                                    resultDataFactory.GetNamelistPropertyValueDictionary());
                }

                if (string.IsNullOrEmpty(exminieePropValue))
                    continue;
                // The category score table for this test and category must exist and contain the
                // item column.
                DataTable categoryScoreTable = resultDataFactory.GetCategoryScoreDt(testId, categoryStr);
                if (categoryScoreTable == null)
                    continue;
                if (!categoryScoreTable.Columns.Contains(categoryItemName)) continue;
                // Averages the item column over flagged examinees whose property column equals the
                // converted value, with single quotes doubled in the value.
                object computeResult = categoryScoreTable.Compute("Avg([" + categoryItemName + "])", "[" + examineePropColumnName.Replace("'", "''") + "] = '" + exminieePropValue.Replace("'", "''") + "' AND [" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + (true).ToString() + "'");
                if (!(computeResult is System.DBNull))
                {
                    average += (decimal)computeResult;
                }
            }

            return average;
        }

        /// <summary>
        /// テストかつ被験者プロパティ値ごとの平均得点を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>平均得点</returns>
        public decimal GetAverage_CategoryxPropertyValue(DataTable dt)
        {
            // Like GetAverage_CategoryxExamineeProperty, but the property value comes from
            // GetPropertyValue on a two-column working table built from the row.
            decimal average = 0;
            foreach (DataRow dr in dt.Rows)
            {
                string testStr = dr[columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(parentDataunitId, testStr, resultDataFactory.GetDataunitEntity());
                QuestionSettingEntity questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList());
                if (questionSettingEntity == null)
                    continue;
                string categoryStr = dr[columnName_TestCategoryName].ToString();
                categoryStr = ArgumentConverter.ConvertQuestionCategory(categoryStr,
                                                        QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                        resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryStr))
                    continue;
                string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(testId, categoryItemName,
                                                            QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                            resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryItemName))
                    continue;
                // wrkdt carries only the row's property name and value as strings, which is the
                // shape GetPropertyValue reads.
                DataTable wrkdt = new DataTable();
                wrkdt.Columns.Add(columnName_ExamineePropertyName, typeof(string));
                wrkdt.Columns.Add(columnName_ExamineePropertyValue, typeof(string));
                DataRow wrkdr = wrkdt.NewRow();
                wrkdr[columnName_ExamineePropertyName] = dr[columnName_ExamineePropertyName];
                wrkdr[columnName_ExamineePropertyValue] = dr[columnName_ExamineePropertyValue];
                wrkdt.Rows.Add(wrkdr);
                // An empty property value skips the row before the name is resolved.
                string exminieePropValue = GetPropertyValue(wrkdt);
                if (string.IsNullOrEmpty(exminieePropValue))
                    continue;

                string exminieePropName = dr[columnName_ExamineePropertyName].ToString();
                exminieePropName = ArgumentConverter.ConvertNamelistProperty(exminieePropName,
                                                    resultDataFactory.GetNamelistEntityList(),
                                                    resultDataFactory.GetExamineeDt());
                if (string.IsNullOrEmpty(exminieePropName))
                    continue;
                // The table is fetched per test and category. The property column must exist in it
                // before Compute is called.
                DataTable categoryScoreTable = resultDataFactory.GetCategoryScoreDt(testId, categoryStr);
                if (categoryScoreTable == null)
                    continue;
                string examineePropColumnName = ExamineeDtCreator.GetPropertyColumnName(exminieePropName);
                if (!categoryScoreTable.Columns.Contains(examineePropColumnName)) continue;
                // Filters on property value and the "True" flag, averages the item column, and
                // adds the result when it is not DBNull.
                object computeResult = categoryScoreTable.Compute("Avg([" + categoryItemName + "])", "[" + examineePropColumnName.Replace("'", "''") + "] = '" + exminieePropValue.Replace("'", "''") + "' AND [" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + (true).ToString() + "'");
                if (!(computeResult is System.DBNull))
                {
                    average += (decimal)computeResult;
                }
            }
            return average;
        }

        /// <summary>
        /// 年・組ごとの平均得点を取得
        /// </summary>
        /// <param name="dt">得点・順位データテーブル</param>
        /// <returns>平均得点</returns>
        public decimal GetAverage_CategoryxPropertyValue_TestYearClass(DataTable dt)
        {
            // Returns 0 unless the key properties are exactly year, class and number under one of
            // the accepted names.
            decimal average = 0;
            List<string> propList = GetExamineeKeyPropertyNameList();
            // プロパティが3以外はとれないので0返却
            if (!(propList.Count == 3 && (propList[0] == "年" || propList[0] == "学年") && (propList[1] == "組" || propList[1] == "クラス") && (propList[2] == "番号" || propList[2] == "学籍番号")))
                return average;

            // Rows are tried in order until one yields data, and that row's average is returned at
            // once. Unlike the summing methods, later rows are never added.
            foreach (DataRow dr in dt.Rows)
            {
                string testStr = dr[columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(parentDataunitId, testStr, resultDataFactory.GetDataunitEntity());
                QuestionSettingEntity questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList());
                if (questionSettingEntity == null)
                    continue;
                string categoryStr = dr[columnName_TestCategoryName].ToString();
                categoryStr = ArgumentConverter.ConvertQuestionCategory(categoryStr,
                                                        QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                        resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryStr))
                    continue;
                string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(testId, categoryItemName,
                                                            QuestionSettingEntityGetter.GetQuestionSettingEntity(testId,
                                                            resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryItemName))
                    continue;
                // A missing category table or item column moves on to the next row.
                DataTable categoryScoreTable = resultDataFactory.GetCategoryScoreDt(testId, categoryStr);
                if (categoryScoreTable == null)
                    continue;
                if (!categoryScoreTable.Columns.Contains(categoryItemName)) continue;
                // The examinee ids are computed from the whole dt, not from the current row alone.
                List<long> examineeIdList = GetExamineeIdList_YearClass(dt);
                decimal SigmaExamineeScore = 0;
                int dataCount = 0;
                // Scores are averaged by hand so that only examinees in examineeIdList are
                // counted.
                foreach (DataRow examineeScoreRow in categoryScoreTable.Rows)
                {
                    // Rows are skipped unless the flag parses as true; bool.Parse throws on other
                    // text.
                    if (!bool.Parse(examineeScoreRow[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                        continue;
                    // NAMELISTID must be numeric, because long.Parse throws otherwise.
                    if (!examineeIdList.Contains(long.Parse(examineeScoreRow["NAMELISTID"].ToString())))
                        continue;
                    // decimal.Parse throws when a flagged, listed examinee has an empty or
                    // non-numeric item score.
                    decimal examineeScoreValue = decimal.Parse(examineeScoreRow[categoryItemName].ToString());
                    SigmaExamineeScore += examineeScoreValue;
                    dataCount += 1;
                }
                // A row with no matching examinees does not return; the loop continues with the
                // next row.
                if (dataCount > 0)
                {
                    // The decimal sum is cast to double before dividing by the int count. Example:
                    // scores 7, 8 and 10 give 25 / 3 = 8.333….
                    double wrkAverage = (double)SigmaExamineeScore / dataCount;
                    // The double is formatted and parsed back into a decimal, so the precision of
                    // the result follows the double's string form.
                    return decimal.Parse(wrkAverage.ToString());
                }
            }
            // Reached only when no row produced any matching examinee, returning 0.
            return average;
        }

        #endregion

        #endregion

    }
}
