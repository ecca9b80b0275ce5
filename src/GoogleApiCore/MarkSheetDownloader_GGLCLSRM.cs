using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Definition;
using Google.Apis.Classroom.v1;
using Google.Apis.Classroom.v1.Data;
using Google.Apis.Drive.v3;
using Google.Apis.Services;

namespace GoogleApiCore
{
    /// <summary>
    /// Google Classroom の提出物（解答用紙の画像）を取り込むためのアクセス。
    /// Signs in with the Classroom scopes (token kept under ReportUploadDefs.Classroom_Token_DirectoryPath),
    /// lists the teacher's courses and course works, makes a course work for a test, and downloads the
    /// files students handed in for a course work (through Drive, with the same sign-in) into a folder,
    /// recording each file as a DownLoadFile row of the test.
    /// </summary>
    public class MarkSheetDownloader_GGLCLSRM : IDownloadMarkSheet
    {
        /// <summary>A course as an item of a course combo box.</summary>
        public class CmbCourse
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public override string ToString() { return Name; }
        }

        /// <summary>A course work as an item of a course work combo box.</summary>
        public class CmbCourseWork
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public override string ToString() { return Title; }
        }

        private ClassroomService classroomService;
        private DriveService driveService;
        private List<Course> courses = new List<Course>();

        /// <summary>The signed-in Classroom service (null before a sign-in).</summary>
        public ClassroomService ClassroomService { get { return classroomService; } }

        /// <summary>The Drive service of the same sign-in (null before a sign-in).</summary>
        public DriveService DriveService { get { return driveService; } }

        /// <summary>Whether the last DoAsync ended with a signed-in account.</summary>
        public bool IsCompleted { get; private set; }

        /// <summary>The failure of the last read of courses (or of a download); null when it succeeded.</summary>
        public Exception Exception_StudentTask { get; private set; }

        /// <summary>
        /// Signs in for Classroom (and Drive with the same account). IsCompleted tells whether an
        /// account is signed in afterwards; a refused sign-in leaves it false, a cancelled one throws
        /// OperationCanceledException.
        /// </summary>
        public async Task DoAsync(string applicationName, MarkSheetDownloader_GGLCLSRM downloader, CancellationToken cancellationToken)
        {
            downloader.IsCompleted = false;
            try
            {
                downloader.classroomService = await ClassroomService.AuthorizeAsync(applicationName, ReportUploadDefs.Classroom_Scopes,
                    ReportUploadDefs.Classroom_Token_DirectoryPath(), cancellationToken);
            }
            catch (UnauthorizedAccessException ex)
            {
                downloader.Exception_StudentTask = ex;
                return;
            }
            downloader.driveService = new DriveService(new BaseClientService.Initializer
            {
                ApplicationName = applicationName,
                HttpClientInitializer = downloader.classroomService.HttpClientInitializer,
            });
            downloader.IsCompleted = true;
        }

        /// <summary>Starts reading every course of the account (all pages); its failure is kept in Exception_StudentTask.</summary>
        public Task GetCourseListTaskAll()
        {
            Exception_StudentTask = null;
            return Task.Run(() =>
            {
                var read = new List<Course>();
                try
                {
                    string pageToken = null;
                    do
                    {
                        var request = classroomService.Courses.List();
                        request.PageToken = pageToken;
                        ListCoursesResponse response = request.Execute();
                        if (response.Courses != null)
                        {
                            read.AddRange(response.Courses);
                        }
                        pageToken = response.NextPageToken;
                    } while (!string.IsNullOrEmpty(pageToken));
                }
                catch (Exception ex)
                {
                    Exception_StudentTask = ex;
                    read.Clear();
                }
                courses = read;
            });
        }

        /// <summary>
        /// The courses read by getCourseListTask (waited for) as a table for the course grid: CourseId,
        /// クラス名, セクション, 部屋, TeacherFolderId and IsTarget; the courses whose id is in
        /// targetCourseIds ("|" separated) start checked. The id columns are hidden (extended property Visible).
        /// </summary>
        public void GetCourseDt(Task getCourseListTask, out DataTable courseDt, string targetCourseIds)
        {
            getCourseListTask.Wait();
            string[] targets = (targetCourseIds ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            courseDt = new DataTable();
            courseDt.Columns.Add(ReportUploadDefs.Columnname_course_IsTarget, typeof(bool));
            courseDt.Columns.Add(ReportUploadDefs.Columnname_course_CourseId, typeof(string));
            courseDt.Columns.Add(ReportUploadDefs.Columnname_course_CourseName, typeof(string));
            courseDt.Columns.Add(ReportUploadDefs.Columnname_course_Section, typeof(string));
            courseDt.Columns.Add(ReportUploadDefs.Columnname_course_Room, typeof(string));
            courseDt.Columns.Add(ReportUploadDefs.Columnname_course_TeacherFolderId, typeof(string));
            foreach (string hidden in new[] { ReportUploadDefs.Columnname_course_IsTarget, ReportUploadDefs.Columnname_course_CourseId, ReportUploadDefs.Columnname_course_TeacherFolderId })
            {
                courseDt.Columns[hidden].ExtendedProperties["Visible"] = false.ToString();
            }
            foreach (Course course in courses)
            {
                DataRow row = courseDt.NewRow();
                row[ReportUploadDefs.Columnname_course_IsTarget] = targets.Contains(course.Id);
                row[ReportUploadDefs.Columnname_course_CourseId] = course.Id;
                row[ReportUploadDefs.Columnname_course_CourseName] = course.Name;
                row[ReportUploadDefs.Columnname_course_Section] = course.Section ?? "";
                row[ReportUploadDefs.Columnname_course_Room] = course.Room ?? "";
                row[ReportUploadDefs.Columnname_course_TeacherFolderId] = course.TeacherFolder == null ? "" : course.TeacherFolder.Id;
                courseDt.Rows.Add(row);
            }
        }

        /// <summary>The courses read by getCourseListTask (waited for) as combo box items.</summary>
        public List<CmbCourse> GetCourseList(Task getCourseListTask)
        {
            getCourseListTask.Wait();
            return courses.Select(c => new CmbCourse { Id = c.Id, Name = c.Name }).ToList();
        }

        public string getCourseId(CmbCourse course)
        {
            return course == null ? "" : course.Id;
        }

        public string getCourseWorkId(CmbCourseWork courseWork)
        {
            return courseWork == null ? "" : courseWork.Id;
        }

        /// <summary>The course works of the course (all pages) as combo box items.</summary>
        public List<CmbCourseWork> getCourseWorkList(string courseId)
        {
            var list = new List<CmbCourseWork>();
            string pageToken = null;
            do
            {
                var request = classroomService.Courses.CourseWork.List(courseId);
                request.PageToken = pageToken;
                ListCourseWorkResponse response = request.Execute();
                if (response.CourseWork != null)
                {
                    list.AddRange(response.CourseWork.Select(w => new CmbCourseWork { Id = w.Id, Title = w.Title }));
                }
                pageToken = response.NextPageToken;
            } while (!string.IsNullOrEmpty(pageToken));
            return list;
        }

        /// <summary>Makes a published assignment named after the test in the course and returns its id.</summary>
        public string createCourseWork(string courseId, string testName)
        {
            var courseWork = new CourseWork { Title = testName, WorkType = "ASSIGNMENT", State = "PUBLISHED" };
            return classroomService.Courses.CourseWork.Create(courseWork, courseId).Execute().Id;
        }

        /// <summary>The profile photo URL of the signed-in teacher.</summary>
        public string GetTeacherPhotoUrl()
        {
            return classroomService.UserProfiles.Get("me").Execute().PhotoUrl ?? "";
        }

        /// <summary>
        /// Downloads the files handed in for the course work (targetinfo: course id, course work id)
        /// into savedirectory, reads the course's students into the entity's studentDt and adds one
        /// DownLoadFile row per file (no sheet image yet: ImageFileOrderNumber -1). The entity is
        /// marked complete at the end, also when the download failed (Exception_StudentTask).
        /// </summary>
        public override void downloadmarksheet_async(string savedirectory, long testID, object[] targetinfo, DownloadDataEntity entity)
        {
            var classroomEntity = (DownloadDataEntity_GGLCLSRM)entity;
            string courseId = targetinfo[0].ToString();
            string courseWorkId = targetinfo[1].ToString();
            try
            {
                Dictionary<string, string> names = readStudents(classroomEntity, courseId);
                string pageToken = null;
                do
                {
                    var request = classroomService.Courses.CourseWork.StudentSubmissions.List(courseId, courseWorkId);
                    request.PageToken = pageToken;
                    ListStudentSubmissionsResponse response = request.Execute();
                    foreach (StudentSubmission submission in response.StudentSubmissions ?? new List<StudentSubmission>())
                    {
                        if (submission.AssignmentSubmission == null || submission.AssignmentSubmission.Attachments == null)
                        {
                            continue;
                        }
                        int index = 0;
                        foreach (Attachment attachment in submission.AssignmentSubmission.Attachments.Where(a => a.DriveFile != null))
                        {
                            string fileName = submission.UserId + "_" + submission.Id + "_" + index + Path.GetExtension(attachment.DriveFile.Title ?? "");
                            using (var stream = new FileStream(Path.Combine(savedirectory, fileName), FileMode.Create, FileAccess.Write))
                            {
                                driveService.Files.Get(attachment.DriveFile.Id).Download(stream);
                            }
                            string name;
                            names.TryGetValue(submission.UserId, out name);
                            DataRow row = classroomEntity.DownloadDataTable.NewRow();
                            row["DATAUNITID"] = testID;
                            row["DOWNLOADFILENAME"] = fileName;
                            row["ImageFileOrderNumber"] = -1L;
                            row["CLASSID"] = courseId;
                            row["COURSEWORKID"] = courseWorkId;
                            row["STUDENTSUBMISSIONID"] = submission.Id;
                            row["GOOGLEDRIVEFILEID"] = attachment.DriveFile.Id;
                            row["STUDENTID"] = submission.UserId;
                            row["STUDENTNAME"] = name ?? "";
                            classroomEntity.DownloadDataTable.Rows.Add(row);
                            index++;
                        }
                    }
                    pageToken = response.NextPageToken;
                } while (!string.IsNullOrEmpty(pageToken));
            }
            catch (Exception ex)
            {
                Exception_StudentTask = ex;
            }
            finally
            {
                classroomEntity.isCompleted_DownloadSheet = true;
            }
        }

        /// <summary>
        /// The students of the courses for a report upload: UserId, ProfileName, ProfileMailAddress and
        /// one column per course id ("True" for the course's students).
        /// </summary>
        public DataTable GetStudentDt(IEnumerable<string> courseIds)
        {
            var studentDt = new DataTable("Student");
            studentDt.Columns.Add(ReportUploadDefs.Columnname_student_UserId, typeof(string));
            studentDt.Columns.Add(ReportUploadDefs.Columnname_student_ProfileName, typeof(string));
            studentDt.Columns.Add(ReportUploadDefs.Columnname_student_ProfileMailAddress, typeof(string));
            foreach (string courseId in courseIds)
            {
                studentDt.Columns.Add(courseId, typeof(string));
                string pageToken = null;
                do
                {
                    var request = classroomService.Courses.Students.List(courseId);
                    request.PageToken = pageToken;
                    ListStudentsResponse response = request.Execute();
                    foreach (Student student in response.Students ?? new List<Student>())
                    {
                        DataRow row = studentDt.AsEnumerable().FirstOrDefault(r => r.Field<string>(ReportUploadDefs.Columnname_student_UserId) == student.UserId);
                        if (row == null)
                        {
                            row = studentDt.NewRow();
                            row[ReportUploadDefs.Columnname_student_UserId] = student.UserId;
                            row[ReportUploadDefs.Columnname_student_ProfileName] = student.Profile == null || student.Profile.Name == null ? "" : student.Profile.Name.FullName;
                            row[ReportUploadDefs.Columnname_student_ProfileMailAddress] = student.Profile == null ? "" : student.Profile.EmailAddress;
                            studentDt.Rows.Add(row);
                        }
                        row[courseId] = true.ToString();
                    }
                    pageToken = response.NextPageToken;
                } while (!string.IsNullOrEmpty(pageToken));
            }
            return studentDt;
        }

        /// <summary>The course's students into studentDt (氏名, メールアドレス, StudentId, CLASSID); returns id → name.</summary>
        private Dictionary<string, string> readStudents(DownloadDataEntity_GGLCLSRM entity, string courseId)
        {
            var studentDt = new DataTable();
            studentDt.Columns.Add("氏名", typeof(string));
            studentDt.Columns.Add("メールアドレス", typeof(string));
            studentDt.Columns.Add("StudentId", typeof(string));
            studentDt.Columns.Add("CLASSID", typeof(string));
            var names = new Dictionary<string, string>();
            string pageToken = null;
            do
            {
                var request = classroomService.Courses.Students.List(courseId);
                request.PageToken = pageToken;
                ListStudentsResponse response = request.Execute();
                foreach (Student student in response.Students ?? new List<Student>())
                {
                    string name = student.Profile == null || student.Profile.Name == null ? "" : student.Profile.Name.FullName;
                    studentDt.Rows.Add(name, student.Profile == null ? "" : student.Profile.EmailAddress, student.UserId, courseId);
                    names[student.UserId] = name;
                }
                pageToken = response.NextPageToken;
            } while (!string.IsNullOrEmpty(pageToken));
            entity.studentDt = studentDt;
            return names;
        }
    }
}
