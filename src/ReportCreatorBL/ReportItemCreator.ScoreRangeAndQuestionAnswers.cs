using Definition;
using static Definition.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ReportCreatorBL
{
    public partial class ReportItemCreator : IDisposable
    {
        #region 項目データ作成メソッド

        /// <summary>
        /// 最大得点を取得する
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>最大得点</returns>
        public decimal GetMaximumScore_TestxPropertyValue(DataTable dt)
        {
            // Starting at 0 means the result stays 0 when no examinee matches, and a best score
            // below 0 is also reported as 0.
            decimal ansValue = 0;
            // Only the first row of dt supplies the test and property conditions; any further rows
            // are copied into testtbl but their conditions are not read here.
            string columnNmae_ConditionTest = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_ConditionTest, this.resultDataFactory.GetDataunitEntity());

            string columnName_ConditionProperty = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            // The raw property name is mapped against the namelist entities and the examinee
            // table; an empty result means the property could not be resolved, and the method
            // returns 0 below.
            columnName_ConditionProperty = ArgumentConverter.ConvertNamelistProperty(columnName_ConditionProperty, this.resultDataFactory.GetNamelistEntityList(), this.resultDataFactory.GetExamineeDt());

            if (string.IsNullOrEmpty(columnName_ConditionProperty))
            {
                return 0;
            }

            string val_ConditionProperty = dt.Rows[0][columnName_ExamineePropertyValue].ToString();
            // The condition value is mapped through the namelist property value dictionary so that
            // it can be compared directly with what GetExamineePropertyValue returns for each
            // examinee.
            val_ConditionProperty = ArgumentConverter.ConvertNamelistPropertyValue(val_ConditionProperty, columnName_ConditionProperty, this.resultDataFactory.GetNamelistPropertyValueDictionary());

            // The copy is rewritten once per examinee, so the caller's dt keeps its own contents;
            // the property columns are dropped from the copy only, while dt still supplies the
            // property name for tbl2.
            DataTable testtbl = dt.Copy();
            if (!testtbl.Columns.Contains(columnName_ExamineeId))
            {
                // The added column is untyped; if dt already carries an examinee id column, its
                // values are simply overwritten in the copy.
                testtbl.Columns.Add(columnName_ExamineeId);
            }
            testtbl.Columns.Remove(columnName_ExamineePropertyName);
            testtbl.Columns.Remove(columnName_ExamineePropertyValue);

            List<long> examineeIdList = this.GetExamineeIdList();
            // Every row of testtbl receives the same id, so the attendance and score helpers
            // evaluate exactly one examinee per pass.
            foreach (long examineeId in examineeIdList)
            {
                foreach (DataRow dr in testtbl.Rows)
                {
                    dr[columnName_ExamineeId] = examineeId;
                }

                if (GetExamineeAttendance_Test(testtbl))
                {
                    // A one-row request table is built holding the examinee id and the property
                    // name as written in dt, not the converted name, in the shape
                    // GetExamineePropertyValue reads.
                    DataTable tbl2 = new DataTable();
                    tbl2.Columns.Add(columnName_ExamineeId);
                    tbl2.Columns.Add(columnName_ExamineePropertyName);
                    DataRow dr2 = tbl2.NewRow();
                    dr2[columnName_ExamineeId] = examineeId;
                    dr2[columnName_ExamineePropertyName] = dt.Rows[0][columnName_ExamineePropertyName].ToString();
                    tbl2.Rows.Add(dr2);

                    string val = this.GetExamineePropertyValue(tbl2);
                    // Ordinal string equality: only examinees whose property value equals the
                    // converted condition value take part in the maximum.
                    if (val == val_ConditionProperty)
                    {
                        if (GetExamineeAttendance_Test(testtbl))
                        {
                            // Example: matching attending scores 72, 65 and 90 move ansValue 0 →
                            // 72 → 72 → 90, so 90 is returned.
                            ansValue = Math.Max(ansValue, GetExamineeScore_Test(testtbl));
                        }
                    }
                }
            }

            return ansValue;
        }
        /// <summary>
        /// 最大得点を取得する
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>最大得点</returns>
        public decimal GetMaximumScore_TestxYearClass(DataTable dt)
        {
            // Stays 0 when the namelist keys do not have the three-part year/class/number layout
            // checked below.
            decimal ansValue = 0;
            List<string> pNameList = this.GetExamineeKeyPropertyNameList();
            // Proceeds only when there are exactly three key property names, in this order, each
            // equal to one of the two spellings listed for its position.
            if (pNameList.Count == 3 && (pNameList[0] == "年" || pNameList[0] == "学年") && (pNameList[1] == "組" || pNameList[1] == "クラス") && (pNameList[2] == "番号" || pNameList[2] == "学籍番号"))
            {
                string columnNmae_ConditionTest = dt.Rows[0][columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_ConditionTest, this.resultDataFactory.GetDataunitEntity());

                // The score table of the resolved test is filtered in memory; without one the
                // result is 0.
                DataTable scoreTbl = this.resultDataFactory.GetTestScoreDataTable(testId);
                if (scoreTbl == null)
                {
                    return 0;
                }

                string val_ConditionYear = dt.Rows[0][columnName_YearValue].ToString();
                string val_ConditionClass = dt.Rows[0][columnName_ClassValue].ToString();

                // Rows are kept when their first-key column text equals the year condition, their
                // second-key column text equals the class condition and their exists-examinee flag
                // parses as true; bool.Parse throws on any text other than a boolean word, and the
                // score is read with Field<decimal>.
                var enumerable = scoreTbl.AsEnumerable()
                    .Where(r => r[ExamineeDtCreator.GetPropertyColumnName(pNameList[0])].ToString() ==
                    val_ConditionYear &&
                    r[ExamineeDtCreator.GetPropertyColumnName(pNameList[1])].ToString() ==
                    val_ConditionClass &&
                    bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                    .Select(r => r.Field<decimal>(TestScoreDtCreator.GetColumnNameScore()));
                // The query is deferred, so Any and Max each walk the rows again; example: kept
                // scores 55, 80 and 91 give 91, and no kept row gives 0.
                if (enumerable != null && enumerable.Any())
                {
                    ansValue = enumerable.Max();
                }
                else
                {
                    return 0;
                }
            }
            return ansValue;
        }
        /// <summary>
        /// 最小得点を取得する
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>最小得点</returns>
        public decimal GetMinimumScore_Test(DataTable dt)
        {
            // decimal.MaxValue is the starting point so the first attending score always replaces
            // it; flag separates "nobody attended" from a real minimum.
            decimal ansValue = decimal.MaxValue;
            DataTable testtbl = dt.Copy();
            if (!testtbl.Columns.Contains(columnName_ExamineeId))
            {
                testtbl.Columns.Add(columnName_ExamineeId);
            }

            // Set by any attending examinee; when it stays false the method returns 0 rather than
            // decimal.MaxValue.
            bool flag = false;

            List<long> examineeIdList = this.GetExamineeIdList();
            foreach (long examineeId in examineeIdList)
            {
                foreach (DataRow dr in testtbl.Rows)
                {
                    dr[columnName_ExamineeId] = examineeId;
                }

                // Examinees who did not attend are skipped; example: attending scores 60, 45 and
                // 80 give 45.
                if (GetExamineeAttendance_Test(testtbl))
                {
                    flag = true;
                    ansValue = Math.Min(ansValue, GetExamineeScore_Test(testtbl));
                }
            }
            if (flag == false)
            {
                return 0;
            }
            return ansValue;
        }

        /// <summary>
        /// 最小得点を取得する
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>最小得点</returns>
        public decimal GetMinimumScore_TestxPropertyValue(DataTable dt)
        {
            // Same sentinel scheme as GetMinimumScore_Test, but flag is only set for attending
            // examinees whose property value matches.
            decimal ansValue = decimal.MaxValue;

            string columnNmae_ConditionTest = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_ConditionTest, this.resultDataFactory.GetDataunitEntity());

            string columnName_ConditionProperty = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            columnName_ConditionProperty = ArgumentConverter.ConvertNamelistProperty(columnName_ConditionProperty, this.resultDataFactory.GetNamelistEntityList(), this.resultDataFactory.GetExamineeDt());

            if (string.IsNullOrEmpty(columnName_ConditionProperty))
            {
                return 0;
            }

            string val_ConditionProperty = dt.Rows[0][columnName_ExamineePropertyValue].ToString();
            val_ConditionProperty = ArgumentConverter.ConvertNamelistPropertyValue(val_ConditionProperty, columnName_ConditionProperty, this.resultDataFactory.GetNamelistPropertyValueDictionary());

            DataTable testtbl = dt.Copy();
            if (!testtbl.Columns.Contains(columnName_ExamineeId))
            {
                testtbl.Columns.Add(columnName_ExamineeId);
            }
            // Both property columns must exist in dt, since Columns.Remove throws when a named
            // column is absent.
            testtbl.Columns.Remove(columnName_ExamineePropertyName);
            testtbl.Columns.Remove(columnName_ExamineePropertyValue);

            bool flag = false;

            List<long> examineeIdList = this.GetExamineeIdList();
            foreach (long examineeId in examineeIdList)
            {
                foreach (DataRow dr in testtbl.Rows)
                {
                    dr[columnName_ExamineeId] = examineeId;
                }

                if (GetExamineeAttendance_Test(testtbl))
                {
                    // Same one-row request table as the maximum version, built from the
                    // unconverted property name in dt.
                    DataTable tbl2 = new DataTable();
                    tbl2.Columns.Add(columnName_ExamineeId);
                    tbl2.Columns.Add(columnName_ExamineePropertyName);
                    DataRow dr2 = tbl2.NewRow();
                    dr2[columnName_ExamineeId] = examineeId;
                    dr2[columnName_ExamineePropertyName] = dt.Rows[0][columnName_ExamineePropertyName].ToString();
                    tbl2.Rows.Add(dr2);

                    string val = this.GetExamineePropertyValue(tbl2);
                    if (val == val_ConditionProperty)
                    {
                        if (GetExamineeAttendance_Test(testtbl))
                        {
                            // Example: matching attending scores 78, 52 and 66 give 52; examinees
                            // with a different property value never reach this point.
                            ansValue = Math.Min(ansValue, GetExamineeScore_Test(testtbl));
                            flag = true;
                        }
                    }
                }
            }
            // No matching attending examinee leaves flag false, so 0 is returned instead of the
            // sentinel.
            if (flag == false)
            {
                return 0;
            }
            return ansValue;
        }
        /// <summary>
        /// 最小得点を取得する
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>最小得点</returns>
        public decimal GetMinimumScore_TestxYearClass(DataTable dt)
        {
            decimal ansValue = 0;
            List<string> pNameList = this.GetExamineeKeyPropertyNameList();
            // This uses the same three-part key-name test as the maximum version. Any other layout
            // returns 0 unchanged.
            if (pNameList.Count == 3 && (pNameList[0] == "年" || pNameList[0] == "学年") && (pNameList[1] == "組" || pNameList[1] == "クラス") && (pNameList[2] == "番号" || pNameList[2] == "学籍番号"))
            {
                string columnNmae_ConditionTest = dt.Rows[0][columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_ConditionTest, this.resultDataFactory.GetDataunitEntity());

                DataTable scoreTbl = this.resultDataFactory.GetTestScoreDataTable(testId);
                if (scoreTbl == null)
                {
                    return 0;
                }

                string val_ConditionYear = dt.Rows[0][columnName_YearValue].ToString();
                string val_ConditionClass = dt.Rows[0][columnName_ClassValue].ToString();

                // Same filter as GetMaximumScore_TestxYearClass with Min in place of Max; example:
                // kept scores 55, 80 and 91 give 55.
                var enumerable = scoreTbl.AsEnumerable()
                    .Where(r => r[ExamineeDtCreator.GetPropertyColumnName(pNameList[0])].ToString() ==
                    val_ConditionYear &&
                    r[ExamineeDtCreator.GetPropertyColumnName(pNameList[1])].ToString() ==
                    val_ConditionClass &&
                    bool.Parse(r[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                    .Select(r => r.Field<decimal>(TestScoreDtCreator.GetColumnNameScore()));
                // No kept row returns 0 rather than a minimum.
                if (enumerable != null && enumerable.Any())
                {
                    ansValue = enumerable.Min();
                }
                else
                {
                    return 0;
                }
            }
            return ansValue;
        }

        /// <summary>
        /// 最小得点を取得する(同じフォルダ,同じテスト名のデータが対象)
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>最小得点</returns>
        public decimal GetMinimumScore_Test_SameFolder_SameTestName(DataTable dt)
        {
            // The sentinel survives only when no sibling test yields an attending minimum, and it
            // is turned into 0 at the end.
            decimal ansValue = decimal.MaxValue;

            string columnNmae_ConditionTest = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_ConditionTest, this.resultDataFactory.GetDataunitEntity());

            // Minima are collected from every test id that the all-data factory groups with the
            // resolved test by folder and name.
            List<long> testIdList_SameFolder_SameName = this.GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(testId);
            foreach (long id in testIdList_SameFolder_SameName)
            {
                DataTable scoreTbl = this.GetResultDataFactory_All().GetTestScoreDataTable(id);
                if (scoreTbl == null)
                {
                    continue;
                }

                // DataTable.Compute applies Min to the score column over rows whose
                // exists-examinee flag equals the text of bool.TrueString, and returns DBNull when
                // no row passes that filter.
                object val = scoreTbl.Compute("Min([" + TestScoreDtCreator.GetColumnNameScore() + "])", "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + bool.TrueString + "'");
                // A test without attending rows is skipped, so it cannot drag the minimum to 0.
                if (val is DBNull)
                {
                    continue;
                }

                // Example: per-test minima 48 and 39 leave ansValue at 39.
                if (ansValue > decimal.Parse(val.ToString()))
                {
                    ansValue = decimal.Parse(val.ToString());
                }
            }
            // The sentinel still being present means no test contributed, and the method reports
            // 0.
            if (ansValue == decimal.MaxValue)
            {
                ansValue = 0;
            }
            return ansValue;
        }
        /// <summary>
        /// 受験者数を取得する
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>受験者数</returns>
        public int GetExamineeCount_Test(DataTable dt)
        {
            // The count uses the same copy-and-stamp pattern as GetMinimumScore_Test, adding one
            // for each examinee id whose attendance check succeeds.
            DataTable testtbl = dt.Copy();
            if (!testtbl.Columns.Contains(columnName_ExamineeId))
            {
                testtbl.Columns.Add(columnName_ExamineeId);
            }

            int ansValue = 0;

            List<long> examineeIdList = this.GetExamineeIdList();
            foreach (long examineeId in examineeIdList)
            {
                foreach (DataRow dr in testtbl.Rows)
                {
                    dr[columnName_ExamineeId] = examineeId;
                }

                if (GetExamineeAttendance_Test(testtbl))
                {
                    // Example: 40 ids, of which 37 pass the attendance check, give 37.
                    ansValue++;
                }
            }
            return ansValue;
        }

        /// <summary>
        /// 受験者数を取得する
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>受験者数</returns>
        public int GetExamineeCount_TestxPropertyValue(DataTable dt)
        {
            string columnNmae_ConditionTest = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_ConditionTest, this.resultDataFactory.GetDataunitEntity());

            string columnName_ConditionProperty = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            columnName_ConditionProperty = ArgumentConverter.ConvertNamelistProperty(columnName_ConditionProperty, this.resultDataFactory.GetNamelistEntityList(), this.resultDataFactory.GetExamineeDt());

            // An unresolvable property name gives a count of 0 before any examinee is examined.
            if (string.IsNullOrEmpty(columnName_ConditionProperty))
            {
                return 0;
            }

            string val_ConditionProperty = dt.Rows[0][columnName_ExamineePropertyValue].ToString();
            val_ConditionProperty = ArgumentConverter.ConvertNamelistPropertyValue(val_ConditionProperty, columnName_ConditionProperty, this.resultDataFactory.GetNamelistPropertyValueDictionary());

            // Unlike the min/max property variants, the property columns stay in this copy, and
            // the stamped table itself is passed to GetExamineePropertyValue.
            DataTable testtbl = dt.Copy();
            if (!testtbl.Columns.Contains(columnName_ExamineeId))
            {
                testtbl.Columns.Add(columnName_ExamineeId);
            }

            int ansValue = 0;

            List<long> examineeIdList = this.GetExamineeIdList();
            foreach (long examineeId in examineeIdList)
            {
                foreach (DataRow dr in testtbl.Rows)
                {
                    dr[columnName_ExamineeId] = examineeId;
                }

                string val = this.GetExamineePropertyValue(testtbl);
                // Examinees with a different property value are skipped before attendance is
                // checked, so only matching attending examinees are counted.
                if (val_ConditionProperty != val)
                {
                    continue;
                }

                if (GetExamineeAttendance_Test(testtbl))
                {
                    ansValue++;
                }
            }
            return ansValue;
        }
        /// <summary>
        /// 受験者数を取得する
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>受験者数</returns>
        public int GetExamineeCount_TestxYearClass(DataTable dt)
        {
            string columnNmae_ConditionTest = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_ConditionTest, this.resultDataFactory.GetDataunitEntity());

            DataTable testtbl = dt.Copy();
            if (!testtbl.Columns.Contains(columnName_ExamineeId))
            {
                testtbl.Columns.Add(columnName_ExamineeId);
            }

            // The candidate ids come from GetExamineeIdList_YearClass applied to the original dt
            // instead of GetExamineeIdList; each candidate is then counted when the attendance
            // check succeeds.
            List<long> examineeIdList = this.GetExamineeIdList_YearClass(dt);

            int ansValue = 0;
            foreach (long examineeId in examineeIdList)
            {
                foreach (DataRow dr in testtbl.Rows)
                {
                    dr[columnName_ExamineeId] = examineeId;
                }
                if (GetExamineeAttendance_Test(testtbl))
                {
                    ansValue++;
                }
            }
            return ansValue;
        }

        /// <summary>
        /// 得点順に並び替えた受験者IDのリストを取得
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>受験者IDリスト</returns>
        public List<long> GetExamineeIdList_OrderByScore(DataTable dt)
        {
            // A new ExamineeIdListGetter is created per call and receives the factory and this
            // creator; the ordering by score is done inside that getter.
            return new ExamineeIdListGetter().GetExamineeIdList(dt, this.resultDataFactory, this);
        }

        /// <summary>
        /// 欠席の受験者を除いた受験者IDリストを取得する
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>受験者IDリスト</returns>
        public List<long> GetExamineeIdList_Attending_OrderByScore(DataTable dt)
        {
            // Same delegation as GetExamineeIdList_OrderByScore, calling the getter's overload
            // that leaves out absent examinees.
            return new ExamineeIdListGetter().GetExamineeIdList_Attending(dt, this.resultDataFactory, this);
        }
        /// <summary>
        /// 欠席の受験者を除いた受験者IDリストを取得する(得点順に並ばない)
        /// </summary>
        /// <returns>受験者IDリスト</returns>
        public List<long> GetExamineeIdList_Attending_NoSort()
        {
            // This overload is driven by the parent data unit id and the factory only, with no
            // item table.
            return new ExamineeIdListGetter().GetExamineeIdList_Attending_NoSort(this.parentDataunitId, this.resultDataFactory);
        }
        /// <summary>
        /// テストIDに紐づく欠席の受験者を除いた受験者IDリストを取得する
        /// </summary>
        /// <returns>受験者IDリスト</returns>
        public List<long> GetExamineeTextIdList_Attending()
        {
            // Uses the GetExamineeIdList_Attending overload that takes the parent data unit id
            // instead of an item table.
            return new ExamineeIdListGetter().GetExamineeIdList_Attending(this.parentDataunitId, this.resultDataFactory);
        }
        /// <summary>
        /// テストIDに紐づく欠席の受験者を除いた受験者IDリストを得点順に取得する
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>受験者IDリスト</returns>
        public List<long> GetExamineeIdList_Attending_OrderByScoreAndExamineePropertyValue(DataTable dt)
        {
            // The property name is converted here so the getter receives the resolved column name;
            // the property value in dt is passed on unconverted.
            string columnName_ConditionProperty = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            columnName_ConditionProperty = ArgumentConverter.ConvertNamelistProperty(columnName_ConditionProperty, this.resultDataFactory.GetNamelistEntityList(), this.resultDataFactory.GetExamineeDt());
            return new ExamineeIdListGetter().GetExamineeIdList_AttendingScoreAndExamineePropertyValue(dt, this.resultDataFactory, this, columnName_ConditionProperty);
        }

        /// <summary>
        /// 名簿の項目名リストを返す（Google Classroomの場合、CLASSIDはリストから除く。）
        /// </summary>
        public List<string> GetExamineeKeyPropertyNameList()
        {
            // The CLASSID entries are removed only when the Google Classroom download entity
            // exists and its namelist option is switched on.
            if (this.downloadDataEntity_GGLCLSRM != null && this.downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                List<string> nameList = this.resultDataFactory.GetNamelistsKeyPropertyNameList();
                // Walking backwards keeps the indices still to be visited valid after a removal;
                // the loop stops before index 0, so only entries after the first are examined.
                for (int i = nameList.Count - 1; i > 0; i--)
                {
                    if (nameList[i] == "CLASSID")
                    {
                        nameList.Remove(nameList[i]);
                    }
                }
                return nameList;
            }
            else
            {
                // In every other case the key name list from the factory is returned as is.
                return this.resultDataFactory.GetNamelistsKeyPropertyNameList();
            }
        }

        /// <summary>
        /// 設問正誤を返す
        /// </summary>
        public string GetQuestionErrata(DataTable dt)
        {
            DataRow row = dt.Rows[0];
            string columnNmae_Test = row[columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_Test, this.resultDataFactory.GetDataunitEntity());
            // A test without an errata table yields an empty string.
            DataTable IsErratatbl = this.resultDataFactory.GetTestErrataDataTable(testId);
            if (IsErratatbl == null)
            {
                return "";
            }

            // long.Parse and int.Parse throw when the first row holds non-numeric examinee id or
            // question number text.
            long examineeId = long.Parse(row[columnName_ExamineeId].ToString());
            int questionNumber = int.Parse(row[columnName_QuestionNumber].ToString());
            Definition.QuestionSetting.QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList());
            List<string> questionNameList = qEntity.GetQuestionNamelist();
            // Question numbers are 1-based: number 3 selects index 2 of the question name list.
            string questionName = questionNameList[questionNumber - 1];

            //転記データテーブルにQuestionBunnrui01-80の列がなかったら設問なし
            if (!IsErratatbl.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName))
            {
                return "";
            }
            //某地域は転記データテーブルに、受験者管理番号ごとに値が存在しないとき、エラーが発生するので存在チェック
            using (DataView dv = new DataView(IsErratatbl, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(), "",
                DataViewRowState.CurrentRows))
            {
                // Exactly one row must match the examinee id; zero or duplicate rows give an empty
                // string.
                if (dv.Count != 1)
                {
                    return "";
                }
                return dv[0][questionName].ToString(); //見つけた行が存在する受験者管理番号のとき、その受験者管理番号に紐づく設問が正解なら1、不正解なら0、エラーなら10
            }
        }
        /// <summary>
        /// 空白か判断する
        /// </summary>
        public string GetQuestionNomark(DataTable dt)
        {
            DataRow row = dt.Rows[0];
            string columnNmae_Test = row[columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_Test, this.resultDataFactory.GetDataunitEntity());
            long examineeId = long.Parse(row[columnName_ExamineeId].ToString());
            int questionNumber = int.Parse(row[columnName_QuestionNumber].ToString());
            Definition.QuestionSetting.QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList());
            List<string> questionNameList = qEntity.GetQuestionNamelist();
            string questionName = questionNameList[questionNumber - 1];

            // The result is the helper's text: empty when data, question column or a single row is
            // missing, otherwise "True" or "False".
            return getQuestionNomark(testId, examineeId, questionName).ToString();
        }
        private string getQuestionNomark(long testId, long examineeID, string questionName)
        {
            // Blank detection reads the mark value table, not the errata table used by
            // GetQuestionErrata.
            DataTable NomarkValuetbl = this.resultDataFactory.GetTestMarkValueDataTable(testId);
            if (NomarkValuetbl == null)
            {
                return ""; //データなし
            }
            //転記データテーブルにquestion1-80の列がなかったら設問なし
            if (!NomarkValuetbl.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName))
            {
                return ""; //設問なし
            }
            //某地域は転記データテーブルに、受験者管理番号ごとに値が存在しないとき、エラーが発生するので存在チェック

            using (DataView dv = new DataView(NomarkValuetbl, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeID.ToString(), "",
                DataViewRowState.CurrentRows))
            {
                // Zero or several rows for the examinee give an empty string, not "False".
                if (dv.Count != 1)
                {
                    return "";
                }

                Definition.QuestionSetting.QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList());

                // A cell counts as blank when its text is empty; DBNull.ToString() returns an
                // empty string, so null cells also give "True".
                return (dv[0][questionName].ToString() == "").ToString();
            }

        }

        /// <summary>
        /// Unlike the string version, this reads the table from resultDataFactory_All and reports a
        /// missing table or a non-unique examinee row as blank (true).
        /// </summary>
        private bool getQuestionNomark_SameFolder_SameTestName(long testId, long examineeID, string questionName)
        {
            DataTable NomarkValuetbl = this.resultDataFactory_All.GetTestMarkValueDataTable(testId);
            if (NomarkValuetbl == null)
            {
                return true; //データなし
            }

            using (DataView dv = new DataView(NomarkValuetbl, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeID.ToString(), "",
                DataViewRowState.CurrentRows))
            {
                if (dv.Count != 1)
                {
                    return true;
                }

                Definition.QuestionSetting.QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList());

                // Empty text or DBNull in the question cell yields true.
                return (dv[0][questionName].ToString() == "");
            }

        }
        /// <summary>
        /// マークシートによる設問解答結果を返す
        /// </summary>
        public string GetQuestionAnswer(DataTable dt)
        {
            DataRow row = dt.Rows[0];
            string columnNmae_Test = row[columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_Test, this.resultDataFactory.GetDataunitEntity());
            long examineeId = long.Parse(row[columnName_ExamineeId].ToString());
            // Absent examinees return an empty string before the mark table is read.
            if (!getExamineeAttendance(testId, examineeId))
            {
                return "";
            }

            DataTable MarkValueTable = this.resultDataFactory.GetTestMarkValueDataTable(testId);
            if (MarkValueTable == null)
            {
                return "";
            }
            // The question number is parsed before filtering, and the name is resolved only once a
            // single row has been found.
            int questionNumber = int.Parse(row[columnName_QuestionNumber].ToString());
            using (DataView dv = new DataView(MarkValueTable, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(), "",
                DataViewRowState.CurrentRows))
            {
                if (dv.Count != 1)
                {
                    return "";
                }

                Definition.QuestionSetting.QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList());
                List<string> questionNameList = qEntity.GetQuestionNamelist();
                string questionName = questionNameList[questionNumber - 1];

                // The raw mark cell text is returned; a DBNull cell becomes an empty string.
                return dv[0][questionName].ToString();
            }
        }
        /// <summary>
        /// マークシートjpgファイルパスを返す
        /// </summary>
        public string GetExamineeJpgfilepath(DataTable dt)
        {
            DataRow row = dt.Rows[0];
            string columnNmae_Test = row[columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_Test, this.resultDataFactory.GetDataunitEntity());
            long examineeId = long.Parse(row[columnName_ExamineeId].ToString());
            if (!getExamineeAttendance(testId, examineeId))
            {
                return "";
            }

            DataTable MarkValueTable = this.resultDataFactory.GetTestMarkValueDataTable(testId);
            if (MarkValueTable == null)
            {
                return "";
            }

            using (DataView dv = new DataView(MarkValueTable, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(), "",
                DataViewRowState.CurrentRows))
            {
                if (dv.Count != 1)
                {
                    return "";
                }
                // The examinee's sheetOrderNumber from the mark table and the pageNumber from the
                // item row select the image rows of the scanned data entity; both must parse as
                // integers.
                int sheetRownumber = int.Parse(dv[0]["sheetOrderNumber"].ToString());
                int pagenumber = int.Parse(row["pageNumber"].ToString());

                ScannedDataEntity sEntity = this.resultDataFactory.GetScannedDataEntity(testId);
                DataRow[] drs = sEntity.GetImageFileRows(sheetRownumber, pagenumber);
                // Exactly one matching image row is required; none or several give an empty
                // string.
                if (drs.Length != 1)
                {
                    return "";
                }
                string fileName = drs[0]["fileName"].ToString();
                if (fileName.Length == 0)
                {
                    return "";
                }

                // An empty test directory path stops the lookup with an empty string.
                string testRootDirectoryPath = this.resultDataFactory.GetTestDirectoryPath(testId);
                if (testRootDirectoryPath.Length == 0)
                {
                    return "";
                }
                SheetSaveDirectoryPathCreatorForScoring sheetSaveDirectoryPathCreatorForScoring = new SheetSaveDirectoryPathCreatorForScoring();
                // The image directory is derived from the test root directory with the
                // image-conversion-error read type and the image file type; the file name is then
                // joined onto it.
                string directoryPath = sheetSaveDirectoryPathCreatorForScoring.CreateSaveImageFileDirectoryPath(null, testRootDirectoryPath, null, ReadErrorType.ImageConversionError, SheetSaveDirectoryPathCreator.FileType.Image);
                if (directoryPath.Length == 0)
                {
                    return "";
                }
                return System.IO.Path.Combine(directoryPath, fileName);
            }
        }
        /// <summary>
        /// 設問解答結果を返す
        /// </summary>
        public string GetQuestionAnswerByQuestionName(DataTable dt)
        {
            DataRow row = dt.Rows[0];
            string columnNmae_Test = row[columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_Test, this.resultDataFactory.GetDataunitEntity());
            long examineeId = long.Parse(row[columnName_ExamineeId].ToString());
            if (!getExamineeAttendance(testId, examineeId))
            {
                return "";
            }

            DataTable MarkValueTable = this.resultDataFactory.GetTestMarkValueDataTable(testId);
            if (MarkValueTable == null)
            {
                return "";
            }
            // Here the question is addressed by its name from the QuestionName column of the item
            // row instead of by number.
            string questionName = row["QuestionName"].ToString();
            using (DataView dv = new DataView(MarkValueTable, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(), "",
                DataViewRowState.CurrentRows))
            {
                if (dv.Count != 1)
                {
                    return "";
                }

                // The column check comes after the row lookup, so a missing examinee row and a
                // missing question both give an empty string.
                if (!MarkValueTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName))
                {
                    return ""; //設問なし                    
                }

                return dv[0][questionName].ToString();
            }
        }

        /// <summary>
        /// 設問名を返す
        /// </summary>
        public string GetQuestionName(DataTable dt)
        {
            DataRow row = dt.Rows[0];
            string columnNmae_Test = row[columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_Test, this.resultDataFactory.GetDataunitEntity());
            int questionNumber = int.Parse(row[columnName_QuestionNumber].ToString());
            Definition.QuestionSetting.QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList());
            // Each guard returns an empty string: missing settings entity, missing display table,
            // or a question number larger than its row count.
            if (qEntity == null)
            {
                return "";
            }
            if (qEntity.DisplayQuestionSettingDt == null)
            {
                return "";
            }
            if (qEntity.DisplayQuestionSettingDt.Rows.Count < questionNumber)
            {
                return "";
            }
            // Example: with 5 display rows, number 5 reads row index 4 and number 6 was already
            // turned away above.
            return qEntity.DisplayQuestionSettingDt.Rows[questionNumber - 1][Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
        }

        /// <summary>
        /// 受験者数を取得する(同じフォルダ,同じテスト名のデータが対象)
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>受験者数</returns>
        public int GetExamineeCount_Test_SameFolder_SameTestName(DataTable dt)
        {
            string columnNmae_ConditionTest = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_ConditionTest, this.resultDataFactory.GetDataunitEntity());
            // Only the test name from the first row is used for the count.
            return this.getExamineeCount_Test_SameFolder_SameTestName(testId);
        }

        private int getExamineeCount_Test_SameFolder_SameTestName(long testID)
        {
            // Attending rows are summed over every test id grouped with testID by folder and name.
            List<long> testIdList_SameFolder_SameName = this.GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(testID);
            int examineeCount = 0;
            foreach (long id in testIdList_SameFolder_SameName)
            {
                DataTable scoretbl = this.GetResultDataFactory_All().GetTestScoreDataTable(id);
                if (scoretbl == null)
                {
                    continue;
                }

                // The filter keeps rows whose exists-examinee flag equals the text of
                // bool.TrueString; example: 30 and 28 such rows in two sibling tests give 58.
                using (DataView dv = new DataView(scoretbl, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + bool.TrueString + "'", "",
                    DataViewRowState.CurrentRows))
                {
                    examineeCount += dv.Count;
                }
            }
            return examineeCount;
        }

        /// <summary>
        /// テストの平均得点を取得する(同じフォルダ,同じテスト名のデータが対象)
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>平均得点</returns>
        public decimal GetAverage_Test_SameFolder_SameTestName(DataTable dt)
        {
            // Each row of dt produces its own average, and these averages are added together; rows
            // averaging 70 and 60 return 130.
            decimal aveValue = 0;

            foreach (DataRow row in dt.Rows)
            {
                string columnNmae_ConditionTest = row[columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_ConditionTest, this.resultDataFactory.GetDataunitEntity());

                List<long> testIdList_SameFolder_SameName = this.GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(testId);

                // sumScore covers the attending rows of all sibling tests, and the count from the
                // helper applies the same filter, so the average is a combined one.
                decimal sumScore = 0;
                foreach (long id in testIdList_SameFolder_SameName)
                {
                    DataTable scoretbl = this.GetResultDataFactory_All().GetTestScoreDataTable(id);
                    if (scoretbl == null)
                    {
                        continue;
                    }

                    using (DataView dv = new DataView(scoretbl, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + bool.TrueString + "'", "",
                        DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView dr in dv)
                        {
                            // Scores are read as text and parsed with decimal.Parse, which throws
                            // on text that is not a number.
                            sumScore += decimal.Parse(dr[TestScoreDtCreator.GetColumnNameScore()].ToString());
                        }
                    }
                }

                int examineeCount = getExamineeCount_Test_SameFolder_SameTestName(testId);

                decimal ave = 0;
                // A sum of 0 or below, or a count of 0, leaves the row's average at 0; example:
                // sums 600 over 10 and 560 over 8 give 1160 / 18 ≈ 64.44.
                if (sumScore > 0 && examineeCount > 0)
                {
                    ave = sumScore / examineeCount;
                }

                aveValue += ave;
            }
            return aveValue;
        }

        /// <summary>
        /// 分類得点の平均を取得する(同じフォルダ,同じテスト名のデータが対象)
        /// </summary>        
        /// <returns>平均得点</returns>
        public decimal GetAverage_Category_SameFolder_SameTestName(DataTable dt)
        {
            // All rows and all sibling tests feed one total and one count, and a single division
            // happens at the end.
            decimal sumAllValue = 0;
            int examineeCount = 0;
            foreach (DataRow row in dt.Rows)
            {
                string columnNmae_ConditionTest = row[columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_ConditionTest, this.resultDataFactory.GetDataunitEntity());

                Definition.QuestionSetting.QuestionSettingEntity qEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList());
                if (qEntity == null)
                {
                    // A test without question settings is skipped entirely, so its examinees are
                    // not counted either.
                    continue;
                }
                // Get the categoryName            
                string categoryName = row[columnName_TestCategoryName].ToString();
                // The category name is mapped against the question settings; an empty result skips
                // this row.
                categoryName = ArgumentConverter.ConvertQuestionCategory(categoryName, QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(categoryName))
                {
                    continue;
                }

                // Get the propertyName            
                string propertyName = row[columnName_TestCategoryItemName].ToString();
                // The category item name is mapped with the test id; an unresolved item skips the
                // row.
                propertyName = ArgumentConverter.ConvertQuestionCategoryItem(testId, propertyName, QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList()));
                if (string.IsNullOrEmpty(propertyName))
                {
                    continue;
                }

                List<long> testIdList_SameFolder_SameName = this.GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(testId);
                foreach (long id in testIdList_SameFolder_SameName)
                {
                    // A sibling test whose category score table or item column is missing adds
                    // nothing to the sum, yet its attending examinees are still counted after the
                    // loop.
                    DataTable dt2 = this.GetResultDataFactory_All().GetCategoryScoreDt(id, categoryName);
                    if (dt2 == null)
                    {
                        continue;
                    }
                    if (!dt2.Columns.Contains(propertyName))
                    {
                        continue;
                    }
                    using (DataView dv = new DataView(dt2, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + bool.TrueString + "'", null, DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView dr in dv)
                        {
                            // Each attending row's item value is parsed as decimal and added to
                            // the overall sum.
                            sumAllValue += decimal.Parse(dr[propertyName].ToString());
                        }
                    }
                }
                // The count comes from the score tables, not from the category tables that were
                // summed.
                examineeCount += getExamineeCount_Test_SameFolder_SameTestName(testId);
            }
            decimal aveAllValue = 0;
            // Example: 420 over 12 examinees plus 300 over 8 gives 720 / 20 = 36; a total of 0 or
            // below gives 0.
            if (sumAllValue > 0 && examineeCount > 0)
            {
                aveAllValue = sumAllValue / examineeCount;
            }
            return aveAllValue;
        }
        /// <summary>
        /// 最大得点を取得する(同じフォルダ,同じテスト名のデータが対象)
        /// </summary>
        /// <param name="dt">項目データテーブル</param>
        /// <returns>最大得点</returns>
        public decimal GetMaximumScore_Test_SameFolder_SameTestName(DataTable dt)
        {
            // decimal.MinValue is the starting point, so the first parsed maximum always replaces
            // it.
            decimal ansValue = decimal.MinValue;

            string columnNmae_ConditionTest = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, columnNmae_ConditionTest, this.resultDataFactory.GetDataunitEntity());

            List<long> testIdList_SameFolder_SameName = this.GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(testId);
            foreach (long id in testIdList_SameFolder_SameName)
            {
                DataTable scoreTbl = this.GetResultDataFactory_All().GetTestScoreDataTable(id);
                if (scoreTbl == null)
                {
                    continue;
                }

                // Compute applies Max to the score column over rows whose exists-examinee flag
                // equals the text of bool.TrueString; DBNull is returned when no row passes.
                object val = scoreTbl.Compute("Max([" + TestScoreDtCreator.GetColumnNameScore() + "])", "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + bool.TrueString + "'");
                if (val is DBNull)
                {
                    // A test without attending rows counts as a maximum of 0 rather than being
                    // skipped.
                    val = 0;
                }
                if (ansValue < decimal.Parse(val.ToString()))
                {
                    ansValue = decimal.Parse(val.ToString());
                }
            }
            // Negative results, including the untouched sentinel when no sibling test exists,
            // become 0; example: per-test maxima 88 and 92 give 92.
            if (ansValue < 0)
            {
                ansValue = 0;
            }
            return ansValue;
        }
        #endregion
    }
}
