/*
 * Drives the question-setting window's free-format editing, window closing, answer-box edits and
 * question-name display. SettingFreeformat first settles pending state by clearing special scoring
 * or saving. It then opens the FreeFormat editor modally. If the editor changed the sheet type, it
 * rebuilds the sheet, converts and re-saves the question settings, and rebinds the grid, range
 * combos, scorer panel and totals. Window_Closing commits grid edits, prompts to save, and stops
 * the auto-update timer only when the close goes ahead. ValueChanged writes a focused answer box's
 * text into its grid row and adjusts that row's scoring type. SetQuestionNameType and
 * SaveQuestionNameType switch between the two question-name columns and record the choice in the
 * data unit's option table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Core;
using Definition;
using Definition.QuestionSetting;
using QuestionSettingIF;
using static Definition.QuestionSetting.QuestionSettingEntity;
using static Definition.QuestionSetting.QuestionSettingEntityWithScorer;

namespace QuestionSettingUI
{
    /// <summary>
    /// QuestionSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class QuestionSettingWindow : Window
    {
		/// <summary>
		/// デジらく自由記述編集
		/// </summary>
		private void SettingFreeformat()
		{
			// saveFlag comes from the questionnaire item list in questionnaire mode. Otherwise it
			// needs both isEdited and an entity-level difference from the baseline tables, which
			// are refreshed after a sheet change further down.
			var saveFlag = false;
			// 特殊採点解除された問題IDリストを取得
            var deleteSpecialScoringList = questionSettingEntity.getRowIndexLists_SpecialScoring_DigitalScoring();
			if (isDigiRakuQuestionnaire)
			{
				// 設問設定に変更があるか
				saveFlag = QuestionnaireTableItem.CheckChangesData(questionnaireTableItemList);
			}
			else
			{
				saveFlag = (isEdited && questionSettingEntity.CheckChangesData(defaultDisplayQuestionSettingDt, defaultScoringCriteriaDtList));
			}

			// Looks up the option row named isUsed_FrameLessSheet; a non-empty value sets
			// isFrameLess, which is handed to FreeFormat. This method only sets the flag to true,
			// so a missing row or empty value keeps whatever value it already had.
			var row = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(r => r[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "isUsed_FrameLessSheet").ToArray();
			if (row.Length > 0)
			{
				if (!string.IsNullOrEmpty(row[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString()))
				{
					isFrameLess = true;
				}
			}
			var unsavedString = "";
			var isDigitalScoring = false;
			// Special scoring takes precedence over unsaved edits: when any IDs come back, only
			// the special-scoring prompt is shown, and Yes both cancels the scoring and saves.
			if (deleteSpecialScoringList != null && deleteSpecialScoringList.Count > 0)
			{
				unsavedString = "添削解答欄に特殊採点が設定されています。\r\n添削解答欄設定を行う前に添削解答欄の特殊採点を解除してもよろしいでしょうか？\r\n特殊採点を解除しないと添削解答欄設定を行えません。";
				isDigitalScoring = true;
			}
			else
			{
				// In questionnaire mode saveFlag can be true from item-list changes alone, but a
				// message is set only when the entity itself also differs. If only the item list
				// changed, unsavedString stays empty and the editor opens without a save.
				if (saveFlag)
				{
					if (isDigiRakuQuestionnaire)
					{
						if (questionSettingEntity.CheckChangesData(defaultDisplayQuestionSettingDt, defaultScoringCriteriaDtList))
						{
							unsavedString = "設問設定が変更されています。\r\n記述回答欄設定を行う前に変更を保存してもよろしいでしょうか？\r\n設問設定を保存しないと記述回答欄設定を行えません。";
						}
					}
					else
					{
						if (questionSettingEntity.CheckChangesData(defaultDisplayQuestionSettingDt, defaultScoringCriteriaDtList))
						{
							unsavedString = "正解配点が変更されています。\r\n添削解答設定を行う前に変更を保存してもよろしいでしょうか？\r\n正解配点を保存しないと添削解答設定を行えません。";
						}
					}
				}
			}

			// An empty string means nothing has to be settled, so the editor opens directly;
			// otherwise the Yes/No prompt must be answered Yes to continue.
			if (unsavedString.Length > 0)
			{
				System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(unsavedString, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
				switch (result)
				{
					case System.Windows.Forms.DialogResult.Yes:
						// 特殊採点が設定されているのではい
						if (isDigitalScoring == true)
						{
							// 全ての問題を削除
							foreach (var deleteIndexList in deleteSpecialScoringList)
							{
								// Each entry of deleteSpecialScoringList is passed whole to
								// CancelScoringType with none, returning those questions to no
								// special scoring before the save below.
								this.CancelScoringType(deleteIndexList, ScoringTypeEnum.none);
							}
							// The grid, scoring-type controls and total are redrawn so the screen
							// matches what is about to be saved. A non-empty total from
							// ucSelectQuestion replaces the entity's sum in tbxSumScore.
							DrawingDataGrid();
							SetAllScoringTypeControl();
							questionSettingEntity.ResetPointAllocation();
							tbxSumScore.Text = questionSettingEntity.PointAllocation.ToString();
							if(ucSelectQuestion != null)
							{
								ucSelectQuestion.SetScore(questionSettingEntity);
								ucSelectQuestion.CheckIsBigQuestionChoice();								
								string dispSumScore = ucSelectQuestion.getScore();
								if (dispSumScore != "")
								{
									tbxSumScore.Text = dispSumScore;
								}
							}
						}
						// 設問設定を保存
						if (!this.saveQuestionSetting(false))
						{
							// A failed save aborts here, so the editor is not opened over unsaved
							// or half-cancelled settings.
							return;
						}
						break;
					case System.Windows.Forms.DialogResult.Cancel:
					case System.Windows.Forms.DialogResult.No:
						// No ends the method without opening the editor.
						return;
				}
			}
			if (isDigiRakuQuestionnaire)
			{
				// The questionnaire items are written into the display table by ref before the
				// entity is handed to the editor, so the editor sees the current item values.
				DataTable table = this.questionSettingEntity.DisplayQuestionSettingDt;
				SetDisplayTable_DigiRakuQuestionnaire(ref table, questionnaireTableItemList);
			}
			// ShowDialog blocks until the editor closes; only afterwards are its saved,
			// IsCangeSheetTypeFlag, NewSheetType and category results read.
			BeldeBex.FreeFormat ff = new BeldeBex.FreeFormat(sheetInfoEntity.connectionString, new string[] { sheetType }, parentId, this.connStringReadSetting, this.currentSaveDirecrotyPath, BaseDAO.DBType.SQLite, connectionString, dataunitDs, dataunitEntity, questionSettingEntity, isDigiRakuQuestionnaire, isFrameLess, withScorer);
			ff.Owner = this;
			ff.Icon = this.Icon;
			ff.ShowDialog();

			// 保存
			if (ff.saved)
			{
				// saved is only raised here, never cleared, so one saving editor session marks the
				// window as saved.
				saved = true;
			}		

			// シート情報を変更されている場合
			if (ff.IsCangeSheetTypeFlag)
			{
				// Everything below rebuilds the window for the new sheet type in order: data unit,
				// sheet info, sheet list, category, conversion, scoring cancel, removal of old
				// criteria, save, entity rebuild, and rebinding.
				maxDisplayIndex = 0;
				// Filled through ref by ConvertQuestionSettingEntityToFreeFormat with the
				// questions whose scoring has to become judgeByUser.
				var list = new List<int>();

				this.sheetType = ff.NewSheetType;
				settingDataUnitDs(this.sheetType);
				// The conversion reads the new sheet from the window's entity, as the settings import hands it in.
				sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(sheetInfoEntity.connectionString, customSheetDirectoryPath, new string[] { this.sheetType }, BaseDAO.DBType.SQLite);
				this.windowModel.ResetSheetTypeList(new string[] { this.sheetType });

				// カテゴリを更新
				modifiFreeFormatQuestionCategory(ff.QuestionCategory, ff.QuestionCategoryItem);

				// 自由記述設問設定に変更
				QuestionSettingManager.ConvertQuestionSettingEntityToFreeFormat(
					ref this.questionSettingEntity, ref this.sheetInfoEntity, this.sheetType,
					ff.SaveDisplayQuestionSetting, ref list, isDigiRakuQuestionnaire, ff.SaveQuestionGroupOwnerSetting);

				//中央と添削側の特殊採点とその解除の整合性を確保します
                if (list.Count > 0)
                {
					// Runs only when the conversion reported questions, switching each of them to
					// judgeByUser.
					this.CancelScoringType(list, ScoringTypeEnum.judgeByUser);
                }

				//添削解答の理由選択がデジタル＋自由記述ならば、それをなしに変える。
				dataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
				// The pending cell edit is committed first, so SetNewFreeFormatRowValue rewrites
				// rows that already hold the user's last input.
				if (isDigiRakuQuestionnaire == true)
				{
					SetNewFreeFormatRowValue(questionSettingEntity.DisplayQuestionSettingDt);
				}

				// 書き換え前に、存在しているスコアリングを削除する
				var sheetTypes = new String[] { this.sheetType };
				// The old entity is loaded from the database with the new sheetInfoEntity.
				// Deletion therefore targets stored rows, not the converted in-memory table, and
				// each row with a criteria table has its criteria removed by that row's ID.
				Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity_Old = new Definition.QuestionSetting.QuestionSettingEntity(connectionString, parentId, sheetInfoEntity, sheetTypes[0], BaseDAO.DBType.SQLite);
				for (int index = 0; index < questionSettingEntity_Old.DisplayQuestionSettingDt.Rows.Count; index++)
				{
					// 採点基準テーブルが存在し、自由記述設問の場合
					if (questionSettingEntity_Old.CheckScoringCriteriaTable(index))
					{
						var scoringCriteriaDt = questionSettingEntity_Old.GetScoringCriteriaTable(index);

						// スコアリングを削除
						using (CommonXDAO.ScoringCriteriaDAO scDao = new CommonXDAO.ScoringCriteriaDAO(questionSettingEntity_Old.ConnectionString))
						{
							// 採点基準テーブルにはQuestionIDも含まれているので、最後の引数はFALSEを指定
							scDao.DeleteScoringCriteria(scoringCriteriaDt, (long)questionSettingEntity_Old.DisplayQuestionSettingDt.Rows[index][QuestionSettingEntity.GetColumnName_displayTable_Id()], false);
						}
					}
				}

				// 自由記述設問設定を更新
				if (isDigiRakuQuestionnaire)
				{
					// The item list is rebuilt from the converted table because
					// SaveQuestionSetting_forQuestionnaire saves from that list.
					this.questionnaireTableItemList = this.CreateQuestionnaireTableItemList(this.questionSettingEntity.DisplayQuestionSettingDt);
					QuestionSettingManager.SaveQuestionSetting_forQuestionnaire(ref questionSettingEntity, this.questionnaireTableItemList, true, parentId, false);
				}
				else
				{
					QuestionSettingManager.SaveQuestionSetting(ref questionSettingEntity, parentId, false);
				}

				// 画像取込設問設定、採点基準エディター用の情報を再作成
				this.createQuestionSettingEntity();

				// 新しく取得した設問設定をDataGridに登録
				dataGrid.DataContext = this.questionSettingEntity.DisplayQuestionSettingDt;
				// This copy becomes the baseline for CheckChangesData, so the state just saved
				// counts as unchanged until the next edit.
				defaultDisplayQuestionSettingDt = questionSettingEntity.DisplayQuestionSettingDt.Copy();
				if (this.cmbCategoryGroup.Items.Count > 0)
				{
					// The editor's chosen category index is applied only when the combo has
					// entries.
					this.cmbCategoryGroup.SelectedIndex = ff.cmbEdit_SelectIndex;
				}

				cmbStartRange1.DataContext = this.questionSettingEntity.DisplayQuestionSettingDt;
				// Both range pairs are bound to the new table and span first to last row; with 12
				// rows, start is 0 and end is 11. An empty table gives end -1, which is no
				// selection.
				cmbStartRange1.DisplayMemberPath = questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
				cmbStartRange1.SelectedIndex = 0;
				cmbEndRange1.DataContext = this.questionSettingEntity.DisplayQuestionSettingDt;
				cmbEndRange1.DisplayMemberPath = questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
				cmbEndRange1.SelectedIndex = questionSettingEntity.DisplayQuestionSettingDt.Rows.Count - 1;
				cmbStartRange2.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
				cmbStartRange2.DisplayMemberPath = questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
				cmbStartRange2.SelectedIndex = 0;
				cmbEndRange2.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
				cmbEndRange2.DisplayMemberPath = questionSettingEntity.DisplayQuestionSettingDt.Columns[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
				cmbEndRange2.SelectedIndex = questionSettingEntity.DisplayQuestionSettingDt.Rows.Count - 1;
				// 配点入力欄2行目を表示する場合
				if (withScorer)
				{
					// 5.0での業務と同じように成績入力者の値がnullか空白そして見えなくする(DigiRakuの22.5B以降/限定専用対応)
					var checkScorerNull = questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable().All(r => string.IsNullOrWhiteSpace(r[GetColumnName_displayTable_Scorer()]?.ToString()));
					// All returns true when every scorer cell is null or whitespace, and also on
					// an empty table. The column is then collapsed in the grid and hidden in the
					// table mapping.
					if (checkScorerNull) 
					{
						col_scorer.Visibility = System.Windows.Visibility.Collapsed;
						// 成績入力者をhiddenに変える
						questionSettingEntity.DisplayQuestionSettingDt.Columns[GetColumnName_displayTable_Scorer()].ColumnMapping = MappingType.Hidden;
					}
					// The cast requires the entity to be a QuestionSettingEntityWithScorer
					// whenever withScorer is set. The control that is last in stackpanel is
					// removed, so the scorer control must be the last child for this swap to
					// replace it.
					UcScorerSetting ucScorerSetting = new UcScorerSetting((QuestionSettingEntityWithScorer)this.questionSettingEntity, this, checkScorerNull);

					// UC削除
					stackpanel.Children.RemoveAt(stackpanel.Children.Count - 1);
					// 新たなUCを追加
					stackpanel.Children.Add(ucScorerSetting);
					// SetControl is called only after the control is added to the panel.
					ucScorerSetting.SetControl();
				}

				// The total is recomputed the same way as in the special-scoring path, with
				// ucSelectQuestion's non-empty total taking priority.
				questionSettingEntity.ResetPointAllocation();
				tbxSumScore.Text = questionSettingEntity.PointAllocation.ToString();
				if (ucSelectQuestion != null)
				{
					ucSelectQuestion.SetScore(questionSettingEntity);
					ucSelectQuestion.CheckIsBigQuestionChoice();
					string dispSumScore = ucSelectQuestion.getScore();
					if (dispSumScore != "")
					{
						tbxSumScore.Text = dispSumScore;
					}
				}
				// The question-name display, button states and auto-update timer are reapplied to
				// the rebuilt grid.
				SetQuestionNameType();
				SetButtonEnabled();
				UpdateTimerStart();

				if (isDigiRakuQuestionnaire)
				{
					// The list is rebuilt again from the reloaded entity, so dataGrid2 binds to
					// rows that match dataGrid's new table.
					questionnaireTableItemList = this.CreateQuestionnaireTableItemList(questionSettingEntity.DisplayQuestionSettingDt);
					dataGrid2.DataContext = questionnaireTableItemList;
					SetQuestionnaireSettingControl();
				}
				// Clearing isEdited makes the non-questionnaire change check report nothing until
				// the next edit.
				isEdited = false;
			}
		}

		/// <summary>
		/// ウィンドウの閉じるボタンをクリックしたときの挙動を制御する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			try
			{

				// Cell then row commits push the focused value into the table before change
				// detection; an exception is logged and does not stop the close.
				dataGrid.CommitEdit(DataGridEditingUnit.Cell, true);		// フォーカスを当てている箇所の値を反映する
				dataGrid.CommitEdit(DataGridEditingUnit.Row, true);			// フォーカスを当てている箇所の値を反映する
			}
			catch (Exception ex)
			{
				// DataGridCel内でのエラーを拾うために追加した対応です。
				string exceptionFileDirPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
				// Falls back to the desktop when the configured root is missing or does not exist,
				// then logs into a Log subfolder under it.
				if (exceptionFileDirPath == null || !(Directory.Exists(exceptionFileDirPath)))
				{
					exceptionFileDirPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
				}
				exceptionFileDirPath = Path.Combine(exceptionFileDirPath, "Log");
				OutputException.OutputExceptionFile(ex, exceptionFileDirPath, true);
			}

			if (questionSettingEntity.checkGroupSkip())
			{
				// Closing is cancelled here, but the unsaved-changes prompt below still runs.
				e.Cancel = true;
				string logString = "グループ設定の中にスキップ設問が存在します。\r\nグループ全体をスキップにするか、解除してください。";
				MessageBox.Show(logString, "確認", MessageBoxButton.OK, MessageBoxImage.Warning);
			}

			DataTable changes = this.questionSettingEntity.DisplayQuestionSettingDt.GetChanges();

			bool saveFlag;
			if (isDigiRakuQuestionnaire)
			{
				// 設問設定に変更があるか
				saveFlag = QuestionnaireTableItem.CheckChangesData(questionnaireTableItemList);
			}
			else
			{
				saveFlag = (isEdited && questionSettingEntity.CheckChangesData(defaultDisplayQuestionSettingDt, defaultScoringCriteriaDtList));
			}

			// Yes saves and keeps the window open only if the save fails, No closes without
			// saving, and Cancel keeps it open. A successful save does not clear an earlier
			// e.Cancel from the group-skip check.
			if (saveFlag)
			{
				var messageString = isDigiRakuQuestionnaire ? "設問設定が変更されています。\r\n変更を保存しますか？" : "正解配点が変更されています。\r\n変更を保存しますか？";
				System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(messageString, ConfigControler.GetAppConfigValue("ApplicationDisplayName"), System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Warning);
				switch (result)
				{
					case System.Windows.Forms.DialogResult.Yes:
						if (!this.saveQuestionSetting(false))
						{
							e.Cancel = true;
						}
						break;
					case System.Windows.Forms.DialogResult.No:
						//何もせず保存処理終了
						break;
					case System.Windows.Forms.DialogResult.Cancel:
						e.Cancel = true;
						break;
				}
			}
            // The auto-update timer is stopped only when the window really closes. The lock keeps this
            // in step with the timer's own access to the field.
            lock (updateTimerLock)
            {
                // 自動更新用バックグラウンドスレッドを終了
                if (!e.Cancel && updateTimer != null)
                {
                    // The timer is stopped, disposed and nulled together, so any later access
                    // under the same lock sees no timer.
                    updateTimer.Stop();
                    updateTimer.Dispose();
                    updateTimer = null;
                }
            }
        }

        /// <summary>
        /// 編集したセルの値を初期化する
        /// </summary>
        private void ClearCellValue()
		{
			// 記述式の場合、セルの書式を初期化
			if (this.deleteCellValueQuestionIdList.Count > 0)
			{
				// The Image folder under the current save directory is created if absent, because
				// the clear call is given this path.
				var dirName = Path.Combine(currentSaveDirecrotyPath, "Image");
				if (!Directory.Exists(dirName))
				{
					Directory.CreateDirectory(dirName);
				}

				DigitalScoring.DigitalScoringIF.ClearPointAdditionDeductionData(deleteCellValueQuestionIdList, connectionString, parentId, BaseDAO.DBType.SQLite, questionSettingEntity, dirName);
			}
		}

		/// <summary>
		/// 読み込み済シート数を取得する
		/// </summary>
		/// <param name="connectionString_SacannedData"></param>
		/// <param name="parentDataUnitID"></param>
		/// <param name="dbType"></param>
		/// <returns></returns>
		private int GetReadSheetCount(string connectionString_SacannedData, long parentDataUnitID, BaseDAO.DBType dbType)
		{
			// Returns the read count straight from ScannedDataEntityUseDataUnit for the given
			// connection, parent unit and database type.
			return ScannedDataEntityUseDataUnit.GetReadCount(connectionString_SacannedData, parentDataUnitID, dbType);
		}
		
		/// <summary>
		/// 正解入力欄の値変更を設問設定に反映する
		/// </summary>
		private void ValueChanged(object sender, EventArgs e)
		{
            // The handler acts only while AnswerBox.isFocus is set and clears the static
            // answerText at the end, so each typed change is applied once.
            if (AnswerBox.isFocus)
            {
				var dt = this.dataGrid.DataContext as DataTable;
                var objAnswerBox = sender as AnswerBox;
				// The row is found by the 設問 column; First throws when no row has the box's
				// question name.
				var row = dt.AsEnumerable().First(r => r.Field<string>("設問") == objAnswerBox.QuestionName);
				row["正解"] = AnswerBox.answerText;

                // 正解チェック設定時に配点が０以下の場合はチェック設定をクリア
                // （採点方法は「指定なし」以外かつ配点欄に数値が入力されていない場合）
                ScoringTypeEnum scoringType = (ScoringTypeEnum)Enum.Parse(typeof(ScoringTypeEnum), row[GetColumnName_displayTable_ScoringType()].ToString());
                // The stored value is a number written as (int)type; Enum.Parse accepts numeric
                // strings, so it maps back to the enum.
                if (scoringType == ScoringTypeEnum.none)
				{
					string answer = row[GetColumnName_displayTable_CorrectAnswer()].ToString();
					// With scoring none, any score or answer turns on scoring. It becomes normal
					// by default; for a digital-scoring mark category, score "0,0" gives none and
					// anything else gives judgeByUser; otherwise score "0" with an empty answer
					// stays none. For example, score "5" with an empty answer gives normal.
					if (row[GetColumnName_displayTable_Score()].ToString().Length > 0 || answer.Length > 0)
					{
						var type = ScoringTypeEnum.normal;
						if (this.questionSettingEntity.CheckDegitalScoringMarkCategory(((AnswerBox)sender).QuestionName))
						{
							if (row[GetColumnName_displayTable_Score()].ToString() == "0,0")
							{
								type = ScoringTypeEnum.none;
							}
							else
							{
								type = ScoringTypeEnum.judgeByUser;
							}
						}
						else
						{
							if (row[GetColumnName_displayTable_Score()].ToString() == "0" && (answer.Length == 0))
							{
								type = ScoringTypeEnum.none;
							}
						}
						row[GetColumnName_displayTable_ScoringType()] = (int)type;
					}
				}
				else if (scoringType == ScoringTypeEnum.judgeByUser)
				{
					// A judgeByUser row whose score is "0,0" falls back to none.
					if (row[GetColumnName_displayTable_Score()].ToString() == "0,0")
					{
						row[GetColumnName_displayTable_ScoringType()] = (int)ScoringTypeEnum.none;
					}
				}

                AnswerBox.answerText = null;
                isEdited = true;
            }
        }

        /// <summary>
        /// 設問名の表示切り替え
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbQuestionSymbol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// Reapplies the question-name display whenever the selection changes.
			SetQuestionNameType();
        }

		/// <summary>
		/// 設問名表示を切り替える
		/// </summary>
		private void SetQuestionNameType()
        {
			// DataGridの変更
			int questionSymbolIndex = -1;
			// Both columns are found by header text, 設問 and 設 問 with a space. If either is
			// missing, neither the grid nor the combos change.
			int questionSymbolKatakanaIndex = -1;
			foreach (DataGridColumn column in dataGrid.Columns)
			{
				switch (column.Header.ToString())
				{
					case "設問":
						questionSymbolIndex = dataGrid.Columns.IndexOf(column);
						break;
					case "設 問":
						questionSymbolKatakanaIndex = dataGrid.Columns.IndexOf(column);
						break;
				}
			}
			if (questionSymbolIndex < 0 || questionSymbolKatakanaIndex < 0)
			{
				return;
			}

			// Index 0 shows the plain name column and points the range combos at the table's
			// question-name column. Any other index shows the katakana column instead.
			// DisplayIndex 0 moves the shown column to the front.
			if (cmbQuestionNameType.SelectedIndex == 0)
			{
				dataGrid.Columns[questionSymbolIndex].Visibility = Visibility.Visible;
				dataGrid.Columns[questionSymbolIndex].DisplayIndex = 0;
				this.cmbStartRange1.DisplayMemberPath = this.questionSettingEntity.DisplayQuestionSettingDt.Columns[GetColumnName_displayTable_QuestionName()].ToString();
				this.cmbEndRange1.DisplayMemberPath = this.questionSettingEntity.DisplayQuestionSettingDt.Columns[GetColumnName_displayTable_QuestionName()].ToString();
				this.cmbStartRange2.DisplayMemberPath = this.questionSettingEntity.DisplayQuestionSettingDt.Columns[GetColumnName_displayTable_QuestionName()].ToString();
				this.cmbEndRange2.DisplayMemberPath = this.questionSettingEntity.DisplayQuestionSettingDt.Columns[GetColumnName_displayTable_QuestionName()].ToString();
				dataGrid.Columns[questionSymbolKatakanaIndex].Visibility = Visibility.Collapsed;
			}
			else
			{
				dataGrid.Columns[questionSymbolKatakanaIndex].Visibility = Visibility.Visible;
				dataGrid.Columns[questionSymbolKatakanaIndex].DisplayIndex = 0;
				this.cmbStartRange1.DisplayMemberPath = GetColumnName_displayTable_QuestionNameKatakana();
				this.cmbEndRange1.DisplayMemberPath = GetColumnName_displayTable_QuestionNameKatakana();
				this.cmbStartRange2.DisplayMemberPath = GetColumnName_displayTable_QuestionNameKatakana();
				this.cmbEndRange2.DisplayMemberPath = GetColumnName_displayTable_QuestionNameKatakana();
				dataGrid.Columns[questionSymbolIndex].Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// 設問名の表示を保存する
		/// </summary>
		private void SaveQuestionNameType()
		{
			// With nothing selected, the stored option is left untouched.
			if (cmbQuestionNameType.SelectedIndex < 0)
			{
				return;
			}
			// 設問名表示の保存
			int questionNameType = -1;
			// The combo index is stored only when the sheet's own questionNameType option equals
			// the Katakana value; otherwise -1 is written. For example, Katakana with index 1
			// stores "1", and no sheet option stores "-1".
			var sheetRow = this.sheetInfoEntity.GetSheet(sheetType);
			long sheetId = sheetRow.Field<long>("ID");
			// シート毎の設定を優先
            var sheetQuestionNameType = this.sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.Sheet, (int)sheetId, "questionNameType");
            if (sheetQuestionNameType.Length > 0 && sheetQuestionNameType[0] == ((int)Definition.QuestionSetting.QuestionNameConverter.QuestionNameTypeEnum.Katakana).ToString())
			{
				questionNameType = cmbQuestionNameType.SelectedIndex;
			}

			var query = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].AsEnumerable().Where(x => x[DataunitEntity.GetColumnName_OptionTable_OptionName()].ToString() == "questionNameType");
			if (query.Count() > 0)
			{
				// Select is lazy, so ToList is what actually assigns the new value to every
				// matching row.
				query.Select(x => x[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = questionNameType.ToString()).ToList();
			}
			else
			{
				// When no option row exists, a new one is added under parentId.
				var optionRow = dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].NewRow();
				optionRow[DataunitEntity.GetColumnName_OptionTable_ParentID()] = parentId;
				optionRow[DataunitEntity.GetColumnName_OptionTable_OptionName()] = "questionNameType";
				optionRow[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = questionNameType.ToString();
				dataunitDs.Tables[DataunitEntity.GetTableName_OptionTable()].Rows.Add(optionRow);
			}
		}

        /// <summary>
        /// インポートファイル形式設定ウィンドウの表示イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemImportFileFormatSetting_Click(object sender, RoutedEventArgs e)
        {
            // The import file format window opens modally with true passed in, and nothing is read
            // back from it.
            var importFileFormatSettingWindow = new ImportFileFormatSetting(true);
            importFileFormatSettingWindow.Owner = this;
            importFileFormatSettingWindow.ShowDialog();
        }  
	}
}
