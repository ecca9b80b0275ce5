using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Definition.QuestionSetting;
using QuestionSettingBL;
using Definition;

namespace ReportCreatorBL
{
    public partial class ReportItemCreator : IDisposable
    {
        /// <summary>
        /// 受験者最小/全てのテスト/総合
        /// </summary>       
        public string GetExamineeMin_Tests_Sougou(DataTable dt)
        {

            // returnNumOnly turns the exam type cell of row 0 into the index into the cached list;
            // it is read before the loop below overwrites that same cell.
            int examTypeIndex = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            // The cache holds one entry per exam type, so once it is built every later call, for
            // any exam type, is answered from it; nothing in this method clears it.
            if (ExamineeMin_Tests_Sougou != null)
            {
                return ExamineeMin_Tests_Sougou[examTypeIndex];
            }

            // Nothing below this point runs on a cached call, so changes to the computation only
            // take effect while the field is still null.
            ExamineeMin_Tests_Sougou = new List<string>();
            // getExamCount re-runs the output pattern query on each loop test. List position k
            // receives the value for exam type number k+1, and the returned entry is the one at
            // the index read above.
            for (int examTypeCounter = 0; examTypeCounter < this.getExamCount(); examTypeCounter++)
            {
                // The exam type number is written into the caller's own row so that
                // GetExamineeIdList_Attending_Exam and GetExamineeScore_Kyouka_Sougou see it; the
                // row keeps the last number after the loop ends.
                dt.Rows[0][GetColumnName_examTypeName()] = examTypeCounter + 1;


                long[] examinees = GetExamineeIdList_Attending_Exam(dt);
                // A null or empty attendee list stores "-" for this exam type, which keeps list
                // positions aligned with exam type numbers.
                if (examinees == null || examinees.Length == 0)
                {
                    ExamineeMin_Tests_Sougou.Add("-");
                    continue;
                }
                // Starting at decimal.MaxValue lets the first parsed score replace it; if every
                // examinee yields "-", this starting value is what gets stored.
                decimal min = decimal.MaxValue;

                // Removing and re-adding the examinee ID column leaves it present and empty in row
                // 0 before the loop fills it; Remove followed by Add also moves it to the last
                // position.
                if (dt.Columns.Contains(columnName_ExamineeId))
                {
                    dt.Columns.Remove(columnName_ExamineeId);
                    dt.Columns.Add(columnName_ExamineeId);
                }
                else
                {
                    dt.Columns.Add(columnName_ExamineeId);
                }
                for (int exameeCounter = 0; exameeCounter < examinees.Length; exameeCounter++)
                {
                    // Each attendee's ID is written into row 0 so that the score method evaluates
                    // that examinee for the current exam type.
                    dt.Rows[0][columnName_ExamineeId] = examinees[exameeCounter];
                    var score = this.GetExamineeScore_Kyouka_Sougou(dt);
                    // Examinees with no score ("-") are skipped; any other string must parse as a
                    // decimal, or decimal.Parse throws.
                    if (score == "-")
                    {
                        continue;
                    }

                    var decScore = decimal.Parse(score);

                    // Example: scores 72, 55 and 90 leave min at 55, which is stored as "55".
                    if (decScore < min)
                    {
                        min = decScore;
                    }

                }

                ExamineeMin_Tests_Sougou.Add(min.ToString());
            }
            return ExamineeMin_Tests_Sougou[examTypeIndex];
        }

