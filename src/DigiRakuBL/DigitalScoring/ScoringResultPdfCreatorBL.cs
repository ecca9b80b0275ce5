/*
 * Renders scoring result PDFs, one file per display row. Each file takes the sheet's scanned page
 * images in page order and copies them to 24-bit bitmaps, which are binarized if requested.
 * Per-question ink and stamp PNGs are overlaid at each question's frame, converted from mm to
 * pixels. A red score frame is drawn on the first page, and PdfDealer writes the pages as A4.
 * OutputScoringResultPDF loops over a whole table and resets the static NonStopExceptionList.
 * OutputScoringResultPDF_oneFile does one row and leaves that list alone, so its entries build up
 * until the next batch call. Overlay failures go into that list rather than stopping output.
 * MakeShioriData and MargePDF serve merging the files into one PDF.
 */
using Core;
using Definition;
using Definition.QuestionSetting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;

namespace DigitalScoring
{
    /// <summary>
    /// 採点結果PDF。1人（1行）につき1ファイル：読み取った答案の各ページに、設問ごとの添削の書き込み画像
    /// （(画像名)_(シリアル)_(設問名).png）とスタンプ画像（..._stamp.png）を設問の枠の位置に重ね、
    /// 1ページ目の右上に得点（と観点別得点）の枠を描く。
    /// </summary>
    public class ScoringResultPdfCreatorBL
    {
        /// <summary>
        /// 出力を止めずに記録した例外（書き込み画像が読めない等）。出力のたびに新しくなる。
        /// </summary>
        public static List<Exception> NonStopExceptionList { get; private set; } = new List<Exception>();

        /// <summary>統合した採点結果（自分）の書き込みのシリアル番号</summary>
        private const string RESULT_SERIAL_NUMBER = "-9999999";
        /// <summary>
        /// This text is both the column read for the total score and the label printed in the score
        /// frame.
        /// </summary>
        private const string SCORE_COLUMN_NAME = "得点";
        private const string SHEET_ORDER_NUMBER_COLUMN_NAME = "sheetOrderNumber";
        /// <summary>しおり名にする列（あるものを順に並べる）</summary>
        private static readonly string[] SHIORI_COLUMN_NAMES = { "年", "クラス", "番号", "氏名" };

