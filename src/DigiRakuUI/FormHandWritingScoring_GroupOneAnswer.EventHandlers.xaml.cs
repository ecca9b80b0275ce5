/*
 * Event handlers for a window that shows one answer part from each of several answer images, each
 * on its own ink canvas, and lets the user annotate them with strokes and stamps. Settings dialogs
 * reload key bindings and layout values on OK. Ctrl+wheel zooms the answer panel and the
 * correct-answer panel through shared fields such as scale, rotateAngle and PartRect, which also
 * drive where group stamps are placed. Window_Closing decides DialogResult and sets isClosed.
 * Window_Closed then merges the strokes of every canvas and writes per-question PNG crops, a scale
 * file and stamp data next to StrokesFilePath.
 */
using Core;
using Definition;
using DigitalScoring;
using DigiRakuCore;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using DigiRakuBL;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Controls;
using Tategaki;
using static Definition.Enums;

namespace DigiRakuUI
{
    /// <summary>
    /// FormHandWritingScoring_GroupOneAnswer.xaml の相互作用ロジック
    /// </summary>
    public partial class FormHandWritingScoring_GroupOneAnswer : Window
    {
        #region イベントハンドラ
        // 手書きの設定
        private void ucHandWritingToolBox_ClickedSetMarginButton(object sender, EventArgs e)
        {
            // Opens the key binding dialog with its margin tab preselected. On OK the user config
            // is reloaded with isChangeExtensionArea set, so every canvas gets its extension area
            // refreshed.
            try
            {
                FormSettingKeyBinding formSettingKeyBinding = new FormSettingKeyBinding();
                formSettingKeyBinding.Owner = this;
                formSettingKeyBinding.tCtrlSettings.SelectedItem = formSettingKeyBinding.tItmMargin;
                bool? result = formSettingKeyBinding.ShowDialog();
                // ShowDialog returns a nullable bool, so a closed or cancelled dialog (null or
                // false) leaves the current settings untouched.
                if (result != null && (bool)result)
                {
                    //ユーザー設定を読み込む
                    GetValueFromUserConfig(true);
                }
            }
            catch (Exception ex)
            {
                // The log goes under the user's configured root save folder, or under the desktop
                // when that setting is null or the folder no longer exists. For example, a missing
                // folder gives Desktop\Log.
                string saveDirPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (saveDirPath == null || !Directory.Exists(saveDirPath))
                {
                    saveDirPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                saveDirPath = Path.Combine(saveDirPath, "Log");
                OutputException.OutputExceptionFile(ex, saveDirPath, true);
                // After the exception is written to the log folder, the full exception text is
                // shown to the user in an error window owned by this window.
                Core.Forms.ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "添削画面の処理に失敗しました。", ex.ToString());
            }
        }
        // 手書きの消去
        private void InkCanvas1_UndoBufferChanged(object sender, RoutedEventArgs e)
        {
            // The toolbox buttons mirror only the currently selected canvas, so this must run
            // again whenever SelectedIndex changes for the buttons to stay accurate.
            ucHandWritingToolBox.EnableUndoButton = GroupInkCanvas[SelectedIndex].CanUndo;
            ucHandWritingToolBox.EnableRedoButton = GroupInkCanvas[SelectedIndex].CanRedo;
        }
        private void InkCanvas1_StampDoubleClick(object sender, RoutedEventArgs e)
        {
            // The event's OriginalSource is cast straight to StampItem, so this handler assumes
            // only stamps raise it; any other source throws InvalidCastException.
            StampItem clickStamp = (StampItem)e.OriginalSource;

            FrameworkElement stampElement = clickStamp.InnerElement;
            // The edit flag is set before the type check, so it is set even when the stamp holds
            // neither a TextBlock nor a TategakiMultiline and no editor opens.
            InkCanvas1.isHandWritingEdit = true;
            if (stampElement is TextBlock)
            {
                TextBlock vStamp = stampElement as TextBlock;
                WindowInputText frmLib = new WindowInputText();
                frmLib.inkCanvas = this.InkCanvas1;
                frmLib.SelectedStamp = clickStamp;

                // The final false marks the horizontal TextBlock case; the TategakiMultiline
                // branch below passes true. Otherwise both branches build the input window the
                // same way.
                StampDoubleClick_CreateText(frmLib, clickStamp, vStamp, false);
            }
            else if (stampElement is TategakiMultiline)
            {
                TategakiMultiline vStamp = stampElement as TategakiMultiline;
                WindowInputText frmLib = new WindowInputText();
                frmLib.inkCanvas = this.InkCanvas1;
                frmLib.SelectedStamp = clickStamp;

                StampDoubleClick_CreateText(frmLib, clickStamp, vStamp, true);
            }
        }
        /// <summary>
        /// [削除]ボタンクリック
        /// </summary>
        private void ucHandWritingToolBox_ClickedDeleteButton(object sender, EventArgs e)
        {
            // Deletion is delegated to InkCanvas1, which acts on whatever stamp it currently has
            // selected.
            InkCanvas1.DeleteSelectedStamp();
        }
        // ズーム
        private void InkCanvas1_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // This uses an exact type comparison, so a subclass of InkAndStampCanvas does not
            // zoom. Zoom also requires either Ctrl key to be held.
            if (sender.GetType() == typeof(InkAndStampCanvas))
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
                {
                    // The canvas under the wheel is selected first so that the scale and
                    // SelectedIndex used below belong to it.
                    selectCanvas(sender, false);
                    // One wheel notch reports a Delta of 120 and changes the scale by 0.1. For
                    // example, scale 1.0 with Delta -240 gives 1.0 + (-2 × 0.1) = 0.8;
                    // TransformScale then clamps the result.
                    double newScale = (scale + ((double)e.Delta / 120d) * 0.1);
                    Point absolutePoint = e.GetPosition(scrlImagePanelAnswer);
                    TransformScale(newScale, absolutePoint.X, absolutePoint.Y);
                    // The correct-answer panel receives the same unclamped value and clamps it
                    // itself, so both panels zoom in step.
                    TransformScale_CorrectAnswer(newScale);
                }
            }
        }
        /// <summary>
        /// Sets partX, partY, scaleHorizontal and scaleVertical for placing a group stamp. The
        /// part's width and height are swapped first when the view is turned 90 degrees either way,
        /// so "wide" means wide on screen.
        /// </summary>
        private void GetGroupStampCoordinate()
        {
            double partWidth = PartRect.Width;
            double partHeight = PartRect.Height;
            if(rotateAngle == RotateEnum.Left90 || rotateAngle == RotateEnum.Right90)
            {
                partWidth = PartRect.Height;
                partHeight = PartRect.Width;
            }
            // If any text stamp's Remark contains this question name, the new position is anchored
            // to an existing stamp. The Any check guarantees GetStandardStamp finds at least that
            // stamp, so it is not null here.
            if (InkCanvas1.TextStamps.Any((StampItem stamp) => { return stamp.Remark != null && stamp.Remark.Contains(this.questionName); }))
            {
                StampItem stamp = GetStandardStamp();
                if (rotateAngle == RotateEnum.Left90)
                {
                    // For Left90, a wide part places the point below the anchor stamp, at the
                    // stamp's left edge plus its rendered height. A tall part places it to the
                    // stamp's left, at its left edge minus its rendered width.
                    if (partWidth >= partHeight)
                    {
                        partX = stamp.Margin.Left;
                        partY = stamp.Margin.Top + stamp.RenderSize.Height;
                    }
                    else
                    {
                        partX = stamp.Margin.Left - stamp.RenderSize.Width;
                        partY = stamp.Margin.Top;
                    }
                }
                else if(rotateAngle == RotateEnum.Right90)
                {
                    // For Right90, a wide part places the point above the anchor stamp and a tall
                    // part places it to the stamp's right, mirroring the Left90 case.
                    if (partWidth >= partHeight)
                    {
                        partX = stamp.Margin.Left;
                        partY = stamp.Margin.Top - stamp.RenderSize.Height;
                    }
                    else
                    {
                        partX = stamp.Margin.Left + stamp.RenderSize.Width;
                        partY = stamp.Margin.Top;
                    }
                }
                else
                {
                    // Unrotated and 180-degree views place the point right of the anchor for a
                    // wide part and below it for a tall part.
                    if (partWidth >= partHeight)
                    {
                        partX = stamp.Margin.Left + stamp.RenderSize.Width;
                        partY = stamp.Margin.Top;
                    }
                    else
                    {
                        partX = stamp.Margin.Left;
                        partY = stamp.Margin.Top + stamp.RenderSize.Height;
                    }
                }
                // A stamp placed next to an existing one inherits that stamp's horizontal and
                // vertical scale.
                GetGroupStampSize(stamp);
            }
            else
            {
                // With no related stamp, the point is the part's centre converted from millimetres
                // to pixels at 96 dpi, minus 8 pixels on each axis, and the scale resets to 1.
                partX = ImageControler.ConvertMillimeterToPixel((PartRect.X + PartRect.Width / 2), 96d) - 8;
                partY = ImageControler.ConvertMillimeterToPixel((PartRect.Y + PartRect.Height / 2), 96d) - 8;
                scaleHorizontal = 1d;
                scaleVertical = 1d;
            }
        }
        public StampItem GetStandardStamp()
        {
            // An exact Remark match that is also selected wins. Otherwise the last stamp whose
            // Remark merely contains the question name is used. The result is null when neither
            // exists.
            StampItem standardStamp = InkCanvas1.TextStamps.FirstOrDefault((StampItem stamp) => { return stamp.Remark == this.questionName && stamp.Selected == true; });
            if (standardStamp == null)
            {
                standardStamp = InkCanvas1.TextStamps.Where((StampItem stamp) => { return stamp.Remark != null && stamp.Remark.Contains(this.questionName); }).LastOrDefault();
            }
            return standardStamp;
        }
        private void GetGroupStampSize(StampItem stamp)
        {
            scaleHorizontal = stamp.ScaleHorizontal;
            scaleVertical = stamp.ScaleVertical;
        }
        // 拡大縮小
        private void TransformScale(double scale, double? mousePositionX = null, double? mousePositionY = null)
        {
            //拡大縮小の上限を設ける。
            if (scale < 0.01)
            {
                // The requested zoom is clamped to the range 0.01 to 2.0. This clamped value, not
                // the fitted scale computed below, is what this.scale and GroupScaleList store.
                scale = 0.01;
            }

            if (scale > 2.0d)
            {
                scale = 2.0d;
            }

            // The previous scale is kept so the scroll offsets below can be rescaled by the ratio
            // of new to old.
            double nowScale = this.scale;
            this.scale = scale;
            // The per-canvas scale is recorded only when the list already has an entry for
            // SelectedIndex; the list is never grown here.
            if (GroupScaleList.Count > SelectedIndex)
            {
                GroupScaleList[SelectedIndex] = this.scale;
            }

            //Scrollviewerに対する画像内のポインター座標
            //このポイントで座標変換、拡大率をかける
            double maxScale;
            // The enum's integer value is passed to RotateTransform as degrees. The fitted scale
            // is the stored scale times the factor that makes the part fill the border on its
            // tighter axis. For example, a border of 800×600 pixels with a part of 400×200 pixels
            // gives 800/400 = 2 and 600/200 = 3; the smaller value, 2, wins, so scale 1.0 renders
            // at 2×.
            double rotateAngleDouble = (int)rotateAngle;
            switch (rotateAngle)
            {
                case RotateEnum.Right0:
                case RotateEnum.Right180:
                    maxScale = this.borderImagePanelAnswer.ActualWidth * scale / ImageControler.ConvertMillimeterToPixel(PartRect.Width, 96d);
                    if (maxScale > this.borderImagePanelAnswer.ActualHeight * scale / ImageControler.ConvertMillimeterToPixel(PartRect.Height, 96d))
                    {
                        maxScale = this.borderImagePanelAnswer.ActualHeight * scale / ImageControler.ConvertMillimeterToPixel(PartRect.Height, 96d);
                    }
                    break;
                case RotateEnum.Left90:
                case RotateEnum.Right90:
                    // When the view is turned 90 degrees, the part's height lies along the
                    // border's width and its width along the border's height, so the divisors
                    // swap.
                    maxScale = this.borderImagePanelAnswer.ActualWidth * scale / ImageControler.ConvertMillimeterToPixel(PartRect.Height, 96d);
                    if (maxScale > this.borderImagePanelAnswer.ActualHeight * scale / ImageControler.ConvertMillimeterToPixel(PartRect.Width, 96d))
                    {
                        maxScale = this.borderImagePanelAnswer.ActualHeight * scale / ImageControler.ConvertMillimeterToPixel(PartRect.Width, 96d);
                    }
                    break;
                default:
                    // Any rotation other than the four handled values throws.
                    throw new ArgumentException();
            }
            // From here on, the local scale is the fitted scale used for drawing, while this.scale
            // keeps the clamped user value.
            scale = maxScale;
            var scaleTransform = new ScaleTransform(scale, scale, 0, 0);
            var rotateTransform = new RotateTransform(rotateAngleDouble, 0, 0);
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(scaleTransform);
            transformGroup.Children.Add(rotateTransform);

            // The image panel and InkCanvas1 each get their own identical scale-then-rotate group,
            // so the strokes stay aligned with the image underneath.
            ucImagePanelAnswer.LayoutTransform = transformGroup;
            var scaleTransform2 = new ScaleTransform(scale, scale, 0, 0);
            var rotateTransform2 = new RotateTransform(rotateAngleDouble, 0, 0);
            TransformGroup transformGroup2 = new TransformGroup();
            transformGroup2.Children.Add(scaleTransform2);
            transformGroup2.Children.Add(rotateTransform2);
            InkCanvas1.LayoutTransform = transformGroup2;
            // Stamps receive the negative of the layout rotation.
            InkCanvas1.StampRotateAngle = rotateAngleDouble * -1d;
            // The image panel gets the inverse of the layout rotation: the two 90-degree cases are
            // swapped, and 0 and 180 map to themselves.
            switch (rotateAngle)
            {
                case RotateEnum.Right0:
                    ucImagePanelAnswer.RotateAngle = RotateEnum.Right0;
                    break;
                case RotateEnum.Right90:
                    ucImagePanelAnswer.RotateAngle = RotateEnum.Left90;
                    break;
                case RotateEnum.Right180:
                    ucImagePanelAnswer.RotateAngle = RotateEnum.Right180;
                    break;
                case RotateEnum.Left90:
                    ucImagePanelAnswer.RotateAngle = RotateEnum.Right90;
                    break;
                default:
                    throw new ArgumentException();
            }

            if (mousePositionX != null && mousePositionY != null)
            {
                // This keeps the image point under the mouse fixed on screen. For example, offset
                // 100 with the mouse at 50, zooming from 1.0 to 1.1, gives (100 + 50) × 1.1 − 50 =
                // 115.
                scrlImagePanelAnswer.ScrollToHorizontalOffset((scrlImagePanelAnswer.HorizontalOffset + (double)mousePositionX) * this.scale / nowScale - (double)mousePositionX);
                scrlImagePanelAnswer.ScrollToVerticalOffset((scrlImagePanelAnswer.VerticalOffset + (double)mousePositionY) * this.scale / nowScale - (double)mousePositionY);
            }
            else
            {
                // Without a mouse position, the viewport centre is the fixed point instead, using
                // half the viewport width and height.
                scrlImagePanelAnswer.ScrollToHorizontalOffset((scrlImagePanelAnswer.HorizontalOffset + scrlImagePanelAnswer.ViewportWidth / 2d) * this.scale / nowScale - scrlImagePanelAnswer.ViewportWidth / 2d);
                scrlImagePanelAnswer.ScrollToVerticalOffset((scrlImagePanelAnswer.VerticalOffset + scrlImagePanelAnswer.ViewportHeight / 2d) * this.scale / nowScale - scrlImagePanelAnswer.ViewportHeight / 2d);
            }
        }


        // 拡大縮小(正解用)
        private void TransformScale_CorrectAnswer(double scale)
        {
            //拡大縮小の上限を設ける。
            if (scale < 0.01)
            {
                // Applies the same clamping, fit and rotation as TransformScale to the
                // correct-answer panel. It fits against the panel's own ActualWidth and
                // ActualHeight instead of PartRect, and it neither stores the scale nor scrolls.
                scale = 0.01;
            }

            if (scale > 2.0d)
            {
                scale = 2.0d;
            }

            double maxScale;
            double rotateAngleDouble = (int)rotateAngle;
            switch (rotateAngle)
            {
                case RotateEnum.Right0:
                case RotateEnum.Right180:
                    maxScale = this.borderImagePanelCorrectAnswer.ActualWidth * scale / ucImagePanelCorrectAnswer.ActualWidth;
                    if (maxScale > this.borderImagePanelCorrectAnswer.ActualHeight * scale / ucImagePanelCorrectAnswer.ActualHeight)
                    {
                        maxScale = this.borderImagePanelCorrectAnswer.ActualHeight * scale / ucImagePanelCorrectAnswer.ActualHeight;
                    }
                    break;
                case RotateEnum.Left90:
                case RotateEnum.Right90:
                    // As in the answer panel, a 90-degree view divides the border's width by the
                    // panel's height and the border's height by the panel's width.
                    maxScale = this.borderImagePanelCorrectAnswer.ActualWidth * scale / ucImagePanelCorrectAnswer.ActualHeight;
                    if (maxScale > this.borderImagePanelCorrectAnswer.ActualHeight * scale / ucImagePanelCorrectAnswer.ActualWidth)
                    {
                        maxScale = this.borderImagePanelCorrectAnswer.ActualHeight * scale / ucImagePanelCorrectAnswer.ActualWidth;
                    }
                    break;
                default:
                    throw new ArgumentException();
            }
            scale = maxScale;
            var scaleTransform = new ScaleTransform(scale, scale, 0, 0);
            var rotateTransform = new RotateTransform(rotateAngleDouble, 0, 0);
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(scaleTransform);
            transformGroup.Children.Add(rotateTransform);

            // Only the scale and rotation are applied here; the panel's RotateAngle is not
            // changed.
            ucImagePanelCorrectAnswer.LayoutTransform = transformGroup;
        }

        /// <summary>
        /// Nothing is read from the user config here. Fixed alignments are chosen per rotation so
        /// the symbol and score keep the same corner after the panel is turned, and both font sizes
        /// are set to 18.
        /// </summary>
        private void GetDrawingSymbolSettingFromUserConfig()
        {
            switch (rotateAngle)
            {
                case RotateEnum.Right0:
                    ucImagePanelAnswer.SymbolHorizontalAlignment = HorizontalAlignment.Left;
                    ucImagePanelAnswer.SymbolVerticalAlignment = VerticalAlignment.Top;
                    ucImagePanelAnswer.ScoreHorizontalAlignment = HorizontalAlignment.Left;
                    ucImagePanelAnswer.ScoreVerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case RotateEnum.Right90:
                    ucImagePanelAnswer.SymbolHorizontalAlignment = HorizontalAlignment.Left;
                    ucImagePanelAnswer.SymbolVerticalAlignment = VerticalAlignment.Bottom;
                    ucImagePanelAnswer.ScoreHorizontalAlignment = HorizontalAlignment.Right;
                    ucImagePanelAnswer.ScoreVerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case RotateEnum.Right180:
                    ucImagePanelAnswer.SymbolHorizontalAlignment = HorizontalAlignment.Right;
                    ucImagePanelAnswer.SymbolVerticalAlignment = VerticalAlignment.Bottom;
                    ucImagePanelAnswer.ScoreHorizontalAlignment = HorizontalAlignment.Right;
                    ucImagePanelAnswer.ScoreVerticalAlignment = VerticalAlignment.Top;
                    break;
                case RotateEnum.Left90:
                    ucImagePanelAnswer.SymbolHorizontalAlignment = HorizontalAlignment.Right;
                    ucImagePanelAnswer.SymbolVerticalAlignment = VerticalAlignment.Top;
                    ucImagePanelAnswer.ScoreHorizontalAlignment = HorizontalAlignment.Left;
                    ucImagePanelAnswer.ScoreVerticalAlignment = VerticalAlignment.Top;
                    break;
                default:
                    // As elsewhere, a rotation outside the four handled values throws.
                    throw new ArgumentException();
            }
            ucImagePanelAnswer.SymbolFontSize = 18d;
            ucImagePanelAnswer.ScoreFontSize = 18d;
        }

        private void btnSettingSymbolAndScoreDrawing_Click(object sender, RoutedEventArgs e)
        {
            // On OK, the symbol and score layout is reapplied for the current rotation.
            WindowDrawSymbolSetting formSettingSymbolAndScoreDrawinge = new WindowDrawSymbolSetting();
            formSettingSymbolAndScoreDrawinge.Owner = this;
            bool? result = formSettingSymbolAndScoreDrawinge.ShowDialog();
            if (result != null && (bool)result)
            {
                GetDrawingSymbolSettingFromUserConfig();
            }
        }
        private void btnSettingKeyBinding_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the margin button handler, this opens the dialog on its default tab and has
            // no exception handling around it.
            FormSettingKeyBinding formSettingKeyBinding = new FormSettingKeyBinding();
            formSettingKeyBinding.Owner = this;
            bool? result = formSettingKeyBinding.ShowDialog();
            if (result != null && (bool)result)
            {
                //ユーザー設定を読み込む
                GetValueFromUserConfig(true);
            }
        }

        /// <summary>
        /// ユーザー設定を読み込む
        /// </summary>
        private void GetValueFromUserConfig(bool isChangeExtensionArea = false)
        {
            // Each key is stored as the integer value of a Key enum, with the shown key as the
            // default. A stored value that is not an integer makes int.Parse throw.
            this.keyCorrect = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingCorrect", ((int)Key.F).ToString()));
            this.keyPartialCorrect = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingPartialCorrect", ((int)Key.K).ToString()));
            this.keyIncorrect = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingIncorrect", ((int)Key.J).ToString()));
            this.keyPrevImage = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingPrevImage", ((int)Key.Q).ToString()));
            this.keyNextImage = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingNextImage", ((int)Key.Tab).ToString()));
            this.keyGotoScoring = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingGotoScoring", ((int)Key.Space).ToString()));
            this.keyNextQuestion = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingNextQuestion", ((int)Key.N).ToString()));
            this.keyZoomIn = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingZoomIn", ((int)Key.OemPlus).ToString()));
            this.keyZoomOut = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingZoomOut", ((int)Key.OemMinus).ToString()));
            this.keyScoringKeyBindingNotScoring = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyBindingNotScoring", ((int)Key.R).ToString()));
            this.keyPartialScore_Zero = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Zero", ((int)Key.D0).ToString()));
            this.keyPartialScore_One = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_One", ((int)Key.D1).ToString()));
            this.keyPartialScore_Two = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Two", ((int)Key.D2).ToString()));
            this.keyPartialScore_Three = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Three", ((int)Key.D3).ToString()));
            this.keyPartialScore_Four = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Four", ((int)Key.D4).ToString()));
            this.keyPartialScore_Five = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Five", ((int)Key.D5).ToString()));
            this.keyPartialScore_Six = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Six", ((int)Key.D6).ToString()));
            this.keyPartialScore_Seven = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Seven", ((int)Key.D7).ToString()));
            this.keyPartialScore_Eight = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Eight", ((int)Key.D8).ToString()));
            this.keyPartialScore_Nine = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringKeyPartialScore_Nine", ((int)Key.D9).ToString()));
            this.keyCommentHistory = (Key)int.Parse(ConfigControler.GetUserConfigValue("DigitalScoringkeyCommentHistory", ((int)Key.H).ToString()));
            // The scoring buttons and hints show the bound key's display text in parentheses, for
            // example "(F)" with the default correct key.
            ucHandWritingScoring.KeyTextCircle = "(" + FormSettingKeyBinding.KeyEnumToString(this.keyCorrect) + ")";
            ucHandWritingScoring.KeyTextTriangle = "(" + FormSettingKeyBinding.KeyEnumToString(this.keyPartialCorrect) + ")";
            ucHandWritingScoring.KeyTextCross = "(" + FormSettingKeyBinding.KeyEnumToString(this.keyIncorrect) + ")";
            ucHandWritingScoring.KeyTextNotScoring = "(" + FormSettingKeyBinding.KeyEnumToString(this.keyScoringKeyBindingNotScoring) + ")";
            this.txtKeyClose.Text = "(" + FormSettingKeyBinding.KeyEnumToString(this.keyGotoScoring) + ")";
            this.txtKeyNext.Text = "(" + FormSettingKeyBinding.KeyEnumToString(this.keyNextImage) + ")";
            this.txtKeyPrev.Text = "(" + FormSettingKeyBinding.KeyEnumToString(this.keyPrevImage) + ")";
            // The zoom labels use Japanese corner brackets around the key name instead of
            // parentheses.
            this.lblKeyZoomIn.Content = "「" + FormSettingKeyBinding.KeyEnumToString(this.keyZoomIn) + "」キー：拡大";
            this.lblKeyZoomOut.Content = "「" + FormSettingKeyBinding.KeyEnumToString(this.keyZoomOut) + "」キー：縮小";

            // The selected canvas index is saved so it can be restored after the loop below
            // changes the selection.
            int now = this.NowSelectedIndex;
            for (int i = 0; i < GroupInkCanvas.Count; i++)
            {
                // With the flag set, each canvas is selected before UpdateExtensionArea runs for
                // it. Without the flag, the selection stays as it is and UpdateExtensionArea runs
                // once per canvas.
                if (isChangeExtensionArea)
                {
                    selectCanvas(GroupInkCanvas[i], false);
                }
                UpdateExtensionArea();
            }
            if(isChangeExtensionArea)
            {
                // Reselects the canvas that was current before the loop; it assumes the saved
                // index is still within GroupInkCanvas.
                selectCanvas(GroupInkCanvas[now], false);
            }
        }

        // 画面を閉じた時のイベントハンドラ
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // All stamps are unselected and the layout is refreshed before closing, which matters
            // because Window_Closed later renders the canvases to images.
            InkCanvas1.AllUnSelect();
            this.UpdateLayout();
            // 保存しない場合は処理終了
            if (!notScoring)
            {
                // 閉じていて、読み込み完了していたら、読み込み完了していなかったら書かない
                if (this.IsLoaded)
                {
                    // DialogResult becomes true only when scoring is not skipped and the window
                    // had finished loading; otherwise the caller receives the default result.
                    DialogResult = true;    // OK
                }
            }

            SetChkAddStampToConfig();

            // isClosed is set last, after the stamp setting has been written to the config.
            isClosed = true;
        }

        // 画面が閉じ終わった時のイベントハンドラ
        private void Window_Closed(object sender, EventArgs e)
        {
            // groupAnswer indexes groupPartRects, GroupImageInfoAnswerList and GroupInkCanvas in
            // step with GroupQuestionName, so all of them must share the same order.
            int groupAnswer = 0;
            saveStampDataList = new List<StampData>();
            string folderPath = Path.GetDirectoryName(StrokesFilePath);
            StrokeCollection strokeCollection = new StrokeCollection();
            if (Directory.Exists(folderPath))
            {
                DigitalScoring.InkImagePathGetterIF inkImagePathGetterAns = new InkImagePathGetterIF(folderPath);
                // The stamp data file has the same temporary name as the strokes file, with its
                // .isf extension replaced by .stamp.
                string fileStampPath = inkImagePathGetterAns.CreateTempFilePath(Path.GetFileName(StrokesFilePath)).Replace(".isf", ".stamp");
                int strokeNum = 0;
                for (int i = 0; i < GroupInkCanvas.Count; i++)
                {
                    foreach (Stroke stroke in ((InkCanvas)GroupInkCanvas[i]).Strokes)
                    {
                        // Despite its name, add is true when an identical stroke is already
                        // present, meaning one with the same number of stylus points and the same
                        // points in order. A stroke copied onto several canvases is therefore kept
                        // once by this loop.
                        bool add = false;
                        for (int l = 0; l < strokeCollection.Count; l++)
                        {
                            if (strokeCollection[l].StylusPoints.Count == stroke.StylusPoints.Count && strokeCollection[l].StylusPoints.SequenceEqual(stroke.StylusPoints))
                            {
                                add = true;
                            }
                        }
                        if (!add)
                        {
                            strokeCollection.Add(stroke);
                        }
                    }
                }
                for (int i = 0; i < GroupInkCanvas.Count; i++)
                {

                    foreach (Stroke stroke in ((InkCanvas)GroupInkCanvas[i]).Strokes)
                    {
                        try
                        {
                            // Any exception thrown by Add is swallowed, so a stroke the collection
                            // rejects is simply skipped.
                            strokeCollection.Add(stroke);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                foreach (string questionName in GroupQuestionName)
                {
                    // グループ化したもうん
                    string question_group = Normalization.ToSafetyName(questionName);

                    // The merged strokes are written in ISF format to the temporary path on every
                    // pass, so each question's PNG file names are derived from the same base path.
                    string filePath = inkImagePathGetterAns.CreateTempFilePath(Path.GetFileName(StrokesFilePath));
                    using (Stream file = new FileStream(filePath, FileMode.Create))
                    {
                        // Save the strokes to file.
                        strokeCollection.Save(file);
                    }

                    PartRect = groupPartRects[groupAnswer][GroupPartIndex];
                    ImageInfoAnswer = GroupImageInfoAnswerList[groupAnswer];
                    Rect rect = new Rect();
                    // The crop grows by ExtensionArea_mm on every side only when the grown
                    // rectangle stays inside the image. For example, a part at (10, 20) sized
                    // 50×30 mm with a 5 mm extension on a 210×297 mm image gives (5, 15) sized
                    // 60×40. A part at X = 3 would go negative, so it falls back to the bare part
                    // rectangle.
                    if (this.PartRect.X - this.ImageInfoAnswer.ExtensionArea_mm > 0 &&
                        this.PartRect.Y - this.ImageInfoAnswer.ExtensionArea_mm > 0 &&
                        this.PartRect.Width + this.ImageInfoAnswer.ExtensionArea_mm * 2 < this.ImageInfoAnswer.Width &&
                        this.PartRect.Height + this.ImageInfoAnswer.ExtensionArea_mm * 2 < this.ImageInfoAnswer.Height)
                    {
                        rect.X = ImageControler.ConvertMillimeterToPixel((this.PartRect.X - this.ImageInfoAnswer.ExtensionArea_mm), 96d);
                        rect.Y = ImageControler.ConvertMillimeterToPixel((this.PartRect.Y - this.ImageInfoAnswer.ExtensionArea_mm), 96d);
                        rect.Width = ImageControler.ConvertMillimeterToPixel((PartRect.Width + this.ImageInfoAnswer.ExtensionArea_mm * 2), 96d);
                        rect.Height = ImageControler.ConvertMillimeterToPixel((PartRect.Height + this.ImageInfoAnswer.ExtensionArea_mm * 2), 96d);
                    }
                    else
                    {
                        rect.X = ImageControler.ConvertMillimeterToPixel((PartRect.X), 96d);
                        rect.Y = ImageControler.ConvertMillimeterToPixel((PartRect.Y), 96d);
                        rect.Width = ImageControler.ConvertMillimeterToPixel((PartRect.Width), 96d);
                        rect.Height = ImageControler.ConvertMillimeterToPixel((PartRect.Height), 96d);
                    }

                    StrokeCollection strokeColl = strokeCollection.Clone();
                    // A cloned collection is shifted by minus the crop origin, so the crop's
                    // top-left becomes (0, 0) in the PNG while the merged collection stays
                    // unchanged for the next question.
                    InkControler.MoveStrokes(strokeColl, rect.X * -1, rect.Y * -1);

                    // The stroke-only PNG is written only when strokes were created or a pen
                    // stroke was removed; the stamp PNG below is always written.
                    if (InkControler.createStroke || isPenRemove)
                    {
                        string path22 = filePath.Replace(".isf", "_" + question_group + ".png");
                        using (Stream fs = new FileStream(path22, FileMode.Create))
                        {
                            InkControler.SaveStrokeToStream(fs, strokeColl, (int)rect.Width, (int)rect.Height, 96d, 96d, InkControler.ImageFormatEnum.png);
                        }
                    }
                    using (Stream fs = new FileStream(filePath.Replace(".isf", "_" + question_group + "_stamp.png"), FileMode.Create))
                    {
                        GroupInkCanvas[groupAnswer].SaveToBmp(fs, rect);
                        fs.Close();
                    }
                    try
                    {
                        // Any failure while writing the scale file is ignored, so closing
                        // continues regardless.
                        DigitalScoringIF.SetScaleToFile(ScaleFilePath, PartRect.Width, PartRect.Height, scale);
                    }
                    catch
                    {
                    }
                    groupAnswer++;
                }
                for (int i = 0; i < GroupInkCanvas.Count; i++)
                {
                    // saveStampDataList is passed by ref and grows across canvases, so each save
                    // call receives the stamps gathered so far from this and all earlier canvases.
                    GroupInkCanvas[i].GroupTextStampAdd(ref saveStampDataList);
                    GroupInkCanvas[i].GroupTextStampSave(fileStampPath, saveStampDataList);
                }
            }
            if (!notScoring)
            {
                // Window placement is saved only when scoring is not skipped, and the images are
                // released last, after every file has been written.
                WindowControler.SaveToConfigFile(this, WINDOW_NAME);
            }

            DisposeImage();
        }

        /// <summary>
        /// ウィンドウのLeftButtonDownイベントハンドラ
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 〇×の枠を非表示にする
            ucHandWritingScoring.UnFocus();
        }

        /// <summary>
        /// ウィンドウのSizeChangedイベントハンドラ
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ウィンドウがアクティブになって再度最初のレイアウト更新が入るようにする
            IsFinished_FirstWindowLayoutUpdated_AfterWindowSizeChanged = false;
        }

        #endregion イベントハンドラ
    }
}
