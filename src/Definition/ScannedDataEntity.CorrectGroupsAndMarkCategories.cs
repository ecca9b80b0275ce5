/*
 * Reads and edits rows of the in-memory DataSet held in scannedDataSet, spanning its Groups,
 * CorrectGroup, MarkCategory, OptionValue and ImageFile tables. Most methods are LINQ to DataSet
 * queries that join these tables on groupID, correctGroupID, scannedDataPageID or targetID.
 * Results are turned into arrays or lists before they are returned, so later table edits do not
 * change a result already handed out. To create a row, take it from GetNewGroupRow or
 * GetNewCorrectGroupRow, give it an ID from the matching Generate method, and pass it to the
 * matching Add method; NewRow alone leaves the row detached from the table. The isKey flag is
 * stored as the text "True" or "False" and read back with bool.Parse.
 */
using System.Data;
using System.Linq;

namespace Definition
{
    public partial class ScannedDataEntity : IGettableNumberSetting
    {
        /// <summary>
        /// The int page ID is widened to long for the comparison; matching rows come back sorted by
        /// orderNumber.
        /// </summary>
        public System.Data.DataRow[] GetGroupsByCategoryDisplayName(int scannedDataPageID, string markCategoryDisplayName)
        {
            var rows = scannedDataSet.Tables["Groups"].AsEnumerable()
                .Where(gp => gp.Field<long>("scannedDataPageID") == scannedDataPageID && gp.Field<string>("markCategoryDisplayName") == markCategoryDisplayName)
                .OrderBy(gp => gp.Field<long>("orderNumber"));
            return rows.ToArray();
        }

        public System.Collections.Generic.IEnumerable<System.Data.DataRow> GetGroups(string displayName)
        {
            var r = scannedDataSet.Tables["Groups"].AsEnumerable().Where(x => x.Field<string>("displayName").ToString() == displayName);
            return r.ToList();
        }

        /// <summary>
        /// GetGroup supplies the row whose correctGroupID picks the set; when
        /// GetGroupsByCorrectGroup returns nothing (for example, usedOnly is true and none of the
        /// linked categories is in use), the caller still gets a one-row array holding this group.
        /// </summary>
        public System.Data.DataRow[] GetGroupsSameCorretGroup(int groupID, bool usedOnly = false)
        {
            System.Data.DataRow groupRow = GetGroup(groupID);

            // 元となる訂正データの取得
            int correctGroupID = (int)groupRow.Field<long>("correctGroupID");

            // このグループと同じ訂正データを使用しているグループの取得
            var groupsInSameCorrectGroup = GetGroupsByCorrectGroup(correctGroupID, usedOnly);

            // このグループの訂正データを使用しているグループがなかったなら、自分自身を返す
            if (groupsInSameCorrectGroup.Length == 0)
            {
                groupsInSameCorrectGroup = new System.Data.DataRow[] { groupRow };
            }

            return groupsInSameCorrectGroup;
        }

        public System.Data.DataRow[] GetGroupsByCorrectGroup(int correctGroupID, bool usedOnly = false)
        {
            System.Collections.Generic.IEnumerable<System.Data.DataRow> groupsBelongToMarkCategory;
            // With usedOnly set, only groups joined to a MarkCategory row that GetIsUsed reports
            // as used are kept; a group with two such categories appears twice. Both join keys go
            // through Convert.ToInt64, so int and long column values compare equal.
            if (usedOnly)
            {
                groupsBelongToMarkCategory = scannedDataSet.Tables["Groups"].AsEnumerable()
                .Join(scannedDataSet.Tables["MarkCategory"].AsEnumerable().Where(r => GetIsUsed(Enums.Attribute.MarkCategory, System.Convert.ToInt32(r.Field<object>("markCategoryID")))), gp => System.Convert.ToInt64(gp.Field<object>("groupID")), category => System.Convert.ToInt64(category.Field<object>("groupID")), (gp, category) => gp);

            }
            else
            {
                groupsBelongToMarkCategory = scannedDataSet.Tables["Groups"].AsEnumerable();
            }

            // Groups are joined to CorrectGroup before filtering, so a group is returned only if a
            // CorrectGroup row with its ID exists; duplicate CorrectGroup rows for one ID repeat
            // the groups.
            var r = scannedDataSet.Tables["CorrectGroup"].AsEnumerable()
            .Join(groupsBelongToMarkCategory, correctGroup => correctGroup.Field<long>("correctGroupID"), gp => gp.Field<long>("correctGroupID"), (correctGroup, gp) => new { correctGroup, gp })
            .Where(c => c.correctGroup.Field<long>("correctGroupID") == correctGroupID)
            .Select(c => c.gp);

            return r.ToArray();
        }

