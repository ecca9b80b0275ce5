/*
 * Wraps Excel interop calls that act on charts and worksheets of the workbook held in xlSheets:
 * exporting a chart image, rewriting a series' values, category formula or point gradient, adding
 * list validation, colouring cells, and protecting, unprotecting or hiding a sheet. Each method
 * resolves its worksheet the same way, using the named sheet when sheetName is non-empty and
 * otherwise the first sheet (index 1). It then walks down the COM object chain it needs. In a
 * finally block, it passes every reference it obtained to MRComObject, so those calls run even
 * when an interop call throws midway.
 */
using System;
using Microsoft.Office.Interop.Excel;

namespace Core
{
    public partial class ExcelDealer : IDisposable
    {
        /// <summary>
        /// Finds the chart by name when chartName is non-empty, otherwise by its 1-based position
        /// among the sheet's chart objects. It activates that chart object, then writes the chart
        /// to filePath.
        /// </summary>
        public void ExportChartImage(string filePath, int chartIndex = 1, string chartName = "", string sheetName = "")
        {
            Worksheet xlWorksheet = null;
            ChartObject chartObj = null;
            Chart newChart = null;

            try
            {
                if (sheetName == "")
                    xlWorksheet = xlSheets[1] as Worksheet;
                else
                    xlWorksheet = xlSheets[sheetName] as Worksheet;

                // A wrong index or name makes ChartObjects throw, so the finally block then
                // releases only what was already assigned.
                if (chartName == "")
                    chartObj = xlWorksheet.ChartObjects(chartIndex) as ChartObject;
                else
                    chartObj = xlWorksheet.ChartObjects(chartName) as ChartObject;

                chartObj.Activate();
                newChart = chartObj.Chart;
                newChart.Export(filePath, Type.Missing, Type.Missing);
            }
            finally
            {
                MRComObject(ref xlWorksheet);
                MRComObject(ref chartObj);
                MRComObject(ref newChart);
            }
        }

        /// <summary>
        /// valueStr is assigned to Series.Values as is, so it must be something Excel accepts
        /// there, such as a range reference or an array literal.
        /// </summary>
        public void setChartSeriesCollectionValue(string valueStr, int chartIndex = 1, int seriesIndex = 1, string sheetName = "")
        {
            Worksheet xlWorksheet = null;
            ChartObject chartObj = null;
            Chart chart = null;
            Series series = null;
            try
            {
                if (sheetName == "")
                    xlWorksheet = xlSheets[1] as Worksheet;
                else
                    xlWorksheet = xlSheets[sheetName] as Worksheet;


                chartObj = xlWorksheet.ChartObjects(chartIndex) as ChartObject;
                chart = chartObj.Chart;
                // FullSeriesCollection is used here, while the sibling methods use
                // SeriesCollection.
                series = chart.FullSeriesCollection(seriesIndex) as Series;
                series.Values = valueStr;
            }
            finally
            {
                MRComObject(ref xlWorksheet);
                MRComObject(ref chartObj);
                MRComObject(ref chart);
                MRComObject(ref series);
            }
        }

        public void setChartSeriesCollectionXValue(string formulaStr, string formulaR1C1, int chartIndex = 1, int seriesIndex = 1, string sheetName = "")
        {
            Microsoft.Office.Interop.Excel.Worksheet xlWorksheet = null;
            ChartObject chartObj = null;
            Chart chart = null;
            Series series = null;
            try
            {
                if (sheetName == "")
                    xlWorksheet = xlSheets[1] as Worksheet;
                else
                    xlWorksheet = xlSheets[sheetName] as Worksheet;


                chartObj = xlWorksheet.ChartObjects(chartIndex) as ChartObject;
                chart = chartObj.Chart;
                series = chart.SeriesCollection(seriesIndex) as Series;
                // The same formula is written in A1, local, R1C1 and local R1C1 forms; each local
                // form is read back from Excel after its invariant form is set, so formulaStr and
                // formulaR1C1 use the invariant syntax.
                series.Formula = formulaStr;
                series.FormulaLocal = series.FormulaLocal;
                series.FormulaR1C1 = formulaR1C1;
                series.FormulaR1C1Local = series.FormulaR1C1Local;
            }
            finally
            {
                MRComObject(ref xlWorksheet);
                MRComObject(ref chartObj);
                MRComObject(ref chart);
                MRComObject(ref series);
            }
        }

