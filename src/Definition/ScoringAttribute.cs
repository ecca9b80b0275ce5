/*
 * Holds string constants that name data tables, plus an enum of integer codes for scoring entities
 * and their attributes. TableNames spells each table name once, so callers share one spelling.
 * Every ScoringAttribute member has its own explicit, distinct value, so mapping a code back to a
 * member is unambiguous.
 */
using static Definition.Enums;

namespace Definition
{
    /// <summary>
    /// テーブル名の定数を置くクラス
    /// </summary>
    public static class TableNames
    {
        /// <summary>答案用紙
        /// </summary>
        public const string Sheet = "Sheet";

        public const string SheetPage = "SheetPage";

        public const string Map_SheetPage_AdjustPoint = "Map_SheetPage_AdjustPoint";
        public const string Map_MarkCategory_Part = "Map_MarkCategory_Part";
        /// <summary>
        /// The constant is named Group, but the table name it gives is "Groups".
        /// </summary>
        public const string Group = "Groups";
        public const string ImageFile = "ImageFile";
        public const string ScannedDataCell = "ScannedDataCell";
        public const string ColumnError = "ColumnError";
        public const string ColumnErrorOption = "ColumnErrorOption";
        public const string CorrectGroup = "CorrectGroup";
        public const string ScannedDataPage = "ScannedDataPage";
        public const string IsUsed = "IsUsed";
        public const string OptionValue = "OptionValue";
        public const string MarkCategory = "MarkCategory";
        /// <summary>
        /// This string differs from Map_MarkCategory_Part above by its underscores, so swapping one
        /// constant for the other gives a different name.
        /// </summary>
        public const string MapMarkCategoryPart = "MapMarkCategoryPart";
        public const string Part = "Part";
        public const string UnitValue = "UnitValue";
        public const string BarcodeValue = "BarcodeValue";
        public const string ImageAdjustPoint = "ImageAdjustPoint";
        public const string CorrctAnswerImageFile = "CorrctAnswerImageFile";


        #region 枠無し対応の枠無しとページを管理するテーブルを追加

        /// <summary>
        /// 枠無し用のシートを管理用
        /// </summary>
        public const string FrameLessLockSheet = "FrameLessLockSheet";

        /// <summary>
        /// 枠無し用のシートの画像ファイルを管理用
        /// </summary>
        public const string FrameLessLockSheetImageFileAll = "FrameLessLockSheetImageFileAll";

        /// <summary>
        /// 枠無しとPartの関係テーブル
        /// </summary>
        public const string MapFrameLessPart = "MapFrameLessPart";
        #endregion



        public const string CategoryScore = "CategoryScore";


    }

    /// <summary>
    /// ScoringのAttribute
    /// </summary>
    public enum ScoringAttribute
    {
        /// <summary>
        /// Not [Flags]. Because every value is explicit, reordering or inserting members changes no
        /// code, but reusing a number would make two names compare equal.
        /// </summary>
        SHEET = 10100000,
        PAGE = 10001000,
        UNIT = 10000010,
        ImageFile = 102000000,
        UnitValue = 103000000,
        ScannedDataCell = 104000000,
        Group = 105000000,
        MarkCategory = 106000000,
        ColumnError = 107000000,
        ColumnErrorOption = 108000000,
        BarcodeValue = 109000000,

        //属性
        SHEETTYPE = 30100000,
        IDENTIFIER = 30001000,
        ADJUSTPOINT = 30000010,
        X = 30000001,
        Y = 30000002,
        WIDTH = 30000004,
        HEIGHT = 30000008,
        PageNumber = 30200001,
        IdentifierValue = 30200002,
        /// <summary>
        /// ReadImageMode, ReadErrorType and SheetImageType here, like Angle, CorrectType,
        /// MarkGroupType and ReadType below, are members of this enum with their own codes. They
        /// are not the same-named types brought in by using static, so write
        /// ScoringAttribute.ReadImageMode to be unambiguous.
        /// </summary>
        ReadImageMode = 30200003,
        ReadErrorType = 30200004,
        OriginalFileName = 30200005,
        FileName = 30200006,
        SheetImageType = 30200007,
        ImageFileOrderNumber = 30200008,
        AdjustPointID = 30201001,
        markUnitID = 30300001,
        imageFileID = 30300002,
        markAreaID = 30300003,
        markAreaValueType = 30300004,
        unitType = 30300005,
        markValue = 30300006,
        judgeValue = 30300007,
        groupID = 30400001,
        cellState = 30400002,

        //Sheet
        PageCount = 30100001,
        Angle = 30100002,

        //CorrectGroup
        CorrectGroupID = 30500001,
        isKey = 30500002,
        CorrectType = 30500003,
        MarkCategoryDisplayName = 30500004,
        MarkGroupName = 30500005,

        //markCategoty
        MarkCategoryName = 30600001,
        ReadType = 30600002,
        MarkFormat = 30600003,
        CorrectTypeMatrix = 30600004,

        //Optionmark
        InsertZero = 30600005,
        Zero = 30600006,
        ForeColor = 30600007,
        MarkGroupType = 30600008,


        TarGetType = 30700001,
        CheckError = 30700002,//tableName = ColumnError

        //ColumnErrorOption
        optionName = 30800001,
        optionValue = 30800002, //tableName = ColumnErrorOption


        //BarcodeValue
        ReadValue = 30900001, //tableName = BarcodeValue

        //ラッパー
        WRAPPER = 50000000,

        /// <summary>
        /// Every value fits in the default int base; the largest is 109000000.
        /// </summary>
        ORDERNUMBER = 70100000,
        NAME = 70001000,
        DISPLAYNAME = 70002000,
        CELLVALUE = 70000000,
        UNITVALUE = 90000000

    }
}
