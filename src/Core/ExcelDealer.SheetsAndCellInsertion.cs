/*
 * Works on the sheets of an open Excel workbook through the interop API: selecting a cell,
 * copying, renaming and deleting sheets, inserting or deleting blocks of cells, and deleting whole
 * rows or columns. Every method looks sheets up in the xlSheets field, so that field must hold a
 * sheets collection before any call. Most methods treat an empty sheet name as the first sheet,
 * index 1 in Excel's 1-based collection. The block methods keep intermediate ranges in the shared
 * fields xlRange and xlRange2, so two such calls must not overlap. Each method passes its interop
 * objects to MRComObject in a finally block.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Linq;
using System.Management;
using EXApp = Microsoft.Office.Interop.Excel.Application;
using EXWb = Microsoft.Office.Interop.Excel.Workbook;
using EXWbs = Microsoft.Office.Interop.Excel.Workbooks;
using EXWs = Microsoft.Office.Interop.Excel.Worksheet;

namespace Core{
    public partial class ExcelDealer : IDisposable{

        /// <summary>
        /// Selects a cell given as a column letter and a row number, on the named sheet or on the
        /// first sheet when the name is empty. The A1 address is built by concatenation, so cStr
        /// "C" with r 7 gives "C7", and the defaults select A1.
        /// </summary>
        public void SelectCell(string sheetName = "", int r = 1, string cStr = "A" )
        {
            EXWs wSheet = null;
            Range cells = null;

            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    wSheet = (EXWs)xlSheets[1];
                    sheetName = wSheet.Name;
                }
                else
                {
                    wSheet = (EXWs)xlSheets[sheetName];
                }

                // Excel can only select a range on the active sheet, so the sheet is selected
                // first; reversing these two calls would make the range Select fail whenever
                // another sheet is active.
                wSheet.Select(Type.Missing);
                cells = wSheet.Cells;

                cells.Range[cStr + r.ToString()].Select();
            }
            finally
            {
                // The derived Range goes to MRComObject before the sheet it came from; either
                // local may still be null if the lookup threw.
                MRComObject(ref cells);
                MRComObject(ref wSheet);
            }
        }

        /// <summary>
        /// Duplicates a sheet and names the duplicate newSheetName, using the first sheet when
        /// originalSheetName is empty. It returns true whenever it returns at all, because there is
        /// no catch and any failure leaves as an exception.
        /// </summary>
        public bool CopySheet(string originalSheetName, string newSheetName)
        {

            bool rtn = false;
            rtn = false;
            EXWs originalSheet = null;
            EXWs pasteSheet = null;
            try
            {
                if (string.IsNullOrEmpty(originalSheetName))
                {
                    originalSheet = (EXWs)xlSheets[1];
                    originalSheetName = originalSheet.Name;
                }
                else
                {
                    originalSheet = (EXWs)xlSheets[originalSheetName];
                }

                // Passing the sheet itself as the Before argument places the copy directly to its
                // left, which the index arithmetic below depends on.
                originalSheet.Copy(originalSheet, Type.Missing);

                // Index is read after the copy, when the original has moved one place right.
                // Example: the original is at index 3; the copy takes index 3 and the original
                // becomes 4, so Index - 1 = 3 addresses the copy.
                pasteSheet = (EXWs)xlSheets[originalSheet.Index - 1];
                pasteSheet.Name = newSheetName;
            }
            finally
            {
                MRComObject(ref pasteSheet);
                MRComObject(ref originalSheet);
            }

            rtn = true;
            return rtn;
        }

        /// <summary>
        /// Deletes one sheet, found by name when sheetName is non-empty and otherwise by its
        /// 1-based position sheetNumber, which defaults to the first sheet.
        /// </summary>
        public void DeleteSheet(string sheetName = "", int sheetNumber = 1,
            string fpsAdditionalCommentF = "", string fpsAdditionalCommentB = "")
        {
            EXWs wSheet = null;
            try
            {
                // With alerts off, Excel shows no confirmation prompt on Delete, which would
                // otherwise stop an automated call; this method does not switch alerts back on.
                xlApp.DisplayAlerts = false;


                if (sheetName.Length > 0)
                {
                    wSheet = (EXWs)xlSheets[sheetName];
                }
                else
                {
                    wSheet = (EXWs)xlSheets[sheetNumber];
                }
                wSheet.Delete();
            }
            finally
            {
                MRComObject(ref wSheet);
            }
        }

        /// <summary>
        /// Renames the sheet chosen by name, or by 1-based position when sheetName is empty; with
        /// both defaults it renames the first sheet.
        /// </summary>
        public void RenameSheet(string newSheetName, string sheetName = "", int sheetNumber = 1)
        {
            EXWs wSheet = null;
            try
            {
                xlApp.DisplayAlerts = false;

                if (sheetName.Length > 0)
                {
                    wSheet = (EXWs)xlSheets[sheetName];
                }
                else
                {
                    wSheet = (EXWs)xlSheets[sheetNumber];
                }

                wSheet.Name = newSheetName;
            }
            finally
            {
                MRComObject(ref wSheet);
            }
        }


        /// <summary>
        /// Inserts a blank block of rCount by cCount cells whose top-left corner is row r, column c
        /// (both 1-based), shifting existing cells in the Shift direction and taking formatting
        /// from the side CopyOrigin names.
        /// </summary>
        public void InsertCells(int r, int c, int rCount, int cCount, xlDirection Shift, xlInsertFormatOrigin CopyOrigin, string sheetName = "")
        {
            EXWs wSheet = null;
            Range cells = null;

            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    wSheet = (EXWs)xlSheets[1];
                    sheetName = wSheet.Name;
                }
                else
                {
                    wSheet = (EXWs)xlSheets[sheetName];
                }
                cells = wSheet.Cells;

                // xlRange and xlRange2 are instance fields, not locals, so this call overwrites
                // them and hands them to MRComObject in the finally block.
                xlRange = cells[r, c];
                // A count below 1 means every row to the sheet end. Example: rCount 0 with r = 5 asks
                // for every row from row 5 onward.
                if (rCount < 1)
                {
                    rCount = cells.Rows.Count - r + 1;
                }
                // Columns follow the same rule: cCount 0 with c = 3 on a sheet of 100 columns
                // gives 100 - 3 + 1 = 98, covering columns 3 through 100.
                if (cCount < 1)
                {
                    cCount = cells.Columns.Count - c + 1;
                }
                // Resize keeps the top-left cell and sets the size, so r 2, c 2, rCount 3, cCount
                // 4 covers B2:E4.
                xlRange2 = xlRange.Resize[rCount, cCount];

                // Translates the caller's xlDirection into the interop XlDirection; a value
                // matching none of the four cases leaves the default-constructed value in place.
                XlDirection wxlShift = new XlDirection();
                switch (Shift)
                {
                    case xlDirection.xlDown:
                        wxlShift = XlDirection.xlDown;
                        break;
                    case xlDirection.xlToLeft:
                        wxlShift = XlDirection.xlToLeft;
                        break;
                    case xlDirection.xlToRight:
                        wxlShift = XlDirection.xlToRight;
                        break;
                    case xlDirection.xlUp:
                        wxlShift = XlDirection.xlUp;
                        break;
                }

                // Formatting starts as left-or-above, so a CopyOrigin matching neither case keeps
                // that choice.
                XlInsertFormatOrigin wOrigin = XlInsertFormatOrigin.xlFormatFromLeftOrAbove;
                switch (CopyOrigin)
                {
                    case xlInsertFormatOrigin.xlFormatFromLeftOrAbove:
                        wOrigin = XlInsertFormatOrigin.xlFormatFromLeftOrAbove;
                        break;
                    case xlInsertFormatOrigin.xlFormatFromRightOrBelow:
                        wOrigin = XlInsertFormatOrigin.xlFormatFromRightOrBelow;
                        break;
                }

                xlRange2.Insert(wxlShift, wOrigin);
            }
            finally
            {
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref cells);
                MRComObject(ref wSheet);
            }
        }

        /// <summary>
        /// Copies a block from copyArea and inserts it at insertArea, shifting the cells already
        /// there. Each area names its sheet, falling back to the first sheet when the name is
        /// empty, and gives a 1-based top-left cell plus row and column counts.
        /// </summary>
        public void CopyToInsertCells(NsExArea copyArea, NsExArea insertArea, xlDirection Shift, xlInsertFormatOrigin CopyOrigin)
        {
            EXWs inWs = null;
            Range inCels = null;
            EXWs csWs = null;
            Range csCels = null;

            try
            {


                if (string.IsNullOrEmpty(copyArea.sheetName))
                {
                    csWs = (EXWs)xlSheets[1];
                    
                }
                else
                {
                    csWs = (EXWs)xlSheets[copyArea.sheetName];
                    
                }
                csCels = csWs.Cells;

                xlRange = csCels[copyArea.rNum, copyArea.cNum];
                xlRange2 = xlRange.Resize[copyArea.rCount, copyArea.cCount];
                // Copy without a destination puts the block on the clipboard, and the Insert at
                // the end then inserts those copied cells instead of blank ones, so nothing
                // between these two steps may replace or clear the clipboard.
                xlRange2.Copy(Type.Missing);



                if (string.IsNullOrEmpty(insertArea.sheetName))
                {
                    inWs = (EXWs)xlSheets[1];
                }
                else
                {
                    inWs = (EXWs)xlSheets[insertArea.sheetName];
                }
                inCels = inWs.Cells;

                // xlRange is reassigned to the target corner here, reusing the field that held the
                // source corner.
                xlRange = inCels[insertArea.rNum, insertArea.cNum];
                // Only the insert area gets the to-sheet-end fallback for counts below 1. The copy
                // area's counts are passed to Resize unchanged.
                if (insertArea.rCount < 1)
                {
                    insertArea.rCount = inCels.Rows.Count - insertArea.rNum + 1;
                }
                if (insertArea.cCount < 1)
                {
                    insertArea.cCount = inCels.Columns.Count - insertArea.cNum + 1;
                }
                xlRange2 = xlRange.Resize[insertArea.rCount, insertArea.cCount];

                XlDirection wxlShift = new XlDirection();
                switch (Shift)
                {
                    case xlDirection.xlDown:
                        wxlShift = XlDirection.xlDown;
                        break;
                    case xlDirection.xlToLeft:
                        wxlShift = XlDirection.xlToLeft;
                        break;
                    case xlDirection.xlToRight:
                        wxlShift = XlDirection.xlToRight;
                        break;
                    case xlDirection.xlUp:
                        wxlShift = XlDirection.xlUp;
                        break;
                }

                XlInsertFormatOrigin wOrigin = XlInsertFormatOrigin.xlFormatFromLeftOrAbove;
                switch (CopyOrigin)
                {
                    case xlInsertFormatOrigin.xlFormatFromLeftOrAbove:
                        wOrigin = XlInsertFormatOrigin.xlFormatFromLeftOrAbove;
                        break;
                    case xlInsertFormatOrigin.xlFormatFromRightOrBelow:
                        wOrigin = XlInsertFormatOrigin.xlFormatFromRightOrBelow;
                        break;
                }

                xlRange2.Insert(wxlShift, wOrigin);
            }
            finally
            {
                // Both sheets and their Cells ranges go to MRComObject, source first, after the
                // shared range fields.
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref csCels);
                MRComObject(ref csWs);
                MRComObject(ref inCels);
                MRComObject(ref inWs);
            }
        }


        /// <summary>
        /// Deletes an rCount by cCount block whose top-left is row rNum, column cNum, closing the
        /// gap in the Shift direction. Unlike the other methods it has no empty-name fallback:
        /// sheetName goes straight to xlSheets.
        /// </summary>
        public void DeleateToTargetCells(NsExArea deleateArea, xlDirection Shift)
        {
            EXWs wSheet = null;
            Range cells = null;

            try
            {
                wSheet = (EXWs)xlSheets[deleateArea.sheetName];
                cells = wSheet.Cells;
                
                xlRange = cells[deleateArea.rNum, deleateArea.cNum];
                // A count below 1 widens the block to the sheet's last row or column.
                if (deleateArea.rCount < 1)
                {
                    deleateArea.rCount = cells.Rows.Count - deleateArea.rNum + 1;
                }
                if (deleateArea.cCount < 1)
                {
                    deleateArea.cCount = cells.Columns.Count - deleateArea.cNum + 1;
                }
                xlRange2 = xlRange.Resize[deleateArea.rCount, deleateArea.cCount];

                // Shift is mapped to XlDirection the same way as for insertion, and the result is
                // passed to Delete.
                XlDirection wxlShift = new XlDirection();
                switch (Shift)
                {
                    case xlDirection.xlDown:
                        wxlShift = XlDirection.xlDown;
                        break;
                    case xlDirection.xlToLeft:
                        wxlShift = XlDirection.xlToLeft;
                        break;
                    case xlDirection.xlToRight:
                        wxlShift = XlDirection.xlToRight;
                        break;
                    case xlDirection.xlUp:
                        wxlShift = XlDirection.xlUp;
                        break;
                }

                xlRange2.Delete(wxlShift);
            }
            finally
            {
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref cells);
                MRComObject(ref wSheet);
            }
        }


        /// <summary>
        /// Deletes rCount whole rows starting at row r on the named sheet, or the first sheet when
        /// the name is empty. A one-column block of rCount rows is built at column 1 and widened
        /// with EntireRow, so r 4 with rCount 3 removes rows 4 to 6; counts below 1 get no
        /// to-sheet-end fallback here.
        /// </summary>
        public void DeleteEntireRow(int r, int rCount = 1, string sheetName = "")
        {
            EXWs wSheet = null;
            Range cells = null;
            Range entireRow = null;

            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    wSheet = (EXWs)xlSheets[1];
                    sheetName = wSheet.Name;
                }
                else
                {
                    wSheet = (EXWs)xlSheets[sheetName];
                }

                cells = wSheet.Cells;

                xlRange = cells[r, 1];
                xlRange2 = xlRange.Resize[rCount, 1];
                entireRow = xlRange2.EntireRow;
                entireRow.Delete(Type.Missing);
            }
            finally
            {
                // The shared range fields go to MRComObject before the EntireRow range derived
                // from them and before the sheet.
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref entireRow);
                MRComObject(ref cells);
                MRComObject(ref wSheet);
            }
        }

        /// <summary>
        /// Deletes cCount whole columns starting at column c, mirroring DeleteEntireRow with a
        /// one-row block in row 1 widened by EntireColumn, so c 2 with cCount 2 removes columns B
        /// and C.
        /// </summary>
        public void DeleteEntireColumn(int c, int cCount = 1, string sheetName = "")
        {
            EXWs wSheet = null;
            Range cells = null;
            Range entireColumn = null;

            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    wSheet = (EXWs)xlSheets[1];
                    sheetName = wSheet.Name;
                }
                else
                {
                    wSheet = (EXWs)xlSheets[sheetName];
                }

                cells = wSheet.Cells;

                xlRange = cells[1, c];
                xlRange2 = xlRange.Resize[1, cCount];
                entireColumn = xlRange2.EntireColumn;
                entireColumn.Delete(Type.Missing);
            }
            finally
            {
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref entireColumn);
                MRComObject(ref cells);
                MRComObject(ref wSheet);
            }
        }

    }

}
