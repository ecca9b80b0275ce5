/*
 * Fills a scanned-data entity with its initial rows, built from sheet-info configuration for the
 * selected sheet types. The public entry points load a ScannedDataEntity, either for the whole
 * store or for one data unit, and act only when it has no sheet pages yet, or in the data-unit
 * variants when its sheet types have changed. They then build a SheetInfoEntity and hand both to
 * SetDefaultValue. For each sheet, SetDefaultValue either copies the stored
 * ScannedDataDefaultValue rows (CopyDefaultValueFromSheetInfo) or generates rows by walking pages,
 * mark categories, areas, units and parts (CreateDefaultValue). Every builder appends rows to the
 * same entity passed by ref and takes new IDs from the entity's Generate* methods, so the order of
 * calls decides which row gets which ID. Nothing reaches the database until UpdateDataBase runs;
 * the pre-install variant leaves that step to its caller.
 */
using static Core.BaseDAO;
using Definition;
using static Definition.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Attribute = Definition.Enums.Attribute;

namespace CommonSettingBL
{
    /// <summary>
    /// All members are static and the class holds no fields. All state built up during a call lives
    /// in the ScannedDataEntity passed along by ref.
    /// </summary>
    public class ScannedDataDefaultValueSetterBL
    {
        /// <summary>
        /// 帳票情報の設定内容を帳票データに反映する。
        /// </summary>
        /// <param name="selectedSheetTypes">帳票種類</param>
        /// <param name="connStringScannedData">読取データ接続文字列</param>
        /// <param name="connStringSheetInfo">帳票情報接続文字列</param>
        /// <param name="customSheetInfoDirectoryPath">帳票情報Customフォルダパス</param>
        /// <param name="scannedDataDBType">読み取りデータDB接続DBタイプ</param>
        /// <param name="sheetInfoDBType">リーダー設定DB接続DBタイプ</param>
        public static void SetScannedDataDefaultValue(string[] selectedSheetTypes, string connStringScannedData, string connStringSheetInfo, string customSheetInfoDirectoryPath, DBType scannedDataDBType, DBType sheetInfoDBType)
        {
            // Loads the scanned data without a data unit ID, so the page check below looks at the
            // whole store.
            ScannedDataEntity scannedDataEntity = GetScannedDataEntity(connStringScannedData, scannedDataDBType);
            // Defaults are written only when no sheet page rows exist. If any page exists, the
            // method returns without touching the data, so a repeated call leaves existing data
            // alone.
            if (scannedDataEntity.GetSheetPage().Length == 0)
            {
                SheetInfoEntity sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connStringSheetInfo, customSheetInfoDirectoryPath, selectedSheetTypes, sheetInfoDBType);
                SetDefaultValue(selectedSheetTypes, ref scannedDataEntity, sheetInfoEntity);
                // Persists the rows added in memory by SetDefaultValue; without this call they
                // would be discarded with the entity.
                scannedDataEntity.UpdateDataBase();
            }
        }

