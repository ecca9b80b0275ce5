/*
 * Applies a scoring type chosen from a menu to the selected rows of the question-setting grid. It
 * keeps the grid's cell controls and the display table (DisplayQuestionSettingDt) in step.
 * Drawing_Click turns the clicked menu item into a ScoringTypeEnum and routes it. Cancellation
 * goes to CancelScoringType, which finds each block's extent with GetStartRowIndexOfScoringType
 * and GetEndRowIndexOfScoringType, while several other types go to SetScoringTypeControl, which
 * picks per-row control states and passes them to SetRowControl. A type spanning several rows is
 * stored as the type on its first row and repeat on each later row, and the start and end helpers
 * rely on that layout. After the switch the handler redraws the grid and recomputes the point
 * total; an exception anywhere in it is logged to a file and shown in an error window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Definition.QuestionSetting;
using Core.Forms;
using QuestionSettingIF;
using Microsoft.VisualBasic;
using Core;
using System.IO;

namespace QuestionSettingUI
{
    /// <summary>
    /// QuestionSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class QuestionSettingWindow : Window
    {
        /// <summary>
        /// 描画ボタン押下時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Drawing_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //選択列のインデックスを取得
                List<int> selectRowIndex = new List<int>();
                // Several selected cells can share a row, so each row index is added only once.
                // Sorting then makes element 0 the topmost row, which later code treats as the
                // first row of a block.
                for (int i = 0; i < dataGrid.SelectedCells.Count; i++)
                {
                    int item = dataGrid.Items.IndexOf(dataGrid.SelectedCells[i].Item);

                    if (!selectRowIndex.Contains(item))
                    {
                        selectRowIndex.Add(item);
                    }
                }
                selectRowIndex.Sort();

                // Commits any in-progress grid edit before the table is read and rewritten below.
                dataGrid.CommitEdit();

                // The clicked menu item's Name selects the scoring type. A sender that is not a
                // MenuItem leaves this null, and the Name access below then throws into the catch.
                MenuItem chackBox = sender as MenuItem;

                // Only the topmost selected row's question name is used, so the mark-category
                // check and the group lookups below follow that row. With no cell selected,
                // indexing element 0 throws and the catch reports it.
                String questionName = questionSettingEntity.DisplayQuestionSettingDt.Rows[selectRowIndex[0]][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
                bool isScoringMarkCategory = questionSettingEntity.CheckDegitalScoringMarkCategory(questionName);

                //採点方法をEnum型へ変換
                QuestionSettingEntity.ScoringTypeEnum scoreType = scoringType.GetScoringTypeEnum(chackBox.Name, isScoringMarkCategory);

                // Set only by the branches that act on the question's whole group rather than on
                // the selection.
                List<int> selectedRowIndexList = null;
                // Cleared only by the default branch, which then writes the type straight into the
                // selected rows in the loop after the switch.
                bool isScoringTypeSet = true;

                switch (scoreType)
                {
                    // Cancellation resets the blocks that the selected rows belong to.
                    case QuestionSettingEntity.ScoringTypeEnum.none:   //解除
                        CancelScoringType(selectRowIndex, QuestionSettingEntity.ScoringTypeEnum.none);
                        isEdited = true;
                        break;

                    // These types go through SetScoringTypeControl with the selected rows, which
                    // sets the cell controls and also writes the type into the table.
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:  //Tick
                    case QuestionSettingEntity.ScoringTypeEnum.markScoreAdd://正画計点
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring://五区分
                    case QuestionSettingEntity.ScoringTypeEnum.Skip://外国語の男性局
                        SetScoringTypeControl(scoreType, selectRowIndex);
                        isEdited = true;
                        break;

                    // Handed to SetSpecialScoringType with the selected rows. Unlike the branches
                    // above, isEdited is not set here.
                    case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial://選記標準
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                        SetSpecialScoringType(scoreType, selectRowIndex);
                        break;

                    case QuestionSettingEntity.ScoringTypeEnum.group://ブロック
                    case QuestionSettingEntity.ScoringTypeEnum.MatchPartial://スタンプ
                    case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:
                    case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:
                        SetSpecialScoringType(scoreType, selectRowIndex);
                        break;

                    // Handed to SetScoringCriteria with the selected rows; isEdited is not set
                    // here either.
                    case QuestionSettingEntity.ScoringTypeEnum.pointAddition://選記位置
                    case QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
                        SetScoringCriteria(scoreType, selectRowIndex);
                        break;

                    // These types use the selection only for the first row's question name. The
                    // rows actually changed come from getGroupRowIndex for that question.
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:  // 字画（十の位）
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
                        selectedRowIndexList = questionSettingEntity.getGroupRowIndex(questionName);
                        SetScoringTypeControl(scoreType, selectedRowIndexList);
                        isEdited = true;
                        break;

                    // Same group lookup as above, but the rows are handed to
                    // SetSpecialScoringType.
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial://超過字画
                        selectedRowIndexList = questionSettingEntity.getGroupRowIndex(questionName);
                        SetSpecialScoringType(scoreType, selectedRowIndexList);
                        break;

                    // Any other type, including normal, skips the control setup and is written
                    // straight into the table by the loop below.
                    default:
                        isScoringTypeSet = false;
                        break;
                }

                if (!isScoringTypeSet)
                {
                    //描画情報テーブルを更新
                    for (int i = 0; i < selectRowIndex.Count; i++)
                    {
                        //全角スラッシュの時、特殊処理の逆を入れる
                        int type = (int)scoreType;
                        // Example: with rows 3, 4 and 6 selected and type T, row 3 gets T and rows
                        // 4 and 6 get repeat. With normal, every selected row stores normal.
                        if (i != 0 && scoreType != QuestionSettingEntity.ScoringTypeEnum.normal)
                        {
                            type = (int)QuestionSettingEntity.ScoringTypeEnum.repeat;
                        }

                        questionSettingEntity.DisplayQuestionSettingDt.Rows[selectRowIndex[i]][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = type;
                    }
                }

                // The redraw and the refreshes that follow run after every branch, so they see the
                // table as the switch left it.
                DrawingDataGrid();

                //全選択列を取得してスライダー表示などの制御を行う
                SetAllScoringTypeControl();

                //配点テキストボックスの表示を変換
                TransformScoreText();

                // The total is recomputed from the table and shown. It is then replaced by the
                // big-question control's score when that control exists and returns a non-empty
                // value.
                questionSettingEntity.ResetPointAllocation();
                tbxSumScore.Text = questionSettingEntity.PointAllocation.ToString();

                UpdateDataGridCategoryItemScoreList();

                if (ucSelectQuestion != null)
                {
                    //大問設定の配点を反映
                    ucSelectQuestion.SetScore(questionSettingEntity);
                    ucSelectQuestion.CheckIsBigQuestionChoice();

                    var score = ucSelectQuestion.getScore();
                    // An empty result keeps the total taken from the entity above.
                    if (score != "")
                    {
                        tbxSumScore.Text = score;
                    }
                }

            }
            catch (Exception ex)
            {
                // The log goes under a Log folder of the configured save root. The desktop is used
                // instead when that setting is missing or names a folder that does not exist.
                string logPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if (logPath == null || Directory.Exists(logPath) == false)
                    logPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

                logPath = System.IO.Path.Combine(logPath, "Log");

                // The exception file is written before the message window opens.
                OutputException.OutputExceptionFile(ex, logPath, true);

                // The window gets the application's display name from the app config and the full
                // exception text.
                ErrorMessageWindow.Show(this
                                        , ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "正解配点の設定に失敗しました。"
                                        , ex.ToString());
            }
        }

        /// <summary>
        /// 採点方法解除処理
        /// </summary>
        /// <param name="selectRowIndex"></param>
        private void CancelScoringType(List<int> selectRowIndex, QuestionSettingEntity.ScoringTypeEnum reenterScoringType = QuestionSettingEntity.ScoringTypeEnum.none)
        {

            //描画情報テーブルを更新
            for (int i = 0; i < selectRowIndex.Count; i++)
            {
                // The stored type is parsed from its text form. The values this file writes are
                // integers, which Enum.Parse accepts as numeric strings; an empty cell would make
                // it throw.
                QuestionSettingEntity.ScoringTypeEnum scoreType = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[selectRowIndex[i]][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                String questionName = questionSettingEntity.DisplayQuestionSettingDt.Rows[selectRowIndex[i]][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();


                // Mark-category questions reset whole blocks whatever their type. Other questions
                // reset only rows whose type is something other than none and normal.
                bool isScoringMarkCategory = questionSettingEntity.CheckDegitalScoringMarkCategory(questionName);
                if (isScoringMarkCategory)
                {
                    //五区分、十区分の場合
                    int startRowIndex = selectRowIndex[i];
                    // A repeat row belongs to a block started above it, so the walk back finds
                    // that block's first row. Otherwise the selected row starts the range.
                    if (scoreType == QuestionSettingEntity.ScoringTypeEnum.repeat)
                    {
                        startRowIndex = GetStartRowIndexOfScoringType(selectRowIndex[i]);
                    }

                    // The end is searched from the selected row, so it covers the repeat rows that
                    // follow. Example: types [group, repeat, repeat, normal] with row 1 selected
                    // give start 0 and end 2.
                    int endRowIndex = GetEndRowIndexOfScoringType(selectRowIndex[i]);

                    // Each row from start to end is reset, including all of the block's repeat
                    // rows, even when only one of them was selected.
                    for (int rIndex = startRowIndex; rIndex <= endRowIndex; rIndex++)
                    {
                        //カラムコントロールを非表示
                        List<int> tmpSelecotRowIndex = new List<int>();
                        tmpSelecotRowIndex.Add(rIndex);
                        // Each row is first put through the single-row Skip state. This blanks its
                        // answer, sets score and deduction to 0, empties the category cells and
                        // stores Skip; the line below then replaces that type with
                        // reenterScoringType.
                        SetScoringTypeControl(QuestionSettingEntity.ScoringTypeEnum.Skip, tmpSelecotRowIndex);

                        //解除する
                        questionSettingEntity.DisplayQuestionSettingDt.Rows[rIndex][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = (int)reenterScoringType;
                        // The score becomes the two-part "0,0" value. The judgeByUser branch below
                        // replaces it with "0".
                        questionSettingEntity.DisplayQuestionSettingDt.Rows[rIndex][QuestionSettingEntity.GetColumnName_displayTable_Score()] = "0,0";

                        //範囲指定テーブルに作成されている場合（解除せず）、削除する
                        if (questionSettingEntity.CheckScoringCriteriaTable(rIndex))
                        {
                            // Range criteria stored for the row are removed, so they do not stay
                            // behind after the cancelled type.
                            questionSettingEntity.CrearScoringCriteriaTable(rIndex);
                        }

                        // This test uses the selected row's type, not each rIndex row's type, so
                        // for a judgeByUser block it applies to every row in the range.
                        if (scoreType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser)
                        {
                            // Column 0 holds the answer control, as in SetRowControl.
                            FrameworkElement elem = dataGrid.Columns[0].GetCellContent(dataGrid.Items[rIndex]);
                            if (elem != null)
                            {
                                // The answer combo box is cleared and re-enabled, since the Skip
                                // step above may have left it disabled.
                                var comboBox = this.GetChildElement<ComboBox>(elem, 0);
                                if (comboBox != null)
                                {
                                    comboBox.SelectedValue = "";
                                    comboBox.IsEnabled = true;
                                }
                            }
                            questionSettingEntity.DisplayQuestionSettingDt.Rows[rIndex][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = "";
                            questionSettingEntity.DisplayQuestionSettingDt.Rows[rIndex][QuestionSettingEntity.GetColumnName_displayTable_Score()] = "0";
                            questionSettingEntity.DisplayQuestionSettingDt.Rows[rIndex][QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()] = "0";
                        }
                    }
                }
                else
                {
                    //五区分、十区分以外の場合
                    if (scoreType != QuestionSettingEntity.ScoringTypeEnum.none
                        && scoreType != QuestionSettingEntity.ScoringTypeEnum.normal)
                    {
                        //解除対象採点方法だった場合
                        int startRowIndex = selectRowIndex[i];
                        if (scoreType == QuestionSettingEntity.ScoringTypeEnum.repeat)
                        {
                            startRowIndex = GetStartRowIndexOfScoringType(selectRowIndex[i]);
                        }

                        // The same block search as the mark-category path: back to the owner of a
                        // repeat row, forward through the repeat rows after the selected one.
                        int endRowIndex = GetEndRowIndexOfScoringType(selectRowIndex[i]);

                        for (int rIndex = startRowIndex; rIndex <= endRowIndex; rIndex++)
                        {
                            // Unlike the mark-category path, these rows are not passed through the
                            // Skip state. The combo box and the answer, score and deduction cells
                            // are reset directly.
                            FrameworkElement elem = dataGrid.Columns[0].GetCellContent(dataGrid.Items[rIndex]);
                            if (elem != null)
                            {
                                var comboBox = this.GetChildElement<ComboBox>(elem, 0);
                                if (comboBox != null)
                                {
                                    comboBox.SelectedValue = "";
                                    comboBox.IsEnabled = true;
                                }
                            }
                            questionSettingEntity.DisplayQuestionSettingDt.Rows[rIndex][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = "";
                            questionSettingEntity.DisplayQuestionSettingDt.Rows[rIndex][QuestionSettingEntity.GetColumnName_displayTable_Score()] = "0";
                            questionSettingEntity.DisplayQuestionSettingDt.Rows[rIndex][QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()] = "0";
                            // The type column is set to -1 directly here, not to
                            // reenterScoringType.
                            questionSettingEntity.DisplayQuestionSettingDt.Rows[rIndex][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = -1;

                        }
                    }
                }

            }
        }

        /// <summary>
        /// 採点方法の開始行を取得する
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        private int GetStartRowIndexOfScoringType(int rowIndex)
        {
            // Walks upward from rowIndex itself, so a row that is not repeat is its own start.
            // Example: types [group, repeat, repeat] searched from row 2 check row 2, then row 1,
            // and stop at row 0.
            for (int i = rowIndex; i >= 0; i--)
            {
                QuestionSettingEntity.ScoringTypeEnum scoreType = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

                if (scoreType != QuestionSettingEntity.ScoringTypeEnum.repeat)
                {
                    return i;
                }
            }

            // Reached only when rowIndex is negative, or when every row from rowIndex up to 0 is
            // repeat; the input row is then returned.
            return rowIndex;
        }

        /// <summary>
        /// 採点方法の終了行を取得する
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        private int GetEndRowIndexOfScoringType(int rowIndex)
        {
            // The bound runs one past the last row, so a block that reaches the end of the table
            // ends at the last row. Example: with 4 rows of types [markScoreAdd, repeat, repeat,
            // repeat] and rowIndex 0, i reaches 4 and 3 is returned.
            for (int i = rowIndex + 1; i <= questionSettingEntity.DisplayQuestionSettingDt.Rows.Count; i++)
            {
                if (i == questionSettingEntity.DisplayQuestionSettingDt.Rows.Count)
                {
                    return i - 1;
                }

                QuestionSettingEntity.ScoringTypeEnum scoreType = (QuestionSettingEntity.ScoringTypeEnum)Enum.Parse(typeof(QuestionSettingEntity.ScoringTypeEnum), questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

                // The first non-repeat row after rowIndex starts the next block, so the row before
                // it ends this one. With no repeat row right after rowIndex, the result is
                // rowIndex itself.
                if (scoreType != QuestionSettingEntity.ScoringTypeEnum.repeat)
                {
                    return i - 1;
                }
            }

            // Reached only when rowIndex is not below the row count, where the loop does not run.
            return rowIndex - 1;
        }

        /// <summary>
        /// 選択行の採点方法への入力コントロールを制御する
        /// </summary>
        /// <param name="scoreType">採点方法</param>
        /// <param name="selectRowIndexList">選択行のインデックス</param>
        private void SetScoringTypeControl(QuestionSettingEntity.ScoringTypeEnum scoreType, List<int> selectRowIndexList)
        {
            //テキストの入力可否
            ControlType answer = ControlType.VisibleTrue;
            // Each control starts visible with an empty value, and the switches below change only
            // what a type needs. SetRowControl leaves the score, deduction and category cells
            // alone for the VisibleTrue and EnableTrue states.
            String answerValue = "";
                                  
            //配点の入力可否
            ControlType score = ControlType.VisibleTrue;
            String scoreVale = "";

            //減点の入力可否
            ControlType scoreDown = ControlType.VisibleTrue;
            String downScoreVale = "";

            //正答区分の入力可否
            ControlType category = ControlType.VisibleTrue;
            String categoryValue = "";

            // A single row is configured on its own. With several rows, every row from the first
            // index to the last is configured, including unselected rows between them. With an
            // empty list nothing happens.
            if (selectRowIndexList.Count == 1)
            {
                //単独で選択した場合
                answerValue = questionSettingEntity.DisplayQuestionSettingDt.Rows[selectRowIndexList[0]][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();

                switch (scoreType)
                {
                    // These types blank and lock the answer but leave the score editable.
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser://○、入力不可
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring://五区分、入力不可
                        answerValue = "";
                        answer = ControlType.EnableFale;
                        score = ControlType.EnableTrue;

                        break;

                    // Skip locks the answer, score and deduction at empty, 0 and 0, and empties
                    // the category cells.
                    case QuestionSettingEntity.ScoringTypeEnum.Skip:
                        answerValue = "";
                        answer = ControlType.EnableFale;
                        score = ControlType.EnableFale;
                        scoreVale = "0";
                        scoreDown = ControlType.EnableFale; 
                        downScoreVale = "0";
                        category = ControlType.VisibleFalse;

                        break;
                    // The score is locked at its current value: reading it back and passing it as
                    // scoreVale leaves the cell's content unchanged.
                    case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR://外国語の女性局
                        answer = ControlType.EnableFale;
                        score = ControlType.EnableFale;
                        scoreVale = questionSettingEntity.DisplayQuestionSettingDt.Rows[selectRowIndexList[0]][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                        break;

                    case QuestionSettingEntity.ScoringTypeEnum.group://ブロック                    
                    case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR://強調文字列
                        answer = ControlType.EnableFale;
                        break;

                    // The deduction is hidden, which SetRowControl turns into an empty ScoreDown
                    // cell; the score stays editable.
                    case QuestionSettingEntity.ScoringTypeEnum.MatchPartial://スタンプ、入力不可
                        answer = ControlType.EnableFale;
                        downScoreVale = "";
                        scoreDown = ControlType.VisibleFalse;

                        break;

                    // Same as MatchPartial, and the answer is also blanked.
                    case QuestionSettingEntity.ScoringTypeEnum.markScoreAdd://ハンギングインデント文字
                        answerValue = "";
                        answer = ControlType.EnableFale;
                        downScoreVale = "";
                        scoreDown = ControlType.VisibleFalse;

                        break;

                    // Locks the score at its current value and empties the deduction.
                    case QuestionSettingEntity.ScoringTypeEnum.pointAddition://選記位置
                    case QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
                        answer = ControlType.EnableFale;
                        score = ControlType.EnableFale;
                        scoreVale = questionSettingEntity.DisplayQuestionSettingDt.Rows[selectRowIndexList[0]][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                        scoreDown = ControlType.VisibleFalse;

                        break;

                    // numMark answers are typed into a text box rather than picked from the combo
                    // box.
                    case QuestionSettingEntity.ScoringTypeEnum.numMark:
                        answer = ControlType.WriteType;
                        break;

                    default:
                        // Other types keep the answer editable: the combo box is enabled here, and
                        // SetRowControl then refills its list.
                        FrameworkElement answerElem = dataGrid.Columns[0].GetCellContent(dataGrid.Items[selectRowIndexList[0]]);
                        answer = ControlType.EnableTrue;
                        if (answerElem != null)
                        {
                            var comboBox = this.GetChildElement<ComboBox>(answerElem, 0);
                            if (comboBox != null)
                            {
                                comboBox.IsEnabled = true;
                            }
                        }

                        break;
                }

                // Applies the chosen states to the row's cells and to its table columns.
                SetRowControl(selectRowIndexList[0],answer , answerValue, score, scoreVale, scoreDown, downScoreVale, category, categoryValue, scoreType);

                if(scoreType != QuestionSettingEntity.ScoringTypeEnum.Skip 
                   || scoreType != QuestionSettingEntity.ScoringTypeEnum.Skip 
                   || scoreType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                   || scoreType != QuestionSettingEntity.ScoringTypeEnum.judgeByUser)
                {
                    // A single row holds the type itself, with no repeat rows after it.
                    questionSettingEntity.DisplayQuestionSettingDt.Rows[selectRowIndexList[0]][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = (int)scoreType;
                }                
            }
            else if (selectRowIndexList.Count > 1)
            {
                //複数選択した場合
                for (int i = selectRowIndexList[0]; i <= selectRowIndexList[selectRowIndexList.Count - 1]; i++)
                {
                    // The answer is reread for every row, but the other state variables are not
                    // reset. A state set on one row stays for the following rows unless a case
                    // sets it again.
                    answerValue = questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();

                    string scorestring;
                    string questionName;

                    switch (scoreType)
                    {
                        // Only the first row keeps score, deduction and category visible. On later
                        // rows they are hidden, which empties those cells.
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser://Tick
                            if (i != selectRowIndexList[0])
                            {
                                score = ControlType.VisibleFalse;
                                scoreDown = ControlType.VisibleFalse;
                                category = ControlType.VisibleFalse;
                            }
                            break;

                        // Same as judgeByUser, and the later rows' answers are locked as well.
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
                            if (i != selectRowIndexList[0])
                            {
                                score = ControlType.VisibleFalse;
                                scoreDown = ControlType.VisibleFalse;
                                category = ControlType.VisibleFalse;
                                answer = ControlType.EnableFale; 
                            }
                            break;

                        // Later rows get the first row's score, locked, and their deduction and
                        // category are emptied. Example: a first-row score of 2 is written into
                        // each later row's Score cell.
                        case QuestionSettingEntity.ScoringTypeEnum.markScoreAdd://正画計点
                            if (i != selectRowIndexList[0])
                            {
                                score = ControlType.EnableFale;
                                scoreVale = questionSettingEntity.DisplayQuestionSettingDt.Rows[selectRowIndexList[0]][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                                scoreDown = ControlType.VisibleFalse;
                                category = ControlType.VisibleFalse;
                            }
                            break;

                        // Same as markScoreAdd, and the later rows' answers are locked too.
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers://字画の１の位
                            if (i != selectRowIndexList[0])
                            {
                                score = ControlType.EnableFale;
                                scoreVale = questionSettingEntity.DisplayQuestionSettingDt.Rows[selectRowIndexList[0]][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                                scoreDown = ControlType.VisibleFalse;
                                category = ControlType.VisibleFalse;
                                answer = ControlType.EnableFale;
                            }
                            break;

                        // The answer is blanked and locked on every row; score, deduction and
                        // category are hidden after the first row.
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring://五区分
                            answerValue = "";
                            answer = ControlType.EnableFale;

                            if (i != selectRowIndexList[0])
                            {
                                score = ControlType.VisibleFalse;
                                scoreDown = ControlType.VisibleFalse;
                                category = ControlType.VisibleFalse;
                            }

                            break;

                        case QuestionSettingEntity.ScoringTypeEnum.Skip://外国語の男性局
                            answerValue = "";
                            answer = ControlType.EnableFale;
                            score = ControlType.EnableFale;
                            scoreVale = "0";
                            scoreDown = ControlType.EnableFale;
                            downScoreVale = "0";
                            category = ControlType.VisibleFalse;
                            break;

                        // The row's score text is rewritten by
                        // QuestionSettingManager.TransformScoreText for its question. Score stays
                        // in the VisibleTrue state, so SetRowControl keeps that rewritten text.
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice://ハンギングインデント文字
                            answerValue = "";
                            answer = ControlType.EnableFale;
                            scoreDown = ControlType.VisibleFalse;
                            scorestring = questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                            questionName = questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();

                            questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Score()]
                                = QuestionSettingManager.TransformScoreText(scorestring, questionName, questionSettingEntity);

                            break;

                        // Only the first row shows its score, locked at its current value. Later
                        // rows hide score, deduction and category, leaving those cells empty.
                        case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial://選記標準
                            answer = ControlType.EnableFale;
                            if (i == selectRowIndexList[0])
                            {
                                score = ControlType.EnableFale;
                                scoreVale = questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                            }
                            else
                            {
                                score = ControlType.VisibleFalse;
                                scoreVale = "";
                                scoreDown = ControlType.VisibleFalse;
                                category = ControlType.VisibleFalse;
                            }
                            break;

                        // Each row's own score is read back and locked, so the scores stay as they
                        // are. Deduction and category are hidden after the first row.
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                        case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial://超過字画
                            answer = ControlType.EnableFale;
                            score = ControlType.EnableFale;
                            scoreVale = questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                            if (i != selectRowIndexList[0])
                            {
                                scoreDown = ControlType.VisibleFalse;
                                category = ControlType.VisibleFalse;
                            }
                            break;

                        // Rewrites the score text through TransformScoreText as for
                        // judgeByUser_PluralMarkChoice, with the deduction hidden.
                        case QuestionSettingEntity.ScoringTypeEnum.MatchPartial://スタンプ
                            answer = ControlType.EnableFale;
                            scoreDown = ControlType.VisibleFalse;
                            scorestring = questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
                            questionName = questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();

                            questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_Score()]
                                = QuestionSettingManager.TransformScoreText(scorestring, questionName, questionSettingEntity);

                            break;

                        // numMark rows take typed answers in a text box.
                        case QuestionSettingEntity.ScoringTypeEnum.numMark:
                            answer = ControlType.WriteType;
                            break;
                    }

                    //選択毎の制御を行う
                    SetRowControl(i, answer, answerValue, score, scoreVale, scoreDown, downScoreVale, category, categoryValue, scoreType);

                    // Every type is written into the table here: the separator, end-of-line and
                    // hanging-indent rows this once left out have no scoring type of their own
                    // (Skip and judgeByUser, which stood for them, are types a user sets on rows).
                    switch (scoreType)
                    {
                        // Example: rows 5 to 7 with type group store group on row 5 and repeat on
                        // rows 6 and 7. This is the layout that GetStartRowIndexOfScoringType and
                        // GetEndRowIndexOfScoringType walk.
                        default:

                            //描画情報テーブルを更新
                            //1行目の時
                            if (i == selectRowIndexList[0])
                            {
                                questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = (int)scoreType;
                            }
                            else
                            {
                                //全角スラッシュを表示する
                                questionSettingEntity.DisplayQuestionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = (int)QuestionSettingEntity.ScoringTypeEnum.repeat;
                            }

                            break;
                    }
                }
            }
        }


        /// <summary>
        /// 入力コントロールの制御を行う
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="answerControl"></param>
        /// <param name="sixnoZatrol"></param>
        /// <param name="categoryControl"></param>
        private void SetRowControl(int rowIndex,
                                   ControlType answerControl,
                                   string answerValue,
                                   ControlType sixnoZatrol,
                                   string scoreVale, 
                                   ControlType downSixnoZatrol,
                                   string downScoereValue,
                                   ControlType categoryControl,
                                   string categoryValue, 
                                   QuestionSettingEntity.ScoringTypeEnum scoreType)
        {
            // WriteType rows hold a TextBox in the answer cell, and other rows hold a ComboBox;
            // both are found with GetChildElement.
            ComboBox combo = null;
            TextBox textBox = null;
            // When the cell has no generated content, the answer control and the CorrectAnswer
            // column are left as they are. The score, deduction and category columns below are
            // still updated.
            FrameworkElement elem = dataGrid.Columns[0].GetCellContent(dataGrid.Items[rowIndex]);
            if (elem != null)
            {
                if (answerControl == ControlType.WriteType)
                {
                    textBox = this.GetChildElement<TextBox>(elem, 0);
                    if (textBox != null)
                    {
                        textBox.Text = answerValue;
                    }
                    // The typed answer is written to the CorrectAnswer column as well as into the
                    // text box.
                    questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = answerValue;
                }
                else
                {
                    combo = this.GetChildElement<ComboBox>(elem, 0);
                    if (answerControl == ControlType.EnableFale)
                    {
                        if (combo != null)
                        {
                            // A locked row still gets a usable choice list when the row has
                            // choices and the type is Skip or judgeByUser. In that case the combo
                            // box stays enabled.
                            if (string.IsNullOrEmpty(questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_Choices()].ToString()) == false
                                && (scoreType == QuestionSettingEntity.ScoringTypeEnum.Skip
                                    || scoreType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                                    || scoreType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                                    || scoreType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                                    || scoreType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser
                                    || scoreType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser))
                            {
                                combo.ItemsSource = GetMarkValueList(rowIndex);
                                combo.IsEnabled = true;
                            }
                            else
                            {
                                // Otherwise the list holds only the current answer and an empty
                                // entry, so the value set below can still be shown while the box
                                // is disabled. Example: answer "A" gives the items "A" and "".
                                if (answerValue.Length > 0)
                                {
                                    combo.ItemsSource = new string[] { answerValue, "" };
                                }
                                else
                                {
                                    combo.ItemsSource = new string[] { "" };
                                }
                                combo.IsEnabled = false;
                            }

                            combo.SelectedValue = answerValue;
                        }

                        // CorrectAnswer follows the value passed in, which is empty for the types
                        // that blanked it.
                        questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = answerValue;
                    }
                    else
                    {
                        // Editable rows get the full list from GetMarkValueList for the row, with
                        // the current answer selected. CorrectAnswer in the table is not written
                        // here.
                        if (combo != null)
                        {
                            combo.IsEnabled = true;
                            combo.ItemsSource = GetMarkValueList(rowIndex);
                            combo.SelectedValue = answerValue;
                        }
                    }
                }
            }

            // VisibleFalse empties the Score cell, and EnableFale writes the given scoreVale. The
            // visible and editable states leave the stored score untouched.
            if (sixnoZatrol == ControlType.VisibleFalse)
            {
                questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_Score()] = "";
            }
            else if (sixnoZatrol == ControlType.EnableFale)
            {
                questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_Score()] = scoreVale;
            }
            
            // The deduction follows the same states, except that a locked deduction is written as
            // "0".
            if (downSixnoZatrol == ControlType.VisibleFalse)
            {
                questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()] = "";
            }
            else if (downSixnoZatrol == ControlType.EnableFale)
            {
                questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][QuestionSettingEntity.GetColumnName_displayTable_ScoreDown()] = "0";
            }
            

            // A hidden or locked category state blanks, for this row, every category column named
            // by GetQuestionCategoryNameList.
            if (categoryControl == ControlType.VisibleFalse
                || categoryControl == ControlType.EnableFale)
            {
                foreach (string categoryName in questionSettingEntity.GetQuestionCategoryNameList())
                {
                    questionSettingEntity.DisplayQuestionSettingDt.Rows[rowIndex][categoryName] = "";
                }
            }
        }
    }
}
