using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonConfirmerIF;
using Core;
using Definition;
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

        protected ScoringConfirmerIF ScoringConfirmer => (ScoringConfirmerIF)commonConfirmerIF;

        public FormCorrectingForDigitalScoring(long dataUnitId, string testName, string connStringScannedData, string connStringSheetInfo,
            string connStringReadSetting, string customSheetDirectoryPath, string[] sheetTypes, string currentSaveDirectoryPath,
            List<long> examDataunitIds, DBType scannedDataDBType, DBType sheetInfoDBType, long namelistParentId,
            string connStringNameList, string connStringQuestionSetting, DBType dbType, bool isVisibleStudentInfo,
            DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM, Bitmap versionImage, bool isDigiRakuQuestionnaire, bool isFrameLess)
        {
            this.currentSaveDirectoryPath = currentSaveDirectoryPath;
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
            this.Shown += (sender, e) =>
            {
                if (StartScoringWithLoad) StartScoring();
            };
        }

        protected override FormCorrectCellValue CreateFormCorrectCellValue(int sheetOrderNumber, string columnName)
        {
            return new FormCorrectCellValueForScoring(dgvScannedData, sheetOrderNumber, columnName, currentSaveDirectoryPath, commonConfirmerIF,
                hiddenExamineeDataStr, adminLicense);
        }

        /// <summary>
        /// 修正したシートの氏名と得点を更新し、「名簿に追加」を選んだシートの受験者を名簿に加える。
        /// </summary>
        protected override void OnCellCorrected(FormCorrectCellValue form)
        {
            var scoringForm = (FormCorrectCellValueForScoring)form;
            foreach (int sheetOrderNumber in scoringForm.AddNameListSheetOrderNumbers)
            {
                DataRow row = SourceTable.Select("sheetOrderNumber = " + sheetOrderNumber)[0];
                if (commonConfirmerIF is ScoringConfirmerGCR_IF gcr) gcr.AddToNameList(row);
                else ScoringConfirmer.AddToNameList(row);
            }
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
            if (first.Item1 < 0) return;
            string columnName = SourceTable.Columns[first.Item1].ColumnName;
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
            base.SaveCorrection();
            if (commonConfirmerIF is ScoringConfirmerGCR_IF gcr) gcr.UpdateNameListToDB();
            else ScoringConfirmer.UpdateNameListToDB();
        }
    }
}
