/*
 * Defines nested enums and plain data structs for ExcelDealer, with no state or logic. FileFormat
 * takes its numbers straight from the interop XlFileFormat through int casts. The other
 * Excel-style enums hard-code their numbers, so they stay right only while those numbers match the
 * Excel constants of the same names. The structs bundle a border setup, an x/y point and a sheet
 * area into simple value types.
 */
using System;
using Microsoft.Office.Interop.Excel;
using Microsoft.VisualBasic;

namespace Core
{
    /// <summary>
    /// Excel辅助类，使用Excel的COM组件
    /// 使用该辅助类必须在程序路径中，添加Microsoft.Office.Interop.Excel.dll组件
    /// </summary>
    public partial class ExcelDealer : IDisposable
    {
        #region 动态使用类 FileFormat:Excel存储类型

        /// <summary>
        /// 文件格式
        /// </summary>
        public enum FileFormat
        {
            /// <summary>
            /// 2010(与2003没有区别)文件格式
            /// </summary>
            XlsxOrXls = (int)XlFileFormat.xlWorkbookDefault,
            /// <summary>
            /// 2003文件格式(Excel2007及其以上版本生成的文件不能保存为*.xls的Excel97-2003)
            /// </summary>
            Xls = (int)XlFileFormat.xlWorkbookNormal,
            /// <summary>
            /// CSV格式
            /// </summary>
            Csv = (int)XlFileFormat.xlCSV
        }

        #endregion

        #region 动态使用类 xlBordersItem：边框类型
        /// <summary>
        /// Direction in which existing cells move to make room when new cells are inserted:
        /// downward or to the right.
        /// </summary>
        public enum NsExInsertShiftDirection
        {
            /// <summary>
            /// 枚举值固定，不可修改
            /// </summary>
            xlShiftDown = -4121,
            /// <summary>
            /// 枚举值固定，不可修改
            /// </summary>
            xlShiftToRight = -4161
        }


        /// <summary>
        /// Border thickness levels named from thinnest (hairline) to thickest.
        /// </summary>
        public enum NsExBoderWeight
        {
            /// <summary>
            /// 枚举值固定，不可修改
            /// </summary>
            bwHairLine = 1,
            /// <summary>
            /// 枚举值固定，不可修改
            /// </summary>
            bwThin = 2,
            /// <summary>
            /// bwMedium uses a negative code while its neighbours are 1, 2 and 4, so ordering or
            /// arithmetic on the numbers does not follow visual thickness.
            /// </summary>
            bwMedium = -4138,
            /// <summary>
            /// 枚举值固定，不可修改
            /// </summary>
            bwThick = 4
        }
        /// <summary>
        /// Border line patterns, including lsLineStyleNone for no visible line.
        /// </summary>
        public enum NsExBoderLineStyle
        {
            /// <summary>
            /// 枚举值固定，不可修改
            /// </summary>
            lsContinuous = 1,
            lsDash = -4115,
            /// <summary>
            /// 枚举值固定，不可修改
            /// </summary>
            lsDashDot = 4,
            /// <summary>
            /// 枚举值固定，不可修改
            /// </summary>
            lsDashDotDot = 5,
            /// <summary>
            /// lsDash, lsDot and lsDouble carry negative codes amid small positives, so the members
            /// do not form a contiguous range and cannot be looped over by incrementing.
            /// </summary>
            lsDot = -4118,
            lsDouble = -4119,
            /// <summary>
            /// 枚举值固定，不可修改
            /// </summary>
            lsSlantDashDot = 13,
            /// <summary> 
            /// 枚举值固定，不可修改
            /// </summary> 
            lsLineStyleNone = -4142
        }

        /// <summary>
        /// <para>xlPasteSpecial</para>
        /// </summary>
        public enum xlPasteType
        {
            /// <summary>
            /// Choices for what part of the copied cells a paste brings over, from values only to
            /// everything.
            /// </summary>
            xlPasteValues = -4163,
            xlPasteComments = -4144,
            xlPasteFormulas = -4123,
            xlPasteFormats = -4122,
            xlPasteAll = -4104,
            xlPasteValidation = 6,
            xlPasteAllExceptBorders = 7,
            xlPasteColumnWidths = 8,
            xlPasteFormulasAndNumberFormats = 11,
            xlPasteValuesAndNumberFormats = 12,
            xlPasteAllUsingSourceTheme = 13,
            xlPasteAllMergingConditionalFormats = 14
        }

