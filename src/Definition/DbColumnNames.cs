/*
 * Holds database column names as constants, so queries and row lookups share one spelling.
 */
namespace Definition
{
    public class DbColumnNames
    {
        public const string MyID = "MYID";    //MyIDカラム
        public const string ParentID = "PARENTID";    //ParentIDカラム
        public const string AttributeID = "ATTRIBUTEID";    //AttributeIDカラム
        public const string Value = "VALUE";    //Valueカラム
    }
}
