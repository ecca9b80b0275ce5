/*
 * Keeps a newest-first list of sheet type codes in a user setting and builds a table of the usable
 * sheets that match it. The constructor reads the SHEET_APP app setting and loads the usable
 * sheets. It then copies sheet rows in history order, filtered by the caller's numbering type.
 * InsertSheetType and DeleteSheetTypeHistory both write the setting, but only
 * DeleteSheetTypeHistory also changes SheetTypeHistoryDt, so an inserted type appears only in an
 * instance built afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonSettingIF;
using Core;
using Definition;

namespace MarkKun3
{
    /// <summary>
    /// 使ったシート型番の履歴（新しい順）。ユーザー設定 SheetTypeHistory に型番を "," 区切りで持つ。
    /// SheetTypeHistoryDt は、使えるシートの一覧（SelectScannedDataIF.GetCustomSheetsAndUseSheets）のうち履歴にあるものを履歴の順に並べた表で、
    /// シートの選択欄（type 列）にそのまま使える。
    /// </summary>
    public class SheetTypeHistory
    {
        public const string HistoryConfigKey = "SheetTypeHistory";

        /// <summary>
        /// Takes the sheet list's columns; when there are no sheets it is an empty table with only
        /// a type column.
        /// </summary>
        public DataTable SheetTypeHistoryDt { get; private set; }

        public SheetTypeHistory(string sheetInfoConnectionString, string customSheetDirectoryPath, BaseDAO.DBType dbType)
            : this(sheetInfoConnectionString, customSheetDirectoryPath, dbType, null, null)
        {
        }

        /// <summary>
        /// 親の番号の種類に合うシートだけを履歴に出す（番号：markGroupType が 0 か 1、学年組番号：4 のビットあり、
        /// カスタマイズ：customizeSheetList にあるシート）
        /// </summary>
        public SheetTypeHistory(string sheetInfoConnectionString, string customSheetDirectoryPath, BaseDAO.DBType dbType,
            MainModel.numberType? numberType, List<string> customizeSheetList)
        {
            // The default is an empty string, so int.Parse throws if SHEET_APP is missing or not
            // numeric.
            Enums.SHEET_APP sheetApp = (Enums.SHEET_APP)int.Parse(ConfigControler.GetAppConfigValue("SHEET_APP", "").ToString());
            DataRow[] sheets = SelectScannedDataIF.GetCustomSheetsAndUseSheets(sheetInfoConnectionString, customSheetDirectoryPath, dbType, sheetApp);

            List<string> history = GetHistory();
            // Clone copies only the schema, so rows enter only through the history loop below.
            SheetTypeHistoryDt = sheets.Length > 0 ? sheets[0].Table.Clone() : new DataTable();
            if (!SheetTypeHistoryDt.Columns.Contains("type"))
            {
                SheetTypeHistoryDt.Columns.Add("type", typeof(string));
            }
            foreach (string type in history)
            {
                // A type in the history that is no longer among the usable sheets is dropped here.
                // If a type occurs twice in the sheet list, the first row wins.
                DataRow sheet = sheets.FirstOrDefault(r => r["type"].ToString() == type);
                if (sheet != null && fitsNumberType(sheet, numberType, customizeSheetList))
                {
                    SheetTypeHistoryDt.ImportRow(sheet);
                }
            }
        }

        private static bool fitsNumberType(DataRow sheet, MainModel.numberType? numberType, List<string> customizeSheetList)
        {
            // A null numberType, as passed by the three-argument constructor, disables filtering.
            if (numberType == null)
            {
                return true;
            }
            string type = sheet["type"].ToString();
            // A missing markGroupType column or a DBNull value becomes -1, which fails both bit
            // tests below.
            long markGroupType = (sheet.Table.Columns.Contains("markGroupType") && !sheet.IsNull("markGroupType")) ? Convert.ToInt64(sheet["markGroupType"]) : -1;
            switch (numberType.Value)
            {
                case MainModel.numberType.number:
                    // For example, markGroupType 5 (binary 101) passes both the number and
                    // gradeClassNumber tests, while 4 passes only gradeClassNumber.
                    return markGroupType >= 0 && (markGroupType & 1L) == 1L;
                case MainModel.numberType.gradeClassNumber:
                    return markGroupType >= 0 && (markGroupType & 4L) == 4L;
                case MainModel.numberType.customize:
                    return customizeSheetList != null && customizeSheetList.Contains(type);
                default:
                    return true;
            }
        }

        /// <summary>
        /// 履歴（新しい順）
        /// </summary>
        public static List<string> GetHistory()
        {
            // RemoveEmptyEntries turns an empty setting into an empty list; entries are not
            // trimmed.
            return ConfigControler.GetUserConfigValue(HistoryConfigKey, "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// 使ったシート型番を履歴の先頭に入れる（すでにあれば先頭へ移す）
        /// </summary>
        public void InsertSheetType(string sheetType)
        {
            if (string.IsNullOrEmpty(sheetType))
            {
                return;
            }
            List<string> history = GetHistory();
            // Removing before inserting moves an existing type to the front instead of duplicating
            // it; for example, "A,B,C" with B becomes "B,A,C".
            history.Remove(sheetType);
            history.Insert(0, sheetType);
            ConfigControler.SetUserConfigValue(HistoryConfigKey, string.Join(",", history));
        }

        /// <summary>
        /// 履歴を消す
        /// </summary>
        public void DeleteSheetTypeHistory()
        {
            ConfigControler.SetUserConfigValue(HistoryConfigKey, "");
            // Clears both the saved setting and the rows already loaded, so the table matches at
            // once.
            SheetTypeHistoryDt.Rows.Clear();
        }
    }
}
