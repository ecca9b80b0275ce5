/*
 * A confirmation interface for attendance sheets. It reuses every member of CommonConfirmerIF but
 * puts a CorrectingManagerForKintai into the shared correctingManager field. Its static methods
 * move the record of deleted days between callers and a ScannedDataEntity. Its instance methods
 * reach attendance-only behaviour on that manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using CommonConfirmerBL;
using Core;
using Definition;
using static Definition.Enums;

namespace CommonConfirmerIF
{
    public class KintaiConfirmerIF : CommonConfirmerIF
    {
        /// <summary>
        /// Runs the base class's protected constructor, which leaves the manager unset, and then
        /// assigns the attendance manager. If no values are given, target is export and the
        /// attendance setting controller is null.
        /// </summary>
        public KintaiConfirmerIF(string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IEnumerable<string> sheetTypes,
            attendanceSetting target = attendanceSetting.export, XControler xControlerAttedanceSetting = null)
        {
            this.correctingManager = new CorrectingManagerForKintai(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, target, xControlerAttedanceSetting);
        }

        /// <summary>
        /// 削除された日にちの情報を取得
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <returns>削除された日にちの情報</returns>
        public static Tuple<int, int>[] GetDeletedDays(ScannedDataEntity scannedDataEntity)
        {
            // Reads the deleted-day records out of the scanned data. The result is an array of
            // integer pairs, one per deleted day.
            return CorrectingManagerForKintai.GetDeletedDays(scannedDataEntity);
        }

        /// <summary>
        /// ScannedDataEntityに削除された日にちの情報を設定する
        /// </summary>
        /// <param name="deletedRows"></param>
        /// <param name="scannedDataEntity"></param>
        public static void SetDeletedDays(Tuple<int, int>[] deletedRows, ref ScannedDataEntity scannedDataEntity)
        {
            // Writes the given deleted-day pairs into the scanned data. Because of ref, the
            // caller's entity variable is passed on to the manager and may be reassigned there.
            CorrectingManagerForKintai.SetDeletedDays(deletedRows, ref scannedDataEntity);
        }

        /// <summary>
        /// 「実績なし」に切り替えで削除される行が含まれていた時にそのエラー情報を削除する
        /// </summary>
        public void RemoveNotDisplayedCellMarkError(IList<DataGridViewCell> targetDgvCells)
        {
            ((CorrectingManagerForKintai)this.correctingManager).RemoveNotDisplayedCellMarkError(targetDgvCells);
        }

        /// <summary>
        /// NoMarkの画像を取得する
        /// </summary>
        /// <param name="checkCheckedError"></param>
        /// <param name="errorPatternTable"></param>
        /// <param name="pictureBoxDoubleClickEvent"></param>
        /// <returns></returns>
        public IEnumerable<PicturePanelItemBase> GetNoMarkImagesForKintai(bool checkCheckedError, DataTable errorPatternTable, EventHandler pictureBoxDoubleClickEvent)
        {
            // Called on the base-typed field without a cast, so it uses whatever the manager's
            // GetNoMarkImagesForKintai does. The double-click handler is attached to the returned
            // thumbnail items.
            return this.correctingManager.GetNoMarkImagesForKintai(checkCheckedError, errorPatternTable, pictureBoxDoubleClickEvent);
        }
    }
}
