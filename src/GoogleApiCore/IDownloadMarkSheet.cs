/*
 * Declares the abstract contract for downloading mark sheets for a test into a save directory.
 */
using Definition;
using Google.Apis.Classroom.v1;
using Google.Apis.Drive.v3;

namespace GoogleApiCore
{
    public abstract class IDownloadMarkSheet
    {
        public abstract void downloadmarksheet_async(string savedirectory, long testID, object[] targetinfo, DownloadDataEntity entity);

    }
}
