using static Core.BaseDAO;
using Definition;
using Definition.QuestionSetting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ReportCreatorBL
{
    /// <summary>
    /// 個票（要素別成績表）に表示される要素的なもの（Report）を作るクラス
    /// </summary>
    public partial class ReportItemCreator : IDisposable
    {
        /// <summary>
        /// 受験型の対象試験を与えやすくする為に新規作成
        ///     形式は以下。
        ///     Dictionary＜試験ID, ResultDataFactory＞
        ///     この試験の情報を取得する場合、ResultDataFatoryは事前に取得しているものなので、新しく取得しない
        ///     引数に対象試験のexamでのDataunitIDを加える
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="examID"></param>
        /// <returns></returns>
        public decimal getExamTypeScorePercentage_TargetExam(DataTable dt,long examID)
        {
            // 対象のシートの受験型を取得し、対象の試験の受験型を選択、合計を取る（肩書の付く問い・内容別の対象を含める）
            string examTypeName = this.getExamTypeName(dt);

            //1. 対象の受験回情報を取得して、受験型ID、受験型名を取得、該当テストを取得、以下を取得する
            DataRow[] examTypeDr = this.examTypeds.Tables["tableName_examType"].Select(
            "unitID ='" + examID.ToString()
            + "' AND 受験型名 = '" + examTypeName + "'");
            // The exam type table is filtered by both the sitting ID and the exam type name read
            // from the sheet; no row means that exam type is not defined for the sitting, so zero
            // is returned instead of a ratio.
            if (examTypeDr.Length == 0)
            {
                return decimal.Zero;
            }
            else
            {
                // Only the first matching row supplies the exam type ID, while the loop further
                // down sums 点数 over every matching row to build the divisor.
                long examTypeId = long.Parse(examTypeDr[0]["受験型ID"].ToString());

                // 氏名から生徒IDを取得する
                string examineeName = this.GetExamineeName(dt);

                // Lookup order for the sitting's data: the past-sitting table built by
                // setOldExamList is tried first, and the current resultDataFactory is used only
                // when its parent dataunit ID equals the requested sitting. The same two-step
                // lookup recurs in the methods below.
                ResultDataFactory targetExamResultDataFactory_all = null;
                // resultDataFactoryHtに対象の試験IDが入る可能性があるか確認
                if ((this.resultDataFactoryHt != null) && (this.resultDataFactoryHt.Contains(examID) == true))
                {
                    targetExamResultDataFactory_all = ((ResultDataFactory)(this.resultDataFactoryHt[examID]));
                }
                else if (this.resultDataFactory.GetParentDataunitId() == examID)
                {
                    targetExamResultDataFactory_all = this.resultDataFactory;
                }
                // Neither source knows this sitting, so there is no examinee or score data to read
                // and zero is returned.
                if (targetExamResultDataFactory_all == null)
                {
                    return decimal.Zero;
                }
                else
                {
                    long examineeId = 0;
                    // The examinee is found by name in the other sitting's examinee table, because
                    // the ID in the current sheet belongs to the current sitting; the name taken
                    // from the sheet must match the 氏名p column exactly.
                    DataRow[] examineeDr = targetExamResultDataFactory_all.GetExamineeDt().Select("氏名p = '" + examineeName + "'", null);
                    // Exactly one match is required: no match (the student did not sit that exam)
                    // and several matches (the same name twice) both end in zero, since the
                    // student cannot be identified.
                    if (examineeDr.Length == 1)
                    {
                        examineeId = long.Parse(examineeDr[0][Definition.NamelistEntity.GetColumnName_displayDt_Id()].ToString());
                    }
                    else
                    {
                        return decimal.Zero;
                    }
                    // 取得した生徒のテストで取得した点数を各試験の受験型の合計点で割る
                    // 対象受験回の受験型からみたテスト点数
                    decimal examineeScore_Exam = this.GetExamineeScore_Exam_selectID(examID, examTypeId, examTypeName, dt, examineeId);
                    // The divisor is the sum of 点数 over all exam type rows matched above; for
                    // example rows of 200 and 100 give 300, and an examinee score of 150 then
                    // yields 0.5.
                    decimal examTypePoint = decimal.Zero;
                    for (int a = 0; a < examTypeDr.Length; a++)
                    {
                        examTypePoint = examTypePoint + decimal.Parse(examTypeDr[a]["点数"].ToString());
                    }
                    // A zero score short-circuits to zero before the division is reached.
                    if (examineeScore_Exam == decimal.Zero)
                    {
                        return decimal.Zero;
                    }
                    // The result is a fraction of the exam type total and is not multiplied by
                    // 100, unlike oldKamokuAve_TargetTest and oldKamokuScore_TargetTestId.
                    return examineeScore_Exam / examTypePoint;
                }
            }            
        }



        /// <summary>
        /// 受験型の点数を取る
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal getExamTypeScorePercentage(DataTable dt)
        {
            // setOldExamList must run first so oldExamIDs and resultDataFactoryHt are filled; its
            // return value is not needed here because the null check below covers the case where
            // no sitting was found.
            this.setOldExamList();
           // 受験回数の情報を取得。(DataTable)
            long oldExamStep = returnNumOnly(dt.Rows[0][GetColumnName_OldExamNum()].ToString());
            if (this.oldExamIDs == null)
            {
                return decimal.Zero;
            }
            // Guards the index: oldExamIDs has four slots, so a step of 4 or more returns zero
            // instead of throwing.
            if (this.oldExamIDs.Length <= oldExamStep)
            {
                return decimal.Zero;
            }
            // 対象の受験回のDataunitIdを取得する
            long targetExamID = this.oldExamIDs[oldExamStep];
            // The selected sitting ID is handed on, and the ratio is computed against that
            // sitting's exam type.
            return this.getExamTypeScorePercentage_TargetExam(dt,targetExamID);


        }




        /// <summary>
        /// 前回模試の受験回情報を取得し、調べるメソッド
        /// 過去の模試と共通テストのexamIDを記録したリスト、過去の受験回のresultDataFactoryを記録した配列が作られる
        /// </summary>
        /// <returns></returns>
        public bool setOldExamList()
        {
            // The list is built only once: when oldExamIDs is already set the method returns true
            // without querying again, and when no flagged sitting exists for FolderID, oldExamIDs
            // stays null and false is returned, so the next call queries again.
            bool returnFlag = false;
            // リストがnullでないか確認
            if (this.oldExamIDs == null)
            {
                // 実力判定模試の受験回であることが確定したのでexamidを頼りに情報を取得
                DataRow[] examSortDr = this.examTypeds.Tables["tableName_oldExam"].Select("unitID = '" + FolderID.ToString()
                + "' AND checkCol = 'TRUE'", "dateCol DESC");
                // Step３の過去模試の回数を保存する
                if (examSortDr.Length == 0)
                {
                    // 保存する必要がないので終了
                    return returnFlag;
                }                
                // Only the first four sittings in date-descending order are kept; when fewer are
                // found, the remaining slots keep the default value 0.
                this.oldExamIDs = new long[4];
                // reultDataFactoryも帳につける
                this.resultDataFactoryHt = new Hashtable();
                // Examidをセットする
                int order = 0;
                // Each sitting gets its own ResultDataFactory, stored in resultDataFactoryHt under
                // its DATAUNITID, which is the key the lookups in the other methods use;
                // oldExamIDs keeps the same order as the sorted rows.
                for (int a = 0; a < examSortDr.Length; a++)
                {
                    long tempExamId = long.Parse(examSortDr[a]["DATAUNITID"].ToString());
                    this.oldExamIDs[order] = tempExamId;
                    // 受験回のDataunitEntity情報からsheetInfoを取得。
                    List<string> directoryNameList_all = new List<string>();

                    // Sheet types are collected over every child dataunit of the sitting so that
                    // the SheetInfoEntity built below covers all of its sheets.
                    foreach (long id in this.dataUnitEntity.GetAllChildDataunitIdList(tempExamId))
                    {
                        string directoryName = this.dataUnitEntity.GetOptionValue(id, "sheetType");
                        directoryNameList_all.Add(directoryName);
                        // もし、広域の得点開示用シートならば、部分名を追加する。
                        if (directoryName == "SN-0431")
                        {
                            // For that one sheet type the names with "L" and "R" appended are
                            // added alongside the base name, so the sheet info also includes the
                            // two partial sheets.
                            directoryNameList_all.Add(directoryName + "L");
                            directoryNameList_all.Add(directoryName + "R");
                        }
                    }
                    // Sheet info is created per sitting from that sitting's own name list, then
                    // handed to the factory, so each factory reads only its own sitting's sheets.
                    SheetInfoEntity sheetInfo_All = SheetInfoEntity.CreateSheetInfoEntity(this.connectionString_SheetInfo
                        , this.customSheetInfoDirectoryPath, directoryNameList_all, this.dbType_SheetInfo);
                    // 受験型の順番に作る為に何かしらの順番でresultDataFacotry.volとexamIdを記録しておかなくてはならない。
                    // この配列とexamIDの並び順を統一しているので、正確に取り出せる点数開示でのresultDataFactory
                    ResultDataFactory resultDataFactory_all = new ResultDataFactory(this.connectionString_Master, tempExamId, sheetInfo_All, this.dbType_Master, this.directoryPathDictionary, downloadDataEntity_GGLCLSRM);
                    // ハッシュテーブルに登録する
                    resultDataFactoryHt.Add(tempExamId, resultDataFactory_all);
                    // order counts stored sitting IDs; the break at the array length keeps the
                    // writes inside the four slots when more rows were returned.
                    order++;
                    if (order == this.oldExamIDs.Length)
                    {
                        break;
                    }
                }
                // true here means oldExamIDs now holds at least one sitting ID.
                returnFlag = true;
            }
            else
            {
                // An already built list counts as success without rebuilding anything.
                returnFlag = true;
            }
            return returnFlag;
        }


        /// <summary>
        /// 直近の結果を対象のテストから取得するメソッド
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="oldExamID"></param>
        /// <returns></returns>
        public decimal oldKamokuAve_TargetTest(DataTable dt, long oldExamID)
        {
            //------------------------------------
            // 対象の実力判定受験回を調べる。
            //------------------------------------
            // resultDataFactory中のexamidをキーに過去の受験回情報を取得する
            ResultDataFactory targetExamResultDataFactory_all = null;
            // resultDataFactoryHtに対象の試験IDが入る可能性があるか確認
            if ((this.resultDataFactoryHt != null) && (this.resultDataFactoryHt.Contains(oldExamID) == true))
            {
                // The Hashtable stores objects, so the entry is cast back to ResultDataFactory.
                targetExamResultDataFactory_all = ((ResultDataFactory)(this.resultDataFactoryHt[oldExamID]));
            }
            else if (this.resultDataFactory.GetParentDataunitId() == oldExamID)
            {
                targetExamResultDataFactory_all = this.resultDataFactory;
            }
            // Without a factory for the sitting no key table or score table can be reached, so
            // zero is returned.
            if (targetExamResultDataFactory_all == null)
            {
                return decimal.Zero;
            }
            // 対象テストの名称を取得する。ここからテストIDを取得する。
            string testName = this.GetTestName(dt);
            long targetTestId = 0;
            // The test is located in the key table of that sitting's dataunit entity by parent ID
            // and by the test name read from the sheet, so tests are matched across sittings by
            // name, not by ID.
            DataRow[] testDataDr = targetExamResultDataFactory_all.GetDataunitEntity().KeyDt.Select(
                    DataunitEntity.GetColumnName_KeyTable_ParentID() + " = '" + oldExamID.ToString()
                    + "' AND " + DataunitEntity.GetColumnName_keyTable_DataunitName() + " = '" + testName + "'");
            
            // Exactly one test with that name must exist under the sitting; none or several give
            // zero.
            if (testDataDr.Length == 1)
            {
                targetTestId = long.Parse(testDataDr[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
            }
            else
            {
                return decimal.Zero;
            }

            //対象テストの研特の得点が取得できるかを確認する
            decimal average_kamKuAve_older = this.GetAverage_0ldTest(dt, targetTestId, oldExamID);
            // A zero average is treated as missing data and returned as zero before any ratio is
            // formed.
            if (average_kamKuAve_older == decimal.Zero)
            {
                return decimal.Zero;
            }
            decimal point_kamokuAve_older = this.GetPoint_0ldTest(dt, targetTestId, oldExamID);
            // Zero full mark also returns zero, which keeps the division in the last line from
            // dividing by zero.
            if (point_kamokuAve_older == decimal.Zero)
            {
                return decimal.Zero;
            }

            // Returns a percentage: an average of 45 over a full mark of 60 gives 75.
            // GetAverage_0ldTest adds the average once per row of dt while the full mark is taken
            // once, so this example holds for a one-row dt.
            return (average_kamKuAve_older / point_kamokuAve_older) * 100;
        }



        /// <summary>
        /// 過去実力判定の全体集団科目平均が取得できるか確認する
        /// </summary>
        /// <returns></returns>
        public bool isExistOldKamkuData()
        {
            // 直近の過去実力判定模試の、科目の点数を取ってくる
            // 過去実力判定模試の受験回情報を取得する
            return this.setOldExamList();
        }
      
        /// <summary>
        /// 0924までの科目点数の元ネタ。
        /// 集団のなかの「科目」プロパティを見て、対象科目の受験者の平均点をとる
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal oldKamokuAve(DataTable dt)
        {
            // setOldExamList()がfalseを返した場合はデータベースの不備だろ
            this.setOldExamList();
            // 過去の実力判定の受験回取得
            // 受験回のimportRow
            long oldExamStep = returnNumOnly(dt.Rows[0][GetColumnName_OldExamNum()].ToString());
            // Null means setOldExamList found no flagged sitting for FolderID.
            if (this.oldExamIDs == null)
            {
                return decimal.Zero;
            }
            // The old-exam number from the first row must index one of the four slots; a larger
            // number returns zero rather than throwing.
            if (this.oldExamIDs.Length <= oldExamStep)
            {
                return decimal.Zero;
            }
            // 対象の受験回のDataunitIdを取得する
            long targetExamID = this.oldExamIDs[oldExamStep];
            // The chosen sitting ID is passed on, and the average percentage of the same-named
            // test in that sitting is returned.
            return this.oldKamokuAve_TargetTest(dt, targetExamID);
        }

        /// <summary>
        /// 過去の実力判定対象のテストから取ってくるバージョン
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="oldExamID"></param>
        /// <returns></returns>
        public decimal oldKamokuScore_TargetTestId(DataTable dt, long oldExamID)
        {
            //------------------------------------
            // 対象の実力判定受験回を調べる。
            //------------------------------------
            ResultDataFactory targetExamResultDataFactory_all = null;
            // resultDataFactoryHtに対象の試験IDが入る可能性があるか確認
            if ((this.resultDataFactoryHt != null) && (this.resultDataFactoryHt.Contains(oldExamID) == true))
            {
                // Same lookup as in the other methods: the past-sitting table first, then the
                // current factory when its parent dataunit ID matches.
                targetExamResultDataFactory_all = ((ResultDataFactory)(this.resultDataFactoryHt[oldExamID]));
            }
            else if (this.resultDataFactory.GetParentDataunitId() == oldExamID)
            {
                targetExamResultDataFactory_all = this.resultDataFactory;
            }
            if (targetExamResultDataFactory_all == null)
            {
                return decimal.Zero;
            }
            // 対象テストの名称を取得する。ここからテストIDを取得する。
            string testName = this.GetTestName(dt);
            // 氏名から生徒IDを取得する
            string examineeName = this.GetExamineeName(dt);
            // targetTestId is filled only from a single key-table match; every other case returns
            // before it is used.
            long targetTestId = 0;
           DataRow[] testDataDr = targetExamResultDataFactory_all.GetDataunitEntity().KeyDt.Select(
                    DataunitEntity.GetColumnName_KeyTable_ParentID() + " = '" + oldExamID.ToString()
                    + "' AND " + DataunitEntity.GetColumnName_keyTable_DataunitName() + " = '" + testName + "'");
         
            if (testDataDr.Length == 1)
            {
                targetTestId = long.Parse(testDataDr[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
            }
            else
            {
                return decimal.Zero;
            }
            // The examinee must be found again by name, because IDs differ between sittings.
            long targetExamineeId = 0;
            DataTable Table_template_old = targetExamResultDataFactory_all.GetExamineeDt();
            // A missing or empty examinee table means the student cannot be matched, giving zero.
            if (Table_template_old != null && Table_template_old.Rows.Count > 0)
            {
                // Matching is done with LINQ on the 氏名p column, comparing the string form of each
                // value with the name from the sheet.
                DataRow[] dr = Table_template_old.AsEnumerable()
                    .Where(row => row["氏名p"].ToString() == examineeName).ToArray();
                // Exactly one row with that name is required; duplicates or no match return zero.
                if (dr.Length == 1)
                {
                    targetExamineeId = long.Parse(dr[0][NamelistEntity.GetColumnName_displayDt_Id()].ToString());
                }
                else
                {
                    return decimal.Zero;
                }
            }
            else
            {
                return decimal.Zero;
            }

            //------------------------------
            //対象の受験回科目満点を取得する
            //------------------------------
            //対象テストの研特の得点が取得できるかを確認する
            decimal kamokuAll_Point = this.GetPoint_0ldTest(dt, targetTestId, oldExamID);
            // Zero full mark returns zero, so the percentage below never divides by zero.
            if (kamokuAll_Point == decimal.Zero)
            {
                return decimal.Zero;
            }

            // The score is read for the examinee ID found in the target sitting, not for the ID in
            // the current sheet.
            decimal examineeAll_Score = this.GetExamineeScore_oldTest(dt, targetTestId, oldExamID, targetExamineeId);
            // A zero score is treated as missing and returned as zero rather than as 0 percent of
            // the full mark.
            if (examineeAll_Score == decimal.Zero)
            {
                return decimal.Zero;
            }

            // Percentage of the full mark: 48 out of 60 gives 80. GetExamineeScore_oldTest adds
            // the score once per row of dt, so with several rows the numerator grows by that
            // factor.
            return (examineeAll_Score / kamokuAll_Point) * 100;
        }



        /// <summary>
        /// Same shape as oldKamokuAve: fill the sitting list, pick the sitting by the old-exam
        /// number in the first row, then delegate to oldKamokuScore_TargetTestId; zero is returned
        /// for a missing list or an out-of-range number.
        /// </summary>
        public decimal oldKamokuScore(DataTable dt)
        {
            this.setOldExamList();
            // 過去の実力判定の受験回取得
            // 受験回のimportRow
            long oldExamStep = returnNumOnly(dt.Rows[0][GetColumnName_OldExamNum()].ToString());
            if (this.oldExamIDs == null)
            {
                return decimal.Zero;
            }
            if (this.oldExamIDs.Length <= oldExamStep)
            {
                return decimal.Zero;
            }
            // 対象の受験回のDataunitIdを取得する
            long targetExamID = this.oldExamIDs[oldExamStep];
            return this.oldKamokuScore_TargetTestId(dt, targetExamID);
        }




        /// <summary>
        /// 02924までの過去の実力判定科目点数ゲットメソッド
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="oldtestId"></param>
        /// <param name="oldExamID"></param>
        /// <param name="oldexamineeId"></param>
        /// <returns></returns>
        public decimal GetExamineeScore_oldTest(DataTable dt, long oldtestId, long oldExamID, long oldexamineeId)
        {
            // The total starts at 0 and stays 0 when no row adds a score, which callers read as
            // missing data.
            decimal totalScore = 0;

            // 過去の実力判定模試の受験回情報を取得する
            ResultDataFactory targetExamResultDataFactory_all = null;
            // resultDataFactoryHtに対象の試験IDが入る可能性があるか確認
            if ((this.resultDataFactoryHt != null) && (this.resultDataFactoryHt.Contains(oldExamID) == true))
            {
                targetExamResultDataFactory_all = ((ResultDataFactory)(this.resultDataFactoryHt[oldExamID]));
            }
            else if (this.resultDataFactory.GetParentDataunitId() == oldExamID)
            {
                targetExamResultDataFactory_all = this.resultDataFactory;
            }
            // No factory for the sitting leaves nothing to read, so zero is returned.
            if (targetExamResultDataFactory_all == null)
            {
                return decimal.Zero;
            }
            // 過去実力判定テストから給う、得点を取得
            DataTable testScoreDt_oldKamokuAve2 = null;
            // The loop body does not read dr: each row of dt fetches the same score table and the
            // same examinee, so the result is the examinee's score multiplied by the number of
            // rows.
            foreach (DataRow dr in dt.Rows)
            {
                testScoreDt_oldKamokuAve2 = targetExamResultDataFactory_all.GetTestScoreDataTable(oldtestId);
                // A missing score table for the test skips the row, so that row adds nothing.
                if (testScoreDt_oldKamokuAve2 == null)
                {
                    continue;
                }
                    decimal examineeScore;
                examineeScore = 0;
                // The DataView filters the score table on the ID column with a numeric comparison
                // against the examinee ID, limited to current rows.
                using (DataView dv = new DataView(testScoreDt_oldKamokuAve2, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + oldexamineeId.ToString(), "", DataViewRowState.CurrentRows))
                {
                    // 生徒IDで検索しているので本来は1になる
                    if (dv.Count != 1)
                    {
                        // When the examinee is missing or appears more than once, that row adds
                        // nothing instead of aborting the whole sum.
                        continue;
                    }
                        string examineeScore_str = dv[0][TestScoreDtCreator.GetColumnNameScore()].ToString();
                        // TryParse leaves examineeScore at 0 when the text is not a number, so an
                        // empty score counts as zero.
                        decimal.TryParse(examineeScore_str, out examineeScore);
                }
                    //古い実力判定分も加算する
                    totalScore +=examineeScore;

            }
            return totalScore;
        }



        /// <summary>
        /// 受け取ったDatatableのシートと同じ点数開示問いの平均点を取る
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetAverage_0ldTest(DataTable dt, long oldTestID, long oldExamID)
        {
            // The total is 0 when no row yields an average, and oldKamokuAve_TargetTest reads that
            // as missing data.
            decimal totalavg = 0;
            // 過去の実力判定模試の受験回情報を取得する
            ResultDataFactory targetExamResultDataFactory_all = null;
            // resultDataFactoryHtに対象の試験IDが入る可能性があるか確認
            if ((this.resultDataFactoryHt != null) && (this.resultDataFactoryHt.Contains(oldExamID) == true))
            {
                targetExamResultDataFactory_all = ((ResultDataFactory)(this.resultDataFactoryHt[oldExamID]));
            }
            else if (this.resultDataFactory.GetParentDataunitId() == oldExamID)
            {
                targetExamResultDataFactory_all = this.resultDataFactory;
            }
            if (targetExamResultDataFactory_all == null)
            {
                return decimal.Zero;
            }
            // 全科目平均を取得する
            DataTable testScoreDt_oldKamokuAve2 = null;
            // As in GetExamineeScore_oldTest, every row of dt recomputes the same average, so the
            // result is that average times the number of rows.
            foreach (DataRow dr in dt.Rows)
            {
                testScoreDt_oldKamokuAve2 = targetExamResultDataFactory_all.GetTestScoreDataTable(oldTestID);
                if (testScoreDt_oldKamokuAve2 == null)
                {
                    continue;
                }
                // 総合得点が入っている
                    object oldExamKamokuAve = testScoreDt_oldKamokuAve2.Compute("Avg([" + TestScoreDtCreator.GetColumnNameScore() + "])", "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true.ToString() + "'");
                    // DBNull means no examinee with data, so nothing is added for that row.
                    if (oldExamKamokuAve is DBNull == false)
                    {
                        totalavg += (decimal)oldExamKamokuAve;
                    }
            }
            return totalavg;
        }


        /// <summary>
        /// 平均を取る対象のテストスコアテーブルから、平均満点を取る
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="oldTestID"></param>
        /// <param name="oldExamID"></param>
        /// <returns></returns>
        public decimal GetPoint_0ldTest(DataTable dt, long oldTestID, long oldExamID)
        {
            // 過去の実力判定模試の受験回情報を取得する
            ResultDataFactory targetExamResultDataFactory_all = null;
            // resultDataFactoryHtに対象の試験IDが入る可能性があるか確認
            if ((this.resultDataFactoryHt != null) && (this.resultDataFactoryHt.Contains(oldExamID) == true))
            {
                // The past-sitting factory is preferred; the current factory is used only when its
                // parent dataunit ID is the requested sitting.
                targetExamResultDataFactory_all = ((ResultDataFactory)(this.resultDataFactoryHt[oldExamID]));
            }
            else if (this.resultDataFactory.GetParentDataunitId() == oldExamID)
            {
                targetExamResultDataFactory_all = this.resultDataFactory;
            }
            if (targetExamResultDataFactory_all == null)
            {
                return decimal.Zero;
            }

            // 科目満点を取得　ちなみに、測定１と測定２があるテストでも、受け取れる/
            // 対象のオブジェクトを取得し、受け取る
            QuestionSettingEntity temp_questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(oldTestID, targetExamResultDataFactory_all.GetQuestionSettingEntityList());
            // Without a question setting for the test there is no full mark, and zero is returned,
            // which callers treat as missing.
            if (temp_questionSettingEntity == null)
            {
                return decimal.Zero;
            }

            //ちゃんと大問選択になっているかどうか
            DataRow[] option_isBigQuestionChoice = this.dataUnitEntity.OptionDt.Select("DATAUNITID =" + oldTestID.ToString() + " AND DATAUNITOPTIONNAME = 'isBigQuestionChoice'");
            // The big-question-choice flag is read from this.dataUnitEntity options, not from the
            // sitting's factory, keyed by test ID; the flag counts as on only when its value text
            // is exactly "True".
            if (option_isBigQuestionChoice.Length != 0)
            {
                if (option_isBigQuestionChoice[0]["DATAUNITOPTIONTYPE"].ToString() == "True")
                {
                    // 該当テストが大問選択だったら
                    DataRow[] option_perfectScore = this.dataUnitEntity.OptionDt.Select("DATAUNITID =" + oldTestID.ToString() + " AND DATAUNITOPTIONNAME = 'perfectScore'");
                    // With the flag on, the full mark is the test's perfectScore option instead of
                    // the question setting's PointAllocation; the first matching option row is
                    // used.
                    return decimal.Parse(option_perfectScore[0]["DATAUNITOPTIONTYPE"].ToString());
                }
            }
            // そうでなければ、設問満点
            return temp_questionSettingEntity.PointAllocation;
        }



        /// <summary>
        /// このクラスが国語というジャンルの科目を作者が作る時に大活躍する関数
        /// 指定したContentRowのbunya_numを設定する
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="dt"></param>
        public void kamokuCountUp(long testId, DataTable dt)
        {
            //試験IDから科目情報を受け取る
            DataRow[] option_kamokuName = this.resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID = '" + testId.ToString() + "' AND DATAUNITOPTIONNAME = '科目'");
            // Tests without a 科目 option are left unchanged and do not touch the counter.
            if (option_kamokuName.Length != 0)
            {
                // Only the first 科目 option row is read.
                string kamoku = option_kamokuName[0]["DATAUNITOPTIONTYPE"].ToString();
                // An empty category from getKamokuBunya leaves dt and the counter untouched.
                string bunya = this.getKamokuBunya(testId);
                if (bunya != "")
                {
                    for (int a = 0; a < dt.Rows.Count; a++)
                    {
                        // Every row gets the category name before GetCategoryItemCount_SelID runs,
                        // because that method reads the name back from the first row.
                        dt.Rows[a][columnName_TestCategoryName] = bunya;
                    }
                    // bunyaNumを取得し、同じ科目のテストがあった場合、bunyaNumを１プラスする
                    int bunyaCount = this.GetCategoryItemCount_SelID(dt, testId);
                    // Only tests whose subject is 国語 move the shared counter that checkSetBunya
                    // and setBunyaNum read.
                    if (kamoku == "国語")
                    {
                        // The counter rises by one per call while it differs from the item count
                        // of this test: with a count of 3 and a counter at 0, three calls bring it
                        // to 3 and later calls leave it there.
                        if (bunyaCount != this.kokugoKamokuCount)
                        {
                            this.kokugoKamokuCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 自作分野のbunyaNum提示。
        /// </summary>
        /// <returns></returns>
        public int GetCategoryItemCount_SelID(DataTable dt, long testId)
        {
            // The category name comes from the first row, as written by kamokuCountUp.
            string bunyaName = dt.Rows[0][columnName_TestCategoryName].ToString();
            // The question setting for the test is taken from the current resultDataFactory, so
            // testId must belong to the current sitting.
            QuestionSettingEntity questionSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList());
            // 内容分析の大分類を設定するためのメソッド
            string bunya = ArgumentConverter.ConvertQuestionCategory(bunyaName, QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, this.resultDataFactory.GetQuestionSettingEntityList()));
            // ConvertQuestionCategory maps the name against the test's question setting; an empty
            // result means no matching category, and 0 is returned.
            if (string.IsNullOrEmpty(bunya))
            {
                return 0;
            }
            // The item count comes from CategoryItemOrderEntity built from the question setting
            // and the converted category.
            CategoryItemOrderEntity sortEntity = new CategoryItemOrderEntity(questionSettingEntity, bunya);
            return sortEntity.CategoryItemCount;
        }
        
        /// <summary>
        /// 国語なら科目が複数あるかを判定し、
        /// この科目が重複しているなら科目の再計算のみを行うようにする
        /// 内容別では点数に全科目情報があるのでなくていいようにしてある
        /// </summary>
        /// <param name="testId"></param>
        /// <returns></returns>
        public bool checkSetBunya(long testId)
        {
            // 広域用
            // 中学国語は含まない
                DataRow[] option_kamokuName = this.resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID = '" + testId.ToString() + "' AND DATAUNITOPTIONNAME = '科目'");
                // Without a 科目 option the test is not treated as Japanese, and false is returned.
                if (option_kamokuName.Length == 0)
                {
                    return false;
                }
                string kamoku = option_kamokuName[0]["DATAUNITOPTIONTYPE"].ToString();
                // True only for a 国語 test after kamokuCountUp has raised kokugoKamokuCount above
                // 0; every other subject gives false.
                if (kamoku == "国語" && this.kokugoKamokuCount > 0)
                {
                    return true;
                }
            return false;
        }

        /// <summary>
        /// 国語で複数の文章を取り扱う科目時の整理に使用する
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="testId"></param>
        /// <returns></returns>
        public System.Data.DataTable setBunyaNum(DataTable dt, long testId)
        {
            // The two category columns are created as a pair, depending only on whether the name
            // column exists.
            if (dt.Columns.Contains(columnName_TestCategoryName) == false)
            {
                dt.Columns.Add(columnName_TestCategoryName, typeof(string));
                dt.Columns.Add(columnName_TestCategoryItemName, typeof(string));
            }

            //textDtの中は編集し放題。dtのほうを編集しよう
            string bunya = this.getKamokuBunya(testId);
            // Rows are edited in place and the same table is returned.
            for (int a = 0; a < dt.Rows.Count; a++)
            {
                dt.Rows[a][columnName_TestCategoryName] = bunya;
                // Item names take the form category + "_" + current kokugoKamokuCount, so a
                // category A with the counter at 2 becomes "A_2"; GetTestID_Sougou_re later reads
                // a number from this column to pick a test by position.
                dt.Rows[a][columnName_TestCategoryItemName] = bunya + "_" + this.kokugoKamokuCount.ToString();
            }
            return dt;

        }



    /// <summary>
    /// 総合成績の項目に対して、
    /// データユニット情報（TESTだけでなく親データユニットの情報、科目、ページ、何番目のシートか等）で
    /// 総合成績の項目に該当する対象の受験回のテストを取得するメソッド
    /// </summary>
    /// <param name="dtOrig"></param>
    /// <returns></returns>
    public string GetTestID_Sougou(DataTable dtOrig)
        {
            long[] multipleExams = this.getExamIDlist(this.parentDataunitId);

            // parentExamIdではなく、過去の受験回も含めれるようにする
            //parentDataunitIdから受験回→E受験型とするのは対象ExamIdではできない→新規のexamTypedsで受験型の
            //インポートが必要になった。
            string title = dtOrig.Rows[0]["Kamoku"].ToString();
            // Candidate tests come from the output-pattern rows of the parent dataunit, checked in
            // table order; the first test whose 科目 option equals the first row's Kamoku is
            // returned.
            System.Data.DataRow[] temp_testId = this.examTypeds.Tables["tableName_outPutPattern"].Select("unitID = '" + this.parentDataunitId.ToString() + "'");
            // まず、受験回→結果フォルダID→結果フォルダID内のテスト→テストのオプション情報からdt.RowCommon[0]["科目"]を的当てする
            for (int tI = 0; tI < temp_testId.Length; tI++)
            {
                // Output-pattern rows without a テストID are skipped.
                if (temp_testId[tI]["テストID"].ToString() != "")
                {
                    long testId = long.Parse(temp_testId[tI]["テストID"].ToString());
                    DataRow[] option_kamokuName = this.resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID =" + testId.ToString() + " AND DATAUNITOPTIONNAME = '科目'");
                    // Only the first 科目 option row of each test is compared.
                    string findkamoku = option_kamokuName[0]["DATAUNITOPTIONTYPE"].ToString();
                        if (title == findkamoku)
                        {
                        // 科目が「左以外の科目」の場合のみ 広域循環シートに対応する
                            if (title == "左以外の科目")
                            {
                                // For that subject a test only matches when one of its sheetType
                                // options equals the sheetType in the first row; otherwise the
                                // search goes on with the next pattern row.
                                string sheetTyep = dtOrig.Rows[0]["sheetType"].ToString();
                                DataRow[] option_sheetType = this.resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID =" + testId.ToString() + " AND DATAUNITOPTIONNAME = 'sheetType'");
                            for (int c = 0; c < option_sheetType.Length; c++)
                            {
                                if (option_sheetType[c]["DATAUNITOPTIONTYPE"].ToString() == sheetTyep)
                                {
                                    // 科目、シートに該当するテストのみ返す
                                    return testId.ToString();
                                }
                            }
                        }
                        else
                        {
                            // For every other subject the subject match alone decides, and the
                            // first matching test in table order is returned.
                            return testId.ToString();
                        }
                    }
                }
            }
        // "-" is the not-found marker; every Sougou method checks for it before parsing the ID.
        return "-";
    }
    


        /// <summary>
        /// 総合成績に表示させるべきテストを取得する。
        /// こっちは広域シート対応
        /// </summary>
        /// <param name="dtOrig"></param>
        /// <returns></returns>
        public string GetTestID_Sougou_re(DataTable dtOrig)
    {
            // 全ての受験回のExamIdを配列に保持
            long[] multipleExams = this.getExamIDlist(this.parentDataunitId);

            // 広域シートの対象シートはNumが0だけじゃなく1もある為、TestCategoryItemは修正した。
            int bunya_1 = returnNumOnly(dtOrig.Rows[0][columnName_TestCategoryItemName].ToString());

            // まず、受験回→結果フォルダID→結果フォルダID内のテスト→テストのオプション情報からdt.RowCommon[0]["科目"]を的当てする
            System.Data.DataRow[] temp_testId = this.examTypeds.Tables["tableName_outPutPattern"].Select("unitID = '" + this.parentDataunitId.ToString() + "'");
            // 理論上ありえないけどもしbunyaNumの数よりテストリストの数が少なかったら何も考えてない値を返す
            if (temp_testId.Length <= bunya_1)
            {
                // The number read by returnNumOnly from the category item name is used as a
                // zero-based index into the output-pattern rows, so 0 picks the first row; an
                // index past the end returns "-".
                return "-";
            }
            // 対象テストを返す

            return temp_testId[bunya_1]["テストID"].ToString();
        }

        /// <summary>
        /// Returns the full mark of the Sougou test as text. PointAllocation is added once per row
        /// of dt, so two rows with an allocation of 100 give "200"; a big-question-choice test
        /// returns its perfectScore option at once instead.
        /// </summary>
        public string GetPointAllocation_Tests_sougou(DataTable dt)
    {
        string testt_UserArgument = this.GetTestID_Sougou(dt);
            string testId = testt_UserArgument;
            // The test ID string is parsed on each row below, so the "-" marker must be caught
            // first.
            if(testId == "-")
            {
                return "-";
            }

            decimal pointAll = 0;
        foreach (DataRow dr in dt.Rows)
        {
                // The question setting is fetched from the current resultDataFactory with the same
                // test ID on every row.
                QuestionSettingEntity targetEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(long.Parse(testId), this.resultDataFactory.GetQuestionSettingEntityList());
                if (targetEntity == null)
                {
                    // A row whose test has no question setting adds nothing.
                    continue;
                }
                //ちゃんと大問選択になっているかどうか
                DataRow[] option_isBigQuestionChoice = this.dataUnitEntity.OptionDt.Select("DATAUNITID =" + testId + " AND DATAUNITOPTIONNAME = 'isBigQuestionChoice'");
                if (option_isBigQuestionChoice.Length != 0)
                {
                    // The flag counts as on only for the exact text "True".
                    if (option_isBigQuestionChoice[0]["DATAUNITOPTIONTYPE"].ToString() == "True")
                    {
                        // 該当テストが大問選択だったら
                        DataRow[] option_perfectScore = this.dataUnitEntity.OptionDt.Select("DATAUNITID =" + testId + " AND DATAUNITOPTIONNAME = 'perfectScore'");
                        decimal PointAllocation_bigQuestionChoice = decimal.Parse(option_perfectScore[0]["DATAUNITOPTIONTYPE"].ToString());
                        // 大問選択の場合は、該当の点数を返して終了する
                        return PointAllocation_bigQuestionChoice.ToString();
                    }
                }
                // Only reached when the test is not big-question-choice.
                pointAll = pointAll + targetEntity.PointAllocation;
            }
            return pointAll.ToString();
    }

        /// <summary>
        /// 総合成績の対象テストの平均点を取得する
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetAverage_Tests_Sougou(DataTable dt)
        {
            decimal averageAll = 0;
            string testt_UserArgument = this.GetTestID_Sougou(dt);
            string testId = testt_UserArgument;
            if(testId == "-")
            {
                return "-";
            }
            // The average uses the current sitting's score table for the chosen test.
            DataTable testScoreDt = this.resultDataFactory.GetTestScoreDataTable(long.Parse(testId));
            if (testScoreDt == null)
            {
                return "-";
            }
            // Average of the score column over rows whose exists-examinee flag is "True"; DBNull
            // when no such row exists.
            object oldExamKamokuAve = testScoreDt.Compute("Avg([" + TestScoreDtCreator.GetColumnNameScore() + "])", "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true.ToString() + "'");
            if (oldExamKamokuAve is System.DBNull == false)
            {
                averageAll = averageAll + (decimal)oldExamKamokuAve;
            }
            else
            {
                // No examinee with data gives "-" rather than an average of 0.
                return "-";
            }

            return averageAll.ToString();
        }


        /// <summary>
        /// Returns, as text, the highest score among attending examinees of the Sougou test, or "-"
        /// when the test is not used or nobody attends.
        /// </summary>
        public string GetMaximumScore_Tests_Sougou(DataTable dt)
        {
            decimal maxAll = 0;
            string testt_UserArgument = this.GetTestID_Sougou(dt);
            string testId = testt_UserArgument;
            if(testId == "-")
            {
                return "-";
            }
            // Work happens on a copy so the examinee ID column written below never changes the
            // caller's table.
            DataTable dtCopy = dt.Copy();
            bool use = false;
            // A test that checkTestUsed rejects has no maximum to show.
            if (this.checkTestUsed(long.Parse(testId)) == false)
            {
                return "-";
            }

            // Only examinees listed as attending the test are visited.
            List<long> getExamineeTestExamineeIdList = this.GetExamineeTestIdList_Attending(long.Parse(testId));
            // 配列初期化
            if (dtCopy.Columns.Contains(ReportItemCreator.columnName_ExamineeId) == false)
            {
                // The ID column is added only when missing, so the copy can hold the examinee
                // written below.
                dtCopy.Columns.Add(ReportItemCreator.columnName_ExamineeId);
            }
            // 出席ＩＤをそれぞれのベースにしてを取得進める。
            foreach (long examineeTestExamineeId in getExamineeTestExamineeIdList)
            {
                // 出席ＩＤを配列に一通り入れる。
                foreach (DataRow dr in dtCopy.Rows)
                {
                    // Every row of the copy gets the same attending ID, so
                    // GetExamineeScore_IDTests, which receives the copy, sees that examinee in
                    // every row.
                    dr[ReportItemCreator.columnName_ExamineeId] = examineeTestExamineeId;
                }
                foreach (DataRow dr in dtCopy.Rows)
                {
                    long examineeId = long.Parse(dr[ReportItemCreator.columnName_ExamineeId].ToString());
                    // Attendance is checked per row, and only attending examinees contribute a
                    // score.
                    bool attendance = this.getExamineeAttendance(long.Parse(testId), examineeId);
                    if (attendance == true)
                    {
                        use = true;
                        // The running maximum starts at 0, so the returned value is never below 0.
                        maxAll = Math.Max(maxAll, this.GetExamineeScore_IDTests(dtCopy, long.Parse(testId)));
                    }
                }
            }
            // use stays false when no attendance check passed, and "-" replaces the initial 0.
            if (use == false)
            {
                return "-";
            }
            return maxAll.ToString();
        }



        public string GetMinimumScore_Tests_Sougou(DataTable dt)
        {
            // Starting at decimal.MaxValue lets the first attending score always replace it; the
            // use flag keeps that starting value from being returned.
            decimal minAll = decimal.MaxValue;
            string testt_UserArgument = this.GetTestID_Sougou(dt);
            string testId = testt_UserArgument;
            if(testId == "-")
            {
                return "-";
            }
            DataTable dtCopy = dt.Copy();
            bool use = false;
            if (this.checkTestUsed(long.Parse(testId)) == false)
            {
                return "-";
            }
            List<long> getExamineeTestExamineeIdList = this.GetExamineeTestIdList_Attending(long.Parse(testId));
            // 配列初期化
            if (dtCopy.Columns.Contains(ReportItemCreator.columnName_ExamineeId) == false)
            {
                // As in the maximum, the copy gets an ID column so each attending examinee can be
                // written into it.
                dtCopy.Columns.Add(ReportItemCreator.columnName_ExamineeId);
            }
            // 出席ＩＤをそれぞれのベースにしてを取得進める。
            foreach (long examineeTestExamineeId in getExamineeTestExamineeIdList)
            {
                // 出席ＩＤを配列に一通り入れる。
                foreach (DataRow dr in dtCopy.Rows)
                {
                    dr[ReportItemCreator.columnName_ExamineeId] = examineeTestExamineeId;
                }
                foreach (DataRow dr in dtCopy.Rows)
                {
                    long examineeId = long.Parse(dr[ReportItemCreator.columnName_ExamineeId].ToString());
                    bool attendance = this.getExamineeAttendance(long.Parse(testId), examineeId);
                    if (attendance == true)
                    {
                        use = true;
                        // Scores come from GetExamineeScore_IDTests on the copy that holds the
                        // current examinee in every row.
                        minAll = Math.Min(minAll, this.GetExamineeScore_IDTests(dtCopy, long.Parse(testId)));
                    }
                }
            }
            if (use == false)
            {
                return "-";
            }
            return minAll.ToString();
        }


        /// <summary>
        /// Returns, as text, the standard deviation of the attending examinees' scores around the
        /// Sougou test average, or "-" when the test, the average or the attendees are missing.
        /// </summary>
        public string GetStandardDiviation_Tests_Sougou(DataTable dt)
        {
            string testt_UserArgument = this.GetTestID_Sougou(dt);
            string testId = testt_UserArgument;
            if(testId == "-")
            {
                return "-";
            }
            // まず、配列に受け取った科目平均を受け取る
            // 単体でも使う為、テスト平均の取得もここで行う
            string average_per_attendeedSougouexam = this.GetAverage_Tests_Sougou(dt);
            // Without an average there is nothing to take deviations from.
            if (average_per_attendeedSougouexam == "-")
            {
                return "-";
            }
            // The average string produced by GetAverage_Tests_Sougou is parsed back to a decimal
            // for the sums below.
            decimal sougou_avarage = decimal.Parse(average_per_attendeedSougouexam);

            DataTable dtCopy = dt.Copy();
            // Removing and re-adding the examinee ID column gives the copy an empty ID column
            // whatever dt held; the other Sougou methods only add it when it is missing.
            if (dtCopy.Columns.Contains(ReportItemCreator.columnName_ExamineeId) == true)
            {
                dtCopy.Columns.Remove(ReportItemCreator.columnName_ExamineeId);
                dtCopy.Columns.Add(ReportItemCreator.columnName_ExamineeId);
            }
            else
            {
                dtCopy.Columns.Add(ReportItemCreator.columnName_ExamineeId);
            }

            decimal variance = 0;
            if (this.checkTestUsed(long.Parse(testId)) == false)
            {
                return "-";
            }
            // その受験回の対象テストの「テスト」の情報を全取得する
            List<long> getOrigExamineeExamineeIdList = this.GetExamineeTestIdList_Attending(long.Parse(testId));
            // ninnzuu counts one per row per attending examinee, the same unit in which squared
            // differences are added.
            int ninnzuu = 0;
            // 配列初期化
            // 出席ＩＤをそれぞれのベースにしてを取得進める。
            foreach (long examineeExamineeId in getOrigExamineeExamineeIdList)
            {
                // 出席ＩＤを配列に一通り入れる。
                foreach (DataRow dr in dtCopy.Rows)
                {
                    dr[ReportItemCreator.columnName_ExamineeId] = examineeExamineeId;
                }
                foreach (DataRow dr in dtCopy.Rows)
                {
                    long examineeId = long.Parse(dr[ReportItemCreator.columnName_ExamineeId].ToString());
                    bool attendance = this.getExamineeAttendance(long.Parse(testId), examineeId);
                    if (attendance == true)
                    {
                        decimal sheetScore = this.GetExamineeScore_IDTests(dtCopy, long.Parse(testId));
                        // The mean comes from GetAverage_Tests_Sougou over rows flagged in the
                        // score table, while the deviations use the attending examinees listed
                        // here.
                        decimal tempScore = sheetScore - sougou_avarage;
                        tempScore = tempScore * tempScore;
                        variance = variance + tempScore;
                        ninnzuu++;
                    }
                }
            }
            // With no attending examinee the count is 0, and "-" is returned before dividing.
            if (ninnzuu == 0)
            {
                return "-";
            }
            // Divides by the count, not count minus one, giving the population standard deviation:
            // scores 60 and 80 with an average of 70 give (100+100)/2 = 100 and a result of 10.
            // The value is formatted from a double.
            return Math.Sqrt((double)variance / (double)ninnzuu).ToString();
        }


        /// <summary>
        /// 総合成績の項目に対して、
        /// 対象の受験回の受験回のテストの受験者数のテスト情報を取得するメソッド
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeCount_Tests_Sougou(DataTable dt)
        {
            string testt_UserArgument = this.GetTestID_Sougou(dt);
            string testId = testt_UserArgument;
            if(testId == "-")
            {
                return "-";
            }
            DataTable dtCopy = dt.Copy();
            int useCount = 0;
            if (this.checkTestUsed(long.Parse(testId)) == false)
            {
                return "-";
            }

            // 偏差値の計算に使用するTestScoreDtの列を初期化
            if (dtCopy.Columns.Contains(ReportItemCreator.columnName_ExamineeId) == false)
            {
                // The ID column is added so each attending examinee can be written into the copy.
                dtCopy.Columns.Add(ReportItemCreator.columnName_ExamineeId);
            }
            // Only examinees listed as attending the test are visited, and attendance is checked
            // again per row.
            List<long> getExamineeTestExamineeIdList = this.GetExamineeTestIdList_Attending(long.Parse(testId));
            // 配列初期化
            // 出席ＩＤをそれぞれのベースにしてを取得進める。
            foreach (long examineeTestExamineeId in getExamineeTestExamineeIdList)
            {
                // 出席ＩＤを配列に一通り入れる。
                foreach (DataRow dr in dtCopy.Rows)
                {
                    dr[ReportItemCreator.columnName_ExamineeId] = examineeTestExamineeId;
                }
                foreach (DataRow dr in dtCopy.Rows)
                {
                    long examineeId = long.Parse(dr[ReportItemCreator.columnName_ExamineeId].ToString());
                    bool attendance = this.getExamineeAttendance(long.Parse(testId), examineeId);
                    if (attendance == true)
                    {
                        useCount++;
                    }
                }
            }
            // useCount grows by one per row of dt for each attending examinee, so for a one-row dt
            // it equals the number of attending examinees.
            return useCount.ToString();
        }




        /// <summary>
        /// 総合成績の項目に対して、
        /// 対象の受験回のテストの受験者の得点を取得するメソッド
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeScore_Tests_Sougou(DataTable dt)
    {
            //総合成績で目的科目のテストIDが複数あった場合を考えておく。
        string testt_UserArgument = this.GetTestID_Sougou(dt);
            string testId = testt_UserArgument;
            if(testId == "-")
            {
                return "-";
            }
        // -1 is only a start value; every row overwrites it with its own examinee ID.
        long kakusei = -1;
        decimal studentScore_all = 0;
        // Every row must carry an examinee ID in the examinee ID column, and the scores of all
        // rows are summed.
        foreach (DataRow dr in dt.Rows)
        {
            // scoreDtが取ってこれているか確認する用のデータ
            DataTable scoreDt_all = this.resultDataFactory.GetTestScoreDataTable(long.Parse(testId));
            // A missing score table means no score can be shown, so "-" is returned.
            if (scoreDt_all == null)
            {
                return "-";
            }
            kakusei = long.Parse(dr[ReportItemCreator.columnName_ExamineeId].ToString());
            // Absence returns "-" rather than 0, so students who did not sit the test show no
            // score.
            if (this.getExamineeAttendance(long.Parse(testId), kakusei) == false)
            {
                return "-";
            }

             decimal sheetScore_all;
             sheetScore_all = 0;
             using (DataView dv = new DataView(scoreDt_all, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + kakusei.ToString(), "", DataViewRowState.CurrentRows))
             {
                  // 生徒IDで検索しているので本来は1になる
                  if (dv.Count != 1)
                  {
                      // The examinee must appear exactly once in the score table; otherwise the
                      // whole result is "-".
                      return "-";
                  }
                 string sheetScore_str_all = dv[0][TestScoreDtCreator.GetColumnNameScore()].ToString();
                 // TryParse leaves the score at 0 when the text is not a number.
                 decimal.TryParse(sheetScore_str_all, out sheetScore_all);
             }

             studentScore_all = studentScore_all + sheetScore_all;
        }
        return studentScore_all.ToString();
    }



        /// <summary>
        /// 総合成績の項目に対して、
        /// 対象の受験回の受験者の得点を取得するメソッド
        /// じこさいてんがっかだけちょっと違う
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeScore_Tests_Sougou_jikosaiten(DataTable dt)
        {
            //総合成績で目的科目のテストIDが複数あった場合を考えておく。
            //parentDataunitIdからテストを取得する、わあい！
            string testid = this.parentDataunitId.ToString();
            // The subject name in Kamoku of the first row selects the score column in
            // jikosaitenScore.
            string bunya = dt.Rows[0]["Kamoku"].ToString();
            // Only the first row's examinee is scored.
            long testExamineeid = long.Parse(dt.Rows[0][ReportItemCreator.columnName_ExamineeId].ToString());
            // The parent dataunit ID is passed where jikosaitenScore expects a test ID, so scores
            // come from the parent dataunit's score table.
            return this.jikosaitenScore(testid, bunya, testExamineeid);
        }


        /// <summary>
        /// 自己採点が個人単位だけど
        /// 総合成績にも関わるから作った感じ
        /// </summary>
        /// <param name="testId"></param>
        /// <param name="kamoku"></param>
        /// <param name="examineeId"></param>
        public string jikosaitenScore(string testId,string kamoku,long examineeId)
        {
            decimal studentScore_all = 0;

            // scoreDtが取ってこれているか確認する用のデータ
            DataTable scoreDt_all = this.resultDataFactory.GetScoreDataTable(long.Parse(testId));
            // A missing score table gives "-".
            if (scoreDt_all == null)
            {
                return "-";
            }
            decimal sheetScore_all;
                sheetScore_all = 0;
            using (DataView dv = new DataView(scoreDt_all, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId.ToString(), "", DataViewRowState.CurrentRows))
            {
                // 生徒IDで検索しているので本来は1になる
                if (dv.Count != 1)
                {
                    // The examinee must appear exactly once; otherwise "-".
                    return "-";
                }
                // The score is read from the column named by kamoku, so the score table needs a
                // column with that subject name.
                string sheetScore_str_all = dv[0][kamoku].ToString();
                // Empty text and "-1" both mean no score and give "-" rather than 0.
                if (sheetScore_str_all == "" || sheetScore_str_all == "-1")
                {
                    return "-";
                }
                decimal.TryParse(sheetScore_str_all, out sheetScore_all);
            }
            studentScore_all = studentScore_all + sheetScore_all;
            return studentScore_all.ToString();
        }

        /// <summary>
        /// 総合成績の項目に対して、
        /// 対象の受験回のテストの受験者の順位を取得するメソッド
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeRank_Tests_Sougou(DataTable dt)
    {
        string testt_UserArgument = this.GetTestID_Sougou(dt);
            string testId = testt_UserArgument;
            if(testId == "-")
            {
                return "-";
            }
            List<long> testIdlist = new List<long>();
        // データユニットエンティティから該当するテスト情報を取ってくる→rankはそのままでは使えない
            foreach (DataRow dr in dt.Rows)
            {
                // ConvertTest resolves the test for the label "テスト1"; one entry is added per row
                // of dt, all for the same test.
                testIdlist.Add(ArgumentConverter.ConvertTest(long.Parse(testId), "テスト1", this.resultDataFactory.GetDataunitEntity()));
            }
            DataTable rankDt = null;
            // With a property column present, ranking is limited by an examinee property: the
            // property name is converted against the name lists, its value is taken from the first
            // row, and both must be non-empty or "-" is returned.
            if (dt.Columns.Contains(ReportItemCreator.columnName_ExamineePropertyName))
            {
                string user_argument_generic_property_unConverted = dt.Rows[0][ReportItemCreator.columnName_ExamineePropertyName].ToString();

                string user_argument_generic_property = ArgumentConverter.ConvertNamelistProperty(user_argument_generic_property_unConverted, this.resultDataFactory.GetNamelistEntityList(), this.resultDataFactory.GetExamineeDt());

                // プロパティが取れない場合は終了
                if (string.IsNullOrEmpty(user_argument_generic_property))
                {
                    return "-";
                }
                // プロパティ情報を集める
                string userArgument_jugemValue = string.Empty;
                // The clone copies dt's schema only, so ImportRow adds exactly the first row and
                // GetExamineePropertyValue sees a one-row table.
                using (DataTable tempdt = dt.Clone())
                {
                    tempdt.ImportRow(dt.Rows[0]);
                    userArgument_jugemValue = this.GetExamineePropertyValue(tempdt);
                }
                if (string.IsNullOrEmpty(userArgument_jugemValue))
                {
                    return "-";
                }
                // The rank table is built only over examinees whose converted property has the
                // value read above.
                rankDt = this.resultDataFactory.GetTestRankDt(testIdlist, user_argument_generic_property, userArgument_jugemValue);
            }
            else
            {
                // Without a property column the rank table covers all examinees of the tests.
                rankDt = this.resultDataFactory.GetTestRankDt(testIdlist);
            }
            // A missing rank table gives "-".
            if (rankDt == null)
            {
                return "-";
            }

            // The rank is looked up for the first row's examinee ID; an empty result is shown as
            // "-".
            string rank_sougouExamination = this.getRank(long.Parse(dt.Rows[0][ReportItemCreator.columnName_ExamineeId].ToString()), rankDt);
            if (rank_sougouExamination == "")
            {
                rank_sougouExamination = "-";
            }
            return rank_sougouExamination;
        }



        /// <summary>
        /// 総合成績の項目に対して、
        /// 自己採点の科目での受験者の順位を取得するメソッド
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeRank_Tests_Sougou_jikosaiten(DataTable dt)
        {
            //総合成績で目的科目のテストIDが複数あった場合を考えておく。
            string testid = this.parentDataunitId.ToString();
            string bunya = dt.Rows[0]["Kamoku"].ToString();
            // Rank starts at 1 and rises once for each counted row with a strictly higher score,
            // so ties share a rank: scores 90, 85, 80 and 80 give the examinee with 80 rank 3.
            int temp_Rank = 1;

            // usercount以外でプロパティひっかけてくるもん実装してあるか
            System.Collections.Generic.List<long> existsProperty_usrCount = new List<long>();
            // The ID list used to leave rows out of the count is filled only when the property
            // column exists; otherwise it stays empty.
            if (dt.Columns.Contains(ReportItemCreator.columnName_ExamineePropertyName))
            {
                existsProperty_usrCount = this.GetExamineeIdList_Property(dt);
            }


            decimal studentScore_all = 0;
            foreach (DataRow dr in dt.Rows)
        {
            // scoreDtが取ってこれているか確認する用のデータ
            DataTable scoreDt_all = this.resultDataFactory.GetScoreDataTable(long.Parse(testid));
            // A missing score table gives "-".
            if (scoreDt_all == null)
            {
                return "-";
            }
            // ここは対象の受験番号が入らなかったら終了しちゃう
            long studentId = long.Parse(dr[ReportItemCreator.columnName_ExamineeId].ToString());
                // An examinee who did not attend gets "-" instead of a rank.
                if (this.getExamineeAttendance(long.Parse(testid), studentId) == false)
                {
                    return "-";
                }
            decimal sheetScore_all;
                sheetScore_all = 0;
                string sheetScore_str_all;
            using (DataView dv = new DataView(scoreDt_all, "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + studentId.ToString(), "", DataViewRowState.CurrentRows))
            {
                // 生徒IDで検索しているので本来は1になる
                if (dv.Count != 1)
                {
                    // The examinee must appear exactly once in the score table.
                    return "-";
                }
                    // The score is read from the column named by the first row's Kamoku value;
                    // empty text or "-1" gives "-".
                    sheetScore_str_all = dv[0][bunya].ToString();
                    if (sheetScore_str_all == "" || sheetScore_str_all == "-1")
                    {
                        return "-";
                    }
                    decimal.TryParse(sheetScore_str_all, out sheetScore_all);
            }

            // studentScore_all holds only the current row's score, which every other score-table
            // row is compared against.
            studentScore_all = sheetScore_all;

                // こっからランクを取得する
                // ここから順位を決める

                for (int rankOffset = 0; rankOffset < scoreDt_all.Rows.Count; rankOffset++)
                {
                    // 選ばれた生徒自身は除外
                    if (scoreDt_all.Rows[rankOffset][NamelistEntity.GetColumnName_displayDt_Id()] == studentId.ToString() && scoreDt_all.Rows[rankOffset][bunya].ToString() == "")
                    {
                        continue;
                    }
                    // IDs returned by GetExamineeIdList_Property are left out of the count when
                    // the property column exists.
                    if (dt.Columns.Contains(ReportItemCreator.columnName_ExamineePropertyName))
                    {
                        // プロパティのリストに存在する生徒は除外
                        if (existsProperty_usrCount.Contains(long.Parse(scoreDt_all.Rows[rankOffset][NamelistEntity.GetColumnName_displayDt_Id()].ToString())) == true)
                        {
                            continue;
                        }
                    }

                    // orig生徒が見てる対象科目の同値をゲットしてね
                    decimal reversal_Score = 0;
                    string temp_sheetScore_reversal = scoreDt_all.Rows[rankOffset][bunya].ToString();
                    // Empty or non-numeric scores count as 0, so they raise the rank only when the
                    // examinee's own score is below 0.
                    decimal.TryParse(temp_sheetScore_reversal, out reversal_Score);
                    // 自分より点数が高い生徒がいれば
                    if (studentScore_all < reversal_Score)
                    {
                        // ランクを下げる
                        temp_Rank++;
                    }
                }

        }
            // The rank is returned as text.
            return temp_Rank.ToString();
        }




        /// <summary>
        /// 総合成績用
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeDeviation_Tests_Sougou(DataTable dt)
        {

            // 総合成績で使用した場合においてのみ、総合得点が入っている行が消されるバグがあった為、対策
            DataTable dt_standardDiviation = dt.Copy();
            // The standard deviation is computed on a copy of dt, and "-" from it ends the method
            // at once.
            string standardDiviation = this.GetStandardDiviation_Tests_Sougou(dt_standardDiviation);
            if (standardDiviation == "-")
            {
                return "-";
            }
            string average_per_attendeedSougouexam = this.GetAverage_Tests_Sougou(dt_standardDiviation);
            // The average is taken from both the copy and the original; these two values and the
            // examinee score must all exist, or "-" is returned.
            string average_per_attendeedSougouexam_normal = this.GetAverage_Tests_Sougou(dt);

            // The examinee score comes from the original dt, so it needs an examinee ID in each
            // row.
            string examineeScore = this.GetExamineeScore_Tests_Sougou(dt);
            if (average_per_attendeedSougouexam == "-" || examineeScore == "-" || average_per_attendeedSougouexam_normal == "-")
            {
                return "-";
            }
            // Standard score = 50 + 10 × (score − average) / standard deviation; a score of 80
            // with an average of 70 and a deviation of 10 gives 60.
            decimal examineeScore_ForCalculation = decimal.Parse(examineeScore) - decimal.Parse(average_per_attendeedSougouexam);
            if (examineeScore_ForCalculation == decimal.Zero)
            {
                // When the score equals the average the result is "50", returned without dividing.
                return (50).ToString();
            }
            return (((examineeScore_ForCalculation / decimal.Parse(standardDiviation)) * 10) + 50).ToString();
        }




    }
}
