/*
 * Stores and reads a data unit's report display table, and answers report queries about data
 * units, through one ReportDAO. InsertReportValue flattens a display table into report rows: one
 * row carries the XML schema, then one row follows per data row. Each cell is kept as an attribute
 * row holding its column index and invariant-culture text. selectDisplayTable rebuilds the table
 * from those rows. The entity owns the DAO and releases it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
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

        /// <summary>
        /// Equivalent to calling the constructor; the caller owns the result and its DAO.
        /// </summary>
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
            // A data unit with no children gives an empty list.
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
            // The DAO takes the ID as its decimal string.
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

        #region 表示用テーブルの保存(REPORTDATA / REPORTDATAATTRIBUTE)

        private const string tableName_ReportData = "REPORTDATA";
        private const string tableName_ReportDataAttribute = "REPORTDATAATTRIBUTE";

        /// <summary>
        /// 保存済みの表示用テーブル(InsertReportValueで保存したもの)を返します。保存されていなければnullです。
        /// 採点データが保存されるとUpdateReportValueで消されるので、次はスキャンデータから作り直されます。
        /// </summary>
        public DataTable selectDisplayTable(long dataUnitID)
        {
            // A missing table is treated like no saved data and gives null rather than an error.
            if (!dao.ExisitTable(tableName_ReportData) || !dao.ExisitTable(tableName_ReportDataAttribute))
            {
                return null;
            }
            // Rows are sorted by ID because InsertReportValue gives the schema row the lowest new
            // ID and data rows increasing IDs in table order. After sorting, the first row is the
            // schema and the rest keep the saved row order.
            List<DataRow> reportRows = dao.GetSelectTableREPORT(dataUnitID).AsEnumerable()
                .OrderBy(row => Convert.ToInt64(row["ID"])).ToList();
            if (reportRows.Count == 0)
            {
                return null;
            }

            // 先頭の行は列の定義(XMLスキーマ)、続く行が表示用テーブルの行
            DataTable displayTable = new DataTable();
            // Recreates the saved column names, types and order. Cells are placed by column index,
            // so this schema must match the one written at save time.
            using (var reader = new StringReader(reportRows[0]["VALUE"].ToString()))
            {
                displayTable.ReadXmlSchema(reader);
            }
            // Cell rows are grouped by PARENTID, the ID of their report row. A report row with no
            // cells yields an empty group and adds a row of column defaults.
            ILookup<long, DataRow> attributes = dao.GetSelectTableREPORTATTRIBUTE(dataUnitID).AsEnumerable()
                .ToLookup(row => Convert.ToInt64(row["PARENTID"]));
            foreach (DataRow reportRow in reportRows.Skip(1))
            {
                DataRow newRow = displayTable.NewRow();
                foreach (DataRow attribute in attributes[Convert.ToInt64(reportRow["ID"])])
                {
                    // Example: with maximum IDs of 10 and 20, saving a two-row, three-column table
                    // writes report rows 11 (schema), 12 and 13. It also writes cells 21 to 26,
                    // with PARENTID 12 or 13 and ORDERNUM 0, 1, 2.
                    DataColumn column = displayTable.Columns[Convert.ToInt32(attribute["ORDERNUM"])];
                    newRow[column] = attribute["VALUE"] == DBNull.Value ? DBNull.Value : FromStoredValue(attribute["VALUE"].ToString(), column.DataType);
                }
                displayTable.Rows.Add(newRow);
            }
            // Marks every rebuilt row Unchanged, so the result does not look like newly added data
            // to code that checks row states.
            displayTable.AcceptChanges();
            return displayTable;
        }

        /// <summary>
        /// スキャンデータから作った表示用テーブルを、データユニットの帳票データとして保存します(前の保存分は消します)。
        /// REPORTDATAの1行目に列の定義、2行目以降に1行ずつ(NAMELISTID、sheetOrderNumber、得点)、
        /// REPORTDATAATTRIBUTEにセルの値を列の順番(ORDERNUM)つきで入れます。
        /// </summary>
        public void InsertReportValue(ScannedDataEntity scannedDataEntity, long dataUnitID, DataTable displayTable)
        {
            if (!dao.ExisitTable(tableName_ReportData))
            {
                dao.GetCreateTableReport();
            }
            if (!dao.ExisitTable(tableName_ReportDataAttribute))
            {
                dao.GetCreateTableReportAttribute();
            }
            dao.DeleteReportAttribute_DataUnitID(dataUnitID);
            dao.DeleteREPORT_DataUnitID(dataUnitID);

            DataTable reportDt = new DataTable(tableName_ReportData);
            reportDt.Columns.Add("ID", typeof(long));
            reportDt.Columns.Add("DATAUNITID", typeof(long));
            reportDt.Columns.Add("NAMELISTID", typeof(long));
            reportDt.Columns.Add("sheetOrderNumber", typeof(long));
            reportDt.Columns.Add("SCORE", typeof(string));
            reportDt.Columns.Add("VALUE", typeof(string));
            DataTable attributeDt = new DataTable(tableName_ReportDataAttribute);
            attributeDt.Columns.Add("ATTRIBUTEID", typeof(long));
            attributeDt.Columns.Add("PARENTID", typeof(long));
            attributeDt.Columns.Add("DATAUNITID", typeof(long));
            attributeDt.Columns.Add("ORDERNUM", typeof(long));
            attributeDt.Columns.Add("VALUE", typeof(string));

            // Numbering continues from the current maximum IDs; the pre-increments make the first
            // new row max + 1.
            long reportID = dao.GetMaxIDREPORT();
            long attributeID = dao.GetMaxIDREPORTATTRIBUTE();

            // Clone copies the columns without rows. WriteXmlSchema throws for a table with no
            // name, so an unnamed table gets "Display" on the copy only, leaving the caller's
            // table untouched.
            DataTable schemaTable = displayTable.Clone();
            if (string.IsNullOrEmpty(schemaTable.TableName))
            {
                schemaTable.TableName = "Display";
            }
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                schemaTable.WriteXmlSchema(writer);
                reportDt.Rows.Add(++reportID, dataUnitID, DBNull.Value, DBNull.Value, DBNull.Value, writer.ToString());
            }

            foreach (DataRow row in displayTable.Rows)
            {
                // Deleted rows are skipped, since reading their current values throws; added,
                // modified and unchanged rows are all saved.
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                // The report row is added before the cell loop, so reportID holds this row's ID,
                // which each of its cells uses as PARENTID. SCORE is filled only when a 得点 column
                // exists and is not null.
                reportDt.Rows.Add(++reportID, dataUnitID,
                    GetLongOrNull(row, "NAMELISTID"), GetLongOrNull(row, "sheetOrderNumber"),
                    displayTable.Columns.Contains("得点") && row["得点"] != DBNull.Value ? ToStoredValue(row["得点"]) : (object)DBNull.Value,
                    DBNull.Value);
                for (int i = 0; i < displayTable.Columns.Count; i++)
                {
                    // One cell row is written per column, null cells included, so the cell count
                    // is rows times columns.
                    attributeDt.Rows.Add(++attributeID, reportID, dataUnitID, i, row[i] == DBNull.Value ? (object)DBNull.Value : ToStoredValue(row[i]));
                }
            }
            dao.ExecuteScalarReport(reportDt);
            dao.ExecuteScalarReportAttribute(attributeDt);
        }

        /// <summary>
        /// 採点データのグループ名(列名)。isKeyがtrueならキー項目、falseならそれ以外。シートタイプで絞ります。
        /// </summary>
        public List<string> GetColumnDisplayNames(long dataUnitID, bool isKey, string sheetType)
        {
            // isKey is sent as bool.ToString(), that is "True" or "False".
            return dao.getDisplayName_AddSheetType(dataUnitID, isKey.ToString(), sheetType).AsEnumerable()
                .Select(row => row["displayName"].ToString()).ToList();
        }

        /// <summary>
        /// 保存済みの表示用テーブル。保存時に名簿とシートタイプの内容を付けて作ったものなので、そのまま返します。
        /// </summary>
        public DataTable getDisplayTable_addCellValue(long dataUnitID, long namelistDataUnitID, string sheetType)
        {
            return selectDisplayTable(dataUnitID);
        }

        /// <summary>
        /// 指定の読取種類(Enums.ReadType)のマーク項目(MarkCategory)の行。
        /// </summary>
        public DataTable getMarkCategory_ReadType(long dataUnitID, int readType)
        {
            return dao.getMarkCategory_ReadType(dataUnitID, readType);
        }

        private static object GetLongOrNull(DataRow row, string columnName)
        {
            // Gives DBNull when the column is missing, the cell is null, or its text is not a
            // whole number: "12" gives 12, while "1.5" gives DBNull.
            if (!row.Table.Columns.Contains(columnName) || row[columnName] == DBNull.Value)
            {
                return DBNull.Value;
            }
            long value;
            return long.TryParse(Convert.ToString(row[columnName], CultureInfo.InvariantCulture), out value) ? (object)value : DBNull.Value;
        }

        private static string ToStoredValue(object value)
        {
            if (value is DateTime)
            {
                // The round-trip "o" format keeps the full time and its Kind. Other values use
                // invariant culture, so 1.5 is stored as "1.5" whatever the machine's culture.
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromStoredValue(string value, Type dataType)
        {
            if (dataType == typeof(string) || dataType == typeof(object))
            {
                return value;
            }
            if (dataType == typeof(DateTime))
            {
                // RoundtripKind restores the Kind recorded by "o", so a UTC time comes back as
                // UTC.
                return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            // Guid and TimeSpan are parsed separately because Convert.ChangeType converts only to
            // IConvertible types, which they are not. Numbers and bool go through ChangeType with
            // invariant culture.
            if (dataType == typeof(Guid))
            {
                return Guid.Parse(value);
            }
            if (dataType == typeof(TimeSpan))
            {
                return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, dataType, CultureInfo.InvariantCulture);
        }

        #endregion

        public void Dispose()
        {
            // Disposes the DAO created in the constructor; later calls would reach a disposed DAO.
            dao.Dispose();
        }
    }
}
