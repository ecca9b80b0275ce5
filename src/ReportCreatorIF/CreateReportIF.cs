/*
 * Static entry points for report creation: the folder helpers forward to TempDirectory, and
 * CreateReport uses the template folder's argument.xml to decide which report writers run for a
 * data unit and its children. When argument.xml exists, the rows of its outPutFileTypes table set
 * flags for exam-template output, per-unit output, or an in-process custom report run. After that,
 * an optional "before" exe runs, the units that have scanned data are checked, the chosen
 * OutputReport writers run, and a final report exe runs last. Without argument.xml, the before
 * exe, the per-unit output and the final exe run in the same order, with no flag step and no
 * up-front scan check. Both exe runs go through callReportCreatorExe, and outPutFileName carries
 * the name of the last report written into them.
 */
using System;
using Core;
using Definition;
using Definition.QuestionSetting;
using ReportCreatorBL;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Data;
using System.Linq;

namespace ReportCreatorIF
{

    /// <summary>
    /// 帳票を作成するクラスです。
    /// </summary>
    public class CreateReportIF
    {

        public List<string> outputFilePathList;

        /// <summary>
        /// Set only by a successful useOutPutCs run in CreateReport. Because it is static, every
        /// caller shares it and it keeps the latest exam name between calls until another run
        /// replaces it.
        /// </summary>
        public static string testName = "";

        #region 結果出力先フォルダ生成処理

        /// <summary>
        /// 作成用一時出力フォルダを生成します。
        /// </summary>
        /// <returns>作成用一時出力フォルダパス</returns>
        public static string CreateTempDirectory()
        {
            // This and the other folder helpers in this region forward straight to TempDirectory,
            // which decides the folder names, locations and cleanup.
            return TempDirectory.CreateTempDirectory();
        }

        /// <summary>
        /// 一括出力用作成用一時出力フォルダを生成します。
        /// </summary>
        /// <param name="zipFileName">一括出力zipファイル名（拡張子なし）</param>
        /// <returns>一括出力用作成用一時出力フォルダパス</returns>
        public static string CreateZipTempDirectory(string zipFileName)
        {
            return TempDirectory.CreateZipTempDirectory(zipFileName);
        }

        /// <summary>
        /// 出力用一時出力フォルダを生成します。
        /// </summary>
        /// <returns>出力用一時出力フォルダパス</returns>
        public static string CreateOutputTempDirectory()
        {
            return TempDirectory.CreateOutputTempDirectory();
        }

        /// <summary>
        /// 出力用一時出力フォルダを生成します。(精算対応)
        /// </summary>
        /// <returns>出力用一時出力フォルダパス</returns>
        public static string CreateOutputTempDirectory_Now()
        {
            return TempDirectory.CreateOutputTempDirectory_Now();
        }

        /// <summary>
        /// 出力用一時出力フォルダを削除します。(精算対応)
        /// </summary>
        public static void DeleteOutputTempDirectories()
        {
            TempDirectory.DeleteOutputTempDirectories();
        }

        public static void DirectoryCopy(string sourcePath, string destinationPath)
        {
            TempDirectory.DirectoryCopy(sourcePath, destinationPath);
        }

        #endregion

        /// <summary>
        /// 出力先ディレクトリを設定する
        /// </summary> 
        public static string SetOutputDirectory()
        {
            // Forwards to TempDirectory.SetOutputTempDirectory and returns the path it gives back.
            return TempDirectory.SetOutputTempDirectory();
        }

