/*
 * Loads a type-number-to-name table once from DataunitTypeNames.xml beside the running assembly
 * and serves names through the single shared instance returned by getInstance.
 */
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using static Definition.Enums;

namespace Definition
{
    public class DataunitTypeNames
    {
        private static DataunitTypeNames dataunitTypes = new DataunitTypeNames();
        private DataTable dt;
        private DataunitTypeNames()
        {
            dt = new DataTable();
            dt.ReadXml(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DataunitTypeNames.xml"));
        }
        public static DataunitTypeNames getInstance()
        {
            return dataunitTypes;
        }
        public string GetTypeName(DataunitType dataunitType)
        {
            // Takes the first row whose typeNum equals the enum's integer value; with no such row
            // the [0] index throws.
            return dt.Select("[typeNum] = " + (int)dataunitType)[0]["typeName"].ToString();
        }

    }
}