        /// <summary>
        /// displayDT の行ごとに採点結果PDFを outPutDirectoryPath へ出力する。答案画像の無い行は出力しない。
        /// </summary>
        /// <param name="shioriDict">出力したファイルのパス→しおり名</param>
        public static IEnumerable<string> OutputScoringResultPDF(SheetInfoEntity sheetInfoEntity, string connStringScannedData, string connStringQuestionSetting, long parentDataUnitID, string sheetType, string currentSaveDirectoryPath, DataTable displayDT, string outPutDirectoryPath, out Dictionary<string, string> shioriDict, bool isCheckedOutputCategoryScore, bool isCheckedOutputScoringResultBinarization, bool isCheckedOutputTotalScoringFrame, bool isCheckedOutputCategoryScoringFrame, Window owner, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool isFrameLess, bool isPrideren)
        {
            // The list is reset only here, so exceptions from earlier one-file calls are dropped
            // at the start of each batch.
            NonStopExceptionList = new List<Exception>();
            shioriDict = new Dictionary<string, string>();
            List<string> filePathList = new List<string>();

            // One scanned data entity is shared by all rows. Its isFrameLess setting later reaches
            // LocationAdjuster through scannedDataEntity.isFrameLess.
            var scannedDataEntity = new ScannedDataEntityUseDataUnit(connStringScannedData, parentDataUnitID, BaseDAO.DBType.SQLite, true, isFrameLess, false);
            SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator = new SheetSaveDirectoryPathCreatorForScoring();
            // Question settings are loaded only when a category output is wanted. When they are
            // null, CreateScoreLines skips category lines.
            QuestionSettingEntity questionSettingEntity = (isCheckedOutputCategoryScore || isCheckedOutputCategoryScoringFrame)
                ? new QuestionSettingEntityWithScorer(connStringQuestionSetting, parentDataUnitID, sheetInfoEntity, sheetType, BaseDAO.DBType.SQLite)
                : null;
            Directory.CreateDirectory(outPutDirectoryPath);

            foreach (DataRow displayDr in displayDT.Rows)
            {
                // Deleted rows are skipped because reading their current values throws.
                if (displayDr.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                string shioriName;
                // The two category flags are OR-ed into one argument, so asking only for the
                // category frame has the same effect as asking for category scores.
                string filePath = OutputOneFile(sheetInfoEntity, currentSaveDirectoryPath, displayDr, outPutDirectoryPath, scannedDataEntity, sheetSaveDirectoryPathCreator, out shioriName,
                    questionSettingEntity, isCheckedOutputCategoryScore || isCheckedOutputCategoryScoringFrame, isCheckedOutputScoringResultBinarization, isCheckedOutputTotalScoringFrame, downloadDataEntity_GGLCLSRM, isPrideren);
                // A null path means the row had no usable sheet order number or no images, so
                // nothing was written for it.
                if (filePath != null)
                {
                    filePathList.Add(filePath);
                    shioriDict[filePath] = shioriName;
                }
            }
            return filePathList;
        }

        /// <summary>
        /// 1人分（displayDr）の採点結果PDFを出力する。
        /// </summary>
        /// <returns>出力したファイルのパス。答案画像の無い行は null</returns>
        public static string OutputScoringResultPDF_oneFile(SheetInfoEntity sheetInfoEntity, string connStringScannedData, string connStringQuestionSetting, long parentDataUnitID, string sheetType, string currentSaveDirectoryPath, DataRow displayDr, string outPutDirectoryPath, ScannedDataEntityUseDataUnit scannedDataEntity, SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator, out string shioriName, bool isCheckedOutputCategoryScore, bool isCheckedOutputScoringResultBinarization, bool isCheckedOutputTotalScoringFrame, bool isCheckedOutputCategoryScoringFrame, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool isFrameLess, bool isPrideren)
        {
            // The question settings are built again on each call, while the scanned data entity
            // and path creator come from the caller so they can be reused across rows.
            QuestionSettingEntity questionSettingEntity = (isCheckedOutputCategoryScore || isCheckedOutputCategoryScoringFrame)
                ? new QuestionSettingEntityWithScorer(connStringQuestionSetting, parentDataUnitID, sheetInfoEntity, sheetType, BaseDAO.DBType.SQLite)
                : null;
            Directory.CreateDirectory(outPutDirectoryPath);
            return OutputOneFile(sheetInfoEntity, currentSaveDirectoryPath, displayDr, outPutDirectoryPath, scannedDataEntity, sheetSaveDirectoryPathCreator, out shioriName,
                questionSettingEntity, isCheckedOutputCategoryScore || isCheckedOutputCategoryScoringFrame, isCheckedOutputScoringResultBinarization, isCheckedOutputTotalScoringFrame, downloadDataEntity_GGLCLSRM, isPrideren);
        }

        /// <summary>
        /// 一時ファイルをしおり付きで1つのPDFにまとめる。
        /// </summary>
        public static void MargePDF(string destFilePath, IEnumerable<string> soucesFilePaths, IDictionary<string, string> shioriDict = null)
        {
            new PdfDealer.PdfDealer().Merge(destFilePath, soucesFilePaths, shioriDict);
        }

        /// <summary>
        /// displayDT の行ごとのしおり名（シート番号→しおり名）。
        /// </summary>
        public static Dictionary<string, string> MakeShioriData(string connStringScannedData, string connStringQuestionSetting, long parentDataUnitID, string currentSaveDirectoryPath, DataTable displayDT, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            var scannedDataEntity = new ScannedDataEntityUseDataUnit(connStringScannedData, parentDataUnitID, BaseDAO.DBType.SQLite, false, false, false);
            Dictionary<string, string> shioriDict = new Dictionary<string, string>();
            foreach (DataRow displayDr in displayDT.Rows)
            {
                // Keys here are the sheet order number text, unlike OutputScoringResultPDF, whose
                // shioriDict is keyed by output file path. Without that column the result is
                // empty.
                if (displayDr.RowState == DataRowState.Deleted || !displayDT.Columns.Contains(SHEET_ORDER_NUMBER_COLUMN_NAME))
                {
                    continue;
                }
                shioriDict[displayDr[SHEET_ORDER_NUMBER_COLUMN_NAME].ToString()] = CreateShioriName(displayDr, scannedDataEntity, downloadDataEntity_GGLCLSRM);
            }
            return shioriDict;
        }

        #region 1人分の出力

        private static string OutputOneFile(SheetInfoEntity sheetInfoEntity, string currentSaveDirectoryPath, DataRow displayDr, string outPutDirectoryPath, ScannedDataEntityUseDataUnit scannedDataEntity, SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator, out string shioriName,
            QuestionSettingEntity questionSettingEntity, bool outputCategoryScore, bool binarization, bool outputTotalScore, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool isPrideren)
        {
            // The shiori name is computed first so that the out parameter is set even when no file
            // is produced.
            shioriName = CreateShioriName(displayDr, scannedDataEntity, downloadDataEntity_GGLCLSRM);

            int sheetOrderNumber;
            if (!displayDr.Table.Columns.Contains(SHEET_ORDER_NUMBER_COLUMN_NAME) || !int.TryParse(displayDr[SHEET_ORDER_NUMBER_COLUMN_NAME].ToString(), out sheetOrderNumber))
            {
                return null;
            }
            // Pages are sorted by pageNumber, and a DBNull page number sorts as 0. OrderBy is
            // stable, so equal numbers keep their query order.
            DataRow[] imageFileRows = scannedDataEntity.GetImageFileRows(sheetOrderNumber)
                .OrderBy(row => row["pageNumber"] == DBNull.Value ? 0 : Convert.ToInt64(row["pageNumber"])).ToArray();
            if (imageFileRows.Length == 0)
            {
                return null;
            }

            // Score lines are built before any image work; an empty list means no frame is drawn.
            List<string> scoreLines = CreateScoreLines(displayDr, questionSettingEntity, outputCategoryScore, outputTotalScore, isPrideren);

            List<System.Drawing.Image> pages = new List<System.Drawing.Image>();
            try
            {
                // Every page bitmap is added to pages as soon as it is made, so the finally block
                // disposes them all, even if a later page or the PDF write throws.
                foreach (DataRow imageFileRow in imageFileRows)
                {
                    pages.Add(CreatePageImage(imageFileRow, sheetInfoEntity, currentSaveDirectoryPath, scannedDataEntity, sheetSaveDirectoryPathCreator, binarization));
                }
                if (scoreLines.Count > 0)
                {
                    // Every entry in pages is a Bitmap from CreatePageImage, so this cast holds.
                    DrawScoreFrame((Bitmap)pages[0], scoreLines);
                }

                // The sheet order number is padded to six digits: sheet 12 gives "000012_"
                // followed by ToSafetyName of the shiori name and ".pdf". Numbers above 999999
                // keep all their digits.
                string filePath = Path.Combine(outPutDirectoryPath, sheetOrderNumber.ToString("000000") + "_" + Normalization.ToSafetyName(shioriName) + ".pdf");
                new PdfDealer.PdfDealer().OutputImage(pages, filePath, PdfDealer.PdfDealer.PageSize.A4);
                return filePath;
            }
            finally
            {
                foreach (var page in pages)
                {
                    page.Dispose();
                }
            }
        }

        /// <summary>
        /// しおり名：年・クラス・番号・氏名のうち行にあるもの。氏名が無くクラスルームの提出物なら提出者名、
        /// どれも無ければシート番号。
        /// </summary>
        private static string CreateShioriName(DataRow displayDr, ScannedDataEntity scannedDataEntity, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            // Parts keep the fixed order of SHIORI_COLUMN_NAMES and skip missing or blank columns.
            // For example, 年 "3", クラス "2" and 番号 " 15 " give "3 2 15".
            List<string> parts = SHIORI_COLUMN_NAMES
                .Where(name => displayDr.Table.Columns.Contains(name) && !string.IsNullOrWhiteSpace(displayDr[name].ToString()))
                .Select(name => displayDr[name].ToString().Trim()).ToList();

            int sheetOrderNumber;
            // This only checks that the sheet order number parses; the text is parsed again where
            // it is needed.
            bool hasSheet = displayDr.Table.Columns.Contains(SHEET_ORDER_NUMBER_COLUMN_NAME) && int.TryParse(displayDr[SHEET_ORDER_NUMBER_COLUMN_NAME].ToString(), out sheetOrderNumber);
            // The download table is consulted only when none of the four columns gave a value.
            if (hasSheet && !parts.Any() && downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.DownloadDataTable != null)
            {
                // The sheet's first image row is matched to the download row by
                // imageFileOrderNumber, compared as text.
                DataRow imageFileRow = scannedDataEntity.GetImageFileRows(int.Parse(displayDr[SHEET_ORDER_NUMBER_COLUMN_NAME].ToString())).FirstOrDefault();
                if (imageFileRow != null)
                {
                    string imageFileOrderNumber = imageFileRow["imageFileOrderNumber"].ToString();
                    DataRow downloadRow = downloadDataEntity_GGLCLSRM.DownloadDataTable.AsEnumerable()
                        .FirstOrDefault(row => row["ImageFileOrderNumber"].ToString() == imageFileOrderNumber);
                    if (downloadRow != null && downloadDataEntity_GGLCLSRM.DownloadDataTable.Columns.Contains("STUDENTNAME") && !string.IsNullOrWhiteSpace(downloadRow["STUDENTNAME"].ToString()))
                    {
                        parts.Add(downloadRow["STUDENTNAME"].ToString());
                    }
                }
            }
            // The sheet order number is the last fallback; with no such value the name is an empty
            // string.
            if (!parts.Any() && hasSheet)
            {
                parts.Add(displayDr[SHEET_ORDER_NUMBER_COLUMN_NAME].ToString());
            }
            return string.Join(" ", parts);
        }

        /// <summary>
        /// 得点枠の行：得点（行の「得点」）と、観点別得点（観点ごとの項目の得点。isPrideren なら全観点、でなければ最初の観点）。
        /// </summary>
        private static List<string> CreateScoreLines(DataRow displayDr, QuestionSettingEntity questionSettingEntity, bool outputCategoryScore, bool outputTotalScore, bool isPrideren)
        {
            List<string> lines = new List<string>();
            if (outputTotalScore && displayDr.Table.Columns.Contains(SCORE_COLUMN_NAME))
            {
                lines.Add(SCORE_COLUMN_NAME + "　" + displayDr[SCORE_COLUMN_NAME]);
            }
            if (outputCategoryScore && questionSettingEntity != null)
            {
                List<string> categoryNameList = questionSettingEntity.GetQuestionCategoryNameList();
                // With isPrideren every category is listed; otherwise only the first one. An empty
                // category list adds nothing.
                foreach (string categoryName in isPrideren ? categoryNameList : categoryNameList.Take(1).ToList())
                {
                    foreach (string categoryItemName in questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName))
                    {
                        decimal score = QuestionSettingIF.ScorerIF.GetScore(displayDr, questionSettingEntity, categoryName, categoryItemName);
                        lines.Add(categoryItemName + "　" + score);
                    }
                }
            }
            return lines;
        }

