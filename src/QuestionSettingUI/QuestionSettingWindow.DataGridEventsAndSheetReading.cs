/*
 * Handles the question-setting window's grid cell edits, its context menu, the input-method
 * switching and the buttons that read correct-answer and score sheets. Cell edits copy category
 * item text into DisplayQuestionSettingDt and add unseen item names to QuestionCategoryItemMaster.
 * Score edits are normalised according to the row's scoring type and may be copied down to
 * continuation rows. The context menu is rebuilt from the selected rows' scoring types each time
 * it opens. Sheet reading picks its path from the sheet's freeFormat option and from whether
 * scoring mark categories exist. While results are rebound into the grid, hasUserHandle is cleared
 * so the category selection handler does not react, and isEdited records unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Core;
using static Core.BaseDAO;
using Definition;
using static Definition.Enums;
using Definition.QuestionSetting;
using CommonReaderUI;
using CommonSettingIF;
using DigiRakuIF;
using BeldeBex;
using DigiRakuFreeFormatIF;
using QuestionSettingIF;
using Microsoft.VisualBasic;

namespace QuestionSettingUI
{
    public partial class QuestionSettingWindow : Window
    {
        #region カテゴリ関係以外のイベント
        #region DataGridコントロール
        /// <summary>
        /// イベント：詳細配点　DataGridセル編集時
        /// </summary>
        /// <param name="sender">処理対象オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void dataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // The correct-answer column never holds category items, so it skips the category
            // search. Every other column, including the score columns, is matched against the
            // category names below and falls through when none match.
            if ((string)e.Column.Header != QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer())
            {
                //カテゴリ別列
                DataRowView tableRow = e.Row.Item as DataRowView;
                TextBox textBox = (TextBox)e.Column.GetCellContent(tableRow);
                foreach (DataRow row in questionSettingEntity.QuestionCategoryDt.Rows)
                {
                    // Rows marked Deleted are skipped because reading their fields through the
                    // default row version throws.
                    if (row.RowState == DataRowState.Deleted)
                    {
                        continue;
                    }

                    string categoryName = row[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()].ToString();
                    if ((string)e.Column.Header == categoryName)
                    {
                        // When the trimmed text is empty, the cell only loses its whitespace. This
                        // method then writes nothing to the display table or to the item master.
                        string itemText = textBox.Text.Trim();
                        if (string.IsNullOrEmpty(itemText))
                        {
                            textBox.Text = itemText;
                            break;
                        }

                        List<string> itemNameList = new List<string>();
                        foreach (DataRow dataRow in questionSettingEntity.QuestionCategoryItemMaster.Rows)
                        {
                            // Only items belonging to the current ParentID and this category name
                            // are collected. Duplicate names are collapsed, so the count reflects
                            // distinct item names.
                            if ((dataRow.RowState != DataRowState.Deleted) && (long.Parse(dataRow["PARENTID"].ToString()) == questionSettingEntity.ParentID))
                            {
                                if (dataRow["QUESTIONCATEGORYNAME"].ToString() == categoryName)
                                {
                                    string itemName = dataRow["QUESTIONCATEGORYITEMNAME"].ToString();
                                    if (!itemNameList.Contains(itemName))
                                    {
                                        itemNameList.Add(itemName);
                                    }
                                }
                            }
                        }
                        // The grid row index is used directly as the table row index, so the
                        // grid's row order must match DisplayQuestionSettingDt's row order.
                        questionSettingEntity.DisplayQuestionSettingDt.Rows[e.Row.GetIndex()][categoryName] = itemText;
                        // A name typed for the first time becomes a new master item, so it can be
                        // picked from the category item combo box later.
                        if (!itemNameList.Contains(itemText))
                        {
                            DataRow newItemRow = questionSettingEntity.QuestionCategoryItemMaster.NewRow();
                            // The ID is set to 0 for a row that exists only in memory; no ID has
                            // been assigned yet.
                            newItemRow["QUESTIONCATEGORYITEMMASTERID"] = 0;
                            newItemRow["PARENTID"] = questionSettingEntity.ParentID;
                            newItemRow["QUESTIONCATEGORYID"] = long.Parse(row[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()].ToString());
                            newItemRow["QUESTIONCATEGORYNAME"] = categoryName;
                            newItemRow["QUESTIONCATEGORYITEMNAME"] = itemText;
                            // The new item goes after the existing ones. For example, with two
                            // distinct names already present its order is 3.
                            newItemRow["QUESTIONCATEGORYITEMORDER"] = itemNameList.Count + 1;
                            // QuestionCmbCategoryItemプロパティを介さずにデーテーブルに追加している
                            questionSettingEntity.QuestionCategoryItemMaster.Rows.Add(newItemRow);
                            // The item combo box and the per-item score list are refreshed after
                            // the master table changes, so they show the new name.
                            UpdateCmbCategoryItemDataContext();
                            UpdateDataGridCategoryItemScoreList();
                        }
                        break;
                    }
                }
            }

            //配点列
            if ((string)e.Column.Header == QuestionSettingEntity.GetColumnName_displayTable_Score() ||
                (string)e.Column.Header == QuestionSettingEntity.GetColumnName_displayTable_ScoreDown())
            {
                DataRowView tableRow = e.Row.Item as DataRowView;
                TextBox textBox = (TextBox)e.Column.GetCellContent(tableRow);
                // The question name is what the entity uses to tell whether a row is digitally
                // scored or writing-scored.
                string category = questionSettingEntity.DisplayQuestionSettingDt.Rows[e.Row.GetIndex()][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                bool isDegital = questionSettingEntity.CheckDegitalScoringMarkCategory(category);
                bool isWritingScore = questionSettingEntity.CheckWritingScoreMarkCategory(category);
                // Full-width characters are converted to half-width under the Japanese locale
                // (1041), so a value such as "１．５" becomes "1.5" before it is parsed.
                String scoreCheck = Strings.StrConv(textBox.Text, VbStrConv.Narrow, 1041); //全角を半角に変換
                decimal scoreAsDecimal;
                // Enum.Parse accepts either a member name or a numeric string. The stored value
                // therefore stays parsable even after the int written further down. Any other text
                // throws.
                QuestionSettingEntity.ScoringTypeEnum scienceCheck = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[e.Row.GetIndex()][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                if (scienceCheck == QuestionSettingEntity.ScoringTypeEnum.Skip || scienceCheck == QuestionSettingEntity.ScoringTypeEnum.normal)
                {
                    //科学の場合は、科学配点の処理を行う。

                    //カンマの後ろのスコアの部分を削除して再び連結する
                    scoreCheck = deleteScorePointsAfterComma(scoreCheck);
                }
                else
                {
                    scoreCheck = QuestionSettingManager.TransformScoreText(scoreCheck, category, questionSettingEntity);
                }
                // Digital and writing-score rows keep the transformed text as it is, because their
                // scores are not single decimals; the digital skip score "0,0" is one example.
                if (isDegital || isWritingScore)
                {
                    textBox.Text = scoreCheck;
                }
                else
                {
                    // Unparsable or negative input is reset to "0". The early return also skips
                    // the score-column follow-up below and the isEdited flag at the end.
                    if (!decimal.TryParse(scoreCheck, out scoreAsDecimal) || decimal.Parse(scoreCheck) < 0)
                    {
                        textBox.Text = "0";
                        return;
                    }

                    // Bare decimal points are padded. For example, ".5" becomes "0.5" and "3."
                    // becomes "3.0".
                    if (scoreCheck.StartsWith("."))
                    {
                        textBox.Text = "0" + scoreCheck;
                    }
                    else if (scoreCheck.EndsWith("."))
                    {
                        textBox.Text = scoreCheck + "0";
                    }
                    else
                    {
                        textBox.Text = scoreCheck;
                    }
                }
                // Only the main score column, not the score-down column, propagates its value or
                // re-evaluates the skip state.
                if ((string)e.Column.Header == QuestionSettingEntity.GetColumnName_displayTable_Score())
                {// 配点
                    if (scienceCheck == QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull || scienceCheck == QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial)
                    {
                        //同数複数かんまの場合は、同数複数かんま配点を、以下の行すべてにつける
                        setScore_MatchPartial(e.Row.GetIndex(), textBox.Text);
                    }
                    if (scienceCheck == QuestionSettingEntity.ScoringTypeEnum.Skip)
                    {
                        //採点対象外の場合で、配点が未入力の場合は、
                        //採点タイプは、手入力か科学を合わせて表示しているような場合なので
                        //配点は「採点対象外」を設定し、採点タイプは、未入力とする。
                        string correctAnswer = questionSettingEntity.DisplayQuestionSettingDt.Rows[e.Row.GetIndex()][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();
                        // When the score and the correct answer are both empty, the row's scoring
                        // type is left unchanged.
                        if ((textBox.Text.Length > 0) || (correctAnswer.Length > 0))
                        {//全て空欄の場合は「採点対象外」にしない
                            // The value starts at 0 and is changed only by the branches below. A
                            // digital row becomes Skip only for exactly "0,0". A non-digital row
                            // becomes Skip only for "0" with no correct answer.
                            int valuateType = 0;
                            if (isDegital)
                            {
                                if (textBox.Text == "0,0") // デジタル採点は配点が"0,0"
                                {
                                    valuateType = (int)QuestionSettingEntity.ScoringTypeEnum.Skip;
                                }
                                else
                                {
                                    valuateType = (int)QuestionSettingEntity.ScoringTypeEnum.judgeByUser;
                                }
                            }
                            else
                            {
                                if ((textBox.Text == "0") && (correctAnswer.Length == 0))
                                {
                                    valuateType = (int)QuestionSettingEntity.ScoringTypeEnum.Skip;
                                }
                            }
                            // The int is stored in the scoring-type column; later Enum.Parse calls
                            // read it back as a numeric string.
                            questionSettingEntity.DisplayQuestionSettingDt.Rows[e.Row.GetIndex()][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = valuateType;
                        }
                    }
                }
            }
            // This flag drives the unsaved-changes confirmation when the window closes.
            isEdited = true; // 編集して保存せず閉じてしまった場合の確認メッセージ処理
        }

        //firstQuestionDisplayRowIndex:　複数行に跨る採点タイプの最初の行
        private void setScore_MatchPartial(int firstQuestionDisplayRowIndex, String scoreText)
        {
            // Scanning starts at the row after the first row of the block, because the first row
            // already holds the score. Each following row whose scoring type is MatchConsecutionOR
            // receives the score. For example, a block starting at row 4 with rows 5 and 6 of that
            // type and row 7 of another type updates rows 5 and 6 only.
            int rowIndex = firstQuestionDisplayRowIndex + 1;
            QuestionSettingEntity.ScoringTypeEnum lines = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
            while (lines == QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR)
            {
                questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_Score()] = scoreText;

                rowIndex += 1;
                // The loop stops at the end of the table, so a block that reaches the last row
                // ends there.
                if (!(questionSettingEntity.DisplayQuestionSettingDt.Rows.Count > rowIndex))
                {
                    return;
                }
                lines = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
            }
        }

        #region コンテキストメニュ
        /// <summary>
        /// イベント：詳細配点　コンテキストメニュー表示時
        /// </summary>
        /// <param name="sender">処理対象オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void dataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // When there are no rows, or no cells are selected, the method returns without
            // replacing dataGrid.ContextMenu. Whatever menu was assigned before stays in place.
            if (questionSettingEntity.DisplayQuestionSettingDt.Rows.Count == 0)
            {
                return;
            }

            // Several selected cells can share a row, so row indices are collected once each and
            // then sorted. For example, cells in rows 5, 3 and 5 give [3, 5].
            List<int> selectedRowIndexList = new List<int>();
            foreach (DataGridCellInfo item in dataGrid.SelectedCells)
            {
                int rowIndex = dataGrid.Items.IndexOf(item.Item);
                if (!selectedRowIndexList.Contains(rowIndex))
                {
                    selectedRowIndexList.Add(rowIndex);
                }
            }
            selectedRowIndexList.Sort();
            if (selectedRowIndexList.Count == 0)
            {
                return;
            }

            // Skip, none, judgeByUser and normal count as plain types. Any other type in the
            // selection sends it down the multi-row scoring-type branch.
            bool exist_NotNormalCategory = false;
            foreach (int rowIndex in selectedRowIndexList)
            {
                QuestionSettingEntity.ScoringTypeEnum currentScoringType = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                switch (currentScoringType)
                {
                    case QuestionSettingEntity.ScoringTypeEnum.Skip:
                    case QuestionSettingEntity.ScoringTypeEnum.none:
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    case QuestionSettingEntity.ScoringTypeEnum.normal:
                        break;

                    default:
                        exist_NotNormalCategory = true;
                        break;
                }
            }
            ContextMenu contextMenu = new ContextMenu();
            if (exist_NotNormalCategory)
            {
                if (selectedRowIndexList.Count == 1)
                {
                    // For a single row, the menu offers the type found at the row returned by
                    // GetStartRowIndexOfScoringType. It is offered only when that type is one of
                    // the six listed.
                    int startIndex = GetStartRowIndexOfScoringType(selectedRowIndexList[0]);
                    QuestionSettingEntity.ScoringTypeEnum startType = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[startIndex][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                    switch (startType)
                    {
                        case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                        case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                        case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                        case QuestionSettingEntity.ScoringTypeEnum.numMark:
                            contextMenu.Items.Add(GetMenuItem(scoringType.GetScoringTypeDisplayName(startType), new RoutedEventHandler(Drawing_Click), scoringType.GetScoringTypeColor(startType)));
                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    // With several rows, a type item is added only when every selected row has the
                    // same start row. The item then uses the first selected row's own type, and
                    // only PluralMarkChoice, PluralMarkMatchPartial and numMark are offered.
                    if (!CheckMaltiScoringType(selectedRowIndexList))
                    {
                        int startIndex = GetStartRowIndexOfScoringType(selectedRowIndexList[0]);
                        QuestionSettingEntity.ScoringTypeEnum contextType = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[selectedRowIndexList[0]][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                        switch (contextType)
                        {
                            case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                            case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
                            case QuestionSettingEntity.ScoringTypeEnum.numMark:
                                contextMenu.Items.Add(GetMenuItem(scoringType.GetScoringTypeDisplayName(contextType), new RoutedEventHandler(Drawing_Click), scoringType.GetScoringTypeColor(contextType)));
                                break;
                        }
                    }
                }
                // The release item is always added in this branch, even when no type item was, and
                // it is shown in white.
                contextMenu.Items.Add(GetMenuItem("解除", new RoutedEventHandler(Drawing_Click), System.Windows.Media.Color.FromRgb(255, 255, 255)));
                dataGrid.ContextMenu = contextMenu;
            }
            else
            {
                if (selectedRowIndexList.Count == 1)
                {
                    //選択した設問が通常採点の場合
                    string category = questionSettingEntity.DisplayQuestionSettingDt.Rows[selectedRowIndexList[0]][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                    string correctAnswer = questionSettingEntity.DisplayQuestionSettingDt.Rows[selectedRowIndexList[0]][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();
                    // The candidate types for one plain row depend on its question name and
                    // correct answer. Each candidate is added only if
                    // scoringType.GetUseScoringType allows it.
                    List<QuestionSettingEntity.ScoringTypeEnum> types = questionSettingEntity.GetSingleQuestionScoringTypeList(category, correctAnswer);
                    //採点タイプをコンテキストメニューに追加する
                    foreach (QuestionSettingEntity.ScoringTypeEnum settingType in types)
                    {
                        if (scoringType.GetUseScoringType(settingType))
                        {
                            contextMenu.Items.Add(GetMenuItem(scoringType.GetScoringTypeDisplayName(settingType), new RoutedEventHandler(Drawing_Click), scoringType.GetScoringTypeColor(settingType)));
                        }
                    }
                }
                else
                {
                    //選択した設問が通常採点が複数の場合

                    //使用可能な採点タイプの問題番号と正解記号列を保持するリスト
                    List<string> category = new List<string>();
                    List<string> correctAnswer = new List<string>();

                    //柔軟にドラッグ選択できるようにする
                    if (questionSettingEntity.checkExistGroup(questionSettingEntity.DisplayQuestionSettingDt.Rows[selectedRowIndexList[0]][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString()))
                    {
                        selectedRowIndexList = questionSettingEntity.getGroupRowIndex(questionSettingEntity.DisplayQuestionSettingDt.Rows[selectedRowIndexList[0]][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString());
                    }
                    //使用可能な採点タイプの問題番号と正解記号列を配列に登録
                    foreach (int rowIndex in selectedRowIndexList)
                    {
                        category.Add(questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString());
                        correctAnswer.Add(questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString());
                    }

                    //選択した通常採点の採点タイプを取得(選択で通常採点が含まれていない場合は、採点タイプが帰ってこない)
                    List<QuestionSettingEntity.ScoringTypeEnum> types = questionSettingEntity.GetMultiQuestionScoringTypeList(category, correctAnswer);

                    // A null list means the selection mixes plain and writing-scored questions.
                    // The message box is shown, and the menu is assigned empty.
                    if (types == null)
                    {
                        MessageBox.Show("通常採点タイプの設問と記述採点タイプの設問が混ざっています。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Information);
                        dataGrid.ContextMenu = contextMenu;
                        return;
                    }
                    // An empty list means no type fits the whole selection, so the menu is
                    // assigned with no items.
                    if (types.Count == 0)
                    {
                        dataGrid.ContextMenu = contextMenu;
                        return;
                    }

                    //採点タイプをコンテキストメニューに追加する
                    foreach (QuestionSettingEntity.ScoringTypeEnum settingType in types)
                    {
                        if (scoringType.GetUseScoringType(settingType))
                        {
                            contextMenu.Items.Add(GetMenuItem(scoringType.GetScoringTypeDisplayName(settingType), new RoutedEventHandler(Drawing_Click), scoringType.GetScoringTypeColor(settingType)));
                        }
                    }
                }

                dataGrid.ContextMenu = contextMenu;
            }
        }

        //選択行が複数の採点タイプに跨っているかのチェック
        private bool CheckMaltiScoringType(List<int> selectedRowIndexList)
        {
            // Rows count as one scoring-type block when GetStartRowIndexOfScoringType returns the
            // same start row for each of them. The first row's start is compared against every
            // other selected row, and the first difference returns true. The list must not be
            // empty.
            int startIndex = GetStartRowIndexOfScoringType(selectedRowIndexList[0]);
            for (int rowIndex = 1; rowIndex < selectedRowIndexList.Count; rowIndex++)
            {
                if (startIndex != GetStartRowIndexOfScoringType(selectedRowIndexList[rowIndex]))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion コンテキストメニュ

        /// <summary>
        /// イベント：配点テキストボックス　テキスト変更時
        /// </summary>
        /// <param name="sender">処理対象オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void tbxScore_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// イベント：配点テキストボックス　テキストの値が入力された時
        /// </summary>
        /// <param name="sender">処理対象オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void tbxScore_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all the text on focus means typing replaces the old score instead of
            // appending to it.
            TextBox txtBox = sender as TextBox;
            if (txtBox == null) return;

            txtBox.SelectAll();  //配点テキストボックスをクリックしたときに表示文字をすべて選択する
        }
        #endregion DataGridコントロール

        #region その他コントロール
        /// <summary>
        /// イベント：テキストボックスのフォーカスが当たった時
        /// </summary>
        /// <param name="sender">処理対象オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void Ime_On(object sender, RoutedEventArgs e)
        {
            // 全角入力に切替え
            System.Windows.Input.InputMethod.Current.ImeState = InputMethodState.On;
        }

        /// <summary>
        /// イベント：テキストボックスのフォーカスが外れた時
        /// </summary>
        /// <param name="sender">処理対象オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void Ime_Off(object sender, RoutedEventArgs e)
        {
            // 半角入力に切替え
            System.Windows.Input.InputMethod.Current.ImeState = InputMethodState.Off;
        }

        /// <summary>
        /// イベント：設問カテゴリ項目　選択値変更時
        /// </summary>
        /// <param name="sender">処理対象オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void cmbCategoryGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // hasUserHandle is false while the grid is rebound after a sheet read, so the combo
            // box and the score list are refreshed only for changes made by the user.
            if (hasUserHandle == true)
            {
                UpdateCmbCategoryItemDataContext();
                UpdateDataGridCategoryItemScoreList();
            }
        }
        #endregion その他コントロール
        #endregion カテゴリ関係以外のイベント

        #region ウィンドウ一覧
        /// <summary>
        /// 各ボタン表示制御
        /// </summary>
        private void enableReadingSheet()
        {
            // The sheet's "freeFormat" option is read under the MarkCategory attribute first. It
            // falls back to the freeFormat attribute only when the first lookup returns no values.
            DataRow sheet = sheetInfoEntity.GetSheet(sheetType);
            long sheetCategoryId = (long)sheet["ID"];
            string[] options = sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.MarkCategory, (Int32)sheetCategoryId, "freeFormat");

            if (options.Length == 0)
            {
                options = sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.freeFormat, (Int32)sheetCategoryId, "freeFormat");
            }

            IEnumerable<DataRow> scoreMarkCategories = sheetInfoEntity.GetMarkCategories_Scoring();

            // The comparison is case-sensitive, and only the first value counts. Any value other
            // than exactly "TRUE" or "FALSE", or no value at all, falls through to the final
            // branch.
            if (options.Length != 0 && options[0] == "TRUE")
            {
                // For "TRUE", the free-format button is shown. The read button is shown only if
                // the sheet has scoring mark categories.
                btnFreeFormat.Visibility = Visibility.Visible;
                btnReadSheet.Content = "正解/配点\r\nシート読み取り";
                if (scoreMarkCategories.Count() > 0)
                {
                    btnReadSheet.Visibility = Visibility.Visible;
                }
                else
                {
                    btnReadSheet.Visibility = Visibility.Hidden;
                }
            }
            else if (options.Length != 0 && options[0] == "FALSE")
            {
                btnReadSheet.Visibility = Visibility.Visible;
                // For "FALSE", the read button is always shown. Its caption mentions scores only
                // when scoring mark categories exist.
                isDisplayReadSheetNotGroup = true;
                if (scoreMarkCategories.Count() > 0)
                {
                    btnReadSheet.Content = "正解/配点\r\nシート読み取り";
                }
                else
                {
                    btnReadSheet.Content = "正解\r\nシート読み取り";
                }
                // The display button is shown only if the answer-sheet image file is already under
                // the save directory's Image folder.
                string displayReadSheetFilePath = QuestionSettingEntity.GetImageSourceFileName(connectionString, parentId); //教科IDから解答用紙名を取得
                string displayReadSheetFileFullPath = System.IO.Path.Combine(System.IO.Path.Combine(currentSaveDirecrotyPath, "Image"), displayReadSheetFilePath); //ファイルのフルパス
                if (System.IO.File.Exists(displayReadSheetFileFullPath))
                { //画像が存在しているのか
                    btnDisplayReadSheet.Visibility = Visibility.Visible;
                }
                else
                {
                    btnDisplayReadSheet.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                btnReadSheet.Visibility = Visibility.Visible;
                btnReadSheet.Content = "正解/配点\r\nシート読み取り";
            }
        }

        /// <summary>
        /// 取り込んだ解答用紙の表示ボタンを押したとき
        /// </summary>
        /// <param name="snder"></param>
        /// <param name="e"></param>
        private void btnDisplayReadSheet_Click(object snder, RoutedEventArgs e)
        {
            // The path is built the same way as in enableReadingSheet. Existence is not checked
            // here, because the button is visible only when the file was found at the last check.
            string displayReadSheetFilePath2 = QuestionSettingEntity.GetImageSourceFileName(connectionString, parentId);
            string displayReadSheetFileFullPath2 = System.IO.Path.Combine(System.IO.Path.Combine(currentSaveDirecrotyPath, "Image"), displayReadSheetFilePath2);

            // The viewer takes an array of paths; here it holds the single sheet image.
            var displayReadSheetFile = new string[] { displayReadSheetFileFullPath2 };
            DisplayReadSheetWindow _DisplayImageWindow = new DisplayReadSheetWindow(displayReadSheetFile, sheetInfoEntity, sheetType);
            _DisplayImageWindow.Owner = this;
            _DisplayImageWindow.Icon = Icon;
            _DisplayImageWindow.ShowDialog();
        }



        /// <summary>
        /// 画像ファイルを開くウィンドウ「正解/配点 シート読み取り」ボタン
        /// </summary>
        /// <param name="sender">処理対象オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void btnReadSheet_Click(object sender, RoutedEventArgs e)
        {
            // The sheet option is resolved the same way as in enableReadingSheet, so the button's
            // caption and its action follow the same rule.
            DataRow sheet = sheetInfoEntity.GetSheet(sheetType);
            long sheetCategoryId = (long)sheet["ID"];
            string[] options = sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.MarkCategory, (Int32)sheetCategoryId, "freeFormat");

            if (options.Length == 0)
            {
                options = sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.freeFormat, (int)sheetCategoryId, "freeFormat");
            }

            IEnumerable<DataRow> scoreMarkCategories = sheetInfoEntity.GetMarkCategories_Scoring();

            if (options.Length != 0 && options[0] == "FALSE")
            {
                // With no scoring mark categories, only the correct answer is read, so ReadSheet
                // runs straight away without the settings dialog.
                if (scoreMarkCategories.Count() == 0)
                {
                    if (this.ReadSheet(1))
                    {
                        string displayReadSheetFilePath = QuestionSettingEntity.GetImageSourceFileName(connectionString, parentId); //教科IDから解答用紙名を取得
                        string displayReadSheetFileFullPath = System.IO.Path.Combine(System.IO.Path.Combine(currentSaveDirecrotyPath, "Image"), displayReadSheetFilePath); //ファイルのフルパス
                        // After a successful read, the display button is updated and the image is
                        // opened at once if the file exists.
                        if (System.IO.File.Exists(displayReadSheetFileFullPath))
                        { //画像が存在しているのか
                            btnDisplayReadSheet.Visibility = Visibility.Visible;
                            var displayReadSheetFile = new string[] { displayReadSheetFileFullPath };
                            DisplayReadSheetWindow _DisplayImageWindow = new DisplayReadSheetWindow(displayReadSheetFile, sheetInfoEntity, sheetType);
                            _DisplayImageWindow.Owner = this;
                            _DisplayImageWindow.Icon = Icon;
                            _DisplayImageWindow.ShowDialog();
                        }
                        else
                        {
                            btnDisplayReadSheet.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else
                {
                    ReadSheetSettingWindow_forFixedFormatSheet readSheetSettingWindow = new ReadSheetSettingWindow_forFixedFormatSheet();
                    readSheetSettingWindow.Owner = this;
                    readSheetSettingWindow.Icon = Icon;
                    readSheetSettingWindow.ShowDialog();

                    if (readSheetSettingWindow.DialogResult == true)
                    {
                        // GetCorrectAnswer selects between two routes: loading results through the
                        // window model with the dialog's read count, or running ReadSheet(1).
                        if (readSheetSettingWindow.GetCorrectAnswer)
                        {
                            // Turns off event handling while the grid is rebound, so
                            // SelectionChanged does not react to the bulk update. It is turned
                            // back on after the load, whether or not it succeeds.
                            hasUserHandle = false;
                            // The grid is redrawn only when the load reports success.
                            // hasUserHandle is restored afterwards in either case.
                            if (windowModel.SetCorrectAnswerAndScoreFromMarkSheet(readSheetSettingWindow.GetReadCount, ref questionSettingEntity)) //ゴーストフォルダを読み込む
                            {
                                // Assigning the same DataTable instance again would not change the
                                // DataContext value, so nulling it first forces WPF to rebind the
                                // grid.
                                dataGrid.DataContext = null; //お作法的に必要らしい
                                dataGrid.DataContext = questionSettingEntity.DisplayQuestionSettingDt; //アイテムソース(DataTable)
                                dataGrid.UpdateLayout(); // 再描画
                                // Colours, scoring-type controls and question-name types are
                                // reapplied after rebinding, because the grid was rebuilt from the
                                // new table.
                                DrawingDataGrid();
                                SetAllScoringTypeControl();
                                SetQuestionNameType();
                                hasUserHandle = true;
                                string displayReadSheetFilePath = QuestionSettingEntity.GetImageSourceFileName(connectionString, parentId); //教科IDから解答用紙名を取得
                                string displayReadSheetFileFullPath = System.IO.Path.Combine(System.IO.Path.Combine(currentSaveDirecrotyPath, "Image"), displayReadSheetFilePath); //ファイルのフルパス
                                if (System.IO.File.Exists(displayReadSheetFileFullPath))
                                { //画像が存在しているのか
                                    btnDisplayReadSheet.Visibility = Visibility.Visible;
                                    var displayReadSheetFile = new string[] { displayReadSheetFileFullPath };
                                    DisplayReadSheetWindow _DisplayImageWindow = new DisplayReadSheetWindow(displayReadSheetFile, sheetInfoEntity, sheetType);
                                    _DisplayImageWindow.Owner = this;
                                    _DisplayImageWindow.Icon = Icon;
                                    _DisplayImageWindow.ShowDialog();
                                }
                                else
                                {
                                    btnDisplayReadSheet.Visibility = Visibility.Hidden;
                                }
                            }
                            hasUserHandle = true;
                        }
                        else
                        {
                            if (ReadSheet(1))
                            {
                                string displayReadSheetFilePath = QuestionSettingEntity.GetImageSourceFileName(connectionString, parentId); //教科IDから解答用紙名を取得
                                string displayReadSheetFileFullPath = System.IO.Path.Combine(System.IO.Path.Combine(currentSaveDirecrotyPath, "Image"), displayReadSheetFilePath); //ファイルのフルパス
                                if (System.IO.File.Exists(displayReadSheetFileFullPath))
                                { //画像が存在しているのか
                                    btnDisplayReadSheet.Visibility = Visibility.Visible;
                                    var displayReadSheetFile = new string[] { displayReadSheetFileFullPath };
                                    DisplayReadSheetWindow _DisplayImageWindow = new DisplayReadSheetWindow(displayReadSheetFile, sheetInfoEntity, sheetType);
                                    _DisplayImageWindow.Owner = this;
                                    _DisplayImageWindow.Icon = Icon;
                                    _DisplayImageWindow.ShowDialog();
                                }
                                else
                                {
                                    btnDisplayReadSheet.Visibility = Visibility.Hidden;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // For free-format sheets, or when no "FALSE" option is present, the general
                // settings dialog is used. Its result is loaded without checking the boolean that
                // the load returns.
                ReadSheetSettingWindow readSheetSettingWindow = new ReadSheetSettingWindow();
                readSheetSettingWindow.Owner = this;
                readSheetSettingWindow.Icon = Icon;
                readSheetSettingWindow.ShowDialog();

                if (readSheetSettingWindow.DialogResult == true)
                {
                    hasUserHandle = false;
                    windowModel.SetCorrectAnswerAndScoreFromMarkSheet(readSheetSettingWindow.GetReadCount, ref questionSettingEntity); //ゴーストフォルダを読み込む
                    dataGrid.DataContext = null; //お作法的に必要らしい
                    dataGrid.DataContext = questionSettingEntity.DisplayQuestionSettingDt; //アイテムソース(DataTable)
                    dataGrid.UpdateLayout(); // 再描画
                    DrawingDataGrid();
                    SetAllScoringTypeControl();
                    SetQuestionNameType();
                    hasUserHandle = true;
                    // This path marks the window as edited, so closing without saving asks for
                    // confirmation.
                    isEdited = true; // 編集して保存せず閉じてしまった場合の確認メッセージ処理
                }
            }

            // These two calls run on every path, including a cancelled dialog.
            UpdateDataGridCategoryItemScoreList();
            UpdateTimerStart();
        }

        /// <summary>
        /// フリーフォーマット設定用ウィンドウを開くウィンドウ「記入枠 取り込み」ボタン
        /// </summary>
        /// <param name="sender">処理対象オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void btnFreeFormat_Click(object sender, RoutedEventArgs e)
        {
            SettingFreeformat();
        }

        /// <summary>
        /// 正解配点シートを読み取るメソッド
        /// </summary>
        private bool ReadSheet(int readCountLimit)
        {
            // Window fields are copied into locals and passed positionally to the FormReading
            // constructor.
            string _connectionString = this.connectionString;
            long _parentId = parentId;
            string _connectString = connStringReadSetting;
            string _connectionStringCommon = sheetInfoEntity.connectionString;
            string _appArgument = "";
            string _strAppMode = "正解配点シート読み取り";
            string currentSaveDirecrotyPath2 = currentSaveDirecrotyPath;
            string[] sheetTypes_read;
            // The agent is used only to expand sheetType into the set of sheet types to read, and
            // is disposed right after.
            using (MultiSheetType_Reading multiSheetTypeAgent = new MultiSheetType_Reading())
            {
                sheetTypes_read = multiSheetTypeAgent.GetSheetTypes(sheetType);
            }

            var saveDirectoryPathCreator = new SheetSaveDirectoryPathCreatorForScoring();

            // Default values for the scanned data units are set before FormReading is created.
            // Both databases are SQLite.
            ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnit(sheetTypes_read, _connectionString, _parentId, _connectionStringCommon, _appArgument, DBType.SQLite, DBType.SQLite, false);

            // readCountLimit is passed through to FormReading; every call in this document passes
            // 1. The mode is the answer-and-score sheet mode.
            FormReading formReading = (new FormReading(_connectionString, _parentId, _connectString, _connectionStringCommon, _appArgument, _strAppMode, currentSaveDirecrotyPath2, saveDirectoryPathCreator, DBType.SQLite, DBType.SQLite, DBType.SQLite, readCountLimit, readSheettype.ansAndScoreSheets, readSheettype_DownloadSheet.normal, null, false, null, false));

            // When WatchFolderPath is false, no dialog is shown and the read counts as failed.
            if (formReading.WatchFolderPath)
            {
                formReading.ShowDialog();
            }
            else
            {
                return false;
            }
            // The read counts as successful only when at least one sheet was processed
            // successfully during the modal dialog.
            if (formReading.totalSuccessCount > 0)
            {
                return true;
            }
            return false;
        }
        #endregion ウィンドウ一覧
    }
}
