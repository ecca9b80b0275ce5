using System;
using System.Data.OleDb;

using Microsoft.Office.Interop.Excel;

using _Excel = Microsoft.Office.Interop.Excel;

namespace Core
{
    /// <summary>
    /// 엑셀을 조작하는 클래스
    /// </summary>
    public partial class ExcelDealer : IDisposable
    {
        /// <summary>
        /// 행 높이 변경
        /// </summary>
        /// <param name="rowNum">변경하고자 하는 행, 예) 10</param>
        /// <param name="Height">변경하고자 하는 높이 포인트 예)277.5</param>
        /// <param name="sheetName">변경하고자 하는 시트의 이름, 예)"Sheet1"</param>
        public void changeRowHeight(int rowNum, double Height, string sheetName = "")
        {

            Worksheet sheet = null;
            // Sheets are indexed from 1, so index 1 is the first sheet in the workbook.
            if (sheetName != "")
            {
                sheet = (_Excel.Worksheet)xlSheets[sheetName];
            }
            else
            {
                // 시트 이름이 없을 경우 첫 번째 시트를 선택한다.
                sheet = (_Excel.Worksheet)xlSheets[1];
            }

            // Setting RowHeight on one cell changes the height of its whole row. The value is in
            // points.
            sheet.get_Range(sheet.Cells[rowNum, 1], sheet.Cells[rowNum, 1]).RowHeight = Height;

            MRComObject(ref sheet);
        }

        /// <summary>
        /// 특정 행 숨기기
        /// </summary>
        /// <param name="r">숨기고자 하는 행, 예)10</param>
        /// <param name="rCount">숨기고자 하는 행의 갯수 예) 10개</param>
        /// <param name="sheetName">해당 시트명</param>
        public void HiddenRow(int r, int rCount = 1, string sheetName = "")
        {
            Worksheet sheet = null;
            Range pCells = null;
            Range pEntireRow = null;
            try
            {
                if (sheetName != "")
                {
                    sheet = (_Excel.Worksheet)xlSheets[sheetName];
                }
                else
                {
                    // 시트 이름이 없을 경우 첫 번째 시트를 선택한다.
                    sheet = (_Excel.Worksheet)xlSheets[1];
                }

                pCells = sheet.Cells;

                // xlRange and xlRange2 are fields shared by every method of the class. They are
                // released in finally so the next call starts from fresh references.
                xlRange = (Range)pCells[r, 1];
                // Resize[rCount, 1] covers rows r through r+rCount-1. EntireRow then makes Hidden
                // apply to those full rows.
                xlRange2 = xlRange.Resize[rCount, 1];
                pEntireRow = xlRange2.EntireRow;
                pEntireRow.Hidden = true;

            }
            finally
            {
                MRComObject(ref sheet);
                MRComObject(ref pCells);
                MRComObject(ref xlRange);
                MRComObject(ref xlRange2);
                MRComObject(ref pEntireRow);
            }

            
        }

        /// <summary>
        /// 숨겨진 행 보이기
        /// </summary>
        /// <param name="r">보이고자 하는 행의 위치, 예) 10</param>
        /// <param name="rCount">보이고자 하는 행의 갯수, 예) 라인 1개 = 1, 라인 10개 = 10</param>
        /// <param name="sheetName">보이고자 하는 시트</param>
        public void showRow(int r, int rCount = 1, string sheetName = "")
        {
            Worksheet sheet = null;
            Range pCells = null;
            Range pEntireRow = null;
            try
            {
                if (sheetName != "")
                {
                    sheet = (_Excel.Worksheet)xlSheets[sheetName];
                }
                else
                {
                    // 시트 이름이 없을 경우 첫 번째 시트를 선택한다.
                    sheet = (_Excel.Worksheet)xlSheets[1];
                }

                pCells = sheet.Cells;

                xlRange = (Range)pCells[r, 1];
                // This mirrors HiddenRow. Setting Hidden to false brings the same rCount rows
                // starting at r back into view.
                xlRange2 = xlRange.Resize[rCount, 1];
                pEntireRow = xlRange2.EntireRow;
                pEntireRow.Hidden = false;
            }
            finally
            {
                MRComObject(ref sheet);
                MRComObject(ref pCells);
                MRComObject(ref xlRange);
                MRComObject(ref xlRange2);
                MRComObject(ref pEntireRow);
            }
        }

