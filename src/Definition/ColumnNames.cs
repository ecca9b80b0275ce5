/*
 * Holds the string names of table columns used across the program, along with one table name
 * (QuestionGroupDt_tableName) and a few key and label strings, so that code reading or writing
 * rows refers to one shared spelling instead of repeating literals. Every member is a const
 * string, so the values are copied into any assembly compiled against this class, and changing one
 * means rebuilding those callers. The later groups carry the table name in their member names, and
 * several constants in different groups share the same string, such as "ID", "X", "Y", "type",
 * "width" and "hasBackGroundColor". For those shared strings the member name is the only record of
 * which table is meant. Spelling and case also vary between groups (for example "markCategoryID"
 * and "markCategoryId"), so each value should be used exactly as written.
 */
using System;

namespace Definition
{
    /// <summary>
    /// カラム名を定義
    /// </summary>
    public static class ColumnNames
    {
        /// <summary>処理順番号</summary>
        public const string OrderNumber = "orderNumber";

        /// <summary>問グループID</summary>
        public const string GroupID = "groupID";

        /// <summary>表示名</summary>
        public const string DisplayName = "displayName";

        /// <summary>答案ページID</summary>
        public const string ScannedDataPageID = "scannedDataPageID";

        /// <summary>読み込み画像ファイル処理順番号</summary>
        public const string ImageFileOrderNumber = "imageFileOrderNumber";

        /// <summary>処理シート順番号</summary>
        public const string SheetOrderNumber = "sheetOrderNumber";

        /// <summary>ページ番号</summary>
        public const string PageNumber = "pageNumber";

        /// <summary>識別子値</summary>
        public const string IdentifierValue = "identifierValue";

        /// <summary>読取り状態</summary>
        public const string ReadImageMode = "readImageMode";

        /// <summary>読取り処理エラー</summary>
        public const string ReadErrorType = "readErrorType";

        /// <summary>オリジナルの答案画像のファイル名</summary>
        public const string OriginalFileName = "originalFileName";
        /// <summary>補正済み答案画像のファイル名</summary>
        public const string FileName = "fileName";

        /// <summary>整位処理を行ったかどうか</summary>
        public const string IsAligned = "isAligned";

        /// <summary>読取りシート画像種別 </summary>
        public const string SheetImageType = "sheetImageType";

        /// <summary>読取りセル値 </summary>
        public const string CellValue = "cellValue";

        /// <summary>読取りセル状態 </summary>
        public const string CellState = "cellState";

        /// <summary>
        /// セル位置統合を行っているか
        /// </summary>
        public const string Merged = "merged";

        /// <summary>
        /// セル位置統合が採否されたか
        /// </summary>
        public const string Adopted = "adopted";

        /// <summary>
        /// エラー種別
        /// </summary>
        public const string CheckError = "checkError";
        /// <summary>データユニットID</summary>
        public const string TargetID = "targetID";
        /// <summary>
        /// エラーチェック対象種別
        /// </summary>
        public const string TargetType = "targetType";
        /// <summary>
        /// カラム・エラー種類ID
        /// </summary>
        public const string ColumnErrorID = "columnErrorID";
        /// <summary>
        /// オプション名
        /// </summary>
        public const string OptionName = "optionName";
        /// <summary>
        /// オプション値
        /// </summary>
        public const string OptionValue = "optionValue";
        /// <summary>
        /// 正誤タイプ
        /// </summary>
        public const string CorrectType = "correctType";
        /// <summary>
        /// 要点名
        /// </summary>
        public const string MarkCategoryDisplayName = "markCategoryDisplayName";

        /// <summary>
        /// 要点値ID
        /// </summary>
        public const string OptionValueID = "optionValueID";
        /// <summary>
        /// 属性
        /// </summary>
        public const string Attribute = "attribute";
        /// <summary>
        /// 画像調整点ID
        /// </summary>
        public const string ImageAdjustPointID = "imageAdjustPointID";
        /// <summary>
        /// 調整点ID
        /// </summary>
        public const string AdjustPointID = "adjustPointID";
        /// <summary>
        /// ページ上の中心座標:X (mm単位)
        /// </summary>
        public const string CenterX = "X";
        /// <summary>
        /// ページ上の中心座標:Y (mm単位)
        /// </summary>
        public const string CenterY = "Y";
        /// <summary>
        /// 幅 (mm単位)
        /// </summary>
        public const string Width = "width";
        /// <summary>
        /// 高さ (mm単位)
        /// </summary>
        public const string Height = "height";

