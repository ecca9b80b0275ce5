/*
 * Builds a namelist from a Google Classroom download. The constructor turns the download's student
 * table into the display table, adds a property table inside a new DataSet, and builds a base
 * property table. It then stores itself on the download entity. The property tables describe which
 * student columns are keys, and the display table carries the generated ID and Parent columns.
 */
using Core;
using System.Data;
using System.Linq;

namespace Definition
{
    public class NamelistEntity_GoogleClassroom : NamelistEntity
    {
        public NamelistEntity_GoogleClassroom(long parentId, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            // The Parent value written into every display row comes from the download's
            // ParentDataUnitID.
            this.DisplayNamelistDt = createDisplayDt(downloadDataEntity_GGLCLSRM.studentDt, downloadDataEntity_GGLCLSRM.ParentDataUnitID);
            this.dataset = new DataSet();
            this.dataset.Tables.Add(createPropertyDt());
            this.BasePropertiesDt = createBasePropertiesDt();
            // The back-reference is assigned last, so the download entity only ever sees a
            // namelist whose three tables are already built.
            downloadDataEntity_GGLCLSRM.NamelistEntity_GoogleClassroom = this;
        }

        /// <summary>
        /// Works on a full copy (schema and rows) of the student table, so the download's own table
        /// is left unchanged. The source must contain the 氏名, メールアドレス, StudentId and CLASSID
        /// columns, or the row indexer throws.
        /// </summary>
        private DataTable createDisplayDt(DataTable studentDt, long parentTestId)
        {
            var namelistDt = studentDt.Copy();
            namelistDt.TableName = "NAMELIST";
            //IDとParentを追加する
            namelistDt.Columns.Add(GetColumnName_displayDt_Id(), typeof(long));
            namelistDt.Columns.Add(GetColumnName_displayDt_Parent(), typeof(long));
            // IDs follow row order starting at 1; for example, three students get IDs 1, 2 and 3,
            // all with the same parent value.
            int id = 1;
            foreach (var namelistDr in namelistDt.Rows.Cast<DataRow>())
            {
                namelistDr[GetColumnName_displayDt_Id()] = id;
                namelistDr[GetColumnName_displayDt_Parent()] = parentTestId;
                // Rewriting each cell through ToString turns a DBNull value into an empty string.
                namelistDr["氏名"] = namelistDr["氏名"].ToString();
                namelistDr["メールアドレス"] = namelistDr["メールアドレス"].ToString();
                namelistDr["StudentId"] = namelistDr["StudentId"].ToString();
                namelistDr["CLASSID"] = namelistDr["CLASSID"].ToString();
                id++;
            }
            return namelistDt;
        }

