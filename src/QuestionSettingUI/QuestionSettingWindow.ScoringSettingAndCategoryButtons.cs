/*
 * Handles the window's scoring-setup dialogs, data-grid edit rules, bulk score changes, clearing
 * and category add, edit and delete. The scoring dialogs can widen the selected rows to a whole
 * scoring group. They copy those rows into a cloned table, show a modal dialog on the copy, and
 * write the correct answer, score and scoring type back only when the dialog returns true. Grid
 * handlers rebuild each row's correct-answer combo box from its delimited Choices cell and cancel
 * edits of columns that the row's scoring type forbids. After changing data, the handlers
 * recompute the point allocation and show it in the total-score box, where the question-selection
 * control's score takes over when that score is non-empty. They also refresh the category item
 * scores and set isEdited.
 */
using Core;
using Definition.QuestionSetting;
using QuestionSettingIF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace QuestionSettingUI
{
	/// <summary>
	/// 問題設定画面クラス
	/// </summary>
	public partial class QuestionSettingWindow : Window
	{
		/// <summary>
		/// 特殊記述具体パターン配点設定
		/// </summary>
		/// <param name="scoringType">採点区分</param>
		/// <param name="selectRowIndexList">選ばれた行リスト</param>
		private void SetSpecialScoringType(QuestionSettingEntity.ScoringTypeEnum scoringType, List<int> selectRowIndexList)
		{
			// The first and last entries give the range to edit. The list must be non-empty and in
			// ascending order, because the write-back loop later walks from its first entry to its
			// last.
			int startIndex = selectRowIndexList[0];
			int endIndex = selectRowIndexList[selectRowIndexList.Count - 1];

			// The scoring type is held in the display table and parsed back into the enum from its
			// text. Enum.Parse throws if the cell holds neither a defined name nor a number.
			QuestionSettingEntity.ScoringTypeEnum selectedScoringType = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[startIndex][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

			// For any type other than normal, judgeByUser or numMark, the range is replaced by the
			// group bounds found for the first selected row. If those helpers return 4 and 7, rows
			// 4 through 7 are edited even when only row 5 was selected.
			if (selectedScoringType != QuestionSettingEntity.ScoringTypeEnum.normal
				&& selectedScoringType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser
				&& selectedScoringType != QuestionSettingEntity.ScoringTypeEnum.numMark)
			{
				if (selectRowIndexList.Count > 0)
				{
					startIndex = GetStartRowIndexOfScoringType(selectRowIndexList[0]);
					endIndex = GetEndRowIndexOfScoringType(selectRowIndexList[0]);
				}
			}

			// The caller's list is cleared and refilled with every index of the final range. After
			// the call it names the rows actually edited, which the write-back loop and
			// SetScoringTypeControl rely on.
			selectRowIndexList.Clear();

			// Clone copies only the schema, and ImportRow then adds copies of the range's rows.
			// The dialog therefore edits a detached table, and the display table stays as it was
			// if the dialog is cancelled.
			DataTable copyDataTable = questionSettingEntity.DisplayQuestionSettingDt.Clone();

			for (int i = startIndex; i <= endIndex; i++)
			{
				copyDataTable.ImportRow(questionSettingEntity.DisplayQuestionSettingDt.Rows[i]);
				selectRowIndexList.Add(i);
			}

			SpecialScoringPatternWindow specialScoringPatternWindow = new SpecialScoringPatternWindow(copyDataTable, scoringType);
			specialScoringPatternWindow.Owner = this;
			specialScoringPatternWindow.Icon = Icon;
			// ShowDialog blocks until the dialog closes. Any result other than true, including
			// null, discards the edits made to the copy.
			bool? result = specialScoringPatternWindow.ShowDialog();
			if (result == true)
			{
				// copyDataTableRowCnt walks the copy in step with the display rows, because copy
				// row 0 came from display row startIndex. Only the correct answer, score and
				// scoring type are written back; other edited columns are dropped.
				int copyDataTableRowCnt = 0;
				for (int i = selectRowIndexList[0]; i <= selectRowIndexList[selectRowIndexList.Count - 1]; i++)
				{
					DataRow selectedTableRow = questionSettingEntity.DisplayQuestionSettingDt.Rows[i];
					selectedTableRow[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = copyDataTable.Rows[copyDataTableRowCnt][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()];
					selectedTableRow[QuestionSettingEntity.GetColumnName_displayTable_Score()] = copyDataTable.Rows[copyDataTableRowCnt][QuestionSettingEntity.GetColumnName_displayTable_Score()];
					selectedTableRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = copyDataTable.Rows[copyDataTableRowCnt][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()];
					copyDataTableRowCnt++;
				}

				// The refilled list is passed on so that the controls of every row in the widened
				// range are refreshed, not only those of the rows first selected.
				SetScoringTypeControl(scoringType, selectRowIndexList);
				isEdited = true;
			}
		}

		/// <summary>
		/// 採点基準表設定
		/// </summary>
		/// <param name="scoringType">採点区分</param>
		/// <param name="selectRowIndexList">特殊記述採点基準表の行取得のリスト</param>
		private void SetScoringCriteria(QuestionSettingEntity.ScoringTypeEnum scoringType, List<int> selectRowIndexList)
		{
            // When readSheetCount is positive, the user must confirm first, because the change
            // leaves the affected question unscored. Cancel returns before any row or table is
            // touched.
            if (readSheetCount > 0)
            {
                string title = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
                if (MessageBox.Show("加点・減点方式の変更を行うと該当設問が未採点の状態になります。\nよろしいですか？", title, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.OK) == MessageBoxResult.Cancel)
                {
                    return;
                }
                
            }

            int startIndex = selectRowIndexList[0];
			int endIndex = selectRowIndexList[selectRowIndexList.Count - 1];

			QuestionSettingEntity.ScoringTypeEnum selectedScoringType = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[startIndex][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

			// Unlike SetSpecialScoringType, this check also widens numMark rows to their group;
			// only normal and judgeByUser keep the selected range.
			if (selectedScoringType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser
				&& selectedScoringType != QuestionSettingEntity.ScoringTypeEnum.normal)
			{
				if (selectRowIndexList.Count > 0)
				{
					startIndex = GetStartRowIndexOfScoringType(selectRowIndexList[0]);
					endIndex = GetEndRowIndexOfScoringType(selectRowIndexList[0]);
				}
			}

			selectRowIndexList.Clear();

			DataTable copyDataTable = questionSettingEntity.DisplayQuestionSettingDt.Clone();

			for (int i = startIndex; i <= endIndex; i++)
			{
				copyDataTable.ImportRow(questionSettingEntity.DisplayQuestionSettingDt.Rows[i]);
				selectRowIndexList.Add(i);
			}

			// 採点基準表　details
			DataTable scoringCriteriaDt = questionSettingEntity.GetScoringCriteriaTable(startIndex);

			// The criteria table for the range's first row goes to the dialog itself, so the
			// dialog's edits land in it in place. Copy takes a snapshot with data that can restore
			// the original if the dialog is cancelled.
			DataTable backupScoringCriteriaDt = scoringCriteriaDt.Copy();

			ScoringCriteriaWindow scoringCriteriaWindow = new ScoringCriteriaWindow(copyDataTable, scoringCriteriaDt, scoringType);
			scoringCriteriaWindow.Owner = this;
			scoringCriteriaWindow.Icon = Icon;
			bool? result = scoringCriteriaWindow.ShowDialog();
			if (result == true)
			{
				int copyDataTableRowCnt = 0;
				for (int i = selectRowIndexList[0]; i <= selectRowIndexList[selectRowIndexList.Count - 1]; i++)
				{
					DataRow selectedTableRow = questionSettingEntity.DisplayQuestionSettingDt.Rows[i];
					selectedTableRow[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = copyDataTable.Rows[copyDataTableRowCnt][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()];
					selectedTableRow[QuestionSettingEntity.GetColumnName_displayTable_Score()] = copyDataTable.Rows[copyDataTableRowCnt][QuestionSettingEntity.GetColumnName_displayTable_Score()];
					selectedTableRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = copyDataTable.Rows[copyDataTableRowCnt][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()];
					// Each edited question's ID is recorded once in deleteCellValueQuestionIdList.
					// IDs of zero or less are skipped, and the Contains check stops duplicates
					// when several rows share a question.
					Int64 questionId = Convert.ToInt64(selectedTableRow["QUESTIONID"]);
					if (!deleteCellValueQuestionIdList.Contains(questionId)
						&& questionId > 0)
					{
						deleteCellValueQuestionIdList.Add(questionId);
					}

					copyDataTableRowCnt++;
				}

				// The edited criteria table is stored on the entity only after every display row
				// of the range has been updated.
				questionSettingEntity.SetScoringCriteriaTable(scoringCriteriaDt);

				SetScoringTypeControl(scoringType, selectRowIndexList);

				isEdited = true;

			}
			else
			{
				// On cancel, the criteria table the dialog may have changed is removed from the
				// entity, and the untouched snapshot is registered in its place.
				questionSettingEntity.RemoveScoringCriteriaTable(scoringCriteriaDt);

				questionSettingEntity.SetScoringCriteriaTable(backupScoringCriteriaDt);
			}
		}

		/// <summary>
		/// 加点減点方式を設定
		/// </summary>
		/// <param name="scoreType">加点減点方式</param>
		/// <param name="rowIndexList">選ばれた行リスト</param>
		private void SetScoreType(QuestionSettingEntity.ScoringTypeEnum scoreType, List<int> rowIndexList)
		{
			// The first index keeps the requested type, and every later index gets
			// PluralMarkChoice. For indexes 3, 4 and 5 with pointAddition, the rows become
			// pointAddition, PluralMarkChoice and PluralMarkChoice. An empty list changes nothing.
			for (int i = 0; i < rowIndexList.Count; i++)
			{
				if (i > 0)
				{
					scoreType = QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice;  //複数の選択肢を一括操作する場合は、先頭の行以外を「複数」とする
				}

				questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndexList[i]][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = scoreType;
			}
		}

		#region dataGrid

		/// <summary>
		/// 表のセル「編集する前に準備する」操作
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="DataGridPreparingCellForEditEventArgs"/> instance containing the event data.</param>
		private void dataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
		{
			// Only the correct-answer column is handled, and that column is identified by
			// comparing its header text with the column name.
			if ((string)e.Column.Header == QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer())
			{
				ComboBox comboBox = e.EditingElement as ComboBox;
				if (comboBox != null)
				{
					if (comboBox.IsEnabled)
					{
						// The current selection is saved before ItemsSource is replaced and set
						// again afterwards, because swapping the item source can lose the selected
						// value.
						string correctValue = (string)comboBox.SelectedValue;
						DataTable changeDT = dataGrid.DataContext as DataTable;
						// The table row is looked up by the grid row's index, so the grid's row
						// order must match the table's row order.
						DataRow dr = changeDT.Rows[e.Row.GetIndex()];
						comboBox.ItemsSource = GetSingleMarkValueList(dr);
						comboBox.SelectedValue = correctValue;
					}
				}
			}
		}

		/// <summary>
		/// Gets the single mark value list.
		/// </summary>
		/// <param name="dr">The dr.</param>
		/// <returns></returns>
		private ObservableCollection<string> GetSingleMarkValueList(DataRow dr)
		{
			// The list starts with an empty entry so that a blank answer can be chosen. It then
			// adds each piece of the Choices cell once, in first-seen order. Choices X, Y, X give
			// "", X, Y, and an empty piece is dropped because "" is already present.
			// Convert.ToChar throws unless the delimiter is exactly one character, and the cast
			// throws if the cell is DBNull.
			ObservableCollection<string> markValueList = new ObservableCollection<string>();
			markValueList.Add("");
			string[] choices = ((string)dr[QuestionSettingEntity.GetColumnName_displayTable_Choices()]).Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));
			foreach (string choice in choices)
			{
				if (!(markValueList.Contains(choice)))
				{
					markValueList.Add(choice);
				}
			}
			return markValueList;
		}

		/// <summary>
		/// 表のセル「編集」開始前の操作
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="DataGridBeginningEditEventArgs"/> instance containing the event data.</param>
		private void dataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			// The row's scoring type decides which columns may be edited. Setting e.Cancel stops
			// the edit before the cell enters edit mode.
			QuestionSettingEntity.ScoringTypeEnum scoringType = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[e.Row.GetIndex()][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

			string questionname = questionSettingEntity.DisplayQuestionSettingDt.Rows[e.Row.GetIndex()][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();

			switch (scoringType)
			{
				case QuestionSettingEntity.ScoringTypeEnum.normal:
				case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
					{
						// For normal and judgeByUser rows, the score-down column is locked only
						// when the question name is in the digital or writing category. Otherwise
						// every column stays editable.
						if (questionSettingEntity.CheckDegitalScoringMarkCategory(questionname) ||
							questionSettingEntity.CheckWritingScoreMarkCategory(questionname))
						{
							if ((string)e.Column.Header == QuestionSettingEntity.GetColumnName_displayTable_ScoreDown())
							{
								e.Cancel = true;
							}
						}
						break;
					}

				// PluralMarkChoice is the type that SetScoreType gives to every row after the
				// first, and for such rows only the score cell is locked.
				case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
					{
						if ((string)e.Column.Header == QuestionSettingEntity.GetColumnName_displayTable_Score())
						{
							e.Cancel = true;
						}

						break;
					}

				// MatchPartial, PluralMarkMatchFull, numMark, Skip and pointAddition rows allow
				// every column, as do types without a case.
				case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
					break;

				case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
					break;

				case QuestionSettingEntity.ScoringTypeEnum.numMark:
					break;

				// Rows of type none cannot be edited in any column; repeat rows below are handled
				// the same way.
				case QuestionSettingEntity.ScoringTypeEnum.none:
					{
						e.Cancel = true;

						break;
					}

				case QuestionSettingEntity.ScoringTypeEnum.Skip:
					break;

				case QuestionSettingEntity.ScoringTypeEnum.repeat:
					{
						e.Cancel = true;

						break;
					}

				// MatchConsecutionOR and MarkMatchOR rows lock both the score column and the
				// score-down column.
				case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:
				case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:
					{
						if ((string)e.Column.Header == QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()
							|| (string)e.Column.Header == QuestionSettingEntity.GetColumnName_displayTable_Score())
						{
							e.Cancel = true;
						}

						break;
					}

				case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
					break;

				// pointDeduction and the listed judgeByUser variants lock only the score-down
				// column.
				case QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
				case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
				case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
				case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
				case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice:
				case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MarkMatchOR:
				case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
				case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
					{
						if ((string)e.Column.Header == QuestionSettingEntity.GetColumnName_displayTable_ScoreDown())
						{
							e.Cancel = true;
						}

						break;
					}

				default:
					{
						break;
					}
			}
		}

		private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			// A change that only removes cells from the selection has no added cells and is
			// ignored, so there is no redraw or recalculation.
			if (e.AddedCells.Count == 0)
			{
				return;
			}

			//フォーカスが当たった時に表を再描く

			DrawingDataGrid();

			// Only the first added cell is used, and its row's first grid column is searched for a
			// ComboBox. GetCellContent returns null when that cell has no generated content, and
			// the handler then stops before the totals are updated.
			DataRowView drv = e.AddedCells[0].Item as DataRowView;
			FrameworkElement objContent = dataGrid.Columns[0].GetCellContent(e.AddedCells[0].Item);
			if (objContent == null)
			{
				return;
			}


			// The search starts at visual child 0 of the cell content and goes depth first.
			ComboBox cmb = GetChildElement<ComboBox>(objContent, 0);
			if (cmb != null)
			{
				if (cmb.IsEnabled)
				{
					// As in the preparing-edit handler, the selection is saved and set again
					// around the item-source swap. Here the list is built from the DataRowView.
					string correctValue = (string)cmb.SelectedValue;
					DataTable changeDT = dataGrid.DataContext as DataTable;
					cmb.ItemsSource = GetMarkValueList(drv);
					cmb.SelectedValue = correctValue;
				}
			}
			// IndexOf gives -1 when the current item isn't among the grid's items.
			selectedIndex = dataGrid.Items.IndexOf(dataGrid.CurrentItem);

			//ポイント配分計算
			questionSettingEntity.ResetPointAllocation();
			// The total shown is the entity's point allocation, replaced by the question-selection
			// control's score whenever that score is not empty.
			tbxSumScore.Text = questionSettingEntity.PointAllocation.ToString();
			if (ucSelectQuestion != null)
			{
				ucSelectQuestion.SetScore(questionSettingEntity);
                ucSelectQuestion.CheckIsBigQuestionChoice();
				string score = ucSelectQuestion.getScore();
				if (score != "")
				{
					tbxSumScore.Text = score;
				}
			}

			UpdateDataGridCategoryItemScoreList();
		}
        #endregion

        /// <summary>
        /// Gets the mark value list.
        /// </summary>
        /// <param name="dr">The drv.</param>
        /// <returns></returns>
        private ObservableCollection<string> GetMarkValueList(DataRowView dr)
		{
			// This overload builds the same list as GetSingleMarkValueList but reads Choices
			// through a DataRowView.
			ObservableCollection<string> markValueList = new ObservableCollection<string>();
			markValueList.Add("");
            string[] choices = ((string)dr[QuestionSettingEntity.GetColumnName_displayTable_Choices()]).Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));
			foreach (string choice in choices)
			{
				if (!(markValueList.Contains(choice)))
				{
					markValueList.Add(choice);
				}
			}
			return markValueList;
		}

		/// <summary>
		/// Gets the mark value list.
		/// </summary>
		/// <returns></returns>
		private ObservableCollection<string> GetMarkValueList(int index)
		{
			// This overload reads Choices from the display-table row at index, so index must be
			// below the table's row count.
			ObservableCollection<string> markValueList = new ObservableCollection<string>();
			markValueList.Add("");
			string[] choices = ((string)questionSettingEntity.DisplayQuestionSettingDt.Rows[index][QuestionSettingEntity.GetColumnName_displayTable_Choices()]).Split(Convert.ToChar(QuestionSettingEntity.GetDelimiter_Pipe()));
			foreach (string choice in choices)
			{
				if (!(markValueList.Contains(choice)))
				{
					markValueList.Add(choice);
				}
			}
			return markValueList;
		}

		/// <summary>
		/// GetChildElement
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="reference"></param>
		/// <param name="childIdx"></param>
		/// <returns></returns>
		private T GetChildElement<T>(DependencyObject reference, int childIdx) where T : FrameworkElement
		{
			// childIdx must be below the reference's visual child count, because
			// VisualTreeHelper.GetChild throws otherwise.
			DependencyObject child = VisualTreeHelper.GetChild(reference, childIdx);

			if (child == null) return null;

			// A direct child of type T is returned at once. Otherwise the child's own children are
			// searched in order, and the first match ends the loop.
			if (child is T) return child as T;


			// If child has no children, the loop doesn't run, and the result is the reference cast
			// to T, or null.
			DependencyObject childOfChild = reference;
			int MaxChildIndex = VisualTreeHelper.GetChildrenCount(child);

			for (int i = 0; i < MaxChildIndex; i++)
			{
				childOfChild = (DependencyObject)GetChildElement<T>(child, i);

				if (childOfChild != null)
					break;
			}

			return childOfChild as T;
		}

		/// <summary>
		/// 得点一括変更ボタンを押してください
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void btnScoreSetting_Click(object sender, RoutedEventArgs e)
		{
			// The two range boxes may be picked in either order. Their indexes are swapped so that
			// the loop runs from low to high: 5 and 2 become 2 to 5. The indexes are used directly
			// as display-table row indexes.
			int iStartRange = cmbStartRange1.SelectedIndex;
			int iEndRange = cmbEndRange1.SelectedIndex;
			if (iStartRange > iEndRange)
			{
				iStartRange = cmbEndRange1.SelectedIndex;
				iEndRange = cmbStartRange1.SelectedIndex;
			}

			// A leading or trailing decimal point is padded with zero, so ".5" becomes "0.5" and
			// "3." becomes "3.0". The padded text is written back to the box.
			if (tbxScore.Text.StartsWith(".")) tbxScore.Text = "0" + tbxScore.Text;
			if (tbxScore.Text.EndsWith(".")) tbxScore.Text = tbxScore.Text + "0";

			// An empty box is reset to "0", and the click ends without changing any row or total.
			if (tbxScore.Text.Length == 0)
			{
				tbxScore.Text = "0";
				return;
			}

			for (int i = iStartRange; i <= iEndRange; i++)
			{
				// StrConv with Narrow turns wide characters, such as full-width digits, into their
				// narrow forms before the text is processed for each row.
				string scoreText = Microsoft.VisualBasic.Strings.StrConv(tbxScore.Text.Trim(), Microsoft.VisualBasic.VbStrConv.Narrow, 0x0411);

				QuestionSettingEntity.ScoringTypeEnum scoringType = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
				string questionname = questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
				// numMark and pointDeduction rows pass the text through
				// deleteScorePointsAfterComma. Every other type uses TransformScoreText, which
				// also gets the question name and the entity, so each row may receive different
				// text.
				if (scoringType == QuestionSettingEntity.ScoringTypeEnum.numMark
					|| scoringType == QuestionSettingEntity.ScoringTypeEnum.pointDeduction)
				{

					scoreText = deleteScorePointsAfterComma(scoreText);
				}
				else
				{

					scoreText = QuestionSettingManager.TransformScoreText(scoreText, questionname, questionSettingEntity);
				}
				// With the score radio button checked, the score column is set; otherwise the
				// score-down column is set.
				if (rdbScore.IsChecked == true)
				{
					// Rows of type PluralMarkChoice, judgeByUser, normal or none fail this test,
					// so their score is not changed here.
					if (scoringType != QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice
					&& scoringType != QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice
					&& scoringType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser
					&& scoringType != QuestionSettingEntity.ScoringTypeEnum.normal
					&& scoringType != QuestionSettingEntity.ScoringTypeEnum.none
					&& scoringType != QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice
					&& scoringType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser
					&& scoringType != QuestionSettingEntity.ScoringTypeEnum.normal
					&& scoringType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser
					)
					{
                            if (scoringType == QuestionSettingEntity.ScoringTypeEnum.normal
                               || scoringType == QuestionSettingEntity.ScoringTypeEnum.MatchPartial)
                            {
                                // For MatchPartial rows, setScore_MatchPartial receives the row
                                // index and processed text before the score cell itself is
                                // written.
                                setScore_MatchPartial(i, scoreText);
                            }
                            DataRow dataRow = questionSettingEntity.DisplayQuestionSettingDt.Rows[i];
							dataRow[QuestionSettingEntity.GetColumnName_displayTable_Score()] = scoreText;

						if (scoringType == QuestionSettingEntity.ScoringTypeEnum.normal)
						{
							bool isDegitalCategory = questionSettingEntity.CheckDegitalScoringMarkCategory(questionname);
							bool isWritingCategory = questionSettingEntity.CheckWritingScoreMarkCategory(questionname);
							bool isAddWritingCategory = questionSettingEntity.CheckWritingScoreMarkAddCategory(questionname);
							string correctAnswerChk = questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();

							if (scoreText.Length > 0 || correctAnswerChk.Length > 0)
							{
								int newScoringType = 0;
								if (isDegitalCategory)
								{

									if (scoreText == "0,0")
									{
										newScoringType = (int)QuestionSettingEntity.ScoringTypeEnum.normal;
									}
									else
									{
										newScoringType = (int)QuestionSettingEntity.ScoringTypeEnum.numMark;
									}
								}
								if (isWritingCategory)
								{
									newScoringType = (int)QuestionSettingEntity.ScoringTypeEnum.judgeByUser;
								}
								if (isAddWritingCategory)
								{
									newScoringType = (int)QuestionSettingEntity.ScoringTypeEnum.judgeByUser;
								}
								questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = newScoringType;
								}
							}
						else if (scoringType == QuestionSettingEntity.ScoringTypeEnum.numMark)
						{
							// A numMark row whose processed score is "0,0" has its scoring type
							// set back to normal.
							if (scoreText == "0,0")
							{
								questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = (int)QuestionSettingEntity.ScoringTypeEnum.normal;
							}

						}
						else if (scoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser)
						{
							if (scoreText == "0")
							{
								questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = (int)QuestionSettingEntity.ScoringTypeEnum.normal;
							}
						}
					}
				}
				else
				{
					// In score-down mode, PluralMarkChoice rows and rows whose question is in the
					// digital or writing category are left unchanged.
					if (scoringType != QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice
						&& !questionSettingEntity.CheckDegitalScoringMarkCategory(questionname)
						&& !questionSettingEntity.CheckWritingScoreMarkCategory(questionname))
					{
						DataRow dataRow = questionSettingEntity.DisplayQuestionSettingDt.Rows[i];
						dataRow[QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()] = scoreText;
					}
				}
			}
			// The totals are recomputed once after the loop, in the same way as in
			// dataGrid_SelectedCellsChanged.
			questionSettingEntity.ResetPointAllocation();
			tbxSumScore.Text = questionSettingEntity.PointAllocation.ToString();
			if (ucSelectQuestion != null)
			{
				ucSelectQuestion.SetScore(questionSettingEntity);
				ucSelectQuestion.CheckIsBigQuestionChoice();
				string score = ucSelectQuestion.getScore();
				if (score != "")
				{
					tbxSumScore.Text = score;
				}
			}

			UpdateDataGridCategoryItemScoreList();
			isEdited = true;
		}

		/// <summary>
		/// Clears the button_ click.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void btnClear_Click(object sender, RoutedEventArgs e)
		{
			// isDigiRakuQuestionnaire selects both the confirmation text and what is cleared:
			// either the questionnaire items are set to defaults, or the answers, scores, scoring
			// types and category cells are cleared.
			string message = "";
			if (isDigiRakuQuestionnaire)
			{
				message = "設問設定をクリアしてもよろしいですか。";
			}
			else
			{
				message = "正解配点設定をクリアしてもよろしいですか。";
			}
			// No is the default button, so pressing Enter keeps the current settings.
			if (MessageBox.Show(this, message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)
			{
				if (isDigiRakuQuestionnaire)
				{
					foreach (QuestionnaireTableItem questionnaireTableItem in questionnaireTableItemList)
					{
						questionnaireTableItem.SetDefaultValue();
					}
				}
				else
				{
					questionSettingEntity.ResetCorrectAnswerAndScoreAndScoringType();
					// Every category column of every display row is blanked. Category rows marked
					// deleted are skipped, because reading a deleted row's column throws.
					foreach (DataRow dr in questionSettingEntity.DisplayQuestionSettingDt.Rows)
					{
						foreach (DataRow crow in questionSettingEntity.QuestionCategoryDt.Rows)
						{
							if (crow.RowState != DataRowState.Deleted)
							{
								dr[crow[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString()] = "";
							}
						}
					}

					questionSettingEntity.QuestionTableGroupOwner.Clear();

					DrawingDataGrid();

					SetAllScoringTypeControl();
					TransformScoreText();
					questionSettingEntity.ResetPointAllocation();
					tbxSumScore.Text = questionSettingEntity.PointAllocation.ToString();
					if (ucSelectQuestion != null)
					{
						ucSelectQuestion.SetScore(questionSettingEntity);
						string score = ucSelectQuestion.getScore();
						if (score != "")
						{
							tbxSumScore.Text = score;
						}
						// The control's score is read into the total before Clear is called on the
						// control.
						ucSelectQuestion.Clear();
					}

					UpdateDataGridCategoryItemScoreList();
					isEdited = true;
				}
			}
		}

		/// <summary>
		/// 分類削除
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void btnDeleteCategory_Click(object sender, RoutedEventArgs e)
		{
			if (cmbCategoryGroup.SelectedValue != null)
			{
				if (cmbCategoryGroup.Items.Count > 0)
				{
					// Yes is the default button here, unlike in the clear confirmation.
					if (MessageBox.Show("選択されている分類を削除をしてもよろしいでしょうか？", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes) == MessageBoxResult.Yes)
					{
						string name = (cmbCategoryGroup.SelectedValue as DataRowView)["QUESTIONCATEGORYNAME"].ToString();
						// 分類ー項目テーブル処理
						for (int i = questionSettingEntity.QuestionCategoryItemMaster.Rows.Count - 1; i >= 0; i--)
						{
							// The item master is walked from the end backwards so that indexes
							// stay valid when Delete removes a newly added row outright. Rows
							// already marked deleted are skipped, because their columns can't be
							// read.
							DataRow dr = questionSettingEntity.QuestionCategoryItemMaster.Rows[i];
							if (dr.RowState != DataRowState.Deleted)
							{
								if (dr["QUESTIONCATEGORYNAME"].ToString() == name)
								{
									dr.Delete();
								}
							}
						}

						// 削除処理
						QuestionSettingManager.RemoveQuestionCategory(name, ref questionSettingEntity);

						// maxDisplayIndex is reset to 0, or to 1 when withScorer is set.
						maxDisplayIndex = 0;
						if (withScorer)
						{
							maxDisplayIndex++;
						}

						// DataContext is set to null before being assigned the same table again,
						// so the bindings are refreshed and pick up the changed columns.
						dataGrid.DataContext = null;
						dataGrid.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
						// hasUserHandle is false while the combo box is rebound and its first
						// category, if any, is selected, and it is set back to true afterwards.
						hasUserHandle = false;
						cmbCategoryGroup.DataContext = null;
						cmbCategoryGroup.DataContext = questionSettingEntity.QuestionCategoryDt;
						if (cmbCategoryGroup.Items.Count > 0)
						{
							cmbCategoryGroup.SelectedIndex = 0;
						}
						hasUserHandle = true;
						UpdateCmbCategoryItemDataContext();
						UpdateDataGridCategoryItemScoreList();
						SetQuestionNameType();
						isEdited = true;
						UpdateTimerStart();
					}
				}
			}
		}

		/// <summary>
		/// 分類編集
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void btnEditCategory_Click(object sender, RoutedEventArgs e)
		{
			if (cmbCategoryGroup.SelectedValue != null)
			{
				// The selected index is saved before the dialog opens and set again after the
				// rebind, so the same category stays selected.
				int lastSelectedIndex = cmbCategoryGroup.SelectedIndex;

				string categoryName = (cmbCategoryGroup.SelectedValue as DataRowView)["QUESTIONCATEGORYNAME"].ToString();
				CategoryItemWindow categoryItemWindow = new CategoryItemWindow(questionSettingEntity, categoryName);
				categoryItemWindow.Owner = this;
				categoryItemWindow.Icon = Icon;
				// Nothing is refreshed unless the dialog returns true.
				bool? result = categoryItemWindow.ShowDialog();
				if (result == true)
				{
					dataGrid.DataContext = null;
					dataGrid.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
					// UpdateLayout runs a layout pass right away, so the grid is arranged with the
					// rebound table before the category lists and scores are updated.
					dataGrid.UpdateLayout();
					hasUserHandle = false;
					cmbCategoryGroup.DataContext = null;
					cmbCategoryGroup.DataContext = questionSettingEntity.QuestionCategoryDt;
					cmbCategoryGroup.SelectedIndex = lastSelectedIndex;
					hasUserHandle = true;
					UpdateCmbCategoryItemDataContext();
					UpdateDataGridCategoryItemScoreList();
					SetQuestionNameType();
					isEdited = true;
					UpdateTimerStart();
				}
			}
		}

		/// <summary>
		/// 分類追加
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void btnAddCategory_Click(object sender, RoutedEventArgs e)
		{
			// The constructor without a category name is the one used for adding a new category.
			CategoryItemWindow categoryItemWindow = new CategoryItemWindow(questionSettingEntity);
			categoryItemWindow.Owner = this;
			categoryItemWindow.Icon = Icon;
			bool? result = categoryItemWindow.ShowDialog();
			if (result == true)
			{
				maxDisplayIndex = 0;
				if (withScorer)
				{
					maxDisplayIndex++;
				}
				dataGrid.DataContext = null;
				dataGrid.DataContext = questionSettingEntity.DisplayQuestionSettingDt;
				dataGrid.UpdateLayout();
				hasUserHandle = false;
				cmbCategoryGroup.DataContext = null;
				cmbCategoryGroup.DataContext = questionSettingEntity.QuestionCategoryDt;
				// After the rebind, the last combo box item is selected, which is the new category
				// when new rows are added at the end.
				cmbCategoryGroup.SelectedIndex = cmbCategoryGroup.Items.Count - 1;
				hasUserHandle = true;
				UpdateCmbCategoryItemDataContext();
				UpdateDataGridCategoryItemScoreList();
				SetQuestionNameType();
				isEdited = true;
				UpdateTimerStart();
			}
		}
	}
}
