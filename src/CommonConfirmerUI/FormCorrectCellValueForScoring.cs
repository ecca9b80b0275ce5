/*
 * Shows a correction dialog for scoring sheets and writes the corrected values back.
 * CreateCorrectPanel builds the panel for every column in the clicked cell's group: one panel for
 * a single sheet, or one titled panel per sheet for a duplication error. CorrectCellValueFromPanel
 * later resolves the same column group again, reads the panels back, fills shownCellList and
 * records which sheets were ticked for adding to the name list. The two methods must keep the same
 * sheet order, because panel i is paired with sheet order number i.
 */
using CommonConfirmerIF;
using Core;
using Definition;
using static Definition.Enums;
using Definition.License;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CommonConfirmerUI
{
    public class FormCorrectCellValueForScoring : FormCorrectCellValue
    {
        private License adminLicense;
        public IEnumerable<int> AddNameListSheetOrderNumbers { get; private set; }

        private string hiddenExamineeDataStr = "";

        /// <summary>
        /// The base class receives the scoring-specific SheetSaveDirectoryPathCreatorForScoring,
        /// and CreateCorrectPanel hands that creator on to every panel it builds.
        /// </summary>
        public FormCorrectCellValueForScoring(
            DataGridView sourceGridView,
            int sheetOrderNumber,
            string columnName,
            string currentSaveDirectoryPath,
            CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF,
            string hiddenExamineeDataStr = "",
            License adminLicense = null
        ) : base(sourceGridView, sheetOrderNumber, columnName, currentSaveDirectoryPath, commonConfirmerIF, new SheetSaveDirectoryPathCreatorForScoring(), hiddenExamineeDataStr, adminLicense)
        {
            // Starts empty so that a caller reading the property before any correction is applied
            // gets an empty sequence, not null.
            AddNameListSheetOrderNumbers = new List<int>();
        }

        protected override Control CreateCorrectPanel(
            DataTable sourceTable,
            int sheetOrderNumber,
            string columnName,
            ErrorJudgeType errorType,
            CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF,
            string currentSaveDirectoryPath,
            SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator,
            string hiddenExamineeDataStr,
            License adminLicense
        )
        {
            var scannedDataEntity = commonConfirmerIF.GetScannedDataEntity();
            var sheetInfoEntity = commonConfirmerIF.GetSheetInfoEntity();

            var cellRow = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
            // The entity stores these columns as 64-bit integers, so they are read as long and
            // narrowed to int for the image and group lookups.
            var imageOrderNumber = (int)cellRow.Field<long>("imageFileOrderNumber");
            var groupId = (int)cellRow.Field<long>("groupID");

            var imageFile = scannedDataEntity.GetImageFile(imageOrderNumber);

            var imageDirectoryPath = GetImageDirectoryPath(imageFile);

            // Every column in the same correct group is shown, not just the clicked one, so the
            // user edits the whole group together.
            var groups = scannedDataEntity.GetGroupsSameCorretGroup(groupId, false);
            var columnNameList = groups
                .Select(g => g.Field<string>("displayName"))
                .ToArray();

            // For a duplication error, each sheet that shares the duplicated value gets its own
            // panel, so all of them can be corrected side by side.
            if (errorType == ErrorJudgeType.duplicationError)
            {
                var panel = new Panel
                {
                    AutoSize = true
                };
                var sheetOrderNumberList = commonConfirmerIF.GetDuplicationRowSheetOrderNumber(sourceTable, sheetOrderNumber);
                foreach (var orderNumber in sheetOrderNumberList)
                {

                    // 出席番号を取得
                    var rowNumber = sourceTable.AsEnumerable()
                        .Where(row => row.RowState != DataRowState.Deleted)
                        .Where(row => Convert.ToInt32(row.Field<object>("sheetOrderNumber")) == orderNumber)
                        .Select(row => Convert.ToInt32(row.Field<object>("rowNumber")))
                        .First();
                    // The caption carries the row number, e.g. row 12 gives "No.12".
                    var sheetInfoPanel = new GroupBox
                    {
                        AutoSize = true,
                        Text = "No." + rowNumber
                    };
                    // Panels in the duplication layout get an empty hidden-data string and no
                    // license. Only the single-sheet panel below receives those values.
                    var correctGroupCorrectPanel = new CorrectGroupCorrectPanelForScoring(
                        orderNumber,
                        columnNameList,
                        imageDirectoryPath,
                        scannedDataEntity,
                        sheetInfoEntity,
                        sourceTable,
                        commonConfirmerIF as ScoringConfirmerIF,
                        currentSaveDirectoryPath,
                        sheetSaveDirectoryPathCreator,
                        "",
                        null
                    )
                    {
                        Location = new Point(6, 18)
                    };
                    sheetInfoPanel.Controls.Add(correctGroupCorrectPanel);
                    // Panels are added left to right in sheetOrderNumberList order.
                    // CorrectCellValueFromPanel relies on that same order when it pairs panels
                    // with sheets.
                    ControlAdder.AddControlHorizontal(panel, sheetInfoPanel, 0);
                }
                return panel;
            }
            var correctGroupCorrentPanel = new CorrectGroupCorrectPanelForScoring(
                sheetOrderNumber,
                columnNameList,
                imageDirectoryPath,
                scannedDataEntity,
                sheetInfoEntity,
                sourceTable,
                commonConfirmerIF as ScoringConfirmerIF,
                currentSaveDirectoryPath,
                sheetSaveDirectoryPathCreator,
                hiddenExamineeDataStr,
                adminLicense
            );
            return correctGroupCorrentPanel;
        }

        protected override void CorrectCellValueFromPanel(ref DataTable sourceTable, int sheetOrderNumber, string columnDisplayName, ErrorJudgeType errorJudgeType, CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF)
        {
            var scannedDataEntity = commonConfirmerIF.GetScannedDataEntity();

            // Re-resolves the cell's correct group exactly as CreateCorrectPanel does, so
            // columnNameList lines up with the fields in each panel.
            var row = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
            var imageOrderNumber = (int)row.Field<long>("imageFileOrderNumber");
            var groupId = (int)row.Field<long>("groupID");

            var imageFile = scannedDataEntity.GetImageFile(imageOrderNumber);

            var imageDirectoryPath = GetImageDirectoryPath(imageFile);

            var groups = scannedDataEntity.GetGroupsSameCorretGroup(groupId, false);
            var columnNameList = groups
                .Select(g => g.Field<string>("displayName"))
                .ToArray();

            // The panels come back in the order they were added, which is what lets panelList[i]
            // be matched with sheetOrderNumberList[i] below.
            var panelList = FormControler.GetControlFromChildren<CorrectGroupCorrectPanel>(pnlCorrect);
            // Rebuilt on every call and given one (sheet, column) pair per edited cell. For
            // example, 2 duplicate sheets with 3 grouped columns give 6 tuples.
            shownCellList = new List<Tuple<int, string>>();
            if (errorJudgeType == ErrorJudgeType.duplicationError)
            {
                // The duplicate list is recomputed from sourceTable. It must yield the same sheets
                // in the same order as when the panels were built.
                var sheetOrderNumberList = commonConfirmerIF.GetDuplicationRowSheetOrderNumber(sourceTable, sheetOrderNumber);
                var addNameListOrderNumbers = new List<int>();
                for (var i = 0; i < sheetOrderNumberList.Length; i++)
                {
                    var correctGroupCorrectPanel = (CorrectGroupCorrectPanel)panelList[i];
                    CorrectCellValueFromGroupPanel(sheetOrderNumberList[i], columnNameList, correctGroupCorrectPanel, scannedDataEntity);
                    // A sheet is queued for the name list only when its own panel's box is ticked.
                    // Unticked sheets are still corrected but are not queued.
                    if ((correctGroupCorrectPanel as CorrectGroupCorrectPanelForScoring).checkAddToNameList)
                    {
                        addNameListOrderNumbers.Add(sheetOrderNumberList[i]);
                    }
                    foreach (var shownColumnName in columnNameList)
                    {
                        shownCellList.Add(new Tuple<int, string>(sheetOrderNumberList[i], shownColumnName));
                    }
                }
                // The list is replaced as a whole, so any sheets recorded by an earlier call are
                // dropped.
                this.AddNameListSheetOrderNumbers = addNameListOrderNumbers;
            }
            else
            {
                // Outside the duplication case, exactly one panel exists, so the first one is the
                // panel for sheetOrderNumber.
                var correctGroupCorrectPanel = (CorrectGroupCorrectPanel)panelList.First();
                CorrectCellValueFromGroupPanel(sheetOrderNumber, columnNameList, correctGroupCorrectPanel, scannedDataEntity);
                this.AddNameListSheetOrderNumbers = new List<int>();
                if ((correctGroupCorrectPanel as CorrectGroupCorrectPanelForScoring).checkAddToNameList)
                {
                    // When the box is not ticked the property stays the empty list set just
                    // above.
                    this.AddNameListSheetOrderNumbers = new int[] { sheetOrderNumber };
                }
                // Records every column of the group as shown for this one sheet. For example, a
                // group of 3 columns gives 3 tuples.
                foreach (var shownColumnName in columnNameList)
                {
                    shownCellList.Add(new Tuple<int, string>(sheetOrderNumber, shownColumnName));
                }
            }
        }

        private void CheckNotExistNameListError(DataTable sourceTable, int sheetOrderNumber, CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF, CorrectGroupCorrectPanel correctGroupCorrectPanel)
        {
        }

        /// <summary>
        /// 名簿にデータを追加する
        /// </summary>
        /// <param name="dataRow">ソース行</param>
        private void AddToNameList(DataRow dataRow)
        {
            (commonConfirmerIF as ScoringConfirmerIF).AddToNameList(dataRow);
        }
    }
}
