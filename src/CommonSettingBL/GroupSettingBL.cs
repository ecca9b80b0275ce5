/*
 * Converts the usage flags of one mark group on a scanned page into grid-shaped DataTables and
 * writes edited grids back. The answer-column pair works per mark category, one row per category
 * with a Boolean column for each mark value holding that mark unit's flag. The number-column pair
 * works per area (digit), or per category when the read type is markArea, NW7 barcode or QR code.
 * Flags for groups, categories, areas and units are read from and written to ScannedDataEntity,
 * while the category, area and unit structure and the mark values come from SheetInfoEntity. Each
 * Set method relies on the grid rows being in the order its Get counterpart produced, either
 * walking them by position or matching them by category display name.
 */
using Definition;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.VisualBasic;
using System.Data.Common;

namespace CommonSettingBL
{
    public class GroupSettingBL
    {

        /// <summary>
        /// Builds one row per mark category of the page's groups named markGroupName, with the
        /// group's display name in columnName, the category flag in categoryIsUsed and each unit's
        /// flag in the column named by its mark value.
        /// </summary>
        public static DataTable GetAnswerColumnIsUsedTable(DataRow scannedDataPage, string markGroupName, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            var scannedDataPageID = Convert.ToInt32(scannedDataPage.Field<object>("scannedDataPageID"));
            var identifierValue = scannedDataPage.Field<string>("identifierValue");
            // The mark values for the page's identifier define the Boolean columns, so any unit
            // whose markValue is not among them makes SetField below throw ArgumentException.
            var markValues = sheetInfoEntity.GetMarkValueByIdentifierValue(identifierValue, markGroupName);
            var results = new DataTable();

            // カラム追加
            results.Columns.Add("columnName", typeof(String));
            results.Columns["columnName"].Caption = "列名";
            results.Columns["columnName"].DefaultValue = string.Empty;
            results.Columns.Add("markCategoryName", typeof(String));
            results.Columns["markCategoryName"].DefaultValue = string.Empty;
            results.Columns.Add("categoryIsUsed", typeof(Boolean));
            results.Columns["categoryIsUsed"].Caption = "使用";
            results.Columns["categoryIsUsed"].DefaultValue = true;
            // A mark value that appears twice makes Columns.Add throw DuplicateNameException.
            for (int i = 0; i < markValues.Length; i++)
            {
                var originalColumName = markValues[i];
                var tempColumnName = originalColumName;
                results.Columns.Add(tempColumnName, typeof(Boolean));
                results.Columns[tempColumnName].Caption = originalColumName;
                // Cells for mark values that a category has no unit for keep the default true.
                results.Columns[tempColumnName].DefaultValue = true;
            }

            var groupRows = scannedDataEntity.GetGroups(scannedDataPageID, markGroupName);
            foreach (var groupRow in groupRows)
            {
                var groupID = Convert.ToInt32(groupRow.Field<object>("groupID"));
                var groupIsUsed = scannedDataEntity.GetIsUsed(Enums.Attribute.Group, groupID);
                var markCategory = scannedDataEntity.GetMarkCategory(groupID);

                // A group without categories adds no rows to the grid.
                if (markCategory.Any() == false)
                {
                    continue;
                }

                for (int i = 0; i < markCategory.Length; i++)
                {
                    var newRow = results.NewRow();
                    var markCategoryRow = markCategory[i];
                    var markCategoryID = Convert.ToInt32(markCategoryRow.Field<object>("markCategoryID"));
                    // Only a group's first category row gets the display name; the rest keep the
                    // empty default, which SetAnswerValueControlToEntity reads as a continuation
                    // of the group above.
                    if (i == 0)
                    {
                        newRow.SetField("columnName", groupRow.Field<string>("displayName"));
                    }
                    var categoryIsUsed = scannedDataEntity.GetIsUsed(Enums.Attribute.MarkCategory, markCategoryID);
                    // The flag is written as the text "True" or "False", and the Boolean column
                    // converts it when stored.
                    newRow.SetField("categoryIsUsed", categoryIsUsed.ToString());
                    newRow.SetField("markCategoryName", markCategoryRow.Field<string>("displayName"));

                    var markUnitsRows = sheetInfoEntity.GetMarkUnitsInMarkCategory(markCategoryID);

                    foreach (var markUnitRow in markUnitsRows)
                    {
                        var markUnitID = Convert.ToInt32(markUnitRow.Field<object>("ID"));
                        var markUnitIsUsed = scannedDataEntity.GetIsUsed(Enums.Attribute.MarkUnit, markUnitID);
                        var markValue = markUnitRow.Field<string>("markValue");
                        newRow.SetField(markValue, markUnitIsUsed.ToString());
                    }
                    results.Rows.Add(newRow);

                }
            }

            return results;
        }

