/*
 * Builds, for one data unit (an exam or a subject test), a one-row-per-sheet table for the
 * sheet-sorting screen and maps rows back to their image files. The exam constructor reads its own
 * subject mark and conversion settings and keeps only the given sheet types. The subject-test
 * constructor takes both values from the caller and lists every sheet. Both constructors fill
 * scannedDataEntity first, because CreateDisplayDt and the image methods read through it. The
 * hidden sheetOrderNumber column links a displayed row back to the sheet's image rows in
 * GetImageFileList and GetImageList.
 */
using Core;
using Definition;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DBType = Core.BaseDAO.DBType;

namespace ReadSheetSorter
{
    /// <summary>
    /// 読み取りデータ振り分けの対象となる1つのデータユニット（試験または科目のテスト）。
    /// その読み取り済み用紙を1行1枚の表示用テーブル（displayDt）にして持つ。
    /// displayDtの列は、キー項目と「科目」、最後に非表示の sheetOrderNumber。
    /// </summary>
    public class TestSort
    {
        /// <summary>
        /// 表示用テーブルの用紙番号列（最後の列。振り分け画面では非表示）
        /// </summary>
        private const string COLUMNNAME_SHEETORDERNUMBER = "sheetOrderNumber";

        /// <summary>
        /// 科目欄の表示名
        /// </summary>
        private const string COLUMNNAME_SUBJECT = "科目";

        /// <summary>
        /// データユニットID
        /// </summary>
        public long testID;

        /// <summary>
        /// 画面に表示する名前（振り分け画面のコンボボックスが表示するのでプロパティ）
        /// </summary>
        public string testName { get; set; }

        /// <summary>
        /// このデータユニットの科目（データユニットの「科目」オプション値）。振り分け先になったとき、用紙の科目欄にこの値が入る。
        /// </summary>
        public string subjectMark;

        /// <summary>
        /// 試験（親データユニット）かどうか
        /// </summary>
        public bool isExam;

        /// <summary>
        /// 表示値の文字列変換設定
        /// </summary>
        public DataTable stringConvertSettingTable;

        /// <summary>
        /// このデータユニットの読み取りデータ
        /// </summary>
        public ScannedDataEntityUseDataUnit scannedDataEntity;

        /// <summary>
        /// 表示用テーブル
        /// </summary>
        public DataTable displayDt;

        /// <summary>
        /// 試験：指定した用紙の種類の用紙のうち、まだ試験に残っている（振り分けられていない）ものを並べる。
        /// </summary>
        public TestSort(long testID, string connectionString, DataunitEntity dataunitEntity, string[] sheetTypes)
        {
            this.isExam = true;
            this.testID = testID;
            this.testName = dataunitEntity.GetDataunitName(testID);
            this.subjectMark = dataunitEntity.GetOptionValue(testID, COLUMNNAME_SUBJECT);
            this.scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connectionString, testID, DBType.SQLite, true, false, false);
            this.stringConvertSettingTable = this.scannedDataEntity.GetStringConvertSetting();
            // Must come after the two lines above, because CreateDisplayDt reads scannedDataEntity
            // and stringConvertSettingTable.
            this.displayDt = this.CreateDisplayDt(sheetTypes);
        }

