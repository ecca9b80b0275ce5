/*
 * Prepares grid data for option-sheet settings. GetDataTable builds a table with a groupName
 * column plus one text column per sheet type and adds one row per column display name from the
 * ScannedDataEntity, leaving the sheet-type cells empty. GetMarkCategoryDisplayName maps each
 * correct type reported by the entity to that type's mark-category display names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Definition;


namespace CommonSettingBL
{
    public class OptionSheetSettingBL
    {
        /// <summary>
        /// DataGridView用のDataTableを作成する
        /// </summary>
        /// <param name="sheetTypes"></param>
        /// <param name="scannedDataEntity"></param>
        /// <returns></returns>
        public static DataTable GetDataTable(string[] sheetTypes, ScannedDataEntity scannedDataEntity)
        {
            var dataTable = CreateDataTable(sheetTypes);

            // 群のDisplayNameからシートを作って、空の群を作成する
            var groupNames = scannedDataEntity.GetColumnDisplayNames();
            // Rows follow the order of the names returned by GetColumnDisplayNames, and duplicate
            // names produce duplicate rows.
            AddGroupName(ref dataTable, groupNames);
            return dataTable;
        }

        /// <summary>
        /// DataGridView用のDataTableを作成する
        /// </summary>
        /// <returns></returns>
        private static DataTable CreateDataTable(string[] sheetTypes)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("groupName", typeof(String));
            foreach (var sheetType in sheetTypes)
            {
                // A repeated sheet type, or one named groupName, makes Columns.Add throw
                // DuplicateNameException.
                dataTable.Columns.Add(sheetType, typeof(String));
            }
            return dataTable;
        }
        /// <summary>
        /// データテーブルに記録群名を追加する
        /// </summary>
        private static void AddGroupName(ref DataTable dataTable, string[] groupNames) { 
            foreach (var groupName in groupNames)
            {
                var row = dataTable.NewRow();
                row.SetField("groupName", groupName);
                // Only groupName is filled; every sheet-type cell starts as DBNull.
                dataTable.Rows.Add(row);
            }
        }
        public static Dictionary<Enums.CorrectType, string[]> GetMarkCategoryDisplayName(ScannedDataEntity scannedDataEntity)
        {
            Enums.CorrectType[] correctTypes = scannedDataEntity.GetCorrectTypes();
            Dictionary<Enums.CorrectType, string[]> result = new Dictionary<Enums.CorrectType, string[]>();

            foreach (Enums.CorrectType correctType in correctTypes)
            {
                var markCategoryDisplayNames = scannedDataEntity.GetMarkCategoryDisplayNames(correctType);
                // Dictionary.Add throws ArgumentException if GetCorrectTypes reports the same
                // correct type twice.
                result.Add(correctType, markCategoryDisplayNames);
            }

            return result;
        }
    }
}
