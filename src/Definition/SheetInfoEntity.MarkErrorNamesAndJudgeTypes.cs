/*
 * Reads the mark-error settings for sheets from the OptionValue table, which has two levels: a row
 * with attribute Sheet and optionName "markErrorType" hangs off a sheet through targetID, and its
 * detail rows (attribute OptionValue) hang off that row through targetID equal to its
 * optionValueID. All three methods join a markErrorType row to its named detail rows. They differ
 * in how they pick the markErrorType rows and in what they return: one name, (type, judge type)
 * pairs in check order, or one settings dictionary per type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using static Definition.Enums;

namespace Definition
{
	public partial class SheetInfoEntity
    {
        public string GetMarkErrorName(long markErrorType,string sheetType)
        {
            // The sheet rows are matched on type, so a markErrorType declared on any sheet of that
            // type can supply the name. optionValue is parsed as a number, so a non-numeric value
            // on a matching row throws.
            var query = from sheet in this.sheet.AsEnumerable().Where(sheet => sheet.Field<string>("type") == sheetType)
                        join row1 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                        on sheet.Field<long>("ID") equals row1.Field<long>("targetID")
                        where row1.Field<long>("attribute") == (long)Enums.Attribute.Sheet && row1.Field<String>("optionName") == "markErrorType" && long.Parse(row1.Field<String>("optionValue")) == markErrorType
                        join row2 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                        on row1.Field<long>("optionValueID") equals row2.Field<long>("targetID")
                        where row2.Field<long>("attribute") == (long)Enums.Attribute.OptionValue && row2.Field<String>("optionName") == "errorName"
                        select row2.Field<String>("optionValue");
            // If there is no match, the result is the empty string. If several detail rows match,
            // the first one in join order wins.
            return query.DefaultIfEmpty("").First();
        }

        public Tuple<int, ErrorJudgeType>[] GetMarkErrorJudgeType(int markErrorType, string sheetType)
        {
            // (value | markErrorType) == markErrorType keeps values whose bits all lie inside
            // markErrorType. For example, with 6 (binary 110), the stored values 2, 4 and 6 pass,
            // while 1 and 3 fail. A stored 0 always passes.
            var query = from sheet in this.sheet.AsEnumerable().Where(sheet => sheet.Field<string>("type") == sheetType)
                        join row1 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                        on sheet.Field<long>("ID") equals row1.Field<long>("targetID")
                        where row1.Field<long>("attribute") == (long)Enums.Attribute.Sheet && row1.Field<String>("optionName") == "markErrorType" && (int.Parse(row1.Field<String>("optionValue")) | markErrorType) == markErrorType
                        join row5 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                        on row1.Field<long>("optionValueID") equals row5.Field<long>("targetID")
                        where row5.Field<long>("attribute") == (long)Enums.Attribute.OptionValue && row5.Field<String>("optionName") == "judgeType"
                        join row6 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                        on row1.Field<long>("optionValueID") equals row6.Field<long>("targetID")
                        where row6.Field<long>("attribute") == (long)Enums.Attribute.OptionValue && row6.Field<String>("optionName") == "checkOrderNumber"
                        orderby int.Parse(row6.Field<String>("optionValue"))
                        select new { markErrorType = int.Parse(row1.Field<String>("optionValue")), errorJudgeType = (ErrorJudgeType)int.Parse(row5.Field<String>("optionValue"))};
            List<Tuple<int, ErrorJudgeType>> result = new List<Tuple<int, ErrorJudgeType>>();
            foreach (var row in query)
            {
                result.Add(new Tuple<int, ErrorJudgeType>(row.markErrorType, row.errorJudgeType));
            }
            // The array holds one pair per surviving join row, in checkOrderNumber order.
            return result.ToArray();
        }

        public Dictionary<string, string>[] GetMarkErrorInfo(int sheetID)
        {
            // Here the sheet is picked directly by ID rather than by type. The outer rows are
            // sorted by optionValueID first, and because join keeps outer order, the results come
            // out in that order.
            var query = from row1 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable().Where(row1
                            => row1.Field<long>("attribute") == (long)Enums.Attribute.Sheet && row1.Field<String>("optionName") == "markErrorType"
                            && row1.Field<long>("targetID") == sheetID).OrderBy(row1 => row1.Field<long>("optionValueID"))
                        join row2 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                        on row1.Field<long>("optionValueID") equals row2.Field<long>("targetID")
                        where row2.Field<long>("attribute") == (long)Enums.Attribute.OptionValue && row2.Field<String>("optionName") == "errorName"
                        join row3 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                        on row1.Field<long>("optionValueID") equals row3.Field<long>("targetID")
                        where row3.Field<long>("attribute") == (long)Enums.Attribute.OptionValue && row3.Field<String>("optionName") == "cellColor"
                        join row4 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                        on row1.Field<long>("optionValueID") equals row4.Field<long>("targetID")
                        where row4.Field<long>("attribute") == (long)Enums.Attribute.OptionValue && row4.Field<String>("optionName") == "cellColorChecked"
                        join row5 in this.sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
                        on row1.Field<long>("optionValueID") equals row5.Field<long>("targetID")
                        where row5.Field<long>("attribute") == (long)Enums.Attribute.OptionValue && row5.Field<String>("optionName") == "judgeType"
                        select new
                        {
                            markErrorType = row1.Field<String>("optionValue"),
                            errorName = row2.Field<String>("optionValue"),
                            cellColor = row3.Field<String>("optionValue"),
                            cellColorChecked = row4.Field<String>("optionValue"),
                            judgeType = row5.Field<String>("optionValue")
                        };
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            Dictionary<string, string> temp;
            foreach (var row in query)
            {
                // Each mark error gets a fresh dictionary, so the entries in the returned array do
                // not share state.
                temp = new Dictionary<string, string>();
                temp.Add("errorName", row.errorName);
                temp.Add("cellColor", row.cellColor);
                temp.Add("cellColorChecked", row.cellColorChecked);
                temp.Add("judgeType", row.judgeType);
                result.Add(temp);
            }
            return result.ToArray();
        }
	}
}