        /// <summary>
        /// This column name has no summary. Its value "sheetType" is camelCase and differs in case
        /// from the ConfigKey.SheetType setting key "SheetType", so the two are not
        /// interchangeable.
        /// </summary>
        public const string SheetType = "sheetType";
        public const string CorrectGroupID = "correctGroupID";
        public const string ReadType = "readType";
        /// <summary>
        /// 解答欄使用フラグ値Id
        /// </summary>
        public const string IsUsedID = "isUsedID";
        /// <summary>
        /// 解答欄使用フラグ値
        /// </summary>
        public const string IsUsed = "isUsed";
        /// <summary>
        /// 未定義
        /// </summary>
        public const string MarkValue = "markValue";
        /// <summary>
        /// マーク解答欄グループ名
        /// </summary>
        public const string MarkGroupName = "markGroupName";
        /// <summary>
        /// マーク解答欄タイプ種別
        /// </summary>
        public const string MarkGroupType = "markGroupType";
        /// <summary>
        /// 要点ID
        /// </summary>
        public const string MarkCategoryID = "markCategoryID";
        /// <summary>
        /// マーク表記様式
        /// </summary>
        public const string MarkFormat = "markFormat";

        /// <summary>
        /// PartID begins the part-level coordinate group. PartX and PartY, which follow, reuse the
        /// strings "X" and "Y" already assigned to CenterX and CenterY, so page-level and
        /// part-level centre columns have the same name and only the table they come from separates
        /// them.
        /// </summary>
        public const string PartID = "partID";
        /// <summary>
        /// 解答欄集合中の中心座標:X (mm単位)
        /// </summary>
        public const string PartX = "X";
        /// <summary>
        /// 解答欄集合中の中心座標:Y (mm単位)
        /// </summary>
        public const string PartY = "Y";
        /// <summary>
        /// 解答欄集合中の中心座標:X (mm単位)
        /// </summary>
        public const string PartDispX = "dispX";
        /// <summary>
        /// 解答欄集合中の中心座標:Y (mm単位)
        /// </summary>
        public const string PartDispY = "dispY";
        /// <summary>
        /// The display size values "dispwidth" and "dispheight" are all lower case, unlike
        /// PartDispX and PartDispY ("dispX" and "dispY"). They must be used as spelled rather than
        /// rebuilt from the pattern of the neighbouring names.
        /// </summary>
        public const string DispWidth = "dispwidth";
        public const string DispHeight = "dispheight";
        /// <summary>
        /// The coordinate and size columns above state millimetres in their descriptions, but no
        /// unit is given for the angle column.
        /// </summary>
        public const string Angle = "angle";
        /// <summary>
        /// 要素値Id
        /// </summary>
        public const string UnitValueID = "unitValueID";
        /// <summary>
        /// マーク解答欄の値の種別
        /// </summary>
        public const string MarkAreaValueType = "markAreaValueType";
        /// <summary>
        /// 要素値の種別
        /// </summary>
        public const string UnitType = "unitType";
        /// <summary>
        /// マーク解答欄中の判定値
        /// </summary>
        public const string JudgeValue = "judgeValue";
        /// <summary>
        /// マーク解答欄Id
        /// </summary>
        public const string MarkAreaID = "markAreaID";
        /// <summary>
        /// マーク解答欄枠セルId
        /// </summary>
        public const string MarkUnitID = "markUnitID";
        /// <summary>
        /// キー項目
        /// </summary>
        public const string IsKey = "isKey";
        /// <summary>
        /// (使われていない)
        /// </summary>
        public const string BarcodeValueID = "barcodeValueID";
        /// <summary>
        /// 読み込み値
        /// </summary>
        public const string ReadValue = "readValue";

        /// <summary>再スキャン機能で使うページ数</summary>
        public const string PageCount = "pageCount";

        // ClassDataSet.Sheetテーブル
        public const string type_Sheet = "type";
        /// <summary>
        /// These are the Sheet table columns. The type_Sheet value "type" is the same string as
        /// type_MarkUnit, so the suffix in the member name is all that records which table is
        /// meant.
        /// </summary>
        public const string model_Sheet = "model";
        public const string class_Sheet = "class";
        /// <summary>
        /// The page count and side count of a sheet are two separate columns. PageCount, defined
        /// above for rescanning, uses the different string "pageCount" and names another column.
        /// </summary>
        public const string sheetPageCount_Sheet = "sheetPageCount";
        public const string sheetSideCount_Sheet = "sheetSideCount";