        /// <summary>
        /// 帳票を作成して、作成した帳票の出力先ディレクトリのパスを戻します。
        /// </summary>
        /// <param name="connectionString">接続文字列</param>
        /// <param name="parentId">親科目（アンケート）のdataunit_id</param>
        /// <param name="sheetInfoEntity">帳票構成のマスタ情報を保有しているクラス</param>
        /// <param name="dataUnitEntity">データユニットのマスタ情報を保有しているクラス</param>
        /// <param name="dbType">帳票構成マスタ</param>
        /// <param name="directoryPathDictionary">DataUnitIDとフォルダパスの対応付け情報</param>
        /// <param name="dataUnitId">帳票を作成するdataUnitのID</param>
        /// <param name="settingXMLFilePath">指定のargumentファイル</param>
        /// <param name="templateFileDir">テンプレートを格納するフォルダパス</param>
        /// <param name="connectionString_SheetInfo">帳票構成のマスタ接続文字列</param>
        /// <param name="dbType_SheetInfo">帳票構成のマスタのデータベースの種類</param>
        /// <param name="customSheetInfoDirectoryPath">カスタマイズ帳票情報ファイルディレクトリ</param>
        /// <param name="choiceXmlPass">追加帳票の選択情報ファイルパス</param>
        /// <param name="appDispName">外部出力先ディレクトリ名</param>
        /// <returns>true：帳票作成成功</returns>
        public static bool CreateReport(string connectionString, long parentId,
            SheetInfoEntity sheetInfoEntity, DataunitEntity dataUnitEntity, Core.BaseDAO.DBType dbType,
            Dictionary<long, string> directoryPathDictionary, long dataUnitId, string settingXMLFilePath, string templateFileDir, string connectionString_SheetInfo, Core.BaseDAO.DBType dbType_SheetInfo, string customSheetInfoDirectoryPath, string choiceXmlPass, string appDispName, GoogleApiCore.ReportUploader uploader, ReportUploadEntity uploaderEntity, Dictionary<String, string> TestFolderDict, Point loadingRingLocation, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, bool isFrameLess, string outputFileDir = "")
        {
            // Whether this file exists picks the branch: with it, flags from its outPutFileTypes
            // table steer the output; without it, only the per-unit reports and the exe steps run.
            // In the first branch this path also replaces the caller's settingXMLFilePath for the
            // final exe.
            string customArgXmlPath = Path.Combine(templateFileDir, "argument.xml");

            // ①出力ファイルタイプチェック
            bool CustomOutput = false;
            // With these defaults, an argument.xml that has no outPutFileTypes table, or no
            // recognised type, still gives per-unit output and no exam-template output.
            bool StanderdOutput = true;
            //①-1 出力ファイル名
            string outPutFileName = "";


            // 合成状態かどうか
            bool isComposited = false;

            List<string> list_output = new List<string>();
            // argument.xml　のー読み込み
            if (File.Exists(customArgXmlPath))
            {
                DataSet argDataSet = new DataSet();
                // ReadXml turns each repeated element into a table of the DataSet, which is how
                // outPutFileTypes becomes a table that can be looked up by name.
                argDataSet.ReadXml(customArgXmlPath);
                DataTable outPutFileTypusDT = new DataTable();

                #region 存在するテーブルを探す
                // Without this table the loop is skipped and the default flags above stand.
                if (argDataSet.Tables.Contains("outPutFileTypes"))
                {

                    outPutFileTypusDT = argDataSet.Tables["outPutFileTypes"];

                    // Rows are applied in order and each recognised type overwrites the flags, so
                    // the last row wins. For rows OutPutExam then OutPutBoth, both flags end true;
                    // for OutPutBoth then OutPutExam, only CustomOutput stays true.
                    for (int lop = 0; lop < outPutFileTypusDT.Rows.Count; lop++)
                    {
                        DataRow row = outPutFileTypusDT.Rows[lop];

                        //② - 1 ファイルタイプチェック

                        string fileType = row["outPutFileType"].ToString();

                        // A type string that matches no case leaves the flags as they were.
                        switch (fileType)
                        {
                            //試験帳票のみ出力
                            case "OutPutExam":
                                CustomOutput = true;
                                StanderdOutput = false;
                                break;

                            //CSV + 帳票の場合
                            case "OutPutBoth":
                                StanderdOutput = true;
                                CustomOutput = true;
                                break;

                            //カスタム帳票 プロセスが立ち上がる前に
                            case "useOutPutCs":
                                // カスタム帳票出力クラスのインスタンス生成
                                using (OutputReportCreator outPutReport = new OutputReportCreator(connectionString, dataUnitId, sheetInfoEntity, dbType, directoryPathDictionary, dataUnitId, connectionString_SheetInfo, dbType_SheetInfo, customSheetInfoDirectoryPath, parentId, dataUnitEntity, downloadDataEntity_GGLCLSRM, appDispName, uploader, uploaderEntity, TestFolderDict, isFrameLess))
                                {
                                    // The template name is fixed, and the CustomOutput step below
                                    // checks the same name. A false result from this run returns
                                    // false at once, so no exe and no per-unit output runs.
                                    string templateFile = Path.Combine(templateFileDir, "試験帳票テンプレート.xml");
                                    // 帳票出力
                                    isComposited = outPutReport.CreateReport(templateFile, templateFileDir, choiceXmlPass, loadingRingLocation, outputFileDir);
                                    //出力処理失敗時
                                    if (!isComposited)
                                    {
                                        //出力処理終了
                                        return isComposited;
                                    }
                                    testName = outPutReport.ExamName;
                                    outPutFileName = outPutReport.outPutFileName;

                                    //CSVは出力する=false
                                    StanderdOutput = false;
                                    //カスタム帳票出力=false
                                    CustomOutput = false;
                                }
                                // Both flags were cleared, so unless a later row sets them again,
                                // only the exe steps follow. Because isComposited is already true,
                                // the scan-count check below passes without any unit having scans.
                                break;

                        }
                    }
                }
                #endregion

                #region 定義域存在チェック
                // Runs the "before" exe when it is present. Its exit code is stored but never
                // compared, so it never changes what this method returns. outPutFileName here is
                // empty unless a useOutPutCs row set it.
                string argumentCsvPath = ReportCreatorBL.ReportCreatorExeManager.GetReportCreatorExeFilePathBefore(templateFileDir);
                if (File.Exists(argumentCsvPath))
                {
                    // ProcessStartInfo の引数を生成
                    AppExitCode exitCode = callReportCreatorExe(connectionString, parentId, sheetInfoEntity, dataUnitEntity, dbType, directoryPathDictionary, dataUnitId, settingXMLFilePath, templateFileDir, connectionString_SheetInfo, dbType_SheetInfo, customSheetInfoDirectoryPath, argumentCsvPath, outputFileDir, outPutFileName);
                }
                #endregion

                #region 出力処理

                //ユーザーが選択しているdataUnitIdとその子供を取得する。
                List<long> dataUnitIdList = new List<long>();
                // A type1 unit stands for its children, so the list holds the ids from
                // GetChildDataunitIdList_removeJikosaiten; any other type is handled as the single
                // selected id.
                if (dataUnitEntity.GetDataunitType(dataUnitId) == DataunitType.type1)
                {
                    dataUnitIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(dataUnitId, dataUnitEntity);
                }
                else
                {
                    dataUnitIdList.Add(dataUnitId);
                }


                // 選択したdataunitid及びその子孫のdataunitidに総件数あるかどうか
                for (int i = 0; i < dataUnitIdList.Count; i++)
                {
                    // Counts are always read as SQLite, whatever dbType the caller passed.
                    int totalCount = ScannedDataEntityUseDataUnit.GetReadCount(connectionString, dataUnitIdList[i], Core.BaseDAO.DBType.SQLite);

                    if (totalCount > 0)
                    {
                        // isComposited is only ever set to true, never reset. For children with
                        // counts 0, 0, 5, the loop stops at the third child, and the check below
                        // fails only when no unit has scans and no useOutPutCs run succeeded.
                        isComposited = true;
                        break;
                    }
                }
                // ②-1出力チェック Ｃｓｖ及びカスタム帳票の出力チェック
                if (!isComposited)
                {
                    //出力処理終了
                    return isComposited;
                }
                // Exam-template output runs once, for the selected dataUnitId and not for each
                // child. It is skipped without error when the template file is absent.
                if (CustomOutput)
                {
                    //② - 1 帳票テンプレートファイルの存在チェック
                    string reportTemplateFile = Path.Combine(templateFileDir, "試験帳票テンプレート.xml");

                    // テンプレートの存在チェック
                    if (File.Exists(reportTemplateFile))
                    {
                        // カスタム帳票出力クラスのインスタンス生成
                        using (OutputReport outPutReport = new OutputReport(connectionString, dataUnitId, sheetInfoEntity, dbType, directoryPathDictionary, dataUnitId, connectionString_SheetInfo, dbType_SheetInfo, customSheetInfoDirectoryPath, parentId, dataUnitEntity, downloadDataEntity_GGLCLSRM))
                        {
                            // 帳票出力
                            outPutReport.CreateReport(reportTemplateFile, templateFileDir, outputFileDir);
                            // Any per-unit output below overwrites this name, so the final exe
                            // receives the name of the last report written.
                            outPutFileName = outPutReport.outPutFileName;
                        }

                    }
                }

                // CSV出力処理
                if (StanderdOutput)
                {
                    for (int i = 0; i < dataUnitIdList.Count; i++)
                    {
                        // The count is read again for each unit because the earlier loop stopped
                        // at the first unit with scans. A unit is written only if it has scans and
                        // either a registered question setting or a 科目 option equal to 自己採点シート.
                        int totalCount = ScannedDataEntityUseDataUnit.GetReadCount(connectionString, dataUnitIdList[i], Core.BaseDAO.DBType.SQLite);

                        if (totalCount > 0)
                        {
                            // 総件数が存在するのと、設問設定が存在、もしくは、合成の有無が自己採点シートの場合
                            if (QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString, dataUnitIdList[i], Core.BaseDAO.DBType.SQLite) || "自己採点シート" == dataUnitEntity.GetOptionValue(dataUnitIdList[i], "科目").ToString())
                            {
                                // カスタム帳票出力クラスのインスタンス生成
                                using (OutputReport outPutReport = new OutputReport(connectionString, dataUnitIdList[i], sheetInfoEntity, dbType, directoryPathDictionary, dataUnitIdList[i], connectionString_SheetInfo, dbType_SheetInfo, customSheetInfoDirectoryPath, parentId, dataUnitEntity, downloadDataEntity_GGLCLSRM))
                                {
                                    // 帳票出力
                                    outPutReport.CreateReport(settingXMLFilePath, templateFileDir, outputFileDir);
                                    // After the loop this holds the name from the last unit
                                    // written, and that name goes to the final exe.
                                    outPutFileName = outPutReport.outPutFileName;
                                }
                            }
                        }
                    }
                }
                #endregion

                #region　exe帳票処理

                // Reassigned only after the per-unit output, which used the caller's path. From
                // here on, the final exe gets argument.xml instead.
                settingXMLFilePath = customArgXmlPath;
                // 存在チェック
                string reportExePath = ReportCreatorBL.ReportCreatorExeManager.GetReportCreatorExeFilePath(templateFileDir);
                // If the final exe is absent, the method returns true. If it runs, any exit code
                // other than success makes the method return false.
                if (File.Exists(reportExePath))
                {
                    // ProcessStartInfo の引数を生成
                    AppExitCode exitCode = AppExitCode.success;
                    exitCode = callReportCreatorExe(connectionString, parentId, sheetInfoEntity, dataUnitEntity, dbType, directoryPathDictionary, dataUnitId, settingXMLFilePath, templateFileDir, connectionString_SheetInfo, dbType_SheetInfo, customSheetInfoDirectoryPath, reportExePath, outputFileDir, outPutFileName);

                    if (exitCode != AppExitCode.success)
                    {
                        // 異常終了
                        return false;
                    }

                    else
                    {
                        // 正常終了
                        return true;
                    }
                }
                else
                {
                    //StandardReportCreatorExが存在しない場合は、正常系で返却
                    return true;
                }

                #endregion

            }
            //CSVベースのexeのみの出力処理 旧帳票
            else
            {
                #region クラス一覧・欠席者一覧（定義域）の出力処理
                // The same before-exe step as in the other branch; its exit code is not compared
                // here either.
                string argumentCsvPath = ReportCreatorBL.ReportCreatorExeManager.GetReportCreatorExeFilePathBefore(templateFileDir);
                if (File.Exists(argumentCsvPath))
                {
                    // ProcessStartInfo の引数を生成
                    AppExitCode exitCode = callReportCreatorExe(connectionString, parentId, sheetInfoEntity, dataUnitEntity, dbType, directoryPathDictionary, dataUnitId, settingXMLFilePath, templateFileDir, connectionString_SheetInfo, dbType_SheetInfo, customSheetInfoDirectoryPath, argumentCsvPath, outputFileDir, outPutFileName);
                }
                #endregion

                #region 総件数と譜面チェック
                // Unlike the argument.xml branch, this branch has no up-front scan check, so it
                // never returns false for missing scans, and it runs no exam-template output.
                List<long> dataUnitIdList = new List<long>();
                if (dataUnitEntity.GetDataunitType(dataUnitId) == DataunitType.type1)
                {
                    dataUnitIdList = dataUnitEntity.GetChildDataunitIdList_removeJikosaiten(dataUnitId, dataUnitEntity);
                }
                else
                {
                    dataUnitIdList.Add(dataUnitId);
                }
                for (int i = 0; i < dataUnitIdList.Count; i++)
                {
                    int totalCount = ScannedDataEntityUseDataUnit.GetReadCount(connectionString, dataUnitIdList[i], Core.BaseDAO.DBType.SQLite);

                    // Uses the same filter as the per-unit step above: scans plus a question
                    // setting, or the 自己採点シート option. settingXMLFilePath is still the caller's
                    // path here.
                    if (totalCount > 0)
                    {
                        // 総件数が存在するのと、設問設定が存在、もしくは、合成の有無が自己採点シートの場合
                        if (QuestionSettingEntity.CheckRegistedQuestionSetting(connectionString, dataUnitIdList[i], Core.BaseDAO.DBType.SQLite) || "自己採点シート" == dataUnitEntity.GetOptionValue(dataUnitIdList[i], "科目").ToString())
                        {
                            // カスタム帳票出力クラスのインスタンス生成
                            using (OutputReport outPutReport = new OutputReport(connectionString, dataUnitIdList[i], sheetInfoEntity, dbType, directoryPathDictionary, dataUnitIdList[i], connectionString_SheetInfo, dbType_SheetInfo, customSheetInfoDirectoryPath, parentId, dataUnitEntity, downloadDataEntity_GGLCLSRM))
                            {
                                // 帳票出力
                                outPutReport.CreateReport(settingXMLFilePath, templateFileDir, outputFileDir);
                                outPutFileName = outPutReport.outPutFileName;
                            }
                        }
                    }
                }
                #endregion

                #region 出力処理

                // 存在チェック
                string reportExePath = ReportCreatorBL.ReportCreatorExeManager.GetReportCreatorExeFilePath(templateFileDir);
                // The caller's settingXMLFilePath is passed on unchanged, since there is no
                // argument.xml to replace it. A missing exe falls through to return true.
                if (File.Exists(reportExePath))
                {
                    // ProcessStartInfo の引数を生成
                    AppExitCode exitCode = AppExitCode.success;
                    exitCode = callReportCreatorExe(connectionString, parentId, sheetInfoEntity, dataUnitEntity, dbType, directoryPathDictionary, dataUnitId, settingXMLFilePath, templateFileDir, connectionString_SheetInfo, dbType_SheetInfo, customSheetInfoDirectoryPath, reportExePath, outputFileDir, outPutFileName);

                    if (exitCode != AppExitCode.success)
                    {
                        // 異常終了
                        return false;
                    }
                }
                #endregion
            }

