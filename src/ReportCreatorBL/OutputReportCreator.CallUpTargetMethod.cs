/*
 * Routes a report-item request to the matching method of the reportItemCreator member and returns
 * that method's result as object. The request is a method name string plus a loosely typed object
 * array. A large switch on the exact name picks the target, reads each parameter from args by
 * position, and casts or unboxes it to the type the target expects. Names with no case go to
 * Core.CallUpMember, which receives the same target object, name and array. Nothing is caught
 * here, so a bad cast, a short or null array, or a failure inside the target reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Definition;

using OfficeOpenXml;

using System.Data.OleDb;
using PdfDealer;


namespace ReportCreatorBL
{
    public partial class OutputReportCreator : IDisposable
    {
        /// <summary>
        /// 返却値がある場合はそのまま返す。
        /// 返却値がない場合はnullを返す。
        /// メソッドの実行時に何らかのエラーが発生した時はExceptionをなげる。
        /// </summary>
        /// <param name="MethodName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public object callUpTargetMethod(string MethodName, object[] args = null)
        {
            // Matching is ordinal and case-sensitive, so "GetSchoolName" and "getSchoolName" reach
            // different targets. A name that differs only in case from a listed one skips the
            // switch. A null MethodName matches no case without throwing and also goes to the
            // fallback below. The switch has no default branch, and every listed case returns, so
            // only unmatched names leave it.
            switch (MethodName)
            {

                // Single-table cases read only args[0] and use a reference cast. A null element
                // passes through as a null DataTable, and a non-DataTable element throws
                // InvalidCastException. A null args array throws NullReferenceException, and an
                // empty one throws IndexOutOfRangeException, both before the target runs. Extra
                // elements beyond the first are ignored. For example,
                // callUpTargetMethod("GetDataunitName", new object[] { table }) returns whatever
                // GetDataunitName(table) returns.
                case "GetDataunitName"://決められた単位で実施した場合の単位の名前一覧。"GetDataunitName(DataTable table)"
                    // Each case returns the target's result converted to object, so a value-type
                    // result arrives boxed and the caller must unbox it to its exact type. A
                    // return expression cannot be void, so every target reached through the switch
                    // has a return value.
                    return reportItemCreator.GetDataunitName((DataTable)args[0]);

                case "GetTestID":///テストIDの一覧。"GetTestID(DataTable table)"
                    return reportItemCreator.GetTestID((DataTable)args[0]);

                // This key and the other keys that call a parameterless target never touch args.
                // They work with the default null array and with any array, whose contents are
                // then ignored.
                case "GetExamineeIdList":///受験者IDの一覧。"GetExamineeIdList()"
                    return reportItemCreator.GetExamineeIdList();

                case "GetExamineeIdList_Attending"://受験した生徒の受験者ID。"GetExamineeIdList_Attending()"
                    return reportItemCreator.GetExamineeIdList_Attending();

                case "GetExamineeTestIdList_Attending"://受験したテストのテストID。"GetExamineeTestIdList_Attending()"
                    return reportItemCreator.GetExamineeTestIdList_Attending();

                case "GetExamineeIdList_NoAttending"://受験していない生徒の受験者ID。"GetExamineeIdList_NoAttending()"
                    return reportItemCreator.GetExamineeIdList_NoAttending();

                // This key takes a DataTable, while the three GetExamineeIdList keys above take
                // nothing. Passing an array to a parameterless key is harmless, but leaving args
                // null here throws NullReferenceException at args[0].
                case "GetExamineeIdList_Property"://属性ごとの受験者の一覧。"GetExamineeIdList_Property(DataTable table)"
                    return reportItemCreator.GetExamineeIdList_Property((DataTable)args[0]);

                case "GetExamineeExamIdList_Attending": //受験した試験の教科ごとの目標設定に使用する、実施順の格納された人数分listを返す
                    return reportItemCreator.GetExamineeExamIdList_Attending();

                case "GetExamineeKeyValueString"://生徒と主な属性値。"GetExamineeKeyValueString(DataTable table)"
                    return reportItemCreator.GetExamineeKeyValueString((DataTable)args[0]);


                // These three lower-case keys sit beside "GetExamineeName" but are distinct
                // entries. Callers must use the lower-case initial exactly as written, or the
                // request leaves the switch and goes to the fallback.
                case "getExamineeYear":
                    return reportItemCreator.getExamineeYear((DataTable)args[0]);
                case "getExamineeClass":
                    return reportItemCreator.getExamineeClass((DataTable)args[0]);
                case "getExamineeNum":
                    return reportItemCreator.getExamineeNum((DataTable)args[0]);
                case "GetExamineeName"://受験者の名前。"GetExamineeName(DataTable table)"
                    return reportItemCreator.GetExamineeName((DataTable)args[0]);

                case "GetExamineePropertyValue"://受験者の属性値。"GetExamineePropertyValue(DataTable table)"
                    return reportItemCreator.GetExamineePropertyValue((DataTable)args[0]);

                case "GetPropertyValueCount"://属性値の数。"GetPropertyValueCount(DataTable table)"
                    return reportItemCreator.GetPropertyValueCount((DataTable)args[0]);

                case "GetPropertyValue"://属性値の一覧。"GetPropertyValue(DataTable table)"
                    return reportItemCreator.GetPropertyValue((DataTable)args[0]);

                case "GetPropertyValueExamineeCount"://属性ごとの人数。"GetPropertyValueExamineeCount(DataTable table)"
                    return reportItemCreator.GetPropertyValueExamineeCount((DataTable)args[0]);

                case "GetTestName"://テストの名前。"GetTestName(DataTable table)"
                    return reportItemCreator.GetTestName((DataTable)args[0]);

                case "GetExamName"://試験の名前。"GetExamName(DataTable table)"
                    return reportItemCreator.GetExamName((DataTable)args[0]);

                case "GetTestPropertyValue"://テストの属性値。"GetTestPropertyValue(DataTable table)"
                    return reportItemCreator.GetTestPropertyValue((DataTable)args[0]);

                case "GetSchoolName":///学校ごとの名前。"GetSchoolName(DataTable table)"
                    return reportItemCreator.GetSchoolName((DataTable)args[0]);


                //Exam_Testの単位で他テストの任意の訪問先のテストからデータを集める
                case "GetTestDateTimePropertyValueAndFormat"://"GetTestDateTimePropertyValueAndFormat(DataTable table)"
                    // A reference cast never converts data. A DataView or DataSet in args[0] is
                    // rejected with InvalidCastException rather than turned into a table, and the
                    // same holds for every DataTable slot in this method.
                    return reportItemCreator.GetTestDateTimePropertyValueAndFormat((DataTable)args[0]);
                // Keys ending in _Test and _Tests are separate entries with separate targets, so a
                // one-letter difference in the name selects a different method.
                case "GetPointAllocation_Test":///問題ごとの配点。"GetPointAllocation_Test(DataTable table)"
                    return reportItemCreator.GetPointAllocation_Test((DataTable)args[0]);

                case "GetExamineeScore_Test":///得点配列型で受験者の得点。"GetExamineeScore_Test(DataTable table)"
                    return reportItemCreator.GetExamineeScore_Test((DataTable)args[0]);
                case "GetExamineeScore_Test_id":///得点配列型で受験者の得点。"GetExamineeScore_Test(DataTable table, Nullable<long> MinTestID)"
                    // Two-argument cases with a long second parameter unbox args[1] with (long),
                    // which needs that element to be a boxed long exactly. A boxed int such as 5
                    // throws InvalidCastException, 5L works, and a null element throws
                    // NullReferenceException. Arguments are evaluated left to right, so a bad
                    // args[0] is reported first, and the target never runs if either cast fails.
                    // Whatever the target's parameter type, the value it receives here is never
                    // null, because the unboxing has already succeeded.
                    return reportItemCreator.GetExamineeScore_Test_id((DataTable)args[0], (long)args[1]);
                case "GetExamineeScoreRate_Test":///得点配列型で受験者の得点率。"GetExamineeScoreRate_Test(DataTable table)"
                    return reportItemCreator.GetExamineeScoreRate_Test((DataTable)args[0]);

                case "GetExamineeScorePercentage_Test":///得点配列型で受験者の得点率。"GetExamineeScorePercentage_Test(DataTable table)"
                    return reportItemCreator.GetExamineeScorePercentage_Test((DataTable)args[0]);

                case "GetAverage_Test":///平均点。"GetAverage_Test(DataTable table)"
                    // "GetAverage_Test" and "GetAverage_Exam" below are independent keys with the
                    // same single-DataTable shape. The suffix alone decides which target computes
                    // the value.
                    return reportItemCreator.GetAverage_Test((DataTable)args[0]);

                case "GetAverage_Exam":///平均点。"GetAverage_Exam(DataTable table)"
                    return reportItemCreator.GetAverage_Exam((DataTable)args[0]);

                case "GetAverage_TestxExamineeProperty"://属性ごとの平均点。"GetAverage_TestxExamineeProperty(DataTable table)"
                    return reportItemCreator.GetAverage_TestxExamineeProperty((DataTable)args[0]);

                case "GetAverage_TestPropertyValue"://テストの種類ごとの平均点。"GetAverage_TestPropertyValue(DataTable table)"
                    return reportItemCreator.GetAverage_TestPropertyValue((DataTable)args[0]);

                case "GetPointAllocation_Category"://大問ごとの配点。"GetPointAllocation_Category(DataTable table)"
                    return reportItemCreator.GetPointAllocation_Category((DataTable)args[0]);

                case "GetExamineeScore_Category"://大問ごとの受験者の得点。"GetExamineeScore_Category(DataTable table)"
                    return reportItemCreator.GetExamineeScore_Category((DataTable)args[0]);
                case "GetExamineeScore_Category_id":///得点配列型で受験者の得点。"GetExamineeScore_Category(DataTable table, Nullable<long> MinTestID)"
                    // Same argument shape as GetExamineeScore_Test_id: a DataTable or null first,
                    // then a boxed long. With new object[] { table, 7L } the target receives table
                    // and 7.
                    return reportItemCreator.GetExamineeScore_Category_id((DataTable)args[0], (long)args[1]);

                case "GetExamineeScoreRate_Category"://大問ごとの受験者の得点率。"GetExamineeScoreRate_Category(DataTable table)"
                    return reportItemCreator.GetExamineeScoreRate_Category((DataTable)args[0]);

                case "GetExamineeScorePercentage_Category"://大問ごとの受験者の得点率。"GetExamineeScorePercentage_Category(DataTable table)"
                    return reportItemCreator.GetExamineeScorePercentage_Category((DataTable)args[0]);

                case "GetAverage_Category"://大問ごとの平均点。"GetAverage_Category(DataTable table)"
                    return reportItemCreator.GetAverage_Category((DataTable)args[0]);

                case "GetAverage_Category_Exam"://試験の大問ごとの平均点。"GetAverage_Category_Exam(DataTable table)"
                    return reportItemCreator.GetAverage_Category_Exam((DataTable)args[0]);

                case "GetAverage_CategoryxExamineeProperty"://属性ごとの大問ごとの平均点。"GetAverage_CategoryxExamineeProperty(DataTable table)"
                    return reportItemCreator.GetAverage_CategoryxExamineeProperty((DataTable)args[0]);

                case "GetAverage_CategoryxPropertyValue"://テストの種類ごとの大問ごとの平均点。"GetAverage_CategoryxPropertyValue(DataTable table)"
                    return reportItemCreator.GetAverage_CategoryxPropertyValue((DataTable)args[0]);

                case "GetExamineeRank_Test"://受験者の順位。"GetExamineeRank_Test(DataTable table)"
                    return reportItemCreator.GetExamineeRank_Test((DataTable)args[0]);

                case "GetExamineeRank_Exam"://受験者の試験の総合順位。"GetExamineeRank_Exam(DataTable table)"
                    return reportItemCreator.GetExamineeRank_Exam((DataTable)args[0]);

                case "GetExamineeRank_Category"://受験者の大問ごとの順位。"GetExamineeRank_Category(DataTable table)"
                    return reportItemCreator.GetExamineeRank_Category((DataTable)args[0]);

                case "GetExamineeRank_Category_Exam"://受験者の試験の総合大問ごとの順位。"GetExamineeRank_Category_Exam(DataTable table)"
                    return reportItemCreator.GetExamineeRank_Category_Exam((DataTable)args[0]);

                case "GetFrequencyCount_Test"://得点分布の人数。"GetFrequencyCount_Test(DataTable table)"
                    return reportItemCreator.GetFrequencyCount_Test((DataTable)args[0]);

                case "GetFrequencyPercentage_Test"://得点分布の人数。"GetFrequencyPercentage_Test(DataTable table)"
                    return reportItemCreator.GetFrequencyPercentage_Test((DataTable)args[0]);

                case "GetCategoryName"://大問の番号一覧。"GetCategoryName(DataTable table)"
                    return reportItemCreator.GetCategoryName((DataTable)args[0]);

                case "GetCategoryItemName":///大問の項目別の番号一覧。"GetCategoryItemName(DataTable table)"
                    return reportItemCreator.GetCategoryItemName((DataTable)args[0]);

                case "GetCategoryItemCount"://大問の項目別の番号の数。"GetCategoryItemCount(DataTable table)"
                    return reportItemCreator.GetCategoryItemCount((DataTable)args[0]);

                case "GetNamelistPropertyName"://エクセル出力の変更後の属性の番号一覧
                    return reportItemCreator.GetNamelistPropertyName((DataTable)args[0]);

                case "GetQuestionCategoryItemName":
                    return reportItemCreator.GetQuestionCategoryItemName((DataTable)args[0]);

                case "GetStandardDiviation_Test"://標準偏差。"GetStandardDiviation_Test(DataTable table)"
                    return reportItemCreator.GetStandardDiviation_Test((DataTable)args[0]);

                case "GetStandardDiviation_Exam"://標準偏差。"GetStandardDiviation_Exam(DataTable table)"
                    return reportItemCreator.GetStandardDiviation_Exam((DataTable)args[0]);

                case "GetStandardDiviation_Exam_Category"://大問の標準偏差。"GetStandardDiviation_Exam_Category(DataTable table)"
                    return reportItemCreator.GetStandardDiviation_Exam_Category((DataTable)args[0]);

                case "GetStandardDiviation_TestxPropertyValue"://属性値ごとの標準偏差。"GetStandardDiviation_TestxPropertyValue(DataTable table)"
                    return reportItemCreator.GetStandardDiviation_TestxPropertyValue((DataTable)args[0]);

                case "GetExamineeAttendance_Test"://受験者の受験。"GetExamineeAttendance_Test(DataTable table)"
                    return reportItemCreator.GetExamineeAttendance_Test((DataTable)args[0]);

                case "GetExamineeAttendance_Test_id"://受験者の受験。"GetExamineeAttendance_Test(DataTable table, Nullable<long> MinTestID)"
                    // Like the other _id keys, this one unboxes args[1] to long. A boxed int or
                    // null in that slot fails before GetExamineeAttendance_Test_id is called.
                    return reportItemCreator.GetExamineeAttendance_Test_id((DataTable)args[0], (long)args[1]);

                case "GetExamineeAttendance_Tests":
                    return reportItemCreator.GetExamineeAttendance_Tests((DataTable)args[0]);

                case "GetExamineeAttendance_ExamType":
                    // Unlike its neighbours, this target takes a string. A null element passes
                    // through as null, and any non-string value, including a DataTable, throws
                    // InvalidCastException.
                    return reportItemCreator.GetExamineeAttendance_ExamType((string)args[0]);

                case "GetExamineeDeviation_Test"://偏差値。"GetExamineeDeviation_Test(DataTable table)"
                    return reportItemCreator.GetExamineeDeviation_Test((DataTable)args[0]);

                case "GetExamineeDeviation_Exam"://偏差値。"GetExamineeDeviation_Exam(DataTable table)"
                    return reportItemCreator.GetExamineeDeviation_Exam((DataTable)args[0]);

                case "GetExamineeDeviation_Exam_Category"://大問の偏差値。"GetExamineeDeviation_Exam_Category(DataTable table)"
                    return reportItemCreator.GetExamineeDeviation_Exam_Category((DataTable)args[0]);

                case "GetMaximumScore_Test"://最高点。"GetMaximumScore_Test(DataTable table)"
                    return reportItemCreator.GetMaximumScore_Test((DataTable)args[0]);

                case "GetMaximumScore_TestxPropertyValue"://属性値ごとの最高点。"GetMaximumScore_TestxPropertyValue(DataTable table)"
                    return reportItemCreator.GetMaximumScore_TestxPropertyValue((DataTable)args[0]);

                case "GetMinimumScore_Test"://最低点。"GetMinimumScore_Test(DataTable table)"
                    return reportItemCreator.GetMinimumScore_Test((DataTable)args[0]);

                case "GetMinimumScore_TestxPropertyValue"://属性値ごとの最低点。"GetMinimumScore_TestxPropertyValue(DataTable table)"
                    return reportItemCreator.GetMinimumScore_TestxPropertyValue((DataTable)args[0]);

                // The _SameFolder_SameTestName keys are independent entries with their own targets
                // and take the same single DataTable as their plain counterparts. Dropping the
                // suffix from the name selects the plain method instead.
                case "GetMinimumScore_Test_SameFolder_SameTestName"://同じフォルダー内において同じ名前のテストの最低点。"GetMinimumScore_Test_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetMinimumScore_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetExamineeCount_Test"://テストの受験者の人数。"GetExamineeCount_Test(DataTable table)"
                    return reportItemCreator.GetExamineeCount_Test((DataTable)args[0]);

                case "GetExamineeCount_TestxPropertyValue"://属性値ごとテストの受験者の人数。"GetExamineeCount_TestxPropertyValue(DataTable table)"
                    return reportItemCreator.GetExamineeCount_TestxPropertyValue((DataTable)args[0]);

                case "GetExamineeIdList_OrderByScore":///得点順にソートされた受験者の受験者ID。"GetExamineeIdList_OrderByScore(DataTable table)"
                    return reportItemCreator.GetExamineeIdList_OrderByScore((DataTable)args[0]);

                case "GetExamineeIdList_Attending_OrderByScore"://得点順にソートされた受験した生徒の受験者ID。"GetExamineeIdList_Attending_OrderByScore(DataTable table)"
                    return reportItemCreator.GetExamineeIdList_Attending_OrderByScore((DataTable)args[0]);

                // This key and "GetExamineeTextIdList_Attending" below ignore args entirely. The
                // _OrderByScore keys around them require a DataTable in args[0].
                case "GetExamineeIdList_Attending_NoSort":
                    return reportItemCreator.GetExamineeIdList_Attending_NoSort();

                case "GetExamineeTextIdList_Attending":
                    return reportItemCreator.GetExamineeTextIdList_Attending();

                case "GetExamineeIdList_Attending_OrderByScoreAndExamineePropertyValue"://属性値と得点順にソートされた受験した生徒の受験者ID。"GetExamineeIdList_Attending_OrderByScoreAndExamineePropertyValue(DataTable table)"
                    return reportItemCreator.GetExamineeIdList_Attending_OrderByScoreAndExamineePropertyValue((DataTable)args[0]);

                case "GetExamineeKeyPropertyNameList":///受験者の主な属性の名前。"GetExamineeKeyPropertyNameList()"
                    return reportItemCreator.GetExamineeKeyPropertyNameList();

                case "GetQuestionErrata":///問題の訂正値。"GetQuestionErrata(DataTable table)"
                    return reportItemCreator.GetQuestionErrata((DataTable)args[0]);

                case "GetQuestionNomark":///採用しない入力値。"GetQuestionNomark(DataTable table)"
                    return reportItemCreator.GetQuestionNomark((DataTable)args[0]);

                case "GetQuestionAnswer"://問題の正答選択肢。"GetQuestionAnswer(DataTable table)"
                    return reportItemCreator.GetQuestionAnswer((DataTable)args[0]);

                case "GetExamineeJpgfilepath":///受験者の被写体写真ファイルの絶対パス配列。"GetExamineeJpgfilepath(DataTable table)"
                    return reportItemCreator.GetExamineeJpgfilepath((DataTable)args[0]);

                case "GetQuestionAnswerByQuestionName":
                    return reportItemCreator.GetQuestionAnswerByQuestionName((DataTable)args[0]);

                case "GetQuestionName":
                    return reportItemCreator.GetQuestionName((DataTable)args[0]);

                case "GetExamineeCount_Test_SameFolder_SameTestName":///同じフォルダー内において同じ名前のテストの受験者の人数。"GetExamineeCount_Test_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetExamineeCount_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetAverage_Test_SameFolder_SameTestName":///同じフォルダー内において同じ名前のテストの平均点。"GetAverage_Test_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetAverage_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetAverage_Category_SameFolder_SameTestName":///同じフォルダー内において同じ名前のテストの大問ごとの平均点
                    return reportItemCreator.GetAverage_Category_SameFolder_SameTestName((DataTable)args[0]);

                case "GetMaximumScore_Test_SameFolder_SameTestName":///同じフォルダー内において同じ名前のテストの最高点。"GetMaximumScore_Test_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetMaximumScore_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionNumberListForErrata":
                    return reportItemCreator.GetQuestionNumberListForErrata((DataTable)args[0]);

                case "GetErrataValueListForErrata":
                    return reportItemCreator.GetErrataValueListForErrata((DataTable)args[0]);

                case "GetCorrectAnswerCountListForErrata"://訂正用の正解者数リストを取得
                    return reportItemCreator.GetCorrectAnswerCountListForErrata((DataTable)args[0]);

                case "GetQuestionNumberListForSP":
                    return reportItemCreator.GetQuestionNumberListForSP((DataTable)args[0]);

                case "GetErrataValueListForSP":
                    return reportItemCreator.GetErrataValueListForSP((DataTable)args[0]);


                case "GetExamineeIdList_OrderByCorrectQuestionCount":///正解した問題の数の順にソートされた受験者の受験者ID。"GetExamineeIdList_OrderByCorrectQuestionCount(DataTable table)"
                    return reportItemCreator.GetExamineeIdList_OrderByCorrectQuestionCount((DataTable)args[0]);

                case "GetFrequencyCount_TestxPropertyValue"://属性値ごとの得点分布の人数。"GetFrequencyCount_TestxPropertyValue(DataTable table)"
                    return reportItemCreator.GetFrequencyCount_TestxPropertyValue((DataTable)args[0]);

                case "GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_Test":///問題ごとの正答率及び識別指数。"GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_Test(DataTable table)"
                    return reportItemCreator.GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_Test((DataTable)args[0]);

                case "GetAnswerRateByQuestionAndChoice_Test":///問題ごとに選択肢ごとの解答率。"GetAnswerRateByQuestionAndChoice_Test(DataTable table)"
                    return reportItemCreator.GetAnswerRateByQuestionAndChoice_Test((DataTable)args[0]);

                case "GetAnswerRateByQuestionAndChoice_TestxProperty"://属性値ごとの問題ごとに選択肢ごとの解答率。"GetAnswerRateByQuestionAndChoice_TestxProperty(DataTable table)"
                    return reportItemCreator.GetAnswerRateByQuestionAndChoice_TestxProperty((DataTable)args[0]);

                case "GetQuestionCategoryNumberForIndividualReport":///集計表の問題の大問ごとの番号一覧。"GetQuestionCategoryNumberForIndividualReport(DataTable table)"
                    return reportItemCreator.GetQuestionCategoryNumberForIndividualReport((DataTable)args[0]);

                case "GetCorrectAnswerForIndividualReport":///問題ごとの正解。"GetCorrectAnswerForIndividualReport(DataTable table)"
                    return reportItemCreator.GetCorrectAnswerForIndividualReport((DataTable)args[0]);
                // This key reads args[0] as a DataTable. It needs a non-null args array with at
                // least one element, even when the table itself is null.
                case "GetCorrectAnswerForIndividualReport2"://個表		※試験名；未実施："----" "GetCorrectAnswerForIndividualReport2()"
                    return reportItemCreator.GetCorrectAnswerForIndividualReport2((DataTable)args[0]);

                case "GetCorrectAnswerForIndividualReport_exam":///問題ごとの正解。"GetCorrectAnswerForIndividualReport_exam(DataTable table)"
                    return reportItemCreator.GetCorrectAnswerForIndividualReport_exam((DataTable)args[0]);

                case "GetExamineeAnswerForIndividualReport":///受験者ごとの問題に対するマークした番号。"GetExamineeAnswerForIndividualReport(DataTable table)"
                    return reportItemCreator.GetExamineeAnswerForIndividualReport((DataTable)args[0]);

                case "GetExamineeAnswerForIndividualReport_exam":///試験の受験者ごとの問題に対するマークした番号。"GetExamineeAnswerForIndividualReport_exam(DataTable table)"
                    return reportItemCreator.GetExamineeAnswerForIndividualReport_exam((DataTable)args[0]);

                case "GetAnswerPointForIndividualReport":///受験者ごとの問題に対する得点。"GetAnswerPointForIndividualReport(DataTable table)"
                    return reportItemCreator.GetAnswerPointForIndividualReport((DataTable)args[0]);
                case "GetAnswerPointForIndividualReport2":///個表
                    return reportItemCreator.GetAnswerPointForIndividualReport2((DataTable)args[0]);

                case "GetCorrectAnswerRateForIndividualReport":///問題ごとの正答率。"GetCorrectAnswerRateForIndividualReport(DataTable table)"
                    return reportItemCreator.GetCorrectAnswerRateForIndividualReport((DataTable)args[0]);

                case "GetPointForIndividualReport":///個表のテストごとの点数、%、順位。"GetPointForIndividualReport(DataTable table)"
                    return reportItemCreator.GetPointForIndividualReport((DataTable)args[0]);

                case "GetDrawBackColorForIndividualReport_Answer":///個表出力の解答欄のそれぞれのセルの数字の背景で色づけしたい場合のマス目と色ワードオブジェクトのforeach行列[?{X:横方向の列アクセス,Y:縦方向の列アクセス,Excel:エクセルの列古式で指定, WordColor:色ワードオブジェクト},?{},・・・]。"GetDrawBackColorForIndividualReport_Answer(DataTable table)"
                    return reportItemCreator.GetDrawBackColorForIndividualReport_Answer((DataTable)args[0]);

                case "GetDrawBackColorForIndividualReport_CorrectAnswerRate":///個表出力の正答率欄のそれぞれのセルの数字の背景で色づけしたい場合のマス目と色ワードオブジェクトのforeach行列[?{X:横方向の列アクセス,Y:縦方向の列アクセス,Excel:エクセルの列古式で指定, WordColor:色ワードオブジェクト},?{},・・・]。"GetDrawBackColorForIndividualReport_CorrectAnswerRate(DataTable table)"
                    return reportItemCreator.GetDrawBackColorForIndividualReport_CorrectAnswerRate((DataTable)args[0]);

                case "GetScoreRateFrequencyPercentage_Test"://得点率分布の割合。"GetScoreRateFrequencyPercentage_Test(DataTable table)"
                    return reportItemCreator.GetScoreRateFrequencyPercentage_Test((DataTable)args[0]);

                case "GetQuestionCorrectAnswerCount"://問題の正答数。"GetQuestionCorrectAnswerCount(DataTable table)"
                    return reportItemCreator.GetQuestionCorrectAnswerCount((DataTable)args[0]);

                case "GetQuestionCorrectAnswerCount_SameFolder_SameTestName":///同じフォルダー内において同じ名前のテストの問題に対する正答の人数。"GetQuestionCorrectAnswerCount_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetQuestionCorrectAnswerCount_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionCorrectAnswerRate"://問題の正答率。"GetQuestionCorrectAnswerRate(DataTable table)"
                    return reportItemCreator.GetQuestionCorrectAnswerRate((DataTable)args[0]);

                case "GetQuestionCorrectAnswerRate_SameFolder_SameTestName"://同じフォルダー内において同じ名前のテストの問題に対する正答率。"GetQuestionCorrectAnswerRate_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetQuestionCorrectAnswerRate_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionCorrectAnswerPercentage_SameFolder_SameTestName":///同じフォルダー内において同じ名前のテストの問題に対する正答の%。"GetQuestionCorrectAnswerPercentage_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetQuestionCorrectAnswerPercentage_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerCount"://問題の誤答数。"GetQuestionIncorrectAnswerCount(DataTable table)"
                    return reportItemCreator.GetQuestionIncorrectAnswerCount((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerCount_SameFolder_SameTestName":///同じフォルダー内において同じ名前のテストの問題に対する誤答の人数。"GetQuestionIncorrectAnswerCount_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetQuestionIncorrectAnswerCount_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount"://集計表の問題の誤答数から無解答数を除いた値。企画届４－２９の試験での"GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount(DataTable table)"
                    return reportItemCreator.GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount_SameFolder_SameTestName"://複数テストにおいて同名のテストに対するGetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount
                    return reportItemCreator.GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerRate"://問題の誤答率。"GetQuestionIncorrectAnswerRate(DataTable table)"
                    return reportItemCreator.GetQuestionIncorrectAnswerRate((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerRate_SameFolder_SameTestName"://同じフォルダー内において同じ名前のテストの問題に対する誤答率。"GetQuestionIncorrectAnswerRate_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetQuestionIncorrectAnswerRate_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate"://集計表の問題の誤答率から無解答率を除いた値。企画届４－２９の試験での"GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate(DataTable table)"
                    return reportItemCreator.GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate_SameFolder_SameTestName"://複数テストにおいて同名のテストに対するGetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate
                    return reportItemCreator.GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionNoAnswerCount"://集計表の問題の無答数。"GetQuestionNoAnswerCount(DataTable table)"
                    return reportItemCreator.GetQuestionNoAnswerCount((DataTable)args[0]);

                case "GetQuestionNoAnswerCount_SameFolder_SameTestName"://複数テストにおいて同名のテストに対するGetQuestionNoAnswerCount
                    return reportItemCreator.GetQuestionNoAnswerCount_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionNoAnswerRate"://集計表の問題の無答率。"GetQuestionNoAnswerRate(DataTable table)"
                    return reportItemCreator.GetQuestionNoAnswerRate((DataTable)args[0]);

                case "GetQuestionNoAnswerRate_SameFolder_SameTestName"://複数テストにおいて同名のテストに対するGetQuestionNoAnswerRate
                    return reportItemCreator.GetQuestionNoAnswerRate_SameFolder_SameTestName((DataTable)args[0]);

                case "GetExamineeRank_Test_SameFolder_SameTestName"://同じフォルダー内において同じ名前のテストの受験者の階級。"GetExamineeRank_Test_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetExamineeRank_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetFrequencyCount_Test_SameFolder_SameTestName"://同じフォルダー内において同じ名前のテストの得点度数分布。"GetFrequencyCount_Test_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetFrequencyCount_Test_SameFolder_SameTestName((DataTable)args[0]);
                case "GetFrequencyPercentage_Test_SameFolder_SameTestName":///同じフォルダー内において同じ名前のテストの得点度数分布割合。"GetFrequencyPercentage_Test_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetFrequencyPercentage_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetStandardDiviation_Test_SameFolder_SameTestName"://同じフォルダー内において同じ名前のテストの標準偏差。"GetStandardDiviation_Test_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetStandardDiviation_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetExamineeDeviation_Test_SameFolder_SameTestName"://同じフォルダー内において同じ名前のテストの受験者の偏差値。"GetExamineeDeviation_Test_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetExamineeDeviation_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetStandardDiviation_Category"://大問の標準偏差。"GetStandardDiviation_Category(DataTable table)"
                    return reportItemCreator.GetStandardDiviation_Category((DataTable)args[0]);

                case "GetStandardDiviation_CategoryxPropertyValue"://属性値ごとの大問の標準偏差。"GetStandardDiviation_CategoryxPropertyValue(DataTable table)"
                    return reportItemCreator.GetStandardDiviation_CategoryxPropertyValue((DataTable)args[0]);

                case "GetStandardDiviation_Category_SameFolder_SameTestName"://同じフォルダー内において同じ名前のテストの大問の標準偏差。"GetStandardDiviation_Category_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetStandardDiviation_Category_SameFolder_SameTestName((DataTable)args[0]);

                case "GetExamineeDeviation_Category"://大問の受験者の偏差値。"GetExamineeDeviation_Category(DataTable table)"
                    return reportItemCreator.GetExamineeDeviation_Category((DataTable)args[0]);

                case "GetExamineeDeviation_Category_SameFolder_SameTestName"://同じフォルダー内において同じ名前のテストの大問の受験者の偏差値。"GetExamineeDeviation_Category_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetExamineeDeviation_Category_SameFolder_SameTestName((DataTable)args[0]);

                case "GetDiscriminationIndex_Test_SameFolder_SameTestName"://同じフォルダー内において同じ名前のテストの識別力。"GetDiscriminationIndex_Test_SameFolder_SameTestName(DataTable table)"
                    return reportItemCreator.GetDiscriminationIndex_Test_SameFolder_SameTestName((DataTable)args[0]);

                // Lower-case "getSchoolName" calls a parameterless target and ignores args, while
                // upper-case "GetSchoolName" earlier requires a DataTable in args[0]. Sending the
                // wrong case picks the other entry, and that entry throws if args is null.
                case "getSchoolName":
                    return reportItemCreator.getSchoolName();

                case "returnNumOnly":
                    // returnNumOnly and returnNumOnly2 take their single argument as a string. A
                    // number boxed as int or long in args[0] is not converted to text and throws
                    // InvalidCastException.
                    return reportItemCreator.returnNumOnly((string)args[0]);

                case "returnNumOnly2":
                    return reportItemCreator.returnNumOnly2((string)args[0]);

                case "getExamIDlist"://試験ID
                    // getExamIDlist takes no table; args[0] must be a boxed long. So
                    // callUpTargetMethod("getExamIDlist", new object[] { 3L }) reaches
                    // getExamIDlist(3), whereas new object[] { 3 } fails on unboxing.
                    return reportItemCreator.getExamIDlist((long)args[0]);

                case "getExamIDCount"://試験数
                    // This key differs from "getExamIDlist" above only in its suffix. It takes a
                    // DataTable rather than a long id, and each of the two keys maps to its own
                    // target.
                    return reportItemCreator.getExamIDCount((DataTable)args[0]);
                // The two numeric arguments are unboxed to different widths: args[0] must be a
                // boxed long and args[1] a boxed int. With new object[] { 12L, 3 } the call is
                // getSubjectCount(12, 3). The array { 12, 3 } throws InvalidCastException on the
                // first element, and { 12L, 3L } throws on the second.
                case "getSubjectCount":
                    ///試験IDと教科IDから、受験人数
                    return reportItemCreator.getSubjectCount((long)args[0], (int)args[1]);

                // The order here is string, DataTable, int, so args needs at least three elements.
                // The string and DataTable slots may hold null. The int slot may not, since
                // unboxing null to int throws NullReferenceException.
                case "getExamAttId":
                    ///Exam_IDの学年,クラス、年齢、性別から、その組みいれた人数
                    return reportItemCreator.getExamAttId((string)args[0], (DataTable)args[1], (int)args[2]);

                // Takes a boxed long then a boxed int, the same shape as getSubjectCount. The
                // value in args[1] must be boxed as int, not as long or short.
                case "getExamId":
                    //試験IDから試験区分
                    return reportItemCreator.getExamId((long)args[0], (int)args[1]);

                // Both arguments unbox as long here, so new object[] { 2L, 1L } is valid and a
                // second element boxed as int fails. This is unlike getExamId just above, whose
                // second slot wants an int.
                case "getExamNum":
                    ///試験区分から試験回数
                    return reportItemCreator.getExamNum((long)args[0], (long)args[1]);

                case "getTestCount":
                    ///テスト数を取得
                    return reportItemCreator.getTestCount((DataTable)args[0]);

                case "getExamineeTestIdList_AttendingCount":
                    //テスト実施数を取得
                    return reportItemCreator.getExamineeTestIdList_AttendingCount((DataTable)args[0]);

                case "getTestGroupName":
                    ///試験単位での教科分類名
                    return reportItemCreator.getTestGroupName((DataTable)args[0]);

                // From here through GetExamineeRank_Tests, each key passes args[0] as a DataTable
                // to its target, under the same cast rules as the other single-table cases.
                case "GetTestsName":
                    ///配列型でテスト名
                    return reportItemCreator.GetTestsName((DataTable)args[0]);

                case "GetPointAllocation_Tests":
                    ///配列型で問題ごとの配点
                    return reportItemCreator.GetPointAllocation_Tests((DataTable)args[0]);

                case "GetExamineeScore_Tests":
                    ///配列型で受験者の得点
                    return reportItemCreator.GetExamineeScore_Tests((DataTable)args[0]);

                // This key is the exception in that run: it also unboxes args[1] to long, so its
                // array must carry two elements.
                case "GetExamineeScore_IDTests":
                    ///配列型で受験者の得点
                    return reportItemCreator.GetExamineeScore_IDTests((DataTable)args[0], (long)args[1]);

                case "GetExamineeDeviation_Tests":
                    ///配列型で受験者の偏差値
                    return reportItemCreator.GetExamineeDeviation_Tests((DataTable)args[0]);

                case "GetStandardDiviation_Tests":
                    ///配列型で標準偏差
                    return reportItemCreator.GetStandardDiviation_Tests((DataTable)args[0]);

                case "GetAverage_Tests":
                    ///配列型で平均
                    return reportItemCreator.GetAverage_Tests((DataTable)args[0]);

                case "GetMaximumScore_Tests":
                    ///配列型で最高点
                    return reportItemCreator.GetMaximumScore_Tests((DataTable)args[0]);

                case "GetMinimumScore_Tests":
                    ///配列型で最低点
                    return reportItemCreator.GetMinimumScore_Tests((DataTable)args[0]);

                case "GetExamineeRankCount_Tests":
                    ///配列型で順位の母数
                    return reportItemCreator.GetExamineeRankCount_Tests((DataTable)args[0]);

                case "GetExamineeCount_Tests":
                    ///配列型で受験者数
                    return reportItemCreator.GetExamineeCount_Tests((DataTable)args[0]);

                case "GetExamineeRank_Tests":
                    ///順位
                    return reportItemCreator.GetExamineeRank_Tests((DataTable)args[0]);

                // Requires a DataTable and a boxed long. As with every multi-argument case, a
                // too-short args array throws IndexOutOfRangeException when the missing index is
                // read.
                case "CheckAttendance_Tests":
                    ///テストの欠席判定
                    return reportItemCreator.CheckAttendance_Tests((DataTable)args[0], (long)args[1]);

                case "GetJikoSaitenScore":
                    ///自己採点結果
                    return reportItemCreator.GetJikoSaitenScore((DataTable)args[0]);

                case "getExamTypeName":
                    ///教科名取得
                    return reportItemCreator.getExamTypeName((DataTable)args[0]);

                case "getSubjectName":
                    ///試験名取得
                    return reportItemCreator.getSubjectName((DataTable)args[0]);

                case "getMaxScore":
                    ///テストの最高点
                    return reportItemCreator.getMaxScore((DataTable)args[0]);

                case "getKyoukaIDs":
                    ///試験の教科IDリスト取得
                    return reportItemCreator.getKyoukaIDs((DataTable)args[0]);

                // Takes four positional arguments in the order string, long, int, string. With new
                // object[] { "a", 5L, 2, "b" } the target is getKokugoKtyokaScore("a", 5, 2, "b").
                // The long and int slots are unboxed and must match exactly, while the two string
                // slots accept null.
                case "getKokugoKtyokaScore":
                    ///試験IDから国語やテストの結果、選択科目の得点
                    return reportItemCreator.getKokugoKtyokaScore((string)args[0], (long)args[1], (int)args[2], (string)args[3]);

                // Takes three arguments: string, int, string. There is no long slot here, so the
                // number must be boxed as int, unlike the long taken second by
                // getKokugoKtyokaScore above.
                case "getKokugoKtyokaAve":
                    ///試験IDから国語やテストの選択科目での平均値
                    return reportItemCreator.getKokugoKtyokaAve((string)args[0], (int)args[1], (string)args[2]);

                case "GetExamineeScore_Kyouka":
                    ///教科配列型で受験者の得点
                    return reportItemCreator.GetExamineeScore_Kyouka((DataTable)args[0]);

                // Takes five arguments: long, long, string, DataTable, long. Each long slot must
                // hold a boxed long, so an array such as { 1L, 2L, s, table, 3L } is needed. The
                // DataTable sits in args[3], not args[0], unlike the single-table cases.
                case "GetExamineeScore_Exam_selectID":
                    ///教科配列型で受験者の得点
                    return reportItemCreator.GetExamineeScore_Exam_selectID((long)args[0], (long)args[1], (string)args[2], (DataTable)args[3], (long)args[4]);

                case "GetAverage_Kyouka":
                    ///教科配列型で平均
                    return reportItemCreator.GetAverage_Kyouka((DataTable)args[0]);

                // Takes four arguments: long, long, int, DataTable, with the table last in
                // args[3]. The third slot unboxes to int while the first two unbox to long.
                case "GetAverage_Kyouka_selectID":
                    ///教科配列型で平均
                    return reportItemCreator.GetAverage_Kyouka_selectID((long)args[0], (long)args[1], (int)args[2], (DataTable)args[3]);

                case "GetDeviation_jyukengata":
                    ///配列型で標準偏差、分散から
                    return reportItemCreator.GetDeviation_jyukengata((DataTable)args[0]);

                case "getExamTypeScorePercentage_ave":
                    ///教科ごとの平均点の、教科点配分のパーセント
                    return reportItemCreator.getExamTypeScorePercentage_ave((DataTable)args[0]);

                case "getExamTypeScorePercentage":
                    ///教科ごとの点の、教科点配分のパーセント
                    return reportItemCreator.getExamTypeScorePercentage((DataTable)args[0]);

                // oldKamokuAve and oldKamokuScore take only a DataTable, unlike the
                // GetExamineeScore_oldTest group below, which also needs long values.
                case "oldKamokuAve":
                    return reportItemCreator.oldKamokuAve((DataTable)args[0]);

                case "oldKamokuScore":
                    return reportItemCreator.oldKamokuScore((DataTable)args[0]);

                // Takes a DataTable followed by three boxed longs. Any of args[1] to args[3] boxed
                // as int throws InvalidCastException before the target is called.
                case "GetExamineeScore_oldTest":
                    ///科目配列型で受験者の得点
                    return reportItemCreator.GetExamineeScore_oldTest((DataTable)args[0], (long)args[1], (long)args[2], (long)args[3]);

                // The key contains the digit 0, not the letter O, and must be sent exactly so. A
                // name spelled with the letter matches no case and goes to the fallback. The
                // arguments are a DataTable then two boxed longs.
                case "GetAverage_0ldTest":
                    ///科目配列型で平均
                    return reportItemCreator.GetAverage_0ldTest((DataTable)args[0], (long)args[1], (long)args[2]);

                // Uses the same digit-0 spelling and the same DataTable, long, long shape as
                // GetAverage_0ldTest.
                case "GetPoint_0ldTest":
                    ///科目配列型で最高点
                    return reportItemCreator.GetPoint_0ldTest((DataTable)args[0], (long)args[1], (long)args[2]);

                // Takes the DataTable plus a boxed long in args[1]. With { table, 4L } the target
                // is GetCategoryItemCount_SelID(table, 4).
                case "GetCategoryItemCount_SelID":
                    ///大問の項目数一覧
                    return reportItemCreator.GetCategoryItemCount_SelID((DataTable)args[0], (long)args[1]);

                // checkSetBunya takes only a boxed long in args[0] and no table. setBunyaNum below
                // takes a DataTable then a boxed long.
                case "checkSetBunya":
                    ///分野設定チェック
                    return reportItemCreator.checkSetBunya((long)args[0]);

                case "setBunyaNum":
                    ///分野を数字に変換
                    return reportItemCreator.setBunyaNum((DataTable)args[0], (long)args[1]);

                // The keys ending in _Sougou, _sougou and _re are separate entries matched by
                // exact case. "GetTestID_Sougou" and "GetPointAllocation_Tests_sougou" differ in
                // the capital of that suffix, so callers must copy each key as written.
                case "GetTestID_Sougou":///テストIDの一覧。
                    return reportItemCreator.GetTestID_Sougou((DataTable)args[0]);
                case "GetTestID_Sougou_re":///テストIDの一覧。
                    return reportItemCreator.GetTestID_Sougou_re((DataTable)args[0]);
                case "GetPointAllocation_Tests_sougou":///問題ごとの配点。
                    return reportItemCreator.GetPointAllocation_Tests_sougou((DataTable)args[0]);
                case "GetAverage_Tests_Sougou":///平均点。
                    return reportItemCreator.GetAverage_Tests_Sougou((DataTable)args[0]);
                case "GetMaximumScore_Tests_Sougou":///最高点。
                    return reportItemCreator.GetMaximumScore_Tests_Sougou((DataTable)args[0]);
                case "GetMinimumScore_Tests_Sougou":///最低点
                    return reportItemCreator.GetMinimumScore_Tests_Sougou((DataTable)args[0]);
                case "GetStandardDiviation_Tests_Sougou":///標準偏差。
                    return reportItemCreator.GetStandardDiviation_Tests_Sougou((DataTable)args[0]);
                case "GetExamineeCount_Tests_Sougou":///テストの受験者の人数。
                    return reportItemCreator.GetExamineeCount_Tests_Sougou((DataTable)args[0]);
                case "GetExamineeScore_Tests_Sougou":///教科を考慮した得点
                    return reportItemCreator.GetExamineeScore_Tests_Sougou((DataTable)args[0]);
                case "GetExamineeScore_Tests_Sougou_jikosaiten":///教科を考慮した得点(自己採点結果）
                    return reportItemCreator.GetExamineeScore_Tests_Sougou_jikosaiten((DataTable)args[0]);
                // jikosaitenScore is the only key in this group with several arguments: string,
                // string, then a boxed long in args[2].
                case "jikosaitenScore":///ID
                    return reportItemCreator.jikosaitenScore((string)args[0], (string)args[1], (long)args[2]);
                case "GetExamineeRank_Tests_Sougou":///順位。
                    return reportItemCreator.GetExamineeRank_Tests_Sougou((DataTable)args[0]);
                case "GetExamineeRank_Tests_Sougou_jikosaiten":///順位。(自己採点結果）
                    return reportItemCreator.GetExamineeRank_Tests_Sougou_jikosaiten((DataTable)args[0]);
                case "GetExamineeDeviation_Tests_Sougou":///偏差値。
                    return reportItemCreator.GetExamineeDeviation_Tests_Sougou((DataTable)args[0]);
                case "GetExamineeDeviation_Tests_Sougou_jikosaiten":///偏差値。(自己採点結果）
                    return reportItemCreator.GetExamineeDeviation_Tests_Sougou_jikosaiten((DataTable)args[0]);
                case "GetAve_Tests_Sougou_jikosaiten":///平均点。(自己採点結果）
                    return reportItemCreator.GetAve_Tests_Sougou_jikosaiten((DataTable)args[0]);
                case "GetMaxpoint_Tests_Sougou_jikosaiten":///最高点。(自己採点結果）
                    return reportItemCreator.GetMaxpoint_Tests_Sougou_jikosaiten((DataTable)args[0]);
                case "GetMinipoint_Tests_Sougou_jikosaiten":///最低点。(自己採点結果）
                    return reportItemCreator.GetMinipoint_Tests_Sougou_jikosaiten((DataTable)args[0]);
                case "GetDev_Tests_Sougou_jikosaiten":///標準偏差。(自己採点結果）
                    return reportItemCreator.GetDev_Tests_Sougou_jikosaiten((DataTable)args[0]);
                // getKamokuArry ignores args; the other keys in this run up to setExamNum read a
                // DataTable from args[0], except jikosaitenScore.
                case "getKamokuArry":///国数、理社、5教科、合計の科目並び
                    return reportItemCreator.getKamokuArry();
                case "getExamTypeName_Sougou":///教科分類
                    return reportItemCreator.getExamTypeName_Sougou((DataTable)args[0]);
                case "getMaxScore_Sougou":///テストの最高点
                    return reportItemCreator.getMaxScore_Sougou((DataTable)args[0]);
                case "GetExamineeScore_Kyouka_Sougou":///総合型
                    return reportItemCreator.GetExamineeScore_Kyouka_Sougou((DataTable)args[0]);
                case "GetExamineeScore_Kyouka_Sougou_jikosaiten":///総合型
                    return reportItemCreator.GetExamineeScore_Kyouka_Sougou_jikosaiten((DataTable)args[0]);
                case "GetExamRank_Tests_Sougou":
                    return reportItemCreator.GetExamRank_Tests_Sougou((DataTable)args[0]);
                case "GetExamRank_Tests_Sougou_jikosaiten":
                    return reportItemCreator.GetExamRank_Tests_Sougou_jikosaiten((DataTable)args[0]);
                case "GetDeviation_jyukengata_Sougou":
                    return reportItemCreator.GetDeviation_jyukengata_Sougou((DataTable)args[0]);
                case "GetDeviation_jyukengata_Sougou_jikosaiten":
                    return reportItemCreator.GetDeviation_jyukengata_Sougou_jikosaiten((DataTable)args[0]);
                case "GetAve_jyukengata_Sougou_jikosaiten":
                    return reportItemCreator.GetAve_jyukengata_Sougou_jikosaiten((DataTable)args[0]);
                case "GetMaxpoint_jyukengata_Sougou_jikosaiten":
                    return reportItemCreator.GetMaxpoint_jyukengata_Sougou_jikosaiten((DataTable)args[0]);
                case "GetMinipoint_jyukengata_Sougou_jikosaiten":
                    return reportItemCreator.GetMinipoint_jyukengata_Sougou_jikosaiten((DataTable)args[0]);
                case "GetDev_jyukengata_Sougou_jikosaiten":
                    return reportItemCreator.GetDev_jyukengata_Sougou_jikosaiten((DataTable)args[0]);
                // setExamNum takes a DataTable then a boxed long, the same shape as setBunyaNum.
                case "setExamNum":
                    return reportItemCreator.setExamNum((DataTable)args[0], (long)args[1]);
                case "ExamAve_kojinChohyo":
                    return reportItemCreator.ExamAve_kojinChohyo((DataTable)args[0]);
                case "ExamDev_kojinChohyo":
                    return reportItemCreator.ExamDev_kojinChohyo((DataTable)args[0]);
                case "setJikosaitenDt":
                    return reportItemCreator.setJikosaitenDt((DataTable)args[0]);
                // GetExamineeIdList_Attending_Exam and its _Count variant take a DataTable, while
                // the _SelectID variant below takes two longs instead. The three keys are not
                // interchangeable.
                case "GetExamineeIdList_Attending_Exam":
                    return reportItemCreator.GetExamineeIdList_Attending_Exam((DataTable)args[0]);
                // Takes two boxed longs and no table. So new object[] { 1L, 2L } is valid, while {
                // table, 2L } throws InvalidCastException on args[0].
                case "GetExamineeIdList_Attending_Exam_SelectID":
                    return reportItemCreator.GetExamineeIdList_Attending_Exam_SelectID((long)args[0], (long)args[1]);
                case "GetExamineeAve_Tests_Sougou":
                    return reportItemCreator.GetExamineeAve_Tests_Sougou((DataTable)args[0]);
                case "GetExamineeMax_Tests_Sougou":
                    return reportItemCreator.GetExamineeMax_Tests_Sougou((DataTable)args[0]);
                case "GetExamineeMin_Tests_Sougou":
                    return reportItemCreator.GetExamineeMin_Tests_Sougou((DataTable)args[0]);
                case "Get_TestsDev_Sougou":
                    return reportItemCreator.Get_TestsDev_Sougou((DataTable)args[0]);
                case "GetExamineeIdList_Attending_Exam_Count":
                    return reportItemCreator.GetExamineeIdList_Attending_Exam_Count((DataTable)args[0]);
                // getExamList and getExamCount call parameterless targets, so args may be null or
                // any array here.
                case "getExamList":///分野設定で使える受験情報の試験リスト
                    return reportItemCreator.getExamList();
                case "getExamCount":///分野設定で使える受験情報の試験リストの数
                    return reportItemCreator.getExamCount();
                // The bunya keys from here to bunyaAtt, and the three _kojin keys further down,
                // each take one DataTable in args[0].
                case "bunyaHaiten":///分野配点取得
                    return reportItemCreator.bunyaHaiten((DataTable)args[0]);
                case "bunyaAve":///分野ごとの平均
                    return reportItemCreator.bunyaAve((DataTable)args[0]);
                case "bunyaMax":///分野ごとの最高点
                    return reportItemCreator.bunyaMax((DataTable)args[0]);
                case "bunyaMin":///分野ごとの最低点
                    return reportItemCreator.bunyaMin((DataTable)args[0]);
                case "bunyaDev":///分野ごとの偏差値
                    return reportItemCreator.bunyaDev((DataTable)args[0]);
                case "bunyaAtt":///受験の有無
                    return reportItemCreator.bunyaAtt((DataTable)args[0]);
                case "bunyaAttList":
                    // bunyaAttList and bunyaAttIDList cast args[0] to List<long>. A List<int>, a
                    // long[] or another collection type throws InvalidCastException, because the
                    // cast does not convert between collection types. args[1] and args[2] are
                    // strings and may be null.
                    return reportItemCreator.bunyaAttList((List<long>)args[0], (string)args[1], (string)args[2]);
                case "bunyaAttIDList":
                    return reportItemCreator.bunyaAttIDList((List<long>)args[0], (string)args[1], (string)args[2]);
                case "bunyaPoint_kojin":///分野ごとの個人分野得点
                    return reportItemCreator.bunyaPoint_kojin((DataTable)args[0]);
                case "bunyaRank_kojin":///分野ごとの個人分野順位
                    return reportItemCreator.bunyaRank_kojin((DataTable)args[0]);
                case "bunyaDev_kojin":///分野ごとの個人分野偏差値
                    return reportItemCreator.bunyaDev_kojin((DataTable)args[0]);
                case "getKamokuBunya":
                    // getKamokuBunya and checkTestUsed each take a single boxed long in args[0].
                    return reportItemCreator.getKamokuBunya((long)args[0]);
                case "checkTestUsed":
                    // A new key needs its own case that casts each argument in parameter order and
                    // returns the target's result. Case labels must be unique, since a duplicate
                    // label fails to compile.
                    return reportItemCreator.checkTestUsed((long)args[0]);
            }

            // Reached only when MethodName matches none of the cases above, including a null name
            // or one differing only in case. A new Core.CallUpMember is created per call and
            // receives the same reportItemCreator, name and args array unchanged. Any conversion
            // of arguments, or handling of null, for these names is therefore up to
            // CallUpMethodAndReturnValue. Its return value, or any exception it throws, passes
            // straight to the caller.
            Core.CallUpMember g = new Core.CallUpMember();
            return g.CallUpMethodAndReturnValue(reportItemCreator, MethodName, args);

        }

    }
}
