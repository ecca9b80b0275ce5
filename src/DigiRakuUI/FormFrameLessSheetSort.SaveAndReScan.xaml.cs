/*
 * Saves the result of re-ordering, deleting and re-scanning answer sheets on the frameless sort
 * window, and runs the re-scan and the front/back swap that feed that save. imageFileReScan copies
 * the sheets in reScanDataList into a temporary watch folder. It points the read settings at that
 * folder and runs the reading window, then restores the settings. It also stores imageFileId,
 * which saveFrameLessData later uses to number the newly read image files. saveFrameLessData
 * rebuilds the lock-sheet rows and copies cell values from a fresh database snapshot into each
 * sheet's new position. It calls SetNewData and changeImageFileOrderNumber to move per-question
 * rows when the advanced scorer setting applies, and logically deletes replaced and removed
 * sheets. The state shared between these methods is the form's fields: afterDataList,
 * reScanDataList, sheetPage, angles and the binding items.
 */
using Core;
using DigitalScoring;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Data;
using System.IO;
using System.Windows.Markup;
using DataFolderIF;
using CommonReaderUI;
using static Core.BaseDAO;
using CommonConfirmerIF;
using static Core.ProgressDialog_WPF;

namespace DigiRakuUI
{
    public partial class FormFrameLessSheetSort : Window
    {
        /// <summary>
        /// eyeみんなの採点で呼ぶためのテストモードのとき用の保存のため
        /// </summary>
        /// <param name="loadSave"></param>
        private void saveFrameLessData(Boolean loadSave = false, Boolean? messageResult = false)
        {
            //再取得
            scannedDataEntity = Definition.ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connectionString, dataUnitID,
                    Core.BaseDAO.DBType.SQLite
                    , true, true, true);

            // 完了待ちに回す答案シートを判別するためのリスト
            List<long> changeSheetNumberList = new List<long>();

            // When called for a load-save and no sort has yet filled afterDataList, each entry of
            // beforeDataList is copied in order. The loop below indexes afterDataList by the
            // position of every binding item, so it needs one entry per item.
            if (loadSave)
            {
                if (afterDataList.Count == 0)
                {
                    foreach (ImageData before in beforeDataList)
                    {
                        ImageData newId = new ImageData()
                        {
                            No = before.No,
                            BeforeFrontFileOrderNumber = before.BeforeFrontFileOrderNumber,
                            FrontFileOrderNumber = before.FrontFileOrderNumber,
                            BeforeFrontSheetOrderNumber = before.BeforeFrontSheetOrderNumber,
                            SheetOrderNumber = before.SheetOrderNumber,
                            FrontFileName = before.FrontFileName,
                            BeforeBackFileOrderNumber = before.BeforeBackFileOrderNumber,
                            BackFileOrderNumber = before.BackFileOrderNumber,
                            BeforeBackSheetOrderNumber = before.BeforeBackSheetOrderNumber,
                            BackSheetOrderNumber = before.BackSheetOrderNumber,
                            BackFileName = before.BackFileName,
                            FrontImageFilePath = before.FrontImageFilePath,
                            BackImageFilePath = before.BackImageFilePath,
                            ChangeRotate = before.ChangeRotate,
                            ChangeFrontOrder = before.ChangeFrontOrder,
                            ChangeBackOrder = before.ChangeBackOrder,
                            ReScanImage = before.ReScanImage,
                            ReScanBackImage = before.ReScanBackImage
                        };
                        afterDataList.Add(newId);
                    }
                }
            }
            // Only an explicit true runs this block; false and null both skip it. The loop gives
            // each re-scanned sheet the image file number it will get once read, starting from
            // imageFileId, in the same list order reScanImageFileCopy wrote the files.
            if (messageResult == true)
            {
                long count = imageFileId;
                // The counter moves on for every list entry, re-scanned or not. In two-page mode
                // it moves one extra step for the back. Example with imageFileId 100 and sheetPage
                // 2: entry 0 gets front 100 and back 101, and entry 1 gets front 102 and back 103.
                // With one page the fronts are 100 and 101.
                for (int i = 0; i < reScanDataList.Count; i++)
                {
                    if (reScanDataList[i].FrontFileName != null && reScanDataList[i].ReScanImage)
                    {
                        reScanDataList[i].BeforeFrontFileOrderNumber = count;
                    }
                    if (sheetPage == 2)
                    {
                        count++;
                        if (reScanDataList[i].FrontFileName != null && reScanDataList[i].ReScanBackImage)
                        {
                            reScanDataList[i].BeforeBackFileOrderNumber = count;
                        }
                    }
                    count++;
                }

                // Second walk from the same start. Only re-scanned entries of afterDataList
                // consume numbers here: two per entry in two-page mode, one otherwise.
                count = imageFileId;
                foreach (ImageData data in afterDataList)
                {
                    if (data.ReScanImage || data.ReScanBackImage)
                    {
                        // The sheet order number found at that image file is remembered so that
                        // sheet can be logically deleted near the end of this method. It also
                        // becomes the entry's BeforeFrontSheetOrderNumber.
                        changeSheetNumberList.Add(scannedDataEntity.GetImageFileRow((int)count).Field<long>("sheetOrderNumber"));
                        data.BeforeFrontSheetOrderNumber = scannedDataEntity.GetImageFileRow((int)count).Field<long>("sheetOrderNumber");
                        if (sheetPage == 2)
                        {
                            count++;
                        }
                        count++;
                    }
                }
            }
            //解除シートの再保存，一般読み込みの時はRESULTSDBに紐ずく入れ替え途中のデータが残ってファイルの登録ができないので読み込み前に削除する．
            scannedDataEntity.DeleteFrameLessLockSheet(this.connectionString, dataUnitID);
            // The lock-sheet ID is read after the old rows are deleted. The main loop adds one per
            // binding item, so the new rows get consecutive IDs from this value.
            int unLockID = scannedDataEntity.GetFrameLessLockSheetID();
            useScorerSetting = false;
            // The SetNewData step runs only when the data unit has the advanced scorer setting and
            // at least one unlocked sheet image order number was recorded.
            if (DigitalScoring.DigitalScoringIF.CheckAdvancedScorerSetting(connectionString, dataUnitID) && unLockSheetImageFileOrderNumber.Count > 0)
            {
                useScorerSetting = true;
            }

