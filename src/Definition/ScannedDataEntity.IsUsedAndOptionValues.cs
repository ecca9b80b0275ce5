/*
 * Part of ScannedDataEntity that queries and edits rows in the tables of scannedDataSet. Three
 * part lookups walk the same chain from ScannedDataPage through Groups, MarkCategory and
 * MapMarkCategoryPart to distinct Part rows, and differ only in how pages and categories are
 * filtered and in what they return. The IsUsed methods keep a "True" or "False" string per
 * attribute and target, and a target with no row reads as true. The OptionValue methods store
 * named string values per attribute and target. Rows added through AddOptionValueRow are also
 * cached in dictOptionValue under that triple, which GetOptionValueFirst reads before scanning the
 * table and DeleteOptionValue keeps in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using System.Collections;
using System.Data;


namespace Definition
{
    public partial class ScannedDataEntity : IGettableNumberSetting
    {
        /// <summary>
        /// Collects the Part rows reachable from pages whose identifierValue matches. The chain
        /// runs from the page groupID to Groups, from the group's categoryID to MarkCategory, then
        /// by markCategoryId to MapMarkCategoryPart. Join is an inner join, so a row with no match
        /// in the next table drops out. Returns an empty array when nothing matches.
        /// </summary>
        public DataRow[] GetPartsInSheetPage(string identifierValue)
        {
            var rows0 = scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                .Where(x => x.Field<string>("identifierValue") == identifierValue);
            var rows1 = scannedDataSet.Tables["Groups"].AsEnumerable();
            var rows2 = scannedDataSet.Tables["MarkCategory"].AsEnumerable();
            var rows3 = scannedDataSet.Tables["MapMarkCategoryPart"].AsEnumerable();
            var join0 = rows0.Join(rows1, x0 => x0.Field<Int64>("groupID"), x1 => x1.Field<Int64>("groupID"), (x0, x1) => new { row0 = x0, row1 = x1 });
            var join1 = join0.Join(rows2, x0 => x0.row1.Field<Int64>("categoryID"), x1 => x1.Field<Int64>("markCategoryId"), (x0, x1) => new { row0 = x0.row0, row1 = x0.row1, row2 = x1 });
            var join2 = join1.Join(rows3, x0 => x0.row2.Field<Int64>("markCategoryId"), x1 => x1.Field<Int64>("markCategoryId"), (x0, x1) => new { row0 = x0.row0, row1 = x0.row1, row2 = x0.row2, row3 = x1 });
            // Sorting before Distinct leaves each partsID once, in ascending order, because LINQ
            // to Objects keeps the first occurrence. Join then yields Part rows in that outer
            // order, so mapped IDs 5, 2, 5 give the Part rows for 2 and then 5.
            var orderBy = join2.OrderBy(x => x.row3.Field<long>("partsID"));
            var select0 = orderBy.Select(x => (int)x.row3.Field<Int64>("partsID")).Distinct();
            var rows = scannedDataSet.Tables["Part"].AsEnumerable();
            // Part IDs without a Part row are dropped, and a partsID held by several Part rows
            // yields each of them.
            var join = select0.AsEnumerable().Join(rows, x0 => x0, x1 => x1.Field<Int64>("partsID"), (x0, x1) => x1);
            return join.ToArray();
        }

        /// <summary>
        /// Follows the same chain as GetPartsInSheetPage but selects pages by sheetType and keeps
        /// only mark categories whose isFreeMap is 0. It returns a new DataTable of copied rows
        /// rather than the live rows.
        /// </summary>
        public DataTable GetPartsInSheetExsistFreePart(string sheetType)
        {
            var rows0 = scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                .Where(x => x.Field<string>("sheetType") == sheetType);
            var rows1 = scannedDataSet.Tables["Groups"].AsEnumerable();
            var rows2 = scannedDataSet.Tables["MarkCategory"].AsEnumerable();
            var rows3 = scannedDataSet.Tables["MapMarkCategoryPart"].AsEnumerable();
            var join0 = rows0.Join(rows1, x0 => x0.Field<Int64>("groupID"), x1 => x1.Field<Int64>("groupID"), (x0, x1) => new { row0 = x0, row1 = x1 });
            var join1 = join0.Join(rows2, x0 => x0.row1.Field<Int64>("categoryID"), x1 => x1.Field<Int64>("markCategoryId"), (x0, x1) => new { row0 = x0.row0, row1 = x0.row1, row2 = x1 })
                .Where(x=>x.row2.Field<long>("isFreeMap") == 0);
            var join2 = join1.Join(rows3, x0 => x0.row2.Field<Int64>("markCategoryId"), x1 => x1.Field<Int64>("markCategoryId"), (x0, x1) => new { row0 = x0.row0, row1 = x0.row1, row2 = x0.row2, row3 = x1 });
            var orderBy = join2.OrderBy(x => x.row3.Field<long>("partsID"));
            var select0 = orderBy.Select(x => (int)x.row3.Field<Int64>("partsID")).Distinct();
            var rows = scannedDataSet.Tables["Part"].AsEnumerable();
            var join = select0.AsEnumerable().Join(rows, x0 => x0, x1 => x1.Field<Int64>("partsID"), (x0, x1) => x1);
            // CopyToDataTable throws InvalidOperationException when the sequence has no rows, so a
            // sheet type with no matching parts gets an empty table with the Part schema instead.
            return join.Any() ? join.CopyToDataTable() : scannedDataSet.Tables["Part"].Clone();
        }
        /// <summary>
        /// Works like GetPartsInSheetPage, filtered by sheetType and pageNunber, with an optional
        /// isKey filter on the page row. The query is lazy, so it runs again each time the result
        /// is enumerated and reflects the tables at that moment.
        /// </summary>
        public IEnumerable<DataRow> GetPart_IsKey(string sheetType, int pageNunber, bool? isKey = null)
        {
            var rows0 = scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                .Where(x => x.Field<string>("sheetType") == sheetType &&
                            x.Field<int>("pageNunber") == pageNunber);
            var rows1 = scannedDataSet.Tables["Groups"].AsEnumerable();
            var rows2 = scannedDataSet.Tables["MarkCategory"].AsEnumerable();
            var rows3 = scannedDataSet.Tables["MapMarkCategoryPart"].AsEnumerable();
            var join0 = rows0.Join(rows1, x0 => x0.Field<Int64>("groupID"), x1 => x1.Field<Int64>("groupID"), (x0, x1) => new { row0 = x0, row1 = x1 })
            .Where(x => isKey == null || (x.row0.Field<Int64>("isKey") != 0) == isKey);
            var join1 = join0.Join(rows2, x0 => x0.row1.Field<Int64>("categoryID"), x1 => x1.Field<Int64>("markCategoryId"), (x0, x1) => new { row0 = x0.row0, row1 = x0.row1, row2 = x1 });
            var join2 = join1.Join(rows3, x0 => x0.row2.Field<Int64>("markCategoryId"), x1 => x1.Field<Int64>("markCategoryId"), (x0, x1) => new { row0 = x0.row0, row1 = x0.row1, row2 = x0.row2, row3 = x1 });
            var orderBy = join2.OrderBy(x => x.row3.Field<long>("partsID"));
            var select0 = orderBy.Select(x => (int)x.row3.Field<Int64>("partsID")).Distinct();
            var rows = scannedDataSet.Tables["Part"].AsEnumerable();
            return select0.AsEnumerable().Join(rows, x0 => x0, x1 => x1.Field<Int64>("partsID"), (x0, x1) => x1);
        }

        /// <summary>
        /// Returns a detached row with the MapMarkCategoryPart schema, which stays out of the table
        /// until it is passed to AddMapMarkCategoryPartRow.
        /// </summary>
        public DataRow GetNewMapMarkCategoryPartRow()
        {
            return scannedDataSet.Tables["MapMarkCategoryPart"].NewRow();
        }
        public virtual void AddMapMarkCategoryPartRow(DataRow newRow)
        {
            scannedDataSet.Tables["MapMarkCategoryPart"].Rows.Add(newRow);
        }

        /// <summary>
        /// Takes the largest isUsedID and adds one, giving 1 for an empty table, so IDs 3 and 7
        /// give 8. Nothing is reserved, so two calls without adding a row in between return the
        /// same value.
        /// </summary>
        public virtual int GenerateIsUsedID()
        {
            var rows0 = scannedDataSet.Tables["IsUsed"].AsEnumerable();
            return rows0.Select(row => (int)row.Field<Int64>("isUsedID")).DefaultIfEmpty(0).Max() + 1;
        }
        public DataRow GetNewIsUsedRow()
        {
            return scannedDataSet.Tables["IsUsed"].NewRow();
        }
        public virtual void AddIsUsedRow(DataRow newRow)
        {
            scannedDataSet.Tables["IsUsed"].Rows.Add(newRow);
        }
        /// <summary>
        /// Updates the flag on every row that matches attribute and targeID, or adds one row with a
        /// fresh ID when none match. The flag is stored as bool.ToString text. Returns the new ID,
        /// or the isUsedID of the last matching row updated.
        /// </summary>
        public Int32 SetIsUsed(Enums.Attribute attribute, Int32 targeID, bool isUsed)
        {
            var rows0 = scannedDataSet.Tables["IsUsed"].AsEnumerable()
                .Where(row => row.Field<Int64>("attribute") == (Int32)attribute)
                .Where(row => row.Field<Int64>("targetID") == targeID);
            var attributeID = 0;
            // rows0 is lazy, so Count and the later foreach each scan the table. Changing isUsed
            // does not alter the filter, so both scans see the same rows.
            if (rows0.Count() == 0)
            {
                attributeID = GenerateIsUsedID();
                var newRow = GetNewIsUsedRow();
                newRow.SetField<Int64>("isUsedID", attributeID);
                newRow.SetField<Int64>("attribute", (Int32)attribute);
                newRow.SetField<Int64>("targetID", targeID);
                newRow.SetField<String>("isUsed", isUsed.ToString());
                AddIsUsedRow(newRow);
            }
            else
            {
                foreach (var row in rows0)
                {
                    row.SetField<String>("isUsed", isUsed.ToString());
                    attributeID = (int)row.Field<Int64>("isUsedID");
                }
            }
            // unitValueMax is cleared after every call, whether a row was added or updated.
            unitValueMax = null;

            return attributeID;
        }
        /// <summary>
        /// A target with no IsUsed row counts as used. Otherwise the first matching row's text goes
        /// to bool.Parse, which accepts "True" or "False" in any letter case and throws on any
        /// other text.
        /// </summary>
        public bool GetIsUsed(Enums.Attribute attribute, Int32 targeID)
        {
            var rows0 = scannedDataSet.Tables["IsUsed"].AsEnumerable()
                .Where(row => row.Field<Int64>("attribute") == (Int32)attribute)
                .Where(row => row.Field<Int64>("targetID") == targeID);
            if (rows0.Count() == 0)
                return true;
            else
                return rows0.Select(row => bool.Parse(row.Field<String>("isUsed"))).DefaultIfEmpty(true).First();
        }
        /// <summary>
        /// Lists, as strings, the targetIDs whose flag is exactly "False", the text SetIsUsed
        /// writes for false. Other casings are not matched here, even though GetIsUsed would read
        /// them as false.
        /// </summary>
        public string[] GetIsUsedFalse(Enums.Attribute attribute)
        {
            var rows0 = scannedDataSet.Tables["IsUsed"]
                .AsEnumerable()
                .Where(IsUsed => IsUsed.Field<string>("isUsed") == "False")
                .Where(IsUsed => IsUsed.Field<Int64>("attribute") == (int)attribute);
            var select = rows0.Select(IsUsed => IsUsed.Field<Int64>("targetID").ToString());
            return select.ToArray();
        }

        /// <summary>
        /// Reads by table scan rather than from the cache. Returns the first markValue option of
        /// the MarkUnit target, or an empty string when it has none.
        /// </summary>
        public string GetMarkValue(Int32 markUnitID)
        {
            return GetOptionValue(Enums.Attribute.MarkUnit, markUnitID, "markValue")
                .DefaultIfEmpty(string.Empty).First();
        }
        /// <summary>
        /// Advances the counter in maxIdNumbers and returns it, so each call reserves a new ID even
        /// if no row is added; a counter at 41 yields 42. The "OptionValue" key must already exist
        /// in maxIdNumbers.
        /// </summary>
        public virtual int GenerateOptionValueID()
        {
            maxIdNumbers["OptionValue"] = maxIdNumbers["OptionValue"] + 1;
            return maxIdNumbers["OptionValue"];
        }
        public DataRow GetNewOptionValueRow()
        {
            return scannedDataSet.Tables["OptionValue"].NewRow();
        }
        /// <summary>
        /// Caches the row under its (attribute, targetID, optionName) key only when that key is
        /// free, so the first row added for a key stays the cached one. Later rows with the same
        /// key go only into the table.
        /// </summary>
        public virtual void AddOptionValueRow(DataRow newRow)
        {
            var _attribute = (Enums.Attribute)newRow.Field<Int64>("attribute");
            var _targetID = newRow.Field<Int64>("targetID");
            var _optionName = newRow.Field<String>("optionName");
            var key = new Tuple<Enums.Attribute, Int64, String>(_attribute, _targetID, _optionName);
            if (!dictOptionValue.ContainsKey(key))
            {
                dictOptionValue.Add(key, newRow);
            }

            scannedDataSet.Tables["OptionValue"].Rows.Add(newRow);
        }

        /// <summary>
        /// Returns every stored value for the triple in table order, or an empty array.
        /// </summary>
        public String[] GetOptionValue(Enums.Attribute attribute, Int32 targetID, string optionName)
        {
            var rows0 = scannedDataSet.Tables["OptionValue"].AsEnumerable()
                .Where(row => row.Field<Int64>("attribute") == (Int32)attribute)
                .Where(row => row.Field<Int64>("targetID") == targetID)
                .Where(row => row.Field<String>("optionName") == optionName);
            return rows0.Select(row =>  row.Field<String>("optionValue")).ToArray();
        }


        /// <summary>
        /// Checks the cache first, and because the cache holds the DataRow itself, values changed
        /// by SetOptionValue show up here. Rows put in the table without AddOptionValueRow are not
        /// cached and are found by the scan instead. Returns an empty string when neither source
        /// has the triple.
        /// </summary>
        public String GetOptionValueFirst(Enums.Attribute attribute, Int32 targetID, string optionName)
        {
            var key = new Tuple<Enums.Attribute, Int64, String>(attribute, (Int64)targetID, optionName);
            if (dictOptionValue.ContainsKey(key))
            {
                return dictOptionValue[key].Field<String>("optionValue");
            }
            else
            {
                var select = scannedDataSet.Tables["OptionValue"].AsEnumerable()
                .Where(r => r.Field<Int64>("attribute") == (Int32)attribute)
                .Where(r => r.Field<Int64>("targetID") == targetID)
                .Where(r => r.Field<String>("optionName") == optionName)
                .Select(r => r.Field<String>("optionValue"));
                if (select.Any())
                {
                    return select.First();
                }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Returns the rows whose stored value equals optionValue exactly, or an empty array when
        /// the triple lacks that value.
        /// </summary>
        public DataRow[] GetOptionValue(Enums.Attribute attribute, Int32 targetID, string optionName, string optionValue)
        {
            var rows0 = scannedDataSet.Tables["OptionValue"].AsEnumerable()
                .Where(row => row.Field<Int64>("attribute") == (Int32)attribute)
                .Where(row => row.Field<Int64>("targetID") == targetID)
                .Where(row => row.Field<String>("optionName") == optionName)
                .Where(row => row.Field<String>("optionValue") == optionValue);
            return rows0.ToArray();
        }
        /// <summary>
        /// Matches optionName alone, across every attribute and target.
        /// </summary>
        public DataRow[] GetOptionValues( string optionName)
        {
            var rows0 = scannedDataSet.Tables["OptionValue"].AsEnumerable()
                .Where(row => row.Field<String>("optionName") == optionName);
            return rows0.ToArray();
        }
        /// <summary>
        /// Overwrites the value on all rows that match the triple, or adds one new row through
        /// AddOptionValue when none match. The edited rows are the same objects the cache holds, so
        /// the cache stays current without being touched.
        /// </summary>
        public void SetOptionValue(Enums.Attribute attribute, Int32 targetID, string optionName, string optionValue)
        {
            var rows0 = scannedDataSet.Tables["OptionValue"].AsEnumerable()
                .Where(row => row.Field<Int64>("attribute") == (Int32)attribute)
                .Where(row => row.Field<Int64>("targetID") == targetID)
                .Where(row => row.Field<String>("optionName") == optionName);
            if (rows0.Count() > 0)
            {
                foreach (var row in rows0)
                {
                    row.SetField<String>("optionValue", optionValue);
                }
            }
            else
            {
                AddOptionValue(attribute, targetID, optionName, optionValue);
            }
        }
        /// <summary>
        /// Reserves an ID from the counter, fills a detached row and adds it through the virtual
        /// AddOptionValueRow, so the cache is updated too. The returned row is already in the
        /// table.
        /// </summary>
        public DataRow AddOptionValue(Enums.Attribute attribute, Int32 targetID, string optionName, string optionValue)
        {
            var optionValueID = GenerateOptionValueID();
            var newRow = GetNewOptionValueRow();
            newRow.SetField<Int64>("optionValueID", optionValueID);
            newRow.SetField<Int64>("attribute", (Int32)attribute);
            newRow.SetField<Int64>("targetID", targetID);
            newRow.SetField<String>("optionName", optionName);
            newRow.SetField<String>("optionValue", optionValue);

             this.AddOptionValueRow( newRow);
            return newRow;
        }

        /// <summary>
        /// Removes only the first row with the given ID, and the break also stops the loop before
        /// the modified collection is enumerated again. The option cache entry is dropped when it
        /// holds the removed row.
        /// </summary>
        public void DeleteOptionValue(int optionValueID)
        {
            // An ID with no matching row leaves the table and cache unchanged and raises no error.
            // Other rows sharing the removed row's key stay in the table, but since they are not
            // cached, GetOptionValueFirst then reaches them through its table scan.
            foreach (var row in scannedDataSet.Tables["OptionValue"].Rows)
            {
                if (((DataRow)row).Field<Int64>("optionValueID") == optionValueID)
                {
                    var removed = (DataRow)row;
                    var key = new Tuple<Enums.Attribute, Int64, String>((Enums.Attribute)removed.Field<Int64>("attribute"), removed.Field<Int64>("targetID"), removed.Field<String>("optionName"));
                    if (dictOptionValue.ContainsKey(key) && ReferenceEquals(dictOptionValue[key], removed))
                    {
                        dictOptionValue.Remove(key);
                    }
                    scannedDataSet.Tables["OptionValue"].Rows.Remove((DataRow)row);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the last ID handed out by GenerateOptionValueID without advancing the counter.
        /// </summary>
        public virtual int GetMaxOptionValueID()
        {
            return maxIdNumbers["OptionValue"];
        }
    }
}