        /// <summary>
        /// 標準偏差/全てのテスト/総合
        /// </summary>
        public string Get_TestsDev_Sougou(DataTable dt)
        {

            // This uses the same index and cache scheme as GetExamineeMin_Tests_Sougou, with its
            // own list field.
            int examTypeIndex = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            if (TestsDev_Sougou != null)
            {
                return TestsDev_Sougou[examTypeIndex];
            }

            // The list is filled in exam type order, one entry per type, so position k again
            // matches exam type number k+1.
            TestsDev_Sougou = new List<string>();
            for (int examTypeCounter = 0; examTypeCounter < this.getExamCount(); examTypeCounter++)
            {
                dt.Rows[0][GetColumnName_examTypeName()] = examTypeCounter + 1;
                // The average for the exam type comes from GetExamineeAve_Tests_Sougou, which
                // reads the row as it was just rewritten; "-" means that type has no data.
                string aveStr = this.GetExamineeAve_Tests_Sougou(dt);
                if (aveStr == "-")
                {
                    TestsDev_Sougou.Add("-");
                    continue;
                }
                // A non-"-" average string must parse as a decimal, or decimal.Parse throws.
                var ave = decimal.Parse(aveStr);

                // The copy is taken before dt's examinee ID column is reset. Scores are then read
                // through the copy, while dt is only used to fetch the attendee list.
                var dtClone = dt.Copy();
                if (dt.Columns.Contains(columnName_ExamineeId))
                {
                    dt.Columns.Remove(columnName_ExamineeId);
                    dt.Columns.Add(columnName_ExamineeId);
                }
                else
                {
                    dt.Columns.Add(columnName_ExamineeId);
                }

                decimal totalPowerDistance = default(decimal);
                // Only a null list gives "-" here; an empty array falls through, counts no one,
                // and becomes "-" after the loop.
                var examinees = this.GetExamineeIdList_Attending_Exam(dt);
                if (examinees == null)
                {
                    TestsDev_Sougou.Add("-");
                    continue;
                }
                // This counts only examinees whose score parsed above zero, and it is the divisor
                // of the variance.
                int examinesCountKccm0 = 0;

                // The copy gets the same remove-and-add treatment so that its row 0 can carry one
                // examinee ID at a time.
                if (dtClone.Columns.Contains(columnName_ExamineeId))
                {
                    dtClone.Columns.Remove(columnName_ExamineeId);
                    dtClone.Columns.Add(columnName_ExamineeId);
                }
                else
                {
                    dtClone.Columns.Add(columnName_ExamineeId);
                }

                foreach (long examinee in examinees)
                {
                    dtClone.Rows[0][columnName_ExamineeId] = examinee;

                    // Each score is read through the copy for the examinee just written into it;
                    // "-" scores are skipped.
                    var score = GetExamineeScore_Kyouka_Sougou(dtClone);
                    if (score == "-")
                    {
                        continue;
                    }
                    var decScore = decimal.Parse(score);
                    // Scores of zero or below are left out of both the squared sum and the count.
                    // Example: an average of 70 and scores 60, 80 and 0 give (10² + 10²) / 2 =
                    // 100, so the deviation is 10.
                    if (decScore > 0)
                    {
                        var distance = ave - decScore;
                        distance *= distance;
                        totalPowerDistance += distance;
                        examinesCountKccm0++;
                    }
                }

                //標準偏差                        
                var sd = Math.Sqrt((double)totalPowerDistance / examinesCountKccm0);

                // The division above is done in double, so a zero count yields NaN rather than
                // throwing; in that case the value is dropped and "-" is stored. The divisor is n,
                // not n − 1.
                if (examinesCountKccm0 == 0)
                {
                    TestsDev_Sougou.Add("-");
                    continue;
                }
                else
                    TestsDev_Sougou.Add(sd.ToString());

            }


            return TestsDev_Sougou[examTypeIndex];
        }

        /// <summary>
        /// 受験者総数/全てのテスト
        /// </summary>       
        public string GetExamineeIdList_Attending_Exam_Count(DataTable dt)
        {

            // This counts the attendee IDs for the exam described by dt and skips entries equal to
            // 0. A null list gives "-". Example: IDs {12, 0, 34} give "2".
            var examinees = GetExamineeIdList_Attending_Exam(dt);

            if (examinees == null)
            {
                return "-";
            }

            int cout = 0;
            for (int examineeCounter = 0; examineeCounter < examinees.Length; examineeCounter++)
            {
                if (examinees[examineeCounter] == 0)
                {
                    continue;
                }
                cout++;
            }
            return cout.ToString();

        }

        

        /// <summary>
        /// テスト種を取得する
        /// </summary>
        public List<long> getExamList()
        {
            // This selects the output pattern rows belonging to the parent data unit, using a
            // string filter on unitID.
            DataRow[] _selectedUnitOutputPatternDataRows = examTypeds.Tables["tableName_outPutPattern"].Select("unitID = '" + parentDataunitId.ToString() + "'");

            var list = new List<long>();
            for (int i = 0; i < _selectedUnitOutputPatternDataRows.Length; i++)
            {
                // Rows with an empty テストID are the ones that name an exam type. Their 受験型ID values
                // are collected once each, in first-seen order, and a non-numeric value makes
                // long.Parse throw. Example: such rows with 3, 1, 3 give [3, 1].
                if (_selectedUnitOutputPatternDataRows[i]["テストID"].ToString() == "" && !list.Contains(long.Parse(_selectedUnitOutputPatternDataRows[i]["受験型ID"].ToString())))
                {
                    list.Add(long.Parse(_selectedUnitOutputPatternDataRows[i]["受験型ID"].ToString()));
                }
            }
            return list;
        }

        /// <summary>
        /// テスト種の数を取得する
        /// </summary>
        public int getExamCount()
        {
            // Each call runs the full query in getExamList, so a caller that uses it in a loop
            // condition pays that cost on every iteration.
            return getExamList().Count;
        }