        /// <summary>
        /// 帳票情報の設定内容を帳票データに反映する。
        /// </summary>
        /// <param name="selectedSheetTypes">帳票種類</param>
        /// <param name="connStringScannedData">読取データ接続文字列</param>
        /// <param name="dataUnitID">データ単位ID</param>
        /// <param name="connStringSheetInfo">帳票情報接続文字列</param>
        /// <param name="customSheetInfoDirectoryPath">帳票情報Customフォルダパス</param>
        /// <param name="scannedDataDBType">読み取りデータDB接続DBタイプ</param>
        /// <param name="sheetInfoDBType">リーダー設定DB接続DBタイプ</param>
        /// <param name="isFrameLess">枠なしマーク判定</param>
        public static void SetScannedDataDefaultValueUseDataUnit(string[] selectedSheetTypes, string connStringScannedData, long dataUnitID, string connStringSheetInfo, string customSheetInfoDirectoryPath, DBType scannedDataDBType, DBType sheetInfoDBType, bool isFrameLess)
        {
            // Loads only the rows of this data unit, so the page check below applies to that unit
            // alone.
            ScannedDataEntity scannedDataEntity = GetScannedDataEntityUseDataUnit(connStringScannedData, dataUnitID, scannedDataDBType, isFrameLess);
            // An empty unit gets defaults for the selected types and is saved at once.
            if (scannedDataEntity.GetSheetPage().Length == 0)
            {
                SheetInfoEntity sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connStringSheetInfo, customSheetInfoDirectoryPath, selectedSheetTypes, sheetInfoDBType);
                SetDefaultValue(selectedSheetTypes, ref scannedDataEntity, sheetInfoEntity);
                scannedDataEntity.UpdateDataBase();
            }
            else
            {
                // A unit that already has pages is rebuilt only when GetSheetCount reports zero;
                // otherwise it is left unchanged.
                if (scannedDataEntity.GetSheetCount() == 0)
                {
                    // SequenceEqual is order-sensitive. Stored types {"A","B"} against selected
                    // {"B","A"} count as different and trigger the delete-and-rebuild below.
                    if (!scannedDataEntity.GetSheetTypes().SequenceEqual(selectedSheetTypes))
                    {
                        //読み取りデータの帳票種類を削除
                        ScannedDataEntityUseDataUnit.DeleteData(connStringScannedData, dataUnitID, scannedDataDBType);

                        //帳票情報から読み取りデータをセットする
                        SheetInfoEntity sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connStringSheetInfo, customSheetInfoDirectoryPath, selectedSheetTypes, sheetInfoDBType);
                        // DeleteData works on the database through the connection string and data
                        // unit ID, not through the loaded entity. The new defaults are then
                        // appended to the entity loaded before the delete.
                        SetDefaultValue(selectedSheetTypes, ref scannedDataEntity, sheetInfoEntity);

                        // Writes the regenerated rows after the database delete has already taken
                        // effect.
                        scannedDataEntity.UpdateDataBase();
                    }
                }
            }
        }

        /// <summary>
        /// 事前インストール
        /// 帳票情報の設定内容を帳票データに反映する。
        /// </summary>
        /// <param name="selectedSheetTypes">帳票種類</param>
        /// <param name="connStringScannedData">読取データ接続文字列</param>
        /// <param name="dataUnitID">データ単位ID</param>
        /// <param name="connStringSheetInfo">帳票情報接続文字列</param>
        /// <param name="customSheetInfoDirectoryPath">帳票情報Customフォルダパス</param>
        /// <param name="scannedDataDBType">読み取りデータDB接続DBタイプ</param>
        /// <param name="sheetInfoDBType">リーダー設定DB接続DBタイプ</param>
        /// <param name="scannedDataEntity">読み取りデータ</param>
        /// <param name="isFrameLess">枠なしマーク判定</param>
        public static void SetScannedDataDefaultValueUseDataUnitForPreInstall(string[] selectedSheetTypes, string connStringScannedData, long dataUnitID, string connStringSheetInfo, string customSheetInfoDirectoryPath, DBType scannedDataDBType, DBType sheetInfoDBType, ref ScannedDataEntity scannedDataEntity, bool isFrameLess)
        {
            // Overwrites the caller's ref argument, so any entity passed in is replaced by a
            // freshly loaded one and the caller receives the result.
            scannedDataEntity = GetScannedDataEntityUseDataUnit(connStringScannedData, dataUnitID, scannedDataDBType, isFrameLess);
            // Follows the same branching as SetScannedDataDefaultValueUseDataUnit but never calls
            // UpdateDataBase. The caller must persist the returned entity.
            if (scannedDataEntity.GetSheetPage().Length == 0)
            {
                SheetInfoEntity sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connStringSheetInfo, customSheetInfoDirectoryPath, selectedSheetTypes, sheetInfoDBType);
                SetDefaultValue(selectedSheetTypes, ref scannedDataEntity, sheetInfoEntity);
            }
            else
            {
                // In the rebuild branch, DeleteData below still runs against the database
                // immediately, even though the new rows stay in memory until the caller saves
                // them.
                if (scannedDataEntity.GetSheetCount() == 0)
                {
                    if (!scannedDataEntity.GetSheetTypes().SequenceEqual(selectedSheetTypes))
                    {
                        //読み取りデータの帳票種類を削除
                        ScannedDataEntityUseDataUnit.DeleteData(connStringScannedData, dataUnitID, scannedDataDBType);

                        //帳票情報から読み取りデータをセットする
                        SheetInfoEntity sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connStringSheetInfo, customSheetInfoDirectoryPath, selectedSheetTypes, sheetInfoDBType);
                        // The rows are added only to the entity handed back through the ref
                        // parameter.
                        SetDefaultValue(selectedSheetTypes, ref scannedDataEntity, sheetInfoEntity);
                    }
                }
            }
        }

        /// <summary>
        /// 読み取りデータのEntityを取得する。
        /// 帳票情報に設定された内容を読み取りデータのEntityに保存するかはこの時点では未定。
        /// </summary>
        /// <param name="connectionString">接続文字列</param>
        /// <param name="targetDBType">ターゲットのDBタイプ</param>
        /// <returns>読み取りデータEntity</returns>
        private static ScannedDataEntity GetScannedDataEntity(string connectionString, DBType targetDBType)
        {
            // Plain construction with no data unit filter; the rows are not saved until a caller
            // invokes UpdateDataBase.
            return new ScannedDataEntity(connectionString, targetDBType);
        }

        /// <summary>
        /// 読み取りデータのEntityを取得する。
        /// 帳票情報に設定された内容を読み取りデータのEntityに保存するかはこの時点では未定。
        /// </summary>
        /// <param name="connectionString">接続文字列</param>
        /// <param name="dataUnitID">データ単位ID</param>
        /// <param name="targetDBType">ターゲットのDBタイプ</param>
        /// <param name="isFrameLess">枠なしマーク判定</param>
        /// <returns>データ単位ID付き読み取りデータEntity</returns>
        public static ScannedDataEntity GetScannedDataEntityUseDataUnit(string connectionString, long dataUnitID, DBType targetDBType, bool isFrameLess = false)
        {
            // Always builds a ScannedDataEntityUseDataUnit behind the base type;
            // CopyScannedDataImageFile depends on this when it casts the result back. isFrameLess
            // defaults to false when omitted.
            return new ScannedDataEntityUseDataUnit(connectionString, dataUnitID, targetDBType, true, isFrameLess, false);
        }


        /// <summary>
        /// 帳票情報の設定値を読み取りデータに設定する。
        /// </summary>
        /// <param name="selectedSheetTypes">対象の帳票種類</param>
        /// <param name="scannedDataEntity">読み取りデータ</param>
        /// <param name="sheetInfoEntity">帳票情報</param>
        public static void SetDefaultValue(string[] selectedSheetTypes, ref ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            // Sheets without stored defaults are collected here and handled after the loop, so
            // every copied sheet is written before any generated one.
            List<DataRow> noDefaultValueSheets = new List<DataRow>();
            foreach (string selectedSheetType in selectedSheetTypes)
            {
                DataRow sheet = sheetInfoEntity.GetSheet(selectedSheetType);
                // Only the "ScannedDataPage" table decides whether a sheet has stored defaults.
                // Convert.ToInt32 throws OverflowException if the long ID exceeds the int range.
                DataRow[] scannedDataDefaultValues = sheetInfoEntity.GetScannedDataDefaultValue(Convert.ToInt32(sheet.Field<long>("ID")), "ScannedDataPage");
                // One or more stored page rows sends the whole sheet down the copy path, including
                // its groups, correct groups and column errors.
                if (scannedDataDefaultValues.Count() > 0)
                {
                    CopyDefaultValueFromSheetInfo(sheet, ref scannedDataEntity, sheetInfoEntity);
                }
                else
                {
                    noDefaultValueSheets.Add(sheet);
                }
            }
            // Generated sheets are processed in the order they were selected, after all copied
            // sheets.
            foreach (DataRow sheet in noDefaultValueSheets)
            {
                CreateDefaultValue(sheet, ref scannedDataEntity, sheetInfoEntity);
            }
        }

        /// <summary>
        /// 帳票の情報をもとに、読み取りデータの初期データを生成する。
        /// </summary>
        /// <param name="sheet">帳票情報</param>
        /// <param name="scannedDataEntity">読み取りデータ</param>
        /// <param name="sheetInfoEntity">帳票情報</param>
        private static void CreateDefaultValue(DataRow sheet, ref ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            // Part IDs are collected across all pages and categories of this sheet and
            // deduplicated at the end, so a part shared by several categories yields only one part
            // row.
            List<int> partIds = new List<int>();
            //帳票のIDを取得
            int sheetID = Convert.ToInt32(sheet.Field<long>("ID"));
            //帳票のIDから帳票ページリストを取得
            DataRow[] sheetPages = sheetInfoEntity.GetSheetPages(sheetID);
            //帳票ページ単位の処理
            for (int sheetPageIndex = 0; sheetPageIndex < sheetPages.Length; sheetPageIndex++)
            {
                //帳票ページの取得
                DataRow sheetPage = sheetPages[sheetPageIndex];
                //帳票ページのIDを取得
                int sheetPageID = Convert.ToInt32(sheetPage.Field<long>("ID"));
                //読み取りデータの帳票ページに値を設定
                int scannedDataPageID = scannedDataEntity.GenerateScannedDataPageID();
                // Each sheet page gets exactly one page row with a freshly generated ID. Every
                // group created for this page below points to that ID.
                SetDefaultValue_ScannedDataPage(ref scannedDataEntity, sheet, sheetPage, scannedDataPageID);

                //帳票ページの読み取りリストを取得
                DataRow[] markCategories = sheetInfoEntity.GetMarkCategories(sheetPageID);
                // Reset to -1 for each page, so a correct group never spans two pages. If the
                // first category of a page is errorExcluded without the number flag, it inherits
                // -1 as its correct group ID.
                int? beforeCorrectGroupID = -1;
                //読み取りリスト単位の処理
                for (int markCategoryIndex = 0; markCategoryIndex < markCategories.Length; markCategoryIndex++)
                {
                    //読み取りリストを取得
                    DataRow markCategory = markCategories[markCategoryIndex];
                    //読み取りリストのIDを取得
                    int markCategoryID = Convert.ToInt32(markCategory.Field<long>("ID"));
                    //マークのグループタイプを取得
                    MarkGroupType groupType = (MarkGroupType)(markCategory.Field<long>("markGroupType"));
                    // The correct group ID is chosen in one of three ways: error-excluded
                    // categories, a number category continuing the previous one with the same
                    // group name, or a fresh group.
                    int correctGroupID;
                    // Error-excluded number categories get a new correct group but no
                    // duplication-error row. Error-excluded categories without the number flag
                    // join the previous category's group.
                    if ((groupType & MarkGroupType.errorExcluded) == MarkGroupType.errorExcluded)
                    {
                        if ((groupType & MarkGroupType.number) == MarkGroupType.number)
                        {
                            correctGroupID = scannedDataEntity.GenerateCorrectGroupID();
                            //正誤区分の初期値を取得して設定
                            SetDefaultValue_CorrectGroup(ref scannedDataEntity, correctGroupID);
                        }
                        else
                        {
                            // The cast cannot fail because beforeCorrectGroupID is only ever
                            // assigned non-null ints.
                            correctGroupID = (int)beforeCorrectGroupID;
                        }
                    }
                    else if ((groupType & MarkGroupType.number) == MarkGroupType.number
                     && markCategoryIndex > 0 && ((MarkGroupType)(markCategories[markCategoryIndex - 1].Field<long>("markGroupType")) & MarkGroupType.number) == MarkGroupType.number
                     && markCategory.Field<string>("markGroupName") == markCategories[markCategoryIndex - 1].Field<string>("markGroupName"))
                    {
                        // Example: three number categories named "Q1", "Q1", "Q2" in a row. The
                        // first gets a new correct group, the second reuses it, and the third gets
                        // a new one because its name differs.
                        correctGroupID = (int)beforeCorrectGroupID;
                    }
                    else
                    {
                        // Any other category starts its own correct group. Only number categories
                        // also get a duplication-error column error that targets this correct
                        // group.
                        correctGroupID = scannedDataEntity.GenerateCorrectGroupID();
                        //正誤区分の初期値を取得して設定
                        SetDefaultValue_CorrectGroup(ref scannedDataEntity, correctGroupID);

                        if ((groupType & MarkGroupType.number) == MarkGroupType.number)
                        {
                            //読み取り区分の初期値を取得して設定
                            SetDefaultValue_ColumnError_DuplicationError(ref scannedDataEntity, sheetInfoEntity, correctGroupID);
                        }
                    }

                    // Each mark category gets its own group ID on this path, so groups and
                    // categories pair one to one here.
                    int groupID = scannedDataEntity.GenerateGroupID();
                    //グループの初期値を取得して設定
                    SetDefaultValue_Group(
                        ref scannedDataEntity,
                        markCategory,
                        groupID,
                        scannedDataPageID,
                        correctGroupID);
                    //カテゴリの初期値を取得して設定
                    SetDefaultValue_Category(
                        ref scannedDataEntity,
                        markCategory,
                        groupID);

                    //マーク属性
                    SetOptionValue(markCategory, "ID", Attribute.MarkCategory, ref scannedDataEntity, sheetInfoEntity);

                    //領域リストを取得
                    DataRow[] markAreas = sheetInfoEntity.GetMarkAreas(markCategoryID);
                    //領域リスト単位の処理
                    for (int markAreaIndex = 0; markAreaIndex < markAreas.Length; markAreaIndex++)
                    {
                        //領域リストのIDを取得
                        int markAreaID = Convert.ToInt32(markAreas[markAreaIndex].Field<long>("ID"));

                        //領域属性
                        SetOptionValue(markAreas[markAreaIndex], "ID", Attribute.MarkArea, ref scannedDataEntity, sheetInfoEntity);

                        //単位リストを取得
                        DataRow[] markUnits = sheetInfoEntity.GetMarkUnits(markAreaID);

                        //単位属性
                        SetOptionValue(markUnits, "ID", Attribute.MarkUnit, ref scannedDataEntity, sheetInfoEntity);
                    }

                    // Runs once per category, after its area and unit option values. It may add no
                    // row when the category's flags require no error check.
                    SetDefaultValue_ColumnError(
                        ref scannedDataEntity,
                        sheetInfoEntity,
                        groupID,
                        markCategory);

                    //詳細情報リストを取得
                    DataRow[] mapMarkCategoryParts = sheetInfoEntity.GetMapMarkCategoryParts(markCategoryID);
                    //詳細情報リスト単位の処理
                    for (int mapMarkCategoryPartIndex = 0; mapMarkCategoryPartIndex < mapMarkCategoryParts.Length; mapMarkCategoryPartIndex++)
                    {
                        // Each mapping row is copied as-is, and its part ID is remembered so the
                        // part itself is added once later.
                        DataRow mapMarkCategoryPart = mapMarkCategoryParts[mapMarkCategoryPartIndex];
                        //詳細情報リストの設定
                        SetDefaultValue_MapMarkCategoryPart(ref scannedDataEntity, mapMarkCategoryPart);
                        //詳細情報のIDを取得
                        int partId = Convert.ToInt32(mapMarkCategoryPart.Field<long>("partId"));
                        partIds.Add(partId);
                    }

                    // Remembered so the next category on this page can join the same correct
                    // group.
                    beforeCorrectGroupID = correctGroupID;
                }
            }
            //詳細情報のIDを取得
            int[] partIdList = partIds.Distinct().ToArray();
            // Part rows and their option values are added only after all pages are done, once per
            // distinct part ID.
            foreach (int partId in partIdList)
            {
                //詳細情報の取得
                DataRow part = sheetInfoEntity.GetPart(partId);
                //詳細情報の設定
                SetDefaultValue_Part(ref scannedDataEntity, part);

                //詳細設定属性
                DataRow[] optionValues = sheetInfoEntity.GetOptionValueRows(Attribute.Part, partId);
                // Copies the part's option values; each copy gets a new option value ID while
                // keeping the part ID as its target.
                for (int optionValueIndex = 0; optionValueIndex < optionValues.Length; optionValueIndex++)
                {
                    SetDefaultValue_OptionValue(ref scannedDataEntity, optionValues[optionValueIndex]);
                }
            }
        }

        /// <summary>
        /// 帳票ページの設定初期値を取得し、読み取りデータに設定を行う。
        /// </summary>
        /// <param name="scannedDataEntity">読み取りデータ</param>
        /// <param name="sheet">帳票</param>
        /// <param name="sheetPage">帳票ページ</param>
        private static void SetDefaultValue_ScannedDataPage(ref ScannedDataEntity scannedDataEntity, DataRow sheet, DataRow sheetPage, int scannedDataPageID)
        {
            //空のルールを取得
            DataRow row = scannedDataEntity.GetNewScannedDataPageRow();

            //値を設定
            row.SetField("scannedDataPageID", scannedDataPageID);
            // sheetType and pageCount come from the sheet rather than the page, so every page row
            // of one sheet carries the same values.
            row.SetField("sheetType", sheet.Field<string>("type"));
            row.SetField("pageCount", sheet.Field<long>("sheetPageCount"));
            row.SetField("identifierValue", sheetPage.Field<string>("identifier"));
            row.SetField("pageNumber", sheetPage.Field<long>("pageNumber"));
            // The page angle is taken from the sheet page's sheetAngle column.
            row.SetField("angle", sheetPage.Field<long>("sheetAngle"));

            // The row is added to the entity's scanned-data page table in memory only.
            scannedDataEntity.AddScannedDataPageRow(row);
        }

        /// <summary>
        /// The correct group row carries only its ID; every other column keeps whatever the new row
        /// was created with.
        /// </summary>
        private static void SetDefaultValue_CorrectGroup(ref ScannedDataEntity scannedDataEntity, int correctGroupID)
        {
            //空のルールを取得
            DataRow row = scannedDataEntity.GetNewCorrectGroupRow();

            //値を設定
            row.SetField("correctGroupID", correctGroupID);

            scannedDataEntity.AddCorrectGroupRow(row);
        }

        /// <summary>
        /// グループの設定初期値を取得し、読み取りデータに設定を行う。
        /// </summary>
        /// <param name="scannedDataEntity">読み取りデータ</param>
        /// <param name="markCategory">読み取りリスト</param>
        /// <param name="groupID">グループID</param>
        /// <param name="scannedDataPageID">読み取りデータページID</param>
        private static void SetDefaultValue_Group(
            ref ScannedDataEntity scannedDataEntity,
            DataRow markCategory,
            int groupID,
            int scannedDataPageID,
            int correctGroupID)
        {
            bool isKey;

            // Goes through Convert.ToInt64 on the boxed value, so the column need not hold exactly
            // a long, unlike the Field<long> reads elsewhere.
            MarkGroupType markGroupType = (MarkGroupType)Convert.ToInt64(markCategory.Field<object>("markGroupType"));

            // True only for number categories that carry neither the answer nor the scoring flag.
            // For example, number|answer gives false.
            bool isCorrectGroup = (MarkGroupType.number & markGroupType) == MarkGroupType.number && !((MarkGroupType.answer & markGroupType) == MarkGroupType.answer) && !((MarkGroupType.scoring & markGroupType) == MarkGroupType.scoring);

            isKey = isCorrectGroup;

            //空のルールを取得
            DataRow row = scannedDataEntity.GetNewGroupRow();

            //値を設定
            row.SetField("groupID", groupID);
            row.SetField("scannedDataPageID", scannedDataPageID);
            row.SetField("correctGroupID", correctGroupID);
            // Stored as the string "True" or "False" from bool.ToString, not as a boolean.
            row.SetField("isKey", isKey.ToString());
            row.SetField("orderNumber", markCategory.Field<long>("orderNumber"));
            row.SetField("displayName", markCategory.Field<string>("displayName"));
            // The page flag forces correctType to 1 and ignores the category's own correctType.
            if ((MarkGroupType.page & markGroupType) == MarkGroupType.page)
            {
                row.SetField("correctType", 1L);
            }
            else
            {
                row.SetField("correctType", markCategory.Field<long>("correctType"));
            }
            // The category's displayName is written both to displayName and to
            // markCategoryDisplayName.
            row.SetField("markCategoryDisplayName", markCategory.Field<string>("displayName"));
            row.SetField("markGroupName", markCategory.Field<string>("markGroupName"));

            scannedDataEntity.AddGroupRow(row);
        }

        /// <summary>
        /// 読み取りリストの設定初期値を取得し、読み取りデータに設定を行う。
        /// </summary>
        /// <param name="scannedDataEntity">読み取りデータ</param>
        /// <param name="markCategory">読み取りリスト</param>
        /// <param name="groupID">グループID</param>
        private static void SetDefaultValue_Category(ref ScannedDataEntity scannedDataEntity, DataRow markCategory, int groupID)
        {
            //空のルールを取得
            DataRow row = scannedDataEntity.GetNewMarkCategoryRow();

            //値を設定
            row.SetField("markCategoryID", markCategory.Field<long>("ID"));
            // Links the category to its group. On the copy path several categories can share one
            // copied group ID.
            row.SetField("groupID", groupID);
            row.SetField("markCategoryName", markCategory.Field<string>("markCategoryName"));
            row.SetField("displayName", markCategory.Field<string>("displayName"));
            row.SetField("readType", markCategory.Field<long>("readType"));
            row.SetField("orderNumber", markCategory.Field<long>("orderNumber"));
            row.SetField("markFormat", markCategory.Field<string>("markFormat"));
            row.SetField("correctType", markCategory.Field<long>("correctType"));
            row.SetField("correctTypeMatrix", markCategory.Field<string>("correctTypeMatrix"));
            row.SetField("insertZero", markCategory.Field<string>("insertZero"));
            row.SetField("zero", markCategory.Field<string>("zero"));
            row.SetField("foreColor", markCategory.Field<string>("foreColor"));
            row.SetField("markGroupName", markCategory.Field<string>("markGroupName"));
            // The raw flag value is stored so later code can test the same MarkGroupType bits.
            row.SetField("markGroupType", markCategory.Field<long>("markGroupType"));

            scannedDataEntity.AddMarkCategoryRow(row);
        }

        /// <summary>
        /// 詳細情報リストの設定初期値を取得し、読み取りデータに設定を行う。
        /// </summary>
        /// <param name="scannedDataEntity">読み取りデータ</param>
        /// <param name="mapMarkCategoryPart">詳細情報リスト</param>
        private static void SetDefaultValue_MapMarkCategoryPart(ref ScannedDataEntity scannedDataEntity, DataRow mapMarkCategoryPart)
        {
            //空のルールを取得
            DataRow row = scannedDataEntity.GetNewMapMarkCategoryPartRow();

            //値を設定
            row.SetField("markCategoryID", mapMarkCategoryPart.Field<long>("markCategoryID"));
            // The original sheet-info category and part IDs are kept, not regenerated, so they
            // must match the IDs used for the part rows.
            row.SetField("partID", mapMarkCategoryPart.Field<long>("partID"));
            row.SetField("orderNumber", mapMarkCategoryPart.Field<long>("orderNumber"));

            scannedDataEntity.AddMapMarkCategoryPartRow(row);
        }

        /// <summary>
        /// 詳細情報の設定初期値を取得し、読み取りデータに設定を行う。
        /// </summary>
        /// <param name="scannedDataEntity">読み取りデータ</param>
        /// <param name="part">詳細情報</param>
        private static void SetDefaultValue_Part(ref ScannedDataEntity scannedDataEntity, DataRow part)
        {
            //空のルールを取得
            DataRow row = scannedDataEntity.GetNewPartRow();

            //値を設定
            row.SetField("partID", part.Field<long>("ID"));
            // Angle and the display box are read as long, while X, Y, width and height are read as
            // double; a column with a different type makes Field<T> throw.
            row.SetField("angle", part.Field<long>("angle"));
            row.SetField("X", part.Field<double>("X"));
            row.SetField("Y", part.Field<double>("Y"));
            row.SetField("width", part.Field<double>("width"));
            row.SetField("height", part.Field<double>("height"));
            row.SetField("dispX", part.Field<long>("dispX"));
            row.SetField("dispY", part.Field<long>("dispY"));
            row.SetField("dispWidth", part.Field<long>("dispWidth"));
            row.SetField("dispHeight", part.Field<long>("dispHeight"));

            scannedDataEntity.AddPartRow(row);
        }

        /// <summary>
        /// 詳細設定の設定初期値を取得し、読み取りデータに設定を行う。
        /// </summary>
        /// <param name="scannedDataEntity">読み取りデータ</param>
        /// <param name="optionValue">詳細設定＋α</param>
        private static void SetDefaultValue_OptionValue(ref ScannedDataEntity scannedDataEntity, DataRow optionValue)
        {
            //空のルールを取得
            DataRow row = scannedDataEntity.GetNewOptionValueRow();

            // Each copy gets a new option value ID from the entity. The attribute and targetID
            // columns still refer to the sheet-info object the value belongs to.
            long optionValueID = scannedDataEntity.GenerateOptionValueID();

            //値を設定
            row.SetField("optionValueID", optionValueID);
            row.SetField("attribute", optionValue.Field<long>("attribute"));
            row.SetField("targetID", optionValue.Field<long>("targetID"));
            row.SetField("optionName", optionValue.Field<string>("optionName"));
            row.SetField("optionValue", optionValue.Field<string>("optionValue"));

            scannedDataEntity.AddOptionValueRow(row);
        }

        /// <summary>
        /// 読取時のエラー分の情報を設定する。
        /// </summary>
        private static void SetDefaultValue_ColumnError(
            ref ScannedDataEntity scannedDataEntity,
            SheetInfoEntity sheetInfoEntity,
            int groupID,
            DataRow markCategory)
        {
            // Reads the flags with Field<long>, so markGroupType must be stored as a long here.
            MarkGroupType markGroupType = (MarkGroupType)markCategory.Field<long>("markGroupType");
            // The ID is generated before it is known whether a column error row will be added.
            // Option rows below refer to it.
            int columnErrorID = scannedDataEntity.GenerateColumnErrorID();

            // エラーチェックを設定する
            Definition.Enums.ErrorJudgeType errorEnum = Definition.Enums.ErrorJudgeType.noError;
            // 必須回答未設定列間違い判定
            if ((MarkGroupType.scoring & markGroupType) == MarkGroupType.scoring)
            {
                errorEnum |= ErrorJudgeType.notScoring;
                errorEnum |= ErrorJudgeType.notScoring;
            }
            // 複数回答列間違い判定
            if ((MarkGroupType.number & markGroupType) == MarkGroupType.number || (MarkGroupType.scoreMark & markGroupType) == MarkGroupType.scoreMark)
            {
                // Number and scoreMark categories get the multi-mark and mark-format checks, plus
                // three option rows: maxMarkDigit, minMarkDigit and markFormat.
                errorEnum |= ErrorJudgeType.multiMarkError;
                if (markCategory.Field<long>("readType") == (long)ReadType.digitalMark)
                {
                    errorEnum |= ErrorJudgeType.multiMarkError;
                }
                // The area count is used for both max and min digits. For example, 3 mark areas
                // gives "3" for each.
                int markAreaMax = sheetInfoEntity.GetMarkAreas(Convert.ToInt32(markCategory.Field<long>("ID"))).Length;
                SetDefaultValue_ColumnErrorOption(ref scannedDataEntity, columnErrorID, "maxMarkDigit", markAreaMax.ToString());
                SetDefaultValue_ColumnErrorOption(ref scannedDataEntity, columnErrorID, "minMarkDigit", markAreaMax.ToString());
                // m_columnErrorのwrongColTypeMatrixに配置越え検知判定を一旦設定(以前読み込んだ帳票情報のデータが設定に残るので、空なら明示的上書き)
                errorEnum |= ErrorJudgeType.markFormatError;
                string markFormat = markCategory.Field<string>("markFormat");
                SetDefaultValue_ColumnErrorOption(ref scannedDataEntity, columnErrorID, "markFormat", markFormat);
            }
            // 列間違い判定の設定がある場合、m_columnErrorに設定する
            if (errorEnum != Definition.Enums.ErrorJudgeType.noError)
            {
                // Added only when at least one flag was set. The option rows above are written
                // under the same ID either way.
                DataRow row = scannedDataEntity.GetNewColumnErrorRow();
                row.SetField("columnErrorID", columnErrorID);
                row.SetField("targetID", groupID);
                // targetType 0 marks the target as a group ID, while the duplication-error row
                // uses 1 for a correct group ID.
                row.SetField("targetType", 0);
                row.SetField("orderNumber", 1);
                row.SetField("checkError", (int)errorEnum);
                scannedDataEntity.AddColumnErrorRow(row);
            }
        }

        /// <summary>
        /// Adds one name/value option row under an existing column error ID. The value is stored as
        /// a string, so numbers are passed already formatted.
        /// </summary>
        private static void SetDefaultValue_ColumnErrorOption(
            ref ScannedDataEntity scannedDataEntity,
            int columnErrorID,
            string optionName,
            string optionValue)
        {
            DataRow row = scannedDataEntity.GetNewColumnErrorOptionRow();
            row.SetField("columnErrorID", columnErrorID);
            row.SetField("optionName", optionName);
            row.SetField("optionValue", optionValue);
            scannedDataEntity.AddColumnErrorOptionRow(row);
        }

        /// <summary>
        /// The duplication flag is always set, so every call adds exactly one column error row,
        /// targeting the correct group with targetType 1.
        /// </summary>
        private static void SetDefaultValue_ColumnError_DuplicationError(
            ref ScannedDataEntity scannedDataEntity,
            SheetInfoEntity sheetInfoEntity,
            int correctGourpID)
        {
            int columnErrorID = scannedDataEntity.GenerateColumnErrorID();

            // エラーチェックを設定する
            Definition.Enums.ErrorJudgeType errorEnum = Definition.Enums.ErrorJudgeType.noError;

            // 正誤に対し、エラー重複警告を出力する設定を行う
            errorEnum |= ErrorJudgeType.duplicationError;

            // 列間違い判定の設定がある場合、m_columnErrorに設定する
            if (errorEnum != ErrorJudgeType.noError)
            {
                DataRow row = scannedDataEntity.GetNewColumnErrorRow();
                row.SetField("columnErrorID", columnErrorID);
                row.SetField("targetID", correctGourpID);
                row.SetField("targetType", 1);
                row.SetField("orderNumber", 1);
                row.SetField("checkError", (int)errorEnum);
                scannedDataEntity.AddColumnErrorRow(row);
            }
        }

        /// <summary>
        /// 帳票情報の設定値をもとに読み取りデータに設定する。
        /// </summary>
        private static void CopyDefaultValueFromSheetInfo(DataRow sheet, ref ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            // The copy path reuses the IDs stored in the default-value rows instead of generating
            // new ones.
            int sheetID = Convert.ToInt32(sheet.Field<long>("ID"));

            // Each copy returns the newly added rows. Their stored ID columns are then used to
            // fetch that object's option values.
            DataRow[] scannedDataPages = CopyScannedDataDefaultValue(sheetID, "ScannedDataPage", ref scannedDataEntity, sheetInfoEntity);
            SetOptionValue(scannedDataPages, "scannedDataPageID", Attribute.ScannedDataPage, ref scannedDataEntity, sheetInfoEntity);

            DataRow[] groups = CopyScannedDataDefaultValue(sheetID, "Groups", ref scannedDataEntity, sheetInfoEntity);
            SetOptionValue(groups, "groupID", Attribute.Group, ref scannedDataEntity, sheetInfoEntity);

            DataRow[] correctGroups = CopyScannedDataDefaultValue(sheetID, "CorrectGroup", ref scannedDataEntity, sheetInfoEntity);
            SetOptionValue(correctGroups, "correctGroupID", Attribute.CorrectGroup, ref scannedDataEntity, sheetInfoEntity);

            // ColumnError, ColumnErrorOption and IsUsed rows are copied without option values, and
            // no column errors are generated on this path.
            CopyScannedDataDefaultValue(sheetID, "ColumnError", ref scannedDataEntity, sheetInfoEntity);

            CopyScannedDataDefaultValue(sheetID, "ColumnErrorOption", ref scannedDataEntity, sheetInfoEntity);

            CopyScannedDataDefaultValue(sheetID, "IsUsed", ref scannedDataEntity, sheetInfoEntity);


            List<int> partIds = new List<int>();
            // Categories are not stored as defaults. They are rebuilt from sheet info for each
            // copied group, using the category IDs recorded for that group.
            foreach (DataRow group in groups)
            {
                int groupID = Convert.ToInt32(group.Field<long>("groupID"));

                int[] markCategoryIDs = sheetInfoEntity.GetScannedDataDefaultValueMarkCategoryIDs(groupID);
                foreach (int markCategoryID in markCategoryIDs)
                {
                    // マークカテゴリを取得
                    DataRow markCategory = sheetInfoEntity.getMarkCategory(markCategoryID);
                    // マークカテゴリのデフォルト値を追加
                    SetDefaultValue_Category(ref scannedDataEntity, markCategory, groupID);
                    // マーク属性
                    SetOptionValue(markCategory, "ID", Attribute.MarkCategory, ref scannedDataEntity, sheetInfoEntity);

                    // 領域リストを取得
                    DataRow[] markAreas = sheetInfoEntity.GetMarkAreas(markCategoryID);
                    // 領域リスト単位の処理
                    for (int markAreaIndex = 0; markAreaIndex < markAreas.Length; markAreaIndex++)
                    {
                        // 領域リストのIDを取得
                        int markAreaID = Convert.ToInt32(markAreas[markAreaIndex].Field<long>("ID"));

                        // 領域属性
                        SetOptionValue(markAreas[markAreaIndex], "ID", Attribute.MarkArea, ref scannedDataEntity, sheetInfoEntity);

                        // 単位リストを取得
                        DataRow[] markUnits = sheetInfoEntity.GetMarkUnits(markAreaID);

                        // 単位属性
                        SetOptionValue(markUnits, "ID", Attribute.MarkUnit, ref scannedDataEntity, sheetInfoEntity);
                    }

                    // 詳細情報リストを取得
                    DataRow[] mapMarkCategoryParts = sheetInfoEntity.GetMapMarkCategoryParts(markCategoryID);
                    // 詳細情報リスト単位の処理
                    for (int mapMarkCategoryPartIndex = 0; mapMarkCategoryPartIndex < mapMarkCategoryParts.Length; mapMarkCategoryPartIndex++)
                    {
                        DataRow mapMarkCategoryPart = mapMarkCategoryParts[mapMarkCategoryPartIndex];
                        SetDefaultValue_MapMarkCategoryPart(ref scannedDataEntity, mapMarkCategoryPart);
                        // Collected across all groups and deduplicated below, so a shared part is
                        // added once.
                        int partID = Convert.ToInt32(mapMarkCategoryPart.Field<long>("partId"));
                        partIds.Add(partID);
                    }
                }
            }

            // 詳細情報の設定
            int[] partIdList = partIds.Distinct().ToArray();
            // As in CreateDefaultValue, each distinct part gets one part row plus copies of its
            // Part option values.
            foreach (int partId in partIdList)
            {
                DataRow part = sheetInfoEntity.GetPart(partId);
                SetDefaultValue_Part(ref scannedDataEntity, part);

                DataRow[] optionValues = sheetInfoEntity.GetOptionValueRows(Attribute.Part, partId);
                for (int optionValueIndex = 0; optionValueIndex < optionValues.Length; optionValueIndex++)
                {
                    SetDefaultValue_OptionValue(ref scannedDataEntity, optionValues[optionValueIndex]);
                }
            }

        }

        /// <summary>
        /// ScannedDataDefaultValueを読取りデータに反映する
        /// </summary>
        private static DataRow[] CopyScannedDataDefaultValue(
            int sheetID,
            string tableName,
            ref ScannedDataEntity scannedDataEntity,
            SheetInfoEntity sheetInfoEntity)
        {
            // Copies every column of the target table by name from each stored row. Extra source
            // columns are ignored, and a target column missing from the source makes the indexer
            // throw ArgumentException.
            List<DataRow> rows = new List<DataRow>();
            DataRow[] defaultValues = sheetInfoEntity.GetScannedDataDefaultValue(sheetID, tableName);
            foreach (DataRow row in defaultValues)
            {
                // GetNewRow and AddRow take the table name given as an argument, so a single
                // helper serves every table listed in CopyDefaultValueFromSheetInfo.
                DataRow newRow = scannedDataEntity.GetNewRow(tableName);
                foreach (DataColumn column in newRow.Table.Columns)
                {
                    newRow[column.ColumnName] = row[column.ColumnName];
                }
                scannedDataEntity.AddRow(tableName, newRow);
                rows.Add(newRow);
            }
            // Returns the added rows in source order, or an empty array when nothing is stored for
            // the table.
            return rows.ToArray();
        }

        /// <summary>
        /// Reads the target's ID from the named column and narrows it to int. It then copies every
        /// option value stored for that attribute and ID, each with a new option value ID.
        /// </summary>
        private static void SetOptionValue(
            DataRow targetRow,
            string idColumnName,
            Attribute attribute,
            ref ScannedDataEntity scannedDataEntity,
            SheetInfoEntity sheetInfoEntity)
        {
            int targetID = Convert.ToInt32(targetRow.Field<long>(idColumnName));
            DataRow[] optionValues = sheetInfoEntity.GetOptionValueRows(attribute, targetID);
            for (int optionValueIndex = 0; optionValueIndex < optionValues.Length; optionValueIndex++)
            {
                SetDefaultValue_OptionValue(ref scannedDataEntity, optionValues[optionValueIndex]);
            }
        }
        /// <summary>
        /// Applies the single-row overload to each row in turn. An empty array adds nothing.
        /// </summary>
        private static void SetOptionValue(
            DataRow[] targetRows,
            string idColumnName,
            Attribute attribute,
            ref ScannedDataEntity scannedDataEntity,
            SheetInfoEntity sheetInfoEntity)
        {
            for (int targetRowsIndex = 0; targetRowsIndex < targetRows.Length; targetRowsIndex++)
            {
                SetOptionValue(targetRows[targetRowsIndex], idColumnName, attribute, ref scannedDataEntity, sheetInfoEntity);
            }
        }

        /// <summary>
        /// 読み取りデータまたは補正処理DBの補正対象帳票イメージ情報テーブルをコピーイメージファイルを読み取りデータの帳票種類を指定したのち、読み取りデータまたは補正処理DB更新メソッドをコールする
        /// </summary>
        /// <param name="selectedSheetTypes">帳票種類(新)</param>
        /// <param name="oldSelectedSheetTypes">帳票種類(旧)</param>
        /// <param name="connStringScannedData">読み取りデータ接続文字列</param>
        /// <param name="dataUnitID">データ単位ID</param>
        /// <param name="oldDataUnitID">コピー元データ単位ID</param>
        /// <param name="connStringSheetInfo">帳票情報接続文字列</param>
        /// <param name="customSheetInfoDirectoryPath">帳票情報Customフォルダパス</param>
        /// <param name="scannedDataDBType">読取データDB接続DBタイプ</param>
        /// <param name="sheetInfoDBType">リーダー設定DB接続DBタイプ</param>
        public static void CopyScannedDataImageFile(string[] selectedSheetTypes, string[] oldSelectedSheetTypes, string connStringScannedData, long dataUnitID, long oldDataUnitID, string connStringSheetInfo, string customSheetInfoDirectoryPath, DBType scannedDataDBType, DBType sheetInfoDBType)
        {
            // The target unit receives the copy, while the unit at oldDataUnitID is only read.
            ScannedDataEntity scannedDataEntity = GetScannedDataEntityUseDataUnit(connStringScannedData, dataUnitID, scannedDataDBType);
            ScannedDataEntity oldScannedDataEntity = GetScannedDataEntityUseDataUnit(connStringScannedData, oldDataUnitID, scannedDataDBType);
            // The cast succeeds because GetScannedDataEntityUseDataUnit always builds a
            // ScannedDataEntityUseDataUnit.
            IEnumerable<DataRow> defaultValueDataRows = (oldScannedDataEntity as ScannedDataEntityUseDataUnit).GetCorrectAnswerImageFileNames();
            // Runs only when the target unit has no pages. Otherwise the method changes nothing
            // and saves nothing.
            if (scannedDataEntity.GetSheetPage().Length == 0)
            {
                // Sheet info is built for the old sheet types, so the target first gets the same
                // page layout as the source unit.
                SheetInfoEntity sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connStringSheetInfo, customSheetInfoDirectoryPath, oldSelectedSheetTypes, sheetInfoDBType);
                SetDefaultValue(oldSelectedSheetTypes, ref scannedDataEntity, sheetInfoEntity);
                // The first save writes the page and group defaults. Image and adjust point rows
                // follow and are written by the second save at the end.
                scannedDataEntity.UpdateDataBase();

                // Adjust points are fetched per source image by that image's imageFileOrderNumber,
                // keyed by the source row object itself.
                Dictionary<DataRow, IEnumerable<DataRow>> defaultValueDictionary = new Dictionary<DataRow, IEnumerable<DataRow>>();
                foreach (DataRow defaultValueDataRow in defaultValueDataRows)
                {
                    defaultValueDictionary.Add(defaultValueDataRow, oldScannedDataEntity.GetImageAdjustPoint(Convert.ToInt32(defaultValueDataRow["imageFileOrderNumber"])));
                }

                int index = 0;
                DataTable copyScannedDataPage = scannedDataEntity.copyScannedDataPage();
                // Images are copied only when the counts match. With 2 pages and 2 images, image 0
                // goes to page row 0 and image 1 to page row 1; on a mismatch no image rows are
                // added.
                if (copyScannedDataPage.Rows.Count == defaultValueDataRows.Count())
                {
                    foreach (DataRow defaultValueDataRow in defaultValueDataRows)
                    {
                        DataRow imageFileRow = scannedDataEntity.GetNewImageFileRow();
                        // A new order number is generated for the target; the copied adjust points
                        // use it, not the source's number.
                        imageFileRow["imageFileOrderNumber"] = scannedDataEntity.GenerateImageFileOrderNumber();
                        imageFileRow["sheetImageType"] = defaultValueDataRow.Field<long>("sheetImageType");
                        imageFileRow["scannedDataPageID"] = copyScannedDataPage.Rows[index]["scannedDataPageID"];
                        imageFileRow["sheetOrderNumber"] = defaultValueDataRow.Field<long>("sheetOrderNumber");
                        imageFileRow["pageNumber"] = defaultValueDataRow.Field<long>("pageNumber");
                        imageFileRow["identifierValue"] = defaultValueDataRow.Field<string>("identifierValue");
                        imageFileRow["readImageMode"] = defaultValueDataRow.Field<long>("readImageMode");
                        imageFileRow["originalFileName"] = defaultValueDataRow.Field<string>("originalFileName");
                        imageFileRow["readErrorType"] = defaultValueDataRow.Field<long>("readErrorType");
                        imageFileRow["fileName"] = defaultValueDataRow.Field<string>("fileName");
                        scannedDataEntity.AddImageFileRow(imageFileRow);

                        // The lookup needs the second enumeration to yield the same row instances
                        // that were used as keys above.
                        IEnumerable<DataRow> adjustPointRows = defaultValueDictionary[defaultValueDataRow];
                        foreach (DataRow adjustPointRow in adjustPointRows)
                        {
                            DataRow newAdjustPointRow = scannedDataEntity.GetNewAdjustPointRow();
                            newAdjustPointRow["imageFileOrderNumber"] = imageFileRow["imageFileOrderNumber"];
                            newAdjustPointRow["adjustPointID"] = adjustPointRow["adjustPointID"];
                            newAdjustPointRow["X"] = adjustPointRow["X"];
                            newAdjustPointRow["Y"] = adjustPointRow["Y"];
                            scannedDataEntity.AddAdjustPointRow(newAdjustPointRow);
                        }
                        index++;
                    }

                    // Only the first old and first new sheet types are used, so with several types
                    // only pages of the first type are relabelled. An empty array throws
                    // IndexOutOfRangeException.
                    foreach (var scannedDataPage in scannedDataEntity.GetScannedDataPages(oldSelectedSheetTypes[0]))
                    {
                        scannedDataPage["sheetType"] = selectedSheetTypes[0];
                    }
                }
                // Runs even when the counts did not match, in which case it saves nothing beyond
                // what was already written.
                scannedDataEntity.UpdateDataBase();
            }
        }
    }
}
