/*
 * Creates scoring result PDFs through static calls forwarding to ScoringResultPdfCreatorBL.
 * OutputScoringResultPDF writes files for a whole display table and returns their paths, one or
 * many depending on the options. OutputScoringResultPDF_oneFile does the same for a single row and
 * returns one path with its bookmark name. MargePDF combines source PDFs into one file with an
 * optional bookmark dictionary. That dictionary comes from the first OutputScoringResultPDF
 * overload or from MakeShioriData. GetNonstopExceptionList exposes exceptions the business layer
 * collected instead of throwing.
 */
using System.Collections.Generic;
using System.Data;
using Definition;
using DigiRakuBL;
using System.Windows;

namespace DigitalScoring
{
    /// <summary>
    /// Has no fields; every member is static.
    /// </summary>
    public class ScoringResultPdfCreatorIF
    {
        /// <summary>
        /// 採点結果PDF出力処理（指定によりピックアップして複数ファイル出力）
        /// </summary>
        /// <param name="sheetInfoEntity">尺度、歪少補正回転情報</param>
        /// <param name="connStringScannedData">ScannedData_0xの接続文字列</param>
        /// <param name="connStringQuestionSetting">QuestionSetting_0xの接続文字列</param>
        /// <param name="parentDataUnitID">データユニットのID</param>
        /// <param name="sheetType">シートの種類</param>
        /// <param name="currentSaveDirectoryPath">処理中データ（ScannedData_0x）保存ルートディレクトリパス</param>
        /// <param name="displayDT">全データの表示用データ</param>
        /// <param name="outPutDirectoryPath">PDF出力ディレクトリパス</param>
        /// <returns>いくつかの出力ファイルのパスが出力リストに格納される（指定により、リストに1つの場合も複数の場合もある）</returns>
        public static IEnumerable<string> OutputScoringResultPDF(SheetInfoEntity sheetInfoEntity, string connStringScannedData, string connStringQuestionSetting, long parentDataUnitID, string sheetType, string currentSaveDirectoryPath, DataTable displayDT, string  outPutDirectoryPath, Window owner, out Dictionary<string, string> shioriDict, bool isCheckedOutputCategoryScore, bool isCheckedOutputScoringResultBinarization, bool isCheckedOutputTotalScoringFrame, bool isCheckedOutputCategoryScoringFrame, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool isFrameLess, bool isPrideren)
        {
            // This overload takes owner before shioriDict but passes it after the four bool flags,
            // matching the business method's order. shioriDict is then ready to give to MargePDF.
            return ScoringResultPdfCreatorBL.OutputScoringResultPDF(sheetInfoEntity, connStringScannedData, connStringQuestionSetting, parentDataUnitID, sheetType, currentSaveDirectoryPath, displayDT, outPutDirectoryPath, out shioriDict, isCheckedOutputCategoryScore, isCheckedOutputScoringResultBinarization, isCheckedOutputTotalScoringFrame, isCheckedOutputCategoryScoringFrame, owner, downloadDataEntity_GGLCLSRM, isFrameLess, isPrideren);
        }

        /// <summary>
        /// The overload without shioriDict; owner comes after the four flags here, so the two
        /// overloads differ in argument order as well as output.
        /// </summary>
        public static IEnumerable<string> OutputScoringResultPDF(SheetInfoEntity sheetInfoEntity, string connStringScannedData, string connStringQuestionSetting, long parentDataUnitID, string sheetType, string currentSaveDirectoryPath, DataTable displayDT, string outPutDirectoryPath, bool isCheckedOutputCategoryScore, bool isCheckedOutputScoringResultBinarization, bool isCheckedOutputTotalScoringFrame, bool isCheckedOutputCategoryScoringFrame, Window owner, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool isFrameLess, bool isPrideren)
        {
            // Receives the bookmark data the business call must assign; it is discarded when this
            // method returns.
            Dictionary<string, string> dicDummy;

            return ScoringResultPdfCreatorBL.OutputScoringResultPDF(sheetInfoEntity, connStringScannedData, connStringQuestionSetting, parentDataUnitID, sheetType, currentSaveDirectoryPath, displayDT, outPutDirectoryPath, out dicDummy, isCheckedOutputCategoryScore, isCheckedOutputScoringResultBinarization, isCheckedOutputTotalScoringFrame, isCheckedOutputCategoryScoringFrame, owner, downloadDataEntity_GGLCLSRM, isFrameLess, isPrideren);
        }