        /// <summary>
        /// Self-join through CorrectGroup: the given group leads to its correctGroupID, which leads
        /// to every group sharing it, the given group included. An unknown groupID or a missing
        /// CorrectGroup row gives an empty array.
        /// </summary>
        public System.Data.DataRow[] GetGroupsInSameCorrectGroup(int groupID)
        {
            var r =
                scannedDataSet.Tables["Groups"].AsEnumerable().Where(gp1 => gp1.Field<long>("groupID") == groupID)
                .Join(scannedDataSet.Tables["CorrectGroup"].AsEnumerable(),
                gp1 => gp1.Field<long>("correctGroupID"), correctGroup => correctGroup.Field<long>("correctGroupID"),
                (gp1, correctGroup) => new { gp1 = gp1, correctGroup = correctGroup })
                .Join(scannedDataSet.Tables["Groups"].AsEnumerable(),
                c => c.correctGroup.Field<long>("correctGroupID"), gp2 => gp2.Field<long>("correctGroupID"),
                (c, gp2) => gp2);

            return r.ToArray();
        }

        public System.Data.DataRow[] GetGroupsInSameKintaiSheetGroup(int groupID)
        {
            // The group's own OptionValue row must have attribute Group and optionName
            // "kintaiSheetGroup". Every other "kintaiSheetGroup" row with the same optionValue
            // text is then found, and its targetID is mapped back to a group. Example: if groups 3
            // and 7 both have the value "A", calling with 3 returns rows 3 and 7.
            var r =
                scannedDataSet.Tables["Groups"].AsEnumerable().Where(gp1 => gp1.Field<long>("groupID") == groupID)
                .Join(scannedDataSet.Tables["OptionValue"].AsEnumerable(),
                gp1 => gp1.Field<long>("groupID"), kintaiSheetGroup1 => kintaiSheetGroup1.Field<long>("targetID"),
                (gp1, kintaiSheetGroup1) => new { gp1 = gp1, kintaiSheetGroup1 = kintaiSheetGroup1 })
                .Where(c => c.kintaiSheetGroup1.Field<long>("attribute") == (long)Enums.Attribute.Group && c.kintaiSheetGroup1.Field<string>("optionName") == "kintaiSheetGroup")
                .Join(scannedDataSet.Tables["OptionValue"].AsEnumerable(),
                c => c.kintaiSheetGroup1.Field<string>("optionValue"), kintaiSheetGroup2 => kintaiSheetGroup2.Field<string>("optionValue"),
                (c, kintaiSheetGroup2) => new { kintaiSheetGroup1 = c, kintaiSheetGroup2 = kintaiSheetGroup2 })
                .Where(c => c.kintaiSheetGroup2.Field<string>("optionName") == "kintaiSheetGroup")
                .Join(scannedDataSet.Tables["Groups"].AsEnumerable(),
                c => c.kintaiSheetGroup2.Field<long>("targetID"), gp2 => gp2.Field<long>("groupID"), (c, gp2) => gp2);

            return r.ToArray();
        }

        /// <summary>
        /// Returns the highest groupID plus one, or 1 when the table is empty; with IDs 1, 2 and 5
        /// the result is 6, so gaps are never reused. Count and Max each enumerate the table once.
        /// </summary>
        public virtual int GenerateGroupID()
        {
            var groupIDs = scannedDataSet.Tables["Groups"].AsEnumerable()
                .Select(row => (int)row.Field<long>("groupID"));

            if (groupIDs.Count() > 0)
                return groupIDs.Max() + 1;
            else
                return 1;
        }

        /// <summary>
        /// The row has the Groups schema but is not in the table until AddGroupRow adds it.
        /// </summary>
        public System.Data.DataRow GetNewGroupRow()
        {
            return scannedDataSet.Tables["Groups"].NewRow();
        }

        public virtual void AddGroupRow(System.Data.DataRow newRow)
        {
            scannedDataSet.Tables["Groups"].Rows.Add(newRow);
        }

        /// <summary>
        /// Returns one entry per matching group row, duplicates kept, in orderNumber order.
        /// </summary>
        public string[] GetMarkCategoryDisplayNames(Enums.CorrectType correctType)
        {
            var rows = scannedDataSet.Tables["Groups"].AsEnumerable().Where(row => row.Field<long>("correctType") == (int)correctType)
                .OrderBy(row => row.Field<long>("orderNumber"))
                .Select(row => row.Field<string>("markCategoryDisplayName"));
            return rows.ToArray();
        }

