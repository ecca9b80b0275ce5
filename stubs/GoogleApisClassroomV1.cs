// Stands in for the Google Classroom API client library (Google.Apis.Classroom.v1), which no
// registry here serves. Only the names the project's callers use are here: the OAuth scope
// strings the classroom sign-in asks for.
namespace Google.Apis.Classroom.v1
{
    public class ClassroomService
    {
        public static class Scope
        {
            public const string ClassroomProfileEmails = "https://www.googleapis.com/auth/classroom.profile.emails";
            public const string ClassroomProfilePhotos = "https://www.googleapis.com/auth/classroom.profile.photos";
            public const string ClassroomCourseWorkStudents = "https://www.googleapis.com/auth/classroom.coursework.students";
            public const string ClassroomCoursesReadonly = "https://www.googleapis.com/auth/classroom.courses.readonly";
            public const string ClassroomRostersReadonly = "https://www.googleapis.com/auth/classroom.rosters.readonly";
        }
    }
}
