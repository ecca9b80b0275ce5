/*
 * Turns analysed mark data into cell strings for a scanned sheet, through static helpers only. For
 * each group on an image page, GetCellValue asks a category creator chosen by read type for the
 * value of each used category and joins the results with '|'. One CreateCellValue overload writes
 * each value straight into the scanned data. The dictionary overloads only compute values, reuse
 * stored ones where a cell is not re-read, and return them keyed by column for SetCellValue to
 * write later. Multi-image overloads merge images downward into one dictionary or rightward into a
 * one-row table, and ReCreateCellValue loads each image's threshold before rewriting that image's
 * cells.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;



namespace CommonReaderBL
{
    using CommonXDAO;
    using Definition;
    using static Definition.Enums;

    /// <summary>
    /// セルの値ひとつひとつの値を作る
    /// </summary>
    public class CellValueCreator
    {
        /// <summary>
        /// このクラスはインスタンス化できません
        /// </summary>
        private CellValueCreator()
        {
        }

        /// <summary>
        /// セルの値を作る
        /// </summary>
        /// <param name="imageFileRow">読み取りを行うイメージファイルの行</param>
        /// <param name="threshold">マーク用の閾値</param>
        /// <param name="scannedDataEntity">読み取ったデータ</param>
        /// <param name="readSettingEntity">設定情報</param>
        /// <param name="onlyRawCell">未確認情報のみ上書き</param>
        public static void CreateCellValue(
            DataRow imageFileRow,
            Dictionary<MarkUnitType, double> threshold,
            ref ScannedDataEntity scannedDataEntity,
            ReadSettingEntity readSettingEntity,
            bool onlyRawCell)
        {
            // Convert.ToInt32 accepts whichever integer type the image file row holds for these
            // three columns.
            int scannedDataPageID = Convert.ToInt32(imageFileRow.Field<object>("scannedDataPageID"));
            int imageFileOrderNumber = Convert.ToInt32(imageFileRow.Field<object>("imageFileOrderNumber"));
            int sheetOrderNumber = Convert.ToInt32(imageFileRow.Field<object>("sheetOrderNumber"));

            // Each group row of the page maps to one output column, named by its displayName.
            DataRow[] rows = scannedDataEntity.GetGroups(scannedDataPageID);
            foreach (DataRow row in rows)
            {
                int groupID = (Int32)row.Field<long>("groupID");
                string column = row.Field<string>("displayName");

                // 出力先のセルを見つける
                DataRow cell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, column);
                // A cell that does not exist yet counts as raw, so it is always created, even when
                // onlyRawCell is set.
                CorrectStateType cellState = cell == null ? CorrectStateType.raw :
                    (CorrectStateType)Convert.ToInt32(cell.Field<object>("cellState"));
                // With onlyRawCell on, cells in any other state keep their current value.
                // Otherwise every group's cell is rebuilt and written with changeState passed as
                // false.
                if (!onlyRawCell || cellState == CorrectStateType.raw)
                {
                    // このクラスで値を作る
                    string val = GetCellValue(
                        groupID,
                        imageFileOrderNumber,
                        threshold,
                        scannedDataEntity,
                        readSettingEntity);

                    // セルに追加する;
                    scannedDataEntity.SetOrAddCellValue(
                        column,
                        sheetOrderNumber,
                        val,
                        groupID,
                        imageFileOrderNumber,
                        false);
                }
            }
        }

        /// <summary>
        /// セルの値を作る
        /// </summary>
        /// <param name="imageFileRow">読み取りを行うイメージファイルの行</param>
        /// <param name="threshold">マーク用の閾値</param>
        /// <param name="scannedDataEntity">読み取ったデータ</param>
        /// <param name="readSettingEntity">設定情報</param>
        /// <param name="onlyRawCell">未確認情報のみ上書き</param>
        public static Dictionary<string, string> CreateCellValue(
            DataRow imageFileRow,
            Dictionary<MarkUnitType, double> threshold,
            ScannedDataEntity scannedDataEntity,
            ReadSettingEntity readSettingEntity,
            bool onlyRawCell)
        {
            // Uses the same page, image and sheet lookup as the writing overload, but nothing is
            // stored in the scanned data here.
            int scannedDataPageID = Convert.ToInt32(imageFileRow.Field<object>("scannedDataPageID"));
            int imageFileOrderNumber = Convert.ToInt32(imageFileRow.Field<object>("imageFileOrderNumber"));
            int sheetOrderNumber = Convert.ToInt32(imageFileRow.Field<object>("sheetOrderNumber"));

            DataRow[] rows = scannedDataEntity.GetGroups(scannedDataPageID);
            // Keys are displayName values, so two groups that share a name would make the Add
            // below throw.
            Dictionary<string, string> dictCellValues = new Dictionary<string, string>();
            // The stopwatch only feeds the elapsed-time line written to the console after the
            // loop.
            Stopwatch stw = new Stopwatch();
            stw.Start();
            foreach (DataRow row in rows)
            {
                int groupID = (Int32)row.Field<long>("groupID");
                string column = row.Field<string>("displayName");
                string cellValue;

                // 出力先のセルを見つける
                DataRow cell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, column);
                // Unlike the writing overload, this one leaves groups without an existing cell out
                // of the result entirely.
                if (cell != null)
                {
                    CorrectStateType cellState =
                        (CorrectStateType)Convert.ToInt32(cell.Field<object>("cellState"));
                    // The read type is looked up for every cell but is used only when the stored
                    // value is reused.
                    ReadType readType = scannedDataEntity.GetReadType(groupID);

                    MarkGroupType groupType = scannedDataEntity.GetMarkGroupType(groupID);

                    // A value is recomputed only when the cell may be overwritten and the group
                    // lacks the gradeClassNumber flag. Groups with that flag always keep their
                    // stored value.
                    if ((!onlyRawCell || cellState == CorrectStateType.raw) &&
                        (groupType & MarkGroupType.gradeClassNumber) == 0)
                    {
                        cellValue = GetCellValue(
                            groupID,
                            imageFileOrderNumber,
                            threshold,
                            scannedDataEntity,
                            readSettingEntity);
                    }
                    else
                    {
                        // A reused value comes from the cell as stored. Questionnaire cells are
                        // then passed through the scoring-criteria display conversion before they
                        // are returned.
                        cellValue = cell.Field<string>("cellValue");

                        #region デジ楽対応にて追加された採点種別の場合は値のリプレースを行う

                        switch (readType)
                        {
                            case ReadType.questionnaire:
                                cellValue = DigiRakuIF.ScoringCriteriaIF.CreateDisplayCellValue(cellValue);
                                break;
                        }

                        #endregion
                    }

                    // Reused and recomputed values land in the same dictionary, so callers cannot
                    // tell which cells were re-read.
                    dictCellValues.Add(column, cellValue);
                }

            }
            stw.Stop();
            // The elapsed milliseconds go to standard output with a fixed label on every call.
            Console.WriteLine("CreateCellValue：" + stw.ElapsedMilliseconds.ToString());
            return dictCellValues;
        }

        /// <summary>
        /// 複数行(下方向に結合したもの)のセルの値を作る
        /// </summary>
        /// <param name="imageFileRows">読み取り対象のRow</param>
        /// <param name="threshold">二値化閾値</param>
        /// <param name="scannedDataEntity">読取データ</param>
        /// <param name="readSettingEntity">読取設定</param>
        /// <param name="onlyRawCell">未確認情報のみ上書き</param>
        /// <returns>カラム名 - 値</returns>
        public static Dictionary<string, string> CreateCellValue(
            DataRow[] imageFileRows,
            Dictionary<MarkUnitType, double> threshold,
            ScannedDataEntity scannedDataEntity,
            ReadSettingEntity readSettingEntity,
            bool onlyRawCell)
        {
            Dictionary<string, string> dictCellValues = new Dictionary<string, string>();
            foreach (DataRow imageFileRow in imageFileRows)
            {
                // Rows with an empty fileName are skipped. A null fileName is not equal to "", so
                // such a row is still processed.
                if (imageFileRow.Field<string>("fileName") != "")
                {
                    var dict = CreateCellValue(imageFileRow, threshold, scannedDataEntity, readSettingEntity, onlyRawCell);
                    foreach (string key in dict.Keys)
                    {
                        // Column names must differ across the images, because Add throws on a key
                        // already taken by an earlier image.
                        dictCellValues.Add(key, dict[key]);
                    }
                }
            }

            // The result maps column names to values across all images that had a file name.
            return dictCellValues;
        }

        /// <summary>
        /// 複数行(右方向に結合したもの)のセルの値を作る
        /// </summary>
        /// <param name="imageFileRows">読み取り対象のRow</param>
        /// <param name="threshold">二値化閾値</param>
        /// <param name="scannedDataEntity">読取データ</param>
        /// <param name="readSettingEntity">読取設定</param>
        /// <param name="onlyRawCell">未確認情報のみ上書き</param>
        /// <returns>カラム名 - 値</returns>
        public static DataTable CreateCellValueTable(
            DataRow[] imageFileRows,
            Dictionary<MarkUnitType, double> threshold,
            ScannedDataEntity scannedDataEntity,
            ReadSettingEntity readSettingEntity,
            bool onlyRawCell)
        {
            // There is no fileName check here, unlike the downward overload, so every row passed
            // in is read.
            List<Dictionary<string, string>> cellValues = new List<Dictionary<string, string>>();
            for (int i = 0; i < imageFileRows.Length; i++)
            {
                var imageFileRow = imageFileRows[i];

                var dict = CreateCellValue(imageFileRow, threshold, scannedDataEntity, readSettingEntity, onlyRawCell);

                cellValues.Add(dict);
            }

            DataTable dt = new DataTable();
            for (int i = 0; i < cellValues.Count; i++)
            {
                Dictionary<string, string> cellValue = cellValues[i];
                foreach (string key in cellValue.Keys)
                {
                    // Every key from every image becomes a column; a name repeated across images
                    // makes Columns.Add throw.
                    dt.Columns.Add(key, typeof(string));
                }
            }

            // All images fill the same single row, so the table always has exactly one row, even
            // when no images are passed.
            DataRow dr = dt.NewRow();
            for (int i = 0; i < cellValues.Count; i++)
            {
                Dictionary<string, string> cellValue = cellValues[i];
                foreach (string key in cellValue.Keys)
                {
                    dr.SetField<string>(key, cellValue[key]);
                }
            }
            dt.Rows.Add(dr);

            return dt;
        }

        /// <summary>
        /// 作ったセルの値をセットする
        /// </summary>
        /// <param name="dictCellValues">カラム名 - 値</param>
        /// <param name="imageFileRow">対象イメージファイルの行</param>
        /// <param name="scannedDataEntity">読み取ったデータ</param>
        /// <param name="changeState">状態を変更するか</param>
        public static void SetCellValue(
            Dictionary<string, string> dictCellValues,
            DataRow imageFileRow,
            ref ScannedDataEntity scannedDataEntity,
            bool changeState)
        {
            // Field<long> requires these two columns to hold long values, unlike the Convert-based
            // reads elsewhere in this class.
            int scannedDataPageID = (int)imageFileRow.Field<long>("scannedDataPageID");
            int imageFileOrderNumber = (int)imageFileRow.Field<long>("imageFileOrderNumber");

            foreach (string columnName in dictCellValues.Keys)
            {
                // The sheet number comes from the image row and is the same for every column.
                int sheetOrderNumber = Convert.ToInt32(imageFileRow.Field<object>("sheetOrderNumber")); ;
                DataRow cell = scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);

                // Columns without an existing cell are ignored, and nothing is added for them.
                if (cell != null)
                {
                    // The group ID is taken from the existing cell, so the dictionary only needs
                    // to carry column names and values.
                    int groupID = Convert.ToInt32(cell.Field<object>("groupID"));
                    string cellValue = dictCellValues[columnName];

                    scannedDataEntity.SetOrAddCellValue(
                        columnName, sheetOrderNumber, cellValue, groupID, imageFileOrderNumber, changeState);
                }
            }
        }

        /// <summary>
        /// 作ったセルの値をセットする(下方向対応)
        /// </summary>
        /// <param name="cellValuesTable">セルの値のテーブル</param>
        /// <param name="imageFileRow">対象イメージファイルの行</param>
        /// <param name="scannedDataEntity">読み取ったデータ</param>
        /// <param name="changeState">状態を変更するか</param>
        public static void SetCellValue(
            DataTable cellValuesTable,
            DataRow imageFileRow,
            ref ScannedDataEntity scannedDataEntity,
            bool changeState)
        {
            // An empty table writes nothing, and only the values in the first row are ever used.
            if (cellValuesTable.Rows.Count > 0)
            {
                Dictionary<string, string> dictCellValues = new Dictionary<string, string>();
                int imageFileOrderNumber = Convert.ToInt32(imageFileRow["imageFileOrderNumber"]);

                foreach (DataColumn dataColumn in cellValuesTable.Columns)
                {
                    // The group is found by image order number and column name; columns that match
                    // no group are dropped.
                    DataRow groupRow = scannedDataEntity.GetGroup(imageFileOrderNumber, dataColumn.ColumnName);
                    if (groupRow != null)
                    {
                        var markCategoryRows = scannedDataEntity.GetMarkCategory(
                            Convert.ToInt32(groupRow["groupID"]));
                        // Only the first category row of the group decides the group type.
                        if (markCategoryRows.Length > 0)
                        {
                            //記録されたものは上書きをしない。
                            MarkGroupType markGroupType = (MarkGroupType)Convert.ToInt64(
                                markCategoryRows[0]["markGroupType"]);
                            // Groups with the scoring flag keep their recorded values. Every other
                            // matched column is collected and written through the dictionary
                            // overload.
                            if ((markGroupType & MarkGroupType.scoring) != MarkGroupType.scoring)
                            {
                                string cellValue = cellValuesTable.Rows[0].Field<string>(dataColumn.ColumnName);
                                dictCellValues.Add(dataColumn.ColumnName, cellValue);
                            }
                        }
                    }
                }
                // The dictionary overload then skips any collected column that has no existing
                // cell.
                SetCellValue(dictCellValues, imageFileRow, ref scannedDataEntity, changeState);
            }
        }

        /// <summary>
        /// セルの値を作る
        /// </summary>
        /// <param name="groupID">読み取りを行うカラム</param>
        /// <param name="imageFileOrderNumber">対象イメージファイル番号</param>
        /// <param name="threshold">マーク用の閾値</param>
        /// <param name="scannedDataEntity">読み取ったデータ</param>
        /// <param name="readSettingEntity">設定情報</param>
        /// <returns>セルの値</returns>
        /// <remarks>配列表記が発生したとき、作成する文字列が複数になる。
        ///          これに対応するため、作る文字列は1文字列から1つのstringの配列に変更。
        ///          区切りは|。</remarks>
        private static string GetCellValue(int groupID, int imageFileOrderNumber,
            Dictionary<MarkUnitType, double> threshold, ScannedDataEntity scannedDataEntity,
            ReadSettingEntity readSettingEntity)
        {
            string retCellValue = "";

            // Only the group's used categories are read.
            DataRow[] markCategoryRows = scannedDataEntity.GetUsedMarkCategory(groupID);

            // Each category value is joined with '|' in the order returned; empty values keep
            // their position, so "" then "A" gives "|A", while "A" then "" gives "A|".
            foreach (DataRow row in markCategoryRows)
            {
                int markCategoryID = (int)row.Field<long>("markCategoryID");
                // readType is stored as long and is narrowed to int before the enum cast.
                ReadType readType = (ReadType)((int)row.Field<long>("readType"));

                // readTypeに対応する読み取りクラスのインスタンスを生成する
                CategoryValueCreator creater = CategoryValueCreator.NewCategoryValueCreator(readType);

                // A new creator is made for each category, and each call reads its own units,
                // thresholds and settings.
                string categoryValue = creater.GetCategoryValue(
                    markCategoryID,
                    imageFileOrderNumber,
                    threshold,
                    scannedDataEntity,
                    readSettingEntity);

                // Rows are compared by reference, so a separator precedes every row but the first;
                // with no categories the cell value is empty.
                if (row != markCategoryRows[0])
                    retCellValue += "|";

                retCellValue += categoryValue;
            }

            return retCellValue;

        }




        /// <summary>
        /// 閾値を設定する(int)
        /// </summary>
        /// <param name="imageFileOrderNumber">対象イメージファイル番号</param>
        /// <param name="scannedDataEntity">解析したデータ</param>
        /// <returns>閾値Dic</returns>
        public static Dictionary<MarkUnitType, double> GetThreshold(int imageFileOrderNumber, ScannedDataEntity scannedDataEntity)
        {
            // Thresholds come straight from the scanned data for this one image, keyed by mark
            // unit type.
            return scannedDataEntity.GetThreshold(imageFileOrderNumber);
        }

        /// <summary>
        /// 複数イメージに対する閾値を設定する
        /// </summary>
        /// <param name="imageFileOrderNumbers">対象イメージファイル番号コレクション</param>
        /// <param name="scannedDataEntity">解析したデータ</param>
        /// <returns>閾値Dic</returns>
        public static Dictionary<MarkUnitType, double> GetThreshold(IEnumerable<Int32> imageFileOrderNumbers, ScannedDataEntity scannedDataEntity)
        {
            // Passes the whole collection to ScannedDataEntity.GetThreshold in one call.
            return scannedDataEntity.GetThreshold(imageFileOrderNumbers);
        }


        /// <summary>
        /// 複数イメージに対する閾値を設定する
        /// </summary>
        /// <param name="imageFileOrderNumbers">対象イメージファイル番号コレクション</param>
        /// <param name="scannedDataEntity">解析したデータ</param>
        /// <param name="licenseCode">ライセンスコード</param>
        /// <returns>閾値Dic</returns>
        public static Dictionary<MarkUnitType, double> GetThreshold(IEnumerable<Int32> imageFileOrderNumbers, ScannedDataEntity scannedDataEntity,string licenseCode)
        {
            // Performs the same lookup, with the license code passed through as given.
            return scannedDataEntity.GetThreshold(imageFileOrderNumbers , licenseCode);
        }


        /// <summary>
        /// セルの情報を再生成する
        /// </summary>
        /// <param name="sourceTable">セル選択等により、選択されているセル情報</param>
        /// <param name="scannedDataEntity">解析したデータ</param>
        /// <param name="readSettingEntity">読取設定情報</param>
        /// <param name="onlyRawCell">未確認情報のみ上書き</param>
        /// <remarks>同一シートの画像に対して一括で解析後、解析後とは異なる真偽値テーブル的なsourceTableを受け取り、
        /// sourceTableに該当するセルの情報を再生成するメソッド。</remarks>
        public static void ReCreateCellValue(
            DataTable sourceTable,
            ref ScannedDataEntity scannedDataEntity,
            ReadSettingEntity readSettingEntity,
            bool onlyRawCell)
        {
            using (ScannedDataDAO sdDAO = new ScannedDataDAO(
                scannedDataEntity.GetConnectionString(),
                scannedDataEntity.targetDBType, false))
            {
                // sheetOrderNumber must be stored as long in the source table; a sheet listed
                // twice is rebuilt twice.
                foreach (DataRow sourceRow in sourceTable.Rows)
                {
                    int sheetOrderNumber = (int)sourceRow.Field<long>("sheetOrderNumber");

                    // 値を作るImage 順にソート済み
                    DataRow[] imageFileRows = scannedDataEntity.GetImageFileRows(sheetOrderNumber);

                    int[] imageFileOrderNumbers = imageFileRows.Select(row => (int)row.Field<long>("imageFileOrderNumber")).ToArray();
                    foreach (DataRow imageFileRow in imageFileRows)
                    {
                        // Each image gets its own threshold before its cells are rebuilt, and
                        // images are handled in the order GetImageFileRows returns them.
                        int imageFileOrderNumber = (Int32)imageFileRow.Field<long>("imageFileOrderNumber");
                        // 閾値を取得する
                        Dictionary<MarkUnitType, double> threshold = GetThreshold(imageFileOrderNumber, scannedDataEntity);

                        // 読み取る内容を設定する
                        CreateCellValue(imageFileRow, threshold, ref scannedDataEntity, readSettingEntity, onlyRawCell);
                    }
                }
            }
        }



        /// <summary>
        /// 指定セルの情報を再生成する
        /// </summary>
        /// <param name="imageFileRow">指定された行</param>
        /// <param name="scannedDataEntity">解析したデータ</param>
        /// <param name="readSettingEntity">読取設定情報</param>
        /// <param name="onlyRawCell">未確認情報のみ上書き</param>
        public static void ReCreateCellValue(
            DataRow imageFileRow,
            ref ScannedDataEntity scannedDataEntity,
            ReadSettingEntity readSettingEntity,
            bool onlyRawCell)
        {
            // 閾値を取得する
            Dictionary<MarkUnitType, double> threshold = GetThreshold((int)imageFileRow.Field<long>("imageFileOrderNumber"), scannedDataEntity);

            // 読み取る内容を設定する
            CreateCellValue(imageFileRow, threshold, ref scannedDataEntity, readSettingEntity, onlyRawCell);
        }

        /// <summary>
        /// 指定行の情報を再生成する
        /// </summary>
        /// <param name="sheetOrderNumber">対象シート番号</param>
        /// <param name="scannedDataEntity">解析したデータ</param>
        /// <param name="readSettingEntity">読取設定情報</param>
        /// <param name="onlyRawCell">未確認情報のみ上書き</param>
        public static void ReCreateCellValue(
                int sheetOrderNumber,
                ref ScannedDataEntity scannedDataEntity,
                ReadSettingEntity readSettingEntity,
                bool onlyRawCell)
        {
            // 値を作るImage 順にソート済み
            DataRow[] imageFileRows = scannedDataEntity.GetImageFileRows(sheetOrderNumber);

            int[] imageFileOrderNumbers = imageFileRows.Select(row => (int)row.Field<long>("imageFileOrderNumber")).ToArray();
            using (ScannedDataDAO sdDAO = new ScannedDataDAO(
                                scannedDataEntity.GetConnectionString(),
                                scannedDataEntity.targetDBType, false))
            {
                // The sheet's images are rebuilt one after another, and each writes its own
                // groups' cells using its own threshold.
                foreach (DataRow imageFileRow in imageFileRows)
                {
                    int imageFileOrderNumber = (Int32)imageFileRow.Field<long>("imageFileOrderNumber");
                    // 閾値を取得する
                    Dictionary<MarkUnitType, double> threshold = GetThreshold(imageFileOrderNumber, scannedDataEntity);

                    // 読み取る内容を設定する
                    CreateCellValue(imageFileRow, threshold, ref scannedDataEntity, readSettingEntity, onlyRawCell);
                }
            }
        }
    }
}
