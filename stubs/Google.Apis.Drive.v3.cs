// Stands in for the package Google.Apis.Drive.v3 (the Google Drive API client), which no registry
// here serves. The Drive service and its sign-in are not rebuilt. Only the members the project
// calls are here: the OAuth scope name that the sign-in asks for (Definition.ReportUploadDefs).
namespace Google.Apis.Drive.v3
{
    public class DriveService
    {
        /// <summary>OAuth 2.0 scopes a sign-in for Drive can ask for.</summary>
        public class Scope
        {
            /// <summary>See, edit, create, and delete all of your Google Drive files.</summary>
            public static string Drive = "https://www.googleapis.com/auth/drive";
        }
    }
}
