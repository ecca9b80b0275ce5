/*
 * Builds the values for report items in the errata analysis, FSP analysis, frequency distribution,
 * correct-rate and discrimination, answer rate by choice, and individual report tables. Most
 * methods that take a DataTable read only row 0. They resolve the test name to a test ID with
 * ArgumentConverter.ConvertTest, using this.parentDataunitId and the data factory's dataunit
 * entity. Some also resolve a namelist property name and value, or read a year and class pair.
 * They then pass these values, with GetResultDataFactory_All(), to a new ErrataReport,
 * PercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex, AnswerRateByQuestionAndChoice or
 * IndividualReport created for that call. The frequency-count methods filter the test score table
 * themselves through DataTable.Select, and the FSP ordering methods re-sort examinee IDs by
 * counting "○" marks returned by GetErrataValueListForSP.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Definition;
using ReportCreatorBL;
using System.Linq;

using Definition.QuestionSetting;

namespace ReportCreatorBL
{
    /// <summary>
    /// 受験結果帳票における帳票項目の内容を作る処理を
    /// 集約したクラスです。
    /// </summary>
    public partial class ReportItemCreator : IDisposable
    {
        /// <summary>
        /// 誤答分析表の「誤答選択肢」の項目をリスト形式で返すメソッドから
        /// 呼ばれています。
        /// </summary>
        public List<string> GetQuestionNumberListForErrata(DataTable dt)
        {
            // Only row 0 of the parameter table is read here and in the methods below, so an empty
            // table makes Rows[0] throw IndexOutOfRangeException before any lookup runs.
            string testName = dt.Rows[0][columnName_TestName].ToString();
            // ConvertTest turns the displayed test name into the test's ID within the parent
            // dataunit. Most methods below open with this same two-step lookup, and everything
            // after it is keyed by this ID.
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            ErrataReport errataReport = new ErrataReport();

            // The calculator gets the whole result data factory from GetResultDataFactory_All().
            // This method only supplies the test ID and adds no filtering of its own.
            return errataReport.GetQuestionNumberListForErrata(testId, GetResultDataFactory_All());
        }

        /// <summary>
        /// 誤答分析表の「誤答選択肢」の項目をリスト形式で返すメソッドから
        /// 呼ばれています。
        /// </summary>
        public List<string> GetErrataValueListForErrata(DataTable dt)
        {
            // Same test-name lookup as above. This list also needs an examinee, so one more column
            // is read next.
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // The examinee ID cell must hold integer text. A DBNull cell becomes an empty string
            // through ToString(), and long.Parse then throws FormatException, as it does for any
            // non-numeric text.
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            ErrataReport errataReport = new ErrataReport();

            // The question-number and count lists take only the test ID, but the errata value list
            // is asked for one examinee, so both IDs are passed.
            return errataReport.GetErrataValueListForErrata(testId, examineeId, GetResultDataFactory_All());
        }

        /// <summary>
        /// 誤答分析表の「誤答選択肢」の項目をリスト形式で返すメソッドから
        /// 呼ばれています。
        /// </summary>
        public List<string> GetCorrectAnswerCountListForErrata(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            ErrataReport errataReport = new ErrataReport();

            // This count list gets no property or year/class argument. The _Property and
            // _YearClass variants below differ only in the extra arguments they resolve from row
            // 0.
            return errataReport.GetCorrectAnswerCountListForErrata(testId, GetResultDataFactory_All());
        }
        /// <summary>
        /// Property variant of the count list: it resolves a namelist property name and value from
        /// row 0 and adds them to the arguments of the count-list call.
        /// </summary>
        public List<string> GetCorrectAnswerCountListForErrata_Property(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            ErrataReport errataReport = new ErrataReport();
            string namelistPropertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            // The raw property name from row 0 is resolved against the namelist entity list and
            // the examinee table. The result is tested for null or empty right after.
            namelistPropertyName = ArgumentConverter.ConvertNamelistProperty(namelistPropertyName, this.resultDataFactory.GetNamelistEntityList(), this.resultDataFactory.GetExamineeDt());
            if (string.IsNullOrEmpty(namelistPropertyName))
            {
                // An unresolved property name stops the call with ArgumentOutOfRangeException
                // instead of returning a list. Callers of this method and the other throwing
                // property variants must expect that exception.
                throw new ArgumentOutOfRangeException();
            }
            string namelistPropertyValue = dt.Rows[0][columnName_ExamineePropertyValue].ToString();
            // The value is converted with the already resolved name and the namelist property
            // value dictionary, so this step must come after the name conversion.
            namelistPropertyValue = ArgumentConverter.ConvertNamelistPropertyValue(namelistPropertyValue, namelistPropertyName, this.resultDataFactory.GetNamelistPropertyValueDictionary());

            return errataReport.GetCorrectAnswerCountListForErrata_Property(testId, GetResultDataFactory_All(), namelistPropertyName, namelistPropertyValue);
        }
        /// <summary>
        /// Year-and-class variant: the year and class texts are passed as they stand in row 0, with
        /// no conversion, together with the examinee key property name list.
        /// </summary>
        public List<string> GetCorrectAnswerCountListForErrata_YearClass(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // The key property name list comes from GetExamineeKeyPropertyNameList and is passed
            // through unchanged; unlike the frequency count and answer-rate year/class methods,
            // this method does not check its shape.
            List<string> keyPropertyNameList = GetExamineeKeyPropertyNameList();
            string yearValue = dt.Rows[0][columnName_YearValue].ToString();
            string classValue = dt.Rows[0][columnName_ClassValue].ToString();
            ErrataReport errataReport = new ErrataReport();

            return errataReport.GetCorrectAnswerCountListForErrata_YearClass(testId, GetResultDataFactory_All(), yearValue, classValue, keyPropertyNameList);
        }

        /// <summary>
        /// FSP分析表の「F」の項目をリスト形式で返すメソッドから
        /// 呼ばれています。
        /// </summary>
        public List<string> GetQuestionNumberListForSP(DataTable dt)
        {
            // FSP "F" list for the whole test: the same name-to-ID lookup, then a single call on
            // ErrataReport.
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            ErrataReport errataReport = new ErrataReport();

            // Passes only the test ID and the full factory; the property and year/class variants
            // below add their filter arguments to this call.
            return errataReport.GetQuestionNumberListForSP(testId, GetResultDataFactory_All());
        }
        /// <summary>
        /// FSP分析表の「Ｆ」の項目をリスト形式で返すメソッドから
        /// 呼ばれています。
        /// </summary>
        public List<string> GetQuestionNumberListForSP_Property(DataTable dt)
        {
            // The property variant of the FSP "F" list follows the same steps as
            // GetCorrectAnswerCountListForErrata_Property: name lookup, property name resolution,
            // a throw if that fails, then value conversion.
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            ErrataReport errataReport = new ErrataReport();
            string namelistPropertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            namelistPropertyName = ArgumentConverter.ConvertNamelistProperty(namelistPropertyName, this.resultDataFactory.GetNamelistEntityList(), this.resultDataFactory.GetExamineeDt());
            if (string.IsNullOrEmpty(namelistPropertyName))
            {
                // As in the other throwing property variants, an unresolved property name raises
                // ArgumentOutOfRangeException.
                throw new ArgumentOutOfRangeException();
            }
            string namelistPropertyValue = dt.Rows[0][columnName_ExamineePropertyValue].ToString();
            namelistPropertyValue = ArgumentConverter.ConvertNamelistPropertyValue(namelistPropertyValue, namelistPropertyName, this.resultDataFactory.GetNamelistPropertyValueDictionary());

            // The resolved property name and converted value travel with the test ID and factory
            // to ErrataReport.
            return errataReport.GetQuestionNumberListForSP_Property(testId, GetResultDataFactory_All(), namelistPropertyName, namelistPropertyValue);
        }
        /// <summary>
        /// FSP分析表の「Ｆ」の項目をリスト形式で返すメソッドから
        /// 呼ばれています。
        /// </summary>
        public List<string> GetQuestionNumberListForSP_YearClass(DataTable dt)
        {
            // Year-and-class FSP "F" list: year and class are read as raw text, and the key
            // property name list is passed along without a shape check.
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            List<string> keyPropertyNameList = GetExamineeKeyPropertyNameList();
            string yearValue = dt.Rows[0][columnName_YearValue].ToString();
            string classValue = dt.Rows[0][columnName_ClassValue].ToString();
            ErrataReport errataReport = new ErrataReport();

            return errataReport.GetQuestionNumberListForSP_YearClass(testId, GetResultDataFactory_All(), yearValue, classValue, keyPropertyNameList);
        }

        /// <summary>
        /// FSP分析表の「Ｓ」の項目をリスト形式で返すメソッドから
        /// 呼ばれています。
        /// </summary>
        public List<string> GetErrataValueListForSP(DataTable dt)
        {
            // FSP "S" list for one examinee: the test ID and examinee ID both come from row 0, so
            // row 0 must hold a numeric examinee ID.
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            ErrataReport errataReport = new ErrataReport();

            // The ordering methods below call this method once per examinee on a copied row. That
            // is how their per-examinee correct counts are obtained.
            return errataReport.GetErrataValueListForSP(testId, examineeId, GetResultDataFactory_All());
        }
        /// <summary>
        /// FSP分析表の「Ｓ」の項目をリスト形式で返すメソッドから
        /// 呼ばれています。
        /// </summary>
        public List<string> GetErrataValueListForSP_Property(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // As in GetErrataValueListForSP, the examinee ID in row 0 must parse as a long.
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            ErrataReport errataReport = new ErrataReport();
            string namelistPropertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            namelistPropertyName = ArgumentConverter.ConvertNamelistProperty(namelistPropertyName, this.resultDataFactory.GetNamelistEntityList(), this.resultDataFactory.GetExamineeDt());
            if (string.IsNullOrEmpty(namelistPropertyName))
            {
                throw new ArgumentOutOfRangeException();
            }
            // Unlike the other property variants, the value here comes from
            // GetExamineePropertyValue(dt) and not from ConvertNamelistPropertyValue, so it may
            // not match what those methods pass for the same row.
            string namelistPropertyValue = GetExamineePropertyValue(dt);

            return errataReport.GetErrataValueListForSP_Property(testId, examineeId, GetResultDataFactory_All(), namelistPropertyName, namelistPropertyValue);
        }
        /// <summary>
        /// FSP分析表の「Ｓ」の項目をリスト形式で返すメソッドから
        /// 呼ばれています。
        /// </summary>
        public List<string> GetErrataValueListForSP_YearClass(DataTable dt)
        {
            // Year-and-class variant of the FSP "S" list: it needs the test name, the examinee ID,
            // and the year and class texts in row 0.
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            string yearValue = dt.Rows[0][columnName_YearValue].ToString();
            string classValue = dt.Rows[0][columnName_ClassValue].ToString();
            // The key property name list is passed unchecked, as in the other ErrataReport
            // year/class calls.
            List<string> keyPropertyNameList = GetExamineeKeyPropertyNameList();
            ErrataReport errataReport = new ErrataReport();

            return errataReport.GetErrataValueListForSP_YearClass(testId, examineeId, GetResultDataFactory_All(), yearValue, classValue, keyPropertyNameList);
        }

        /// <summary>
        /// FSP分析表において、受験者データの行の順番に
        /// 使われる受験者IDのリストを作る処理です。
        /// </summary>
        public List<long> GetExamineeIdList_OrderByCorrectQuestionCount(DataTable dt)
        {
            // The starting IDs come from GetExamineeIdList_Attending_OrderByScore. Only these IDs
            // are counted and re-sorted, so an examinee not in that list never appears in the
            // result.
            List<long> examineeIdList = GetExamineeIdList_Attending_OrderByScore(dt);
            // A scratch table pairs each examinee ID with its count of "○" marks. It exists only
            // so a DataView can sort by count.
            DataTable checkDataTable = new DataTable();
            if (!checkDataTable.Columns.Contains("ExamineeID"))
            {
                checkDataTable.Columns.Add("ExamineeID", typeof(long));
            }
            if (!checkDataTable.Columns.Contains("correctCount"))
            {
                checkDataTable.Columns.Add("correctCount", typeof(int));
            }
            // The caller's table is copied so that row 0's examinee ID can be overwritten for each
            // examinee without changing the table passed in.
            DataTable wkDt = dt.Copy();
            // Adds a long ExamineeID column to the copy when it has none, so the copy has a column
            // to receive the IDs.
            if (!wkDt.Columns.Contains("ExamineeID")) wkDt.Columns.Add("ExamineeID", typeof(long));
            foreach (long examineeId in examineeIdList)
            {
                // Each pass overwrites the examinee ID in the one copied row.
                // GetErrataValueListForSP then sees that examinee together with the test name from
                // the original row 0.
                wkDt.Rows[0][columnName_ExamineeId] = examineeId;
                List<string> errataValueList = GetErrataValueListForSP(wkDt);

                int correctCount = 0;
                foreach (string errataValueStr in errataValueList)
                {
                    // Only the exact string "○" counts as correct; any other entry, including an
                    // empty string, adds nothing. Example: a list of "○", "", "○" gives a count of
                    // 2.
                    if (errataValueStr == "○")
                    {
                        correctCount++;
                    }
                }

                // Each examinee gets one row in the scratch table, in the order of the starting
                // list.
                DataRow newRow = checkDataTable.NewRow();
                newRow["ExamineeID"] = examineeId;
                newRow["correctCount"] = correctCount;
                checkDataTable.Rows.Add(newRow);
            }

            // Sorts by count, highest first. Example: ID 11 with 3 marks and ID 12 with 5 marks
            // come out as 12, then 11. The sort string does not order examinees with equal counts
            // among themselves.
            string sortStr = "[correctCount] DESC";
            // The same list object that holds the score-ordered IDs is cleared and refilled, so
            // the returned list is that object, now in count order.
            examineeIdList.Clear();
            using (DataView dr = new DataView(checkDataTable, null, sortStr, DataViewRowState.CurrentRows))
            {
                for (int i = 0; i < dr.Count; i++)
                {
                    // The ID goes through a string and back to long because the DataView row hands
                    // back an object.
                    examineeIdList.Add(long.Parse(dr[i]["ExamineeID"].ToString()));
                }
            }
            return examineeIdList;
        }
        /// <summary>
        /// FSP分析表において、受験者データの行の順番に
        /// 使われる受験者IDのリストを作る処理です。
        /// </summary>
        public List<long> GetExamineeIdList_OrderByCorrectQuestionCount_Property(DataTable dt)
        {
            // The only difference from GetExamineeIdList_OrderByCorrectQuestionCount is that the
            // starting IDs come from the property-filtered score ordering.
            List<long> examineeIdList = GetExamineeIdList_Attending_OrderByScore_Property(dt);
            DataTable checkDataTable = new DataTable();
            if (!checkDataTable.Columns.Contains("ExamineeID"))
            {
                checkDataTable.Columns.Add("ExamineeID", typeof(long));
            }
            if (!checkDataTable.Columns.Contains("correctCount"))
            {
                checkDataTable.Columns.Add("correctCount", typeof(int));
            }
            // Working copy, so the caller's row 0 is left untouched while the examinee ID is
            // rewritten on each pass.
            DataTable wkDt = dt.Copy();
            if (!wkDt.Columns.Contains("ExamineeID")) wkDt.Columns.Add("ExamineeID", typeof(long));
            foreach (long examineeId in examineeIdList)
            {
                wkDt.Rows[0][columnName_ExamineeId] = examineeId;
                // Counting still calls GetErrataValueListForSP, not
                // GetErrataValueListForSP_Property, so every examinee's marks are counted the same
                // way as in the unfiltered method.
                List<string> errataValueList = GetErrataValueListForSP(wkDt);

                int correctCount = 0;
                foreach (string errataValueStr in errataValueList)
                {
                    if (errataValueStr == "○")
                    {
                        correctCount++;
                    }
                }

                DataRow newRow = checkDataTable.NewRow();
                newRow["ExamineeID"] = examineeId;
                newRow["correctCount"] = correctCount;
                checkDataTable.Rows.Add(newRow);
            }

            // Same descending sort on the count column; the order comes only from the counts, not
            // from the property value.
            string sortStr = "[correctCount] DESC";
            examineeIdList.Clear();
            using (DataView dr = new DataView(checkDataTable, null, sortStr, DataViewRowState.CurrentRows))
            {
                for (int i = 0; i < dr.Count; i++)
                {
                    examineeIdList.Add(long.Parse(dr[i]["ExamineeID"].ToString()));
                }
            }
            return examineeIdList;
        }
        /// <summary>
        /// FSP分析表において、受験者データの行の順番に
        /// 使われる受験者IDのリストを作る処理です。
        /// </summary>
        public List<long> GetExamineeIdList_OrderByCorrectQuestionCount_YearClass(DataTable dt)
        {
            // The starting IDs come from the year-and-class score ordering. After that, the
            // counting and sorting match the two methods above line for line.
            List<long> examineeIdList = GetExamineeIdList_Attending_OrderByScore_YearClass(dt);
            DataTable checkDataTable = new DataTable();
            if (!checkDataTable.Columns.Contains("ExamineeID"))
            {
                checkDataTable.Columns.Add("ExamineeID", typeof(long));
            }
            if (!checkDataTable.Columns.Contains("correctCount"))
            {
                checkDataTable.Columns.Add("correctCount", typeof(int));
            }
            DataTable wkDt = dt.Copy();
            if (!wkDt.Columns.Contains("ExamineeID")) wkDt.Columns.Add("ExamineeID", typeof(long));
            foreach (long examineeId in examineeIdList)
            {
                wkDt.Rows[0][columnName_ExamineeId] = examineeId;
                // As in the property variant, the marks come from the plain
                // GetErrataValueListForSP for each examinee.
                List<string> errataValueList = GetErrataValueListForSP(wkDt);

                int correctCount = 0;
                foreach (string errataValueStr in errataValueList)
                {
                    if (errataValueStr == "○")
                    {
                        correctCount++;
                    }
                }

                DataRow newRow = checkDataTable.NewRow();
                newRow["ExamineeID"] = examineeId;
                newRow["correctCount"] = correctCount;
                checkDataTable.Rows.Add(newRow);
            }

            // Highest count first. Example: counts 4, 7, 2 for IDs 21, 22, 23 give 22, 21, 23.
            string sortStr = "[correctCount] DESC";
            examineeIdList.Clear();
            using (DataView dr = new DataView(checkDataTable, null, sortStr, DataViewRowState.CurrentRows))
            {
                for (int i = 0; i < dr.Count; i++)
                {
                    examineeIdList.Add(long.Parse(dr[i]["ExamineeID"].ToString()));
                }
            }
            return examineeIdList;
        }

        /// <summary>
        /// 得点別度数分布表で、「人数 - 得点区間」の部分の値を
        /// 返すメソッドです。
        /// </summary>
        public int GetFrequencyCount_TestxPropertyValue(DataTable dt)
        {
            // examineeDt is used only to require at least one examinee row before a nonzero count
            // is returned.
            DataTable examineeDt = this.resultDataFactory.GetExamineeDt();
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // The score table for this test is the one that gets filtered. Its rows carry 得点,
            // existsExamineeData and the property columns named in the filter below.
            DataTable testScoreDt = this.resultDataFactory.GetTestScoreDataTable(testId);
            if (testScoreDt == null)
            {
                // A test with no score table gives a count of 0, not an exception.
                return 0;
            }

            string namelistPropertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            namelistPropertyName = ArgumentConverter.ConvertNamelistProperty(namelistPropertyName, this.resultDataFactory.GetNamelistEntityList(), this.resultDataFactory.GetExamineeDt());
            if (string.IsNullOrEmpty(namelistPropertyName))
            {
                // Here an unresolved property name gives 0 instead of the
                // ArgumentOutOfRangeException thrown by the ErrataReport property wrappers.
                return 0;
            }
            // The resolved property name is turned into the column name used in the filter against
            // the score table.
            string propColumnName = ExamineeDtCreator.GetPropertyColumnName(namelistPropertyName);
            string namelistPropertyValue = dt.Rows[0][columnName_ExamineePropertyValue].ToString();
            // The value is converted after the name is resolved, as in the other property methods;
            // a null result is turned into an empty string in the filter.
            namelistPropertyValue = ArgumentConverter.ConvertNamelistPropertyValue(namelistPropertyValue, namelistPropertyName, this.resultDataFactory.GetNamelistPropertyValueDictionary());

            // Builds a DataTable.Select expression from the minSign, min, maxSign and max columns
            // of row 0. Example: ">=", "60", "<", "70", column P and value A give: 得点 >= 60 AND 得点
            // < 70 AND existsExamineeData = 'True' AND [P] = 'A'. Single quotes in the value are
            // doubled so the literal stays closed.
            string filterStr = "得点 " + dt.Rows[0]["minSign"].ToString() + " " + dt.Rows[0]["min"].ToString() +
                                    " AND 得点 " + dt.Rows[0]["maxSign"].ToString() + " " + dt.Rows[0]["max"].ToString() +
                                    " AND existsExamineeData = '" + true.ToString() +
                                    "' AND [" + propColumnName + "] = '" + (namelistPropertyValue ?? "").Replace("'", "''") + "'";

            // Select returns the score rows inside the band that have examinee data and the
            // matching property value.
            DataRow[] rows = testScoreDt.Select(filterStr);

            // The number of matching rows is the frequency. It is returned only when something
            // matched and the examinee table has rows; otherwise the result is 0.
            if ((rows.Length != 0) && (examineeDt.Rows.Count > 0))
            {
                return rows.Length;
            }
            return 0;
        }
        /// <summary>
        /// 得点別度数分布表で、「人数 - 得点区間」の部分の値を
        /// 返すメソッドです。
        /// </summary>
        public int GetFrequencyCount_TestxYearClass(DataTable dt)
        {
            List<string> keyPropertyNameList = GetExamineeKeyPropertyNameList();
            // The year/class count is computed only when there are exactly three key property
            // names in this order: 年 or 学年, then 組 or クラス, then 番号 or 学籍番号. Any other list gives
            // 0.
            if ((keyPropertyNameList.Count == 3) &&
                ((keyPropertyNameList[0] == "年" || keyPropertyNameList[0] == "学年") &&
                 (keyPropertyNameList[1] == "組" || keyPropertyNameList[1] == "クラス") &&
                 (keyPropertyNameList[2] == "番号" || keyPropertyNameList[2] == "学籍番号")))
            {
                // As in the property variant, the examinee table only gates a nonzero result.
                DataTable examineeDt = this.resultDataFactory.GetExamineeDt();
                string testName = dt.Rows[0][columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
                DataTable testScoreDt = this.resultDataFactory.GetTestScoreDataTable(testId);
                if (testScoreDt == null)
                {
                    // No score table for the test gives 0.
                    return 0;
                }

                string yearValue = dt.Rows[0][columnName_YearValue].ToString();
                string classValue = dt.Rows[0][columnName_ClassValue].ToString();
                // Same score-band filter as the property variant, but matching the first two key
                // columns against year and class. Example: ">", "49", "<=", "59", year "2" and
                // class "3" count rows scoring from 50 to 59 in year 2, class 3. The third key
                // name is checked above but not used in the filter.
                string filterStr = "得点 " + dt.Rows[0]["minSign"].ToString() + " " + dt.Rows[0]["min"].ToString() +
                                   " AND 得点 " + dt.Rows[0]["maxSign"].ToString() + " " + dt.Rows[0]["max"].ToString() +
                                   " AND existsExamineeData = '" + true.ToString() +
                                   "' AND [" + ExamineeDtCreator.GetPropertyColumnName(keyPropertyNameList[0]) + "] = '" + yearValue.Replace("'", "''") + "'" +
                                   " AND [" + ExamineeDtCreator.GetPropertyColumnName(keyPropertyNameList[1]) + "] = '" + classValue.Replace("'", "''") + "'";

                DataRow[] rows = testScoreDt.Select(filterStr);

                // Rows are counted only when the filter matched and examinees exist.
                if ((rows.Length != 0) && (examineeDt.Rows.Count > 0))
                {
                    return rows.Length;
                }
            }
            // Reached when the key names do not fit the year/class/number pattern, or when nothing
            // matched.
            return 0;
        }

        /// <summary>
        /// Returns the display name of one question, followed by the names of the Skip-typed rows
        /// right after it, from the test's display question settings. questionNumber is one-based.
        /// </summary>
        private List<string> getQuestionNamelist(long testID, int questionNumber)
        {
            List<string> questionNameList = new List<string>();

            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testID, this.resultDataFactory.GetQuestionSettingEntityList());
            // No question settings for the test give an empty list.
            if (qse == null) { return questionNameList; }
            else
            {
                // questionNumber is one-based, so question 1 reads row 0. A number of 0 or a
                // number past the row count throws.
                DataRow targetDR = qse.DisplayQuestionSettingDt.Rows[questionNumber - 1];
                string qname = targetDR[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                // The scoring type is stored as integer text and cast to the enum, so a
                // non-numeric cell throws FormatException.
                QuestionSettingEntity.ScoringTypeEnum scoreType = (QuestionSettingEntity.ScoringTypeEnum)int.Parse(targetDR[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                switch (scoreType)
                {
                    case QuestionSettingEntity.ScoringTypeEnum.none:
                    case QuestionSettingEntity.ScoringTypeEnum.normal:
                        {
                            // none and normal questions give an empty list: no name is returned
                            // for them.
                            return questionNameList;
                        }
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                    // judgeByUser, PluralMarkChoice and every other type except none and normal
                    // take this branch and collect the question's name.
                    default:
                        {
                            questionNameList.Add(qname);
                            int wkQuestestionNumber = questionNumber + 1;
                            // Walks the following rows while they are Skip-typed, adding each
                            // name. Example: question 3 is PluralMarkChoice, rows 4 and 5 are
                            // Skip, and row 6 is normal, which gives the names of 3, 4 and 5.
                            while (wkQuestestionNumber <= qse.DisplayQuestionSettingDt.Rows.Count)
                            {
                                DataRow wkTargetDR = qse.DisplayQuestionSettingDt.Rows[wkQuestestionNumber - 1];
                                string wkQname = wkTargetDR[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                                QuestionSettingEntity.ScoringTypeEnum wkScoreType = (QuestionSettingEntity.ScoringTypeEnum)int.Parse(wkTargetDR[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                                // The first row that is not Skip ends the run, and so does the end
                                // of the table.
                                if (wkScoreType == QuestionSettingEntity.ScoringTypeEnum.Skip)
                                {
                                    questionNameList.Add(wkQname);
                                    wkQuestestionNumber += 1;
                                }
                                else break;
                            }
                            return questionNameList;
                        }
                }
            }
        }
        /// <summary>
        /// 正答率と弁別度分析表
        /// </summary>
        public DataTable GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_Test(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            // Whole-test table: only the test ID and the full factory are passed, and the report
            // object builds and returns the DataTable.
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            PercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex report = new PercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex();
            return report.GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex(testId, GetResultDataFactory_All());
        }
        /// <summary>
        /// ◯◯別 正答率と弁別度分析表
        /// </summary>
        public DataTable GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_TestxPropertyValue(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            string namelistPropertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            namelistPropertyName = ArgumentConverter.ConvertNamelistProperty(namelistPropertyName, this.resultDataFactory.GetNamelistEntityList(), this.resultDataFactory.GetExamineeDt());
            // An unresolved property name gives null here, not an exception, so callers of this
            // method must handle a null table.
            if (string.IsNullOrEmpty(namelistPropertyName))
            {
                return null;
            }
            string namelistPropertyValue = dt.Rows[0][columnName_ExamineePropertyValue].ToString();
            // The value is converted after and with the resolved name, matching the other property
            // methods.
            namelistPropertyValue = ArgumentConverter.ConvertNamelistPropertyValue(namelistPropertyValue, namelistPropertyName, this.resultDataFactory.GetNamelistPropertyValueDictionary());
            PercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex report = new PercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex();
            // The returned DataTable comes straight from the report object.
            return report.GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_Property(testId, GetResultDataFactory_All(), namelistPropertyName, namelistPropertyValue);
        }
        /// <summary>
        /// 年・組別 正答率と弁別度分析表
        /// </summary>
        public DataTable GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_TestxYearClass(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            string yearValue = dt.Rows[0][columnName_YearValue].ToString();
            string classValue = dt.Rows[0][columnName_ClassValue].ToString();
            // The key property name list is passed unchecked.
            // GetAnswerRateByQuestionAndChoice_TestxYearClass, by contrast, checks it before
            // calling its report.
            List<string> namelistKeyProeprtyNameList = GetExamineeKeyPropertyNameList();
            PercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex report = new PercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex();
            // Year and class are raw text from row 0 and go to the _yearClass method along with
            // the key names.
            return report.GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_yearClass(testId, GetResultDataFactory_All(), yearValue, classValue, namelistKeyProeprtyNameList);
        }

        /// <summary>
        /// 解答率－選択肢別一覧表（テスト・設問別一覧表）
        /// </summary>
        public DataTable GetAnswerRateByQuestionAndChoice_Test(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            AnswerRateByQuestionAndChoice report = new AnswerRateByQuestionAndChoice();
            // Whole-test answer rates by choice: only the test ID and the factory are passed.
            return report.GetAnswerRateByQuestionAndChoice_Test(testId, GetResultDataFactory_All());
        }
        /// <summary>
        /// 解答率－選択肢別一覧表（◯◯別 - テスト・設問別内訳表）
        /// </summary>
        public DataTable GetAnswerRateByQuestionAndChoice_TestxProperty(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());

            string namelistPropertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            namelistPropertyName = ArgumentConverter.ConvertNamelistProperty(namelistPropertyName, this.resultDataFactory.GetNamelistEntityList(), this.resultDataFactory.GetExamineeDt());
            // Unlike the correct-rate property table, which returns null, this table throws
            // ArgumentOutOfRangeException when the property name cannot be resolved.
            if (string.IsNullOrEmpty(namelistPropertyName))
            {
                throw new ArgumentOutOfRangeException();
            }
            string namelistPropertyValue = dt.Rows[0][columnName_ExamineePropertyValue].ToString();
            namelistPropertyValue = ArgumentConverter.ConvertNamelistPropertyValue(namelistPropertyValue, namelistPropertyName, this.resultDataFactory.GetNamelistPropertyValueDictionary());
            AnswerRateByQuestionAndChoice report = new AnswerRateByQuestionAndChoice();
            // The resolved property name and converted value go to the TestxProperty report
            // method.
            return report.GetAnswerRateByQuestionAndChoice_TestxProperty(testId, GetResultDataFactory_All(), namelistPropertyName, namelistPropertyValue);
        }
        /// <summary>
        /// 解答率－選択肢別一覧表（年・組別 - テスト・設問別内訳表）
        /// </summary>
        public DataTable GetAnswerRateByQuestionAndChoice_TestxYearClass(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            List<string> keyPropertyNameList = GetExamineeKeyPropertyNameList();
            string yearValue = dt.Rows[0][columnName_YearValue].ToString();
            string classValue = dt.Rows[0][columnName_ClassValue].ToString();
            // Same three-name key check as GetFrequencyCount_TestxYearClass. Only a year, class,
            // number style key list reaches the report.
            if ((keyPropertyNameList.Count == 3) &&
                ((keyPropertyNameList[0] == "年" || keyPropertyNameList[0] == "学年") &&
                 (keyPropertyNameList[1] == "組" || keyPropertyNameList[1] == "クラス") &&
                 (keyPropertyNameList[2] == "番号" || keyPropertyNameList[2] == "学籍番号")))
            {
                AnswerRateByQuestionAndChoice report = new AnswerRateByQuestionAndChoice();
                return report.GetAnswerRateByQuestionAndChoice_TestxYearClass(testId, GetResultDataFactory_All(), yearValue, classValue, keyPropertyNameList);
            }
            else
            {
                // Any other key list gives null instead of a table.
                return null;
            }
        }

        /// <summary>
        /// 個人成績票において、項目を作るために
        /// 「分類値」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetQuestionCategoryNumberForIndividualReport(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // The question number in row 0 must parse as an int; it is passed on as it stands.
            int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            string categoryName = dt.Rows[0][columnName_TestCategoryName].ToString();
            // The category name is resolved against the question setting entity of this test, so
            // the same category name can resolve differently for different tests.
            string qusetionCategoryName = ArgumentConverter.ConvertQuestionCategory(categoryName, QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(qusetionCategoryName))
            {
                // An unknown category gives an empty string, not an exception, and the report is
                // not called.
                return "";
            }
            IndividualReport individualReport = new IndividualReport();
            // Both the resolved category name and the category name from row 0 are passed to
            // GetCategoryItemNumber.
            return individualReport.GetCategoryItemNumber(testId, questionNumber, qusetionCategoryName, GetResultDataFactory_All(), categoryName);
        }
        /// <summary>
        /// 個人成績票において、項目を作るために
        /// 「分類値」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetQuestionCategoryNumberForIndividualReport(long testId, int questionNumber, string categoryNameArg)
        {
            // Overload for callers that already hold the test ID and question number. It skips the
            // name lookup and row parsing but resolves the category the same way.
            string categoryName = categoryNameArg;
            string qusetionCategoryName = ArgumentConverter.ConvertQuestionCategory(categoryName, QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(qusetionCategoryName))
            {
                return "";
            }
            IndividualReport individualReport = new IndividualReport();
            return individualReport.GetCategoryItemNumber(testId, questionNumber, qusetionCategoryName, GetResultDataFactory_All(), categoryName);
        }

        /// <summary>
        /// 個人成績票において、項目を作るために
        /// 「解答」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetCorrectAnswerForIndividualReport(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            // The question number and examinee ID must both parse, or this throws before
            // IndividualReport is called.
            int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            IndividualReport individualReport = new IndividualReport();
            return individualReport.GetCorrectAnswer(testId, questionNumber, GetResultDataFactory_All(), examineeId);
        }
        /// <summary>
        /// 個人成績票において、項目を作るために
        /// 「解答」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetCorrectAnswerForIndividualReport(long testId, int questionNumber, long examineeId)
        {
            // Overload taking IDs directly: no DataTable and no name conversion, but the same
            // IndividualReport call as the DataTable version.
            IndividualReport individualReport = new IndividualReport();
            return individualReport.GetCorrectAnswer(testId, questionNumber, GetResultDataFactory_All(), examineeId);
        }
        /// <summary>
        /// 個人成績票において、項目を作るために
        /// 「解答2」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetCorrectAnswerForIndividualReport2(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            IndividualReport individualReport = new IndividualReport();
            // Same inputs as GetCorrectAnswerForIndividualReport, but it calls GetCorrectAnswer2
            // instead.
            return individualReport.GetCorrectAnswer2(testId, questionNumber, GetResultDataFactory_All(), examineeId);
        }
        /// <summary>
        /// 個人成績票において、項目を作るために
        /// 「本学解答」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetCorrectAnswerForIndividualReport_exam(DataTable dt)
        {
            // The test is not named in row 0. Instead, the child dataunit IDs of the parent are
            // searched for a test the examinee attended.
            List<long> testIdList = this.dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(this.parentDataunitId, this.dataUnitEntity);
            foreach (long testId in testIdList)
            {
                // The first test in the list for which GetExamineeAttendance_Test_id is true is
                // used; any later tests are not looked at.
                if (GetExamineeAttendance_Test_id(dt, testId))
                {
                    // The question number and examinee ID are parsed only once a matching test is
                    // found, so a row with bad values returns "" when no test matches.
                    int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
                    long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
                    IndividualReport individualReport = new IndividualReport();
                    return individualReport.GetCorrectAnswer(testId, questionNumber, GetResultDataFactory_All(), examineeId);
                }
            }
            // No attended test among the children gives an empty string.
            return "";
        }
        /// <summary>
        /// 個人成績票において、項目を作るために
        /// 「受験者解答」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetExamineeAnswerForIndividualReport(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            IndividualReport individualReport = new IndividualReport();
            // The examinee's own answer for the question, from the same test, question and
            // examinee lookup used for the correct answer.
            return individualReport.GetExamineeAnswer(testId, questionNumber, GetResultDataFactory_All(), examineeId);
        }
        /// <summary>
        /// 個人成績票において、項目を作るために
        /// 「受験者解答」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetExamineeAnswerForIndividualReport(long testId, int questionNumber, long examineeId)
        {
            // ID-based overload of the examinee answer lookup, with no DataTable parsing.
            IndividualReport individualReport = new IndividualReport();
            return individualReport.GetExamineeAnswer(testId, questionNumber, GetResultDataFactory_All(), examineeId);
        }
        /// <summary>
        /// 個人成績票において、項目を作るために
        /// 「本学受験者解答」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetExamineeAnswerForIndividualReport_exam(DataTable dt)
        {
            // Same first-attended-test search as GetCorrectAnswerForIndividualReport_exam, but it
            // returns the examinee's answer.
            List<long> testIDList = this.dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(this.parentDataunitId, this.dataUnitEntity);
            foreach (long testId in testIDList)
            {
                if (GetExamineeAttendance_Test_id(dt, testId))
                {
                    int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
                    long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
                    IndividualReport individualReport = new IndividualReport();
                    // Returns on the first attended test found; "" follows only when none match.
                    return individualReport.GetExamineeAnswer(testId, questionNumber, GetResultDataFactory_All(), examineeId);
                }
            }
            return "";
        }
        /// <summary>
        /// 個人成績票において、項目を作るために
        /// 「解答得点」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetAnswerPointForIndividualReport(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            IndividualReport individualReport = new IndividualReport();
            // The answer score comes from GetAnswerScore; the version 2 method below uses
            // GetAnswerScore2 with the same inputs.
            return individualReport.GetAnswerScore(testId, questionNumber, GetResultDataFactory_All(), examineeId);
        }
        /// <summary>
        /// 個人成績票において、項目を作るために
        /// で「解答得点2」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetAnswerPointForIndividualReport2(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            IndividualReport individualReport = new IndividualReport();
            // Parsing is identical to GetAnswerPointForIndividualReport; only the IndividualReport
            // method differs.
            return individualReport.GetAnswerScore2(testId, questionNumber, GetResultDataFactory_All(), examineeId);
        }
        /// <summary>
        /// 個人成績票において、項目を作るために
        /// 「正答率」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetCorrectAnswerRateForIndividualReport(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            IndividualReport individualReport = new IndividualReport();
            // The correct-answer rate is requested per examinee as well as per question, so row 0
            // needs a valid examinee ID.
            return individualReport.GetCorrectAnswerRate(testId, questionNumber, GetResultDataFactory_All(), examineeId);
        }
        /// <summary>
        /// 個人成績票において、項目を作るために
        /// 「正答率」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetCorrectAnswerRateForIndividualReport(long testId, int questionNumber, long examineeId)
        {
            IndividualReport individualReport = new IndividualReport();
            // ID-based overload of the rate lookup.
            return individualReport.GetCorrectAnswerRate(testId, questionNumber, GetResultDataFactory_All(), examineeId);
        }
        /// <summary>
        /// 個人成績票において、項目を作るために
        /// 「配点」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetPointForIndividualReport(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            IndividualReport individualReport = new IndividualReport();
            // The question score call also takes the examinee ID, so the row must hold one even
            // though the value is the question's score.
            return individualReport.GetQuestionScore(testId, questionNumber, GetResultDataFactory_All(), examineeId);
        }
        /// <summary>
        /// 個人成績票において、項目の背景色を変更するか否かを
        /// 判定する部分で、
        /// 「受験者解答」を用いるか用いないか決めるために
        /// 呼ぶべき真偽値を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetDrawBackColorForIndividualReport_Answer(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            IndividualReport individualReport = new IndividualReport();
            // The bool from GetDrawAnswerString is returned as text, "True" or "False", for
            // callers that need a string item value.
            return individualReport.GetDrawAnswerString(testId, questionNumber, GetResultDataFactory_All(), examineeId).ToString();
        }
        /// <summary>
        /// 個人成績票において、項目の背景色を変更するか否かを
        /// 判定する部分で、
        /// 「受験者解答」を用いるか用いないか決めるために
        /// 呼ぶべき真偽値を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public bool GetDrawBackColorForIndividualReport_Answer(long testId, int questionNumber, long examineeId)
        {
            IndividualReport individualReport = new IndividualReport();
            // The bool overload returns the same decision without the string conversion.
            return individualReport.GetDrawAnswerString(testId, questionNumber, GetResultDataFactory_All(), examineeId);
        }
        /// <summary>
        /// 個人成績票において、項目の背景色を変更するか否かを
        /// 判定する部分で、
        /// 「正答」を用いるか用いないか決めるために
        /// 呼ぶべき真偽値を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetDrawBackColorForIndividualReport_CorrectAnswerRate(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            IndividualReport individualReport = new IndividualReport();
            // The bool from GetFalseAndRate50Over is turned into "True" or "False" for the
            // DataTable-based caller.
            return individualReport.GetFalseAndRate50Over(testId, questionNumber, GetResultDataFactory_All(), examineeId).ToString();
        }
        /// <summary>
        /// 個人成績票において、項目の背景色を変更するか否かを
        /// 判定する部分で、
        /// 「正答」を用いるか用いないか決めるために
        /// 呼ぶべき真偽値を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public bool GetDrawBackColorForIndividualReport_CorrectAnswerRate(long testId, int questionNumber, long examineeId)
        {
            IndividualReport individualReport = new IndividualReport();
            // The ID overload returns the raw bool from the same call.
            return individualReport.GetFalseAndRate50Over(testId, questionNumber, GetResultDataFactory_All(), examineeId);
        }
        /// <summary>
        /// 個人成績票の「設問名」の項目を「Ｙ」から作るために
        /// 「設問名」を返すメソッドを呼ぶメソッドです。
        /// </summary>
        public string GetQuestionNameForIndividualReport(DataTable dt)
        {
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, this.resultDataFactory.GetDataunitEntity());
            int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            IndividualReport individualReport = new IndividualReport();
            // The question name needs only the test and question number, so no examinee ID is read
            // from row 0.
            return individualReport.GetQuestionName(testId, questionNumber, GetResultDataFactory_All());
        }
    }
}
