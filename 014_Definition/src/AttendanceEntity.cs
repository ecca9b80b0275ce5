using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonXDAO;
using Core;

namespace Definition
{
    /// <summary>
    /// 出欠管理のデータ。Attendance marks read on a work (day) data unit are kept in the ATTENDANCE
    /// table: one row per sheet, keyed by the subject (the work's parent), the work and the sheet
    /// order number, holding the attendance cell values of the sheet joined with ",".
    /// </summary>
    public class AttendanceEntity
    {
        private readonly string connectionString;
        private readonly BaseDAO.DBType dbType;

        public AttendanceEntity(string connectionString, BaseDAO.DBType dbType)
        {
            this.connectionString = connectionString;
            this.dbType = dbType;
        }

        public static AttendanceEntity CreateAttendanceEntity(string connectionString, BaseDAO.DBType dbType)
        {
            return new AttendanceEntity(connectionString, dbType);
        }

        /// <summary>
        /// Rewrites the ATTENDANCE rows of the work from its saved scanned data. Data with no
        /// attendance mark group leaves the table untouched.
        /// </summary>
        public void UpdateAttendanceValue(ScannedDataEntityUseDataUnit scannedDataEntity, long workDataUnitID)
        {
            var attendanceColumns = scannedDataEntity.GetColumnNamesByMarkGroupType(Enums.MarkGroupType.attendance).ToList();
            if (attendanceColumns.Count == 0)
            {
                return;
            }

            using (var dao = new AttendanceDAO(connectionString, dbType))
            {
                if (!dao.ExisitTable("ATTENDANCE"))
                {
                    dao.GetCreateTableAttendance();
                }
                dao.DeleteAttendance_workID(workDataUnitID);

                long subjectDataUnitID = dao.GetParentID(workDataUnitID);
                foreach (int sheetOrderNumber in scannedDataEntity.GetSheetOrderNumbers())
                {
                    var cellValues = scannedDataEntity.GetCellValue(sheetOrderNumber);
                    var values = attendanceColumns.Select(column =>
                    {
                        var cell = cellValues.FirstOrDefault(pair => pair.Key["displayName"].ToString() == column);
                        return cell.Key == null ? "" : cell.Value;
                    });
                    dao.InsertAttendance(subjectDataUnitID, workDataUnitID, sheetOrderNumber, string.Join(",", values));
                }
            }
        }
    }
}
