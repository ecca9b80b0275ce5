/*
 * Helpers that build DataTables. Transform pivots a table so that each source row becomes a string
 * column headed by one of its fields. The other methods create tables from XML schema or data
 * files, or from a name-and-type array.
 */
using System;
using System.Data;

namespace Core
{
    public class DataTableControler
    {
        public DataTableControler()
        {
        }

        /// <summary>
        /// Pivots the table using each row's "displayName" as the column header. For example, 3
        /// rows by 5 columns become 5 rows by 3 columns, where cell [i][j] comes from source row j,
        /// column i. The source column names themselves are not kept.
        /// </summary>
        public DataTable Transform(DataTable dt)
        {
            DataTable headerTb = makeRowHeader(dt);

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                DataRow data = headerTb.NewRow();

                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    data[j] = dt.Rows[j][i];
                }
                headerTb.Rows.Add(data);
            }

            return headerTb;
        }

        private DataTable makeRowHeader(DataTable dt)
        {
            DataTable headerTb = new DataTable();

            foreach (DataRow dataRow in dt.Rows)
            {
                // Columns.Add throws DuplicateNameException if two rows share the same header
                // value.
                headerTb.Columns.Add(dataRow["displayName"].ToString(), typeof(string));
            }
            return headerTb;
        }

        /// <summary>
        /// Performs the same pivot as Transform(dt), but takes the header text from the RowHeader
        /// column instead of "displayName".
        /// </summary>
        public DataTable Transform(DataTable dt, String RowHeader)
        {
            DataTable headerTb = makeRowHeader(dt, RowHeader);

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                DataRow data = headerTb.NewRow();

                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    data[j] = dt.Rows[j][i];
                }
                headerTb.Rows.Add(data);
            }

            return headerTb;
        }

        private DataTable makeRowHeader(DataTable dt, String RowHeader)
        {
            DataTable headerTb = new DataTable();

            foreach (DataRow dataRow in dt.Rows)
            {
                headerTb.Columns.Add(dataRow[RowHeader].ToString(), typeof(string));
            }
            return headerTb;
        }

        public DataTable makeRowHeader(String schemaFullPath)
        {
            DataTable headerTb = new DataTable();
            headerTb.ReadXmlSchema(schemaFullPath);
            return headerTb;
        }

        public DataTable makeDataTableFromXML(String dataFullPath)
        {
            DataTable datatb = new DataTable();
            datatb.ReadXml(dataFullPath);
            return datatb;
        }

        public DataTable makeDataTableFromXML(String schemaFullPath, String dataFullPath)
        {
            DataTable datatb = new DataTable();
            datatb.ReadXmlSchema(schemaFullPath);
            datatb.ReadXml(dataFullPath);
            return datatb;
        }

        /// <summary>
        /// Each array row is {name, type name}. For example,
        /// {{"name","System.String"},{"count","System.Int32"}} yields the columns No (Int16), name
        /// and count.
        /// </summary>
        public static DataTable createDtAndAddColumn(String[,] columnNameArray)
        {
            DataTable Dt = new DataTable();
            Dt.Columns.Add("No", Type.GetType("System.Int16"));
            for (int i = 0; i <= (columnNameArray.GetLength(0) - 1); i++)
            {
                String columnName = columnNameArray[i, 0];
                String type = columnNameArray[i, 1];
                // Type.GetType resolves names in mscorlib without qualification; other types need
                // an assembly-qualified name.
                Dt.Columns.Add(columnName, Type.GetType(type));
            }

            return Dt;
        }
    }
}
