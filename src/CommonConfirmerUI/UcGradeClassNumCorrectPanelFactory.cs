/*
 * Chooses which review panel to build from the readType of the first mark category. Digital-mark
 * reads get the subclass, which also receives the raw cellValues so that it can offer radio
 * choices for parenthesized alternatives. Every other read type, including values outside the
 * enum, gets the base panel, which receives only the display values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Definition;
using System.Data;
using static Definition.Enums;

namespace CommonConfirmerUI
{
    /// <summary>
    /// 分類番号判別・マーク種別別判別方法ファクトリクラス
    /// </summary>
    public class UcGradeClassNumCorrectPanelFactory
    {
        /// <summary>
        /// 分類番号判別・マーク種別別判別方法ＵＩを作成する
        /// </summary>
        /// <param name="imageFile"></param>
        /// <param name="filePath"></param>
        /// <param name="filePathsAndAngleForWhole"></param>
        /// <param name="parts"></param>
        /// <param name="markCategorys"></param>
        /// <param name="angle"></param>
        /// <param name="scannedDataEntity"></param>
        /// <param name="sheetInfoEntity"></param>
        /// <param name="displayCellValues"></param>
        /// <returns>判別方法別に作成したＵＩ</returns>
        public static UcGradeClassNumCorrectPanel NewCategoryCorrectPanel(DataRow imageFile, string filePath, IEnumerable<Tuple<string, int>> filePathsAndAngleForWhole, DataRow[] parts, DataRow[] markCategorys, Int32 angle, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IList<string> displayCellValues,string[] cellValues)
        {
            var markCategory = markCategorys.First();//PWS上はひとつ
            // The stored long is cast directly to ReadType, so an unknown number is not rejected
            // and falls through to the default branch.
            var markKind = (ReadType)markCategory.Field<long>("readType");

            switch (markKind)
            {
                case ReadType.digitalMark:
                    return new UcGradeClassNumCorrectPanelDigitalMark(imageFile, filePath, filePathsAndAngleForWhole, parts, markCategorys, angle, scannedDataEntity, sheetInfoEntity, displayCellValues,cellValues);
                case ReadType.markArea:
                case ReadType.questionnaire:
                case ReadType.digitalScoring:
                // The listed read types share the default branch, so they all get the base panel
                // with no per-digit choices, and cellValues is not passed on.
                default:
                    return new UcGradeClassNumCorrectPanel(imageFile, filePath, filePathsAndAngleForWhole, parts, markCategorys, angle, scannedDataEntity, sheetInfoEntity, displayCellValues);
            }
        }
    }
}
