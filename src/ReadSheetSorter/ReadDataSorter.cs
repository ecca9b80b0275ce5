/*
 * Splits an exam data unit's scanned sheets by subject and moves them into the exam's child data
 * units. StartSortReadSheet first writes default values for each child unit. It then loads sheet
 * info for the SN-0431L/R layouts and a scanned-data entity for the exam, and passes both to
 * SortReadSheet. SortReadSheet makes two new single-subject sheets from each sheet that has a 科目1
 * cell (via ProcessSN00431), groups image file order numbers by subject text, and hands each group
 * to ChangeReadData, which relinks pages, groups and option values and moves the image files.
 * Option values are edited in one DataTable passed by reference and saved together with the entity
 * at the end. GetReadSheetSorter fills the sheetSortDictionary and sheetList fields, which
 * GetNotSortingSheetTypeList and GetSelectSheetTypeIndex then read, so it has to run first.
 */
using CommonSettingIF;
using Core;
using Definition;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static Definition.ReadDataSorterEntity;
using DBType = Core.BaseDAO.DBType;
namespace ReadSheetSorter
{
    /// <summary>
    /// 読み取り済み用紙の解答を分割します。
    /// </summary>
    public class ReadDataSorter
    {
        /// <summary>
        /// 用紙リスト
        /// </summary>
        public Dictionary<string, List<TestSort>> sheetSortDictionary = null;

        /// <summary>
        /// Sheet-type keys of sheetSortDictionary, filled and sorted by GetReadSheetSorter;
        /// GetNotSortingSheetTypeList appends further types after that sort.
        /// </summary>
        public List<string> sheetList = null;

        /// <summary>
        /// Exam (parent) data unit ID, stored by GetReadSheetSorter.
        /// </summary>
        public long examID;

        /// <summary>
        /// 指定したデータユニットから解答並列処理の対象となる用紙に含まれる用紙を抜き出し、解答並列処理を行います。
        /// </summary>
        /// <param name="examID"></param>
        /// <param name="dataunitEntity"></param>
        public void StartSortReadSheet(long examID, DataunitEntity dataunitEntity, string connStringScannedData, string connStringSheetInfo,string customSheetInfoDirectoryPath, string isAnswerSheet)
        {
            // Defaults are written for every child unit before any sheet info or scanned-data
            // entity is created below.
            SetDefaultValueUseDataUnit(examID, dataunitEntity, connStringScannedData, connStringSheetInfo, customSheetInfoDirectoryPath);

            //0431LRを定義
            string[] sheetInfoSheetTypes = { "SN-0431L", "SN-0431R" };
            // Both halves of SN-0431 are loaded here because ProcessSN00431 reads the mark areas
            // and mark units of the new half sheets from this entity.
            var sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connStringSheetInfo, customSheetInfoDirectoryPath, sheetInfoSheetTypes, DBType.SQLite);

