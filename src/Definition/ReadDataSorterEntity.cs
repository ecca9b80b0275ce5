/*
 * Moves scanned answer-sheet read data from a source data unit to destination data units, using
 * ScannedDataDAO updates and moves of the image files on disk. Each ChangeReadData variant picks
 * image rows, either from an explicit list of order numbers or by subject value and sheet type. It
 * then re-parents their option values to the destination ID, links images and mark cell groups to
 * destination pages with the same identifier value and sheet type, and moves each image into the
 * destination's Image folder, recording the new name. The _NotCopy variants skip page and group
 * matching and instead renumber sheet order after the destination's current maximum. Two further
 * methods copy option values for a list of sheet types from a parent ID to a test ID.
 */
using CommonXDAO;
using Core;
using static Core.BaseDAO;
using Definition;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Definition
{
    /// <summary>
    /// 受験データソーター用処理
    /// </summary>
    public class ReadDataSorterEntity
    {
        /// <summary>
        /// 読取データ変換処理
        /// </summary>
        /// <returns></returns>
        public static bool ChangeReadData(List<long> imageOrderNumberList, long sourceID, long destID, ScannedDataEntityUseDataUnit sourceScannedDataEntity, ScannedDataEntityUseDataUnit destScannedDataEntity, ref DataTable optionValueTable, string connectionString, DBType targetDBType, string srcImageFileSaveDirectoryPath, string destImageFileSaveDirectoryPath)
        {
            // Destination pages are loaded once, before any update, so every match below uses the
            // destination state as it was on entry.
            var destDataRows = destScannedDataEntity.GetScannedDataPages();
            var destSheetOrderNumber = destScannedDataEntity.GenerateSheetOrderNumber();

            // Source pages are searched by scannedDataPageID for each image, to find the sheet
            // type of the page the image came from.
            var sourceDataRows = sourceScannedDataEntity.GetScannedDataPages();
            // The DAO is disposed when the block ends, whether the loop completes or throws part
            // way, leaving earlier updates in place.
            using (var scannedDataDAO = new ScannedDataDAO(connectionString, targetDBType))
            {
                var sheetOrderNumberMax = scannedDataDAO.GetsheetOrderNumberMax(destID);
                foreach (var imageFileOrderNumber in imageOrderNumberList)
                {
                    // The image row supplies the identifier value, page ID and file name used in
                    // the rest of this iteration.
                    var imageFileRow = sourceScannedDataEntity.GetImageFileRow((int)imageFileOrderNumber);
                    // This is the image's own imageFileOrderNumber; it is the key that later
                    // selects the source cell rows.
                    var sheetOrderNumber = imageFileRow.Field<long>("imageFileOrderNumber");
                    var identifierValue = imageFileRow.Field<string>("identifierValue");
                    var srcSheetPageID = (int)imageFileRow.Field<long>("scannedDataPageID");
                    // The sheet type is read from the first match, so the image's page ID must
                    // exist among the source pages; an empty result makes the [0] index below
                    // throw.
                    var srcDataRow = sourceDataRows.AsEnumerable().Where(page => page.Field<long>("scannedDataPageID") == srcSheetPageID).ToArray();

                    // These four updates move option values keyed by sourceID and this order
                    // number over to destID; they run before the page match, so they happen even
                    // when no destination page matches.
                    scannedDataDAO.UpdateOptionValueToParentID(sourceID, imageFileOrderNumber, destID);
                    scannedDataDAO.UpdateOptionValueThreSholdToImageFileOrderNumber(sourceID, imageFileOrderNumber, destID);
                    scannedDataDAO.UpdateOptionValueThreSholdAnyTypeToImageFileOrderNumber(sourceID, imageFileOrderNumber, destID);
                    scannedDataDAO.UpdateOptionValueToUnitValueToImageFileOrderNumber(sourceID, imageFileOrderNumber, destID);

                    //対象データで取得した入力解答用紙シート番号を使ってConvert対象の入力解答用紙シートの入力解答用紙ページIDを取得
                    var sheetType = srcDataRow[0].Field<string>("sheetType");
                    // A destination page matches only when both identifier value and sheet type
                    // equal the source image's, e.g. identifier "A1" on type "X" pairs only with
                    // destination pages carrying "A1" and "X".
                    var targetPageRows = destDataRows.AsEnumerable().Where(page => page.Field<string>("identifierValue") == identifierValue && page.Field<string>("sheetType") == sheetType).ToArray();
                    // With no match the group remap is skipped, but the option values above and
                    // the file move below still happen.
                    if (targetPageRows.Count() > 0)
                    {
                        foreach (var targetRow in targetPageRows)
                        {
                            // Each matching page is applied by its page number, so destID's images
                            // on that page number are pointed at that page's ID.
                            scannedDataDAO.UpdateImageFileScannedDataPageIDFromPageNumber(destID, targetRow.Field<long>("pageNumber"), targetRow.Field<long>("scannedDataPageID"));
                        }
                        // Only the first matching page's groups are used for the cell remap, even
                        // when several pages match.
                        var destScannedDataID = (int)targetPageRows[0].Field<long>("scannedDataPageID");
                        var destGroups = destScannedDataEntity.GetGroups(destScannedDataID);

                        //マーク一覧データを取得しデータ更新を行う
                        var srcGroups = sourceScannedDataEntity.GetScannedDataCellRows(sheetOrderNumber);

                        // Passes the destination groups, this image's order number and its source
                        // cell rows, with "groupID" as the column name.
                        scannedDataDAO.UpdateScannedDataCell_GroupID_many(destGroups, sheetOrderNumber, srcGroups, "groupID");
                    }

                    //画像ファイルをザ所定のフォルダに保存する
                    var srcImageDirPath = Path.Combine(srcImageFileSaveDirectoryPath, "Image");
                    var srcImageFilePath = Path.Combine(srcImageDirPath, imageFileRow.Field<string>("fileName"));
                    // A missing source file is skipped without error; the database changes already
                    // made for this image stay.
                    if (File.Exists(srcImageFilePath))
                    {
                        var destImageDirPath = Path.Combine(destImageFileSaveDirectoryPath, "Image");
                        if (!Directory.Exists(destImageDirPath))
                        {
                            // The Image subfolder is created on demand so the move never targets a
                            // missing directory.
                            Directory.CreateDirectory(destImageDirPath);
                        }
                        FileControler fileMoveControler = new FileControler();
                        // Only the file-name part of the path MoveFile returns is stored, keyed by
                        // the image order number.
                        var destImageFilePath = Path.GetFileName(fileMoveControler.MoveFile(srcImageFilePath, destImageDirPath, false));
                        scannedDataDAO.UpdateImageFileName(destImageFilePath, imageFileOrderNumber);
                    }
                }
            }


            // True is returned once the loop ends; failures reach the caller only as exceptions.
            return true;

        }

        /// <summary>
        /// 教科ごとの読取データ変換
        /// </summary>
        /// <param name="sourceID"></param>
        /// <param name="destID"></param>
        /// <param name="sourceScannedDataEntity"></param>
        /// <param name="destScannedDataEntity"></param>
        /// <param name="optionValueTable"></param>
        /// <param name="connectionString"></param>
        /// <param name="targetDBType"></param>
        /// <param name="srcImageFileSaveDirectoryPath"></param>
        /// <param name="destImageFileSaveDirectoryPath"></param>
        /// <param name="sheetTypeArray"></param>
        /// <param name="subjectValue"></param>
        /// <returns></returns>
        public static bool ChangeReadData2(long sourceID, long destID, ScannedDataEntityUseDataUnit sourceScannedDataEntity, ScannedDataEntityUseDataUnit destScannedDataEntity, ref DataTable optionValueTable, string connectionString, DBType targetDBType, string srcImageFileSaveDirectoryPath, string destImageFileSaveDirectoryPath, string[] sheetTypeArray, string subjectValue)
        {
            // Works per sheet type for one subject value instead of from an explicit list, and
            // also renumbers sheet order in destID.
            var destDataRows = destScannedDataEntity.GetScannedDataPages();
            var sourceDataRows = sourceScannedDataEntity.GetScannedDataPages();
            using (var scannedDataDAO = new ScannedDataDAO(connectionString, targetDBType))
            {
                //対象の科目の読取データを配置転換
                foreach (var sheetType in sheetTypeArray)
                {
                    //科目の画像を取得
                    var dt = scannedDataDAO.GetImageFile_SubjectValue(sourceID, sheetType, subjectValue);
                    // Sheet types with no images for the subject are skipped, leaving their option
                    // values in sourceID.
                    if (dt.Rows.Count > 0)
                    {
                        //科目値の配置を変える
                        scannedDataDAO.UpdateOptionValueToParentID_SubjectValue(sourceID, sheetType, destID, subjectValue);
                        scannedDataDAO.UpdateOptionValueThreShold_SubjectValue(sourceID, sheetType, destID, subjectValue);
                        scannedDataDAO.UpdateOptionValueThreSholdAnyType_SubjectValue(sourceID, sheetType, destID, subjectValue);
                        scannedDataDAO.UpdateOptionValueToUnitValue_subjectValue(sourceID, sheetType, destID, subjectValue);

                        // The new order starts one past the destination's current maximum, e.g. a
                        // max of 3 gives 4 for the first page-1 sheet.
                        int sheetOrderNumberMax = scannedDataDAO.GetsheetOrderNumberMax(destID) + 1;
                        // If GetsheetOrderNumberMax returns 3, sheetOrderNumberMax is 4 and this
                        // counter starts at 3; the first page-1 row raises it to 4, and rows with
                        // other page numbers keep 4 until the next page-1 row gives 5.
                        var sheetOrderNumber = sheetOrderNumberMax - 1;
                        // Rows are handled in the order the DAO returns them; renumbering gives a
                        // sheet's later pages the right number only when its page-1 row comes
                        // first.
                        foreach (DataRow dr in dt.Rows)
                        {
                            //ソート後のシート順
                            var imageFileOrderNumber = dr.Field<long>("imageFileOrderNumber");

                            //科目初回読取
                            var identifierValue = dr.Field<string>("identifierValue");
                            // Same match rule as in ChangeReadData, using the loop's sheet type
                            // instead of one read from a source page.
                            var targetPageRows = destDataRows.AsEnumerable().Where(page => page.Field<string>("identifierValue") == identifierValue && page.Field<string>("sheetType") == sheetType).ToArray();
                            if (targetPageRows.Count() > 0)
                            {
                                foreach (var targetRow in targetPageRows)
                                {
                                    scannedDataDAO.UpdateImageFileScannedDataPageIDFromPageNumber(destID, targetRow.Field<long>("pageNumber"), targetRow.Field<long>("scannedDataPageID"));
                                }
                                var destScannedDataID = (int)targetPageRows[0].Field<long>("scannedDataPageID");
                                var destGroups = destScannedDataEntity.GetGroups(destScannedDataID);

                                //マーク一覧データを取得しデータ更新を行う
                                var srcGroups = sourceScannedDataEntity.GetScannedDataCellRows(imageFileOrderNumber);

                                scannedDataDAO.UpdateScannedDataCell_GroupID_many(destGroups, imageFileOrderNumber, srcGroups, "groupID");
                            }

                            // When the destination max is 0, sheetOrderNumberMax is 1 and this
                            // block is skipped, so the images keep their existing sheet order
                            // numbers.
                            if (sheetOrderNumberMax > 1)
                            {
                                //科目２回目以降（入力補助）
                                if (dr.Field<long>("pageNumber") == 1)
                                {
                                    sheetOrderNumber++;

                                }
                                // Every row, not only page 1, gets the current counter, so all
                                // pages of one sheet share a number.
                                scannedDataDAO.UpdateImageFileSheetOrderNumber(sheetOrderNumber, dr.Field<long>("imageFileOrderNumber"));
                            }

                            //画像ファイルをザ所定のフォルダに保存する
                            var srcImageDirPath = Path.Combine(srcImageFileSaveDirectoryPath, "Image");
                            var srcImageFilePath = Path.Combine(srcImageDirPath, dr.Field<string>("fileName"));
                            // A missing file only skips the move and rename; the renumbering above
                            // has already been written.
                            if (File.Exists(srcImageFilePath))
                            {
                                var destImageDirPath = Path.Combine(destImageFileSaveDirectoryPath, "Image");
                                if (!Directory.Exists(destImageDirPath))
                                {
                                    Directory.CreateDirectory(destImageDirPath);
                                }
                                FileControler fileMoveControler = new FileControler();
                                // The stored name comes from the path MoveFile returns, keyed by
                                // this row's order number.
                                var destImageFilePath = Path.GetFileName(fileMoveControler.MoveFile(srcImageFilePath, destImageDirPath, false));
                                scannedDataDAO.UpdateImageFileName(destImageFilePath, dr.Field<long>("imageFileOrderNumber"));
                            }
                        }
                    }
                }
            }

            return true;

        }



        /// <summary>
        /// 科目別読取データファイリング処理
        /// </summary>
        /// <param name="dataunitEntity"></param>
        /// <param name="examID"></param>
        /// <param name="sourceID"></param>
        /// <param name="sourceScannedDataEntity"></param>
        /// <param name="optionValueTable"></param>
        /// <param name="connectionString"></param>
        /// <param name="targetDBType"></param>
        /// <param name="srcImageFileSaveDirectoryPath"></param>
        /// <param name="imageFileDirPath"></param>
        /// <returns></returns>
        public static bool ChangeReadData3(DataunitEntity dataunitEntity, long examID, long sourceID, ScannedDataEntityUseDataUnit sourceScannedDataEntity, ref DataTable optionValueTable, string connectionString, DBType targetDBType, string srcImageFileSaveDirectoryPath, string imageFileDirPath)
        {
            // For each child data unit of examID, reads its subject and sheet type and applies the
            // same per-sheet-type logic as ChangeReadData2, but into an image folder of its own
            // for each destination ID.
            using (var scannedDataDAO = new ScannedDataDAO(connectionString, targetDBType))
            {
                //対象の科目を取得
                foreach (var destID in dataunitEntity.GetChildDataunitIdList(examID))
                {
                    //科目を取得
                    var subjectValue = dataunitEntity.GetOptionValue(destID, "科目");
                    // Subject and sheet type come from the child's option values named "科目" and
                    // "sheetType".
                    var sheetType = dataunitEntity.GetOptionValue(destID, "sheetType");

                    string[] sheetTypeArray = new string[0];
                    // "SN-0431" is expanded to its L and R sheet types, each processed in turn;
                    // any other value is used as it is.
                    if (sheetType == "SN-0431")
                    {
                        sheetTypeArray = new string[] { "SN-0431L", "SN-0431R" };
                    }
                    else
                    {
                        sheetTypeArray = new string[] { sheetType };
                    }

                    // A destination entity is built for each child, so page and group matching
                    // uses that child's own pages.
                    var destScannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connectionString, destID, targetDBType);
                    var destDataRows = destScannedDataEntity.GetScannedDataPages();

                    var sourceDataRows = sourceScannedDataEntity.GetScannedDataPages();


                    foreach (var item in sheetTypeArray)
                    {
                        //対象の科目の画像を取得
                        var dt = scannedDataDAO.GetImageFile_SubjectValue(sourceID, item, subjectValue);
                        if (dt.Rows.Count > 0)
                        {
                            //科目値の配置を変える
                            scannedDataDAO.UpdateOptionValueToParentID_SubjectValue(sourceID, item, destID, subjectValue);
                            scannedDataDAO.UpdateOptionValueThreShold_SubjectValue(sourceID, item, destID, subjectValue);
                            scannedDataDAO.UpdateOptionValueThreSholdAnyType_SubjectValue(sourceID, item, destID, subjectValue);
                            scannedDataDAO.UpdateOptionValueToUnitValue_subjectValue(sourceID, item, destID, subjectValue);


                            //画像フォルダがなければ作成
                            var imageDirPath = Path.Combine(imageFileDirPath, destID.ToString(), "Image");
                            // The folder is imageFileDirPath/destID/Image, e.g. destID 12 gives
                            // imageFileDirPath/12/Image, and it exists before any file is moved.
                            if (!Directory.Exists(imageDirPath))
                            {
                                Directory.CreateDirectory(imageDirPath);
                            }

                            // Read after the option-value updates and once per sheet type, so the
                            // L and R passes of one child each number on from the maximum current
                            // at that time.
                            int sheetOrderNumberMax = scannedDataDAO.GetsheetOrderNumberMax(destID) + 1;
                            var sheetOrderNumber = sheetOrderNumberMax - 1;
                            foreach (DataRow dr in dt.Rows)
                            {
                                //ソート後のシート順
                                var imageFileOrderNumber = dr.Field<long>("imageFileOrderNumber");

                                //科目初回読取
                                var identifierValue = dr.Field<string>("identifierValue");
                                var targetPageRows = destDataRows.AsEnumerable().Where(page => page.Field<string>("identifierValue") == identifierValue && page.Field<string>("sheetType") == item).ToArray();
                                if (targetPageRows.Count() > 0)
                                {
                                    foreach (var targetRow in targetPageRows)
                                    {
                                        scannedDataDAO.UpdateImageFileScannedDataPageIDFromPageNumber(destID, targetRow.Field<long>("pageNumber"), targetRow.Field<long>("scannedDataPageID"));
                                    }
                                    var destScannedDataID = (int)targetPageRows[0].Field<long>("scannedDataPageID");
                                    var destGroups = destScannedDataEntity.GetGroups(destScannedDataID);

                                    //マーク一覧データを取得しデータ更新を行う
                                    var srcGroups = sourceScannedDataEntity.GetScannedDataCellRows(imageFileOrderNumber);

                                    scannedDataDAO.UpdateScannedDataCell_GroupID_many(destGroups, imageFileOrderNumber, srcGroups, "groupID");
                                }

                                // Same guard as ChangeReadData2: a destination whose max is 0
                                // keeps the images' existing order numbers.
                                if (sheetOrderNumberMax > 1)
                                {
                                    //科目２回目以降（入力補助）
                                    if (dr.Field<long>("pageNumber") == 1)
                                    {
                                        sheetOrderNumber++;

                                    }
                                    scannedDataDAO.UpdateImageFileSheetOrderNumber(sheetOrderNumber, dr.Field<long>("imageFileOrderNumber"));
                                }

                                //画像ファイルをザ所定のフォルダに保存する
                                var srcImageDirPath = Path.Combine(srcImageFileSaveDirectoryPath, "Image");
                                var srcImageFilePath = Path.Combine(srcImageDirPath, dr.Field<string>("fileName"));
                                // Files are moved into the per-destination folder created above,
                                // and the new name is recorded by order number.
                                if (File.Exists(srcImageFilePath))
                                {
                                    FileControler fileMoveControler = new FileControler();
                                    var destImageFilePath = Path.GetFileName(fileMoveControler.MoveFile(srcImageFilePath, imageDirPath, false));
                                    scannedDataDAO.UpdateImageFileName(destImageFilePath, dr.Field<long>("imageFileOrderNumber"));
                                }
                            }
                        }
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// For each child data unit of sourceID itself, reads subject and sheet type and passes
        /// them to changeTargetReadData with one shared DAO; no page or group matching is done.
        /// </summary>
        public static bool ChangeReadData_NotCopy(DataunitEntity dataunitEntity, long sourceID, string connectionString, DBType targetDBType, string srcImageFileSaveDirectoryPath, string imageFileDirPath)
        {
            using (var scannedDataDAO = new ScannedDataDAO(connectionString, targetDBType))
            {
                //対象の科目を取得
                foreach (var destID in dataunitEntity.GetChildDataunitIdList(sourceID))
                {
                    //科目を取得
                    var subjectValue = dataunitEntity.GetOptionValue(destID, "科目");

                    //対象の解答用紙シート番号を取得 (複数種入の場合Array)
                    var sheetType = dataunitEntity.GetOptionValue(destID, "sheetType");


                    string[] sheetTypeArray = new string[0];
                    // Same expansion as in ChangeReadData3: "SN-0431" becomes its L and R types.
                    if (sheetType == "SN-0431")
                    {
                        sheetTypeArray = new string[] { "SN-0431L", "SN-0431R" };
                    }
                    else
                    {
                        sheetTypeArray = new string[] { sheetType };
                    }

                    // Every child is handled with the same DAO instance, opened once for the whole
                    // loop.
                    changeTargetReadData(scannedDataDAO, sheetTypeArray, sourceID, destID, subjectValue, srcImageFileSaveDirectoryPath, imageFileDirPath);
                }
            }
            return true;
        }
        /// <summary>
        /// For each sheet type that has images for the subject in sourceID, moves option values to
        /// destID, renumbers sheet order after destID's current maximum, and moves the image files
        /// into imageFileDirPath/destID/Image.
        /// </summary>
        public static void changeTargetReadData(ScannedDataDAO dao,string[] sheetTypeArray,long sourceID,long destID, string subjectValue, string srcImageFileSaveDirectoryPath, string imageFileDirPath)
        {
            foreach (var sheetType in sheetTypeArray)
            {
                //科目の画像を取得
                var dt = dao.GetImageFile_SubjectValue(sourceID, sheetType, subjectValue);
                if (dt.Rows.Count > 0)
                {
                    // The max is read before the updates, and there is no >1 guard as in
                    // ChangeReadData2, so renumbering always runs: with max 0 the first page-1 row
                    // gets 1.
                    int sheetOrderNumberMax = dao.GetsheetOrderNumberMax(destID);

                    //科目値の配置を変える
                    dao.UpdateOptionValueToParentID_SubjectValue(sourceID,sheetType, destID, subjectValue);
                    dao.UpdateOptionValueThreShold_SubjectValue(sourceID, sheetType, destID, subjectValue);
                    dao.UpdateOptionValueThreSholdAnyType_SubjectValue(sourceID, sheetType, destID, subjectValue);
                    dao.UpdateOptionValueToUnitValue_subjectValue(sourceID, sheetType, destID, subjectValue);

                    //画像フォルダがなければ作成
                    var imageDirPath = Path.Combine(imageFileDirPath, destID.ToString(), "Image");
                    if (!Directory.Exists(imageDirPath))
                    {
                        Directory.CreateDirectory(imageDirPath);
                    }

                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each page-1 row starts a new sheet, e.g. after max 5, rows with page
                        // numbers 1,2,1,2 get 6,6,7,7.
                        if (dr.Field<long>("pageNumber") == 1)
                        {
                            sheetOrderNumberMax++;

                        }
                        // Written for every row so all pages of a sheet share the number; the row
                        // order from the DAO decides the grouping.
                        dao.UpdateImageFileSheetOrderNumber(sheetOrderNumberMax, dr.Field<long>("imageFileOrderNumber"));

                        //画像ファイルをザ所定のフォルダに保存する
                        var srcImageDirPath = Path.Combine(srcImageFileSaveDirectoryPath, "Image");
                        var srcImageFilePath = Path.Combine(srcImageDirPath, dr.Field<string>("fileName"));
                        // A missing source file leaves the renumbering and option-value moves in
                        // place and only skips the move.
                        if (File.Exists(srcImageFilePath))
                        {
                            FileControler fileMoveControler = new FileControler();
                            var destImageFilePath = Path.GetFileName(fileMoveControler.MoveFile(srcImageFilePath, imageDirPath, false));
                            dao.UpdateImageFileName(destImageFilePath, dr.Field<long>("imageFileOrderNumber"));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 読取データ変換処理 （コピー機能の無いもの）
        /// </summary>
        /// <returns></returns>
        public static bool ChangeReadData_NotCopy_TargetImageFileOrderNumber(List<long> imageOrderNumberList, long sourceID, long destID, ScannedDataEntityUseDataUnit sourceScannedDataEntity, string connectionString, DBType targetDBType, string srcImageFileSaveDirectoryPath, string destImageFileSaveDirectoryPath)
        {
            // Takes explicit image order numbers like ChangeReadData, but renumbers sheet order
            // instead of matching destination pages.
            using (var scannedDataDAO = new ScannedDataDAO(connectionString, targetDBType))
            {
                // The counter starts at the destination's current maximum; each page-1 image
                // increments it before it is assigned.
                var sheetOrderNumberMax = scannedDataDAO.GetsheetOrderNumberMax(destID);
                foreach (var imageFileOrderNumber in imageOrderNumberList)
                {
                    // The order number is cast to int for the lookup; the row supplies the page
                    // number and file name.
                    var imageFileRow = sourceScannedDataEntity.GetImageFileRow((int)imageFileOrderNumber);

                    // These option-value moves happen for every listed image before its
                    // renumbering and file move.
                    scannedDataDAO.UpdateOptionValueToParentID(sourceID, imageFileOrderNumber, destID);
                    scannedDataDAO.UpdateOptionValueThreSholdToImageFileOrderNumber(sourceID, imageFileOrderNumber, destID);
                    scannedDataDAO.UpdateOptionValueThreSholdAnyTypeToImageFileOrderNumber(sourceID, imageFileOrderNumber, destID);
                    scannedDataDAO.UpdateOptionValueToUnitValueToImageFileOrderNumber(sourceID, imageFileOrderNumber, destID);

                    // The list order decides numbering: a page-1 image must come before the other
                    // pages of its sheet, or those pages take the previous sheet's number.
                    if (imageFileRow.Field<long>("pageNumber") == 1)
                    {
                        sheetOrderNumberMax++;

                    }
                    scannedDataDAO.UpdateImageFileSheetOrderNumber(sheetOrderNumberMax, imageFileRow.Field<long>("imageFileOrderNumber"));

                    //画像ファイルをザ所定のフォルダに保存する
                    var srcImageDirPath = Path.Combine(srcImageFileSaveDirectoryPath, "Image");
                    var srcImageFilePath = Path.Combine(srcImageDirPath, imageFileRow.Field<string>("fileName"));
                    if (File.Exists(srcImageFilePath))
                    {
                        FileControler fileMoveControler = new FileControler();

                        // The destination Image folder is created only when a source file exists
                        // to move into it.
                        var destImageDirPath = Path.Combine(destImageFileSaveDirectoryPath, "Image");
                        if (!Directory.Exists(destImageDirPath))
                        {
                            Directory.CreateDirectory(destImageDirPath);
                        }
                        var destImageFilePath = Path.GetFileName(fileMoveControler.MoveFile(srcImageFilePath, destImageDirPath, false));
                        scannedDataDAO.UpdateImageFileName(destImageFilePath, imageFileRow.Field<long>("imageFileOrderNumber"));
                    }
                }
            }
            // True is returned once every listed image is handled; errors reach the caller as
            // exceptions.
            return true;

        }


        /// <summary>
        /// （複数マークシート解答区分種類処理）
        /// 専用ソート
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="targetDBType"></param>
        /// <param name="parentID"></param>
        /// <param name="testID"></param>
        /// <param name="sheetTypeArray"></param>
        public static void sortSheetSettingSort_NotCopy(string connectionString, DBType targetDBType, long parentID, long testID, string[] sheetTypeArray)
        {

            // For each sheet type, reads parentID's option values from three sources (scanned data
            // pages, correct groups, column errors) and inserts each set for testID; both IDs are
            // passed to the DAO as strings.
            using (var scannedDataDAO = new ScannedDataDAO(connectionString, targetDBType))
            {
                //対象の科目を取得

                foreach (var item in sheetTypeArray)
                {
                    var ssd = scannedDataDAO.GetOptionValueFromScannedDataPage(parentID.ToString(), item);
                    var cg = scannedDataDAO.GetOptionValueFromCorrectGroup(parentID.ToString(), item);
                    var ce = scannedDataDAO.GetOptionValueFromColumnError(parentID.ToString(), item);

                    // The three inserts run in this order for each sheet type, with all three
                    // reads done first.
                    scannedDataDAO.InsertOptionValueTargetExist(ssd, testID.ToString());
                    scannedDataDAO.InsertOptionValueTargetExist(cg, testID.ToString());
                    scannedDataDAO.InsertOptionValueTargetExist(ce, testID.ToString());
                }
            }
        }
        /// <summary>
        /// Makes the same DAO calls in the same order as sortSheetSettingSort_NotCopy, copying
        /// option values for each sheet type from parentID to testID.
        /// </summary>
        public static void getImage(string connectionString,DBType targetDBType,long parentID,long testID,string[] sheetTypeArray)
        {
            using (var scannedDataDAO = new ScannedDataDAO(connectionString, targetDBType))
            {
                //対象の科目を取得

                foreach (var item in sheetTypeArray)
                {
                    var ssd = scannedDataDAO.GetOptionValueFromScannedDataPage(parentID.ToString(), item);
                    var cg = scannedDataDAO.GetOptionValueFromCorrectGroup(parentID.ToString(), item);
                    var ce = scannedDataDAO.GetOptionValueFromColumnError(parentID.ToString(), item);

                    scannedDataDAO.InsertOptionValueTargetExist(ssd, testID.ToString());
                    scannedDataDAO.InsertOptionValueTargetExist(cg, testID.ToString());
                    scannedDataDAO.InsertOptionValueTargetExist(ce, testID.ToString());
                }
            }
        }
    }
}
