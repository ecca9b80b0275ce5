/*
 * Exports digital scoring results in two ways. outputManaba checks the student numbers in the
 * displayed table and writes an .xls grade sheet plus one PDF per student into a temporary folder.
 * It then renames the PDFs to student numbers, zips them, moves the results into a timestamped
 * output folder and reports errors collected during PDF creation. The two static flags it sets are
 * read later by the PDF step, so outputManaba must run before createPDF_Manaba_一人分毎に一ファイル.
 * outputC4th asks for a folder and hands the table to OutputScoringResult_C4th.
 */
using Core;
using Core.Forms;
using Definition;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using ZipFileManager;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ScoringResultIF
{
    public class ScoringResultWindowForDigitalScoringIF
    {
        /// <summary>
        /// This is shared static state: each outputManaba call overwrites both flags, and the PDF
        /// step forwards whatever values they hold at that moment.
        /// </summary>
        private static bool isFrameLess;
        private static bool isPrideren;


        /// <summary>
        /// The steps run in a fixed order: validate, build the two-column sheet table, write the
        /// .xls and the PDFs into a temp folder, rename, zip, move, then report.
        /// outputDirectoryPath is replaced by a subfolder named with a yyyyMMddHHmmss timestamp,
        /// "_", the data unit name and the suffix "_manaba用".
        /// </summary>
        public static void outputManaba(SheetInfoEntity sheetInfoEntity, DataunitEntity dataunitEntity, string connStringScannedData,string connStringQuestionSetting, string outputDirectoryPath, long testID, string sheetType, string currentSaveDirectoryPath, DataTable outputdt, bool IsCheckedOutputCategoryScore, bool IsCheckedOutputScoringResultBinarization, bool IsCheckedOutputTotalScoringFrameOutput, bool IsCheckedOutputCategoryScoringFrameOutput, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool Attendant, Window owner,bool isframeLess,bool isprideren)
        {
            isFrameLess = isframeLess;
            isPrideren = isprideren;
            string dataunitName = dataunitEntity.GetDataunitName(testID);
            // DateTime.Parse throws if the startDate option text is not a valid date. The parsed
            // date is used only in file and folder names, formatted as yyyy年MM月dd日.
            DateTime dataunitDate = DateTime.Parse(dataunitEntity.GetOptionValue(testID, "startDate"));
            // The key type is read from the first row only. It selects the branch in
            // createExceldt, where only "1" and "5" produce rows.
            string sheetTypeString = sheetInfoEntity.GetSheettypenameAndKeyTypeDt().Rows[0][SheetInfoEntity.GetColumnName_SheetTypeAndKeyTypeDt_KeyType()].ToString();

            outputDirectoryPath = Path.Combine(outputDirectoryPath
                                                    , DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + dataunitName + "_manaba用");

            //	エクスポートボタン⇒	表示中のデータをエクセル出力する。番号欄にエラーがある場合は出力しない。
            if (checkNumberError(outputdt, Attendant))
            {
                MessageBox.Show("番号欄にエラーがあるため、出力できません。" + Environment.NewLine +
                                "データ確認・修正画面で修正を行ってください。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            DataTable exceldt = createExceldt(outputdt, sheetTypeString);

            // Everything is built here first and moved to outputDirectoryPath only after the zip
            // step. The finally block removes this folder whether or not the export succeeds.
            string tempDirectoryPath = Path.Combine(Path.GetTempPath(), DateTime.Now.ToString("yyyyMMddHHmmss") + "_manaba");
            try
            {
                Directory.CreateDirectory(tempDirectoryPath);
                createExcel_Manaba(Path.Combine(tempDirectoryPath, $"{dataunitDate.ToString("yyyy年MM月dd日")}_{dataunitName}_採点結果(manaba用).xls")
                      , exceldt);

                string temppdfpath_folder = Path.Combine(tempDirectoryPath, $"{dataunitDate.ToString("yyyy年MM月dd日")}_{dataunitName}_採点結果");
                Directory.CreateDirectory(temppdfpath_folder);
                createPDF_Manaba_一人分毎に一ファイル(sheetInfoEntity, connStringScannedData,connStringQuestionSetting, testID, sheetType, currentSaveDirectoryPath, outputdt, temppdfpath_folder, IsCheckedOutputCategoryScore, IsCheckedOutputScoringResultBinarization, IsCheckedOutputTotalScoringFrameOutput, IsCheckedOutputCategoryScoringFrameOutput, downloadDataEntity_GGLCLSRM, owner);

                // The i-th file returned by Directory.GetFiles is paired with the i-th row of
                // exceldt sorted by 番号. That requires the PDF step to have written one file per
                // row, in the same order as the sorted numbers. With sheet type "5" every number
                // has the same zero-padded width, so the string sort matches the numeric order.
                string[] _filelist = Directory.GetFiles(temppdfpath_folder);
                DataView dv = new DataView(exceldt);
                dv.Sort = "番号";
                for (int i = 0; i < _filelist.Length; i++)
                {
                    File.Move(_filelist[i], temppdfpath_folder + "/" + dv[i]["番号"]?.ToString() + ".pdf");
                }

                string zippath = Path.Combine(tempDirectoryPath, $"{dataunitDate.ToString("yyyy年MM月dd日")}_{dataunitName}_採点結果.zip");
                // The zip is built from the renamed PDF folder using LZMA, Ultra level and Zip
                // format. Deleting the folder afterwards leaves only the .xls and the .zip in the
                // temp folder.
                ZipFileManagerSeven.SaveZip_Folder(temppdfpath_folder, zippath, "", ZipFileManagerSeven.MethodType.LZMA, ZipFileManagerSeven.LevelType.Ultra, ZipFileManagerSeven.ArchiveFormat.Zip);

                Directory.Delete(temppdfpath_folder, true);

                if (!Directory.Exists(outputDirectoryPath))
                {
                    Directory.CreateDirectory(outputDirectoryPath);
                }
                // Every file left in the temp folder, that is the .xls and the .zip, is moved into
                // the output folder created just above.
                FileControler fileControler = new FileControler();
                string[] tempfiles = Directory.GetFiles(tempDirectoryPath);
                foreach (var _file in tempfiles)
                {
                    string path = Path.Combine(outputDirectoryPath, Path.GetFileName(_file));
                    fileControler.MoveFile(_file, outputDirectoryPath, true);
                }

                //一部点数・コメントの書き込みに失敗したものがあった場合、ユーザーに対する通知

                var exceptionList = DigitalScoring.ScoringResultPdfCreatorIF.GetNonstopExceptionList();

                // These exceptions were gathered during the PDF step without stopping it, so the
                // export finished even when the list is non-empty.
                if (exceptionList != null && exceptionList.Count > 0)
                {
                    List<DigiRakuCore.StampLoadException> imageCorruptionExList = new List<DigiRakuCore.StampLoadException>();
                    // As an example, [A aggregate, B, C aggregate] goes as follows: A is removed
                    // at i=0, B is kept and i becomes 1, then C is removed at i=1, leaving [B].
                    for (int i = 0; i < exceptionList.Count;) //foreach中のリストで削除が出来ないのでfor以下を使用。
                    {
                        if (exceptionList[i] is DigiRakuCore.AggregateStampLoadException)
                        {
                            imageCorruptionExList.AddRange(((DigiRakuCore.AggregateStampLoadException)exceptionList[i]).ErrorStampDataList);
                            exceptionList.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }

                    if (imageCorruptionExList.Count > 0)
                    {
                        // Stamp load errors from all aggregates are merged into one exception, so
                        // the user sees a single window for them.
                        DigiRakuCore.AggregateStampLoadException ex = new DigiRakuCore.AggregateStampLoadException(imageCorruptionExList);

                        ErrorMessageWindow.Show(owner, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "出力は完了しましたが、一部コメントの読み込みに失敗したまま出力されております。", ex.ToString());
                    }

                    if (exceptionList.Count > 0)
                    {
                        var sb = new System.Text.StringBuilder();
                        foreach (var item in exceptionList)
                        {
                            sb.AppendLine(item.ToString());
                            sb.AppendLine();
                        }
                        // Each remaining exception's text is joined with blank lines into one
                        // exception. That exception is both written to the log and shown to the
                        // user.
                        var ex = new Exception(sb.ToString());

                        // The log goes under the configured RootSaveDirectoryPath, or under the
                        // desktop when that setting is null or the folder does not exist, always
                        // in a "Log" subfolder.
                        var outputDirectoryPath_error = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                        if (outputDirectoryPath_error == null || !Directory.Exists(outputDirectoryPath_error))
                        {
                            outputDirectoryPath_error = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        }
                        outputDirectoryPath_error = Path.Combine(outputDirectoryPath_error, "Log");

                        OutputException.OutputExceptionFile(ex, outputDirectoryPath_error, true);

                        ErrorMessageWindow.Show(owner, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "出力は完了しましたが、一部答案用紙の二値化に失敗しカラー画像のまま出力されております。", ex.ToString());
                    }

                    // The error windows already state that output finished, so this prompt only
                    // asks whether to open the folder. The return skips the normal completion
                    // prompt.
                    OutputCompleteForm.Show("出力先のフォルダを開きますか。", owner.Title, outputDirectoryPath, owner);
                    return;
                }

                OutputCompleteForm.Show("出力が完了しました。" + Environment.NewLine + "出力先のフォルダを開きますか。", owner.Title, outputDirectoryPath, owner);

            }
            finally
            {
                // Cleanup is best effort. A failure deleting the temp folder is swallowed, so it
                // cannot replace an exception thrown from the try block.
                if (Directory.Exists(tempDirectoryPath))
                {
                    try
                    {
                        Directory.Delete(tempDirectoryPath, true);
                    }
                    catch
                    {
                    }
                }
            }
        }


        /// <summary>
        /// Returns true when the student numbers in the table are unusable for export. The first
        /// two rows of outputdt are not data rows and are skipped, so outputdt must have at least
        /// two rows or RemoveAt throws.
        /// </summary>
        private static bool checkNumberError(DataTable outputdt, bool Attendant)
        {
            // The rows are removed from a copy, so the caller's table keeps its first two rows.
            DataTable targetTable = outputdt.Copy();
            targetTable.Rows.RemoveAt(0);
            targetTable.Rows.RemoveAt(0);
            // In attendant mode only sheetOrderNumber is checked: any data row whose value is null
            // counts as an error.
            if (Attendant)
            {
                if (targetTable.AsEnumerable().Where(row => !(row.Field<int?>("sheetOrderNumber").HasValue)).ToArray().Length != 0)
                {
                    return true;
                }
                return false;
            }
            // The inner Where runs over every row for every row, so this check is quadratic in the
            // row count. A NAMELISTID that is non-zero and appears in two or more rows counts as
            // an error. Because null != 0 is true for lifted comparisons, two rows with null
            // NAMELISTID also count as duplicates.
            if (targetTable.AsEnumerable().Where(row =>
                                            targetTable.AsEnumerable().Where(_row => row.Field<long?>("NAMELISTID") == _row.Field<long?>("NAMELISTID") && row.Field<long?>("NAMELISTID") != 0).Select(_row => row["NAMELISTID"]).Count() > 1).ToArray().Length != 0)
            {
                return true;
            }

            // A NAMELISTID of 0 is an error on its own, even in a single row.
            if (targetTable.AsEnumerable().Where(row => row.Field<long?>("NAMELISTID") == 0).ToArray().Length != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts the display table into two string-style columns, 番号 and 得点, for the grade
        /// sheet. Any sheetNumberType other than "1" or "5" returns those two columns with no rows.
        /// </summary>
        private static DataTable createExceldt(DataTable outputdt, string sheetNumberType)
        {
            DataTable tempdt = outputdt.Copy();
            tempdt.Rows.RemoveAt(0);
            tempdt.Rows.RemoveAt(0);

            DataTable returndt = new DataTable();
            returndt.Columns.Add("番号");
            returndt.Columns.Add("得点");

            switch (sheetNumberType)
            {
                case "1"://通常
                    DataView dataView = new DataView(tempdt);
                    // ToTable replaces returndt with a projection of the existing 番号 and 得点
                    // columns, keeping their source types. The two header rows are already
                    // dropped, so every row is a student.
                    returndt = dataView.ToTable(false, "番号", "得点");
                    break;

                case "5"://年・クラス・出席番号
                    // Missing 年, クラス or 番号 columns are added empty at fixed positions. This way
                    // the padding below turns them into zeros instead of failing.
                    if(!tempdt.Columns.Contains("年"))
                         tempdt.Columns.Add("年", typeof(String)).SetOrdinal(1);
                    if (!tempdt.Columns.Contains("クラス"))
                         tempdt.Columns.Add("クラス", typeof(String)).SetOrdinal(2);
                    if (!tempdt.Columns.Contains("番号"))
                         tempdt.Columns.Add("番号", typeof(String)).SetOrdinal(3);
                    for (int i = 0; i < tempdt.Rows.Count; i++)
                    {
                        DataRow newrow = returndt.NewRow();
                        // The values are left-padded with zeros to widths 1, 2 and 3. For example,
                        // 年 "2", クラス "3" and 番号 "7" become "2" + "03" + "007" = "203007". A value
                        // already at or over its width is left unchanged, so an empty 年 becomes
                        // "0".
                        while (tempdt.Rows[i]["年"].ToString().Length < 1)
                        {
                            tempdt.Rows[i]["年"] = "0" + tempdt.Rows[i]["年"].ToString();
                        }
                        while (tempdt.Rows[i]["クラス"].ToString().Length < 2)
                        {
                            tempdt.Rows[i]["クラス"] = "0" + tempdt.Rows[i]["クラス"].ToString();
                        }
                        while (tempdt.Rows[i]["番号"].ToString().Length < 3)
                        {
                            tempdt.Rows[i]["番号"] = "0" + tempdt.Rows[i]["番号"].ToString();
                        }

                        string temp年 = tempdt.Rows[i]["年"].ToString() + tempdt.Rows[i]["クラス"].ToString() + tempdt.Rows[i]["番号"].ToString();
                        string temp得点 = tempdt.Rows[i]["得点"].ToString();

                        newrow["番号"] = temp年;
                        newrow["得点"] = temp得点;
                        returndt.Rows.Add(newrow);
                    }
                    break;
            }
            return returndt;
        }

        /// <summary>
        /// Writes the grade sheet inside the FormLoadingRing delegate while its dialog is shown.
        /// Only an .xls path produces a workbook; any other extension runs the checks and writes
        /// nothing. templateFilePath and outputDataColumnNameAsFirstRowValue are not read in this
        /// body.
        /// </summary>
        public static void createExcel_Manaba(string outputFilePath,
          DataTable dTable, string templateFilePath = null, bool outputDataColumnNameAsFirstRowValue = true)
        {
            using (var fl = new FormLoadingRing((sender2, e2) =>
            {
                try
                {
                    // Opening and immediately closing a write stream checks that the path can be
                    // written before Excel is started. File.OpenWrite creates the file when it is
                    // absent.
                    using (var stream = File.OpenWrite(outputFilePath))
                    {

                    }
                }
                catch (Exception ex)
                {
                    throw new FileOverwriteException(ex);
                }
                // Brackets in the path are rejected with FilePathContainsBlanketException after
                // the write test has run.
                if (outputFilePath.Contains("[") || outputFilePath.Contains("]"))
                {
                    throw new FilePathContainsBlanketException();
                }
                // Rows in Deleted state are skipped. Their values can no longer be read through
                // the row indexer, so they are excluded from both the count and the output.
                IEnumerable<DataRow> enumerable = from r in dTable.AsEnumerable()
                                                  where r.RowState != DataRowState.Deleted
                                                  select r;
                if (Path.GetExtension(outputFilePath) == ".xls")
                {
                    // The array holds three header rows, one row per data row and a closing "#end"
                    // row, seven columns wide. For example, 2 data rows give a 6×7 array with data
                    // in rows 3 and 4 and "#end" in row 5.
                    object[,] array = new object[4 + enumerable.Count<DataRow>(), 7];
                    array[0, 0] = "#name";
                    array[0, 1] = "grade";
                    array[1, 0] = "#title courseoid";
                    array[1, 1] = "userid";
                    array[1, 2] = "numid";
                    array[1, 3] = "name";
                    array[1, 4] = "grade";
                    array[1, 5] = "symgrade";
                    array[1, 6] = "comment";
                    array[2, 0] = "#";
                    array[2, 1] = "# ユーザID";
                    array[2, 2] = "# 学籍番号";
                    array[2, 3] = "# 氏名";
                    array[2, 4] = "# 合計点";
                    array[2, 5] = "# 評価";
                    array[2, 6] = "# 講評";
                    array[3 + enumerable.Count<DataRow>(), 0] = "#end";

                    // Data starts at row 3, right after the three header rows.
                    int num = 3;
                    foreach (var row in enumerable)
                    {
                        // Only column 2 (numid) gets row[0], the 番号 value, and column 4 (grade)
                        // gets row[1], the 得点 value. The other columns stay empty.
                        for (int j = 0; j <= 6; j++)
                        {
                            if (j == 2)
                            {
                                array[num, j] = row[0].ToString();
                            }
                            else if (j == 4)
                            {
                                array[num, j] = row[1].ToString();
                            }
                        }
                        num++;
                    }

                    using (ExcelDealer excelDealer = new ExcelDealer())
                    {
                        int length = array.GetLength(0);
                        int length2 = array.GetLength(1);
                        excelDealer.StartupExcelProcess(false, false);
                        excelDealer.AddNewBook();
                        // The text format "@" is applied before the values are written, so
                        // zero-padded numbers such as "203007" keep their leading zeros. The count
                        // argument length - 4 equals the number of data rows.
                        excelDealer.SetNumberFormatOfExcelRange("Sheet1", "@", 4, 3, length - 4, 1);
                        excelDealer.SetValueToExcelRange(array, "");
                        for (int k = 1; k <= 4; k++)
                        {
                            excelDealer.changeColwidth(k, 12, "Sheet1");
                        }
                        excelDealer.wrapText("sheet1", 2, 1);
                        excelDealer.AddColorInteriorCell(16764057, 2, 1, 2, length2, "Sheet1");
                        excelDealer.AddColorInteriorCell(13434828, 4, 4, length - 4, 4, "Sheet1");
                        double font = -39373.0;
                        excelDealer.setFontColor(font, 3, 1, 1, length2, "");
                        ExcelDealer.xlBordersInfo bordersInfo = default(ExcelDealer.xlBordersInfo);
                        bordersInfo.edgeBottom = true;
                        bordersInfo.edgeTop = true;
                        bordersInfo.edgeRight = true;
                        bordersInfo.edgeLeft = true;
                        bordersInfo.insideHorizontal = true;
                        bordersInfo.insideVertical = true;
                        bordersInfo.boderLineStyle = ExcelDealer.NsExBoderLineStyle.lsDot;
                        bordersInfo.boderWeight = ExcelDealer.NsExBoderWeight.bwThin;
                        excelDealer.DrawBordersOfExcelRange(bordersInfo, "Sheet1", 1, 1, 2, length2);
                        ExcelDealer.xlBordersInfo bordersInfo2 = default(ExcelDealer.xlBordersInfo);
                        bordersInfo2.edgeLeft = true;
                        bordersInfo2.edgeRight = true;
                        bordersInfo2.insideVertical = true;
                        bordersInfo2.boderLineStyle = ExcelDealer.NsExBoderLineStyle.lsDot;
                        bordersInfo2.boderWeight = ExcelDealer.NsExBoderWeight.bwThin;
                        excelDealer.DrawBordersOfExcelRange(bordersInfo2, "Sheet1", 1, 1, length, length2);
                        ExcelDealer.xlBordersInfo bordersInfo3 = default(ExcelDealer.xlBordersInfo);
                        bordersInfo3.edgeBottom = true;
                        bordersInfo3.insideHorizontal = true;
                        bordersInfo3.boderLineStyle = ExcelDealer.NsExBoderLineStyle.lsContinuous;
                        bordersInfo3.boderWeight = ExcelDealer.NsExBoderWeight.bwThin;
                        excelDealer.DrawBordersOfExcelRange(bordersInfo3, "Sheet1", 3, 1, 1, length2);
                        excelDealer.DrawBordersOfExcelRange(bordersInfo3, "Sheet1", length - 1, 1, 1, length2);
                        ExcelDealer.xlBordersInfo bordersInfo4 = default(ExcelDealer.xlBordersInfo);
                        bordersInfo4.edgeBottom = true;
                        bordersInfo4.insideHorizontal = true;
                        bordersInfo4.boderLineStyle = ExcelDealer.NsExBoderLineStyle.lsDot;
                        bordersInfo4.boderWeight = ExcelDealer.NsExBoderWeight.bwThin;
                        excelDealer.DrawBordersOfExcelRange(bordersInfo4, "Sheet1", length, 1, 1, length2);
                        // The workbook is saved, closed and Excel is quit inside the using block,
                        // before ExcelDealer is disposed.
                        excelDealer.PreserveBook(outputFilePath, null);
                        excelDealer.CloseExcelBook();
                        excelDealer.QuitExcelApplication();
                    }
                }
            }))
            {
                fl.ShowDialog();
            }
        }

        /// <summary>
        /// PDFファイルをそれぞれ別々のもので作成
        /// </summary>
        private static void createPDF_Manaba_一人分毎に一ファイル(SheetInfoEntity sheetInfoEntity, string connStringScannedData, string connStringQuestionSetting, long testID, string sheetType, string currentSaveDirectoryPath, DataTable displayDT, string outPutDirectoryPath, bool isCheckedOutputCategoryScore, bool isCheckedOutputScoringResultBinarization, bool isCheckedOutputTotalScoringFrameOutput, bool isCheckedOutputCategoryScoringFrameOutput, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, Window owner)
        {
            // Forwards the static isFrameLess and isPrideren values set by outputManaba. The PDFs
            // are written into outPutDirectoryPath, and nonstop errors are collected by
            // ScoringResultPdfCreatorIF for later retrieval.
            DigitalScoring.ScoringResultPdfCreatorIF.OutputScoringResultPDF(sheetInfoEntity, connStringScannedData, connStringQuestionSetting, testID, sheetType, currentSaveDirectoryPath, displayDT, outPutDirectoryPath, isCheckedOutputCategoryScore, isCheckedOutputScoringResultBinarization, isCheckedOutputTotalScoringFrameOutput, isCheckedOutputCategoryScoringFrameOutput,owner,downloadDataEntity_GGLCLSRM,isFrameLess,isPrideren);
        }

        /// <summary>
        /// Asks for an output folder and writes an .xlsx named with a timestamp, the test name and
        /// the suffix "_C4th連携用". Cancelling the dialog returns without writing anything.
        /// </summary>
        public static void outputC4th(DataTable dt, string firstCategory, List<string> categoryLsit, List<string> c4thCategoryList, bool ischecked, string inputYear, string inputSemester,string testName, string examName, Window owner)
        {
            string outputDirectoryPath = ConfigControler.GetUserConfigValue("OutputDirectoryPath", "");
            // Falls back to the desktop when the saved folder is empty or no longer exists, so the
            // dialog always opens on an existing path.
            if (!Directory.Exists(outputDirectoryPath))
            {
                outputDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            FolderBrowserDialog fbDialog = new FolderBrowserDialog();
            fbDialog.Description = "出力先を選択してください。";
            fbDialog.ShowNewFolderButton = true;
            fbDialog.SelectedPath = outputDirectoryPath;
            if (fbDialog.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            outputDirectoryPath = fbDialog.SelectedPath;
            // The chosen folder is saved before the export runs, so the next dialog starts there
            // even if the export fails.
            ConfigControler.SetUserConfigValue("OutputDirectoryPath", outputDirectoryPath);

            using (var fl = new FormLoadingRing((sender2, e2) =>
            {
                // The lambda overwrites outputDirectoryPath with the full file path. That is why
                // the completion prompt below uses Directory.GetParent to get the folder back.
                outputDirectoryPath = Path.Combine(outputDirectoryPath, DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + testName + "_C4th連携用.xlsx");
                
                ScoringResultBL.OutputScoringResult_C4th exceloutput = new ScoringResultBL.OutputScoringResult_C4th();

                exceloutput.outputScoringResult(dt, testName, examName, c4thCategoryList, ischecked, inputYear, inputSemester, categoryLsit, firstCategory, outputDirectoryPath);
            }))
            {
                fl.ShowDialog();
            }
            //通知
            OutputCompleteForm.Show("出力が完了しました。" + Environment.NewLine + "出力先のフォルダを開きますか。", owner.Title, Directory.GetParent(outputDirectoryPath).ToString(), owner);
        }


        /// <summary>
        /// Thrown by createExcel_Manaba when the output path contains "[" or "]".
        /// </summary>
        public class FilePathContainsBlanketException : Exception
        {
            public FilePathContainsBlanketException()
                : base("ファイルパス内に \"[\" , \"]\" 大カッコが含まれています。" + Environment.NewLine +
                                    "ファイル保存できません。")
            {
            }
        }

        /// <summary>
        /// Thrown by createExcel_Manaba when the write test on the output path fails. The message
        /// appends the inner exception's message, which is kept as InnerException.
        /// </summary>
        public class FileOverwriteException : Exception
        {
            public FileOverwriteException()
                : base("ファイルの上書きを行えません。")
            {
            }

            public FileOverwriteException(Exception ex)
                : base("ファイルの上書きを行えません。" + Environment.NewLine + ex.Message, ex)
            {
            }
        }
    }
}
