/*
 * Static entry points that the confirmation screens use without holding a CommonConfirmerIF:
 * reading settings, image paths and angles, CSV and Excel export, custom reports and their
 * buttons. Simple calls are passed to CommonConfirmerMethods or Output. The export methods add the
 * user interaction: they choose a destination through a dialog, run the export inside a modal
 * FormLoadingRing, and return the folder written to, or null when the user cancels. Custom reports
 * are built from the settings found for a report name, and the report class used depends on the
 * settings version.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonConfirmerBL;
using CommonConfirmerBL.CustomReport;
using Core;
using static Core.BaseDAO;
using Definition;
using static Definition.Enums;

namespace CommonConfirmerIF
{
    public class CommonConfirmerMethodsIF
    {
        #region CommonCofirmerにIFクラスとして提供
        public static ReadSettingEntity CreateReadSettingEntity(string connectionString, DBType targetDbType)
        {
            return CommonConfirmerMethods.CreateReadSettingEntity(connectionString, targetDbType);
        }

        public static DataRow[] GetImageFiles(int sheetOrderNumber, ScannedDataEntity scannedDataEntity)
        {
            return CommonConfirmerMethods.GetImageFiles(sheetOrderNumber, scannedDataEntity);
        }

        public static string GetSheetImageFilePath(DataRow imageFile, string currentSaveFileDirectory, ScannedDataEntity scannedDataEntity, SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator)
        {
            return CommonConfirmerMethods.GetSheetImageFilePath(imageFile, currentSaveFileDirectory, scannedDataEntity, sheetSaveDirectoryPathCreator);
        }

        public static int GetSheetImageAngle(DataRow imageFile, ScannedDataEntity scannedDataEntity)
        {
            return CommonConfirmerMethods.GetSheetImageAngle(imageFile, scannedDataEntity);
        }

        /// <summary>
        /// Writes the table to outputFilePath as delimited text. The delimiter defaults to a comma.
        /// </summary>
        public static void OutputCSV(string outputFilePath, DataTable dTable, string delimiter = ",")
        {
            Output.OutputCSV(outputFilePath, dTable, delimiter);
        }

        public static void Export(string outputFilePath, DataTable dTable, string mappingFilePath)
        {
            // A mapping-only export: no template path is given (null) and the final flag is false.
            Output.Export(mappingFilePath, outputFilePath, dTable, (string)null, false);
        }

        /// <summary>
        /// Returns where the output went, or null if the user cancels the dialog. With more than
        /// one report template for the sheet types in use, the user picks a folder. A new subfolder
        /// is then created and one file is written per template, named after the template file. For
        /// example, three templates produce three files in that subfolder. With one template, or
        /// none, a save-file dialog chooses a single file instead.
        /// </summary>
        public static string Export(Form owner, string defaultOutputDirectoryPath, string defaultOutputFileName, DataTable dTable, string mappingFilePath, string readDataFolderPath, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, IEnumerable<string> useSheetTypes, bool _insertRowNumber = false)
        {
            var templateFilePath = Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "CustomSetting", "template");

            IEnumerable<string> templateFilePaths = CommonConfirmerMethods.GetReportTemplateFilePath(useSheetTypes);

            // The Count() of the template paths decides between a folder (several outputs) and a
            // single file.
            if (1 < templateFilePaths.Count())
            {
                //シート種類複数
                FolderBrowserDialog dialog = new FolderBrowserDialog();

                // Opens at the suggested folder if it exists, otherwise on the desktop, so the
                // dialog never starts at a missing path.
                if (Directory.Exists(defaultOutputDirectoryPath))
                {
                    dialog.SelectedPath = defaultOutputDirectoryPath;
                }
                else
                {
                    dialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

                if (dialog.ShowDialog(owner) == DialogResult.OK)
                {
                    // 出力フォルダのパスを作る
                    var outputFolderPath = Path.Combine(dialog.SelectedPath, DateTime.Now.ToString("yyyyMMdd_HHmmss"));

                    FileControler fileControler = new FileControler();
                    // The path returned by CreateFolder replaces the planned one. It is used both
                    // for the template outputs and as the return value.
                    outputFolderPath = fileControler.CreateFolder(outputFolderPath);

                    // Each template is written to a file of the same name inside outputFolderPath.
                    // ShowDialog blocks until the export delegate has finished.
                    using (var loadingRing = new FormLoadingRing(
                          (sender2, e2) => { foreach (var templatePath in templateFilePaths) { Output.Export(mappingFilePath, readDataFolderPath, scannedDataEntity, sheetInfoEntity, Path.Combine(outputFolderPath, Path.GetFileName(templatePath)), dTable, templatePath, _insertRowNumber); } },
                           null
                            ))
                    {
                        loadingRing.ShowDialog(owner);
                    }

                    // Returns the created subfolder rather than the folder the user chose.
                    return outputFolderPath;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // Single-output branch. The filter lists Excel and CSV first, and the file name
                // chosen here is passed unchanged to the exporter.
                var dialog = new SaveFileDialog();
                dialog.Filter = "Excelファイル (*.xlsx;*.xls)|*.xlsx;*.xls" + "|CSVファイル (*.csv)|*.csv" + "|すべてのファイル (*.*)|*.*";
                dialog.FileName = defaultOutputFileName;
                dialog.InitialDirectory = defaultOutputDirectoryPath;

                if (dialog.ShowDialog(owner) == DialogResult.OK)
                {
                    using (var loadingRing = new FormLoadingRing(
                  (sender2, e2) => { Output.Export(mappingFilePath, readDataFolderPath, scannedDataEntity, sheetInfoEntity, dialog.FileName, dTable, templateFilePaths.FirstOrDefault(), _insertRowNumber); },
                   null
                    ))
                    {
                        loadingRing.ShowDialog(owner);
                    }

                    // Returns the folder that contains the saved file, not the file path itself.
                    return Path.GetDirectoryName(dialog.FileName);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Shows an information message and stops when the read data table has no rows. Otherwise
        /// it builds the reporter for reportName and has it write the report. Any exception from
        /// building the reporter reaches the caller.
        /// </summary>
        public static void OutputCustomReport(string reportName,
                                                     SheetInfoEntity sheetInfoEntity, IEnumerable<string> useSheetTypes,
                                                     DataTable yomitoriDataDt, string customSettingDirectoryPath, IWin32Window owner,
                                                     string defaultOutputFileName, string defaultOutputFolderPath, string yomitoriDataFolderPath,
                                                     ScannedDataEntity scannedDataEntity, DataGridView yomitoriDGV)
        {
            if (yomitoriDataDt.Rows.Count < 1)
            {
                MessageBox.Show(owner, "出力するデータがありません", "カンマくん3", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                return;
            }
            //出力処理
            var customReporter = createCustomReporter(reportName, yomitoriDataDt, customSettingDirectoryPath, defaultOutputFileName, defaultOutputFolderPath, yomitoriDataFolderPath, scannedDataEntity, yomitoriDGV);

            customReporter.OutputReport();
        }

        /// <summary>
        /// 出力インスタンス作成
        /// </summary>
        /// <returns></returns>
        private static IOutput createCustomReporter(string reportName, DataTable yomitoriDataDt, string customSettingDirectoryPath, string defaultOutputFileName, string defaultOutputFolderPath, string yomitoriDataFolderPath, ScannedDataEntity scannedDataEntity, DataGridView yomitoriDGV)
        {
            var customReport = new CommaKunCustomReport(customSettingDirectoryPath, reportName);

            // The version comes from the report's settings files. Version 1 selects CustomReport1
            // and version 2 selects CustomReport2. Any other version throws
            // ArgumentOutOfRangeException, so an unsupported settings file stops the report before
            // anything is written.
            switch (customReport.SettingVersion)
            {
                case 1:
                    return new CustomReport1(customReport, yomitoriDataDt, customSettingDirectoryPath, defaultOutputFileName, defaultOutputFolderPath, yomitoriDataFolderPath, scannedDataEntity, yomitoriDGV);

                case 2:
                    return new CustomReport2(customReport, yomitoriDataDt, customSettingDirectoryPath, defaultOutputFileName, defaultOutputFolderPath, yomitoriDataFolderPath, scannedDataEntity, yomitoriDGV);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// カスタム帳票ボタンを作成する。
        /// </summary>
        /// <returns></returns>
        public static List<Button> CreateCustomReportButtons(SheetInfoEntity sheetInfoEntity, IEnumerable<string> useSheetTypes, EventHandler btnClickEvent, Button sourceButton)
        {
            var btnList = new List<Button>();

            if (sheetInfoEntity == null || useSheetTypes == null)
            {
                return btnList;
            }

            //配置する各カスタム出力ボタンを作成
            var reportNames = CommonConfirmerMethods.GetCustomReports(sheetInfoEntity, useSheetTypes);

            if (reportNames == null)
            {
                return btnList;
            }

            for(int i=0;i<reportNames.Length;i++)
            {
                var reportname = reportNames[i];
                Button newBtn = new Button();

                // Name and Text are both set to the report name. Since a clicked button is passed
                // as sender, the shared click handler can read the report name from it.
                newBtn.Name = reportname;
                newBtn.Click += new EventHandler(btnClickEvent);
                newBtn.Text = reportname;

                // Size and visual style are copied from sourceButton so that every report button
                // looks like the template button. Their position is not set here.
                newBtn.Size = sourceButton.Size;
                // Tab order starts at 100 and follows the report order. For example, the third
                // report (i = 2) gets TabIndex 102.
                newBtn.TabIndex = 100 + i;
                newBtn.UseVisualStyleBackColor = sourceButton.UseVisualStyleBackColor;

                btnList.Add(newBtn);
            }
            return btnList;
        }

        /// <summary>
        /// A single-file variant of Export for free comments. The default file name gets the suffix
        /// "_自由記述", the filter offers Excel only, and the first report template (or null) is passed
        /// to Output.freeCommentExport. It returns the saved file's folder, or null if the dialog
        /// is cancelled.
        /// </summary>
        public static string freeCommentExport(Form owner, string defaultOutputDirectoryPath, string defaultOutputFileName
                                              , DataTable dTable, string mappingFilePath, string readDataFolderPath, ScannedDataEntity scannedDataEntity
                                              , SheetInfoEntity sheetInfoEntity, IEnumerable<string> useSheetTypes, bool _insertRowNumber = false)
        {
            IEnumerable<string> templateFilePaths = CommonConfirmerMethods.GetReportTemplateFilePath(useSheetTypes);

            var dialog = new SaveFileDialog();
            dialog.Filter = "Excelファイル (*.xlsx;*.xls)|*.xlsx;*.xls" + "|すべてのファイル (*.*)|*.*";
            dialog.FileName = defaultOutputFileName + "_自由記述";
            dialog.InitialDirectory = defaultOutputDirectoryPath;

            if (dialog.ShowDialog(owner) == DialogResult.OK)
            {
                using (var loadingRing = new FormLoadingRing(
              (sender2, e2) => { Output.freeCommentExport(mappingFilePath, readDataFolderPath, scannedDataEntity, sheetInfoEntity, dialog.FileName, dTable, templateFilePaths.FirstOrDefault(), _insertRowNumber); },
               null
                ))
                {
                    loadingRing.ShowDialog(owner);
                }

                return Path.GetDirectoryName(dialog.FileName);
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
