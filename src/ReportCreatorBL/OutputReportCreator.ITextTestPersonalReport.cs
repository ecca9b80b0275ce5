/*
 * Builds one score-report PDF per selected examinee with iText through a single reused PdfCreator.
 * The files then either stay as separate files in a report folder or, when printing is chosen or
 * an upload target is set, are merged into one PDF and copied into upload folders for Google
 * Classroom or Microsoft Teams. Cell lists that are the same for every examinee are built once
 * before the loop and passed to setPdfValue_Test with each examinee's ID: the breakdown, selection
 * rows, category analysis, school and date, errata table, notes and attribute names. A progress
 * window tracks the loop. Any exception is logged to a Log folder, and success is reported only
 * when the end is reached. The chart image folder is removed in every case.
 */
using GoogleApiCore;
using OfficeOpenXml;
using PdfDealer;
using QuestionSettingBL;
using iTextSharp.text;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;

namespace ReportCreatorBL
{
    /// <summary>
    /// 配布くんでの出力レポート作成を行うベースクラスです
    /// 基本設計として当クラスもしくは派生クラスで作成処理やデータ整形を行い、
    /// それ以降の処理は様々なバックグラウンドからの呼出で汎用できるようにする
    /// </summary>
    public partial class OutputReportCreator : IDisposable
    {
        #region サブ画面共通
        #region 成績健診用