        /// <summary>
        /// 특정 열 숨기기
        /// </summary>
        /// <param name="c">숨기고자 하는 열 위치</param>
        /// <param name="cCount">숨기고자 하는 열의 갯수</param>
        /// <param name="sheetName">해당 시트명</param>
        public void HiddenColumn(int c, int cCount = 1, string sheetName = "")
        {
            Worksheet sheet = null;
            Range pCells = null;
            Range pEntireColumn = null;
            try
            {
                if (sheetName != "")
                {
                    sheet = (_Excel.Worksheet)xlSheets[sheetName];
                }
                else
                {
                    // 시트 이름이 없을 경우 첫 번째 시트를 선택한다.
                    sheet = (_Excel.Worksheet)xlSheets[1];
                }

                pCells = sheet.Cells;

                // The start cell is taken from row 1, because only the column matters once
                // EntireColumn is applied.
                xlRange = (Range)pCells[1, c];
                xlRange2 = xlRange.Resize[1, cCount];
                pEntireColumn = xlRange2.EntireColumn;
                pEntireColumn.Hidden = true;

            }
            finally
            {
                MRComObject(ref sheet);
                MRComObject(ref pCells);
                MRComObject(ref xlRange);
                MRComObject(ref xlRange2);
                MRComObject(ref pEntireColumn);
            }
        }

        /// <summary>
        /// 인쇄 영역을 지정 (특정 행과 열까지)
        /// </summary>
        /// <param name="r">인쇄영역 시작 행</param>
        /// <param name="c">인쇄영역 시작 열</param>
        /// <param name="rCount">인쇄영역 행의 갯수</param>
        /// <param name="cCount">인쇄영역 열의 갯수</param>
        /// <param name="sheetName">시트 이름</param>
        public void SetPrintRange(int r, int c, int rCount, int cCount, string sheetName = "")
        {
            Worksheet sheet = null;
            Range pCells = null;
            PageSetup pPageSetup = null;
            

            try
            {
                if (sheetName != "")
                {
                    sheet = (_Excel.Worksheet)xlSheets[sheetName];
                }
                else
                {
                    // 시트 이름이 없을 경우 첫 번째 시트를 선택한다.
                    sheet = (_Excel.Worksheet)xlSheets[1];
                }

                pCells = sheet.Cells;

                xlRange = (Range)pCells[r, c];
                // Resize counts from the start cell, so the area ends at row r+rCount-1 and column
                // c+cCount-1.
                xlRange2 = xlRange.Resize[rCount, cCount];

                

                pPageSetup = sheet.PageSetup;
                // get_Address() with no arguments gives an absolute A1 address. For example, r=3,
                // c=2, rCount=10, cCount=4 gives "$B$3:$E$12", which is rows 3–12 and columns B–E.
                pPageSetup.PrintArea = xlRange2.get_Address();

            }
            finally
            {
                MRComObject(ref sheet);
                MRComObject(ref pCells);
                MRComObject(ref xlRange);
                MRComObject(ref xlRange2);
                MRComObject(ref pPageSetup);
            }
        }

        /// <summary>
        /// 인쇄시 페이지 나눔 추가
        /// </summary>
        /// <param name="r">특정 행</param>
        /// <param name="c">특정 열</param>
        /// <param name="sheetName">시트 이름</param>
        public void SetPageBreak(int r, int c, string sheetName = "")
        {
            Worksheet sheet = null;
            Range pCells = null;
            HPageBreak pHPageBreak = null;
            HPageBreaks pHpageBreaks = null;
            VPageBreak pVPageBreak = null;
            VPageBreaks pVpageBreaks = null;

            try
            {
                if (sheetName != "")
                {
                    sheet = (_Excel.Worksheet)xlSheets[sheetName];
                }
                else
                {
                    // 시트 이름이 없을 경우 첫 번째 시트를 선택한다.
                    sheet = (_Excel.Worksheet)xlSheets[1];
                }

                pCells = sheet.Cells;

                xlRange = (Range)pCells[r , c];

                pHpageBreaks = sheet.HPageBreaks;
                // The horizontal break goes above row r and the vertical break goes left of column
                // c. Both are added from the same cell, so one call always splits the page in both
                // directions.
                pHPageBreak = pHpageBreaks.Add(xlRange);
                pVpageBreaks = sheet.VPageBreaks;
                pVPageBreak = pVpageBreaks.Add(xlRange);

            }
            finally
            {
                MRComObject(ref sheet);
                MRComObject(ref pCells);
                MRComObject(ref xlRange);
                MRComObject(ref pHPageBreak);
                MRComObject(ref pHpageBreaks);
                MRComObject(ref pVPageBreak);
                MRComObject(ref pVpageBreaks);
            }
        }

