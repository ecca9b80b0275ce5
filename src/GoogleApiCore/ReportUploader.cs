using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Google.Apis.Drive.v3;
using Google.Apis.Upload;
using GraphAPI;

namespace GoogleApiCore
{
    /// <summary>
    /// 帳票ファイルをGoogleドライブ（クラスルームの成績資料フォルダ）またはTeamsへアップロードする。
    /// Drive work goes through the DriveService of the signed-in account; every uploaded file is
    /// recorded in DtUploadFile (course, file name, drive file id, user). Teams uploads go through
    /// GraphHelper (Microsoft Graph).
    /// </summary>
    public partial class ReportUploader
    {
        private const string mimeType_Folder = "application/vnd.google-apps.folder";

        private readonly DriveService driveService;
        private readonly DtUploadFile dtUploadFile = new DtUploadFile();
        private readonly object folderLock = new object();

        public ReportUploader(DriveService driveService)
        {
            this.driveService = driveService;
        }

        /// <summary>
        /// The id of the folder named folderName in the folder parentFolderId; the folder is made
        /// when it is not there yet, so the same name in the same parent gives the same folder.
        /// </summary>
        public string GetDriveFolderID(string folderName, string parentFolderId)
        {
            lock (folderLock)
            {
                FilesResource.ListRequest listRequest = driveService.Files.List();
                listRequest.Q = "mimeType = '" + mimeType_Folder + "' and trashed = false"
                    + " and name = '" + escape(folderName) + "' and '" + escape(parentFolderId) + "' in parents";
                listRequest.Fields = "files(id, name)";
                var found = listRequest.Execute().Files;
                if (found != null && found.Count > 0)
                {
                    return found[0].Id;
                }

                var folder = new Google.Apis.Drive.v3.Data.File
                {
                    Name = folderName,
                    MimeType = mimeType_Folder,
                    Parents = new List<string> { parentFolderId },
                };
                FilesResource.CreateRequest createRequest = driveService.Files.Create(folder);
                createRequest.Fields = "id";
                return createRequest.Execute().Id;
            }
        }

        /// <summary>
        /// Starts the upload of one report file into the drive folder and returns its task for the
        /// caller to wait on. The uploaded file is recorded for the course and user ("0" and "" for
        /// a report that belongs to no student); a failed upload fails the task.
        /// </summary>
        public List<Task> GetUploadFileTaskList(string filePath, string parentFolderId, string courseId, string userId = "", string profileName = "")
        {
            return new List<Task> { uploadFileAsync(filePath, parentFolderId, courseId, userId) };
        }

        /// <summary>
        /// Adds the upload of a report for the whole class (not tied to a student) to the task list.
        /// </summary>
        public bool isUploadReport_all(string filePath, string parentFolderId, List<Task> uploadTaskList, string courseId)
        {
            uploadTaskList.AddRange(GetUploadFileTaskList(filePath, parentFolderId, courseId));
            return true;
        }

        /// <summary>
        /// Uploads the file into the Teams folder (driveId, itemId) through Microsoft Graph and
        /// returns the task. For a student's report the folder is the resources folder of that
        /// student's submission (courseId, assignmentId, submissionId name it; "" for a report to
        /// the teacher).
        /// </summary>
        public Task GetUploadFileTaskList_Teams(string filePath, string driveId, string itemId, string fileName, string courseId = "", string assignmentId = "", string submissionId = "")
        {
            return GraphHelper.UpLoadFileAsync(driveId, itemId, fileName, filePath);
        }

        private async Task uploadFileAsync(string filePath, string parentFolderId, string courseId, string userId)
        {
            var metadata = new Google.Apis.Drive.v3.Data.File
            {
                Name = Path.GetFileName(filePath),
                Parents = new List<string> { parentFolderId },
            };
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                FilesResource.CreateMediaUpload request = driveService.Files.Create(metadata, stream, getMimeType(filePath));
                request.Fields = "id";
                IUploadProgress progress = await request.UploadAsync();
                if (progress.Status != UploadStatus.Completed)
                {
                    throw progress.Exception ?? new IOException("アップロードできませんでした。" + filePath);
                }
                dtUploadFile.AddRow(courseId, Path.GetFileName(filePath), request.ResponseBody.Id, userId);
            }
        }

        private static string getMimeType(string filePath)
        {
            switch (Path.GetExtension(filePath).ToLowerInvariant())
            {
                case ".pdf": return "application/pdf";
                case ".xlsx": return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case ".csv": return "text/csv";
                default: return "application/octet-stream";
            }
        }

        private static string escape(string value)
        {
            return (value ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
