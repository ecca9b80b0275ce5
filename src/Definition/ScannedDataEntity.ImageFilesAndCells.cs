/*
 * Reads and edits the in-memory tables of scannedDataSet: image files, scanned cells, groups,
 * image adjust points, column errors and their options. Rows are added in two steps: a
 * GetNew...Row call builds a row with the table's schema, the caller fills it, and the matching
 * Add...Row call attaches it. Cell lookups by sheet and display column go through
 * scannedDataCellDict rather than the table, so a cell added here must be added through
 * AddScannedDataCellRow before the by-sheet-and-column methods can find it. Image file numbers
 * come from the counter in maxIdNumbers; sheet numbers and column error IDs are worked out from
 * the largest value already in the table.
 */
using System.Data;
using System.Linq;

namespace Definition
{
    public partial class ScannedDataEntity : IGettableNumberSetting
    {
        /// <summary>
        /// すべてのシートの順序番号を問い合わせます。
        /// </summary>
        public int[] GetSheetOrderNumbers()
        {
            // Keeps only image rows with no read error whose sheetImageType equals the read value,
            // sorted by sheet number; a sheet with several such image rows yields its number
            // several times before Distinct.
            var queryAllSheet =
                from imgFile in scannedDataSet.Tables["ImageFile"].AsEnumerable()
                where imgFile.Field<long>("readErrorType") == (long)Enums.ReadErrorType.NoError && imgFile.Field<long>("sheetImageType") == (int)Enums.sheetImageType.read
                orderby imgFile.Field<long>("sheetOrderNumber")
                select (int)imgFile.Field<long>("sheetOrderNumber");
            // Distinct keeps the first occurrence in source order, so the sorted order survives;
            // for example, sheet numbers 3, 1, 3, 2 come back as 1, 2, 3.
            return queryAllSheet.Distinct().ToArray();
        }

        public int[] GetSheetOrderNumbersAns()
        {
            // Same query as GetSheetOrderNumbers except the image type is compared with the
            // literal 5 instead of the read enum value.
            var queryAllSheet =
                from imgFile in scannedDataSet.Tables["ImageFile"].AsEnumerable()
                where imgFile.Field<long>("readErrorType") == (long)Enums.ReadErrorType.NoError && imgFile.Field<long>("sheetImageType") == 5
                orderby imgFile.Field<long>("sheetOrderNumber")
                select (int)imgFile.Field<long>("sheetOrderNumber");
            return queryAllSheet.Distinct().ToArray();
        }

        public System.Data.DataRow GetImageFile(int imageFileOrderNumber)
        {
            // Builds a DataTable.Select filter expression from the number; the value is an int, so
            // the expression is always a plain numeric comparison.
            string where = "imageFileOrderNumber = " + imageFileOrderNumber.ToString();
            System.Data.DataRow[] rows = scannedDataSet.Tables["ImageFile"].Select(where);
            // Returns null when no row matches; if several match, the first one Select returns is
            // used.
            if (rows.Length == 0) return null;
            else return rows.First<System.Data.DataRow>();
        }

        /// <summary>
        /// エラーのないImageFileを取得します。
        /// </summary>
        public System.Data.DataRow GetNoReadErrorImageFile(int imageFileOrderNumber)
        {
            var noReadErrorRows =
                from rows in scannedDataSet.Tables["ImageFile"].AsEnumerable()
                where rows.Field<long>("imageFileOrderNumber") == imageFileOrderNumber && rows.Field<long>("readErrorType") == (long)Enums.ReadErrorType.NoError
                select rows;

            // DefaultIfEmpty(null) makes First return null instead of throwing when no error-free
            // row has this number.
            return noReadErrorRows.DefaultIfEmpty(null).First();
        }

        /// <summary>
        /// 新しいImageFileのDataRowを生成します。
        /// </summary>
        public System.Data.DataRow GetNewImageFileRow()
        {
            // The new row has the ImageFile schema but is not yet in the table; it only shows up
            // in the queries here after AddImageFileRow.
            return scannedDataSet.Tables["ImageFile"].NewRow();
        }