        #endregion 1人分の出力

        #region ページ画像

        /// <summary>
        /// 答案1ページ：保存した読取画像（二値化の指定があれば白黒にする）に、設問ごとの書き込み・スタンプ画像を重ねる。
        /// 書き込みが重ねられない設問は NonStopExceptionList に記録して飛ばす。
        /// </summary>
        private static Bitmap CreatePageImage(DataRow imageFileRow, SheetInfoEntity sheetInfoEntity, string currentSaveDirectoryPath, ScannedDataEntityUseDataUnit scannedDataEntity, SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator, bool binarization)
        {
            // The saved image is looked up in the directory the path creator builds for images
            // read without error.
            string imageDirectoryPath = sheetSaveDirectoryPathCreator.CreateSaveImageFileDirectoryPath(imageFileRow, currentSaveDirectoryPath, scannedDataEntity, Enums.ReadErrorType.NoError);
            string imageFilePath = Path.Combine(imageDirectoryPath, imageFileRow["fileName"].ToString());

            Bitmap page;
            // The scan is copied into a new 24-bit RGB bitmap. Binarize's byte loop assumes 3
            // bytes per pixel, and Graphics.FromImage throws on indexed pixel formats. Disposing
            // the source also releases the file.
            using (Bitmap source = LoadBitmap(imageFilePath))
            {
                page = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb);
                // The scan's resolution is kept because later mm-to-pixel conversions depend on
                // it.
                page.SetResolution(source.HorizontalResolution, source.VerticalResolution);
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.DrawImage(source, 0, 0, source.Width, source.Height);
                }
            }
            if (binarization)
            {
                Binarize(page);
            }

