// Stands in for the Microsoft Graph client library in its v4 form (package Microsoft.Graph 4.x with
// Microsoft.Graph.Core 2.x: GraphServiceClient's request builders, .Request().GetAsync() and the
// like, DelegateAuthenticationProvider, ServiceException, LargeFileUploadTask). The registry here
// serves Microsoft.Graph 4.54.0 only beside Microsoft.Graph.Core 3.x, which lacks the v4 request
// types (IBaseRequest, IBaseRequestBuilder, ICollectionPage, ...), so the v4 API does not compile
// against it. The Graph service and its sign-in are not rebuilt: every request first runs the
// client's authentication provider on its request message (as the real client does), then fails
// the way a refused sign-in fails (ServiceException, 401 Unauthorized, code
// "InvalidAuthenticationToken"), so the callers' own error paths run. Nothing is sent anywhere.
// Only the members GraphAPI calls (and the names, mail addresses, submission students and
// resources folders that GoogleApiCore.ReportUploader and MarkKun3's Teams upload window read) are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    #region sign-in

    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public delegate Task AuthenticateRequestAsyncDelegate(HttpRequestMessage request);

    /// <summary>Runs the given delegate on every request message, e.g. to set its bearer token.</summary>
    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        public AuthenticateRequestAsyncDelegate AuthenticateRequestAsyncDelegate { get; set; }

        public DelegateAuthenticationProvider(AuthenticateRequestAsyncDelegate authenticateRequestAsyncDelegate)
        {
            AuthenticateRequestAsyncDelegate = authenticateRequestAsyncDelegate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return AuthenticateRequestAsyncDelegate == null ? Task.FromResult(0) : AuthenticateRequestAsyncDelegate(request);
        }
    }

    public class Error
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public class ServiceException : Exception
    {
        public ServiceException(Error error, HttpStatusCode statusCode)
            : base("Code: " + error?.Code + Environment.NewLine + "Message: " + error?.Message)
        {
            Error = error;
            StatusCode = statusCode;
        }

        public Error Error { get; }
        public HttpStatusCode StatusCode { get; }

        /// <summary>The failure every request of this stand-in ends in: the service refuses the sign-in.</summary>
        internal static ServiceException Refused(string requestUrl)
        {
            return new ServiceException(new Error
            {
                Code = "InvalidAuthenticationToken",
                Message = "Sign-in refused: this build reaches no Microsoft Graph service (" + requestUrl + ").",
            }, HttpStatusCode.Unauthorized);
        }
    }

    #endregion

    #region client and requests

    public class GraphServiceClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            AuthenticationProvider = authenticationProvider;
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        /// <summary>
        /// Request URLs in this stub are relative paths such as "me" or "users/{id}" with no
        /// service base address, unlike the real client, whose builders start from the absolute
        /// Graph base URL. An authentication delegate that reads an absolute part of
        /// request.RequestUri, such as Host, gets an InvalidOperationException here.
        /// </summary>
        public UserRequestBuilder Me => new UserRequestBuilder("me", this);
        public CollectionRequestBuilder<User, UserRequestBuilder> Users => new CollectionRequestBuilder<User, UserRequestBuilder>("users", this);
        public EducationRootRequestBuilder Education => new EducationRootRequestBuilder("education", this);
        public CollectionRequestBuilder<Group, GroupRequestBuilder> Groups => new CollectionRequestBuilder<Group, GroupRequestBuilder>("groups", this);
        public CollectionRequestBuilder<Drive, DriveRequestBuilder> Drives => new CollectionRequestBuilder<Drive, DriveRequestBuilder>("drives", this);
        public CollectionRequestBuilder<Site, SiteRequestBuilder> Sites => new CollectionRequestBuilder<Site, SiteRequestBuilder>("sites", this);
    }

    public abstract class BaseRequestBuilder
    {
        protected BaseRequestBuilder(string requestUrl, GraphServiceClient client)
        {
            RequestUrl = requestUrl;
            Client = client;
        }

        /// <summary>The request's path relative to the service root, e.g. "education/classes/{id}".</summary>
        public string RequestUrl { get; }
        public GraphServiceClient Client { get; }

        protected string AppendSegmentToRequestUrl(string segment)
        {
            return RequestUrl + "/" + segment;
        }
    }

    public abstract class BaseRequest
    {
        protected BaseRequest(string requestUrl, GraphServiceClient client)
        {
            RequestUrl = requestUrl;
            Client = client;
        }

        public string RequestUrl { get; }
        public GraphServiceClient Client { get; }

        /// <summary>Authenticates the request message, then fails as a refused sign-in.</summary>
        protected async Task<T> SendAsync<T>(HttpMethod method)
        {
            using (var message = new HttpRequestMessage(method, new Uri(RequestUrl, UriKind.Relative)))
            {
                if (Client?.AuthenticationProvider != null)
                {
                    await Client.AuthenticationProvider.AuthenticateRequestAsync(message);
                }
            }
            throw ServiceException.Refused(RequestUrl);
        }
    }

    public class EntityRequestBuilder<T> : BaseRequestBuilder
    {
        public EntityRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public EntityRequest<T> Request() => new EntityRequest<T>(RequestUrl, Client);
    }

    public class EntityRequest<T> : BaseRequest
    {
        public EntityRequest(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public Task<T> GetAsync() => SendAsync<T>(HttpMethod.Get);
        /// <summary>
        /// The entity is ignored and never serialized, unlike the real UpdateAsync, which sends it
        /// as the PATCH body.
        /// </summary>
        public Task<T> UpdateAsync(T entity) => SendAsync<T>(new HttpMethod("PATCH"));
        public Task DeleteAsync() => SendAsync<object>(HttpMethod.Delete);
    }

    /// <summary>A bound action (publish, return, ...) that is posted and answers with an object.</summary>
    public class ActionRequestBuilder<T> : BaseRequestBuilder
    {
        public ActionRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public ActionRequest<T> Request() => new ActionRequest<T>(RequestUrl, Client);
    }

    public class ActionRequest<T> : BaseRequest
    {
        public ActionRequest(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public Task<T> PostAsync() => SendAsync<T>(HttpMethod.Post);
    }

    public class CollectionRequestBuilder<T> : BaseRequestBuilder
    {
        public CollectionRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public CollectionRequest<T> Request() => new CollectionRequest<T>(RequestUrl, Client);
    }

    /// <summary>A collection whose members are addressed by id, each through its own builder.</summary>
    public class CollectionRequestBuilder<T, TItemBuilder> : CollectionRequestBuilder<T> where TItemBuilder : BaseRequestBuilder
    {
        public CollectionRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public TItemBuilder this[string id] =>
            (TItemBuilder)Activator.CreateInstance(typeof(TItemBuilder), AppendSegmentToRequestUrl(id), Client);
    }

    public class CollectionRequest<T> : BaseRequest
    {
        public CollectionRequest(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public Task<CollectionPage<T>> GetAsync() => SendAsync<CollectionPage<T>>(HttpMethod.Get);
        /// <summary>
        /// The entity is ignored, unlike the real AddAsync, which posts it as the body of the new
        /// member.
        /// </summary>
        public Task<T> AddAsync(T entity) => SendAsync<T>(HttpMethod.Post);
    }

    /// <summary>One page of a collection; NextPageRequest is null on the last page.</summary>
    public class CollectionPage<T> : List<T>
    {
        public IList<T> CurrentPage => this;
        public CollectionRequest<T> NextPageRequest { get; set; }
    }

    /// <summary>A file's or photo's raw content.</summary>
    public class StreamRequestBuilder : BaseRequestBuilder
    {
        public StreamRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public StreamRequest Request() => new StreamRequest(RequestUrl, Client);
    }

    public class StreamRequest : BaseRequest
    {
        public StreamRequest(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public Task<Stream> GetAsync() => SendAsync<Stream>(HttpMethod.Get);
        /// <summary>
        /// The content stream is neither read nor sent, unlike the real PutAsync, which uploads it
        /// as the request body.
        /// </summary>
        public Task<T> PutAsync<T>(Stream content) => SendAsync<T>(HttpMethod.Put);
    }

    public class UserRequestBuilder : EntityRequestBuilder<User>
    {
        public UserRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public ProfilePhotoRequestBuilder Photo => new ProfilePhotoRequestBuilder(AppendSegmentToRequestUrl("photo"), Client);
        public DriveRequestBuilder Drive => new DriveRequestBuilder(AppendSegmentToRequestUrl("drive"), Client);
    }

    public class ProfilePhotoRequestBuilder : BaseRequestBuilder
    {
        public ProfilePhotoRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public StreamRequestBuilder Content => new StreamRequestBuilder(AppendSegmentToRequestUrl("$value"), Client);
    }

    public class EducationRootRequestBuilder : BaseRequestBuilder
    {
        public EducationRootRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public EducationUserRequestBuilder Me => new EducationUserRequestBuilder(AppendSegmentToRequestUrl("me"), Client);
        public CollectionRequestBuilder<EducationClass, EducationClassRequestBuilder> Classes =>
            new CollectionRequestBuilder<EducationClass, EducationClassRequestBuilder>(AppendSegmentToRequestUrl("classes"), Client);
    }

    public class EducationUserRequestBuilder : BaseRequestBuilder
    {
        public EducationUserRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public CollectionRequestBuilder<EducationClass> Classes => new CollectionRequestBuilder<EducationClass>(AppendSegmentToRequestUrl("classes"), Client);
    }

    public class EducationClassRequestBuilder : EntityRequestBuilder<EducationClass>
    {
        public EducationClassRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public CollectionRequestBuilder<EducationAssignment, EducationAssignmentRequestBuilder> Assignments =>
            new CollectionRequestBuilder<EducationAssignment, EducationAssignmentRequestBuilder>(AppendSegmentToRequestUrl("assignments"), Client);
        public EntityRequestBuilder<Group> Group => new EntityRequestBuilder<Group>(AppendSegmentToRequestUrl("group"), Client);
    }

    public class EducationAssignmentRequestBuilder : EntityRequestBuilder<EducationAssignment>
    {
        public EducationAssignmentRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public ActionRequestBuilder<EducationAssignment> Publish() => new ActionRequestBuilder<EducationAssignment>(AppendSegmentToRequestUrl("publish"), Client);
        public CollectionRequestBuilder<EducationSubmission, EducationSubmissionRequestBuilder> Submissions =>
            new CollectionRequestBuilder<EducationSubmission, EducationSubmissionRequestBuilder>(AppendSegmentToRequestUrl("submissions"), Client);
    }

    public class EducationSubmissionRequestBuilder : EntityRequestBuilder<EducationSubmission>
    {
        public EducationSubmissionRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public ActionRequestBuilder<EducationSubmission> SetUpResourcesFolder() => new ActionRequestBuilder<EducationSubmission>(AppendSegmentToRequestUrl("setUpResourcesFolder"), Client);
        public ActionRequestBuilder<EducationSubmission> Return() => new ActionRequestBuilder<EducationSubmission>(AppendSegmentToRequestUrl("return"), Client);
        public CollectionRequestBuilder<EducationOutcome, EntityRequestBuilder<EducationOutcome>> Outcomes =>
            new CollectionRequestBuilder<EducationOutcome, EntityRequestBuilder<EducationOutcome>>(AppendSegmentToRequestUrl("outcomes"), Client);
    }

    public class GroupRequestBuilder : EntityRequestBuilder<Group>
    {
        public GroupRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public CollectionRequestBuilder<DirectoryObject> Members => new CollectionRequestBuilder<DirectoryObject>(AppendSegmentToRequestUrl("members"), Client);
        public CollectionRequestBuilder<DirectoryObject> Owners => new CollectionRequestBuilder<DirectoryObject>(AppendSegmentToRequestUrl("owners"), Client);
        public CollectionRequestBuilder<Site, SiteRequestBuilder> Sites => new CollectionRequestBuilder<Site, SiteRequestBuilder>(AppendSegmentToRequestUrl("sites"), Client);
    }

    public class SiteRequestBuilder : EntityRequestBuilder<Site>
    {
        public SiteRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public CollectionRequestBuilder<Drive> Drives => new CollectionRequestBuilder<Drive>(AppendSegmentToRequestUrl("drives"), Client);
    }

    public class DriveRequestBuilder : EntityRequestBuilder<Drive>
    {
        public DriveRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public CollectionRequestBuilder<DriveItem, DriveItemRequestBuilder> Items =>
            new CollectionRequestBuilder<DriveItem, DriveItemRequestBuilder>(AppendSegmentToRequestUrl("items"), Client);
        public DriveItemRequestBuilder Root => new DriveItemRequestBuilder(AppendSegmentToRequestUrl("root"), Client);
    }

    public class DriveItemRequestBuilder : EntityRequestBuilder<DriveItem>
    {
        public DriveItemRequestBuilder(string requestUrl, GraphServiceClient client) : base(requestUrl, client) { }

        public CollectionRequestBuilder<DriveItem> Children => new CollectionRequestBuilder<DriveItem>(AppendSegmentToRequestUrl("children"), Client);
        public CollectionRequestBuilder<Permission, EntityRequestBuilder<Permission>> Permissions =>
            new CollectionRequestBuilder<Permission, EntityRequestBuilder<Permission>>(AppendSegmentToRequestUrl("permissions"), Client);
        public StreamRequestBuilder Content => new StreamRequestBuilder(AppendSegmentToRequestUrl("content"), Client);

        /// <summary>The item at a path below this one ("root:/a/b:").</summary>
        public DriveItemRequestBuilder ItemWithPath(string path) => new DriveItemRequestBuilder(RequestUrl + ":/" + path + ":", Client);
        public ActionRequestBuilder<UploadSession> CreateUploadSession() => new ActionRequestBuilder<UploadSession>(AppendSegmentToRequestUrl("createUploadSession"), Client);
    }

    /// <summary>Sends a large file in slices to an upload session's URL.</summary>
    public class LargeFileUploadTask<T>
    {
        private readonly UploadSession uploadSession;

        public LargeFileUploadTask(UploadSession uploadSession, Stream uploadStream, int maxSliceSize)
        {
            // The stream and maxSliceSize are ignored, unlike the real task, which reads the
            // stream in slices of at most maxSliceSize bytes.
            this.uploadSession = uploadSession;
        }

        /// <summary>The first slice is refused as every request of this stand-in is.</summary>
        public Task<UploadResult<T>> UploadAsync(IProgress<long> progress = null, int maxTries = 3)
        {
            // This throws at the call itself rather than returning a faulted task, unlike the real
            // async UploadAsync, whose failures surface when the task is awaited. maxTries and
            // progress are also ignored.
            throw ServiceException.Refused(uploadSession?.UploadUrl);
        }
    }

    public class UploadResult<T>
    {
        public T ItemResponse { get; set; }
    }

    #endregion

    #region resources

    public class Entity
    {
        public string Id { get; set; }
        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class DirectoryObject : Entity { }

    public class User : DirectoryObject
    {
        public string DisplayName { get; set; }
        public string Mail { get; set; }
        public string UserPrincipalName { get; set; }
    }

    public class Group : DirectoryObject { }

    public class Site : Entity { }

    public class Drive : Entity
    {
        public string Name { get; set; }
    }

    public class DriveItem : Entity
    {
        public string Name { get; set; }
        public Folder Folder { get; set; }
        public ItemReference ParentReference { get; set; }
    }

    public class Folder { }

    public class ItemReference
    {
        public string DriveId { get; set; }
    }

    public class UploadSession
    {
        public string UploadUrl { get; set; }
    }

    public class Permission : Entity
    {
        public SharePointIdentitySet GrantedToV2 { get; set; }
    }

    public class SharePointIdentitySet
    {
        public SharePointIdentity SiteGroup { get; set; }
    }

    public class SharePointIdentity
    {
        public string DisplayName { get; set; }
    }

    public class EducationClass : Entity
    {
        public string DisplayName { get; set; }
    }

    public enum BodyType { Text }

    public class EducationItemBody
    {
        public string Content { get; set; }
        public BodyType? ContentType { get; set; }
    }

    public enum EducationAssignmentStatus { Draft }

    public class EducationAssignmentGradeType { }

    public class EducationAssignmentPointsGradeType : EducationAssignmentGradeType
    {
        public float? MaxPoints { get; set; }
    }

    public class EducationAssignmentRecipient { }

    /// <summary>Assigns to every student of the class.</summary>
    public class EducationAssignmentClassRecipient : EducationAssignmentRecipient { }

    public class EducationAssignment : Entity
    {
        public string DisplayName { get; set; }
        public DateTimeOffset? DueDateTime { get; set; }
        public EducationItemBody Instructions { get; set; }
        public EducationAssignmentGradeType Grading { get; set; }
        public EducationAssignmentRecipient AssignTo { get; set; }
        public EducationAssignmentStatus? Status { get; set; }
        public bool? AllowStudentsToAddResourcesToSubmission { get; set; }
    }

    public class EducationSubmission : Entity
    {
        /// <summary>The student the submission belongs to (an EducationSubmissionIndividualRecipient).</summary>
        public EducationSubmissionRecipient Recipient { get; set; }
        /// <summary>URL of the submission's resources folder (".../drives/{driveId}/items/{itemId}").</summary>
        public string ResourcesFolderUrl { get; set; }
    }

    public class EducationSubmissionRecipient { }

    public class EducationSubmissionIndividualRecipient : EducationSubmissionRecipient
    {
        public string UserId { get; set; }
    }

    public class EducationOutcome : Entity { }

    public class EducationAssignmentPointsGrade
    {
        public float? Points { get; set; }
    }

    public class EducationPointsOutcome : EducationOutcome
    {
        public EducationAssignmentPointsGrade Points { get; set; }
    }

    public class EducationFeedback
    {
        public EducationItemBody Text { get; set; }
    }

    public class EducationFeedbackOutcome : EducationOutcome
    {
        public EducationFeedback Feedback { get; set; }
    }

    public class EducationResource
    {
        public string DisplayName { get; set; }
    }

    public class EducationLinkResource : EducationResource
    {
        public string Link { get; set; }
    }

    public class EducationFeedbackResourceOutcome : EducationOutcome
    {
        public EducationResource FeedbackResource { get; set; }
    }

    #endregion
}
