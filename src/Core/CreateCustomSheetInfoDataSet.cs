/*
 * Builds an in-memory DataSet of sheet layout records and writes it to XML. The constructor copies
 * the table names and typed columns of a template DataSet. Each Add method then appends at most
 * one row to one named table, such as "Sheet", "SheetPage", "MarkCategory", "MarkArea",
 * "MarkUnit", "Part", "AdjustPoint", "Identifier", the two "Map_" tables, "OptionValue" or
 * "CategoryScoreArea". Rows refer to each other only through ID-valued columns such as sheetID or
 * markAreaId, and no relation is enforced, so the caller must keep those IDs consistent. WriteXml
 * is called once the rows are in place and writes whatever the tables hold at that moment.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;

namespace Core
{
    public class CreateCustomSheetInfoDataSet
    {
        // データセット
        DataSet mem_SheetInfoDataSet;

        /// <summary>
        /// Only table names, column names and column data types are taken from the template. Its
        /// rows, keys, constraints, relations and default values are not copied, so every table
        /// starts empty. A column that an Add method leaves unset holds DBNull.
        /// </summary>
        public CreateCustomSheetInfoDataSet(DataSet sheetInfoDataSetschema, bool isFrameLess)
        {
            // A fresh DataSet is built here rather than reusing the template, so rows added later
            // never appear in the caller's template object.
            mem_SheetInfoDataSet = new DataSet();

            //指定したデータセットを雛形にしてデータセットを作成する
            foreach (DataTable dt in sheetInfoDataSetschema.Tables)
            {
                DataTable newTbl = new DataTable();
                newTbl.TableName = dt.TableName;
                foreach (DataColumn dc in dt.Columns)
                {
                    DataColumn newCol = new DataColumn();
                    newCol.ColumnName = dc.ColumnName;
                    // Copying DataType makes each later SetField value go into a column of the
                    // template's type. For example, a long ID goes into an Int64 column, and the
                    // value must be convertible to that type.
                    newCol.DataType = dc.DataType;
                    newTbl.Columns.Add(newCol);
                }
                mem_SheetInfoDataSet.Tables.Add(newTbl);
            }
        }
        // XmlWrite
        public void WriteXml(String outputFilePath)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;

            // XmlWriter.Create replaces any existing file at outputFilePath, and this first pass
            // writes indented UTF-8 data without a schema.
            using (XmlWriter writer = XmlWriter.Create(outputFilePath, settings))
            {
                // The call after this block writes to the same path with XmlWriteMode.WriteSchema
                // and does not use this writer. The file left on disk is therefore the one from
                // that second call, holding the inline schema followed by the data.
                mem_SheetInfoDataSet.WriteXml(writer);
            }

            //スキーマを出力する
            mem_SheetInfoDataSet.WriteXml(outputFilePath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// This overload fills the "Sheet" table, despite sharing its name with the overload below
        /// that fills "SheetPage"; which one runs depends only on the argument list.
        /// </summary>
        public void AddSheetPageRow(long ID, string type, string model, string _class
                                    , long sheetPageCount, long sheetSideCount)
        {
            // Tables[tableName] returns null when the template had no table of this name, so every
            // Add method needs the template to contain its table.
            String tableName = "Sheet";

            //既に同一IDのレコードが居ないかチェック
            DataRow[] rows = mem_SheetInfoDataSet.Tables[tableName].Select("ID = " + ID.ToString());
            // Select takes a filter string such as "ID = 5" and returns an empty array when no row
            // matches. A row is added only for an ID not seen before. A second call with the same
            // ID leaves the first row unchanged and reports nothing to the caller.
            if (rows != null && rows.Length == 0)
            {
                //適当に行インスタンスを用意
                DataRow row = mem_SheetInfoDataSet.Tables[tableName].NewRow();
                //列に値を代入
                row.SetField("ID", ID);
                row.SetField("type", type);//シートタイプという物が存在しましたが、手入力
                row.SetField("model", model);//月間生産シートもしくはレセ単PCRの場合はscmdを入れてくだい
                // The parameter is named _class because class is a C# keyword; the column it fills
                // is named "class".
                row.SetField("class", _class);//プリンタの種類
                row.SetField("sheetPageCount", sheetPageCount);//DPCF 共通変数
                row.SetField("sheetSideCount", sheetSideCount);//DPCF 共通変数

                //レコード追加
                mem_SheetInfoDataSet.Tables[tableName].Rows.Add(row);
            }
        }

        /// <summary>
        /// This overload fills "SheetPage". Each page row points at its sheet through sheetID,
        /// which should match an ID passed to the "Sheet" overload, though nothing here checks
        /// that.
        /// </summary>
        public void AddSheetPageRow(long ID, long sheetID, string isFaceSide, string size, double width, double height
                                    , long sheetAngle, string identifier, long identifierID, long pageNumber)
        {
            String tableName = "SheetPage";

            //既に同一IDのレコードが居ないかチェック
            DataRow[] rows = mem_SheetInfoDataSet.Tables[tableName].Select("ID = " + ID.ToString());
            // The duplicate check is by this row's own ID only, so two pages with different IDs
            // may share the same sheetID and pageNumber.
            if (rows != null && rows.Length == 0)
            {
                //適当に行インスタンスを用意
                DataRow row = mem_SheetInfoDataSet.Tables[tableName].NewRow();
                //列に値を代入
                row.SetField("ID", ID);
                row.SetField("sheetID", sheetID); //Sheetの"ID"と紐付く
                // The flag is stored as a string, exactly as given, not as a bool.
                row.SetField("isFaceSide", isFaceSide);//表面 trueとして"true"または"True"
                row.SetField("size", size);//A4,A3,b4とか
                row.SetField("width", width);//用紙全体の幅
                row.SetField("height", height);//用紙全体の高さ
                row.SetField("sheetAngle", sheetAngle);//向きは0が縦,1が横
                row.SetField("identifier", identifier); //qr or barcode or telop
                row.SetField("identifierID", identifierID); //識別子ID
                row.SetField("pageNumber", pageNumber);//テロップページがもしかしたら2でくるかも　とりあえず入力

                //レコード追加
                mem_SheetInfoDataSet.Tables[tableName].Rows.Add(row);
            }
        }

        /// <summary>
        /// This overload also sets markFormatOld and markGroupTypeName. The shorter overload below
        /// leaves those two columns DBNull.
        /// </summary>
        public void AddMarkCategoryRow(long ID, string markCategoryName, string displayName, long sheetPageID
                                        , long readType, long orderNumber, string markFormat, string markFormatOld
                                        , long correctType, string correctTypeMatrix, string insertZero, string zero
                                        , string foreColor, string markGroupName, long markGroupType, string markGroupTypeName)
        {
            String tableName = "MarkCategory";
            //既に同一IDのレコードが居ないかチェック

            DataRow[] rows = mem_SheetInfoDataSet.Tables[tableName].Select("ID = " + ID.ToString());
            // The check is the same skip-on-duplicate-ID rule as for Sheet: an existing
            // MarkCategory with this ID is kept as it is.
            if (rows != null && rows.Length == 0)
            {
                //適当に行インスタンスを用意
                DataRow row = mem_SheetInfoDataSet.Tables[tableName].NewRow();
                //列に値を代入
                row.SetField("ID", ID);
                row.SetField("markCategoryName", markCategoryName);
                row.SetField("displayName", displayName);
                // The link to SheetPage is stored as a plain value and not checked against
                // existing SheetPage rows.
                row.SetField("sheetPageID", sheetPageID); //SheetPageの"ID"と紐付く
                row.SetField("readType", readType); // ='1':OCR   ='2':OMR   ='3':PCR
                row.SetField("orderNumber", orderNumber);
                row.SetField("markFormat", markFormat);
                row.SetField("markFormatOld", markFormatOld);
                row.SetField("correctType", correctType); // ='0':非訂正対象  ='1':訂正対象
                row.SetField("correctTypeMatrix", correctTypeMatrix);  //リマーク用
                row.SetField("insertZero", insertZero);
                row.SetField("zero", zero);
                row.SetField("foreColor", foreColor);
                row.SetField("markGroupName", markGroupName);
                row.SetField("markGroupType", markGroupType);
                row.SetField("markGroupTypeName", markGroupTypeName);
                //レコード追加
                mem_SheetInfoDataSet.Tables[tableName].Rows.Add(row);
            }
        }

        /// <summary>
        /// This overload is used when markFormatOld and markGroupTypeName are not available;
        /// otherwise it matches the longer overload column for column.
        /// </summary>
        public void AddMarkCategoryRow(long ID, string markCategoryName, string displayName, long sheetPageID
                                        , long readType, long orderNumber, string markFormat, long correctType
                                        , string correctTypeMatrix, string insertZero, string zero, string foreColor
                                        , string markGroupName, long markGroupType)
        {
            String tableName = "MarkCategory";
            //既に同一IDのレコードが居ないかチェック

            DataRow[] rows = mem_SheetInfoDataSet.Tables[tableName].Select("ID = " + ID.ToString());
            if (rows != null && rows.Length == 0)
            {
                //適当に行インスタンスを用意
                DataRow row = mem_SheetInfoDataSet.Tables[tableName].NewRow();
                //列に値を代入
                row.SetField("ID", ID);
                row.SetField("markCategoryName", markCategoryName);
                row.SetField("displayName", displayName);
                row.SetField("sheetPageID", sheetPageID); //SheetPageの"ID"と紐付く
                row.SetField("readType", readType); // ='1':OCR   ='2':OMR   ='3':PCR
                row.SetField("orderNumber", orderNumber);
                row.SetField("markFormat", markFormat);
                row.SetField("correctType", correctType); // ='0':非訂正対象  ='1':訂正対象
                row.SetField("correctTypeMatrix", correctTypeMatrix);  //リマーク用
                row.SetField("insertZero", insertZero);
                row.SetField("zero", zero);
                row.SetField("foreColor", foreColor);
                row.SetField("markGroupName", markGroupName);
                row.SetField("markGroupType", markGroupType);
                //レコード追加
                mem_SheetInfoDataSet.Tables[tableName].Rows.Add(row);
            }
        }

        /// <summary>
        /// Fills "MarkArea", one level below MarkCategory. Duplicate IDs are skipped as in the
        /// other Add methods.
        /// </summary>
        public void AddMarkAreaRow(long ID, long markCategoryId, string markAreaName, string displayName, long orderNumber
                                    , string hasBackGroundColor, long valueType)
        {
            String tableName = "MarkArea";
            //既に同一IDのレコードが居ないかチェック

            DataRow[] rows = mem_SheetInfoDataSet.Tables[tableName].Select("ID = " + ID.ToString());
            if (rows != null && rows.Length == 0)
            {
                //適当に行インスタンスを用意
                DataRow row = mem_SheetInfoDataSet.Tables[tableName].NewRow();
                //列に値を代入
                row.SetField("ID", ID);
                // The parameter name ends in "Id" rather than "ID", matching the column name
                // "markCategoryId" exactly as the template spells it.
                row.SetField("markCategoryId", markCategoryId); //MarkCategoryの"ID"と紐付く
                row.SetField("markAreaName", markAreaName);
                row.SetField("displayName", displayName);
                row.SetField("orderNumber", orderNumber);
                row.SetField("hasBackGroundColor", hasBackGroundColor);
                row.SetField("valueType", valueType);
                //レコード追加
                mem_SheetInfoDataSet.Tables[tableName].Rows.Add(row);
            }
        }

        /// <summary>
        /// Fills "MarkUnit", one level below MarkArea. x, y, width and height are stored as given,
        /// with no range or unit conversion.
        /// </summary>
        public void AddMarkUnitRow(long ID, long markAreaId, double x, double y, double width, double height
                                    , string markValue, string hasBackGroundColor, long orderNumber, long type)
        {
            String tableName = "MarkUnit";
            //既に同一IDのレコードが居ないかチェック

            DataRow[] rows = mem_SheetInfoDataSet.Tables[tableName].Select("ID = " + ID.ToString());
            if (rows != null && rows.Length == 0)
            {
                //適当に行インスタンスを用意
                DataRow row = mem_SheetInfoDataSet.Tables[tableName].NewRow();
                //列に値を代入
                row.SetField("ID", ID);
                // markAreaId should match an ID passed to AddMarkAreaRow, and that is not checked
                // here.
                row.SetField("markAreaId", markAreaId); //MarkAreaの"ID"と紐付く
                row.SetField("x", x);
                row.SetField("y", y);
                row.SetField("width", width);
                row.SetField("height", height);
                row.SetField("markValue", markValue);
                row.SetField("hasBackGroundColor", hasBackGroundColor);
                row.SetField("orderNumber", orderNumber);
                row.SetField("type", type);
                //レコード追加
                mem_SheetInfoDataSet.Tables[tableName].Rows.Add(row);
            }
        }

        /// <summary>
        /// Fills "Part". X and Y are doubles, while the disp* values are longs, so the template
        /// columns must accept those types.
        /// </summary>
        public void AddPartRow(long ID, long angle, double X, double Y, double width, double height
                                , long dispX, long dispY, long dispWidth, long dispHeight)
        {
            String tableName = "Part";
            //既に同一IDのレコードが居ないかチェック

            DataRow[] rows = mem_SheetInfoDataSet.Tables[tableName].Select("ID = " + ID.ToString());
            if (rows != null && rows.Length == 0)
            {
                //適当に行インスタンスを用意
                DataRow row = mem_SheetInfoDataSet.Tables[tableName].NewRow();
                //列に値を代入
                row.SetField("ID", ID);
                row.SetField("angle", angle);
                row.SetField("X", X);
                row.SetField("Y", Y);
                row.SetField("width", width);
                row.SetField("height", height);
                row.SetField("dispX", dispX);
                row.SetField("dispY", dispY);
                row.SetField("dispWidth", dispWidth);
                row.SetField("dispHeight", dispHeight);

                //レコード追加
                mem_SheetInfoDataSet.Tables[tableName].Rows.Add(row);
            }
        }

        /// <summary>
        /// Unlike the ID-keyed tables, this mapping table has no duplicate check. Calling it twice
        /// with the same pair, for example (3, 7), stores two identical rows.
        /// </summary>
        public void AddMap_SheetPage_AdjustPointRow(long sheetPageID, long adjustPointID)
        {
            String tableName = "Map_SheetPage_AdjustPoint";



            //適当に行インスタンスを用意
            DataRow row = mem_SheetInfoDataSet.Tables[tableName].NewRow();
            //列に値を代入
            row.SetField("sheetPageID", sheetPageID);
            row.SetField("adjustPointID", adjustPointID);

            //レコード追加
            mem_SheetInfoDataSet.Tables[tableName].Rows.Add(row);

        }

        /// <summary>
        /// Fills "AdjustPoint". Pages are linked to these points through
        /// AddMap_SheetPage_AdjustPointRow rather than through a column here.
        /// </summary>
        public void AddAdjustPointRow(long ID, double x, double y, double width, double height)
        {
            String tableName = "AdjustPoint";
            //既に同一IDのレコードが居ないかチェック

            DataRow[] rows = mem_SheetInfoDataSet.Tables[tableName].Select("ID = " + ID.ToString());
            if (rows != null && rows.Length == 0)
            {
                //適当に行インスタンスを用意
                DataRow row = mem_SheetInfoDataSet.Tables[tableName].NewRow();
                //列に値を代入
                row.SetField("ID", ID);
                row.SetField("x", x);
                row.SetField("y", y);
                row.SetField("width", width);
                row.SetField("height", height);

                //レコード追加
                mem_SheetInfoDataSet.Tables[tableName].Rows.Add(row);
            }
        }

        /// <summary>
        /// No duplicate check is made here. orderNumber is stored per pairing, so the same Part can
        /// carry a different order under each MarkCategory.
        /// </summary>
        public void AddMap_MarkCategory_PartRow(long markCategoryId, long partId, long orderNumber)
        {
            String tableName = "Map_MarkCategory_Part";

            //適当に行インスタンスを用意
            DataRow row = mem_SheetInfoDataSet.Tables[tableName].NewRow();
            //列に値を代入
            row.SetField("markCategoryId", markCategoryId); //MarkCategoryの"ID"と紐付く
            row.SetField("partId", partId); //Partの"ID"と紐付く
            row.SetField("orderNumber", orderNumber);

            //レコード追加
            mem_SheetInfoDataSet.Tables[tableName].Rows.Add(row);
        }

        /// <summary>
        /// Fills "Identifier". An existing row with the same ID is kept and the new values are
        /// dropped.
        /// </summary>
        public void AddIdentifierRow(long ID, long orientation, double x, double y, double width, double height, long barCount, double difference)
        {
            String tableName = "Identifier";
            //既に同一IDのレコードが居ないかチェック

            DataRow[] rows = mem_SheetInfoDataSet.Tables[tableName].Select("ID = " + ID.ToString());
            if (rows != null && rows.Length == 0)
            {
                //適当に行インスタンスを用意
                DataRow row = mem_SheetInfoDataSet.Tables[tableName].NewRow();
                //列に値を代入
                row.SetField("ID", ID);
                row.SetField("orientation", orientation);
                row.SetField("x", x);
                row.SetField("y", y);
                row.SetField("width", width);
                row.SetField("height", height);
                row.SetField("barCount", barCount);
                row.SetField("difference", difference);

                //レコード追加
                mem_SheetInfoDataSet.Tables[tableName].Rows.Add(row);
            }
        }

        /// <summary>
        /// No duplicate check is made here, and the row is keyed by optionValueID rather than ID.
        /// Repeated calls with the same values append repeated rows.
        /// </summary>
        public void AddOptionValueRow(long optionValueID, long attribute, long targetID, string optionName, string optionValue)
        {
            String tableName = "OptionValue";
            DataRow row = mem_SheetInfoDataSet.Tables[tableName].NewRow();
            row.SetField("optionValueID", optionValueID);
            row.SetField("attribute", attribute);
            row.SetField("targetID", targetID); //targetの"ID"と紐付く
            row.SetField("optionName", optionName);
            row.SetField("optionValue", optionValue);

            //レコード追加
            mem_SheetInfoDataSet.Tables[tableName].Rows.Add(row);
        }

        /// <summary>
        /// This table has no ID column and no duplicate check, so every call appends a new row.
        /// </summary>
        public void AddCategoryScoreArea(long sheetPageID, double x, double y, double width, double height, long direction
                                            , long type, long itemWrap, long aligment, long categoryNumber, long orderNumber)
        {
            String tableName = "CategoryScoreArea";
            DataRow row = mem_SheetInfoDataSet.Tables[tableName].NewRow();

            row.SetField("sheetPageID", sheetPageID);
            row.SetField("x", x);
            row.SetField("y", y);
            row.SetField("width", width);
            row.SetField("height", height);
            row.SetField("direction", direction);
            row.SetField("type", type);
            row.SetField("itemWrap", itemWrap);
            row.SetField("aligment", aligment);
            row.SetField("categoryNumber", categoryNumber);
            row.SetField("orderNumber", orderNumber);

            //レコード追加
            mem_SheetInfoDataSet.Tables[tableName].Rows.Add(row);
        }

        /// <summary>
        /// Returns the live table, not a copy. Rows changed through it are what WriteXml later
        /// writes. The result is null for a name the template did not contain.
        /// </summary>
        public DataTable getTargetTable(String tableName) { return mem_SheetInfoDataSet.Tables[tableName]; }

    }
}
