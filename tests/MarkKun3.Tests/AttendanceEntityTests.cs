using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Definition;
using Xunit;

namespace MarkKun3.Tests
{
    // Attendance data of one year in a SQLite file: subject 10 (数学) with three sessions 45, 3 and 1 days
    // ago, and a name list of two students keyed by 番号. 山田 attended all three; 佐藤 attended only the
    // oldest, was marked absent on the second and handed in no sheet on the third.
    public class AttendanceEntityTests : IDisposable
    {
        readonly string dbPath = Path.Combine(Path.GetTempPath(), "attendance_" + Guid.NewGuid().ToString("N") + ".ssdata");
        readonly string cs;
        readonly DataTable baseProperties = new DataTable();

        public AttendanceEntityTests()
        {
            cs = "Data Source=" + dbPath + ";Cache=Shared;PRAGMA journal_mode=WAL;";
            Exec("CREATE TABLE DATAUNIT (DATAUNITID INTEGER PRIMARY KEY, PARENTID INTEGER, DATAUNITNAME TEXT, DATAUNITTYPE INTEGER, DATAUNITVISIBLITY INTEGER DEFAULT 0)");
            Exec("CREATE TABLE DATAUNITOPTION (DATAUNITOPTIONID INTEGER PRIMARY KEY, DATAUNITID INTEGER, DATAUNITOPTIONNAME TEXT, DATAUNITOPTIONTYPE TEXT)");
            Exec("CREATE TABLE NAMELIST (NAMELISTID INTEGER PRIMARY KEY, PARENTID INTEGER, ATTENDANCE TEXT)");
            Exec("CREATE TABLE NAMELISTPROPERTY (PROPERTYID INTEGER PRIMARY KEY, PARENTID INTEGER, propertyType INTEGER, propertyName TEXT, ISKEY TEXT)");
            Exec("CREATE TABLE NAMELISTATTRIBUTE (ATTRIBUTEID INTEGER PRIMARY KEY, PARENTID INTEGER, NAMELISTID INTEGER, NAMELISTPROPERTYID INTEGER, VALUE TEXT)");

            Unit(1, 0, "2024年度", 4);
            Unit(10, 1, "数学", 5, "att_Days", "月", "att_Hour", "1");
            Unit(100, 10, "第1回", 6, "startDate", DaysAgo(45));
            Unit(101, 10, "第2回", 6, "startDate", DaysAgo(3));
            Unit(102, 10, "第3回", 6, "startDate", DaysAgo(1));
            Exec("INSERT INTO NAMELISTPROPERTY VALUES (1, 10, 0, '番号', 'True'), (2, 10, 0, '氏名', 'False')");
            Exec("INSERT INTO NAMELIST VALUES (1, 10, NULL), (2, 10, NULL)");
            Exec("INSERT INTO NAMELISTATTRIBUTE (PARENTID, NAMELISTID, NAMELISTPROPERTYID, VALUE) VALUES (10, 1, 1, '1'), (10, 1, 2, '山田'), (10, 2, 1, '2'), (10, 2, 2, '佐藤')");

            // The entity makes the attendance tables; the rows are those UpdateAttendanceValue writes
            // (one per read sheet; the key value under the key property's ID).
            AttendanceEntity.CreateAttendanceEntity(cs);
            long sheet = 0;
            foreach (var (work, number, value) in new[] { (100, "1", "出席"), (101, "1", "出席"), (102, "1", "出席"), (100, "2", "出席"), (101, "2", "欠席") })
            {
                sheet++;
                Exec("INSERT INTO ATTENDANCE (DATAUNITID_SUBJECT, DATAUNITID_WORK, sheetOrderNumber, ATTENDANCEVALUE) VALUES (10, @p0, @p1, @p2)", work, sheet, value);
                Exec("INSERT INTO ATTENDANCEATTRIBUTE (ATTRIBUTEID, PARENTID, ORDERNUM, sheetOrderNumber, VALUE) VALUES (@p0, @p1, 1, @p0, @p2)", sheet, work, number);
            }

            baseProperties.Columns.Add("propertyName", typeof(string));
            baseProperties.Columns.Add("ISKEY", typeof(string));
            baseProperties.Rows.Add("番号", "True");
            baseProperties.Rows.Add("氏名", "False");
        }