        /// <summary>
        /// 指定行をImageFileに追加します。
        /// </summary>
        public virtual void AddImageFileRow(System.Data.DataRow row)
        {
            // DataRowCollection.Add throws if the row already belongs to a table or breaks a
            // constraint on the table.
            scannedDataSet.Tables["ImageFile"].Rows.Add(row);
        }

        /// <summary>
        /// 指定されたImageFileOrderNumberのIMAGEFILE行を返却します。
        /// </summary>
        public System.Data.DataRow GetImageFileRow(int imageFileOrderNumber)
        {
            var imageFiles =
                from imgFile in scannedDataSet.Tables["ImageFile"].AsEnumerable()
                where imgFile.Field<long>("imageFileOrderNumber") == imageFileOrderNumber
                select imgFile;
            // Unlike GetImageFile, First throws InvalidOperationException when no row has this
            // number, so callers must know the row exists.
            return imageFiles.First<System.Data.DataRow>();
        }

        /// <summary>
        /// 指定されたシートの指定セルの画像パスのImageFileDataRowを返却します。
        /// </summary>
        public System.Data.DataRow GetImageFileRow(int sheetOrderNumber, string columnName)
        {
            // The cell comes from the dictionary lookup; null here means no cell is registered for
            // this sheet and column.
            System.Data.DataRow cell = this.GetScannedDataCell(sheetOrderNumber, columnName);
            if (cell == null) return null;

            var imageFiles =
                from r in scannedDataSet.Tables["ImageFile"].AsEnumerable()
                where r.Field<long>("imageFileOrderNumber") == cell.Field<long>("imageFileOrderNumber")
                select r;
            // Returns null when the cell's imageFileOrderNumber has no ImageFile row.
            return imageFiles.DefaultIfEmpty(null).First();
        }

        public System.Data.DataRow[] GetImageFileRows(int sheetOrderNumber, string columnName)
        {
            /* ImageFileとScannedDatalCellを結合した表 
               [ImageFile] [ScannedDataCell]
               [画像１]    [セル１]
               [画像１]    [セル２]
               [画像１]    [セル３]
               [画像２]    [セル１]
               [画像２]    [セル２]
               [画像２]    [セル３] */
            var imgCells =
                from imgFile in scannedDataSet.Tables["ImageFile"].AsEnumerable()
                join cell in scannedDataSet.Tables["ScannedDataCell"].AsEnumerable()
                on imgFile.Field<long>("imageFileOrderNumber") equals cell.Field<long>("imageFileOrderNumber")
                select new { imgFile, cell };

            //上の表から、指定したシート同じimageFileOrderNumberを持つイベント行のみ取り出すクエリー
            //と、画像ファイル行を取り出す処理
            var imagefiles =
                from c in imgCells
                where c.imgFile.Field<long>("sheetOrderNumber") == sheetOrderNumber
                orderby c.imgFile.Field<long>("imageFileOrderNumber")
                select c.imgFile;

            // The join yields one pair per cell, so an image file shows up once for each cell it
            // owns. An image with three cells comes back three times, and an image with no cells
            // is left out. Rows are sorted by imageFileOrderNumber.
            return imagefiles.ToArray();
        }

        /// <summary>
        /// 指定されたシートのImageFileDataRowを返却します
        /// </summary>
        public System.Data.DataRow[] GetImageFileRows(int sheetOrderNumber)
        {
            // The DBNull check runs first and && short-circuits, so Field<long> never reads a null
            // sheet number; reading it would throw.
            var imagefiles =
                from imgFile in scannedDataSet.Tables["ImageFile"].AsEnumerable()
                where (imgFile["sheetOrderNumber"] != System.DBNull.Value) &&
                      (imgFile.Field<long>("sheetOrderNumber") == sheetOrderNumber)
                select imgFile;

            return imagefiles.ToArray();
        }