            // A failure while overlaying is recorded, and the page is still returned with the
            // overlays drawn so far. A failure to load the scan itself propagates to the caller.
            try
            {
                DrawInkImages(page, imageFileRow, imageFilePath, sheetInfoEntity, scannedDataEntity);
            }
            catch (Exception ex)
            {
                NonStopExceptionList.Add(ex);
            }
            return page;
        }

        private static void DrawInkImages(Bitmap page, DataRow imageFileRow, string imageFilePath, SheetInfoEntity sheetInfoEntity, ScannedDataEntityUseDataUnit scannedDataEntity)
        {
            // Image rows not linked to a scanned data page get no overlays.
            if (imageFileRow["scannedDataPageID"] == DBNull.Value)
            {
                return;
            }
            int imageFileOrderNumber = Convert.ToInt32(imageFileRow["imageFileOrderNumber"]);
            int scannedDataPageID = Convert.ToInt32(imageFileRow["scannedDataPageID"]);
            DataRow scannedDataPage = scannedDataEntity.GetScannedDataPage(scannedDataPageID);
            string identifierValue = scannedDataPage["identifierValue"].ToString();
            DataRow sheet = sheetInfoEntity.GetSheet(scannedDataPage["sheetType"].ToString());
            DataRow sheetPage = sheetInfoEntity.GetSheetPage(identifierValue);
            float sheetWidth = Convert.ToSingle(sheetPage["width"]);
            float sheetHeight = Convert.ToSingle(sheetPage["height"]);

            // 位置補正済みの画像なら、用紙上の枠を画像上の位置に合わせる
            DataRow[] imageAdjustPointRows = scannedDataEntity.GetImageAdjustPoint(imageFileOrderNumber);
            // Frames are moved to the image's positions only when adjust points were recorded for
            // this image.
            LocationAdjuster locationAdjuster = imageAdjustPointRows.Length > 0
                ? LocationAdjuster.NewLocationAdjuster(sheetInfoEntity.GetAdjustPoint(identifierValue, Convert.ToInt64(sheet["ID"])), imageAdjustPointRows, sheetWidth, sheetHeight, scannedDataEntity.isFrameLess)
                : null;
            // The extra margin, in mm, around each frame comes from configuration, with "0.0" as
            // the default.
            float extensionArea = Convert.ToSingle(ConfigControler.GetUserConfigOrApplicationConfigValue("DigitalScoring_extensionArea_mm", "0.0"));

            string imageDirectoryPath = Path.GetDirectoryName(imageFilePath);
            string imageFileNameWithoutExtension = Path.GetFileNameWithoutExtension(imageFilePath);
            // Order matters: the merged result, under RESULT_SERIAL_NUMBER, is tried before the
            // user's own strokes.
            string[] strokeFileNames =
            {
                CommonConfirmerIF.StrokeFileNameManager.GetFileName(imageFilePath, RESULT_SERIAL_NUMBER),
                CommonConfirmerIF.StrokeFileNameManager.GetFileName(imageFilePath),
            };

            using (Graphics g = Graphics.FromImage(page))
            {
                foreach (DataRow group in scannedDataEntity.GetGroups(scannedDataPageID))
                {
                    string safetyQuestionName = Normalization.ToSafetyName(group["displayName"].ToString());
                    // 統合結果の書き込みがあればそれを、無ければ自分の書き込みを重ねる
                    string strokeFileName = strokeFileNames.FirstOrDefault(name =>
                        File.Exists(Path.Combine(imageDirectoryPath, name.Replace(".isf", "_" + safetyQuestionName + ".png"))) ||
                        File.Exists(Path.Combine(imageDirectoryPath, name.Replace(".isf", "_" + safetyQuestionName + "_stamp.png"))));
                    if (strokeFileName == null)
                    {
                        continue;
                    }

                    // The position comes from the first part of the group's first mark category;
                    // groups with neither are skipped.
                    DataRow[] markCategoryRows = scannedDataEntity.GetMarkCategory(Convert.ToInt32(group["groupID"]));
                    if (markCategoryRows.Length == 0)
                    {
                        continue;
                    }
                    DataRow[] mapMarkCategoryPartsRows = sheetInfoEntity.GetMapMarkCategoryParts(Convert.ToInt32(markCategoryRows[0]["markCategoryID"]));
                    if (mapMarkCategoryPartsRows.Length == 0)
                    {
                        continue;
                    }
                    DataRow partRow = sheetInfoEntity.GetPart(Convert.ToInt32(mapMarkCategoryPartsRows[0]["partId"]));
                    RectangleF rect_mm = new RectangleF(Convert.ToSingle(partRow["X"]), Convert.ToSingle(partRow["Y"]), Convert.ToSingle(partRow["width"]), Convert.ToSingle(partRow["height"]));
                    if (locationAdjuster != null)
                    {
                        rect_mm = locationAdjuster.Adjust(rect_mm);
                    }
                    // 書き込み画像は拡張領域込みで切り出した画像の大きさ（用紙からはみ出す場合は枠のまま）
                    if (rect_mm.X - extensionArea > 0 && rect_mm.Y - extensionArea > 0 &&
                        rect_mm.Width + extensionArea * 2 < sheetWidth && rect_mm.Height + extensionArea * 2 < sheetHeight)
                    {
                        rect_mm.Inflate(extensionArea, extensionArea);
                    }
                    // mm become pixels through the page's dpi: at 200 dpi, 10 mm is 10 × 200 /
                    // 25.4 ≈ 78.7 px.
                    RectangleF rect_pix = new RectangleF(
                        rect_mm.X * page.HorizontalResolution / 25.4f, rect_mm.Y * page.VerticalResolution / 25.4f,
                        rect_mm.Width * page.HorizontalResolution / 25.4f, rect_mm.Height * page.VerticalResolution / 25.4f);
                    int angle = partRow["angle"] == DBNull.Value ? 0 : Convert.ToInt32(partRow["angle"]);

                    // The stamp is drawn after the ink, so it lies on top of it.
                    foreach (string suffix in new[] { ".png", "_stamp.png" })
                    {
                        string inkFilePath = Path.Combine(imageDirectoryPath, strokeFileName.Replace(".isf", "_" + safetyQuestionName + suffix));
                        if (!File.Exists(inkFilePath))
                        {
                            continue;
                        }
                        try
                        {
                            using (Bitmap ink = LoadBitmap(inkFilePath))
                            {
                                // 回転して表示した枠に書き込んだ画像は、用紙の向きに戻して重ねる
                                ink.RotateFlip(GetRotateBack(angle));
                                // The overlay is stretched to rect_pix whatever its own pixel size
                                // is.
                                g.DrawImage(ink, rect_pix);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Each failed overlay is wrapped with its path and recorded, and the
                            // loop moves on to the next file.
                            NonStopExceptionList.Add(new IOException("書き込み画像を重ねられませんでした。" + inkFilePath, ex));
                        }
                    }
                }
            }
        }

        private static RotateFlipType GetRotateBack(int angle)
        {
            // The angle is normalized into 0–359 first, so -90 becomes 270. Angles that are not
            // multiples of 90 get no rotation.
            switch (((angle % 360) + 360) % 360)
            {
                case 90: return RotateFlipType.Rotate270FlipNone;
                case 180: return RotateFlipType.Rotate180FlipNone;
                case 270: return RotateFlipType.Rotate90FlipNone;
                default: return RotateFlipType.RotateNoneFlipNone;
            }
        }

        /// <summary>
        /// ファイルを掴んだままにしないよう、読み込んだ画像の写しを返す。
        /// </summary>
        private static Bitmap LoadBitmap(string filePath)
        {
            // FileShare.ReadWrite lets the file be opened while others hold it. GDI+ needs the
            // stream for the image's whole life, so a copy is returned and the stream can close.
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream))
            {
                Bitmap bitmap = new Bitmap(image);
                // The resolution is set on the copy explicitly, because the mm-to-pixel math in
                // DrawInkImages and DrawScoreFrame uses it.
                bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                return bitmap;
            }
        }

        /// <summary>
        /// 明るさ（輝度）が半分未満の画素を黒、それ以外を白にする（24bit RGB の画像）。
        /// </summary>
        private static void Binarize(Bitmap bitmap)
        {
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            try
            {
                // Stride may include row padding, so only the first Width × 3 bytes of each row
                // are changed.
                byte[] bytes = new byte[data.Stride * data.Height];
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                for (int y = 0; y < data.Height; y++)
                {
                    int lineStart = y * data.Stride;
                    for (int x = 0; x < data.Width; x++)
                    {
                        int i = lineStart + x * 3;
                        // B, G, R の順
                        int luminance = (bytes[i] * 29 + bytes[i + 1] * 150 + bytes[i + 2] * 77) >> 8;
                        byte value = luminance < 128 ? (byte)0 : (byte)255;
                        bytes[i] = bytes[i + 1] = bytes[i + 2] = value;
                    }
                }
                System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// 1ページ目の右上に、得点の行を赤字で書いた枠を描く（文字の高さは用紙の約5mm）。
        /// </summary>
        private static void DrawScoreFrame(Bitmap page, List<string> lines)
        {
            // The line height is 5 mm in pixels, about 59 px at 300 dpi; the font is 80% of that
            // so the lines do not touch.
            float lineHeight = 5f * page.VerticalResolution / 25.4f;
            float margin = lineHeight / 2;
            using (Graphics g = Graphics.FromImage(page))
            using (Font font = new Font(FontFamily.GenericSansSerif, lineHeight * 0.8f, GraphicsUnit.Pixel))
            using (Pen pen = new Pen(Color.Red, Math.Max(1f, lineHeight / 10)))
            {
                // Max throws on an empty list; OutputOneFile calls this method only when there is
                // at least one line.
                float textWidth = lines.Max(line => g.MeasureString(line, font).Width);
                // The frame's right edge sits one margin from the page's right edge, and its top
                // sits one margin from the top.
                RectangleF frame = new RectangleF(page.Width - textWidth - margin * 3, margin, textWidth + margin * 2, lineHeight * lines.Count + margin * 2);
                // The white fill hides the scan beneath the frame so the red text stays readable.
                g.FillRectangle(Brushes.White, frame);
                g.DrawRectangle(pen, frame.X, frame.Y, frame.Width, frame.Height);
                for (int i = 0; i < lines.Count; i++)
                {
                    g.DrawString(lines[i], font, Brushes.Red, frame.X + margin, frame.Y + margin + lineHeight * i);
                }
            }
        }

        #endregion ページ画像
    }
}