        /// <summary>
        /// 分野配点
        /// </summary>
        public string bunyaHaiten(DataTable dt)
        {
            // The "bunya" column of row 0 holds the field name that is matched against the
            // category's item names below.
            string bunyaName = dt.Rows[0]["bunya"].ToString();

            // Only this unit's output pattern rows are scanned, and only those that carry a テストID.
            var dataRows = this.examTypeds.Tables["tableName_outPutPattern"].Select("unitID = '" + this.parentDataunitId.ToString() + "'");

            long kokugoId = -1;
            for (int i = 0; i < dataRows.Length; i++)
            {
                // This finds the test whose 科目 option in OptionDt is "国語"; if several match, the
                // last one wins. Every such test needs at least one 科目 option row, or rows[0]
                // throws.
                if (dataRows[i]["テストID"].ToString() != "")
                {
                    var examId = long.Parse(dataRows[i]["テストID"].ToString());

                    var rows = this.resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID =" + examId.ToString() + " AND DATAUNITOPTIONNAME = '科目'");
                    var kamokuString = rows[0]["DATAUNITOPTIONTYPE"].ToString();
                    if ("国語" == kamokuString)
                    {
                        kokugoId = examId;
                    }
                }
            }

            // If no test has that subject, the result is "-".
            if (kokugoId == -1)
            {
                return "-";
            }

            // An empty result from getKamokuBunya means the test has no field key, and the method
            // returns "-".
            string kamokuBunya = getKamokuBunya(kokugoId);
            if (kamokuBunya == "")
            {
                return "-";
            }

            var questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList());

            // The question setting entity is fetched again inline with the same arguments as the
            // line above. If the category cannot be resolved, the method returns an empty string,
            // not "-".
            var bunyaCategoryName = ArgumentConverter.ConvertQuestionCategory(kamokuBunya, QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(bunyaCategoryName))
            {
                return "";
            }



            var bunyaNames = new CategoryItemOrderEntity(questionSettingEntity, bunyaCategoryName);
            // Item keys are built as kamokuBunya + "_" + index, for index 1 through
            // CategoryItemCount, and each is converted to a display name. The first name equal to
            // the requested field decides the result. Example: key "X" with three items tries
            // "X_1", "X_2" and "X_3".
            for (int bunyaIndex = 1; bunyaIndex <= bunyaNames.CategoryItemCount; bunyaIndex++)
            {
                string targetKamoku = ArgumentConverter.ConvertQuestionCategoryItem(kokugoId, kamokuBunya + "_" + bunyaIndex.ToString(), questionSettingEntity);
                if (bunyaName == targetKamoku)
                {
                    // The allocation is read from the question setting by category name and item
                    // name, and returned as text.
                    return questionSettingEntity.GetCategoryItemPointAllocation(bunyaCategoryName, targetKamoku).ToString();
                }
            }

            // This is reached when no item name matches the requested field.
            return "-";
        }

        //**********************************************************************

        /// <summary>/
        /// 分野平均
        /// </summary>
        public string bunyaAve(DataTable dt)
        {
            // The test, category and item are resolved exactly as in bunyaHaiten before any score
            // is read.
            string bunyaName = dt.Rows[0]["bunya"].ToString();

            var dataRows = this.examTypeds.Tables["tableName_outPutPattern"].Select("unitID = '" + this.parentDataunitId.ToString() + "'");



            long kokugoId = -1;
            for (int i = 0; i < dataRows.Length; i++)
            {
                if (dataRows[i]["テストID"].ToString() != "")
                {
                    var examId = long.Parse(dataRows[i]["テストID"].ToString());

                    var rows = this.resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID =" + examId.ToString() + " AND DATAUNITOPTIONNAME = '科目'");
                    var kamokuString = rows[0]["DATAUNITOPTIONTYPE"].ToString();
                    if ("国語" == kamokuString)
                    {
                        kokugoId = examId;
                    }
                }
            }

            if (kokugoId == -1)
            {
                return "-";
            }

            string kamokuBunya = getKamokuBunya(kokugoId);
            if (kamokuBunya == "")
            {
                return "-";
            }

            var questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList());

            var bunyaCategoryName = ArgumentConverter.ConvertQuestionCategory(kamokuBunya, QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(bunyaCategoryName))
            {
                return "";
            }

