/*
 * Runs an external custom-report program like CustomReport1, but lets the report definition decide
 * whether to wait for it. OutputReport resolves the executable path, builds the arguments
 * (possibly writing temp files) and starts the program without a window. Only when
 * WaitForReporterAppExit returns true does it block until exit and check the exit code.
 */
using System;

using System.Diagnostics;
using global::Definition;
using System.Windows.Forms;
using System.Data;
using System.IO;


namespace CommonConfirmerBL.CustomReport
{
    public class CustomReport2 : IOutput
    {
        // データフォルダ修正画面で使う場合
        private CommaKunCustomReport customReport;

        private System.Data.DataTable yomitoriDataDt;

        // データフォルダ修正画面で使う場合
        private string customSettingDirectoryPath;
        
        private string defaultOutputFileName;
        private string defaultOutputFolderPath;

        private string yomitoriDataFolderPath;
        private ScannedDataEntity scannedDataEntity;
        private DataGridView yomitoriDGV;

        public CustomReport2(CommaKunCustomReport customReport, System.Data.DataTable yomitoriDataDt,
            string customSettingDirectoryPath, string defaultOutputFileName, string defautlOutputFolderPath,
            string yomitoriDataFolderPath, ScannedDataEntity scannedDataEntity, DataGridView yomitoriDGV)
        {
            this.customReport = customReport;
            this.yomitoriDataDt = yomitoriDataDt;
            this.customSettingDirectoryPath = customSettingDirectoryPath;
            this.defaultOutputFileName = defaultOutputFileName;
            this.defaultOutputFolderPath = defautlOutputFolderPath;
            this.yomitoriDataFolderPath = yomitoriDataFolderPath;
            this.scannedDataEntity = scannedDataEntity;
            this.yomitoriDGV = yomitoriDGV;
        }

        public void OutputReport()
        {
            // データリーダー実行ファイルパス取得
            string exeFilePath = ExecutableFilePathGetter.GetExecutableFilePath(customReport.CustomReportName, this.customReport.SettingDs, this.customSettingDirectoryPath);

            // A missing executable throws FileNotFoundException before any arguments or temp files
            // are produced.
            if (System.IO.File.Exists(exeFilePath) == true)
            {
                // データリーダー起動
                using (Process pro1 = new Process())
                {
                    pro1.StartInfo.FileName = exeFilePath;

                    pro1.StartInfo.Arguments = ArgumentStringCreator.CreateArguments(
                        customReport.SettingDs, yomitoriDataDt, defaultOutputFileName, defaultOutputFolderPath, yomitoriDataFolderPath, scannedDataEntity, yomitoriDGV);

                    pro1.StartInfo.CreateNoWindow = true;
                    // UseShellExecute must be false for CreateNoWindow to keep the program's
                    // window hidden.
                    pro1.StartInfo.UseShellExecute = false;
                    // When no wait is requested, leaving the using block disposes only this
                    // Process object. The started program keeps running on its own, and its exit
                    // code is not read anywhere in this method.
                    pro1.Start();

                    // リーダーの終了を待つ必要がある場合
                    if (customReport.WaitForReporterAppExit())
                    {
                        // 出力が終わるまで終了待機
                        pro1.WaitForExit();

                        // The accepted exit codes are 1, -1, -2 and 0, which adds -2 to the set
                        // CustomReport1 accepts. Any other value throws NotImplementedException.
                        switch (pro1.ExitCode)
                        {
                            case 1:
                                break;
                            case -1:
                                break;
                            case -2:
                                break;
                            case 0:
                                break;
                            default:
                                throw new NotImplementedException();
                        }
                    }
                }
            }
            else
            {
                throw new FileNotFoundException("カスタム出力実行ファイルが見つかりません。");
            }
        }

    }
}