            // Reached only from the branch without argument.xml, after the final exe succeeded or
            // was absent; the other branch always returns inside itself.
            return true;
        }

        /// <summary>
        /// 設問情報登録済かどうか
        /// </summary>
        /// <param name="sheetInfoEntity"></param>
        /// <param name="dataunitID"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static Boolean getIsUsedAnswerSetting(SheetInfoEntity sheetInfoEntity, long dataunitID, string connectionString)
        {

            Boolean flg = true;
            // First() throws InvalidOperationException when GetSheetTypes yields nothing, so
            // sheetInfoEntity must hold at least one sheet type. Only the first sheet type is
            // used.
            string sheetType = sheetInfoEntity.GetSheetTypes().First().ToString();
            // The database type is fixed to SQLite here as well.
            QuestionSettingEntity settingGroup = new QuestionSettingEntity(connectionString, dataunitID, sheetInfoEntity, sheetType, Core.BaseDAO.DBType.SQLite);
            DataTable QuestionSettingDt = settingGroup.DisplayQuestionSettingDt;

            //表示対象が設定されていない場合
            if (QuestionSettingDt.Rows.Count == 0)
            {
                // Returns false only when the display table has no rows; a single row is enough to
                // make the result true.
                flg = false;
            }

            return flg;
        }

