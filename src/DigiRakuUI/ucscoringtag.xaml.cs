/*
 * A WPF user control with four colour buttons that records the selected scoring-tag colour as
 * ScoringTagColorEnum flags and raises ValueChanged when it changes. User clicks go through the
 * four click handlers. Each handler clears a colour that was already recorded, then re-reads all
 * buttons through GetTagColor. Changes made in code go through the ScoringTagColor setter to
 * SetTagColor, which checks at most one button; before the control is loaded it defers itself to a
 * one-shot Loaded handler. Both paths share lastSetColor, and GetTagColor reports none until load.
 * The KeyText properties only read and write the label text.
 */
using DigiRakuCore;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DigiRakuUI
{
    /// <summary>
    /// UcScoringTag.xaml の相互作用ロジック
    /// </summary>
    public partial class UcScoringTag : UserControl
    {

        /// <summary>
        /// The flags last read from the buttons. The click handlers test it to tell whether the
        /// clicked colour was already selected, and ScoringTagColor returns it. It stays none until
        /// a set or a click happens after load.
        /// </summary>
        private ScoringTagColors.ScoringTagColorEnum lastSetColor;

        /// <summary>
        /// Loaded handler that applies the colour set before load, or null when none is waiting.
        /// </summary>
        private RoutedEventHandler pendingLoadedHandler;

        /// <summary>
        /// 表示色
        /// </summary>
        public ScoringTagColors.ScoringTagColorEnum ScoringTagColor
        {
            // Returns the recorded flags, not the value that was requested. For example, setting
            // blue|red after load leaves blue, because SetTagColor checks only one button. Before
            // load this is still none, even after a set.
            get => lastSetColor;
            set
            {
                // The colour is applied only when it differs from lastSetColor. Before load,
                // lastSetColor is not updated, so a differing set replaces the pending Loaded handler.
                if (this.lastSetColor != value)
                {
                    SetTagColor(value);
                }
            }
        }

        /// <summary>
        /// ボタンのテキスト（青）
        /// </summary>
        public string KeyTextBlue
        {
            // These four text properties work directly on the labels and do not change
            // lastSetColor or raise ValueChanged.
            get => lblKeyBlue.Text.ToString();
            set => lblKeyBlue.Text = value;
        }

        /// <summary>
        /// ボタンのテキスト（赤）
        /// </summary>
        public string KeyTextRed
        {
            get => lblKeyRed.Text.ToString();
            set => lblKeyRed.Text = value;
        }

        /// <summary>
        /// ボタンのテキスト（緑）
        /// </summary>
        public string KeyTextGreen
        {
            get => lblKeyGreen.Text.ToString();
            set => lblKeyGreen.Text = value;
        }

        /// <summary>
        /// ボタンのテキスト（黄）
        /// </summary>
        public string KeyTextYellow
        {
            get => lblKeyYellow.Text.ToString();
            set => lblKeyYellow.Text = value;
        }

        /// <summary>
        /// ユーザ・コントロールのイベント：表示色変更
        /// </summary>
        public event EventHandler<EventArgs> ValueChanged;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UcScoringTag()
        {
            InitializeComponent();

            // Starting at none means that setting none first does nothing, while any other colour
            // reaches SetTagColor.
            this.lastSetColor = ScoringTagColors.ScoringTagColorEnum.none;
        }

        /// <summary>
        /// 青ボタンのクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScoringTag_Blue_Click(object sender, RoutedEventArgs e)
        {
            // When blue was already recorded, the button is forced unchecked and focus is moved
            // away. A second click on the selected colour therefore clears it.
            if ((this.lastSetColor & ScoringTagColors.ScoringTagColorEnum.blue) == ScoringTagColors.ScoringTagColorEnum.blue)
            {
                this.ScoringTag_Blue.IsChecked = false;
                this.UnFocus();
            }
            // The value is re-read from all four buttons rather than toggled, so the recorded
            // flags match what is shown. With blue cleared and no other button checked, this gives
            // none.
            this.lastSetColor = GetTagColor();

            // Raised on every click, including a click that clears the colour.
            ValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// 赤ボタンのクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScoringTag_Red_Click(object sender, RoutedEventArgs e)
        {
            // The same clear-on-second-click rule as the blue handler, applied to the red button
            // and its flag.
            if ((this.lastSetColor & ScoringTagColors.ScoringTagColorEnum.red) == ScoringTagColors.ScoringTagColorEnum.red)
            {
                this.ScoringTag_Red.IsChecked = false;
                this.UnFocus();
            }
            this.lastSetColor = GetTagColor();

            ValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// 緑ボタンのクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScoringTag_Green_Click(object sender, RoutedEventArgs e)
        {
            // The same rule for green: a recorded green flag means this click clears the green
            // button.
            if ((this.lastSetColor & ScoringTagColors.ScoringTagColorEnum.green) == ScoringTagColors.ScoringTagColorEnum.green)
            {
                this.ScoringTag_Green.IsChecked = false;
                this.UnFocus();
            }
            this.lastSetColor = GetTagColor();

            ValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// 黄ボタンのクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScoringTag_Yellow_Click(object sender, RoutedEventArgs e)
        {
            // The same rule for yellow, after which the flags are re-read and listeners notified.
            if ((this.lastSetColor & ScoringTagColors.ScoringTagColorEnum.yellow) == ScoringTagColors.ScoringTagColorEnum.yellow)
            {
                this.ScoringTag_Yellow.IsChecked = false;
                this.UnFocus();
            }

            this.lastSetColor = GetTagColor();

            ValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// 現在の表示色を取得する
        /// </summary>
        /// <returns></returns>
        private ScoringTagColors.ScoringTagColorEnum GetTagColor()
        {
            // Buttons are read only once the control is loaded. Before that the result is none,
            // which is why lastSetColor stays none until load.
            if (this.IsLoaded)
            {
                ScoringTagColors.ScoringTagColorEnum currentColor = ScoringTagColors.ScoringTagColorEnum.none;

                // Each checked button adds its flag, so several checked buttons combine. For
                // example, blue and green checked gives blue|green.
                if (this.ScoringTag_Blue.IsChecked.GetValueOrDefault()) currentColor |= ScoringTagColors.ScoringTagColorEnum.blue;
                if (this.ScoringTag_Red.IsChecked.GetValueOrDefault()) currentColor |= ScoringTagColors.ScoringTagColorEnum.red;
                if (this.ScoringTag_Green.IsChecked.GetValueOrDefault()) currentColor |= ScoringTagColors.ScoringTagColorEnum.green;
                if (this.ScoringTag_Yellow.IsChecked.GetValueOrDefault()) currentColor |= ScoringTagColors.ScoringTagColorEnum.yellow;

                return currentColor;
            }
            else
            {
                return ScoringTagColors.ScoringTagColorEnum.none;
            }
        }

        /// <summary>
        /// 表示色を設定する
        /// </summary>
        /// <param name="color"></param>
        private void SetTagColor(ScoringTagColors.ScoringTagColorEnum color)
        {
            // Before load, the work is deferred to the Loaded event with the same colour. That
            // handler replaces any earlier one and detaches itself when it runs.
            if (this.IsLoaded)
            {
                // The precedence is blue, red, green, then yellow, and exactly one matching button
                // is checked. For example, red|yellow checks only red. For none or flags outside
                // these four, the final branch unchecks every button.
                if ((color & ScoringTagColors.ScoringTagColorEnum.blue) == ScoringTagColors.ScoringTagColorEnum.blue)
                {
                    this.ScoringTag_Blue.IsChecked = true;
                    this.ScoringTag_Red.IsChecked = false;
                    this.ScoringTag_Green.IsChecked = false;
                    this.ScoringTag_Yellow.IsChecked = false;
                }
                else if ((color & ScoringTagColors.ScoringTagColorEnum.red) == ScoringTagColors.ScoringTagColorEnum.red)
                {
                    this.ScoringTag_Blue.IsChecked = false;
                    this.ScoringTag_Red.IsChecked = true;
                    this.ScoringTag_Green.IsChecked = false;
                    this.ScoringTag_Yellow.IsChecked = false;
                }
                else if ((color & ScoringTagColors.ScoringTagColorEnum.green) == ScoringTagColors.ScoringTagColorEnum.green)
                {
                    this.ScoringTag_Blue.IsChecked = false;
                    this.ScoringTag_Red.IsChecked = false;
                    this.ScoringTag_Green.IsChecked = true;
                    this.ScoringTag_Yellow.IsChecked = false;
                }
                else if ((color & ScoringTagColors.ScoringTagColorEnum.yellow) == ScoringTagColors.ScoringTagColorEnum.yellow)
                {
                    this.ScoringTag_Blue.IsChecked = false;
                    this.ScoringTag_Red.IsChecked = false;
                    this.ScoringTag_Green.IsChecked = false;
                    this.ScoringTag_Yellow.IsChecked = true;
                }
                else
                {
                    this.ScoringTag_Blue.IsChecked = false;
                    this.ScoringTag_Red.IsChecked = false;
                    this.ScoringTag_Green.IsChecked = false;
                    this.ScoringTag_Yellow.IsChecked = false;
                }

                // Re-reading the buttons makes lastSetColor hold the single colour actually
                // checked, not the possibly combined input.
                this.lastSetColor = GetTagColor();
                // Raised every time this branch runs, so changes made in code notify listeners
                // just like clicks do.
                ValueChanged?.Invoke(this, new RoutedEventArgs());
            }
            else
            {
                // Removing the earlier handler first means only the latest colour requested before
                // load is applied. Removing a null handler has no effect.
                this.Loaded -= this.pendingLoadedHandler;
                this.pendingLoadedHandler = (sender, e) =>
                {
                    // The handler detaches itself before applying the colour, so it runs once even
                    // if Loaded is raised again later.
                    this.Loaded -= this.pendingLoadedHandler;
                    this.pendingLoadedHandler = null;
                    // The control is loaded by now, so this call takes the loaded branch: it
                    // checks the buttons, updates lastSetColor and raises ValueChanged.
                    SetTagColor(color);
                };
                this.Loaded += this.pendingLoadedHandler;
            }
        }

        /// <summary>
        /// ボタンからフォーカスを外す
        /// </summary>
        public void UnFocus()
        {
            // The dummy box is made visible first because a collapsed element cannot take focus.
            // Focusing it pulls keyboard focus off the colour buttons, and then it is collapsed
            // again.
            this.tbxDammy.Visibility = Visibility.Visible;
            this.tbxDammy.Focus();
            this.tbxDammy.Visibility = Visibility.Collapsed;
        }
    }
}
