/*
 * Answers lookups against the tables of a sheet-info DataSet: option values keyed by attribute,
 * target ID and name, per-mark-category settings rows, default-value rows for scanned data, and
 * mark-error display settings. Option values nest: a child row with attribute OptionValue points
 * at its parent through targetID equal to the parent's optionValueID. The GetMarkErrorInfo
 * overloads use that link, joining the OptionValue table to itself four times to gather one error
 * type's four child settings. Numeric columns are read as long, so each column must hold Int64
 * values or Field<long> throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using static Definition.Enums;

namespace Definition {
    public partial class SheetInfoEntity {

        #region OptionValue

        /// <summary>
        /// DataRowCollection.Add only accepts a row that belongs to this table, so build newRow
        /// with this table's NewRow.
        /// </summary>
        public void AddOptionValueRow(DataRow newRow) {
            this.optionValue.Rows.Add(newRow);
        }

        public DataRow[] GetOptionValueRows(Enums.Attribute attribute, int targetID) {
            // For an attribute whose integer value is 2 and targetID 7, the filter is "attribute =
            // 2 AND targetID = 7". The enum is cast to int so the expression compares numbers, not
            // enum names.
            var filter = "attribute = " + (int)attribute + " AND targetID = " + targetID;
            return this.optionValue.Select(filter);
        }

        public string[] GetOptionValue(Enums.Attribute attribute, int targetID, string optionName) {
            // Every matching row's value is returned in table order, or an empty array if none
            // match. Field<string> gives null for DBNull, so a row whose optionName is empty in
            // this way never equals a non-null optionName.
            var rows = this.optionValue.AsEnumerable().Where(row => row.Field<long>("attribute") == (int)attribute && row.Field<long>("targetID") == targetID && row.Field<string>("optionName") == optionName).Select(row => row.Field<string>("optionValue"));
            return rows.ToArray();
        }

        public string[] GetOptionValueOrderByOptionValueID(Enums.Attribute attribute, int targetID, string optionName) {
            // Uses the same three-key filter as GetOptionValue, then sorts ascending by
            // optionValueID, so the array order follows the IDs rather than the table's row order.
            var rows = this.optionValue.AsEnumerable().Where(row => row.Field<long>("attribute") == (int)attribute && row.Field<long>("targetID") == targetID && row.Field<string>("optionName") == optionName).OrderBy(row => row.Field<long>("optionValueID")).Select(row => row.Field<string>("optionValue"));
            return rows.ToArray();
        }

        public DataRow[] GetOptionValue(string filter) {
            // The caller builds the whole expression; a malformed one makes DataTable.Select throw
            // rather than return an empty array.
            return optionValue.Select(filter);
        }

        #endregion

        #region MarkCategoryBarcodeNW7

        public DataRow GetMarkCategoryBarcodeNW7(int markCategoryId) {
            var rows = markCategoryBarcodeNW7.AsEnumerable().Where(row => row.Field<long>("markCategoryId") == markCategoryId);
            // DefaultIfEmpty(null).First() yields the first row with this markCategoryId, or null
            // when there is none, so callers must check for null.
            return rows.DefaultIfEmpty(null).First();
        }

        #endregion

        #region MarkCategoryQRcode

        public DataRow GetMarkCategoryQRcode(int markCategoryId) {
            // Returns the first matching row or null, as in GetMarkCategoryBarcodeNW7.
            var rows = markCategoryQRcode.AsEnumerable().Where(row => row.Field<long>("markCategoryId") == markCategoryId);
            return rows.DefaultIfEmpty(null).First();
        }

        #endregion

        #region MarkCategoryTesseract

        public DataRow GetMarkCategoryTesseract(int markCategoryId) {
            // Returns the first matching row or null, as in GetMarkCategoryBarcodeNW7.
            var rows = markCategoryTesseract.AsEnumerable().Where(row => row.Field<long>("markCategoryId") == markCategoryId);
            return rows.DefaultIfEmpty(null).First();
        }

        #endregion
        #region ScannedDataDefaultValue
        public DataRow[] GetScannedDataDefaultValue(int sheetID, string tableName) {
            // The table is picked by name at run time; if the DataSet has no such table the method
            // returns an empty array instead of throwing.
            if (this.sheetInfoDataSet.Tables.Contains(tableName)) {
                // The chosen table must have an Int64 sheetID column for this filter to work.
                var rows = this.sheetInfoDataSet.Tables[tableName].AsEnumerable().Where(row => row.Field<long>("sheetID") == sheetID);
                return rows.ToArray();
            } else {
                return new DataRow[] { };
            }
        }

        public int[] GetScannedDataDefaultValueMarkCategoryIDs(int groupID) {
            // The table is looked up without a Contains check; a missing name makes the indexer
            // return null and AsEnumerable throw. Each markCategoryID is narrowed from long to
            // int.
            var rows = this.sheetInfoDataSet.Tables["MapGroupMarkCategory"].AsEnumerable().Where(row => row.Field<long>("groupID") == groupID).Select(row => (int)row.Field<long>("markCategoryID"));
            return rows.ToArray();
        }
        #endregion

        public Dictionary<String, String> GetMarkErrorInfo(int markErrorType, int sheetID) {
            // Example: a Sheet row with targetID = sheetID, optionName "markErrorType",
            // optionValue "3" and optionValueID 10 matches markErrorType 3. Its children are the
            // OptionValue rows with targetID 10 named errorName, cellColor, cellColorChecked and
            // judgeType. All four children must exist or the joins yield nothing. Int32.Parse runs
            // only after the earlier conditions pass, and a non-numeric value there throws
            // FormatException.
            var result = from row1 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                         where row1.Field<long>("attribute") == (long)Enums.Attribute.Sheet
                         && row1.Field<string>("optionName") == "markErrorType"
                         && row1.Field<long>("targetID") == sheetID
                         && Int32.Parse(row1.Field<string>("optionValue")) == markErrorType
                         join row2 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                         on row1.Field<Int64>("optionValueID") equals row2.Field<Int64>("targetID")
                         where row2.Field<long>("attribute") == (long)Enums.Attribute.OptionValue
                         && row2.Field<string>("optionName") == "errorName"
                         join row3 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                         on row1.Field<Int64>("optionValueID") equals row3.Field<Int64>("targetID")
                         where row3.Field<long>("attribute") == (long)Enums.Attribute.OptionValue
                         && row3.Field<string>("optionName") == "cellColor"
                         join row4 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                         on row1.Field<Int64>("optionValueID") equals row4.Field<Int64>("targetID")
                         where row4.Field<long>("attribute") == (long)Enums.Attribute.OptionValue
                         && row4.Field<string>("optionName") == "cellColorChecked"
                         join row5 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                         on row1.Field<Int64>("optionValueID") equals row5.Field<Int64>("targetID")
                         where row5.Field<long>("attribute") == (long)Enums.Attribute.OptionValue
                         && row5.Field<string>("optionName") == "judgeType"
                         select new {
                             // Each child's optionValue string becomes one field. Duplicate child
                             // names multiply the result combinations.
                             errorName = row2.Field<string>("optionValue"),
                             cellColor = row3.Field<string>("optionValue"),
                             cellColorChecked = row4.Field<string>("optionValue"),
                             judgeType = row5.Field<string>("optionValue")
                         };
            Dictionary<string, string> data = new Dictionary<string, string>();
            // Count() runs the whole join, then First() runs it again, and only the first
            // combination is kept. The dictionary stays empty when no error type matches or a
            // child is missing.
            if (result.Count() > 0) {
                var r = result.First();
                data.Add("errorName", r.errorName);
                data.Add("cellColor", r.cellColor);
                data.Add("cellColorChecked", r.cellColorChecked);
                data.Add("judgeType", r.judgeType);
            }
            return data;
        }

        public Dictionary<String, String> GetMarkErrorInfo(int markErrorType, string sheetType) {
            // Runs the same child lookup as the sheetID overload, but starts from every sheet row
            // whose type equals sheetType and joins its ID to targetID. Several sheets can match,
            // and only the first resulting combination is used.
            var result = from sheet in this.sheet.AsEnumerable()
                         where sheet.Field<string>("type") == sheetType
                         join row1 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                         on sheet.Field<long>("ID") equals row1.Field<long>("targetID")
                         where row1.Field<long>("attribute") == (long)Enums.Attribute.Sheet
                         && row1.Field<string>("optionName") == "markErrorType"
                         && Int32.Parse(row1.Field<string>("optionValue")) == markErrorType
                         join row2 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                         on row1.Field<Int64>("optionValueID") equals row2.Field<Int64>("targetID")
                         where row2.Field<long>("attribute") == (long)Enums.Attribute.OptionValue
                         && row2.Field<string>("optionName") == "errorName"
                         join row3 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                         on row1.Field<Int64>("optionValueID") equals row3.Field<Int64>("targetID")
                         where row3.Field<long>("attribute") == (long)Enums.Attribute.OptionValue
                         && row3.Field<string>("optionName") == "cellColor"
                         join row4 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                         on row1.Field<Int64>("optionValueID") equals row4.Field<Int64>("targetID")
                         where row4.Field<long>("attribute") == (long)Enums.Attribute.OptionValue
                         && row4.Field<string>("optionName") == "cellColorChecked"
                         join row5 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                         on row1.Field<Int64>("optionValueID") equals row5.Field<Int64>("targetID")
                         where row5.Field<long>("attribute") == (long)Enums.Attribute.OptionValue
                         && row5.Field<string>("optionName") == "judgeType"
                         select new {
                             errorName = row2.Field<string>("optionValue"),
                             cellColor = row3.Field<string>("optionValue"),
                             cellColorChecked = row4.Field<string>("optionValue"),
                             judgeType = row5.Field<string>("optionValue")
                         };

            Dictionary<string, string> data = new Dictionary<string, string>();
            // As in the sheetID overload, an empty dictionary means no complete match, and
            // otherwise the four keys are always present.
            if (result.Count() > 0) {
                var r = result.First();
                data.Add("errorName", r.errorName);
                data.Add("cellColor", r.cellColor);
                data.Add("cellColorChecked", r.cellColorChecked);
                data.Add("judgeType", r.judgeType);
            }
            return data;
        }
    }
}
