/*
 * Builds one scoring-result PDF for each name-list ID and, depending on the class's upload type,
 * copies each PDF into per-student course folders and queues uploads to Google Classroom or
 * Microsoft Teams. When category scores are requested, it first adds one decimal score column per
 * category item to the shared display table and fills every row, so each per-student PDF call sees
 * those columns. A progress window advances once per name-list ID, and DoEvents with ExitFrame
 * lets its display refresh between blocking steps. It returns the PDF paths, with a shiori string
 * per path in the out dictionary.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonConfirmerBL;
using Core;
using DigitalScoring;
using GoogleApiCore;

namespace ReportCreatorBL
{
    public partial class OutputReportCreator : IDisposable
    {
        /// <summary>
        /// 採点結果PDF出力(非WINDOWS環境用)
        /// </summary>
        /// <returns>採点結果PDFファイルパスリスト</returns>
        private List<string> OutputScoringResultPDF_notWindow(Definition.SheetInfoEntity sheetInfoEntity, string connStringScannedData, string connStringQuestionSetting, long parentDataUnitID, string sheetType, string currentSaveDirectoryPath, DataTable displayDT, string outPutDirectoryPath, List<long> namelistIdList, Point loadingRingLocation, out Dictionary<string, string> shioriDict, bool isCheckedOutputCategoryScore, bool isCheckedOutputScoringResultBinarization, bool isCheckedOutputTotalScoringFrame, bool isCheckedOutputCategoryScoringFrame, Definition.DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool isFrameLess, bool isPrideren)
        {
            // One scanned-data entity over the SQLite data unit is built here and reused by every
            // per-student PDF call below.
            var scannedDataEntity = new Definition.ScannedDataEntityUseDataUnit(connStringScannedData, parentDataUnitID, BaseDAO.DBType.SQLite, true, false, false);

            // A single path creator instance is shared by all PDF calls in the loop.
            Definition.SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator = new Definition.SheetSaveDirectoryPathCreatorForScoring();

            List<string> ret = new List<string>();

            // Assigned first so the out parameter is set on every normal return, including an
            // empty namelistIdList, where the dictionary and list both come back empty.
            shioriDict = new Dictionary<string, string>();
            string shiori = "";
            string outputFileDir_Upload = "";

            using (ProgressWindow progress = new ProgressWindow())
            {
                try
                {
                    // Centres the window horizontally on the loading ring and puts it half its
                    // height below; e.g. ring at (500, 300) with a 200×100 window gives Left 400
                    // and Top 350.
                    progress.Left = loadingRingLocation.X - progress.Width / 2;
                    progress.Top = loadingRingLocation.Y + progress.Height * 0.5;

                    progress.Title = "採点結果PDF出力";
                    // The maximum is the number of IDs, and the value rises by one per ID, skipped
                    // or not, so the bar ends exactly at the maximum.
                    progress.Maximum = namelistIdList.Count;
                    progress.Value = 0;
                    progress.Show();
                    // Pumps pending UI work once so the window appears before the category-score
                    // setup, which can take a while.
                    DoEvents();

                    QuestionSetting questionSettingBL_master = null;
                    if (isCheckedOutputCategoryScore)
                    {
                        // Built only when category scores are requested; otherwise it stays null
                        // and the table gets no score columns.
                        questionSettingBL_master = new CommonConfirmerBL.QuestionSetting(connStringQuestionSetting, parentDataUnitID, sheetInfoEntity, sheetType, BaseDAO.DBType.SQLite);

                        List<string> targetNameList = questionSettingBL_master.questionSettingEntity.GetQuestionCategoryNameList();
                        // With no categories defined, no columns are added and PDFs are still
                        // produced without category scores.
                        if (targetNameList.Any())
                        {
                            // When isPrideren is true, every category gets its own item columns;
                            // otherwise only the first category is scored.
                            if (isPrideren == true)
                            {
                                //「*-観点*-得点」を全カテゴリで出力する。

                                foreach (string categoryName in targetNameList)
                                {
                                    List<string> categoryItemNamelist = questionSettingBL_master.questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName);
                                    for (int i = 0; i < categoryItemNamelist.Count; i++)
                                    {
                                        string categoryItemName = categoryItemNamelist[i];

                                        string scoreColumnName = QuestionSetting.GetCategoryItemScoreColumnName(categoryName, categoryItemName);
                                        scoreColumnName = scoreColumnName
                                            .Replace('[', '「')
                                            .Replace(']', '」')
                                            .Replace('.', '\u2024')
                                            .Replace('/', '\u2044')
                                            ;

                                        // DataColumnCollection.Add throws DuplicateNameException
                                        // if a column of this name already exists, e.g. when the
                                        // same displayDT is passed in twice or two items map to
                                        // one name.
                                        displayDT.Columns.Add(scoreColumnName, typeof(decimal));
                                    }

                                    // Rows are filled only after all of this category's item
                                    // columns exist, since SetScore writes into them.
                                    for (int i = 0; i < displayDT.Rows.Count; i++)
                                    {
                                        DataRow dr = displayDT.Rows[i];
                                        for (int j = 0; j < categoryItemNamelist.Count; j++)
                                        {
                                            string categoryItemName = categoryItemNamelist[j];
                                            categoryItemName = categoryItemName
                                                .Replace('[', '「')
                                                .Replace(']', '」')
                                                .Replace('.', '\u2024')
                                                .Replace('/', '\u2044')
                                                ;

                                            // The item name gets the same four replacements as the
                                            // column names before SetScore receives it along with
                                            // the row.
                                            questionSettingBL_master.SetScore(ref dr, categoryName, categoryItemName);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // テスト（設問）一つにつきただ一つのカテゴリに対して得点を計算し、出力する。
                                string targetName = targetNameList[0];
                                // Index 0 is guaranteed to exist by the Any check above.
                                List<string> categoryItemNamelist = questionSettingBL_master.questionSettingEntity.GetQuestionCategoryItemNamelist(targetName);
                                for (int i = 0; i < categoryItemNamelist.Count; i++)
                                {
                                    string categoryItemName = categoryItemNamelist[i];
                                    string columnName = QuestionSetting.GetCategoryItemScoreColumnName(targetName, categoryItemName);
                                    columnName = columnName
                                        .Replace('[', '「')
                                        .Replace(']', '」')
                                        .Replace('.', '\u2024')
                                        .Replace('/', '\u2044')
                                        ;

                                    // Same sanitising and DuplicateNameException rule as the
                                    // multi-category path.
                                    displayDT.Columns.Add(columnName, typeof(decimal));
                                }

                                for (int i = 0; i < displayDT.Rows.Count; i++)
                                {
                                    DataRow dr = displayDT.Rows[i];
                                    for (int j = 0; j < categoryItemNamelist.Count; j++)
                                    {
                                        string categoryItemName = categoryItemNamelist[j];
                                        categoryItemName = categoryItemName
                                            .Replace('[', '「')
                                            .Replace(']', '」')
                                            .Replace('.', '\u2024')
                                            .Replace('/', '\u2044')
                                            ;

                                        // Each row receives scores for the first category's items
                                        // only.
                                        questionSettingBL_master.SetScore(ref dr, targetName, categoryItemName);
                                    }
                                }
                            }
                        }
                    }

                    foreach (long namelistId in namelistIdList)
                    {
                        // Field<long> throws if a row's NAMELISTID is DBNull; the query is
                        // deferred, so Count and First below each rescan the table.
                        var targetDataRows = displayDT.AsEnumerable().Where(r => r.Field<long>("NAMELISTID") == namelistId);
                        // An ID matching zero rows or more than one row produces no PDF and no
                        // upload, but the progress bar still advances.
                        if (targetDataRows != null && targetDataRows.Count() == 1)
                        {
                            // Renders the single matched row's PDF using the class's master
                            // connection string and DataUnitId, the shared scanned-data entity and
                            // path creator, and returns the file path while setting shiori.
                            string tmpOutputFilePath = ScoringResultPdfCreatorIF.OutputScoringResultPDF_oneFile(sheetInfoEntity, connectionString_Master, connectionString_Master, DataUnitId, sheetType, currentSaveDirectoryPath, targetDataRows.First(), outPutDirectoryPath, scannedDataEntity, sheetSaveDirectoryPathCreator, out shiori, isCheckedOutputCategoryScore, isCheckedOutputScoringResultBinarization, isCheckedOutputTotalScoringFrame, isCheckedOutputCategoryScoringFrame, downloadDataEntity_GGLCLSRM, isFrameLess, isPrideren);
                            ret.Add(tmpOutputFilePath);
                            // Dictionary.Add throws ArgumentException if two IDs return the same
                            // output path.
                            shioriDict.Add(tmpOutputFilePath, shiori);

                            // The class-level upload type picks the copy target; for any value
                            // other than the two handled here, only the PDF is produced.
                            if (upTypeEnum == Definition.ReportUploadDefs.uploadTypeEnum.googleClassroom)
                            {
                                string userID = "";

                                // ****** 生徒側のフォルダにコピー ******

                                var obj_Student = from student in this.UploaderEntity.StudentDt.AsEnumerable()
                                                  join associate in this.UploaderEntity.AssociateDt.AsEnumerable()
                                                      on student.Field<string>("ProfileMailAddress") equals associate.Field<string>("メールアドレス_g")
                                                  where associate.Field<long>("NAMELISTID") == namelistId
                                                  select student;


                                // Students are joined to the association table by mail address and
                                // filtered to this name-list ID; with no match nothing is copied.
                                // The "生徒別成績資料" lookup that follows throws KeyNotFoundException if
                                // TestFolderDict lacks that key.
                                if (obj_Student.Count() > 0)
                                {
                                    //生徒別成績資料ドライブID
                                    string scoresheetID = this.TestFolderDict["生徒別成績資料"];

                                    DataRow studentDr = obj_Student.First();
                                    userID = obj_Student.First().Field<string>("UserId");
                                    // The Drive folder is looked up under the scoresheet folder by
                                    // the name "ProfileName（ProfileMailAddress）" with full-width
                                    // parentheses.
                                    string testFolderName = studentDr.Field<string>("ProfileName") + "（" + studentDr.Field<string>("ProfileMailAddress") + "）";
                                    string testFolderId = this.Uploader.GetDriveFolderID(testFolderName, scoresheetID);

                                    // Local copies go under
                                    // outPutDirectoryPath/UserId/CourseId_upload, one folder per
                                    // course.
                                    string outputFileDir_User = Path.Combine(outPutDirectoryPath, userID);

                                    //GoogleClassroomの生徒ID(＝出力元識別コード)を取得する
                                    string classID_GoogleClassroom = "";
                                    // The class ID is filled only when the download entity is
                                    // present and the Google Classroom name-list option is on;
                                    // left empty, every eligible course receives the file.
                                    if (reportItemCreator.downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
                                    {
                                        classID_GoogleClassroom = reportItemCreator.GetExamineeClassID_GoogleClassroom("テスト1", namelistId);
                                    }

                                    // 参加クラスフォルダ毎にアップロード
                                    this.UploaderEntity.CourseDt.AsEnumerable().Where(r => (bool)r["IsTarget"] == true).ToList().ForEach(r =>
                                    {
                                        // A course qualifies when IsTarget is true (the cast
                                        // throws on DBNull), StudentDt has a column named by its
                                        // CourseId whose value for this student reads "True", and
                                        // either no class ID was found or it equals the CourseId.
                                        if (this.UploaderEntity.StudentDt.Columns.Contains(r["CourseId"].ToString())
                                            && studentDr[r["CourseId"].ToString()].ToString() == "True"
                                            //GoogleClassroomの生徒ID(＝出力元識別コード)が指定されている場合
                                            && (classID_GoogleClassroom == "" || r["CourseId"].ToString() == classID_GoogleClassroom)
                                            )
                                        {
                                            outputFileDir_Upload = Path.Combine(outputFileDir_User, r.Field<string>("CourseId") + "_upload");
                                            // CreateDirectory returns without error when the
                                            // folder already exists.
                                            Directory.CreateDirectory(outputFileDir_Upload);

                                            userID = obj_Student.First().Field<string>("UserId");

                                            // The name is the test's startDate as year, month and
                                            // day without leading zeros, a space, the sanitised
                                            // test name, then "_採点結果.pdf"; DateTime.Parse throws
                                            // FormatException if startDate cannot be read as a
                                            // date.
                                            string newFilePath = Path.Combine(outputFileDir_Upload, DateTime.Parse(reportItemCreator.GetTestPropertyValue(this.DataUnitId, "startDate")).ToString("yyyy年M月d日") + " " + Normalization.ToSafetyNameWithoutBackQuart(this.UploaderEntity.TestName) + "_採点結果.pdf");
                                            // File.Copy without overwrite throws IOException if
                                            // the target exists, e.g. when output goes into a
                                            // folder from an earlier run. The next statement only
                                            // queues upload tasks in UploadTaskList; nothing is
                                            // sent here.
                                            File.Copy(tmpOutputFilePath, newFilePath);

                                            // 1つのフォルダに対するアップロードタスクを取得する
                                            this.UploadTaskList.AddRange(this.Uploader.GetUploadFileTaskList(newFilePath, testFolderId, r.Field<string>("CourseId"), userID, studentDr.Field<string>("ProfileName")));

                                        }
                                    });
                                }
                            }
                            else if (upTypeEnum == Definition.ReportUploadDefs.uploadTypeEnum.microsoftTeams)
                            {
                                //Teams向けアップロード
                                  // ****** 生徒側のフォルダにコピー ******

                                string studentNum = "";

                                // Same mail-address join as the Google branch, filtered to this
                                // name-list ID.
                                var obj_Student = from student in this.UploaderEntity.StudentDt.AsEnumerable()
                                                  join associate in this.UploaderEntity.AssociateDt.AsEnumerable()
                                                      on student.Field<string>("ProfileMailAddress") equals associate.Field<string>("メールアドレス_g")
                                                  where associate.Field<long>("NAMELISTID") == namelistId
                                                  select student;


                                if (obj_Student.Count() > 0)
                                {
                                    DataRow studentDr = obj_Student.First();

                                    // The student's UserId selects the Teams submission rows for
                                    // this student.
                                    studentNum = obj_Student.First().Field<string>("UserId");

                                    EnumerableRowCollection<DataRow> arrMycoursesDr = this.UploaderEntity.getSubmissionDataRow_student(studentNum);

                                    //エンティティから戻ってきたデータが無ければ、終わる。
                                    if (arrMycoursesDr.Any() == false)
                                    { }
                                    else
                                    {
                                        // The local folder uses studentNum from the first
                                        // submission row, not UserId.
                                        string studentNumNew = arrMycoursesDr.First().Field<string>("studentNum");
                                        string outputFileDir_User = Path.Combine(outPutDirectoryPath, studentNumNew);

                                        foreach (DataRow r in arrMycoursesDr)
                                        {
                                            // One upload folder per submission row, named by its
                                            // courseNum.
                                            outputFileDir_Upload = Path.Combine(outputFileDir_User, r.Field<string>("courseNum") + "_upload");

                                            if (Directory.Exists(outputFileDir_Upload) == false)
                                            {
                                                Directory.CreateDirectory(outputFileDir_Upload);
                                            }

                                            // Same file name format and same FormatException risk
                                            // as the Google Classroom branch.
                                            string newFilePath = Path.Combine(outputFileDir_Upload, DateTime.Parse(reportItemCreator.GetTestPropertyValue(this.DataUnitId, "startDate")).ToString("yyyy年M月d日") + " " + Normalization.ToSafetyNameWithoutBackQuart(this.UploaderEntity.TestName) + "_採点結果.pdf");
                                            // Same IOException if the target file already exists.
                                            File.Copy(tmpOutputFilePath, newFilePath);

                                            // 1つのフォルダに対するアップロードタスクを取得する
                                            this.Uploader.GetUploadFileTaskList_Teams(newFilePath, r.Field<string>("driveId"), r.Field<string>("itemId"), Path.GetFileName(newFilePath), r.Field<string>("courseId"), r.Field<string>("assignmentId"), r.Field<string>("SubmissionID"));

                                        }
                                    }
                                }
                            }
                        }
                        // Incremented for every ID, including ones that produced no PDF.
                        progress.Value++;
                        DoEvents();
                    }
                }
                finally
                {
                    // Closable is set even when an exception escapes the loop, so the window can
                    // close before the using block disposes it.
                    if (progress != null)
                    {
                        progress.Closable = true;
                    }
                }
            }

            // Holds paths only for IDs that matched exactly one row.
            return ret;
        }

        /// <summary>
        /// Runs pending WPF dispatcher work synchronously on the calling thread so windows repaint
        /// and take input during a long loop.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Threading.DispatcherFrame frame = new System.Windows.Threading.DispatcherFrame();
            // ExitFrame is queued at Background priority, below input and rendering, so those
            // queued operations run before the frame ends.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback(ExitFrame), frame);
            // PushFrame runs a nested message loop that blocks until the frame's Continue becomes
            // false.
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Callback for DoEvents: it stops the nested frame, and the null return satisfies the
        /// DispatcherOperationCallback signature.
        /// </summary>
        public static Object ExitFrame(Object f)
        {
            ((System.Windows.Threading.DispatcherFrame)f).Continue = false;
            return null;
        }
    }
}