        /// <summary>
        /// 指定されたシートのImageFileDataRowを返却します
        /// </summary>
        public System.Data.DataRow[] GetImageFileRows(int sheetOrderNumber, int pageNumber)
        {
            // Both sheetOrderNumber and pageNumber are checked for DBNull before Field<long> reads
            // them, so rows missing either value are skipped rather than causing a throw.
            var imagefiles =
                from imgFile in scannedDataSet.Tables["ImageFile"].AsEnumerable()
                where (imgFile["sheetOrderNumber"] != System.DBNull.Value) &&
                      (imgFile.Field<long>("sheetOrderNumber") == sheetOrderNumber) &&
                      (imgFile["pageNumber"] != System.DBNull.Value) &&
                      (imgFile.Field<long>("pageNumber") == pageNumber)
                select imgFile;

            return imagefiles.ToArray();
        }

        /// <summary>
        /// ImageFileDataRowを返却します
        /// </summary>
        public System.Data.DataRow[] GetImageFileRows()
        {
            // Returns every image row that has a sheet number, in table order; rows whose sheet
            // number is null are left out.
            var imagefiles =
                from imgFile in scannedDataSet.Tables["ImageFile"].AsEnumerable()
                where imgFile["sheetOrderNumber"] != System.DBNull.Value
                select imgFile;

            return imagefiles.ToArray();
        }

        /// <summary>
        /// ImageFileのDataTableを返却します
        /// </summary>
        public System.Data.DataTable getImageFileDt()
        {
            // DataTable.Copy copies both schema and data, so changes to the returned table do not
            // reach scannedDataSet.
            return scannedDataSet.Tables["ImageFile"].Copy();
        }

        /// <summary>
        /// ScannedImageFileOrderNumberを生成します
        /// </summary>
        public virtual int GenerateImageFileOrderNumber()
        {
            // Moves the shared counter up before returning it, so each call hands out a new
            // number; for example, a counter at 41 becomes 42 and 42 is returned.
            this.maxIdNumbers["ImageFile"] = this.maxIdNumbers["ImageFile"] + 1;
            return this.maxIdNumbers["ImageFile"];
        }

        /// <summary>
        /// SheetOrderNumberを生成します
        /// </summary>
        public virtual int GenerateSheetOrderNumber()
        {
            // Reads every ImageFile row, including error rows, and converts each sheet number from
            // long to int.
            var sheetOrderNumbers =
                from row in scannedDataSet.Tables["ImageFile"].AsEnumerable()
                select (int)row.Field<long>("sheetOrderNumber");

            // The next number is the current maximum plus one; an empty table gives 0 + 1 = 1, and
            // numbers 1, 2 and 5 give 6.
            return sheetOrderNumbers.DefaultIfEmpty(0).Max() + 1;
        }

        public void SetChangeImageFileDr(long imageFileOrderNumber, string fileName, string originalFileName)
        {
            // Takes the first row with this number, or null when none matches; a missing row
            // leaves the method doing nothing.
            System.Data.DataRow r = scannedDataSet.Tables["ImageFile"].AsEnumerable().Where(row => row.Field<long>("imageFileOrderNumber") == imageFileOrderNumber).FirstOrDefault();

            if (r != null)
            {
                r["fileName"] = fileName;
                r["originalFileName"] = originalFileName;
                // Writes the key back with the same value it was matched on.
                r["imageFileOrderNumber"] = imageFileOrderNumber;
            }
        }

        public static void AddIsAlignedColumn(string connectionString, Core.BaseDAO.DBType dbType)
        {
            // The DAO is opened on the given connection and disposed by the using block, even when
            // the column check or the schema change throws.
            using (CommonXDAO.ScannedDataDAO dao = new CommonXDAO.ScannedDataDAO(connectionString, dbType, false))
            {
                // The existence check makes repeated calls add the isAligned column to the
                // ImageFile table only once.
                if (!dao.ExistIsAlignedColumn())
                {
                    dao.AddIsAlignedColumnToImageFile();
                }
            }
        }

        public void CorrectionIsAligned(long imageFileOrderNumber, bool isAligned)
        {
            // Matches the first row by number; when none matches, nothing is written.
            System.Data.DataRow r = scannedDataSet.Tables["ImageFile"].AsEnumerable().Where(row => row.Field<long>("imageFileOrderNumber") == imageFileOrderNumber).FirstOrDefault();

            if (r != null)
            {
                r["isAligned"] = isAligned;
            }
        }

