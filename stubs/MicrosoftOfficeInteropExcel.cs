// Stand-in for Microsoft.Office.Interop.Excel and Microsoft.Office.Core (the Excel automation
// interfaces of the Excel host program). Excel is not installed here and no registry serves these
// interop types, so this file only declares the interfaces, members and enum names that
// Core.ExcelDealer calls, written from those callers. The program obtains an Excel.Application
// only through COM activation (Activator.CreateInstance of Excel's class id). On Windows without
// Excel that activation throws and ExcelDealer reports that no Excel process can be started
// (StartableExcelProcess is false); under Mono it aborts the process (a native abort in Mono's COM
// activation, not an exception), so nothing that makes an ExcelDealer runs here (README names the
// reports that need Excel automation). Members typed object in the automation interface are declared
// dynamic, as the callers use them (the way embedded interop types present them).
// Enum members carry no vendor numbers: nothing here talks to a real Excel.
using System.Collections;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// msoFalse is 0 and msoTrue is 1 here, while Office defines msoTrue as -1 and also has
    /// msoCTrue, msoTriStateToggle and msoTriStateMixed, so the names match the real enum but the
    /// numbers do not.
    /// </summary>
    public enum MsoTriState { msoFalse, msoTrue }

    public enum MsoLineStyle { msoLineSingle }
}

namespace Microsoft.Office.Interop.Excel
{
    using Microsoft.Office.Core;

