/*
 * Reads an Excel workbook into a DataSet of string tables through an ExcelDealer that the
 * constructor starts and opens and Dispose closes and quits. GetFileContents walks the sheet
 * names, skips sheets named "#N/A" or whose cell read returns null, and turns each remaining
 * sheet's used region into a DataTable named after the sheet. Every column is a string column
 * named by spreadsheet-style letters plus "列".
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.VisualBasic;

namespace Core
{
    public class FileContentsGetter_Excel : IDisposable
    {
        private ExcelDealer dealer = null;
        private bool disposed = false;

        /// <summary>
        /// If starting or opening fails, the dealer is quit and disposed here and the exception
        /// rethrown, because the caller never gets an object to dispose; the finally disposes even
        /// when quitting throws.
        /// </summary>
        public FileContentsGetter_Excel(string filePath)
        {
            dealer = new ExcelDealer();
            try
            {
                dealer.StartupExcelProcess(false, false);
                dealer.OpenExcelFile(filePath);
            }
            catch
            {
                try
                {
                    dealer.QuitExcelApplication();
                }
                finally
                {
                    dealer.Dispose();
                }
                throw;
            }
            return;
        }

        public DataSet GetFileContents()
        {
            DataSet ds = new DataSet();

            List<string> sheetNameList = dealer.GetSheetNameList();
            for (int i = 1; i <= sheetNameList.Count; i++)
            {
                string sheetName = sheetNameList[i - 1];
                //シート名が#N/Aの場合は処理をしない
                if (sheetName == "#N/A")
                {
                    continue;
                }
                // The count gives the used region's height and width and the start point its
                // top-left cell, so data starting at row 3, column 2 is read from there rather
                // than from A1.
                ExcelDealer.rcInteger usedRegionsRC = dealer.GetUsedRegionsRCCount(sheetName);
                ExcelDealer.rcInteger usedRegionStart = dealer.GetUsedRegionStartPoint(sheetName);
                object[,] cellValues = dealer.GetCellValue(sheetName, usedRegionStart.r, usedRegionStart.c, usedRegionsRC.r, usedRegionsRC.c);
                //Excelにデータがない場合、データテーブルを保存を行わない
                if (cellValues == null)
                {
                    continue;
                }
                ds.Tables.Add(GetWorkSheetDt(sheetName, usedRegionsRC, cellValues));
            }

            return ds;
        }

        /// <summary>
        /// cellsValue is indexed from 1 in both dimensions and must hold at least rcInt.r by
        /// rcInt.c cells; null cells become empty strings, so no field is left null.
        /// </summary>
        private DataTable GetWorkSheetDt(string workSheetName, ExcelDealer.rcInteger rcInt, object[,] cellsValue)
        {
            DataTable workSheetDt = new DataTable(workSheetName);

            //固定列の設定
            for (int c = 0; c <= rcInt.c - 1; c++)
            {
                workSheetDt.Columns.Add(ConvertColumnName(c) + "列", Type.GetType("System.String"));
            }

            for (int r = 1; r <= rcInt.r; r++)
            {
                DataRow dr = workSheetDt.NewRow();

                for (int c = 1; c <= rcInt.c; c++)
                {
                    string cellValue = null;
                    if (cellsValue[r, c] == null)
                    {
                        cellValue = "";
                    }
                    else
                    {
                        cellValue = Convert.ToString(cellsValue[r, c]);
                    }

                    dr[c - 1] = cellValue;  //配列は0スタートなのでカウンタ変数-1を指定する必要がある
                }

                workSheetDt.Rows.Add(dr);
            }

            return workSheetDt;
        }

        /// <summary>
        /// 例：
        /// 0→A
        /// 1→B
        /// 26→AA
        /// 27→AB
        /// </summary>
        /// <param name="columnNum"></param>
        /// <returns></returns>
        //列名の最大文字数は3文字
        private string ConvertColumnName(int columnNum)
        {
            // エクセルの最大の行数と列数は1048576行, 16384列(2の14乗)
            int digitA = Convert.ToInt32(Math.Floor(columnNum / 26d));

            string ret = null;
            // digitA is columnNum / 26 rounded down. Below 26 one letter results (0→A, 25→Z); from
            // 26 the first letter comes from digitA and the last from the remainder, e.g. 27 gives
            // "AB", 51 gives "AZ", 52 gives "BA". Once (digitA + 1) / 26 reaches 1, a leading
            // letter from digitB is added.
            if (digitA >= 1)
            {
                int digitB = Convert.ToInt32(Math.Floor((digitA + 1) / 26d));
                if (digitB >= 1)
                {
                    ret = Strings.Chr(Strings.Asc('A') + digitB - 1).ToString() + Strings.Chr(Strings.Asc('A') + digitA - 26 * digitB).ToString() + Strings.Chr(Strings.Asc('A') + columnNum - 26 * digitA).ToString();
                }
                else
                {
                    ret = Strings.Chr(Strings.Asc('A') + digitA - 1).ToString() + Strings.Chr(Strings.Asc('A') + columnNum - 26 * digitA).ToString();
                }
            }
            else
            {
                ret = Strings.Chr(Strings.Asc('A') + columnNum).ToString();
            }

            return ret;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the book is closed and Excel quit at most once.
            if (disposed) return;

            if (disposing)
            {
                dealer.CloseExcelBook();
                dealer.QuitExcelApplication();
                dealer.Dispose();
            }

            disposed = true;
        }
    }
}
