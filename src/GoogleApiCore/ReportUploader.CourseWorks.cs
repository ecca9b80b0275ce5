using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Core;
using Definition;
using Google.Apis.Classroom.v1;
using Google.Apis.Classroom.v1.Data;
using Google.Apis.Drive.v3;
using GraphAPI;
using Microsoft.Graph;

namespace GoogleApiCore
{
    /// <summary>
    /// What the report upload windows do after the reports are uploaded: the drive folders the
    /// reports go into, the course works (Classroom) or assignments (Teams) made for the test, the
    /// uploaded reports attached to each student's submission, and the submissions returned.
    /// An upload for Teams has no drive service (its files go through GraphHelper).
    /// </summary>
    public partial class ReportUploader
    {
        private readonly ClassroomService classroomService;

        /// <summary>For Google Classroom: reports go to the account's Drive, submissions through Classroom.</summary>
        public ReportUploader(DriveService driveService, ClassroomService classroomService)
            : this(driveService)
        {
            this.classroomService = classroomService;
        }

        /// <summary>The failure of the last work on the students' submissions; null when none failed.</summary>
        public Exception Exception_StudentTask { get; private set; }

        /// <summary>The students whose submission could not be set.</summary>
        public List<string> Exception_memberNameList { get; private set; } = new List<string>();

        /// <summary>Set when attaching reports was given up after the service kept refusing for too many requests.</summary>
        public bool isOver_RetryCount_AttachmentReports { get; set; }

        private const int retryCount_AttachmentReports = 3;

        #region Google Classroom

        /// <summary>
        /// The drive folders of the reports under the application's folder in the teacher's Drive:
        /// 全体成績資料 (reports of the whole class) and 生徒別成績資料 (each student's reports).
        /// </summary>
        public Dictionary<string, string> GetReportFolderDict(string appDispName)
        {
            string appFolderId = GetDriveFolderID(appDispName, "root");
            return new Dictionary<string, string>
            {
                { ReportUploadDefs.driveFileName_All, GetDriveFolderID(ReportUploadDefs.driveFileName_All, appFolderId) },
                { ReportUploadDefs.driveFileName_Student, GetDriveFolderID(ReportUploadDefs.driveFileName_Student, appFolderId) },
            };
        }

        /// <summary>
        /// Each student's report folder (student's UserId → folder id), named "name（mail address）"
        /// under 生徒別成績資料.
        /// </summary>
        public Dictionary<string, string> GetTestFolderDict(string appDispName, ReportUploadEntity entity)
        {
            string studentsFolderId = GetReportFolderDict(appDispName)[ReportUploadDefs.driveFileName_Student];
            var dict = new Dictionary<string, string>();
            foreach (DataRow student in entity.StudentDt.Rows)
            {
                string userId = student[ReportUploadDefs.Columnname_student_UserId].ToString();
                string folderName = student[ReportUploadDefs.Columnname_student_ProfileName] + "（" + student[ReportUploadDefs.Columnname_student_ProfileMailAddress] + "）";
                dict[userId] = GetDriveFolderID(folderName, studentsFolderId);
            }
            return dict;
        }

        /// <summary>
        /// Makes a course work named after the test in every target course, then attaches each
        /// student's uploaded reports to the student's submission of it and returns it.
        /// </summary>
        public void CreateCourseWorks(ReportUploadEntity entity, DataTable scoreDt, long testId, ProgressWindow progressWindow)
        {
            resetExceptions();
            var courseWorks = new List<KeyValuePair<string, string>>();
            foreach (DataRow course in targetCourses(entity))
            {
                string courseId = course[ReportUploadDefs.Columnname_course_CourseId].ToString();
                try
                {
                    var courseWork = new CourseWork { Title = entity.TestName, WorkType = "ASSIGNMENT", State = "PUBLISHED" };
                    courseWorks.Add(new KeyValuePair<string, string>(courseId, classroomService.Courses.CourseWork.Create(courseWork, courseId).Execute().Id));
                }
                catch (Exception ex)
                {
                    Exception_StudentTask = ex;
                }
            }
            progressWindow.Value++;
            ProgressWindow.DoEvents();
            attachReports(entity, courseWorks, true);
            progressWindow.Value++;
            ProgressWindow.DoEvents();
        }

        /// <summary>
        /// The test was answered on a Classroom course work (its submissions were downloaded): the
        /// uploaded reports are attached to the students' submissions of it, returned when isReturn.
        /// </summary>
        public void uploadReport_NameListOfGoogleClassroom(ReportUploadEntity entity, DataTable scoreDt, long testId, ProgressWindow progressWindow, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool isReturn)
        {
            uploadToCourseWorksOfTest(entity, progressWindow, downloadDataEntity_GGLCLSRM, isReturn);
        }