            // Collects the display name of every group on every scanned page, in page order.
            // columnName gets every name. questionIDList gets a group ID only for names outside
            // keyNames, so the two lists are not index-aligned.
            DataRow[] pages = scannedDataEntity.GetScannedDataPages();
            var scannedDataPageIDs = new List<int>();
            foreach (var pg in pages)
            {
                scannedDataPageIDs.Add(Convert.ToInt32(pg["scannedDataPageID"]));
            }
            List<string> columnName = new List<string>();          //アンロックソートした名前
            List<Int64> questionIDList = new List<Int64>();     //アンロックソートした採点問題ID
            foreach (int id in scannedDataPageIDs)
            {
                var groupsIndex1 = scannedDataEntity.GetGroups(id);
                foreach (var row in groupsIndex1)
                {
                    columnName.Add(row["markCategoryDisplayName"].ToString());
                    if (!keyNames.Contains(row["markCategoryDisplayName"].ToString()))
                    {
                        questionIDList.Add(Convert.ToInt64(row["groupID"]));
                    }
                }
            }

            // Commits the lock-sheet deletion before the second entity is created. That entity
            // then holds the stored cell values from before any of this method's cell edits.
            scannedDataEntity.UpdateDataBase();

            // This second entity is only read from while scannedDataEntity is rewritten. When two
            // sheets swap places, copying one into the other inside a single entity would
            // overwrite a value that is still needed. The snapshot keeps every original value
            // reachable.
            Definition.ScannedDataEntity scannedDataEntityForResults = Definition.ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connectionString, dataUnitID,
                    Core.BaseDAO.DBType.SQLite
                    , true, true, true);