    /// <summary>
    /// Declares only the members the callers use, and nothing here implements it; the interop
    /// Application has many more members, so a call to any other member does not compile against
    /// this stub.
    /// </summary>
    public interface Application
    {
        bool Visible { get; set; }
        bool DisplayAlerts { get; set; }
        string Version { get; }
        string ActivePrinter { get; set; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    public interface Workbooks : IEnumerable
    {
        int Count { get; }
        Workbook Add(dynamic Template = null);
        Workbook Open(string Filename, dynamic UpdateLinks = null, dynamic ReadOnly = null, dynamic Format = null,
            dynamic Password = null, dynamic WriteResPassword = null, dynamic IgnoreReadOnlyRecommended = null,
            dynamic Origin = null, dynamic Delimiter = null, dynamic Editable = null, dynamic Notify = null,
            dynamic Converter = null, dynamic AddToMru = null, dynamic Local = null, dynamic CorruptLoad = null);
    }

    public interface Workbook
    {
        string FullName { get; }
        string Name { get; }
        Sheets Sheets { get; }
        Sheets Worksheets { get; }
        void SaveAs(dynamic Filename = null, dynamic FileFormat = null, dynamic Password = null,
            dynamic WriteResPassword = null, dynamic ReadOnlyRecommended = null, dynamic CreateBackup = null,
            XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange, dynamic ConflictResolution = null,
            dynamic AddToMru = null, dynamic TextCodepage = null, dynamic TextVisualLayout = null, dynamic Local = null);
        void Save();
        void Close(dynamic SaveChanges = null, dynamic Filename = null, dynamic RouteWorkbook = null);
    }

    public interface Sheets : IEnumerable
    {
        int Count { get; }
        dynamic this[dynamic Index] { get; }
        void Select(dynamic Replace = null);
    }

    public interface Worksheet
    {
        string Name { get; set; }
        int Index { get; }
        Range Cells { get; }
        Range UsedRange { get; }
        RangeSelector Range { get; }
        Range get_Range(dynamic Cell1, dynamic Cell2 = null);
        Shapes Shapes { get; }
        PageSetup PageSetup { get; }
        HPageBreaks HPageBreaks { get; }
        VPageBreaks VPageBreaks { get; }
        XlEnableSelection EnableSelection { get; set; }
        XlSheetVisibility Visible { get; set; }
        dynamic ChartObjects(dynamic Index = null);
        void Select(dynamic Replace = null);
        void Activate();
        void Copy(dynamic Before = null, dynamic After = null);
        void Delete();
        void Paste(dynamic Destination = null, dynamic Link = null);
        void ExportAsFixedFormat(XlFixedFormatType Type, dynamic Filename = null, dynamic Quality = null,
            dynamic IncludeDocProperties = null, dynamic IgnorePrintAreas = null, dynamic From = null, dynamic To = null,
            dynamic OpenAfterPublish = null, dynamic FixedFormatExtClassPtr = null);
        void Protect(dynamic Password = null, dynamic DrawingObjects = null, dynamic Contents = null,
            dynamic Scenarios = null, dynamic UserInterfaceOnly = null, dynamic AllowFormattingCells = null,
            dynamic AllowFormattingColumns = null, dynamic AllowFormattingRows = null, dynamic AllowInsertingColumns = null,
            dynamic AllowInsertingRows = null, dynamic AllowInsertingHyperlinks = null, dynamic AllowDeletingColumns = null,
            dynamic AllowDeletingRows = null, dynamic AllowSorting = null, dynamic AllowFiltering = null,
            dynamic AllowUsingPivotTables = null);
        void Unprotect(dynamic Password = null);
    }

    /// <summary>The Range property of a sheet or range, indexed as Range["A1"] or Range[cell1, cell2].</summary>
    public interface RangeSelector
    {
        Range this[dynamic Cell1, dynamic Cell2 = null] { get; }
    }

    /// <summary>The Resize property of a range, indexed as Resize[rowSize, columnSize].</summary>
    public interface RangeResizer
    {
        Range this[dynamic RowSize = null, dynamic ColumnSize = null] { get; }
    }

    public interface Range : IEnumerable
    {
        dynamic this[dynamic RowIndex, dynamic ColumnIndex = null] { get; }
        dynamic Value { get; set; }
        dynamic Value2 { get; set; }
        int Row { get; }
        int Column { get; }
        int Count { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range CurrentRegion { get; }
        Range EntireRow { get; }
        Range EntireColumn { get; }
        RangeResizer Resize { get; }
        RangeSelector Range { get; }
        dynamic RowHeight { get; set; }
        dynamic ColumnWidth { get; set; }
        dynamic Top { get; }
        dynamic Left { get; }
        dynamic Width { get; }
        dynamic Height { get; }
        dynamic Hidden { get; set; }
        dynamic WrapText { get; set; }
        dynamic NumberFormatLocal { get; set; }
        dynamic VerticalAlignment { get; set; }
        dynamic HorizontalAlignment { get; set; }
        Borders Borders { get; }
        Font Font { get; }
        Interior Interior { get; }
        FormatConditions FormatConditions { get; }
        Validation Validation { get; }
        Range SpecialCells(XlCellType Type, dynamic Value = null);
        string get_Address(dynamic RowAbsolute = null, dynamic ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            dynamic External = null, dynamic RelativeTo = null);
        dynamic Select();
        dynamic Clear();
        dynamic AutoFit();
        dynamic Merge(dynamic Across = null);
        dynamic Insert(dynamic Shift = null, dynamic CopyOrigin = null);
        dynamic Delete(dynamic Shift = null);
        dynamic Copy(dynamic Destination = null);
        dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll,
            XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone,
            dynamic SkipBlanks = null, dynamic Transpose = null);
        dynamic CopyPicture(XlPictureAppearance Appearance = XlPictureAppearance.xlScreen,
            XlCopyPictureFormat Format = XlCopyPictureFormat.xlPicture);
    }

    public interface Borders
    {
        Border this[XlBordersIndex Index] { get; }
        dynamic Color { get; set; }
        dynamic LineStyle { get; set; }
        dynamic Weight { get; set; }
    }

    public interface Border
    {
        dynamic Color { get; set; }
        dynamic LineStyle { get; set; }
        dynamic Weight { get; set; }
    }

    public interface Font
    {
        dynamic Color { get; set; }
    }

    public interface Interior
    {
        dynamic Color { get; set; }
    }

    public interface FormatConditions
    {
        dynamic Add(XlFormatConditionType Type, dynamic Operator = null, dynamic Formula1 = null, dynamic Formula2 = null,
            dynamic String = null, dynamic TextOperator = null, dynamic DateOperator = null, dynamic ScopeType = null);
    }

    public interface FormatCondition
    {
        Interior Interior { get; }
    }

    public interface Validation
    {
        void Add(XlDVType Type, dynamic AlertStyle = null, dynamic Operator = null, dynamic Formula1 = null, dynamic Formula2 = null);
    }

    public interface Shapes
    {
        Shape AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top,
            float Width = -1, float Height = -1);
    }

    public interface Shape
    {
        float Width { get; set; }
        float Height { get; set; }
        dynamic Placement { get; set; }
        LineFormat Line { get; }
        void ScaleHeight(float Factor, MsoTriState RelativeToOriginalSize, dynamic Scale = null);
        void ScaleWidth(float Factor, MsoTriState RelativeToOriginalSize, dynamic Scale = null);
    }

    public interface LineFormat
    {
        MsoLineStyle Style { get; set; }
        float Weight { get; set; }
        ColorFormat ForeColor { get; }
    }

