/*
 * Shows one answer's score as ○ (full marks), × (zero) or △ (partial), or as A/B/C when ABC
 * scoring is on, with a text box for the partial △ value. setScoreToControl is the single place
 * that turns Score or ScoreStr into checked buttons. It detaches the Checked and Unchecked
 * handlers while it does so, so that redrawing never counts as a click. A real click goes through
 * scoringCircle, scoringCross or rbtnTriangle_Checked. Each one first asks a CheckedVisibleAnswer
 * subscriber for permission through the static IsCheckedVisible flag, then writes Score or
 * ScoreStr. Writing either one redraws the buttons and raises ValueChanged.
 */
using Core;
using System;
using System.Windows;
using System.Windows.Controls;
using DataObject = System.Windows.DataObject;
using System.Windows.Input;

namespace DigiRakuUI
{
    /// <summary>
    /// UCHandWritingScoring_OXTriangle.xaml の相互作用ロジック
    /// </summary>
    public partial class UcHandWritingScoring_OXTriangle : UserControl
    {
        /// <summary>
        /// Set only by Grid_Loaded. Until then the Checked handlers ignore clicks, so check changes
        /// made while the control is being built never write a score.
        /// </summary>
        private bool isLoaded;
        public bool isNotScoring;
        /// <summary>
        /// Null means not yet scored. setScoreToControl then falls back to _scoreStr to pick a
        /// mark.
        /// </summary>
        public decimal? _score;
        /// <summary>
        /// Used only in ABC mode, where "A", "B" and "C" map to ○, × and △.
        /// </summary>
        public string _scoreStr;
        public decimal _allotment;
        /// <summary>
        /// Fallback △ score, used whenever the input box text does not parse or fails the range
        /// check on focus loss.
        /// </summary>
        public decimal _defaultAllotmentTriangle;
        /// <summary>
        /// Last in-range value taken from the input box. It is written through InputScore, which
        /// also raises TextBoxLostFocus.
        /// </summary>
        public decimal inputscore;
        public bool _IsABCScoring;
        /// <summary>
        /// Static, so one flag is shared by every instance. A CheckedVisibleAnswer or
        /// CheckedVisibleAllAnswer subscriber is expected to set it true to allow a click. Each
        /// click handler resets it to false once it is done.
        /// </summary>
        public static bool IsCheckedVisible;
        /// <summary>
        /// Set true on every KeyDown in the input box. Nothing else in this class reads or clears
        /// it.
        /// </summary>
        public bool ontbx_keyDown;

