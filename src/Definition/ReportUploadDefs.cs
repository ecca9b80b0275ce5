/*
 * Defines the shared names for the upload workflow: column names for the roster, class, student,
 * temporary, Drive file and report file tables, the roster validation messages, and the OAuth
 * settings for Google Classroom and Drive. The location methods rebuild their paths on every call.
 * Token folders sit under the per-user local application data folder, and bundled components are
 * looked up beside the running assembly. The only state is the static Google fields and the enum.
 */
using System;
using Core;
using System.IO;
using System.Reflection;

namespace Definition
{
    public static class ReportUploadDefs
    {
        #region 定数

        //名簿データテーブル
        public const string Columnname_namelist_NamelistID = "NAMELISTID";
        public const string Columnname_namelist_ParentID = "PARENTID";
        public const string Columnname_namelist_StudentnumberAndShimei = "名簿情報";
        public const string Columnname_namelist_Shimei = "氏名";
        public const string Columnname_namelist_ReplacedShimei = "replacedShimei";
        /// <summary>
        /// Has the same value as Columnname_student_Error, so the roster and student tables both
        /// name their error column errorString.
        /// </summary>
        public const string Columnname_namelist_Error = "errorString";
        public const string Columnname_namelist_Attribute_MailAdress = "メールアドレスp";
        public const string Columnname_namelist_Attribute_MailAdress_Error = "errorString_Attribute_MailAdress_Error";

        //クラスデータテーブル
        public const string Columnname_course_CourseId = "CourseId";
        public const string Columnname_course_CourseName = "クラス名";
        public const string Columnname_course_IsTarget = "IsTarget";
        public const string Columnname_course_TeacherFolderId = "TeacherFolderId";
        public const string Columnname_course_Actionable = "Actionable";
        public const string Columnname_course_Section = "セクション";
        public const string Columnname_course_Subject = "科目";
        public const string Columnname_course_Room = "部屋";

        //生徒データテーブル
        public const string Columnname_student_UserId = "UserId";
        public const string Columnname_student_ProfileName = "ProfileName";
        public const string Columnname_student_ProfileMailAddress = "ProfileMailAddress";
        public const string Columnname_student_PhotoUrl = "PhotoUrl";
        public const string Columnname_student_Associated = "Associated";
        public const string Columnname_student_Visiblity = "Visiblity";
        public const string Columnname_student_Error = "errorString";

        //一時テーブル
        public const string Columnname_student_ProfileMailAddressStr = "ProfileMailAddressStr";
        public const string Columnname_associated_ImageFilePath = "ImageFilePath_g";
        public const string Columnname_associated_MailAddress_google= "メールアドレス_g";
        public const string Columnname_associated_Message = "Message_g";
        /// <summary>
        /// Has the same value as Columnname_namelist_Attribute_MailAdress, so the roster's address
        /// column and this temporary-table column carry the same name.
        /// </summary>
        public const string Columnname_associated_MailAddress_NameList = "メールアドレスp";

        //ドライブファイルID保管用テーブル
        public const string columnName_DriveFile_courseId = "courseId";
        public const string columnName_DriveFile_FileName = "FileName";
        public const string columnName_DriveFile_DriveFileId = "driveFileId";
        public const string columnName_DriveFile_UserId = "userId";


        //レポートファイル名保管用テーブル
        public const string columnName_ReportFileName_userId = "userId";
        public const string columnName_ReportFileName_FileName = "FileName";

        /// <summary>
        /// Two fixed Drive file names, one for per-student material and one for the overall
        /// material.
        /// </summary>
        public const string driveFileName_Student = "生徒別成績資料";
        public const string driveFileName_All = "全体成績資料";
        #endregion

        #region エラー
        /// <summary>
        /// Roster validation messages: a duplicate and a blank message for the name, and the same
        /// pair for the mail address.
        /// </summary>
        public const string namelistErrorStr_Duplicate = "名簿の氏名が重複しています。";
        public const string namelistErrorStr_nothing = "名簿の氏名が空欄です。";
        public const string namelistErrorStr_MailAdress_Duplicate = "名簿のメールアドレスが重複しています。";
        public const string namelistErrorStr_MailAdress_nothing = "名簿のメールアドレスが空欄です。";
        #endregion

