/*
 * Builds the reports for one data unit. The constructor gathers the connection settings, the data
 * unit name, the examinee selection table from outPutsetting.xml and the upload mode. CreateReport
 * then reads a setting XML, checks the template and uses its OutputFileMethod name to pick a
 * builder. Most report kinds go to separate OutputReportCreator_* classes that receive this
 * object's fields; the personal and scoring-result PDFs are built by methods of this class. Upload
 * tasks queued while a report is built collect in the public UploadTaskList, which stays reachable
 * after CreateReport returns.
 */
using Core;
using Definition;
using iTextSharp.text;
using iTextSharp.text.pdf;
using PdfDealer;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GoogleApiCore;
using System.Threading.Tasks;
using System.Drawing;
using System.Windows.Documents;
using CustomSettingIF;
using DigiRakuIF;
using DBType = Core.BaseDAO.DBType;

namespace ReportCreatorBL
{
    public partial class OutputReportCreator : IDisposable
    {
        /// <summary>
        /// Built once in the constructor and handed to every builder that CreateReport creates, so
        /// all of them read data through this one instance.
        /// </summary>
        public ReportItemCreator reportItemCreator;
        
        string[] kanaStrArray = { "ｱ", "ｲ", "ｳ", "ｴ", "ｵ",
                                     "ｶ", "ｷ", "ｸ", "ｹ", "ｺ",
                                     "ｻ", "ｼ", "ｽ", "ｾ", "ｿ",
                                     "ﾀ", "ﾁ", "ﾂ", "ﾃ", "ﾄ",
                                     "ﾅ", "ﾆ", "ﾇ", "ﾈ", "ﾉ",
                                     "ﾊ", "ﾋ", "ﾌ", "ﾍ", "ﾎ" };

        /// <summary>
        /// Id of the data unit that every report covers. It is used for the name lookup, the
        /// option-table lookups and the folder where scoring images are saved.
        /// </summary>
        long DataUnitId;
        /// <summary>
        /// Set once in the constructor from GetDataunitName. It prefixes the merged PDF name: a
        /// unit named "U1" gives "U1_採点結果.pdf".
        /// </summary>
        string DataunitName;
        public string ExamName = "";
        /// <summary>
        /// The constructor sets this to an empty string, and it is passed to the builders as it
        /// stands.
        /// </summary>
        public string outPutFileName;

        /// <summary>
        /// Besides being passed to the builders, this path locates outPutsetting.xml two directory
        /// levels above it.
        /// </summary>
        public string customSheetInfoDirectoryPath;
        //Dataunitent
        DataunitEntity dataUnitEntity;
        //namelist
        DataTable ExamineeDt;

        //DB
        string connectionString_Master;
        /// <summary>
        /// This field and the connection and type fields after it are kept only so that
        /// CreateReport can pass them on to the builders.
        /// </summary>
        SheetInfoEntity sheetInfoEntity;
        DBType dbType_Master;
        Dictionary<long, string> directoryPathDictionary;

        string connectionString_SheetInfo;

        DBType dbType_SheetInfo;

        /// <summary>
        /// Only the three OverallResults cases receive this factory; the other builders get the
        /// upload settings instead.
        /// </summary>
        ResultDataFactory_All resultDataFactory_All;

        bool disposed = false;

        /// <summary>
        /// Maps report-kind names to folder paths. When it is set together with UploaderEntity,
        /// Google Classroom upload is selected, and the scoring PDF upload then requires the key
        /// "全体成績資料".
        /// </summary>
        public Dictionary<string, string> TestFolderDict;
        public string AppDispName;
        public ReportUploader Uploader;
        public ReportUploadEntity UploaderEntity;
        /// <summary>
        /// Starts empty in the constructor. createScoringResultPDF_Test appends tasks to it and
        /// does not wait for them.
        /// </summary>
        public List<Task> UploadTaskList;
        /// <summary>
        /// Stays none unless the constructor finds an UploaderEntity. With none, no upload branch
        /// runs.
        /// </summary>
        private ReportUploadDefs.uploadTypeEnum upTypeEnum = ReportUploadDefs.uploadTypeEnum.none;

