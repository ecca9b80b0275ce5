/*
 * Keeps a log of sheet types that have been used, loaded and saved as a table through
 * UsedSheetLogDAO, with one row per type use. Separately, it keeps the sheet types of the current
 * session as one tab-separated user config value, which GetUsedSheetTypesLastTime splits back into
 * names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonXDAO;
using Core;
using Definition;

namespace CommonSettingBL
{
    public class UsedSheetLogBL
    {
        public static IEnumerable<string> GetUsedSheetTypes()
        {
            var UsedSheetLogTable = UsedSheetLogDAO.GetUsedSheetLogTable();

            // DateTime is stored as text and parsed by Convert.ToDateTime while sorting. The query
            // is lazy, so a value that cannot be parsed throws only when the caller enumerates the
            // result.
            return UsedSheetLogTable.AsEnumerable()
                .OrderByDescending(r => Convert.ToDateTime(r.Field<string>("DateTime"))) //検索データを更新日時の降順に並び替え
                .Select(r => r.Field<string>("SheetType")) //機能名を取り出す
                .Distinct(); //重複を削除
        }

        public static void AddAndSaveUsedSheetTypes(IEnumerable<string> usedSheetTypes)
        {
            var UsedSheetTable = UsedSheetLogDAO.GetUsedSheetLogTable();

            foreach (string sheetTypeName in usedSheetTypes)
            {
                // The next ID is recomputed on each pass over the table, which grows as rows are
                // added. For example, existing IDs 3 and 7 give 8 and then 9; an empty table
                // starts at 1.
                long maxId = UsedSheetTable.AsEnumerable()
                             .Select(r => Convert.ToInt64(r.Field<object>("ID")))
                             .DefaultIfEmpty(0)
                             .Max() + 1;

                DataRow addedRow = UsedSheetTable.NewRow();
                addedRow.SetField<Int64>("ID", maxId);
                addedRow.SetField<string>("SheetType", sheetTypeName);
                addedRow.SetField<string>("DateTime", DateTime.Now.ToString());
                UsedSheetTable.Rows.Add(addedRow);
            }

            UsedSheetLogDAO.SaveUsedSheetLogTable(UsedSheetTable);
        }

        public static void DeleteUsedSheetLogTable()
        {
            UsedSheetLogDAO.DeleteUsedSheetLogTable();
        }

        /// <summary>
        /// 今回（前回終了時）利用したシートの型番を保存
        /// </summary>
        /// <param name="usedSheetTypes"></param>
        public static void SaveUsedSheetTypesThisTime(IEnumerable<string> usedSheetTypes)
        {
            // Joins the names with tabs and no trailing tab. For example, "A" and "B" become
            // "A\tB".
            string value = "";
            foreach (var item in usedSheetTypes)
            {
                if(value.Length>0)
                {
                    value += "\t";
                }
                value += item;
            }

            ConfigControler.SetUserConfigValue("UsedSheetTypesThisTime", value);
        }

        /// <summary>
        /// 今回（前回終了時）利用したシートの型番を取得
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<string> GetUsedSheetTypesLastTime()
        {
            string source = ConfigControler.GetUserConfigValue("UsedSheetTypesThisTime", "");
            // The config value is split on tabs only, so a name that itself contains a tab would
            // come back as two names.
            return source.Split('\t');

        }
    }
}