        // ClassDataSet.SheetPageテーブル
        public const string sheetID_SheetPage = "sheetID";
        /// <summary>
        /// These are the SheetPage table columns. width_SheetPage, height_SheetPage and
        /// pageNumber_SheetPage hold the same strings as Width, Height and PageNumber, so either
        /// constant gives the same column name.
        /// </summary>
        public const string isFaceSide_SheetPage = "isFaceSide";
        public const string size_SheetPage = "size";
        public const string width_SheetPage = "width";
        public const string height_SheetPage = "height";
        public const string sheetAngle_SheetPage = "sheetAngle";
        /// <summary>
        /// identifier and identifierID are separate columns, and IdentifierValue
        /// ("identifierValue") above is a third, distinct name.
        /// </summary>
        public const string identifier_SheetPage = "identifier";
        public const string identifierID_SheetPage = "identifierID";
        public const string pageNumber_SheetPage = "pageNumber";


        // ClassDataSet.MarkCategoryテーブル
        public const string ID_MarkCategory = "ID";
        /// <summary>
        /// The MarkCategory table columns start here. The "ID" value of ID_MarkCategory is shared
        /// with ID_MarkArea and FrameLessDB_ID.
        /// </summary>
        public const string sheetPageID_MarkCategory = "sheetPageID";
        /// <summary>
        /// The value "markCategoryname" has a lower-case n, unlike MarkCategoryDisplayName and the
        /// camelCase pattern used elsewhere, and must be used as spelled.
        /// </summary>
        public const string markCategoryname_MarkCategory = "markCategoryname";
        public const string correctTypeMatrix_MarkCategory = "correctTypeMatrix";
        public const string insertZero_MarkCategory = "insertZero";
        public const string zero_MarkCategory = "zero";

        public const string foreColor_MarkCategory = "foreColor";
        public const string markGroupTypeName_MarkCategory = "markGroupTypeName";
        /// <summary>
        /// markFormatOld names a column separate from MarkFormat ("markFormat").
        /// </summary>
        public const string markFormatOld_MarkCategory = "markFormatOld";

        // ClassDataSet.MarkAreaテーブル
        public const string ID_MarkArea = "ID";
        /// <summary>
        /// The value "markCategoryId" differs from MarkCategoryID ("markCategoryID") only in the
        /// case of its last letter. Any code that compares names case-sensitively treats them as
        /// different columns.
        /// </summary>
        public const string markCategoryID_MarkArea = "markCategoryId";
        public const string markAreaName_MarkArea = "markAreaName";
        /// <summary>
        /// hasBackGroundColor_MarkArea and hasBackGroundColor_MarkUnit below hold the identical
        /// string, one for each table.
        /// </summary>
        public const string hasBackGroundColor_MarkArea = "hasBackGroundColor";
        public const string valueType_MarkArea = "valueType";


        // ClassDataSet.MarkUnitテーブル
        public const string markAreaID_MarkUnit = "markAreaId";
        /// <summary>
        /// In the MarkUnit group, markAreaID_MarkUnit above ends in "Id", unlike MarkAreaID
        /// ("markAreaID"). The x and y values here are lower case, while CenterX, CenterY, PartX
        /// and PartY use upper-case "X" and "Y".
        /// </summary>
        public const string x_MarkUnit = "x";
        public const string y_MarkUnit = "y";
        public const string hasBackGroundColor_MarkUnit = "hasBackGroundColor";
        public const string type_MarkUnit = "type";

        //ClassDataSet.GroupingItemSettingDtテーブル
        public const string GroupingItemSettingDt_groupNo = "groupNo";
        /// <summary>
        /// In the GroupingItemSettingDt group, TestOrExam keeps an upper-case first letter in its
        /// value, unlike the other three columns.
        /// </summary>
        public const string GroupingItemSettingDt_checkboxName = "checkboxName";
        public const string GroupingItemSettingDt_standardOrCustom = "standardOrCustom";
        public const string GroupingItemSettingDt_TestOrExam = "TestOrExam";

        // ClassDataSet.QuestionGroupDtテーブル
        public const string QuestionGroupDt_tableName = "グループ設定";
        /// <summary>
        /// The QuestionGroupDt columns are upper-case strings, while QuestionGroupDt_tableName
        /// above names the table itself rather than a column. The member name is spelled gropuID as
        /// it stands, and its value is "GROUPID".
        /// </summary>
        public const string QuestionGroupDt_gropuID = "GROUPID";

        public const string QuestionGroupDt_questionID = "QUESTIONID";

        public const string QuestionGroupDt_parentID = "PARENTID";

        public const string QuestionGroupDt_questionName = "QUESTIONNAME";

        public const string QuestionGroupDt_groupOwnerID = "GROUPOWNERID";

        public const string QuestionGroupDt_listNumber = "LISTNUMBER";

        /// <summary>
        /// "PAGENUMBER" is upper case, so it is a different string from PageNumber and
        /// pageNumber_SheetPage ("pageNumber").
        /// </summary>
        public const string QuestionGroupDt_pageNumber = "PAGENUMBER";