        const int cellColor_white = 16777215;
        const int cellColor_green = 13303706;
        const int cellColor_red = 16743552;
        //グラフ画像の名前
        const string graphName_Category = "_Category.png";
        const string graphName_frequency = "_frequency.png";
        const string graphName_Passage = "_Passage.png";
        const string graphName_ScoreRate = "_ScoreRate.png";
        const string graphName_History = "_ScoreRate.png";

        /// <summary>
        /// Passed unchanged to OutputScoringResultPDF_notWindow.
        /// </summary>
        bool isFrameLess; 
        /// <summary>
        /// Recomputed from the option table on each call of createScoringResultPDF_Test.
        /// </summary>
        bool isPrideren;
        /// <summary>
        /// Only stores and prepares state; no report is written until CreateReport is called. It
        /// reads outPutsetting.xml from disk and queries the data unit name, so both must be
        /// available at construction.
        /// </summary>
        public OutputReportCreator(string connectionString_Master, long parentId, SheetInfoEntity sheetInfoEntity, DBType dbType_Master,
                                    Dictionary<long, string> directoryPathDictionary, long dataUnitId,
                                    string connectionString_SheetInfo, DBType dbType_SheetInfo,
                                    string customSheetInfoDirectoryPath, long FolderID,
                                    DataunitEntity dataUnitEntity, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM,
                                    string appDispName = null, ReportUploader uploader = null, ReportUploadEntity uploaderEntity = null,
                                    Dictionary<string,string> testFolderDict=null, bool isFrameLess = false)
        {

            // Created first because it is the only place where parentId, FolderID and
            // downloadDataEntity_GGLCLSRM are kept. The scoring method later reads
            // downloadDataEntity_GGLCLSRM back from it.
            this.reportItemCreator = new ReportItemCreator(connectionString_Master, parentId, sheetInfoEntity, dbType_Master,
                                                            directoryPathDictionary, connectionString_SheetInfo, dbType_SheetInfo,
                                                            customSheetInfoDirectoryPath, FolderID, dataUnitEntity, downloadDataEntity_GGLCLSRM);

            this.DataUnitId = dataUnitId;
            // callUpTargetMethod takes an argument array, so the id is wrapped in a one-row table
            // with a single "DataunitId" column, and that table is the only element of the array.
            object[] dataunitIdArgs = new object[1];
            this.customSheetInfoDirectoryPath = customSheetInfoDirectoryPath;
            DataTable dataunitIdDt = new DataTable();
            dataunitIdDt.Columns.Add("DataunitId");
            DataRow dataunitIdRow = dataunitIdDt.NewRow();
            dataunitIdRow["DataunitId"] = this.DataUnitId;
            dataunitIdDt.Rows.Add(dataunitIdRow);
            dataunitIdArgs[0] = dataunitIdDt;
            this.outPutFileName = "";
            this.dataUnitEntity = dataUnitEntity;

            this.connectionString_Master = connectionString_Master;
            this.sheetInfoEntity = sheetInfoEntity;
            this.dbType_Master = dbType_Master;
            this.directoryPathDictionary = directoryPathDictionary;
            
            this.connectionString_SheetInfo = connectionString_SheetInfo;
            this.dbType_SheetInfo = dbType_SheetInfo;

            // The result is cast to string, so a non-string return value throws
            // InvalidCastException here.
            this.DataunitName = (string)this.callUpTargetMethod("GetDataunitName", dataunitIdArgs);
            this.ExamineeDt = new DataTable();
            // Taking the directory name twice walks up two levels: for "C:\A\B\C" the file read is
            // "C:\A\outPutsetting.xml". The scoring PDF later needs this table to have checkCol
            // and NAMELISTID columns.
            this.ExamineeDt.ReadXml(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(customSheetInfoDirectoryPath)), "outPutsetting.xml"));

