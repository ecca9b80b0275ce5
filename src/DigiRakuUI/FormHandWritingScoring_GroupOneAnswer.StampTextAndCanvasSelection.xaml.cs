/*
 * Handles two interactions of the group-answer scoring window: editing a stamp's text through a
 * modal WindowInputText dialog, and switching which answer in the group is selected. Editing
 * copies the text block's text, size and colour into the dialog, and on either OK or cancel
 * resizes the stamp and records its text with groupTextAdd at the stamp's margin position.
 * Switching first commits any typed score for the previous answer. It then finds the clicked
 * canvas in GroupInkCanvas and uses that index to load the answer's allotment, scoring type,
 * symbols, panels, part rectangle and scores from the parallel Group lists, which must all hold an
 * entry at that index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DigiRakuIF;
using DigiRakuCore;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using CommonReaderUI;
using Definition.QuestionSetting;
using Tategaki;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Transactions;
using System.Data;
using System.Data.SqlTypes;

namespace DigiRakuUI
{
    /// <summary>
    /// 手書き採点結果画面
    /// </summary>
    public partial class FormHandWritingScoring_GroupOneAnswer : Window
    {
        #region ダブルクリック_スタンプ
        /// <summary>
        /// スタンプ記入欄のダブルクリック時に発生するイベントを処理します。
        /// </summary>
        /// <param name="window">テキスト入力ウィンドウのインスタンス。</param>
        /// <param name="stamp">ダブルクリックしたスタンプ。</param>
        /// <param name="txtBlk">スタンプ記入欄のテキストブロック。</param>
        /// <param name="writingStyle">採点エリアの書式。</param>
        private void StampDoubleClick_CreateText(WindowInputText window, StampItem stamp,
            dynamic txtBlk, bool writingStyle)
        {
            // Prefill the dialog from the stamp's current text block so the user edits the
            // existing text rather than starting empty.
            window.Text = txtBlk.Text;
            window.FontSize = txtBlk.FontSize;
            window.FontColor = (txtBlk.Foreground as SolidColorBrush).Color;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // writingStyle true means vertical writing; the same flag is mirrored into
            // InkCanvas1.oldDirection so the canvas knows the direction in force before editing.
            if (writingStyle)
            {
                window.rbtnInputMode_VerticalWriting.IsChecked = true;
                InkCanvas1.oldDirection = true;
            }
            else
            {
                window.rbtnInputMode_HorizontalWriting.IsChecked = true;
                InkCanvas1.oldDirection = false;
            }

            // ShowDialog returns a nullable bool; GetValueOrDefault turns null into false, so
            // anything but an explicit OK takes the cancel branch.
            bool? result = window.ShowDialog();
            if (result.GetValueOrDefault())
            {
                // テキストボックスに入力された文字を、採点結果画像上のテキストブロックに反映する。
                txtBox_ReSize(window, stamp, txtBlk);
                // The new text, size and colour are written to the text block only after
                // txtBox_ReSize has run with the window's new values.
                txtBlk.Text = window.Text;
                txtBlk.FontSize = window.FontSize;
                (txtBlk.Foreground as SolidColorBrush).Color = window.FontColor;
                txtBlk.UpdateLayout();
                // The font size is passed as a string, as SetConfigInputTextMode expects.
                SetConfigInputTextMode(window, txtBlk.FontSize.ToString());

                //　自由記入欄の位置を保存する。
                Point point = new Point(stamp.Margin.Left, stamp.Margin.Top);

                // The stamp's GroupTextAddTime is copied into the window before groupTextAdd, so
                // the record stays tied to this stamp.
                window.GroupAddTextTime = stamp.GroupTextAddTime;
                // スタンプの位置を保存する。
                groupTextAdd(GetTextInputMode(window), window, point);
            }
            else
            {
                // On cancel the dialog's values are reset from the unchanged text block,
                // discarding the user's edits, and the stamp is still resized and recorded with
                // its original text.
                SetCancelControl(window, writingStyle);
                window.FontSize = txtBlk.FontSize;
                window.FontColor = (txtBlk.Foreground as SolidColorBrush).Color;
                window.Text = txtBlk.Text;
                txtBox_ReSize(window, stamp, txtBlk);

                //　自由記入欄の位置を保存する。
                Point point = new Point(stamp.Margin.Left, stamp.Margin.Top);

                window.GroupAddTextTime = stamp.GroupTextAddTime;
                // スタンプの位置を保存する。
                groupTextAdd(GetTextInputMode(window), window, point);

                return;
            }

        }
        #endregion

        #region 配点ファイルに複数配点があった場合の対処
        /// <summary>
        /// ページ内の複数配点化を行います。
        /// </summary>
        /// <param name="sender">イベント ソース。</param>
        /// <param name="isWindow_ContentRendered">配点切り替えを行うのかどうか。</param>
        public void selectCanvas(Object sender, bool isWindow_ContentRendered = false)
        {
            // Clear the highlight on the current answer panel before any other panel can become
            // the selected one.
            ucImagePanelAnswer.Selected = false;
            ucImagePanelAnswer.UpdateLayout();

            // A score typed but not yet committed belongs to the answer that is still selected, so
            // it is stored under the old SelectedIndex before that index changes.
            if (ucHandWritingScoring.ontbx_keyDown)
            {
                decimal score = InputScoreList[SelectedIndex];
                if (!string.IsNullOrEmpty(ucHandWritingScoring.tbxInputScore.Text))
                {
                    // Convert.ToDecimal parses the text with the current culture, e.g. "2.5"
                    // becomes 2.5m.
                    score = Convert.ToDecimal(ucHandWritingScoring.tbxInputScore.Text);
                    InputScoreList[SelectedIndex] = score;
                }

                // Only the answer the score was typed for takes this score; the other answers
                // in the group keep their own scores.
                InputScoreList = InputScoreList.Select((x, i) => i == SelectedIndex ? score : x).ToList();
                ucHandWritingScoring.ontbx_keyDown = false;
            }

            // From here InkCanvas1 refers to the canvas that raised the event.
            InkCanvas1 = sender as InkAndStampCanvas;

            // When the Group panel lists are one short of GroupInkCanvas, the current panels are
            // inserted at position 0 so every list lines up with the canvas indexes.
            if (GroupBorderImagePanelAnswer.Count != GroupInkCanvas.Count)
            {
                GroupBorderImagePanelAnswer.Insert(0, borderImagePanelAnswer);
                GroupUcImagePanelAnswer.Insert(0, ucImagePanelAnswer);
                GroupUcImagePanelCorrectAnswer.Insert(0, ucImagePanelCorrectAnswer);
            }

            // Reload only when a different canvas was clicked and a selection already exists, or
            // when the caller forces it with isWindow_ContentRendered.
            if ((SelectedIndex != GroupInkCanvas.IndexOf(InkCanvas1)
                    && SelectedIndex != -1) || isWindow_ContentRendered)
            {
                SelectedIndex = GroupInkCanvas.IndexOf(InkCanvas1);
                InkCanvas1.selectGroupIndex = SelectedIndex;

                // If GroupScaleList has no entry for this index, the previous scale is kept.
                if (SelectedIndex < GroupScaleList.Count)
                {
                    scale = GroupScaleList[SelectedIndex];
                }

                // isNotControl is set for the whole reload and cleared at the end of this block.
                isNotControl = true;

                Allotment = GroupAllotment[SelectedIndex];
                AllotmentPartial = GroupAllotmentPartial[SelectedIndex];
                scoringType = GroupScoringType[SelectedIndex];
                symbolCorrect = GroupSymbolCorrect[SelectedIndex];
                symbolIncorrect = GroupSymbolIncorrect[SelectedIndex];
                symbolPartial = GroupSymbolPartial[SelectedIndex];

                // Remove the border from the previously selected panel before
                // borderImagePanelAnswer is switched to the new one.
                borderImagePanelAnswer.BorderThickness = new Thickness(0);

                ucImagePanelAnswer = GroupUcImagePanelAnswer[SelectedIndex];
                ImageInfoAnswer = GroupImageInfoAnswerList[SelectedIndex];

                ucImagePanelAnswer.GroupAllotment = Allotment;
                ucImagePanelAnswer.Selected = true;

                scrlImagePanelAnswer = GroupScrlImagePanelAnswerList[SelectedIndex];

                borderImagePanelAnswer = GroupBorderImagePanelAnswer[SelectedIndex];
                questionName = GroupQuestionName[SelectedIndex];

                borderImagePanelAnswer.BorderBrush = Brushes.Aqua;
                borderImagePanelAnswer.BorderThickness = new Thickness(4);

                ucImagePanelCorrectAnswer = GroupUcImagePanelCorrectAnswer[SelectedIndex];

                // GroupPartIndex selects the part within the answer; it is not changed by the
                // switch.
                PartRect = groupPartRects[SelectedIndex][GroupPartIndex];

                // _score starts from the stored group score and may be overwritten below by the
                // point addition/deduction control.
                _score = GroupScore[SelectedIndex];

                ucHandWritingScoring.Score = GroupScore[SelectedIndex];
                ucHandWritingScoring.Allotment = GroupAllotment[SelectedIndex];
                //生徒解答データの点数を読み込み、画面に表示する。
                ucHandWritingScoring.tbxInputScore.Text = InputScoreList[SelectedIndex].ToString();

                SetPartRectToImagePanel();

                switch (scoringType)
                {
                    // User-judged types get an empty criteria table and a disabled control; their
                    // visibility is left unchanged.
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                        ucPointAdditionAndDeduction.ScoringCriteriaTable = new DataTable();
                        ucPointAdditionAndDeduction.IsEnabled = false;
                        break;
                    case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                    case QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
                        scoringCriteriaTable = GroupScoringCriteriaTable[SelectedIndex];
                        // Detaching before loading the table and score string keeps the handler
                        // from running during these programmatic changes, and removing it before
                        // re-adding prevents it from being attached twice after repeated
                        // selections.
                        ucPointAdditionAndDeduction.ValueChanged -=
                            new RoutedEventHandler(ucPointAdditionAndDeduction_ValueChanged);
                        ucPointAdditionAndDeduction.ScoringCriteriaTable = GroupScoringCriteriaTable[SelectedIndex];
                        ucPointAdditionAndDeduction.ScoringType = scoringType;
                        ucPointAdditionAndDeduction.Visibility = Visibility.Visible;
                        ucPointAdditionAndDeduction.ScoreStr = GroupScoreStrs[SelectedIndex];
                        // For point addition or deduction, the score shown comes from the control
                        // after ScoreStr is applied, replacing the value taken from GroupScore.
                        _score = ucPointAdditionAndDeduction.Score;
                        ucPointAdditionAndDeduction.ValueChanged +=
                            new RoutedEventHandler(ucPointAdditionAndDeduction_ValueChanged);
                        ucPointAdditionAndDeduction.IsEnabled = true;
                        ucPointAdditionAndDeduction.Allotment = Allotment;
                        break;
                }

                isNotControl = false;
            }
        }
        #endregion
    }
}