        /// <summary>
        /// Setting this redraws the marks and raises ValueChanged every time, even when the value
        /// does not change.
        /// </summary>
        public decimal? Score
        {
            get { return _score; }
            set
            {
                _score = value;
                setScoreToControl(_score, _allotment,_defaultAllotmentTriangle);
                //イベント
                if (null != ValueChanged)
                    ValueChanged(this, new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Unlike the Score setter, this neither redraws the buttons nor raises ValueChanged.
        /// </summary>
        public void SetScore(decimal? value)
        {
            //赤色ストレージに登録する時に使用
            _score = value;
        }
        /// <summary>
        /// Calls the string overload of setScoreToControl, so "A" checks ○, "B" checks ×, and any
        /// other non-empty text is copied into the input box and checks △.
        /// </summary>
        public string ScoreStr
        {
            get { return _scoreStr; }
            set
            {
                _scoreStr = value;
                setScoreToControl(_scoreStr);
                //イベント
                if (null != ValueChanged)
                    ValueChanged(this, new RoutedEventArgs());
            }
        }
        /// <summary>
        /// The full-marks threshold. After a change, a score at or above the new value shows as ○,
        /// so the marks are redrawn here.
        /// </summary>
        public decimal Allotment
        {
            get { return _allotment; }
            set
            {
                _allotment = value;
                setScoreToControl(_score,_allotment,_defaultAllotmentTriangle);
                //イベント
                if (null != ValueChanged)
                    ValueChanged(this, new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Triggers a redraw, although the numeric redraw picks the mark from score and allotment
        /// only.
        /// </summary>
        public decimal DefaultAllotmentTriangle
        {
            get { return _defaultAllotmentTriangle; }
            set
            {
                _defaultAllotmentTriangle = value;
                setScoreToControl(_score, _allotment, _defaultAllotmentTriangle);
                //イベント
                if (null != ValueChanged)
                    ValueChanged(this, new RoutedEventArgs());
            }
        }
        //△ボタンの配点を返す
        public decimal AllotmentTriangle
        {
            // Takes the live input box text when it parses, so typing "2.5" returns 2.5 even
            // before focus leaves the box. Empty or non-numeric text falls back to the default.
            get
            {
                decimal parseTriangleValue = 0;
                if(decimal.TryParse(this.tbxInputScore.Text,out parseTriangleValue))
                {
                    return parseTriangleValue;
                }
                else
                {
                    return _defaultAllotmentTriangle;
                }
            }
        }
        /// <summary>
        /// The setter doubles as the notification point. Each assignment raises TextBoxLostFocus,
        /// which tbxInputScore_LostFocus triggers only for in-range values.
        /// </summary>
        public decimal InputScore
        {
            get { return inputscore; }
            set {
                inputscore = value;
                if (null != TextBoxLostFocus)
                {
                    TextBoxLostFocus(this, new RoutedEventArgs());
                }
            }
        }
        /// <summary>
        /// Changes the button captions and layout through changeText. It does not touch the stored
        /// score.
        /// </summary>
        public bool IsABCScoring
        {
            get { return _IsABCScoring; }
            set
            {
                _IsABCScoring = value;
                changeText(_IsABCScoring);
            }
        }

        public String KeyTextCircle
        {
            get { return this.lblKeyCircle.Text.ToString(); }
            set { this.lblKeyCircle.Text = value; }
        }
        public String KeyTextCross
        {
            get { return this.lblKeyCross.Text.ToString(); }
            set { this.lblKeyCross.Text = value; }
        }
        public String KeyTextTriangle
        {
            get { return this.lblKeyTriangle.Text.ToString(); }
            set { this.lblKeyTriangle.Text = value; }
        }
        public String KeyTextNotScoring
        {
            get { return this.lblNotScoring.Text.ToString(); }
            set { this.lblNotScoring.Text = value; }
        }
        public String KeyTextNotScoringToScoring
        {
            get { return this.lblKeyAllCircle.Text.ToString(); }
            set { this.lblKeyAllCircle.Text = value; }
        }
        /// <summary>
        /// UserControlの値が変更された時に発生する
        /// </summary>
        public event EventHandler<EventArgs> ValueChanged;
        /// <summary>
        /// 配点の値が変更された時に発生する
        /// </summary>
        public event EventHandler<EventArgs> TextBoxLostFocus;
        /// <summary>
        /// 〇ボタンが押された時に発生する
        /// </summary>
        public event RoutedEventHandler CheckedCircleButton;
        /// <summary>
        ///  ×ボタンが押された時に発生する
        /// </summary>
        public event RoutedEventHandler CheckedCrossButton;
        /// <summary>
        /// △ボタンが押された時に発生する
        /// </summary>
        public event RoutedEventHandler CheckedTriangleButton;
        /// <summary>
        /// all採点ボタンが押された時に発生する
        /// </summary>
        public event RoutedEventHandler CheckedAllScoringButton;
        /// <summary>
        /// 正解表示で〇ボタンが押された時に発生する
        /// </summary>
        public event RoutedEventHandler CheckedVisibleAnswer;
        /// <summary>
        /// 正解表示で一括変更ボタンが押された時に発生する
        /// </summary>
        public event RoutedEventHandler CheckedVisibleAllAnswer;
        /// <summary>
        /// 描画の切り替え
        /// </summary>
        public event RoutedEventHandler GroupCanvasSelect;

        public Visibility VisibilityCircle
        {
            get { return this.rbtnCircle.Visibility; }
            set { this.rbtnCircle.Visibility = value; }
        }
        public Visibility VisibilityCross
        {
            get { return this.rbtnCross.Visibility; }
            set { this.rbtnCross.Visibility = value; }
        }
        public Visibility VisibilityTriangle
        {
            get { return this.rbtnTriangle.Visibility; }
            set
            {
                // The partial-score input box belongs to △, so it is shown and hidden together
                // with that button.
                this.rbtnTriangle.Visibility = value;
                this.tbxInputScore.Visibility = value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UcHandWritingScoring_OXTriangle()
        {
            // Must come first, because the following lines use the named controls that it creates.
            this.InitializeComponent();
            this.isLoaded = false;// 画面表示初期化フラグオフ
            this._score = null;// 点数初期化
            this._allotment = 0;// 配点初期化
            this._defaultAllotmentTriangle = 0;

            //一括変換ボタンの表示
            this.lblAllCircle.Text = getAllCircleString();

            //貼り付けを検知する
            DataObject.AddPastingHandler(this.tbxInputScore, OnPaste);

            //イベントハンドラを設定する
            this.tbxInputScore.PreviewKeyDown += TbxInputScore_PreviewKeyDown;
            this.tbxInputScore.PreviewTextInput += TbxInputScore_PreviewTextInput;
        }

        /// <summary>
        /// Checks the text the box would hold after the paste, not the pasted fragment alone. For
        /// example, with "12" in the box and "2" selected, pasting "a" yields "1a", and the paste
        /// is cancelled.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            //貼り付けたデータがテキスト形式か調べる
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string strPasteData = (string)e.DataObject.GetData(typeof(string));
                TextBox txtBox = sender as TextBox;
                // Replaces the selection with the pasted text at the caret. This mirrors what
                // TextBox would produce if the paste went ahead.
                string checkStr = txtBox.Text.Remove(txtBox.SelectionStart, txtBox.SelectionLength).Insert(txtBox.SelectionStart, strPasteData);
                decimal parse;
                // An empty result is allowed, so the user can clear the box. Any other text must
                // parse as a decimal in the current culture.
                if (!string.IsNullOrEmpty(checkStr) && !decimal.TryParse(checkStr, out parse))
                {
                    e.CancelCommand();
                    return;
                }
            }
            else
            {
                //貼り付けをキャンセルする
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Space is blocked at key level. decimal.TryParse with its default number style accepts
        /// leading and trailing white space, so the text check in PreviewTextInput would not reject
        /// it.
        /// </summary>
        private void TbxInputScore_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // 禁止キーか来た場合
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            return;
        }

        private void TbxInputScore_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox txtBox = sender as TextBox;

            // Same resulting-text check as OnPaste, but for typed characters. For example, typing
            // "x" into "3" gives "3x", which fails to parse, so the keystroke is swallowed.
            string checkStr = txtBox.Text.Remove(txtBox.SelectionStart, txtBox.SelectionLength).Insert(txtBox.SelectionStart, e.Text);
            decimal parse;
            if (!string.IsNullOrEmpty(checkStr) && !decimal.TryParse(checkStr, out parse))
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// 表示ロード時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Draws any score assigned before loading. The flag is turned on only afterwards, so
            // this redraw cannot be taken for a user click.
            this.setScoreToControl(this._score, this._allotment, this._defaultAllotmentTriangle);  // 画面表示に配点する
            this.isLoaded = true;//画面表示初期化フラグオン
        }
        /// <summary>
        /// 〇ボタン、クリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnCircle_Checked(object sender, RoutedEventArgs e)
        {
            // Canvas switching is raised even when scoringCircle ignored the click, for example
            // before loading or while isNotScoring is set.
            scoringCircle(sender, e);
            if (null != this.GroupCanvasSelect)
            {
                this.GroupCanvasSelect(sender, e);
            }
        }
        /// <summary>
        /// Public so that other code can apply a ○ as if the button were clicked. It does nothing
        /// before loading or while isNotScoring is true.
        /// </summary>
        public void scoringCircle(object sender, RoutedEventArgs e)
        {
            // isNotScoring is true while rbtnClicked_notScoring re-checks a button. This stops
            // that programmatic check from rewriting the score.
            if (this.isLoaded == true && !isNotScoring)
            {
                // 採点確認の解答用紙が開かれているか（触ることが可能かどうか）を判定する
                if(this.CheckedVisibleAnswer != null)
                {
                    // A subscriber decides whether the answer sheet may be changed by setting
                    // IsCheckedVisible. With no subscriber, the click is always allowed.
                    this.CheckedVisibleAnswer(sender, e);
                }
                else
                {
                    // 使用してない時は触れるように
                    IsCheckedVisible = true;
                }

                if(IsCheckedVisible)
                {
                    if (null != this.CheckedCircleButton)
                    {
                        // Raised before the score changes, so subscribers still see the previous
                        // Score or ScoreStr.
                        this.CheckedCircleButton(sender, e);
                    }

                    if(this._IsABCScoring)
                    {
                        this.ScoreStr = "A";
                    }
                    else
                    {
                        // Full marks means the whole allotment. For example, an allotment of 5
                        // gives Score 5, and the redraw shows ○ because 5 >= 5.
                        this.Score = Allotment;
                    }
                }
                else
                {
                    // 触れないように
                    this.rbtnCircle.IsChecked = false;
                }
                // Reset after every allowed or refused click, so the next click must be approved
                // again.
                IsCheckedVisible = false;
            }
        }
        /// <summary>
        /// ×ボタン、クリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnCross_Checked(object sender, RoutedEventArgs e)
        {
            scoringCross(sender, e);
            if (null != this.GroupCanvasSelect)
            {
                this.GroupCanvasSelect(sender, e);
            }
        }
        /// <summary>
        /// The × counterpart of scoringCircle. It sets "B" in ABC mode, and otherwise a score of 0,
        /// which the redraw shows as ×.
        /// </summary>
        public void scoringCross(object sender, RoutedEventArgs e)
        {
            if (this.isLoaded == true && !isNotScoring)
            {
                // 採点確認の解答用紙が開かれているか（触ることが可能かどうか）を判定する
                if (this.CheckedVisibleAnswer != null)
                {
                    this.CheckedVisibleAnswer(sender, e);
                }
                else
                {
                    // 使用してない時は触れるように
                    IsCheckedVisible = true;
                }

                if (IsCheckedVisible)
                {
                    if (null != this.CheckedCrossButton)
                    {
                        this.CheckedCrossButton(sender, e);
                    }

                    if (this._IsABCScoring)
                    {
                        this.ScoreStr = "B";
                    }
                    else
                    {
                        decimal numScore = 0;
                        this.Score = numScore;
                    }
                }
                else
                {
                    // 触れないように
                    this.rbtnCross.IsChecked = false;
                }
                IsCheckedVisible = false;
            }
        }
        /// <summary>
        /// △ボタン、クリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnTriangle_Checked(object sender, RoutedEventArgs e)
        {
            // Unlike ○ and ×, △ has no separate public scoring method. GroupCanvasSelect is raised
            // only inside the allowed branch below.
            if (this.isLoaded == true && !isNotScoring)
            {
                // 採点確認の解答用紙が開かれているか（触ることが可能かどうか）を判定する
                if (this.CheckedVisibleAnswer != null)
                {
                    this.CheckedVisibleAnswer(sender, e);
                }
                else
                {
                    // 使用してない時は触れるように
                    IsCheckedVisible = true;
                }

                if (IsCheckedVisible)
                {
                    if (null != this.CheckedTriangleButton)
                    {
                        this.CheckedTriangleButton(sender, e);
                    }

                    if (this._IsABCScoring)
                    {
                        this.ScoreStr = "C";
                    }
                    else
                    {
                        decimal result;
                        if (decimal.TryParse(this.tbxInputScore.Text, out result))
                        {
                            // Clamps the typed value into [0.1, Allotment]. With an allotment of
                            // 5, "7" becomes 5, "0" becomes 0.1 and "2.5" stays 2.5. A result
                            // equal to the allotment is drawn as ○, not △.
                            result = Math.Max(0.1M, Math.Min(result, this.Allotment));
                            this.Score = result;
                        }
                        else
                        {
                            // An empty or unparseable box scores the default △ value instead.
                            this.Score = this.DefaultAllotmentTriangle;
                        }
                    }


                    //描画の切り替え
                    if (null != this.GroupCanvasSelect)
                    {
                        this.GroupCanvasSelect(sender, e);
                    }
                }
                else
                {
                    // 触れないように
                    this.rbtnTriangle.IsChecked = false;
                }
                // Cleared on every path, as in scoringCircle.
                IsCheckedVisible = false;
            }
        }
        /// <summary>
        /// ハガキ問題の採点マークを表示する
        /// </summary>
        /// <param name="score"></param>
        private void setScoreToControl(decimal? score, decimal allotment, decimal allotmentTriangle)
        {
            //チェックイベントを一時的に外す
            this.rbtnCircle.Checked -= new RoutedEventHandler(this.rbtnCircle_Checked);
            // All eight handlers are detached while IsChecked is set below. Otherwise each change
            // would re-enter the click handlers, write Score again and recurse back into this
            // method.
            this.rbtnCross.Checked -= new RoutedEventHandler(this.rbtnCross_Checked);
            this.rbtnTriangle.Checked -= new RoutedEventHandler(this.rbtnTriangle_Checked);
            this.rbtnAllCircle.Checked -= new RoutedEventHandler(this.rbtnAllCircle_Checked);
            this.rbtnCircle.Unchecked -= new RoutedEventHandler(this.rbtnCircle_Unchecked);
            this.rbtnCross.Unchecked -= new RoutedEventHandler(this.rbtnCross_Unchecked);
            this.rbtnTriangle.Unchecked -= new RoutedEventHandler(this.rbtnTriangle_Unchecked);
            this.rbtnAllCircle.Unchecked -= new RoutedEventHandler(this.rbtnAllCircle_Unchecked);

            //陪記が0以外の場合は△ボタンを有効化する
            if (tbxInputScore.Text != "0")
            {
                // This only ever enables △. Disabling it is left to tbxInputScore_TextChanged.
                this.rbtnTriangle.IsEnabled = true;
            }

            //配点を画面表示する
            if (score == null)
            {
                // With no numeric score, all marks are cleared first. ScoreStr can then check one
                // of them, and anything other than "A", "B" or "C" leaves all three unchecked.
                this.rbtnCircle.IsChecked = false;// ○
                this.rbtnCross.IsChecked = false;//  ×
                this.rbtnTriangle.IsChecked = false;// △

                //ABC採点用
                if (this.ScoreStr == "A")
                {
                    this.rbtnCircle.IsChecked = true;// ○
                    this.rbtnCross.IsChecked = false;//  ×
                    this.rbtnTriangle.IsChecked = false;// △
                }
                else if (this.ScoreStr == "B")
                {
                    this.rbtnCircle.IsChecked = false;// ○
                    this.rbtnCross.IsChecked = true;//  ×
                    this.rbtnTriangle.IsChecked = false;// △
                }
                else if (this.ScoreStr == "C")
                {
                    this.rbtnCircle.IsChecked = false;// ○
                    this.rbtnCross.IsChecked = false;//  ×
                    this.rbtnTriangle.IsChecked = true;// △
                }
            }
            //×　配点　★　0
            else if (score <= 0)
            {
                // Checked in order, so zero or negative wins before the allotment test. With an
                // allotment of 5: 0 or -1 gives ×, 5 or 6 gives ○, and 2 gives △.
                this.rbtnCircle.IsChecked = false;// ○
                this.rbtnCross.IsChecked = true;//  ×
                this.rbtnTriangle.IsChecked = false;// △
            }
            // ○　配点　★　配点
            else if (score >= allotment)
            {
                this.rbtnCircle.IsChecked = true;// ○
                this.rbtnCross.IsChecked = false;//  ×
                this.rbtnTriangle.IsChecked = false;// △
                // Only the ○ branch also clears the bulk-conversion toggle.
                this.rbtnAllCircle.IsChecked = false;//一括変換
            }
            //〇　配点　★　配点　以外　と　★　0　以外
            else
            {
                this.rbtnCircle.IsChecked = false;// ○
                this.rbtnCross.IsChecked = false;//  ×
                this.rbtnTriangle.IsChecked = true;// △
            }

            //チェックイベントを元に戻す
            this.rbtnCircle.Checked += new RoutedEventHandler(this.rbtnCircle_Checked);
            this.rbtnCross.Checked += new RoutedEventHandler(this.rbtnCross_Checked);
            this.rbtnTriangle.Checked += new RoutedEventHandler(this.rbtnTriangle_Checked);
            this.rbtnAllCircle.Checked += new RoutedEventHandler(this.rbtnAllCircle_Checked);
            this.rbtnCircle.Unchecked += new RoutedEventHandler(this.rbtnCircle_Unchecked);
            this.rbtnCross.Unchecked += new RoutedEventHandler(this.rbtnCross_Unchecked);
            this.rbtnTriangle.Unchecked += new RoutedEventHandler(this.rbtnTriangle_Unchecked);
            this.rbtnAllCircle.Unchecked += new RoutedEventHandler(this.rbtnAllCircle_Unchecked);
        }
        /// <summary>
        /// ABC採点問題の採点マーク表示用
        /// </summary>
        /// <param name="score"></param>
        private void setScoreToControl(string score)
        {
            //チェックイベントを一時的に外す
            this.rbtnCircle.Checked -= new RoutedEventHandler(this.rbtnCircle_Checked);
            this.rbtnCross.Checked -= new RoutedEventHandler(this.rbtnCross_Checked);
            this.rbtnTriangle.Checked -= new RoutedEventHandler(this.rbtnTriangle_Checked);
            this.rbtnAllCircle.Checked -= new RoutedEventHandler(this.rbtnAllCircle_Checked);
            this.rbtnCircle.Unchecked -= new RoutedEventHandler(this.rbtnCircle_Unchecked);
            this.rbtnCross.Unchecked -= new RoutedEventHandler(this.rbtnCross_Unchecked);
            this.rbtnTriangle.Unchecked -= new RoutedEventHandler(this.rbtnTriangle_Unchecked);
            this.rbtnAllCircle.Unchecked -= new RoutedEventHandler(this.rbtnAllCircle_Unchecked);
            //配点を画面表示する
            if (score == null || score == "")
            {
                // An empty or null string clears all marks. "C" is not matched separately, so it
                // reaches the final branch like any other value.
                this.rbtnCircle.IsChecked = false;// ○
                this.rbtnCross.IsChecked = false;//  ×
                this.rbtnTriangle.IsChecked = false;// △
            }
            // ×　配点　★　B
            else if (score == "B")
            {
                this.rbtnCircle.IsChecked = false;// ○
                this.rbtnCross.IsChecked = true;//  ×
                this.rbtnTriangle.IsChecked = false;// △
            }
            // ○　配点　★　A
            else if (score == "A")
            {
                this.rbtnCircle.IsChecked = true;// ○
                this.rbtnCross.IsChecked = false;//  ×
                this.rbtnTriangle.IsChecked = false;// △
                this.rbtnAllCircle.IsChecked = false;//一括変換
            }
            //〇　配点　★　配点　以外　と　★　0　以外
            else
            {
                // Any other value is treated as a partial score and shown in the input box. It is
                // written first, as its TextChanged unchecks △.
                this.tbxInputScore.Text = score.ToString();
                this.rbtnCircle.IsChecked = false;// ○
                this.rbtnCross.IsChecked = false;//  ×
                this.rbtnTriangle.IsChecked = true;// △
            }
            //チェックイベントを元に戻す
            this.rbtnCircle.Checked += new RoutedEventHandler(this.rbtnCircle_Checked);
            this.rbtnCross.Checked += new RoutedEventHandler(this.rbtnCross_Checked);
            this.rbtnTriangle.Checked += new RoutedEventHandler(this.rbtnTriangle_Checked);
            this.rbtnAllCircle.Checked += new RoutedEventHandler(this.rbtnAllCircle_Checked);
            this.rbtnCircle.Unchecked += new RoutedEventHandler(this.rbtnCircle_Unchecked);
            this.rbtnCross.Unchecked += new RoutedEventHandler(this.rbtnCross_Unchecked);
            this.rbtnTriangle.Unchecked += new RoutedEventHandler(this.rbtnTriangle_Unchecked);
            this.rbtnAllCircle.Unchecked += new RoutedEventHandler(this.rbtnAllCircle_Unchecked);
        }
        /// <summary>
        /// 陪記の入力に合わせて△ボタンを有効化する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxInputScore_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit clears △, because the existing △ score no longer matches the text. While
            // the handler is attached, this can run rbtnTriangle_Unchecked.
            this.rbtnTriangle.IsChecked = false;
            if (_IsABCScoring)
            {
                this.rbtnTriangle.IsEnabled = true;
                return;
            }

            decimal tryValue = 0;
            // In numeric mode, △ is enabled only when 0.1 < value < Allotment. With an allotment
            // of 5, "3" enables it, while "0.1", "5" and "abc" disable it.
            if (decimal.TryParse(this.tbxInputScore.Text, out tryValue))
            {
                if (tryValue <= 0.1M || this.Allotment <= tryValue)
                {
                    this.rbtnTriangle.IsEnabled = false;
                }
                else
                {
                    this.rbtnTriangle.IsEnabled = true;
                }
            }
            else
            {
                this.rbtnTriangle.IsEnabled = false;
            }
        }
        /// <summary>
        /// 入力した値のチェック
        /// 最小値以下または最大値以上の数字、数字以外を入力した場合falseを返す
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        private bool txtBoxValueCheck(decimal minValue,decimal maxValue)
        {
            // Both bounds are exclusive. With min 0 and max 5, the value 0 or 5 returns false, 4.9
            // returns true, and non-numeric text returns false.
            decimal result;

            // 文字列を数字に変換する
            if (decimal.TryParse(this.tbxInputScore.Text, out result))
            {
                // 最小値以下の数字を入力した場合はエラー
                if (result <= minValue)
                {
                    return false;
                }
                // 最大値以上の数字を入力された時は、エラーを出す
                else if(maxValue <= result)
                {
                    return false;
                }
                return true;
            }
            //数字に変換できなかった時はfalseを返す
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 陪記に値を入力した場合は入力値を通知する。
        /// 範囲外の値の場合は△の既定の配点に戻す。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxInputScore_LostFocus(object sender, RoutedEventArgs e)
        {
            // An out-of-range or non-numeric entry is replaced by the default and not reported.
            // Writing Text here triggers tbxInputScore_TextChanged, which re-evaluates △.
            if (!txtBoxValueCheck(0, Allotment))
            {
                this.tbxInputScore.Text = this.DefaultAllotmentTriangle.ToString();
                return;
            }

            // Reached only after txtBoxValueCheck has parsed the same text, so this conversion
            // succeeds.
            InputScore = Convert.ToDecimal(this.tbxInputScore.Text);
        }

        private void tbxInputScore_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter commits the value by moving focus away from the box.
                UnFocus();
            }
            ontbx_keyDown = true;
        }

        private void rbtnCircle_Unchecked(object sender, RoutedEventArgs e)
        {
            // Acts only when the uncheck leaves no mark checked at all, including the
            // bulk-conversion toggle. The mark is then restored rather than left blank.
            if (!this.rbtnCircle.IsChecked.Value)
            {
                if (!this.rbtnCross.IsChecked.Value)
                {
                    if (!this.rbtnTriangle.IsChecked.Value)
                    {
                        if (!this.rbtnAllCircle.IsChecked.Value)
                        {
                            rbtnClicked_notScoring(rbtnCircle);
                        }
                    }
                }
            }
        }

        private void rbtnCross_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same rule as the ○ handler, except the bulk-conversion toggle is not consulted.
            if (!this.rbtnCircle.IsChecked.Value)
            {
                if (!this.rbtnCross.IsChecked.Value)
                {
                    if (!this.rbtnTriangle.IsChecked.Value)
                    {
                        rbtnClicked_notScoring(rbtnCross);
                    }
                }
            }
        }

        private void rbtnTriangle_Unchecked(object sender, RoutedEventArgs e)
        {
            // Also runs when tbxInputScore_TextChanged clears △ while the handlers are attached.
            if (!this.rbtnCircle.IsChecked.Value)
            {
                if (!this.rbtnCross.IsChecked.Value)
                {
                    if (!this.rbtnTriangle.IsChecked.Value)
                    {
                        rbtnClicked_notScoring(rbtnTriangle);
                    }
                }
            }
        }

        //フォーカスを外して、テキストボックスから発生するキー入力イベントの発生を止める
        public void UnFocus()
        {
            // A collapsed element cannot take focus, so the dummy box is shown just long enough to
            // receive it. That takes keyboard focus away from the input box.
            tbxDammy.Visibility = Visibility.Visible;
            tbxDammy.Focus();
            tbxDammy.Visibility = Visibility.Collapsed;
        }

        #region 一括変更ボタン
        private void rbtnAllCircle_Checked(object sender, RoutedEventArgs e)
        {
            // Bulk conversion needs its own approval. The CheckedVisibleAllAnswer subscriber sets
            // IsCheckedVisible before the flag is read.
            if (this.isLoaded == true)
            {
                this.CheckedVisibleAllAnswer(sender, e);

                if (IsCheckedVisible)
                {
                    if (this.CheckedAllScoringButton != null)
                    {
                        this.CheckedAllScoringButton(sender, e);
                    }
                    // A non-empty list of panels converted from unscored to scored switches the
                    // caption to the undo wording ("戻す") and clears ○.
                    if (FormHandWritingScoring.notScoringToScoringUcImgPanelList.Count > 0)
                    {
                        this.lblAllCircle.Text = "未採点一括変換\r\n【戻す】";
                        this.rbtnCircle.IsChecked = false;
                    }
                    else
                    {
                        this.lblAllCircle.Text = getAllCircleString();
                    }
                }
            }
        }

        private void rbtnAllCircle_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unlike the Checked handler, this runs without the isLoaded guard and resets
            // IsCheckedVisible at the end.
            this.CheckedVisibleAllAnswer(sender, e);

            if (IsCheckedVisible)
            {
                this.rbtnAllCircle.IsChecked = false;
                if (this.CheckedAllScoringButton != null)
                {
                    this.CheckedAllScoringButton(sender, e);
                }
                // Same caption rule as the Checked handler. Once nothing remains to undo, the
                // caption returns to the configured wording.
                if (FormHandWritingScoring.notScoringToScoringUcImgPanelList.Count > 0)
                {
                    this.lblAllCircle.Text = "未採点一括変換\r\n【戻す】";
                }
                else
                {
                    this.lblAllCircle.Text = getAllCircleString();
                }
            }
            IsCheckedVisible = false;
        }
        #endregion

        #region 配点ボタンの発火を追加
        /// <summary>
        /// 押されたボタンのチェックを戻し、採点マークの表示をやり直す
        /// </summary>
        /// <param name="rbtnClicked"></param>
        private void rbtnClicked_notScoring(System.Windows.Controls.Primitives.ToggleButton rbtnClicked)
        {
            // The flag is a re-entrancy guard. While it is set, the scoring handlers skip scoring,
            // and a nested call to this method does nothing.
            if (!this.isNotScoring)
            {
                this.isNotScoring = true;

                // Re-checks the button that the user just cleared. Its Checked handler still runs
                // and returns early because isNotScoring is true, so it cannot clear the score.
                rbtnClicked.IsChecked = true;


                // Redraws the marks from the current score (or, when it is null, from ScoreStr).
                // The clicked button was re-checked just above while its handlers were still
                // attached, so its Checked handler runs with isNotScoring set and leaves the score
                // alone.
                this.setScoreToControl(this._score, Allotment,AllotmentTriangle);

                this.isNotScoring = false;
            }
        }
        #endregion

        /// <summary>
        ///  一括変換ボタンの表示文字列を返す
        /// </summary>
        public string getAllCircleString()
        {
            string returnStr = "";

            // Reads the "RightClickScoring" user setting, with "2" as the default. A value of 1
            // selects the "make incorrect" caption, and any other integer selects "make correct".
            // A non-integer value makes int.Parse throw.
            bool isFirstFlag = int.Parse(Core.ConfigControler.GetUserConfigValue("RightClickScoring", "2")) == 1;

            if (isFirstFlag)
            {
                returnStr = "未採点一括変換\r\n【不正解にする】";
            }
            else
            {
                returnStr = "未採点一括変換\r\n【正解にする】";
            }

            return returnStr;
        }



        /// <summary>
        /// ○×△のテキスト表示が「A」「B」「C」に変わる処理
        /// </summary>
        public void changeText(bool valid = false)
        {
            // ABC mode hides the partial-score box and keeps △ enabled, since C needs no typed
            // value. The bulk-conversion toggle is hidden but keeps its layout space.
            if (valid)
            {
                this.tbCircle.Text = "A";
                this.tbCross.Text = "B";
                this.tbTriangle.Text = "C";

                this.tbxInputScore.Visibility = Visibility.Collapsed;
                this.rbtnTriangle.IsEnabled = true;

                this.rbtnAllCircle.Visibility = Visibility.Hidden;

                this.ToolTipTriangle.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Switching back restores only the symbols. The visibility and enabled state set
                // by the ABC branch stay as they are.
                this.tbCircle.Text = "○";
                this.tbCross.Text = "×";
                this.tbTriangle.Text = "△";
            }
        }
    }
}
