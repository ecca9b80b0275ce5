/*
 * Runs an external custom-report program and waits for it. The constructor only stores the report
 * definition, read data, paths and grid. OutputReport resolves the executable through
 * ExecutableFilePathGetter, builds its arguments with ArgumentStringCreator, starts it without a
 * window, blocks until it exits, and then checks the exit code.
 */
using System;

using System.Diagnostics;
using global::Definition;
using System.Windows.Forms;
using System.Data;
using System.IO;



namespace CommonConfirmerBL.CustomReport
{
    // ※CustomReport2に同じメソッドがあるため、修正するときはそちらにも修正を加えてください。
    // processを非同期起動にしているため、面倒でも同じメソッドを二つ持つことにした。
    public class CustomReport1 : IOutput
    {
        // データフォルダ修正画面で使う場合
        private CommaKunCustomReport customReport;

        private System.Data.DataTable yomitoriDataDt;

        // データフォルダ修正画面で使う場合
        private string customSettingDirectoryPath;

        private string defaultOutputFileName;
        private string defaultOutputFolderPath;

        /// <summary>
        /// This value is passed to ArgumentStringCreator in the position of the read-data folder
        /// path.
        /// </summary>
        private string yomitoriDataName;
        private ScannedDataEntity scannedDataEntity;

        private DataGridView yomitoriDGV;

        public CustomReport1(CommaKunCustomReport customReport, System.Data.DataTable yomitoriDataDt,
            string customSettingDirectoryPath, string defaultOutputFileName, string defautlOutputFolderPath,
            string yomitoriDataName, ScannedDataEntity scannedDataEntity, DataGridView yomitoriDGV)
        {
            this.customReport = customReport;
            this.yomitoriDataDt = yomitoriDataDt;
            this.customSettingDirectoryPath = customSettingDirectoryPath;
            this.defaultOutputFileName = defaultOutputFileName;
            this.defaultOutputFolderPath = defautlOutputFolderPath;
            this.yomitoriDataName = yomitoriDataName;
            this.scannedDataEntity = scannedDataEntity;
            this.yomitoriDGV = yomitoriDGV;
        }

        public void OutputReport()
        {
            // データリーダー実行ファイルパス取得
            string exeFilePath = ExecutableFilePathGetter.GetExecutableFilePath(customReport.CustomReportName, this.customReport.SettingDs, this.customSettingDirectoryPath);

            // A missing executable is reported as FileNotFoundException before any argument is
            // built, so no temp files are written in that case.
            if (System.IO.File.Exists(exeFilePath) == true)
            {
                // データリーダー起動
                using (Process pro1 = new Process())
                {
                    pro1.StartInfo.FileName = exeFilePath;

                    // Building the arguments may write temporary files, and it happens only once
                    // the executable is known to exist.
                    pro1.StartInfo.Arguments = ArgumentStringCreator.CreateArguments(
                        customReport.SettingDs, yomitoriDataDt, defaultOutputFileName, defaultOutputFolderPath, yomitoriDataName, scannedDataEntity, yomitoriDGV);

                    pro1.StartInfo.CreateNoWindow = true;
                    // CreateNoWindow only takes effect when UseShellExecute is false, so the two
                    // settings belong together.
                    pro1.StartInfo.UseShellExecute = false;
                    pro1.Start();

                    // 出力が終わるまで終了待機
                    pro1.WaitForExit();

                    // Exit codes 0, -1 and 1 are accepted with no further action. Any other code
                    // throws NotImplementedException after the program has already finished.
                    switch (pro1.ExitCode)
                    {
                        case 0:
                            break;
                        case -1:
                            break;
                        case 1:
                            break;
                        default:
                            throw new NotImplementedException();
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
