/*
 * Answers lookups against the sheet-definition DataTables that the partial class holds. The
 * mark-value queries follow ID links from sheet and sheetPage through markCategory and markArea to
 * markUnit, sort the units by orderNumber and return distinct markValue strings. The part queries
 * select markCategory rows for one sheetPageID by their markGroupType flags, then reach part rows
 * through mapMarkCategoryPart. The max-ID and option-value helpers return 0 or a next number, so
 * callers can build new rows. Every method reads the shared tables, which must be loaded first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Definition
{
    public partial class SheetInfoEntity
    {
        // The table properties (sheet, sheetPage, ... optionValue) are declared once, in SheetInfoEntity.cs.


        /// <summary>
        /// 依correctType回傳markValue的array
        /// </summary>
        /// <param name="correctType"></param>
        /// <returns></returns>
        public string[] GetMarkValue(Enums.CorrectType correctType)
        {
            // Chain is category, area, unit, joined on ID and markCategoryID, then ID and
            // markAreaID. A category with no areas, or an area with no units, adds nothing.
            // Field<Int64> throws if an ID column holds DBNull or a non-Int64 value.
            var totalMarks =
                markCategory.AsEnumerable()
                    .Where(category => category.Field<Int64>("correctType") == (int)correctType)
                    .Join(
                        markArea.AsEnumerable(),
                        category => category.Field<Int64>("ID"),
                        area => area.Field<Int64>("markCategoryID"),
                        (category, area) => new {category, area}
                    )
                    .Join(
                        markUnit.AsEnumerable(),
                        c => c.area.Field<Int64>("ID"),
                        unit => unit.Field<Int64>("markAreaID"),
                        (c, unit) => new {c.category, c.area, unit}
                    ).OrderBy(c => c.unit.Field<Int64>("orderNumber"))
                    .Select(c => c.unit.Field<String>("markValue"));
            // Distinct keeps each markValue string once, so a value shared by several units is not
            // repeated. For example, units with orderNumber 1, 2 and 3 holding "A", "B" and "A"
            // give two entries. When nothing matches, the result is an empty array, not null.
            return totalMarks.Distinct().ToArray();
        }


        /// <summary>
        /// 依sheetType,組別 回傳map值的array
        /// </summary>
        /// <param name="sheetType"></param>
        /// <param name="markGroupName"></param>
        /// <returns></returns>
        public string[] GetMarkValueBySheetType(string sheetType,string markGroupName)
        {
            // Same unit chain as GetMarkValue, but it starts from sheet rows whose type equals
            // sheetType, then goes through sheetPage. Only categories whose markGroupName matches
            // exactly are kept, so the values of every page of every matching sheet are merged.
            var totalMarks = sheet
                .AsEnumerable().Where(sheet => sheet.Field<string>("type") == sheetType)
                .Join(
                    sheetPage.AsEnumerable(),
                    sheet => sheet.Field<Int64>("ID"),
                    sheetPage => sheetPage.Field<Int64>("sheetID"),
                    (sheet,sheetPage) => new{sheet,sheetPage}
                ).Join(
                    markCategory.AsEnumerable(),
                    c => c.sheetPage.Field<Int64>("ID"),
                    category => category.Field<Int64>("sheetPageID"),
                    (c,category) => new{c.sheet,c.sheetPage,category}
                )
                .Where(c => c.category.Field<string>("markGroupName") == markGroupName)
                .Join(
                    markArea.AsEnumerable(),
                    c => c.category.Field<Int64>("ID"),
                    area => area.Field<Int64>("markCategoryID"),
                    (c, area) => new { c.sheet, c.sheetPage, c.category,area})
                .Join(
                        markUnit.AsEnumerable(),
                        c => c.area.Field<Int64>("ID"),
                        unit => unit.Field<Int64>("markAreaID"),
                        (c, unit) => new { c.sheet, c.sheetPage, c.category, c.area, unit }
                    ).OrderBy(c => c.unit.Field<Int64>("orderNumber"))
                    .Select(c => c.unit.Field<String>("markValue"));
            // A markValue that appears on several pages or sheets is returned once.
            return totalMarks.Distinct().ToArray();
        }

        /// <summary>
        /// 依identifier,組別 回傳map值的array
        /// </summary>
        /// <param name="identifierValue"></param>
        /// <param name="markGroupName"></param>
        /// <returns></returns>
        public string[] GetMarkValueByIdentifierValue(string identifierValue, string markGroupName)
        {
            // Starts from sheetPage rows whose identifier equals identifierValue, so more than one
            // page can contribute if identifiers repeat. A null identifierValue only matches rows
            // whose identifier is DBNull.
            var totalMarks = 
                sheetPage.AsEnumerable()
                .Where(sheetPage => sheetPage.Field<String>("identifier") == identifierValue)
                .Join(
                    markCategory.AsEnumerable(),
                    sheetPage => sheetPage.Field<Int64>("ID"),
                    category => category.Field<Int64>("sheetPageID"),
                    (sheetPage, category) => new {sheetPage,category}
                )
                .Where(c=>c.category.Field<string>("markGroupName") == markGroupName)
                .Join(
                    markArea.AsEnumerable(),
                    c=>c.category.Field<Int64>("ID"),
                    area => area.Field<Int64>("markCategoryID"),
                    (c,area) => new {c.sheetPage,c.category,area}
                )
                .Join(
                        markUnit.AsEnumerable(),
                        c => c.area.Field<Int64>("ID"),
                        unit => unit.Field<Int64>("markAreaID"),
                        (c, unit) => new { c.sheetPage, c.category, c.area, unit }
                    ).OrderBy(c => c.unit.Field<Int64>("orderNumber"))
                    .Select(c => c.unit.Field<String>("markValue"));
            // The ordering comes from orderNumber only, so units from different categories with
            // the same orderNumber are mixed together.
            return totalMarks.Distinct().ToArray();
        }

        /// <summary>
        /// 取出mu資料表內最大ID
        /// </summary>
        /// <returns></returns>
        public Int64 getMaxIDToMarkUnit()
        {
            Int64 result = 0;
            if(markUnit !=null)
            {
                // Compute returns DBNull when the table has no rows. For IDs 3 and 7 it returns 7;
                // for an empty table the result stays 0.
                object maxUnitID = markUnit.Compute("Max(ID)",null);
                // The cast to Int64 assumes the ID column is Int64. Any other column type would
                // make this unboxing throw.
                if (maxUnitID != DBNull.Value) result = (Int64)maxUnitID;
            }
            return result;
        }

        public DataRow GetPart(int partId)
        {
            string partFinder = "ID = " + partId;
            // Select returns an empty array when no row has that ID, and indexing it with [0] then
            // throws.
            return part.Select(partFinder)[0];
        }

        /// <summary>
        /// 取出part資料表內最大ID
        /// </summary>
        /// <returns></returns>
        public Int64 getMaxIDToPart()
        {
            Int64 result = 0;
            if (part != null)
            {
                // Same rule as for markUnit: an empty table, or a null one, yields 0.
                object maxPartID = part.Compute("Max(ID)", null);
                if (maxPartID != DBNull.Value) result = (Int64)maxPartID;
            }
            return result;
        }

        /// <summary>
        /// 依markGroupType取得part的DataRow
        /// </summary>
        /// <param name="targetSheetPageID"></param>
        /// <param name="MarkGroupType"></param>
        /// <returns></returns>
        public IEnumerable<DataRow> GetPartsToTargetCategoryType(int targetSheetPageID,Enums.MarkGroupType MarkGroupType)
        {
            // markGroupType is read as Object and parsed through ToString, so the column can be
            // any numeric type. The test is exact equality with the whole flag value, so a
            // category carrying extra flag bits does not match.
            var result =
                markCategory.AsEnumerable()
                    .Where(
                        category =>
                            (Int32)MarkGroupType == int.Parse((category.Field<Object>("markGroupType").ToString()))
                            && category.Field<Int64>("sheetPageID") == targetSheetPageID).Join(
                        mapMarkCategoryPart.AsEnumerable(),
                        category => category.Field<Int64>("ID"),
                        mapCtoP => mapCtoP.Field<Int64>("markCategoryID"),
                        (category, mapCtoP) => new {category, mapCtoP})
                    .Join(
                        part.AsEnumerable(),
                        c => c.mapCtoP.Field<Int64>("partID"),
                        part => part.Field<Int64>("ID"),
                        (c, part) => (part));
            // Distinct compares DataRow references, so a part linked to several matching
            // categories is returned once.
            return result.Distinct();
        }

        public DataRow GetFrameLessgradeClassNumbePartDr(int pageNumber, int partID, int sheetPageID)
        {
            // Each call runs the whole category-to-part join for the page, then filters by ID. The
            // result is null when partID is not among the page's gradeClassNumber parts.
            var partDrs = this.GetPartsToTargetCategoryType(sheetPageID, Enums.MarkGroupType.gradeClassNumber);
            return partDrs.AsEnumerable().Where(r => r.Field<Int64>("ID") == partID).FirstOrDefault();
        }


        /// <summary>
        /// Returns every part mapped to the page's gradeClassNumber categories.
        /// </summary>
        public IEnumerable<DataRow> GetFrameLessgradeClassNumbePartDr(int pageNumber, int sheetPageID)
        {
            return this.GetPartsToTargetCategoryType(sheetPageID, Enums.MarkGroupType.gradeClassNumber);
        }
        public IEnumerable<DataRow> GetFrameLessCategoryScorePartDr(int pageNumber, int sheetPageID)
        {
            return this.GetPartsToTargetCategoryType(sheetPageID, Enums.MarkGroupType.gradeClassNumber);
        }
        /// <summary>
        /// 依MarkGroupType 取得指定的part
        /// </summary>
        /// <param name="targetSheetPageID"></param>
        /// <param name="MarkGroupType"></param>
        /// <returns></returns>
        public IEnumerable<DataRow> GetPartsToCategoryScoreArea(int targetSheetPageID,Enums.MarkGroupType MarkGroupType)
        {
            // The body matches GetPartsToTargetCategoryType: exact markGroupType equality on one
            // sheet page, then mapping rows, then distinct part rows.
            var result =
                markCategory.AsEnumerable()
                    .Where(
                        category =>
                            (Int32)MarkGroupType == int.Parse((category.Field<Object>("markGroupType").ToString()))
                            && category.Field<Int64>("sheetPageID") == targetSheetPageID).Join(
                        mapMarkCategoryPart.AsEnumerable(),
                        category => category.Field<Int64>("ID"),
                        mapCtoP => mapCtoP.Field<Int64>("markCategoryID"),
                        (category, mapCtoP) => new {category, mapCtoP})
                    .Join(
                        part.AsEnumerable(),
                        c => c.mapCtoP.Field<Int64>("partID"),
                        part => part.Field<Int64>("ID"),
                        (c, part) => (part));
            return result.Distinct();
        }

        /// <summary>
        /// 取出為 key 的題目
        /// </summary>
        /// <param name="targetSheetPageID"></param>
        /// <returns></returns>
        public IEnumerable<DataRow> GetPartsIsKey(int targetSheetPageID)
        {
            // Selects key parts by bit tests rather than by equality.
            var result =
                markCategory.AsEnumerable()
                    .Where(
                        category =>
                        {
                            var markGroupType = int.Parse((category.Field<Object>("markGroupType").ToString()));
                            // The number bit must be set, and the freeField and answer bits must
                            // both be clear. A category flagged number and answer is therefore
                            // excluded, while one flagged number and other bits is kept.
                            return ((markGroupType & (Int32)Enums.MarkGroupType.number) == (Int32)Enums.MarkGroupType.number)
                                    && ((markGroupType & (Int32)Enums.MarkGroupType.freeField) != (Int32)Enums.MarkGroupType.freeField)
                                    && ((markGroupType & (Int32)Enums.MarkGroupType.answer) != (Int32)Enums.MarkGroupType.answer)
                                    && category.Field<Int64>("sheetPageID") == targetSheetPageID;
                        }).Join(
                        mapMarkCategoryPart.AsEnumerable(),
                        category => category.Field<Int64>("ID"),
                        mapCtoP => mapCtoP.Field<Int64>("markCategoryID"),
                        (category, mapCtoP) => new { category, mapCtoP })
                    .Join(
                        part.AsEnumerable(),
                        c => c.mapCtoP.Field<Int64>("partID"),
                        part => part.Field<Int64>("ID"),
                        (c, part) => (part));
            return result.Distinct();
        }


        /// <summary>
        /// 依MarkGroupType 轉換ver oracle取得指定的part
        /// </summary>
        /// <param name="targetSheetPageID"></param>
        /// <param name="MarkGroupType"></param>
        /// <returns></returns>
        public IEnumerable<DataRow> GetPartsToTargetCategoryType_convert(int targetSheetPageID,Enums.MarkGroupType MarkGroupType)
        {
            // (v & mask) == v holds when every bit of the category's value is also in
            // MarkGroupType. With mask 5 (binary 101), values 5, 4 and 1 pass, 2 fails, and 0
            // always passes. Convert.ToInt32 accepts decimal and other numeric column types.
            var result =
                markCategory.AsEnumerable()
                    .Where(
                        category =>
                            (Convert.ToInt32(category.Field<object>("markGroupType")) & (Int32) MarkGroupType)
                                == Convert.ToInt32(category.Field<object>("markGroupType")) &&
                            category.Field<Int64>("sheetPageID") == targetSheetPageID).Join(
                        mapMarkCategoryPart.AsEnumerable(),
                        category => category.Field<Int64>("ID"),
                        mapCtoP => mapCtoP.Field<Int64>("markCategoryID"),
                        (category, mapCtoP) => new {category, mapCtoP})
                    .Join(
                        part.AsEnumerable(),
                        c => c.mapCtoP.Field<Int64>("partID"),
                        part => part.Field<Int64>("ID"),
                        (c, part) => (part));
            return result.Distinct();
        }

        public IEnumerable<DataRow> GetParts(IEnumerable<long> partIDs)
        {
            // partIDs is scanned once for each part row, so a lazily built sequence is
            // re-enumerated that many times. An empty partIDs gives an empty result.
            var result = part.AsEnumerable().Where(part => partIDs.Contains(part.Field<long>("ID")));
            return result.Distinct();
        }

        /// <summary>
        /// 取得mapMarkCategoryParts
        /// </summary>
        /// <param name="markCategoryId"></param>
        /// <returns></returns>
        public DataRow[] GetMapMarkCategoryParts(int markCategoryId)
        {
            // Returns an empty array when the category has no mapping rows. The filter is built
            // from an int, so it is always a plain numeric comparison.
            string mapMarkCategoryPartFinder = "markCategoryId = " + markCategoryId;
            return mapMarkCategoryPart.Select(mapMarkCategoryPartFinder);
        }

        /// <summary>
        /// 取得 mapSheetPageAdjustPoint
        /// </summary>
        /// <param name="sheetPageID"></param>
        /// <returns></returns>
        public DataRow[] GetMapSheetPageAdjustPoint(int sheetPageID)
        {
            // Returns all adjust-point mapping rows of the page, or an empty array.
            string mapSheetPageAdjustPointFinder = "sheetPageID = " + sheetPageID;
            return mapSheetPageAdjustPoint.Select(mapSheetPageAdjustPointFinder);
        }

        public Int32 GenerateOptionValueID()
        {
            // DefaultIfEmpty makes an empty table give 0, so the first ID is 1; existing IDs 4 and
            // 9 give 10. A DBNull optionValueID throws in Field<long>.
            return optionValue.AsEnumerable().Select(row => (int)row.Field<long>("optionValueID")).DefaultIfEmpty().Max() + 1;
        }

        public DataRow GetNewOptionValueRow()
        {
            // NewRow only builds a detached row with the table's columns. It does not fill
            // optionValueID, and the row is not in the table until the caller adds it to
            // optionValue.Rows.
            return optionValue.NewRow();
        }
    }
}
