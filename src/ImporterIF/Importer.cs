/*
 * Each public static method passes its arguments unchanged to the same-named method on
 * ImporterBL.Importer and returns that result, and no state is kept between calls. Three methods
 * build alert strings for a row range of a named table: the name list, question setting and
 * questionnaire cases. One builds a title alert from a title table and an error-check data set,
 * and one converts a data table into question-setting form.
 */
using System.Collections.Generic;
using System.Data;

using Definition;
namespace ImporterIF
{
    /// <summary>
    /// Importerクラス
    /// </summary>
    public class Importer
    {
        //========================================================================
        public static string GetAlertString_Namelist(Definition.ImportEntity importEntity, List<ImportEntity.ImportItem> importItemList, string tableName, int startRow, int endRow)
        {
            return ImporterBL.Importer.GetAlertString_Namelist(importEntity, importItemList, tableName, startRow, endRow);
        }

        /// <summary>
        /// readSheetCount (default 0) and isDisplayReadSheetNotGroup (default false) are forwarded
        /// explicitly, so callers that omit them get these defaults.
        /// </summary>
        public static string GetAlertString_QuestionSetting(Definition.ImportEntity importEntity, List<ImportEntity.ImportItem> importItemList, string tableName, int startRow, int endRow, Definition.SheetInfoEntity sheetInfoEntity, string sheetType, DataSet ds, int importAlertType, bool isFrameLess, int readSheetCount = 0, bool isDisplayReadSheetNotGroup = false)
        {
            return ImporterBL.Importer.GetAlertString_QuestionSetting(importEntity, importItemList, tableName, startRow, endRow, sheetInfoEntity, sheetType, ds, importAlertType, isFrameLess, readSheetCount, isDisplayReadSheetNotGroup);
        }

        public static string GetAlertString_Questionnaire(Definition.ImportEntity importEntity, List<ImportEntity.ImportItem> importItemList, string tableName, int startRow, int endRow, Definition.SheetInfoEntity sheetInfoEntity, string sheetType, DataSet ds, int importAlertType)
        {
            return ImporterBL.Importer.GetAlertString_Questionnaire(importEntity, importItemList, tableName, startRow, endRow, sheetInfoEntity, sheetType, ds, importAlertType);
        }

        public static string GetTitleAlert(List<ImportEntity.ImportItem> importItemList, DataTable titleDt, DataSet errorCheckDs)
        {
            return ImporterBL.Importer.GetTitleAlert(importItemList, titleDt, errorCheckDs);
        }


        /// <summary>
        /// マーク君になる前を、マーク君の形に変換する
        /// </summary>
        /// <param name="sheetInfoEntity">シート情報エンティティ</param>
        /// <param name="sheetType">シートの種類</param>
        /// <param name="dataDt">データが入っている表</param>
        /// <returns>変換後の表</returns>
        public static DataTable ConvertMarkKun2QuestionSettingTable(Definition.SheetInfoEntity sheetInfoEntity, string sheetType, DataTable dataDt)
        {
            // The business-layer call fills this by reference, but it is not returned, so callers
            // receive only the converted table.
            string errorMessage = "";
            // The fourth argument is always passed as null here.
            return ImporterBL.Importer.ConvertMarkKun2QuestionSettingTable(sheetInfoEntity, sheetType, dataDt, null, ref errorMessage);
        }


    }
}
