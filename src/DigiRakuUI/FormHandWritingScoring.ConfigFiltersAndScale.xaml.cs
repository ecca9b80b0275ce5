/*
 * Part of the scoring window: it reads key bindings and display settings from the user
 * configuration into fields and labels, rotates and scales answer image panels, and narrows the
 * visible panels by mark, tag or questionnaire-text filters. After each filter pass the handlers
 * set _needCreateImage and _needReCreateImage and move the selection onto a visible panel. They
 * skip that move while loadHandWriting is set, which GetFilterCheckedFromConfig does while it
 * restores the boxes that SetFilterCheckedToConfig saves under the same keys. AdjustScale refits
 * the scale field to the window unless scaleChanged is set, and each event handler logs any
 * exception, shows an error dialog and closes the window.
 */
using Core;
using Core.Forms;
using static Definition.Enums;
using DigiRakuBL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace DigiRakuUI
{
    /// <summary>
    /// FormHandWritingScoring.xaml の相互作用ロジック
    /// </summary>
    public partial class FormHandWritingScoring : Window
    {
        /// <summary>
        /// 設定キーを画面に反映する
        /// </summary>
        private void GetValueFromUserConfig()
        {
            // キー設定情報を取得（ユーザー設定ファイル値優先）
            keyCorrect = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingCorrect", ((int)Key.F).ToString()));                               // 正解
            // Each binding is stored as the integer value of a Key member, and the default is that
            // member's number as a string. int.Parse throws on a non-numeric stored value, and
            // this method does not catch it. Any integer is cast to Key, even one that names no
            // defined member.
            keyPartialCorrect = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingPartialCorrect", ((int)Key.K).ToString()));                   // 部分点
            keyIncorrect = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingIncorrect", ((int)Key.J).ToString()));                             // 不正解
            keyPrevImage = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingPrevImage", ((int)Key.Q).ToString()));                         // 前の画像
            keyNextImage = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingNextImage", ((int)Key.Tab).ToString()));                           // 次の画像
            keyGotoScoring = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingGotoScoring", ((int)Key.Space).ToString()));                      // 添削モード
            keyPrevQuestion = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingPrevQuestion", ((int)Key.P).ToString()));                    // 前の問題へ
            keyNextQuestion = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingNextQuestion", ((int)Key.N).ToString()));                  // 次の問題へ
            keyZoomIn = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingZoomIn", ((int)Key.OemPlus).ToString()));                          // 拡大
            keyZoomOut = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingZoomOut", ((int)Key.OemMinus).ToString()));                             // 縮小
            keyScoringTagBlue = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyScoringTagBlue", ((int)Key.Z).ToString()));                          // タグ：青
            keyScoringTagRed = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyScoringTagRed", ((int)Key.X).ToString()));                             // タグ：赤
            keyScoringTagGreen = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyScoringTagGreen", ((int)Key.C).ToString()));                 // タグ：緑
            keyScoringTagYellow = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyScoringTagYellow", ((int)Key.V).ToString()));                       // タグ：黄
            keyScoringKeyBindingNotScoring = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingNotScoring", ((int)Key.R).ToString()));       // 採点対象外
            keyNotScoringToScoring = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyNotScoringToScoring", ((int)Key.L).ToString()));            // 採点対象外の解除
            keyPartialScore_Zero = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Zero", ((int)Key.D0).ToString()));                   // 部分点「0」
            keyPartialScore_One = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_One", ((int)Key.D1).ToString()));                     // 部分点「1」
            keyPartialScore_Two = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Two", ((int)Key.D2).ToString()));                     // 部分点「2」
            keyPartialScore_Three = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Three", ((int)Key.D3).ToString()));                  // 部分点「3」
            keyPartialScore_Four = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Four", ((int)Key.D4).ToString()));                    // 部分点「4」
            keyPartialScore_Five = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Five", ((int)Key.D5).ToString()));                    // 部分点「5」
            keyPartialScore_Six = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Six", ((int)Key.D6).ToString()));                      // 部分点「6」
            keyPartialScore_Seven = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Seven", ((int)Key.D7).ToString()));                  // 部分点「7」
            keyPartialScore_Eight = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Eight", ((int)Key.D8).ToString()));                  // 部分点「8」
            keyPartialScore_Nine = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Nine", ((int)Key.D9).ToString()));                    // 部分点「9」
            keyCommentHistory = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringkeyCommentHistory", ((int)Key.H).ToString()));                           // 定型文履歴

            //右クリック時の対象設定
            if ((int)AllCircleMode.AllCorrect == int.Parse(Core.ConfigControler.GetUserConfigValue("RightClickScoring", "2")))
            {
                // Only a stored number equal to AllCircleMode.AllCorrect shows the "correct"
                // label. Every other number, including the default "2" unless it equals that
                // member, shows the "incorrect" label.
                lblRightClickKind.Content = "解答欄右クリック：正解";
            }
            else
            {
                lblRightClickKind.Content = "解答欄右クリック：不正解";
            }

            // ボタン説明設定
            if (!ucHandWritingScoring.lblAllCircle.Text.Contains("【戻す】"))
            {
                // While the all-circle label carries the 【戻す】 wording it is left as it is;
                // otherwise its text is rebuilt from getAllCircleString, so a changed key binding
                // shows up there too.
                ucHandWritingScoring.lblAllCircle.Text = ucHandWritingScoring.getAllCircleString(); // 全問丸を計算しなおす
            }
            // Each button hint is the key's display name from
            // FormSettingKeyBinding.KeyEnumToString wrapped in parentheses, so a rebound key
            // changes the hint the next time this method runs.
            ucHandWritingScoring.KeyTextCircle = "(" + FormSettingKeyBinding.KeyEnumToString(keyCorrect) + ")";          // 正解ボタン
            ucHandWritingScoring.KeyTextTriangle = "(" + FormSettingKeyBinding.KeyEnumToString(keyPartialCorrect) + ")";// 部分点ボタン
            ucHandWritingScoring.KeyTextCross = "(" + FormSettingKeyBinding.KeyEnumToString(keyIncorrect) + ")";        // 不正解ボタン
            // Both not-scoring buttons get hints: one for marking a panel as not scored, one for
            // returning it to scoring.
            ucHandWritingScoring.KeyTextNotScoringToScoring = "(" + FormSettingKeyBinding.KeyEnumToString(keyNotScoringToScoring) + ")"; // 採点対象外ボタン
            ucHandWritingScoring.KeyTextNotScoring = "(" + FormSettingKeyBinding.KeyEnumToString(keyScoringKeyBindingNotScoring) + ")";   // 採点対象外ボタン
            lblKeyGotoScoring.Content = "「" + FormSettingKeyBinding.KeyEnumToString(keyGotoScoring) + "」キーで添削モード";                // 添削モードキー
            txtKeyPrev.Text = "(" + FormSettingKeyBinding.KeyEnumToString(keyPrevQuestion) + ")";         // 前の問題へボタン
            txtKeyNext.Text = "(" + FormSettingKeyBinding.KeyEnumToString(keyNextQuestion) + ")";         // 次の問題へボタン
            // The answer zoom keys are shown on their own. The explanation area uses the same two
            // keys combined with Ctrl, so rebinding zoom changes both labels.
            lblKeyZoom.Content = string.Format("「{0}」キー：拡大　「{1}」キー：縮小", FormSettingKeyBinding.KeyEnumToString(keyZoomIn), FormSettingKeyBinding.KeyEnumToString(keyZoomOut)); // 解答拡大・縮小キー
            lblExplanationScale.Content = string.Format("Ctrlキー + 「{0}」キー：拡大　Ctrlキー + 「{1}」キー：縮小", FormSettingKeyBinding.KeyEnumToString(keyZoomIn), FormSettingKeyBinding.KeyEnumToString(keyZoomOut));        // 解説 拡大・縮小キー
            ucScoringTag.KeyTextBlue = "(" + FormSettingKeyBinding.KeyEnumToString(keyScoringTagBlue) + ")";          // 青タグ
            ucScoringTag.KeyTextRed = "(" + FormSettingKeyBinding.KeyEnumToString(keyScoringTagRed) + ")";            // 赤タグ
            ucScoringTag.KeyTextGreen = "(" + FormSettingKeyBinding.KeyEnumToString(keyScoringTagGreen) + ")";        // 緑タグ
            ucScoringTag.KeyTextYellow = "(" + FormSettingKeyBinding.KeyEnumToString(keyScoringTagYellow) + ")";      // 黄タグ

            // 移動モードを取得
            moveMode = (DigitalScoringMoveMode)ConfigControler.GetUserConfigValue<int>("DigitalScoringMoveMode", (int)DigitalScoringMoveMode.SkipScored);

            // 解答画像と解説作成領域との間隔が設定ファイルと異なる場合は
            // 解説作成領域を再配置する
            if (0 < ucImagePanelContainer.ImagePanels.Count)
            {
                double extensionAreaMM = Convert.ToDouble(ConfigControler.GetUserConfigOrApplicationConfigValue("DigitalScoring_extensionArea_mm", "0.0"));
                // Only the first panel's current spacing is compared. The enclosing count check
                // keeps index 0 from being read on an empty container.
                double current = ucImagePanelContainer.ImagePanels[0].ImageInfo.ExtensionArea_mm;
                // This is an exact floating-point comparison, so any difference at all, however
                // small, triggers a full relayout.
                if (extensionAreaMM != current)
                {
                    UpdateExtensionArea();
                }
            }
        }

        /// <summary>
        /// Handles the Closed event but performs no work.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// A left click anywhere on the window clears focus from the scoring control, so key
        /// presses stop going to whichever field had focus.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ucHandWritingScoring.UnFocus(); // フォーカスの大元を取り除く
            }
            catch (Exception ex)
            {
                // Failure handling shared by the handlers in this file: the log goes to a Log
                // subfolder under RootSaveDirectoryPath, or under the desktop when that setting is
                // null or names a folder that does not exist.
                var saveDirPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (null == saveDirPath || !Directory.Exists(saveDirPath))
                {
                    saveDirPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                var logPath = Path.Combine(saveDirPath, "Log");
                OutputException.OutputExceptionFile(ex, logPath, true);

                // The dialog shows the application display name, a fixed failure message and the
                // full exception text, including the stack trace.
                ErrorMessageWindow.Show(
                        this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        "まとめて採点の処理に失敗しました。",
                        ex.ToString());
                // Any failure in this handler ends the scoring window rather than letting the user
                // carry on in a partial state.
                this.Close();
                return;
            }
        }

        /// <summary>
        /// ImagePanelの内容を修正する
        /// </summary>
        /// <param name="imgPanel">対象のImagePanel</param>
        /// <param name="scale">倍率</param>
        private void TransformImagePanel(UcImagePanel imgPanel, double scale, bool isCorrectAnswer)
        {
            // Builds a rotate-then-scale transform for one panel and records the panel's logical
            // angle. The same rotateAngle field drives both the visual angle and the stored angle.
            double rotateTo;
            RotateTransform rotate2;

            // For the model answer, the integer value of rotateAngle is used directly as the angle
            // in degrees, without the flow-order mapping used for the other panels.
            if (isCorrectAnswer)
            {
                // 模範解答の回転
                rotateTo = (int)rotateAngle;
            }
            else
            {
                // それ以外の回転
                // 反時計？
                bool counterClisewise = true;


                // Reading the flow-order toggles also sets the container's ImageFlowOrder as a
                // side effect. Both right-to-left orders count as counterclockwise. If no toggle
                // is checked, ImageFlowOrder is left as it was and the direction stays
                // counterclockwise.
                if (tbtnHorizontalLeftToRight.IsChecked == true)
                {
                    // 横書き左開始
                    ucImagePanelContainer.ImageFlowOrder = UcImagePanelContainer.FlowOrder.Horizontal_LeftToRight;
                    counterClisewise = false;
                }
                else if (tbtnHorizontalRightToLeft.IsChecked == true)
                {
                    // 横書き右開始
                    ucImagePanelContainer.ImageFlowOrder = UcImagePanelContainer.FlowOrder.Horizontal_RightToLeft;
                    counterClisewise = true;
                }
                else if (tbtnVerticalLeftToRight.IsChecked == true)
                {
                    // 縦書き左開始
                    ucImagePanelContainer.ImageFlowOrder = UcImagePanelContainer.FlowOrder.Vertical_LeftToRight;
                    counterClisewise = false;
                }
                else if (tbtnVerticalRightToLeft.IsChecked == true)
                {
                    // 縦書き右開始
                    ucImagePanelContainer.ImageFlowOrder = UcImagePanelContainer.FlowOrder.Vertical_RightToLeft;
                    counterClisewise = true;
                }

                // Worked case: with Horizontal_LeftToRight checked, Right90 gives +90 and Left90
                // gives −90. With either right-to-left order the two signs swap. Right0 always
                // gives 0 and Right180 always gives 180, whatever the flow order.
                switch (rotateAngle)
                {
                    case RotateEnum.Right0:     // 0度
                        rotateTo = 0;
                        break;
                    case RotateEnum.Right90:    // 90度
                        rotateTo = counterClisewise ? -90 : 90;
                        break;
                    case RotateEnum.Right180:   // 180度
                        rotateTo = 180;
                        break;
                    case RotateEnum.Left90:   // -90度
                        rotateTo = counterClisewise ? 90 : -90;
                        break;
                    default:                // それ以外
                        // Any rotateAngle outside the four handled members stops the transform
                        // here before anything is applied to the panel.
                        throw new ArgumentException();
                }
            }
            // The rotation is about the panel's origin (0,0), not its centre, so a rotated image
            // can swing outside its original bounds.
            rotate2 = new RotateTransform(rotateTo, 0, 0);
            ScaleTransform scale2 = new ScaleTransform(scale, scale);

            //グループに登録する
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(rotate2);
            // Because the scale is uniform and both transforms act about the same origin, swapping
            // the order of these two children would not change the result.
            transformGroup.Children.Add(scale2);

            //画像にセット
            imgPanel.SetImageTransform(transformGroup);

            // The panel's stored angle mirrors rotateAngle with Right90 and Left90 swapped, while
            // Right0 and Right180 stay the same. This applies to the model answer as well, and it
            // does not depend on the flow order.
            switch (rotateAngle)
            {
                case RotateEnum.Right0:     // 0度
                    imgPanel.RotateAngle = RotateEnum.Right0;
                    break;
                case RotateEnum.Right90:    // 90度
                    imgPanel.RotateAngle = RotateEnum.Left90;
                    break;
                case RotateEnum.Right180:   // 180度
                    imgPanel.RotateAngle = RotateEnum.Right180;
                    break;
                case RotateEnum.Left90:   // -90度
                    imgPanel.RotateAngle = RotateEnum.Right90;
                    break;
                default:                // それ以外
                    // Repeats the check above so the stored angle never takes an unmapped value.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Rebuilds the mark and tag filter from all nine check boxes whenever one of them changes,
        /// then moves the selection so it is not left on a hidden panel.
        /// </summary>
        private void chkFilter_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs only after the window has loaded, so check changes made during construction
                // do not start filtering.
                if (IsLoaded)
                {
                    // _imageLayoutChanging stays true while panels are shown or hidden. If
                    // filtering throws, it is not reset, but the catch then closes the window.
                    _imageLayoutChanging = true;

                    // Each checked box ORs in its own bit, and an unchecked or indeterminate box
                    // adds nothing. Example: with only Circle and Blue checked, the value is
                    // Circle | scoringTag_Blue. With none checked, it stays None.
                    UcImagePanelContainer.FilterItemEnum filterItems = UcImagePanelContainer.FilterItemEnum.None;
                    if (chkFilterCircle.IsChecked.GetValueOrDefault())
                    {
                        filterItems |= UcImagePanelContainer.FilterItemEnum.Circle;
                    }
                    if (chkFilterCross.IsChecked.GetValueOrDefault())
                    {
                        filterItems |= UcImagePanelContainer.FilterItemEnum.Cross;
                    }
                    if (chkFilterTriangle.IsChecked.GetValueOrDefault())
                    {
                        filterItems |= UcImagePanelContainer.FilterItemEnum.Triangle;
                    }
                    if (chkFilterNotScoring.IsChecked.GetValueOrDefault())
                    {
                        filterItems |= UcImagePanelContainer.FilterItemEnum.NotScoring;
                    }
                    if (chkScoringTag_Blue.IsChecked.GetValueOrDefault())
                    {
                        filterItems |= UcImagePanelContainer.FilterItemEnum.scoringTag_Blue;
                    }
                    if (chkScoringTag_Red.IsChecked.GetValueOrDefault())
                    {
                        filterItems |= UcImagePanelContainer.FilterItemEnum.scoringTag_Red;
                    }
                    if (chkScoringTag_Green.IsChecked.GetValueOrDefault())
                    {
                        filterItems |= UcImagePanelContainer.FilterItemEnum.scoringTag_Green;
                    }
                    if (chkScoringTag_Yellow.IsChecked.GetValueOrDefault())
                    {
                        filterItems |= UcImagePanelContainer.FilterItemEnum.scoringTag_Yellow;
                    }
                    if (chkScoringTag_None.IsChecked.GetValueOrDefault())
                    {
                        filterItems |= UcImagePanelContainer.FilterItemEnum.scoringTag_None;
                    }

                    // Grouped mode uses the group filter. Both variants receive the same bits and
                    // the current scoringType.
                    if (IsGroup)
                    {
                        ucImagePanelContainer.FilterImagePanel_Group(filterItems,scoringType);
                    }
                    else
                    {
                        ucImagePanelContainer.FilterImagePanel(filterItems,scoringType);
                    }

                    // Checked before the image flags are set, so the scoring popup and its timer
                    // close as soon as all nine boxes are checked again.
                    chk_StopChecked();
                    // Both flags are raised so that the image content is built again after the set
                    // of visible panels changes.
                    _needCreateImage = true;
                    _needReCreateImage = true;
                    _imageLayoutChanging = false;

                    // While GetFilterCheckedFromConfig is restoring the boxes, it does the
                    // selecting itself, so this step is skipped.
                    if (!loadHandWriting)
                    {
                        //スクロールバーを画面初期表示に戻さないように、現在の選択画像を品目が含まれている回答用紙画像に
                        //選択状態にする。
                        if (ucImagePanelContainer.SelectedImagePanel != null)
                        {
                            // When the selected panel became hidden, the search first runs forward
                            // from its index and stops before the last index, because cnt is Count
                            // − 1. It then runs backward from the last index to 0. Example: five
                            // panels, selected index 1 hidden, only index 4 visible: the forward
                            // pass checks 1 to 3 and finds nothing, and the backward pass picks 4.
                            if (!ucImagePanelContainer.SelectedImagePanel.IsVisible)
                            {
                                var index = ucImagePanelContainer.SelectedImagePanelIndex;
                                var cnt = ucImagePanelContainer.ImagePanels.ToList().Count() - 1;
                                var indexFlg = true;
                                var nullFlg = true;
                                for (int i = index; i < cnt; i++)
                                {
                                    if (ucImagePanelContainer.ImagePanels[i].IsVisible)
                                    {
                                        ucImagePanelContainer.SelectedImagePanel = ucImagePanelContainer.ImagePanels[i];
                                        indexFlg = false;
                                        nullFlg = false;
                                        break;
                                    }
                                }
                                if (indexFlg)
                                {
                                    for (int i = cnt; 0 <= i; i--)
                                    {
                                        if (ucImagePanelContainer.ImagePanels[i].IsVisible)
                                        {
                                            ucImagePanelContainer.SelectedImagePanel = ucImagePanelContainer.ImagePanels[i];
                                            nullFlg = false;
                                            break;
                                        }
                                    }
                                }
                                // With no visible panel, the old panel only loses its Selected
                                // state; SelectedImagePanel still refers to it.
                                if (nullFlg)
                                {
                                    ucImagePanelContainer.SelectedImagePanel.Selected = false;
                                }
                            }
                            // Reached whether or not a replacement was found, so the hidden,
                            // unselected panel from the no-match case can receive this focus call.
                            if (ucImagePanelContainer.SelectedImagePanel != null)
                            {
                                // The panel is made focusable just for the Focus call and then set
                                // back, so it takes keyboard focus this once without staying
                                // focusable.
                                ucImagePanelContainer.SelectedImagePanel.Focusable = true;
                                ucImagePanelContainer.SelectedImagePanel.Focus();
                                ucImagePanelContainer.SelectedImagePanel.Focusable = false;
                            }

                        }
                        // 400未満ページの採点対象外にしたら初期状態のpanelが選択状態になるので事前に選択状態にあるPanelの有効化
                        else
                        {
                            // With nothing selected, the first visible panel in container order is
                            // chosen. If none is visible, the selection stays null.
                            foreach (var img in ucImagePanelContainer.ImagePanels)
                            {
                                if (img.IsVisible)
                                {
                                    ucImagePanelContainer.SelectedImagePanel = img;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var saveDirPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (null == saveDirPath || !Directory.Exists(saveDirPath))
                {
                    saveDirPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                var logPath = Path.Combine(saveDirPath, "Log");
                OutputException.OutputExceptionFile(ex, logPath, true);

                ErrorMessageWindow.Show(
                        this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        "まとめて採点の処理に失敗しました。",
                        ex.ToString());
                this.Close();
                return;
            }
        }

        private void chk_StopChecked()
        {
            // The scoring popup is closed and the shared timer stopped only when the popup is
            // open, all nine filter boxes are checked (that is, nothing is filtered out), and the
            // timer exists.
            if (popup_scoring.IsOpen)
            {
                if (chkFilterCircle.IsChecked == true &&
                   chkFilterCross.IsChecked == true &&
                   chkFilterTriangle.IsChecked == true &&
                   chkFilterNotScoring.IsChecked == true &&
                   chkScoringTag_Blue.IsChecked == true &&
                   chkScoringTag_Red.IsChecked == true &&
                   chkScoringTag_Green.IsChecked == true &&
                   chkScoringTag_Yellow.IsChecked == true &&
                   chkScoringTag_None.IsChecked == true &&
                   timer != null)
                {
                    popup_scoring.IsOpen = false;
                    timer.Stop();
                }
            }
        }

        /// <summary>
        /// Restores the filter controls from the user configuration and picks an initial panel. The
        /// flag set here makes the filter handlers skip their own reselection until the final line
        /// resets it.
        /// </summary>
        private void GetFilterCheckedFromConfig()
        {
            loadHandWriting = true;
            if (isDigiRakuQuestionnaire)
            {
                // Questionnaire mode restores only the confirmed-image box and the text filter.
                // The mark and tag boxes keep their current state.
                chkVisibleConfirmedImage.IsChecked = ConfigControler.GetUserConfigValue<bool>("HandWritingScoringFilter_QuestionnaireConfirmed", true);
                var filterQuestionnaireText = ConfigControler.GetUserConfigValue<string>("HandWritingScoringFilter_QuestionnaireText", "");
                // A stored text is applied only if the combo box already contains it, so a value
                // that is no longer offered leaves the current selection unchanged.
                if (cmbFilterQuestionnaireText.Items.Contains(filterQuestionnaireText))
                    cmbFilterQuestionnaireText.SelectedItem = filterQuestionnaireText;
            }
            else
            {
                // Every mark and tag box defaults to checked, so with no saved settings nothing is
                // filtered out.
                chkFilterCircle.IsChecked = ConfigControler.GetUserConfigValue<bool>("HandWritingScoringFilter_Circle", true);
                chkFilterCross.IsChecked = ConfigControler.GetUserConfigValue<bool>("HandWritingScoringFilter_Cross", true);
                chkFilterTriangle.IsChecked = ConfigControler.GetUserConfigValue<bool>("HandWritingScoringFilter_Triangle", true);
                chkFilterNotScoring.IsChecked = ConfigControler.GetUserConfigValue<bool>("HandWritingScoringFilter_NotScoring", true);
                chkScoringTag_Blue.IsChecked = ConfigControler.GetUserConfigValue<bool>("HandWritingScoringFilter_ScoringTagBlue", true);
                chkScoringTag_Red.IsChecked = ConfigControler.GetUserConfigValue<bool>("HandWritingScoringFilter_ScoringTagRed", true);
                chkScoringTag_Green.IsChecked = ConfigControler.GetUserConfigValue<bool>("HandWritingScoringFilter_ScoringTagGreen", true);
                chkScoringTag_Yellow.IsChecked = ConfigControler.GetUserConfigValue<bool>("HandWritingScoringFilter_ScoringTagYellow", true);
                chkScoringTag_None.IsChecked = ConfigControler.GetUserConfigValue<bool>("HandWritingScoringFilter_ScoringTagNone", true);

            }

            var isSelect = true;
            var selNullFlg = true;
            // In questionnaire mode this still reads chkFilterNotScoring's current state, even
            // though the branch above did not restore it.
            if (isSelect && chkFilterNotScoring.IsChecked == true)
            {
                foreach (var img in ucImagePanelContainer.ImagePanels)
                {
                    // Outside questionnaire mode, the first panel with no score or an empty symbol
                    // string is chosen. In questionnaire mode, the first panel whose input text is
                    // empty or whitespace is chosen. Panel visibility is not checked in this loop.
                    if ((!img.Score.HasValue || img.getSymbolValueStr() == "") && !isDigiRakuQuestionnaire)
                    {
                        ucImagePanelContainer.SelectedImagePanel = img;
                        isSelect = false;
                        selNullFlg = false;
                        break;
                    }
                    else if (string.IsNullOrWhiteSpace(img.InputTextBox.Text) && isDigiRakuQuestionnaire)
                    {
                        ucImagePanelContainer.SelectedImagePanel = img;
                        isSelect = false;
                        selNullFlg = false;
                        break;
                    }
                }
            }

            // If no unscored or unanswered panel was chosen, the selection falls back to the first
            // visible panel.
            if (isSelect)
            {
                foreach (var img in ucImagePanelContainer.ImagePanels)
                {
                    if (img.IsVisible)
                    {
                        ucImagePanelContainer.SelectedImagePanel = img;
                        selNullFlg = false;
                        break;
                    }
                }
            }

            // When neither search found a panel, any panel that was already selected loses its
            // Selected state but stays referenced.
            if (selNullFlg && ucImagePanelContainer.SelectedImagePanel != null)
            {
                ucImagePanelContainer.SelectedImagePanel.Selected = false;
            }

            var index = ucImagePanelContainer.SelectedImagePanelIndex;
            // Cleared at the end, so later check changes run the handlers' normal reselection. An
            // exception earlier in this method would leave it set.
            loadHandWriting = false;
        }
        /// <summary>
        /// Saves the current filter controls under the same keys GetFilterCheckedFromConfig reads.
        /// The questionnaire branch and the mark/tag branch each save only their own set.
        /// </summary>
        private void SetFilterCheckedToConfig()
        {
            if (isDigiRakuQuestionnaire)
            {
                // Requires a selected item, because SelectedItem is dereferenced without a null
                // check.
                ConfigControler.SetUserConfigValue("HandWritingScoringFilter_QuestionnaireText", cmbFilterQuestionnaireText.SelectedItem.ToString());
                ConfigControler.SetUserConfigValue("HandWritingScoringFilter_QuestionnaireConfirmed", chkVisibleConfirmedImage.IsChecked.ToString());
            }
            else
            {
                // A bool? is saved through ToString, which gives "True" or "False", or an empty
                // string for an indeterminate box.
                ConfigControler.SetUserConfigValue("HandWritingScoringFilter_Circle", chkFilterCircle.IsChecked.ToString());
                ConfigControler.SetUserConfigValue("HandWritingScoringFilter_Cross", chkFilterCross.IsChecked.ToString());
                ConfigControler.SetUserConfigValue("HandWritingScoringFilter_Triangle", chkFilterTriangle.IsChecked.ToString());
                ConfigControler.SetUserConfigValue("HandWritingScoringFilter_NotScoring", chkFilterNotScoring.IsChecked.ToString());
                ConfigControler.SetUserConfigValue("HandWritingScoringFilter_ScoringTagBlue", chkScoringTag_Blue.IsChecked.ToString());
                ConfigControler.SetUserConfigValue("HandWritingScoringFilter_ScoringTagRed", chkScoringTag_Red.IsChecked.ToString());
                ConfigControler.SetUserConfigValue("HandWritingScoringFilter_ScoringTagGreen", chkScoringTag_Green.IsChecked.ToString());
                ConfigControler.SetUserConfigValue("HandWritingScoringFilter_ScoringTagYellow", chkScoringTag_Yellow.IsChecked.ToString());
                ConfigControler.SetUserConfigValue("HandWritingScoringFilter_ScoringTagNone", chkScoringTag_None.IsChecked.ToString());
            }
        }

        /// <summary>
        /// A change to the text filter and a change to the confirmed-image box both run the same
        /// refilter.
        /// </summary>
        private void cmbFilterQuestionnaireText_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            QuestionnaireFilterChanged();
        }

        private void chkVisibleConfirmedImage_Checked(object sender, RoutedEventArgs e)
        {
            QuestionnaireFilterChanged();
        }

        /// <summary>
        /// 解答確認欄フィルタ変更イベント
        /// </summary>
        private void QuestionnaireFilterChanged()
        {
            try
            {
                if (IsLoaded)
                {
                    // Raised for the length of the filter pass and lowered once the panels and
                    // image flags are updated.
                    _imageLayoutChanging = true;

                    var filterString = "";
                    bool isFilterScoringType; // 未定:false、確定のみ:true
                    if (cmbFilterQuestionnaireText.SelectedItem != null)
                    {
                        filterString = cmbFilterQuestionnaireText.SelectedItem.ToString();
                        // Mapping: "すべて" turns text filtering off. "（空欄）" turns it on with an
                        // empty string, which selects blank answers. Any other item filters on
                        // that exact text. With no item selected, the result is the same as "すべて".
                        switch (filterString)
                        {
                            case ("すべて"):
                                isFilterScoringType = false;
                                break;
                            case ("（空欄）"):
                                isFilterScoringType = true;
                                filterString = "";
                                break;
                            default:
                                isFilterScoringType = true;
                                break;
                        }
                    }
                    else
                    {
                        isFilterScoringType = false;
                        filterString = "";
                    }


                    // An indeterminate confirmed-image box counts as unchecked.
                    var isChecked = chkVisibleConfirmedImage.IsChecked.GetValueOrDefault();

                    ucImagePanelContainer.FilterImagePanel_Questionnaire(isFilterScoringType, filterString, isChecked);

                    // Both image flags are raised so the images are rebuilt for the new set of
                    // visible panels.
                    _needCreateImage = true;
                    _needReCreateImage = true;
                    _imageLayoutChanging = false;

                    // Skipped while the configuration is being restored, which picks its own
                    // panel.
                    if (!loadHandWriting)
                    {
                        //スクロールバーを画面初期表示に戻さないように、現在の選択画像を品目が含まれている回答用紙画像に
                        //選択状態にする。
                        if (ucImagePanelContainer.SelectedImagePanel != null)
                        {
                            if (!ucImagePanelContainer.SelectedImagePanel.IsVisible)
                            {
                                var index = ucImagePanelContainer.SelectedImagePanelIndex;
                                var cnt = ucImagePanelContainer.ImagePanels.ToList().Count() - 1;
                                var indexFlg = true;
                                var nullFlg = true;
                                // Same forward-then-backward search as the mark filter: the
                                // forward pass stops before the last index, and the backward pass
                                // covers every index down to 0.
                                for (int i = index; i < cnt; i++)
                                {
                                    if (ucImagePanelContainer.ImagePanels[i].IsVisible)
                                    {
                                        ucImagePanelContainer.SelectedImagePanel = ucImagePanelContainer.ImagePanels[i];
                                        indexFlg = false;
                                        nullFlg = false;
                                        break;
                                    }
                                }
                                if (indexFlg)
                                {
                                    for (int i = cnt; 0 <= i; i--)
                                    {
                                        if (ucImagePanelContainer.ImagePanels[i].IsVisible)
                                        {
                                            ucImagePanelContainer.SelectedImagePanel = ucImagePanelContainer.ImagePanels[i];
                                            nullFlg = false;
                                            break;
                                        }
                                    }
                                }
                                // Unlike the mark filter, which only unselects the old panel, this
                                // path clears the selection completely when no panel remains
                                // visible.
                                if (nullFlg)
                                {
                                    // 品目が0件になる場合はnullにしたいため、使用しているコードをClearSelectedImagePanelに集約した。
                                    ucImagePanelContainer.ClearSelectedImagePanel();
                                }
                            }
                            if (ucImagePanelContainer.SelectedImagePanel != null)
                            {
                                // The panel is focusable only for the Focus call, so it takes
                                // keyboard focus once and then returns to being non-focusable.
                                ucImagePanelContainer.SelectedImagePanel.Focusable = true;
                                ucImagePanelContainer.SelectedImagePanel.Focus();
                                ucImagePanelContainer.SelectedImagePanel.Focusable = false;
                            }
                        }
                        // 400未満ページの採点対象外にしたら初期状態のpanelが選択状態になるので事前に選択状態にあるPanelの有効化
                        else
                        {
                            // With nothing selected, the first visible panel is chosen. If none is
                            // visible, the selection stays null.
                            foreach (var img in ucImagePanelContainer.ImagePanels)
                            {
                                if (img.IsVisible)
                                {
                                    ucImagePanelContainer.SelectedImagePanel = img;
                                    break;
                                }
                            }
                        }
                    }

                    // Runs on every loaded pass, including during configuration restore, after the
                    // selection has been settled above.
                    ucImagePanelContainer.ComfirmSelectedPanel();
                    Questionnaire_Chk_StopChecked();
                }
            }
            catch (Exception ex)
            {
                var saveDirPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (null == saveDirPath || !Directory.Exists(saveDirPath))
                {
                    saveDirPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                var logPath = Path.Combine(saveDirPath, "Log");
                OutputException.OutputExceptionFile(ex, logPath, true);

                ErrorMessageWindow.Show(
                        this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        "まとめて採点の処理に失敗しました。",
                        ex.ToString());
                this.Close();
                return;
            }
        }

        /// <summary>
        /// フィルターで解答確認欄機能停止
        /// </summary>
        private void Questionnaire_Chk_StopChecked()
        {
            // Any of the three questionnaire popups being open is enough to check. When the
            // condition holds, all three are closed together and the shared timer is stopped.
            if (popup_questionnaire_filter.IsOpen || popup_questionnaire_answered.IsOpen
                || popup_questionnaire_none.IsOpen)
            {
                // This popup is stopped only when the filter shows everything and confirmed images
                // are visible. With no selected item, the popup stays open.
                if (cmbFilterQuestionnaireText.SelectedItem?.ToString() == "すべて" &&
                   chkVisibleConfirmedImage.IsChecked == true &&
                   timer != null)
                {
                    popup_questionnaire_filter.IsOpen = false;
                    popup_questionnaire_answered.IsOpen = false;
                    popup_questionnaire_none.IsOpen = false;
                    timer.Stop();
                }
            }
        }

        /// <summary>
        /// 縮尺メモリをウインドウのサイズに合わせて調整する
        /// </summary>
        private void AdjustScale()
        {
            // With no panels, the method returns and leaves scale unchanged. Otherwise the first
            // panel's size stands in for every panel.
            if (ucImagePanelContainer.ImagePanels.Any())
            {
                // 先頭のImagePanel
                UcImagePanel imagePanel = ucImagePanelContainer.ImagePanels.ElementAt(0);
                // 紙面の幅
                double board_width;
                // 紙面の高さ
                double board_height;
                double surface_width;
                double surface_height;
                // For quarter turns, width and height swap, so the fit uses the rotated size of
                // the page.
                switch (rotateAngle)
                {
                    case RotateEnum.Right0:
                    case RotateEnum.Right180:
                        surface_width = imagePanel.Width;
                        surface_height = imagePanel.Height;
                        break;
                    case RotateEnum.Left90:
                    case RotateEnum.Right90:
                        surface_width = imagePanel.Height;
                        surface_height = imagePanel.Width;
                        break;
                    default:                // それ以外
                        throw new ArgumentException();
                }
                // A portrait surface gets half the dock panel's width and the full height below
                // stackPanel1. A landscape surface gets the full width and half that height. The
                // constants subtract the frame.
                if (surface_width < surface_height)
                {
                    board_width = dockPanel1.ActualWidth / 2 - 20;
                    board_height = dockPanel1.ActualHeight - stackPanel1.ActualHeight - 10;
                }
                else
                {
                    board_width = dockPanel1.ActualWidth - 20;                       // 枠分を引く
                    board_height = (dockPanel1.ActualHeight - stackPanel1.ActualHeight) / 2 - 10; // 枠分を引く
                }

                // 画像との比率
                double image_dif_height = board_width / surface_width;   // 横幅の倍率
                // Of these two ratios, image_dif_height is board width over surface width and
                // image_dif_width is board height over surface height.
                double image_dif_width = board_height / surface_height;  // 高さの倍率

                // 小さい方を倍率とする
                double image_dif = Math.Min(Math.Min(image_dif_height, image_dif_width), 1.0);

                // The result is stored in the scale field before TransformScale applies it, so
                // later steps see the fitted value.
                scale = image_dif;
                TransformScale(scale, false, false);
            }
        }
        /// <summary>
        /// ウィンドウサイズ変更イベント
        /// </summary>
        /// <param name="sender">呼び出し元オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The model-answer area's size limit is recomputed on every resize, even when the
                // scale is left alone.
                setGrdCorrectAnswerMaxSize();

                // While scaleChanged is set, a resize keeps the current scale instead of refitting
                // it to the window.
                if (!scaleChanged)
                {
                    AdjustScale();
                }
                // Called after the rescale, so the popups are positioned against the updated
                // layout.
                PopupFollow(sender);
            }
            catch (Exception ex)
            {
                var saveDirPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (null == saveDirPath || !Directory.Exists(saveDirPath))
                {
                    saveDirPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }
                var logPath = Path.Combine(saveDirPath, "Log");
                OutputException.OutputExceptionFile(ex, logPath, true);

                ErrorMessageWindow.Show(
                        this,
                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                        "まとめて採点の処理に失敗しました。",
                        ex.ToString());
                this.Close();
                return;
            }
        }
    }

}
