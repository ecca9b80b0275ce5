/*
 * Holds the in-memory tables and settings that describe where a report is uploaded. There are four
 * tables: account associations, students, courses and assignment submissions, plus a test name and
 * a completion flag. The constructor only builds each table's schema, using column names from
 * ReportUploadDefs, so other code can fill and query the tables by those names. The two query
 * methods split SubmissionDt on the student-id column: an empty value marks a class-wide (teacher)
 * row, and any other value belongs to one student. setSubmission is volatile so a thread polling
 * it sees the write made by the thread that filled SubmissionDt.
 */
using System.Data;
using System.Linq;

namespace Definition
{
    /// <summary>
    /// 帳票をGoogle Classroom / Teamsへアップロードするときの対象の情報です。
    /// 名簿とアカウントの対応(AssociateDt)、クラスの生徒(StudentDt)、クラス(CourseDt)、
    /// テスト名、課題の提出物(SubmissionDt)を持ちます。列名はReportUploadDefsのものです。
    /// </summary>
    public class ReportUploadEntity
    {
        /// <summary>
        /// Every table starts with zero rows. The per-course membership columns of StudentDt are
        /// not created here and must be added by whoever loads the courses.
        /// </summary>
        public ReportUploadEntity()
        {
            AssociateDt = new DataTable("Associate");
            AssociateDt.Columns.Add(ReportUploadDefs.Columnname_namelist_NamelistID, typeof(long));
            AssociateDt.Columns.Add(ReportUploadDefs.Columnname_associated_MailAddress_google, typeof(string));

            // 生徒の列のほか、クラス(CourseId)ごとに1列("True"ならそのクラスの生徒)を足していきます
            StudentDt = new DataTable("Student");
            StudentDt.Columns.Add(ReportUploadDefs.Columnname_student_UserId, typeof(string));
            StudentDt.Columns.Add(ReportUploadDefs.Columnname_student_ProfileName, typeof(string));
            StudentDt.Columns.Add(ReportUploadDefs.Columnname_student_ProfileMailAddress, typeof(string));

            CourseDt = new DataTable("Course");
            CourseDt.Columns.Add(ReportUploadDefs.Columnname_course_CourseId, typeof(string));
            CourseDt.Columns.Add(ReportUploadDefs.Columnname_course_IsTarget, typeof(bool));

            // 生徒の提出物の行はstudentIdにその生徒のUserIdを、教員(クラス全体)の行は空を入れます
            SubmissionDt = new DataTable("Submission");
            SubmissionDt.Columns.Add(ReportUploadDefs.columnName_Submission_studentId, typeof(string));
            SubmissionDt.Columns.Add(ReportUploadDefs.columnName_Submission_studentNum, typeof(string));
            SubmissionDt.Columns.Add(ReportUploadDefs.columnName_Submission_courseId, typeof(string));
            SubmissionDt.Columns.Add(ReportUploadDefs.columnName_Submission_courseNum, typeof(string));
            SubmissionDt.Columns.Add(ReportUploadDefs.columnName_Submission_assignmentId, typeof(string));
            SubmissionDt.Columns.Add(ReportUploadDefs.columnName_Submission_submissionID, typeof(string));
            SubmissionDt.Columns.Add(ReportUploadDefs.columnName_Submission_driveId, typeof(string));
            SubmissionDt.Columns.Add(ReportUploadDefs.columnName_Submission_itemId, typeof(string));
        }

        /// <summary>名簿(NAMELISTID)とGoogleアカウントのメールアドレス(メールアドレス_g)の対応</summary>
        public DataTable AssociateDt { get; set; }

        /// <summary>クラスの生徒(UserId、ProfileName、ProfileMailAddress、クラスごとの在籍)</summary>
        public DataTable StudentDt { get; set; }

        /// <summary>クラス(CourseId、IsTarget:アップロード先にするか)</summary>
        public DataTable CourseDt { get; set; }

        /// <summary>課題の提出物(生徒ごと・教員ごとのアップロード先)</summary>
        public DataTable SubmissionDt { get; set; }

        /// <summary>アップロードするファイル名に使うテスト名</summary>
        public string TestName { get; set; }

        /// <summary>提出物の設定(SubmissionDtの作成)が終わるとtrue。別スレッドから待たれます。</summary>
        public volatile bool setSubmission;

        /// <summary>教員(クラス全体)の提出物の行</summary>
        public EnumerableRowCollection<DataRow> getSubmissionDataRow_teacher()
        {
            // Field<string> returns null for DBNull, and IsNullOrEmpty accepts both null and "",
            // so teacher rows may store either. The query is deferred, so each enumeration
            // reflects SubmissionDt as it is at that moment.
            return SubmissionDt.AsEnumerable().Where(row => string.IsNullOrEmpty(row.Field<string>(ReportUploadDefs.columnName_Submission_studentId)));
        }

        /// <summary>指定の生徒(UserId)の提出物の行</summary>
        public EnumerableRowCollection<DataRow> getSubmissionDataRow_student(string userId)
        {
            // The == comparison is ordinal and case-sensitive. A null userId matches rows whose
            // student id is DBNull but not rows holding "", unlike the teacher query.
            return SubmissionDt.AsEnumerable().Where(row => row.Field<string>(ReportUploadDefs.columnName_Submission_studentId) == userId);
        }
    }
}