        // The alert the main window raises: students whose absences in the last 8 days reach 2, or whose
        // rate falls below 50%, with the whole-period and the 8-day figures.
        [Fact]
        public void AlartTable_ListsStudentsOverTheAbsenceLimitInTheWindow()
        {
            AttendanceEntity entity = AttendanceEntity.CreateAttendanceEntity(cs, Core.BaseDAO.DBType.SQLite);

            DataTable dt = entity.getAttendanceAlartTable(baseProperties, new List<long> { 1 }, "2", "50", 8, out string[] names, out List<string> keys);

            Assert.Equal(new[] { "番号", "氏名" }, names);
            Assert.Equal(new[] { "番号" }, keys);
            DataRow row = Assert.Single(dt.Rows.Cast<DataRow>());
            Assert.Equal("佐藤", row["氏名"]);
            Assert.Equal(2, row["欠席数＿8日間"]);
            Assert.Equal("0%", row["出席率＿8日間"]);
            Assert.Equal(2, row["欠席数"]);
            Assert.Equal(0, row["ID"]);
        }

        // Student list: the 30-day window leaves out the session 45 days ago; a missing sheet counts as
        // absent; the largest absence count of a subject is kept.
        [Fact]
        public void StudentDetail_CountsWholePeriodAndWindows()
        {
            AttendanceEntity entity = AttendanceEntity.CreateAttendanceEntity(cs);

            DataTable dt = entity.getStudentDetailTable_Year(baseProperties, new List<long> { 1 });

            Assert.Equal(new[] { "1", "2" }, dt.Rows.Cast<DataRow>().Select(r => r.Field<string>("番号")));
            DataRow yamada = dt.Rows[0], sato = dt.Rows[1];
            Assert.Equal(new object[] { 3, 3, 2, 2 }, new[] { yamada["全体出席率_Attend"], yamada["全体出席率_Total"], yamada["30日間_Attend"], yamada["30日間_Total"] });
            Assert.Equal(new object[] { 1, 3, 0, 2 }, new[] { sato["全体出席率_Attend"], sato["全体出席率_Total"], sato["30日間_Attend"], sato["30日間_Total"] });
            Assert.Equal(33.3, sato.Field<double>("全体出席率_Percent"));
            Assert.Equal(new object[] { 2, 2 }, new[] { sato["最大欠席数"], sato["30日間_最大欠席数"] });
            Assert.Equal(0, yamada["最大欠席数"]);
        }

        // Subject creation refuses a second subject with the same settings in the year, but editing a
        // subject does not count the subject itself; a quote in a name is only a character.
        [Fact]
        public void SameSettingSubject_FindsOtherSubjectsOnly()
        {
            AttendanceEntity entity = new AttendanceEntity(cs, Core.BaseDAO.DBType.SQLite);

            Assert.Single(entity.getSameSettingSubject("1", "数学", "月", "1", "", "", "", "").Rows);
            Assert.Empty(entity.getSameSettingSubject("1", "数学", "月", "1", "", "", "", "10").Rows);
            Assert.Empty(entity.getSameSettingSubject("1", "数学", "火", "1", "", "", "", "").Rows);
            Assert.Empty(entity.getSameSettingSubject("1", "数学' OR '1'='1", "月", "1", "", "", "", "").Rows);
        }

        static string DaysAgo(int days) => DateTime.Now.AddDays(-days).ToString("yyyy'/'MM'/'dd HH:mm:ss");

        void Unit(long id, long parentID, string name, int type, params string[] options)
        {
            Exec("INSERT INTO DATAUNIT (DATAUNITID, PARENTID, DATAUNITNAME, DATAUNITTYPE) VALUES (@p0, @p1, @p2, @p3)", id, parentID, name, type);
            for (int i = 0; i < options.Length; i += 2)
            {
                Exec("INSERT INTO DATAUNITOPTION (DATAUNITID, DATAUNITOPTIONNAME, DATAUNITOPTIONTYPE) VALUES (@p0, @p1, @p2)", id, options[i], options[i + 1]);
            }
        }

        void Exec(string sql, params object[] values)
        {
            using (var conn = new SQLiteConnection("Data Source=" + dbPath))
            using (var command = new SQLiteCommand(sql, conn))
            {
                conn.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            foreach (string path in new[] { dbPath, dbPath + "-wal", dbPath + "-shm" })
            {
                try { File.Delete(path); } catch (IOException) { }
            }
        }
    }
}
