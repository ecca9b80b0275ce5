/*
 * Builds student-name and attendance tables in memory, passes them to the student-detail and
 * attendance-rate display builders, and reads the counts back through the column-name constants
 * those builders expose. One test pins the day-window boundary with a fixed date. Another test
 * makes symbol settings in its own temporary folder, edits the table read for one subject id, and
 * checks that a second id still reads the unedited symbol. The tests share no state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AttendanceOutputBL;
using Xunit;

namespace MarkKun3.Tests
{
    public class DigiRakuAndAttendanceTests
    {
        /// <summary>
        /// Gives the date that many days before now as yyyy-MM-dd text, so the window tests hold on
        /// any run date; for example, Day(45) is outside the 30-day window but inside the 60-day
        /// one.
        /// </summary>
        static string Day(int daysAgo) => DateTime.Now.AddDays(-daysAgo).ToString("yyyy-MM-dd");

        // Per-student attendance rows of one subject give the counts the rates are shown from:
        // whole period, last 30 and 60 days, and the largest absence count of a subject.
        [Fact]
        public void StudentDetail_CountsAttendanceRatesFromAttendanceRows()
        {
            DataTable names = new DataTable();
            names.Columns.Add("番号", typeof(string));
            names.Columns.Add("氏名", typeof(string));
            names.Rows.Add("1", "");
            names.Rows.Add("2", "");
            names.Rows.Add("3", "");

            // The table is named "10", the same value each row carries in ID_SUBJECT.
            DataTable rows = new DataTable("10");
            rows.Columns.Add("番号", typeof(string));
            rows.Columns.Add("氏名", typeof(string));
            rows.Columns.Add("ATTENDANCEVALUE", typeof(string));
            rows.Columns.Add("startDate", typeof(string));
            rows.Columns.Add("ID_SUBJECT", typeof(long));
            rows.Rows.Add("1", "山田", "出席", Day(1), 10L);
            rows.Rows.Add("1", "山田", "欠席", Day(2), 10L);
            rows.Rows.Add("1", "山田", "出席", Day(45), 10L);
            rows.Rows.Add("1", "山田", null, Day(90), 10L);   // no entry counts as absent
            rows.Rows.Add("2", "佐藤", "出席", Day(1), 10L);
            rows.Rows.Add("2", "佐藤", "null", Day(1), 10L);  // the text "null" is left out of the total
            DataSet ds = new DataSet();
            ds.Tables.Add(rows);

            // The result has one row per row of names, in the same order, as the ID checks below
            // show.
            DataTable dt = DisplayDtCreatorBL_SutudentDetail.getStudentDetailDisplayDt_View(ds, names, null, new[] { "番号" });

            string all = DisplayDtCreatorBL_SutudentDetail.colName_AttendanceRate;
            string d30 = DisplayDtCreatorBL_SutudentDetail.colName_AttendanceRate_30Days;
            string d60 = DisplayDtCreatorBL_SutudentDetail.colName_AttendanceRate_60Days;
            string a = DisplayDtCreatorBL_SutudentDetail.colName_Attend, t = DisplayDtCreatorBL_SutudentDetail.colName_Total;
            // Field<int> throws on DBNull, so every count read here must have been filled, even
            // for a student with no rows.
            Func<int, string, int> at = (r, c) => dt.Rows[r].Field<int>(c);

            Assert.Equal("山田", dt.Rows[0]["氏名"]);
            // 山田's rows are at 1, 2, 45 and 90 days: 2 present of 4 overall, 1 of 2 within 30
            // days, and 2 of 3 within 60 days.
            Assert.Equal(new[] { 2, 4, 1, 2, 2, 3 }, new[] { at(0, all + a), at(0, all + t), at(0, d30 + a), at(0, d30 + t), at(0, d60 + a), at(0, d60 + t) });
            // 山田's two absences are 欠席 at 2 days and the empty entry at 90 days.
            Assert.Equal(2, at(0, DisplayDtCreatorBL_SutudentDetail.colName_MaximumAbsenceCount));

            // 佐藤 has one 出席, and the "null" row adds to neither count, so the result is 1 of 1.
            Assert.Equal(new[] { 1, 1 }, new[] { at(1, all + a), at(1, all + t) });

            // A student with no rows keeps zero counts and an empty name.
            Assert.Equal(new[] { 0, 0 }, new[] { at(2, all + a), at(2, all + t) });
            // ID follows the row position in names, starting at 0.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { at(0, "ID"), at(1, "ID"), at(2, "ID") });
        }

        // The window boundary: a session exactly 30 days old is still inside the 30-day window.
        [Fact]
        public void IsOverDays_CountsOnlyStrictlyOlderSessionsAsOutside()
        {
            // A fixed noon date keeps the boundary check independent of the clock.
            DateTime today = new DateTime(2024, 5, 31, 12, 0, 0);
            Assert.False(DisplayDtCreatorBL_SutudentDetail.isOverDays(today.AddDays(-30), today, 30));
            Assert.True(DisplayDtCreatorBL_SutudentDetail.isOverDays(today.AddDays(-31), today, 30));
        }

        // Subject-view variant: the total is present plus absent, read from the subject rows.
        [Fact]
        public void AttendanceDetail_TotalIsPresentPlusAbsent()
        {
            DataTable names = new DataTable();
            names.Columns.Add("番号", typeof(string));
            names.Columns.Add("氏名", typeof(string));
            // The apostrophe in the key checks that a number with a quote still finds its subject
            // row.
            names.Rows.Add("O'1", "");
            names.Rows.Add("2", "");

            DataTable subject = new DataTable("数学");
            subject.Columns.Add("番号", typeof(string));
            subject.Columns.Add("氏名", typeof(string));
            subject.Columns.Add("出席", typeof(int));
            subject.Columns.Add("欠席", typeof(int));
            subject.Rows.Add("O'1", "山田", 8, 2);
            DataSet ds = new DataSet();
            ds.Tables.Add(subject);

            // An empty list of longs is passed as the third argument.
            DataTable dt = DisplayDtCreatorBL_AttendanceRate.getAttendanceDetailDisplayDt(ds, names, new List<long>(), new[] { "番号" });

            Assert.Equal("山田", dt.Rows[0]["氏名"]);
            Assert.Equal(8, dt.Rows[0]["数学" + DisplayDtCreatorBL_AttendanceRate.colName_Attend]);
            // The total is 8 present + 2 absent = 10.
            Assert.Equal(10, dt.Rows[0]["数学" + DisplayDtCreatorBL_AttendanceRate.colName_Total]);
            // Student "2" has no 数学 row, and its total is 0.
            Assert.Equal(0, dt.Rows[1]["数学" + DisplayDtCreatorBL_AttendanceRate.colName_Total]);
        }

        // The symbol window of one subject edits the table it is given; a subject opened after it
        // still starts from the default symbols.
        [Fact]
        public void AttendanceSymbols_EditedForOneSubject_LeaveTheDefaultsOfTheNext()
        {
            // A unique folder per run keeps runs apart, and the finally block deletes it even when
            // an assert fails.
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "attsymbol_" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(root);
            try
            {
                Core.attendanceSymbolControler.CreateAttendanceSymbolFile(root);
                string col = Core.attendanceSymbolControler.col_DisplaySymbol;
                // Two different subject ids are read from the same fresh folder.
                DataTable first = Core.attendanceSymbolControler.getAttendanceSettingFromLocal(900001);
                string symbol = first.Rows[0][col].ToString();
                // The edit is made only in the returned table; nothing is saved.
                first.Rows[0][col] = symbol + "!";

                DataTable next = Core.attendanceSymbolControler.getAttendanceSettingFromLocal(900002);
                // The second read still has the unchanged symbol, so the first subject's edit did
                // not reach it.
                Assert.Equal(symbol, next.Rows[0][col]);
            }
            finally
            {
                System.IO.Directory.Delete(root, true);
            }
        }
    }
}