            // The master database type is fixed to SQLite here, whatever the dbType_Master
            // argument was.
            this.resultDataFactory_All = new ResultDataFactory_All(connectionString_Master, DBType.SQLite, directoryPathDictionary, connectionString_SheetInfo, dbType_SheetInfo, customSheetInfoDirectoryPath, downloadDataEntity_GGLCLSRM);
            this.TestFolderDict = testFolderDict;
            this.AppDispName = appDispName;
            this.Uploader = uploader;
            this.UploaderEntity = uploaderEntity;
            // Both settings present gives Google Classroom, and only UploaderEntity gives
            // Microsoft Teams. Without UploaderEntity the mode stays none even when TestFolderDict
            // is given.
            if(this.TestFolderDict != null && this.UploaderEntity != null)
            {
                upTypeEnum = ReportUploadDefs.uploadTypeEnum.googleClassroom;
            }else if(this.TestFolderDict == null && this.UploaderEntity != null)
            {
                upTypeEnum = ReportUploadDefs.uploadTypeEnum.microsoftTeams;
            }
            this.UploadTaskList = new List<Task>();
            this.isFrameLess = isFrameLess;
        }

        /// <summary>
        /// Returns false when the folder dialog is cancelled, when the template check fails, or
        /// when the method name matches no case. Otherwise it returns whatever the chosen builder
        /// returns.
        /// </summary>
        public bool CreateReport(string settingXMLPath, string templateFileDir, string choiceXmlPass, Point loadingRingLocation, string outputFileDir = "")
        {
            //返り値
            bool returnVal = false;

            //出力先ディレクトリのチェック
            if (outputFileDir.Length == 0 && !Directory.Exists(outputFileDir))
            {
                //未指定の場合はフォルダダイアログ開く
                FolderBrowserDialog fbdlg = new FolderBrowserDialog();
                // The dialog opens on the desktop. Cancelling returns false before any XML or file
                // is touched.
                fbdlg.Description = "出力先フォルダを指定してください。";
                fbdlg.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                //ダイアログを表示する
                if (fbdlg.ShowDialog() == DialogResult.OK)
                {
                    outputFileDir = fbdlg.SelectedPath;
                }
                else
                {
                    return returnVal;
                }
            }

            // The XML controller stays open for the whole dispatch and is disposed when the using
            // block ends.
            using (XControler xdocument = new XControler(settingXMLPath))
            {
                string templateName = this.getTemplateFileNameFromXml(xdocument);
                string templateFilePath = Path.Combine(templateFileDir, templateName);
                // "IsNotExists" means the report needs no template file, so the file is not
                // checked. Any other name must point to an existing file whose extension is
                // exactly ".xlsx"; the comparison is case-sensitive, so ".XLSX" fails and the
                // method returns false.
                if (templateName == "IsNotExists"
                    || (templateFilePath.Length > 0 && File.Exists(templateFilePath) && Path.GetExtension(templateFilePath) == ".xlsx"))
                //テンプレートファイルの指定がされているか/テンプレートファイルの存在チェック
                {
                    String InfileName = "";

                    //コピーして使用　※テンプレートの変更を阻止する
                    InfileName = Path.GetTempFileName();

                    // Path.GetTempFileName has already created an empty file. The finally block
                    // deletes it whether the dispatch succeeds, fails or throws.
                    try
                    {
                        if (templateName != "IsNotExists")//templateName=IsNotExixstsの場合は関数内でxmlから取得
                        {
                            // Overwrite must be true because the temp file already exists. Only
                            // the ErrataSP test report receives this copy; the other builders are
                            // given templateFilePath directly.
                            File.Copy(templateFilePath, InfileName, true);
                        }
                        //帳票毎のメソッドの指定get
                        String methodsName = this.getHeaderNodeInnerText(xdocument, "OutputFileMethod");

                        // The OutputFileMethod header text chooses the builder. Any other value
                        // skips every case and leaves returnVal false.
                        switch (methodsName)
                        {
                            case "createPersonalReport_Exam"://教科指導担任用資料(被験者別),教科指導担任用資料(個人別)
                                    // The boolean selects the multi-page layout; the one-page
                                    // variant below passes true.
                                    returnVal = this.createPersonalReport_Exam_iText(outputFileDir, choiceXmlPass, false, loadingRingLocation);
                                break;

                            case "createPersonalReport_ExamOnePage"://教科指導担任用資料（個人別・1ページ）
                                    returnVal = this.createPersonalReport_Exam_iText(outputFileDir, choiceXmlPass, true, loadingRingLocation);
                                    break;
                            case "createPersonalReport_Test"://全体成績資料，成績通知票
                                // This is the only case that receives the template directory
                                // itself rather than a file path.
                                returnVal = this.createPersonalReport_Test_iText(outputFileDir, templateFileDir, choiceXmlPass, loadingRingLocation);
                                break;

                            case "createErrataSPReport_Test"://追加訂正同時表（納付用）
                                // Each case builds a new builder from this object's fields. Among
                                // the ErrataSP, Frequency, QAD, QSA, NotAttending, ResultsOverview
                                // and ResultsList builders, only the _Test entry points receive
                                // upTypeEnum, so only they can act on the upload mode.
                                var errataSP_T = new OutputReportCreator_ErrataSP(this.reportItemCreator, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo,this.TestFolderDict,this.AppDispName,this.Uploader,this.UploaderEntity);
                                returnVal = errataSP_T.createErrataSPReport_Test(InfileName, outputFileDir, this.DataUnitId, upTypeEnum,choiceXmlPass);
                                break;

                            case "createErrataSPReport_Exam"://追加訂正同時表（被験者別）
                                var errataSP_E = new OutputReportCreator_ErrataSP(this.reportItemCreator, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.TestFolderDict, this.AppDispName, this.Uploader, this.UploaderEntity);
                                returnVal = errataSP_E.createErrataSPReport_Exam(templateFilePath, outputFileDir, this.DataUnitId,choiceXmlPass);
                                break;

                            case "createFrequencyReport_Test"://共通診断テストの度数分布表
                                var frequency_T = new OutputReportCreator_Frequency(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.TestFolderDict, this.AppDispName, this.Uploader, this.UploaderEntity);
                                returnVal = frequency_T.createFrequencyReport_Test(templateFilePath, outputFileDir, this.DataUnitId, 5, upTypeEnum, choiceXmlPass);
                                break;

                            case "createFrequencyReport_Exam"://教科担任用資料（被験者別）の度数分布表
                                var frequency_E = new OutputReportCreator_Frequency(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.TestFolderDict, this.AppDispName, this.Uploader, this.UploaderEntity);
                                returnVal = frequency_E.createFrequencyReport_Exam(templateFilePath, outputFileDir, 5, choiceXmlPass);
                                break;

                            case "createQADReport_Test"://クロス分析表・共通診断テスト
                                var QAD_T = new OutputReportCreator_QAD(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.TestFolderDict, this.AppDispName, this.Uploader, this.UploaderEntity);
                                returnVal = QAD_T.createQADReport_Test(templateFilePath, outputFileDir, this.DataUnitId, upTypeEnum, choiceXmlPass);
                                break;

                            case "createQADReport_Exam"://クロス分析表・教科担任用資料（被験者別）
                                var QAD_E = new OutputReportCreator_QAD(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.TestFolderDict, this.AppDispName, this.Uploader, this.UploaderEntity);
                                returnVal = QAD_E.createQADReport_Exam(templateFilePath, outputFileDir, choiceXmlPass);
                                break;

                            case "createQSAReport_Test"://用紙間クロス分析表
                                var QSA_T = new OutputReportCreator_QSA(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.TestFolderDict, this.AppDispName, this.Uploader, this.UploaderEntity);
                                returnVal = QSA_T.createQSAReport_Test(templateFilePath, outputFileDir, this.DataUnitId, upTypeEnum, choiceXmlPass);
                                break;

                            case "createQSAReport_Exam"://用紙間クロス分析表
                                var QSA_E = new OutputReportCreator_QSA(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.TestFolderDict, this.AppDispName, this.Uploader, this.UploaderEntity);
                                returnVal = QSA_E.createQSAReport_Exam(templateFilePath, outputFileDir, choiceXmlPass);
                                break;

                            case "createNoAttendingReport_Test"://欠席者一覧・共通診断テストを受験しなかった生徒
                                var notAttending_T = new OutputReportCreator_NotAttending(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.TestFolderDict, this.AppDispName, this.Uploader, this.UploaderEntity);
                                // Neither not-attending entry point receives the choice XML path.
                                returnVal = notAttending_T.createNotAttendingReport_Test(templateFilePath, outputFileDir, this.DataUnitId, upTypeEnum);
                                break;

                            case "createNoAttendingReport_Exam"://欠席者一覧・教科担任用資料（被験者別）
                                var notAttending_E = new OutputReportCreator_NotAttending(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.TestFolderDict, this.AppDispName, this.Uploader, this.UploaderEntity);
                                returnVal = notAttending_E.createNotAttendingReport_Exam(templateFilePath, outputFileDir);
                                break;

                            case "createResultsOverview_Test"://成績概況表・共通診断テスト
                                var resultsOverview_T = new OutputReportCreator_ResultsOverview(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.TestFolderDict, this.AppDispName, this.Uploader, this.UploaderEntity);
                                returnVal = resultsOverview_T.createResultsOverview_Test(templateFilePath, outputFileDir, this.DataUnitId, upTypeEnum,choiceXmlPass);
                                break;

                            case "createResultsOverview_Exam"://成績概況表
                                var resultsOverview_E = new OutputReportCreator_ResultsOverview(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.TestFolderDict, this.AppDispName, this.Uploader, this.UploaderEntity);
                                returnVal = resultsOverview_E.createResultsOverview_Exam(templateFilePath, outputFileDir, choiceXmlPass);
                                break;

                            case "createResultsList_Test"://成績一覧表
                                var resultsList_T = new OutputReportCreator_ResultsList(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.TestFolderDict, this.AppDispName, this.Uploader, this.UploaderEntity);
                                returnVal = resultsList_T.createResultsList_Test(templateFilePath, outputFileDir, this.DataUnitId, upTypeEnum,choiceXmlPass);
                                break;

                            case "createResultsList_Exam":
                                var resultsList_E = new OutputReportCreator_ResultsList(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.TestFolderDict, this.AppDispName, this.Uploader, this.UploaderEntity);
                                returnVal = resultsList_E.createResultsList_Exam(templateFilePath, outputFileDir, choiceXmlPass);
                                break;

                            case "create_OverallResults_Score"://大学別成績概況表（得点）
                                // Score, rank and deviation all use the same builder class and
                                // differ only in the entry method. None of them receives the
                                // upload settings.
                                var overallResults_Score = new OutputReportCreator_OverallResults_Score(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo,this.resultDataFactory_All);
                                returnVal = overallResults_Score.createOverallResults_Score_Exam(templateFilePath, outputFileDir, this.DataUnitId,choiceXmlPass);
                                break;

                            case "create_OverallResults_Rank"://大学別成績概況表（順位）
                                var overallResults_Rank = new OutputReportCreator_OverallResults_Score(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.resultDataFactory_All);
                                returnVal = overallResults_Rank.createOverallResults_Rank_Exam(templateFilePath, outputFileDir, this.DataUnitId,choiceXmlPass);
                                break;

                            case "create_OverallResults_Deviation"://大学別成績概況表（偏差値）
                                var overallResults_Deviation = new OutputReportCreator_OverallResults_Score(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.dataUnitEntity, this.ExamineeDt, this.connectionString_Master, this.sheetInfoEntity, this.dbType_Master, this.directoryPathDictionary, this.connectionString_SheetInfo, this.dbType_SheetInfo, this.resultDataFactory_All);
                                returnVal = overallResults_Deviation.createOverallResults_Deviation_Exam(templateFilePath, outputFileDir, this.DataUnitId,choiceXmlPass);
                                break;

                            case "createScoringResultPDF_Test"://採点結果
                                // Built by this class itself, below.
                                returnVal = this.createScoringResultPDF_Test(outputFileDir, choiceXmlPass, loadingRingLocation);
                                break;
                        }
                    }
                    finally
                    {
                        // The check keeps Delete from running on a path that is already gone.
                        if (System.IO.File.Exists(InfileName))
                        {
                            System.IO.File.Delete(InfileName);
                        }
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// 採点結果
        /// </summary>
        /// <param name="outputFileDir"></param>
        /// <param name="xmlfilepath"></param>
        /// <returns></returns>
        private bool createScoringResultPDF_Test(string outputFileDir, string xmlfilepath, Point loadingRingLocation)
        {
            //返り値
            bool returnVal = false;

            //設定XMLファイルからPDF出力を行うかどうかを取得
            DataSet choiceDs = new DataSet();
            // The choice XML must contain the tables choiceCategoryOutPut,
            // ScoringResultBinarization, choiceTotalScoringFrameOutPut,
            // choiceCategoryScoringFrameOutPut and choicePrintOutput. Each Select below uses
            // First(), which throws InvalidOperationException when no row matches.
            choiceDs.ReadXml(xmlfilepath);

            //画像を保存するパス
            string saveImageDir = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("CurrentSaveDirectoryName", ""), this.DataUnitId.ToString());

            // A one-element array holding the data unit's "sheetType" option. It filters the sheet
            // info below and is passed on through First().
            string[] sheetTypes = { this.dataUnitEntity.GetOptionValue(this.DataUnitId, "sheetType") };

            //シートタイプ（科目）でフィルタリングしたinfoを取得
            SheetInfoEntity infoE_Test = SheetInfoEntity.CreateSheetInfoEntity(this.sheetInfoEntity.connectionString, CustomSettingDirectory.GetCustomSheetDirectoryPath(), sheetTypes, DBType.SQLite);

            // Only examinees returned here can appear in the output.
            List<long> ExamineeIdList = this.reportItemCreator.GetExamineeIdList_Attending();
            // Keeps ExamineeDt rows whose checkCol text equals "True" and whose NAMELISTID is
            // attending. For rows 1 (checked, attending), 2 (checked, absent) and 3 (unchecked,
            // attending) the result is [1]. Field<long> throws when the column does not hold a
            // long.
            List<long> namelistIdList = this.ExamineeDt.AsEnumerable().Where(r => r["checkCol"].ToString() == true.ToString() && ExamineeIdList.Contains(r.Field<long>("NAMELISTID")))
                .Select(r => r.Field<long>("NAMELISTID")).ToList();
            // With nobody selected it returns false before any folder is created.
            if (namelistIdList.Count == 0)
            {
                return returnVal;
            }

            if(upTypeEnum != ReportUploadDefs.uploadTypeEnum.none){
                // In any upload mode the list is rebuilt from AssociateDt rows that have a
                // non-empty メールアドレス_g. It then follows AssociateDt's order and repeats a
                // NAMELISTID that appears there in more than one row.
                namelistIdList = UploaderEntity.AssociateDt.AsEnumerable().Where(associate => namelistIdList.Contains(associate.Field<long>("NAMELISTID")) && associate.Field<string>("メールアドレス_g").Length > 0).Select(associate => associate.Field<long>("NAMELISTID")).ToList();
            }

            // The single-page PDFs are written to a 採点結果 subfolder of the output directory, which
            // is created when missing.
            string dir_ouput = Path.Combine(outputFileDir, "採点結果");
            if (!Directory.Exists(dir_ouput))
            {
                Directory.CreateDirectory(dir_ouput);
            }

            //分類項目ごと
            bool choiceCategory = false;
            // bool.Parse accepts only "True" or "False" in any letter case; any other checkCol
            // text throws FormatException.
            DataRow choiceRow_CCO = choiceDs.Tables["choiceCategoryOutPut"].Select("itemName = '分類項目別得点'").First();
            choiceCategory = bool.Parse(choiceRow_CCO["checkCol"].ToString());

            //濃度調整画像
            bool AdjustBinarization = true;
            DataRow choiceRow_SRB = choiceDs.Tables["ScoringResultBinarization"].Select("itemName = '濃度調整画像の設定を適用する'").First();
            // The initial true is always replaced by the parsed value.
            AdjustBinarization = bool.Parse(choiceRow_SRB["checkCol"].ToString());

            bool choiceTotalRow = false;
            DataRow choiceRow_TotalRow = choiceDs.Tables["choiceTotalScoringFrameOutPut"].Select("itemName = '合計得点の得点枠を出力する'").First();
            // Chooses whether the total-score frame is printed.
            choiceTotalRow = bool.Parse(choiceRow_TotalRow["checkCol"].ToString());

            bool choiceCategoryRow = false;
            DataRow choiceRow_CategoryRow = choiceDs.Tables["choiceCategoryScoringFrameOutPut"].Select("itemName = '分類項目別の得点枠を出力する'").First();
            // Chooses whether the per-category score frames are printed.
            choiceCategoryRow = bool.Parse(choiceRow_CategoryRow["checkCol"].ToString());

            // The flag only depends on an isPriderenTest option row existing for this data unit;
            // the option's value is not read.
            DataRow[] dataRowParentID = this.dataUnitEntity.OptionDt.AsEnumerable().Where(r => r[DataunitEntity.GetColumnName_OptionTable_ParentID()].ToString() == this.DataUnitId.ToString() && r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "isPriderenTest").ToArray();
            if (dataRowParentID.Length != 0)
            {
                isPrideren = true;
            }
            else
            {
                isPrideren = false;
            }

            // A test flagged as isPriderenTest always prints category scores, overriding the
            // user's 分類項目別得点 choice.
            if (isPrideren == true)
            {
                choiceCategory = true;
            }

            //PDFの出力と出力したファイルのパスリスト。１ファイルが１ページ
            List<string> outPutFileList;
            Dictionary<string, string> filePathDictionary;
            // Returns the paths of the page files it wrote, one page per file, and fills
            // filePathDictionary, which Merge needs later. The mark-value table is fetched here
            // and passed in.
            outPutFileList = OutputScoringResultPDF_notWindow(infoE_Test, this.connectionString_Master, this.connectionString_Master, this.DataUnitId, sheetTypes.First(), saveImageDir, this.reportItemCreator.GetTestMarkValueDataTable(this.DataUnitId), 
                dir_ouput, namelistIdList, loadingRingLocation, out filePathDictionary, choiceCategory, AdjustBinarization, choiceTotalRow, choiceCategoryRow,this.reportItemCreator.downloadDataEntity_GGLCLSRM, this.isFrameLess,this.isPrideren);

            //選択肢データ取得　印刷設定
            if (choiceDs.Tables["choicePrintOutput"].Rows[0]["checkCol"].ToString() == "True" || upTypeEnum != ReportUploadDefs.uploadTypeEnum.none)
            //印刷する設定
            {
                // Merging runs when choicePrintOutput's first row reads exactly "True" or when an
                // upload mode is set. If no page file was produced, the method returns false.
                if (outPutFileList.Count() > 0)
                {
                    //採点結果ファイルのファイルパス
                    string saitenFilePath = DataunitName + "_採点結果.pdf";
                    // Only the bare file name is normalized; the output directory is joined
                    // afterwards.
                    saitenFilePath = Normalization.ToSafetyNameWithoutBackQuart(saitenFilePath);
                    saitenFilePath = Path.Combine(outputFileDir, saitenFilePath);

                    //出力ファイルがロックされていないかチェック
                    try
                    {
                        // Opening for write detects a file held by another program. The
                        // IOException returns false before merging and leaves the page files in
                        // place. OpenWrite creates the file when it is absent, so an empty file
                        // exists until Merge writes it.
                        using (File.OpenWrite(saitenFilePath))
                        {

                        }
                    }
                    catch (IOException)
                    {
                        
                        return returnVal;
                    }

                    //結合する
                    PdfDealer.PdfDealer pdfDealer = new PdfDealer.PdfDealer();
                    // Combines the page files, in list order, into the single PDF at
                    // saitenFilePath.
                    pdfDealer.Merge(saitenFilePath, outPutFileList.ToArray(),filePathDictionary);

                    //全体アップロード
                    if(upTypeEnum == ReportUploadDefs.uploadTypeEnum.googleClassroom)
                    {
                        // This fixed id is passed to GetUploadFileTaskList with every Classroom
                        // upload from this method.
                        string fileId = "0";
                        string uploadDir = Path.Combine(outputFileDir, "_upload_採点結果PDF");
                        // CreateDirectory does nothing when the folder already exists, so no
                        // existence check is needed here.
                        Directory.CreateDirectory(uploadDir);
                        // The indexer throws KeyNotFoundException when the key is missing.
                        string testFolderPath = this.TestFolderDict["全体成績資料"];
                        // The Drive folder name is the test's startDate in year-month-day form,
                        // without leading zeros and marked with 年, 月 and 日, then a space and the
                        // test name. DateTime.Parse uses the current culture and throws
                        // FormatException on text it cannot read.
                        string parentId = Uploader.GetDriveFolderID(DateTime.Parse(this.reportItemCreator.GetTestPropertyValue(this.DataUnitId, "startDate")).ToString("yyyy年M月d日") + " " + reportItemCreator.GetTestName(this.DataUnitId) ,testFolderPath);
                        //ファイルをコピー
                        string filePath = Path.Combine(uploadDir, Path.GetFileName(saitenFilePath));
                        // File.Copy replaces a file of the same name already in the upload folder.
                        File.Copy(saitenFilePath, filePath, true);
                        // AddRange is used because the uploader returns a list of tasks for this
                        // one file.
                        this.UploadTaskList.AddRange(Uploader.GetUploadFileTaskList(filePath, parentId, fileId));

                    }else if(upTypeEnum == ReportUploadDefs.uploadTypeEnum.microsoftTeams){
                        //アップロードして配布予約をする。
                        //まずは指定場所にファイルをコピーする。
                        string uploadDir = Path.Combine(outputFileDir, "_upload_採点結果PDF");
                        if (!Directory.Exists(uploadDir))
                        {
                            Directory.CreateDirectory(uploadDir);
                        }
                        string filePath = Path.Combine(uploadDir, Path.GetFileName(saitenFilePath));
                        File.Copy(saitenFilePath, filePath, true);
                        // Adds one upload task per teacher submission row. Each sends the same
                        // copied file to that row's driveId and itemId under the same file name.
                        EnumerableRowCollection<DataRow> subList = this.UploaderEntity.getSubmissionDataRow_teacher();
                        foreach (DataRow submission in subList)
                        {
                            this.UploadTaskList.Add(Uploader.GetUploadFileTaskList_Teams(filePath, submission.Field<string>("driveId"), submission.Field<string>("itemId"), Path.GetFileName(filePath)));
                        }


                    }else
                    {
                        //全体アップロードでないならファイルを削除する。
                        foreach  (string file in outPutFileList)
                        {
                            // Without upload, the page files and their folder are removed so that
                            // only the merged PDF remains. In upload modes they are kept.
                            // Directory.Delete is not recursive and throws IOException if the
                            // folder still holds other files.
                            File.Delete(file);
                        }
                        if (Directory.Exists(dir_ouput))
                        {
                            Directory.Delete(dir_ouput);
                        }
                    }

                    // Success here means the merged file was written and any uploads were queued,
                    // not finished.
                    returnVal = true;
                }
            }
            //印刷設定でない
            else
            {
                if (outPutFileList.Count() > 0)
                {
                    // Without printing or upload no merged file is made; the page files stay in
                    // 採点結果 and their existence counts as success.
                    returnVal = true;
                }
            }

            if (this.UploadTaskList != null)
            {
                foreach (Task task in this.UploadTaskList)
                {
                    if (task.IsCompleted)
                    {

                    }
                }
            }
            

            // False when nothing was selected, nothing was produced, or the merged file was
            // locked.
            return returnVal;
        }
    }
}