        /// <summary>
        /// Writes an answer grid back: a non-blank columnName starts a group and renames it, blank
        /// rows attach their category to that group, and category and unit flags are copied from
        /// the cells. When a group spans several rows its units' markValue options are renumbered
        /// as consecutive full-width digits.
        /// </summary>
        public static void SetAnswerValueControlToEntity(ref ScannedDataEntity scannedDataEntity, DataTable dgvSourceTable, DataRow scannedDataPage, SheetInfoEntity sheetInfoEntity, string markGroupName)
        {
            List<DataRow> targetRowList = new List<DataRow>();
            var scannedDataPageID = Convert.ToInt32(scannedDataPage.Field<object>("scannedDataPageID"));
            var groupRows = scannedDataEntity.GetMarkCategoryInScannedDataPage(scannedDataPageID, markGroupName);
            DataRow currentGroup = null;

            // グループに属する選択欄の使用設定の並び順番号
            int orderNumberOfGroup = 1;

            foreach (DataRow row in dgvSourceTable.Rows)
            {
                var columName = row.Field<string>("columnName");
                var markCategoryName = row.Field<string>("markCategoryName");
                // The category is matched by display name; First throws InvalidOperationException
                // if none matches, and duplicate display names resolve to the first match.
                var markCategory = groupRows.AsEnumerable().Where(groupRow => groupRow.Field<string>("displayName") == markCategoryName).First();

                // グループに対する群名の設定
                if (string.IsNullOrWhiteSpace(columName) == false)
                {
                    // The group is located through the category's display name and takes the
                    // grid's columnName as its new display name.
                    currentGroup = scannedDataEntity.GetGroupsByCategoryDisplayName(scannedDataPageID, markCategory.Field<string>("displayName")).First();
                    currentGroup.SetField("displayName", columName);
                    // 順番番号は群に跨らないように、列名が入力されるとともに並び順番号が1に戻す
                    if (dgvSourceTable.Rows.IndexOf(row) + 1 < dgvSourceTable.Rows.Count)
                    {
                        orderNumberOfGroup = 1;
                        // A blank next row means the group spans several categories, so numbering
                        // starts at 1 here; for categories of 4 and 3 units the values become １ to
                        // ４ and then ５ to ７ on the following blank row.
                        if (string.IsNullOrWhiteSpace(dgvSourceTable.Rows[dgvSourceTable.Rows.IndexOf(row) + 1].Field<string>("columnName")))
                        {
                            var markCategoryID = Convert.ToInt32(markCategory.Field<object>("markCategoryID"));
                            var markUnitRows = sheetInfoEntity.GetMarkUnitsInMarkCategory(markCategoryID);
                            for (int i = 0; i < markUnitRows.Length; i++)
                            {
                                var row2 = markUnitRows[i];
                                // StrConv with VbStrConv.Wide and locale 1041 gives full-width
                                // digits, so 12 becomes "１２".
                                var newVlaue = Strings.StrConv(orderNumberOfGroup.ToString(), VbStrConv.Wide, 1041);
                                orderNumberOfGroup++;
                                scannedDataEntity.SetOptionValue(Enums.Attribute.MarkUnit, Convert.ToInt32(row2.Field<object>("ID")), "markValue", newVlaue);
                            }
                        }
                    }
                }
                else
                {
                    // 群のentityに設定
                    var markGategoryID = Convert.ToInt32(markCategory.Field<object>("markCategoryID"));
                    // A blank row continues the counter left by the rows above it in the same
                    // group.
                    var markUnitInMarkCategories = sheetInfoEntity.GetMarkUnitsInMarkCategory(markGategoryID);
                    for (int i = 0; i < markUnitInMarkCategories.Length; i++)
                    {
                        var row3 = markUnitInMarkCategories[i];
                        var newVlaue = Strings.StrConv(orderNumberOfGroup.ToString(), VbStrConv.Wide, 1041);
                        orderNumberOfGroup++;
                        scannedDataEntity.SetOptionValue(Enums.Attribute.MarkUnit, Convert.ToInt32(row3.Field<object>("ID")), "markValue", newVlaue);
                    }
                }
                // The value is the category's markCategoryID, and the flags below are stored under
                // it.
                var currentGroupID = Convert.ToInt32(markCategory.Field<object>("markCategoryID"));
                // currentGroup is set only by a named row, so the first grid row must carry a
                // column name or this line dereferences null.
                markCategory.SetField("groupID", Convert.ToInt32(currentGroup.Field<object>("groupID")));

                // カテゴリー使用の設定
                var isUsedInMarkCategory = Convert.ToBoolean(row.Field<object>("categoryIsUsed"));
                scannedDataEntity.SetIsUsed(Enums.Attribute.MarkCategory, currentGroupID, isUsedInMarkCategory);

                // 使用設定
                var markUnits = sheetInfoEntity.GetMarkUnitsInMarkCategory(currentGroupID);
                // Each unit's flag is read from the grid column named by its markValue in
                // SheetInfoEntity.
                foreach (var markUnit in markUnits)
                {
                    var markUnitID = Convert.ToInt32(markUnit.Field<object>("ID"));
                    var markValue = markUnit.Field<string>("markValue");
                    // An empty cell comes back as null and converts to false.
                    var usedInMarkUnit =  Convert.ToBoolean(row.Field<object>(markValue));
                    scannedDataEntity.SetIsUsed(Enums.Attribute.MarkUnit, markUnitID, usedInMarkUnit);
                }
            }
        }

