/*
 * A WPF user control that works as a handwriting tool palette. It keeps the selected editing mode,
 * pen weight, eraser weight, pen color and font size, and turns them into values an InkCanvas can
 * use: an editing mode, a pen width, an eraser shape and a color. Clicks on the toggle buttons
 * reach the Checked handlers, which store the new choice, restyle the palette through
 * SetControlProperty and then raise an event that carries no data, so a subscriber reads the
 * properties. In the other direction, the public setters store a value and, once the control is
 * loaded, show it on the toggle buttons. Before loading they only store it, and UserControl_Loaded
 * applies the stored mode and color then. Font size is typed or picked in a combo box and clamped
 * to 1–999 when focus leaves the box or the drop-down closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DigiRakuUI;

namespace DigiRakuUI
{
    /// <summary>
    /// UcHandWritingToolBox.xaml の相互作用ロジック
    /// </summary>
    public partial class UcHandWritingToolBox : UserControl
    {
        #region private constant var

        // 描画太さ
        const double WEIGHT_PEN_THIN = 1.0d;
        /// <summary>
        /// Together with WEIGHT_PEN_THIN, these are the stroke widths that PenWidth and PenHeight
        /// return: Thin 1.0, Medium 4.0, Thick 7.0.
        /// </summary>
        const double WEIGHT_PEN_MEDIUM = 4.0d;
        const double WEIGHT_PEN_THICK = 7.0d;

        // 消しゴム太さ
        const double WEIGHT_ERASE_THIN = 3.0d;
        /// <summary>
        /// Side lengths of the round eraser tip that EraserShape builds. Each step is three times
        /// the one before (3, 9, 27), so the eraser sizes spread much wider than the pen widths.
        /// </summary>
        const double WEIGHT_ERASE_MEDIUM = 9.0d;
        const double WEIGHT_ERASE_THICK = 27.0d;

        // フォントサイズ
        const double MIN_FONTSIZE = 1.0d;
        /// <summary>
        /// Inclusive bounds into which comboBox1_LostFocus and comboBox1_DropDownClosed clamp a
        /// font size; the FontSize setter itself does not apply them.
        /// </summary>
        const double MAX_FONTSIZE = 999.0d;

        #endregion
        #region private filed
        // 編集モード
        private EditingModeEnum _selectedEditingMode;

        // 描画太さ
        private PenWeightEnum _selectedPenWeight;

        // 消しゴム太さ
        private PenWeightEnum _selectedEraseWeight;

        // 描画色
        private PenColorEnum _selectedPenColor;

        // フォントサイズ
        private double _fontSize;

        #endregion

        #region enum
        /// <summary>
        /// 編集モード
        /// </summary>
        public enum EditingModeEnum
        {
            /// <summary>
            /// Values start at 1, so 0, the default of an unset enum, is not a member and the
            /// SelectedEditingMode setter rejects it. Only Pen and Erase produce ink modes in
            /// InkCanvasEditingMode; the other four map to None.
            /// </summary>
            Pen = 1,
            Erase,
            Cursor,
            Line,
            Text,
            CorrectImage
        }
        /// <summary>
        /// 描画太さ
        /// </summary>
        public enum PenWeightEnum
        {
            /// <summary>
            /// Used by both the pen and the eraser. The same Thin/Medium/Thick choice maps to
            /// WEIGHT_PEN_* in PenWidth and to WEIGHT_ERASE_* in EraserShape. Starts at 1, so the
            /// setters reject 0.
            /// </summary>
            Thin = 1,
            Medium,
            Thick
        }



        /// <summary>
        /// 描画色
        /// </summary>
        public enum PenColorEnum
        {
            /// <summary>
            /// Starts at 1 like the other enums; PenColor maps each member to the WPF named color
            /// of the same name.
            /// </summary>
            Red = 1,
            Blue,
            Black
        }

        #endregion

        #region event
        /// <summary>
        /// 編集モードの変更が確定します。
        /// </summary>
        public event EventHandler EditingModeChanged;
        /// <summary>
        /// Raised last by each mode-button Checked handler, after the new mode is stored and the
        /// palette is restyled. The args are empty, so a subscriber reads SelectedEditingMode or
        /// InkCanvasEditingMode to get the new mode.
        /// </summary>
        private void RaiseEditingModeChangedEvent()
        {
            if (EditingModeChanged != null)
            {
                EditingModeChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// ペンの太さの変更が確定します。
        /// </summary>
        public event EventHandler DrawingWeightChanged;
        /// <summary>
        /// Raised by the weight handlers even in Cursor or CorrectImage mode, where no weight was
        /// stored. Subscribers read PenWidth or EraserShape, depending on the mode, to get the new
        /// value.
        /// </summary>
        private void RaiseDrawingWeightChangedEvent()
        {
            if (DrawingWeightChanged != null)
            {
                DrawingWeightChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// ペンの色の変更が確定します。
        /// </summary>
        public event EventHandler PenColorChanged;
        /// <summary>
        /// Raised after SelectedPenColor is set and the weight ellipses are repainted, so PenColor
        /// already returns the new color when a subscriber reads it.
        /// </summary>
        private void RaisePenColorChangedEvent()
        {
            if (PenColorChanged != null)
            {
                PenColorChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// “元に戻す”ボタンのクリックが確定します。
        /// </summary>
        public event EventHandler ClickedUndoButton;
        /// <summary>
        /// This control keeps no undo history. It only forwards the click, and whether the button
        /// can be pressed is set from outside through EnableUndoButton.
        /// </summary>
        private void RaiseClickedUndoButtonEvent()
        {
            if (ClickedUndoButton != null)
            {
                ClickedUndoButton(this, new EventArgs());
            }
        }

        /// <summary>
        /// “やり直し”ボタンのクリックが確定します。
        /// </summary>
        public event EventHandler ClickedRedoButton;
        /// <summary>
        /// Forwards the redo click only; EnableRedoButton controls whether the button can be
        /// pressed.
        /// </summary>
        private void RaiseClickedRedoButtonEvent()
        {
            if (ClickedRedoButton != null)
            {
                ClickedRedoButton(this, new EventArgs());
            }
        }

        /// <summary>
        /// “削除”ボタンのクリックが確定します。
        /// </summary>
        public event EventHandler ClickedDeleteButton;
        /// <summary>
        /// Forwards the delete click. SetControlProperty makes the delete button visible only for
        /// Cursor mode.
        /// </summary>
        private void RaiseClickedDeleteButtonEvent()
        {
            if (ClickedDeleteButton != null)
            {
                ClickedDeleteButton(this, new EventArgs());
            }
        }

        /// <summary>
        /// “正解画像挿入”ボタンのクリックが確定します。
        /// </summary>
        public event EventHandler ClickedInsertCorrectAnswerImageButton;
        /// <summary>
        /// Raised from btnInsertCorrectAnswerImage_Click. EnableInsertCorrectImageButton controls
        /// the CorrectImage mode toggle, not this click source.
        /// </summary>
        private void RaiseClickedInsertCorrectAnswerImageButton()
        {
            if (ClickedInsertCorrectAnswerImageButton != null)
            {
                ClickedInsertCorrectAnswerImageButton(this, new EventArgs());
            }
        }

        /// <summary>
        /// “画面拡大”ボタンのクリックが確定します。
        /// </summary>
        public event EventHandler ClickedZoomInButton;
        /// <summary>
        /// The zoom and margin buttons only relay their clicks; this control changes none of its
        /// own state for them.
        /// </summary>
        private void RaiseClickedZoomInButton()
        {
            if (ClickedZoomInButton != null)
            {
                ClickedZoomInButton(this, new EventArgs());
            }
        }

        /// <summary>
        /// “画面縮小”ボタンのクリックが確定します。
        /// </summary>
        public event EventHandler ClickedZoomOutButton;
        /// <summary>
        /// Relayed like ClickedZoomInButton, with no state change here.
        /// </summary>
        private void RaiseClickedZoomOutButton()
        {
            if (ClickedZoomOutButton != null)
            {
                ClickedZoomOutButton(this, new EventArgs());
            }
        }

        /// <summary>
        /// “余白設定”ボタンのクリックが確定します。
        /// </summary>
        public event EventHandler ClickedSetMarginButton;
        /// <summary>
        /// Relayed like the zoom events, with no state change here.
        /// </summary>
        private void RaiseClickedSetMarginButton()
        {
            if (ClickedSetMarginButton != null)
            {
                ClickedSetMarginButton(this, new EventArgs());
            }
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// 編集モードを初期化・取得します。
        /// </summary>
        public EditingModeEnum SelectedEditingMode
        {
            get
            {
                return this._selectedEditingMode;
            }
            set
            {
                // An explicit membership check. A cast such as (EditingModeEnum)0 or
                // (EditingModeEnum)7 compiles, but it is rejected here with ArgumentException, so
                // the switches in InkCanvasEditingMode and SetControlProperty only see known
                // values.
                if (value == EditingModeEnum.Pen
                         || value == EditingModeEnum.Erase
                         || value == EditingModeEnum.Cursor
                         || value == EditingModeEnum.Line
                         || value == EditingModeEnum.Text
                         || value == EditingModeEnum.CorrectImage)
                {
                    this._selectedEditingMode = value;
                    // Before the control is loaded only the field changes, and UserControl_Loaded
                    // later shows the stored mode on the buttons. Checking a toggle button that is
                    // not yet checked raises its Checked event. A handler that sets this property
                    // again to the same value finds the button already checked, so the round trip
                    // stops there.
                    if (this.IsLoaded)
                    {
                        // このプロパティを後から操作する場合に、講師画面の文字編集状態がホワイトボード上の編集ボタンに反映されるようにする。
                        SetControlEditingMode(this._selectedEditingMode);
                    }
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// ペンの太さを初期化・取得します。
        /// </summary>
        public PenWeightEnum SelectedPenWeight
        {
            get
            {
                return this._selectedPenWeight;
            }
            set
            {
                // Same membership check as SelectedEditingMode: for example, 0 or 4 throws
                // ArgumentException.
                if (value == PenWeightEnum.Thin || value == PenWeightEnum.Medium || value == PenWeightEnum.Thick)
                {
                    this._selectedPenWeight = value;
                    // SetControlPenWeight moves the weight buttons only when the mode is Pen. In
                    // Line or Text mode the value is stored, but the buttons keep their current
                    // state.
                    if (this.IsLoaded)
                    {
                        // このプロパティを後から操作する場合に、講師画面のペンの太さがホワイトボード上の編集ボタンに反映されるようにする。
                        SetControlPenWeight(this._selectedPenWeight);
                    }
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// 消しゴム太さを初期化・取得します。
        /// </summary>
        public PenWeightEnum SelectedEraseWeight
        {
            get
            {
                return this._selectedEraseWeight;
            }
            set
            {
                // Shares the three-value check with SelectedPenWeight; the eraser has its own
                // field, so pen and eraser weights are remembered separately.
                if (value == PenWeightEnum.Thin || value == PenWeightEnum.Medium || value == PenWeightEnum.Thick)
                {
                    this._selectedEraseWeight = value;
                    // Shown on the buttons only while the mode is Erase. Otherwise the weight
                    // buttons show the pen weight, and this value waits until Erase is chosen,
                    // when SetControlEditingMode checks the matching button.
                    if (this.IsLoaded)
                    {
                        // このプロパティを後から操作する場合に、講師画面のペンの太さがホワイトボード上の編集ボタンに反映されるようにする。
                        SetControlEraseWeight(this._selectedEraseWeight);
                    }
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// ペンの色を初期化・取得します。
        /// </summary>
        public PenColorEnum SelectedPenColor
        {
            get
            {
                return this._selectedPenColor;
            }

            set
            {
                // Validated like the other setters, but nothing is pushed to the color buttons or
                // ellipses here. SetControlPenColor moves the buttons, and the color Checked
                // handlers repaint the ellipses.
                if (value == PenColorEnum.Red || value == PenColorEnum.Blue || value == PenColorEnum.Black)
                {
                    this._selectedPenColor = value;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// 編集モードを取得します。
        /// </summary>
        public InkCanvasEditingMode InkCanvasEditingMode
        {
            get
            {
                // Reads the validated property. Pen maps to Ink and Erase to EraseByPoint, which
                // removes only the part of a stroke under the eraser, sized by EraserShape. The
                // four non-ink modes map to None, so an InkCanvas neither draws nor erases in
                // them.
                switch (this.SelectedEditingMode)
                {
                    case EditingModeEnum.Pen:
                        return InkCanvasEditingMode.Ink;
                    case EditingModeEnum.Erase:
                        return InkCanvasEditingMode.EraseByPoint;
                    case EditingModeEnum.Cursor:
                    case EditingModeEnum.Line:
                    case EditingModeEnum.Text:
                    case EditingModeEnum.CorrectImage:
                        return InkCanvasEditingMode.None;
                    default:
                        // Reached only if the field held a value outside the enum. The setter's
                        // check and the constructor's Pen start keep it within the six members.
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// ペンの太さを取得します。
        /// </summary>
        public double PenWidth
        {
            get
            {
                // Example: SelectedPenWeight Medium gives 4.0. The eraser weight is not consulted
                // here.
                switch (this.SelectedPenWeight)
                {
                    case PenWeightEnum.Thin:
                        return WEIGHT_PEN_THIN;
                    case PenWeightEnum.Medium:
                        return WEIGHT_PEN_MEDIUM;
                    case PenWeightEnum.Thick:
                        return WEIGHT_PEN_THICK;
                    default:
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// ペンの高さを取得します。
        /// </summary>
        public double PenHeight
        {
            get
            {
                // Always equal to PenWidth, so a pen built from both values has equal width and
                // height, for example 7×7 for Thick.
                return this.PenWidth;
            }
        }

        /// <summary>
        /// 消しゴムの太さを取得します。
        /// </summary>
        public StylusShape EraserShape
        {
            get
            {
                // A new EllipseStylusShape is built on every read, with equal width and height, so
                // the eraser tip is a circle: Thin 3×3, Medium 9×9, Thick 27×27.
                switch (this.SelectedEraseWeight)
                {
                    case PenWeightEnum.Thin:
                        return new EllipseStylusShape(WEIGHT_ERASE_THIN, WEIGHT_ERASE_THIN);
                    case PenWeightEnum.Medium:
                        return new EllipseStylusShape(WEIGHT_ERASE_MEDIUM, WEIGHT_ERASE_MEDIUM);
                    case PenWeightEnum.Thick:
                        return new EllipseStylusShape(WEIGHT_ERASE_THICK, WEIGHT_ERASE_THICK);
                    default:
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// ペンの色を取得します。
        /// </summary>
        public System.Windows.Media.Color PenColor
        {
            get
            {
                // Reads the field directly. The field can only hold Red, Blue or Black, because
                // the setter validates and the constructor starts at Red.
                switch (this._selectedPenColor)
                {
                    case PenColorEnum.Red:
                        return System.Windows.Media.Colors.Red;
                    case PenColorEnum.Blue:
                        return System.Windows.Media.Colors.Blue;
                    case PenColorEnum.Black:
                        return System.Windows.Media.Colors.Black;
                    default:
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// フォントサイズを設定・取得します。
        /// </summary>
        public double FontSize
        {
            get
            {
                return this._fontSize;
            }
            set
            {
                // No range check here. The 1–999 clamp is applied by the combo box handlers before
                // they call this setter, so a caller that sets it directly can store any double.
                this._fontSize = value;
                // Before loading, the constructor has already written the starting value into the
                // combo box. After loading, each change rewrites the combo box text; for example,
                // a clamped 999 replaces a typed 1500.
                if (this.IsLoaded)
                {
                    SetFontSize();
                }
            }
        }

        /// <summary>
        /// 「元に戻す」ボタンの使用可否を取得・設定します。
        /// </summary>
        public Boolean EnableUndoButton
        {
            get
            {
                // Passes straight through to the button's IsEnabled; the value lives on the
                // button, not in a field.
                return btnUndo.IsEnabled;
            }
            set
            {
                btnUndo.IsEnabled = value;
            }
        }

        /// <summary>
        /// 「やり直し」ボタンの使用可否を取得・設定します。
        /// </summary>
        public Boolean EnableRedoButton
        {
            get
            {
                // Passes through to btnRedo.IsEnabled, like EnableUndoButton.
                return btnRedo.IsEnabled;
            }
            set
            {
                btnRedo.IsEnabled = value;
            }
        }

        /// <summary>
        /// 「削除」ボタンの使用可否を取得・設定します。
        /// </summary>
        public Boolean EnableDeleteButton
        {
            get
            {
                // Passes through to btnDelete.IsEnabled. Visibility is set separately by
                // SetControlProperty.
                return btnDelete.IsEnabled;
            }
            set
            {
                btnDelete.IsEnabled = value;
            }
        }

        /// <summary>
        /// 「正解画像挿入」ボタンの使用可否を取得・設定します。
        /// </summary>
        public Boolean EnableInsertCorrectImageButton
        {
            get
            {
                // Targets the CorrectImage mode toggle, so disabling it stops the user from
                // entering that mode.
                return tbtnMode_CorrectImage.IsEnabled;
            }
            set
            {
                tbtnMode_CorrectImage.IsEnabled = value;
            }
        }

        #endregion


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UcHandWritingToolBox()
        {
            // Must run first so that the named controls exist before SetFontSize writes to
            // cmbFontSize. The fields below are assigned directly rather than through the setters,
            // so no button is touched here; UserControl_Loaded applies mode and color once the
            // control is loaded.
            InitializeComponent();

            //編集モードの初期化
            this._selectedEditingMode = EditingModeEnum.Pen;

            //ペンの太さの初期化
            this._selectedPenWeight = PenWeightEnum.Thin;

            //消しゴムの太さの初期化
            this._selectedEraseWeight = PenWeightEnum.Thin;

            //ペンの色の初期化
            this._selectedPenColor = PenColorEnum.Red;

            //文字サイズの初期化
            this._fontSize = 11;
            // The font size is written to the combo box right away, because the setter's IsLoaded
            // guard would skip this step; 11 is shown as "11".
            this.SetFontSize();
        }    

        /// <summary>
        /// ホワイトボード上の編集ボタンの既定の状態を変更します。
        /// </summary>
        /// <param name="editingMode"></param>
        private void SetControlEditingMode(EditingModeEnum editingMode)
        {
            // Checks the mode button, then the weight button for that mode's stored weight: Pen,
            // Line and Text use SelectedPenWeight, and Erase uses SelectedEraseWeight. Example:
            // Erase with eraser weight Thick checks tbtnMode_Eraser and tbtnWeight_Thick.
            // CorrectImage matches no case, so no button changes for it.
            switch (editingMode)
            {
                case EditingModeEnum.Pen:
                    this.tbtnMode_Pen.IsChecked = true;
                    // The three weight buttons are shared by pen and eraser, so each mode checks
                    // again the weight it remembers.
                    switch (this.SelectedPenWeight)
                    {
                        case PenWeightEnum.Thin:
                            this.tbtnWeight_Thin.IsChecked = true;
                            break;
                        case PenWeightEnum.Medium:
                            this.tbtnWeight_Medium.IsChecked = true;
                            break;
                        case PenWeightEnum.Thick:
                            this.tbtnWeight_Thick.IsChecked = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case EditingModeEnum.Line:
                    this.tbtnMode_Line.IsChecked = true;
                    switch (this.SelectedPenWeight)
                    {
                        case PenWeightEnum.Thin:
                            this.tbtnWeight_Thin.IsChecked = true;
                            break;
                        case PenWeightEnum.Medium:
                            this.tbtnWeight_Medium.IsChecked = true;
                            break;
                        case PenWeightEnum.Thick:
                            this.tbtnWeight_Thick.IsChecked = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case EditingModeEnum.Text:
                    this.tbtnMode_Text.IsChecked = true;
                    switch (this.SelectedPenWeight)
                    {
                        case PenWeightEnum.Thin:
                            this.tbtnWeight_Thin.IsChecked = true;
                            break;
                        case PenWeightEnum.Medium:
                            this.tbtnWeight_Medium.IsChecked = true;
                            break;
                        case PenWeightEnum.Thick:
                            this.tbtnWeight_Thick.IsChecked = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case EditingModeEnum.Erase:
                    this.tbtnMode_Eraser.IsChecked = true;
                    // Uses the eraser weight, not the pen weight, so switching from Pen to Erase
                    // shows the eraser's own Thin/Medium/Thick choice.
                    switch (this.SelectedEraseWeight)
                    {
                        case PenWeightEnum.Thin:
                            this.tbtnWeight_Thin.IsChecked = true;
                            break;
                        case PenWeightEnum.Medium:
                            this.tbtnWeight_Medium.IsChecked = true;
                            break;
                        case PenWeightEnum.Thick:
                            this.tbtnWeight_Thick.IsChecked = true;
                            break;
                        default:
                            break;
                    }
                    break;
                // Cursor mode has its weight buttons hidden by SetControlProperty, so no weight is
                // checked here.
                case EditingModeEnum.Cursor:
                    this.tbtnMode_Cursor.IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// ホワイトボード上の編集ボタンの太さを変更します。
        /// </summary>
        /// <param name="penWeight"></param>
        private void SetControlPenWeight(PenWeightEnum penWeight)
        {
            // このプロパティを後から操作する場合に、講師画面のペンの太さがホワイトボード上の編集ボタンに反映されるようにする。
            if (this.SelectedEditingMode == EditingModeEnum.Pen)
            {
                // Runs only in Pen mode. In Erase mode the shared weight buttons show the eraser's
                // weight, and changing them here would show the pen weight in their place.
                switch (penWeight)
                {
                    case PenWeightEnum.Thin:
                        this.tbtnWeight_Thin.IsChecked = true;
                        break;
                    case PenWeightEnum.Medium:
                        this.tbtnWeight_Medium.IsChecked = true;
                        break;
                    case PenWeightEnum.Thick:
                        this.tbtnWeight_Thick.IsChecked = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// ホワイトボード上の消しゴムボタンの太さを変更します。
        /// </summary>
        /// <param name="eraseWeight"></param>
        private void SetControlEraseWeight(PenWeightEnum eraseWeight)
        {
            // このプロパティを後から操作する場合に、講師画面のペンの太さがホワイトボード上の編集ボタンに反映されるようにする。
            if (this.SelectedEditingMode == EditingModeEnum.Erase)
            {
                // Runs only in Erase mode, so the shared weight buttons are not switched to the
                // eraser's weight while a pen mode shows the pen weight.
                switch (eraseWeight)
                {
                    case PenWeightEnum.Thin:
                        this.tbtnWeight_Thin.IsChecked = true;
                        break;
                    case PenWeightEnum.Medium:
                        this.tbtnWeight_Medium.IsChecked = true;
                        break;
                    case PenWeightEnum.Thick:
                        this.tbtnWeight_Thick.IsChecked = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// ホワイトボード上の色編集ボタンの色を変更します。
        /// </summary>
        /// <param name="penColor"></param>
        public void SetControlPenColor(PenColorEnum penColor)
        {
            // Public, so the host can move the color buttons after setting SelectedPenColor; it
            // does not write the field itself. A value outside the enum falls to default and
            // changes nothing.
            switch (penColor)
            {
                case PenColorEnum.Red:
                    this.tbtnColor_Red.IsChecked = true;
                    break;
                case PenColorEnum.Blue:
                    this.tbtnColor_Blue.IsChecked = true;
                    break;
                case PenColorEnum.Black:
                    this.tbtnColor_Black.IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 編集モードの変更が確定したときのイベントを発生させる。
        /// </summary>
        private void tbtnMode_Pen_Checked(object sender, RoutedEventArgs e)
        {
            // The mode is stored first, so SetControlProperty reads the new mode, and the event is
            // raised only after the palette matches it. Setting the property also applies the
            // button state for the new mode again, checking the weight button that mode remembers.
            this.SelectedEditingMode = EditingModeEnum.Pen;
            this.SetControlProperty();
            this.RaiseEditingModeChangedEvent();
        }

        /// <summary>
        /// 編集モードの変更が確定したときのイベントを発生させる。
        /// </summary>
        private void tbtnMode_Eraser_Checked(object sender, RoutedEventArgs e)
        {
            // Same order as the Pen handler. SetControlProperty then hides the color buttons and
            // paints the weight ellipses white with a black outline, marking them as eraser sizes.
            this.SelectedEditingMode = EditingModeEnum.Erase;
            this.SetControlProperty();
            this.RaiseEditingModeChangedEvent();
        }

        /// <summary>
        /// 編集モードの変更が確定したときのイベントを発生させる。
        /// </summary>
        private void tbtnMode_Cursor_Checked(object sender, RoutedEventArgs e)
        {
            // In Cursor mode SetControlProperty hides the color and weight buttons, collapses undo
            // and redo, and shows delete; InkCanvasEditingMode becomes None.
            this.SelectedEditingMode = EditingModeEnum.Cursor;
            this.SetControlProperty();
            this.RaiseEditingModeChangedEvent();
        }

        /// <summary>
        /// 編集モードの変更が確定したときのイベントを発生させる。
        /// </summary>
        private void tbtnMode_Line_Checked(object sender, RoutedEventArgs e)
        {
            // Line mode styles the palette like Pen, but InkCanvasEditingMode returns None for it,
            // so an InkCanvas collects no ink.
            this.SelectedEditingMode = EditingModeEnum.Line;
            this.SetControlProperty();
            this.RaiseEditingModeChangedEvent();
        }

        /// <summary>
        /// 編集モードの変更が確定したときのイベントを発生させる。
        /// </summary>
        private void tbtnMode_Text_Checked(object sender, RoutedEventArgs e)
        {
            // Among the option controls, Text mode shows only the font size combo box.
            this.SelectedEditingMode = EditingModeEnum.Text;
            this.SetControlProperty();
            this.RaiseEditingModeChangedEvent();
        }

        /// <summary>
        /// 編集モードの変更が確定したときのイベントを発生させる。
        /// </summary>
        private void tbtnMode_CorrectImage_Checked(object sender, RoutedEventArgs e)
        {
            // CorrectImage has no case in SetControlProperty or SetControlEditingMode, so the
            // palette keeps whatever visibility the previous mode left; only the stored mode
            // changes and the event is raised.
            this.SelectedEditingMode = EditingModeEnum.CorrectImage;
            this.SetControlProperty();
            this.RaiseEditingModeChangedEvent();
        }

        /// <summary>
        /// ペンの太さの変更が確定したときのイベントを発生させる。
        /// </summary>
        private void tbtnWeight_Thin_Checked(object sender, RoutedEventArgs e)
        {
            // The weight buttons are shared, so the current mode decides which weight is stored:
            // Pen, Line and Text update the pen weight, and Erase updates the eraser weight. In
            // Cursor or CorrectImage nothing is stored, but DrawingWeightChanged is still raised.
            switch (this.SelectedEditingMode)
            {
                case EditingModeEnum.Pen:
                case EditingModeEnum.Line:
                case EditingModeEnum.Text:
                    this.SelectedPenWeight = PenWeightEnum.Thin;
                    break;
                case EditingModeEnum.Erase:
                    this.SelectedEraseWeight = PenWeightEnum.Thin;
                    break;
            }
            this.RaiseDrawingWeightChangedEvent();
        }

        /// <summary>
        /// ペンの太さの変更が確定したときのイベントを発生させる。
        /// </summary>
        private void tbtnWeight_Medium_Checked(object sender, RoutedEventArgs e)
        {
            // Example: in Erase mode this stores Medium as the eraser weight, after which
            // EraserShape returns a 9×9 ellipse.
            switch (this.SelectedEditingMode)
            {
                case EditingModeEnum.Pen:
                case EditingModeEnum.Line:
                case EditingModeEnum.Text:
                    this.SelectedPenWeight = PenWeightEnum.Medium;
                    break;
                case EditingModeEnum.Erase:
                    this.SelectedEraseWeight = PenWeightEnum.Medium;
                    break;
            }
            this.RaiseDrawingWeightChangedEvent();
        }

        /// <summary>
        /// ペンの太さの変更が確定したときのイベントを発生させる。
        /// </summary>
        private void tbtnWeight_Thick_Checked(object sender, RoutedEventArgs e)
        {
            // Example: in Pen mode this stores Thick, so PenWidth and PenHeight become 7.0.
            switch (this.SelectedEditingMode)
            {
                case EditingModeEnum.Pen:
                case EditingModeEnum.Line:
                case EditingModeEnum.Text:
                    this.SelectedPenWeight = PenWeightEnum.Thick;
                    break;
                case EditingModeEnum.Erase:
                    this.SelectedEraseWeight = PenWeightEnum.Thick;
                    break;
            }
            this.RaiseDrawingWeightChangedEvent();
        }

        /// <summary>
        /// ペンの色の変更が確定したときのイベントを発生させる。
        /// </summary>
        private void tbtnColor_Red_Checked(object sender, RoutedEventArgs e)
        {
            // Storing first makes PenColor return Red for the brush below.
            this.SelectedPenColor = PenColorEnum.Red;

            // One brush is shared by the three weight ellipses, so the size previews take on the
            // new color.
            Brush b = new SolidColorBrush(this.PenColor);
            this.ellipseThin.Fill = b;
            this.ellipseMedium.Fill = b;
            this.ellipseThick.Fill = b;

            this.RaisePenColorChangedEvent();
        }

        /// <summary>
        /// ペンの色の変更が確定したときのイベントを発生させる。
        /// </summary>
        private void tbtnColor_Blue_Checked(object sender, RoutedEventArgs e)
        {
            // Same steps as the Red handler: store, repaint the three ellipses in blue, then
            // notify.
            this.SelectedPenColor = PenColorEnum.Blue;

            Brush b = new SolidColorBrush(this.PenColor);
            this.ellipseThin.Fill = b;
            this.ellipseMedium.Fill = b;
            this.ellipseThick.Fill = b;

            this.RaisePenColorChangedEvent();
        }

        /// <summary>
        /// ペンの色の変更が確定したときのイベントを発生させる。
        /// </summary>
        private void tbtnColor_Black_Checked(object sender, RoutedEventArgs e)
        {
            // Same steps as the Red handler, with black.
            this.SelectedPenColor = PenColorEnum.Black;

            Brush b = new SolidColorBrush(this.PenColor);
            this.ellipseThin.Fill = b;
            this.ellipseMedium.Fill = b;
            this.ellipseThick.Fill = b;

            this.RaisePenColorChangedEvent();
        }

        /// <summary>
        /// “元に戻す”ボタンのクリックが確定したときのイベントを発生させる。
        /// </summary>
        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            // Only relays the click; any undo is carried out by a subscriber.
            this.RaiseClickedUndoButtonEvent();
        }

        /// <summary>
        /// “やり直し”ボタンのクリックが確定したときのイベントを発生させる。
        /// </summary>
        private void btnRedo_Click(object sender, RoutedEventArgs e)
        {
            // Only relays the click; any redo is carried out by a subscriber.
            this.RaiseClickedRedoButtonEvent();
        }

        /// <summary>
        /// “削除”ボタンのクリックが確定したときのイベントを発生させる。
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Only relays the click; what gets deleted is decided by a subscriber.
            this.RaiseClickedDeleteButtonEvent();
        }

        /// <summary>
        /// 編集ボタンの表示状態をモードに合わせて設定します。
        /// </summary>
        private void SetControlProperty()
        {
            // Sets the visibility of every option control for the current mode. Collapsed takes a
            // control out of layout, while Hidden keeps its space, so hidden color and weight
            // buttons keep the toolbar layout in place, while collapsed undo, redo or font box
            // give up their space.
            EditingModeEnum mode = this.SelectedEditingMode;
            switch (mode)
            {
                case EditingModeEnum.Pen:
                    this.btnUndo.Visibility = Visibility.Visible;
                    this.btnRedo.Visibility = Visibility.Visible;
                    this.btnDelete.Visibility = Visibility.Collapsed;
                    this.tbtnColor_Red.Visibility = Visibility.Visible;
                    this.tbtnColor_Blue.Visibility = Visibility.Visible;
                    this.tbtnColor_Black.Visibility = Visibility.Visible;
                    this.tbtnWeight_Thin.Visibility = Visibility.Visible;
                    this.tbtnWeight_Medium.Visibility = Visibility.Visible;
                    this.tbtnWeight_Thick.Visibility = Visibility.Visible;
                    this.cmbFontSize.Visibility = Visibility.Collapsed;

                    // Pen previews have no outline and are filled with the pen color, replacing
                    // the outlined white look that Erase sets.
                    this.ellipseThin.Stroke = null;
                    this.ellipseMedium.Stroke = null;
                    this.ellipseThick.Stroke = null;
                    Brush d = new SolidColorBrush(this.PenColor);
                    this.ellipseThin.Fill = d;
                    this.ellipseMedium.Fill = d;
                    this.ellipseThick.Fill = d;
                    break;
                case EditingModeEnum.Erase:
                    this.btnUndo.Visibility = Visibility.Visible;
                    this.btnRedo.Visibility = Visibility.Visible;
                    this.btnDelete.Visibility = Visibility.Collapsed;
                    this.tbtnColor_Red.Visibility = Visibility.Hidden;
                    this.tbtnColor_Blue.Visibility = Visibility.Hidden;
                    this.tbtnColor_Black.Visibility = Visibility.Hidden;
                    this.tbtnWeight_Thin.Visibility = Visibility.Visible;
                    this.tbtnWeight_Medium.Visibility = Visibility.Visible;
                    this.tbtnWeight_Thick.Visibility = Visibility.Visible;
                    this.cmbFontSize.Visibility = Visibility.Collapsed;

                    // Eraser previews use a white fill with a black outline, whatever the pen
                    // color is.
                    this.ellipseThin.Stroke = System.Windows.Media.Brushes.Black;
                    this.ellipseMedium.Stroke = System.Windows.Media.Brushes.Black;
                    this.ellipseThick.Stroke = System.Windows.Media.Brushes.Black;
                    this.ellipseThin.Fill = System.Windows.Media.Brushes.White;
                    this.ellipseMedium.Fill = System.Windows.Media.Brushes.White;
                    this.ellipseThick.Fill = System.Windows.Media.Brushes.White;
                    break;
                // Cursor leaves the ellipses as they were, because their weight buttons are
                // hidden.
                case EditingModeEnum.Cursor:
                    this.btnUndo.Visibility = Visibility.Collapsed;
                    this.btnRedo.Visibility = Visibility.Collapsed;
                    this.btnDelete.Visibility = Visibility.Visible;
                    this.tbtnColor_Red.Visibility = Visibility.Hidden;
                    this.tbtnColor_Blue.Visibility = Visibility.Hidden;
                    this.tbtnColor_Black.Visibility = Visibility.Hidden;
                    this.tbtnWeight_Thin.Visibility = Visibility.Hidden;
                    this.tbtnWeight_Medium.Visibility = Visibility.Hidden;
                    this.tbtnWeight_Thick.Visibility = Visibility.Hidden;
                    this.cmbFontSize.Visibility = Visibility.Collapsed;
                    break;
                // Same layout as Pen: undo, redo, color and weight controls visible; delete and
                // the font box collapsed; ellipses in the pen color.
                case EditingModeEnum.Line:
                    this.btnUndo.Visibility = Visibility.Visible;
                    this.btnUndo.Visibility = Visibility.Visible;
                    this.btnRedo.Visibility = Visibility.Visible;
                    this.btnDelete.Visibility = Visibility.Collapsed;
                    this.tbtnColor_Red.Visibility = Visibility.Visible;
                    this.tbtnColor_Blue.Visibility = Visibility.Visible;
                    this.tbtnColor_Black.Visibility = Visibility.Visible;
                    this.tbtnWeight_Thin.Visibility = Visibility.Visible;
                    this.tbtnWeight_Medium.Visibility = Visibility.Visible;
                    this.tbtnWeight_Thick.Visibility = Visibility.Visible;
                    this.cmbFontSize.Visibility = Visibility.Collapsed;

                    this.ellipseThin.Stroke = null;
                    this.ellipseMedium.Stroke = null;
                    this.ellipseThick.Stroke = null;
                    Brush l = new SolidColorBrush(this.PenColor);
                    this.ellipseThin.Fill = l;
                    this.ellipseMedium.Fill = l;
                    this.ellipseThick.Fill = l;
                    break;

                case EditingModeEnum.Text:
                    // Text mode shows only the font size box. Delete is Hidden here rather than
                    // Collapsed, so it keeps its space, while undo and redo are collapsed. The
                    // ellipses are still restyled in the pen color even though their buttons are
                    // hidden.
                    this.btnUndo.Visibility = Visibility.Collapsed;
                    this.btnRedo.Visibility = Visibility.Collapsed;
                    this.btnDelete.Visibility = Visibility.Hidden;
                    this.tbtnColor_Red.Visibility = Visibility.Hidden;
                    this.tbtnColor_Blue.Visibility = Visibility.Hidden;
                    this.tbtnColor_Black.Visibility = Visibility.Hidden;
                    this.tbtnWeight_Thin.Visibility = Visibility.Hidden;
                    this.tbtnWeight_Medium.Visibility = Visibility.Hidden;
                    this.tbtnWeight_Thick.Visibility = Visibility.Hidden;
                    this.cmbFontSize.Visibility = Visibility.Visible;

                    this.ellipseThin.Stroke = null;
                    this.ellipseMedium.Stroke = null;
                    this.ellipseThick.Stroke = null;
                    Brush e = new SolidColorBrush(this.PenColor);
                    this.ellipseThin.Fill = e;
                    this.ellipseMedium.Fill = e;
                    this.ellipseThick.Fill = e;
                    break;
                // CorrectImage ends up here and leaves every control as the previous mode set it.
                default:
                    break;
            }
        }

        /// <summary>
        /// コンボボックス フォーカス移動時
        /// </summary>
        private void comboBox1_LostFocus(object sender, RoutedEventArgs e)
        {
            double fontsize;
            // Parses with the current culture's number format. A valid number is clamped into
            // 1–999: for example, "0.5" becomes 1, "1500" becomes 999, and "14" stays 14. The
            // setter then writes the clamped value back into the text once the control is loaded.
            if (double.TryParse(cmbFontSize.Text, out fontsize))
            {
                if (fontsize < MIN_FONTSIZE)
                {
                    fontsize = MIN_FONTSIZE;
                }
                else if (MAX_FONTSIZE < fontsize)
                {
                    fontsize = MAX_FONTSIZE;
                }
                this.FontSize = fontsize;
            }
            else
            {
                // Text that does not parse, such as "abc" or an empty box, is replaced with the
                // last accepted size, so the box again shows the stored value.
                this.cmbFontSize.Text = this.FontSize.ToString();
            }
        }

        /// <summary>
        /// コンボボックス ドロップダウンリストを閉じた時
        /// </summary>
        private void comboBox1_DropDownClosed(object sender, EventArgs e)
        {
            // Same parse, clamp and restore as comboBox1_LostFocus, run when a size is picked from
            // the list. Handling both events means a typed value is applied on leaving the box,
            // and a listed one as soon as the list closes.
            double fontsize;
            if (double.TryParse(cmbFontSize.Text, out fontsize))
            {
                if (fontsize < MIN_FONTSIZE)
                {
                    fontsize = MIN_FONTSIZE;
                }
                else if (MAX_FONTSIZE < fontsize)
                {
                    fontsize = MAX_FONTSIZE;
                }
                this.FontSize = fontsize;
            }
            else
            {
                this.cmbFontSize.Text = this.FontSize.ToString();
            }
        }

        /// <summary>
        /// フォントサイズを設定します。
        /// </summary>
        private void SetFontSize()
        {
            // Writes the stored size as text in the current culture, for example 11 as "11".
            // Called by the constructor and, once the control is loaded, by the FontSize setter.
            this.cmbFontSize.Text = this._fontSize.ToString();
        }

        /// <summary>
        /// “正解画像挿入”ボタンのクリックが確定したときのイベントを発生させる。
        /// </summary>
        private void btnInsertCorrectAnswerImage_Click(object sender, RoutedEventArgs e)
        {
            // Only relays the click; this control inserts nothing itself.
            this.RaiseClickedInsertCorrectAnswerImageButton();
        }

        /// <summary>
        /// “画面拡大”ボタンのクリックが確定したときのイベントを発生させる。
        /// </summary>
        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            // Only relays the click; no zoom level is kept here.
            this.RaiseClickedZoomInButton();
        }

        /// <summary>
        /// “画面縮小”ボタンのクリックが確定したときのイベントを発生させる。
        /// </summary>
        private void btnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            // Only relays the click; no zoom level is kept here.
            this.RaiseClickedZoomOutButton();
        }

        /// <summary>
        /// “余白設定”ボタンのクリックが確定したときのイベントを発生させる。
        /// </summary>
        private void btnSetMargin_Click(object sender, RoutedEventArgs e)
        {
            // Only relays the click; no margin value is kept here.
            this.RaiseClickedSetMarginButton();
        }

        /// <summary>
        /// Runs when the control is loaded. Setters called before this only stored their values, so
        /// this shows the stored mode, with its weight, and the stored color on the toggle buttons.
        /// WPF can raise Loaded again, for example when the control is added back to the tree, and
        /// the state is applied again each time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetControlEditingMode(this.SelectedEditingMode);
            this.SetControlPenColor(this._selectedPenColor);
        }
    }
}