        public System.Data.DataRow GetNewAdjustPointRow()
        {
            // Returns a detached row with the ImageAdjustPoint schema; it must go through
            // AddAdjustPointRow to join the table.
            return scannedDataSet.Tables["ImageAdjustPoint"].NewRow();
        }

        /// <summary>
        /// 調整画像のポイントのdataRowをImageAdjustPointに追加します。
        /// </summary>
        public virtual void AddAdjustPointRow(System.Data.DataRow row)
        {
            scannedDataSet.Tables["ImageAdjustPoint"].Rows.Add(row);
        }

        public System.Data.DataRow[] GetImageAdjustPoint()
        {
            // When the table lacks an imageFileOrderNumber column, an empty array is returned
            // instead of any rows.
            if (scannedDataSet.Tables["ImageAdjustPoint"].Columns.Contains("imageFileOrderNumber"))
            {
                var adjustPoints =
                    from r in scannedDataSet.Tables["ImageAdjustPoint"].AsEnumerable()
                    select r;
                return adjustPoints.ToArray();
            }
            else
            {
                // An empty array rather than null, so callers can loop over the result without a
                // null check.
                return new System.Data.DataRow[] { };
            }
        }

        public System.Data.DataRow[] GetImageAdjustPoint(int imageFileOrderNumber)
        {
            if (scannedDataSet.Tables["ImageAdjustPoint"].Columns.Contains("imageFileOrderNumber"))
            {
                // The value is read as object and converted, so any numeric column type compares
                // as int; a null field reads as null, which Convert.ToInt32 turns into 0, so such
                // rows match only when 0 is requested.
                var adjustPoints =
                        from r in scannedDataSet.Tables["ImageAdjustPoint"].AsEnumerable()
                        where System.Convert.ToInt32(r.Field<object>("imageFileOrderNumber")) == imageFileOrderNumber
                        select r;
                return adjustPoints.ToArray();
            }
            else
            {
                return new System.Data.DataRow[] { };
            }
        }

        //画像は異なるけど、シートグループ等を参照するので引数にシート
        public Enums.CorrectStateType GetCorrectState(int sheetOrderNumber, string columnDisplayName)
        {
            System.Data.DataRow cell = GetScannedDataCell(sheetOrderNumber, columnDisplayName);
            if (cell == null)
            {
                // A cell that isn't registered gives notFind instead of an error.
                return Enums.CorrectStateType.notFind;
            }
            else
            {
                // The stored long is cast straight to the enum, so a value with no named member
                // passes through unchanged.
                return (Enums.CorrectStateType)cell.Field<long>("cellState");
            }

        }

        //画像は異なるけど、シートグループ等を参照するので引数にシート
        public object GetCellProparty(string propertyName, int sheetOrderNumber, string columnDisplayName)
        {
            System.Data.DataRow cell = GetScannedDataCell(sheetOrderNumber, columnDisplayName);
            if (cell == null)
            {
                return null;
            }
            else
            {
                // The column's raw value is returned, so null can mean either a missing cell or a
                // null field; a propertyName that is not a column of the cell row makes Field
                // throw.
                return cell.Field<object>(propertyName);
            }
        }

        /// <summary>
        /// ScannedDataCellRowsを返却します。
        /// </summary>
        public System.Collections.Generic.IEnumerable<System.Data.DataRow> GetScannedDataCells()
        {
            // Returns a live, lazily evaluated view of the table; rows added before enumeration
            // starts are included.
            return this.scannedDataSet.Tables["ScannedDataCell"].AsEnumerable();
        }

        public System.Data.DataRow GetScannedDataCell(int sheetOrderNumber, string displayColumnName)
        {
            // Tuple compares by value, so a freshly built key finds an entry added with the same
            // sheet number and display column name.
            System.Tuple<int, string> tuple = new System.Tuple<int, string>(sheetOrderNumber, displayColumnName);
            if (scannedDataCellDict.ContainsKey(tuple))
            {
                return scannedDataCellDict[tuple];
            }
            else
            {
                return null;
            }
        }

