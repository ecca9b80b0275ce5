using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Core
{
    public partial class ExcelDealer : IDisposable
    {
        /// <summary>
        /// 获取 Excel 工作表中的行数和列数
        /// </summary>
        /// <param name="sheetName">工作表名称||Name of worksheet</param>
        /// <param name="r">行号||Row number</param>
        /// <param name="c">列号||Column number</param>
        /// <returns>行数和列数</returns>
        public rcInteger GetRCCount(string sheetName = "", int r = 1, int c = 1)
        {
            rcInteger rRcCount = new rcInteger(0, 0);

            Microsoft.Office.Interop.Excel.Worksheet xlWorksheet = null;
            Microsoft.Office.Interop.Excel.Range thisCells = null;

            try
            {
                // 如果没有输入工作表名称，则使用第一个工作表
                // If no worksheet name is provided, use the first worksheet
                if (sheetName is "")
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[1];
                    sheetName = xlWorksheet.Name;
                }
                else
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[sheetName];
                }

                // 获取工作表中特定位置（r，c）的单元格
                // Get the cell at a specific position (r, c) in the worksheet
                thisCells = xlWorksheet.Cells;
                // CurrentRegion expands from this cell to the block bounded by blank rows and
                // columns. If the cell is isolated, the region is just that cell, giving counts of
                // 1 and 1.
                xlRange = thisCells[r, c];

                // 获取包含该单元格的整个已用区域
                // Get the entire used range containing the cell
                xlRange2 = xlRange.CurrentRegion;

                // 计算已用区域的行数
                // Calculate the number of rows in the used range
                MRComObject(ref xlRange);
                // The previous xlRange is released before it is reassigned, so the COM reference
                // to the starting cell is not leaked.
                xlRange = xlRange2.Rows;
                rRcCount.r = xlRange.Count;

                // 计算已用区域的列数
                // Calculate the number of columns in the used range
                MRComObject(ref xlRange);
                xlRange = xlRange2.Columns;
                rRcCount.c = xlRange.Count;

            }
            finally
            {
                // Release order does not matter here. Every reference is released in finally, even
                // when a lookup throws, for example when the sheet name does not exist.
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref thisCells);
                MRComObject(ref xlWorksheet);

            }
            // 返回行数和列数
            // Return the number of rows and columns
            return rRcCount;
        }

        /// <summary>
        /// 获取 Excel 工作表中已使用区域的行数和列数
        /// </summary>
        /// <param name="sheetName">工作表名称||Name of worksheet</param>
        /// <returns>已使用区域内的行数和列数</returns>
        public rcInteger GetUsedRegionsRCCount(string sheetName = "")
        {
            // 初始化行列计数器
            // Initialize row-column counter
            rcInteger rRcUse = new rcInteger();
            rRcUse.r = 0;
            rRcUse.r = 0;
            // 初始化工作表和区域对象
            // Initialize worksheet and range objects
            Microsoft.Office.Interop.Excel.Worksheet xlWorksheet = null;
            Microsoft.Office.Interop.Excel.Range xlRange1 = null;

            try
            {
                // 如果没有输入工作表名称，则使用第一个工作表
                // If no worksheet name is provided, use the first worksheet
                if (string.IsNullOrEmpty(sheetName))
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[1];
                    sheetName = xlWorksheet.Name;
                }
                else
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[sheetName];
                }

                // 获取工作表的已使用区域
                // Get the used region of the worksheet
                xlRange = xlWorksheet.UsedRange;

                // 获取已使用区域的行列计数
                // Get the row count in the used region
                xlRange2 = xlRange.Rows;
                rRcUse.r = xlRange2.Count;

                // 释放内存并获取已使用区域的列计数
                // Release memory and get the column count in the used region
                MRComObject(ref xlRange2);
                xlRange2 = xlRange.Columns;
                rRcUse.c = xlRange2.Count;

                // 释放已使用区域的列对象
                // Release the column object of the used region
                MRComObject(ref xlRange2);
            }
            finally
            {
                // 释放所有分配的资源
                // Release all allocated resources
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref xlRange1);
                MRComObject(ref xlWorksheet);
            }

            // 返回已使用区域的行数和列数
            // Return the number of rows and columns in the used region
            return rRcUse;
        }

        /// <summary>
        /// 获取 Excel 工作表中已使用区域的起始点（行号和列号）
        /// </summary>
        /// <param name="sheetName">工作表名称||Name of worksheet</param>
        /// <returns>已使用区域的起始点（行号和列号）</returns>
        public rcInteger GetUsedRegionStartPoint(string sheetName = "")
        {
            // 初始化起始点坐标
            // Initialize starting point coordinates
            rcInteger rcStartPoint = new rcInteger();
            rcStartPoint.r = 0;
            rcStartPoint.r = 0;
            // 初始化工作表和区域对象
            // Initialize worksheet and range objects
            Microsoft.Office.Interop.Excel.Worksheet xlWorksheet = null;
            Microsoft.Office.Interop.Excel.Range xlRange1 = null;
            try
            {
                // 如果没有输入工作表名称，则使用第一个工作表
                // If no worksheet name is provided, use the first worksheet
                if (string.IsNullOrEmpty(sheetName))
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[1];
                    sheetName = xlWorksheet.Name;
                }
                else
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[sheetName];
                }
                // 获取工作表的已使用区域
                // Get the used region of the worksheet
                xlRange = xlWorksheet.UsedRange;

                // 获取已使用区域的起始行号
                // Get the starting row number of the used region
                xlRange2 = xlRange.Rows;
                // Row and Column give the top-left corner of the used range, using 1-based
                // indices.
                rcStartPoint.r = xlRange2.Row;

                // 释放内存并获取已使用区域的起始列号
                // Release memory and get the starting column number of the used region
                MRComObject(ref xlRange2);
                xlRange2 = xlRange.Columns;
                rcStartPoint.c = xlRange2.Column;

                // 释放已使用区域的列对象
                // Release the column object of the used region
                MRComObject(ref xlRange2);
            }
            finally
            {
                // 释放所有分配的资源
                // Release all allocated resources
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref xlRange1);
                MRComObject(ref xlWorksheet);
            }
            // 返回已使用区域的起始点（行号和列号）
            // Return the starting point (row number and column number) of the used region
            return rcStartPoint;
        }

        /// <summary>
        /// 获取Excel文档中所有工作表的名称
        /// </summary>
        /// <returns>工作表名称列表 | List of worksheet names</returns>
        public List<string> GetSheetNameList()
        {
            List<string> sheetNameList = new List<string>();

            // Excel sheet collections are 1-based, so the loop runs from 1 through Count
            // inclusive.
            for (int i = 1; i < xlSheets.Count + 1; i++)
            {
                Microsoft.Office.Interop.Excel.Worksheet xlWorksheet = null;
                try
                {
                    // Each worksheet reference is released inside the loop, so only one COM
                    // reference is alive at a time.
                    xlWorksheet = xlSheets[i];
                    sheetNameList.Add(xlWorksheet.Name);
                }
                finally
                {
                    MRComObject(ref xlWorksheet);
                }
            }

            return sheetNameList;
        }

        /// <summary>
        /// 从 Excel 文档中指定的 Sheet 和 Range 中获取到具体的内容
        /// </summary>
        /// <param name="sheetName">工作表的名称 | the name of worksheet</param>
        /// <param name="r">起始行(Excel中从1开始） | the start row (Excel start from 1)</param>
        /// <param name="c">起始列(Excel中从1开始） | the start column (Excel start from 1)</param>
        /// <param name="rCount">获取的行数 | the get rows count</param>
        /// <param name="cCount">获取的列数 | the get columns count</param>
        /// <returns>读取结果内容 | the get values</returns>
        public object[,] GetCellValue(string sheetName = "", int r = 1, int c = 1, int rCount = 1, int cCount = 1)
        {
            object[,] resultArray = null;

            Microsoft.Office.Interop.Excel.Worksheet xlWorksheet = null;
            Microsoft.Office.Interop.Excel.Range thisCells = null;

            try
            {
                // 如果没有输入工作表名称，则使用第一个工作表 | If no worksheet name is provided, use the first worksheet
                if (sheetName is "")
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[1];
                    sheetName = xlWorksheet.Name;
                }
                else
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[sheetName];
                }
                thisCells = xlWorksheet.Cells;
                // 获取起始位置的单元格范围 | Gets a range of cells starting at a given address
                xlRange = thisCells[r, c];
                xlRange2 = xlRange.Resize[rCount, cCount];
                // 如果数据是单个元素 | If the data is a single element
                if (rCount == 1 && cCount == 1)
                {
                    int[] index = { 1, 1 };
                    resultArray = (object[,])Array.CreateInstance(Type.GetType("System.Object"), index, index);
                    resultArray[1, 1] = xlRange2.Value;
                }
                else
                    resultArray = xlRange2.Value;
            }
            finally
            {
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref thisCells);
                MRComObject(ref xlWorksheet);
            }

            return resultArray;
        }

        public void SetValueToExcelRange(object valArray, string sheetName = "", int r = 1, int c = 1)
        {
            Microsoft.Office.Interop.Excel.Worksheet xlWorksheet = null;
            Microsoft.Office.Interop.Excel.Range thisCells = null;

            try
            {
                // 如果没有输入工作表名称，则使用第一个工作表
                // If no worksheet name is provided, use the first worksheet
                if (sheetName == "")
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[1];
                    sheetName = xlWorksheet.Name;
                }
                else
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[sheetName];
                }

                // 获取数组的秩（维度）| Get rank (dimension) of array
                int rowsCount, colsCount;
                // A one-dimensional array is written as a single row across the sheet. An array of
                // rank 3 or more is silently ignored, and so is an empty 2-D array whose column
                // count is zero. A value that is not an Array at all throws InvalidCastException.
                switch (((Array)valArray).Rank)
                {
                    case 1:
                        rowsCount = 1;
                        colsCount = ((Array)valArray).Length;
                        break;
                    case 2:
                        rowsCount = ((Array)valArray).GetLength(0);
                        colsCount = ((Array)valArray).GetLength(1);
                        break;
                    default:
                        return;
                }

                if (colsCount == 0)
                    return;

                // 分批次处理大数据量 | Process large data in batches
                int maxRow = 1000000 / colsCount;
                // Chunking runs only when the row count exceeds 1000000 / colsCount. Each chunk
                // then holds at most about a million cells. For example, with 3 columns, maxRow is
                // 333333 and each chunk is 999999 cells.
                if (rowsCount > maxRow)
                {
                    // The offset i counts flat elements, not rows. Array.Copy walks a
                    // multi-dimensional array in row-major order, so a block of colsCount * maxRow
                    // elements starting at i is always a run of whole rows.
                    for (int i = 0; i < ((Array)valArray).Length; i += colsCount * maxRow)
                    {
                        int dataLength = ((Array)valArray).Length - i;
                        if (dataLength > colsCount * maxRow)
                        {
                            dataLength = colsCount * maxRow;
                        }
                        else
                        {
                            // The last chunk keeps only the leftover rows. For example, 700000
                            // elements at 3 columns with maxRow 333333 leave 33334 elements, so
                            // the final chunk has 11111 rows.
                            maxRow = dataLength / colsCount;
                            // Both sides of this comparison are the same expression, so it never
                            // returns. A leftover that is not a multiple of colsCount makes
                            // dataLength larger than the sliced array, and Array.Copy then
                            // throws.
                            if (maxRow != dataLength / colsCount)
                                return;
                        }
                        object[,] slicedArray = new object[maxRow, colsCount];
                        Array.Copy((Array)valArray, i + ((Array)valArray).GetLowerBound(0), (Array)slicedArray, 0, dataLength);
                        // Each chunk is written through a recursive call. Its start row is r plus
                        // the number of rows already written, which is i / colsCount. Each chunk
                        // is at most maxRow rows, so the recursive call never splits it again.
                        SetValueToExcelRange(slicedArray, sheetName, r + i / colsCount, c);
                    }
                }
                else
                {
                    // 获取工作表的特定单元格范围 | Get the specific cell range of the worksheet
                    thisCells = xlWorksheet.Cells;
                    xlRange = thisCells[r, c];

                    // 调整范围并设置值 | Resize the range and set the value
                    xlRange2 = xlRange.Resize[rowsCount, colsCount];
                    // Setting Value to a whole array sends every cell in one call to Excel instead
                    // of one call per cell.
                    xlRange2.Value = valArray;
                }
            }
            finally
            {
                // 释放所有分配的资源 | Release all allocated resources
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref thisCells);
                MRComObject(ref xlWorksheet);
            }
        }

        public void AddPicture(string fileNmae, float top, float left, float width, float height, string sheetName = "")
        {
            Microsoft.Office.Interop.Excel.Worksheet xlWorksheet = null;
            Microsoft.Office.Interop.Excel.Shapes shapes = null;
            Microsoft.Office.Interop.Excel.Shape shape = null;
            try
            {
                // 如果没有输入工作表名称，则使用第一个工作表 | If no worksheet name is provided, use the first worksheet
                if (sheetName == "")
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[1];
                    sheetName = xlWorksheet.Name;
                }
                else
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[sheetName];
                }

                // 获取工作表的Shapes（形状）集合 | Get the Shapes collection of the worksheet
                shapes = xlWorksheet.Shapes;

                // 添加图片到工作表 | Add a picture to the worksheet
                shape =
                    shapes.AddPicture(fileNmae, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, left, top, width, height);
            }
            finally
            {
                MRComObject(ref shape);
                MRComObject(ref shapes);
                MRComObject(ref xlWorksheet);
            }
        }

        public void AddCellPicture(string pictureFileName, int r, int c, string sheetName = "", bool isChangeCellSize = false)
        {
            Microsoft.Office.Interop.Excel.Worksheet xlWorksheet = null;
            Microsoft.Office.Interop.Excel.Range thisCells = null;
            Microsoft.Office.Interop.Excel.Shapes shapes = null;
            Microsoft.Office.Interop.Excel.Shape shape = null;
            try
            {
                if (sheetName != "")
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[sheetName];
                }
                else
                {
                    xlWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)xlSheets[1];
                }
                thisCells = xlWorksheet.Cells;
                xlRange = thisCells[r, c];


                shapes = xlWorksheet.Shapes;
                shape = shapes.AddPicture(pictureFileName,
                                        LinkToFile: Microsoft.Office.Core.MsoTriState.msoFalse,
                                        SaveWithDocument: Microsoft.Office.Core.MsoTriState.msoTrue,
                                        Left: xlRange.Left,
                                        Top: xlRange.Top,
                                        Width: 0, Height: 0);

                // The picture was added with width and height 0. Scaling by 1 relative to the
                // original size restores the image's natural dimensions.
                shape.ScaleHeight(1, Microsoft.Office.Core.MsoTriState.msoTrue);
                shape.ScaleWidth(1, Microsoft.Office.Core.MsoTriState.msoTrue);

                if (isChangeCellSize)
                {
                    // RowHeight is already measured in points, so the picture height can be
                    // assigned directly.
                    xlRange.RowHeight = shape.Height;
                    // This converts the picture width in points into Excel column-width units,
                    // which count characters. The 4/3 factor turns points into pixels at 96 DPI, 5
                    // pixels of padding are removed, and the result is divided by an 8-pixel
                    // character width. For example, 120 pt gives (160 - 5) / 8 ≈ 19.4.
                    xlRange.ColumnWidth = ((shape.Width * 4 / 3) - 5) / 8;
                }
            }
            finally
            {
                MRComObject(ref xlWorksheet);
                MRComObject(ref thisCells);
                MRComObject(ref xlRange);
                MRComObject(ref shapes);
                MRComObject(ref shape);
            }
        }
    }
}