            // index walks afterDataList in step with mainFrameLessBindingItems, so entry N of one
            // describes item N of the other.
            int index = 0;
            foreach (var item in mainFrameLessBindingItems)
            {
                if (!item.ImageTumbnailFront.IsDeleteFalg)
                {
                    string FAfileName = afterDataList[index].FrontFileName;
                    string ABfileName = "";

                    // The back file order number stays -1 when the sheet has one page.
                    long backIndex = -1;
                    if (sheetPage == 2)
                    {
                        ABfileName = afterDataList[index].BackFileName;
                        backIndex = afterDataList[index].BackFileOrderNumber;
                    }

                    // Item numbers start at 1 while name list rows start at 0, so item 1 reads row
                    // 0.
                    int seat_index = item.No - 1;

                    // The name list copy is skipped only when a Google Classroom entity is loaded
                    // and its name list option is set. reScanSheet clears that entity, so after a
                    // re-scan this block always runs.
                    if (downloadDataEntity_GGLCLSRM == null || !downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
                    {
                        foreach (var column in columnName)
                        {
                            if (NamelistDt.Columns.Contains(column))
                            {
                                // Name list columns other than 氏名 take the value from the seat's
                                // row. Items beyond the last row get an empty string.
                                if (column != "氏名")
                                {
                                    if (NamelistDt.Rows.Count > seat_index)
                                    {
                                        scannedDataEntity.GetScannedDataCell((int)afterDataList[index].SheetOrderNumber,
                                                                   column)["cellValue"] = NamelistDt.Rows[seat_index][column];
                                    }
                                    else
                                    {
                                        scannedDataEntity.GetScannedDataCell((int)afterDataList[index].SheetOrderNumber,
                                                                   column)["cellValue"] = "";
                                    }
                                }
                            }
                            else
                            {
                                // Answer columns copy value and state from the snapshot. The
                                // source is the sheet that held the item's earlier image file.
                                // Example: an item moved from image 5 to image 7 keeps
                                // BeforeFrontFileOrderNumber 5. The snapshot maps image 5 to its
                                // sheet order number, and that sheet's cell is written to the
                                // item's new SheetOrderNumber.
                                if (scannedDataEntity.GetPageNumber(column) == 1)
                                {
                                    DataRow dataRow = scannedDataEntity.GetScannedDataCell((int)afterDataList[index].SheetOrderNumber,
                                                                                                 column);
                                    dataRow["cellValue"] = scannedDataEntityForResults.GetScannedDataCell((int)scannedDataEntityForResults.GetImageFileRow(Convert.ToInt32(afterDataList[index].BeforeFrontFileOrderNumber)).Field<long>("sheetOrderNumber"), column)["cellValue"];
                                    dataRow["cellState"] = scannedDataEntityForResults.GetScannedDataCell((int)scannedDataEntityForResults.GetImageFileRow(Convert.ToInt32(afterDataList[index].BeforeFrontFileOrderNumber)).Field<long>("sheetOrderNumber"), column)["cellState"];
                                }
                                else if (scannedDataEntity.GetPageNumber(column) == 2)
                                {
                                    DataRow dataRow = scannedDataEntity.GetScannedDataCell((int)afterDataList[index].BackSheetOrderNumber,
                                                                                                 column);
                                    dataRow["cellValue"] = scannedDataEntityForResults.GetScannedDataCell((int)scannedDataEntityForResults.GetImageFileRow(Convert.ToInt32(afterDataList[index].BeforeBackFileOrderNumber)).Field<long>("sheetOrderNumber"), column)["cellValue"];
                                    dataRow["cellState"] = scannedDataEntityForResults.GetScannedDataCell((int)scannedDataEntityForResults.GetImageFileRow(Convert.ToInt32(afterDataList[index].BeforeBackFileOrderNumber)).Field<long>("sheetOrderNumber"), column)["cellState"];
                                }
                            }
                        }
                    }

                    // Live sheets are recorded with their file names and a final true. The deleted
                    // branch below records empty names and false.
                    scannedDataEntity.AddFrameLessLockSheet(unLockID,
                                                            dataUnitID,
                                                            item.No,
                                                            afterDataList[index].FrontFileOrderNumber,
                                                            backIndex,
                                                            FAfileName,
                                                            ABfileName,
                                                            item.ImageTumbnailFront.IsDeleteFalg,
                                                            true);

                    // The front thumbnail's rotation is saved with angles[0], and the back's with
                    // angles[1] when there are two pages.
                    rotationSave(item.ImageTumbnailFront, angles[0]);
                    if (sheetPage == 2)
                    {
                        rotationSave(item.ImageTumbnailBack, angles[1]);
                    }
                }
                else
                {
                    // For a deleted sheet the back order number comes from the back thumbnail
                    // itself, not from afterDataList.
                    long noIndex = -1;
                    if (sheetPage == 2)
                    {
                        noIndex = item.ImageTumbnailBack.ImageFileOrderNumber;
                    }
                    scannedDataEntity.AddFrameLessLockSheet(unLockID,
                                                                dataUnitID,
                                                                item.No,
                                                                afterDataList[index].FrontFileOrderNumber,
                                                                noIndex,
                                                                "",
                                                                "",
                                                                item.ImageTumbnailFront.IsDeleteFalg,
                                                                false);
                }
                unLockID += 1;
                index++;
            }

            if (useScorerSetting)
            {
                // Receives the snapshot and both column lists so re-scanned sheets can have their
                // per-question rows refilled from the stored values.
                SetNewData(scannedDataEntityForResults, columnName, questionIDList, messageResult);
            }

            // Sheets whose images were replaced by a re-scan, found in the second renumbering
            // walk, are logically deleted.
            if (changeSheetNumberList.Count > 0)
            {
                foreach (long sheet in changeSheetNumberList)
                {
                    scannedDataEntity.LogicalDeleteForFrameLess(Convert.ToInt32(sheet), dataUnitID);
                }
            }
            // Sheets the user removed are logically deleted by their sheet order number.
            if (deleteItemList.Count > 0)
            {
                foreach (var item in deleteItemList)
                {
                    scannedDataEntity.LogicalDeleteForFrameLess((int)item.SheetOrderNumber, dataUnitID);
                }
            }

            // Writes the cell edits, new lock-sheet rows and logical deletions in one update.
            scannedDataEntity.UpdateDataBase();

            string dataFolderPath = DataFolderIF.DataFolder.GetDataFolderPath();
            if (Directory.Exists(dataFolderPath))
            {
                // A backup is taken only on a normal save, never on a load-save, and only when the
                // data folder exists.
                if (!loadSave)
                {
                    FileControler.SaveDataBackupData(dataFolderPath, "GoogleClassRoom名簿自動連係組み合わせ確認後のバックアップ");
                    FileControler.DeleteBackupData(dataFolderPath, 7, 5);
                }
            }
        }