        public string[] GetMarkCategoryDisplayNames()
        {
            var rows = scannedDataSet.Tables["Groups"].AsEnumerable()
                .OrderBy(row => row.Field<long>("orderNumber"))
                .Select(row => row.Field<string>("markCategoryDisplayName"));
            return rows.ToArray();
        }

        /// <summary>
        /// 設定されている訂正タイプの配列を返します。
        /// </summary>
        /// <returns></returns>
        public Enums.CorrectType[] GetCorrectTypes()
        {
            // The stored number is cast to the enum without checking that it is a defined member.
            var correctTypes = scannedDataSet.Tables["Groups"].AsEnumerable()
                .OrderBy(groups => groups.Field<long>("orderNumber"))
                .Select(groups => (Enums.CorrectType)(int)groups.Field<long>("correctType"));
            return correctTypes.ToArray();
        }

        /// <summary>
        /// First throws InvalidOperationException when the group has no MarkCategory row; with
        /// several rows, only the first one from the Select result counts.
        /// </summary>
        public Enums.ReadType GetReadType(int groupID)
        {
            var markCategoryArray = GetMarkCategory(groupID);
            return (Enums.ReadType)(int)markCategoryArray.First().Field<long>("readType");
        }

        public Enums.MarkGroupType GetMarkGroupType(int groupID)
        {
            var markCategoryArray = GetMarkCategory(groupID);
            return (Enums.MarkGroupType)(int)markCategoryArray.First().Field<long>("markGroupType");
        }

        //[仕様3]SetIsKey引数
        public void SetIsKey(string targetDisplayName, bool value)
        {
            // Every group with this displayName gets the same flag, stored as the text of the
            // bool.
            var rows = scannedDataSet.Tables["Groups"].AsEnumerable().Where(gp => gp.Field<string>("displayName") == targetDisplayName);
            foreach (var row in rows)
            {
                row.SetField("isKey", value.ToString());
            }
        }

        /// <summary>
        /// The one new name goes into both displayName and markCategoryDisplayName of each row with
        /// this groupID.
        /// </summary>
        public void SetGroupName(long groupID, string value)
        {
            var rows = scannedDataSet.Tables["Groups"].AsEnumerable().Where(gp => gp.Field<long>("groupID") == groupID);
            foreach (var row in rows)
            {
                row.SetField("displayName", value.ToString());
                row.SetField("markCategoryDisplayName", value.ToString());
            }
        }

        /// <summary>
        /// Every group row is rewritten: names found in keyDisplayNames become "True", all others
        /// "False". Contains runs over keyDisplayNames once per row, so a lazily built sequence is
        /// re-evaluated each time.
        /// </summary>
        public void SetIsKey(System.Collections.Generic.IEnumerable<string> keyDisplayNames)
        {
            foreach (var row in scannedDataSet.Tables["Groups"].Rows.OfType<System.Data.DataRow>())
            {
                if (keyDisplayNames.Contains(row.Field<string>("displayName")))
                {
                    row.SetField("isKey", true.ToString());
                }
                else
                {
                    row.SetField("isKey", false.ToString());
                }
            }
        }

        /// <summary>
        /// Groups and image files are matched on their page ID; the first match's pageNumber is
        /// returned, and the result is null when nothing matches or the column is null.
        /// </summary>
        public long? GetPageNumber(string key)
        {
            var pageNumbers = scannedDataSet.Tables["Groups"].AsEnumerable()
                .Join(scannedDataSet.Tables["ImageFile"].AsEnumerable(), groupRow => groupRow.Field<long>("scannedDataPageID"), imageFileRow => imageFileRow.Field<long>("scannedDataPageID"), (groupRow, imageFileRow) => new { groupRow = groupRow, imageFileRow = imageFileRow })
                .Where(c => c.groupRow.Field<string>("displayName") == key)
                .Select(c => c.imageFileRow.Field<long?>("pageNumber"));

            return pageNumbers.FirstOrDefault();
        }

        /// <summary>
        /// 新しい訂正グループIDを生成して返します。
        /// </summary>
        /// <returns></returns>
        public virtual int GenerateCorrectGroupID()
        {

            // Uses the same max-plus-one rule as GenerateGroupID, for example IDs 2 and 4 give 5,
            // and an empty table gives 1.
            var correctGroupIDs = scannedDataSet.Tables["CorrectGroup"].AsEnumerable()
                .Select(row => (int)row.Field<long>("correctGroupID"));

            if (correctGroupIDs.Count() > 0)
                return correctGroupIDs.Max() + 1;
            else
                return 1;
        }

