/*
 * Static pass-throughs let callers reach ReportCreatorBL.OutputFilesGetter for report file lists
 * and the output-window settings table. optionCecker decides, from sheet option rows, whether a
 * test's built-in report is shown. It finds the test's sheet through the test's sheetType option
 * and hides the report only when that sheet has an isOutPutFile option set to FALSE.
 */
using System;
using System.Data;


namespace ReportCreatorIF
{
    /// <summary>
    /// 帳票・CSVの出力に必要なDataTableを取得する機能を提供するクラスです。
    /// </summary>
    public class OutputFilesGetterIF
    {

        /// <summary>
        /// 標準帳票の一覧トリー表示に必要なファイル名リスト（汎用）を、取得します。
        /// （反映されるフォルダの帳票+指定された追加ディレクトリからの帳票が対象です）
        /// </summary>
        /// <param name="dataunitTypeName">出力対象名（試験・クラス・科目など）</param>
        /// <param name="customReportDirectoryPath">追加出力先ディレクトリ（最後はセパレータ"\"で終わること）</param>
        /// <returns>帳票名(フルパスではない) + ";" + サブシート名（試験帳票以外の帳票の場合、空白）</returns>
        public static string[] GetFiles(string dataunitTypeName, string customReportDirectoryPath = null)
        {
            // Returns OutputFilesGetter's array unchanged; the null default lets callers leave out
            // the extra directory.
            return ReportCreatorBL.OutputFilesGetter.GetFiles(dataunitTypeName, customReportDirectoryPath);
        }

        /// <summary>
        /// 標準帳票の一覧トリー表示に必要なファイル名リストを、取得します。
        /// （反映されるフォルダの帳票のみが対象です）
        /// </summary>
        /// <param name="dataunitTypeName">出力対象名（試験・クラス・科目など）</param>
        /// <returns>帳票名(フルパスではない) + ";" + サブシート名（試験帳票以外の帳票の場合、空白）</returns>
        public static string[] GetFiles_Standard(string dataunitTypeName)
        {
            return ReportCreatorBL.OutputFilesGetter.GetFiles_Standard(dataunitTypeName);
        }

        /// <summary>
        /// 標準帳票の一覧トリー表示に必要なファイル名リストを、取得します。
        /// （出力先ディレクトリ内の帳票が対象です）
        /// </summary>
        /// <param name="dataunitTypeName">出力対象名（試験・クラス・科目など）</param>
        /// <param name="customReportDirectoryPath">出力定義ファイルパス（最後はセパレータ"\"で終わること）</param>
        /// <returns>帳票名(フルパスではない) + ";" + サブシート名（試験帳票以外の帳票の場合、空白）</returns>
        public static string[] GetFiles_Customs(string dataunitTypeName, string customReportDirectoryPath = null)
        {
            return ReportCreatorBL.OutputFilesGetter.GetFiles_Customs(dataunitTypeName, customReportDirectoryPath);
        }

        /// <summary>
        /// 帳票出力ウィンドウ表示の出力内容設定DataTableを取得します。
        /// </summary>
        /// <returns>出力内容設定DataTable</returns>
        public static DataTable GetOutputWindowDisplaySettingDt()
        {
            return ReportCreatorBL.OutputFilesGetter.GetOutputWindowDisplaySettingDs();
        }

        /// <summary>
        /// 作りこみ帳票を表示するために必要な情報です。
        /// </summary>
        /// <param name="sheetInfoEntity">リストファイル対応マスタ</param>
        /// <param name="dataUnitEntity">出力対象</param>
        /// <param name="testId">試験ID</param>
        /// <returns>作りこみ帳票を表示するならTrue</returns>
        /// <remarks>
        /// 選択した試験IDと情報を取得して、作りこみ帳票を表示。<br/>
        /// オプション設定【isOutPutFile】から、オプション値が"FALSE"となっている、<br/>
        /// シートタイプが選択された場合、作りこみ帳票を表示しない<br/>
        /// </remarks>
        public static Boolean optionCecker(Definition.SheetInfoEntity sheetInfoEntity, Definition.DataunitEntity dataUnitEntity, long testId)
        {
            // When the test's sheetType matches no sheet row, the report is shown by default.
            DataRow dataRow = sheetInfoEntity.GetSheet(dataUnitEntity.GetOptionValue(testId, "sheetType"));
            if (dataRow == null)
            {
                return true;
            }

            // The rows returned are the Sheet-attribute options of the found sheet, looked up by
            // its ID column converted to int.
            DataRow[] dataOptionValue = sheetInfoEntity.GetOptionValueRows(Definition.Enums.Attribute.Sheet, System.Convert.ToInt32(dataRow["ID"]));
            //出力帳票でない場合
            for (int cnt = 0; cnt < dataOptionValue.Length; cnt++)
            {
                if ("isOutPutFile" == dataOptionValue[cnt].Field<string>("optionName"))
                {
                    // The comparison is exact and case-sensitive, so a value of "false" does not
                    // hide the report. One matching row anywhere in the array is enough to hide
                    // it.
                    if ("FALSE" == dataOptionValue[cnt].Field<string>("optionValue"))
                    {
                        return false;
                    }
                }
            }

            // With no FALSE isOutPutFile row, including the case of no option rows at all, the
            // report is shown.
            return true;
        }
    }
}
