/*
 * Builds ordered, duplicate-free lists of group display names from the in-memory scannedDataSet
 * and supplies the next image file ID from the database. The four name methods share one pipeline:
 * optionally filter Groups by isKey, keep groups that have at least one MarkCategory row, join
 * each group to its ScannedDataPage row, keep groups whose page has an ImageFile row, sort,
 * project displayName and remove repeats. They differ only in which categories count (all of them,
 * or those GetIsUsed reports as used) and in an optional bit test on the first category's
 * markGroupType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using CommonXDAO;

namespace Definition
{
    // 取り込んだスキャンデータのデータベース実体
    public partial class ScannedDataEntity : IGettableNumberSetting
    {
        /// <summary>
        /// A null isKey applies no key filter; otherwise only groups whose isKey value converts to
        /// that boolean are kept. The GroupJoin followed by Count() &gt; 0 works as an existence
        /// check, so a group with no MarkCategory row never appears.
        /// </summary>
        public string[] GetColumnDisplayNamesAns(bool? isKey = null)
        {
            var ds = scannedDataSet;
            // The inner Join drops groups whose scannedDataPageID has no ScannedDataPage row, and
            // yields one row per match when several page rows share that ID.
            var columns = ds.Tables["Groups"].AsEnumerable()
                .Where(gp => isKey.HasValue ? Convert.ToBoolean(gp.Field<object>("isKey")) == isKey : true)
                .GroupJoin(
                    ds.Tables["MarkCategory"].AsEnumerable(),
                    gp => gp.Field<Int64>("groupID"),
                    category => category.Field<Int64>("groupID"),
                    (gp, categories) => new { gp, categories }
                )
                .Where(c => c.categories.Count() > 0)
                .Join(
                    ds.Tables["ScannedDataPage"].AsEnumerable(),
                    c => c.gp.Field<Int64>("scannedDataPageID"),
                    scannedDataPage => scannedDataPage.Field<Int64>("scannedDataPageID"),
                    (c, scannedDataPage) => new { c, scannedDataPage }
                )
                .Where(c => {
                    // The whole ImageFile table is scanned once for each candidate group, so the
                    // cost grows with the number of groups times the number of image rows.
                    return ds.Tables["ImageFile"].AsEnumerable()
                        .Where(bmp => bmp.Field<Int64>("scannedDataPageID") == c.c.gp.Field<Int64>("scannedDataPageID"))
                        .Count() > 0;
                })
                .OrderBy(c => c.c.gp.Field<Int64>("orderNumber"))
                .ThenBy(c => c.scannedDataPage.Field<Int64>("scannedDataPageID"))
                .ThenBy(c => c.c.gp.Field<Int64>("groupID"))
                .Select(c => c.c.gp.Field<string>("displayName"));
            // Groups that share a displayName collapse into one entry, e.g. the same label on two
            // pages yields a single name.
            return columns.Distinct().ToArray();
        }

        /// <summary>
        /// Excludes a group when its first category's markGroupType shares any bit with
        /// withoutMarkGroupType; e.g. a type of 6 against a mask of 4 gives 6 &amp; 4 = 4, so that
        /// group is dropped. Only the first category in the GroupJoin result is tested. The
        /// declared return type is IEnumerable, but the value is materialised as an array.
        /// </summary>
        public IEnumerable<string> GetColumnDisplayNamesAns_MarkGroupType(bool? isKey = null, Enums.MarkGroupType withoutMarkGroupType= Enums.MarkGroupType.none)
        {
            var ds = scannedDataSet;
            var columns = ds.Tables["Groups"].AsEnumerable()
                .Where(gp => isKey.HasValue ? Convert.ToBoolean(gp.Field<object>("isKey")) == isKey : true)
                .GroupJoin(
                    ds.Tables["MarkCategory"].AsEnumerable(),
                    gp => gp.Field<Int64>("groupID"),
                    category => category.Field<Int64>("groupID"),
                    (gp, categories) => new { gp, categories }
                )
                .Where(c => c.categories.Count() > 0)
                .Where(c => (Convert.ToInt64(c.categories.First().Field<object>("markGroupType")) & (long)withoutMarkGroupType) == 0)
                .Join(
                    ds.Tables["ScannedDataPage"].AsEnumerable(),
                    c => c.gp.Field<Int64>("scannedDataPageID"),
                    scannedDataPage => scannedDataPage.Field<Int64>("scannedDataPageID"),
                    (c, scannedDataPage) => new { c, scannedDataPage }
                )
                .Where(c => {
                    return ds.Tables["ImageFile"].AsEnumerable()
                        .Where(bmp => bmp.Field<Int64>("scannedDataPageID") == c.c.gp.Field<Int64>("scannedDataPageID"))
                        .Count() > 0;
                })
                .OrderBy(c => c.c.gp.Field<Int64>("orderNumber"))
                .ThenBy(c => c.scannedDataPage.Field<Int64>("scannedDataPageID"))
                .ThenBy(c => c.c.gp.Field<Int64>("groupID"))
                .Select(c => c.c.gp.Field<string>("displayName"));
            return columns.Distinct().ToArray();
        }

        /// <summary>
        /// Only categories that GetIsUsed reports as used take part in the join, so a group whose
        /// categories are all unused falls out at the Count() &gt; 0 check. Each markCategoryID is
        /// converted to int before the lookup.
        /// </summary>
        public string[] GetUsedColumnDisplayNames(bool? isKey = null)
        {
            var ds = scannedDataSet;
            var columns = ds.Tables["Groups"].AsEnumerable()
                .Where(gp => isKey.HasValue ? Convert.ToBoolean(gp.Field<object>("isKey")) == isKey : true)
                .GroupJoin(
                    ds.Tables["MarkCategory"].AsEnumerable()
                        .Where(r => GetIsUsed(Enums.Attribute.MarkCategory, Convert.ToInt32(r.Field<object>("markCategoryID")))),
                    gp => gp.Field<Int64>("groupID"),
                    category => category.Field<Int64>("groupID"),
                    (gp, categories) => new { gp, categories }
                )
                .Where(c => c.categories.Count() > 0)
                .Join(
                    ds.Tables["ScannedDataPage"].AsEnumerable(),
                    c => c.gp.Field<Int64>("scannedDataPageID"),
                    scannedDataPage => scannedDataPage.Field<Int64>("scannedDataPageID"),
                    (c, scannedDataPage) => new { c, scannedDataPage }
                )
                .Where(c => {
                    return ds.Tables["ImageFile"].AsEnumerable()
                        .Where(bmp => bmp.Field<Int64>("scannedDataPageID") == c.c.gp.Field<Int64>("scannedDataPageID"))
                        .Count() > 0;
                })
                .OrderBy(c => c.c.gp.Field<Int64>("orderNumber"))
                .ThenBy(c => c.scannedDataPage.Field<Int64>("scannedDataPageID"))
                .ThenBy(c => c.c.gp.Field<Int64>("groupID"))
                .Select(c => c.c.gp.Field<string>("displayName"));
            return columns.Distinct().ToArray();
        }

        /// <summary>
        /// Unlike the withoutMarkGroupType test, this keeps a group only when the first used
        /// category's markGroupType shares at least one bit with targetGroupType; e.g. a type of 6
        /// against a target of 2 gives 6 &amp; 2 = 2, which is kept.
        /// </summary>
        public string[] GetUsedColumnDisplayNames_TargetGroupType(Enums.MarkGroupType targetGroupType, bool? isKey = null)
        {
            var ds = scannedDataSet;
            // Same filtering and ordering as GetUsedColumnDisplayNames, plus a filter on the target mark group type.
            var columns = ds.Tables["Groups"].AsEnumerable()
                .Where(gp => isKey.HasValue ? Convert.ToBoolean(gp.Field<object>("isKey")) == isKey : true)
                .GroupJoin(
                    ds.Tables["MarkCategory"].AsEnumerable()
                        .Where(r => GetIsUsed(Enums.Attribute.MarkCategory, Convert.ToInt32(r.Field<object>("markCategoryID")))),
                    gp => gp.Field<Int64>("groupID"),
                    category => category.Field<Int64>("groupID"),
                    (gp, categories) => new { gp, categories }
                )
                .Where(c => c.categories.Count() > 0)
                .Where(c => (Convert.ToInt64(c.categories.First().Field<object>("markGroupType")) & (long)targetGroupType) != 0)
                .Join(
                    ds.Tables["ScannedDataPage"].AsEnumerable(),
                    c => c.gp.Field<Int64>("scannedDataPageID"),
                    scannedDataPage => scannedDataPage.Field<Int64>("scannedDataPageID"),
                    (c, scannedDataPage) => new { c, scannedDataPage }
                )
                .Where(c => {
                    // A group passes only if its page has at least one ImageFile row, the same
                    // image check used by the other methods.
                    return ds.Tables["ImageFile"].AsEnumerable()
                        .Where(bmp => bmp.Field<Int64>("scannedDataPageID") == c.c.gp.Field<Int64>("scannedDataPageID"))
                        .Count() > 0;
                })
                .OrderBy(c => c.c.gp.Field<Int64>("orderNumber"))
                .ThenBy(c => c.scannedDataPage.Field<Int64>("scannedDataPageID"))
                .ThenBy(c => c.c.gp.Field<Int64>("groupID"))
                .Select(c => c.c.gp.Field<string>("displayName"));
            return columns.Distinct().ToArray();
        }

        /// <summary>
        /// Returns one more than the highest image file ID the DAO reports, and disposes the DAO
        /// when the method returns. Nothing is written, so two calls made before a new image is
        /// stored return the same number. Because the method is virtual, a subclass can replace
        /// this lookup.
        /// </summary>
        public virtual int GetImageFileID()
        {
            using (var dao = new ScannedDataDAO(connectionString, targetDBType, false))
            {
                return dao.GetImageFileMaxIdNumber() + 1;
            }
        }

    }
}