        #region 場所
        /// <summary>
        /// Builds LocalApplicationData, then the segments from AssemblyInfoGetter.GetCompany and
        /// GetProductName, then "tkns". Because the base is per-user, each Windows account keeps
        /// its own tokens.
        /// </summary>
        public static string tokenDirectory()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string DataDirectory = Path.Combine(appData, AssemblyInfoGetter.GetCompany());
            DataDirectory = Path.Combine(DataDirectory, AssemblyInfoGetter.GetProductName());
            return Path.Combine(DataDirectory, "tkns");
        }
        /// <summary>
        /// Classroom and Drive tokens get separate subfolders ("clsrm" and "drv") of the token
        /// directory, so each service's authorization is stored apart. For example, Classroom
        /// resolves to LocalAppData\&lt;company&gt;\&lt;product&gt;\tkns\clsrm.
        /// </summary>
        public static string Classroom_Token_DirectoryPath()
        {
            return Path.Combine(tokenDirectory(), "clsrm");
        }
        public static string Drive_Token_DirectoryPath()
        {
            return Path.Combine(tokenDirectory(), "drv");
        }

        private static string componentsDeirectory()
        {
            // Resolved from the executing assembly's file location rather than the working
            // directory, so Components is found next to the assembly whichever folder the process
            // starts in.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Components");
        }
        public static string GoogleApi_UserSecret_FilePath()
        {
            return Path.Combine(componentsDeirectory(), "usrs");
        }

        public static string ExclamationImagePath()
        {
            return Path.Combine(componentsDeirectory(), "exclamation.png");
        }
        #endregion

        #region Google

        /// <summary>
        /// JSON in the "installed" client layout that Google's OAuth client libraries read, with
        /// client id, project id, endpoints and redirect URIs.
        /// </summary>
        public static string ClientSecret = "{\"installed\":{\"client_id\":\"YOUR_CLIENT_ID.apps.googleusercontent.com\",\"project_id\":\"YOUR_PROJECT_ID\",\"auth_uri\":\"https://accounts.google.com/o/oauth2/auth\",\"token_uri\":\"https://oauth2.googleapis.com/token\",\"auth_provider_x509_cert_url\":\"https://www.googleapis.com/oauth2/v1/certs\",\"client_secret\":\"YOUR_CLIENT_SECRET\",\"redirect_uris\":[\"urn:ietf:wg:oauth:2.0:oob\",\"http://localhost\"]}}";
        /// <summary>
        /// Five Classroom scopes: profile emails and photos, student coursework, and read-only
        /// access to courses and rosters. Authorization asks the user to consent to exactly this
        /// set.
        /// </summary>
        public static string[] Classroom_Scopes = {
            Google.Apis.Classroom.v1.ClassroomService.Scope.ClassroomProfileEmails,
            Google.Apis.Classroom.v1.ClassroomService.Scope.ClassroomProfilePhotos,
            Google.Apis.Classroom.v1.ClassroomService.Scope.ClassroomCourseWorkStudents,
            Google.Apis.Classroom.v1.ClassroomService.Scope.ClassroomCoursesReadonly,
            Google.Apis.Classroom.v1.ClassroomService.Scope.ClassroomRostersReadonly,
        };
        /// <summary>
        /// Drive is given only the single full-access Drive scope.
        /// </summary>
        public static string[] Drive_Scopes = { Google.Apis.Drive.v3.DriveService.Scope.Drive };

        /// <summary>
        /// Column names for the submission table, which links student, course, assignment,
        /// submission and Drive item identifiers.
        /// </summary>
        public const string columnName_Submission_studentId = "studentId";
        public const string columnName_Submission_studentNum = "studentNum";
        public const string columnName_Submission_courseId = "courseId";
        public const string columnName_Submission_courseNum = "courseNum";
        public const string columnName_Submission_assignmentId = "assignmentId";
        public const string columnName_Submission_submissionID = "SubmissionID";
        public const string columnName_Submission_driveId = "driveId";
        public const string columnName_Submission_itemId = "itemId";
        #endregion

        /// <summary>
        /// The explicit numbers keep each member's integer value fixed regardless of declaration
        /// order. none (0) is also the default value of an unassigned field of this type.
        /// </summary>
        public enum uploadTypeEnum
        {
            none = 0,
            googleClassroom = 1,
            microsoftTeams = 2
        }

    }
}