            var bunyaNames = new CategoryItemOrderEntity(questionSettingEntity, bunyaCategoryName);
            for (int bunyaIndex = 1; bunyaIndex <= bunyaNames.CategoryItemCount; bunyaIndex++)
            {
                string targetKamoku = ArgumentConverter.ConvertQuestionCategoryItem(kokugoId, kamokuBunya + "_" + bunyaIndex.ToString(), questionSettingEntity);
                if (bunyaName == targetKamoku)
                {
                    // These are the test IDs in the same folder with the same name as the "国語"
                    // test. Both lists below are built from their category score tables with the
                    // same attendance filter.
                    var resultDataFactoryList = this.GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(kokugoId);

                    var ave_Targets = this.bunyaAttList(resultDataFactoryList, bunyaCategoryName, targetKamoku);
                    // ave_Targets repeats a test ID once for each attending row, and list holds
                    // that row's NAMELISTID. Both therefore count the attending rows across all
                    // the tests.
                    var list = this.bunyaAttIDList(resultDataFactoryList, bunyaCategoryName, targetKamoku);
                    // With no attendees, continue moves on to the next item index; unless a later
                    // item matches, the method ends with "-".
                    if (ave_Targets.Count == 0)
                    {
                        continue;
                    }

                    decimal totalPoint;
                    totalPoint = 0;

                    // Tests whose score table is missing, or lacks the item column, are skipped.
                    foreach (long id in ave_Targets)
                    {
                        DataTable testIdDt = this.GetResultDataFactory_All().GetCategoryScoreDt(id, bunyaCategoryName);
                        if (testIdDt == null)
                        {
                            continue;
                        }

                        if (!testIdDt.Columns.Contains(targetKamoku))
                        {
                            continue;
                        }

                        // Only rows whose exists-examinee column equals "True" (true.ToString())
                        // are summed. A score value that is not a decimal makes decimal.Parse
                        // throw.
                        using (DataView dv = new DataView(testIdDt, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true.ToString() + "'", null, DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView drv in dv)
                            {
                                totalPoint += decimal.Parse(drv[targetKamoku].ToString());
                            }
                        }
                        // The return sits inside the loop, so the sum covers the first usable
                        // table, and it is divided by list.Count. Example: scores 6 and 8 with a
                        // list.Count of 2 give "7".
                        decimal ave = default(decimal);
                        ave = totalPoint / list.Count;
                        return ave.ToString();
                    }
                }
            }
            return "-";
        }

        //**********************************************************************

        /// <summary>
        /// 分野最大
        /// </summary>
        public string bunyaMax(DataTable dt)
        {
            // The test, category and item are resolved exactly as in bunyaHaiten.
            string bunyaName = dt.Rows[0]["bunya"].ToString();

            var dataRows = this.examTypeds.Tables["tableName_outPutPattern"].Select("unitID = '" + this.parentDataunitId.ToString() + "'");

            long kokugoId = -1;
            for (int i = 0; i < dataRows.Length; i++)
            {
                if (dataRows[i]["テストID"].ToString() != "")
                {
                    var examId = long.Parse(dataRows[i]["テストID"].ToString());

                    var rows = this.resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID =" + examId.ToString() + " AND DATAUNITOPTIONNAME = '科目'");
                    var kamokuString = rows[0]["DATAUNITOPTIONTYPE"].ToString();
                    if ("国語" == kamokuString)
                    {
                        kokugoId = examId;
                    }
                }
            }

            if (kokugoId == -1)
            {
                return "-";
            }

            string kamokuBunya = getKamokuBunya(kokugoId);
            if (kamokuBunya == "")
            {
                return "-";
            }

            var questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList());

            var bunyaCategoryName = ArgumentConverter.ConvertQuestionCategory(kamokuBunya, QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(bunyaCategoryName))
            {
                return "";
            }



            var bunyaNames = new CategoryItemOrderEntity(questionSettingEntity, bunyaCategoryName);
            for (int bunyaIndex = 1; bunyaIndex <= bunyaNames.CategoryItemCount; bunyaIndex++)
            {
                string targetKamoku = ArgumentConverter.ConvertQuestionCategoryItem(kokugoId, kamokuBunya + "_" + bunyaIndex.ToString(), questionSettingEntity);
                if (bunyaName == targetKamoku)
                {

                    decimal max;
                    // max starts at 0, so the returned value is never below 0.
                    max = 0;


                    var resultDataFactoryList = this.GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(kokugoId);
                    var ave_Targets = this.bunyaAttList(resultDataFactoryList, bunyaCategoryName, targetKamoku);

                    // With no attending rows the result is "-".
                    if (ave_Targets.Count == 0)
                    {
                        return "-";
                    }

                    foreach (long id in ave_Targets)
                    {
                        DataTable testIdDt = this.GetResultDataFactory_All().GetCategoryScoreDt(id, bunyaCategoryName);
                        if (testIdDt == null)
                        {
                            continue;
                        }

                        if (!testIdDt.Columns.Contains(targetKamoku))
                        {
                            continue;
                        }

                        // This scans the "True" exists-examinee rows of the first usable table and
                        // returns their largest item score; later test IDs are not read. Example:
                        // scores 4, 9 and 7 give "9".
                        using (DataView dv = new DataView(testIdDt, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true.ToString() + "'", null, DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView drv in dv)
                                if (max < decimal.Parse(drv[targetKamoku].ToString()))
                                {

                                    max = decimal.Parse(drv[targetKamoku].ToString());
                                }
                        }

                        return max.ToString();

                    }
                }
            }
            // This is reached when no item name matches, or when every table was skipped.
            return "-";
        }

        //**********************************************************************

        /// <summary>
        /// 分野最低/
        /// </summary>
        public string bunyaMin(DataTable dt)
        {
            // The test, category and item are resolved exactly as in bunyaHaiten.
            string bunyaName = dt.Rows[0]["bunya"].ToString();

            var dataRows = this.examTypeds.Tables["tableName_outPutPattern"].Select("unitID = '" + this.parentDataunitId.ToString() + "'");

            long kokugoId = -1;
            for (int i = 0; i < dataRows.Length; i++)
            {
                if (dataRows[i]["テストID"].ToString() != "")
                {
                    var examId = long.Parse(dataRows[i]["テストID"].ToString());

                    var rows = this.resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID =" + examId.ToString() + " AND DATAUNITOPTIONNAME = '科目'");
                    var kamokuString = rows[0]["DATAUNITOPTIONTYPE"].ToString();
                    if ("国語" == kamokuString)
                    {
                        kokugoId = examId;
                    }
                }
            }

            if (kokugoId == -1)
            {
                return "-";
            }

            string kamokuBunya = getKamokuBunya(kokugoId);
            if (kamokuBunya == "")
            {
                return "-";
            }

            var questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList());

            var bunyaCategoryName = ArgumentConverter.ConvertQuestionCategory(kamokuBunya, QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(bunyaCategoryName))
            {
                return "";
            }

            var bunyaNames = new CategoryItemOrderEntity(questionSettingEntity, bunyaCategoryName);
            for (int bunyaIndex = 1; bunyaIndex <= bunyaNames.CategoryItemCount; bunyaIndex++)
            {
                string targetKamoku = ArgumentConverter.ConvertQuestionCategoryItem(kokugoId, kamokuBunya + "_" + bunyaIndex.ToString(), questionSettingEntity);
                if (bunyaName == targetKamoku)
                {

                    decimal min;
                    // Starting at decimal.MaxValue lets the first score replace it; if the
                    // filtered view has no rows, this starting value is what gets returned.
                    min = decimal.MaxValue;


                    var resultDataFactoryList = this.GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(kokugoId);
                    var ave_Targets = this.bunyaAttList(resultDataFactoryList, bunyaCategoryName, targetKamoku);
                    if (ave_Targets.Count == 0)
                    {
                        return "-";
                    }

                    foreach (long id in ave_Targets)
                    {
                        DataTable testIdDt = this.GetResultDataFactory_All().GetCategoryScoreDt(id, bunyaCategoryName);
                        if (testIdDt == null)
                        {
                            continue;
                        }

                        if (!testIdDt.Columns.Contains(targetKamoku))
                        {
                            continue;
                        }

                        using (DataView dv = new DataView(testIdDt, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true.ToString() + "'", null, DataViewRowState.CurrentRows))
                        {
                            // As in bunyaMax, only the first usable table is read. Example: scores
                            // 4, 9 and 7 give "4".
                            foreach (DataRowView drv in dv)
                                if (min > decimal.Parse(drv[targetKamoku].ToString()))
                                {

                                    min = decimal.Parse(drv[targetKamoku].ToString());
                                }
                        }
                        return min.ToString();
                    }
                }
            }
            return "-";
        }

        //**********************************************************************

        /// <summary>
        /// 分野標準偏差//
        /// </summary>
        public string bunyaDev(DataTable dt)
        {
            // The test, category and item are resolved exactly as in bunyaHaiten.
            string bunyaName = dt.Rows[0]["bunya"].ToString();

            var dataRows = this.examTypeds.Tables["tableName_outPutPattern"].Select("unitID = '" + this.parentDataunitId.ToString() + "'");

            long kokugoId = -1;
            for (int i = 0; i < dataRows.Length; i++)
            {
                if (dataRows[i]["テストID"].ToString() != "")
                {
                    var examId = long.Parse(dataRows[i]["テストID"].ToString());

                    var rows = this.resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID =" + examId.ToString() + " AND DATAUNITOPTIONNAME = '科目'");
                    var kamokuString = rows[0]["DATAUNITOPTIONTYPE"].ToString();
                    if ("国語" == kamokuString)
                    {
                        kokugoId = examId;
                    }
                }
            }

            if (kokugoId == -1)
            {
                return "-";
            }

            string kamokuBunya = getKamokuBunya(kokugoId);
            if (kamokuBunya == "")
            {
                return "-";
            }

            var questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList());

            var bunyaCategoryName = ArgumentConverter.ConvertQuestionCategory(kamokuBunya, QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(bunyaCategoryName))
            {
                return "";
            }



            var bunyaNames = new CategoryItemOrderEntity(questionSettingEntity, bunyaCategoryName);
            for (int bunyaIndex = 1; bunyaIndex <= bunyaNames.CategoryItemCount; bunyaIndex++)
            {
                string targetKamoku = ArgumentConverter.ConvertQuestionCategoryItem(kokugoId, kamokuBunya + "_" + bunyaIndex.ToString(), questionSettingEntity);
                if (bunyaName == targetKamoku)
                {

                    var resultDataFactoryList = this.GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(kokugoId);
                    var ave_Targets = this.bunyaAttList(resultDataFactoryList, bunyaCategoryName, targetKamoku);
                    var list = this.bunyaAttIDList(resultDataFactoryList, bunyaCategoryName, targetKamoku);
                    if (ave_Targets.Count == 0)
                    {
                        return "-";
                    }

                    // This counts the examinees actually found in the "国語" test's table; it, and
                    // not list.Count, is the divisor of the variance.
                    int list_count = 0;

                    decimal totalPoint;
                    totalPoint = 0;

                    foreach (long id in ave_Targets)
                    {
                        DataTable testIdDt = this.GetResultDataFactory_All().GetCategoryScoreDt(id, bunyaCategoryName);
                        if (testIdDt == null)
                        {
                            continue;
                        }

                        if (!testIdDt.Columns.Contains(targetKamoku))
                        {
                            continue;
                        }

                        using (DataView dv = new DataView(testIdDt, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true.ToString() + "'", null, DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView drv in dv)
                            {
                                totalPoint += decimal.Parse(drv[targetKamoku].ToString());
                            }
                        }
                        // The break ends the loop after the first table that passes the checks, so
                        // totalPoint holds that table's sum of attending scores.
                        break;
                    }
                    decimal ave = default(decimal);
                    // list has as many entries as ave_Targets, which is non-empty at this point,
                    // so the division has a non-zero divisor.
                    ave = totalPoint / list.Count;

                    decimal distance;
                    decimal totalPowerDistance = default(decimal);

                    // Deviations are measured against this instance's own category table for the
                    // "国語" test. A missing table or column moves on to the next item index, and
                    // the method ends with "-" unless a later item matches.
                    var dataTable = resultDataFactory.GetCategoryScoreDt(kokugoId, bunyaCategoryName);
                    if (dataTable == null)
                    {
                        continue;
                    }
                    if (!dataTable.Columns.Contains(targetKamoku))
                    {
                        continue;
                    }

                    foreach (long item in list)
                    {
                        decimal point = 0;
                        // Each NAMELISTID must match exactly one row in the displayDt_Id column,
                        // or it is left out of both the sum and the count. A value that fails to
                        // parse leaves point at 0, and that 0 still counts.
                        using (DataView dv = new DataView(dataTable, "[" + Definition.NamelistEntity.GetColumnName_displayDt_Id() + "] = " + item.ToString(), "", DataViewRowState.CurrentRows))
                        {
                            if (dv.Count == 1)
                            {
                                var itemValue = dv[0][targetKamoku].ToString();

                                decimal.TryParse(itemValue, out point);
                            }
                            else
                            {
                                continue;
                            }
                        }

                        // Example: a mean of 70 and scores 60 and 80 give (100 + 100) / 2 = 100,
                        // so "10"; the divisor is the count, not count − 1.
                        distance = ave - point;
                        distance *= distance;
                        totalPowerDistance += distance;
                        list_count++;
                    }

                    // The double division runs before the check and yields NaN when nothing was
                    // counted; that case returns "-" instead.
                    var devision = Math.Sqrt((double)totalPowerDistance / list_count);

                    if (list_count == 0)
                    {
                        return "-";
                    }
                    else
                        return devision.ToString();
                }
            }
            return "-";
        }

        /// <summary>
        /// 分野受験者/単元{bunya}/分野 {Kamoku}
        /// </summary>
        public string bunyaAtt(DataTable dt)
        {
            // The test, category and item are resolved exactly as in bunyaHaiten.
            string bunyaName = dt.Rows[0]["bunya"].ToString();

            var dataRows = this.examTypeds.Tables["tableName_outPutPattern"].Select("unitID = '" + this.parentDataunitId.ToString() + "'");

            long kokugoId = -1;
            for (int i = 0; i < dataRows.Length; i++)
            {
                if (dataRows[i]["テストID"].ToString() != "")
                {
                    var examId = long.Parse(dataRows[i]["テストID"].ToString());

                    var rows = this.resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID =" + examId.ToString() + " AND DATAUNITOPTIONNAME = '科目'");
                    var kamokuString = rows[0]["DATAUNITOPTIONTYPE"].ToString();
                    if ("国語" == kamokuString)
                    {
                        kokugoId = examId;
                    }
                }
            }

            if (kokugoId == -1)
            {
                return "-";
            }

            string kamokuBunya = getKamokuBunya(kokugoId);
            if (kamokuBunya == "")
            {
                return "-";
            }

            var questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList());

            var bunyaCategoryName = ArgumentConverter.ConvertQuestionCategory(kamokuBunya, QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList()));

            if (string.IsNullOrEmpty(bunyaCategoryName))
            {
                return "";
            }



            var bunyaNames = new CategoryItemOrderEntity(questionSettingEntity, bunyaCategoryName);
            for (int bunyaIndex = 1; bunyaIndex <= bunyaNames.CategoryItemCount; bunyaIndex++)
            {
                string targetKamoku = ArgumentConverter.ConvertQuestionCategoryItem(kokugoId, kamokuBunya + "_" + bunyaIndex.ToString(), questionSettingEntity);
                if (bunyaName == targetKamoku)
                {
                    // The count is the number of attending rows across all same-folder, same-name
                    // tests. Duplicates are kept, so an ID attending several of those tests is
                    // counted once per test. A count of zero gives "-".
                    var Ids = this.bunyaAttIDList(GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(kokugoId), bunyaCategoryName, targetKamoku);
                    if (Ids.Count == 0)
                    {
                        return "-";
                    }

                    return Ids.Count.ToString();
                }
            }

            return "-";
        }
        /// <summary>
        /// 分野受験者リスト/単元{bunya}/分野 {Kamoku}
        /// </summary>
        public List<long> bunyaAttList(List<long> List, string categoryName, string bunyaName)
        {
            // The test ID is added once for each row of its category table whose column named
            // bunyaName + "Attendance" equals "True", so the length equals the attendee count.
            // Example: test 5 with two attending rows and test 6 with one give [5, 5, 6].
            var result = new List<long>();
            foreach (long testId in List)
            {
                DataTable testIdDt = this.GetResultDataFactory_All().GetCategoryScoreDt(testId, categoryName);
                if (testIdDt == null)
                {
                    continue;
                }

                // Only the bunyaName column is checked before filtering; the filter itself reads
                // the column with the "Attendance" suffix.
                if (!testIdDt.Columns.Contains(bunyaName))
                {
                    continue;
                }

                using (DataView dv = new DataView(testIdDt, "[" + bunyaName + "Attendance] = '" + true.ToString() + "'", null, DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView drv in dv)
                        result.Add(testId);
                }
            }
            return result;
        }

        /// <summary>
        /// 分野受験者リスト/単元{bunya}/分野 {Kamoku}
        /// </summary>
        public List<long> bunyaAttIDList(List<long> List, string categoryName, string bunyaName)
        {
            // This uses the same skipping and filter as bunyaAttList but adds each attending row's
            // NAMELISTID, giving one entry per attending row. A NAMELISTID that is not a number
            // makes long.Parse throw.
            var result = new List<long>();
            foreach (long testId in List)
            {
                DataTable testIdDt = this.GetResultDataFactory_All().GetCategoryScoreDt(testId, categoryName);
                if (testIdDt == null)
                {
                    continue;
                }

                if (!testIdDt.Columns.Contains(bunyaName))
                {
                    continue;
                }

                using (DataView dv = new DataView(testIdDt, "[" + bunyaName + "Attendance] = '" + true.ToString() + "'", null, DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView drv in dv)
                        result.Add(long.Parse(drv["NAMELISTID"].ToString()));
                }
            }
            return result;
        }

        /// <summary>
        /// 分野得点/個人/単元{bunya}/分野 {Kamoku}
        /// </summary>
        public string bunyaPoint_kojin(DataTable dt)
        {
            // The test, category and item are resolved exactly as in bunyaHaiten.
            string bunyaName = dt.Rows[0]["bunya"].ToString();

            var dataRows = this.examTypeds.Tables["tableName_outPutPattern"].Select("unitID = '" + this.parentDataunitId.ToString() + "'");

            long kokugoId = -1;
            for (int i = 0; i < dataRows.Length; i++)
            {
                if (dataRows[i]["テストID"].ToString() != "")
                {
                    var examId = long.Parse(dataRows[i]["テストID"].ToString());

                    var rows = this.resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID =" + examId.ToString() + " AND DATAUNITOPTIONNAME = '科目'");
                    var kamokuString = rows[0]["DATAUNITOPTIONTYPE"].ToString();
                    if ("国語" == kamokuString)
                    {
                        kokugoId = examId;
                    }
                }
            }

            if (kokugoId == -1)
            {
                return "-";
            }

            string kamokuBunya = getKamokuBunya(kokugoId);
            if (kamokuBunya == "")
            {
                return "-";
            }

            var questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList());

            var bunyaCategoryName = ArgumentConverter.ConvertQuestionCategory(kamokuBunya, QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(bunyaCategoryName))
            {
                return "";
            }



            var bunyaNames = new CategoryItemOrderEntity(questionSettingEntity, bunyaCategoryName);
            for (int bunyaIndex = 1; bunyaIndex <= bunyaNames.CategoryItemCount; bunyaIndex++)
            {
                string targetKamoku = ArgumentConverter.ConvertQuestionCategoryItem(kokugoId, kamokuBunya + "_" + bunyaIndex.ToString(), questionSettingEntity);
                if (bunyaName == targetKamoku)
                {



                    // The examinee ID column of row 0 must hold a number, or long.Parse throws.
                    long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());



                    var Ids = this.bunyaAttIDList(GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(kokugoId), bunyaCategoryName, targetKamoku);
                    if (Ids.Count == 0)
                    {
                        continue;
                    }

                    // An examinee who is not among the attending IDs, or an empty ID list, moves
                    // on to the next item index; unless a later item matches, the method ends with
                    // "-".
                    if (!Ids.Contains(examineeId))
                    {
                        continue;
                    }

                    // The score comes from this instance's category table for the "国語" test, not
                    // from the same-folder tests.
                    var dataTable_Category = resultDataFactory.GetCategoryScoreDt(kokugoId, bunyaCategoryName);

                    if (dataTable_Category == null)
                    {
                        continue;
                    }

                    if (!dataTable_Category.Columns.Contains(targetKamoku))
                    {
                        continue;
                    }

                    decimal point;
                    point = 0;

                    using (DataView dv = new DataView(dataTable_Category, "[" + Definition.NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(), "", DataViewRowState.CurrentRows))
                    {
                        // Exactly one row must match the examinee's ID in the displayDt_Id column.
                        // Otherwise continue leaves the using block, which disposes the view, and
                        // moves on to the next item index.
                        if (dv.Count != 1)
                        {
                            continue;
                        }

                        string itemValue = dv[0][targetKamoku].ToString();

                        // A value that does not parse leaves point at 0, so "0" is returned rather
                        // than "-".
                        decimal.TryParse(itemValue, out point);
                    }


                    return point.ToString();
                }
            }
            return "-";
        }

        //**********************************************************************

        /// <summary>
        /// 分野順位/個人/単元{bunya}/分野 {Kamoku}
        /// </summary>
        public string bunyaRank_kojin(DataTable dt)
        {
            // The test, category and item are resolved exactly as in bunyaHaiten.
            string bunyaName = dt.Rows[0]["bunya"].ToString();

            var dataRows = this.examTypeds.Tables["tableName_outPutPattern"].Select("unitID = '" + this.parentDataunitId.ToString() + "'");

            long kokugoId = -1;
            for (int i = 0; i < dataRows.Length; i++)
            {
                if (dataRows[i]["テストID"].ToString() != "")
                {
                    var examId = long.Parse(dataRows[i]["テストID"].ToString());

                    var rows = this.resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID =" + examId.ToString() + " AND DATAUNITOPTIONNAME = '科目'");
                    var kamokuString = rows[0]["DATAUNITOPTIONTYPE"].ToString();
                    if ("国語" == kamokuString)
                    {
                        kokugoId = examId;
                    }
                }
            }

            if (kokugoId == -1)
            {
                return "-";
            }

            string kamokuBunya = getKamokuBunya(kokugoId);
            if (kamokuBunya == "")
            {
                return "-";
            }

            var questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList());

            var bunyaCategoryName = ArgumentConverter.ConvertQuestionCategory(kamokuBunya, QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoId, this.resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(bunyaCategoryName))
            {
                return "";
            }



            var bunyaNames = new CategoryItemOrderEntity(questionSettingEntity, bunyaCategoryName);
            for (int bunyaIndex = 1; bunyaIndex <= bunyaNames.CategoryItemCount; bunyaIndex++)
            {
                string targetKamoku = ArgumentConverter.ConvertQuestionCategoryItem(kokugoId, kamokuBunya + "_" + bunyaIndex.ToString(), questionSettingEntity);
                if (bunyaName == targetKamoku)
                {
                    var resultDataFactoryList = this.GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(kokugoId);

                    var ave_Targets = this.bunyaAttList(resultDataFactoryList, bunyaCategoryName, targetKamoku);

                    var list = this.bunyaAttIDList(resultDataFactoryList, bunyaCategoryName, targetKamoku);

                    if (ave_Targets.Count == 0)
                    {
                        return "-";
                    }

                    long examineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

                    // The examinee must be among the attending IDs, otherwise the result is "-".
                    if (!list.Contains(examineeId))
                    {
                        return "-";
                    }

                    decimal point;
                    point = 0;

                    // The examinee's own score comes from this instance's category table for the
                    // "国語" test, found by a single-row match on displayDt_Id. If that lookup
                    // fails, the method moves on to the next item index.
                    var dataTable_Category = resultDataFactory.GetCategoryScoreDt(kokugoId, bunyaCategoryName);
                    if (dataTable_Category == null)
                    {
                        continue;
                    }
                    if (!dataTable_Category.Columns.Contains(targetKamoku))
                    {
                        continue;
                    }

                    decimal point_temp;
                    point_temp = 0;

                    using (DataView dv = new DataView(dataTable_Category, "[" + Definition.NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(), "", DataViewRowState.CurrentRows))
                    {
                        if (dv.Count != 1)
                        {
                            continue;
                        }

                        string itemValue = dv[0][targetKamoku].ToString();

                        decimal.TryParse(itemValue, out point_temp);
                    }
                    // point starts at 0, so after this line it equals the examinee's score, or 0
                    // if the score failed to parse.
                    point += point_temp;

                    // The rank is taken from the first test ID whose table exists and has the item
                    // column, because the return sits inside the using block.
                    foreach (long item in ave_Targets)
                    {
                        if (this.GetResultDataFactory_All().GetCategoryScoreDt(item, bunyaCategoryName) == null)
                        {
                            continue;
                        }

                        DataTable testIdDt = this.GetResultDataFactory_All().GetCategoryScoreDt(item, bunyaCategoryName);

                        if (!testIdDt.Columns.Contains(targetKamoku))
                        {
                            continue;
                        }

                        using (DataView dv = new DataView(testIdDt, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true.ToString() + "'", null, DataViewRowState.CurrentRows))
                        {
                            // The rank is 1 plus the number of attending rows scoring strictly
                            // higher, so equal scores share a rank. Example: an own score of 70
                            // against 90, 80 and 70 gives "3".
                            int filterPoint = 1;
                            foreach (DataRowView drv in dv)
                                if (point < decimal.Parse(drv[targetKamoku].ToString()))
                                {
                                    filterPoint++;
                                }
                            return filterPoint.ToString();
                        }
                    }
                }


            }


            // This is reached when no item name matches the requested field.
            return "-";
        }
    }
}
