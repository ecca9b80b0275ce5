/*
 * Queries an in-memory DataSet of scanned answer-sheet data with LINQ to DataSet: it maps a group
 * order number to page sheet types, lists error-free image files in scan order, and looks up
 * frameless part mappings. The one static method instead opens a DAO on a connection string and
 * returns its string-conversion setting table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Core;
using CommonXDAO;

namespace Definition
{
    public partial class ScannedDataEntity : IGettableNumberSetting
    {
        public string[] GetColumnNamesByMarkGroupTypeAns(long mark)
        {
            var dr = scannedDataSet.Tables["Groups"].AsEnumerable().Where(gp => gp.Field<long>("orderNumber") == mark);
            // An unmatched mark returns null, not an empty array, so callers must check for null.
            if (dr.Count() > 0)
            {
                // Each matching group row is paired with every page sharing its scannedDataPageID.
                // A group without a page yields nothing, and repeated sheet types are kept.
                var mkFields = dr.AsEnumerable().Join(scannedDataSet.Tables["ScannedDataPage"].AsEnumerable(),
                    row1 => row1.Field<long>("scannedDataPageID"), row2 => row2.Field<long>("scannedDataPageID"),
                    (row1, row2) => row2.Field<string>("sheetType"));

                return mkFields.ToArray();
            }
            else
                return null;
        }

        public static DataTable GetStringConvertSetting(string connectionString, BaseDAO.DBType dBType = BaseDAO.DBType.SQLite)
        {
            // The using block disposes the DAO once the table has been returned.
            using (ScannedDataDAO sDao = new ScannedDataDAO(connectionString, dBType, false))
                return sDao.GetStringConvertSetting();
        }

        public List<string> GetStudentImageFilesList()
        {
            // Only images read without error are kept, sorted ascending by imageFileOrderNumber.
            var list = scannedDataSet.Tables["ImageFile"].AsEnumerable()
                .Where(imgFile => imgFile.Field<long>("readErrorType") == (long)Enums.ReadErrorType.NoError).OrderBy(imgFile => imgFile.Field<long>("imageFileOrderNumber")).Select(imgFile => imgFile.Field<string>("fileName"));
            return list.ToList();
        }

        public DataRow[] GetStudentImageFilesListDrs()
        {
            // Correct-answer sheet images are also dropped, so only student sheets remain.
            var allRows = scannedDataSet.Tables["FrameLessLockSheetImageFileAll"].AsEnumerable().Where(imgFile =>
                   imgFile.Field<long>("readErrorType") == (long)Enums.ReadErrorType.NoError && 
                   imgFile.Field<long>("sheetImageType") != (long)Enums.sheetImageType.correctAnswer).OrderBy(imgFile => imgFile.Field<long>("imageFileOrderNumber"));
            return allRows.ToArray();
        }

        public DataTable GetMapFrameLessPartDt()
        {
            return scannedDataSet.Tables["MapFrameLessPart"];
        }

        public DataRow GetMapFrameLessParDr(long partID)
        {
            // Sorting by areaIsFaceSide makes FirstOrDefault return the lowest value, or null when
            // no row has this partID.
            var drs = scannedDataSet.Tables["MapFrameLessPart"].AsEnumerable().Where
                (mapFPart => mapFPart.Field<long>("partID") == partID).OrderBy(mapFPart => mapFPart.Field<long>("areaIsFaceSide"));
            return drs.FirstOrDefault();
        }

        public DataRow[] GetMapFrameLessPartForFreeFormatTabEnum(long freeFormatTabEnum, long parentID)
        {
            // Matches must agree on both tab enum and parent. An empty array is returned when none
            // do.
            var drs = scannedDataSet.Tables["MapFrameLessPart"].AsEnumerable().Where
                (mapFPart => mapFPart.Field<long>("FreeFormatTabEnum") == freeFormatTabEnum && 
                 mapFPart.Field<long>("PARENTID") == parentID).OrderBy(mapFPart => mapFPart.Field<long>("areaIsFaceSide"));
            return drs.ToArray();
        }
    }
}