        /// <summary>
        /// CorrectGroupテーブルの新しい行を返します。
        /// </summary>
        /// <returns></returns>
        public System.Data.DataRow GetNewCorrectGroupRow()
        {
            return scannedDataSet.Tables["CorrectGroup"].NewRow();
        }

        /// <summary>
        /// CorrectGroupテーブルに新しい行を追加します。
        /// </summary>
        /// <param name="newRow"></param>
        public virtual void AddCorrectGroupRow(System.Data.DataRow newRow)
        {
            scannedDataSet.Tables["CorrectGroup"].Rows.Add(newRow);
        }

        /// <summary>
        /// Keeps correction groups that have at least one group whose mark category has the
        /// requested markGroupType; Distinct collapses repeats from several groups or categories.
        /// </summary>
        public int[] GetCorrectGroupIDs(Enums.MarkGroupType targetMarkGroupType)
        {
            var r = scannedDataSet.Tables["CorrectGroup"].AsEnumerable()
                .Join(scannedDataSet.Tables["Groups"].AsEnumerable(),
                correctGp => correctGp.Field<long>("correctGroupID"), gp => gp.Field<long>("correctGroupID"),
                (correctGp, gp) => new { correctGp = correctGp, gp = gp })
                .Join(scannedDataSet.Tables["MarkCategory"].AsEnumerable(),
                c => c.gp.Field<long>("groupID"), category => category.Field<long>("groupID"),
                (c, category) => new { c = c, category = category })
                .Where(c => c.category.Field<long>("markGroupType") == (long)targetMarkGroupType)
                .Select(c => (int)c.c.correctGp.Field<long>("correctGroupID"));

            return r.Distinct().ToArray();
        }

        public int[] GetKeyCorrectGroupIDs()
        {
            // bool.Parse accepts "True" or "False" in any letter case; any other isKey text throws
            // FormatException, and a null value throws ArgumentNullException.
            var r = scannedDataSet.Tables["CorrectGroup"].AsEnumerable()
                .Join(scannedDataSet.Tables["Groups"].AsEnumerable(), correctGp => correctGp.Field<long>("correctGroupID"), gp => gp.Field<long>("correctGroupID"), (correctGp, gp) => new { correctGp = correctGp, gp = gp })
                .Where(c => bool.Parse(c.gp.Field<string>("isKey")))
                .Select(c => (int)c.correctGp.Field<long>("correctGroupID"));

            return r.Distinct().ToArray();
        }

        public System.Data.DataRow[] GetMarkCategory(int groupID)
        {
            // Uses a DataTable.Select filter expression; because the ID is an int formatted as
            // digits, no quoting is needed.
            string filter = "groupID = " + groupID.ToString();
            return scannedDataSet.Tables["MarkCategory"].Select(filter.ToString());
        }

        public System.Data.DataRow[] GetMarkCategoryToCategoryID(int markCategoryID)
        {
            string filter = "markCategoryID = " + markCategoryID.ToString();
            return scannedDataSet.Tables["MarkCategory"].Select(filter);
        }

        public System.Data.DataRow[] GetMarkCategoryInScannedDataPage(int scannedDataPageID)
        {
            // Returns the MarkCategory rows of every group on the page, in join order rather than
            // orderNumber order.
            var r = scannedDataSet.Tables["Groups"].AsEnumerable().Where(gp => gp.Field<long>("scannedDataPageID") == scannedDataPageID)
                .Join(scannedDataSet.Tables["MarkCategory"].AsEnumerable(),
                gp => gp.Field<long>("groupID"), category => category.Field<long>("groupID"),
                (gp, category) => category);
            return r.ToArray();
        }

        public System.Data.DataRow[] GetMarkCategoryInScannedDataPage(int scannedDataPageID, string markGroupName)
        {
            // Works like the overload above, but also requires the group's markGroupName to match
            // exactly.
            var r = scannedDataSet.Tables["Groups"].AsEnumerable()
            .Where(gp => gp.Field<long>("scannedDataPageID") == scannedDataPageID && gp.Field<string>("markGroupName") == markGroupName)
                .Join(scannedDataSet.Tables["MarkCategory"].AsEnumerable(), gp => gp.Field<long>("groupID"), category => category.Field<long>("groupID"), (gp, category) => category);
            return r.ToArray();
        }
    }
}
