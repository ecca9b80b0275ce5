/*
 * Computes report-item values from DataTables that describe one cell: examinee ranks, score-band
 * frequencies, category and property labels, standard deviations, deviation scores, maximum scores
 * and exam-type attendance. Most methods read the first row's test name, examinee id and property
 * columns and turn the names into ids through ArgumentConverter. They then ask resultDataFactory
 * for rank, score or mark tables. Rank methods choose a rank table by whether a property column
 * exists and read the examinee's row through getRank. Deviation methods call the matching
 * standard-deviation and average methods on a copy of dt without the examinee id, then score the
 * examinee against those results.
 */
using Definition;
using Definition.QuestionSetting;
using QuestionSettingBL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ReportCreatorBL
{
    public partial class ReportItemCreator : IDisposable
    {
        #region 順位データ

        #region 順位
        /// <summary>
        /// テスト名からテストIDをとり、受験者の順位のレポートアイテムを作ります。
        /// 生徒属性の指定がある場合はその属性値の中での順位。
        /// 指定の生徒属性のない場合は全体で。
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeRank_Test(DataTable dt)
        {
            //テストIDから順位のdtを取る
            List<long> testIdList = new List<long>();
            // Every row contributes one test id, and the whole list goes to GetTestRankDt, so a
            // multi-row dt is ranked over the combined tests.
            foreach (DataRow dr in dt.Rows)
            {
                testIdList.Add(ArgumentConverter.ConvertTest(parentDataunitId, dr[columnName_TestName].ToString(), resultDataFactory.GetDataunitEntity()));
            }


            // This stays null only if the factory returns null, and that case gives an empty
            // string below.
            DataTable rankDt = null;

            // Whether the property-name column exists, not what it holds, selects the
            // property-scoped ranking. An empty converted name or value then gives "" rather than
            // falling back to the overall rank.
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                //生徒属性や生徒属性値 指定のある場合その順位dtを取る
                string propertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
                // The raw property text from row 0 is resolved against the name-list entities and
                // the examinee table. An empty result means no matching property, and the method
                // stops with "".
                propertyName = ArgumentConverter.ConvertNamelistProperty(propertyName, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());
                if (string.IsNullOrEmpty(propertyName))
                {
                    return "";
                }
                string propertyValue = "";
                // Clone copies only the schema, so importing row 0 hands GetExamineePropertyValue
                // a one-row table with the same columns. The using block disposes it once the
                // value is read.
                using (DataTable valueForFind = dt.Clone())
                {
                    valueForFind.ImportRow(dt.Rows[0]);
                    propertyValue = GetExamineePropertyValue(valueForFind);
                }
                if (string.IsNullOrEmpty(propertyValue))
                {
                    return "";
                }

                //その属性値でその順位dt
                rankDt = resultDataFactory.GetTestRankDt(testIdList, propertyName, propertyValue);

            }
            else
            {
                // Without a property column, the rank is taken across every examinee in the rank
                // table for these tests.
                rankDt = resultDataFactory.GetTestRankDt(testIdList);
            }


            //その属性順位dtからreportItem返し
            if (rankDt == null)
            {
                return "";
            }

            // The examinee id in row 0 must parse as a long, or long.Parse throws. An examinee
            // missing from rankDt gets "-" from getRank.
            return getRank(long.Parse(dt.Rows[0][columnName_ExamineeId].ToString()), rankDt);
        }
        /// <summary>
        /// 学年・組・番号が生徒キー属性のとき、指定の学年・組の中での順位。
        /// それ以外は空
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeRank_Test_YearClass(DataTable dt)
        {
            //学年・組・番号で選択のとき
            List<string> examineePropertyCategoryList = GetExamineeKeyPropertyNameList();
            // There must be exactly three key properties, in the order year, class, number, each
            // matching one of its two accepted names. For example, [学年, クラス, 番号] passes, while [組,
            // 学年, 番号] or a four-item list returns "".
            if (examineePropertyCategoryList.Count == 3 && (examineePropertyCategoryList[0] == "年" || examineePropertyCategoryList[0] == "学年") && (examineePropertyCategoryList[1] == "組" || examineePropertyCategoryList[1] == "クラス") && (examineePropertyCategoryList[2] == "番号" || examineePropertyCategoryList[2] == "学籍番号"))
            {
                // The year and class values are read from row 0 only. Together with the key name
                // list, they select the group handed to GetTestRankDt_YearClass.
                string yearPropertyValue = dt.Rows[0][columnName_YearValue].ToString();
                string classPropertyValue = dt.Rows[0][columnName_ClassValue].ToString();

                //テストIDから順位のdtを取る
                List<long> testIdList = new List<long>();
                foreach (DataRow dr in dt.Rows)
                {
                    testIdList.Add(ArgumentConverter.ConvertTest(parentDataunitId, dr[columnName_TestName].ToString(), resultDataFactory.GetDataunitEntity()));
                }

                DataTable rankDt = null;

                //指定の属性値があるとき
                rankDt = resultDataFactory.GetTestRankDt_YearClass(testIdList, examineePropertyCategoryList, yearPropertyValue, classPropertyValue);


                //その属性順位dtからreportItem返し
                if (rankDt == null)
                {
                    return "";
                }

                return getRank(long.Parse(dt.Rows[0][columnName_ExamineeId].ToString()), rankDt);
            }
            else
            {
                //属性が指定ない場合は空
                return "";
            }
        }
        /// <summary>
        /// 試験内（自校採点を除く）のテスト全体での順位のデータ。
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeRank_Exam(DataTable dt)
        {
            #region 試験内の順位のテストIDを持ってくる(自校の自己採点は飛ばす）
            // The test ids come from the parent data unit's children through
            // GetChildDataunitIdList_removeJikosaiten, not from dt, so dt's test name column is
            // not read here.
            List<long> testIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(parentDataunitId, dataUnitEntity);
            #endregion

            #region 順位dtを取る
            DataTable rankDt = null;

            // Property handling matches GetExamineeRank_Test. The difference is that the rank
            // table spans every test in the exam list.
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                //生徒属性や生徒属性値 指定のある場合その順位dtを取る
                string propertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
                propertyName = ArgumentConverter.ConvertNamelistProperty(propertyName, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());
                if (string.IsNullOrEmpty(propertyName))
                {
                    return "";
                }
                string propertyValue = "";
                using (DataTable valueForFind = dt.Clone())
                {
                    valueForFind.ImportRow(dt.Rows[0]);
                    propertyValue = GetExamineePropertyValue(valueForFind);
                }
                if (string.IsNullOrEmpty(propertyValue))
                {
                    return "";
                }

                //その属性値でその順位dt
                rankDt = resultDataFactory.GetTestRankDt(testIdList, propertyName, propertyValue);

            }
            else
            {
                rankDt = resultDataFactory.GetTestRankDt(testIdList);
            }
            #endregion

            //順位dtからreportItem返し
            if (rankDt == null)
            {
                return "";
            }

            return getRank(long.Parse(dt.Rows[0][columnName_ExamineeId].ToString()), rankDt);
        }
        #endregion

        #region カテゴリ（カテゴリがあるテストの時）の順位 カテゴリ単独 
        /// <summary>
        /// テスト名からテストIDをとり、設問設定のカテゴリについての
        /// 順位のレポートアイテムを作ります。
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeRank_Category(DataTable dt)
        {
            //テストIDを得る
            long testId = ArgumentConverter.ConvertTest(parentDataunitId, dt.Rows[0][columnName_TestName].ToString(), resultDataFactory.GetDataunitEntity());
            // Without a question setting for the test there are no categories to rank by, so "" is
            // returned before any category column is read.
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList());
            if (qse == null)
            {
                return "";
            }

            //カテゴリ値を取る
            string categoryValueName = dt.Rows[0][columnName_TestCategoryName].ToString();
            // The category text is resolved against the question setting. An empty result means
            // the category is not defined for this test.
            categoryValueName = ArgumentConverter.ConvertQuestionCategory(categoryValueName, qse);
            if (string.IsNullOrEmpty(categoryValueName))
            {
                return "";
            }

            //ページのカテゴリアイテム（階層名）が指定あれば取る
            List<string> categoryItemNameList = new List<string>();
            // Any row may name a category item. Blank names are skipped, so an all-blank column
            // leaves the list empty and the rank table is requested with no item names.
            foreach (DataRow row in dt.Rows)
            {
                string nam = row[columnName_TestCategoryItemName].ToString();
                if (string.IsNullOrEmpty(nam))
                {
                    continue;
                }
                else
                {
                    // Each item name is converted with the same test id and question setting, and
                    // the converted value is added as returned.
                    categoryItemNameList.Add(ArgumentConverter.ConvertQuestionCategoryItem(testId, nam, qse));
                }
            }

            DataTable rankDt = null;

            // This branch mirrors the test rank method but passes the single test id, the category
            // name and the item names to GetCategoryRankDt.
            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                //生徒属性や生徒属性値 指定のある場合その順位dtを取る
                string propertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
                propertyName = ArgumentConverter.ConvertNamelistProperty(propertyName, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());
                if (string.IsNullOrEmpty(propertyName))
                {
                    return "";
                }
                string propertyValue = "";
                using (DataTable valueForFind = dt.Clone())
                {
                    valueForFind.ImportRow(dt.Rows[0]);
                    propertyValue = GetExamineePropertyValue(valueForFind);
                }
                if (string.IsNullOrEmpty(propertyValue))
                {
                    return "";
                }

                //その属性値で属性順位dt
                rankDt = resultDataFactory.GetCategoryRankDt(testId, categoryValueName, categoryItemNameList, propertyName, propertyValue);

            }
            else
            {
                //その順位dt
                rankDt = resultDataFactory.GetCategoryRankDt(testId, categoryValueName, categoryItemNameList);
            }


            //その順位dtからreportItem返し
            if (rankDt == null)
            {
                return "";
            }

            // The examinee id again comes from row 0 only, however many item rows dt has.
            return getRank(long.Parse(dt.Rows[0][columnName_ExamineeId].ToString()), rankDt);
        }
        #endregion

        #region カテゴリ（カテゴリがあるテストの時）の順位 試験
        /// <summary>
        /// 試験内（自校採点含まない）のテスト全体での、設問設定のカテゴリについての順位。
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetExamineeRank_Category_Exam(DataTable dt)
        {
            #region 試験のテストIDを持ってくる(自校の自己採点は飛ばす）
            // The exam's tests come from the parent unit's child list, so the category ranking
            // spans all of them.
            List<long> testIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(parentDataunitId, dataUnitEntity);
            #endregion

            // The first test id supplies the question setting for the whole exam, so category
            // names are resolved against that one test. The list must not be empty, or indexing
            // [0] throws.
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testIdList[0], resultDataFactory.GetQuestionSettingEntityList());//先頭のテストIDを使って設問設定を取る
            if (qse == null)
            {
                return "";
            }

            //カテゴリ値取る
            string categoryValueName = dt.Rows[0][columnName_TestCategoryName].ToString();
            categoryValueName = ArgumentConverter.ConvertQuestionCategory(categoryValueName, qse);
            if (string.IsNullOrEmpty(categoryValueName))
            {
                return "";
            }

            //ページのカテゴリアイテム（階層名）が指定あれば取る
            List<string> categoryItemNameList = new List<string>();
            foreach (DataRow row in dt.Rows)
            {
                string nam = row[columnName_TestCategoryItemName].ToString();
                if (string.IsNullOrEmpty(nam))
                {
                    continue;
                }
                else
                {
                    // Item names are also converted against the first test, then passed with the
                    // full test id list to GetCategoryRankDt.
                    categoryItemNameList.Add(ArgumentConverter.ConvertQuestionCategoryItem(testIdList[0], nam, qse));
                }
            }

            #region 順位dtを取る
            DataTable rankDt = null;

            if (dt.Columns.Contains(columnName_ExamineePropertyName))
            {
                //生徒属性や生徒属性値 指定のある場合その順位dtを取る
                string propertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
                propertyName = ArgumentConverter.ConvertNamelistProperty(propertyName, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());
                if (string.IsNullOrEmpty(propertyName))
                {
                    return "";
                }
                string propertyValue = "";
                using (DataTable valueForFind = dt.Clone())
                {
                    valueForFind.ImportRow(dt.Rows[0]);
                    propertyValue = GetExamineePropertyValue(valueForFind);
                }
                if (string.IsNullOrEmpty(propertyValue))
                {
                    return "";
                }

                //その属性値でその順位dt
                rankDt = resultDataFactory.GetCategoryRankDt(testIdList, categoryValueName, categoryItemNameList, propertyName, propertyValue);

            }
            else
            {
                rankDt = resultDataFactory.GetCategoryRankDt(testIdList, categoryValueName, categoryItemNameList);
            }
            #endregion

            //その順位dtからreportItem返し
            if (rankDt == null)
            {
                return "";
            }

            return getRank(long.Parse(dt.Rows[0][columnName_ExamineeId].ToString()), rankDt);
        }
        #endregion

        /// <summary>
        /// dtから指定生徒の順位を探して返す
        /// </summary>
        /// <param name="examineeID"></param>
        /// <param name="rankDt"></param>
        /// <returns></returns>
        private string getRank(long examineeID, DataTable rankDt)
        {
            // The filter compares the id column numerically with the examinee id, for example "<id
            // column> = 1024". Zero matches or duplicate rows both give "-".
            DataRow[] rows = rankDt.Select(NamelistEntity.GetColumnName_displayDt_Id() + " = " + examineeID.ToString());
            if (rows.Length == 1)
            {
                // The rank is returned as the string form of the column named by
                // RankDtCreator.GetRankColumnName.
                return rows[0][RankDtCreator.GetRankColumnName()].ToString();
            }
            else
            {
                return "-";
            }
        }
        #endregion

        #region 得点度数データ
        /// <summary>
        /// Counts examinees whose score in one test falls inside the band given by row 0's minSign,
        /// min, maxSign and max columns.
        /// </summary>
        public int GetFrequencyCount_Test(DataTable dt)
        {
            // The examinee table is used only in the final emptiness check: with no rows in it the
            // count is 0, even if score rows match.
            DataTable examineeDt = resultDataFactory.GetExamineeDt();

            //テストIDを得る
            long testId = ArgumentConverter.ConvertTest(parentDataunitId, dt.Rows[0][columnName_TestName].ToString(), resultDataFactory.GetDataunitEntity());

            // A null score table means the test has no scores, so the count is 0.
            DataTable scoreDt = resultDataFactory.GetTestScoreDataTable(testId);
            if (scoreDt == null)
            {
                return 0;
            }

            //存在生徒のみで存在チェック
            DataRow[] rows = scoreDt.Select("得点 " + dt.Rows[0]["minSign"].ToString() + " " + dt.Rows[0]["min"].ToString() + " AND 得点 " + dt.Rows[0]["maxSign"].ToString() + " " + dt.Rows[0]["max"].ToString() + " AND existsExamineeData = '" + true.ToString() + "'", null);

            // The filter above inserts the band text as it stands. For example, minSign ">=", min
            // "60", maxSign "<", max "70" gives "得点 >= 60 AND 得点 < 70 AND existsExamineeData =
            // 'True'", so only examinees flagged as present are counted.
            if (rows.Length == 0 || examineeDt.Rows.Count == 0)
            {
                return 0;
            }
            else
            {
                return rows.Length;
            }
        }

        /// <summary>
        /// Returns the band count as a fraction of present examinees, not a percentage: 12
        /// examinees in the band out of 40 present gives 0.3.
        /// </summary>
        public double GetFrequencyPercentage_Test(DataTable dt)
        {
            DataTable examineeDt = resultDataFactory.GetExamineeDt();

            //テストIDを得る
            long testId = ArgumentConverter.ConvertTest(parentDataunitId, dt.Rows[0][columnName_TestName].ToString(), resultDataFactory.GetDataunitEntity());

            //存在生徒のみで存在チェック
            DataTable scoreDt = resultDataFactory.GetTestScoreDataTable(testId);
            if (scoreDt == null)
            {
                return 0;
            }

            // The denominator counts only rows whose existsExamineeData column equals the text
            // "True".
            int examineeCount = scoreDt.Select("existsExamineeData = '" + true.ToString() + "'", null).Length;
            // GetFrequencyCount_Test fetches the score table again and applies the band filter to
            // the same dt.
            int frequencyCount = GetFrequencyCount_Test(dt);

            // If either count is zero the result is 0, which also avoids dividing by zero when
            // nobody is present.
            if (examineeCount > 0 && frequencyCount > 0)
            {
                return (double)frequencyCount / (double)examineeCount;
            }
            else
            {
                return 0;
            }
        }
        #endregion

        #region 設問のカテゴリ符号型枠（題名）
        /// <summary>
        /// テストIDと設問設定からカテゴリ名が取れたらそれ返す。無いときは空。 
        /// </summary>
        /// <returns></returns>
        public string GetCategoryName(DataTable dt)
        {
            //テストIDを得る
            string testName = dt.Rows[0][columnName_TestName].ToString();
            // The test name from row 0 becomes the id used to look up the question setting.
            long testId = ArgumentConverter.ConvertTest(parentDataunitId, testName, resultDataFactory.GetDataunitEntity());

            string categoryValueName = dt.Rows[0][columnName_TestCategoryName].ToString();

            // Whatever the question-setting lookup returns, including null when the test has no
            // setting, goes straight to ConvertQuestionCategory.
            return ArgumentConverter.ConvertQuestionCategory(categoryValueName, QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList()));
        }

        /// <summary>
        /// テストIDとカテゴリアイテム名から設問設定のカテゴリアイテム名を返す。
        /// </summary>
        /// <returns></returns>
        public string GetCategoryItemName(DataTable dt)
        {
            //テストIDを得る
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(parentDataunitId, testName, resultDataFactory.GetDataunitEntity());

            //カテゴリアイテム名取る
            string categoryItemName = dt.Rows[0][columnName_TestCategoryItemName].ToString();

            // The item name in row 0 is resolved against the question setting of the same test.
            return ArgumentConverter.ConvertQuestionCategoryItem(testId, categoryItemName, QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList()));
        }

        /// <summary>
        /// テストIDとカテゴリ名から、
        /// 設問設定のそのカテゴリのカテゴリアイテム数を返す。カテゴリが取れない場合は0
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public int GetCategoryItemCount(DataTable dt)
        {
            //テストIDを得る
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(parentDataunitId, testName, resultDataFactory.GetDataunitEntity());

            //カテゴリ名
            string categoryValueName = dt.Rows[0][columnName_TestCategoryName].ToString();
            // The category is resolved first. Only a non-empty name leads to building the
            // item-order entity.
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList());
            categoryValueName = ArgumentConverter.ConvertQuestionCategory(categoryValueName, qse);

            if (string.IsNullOrEmpty(categoryValueName))
            {
                return 0;
            }
            else
            {
                // The entity is built on each call from the question setting and the resolved
                // category name, and its item count is the result.
                CategoryItemOrderEntity coe = new CategoryItemOrderEntity(qse, categoryValueName);

                return coe.CategoryItemCount;
            }
        }
        #endregion

        #region 生徒属性型枠（＝属性項目名。CSVデータでいうと２行１列目）
        /// <summary>
        /// 属性符号名なら属性題名を返す。
        /// </summary>
        /// <returns></returns>
        public string GetNamelistPropertyName(DataTable dt)
        {
            // Only row 0's property text is converted, against the name-list entities and the
            // examinee table.
            string propertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            return ArgumentConverter.ConvertNamelistProperty(propertyName, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());
        }
        #endregion

        #region 設問項目型枠（＝項目名。CSVデータでいうと一行二列目から）
        /// <summary>
        /// テストIDと設問設定からカテゴリ名そして設問番号からカテゴリ項目名出す
        /// </summary>
        /// <returns></returns>
        public string GetQuestionCategoryItemName(DataTable dt)
        {
            //テストIDを得る
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(parentDataunitId, testName, resultDataFactory.GetDataunitEntity());

            string categoryValueName = dt.Rows[0][columnName_TestCategoryName].ToString();
            // Returns "" when the test has no category matching row 0's category text.
            categoryValueName = ArgumentConverter.ConvertQuestionCategory(categoryValueName, QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList()));
            if (categoryValueName.Length == 0)
            {
                return "";  //設問設定の指定ないテスト
            }

            //設問番号
            int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            // The question number in row 0 is 1-based and must parse as an int. GetQuestionName
            // gives the mark column name, which must exist in the test's mark value table.
            string markValueName = GetQuestionName(dt);

            // A missing mark table, or a missing column for this question, both mean there is no
            // item name to show.
            DataTable markValueDt = resultDataFactory.GetTestMarkValueDataTable(testId);
            if (markValueDt == null)
            {
                return "";
            }
            else if (!markValueDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(markValueName))
            {
                //設問定義dtのカラムに指定設問番号の名がないとき
                return "";
            }

            // The question setting is fetched again here to reach its display table.
            QuestionSettingEntity qse = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList());
            if (qse == null)
            {
                return "";  //設問設定の指定ないテスト
            }
            if (qse.DisplayQuestionSettingDt == null)
            {
                return "";  //設問設定の指定ないテスト
            }
            // For example, number 3 reads row index 2, and a display table with only 2 rows
            // returns "" for number 3.
            if (qse.DisplayQuestionSettingDt.Rows.Count < questionNumber)
            {
                return "";  //設問番号が設問設定と整合しない
            }

            // The result is the cell in the resolved category's column on the question's row of
            // the display setting table.
            return qse.DisplayQuestionSettingDt.Rows[questionNumber - 1][categoryValueName].ToString();

        }
        #endregion

        #region 得点が入った全project.examIdのテスト
        /// <summary>
        /// Passes the test id straight to the result data factory and returns its mark value table
        /// unchanged.
        /// </summary>
        public DataTable GetTestMarkValueDataTable(long testId)
        {
            return resultDataFactory.GetTestMarkValueDataTable(testId);
        }
        #endregion       

        #region 統計量データ

        #region 標準偏差
        /// <summary>
        /// テストについて、受験者の点数の平均を出し、散らばりの平均を出して標準偏差を求めます。
        /// 標準偏差が計算できないのは0を返す。
        /// </summary>
        /// <returns></returns>
        public double GetStandardDiviation_Test(DataTable dt)
        {
            //平均
            decimal average = GetAverage_Test(dt);

            // Works on a copy so that writing each examinee id into its rows does not change the
            // caller's table.
            DataTable workDt = dt.Copy();
            // The id column is added when missing, because each pass below writes one examinee id
            // into every row before the attendance and score calls.
            if (!workDt.Columns.Contains(columnName_ExamineeId))
            {
                workDt.Columns.Add(columnName_ExamineeId);
            }

            // This holds the sum of squared differences from the average. It is kept in decimal
            // for each examinee and converted to double only at the end.
            decimal sumV_sub_average_square = 0;
            List<long> examineeIdList = GetExamineeIdList();
            int examineeSum = 0;

            // Every examinee in the id list is tried. Only those present in the test add to the
            // sum and to examineeSum, and absentees are left out of both.
            foreach (long examineeId in examineeIdList)
            {
                foreach (DataRow row in workDt.Rows)
                {
                    row[columnName_ExamineeId] = examineeId;
                }
                // With several test rows, being present in any one of them counts, because
                // GetExamineeAttendance_Test returns true on the first match.
                if (GetExamineeAttendance_Test(workDt))
                {
                    decimal score = GetExamineeScore_Test(workDt);
                    decimal sub = average - score;
                    sub *= sub;
                    sumV_sub_average_square += sub;
                    examineeSum++;
                }
            }

            if (examineeSum > 0)
            {
                // This is the population standard deviation: it divides by the number present, not
                // one less. Scores 60 and 80 with average 70 give 100 + 100 = 200, then 200 / 2 =
                // 100, whose square root is 10.
                return Math.Sqrt((double)sumV_sub_average_square / examineeSum);
            }
            else
            {
                // With no present examinee the sum stays empty, so 0 is returned instead of
                // dividing by zero.
                return 0;
            }
        }

        /// <summary>
        /// 試験の標準偏差
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public double GetStandardDiviation_Exam(DataTable dt)
        {
            //試験のテストID
            List<long> testIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(parentDataunitId, dataUnitEntity);


            //平均
            decimal average = GetAverage_Exam(dt);

            // This uses the same copy-and-stamp approach as the test version. The attendance and
            // score helpers take an explicit test id, so dt's test name column does not drive
            // them.
            DataTable workDt = dt.Copy();
            if (!workDt.Columns.Contains(columnName_ExamineeId))
            {
                workDt.Columns.Add(columnName_ExamineeId);
            }

            decimal sumV_sub_average_square = 0;
            // Candidate examinees come from GetExamineeTestIdList_Attending rather than from
            // GetExamineeIdList.
            List<long> examineeTestIdList_attending = GetExamineeTestIdList_Attending();
            int examineeSum = 0;

            // Each test–examinee pair is checked, so an examinee present in two exam tests adds
            // two squared differences and counts twice. For example, two tests with 3 and 2
            // present examinees give examineeSum 5.
            foreach (long testId in testIdList)
            {
                foreach (long examineeId in examineeTestIdList_attending)
                {
                    foreach (DataRow row in workDt.Rows)
                    {
                        row[columnName_ExamineeId] = examineeId;
                    }
                    if (GetExamineeAttendance_Test_id(workDt, testId))
                    {
                        decimal score = GetExamineeScore_Test_id(workDt, testId);
                        decimal sub = average - score;
                        sub *= sub;
                        sumV_sub_average_square += sub;
                        examineeSum++;
                    }
                }
            }

            // Divides by the number of counted pairs, and gives 0 when there are none.
            if (examineeSum > 0)
            {
                return Math.Sqrt((double)sumV_sub_average_square / examineeSum);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 試験・カテゴリーの標準偏差
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public double GetStandardDiviation_Exam_Category(DataTable dt)
        {
            //試験のテストID
            List<long> testIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(parentDataunitId, dataUnitEntity);

            // The average is the exam-wide category average, matching the category scores read
            // below.
            decimal average = GetAverage_Category_Exam(dt);

            DataTable workDt = dt.Copy();
            if (!workDt.Columns.Contains(columnName_ExamineeId))
            {
                workDt.Columns.Add(columnName_ExamineeId);
            }

            decimal sumV_sub_average_square = 0;
            List<long> examineeTestIdList_attending = GetExamineeTestIdList_Attending();
            int examineeSum = 0;

            // This loops like GetStandardDiviation_Exam but reads each pair's category score.
            // Presence is still judged on the whole test.
            foreach (long testId in testIdList)
            {
                foreach (long examineeId in examineeTestIdList_attending)
                {
                    foreach (DataRow row in workDt.Rows)
                    {
                        row[columnName_ExamineeId] = examineeId;
                    }
                    if (GetExamineeAttendance_Test_id(workDt, testId))
                    {
                        decimal score = GetExamineeScore_Category_id(workDt, testId);
                        decimal sub = average - score;
                        sub *= sub;
                        sumV_sub_average_square += sub;
                        examineeSum++;
                    }
                }
            }

            if (examineeSum > 0)
            {
                return Math.Sqrt((double)sumV_sub_average_square / examineeSum);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// テストについて、選択の生徒属性値と一致する受験者の
        /// 点数の平均を出し、散らばりの平均を出して標準偏差を求めます。
        /// 標準偏差が計算できないのは0を返す。
        /// </summary>
        /// <returns></returns>
        public double GetStandardDiviation_TestxPropertyValue(DataTable dt)
        {
            // The property name from row 0 is resolved first, and an unknown property returns 0
            // before any score is read.
            string propertyName = dt.Rows[0][columnName_ExamineePropertyName].ToString();
            propertyName = ArgumentConverter.ConvertNamelistProperty(propertyName, resultDataFactory.GetNamelistEntityList(), resultDataFactory.GetExamineeDt());
            if (string.IsNullOrEmpty(propertyName))
            {
                return 0;
            }
            string propertyValue = dt.Rows[0][columnName_ExamineePropertyValue].ToString();
            // The selected value text is mapped through the name-list value dictionary for that
            // property. The mapped value is what each examinee's own value is compared with.
            propertyValue = ArgumentConverter.ConvertNamelistPropertyValue(propertyValue, propertyName, resultDataFactory.GetNamelistPropertyValueDictionary());

            //平均
            decimal average = GetAverage_TestPropertyValue(dt);

            DataTable workDt = dt.Copy();
            if (!workDt.Columns.Contains(columnName_ExamineeId))
            {
                workDt.Columns.Add(columnName_ExamineeId);
            }
            // Both property columns are removed from the copy, so the attendance and score calls
            // no longer see them. Columns.Remove throws if dt lacks either column.
            workDt.Columns.Remove(columnName_ExamineePropertyName);
            workDt.Columns.Remove(columnName_ExamineePropertyValue);

            decimal sumV_sub_average_square = 0;
            List<long> examineeIdList = GetExamineeIdList();
            int examineeSum = 0;



            foreach (long examineeId in examineeIdList)
            {
                foreach (DataRow row in workDt.Rows)
                {
                    row[columnName_ExamineeId] = examineeId;
                }
                // Absent examinees are skipped before the property lookup, so no lookup table is
                // built for them.
                if (!GetExamineeAttendance_Test(workDt))
                {
                    continue;
                }

                //取得生徒の属性値を取り、選択属性値と一致する生徒のみ
                DataTable dt_property = new DataTable();
                // For each examinee, a one-row table holds that examinee's id and the unconverted
                // property name from dt, so GetExamineePropertyValue returns that examinee's
                // value.
                dt_property.Columns.Add(columnName_ExamineeId);
                dt_property.Columns.Add(columnName_ExamineePropertyName);
                DataRow newrow = dt_property.NewRow();
                newrow[columnName_ExamineeId] = examineeId;
                newrow[columnName_ExamineePropertyName] = dt.Rows[0][columnName_ExamineePropertyName].ToString();
                dt_property.Rows.Add(newrow);

                string propertyValue_thisExaminee = GetExamineePropertyValue(dt_property);
                // This is an exact string comparison, so only examinees whose value equals the
                // selected one enter the sum.
                if (propertyValue_thisExaminee != propertyValue)
                {
                    continue;
                }

                decimal score = GetExamineeScore_Test(workDt);
                decimal sub = average - score;
                sub *= sub;
                sumV_sub_average_square += sub;
                examineeSum++;
            }

            if (examineeSum > 0)
            {
                // Population deviation over the present examinees that match the property only.
                return Math.Sqrt((double)sumV_sub_average_square / examineeSum);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// テストについて、
        /// 学年・組・番号が生徒キー属性の場合は指定の学年・組の受験者の点数の平均を出し、散らばりの平均を出して標準偏差を求めます。
        /// 標準偏差が計算できないのは0を返す。
        /// </summary>
        /// <returns></returns>
        public double GetStandardDiviation_TestxYearClass(DataTable dt)
        {
            //学年・組・番号で選択のとき
            List<string> examineePropertyCategoryList = GetExamineeKeyPropertyNameList();
            // This uses the same three-key check as GetExamineeRank_Test_YearClass, and any other
            // key layout skips straight to returning 0.
            if (examineePropertyCategoryList.Count == 3 && (examineePropertyCategoryList[0] == "年" || examineePropertyCategoryList[0] == "学年") && (examineePropertyCategoryList[1] == "組" || examineePropertyCategoryList[1] == "クラス") && (examineePropertyCategoryList[2] == "番号" || examineePropertyCategoryList[2] == "学籍番号"))
            {
                string yearPropertyValue = dt.Rows[0][columnName_YearValue].ToString();
                string classPropertyValue = dt.Rows[0][columnName_ClassValue].ToString();

                //選択属性値と一致する生徒の平均点を取る
                decimal average = GetAverage_TestYearClass(dt);

                // The copy drops the year and class columns after they have been read from the
                // original dt, so dt must carry both columns or Columns.Remove throws.
                DataTable workDt = dt.Copy();
                if (!workDt.Columns.Contains(columnName_ExamineeId))
                {
                    workDt.Columns.Add(columnName_ExamineeId);
                }
                workDt.Columns.Remove(columnName_YearValue);
                workDt.Columns.Remove(columnName_ClassValue);

                decimal sumV_sub_average_square = 0;
                // GetExamineeIdList_YearClass limits the candidates to dt's year and class, so the
                // loop needs no per-examinee group check.
                List<long> examineeIdList = GetExamineeIdList_YearClass(dt);
                int examineeSum = 0;

                foreach (long examineeId in examineeIdList)
                {
                    foreach (DataRow row in workDt.Rows)
                    {
                        row[columnName_ExamineeId] = examineeId;
                    }
                    if (!GetExamineeAttendance_Test(workDt))
                    {
                        continue;
                    }

                    decimal score = GetExamineeScore_Test(workDt);
                    decimal sub = average - score;
                    sub *= sub;
                    sumV_sub_average_square += sub;
                    examineeSum++;
                }

                // When no examinee in the group is present this branch is skipped, and the shared
                // return 0 below is reached.
                if (examineeSum > 0)
                {
                    return Math.Sqrt((double)sumV_sub_average_square / examineeSum);
                }
            }

            // This is reached both when the key properties are not year, class and number and when
            // nobody in the group is present.
            return 0;
        }
        #endregion

        #region 教科科目
        /// <summary>
        /// 生徒IDとテスト名からテストIDを選択し、スコアデータに該当生徒の点数があればtrue
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public bool GetExamineeAttendance_Test(DataTable dt)
        {
            // Each row is checked with its own test name and examinee id. The first present pair
            // returns true, and an empty table returns false.
            foreach (DataRow row in dt.Rows)
            {
                string testName = row[columnName_TestName].ToString();
                long testId = ArgumentConverter.ConvertTest(parentDataunitId, testName, resultDataFactory.GetDataunitEntity());
                // Every row needs an examinee id that parses as a long, or long.Parse throws.
                long examineeId = long.Parse(row[columnName_ExamineeId].ToString());

                bool isAttendance = getExamineeAttendance(testId, examineeId);

                if (isAttendance)
                {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Like GetExamineeAttendance_Test, but with a fixed test id, so only the rows' examinee
        /// ids vary and the test name column is not read.
        /// </summary>
        public bool GetExamineeAttendance_Test_id(DataTable dt, long testId)
        {
            foreach (DataRow row in dt.Rows)
            {
                long examineeId = long.Parse(row[columnName_ExamineeId].ToString());

                bool isAttendance = getExamineeAttendance(testId, examineeId);

                if (isAttendance)
                {
                    return true;
                }
            }

            return false;

        }
        #endregion

        #region 受験型
        /// <summary>
        /// 出力パターンで設問設定が登録されているテストIDのうち、受験者が受験したものを返す
        /// </summary>
        /// <param name="dtOrig"></param>
        /// <returns></returns>
        public long[] GetExamineeAttendance_Tests(DataTable dtOrig)
        {
            // These are all exam data ids for the parent unit. The result array has this length,
            // and slots after the last stored test stay 0.
            long[] allExamDatas = getExamIDlist(parentDataunitId);

            long[] ret = new long[allExamDatas.Length];

            //実行テストID
            List<long> jikkousyoriExamIDarray = new List<long>();
            // Output-pattern rows are kept when they belong to the parent unit and have a
            // non-empty test id whose question setting is registered.
            DataTable dtable = examTypeds.Tables["tableName_outPutPattern"];
            foreach (DataRow dr in dtable.Rows)
            {
                if (dr["unitID"].ToString() == parentDataunitId.ToString())
                {
                    if (!string.IsNullOrEmpty(dr["テストID"].ToString()))
                    {
                        // Registration is checked against the master connection with the SQLite
                        // database type for each qualifying row.
                        if (QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString_Master, long.Parse(dr["テストID"].ToString()), Core.BaseDAO.DBType.SQLite))
                        {
                            jikkousyoriExamIDarray.Add(long.Parse(dr["テストID"].ToString()));
                        }
                    }
                }
            }

            // Without an examinee id column there is nobody to check, so every registered test id
            // is returned, in an array sized to that list without zero padding.
            if (!dtOrig.Columns.Contains(columnName_ExamineeId))
            {
                return jikkousyoriExamIDarray.ToArray();
            }

            // Works on a copy of the caller's table, which is disposed after the loops.
            DataTable dt = dtOrig.Copy();

            int j = 0;

            // For each registered id found in allExamDatas, the rows are scanned until one
            // examinee is present, and the id is then stored at position j. For example,
            // allExamDatas {10, 20, 30}, registered {20, 30} and presence only in 30 give {30, 0,
            // 0}.
            for (int i = 0; i < jikkousyoriExamIDarray.Count; i++)
            {
                bool ExamineeAttended_Exam = false;

                for (int k = 0; k < allExamDatas.Length; k++)
                {
                    long lng = allExamDatas[k];
                    // The ids are compared as strings, which gives the same result as comparing
                    // the long values.
                    if (jikkousyoriExamIDarray[i].ToString() == lng.ToString())
                    {
                        foreach (DataRow r in dt.Rows)
                        {
                            long id = long.Parse(r[columnName_ExamineeId].ToString());
                            ExamineeAttended_Exam = getExamineeAttendance(lng, id);
                            if (ExamineeAttended_Exam)
                            {
                                ret[j] = lng;
                                j++;
                                break;
                            }
                        }
                        // Once the id is stored, the search through allExamDatas stops for this
                        // registered id.
                        if (ExamineeAttended_Exam)
                        {
                            break;
                        }
                    }
                }
            }

            dt.Dispose();

            return ret;
        }

        /// <summary>
        /// 受験型符号属性の出力に使う
        /// </summary>
        /// <param name="dataUnitId"></param>
        /// <returns></returns>
        public int getExamTypeCount(long dataUnitId)
        {
            // Counts exam-type rows whose unitID equals the given unit, compared as quoted text.
            return examTypeds.Tables["tableName_examType"].Select("unitID = '" + dataUnitId.ToString() + "'").Length;
        }

        /// <summary>
        /// レポートアイテムの教科（科目）科目数符号属性に使う
        /// </summary>
        /// <param name="dataUnitId"></param>
        /// <param name="jyukenID"></param>
        /// <returns></returns>
        public int getKyoukaCount(long dataUnitId, long jyukenID)
        {
            // Counts exam-type rows that match both the unit and the exam type id.
            return examTypeds.Tables["tableName_examType"].Select("unitID ='" + dataUnitId.ToString() + "' AND 受験型ID = '" + jyukenID.ToString() + "'").Length;
        }

        /// <summary>
        /// 試験IDいれて、出力パターンテーブルから受験型IDのリストを返す
        /// </summary>
        /// <param name="examId"></param>
        /// <returns></returns>
        public List<long> getExamIdList_outPutPattern(long examId)
        {
            // Scans the output-pattern rows of the given unit and collects every non-empty exam
            // type id in row order, keeping duplicates.
            DataTable dt = examTypeds.Tables["tableName_outPutPattern"];

            List<long> ids = new List<long>();
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["unitID"].ToString() == examId.ToString())
                {
                    if (!string.IsNullOrEmpty(dr["受験型ID"].ToString()))
                    {
                        ids.Add(long.Parse(dr["受験型ID"].ToString()));
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// 受験科目数符号属性を作るのに使う。
        /// 受験者の受験型IDで設定しているすべての教科数。
        /// 受験型が取れない場合は0
        /// </summary>
        /// <param name="dt">レポート単位テストID</param>
        /// <returns></returns>
        public int getKyoukaCount(DataTable dt)
        {
            // returnNumOnly reduces row 0's exam type column to a number. getExamAttId uses that
            // number, with the examinee id and dt, to find the examinee's exam type id.
            int TestPosition = returnNumOnly(dt.Rows[0][GetColumnName_examTypeName()].ToString());

            string examineeId = dt.Rows[0][columnName_ExamineeId].ToString();

            string examTypeID = getExamAttId(examineeId, dt, TestPosition);
            // "-" means no exam type was found for the examinee, which gives a count of 0.
            if (examTypeID == "-")
            {
                return 0;
            }
            else
            {
                // Otherwise the count is the number of exam-type rows in the parent unit with that
                // exam type id.
                return examTypeds.Tables["tableName_examType"].Select("unitID ='" + parentDataunitId.ToString() + "' AND 受験型ID = '" + examTypeID + "'").Length;
            }
        }

        /// <summary>
        /// 受験型の中で生徒が最低受験教科数を満たすものの受験型IDの配列をつくって返す
        /// </summary>
        /// <param name="examineeId"></param>
        /// <returns></returns>
        public long[] GetExamineeAttendance_ExamType(string examineeId)
        {
            // All exam-type rows of the parent unit. Their 受験型ID values are collected as strings,
            // without duplicates, in first-seen order.
            DataRow[] rows = examTypeds.Tables["tableName_examType"].Select("unitID = '" + parentDataunitId.ToString() + "'");
            ArrayList altype = new ArrayList(rows.Length);

            for (int i = 0; i < rows.Length; i++)
            {
                if (!altype.Contains(rows[i]["受験型ID"].ToString()))
                {
                    altype.Add(rows[i]["受験型ID"].ToString());
                }
            }

            // There is one slot per distinct exam type, and types the examinee does not satisfy
            // leave trailing slots at 0.
            long[] ret = new long[altype.Count];

            int num = 0;
            for (int i = 0; i < ret.Length; i++)
            {

                long id = long.Parse(altype[i].ToString());

                // Each row of this exam type is a requirement, and the type is kept only if all of
                // them are met.
                DataRow[] r = examTypeds.Tables["tableName_examType"].Select("unitID ='" + parentDataunitId.ToString() + "' AND 受験型ID = '" + id.ToString() + "'");


                bool isEntire = true;

                for (int j = 0; j < r.Length; j++)
                {
                    // A row lists its tests as a comma-separated 教科グループID, or as its テストID when
                    // the group is empty. Each entry must parse as a long.
                    string testIdList_str = r[j]["教科グループID"].ToString();
                    if (testIdList_str == "")
                    {
                        testIdList_str = r[j]["テストID"].ToString();
                    }

                    string[] testIdList = testIdList_str.Split(',');


                    // 選択数 sets how many listed tests must be attended. "必須" and any text
                    // containing "分" keep the minimum at 1, and any other text is parsed as the
                    // minimum.
                    int minimumChoice = 1;
                    string isActuallyzeroAllowed = "";
                    if (r[j]["選択数"].ToString().Contains("分"))
                    {
                        isActuallyzeroAllowed = r[j]["選択数"].ToString();
                    }
                    else if (r[j]["選択数"].ToString() != "必須")
                    {
                        minimumChoice = int.Parse(r[j]["選択数"].ToString());
                    }

                    //答えた数
                    int answered = 0;

                    //テストIDごとに受験しているか調べる
                    for (int k = 0; k < testIdList.Length; k++)
                    {
                        // Each listed test in which the examinee is present adds one to answered.
                        if (getExamineeAttendance(long.Parse(testIdList[k]), long.Parse(examineeId)))
                        {
                            answered++;
                        }

                    }

                    //選択数未満ならこの受験型は満たしていない
                    if (minimumChoice > answered)
                    {
                        // For example, 選択数 "2" with group "11,12,13" and presence in 11 and 13
                        // gives answered 2, which meets the minimum. Presence in 11 alone fails
                        // and marks the type as not met.
                        isEntire = false;
                    }
                }

                if (isEntire)
                {
                    // Met types are packed to the front in the order the types were first seen.
                    ret[num] = long.Parse(altype[i].ToString());
                    num++;
                }
            }

            return ret;
        }
        #endregion

        #region 受験型以外
        /// <summary>
        /// テストのスコアデータに該当受験者が存在生徒として入っていればtrue
        /// </summary>
        /// <param name="testID"></param>
        /// <param name="examineeID"></param>
        /// <returns></returns>
        private bool getExamineeAttendance(long testID, long examineeID)
        {
            // A null score table means the test has no scores, so nobody counts as present.
            DataTable dt = resultDataFactory.GetTestScoreDataTable(testID);
            if (dt == null)
            {
                return false;
            }
            //存在生徒か判定
            DataRow[] rows = dt.Select("[" + NamelistEntity.GetColumnName_displayDt_Id() + "] = " + examineeID.ToString());
            // The examinee needs exactly one row in the score table, and no row or duplicate rows
            // give false.
            if (rows.Length != 1)
            {
                return false;
            }

            // The exists column must hold a boolean string such as "True" or "False", or
            // bool.Parse throws.
            bool isExist = bool.Parse(rows[0][ResultDatasetCreator.GetColumnName_ExistsExamineeData()].ToString());
            if (isExist)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region 偏差値

        /// <summary>
        /// 単体テストの生徒の偏差値。
        /// 受験していなければ偏差値0。標準偏差が0のときは偏差値50
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetExamineeDeviation_Test(DataTable dt)
        {
            //実行生徒でない
            if (!GetExamineeAttendance_Test(dt))
            {
                // An examinee absent from every test row gets 0, which is distinct from the 50
                // used when the spread is zero.
                return 0;
            }

            //標準偏差
            DataTable workDt = dt.Copy();
            // Removing the id column makes GetStandardDiviation_Test add a fresh one and iterate
            // all examinees. dt must contain this column, since Columns.Remove throws otherwise.
            workDt.Columns.Remove(columnName_ExamineeId);
            double standardDiviation = GetStandardDiviation_Test(workDt);
            if (standardDiviation == 0)
            {
                // Identical scores give a deviation of 0, and returning 50 avoids dividing by
                // zero.
                return 50;
            }

            //平均
            decimal average = GetAverage_Test(workDt);

            // The examinee's own score is read from the original dt, which still carries the id.
            decimal myScore = GetExamineeScore_Test(dt);
            decimal sub = myScore - average;
            // A score equal to the average returns 50 directly, the same value the formula would
            // give.
            if (sub == 0)
            {
                return 50;
            }

            // For example, score 80, average 70 and SD 10 give 10 / 10 * 10 + 50 = 60, and score
            // 55 gives -15 / 10 * 10 + 50 = 35.
            return sub / (decimal)standardDiviation * 10 + 50;

        }

        /// <summary>
        /// 単体テストと受験者属性の生徒の偏差値。
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetExamineeDeviation_Test_Property(DataTable dt)
        {
            //実行生徒でない
            if (!GetExamineeAttendance_Test(dt))
            {
                return 0;
            }

            //標準偏差
            DataTable workDt = dt.Copy();
            workDt.Columns.Remove(columnName_ExamineeId);
            // These are the same steps as GetExamineeDeviation_Test, but the spread and average
            // cover only examinees sharing dt's selected property value.
            double standardDiviation = GetStandardDiviation_TestxPropertyValue(workDt);
            if (standardDiviation == 0)
            {
                return 50;
            }

            //平均
            decimal average = GetAverage_TestPropertyValue(workDt);

            // The own score is the plain test score; the property filter applies only to the group
            // statistics.
            decimal myScore = GetExamineeScore_Test(dt);
            decimal sub = myScore - average;
            if (sub == 0)
            {
                return 50;
            }

            return sub / (decimal)standardDiviation * 10 + 50;

        }

        /// <summary>
        /// 単体テストと学年組（クラス）の生徒の偏差値。
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetExamineeDeviation_Test_YearClass(DataTable dt)
        {
            //実行生徒でない
            if (!GetExamineeAttendance_Test(dt))
            {
                return 0;
            }

            //標準偏差
            DataTable workDt = dt.Copy();
            workDt.Columns.Remove(columnName_ExamineeId);
            // The spread and average come from the examinee's year and class group. When the key
            // properties are not year, class and number, the deviation is 0 and the method returns
            // 50.
            double standardDiviation = GetStandardDiviation_TestxYearClass(workDt);
            if (standardDiviation == 0)
            {
                return 50;
            }

            //平均
            decimal average = GetAverage_TestYearClass(workDt);

            decimal myScore = GetExamineeScore_Test(dt);
            decimal sub = myScore - average;
            if (sub == 0)
            {
                return 50;
            }

            return sub / (decimal)standardDiviation * 10 + 50;

        }

        /// <summary>
        /// 試験の偏差値。
        /// 偏差値計算できないときは偏差値50
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetExamineeDeviation_Exam(DataTable dt)
        {
            //標準偏差
            DataTable workDt = dt.Copy();
            // Unlike the test variants, there is no attendance check first, so an examinee present
            // in no exam test keeps myScore at 0 below.
            workDt.Columns.Remove(columnName_ExamineeId);
            double standardDiviation = GetStandardDiviation_Exam(workDt);
            if (standardDiviation == 0)
            {
                return 50;
            }

            //平均
            decimal average = GetAverage_Exam(workDt);

            List<long> testIdList_forExam = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(parentDataunitId, dataUnitEntity);

            decimal myScore = 0;

            // The score is taken from the first exam test, in list order, in which the examinee is
            // present, and later tests are not read.
            foreach (long testId in testIdList_forExam)
            {
                if (GetExamineeAttendance_Test_id(dt, testId))
                {
                    myScore = GetExamineeScore_Test_id(dt, testId);
                    break;
                }
            }

            decimal sub = myScore - average;
            if (sub == 0)
            {
                return 50;
            }

            // Uses the same formula as the single-test deviation, with the exam-wide average and
            // standard deviation.
            return sub / (decimal)standardDiviation * 10 + 50;

        }

        /// <summary>
        /// 試験・カテゴリーの偏差値。
        /// 偏差値計算できないときは偏差値50
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetExamineeDeviation_Exam_Category(DataTable dt)
        {
            //標準偏差
            DataTable workDt = dt.Copy();
            workDt.Columns.Remove(columnName_ExamineeId);
            // The spread and average are the exam-wide category statistics, matching the category
            // score read below.
            double standardDiviation = GetStandardDiviation_Exam_Category(workDt);
            if (standardDiviation == 0)
            {
                return 50;
            }

            //カテゴリの平均
            decimal average = GetAverage_Category_Exam(workDt);

            decimal myScore = 0;

            List<long> testIdList_forExam = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(parentDataunitId, dataUnitEntity);

            foreach (long testId in testIdList_forExam)
            {
                if (GetExamineeAttendance_Test_id(dt, testId))
                {
                    // The category score comes from the first exam test the examinee attended.
                    myScore = GetExamineeScore_Category_id(dt, testId);
                    break;
                }
            }

            decimal sub = myScore - average;
            if (sub == 0)
            {
                return 50;
            }

            return sub / (decimal)standardDiviation * 10 + 50;

        }
        #endregion

        #region Excel統計量から
        /// <summary>
        /// 受験者の中の最高点
        /// 生徒指定ない場合の作表用
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public decimal GetMaximumScore_Test(DataTable dt)
        {
            // The maximum starts at 0, so with no present examinees, or only negative scores, 0 is
            // returned.
            decimal max = 0;
            DataTable workDt = dt.Copy();
            // As in the deviation methods, every row of the copy is stamped with each examinee id
            // in turn before the attendance and score calls.
            if (!workDt.Columns.Contains(columnName_ExamineeId)) { workDt.Columns.Add(columnName_ExamineeId); }
            List<long> examineeIdList = GetExamineeIdList();
            foreach (long examineeId in examineeIdList)
            {
                foreach (DataRow row in workDt.Rows)
                {
                    row[columnName_ExamineeId] = examineeId;
                }
                if (GetExamineeAttendance_Test(workDt))
                {
                    // Keeps the larger of the running maximum and each present examinee's score.
                    max = Math.Max(max, GetExamineeScore_Test(workDt));
                }
            }
            return max;
        }
        #endregion

        #endregion
    }

}
