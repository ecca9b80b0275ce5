/*
 * Holds one form-definition set as named DataTables inside a single DataSet, and answers lookups
 * against it. A factory method sorts each requested sheet type into one of three sources: a custom
 * definition file, a free-format definition file, or the standard database. Standard types are
 * loaded first through SheetInfoDAO, following ID chains from sheet to page to category to area to
 * unit. The custom and free-format XML files are then read into the same DataSet. Every Charge
 * method stores its table through AddTable, which replaces any table with the same name, so the
 * last load of a table name wins. The query methods read those tables back with LINQ or DataTable
 * filter expressions.
 */
using CommonXDAO;
using Core;
using static Definition.Enums;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Xml;

namespace Definition
{
    /// <summary>帳票定義情報と、操作メソッドを持つクラスです。</summary>
    public partial class SheetInfoEntity
    {
        /// <summary>
        /// Holds every loaded table. ChargeCustomSheetInfo swaps in a new DataSet built from the
        /// schema file when this one has no tables, so other code must not keep a reference to it
        /// across loads.
        /// </summary>
        private DataSet sheetInfoDataSet;
        /// <summary>
        /// Keeps the sheet types exactly as the factory received them, including ones that matched
        /// no definition; GetSheetTypes returns this same sequence.
        /// </summary>
        private IEnumerable<string> sheetTypes;

        /// <summary>
        /// Kept so GetDrawAreaDt can open its own SheetInfoDAO later, after the factory has
        /// disposed of the one it used.
        /// </summary>
        public string connectionString { get; private set; }

        #region Columns

        /// <summary>
        /// Column names of the table built by GetSheettypenameAndKeyTypeDt.
        /// </summary>
        private const string columnName_SheetTypeAndKeyTypeDt_SheetId = "sheetId";
        private const string columnName_SheetTypeAndKeyTypeDt_Sheettypename = "シート型番";
        private const string columnName_SheetTypeAndKeyTypeDt_KeyType = "キータイプ";

        /// <summary>
        /// Column names of the mark-category and choices table; the static getters below let
        /// callers read those columns without repeating the literals.
        /// </summary>
        private const string columnName_MarkCategoryAndChoicesDt_MarkCategoryName = "カテゴリ名";
        private const string columnName_MarkCategoryAndChoicesDt_MarkGroupType = "マークグループタイプ";
        private const string columnName_MarkCategoryAndChoicesDt_Choices = "選択肢";

        public static string GetColumnName_SheetTypeAndKeyTypeDt_KeyType()
        {
            return columnName_SheetTypeAndKeyTypeDt_KeyType;
        }

        public static string GetColumnName_MarkCategoryAndChoicesDt_MarkCategoryName()
        {
            return columnName_MarkCategoryAndChoicesDt_MarkCategoryName;
        }

        public static string GetColumnName_MarkCategoryAndChoicesDt_MarkGroupType()
        {
            return columnName_MarkCategoryAndChoicesDt_MarkGroupType;
        }

        public static string GetColumnName_MarkCategoryAndChoicesDt_Choices()
        {
            return columnName_MarkCategoryAndChoicesDt_Choices;
        }

        #endregion

        #region Tables

        /// <summary>
        /// Replaces rather than appends, because DataTableCollection.Add throws on a duplicate
        /// table name. The table is stored under dt.TableName, not under the name of the property
        /// that called this method.
        /// </summary>
        private void AddTable(DataTable dt)
        {
            if (sheetInfoDataSet.Tables.Contains(dt.TableName))
            {
                sheetInfoDataSet.Tables.Remove(dt.TableName);
            }

            sheetInfoDataSet.Tables.Add(dt);
        }

