/*
 * Computes category statistics (a population standard deviation and a deviation score), a
 * quartile-based discrimination index, and per-test score and point-allocation totals for the
 * report rows passed in as DataTables. It also looks up exam, test and group identifiers in the
 * exam-type DataSet held by the class. Most methods read their keys from row 0 of the given table,
 * such as test name, category, category item or question number. They convert those keys through
 * ArgumentConverter and QuestionSettingEntityGetter, then pull score or errata tables from the
 * result data factory. When the default testId of -100 is passed, the Tests methods resolve a test
 * id from the examinee's attended tests. They index that list with the digits of the category item
 * name, shifted by kokugoKamokuCount. Dispose releases the result data factory once, guarded by
 * the disposed flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Definition;
using Definition.License;
using Definition.QuestionSetting;

namespace ReportCreatorBL
{
    public partial class ReportItemCreator : IDisposable
    {
        /// <summary>
        /// 区分の標準偏差を求める関数
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
		public double GetStandardDiviation_Category_SameFolder_SameTestName(DataTable dt)
        {
            // The mean is taken before any squared differences are summed, because every
            // difference in the loop below is measured against it; dt must have at least one row,
            // since row 0 supplies the test name, category and item.
            decimal average = this.GetAverage_Category_SameFolder_SameTestName(dt);

            DataTable dtClone = dt.Copy();
            if (!dtClone.Columns.Contains(columnName_ExamineeId))
            {
                dtClone.Columns.Add(columnName_ExamineeId);
            }

            //Id取得
            string testName = dt.Rows[0][columnName_TestName].ToString();
            // The test name is resolved to an id under parentDataunitId, then widened to every
            // test id sharing that folder and name, so the spread is pooled across all of those
            // tests rather than one.
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, resultDataFactory.GetDataunitEntity());
            List<long> testIdList = this.GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(testId);

            // A missing question setting, an empty converted category or an empty converted item
            // name all yield 0; the deviation-score callers treat 0 as no spread and return 50.
            QuestionSettingEntity questionSetting = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList());
            if (questionSetting == null)
            {
                return 0;
            }

            //区分名の修正
            string questionCategory = dt.Rows[0][columnName_TestCategoryName].ToString();
            // The raw category text from row 0 is mapped to the name the question setting uses,
            // and that mapped name is what the category score tables are fetched by.
            questionCategory = ArgumentConverter.ConvertQuestionCategory(questionCategory, QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList()));
            if (string.IsNullOrEmpty(questionCategory))
            {
                return 0;
            }

            //区分項目名の修正
            string categoryItemName = dt.Rows[0][columnName_TestCategoryItemName].ToString();
            // The item name must be the mapped one, because it is later used as the column name
            // inside each category score table.
            categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(testId, categoryItemName, QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList()));

            if (string.IsNullOrEmpty(categoryItemName))
            {
                return 0;
            }

            //偏差値計算
            //まずは標準偏差を求める
            decimal tmp = 0;
            int coutTmp = 0;
            // Population variance: each examinee row that has data adds (average - score)² and
            // raises the count by one, and the sum is finally divided by the count, not by count
            // minus one. Example: average 60 and scores 50 and 70 give 100 + 100 = 200 over 2, so
            // the result is √100 = 10.
            foreach (var id in testIdList)
            {

                DataTable dtTmp = this.GetResultDataFactory_All().GetCategoryScoreDt(id, questionCategory);

                // Tests in the group that have no table for this category, or whose table lacks
                // the item column, contribute nothing and do not raise the count.
                if (dtTmp == null)
                {
                    continue;
                }

                if (!dtTmp.Columns.Contains(categoryItemName))
                {
                    continue;
                }

                foreach (DataRow dr in dtTmp.Rows)
                {
                    // Only rows whose exists-flag cell parses as true are counted. bool.Parse
                    // throws on text other than True or False, and decimal.Parse below throws on
                    // an empty or non-numeric score cell.
                    if (bool.Parse(dr[ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString()))
                    {
                        decimal decTmp = decimal.Parse(dr[categoryItemName].ToString());
                        decimal decTmp2 = average - decTmp;
                        decTmp2 *= decTmp2;
                        tmp += decTmp2;
                        coutTmp += 1;
                    }
                }
            }

            // When no row contributed, 0 is returned instead of dividing by zero.
            if (coutTmp == 0)
            {
                return 0;
            }
            // The decimal sum is converted to double so Math.Sqrt can be applied.
            return Math.Sqrt((double)((double)tmp / coutTmp));
        }

        /// <summary>
        /// 区分の偏差値を求める関数
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetExamineeDeviation_Category(DataTable dt)
        {
            //受験していないとき
            if (!this.GetExamineeAttendance_Test(dt))
            {
                // An absent examinee gets 0, which keeps them apart from the 50 an exactly average
                // examinee receives.
                return 0;
            }

            // The statistics helpers get a copy without the examinee id column, while the
            // examinee's own score is read from the original dt, which still has it;
            // Columns.Remove throws if that column is absent.
            DataTable dtClone = dt.Copy();
            dtClone.Columns.Remove(columnName_ExamineeId);

            //標準偏差
            double standardDiviation = this.GetStandardDiviation_Category(dtClone);
            // A zero deviation, from identical scores or no data, puts the examinee at the centre
            // value 50 and avoids dividing by zero.
            if (standardDiviation == 0)
            {
                return 50;
            }

            //平均
            decimal average = this.GetAverage_Category(dtClone);

            //Examineeが取った点数
            decimal examineeScorePoint = this.GetExamineeScore_Category(dt);

            //平均 - 対象の生徒の点数
            decimal tmp = examineeScorePoint - average;

            // Deviation score = (score - average) / sd × 10 + 50. Example: score 75, average 60
            // and sd 10 give 15 / 10 × 10 + 50 = 65; a score equal to the average returns 50
            // directly.
            if (tmp == 0)
            {
                return 50;
            }
            //平均 - 対象の生徒の点数　/　標準偏差 * 10 + 50
            return (tmp / (decimal)standardDiviation) * 10 + 50;
        }

        /// <summary>
        /// Same steps as GetExamineeDeviation_Category, but the average and standard deviation are
        /// pooled over every test sharing the folder and name of row 0's test; the examinee's score
        /// is still read through GetExamineeScore_Category.
        /// </summary>
        public decimal GetExamineeDeviation_Category_SameFolder_SameTestName(DataTable dt)
        {
            //受験していないとき
            if (!this.GetExamineeAttendance_Test(dt))
            {
                return 0;
            }

            DataTable dtClone = dt.Copy();
            dtClone.Columns.Remove(columnName_ExamineeId);

            //標準偏差
            double standardDiviation = this.GetStandardDiviation_Category_SameFolder_SameTestName(dtClone);
            if (standardDiviation == 0)
            {
                return 50;
            }

            //平均
            decimal average = this.GetAverage_Category_SameFolder_SameTestName(dtClone);

            //Examineeが取った点数
            decimal examineeScorePoint = this.GetExamineeScore_Category(dt);

            //平均 - 対象の生徒の点数
            decimal tmp = examineeScorePoint - average;

            if (tmp == 0)
            {
                return 50;
            }
            //平均 - 対象の生徒の点数　/　標準偏差 * 10 + 50
            return (tmp / (decimal)standardDiviation) * 10 + 50;
        }

        /// <summary>
        /// テスト内の区分の識別力を求める関数
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetDiscriminationIndex_Test_SameFolder_SameTestName(DataTable dt)
        {
            //まず全受験者数を取っているデータテーブルを取得
            string testName = dt.Rows[0][columnName_TestName].ToString();
            // The rank table lists every examinee of the test with rank, testID and examineeID
            // columns, and its row count is the population size used to cut the quartiles.
            long testId = ArgumentConverter.ConvertTest(this.parentDataunitId, testName, resultDataFactory.GetDataunitEntity());
            DataTable dtAllTestRank = this.GetResultDataFactory_All().GetTestRankDt(testId);
            int examineeCount = dtAllTestRank.Rows.Count;
            //そこから上位1/4を取得
            DataTable dtUpperOneFourth = dtAllTestRank.Copy();
            // Keeps rows with rank ≤ count / 4, compared in decimal. Example: 10 examinees give
            // 2.5, so ranks 1 and 2 stay, and tied ranks stay or go together.
            foreach (DataRow deleteRow in
            (from row in dtUpperOneFourth.AsEnumerable()
            let rank = row.Field<int>("rank")
            where (decimal)rank > examineeCount / 4m
            select row).ToArray())
            {
                deleteRow.Delete();
            }
            // AcceptChanges physically removes the rows marked deleted, so Rows.Count below is the
            // size of the upper group.
            dtUpperOneFourth.AcceptChanges();

            //大問番号取得
            int QuestionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            //全体正答率取得
            QuestionSettingEntity quesSettingEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList());
            // The 1-based question number from row 0 selects the question name at index number -
            // 1; that name is also the column looked up in the errata tables.
            List<string> questionNameList = quesSettingEntity.GetQuestionNamelist();

            string questionName = questionNameList[(QuestionNumber - 1)];
            // When the base test's errata table has no column for the question, an empty string is
            // returned instead of an index.
            DataTable dtErrata = this.GetResultDataFactory_All().GetTestErrataDataTable(testId);
            //誤答データの列に大問番号がなければ行き止まり
            if (!dtErrata.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName))
            {
                return "";
            }
            //取得データ分近い
            int totalErrataCount = 0;
            // For each upper-group examinee, the errata table of that row's own test is loaded and
            // scanned for the row whose NAMELISTID matches. Only a cell that parses as true adds
            // one, and the scan stops at the first matching row.
            foreach (DataRow dr in dtUpperOneFourth.Rows)
            {
                long testIdTmp = long.Parse(dr["testID"].ToString());
                long examineeIdTmp = long.Parse(dr["examineeID"].ToString());
                //テストに紐づくid取得
                DataTable errataDt = this.GetResultDataFactory_All().GetTestErrataDataTable(testIdTmp);
                //テストidと生徒idのデータ取得
                if (errataDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName))
                {
                    foreach (DataRow errataDr in errataDt.Rows)
                    {
                        if (long.Parse(errataDr["NAMELISTID"].ToString()) == examineeIdTmp)
                        {
                            bool errataFlg = false;
                            //マスクならカウントしない
                            if (bool.TryParse(errataDr[questionName].ToString(), out errataFlg) && errataFlg)
                            {
                                totalErrataCount++;
                            }
                            break;
                        }
                    }
                }
            }

            decimal questionFactionTotalRatio = 0;
            // Upper ratio = flagged count / group size, left at 0 when either is 0. Example: 2
            // flagged out of 2 rows gives 1.
            if (totalErrataCount > 0 && dtUpperOneFourth.Rows.Count > 0)
            {
                questionFactionTotalRatio = (decimal)totalErrataCount / (decimal)dtUpperOneFourth.Rows.Count;
            }

            //圏内取得
            DataTable dtLowerOneFourth = dtAllTestRank.Copy();
            // Keeps rows with rank ≥ 3 × count / 4. Example: 10 examinees give 7.5, so ranks 8, 9
            // and 10 stay; the upper and lower groups can differ in size.
            foreach (DataRow deleteRow in
            (from row in dtLowerOneFourth.AsEnumerable()
             let rank = row.Field<int>("rank")
             where (decimal)rank < examineeCount / 4m*3
             select row).ToArray())
            {
                deleteRow.Delete();
            }
            dtLowerOneFourth.AcceptChanges();

            //取得データ分近い
            totalErrataCount = 0;
            foreach (DataRow dr in dtLowerOneFourth.Rows)
            {
                long testIdTmp = long.Parse(dr["testID"].ToString());
                long examineeIdTmp = long.Parse(dr["examineeID"].ToString());
                //テストに紐づくid取得
                DataTable errataDt = this.GetResultDataFactory_All().GetTestErrataDataTable(testIdTmp);
                //誤答データの列に大問番号がなければ行き止まり
                if (errataDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName))
                    //テストidと生徒idのデータ取得
                    foreach (DataRow errataDr in errataDt.Rows)
                    {
                        if (long.Parse(errataDr["NAMELISTID"].ToString()) == examineeIdTmp)
                        {
                            bool errataFlg = false;
                            //マスクならカウントしない
                            if (bool.TryParse(errataDr[questionName].ToString(), out errataFlg) && errataFlg)
                            {
                                totalErrataCount++;
                            }
                            break;
                        }
                    }
            }

            decimal questionFactionTotalRatioLower = 0;
            if (totalErrataCount > 0 && dtLowerOneFourth.Rows.Count > 0)
            {
                questionFactionTotalRatioLower = (decimal)totalErrataCount / (decimal)dtLowerOneFourth.Rows.Count;
            }

            // Index = upper ratio - lower ratio, so it lies between -1 and 1. Example: 1 - 1/3
            // gives about 0.667, which is returned as decimal text.
            decimal discriminationIndex = questionFactionTotalRatio - questionFactionTotalRatioLower;
            return discriminationIndex.ToString();
        }

        /// <summary>
        /// 学校名を得る
        /// </summary>
        /// <returns></returns>
        public string getSchoolName()
        {
            // The school name is the company name on the license object returned by
            // License.GetLicense.
            License license = License.GetLicense();
            return license.LicenseCompany; 
        }

        #region Dispose

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
            // Finalization is suppressed because Dispose(true) has already released the managed
            // resources.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 破棄可能なパターンを実装するためのプロテクト仮想メソッド
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // マネージ以外のリソースの破棄を実装する
            if (disposed) return;

            //マネージ リソースが破棄する場合
            if (disposing)
            {
                //リソースの破棄
                if (this.resultDataFactory != null)
                    this.resultDataFactory.Dispose();
            }

            // Marking the instance disposed makes later calls return at once; the result data
            // factory is disposed only on the disposing path.
            disposed = true;
        }

        #endregion

        /// <summary>
        /// 数字のみを取る
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public int returnNumOnly(string str)
        {
            // Removes every non-digit and subtracts one to give a zero-based index. Example:
            // "A1B2" becomes 12, which returns 11; a string with no digits makes int.Parse throw.
            Regex r = new Regex("[^0-9]");
            return int.Parse(r.Replace(str, "")) - 1;
        }


        /// <summary>
        /// 数字のみを取る
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public int returnNumOnly2(string str)
        {
            Regex r = new Regex("[^0-9]");
            // Same digit extraction without the subtraction. Example: "Item3" returns 3.
            return int.Parse(r.Replace(str, ""));
        }



        /// <summary>
        /// 採点区分の配下にあるIDをリストで取得
        /// </summary>
        /// <returns></returns>
        public long[] getExamIDlist(long unitID)
        {
            // IDs are collected from exam rows whose unitID text equals the given unit id; the
            // comparison is done on strings.
            List<long> list = new List<long>();
            DataTable dt = this.examTypeds.Tables["tableName_exam"];
            foreach (DataRow r in dt.Rows)
            {
                if (r["unitID"].ToString() == unitID.ToString())
                {
                    list.Add(long.Parse(r["ID"].ToString()));
                }
            }
            return list.ToArray();
        }


        /// <summary>
        /// 採点区分以下にあるセットの数を取る
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public int getExamIDCount(DataTable dt)
        {
            DataTable examType = this.examTypeds.Tables["tableName_exam"];
            // The count is the number of exam rows whose unitID matches parentDataunitId, built
            // into a quoted string filter.
            DataRow[] rows = examType.Select("unitID = '" + this.parentDataunitId + "'");
            return rows.Length;
        }


        /// <summary>
        /// 採点区分のIDを基に、科目情報を取得
        /// </summary>
        /// <returns></returns>
        public int getSubjectCount(long unitID, int examTypeId)
        {
            // Rows are filtered on both unit id and exam-type id; 0 is returned when none match.
            DataTable dt = this.examTypeds.Tables["tableName_examType"];
            DataRow[] rows =
                dt.Select("unitID ='" + unitID.ToString() + "' AND 受験型ID = '" + examTypeId.ToString() + "'");

            if (rows.Length == 0)
            {
                return 0;
            }

            int index = dt.Columns.IndexOf("受験型ID");
            var list = new System.Collections.ArrayList(rows.Length);
            // Counts distinct exam-type id texts among the matched rows, using ArrayList.Contains
            // for the duplicate check.
            for (int i = 0; i < rows.Length; i++)
            {
                var val = rows[i][index].ToString();
                if (!list.Contains(val))
                    list.Add(val);
            }
            var toReturn = list.Count;

            return toReturn;
        }

        /// <summary>
        /// 試験種IDとか試験IDとかもう滅茶苦茶っすよ
        /// </summary>
        /// <param name="examineeId">名簿ID</param>
        /// <param name="dt">個票の基になっているデータ</param>
        /// <param name="num">回数</param>
        /// <returns></returns>
        public string getExamAttId(string examineeId, DataTable dt, int num)
        {
            //返すの試験IDッ！
            List<long> list = this.getExamList();

            //カウンタ
            int count = 0;

            //他所で使うとバグるからコピーしてコピーしてコピーして
            DataTable dtClone = dt.Copy();

            //きゅんきゅんきゅんってコピー列を追加
            if (!dtClone.Columns.Contains(GetColumnName_examTypeName()))
            {
                // The exam-type column is added only to the copy, so the writes into row 0 below
                // never reach the caller's table.
                dtClone.Columns.Add(GetColumnName_examTypeName());
            }


            // Exam types are tried from 1 to list.Count inclusive by writing i into row 0 and
            // checking whether the examinee attends. The zero-based num picks which attended one
            // to return. Example: attending types 1 and 3 with num 1 returns
            // getExamId(parentDataunitId, 2).
            for (int i = 1; !(i > list.Count); i++)
            {
                //試験種選択っ
                dtClone.Rows[0][GetColumnName_examTypeName()] = i.ToString();

                //判別機能窓へっ
                if (this.GetExamineeIdList_Attending_Exam(dtClone).Contains(long.Parse(examineeId)))
                {
                    //seleteQuestionが指定しているデータが来た時に返す。
                    if (count == num)
                    {
                        //Id返すーやー
                        return this.getExamId(int.Parse(this.parentDataunitId.ToString()), i - 1).ToString();
                    }
                    else
                    {
                        //来た奴の順番を数える。
                        count++;
                    }

                }
            }
            
            // "-" is returned when the examinee attends fewer than num + 1 of the exam types.
            return "-";
        }

        /// <summary>
        /// 試験IDを得る
        /// </summary>
        /// <param name="unitID"></param>
        /// <returns></returns>
        public string getExamId(long unitID, int Num)
        {
            // Exam-type ids are taken in output-pattern order for parentDataunitId, with empty
            // cells left as 0. They are then kept only if present in the exam-type table for
            // unitID, with duplicates dropped. Example: pattern ids 5, 3, 5 with both known give
            // ["5", "3"], so Num 1 returns "3".
            DataTable dt = this.examTypeds.Tables["tableName_outPutPattern"];
            DataRow[] rows = (from row in dt.AsEnumerable()
                              let rowUnitId = row.Field<string>("unitID")
                              where rowUnitId == this.parentDataunitId.ToString()
                              select row).ToArray();
            
            int index = dt.Columns.IndexOf("受験型ID");
            long[] results = new long[rows.Length];
            for (int i = 0; i < results.Length; i++)
            {
                string str = rows[i][index].ToString();
                if (str != "")
                {
                    results[i] = long.Parse(str);
                }
            }

            DataTable dt2 = this.examTypeds.Tables["tableName_examType"];
            DataRow[] rows2 = (from row in dt2.AsEnumerable()
                               let rowUnitId = row.Field<string>("unitID")
                               where rowUnitId == unitID.ToString()
                               select row).ToArray();
            // No exam-type rows for unitID, or Num past the end of the filtered list, both yield
            // an empty string.
            if (rows2.Length == 0)
            {
                return "";
            }
            index = dt2.Columns.IndexOf("受験型ID");
            List<string> listString = new List<string>();
            for (int i = 0; i < results.Length; i++)
            {
                for (int j = 0; j < rows2.Length; j++)
                {
                    string str2 = rows2[j][index].ToString();
                    if (results[i].ToString() == str2 && !listString.Contains(str2))
                    {
                        listString.Add(str2);
                    }
                }
            }

            if (listString.Count > Num)
            {
                return listString[Num];
            }
            else
            {
                return "";
            }
        }



        /// <summary>
        /// 何番目の試験なのかを取得する
        /// </summary>
        /// <param name="unitID"></param>
        /// <param name="examID"></param>
        /// <returns></returns>
        public int getExamNum(long unitID, long examID)
        {
            // Builds the same ordered, de-duplicated exam-type list as getExamId, then reports a
            // position in it.
            DataTable dt = this.examTypeds.Tables["tableName_outPutPattern"];
            DataRow[] rows = (from row in dt.AsEnumerable()
                              let rowUnitId = row.Field<string>("unitID")
                              where rowUnitId == this.parentDataunitId.ToString()
                              select row).ToArray();
            
            int index = dt.Columns.IndexOf("受験型ID");
            long[] results = new long[rows.Length];
            for (int i = 0; i < results.Length; i++)
            {
                string str = rows[i][index].ToString();
                if (str != "")
                {
                    results[i] = long.Parse(str);
                }
            }


            DataTable dt2 = this.examTypeds.Tables["tableName_examType"];
            DataRow[] rows2 = (from row in dt2.AsEnumerable()
                               let rowUnitId = row.Field<string>("unitID")
                               where rowUnitId == unitID.ToString()
                               select row).ToArray();
            if (rows2.Length == 0)
            {
                return 0;
            }
            index = dt2.Columns.IndexOf("受験型ID");
            List<string> listString = new List<string>();
            for (int i = 0; i < results.Length; i++)
            {
                for (int j = 0; j < rows2.Length; j++)
                {
                    string str2 = rows2[j][index].ToString();
                    if (results[i].ToString() == str2 && !listString.Contains(str2))
                    {
                        listString.Add(str2);
                    }
                }
            }

            // The position is 1-based and 0 means not found. Example: list ["5", "3"] with examID
            // 3 returns 2.
            if (listString.Contains(examID.ToString()))
            {

                return listString.IndexOf(examID.ToString()) + 1;

            }
            else
            {
                return 0;
            }
        }



        /// <summary>
        /// 使用されているテストの数を数える
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string getTestCount(DataTable dt)
        {
            DataTable tmpTable = this.examTypeds.Tables["tableName_outPutPattern"];
            // Output-pattern rows for parentDataunitId are counted, including rows whose テストID
            // cell is empty, and the count is returned as text.
            DataRow[] rows = tmpTable.Select("unitID = '" + this.parentDataunitId + "'");

            long[] results = new long[rows.Length];
            int index = tmpTable.Columns.IndexOf("テストID");
            for (int i = 0; i < results.Length; i++)
            {
                string str = rows[i][index].ToString();
                if (str != "")
                {
                    results[i] = long.Parse(str);
                }
            }
            return results.Length.ToString();
        }
        /// <summary>
        /// Unlike getTestCount, rows with an empty テストID are not counted. Example: 3 rows with one
        /// blank give "3" there and 2 here.
        /// </summary>
        public int getTestCount_onlyTest()
        {
            DataTable tmpTable = this.examTypeds.Tables["tableName_outPutPattern"];
            DataRow[] rows = tmpTable.Select("unitID = '" + this.parentDataunitId + "'");

            List<long> results = new List<long>();
            int index = tmpTable.Columns.IndexOf("テストID");
            for (int i = 0; i < rows.Count(); i++)
            {
                string str = rows[i][index].ToString();
                if (str != "")
                {
                    results.Add(long.Parse(str));
                }
            }
            return results.Count();
        }


        public int getExamineeTestIdList_AttendingCount(DataTable dt)
        {
            // A null list of attended test ids counts as 0.
            List<long> list = this.GetExamineeTestIdList_Attending();
            if (list == null)
            {
                return 0;
            }

            return list.Count;
        }


        /// <summary>
        /// グループ名を取る
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string getTestGroupName(DataTable dt,long testId = -100)
        {
            // The sentinel -100 means the test id is derived: digits of row 0's category item
            // name, minus one, minus kokugoKamokuCount, index the attended tests. Example:
            // "Subject4" with kokugoKamokuCount 1 selects results[2].
            if (testId == -100)
            {
                long[] results = this.GetExamineeAttendance_Tests(dt);
                int index = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString()) - this.kokugoKamokuCount;
                if (results.Length<= index)
                {
                    return "";
                }
                testId = results[index];
            }
            DataTable tmpTable = this.examTypeds.Tables["tableName_outPutPattern"];

            DataRow[] rows = tmpTable.Select("unitID = '" + this.parentDataunitId + "' AND テストID = '" + testId.ToString() + "'");

            // kamokuCountUp runs on every call that reaches this point, including calls where no
            // output-pattern row matches.
            this.kamokuCountUp(testId ,dt);

            if (rows.Length != 0)
            {
                // The group is read from the first output-pattern row matching both the unit and
                // the test id.
                return rows[0]["グループ"].ToString();
            }
                return "";
        }


        /// <summary>
        /// テストの名前を取る 
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetTestsName(DataTable dt, long testId = -100)
        {
            if (testId == -100)
            {
                long[] results = this.GetExamineeAttendance_Tests(dt);
                int index = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString()) - this.kokugoKamokuCount;
                if (results.Length <= index)
                {
                    return "";
                }
                testId = results[index];
            }
            // Ids below 1, including unresolved ones, return an empty string.
            if (testId < 1)
            {
                return "";
            }

            // When checkSetBunya is true, the name is row 0's category item mapped through the
            // question setting of the converted test; otherwise it is the dataunit name of testId.
            if (this.checkSetBunya(testId))
            {
                DataTable tmp = this.setBunyaNum(dt.Copy(), testId);
                //共通データであることが確かなので0行だけ参照できればOKかな
                string testName = tmp.Rows[0][columnName_TestName].ToString();
                long convertedTestId = ArgumentConverter.ConvertTest(testId, testName, resultDataFactory.GetDataunitEntity());
                string categoryItemName = tmp.Rows[0][columnName_TestCategoryItemName].ToString();

                return ArgumentConverter.ConvertQuestionCategoryItem(convertedTestId, categoryItemName, QuestionSettingEntityGetter.GetQuestionSettingEntity(convertedTestId, resultDataFactory.GetQuestionSettingEntityList()));
            }
            else
                return this.resultDataFactory.GetDataunitEntity().GetDataunitName(testId);
        }


        /// <summary>
        ///  配点合計を返す
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetPointAllocation_Tests(DataTable dt, long testId = -100)
        {
            //採点区分カスタマイズを引っ張るための変数
            DataRow[] rows;

            if (testId == -100)
            {
                long[] results = this.GetExamineeAttendance_Tests(dt);
                int index = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString()) - this.kokugoKamokuCount;
                if (results.Length <= index)
                {
                    return 0;
                }
                testId = results[index];
            }
            // In the checkSetBunya branch, the total is the sum of the category item allocations
            // of the rows setBunyaNum returns. Rows with no setting or with empty mapped category
            // or item names are skipped.
            if (this.checkSetBunya(testId))
            {
                DataTable tmp = this.setBunyaNum(dt.Copy(), testId);
                       
                decimal score = 0;
                foreach (DataRow dr in tmp.Rows)
                {
                    string testName = dr[columnName_TestName].ToString();
                    long convertedTestId = ArgumentConverter.ConvertTest(testId, testName, resultDataFactory.GetDataunitEntity());
                    QuestionSettingEntity questionSetting = QuestionSettingEntityGetter.GetQuestionSettingEntity(convertedTestId, resultDataFactory.GetQuestionSettingEntityList());
                    if (questionSetting == null)
                    {
                        continue;
                    }

                    //区分名の修正
                    string questionCategory = dr[columnName_TestCategoryName].ToString();
                    questionCategory = ArgumentConverter.ConvertQuestionCategory(questionCategory, QuestionSettingEntityGetter.GetQuestionSettingEntity(convertedTestId, resultDataFactory.GetQuestionSettingEntityList()));
                    if (string.IsNullOrEmpty(questionCategory))
                    {
                        continue;
                    }

                    //区分項目名の修正
                    string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                    categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(convertedTestId, categoryItemName, QuestionSettingEntityGetter.GetQuestionSettingEntity(convertedTestId, resultDataFactory.GetQuestionSettingEntityList()));

                    if (string.IsNullOrEmpty(categoryItemName))
                    {
                        continue;
                    }

                    score += questionSetting.GetCategoryItemPointAllocation(questionCategory, categoryItemName);
                }
                return score;
            }
            else
            {            
                //大問選択方式かどうかの確認
                rows = this.dataUnitEntity.OptionDt.Select("DATAUNITID =" + testId + " AND DATAUNITOPTIONNAME = 'isBigQuestionChoice'");
                //大問選択形式だったら
                if (rows.Length != 0 && rows[0]["DATAUNITOPTIONTYPE"].ToString() == "True")
                {
                    //満点をとる
                    DataRow[] r = this.dataUnitEntity.OptionDt.Select("DATAUNITID =" + testId + " AND DATAUNITOPTIONNAME = 'perfectScore'");
                    return decimal.Parse(r[0]["DATAUNITOPTIONTYPE"].ToString());
                }
                else
                {
                    //総計を求める．
                    decimal score = 0;
                    // PointAllocation of the test's question setting is added once per row of dt.
                    // Example: 3 rows with an allocation of 100 give 300.
                    foreach (DataRow dr in dt.Rows)
                    {
                        QuestionSettingEntity questionSetting = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList());
                        if (questionSetting == null)
                        {
                            continue;
                        }
                        //テストの配点
                        score += questionSetting.PointAllocation;
                    }
                    return score;
                }
            }
        }

        /// <summary>
        ///  生徒が実際にとった点数
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetExamineeScore_Tests(DataTable dt, long testId = -100)
        {
            if (testId == -100)
            {
                long[] results = this.GetExamineeAttendance_Tests(dt);
                int index = returnNumOnly(dt.Rows[0][columnName_TestCategoryItemName].ToString()) - this.kokugoKamokuCount;
                if (results.Length <= index)
                {
                    return 0;
                }
                testId = results[index];
            }
            // In the checkSetBunya branch, the examinee's cell in each mapped category item column
            // is summed. A row is skipped unless exactly one score row matches the examinee id,
            // and unparseable cells add 0.
            if (this.checkSetBunya(testId))
            {
                DataTable tmp = this.setBunyaNum(dt.Copy(), testId);
                decimal score = 0;
                foreach (DataRow dr in tmp.Rows)
                {
                    //各名前を入手
                    string testName = dr[columnName_TestName].ToString();
                    long convertedTestId = ArgumentConverter.ConvertTest(testId, testName, resultDataFactory.GetDataunitEntity());

                    //区分名の修正
                    string questionCategory = dr[columnName_TestCategoryName].ToString();
                    questionCategory = ArgumentConverter.ConvertQuestionCategory(questionCategory, QuestionSettingEntityGetter.GetQuestionSettingEntity(convertedTestId, resultDataFactory.GetQuestionSettingEntityList()));

                    if (string.IsNullOrEmpty(questionCategory))
                    {
                        continue;
                    }

                    //区分項目名の修正
                    string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                    categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(convertedTestId, categoryItemName, QuestionSettingEntityGetter.GetQuestionSettingEntity(convertedTestId, resultDataFactory.GetQuestionSettingEntityList()));

                    if (string.IsNullOrEmpty(categoryItemName))
                    {
                        continue;
                    }

                    //生徒のIdの修正
                    long examineeId = long.Parse(dr[columnName_ExamineeId].ToString());

                    //スコアデータテーブルの取得
                    var scoreDt = resultDataFactory.GetCategoryScoreDt(convertedTestId, questionCategory);
                    if (scoreDt == null)
                    {
                        continue;
                    }

                    if (!scoreDt.Columns.Contains(categoryItemName))
                    {
                        continue;
                    }

                    //生徒の行を探す
                    using (DataView dv = new DataView(
                        scoreDt,
                        "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId, "", DataViewRowState.CurrentRows))
                    {
                        if (dv.Count != 1)
                        {
                            continue;
                        }
                        var scoreTmp = dv[0][categoryItemName].ToString();
                        decimal decTmp = 0;
                        decimal.TryParse(scoreTmp, out decTmp);
                        score += decTmp;
                    }
                }
                return score;
            }
            else
            {
                decimal score = 0;
                // Outside that branch, each row of dt looks up its examinee in the test score
                // table, and the first row with the same id text contributes its score;
                // unparseable scores add 0.
                foreach (DataRow dr in dt.Rows)
                {
                    DataTable scoreDt = resultDataFactory.GetTestScoreDataTable(testId);
                    if (scoreDt == null)
                    {
                        continue;
                    }

                    long examineeId = long.Parse(dr[columnName_ExamineeId].ToString());

                    foreach (DataRow scoreDr in scoreDt.Rows)
                    {
                        if (scoreDr[NamelistEntity.GetColumnName_displayDt_Id()].ToString() == examineeId.ToString())
                        {
                            string tmp = scoreDr[TestScoreDtCreator.GetColumnNameScore()].ToString();
                            decimal d = 0;
                            decimal.TryParse(tmp, out d);

                            score += d;
                            break;
                        }
                    }
                }
                return score;
            }
        }


        /// <summary>
        /// 特定の試験IDに対して個人の取った点数を求める。
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="testId"></param>
        /// <returns></returns>
        public decimal GetExamineeScore_IDTests(DataTable dt,long testId)
        {

                decimal score = 0;
                if (this.checkSetBunya(testId))
                    {
                        DataTable tmp = this.setBunyaNum(dt.Copy(), testId);
                        decimal score2 = 0;
                        foreach (DataRow dr in tmp.Rows)
                        {
                            //各名前を入手
                            string testName = dr[columnName_TestName].ToString();
                            long convertedTestId = ArgumentConverter.ConvertTest(testId, testName, resultDataFactory.GetDataunitEntity());

                            //区分名の修正
                            string questionCategory = dr[columnName_TestCategoryName].ToString();
                            questionCategory = ArgumentConverter.ConvertQuestionCategory(questionCategory, QuestionSettingEntityGetter.GetQuestionSettingEntity(convertedTestId, resultDataFactory.GetQuestionSettingEntityList()));
                            if (string.IsNullOrEmpty(questionCategory))
                            {
                                continue;
                            }

                            //区分項目名の修正
                            string categoryItemName = dr[columnName_TestCategoryItemName].ToString();
                            categoryItemName = ArgumentConverter.ConvertQuestionCategoryItem(convertedTestId, categoryItemName, QuestionSettingEntityGetter.GetQuestionSettingEntity(convertedTestId, resultDataFactory.GetQuestionSettingEntityList()));
                            if (string.IsNullOrEmpty(categoryItemName))
                            {
                                continue;
                            }

                            //生徒のIdの修正
                            long examineeId = long.Parse(dr[columnName_ExamineeId].ToString());

                            //スコアデータテーブルの取得
                            var scoreDt = resultDataFactory.GetCategoryScoreDt(convertedTestId, questionCategory);
                            if (scoreDt == null)
                            {
                                continue;
                            }
                            if (!scoreDt.Columns.Contains(categoryItemName))
                            {
                                continue;
                            }

                            //生徒の行を探す
                            using (DataView dv = new DataView(
                                scoreDt,
                                "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId, "", DataViewRowState.CurrentRows))
                            {
                                if (dv.Count != 1)
                                {
                                    continue;
                                }
                                var scoreTmp = dv[0][categoryItemName].ToString();
                                decimal decTmp = 0;
                                decimal.TryParse(scoreTmp, out decTmp);
                                score2 += decTmp;
                            }
                        }
                        return score2;
                    }
                    else
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            DataTable scoreDt = resultDataFactory.GetTestScoreDataTable(testId);
                            if (scoreDt == null)
                            {
                                continue;
                            }

                            long examineeId = long.Parse(dr[columnName_ExamineeId].ToString());

                            // A DataView filtered on the examinee id replaces the linear scan, and
                            // rows with zero or several matches are skipped rather than taking the
                            // first.
                            using (DataView dv = new DataView(
                                scoreDt,
                                "[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeId, "", DataViewRowState.CurrentRows))
                            {
                                if (dv.Count != 1)
                                {
                                    continue;
                                }
                                var scoreTmp = dv[0][TestScoreDtCreator.GetColumnNameScore()].ToString();
                                decimal decTmp = 0;
                                decimal.TryParse(scoreTmp, out decTmp);
                                score += decTmp;
                            }
                        }
                        return score;
                    }

        }
    }
}
