/*
 * Reads one scanned answer-sheet image from start to finish. The static entry points take the
 * image from a temporary folder and set its orientation and resolution. They optionally remove
 * black edges, then find adjustment points to decide which sheet page the image is, building a
 * LocationAdjuster from those points. They then link the image to a sheet and page number by
 * comparing it with the image read just before it. The returned instance holds the pixel buffer
 * and adjuster, and its ReadSheetPage judges marks, recognises and scores kana answers, and moves
 * the image to its save folder. Each stage reports through fields of imageFileRow, above all
 * readErrorType, which later stages read to decide whether to go on.
 */
using Bitmap = System.Drawing.Bitmap;
using Core;
using Definition;
using Definition.QuestionSetting;
using static Definition.ScannedDataEntity;
using Image = System.Drawing.Image;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using RotateFlipType = System.Drawing.RotateFlipType;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using static Definition.Enums;

namespace CommonReaderBL
{
    /// <summary>
    /// An instance holds the decoded pixels of one page and the adjuster that maps sheet
    /// coordinates onto them. Instances come only from the static factories. The empty instance,
    /// with a null buffer and adjuster, is returned only when the row already carries an error, and
    /// ReadSheetPage skips judging and recognition for such rows.
    /// </summary>
    public class SheetPageReader
    {
        /// <summary>
        /// Raw bitmap bytes filled by ImageControler.GetImageProperty. offBits is the offset within
        /// this array at which pixel data begins, and every pixel read in this class goes through
        /// that pair.
        /// </summary>
        protected byte[] byteArray;
        protected uint offBits;
        /// <summary>
        /// Pixel size and dots per inch of the page. The resolutions convert millimetre positions
        /// from the sheet definition into pixel positions in run.
        /// </summary>
        protected int bmpWidth;
        protected int bmpHeight;
        protected float horizontalResolution;
        protected float verticalResolution;
        /// <summary>
        /// Built by CheckIdentifier from the adjustment points found on this image. It is null for
        /// the empty reader, so that reader must never reach judgeMark.
        /// </summary>
        protected LocationAdjuster locationAdjuster;


        /// <summary>
        /// Values are compared as GetSimilarity returns them. Alignment is attempted only when the
        /// unaligned copy scores below 70, so an image scoring 70 or more is never changed.
        /// </summary>
        private const double BEFORE_SIMILARITY_THRESHOLD = 70.0;//最低限必要な類似度 それ以下であればアライメントを行わない
        /// <summary>
        /// The aligned result is kept only if its score minus the original score is at least 0, so
        /// an equal score still counts as no loss.
        /// </summary>
        private const double AFTER_SIMILARITY_DIFFERENCE_THRESHOLD = 0.0;//アライメント後とアライメント前の差。それ以上類似度が向上していなければならない
        /// <summary>
        /// Besides not getting worse, the aligned image must score at least 60. For example, before
        /// 50 and after 64 is kept, while before 50 and after 55 is discarded even though it
        /// improved.
        /// </summary>
        private const double AFTER_SIMILARITY_THRESHOLD = 60.0;//最低限必要な類似度 それ以下であればアライメントを行わない

        /// <summary>
        /// Picks the reader class from the sheet type string: SN-0415 gets SheetPageReaderForTrim
        /// and every other value gets the base class. All other arguments are passed on unchanged.
        /// </summary>
        public static SheetPageReader NewSheetPageReader(string sheetType, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster)
        {
            switch (sheetType)
            {
                case "SN-0415":
                    return new SheetPageReaderForTrim(byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster);
                default:
                    return new SheetPageReader(byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster);
            }
        }
        /// <summary>
        /// Empty reader used on every failure path. All numeric fields are zero and the buffer and
        /// adjuster are null.
        /// </summary>
        public static SheetPageReader NewSheetPageReader()
        {
            return new SheetPageReader(null, 0, 0, 0, 0, 0, null);
        }

        /// <summary>
        /// Only stores the references it is given. The byte array is shared with the caller, not
        /// copied, so two readers built from one buffer read the same bytes.
        /// </summary>
        protected SheetPageReader(byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster)
        {
            this.byteArray = byteArray;
            this.offBits = offBits;
            this.bmpWidth = bmpWidth;
            this.bmpHeight = bmpHeight;
            this.horizontalResolution = horizontalResolution;
            this.verticalResolution = verticalResolution;
            this.locationAdjuster = locationAdjuster;
        }