        /// <summary>
        /// <para>xlPasteSpecialOperation</para>
        /// </summary>
        public enum xlPasteSpecialOperation
        {
            /// <summary>
            /// Arithmetic applied between pasted values and the values already in the destination,
            /// or none.
            /// </summary>
            xlPasteSpecialOperationNone = -4142,
            xlPasteSpecialOperationAdd = 2,
            xlPasteSpecialOperationSubtract = 3,
            xlPasteSpecialOperationMultiply = 4,
            xlPasteSpecialOperationDivide = 5
        }

        #endregion

        #region  xlDirection 选区方向
        /// <summary>
        /// 选区方向
        /// </summary> 
        public enum xlDirection
        {
            /// <summary>
            /// Plain sequential numbers 0 to 3, unlike the fixed negative codes in the enums above.
            /// </summary>
            xlDown = 0,
            xlToLeft = 1,
            xlToRight = 2,
            xlUp = 3,
        }
        #endregion

        #region xlBordersInfo：边框信息

        /// <summary>
        /// Each bool turns one edge or inner line on or off for a range.
        /// </summary>
        public struct xlBordersInfo
        {
            /// <summary>
            /// 有无头部边框
            /// </summary>
            public bool edgeTop;
            /// <summary>
            /// 有无底部边框
            /// </summary>
            public bool edgeBottom;
            /// <summary>
            /// 有无左边边框
            /// </summary>
            public bool edgeLeft;
            /// <summary>
            /// 有无右边边框
            /// </summary>
            public bool edgeRight;
            /// <summary>
            /// 有无单元格水平分隔线
            /// </summary>
            public bool insideHorizontal;
            /// <summary>
            /// 有无单元格垂直分隔线
            /// </summary>
            public bool insideVertical;
            /// <summary>   
            /// 有无对角斜线，从左下到右上
            /// </summary>
            public bool xlDiagonalUp;
            /// <summary>
            /// 有无对角斜线，从左上到右下
            /// </summary>
            public bool xlDiagonalDown;
            /// <summary>
            /// The struct holds a single weight, line style and color rather than one per edge, so
            /// every edge flagged true in one value shares the same look.
            /// </summary>
            public NsExBoderWeight boderWeight;
            public NsExBoderLineStyle boderLineStyle;
            public Int32 boderColor;
        }
        #endregion

        #region 动态使用类:xyDouble

        /// <summary>
        /// X,Y坐标系
        /// 为了和字符串保持一致，坐标系取左上角为原点，横着为Y,竖着为X
        /// </summary>
        public struct xyDouble
        {
            public double x;
            public double y;
        }
        #endregion

        #region xlInsertFormatOrigin：插入格式
        /// <summary>
        /// Which neighbouring cells an inserted row or column copies its formatting from: the one
        /// above or to the left (0), or the one below or to the right (1).
        /// </summary>
        public enum xlInsertFormatOrigin
        {
            /// <summary>
            /// 使用左上角的	
            /// </summary>
            xlFormatFromLeftOrAbove = 0,
            /// <summary>
            /// 使用右下角的
            /// </summary>
            xlFormatFromRightOrBelow = 1

        }
        #endregion

        #region NsExArea:范围

        /// <summary>
        /// 描述Excel中选区的结构
        /// </summary>
        public struct NsExArea
        {
            /// <summary>
            /// Worksheet the area lies on; the numeric fields locate the block within that sheet.
            /// </summary>
            public string sheetName;
            public int rNum;    //行号
            public int cNum;    //列号
            /// <summary>
            /// With rNum and cNum as the starting corner, the counts give the block's size; for
            /// example, rCount 2 and cCount 3 describe a block two rows high and three columns
            /// wide.
            /// </summary>
            public int rCount;  //行数
            public int cCount;  //列数
        }
        #endregion

    }
}