        /// <summary>
        /// The value repeats the member name exactly, including the underscore and the mixed case.
        /// </summary>
        public const string isUsed_FrameLessSheet = "isUsed_FrameLessSheet";

        //枠なし設定
        public const string FrameLessSheetSize = "FrameLessSheetSize";
        /// <summary>
        /// In this group, the _SD members hold Japanese display strings that begin with circled
        /// numerals. Two pairs share a numeral (① for the question and number entries, ② for the
        /// name and section entries), so the numeral alone does not identify an entry.
        /// </summary>
        public const string FrameLessSheetSide = "FrameLessSheetSide";
        public const string FrameLessQuestion_SD = "①添削解答欄";
        public const string FrameLessNumber_SD = "①番号欄を設定する";
        public const string FrameLessName_SD = "②氏名欄を設定する";
        public const string FrameLessScore_SD = "③合計得点欄を設定する";
        public const string FrameLessCategory_SD = "④分類項目得点欄を設定する";
        public const string FrameLessSection_SD = "②配点・分類を設定する";

        //枠なしシート
        public const string FrameLess_FrontFileName = "frontFileName";
        /// <summary>
        /// FrameLess_FrontFileName and FrameLess_BackFileName hold the same strings as
        /// FrameLessDB_frontFileName and FrameLessDB_backFileName below.
        /// </summary>
        public const string FrameLess_BackFileName = "backFileName";

        /// <summary>
        /// The FrameLessDB columns mix cases. ID, DATAUNITID and NAMELISTID are upper case,
        /// FreeFormatTabEnum starts with a capital, and the rest are camelCase, so each must be
        /// used exactly as spelled.
        /// </summary>
        public const string FrameLessDB_ID = "ID";
        public const string FrameLessDB_DATAUNITID = "DATAUNITID";
        public const string FrameLessDB_displayNumber = "displayNumber";
        public const string FrameLessDB_NAMELISTID = "NAMELISTID";
        /// <summary>
        /// The front and back images each get an order number, an original file name and a file
        /// name, paralleling the single-page ImageFileOrderNumber, OriginalFileName and FileName
        /// columns.
        /// </summary>
        public const string FrameLessDB_frontImageFileOrderNumber = "frontImageFileOrderNumber";
        public const string FrameLessDB_backImageFileOrderNumber = "backImageFileOrderNumber";
        public const string FrameLessDB_originalFrontFileName = "originalFrontFileName";
        public const string FrameLessDB_frontFileName = "frontFileName";
        public const string FrameLessDB_originalBackFileName = "originalBackFileName";
        public const string FrameLessDB_backFileName = "backFileName";
        public const string FrameLessDB_isLocked = "isLocked";
        public const string FrameLessDB_isDeleted = "isDeleted";
        public const string FrameLessDB_FreeFormatTabEnum = "FreeFormatTabEnum";
        /// <summary>
        /// areaIsFaceSide is a distinct column from isFaceSide_SheetPage ("isFaceSide").
        /// </summary>
        public const string FrameLessDB_AreaIsFaceSide = "areaIsFaceSide";

        /// <summary>
        /// The member name is spelled UsserSerialNumber while its value is "userSerialNumber".
        /// Search for the member name, not the value, to find where it is used.
        /// </summary>
        public const string UsserSerialNumber = "userSerialNumber";

        // 予習シートの頁情報名
        public const string PreInstall_scoreArea_Category = "scoreArea_Category";
        /// <summary>
        /// The first two PreInstall names are camelCase with an underscore, while
        /// PreInstall_ownerQuestionName is upper case like the QuestionGroupDt columns.
        /// </summary>
        public const string PreInstall_scoreArea_AbcScoring = "scoreArea_AbcScoring";
        public const string PreInstall_ownerQuestionName = "OWNERQUESTIONNAME";

        /// <summary> オフライン分散採点の登録日時のキー名</summary>
        public const string OFFLINE_DISTRIBUTED_SCORING_REGISTERED_DATE = "取り込んだ日時";
        /// <summary> オフライン分散採点のテスト名のキー名</summary>
        public const string OFFLINE_DISTRIBUTED_SCORING_TEST_NAME = "テスト名";
        /// <summary> オフライン分散採点のスコアラーのキー名</summary>
        public const string OFFLINE_DISTRIBUTED_SCORING_SCORER = "採点者";
        /// <summary> オフライン分散採点のフォルダ名のキー名</summary>
        public const string OFFLINE_DISTRIBUTED_SCORING_FOLDER_NAME = "フォルダ名";
    }
}