        /// <summary>
        /// Builds one row per area (digit) of each group named markGroupName, or a single row per
        /// category for markArea, NW7 barcode and QR code read types.
        /// </summary>
        public static DataTable GetNumberColumnIsUsedTable(DataRow scannedDataPage, string markGroupName, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            var scannedDataPageID = Convert.ToInt32(scannedDataPage.Field<object>("scannedDataPageID"));
            var identifierValue = scannedDataPage.Field<string>("identifierValue");
            var markValues = sheetInfoEntity.GetMarkValueByIdentifierValue(identifierValue, markGroupName);
            var results = new DataTable();

            // カラム追加
            results.Columns.Add("columnName", typeof(String));
            results.Columns["columnName"].Caption = "列名";
            results.Columns["columnName"].DefaultValue = string.Empty;
            results.Columns.Add("digit", typeof(String));
            results.Columns["digit"].Caption = "桁";
            results.Columns["digit"].DefaultValue = string.Empty;
            results.Columns.Add("areaIsUsed", typeof(Boolean));
            results.Columns["areaIsUsed"].Caption = "使用";
            results.Columns["areaIsUsed"].DefaultValue = true;
            for (int i = 0; i < markValues.Length; i++)
            {
                var originalColumName = markValues[i];
                var tempColumnName = originalColumName;
                results.Columns.Add(tempColumnName, typeof(Boolean));
                results.Columns[tempColumnName].Caption = originalColumName;
                // Unlike the answer grid, mark-value cells default to false, so category rows and
                // units missing from an area show as unused.
                results.Columns[tempColumnName].DefaultValue = false;
            }

            var groupRows = scannedDataEntity.GetGroups(scannedDataPageID, markGroupName);
            foreach (var groupRow in groupRows)
            {
                var groupID = Convert.ToInt32(groupRow.Field<object>("groupID"));
                var groupIsUsed = scannedDataEntity.GetIsUsed(Enums.Attribute.Group, groupID);
                // Only the first category of each group is used; a group with no category makes
                // First throw InvalidOperationException.
                var markCategory = scannedDataEntity.GetMarkCategory(groupID).First();
                var markCategoryReadType = (Enums.ReadType)Convert.ToInt64(markCategory.Field<object>("readType"));
                switch (markCategoryReadType)
                {
                    case Enums.ReadType.markArea:
                    case Enums.ReadType.barcode_NW7:
                    case Enums.ReadType.qrcode:
                        var categoryID = Convert.ToInt32(markCategory.Field<object>("markCategoryID"));
                        var categoryIsUsed = scannedDataEntity.GetIsUsed(Enums.Attribute.MarkCategory, categoryID);
                        var newRow = results.NewRow();
                        newRow.SetField("columnName", markCategory.Field<string>("displayName"));
                        // Category-level rows have no digit and leave every mark-value cell at its
                        // default.
                        newRow.SetField("areaIsUsed", categoryIsUsed.ToString());
                        results.Rows.Add(newRow);
                        break;
                    default:
                        var areas = sheetInfoEntity.GetMarkAreas(Convert.ToInt32(markCategory.Field<object>("markCategoryID")));
                        // Digits are numbered from 1 and only the first area row carries the name;
                        // three areas give rows "1", "2" and "3" under one name.
                        for (int i = 0; i < areas.Length; i++)
                        {
                            var area = areas[i];
                            var areaID = Convert.ToInt32(area.Field<object>("ID"));
                            var newRow1 = results.NewRow();
                            if (i == 0)
                            {
                                newRow1.SetField("columnName", markCategory.Field<string>("displayName"));
                            }
                            newRow1.SetField("digit", (i + 1).ToString());
                            var areaIsUsed = scannedDataEntity.GetIsUsed(Enums.Attribute.MarkArea, areaID);
                            newRow1.SetField("areaIsUsed", areaIsUsed.ToString());

                            var markUnits = sheetInfoEntity.GetMarkUnits(areaID);
                            foreach (var markUnit in markUnits)
                            {
                                var markUnitID = Convert.ToInt32(markUnit.Field<object>("ID"));
                                var markUnitIsUsed = scannedDataEntity.GetIsUsed(Enums.Attribute.MarkUnit, markUnitID);
                                var markValue = markUnit.Field<string>("markValue");
                                newRow1.SetField(markValue, markUnitIsUsed.ToString());
                            }
                            results.Rows.Add(newRow1);
                        }
                        break;
                }
            }
            return results;
        }