        /// <summary>
        /// 重要な処理対象外のExceptionをスローせず、格納しているリストを返す(HPと連携したい時に使用して頂く)
        /// </summary>
        /// <returns></returns>
        public static List<System.Exception> GetNonstopExceptionList()
        {
            // Returns NonStopExceptionList from the business class, a static member, so its
            // contents are not tied to any one call.
            return ScoringResultPdfCreatorBL.NonStopExceptionList;
        }

        /// <summary>
        /// 1データ分の採点結果PDF出力処理（指定の有る無しは反映する）
        /// </summary>
        /// <param name="sheetInfoEntity">尺度、歪少補正回転情報</param>
        /// <param name="connStringScannedData">ScannedData_0xの接続文字列</param>
        /// <param name="connStringQuestionSetting">QuestionSetting_0xの接続文字列</param>
        /// <param name="parentDataUnitID">データユニットのID</param>
        /// <param name="sheetType">シートの種類</param>
        /// <param name="currentSaveDirectoryPath">処理中データ（ScannedData_0x）保存ルートディレクトリパス</param>
        /// <param name="displayDr">表示用データの行</param>
        /// <param name="outPutDirectoryPath">PDF出力ディレクトリパス</param>
        /// <param name="scannedDataEntity">読み込みを考えてのインスタンスそのものを引数として渡す</param>
        /// <param name="sheetSaveDirectoryPathCreator">シート保存場所とそのパスを指定する</param>
        /// <param name="shioriName">しおりの名称を渡す</param>
        /// <returns></returns>
        public static string OutputScoringResultPDF_oneFile(SheetInfoEntity sheetInfoEntity, string connStringScannedData, string connStringQuestionSetting, long parentDataUnitID, string sheetType, string currentSaveDirectoryPath, DataRow displayDr, string outPutDirectoryPath, ScannedDataEntityUseDataUnit scannedDataEntity, SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator, out string shioriName, bool isCheckedOutputCategoryScore, bool isCheckedOutputScoringResultBinarization, bool isCheckedOutputTotalScoringFrame, bool isCheckedOutputCategoryScoringFrame, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool isFrameLess, bool isPrideren)
        {
            // Takes no owner window, and the caller supplies the ScannedDataEntityUseDataUnit and
            // SheetSaveDirectoryPathCreator to use. shioriName gives the bookmark name for the
            // returned file.
            return ScoringResultPdfCreatorBL.OutputScoringResultPDF_oneFile(sheetInfoEntity, connStringScannedData, connStringQuestionSetting, parentDataUnitID, sheetType, currentSaveDirectoryPath, displayDr, outPutDirectoryPath, scannedDataEntity, sheetSaveDirectoryPathCreator, out shioriName, isCheckedOutputCategoryScore, isCheckedOutputScoringResultBinarization, isCheckedOutputTotalScoringFrame, isCheckedOutputCategoryScoringFrame, downloadDataEntity_GGLCLSRM, isFrameLess, isPrideren);
        }

        /// <summary>
        /// 一時ファイルをマージてもとめる
        /// </summary>
        /// <param name="destFilePath">保存先の指定。アペンドモードではない</param>
        /// <param name="soucesFilePaths">マージするPDFファイルのパスが入っているコンテナ</param>
        /// <param name="shioriDict">しおり情報</param>
        public static void MargePDF(string destFilePath, IEnumerable<string> soucesFilePaths, IDictionary<string, string> shioriDict = null)
        {
            // destFilePath is written fresh, not appended to. shioriDict defaults to null, so a
            // merge without bookmarks can omit it.
            ScoringResultPdfCreatorBL.MargePDF(destFilePath, soucesFilePaths, shioriDict);
        }

        /// <summary>
        /// しおりを生成する
        /// </summary>
        /// <param name="connStringScannedData">ScannedData_0xの接続文字列</param>
        /// <param name="connStringQuestionSetting">QuestionSetting_0xの接続文字列</param>
        /// <param name="parentDataUnitID">データユニットのID</param>
        /// <param name="currentSaveDirectoryPath">処理中データ保存先ディレクトリパス</param>
        /// <param name="displayDT">個人票面のDataTable</param>
        /// <returns></returns>
        public static Dictionary<string, string> MakeShioriData(string connStringScannedData, string connStringQuestionSetting, long parentDataUnitID, string currentSaveDirectoryPath, DataTable displayDT, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            // Builds the same kind of bookmark dictionary OutputScoringResultPDF returns through
            // out, for callers that produced files row by row.
            return ScoringResultPdfCreatorBL.MakeShioriData(connStringScannedData, connStringQuestionSetting, parentDataUnitID, currentSaveDirectoryPath, displayDT, downloadDataEntity_GGLCLSRM);
        }
    }
}
