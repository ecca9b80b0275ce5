using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonXDAO;
using Core;

namespace Definition
{
    /// <summary>
    /// 帳票出力用のデータユニット情報。Reads data units, their sheet type and roster size through
    /// ReportDAO, and keeps the REPORT tables of a data unit in step with its scanned data.
    /// </summary>
    public class ReportEntity : IDisposable
    {
        private readonly ReportDAO dao;

        public ReportEntity(string connectionString, BaseDAO.DBType dbType)
        {
            this.dao = new ReportDAO(connectionString, dbType);
        }

        public static ReportEntity CreateReportEntity(string connectionString, BaseDAO.DBType dbType)
        {
            return new ReportEntity(connectionString, dbType);
        }

        /// <summary>名簿の人数。0 when the data unit has no roster.</summary>
        public int getNameListCount(long dataUnitID)
        {
            return dao.getNameListCount(dataUnitID);
        }

        /// <summary>The IDs (DATAUNITID) of the data units whose parent is dataUnitID.</summary>
        public List<long> getChildrenDataUnitIdList(long dataUnitID)
        {
            return dao.getDataUnit_TargetParentID(dataUnitID).AsEnumerable()
                .Select(row => Convert.ToInt64(row["DATAUNITID"])).ToList();
        }

        /// <summary>The parent data unit row (DATAUNITID, DATAUNITTYPE ...) of dataUnitID.</summary>
        public DataTable getParentDataUnit(long dataUnitID)
        {
            return dao.getParentDataUnit(dataUnitID);
        }

        public string getSheetType(long dataUnitID)
        {
            return dao.getSheetType(dataUnitID.ToString());
        }

        /// <summary>
        /// Drops the REPORT and REPORTATTRIBUTE rows of the data unit, whose scanned data was just
        /// saved, creating the tables first where they are missing, so the next report reads the
        /// saved data again.
        /// </summary>
        public void UpdateReportValue(ScannedDataEntityUseDataUnit scannedDataEntity, long parentDataUnitID)
        {
            if (!dao.ExisitTable("REPORT"))
            {
                dao.GetCreateTableReport();
            }
            if (!dao.ExisitTable("REPORTATTRIBUTE"))
            {
                dao.GetCreateTableReportAttribute();
            }
            dao.DeleteReportAttribute_DataUnitID(parentDataUnitID);
            dao.DeleteREPORT_DataUnitID(parentDataUnitID);
        }

        public void Dispose()
        {
            dao.Dispose();
        }
    }
}