        /// <summary>
        /// Rewrites the gradient stops of one data point, iPointIdx, in the chosen series. iColor
        /// and fPosition must each hold at least iPartition entries, read from index 0 upward.
        /// </summary>
        public void setChartSeriesCollectionColor(int iPointIdx, int iPartition, int[] iColor, float[] fPosition, int chartIndex = 1, int seriesIndex = 1, string sheetName = "")
        {
            Microsoft.Office.Interop.Excel.Worksheet xlWorksheet = null;
            ChartObject chartObj = null;
            Chart chart = null;
            Series series = null;
            Point point = null;
            try
            {
                if (sheetName == "")
                    xlWorksheet = xlSheets[1] as Worksheet;
                else
                    xlWorksheet =  xlSheets[sheetName] as Worksheet;

                chartObj = xlWorksheet.ChartObjects(chartIndex) as ChartObject;
                chart = chartObj.Chart;
                series = chart.SeriesCollection(seriesIndex) as Series;
                point = series.Points(iPointIdx) as Point;

                // Walks from the highest stop down to stop 1. On each step it deletes stop k, then
                // inserts the colour and position stored at k-1. For iPartition = 2: k = 2 deletes
                // stop 2 and inserts iColor[1] at fPosition[1]. Then k = 1 deletes stop 1 and
                // inserts iColor[0] at fPosition[0]. When iPartition is 0 or less, the loop does
                // nothing.
                for (int k = iPartition; k > 0; k--)
                {
                    point.Format.Fill.GradientStops.Delete(k);
                    // The two trailing arguments are a transparency of 0 and an index of -1.
                    point.Format.Fill.GradientStops.Insert(iColor[k - 1], fPosition[k - 1], 0, -1);
                }
            }
            finally
            {
                MRComObject(ref xlWorksheet);
                MRComObject(ref chartObj);
                MRComObject(ref chart);
                MRComObject(ref series);
                MRComObject(ref point);
            }
        }

        /// <summary>
        /// Adds a list-type data validation whose source is value, for example a comma-separated
        /// list or a range reference, to an rCount by cCount block. The block's top-left cell is at
        /// 1-based row r and column c.
        /// </summary>
        public void AddValidation(string value, int r, int c, int rCount, int cCount, string sheetName = "")
        {
            Worksheet workSheet = null;
            Range xlRngo = null;

            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    workSheet = xlSheets[1] as Worksheet;
                    sheetName = workSheet.Name;
                }
                else
                {
                    workSheet = xlSheets[sheetName] as Worksheet;
                }

                // Cells covers the whole sheet, and indexing it with [r, c] picks one cell. For r
                // = 2, c = 3, rCount = 4 and cCount = 1, the block becomes C2:C5.
                xlRngo = workSheet.Cells;                

                // xlRange and xlRange2 are class fields rather than locals, so this method
                // overwrites whatever they held. It releases both in its finally block.
                xlRange = xlRngo[r, c] as Microsoft.Office.Interop.Excel.Range;
                xlRange2 = xlRange.Resize[rCount, cCount];

