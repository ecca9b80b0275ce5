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
    public partial class DownloadDataEntity_GGLCLSRM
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
        public bool dataunitOptionValue_isUsedNamelist_GoogleClassroom { get; set; }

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

        #region 提出物の取り込み（読取）

        /// <summary>Folder the submissions of one download are written to (set before the download starts).</summary>
        public string saveFileDirectory { get; set; }

        /// <summary>Set by the downloader once every submission of the download has been written to saveFileDirectory.</summary>
        public bool isCompleted_DownloadSheet { get; set; }

        /// <summary>Names of the downloaded files the reader has taken from saveFileDirectory.</summary>
        public List<string> isCompleteFileNameList { get; private set; } = new List<string>();

        /// <summary>
        /// Whether every image the download wrote has been taken in: no file is left in
        /// saveFileDirectory that is not in isCompleteFileNameList.
        /// </summary>
        public bool isExistDownloadImage()
        {
            return getNotTakenFilePaths().Count == 0;
        }

        /// <summary>
        /// Path of the next downloaded file not yet taken (by file name order), or "" when none is
        /// there (yet).
        /// </summary>
        public string getDownloadFilePath_FromGetFiles()
        {
            List<string> filePaths = getNotTakenFilePaths();
            return filePaths.Count > 0 ? filePaths[0] : "";
        }

        private List<string> getNotTakenFilePaths()
        {
            if (string.IsNullOrEmpty(saveFileDirectory) || !System.IO.Directory.Exists(saveFileDirectory))
            {
                return new List<string>();
            }
            return System.IO.Directory.GetFiles(saveFileDirectory)
                .Where(path => !isCompleteFileNameList.Contains(System.IO.Path.GetFileName(path)))
                .OrderBy(path => System.IO.Path.GetFileName(path), StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// Records which scanned image a downloaded file became (-1: not matched to a sheet page).
        /// A file with no DownLoadFile row yet gets one.
        /// </summary>
        public void setImageFielOrderNumber(int imageFileOrderNumber, string downloadFileName)
        {
            DataRow[] rows = this.DownloadDataTable.Rows.Cast<DataRow>()
                .Where(row => row.RowState != DataRowState.Deleted && row["DOWNLOADFILENAME"].ToString() == downloadFileName).ToArray();
            if (rows.Length == 0)
            {
                DataRow newRow = this.DownloadDataTable.NewRow();
                newRow["DATAUNITID"] = this.ParentDataUnitID;
                newRow["DOWNLOADFILENAME"] = downloadFileName;
                this.DownloadDataTable.Rows.Add(newRow);
                rows = new[] { newRow };
            }
            foreach (DataRow row in rows)
            {
                row["ImageFileOrderNumber"] = (long)imageFileOrderNumber;
            }
        }

        /// <summary>
        /// Writes the DownLoadFile rows added or changed while reading (their image numbers) to the
        /// scanned-data file.
        /// </summary>
        public void insertImageFileRow()
        {
            if (this.DownloadDataTable.GetChanges() == null)
            {
                return;
            }
            using (var dao = new DownloadDAO(connectionString, dbType))
            {
                dao.ExecuteScalarTable(this.DownloadDataTable);
                // Read back so rows just inserted carry the IDs the file gave them.
                this.DownloadDataTable = dao.GetSelectTableDownloadFile(this.ParentDataUnitID);
            }
        }

        #endregion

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