        /// <summary>
        /// The test uses the program's own name list: the uploaded reports are attached to the
        /// students' submissions of the test's course works, returned when isReturn.
        /// </summary>
        public void uploadReport_NameListOfDigitalScoring(ReportUploadEntity entity, DataTable scoreDt, long testId, ProgressWindow progressWindow, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool isReturn)
        {
            uploadToCourseWorksOfTest(entity, progressWindow, downloadDataEntity_GGLCLSRM, isReturn);
        }

        private void uploadToCourseWorksOfTest(ReportUploadEntity entity, ProgressWindow progressWindow, DownloadDataEntity_GGLCLSRM downloadDataEntity, bool isReturn)
        {
            resetExceptions();
            string[] courseIds = downloadDataEntity.dataunitOptionValue_CouseIdArray ?? new string[0];
            string[] courseWorkIds = downloadDataEntity.dataunitOptionValue_CouseWorkIdArray ?? new string[0];
            var courseWorks = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < courseIds.Length && i < courseWorkIds.Length; i++)
            {
                courseWorks.Add(new KeyValuePair<string, string>(courseIds[i], courseWorkIds[i]));
            }
            progressWindow.Value++;
            ProgressWindow.DoEvents();
            attachReports(entity, courseWorks, isReturn);
            progressWindow.Value++;
            ProgressWindow.DoEvents();
        }

        /// <summary>Attaches each student's uploaded reports of the course to the student's submission.</summary>
        private void attachReports(ReportUploadEntity entity, List<KeyValuePair<string, string>> courseWorks, bool isReturn)
        {
            foreach (KeyValuePair<string, string> courseWork in courseWorks)
            {
                List<StudentSubmission> submissions;
                try
                {
                    submissions = listSubmissions(courseWork.Key, courseWork.Value);
                }
                catch (Exception ex)
                {
                    Exception_StudentTask = ex;
                    continue;
                }
                foreach (StudentSubmission submission in submissions)
                {
                    List<string> fileIds = dtUploadFile.getDviveFileldIdArray(courseWork.Key, submission.UserId).ToList();
                    if (fileIds.Count == 0)
                    {
                        continue;
                    }
                    var body = new ModifyAttachmentsRequest
                    {
                        AddAttachments = fileIds.Select(id => new Attachment { DriveFile = new DriveFile { Id = id } }).ToList(),
                    };
                    if (!tryOnSubmission(entity, submission.UserId, () => classroomService.Courses.CourseWork.StudentSubmissions.ModifyAttachments(body, courseWork.Key, courseWork.Value, submission.Id).Execute()))
                    {
                        continue;
                    }
                    if (isReturn)
                    {
                        tryOnSubmission(entity, submission.UserId, () => classroomService.Courses.CourseWork.StudentSubmissions.Return(new ReturnStudentSubmissionRequest(), courseWork.Key, courseWork.Value, submission.Id).Execute());
                    }
                }
            }
        }

        private List<StudentSubmission> listSubmissions(string courseId, string courseWorkId)
        {
            var submissions = new List<StudentSubmission>();
            string pageToken = null;
            do
            {
                var request = classroomService.Courses.CourseWork.StudentSubmissions.List(courseId, courseWorkId);
                request.PageToken = pageToken;
                ListStudentSubmissionsResponse response = request.Execute();
                if (response.StudentSubmissions != null)
                {
                    submissions.AddRange(response.StudentSubmissions);
                }
                pageToken = response.NextPageToken;
            } while (!string.IsNullOrEmpty(pageToken));
            return submissions;
        }