        /// <summary>
        /// iTextを使用して個々人成績表PDFを作成
        /// </summary>
        /// <exception cref="Core.Exceptions.TempFileDeleteException"></exception>
        private bool createPersonalReport_Test_iText(string outputFileDir, string templateFileDir, string xmlfilepath, System.Drawing.Point loadingRingLocation)
        {
            // Result flag. It becomes true only after every step has run, so an early return or a
            // caught exception leaves it false.
            bool once_iText = false;
            // Sheet number of the current data unit, read once and handed both to the errata table
            // builder and to setPdfValue_Test.
            string sheetNum = dataUnitEntity.getSheetNum(DataUnitId);
            // Temporary folder for chart images. The finally block deletes it whenever it exists,
            // whether or not images were made this time.
            string chartImageDir = Path.Combine(outputFileDir, "graph");
            // Holds the most recent per-course or merged upload folder; it is reassigned before
            // every copy, so only its last value survives.
            string outputFileDir_Upload = "";

            // Declared before the try so the finally block can close the progress window and
            // dispose the PDF creator even after an early return or an exception.
            PdfCreator pdfCreator_pdf = null;
            Core.ProgressWindow pw = null;

            bool isOutputChartImage;
            try
            {

                //チャート画像作成指定有無
                isOutputChartImage = reportItemCreator.getIsOutputChartImage();

                // 名前の中にバックスラッシュがある場合、ファイル名にバックスラッシュが使用されないように置換処理をしておく。
                string testName = Core.Normalization.ToSafetyNameWithoutBackQuart(reportItemCreator.GetTestName(DataUnitId));

                //今回の出力設定で取得した対象の出力IDリストを取得
                List<long> ExamineeIdList = reportItemCreator.GetExamineeIdList_Attending();

                //人数分のループ
                List<long> namelistIdList = (from r in ExamineeDt.AsEnumerable()
                                             where r["checkCol"].ToString() == "True" && ExamineeIdList.Contains(r.Field<long>("NAMELISTID"))
                                             select r.Field<long>("NAMELISTID")).ToList();

                // namelistIdList keeps only ExamineeDt rows whose checkCol reads "True" and whose
                // NAMELISTID is in the attending list, in ExamineeDt order. With none left, false
                // is returned before any window or folder exists.
                if (namelistIdList.Count == 0)
                {
                    return once_iText;
                }

                // The using assigns the outer pw, so the finally block still sees the window;
                // returns inside this block also pass through finally.
                using (pw = new Core.ProgressWindow())
                {

                    // With an upload target, the list is narrowed to examinees whose AssociateDt
                    // row has a non-empty メールアドレス_g. The order then follows the AssociateDt rows.
                    if (upTypeEnum != Definition.ReportUploadDefs.uploadTypeEnum.none)
                    {
                        namelistIdList = UploaderEntity.AssociateDt.AsEnumerable().Where
                            (associate => namelistIdList.Contains(associate.Field<long>("NAMELISTID")) && associate.Field<string>("メールアドレス_g").Length > 0)
                            .Select(associate => associate.Field<long>("NAMELISTID")).ToList();

                        //'アップロードする人がいない場合終了
                        if (namelistIdList.Count == 0)
                        {
                            // No examinee has an upload address, so nothing is written and the
                            // method returns false.
                            return once_iText;
                        }
                    }

                    // Centers the window horizontally on the loading ring and places its top half
                    // its height below the ring: with X 400 and Width 200, Left is 300.
                    pw.Left = loadingRingLocation.X - pw.Width * .5; ;
                    pw.Top = loadingRingLocation.Y + pw.Height * .5;
                    pw.Title = "個人成績表出力";
                    // Progress runs from 0 to the examinee count, one step per finished PDF.
                    pw.Maximum = namelistIdList.Count;
                    pw.Value = 0;
                    pw.Show();
                    // DoEvents lets the window paint before the long synchronous loop starts.
                    DoEvents();

                    DataSet dsSetting = new DataSet();
                    // Output settings XML. Its tables choiceReportSimpleOutput and
                    // choicePrintOutput steer the page layout and the output branch below.
                    dsSetting.ReadXml(xmlfilepath);
                    bool isSeparatePage;    //別紙の問題も出力するかどうか
                    bool isSplitPage = true;    //複数ページに分けて出力するかどうか
                    // No choiceReportSimpleOutput table, or no rows in it, gives isSeparatePage
                    // true and isSplitPage true. checkCol equal to STATE_SEPARATE_PAGES gives both
                    // false. Otherwise checkCol must parse as a bool: "True" gives isSeparatePage
                    // true, "False" gives false, and isSplitPage stays true. Any other text makes
                    // bool.Parse throw into the catch block.
                    if (dsSetting.Tables.Contains("choiceReportSimpleOutput") == true)
                    {
                        if (dsSetting.Tables["choiceReportSimpleOutput"].Rows.Count > 0)
                        {
                            if (dsSetting.Tables["choiceReportSimpleOutput"].Rows[0]["checkCol"].ToString() == STATE_SEPARATE_PAGES)
                            {
                                // 別紙の問題は出力しないモードで、1ページのみの出力モードになる。
                                isSeparatePage = false;
                                isSplitPage = false;
                            }
                            else
                            {
                                if (bool.Parse(dsSetting.Tables["choiceReportSimpleOutput"].Rows[0]["checkCol"].ToString()) == true) //呼出し元判定 true　個別フォーム
                                {
                                    isSeparatePage = true;

                                }
                                else
                                {
                                    isSeparatePage = false;
                                }
                            }
                        }
                        else
                        {
                            isSeparatePage = true;
                        }
                    }
                    else
                    {
                        isSeparatePage = true;
                    }

                    // One PdfCreator serves first to measure fonts and build cells, then to write
                    // every examinee's file in turn.
                    pdfCreator_pdf = new PdfCreator();

                    //個人のデータ取得
                    DataTable dt_studentData = new DataTable();
                    // One-row parameter table of fixed keys that the reportItemCreator lookups
                    // read. Examinee-specific work copies it and overwrites ExamineeId instead of
                    // changing this template.
                    dt_studentData.Columns.Add("テスト");
                    dt_studentData.Columns.Add("テスト属性名称");
                    dt_studentData.Columns.Add("ExamineePropertyName");
                    dt_studentData.Columns.Add("categoryName");
                    dt_studentData.Columns.Add("categoryItemName");
                    dt_studentData.Columns.Add("ExamineeId");
                    dt_studentData.Columns.Add("ChoiceOutPut");
                    dt_studentData.Columns.Add("examTypeName");
                    dt_studentData.Columns.Add("OldExamNum");
                    dt_studentData.Columns.Add("max");
                    dt_studentData.Columns.Add("maxSign");
                    dt_studentData.Columns.Add("min");
                    dt_studentData.Columns.Add("minSign");
                    dt_studentData.Columns.Add("QuestionNumber");


                    DataRow dr = dt_studentData.NewRow();
                    dr["テスト"] = "テスト1";
                    dr["テスト属性名称"] = "startDate";
                    dr["ExamineePropertyName"] = "属性1";
                    dr["categoryName"] = "分類1";
                    dr["categoryItemName"] = "categoryItem1";
                    dr["ExamineeId"] = "GetExamineeId";
                    dr["ChoiceOutPut"] = "0";
                    dr["examTypeName"] = "受験型1";
                    dr["OldExamNum"] = "1";
                    dr["max"] = "10";
                    dr["maxSign"] = "<=";
                    dr["min"] = "0";
                    dr["minSign"] = ">";
                    dr["QuestionNumber"] = "questionNumberItem2";
                    dt_studentData.Rows.Add(dr);

                    // Separate copy whose ExamineePropertyName is rewritten below, so the template
                    // row keeps "属性1".
                    DataTable dt_studentData2 = dt_studentData.Copy();


                    //ITextCellListの作成データ１　教科、科目、満点、得点
                    List<ItextCell> ItextCellList_BreakDown = createITextCellList_BreakDown(pdfCreator_pdf, dt_studentData, testName);

                    //選択欄一覧の生成
                    List<string> choiceOutputRowCorrection = reportItemCreator.getChoiceOutputRowCorrection_isTrue();
                    // Selection rows are built only for the names returned as enabled. The same
                    // name list later picks the statistic columns of printDataStudent and is
                    // passed to setPdfValue_Test.
                    List<ItextCell> ChoiceOutputRowCorrectionCellList = createITextCellList_Selection(pdfCreator_pdf, dt_studentData, choiceOutputRowCorrection);

                    //分類分析の生成
                    List<decimal> maxList;
                    // maxList comes back with the category cells. It decides the chart bar
                    // direction and is also handed to setPdfValue_Test.
                    List<ItextCell> categoryCellList = createITextCellList_Category(pdfCreator_pdf, dt_studentData, out maxList);

                    //学校、日付セルの生成
                    List<ItextCell> ItextCellList_SchoolNameAndTime = new List<ItextCell>();
                    string schoolName = reportItemCreator.GetSchoolName(dt_studentData);

                    //長ければ小さくする
                    float schoolNameSize = pdfCreator_pdf.getAdjustmentFontSize(schoolName, 64, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0");
                    // The school name gets a font size computed by getAdjustmentFontSize from its
                    // own text, so long names shrink; the date cell below keeps a fixed size of 8.
                    pdfCreator_pdf.addItextCellList(ref ItextCellList_SchoolNameAndTime, schoolName, 3.5f, 2, 6, schoolNameSize, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white, 0, 1, 1);
                    // The test's startDate property is parsed with DateTime.Parse and printed in
                    // year-month-day form with 年月日. A value that does not parse throws into the
                    // catch block.
                    pdfCreator_pdf.addItextCellList(ref ItextCellList_SchoolNameAndTime, DateTime.Parse(reportItemCreator.GetTestPropertyValue(DataUnitId, "startDate")).ToString("yyyy年M月d日"), 3.5f, 2, 6, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white, 0, 1, 1);

                    //正誤表
                    List<List<ItextCell>> errataTable = createITextCellList_Errata(pdfCreator_pdf, dt_studentData, sheetNum, isSeparatePage, isSplitPage);

                    //注釈
                    List<ItextCell> Annotation = new List<ItextCell>();
                    // Legend rows for the marks used in the answer, score and rate columns. Every
                    // examinee gets the same four rows in this order.
                    pdfCreator_pdf.addItextCellList(ref Annotation, "正解…\u3000＊：解答者全員正解\u3000\u3000＃：全員正解\u3000\u3000Ｎ：空欄正解\u3000\u3000‐:記述欄", 3, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white, 0, 1, 1);
                    pdfCreator_pdf.addItextCellList(ref Annotation, "配点…\u3000（\u3000）：順不同全一致\u3000\u3000｛\u3000｝：部分一致\u3000\u3000〈\u3000〉：連続一致\u3000\u3000[\u3000]：連続一致OR", 3, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white, 0, 1, 1);
                    pdfCreator_pdf.addItextCellList(ref Annotation, "解答…\u3000Ｍ：複数マーク\u3000\u3000Ｎ：ノーマーク  ‐：大問未選択\u3000\u3000\u3000\u3000○：正解\u3000\u3000×：不正解\u3000\u3000△：部分正解\u3000\u3000\u3000\u3000誤答は色が付きます。", 3, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white, 0, 1, 1);
                    pdfCreator_pdf.addItextCellList(ref Annotation, "正答率… 誤答でかつ正答率が50.0%以上の場合、色が付きます。", 3, 0, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white, 0, 1, 1);

                    //個人の属性を5個取得する。
                    List<string> namelistPropertyNameList = new List<string>();
                    // Collects the five attribute display names in order by writing "属性1" through
                    // "属性5" into the copy's row and calling GetNamelistPropertyName each time.
                    // Index 0 of the list belongs to 属性1 and index 4 to 属性5.
                    for (int attributeNum = 1; attributeNum <= 5; attributeNum++)
                    {
                        dt_studentData2.Rows[0]["ExamineePropertyName"] = "属性" + attributeNum;
                        namelistPropertyNameList.Add(reportItemCreator.GetNamelistPropertyName(dt_studentData2));
                    }

                    //画像作成
                    if (isOutputChartImage)
                    {
                        //印刷用に行数を戻す
                        dt_studentData2 = dt_studentData.Copy();

                        //チャート画像出力用フォルダ存在チェック
                        if (!Directory.Exists(chartImageDir))
                        {
                            // The folder is created only when chart images are wanted, and the
                            // finally block removes it again.
                            Directory.CreateDirectory(chartImageDir);
                        }

                        //横棒グラフを作るかどうかの判定
                        bool isHorizonalBarGraph = false;

                        // Horizontal bars are chosen as soon as the category analysis returned at
                        // least one max value; an empty maxList keeps vertical bars.
                        if (maxList.Any())
                        {
                            isHorizonalBarGraph = true;
                        }

                        //画像作成
                        createExcelChartImage_Test(chartImageDir, namelistIdList, dt_studentData, isHorizonalBarGraph);
                    }

                    //出力対象の情報を取得
                    DataTable printDataStudent = new DataTable();
                    // Per-report statistics table: DataunitID as Int64 and 満点 as text, then one
                    // text column for each of the five listed statistics whose name appears in
                    // choiceOutputRowCorrection. Other names are ignored, and a name listed twice
                    // would make Columns.Add throw.
                    printDataStudent.Columns.Add("DataunitID", Type.GetType("System.Int64"));
                    printDataStudent.Columns.Add("満点", Type.GetType("System.String"));
                    foreach (string column in choiceOutputRowCorrection)
                    {
                        switch (column)
                        {
                            case "平均点":
                            case "得点率全体平均":
                            case "受験者数":
                            case "最高点":
                            case "最低点":
                                printDataStudent.Columns.Add(column, Type.GetType("System.String"));
                                break;
                        }
                    }


                    // Printing selected, or any upload target set, takes the merge path; otherwise
                    // the else branch keeps separate files. Reading choicePrintOutput needs that
                    // table to exist with at least one row, or the exception ends in the catch
                    // block.
                    if (dsSetting.Tables["choicePrintOutput"].Rows[0]["checkCol"].ToString() == "True" || upTypeEnum != Definition.ReportUploadDefs.uploadTypeEnum.none)
                    {
                        //２．個々人のPDFを作っていく。

                        string outputPdfDir = Path.Combine(outputFileDir, "個人成績表");

                        if (!Directory.Exists(outputPdfDir))
                        {
                            Directory.CreateDirectory(outputPdfDir);
                        }

                        // Individual PDFs go into 個人成績表\merge so Merge_Report_oneSides can take
                        // the whole folder. The parent folder is deleted after the merge.
                        string outputMergeDir = Path.Combine(outputPdfDir, "merge");

                        if (!Directory.Exists(outputMergeDir))
                        {
                            Directory.CreateDirectory(outputMergeDir);
                        }

                        foreach (long _namelistId in namelistIdList)
                        {
                            // The long ID is narrowed to int for the lookups and calls below.
                            int namelistId = (int)_namelistId;

                            // Working copy used only to look up the key value and name for the
                            // file name. setPdfValue_Test still gets the template table plus
                            // namelistId.
                            DataTable dt_studentData3 = dt_studentData.Copy();
                            dt_studentData3.Rows[0]["ExamineeId"] = namelistId;

                            string FilePath_ExamineeKeyValueString = "";
                            // When the names came from a Google Classroom name list, the key value
                            // prefix is left off and the file name holds only the examinee name.
                            if (reportItemCreator.downloadDataEntity_GGLCLSRM != null && reportItemCreator.downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom == true)
                            { }
                            else
                            {
                                FilePath_ExamineeKeyValueString = reportItemCreator.GetExamineeKeyValueString(dt_studentData3) + "_";
                            }

                            //生徒氏名（縦長セルと横長セルと空白セルが来る）
                            string studentName_forFilePath = FilePath_ExamineeKeyValueString + Core.Normalization.ToSafetyNameWithoutBackQuart(reportItemCreator.GetExamineeName(dt_studentData3));

                            //出力先パス
                            string outputFilePath;

                            // With test T, key K and name N the path is merge\T_個人成績表_K_N.pdf.
                            outputFilePath = Path.Combine(outputMergeDir, testName + "_個人成績表_" + studentName_forFilePath);
                            outputFilePath = outputFilePath + ".pdf";

                            //２重送信対策。同じファイル名の存在チェックで重複した名前の場合はファイル名の後ろに番号をつける。
                            //ファイル名の後ろに番号を付けるときは、同じ名前のファイルは後ろの（数字）の数字の段階を上げる。

                            //上記の生成したパスがもし生成ずみのパスと同じだったらファイル名を変えて番号をつける。
                            int i = 2;
                            // If T_個人成績表_K_N.pdf exists, the loop tries "T_個人成績表_K_N (2).pdf",
                            // then " (3)" and so on, stopping at the first free name. The counter
                            // restarts at 2 for every examinee, and files left from earlier runs
                            // count as taken too.
                            while (File.Exists(outputFilePath))
                            {
                                outputFilePath = Path.Combine(outputMergeDir, testName + "_個人成績表_" + studentName_forFilePath + " (" + i + ").pdf");
                                i += 1;
                            }
                            //２重送信対策ここまで

                            pdfCreator_pdf.OpenDocument(outputFilePath, "A4縦", 0, 0, 0, 0);
                            // The same PdfCreator is opened, started, filled and disposed once per
                            // examinee, in that order.
                            pdfCreator_pdf.NewCreate();


                            // Every shared cell list built above is reused unchanged; only
                            // namelistId differs between calls.
                            setPdfValue_Test(dt_studentData, namelistId, sheetNum, pdfCreator_pdf, choiceOutputRowCorrection, ItextCellList_BreakDown, ChoiceOutputRowCorrectionCellList, ItextCellList_SchoolNameAndTime, categoryCellList, maxList, errataTable, Annotation, namelistPropertyNameList, chartImageDir, isOutputChartImage, false, printDataStudent, DataUnitId, isSeparatePage, isSplitPage);

                            //個々人で作成したら、Disposeして次のファイルを作る。
                            pdfCreator_pdf.Dispose();

                            // Progress advances after each file, and DoEvents keeps the window
                            // responsive during the synchronous loop.
                            pw.Value += 1;
                            DoEvents();

                            // Uploads are prepared right after each file is written, while
                            // outputFilePath still names this examinee's PDF.
                            if (upTypeEnum == Definition.ReportUploadDefs.uploadTypeEnum.googleClassroom)
                            {
                                //----------------Googleクラスルームへのアップロード----------------
                                string userID = "";
                                // Finds the Classroom student whose ProfileMailAddress matches
                                // this examinee's address in AssociateDt. With no match, nothing
                                // is uploaded for this examinee.
                                var studentDtRows = from student in UploaderEntity.StudentDt.AsEnumerable()
                                                    join associate in UploaderEntity.AssociateDt.AsEnumerable()
                                                    on student.Field<string>("ProfileMailAddress") equals associate.Field<string>("メールアドレス_g")
                                                    where associate.Field<long>("NAMELISTID") == namelistId
                                                    select student;

                                if (studentDtRows.Count() > 0)
                                {
                                    //人１人分ごとの作業
                                    //個々人の成績フォルダのGoogleDriveIDを取得
                                    string folderName_examResultPersonal = TestFolderDict["生徒別成績資料"];
                                    DataRow studentDr = studentDtRows.First();//無いはずだがNamelistIDで複数と結合するときに使う。
                                    userID = studentDr.Field<string>("UserId");
                                    string fileName_testFolder = studentDr.Field<string>("ProfileName") + "（" + studentDr.Field<string>("ProfileMailAddress") + "）";//アップロード先親フォルダ名
                                    // The Drive folder ID is looked up by the name
                                    // ProfileName（ProfileMailAddress） under the per-student
                                    // results folder named in TestFolderDict.
                                    string testFolderId = Uploader.GetDriveFolderID(fileName_testFolder, folderName_examResultPersonal);

                                    //ユーザーIDでフォルダ作成
                                    string outputFileDir_User = Path.Combine(outputFileDir, userID);
                                    //GoogleClassroom利用時に所属クラスを指定する場合は
                                    string classID_GoogleClassroom = "";
                                    // With a Classroom name list, uploads are limited to the class
                                    // from GetExamineeClassID_GoogleClassroom; an empty ID keeps
                                    // every target course.
                                    if (reportItemCreator.downloadDataEntity_GGLCLSRM != null && reportItemCreator.downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom == true)
                                    {
                                        //GoogleClassroomからNamelistに登録した受講者の場合はそのクラスのみにアップロード
                                        classID_GoogleClassroom = reportItemCreator.GetExamineeClassID_GoogleClassroom("テスト1", namelistId);
                                    }

                                    // A course is used only when IsTarget is true and StudentDt
                                    // has a column named after its CourseId. This student's value
                                    // in that column must be "True", and the course must equal
                                    // classID_GoogleClassroom when one is set.
                                    UploaderEntity.CourseDt.AsEnumerable().Where(r => (bool)r["IsTarget"]).ToList().ForEach(r =>
                                    {
                                        if (UploaderEntity.StudentDt.Columns.Contains(r["CourseId"].ToString()) && studentDr[r["CourseId"].ToString()].ToString() == "True"
                                        && (classID_GoogleClassroom == "" || r["CourseId"].ToString() == classID_GoogleClassroom))
                                        {
                                            outputFileDir_Upload = Path.Combine(outputFileDir_User, r.Field<string>("CourseId") + "_upload");
                                            Directory.CreateDirectory(outputFileDir_Upload);

                                            string copiedPath = Path.Combine(outputFileDir_Upload, DateTime.Parse(reportItemCreator.GetTestPropertyValue(DataUnitId, "startDate")).ToString("yyyy年M月d日") + " " + testName + "_個人成績表.pdf");

                                            // File.Copy without overwrite throws IOException when
                                            // the copy already exists, which ends in the catch
                                            // block.
                                            File.Copy(outputFilePath, copiedPath);

                                            // Upload tasks are collected in UploadTaskList instead
                                            // of being awaited here.
                                            UploadTaskList.AddRange(Uploader.GetUploadFileTaskList(copiedPath,
                                            testFolderId, r.Field<string>("CourseId"), userID, studentDr.Field<string>("ProfileName")));
                                        }
                                    });
                                }
                            }
                            else if (upTypeEnum == Definition.ReportUploadDefs.uploadTypeEnum.microsoftTeams)
                            {
                                //----------------MicrosoftTeamsへのアップロード----------------

                                string userID = "";
                                // Same address join as the Classroom branch. Teams uploads then go
                                // once per submission row of the matched user.
                                var studentDtRows = from student in UploaderEntity.StudentDt.AsEnumerable()
                                                    join associate in UploaderEntity.AssociateDt.AsEnumerable()
                                                    on student.Field<string>("ProfileMailAddress") equals associate.Field<string>("メールアドレス_g")
                                                    where associate.Field<long>("NAMELISTID") == namelistId
                                                    select student;


                                if (studentDtRows.Count() > 0)
                                {
                                    DataRow studentDr = studentDtRows.First();
                                    userID = studentDr.Field<string>("UserId");

                                    EnumerableRowCollection<DataRow> submissionDrs = UploaderEntity.getSubmissionDataRow_student(userID);
                                    if (submissionDrs.Any())
                                    {
                                        // The student number from the first submission row names
                                        // the local folder for all of this student's courses.
                                        string studentNum = submissionDrs.First().Field<string>("studentNum");
                                        string outputFileDir_studentNum = Path.Combine(outputFileDir, studentNum);

                                        foreach (DataRow submissionDr in submissionDrs)
                                        {
                                            // One folder per courseNum under that student number;
                                            // an existing folder is reused.
                                            outputFileDir_Upload = Path.Combine(outputFileDir_studentNum, submissionDr.Field<string>("courseNum") + "_upload");

                                            if (!Directory.Exists(outputFileDir_Upload))
                                            {
                                                Directory.CreateDirectory(outputFileDir_Upload);
                                            }

                                            // This file name uses UploaderEntity.TestName made
                                            // file-safe, not testName. A copy that already exists
                                            // makes File.Copy throw.
                                            string copiedPath = Path.Combine(outputFileDir_Upload, DateTime.Parse(reportItemCreator.GetTestPropertyValue(DataUnitId, "startDate")).ToString("yyyy年M月d日") + " " + Core.Normalization.ToSafetyNameWithoutBackQuart(UploaderEntity.TestName) + "_個人成績表.pdf");

                                            File.Copy(outputFilePath, copiedPath);

                                            // Each submission row supplies the drive, item,
                                            // course, assignment and submission IDs for its own
                                            // upload.
                                            Uploader.GetUploadFileTaskList_Teams(copiedPath, submissionDr.Field<string>("driveId"), submissionDr.Field<string>("itemId"),
                                            Path.GetFileName(copiedPath), submissionDr.Field<string>("courseId"), submissionDr.Field<string>("assignmentId"), submissionDr.Field<string>("SubmissionID"));
                                        }
                                    }
                                }
                            }
                        }

                        //作成したら1個目と2個目くっつける
                        PdfDealer.PdfDealer pdfDealer = new PdfDealer.PdfDealer();

                        //個人の成績表を結合したPDFを作成
                        string outputFilePath_mergePDF = Path.Combine(outputFileDir, testName + "_個人成績表.pdf");
                        // Merges every PDF in the merge folder into testName_個人成績表.pdf directly
                        // under outputFileDir. This has to run before the 個人成績表 folder is deleted
                        // below.
                        pdfDealer.Merge_Report_oneSides(outputMergeDir, outputFilePath_mergePDF, "");

                        // 個人成績データをアップロード先へ送信
                        if (upTypeEnum == Definition.ReportUploadDefs.uploadTypeEnum.googleClassroom)
                        {
                            //-----------------Googleクラスルームへのアップロード-----------------
                            string folderName_examResultMerge;
                            string studentName_forFilePath;

                            // The merged report is uploaded with course ID "0" and empty user
                            // fields, unlike the per-student uploads.
                            string courseId_testProfile = "0";
                            outputFileDir_Upload = Path.Combine(outputFileDir, "_upload");
                            Directory.CreateDirectory(outputFileDir_Upload);

                            //サーバフォルダ名の取得
                            folderName_examResultMerge = TestFolderDict["全体成績資料"];

                            //ファイル名の取得
                            studentName_forFilePath = DateTime.Parse(reportItemCreator.GetTestPropertyValue(DataUnitId, "startDate")).ToString("yyyy年M月d日") + " " + reportItemCreator.GetTestName(DataUnitId);

                            // Drive folder named by start date and raw test name, under the
                            // overall results folder taken from TestFolderDict.
                            string folderId = Uploader.GetDriveFolderID(studentName_forFilePath, folderName_examResultMerge);

                            string copiedPath = Path.Combine(outputFileDir_Upload, Path.GetFileName(outputFilePath_mergePDF));
                            // Overwrite is on, so a leftover copy in _upload is replaced instead
                            // of throwing.
                            File.Copy(outputFilePath_mergePDF, copiedPath, true);

                            UploadTaskList.AddRange(Uploader.GetUploadFileTaskList(copiedPath, folderId, courseId_testProfile, "", ""));
                        }
                        else if (upTypeEnum == Definition.ReportUploadDefs.uploadTypeEnum.microsoftTeams)
                        {
                            //-----------------MicrosoftTeamsへのアップロード-----------------
                            outputFileDir_Upload = Path.Combine(outputFileDir, "_upload");

                            //アップロード用フォルダ作成
                            if (!Directory.Exists(outputFileDir_Upload))
                            {
                                Directory.CreateDirectory(outputFileDir_Upload);
                            }

                            string copiedPath = Path.Combine(outputFileDir_Upload, Path.GetFileName(outputFilePath_mergePDF));
                            File.Copy(outputFilePath_mergePDF, copiedPath, true);

                            // The merged file is sent once per teacher submission row, with empty
                            // course, assignment and submission IDs.
                            EnumerableRowCollection<DataRow> studentDrs = UploaderEntity.getSubmissionDataRow_teacher();

                            foreach (DataRow studentDr in studentDrs)
                            {
                                Uploader.GetUploadFileTaskList_Teams(copiedPath, studentDr.Field<string>("driveId"), studentDr.Field<string>("itemId"),
                                Path.GetFileName(copiedPath), "", "", "");
                            }
                        }


                        //---------Disposeでロックされているので↓を使う----------

                        try
                        {
                            //１，１つのPDFに結合 ２，20ページずつに区切る でページやファイル名が重複して上書きされていくので一時フォルダに保管していたページ数分のファイルをすべて削除する。
                            Directory.Delete(outputPdfDir, true);
                        }
                        catch (Exception ex)
                        {
                            // Wraps the delete failure, but the outer catch logs it, so the method
                            // returns false even though the PDFs were made.
                            throw new Core.Exceptions.TempFileDeleteException(ex);
                        }
                    }
                    else
                    {
                        //個人成績表フォルダ生成
                        string outputPdfDir = Path.Combine(outputFileDir, "個人成績表");

                        // Without printing or upload, PDFs go straight into 個人成績表 and stay there;
                        // no merge and no upload happen.
                        if (!Directory.Exists(outputPdfDir))
                        {
                            Directory.CreateDirectory(outputPdfDir);
                        }

                        //２．個々人のPDFを作っていく。
                        foreach (int namelistId in namelistIdList)
                        {
                            // Same naming and duplicate numbering as the merge branch, but
                            // directly in outputPdfDir.
                            DataTable dt_studentData3 = dt_studentData.Copy();
                            dt_studentData3.Rows[0]["ExamineeId"] = namelistId;

                            string FilePath_ExamineeKeyValueString = "";
                            if (reportItemCreator.downloadDataEntity_GGLCLSRM != null && reportItemCreator.downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom == true)
                            { }
                            else
                            {
                                FilePath_ExamineeKeyValueString = reportItemCreator.GetExamineeKeyValueString(dt_studentData3) + "_";
                            }

                            //生徒氏名（縦長セルと横長セルと空白セルが来る）
                            string studentName_forFilePath = FilePath_ExamineeKeyValueString + Core.Normalization.ToSafetyNameWithoutBackQuart(reportItemCreator.GetExamineeName(dt_studentData3));

                            //出力先パス
                            string outputFilePath;

                            outputFilePath = Path.Combine(outputPdfDir, testName + "_個人成績表_" + studentName_forFilePath);
                            outputFilePath = outputFilePath + ".pdf";

                            //２重送信対策。同じファイル名の存在チェックで重複した名前の場合はファイル名の後ろに番号をつける。
                            //ファイル名の後ろに番号を付けるときは、同じ名前のファイルは後ろの（数字）の数字の段階を上げる。

                            //上記の生成したパスがもし生成ずみのパスと同じだったらファイル名を変えて番号をつける。
                            int i = 2;
                            while (File.Exists(outputFilePath))
                            {
                                outputFilePath = Path.Combine(outputPdfDir, testName + "_個人成績表_" + studentName_forFilePath + " (" + i + ").pdf");
                                i += 1;
                            }
                            //２重送信対策ここまで

                            pdfCreator_pdf.OpenDocument(outputFilePath, "A4縦", 0, 0, 0, 0);
                            pdfCreator_pdf.NewCreate();
                            setPdfValue_Test(dt_studentData, namelistId, sheetNum, pdfCreator_pdf, choiceOutputRowCorrection, ItextCellList_BreakDown, ChoiceOutputRowCorrectionCellList, ItextCellList_SchoolNameAndTime, categoryCellList, maxList, errataTable, Annotation, namelistPropertyNameList, chartImageDir, isOutputChartImage, false, printDataStudent, DataUnitId, isSeparatePage, isSplitPage);
                            //個々人で作成したら、Disposeして次のファイルを作る。
                            pdfCreator_pdf.Dispose();

                            pw.Value += 1;
                            DoEvents();
                        }
                    }

                    // Final Dispose after the loop; the finally block calls Dispose again whenever
                    // the creator was made.
                    pdfCreator_pdf.Dispose();

                    //アップロードタスクが残っている場合は完了させる
                    if (UploadTaskList != null)
                    {
                        foreach (Task uploadTask in UploadTaskList)
                        { if (!uploadTask.IsCompleted) { } }
                    }

                    // Reached only when no exception was raised on either branch.
                    once_iText = true;
                }
            }
            catch (Exception ex)
            {
                // On any failure the exception is written under a Log folder. The base is the
                // RootSaveDirectoryPath user setting, or the desktop when that setting is null or
                // names a missing folder.
                string rootPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");//保存先

                if (rootPath == null || !Directory.Exists(rootPath))
                {
                    //もしnullだったら、ログイン前だからコンテンツある自分のデスクトップに出す
                    rootPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                rootPath = Path.Combine(rootPath, "Log");

                Core.OutputException.OutputExceptionFile(ex, rootPath, true);
            }
            finally
            {
                // The window is made closable and closed after success, an early return or a
                // failure alike.
                if (pw != null)
                {
                    pw.Closable = true;
                    pw.Close();
                }
                if (pdfCreator_pdf != null)
                    pdfCreator_pdf.Dispose();
                //一時フォルダ削除
                if (Directory.Exists(chartImageDir))
                    Directory.Delete(chartImageDir, true);
            }
            return once_iText;
        }

        /// <summary>
        /// Builds the breakdown header row of three labels on green, then one data row. That row
        /// holds the test name with a font size fitted to its length, the full score from
        /// GetPointAllocation_Test, and a single-space cell in the score column.
        /// </summary>
        private List<ItextCell> createITextCellList_BreakDown(PdfCreator pdfCreator, DataTable dt, string testName)
        {
            List<ItextCell> ItextCellList_BreakDown = new List<ItextCell>();
            //教科、科目、満点、得点
            pdfCreator.addItextCellList(ref ItextCellList_BreakDown, new string[] { "科目名", "満点", "得点" }, 7.0f, 1, 5, 9, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_green, 15);

            float nameSize = pdfCreator.getAdjustmentFontSize(testName, 42, 9, ItextFont.FontFamily.msgothic, 0, "0, 0, 0");

            pdfCreator.addItextCellList(ref ItextCellList_BreakDown, testName, 7.0f, 1, 5, nameSize, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white, 15, 1, 1);
            pdfCreator.addItextCellList(ref ItextCellList_BreakDown, reportItemCreator.GetPointAllocation_Test(dt).ToString(), 7.0f, 1, 5, 9, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white, 15, 1, 1);
            pdfCreator.addItextCellList(ref ItextCellList_BreakDown, " ", 7.0f, 1, 5, 9, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 5, cellColor_white, 15, 1, 1);

            return ItextCellList_BreakDown;
        }




        /// <summary>
        /// Builds an exam breakdown grid: a five-label header on green, then twelve rows. Each row
        /// starts with ① to ⑫ and is followed by four empty cells; the first three cells of a row
        /// are green and the last two white, 60 row cells in all.
        /// </summary>
        private List<ItextCell> createITextCellList_BreakDown_Exam(PdfCreator pdfCreator, DataTable dt)
        {
            List<ItextCell> ItextCellList_BreakDown = new List<ItextCell>();

            //教科、科目、満点、得点
            pdfCreator.addItextCellList(ref ItextCellList_BreakDown, new string[] { "", "教科名", "科目名", "配点", "得点" }, 8.0f, 1, 5, 9, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 6, cellColor_green, 15);

            //12個の枠を作る
            DataTable dt12 = dt.Copy();
            List<string> wordNumber = new List<string>();
            wordNumber.Add("①");
            wordNumber.Add("②");
            wordNumber.Add("③");
            wordNumber.Add("④");
            wordNumber.Add("⑤");
            wordNumber.Add("⑥");
            wordNumber.Add("⑦");
            wordNumber.Add("⑧");
            wordNumber.Add("⑨");
            wordNumber.Add("⑩");
            wordNumber.Add("⑪");
            wordNumber.Add("⑫");

            // i runs 1 to 12 and indexes wordNumber with i - 1, so the list must hold at least
            // twelve labels.
            for (int i = 1; i <= 12; i++)
            {
                pdfCreator.addItextCellList(ref ItextCellList_BreakDown, wordNumber[i - 1], 3.7f, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 6, cellColor_green, 15, 1, 1);
                pdfCreator.addItextCellList(ref ItextCellList_BreakDown, "", 3.7f, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 6, cellColor_green, 15, 1, 1);
                pdfCreator.addItextCellList(ref ItextCellList_BreakDown, "", 3.7f, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 6, cellColor_green, 15, 1, 1);
                pdfCreator.addItextCellList(ref ItextCellList_BreakDown, "", 3.7f, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 6, cellColor_white, 15, 1, 1);
                pdfCreator.addItextCellList(ref ItextCellList_BreakDown, "", 3.7f, 1, 5, 8, ItextFont.FontFamily.msgothic, 0, "0, 0, 0", 6, cellColor_white, 15, 1, 1);
            }

            return ItextCellList_BreakDown;
        }
        #endregion
        #endregion
    }
}