        public System.Collections.Generic.Dictionary<System.Data.DataRow, string> GetCellValue(int sheetOrderNumber)
        {
            //ScannedDataCell と ImageFileとGroupをImageFileIDとGroupIDでInner Join, で特定のシートだけ絞り込み
            //その結果のGroupIDとCellValueを返却する。
            var datarowCellValue =
                    from
                        c in
                        (from
                            imgFiles in scannedDataSet.Tables["ImageFile"].AsEnumerable().Where(imgFiles => imgFiles.Field<long>("sheetOrderNumber") == sheetOrderNumber)
                            join
                            cells in scannedDataSet.Tables["ScannedDataCell"].AsEnumerable() on imgFiles.Field<long>("imageFileOrderNumber") equals cells.Field<long>("imageFileOrderNumber")
                            select
                            new { imgFiles, cells })
                            join
                            gp in scannedDataSet.Tables["Groups"].AsEnumerable()
                            on c.cells.Field<long>("groupID") equals gp.Field<long>("groupID")
                    select new
                    {
                        groupRow = gp,
                        cellValue = c.cells.Field<string>("cellValue")
                    };

            System.Collections.Generic.Dictionary<System.Data.DataRow, string> dict = new System.Collections.Generic.Dictionary<System.Data.DataRow, string>();

            foreach (var valData in datarowCellValue)
            {
                // Keys are group DataRow objects compared by reference; if two cells on this sheet
                // share one group, Dictionary.Add throws ArgumentException. Cells whose groupID
                // has no Groups row never reach this loop.
                dict.Add(valData.groupRow, valData.cellValue);
            }
            return dict;
        }

        public System.Data.DataRow[] GetScannedDataCellRows(long imageFileOrderNumber)
        {
            //imageFILE, ScannedDataCell, Groups を特定のimageFileOrderNumberで絞り込む
            var cellRows =
                        from imgCell_gp in (
                        from imgCell in (
                        from imgFiles in scannedDataSet.Tables["ImageFile"].AsEnumerable().Where(imgFiles => imgFiles.Field<long>("imageFileOrderNumber") == imageFileOrderNumber)
                        join cells in scannedDataSet.Tables["ScannedDataCell"].AsEnumerable() on imgFiles.Field<long>("imageFileOrderNumber") equals cells.Field<long>("imageFileOrderNumber")
                        select
                        new { imgFiles, cells })
                        join
                        gp in scannedDataSet.Tables["Groups"].AsEnumerable()
                        on imgCell.cells.Field<long>("groupID") equals gp.Field<long>("groupID")
                       select new
                       {
                           cells = imgCell.cells
                       })
                    select imgCell_gp.cells;

            // Returns the cells of the given image file that have a matching Groups row; a cell
            // whose groupID is missing from Groups is dropped by the inner join.
            return cellRows.ToArray();
        }

        public System.Data.DataRow GetNewScannedDataCellRow()
        {
            // A detached row with the ScannedDataCell schema; only AddScannedDataCellRow makes it
            // findable by sheet and column.
            return scannedDataSet.Tables["ScannedDataCell"].NewRow();
        }

        /// <summary>
        /// ScannedDataCellにDataRowを2つのキーで追加します
        /// </summary>
        public virtual void AddScannedDataCellRow(System.Data.DataRow row, int sheetOrderNumber, string displayColumnName)
        {
            // The row joins the table before it is registered; if the sheet-and-column key is
            // already in the dictionary, Dictionary.Add throws after the table insert has
            // happened, so callers check with GetScannedDataCell first, as SetOrAddCellValue does.
            scannedDataSet.Tables["ScannedDataCell"].Rows.Add(row);
            System.Tuple<int, string> tuple = new System.Tuple<int, string>(sheetOrderNumber, displayColumnName);
            scannedDataCellDict.Add(tuple, row);
        }

        public void SetCellState(string displayColumnName, int sheetOrderNumber, Enums.CorrectStateType correctState)
        {
            System.Data.DataRow scannedDataCell = this.GetScannedDataCell(sheetOrderNumber, displayColumnName);
            // Missing cells are ignored, so setting a state on an unregistered cell does nothing.
            if (scannedDataCell != null)
            {
                scannedDataCell.SetField("cellState", (long)correctState);
            }
        }

