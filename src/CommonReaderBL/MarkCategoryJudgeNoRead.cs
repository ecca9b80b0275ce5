/*
 * Handles a mark category that is not read at all. GetJudgeValue has an empty body, so calling it
 * adds no unit, barcode or text value to the scanned data and ignores every argument.
 */
using Definition;
using System.Data;

namespace CommonReaderBL
{
    /// <summary>
    /// タイムスタンプの票が裏向きに挿入されているケースの票を読むことができないため、そのシートの全ての票を読み込める可能性を考慮する。
    /// 1us,2usは、本来、表向き挿入でしか使われないタイムネームのフォーマット
    /// この用途では、七曜はタイムスタンプに無いため、裏向き挿入されると、カテゴリを特定できず、読めなくなる
    /// 裏向き挿入前提でも読めるようにしておく暫定対応
    /// </summary>
    public class MarkCategoryJudgeNoRead : MarkCategoryJudge
    {
        public override void GetJudgeValue(DataRow imageFileRow, int markCategoryID, Definition.ScannedDataEntity scannedDataEntity, Definition.SheetInfoEntity sheetInfoEntity, Definition.ReadSettingEntity readSettingEntity, byte[] byteArray,
            uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, Core.LocationAdjuster locationAdjuster, bool isDebugMode)
        {
        }
    }
}
