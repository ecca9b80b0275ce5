/*
 * Computes subject-level and exam-type-level scores, averages, deviation values and score ratios
 * for report items, reading the exam-type, subject-group and exam tables of examTypeds and the
 * score tables of the result data factories. A subject row in the exam-type table names one test
 * ID, a comma-separated list of test IDs, or a subject group. Its 選択数 value decides how many of
 * those tests count: "必須", a number, or text containing "文", which names items joined by '+'. The
 * single-ID case is tried first through getKokugoKtyokaScore or getKokugoKtyokaAve, which sum
 * per-item category scores. Otherwise each test is scored with its 加重 weight, the top scores are
 * summed, and rows flagged isFirstAns get a 100000 offset so they rank first and are stripped
 * again afterwards. GetExamineeScore_Kyouka computes a whole table for every attending examinee
 * and stores it under the exam-type ID through resultDataFactory_All, so later calls with the same
 * ID read that table back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Definition;
using System.Data;
using Definition.QuestionSetting;
namespace ReportCreatorBL
{
    public partial class ReportItemCreator : IDisposable
    {

        /// <summary>
        /// Returns how many entries GetExamineeAttendance_ExamType gives for the examinee ID in the
        /// first row of dt, not the IDs themselves. dt must have at least one row.
        /// </summary>
        public long getKyoukaIDs(DataTable dt)
        {
            string examineeIdStr = dt.Rows[0][columnName_ExamineeId].ToString();
            long[] eids = GetExamineeAttendance_ExamType(examineeIdStr);
            return eids.Length;
        }

        /// <summary>
        /// Sums one examinee's category-item scores for a single test. Returns "-" when the test
        /// cannot be resolved to a category, "NoAtt" when no listed item had a usable score, and
        /// otherwise the sum as text.
        /// </summary>
        public string getKokugoKtyokaScore(string testIdStr, long examineeId, int selectCount, string testKokugoKamoku)
        {
            long kokugoTestId = 0;
            //課数となっている試験の最初のテストIDを取得
            if (!testIdStr.Contains(",") && testIdStr != "") {
                // Only a single ID gets here, because a comma list or an empty string has already
                // returned "-". long.Parse throws on non-numeric text.
                kokugoTestId = (long.Parse(testIdStr));
            } else {
                return "-";
            }

            string kamokuBunya = getKamokuBunya(kokugoTestId);
            if (kamokuBunya == "") {
                return "-";
            }

            // The '+'-separated names pick which category items count. An item whose converted
            // name is not among them is skipped below.
            string[] testKokugoKtyoka = testKokugoKamoku.Split('+');
            //科目名の指定
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoTestId, resultDataFactory.GetQuestionSettingEntityList());


            // The category name is derived from the same question setting entity as qse. An empty
            // result means the test has no category, so the caller falls back to per-test scoring.
            string categoryKokugoKtyoka = ArgumentConverter.ConvertQuestionCategory(kamokuBunya, QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoTestId, resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(categoryKokugoKtyoka)) {
                return "-";
            }
            //分野内の科目群の取得
            CategoryItemOrderEntity cioe = new CategoryItemOrderEntity(qse, categoryKokugoKtyoka);

            decimal score = 0;
            int minuteCount = 0;
            //科目群の点数を取得
            for (int i = 1; i <= cioe.CategoryItemCount; i++) //counter must be 1
            {
                // Item keys run from 1 to CategoryItemCount inclusive, built as the category key
                // plus "_" plus the index.
                string kokugoKtyoka = ArgumentConverter.ConvertQuestionCategoryItem(kokugoTestId, kamokuBunya + "_" + i.ToString(), qse);
                if (0 > Array.IndexOf<string>(testKokugoKtyoka, kokugoKtyoka)) continue;

                // The attendee list is built from every test sharing this test's folder and name.
                // The examinee must appear in it, or the item is left out of both the sum and the
                // count.
                List<long> attEIdList = bunyaAttIDList(GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(kokugoTestId), categoryKokugoKtyoka, kokugoKtyoka);
                if (attEIdList.Count == 0) continue;
                if (!attEIdList.Contains(examineeId)) continue;

                DataTable scoreDt = resultDataFactory.GetCategoryScoreDt(kokugoTestId, categoryKokugoKtyoka);
                if (scoreDt == null) {
                    continue;
                }

                if (!scoreDt.Columns.Contains(kokugoKtyoka)) continue;

                decimal getScore = 0;
                // The view filters the category table to the examinee's display ID. Unless exactly
                // one row matches, continue leaves the using block, disposes the view and skips
                // the item.
                using (DataView dv = new DataView(scoreDt, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(), "", DataViewRowState.CurrentRows))
                {
                    //スコア取得
                    if (dv.Count != 1) continue;
                    string scoreStr = dv[0][kokugoKtyoka].ToString();
                    // If TryParse fails, getScore stays 0, yet the item is still counted, so a
                    // blank score adds 0 and still prevents "NoAtt".
                    decimal.TryParse(scoreStr, out getScore);
                }
                score += getScore;
                minuteCount++;

            }

            // "NoAtt" is kept apart from "-" so callers can tell a categorised test the examinee
            // never sat from a test that needs per-test scoring.
            if (minuteCount < 1) {
                return "NoAtt";
            }

            return score.ToString();
        }
        /// <summary>
        /// Group-average version of getKokugoKtyokaScore. It pools the scores of every attendee
        /// over all listed items into one mean.
        /// </summary>
        public string getKokugoKtyokaAve(string testIdStr, int selectCount, string testKokugoKamoku)
        {
            long kokugoTestId = 0;
            //課数となっている試験の最初のテストIDを取得
            if (!testIdStr.Contains(",") && testIdStr != "") {
                kokugoTestId = (long.Parse(testIdStr));
            } else {
                return "-";
            }

            string kamokuBunya = getKamokuBunya(kokugoTestId);
            if (kamokuBunya == "") {
                return "-";
            }

            // The count of names here also becomes the multiplier of the final average.
            string[] testKokugoKtyoka = testKokugoKamoku.Split('+');
            //科目名の指定
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoTestId, resultDataFactory.GetQuestionSettingEntityList());


            string categoryKokugoKtyoka = ArgumentConverter.ConvertQuestionCategory(kamokuBunya, QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoTestId, resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(categoryKokugoKtyoka)) {
                return "-";
            }
            //分野内の科目群の取得
            CategoryItemOrderEntity cioe = new CategoryItemOrderEntity(qse, categoryKokugoKtyoka);

            decimal score = 0;
            int eCount = 0;
            //科目群の点数を取得
            for (int i = 1; i <= cioe.CategoryItemCount; i++)
            {
                string kokugoKtyoka = ArgumentConverter.ConvertQuestionCategoryItem(kokugoTestId, kamokuBunya + "_" + i.ToString(), qse);
                if (0 > Array.IndexOf<string>(testKokugoKtyoka, kokugoKtyoka)) continue;

                //教科受験人数の取得               
                List<long> attPeopleList = bunyaAttList(GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(kokugoTestId), categoryKokugoKtyoka, kokugoKtyoka);
                //科目別分野受験者リスト
                List<long> attIdList = bunyaAttIDList(GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(kokugoTestId), categoryKokugoKtyoka, kokugoKtyoka);

                // Only the bunyaAttList result decides whether the item is skipped, while the
                // scores are read for the IDs in attIdList.
                if (attPeopleList.Count == 0) continue;


                foreach (long examinee in attIdList) {

                    // The category table is fetched again for each examinee. A null table or a
                    // missing item column skips only that examinee.
                    DataTable scoreDt = resultDataFactory.GetCategoryScoreDt(kokugoTestId, categoryKokugoKtyoka);
                    if (scoreDt == null) continue;

                    if (!scoreDt.Columns.Contains(kokugoKtyoka)) continue;

                    decimal getScore = 0;
                    using (DataView dv = new DataView(scoreDt, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examinee.ToString(), "", DataViewRowState.CurrentRows))
                    {
                        //スコア取得
                        if (dv.Count != 1) continue;
                        string scoreStr = dv[0][kokugoKtyoka].ToString();
                        decimal.TryParse(scoreStr, out getScore);
                    }
                    score += getScore;
                    // eCount counts examinee-item pairs across all items, so with two items and
                    // ten readers each, the sum is divided by 20.
                    eCount++;
                }

            }
            // Average per attended score multiplied by the number of selected subjects, giving an
            // average for the combined total. Example: scores 60 and 80 over two attendances, with
            // two subjects listed, give 70 × 2 = 140. If no score was read, the average is 0.
            if (eCount == 0) {
                return "0";
            }
            return ((score / eCount) * testKokugoKtyoka.Length).ToString();

        }

        /// <summary>
        /// Returns one examinee's weighted score for the subject row chosen by the category item
        /// column, or "-" when the exam type or subject row cannot be found or the examinee did not
        /// attend.
        /// </summary>
        public string GetExamineeScore_Kyouka(DataTable dt)
        {
            // Called for its effect before resultDataFactory_All is used below.
            GetResultDataFactory_All();
            // returnNumOnly takes the number from the exam-type name, which picks the exam
            // attendance, and from the category item name, which picks the subject row.
            int ot = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());//試験の回数
            int qm = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString());//教科の回数
            string examineeId = dt.Rows[0][columnName_ExamineeId].ToString();
            string ct = getExamAttId(examineeId, dt, ot);
            if (ct == "-") {
                return "-";
            }
            //xmlから教科の情報を取得(教科・試験を限定)
            DataRow[] dr = examTypeds.Tables["tableName_examType"].AsEnumerable().Select(row => new { row = row, unitID = row.Field<string>("unitID") }).Select(c => new { dv = c, jyukenID = c.row.Field<string>("受験型ID") }).Where(c => c.dv.unitID == parentDataunitId.ToString() && c.jyukenID == ct).Select(c => c.dv.row).ToArray();

            //試験の回数が教科の回数よりも小さいとき
            if (dr.Length <= qm) {
                // dr holds this exam type's subject rows for the current unit, and qm is a
                // zero-based index into them. For example, qm = 2 needs at least three rows.
                return "-";
            } else {
                // "必須" keeps one selection, a number selects that many top tests, and "文" text is
                // passed on as the '+'-separated item list with one selection.
                int kyoukaOs = 1;
                string testKokugoKamoku = "";
                if (dr[qm]["選択数"].ToString().Contains("文")) {
                    testKokugoKamoku = dr[qm]["選択数"].ToString();
                } else if (dr[qm]["選択数"].ToString() != "必須") {
                    kyoukaOs = int.Parse(dr[qm]["選択数"].ToString());
                }


                string test = dr[qm]["教科グループID"].ToString();

                string ans = getKokugoKtyokaScore(test, long.Parse(examineeId), kyoukaOs, testKokugoKamoku);
                // An examinee with no categorised score shows "-". A numeric sum is weighted by 加重
                // and returned without building the table.
                if (ans == "NoAtt") {
                    return "-";
                }
                if (ans != "-") {
                    return (decimal.Parse(ans) * getKajyu(dr[qm]["加重"].ToString())).ToString();
                }

                // A subject with no group ID uses its test ID column, which is also the name of
                // the column read at the end.
                if (test == "") {
                    test = dr[qm]["テストID"].ToString();
                }
                // When checkExamDt reports false for ct, scores for all attending examinees and
                // every subject row are computed here and stored. Otherwise the stored table is
                // fetched.
                bool ks = resultDataFactory_All.checkExamDt(ct);
                DataTable resultdt;
                if (!ks) {

                    DataTable examdt = setExamNum(dt, long.Parse(ct));
                    // Columns added by name are string columns, so the examinee IDs are stored as
                    // text. That is why the lookup at the end compares strings.
                    resultdt = new DataTable();
                    resultdt.Columns.Add("examineeId");
                    long[] eids = GetExamineeIdList_Attending_Exam(examdt);
                    for (int i = 0; i < eids.Length; i++) {
                        resultdt.Rows.Add();
                        resultdt.Rows[i]["examineeId"] = eids[i];
                    }

                    // Each subject row adds one column, named by its group ID or test ID, and
                    // fills it for every examinee.
                    foreach (DataRow dri in dr) {
                        string addColName = dri["教科グループID"].ToString();
                        if (addColName == "") {
                            addColName = dri["テストID"].ToString();
                        }
                        resultdt.Columns.Add(addColName);
                        // kyoukaOs is reset for every row. Both "必須" and "文" count as one
                        // selection here.
                        if (dri["選択数"].ToString() != "必須" && !dri["選択数"].ToString().Contains("文")) {
                            kyoukaOs = int.Parse(dri["選択数"].ToString());
                        } else {
                            kyoukaOs = 1;
                        }
                        string[] te = addColName.Split(',');
                        decimal kajyu = getKajyu(dri["加重"].ToString());
                        for (int i = 0; i < eids.Length; i++) {
                            // score1 has one slot per listed test. A test that is skipped or only
                            // partly combined leaves its slot at 0.
                            decimal[] score1 = new decimal[te.Length];
                            decimal score = 0;
                            long eid = eids[i];
                            decimal tmpscore2 = 0;
                            decimal testniiraisuu = 0;
                            for (int j = 0; j < te.Length; j++) {
                                bool ichiban = false;
                                long testId = long.Parse(te[j]);
                                DataTable scoredt = resultDataFactory.GetTestScoreDataTable(testId);
                                DataTable ansdt = resultDataFactory.GetfirstAnsDataTable(testId);
                                // A missing score table, no single matching row, or
                                // existsExamineeData "False" all leave this test's slot at 0.
                                if (scoredt == null) continue;

                                decimal tmpscore = 0;
                                decimal num = 0;
                                using (DataView dv = new DataView(scoredt, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + eid.ToString(), "", DataViewRowState.CurrentRows))
                                {
                                    //スコア取得
                                    if (dv.Count != 1) continue;
                                    if (dv[0]["existsExamineeData"].ToString() == false.ToString()) continue;
                                    string numstr = dv[0][TestScoreDtCreator.GetColumnNameScore()].ToString();
                                    decimal.TryParse(numstr, out num);
                                }
                                if (ansdt != null) {
                                    using (DataView dv = new DataView(ansdt, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + eid.ToString(), "", DataViewRowState.CurrentRows))
                                    {
                                        if (dv.Count == 1 && dv[0]["isFirstAns"].ToString() == "1") {
                                            // The 100000 offset makes a test whose answer row has
                                            // isFirstAns "1" sort above every unflagged test, so
                                            // it is picked first.
                                            tmpscore += num * kajyu + 100000;
                                            ichiban = true;
                                        }
                                    }
                                }
                                if (!ichiban) {
                                    tmpscore += num * kajyu;
                                }

                                // sg holds subject-group rows with the same ID and name for this
                                // unit. dr1 holds the exam row for the current test, whose 点数 is
                                // compared below.
                                DataRow[] sg = examTypeds.Tables["tableName_subjectGroup"].AsEnumerable().Where(row => row.Field<string>("unitID") == parentDataunitId.ToString() && row.Field<string>("教科グループID") == addColName && row.Field<string>("教科グループ名") == dri["教科グループ名"].ToString()).ToArray();
                                DataRow[] dr1 = examTypeds.Tables["tableName_exam"].AsEnumerable().Where(row => row.Field<string>("unitID") == parentDataunitId.ToString() && row.Field<string>("ID") == testId.ToString()).ToArray();
                                // With no subject group, the weighted score is stored and break
                                // ends the test loop, so later tests in te are never read.
                                if (sg.Length == 0) {
                                    score1[j] = tmpscore;
                                    break;
                                }
                                decimal color = decimal.Parse(dri["点数"].ToString());

                                // When the full marks of one selection (点数 / kyoukaOs) differ from
                                // this test's 点数 and 満点の処理の方法 is "False", tests are combined.
                                // Scores and weighted full marks add up until the marks equal one
                                // selection, and then the sum is stored in the current slot. For
                                // example, 200 / 2 = 100 with two 50-point tests at weight 1: the
                                // first slot stays 0 and the second gets both scores.
                                if (color / kyoukaOs != decimal.Parse(dr1[0]["点数"].ToString()) && sg[0]["満点の処理の方法"].ToString() == "False") {
                                    testniiraisuu += decimal.Parse(dr1[0]["点数"].ToString()) * kajyu;
                                    tmpscore2 += tmpscore;
                                    if ((color / kyoukaOs) == testniiraisuu) {
                                        score1[j] = tmpscore2;
                                        tmpscore2 = 0;
                                        testniiraisuu = 0;
                                    }
                                } else {
                                    score1[j] = tmpscore;
                                }
                            }
                            // After the ascending sort, the last kyoukaOs slots are summed. For
                            // example, with one selection, a flagged 70 (100070) and an unflagged
                            // 90, the sort gives [90, 100070], and 100070 is picked.
                            Array.Sort(score1);
                            for (int j = 1; j <= kyoukaOs; j++) {
                                score += score1[score1.Length - j];
                            }
                            // Removes one 100000 per pass while the sum is at least that, for at
                            // most te.Length passes. This turns 100070 back into 70.
                            for (int j = 0; j < te.Length; j++) {
                                if (score >= 100000) {
                                    score -= 100000;
                                } else {
                                    break;
                                }
                            }
                            resultdt.Rows[i][addColName] = score;
                        }
                    }
                    resultDataFactory_All.setExamDataTable(resultdt, ct);
                } else {
                    resultdt = resultDataFactory_All.getExamDataTable(examineeId, ct);
                }

                // Finds the examinee's row by string ID. An examinee missing from the table scores
                // "0", not "-".
                DataRow[] drd = resultdt.AsEnumerable().Select(row => new { row = row, examineeId = row.Field<string>("examineeId") }).Where(c => c.examineeId == examineeId).Select(c => c.row).ToArray();

                if (drd.Length != 0) {
                    return drd[0][test].ToString();
                } else {
                    return "0";
                }
            }
        }


        /// <summary>
        /// Returns one examinee's total over all subject rows of the named exam type in the unit
        /// oldExamID. A missing exam type gives 0.
        /// </summary>
        public decimal GetExamineeScore_Exam_selectID(long oldExamID, long oldExamTypeID, string examName, DataTable dt, long examineeId)
        {

            DataRow[] dr = examTypeds.Tables["tableName_examType"].Select("unitID ='" + oldExamID.ToString() + "' AND 受験型名 = '" + examName + "'");
            if (dr.Length == 0) {
                return 0;
            }
            decimal score = 0;
            for (int i = 0; i < dr.Length; i++) {
                int kyoukaOs = 1;
                string testKokugoKamoku = "";
                if (dr[i]["選択数"].ToString().Contains("文")) {
                    testKokugoKamoku = dr[i]["選択数"].ToString();
                } else if (dr[i]["選択数"].ToString() != "必須") {
                    kyoukaOs = int.Parse(dr[i]["選択数"].ToString());
                }


                string test = dr[i]["教科グループID"].ToString();
                // The single-ID category path is tried first. "NoAtt" on any row makes the whole
                // total 0, even if earlier rows had already added scores.
                string ans = getKokugoKtyokaScore(test, examineeId, kyoukaOs, testKokugoKamoku);
                if (ans == "NoAtt") {
                    return 0;
                }
                if (ans != "-") {
                    score += decimal.Parse(ans) * getKajyu(dr[i]["加重"].ToString());
                    continue;
                }
                if (test == "") {
                    test = dr[i]["テストID"].ToString();
                }


                string[] ts = test.Split(',');
                decimal[] s = new decimal[ts.Length];
                decimal tmpscore2 = 0;
                decimal testniiraisuu = 0;
                for (int j = 0; j < ts.Length; j++) {


                    bool ichiban = false;
                    long testid = long.Parse(ts[j].ToString());
                    // Scores here come from resultDataFactory_All, not resultDataFactory as in
                    // GetExamineeScore_Kyouka.
                    GetResultDataFactory_All();
                    DataTable gettestscore = resultDataFactory_All.GetTestScoreDataTable(testid);
                    DataTable ansdt = resultDataFactory_All.GetfirstAnsDataTable(testid);
                    if (gettestscore == null) continue;


                    decimal tmpscore = 0;
                    decimal num = 0;
                    using (DataView dv = new DataView(gettestscore, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(), "", DataViewRowState.CurrentRows))
                    {
                        //スコア取得
                        if (dv.Count != 1) continue;
                        if (dv[0]["existsExamineeData"].ToString() == "False") continue;
                        string numstr = dv[0][TestScoreDtCreator.GetColumnNameScore()].ToString();
                        decimal.TryParse(numstr, out num);

                    }

                    if (ansdt != null) {
                        using (DataView dv = new DataView(ansdt, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(), "", DataViewRowState.CurrentRows))
                        {
                            if (dv.Count == 1 && dv[0]["isFirstAns"].ToString() == "1") {
                                // The weight is read again from 加重 for each test. The 100000
                                // offset ranks flagged tests first, as in GetExamineeScore_Kyouka.
                                tmpscore += num * getKajyu(dr[i]["加重"].ToString()) + 100000;
                                ichiban = true;
                            }
                        }
                    }
                    if (!ichiban) {
                        tmpscore += num * getKajyu(dr[i]["加重"].ToString());
                    }

                    // The group is matched on test, which at this point may hold the test-ID
                    // fallback rather than a group ID.
                    DataRow[] sg = examTypeds.Tables["tableName_subjectGroup"].Select("unitID ='" + oldExamID.ToString() + "' AND 教科グループID = '" + test + "'AND 教科グループ名 = '" + dr[i]["教科グループ名"].ToString() + "'");
                    if (sg.Length == 0) {
                        s[j] = tmpscore;
                        break;
                    }
                    DataRow[] dr1 = examTypeds.Tables["tableName_exam"].Select("unitID ='" + oldExamID.ToString() + "' AND ID = '" + ts[j] + "'");
                    decimal color = decimal.Parse(dr[i]["点数"].ToString());

                    // Same combining rule as in GetExamineeScore_Kyouka, but continue skips the
                    // plain store, so a slot that is only partly combined stays 0.
                    if (color / kyoukaOs != decimal.Parse(dr1[0]["点数"].ToString()) && sg.Length != 0 && sg[0]["満点の処理の方法"].ToString() == "False") {
                        testniiraisuu += decimal.Parse(dr1[0]["点数"].ToString()) * getKajyu(dr[i]["加重"].ToString());
                        tmpscore2 += tmpscore;
                        if ((color / kyoukaOs) == testniiraisuu) {
                            s[j] = tmpscore2;
                            tmpscore2 = 0;
                            testniiraisuu = 0;
                        }
                        continue;
                    }
                    s[j] = tmpscore;
                }
                // Sorting and then reversing gives descending order, so the first kyoukaOs slots
                // are the top scores. kyoukaOs must not exceed the number of tests.
                System.Array.Sort(s);
                Array.Reverse(s);
                decimal tokuteki = 0;
                for (int j = 0; j < kyoukaOs; j++)
                {
                    tokuteki += s[j];
                }
                for (int j = 0; j < ts.Length; j++)
                {
                    if (tokuteki >= 100000) {
                        tokuteki -= 100000;
                    } else {
                        break;
                    }
                }

                score += tokuteki;

            }
            return score;
        }



        /// <summary>
        /// Returns the weighted group average for the subject row chosen like
        /// GetExamineeScore_Kyouka, or 0 when the exam type or row is missing.
        /// </summary>
        public decimal GetAverage_Kyouka(DataTable dt)
        {

            int otn = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());
            int qm = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString());
            string examineeId = dt.Rows[0][columnName_ExamineeId].ToString();
            string ct = getExamAttId(examineeId, dt, otn);
            if (ct == "-") {
                return 0;
            }
            DataRow[] dr = examTypeds.Tables["tableName_examType"].Select("unitID ='" + parentDataunitId.ToString() + "' AND 受験型ID = '" + ct + "'");

            if (dr.Length <= qm) {
                return 0;
            }

            int kyoukaOs = 1;
            string testKokugoKamoku = "";
            if (dr[qm]["選択数"].ToString().Contains("文")) {
                testKokugoKamoku = dr[qm]["選択数"].ToString();
            } else if (dr[qm]["選択数"].ToString() != "必須") {
                kyoukaOs = int.Parse(dr[qm]["選択数"].ToString());
            }

            string test = dr[qm]["教科グループID"].ToString();
            // The category average is tried first. Its "-" result means the per-test averages
            // below are used.
            string ans = getKokugoKtyokaAve(test, kyoukaOs, testKokugoKamoku);

            if (ans != "-") {
                return decimal.Parse(ans) * getKajyu(dr[qm]["加重"].ToString());
            }

            if (test == "") {
                test = dr[qm]["テストID"].ToString();
            }
            string[] ts = test.Split(',');

            decimal score = 0;
            for (int i = 0; i < ts.Length; i++)
            {

                DataTable gettestscore = resultDataFactory.GetTestScoreDataTable(long.Parse(ts[i].ToString()));
                if (gettestscore == null) continue;

                foreach (DataRow drd in dt.Rows)
                {
                    // Averages the score column over rows whose existence column is 'True'. The
                    // same mean is added once for each row of dt, so a single-row dt adds each
                    // test's mean once.
                    object num = gettestscore.Compute("Avg([" + TestScoreDtCreator.GetColumnNameScore() + "])", "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true.ToString() + "'");
                    if (!(num is System.DBNull))
                        score += (decimal)num;
                }
            }
            // The divisor counts every listed test, including those with no table. For example,
            // means 60 and 80 over two tests with one selection and weight 1 give 70.
            score = (score / (decimal)ts.Length) * kyoukaOs;
            return score * getKajyu(dr[qm]["加重"].ToString());
        }

        /// <summary>
        /// Same as GetAverage_Kyouka, but the exam, exam type and subject index are passed in.
        /// kyoukaNum must index an existing row, because nothing checks it.
        /// </summary>
        public decimal GetAverage_Kyouka_selectID(long examID, long examTypeID, int kyoukaNum, DataTable dt)
        {

            DataRow[] dr = examTypeds.Tables["tableName_examType"].Select("unitID ='" + examID.ToString() + "' AND 受験型ID = '" + examTypeID.ToString() + "'");
            int kyoukaOs = 1;
            string testKokugoKamoku = "";
            if (dr[kyoukaNum]["選択数"].ToString().Contains("文")) {
                testKokugoKamoku = dr[kyoukaNum]["選択数"].ToString();
            } else if (dr[kyoukaNum]["選択数"].ToString() != "必須") {
                kyoukaOs = int.Parse(dr[kyoukaNum]["選択数"].ToString());
            }

            string test = dr[kyoukaNum]["教科グループID"].ToString();
            string ans = getKokugoKtyokaAve(test, kyoukaOs, testKokugoKamoku);

            if (ans != "-") {
                return decimal.Parse(ans) * getKajyu(dr[kyoukaNum]["加重"].ToString());
            }

            if (test == "") {
                test = dr[kyoukaNum]["テストID"].ToString();
            }
            string[] ts = test.Split(',');

            decimal score = 0;
            for (int i = 0; i < ts.Length; i++)
            {

                DataTable gettestscore = resultDataFactory.GetTestScoreDataTable(long.Parse(ts[i].ToString()));
                if (gettestscore == null) continue;

                foreach (DataRow drd in dt.Rows)
                {
                    object num = gettestscore.Compute("Avg([" + TestScoreDtCreator.GetColumnNameScore() + "])", "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true.ToString() + "'");
                    if (!(num is System.DBNull))
                        score += (decimal)num;
                }
            }
            score = (score / (decimal)ts.Length) * kyoukaOs;
            return score * getKajyu(dr[kyoukaNum]["加重"].ToString());
        }

        /// <summary>
        /// Returns the examinee's deviation value for the subject, or "-" when the examinee has no
        /// score or no other examinee does.
        /// </summary>
        public string GetDeviation_jyukengata(DataTable dt)
        {
            string score = GetExamineeScore_Kyouka(dt);
            decimal examinee_score=0;
            if (score != "-") {
                examinee_score = decimal.Parse(score);
            } else {
                return "-";
            }


            decimal avg = GetAverage_Kyouka(dt);

            // Removing and re-adding the ID column empties it and makes it a string column. Row 0
            // then gets each examinee ID in turn, so the subject scores of all examinees can be
            // read.
            DataTable other_dt = dt.Copy();

            other_dt.Columns.Remove(columnName_ExamineeId);
            other_dt.Columns.Add(columnName_ExamineeId);

            decimal total = 0;
            List<long> getids = GetExamineeIdList();


            int count = 0;

            foreach (long getid in getids)
            {
                other_dt.Rows[0][columnName_ExamineeId] = getid;
                string ts = GetExamineeScore_Kyouka(other_dt);
                decimal scoreO = 0;
                if (ts != "-") {
                    scoreO = decimal.Parse(ts);
                } else {
                    continue;
                }

                // Squared differences are taken from avg, the group average, not from the mean of
                // the scores collected here.
                decimal tmp = avg - scoreO;
                tmp *= tmp;
                total += tmp;
                count++;
            }
            if (count == 0) return "-";

            // Population standard deviation, dividing by the number of examinees with a score. For
            // example, squared differences 100 and 100 over two examinees give 10.
            double standardDeviation = Math.Sqrt((double)total / count);

            // A zero spread or a score equal to the average gives 50 directly. For example, score
            // 70, average 60 and spread 10 give 10 / 10 × 10 + 50 = 60.
            if (standardDeviation == 0) {
                return "50";
            }
            double deviation = (double)(examinee_score - avg);
            if (deviation == 0) {
                return "50";
            }

            return (deviation / standardDeviation * 10.0 + 50).ToString();
            //( (解析得点 - 教科平均 ) ×10 ) ÷ 教科標準偏差 + 50

        }



        /// <summary>
        /// Returns the group's mean total for the exam type in examID as a fraction of the summed
        /// 点数 of its subject rows.
        /// </summary>
        public decimal getExamTypeScorePercentage_ave_TargetExam(DataTable dt, long examID)
        {


            string examType = getExamTypeName(dt);
            DataRow[] dr = examTypeds.Tables["tableName_examType"].Select("unitID ='" + examID.ToString() + "' AND 受験型名 = '" + examType + "'");
            if (dr.Length == 0) {
                return 0;
            }
            // The exam type ID comes from the first matching row. Scores are then summed over
            // every examinee GetExamineeIdList_Attending_Exam_SelectID returns.
            long examTypeId = long.Parse(dr[0]["受験型ID"].ToString());
            long[] examIds = GetExamineeIdList_Attending_Exam_SelectID(examID, examTypeId);
            decimal totalScore = 0;
            decimal totalPoint = 0;
            for (int i = 0; i < examIds.Length; i++)
            {
                totalScore += GetExamineeScore_Exam_selectID(examID, examTypeId, examType, dt, examIds[i]);
            }
            for (int i = 0; i < dr.Length; i++)
            {
                totalPoint += decimal.Parse(dr[i]["点数"].ToString());
            }

            // A zero total returns 0, which also avoids dividing by an empty examinee list. For
            // example, totals 150, 180 and 210 for three examinees with 300 points give 540 / 3 /
            // 300 = 0.6.
            if (totalScore == 0) {
                return 0;
            }
            return totalScore / (decimal)examIds.Length / totalPoint;
        }

        public decimal getExamTypeScorePercentage_ave(DataTable dt)
        {

            // Called before oldExamIDs is read. The old-exam number column picks the index, and a
            // null array or an index out of range gives 0.
            setOldExamList();
            int oldExamNum = returnNumOnly(dt.Rows[0][GetColumnName_OldExamNum()].ToString());
            if (oldExamIDs == null || oldExamIDs.Length <= oldExamNum) return 0;
            long oldExamId = oldExamIDs[oldExamNum];
            return getExamTypeScorePercentage_ave_TargetExam(dt, oldExamId);
        }
        /// <summary>
        /// Returns this examinee's total for the named exam type in examID as a fraction of its
        /// total points, or 0 when the exam type, the factory or the examinee cannot be found.
        /// </summary>
        public decimal getExamTypeScorePercentage_SelectedExam(DataTable dt, long examID)
        {
            string examType = getExamTypeName(dt);
            DataRow[] dr = examTypeds.Tables["tableName_examType"].Select("unitID ='" + examID.ToString() + "' AND 受験型名 = '" + examType + "'");
            if (dr.Length == 0) {
                return 0;
            }
            long examTypeId = long.Parse(dr[0]["受験型ID"].ToString());
            long examId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());
            ResultDataFactory resultDataFactory2 = null;
            // The factory for examID comes from resultDataFactoryHt, or from resultDataFactory
            // when its parent unit ID matches.
            if (resultDataFactoryHt != null && resultDataFactoryHt.Contains(examID)) {
                resultDataFactory2 = (ResultDataFactory)resultDataFactoryHt[examID];
            } else if (resultDataFactory.GetParentDataunitId() == examID) {
                resultDataFactory2 = resultDataFactory;
            }
            if (resultDataFactory2 == null) return 0;

            // The examinee's NAMELISTID is mapped to that exam's display ID. That factory is used
            // only for this mapping, while the scores come through GetExamineeScore_Exam_selectID.
            DataRow[] gefr = resultDataFactory2.GetExamineeDt().Select("NAMELISTID = '" + examId.ToString() + "'");
            if (gefr.Length == 1) {
                examId = long.Parse(gefr[0][NamelistEntity.GetColumnName_displayDt_Id()].ToString());
            } else {
                return 0;
            }
            decimal totalScore = GetExamineeScore_Exam_selectID(examID, examTypeId, examType, dt, examId);

            decimal totalPoint = 0;
            for (int i = 0; i < dr.Length; i++)
            {
                totalPoint += decimal.Parse(dr[i]["点数"].ToString());
            }

            // A zero score gives 0. Otherwise, for example, 180 of 300 points gives 0.6.
            if (totalScore == 0) {
                return 0;
            }
            return (totalScore / totalPoint);
        }

    }
}