        /// <summary>
        /// Runs the request on a student's submission, trying again (up to the retry count) when the
        /// service answers "too many requests"; a failure is kept with the student's name.
        /// </summary>
        private bool tryOnSubmission(ReportUploadEntity entity, string userId, Action request)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    request();
                    return true;
                }
                catch (Google.GoogleApiException ex) when ((int)ex.HttpStatusCode == 429)
                {
                    if (attempt >= retryCount_AttachmentReports)
                    {
                        isOver_RetryCount_AttachmentReports = true;
                        return false;
                    }
                    System.Threading.Thread.Sleep(1000 * attempt);
                }
                catch (Exception ex)
                {
                    Exception_StudentTask = ex;
                    Exception_memberNameList.Add(studentName(entity, userId));
                    return false;
                }
            }
        }

        #endregion

        #region Microsoft Teams

        /// <summary>
        /// Makes an assignment named after the test in every target class (Teams), publishes it and
        /// sets up each student's resources folder; the submissions (student, class, assignment,
        /// submission, drive and item of the folder) go to the entity's SubmissionDt. setSubmission
        /// is set at the end, also when a class failed.
        /// </summary>
        public void CreateCourseWorks(ReportUploadEntity entity, long testId, DataTable scoreDt, ProgressWindow progressWindow)
        {
            resetExceptions();
            entity.setSubmission = false;
            try
            {
                foreach (DataRow course in targetCourses(entity))
                {
                    string classId = course[ReportUploadDefs.Columnname_course_CourseId].ToString();
                    try
                    {
                        Task.Run(() => createAssignment(entity, classId)).Wait();
                    }
                    catch (Exception ex)
                    {
                        Exception_StudentTask = ex;
                    }
                    progressWindow.Value++;
                    ProgressWindow.DoEvents();
                }
            }
            finally
            {
                entity.setSubmission = true;
            }
        }

        private async Task createAssignment(ReportUploadEntity entity, string classId)
        {
            EducationAssignment assignment = await GraphHelper.CreateAssignmentAsync(classId, entity.TestName, DateTime.Now.AddDays(7), 100, entity.TestName);
            if (assignment == null)
            {
                throw new InvalidOperationException("課題を作成できませんでした。(" + classId + ")");
            }
            await GraphHelper.SetAssignmentStatusPublishAsync(classId, assignment.Id);
            foreach (EducationSubmission submission in await GraphHelper.GetAssignmentSubmissionsAsync(classId, assignment.Id))
            {
                EducationSubmission withFolder = await GraphHelper.CreateStudentFolderAsync(classId, assignment.Id, submission.Id);
                var recipient = submission.Recipient as EducationSubmissionIndividualRecipient;
                string driveId = null;
                string itemId = null;
                if (withFolder != null && !string.IsNullOrEmpty(withFolder.ResourcesFolderUrl))
                {
                    GraphHelper.GetDriveItemIdFromURL(withFolder.ResourcesFolderUrl, out driveId, out itemId);
                }
                lock (entity.SubmissionDt)
                {
                    DataRow row = entity.SubmissionDt.NewRow();
                    row[ReportUploadDefs.columnName_Submission_studentId] = recipient == null ? "" : recipient.UserId;
                    row[ReportUploadDefs.columnName_Submission_courseId] = classId;
                    row[ReportUploadDefs.columnName_Submission_assignmentId] = assignment.Id;
                    row[ReportUploadDefs.columnName_Submission_submissionID] = submission.Id;
                    row[ReportUploadDefs.columnName_Submission_driveId] = driveId ?? "";
                    row[ReportUploadDefs.columnName_Submission_itemId] = itemId ?? "";
                    entity.SubmissionDt.Rows.Add(row);
                }
            }
        }

        /// <summary>Returns every student's submission of the assignments made for the test (Teams).</summary>
        public void SetSubmissionRetuenAsync(ReportUploadEntity entity)
        {
            foreach (DataRow row in entity.SubmissionDt.AsEnumerable().Where(r => !string.IsNullOrEmpty(r.Field<string>(ReportUploadDefs.columnName_Submission_studentId))).ToList())
            {
                string userId = row.Field<string>(ReportUploadDefs.columnName_Submission_studentId);
                try
                {
                    Task.Run(() => GraphHelper.SetSubmissionRetuenAsync(row.Field<string>(ReportUploadDefs.columnName_Submission_courseId),
                        row.Field<string>(ReportUploadDefs.columnName_Submission_assignmentId),
                        row.Field<string>(ReportUploadDefs.columnName_Submission_submissionID))).Wait();
                }
                catch (Exception ex)
                {
                    Exception_StudentTask = ex;
                    Exception_memberNameList.Add(studentName(entity, userId));
                }
            }
        }

        /// <summary>Removes the teacher's folder made for this upload (Teams), when nothing was uploaded into it.</summary>
        public void DeleteTeacherFolder()
        {
            Task.Run(() => GraphHelper.DeleteTeacherFolderAsync()).Wait();
        }

        #endregion

        private void resetExceptions()
        {
            Exception_StudentTask = null;
            Exception_memberNameList = new List<string>();
        }

        private static IEnumerable<DataRow> targetCourses(ReportUploadEntity entity)
        {
            return entity.CourseDt.AsEnumerable().Where(r => r.Field<bool>(ReportUploadDefs.Columnname_course_IsTarget)).ToList();
        }

        private static string studentName(ReportUploadEntity entity, string userId)
        {
            DataRow student = entity.StudentDt.AsEnumerable().FirstOrDefault(r => r.Field<string>(ReportUploadDefs.Columnname_student_UserId) == userId);
            return student == null ? userId : student.Field<string>(ReportUploadDefs.Columnname_student_ProfileName);
        }
    }
}