        public static bool GetIsDigitalMarkFromMarkGroupName(DataRow scannedDataPage, string markGroupName, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            // Decides from the first category of the first group named markGroupName whether its
            // readType is digitalMark.
            bool r = false;
            var scannedDataPageID = Convert.ToInt32(scannedDataPage.Field<object>("scannedDataPageID"));
            var groupRows = scannedDataEntity.GetGroups(scannedDataPageID, markGroupName);
            // An empty group list makes this index throw IndexOutOfRangeException.
            var groupID = Convert.ToInt32(groupRows[0].Field<object>("groupID"));
            var groupIsUsed = scannedDataEntity.GetIsUsed(Enums.Attribute.Group, groupID);
            var markCategory = scannedDataEntity.GetMarkCategory(groupID).First();
            // Field<long> requires readType to be stored as Int64, or it throws
            // InvalidCastException.
            if (markCategory != null && Convert.ToInt32(markCategory.Field<long>("readType")) == (int)Enums.ReadType.digitalMark)
            {
                r = true;
            }
            return r;
        }


        /// <summary>
        /// Walks the groups in the same order as GetNumberColumnIsUsedTable and consumes grid rows
        /// by position, one per category-level group or one per area otherwise.
        /// </summary>
        public static void SetNumberValueControlToEntity(ref ScannedDataEntity scannedDataEntity, DataTable dataTable, DataRow scannedDataPage, SheetInfoEntity sheetInfoEntity, string markGroupName)
        {
            var scannedDataPageID = Convert.ToInt32(scannedDataPage.Field<object>("scannedDataPageID"));
            var groupRows = scannedDataEntity.GetGroups(scannedDataPageID, markGroupName);
            // dataTableIndex is the first grid row belonging to the current group; for a
            // category-level group followed by a three-area group, rows 0 and 1 to 3 are used and
            // the index ends at 4.
            var dataTableIndex = 0;

            foreach (var groupRow in groupRows)
            {
                var groupID = Convert.ToInt32(groupRow.Field<object>("groupID"));
                var markCategory = scannedDataEntity.GetMarkCategory(groupID).First();
                var markCategoryID = Convert.ToInt32(markCategory.Field<object>("markCategoryID"));
                var markCategoryReadType = (Enums.ReadType)Convert.ToInt64(markCategory.Field<object>("readType"));
                switch (markCategoryReadType)
                {
                    case Enums.ReadType.markArea:
                    case Enums.ReadType.barcode_NW7:
                    case Enums.ReadType.qrcode:
                        var categoryRow = dataTable.Rows[dataTableIndex];
                        var categoryIsUsed = Convert.ToBoolean(categoryRow.Field<object>("areaIsUsed"));
                        scannedDataEntity.SetIsUsed(Enums.Attribute.MarkCategory, markCategoryID, categoryIsUsed);
                        dataTableIndex++;
                        break;
                    default:
                        var areas = sheetInfoEntity.GetMarkAreas(Convert.ToInt32(markCategory.Field<object>("markCategoryID")));
                        // A category counts as used if any of its areas is used; when every area
                        // is off, the category is turned off too.
                        var markCategoryIsUsed = false;
                        for (int i = 0; i < areas.Length; i++)
                        {
                            var area = areas[i];
                            var areaID = Convert.ToInt32(area.Field<object>("ID"));
                            // The grid must hold at least as many rows as the walk consumes, or
                            // Rows throws IndexOutOfRangeException.
                            var areaRow = dataTable.Rows[i + dataTableIndex];
                            var areaIsUsed = Convert.ToBoolean(areaRow.Field<object>("areaIsUsed"));
                            scannedDataEntity.SetIsUsed(Enums.Attribute.MarkArea, areaID, areaIsUsed);
                            if (areaIsUsed) markCategoryIsUsed = true;

                            var markUnits = sheetInfoEntity.GetMarkUnits(areaID);
                            foreach (var markUnit in markUnits)
                            {
                                var markUnitID = Convert.ToInt32(markUnit.Field<object>("ID"));
                                var markValue = markUnit.Field<string>("markValue");
                                // Each unit's flag is read from the area row's column named by its
                                // markValue, and an empty cell converts to false.
                                var markUnitIsUsed = Convert.ToBoolean(areaRow.Field<object>(markValue));
                                scannedDataEntity.SetIsUsed(Enums.Attribute.MarkUnit, markUnitID, markUnitIsUsed);
                            }
                        }
                        scannedDataEntity.SetIsUsed(Enums.Attribute.MarkCategory, markCategoryID, markCategoryIsUsed);
                        // Moving the index past every area row keeps the next group aligned with
                        // its own rows.
                        dataTableIndex += areas.Length;
                        break;
                }
            }
        }
    }
}
