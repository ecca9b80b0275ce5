/*
 * Provides static text helpers. They join values with a delimiter, build Jet OLE DB style
 * connection strings from key and value pairs, and rewrite DataTable cells by using a mapping list
 * of "key<delimiter>value" entries.
 */
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Core
{
    /// <summary>
    /// 文字列制御クラスです。
    /// </summary>
	public class StringControler
    {
        /// <summary>
        /// 列挙された値同士の間に指定したセパレータ文字を挿入し、これらを連結します。
        /// </summary>
        /// <param name="delimiter">セパレータ文字</param>
        /// <param name="values">列挙された値</param>
        /// <returns>列挙された値同士の間に指定したセパレータ文字を挿入し連結した文字列</returns>
        public static string ConcatStrings<T>(string delimiter, IEnumerable<T> values)
        {
            // Count() enumerates the sequence once before the loop enumerates it again. An empty
            // sequence returns string.Empty.
            if (values.Count() > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (T v in values)
                {
                    stringBuilder.Append(v.ToString());
                    stringBuilder.Append(delimiter);
                }
                // Every value is followed by the delimiter, and the last delimiter is then cut
                // off. For example, ";" with {"a", "b"} gives "a;b;" and then "a;b".
                stringBuilder = stringBuilder.Remove(stringBuilder.Length - delimiter.Length, delimiter.Length);
                return stringBuilder.ToString();
            }
            else return string.Empty;
        }

        /// <summary>
        /// The string overload appends each value directly rather than calling ToString on it.
        /// </summary>
        public static string ConcatStrings(string delimiter, IEnumerable<string> values)
        {
            if (values.Count() > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (string v in values)
                {
                    stringBuilder.Append(v);
                    stringBuilder.Append(delimiter);
                }
                stringBuilder = stringBuilder.Remove(stringBuilder.Length - delimiter.Length, delimiter.Length);
                return stringBuilder.ToString();
            }
            else return string.Empty;
        }

        /// <summary>
        /// 列挙された値同士の間に指定したセパレータ文字を挿入し、これらを連結します。
        /// </summary>
        /// <param name="delimiter">セパレータ文字</param>
        /// <param name="values">列挙された値</param>
        /// <returns>列挙された値同士の間に指定したセパレータ文字を挿入し連結した文字列</returns>
        public static string ConcatStrings(string delimiter, params string[] values)
        {
            // AsEnumerable makes the call resolve to the IEnumerable<string> overload instead of
            // this params overload again.
            return ConcatStrings(delimiter, values.AsEnumerable());
        }

        /// <summary>
        /// データベースの接続文字列を生成し提供します。
        /// </summary>
        /// <param name="provider">プロバイダ</param>
        /// <param name="dataSource">データベースのファイルパス</param>
        /// <param name="password">データベースのパスワード</param>
        /// <returns>データベースの接続文字列</returns>
        public static string CreateConnectionString(string provider, string dataSource, string password)
        {
            // The result is, for example, "Provider = P;Data Source = D;Persist Security Info =
            // False;Jet OLEDB:Database Password = X".
            var list = new List<string>();
            list.Add("Provider = " + provider);
            list.Add("Data Source = " + dataSource);
            list.Add("Persist Security Info = False");
            list.Add("Jet OLEDB:Database Password = " + password);
            return StringControler.ConcatStrings(";", list);
        }

        /// <summary>
        /// Same as the overload above, but without the password entry.
        /// </summary>
        public static string CreateConnectionString(string provider, string dataSource)
        {
            var list = new List<string>();
            list.Add("Provider = " + provider);
            list.Add("Data Source = " + dataSource);
            list.Add("Persist Security Info = False");
            return StringControler.ConcatStrings(";", list);
        }

        /// <summary>
        /// 文字列置換処理
        /// </summary>
        /// <param name="dt">処理対象Datatable</param>
        /// <param name="mapper">因数リスト</param>
        /// <param name="delimiter">区切り文字</param>
        public static void ReplaceColumn(ref DataTable dt, List<string> mapper, string delimiter)
        {
            // Every cell in every column is compared with every mapping entry. Because the cell is
            // read again for each entry, a later entry can match a value that an earlier entry
            // just wrote.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    foreach (string str in mapper)
                    {
                        // The key is the text before the first delimiter. An entry without the
                        // delimiter gives IndexOf -1, and Substring then throws
                        // ArgumentOutOfRangeException.
                        if (str.Substring(0, str.IndexOf(delimiter)) == dt.Rows[i][j].ToString())
                        {
                            // For example, the entry "1=Yes" with the delimiter "=" turns a cell
                            // "1" into "Yes".
                            dt.Rows[i][j] = str.Substring(str.IndexOf(delimiter) + delimiter.Length);
                        }
                    }
                }
            }
        }
    }
}
