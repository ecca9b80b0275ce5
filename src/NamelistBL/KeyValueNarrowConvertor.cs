/*
 * Rewrites the values of key columns into narrow (half-width) form in place, for either a whole
 * DataTable or one dictionary of field values. Both methods take the column names from the
 * entity's property table and convert a column only when its ISKEY cell parses as true.
 */
using System.Collections.Generic;
using System.Data;
using Definition;
using Microsoft.VisualBasic;

namespace NamelistBL
{
    /// <summary>
    /// 把DataTable中行值為键的列进行半角化
    /// </summary>
    class KeyValueNarrowConvertor
    {
        /// <summary>
        /// 把DataTable中行值為键的列进行半角化
        /// </summary>
        /// <param name="datatable"></param>
        /// <param name="namelistEntity"></param>
        public static void ConvertDt(ref DataTable datatable, NamelistEntity namelistEntity)
        {
            foreach (DataRow drProperty in namelistEntity.PropertyDt.Rows)
            {
                string columnName = drProperty[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString();
                // bool.Parse accepts only text such as True or False, so any other ISKEY cell
                // throws FormatException and stops part way, leaving earlier columns already
                // converted.
                if(bool.Parse(drProperty[NamelistEntity.GetColumnName_property_ISKEY()].ToString()))
                {
                    foreach (DataRow drDataTable in datatable.Rows)
                    {
                        //★把DataTable中行值為键的列进行半角化
                        drDataTable[columnName] = Strings.StrConv(drDataTable[columnName].ToString(), VbStrConv.Narrow, 1041);
                    }
                }
            }
        }

        /// <summary>
        /// 把Dictionary中值為键的进行半角化
        /// </summary>
        /// <param name="examineeDictionary"></param>
        /// <param name="namelistEntity"></param>
        public static void ConvertExamineeDictionary(ref Dictionary<string, string> examineeDictionary, NamelistEntity namelistEntity)
        {
            foreach (DataRow drProperty in namelistEntity.PropertyDt.Rows)
            {
                string columnName = drProperty[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString();
                // The dictionary must hold an entry for every key property, or its indexer throws
                // KeyNotFoundException.
                if (bool.Parse(drProperty[NamelistEntity.GetColumnName_property_ISKEY()].ToString()))
                {
                    //把Dictionary中值為键的进行半角化
                    examineeDictionary[columnName] = Strings.StrConv(examineeDictionary[columnName], VbStrConv.Narrow, 1041);
                }
            }
        }
    }
}
