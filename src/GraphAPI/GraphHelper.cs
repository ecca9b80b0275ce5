/*
 * Wraps Microsoft Graph calls for a class-teaching workflow: reading the signed-in user, classes,
 * members and owners; creating and publishing assignments; grading and commenting on submissions;
 * and preparing SharePoint and OneDrive folders, permissions and uploads. Initialize must run
 * first, because every other method goes through the one static GraphServiceClient it builds, and
 * that client stamps each request with the token captured at that moment. Most methods catch only
 * ServiceException, write it to a Log folder under the configured save directory or the desktop,
 * and then return their default (null or an empty or partial list). Callers must therefore check
 * results instead of waiting for an exception. CreateAssignmentFolderAsync stores a drive id and a
 * folder id in static fields that DeleteTeacherFolderAsync later reads, so those two are meant to
 * be called in that order. Everything is static, so every caller in the process shares the same
 * client and the same stored ids.
 */
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.IO;
using Core;

namespace GraphAPI
{
    /// <summary>
    /// All members are static and there are no instances. The client and the two stored folder ids
    /// are shared by every caller, so a second CreateAssignmentFolderAsync call overwrites the ids
    /// the first one left for DeleteTeacherFolderAsync.
    /// </summary>
    public class GraphHelper
    {
        // Delegating requests to Microsoft Graph
        //デリゲート処理
        private static GraphServiceClient graphClient;

        // OneDriveフォルダuid
        private static string folderID;
        // OneDriveフォルダ"帳票"uid
        private static string itemID;

        /// <summary>
        /// Gets the Graph Service Client.
        /// </summary>
        public static GraphServiceClient GraphClient
        {
            // The property and the private graphClient field are the same storage. Some methods
            // below read the field and others read the property, and the two forms are equivalent.
            get { return graphClient; }
            // Assigning here replaces the client for every method at once, including calls already
            // in progress that read it again on a later page.
            set { graphClient = value; }
        }

        /// <summary>
        /// Initialize the Graph Service Client using an Auth Provider.
        /// </summary>
        /// <param name="authProvider">Authentication Provider.</param>
        //IAuthenticationProviderオブジェクトを作成するには、接続クライアントアプリケーションから取得したアクセストークンを使用する必要があります
        public static void Initialize(IAuthenticationProvider authProvider, string token)
        {
            // The catch only rethrows with a bare throw, which keeps the original stack trace, so
            // any failure while building the client reaches the caller unchanged.
            try
            {
                //リクエストメッセージごとにオプションを提供する
                DelegateAuthenticationProvider authDelegate = new DelegateAuthenticationProvider(
                (requestMessage) =>
                {
                    // Runs for every outgoing request and sets the same token string that was
                    // captured when Initialize was called. When the token changes, Initialize has
                    // to be called again so that a new client is built with the new value.
                    requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                        "Bearer", token);


                    // Force the HTTP version.  Otherwise, it 
                    // defaults to 1.0, which has a significant 
                    // negative performance impact when interacting 
                    // with the Microsoft Graph service endpoint.
                    requestMessage.Version = new Version(1, 1);

                    // Nothing asynchronous happens in the callback, so an already-completed task
                    // is returned to satisfy the delegate's Task signature.
                    return System.Threading.Tasks.Task.FromResult(0);
                });

                // Replaces any client built earlier, and every method called afterwards uses this
                // one.
                GraphClient = new GraphServiceClient(authDelegate);
            }
            catch (Exception)
            {
                // Pass the caught exception along to the MainWindow page.
                throw;
            }
        }