        public void SetCellValue(string displayColumnName, int sheetOrderNumber, string newCellValue)
        {
            System.Data.DataRow scannedDataCell = this.GetScannedDataCell(sheetOrderNumber, displayColumnName);
            if (scannedDataCell != null)
            {
                Enums.CorrectStateType stateType = (Enums.CorrectStateType)(scannedDataCell.Field<long>("cellState"));
                string currentCellValue = scannedDataCell.Field<string>("cellValue");
                // The new state is worked out from the new value, the original value and the
                // current state together, using GetOriginalCellValue and GetNewCorrectState.
                string originalCellValue = this.GetOriginalCellValue(displayColumnName, sheetOrderNumber);

                Enums.CorrectStateType newStateType = this.GetNewCorrectState(newCellValue, originalCellValue, stateType);
                // Writes only when the state or the text actually differs, so an edit that changes
                // nothing leaves the row untouched; string != compares by content.
                if (newStateType != stateType || newCellValue != currentCellValue)
                {
                    scannedDataCell.SetField("cellValue", newCellValue);
                    scannedDataCell.SetField("cellState", (long)newStateType);
                }
            }
        }

        public void SetOrAddCellValue(string displayColumnName, int sheetOrderNumber, string newCellValue, int groupID, int imageFileOrderNumber, bool changeState)
        {
            System.Data.DataRow scannedDataCell = this.GetScannedDataCell(sheetOrderNumber, displayColumnName);
            // No registered cell means one is created from the given image file and group and then
            // registered under this sheet and column.
            if (scannedDataCell == null)
            {
                //見つからない場合はScannedDataCellを生成して登録する。
                System.Data.DataRow newScandedDataCell = this.GetNewScannedDataCellRow();

                newScandedDataCell.SetField("imageFileOrderNumber", (long)imageFileOrderNumber);
                newScandedDataCell.SetField("groupID", (long)groupID);

                newScandedDataCell.SetField("cellValue", newCellValue == null ? null : newCellValue);
                // A new cell starts with cellState 0 whatever changeState says.
                newScandedDataCell.SetField("cellState", 0L);

                // Goes through AddScannedDataCellRow so the new row also enters the dictionary
                // that later lookups use.
                this.AddScannedDataCellRow(newScandedDataCell, sheetOrderNumber, displayColumnName);
            }
            else
            {
                Enums.CorrectStateType stateType = (Enums.CorrectStateType)(scannedDataCell.Field<long>("cellState"));
                string originalCellValue = this.GetOriginalCellValue(displayColumnName, sheetOrderNumber);
                // The original value was read before this write, so the state calculation below
                // compares against it, not against the value just stored.
                scannedDataCell.SetField("cellValue", newCellValue == null ? null : newCellValue);

                //検査に変化を与えるとき以外は、候補串を変えて、判定困難の状態を変えないようにする
                if (changeState)
                {
                    // Only when changeState is true is the state recomputed; otherwise the value
                    // changes and the stored state stays as it was.
                    Enums.CorrectStateType newStateType = this.GetNewCorrectState(newCellValue, originalCellValue, stateType);
                    scannedDataCell.SetField("cellState", (long)newStateType);
                }
            }
        }

        public int GetCheckErrorType()
        {
            // Starts from 0, so an empty ColumnError table reports no error bits.
            int checkError = 0;
            var errorList =
                from columnErrors in scannedDataSet.Tables["ColumnError"].AsEnumerable()
                select columnErrors;
            foreach (System.Data.DataRow row in errorList)
            {
                // Combines every row's checkError bits with OR; for example, rows holding 1 and 4
                // give 5, and a repeated 4 adds nothing.
                checkError = checkError | (int)row.Field<long>("checkError");
            }
            return checkError;
        }

        public System.Data.DataRow GetMarkErrorDefinition(int targetID, Definition.Enums.TargetTable targetType)
        {
            var errorList =
                from columnErrors in scannedDataSet.Tables["ColumnError"].AsEnumerable()
                where columnErrors.Field<long>("targetID") == targetID && columnErrors.Field<long>("targetType") == (int)targetType
                select columnErrors;
            // Count runs the query once and First runs it again; null is returned when no row
            // matches both targetID and targetType.
            if (errorList.Count() > 0)
                return errorList.First();
            return null;
        }

