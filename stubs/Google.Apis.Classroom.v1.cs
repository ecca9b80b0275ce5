// Stands in for the package Google.Apis.Classroom.v1 (the Google Classroom API client), which no
// registry here serves. The Classroom service and its sign-in are not rebuilt. Only the members the
// project calls are here: the OAuth scope names that the sign-in asks for (Definition.ReportUploadDefs).
namespace Google.Apis.Classroom.v1
{
    public class ClassroomService
    {
        /// <summary>OAuth 2.0 scopes a sign-in for Classroom can ask for.</summary>
        public class Scope
        {
            /// <summary>View the email addresses of people in your classes.</summary>
            public static string ClassroomProfileEmails = "https://www.googleapis.com/auth/classroom.profile.emails";
            /// <summary>View the profile photos of people in your classes.</summary>
            public static string ClassroomProfilePhotos = "https://www.googleapis.com/auth/classroom.profile.photos";
            /// <summary>Manage course work and grades for students in the courses you teach.</summary>
            public static string ClassroomCourseWorkStudents = "https://www.googleapis.com/auth/classroom.coursework.students";
            /// <summary>View your Classroom classes.</summary>
            public static string ClassroomCoursesReadonly = "https://www.googleapis.com/auth/classroom.courses.readonly";
            /// <summary>View your Classroom class rosters.</summary>
            public static string ClassroomRostersReadonly = "https://www.googleapis.com/auth/classroom.rosters.readonly";
        }
    }
}