        private DataTable createDisplayDt(DataTable studentDt, long parentTestId, DataTable downloadDataTable)
        {
            var namelistDt = studentDt.Clone();
            namelistDt.Columns.Add(GetColumnName_displayDt_Id(), typeof(long));
            namelistDt.Columns.Add(GetColumnName_displayDt_Parent(), typeof(long));

            foreach (DataRow studentDr in studentDt.Rows)
            {
                var idCollection = from d in downloadDataTable.AsEnumerable()
                                   where d["StudentId"].ToString() == studentDr["StudentId"].ToString()
                                       && d["ClassID"].ToString() == studentDr["CLASSID"].ToString()
                                   select d.Field<long>("DownloadDataEntityID");
                if (idCollection.Any())
                {
                    var namelistDr = namelistDt.NewRow();
                    namelistDr[GetColumnName_displayDt_Id()] = idCollection.First();
                    namelistDr[GetColumnName_displayDt_Parent()] = parentTestId;
                    namelistDr["氏名"] = studentDr["氏名"].ToString();
                    namelistDr["メールアドレス"] = studentDr["メールアドレス"].ToString();
                    namelistDr["StudentId"] = studentDr["StudentId"].ToString();
                    namelistDr["CLASSID"] = studentDr["CLASSID"].ToString();
                    namelistDt.Rows.Add(namelistDr);
                }


            }
            return namelistDt;
        }
        /// <summary>
        /// The property table has three rows. メールアドレス and CLASSID are flagged as keys with "True",
        /// and 氏名 is not, with "False". Every row has property type "1", and all values are stored
        /// as strings. The table is named with GetTableName_Property so it can be found by name in
        /// the DataSet.
        /// </summary>
        private DataTable createPropertyDt()
        {
            DataTable propertyDt = new DataTable();
            propertyDt.Columns.Add(GetColumnName_property_PROPERTYNAME(), typeof(string));
            propertyDt.Columns.Add(GetColumnName_property_ISKEY(), typeof(string));
            propertyDt.Columns.Add(GetColumnName_property_propertyType(), typeof(string));
            propertyDt.TableName = GetTableName_Property();
            DataRow propertyDr;
            propertyDr = propertyDt.NewRow();
            propertyDr[GetColumnName_property_PROPERTYNAME()] = "メールアドレス";
            propertyDr[GetColumnName_property_ISKEY()] = "True";
            propertyDr[GetColumnName_property_propertyType()] = "1";
            propertyDt.Rows.Add(propertyDr);
            propertyDr = propertyDt.NewRow();
            propertyDr[GetColumnName_property_PROPERTYNAME()] = "CLASSID";
            propertyDr[GetColumnName_property_ISKEY()] = "True";
            propertyDr[GetColumnName_property_propertyType()] = "1";
            propertyDt.Rows.Add(propertyDr);
            propertyDr = propertyDt.NewRow();
            propertyDr[GetColumnName_property_PROPERTYNAME()] = "氏名";
            propertyDr[GetColumnName_property_ISKEY()] = "False";
            propertyDr[GetColumnName_property_propertyType()] = "1";
            propertyDt.Rows.Add(propertyDr);
            return propertyDt;
        }
        /// <summary>
        /// The base property table defines ten string columns, but only the name, key flag and type
        /// are filled in; ID, parent, digit and format columns stay DBNull. Unlike the property
        /// table, it holds two rows, メールアドレス as key and 氏名 as non-key, and has no CLASSID row.
        /// </summary>
        private DataTable createBasePropertiesDt()
        {
            DataTable basePropertiesDt = new DataTable();
            basePropertiesDt.Columns.Add(GetColumnName_property_PROPERTYID(), typeof(string));
            basePropertiesDt.Columns.Add(GetColumnName_property_PARENTID(), typeof(string));
            basePropertiesDt.Columns.Add(GetColumnName_property_PROPERTYNAME(), typeof(string));
            basePropertiesDt.Columns.Add(GetColumnName_property_propertyType(), typeof(string));
            basePropertiesDt.Columns.Add(GetColumnName_property_ISKEY(), typeof(string));
            basePropertiesDt.Columns.Add(GetColumnName_property_minimumDigit(), typeof(string));
            basePropertiesDt.Columns.Add(GetColumnName_property_maximumDigit(), typeof(string));
            basePropertiesDt.Columns.Add(GetColumnName_property_checkDigit(), typeof(string));
            basePropertiesDt.Columns.Add(GetColumnName_property_checkFormat(), typeof(string));
            basePropertiesDt.Columns.Add(GetColumnName_property_format(), typeof(string));
            DataRow propertyDr;
            propertyDr = basePropertiesDt.NewRow();
            propertyDr[GetColumnName_property_PROPERTYNAME()] = "メールアドレス";
            propertyDr[GetColumnName_property_ISKEY()] = "True";
            propertyDr[GetColumnName_property_propertyType()] = "1";
            basePropertiesDt.Rows.Add(propertyDr);
            propertyDr = basePropertiesDt.NewRow();
            propertyDr[GetColumnName_property_PROPERTYNAME()] = "氏名";
            propertyDr[GetColumnName_property_ISKEY()] = "False";
            propertyDr[GetColumnName_property_propertyType()] = "1";
            basePropertiesDt.Rows.Add(propertyDr);
            return basePropertiesDt;
        }
    }
}