        /// <summary>
        /// 呼出先EXEを呼び出す
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="parentId"></param>
        /// <param name="sheetInfoEntity"></param>
        /// <param name="dataUnitEntity"></param>
        /// <param name="dbType"></param>
        /// <param name="directoryPathDictionary"></param>
        /// <param name="dataUnitId"></param>
        /// <param name="settingXMLFilePath"></param>
        /// <param name="templateFileDir"></param>
        /// <param name="connectionString_SheetInfo"></param>
        /// <param name="dbType_SheetInfo"></param>
        /// <param name="customSheetInfoDirectoryPath"></param>
        /// <param name="exePath"></param>
        /// <param name="outputFileDir"></param>
        /// <returns></returns>
        private static AppExitCode callReportCreatorExe(string connectionString, long parentId,
            SheetInfoEntity sheetInfoEntity, DataunitEntity dataUnitEntity, Core.BaseDAO.DBType dbType,
            Dictionary<long, string> directoryPathDictionary, long dataUnitId, string settingXMLFilePath, string templateFileDir, string connectionString_SheetInfo, Core.BaseDAO.DBType dbType_SheetInfo, string customSheetInfoDirectoryPath, string exePath, string outputFileDir = "", string outPutFileName = "")
        {
            // A new manager is made for each call. outputFileDir and outPutFileName default to
            // empty for callers that pass neither, such as the window display below.
            ReportCreatorExeManager manager = new ReportCreatorExeManager();
            return manager.Execute(connectionString, parentId, sheetInfoEntity, dataUnitEntity, dbType, directoryPathDictionary, dataUnitId, settingXMLFilePath, templateFileDir, connectionString_SheetInfo, dbType_SheetInfo, customSheetInfoDirectoryPath, exePath, outputFileDir, outPutFileName);
        }