        /// <summary>
        /// 科目のテスト：そのデータユニットの読み取り済み用紙を全て並べる。
        /// </summary>
        public TestSort(long testID, string connectionString, DataunitEntity dataunitEntity, DataTable stringConvertSettingTable, string subjectMark)
        {
            this.isExam = false;
            this.testID = testID;
            this.testName = dataunitEntity.GetDataunitName(testID);
            // A subject test does not read its own 科目 option; it uses the subject mark the caller
            // passes, and it also receives the conversion settings from the caller.
            this.subjectMark = subjectMark;
            this.scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connectionString, testID, DBType.SQLite, true, false, false);
            this.stringConvertSettingTable = stringConvertSettingTable;
            // A null sheetTypes turns off the sheet-type filter in CreateDisplayDt, so every
            // scanned sheet of the unit gets a row.
            this.displayDt = this.CreateDisplayDt(null);
        }

        /// <summary>
        /// 用紙1枚を1行にした表示用テーブルを作る。sheetTypesがnullでなければ、その種類の用紙だけを並べる。
        /// </summary>
        private DataTable CreateDisplayDt(string[] sheetTypes)
        {
            var dt = new DataTable();
            var columnNames = new List<string>(this.scannedDataEntity.GetColumnDisplayNames(true));
            // The subject column is appended only when the full list from GetColumnDisplayNames()
            // has it and the list read with true does not, so 科目 is shown once and never
            // duplicated.
            if (!columnNames.Contains(COLUMNNAME_SUBJECT) && this.scannedDataEntity.GetColumnDisplayNames().Contains(COLUMNNAME_SUBJECT))
            {
                columnNames.Add(COLUMNNAME_SUBJECT);
            }
            foreach (string columnName in columnNames)
            {
                dt.Columns.Add(columnName, typeof(string));
            }
            // Added after all the string columns, as a long, so each displayed row can be mapped
            // back to its sheet; the int cast in the image methods assumes the value fits in an
            // int.
            dt.Columns.Add(COLUMNNAME_SHEETORDERNUMBER, typeof(long));

            foreach (int sheetOrderNumber in this.scannedDataEntity.GetSheetOrderNumbers())
            {
                // A sheet without images has type "", so it is kept only when sheetTypes contains
                // "".
                if (sheetTypes != null && !sheetTypes.Contains(this.GetSheetType(sheetOrderNumber)))
                {
                    continue;
                }
                DataRow row = dt.NewRow();
                foreach (string columnName in columnNames)
                {
                    DataRow cell = this.scannedDataEntity.GetScannedDataCell(sheetOrderNumber, columnName);
                    // When a sheet has no cell for a column, that field stays DBNull rather than
                    // "".
                    if (cell != null)
                    {
                        row[columnName] = cell.Field<string>("cellValue");
                    }
                }
                row[COLUMNNAME_SHEETORDERNUMBER] = (long)sheetOrderNumber;
                dt.Rows.Add(row);
            }

            // Conversion runs only when the settings table has rows. Encode takes dt by reference,
            // so the method returns whatever table Encode leaves in dt.
            if (this.stringConvertSettingTable != null && this.stringConvertSettingTable.Rows.Count > 0)
            {
                string stringConvertPatternDirectoryPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
                new StringConvertor(stringConvertPatternDirectoryPath, this.stringConvertSettingTable).Encode(ref dt);
            }
            return dt;
        }

        /// <summary>
        /// 用紙の種類（先頭の画像のページの種類）。画像のない用紙は ""。
        /// </summary>
        private string GetSheetType(int sheetOrderNumber)
        {
            DataRow[] imageFileRows = this.scannedDataEntity.GetImageFileRows(sheetOrderNumber);
            if (imageFileRows.Length == 0)
            {
                return "";
            }
            // The type comes from the page of the first image row in the order GetImageFileRows
            // returns them, not after sorting by pageNumber as the image methods do.
            return this.scannedDataEntity.GetScannedDataPage((int)imageFileRows[0].Field<long>("scannedDataPageID")).Field<string>("sheetType");
        }

        /// <summary>
        /// 表示用テーブルのindex行目の用紙の画像ファイル（フルパス）をページ順に返す。
        /// </summary>
        public List<string> GetImageFileList(int index)
        {
            // index counts rows of the displayDt field, so it must refer to this table and not to
            // a filtered or re-sorted copy.
            int sheetOrderNumber = (int)this.displayDt.Rows[index].Field<long>(COLUMNNAME_SHEETORDERNUMBER);
            string imageDirectoryPath = Path.Combine(ReadDataSorter.GetCurrentSaveDirectoryPath(this.testID), "Image");
            return this.scannedDataEntity.GetImageFileRows(sheetOrderNumber)
                .OrderBy(r => r.Field<long>("pageNumber"))
                .Select(r => Path.Combine(imageDirectoryPath, r.Field<string>("fileName")))
                .ToList();
        }

        /// <summary>
        /// 表示中のテーブル（displayDt）のindex行目の用紙の画像を、用紙の種類のページの角度に回して縮小表示用のImageにして返す。
        /// 見つからない画像ファイルは飛ばす。
        /// </summary>
        public List<Image> GetImageList(int index, SheetInfoEntity sheetInfoEntity, DataTable displayDt)
        {
            var imageList = new List<Image>();
            // This method reads the displayDt parameter, not the field, so index refers to rows of
            // the table the caller passes; that table must still have the sheetOrderNumber column.
            int sheetOrderNumber = (int)displayDt.Rows[index].Field<long>(COLUMNNAME_SHEETORDERNUMBER);
            string imageDirectoryPath = Path.Combine(ReadDataSorter.GetCurrentSaveDirectoryPath(this.testID), "Image");
            // 角度は、拡大表示（DisplayReadSheetWindow）と同じく、ページ順に並べた画像の位置で用紙の種類のページの角度を引く
            int pageIndex = 0;
            foreach (DataRow imageFileRow in this.scannedDataEntity.GetImageFileRows(sheetOrderNumber).OrderBy(r => r.Field<long>("pageNumber")))
            {
                string filePath = Path.Combine(imageDirectoryPath, imageFileRow.Field<string>("fileName"));
                string sheetType = this.scannedDataEntity.GetScannedDataPage((int)imageFileRow.Field<long>("scannedDataPageID")).Field<string>("sheetType");
                List<int> angles = sheetInfoEntity.getSheetAngleFromSheetType(sheetType);
                // The angle is picked by the image's position in page order. For example, if the
                // sheet type has the angles [90, 180], the first image turns 90 and the second
                // 180; a third image gets 0 because the list has no entry for it.
                double angle = pageIndex < angles.Count ? angles[pageIndex] : 0;
                // The counter advances before the file-exists check, so a missing file does not
                // shift the angles of the pages after it.
                pageIndex++;
                if (!File.Exists(filePath))
                {
                    continue;
                }

                var image = new Image();
                image.Source = ImageControler.GetImageSouce(filePath, 150, 150, angle);
                image.Height = 150;
                image.Stretch = Stretch.Uniform;
                imageList.Add(image);
            }
            return imageList;
        }
    }
}