        /// <summary>
        /// Processes one page after ReadOneSheetPage. When the row has no error, it judges the
        /// marks and turns them into cell values using per-type thresholds. It then picks a free
        /// save path, recognises kana answers, moves the image there and reports counts to the
        /// form. Each stage has its own catch that logs the error and changes readErrorType.
        /// Because of this, a failure in judging or recognition still lets the image be moved and
        /// counted.
        /// </summary>
        public virtual void ReadSheetPage(DataRow imageFileRow, string watchDirectoryPath, string temporaryFolderPath, string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, ReadSettingEntity readSettingEntity, SheetInfoEntity sheetInfoEntity,
            out Dictionary<string, int> successCount, out DataRow[] ErrorImageFileRows, Action<int, int> countUpMethod, System.Windows.Forms.Form readingForm, System.Threading.CancellationToken ct, SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator, bool isDebugMode, bool rotateImageIfNotFoundIdentifier, bool useCoefficientOfExtension, bool CountSuccsessCount, string baseSheetType, UseMonochromeImageEntity useMonochromeImageEntity, bool isQuestionnaire)
        {
            // The row stores the error code as a long; it is converted through int to the enum.
            ReadErrorType readErrorType = (ReadErrorType)System.Convert.ToInt32(imageFileRow.Field<long>("readErrorType"));

            // Judging runs only for rows that DecideSheet and SetPage left without an error. Rows
            // with an error go straight to saving, so they are kept as error images.
            if (readErrorType == ReadErrorType.NoError)
            {
                try
                {
                    // Runs one judge per mark category on this page, reading pixels through the
                    // adjuster. Thresholds are applied only afterwards, by CellValueCreator.
                    judgeMark(imageFileRow, scannedDataEntity, sheetInfoEntity, readSettingEntity, byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, isDebugMode);
                    // Thresholds depend on which mark unit types appear on this page. A config
                    // value that cannot be parsed throws here, and the catch below turns that into
                    // SheetTypeError.
                    var thresholds = GetThreshold(imageFileRow.Field<string>("identifierValue"), sheetInfoEntity);
                    // The shared static stopwatches are replaced on each call, so any timing
                    // gathered earlier is discarded.
                    sw1 = new System.Diagnostics.Stopwatch();
                    sw2 = new System.Diagnostics.Stopwatch();
                    CellValueCreator.CreateCellValue(imageFileRow, thresholds, ref scannedDataEntity, readSettingEntity, false);
                    // Records the thresholds under this image's order number in the scanned data.
                    scannedDataEntity.SetThreshold((int)imageFileRow.Field<long>("imageFileOrderNumber"), thresholds);
                }
                catch (Exception ex)
                {
                    // The log folder is the configured RootSaveDirectoryPath plus Log. It falls
                    // back to the desktop when the setting is null or names a folder that does not
                    // exist, and every catch in this class builds its log path the same way.
                    var logfile = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    if (logfile == null || !Directory.Exists(logfile))
                    {
                        logfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    }
                    logfile = Path.Combine(logfile, "Log");
                    Core.OutputException.OutputExceptionFile(ex, logfile, true);
                    // Any failure while judging becomes SheetTypeError. It is written both on the
                    // row and in the local variable, so the recognition block is skipped and the
                    // save folder below is chosen for an error image.
                    imageFileRow.SetField<long>("readErrorType", (long)ReadErrorType.SheetTypeError);
                    readErrorType = ReadErrorType.SheetTypeError;
                }
            }

            // The save folder depends on readErrorType, so it has to be computed after judging,
            // which may have changed the error.
            var sheetSaveDirectoryPath = sheetSaveDirectoryPathCreator.CreateSaveImageFileDirectoryPath(imageFileRow, currentSaveDirectoryPath, scannedDataEntity, readErrorType, SheetSaveDirectoryPathCreator.FileType.Image);
            // Monochrome crops go into MonoImage2 inside the folder that Path.GetDirectoryName
            // returns for the save folder, not inside the save folder itself.
            var monoImageSaveDirectoryPath = System.IO.Path.Combine(Path.GetDirectoryName(sheetSaveDirectoryPath), "MonoImage2");

            // The original file name is tried first for both the image and its crops.
            var fileName = imageFileRow.Field<string>("fileName");
            var saveFilePath = Path.Combine(sheetSaveDirectoryPath, fileName);
            var monoImageSaveFilePath = Path.Combine(monoImageSaveDirectoryPath, fileName);
            //既に存在する同名ファイルは別名で保存
            int sameFileNum = 2;
            // A name is taken only when it is free in both folders, so an image and its mono crops
            // always share one base name. Example: if scan.jpg exists, scan_02.jpg is tried next,
            // then scan_03.jpg, because the _00 format pads the counter to two digits.
            while (File.Exists(saveFilePath) || File.Exists(monoImageSaveFilePath))
            {
                var tmp_fileName = System.IO.Path.GetFileNameWithoutExtension(fileName) + sameFileNum.ToString("_00") + System.IO.Path.GetExtension(fileName);
                sameFileNum++;
                saveFilePath = System.IO.Path.Combine(sheetSaveDirectoryPath, tmp_fileName);
                monoImageSaveFilePath = System.IO.Path.Combine(monoImageSaveDirectoryPath, tmp_fileName);
            }

            try
            {
                // Uses the local readErrorType, which reflects a judging failure but not errors
                // set later.
                if (readErrorType == ReadErrorType.NoError)
                {
                    // Only kana questions on this page that have defined parts are returned. With
                    // none, no line-deleted bitmap is made and no recognition runs.
                    var charRecPartList = getCharRecPartList(imageFileRow, scannedDataEntity, sheetInfoEntity);
                    if (charRecPartList.Count > 0)
                    {
                        var rawImageFilePath = System.IO.Path.Combine(temporaryFolderPath, fileName);
                        // The bitmap returned by DeleteLine is the source that recognition reads
                        // characters from. It is disposed once both recognition and scoring have
                        // finished.
                        using (var delLineBitmap = Core.CharacterRecognition.DeleteLine(byteArray, rawImageFilePath, horizontalResolution, verticalResolution, monoImageSaveFilePath))
                        {
                            // The sheet type comes from the first sheet in the sheet info, not
                            // from the scanned page row used elsewhere.
                            var sheetType = sheetInfoEntity.GetSheets()[0]["type"].ToString();

                            // Must run before scoring: it inserts the recognised values into the
                            // database, and setMarkValue_SpecialType reads them back by sheet
                            // order number and question name.
                            RecognizeCharacter(ref imageFileRow, temporaryFolderPath, scannedDataEntity, sheetInfoEntity, locationAdjuster, sheetType, useMonochromeImageEntity, charRecPartList, delLineBitmap, monoImageSaveFilePath, isQuestionnaire);
                            // Converts the stored recognition results into ○ or × cells according
                            // to each question's scoring type.
                            setMarkValue_SpecialType(ref imageFileRow, scannedDataEntity, sheetInfoEntity, sheetType, charRecPartList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A recognition failure is logged with the same folder rule as above.
                var logfile = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logfile == null || !Directory.Exists(logfile))
                {
                    logfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                logfile = Path.Combine(logfile, "Log");
                Core.OutputException.OutputExceptionFile(ex, logfile, true);
                // The row is marked SheetTypeError, but the local readErrorType and the already
                // chosen save path are left as they were.
                imageFileRow.SetField<long>("readErrorType", (long)ReadErrorType.SheetTypeError);
            }


            // The move uses the allow-overwrite setting as its overwrite flag.
            var ReadErrorImageSaveActive = readSettingEntity.GetAllowOverwriteImageFile();

            try
            {
                // Moves the image from the temporary folder to the chosen path. The row's fileName
                // is updated to the name actually used.
                MoveImageFile2(ref imageFileRow, temporaryFolderPath, saveFilePath,
                               ReadErrorImageSaveActive);
            }
            catch (Exception ex)
            {
                var logfile = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logfile == null || !Directory.Exists(logfile))
                {
                    logfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                logfile = Path.Combine(logfile, "Log");
                Core.OutputException.OutputExceptionFile(ex, logfile, true);
                // A failed move replaces any earlier code with FailureMoveImageFile, so
                // GetReadCount lists the image as an error.
                imageFileRow.SetField<long>("readErrorType", (long)ReadErrorType.FailureMoveImageFile);
                readErrorType = ReadErrorType.FailureMoveImageFile;
            }

            // Counts are for this one image only: at most one success under a sheet type and at
            // most one error row.
            GetReadCount(out successCount, out ErrorImageFileRows, imageFileRow, scannedDataEntity, CountSuccsessCount, baseSheetType);
            // Sums the success dictionary, which GetReadCount fills with at most one entry of
            // value 1, so this is 0 or 1.
            int successImageCount = successCount.AsEnumerable().Select(val => val.Value).Sum();
            // BeginInvoke posts the progress callback to the form's UI thread and does not wait
            // for it to run.
            readingForm.BeginInvoke(countUpMethod, successImageCount, ErrorImageFileRows.Length);

        }

        /// <summary>
        /// Finds the mark categories of the page named by the row's identifierValue and runs a
        /// judge for each. The judge class is chosen by the category's readType. Each judge reads
        /// the given buffer through the location adjuster and writes its results through the
        /// scanned data entity.
        /// </summary>
        protected void judgeMark(DataRow imageFileRow, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity,
           byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster,
           bool isDebugMode)
        {

            var identifierValue = imageFileRow.Field<string>("identifierValue");
            // The identifierValue was set on the row by DecideSheet, so this must run after
            // ReadOneSheetPage has succeeded.
            var markCategorysInSheetPage = sheetInfoEntity.GetMarkCategoryInSheetPage(identifierValue);

            foreach (var markCategoryRow in markCategorysInSheetPage)
            {
                var readTypeID = (ReadType)(markCategoryRow.Field<long>("readType"));
                // A new judge is created per category, so no state is carried between categories.
                var markCategoryJudge = MarkCategoryJudge.NewMarkCategoryJudge(readTypeID);
                var iminum = (int)(imageFileRow.Field<long>("imageFileOrderNumber"));
                var markCategoryID = (int)(markCategoryRow.Field<long>("ID"));

                markCategoryJudge.GetJudgeValue(imageFileRow, markCategoryID, scannedDataEntity, sheetInfoEntity, readSettingEntity,
                    byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, isDebugMode);
            }
        }

        /// <summary>
        /// しきい値の辞書を作成
        /// </summary>
        /// <param name="identifierValue"></param>
        /// <param name="sheetInfoEntity"></param>
        /// <returns>しきい値の辞書[MarkUnitType,Threshold]</returns>
        protected Dictionary<MarkUnitType, double> GetThreshold(string identifierValue, SheetInfoEntity sheetInfoEntity)
        {
            // Each distinct mark unit type on the page gets its threshold parsed from user or
            // application config, passing "0" as the default. Types other than oval, check and
            // digital get no entry. A value that double.Parse cannot read throws to the caller.
            var markUnits = sheetInfoEntity.GetMarkUnitsInSheetPage(identifierValue);
            // Distinct keeps each type to one entry; without it, Dictionary.Add would throw on the
            // second unit of the same type.
            var markUnitsTypes = (from row in markUnits.AsEnumerable() select (MarkUnitType)row.Field<long>("type")).Distinct();


            var thresholds = new Dictionary<MarkUnitType, double>();
            // A page with no mark units returns an empty dictionary.
            foreach (var markUnitType in markUnitsTypes)
            {
                switch (markUnitType)
                {
                    //丸
                    case MarkUnitType.oval:
                        {
                            double thresholdOval = double.Parse(Core.ConfigControler.GetUserConfigOrApplicationConfigValue("ThresholdOval", 0.ToString()));
                            thresholds.Add(MarkUnitType.oval, thresholdOval);
                        }
                        break;
                    //チェック
                    case MarkUnitType.check:
                        {
                            double thresholdCheck = double.Parse(Core.ConfigControler.GetUserConfigOrApplicationConfigValue("ThresholdCheck", 0.ToString()));
                            thresholds.Add(MarkUnitType.check, thresholdCheck);
                        }
                        break;
                    //デジタル
                    case MarkUnitType.digital:
                        {
                            double thresholdDigital = double.Parse(Core.ConfigControler.GetUserConfigOrApplicationConfigValue("ThresholdDigital", 0.ToString()));
                            thresholds.Add(MarkUnitType.digital, thresholdDigital);
                        }
                        break;
                }
            }
            return thresholds;

        }

        /// <summary>
        /// Shared by all readers and all threads. ReadSheetPage replaces both on every call.
        /// </summary>
        public static System.Diagnostics.Stopwatch sw1 = new System.Diagnostics.Stopwatch();
        public static System.Diagnostics.Stopwatch sw2 = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Compares the image at targetImageFilepath with the aligner's reference and replaces the
        /// file only when alignment helps. It works on a copy in the system temp folder, measures
        /// similarity, and below 70 aligns into a time-named folder next to the target. It then
        /// measures again and moves the aligned file over the target when the score did not drop
        /// and reaches 60. success is true only when the file was replaced, and every failure path
        /// leaves it false.
        /// </summary>
        private static void ImageAlignment(string targetImageFilepath, ImageAligner.ImageAligner imageAligner, out bool success)
        {
            // Starts false so that the early exit for an aligner that cannot align also reports no
            // alignment.
            success = false;

            if (imageAligner.CanAlignImage)
            {
                double before_similarity;
                double after_similarity;

                // Folder name is the current time to the second, placed next to the target. Two
                // calls in the same second for images in one folder use the same folder.
                var tmp_alignedimageSaveDirectory = Path.Combine(Path.GetDirectoryName(targetImageFilepath), DateTime.Now.ToString("yyyyMMddHHmmss"));
                // CreateDirectory does nothing if the folder already exists.
                System.IO.Directory.CreateDirectory(tmp_alignedimageSaveDirectory);

                //アライメント結果はアライメントに一時的に使っているフォルダに作る。
                string alignedimageSavePath = Path.Combine(tmp_alignedimageSaveDirectory, Path.GetFileName(targetImageFilepath));

                // A random temp name that keeps the original extension, so the aligner sees the
                // same image format as the source.
                var imageFile_tmp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Path.GetExtension(targetImageFilepath));

                try
                {
                    //元画像が古いデータの時、アライメントに失敗しないように一時的に元画像は退避させておく
                    File.Copy(targetImageFilepath, imageFile_tmp, true);

                    //まずアライメント前の比較
                    imageAligner.InitializeTargetImage(imageFile_tmp);

                    // The similarity is measured on the temp copy right after the aligner has been
                    // initialised with it.
                    before_similarity = imageAligner.GetSimilarity(imageFile_tmp);

                    // A score at or above 70 means the image already matches the reference
                    // closely, so no alignment is done and success stays false.
                    if (before_similarity < BEFORE_SIMILARITY_THRESHOLD)
                    {
                        try
                        {
                            // A failure here is only logged, and execution goes on to measure the
                            // aligned path. Any exception from that measurement lands in the outer
                            // catch with success false.
                            imageAligner.AlignImage(imageFile_tmp, alignedimageSavePath);
                        }
                        catch (Exception ex)
                        {
                            var logfile = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                            if (logfile == null || !Directory.Exists(logfile))
                            {
                                logfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                            }
                            logfile = Path.Combine(logfile, "Log");
                            Core.OutputException.OutputExceptionFile(ex, logfile, true);
                        }

                        //アライメント後の比較
                        after_similarity = imageAligner.GetSimilarity(alignedimageSavePath);

                        //類似度が向上しているかの判定。
                        if ((after_similarity - before_similarity) >= AFTER_SIMILARITY_DIFFERENCE_THRESHOLD
                            && after_similarity >= AFTER_SIMILARITY_THRESHOLD
                            )
                        {
                            // Moves the aligned file over the original with overwrite set, so
                            // targetImageFilepath now holds the aligned image. Example: before 50
                            // and after 64 give a difference of 14, which is at least 0, and 64 is
                            // at least 60, so the file is replaced.
                            FileControler fc = new FileControler();
                            fc.MoveFile(alignedimageSavePath, Path.GetDirectoryName(targetImageFilepath), Path.GetFileName(targetImageFilepath),true);
                            success = true;
                        }
                        else
                        {
                            // The aligned file is left in the temporary folder and removed in
                            // finally, so the original stays untouched.
                            success = false;
                        }
                    }
                    else
                    {
                        success = false;
                    }

                }
                catch (Exception ex)
                {
                    // Errors in copying, initialising or measuring are logged and reported as no
                    // alignment.
                    var logfile = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    if (logfile == null || !Directory.Exists(logfile))
                    {
                        logfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    }
                    logfile = Path.Combine(logfile, "Log");
                    Core.OutputException.OutputExceptionFile(ex, logfile, true);
                    // The file on disk stays as it was before the copy unless the final move had
                    // already succeeded.
                    success = false;
                }
                finally
                {
                    //一時ファイルとして使っていた元画像を削除
                    if (File.Exists(imageFile_tmp))
                    {
                        try
                        {
                            // Cleanup errors are swallowed so they cannot turn a finished
                            // alignment into an exception for the caller.
                            File.Delete(imageFile_tmp);
                        }
                        catch (Exception ) { }
                    }

                    //一時ファイルとして使っていたアライメント先の階層を削除
                    if (Directory.Exists(tmp_alignedimageSaveDirectory))
                    {
                        try
                        {
                            // Read-only attributes are cleared first because Directory.Delete
                            // throws on read-only entries.
                            FileControler.RemoveAttribute_Readonly(tmp_alignedimageSaveDirectory);
                            Directory.Delete(tmp_alignedimageSaveDirectory, true);
                        }
                        catch (Exception ) { }
                    }
                }
            }
        }


        /// <summary>
        /// Prepares one image and returns a reader for it. In order, it records the order number
        /// and rewrites the file on disk when it is landscape or has fractional resolution. It then
        /// loads the pixel buffer, optionally removes black edges, identifies the page with
        /// DecideSheet and links page and sheet numbers with SetPage. For frameless sheets it may
        /// also align the image and reload the buffer. An empty reader is returned whenever the row
        /// ends in an error; otherwise the reader class follows the page's sheet type.
        /// </summary>
        public static SheetPageReader ReadOneSheetPage(DataRow imageFileRow,
        string watchDirectoryPath, string temporaryFolderPath,
            int imageFileOrderNumber, ScannedDataEntity scannedDataEntity,
            ReadSettingEntity readSettingEntity, SheetInfoEntity sheetInfoEntity, bool isDebugMode, bool rotateImageIfNotFoundIdentifier, bool useCoefficientOfExtension, List<ReadingManager.ImageAlignerInfo> imageAlignerInfoList)
        {
            byte[] byteArray;
            uint offBits;
            int bmpWidth;
            int bmpHeight;
            float horizontalResolution;
            float verticalResolution;
            LocationAdjuster locationAdjuster;
            // Full path of the image in the temporary folder; it is rewritten in place by
            // normalisation, rotation and alignment.
            string fileName = System.IO.Path.Combine(temporaryFolderPath, imageFileRow.Field<string>("fileName"));
            // Must be set before SetPage, which uses it to find the image read just before this
            // one.
            imageFileRow.SetField<long>("imageFileOrderNumber", imageFileOrderNumber);

            ReadErrorType readErrorType;

            readErrorType = ReadErrorType.NoError;
            try
            {
                var tmpdir = "";
                // FileShare.ReadWrite allows the file to be opened while other handles hold it.
                // The stream is closed before the file is replaced below.
                using (var tmpfs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var image = Image.FromStream(tmpfs))
                    {
                        // The file is rewritten when the image is landscape or when either
                        // resolution has a fractional part. For example, 1700×2200 at 200.0 dpi
                        // passes unchanged, while 2200×1700, or 199.5 dpi horizontally, is
                        // rewritten.
                        if (!(image.Width <= image.Height && image.HorizontalResolution == (int)image.HorizontalResolution) || !(image.VerticalResolution == (int)image.VerticalResolution))
                        {
                            // Random file in the system temp folder; it is empty until Save writes
                            // the normalised copy.
                            tmpdir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
                            using (var savebmp = new Bitmap(image))
                            {
                                // Landscape images are turned 90 degrees clockwise into portrait
                                // before saving.
                                if (image.Width > image.Height)
                                {
                                    savebmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                }
                                // Resolutions are rounded to whole numbers with Math.Round, which
                                // rounds halves to even. So 199.5 becomes 200, and 200.5 also
                                // becomes 200.
                                savebmp.SetResolution((int)Math.Round(image.HorizontalResolution), (int)Math.Round(image.VerticalResolution));
                                // The rewritten copy is always JPEG, whatever the source format,
                                // and later takes the original file name.
                                savebmp.Save(tmpdir, ImageFormat.Jpeg);
                            }
                        }
                        else if (image.PropertyIdList.Contains(274))
                        {
                            //画像から情報を取得し、目的の形の画像にする
                            int ang = image.GetPropertyItem(274).Value[0];

                            // Only when property 274 holds a value from 5 to 8 is the image
                            // re-saved, with rounded resolution and no rotation applied here.
                            // Other values, or a missing property, leave the file as it is.
                            if (ang >= 5 && ang <= 8)
                            {
                                tmpdir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
                                using (var savebmp = new Bitmap(image))
                                {
                                    savebmp.SetResolution((int)Math.Round(image.HorizontalResolution), (int)Math.Round(image.VerticalResolution));
                                    savebmp.Save(tmpdir, ImageFormat.Jpeg);
                                }
                            }
                        }
                    }
                }
                // Created only when a rewritten copy exists.
                FileControler fc = null;
                // The copy is moved over the original name with overwrite, so the rest of the
                // pipeline and the saved image use the rewritten version.
                if (!string.IsNullOrEmpty(tmpdir) && File.Exists(tmpdir))
                {
                    fc = new FileControler();
                    fc.MoveFile(tmpdir, Path.GetDirectoryName(fileName), Path.GetFileName(fileName), true);
                }
                // The file is opened again so the buffer reflects the rewritten image rather than
                // the one read first.
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (Image image = Image.FromStream(fs))
                    {
                        ImageControler.GetImageProperty(image, out byteArray, out offBits, out bmpWidth, out bmpHeight, out horizontalResolution, out verticalResolution);
                    }
                }
            }
            catch (Exception ex)
            {
                var logfile = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logfile == null || !Directory.Exists(logfile))
                {
                    logfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                logfile = Path.Combine(logfile, "Log");
                Core.OutputException.OutputExceptionFile(ex, logfile, true);
                // A file that cannot be opened or decoded becomes SheetTypeError. SetPage still
                // runs so the row gets a fresh sheet order number and page 0 before the empty
                // reader is returned.
                imageFileRow.SetField<long>("readErrorType", (long)ReadErrorType.SheetTypeError);
                SetPage(ref imageFileRow, scannedDataEntity);
                // The empty reader is paired with an error on the row, so ReadSheetPage never
                // judges with its null buffer.
                return NewSheetPageReader();
            }

            // Black edges are removed in place through ref before any adjustment point is
            // searched, so the search sees the cleaned buffer.
            if (readSettingEntity.GetRemoveEdgeBlack())
            {
                var range = readSettingEntity.GetRebRange();
                RemoveEdge.RemoveEdgeBlack(ref byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, range);
            }

            // Writes scannedDataPageID, identifierValue and readErrorType to the row. On a match
            // in the upside-down retry, it turns both the buffer and the file 180 degrees.
            DecideSheet(ref imageFileRow, ref scannedDataEntity, sheetInfoEntity,
                fileName, ref byteArray, offBits, bmpWidth, bmpHeight,
                horizontalResolution, verticalResolution,
                out locationAdjuster, isDebugMode, rotateImageIfNotFoundIdentifier, useCoefficientOfExtension);
            // Reads the error that DecideSheet just wrote and may change it to PageError when the
            // page does not follow on from the previous image.
            SetPage(ref imageFileRow, scannedDataEntity);
            // Alignment runs only for frameless sheets, only for images whose sheetImageType is
            // read, and only when the aligner setting is on.
            if (scannedDataEntity.isFrameLess && (long)imageFileRow["sheetImageType"] == (long)sheetImageType.read && readSettingEntity.GetUsesImageAligner())
            {
                try
                {
                    //アライメント実施
                    var HorizontalDpi = imageAlignerInfoList[Convert.ToInt32(imageFileRow["pageNumber"]) - 1].HorizontalDpi;
                    // imageAlignerInfoList is indexed by pageNumber minus one, so page 1 uses
                    // entry 0. A page number past the end of the list throws into the catch below,
                    // and the image stays unaligned.
                    var VerticalDpi = imageAlignerInfoList[Convert.ToInt32(imageFileRow["pageNumber"]) - 1].VerticalDpi;
                    var Height = imageAlignerInfoList[Convert.ToInt32(imageFileRow["pageNumber"]) - 1].Height;
                    var Width = imageAlignerInfoList[Convert.ToInt32(imageFileRow["pageNumber"]) - 1].Width;

                    // The file is overwritten through SaveResolutionOverwrite with the reference
                    // entry's resolution and size before alignment is attempted.
                    Core.ImageControler.SaveResolutionOverwrite(fileName, HorizontalDpi, VerticalDpi, Width, Height);

                    // Alignment is attempted only when the reference file for this page exists.
                    // Otherwise isAligned is not set here.
                    if (File.Exists(imageAlignerInfoList[Convert.ToInt32(imageFileRow["pageNumber"]) - 1].FilePath))
                    {
                        bool result;
                        // Aligns the temp-folder file in place when that raises its similarity
                        // enough.
                        ImageAlignment(fileName, imageAlignerInfoList[Convert.ToInt32(imageFileRow["pageNumber"]) - 1].ImageAligner, out result);

                        // Stored as 1 only when the aligned image replaced the file.
                        imageFileRow.SetField<int>("isAligned", result ? 1 : 0);
                        // The buffer is reloaded from the file after the attempt, so the reader
                        // uses the aligned image whenever it was kept.
                        using (var tmpfs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (Image image = Image.FromStream(tmpfs))
                            {
                                ImageControler.GetImageProperty(image, out byteArray, out offBits, out bmpWidth, out bmpHeight, out horizontalResolution, out verticalResolution);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    var logfile = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                    if (logfile == null || !Directory.Exists(logfile))
                    {
                        logfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    }
                    logfile = Path.Combine(logfile, "Log");
                    Core.OutputException.OutputExceptionFile(ex, logfile, true);
                }
            }
            // Read back from the row because DecideSheet and SetPage report through the row, and
            // SetPage may have changed the value.
            readErrorType = (ReadErrorType)Convert.ToInt32(imageFileRow.Field<long>("readErrorType"));


            if (readErrorType != ReadErrorType.NoError)
            {
                // Paired with the error on the row, as on the earlier failure path.
                return NewSheetPageReader();
            }
            else
            {
                // The page row found by DecideSheet supplies the sheet type that chooses the
                // reader class.
                var scannedDataPage = scannedDataEntity.GetScannedDataPage(
                    System.Convert.ToInt32(imageFileRow["scannedDataPageID"]));
                string sheetType = scannedDataPage.Field<string>("sheetType");
                SheetPageReader sheetPageReader = SheetPageReader.NewSheetPageReader(sheetType,
                byteArray, offBits,
                bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster);
                return sheetPageReader;
            }
        }
        /// <summary>
        /// 画像を 解析/非解析[] に分けて。返します。
        /// </summary>
        /// <param name="imageFileRow"></param>
        /// <param name="watchDirectoryPath"></param>
        /// <param name="temporaryFolderPath"></param>
        /// <param name="imageFileOrderNumber"></param>
        /// <param name="scannedDataEntity"></param>
        /// <param name="readSettingEntity"></param>
        /// <param name="sheetInfoEntity"></param>
        /// <returns></returns>
        public static SheetPageReader[] ReadOneSheetPageArray(DataRow imageFileRow,
            string watchDirectoryPath, string temporaryFolderPath,
            int imageFileOrderNumber, ScannedDataEntity scannedDataEntity,
            ReadSettingEntity readSettingEntity, SheetInfoEntity sheetInfoEntity, bool isDebugMode, bool rotateImageIfNotFoundIdentifier, bool useCoefficientOfExtension)
        {
            // Same pipeline as ReadOneSheetPage, but without resolution rewriting or alignment,
            // and returning an array so that one image can give several readers. A page of type
            // SN-0431 yields two readers, built for SN-0431R and SN-0431L over the same buffer and
            // adjuster; any other type yields one. On failure the array holds a single empty
            // reader.
            byte[] byteArray;
            uint offBits;
            int bmpWidth;
            int bmpHeight;
            float horizontalResolution;
            float verticalResolution;
            LocationAdjuster locationAdjuster;
            string fileName = System.IO.Path.Combine(temporaryFolderPath, imageFileRow.Field<string>("fileName"));
            // Set before SetPage, which finds the previous image by this number.
            imageFileRow.SetField<long>("imageFileOrderNumber", imageFileOrderNumber);

            ReadErrorType readErrorType;

            readErrorType = ReadErrorType.NoError;

            try
            {
                // The image is read from a copy in memory, so the file is not locked when it is
                // saved over.
                using (Image image = Image.FromStream(new MemoryStream(File.ReadAllBytes(fileName))))
                {
                    // Only landscape images are changed here: turned 90 degrees clockwise and
                    // saved back under the same name.
                    if (image.Width > image.Height)
                    {
                        image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        image.Save(fileName);
                    }
                    // The buffer comes from the rotated in-memory image, so it matches what was
                    // written to disk.
                    ImageControler.GetImageProperty(image, out byteArray, out offBits, out bmpWidth, out bmpHeight, out horizontalResolution, out verticalResolution);
                }
            }
            catch (Exception ex)
            {
                var logfile = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (logfile == null || !Directory.Exists(logfile))
                {
                    logfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                logfile = Path.Combine(logfile, "Log");
                Core.OutputException.OutputExceptionFile(ex, logfile, true);
                imageFileRow.SetField<long>("readErrorType", (long)ReadErrorType.SheetTypeError);
                SetPage(ref imageFileRow, scannedDataEntity);
                // The error is on the row, so callers skip judging for this reader.
                return new SheetPageReader[] { NewSheetPageReader() };
            }

            // Edge removal happens in place before the adjustment point search, as in
            // ReadOneSheetPage.
            if (readSettingEntity.GetRemoveEdgeBlack())
            {
                var range = readSettingEntity.GetRebRange();
                RemoveEdge.RemoveEdgeBlack(ref byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, range);
            }

            DecideSheet(ref imageFileRow, ref scannedDataEntity, sheetInfoEntity,
                fileName, ref byteArray, offBits, bmpWidth, bmpHeight,
                horizontalResolution, verticalResolution,
                out locationAdjuster, isDebugMode, rotateImageIfNotFoundIdentifier, useCoefficientOfExtension);
            SetPage(ref imageFileRow, scannedDataEntity);

            // The row carries the final code after DecideSheet and SetPage.
            readErrorType = (ReadErrorType)Convert.ToInt32(imageFileRow.Field<long>("readErrorType"));


            if (readErrorType != ReadErrorType.NoError)
            {
                return new SheetPageReader[] { NewSheetPageReader() };
            }
            else
            {
                var scannedDataPage = scannedDataEntity.GetScannedDataPage(
                    System.Convert.ToInt32(imageFileRow["scannedDataPageID"]));
                string sheetType = scannedDataPage.Field<string>("sheetType");

                SheetPageReader[] sheetPageReader = null;

                // Both readers share the same byteArray and locationAdjuster instances, so each
                // reads the same pixels with the same mapping.
                if (sheetType == "SN-0431")
                {
                    sheetPageReader = new SheetPageReader[]{
                    SheetPageReader.NewSheetPageReader("SN-0431R",byteArray, offBits,
                        bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster),
                    SheetPageReader.NewSheetPageReader("SN-0431L",byteArray, offBits,
                        bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster)    
                };
                }
                else
                {
                    // All other sheet types get a single reader chosen by the factory.
                    sheetPageReader = new SheetPageReader[] { 
                        SheetPageReader.NewSheetPageReader(sheetType,byteArray, offBits,
                        bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster)
                };
                }

                return sheetPageReader;
            }

        }
        /// <summary>
        /// Returns the whole BMP-encoded image, headers included. It saves the image into a memory
        /// stream, rewinds it and copies it one byte at a time; the loop bound stops before
        /// ReadByte could return -1.
        /// </summary>
        private static byte[] ImageToByteArray(Image img)
        {
            using (var stream = new MemoryStream())
            {
                img.Save(stream, ImageFormat.Bmp);
                var ret = new byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                for (var i = 0; i < stream.Length; i++)
                    ret[i] = Convert.ToByte(stream.ReadByte());
                return ret;
            }
        }
        /// <summary>
        /// Finds which expected sheet page the image is and records it on the row. For framed
        /// sheets it tries each scanned page in order, stopping at the first whose adjustment
        /// points and identifier read correctly, and can retry each page with the image turned 180
        /// degrees. For frameless sheets it checks one page and accepts it without reading an
        /// identifier. It returns the same error code it writes to the row.
        /// </summary>
        private static ReadErrorType DecideSheet(ref DataRow imageFileRow,
        ref ScannedDataEntity ScannedDataEntity, SheetInfoEntity sheetInfoEntity, string imageFilePath,
        ref byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution,
            out LocationAdjuster locationAdjuster, bool isDebugMode, bool rotateImageIfNotFoundIdentifier, bool useCoefficientOfExtension)
        {
            // Stays null unless CheckIdentifier builds one; a framed image that matches no page
            // leaves it null.
            locationAdjuster = null;

            // Candidate pages of the scanned data, in the order they are tried.
            var dt = ScannedDataEntity.GetSheetPage();
            int currrentScannedDataPageID = 0;
            ReadErrorType readErrorType = ReadErrorType.NoError;
            // Tracks the furthest progress of the point search over every attempt; it is used only
            // when no page matches.
            AdjustPointReadResult adjustPointReadResult = AdjustPointReadResult.NotExist;

            // Empty means no page matched yet; CheckIdentifier returns null or empty on a miss.
            var identifierValue = "";

            if (ScannedDataEntity.isFrameLess)
            {
                if (isDebugMode)
                {
                    DebugImageCreator.debugImageCreator = new DebugImageCreator(imageFilePath);
                }

                List<DataRow> imgAdjustPointRowList_fl;

                //データ量を確認して、1枚目が足りなかったら2枚目を見に行く。
                int currentPageIndex = 0;
                // When isExistNotEnoughSheet is set, the page at index 1 is used instead of index
                // 0, so dt then needs at least two entries.
                if (ScannedDataEntity.isExistNotEnoughSheet)
                {
                    currentPageIndex = 1;
                }

                var Page = dt[currentPageIndex];
                DataRow SheetPage = sheetInfoEntity.GetSheetPage(Page.Field<string>("identifierValue"));
                int sheetPageID = (int)SheetPage.Field<long>("ID");
                double width = Convert.ToDouble(SheetPage["width"]);
                double height = Convert.ToDouble(SheetPage["height"]);
                var rows = sheetInfoEntity.GetAdjustPoint(sheetPageID);
                var sheetID = Convert.ToInt32(SheetPage["sheetID"]);
                var sheetRow = sheetInfoEntity.GetSheet(sheetID);
                var sheetType = sheetRow["type"].ToString();
                identifierValue = CheckIdentifier(Page, width, height, rows,
                            imageFileRow, ScannedDataEntity, sheetInfoEntity,
                            ref byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution,
                            out locationAdjuster, out imgAdjustPointRowList_fl, ref adjustPointReadResult, isDebugMode,
                            useCoefficientOfExtension, sheetType);
                // Inside the frameless branch this condition is always true, so the page ID is
                // taken whatever CheckIdentifier returned.
                if (!string.IsNullOrEmpty(identifierValue) || ScannedDataEntity.isFrameLess)
                {
                    currrentScannedDataPageID = Convert.ToInt32(Page["scannedDataPageID"]);
                }
            }
            else
            {
                // Pages are tried in dt order and the first match wins, so when two pages could
                // match, the earlier one is chosen.
                for (int i = 0; i < dt.Length; i++)
                {
                    if (isDebugMode)
                    {
                        // A new debug image is made from the file for each candidate page.
                        DebugImageCreator.debugImageCreator = new DebugImageCreator(imageFilePath);
                    }

                    List<DataRow> imgAdjustPointRowList;


                    var Page = dt[i];
                    DataRow SheetPage = sheetInfoEntity.GetSheetPage(Page.Field<string>("identifierValue"));
                    int sheetPageID = (int)SheetPage.Field<long>("ID");
                    double width = Convert.ToDouble(SheetPage["width"]);
                    double height = Convert.ToDouble(SheetPage["height"]);

                    var rows = sheetInfoEntity.GetAdjustPoint(sheetPageID);
                    var sheetID = Convert.ToInt32(SheetPage["sheetID"]);
                    var sheetRow = sheetInfoEntity.GetSheet(sheetID);
                    var sheetType = sheetRow["type"].ToString();


                    identifierValue = CheckIdentifier(Page, width, height, rows,
                                imageFileRow, ScannedDataEntity, sheetInfoEntity,
                                ref byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution,
                                out locationAdjuster, out imgAdjustPointRowList, ref adjustPointReadResult, isDebugMode,
                                useCoefficientOfExtension, sheetType);
                    // A match stops the search with the page ID of the matching page.
                    if (!string.IsNullOrEmpty(identifierValue))
                    {
                        currrentScannedDataPageID = Convert.ToInt32(Page["scannedDataPageID"]);
                        break;
                    }
                    else if (rotateImageIfNotFoundIdentifier)
                    {
                        //ひっくり返ってるかもしれないのでひっくり返したのを読ませてみる
                        var rotatedImageByteArray = ImageControler.RotateImage(byteArray, offBits);

                        // The rotated buffer is held in its own variable, and byteArray is
                        // replaced by it only after a match on the rotated image.
                        if (isDebugMode)
                        {
                            DebugImageCreator.debugImageCreator.SetByteArray(rotatedImageByteArray);
                        }


                        // Retries the same page upside down. adjustPointReadResult keeps
                        // accumulating across both attempts and all pages.
                        identifierValue = CheckIdentifier(Page, width, height, rows,
                                 imageFileRow, ScannedDataEntity, sheetInfoEntity,
                                 ref rotatedImageByteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution,
                                 out locationAdjuster, out imgAdjustPointRowList, ref adjustPointReadResult, isDebugMode,
                                 useCoefficientOfExtension, sheetType);

                        if (!string.IsNullOrEmpty(identifierValue))
                        {
                            currrentScannedDataPageID = Convert.ToInt32(Page["scannedDataPageID"]);
                            // On a match the file on disk is also turned 180 degrees, so the saved
                            // image agrees with the buffer the reader will use.
                            using (Image image4 = new Bitmap(new MemoryStream(File.ReadAllBytes(imageFilePath))))
                            {
                                image4.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                image4.Save(imageFilePath);
                            }
                            // From here on callers receive the rotated buffer through ref.
                            byteArray = rotatedImageByteArray;
                            break;
                        }
                    }
                }
            }

            // For framed sheets with no match, the error reflects the furthest progress over all
            // attempts. Finding no points or only some points gives AdjustPointError. Finding all
            // points but failing to read the identifier gives ImageConversionError.
            if (string.IsNullOrEmpty(identifierValue) && !ScannedDataEntity.isFrameLess)
            {
                switch (adjustPointReadResult)
                {
                    case AdjustPointReadResult.NotExist:
                        readErrorType = ReadErrorType.AdjustPointError;
                        break;
                    case AdjustPointReadResult.Exist:
                        readErrorType = ReadErrorType.AdjustPointError;
                        break;
                    case AdjustPointReadResult.Enough:
                        readErrorType = ReadErrorType.ImageConversionError;
                        break;
                    default:
                        // Not reached with the three enum values, since each one has a case above.
                        throw new Exception();
                }
                // Zero and an empty identifier mark the row as belonging to no page.
                imageFileRow.SetField<long>("scannedDataPageID", 0);
                imageFileRow.SetField<string>("identifierValue", "");
                imageFileRow.SetField<long>("readErrorType", (long)readErrorType);
            }
            else
            {
                // Frameless images always end here, with the page chosen above and NoError.
                imageFileRow.SetField<long>("scannedDataPageID", currrentScannedDataPageID);
                imageFileRow.SetField<string>("identifierValue", identifierValue);
                imageFileRow.SetField<long>("readErrorType", (long)readErrorType);
            }
            return readErrorType;
        }

        /// <summary>
        /// ScannedDataEntity.isFrameLessがfalseの場合、調整点で配置位置を特定し、調整点を正確に読みとれた場合に、配置場所により参照する帳票を決定する
        /// ScannedDataEntity.isFrameLessがtrueの場合、調整点を読みとらず、1点を参照し決定する。
        /// </summary>
        /// <returns></returns>
        private static string CheckIdentifier(DataRow scannedDataSheetPageRow, double sheetWidth, double sheetHeight,
            IEnumerable<DataRow> sheetAdjustPointRows, DataRow imageFileRow, ScannedDataEntity ScannedDataEntity, SheetInfoEntity sheetInfoEntity, ref byte[] byteArray, uint offBits,
            int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution,
            out LocationAdjuster locationAdjuster,
            out List<DataRow> imgAdjustPointRowList, ref AdjustPointReadResult adjustPointReadResult, bool
            isDebugMode, bool useCoefficientOfExtension, string sheetType)
        {
            // Searches the image for the page's adjustment points and, for framed sheets, reads
            // the identifier through an adjuster built from them. Found points become new adjust
            // point rows, which are added to the scanned data only when an identifier results.
            // adjustPointReadResult is only raised: from NotExist to Exist when some points are
            // found, and to Enough when all points are found.
            imgAdjustPointRowList = new List<DataRow>();
            string identifierValue;

            if (!ScannedDataEntity.isFrameLess)
            {
                for (int adjustPointIndex = 0; adjustPointIndex < sheetAdjustPointRows.Count(); adjustPointIndex++)
                {
                    // Each defined point gives its position and size in sheet coordinates.
                    DataRow sheetAdjustPointRow = sheetAdjustPointRows.ElementAt(adjustPointIndex);
                    int adjPRow_ID = (int)(sheetAdjustPointRow.Field<long>("ID"));
                    double sX = sheetAdjustPointRow.Field<double>("X");
                    double sY = sheetAdjustPointRow.Field<double>("Y");
                    double sWidth = sheetAdjustPointRow.Field<double>("width");
                    double sHeight = sheetAdjustPointRow.Field<double>("height");

                    // The definition gives the top-left corner, and the search starts from the
                    // point's centre. For example, X 10 with width 6 gives a centre X of 13.
                    sX += sWidth / 2;
                    sY += sHeight / 2;

                    double xx;
                    double xy;

                    //調整点右下を探す為のやけくそ処理
                    bool continueRBTry = true;

                    double rangeSaveWidth;
                    double rangeSaveHeight;
                    // For sheet types containing P, each point is searched in a 40 by 40 window
                    // until three points have been found. After that, each point uses a 10 by 10
                    // window around a centre predicted from the three found corners. Other sheet
                    // types always use 10 by 10.
                    if (sheetType.Contains("P"))
                    {
                        if (imgAdjustPointRowList.Count < 3)
                        {
                            rangeSaveWidth = 40;
                            rangeSaveHeight = 40;

                        }
                        else
                        {
                            rangeSaveWidth = 10;
                            rangeSaveHeight = 10;

                            // The predicted centre replaces the sheet definition's centre. If the
                            // found points do not include left-top, right-top and left-bottom, the
                            // search for this point is skipped. useCoefficientOfExtension is
                            // overwritten here, so it stays false for the rest of this call.
                            continueRBTry = GetRightBottomAdjustPoint(out sX, out sY, imgAdjustPointRowList, sheetWidth, sheetHeight);
                            useCoefficientOfExtension = false;
                        }
                    }
                    else
                    {
                        rangeSaveWidth = 10;
                        rangeSaveHeight = 10;
                    }

                    bool noneCirc = false;
                    // Points whose centre Y is below 20 are searched with noneCirc set to true.
                    if ((sY < 20))
                    {
                        noneCirc = true;
                    }

                    // The quadrant is taken from the centre used for the search, against the
                    // sheet's half width and half height.
                    ImageReader.AdjustPointPositionEnum adjustPointPositionEnum = GetAdjustPointPosition(sX, sY, sheetWidth, sheetHeight);

                    // A point that is not found is skipped, so the found list can be shorter than
                    // the defined list. That difference decides the result below.
                    if (continueRBTry && ImageReader.SearchAdjustPointBase(out xx, out xy, sX, sY, sWidth, sHeight
                            , rangeSaveWidth, rangeSaveHeight
                            , byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution,
                            noneCirc, sheetWidth, sheetHeight, isDebugMode, useCoefficientOfExtension, adjustPointPositionEnum))
                    {
                        // New rows record the found image position under the image's order number
                        // and the defined point's ID.
                        var adjPRow = ScannedDataEntity.GetNewAdjustPointRow();
                        adjPRow.SetField<long>("imageFileOrderNumber", imageFileRow.Field<long>("imageFileOrderNumber"));
                        adjPRow.SetField<long>("adjustPointID", adjPRow_ID);
                        adjPRow.SetField<double>("X", xx);
                        adjPRow.SetField<double>("Y", xy);
                        imgAdjustPointRowList.Add(adjPRow);
                    }
                }
            }
            else
            {
                // Frameless pages are not searched: each point's image position is set to the
                // centre given in the sheet definition.
                for (int adjustPointIndex = 0; adjustPointIndex < sheetAdjustPointRows.Count(); adjustPointIndex++)
                {
                    DataRow sheetAdjustPointRow = sheetAdjustPointRows.ElementAt(adjustPointIndex);
                    int adjPRow_ID = (int)(sheetAdjustPointRow.Field<long>("ID"));
                    double sX = sheetAdjustPointRow.Field<double>("X");
                    double sY = sheetAdjustPointRow.Field<double>("Y");
                    double sWidth = sheetAdjustPointRow.Field<double>("width");
                    double sHeight = sheetAdjustPointRow.Field<double>("height");

                    sX += sWidth / 2;
                    sY += sHeight / 2;

                    var adjPRow = ScannedDataEntity.GetNewAdjustPointRow();
                    adjPRow.SetField<long>("imageFileOrderNumber", imageFileRow.Field<long>("imageFileOrderNumber"));
                    adjPRow.SetField<long>("adjustPointID", adjPRow_ID);
                    adjPRow.SetField<double>("X", sX);
                    adjPRow.SetField<double>("Y", sY);
                    imgAdjustPointRowList.Add(adjPRow);
                }
            }


            if (!ScannedDataEntity.isFrameLess)
            {
                // The identifier is read only when every defined point was found.
                if (sheetAdjustPointRows.Count() == imgAdjustPointRowList.Count)
                {
                    adjustPointReadResult = AdjustPointReadResult.Enough;
                    var shetypeRow = sheetInfoEntity.GetSheetPage(scannedDataSheetPageRow.Field<string>("identifierValue"));
                    var identifierID = (int)shetypeRow.Field<long>("identifierID");
                    var identifierRow = sheetInfoEntity.GetIdentifierInfo(identifierID);

                    var sheettyperow = sheetInfoEntity.GetSheetPage(scannedDataSheetPageRow.Field<string>("identifierValue"));

                    // More than four points uses LocationAdjuster_ManyPoints; four or fewer uses
                    // LocationAdjuster_4Point.
                    if (sheetAdjustPointRows.Count() > 4)
                    {
                        locationAdjuster = new LocationAdjuster_ManyPoints(sheetAdjustPointRows, imgAdjustPointRowList, sheetWidth, sheetHeight);
                        // ReadIdentifier reads the identifier area through the new adjuster. A
                        // null or empty result means this page did not match.
                        identifierValue = ImageReader.ReadIdentifier(
                            scannedDataSheetPageRow.Field<string>("identifierValue"), identifierRow, locationAdjuster, byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, isDebugMode);
                    }
                    else
                    {
                        locationAdjuster = new LocationAdjuster_4Point(sheetAdjustPointRows, imgAdjustPointRowList, sheetWidth, sheetHeight, ScannedDataEntity.isFrameLess);
                        identifierValue = ImageReader.ReadIdentifier(
                            scannedDataSheetPageRow.Field<string>("identifierValue"), identifierRow, locationAdjuster, byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, isDebugMode);
                    }
                }
                else
                {
                    // A partial find raises NotExist to Exist but never lowers Enough from an
                    // earlier attempt.
                    if (adjustPointReadResult == AdjustPointReadResult.NotExist && imgAdjustPointRowList.Any())
                    {
                        adjustPointReadResult = AdjustPointReadResult.Exist;
                    }
                    // No adjuster or identifier is produced when any point is missing.
                    locationAdjuster = null;
                    identifierValue = null;
                }
            }
            else
            {
                // Frameless pages take the identifier from the scanned page row without reading
                // the image.
                locationAdjuster = new LocationAdjuster_4Point(sheetAdjustPointRows, imgAdjustPointRowList, sheetWidth, sheetHeight, ScannedDataEntity.isFrameLess);
                identifierValue = scannedDataSheetPageRow["identifierValue"].ToString();
            }
            // Points are added to the scanned data only for a matched page, so failed candidates
            // and upside-down retries leave nothing behind.
            if (!string.IsNullOrEmpty(identifierValue))
            {
                foreach (DataRow adjustPointRow in imgAdjustPointRowList)
                {
                    ScannedDataEntity.AddAdjustPointRow(
                        adjustPointRow);
                }
            }
            return identifierValue;
        }

        /// <summary>
        /// 作られたPageに紐付く画像ファイルが
        /// 1枚目であれば紐付けて、
        /// そうでなければ最新のPageに紐付ける
        /// </summary>
        private static void SetPage(
            ref DataRow currentImageFile,
            ScannedDataEntity scannedDataEntity)
        {
            // Gives the current image its sheet order number and page number by comparing it with
            // the image just before it, at order number minus one. An image that starts a sheet
            // gets a new order number. One that continues the previous image's sheet inherits that
            // sheet's number through CheckPageError. An error-free image that cannot continue a
            // sheet and is not page 1 becomes PageError. Images already in error get a new order
            // number and page 0.
            var index = (int)(currentImageFile.Field<long>(
                "imageFileOrderNumber"));

            //その直前の画像ファイルが元となる
            DataRow sourceImageFile = scannedDataEntity.GetImageFile(index - 1);

            // Copies the current code, so PageError can be set without touching other error kinds.
            var ecode = (ReadErrorType)System.Convert.ToInt32(
                currentImageFile.Field<long>("readErrorType"));
            int sourceScannedDataSheetID;
            int sourcePageNumber;

            //前の画像ファイルがNULLであったら
            if (sourceImageFile == null)
            {
                // With no previous image, an error-free image must be page 1. A run that starts
                // with page 2 of a two-page sheet becomes PageError.
                if (ecode == ReadErrorType.NoError)
                {
                    //情報取得
                    var currentDataPage = scannedDataEntity.GetScannedDataPage(
                        (int)currentImageFile.Field<long>(
                        "scannedDataPageID"));

                    //セットオーダー番号生成
                    sourceScannedDataSheetID =
                        scannedDataEntity.GenerateSheetOrderNumber();
                    // The page number comes from the scanned page matched by DecideSheet.
                    sourcePageNumber = (int)(currentDataPage.Field<long>("pageNumber"));

                    if (sourcePageNumber != 1)
                    {
                        ecode = ReadErrorType.PageError;
                    }
                }
                else
                {
                    sourceScannedDataSheetID =
                        scannedDataEntity.GenerateSheetOrderNumber();
                    // Page 0 marks an image with an error that belongs to no page.
                    sourcePageNumber = 0;
                }
            }
            else
            {
                if (ecode == ReadErrorType.NoError)
                {
                    var currentDataPage = scannedDataEntity.GetScannedDataPage(
                        (int)currentImageFile.Field<long>(
                        "scannedDataPageID"));


                    var sourceDataPage = scannedDataEntity.GetScannedDataPage(
                        (int)sourceImageFile.Field<long>(
                        "scannedDataPageID"));

                    // The previous image's own result decides whether it can be continued.
                    var sorceReadErrorType = (ReadErrorType)sourceImageFile.Field<long>("readErrorType");

                    // A previous image with no page or with any error cannot be continued, so this
                    // image starts a new sheet and must be page 1.
                    if (sourceDataPage == null || sorceReadErrorType != ReadErrorType.NoError)
                    {

                        //セットオーダー番号生成
                        sourceScannedDataSheetID =
                        scannedDataEntity.GenerateSheetOrderNumber();
                        sourcePageNumber = (int)(currentDataPage.Field<long>("pageNumber"));
                        if (sourcePageNumber != 1)
                        {
                            ecode = ReadErrorType.PageError;
                        }
                    }
                    else
                    {
                        // The current page number is kept as is; only the sheet order number may
                        // be inherited.
                        sourcePageNumber = (int)(currentDataPage.Field<long>("pageNumber"));
                        var currentSheetType = currentDataPage.Field<string>("sheetType");
                        var sourceSheetOrderNumber = (int)(sourceImageFile.Field<long>("sheetOrderNumber"));

                        var sourcePageNumber2 = (int)(sourceDataPage.Field<long>("pageNumber"));
                        var sourceSheetType = sourceDataPage.Field<string>("sheetType");
                        var sourcePageCount =
                            (int)(sourceDataPage.Field<long>("pageCount"));

                        // Decides from the previous page's number, page count and type whether
                        // this image continues its sheet.
                        ecode = SheetPageReader.CheckPageError(
                            out sourceScannedDataSheetID,
                            sourcePageNumber,
                            currentSheetType,
                            sourceSheetOrderNumber,
                            sourcePageNumber2,
                            sourceSheetType,
                            sourcePageCount,
                            scannedDataEntity);
                    }
                }
                else
                {
                    // Error images always get a fresh sheet order number.
                    int sourceSheetOrderNumber = (int)(sourceImageFile.Field<long>("sheetOrderNumber"));
                    //セットオーダー番号生成
                    sourceScannedDataSheetID =
                    scannedDataEntity.GenerateSheetOrderNumber();
                    sourcePageNumber = 0;
                }
            }

            // All three fields are written on every path. readErrorType may now be PageError even
            // though DecideSheet reported NoError.
            currentImageFile.SetField<long>(
                "sheetOrderNumber",
                sourceScannedDataSheetID);
            currentImageFile.SetField<long>(
                "pageNumber",
                sourcePageNumber);
            currentImageFile.SetField<long>(
                "readErrorType",
                (long)ecode);
        }


        /// <summary>
        /// Continues the previous sheet only when the previous page was not its last, the sheet
        /// types match, and the page number is exactly one higher. For example, previous page 1 of
        /// 2 of type X followed by page 2 of type X inherits the sheet order number. Every other
        /// case gets a new number and is NoError only for page 1, so page 3 after page 1 becomes
        /// PageError.
        /// </summary>
        private static ReadErrorType CheckPageError(
            out int currentSheetOrderNumber,
            int currentPageNumber,
            string currentSheetType,
            int prevSheetOrderNumber,
            int prevPageNumber,
            string prevSheetType,
            int prevPageCount,
            ScannedDataEntity scannedDataEntity)
        {
            //前回のスキャンの結果PageがMaxのPageでないなら
            if (prevPageNumber != prevPageCount)
            {
                //PageNumberはインクリメントしていて、Typeが同じであれば、連結
                if ((currentSheetType == prevSheetType) &&
                    currentPageNumber == prevPageNumber + 1)
                {
                    // Same sheet: the order number is carried over unchanged.
                    currentSheetOrderNumber = prevSheetOrderNumber;
                    return ReadErrorType.NoError;
                }
                else
                {
                    //違う物が来たら
                    currentSheetOrderNumber =
                    scannedDataEntity.GenerateSheetOrderNumber();

                    // A different sheet that starts at its first page is valid.
                    if (currentPageNumber == 1)
                    {
                        return ReadErrorType.NoError;
                    }
                    else
                    {
                        return ReadErrorType.PageError;
                    }
                }
            }
            else
            {
                //違う物が来たら
                currentSheetOrderNumber =
                scannedDataEntity.GenerateSheetOrderNumber();

                // After a sheet's last page, the next image must begin a new sheet at page 1.
                if (currentPageNumber == 1)
                {
                    return ReadErrorType.NoError;
                }
                else
                {
                    return ReadErrorType.PageError;
                }
            }
        }

        public static void MoveImageFile(ref DataRow imageFileRow,
        string sourceDirectoryPath, string destinationDirectoryPath, bool overwrite, string zipFileName = "")
        {
            // Wraps the one row in an array; the row object itself is updated, so the caller sees
            // the new fileName.
            var imageFileRows = new DataRow[] { imageFileRow };
            SheetPageReader.MoveImageFile(ref imageFileRows,
                sourceDirectoryPath, destinationDirectoryPath, overwrite, zipFileName);
        }
        /// <summary>
        /// Moves each row's file into the destination directory, creating it when missing, and
        /// writes back the file name MoveFile returned, which can differ from the source name. With
        /// a zip name the file is renamed to zip name, underscore, original name. For example, zip
        /// batch and a.jpg give batch_a.jpg.
        /// </summary>
        public static void MoveImageFile(ref DataRow[] imageFileRows,
            string sourceDirectoryPath, string destinationDirectoryPath, bool overwrite, string zipFileName = "")
        {
            for (int i = 0; i < imageFileRows.Length; i++)
            {
                var imageFileRow = imageFileRows[i];
                FileControler fileControler = new FileControler();
                var imageFilePath = Path.Combine(sourceDirectoryPath,
                    imageFileRow.Field<string>("fileName"));
                if (!Directory.Exists(destinationDirectoryPath))
                {
                    Directory.CreateDirectory(destinationDirectoryPath);
                }
                string destFilePath;
                // An empty or null zip name keeps the original file name.
                if (String.IsNullOrEmpty(zipFileName))
                {
                    destFilePath = fileControler.MoveFile(imageFilePath, destinationDirectoryPath, overwrite);
                }
                else
                {
                    //ファイル名にzip名を付与する
                    var fileName = zipFileName + "_" + Path.GetFileName(imageFilePath);
                    destFilePath = fileControler.MoveFile(imageFilePath, destinationDirectoryPath, fileName, overwrite);
                }
                // Only the name is stored; the folder is known from destinationDirectoryPath.
                imageFileRow.SetField<string>("fileName", Path.GetFileName(destFilePath));
            }
        }

        public static void MoveImageFile2(ref DataRow imageFileRow,
        string sourceDirectoryPath, string destinationFilePath, bool overwrite)
        {
            // Single-row form of the exact-path move used by ReadSheetPage.
            var imageFileRows = new DataRow[] { imageFileRow };
            SheetPageReader.MoveImageFile2(ref imageFileRows,
                sourceDirectoryPath, destinationFilePath, overwrite);
        }

        /// <summary>
        /// Moves each file to an exact destination path rather than into a folder. The destination
        /// folder is created when missing, and the path MoveFile returns replaces
        /// destinationFilePath, with its file name stored on the row.
        /// </summary>
        public static void MoveImageFile2(ref DataRow[] imageFileRows,
            string sourceDirectoryPath, string destinationFilePath, bool overwrite)
        {
            for (int i = 0; i < imageFileRows.Length; i++)
            {
                var imageFileRow = imageFileRows[i];
                FileControler fileControler = new FileControler();
                var imageFilePath = Path.Combine(sourceDirectoryPath,
                    imageFileRow.Field<string>("fileName"));

                // The folder part of the target path is created on demand, which covers the new
                // save folders chosen in ReadSheetPage.
                var destFileDir = System.IO.Path.GetDirectoryName(destinationFilePath);
                if (!Directory.Exists(destFileDir))
                {
                    Directory.CreateDirectory(destFileDir);
                }
                destinationFilePath = fileControler.MoveFile(imageFilePath, destFileDir, System.IO.Path.GetFileName(destinationFilePath), overwrite);
                imageFileRow.SetField<string>("fileName", Path.GetFileName(destinationFilePath));
            }
        }


        /// <summary>
        /// 成功した画像 失敗した画像　の数を得る
        /// </summary>
        /// <param name="scannedDataEntity"></param>
        /// <param name="successCount"></param>
        /// <param name="ErrorImageFileRows"></param>
        protected void GetReadCount(out Dictionary<string, int> successCount, out DataRow[] ErrorImageFileRows, DataRow imageFileRow, ScannedDataEntity scannedDataEntity, bool CountSuccsessCountFlag, string baseSheetType = "")
        {
            // Builds the counts for one image. A NoError image adds 1 under its sheet type only if
            // it is the sheet's last page and counting is on, so a two-page sheet counts once, on
            // page 2. SheetTypeError images are neither counted nor listed. Every other error
            // lists this row.
            successCount = new Dictionary<string, int>();
            ReadErrorType ecode = (ReadErrorType)System.Convert.ToInt32(
                imageFileRow.Field<long>("readErrorType"));
            switch (ecode)
            {
                case ReadErrorType.NoError:
                    DataRow dr = scannedDataEntity.GetScannedDataPage(
                        System.Convert.ToInt32(imageFileRow["scannedDataPageID"]));
                    // The row's page number was set by SetPage.
                    var pagenum = System.Convert.ToInt32(imageFileRow["pageNumber"]);
                    var pagecnt = System.Convert.ToInt32(dr["pageCount"]);
                    var sheettype = dr.Field<string>("sheetType");

                    // A non-empty baseSheetType replaces the page's own type as the counting key.
                    if (baseSheetType != "") sheettype = baseSheetType;

                    // The non-short-circuit & on two bools gives the same result as &&, since both
                    // sides have no side effects.
                    if (pagenum == pagecnt & CountSuccsessCountFlag)
                    {
                        successCount.Add(sheettype, 1);
                    }
                    // A successful image adds no error row, even when it is not counted.
                    ErrorImageFileRows = new DataRow[0];
                    break;
                case ReadErrorType.SheetTypeError:
                    ErrorImageFileRows = new DataRow[0];
                    break;
                default:
                    // Any other error code, including PageError and FailureMoveImageFile, puts
                    // this row in the error list.
                    ErrorImageFileRows = new DataRow[1];
                    ErrorImageFileRows[0] = imageFileRow;
                    break;
            }
        }

        /// <summary>
        /// One recognition target: the scanned group, its question display name, and the part rows.
        /// The first part row supplies the region and angle.
        /// </summary>
        private struct CharRecPart
        {
            public int GroupId;
            public string QuestionName;
            public DataRow[] Parts;
        }
        /// <summary>
        /// Returns a target for each group of the image's scanned page whose question's first mark
        /// category has the kana flag, lies on the same page number as the image, and has at least
        /// one part. Only the first category row found for a question name is consulted.
        /// </summary>
        private static List<CharRecPart> getCharRecPartList(DataRow imageFileRow, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity)
        {
            var ret = new List<CharRecPart>();
            // The page ID is read as object and converted, so a long or an int value both work.
            int scannedDataPageID = Convert.ToInt32(imageFileRow.Field<object>("scannedDataPageID"));
            DataRow[] groups = scannedDataEntity.GetGroups(scannedDataPageID);
            foreach (DataRow group in groups)
            {
                int groupId = (int)group.Field<long>("groupID");
                string questionName = group.Field<string>("displayName");
                DataRow[] markRows = sheetInfoEntity.getMarkCategorys(questionName);
                if (markRows.Count() > 0)
                {
                    var markGroupType = (MarkGroupType)Convert.ToInt64(markRows[0]["markGroupType"]);
                    // markGroupType is a set of flags; the bitwise test also accepts kana combined
                    // with other flags.
                    if ((markGroupType & MarkGroupType.kana) == MarkGroupType.kana)
                    {
                        var markRow = sheetInfoEntity.GetSheetPage(Convert.ToInt32(markRows[0]["sheetPageID"]));
                        // Keeps only questions on the page this image was matched to.
                        if (Convert.ToInt32(markRow["pageNumber"]) == Convert.ToInt32(imageFileRow["pageNumber"]))
                        {
                            var partRows = sheetInfoEntity.GetParts(Convert.ToInt32(markRows[0]["ID"]));
                            if (partRows.Count() > 0)
                            {
                                ret.Add(new CharRecPart() { GroupId = groupId, QuestionName = questionName, Parts = partRows });
                            }
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Turns the recognised values stored in the database into ○ or × in the scanned cells,
        /// question setting by question setting, according to each scoring type. Values are read
        /// back by job data unit, sheet order number and question name, so this must run after
        /// RecognizeCharacter has inserted them. Questions without a stored value are left as they
        /// are.
        /// </summary>
        private static void setMarkValue_SpecialType(ref DataRow imageFileRow,
            ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, string sheetType,
           List<CharRecPart> charRecPartList)
        {
            // The as-cast gives null for any entity that is not a ScannedDataEntityUseDataUnit,
            // and reading parentDataUnitID then throws.
            long jobDataUnitID = (scannedDataEntity as ScannedDataEntityUseDataUnit).parentDataUnitID;
            var connctionString = scannedDataEntity.GetConnectionString();
            long sheetOrderNumber = Convert.ToInt64(imageFileRow["sheetOrderNumber"]);

            var qs = new QuestionSettingEntity(connctionString, jobDataUnitID, sheetInfoEntity, sheetType,
                        Core.BaseDAO.DBType.SQLite);
            var questions = qs.QuestionDt.AsEnumerable();

            // Each data set in the list describes one question setting with its question names,
            // scoring type and correct answers.
            var lst = new QuestionSettingDsListGetter().GetQuestionSettingDsList(qs.DisplayQuestionSettingDt, qs.GetQuestionCategoryNameList());

            // 採点設定シートを参照して○、×を設定
            using (var chrdao = new CommonXDAO.CharacterRecognitionDAO(connctionString, Core.BaseDAO.DBType.SQLite))
            {
                chrdao.ConnectionOpen();
                chrdao.BeginTransaction();

                for (int i = 0; i < lst.Count; i++)
                {
                    var ds = lst[i];
                    var qstnmsDt = ds.Tables["設問名"];
                    // The scoring type is the first cell of the first row of the ScoringType table
                    // in each set.
                    QuestionSettingEntity.ScoringTypeEnum scoringType = (QuestionSettingEntity.ScoringTypeEnum)ds.Tables["ScoringType"].Rows[0][0];
                    var values = QuestionSettingDsListGetter.GetCorrectAnswerListList(ds);
                    // Only the first correct-answer list is used, and it is null when there is
                    // none. Entries are removed as they are matched, so the list is used up across
                    // the questions of the set.
                    var values0 = values.Count > 0 ? values[0] : null;
                    int answerIndex = 0;
                    // Rows are walked in table order. answerIndex advances only for questions that
                    // have a stored value.
                    foreach (DataRow qstnmsRow in qstnmsDt.Rows)
                    {
                        var csDr = scannedDataEntity.GetScannedDataCell((int)sheetOrderNumber, qstnmsRow[0].ToString());
                        // Null means recognition stored nothing for this question, so its cell is
                        // kept.
                        var chrvalue = chrdao.getCharacterRecognitionValue(jobDataUnitID, sheetOrderNumber, qstnmsRow[0].ToString());
                        if (chrvalue != null)
                        {
                            var result = chrvalue.ToString();
                            switch (scoringType)
                            {
                                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                                    // Questions judged by the user get ○ whenever any value was
                                    // recognised.
                                    csDr["cellValue"] = "○";
                                    break;
                                case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:
                                    // MarkMatchOR gives ○ only when the cell already holds a mark
                                    // value.
                                    if (csDr["cellValue"].ToString() != "") csDr["cellValue"] = "○";
                                    break;
                                case QuestionSettingEntity.ScoringTypeEnum.numMark:
                                    // numMark gives ○ only when the cell is still empty.
                                    if (csDr["cellValue"].ToString() == "") csDr["cellValue"] = "○";
                                    break;
                                // A result is correct if it is still in the list or an
                                // empty-string wildcard remains. Example: with [A, B, ""], result
                                // C gives ○ and removes the wildcard; a later C then gives ×
                                // because neither C nor "" remains.
                                case QuestionSettingEntity.ScoringTypeEnum.normal:
                                    if (!values0.Contains(result) && (!values0.Contains("")))
                                        csDr["cellValue"] = "×";
                                    else
                                    {
                                        csDr["cellValue"] = "○";
                                    }
                                    // Consumes the matched answer, or the wildcard when none matched.
                                    if (values0.Contains(result))
                                        values0.Remove(result);
                                    else
                                        if (values0.Contains("")) values0.Remove("");

                                    break;
                                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                                    // Same rule as normal: a match or a remaining wildcard gives
                                    // ○, and the matched entry is used up.
                                    if (!values0.Contains(result) && (!values0.Contains("")))
                                        csDr["cellValue"] = "×";
                                    else
                                    {
                                        csDr["cellValue"] = "○";
                                    }
                                    // Consumes the matched answer, or the wildcard when none matched.
                                    if (values0.Contains(result))
                                        values0.Remove(result);
                                    else
                                        if (values0.Contains("")) values0.Remove("");
                                    break;
                                // Compares with the answer at the same position among questions
                                // with values. Any remaining empty entry in the list accepts every
                                // result.
                                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                                    csDr["cellValue"] = "○";
                                    if (values0[answerIndex] != result && (!values0.Contains("")))
                                    {
                                        csDr["cellValue"] = "×";
                                    }
                                    answerIndex++;
                                    break;
                                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                                    // The first answer entry is a comma-separated list of accepted
                                    // values. For example, "A,B" gives ○ for A or B and × for
                                    // anything else.
                                    var kouhos = values0[0].Split(',');
                                    csDr["cellValue"] = "×";
                                    foreach (var kouho in kouhos)
                                    {
                                        if (result == kouho)
                                        {
                                            csDr["cellValue"] = "○";
                                            break;
                                        }
                                    }
                                    break;
                                // Skipped questions keep whatever cell value they have.
                                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                }

                chrdao.ConnectionClose();

            }
        }


        /// <summary>
        /// Loads the image named by the row from imageSaveDirectoryPath, reads the two recognition
        /// thresholds from config and runs recognition on every target. More than ten targets are
        /// split in half over two threads. The first thread uses the original bitmaps and the
        /// second uses clones, so one GDI+ Bitmap is never used by both at once. An exception from
        /// either thread is rethrown after both have finished, and if both fail they are combined
        /// into an AggregateException.
        /// </summary>
        private static void RecognizeCharacter(
            ref DataRow imageFileRow, string imageSaveDirectoryPath,
            ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity,
            LocationAdjuster locationAdjuster, string sheetType, UseMonochromeImageEntity useMonochromeImageEntity,
            List<CharRecPart> charRecPartList, Bitmap delLineBitmap, string monoImageSaveFilePath, bool isQuestionnaire)
        {
            var sw1 = new System.Diagnostics.Stopwatch();

            // The row is copied into a local so the thread lambdas capture it, since a ref
            // parameter cannot be captured.
            var tmp = imageFileRow;

            string imageFilePath = System.IO.Path.Combine(imageSaveDirectoryPath,
                    imageFileRow.Field<string>("fileName"));

            var connctionString = scannedDataEntity.GetConnectionString();
            long jobDataUnitID = (scannedDataEntity as ScannedDataEntityUseDataUnit).parentDataUnitID;
            var qs = new QuestionSettingEntity(connctionString, jobDataUnitID, sheetInfoEntity, sheetType,
                        Core.BaseDAO.DBType.SQLite);

            var questionDrs = qs.QuestionDt.AsEnumerable();

            // Defaults are 0.92 and 0.7 when config has no value. They become the two thresholds
            // of every GetMonoArray call.
            var th1 = Core.ConfigControler.GetUserConfigOrApplicationConfigValue<float>("CharacterRecognition_Threshold1", 0.92f);
            var th2 = Core.ConfigControler.GetUserConfigOrApplicationConfigValue<float>("CharacterRecognition_Threshold2", 0.7f);

            // The image is read from the temporary folder, where it still is because ReadSheetPage
            // moves it only afterwards.
            using (Image image1 = Image.FromFile(imageFilePath))
            using (Bitmap rawBitmap = new Bitmap(image1))
            {
                int bmpWidth, bmpHeight;
                float horizontalResolution, verticalResolution;

                int deleteLineBmpWidth, deleteLineBmpHeight;
                float deleteLinehorizontalResolution, deleteLineverticalResolution;
                byte[] deleteLineByteArray;
                uint deleteLineOffbits;

                // Gives the copy the source file's resolution, so pixel conversions use the file's
                // DPI.
                rawBitmap.SetResolution(image1.HorizontalResolution, image1.VerticalResolution);

                // One byte array from the line-deleted bitmap is shared by both threads.
                Core.ImageControler.GetByteArray(delLineBitmap, out deleteLineByteArray, out deleteLineOffbits);
                Core.ImageControler.GetImageProperty(rawBitmap, out bmpWidth, out bmpHeight, out horizontalResolution, out verticalResolution);
                Core.ImageControler.GetImageProperty(delLineBitmap, out deleteLineBmpWidth, out deleteLineBmpHeight, out deleteLinehorizontalResolution, out deleteLineverticalResolution);

                // Example: 11 targets split into 5 and 6, because the first half is Count / 2
                // rounded down and the second half takes the rest.
                if (charRecPartList.Count > 10)//並列化(雑)
                {
                    // Clones for the second thread; they are disposed only after both threads have
                    // been joined.
                    using (var rawBitmap_clone = (Bitmap)rawBitmap.Clone())
                    using (var delLineBitmap_clone = (Bitmap)delLineBitmap.Clone())
                    {
                        CharRecPart[] wari1 = new CharRecPart[charRecPartList.Count / 2];
                        CharRecPart[] wari2 = new CharRecPart[charRecPartList.Count - wari1.Length];

                        for (int i = 0; i < wari1.Length; i++)
                        {
                            wari1[i] = charRecPartList[i];
                        }
                        for (int i = 0; i < wari2.Length; i++)
                        {
                            wari2[i] = charRecPartList[i + wari1.Length];
                        }

                        System.Threading.Thread thd1;
                        System.Threading.Thread thd2;

                        Exception ex_t3 = null;
                        thd1 = new System.Threading.Thread(() =>
                        {
                            try
                            {
                                run(tmp, imageSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, locationAdjuster, sheetType, useMonochromeImageEntity,
                   connctionString, imageFilePath, true, wari1, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, deleteLineBmpWidth,
                   deleteLineBmpHeight, deleteLinehorizontalResolution, deleteLineverticalResolution,
                   delLineBitmap, deleteLineByteArray, deleteLineOffbits, rawBitmap, questionDrs, th1, th2, monoImageSaveFilePath, isQuestionnaire);
                            }
                            catch (Exception ex)
                            {
                                ex_t3 = ex;
                            }
                        });
                        // The threads are started one after the other and joined below, so the
                        // method returns only when both have finished.
                        thd1.Start();
                        sw1.Start();

                        Exception ex_t4 = null;
                        thd2 = new System.Threading.Thread(() =>
                        {
                            try
                            {
                                run(tmp, imageSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, locationAdjuster, sheetType, useMonochromeImageEntity,
                    connctionString, imageFilePath, false, wari2, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, deleteLineBmpWidth,
                    deleteLineBmpHeight, deleteLinehorizontalResolution, deleteLineverticalResolution,
                    delLineBitmap_clone, deleteLineByteArray, deleteLineOffbits, rawBitmap_clone, questionDrs, th1, th2, monoImageSaveFilePath, isQuestionnaire);
                            }
                            catch (Exception ex)
                            {
                                ex_t4 = ex;
                            }
                        });
                        thd2.Start();


                        // Both joins come before any rethrow, so the clones are never disposed
                        // while still in use.
                        thd1.Join();
                        thd2.Join();

                        if (ex_t3 != null && ex_t4!=null)
                        {
                            throw new AggregateException(ex_t3, ex_t4);
                        }
                        else if (ex_t3 != null)
                        {
                            throw ex_t3;
                        }
                        else if (ex_t4 != null)
                        {
                            throw ex_t4;
                        }
                    }

                }
                else
                {
                    // Ten or fewer targets run on the calling thread with the original bitmaps.
                    run(tmp, imageSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, locationAdjuster, sheetType, useMonochromeImageEntity,
                  connctionString, imageFilePath, true, charRecPartList.ToArray(), bmpWidth, bmpHeight, horizontalResolution, verticalResolution, deleteLineBmpWidth,
                  deleteLineBmpHeight, deleteLinehorizontalResolution, deleteLineverticalResolution,
                  delLineBitmap, deleteLineByteArray, deleteLineOffbits, rawBitmap, questionDrs, th1, th2, monoImageSaveFilePath, isQuestionnaire);

                }
            }
            sw1.Stop();
        }
        /// <summary>
        /// Recognises a list of targets on one thread inside a single database transaction,
        /// committed at the end. For each part it maps the rectangle from sheet coordinates through
        /// the adjuster into pixels, clips it and builds a monochrome array from the line-deleted
        /// bitmap. It recognises the text when an enabled setting with a correct answer exists,
        /// stores the result and sets the cell by scoring type. A failure on one target is logged
        /// and the loop moves on.
        /// </summary>
        private static void run(
                   DataRow imageFileRow, string imageSaveDirectoryPath,
                   ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity,
                   LocationAdjuster locationAdjuster, string sheetType, UseMonochromeImageEntity useMonochromeImageEntity,
                   string connctionString, string imageFilePath,
                   bool is1stThread,
                   CharRecPart[] charRecParts, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution,
                   int deleteLineBmpWidth, int deleteLineBmpHeight, float deleteLinehorizontalResolution, float deleteLineverticalResolution,
                   Bitmap deleteLineBitmap, byte[] deleteLineByteArray, uint deleteLineOffBits, Bitmap rawImageBitmap,
                   IEnumerable<DataRow> questionDrs, float threshold1, float threshold2, string monoImageSaveFilePath, bool isQuestionnaire)
        {
            using (var chrdao = new CommonXDAO.CharacterRecognitionDAO(connctionString, Core.BaseDAO.DBType.SQLite))
            {
                chrdao.ConnectionOpen();
                chrdao.BeginTransaction();

                long jobDataUnitID = (scannedDataEntity as ScannedDataEntityUseDataUnit).parentDataUnitID;
                // Recognition settings are loaded once per call and searched for each target.
                var chrsettingdrs = chrdao.GetCharacterRecognitionSetting2(jobDataUnitID);

                foreach (var crPart in charRecParts)
                {
                    try
                    {
                        int pixCount_written;
                        int pixCount_gray;
                        Rect rect = new Rect();
                        // Only the first part row supplies position, size and angle.
                        rect.X = Convert.ToDouble(crPart.Parts[0]["X"]);
                        rect.Y = Convert.ToDouble(crPart.Parts[0]["Y"]);
                        rect.Width = Convert.ToDouble(crPart.Parts[0]["width"]);
                        rect.Height = Convert.ToDouble(crPart.Parts[0]["height"]);

                        // The adjuster maps the sheet rectangle to its place in this image. X and
                        // width are then converted with the horizontal DPI, and Y and height with
                        // the vertical DPI.
                        Rect resultRect = locationAdjuster.Adjust(rect);
                        Rect mmRect = new Rect();
                        mmRect.X = ImageControler.ConvertMillimeterToPixel(resultRect.X, horizontalResolution);
                        mmRect.Y = ImageControler.ConvertMillimeterToPixel(resultRect.Y, verticalResolution);
                        mmRect.Width = ImageControler.ConvertMillimeterToPixel(resultRect.Width, horizontalResolution);
                        mmRect.Height = ImageControler.ConvertMillimeterToPixel(resultRect.Height, verticalResolution);

                        // The casts truncate toward zero rather than round.
                        int x_pix = (int)(mmRect.X);
                        int y_pix = (int)(mmRect.Y);
                        int width_pix = (int)(mmRect.Width);
                        int height_pix = (int)(mmRect.Height);

                        // Clips the rectangle to the raw image bounds before any array is read.
                        Core.ImageControler.CheckAndIncludeInImage(ref x_pix, ref y_pix, ref width_pix, ref height_pix, bmpWidth, bmpHeight);

                        int partAngle = Convert.ToInt32(crPart.Parts[0]["angle"]);
                        // The monochrome array comes from the line-deleted bitmap. The written and
                        // gray pixel counts are also used below to decide whether to save a crop.
                        byte[] array = Core.CharacterRecognition.GetMonoArray(deleteLineBitmap, deleteLineByteArray, deleteLineOffBits, x_pix, y_pix,
                            width_pix, height_pix, out pixCount_written, out pixCount_gray, threshold1, threshold2);

                        // Recognition needs a setting for this question whose type is not None and
                        // whose correct answer is not blank. Otherwise only the cell clean-up
                        // below runs.
                        var setting = chrsettingdrs.FirstOrDefault(val => val.QuestionName == crPart.QuestionName &&
                            val.CharacterRecognitionType != Core.CharacterRecognition.CharacterRecognitionTypeEnum.None &&
                            !string.IsNullOrWhiteSpace(val.CorrectAnswer));

                        // Stays unrotated unless the part angle is 180.
                        var monoImageRoate = RotateFlipType.RotateNoneFlipNone;
                        if (setting != null)
                        {
                            System.Diagnostics.Stopwatch s2 = new System.Diagnostics.Stopwatch();
                            s2.Start();

                            Core.CharacterRecognition.RotateAngleEnum ang;
                            // Part angles map to rotations: 0 is none, -90 or 270 is left 90, 90
                            // is right 90, and 180 is rotated 180, which also rotates the saved
                            // crop. Any other angle throws, and the catch below skips this target.
                            switch (partAngle)
                            {
                                case 0:
                                    ang = Core.CharacterRecognition.RotateAngleEnum.NotRotate;
                                    break;
                                case -90:
                                case 270:
                                    ang = Core.CharacterRecognition.RotateAngleEnum.Left90;
                                    break;
                                case 90:
                                    ang = Core.CharacterRecognition.RotateAngleEnum.Right90;
                                    break;
                                case 180:
                                    ang = Core.CharacterRecognition.RotateAngleEnum.Right180;
                                    monoImageRoate = RotateFlipType.Rotate180FlipNone;
                                    break;

                                default:
                                    throw new ArgumentException();
                            }
                            s2.Stop();

                            int recognizedPixCount;
                            // is1stThread tells the recogniser which of the two threads is
                            // calling.
                            var result = Core.CharacterRecognition.Recognition3(array, width_pix, height_pix, out recognizedPixCount, setting.CharacterRecognitionType,
                                ang, deleteLinehorizontalResolution, deleteLineverticalResolution, deleteLineBitmap, is1stThread, monoImageRoate);

                            // The value named scannedDataPageID is the row's sheetOrderNumber. It
                            // keys both the database insert and the cell lookup.
                            var scannedDataPageID = Convert.ToInt64(imageFileRow["sheetOrderNumber"]);
                            //DB登録を直接行う。
                            chrdao.
                                InsertCharacterRecognitionValue2(jobDataUnitID, scannedDataPageID,
                                 crPart.QuestionName, result, (long)recognizedPixCount);

                            var qDr_tmp = questionDrs.Where(r => r["QUESTIONNAME"].ToString() == crPart.QuestionName).FirstOrDefault();
                            var qDr = qDr_tmp;


                            // A recognised question needs a matching QUESTIONNAME row. Without one
                            // this throws, and the target is logged and skipped.
                            var scoringType = (QuestionSettingEntity.ScoringTypeEnum)Convert.ToInt32(qDr["SCORINGTYPE"]);

                            switch ((scoringType))
                            {
                                //入力項目または数値控除
                                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                                case QuestionSettingEntity.ScoringTypeEnum.numMark:
                                    // For user-judged or numeric-mark questions the recognised
                                    // text itself becomes the cell value.
                                    var csDr = scannedDataEntity.GetScannedDataCell((int)scannedDataPageID,
                                        crPart.QuestionName);
                                    csDr["cellValue"] = result;
                                    break;
                                default:
                                    // Other scoring types compare the result exactly with the
                                    // question's CORRECT value, giving ○ on equality. A blank
                                    // result leaves the cell unchanged.
                                    if (!string.IsNullOrWhiteSpace(result))
                                    {
                                        var csvalue = qDr["CORRECT"].ToString();
                                        var csDr2 = scannedDataEntity.GetScannedDataCell((int)scannedDataPageID,
                                            crPart.QuestionName);

                                        if (result == csvalue)
                                            csDr2["cellValue"] = "○";
                                        else
                                            csDr2["cellValue"] = "×";
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // Without recognition, input-type cells are emptied and a × on a
                            // PluralMarkChoice cell is cleared.
                            var scannedDataPageID = Convert.ToInt64(imageFileRow["sheetOrderNumber"]);
                            var qDr_tmp = questionDrs.Where(r => r["QUESTIONNAME"].ToString() == crPart.QuestionName).FirstOrDefault();
                            var qDr = qDr_tmp;
                            if (qDr != null)
                            {
                                var scoringType = (QuestionSettingEntity.ScoringTypeEnum)Convert.ToInt32(qDr["SCORINGTYPE"]);
                                switch ((scoringType))
                                {
                                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                                    case QuestionSettingEntity.ScoringTypeEnum.numMark:
                                        var csDr = scannedDataEntity.GetScannedDataCell((int)scannedDataPageID,
                                            crPart.QuestionName);
                                        csDr["cellValue"] = "";
                                        break;
                                    case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                                        var csDr2 = scannedDataEntity.GetScannedDataCell((int)scannedDataPageID,
                                            crPart.QuestionName);
                                        if (csDr2["cellValue"].ToString() == "×") csDr2["cellValue"] = "";
                                        break;
                                }
                            }
                        }

                        // A crop is saved when at least half of the written pixels are gray; for
                        // example, 30 gray out of 50 written gives 0.6. With zero written pixels,
                        // 0/0 gives NaN and no crop, while a nonzero count over 0 gives infinity
                        // and a crop.
                        if ((pixCount_gray / (double)pixCount_written) >= 0.5)
                        {
                            // The clone belongs to the background task and is disposed in its
                            // finally.
                            var rawImageBitmap_clone = (Bitmap)rawImageBitmap.Clone();
                            var ifonum = Convert.ToInt32(imageFileRow["imageFileOrderNumber"]);
                            // The group row supplies the ID added to the crop's file name.
                            var GroupDr = scannedDataEntity.GetGroup(ifonum, crPart.QuestionName);
                            var groupID = Convert.ToInt64(GroupDr["groupID"]);

                            // The task is not awaited, so the crop is written in the background
                            // while the loop goes on.
                            System.Threading.Tasks.Task ts = System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                var monoImageDirectoryPath = System.IO.Path.GetDirectoryName(monoImageSaveFilePath);
                                // The crop name is the mono save name without its extension, plus
                                // two underscores, the group ID and .bmp. For example, scan.jpg
                                // and group 12 give scan__12.bmp.
                                var monoImageSaveFilePath2 = System.IO.Path.Combine(monoImageDirectoryPath, System.IO.Path.GetFileNameWithoutExtension(monoImageSaveFilePath) + "__" + groupID.ToString() + ".bmp");
                                try
                                {
                                    if (!System.IO.Directory.Exists(monoImageDirectoryPath))
                                    {
                                        System.IO.Directory.CreateDirectory(monoImageDirectoryPath);
                                    }

                                    byte[] bytearray1;
                                    uint offbit1;
                                    Core.ImageControler.GetByteArray(rawImageBitmap_clone, out bytearray1, out offbit1);

                                    byte[] monoImageByteArray = Core.CharacterRecognition.GetMonoArray(rawImageBitmap_clone, bytearray1, offbit1, x_pix, y_pix, width_pix, height_pix, 
                                        out pixCount_written, out pixCount_gray, threshold1, threshold2);

                                    // The crop is rebuilt from the raw image, not the line-deleted
                                    // one, over the same clipped rectangle.
                                    Core.CharacterRecognition.CreateMonoImage(rawImageBitmap_clone, monoImageSaveFilePath2, monoImageByteArray, width_pix, height_pix, monoImageRoate);
                                }
                                catch (Exception monoException)
                                {
                                    try
                                    {
                                        FileControler fc = new FileControler();
                                        // A partly written crop is removed through
                                        // DeleteFileRepeatUntilSuccess before the error is logged.
                                        fc.DeleteFileRepeatUntilSuccess(monoImageSaveFilePath2, 100);
                                        fc.Dispose();

                                        var logfile = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                                        if (logfile == null || !Directory.Exists(logfile))
                                        {
                                            logfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                                        }
                                        logfile = Path.Combine(logfile, "Log");
                                        Core.OutputException.OutputExceptionFile(monoException, logfile, true);
                                    }
                                    catch (Exception)
                                    {
                                        //ここまで来たら白旗
                                    }
                                }
                                finally
                                {
                                    rawImageBitmap_clone.Dispose();
                                }
                            });
                            var imageFileOrderNumber = Convert.ToInt64(imageFileRow["imageFileOrderNumber"]);

                            // The group is recorded as having a mono image before the background
                            // task has finished writing it.
                            useMonochromeImageEntity.AddValue(imageFileOrderNumber, (long)crPart.GroupId, true, true);
                        }
                        else
                        {
                            var imageFileOrderNumber = Convert.ToInt64(imageFileRow["imageFileOrderNumber"]);
                            // Groups with too little gray are recorded with both flags false.
                            useMonochromeImageEntity.AddValue(imageFileOrderNumber, (long)crPart.GroupId, false, false);

                        }

                    }
                    catch (Exception exception)
                    {
                        // Errors on one target are logged and the loop continues with the next
                        // target in the same transaction.
                        try
                        {
                            var logfile = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                            if (logfile == null || !Directory.Exists(logfile))
                            {
                                logfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                            }
                            logfile = Path.Combine(logfile, "Log");
                            Core.OutputException.OutputExceptionFile(exception, logfile, true);
                        }
                        catch (Exception)
                        {
                        }
                    }

                }
                // The commit happens once after all targets, so this thread's inserted values are
                // committed together.
                chrdao.TransactionCommit();
                chrdao.ConnectionClose();
            }
        }



        /// <summary>
        /// Predicts the right-bottom point as right-top plus the vector from left-top to
        /// left-bottom, completing a parallelogram. Example: LT (10,10), RT (200,12) and LB
        /// (11,280) give (201,282). It returns false with (0,0) when any of the three corners is
        /// missing, and throws ArgumentException when a found point falls in the right-bottom
        /// quadrant.
        /// </summary>
        private static bool GetRightBottomAdjustPoint(out double targetX, out double targetY, IList<DataRow> adjustPointList, double sheetWidth, double sheetHeight)
        {
            DataRow leftTopAdjPoint = null;
            DataRow rightTopAdjPoint = null;
            DataRow leftBottomAdjPoint = null;

            foreach (DataRow adjPoint in adjustPointList)
            {
                // The quadrant of each found point uses its stored X and Y against the sheet's
                // half width and half height.
                var position = GetAdjustPointPosition(System.Convert.ToDouble(adjPoint["X"]), System.Convert.ToDouble(adjPoint["Y"]), sheetWidth, sheetHeight);
                switch (position)
                {
                    case ImageReader.AdjustPointPositionEnum.LeftTop:
                        leftTopAdjPoint = adjPoint;
                        break;
                    case ImageReader.AdjustPointPositionEnum.RightTop:
                        rightTopAdjPoint = adjPoint;
                        break;
                    case ImageReader.AdjustPointPositionEnum.LeftBottom:
                        leftBottomAdjPoint = adjPoint;
                        break;
                    default:
                        throw new ArgumentException();
                }
            }
            // A later point in the same quadrant replaces an earlier one, so the last point found
            // per corner is used.
            if (leftTopAdjPoint != null && rightTopAdjPoint != null && leftBottomAdjPoint != null)
            {
                targetX = System.Convert.ToDouble(rightTopAdjPoint["X"]) + (System.Convert.ToDouble(leftBottomAdjPoint["X"]) - System.Convert.ToDouble(leftTopAdjPoint["X"]));
                targetY = System.Convert.ToDouble(rightTopAdjPoint["Y"]) + (System.Convert.ToDouble(leftBottomAdjPoint["Y"]) - System.Convert.ToDouble(leftTopAdjPoint["Y"]));
            }
            else
            {
                targetX = 0;
                targetY = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits the sheet into quadrants at half width and half height. Points exactly on a
        /// dividing line go right or down. Example: on a 210 by 297 sheet, (105, 100) is RightTop.
        /// </summary>
        private static ImageReader.AdjustPointPositionEnum GetAdjustPointPosition(double x, double y, double sheetWidth, double sheetHeight)
        {
            ImageReader.AdjustPointPositionEnum ret;
            if (x < sheetWidth / 2)
            {
                if (y < sheetHeight / 2)
                {
                    ret = ImageReader.AdjustPointPositionEnum.LeftTop;
                }
                else
                {
                    ret = ImageReader.AdjustPointPositionEnum.LeftBottom;
                }
            }
            else
            {
                if (y < sheetHeight / 2)
                {
                    ret = ImageReader.AdjustPointPositionEnum.RightTop;
                }
                else
                {
                    ret = ImageReader.AdjustPointPositionEnum.RightBottom;
                }
            }
            return ret;
        }

        /// <summary>
        /// How far the adjustment point search got: a larger value means more points were found.
        /// DecideSheet maps it to the error type when no page matches.
        /// </summary>
        private enum AdjustPointReadResult
        {
            NotExist = 0,
            Exist = 1,
            Enough = 2
        }
    }
}
