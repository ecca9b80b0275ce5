/*
 * Carries one download record's ID, data unit ID, file name and image order number as public
 * fields.
 */
using static Definition.Enums;

namespace Definition
{
    public class DownloadDataEntity
    {
        public long DownloadDataEntityID;
        public long DataUnitID;
        public string DownloadFileName;
        public long ImageFileOrderNumber;


        /// <summary>
        /// Builds and returns a new entity from the arguments and leaves the instance it is called
        /// on unchanged, so even an empty instance can serve as the factory.
        /// </summary>
        public DownloadDataEntity CreateReportUploadEntity(long DownloadDataEntityID, long DataUnitID, string DownloadFileName, long ImageFileOrderNumber) {
            DownloadDataEntity downloadDataEntity = new DownloadDataEntity();
            downloadDataEntity.DownloadDataEntityID = DownloadDataEntityID;
            downloadDataEntity.DataUnitID = DataUnitID;
            downloadDataEntity.DownloadFileName = DownloadFileName;
            downloadDataEntity.ImageFileOrderNumber = ImageFileOrderNumber;
            return downloadDataEntity;
        }
    }
}
