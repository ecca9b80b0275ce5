/*
 * For one mark category on one scanned image, fetches the category's mark units, has a judge
 * chosen by each unit's type score that unit, and adds the resulting unit values to the scanned
 * data. New unit value IDs continue from the current maximum in the scanned data. Values are
 * queued while judging and added only after every unit is scored. The debug and non-debug branches
 * run the same steps, and isDebugMode is passed through to each unit judge.
 */
using Definition;
using System.Collections.Concurrent;
using static CommonReaderBL.MarkCategoryJudgeDigitalMark;
using static Definition.Enums;
using static Definition.SheetInfoEntity;
using System.Data;

namespace CommonReaderBL
{
    /// <summary>
    /// マークエリアを判定する
    /// </summary>
    public class MarkCategoryJudgeMarkArea : MarkCategoryJudge
    {
        public override void GetJudgeValue(DataRow imageFileRow, int markCategoryID, Definition.ScannedDataEntity scannedDataEntity, Definition.SheetInfoEntity sheetInfoEntity, Definition.ReadSettingEntity readSettingEntity, byte[] byteArray,
            uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, Core.LocationAdjuster locationAdjuster, bool isDebugMode)
        {
            DataRow[] units = sheetInfoEntity.GetMarkUnitsInMarkCategory(markCategoryID);
            // The maximum is read once before anything is added, so IDs come out as max+1+i. For
            // example, a current maximum of 41 gives 42, 43 and 44 for three units.
            var markUnitIDMax = scannedDataEntity.GetMaxUnitValueID() + 1;
            var unitValueQueue = new ConcurrentQueue<UnitValue>();
            // The page number is taken once per image and handed to the unit-judge overload that
            // accepts a page number.
            var pageNumber = (int)imageFileRow.Field<long>("pageNumber");
            if (isDebugMode)
            {
                for (int i = 0; i < units.Length; i++)
                {
                    var unit = units[i];
                    var mut =(Enums.MarkUnitType)(int)unit.Field<long>("type");
                    // The factory returns the judge class for the unit's type; a check unit, for
                    // instance, is scored by MarkUnitJudge_check.
                    var jdg = MarkUnitJudge.NewMarkUnitJudge(mut);
                    var imageFileOrderNumber = (int)imageFileRow.Field<long>("imageFileOrderNumber");
                    var mai = (int)unit.Field<long>("ID");
                    var newUnitValueID = markUnitIDMax + i;
                    // Each unit carries its own markAreaId. The same byteArray goes to every unit,
                    // so any pixels an earlier judge changes are visible to later ones.
                    var unitValue = jdg.GetJudgeValue(newUnitValueID, imageFileOrderNumber, scannedDataEntity, sheetInfoEntity,
                    readSettingEntity, byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, isDebugMode, (long)unit["markAreaId"], markCategoryID, unit, pageNumber);
                    unitValueQueue.Enqueue(unitValue);
                }
            }
            else
            {
                for (int i = 0; i < units.Length; i++)
                {
                    var unit = units[i];
                    var mut =(Enums.MarkUnitType)(int)unit.Field<long>("type");
                    var jdg = MarkUnitJudge.NewMarkUnitJudge(mut);
                    var imageFileOrderNumber = (int)imageFileRow.Field<long>("imageFileOrderNumber");
                    var mi = (int)unit.Field<long>("ID");
                    var newUnitValueID = markUnitIDMax + i;
                    var unitValue = jdg.GetJudgeValue(newUnitValueID, imageFileOrderNumber, scannedDataEntity, sheetInfoEntity,
                    readSettingEntity, byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, isDebugMode, (long)unit["markAreaId"], markCategoryID, unit, pageNumber);
                    unitValueQueue.Enqueue(unitValue);
                }
            }
            // Draining in FIFO order adds the values in the order GetMarkUnitsInMarkCategory
            // returned the units, matching their IDs.
            while (unitValueQueue.TryDequeue(out var tempUnitValue))
            {
                scannedDataEntity.AddUnitValue(tempUnitValue);
            }
        }
    }
}
