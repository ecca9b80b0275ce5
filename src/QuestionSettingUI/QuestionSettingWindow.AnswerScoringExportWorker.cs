/*
 * Exports the answer and scoring settings of the owning window as a single zip file, and supplies
 * a helper that finds the DataGrid containing a cell. Export takes a DoWorkEventArgs, so it is
 * built to run as a background worker's DoWork handler, and it needs source and sfd set before it
 * starts. It builds a timestamped work folder and copies each page's answer-sheet image into it.
 * It gathers per-page kana parts, category names and angles, then has QuestionSettingManager write
 * a spreadsheet. The spreadsheet is renamed to .info and zipped with the images to the dialog's
 * path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using Definition;
using static Definition.Enums;
using Microsoft.Win32;
using Core;
using static Core.BaseDAO;
using static Core.CharacterRecognition;
using System.Windows.Controls;
using QuestionSettingIF;
using CommonXDAO;
using System.Windows.Media;
using DigiRakuFreeFormatIF;
using System.ComponentModel;

namespace QuestionSettingUI
{
    /// <summary>
    /// スキャン結果ウィンドウ
    /// </summary>
    public partial class QuestionSettingWindow : Window
    {
        private sealed partial class AnswerScoringExportWorker
        {
            /// <summary>出力元の画面と作業フォルダ</summary>
            internal AnswerScoringExportSource source;
            /// <summary>出力先を選んだダイアログ</summary>
            internal SaveFileDialog sfd;
            /// <summary>出力が済んだファイル名（未完了ならnull）</summary>
            internal string sFileName;

            /// <summary>
            /// 正解配点情報の出力処理
            /// </summary>
            internal void Export(object sender2, DoWorkEventArgs e2)
            {
                // With an empty setting, Path.Combine below yields the relative path "TEMP", so
                // the work folder lands under the process's current directory.
                string rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

                // 枠なしシートの使用有無
                DataRow[] frameLessOptionRows = source.window.dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()]
                    .AsEnumerable()
                    .Where(r => r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "isUsed_FrameLessSheet")
                    .ToArray();
                // Only the first matching option row counts, and any non-empty value turns
                // frameless mode on; nothing here sets it back to false, so a true from earlier
                // stays.
                if (frameLessOptionRows.Length != 0 && !string.IsNullOrEmpty(frameLessOptionRows[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString()))
                {
                    source.window.isFrameLess = true;
                }

                // Remembers the folder of the chosen zip path so later dialogs can start there.
                ConfigControler.SetUserConfigValue("OutputDirectoryPath", Path.GetDirectoryName(sfd.FileName));

                DataRow sheetRow = source.window.sheetInfoEntity.GetSheet(source.window.sheetType);
                long sheetId = sheetRow.Field<long>("ID");
                // The sheet type name becomes the image subfolder name, and so the folder name
                // inside the zip.
                string sheetTypeName = source.window.getSheetType(sheetId, source.window.getFreeFormat(sheetId));

                // 作業フォルダ作成
                source.sTempFolder = Path.Combine(rootSaveDirectoryPath, "TEMP");
                if (!Directory.Exists(source.sTempFolder))
                {
                    Directory.CreateDirectory(source.sTempFolder);
                }
                // The timestamp has one-second resolution, so two exports started in the same
                // second share one folder.
                source.sTempFolder = Path.Combine(source.sTempFolder, "exp_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                if (!Directory.Exists(source.sTempFolder))
                {
                    Directory.CreateDirectory(source.sTempFolder);
                }
                string imageFolder = Path.Combine(source.sTempFolder, sheetTypeName);
                if (!Directory.Exists(imageFolder))
                {
                    Directory.CreateDirectory(imageFolder);
                }

                // Stays -1 unless the sheet option questionNameType is exactly "1".
                int questionNameType = -1;
                string[] questionNameTypeOption = source.window.sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.Sheet, (int)sheetId, "questionNameType");
                if (questionNameTypeOption.Length != 0 && questionNameTypeOption[0] == "1")
                {
                    // The combo box belongs to the UI thread, so its SelectedIndex is read through
                    // the Dispatcher rather than directly from the worker thread.
                    questionNameType = (int)source.window.cmbQuestionNameType.Dispatcher.Invoke(new Func<int>(() => source.window.cmbQuestionNameType.SelectedIndex));
                }

                long sheetPageCount = source.window.getSheetPageCount();
                SortedDictionary<int, IEnumerable<DataRow>> partsByPage = new SortedDictionary<int, IEnumerable<DataRow>>();
                SortedDictionary<int, List<string>> categoryNamesByPage = new SortedDictionary<int, List<string>>();
                Dictionary<int, long> sheetAngles = new Dictionary<int, long>();

                // The loop index is zero-based and keys partsByPage and categoryNamesByPage, but
                // the window methods and sheetAngles use one-based page numbers: page 0 is read as
                // sheet page 1 and stored as partsByPage[0] and sheetAngles[1].
                for (int page = 0; page < sheetPageCount; page++)
                {
                    int sheetPageId = source.window.getSheetPageID(page + 1);
                    partsByPage.Add(page, source.window.sheetInfoEntity.GetPartsToTargetCategoryType(sheetPageId, MarkGroupType.kana));

                    DataRow[] markCategories = source.window.sheetInfoEntity.GetMarkCategories(sheetPageId);
                    List<string> categoryNames = new List<string>();
                    foreach (DataRow category in markCategories)
                    {
                        // Null entries are skipped, and only kana-group categories contribute
                        // display names.
                        if (category != null && category.Field<long>("markGroupType") == (long)MarkGroupType.kana)
                        {
                            categoryNames.Add(category.Field<string>("displayName"));
                        }
                    }
                    categoryNamesByPage.Add(page, categoryNames);

                    // 正解シート画像のコピー
                    string sourceImagePath = source.window.getImageSourceFilePathToTargetSheetPageNumber(page + 1);
                    string destImagePath = Path.Combine(imageFolder, Path.GetFileName(sourceImagePath));
                    // An empty source path means the page has no image, and the copy is skipped
                    // without error.
                    if (sourceImagePath != "")
                    {
                        // File.Copy without overwrite throws when the target exists, so a leftover
                        // copy is removed first.
                        if (File.Exists(destImagePath))
                        {
                            File.Delete(destImagePath);
                        }
                        if (File.Exists(sourceImagePath))
                        {
                            File.Copy(sourceImagePath, destImagePath);
                        }
                        else
                        {
                            // A missing answer-sheet image aborts the whole export, and the
                            // exception leaves the DoWork handler.
                            throw new Exception("正解シートが見つかりませんでした。ファイル名：" + Path.GetFileName(sourceImagePath));
                        }
                    }

                    DataRow sheetPageRow = source.window.sheetInfoEntity.GetSheetPage(sheetPageId);
                    long sheetAngle = sheetPageRow.Field<long>("sheetAngle");
                    sheetAngles[page + 1] = sheetAngle;
                }

                List<CharacterRecognitionSetting> characterRecognitionSettings;
                // The DAO is disposed as soon as the settings list has been read.
                using (CharacterRecognitionDAO dao = new CharacterRecognitionDAO(source.window.connectionString, DBType.SQLite))
                {
                    characterRecognitionSettings = dao.GetCharacterRecognitionSetting(source.window.parentId);
                }

                Dictionary<string, string> graderList = source.window.getGraderList();
                ScannedDataEntityUseDataUnit scannedData = new ScannedDataEntityUseDataUnit(source.window.connectionString, source.window.parentId, DBType.SQLite, true, source.window.isFrameLess, false);

                IEnumerable<DataRow> frameLessParts = null;
                if (source.window.isFrameLess)
                {
                    DataRow[] mapFrameLessParts = ((ScannedDataEntity)scannedData).GetMapFrameLessPartForFreeFormatTabEnum((long)FreeFormatTabEnum.CategoryRec, source.window.parentId);
                    if (mapFrameLessParts.Any())
                    {
                        // Each PartID is read through ToString and long.Parse, so a non-numeric
                        // value throws here.
                        IEnumerable<long> partIds = mapFrameLessParts.AsEnumerable().Select(x => long.Parse(x["PartID"].ToString()));
                        // frameLessParts stays null when the sheet is not frameless or no parts
                        // are mapped to the category-recognition tab.
                        frameLessParts = source.window.sheetInfoEntity.GetParts(partIds);
                    }
                }

                string excelPath = Path.Combine(source.sTempFolder, "正解配点情報.xlsx");
                string infoPath = Path.Combine(source.sTempFolder, "正解配点情報.info");
                // The entity is passed by ref, so the window's questionSettingEntity field is
                // whatever the manager leaves in it.
                QuestionSettingManager.OutputCorrectAllInfoFile(ref source.window.questionSettingEntity, scannedData, excelPath, questionNameType, partsByPage, categoryNamesByPage, characterRecognitionSettings, sheetAngles, graderList, frameLessParts);
                // File.Move throws if the target exists, so any old .info is deleted first;
                // deleting a missing file does not throw.
                File.Delete(infoPath);
                File.Move(excelPath, infoPath);

                // The zip holds the .info file and the whole image folder, compressed at the
                // highest level and using the shared ZIP_ENCODE_NAME encoding.
                ZipFileManager.ZipFileManager.SaveZip64Encoding(
                    new List<string>() { infoPath },
                    new List<string>() { imageFolder },
                    sfd.FileName,
                    ZIP_ENCODE_NAME,
                    "",
                    ZipFileManager.ZipFileManager.CompLevel.Level9);

                // Set only after the zip is written, so a null sFileName means the export did not
                // finish.
                sFileName = sfd.FileName;
            }
        }

        /// <summary>
        /// 正解配点情報出力の対象画面と作業フォルダ
        /// </summary>
        private sealed class AnswerScoringExportSource
        {
            /// <summary>
            /// Shared with the window: Export reads its data and may set its isFrameLess flag.
            /// </summary>
            internal QuestionSettingWindow window;
            /// <summary>
            /// Filled in by Export and ends up as root/TEMP/exp_timestamp.
            /// </summary>
            internal string sTempFolder;
        }

        /// <summary>
        /// コントロール状態
        /// </summary>
        private enum ControlType
        {
            VisibleTrue,
            VisibleFalse,
            EnableTrue,
            EnableFale,
            WriteType
        }
    }

    /// <summary>
    /// セルテンプレートセレクタ
    /// </summary>
    public class CustomCellTemplateSelectorBase : DataTemplateSelector
    {
        // 親のデータグリッドを取得
        protected DataGrid GetDataGrid(DependencyObject container)
        {
            DataGrid dataGrid = null;
            // Checks the container itself first, then each visual parent in turn, and returns null
            // when no ancestor is a DataGrid.
            for (var i = container; i != null; i = VisualTreeHelper.GetParent(i))
            {
                dataGrid = i as DataGrid;
                if (dataGrid != null)
                {
                    break;
                }
            }
            return dataGrid;
        }
    }
}