            ScannedDataEntityUseDataUnit scannedDataEntity;
            // Any non-empty isAnswerSheet selects the CA entity here and the answer-sort ordering
            // in SortReadSheet; SortReadSheet also compares it with each child unit ID as text to
            // choose the receiving unit.
            if (isAnswerSheet != "")
            {
                scannedDataEntity = new ScannedDataEntityUseDataUnitCA(connStringScannedData, examID, DBType.SQLite);
            }
            else
            {
                scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, examID, DBType.SQLite, true, false, false);
            }
            SortReadSheet(scannedDataEntity, examID, dataunitEntity, connStringScannedData, sheetInfoEntity, isAnswerSheet);
        }

        /// <summary>
        /// Variant that creates no split sheets: for each child unit it resolves the sheet types
        /// and calls sortSheetSettingSort_NotCopy, then finishes through SortReadSheet_NotCopy.
        /// </summary>
        public void StartSortReadSheet_NotCopy(long examID, DataunitEntity dataunitEntity, string connStringScannedData, string connStringSheetInfo, string customSheetInfoDirectoryPath, string isAnswerSheet)
        {
            //0431LRを定義
            string[] sheetInfoSheetTypes = { "SN-0431L", "SN-0431R" };
            var sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connStringSheetInfo, customSheetInfoDirectoryPath, sheetInfoSheetTypes, DBType.SQLite);

            List<long> childDataUnitIdList = dataunitEntity.GetChildDataunitIdList(examID);
            foreach (var childDataUnitId in childDataUnitIdList)
            {

                string sheetTypeStr = dataunitEntity.GetOptionValue(childDataUnitId, "SheetType");
                string[] sheetTypeArray;
                using (MultiSheetType_Reading multiSheetType_Reading = new MultiSheetType_Reading())
                {
                    sheetTypeArray = multiSheetType_Reading.GetSheetTypes(sheetTypeStr);
                }
                // The whole array is replaced only when its first resolved type is SN-0431, so
                // that combined type is handled as its L and R halves.
                if (sheetTypeArray[0] == "SN-0431")
                {
                    sheetTypeArray = sheetInfoSheetTypes;
                }

                // Runs once per child unit, in the order GetChildDataunitIdList returns them,
                // before the directory-based step below.
                ReadDataSorterEntity.sortSheetSettingSort_NotCopy(connStringScannedData, DBType.SQLite, examID, childDataUnitId, sheetTypeArray);
            }
            SortReadSheet_NotCopy(examID, dataunitEntity, connStringScannedData, sheetInfoEntity, isAnswerSheet);
        }

        /// <summary>
        /// Resolves each child unit's SheetType option into its sheet types and passes them, with
        /// that unit's ID, to the default value setter; both database types are SQLite.
        /// </summary>
        public void SetDefaultValueUseDataUnit(long examID, DataunitEntity dataunitEntity, string connStringScannedData, string connStringSheetInfo,string customSheetInfoDirectoryPath)
        {
            List<long> childDataUnitIdList = dataunitEntity.GetChildDataunitIdList(examID);
            foreach (var childDataUnitId in childDataUnitIdList)
            {

                string sheetTypeStr = dataunitEntity.GetOptionValue(childDataUnitId, "SheetType");
                string[] sheetTypeArray;
                using (MultiSheetType_Reading multiSheetType_Reading = new MultiSheetType_Reading())
                {
                    sheetTypeArray = multiSheetType_Reading.GetSheetTypes(sheetTypeStr);
                }

                // Called per child unit, so a unit whose SheetType resolves to several types gets
                // defaults for all of them in one call.
                ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(sheetTypeArray, connStringScannedData, childDataUnitId, connStringSheetInfo, customSheetInfoDirectoryPath, DBType.SQLite, DBType.SQLite,false);
            }
        }

        /// <summary>
        /// 用紙を分割して情報を新規用紙に移し、解答データの新規用紙への移動、解答並列処理用データユニットの情報変更を行います。
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        private bool SortReadSheet(ScannedDataEntityUseDataUnit scannedDataEntity, long examID, DataunitEntity dataunitEntity, string connStringScannedData, SheetInfoEntity sheetInfoEntity, string isAnswerSheet)
        {
            int[] orderArray;
            // The answer-sort ordering is used for any non-empty isAnswerSheet, not only when it
            // matches a child unit ID.
            if (isAnswerSheet != "")
            {
                orderArray = scannedDataEntity.GetSheetOrderNumbersAnsSort();
            }
            else
            {
                orderArray = scannedDataEntity.GetSheetOrderNumbers();
            }
            // With no sheets the method returns false before anything is added or saved.
            if (orderArray.Length == 0)
            {
                return false;
            }

            // Maps a subject's text to a list of sheets, each sheet given as the list of its image
            // file order numbers.
            var imageOrderNumbers = new Dictionary<string, List<List<long>>>();

            //maxSheetOrderNumberは次に作る用紙のシート番号
            int maxSheetOrderNumber = orderArray[orderArray.Length - 1] + 1;
            // Option values are loaded once; ProcessSN00431 adds rows to this table,
            // ChangeReadData edits it, and it is written back only at the end.
            DataTable optionValueTable = scannedDataEntity.GetOptionValueTable();

            // New sheet numbers start after the last element of orderArray: with {1, 2, 5} the
            // first new sheet is 6; if sheet 2 has a 科目1 cell its L half becomes 6, its R half 7,
            // and the next new sheet 8.
            foreach (var sheetOrderNumber in orderArray)
            {
                // A 科目1 cell marks a two-subject sheet; other sheets are read through their single
                // 科目 cell.
                DataRow subjectCell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, "科目1");
                if (subjectCell != null)
                {
                    // The new sheet's cells are registered under the SN-0431L group display names,
                    // so its 科目 cell is then read at the new sheet number, not at
                    // sheetOrderNumber.
                    ProcessSN00431(scannedDataEntity, sheetOrderNumber, examID, "SN-0431L", ref maxSheetOrderNumber, sheetInfoEntity, ref optionValueTable);
                    subjectCell = scannedDataEntity.GetScannedDataCell(maxSheetOrderNumber, "科目");
                    SetSubjectImageFileOrderNumber(subjectCell, maxSheetOrderNumber, scannedDataEntity, ref imageOrderNumbers);

                    // The number must advance between the halves, otherwise the R half would reuse
                    // the L half's sheet number.
                    maxSheetOrderNumber++;
                    ProcessSN00431(scannedDataEntity, sheetOrderNumber, examID, "SN-0431R", ref maxSheetOrderNumber, sheetInfoEntity, ref optionValueTable);
                    subjectCell = scannedDataEntity.GetScannedDataCell(maxSheetOrderNumber, "科目");

                    SetSubjectImageFileOrderNumber(subjectCell, maxSheetOrderNumber, scannedDataEntity, ref imageOrderNumbers);
                    maxSheetOrderNumber++;
                }
                else
                {
                    // Only single-subject sheets and the new halves are grouped; a split source
                    // sheet is never put into the dictionary.
                    subjectCell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, "科目");
                    string strSubject = subjectCell.Field<string>("cellValue");
                    SetSubjectImageFileOrderNumber(subjectCell, sheetOrderNumber, scannedDataEntity, ref imageOrderNumbers);
                }

            }

            // Each child unit receives the group whose subject text equals its 科目 option.
            foreach (var testDataUnitId in dataunitEntity.GetChildDataunitIdList(examID))
            {
                string subject = dataunitEntity.GetOptionValue(testDataUnitId, "科目");
                // In answer-sheet mode the unit is chosen by ID and receives the first group the
                // dictionary enumerates, whatever its subject; continue skips the subject match
                // below.
                if (isAnswerSheet == testDataUnitId.ToString())
                {
                    var subjectCell = imageOrderNumbers.First();
                    var listImageOrderNumber = subjectCell.Value;
                    var destScannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, testDataUnitId, DBType.SQLite, true, false, false);
                    foreach (var value in listImageOrderNumber)
                    {
                        ChangeReadData(value, examID, testDataUnitId, scannedDataEntity, destScannedDataEntity, ref optionValueTable);
                    }
                    continue;
                }

                // Subject matching runs only when isAnswerSheet is empty; units with an empty 科目
                // option or no sheets of that subject get nothing.
                if (isAnswerSheet == "" && subject.Length > 0 && imageOrderNumbers.ContainsKey(subject))
                {
                    List<List<long>> listImageOrderNumber = imageOrderNumbers[subject];
                    // The destination entity supplies its pages and a new sheet number; the rows
                    // that are changed belong to scannedDataEntity, which is the one saved below.
                    var destScannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, testDataUnitId, DBType.SQLite, true, false, false);
                    foreach (var value in listImageOrderNumber)
                    {
                        ChangeReadData(value, examID, testDataUnitId, scannedDataEntity, destScannedDataEntity, ref optionValueTable);
                    }
                }

            }

            // Entity rows are written first, then the option table, after every group has been
            // moved.
            scannedDataEntity.UpdateDataBase();
            scannedDataEntity.UpdateDataBaseOfDataTable(optionValueTable);

            return true;


        }
        /// <summary>
        /// Runs the same splitting loop as SortReadSheet, but saves right away and then calls
        /// ChangeReadData3 with the exam ID as both source and destination, giving it the exam's
        /// save directory and the root/current save directory.
        /// </summary>
        private bool SortReadSheet_query(ScannedDataEntityUseDataUnit scannedDataEntity, long examID, DataunitEntity dataunitEntity, string connStringScannedData, SheetInfoEntity sheetInfoEntity, string isAnswerSheet)
        {
            int[] orderArray;
            if (isAnswerSheet != "")
            {
                orderArray = scannedDataEntity.GetSheetOrderNumbersAnsSort();
            }
            else
            {
                orderArray = scannedDataEntity.GetSheetOrderNumbers();
            }
            if (orderArray.Length == 0)
            {
                return false;
            }


            // The dictionary is filled by SetSubjectImageFileOrderNumber during the loop, in the
            // same way as in SortReadSheet.
            var imageOrderNumbers = new Dictionary<string, List<List<long>>>();

            //maxSheetOrderNumberは次に作る用紙のシート番号
            int maxSheetOrderNumber = orderArray[orderArray.Length - 1] + 1;
            DataTable optionValueTable = scannedDataEntity.GetOptionValueTable();

            List<string> subjectValueList = new List<string>();
            foreach (var sheetOrderNumber in orderArray)
            {
                DataRow subjectCell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, "科目1");
                if (subjectCell != null)
                {
                    ProcessSN00431(scannedDataEntity, sheetOrderNumber, examID, "SN-0431L", ref maxSheetOrderNumber, sheetInfoEntity, ref optionValueTable);
                    subjectCell = scannedDataEntity.GetScannedDataCell(maxSheetOrderNumber, "科目");
                    SetSubjectImageFileOrderNumber(subjectCell, maxSheetOrderNumber, scannedDataEntity, ref imageOrderNumbers);

                    maxSheetOrderNumber++;
                    ProcessSN00431(scannedDataEntity, sheetOrderNumber, examID, "SN-0431R", ref maxSheetOrderNumber, sheetInfoEntity, ref optionValueTable);
                    subjectCell = scannedDataEntity.GetScannedDataCell(maxSheetOrderNumber, "科目");

                    SetSubjectImageFileOrderNumber(subjectCell, maxSheetOrderNumber, scannedDataEntity, ref imageOrderNumbers);
                    maxSheetOrderNumber++;
                    string subject = subjectCell.Field<string>("cellValue");
                    if (!subjectValueList.Contains(subject))
                    {
                        subjectValueList.Add(subject);
                    }
                }
                else
                {
                    subjectCell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, "科目");
                    string subject = subjectCell.Field<string>("cellValue");
                    if (!subjectValueList.Contains(subject))
                    {
                        subjectValueList.Add(subject);
                    }
                }

            }

            // Here the entity and option table are saved before ChangeReadData3 is called, not
            // after the move.
            scannedDataEntity.UpdateDataBase();
            scannedDataEntity.UpdateDataBaseOfDataTable(optionValueTable);


            var newDataunitId = examID;
            string currentDataDirectoyName = ConfigControler.GetAppConfigValue("CurrentSaveDirectoryName", "");
            string saveRootDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");


            ChangeReadData3(dataunitEntity, examID, newDataunitId, scannedDataEntity, ref optionValueTable, connStringScannedData, DBType.SQLite, GetCurrentSaveDirectoryPath(examID), Path.Combine(saveRootDirectoryPath, currentDataDirectoyName));



            return true;


        }
        /// <summary>
        /// Reads the same two configuration values as GetCurrentSaveDirectoryPath and passes the
        /// exam folder and the root/current folder to ChangeReadData_NotCopy; returns true in every
        /// case.
        /// </summary>
        private bool SortReadSheet_NotCopy(long examID, DataunitEntity dataunitEntity, string connStringScannedData, SheetInfoEntity sheetInfoEntity, string isAnswerSheet)
        {
            string currentDataDirectoyName = ConfigControler.GetAppConfigValue("CurrentSaveDirectoryName", "");
            string saveRootDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
            ChangeReadData_NotCopy(dataunitEntity, examID, connStringScannedData, DBType.SQLite, GetCurrentSaveDirectoryPath(examID), Path.Combine(saveRootDirectoryPath, currentDataDirectoyName));

            return true;


        }



        #region private functions

        /// <summary>
        /// 指定した位置の用紙を取得し、用紙中表紙コード部分で分割し、用紙IDを対象の最大値の次の値で更新し、各値を対応するところに登録する。
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <param name="sheetOrderNumber"></param>
        /// <param name="sheetType"></param>
        /// <param name="maxSheetOrderNumber"></param>
        private void ProcessSN00431(ScannedDataEntityUseDataUnit scannedDataEntity, int sheetOrderNumber,long examID, string sheetType, ref int maxSheetOrderNumber, SheetInfoEntity sheetInfoEntit, ref DataTable optionValueTable)
        {

            // Only the sheet's first image file row is copied; if the sheet has no image rows
            // nothing is added and maxSheetOrderNumber is left unchanged.
            DataRow[] imageFileRows = scannedDataEntity.GetImageFileRows(sheetOrderNumber);
            if (imageFileRows.Count() > 0)
            {
                int imageFileOrderNumber = (int)imageFileRows[0].Field<long>("imageFileOrderNumber");
                string currentDataDirectoyPath = Path.Combine(ReadDataSorter.GetCurrentSaveDirectoryPath(examID), "Image");
                string originalPath = Path.Combine(currentDataDirectoyPath, imageFileRows[0].Field<string>("fileName"));
                // The copy stays in the exam's Image folder, and the new row stores only the file
                // name part of the path CopyFile returns.
                string newPath = new FileControler().CopyFile(originalPath, currentDataDirectoyPath, false);
                string newName = Path.GetFileName(newPath);


                DataRow imageFileRow = scannedDataEntity.GetNewImageFileRow();
                // The new image file takes a freshly generated order number, which keys its adjust
                // points, option values, cells and unit values below.
                int newImageFileOrderNumber = scannedDataEntity.GenerateImageFileOrderNumber();
                imageFileRow.SetField("imageFileOrderNumber", (long)newImageFileOrderNumber);
                imageFileRow.SetField("sheetImageType", imageFileRows[0].Field<long>("sheetImageType"));
                // The new image points to the first page registered for the half's sheet type; its
                // groups, fetched through this ID, become the target groups.
                int srcSheetPageID = (int)scannedDataEntity.GetScannedDataPages(sheetType)[0].Field<long>("scannedDataPageID");
                imageFileRow.SetField("scannedDataPageID", srcSheetPageID);
                imageFileRow.SetField("sheetOrderNumber", (long)maxSheetOrderNumber);
                imageFileRow.SetField("pageNumber", imageFileRows[0].Field<long>("pageNumber"));
                imageFileRow.SetField("identifierValue", imageFileRows[0].Field<string>("identifierValue"));
                imageFileRow.SetField("readImageMode", imageFileRows[0].Field<long>("readImageMode"));
                imageFileRow.SetField("readErrorType", imageFileRows[0].Field<long>("readErrorType"));
                imageFileRow.SetField("originalFileName", imageFileRows[0].Field<string>("originalFileName"));
                imageFileRow.SetField("fileName", newName);
                scannedDataEntity.AddImageFileRow(imageFileRow);


                scannedDataEntity.DeleteOptionValue(scannedDataEntity.GetMaxOptionValueID());
                // Each adjust point of the source image is copied with a new ID and the same
                // adjustPointID and X/Y onto the new image.
                foreach (var adjustPointRow in scannedDataEntity.GetImageAdjustPoint(imageFileOrderNumber))
                {
                    DataRow newAdjustPointRow = scannedDataEntity.GetNewAdjustPointRow();
                    newAdjustPointRow.SetField("imageAdjustPointID", (long)scannedDataEntity.GenerateImageAdjustPointID());
                    newAdjustPointRow.SetField("imageFileOrderNumber", (long)newImageFileOrderNumber);
                    newAdjustPointRow.SetField("adjustPointID", adjustPointRow.Field<long>("adjustPointID"));
                    newAdjustPointRow.SetField("X", adjustPointRow.Field<double>("X"));
                    newAdjustPointRow.SetField("Y", adjustPointRow.Field<double>("Y"));
                    scannedDataEntity.AddAdjustPointRow(newAdjustPointRow);

                }



                // Builds the option chain for the new image: the image's ParentDataUnitID, an
                // empty threshold row for the image, and rows whose targetID is the threshold
                // row's ID (its ParentDataUnitID and option "2"), with the "2" row getting its own
                // ParentDataUnitID.
                AddOptionValueRow(scannedDataEntity, ref optionValueTable, Definition.Enums.Attribute.ImageFile, newImageFileOrderNumber, "ParentDataUnitID", examID.ToString());
                int newThresholdID = AddOptionValueRow(scannedDataEntity, ref optionValueTable, Definition.Enums.Attribute.ImageFile, newImageFileOrderNumber, "threshold", "");
                AddOptionValueRow(scannedDataEntity, ref optionValueTable, Definition.Enums.Attribute.OptionValue, newThresholdID, "ParentDataUnitID", examID.ToString());

                // The source image's threshold row is found by matching its own first value; its
                // ID is then used to read that row's "2" value for the copy.
                var oldThreshold = scannedDataEntity.GetOptionValue(Definition.Enums.Attribute.ImageFile, imageFileOrderNumber, "threshold", scannedDataEntity.GetOptionValueFirst(Definition.Enums.Attribute.ImageFile, imageFileOrderNumber, "threshold"));
                int thresholdOptionValue = AddOptionValueRow(scannedDataEntity, ref optionValueTable, Definition.Enums.Attribute.OptionValue, newThresholdID, "2", scannedDataEntity.GetOptionValueFirst(Definition.Enums.Attribute.OptionValue, (int)(long)oldThreshold[0]["optionValueID"], "2"));
                AddOptionValueRow(scannedDataEntity, ref optionValueTable, Definition.Enums.Attribute.OptionValue, thresholdOptionValue, "ParentDataUnitID", examID.ToString());



                int oldSheetPageID = (int)imageFileRows[0].Field<long>("scannedDataPageID");
                DataRow[] oldGroups = scannedDataEntity.GetGroups(oldSheetPageID);
                DataRow[] newGroups = scannedDataEntity.GetGroups(srcSheetPageID);

                List<DataRow> oldKeyGoups = new List<DataRow>();
                // Walks the old groups in order: for SN-0431L copying starts at 科目1 and stops at
                // 科目2; for SN-0431R it starts at 科目2 and runs to the end. With groups [K (isKey),
                // 科目1, X, 科目2, Y], L copies K, 科目1, X and R copies K, 科目2, Y.
                var isKeyArrea = false;
                var cnt = 0;
                foreach (DataRow oldGroup in oldGroups)
                {
                    var areaName = oldGroup.Field<string>("displayName");
                    //0431L
                    if (areaName == "科目1" && sheetType == "SN-0431L" || (areaName == "科目2" && sheetType == "SN-0431R"))
                    {
                        isKeyArrea = true;

                    }
                    else if (areaName == "科目2" && sheetType == "SN-0431L")
                    {
                        isKeyArrea = false;
                    }

                    // Groups with isKey stored as the text "True" are copied on both halves;
                    // copied groups are paired with newGroups by position, so both group lists
                    // must be in matching order.
                    if (isKeyArrea || oldGroup.Field<string>("isKey") == "True")
                    {

                        DataRow oldCell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, areaName);
                        DataRow newCell = scannedDataEntity.GetNewScannedDataCellRow();
                        newCell.SetField("imageFileOrderNumber", newImageFileOrderNumber);
                        newCell.SetField("groupID", newGroups[cnt].Field<long>("groupID"));
                        newCell.SetField("cellValue", oldCell.Field<string>("cellValue"));
                        newCell.SetField("cellState", oldCell.Field<long>("cellState"));
                        // Registering the cell under the new group's display name is what lets the
                        // caller look up the new sheet's 科目 cell.
                        scannedDataEntity.AddScannedDataCellRow(newCell, maxSheetOrderNumber, newGroups[cnt].Field<string>("displayName"));
                        oldKeyGoups.Add(oldGroup);
                        cnt++;
                    }

                }

                // Reset so the copied old groups pair with newGroups in the same order as in the
                // first pass.
                cnt = 0;

                foreach (DataRow oldKeyGoup in oldKeyGoups)
                {
                    DataRow[] oldMarkCategory = scannedDataEntity.GetMarkCategory((int)oldKeyGoup.Field<long>("groupID"));
                    // The old category's unit values are read in order and consumed one by one
                    // across all units of all mark areas in the paired new category, so the old
                    // category must yield at least as many values, in matching order.
                    var unitValues = scannedDataEntity.GetUnitValueByMarkCategory((int)oldMarkCategory[0].Field<long>("markCategoryID"), imageFileOrderNumber).ToList();
                    int newMarkCategoryId = (int)scannedDataEntity.GetMarkCategory((int)newGroups[cnt].Field<long>("groupID"))[0].Field<long>("markCategoryID");
                    DataRow[] NewMarkAreas = sheetInfoEntit.GetMarkAreasInMarkCategory(newMarkCategoryId);
                    int unitValueIndex = 0;

                    foreach (DataRow NewMarkArea in NewMarkAreas)
                    {
                        int markAreaID = (int)NewMarkArea.Field<long>("ID");
                        DataRow[] unitRows = sheetInfoEntit.GetMarkUnits(markAreaID);
                        foreach (DataRow unitRow in unitRows)
                        {
                            Definition.UnitValue newUnitValue = scannedDataEntity.GetNewUnitValue();
                            // The ID is recomputed from the current maximum on every iteration, so
                            // consecutive units get consecutive IDs.
                            newUnitValue.UnitValueID = scannedDataEntity.GetMaxUnitValueID() + 1;
                            newUnitValue.MarkCategoryID = newMarkCategoryId;
                            newUnitValue.MarkUnitID = unitRow.Field<long>("ID");
                            newUnitValue.ImageFileOrderNumber = newImageFileOrderNumber;
                            newUnitValue.MarkAreaID = markAreaID;
                            newUnitValue.MarkAreaValueType = unitValues[unitValueIndex].MarkAreaValueType;
                            newUnitValue.UnitType = unitValues[unitValueIndex].UnitType;
                            newUnitValue.MarkValue = unitValues[unitValueIndex].MarkValue;
                            newUnitValue.JudgeValue = unitValues[unitValueIndex].JudgeValue;
                            scannedDataEntity.AddUnitValue(newUnitValue);
                            unitValueIndex++;
                        }
                    }

                    cnt++;
                }
                // After copying, the source image file is flagged as not used; its row stays in
                // the table.
                scannedDataEntity.SetIsUsed(Definition.Enums.Attribute.ImageFile, imageFileOrderNumber, false);
            }
        }

        /// <summary>
        /// Creates a row with a newly generated option value ID and returns that ID, so a caller
        /// can attach child rows that use it as their targetID.
        /// </summary>
        private int AddOptionValueRow(ScannedDataEntityUseDataUnit scannedDataEntity, ref DataTable optionValueDt, Definition.Enums.Attribute attribute, int targetID, string optionName, string optionValue)
        {
            int id = scannedDataEntity.GenerateOptionValueID();
            DataRow row = optionValueDt.NewRow();
            row.SetField("optionValueID", (long)id);
            row.SetField("attribute", (long)attribute);
            row.SetField("targetID", (long)targetID);
            row.SetField("optionName", optionName);
            row.SetField("optionValue", optionValue);
            optionValueDt.Rows.Add(row);
            return id;
        }

        /// <summary>
        /// Collects every image file order number of the sheet into one inner list and appends it
        /// under the cell's text. Example: subject A on sheet 6 with image {10}, then sheet 9 with
        /// images {12, 13} gives A → [[10], [12, 13]].
        /// </summary>
        private void SetSubjectImageFileOrderNumber(DataRow scannedDataCell, int sheetOrderNumber, ScannedDataEntity scannedDataEntity, ref Dictionary<string, List<List<long>>> dic)
        {
            //科目1,科目2が含まれる用紙の場合はこのメソッドが２回呼ばれるため初期化してはならない 1回目の結果がこの程度で消えてしまう


            List<List<long>> newImageOrderNumbers = new List<List<long>>();
            List<long> newImageOrderNumber = new List<long>();

            DataRow[] oldImageFileOrderNumber = scannedDataEntity.GetImageFileRows(sheetOrderNumber);
            foreach (DataRow row in oldImageFileOrderNumber)
            {

                newImageOrderNumber.Add(row.Field<long>("imageFileOrderNumber"));
            }
            string strSubject = scannedDataCell.Field<string>("cellValue");
            if (dic.ContainsKey(strSubject))
            {
                newImageOrderNumbers = dic[strSubject];
                newImageOrderNumbers.Add(newImageOrderNumber);
                dic[strSubject] = newImageOrderNumbers;
            }
            else
            {
                newImageOrderNumbers.Add(newImageOrderNumber);
                dic.Add(strSubject, newImageOrderNumbers);
            }
        }
        #endregion

        #region public functions

        /// <summary>
        /// 指定したDataTableから指定したデータユニットIDの指定した属性を返す
        /// </summary>
        /// <param name="optionDt"></param>
        /// <param name="dataunitId"></param>
        /// <param name="optionName"></param>
        /// <returns></returns>
        public static string GetDataunitOptionValue(DataTable optionDt, long dataunitId, string optionName)
        {
            // Column names come from DataunitEntity; the first matching row's value is returned,
            // or "" when no row matches.
            IEnumerable<DataRow> optionRows = from option in optionDt.AsEnumerable()
                                              where option.Field<long>(Definition.DataunitEntity.GetColumnName_OptionTable_ParentID()) == dataunitId && option.Field<string>(Definition.DataunitEntity.GetColumnName_OptionTable_OptionName()) == optionName
                                              select option;

            if (optionRows.Count() > 0)
            {
                return optionRows.First().Field<string>(Definition.DataunitEntity.GetColumnName_OptionTable_OptionValue());
            }

            return "";
        }



        /// <summary>
        /// 指定した用紙を異動し、解答データを移動し、OptionValueを変更し、解答並列用データユニットの情報変更を行います。
        /// </summary>
        /// <param name="imageOrderNumberList"></param>
        /// <param name="sourceID"></param>
        /// <param name="destID"></param>
        /// <param name="sourceScannedDataEntity"></param>
        /// <param name="destScannedDataEntity"></param>
        public bool ChangeReadData(List<long> imageOrderNumberList, long sourceID, long destID, Definition.ScannedDataEntityUseDataUnit sourceScannedDataEntity, Definition.ScannedDataEntityUseDataUnit destScannedDataEntity, ref DataTable optionValueTable)
        {
            // Edits rows of the source entity only; the destination entity supplies its pages and
            // the new sheet number.
            DataRow[] destSheetPages = destScannedDataEntity.GetScannedDataPages();
            // One sheet number is generated per call, so all image files passed together become
            // pages of a single sheet in the destination.
            long newSheetOrderNumber = destScannedDataEntity.GenerateSheetOrderNumber();
            DataRow[] sourceSheetPages = sourceScannedDataEntity.GetScannedDataPages();
            foreach (var imageOrderNumber in imageOrderNumberList)
            {
                // The sheet number is set before the page lookup, so an image whose page is
                // missing keeps the new number even though the rest of its move is skipped.
                DataRow imageFileRow = sourceScannedDataEntity.GetImageFileRow((int)imageOrderNumber);
                imageFileRow.SetField("sheetOrderNumber", newSheetOrderNumber);
                long oldID = imageFileRow.Field<long>("imageFileOrderNumber");

                string identifierValue = imageFileRow.Field<string>("identifierValue");

                int srcSheetPageID = (int)imageFileRow.Field<long>("scannedDataPageID");
                var srcSheetPageRow = sourceSheetPages.Where(page => page.Field<long>("scannedDataPageID") == srcSheetPageID).AsEnumerable().ToArray();

                if (srcSheetPageRow.Length == 0)
                {
                    continue;
                }
                string sheetType = srcSheetPageRow[0].Field<string>("sheetType");
                // A destination page matches on the image's identifierValue and the source page's
                // sheetType; with no match the image keeps its source page and cell groups.
                var destmatchSheetPageRow = destSheetPages.Where(page => page.Field<string>("identifierValue") == identifierValue && page.Field<string>("sheetType") == sheetType).AsEnumerable().ToArray();

                if (destmatchSheetPageRow.Count() > 0)
                {
                    var curSheetPageId = (int)destmatchSheetPageRow[0].Field<long>("scannedDataPageID");
                    DataRow[] groups = destScannedDataEntity.GetGroups(curSheetPageId);
                    DataRow[] cellRows = sourceScannedDataEntity.GetScannedDataCellRows(oldID);
                    // Cells are moved to the destination groups by index, so the page needs at
                    // least as many groups as the image has cells, in the same order.
                    for (int i = 0; i < cellRows.Count(); i++)
                    {
                        cellRows[i].SetField("groupID", (long)groups[i]["groupID"]);
                    }

                    imageFileRow.SetField("scannedDataPageID", (long)curSheetPageId);
                }

                //optionValueRowの更新
                DataRow[] oldThreshold = GetOptionValue(optionValueTable, Definition.Enums.Attribute.ImageFile, (int)oldID, "threshold", GetOptionValueFirst(optionValueTable, Definition.Enums.Attribute.ImageFile, (int)oldID, "threshold"));
                GetOptionValue(optionValueTable, Definition.Enums.Attribute.OptionValue, (int)(long)oldThreshold[0]["optionValueID"], "ParentDataUnitID", GetOptionValueFirst(optionValueTable, Definition.Enums.Attribute.OptionValue, (int)(long)oldThreshold[0]["optionValueID"], "ParentDataUnitID"));
                DataRow[] thresHoldOptionValues = GetOptionValue(optionValueTable, Definition.Enums.Attribute.OptionValue, (int)(long)oldThreshold[0]["optionValueID"], "2", GetOptionValueFirst(optionValueTable, Definition.Enums.Attribute.OptionValue, (int)(long)oldThreshold[0]["optionValueID"], "2"));

                // ParentDataUnitID is set to destID on the image, on its threshold row and on the
                // "2" row; SetOptionValue changes every row that matches.
                SetOptionValue(optionValueTable, Definition.Enums.Attribute.ImageFile, (int)oldID, "ParentDataUnitID", destID.ToString());
                SetOptionValue(optionValueTable, Definition.Enums.Attribute.OptionValue, (int)(long)oldThreshold[0]["optionValueID"], "ParentDataUnitID", destID.ToString());
                SetOptionValue(optionValueTable, Definition.Enums.Attribute.OptionValue, (int)(long)thresHoldOptionValues[0]["optionValueID"], "ParentDataUnitID", destID.ToString());


                // The image is moved from the source unit's Image folder into the destination's,
                // creating that folder if needed; if the source file does not exist the stored
                // file name is kept.
                string fromPath = Path.Combine(Path.Combine(ReadDataSorter.GetCurrentSaveDirectoryPath(sourceID), "Image"), imageFileRow.Field<string>("fileName"));

                if (File.Exists(fromPath))
                {
                    string toDir = Path.Combine(ReadDataSorter.GetCurrentSaveDirectoryPath(destID), "Image");
                    if (!Directory.Exists(toDir))
                    {
                        Directory.CreateDirectory(toDir);
                    }
                    string toPath = new FileControler().MoveFile(fromPath, toDir, false);
                    string toName = Path.GetFileName(toPath);
                    imageFileRow.SetField("fileName", toName);
                }
            }
            return true;
        }

        /// <summary>
        /// 指定したデータユニットIDの現在の保存先ディレクトリパスを返す
        /// </summary>
        /// <param name="dataUnitID"></param>
        /// <returns></returns>
        public static string GetCurrentSaveDirectoryPath(long dataUnitID)
        {
            // Joins the user-config root, the app-config current directory name and the unit ID:
            // root R, name C and unit 12 give R\C\12; with empty settings only the ID remains.
            string currentDataDirectoyName = ConfigControler.GetAppConfigValue("CurrentSaveDirectoryName", "");
            return Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), currentDataDirectoyName, dataUnitID.ToString());
        }

        /// <summary>
        /// 指定したDataTableから指定属性と値が一致する行を返す
        /// </summary>
        /// <param name="optionValueDt"></param>
        /// <param name="attribute"></param>
        /// <param name="targetID"></param>
        /// <param name="optionName"></param>
        /// <param name="optionValue"></param>
        /// <returns></returns>
        private DataRow[] GetOptionValue(DataTable optionValueDt, Definition.Enums.Attribute attribute, int targetID, string optionName, string optionValue)
        {
            // Matches on attribute, target ID, option name and value; returns an empty array when
            // nothing matches.
            return (from row in optionValueDt.AsEnumerable()
                    where row.Field<long>("attribute") == (int)attribute && row.Field<long>("targetID") == targetID && row.Field<string>("optionName") == optionName && row.Field<string>("optionValue") == optionValue
                    select row).ToArray();
        }

        /// <summary>
        /// 指定したDataTableの指定属性の値を指定した値に渡す
        /// </summary>
        /// <param name="optionValueDt"></param>
        /// <param name="attribute"></param>
        /// <param name="targetID"></param>
        /// <param name="optionName"></param>
        /// <param name="optionValue"></param>
        public void SetOptionValue(DataTable optionValueDt, Definition.Enums.Attribute attribute, int targetID, string optionName, string optionValue)
        {
            // Every row matching attribute, target and name is updated; with no match nothing
            // changes and no error is raised.
            IEnumerable<DataRow> filteredRows = from row in optionValueDt.AsEnumerable()
                                                where
                                                    row.Field<long>("attribute") == (int)attribute &&
                                                    row.Field<long>("targetID") == targetID &&
                                                    row.Field<string>("optionName") == optionName
                                                select
                                                    row;
            if (filteredRows.Count() > 0)
            {
                foreach (DataRow row in filteredRows)
                {
                    row.SetField("optionValue", optionValue);
                }
            }
        }

        /// <summary>
        /// 指定したDataTableから指定属性の最初の値を返す
        /// </summary>
        /// <param name="optionValueDt"></param>
        /// <param name="attribute"></param>
        /// <param name="targetID"></param>
        /// <param name="optionName"></param>
        public string GetOptionValueFirst(DataTable optionValueDt, Definition.Enums.Attribute attribute, int targetID, string optionName)
        {
            // Enumerable.First throws InvalidOperationException when no row matches, so callers
            // need the option to exist.
            return optionValueDt.AsEnumerable().First(r => r.Field<long>("attribute") == (int)attribute && r.Field<long>("targetID") == targetID && r.Field<string>("optionName") == optionName).Field<string>("optionValue");
        }
        #endregion

        /// <summary>
        /// Groups child units that have a 科目 option by their sheetType option; each group's list
        /// starts with a TestSort for the exam built from the resolved sheet types, followed by one
        /// TestSort per child unit. Both fields are replaced on every call.
        /// </summary>
        public ReadDataSorter GetReadSheetSorter(long examID, DataunitEntity dataunitEntity, string connStringScannedData)
        {
            //まずレコードマネージャーの利用のためにscannedDataEntityを作る　
            ScannedDataEntityUseDataUnit scannedDataEntity;



            // The exam's entity is built here only to supply the string convert setting given to
            // each child TestSort.
            scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, examID, DBType.SQLite, true, false, false);


            sheetSortDictionary = new Dictionary<string, List<TestSort>>();
            sheetList = new List<string>();

            this.examID = examID;
            var testSortList = new List<TestSort>();
            //試験用紙リスト
            foreach (var testDataUnitId in dataunitEntity.GetChildDataunitIdList(examID))
            {
                string subject = GetDataunitOptionValue(dataunitEntity.OptionDt, testDataUnitId, "科目");

                // Child units without a 科目 value are left out of every group.
                if (subject != null && subject.Length > 0)
                {
                    string sheetType = GetDataunitOptionValue(dataunitEntity.OptionDt, testDataUnitId, "sheetType");

                    //リストがあれば、リストのあるデータユニットに紐づくテストシートを取ってきてリストに追加。シートコレクションに登録。
                    if (sheetSortDictionary.ContainsKey(sheetType))
                    {
                        testSortList = sheetSortDictionary[sheetType];
                        testSortList.Add(new TestSort(testDataUnitId, connStringScannedData, dataunitEntity, scannedDataEntity.GetStringConvertSetting(), subject));
                        sheetSortDictionary[sheetType] = testSortList;

                    }
                    //リストがなければリストを作る　リストにAnsSheetを取ってきて追加。その後、そのリストに伴うデータユニットIdに対応するテストシートを取ってきて追加。
                    else
                    {
                        // The exam's TestSort is created only when a sheet type first appears, so
                        // each sheet type has exactly one, at index 0.
                        testSortList = new List<TestSort>();
                        string[] sheetTypeArray;
                        using (MultiSheetType_Reading multiSheetType_Reading = new MultiSheetType_Reading())
                        {
                            sheetTypeArray = multiSheetType_Reading.GetSheetTypes(sheetType);
                        }
                        testSortList.Add(new TestSort(examID, connStringScannedData, dataunitEntity, sheetTypeArray));
                        testSortList.Add(new TestSort(testDataUnitId, connStringScannedData, dataunitEntity, scannedDataEntity.GetStringConvertSetting(), subject));
                        sheetSortDictionary.Add(sheetType, testSortList);
                        sheetList.Add(sheetType);
                    }
                }

            }



            // Sorted with the default string comparer, which fixes the order
            // GetSelectSheetTypeIndex walks.
            sheetList.Sort();



            //sheetSortDictionaryのListの[0]は親データユニットのtestSort
            return this;

        }

        /// <summary>
        /// 分割されていない用紙を含む用紙を発行しているSheetTypeを返す
        /// </summary>
        /// <param name="examID"></param>
        /// <param name="connStringScannedData"></param>
        /// <returns></returns>
        public List<string> GetNotSortingSheetTypeList(long examID, string connStringScannedData)
        {
            // Checks every sheet of the exam by the sheet type of its first image's page; when
            // neither that type nor any type it resolves to is in sheetList, the first resolved
            // type is reported. It needs sheetList from GetReadSheetSorter.
            ScannedDataEntityUseDataUnit scannedDataEntity;
            scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, examID, DBType.SQLite, true, false, false);

            var notSortingSheetTypeList = new List<string>();

            int[] sheetOrderList = scannedDataEntity.GetSheetOrderNumbers();
            foreach (int orderNum in sheetOrderList)
            {
                int sheetPageID = (int)scannedDataEntity.GetImageFileRows(orderNum)[0].Field<long>("scannedDataPageID");
                string sheetType = scannedDataEntity.GetScannedDataPage(sheetPageID).Field<string>("sheetType");
                if (!sheetList.Contains(sheetType))
                {
                    string[] sheetTypes;
                    using (MultiSheetType_Reading multiSheetType_Reading = new MultiSheetType_Reading())
                    {
                        sheetTypes = multiSheetType_Reading.GetSheetTypes(sheetType);

                    }

                    bool isContain = false;

                    foreach (string str in sheetTypes)
                    {
                        if (sheetList.Contains(str))
                        {
                            isContain = true;
                            break;
                        }
                    }

                    if (!isContain)
                    {
                        notSortingSheetTypeList.Add(sheetTypes[0]);
                        // The reported type is also added to sheetList, so later sheets of the
                        // same type are not reported again: three unmatched sheets of one type
                        // yield one entry.
                        sheetList.Add(sheetTypes[0]);
                    }

                }

            }

            return notSortingSheetTypeList;
        }


        /// <summary>
        /// コンボボックス初期値用
        /// </summary>
        /// <returns></returns>
        public int GetSelectSheetTypeIndex()
        {

            // Walks sheetList in order and returns the index of the first type whose exam TestSort
            // has any rows in displayDt; returns 0 when none do.
            foreach (var sheetType in sheetList)
            {
                if (sheetSortDictionary[sheetType][0].displayDt.Rows.Count > 0)
                {
                    return sheetList.IndexOf(sheetType);
                }
            }


            return 0;

        }
    }
}
