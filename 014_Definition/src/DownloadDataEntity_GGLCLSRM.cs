using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonXDAO;
using Core;

namespace Definition
{
    /// <summary>
    /// クラスルームから取り込んだ提出物の情報。Holds the DownLoadFile rows of a test (one per
    /// downloaded submission image) and the students of its classroom roster, and keeps the rows in
    /// step with the images the test still has.
    /// </summary>
    public class DownloadDataEntity_GGLCLSRM
    {
        private readonly string connectionString;
        private readonly BaseDAO.DBType dbType;

        public long ParentDataUnitID { get; private set; }

        /// <summary>DownLoadFile rows of the test.</summary>
        public DataTable DownloadDataTable { get; private set; }

        /// <summary>Students of the classroom roster (氏名, メールアドレス, StudentId, CLASSID).</summary>
        public DataTable studentDt { get; set; }

        /// <summary>The roster built from studentDt; set by that roster itself.</summary>
        public NamelistEntity_GoogleClassroom NamelistEntity_GoogleClassroom { get; set; }

        /// <summary>Whether the test uses the classroom roster (data unit option IsUsedNameList_GoogleClassroom).</summary>
        public bool dataunitOptionValue_isUsedNamelist_GoogleClassroom { get; private set; }

        public DownloadDataEntity_GGLCLSRM(string connectionString, BaseDAO.DBType dbType, long parentDataUnitID)
        {
            this.connectionString = connectionString;
            this.dbType = dbType;
            this.ParentDataUnitID = parentDataUnitID;

            var dataunitEntity = new DataunitEntity(connectionString, dbType);
            bool isUsed;
            this.dataunitOptionValue_isUsedNamelist_GoogleClassroom =
                bool.TryParse(dataunitEntity.GetOptionValue(parentDataUnitID, ConfigKey.IsUsedNameList_GoogleClassroom), out isUsed) && isUsed;

            using (var dao = new DownloadDAO(connectionString, dbType))
            {
                if (!dao.ExisitTable("DownLoadFile"))
                {
                    dao.CreateTableDownloadFile();
                }
                this.DownloadDataTable = dao.GetSelectTableDownloadFile(parentDataUnitID);
            }
        }

        public static DownloadDataEntity_GGLCLSRM CreateDownloadDataEntity(string connectionString, BaseDAO.DBType dbType, long parentDataUnitID)
        {
            return new DownloadDataEntity_GGLCLSRM(connectionString, dbType, parentDataUnitID);
        }

        /// <summary>
        /// After the test's scanned data is saved: drops the DownLoadFile rows whose image the test
        /// no longer has. A test that does not use the classroom roster is left as it is.
        /// </summary>
        public void UpdateDownloadFileValue(ScannedDataEntityUseDataUnit scannedDataEntity, long parentDataUnitID)
        {
            if (!dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                return;
            }
            var imageFileOrderNumbers = new HashSet<long>(scannedDataEntity.GetImageFileRows().Select(row => Convert.ToInt64(row["imageFileOrderNumber"])));
            using (var dao = new DownloadDAO(connectionString, dbType))
            {
                foreach (DataRow row in this.DownloadDataTable.Rows.Cast<DataRow>().ToList())
                {
                    long imageFileOrderNumber = Convert.ToInt64(row["ImageFileOrderNumber"]);
                    if (!imageFileOrderNumbers.Contains(imageFileOrderNumber))
                    {
                        dao.DeleteDownLoadFile(imageFileOrderNumber);
                        this.DownloadDataTable.Rows.Remove(row);
                    }
                }
            }
        }
    }
}
