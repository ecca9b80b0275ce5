/*
 * Writes a DataTable to a CSV or Excel file, choosing the format from the file extension, and
 * disposes the table afterwards.
 */
using Core;
using static Core.ExcelDealer;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace ScoringResultIF
{
    public class FileCreator
    {

        /// <summary>
        /// The extension match is exact and case-sensitive: "a.csv" becomes comma-separated output
        /// and "a.xls" or "a.xlsx" becomes Excel output. "a.CSV" or a path with no extension throws
        /// ArgumentOutOfRangeException, and dt is disposed in every case.
        /// </summary>
        public static void OutputFile(DataTable dt, string filePath, List<NumberFormat> numberFormatList)
        {
            using (dt)
            {
                switch (Path.GetExtension(filePath))
                {
                    case ".csv":
                        OutputData.OutputCSV(filePath, dt, ",", true);
                        break;
                    case ".xls":
                    case ".xlsx":
                        OutputData.OutputExcelFile(filePath, dt, numberFormatList);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

        }

    }
}