                // Validation.Add is called without a prior Delete, so its behaviour on cells that
                // already carry validation is left to Excel.
                xlRange2.Validation.Add(XlDVType.xlValidateList, Type.Missing, Type.Missing, value, Type.Missing);
            }
            finally
            {
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref xlRngo);
                MRComObject(ref workSheet);
            }
        }

        /// <summary>
        /// Protects the sheet, with a password only when one is given. It then sets how cells may
        /// be selected while protected. xlEnableSelection is cast directly to XlEnableSelection, so
        /// its default of 1 maps to xlUnlockedCells.
        /// </summary>
        public void ProtectSheet(string sheetName = "", string password = "", int xlEnableSelection = 1)
        {
            Worksheet workSheet = null;
            try
            {
                if (sheetName != "")
                {
                    workSheet = xlSheets[sheetName] as Worksheet;
                }
                else
                {
                    workSheet = xlSheets[1] as Worksheet;
                }

                // password must not be null, because its Length is read directly.
                if (password.Length > 0)
                {
                    // Only the first Protect argument, the password, is supplied; every other
                    // option is left as Type.Missing so Excel uses its own defaults.
                    workSheet.Protect(password, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
                else
                {
                    workSheet.Protect(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }

                // EnableSelection is set after Protect, since it only restricts selection on a
                // protected sheet.
                workSheet.EnableSelection = (XlEnableSelection)xlEnableSelection;
            }
            finally
            {
                MRComObject(ref workSheet);
            }
        }

        /// <summary>
        /// Unprotect is called with the password only when one is given. Excel decides what happens
        /// when the password is wrong or the sheet is not protected.
        /// </summary>
        public void UnprotectSheet(string sheetName = "", string password = "")
        {
            Worksheet workSheet = null;
            try
            {
                if (sheetName != "")
                {
                    workSheet = xlSheets[sheetName] as Worksheet;
                }
                else
                {
                    workSheet = xlSheets[1] as Worksheet;
                }

                if (password.Length > 0)
                {
                    workSheet.Unprotect(password);
                }
                else
                {
                    workSheet.Unprotect();
                }
            }
            finally
            {
                MRComObject(ref workSheet);
            }
        }

        /// <summary>
        /// Hides the sheet as xlSheetVeryHidden. Unlike a normally hidden sheet, that state is not
        /// offered in Excel's Unhide dialog and can only be reversed by setting Visible from code.
        /// </summary>
        public void HiddenSheet(string sheetName = "")
        {
            Worksheet workSheet = null;
            try
            {
                if (sheetName != "")
                {
                    workSheet = xlSheets[sheetName] as Worksheet;
                }
                else
                {
                    workSheet = xlSheets[1] as Worksheet;
                }
                workSheet.Visible = XlSheetVisibility.xlSheetVeryHidden;
            }
            finally
            {
                MRComObject(ref workSheet);
            }
        }

        /// <summary>
        /// Fills an rCount by cCount block starting at row r, column c, with a single interior
        /// colour. It uses the same cell-to-block sizing as AddValidation, including its use of the
        /// xlRange and xlRange2 fields.
        /// </summary>
        public void AddColorInteriorCell(int color, int r, int c, int rCount, int cCount, string sheetName = "")
        {
            Worksheet workSheet = null;
            Range xlRngo = null;
            Interior xlInterior = null;
            try
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    workSheet = xlSheets[1] as Worksheet;
                    sheetName = workSheet.Name;
                }
                else
                {
                    workSheet = xlSheets[sheetName] as Worksheet;
                }

                xlRngo = workSheet.Cells;

                xlRange = xlRngo[r, c] as Microsoft.Office.Interop.Excel.Range;
                xlRange2 = xlRange.Resize[rCount, cCount];
                xlInterior = xlRange2.Interior;
                // Interior.Color takes Excel's RGB integer, in which red is the low byte and blue
                // the high byte.
                xlInterior.Color = color;

                
            }
            finally
            {
                MRComObject(ref xlRange2);
                MRComObject(ref xlRange);
                MRComObject(ref xlRngo);
                MRComObject(ref workSheet);
                // xlInterior was obtained from xlRange2 but is released after it. It is still
                // assigned, so it is handed to MRComObject like the other references.
                MRComObject(ref xlInterior);
            }
        }
    }
}