        /// <summary>
        /// Each table property reads its table by a fixed name and yields null when no such table
        /// is loaded. Its setter goes through AddTable, so the getter finds the assigned table only
        /// if that table's TableName equals the fixed name, here "Sheet".
        /// </summary>
        private DataTable sheet
        {
            get
            {
                return this.sheetInfoDataSet.Tables["Sheet"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable sheetPage
        {
            get
            {
                return this.sheetInfoDataSet.Tables["SheetPage"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable identifier
        {
            get
            {
                return this.sheetInfoDataSet.Tables["Identifier"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable adjustPoint
        {
            get
            {
                return this.sheetInfoDataSet.Tables["AdjustPoint"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable part
        {
            get
            {
                return this.sheetInfoDataSet.Tables["Part"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable markCategory
        {
            get
            {
                return this.sheetInfoDataSet.Tables["MarkCategory"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable markArea
        {
            get
            {
                return this.sheetInfoDataSet.Tables["MarkArea"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable markUnit
        {
            get
            {
                return this.sheetInfoDataSet.Tables["MarkUnit"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        /// <summary>
        /// The stored name contains a hyphen, "MarkCategory_Barcode_NW-7", which differs from the
        /// property name.
        /// </summary>
        private DataTable markCategoryBarcodeNW7
        {
            get
            {
                return this.sheetInfoDataSet.Tables["MarkCategory_Barcode_NW-7"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable markCategoryQRcode
        {
            get
            {
                return this.sheetInfoDataSet.Tables["MarkCategory_QRcode"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable markCategoryTesseract
        {
            get
            {
                return this.sheetInfoDataSet.Tables["MarkCategory_Tesseract"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable mapMarkCategoryPart
        {
            get
            {
                return this.sheetInfoDataSet.Tables["Map_MarkCategory_Part"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable mapSheetPageAdjustPoint
        {
            get
            {
                return this.sheetInfoDataSet.Tables["Map_SheetPage_AdjustPoint"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable optionValue
        {
            get
            {
                return this.sheetInfoDataSet.Tables["OptionValue"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable drawSetting
        {
            get
            {
                return this.sheetInfoDataSet.Tables["DrawSetting"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable drawArea
        {
            get
            {
                return this.sheetInfoDataSet.Tables["DrawArea"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        private DataTable markCategoryDescription
        {
            get
            {
                return this.sheetInfoDataSet.Tables["MarkCategory_Description"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        /// <summary>
        /// The property spelling differs from the stored table name "CategoryScoreArea"; only the
        /// string is used at run time.
        /// </summary>
        private DataTable categorySocreArea
        {
            get
            {
                return this.sheetInfoDataSet.Tables["CategoryScoreArea"];
            }
            set
            {
                this.AddTable(value);
            }
        }

        #endregion

        #region Create

        /// <summary>
        /// Private, so instances come only from the CreateSheetInfoEntity factories, which also
        /// fill the DataSet.
        /// </summary>
        private SheetInfoEntity(IEnumerable<string> sheetTypes, string connectionString)
        {
            this.sheetTypes = sheetTypes;

            this.sheetInfoDataSet = new DataSet();

            this.connectionString = connectionString;
        }

        /// <summary>
        /// Reads the save root from user configuration, with an empty default, and passes it on as
        /// the parent of the FreeFormat folder.
        /// </summary>
        public static SheetInfoEntity CreateSheetInfoEntity(string connectionString, string customSheetDirectoryPath, IEnumerable<string> sheetTypes, BaseDAO.DBType targetDB)
        {
            string rootSaveDirectoryPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
            return CreateSheetInfoEntity(connectionString, customSheetDirectoryPath, rootSaveDirectoryPath, sheetTypes, targetDB);
        }

        /// <summary>
        /// The order of loads matters. Standard tables are loaded first, then each custom file,
        /// then each free-format file, and these files are read into the DataSet the standard load
        /// built. SetPartAngle runs only for the custom types, and insertValueToCategoryScoreArea
        /// runs last, on whatever was loaded.
        /// </summary>
        public static SheetInfoEntity CreateSheetInfoEntity(string connectionString, string customSheetDirectoryPath, string rootSaveDirectoryPath, IEnumerable<string> sheetTypes, BaseDAO.DBType targetDB)
        {
            SheetInfoEntity sheetInfoEntity = new SheetInfoEntity(sheetTypes, connectionString);

            List<string> standardSheetTypes = new List<string>();
            List<string> customSheetXMLFilePaths = new List<string>();
            List<string> freeFormatSheetXMLFilePaths = new List<string>();

            string freeFormatDirectoryPath = Path.Combine(rootSaveDirectoryPath, "FreeFormat");

            List<string> partAngleSetSheetTypes = new List<string>();

            // For type "A01", customSheetDirectoryPath\A01.sssetting wins. Otherwise
            // rootSaveDirectoryPath\FreeFormat\A01.sssetting is used. Otherwise A01 is looked up
            // in the database.
            foreach (var item in sheetTypes)
            {
                string customSheetFilePath = Path.Combine(customSheetDirectoryPath, item + ".sssetting");
                string sssettingPath = Path.Combine(freeFormatDirectoryPath, item + ".sssetting");

                //>20200302 標準帳票判定方法追加
                //カスタム帳票がある場合はカスタム帳票、フリーフォーマットがある場合はフリーフォーマット、無い場合は標準帳票とする
                if (File.Exists(customSheetFilePath))
                {
                    customSheetXMLFilePaths.Add(customSheetFilePath);
                    partAngleSetSheetTypes.Add(item);
                }
                else if (File.Exists(sssettingPath))
                {
                    freeFormatSheetXMLFilePaths.Add(sssettingPath);
                }
                //<20200302 標準帳票判定方法追加
                else
                {
                    standardSheetTypes.Add(item);
                }
            }

            // The DAO is disposed right after the standard load; later lookups open their own
            // connection.
            using (SheetInfoDAO sheetInfoDAO = new SheetInfoDAO(connectionString, targetDB))
            {
                sheetInfoEntity.ChargeStandardSheetInfo(sheetInfoDAO, standardSheetTypes.ToArray());
            }
            foreach (var item in customSheetXMLFilePaths)
            {
                sheetInfoEntity.ChargeCustomSheetInfo(item);
            }
            //>20200302 標準帳票判定方法追加
            foreach (var item in freeFormatSheetXMLFilePaths)
            {
                sheetInfoEntity.ChargeCustomSheetInfo(item);
            }

            // Free-format types are not added to partAngleSetSheetTypes, so only custom-file types
            // get this step.
            if (partAngleSetSheetTypes.Count > 0)
            {
                sheetInfoEntity.SetPartAngle(partAngleSetSheetTypes);
            }

            //>2019-07-05 過去問作成時にOptionValueにCategoryScoreを持ってくるように保存
            sheetInfoEntity.insertValueToCategoryScoreArea();

            return sheetInfoEntity;
        }

        /// <summary>
        /// Keeps the three-argument form working by assuming SQLite as the database type.
        /// </summary>
        [Obsolete("引数でDBTypeを指定してください")]
        public static SheetInfoEntity CreateSheetInfoEntity(string connectionString, string customSheetDirectoryPath, IEnumerable<string> sheetTypes)
        {
            return SheetInfoEntity.CreateSheetInfoEntity(connectionString, customSheetDirectoryPath, sheetTypes, BaseDAO.DBType.SQLite);
        }

        /// <summary>
        /// Returns 0 as soon as any loaded sheet row has sheetSideCount 2, and 1 otherwise,
        /// including when the Sheet table has no rows. For example, side counts {1, 2} give 0.
        /// </summary>
        public int GetScanningSide()
        {
            var dt = this.sheetInfoDataSet.Tables["Sheet"];
            foreach (var row in dt.Rows)
            {
                var dr = (DataRow)row;

                if (Convert.ToInt32(dr.Field<object>("sheetSideCount")) == 2)
                {
                    return 0;
                }
            }
            return 1;
        }

        /// <summary>
        /// DataSet.Copy duplicates both the structure and the rows, so changes to the result do not
        /// reach this entity.
        /// </summary>
        public DataSet CopyDataSet()
        {
            return this.sheetInfoDataSet.Copy();
        }

        /// <summary>
        /// DataSet.Clone copies only the table structure and schema, with no rows, for building a
        /// new set of the same shape.
        /// </summary>
        public DataSet CloneDataSet()
        {
            return this.sheetInfoDataSet.Clone();
        }

        public IEnumerable<string> GetSheetTypes()
        {
            return this.sheetTypes;
        }
        #endregion

        #region Charge

        /// <summary>
        /// The Charge methods are public entry points for storing a table; each replaces any loaded
        /// table of the same name through AddTable.
        /// </summary>
        public void ChargeSheet(DataTable dt)
        {
            this.sheet = dt;
        }

        public void ChargeSheetPage(DataTable dt)
        {
            this.sheetPage = dt;
        }

        public void ChargeIdentifier(DataTable dt)
        {
            this.identifier = dt;
        }

        public void ChargeAdjustPoint(DataTable dt)
        {
            this.adjustPoint = dt;
        }

        public void ChargePart(DataTable dt)
        {
            this.part = dt;
        }

        public void ChargeMarkCategory(DataTable dt)
        {
            this.markCategory = dt;
        }

        public void ChargeMarkArea(DataTable dt)
        {
            this.markArea = dt;
        }

        public void ChargeMarkUnit(DataTable dt)
        {
            this.markUnit = dt;
        }

        public void ChargeMarkCategoryBarcodeNW7(DataTable dt)
        {
            this.markCategoryBarcodeNW7 = dt;
        }

        public void ChargeMarkCategoryTesseract(DataTable dt)
        {
            this.markCategoryTesseract = dt;
        }

        public void ChargeMarkCategoryQRcode(DataTable dt)
        {
            this.markCategoryQRcode = dt;
        }

        public void ChargeMapMarkCategoryPart(DataTable dt)
        {
            this.mapMarkCategoryPart = dt;
        }

        public void ChargeMapSheetPageAdjustPoint(DataTable dt)
        {
            this.mapSheetPageAdjustPoint = dt;
        }

        public void ChargeOptionValue(DataTable dt)
        {
            this.optionValue = dt;
        }

        /// <summary>
        /// Stores a table under whatever TableName it carries; used for tables that have no
        /// property of their own.
        /// </summary>
        public void ChargeTable(DataTable dt)
        {
            this.AddTable(dt);
        }

        public void ChargeDesc(DataTable dt)
        {
            this.markCategoryDescription = dt;
        }

        public void ChargeCategoryScoreArea(DataTable dt)
        {
            this.categorySocreArea = dt;
        }

        /// <summary>
        /// Builds all standard tables by walking IDs outward: sheet IDs give pages, page IDs give
        /// categories, and category IDs give barcode, OCR and QR settings, areas, part maps,
        /// descriptions and score areas. Area IDs then give units. When no sheet row comes back,
        /// nothing is stored at all.
        /// </summary>
        protected void ChargeStandardSheetInfo(SheetInfoDAO dao, string[] sheetTypes)
        {
            DataTable dtSheet;

            //>2020/2/2 帳票種別対応
            if (Core.ConfigControler.GetAppConfigValue("SHEET_APP", "") != "")
            {
                // SHEET_APP must be an integer; int.Parse throws otherwise. Its value selects the
                // sheet-to-application join query instead of the plain query by type.
                var appSetting = (SHEET_APP)int.Parse(Core.ConfigControler.GetAppConfigValue("SHEET_APP", "").ToString());
                dtSheet = dao.GetSheetsJoinSheet_APP(sheetTypes, (long)appSetting);

            }
            else//<2020/2/2 帳票種別対応
            {
                dtSheet = dao.GetSheet(sheetTypes);
            }

            if (dtSheet.Rows.Count > 0)
            {
                long[] sheetIDs = (from row in dtSheet.AsEnumerable()
                                   select row.Field<long>("ID")).ToArray();
                DataTable dtSheetPage = dao.GetSheetPage(sheetIDs);

                long[] sheetPageIDs = (from row in dtSheetPage.AsEnumerable()
                                       select row.Field<long>("ID")).ToArray();
                DataTable dtMarkCategory = dao.GetMarkCategory(sheetPageIDs);

                long[] markCategoryIDs = (from row in dtMarkCategory.AsEnumerable()
                                          select row.Field<long>("ID")).ToArray();
                DataTable dtMarkCategoryBarcodeNW7 = dao.GetMarkCategoryBarcodeNW7(markCategoryIDs);
                DataTable dtMarkCategoryTesseract = dao.GetMarkCategoryTesseract(markCategoryIDs);
                DataTable dtMarkCategoryQRcode = dao.GetMarkCategoryQRcode(markCategoryIDs);

                DataTable dtMarkArea = dao.GetMarkArea(markCategoryIDs);

                long[] markAreaIDs = (from row in dtMarkArea.AsEnumerable()
                                      select row.Field<long>("ID")).ToArray();
                DataTable dtMarkUnit = dao.GetMarkUnit(markAreaIDs);

                DataTable dtMapSheetPageAdjustPoint = dao.GetMapSheetPageAdjustPoint(sheetPageIDs);

                DataTable dtMapMarkCategoryPart = dao.GetMapMarkCategoryPart(markCategoryIDs);

                DataTable dtDesc = dao.GetMarkCategoryDescription(markCategoryIDs);

                DataTable dtCategoryScoreArea = dao.GetCategoryScoreArea(sheetPageIDs);

                DataTable dtOptionValue = dao.GetOptionValue();

                // Part IDs come from two sources: the category-to-part map, and OptionValue rows
                // that tag a part with a parentSheetPageID.
                List<long> partIDs = new List<long>();
                partIDs.AddRange((from row in dtMapMarkCategoryPart.AsEnumerable()
                                  select row.Field<long>("partId")));
                // The where clauses run in order, so long.Parse sees only Part rows named
                // parentSheetPageID. Their optionValue must be numeric, and only parts on a page
                // loaded here are kept.
                partIDs.AddRange(from row in dtOptionValue.AsEnumerable()
                                 where row.Field<long>("attribute") == (long)Enums.Attribute.Part && row.Field<string>("optionName") == "parentSheetPageID"
                                 where sheetPageIDs.Contains(long.Parse(row.Field<string>("optionValue")))
                                 select row.Field<long>("targetID"));
                DataTable dtPart = dao.GetPart(partIDs);

                // Adjust points, identifiers and option values are fetched without an ID filter,
                // unlike the other tables.
                DataTable dtAdjustPoint = dao.GetAdjustPoint();

                DataTable dtIdentifier = dao.GetIdentifier();

                this.ChargeSheet(dtSheet);
                this.ChargeSheetPage(dtSheetPage);
                this.ChargeMarkCategory(dtMarkCategory);
                this.ChargeMarkCategoryBarcodeNW7(dtMarkCategoryBarcodeNW7);
                this.ChargeMarkCategoryTesseract(dtMarkCategoryTesseract);
                this.ChargeMarkCategoryQRcode(dtMarkCategoryQRcode);
                this.ChargeMarkArea(dtMarkArea);
                this.ChargeMarkUnit(dtMarkUnit);
                this.ChargeAdjustPoint(dtAdjustPoint);
                this.ChargeIdentifier(dtIdentifier);
                this.ChargePart(dtPart);
                this.ChargeMapSheetPageAdjustPoint(dtMapSheetPageAdjustPoint);
                this.ChargeMapMarkCategoryPart(dtMapMarkCategoryPart);
                this.ChargeOptionValue(dtOptionValue);

                this.ChargeDesc(dtDesc);

                this.ChargeCategoryScoreArea(dtCategoryScoreArea);

                // These extra tables are keyed by sheet ID and stored under the names the DAO
                // gives them.
                this.ChargeTable(dao.GetColumnError(sheetIDs));
                this.ChargeTable(dao.GetColumnErrorOption(sheetIDs));
                this.ChargeTable(dao.GetCorrectGroup(sheetIDs));
                this.ChargeTable(dao.GetGroups(sheetIDs));
                this.ChargeTable(dao.GetIsUsed(sheetIDs));
                this.ChargeTable(dao.GetScannedDataPage(sheetIDs));
                this.ChargeTable(dao.GetMapGroupMarkCategory(sheetIDs));
                this.ChargeTable(dao.GetDrawSetting(sheetIDs));
            }
        }

        /// <summary>
        /// Converts each string with int.Parse, so any non-numeric or out-of-range entry throws and
        /// no array is returned.
        /// </summary>
        private static int[] GetIntArray(string[] stringArray)
        {
            return Array.ConvertAll(stringArray, value =>
            {
                return int.Parse(value);
            });
        }

        /// <summary>
        /// When no table exists yet, because the standard load found no rows or had no types, the
        /// schema file is read first so the XML rows land in typed tables. Otherwise rows are read
        /// into the tables already present.
        /// </summary>
        protected void ChargeCustomSheetInfo(string xmlFilePath)
        {
            if (this.sheetInfoDataSet.Tables.Count == 0)
            {
                string schemaXMLFilePath = SettingFilesPath.GetSheetInfoSchemaFilePath();

                this.sheetInfoDataSet = new DataSet();
                this.sheetInfoDataSet.ReadXmlSchema(schemaXMLFilePath);
            }

            this.sheetInfoDataSet.ReadXml(xmlFilePath);
        }

        /// <summary>
        /// Writes indented UTF-8 with an inline schema, so the file carries its table definitions
        /// along with the rows. XmlWriter.Create replaces any existing file at the path.
        /// </summary>
        public void WriteXml(string outputFilePath)
        {
            XmlWriterSettings outputXMLWriterSettings = new XmlWriterSettings();
            outputXMLWriterSettings.Indent = true;
            outputXMLWriterSettings.Encoding = System.Text.Encoding.UTF8;

            using (XmlWriter writer = XmlWriter.Create(outputFilePath, outputXMLWriterSettings))
            {
                this.sheetInfoDataSet.WriteXml(writer, XmlWriteMode.WriteSchema);
            }
        }
        #endregion

        #region GetData

        /// <summary>
        /// One row per loaded sheet: its ID, its type and its key type. The key type is the OR of
        /// the number (1) and grade-class-number (4) bits found in the markGroupType of the sheet's
        /// categories, so 1 is a number-only sheet, 4 or 5 a grade/class/number sheet.
        /// </summary>
        public DataTable GetSheettypenameAndKeyTypeDt()
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add(columnName_SheetTypeAndKeyTypeDt_SheetId, typeof(long));
            dataTable.Columns.Add(columnName_SheetTypeAndKeyTypeDt_Sheettypename, typeof(string));
            dataTable.Columns.Add(columnName_SheetTypeAndKeyTypeDt_KeyType, typeof(long));

            // The mask keeps only the two key bits; all other markGroupType bits are dropped.
            long keyBits = (long)(MarkGroupType.number | MarkGroupType.gradeClassNumber);
            foreach (DataRow sheetRow in this.sheet.Rows)
            {
                long sheetID = Convert.ToInt64(sheetRow["ID"]);
                long[] sheetPageIDs = this.sheetPage.AsEnumerable()
                    .Where(page => Convert.ToInt64(page["sheetID"]) == sheetID)
                    .Select(page => Convert.ToInt64(page["ID"])).ToArray();
                // A sheet whose categories have markGroupType 1 and 6 gets 1 | (6 & 5) = 1 | 4 =
                // 5. A sheet with no categories keeps the seed value 0.
                long keyType = this.markCategory.AsEnumerable()
                    .Where(category => sheetPageIDs.Contains(Convert.ToInt64(category["sheetPageID"])))
                    .Aggregate(0L, (bits, category) => bits | (Convert.ToInt64(category["markGroupType"]) & keyBits));

                DataRow row = dataTable.NewRow();
                row[columnName_SheetTypeAndKeyTypeDt_SheetId] = sheetID;
                row[columnName_SheetTypeAndKeyTypeDt_Sheettypename] = sheetRow["type"].ToString();
                row[columnName_SheetTypeAndKeyTypeDt_KeyType] = keyType;
                dataTable.Rows.Add(row);
            }
            return dataTable;
        }

        /// <summary>
        /// 作図エリア情報。A custom sheet brings its DrawArea table in its definition file; a standard
        /// sheet's areas are read from the sheet information database.
        /// </summary>
        public DataTable GetDrawAreaDt(string sheetType)
        {
            // When a DrawArea table is loaded it is returned as it stands, and sheetType is not
            // applied to it.
            if (this.drawArea != null)
            {
                return this.drawArea;
            }
            // This always opens the database as SQLite, whatever type the factory was given, and
            // disposes of the DAO once the table is read.
            using (var dao = new SheetInfoDAO(this.connectionString, BaseDAO.DBType.SQLite))
            {
                return dao.GetDrawArea(sheetType);
            }
        }

        public DataRow[] GetSheets()
        {
            // Select with no filter returns every row of the Sheet table as an array.
            return this.sheet.Select();
        }

        public DataRow GetSheet(int sheetID)
        {
            // The int argument is widened to long for the comparison with the ID column.
            IEnumerable<DataRow> queryResult = from row in this.sheet.AsEnumerable()
                                               where row.Field<long>("ID") == sheetID
                                               select row;

            // DefaultIfEmpty(null) makes First return null instead of throwing when no row
            // matches; with several matches, the first in table order is returned.
            return queryResult.DefaultIfEmpty(null).First();
        }

        public DataRow GetSheet(string sheetType)
        {
            IEnumerable<DataRow> queryResult = from row in this.sheet.AsEnumerable()
                                               where row.Field<string>("type") == sheetType
                                               select row;

            // Same rule as the ID lookup: null when no sheet has this type, otherwise the first
            // match.
            return queryResult.DefaultIfEmpty(null).First();
        }

        public long getMaxIDToSheet()
        {
            long sheetID = 0;

            // Returns 0 when the Sheet table is absent or has no rows.
            if (this.sheet != null)
            {
                // Max over an empty table yields DBNull, which the check below turns into 0.
                object maxID = this.sheet.Compute("Max(ID)", null);
                if (maxID != DBNull.Value)
                {
                    sheetID = Convert.ToInt64(maxID);
                }
            }

            return sheetID;
        }

        public DataRow GetSheetPage(int sheetPageID)
        {
            // Returns the first page with this ID, or null when none matches.
            IEnumerable<DataRow> queryResult = from row in this.sheetPage.AsEnumerable()
                                               where row.Field<long>("ID") == sheetPageID
                                               select row;

            foreach (var row in queryResult)
            {
                return row;
            }

            return null;
        }

        //>2018/11/12 List定義画面のページ挿入選択で、改ページにて探すための処理
        public DataRow GetSheetPage(string identifierValue)
        {
            // Matches on the page's identifier string exactly, case included; null when no page
            // carries it.
            IEnumerable<DataRow> queryResult = from row in this.sheetPage.AsEnumerable()
                                               where row.Field<string>("identifier") == identifierValue
                                               select row;

            foreach (var row in queryResult)
            {
                return row;
            }

            return null;
        }
        //<2018/11/12 List定義画面のページ挿入選択で、改ページにて探すための処理

        public DataRow[] GetSheetPages(int sheetID)
        {
            // The filter is a DataTable expression; an int needs no quoting, so sheet 3 gives
            // "sheetID = 3".
            string filter = "sheetID = " + sheetID.ToString();

            return this.sheetPage.Select(filter);
        }

        //>2018/11/20 SheetIDがなくても、該当ページの情報を返すメソッド
        public DataRow GetSheetPageForPageNumber(int pageNumber)
        {
            // This is not limited to one sheet, so when several sheets are loaded the first page
            // with that number in table order is returned.
            IEnumerable<DataRow> queryResult = from row in this.sheetPage.AsEnumerable()
                                               where row.Field<long>("pageNumber") == pageNumber
                                               select row;

            foreach (var row in queryResult)
            {
                return row;
            }

            return null;
        }
        //<2018/11/20 SheetIDがなくても、該当ページの情報を返すメソッド

        public List<int> getSheetAngleFromSheetType(string sheetType)
        {
            // Joins every sheet of this type to its pages; an unknown type gives an empty list.
            var result = from sheet in this.sheet.AsEnumerable()
                         where sheet.Field<string>("type") == sheetType
                         join sheetPage in this.sheetPage.AsEnumerable()
                         on sheet.Field<long>("ID") equals sheetPage.Field<long>("sheetID")
                         select new { sheet, sheetPage };

            // Angles come back in page order. Pages 2 (angle 90) and 1 (angle 0) give [0, 90].
            var sheetAngleList = from c in result
                                 orderby c.sheetPage.Field<long>("pageNumber")
                                 select (int)c.sheetPage.Field<long>("sheetAngle");

            List<int> sheetAngleListW = new List<int>();
            foreach (var item in sheetAngleList)
            {
                sheetAngleListW.Add(item);
            }

            // This is the same list instance as sheetAngleListW, not a copy.
            List<int> sheetAngleListH = sheetAngleListW;
            return sheetAngleListH;
        }

        public int getSheetAngleFromCategoryID(int markCategoryID)
        {
            DataRow dr = getMarkCategory(markCategoryID);
            // The category's sheetPageID, a long, is narrowed to int to reuse the int page lookup.
            DataRow sheetPage = GetSheetPage((int)dr.Field<Int64>("sheetPageID"));

            int sheetAngle = (int)sheetPage.Field<Int64>("sheetAngle");

            return sheetAngle;
        }

        public int getSheetAngleFromUnitID(int markUnitID)
        {
            // Walks the chain from unit to area to category to page; a break at any link drops the
            // row.
            var result = from unit in this.markUnit.AsEnumerable()
                         where unit.Field<long>("ID") == markUnitID
                         join area in this.markArea.AsEnumerable()
                         on unit.Field<long>("markAreaID") equals area.Field<long>("ID")
                         join category in this.markCategory.AsEnumerable()
                         on area.Field<long>("markCategoryID") equals category.Field<long>("ID")
                         join sheetPage in this.sheetPage.AsEnumerable()
                         on category.Field<long>("sheetPageID") equals sheetPage.Field<long>("ID")
                         select new { unit, area, category, sheetPage };

            var sheetAngle = from c in result
                             select (int)c.sheetPage.Field<long>("sheetAngle");

            // First throws InvalidOperationException when no unit with this ID reaches a page.
            return sheetAngle.First();
        }

        public long getMaxIDToSheetPage()
        {
            long sheetPageID = 0;

            // Returns 0 when the SheetPage table is absent or has no rows.
            if (this.sheetPage != null)
            {
                // Same empty-table rule as getMaxIDToSheet: a DBNull maximum leaves the result at
                // 0.
                object maxID = this.sheetPage.Compute("Max(ID)", null);
                if (maxID != DBNull.Value)
                {
                    sheetPageID = Convert.ToInt64(maxID);
                }
            }

            return sheetPageID;
        }

        public DataRow GetIdentifierInfo(int identifierID)
        {
            // The ID must exist; an empty result makes drs[0] throw.
            DataRow[] drs = this.identifier.Select("ID = " + identifierID.ToString());

            return drs[0];
        }

        public DataRow[] GetAdjustPoint(int sheetPageID)
        {
            // The later orderby becomes the primary key and the sort is stable, so points come out
            // by Y, with ties broken by X.
            var query = from map in this.mapSheetPageAdjustPoint.AsEnumerable()
                        where map.Field<long>("sheetPageID") == sheetPageID
                        join adjPt in this.adjustPoint.AsEnumerable()
                        on map.Field<long>("adjustPointID") equals adjPt.Field<long>("ID")
                        orderby adjPt.Field<double>("X")
                        orderby adjPt.Field<double>("Y")
                        select adjPt;

            return query.ToArray();
        }
        #endregion
    }
}