        /// <summary>
        /// 출력 페이지의 배율 지정
        /// </summary>
        /// <param name="zoomValue">줌할 배율 퍼센트(예 50)</param>
        /// <param name="sheetName">사용하는 시트의 이름</param>
        public void SetPageZoom(int zoomValue, string sheetName = "")
        {
            Worksheet sheet = null;
            PageSetup pPageSetup = null;
            try
            {
                if (sheetName != "")
                {
                    sheet = (_Excel.Worksheet)xlSheets[sheetName];
                }
                else
                {
                    // 시트 이름이 없을 경우 첫 번째 시트를 선택한다.
                    sheet = (_Excel.Worksheet)xlSheets[1];
                }

                pPageSetup = sheet.PageSetup;
                // Zoom is a print scale in percent: 50 prints at half size and 100 at normal size.
                pPageSetup.Zoom = zoomValue;

            }
            finally
            {
                MRComObject(ref sheet);
                MRComObject(ref pPageSetup );

            }
        }

        /// <summary>
        /// 복사된 행을 지정된 행에 붙여넣기
        /// </summary>
        /// <param name="copyArea">복사할 행</param>
        /// <param name="pastArea">붙여넣을 행</param>
        public void CopyRowToPastRow(NsExArea copyArea, NsExArea pastArea)
        {
            Worksheet pSheet = null;
            Range pCells = null;
            Range pEntireRow = null;
            Worksheet pSheet2 = null;
            Range pCells2 = null;
            Range pEntireRow2 = null;

            try
            {
                // Here a null sheet name is treated like an empty one and picks the first sheet.
                // The other methods only check for an empty string.
                if (string.IsNullOrEmpty(copyArea.sheetName))
                {
                    pSheet = (_Excel.Worksheet)xlSheets[1];
                }
                else
                {
                    pSheet = (_Excel.Worksheet)xlSheets[copyArea.sheetName];
                }

                pCells = pSheet.Cells;

                xlRange = (Range)pCells[copyArea.rNum, copyArea.cNum];
                xlRange2 = xlRange.Resize[copyArea.rCount, copyArea.cCount];
                // The source is also widened to whole rows, so the copied block always spans every
                // column of the sheet.
                pEntireRow = xlRange2.EntireRow;
                pEntireRow.Copy();

                // 붙여넣기할 시트
                if (string.IsNullOrEmpty(pastArea.sheetName))
                {
                    pSheet2 = (_Excel.Worksheet)xlSheets[1];
                }
                else
                {
                    pSheet2 = (_Excel.Worksheet)xlSheets[pastArea.sheetName];
                }

                pCells2 = pSheet2.Cells;
                // 선택될 행
                xlRange = (Range)pCells2[pastArea.rNum, pastArea.cNum];

                // 값이 비어있으면 행의 그 끝까지
                if (pastArea.rCount < 1)
                {
                    // The value is written back into pastArea, so the caller's area can end up
                    // holding the filled-in count.
                    pastArea.rCount = pCells2.Rows.Count - pastArea.rNum + 1;
                }

                // A column count below 1 is treated the same way: it stretches from cNum to the
                // last column of the sheet.
                if (pastArea.cCount < 1)
                {
                    pastArea.cCount = pCells2.Columns.Count - pastArea.cNum + 1;
                }

                xlRange2 = xlRange.Resize[pastArea.rCount, pastArea.cCount];
                // EntireRow widens the target to whole rows, so cNum and cCount only choose which
                // cell the rows are found from. They do not limit the columns that are pasted.
                pEntireRow2 = xlRange2.EntireRow;
                // This pastes whatever the Copy call above put on the clipboard. The copy must
                // come first, and nothing may use the clipboard between the two calls.
                pEntireRow2.PasteSpecial(XlPasteType.xlPasteAll, XlPasteSpecialOperation.xlPasteSpecialOperationNone);




            }
            finally
            {
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref pCells);
                MRComObject(ref pSheet);
                MRComObject(ref pCells2);
                MRComObject(ref pSheet2);
                MRComObject(ref pEntireRow);
                MRComObject(ref pEntireRow2);
            }
        }
       
    }
}
