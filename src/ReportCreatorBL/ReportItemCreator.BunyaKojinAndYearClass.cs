/*
 * Supplies values for report items: it finds the test whose subject option is 国語 under the current
 * data unit, works out an examinee's category deviation from category score tables, parses weight
 * strings, and resolves examinee ID lists and year/class pairs from the name list. Report-item
 * methods read their inputs from the first row of the passed DataTable and resolve test names to
 * IDs through ArgumentConverter within parentDataunitId. ScannedDataEntityListCreator walks a data
 * unit and its descendants, collecting an entity for each unit that has a read sheet.
 * QuestionScoreDtCreator copies an examinee table, matches each examinee to one scanned row by key
 * properties, scores each question dataset and leaves out big-question ranges that a choice
 * setting excludes.
 */
using Definition;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace ReportCreatorBL
{
    public partial class ReportItemCreator:IDisposable
    {
        #region メソッド

        #region 証明帳票用メソッド

        /// <summary>
        /// 対象受験者の国語テストにおける分野別偏差値を文字列で返す。
        /// [200]=(1.0[180]-1.0[180])/58.8*10+50
        /// </summary>
        /// <returns>偏差値。算出できない場合は"-"</returns>
        public string bunyaDev_kojin(DataTable dt)
        {
            // The target category name comes from the first row only, so dt must have at least one
            // row and a bunya column.
            string bunyaName = dt.Rows[0]["bunya"].ToString();

            // Output pattern rows of the current unit list candidate test IDs; blank IDs are
            // skipped, and when several tests have subject 国語 the last one is kept because the
            // loop does not break.
            DataRow[] rows = examTypeds.Tables["tableName_outPutPattern"].Select("unitID = '" + parentDataunitId.ToString() + "'");
            long kokugoTestId = -1;
            for (int i = 0; i < rows.Length; i++)
            {
                if (rows[i]["テストID"].ToString() != "")
                {
                    long tId = long.Parse(rows[i]["テストID"].ToString());
                    DataRow[] subjRow = resultDataFactory.GetDataunitEntity().OptionDt.Select("DATAUNITID =" + tId + " AND DATAUNITOPTIONNAME = '科目'");
                    // subjRow[0] expects each listed test to have a 科目 option row; with none, the
                    // indexer throws.
                    string data = subjRow[0]["DATAUNITOPTIONTYPE"].ToString();
                    if ("国語" == data)
                    {
                        kokugoTestId = tId;
                    }
                }
            }
            if (kokugoTestId == -1) { return "-"; };
            // bunyaNum is the 分類N key of the test's テスト科目 category, e.g. 分類2; a missing test or a
            // missing key both yield "-".
            string bunyaNum = getKamokuBunya(kokugoTestId);
            if (bunyaNum == "") { return "-"; };
            Definition.QuestionSetting.QuestionSettingEntity qsEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoTestId, resultDataFactory.GetQuestionSettingEntityList());
            string convertedCategoryName = ArgumentConverter.ConvertQuestionCategory(bunyaNum, QuestionSettingEntityGetter.GetQuestionSettingEntity(kokugoTestId, resultDataFactory.GetQuestionSettingEntityList()));

            if (string.IsNullOrEmpty(convertedCategoryName) == true) { return ""; }

            Definition.QuestionSetting.CategoryItemOrderEntity itemOrderEntity = new Definition.QuestionSetting.CategoryItemOrderEntity(qsEntity, convertedCategoryName);

            // Item keys are built as bunyaNum + "_" + i, so with 分類2 and three items the keys are
            // 分類2_1 to 分類2_3; only an item whose converted name equals bunyaName goes on, and the
            // method returns on that item unless a continue below moves past it.
            for (int i = 1; i <= itemOrderEntity.CategoryItemCount; i++)
            {//１から分類小計の個数まで
                string str = ArgumentConverter.ConvertQuestionCategoryItem(kokugoTestId, bunyaNum + "_" + i, qsEntity);
                if (bunyaName != str)
                {//対象分野名と分野名が一致しない場合スキップ
                    continue;
                }

                long kojinExamineeId = long.Parse(dt.Rows[0][columnName_ExamineeId].ToString());

                //受験者数計算
                ////受験者数計算(同じフォルダ・同じテスト名のテスト)

                List<long> attList = bunyaAttIDList(GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(kokugoTestId), convertedCategoryName, str);
                // The examinee must be in the attendance list for this category item; an empty
                // list or an absent examinee yields "-".
                if(attList.Count==0 || attList.Contains(kojinExamineeId) == false)
                {
                    return "-";
                }

                ////受験者の5教科得点計算
                decimal kojinScoreSum = 0;

                System.Data.DataTable testSevenCategoryDt = resultDataFactory.GetCategoryScoreDt(kokugoTestId,convertedCategoryName);//科目別得点表
                // A missing table or column moves on to the next item; unless a later item has the
                // same name, the loop ends and "-" is returned.
                if(testSevenCategoryDt == null) { continue; }
                if (testSevenCategoryDt.Columns.Contains(str)==false) { continue; }//受け取ったデータに対象分野名の列がない場合スキップ

                decimal kojinTestSevenScore = 0;
                // The filter compares the ID column with the examinee ID as an unquoted number.
                using (var dv=new System.Data.DataView(testSevenCategoryDt, "[" + Definition.NamelistEntity.GetColumnName_displayDt_Id() + "] = " + kojinExamineeId, "", DataViewRowState.CurrentRows))
                {
                    if (dv.Count!=1){ continue; }//この受験者のデータがそのテストにない、またはデータが重複する場合はスキップ
                    string sevenScoreCategory = dv[0][str].ToString();
                    // TryParse leaves the score at 0 when the cell is empty or not numeric.
                    decimal.TryParse(sevenScoreCategory, out kojinTestSevenScore);
                }
                kojinScoreSum += kojinTestSevenScore;

                ////受験者数計算(同じフォルダ・同じテスト名のテスト)
                decimal averageSum = 0;
                int averagePeopleNum = 0;

                ////平均値計算
                List<long> testIdList = bunyaAttList(GetResultDataFactory_All().GetTestIDList_SameFolder_SameName(kokugoTestId), convertedCategoryName, str);
                // An empty list ends with "-"; otherwise the sum comes from the first test whose
                // table exists and has the item column, and the break stops after that one table.
                if (testIdList.Count == 0) { return "-"; }
                foreach (long otherTestId in testIdList)
                {//受験したラウンド数分以下の操作を繰り返す
                    System.Data.DataTable testSevenSorceDt = GetResultDataFactory_All().GetCategoryScoreDt(otherTestId, convertedCategoryName);
                    if (testSevenSorceDt == null) { 
                        //他のテストを取ってくる
                        continue;
                    };

                    if (testSevenSorceDt.Columns.Contains(str) == false) { continue; }//対象分野名の列がない場合スキップ

                    // Only rows whose existence flag equals "True", the string form of true, are
                    // kept, so examinees without scanned data add nothing to the sum.
                    System.Data.DataView dv_attending = new System.Data.DataView(testSevenSorceDt, "[" + ResultDatasetCreator.GetColumnName_ExistsExamineeData() + "] = '" + true.ToString() + "'", null, System.Data.DataViewRowState.CurrentRows);

                    //得点推移よりある行すべてに対して
                    using (dv_attending)
                    {
                        // Each kept cell must parse as a decimal, or decimal.Parse throws.
                        foreach (DataRowView drv in dv_attending)
                        {
                            //合計得点の全受験者配列 + （合計得点の平均値を引きたいがそとでやる)
                            averageSum += decimal.Parse(drv[str].ToString());//
                        };
                    }
                    //一回受け取れば終了
                    break;
                }

                ////受験者数計算
                averagePeopleNum += getExamineeCount_Test_SameFolder_SameTestName(kokugoTestId);

                ////全受験者平均
                decimal averageScore = 0;
                // The divisor is the count from getExamineeCount_Test_SameFolder_SameTestName, not
                // the number of rows summed; if the sum or the count is zero, the average stays 0.
                if (averageSum > 0 && averagePeopleNum > 0)
                {
                    averageScore = averageSum / averagePeopleNum;
                }

                ///偏差値の計算
                string bunyaDevStr = bunyaDev(dt);
                // The value from bunyaDev divides the score difference; "-" from it ends the
                // method.
                if(bunyaDevStr == "-") { return "-"; };
                decimal bunyaDevValue = decimal.Parse(bunyaDevStr);
                double diffScore = (double)(kojinScoreSum - averageScore);
                if(diffScore == 0) { return "50";};
                // Example: score 70, average 60 and divisor 10 give 10 / 10 * 10 + 50 = 60; an
                // exact zero difference already returned "50" above without dividing.
                return (diffScore / (double)bunyaDevValue * 10 + 50).ToString();
            }

            return "-";
        }

        /// <summary>
        /// 科目分野情報を返す。
        /// 分類１、分類２、など科目分野名が入る
        /// </summary>
        /// <returns>分類１，分類２など科目分野名</returns>
        public string getKamokuBunya(long testId)
        {
            //問題数設定エンティティとカテゴリ名を受け取り、カテゴリ名に対する変数名を返す
            Definition.QuestionSetting.QuestionSettingEntity qsEntity = QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList());
            // No question setting entity for the test gives an empty string, which the caller
            // above treats as no category.
            if(qsEntity == null)
            {
                return "";
            }
            for (int i = 0; i < qsEntity.QuestionCategoryDt.Rows.Count; i++)
            {
                // Keys are numbered by row position from 1: a match in the third row (index 2)
                // returns 分類3; the first match wins, and no match returns an empty string.
                if (qsEntity.QuestionCategoryDt.Rows[i][Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString() == "テスト科目")
                {
                    return "分類" + (i + 1).ToString();
                }
            }
            return "";

        }

        /// <summary>
        /// 利用できるテストかどうかを返す。
        /// </summary>
        public bool checkTestUsed(long id)
        {
            // Usability means only that the factory returns a table; an empty table still counts
            // as usable.
            System.Data.DataTable testSevenSorceDt = resultDataFactory.GetTestScoreDataTable(id);
            if (testSevenSorceDt == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 傾重のString値をdecimalにして返す
        /// </summary>
        public decimal getKajyu(string kajuStr)
        {
            //変数宣言
            decimal kajyu_decimal = 0;

            //正規表現オブジェクト作成
            Regex regex = new Regex("[^0-9./]");

            //数値以外を除外
            string kajyu = regex.Replace(kajuStr, "");

            //スラッシュで分割
            if (kajuStr.Contains("/"))
            {
                // The slash check uses the raw string but splitting uses the filtered text, so
                // 3/4倍 filters to 3/4 and gives 0.75.
                var split_kajyu = kajyu.Split('/');
                // Anything other than two parts, such as 1/2/3, gives weight 1; an empty or
                // non-numeric part as in /4 makes decimal.Parse throw, and a zero denominator
                // throws DivideByZeroException.
                if (split_kajyu.Length == 2)
                {
                    kajyu_decimal = decimal.Parse(split_kajyu[0]) / decimal.Parse(split_kajyu[1]);
                }
                else
                {
                    kajyu_decimal = 1;
                }
            }
            else
            {
                // Without a slash, text with no digits or dots filters to empty and yields 1; 2.5点
                // gives 2.5, while 1.2.3 throws in Parse.
                if (kajyu.Length == 0)
                {
                    kajyu_decimal = 1;
                }
                else
                {
                    kajyu_decimal = decimal.Parse(kajyu);
                }
            }

            return kajyu_decimal;
        }

        #endregion

        #region 個人用メソッド

        /// <summary>
        /// 対象受験者のカテゴリ中点番号を取得する
        /// </summary>
        public string GetQuestionCategoryNumberForIndividualReport2(DataTable dt)
        {
            //テスト明、カテゴリ名、カテゴリ内問題番号、受験者IDを取得
            string testName = dt.Rows[0][columnName_TestName].ToString();
            // The question number cell must parse as an int, or int.Parse throws.
            long testId = ArgumentConverter.ConvertTest(parentDataunitId, testName, resultDataFactory.GetDataunitEntity());
            int questionNumber = int.Parse(dt.Rows[0][columnName_QuestionNumber].ToString());
            string categoryName = dt.Rows[0][columnName_TestCategoryName].ToString();
            string convertedCategoryName = ArgumentConverter.ConvertQuestionCategory(categoryName, QuestionSettingEntityGetter.GetQuestionSettingEntity(testId, resultDataFactory.GetQuestionSettingEntityList()));
            // An unresolved category returns an empty string before IndividualReport is created;
            // otherwise both the converted and the original category name are passed on.
            if (string.IsNullOrEmpty(convertedCategoryName) == true) { return ""; }
            return new IndividualReport().GetCategoryItemNumber(testId, questionNumber, convertedCategoryName, GetResultDataFactory_All(), categoryName);
        }

        /// <summary>
        /// 名簿から年・組の組み合わせを重複なしで取得する
        /// </summary>
        /// <returns>年・組の一覧。キー項目が年・組・番号でない場合はnull</returns>
        public System.Data.DataTable GetYearClassValueCount()
        {
            //キー項目プロパティを取得する
            List<string> pNameList = GetExamineeKeyPropertyNameList();
            // A table is produced only for a three-part key of year, class and number in that
            // order, each under one of the listed names; any other key list returns null.
            if (pNameList.Count == 3)
            {
                if ((pNameList[0] == "年" || pNameList[0]=="学年") && (pNameList[1] == "組" || pNameList[1] == "クラス") && (pNameList[2] == "番号" || pNameList[2] == "学籍番号"))
                {
                    //テーブル取得
                    List<Definition.NamelistEntity> list = resultDataFactory.GetNamelistEntityList();
                    // Grouping reads the first name list entity's display table; each pair appears
                    // once, in the order it first occurs, and null cells form a group of their
                    // own.
                    var distinctItems =
                    from r in System.Data.DataTableExtensions.AsEnumerable(list[0].DisplayNamelistDt)
                    group r by new { Year= r.Field<string>(pNameList[0]), Class = r.Field<string>(pNameList[1]) } into g
                    select g.Key;

                    var t = new System.Data.DataTable();
                    t.Columns.Add("Year");
                    t.Columns.Add("Class");
                    foreach (var item in distinctItems)
                    {
                        // Insert line
                        System.Data.DataRow newRow = t.NewRow();
                        newRow["Year"] = item.Year;
                        newRow["Class"] = item.Class;
                        t.Rows.Add(newRow);
                    }
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Year and class come from the first row of dt; unlike the methods below, no test is
        /// resolved, so the list is not limited to attending examinees.
        /// </summary>
        public List<long> GetExamineeIdList_YearClass(DataTable dt)
        {
            ///年、クラス値を取得
            string yearValue = dt.Rows[0][columnName_YearValue].ToString();
            string classValue = dt.Rows[0][columnName_ClassValue].ToString();
            ///対象の受講者ID一覧を取得
            ExamineeIdListGetter getter = new ExamineeIdListGetter();

            return getter.GetExamineeIdList_YearClass(resultDataFactory, yearValue, classValue);
        }

        /// <summary>
        /// Counts the list from the same getter call that GetExamineeIdList_Attending_YearClass
        /// returns for the same dt.
        /// </summary>
        public int GetExamineeCount_Attending_YearClass(DataTable dt)
        {
            ///テスト名、年・クラス値を取得
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(parentDataunitId, testName, resultDataFactory.GetDataunitEntity());
            string yearValue = dt.Rows[0][columnName_YearValue].ToString();
            string classValue = dt.Rows[0][columnName_ClassValue].ToString();
            ///対象の受講者ID一覧を取得
            ExamineeIdListGetter getter = new ExamineeIdListGetter();
            var ids = getter.GetExamineeIdList_Attending_YearClass(resultDataFactory, testId, yearValue, classValue);
            ///対象受講者数を返す
            return ids.Count();
        }


        public List<long> GetExamineeIdList_Attending_YearClass(DataTable dt)
        {
            ///テスト名、年・クラス値を取得
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(parentDataunitId, testName, resultDataFactory.GetDataunitEntity());
            string yearValue = dt.Rows[0][columnName_YearValue].ToString();
            string classValue = dt.Rows[0][columnName_ClassValue].ToString();
            ///対象の受講者ID一覧を取得
            ExamineeIdListGetter getter = new ExamineeIdListGetter();

            return getter.GetExamineeIdList_Attending_YearClass(resultDataFactory, testId, yearValue, classValue);
        }

        /// <summary>
        /// Returns the same attending year/class list as GetExamineeIdList_Attending_YearClass for
        /// the same dt.
        /// </summary>
        public List<long> gett(DataTable dt)
        {
            ///テスト名、年・クラス値を取得
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(parentDataunitId, testName, resultDataFactory.GetDataunitEntity());
            string yearValue = dt.Rows[0][columnName_YearValue].ToString();
            string classValue = dt.Rows[0][columnName_ClassValue].ToString();
            ///対象の受講者ID一覧を取得
            ExamineeIdListGetter getter = new ExamineeIdListGetter();

            var X= getter.GetExamineeIdList_Attending(parentDataunitId, resultDataFactory);

            var Z = getter.GetExamineeIdList_Attending_YearClass(resultDataFactory, testId, yearValue, classValue);

            return getter.GetExamineeIdList_Attending_YearClass(resultDataFactory, testId, yearValue, classValue);
        }


        /// <summary>
        /// Inputs match the attending list; ordering by score happens inside the getter.
        /// </summary>
        public List<long> GetExamineeIdList_Attending_OrderByScore_YearClass(DataTable dt)
        {
            ///テスト名、年・クラス値を取得
            string testName = dt.Rows[0][columnName_TestName].ToString();
            long testId = ArgumentConverter.ConvertTest(parentDataunitId, testName, resultDataFactory.GetDataunitEntity());
            string yearValue = dt.Rows[0][columnName_YearValue].ToString();
            string classValue = dt.Rows[0][columnName_ClassValue].ToString();
            ///対象の受講者ID一覧を取得
            ExamineeIdListGetter getter = new ExamineeIdListGetter();

            return getter.GetExamineeIdList_Attending_OrderByScore_YearClass(resultDataFactory, testId, yearValue, classValue);
        }
        #endregion

        #endregion
    }

}
namespace ReportCreatorBL
{
    /// <summary>
    /// Recursion adds a unit before its descendants and follows the order of
    /// GetChildDataunitIdList, giving a pre-order walk of the unit tree.
    /// </summary>
    class ScannedDataEntityListCreator
    {
        /// <summary>
        /// 再帰的にすべてのデータユニットを探索し、取得した読み取りシートエンティティをリストで返す
        /// カエリ値は指定されたデータユニットとその子すべて
        /// </summary>
        public List<Definition.ScannedDataEntityUseDataUnit> CreateScannedDataEntityList(long parentDataunitId, Definition.DataunitEntity dataunitEntity, string connectionString, Core.BaseDAO.DBType dbType)
        {
            List<Definition.ScannedDataEntityUseDataUnit> rtnList = new List<ScannedDataEntityUseDataUnit>();

            // Only a unit with a read sheet adds an entity; the connection string and DB type pass
            // unchanged to every recursive call.
            if (Definition.ScannedDataEntityUseDataUnit.GetExistReadSheet(connectionString, parentDataunitId, dbType))
            {
                rtnList.Add(new Definition.ScannedDataEntityUseDataUnit(connectionString, parentDataunitId, dbType, false, false, false));
            }

            List<long> childDataunitList = dataunitEntity.GetChildDataunitIdList(parentDataunitId);
            foreach (long childDataunit in childDataunitList)
            {
                // Every child is searched; the call adds the child itself only when it has a read
                // sheet, and still collects read sheets further down under it.
                rtnList.AddRange(CreateScannedDataEntityList(childDataunit, dataunitEntity, connectionString, dbType));
            }

            return rtnList;
        }



    }
}
namespace ReportCreatorBL
{
    internal class QuestionScoreDtCreator
    {
        /// <summary>
        /// Set by CreateDt and read by GetSkipColumnNameList, so calling GetSkipColumnNameList
        /// before CreateDt leaves it null.
        /// </summary>
        private Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity;

        public System.Data.DataTable CreateDt(System.Data.DataTable examineeDt, System.Data.DataTable displayScannedDt, List<string> keyPropertyNameList, List<string> questionNameList, List<System.Data.DataSet> questionDsList, Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity)
        {
            this.questionSettingEntity = questionSettingEntity;
            // Work is done on a copy, so adding columns and scores leaves examineeDt unchanged.
            System.Data.DataTable returnTable = examineeDt.Copy();
            //表示用読み取りテーブルにあって、受験者テーブルにないカテゴリ小計得点の列だけを追加していく
            for (int i = 0; i < questionNameList.Count; i++)
            {
                string questionName = questionNameList[i];
                // A question column is added only when the scanned table has it and the copy lacks
                // it, so existing examinee columns are neither duplicated nor replaced.
                if (displayScannedDt.Columns.Cast<System.Data.DataColumn>().Select(x => x.ColumnName).Contains(questionName))
                {
                    if (!returnTable.Columns.Cast<System.Data.DataColumn>().Select(x => x.ColumnName).Contains(questionName))
                    {
                        returnTable.Columns.Add(questionNameList[i], typeof(string));
                    }
                }
            }
            //読み取りデータ有無列も追加しておく
            returnTable.Columns.Add(ResultDatasetCreator.GetColumnName_ExistsExamineeData(), typeof(bool));

            // The existence column added above must not already be in examineeDt, since adding a
            // duplicate column name throws.
            foreach (System.Data.DataRow row in returnTable.Rows)
            {
                string selectedString = "";
                foreach (string keyPropertyName in keyPropertyNameList)
                {
                    if (selectedString.Length > 0)
                    {
                        selectedString += " AND ";
                    }
                    string searchPropertyColumnName = ExamineeDtCreator.GetPropertyColumnName(keyPropertyName);
                    // Builds a filter like 年 = '2' AND 組 = 'A' from the examinee's property
                    // columns, doubling apostrophes so it's becomes 'it''s' inside the quotes.
                    selectedString += keyPropertyName + " = '" + row[searchPropertyColumnName].ToString().Replace("'", "''") + "'";
                }
                System.Data.DataRow[] targetRows = displayScannedDt.Select(selectedString, null);
                bool attending = false;
                // Exactly one scanned row marks the examinee as attending; none or several leave
                // the flag false and the score cells empty.
                if (targetRows.Length == 1)
                {
                    List<string> skipColumnNameList = new List<string>();
                    // Skip names are computed only when big-question settings have rows; otherwise
                    // every question is written.
                    if (this.questionSettingEntity.BigQuestionSettingDt.Rows.Count > 0)
                    {
                        skipColumnNameList = GetSkipColumnNameList(targetRows[0]);
                    }
                    for (int i = 0; i < questionDsList.Count; i++)
                    {
                        System.Data.DataSet questionDs = questionDsList[i];
                        System.Collections.Generic.List<string> valueList = new List<string>();
                        System.Data.DataTable questionNameTable = questionDs.Tables["設問名"];
                        // Values are gathered in the order of the 設問名 table, and each field name
                        // must be a column of the scanned row or the indexer throws.
                        for (int j = 0; j < questionNameTable.Rows.Count; j++)
                        {
                            string fieldName = questionNameTable.Rows[j][0].ToString();
                            valueList.Add(targetRows[0][fieldName].ToString());
                        }
                        decimal score = QuestionSettingBL.QuestionScorer.IGetScoreFactory.CreateIGetScore(questionDs).GetScore(questionDs, valueList);

                        // The score goes under the dataset's first field name, adding that column
                        // if missing; the decimal is written into a string-typed column.
                        string questionName = questionNameTable.Rows[0][0].ToString();
                        if (!skipColumnNameList.Contains(questionName))
                        {
                            if (!returnTable.Columns.Cast<System.Data.DataColumn>().Select(x => x.ColumnName).Contains(questionName))
                            {
                                returnTable.Columns.Add(questionName, typeof(string));
                            }
                            row[questionName] = score;
                        }
                    }
                    attending = true;
                }
                row[ResultDatasetCreator.GetColumnName_ExistsExamineeData()] = attending;
            }
            return returnTable;
        }

        public List<string> GetSkipColumnNameList(DataRow scannedDatarow)
        {
            List<string> skipColumnNameList = new List<string>();
            // Requires a settings row named isBigQuestionChoice; with none, indexing [0] throws,
            // and its value must parse as a bool.
            DataRow[] bigQuestionRows = questionSettingEntity.BigQuestionSettingDt.AsEnumerable().Select(row => new { row, columnName = row.Field<string>(Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_BigQuestionSetting_OptionName()) }).Where(c => c.columnName == "isBigQuestionChoice").Select(c => c.row).ToArray();
            bool isBiQuestionChoice = bool.Parse(bigQuestionRows[0][Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_BigQuestionSetting_OptionValue()].ToString());
            // When the entity's isBigQuestionChoice is false, no range is skipped and the list
            // stays empty.
            if (questionSettingEntity.BigQuestionSetting.isBigQuestionChoice)
            {
                //大問選択する設定だった場合、回答する枚数（大問数）を取得する。
                int answerNum = questionSettingEntity.BigQuestionSetting.answerBigQuestionCount;
                List<string> checkedColumnNameList = new List<string>();
                // Ranges are checked in rangeList order and the first answerNum marked ones count.
                // Example: answerNum 2 with A, B, C all marked counts A and B and skips C; if A is
                // unmarked, A is skipped and B and C count.
                int checkedCount = 0;
                //その範囲でチェックされていたら回答したと判定する
                //設問の範囲ごとに
                foreach (var rangeData in questionSettingEntity.BigQuestionSetting.rangeList)
                {
                    checkedColumnNameList.Clear();
                    string startCategoryColumnName = rangeData.startQuestionName;
                    string endCategoryColumnName = rangeData.endQuestionName;
                    //範囲の列名のリストを取り出す
                    List<string> rangeColumnNameList = questionSettingEntity.BigQuestionSetting.GetRangeColumnNamelist(startCategoryColumnName, endCategoryColumnName, questionSettingEntity.sheetInfoEntity);
                    //指定回数マークされているかどうかを判定する
                    if (checkedCount < answerNum)
                    {
                        if (CheckMarkSelectRange(scannedDatarow, startCategoryColumnName, endCategoryColumnName, rangeColumnNameList, ref checkedColumnNameList))
                        {
                            checkedCount++;
                        }
                        else
                        {
                            //選択していないなら無視する先に入れておく
                            skipColumnNameList.AddRange(rangeColumnNameList.ToArray());
                        }
                    }
                    else
                    {
                        // Once the quota is met, each remaining range is skipped whether or not it
                        // is marked.
                        CheckMarkSelectRange(scannedDatarow, startCategoryColumnName, endCategoryColumnName, rangeColumnNameList, ref checkedColumnNameList);
                        //すでに指定回数チェックされているなら無視リストに入れておく
                        skipColumnNameList.AddRange(rangeColumnNameList.ToArray());
                    }
                }
            }
            return skipColumnNameList;

        }


        /// <summary>
        /// Columns are walked in the scanned table's order; the first in-range column starts a run
        /// and the next column outside the range ends the walk, so only the first contiguous block
        /// of range columns is examined.
        /// </summary>
        private bool CheckMarkSelectRange(DataRow scannedDatarow, string startCategoryColumnName, string endCategoryColumnName, List<string> rangeColumnNameList, ref List<string> columnNameList)
        {
            //該当する列
            bool checkIndirect = false;
            bool yourChoice = false;
            foreach (DataColumn col in scannedDatarow.Table.Columns)
            {
                if (yourChoice && !rangeColumnNameList.Contains(col.ColumnName))
                {
                    break;
                }
                else if (yourChoice || rangeColumnNameList.Contains(col.ColumnName))
                {
                    yourChoice = true;
                    columnNameList.Add(col.ColumnName);
                    // A non-empty cell in that block counts as a mark and returns true at once;
                    // DBNull converts to an empty string and counts as unmarked, and each visited
                    // name is appended to the caller's list.
                    if (!checkIndirect && scannedDatarow[col.ColumnName].ToString().Length > 0)
                    {
                        //回答してあったら、チェックされているのでtrueを返す。
                        return true;
                    }
                }

            }
            return false;
        }

    }
}
