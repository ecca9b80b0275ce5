/*
 * Answers lookups over the ScannedDataPage, Groups, ScannedDataCell, ImageFile, IsUsed and
 * MarkCategory tables of the shared scannedDataSet, returning raw DataRows or row arrays. Page
 * methods filter or sort pages by ID, sheet type, identifier value or mark group membership, and
 * handle creating and appending new page rows. Group methods find groups by ID, display name,
 * page, sheet or image file by joining Groups to cells and image files on groupID and
 * imageFileOrderNumber. Single-row lookups return null when nothing matches. One method builds and
 * caches a flattened join table in a field on its first call and filters that cache on later
 * calls.
 */
using Core;
using static Definition.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Definition
{
    public partial class ScannedDataEntity : IGettableNumberSetting
    {
        #region ScannedDataPage
        public DataRow GetScannedDataPage(int scannedDataPageID)
        {
            // The ID is put into a DataTable.Select filter expression, and the first match is
            // returned, or null when there is none.
            string f = "scannedDataPageID = " + scannedDataPageID.ToString();
            DataRow[] foundRows = scannedDataSet.Tables["ScannedDataPage"].Select(f);
            if (foundRows.Length == 0) return null;
            return foundRows[0];
        }

        public DataTable copyScannedDataPage()
        {
            // Copy brings both schema and rows, so changes to the result do not touch
            // scannedDataSet.
            return scannedDataSet.Tables["ScannedDataPage"].Copy();
        }

        public DataRow[] GetScannedDataPages()
        {
            // Each orderby calls OrderBy again, so sheetType becomes the primary key. Rows are
            // grouped by sheet type, and pageNumber order is kept within a sheet type only as far
            // as the sort is stable. Convert.ToInt32 accepts whatever type pageNumber holds, and a
            // null value sorts as 0.
            IEnumerable<DataRow> query =
                from page in scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                orderby Convert.ToInt32(page.Field<object>("pageNumber"))
                orderby page.Field<String>("sheetType")
                select page;
            return query.ToArray();
        }

        public DataRow[] GetScannedDataPages(string sheetType)
        {
            // Rows come back in table order, unsorted.
            IEnumerable<DataRow> query =
                from page in scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                where (page.Field<String>("sheetType") == sheetType)
                select page;
            return query.ToArray();
        }

        public DataRow[] GetScannedDataPagesContainMarkGroupName(string markGroupName, string sheetType)
        {
            // Pages of the sheet type are joined to their groups and only pairs with the mark
            // group name are kept. A page with several such groups yields its ID several times, so
            // Distinct cuts the IDs to one each, and the join back to ScannedDataPage turns them
            // into page rows. Example: page 4 holding two groups named markGroupName comes out
            // once.
            var sheetTypePages = scannedDataSet.Tables["ScannedDataPage"].AsEnumerable().Where(page => page.Field<String>("sheetType") == sheetType);
            var query_tmp = from page in sheetTypePages
                            join groupRow in scannedDataSet.Tables["Groups"].AsEnumerable() on page.Field<Int64>("scannedDataPageID") equals groupRow.Field<Int64>("scannedDataPageID")
                            where groupRow.Field<String>("markGroupName") == markGroupName
                            select new { page, groupRow } into c
                            select (int)c.page.Field<Int64>("scannedDataPageID");
            var query = from pageID in query_tmp.Distinct()
                        join scannedDataPage in scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                        on pageID equals scannedDataPage.Field<Int64>("scannedDataPageID")
                        select scannedDataPage;
            return query.ToArray();
        }

        public string[] GetSheetTypes()
        {
            // Gives each sheet type once, taken from every page row.
            IEnumerable<string> query =
                from row in scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                select row.Field<String>("sheetType");
            return query.Distinct().ToArray();
        }

        public DataRow[] GetSheetPage()
        {
            // Select with no filter returns every page row as an array.
            return scannedDataSet.Tables["ScannedDataPage"].Select();
        }

        public DataRow[] GetSheetPage_Target(string IdentifierValue)
        {
            return
                (from r in scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                where r.Field<String>("identifierValue") == IdentifierValue
                select r).ToArray();
        }

        public virtual int GenerateScannedDataPageID()
        {
            // Returns one more than the highest existing page ID, or 1 for an empty table because
            // of DefaultIfEmpty(0). Example: IDs 3 and 7 give 8, and gaps are not reused. Nothing
            // is reserved, so two calls before a row is added return the same ID.
            IEnumerable<int> query =
                from row in scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                select (int)row.Field<Int64>("scannedDataPageID");
            return query.DefaultIfEmpty(0).Max() + 1;
        }

        public DataRow GetNewScannedDataPageRow()
        {
            // The new row has the table's schema but stays detached until it is passed to
            // AddScannedDataPageRow.
            return scannedDataSet.Tables["ScannedDataPage"].NewRow();
        }

        public virtual void AddScannedDataPageRow(DataRow newRow)
        {
            scannedDataSet.Tables["ScannedDataPage"].Rows.Add(newRow);
        }
        #endregion

        #region Group
        public DataRow GetGroup(int groupID)
        {
            // DefaultIfEmpty(null).First() returns the first match, or null when no group has the
            // ID.
            EnumerableRowCollection<DataRow> query = from groupRow in scannedDataSet.Tables["Groups"].AsEnumerable()
                                                     where groupRow.Field<Int64>("groupID") == groupID
                                                     select groupRow;
            return query.DefaultIfEmpty(null).First();
        }

        public DataRow GetGroup(int imageFileOrderNumber, string groupDisplayName)
        {
            // Each group is paired with its cells, so a group with no cells can never match. A
            // group with several cells on the image file appears several times, and First keeps
            // one of them.
            IEnumerable<DataRow> query = from groupAndCell in
                                        (from groupRow in scannedDataSet.Tables["Groups"].AsEnumerable()
                                         join cellRow in scannedDataSet.Tables["ScannedDataCell"].AsEnumerable()
                                         on groupRow.Field<Int64>("groupID") equals cellRow.Field<Int64>("groupID")
                                         select new { groupRow, cellRow }
                                         ).Where(c => c.groupRow.Field<String>("displayName") == groupDisplayName)
                                         .Where(c => c.cellRow.Field<Int64>("imageFileOrderNumber") == imageFileOrderNumber)
                                         select groupAndCell.groupRow;

            return query.DefaultIfEmpty(null).First();
        }

        public DataRow GetGroupOnSheet(int sheetOrderNumber, string groupDisplayName)
        {
            // Goes one join further than GetGroup: cells are matched to ImageFile rows on
            // imageFileOrderNumber, and the sheet is tested on the image file's sheetOrderNumber.
            // The result is the Groups row, or null.
            IEnumerable<DataRow> query = from groupAndCellAndImageFile in (
                                        from groupAndCell in
                                        (from groupRow in scannedDataSet.Tables["Groups"].AsEnumerable()
                                         join cellRow in scannedDataSet.Tables["ScannedDataCell"].AsEnumerable()
                                         on groupRow.Field<Int64>("groupID") equals cellRow.Field<Int64>("groupID")
                                         select new { groupRow, cellRow })
                                             join imageFile in scannedDataSet.Tables["ImageFile"].AsEnumerable()
                                             on groupAndCell.cellRow.Field<Int64>("imageFileOrderNumber") equals imageFile.Field<Int64>("imageFileOrderNumber")
                                             select new { groupAndCell, imageFile })
                                         .Where(c => c.groupAndCell.groupRow.Field<string>("displayName") == groupDisplayName)
                                         .Where(c => c.imageFile.Field<Int64>("sheetOrderNumber") == sheetOrderNumber)
                                         select groupAndCellAndImageFile.groupAndCell.groupRow;

            return query.DefaultIfEmpty(null).First();
        }

        public System.Data.DataRow Get_Group_ScannedDataCell_ImageFile(int sheetOrderNumber, string groupDisplayName)
        {
            // The flattened table is built only while the field is null. Rows added to the source
            // tables after the first call do not appear in it.
            if (joined_Group_ScannedDataCell_ImageFile_Dt == null)
            {
                // Every column is copied under a table prefix, such as Groups_displayName or
                // ImageFile_sheetOrderNumber, so columns with the same name in different tables do
                // not clash.
                joined_Group_ScannedDataCell_ImageFile_Dt = new DataTable();

                foreach (DataColumn dc in scannedDataSet.Tables["Groups"].Columns)
                {
                    joined_Group_ScannedDataCell_ImageFile_Dt.Columns.Add("Groups_" + dc.ColumnName, dc.DataType);
                    
                }
                foreach (DataColumn dc in scannedDataSet.Tables["ScannedDataCell"].Columns)
                {
                    joined_Group_ScannedDataCell_ImageFile_Dt.Columns.Add("ScannedDataCell_" + dc.ColumnName, dc.DataType);
                }
                foreach (DataColumn dc in scannedDataSet.Tables["ImageFile"].Columns)
                {
                    joined_Group_ScannedDataCell_ImageFile_Dt.Columns.Add("ImageFile_" + dc.ColumnName, dc.DataType);
                }

                // Nested loops form an inner join: one row for each group, cell and image file
                // triple. Groups without cells and cells without image files add nothing. Example:
                // a group with two cells, each on one image file, gives two rows.
                foreach (DataRow gr in scannedDataSet.Tables["Groups"].Rows)
                {
                    long groupID = gr.Field<Int64>("groupID");
                    var sdcDrEnumerable = scannedDataSet.Tables["ScannedDataCell"].AsEnumerable().Where(sdcDr => sdcDr.Field<Int64>("groupID") == groupID);

                    if (sdcDrEnumerable.Any())
                    {
                        foreach (var sdcDr in sdcDrEnumerable)
                        {
                            long imageFileOrderNumber = sdcDr.Field<Int64>("imageFileOrderNumber");
                            var ifDrEnumerable = scannedDataSet.Tables["ImageFile"].AsEnumerable().Where(ifDr => ifDr.Field<Int64>("imageFileOrderNumber") == imageFileOrderNumber);

                            if (ifDrEnumerable.Any())
                            {
                                foreach (var ifDr in ifDrEnumerable)
                                {
                                    var newRow = joined_Group_ScannedDataCell_ImageFile_Dt.NewRow();

                                    foreach (DataColumn dc in scannedDataSet.Tables["Groups"].Columns)
                                    {
                                        newRow["Groups_" + dc.ColumnName] = gr[dc];
                                    }
                                    foreach (DataColumn dc in scannedDataSet.Tables["ScannedDataCell"].Columns)
                                    {
                                        newRow["ScannedDataCell_" + dc.ColumnName] = sdcDr[dc];
                                    }
                                    foreach (DataColumn dc in scannedDataSet.Tables["ImageFile"].Columns)
                                    {
                                        newRow["ImageFile_" + dc.ColumnName] = ifDr[dc];
                                    }

                                    joined_Group_ScannedDataCell_ImageFile_Dt.Rows.Add(newRow);
                                }
                            }
                        }
                    }
                }
            }

            // The match is made against the cached table's prefixed columns. The returned row
            // belongs to that table, not to Groups, so callers must read fields by their prefixed
            // names.
            var q = from dr in joined_Group_ScannedDataCell_ImageFile_Dt.AsEnumerable()
                       where dr["Groups_displayName"].ToString() == groupDisplayName && (long)dr["ImageFile_sheetOrderNumber"] == sheetOrderNumber
                       select dr;
            return q.DefaultIfEmpty(null).First();
        }



        public DataRow GetGroupOnPage(long scannedDataPageID, string groupDisplayName)
        {
            // The display name is matched only within the given page, and the first such group or
            // null is returned.
            EnumerableRowCollection<DataRow> query = from groupRow in scannedDataSet.Tables["Groups"].AsEnumerable()
                                                     where groupRow.Field<String>("displayName") == groupDisplayName
                                                     where groupRow.Field<Int64>("scannedDataPageID") == scannedDataPageID
                                                     select groupRow;

            return query.DefaultIfEmpty(null).First();
        }

        public DataRow GetGroupByDisplayName(string groupDisplayName)
        {
            // The name is matched across all pages, so when the display name repeats on other
            // pages, the first row in table order wins.
            EnumerableRowCollection<DataRow> query = from groupRow in scannedDataSet.Tables["Groups"].AsEnumerable()
                                                     where groupRow.Field<String>("displayName") == groupDisplayName
                                                     select groupRow;

            return query.DefaultIfEmpty(null).First();
        }

        public CorrectType GetCorrectType(string columnDisplayName)
        {
            // The argument is matched against Groups.displayName.
            EnumerableRowCollection<DataRow> query = from groups in scannedDataSet.Tables["Groups"].AsEnumerable()
                                                     where groups.Field<String>("displayName") == columnDisplayName
                                                     select groups;

            // Only the first matching group's stored correctType is cast to CorrectType. When no
            // group matches, a plain Exception is thrown instead of returning a default.
            foreach (DataRow cr in query) return (CorrectType)cr.Field<Int64>("correctType");
            throw new Exception();
        }

        public DataRow[] GetGroups()
        {
            // All groups, sorted ascending by orderNumber.
            IEnumerable<DataRow> query =
                    from row in scannedDataSet.Tables["Groups"].AsEnumerable()
                    orderby row.Field<Int64>("orderNumber")
                    select row;
            return query.ToArray();
        }

        public DataRow[] GetUsedGroups()
        {
            // Left outer join with the IsUsed rows whose attribute is Group, keyed by targetID. A
            // group with no such row counts as used. Otherwise the isUsed string is read with
            // bool.Parse, so "True" or "False" in any letter case works and other text throws
            // FormatException. Example: group 5 with no row is kept, and group 6 with "False" is
            // dropped.
            var query2 = from gp in scannedDataSet.Tables["Groups"].AsEnumerable()
                             join isUsed in scannedDataSet.Tables["IsUsed"].AsEnumerable().Where(isUsed => isUsed.Field<long>("attribute") == (long)Enums.Attribute.Group)
                            on gp.Field<long>("groupID") equals isUsed.Field<long>("targetID")
                             into gj
                             from gp2 in gj.DefaultIfEmpty() // produce outer join
                             select new { gp, gp2}
                             into c
                            select new { c.gp, isUsed = c.gp2 == null ? true : bool.Parse(c.gp2.Field<string>("isUsed")) };

            // A group with several IsUsed rows that parse true is returned once for each of those
            // rows.
            var query = from row in query2.Where(row => row.isUsed)
                            select row.gp;

            return query.ToArray();
        }

        public DataRow[] GetGroups(int scannedDataPageID)
        {
            // Only groups on the given page, ordered by orderNumber.
            IEnumerable<DataRow> query =
                    from row in scannedDataSet.Tables["Groups"].AsEnumerable()
                    where row.Field<Int64>("scannedDataPageID") == scannedDataPageID
                    orderby row.Field<Int64>("orderNumber")
                    select row;
            return query.ToArray();
        }

        public DataRow[] GetGroups(string sheetType, string markGroupName)
        {
            // Groups from every page of the sheet type are merged and sorted by orderNumber alone,
            // so groups on different pages interleave by that number.
            var query = from pageRows in
                               (from page in scannedDataSet.Tables["ScannedDataPage"].AsEnumerable().Where(page => page.Field<String>("sheetType") == sheetType)
                                join gp in scannedDataSet.Tables["Groups"].AsEnumerable()
                                on page.Field<Int64>("scannedDataPageID") equals gp.Field<Int64>("scannedDataPageID")
                                select new { page, gp })
                                .Where(c => c.gp.Field<String>("markGroupName") == markGroupName)
                                .OrderBy(c => c.gp.Field<Int64>("orderNumber"))
                        select pageRows.gp;

            return query.ToArray();
        }
        public DataRow[] GetGroups(int scannedDataPageID, string markGroupName)
        {
            // Both the page ID and the mark group name must match, and the result is sorted by
            // orderNumber.
            IEnumerable<DataRow> query =
                    from gp in scannedDataSet.Tables["Groups"].AsEnumerable()
                    where gp.Field<Int64>("scannedDataPageID") == scannedDataPageID && gp.Field<String>("markGroupName") == markGroupName
                    orderby gp.Field<Int64>("orderNumber")
                    select gp;
            return query.ToArray();
        }

        public DataRow[] GetGroups(MarkGroupType markGroupType)
        {
            IEnumerable<DataRow> query =
                    from gp in scannedDataSet.Tables["Groups"].AsEnumerable()
                    select gp;
            // Groups are kept in table order, not sorted by orderNumber.
            List<DataRow> groups = new List<DataRow>();
            foreach (DataRow group in query)
            {
                int groupID = (int)group.Field<Int64>("groupID");
                var markCategoryEnum =
                    from category in scannedDataSet.Tables["MarkCategory"].AsEnumerable()
                    where category.Field<Int64>("groupID") == groupID
                    select category;
                // A group with no MarkCategory row is skipped. When it has several, only the first
                // one's markGroupType is compared.
                if (markCategoryEnum.Count() > 0)
                    if (markCategoryEnum.First().Field<Int64>("markGroupType") == (long)markGroupType) groups.Add(group);
            }
            
            return groups.ToArray();
        }
        #endregion
    }
}
