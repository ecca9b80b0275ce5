/*
 * Sets up the handwriting scoring window once it has loaded: it builds the scoring data behind a
 * progress dialog centred over the window, then applies layout and shows the answer area. It then
 * opens short-lived hint popups when scoring or questionnaire filters are narrowing the view. The
 * popups share one timer: Window_Loaded stops it, the two check methods start it when they open a
 * popup, and Timer_Tick closes every popup and stops it again.
 */
using Core;
using DigiRakuIF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DigiRakuUI
{
    public partial class FormHandWritingScoring : Window
    {
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowControler.SetToWindow(this, WINDOW_NAME);
            System.Drawing.Point point_TL;
            // The loading ring does no work here; it is created only to read its size and is
            // disposed straight after.
            using (FormLoadingRing formLoadingRing = new FormLoadingRing(delegate (object Sender, DoWorkEventArgs e2)
            {
            }, null))
            {
                System.Windows.Point point = PointToScreen(new System.Windows.Point(0.0, 0.0));
                // Top-left that centres the progress dialog over this window: screen origin plus
                // half the window minus half the ring. For example, origin (100,50), window
                // 800x600 and ring 200x100 give (100+400-100, 50+300-50) = (400,300).
                point_TL = new System.Drawing.Point((int)(point.X + base.Width / 2.0 - ((System.Windows.Forms.Control)formLoadingRing).Width / 2), (int)(point.Y + base.Height / 2.0 - ((System.Windows.Forms.Control)formLoadingRing).Height / 2));
            }
            int maxCount = 0;
            // The progress maximum is the count of the first group's entry in group mode,
            // otherwise the number of answer images.
            if (IsGroup)
            {
                maxCount = GroupStudentInfoList[0].Count;
            }
            else
            {
                maxCount = ImageInfoAnswer.Count();
            }
            // The answer area stays hidden while the data is built and is shown again once layout
            // is done.
            answerBorder.Visibility = Visibility.Hidden;
            DoWorkEventHandler worker_DoWork = delegate (object sender2, DoWorkEventArgs e2)
            {
                BackgroundWorkerCustom backgroundWorker = ProgressDialog_WPF.GetBackgroundWorker(sender2);
                backgroundWorker.SetMaxValue(maxCount);
                // The worker only sets the maximum; the data build itself is marshalled onto the
                // window's dispatcher thread and receives the worker.
                Dispatcher.Invoke((Action)delegate
                {
                    createHandWritingScoringData(backgroundWorker);
                });
            };
            ProgressDialog_WPF.ShowDialog(worker_DoWork, this, point_TL, false, ProgressDialog_WPF.ValueStyle.Normal, 100, null, null, (long)maxCount);
            ToggleButton_Checked();
            setGrdCorrectAnswerMaxSize();
            answerBorder.Visibility = Visibility.Visible;
            if (ucImagePanelContainer != null && ucImagePanelContainer.SelectedImagePanel != null)
            {
                ucImagePanelContainer.SetScrollbarPosition(ucImagePanelContainer.SelectedImagePanel);
            }
            // The timer is stopped here so that the hint checks below start it fresh.
            if (timer != null)
            {
                timer.Stop();
            }
            Popup_Checked();
            Questionnaire_Checked();
        }

        /// <summary>
        /// Opens the scoring hint unless all nine result and tag filters are not false. A null
        /// (indeterminate) box counts as not filtering, so it is the same as checked.
        /// </summary>
        private void Popup_Checked()
        {
            bool? check = chkFilterCircle.IsChecked;
            if (check != false)
            {
                check = chkFilterCross.IsChecked;
                if (check != false)
                {
                    check = chkFilterTriangle.IsChecked;
                    if (check != false)
                    {
                        check = chkFilterNotScoring.IsChecked;
                        if (check != false)
                        {
                            check = chkScoringTag_Blue.IsChecked;
                            if (check != false)
                            {
                                check = chkScoringTag_Red.IsChecked;
                                if (check != false)
                                {
                                    check = chkScoringTag_Green.IsChecked;
                                    if (check != false)
                                    {
                                        check = chkScoringTag_Yellow.IsChecked;
                                        if (check != false)
                                        {
                                            check = chkScoringTag_None.IsChecked;
                                            if (check != false)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The hint only opens when a timer exists, because nothing else would close it.
            if (timer != null)
            {
                popup_scoring.IsOpen = true;
                timer.Start();
            }
        }

        /// <summary>
        /// A text filter is active when the combo has a selection other than "すべて". The "（空欄）"
        /// branch and the default branch both give true.
        /// </summary>
        private void Questionnaire_Checked()
        {
            bool stateText;
            if (cmbFilterQuestionnaireText.SelectedItem != null)
            {
                switch (cmbFilterQuestionnaireText.SelectedItem.ToString())
                {
                    case "すべて":
                        stateText = false;
                        break;
                    case "（空欄）":
                        stateText = true;
                        break;
                    default:
                        stateText = true;
                        break;
                }
            }
            else
            {
                stateText = false;
            }
            // A null check state counts as unchecked.
            bool stateImage = chkVisibleConfirmedImage.IsChecked.GetValueOrDefault();
            if (timer != null)
            {
                // The timer starts even when neither filter applies and no popup opens.
                timer.Start();
                // Only one popup opens, chosen in priority order: text filter with confirmed
                // images hidden, then text filter alone, then confirmed images hidden alone.
                if (stateText && !stateImage)
                {
                    popup_questionnaire_none.IsOpen = true;
                }
                else if (stateText)
                {
                    popup_questionnaire_filter.IsOpen = true;
                }
                else if (!stateImage)
                {
                    popup_questionnaire_answered.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Runs one timer interval after a hint opened, closing all four popups whichever one is
        /// open.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (timer != null)
            {
                popup_scoring.IsOpen = false;
                popup_questionnaire_filter.IsOpen = false;
                popup_questionnaire_answered.IsOpen = false;
                popup_questionnaire_none.IsOpen = false;
                timer.Stop();
            }
        }
    }
}
