// Stands in for the package Google.Apis.Classroom.v1 (the Google Classroom API client), which no
// registry here serves. The Classroom service and its sign-in are not rebuilt. Only the members the
// project calls are here: the OAuth scope names that the sign-in asks for (Definition.ReportUploadDefs),
// and the sign-in, courses, course works, students, submissions (their attachments and return) and
// the teacher's profile that GoogleApiCore (MarkSheetDownloader_GGLCLSRM, ReportUploader) reads and writes. The sign-in ends as a refused sign-in
// does (UnauthorizedAccessException), and so does every request (a service made without a sign-in
// has no token to send), so the callers' own error paths run. Nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Classroom.v1.Data;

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

        internal static UnauthorizedAccessException Refused(string what)
        {
            return new UnauthorizedAccessException("Sign-in refused: this build reaches no Google Classroom service (" + what + ").");
        }

        /// <summary>
        /// Signs the user in for the scopes (the token is kept in tokenDirectory) and returns the
        /// service for that account. The stand-in's service refuses the sign-in; a cancelled token
        /// ends it as cancelled.
        /// </summary>
        public static Task<ClassroomService> AuthorizeAsync(string applicationName, string[] scopes, string tokenDirectory, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var failed = new TaskCompletionSource<ClassroomService>();
            failed.SetException(Refused("sign-in of " + applicationName));
            return failed.Task;
        }

        public string ApplicationName { get; }

        /// <summary>The signed-in account's credential, which other Google services (Drive) of the same sign-in use.</summary>
        public Google.Apis.Http.IConfigurableHttpClientInitializer HttpClientInitializer { get; }

        private ClassroomService(string applicationName, Google.Apis.Http.IConfigurableHttpClientInitializer httpClientInitializer)
        {
            ApplicationName = applicationName;
            HttpClientInitializer = httpClientInitializer;
        }

        public CoursesResource Courses => new CoursesResource();
        public UserProfilesResource UserProfiles => new UserProfilesResource();
    }

    /// <summary>A request of the service; executing it fails as the refused sign-in does.</summary>
    public class ClassroomRequest<T>
    {
        private readonly string path;

        internal ClassroomRequest(string path)
        {
            this.path = path;
        }

        /// <summary>Token of the result page to read (list requests).</summary>
        public string PageToken { get; set; }

        public T Execute()
        {
            throw ClassroomService.Refused(path);
        }

        public Task<T> ExecuteAsync()
        {
            var failed = new TaskCompletionSource<T>();
            failed.SetException(ClassroomService.Refused(path));
            return failed.Task;
        }
    }

    public class CoursesResource
    {
        public ClassroomRequest<ListCoursesResponse> List() => new ClassroomRequest<ListCoursesResponse>("courses");
        public CourseWorkResource CourseWork => new CourseWorkResource();
        public StudentsResource Students => new StudentsResource();

        public class CourseWorkResource
        {
            public ClassroomRequest<ListCourseWorkResponse> List(string courseId) => new ClassroomRequest<ListCourseWorkResponse>("courses/" + courseId + "/courseWork");
            public ClassroomRequest<Data.CourseWork> Create(Data.CourseWork body, string courseId) => new ClassroomRequest<Data.CourseWork>("courses/" + courseId + "/courseWork");
            public StudentSubmissionsResource StudentSubmissions => new StudentSubmissionsResource();

            public class StudentSubmissionsResource
            {
                public ClassroomRequest<ListStudentSubmissionsResponse> List(string courseId, string courseWorkId) =>
                    new ClassroomRequest<ListStudentSubmissionsResponse>("courses/" + courseId + "/courseWork/" + courseWorkId + "/studentSubmissions");
                public ClassroomRequest<StudentSubmission> ModifyAttachments(ModifyAttachmentsRequest body, string courseId, string courseWorkId, string id) =>
                    new ClassroomRequest<StudentSubmission>("courses/" + courseId + "/courseWork/" + courseWorkId + "/studentSubmissions/" + id + ":modifyAttachments");
                public ClassroomRequest<Empty> Return(ReturnStudentSubmissionRequest body, string courseId, string courseWorkId, string id) =>
                    new ClassroomRequest<Empty>("courses/" + courseId + "/courseWork/" + courseWorkId + "/studentSubmissions/" + id + ":return");
            }
        }

        public class StudentsResource
        {
            public ClassroomRequest<ListStudentsResponse> List(string courseId) => new ClassroomRequest<ListStudentsResponse>("courses/" + courseId + "/students");
        }
    }

    public class UserProfilesResource
    {
        public ClassroomRequest<UserProfile> Get(string userId) => new ClassroomRequest<UserProfile>("userProfiles/" + userId);
    }
}

namespace Google.Apis.Classroom.v1.Data
{
    public class Course
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Section { get; set; }
        public string Room { get; set; }
        public string DescriptionHeading { get; set; }
        public string CourseState { get; set; }
        public DriveFolder TeacherFolder { get; set; }
    }

    public class DriveFolder
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }

    public class ListCoursesResponse
    {
        public IList<Course> Courses { get; set; }
        public string NextPageToken { get; set; }
    }

    public class CourseWork
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string WorkType { get; set; }
        public string State { get; set; }
    }

    public class ListCourseWorkResponse
    {
        public IList<CourseWork> CourseWork { get; set; }
        public string NextPageToken { get; set; }
    }

    public class Name
    {
        public string FullName { get; set; }
    }

    public class UserProfile
    {
        public string Id { get; set; }
        public Name Name { get; set; }
        public string EmailAddress { get; set; }
        public string PhotoUrl { get; set; }
    }

    public class Student
    {
        public string UserId { get; set; }
        public UserProfile Profile { get; set; }
    }

    public class ListStudentsResponse
    {
        public IList<Student> Students { get; set; }
        public string NextPageToken { get; set; }
    }

    public class DriveFile
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }

    public class Attachment
    {
        public DriveFile DriveFile { get; set; }
    }

    public class AssignmentSubmission
    {
        public IList<Attachment> Attachments { get; set; }
    }

    public class StudentSubmission
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string State { get; set; }
        public AssignmentSubmission AssignmentSubmission { get; set; }
    }

    public class ModifyAttachmentsRequest
    {
        public IList<Attachment> AddAttachments { get; set; }
    }

    public class ReturnStudentSubmissionRequest
    {
    }

    public class Empty
    {
    }

    public class ListStudentSubmissionsResponse
    {
        public IList<StudentSubmission> StudentSubmissions { get; set; }
        public string NextPageToken { get; set; }
    }
}