        private void SetNewData(Definition.ScannedDataEntity scannedDataEntityForResults, List<string> columnName, List<Int64> questionIDList, Boolean? messageResult = false)
        {
            // Per-question rows are re-keyed to their new image file numbers first, so the lookups
            // below by the current FrontFileOrderNumber or BackFileOrderNumber find the moved
            // rows.
            changeImageFileOrderNumber();

            foreach (ImageData item in afterDataList)
            {
                // Only re-scanned entries get their values refilled from the snapshot.
                if (item.ReScanImage || item.ReScanBackImage)
                {
                    // The counter advances only for columns that are not name list columns. It
                    // assumes those columns line up one for one with questionIDList.
                    int columncount = 0;
                    foreach (var column in columnName)
                    {
                        if (!NamelistDt.Columns.Contains(column))
                        {
                            if (scannedDataEntity.GetPageNumber(column) == 1)
                            {
                                if (item.ReScanImage)
                                {
                                    // Every row returned for this image file and question receives
                                    // the value, as a string, and the state, as an integer, from
                                    // the sheet that held the entry's earlier front image.
                                    foreach (DataRow dataRow in scannedDataEntity.GetReScanImageIndividualCellValue(item.FrontFileOrderNumber,
                                                                                                                                         questionIDList[columncount]))
                                    {
                                        dataRow["cellValue"] = scannedDataEntityForResults.GetScannedDataCell((int)scannedDataEntityForResults.GetImageFileRow(Convert.ToInt32(item.BeforeFrontFileOrderNumber)).Field<long>("sheetOrderNumber"), column)["cellValue"].ToString();
                                        dataRow["cellState"] = Convert.ToInt32(scannedDataEntityForResults.GetScannedDataCell((int)scannedDataEntityForResults.GetImageFileRow(Convert.ToInt32(item.BeforeFrontFileOrderNumber)).Field<long>("sheetOrderNumber"), column)["cellState"]);
                                    }
                                }
                            }
                            else if (scannedDataEntity.GetPageNumber(column) == 2)
                            {
                                if (item.ReScanBackImage)
                                {
                                    foreach (DataRow dataRow in scannedDataEntity.GetReScanImageIndividualCellValue(item.BackFileOrderNumber,
                                                                                                                                         questionIDList[columncount]))
                                    {
                                        dataRow["cellValue"] = scannedDataEntityForResults.GetScannedDataCell((int)scannedDataEntityForResults.GetImageFileRow(Convert.ToInt32(item.BeforeBackFileOrderNumber)).Field<long>("sheetOrderNumber"), column)["cellValue"].ToString();
                                        dataRow["cellState"] = Convert.ToInt32(scannedDataEntityForResults.GetScannedDataCell((int)scannedDataEntityForResults.GetImageFileRow(Convert.ToInt32(item.BeforeBackFileOrderNumber)).Field<long>("sheetOrderNumber"), column)["cellState"]);
                                    }
                                }
                            }
                            columncount++;
                        }
                    }
                }
                // Any sheet that moved or was re-scanned has merged and adopted reset to "False"
                // on its per-question rows for the affected side.
                if (item.ChangeFrontOrder || item.ChangeBackOrder || item.ReScanImage || item.ReScanBackImage)
                {
                    int columncount = 0;
                    foreach (var column in columnName)
                    {
                        if (!NamelistDt.Columns.Contains(column))
                        {
                            if (scannedDataEntity.GetPageNumber(column) == 1)
                            {
                                if (item.ChangeFrontOrder || item.ReScanImage)
                                {
                                    foreach (DataRow dataRow in scannedDataEntity.GetReScanImageIndividualCellValue(item.FrontFileOrderNumber,
                                                                                                                                         questionIDList[columncount]))
                                    {
                                        dataRow["merged"] = "False";
                                        dataRow["adopted"] = "False"; ;
                                    }
                                }
                            }
                            else if (scannedDataEntity.GetPageNumber(column) == 2)
                            {
                                if (item.ChangeBackOrder || item.ReScanBackImage)
                                {
                                    foreach (DataRow dataRow in scannedDataEntity.GetReScanImageIndividualCellValue(item.BackFileOrderNumber,
                                                                                                                                         questionIDList[columncount]))
                                    {
                                        dataRow["merged"] = "False";
                                        dataRow["adopted"] = "False";
                                    }
                                }
                            }
                            columncount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ファイル交換時のSQLite用
        /// </summary>
        private void changeImageFileOrderNumber()
        {
            // Renumbers in two passes through negative placeholders from -2 downward, so no
            // placeholder equals -1 or a real file number. When images 5 and 7 trade places,
            // moving 5 straight to 7 would mix its rows with those still at 7.
            int beforeNum = -2;
            foreach (ImageData index in afterDataList)
            {
                // First pass: each side whose number changed is paired with the next placeholder.
                // Example: entry A went from 5 to 7 and entry B from 7 to 5. A's current 7 pairs
                // with -2, and B's current 5 pairs with -3.
                if (index.BeforeFrontFileOrderNumber != index.FrontFileOrderNumber)
                {
                    scannedDataEntity.SetIndividualCellValueRow(index.FrontFileOrderNumber, beforeNum);
                    beforeNum -= 1;
                }
                if (sheetPage == 2)
                {
                    if (index.BeforeBackFileOrderNumber != index.BackFileOrderNumber)
                    {
                        scannedDataEntity.SetIndividualCellValueRow(index.BackFileOrderNumber, beforeNum);
                        beforeNum -= 1;
                    }
                }
            }

            // Second pass restarts at -2 and tests the same changed-number conditions in the same
            // order. Each entry therefore meets the same placeholder it got in the first pass,
            // which is now paired with a target number.
            beforeNum = -2;
            foreach (ImageData index in afterDataList)
            {
                // For re-scanned entries the target is the order number recorded before the
                // re-scan, not the earlier file number.
                if (index.ReScanImage || index.ReScanBackImage)
                {
                    if (index.BeforeFrontFileOrderNumber != index.FrontFileOrderNumber)
                    {
                        scannedDataEntity.SetIndividualCellValueRow(beforeNum, index.BeforeReScanFrontOrderNumber);
                        beforeNum -= 1;
                    }
                    if (sheetPage == 2)
                    {
                        if (index.BeforeBackFileOrderNumber != index.BackFileOrderNumber)
                        {
                            scannedDataEntity.SetIndividualCellValueRow(beforeNum, index.BeforeReScanBackOrderNumber);
                            beforeNum -= 1;
                        }
                    }
                }
                else
                {
                    // Other entries pair their placeholder with their earlier file number. In the
                    // example, -2 pairs with 5 and -3 pairs with 7.
                    if (index.BeforeFrontFileOrderNumber != index.FrontFileOrderNumber)
                    {
                        scannedDataEntity.SetIndividualCellValueRow(beforeNum, index.BeforeFrontFileOrderNumber);
                        beforeNum -= 1;
                    }
                    if (sheetPage == 2)
                    {
                        if (index.BeforeBackFileOrderNumber != index.BackFileOrderNumber)
                        {
                            scannedDataEntity.SetIndividualCellValueRow(beforeNum, index.BeforeBackFileOrderNumber);
                            beforeNum -= 1;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// 再取り込みの時用
        /// </summary>
        private void imageFileReScan()
        {
            // Takes the sheet-info connection string that reScanSheet passes to the reading
            // window.
            getVariable(this);

            // A local entity that hides the field, created only to read the image file ID.
            var scannedDataEntity = Definition.ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connectionString, dataUnitID,
                    Core.BaseDAO.DBType.SQLite, true, true, false);
            // Stored for saveFrameLessData, which numbers re-scanned images onward from this
            // value.
            imageFileId = scannedDataEntity.GetImageFileID();


            // 再読み取りシートを置くディレクトリのパスを求める
            string reScanDirectoryPath = System.IO.Path.Combine(Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "Tests", "ScanTemp");

            //ディレクトリがすでに存在していたらディレクトリ名の最後に"_2"+・・・"_Num"ってつける。
            if (System.IO.Directory.Exists(reScanDirectoryPath))
            {
                // When the folder already exists, further path segments are combined onto it until
                // the path names no existing directory. That directory is created only by the
                // tmpWork step below.
                int i = 2;
                while (System.IO.Directory.Exists(reScanDirectoryPath))
                {
                    reScanDirectoryPath = System.IO.Path.Combine(reScanDirectoryPath, "_", i.ToString());
                    i++;
                }
            }
            else
            {
                //存在しないなら作る
                System.IO.Directory.CreateDirectory(reScanDirectoryPath);
            }

            // Creating tmpWork also creates any missing parent directories, so the re-scan folder
            // exists after this step in both branches.
            string tmpPath = System.IO.Path.Combine(reScanDirectoryPath, "tmpWork");

            //一時フォルダが作られていなかったら、作る。
            if (!System.IO.Directory.Exists(tmpPath))
            {
                System.IO.Directory.CreateDirectory(tmpPath);
            }

            // 再スキャン用の画像ファイルを指定のディレクトリに作る
            //作成中...の画面を表示する
            using (Core.FormLoadingRing loadingForm = new Core.FormLoadingRing((object sender2, DoWorkEventArgs e2) =>
            {
                // The copy runs as the loading ring's work while its dialog is shown centred over
                // this window.
                reScanImageFileCopy(reScanDirectoryPath);
               
            }, null))
            {
                Point thisWindowSize = this.PointToScreen(new Point(0, 0));
                loadingForm.Location = new System.Drawing.Point(
                                           (int)(thisWindowSize.X + (this.Width / 2) - (loadingForm.Width / 2)),
                                           (int)(thisWindowSize.Y + (this.Height / 2) - (loadingForm.Height / 2)));
                loadingForm.ShowDialog();
            }

            // The read settings database sits in the root save directory and is opened with a
            // shared cache and WAL journal mode.
            string readSettingPath = System.IO.Path.Combine(Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "READSETTING.SSDATA");
            string readSettingConnectionString = @"Data Source=" + readSettingPath +
                                                                   ";Cache=Shared;PRAGMA journal_mode=WAL;";
            var readSettingEntity = Definition.ReadSettingEntity.CreateReadSettingEntity(readSettingConnectionString, Core.BaseDAO.DBType.SQLite);

            //スキャナの監視フォルダを再抽出場所にしておく
            beforeWatchDirectoryPath = readSettingEntity.GetWatchDirectoryPath();
            // The previous watch folder is kept so it can be restored after reading.
            readSettingEntity.SetWatchDirectoryPath(reScanDirectoryPath);

            //読み取り順変更
            setImageReadingOrder(Definition.Enums.ImageFilesSortItem.lastWriteTime, Definition.Enums.ImageFilesSortItem.fileName, readSettingConnectionString);
            // Files are read by last write time, then by file name. This matches the copy order,
            // because names start with the copy timestamp and the list index.
            readSettingEntity.UpdateDataBase(readSettingConnectionString, Core.BaseDAO.DBType.SQLite);

            //読み取りスタート
            reScanSheet(readSettingConnectionString);

           // 監視フォルダを元に戻す
            readSettingEntity.SetWatchDirectoryPath(beforeWatchDirectoryPath);

            //読み取り順を初期に戻す
            setImageReadingOrder(beforeImageFilesSortItems[0], beforeImageFilesSortItems[1], readSettingConnectionString);
            // The arguments of the restoring call above are read before setImageReadingOrder
            // overwrites beforeImageFilesSortItems. The pair captured by the first call is
            // therefore what gets written back.
            readSettingEntity.UpdateDataBase(readSettingConnectionString, Core.BaseDAO.DBType.SQLite);

            // The whole temporary tree, tmpWork included, is removed once reading has finished.
            if (System.IO.Directory.Exists(reScanDirectoryPath))
            {
                System.IO.Directory.Delete(reScanDirectoryPath, true);
            }
        }
        private void getVariable(FormFrameLessSheetSort f)
        {
            // Copies the connection string from the given form, which the caller passes as this
            // same window.
            connStringSheetInfo = f.sheetInfoEntity.connectionString;
        }

        private void reScanImageFileCopy(string reScanDirectoryPath)
        {

            for (int i = 0; i < reScanDataList.Count; i++)
            {
                // One iteration per re-scan entry. The list index in the name keeps both the file
                // order and the pairing with reScanDataList.
                string fExtension = System.IO.Path.GetExtension(reScanDataList[i].FrontImageFilePath);
                // The timestamp is followed by the zero-padded list index, so files copied in
                // quick succession get distinct names that sort in copy order. Front and back
                // share the same stamp and differ only by the _1 or _2 suffix.
                string strTime = System.DateTime.Now.ToString("yyyyMMdd_HHmmss_fffffff") + "_" + i.ToString("D6");
                string fName = strTime + "_1" + fExtension;
                string destPath = System.IO.Path.Combine(reScanDirectoryPath, fName);
                if (!System.IO.Directory.Exists(reScanDirectoryPath))
                {
                    System.IO.Directory.CreateDirectory(reScanDirectoryPath);
                }
                // A missing source file is skipped, but its name is still added to
                // reScanImageFileNameList.
                if (System.IO.File.Exists(reScanDataList[i].FrontImageFilePath))
                {
                    System.IO.File.Copy(reScanDataList[i].FrontImageFilePath, destPath, true);
                    // The copy, not the original, gets the entry's front rotation together with
                    // angles[0].
                    imageFileRotationSave(destPath, reScanDataList[i].FrontRotation, angles[0]);
                }
                string fName2 = null;
                // Back images are copied only in two-page mode. With one page the tuple's second
                // name stays null.
                if (sheetPage == 2)
                {
                    string fExtension2 = System.IO.Path.GetExtension(reScanDataList[i].BackImageFilePath);
                    fName2 = strTime + "_2" + fExtension2;
                    string destPath2 = System.IO.Path.Combine(reScanDirectoryPath, fName2);
                    if (!System.IO.Directory.Exists(reScanDirectoryPath))
                    {
                        System.IO.Directory.CreateDirectory(reScanDirectoryPath);
                    }
                    if (System.IO.File.Exists(reScanDataList[i].BackImageFilePath))
                    {
                        System.IO.File.Copy(reScanDataList[i].BackImageFilePath, destPath2,
                                            true);
                        imageFileRotationSave(destPath2, reScanDataList[i].BackRotation,
                                              angles[1]);
                    }
                }

                // Names are added in list order, so index i here matches entry i of
                // reScanDataList.
                reScanImageFileNameList.Add(Tuple.Create(fName, fName2));
            }
        }


        /// <summary>
        //再取り込み時の採点ツール毎の画像ファイルの順番指定
        /// </summary>
        /// <param name="setType"></param>
        /// <param name="noSetType"></param>
        /// <param name="readSettingConnectionString"></param>
        private void setImageReadingOrder(Definition.Enums.ImageFilesSortItem setType, Definition.Enums.ImageFilesSortItem noSetType,
                                          string readSettingConnectionString)
        {
            // 画像ファイルの読み取り順序設定の現在の値を取得してバックしておく。
            CommonSettingIF.CommonSettingIF checkSettings = new CommonSettingIF.CommonSettingIF(readSettingConnectionString, Core.BaseDAO.DBType.SQLite);
            // The current order is saved on every call. The caller takes its restore values from
            // this field after the first call.
            beforeImageFilesSortItems = checkSettings.GetImageFilesSortItems();
            // A single stored sort key is widened to two by adding the other key second. For
            // example, fileName alone becomes fileName, then lastWriteTime.
            if (beforeImageFilesSortItems.Length == 1)
            {
                Definition.Enums.ImageFilesSortItem[] itemList = new Definition.Enums.ImageFilesSortItem[2];
                switch (beforeImageFilesSortItems[0])
                {
                    case Definition.Enums.ImageFilesSortItem.lastWriteTime:
                        itemList[0] = beforeImageFilesSortItems[0];
                        itemList[1] = Definition.Enums.ImageFilesSortItem.fileName;
                        break;
                    case Definition.Enums.ImageFilesSortItem.fileName:
                        itemList[0] = beforeImageFilesSortItems[0];
                        itemList[1] = Definition.Enums.ImageFilesSortItem.lastWriteTime;
                        break;
                }

                beforeImageFilesSortItems = itemList;
            }


            // いったん「スキャン順モード | ID順モード」に設定する。
            List<Definition.Enums.ImageFilesSortItem> modItem = new List<Definition.Enums.ImageFilesSortItem> { setType, noSetType };
            // The requested pair is written to the settings database straight away.
            checkSettings.SetImageFilesSortItems(modItem);
            checkSettings.SaveSetting();
        }

        /// <summary>
        /// シート読み込み処理を行う
        /// </summary>
        private void reScanSheet(string readSettingConnectionString)
        {


            // Custom sheet settings are read from the root save directory. Re-read sheets are
            // saved under Tests and the data unit ID inside the data folder.
            string customSheet = System.IO.Path.Combine(Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "CustomSetting", "sheet");
            string sheetSaveDirectoryName = "組み合わせ確認変更シート再読み取り";
            string sheetSaveDirectoryPath = System.IO.Path.Combine(DataFolderIF.DataFolder.GetDataFolderPath(), "Tests", dataUnitID.ToString());

            // Clearing the Google Classroom entity makes saveFrameLessData fill name list columns
            // after the re-scan.
            downloadDataEntity_GGLCLSRM = null;
            // The reading window is told to expect one sheet per re-scan entry.
            CommonReaderUI.FormReading secondReadWindow = new CommonReaderUI.FormReading(connectionString, dataUnitID,
                readSettingConnectionString, connStringSheetInfo,
                customSheet, sheetSaveDirectoryName,
                sheetSaveDirectoryPath, new Definition.SheetSaveDirectoryPathCreatorForScoring(),
                Core.BaseDAO.DBType.SQLite,
                Core.BaseDAO.DBType.SQLite,
                Core.BaseDAO.DBType.SQLite,
                reScanDataList.Count,
                Definition.Enums.readSheettype.normal,
                Definition.Enums.readSheettype_DownloadSheet.normal, null, true);

                // The reading dialog is shown only when the window's WatchFolderPath property is
                // true.
                if (secondReadWindow.WatchFolderPath)
                {
                    secondReadWindow.ShowDialog();
                }
        }
        /// <summary>
        /// 指定した品の枚数を種値で返す
        /// </summary>
        /// <param name="maxcount"></param>
        /// <param name="message"></param>
        /// <param name="lockState"></param>
        /// <returns></returns>
        private bool checkSheetControl(ref int maxcount, string message, bool lockState)
        {
            //入れ替えの枚数を取得する
            maxcount = mainFrameLessBindingItems.AsEnumerable().Where(item => item.isSheetLockOrUnLock == lockState
                                                       && item.ImageTumbnailFront.ImageFileOrderNumber != -1).Count();

            // Counts only items with the requested lock state and a front image, since -1 means no
            // image. When none match, the message is shown under the application's display name,
            // false is returned and maxcount is left at 0.
            if (maxcount == 0)
            {
                MessageBox.Show(this, message, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            return true;
        }
        /// <summary>
        /// 表裏入れ替えボタンがクリックされたら 　実行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSheetChange_Click(object sender, RoutedEventArgs e)
        {
            //入れ替え処理として使用するので、ロック解除されているシートを処理する。
            int maxcount = 0;

            // Swapping applies only to unlocked sheets, so lockState is false.
            if (checkSheetControl(ref maxcount, "入れ替え対処の答案が存在しません。", false))
            {
                // No is the default button, so pressing Enter does not swap.
                if (MessageBox.Show(this, "複数答案の表面と裏面を入れ替えてもよろしいですか？", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    if (maxcount > 0)
                    {
                        System.Drawing.Point thisWindowSize;
                        // The loading ring is created only to measure it and centre the progress
                        // dialog. It is disposed without being shown.
                        using (Core.FormLoadingRing loadingForm = new Core.FormLoadingRing((object sender2, DoWorkEventArgs e2) => { }, null))
                        {
                            Point thisWindowLocation = this.PointToScreen(new Point(0, 0));
                            thisWindowSize = new System.Drawing.Point(
                                                       (int)(thisWindowLocation.X + (this.Width / 2) - (loadingForm.Width / 2)),
                                                       (int)(thisWindowLocation.Y + (this.Height / 2) - (loadingForm.Height / 2)));
                        }

                        // The progress dialog runs this handler, and its maximum is the number of
                        // sheets that qualify.
                        DoWorkEventHandler doWork_sheetChange = (sender2, e2) =>
                        {

                            var bgWorker = Core.ProgressDialog_WPF.GetBackgroundWorker(sender2);
                            bgWorker.SetMaxValue(maxcount);
                            // The binding items hold UI controls, so the swap loop runs on the
                            // window's dispatcher.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                for (var i = 0; i < mainFrameLessBindingItems.Count; i++)
                                {
                                    // Uses the same filter as checkSheetControl, so progress
                                    // reaches maxcount when the loop ends.
                                    if (!mainFrameLessBindingItems[i].isSheetLockOrUnLock && mainFrameLessBindingItems[i].ImageTumbnailFront.ImageFileOrderNumber != -1)
                                    {
                                        UcFrameLessSheetListViewItem UcFront = mainFrameLessBindingItems[i].ImageTumbnailFront;
                                        UcFrameLessSheetListViewItem UcBack = mainFrameLessBindingItems[i].ImageTumbnailBack;
                                        // frontToBackChange receives the two controls by
                                        // reference. The item's front and back properties are then
                                        // exchanged.
                                        frontToBackChange(ref UcFront, ref UcBack);
                                        mainFrameLessBindingItems[i].ImageTumbnailFront = UcBack;
                                        mainFrameLessBindingItems[i].ImageTumbnailBack = UcFront;

                                        MultiRemoveAndInsertData(mainFrameLessBindingItems, mainFrameLessBindingItems[i], mainFrameLessBindingItems[i], i);

                                        //ProgressBar進める。
                                        bgWorker.ImageProgress_AddValue(1);

                                        // A nested frame is pushed and ExitFrame is queued at
                                        // Background priority. Higher-priority work, such as
                                        // rendering the progress bar and the changed row, runs
                                        // before the next sheet.
                                        var frame = new DispatcherFrame();
                                        Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                                                new DispatcherOperationCallback(ExitFrame), frame);
                                        Dispatcher.PushFrame(frame);
                                    }
                                }
                            }));

                        };

                        Core.ProgressDialog_WPF.ShowDialog(doWork_sheetChange, this, thisWindowSize, false,
                                                           Core.ProgressDialog_WPF.ValueStyle.CountAndPercent, 100, null, null, maxcount);
                        // ItemsSource is set again after the dialog closes so the grid shows the
                        // swapped items.
                        dataGrid.ItemsSource = mainFrameLessBindingItems;
                    }
                }
            }
        }

        /// <summary>
        /// itemのひっくり返し時の表裏画像の位置をめんどくさい処理をすることで保つ
        /// </summary>
        /// <param name="backItem"></param>
        /// <param name="frontItem"></param>
        private void backToFrontChange(ref UcFrameLessSheetListViewItem backItem, ref UcFrameLessSheetListViewItem frontItem)
        {
            //width_frontの為、最終的に保存する変数
            double tmp_front_number_width = backItem.imgNumberImage.Width;
            // Sizes and margins of the number and name images are saved from both controls. The
            // values from backItem will go to frontItem and the values from frontItem to backItem,
            // so each layout travels with its image.
            double tmp_front_number_height = backItem.imgNumberImage.Height;
            Thickness tmp_front_number_margin = backItem.imgNumberImage.Margin;

            double tmp_front_name_width = backItem.imgNameImage.Width;
            double tmp_front_name_height = backItem.imgNameImage.Height;
            Thickness tmp_front_name_margin = backItem.imgNameImage.Margin;

            //width_backの為、最終的に保存する変数
            double tmp_back_number_width = frontItem.imgNumberImage.Width;
            double tmp_back_number_height = frontItem.imgNumberImage.Height;
            Thickness tmp_back_number_margin = frontItem.imgNumberImage.Margin;

            double tmp_back_name_width = frontItem.imgNameImage.Width;
            double tmp_back_name_height = frontItem.imgNameImage.Height;
            Thickness tmp_back_name_margin = frontItem.imgNameImage.Margin;

            //frontに切り替えた時のみ、切り替え先のアスペクト比を保持する
            if (frontItem.ImageFilePath == null)
            {
                // When frontItem has no image file, backItem keeps its own layout instead of
                // taking the empty side's.
                tmp_back_number_width = backItem.imgNumberImage.Width;
                tmp_back_number_height = backItem.imgNumberImage.Height;

                tmp_back_name_width = backItem.imgNameImage.Width;
                tmp_back_name_height = backItem.imgNameImage.Height;
                tmp_back_name_margin = backItem.imgNameImage.Margin;

                tmp_back_number_margin = backItem.imgNumberImage.Margin;
            }
            // Likewise, when backItem has no image file, frontItem keeps its own layout.
            if (backItem.ImageFilePath == null)
            {
                tmp_front_number_width = frontItem.imgNumberImage.Width;
                tmp_front_number_height = frontItem.imgNumberImage.Height;

                tmp_front_name_width = frontItem.imgNameImage.Width;
                tmp_front_name_height = frontItem.imgNameImage.Height;
                tmp_front_name_margin = frontItem.imgNameImage.Margin;

                tmp_front_number_margin = frontItem.imgNumberImage.Margin;
            }

            // All four image sources are cleared before the number and name images are exchanged.
            backItem.imgNumberImage.Source = null;
            backItem.imgNameImage.Source = null;
            frontItem.imgNumberImage.Source = null;
            frontItem.imgNameImage.Source = null;

            replaceNumberImageAndNameImage(ref frontItem, ref backItem);

            // The saved layouts are applied after the exchange, replacing whatever sizes it left
            // behind.
            backItem.imgNameImage.Width = tmp_back_name_width;
            backItem.imgNameImage.Height = tmp_back_name_height;
            backItem.imgNameImage.Margin = tmp_back_name_margin;

            backItem.imgNumberImage.Width = tmp_back_number_width;
            backItem.imgNumberImage.Height = tmp_back_number_height;
            backItem.imgNumberImage.Margin = tmp_back_number_margin;

            frontItem.imgNameImage.Width = tmp_front_name_width;
            frontItem.imgNameImage.Height = tmp_front_name_height;
            frontItem.imgNameImage.Margin = tmp_front_name_margin;

            frontItem.imgNumberImage.Width = tmp_front_number_width;
            frontItem.imgNumberImage.Height = tmp_front_number_height;
            frontItem.imgNumberImage.Margin = tmp_front_number_margin;

            // Finishes with backItem as the two-page side and frontItem as the one-page side,
            // passing each control's own image file order number.
            replaceImageTumbnail(ref backItem, ref frontItem,
                                 backItem.ImageFileOrderNumber, frontItem.ImageFileOrderNumber,
                                 Definition.Enums.FrameLessSheetWherePage.twoPage, Definition.Enums.FrameLessSheetWherePage.onePage);
        }
    }
}
