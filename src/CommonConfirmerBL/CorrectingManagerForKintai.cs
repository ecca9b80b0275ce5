/*
 * Builds correction data for attendance sheets, and saves and restores which days were deleted
 * from which sheets. The constructor fills the manager's tables in a fixed order. It creates the
 * display table, filters it with the attendance check, and only then counts and maps mark errors,
 * so errors cover just the rows that remain. Deleted days are stored as option values in the
 * scanned data: a top-level sheet-order-number option, plus day options whose targetID points at
 * it. GetDeletedDays joins these back into pairs, and SetDeletedDays writes them without
 * duplicates.
 */
using Core;
using Definition;
using static Definition.Enums;
using QuestionSettingBL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;

namespace CommonConfirmerBL
{
    public class CorrectingManagerForKintai : CorrectingManager
    {
        public CorrectingManagerForKintai(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IEnumerable<string> sheetTypes, attendanceSetting target, XControler xControlerAttedanceSetting)
        {
            this.currentSaveDirectoryPath = currentSaveDirectoryPath;
            this.scannedDataEntity = scannedDataEntity;
            this.sheetInfoEntity = sheetInfoEntity;

            displayScannedDataTable = DisplayScannedDataTableCreator.CreateDisplayScannedDataTable(this.scannedDataEntity, this.currentSaveDirectoryPath, out columnDisplayNames, out keyColumnDisplayNames);
            displayScannedDataTable = checkAttendanceAndRemoveRow(this.scannedDataEntity, displayScannedDataTable, target, xControlerAttedanceSetting);

            markErrorSettingEntity = CreateMarkErrorSettingEntity(this.currentSaveDirectoryPath, this.scannedDataEntity, sheetTypes);
            // errorCountTable must exist before CreateErrorTable runs, because that method
            // receives it by ref while building the error map.
            errorCountTable = CreateErrorCountTable(sheetTypes, markErrorDifinitionEntity);
            markErrorTypeDict = CreateErrorTable(displayScannedDataTable, ref errorCountTable);

            groupSettingTable = GetGroupSetting();
        }

        public static Tuple<int, int>[] GetDeletedDays(ScannedDataEntity scannedDataEntity)
        {
            DataRow[] sheetOrderNums = scannedDataEntity.GetOptionValues("kintaiDeletedSheetOrderNumber");
            DataRow[] days = scannedDataEntity.GetOptionValues("kintaiDeletedDay");

            // Pairs each day option with the sheet-number option whose optionValueID equals the
            // day's targetID. Example: sheet option "3" with ID 7 and day option "15" with
            // targetID 7 give (3, 15).
            var deletedRows = from sheetOrderNum in sheetOrderNums.AsEnumerable()
                              join day in days.AsEnumerable()
                              on Convert.ToInt32(sheetOrderNum.Field<object>("optionValueID"))
                              equals Convert.ToInt32(day.Field<object>("targetID"))
                              where Convert.ToInt32(day.Field<object>("attribute")) == (int)Definition.Enums.Attribute.OptionValue
                              select new { sheetOrderNum = Int32.Parse(sheetOrderNum.Field<string>("optionValue")), day = Int32.Parse(day.Field<string>("optionValue")) };

            var result = new List<Tuple<int, int>>();
            foreach (var row in deletedRows)
            {
                result.Add(new Tuple<int, int>(row.sheetOrderNum, row.day));
            }
            return result.ToArray();
        }

        public static void SetDeletedDays(Tuple<int, int>[] deletedRows, ref ScannedDataEntity scannedDataEntity)
        {
            foreach (var row in deletedRows)
            {

                // The sheet number is stored once as a top-level option (attribute none, target
                // 0). An existing row is reused, and a new one is added only when none is found.
                DataRow[] sheetOrderNumRow = scannedDataEntity.GetOptionValue(Definition.Enums.Attribute.none, 0, "kintaiDeletedSheetOrderNumber", row.Item1.ToString());
                DataRow SheetOrderNumDatarow;
                if (sheetOrderNumRow.Length == 0)
                {
                    SheetOrderNumDatarow = scannedDataEntity.AddOptionValue(Definition.Enums.Attribute.none, 0, "kintaiDeletedSheetOrderNumber", row.Item1.ToString());
                }
                else
                {
                    SheetOrderNumDatarow = sheetOrderNumRow.First();
                }
                // This ID becomes the targetID of the day options, which is the link
                // GetDeletedDays joins on.
                var sheetOrderNumID = Convert.ToInt32(SheetOrderNumDatarow.Field<object>("optionValueID"));

                DataRow[] dayRow = scannedDataEntity.GetOptionValue(Definition.Enums.Attribute.OptionValue, sheetOrderNumID, "kintaiDeletedDay", row.Item2.ToString());

                // A day is added only when missing, so writing the same pair twice leaves a single
                // row.
                if (dayRow.Length == 0)
                {
                    scannedDataEntity.AddOptionValue(Definition.Enums.Attribute.OptionValue, sheetOrderNumID, "kintaiDeletedDay", row.Item2.ToString());
                }
            }
        }

        /// <summary>
        /// Calls UpdateMarkError for every stored mark error whose sheet number and column match
        /// none of the given grid cells. Example: with errors at (1,"Q1") and (2,"Q1") and one cell
        /// at row 1, column Q1, only (2,"Q1") is updated.
        /// </summary>
        public void RemoveNotDisplayedCellMarkError(IList<DataGridViewCell> targetDgvCells)
        {
            List<KeyValuePair<Tuple<int, string>, MarkErrorSetting>> allError = new List<KeyValuePair<Tuple<int, string>, MarkErrorSetting>>();
            foreach (var kvp in markErrorTypeDict)
            {
                allError.Add(kvp);
            }
            foreach (var cell in targetDgvCells)
            {
                // The cell's sheet number is read from its row's "dgvcSheetOrderNumber" cell, and
                // its column name serves as the error key.
                int sheetOrderNumber = Convert.ToInt32(cell.OwningRow.Cells["dgvcSheetOrderNumber"].Value);
                string columnName = cell.OwningColumn.Name;
                var errors = allError.Where(row => row.Key.Item1 == sheetOrderNumber && row.Key.Item2 == columnName);
                // errors is a lazy query over allError, so every removal shrinks it. Counting down
                // keeps each lower index pointing at a match that has not yet been removed.
                for (int i = errors.Count() - 1; i >= 0; i--)
                {
                    allError.Remove(errors.ElementAt(i));
                }
            }
            if (allError.Count > 0)
            {
                foreach (var error in allError)
                {
                    UpdateMarkError(error.Value, error.Key.Item1, error.Key.Item2);
                }
            }
        }
    }
}
