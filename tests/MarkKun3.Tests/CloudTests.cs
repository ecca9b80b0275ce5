using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core;
using GraphAPI;
using Microsoft.Graph;
using Xunit;

namespace MarkKun3.Tests
{
    public class CloudTests
    {
        // GraphHelper logs every caught error under <RootSaveDirectoryPath or Desktop>/Log.
        private static string LogDirectory()
        {
            string dir = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
            if (dir is null || !System.IO.Directory.Exists(dir))
            {
                dir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            return Path.Combine(dir, "Log");
        }

        private static string[] LogFiles(string dir) =>
            System.IO.Directory.Exists(dir) ? System.IO.Directory.GetFiles(dir, "ErrorLog_*.txt") : new string[0];

        // A report goes to Teams into the drive and item named in the submission's resources folder URL.
        [Fact]
        public void GetDriveItemIdFromURL_SplitsDriveAndItem_BadUrlsLeaveNull()
        {
            string logDir = LogDirectory();
            var before = LogFiles(logDir);
            try
            {
                GraphHelper.GetDriveItemIdFromURL("https://host/v1.0/drives/b!Dr1ve/items/01ITEM", out string driveId, out string itemId);
                Assert.Equal("b!Dr1ve", driveId);
                Assert.Equal("01ITEM", itemId);

                // No "items", "items" right after "drives/", and nothing after "items/": logged, not thrown.
                foreach (var url in new[] { "https://host/v1.0/drives/b!Dr1ve", "https://host/drives/items/01ITEM" })
                {
                    GraphHelper.GetDriveItemIdFromURL(url, out driveId, out itemId);
                    Assert.Null(driveId);
                    Assert.Null(itemId);
                }
                GraphHelper.GetDriveItemIdFromURL("https://host/drives/b!Dr1ve/items/", out driveId, out itemId);
                Assert.Equal("b!Dr1ve", driveId);
                Assert.Equal("", itemId);
                Assert.NotEmpty(LogFiles(logDir).Except(before));
            }
            finally
            {
                foreach (var f in LogFiles(logDir).Except(before)) File.Delete(f);
            }
        }

        // A refused Classroom sign-in comes back as the Classroom windows take it: not completed,
        // with the refusal kept for their error message. Not thrown: thrown, the class-setting
        // window's account re-ask would ask again without end, and the other windows' would end
        // the program.
        [Fact]
        public async Task ClassroomSignIn_Refused_EndsNotCompletedWithTheRefusal()
        {
            var downloader = new GoogleApiCore.MarkSheetDownloader_GGLCLSRM();
            await downloader.DoAsync("Digiraku2", downloader, System.Threading.CancellationToken.None);
            Assert.False(downloader.IsCompleted);
            Assert.IsType<UnauthorizedAccessException>(downloader.Exception_StudentTask);
        }

        // With no Graph service the sign-in is refused: the lists come back empty (outcomes null),
        // a missing photo is told apart from a refusal, uploads give null, and each error is logged.
        [Fact]
        public async Task RefusedSignIn_RunsTheErrorPaths()
        {
            string logDir = LogDirectory();
            var before = LogFiles(logDir);
            string file = Path.GetTempFileName();
            try
            {
                GraphHelper.Initialize(null, "expired-token");

                Assert.Empty(await GraphHelper.GetEducationClassesAsync());
                Assert.Empty(await GraphHelper.GetClassMembersAsync("class1"));
                Assert.Null(await GraphHelper.GetAssignmentOutcomesAsync("class1", "assignment1", "submission1"));
                await Assert.ThrowsAsync<ServiceException>(() => GraphHelper.GetUserPhotoAsync("user1"));

                File.WriteAllText(file, "report");
                Assert.Null(await GraphHelper.UpLoadFileAsync("drive1", "item1", "report.pdf", file));
                File.Delete(file); // the upload closed the file

                var logged = LogFiles(logDir).Except(before).Select(File.ReadAllText).ToList();
                Assert.Contains(logged, text => text.Contains(nameof(ServiceException)));
            }
            finally
            {
                File.Delete(file);
                foreach (var f in LogFiles(logDir).Except(before)) File.Delete(f);
            }
        }
    }
}
