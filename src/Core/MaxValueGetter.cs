/*
 * One static method taking a connection string, table name and column name; the shown body returns
 * 0 for every input.
 */
namespace Core
{
    public class MaxValueGetter
    {
        /// <summary>
        /// 指定したテーブルの指定したカラムにおいて、最大値を取得する
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static long GetMaxValue(string connectionString, string tableName, string columnName)
        {
            long ret = 0;
            
            return ret;
        }
    }
}
