using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonXDAO;

namespace Definition
{
    /// <summary>
    /// The members the program's windows use: the test's classroom courses and course works, the
    /// check for students whose submission became more than one sheet, and the removal of a test's
    /// DownLoadFile rows. As a DownloadDataEntity it is what a Classroom download
    /// (GoogleApiCore.IDownloadMarkSheet) fills.
    /// </summary>
    public partial class DownloadDataEntity_GGLCLSRM : DownloadDataEntity
    {
        /// <summary>Classroom course ids of the test (data unit option GCR_CourseId, split at "|").</summary>
        public string[] dataunitOptionValue_CouseIdArray { get; set; }

        /// <summary>Course work ids of the test, in the order of dataunitOptionValue_CouseIdArray (option GCR_CourseWorkId).</summary>
        public string[] dataunitOptionValue_CouseWorkIdArray { get; set; }

        /// <summary>
        /// Students with more than one downloaded submission taken in as a sheet, keyed by student
        /// id; each list holds that student's DownLoadFile rows (StudentId, ImageFileOrderNumber).
        /// </summary>
        public Dictionary<string, List<DataRow>> getDuplicationStudentSubmission()
        {
            return this.DownloadDataTable.Rows.Cast<DataRow>()
                .Where(row => row.RowState != DataRowState.Deleted
                    && !string.IsNullOrEmpty(row["STUDENTID"].ToString())
                    && row["ImageFileOrderNumber"] != DBNull.Value
                    && Convert.ToInt64(row["ImageFileOrderNumber"]) >= 0)
                .GroupBy(row => row["STUDENTID"].ToString())
                .Where(group => group.Count() > 1)
                .ToDictionary(group => group.Key, group => group.ToList());
        }

        /// <summary>
        /// The name of the student: from the classroom roster (studentDt), else the name stored
        /// with the student's download; "" when neither has it.
        /// </summary>
        public string getShimei_FromStudentID(string studentId)
        {
            if (this.studentDt != null && this.studentDt.Columns.Contains("StudentId") && this.studentDt.Columns.Contains("氏名"))
            {
                DataRow student = this.studentDt.Rows.Cast<DataRow>().FirstOrDefault(row => row["StudentId"].ToString() == studentId);
                if (student != null)
                {
                    return student["氏名"].ToString();
                }
            }
            DataRow download = this.DownloadDataTable.Rows.Cast<DataRow>()
                .FirstOrDefault(row => row.RowState != DataRowState.Deleted && row["STUDENTID"].ToString() == studentId);
            return download == null ? "" : download["STUDENTNAME"].ToString();
        }

        /// <summary>Deletes every DownLoadFile row of the data unit (when the data unit is removed).</summary>
        public void DeleteDownLoadFile_DataUnitID(long dataunitID)
        {
            using (var dao = new DownloadDAO(connectionString, dbType))
            {
                dao.DeleteDownLoadFile_DataUnitID(dataunitID);
            }
            foreach (DataRow row in this.DownloadDataTable.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && Convert.ToInt64(r["DATAUNITID"]) == dataunitID).ToList())
            {
                this.DownloadDataTable.Rows.Remove(row);
            }
        }
    }
}
