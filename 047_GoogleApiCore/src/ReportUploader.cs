using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GraphAPI;

namespace GoogleApiCore
{
    /// <summary>
    /// 帳票ファイルをGoogleドライブ（クラスルーム）またはTeamsへアップロードする。
    /// Google Drive has no client here (stubs/Google.Apis.Drive.v3.cs holds only the scope names):
    /// the drive is a stand-in kept by this uploader, folders and files under generated ids, every
    /// uploaded file recorded in DtUploadFile (course, file, drive file id, user). Teams uploads go
    /// through GraphHelper (Microsoft Graph).
    /// </summary>
    public class ReportUploader
    {
        private readonly DataTable driveFolderTable;
        private readonly DtUploadFile dtUploadFile = new DtUploadFile();
        private readonly object driveLock = new object();

        public ReportUploader()
        {
            driveFolderTable = new DataTable("driveFolder");
            driveFolderTable.Columns.Add("id");
            driveFolderTable.Columns.Add("name");
            driveFolderTable.Columns.Add("parentId");
        }

        /// <summary>
        /// The id of the folder named folderName under the folder parentFolderId; the folder is
        /// made when it is not there yet, so the same name under the same parent gives the same id.
        /// </summary>
        public string GetDriveFolderID(string folderName, string parentFolderId)
        {
            lock (driveLock)
            {
                DataRow found = driveFolderTable.AsEnumerable()
                    .FirstOrDefault(r => r.Field<string>("name") == folderName && r.Field<string>("parentId") == parentFolderId);
                if (found != null)
                {
                    return found.Field<string>("id");
                }
                string id = Guid.NewGuid().ToString("N");
                driveFolderTable.Rows.Add(id, folderName, parentFolderId);
                return id;
            }
        }

        /// <summary>
        /// Starts the upload of one report file into the drive folder and returns its task (one per
        /// file) for the caller to wait on. The file is recorded under a new drive file id for the
        /// course and user ("0" and "" for a report that belongs to no student); a missing file
        /// fails the task.
        /// </summary>
        public List<Task> GetUploadFileTaskList(string filePath, string parentFolderId, string courseId, string userId = "", string profileName = "")
        {
            var taskList = new List<Task>();
            taskList.Add(Task.Run(() => uploadFile(filePath, parentFolderId, courseId, userId)));
            return taskList;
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

        private void uploadFile(string filePath, string parentFolderId, string courseId, string userId)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("アップロードするファイルがありません。", filePath);
            }
            string driveFileId = Guid.NewGuid().ToString("N");
            dtUploadFile.AddRow(courseId, Path.GetFileName(filePath), driveFileId, userId);
        }
    }
}