        /// <summary>
        /// 選挙管理用帳票を生成する
        /// </summary> 
        public static bool CreateReport_ElectionManager(string outputFilePath, string dataUnitName, ElectionSettingEntity electionManagement, DataunitEntity dataUnitEntity, NamelistEntity namelistEntity, DataTable readDataTable, string LicenseCompanyName)
        {
            // Returns true whenever OutputExcelReport returns normally; any exception it throws
            // goes on to the caller.
            OutpuReport_ElectionManager.OutputExcelReport(outputFilePath, dataUnitName, electionManagement, dataUnitEntity, namelistEntity, readDataTable, LicenseCompanyName);
            return true;
        }

        /// <summary>
        /// 帳票設定情報があるかどうかを取得します
        /// </summary>
        /// <param name="reportDirectory">帳票フォルダパス</param>
        /// <returns></returns>
        public static bool CheckReportCreatorExeWindow(string reportDirectory)
        {
            //帳票作成EXEファイルパスの取得
            string exePath = ReportCreatorBL.ReportCreatorExeManager.GetReportCreatorExeFilePathWindow(reportDirectory);

            //存在チェック
            if (!File.Exists(exePath))
            {
                // The result is true exactly when the window exe file exists at the path built
                // from reportDirectory.
                return false;
            }

            return true;
        }

        /// <summary>
        /// 帳票作成情報ウィンドウ呼出処理
        /// </summary> 
        public static void DisplayCustomizeReportCreatorWindow(string connectionString, long parentId,
            SheetInfoEntity sheetInfoEntity, DataunitEntity dataUnitEntity, Core.BaseDAO.DBType dbType,
            Dictionary<long, string> directoryPathDictionary, long dataUnitId, string reportDirectory, string settingXMLFilePath, string connectionString_SheetInfo, Core.BaseDAO.DBType dbType_SheetInfo, string customSheetInfoDirectoryPath)
        {
            // 初期表示用Exeファイルパスを設定する
            string exePath = ReportCreatorBL.ReportCreatorExeManager.GetReportCreatorExeFilePathWindow(reportDirectory);
            // 帳票取込設定ファイル取得
            string argXmlFile = Path.Combine(reportDirectory, "argument.xml");
            // Exe実施
            AppExitCode exitCode = callReportCreatorExe(connectionString, parentId, sheetInfoEntity, dataUnitEntity, dbType, directoryPathDictionary, dataUnitId, argXmlFile, reportDirectory, connectionString_SheetInfo, dbType_SheetInfo, customSheetInfoDirectoryPath, exePath);
        }
    }
}
