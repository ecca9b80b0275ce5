/*
 * Writes a finished DataTable to disk in the format chosen by the file extension, or passes a
 * multi-student DataSet to the business-layer Excel writer for the attendance report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Definition;
using Core;
using static Core.ExcelDealer;
using System.IO;

namespace AttendanceOutputIF
{
    //IF層の役割　=　複数BL層の処理を関連付けること
    public class FileCreator
    {
        //ファイル書き出し
        public static void OutputFile(DataTable dt, string filePath, List<NumberFormat> numberFormatList)
        {
            // The table is disposed when writing ends, so callers must not use it afterwards.
            using (dt)
            {
                // The extension is matched case-sensitively: ".csv" gives a comma-separated file
                // with headers, ".xls" or ".xlsx" an Excel file, and anything else, ".CSV"
                // included, throws.
                switch (Path.GetExtension(filePath))
                {
                    case ".csv":
                        Core.OutputData.OutputCSV(filePath, dt, ",", true);
                        break;
                    case ".xls":
                    case ".xlsx":
                        Core.OutputData.OutputExcelFile(filePath, dt, numberFormatList);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }


        // 出欠集計固有の処理
        public static void outputAttendanceReport(string filePath, DataTable targetDt, string[] propertyKeyNameArray, DataSet outputDs)
        {
            AttendanceOutputBL.OutputManyStudentDetail.OutputExcelFile(filePath, targetDt, propertyKeyNameArray,  outputDs);
        }
    }
}