    public interface ColorFormat
    {
        int SchemeColor { get; set; }
    }

    public interface PageSetup
    {
        string LeftHeader { get; set; }
        string CenterHeader { get; set; }
        string RightHeader { get; set; }
        string PrintArea { get; set; }
        dynamic Zoom { get; set; }
    }

    public interface HPageBreaks
    {
        HPageBreak Add(dynamic Before);
    }

    public interface HPageBreak
    {
    }

    public interface VPageBreaks
    {
        VPageBreak Add(dynamic Before);
    }

    public interface VPageBreak
    {
    }

    public interface ChartObject
    {
        Chart Chart { get; }
        dynamic Activate();
    }

    public interface Chart
    {
        dynamic SeriesCollection(dynamic Index = null);
        dynamic FullSeriesCollection(dynamic Index = null);
        bool Export(string Filename, dynamic FilterName = null, dynamic Interactive = null);
    }

    public interface Series
    {
        dynamic Values { get; set; }
        dynamic XValues { get; set; }
        string Formula { get; set; }
        string FormulaR1C1 { get; set; }
        string FormulaLocal { get; set; }
        string FormulaR1C1Local { get; set; }
        dynamic Points(dynamic Index = null);
    }

    public interface Point
    {
        ChartFormat Format { get; }
    }

    public interface ChartFormat
    {
        FillFormat Fill { get; }
    }

    public interface FillFormat
    {
        GradientStops GradientStops { get; }
    }

    public interface GradientStops
    {
        void Delete(int Index = -1);
        void Insert(int RGB, float Position, float Transparency = 0, int Index = -1);
    }

    public interface PivotCaches
    {
    }

    public interface PivotCache
    {
    }

    /// <summary>
    /// Holds only xlCellTypeLastCell, numbered 0 here and 11 in Excel; the Excel enum also names
    /// blanks, constants, formulas, visible cells and other kinds.
    /// </summary>
    public enum XlCellType { xlCellTypeLastCell }

    /// <summary>
    /// Numbered 0, 1 and 2 here, while Excel numbers xlWorkbookDefault 51, xlWorkbookNormal -4143
    /// and xlCSV 6, so casting these values to int gives codes Excel would not read as these
    /// formats.
    /// </summary>
    public enum XlFileFormat { xlWorkbookDefault, xlWorkbookNormal, xlCSV }

    public enum XlSaveAsAccessMode { xlNoChange }

    public enum XlReferenceStyle { xlA1, xlR1C1 }

    public enum XlFixedFormatType { xlTypePDF }

    public enum XlDirection { xlDown, xlToLeft, xlToRight, xlUp }

    public enum XlInsertFormatOrigin { xlFormatFromLeftOrAbove, xlFormatFromRightOrBelow }

    public enum XlBordersIndex
    {
        xlEdgeTop, xlEdgeBottom, xlEdgeLeft, xlEdgeRight, xlInsideHorizontal, xlInsideVertical, xlDiagonalDown, xlDiagonalUp
    }

    public enum XlPlacement { xlMoveAndSize }

    public enum XlVAlign { xlVAlignCenter }

    public enum XlHAlign { xlHAlignCenter }

    public enum XlPasteType
    {
        xlPasteAll, xlPasteValues, xlPasteComments, xlPasteFormulas, xlPasteFormats, xlPasteValidation,
        xlPasteAllExceptBorders, xlPasteColumnWidths, xlPasteFormulasAndNumberFormats, xlPasteValuesAndNumberFormats,
        xlPasteAllUsingSourceTheme, xlPasteAllMergingConditionalFormats
    }

    public enum XlPasteSpecialOperation
    {
        xlPasteSpecialOperationNone, xlPasteSpecialOperationAdd, xlPasteSpecialOperationSubtract,
        xlPasteSpecialOperationMultiply, xlPasteSpecialOperationDivide
    }

    public enum XlPictureAppearance { xlScreen }

    public enum XlCopyPictureFormat { xlPicture }

    public enum XlDVType { xlValidateList }

    public enum XlFormatConditionType { xlExpression }

    public enum XlEnableSelection { xlNoRestrictions, xlUnlockedCells, xlNoSelection }

    /// <summary>
    /// xlSheetVisible is 0 here, but in Excel 0 is xlSheetHidden, visible is -1 and very hidden is
    /// 2, so a stored or compared number would name a different state than in Excel.
    /// </summary>
    public enum XlSheetVisibility { xlSheetVisible, xlSheetHidden, xlSheetVeryHidden }
}