        /// <summary>
        /// 教師から見た自想を返します。
        /// </summary>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<Microsoft.Graph.User> GetMeAsync()
        {
            // Stays null when the request fails, so a Graph service error reaches the caller as a
            // null user rather than as an exception.
            User me = null;
            try
            {
                // Reads the signed-in user through the /me endpoint, so the result is whoever owns
                // the token given to Initialize.
                me = await GraphClient.Me.Request().GetAsync();
            }
            catch (ServiceException e)
            {
                // Every catch block in this class repeats this logging path. RootSaveDirectoryPath
                // is read with an empty default. If the value is null or names a folder that does
                // not exist, the desktop is used instead. An empty string also fails
                // Directory.Exists, so an unset value falls back to the desktop as well.
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    // The fallback folder is resolved for the current Windows user.
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                // Example: with RootSaveDirectoryPath set to an existing D:\Scores, the log goes
                // to D:\Scores\Log. When the setting is unset or stale, it goes to the Log folder
                // on the desktop.
                directoryPath = Path.Combine(directoryPath, "Log");
                // Nothing is rethrown after logging, so control falls through to the return and
                // the caller receives the default value.
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            // Null here means either the request failed and was logged, or the service returned no
            // user.
            return me;
        }

        /// <summary>
        /// 教師のプロフィール画像を返します。
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        /// 
        public static async System.Threading.Tasks.Task<System.IO.Stream> GetUserPhotoAsync(string userId)
        {
            // Null is the normal result when the user has no photo or policy blocks access, so
            // callers must handle a null stream.
            System.IO.Stream photoData = null;
            try
            {
                // Requests the binary photo content of the given user, and the raw stream is
                // handed back to the caller, who owns it from then on.
                photoData = await GraphClient.Users[userId]
                     .Photo.Content
                     .Request()
                     .GetAsync();
            }
            catch (ServiceException ex)
            {
                // Need to allow NotFound as they may not have uploaded a photo
                if (ex.Error.Code != "ImageNotFound" && ex.Error.Code != "ForbiddenByPolicy")
                {
                    // Any service error code other than the two listed is rethrown without
                    // logging, unlike the other methods in this class. Only ImageNotFound and
                    // ForbiddenByPolicy turn into a null result.
                    throw;
                }
            }
            // On the two tolerated error codes, photoData was never assigned, so the initial null
            // is returned.
            return photoData;
        }

        /// <summary>
        ///  クラス一覧
        /// 教師上限30クラス　取得上限51件
        /// </summary>
        /// <returns></returns>
        /// 
        public static async System.Threading.Tasks.Task<List<Microsoft.Graph.EducationClass>> GetEducationClassesAsync()
        {

            // Starts as an empty list so that a failure on the very first request still returns an
            // empty list, not null.
            List<Microsoft.Graph.EducationClass> educationClasses = new List<Microsoft.Graph.EducationClass>();
            try
            {
                // Asks the education endpoint for the classes of the signed-in user. The first
                // page carries a NextPageRequest whenever more results exist.
                var response = await GraphClient.Education.Me.Classes.Request().GetAsync();
                // CurrentPage holds only the first page. The loop below appends the rest.
                educationClasses = response.CurrentPage.ToList();

                // Follows next-page links until none remain, so the list ends up with every class.
                // If a later page fails, the catch logs it and the pages already appended are
                // still returned, giving a partial list.
                while (response.NextPageRequest != null)
                {
                    response = await response.NextPageRequest.GetAsync();
                    educationClasses.AddRange(response.CurrentPage);
                }
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            // Either the full list, a partial list cut off by a failed later page, or an empty
            // list when the first request failed.
            return educationClasses;
        }

        /// <summary>
        /// クラスの生徒一覧を返します。
        /// </summary>
        /// <param name="classId">クラスID</param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<List<Microsoft.Graph.User>> GetClassMembersAsync(string classId)
        {
            // Stays empty on any failure, because students is only assigned after both requests
            // and the paging have finished.
            List<Microsoft.Graph.User> students = new List<Microsoft.Graph.User>();
            try
            {
                // The class id is used directly as a group id, and the group's members and owners
                // are fetched one after the other.
                var response = await GraphClient.Groups[classId].Members.Request().GetAsync();
                var response_owners = await GraphClient.Groups[classId].Owners.Request().GetAsync();
                // OfType<User> keeps only user objects and drops any other kind of directory
                // object returned in the collection.
                var users = response.CurrentPage.OfType<User>().ToList();
                var owners = response_owners.CurrentPage.OfType<User>().ToList();

                // Walks every page of members before filtering, so large classes are read
                // completely.
                while (response.NextPageRequest != null)
                {
                    response = await response.NextPageRequest.GetAsync();
                    users.AddRange(response.CurrentPage.OfType<User>());
                }

                // Students are the members whose Id does not appear among the owners' Ids.
                // Example: members A, B and C with owner A give B and C. The Select is not
                // materialized, so it is evaluated again for each member as a linear scan.
                IEnumerable<string> ownersIdArr = owners.Select(x => x.Id);
                students = users
                    .AsEnumerable()
                    .Where(u => !ownersIdArr.Contains(u.Id))
                    .ToList();
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            // An empty list means either no non-owner members or a failure that was logged.
            return students;
        }

        /// <summary>
        /// クラスのオーナー一覧を返します。
        /// </summary>
        /// <param name="classId">クラスID</param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<List<Microsoft.Graph.User>> GetClassOwnerAsync(string classId)
        {
            // Empty on a failure in the first request. A failure on a later page leaves the owners
            // already read.
            List<Microsoft.Graph.User> owners = new List<Microsoft.Graph.User>();
            try
            {
                // Owners of the group that backs the class, addressed with the class id as the
                // group id, as GetClassMembersAsync does.
                var response_owners = await GraphClient.Groups[classId].Owners.Request().GetAsync();
                // Keeps only user objects and then follows next-page links, appending each page.
                owners = response_owners.CurrentPage.OfType<User>().ToList();

                while (response_owners.NextPageRequest != null)
                {
                    response_owners = await response_owners.NextPageRequest.GetAsync();
                    owners.AddRange(response_owners.CurrentPage.OfType<User>());
                }
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            // Contains owners only, which are the users GetClassMembersAsync removes from its
            // member list.
            return owners;
        }

        /// <summary>
        /// 課題を返します。
        /// </summary>
        /// <param name="classId">クラスID</param>
        /// <param name="assignmentId">課題ID</param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<EducationAssignment> GetAssignmentAsync(string classId, string assignmentId)
        {
            // Null when the assignment cannot be read, for example when either id is unknown to
            // the service.
            EducationAssignment educationAssignment = null;
            try
            {
                // Reads a single assignment, addressed by the class and assignment ids together.
                educationAssignment = await graphClient.Education.Classes[classId]
                    .Assignments[assignmentId]
                    .Request()
                    .GetAsync();
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return educationAssignment;
        }

        /// <summary>
        /// Draftな課題を作成
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="assignmentName"></param>
        /// <param name="dueDateTime"></param>
        /// <param name="point"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<EducationAssignment> CreateAssignmentAsync(string classId, string assignmentName, DateTime dueDateTime, float point, string content)
        {
            // Null on failure, so callers must check it before using the Id needed by
            // SetAssignmentStatusPublishAsync.
            EducationAssignment educationAssignment = null;
            try
            {
                // Builds the draft body. Instructions are sent as plain text, grading is
                // points-based with MaxPoints set from point, AssignTo is a class recipient so the
                // whole class is the target, and students may add their own resources to
                // submissions.
                EducationAssignment assignment = new EducationAssignment
                {
                    DueDateTime = dueDateTime,
                    DisplayName = assignmentName,
                    Instructions = new EducationItemBody
                    {
                        ContentType = BodyType.Text,
                        Content = content,
                    },
                    Grading = new EducationAssignmentPointsGradeType
                    {
                        MaxPoints = point,
                    },
                    AssignTo = new EducationAssignmentClassRecipient(),
                    Status = EducationAssignmentStatus.Draft,
                    AllowStudentsToAddResourcesToSubmission = true
                };
                // Posts the new assignment to the class. The returned object carries the
                // service-assigned Id, which the publish, submission and outcome calls below all
                // need.
                educationAssignment = await graphClient.Education.Classes[classId]
                    .Assignments
                    .Request()
                    .AddAsync(assignment);
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return educationAssignment;
        }

        /// <summary>
        /// 課題をステータスPublishに変更
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="assignmentId"></param>
        /// <returns></returns>
        /// 
        public static async System.Threading.Tasks.Task<EducationAssignment> SetAssignmentStatusPublishAsync(string classId, string assignmentId)
        {
            // Null means the publish call failed and was logged, so the assignment is still in its
            // earlier status.
            EducationAssignment educationAssignment = null;
            try
            {
                // Invokes the publish action on an existing assignment, normally the draft made by
                // CreateAssignmentAsync, and receives the updated assignment.
                educationAssignment = await GraphClient.Education.Classes[classId]
                    .Assignments[assignmentId]
                    .Publish()
                    .Request()
                    .PostAsync();
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return educationAssignment;
        }

        /// <summary>
        /// 課題に対する提出物一覧を返します。
        /// </summary>
        /// <param name="classId">クラスID</param>
        /// <param name="assignmentId">課題ID</param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<List<EducationSubmission>> GetAssignmentSubmissionsAsync(string classId, string assignmentId)
        {
            // Starts empty so that a failure on the first request returns an empty list rather
            // than null.
            List<EducationSubmission> submissions = new List<EducationSubmission>();
            try
            {
                // Reads the submissions of one assignment, which are needed for the outcome,
                // folder, link and return calls that take a submission id.
                var response = await graphClient.Education.Classes[classId]
                    .Assignments[assignmentId]
                    .Submissions
                    .Request()
                    .GetAsync();
                submissions = response.CurrentPage.ToList();

                // Appends every remaining page. A failure on a later page leaves the pages already
                // read in the returned list.
                while (response.NextPageRequest != null)
                {
                    response = await response.NextPageRequest.GetAsync();
                    submissions.AddRange(response.CurrentPage);
                }
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return submissions;
        }

        /// <summary>
        /// 課題の成果物一覧を返します。
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="assignmentId"></param>
        /// <param name="submissionsId"></param>
        /// <returns></returns>
        /// 
        public static async System.Threading.Tasks.Task<List<EducationOutcome>> GetAssignmentOutcomesAsync(string classId, string assignmentId, string submissionsId)
        {
            // Unlike the list methods above, this starts as null, so a failure on the first
            // request returns null rather than an empty list. A failure on a later page returns
            // the pages already read.
            List<EducationOutcome> outcomes = null;
            try
            {
                // Reads the outcomes of one submission. Their ids are what
                // SetAssignmentOutcomePointAsync and SetAssignmentOutcomeTextAsync take as
                // outcomesId.
                var response = await GraphClient.Education.Classes[classId]
                    .Assignments[assignmentId]
                    .Submissions[submissionsId]
                    .Outcomes
                    .Request()
                    .GetAsync();
                // ToList makes a new list from the first page, which the loop below extends.
                outcomes = response.CurrentPage.ToList();

                while (response.NextPageRequest != null)
                {
                    response = await response.NextPageRequest.GetAsync();
                    outcomes.AddRange(response.CurrentPage);
                }
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return outcomes;
        }

        /// <summary>
        /// 提出物に対する点数を記載
        /// </summary>
        /// <param name="classId">クラスID</param>
        /// <param name="assignmentId">課題ID</param>
        /// <param name="submissionsId">提出物ID</param>
        /// <param name="outcomesId">成果物ID</param>
        /// <param name="points"></param>
        /// <returns></returns>
        /// 
        public static async System.Threading.Tasks.Task<EducationOutcome> SetAssignmentOutcomePointAsync(string classId, string assignmentId, string submissionsId, string outcomesId, float points)
        {
            // Null on failure, so callers can tell whether the points were stored.
            EducationOutcome educationOutcome = null;
            try
            {
                // The update body holds only the points value, so only that part of the outcome is
                // sent.
                EducationPointsOutcome educationOutcomePoint = new EducationPointsOutcome
                {
                    Points = new EducationAssignmentPointsGrade
                    {
                        Points = points,
                    }
                };
                // Updates an existing outcome in place rather than adding a new one, so outcomesId
                // must already exist on the submission, for example as returned by
                // GetAssignmentOutcomesAsync.
                educationOutcome = await GraphClient.Education.Classes[classId]
                    .Assignments[assignmentId]
                    .Submissions[submissionsId]
                    .Outcomes[outcomesId]
                    .Request()
                    .UpdateAsync(educationOutcomePoint);
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return educationOutcome;
        }

        /// <summary>
        /// 提出物に対するコメントの記載
        /// </summary>
        /// <param name="classId">クラスID</param>
        /// <param name="assignmentId">課題ID</param>
        /// <param name="submissionsId">提出物ID</param>
        /// <param name="outcomesId">成果物ID</param>
        /// <param name="comment"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<EducationOutcome> SetAssignmentOutcomeTextAsync(string classId, string assignmentId, string submissionsId, string outcomesId, string comment)
        {
            // Null on failure, so callers can tell whether the comment was stored.
            EducationOutcome educationOutcome = null;
            try
            {
                // The feedback body sends the comment as plain text inside an EducationFeedback.
                EducationFeedbackOutcome educationOutcomeFeedback = new EducationFeedbackOutcome
                {
                    Feedback = new EducationFeedback
                    {
                        Text = new EducationItemBody
                        {   
                            //コメント
                            Content = comment,
                            ContentType = BodyType.Text,
                        },
                    }
                };
                // Updates the existing outcome named by outcomesId with the feedback body.
                educationOutcome = await GraphClient.Education.Classes[classId]
                    .Assignments[assignmentId]
                    .Submissions[submissionsId]
                    .Outcomes[outcomesId]
                    .Request()
                    .UpdateAsync(educationOutcomeFeedback);
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return educationOutcome;
        }

        /// <summary>
        /// OneDrive帳票格納用のフォルダを空なら削除します
        /// </summary>
        /// <returns></returns>
        /// 
        public static async System.Threading.Tasks.Task DeleteTeacherFolderAsync()
        {
            // Everything, including the delete, is inside the try, so a service error on either
            // request is logged and the method completes normally.
            try
            {
                // Copies the ids stored by the last successful CreateAssignmentFolderAsync call.
                // The first holds a drive id and the second a folder item id, and both are null
                // until that method has succeeded.
                var sFolderID = folderID;
                var sItemID = itemID;

                // Lists the children of the stored folder so the method can see whether anything
                // was uploaded into it.
                var children = await GraphClient.Drives[sFolderID].Items[sItemID].Children
                    .Request()
                    .GetAsync();


                // Count is taken from the page returned, and the folder is deleted only when it is
                // zero, so a folder that holds any file is kept.
                if (children.Count == 0)
                {
                    // Deletes the folder item itself from the stored drive.
                    await GraphClient.Drives[sFolderID]
                        .Items[sItemID]
                        .Request()
                        .DeleteAsync();
                }
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
        }

        /// <summary>
        /// ドキュメントのドライブを取得します。
        /// </summary>
        /// <param name="classId"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<Microsoft.Graph.Drive> GetDocumentDriveAsync(string classId)
        {
            // Null when any step fails or when no drive has the expected name.
            Microsoft.Graph.Drive documentsDrive = null;
            try
            {
                // Resolves the class to the group behind it, because the drive is found through
                // the group's site.
                var classGroup = await graphClient.Education.Classes[classId]
                    .Group.Request().GetAsync();
                // The group's root SharePoint site holds the drives for the class.
                var site = await graphClient.Groups[classGroup.Id].Sites["root"].Request().GetAsync();
                // Lists the drives of that site, so the named library can be picked out below.
                var drives = await graphClient.Sites[site.Id].Drives.Request().GetAsync();
                // Picks the first drive whose Name equals "Documents" exactly, using a
                // case-sensitive comparison, and gives null when none matches.
                documentsDrive = drives.FirstOrDefault(d => d.Name == "Documents");
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return documentsDrive;
        }

        /// <summary>
        /// 教師用のフォルダを作成し、オブジェクトを返します。
        /// windowsリテラルでフォルダを判別。
        /// "デジらく採点2 帳票"
        /// </summary>
        /// <param name="documentsDrive"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<Microsoft.Graph.DriveItem> CreateTeacherFolderAsync(Microsoft.Graph.Drive documentsDrive)
        {
            // Null when listing or creating fails.
            Microsoft.Graph.DriveItem documentFolder = null;
            try
            {
                // Lists the root of the drive passed in, normally the one GetDocumentDriveAsync
                // returned, to look for an existing folder.
                var children = await GraphClient.Drives[documentsDrive.Id].Root.Children
                    .Request().GetAsync();
                // Looks for an existing folder with the fixed name, so repeated calls reuse one
                // folder instead of creating another.
                documentFolder = children.FirstOrDefault(c => c.Name == "デジらく採点2 帳票");
                if (documentFolder == null)
                {
                    // Creates the folder only when the lookup found nothing. The empty Folder
                    // facet marks the new item as a folder rather than a file.
                    documentFolder = await graphClient.Drives[documentsDrive.Id].Root.Children.Request().AddAsync(new DriveItem
                    {
                        Name = "デジらく採点2 帳票",
                        Folder = new Folder { },
                    });
                }
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return documentFolder;
        }

        /// <summary>
        /// 課題用のフォルダを作成し、オブジェクトを返します。
        /// </summary>
        /// <param name="documentsDrive"></param>
        /// <param name="documentFolder"></param>
        /// <param name="assignmentName"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<Microsoft.Graph.DriveItem> CreateAssignmentFolderAsync(Microsoft.Graph.Drive documentsDrive, Microsoft.Graph.DriveItem documentFolder, string assignmentName)
        {
            // Null when either request fails. In that case the stored folder ids keep their
            // earlier values.
            Microsoft.Graph.DriveItem folderData = null;
            try
            {
                // Adds a child folder under documentFolder. The rename conflict behavior makes
                // Graph pick a different name when assignmentName is already taken, so each call
                // creates a new folder instead of failing.
                var assignmentFolder = await GraphClient.Drives[documentsDrive.Id].Items[documentFolder.Id].Children
                    .Request().AddAsync(new DriveItem
                    {
                        Name = assignmentName,
                        Folder = new Folder { },
                        AdditionalData = new Dictionary<string, object>
                         {
                             { "@microsoft.graph.conflictBehavior", "rename" }
                         },
                    });
                // Reads the created folder again by Id and returns that copy to the caller.
                folderData = await graphClient.Drives[documentsDrive.Id].Items[assignmentFolder.Id]
                    .Request().GetAsync();
                // Stores the drive id and the new folder id for DeleteTeacherFolderAsync. This
                // runs only after both requests above have succeeded.
                folderID = documentsDrive.Id;
                itemID = assignmentFolder.Id;
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return folderData;
        }

        /// <summary>
        /// 課題用のフォルダを作成し、オブジェクトを返します。
        /// </summary>
        /// <param name="className"></param>
        /// <param name="assignmentName"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<Microsoft.Graph.DriveItem> CreateTeacherOneDriveFolderAsync(string className, string assignmentName)
        {
            // Null when either request fails. The class folder may already exist even when the
            // assignment folder step failed.
            Microsoft.Graph.DriveItem assignmentFolder = null;
            try
            {
                // The class folder is requested with conflict behavior replace, so an existing
                // item with the same name in the user's OneDrive root is replaced rather than
                // renamed.
                var classDriveItem = new DriveItem
                {
                    Name = className, 
                    Folder = new Folder { },
                    AdditionalData = new Dictionary<string, object>
                        {
                             { "@microsoft.graph.conflictBehavior", "replace" }
                        }
                };
                // Creates the class folder at the root of the signed-in user's own drive.
                var classFolder = await GraphClient.Me.Drive.Root.Children
                    .Request().AddAsync(classDriveItem);
                // The assignment folder uses replace as well, so calling again with the same names
                // replaces the earlier folder under the class folder.
                var assignmentDriveItem = new DriveItem
                {
                    Name = assignmentName,
                    Folder = new Folder { },
                    AdditionalData = new Dictionary<string, object>
                         {
                             { "@microsoft.graph.conflictBehavior", "replace" }
                         },
                };
                // Takes the drive id from the new class folder's parent reference and addresses
                // the class folder by the path className. This relies on replace having kept that
                // exact name.
                assignmentFolder = await GraphClient.Drives[classFolder.ParentReference.DriveId].Root
                    .ItemWithPath(className).Children.Request().AddAsync(assignmentDriveItem);
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return assignmentFolder;
        }

        /// <summary>
        /// 提出物用のフォルダを作成し、オブジェクトを返します。
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="assignmentId"></param>
        /// <param name="submissionsId"></param>
        /// <returns></returns>
        /// 
        public static async System.Threading.Tasks.Task<EducationSubmission> CreateStudentFolderAsync(string classId, string assignmentId, string submissionsId)
        {
            // Null when the action fails, so callers should not read a resources folder URL from
            // it.
            EducationSubmission educationSubmission = null;
            try
            {
                // Calls the service action that sets up the submission's resources folder and
                // returns the updated submission.
                educationSubmission = await GraphClient.Education.Classes[classId]
                .Assignments[assignmentId]
                .Submissions[submissionsId]
                .SetUpResourcesFolder()
                .Request()
                .PostAsync();
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return educationSubmission;
        }

        /// <summary>
        /// フォルダのアクセス権限一覧を取得します。
        /// </summary>
        /// <param name="driveId"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<List<Microsoft.Graph.Permission>> GetFolderAllPermission(string driveId, string itemId)
        {
            // Stays empty when the request fails, and DeleteNonOwnersFolderPermission then has
            // nothing to remove.
            List<Microsoft.Graph.Permission> permissionList = new List<Microsoft.Graph.Permission>();
            try
            {
                // Reads the permissions set directly on the given drive item.
                var permissions = await GraphClient.Drives[driveId].Items[itemId].Permissions
                    .Request().GetAsync();
                // Copies the page's permissions into a plain list for the caller.
                foreach (var permission in permissions.CurrentPage)
                {
                    permissionList.Add(permission);
                }
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return permissionList;
        }

        /// <summary>
        /// 指定したフォルダのOwners以外のアクセス権限を削除する
        /// </summary>
        /// <param name="driveId"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task DeleteNonOwnersFolderPermission(string driveId, string itemId)
        {
            // Declared outside the loop and reset on each pass, so an id from an earlier
            // permission is never deleted twice.
            string permissionId = null;
            try
            {
                // Reuses GetFolderAllPermission, which logs its own failures and returns an empty
                // list, so a failed read simply skips the loop.
                var permissionList = await GetFolderAllPermission(driveId, itemId);

                foreach (var permission in permissionList)
                {
                    permissionId = null;
                    // Only permissions granted to a SharePoint site group are considered.
                    // Permissions without GrantedToV2, or granted to users or apps, are left
                    // untouched.
                    if (permission.GrantedToV2 != null)
                    {
                        if (permission.GrantedToV2.SiteGroup != null)
                        {
                            // The check is an ordinal, case-sensitive substring test. Example:
                            // "Class Members" and "Class Visitors" are selected for deletion,
                            // while "Class Owners" is kept.
                            if (!permission.GrantedToV2.SiteGroup.DisplayName.Contains("Owners"))
                            {
                                permissionId = permission.Id;
                                // Writes the name of each group whose permission is about to be
                                // deleted to the console.
                                Console.WriteLine(permission.GrantedToV2.SiteGroup.DisplayName);
                            }
                            // Deletes only when an id was chosen for this permission in this pass.
                            if (!String.IsNullOrEmpty(permissionId))
                            {
                                // Each delete is awaited in turn. A service error stops the loop,
                                // and any later permissions stay in place after the error is
                                // logged.
                                await GraphClient.Drives[driveId].Items[itemId].Permissions[permissionId]
                                        .Request().DeleteAsync();
                            }
                        }
                    }
                }
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
        }

        /// <summary>
        /// ファイルをアップロードします。
        /// </summary>
        /// <param name="driveId"></param>
        /// <param name="itemId"></param>
        /// <param name="filename"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<Microsoft.Graph.DriveItem> UpLoadFileAsync(string driveId, string itemId, string filename, string filePath)
        {
            // Null when a service error occurs. Errors from opening or reading the local file are
            // not ServiceException, so they propagate to the caller.
            Microsoft.Graph.DriveItem uploadedFile = null;
            try
            {
                //指定したファイルパスからファイルを取得し、FileStreamに解放する
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // Files larger than 4 MiB (4,194,304 bytes) go through an upload session, and
                    // smaller ones use one PUT.
                    if (fs.Length > 4 * 1024 * 1024)
                    {
                        // Creates an upload session for the target path filename under the folder
                        // itemId.
                        var uploadSession = await GraphClient.Drives[driveId].Items[itemId].ItemWithPath(filename).CreateUploadSession()
                            .Request().PostAsync();
                        // The slice size is 320 KiB, or 327,680 bytes. Example: a 10 MiB file of
                        // 10,485,760 bytes is sent as 32 slices.
                        int maxSlice = 320 * 1024;
                        // The task reads slices from the open stream, which must stay open until
                        // the upload finishes. The using block above guarantees that.
                        LargeFileUploadTask<DriveItem> largeFileUpload = new LargeFileUploadTask<DriveItem>(uploadSession, fs, maxSlice);

                        // The progress callback does nothing. It only satisfies the UploadAsync
                        // signature.
                        IProgress<long> progress = new Progress<long>(x => { });
                        // Each slice may be tried up to three times before the upload gives up.
                        UploadResult<DriveItem> uploadResult = await largeFileUpload.UploadAsync(progress, maxTries: 3);
                        // ItemResponse is the drive item that the completed session returns.
                        uploadedFile = uploadResult.ItemResponse;
                    }
                    else
                    {
                        // Small files are written in one PUT to the content of filename under
                        // itemId, and the created item is returned.
                        uploadedFile = await GraphClient.Drives[driveId].Items[itemId].ItemWithPath(filename).Content
                                 .Request().PutAsync<DriveItem>(fs);
                    }
                }
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return uploadedFile;
        }

        /// <summary>
        /// 提出物に、HyperLinkを貼り付けます。
        /// 点数管理の画面で、ファイル名をクリックすると、指定したURLを開く。
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="assignmentId"></param>
        /// <param name="submissionsId"></param>
        /// <param name="linkUrl"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        /// 
        public static async System.Threading.Tasks.Task<EducationOutcome> SetSubmissionHyperLinkAsync(string classId, string assignmentId, string submissionsId, string linkUrl, string fileName)
        {
            // Null on failure, so callers can tell whether the link was attached.
            EducationOutcome educationOutcome = null;
            try
            {
                // The outcome carries a link resource. DisplayName is the text shown and Link is
                // the URL it opens.
                var educationOutcomeLink = new EducationFeedbackResourceOutcome
                {
                    FeedbackResource = new EducationLinkResource() { Link = linkUrl, DisplayName = fileName },
                };
                // Uses AddAsync, which creates a new outcome, so each call adds another link to
                // the submission instead of replacing an earlier one.
                educationOutcome = await GraphClient.Education.Classes[classId]
                    .Assignments[assignmentId]
                    .Submissions[submissionsId]
                    .Outcomes
                    .Request()
                    .AddAsync(educationOutcomeLink);
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return educationOutcome;
        }


        /// <summary>
        /// 提出物を返却します(Githubで言うマージ完了のような感じ)
        /// ただし、返却した提出物は学生側からは更新できなくなるので、学生側の提出物を更新したい場合は、そのステータスをsubmittedのままにしておく。
        /// 
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="assignmentId"></param>
        /// <param name="submissionsId"></param>
        /// <returns></returns>
        /// 
        public static async System.Threading.Tasks.Task<EducationSubmission> SetSubmissionRetuenAsync(string classId, string assignmentId, string submissionsId)
        {
            // Null when the return action fails, so the submission keeps its earlier status.
            EducationSubmission educationSubmission = null;

            try
            {
                // Calls the return action on the submission and receives its updated state.
                educationSubmission = await GraphClient.Education.Classes[classId]
                    .Assignments[assignmentId]
                    .Submissions[submissionsId]
                    .Return()
                    .Request()
                    .PostAsync();
            }
            catch (ServiceException e)
            {
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
            return educationSubmission;
        }

        /// <summary>
        /// ドキュメントのdriveId,itemIdを取得します
        /// </summary>
        /// <param name="resourcesFolderUrl"></param>
        /// <param name="driveId"></param>
        /// <param name="itemId"></param>
        public static void GetDriveItemIdFromURL(string resourcesFolderUrl, out string driveId, out string itemId)
        {
            // Both outputs start as null, so a failure before either is parsed leaves both null. A
            // failure on the item part can leave driveId filled while itemId is empty or null.
            driveId = null;
            itemId = null;
            try
            {
                // Finds the first occurrence of "drives". A null URL throws NullReferenceException
                // here, which the catch below logs.
                var drivesIndex = resourcesFolderUrl.IndexOf("drives");
                if (drivesIndex < 0)
                {
                    throw new Exception("URL:" + resourcesFolderUrl + "に、drivesが見つかりません。");
                }
                // Finds the first occurrence of "items" anywhere in the URL, which may fall before
                // "drives".
                var itemsIndex = resourcesFolderUrl.IndexOf("items");
                if (itemsIndex < 0)
                {
                    throw new Exception("URL:" + resourcesFolderUrl + "に、itemsが見つかりません。");
                }

                // Skips the word and the slash after it. Example: for "/drives/b1/items/i9",
                // drivesIndex is 1, so st is 1 + 6 + 1 = 8.
                var st = drivesIndex + "drives".Length + 1;
                // Excludes the slash before "items". In the same example, itemsIndex is 11, so
                // length is 11 - 8 - 1 = 2, and driveId becomes "b1".
                var length = itemsIndex - st - 1;
                // A negative length means "items" appears too close after "drives", or before it,
                // to leave room for an id.
                if (length < 0)
                {
                    throw new Exception("URL:" + resourcesFolderUrl + "から、drivesIDが取得できません。");
                }
                driveId = resourcesFolderUrl.Substring(st, length);
                if (String.IsNullOrEmpty(driveId))
                {
                    throw new Exception("URL:" + resourcesFolderUrl + "から、drivesIDが取得できません。");
                }
                // Skips "items" and the following slash. In the example, itemSt is 11 + 5 + 1 =
                // 17, so itemId is "i9", which is everything to the end of the URL.
                var itemSt = itemsIndex + "items".Length + 1;
                // If the URL ends right after "items" with no slash, itemSt is past the end, and
                // Substring throws ArgumentOutOfRangeException, which is logged below.
                itemId = resourcesFolderUrl.Substring(itemSt);
                if (String.IsNullOrEmpty(itemId))
                {
                    throw new Exception("URL:" + resourcesFolderUrl + "から、itemsIDが取得できません。");
                }
            }
            catch (Exception e)
            {
                // This catch takes every exception, including the ones thrown above, so nothing
                // escapes. Callers must check both outputs for null or empty instead.
                String directoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (directoryPath is null || !Directory.Exists(directoryPath))
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                directoryPath = Path.Combine(directoryPath, "Log");
                OutputException.OutputExceptionFile(e, directoryPath, true);
            }
        }
    }
}