        public System.Data.DataRow GetNewColumnErrorRow()
        {
            return scannedDataSet.Tables["ColumnError"].NewRow();
        }

        public virtual void AddColumnErrorRow(System.Data.DataRow newRow)
        {
            scannedDataSet.Tables["ColumnError"].Rows.Add(newRow);
        }

        public virtual int GenerateColumnErrorID()
        {
            // The IDs are read fresh on each call and are not reserved, so two calls with no row
            // added in between return the same ID.
            var numbers =
                from row in scannedDataSet.Tables["ColumnError"].AsEnumerable()
                select (int)row.Field<long>("columnErrorID");

            // The next ID is the largest plus one, for example IDs 3 and 7 give 8; an empty table
            // gives 1.
            if (numbers.Count() > 0)
                return numbers.Max() + 1;
            return 1;
        }

        /// <summary>
        /// ColumnErrorOption の DataRow を返却します
        /// </summary>
        public System.Data.DataRow[] GetErrorOptionValues(int columnErrorID)
        {
            var optionRows =
                from columnErrorOption in scannedDataSet.Tables["ColumnErrorOption"].AsEnumerable()
                where columnErrorOption.Field<long>("columnErrorID") == columnErrorID
                select columnErrorOption;

            return optionRows.ToArray();
        }

        /// <summary>
        /// ColumnErrorOption の DataRow を返却します
        /// </summary>
        public System.Data.DataRow GetErrorOptionValue(int columnErrorID, string optionName)
        {
            var optionRows =
                from columnErrorOption in scannedDataSet.Tables["ColumnErrorOption"].AsEnumerable()
                where columnErrorOption.Field<long>("columnErrorID") == columnErrorID && columnErrorOption.Field<string>("optionName") == optionName
                select columnErrorOption;

            // Returns the first row matching both ID and option name, or null when none matches.
            return optionRows.DefaultIfEmpty(null).First();
        }

        public System.Collections.Hashtable GetErrorOptionValueHashtable(int columnErrorID)
        {
            System.Collections.Hashtable returnHash = new System.Collections.Hashtable();
            var columnErrorOptions =
                from columnErrorOption in scannedDataSet.Tables["ColumnErrorOption"].AsEnumerable()
                where columnErrorOption.Field<long>("columnErrorID") == columnErrorID
                select columnErrorOption;

            foreach (System.Data.DataRow row in columnErrorOptions)
            {
                string optionName = row.Field<string>("optionName");
                var value = row.Field<object>("optionValue");
                // A null option value becomes an empty string, so the table always holds strings.
                string optionValue = (value == null ? string.Empty : value.ToString());
                // Hashtable.Add throws when an option name repeats within this columnErrorID, or
                // when the name is null.
                returnHash.Add(optionName, optionValue);
            }
            return returnHash;
        }

        public System.Data.DataRow GetNewColumnErrorOptionRow()
        {
            return scannedDataSet.Tables["ColumnErrorOption"].NewRow();
        }

        public virtual void AddColumnErrorOptionRow(System.Data.DataRow newRow)
        {
            scannedDataSet.Tables["ColumnErrorOption"].Rows.Add(newRow);
        }

        /// <summary>
        /// 指定された columnErrorID の ColumnErrorOption の DataRow を削除扱いにします
        /// </summary>
        public void DeleteColumnErrorOptionRow(int columnErrorID)
        {
            System.Data.DataTable dt = scannedDataSet.Tables["ColumnErrorOption"];
            var optionRows =
                from row in scannedDataSet.Tables["ColumnErrorOption"].AsEnumerable()
                where row.Field<long>("columnErrorID") == columnErrorID
                select row;
            // The matches are copied into an array before editing, because changing columnErrorID
            // would otherwise change which rows the lazy query yields while it is being
            // enumerated.
            System.Data.DataRow[] targetRows = optionRows.ToArray();
            for (int i = 0; i < targetRows.Length; i++)
            {
                // Rows are not removed: their ID is set to -1, so lookups by the old ID stop
                // finding them, while a lookup with -1 would return them.
                targetRows[i].SetField<long>("columnErrorID", -1);
            }
        }
    }
}
