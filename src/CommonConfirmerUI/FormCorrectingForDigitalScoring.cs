/*
 * Turns the correction screen into the scoring screen opened from digital scoring. The constructor
 * builds a Classroom or a plain scoring confirmer inside the loading ring, then calls SetGrid.
 * Double-clicking a column of a hand-scored question opens FormHandWritingScoring for every sheet
 * of that column, and from there the user can move to neighbouring columns of the same kind. Other
 * columns open the scoring correction form, after which namelist additions, names and scores are
 * applied. Commit saves the scanned data, the namelist and the ink files, and the temporary ink
 * files are cleared when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonConfirmerIF;
using Core;
using Definition;
using DigiRakuIF;
using DigiRakuUI;
using DigitalScoring;
using static Core.BaseDAO;
using static Definition.Enums;

namespace CommonConfirmerUI
{
    /// <summary>
    /// 採点用の確認修正画面（デジタル採点のメイン画面から）。名簿と問題設定をもとに氏名と得点を表示し、
    /// セルの修正で得点を計算し直す。修正フォームで「名簿に追加」を選んだ受験者は名簿に加え、確定で名簿も保存する。
    /// </summary>
    public class FormCorrectingForDigitalScoring : FormCorrecting
    {
        /// <summary>
        /// trueなら、表示したときに最初の未採点のセルを開いて採点を始める。
        /// </summary>
        public bool StartScoringWithLoad { get; set; }

        /// <summary>
        /// Typed access to commonConfirmerIF. The cast throws InvalidCastException if the confirmer
        /// is not a ScoringConfirmerIF.
        /// </summary>
        protected ScoringConfirmerIF ScoringConfirmer => (ScoringConfirmerIF)commonConfirmerIF;

        /// <summary>
        /// Identifies the data unit for the monochrome image setting, the scoring tags and the
        /// character recognition settings.
        /// </summary>
        private readonly long dataUnitId;
        private readonly bool isDigiRakuQuestionnaire;

        /// <summary>
        /// 手書き採点画面の書き込み（一時フォルダに置かれ、確定で保存する）と、解答欄のモノクロ画像の使用。
        /// </summary>
        private InkImagePathGetterIF inkImagePathGetter;
        /// <summary>
        /// Made on the first hand-scoring screen and reused for every later one.
        /// </summary>
        private UseMonochromeImageEntity useMonochromeImageEntity;

        /// <summary>
        /// No base call is written, so the parameterless FormCorrecting constructor runs first and
        /// pnlTop already exists when the version image is added.
        /// </summary>
        public FormCorrectingForDigitalScoring(long dataUnitId, string testName, string connStringScannedData, string connStringSheetInfo,
            string connStringReadSetting, string customSheetDirectoryPath, string[] sheetTypes, string currentSaveDirectoryPath,
            List<long> examDataunitIds, DBType scannedDataDBType, DBType sheetInfoDBType, long namelistParentId,
            string connStringNameList, string connStringQuestionSetting, DBType dbType, bool isVisibleStudentInfo,
            DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, Bitmap versionImage, bool isDigiRakuQuestionnaire, bool isFrameLess)
        {
            this.currentSaveDirectoryPath = currentSaveDirectoryPath;
            this.dataUnitId = dataUnitId;
            this.isDigiRakuQuestionnaire = isDigiRakuQuestionnaire;
            this.Text = "データ確認・修正 - " + testName;
            // 受験者情報を表示しない設定なら、修正フォームの画像で受験者情報を隠す
            this.hiddenExamineeDataStr = (!isVisibleStudentInfo).ToString();
            if (versionImage != null)
            {
                pnlTop.Controls.Add(new PictureBox { Image = versionImage, SizeMode = PictureBoxSizeMode.AutoSize });
            }

            using (var r = new FormLoadingRing((sender, e) =>
            {
                var scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, dataUnitId, scannedDataDBType, true, isFrameLess, false);
                var sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(connStringSheetInfo, customSheetDirectoryPath, sheetTypes, sheetInfoDBType);
                // Google Classroomの名簿を使うテストなら、その名簿で確認する
                if (downloadDataEntity_GGLCLSRM != null)
                {
                    // Only the Classroom confirmer is given the download data; the plain one takes
                    // the same other arguments.
                    commonConfirmerIF = new ScoringConfirmerGCR_IF(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, dataUnitId, namelistParentId,
                        connStringNameList, connStringQuestionSetting, dbType, examDataunitIds, isDigiRakuQuestionnaire, downloadDataEntity_GGLCLSRM);
                }
                else
                {
                    commonConfirmerIF = new ScoringConfirmerIF(currentSaveDirectoryPath, scannedDataEntity, sheetInfoEntity, sheetTypes, dataUnitId, namelistParentId,
                        connStringNameList, connStringQuestionSetting, dbType, examDataunitIds, isDigiRakuQuestionnaire);
                }
            }))
            {
                r.ShowDialog();
            }
            SetGrid();
            // StartScoringWithLoad is read when the form is first shown, so it can be set after
            // construction and before Show.
            this.Shown += (sender, e) =>
            {
                if (StartScoringWithLoad) StartScoring();
            };
            // 確定しなかった手書きの書き込みは捨てる（確定ではその前に保存する）
            this.FormClosed += (sender, e) => inkImagePathGetter?.DeleteTempFiles();
        }

        /// <summary>
        /// 記述式（手書き）の設問の列は、修正フォームでなく手書き採点画面で全受験者の解答欄をまとめて採点する。
        /// 画面の「次へ」「前へ」で隣の記述式の設問に移る。
        /// </summary>
        protected override DialogResult ShowFormCorrectCellValue(int sheetOrderNumber, string columnName)
        {
            // Hand-scored columns are those that have a question setting whose scoring type is in
            // HandWritingScoringTypes, kept in table column order. That order decides what Next
            // and Previous move to. A column outside the list opens the normal correction form.
            List<string> columns = SourceTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName)
                .Where(c => ScoringConfirmer.isExistQuestionSetting(c) && HandWritingScoringTypes.Contains(ScoringConfirmer.GetScoringType(c))).ToList();
            int index = columns.IndexOf(columnName);
            if (index < 0) return base.ShowFormCorrectCellValue(sheetOrderNumber, columnName);
            // Example: with columns [Q3, Q5, Q6], a click on Q5 starts at index 1. Next opens Q6
            // (index 2), and another Next gives 3, which ends the loop. Previous from Q3 gives -1
            // and also ends it, as does any other action.
            while (index >= 0 && index < columns.Count)
            {
                var nextAction = ShowFormHandWritingScoring(columns[index]);
                index = nextAction == FormHandWritingScoring.NextActionEnum.GoNextQuestion ? index + 1
                    : nextAction == FormHandWritingScoring.NextActionEnum.GoPrevQuestion ? index - 1 : -1;
            }
            // Returns OK without the base's OnCellCorrected, because ShowFormHandWritingScoring
            // has already updated the cells, scores and errors itself.
            return DialogResult.OK;
        }

        /// <summary>
        /// 手書き採点画面が採点結果（ScoresStr）を作れる採点の方式。
        /// </summary>
        private static readonly Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum[] HandWritingScoringTypes =
        {
            Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser,
            Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring,
            Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord,
        };

        /// <summary>
        /// 設問の列の受験者ごとの解答欄（画像、書き込みファイル、受験者、セルの値）で手書き採点画面を開き、
        /// 閉じたら変わったセルを修正して得点を計算し直す。
        /// </summary>
        private FormHandWritingScoring.NextActionEnum ShowFormHandWritingScoring(string columnName)
        {
            var scannedDataEntity = commonConfirmerIF.GetScannedDataEntity();
            // RowState is checked first because a deleted row's values cannot be read. Answer or
            // allocation rows (isAnswerOrAllocation true) and sheets with no image for this column
            // are left out; DBNull or false counts as an examinee row.
            List<DataRow> rows = SourceTable.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && !(r["isAnswerOrAllocation"] is bool b && b)
                && scannedDataEntity.GetImageFileRow(Convert.ToInt32(r["sheetOrderNumber"]), columnName) != null).ToList();
            // None ends the question loop in ShowFormCorrectCellValue.
            if (rows.Count == 0) return FormHandWritingScoring.NextActionEnum.None;
            if (useMonochromeImageEntity == null) useMonochromeImageEntity = new UseMonochromeImageEntity(scannedDataEntity.GetConnectionString(), dataUnitId);
            // The lambda overwrites angle for each sheet, and ToList runs it at once. So angle
            // ends as the value from the last sheet and is used for the whole screen.
            int angle = 0;
            List<SheetImageInfo> answers = rows.Select(r => GetAnswerAreaImageInfo(scannedDataEntity.GetImageFileRow(Convert.ToInt32(r["sheetOrderNumber"]), columnName),
                columnName, Convert.ToInt32(r["sheetOrderNumber"]), out angle)).ToList();
            // answers[0] exists because rows is not empty. The getter works in the first answer
            // image's folder, and DeleteTempFiles right after creation clears any temp ink files
            // already there.
            if (inkImagePathGetter == null)
            {
                inkImagePathGetter = new InkImagePathGetterIF(Path.GetDirectoryName(answers[0].FilePath));
                inkImagePathGetter.DeleteTempFiles();
            }
            // The scores before the screen, kept by row so that only changed rows are written
            // back.
            List<string> before = rows.Select(r => r[columnName].ToString()).ToList();
            bool hidden = hiddenExamineeDataStr == true.ToString();
            // Each student line joins, with spaces, those key columns and the 氏名 column that exist
            // in the table. When hidden, every line is empty.
            IList<string> keyColumns = ScoringConfirmer.GetKeyColumnDisplayNames();
            DataRow correctAnswerFile = ((ScannedDataEntityUseDataUnit)scannedDataEntity).GetCorrectAnswerImageFileName(columnName);
            var scoringTag = new ScoringTagIF(scannedDataEntity.GetConnectionString(), columnName, Definition.License.License.GetLicense().SerialNumber, dataUnitId);
            CharacterRecognition.CharacterRecognitionSetting recognition;
            // The recognition type is None when the data unit has no setting for this question
            // name.
            using (var dao = new CommonXDAO.CharacterRecognitionDAO(scannedDataEntity.GetConnectionString(), DBType.SQLite))
            {
                recognition = dao.GetCharacterRecognitionSetting(dataUnitId).FirstOrDefault(s => s.QuestionName == columnName);
            }
            // useAutoSave is true only when the user setting UseAutoSave parses as true; a missing
            // or other value gives false.
            bool useAutoSave;
            var form = new FormHandWritingScoring(ScoringConfirmer.GetDecisionSymbol_Correct(columnName), ScoringConfirmer.GetDecisionSymbol_Partial(columnName),
                ScoringConfirmer.GetDecisionSymbol_Incorrect(columnName), ScoringConfirmer.GetScoringType(columnName), scoringTag, isDigiRakuQuestionnaire, null,
                recognition == null ? CharacterRecognition.CharacterRecognitionTypeEnum.None : recognition.CharacterRecognitionType)
            {
                questionName = columnName,
                Allotment = ScoringConfirmer.GetDecisionTypeScore_Correct(columnName),
                AllotmentPartial = ScoringConfirmer.GetDecisionTypeScore_Partial(columnName),
                ImageInfoAnswer = answers,
                ImageFilePathAnswer = answers.Select(a => a.FilePath).ToList(),
                partRects = answers.Select(a => a.Rect_mm).ToList(),
                StrokesFilePaths = answers.Select(a => Path.Combine(Path.GetDirectoryName(a.FilePath), StrokeFileNameManager.GetFileName(a.FilePath))).ToList(),
                StudentInfoList = rows.Select(r => hidden ? "" : string.Join(" ", keyColumns.Concat(new[] { ScoringConfirmerIF.GetShimeiColumnName() })
                    .Where(c => SourceTable.Columns.Contains(c)).Select(c => r[c].ToString()))).ToList(),
                ScoresStr = before,
                ImageInfoCorrectAnswer = correctAnswerFile == null ? null : GetAnswerAreaImageInfo(correctAnswerFile, columnName, 0, out _),
                rotateAngle = (RotateEnum)(angle == 270 ? -90 : angle),
                commonConfirmerIF = commonConfirmerIF,
                sourceDataTable = SourceTable,
                scannedDataEntity = scannedDataEntity,
                useMonochromeImageEntity = useMonochromeImageEntity,
                inkImagePathGetter = inkImagePathGetter,
                useAutoSave = bool.TryParse(ConfigControler.GetUserConfigValue("UseAutoSave", ""), out useAutoSave) && useAutoSave,
            };
            // The hand-scoring screen is a WPF window, so this form's handle is set as its owner
            // through WindowInteropHelper, keeping it above this form while it is modal.
            new System.Windows.Interop.WindowInteropHelper(form).Owner = this.Handle;
            form.ShowDialog();

            // 閉じ方によらず、画面は閉じるときに採点結果を ScoresStr に書き出す
            List<string> scores = form.ScoresStr.ToList();
            // ScoresStr is indexed like rows. Example: before [○, "", ×] and scores [○, △, ×]
            // write back only the second row, then UpdateScore recalculates that row's score.
            for (int i = 0; i < rows.Count; i++)
            {
                if (scores[i] == before[i]) continue;
                DataRow row = rows[i];
                commonConfirmerIF.ChangeCellValue(scores[i], SourceTable, Convert.ToInt32(row["sheetOrderNumber"]), columnName, scores[i]);
                ScoringConfirmer.UpdateScore(ref row);
            }
            // Tags are saved once per screen, after the cells; RefreshErrors then recounts and
            // repaints.
            scoringTag.SaveToDB();
            RefreshErrors();
            return form.nextAction;
        }

        /// <summary>
        /// 設問の解答欄の画像情報：シート画像の、設問の部品の枠（位置補正後、単位mm）。angleは部品の角度（画面で回す）。
        /// </summary>
        private SheetImageInfo GetAnswerAreaImageInfo(DataRow imageFileRow, string columnName, int sheetOrderNumber, out int angle)
        {
            var scannedDataEntity = commonConfirmerIF.GetScannedDataEntity();
            var sheetInfoEntity = commonConfirmerIF.GetSheetInfoEntity();
            // The answer area is traced from the image row. Its page gives the sheet page
            // identifier, and the column's group on that page gives the first mark category. That
            // category's first mapped part gives the rectangle and angle on the sheet.
            int imageFileOrderNumber = Convert.ToInt32(imageFileRow["imageFileOrderNumber"]);
            int scannedDataPageID = Convert.ToInt32(imageFileRow["scannedDataPageID"]);
            DataRow page = scannedDataEntity.GetScannedDataPage(scannedDataPageID);
            string identifierValue = page["identifierValue"].ToString();
            long groupID = Convert.ToInt64(scannedDataEntity.GetGroupOnPage(scannedDataPageID, columnName)["groupID"]);
            int markCategoryID = Convert.ToInt32(scannedDataEntity.GetMarkCategory((int)groupID).First()["markCategoryID"]);
            DataRow part = sheetInfoEntity.GetPart((int)sheetInfoEntity.GetMapMarkCategoryParts(markCategoryID).First().Field<long>("partId"));
            DataRow sheetPage = sheetInfoEntity.GetSheetPage(identifierValue);
            // Maps the part's sheet coordinates onto the scanned image using the sheet's adjust
            // points against the image's own, the sheet page size and the frameless flag.
            LocationAdjuster adjuster = LocationAdjuster.NewLocationAdjuster(
                sheetInfoEntity.GetAdjustPoint(identifierValue, sheetInfoEntity.GetSheet(page.Field<string>("sheetType")).Field<long>("ID")),
                scannedDataEntity.GetImageAdjustPoint(imageFileOrderNumber), Convert.ToDouble(sheetPage["width"]), Convert.ToDouble(sheetPage["height"]), scannedDataEntity.isFrameLess);
            System.Windows.Rect rect = adjuster.Adjust(new System.Windows.Rect(Convert.ToDouble(part["X"]), Convert.ToDouble(part["Y"]), Convert.ToDouble(part["width"]), Convert.ToDouble(part["height"])));
            angle = Convert.ToInt32(part["angle"]);
            string filePath = CommonConfirmerMethodsIF.GetSheetImageFilePath(imageFileRow, currentSaveDirectoryPath, scannedDataEntity, new SheetSaveDirectoryPathCreatorForScoring());
            // Passed to GetSheetImageInfo as the extension area; it is 0.0 when neither the user
            // nor the application config holds it.
            double extensionArea = Convert.ToDouble(ConfigControler.GetUserConfigOrApplicationConfigValue("DigitalScoring_extensionArea_mm", "0.0"));
            return useMonochromeImageEntity.GetSheetImageInfo(imageFileOrderNumber, groupID, filePath, rect, 96, 96, SheetImageInfo.Type.Type1, columnName, 0, null, extensionArea, null, sheetOrderNumber);
        }

        protected override FormCorrectCellValue CreateFormCorrectCellValue(int sheetOrderNumber, string columnName)
        {
            // This is the form that OnCellCorrected casts back to read the namelist additions and
            // the shown cells.
            return new FormCorrectCellValueForScoring(dgvScannedData, sheetOrderNumber, columnName, currentSaveDirectoryPath, commonConfirmerIF,
                hiddenExamineeDataStr, adminLicense);
        }

        /// <summary>
        /// 修正したシートの氏名と得点を更新し、「名簿に追加」を選んだシートの受験者を名簿に加える。
        /// </summary>
        protected override void OnCellCorrected(FormCorrectCellValue form)
        {
            // The cast holds because CreateFormCorrectCellValue here always makes a
            // FormCorrectCellValueForScoring.
            var scoringForm = (FormCorrectCellValueForScoring)form;
            foreach (int sheetOrderNumber in scoringForm.AddNameListSheetOrderNumbers)
            {
                // DataTable.Select skips deleted rows by default, and [0] throws if the sheet has
                // no current row.
                DataRow row = SourceTable.Select("sheetOrderNumber = " + sheetOrderNumber)[0];
                // The pattern match sends the row to the Classroom confirmer's own AddToNameList
                // when the confirmer is one.
                if (commonConfirmerIF is ScoringConfirmerGCR_IF gcr) gcr.AddToNameList(row);
                else ScoringConfirmer.AddToNameList(row);
            }
            // Each sheet shown in the form is updated once, however many of its cells were shown.
            foreach (int sheetOrderNumber in scoringForm.shownCellList.Select(c => c.Item1).Distinct())
            {
                DataRow row = SourceTable.Select("sheetOrderNumber = " + sheetOrderNumber)[0];
                ScoringConfirmer.UpdateShimei(ref row);
                ScoringConfirmer.UpdateScore(ref row);
            }
        }

        /// <summary>
        /// 最初の未採点の列で、まだ採点していない最初のセルを開く。
        /// </summary>
        protected void StartScoring()
        {
            var first = ScoringConfirmer.GetNotScoringCellFirst(false, 0);
            // Item1 is a column index of the table; a negative value means no column is left
            // unscored.
            if (first.Item1 < 0) return;
            string columnName = SourceTable.Columns[first.Item1].ColumnName;
            // The sheet is the first not-scored error in that column. It is opened through
            // ShowFormCorrectCellValue, so a hand-scored column opens the hand-scoring screen.
            var cell = commonConfirmerIF.GetMarkErrors(false, commonConfirmerIF.GetErrorCountTable(), ErrorJudgeType.notScoring)
                .FirstOrDefault(c => c.Item2 == columnName);
            if (cell == null) return;
            ShowFormCorrectCellValue(cell.Item1, cell.Item2);
        }

        /// <summary>
        /// 読取データに加えて、名簿に加えた受験者も保存する。
        /// </summary>
        protected override void SaveCorrection()
        {
            // Saves the scanned data first, then the namelist, then the ink. SaveFile runs before
            // the close that calls DeleteTempFiles.
            base.SaveCorrection();
            if (commonConfirmerIF is ScoringConfirmerGCR_IF gcr) gcr.UpdateNameListToDB();
            else ScoringConfirmer.UpdateNameListToDB();
            // 手書き採点画面の書き込み
            inkImagePathGetter?.SaveFile();
        }
    }
}
