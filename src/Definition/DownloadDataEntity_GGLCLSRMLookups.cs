using System;
using System.Data;
using System.Linq;

namespace Definition
{
    /// <summary>
    /// クラスルームの提出物データの検索。One DownLoadFile row per downloaded submission image
    /// (ImageFileOrderNumber, STUDENTSUBMISSIONID, STUDENTID, STUDENTNAME); the student's name comes
    /// from the classroom roster (studentDt) when it is loaded, else from the row itself.
    /// </summary>
    public static class DownloadDataEntity_GGLCLSRMLookups
    {
        /// <summary>The DownLoadFile row of the image, or null when the image came from no submission.</summary>
        public static DataRow getDownloadDataRow_FromImageFIleOrderNumber(this DownloadDataEntity_GGLCLSRM entity, long imageFileOrderNumber)
        {
            return entity.DownloadDataTable.AsEnumerable()
                .FirstOrDefault(row => Convert.ToInt64(row["ImageFileOrderNumber"]) == imageFileOrderNumber);
        }

        public static string getShimei_FromStudentID(this DownloadDataEntity_GGLCLSRM entity, string studentID)
        {
            if (entity.studentDt != null)
            {
                var student = entity.studentDt.AsEnumerable().FirstOrDefault(row => row["StudentId"].ToString() == studentID);
                if (student != null)
                {
                    return student["氏名"].ToString();
                }
            }
            var downloadRow = entity.DownloadDataTable.AsEnumerable().FirstOrDefault(row => row["STUDENTID"].ToString() == studentID);
            return downloadRow == null ? "" : downloadRow["STUDENTNAME"].ToString();
        }

        public static string getShimei_FromImageFileOrderNumber(this DownloadDataEntity_GGLCLSRM entity, long imageFileOrderNumber)
        {
            DataRow row = entity.getDownloadDataRow_FromImageFIleOrderNumber(imageFileOrderNumber);
            return row == null ? "" : entity.getShimei_FromStudentID(row["STUDENTID"].ToString());
        }

        public static string getStudentSubmissionID_FromImageFileOrderNumber(this DownloadDataEntity_GGLCLSRM entity, long imageFileOrderNumber)
        {
            DataRow row = entity.getDownloadDataRow_FromImageFIleOrderNumber(imageFileOrderNumber);
            return row == null ? "" : row["STUDENTSUBMISSIONID"].ToString();
        }

        /// <summary>The submitter's classroom user id.</summary>
        public static string getStudentID_FromImageFileOrderNumber(this DownloadDataEntity_GGLCLSRM entity, long imageFileOrderNumber)
        {
            DataRow row = entity.getDownloadDataRow_FromImageFIleOrderNumber(imageFileOrderNumber);
            return row == null ? "" : row["STUDENTID"].ToString();
        }

        /// <summary>The classroom user id is the submitter's STUDENTID.</summary>
        public static string getUserid_FromImageFileOrderNumber(this DownloadDataEntity_GGLCLSRM entity, long imageFileOrderNumber)
        {
            return entity.getStudentID_FromImageFileOrderNumber(imageFileOrderNumber);
        }
    }
}
