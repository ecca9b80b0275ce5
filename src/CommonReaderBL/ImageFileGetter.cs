/*
 * Finds image files for a scan and turns them into image-file rows on a ScannedDataEntity. Files
 * are listed from a directory by each configured extension and collected in a four-column
 * DataTable. They are ranked by name with LogicalStringComparer and ordered by Sort_TargetFiles
 * according to the configured sort items. GetImageFiles runs the whole path and adds every new row
 * to the entity, while GetImageFile with a directory and GetImageFile_downloadSheet return only
 * the first path after sorting. The DataRowCollection overload and GetImageFileRow build rows
 * without adding them, and every row builder draws an order number from the entity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using Definition;
using static Definition.Enums;
using Core;

namespace CommonReaderBL
{
    /// <summary>
    /// オリジナル画像ファイル取得クラス
    /// </summary>
    public class ImageFileGetter
    {
        /// <summary>
        /// オリジナル画像ファイル取得クラスコンストラクタ
        /// </summary>
        public ImageFileGetter()
        {
        }

        /// <summary>
        /// オリジナル画像ファイルを取得し、
        /// 対象オリジナル画像ファイルデータを返す
        /// </summary>
        /// <param name="scannedDataEntity">スキャンデータ</param>
        /// <param name="readSettingEntity">読取設定</param>
        /// <returns>対象オリジナル画像ファイルデータ</returns>
        public DataRow[] GetImageFiles(ref ScannedDataEntity scannedDataEntity, ReadSettingEntity readSettingEntity)
        {
            // The watch directory comes from the settings here, while GetImageFile takes it as an
            // argument; the subfolder flag decides whether Directory.GetFiles descends into child
            // folders.
            string wDirPath = readSettingEntity.GetWatchDirectoryPath();
            string[] targetExtension = readSettingEntity.GetImageFileExtension();
            SearchOption searchOption;
            if (readSettingEntity.GetSearchesSubfolder())
            {
                searchOption = SearchOption.AllDirectories;
            }
            else
            {
                searchOption = SearchOption.TopDirectoryOnly;
            }

            // Working table shared by every lister and by Sort_TargetFiles. The column named after
            // ImageFilesSortItem.fileName holds an int rank, not the name, so the DataView sorts
            // by that rank; -1 is only a placeholder until ranks are assigned.
            DataTable srcTargetFiles = new DataTable();
            srcTargetFiles.Columns.Add("filePath", typeof(string));
            srcTargetFiles.Columns.Add("fileNameString", typeof(string));
            srcTargetFiles.Columns.Add(ImageFilesSortItem.lastWriteTime.ToString(), typeof(DateTime));
            srcTargetFiles.Columns.Add(ImageFilesSortItem.fileName.ToString(), typeof(int));

            HashSet<string> addedFilePaths = new HashSet<string>();
            foreach (string tExtension in targetExtension)
            {
                // Each extension becomes a wildcard pattern, so ".png" gives "*.png". If two
                // extensions match the same file, that file is listed only once.
                string extensionString = "*" + tExtension;
                string[] files = Directory.GetFiles(wDirPath, extensionString, searchOption);
                foreach (string file in files)
                {
                    FileInfo fInfo = new System.IO.FileInfo(file);
                    // HashSet.Add returns false when the full path is already present, so that row
                    // is skipped.
                    if (!addedFilePaths.Add(fInfo.FullName))
                        continue;
                    DataRow srcTargetFilesRow = srcTargetFiles.NewRow();
                    srcTargetFilesRow.SetField("filePath", fInfo.FullName);
                    srcTargetFilesRow.SetField("fileNameString", fInfo.Name);
                    srcTargetFilesRow.SetField(ImageFilesSortItem.lastWriteTime.ToString(), fInfo.LastWriteTime);
                    srcTargetFilesRow.SetField(ImageFilesSortItem.fileName.ToString(), -1);
                    srcTargetFiles.Rows.Add(srcTargetFilesRow);
                }
            }
            //ファイル名でソートするための番号 付与開始▼その１
            List<string> fileNameStringByLogicalNumberString = new List<string>();
            // Collects each distinct bare file name once. With subfolder search, equal names in
            // different folders share one rank and are then ordered by the secondary sort key.
            foreach (DataRow fileInfo in srcTargetFiles.Rows)
            {
                string fileNameString = fileInfo["fileNameString"].ToString();
                if (!fileNameStringByLogicalNumberString.Contains(fileNameString))
                {
                    fileNameStringByLogicalNumberString.Add(fileNameString);
                }
            }
            // Sorting the distinct names with LogicalStringComparer fixes the rank order. Contains
            // and IndexOf scan the list linearly, so the cost grows with the square of the file
            // count.
            fileNameStringByLogicalNumberString.Sort(new LogicalStringComparer());
            foreach (DataRow fileInfo in srcTargetFiles.Rows)
            {
                string fileNameString = fileInfo["fileNameString"].ToString();
                // A row's rank is the position of its name in the sorted list: for names sorted as
                // "a.png", "b.png", the rows get 0 and 1.
                fileInfo[ImageFilesSortItem.fileName.ToString()] = fileNameStringByLogicalNumberString.IndexOf(fileNameString);
            }
            //ファイル名でソートするための番号 付与終了▲その１
            if (srcTargetFiles.Rows.Count == 0)
                return null;

            // Reached only with at least one row, since an empty listing returns null above. The
            // sort returns a new table, which is why the variable is reassigned.
            srcTargetFiles = Sort_TargetFiles(srcTargetFiles, readSettingEntity);


            List<System.Data.DataRow> dropFilerows = new List<System.Data.DataRow>();
            foreach (DataRow fileInfo in srcTargetFiles.Rows)
            {
                // Rows are visited in sorted order, so order numbers are drawn from the entity in
                // that same order.
                FileInfo filePath = new System.IO.FileInfo(fileInfo.Field<string>("filePath"));

                //オリジナル画像行を新規に取得する
                System.Data.DataRow imageFileRow = scannedDataEntity.GetNewImageFileRow();


                // The entity hands out the number as an int, but the column is written as long.
                int autoNumber = scannedDataEntity.GenerateImageFileOrderNumber();
                imageFileRow.SetField<long>("imageFileOrderNumber", autoNumber);

                // Page, sheet, identifier, mode and error fields start at zero or empty. Only the
                // order number, the names and the sheet image type carry values at this point.
                imageFileRow.SetField<long>("scannedDataPageID", 0);
                imageFileRow.SetField<long>("sheetOrderNumber", 0);
                imageFileRow.SetField<long>("pageNumber", 0);
                imageFileRow.SetField<string>("identifierValue", "");
                imageFileRow.SetField<long>("readImageMode", 0);
                imageFileRow.SetField<long>("readErrorType", 0);
                // Both name columns get the bare file name without its folder, unlike
                // GetImageFileRow, which stores the path relative to the watch directory.
                imageFileRow.SetField<string>("originalFileName", filePath.Name);
                imageFileRow.SetField<string>("fileName", filePath.Name);
                imageFileRow.SetField<long>("sheetImageType", (long)sheetImageType.read);

                //オリジナル画像行をスキャンデータに追加する
                scannedDataEntity.AddImageFileRow(imageFileRow);
                // The returned array holds the same row objects that were just added to the
                // entity.
                dropFilerows.Add(imageFileRow);
            }
            return dropFilerows.ToArray();


        }
        /// <summary>
        /// オリジナル画像ファイルを取得し、
        /// 対象オリジナル画像ファイルデータを返す
        /// </summary>
        /// <param name="scannedDataEntity">スキャンデータ</param>
        /// <param name="readSettingEntity">読取設定</param>
        /// <returns>対象オリジナル画像ファイルデータ</returns>
        public string GetImageFile(ref ScannedDataEntity scannedDataEntity, ReadSettingEntity readSettingEntity, string watchDirectoryPath)
        {
            // Does the same listing and ranking as GetImageFiles, but over the given directory and
            // without removing paths found by more than one extension. Since only the first sorted
            // path is returned, such duplicates do not change the result.
            string[] targetExtension = readSettingEntity.GetImageFileExtension();
            SearchOption searchOption;
            if (readSettingEntity.GetSearchesSubfolder())
            {
                searchOption = SearchOption.AllDirectories;
            }
            else
            {
                searchOption = SearchOption.TopDirectoryOnly;
            }

            DataTable srcTargetFiles = new DataTable();
            srcTargetFiles.Columns.Add("filePath", typeof(string));
            srcTargetFiles.Columns.Add("fileNameString", typeof(string));
            srcTargetFiles.Columns.Add(ImageFilesSortItem.lastWriteTime.ToString(), typeof(DateTime));
            srcTargetFiles.Columns.Add(ImageFilesSortItem.fileName.ToString(), typeof(int));

            foreach (string tExtension in targetExtension)
            {
                string extensionString = "*" + tExtension;
                string[] files = Directory.GetFiles(watchDirectoryPath, extensionString, searchOption);
                foreach (string file in files)
                {
                    FileInfo fInfo = new System.IO.FileInfo(file);
                    DataRow srcTargetFilesRow = srcTargetFiles.NewRow();
                    srcTargetFilesRow.SetField("filePath", fInfo.FullName);
                    srcTargetFilesRow.SetField("fileNameString", fInfo.Name);
                    srcTargetFilesRow.SetField(ImageFilesSortItem.lastWriteTime.ToString(), fInfo.LastWriteTime);
                    srcTargetFilesRow.SetField(ImageFilesSortItem.fileName.ToString(), -1);
                    srcTargetFiles.Rows.Add(srcTargetFilesRow);
                }
            }
            //ファイル名でソートするための番号 付与開始▼その１
            List<string> fileNameStringByLogicalNumberString = new List<string>();
            foreach (DataRow fileInfo in srcTargetFiles.Rows)
            {
                string fileNameString = fileInfo["fileNameString"].ToString();
                if (!fileNameStringByLogicalNumberString.Contains(fileNameString))
                {
                    fileNameStringByLogicalNumberString.Add(fileNameString);
                }
            }
            fileNameStringByLogicalNumberString.Sort(new LogicalStringComparer());
            foreach (DataRow fileInfo in srcTargetFiles.Rows)
            {
                string fileNameString = fileInfo["fileNameString"].ToString();
                fileInfo[ImageFilesSortItem.fileName.ToString()] = fileNameStringByLogicalNumberString.IndexOf(fileNameString);
            }
            //ファイル名でソートするための番号 付与終了▲
            if (srcTargetFiles.Rows.Count == 0)
                return string.Empty;

            // With no files, string.Empty was returned above; this method creates no row on the
            // entity.
            srcTargetFiles = Sort_TargetFiles(srcTargetFiles, readSettingEntity);

            // The first row after sorting decides the result, for example the lowest rank when the
            // name is the leading ascending key.
            return srcTargetFiles.Rows[0].Field<string>("filePath");

        }



        /// <summary>
        /// Runs the same table, ranking and sort steps for one given file instead of a directory
        /// listing. With a single row the rank is 0, and the method returns that file's full path.
        /// </summary>
        public string GetImageFile_downloadSheet(ref ScannedDataEntity scannedDataEntity, ReadSettingEntity readSettingEntity, string filePath)
        {
            string[] targetExtension = readSettingEntity.GetImageFileExtension();
            SearchOption searchOption;
            searchOption = SearchOption.TopDirectoryOnly;

            DataTable srcTargetFiles = new DataTable();
            srcTargetFiles.Columns.Add("filePath", typeof(string));
            srcTargetFiles.Columns.Add("fileNameString", typeof(string));
            srcTargetFiles.Columns.Add(ImageFilesSortItem.lastWriteTime.ToString(), typeof(DateTime));
            srcTargetFiles.Columns.Add(ImageFilesSortItem.fileName.ToString(), typeof(int));

            // FileInfo resolves a relative filePath against the current directory, so the returned
            // path is fully qualified.
            FileInfo fInfo = new FileInfo(filePath);
            DataRow srcTargetFilesRow = srcTargetFiles.NewRow();
            srcTargetFilesRow.SetField("filePath", fInfo.FullName);
            srcTargetFilesRow.SetField("fileNameString", fInfo.Name);
            srcTargetFilesRow.SetField(ImageFilesSortItem.lastWriteTime.ToString(), fInfo.LastWriteTime);
            srcTargetFilesRow.SetField(ImageFilesSortItem.fileName.ToString(), -1);
            srcTargetFiles.Rows.Add(srcTargetFilesRow);

            //ファイル名でソートするための番号 付与開始
            List<string> fileNameStringByLogicalNumberString = new List<string>();
            foreach (DataRow fileInfo in srcTargetFiles.Rows)
            {
                string fileNameString = fileInfo["fileNameString"].ToString();
                if (!fileNameStringByLogicalNumberString.Contains(fileNameString))
                {
                    fileNameStringByLogicalNumberString.Add(fileNameString);
                }
            }
            fileNameStringByLogicalNumberString.Sort(new LogicalStringComparer());
            foreach (DataRow fileInfo in srcTargetFiles.Rows)
            {
                string fileNameString = fileInfo["fileNameString"].ToString();
                fileInfo[ImageFilesSortItem.fileName.ToString()] = fileNameStringByLogicalNumberString.IndexOf(fileNameString);
            }
            //ファイル名でソートするための番号 付与終了
            if (srcTargetFiles.Rows.Count == 0)
                return string.Empty;

            srcTargetFiles = Sort_TargetFiles(srcTargetFiles, readSettingEntity);

            return srcTargetFiles.Rows[0].Field<string>("filePath");

        }

        /// <summary>
        /// Builds a fresh row for each input row, copying only originalFileName and fileName. The
        /// new rows are not passed to AddImageFileRow here, even though each one has already drawn
        /// an order number from the entity.
        /// </summary>
        public List<DataRow> GetImageFile(DataRowCollection dataRows, ref ScannedDataEntity scannedDataEntity, ReadSettingEntity readSettingEntity)
        {

            List<DataRow> dropFilerows = new List<System.Data.DataRow>();
            foreach (DataRow row in dataRows)
            {
                //オリジナル画像行を新規に取得する
                System.Data.DataRow imageFileRow = scannedDataEntity.GetNewImageFileRow();


                int autoNumber = scannedDataEntity.GenerateImageFileOrderNumber();
                imageFileRow.SetField<long>("imageFileOrderNumber", autoNumber);

                imageFileRow.SetField<long>("scannedDataPageID", 0);
                imageFileRow.SetField<long>("sheetOrderNumber", 0);
                imageFileRow.SetField<long>("pageNumber", 0);
                imageFileRow.SetField<string>("identifierValue", "");
                imageFileRow.SetField<long>("readImageMode", 0);
                imageFileRow.SetField<long>("readErrorType", 0);
                imageFileRow.SetField<long>("sheetImageType", (long)sheetImageType.read);
                // The input rows must have originalFileName and fileName columns, or DataRow
                // throws; a DBNull value becomes an empty string through ToString.
                imageFileRow.SetField<string>("originalFileName", row["originalFileName"].ToString());
                imageFileRow.SetField<string>("fileName", row["fileName"].ToString());

                dropFilerows.Add(imageFileRow);
            }
            return dropFilerows;

        }
        /// <summary>
        /// Orders the working table by the configured sort items through a DataView and returns the
        /// result as a new table.
        /// </summary>
        public DataTable Sort_TargetFiles(DataTable srcTargetFiles, ReadSettingEntity readSettingEntity)
        {
            ImageFilesSortItem[] actualSortItems = readSettingEntity.GetImageFilesSortItems();

            //ソートされていない場合、ソートを設定
            if (actualSortItems.Length == 1)
            {
                List<ImageFilesSortItem> wList = new List<ImageFilesSortItem>();
                // A single configured key gets the other key appended as a tie-breaker:
                // [lastWriteTime] becomes lastWriteTime then fileName, and [fileName] becomes
                // fileName then lastWriteTime.
                switch (actualSortItems[0])
                {
                    case ImageFilesSortItem.fileName:
                        wList.Add(ImageFilesSortItem.fileName);
                        wList.Add(ImageFilesSortItem.lastWriteTime);
                        actualSortItems = wList.ToArray();
                        break;
                    case ImageFilesSortItem.lastWriteTime:
                        wList.Add(ImageFilesSortItem.lastWriteTime);
                        wList.Add(ImageFilesSortItem.fileName);
                        actualSortItems = wList.ToArray();
                        break;

                }
            }

            // Builds a DataView sort string from the enum member names, which match the column
            // names the callers created. Two keys give "lastWriteTime,fileName", sorted ascending
            // because no direction is given.
            string sortString = "";
            for (int i = 0; i < actualSortItems.Length; i++)
            {
                if (i > 0)
                    sortString += ",";

                switch (actualSortItems[i])
                {
                    case ImageFilesSortItem.fileName:
                        sortString += ImageFilesSortItem.fileName.ToString();
                        break;
                    case ImageFilesSortItem.lastWriteTime:
                        sortString += ImageFilesSortItem.lastWriteTime.ToString();
                        break;
                }
            }


            // The empty filter string keeps every current row.
            DataView srcTargetFilesView = new DataView(srcTargetFiles, "", sortString, DataViewRowState.CurrentRows);

            return srcTargetFilesView.ToTable();
        }

        /// <summary>
        /// Builds one row for a single file path, filled like the rows of GetImageFiles. It names
        /// the row by its path relative to the watch directory and returns it without adding it to
        /// the entity.
        /// </summary>
        public DataRow GetImageFileRow(string imageFilePath, ReadSettingEntity readSettingEntity, ref ScannedDataEntity scannedDataEntity, string watchDirectoryPath)
        {


            //オリジナル画像行を新規に取得する
            System.Data.DataRow imageFileRow = scannedDataEntity.GetNewImageFileRow();


            int autoNumber = scannedDataEntity.GenerateImageFileOrderNumber();
            imageFileRow.SetField<long>("imageFileOrderNumber", autoNumber);

            imageFileRow.SetField<long>("scannedDataPageID", 0);
            imageFileRow.SetField<long>("sheetOrderNumber", 0);
            imageFileRow.SetField<long>("pageNumber", 0);
            imageFileRow.SetField<string>("identifierValue", "");
            imageFileRow.SetField<long>("readImageMode", 0);
            imageFileRow.SetField<long>("readErrorType", 0);
            imageFileRow.SetField<long>("sheetImageType", (long)sheetImageType.read);


            // Assumes imageFilePath begins with watchDirectoryPath, strips that many characters,
            // then drops one leading separator. With \ as separator, watch directory "in" and path
            // "in\sub\a.png" give "\sub\a.png" and then "sub\a.png". A path no longer than the
            // directory makes Remove or Substring throw.
            string relativePath = imageFilePath.Remove(0, watchDirectoryPath.Length);
            if (relativePath.Substring(0, Path.DirectorySeparatorChar.ToString().Length) == Path.DirectorySeparatorChar.ToString())
            {
                // Only one character is removed: AltDirectorySeparatorChar is a single char, so
                // its string length is 1, the same as the separator checked above.
                relativePath = relativePath.Remove(0, Path.AltDirectorySeparatorChar.ToString().Length);
            }

            imageFileRow.SetField<string>("originalFileName", relativePath);
            imageFileRow.SetField<string>("fileName", relativePath);

            return imageFileRow;
        }

    }
}
