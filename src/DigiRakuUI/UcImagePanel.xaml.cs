using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Core;
using DigiRakuCore;
using static Definition.Enums;

namespace DigiRakuUI
{
    /// <summary>
    /// One answer area on the hand-writing scoring screens: the cut-out answer image
    /// (ImageInfo.CreateImageSource) with the saved ink and stamp images laid over it
    /// (AddChildElement), the scoring symbol (○, △, × or the ABC letter) and the score drawn in
    /// the corners the window chooses, the scoring tag colour, and for questionnaires a text box.
    /// The window and UcImagePanelContainer keep the score; the panel shows it.
    /// </summary>
    public partial class UcImagePanel : UserControl
    {
        /// <summary>記号の既定文字（正解・部分正解・不正解）</summary>
        private const string SymbolCorrect = "○";
        private const string SymbolPartial = "△";
        private const string SymbolIncorrect = "×";

        /// <summary>左クリック（パネルの選択）</summary>
        public event RoutedEventHandler Click;

        private readonly bool isAutoSize;
        private decimal? score;
        private decimal allotment;
        private string scoreStr;
        /// <summary>setSymbolValue で置かれた記号（null のときは得点から求める）</summary>
        private string symbolValue;
        private bool selected;
        private bool scoreVisible = true;
        private bool isGroup;
        private bool leftButtonPressed;
        private RotateEnum rotateAngle = RotateEnum.Right0;
        private ScoringTagColors.ScoringTagColorEnum scoringTagColor = ScoringTagColors.ScoringTagColorEnum.none;
        private Brush backgroundBrushSelected = Brushes.DodgerBlue;

        public UcImagePanel() : this(false, "")
        {
        }

        /// <param name="isAutoSize">記号の大きさを解答欄の大きさに合わせるか</param>
        /// <param name="studentInfo">生徒の情報（年組番号・氏名）</param>
        public UcImagePanel(bool isAutoSize, string studentInfo)
        {
            InitializeComponent();
            this.isAutoSize = isAutoSize;
            this.StudentInfo = studentInfo ?? "";
            this.ToolTip = string.IsNullOrEmpty(this.StudentInfo) ? null : this.StudentInfo;
            this.SymbolFontSize = 18;
            this.ScoreFontSize = 18;
            this.SizeChanged += (s, e) => UpdateSymbolAndScore();
        }

        #region 画像

        private SheetImageInfo imageInfo;
        /// <summary>
        /// 解答欄の画像情報。The panel takes the image's size at once, so the layout is right
        /// before the image itself is made (images are made when the panel comes into view).
        /// </summary>
        public SheetImageInfo ImageInfo
        {
            get { return imageInfo; }
            set
            {
                imageInfo = value;
                if (value != null)
                {
                    imgAnswer.Width = value.Width;
                    imgAnswer.Height = value.Height;
                }
            }
        }

        /// <summary>生徒の情報（年組番号・氏名）</summary>
        public string StudentInfo { get; private set; }

        /// <summary>画像を作成したかどうか</summary>
        public bool IsImageCreated { get { return imgAnswer.Source != null; } }

        /// <summary>
        /// Cuts the answer area out of the sheet (ImageInfo) and shows it. th is the threshold for
        /// the mono image, monoImageUse overrides the panel's own mono setting for this call, and
        /// isGroup marks a panel shown in a group of questions (its question name is shown over
        /// it).
        /// </summary>
        public void CreateImage(Window owner, byte th = 0, SheetImageInfo.MonoImageUse? monoImageUse = null, bool isGroup = false)
        {
            if (this.ImageInfo == null)
            {
                return;
            }
            this.IsGroup = isGroup;
            ImageSource source = this.ImageInfo.CreateImageSource(th, monoImageUse);
            if (source != null && source.CanFreeze && !source.IsFrozen)
            {
                source.Freeze();
            }
            imgAnswer.Source = source;
            if (source != null)
            {
                // The image is shown at the answer area's size at 96 dpi, so the ink and stamp
                // images saved at that size lie exactly over it.
                imgAnswer.Width = this.ImageInfo.Width;
                imgAnswer.Height = this.ImageInfo.Height;
            }
            UpdateSymbolAndScore();
        }

        /// <summary>Releases the answer image (it is created again when shown).</summary>
        public void ClearImage()
        {
            imgAnswer.Source = null;
        }

        /// <summary>
        /// Lays an image (saved ink or stamps of this answer area) over the answer image and
        /// returns the Image element so that the caller can change its Source later.
        /// </summary>
        public void AddChildElement(ImageSource source, out Image image)
        {
            image = new Image
            {
                Source = source,
                Stretch = Stretch.Fill,
                IsHitTestVisible = false
            };
            grdOverlay.Children.Add(image);
        }

        /// <summary>モノクロ画像を使うかどうかを変えます（次の CreateImage から）</summary>
        public void SetMonoImageUse(SheetImageInfo.MonoImageUse use)
        {
            if (this.ImageInfo != null)
            {
                this.ImageInfo.SetMonoImageUse(use);
            }
        }

        /// <summary>
        /// Changes the extra margin cut around the answer area; with recreate the image is cut
        /// again at once.
        /// </summary>
        public void SetExtensionArea(double extensionArea_mm, bool recreate)
        {
            if (this.ImageInfo == null)
            {
                return;
            }
            this.ImageInfo.SetExtensionArea(extensionArea_mm);
            if (recreate)
            {
                CreateImage(Window.GetWindow(this));
            }
        }

        /// <summary>画像（重ねた画像と記号を含む）の回転・拡大を設定します。</summary>
        public void SetImageTransform(Transform transform)
        {
            grdImage.LayoutTransform = transform;
        }

        /// <summary>シートの回転角度（度）を設定します。</summary>
        public void SetRotateAngle(double angle)
        {
            int a = ((int)angle % 360 + 360) % 360;
            switch (a)
            {
                case 90:
                    this.RotateAngle = RotateEnum.Right90;
                    break;
                case 180:
                    this.RotateAngle = RotateEnum.Right180;
                    break;
                case 270:
                    this.RotateAngle = RotateEnum.Left90;
                    break;
                default:
                    this.RotateAngle = RotateEnum.Right0;
                    break;
            }
        }

        /// <summary>
        /// The counter-rotation of the symbol and score, so that they read upright on an image
        /// that is turned by the window.
        /// </summary>
        public RotateEnum RotateAngle
        {
            get { return rotateAngle; }
            set
            {
                rotateAngle = value;
                var rotate = new RotateTransform((int)value);
                tbkSymbol.LayoutTransform = rotate;
                tbkScore.LayoutTransform = rotate;
            }
        }

        /// <summary>右から並べる表示（並べ替えの向き）かどうか</summary>
        public bool RightToLeft { get; set; }

        #endregion

        #region 採点

        /// <summary>配点</summary>
        public decimal Allotment
        {
            get { return allotment; }
            set
            {
                allotment = value;
                UpdateSymbolAndScore();
            }
        }

        /// <summary>グループ内の設問の配点</summary>
        public decimal GroupAllotment
        {
            get { return Allotment; }
            set { Allotment = value; }
        }

        /// <summary>
        /// 得点（null は未採点）。記号は得点から求め直します（setSymbolValue で置いた記号は消えます）。
        /// </summary>
        public decimal? Score
        {
            get { return score; }
            set
            {
                score = value;
                symbolValue = null;
                UpdateSymbolAndScore();
            }
        }

        /// <summary>セルに書く採点結果の文字列（ABC採点では A・B・C）</summary>
        public string ScoreStr
        {
            get { return scoreStr; }
            set
            {
                scoreStr = value;
                UpdateSymbolAndScore();
            }
        }

        /// <summary>ABC採点か（記号は ScoreStr の文字、得点は表示しない）</summary>
        public bool IsABCScoring { get; set; }

        /// <summary>得点を表示するか</summary>
        public bool isVisibleScore
        {
            get { return scoreVisible; }
            set
            {
                scoreVisible = value;
                UpdateSymbolAndScore();
            }
        }

        /// <summary>Shows a symbol chosen by the caller instead of the one derived from the score.</summary>
        public void setSymbolValue(string symbol)
        {
            symbolValue = symbol;
            UpdateSymbolAndScore();
        }

        /// <summary>
        /// The symbol shown: the one set by setSymbolValue, else for ABC scoring the letter in
        /// ScoreStr, else ○ for the full allotment, × for 0, △ for a score between, "" when not
        /// scored.
        /// </summary>
        public string getSymbolValueStr()
        {
            if (symbolValue != null)
            {
                return symbolValue;
            }
            if (IsABCScoring)
            {
                return scoreStr ?? "";
            }
            if (score == null)
            {
                return "";
            }
            if (score.Value <= 0m)
            {
                return SymbolIncorrect;
            }
            if (score.Value >= allotment)
            {
                return SymbolCorrect;
            }
            return SymbolPartial;
        }

        public double SymbolFontSize { get; set; }
        public double ScoreFontSize { get; set; }

        public HorizontalAlignment SymbolHorizontalAlignment
        {
            get { return tbkSymbol.HorizontalAlignment; }
            set { tbkSymbol.HorizontalAlignment = value; UpdateSymbolAndScore(); }
        }

        public VerticalAlignment SymbolVerticalAlignment
        {
            get { return tbkSymbol.VerticalAlignment; }
            set { tbkSymbol.VerticalAlignment = value; UpdateSymbolAndScore(); }
        }

        public HorizontalAlignment ScoreHorizontalAlignment
        {
            get { return tbkScore.HorizontalAlignment; }
            set { tbkScore.HorizontalAlignment = value; UpdateSymbolAndScore(); }
        }

        public VerticalAlignment ScoreVerticalAlignment
        {
            get { return tbkScore.VerticalAlignment; }
            set { tbkScore.VerticalAlignment = value; UpdateSymbolAndScore(); }
        }

        /// <summary>
        /// Moves the score away from the symbol when both stand in the same corner (after the
        /// corners or the order of the panels changed).
        /// </summary>
        public void MoveElementIfOverlap()
        {
            if (tbkSymbol.HorizontalAlignment == tbkScore.HorizontalAlignment &&
                tbkSymbol.VerticalAlignment == tbkScore.VerticalAlignment &&
                !string.IsNullOrEmpty(tbkSymbol.Text) && !string.IsNullOrEmpty(tbkScore.Text))
            {
                tbkScore.VerticalAlignment = tbkSymbol.VerticalAlignment == VerticalAlignment.Bottom ? VerticalAlignment.Top : VerticalAlignment.Bottom;
            }
        }

        /// <summary>Draws the symbol and the score from the current values.</summary>
        private void UpdateSymbolAndScore()
        {
            if (tbkSymbol == null)
            {
                return;
            }
            tbkSymbol.Text = getSymbolValueStr();
            double symbolSize = SymbolFontSize > 0 ? SymbolFontSize : 18;
            if (isAutoSize && imgAnswer.Height > 0 && !double.IsNaN(imgAnswer.Height))
            {
                // An auto-sized symbol takes about half of the shorter side of the answer area.
                symbolSize = Math.Max(12, Math.Min(imgAnswer.Width, imgAnswer.Height) * 0.5);
            }
            tbkSymbol.FontSize = symbolSize;
            if (scoreVisible && !IsABCScoring && score != null)
            {
                tbkScore.Text = score.Value.ToString("0.##") + "点";
            }
            else
            {
                tbkScore.Text = "";
            }
            tbkScore.FontSize = ScoreFontSize > 0 ? ScoreFontSize : 18;
        }

        #endregion

        #region 選択・表示

        /// <summary>選択されているか（枠に BackgroundBrushSelected を付けます）</summary>
        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                brdrSelected.BorderBrush = selected ? backgroundBrushSelected : Brushes.Transparent;
            }
        }

        /// <summary>選択時の枠の色</summary>
        public Brush BackgroundBrushSelected
        {
            get { return backgroundBrushSelected; }
            set
            {
                backgroundBrushSelected = value;
                if (selected)
                {
                    brdrSelected.BorderBrush = value;
                }
            }
        }

        /// <summary>採点タグの色（変えると採点タグの保存先にも書きます）</summary>
        public ScoringTagColors.ScoringTagColorEnum ScoringTagkColor
        {
            get { return scoringTagColor; }
            set
            {
                scoringTagColor = value;
                ShowScoringTag();
                if (ScoringTagIF != null && ImageInfo != null)
                {
                    ScoringTagIF.SetScoringTagColor(Path.GetFileName(ImageInfo.FilePath), value);
                }
            }
        }

        /// <summary>採点タグの保存先（UcImagePanelContainer.SetScoringTag が置きます）</summary>
        public DigiRakuIF.ScoringTagIF ScoringTagIF { get; set; }

        /// <summary>Shows the colour read from the scoring tags without writing it back.</summary>
        public void LoadScoringTag(DigiRakuIF.ScoringTagIF scoringTagIF)
        {
            this.ScoringTagIF = scoringTagIF;
            if (scoringTagIF != null && ImageInfo != null)
            {
                scoringTagColor = scoringTagIF.GetScoringTagColor(Path.GetFileName(ImageInfo.FilePath));
            }
            ShowScoringTag();
        }

        private void ShowScoringTag()
        {
            switch (scoringTagColor)
            {
                case ScoringTagColors.ScoringTagColorEnum.blue:
                    rectScoringTag.Fill = Brushes.Blue;
                    break;
                case ScoringTagColors.ScoringTagColorEnum.red:
                    rectScoringTag.Fill = Brushes.Red;
                    break;
                case ScoringTagColors.ScoringTagColorEnum.green:
                    rectScoringTag.Fill = Brushes.Green;
                    break;
                case ScoringTagColors.ScoringTagColorEnum.yellow:
                    rectScoringTag.Fill = Brushes.Yellow;
                    break;
                default:
                    rectScoringTag.Fill = null;
                    break;
            }
            rectScoringTag.Visibility = rectScoringTag.Fill == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>グループ表示のパネルか（設問名を上に出します）</summary>
        public bool IsGroup
        {
            get { return isGroup; }
            set
            {
                isGroup = value;
                ShowQuestionName();
            }
        }

        /// <summary>グループの1問（1解答）として開かれたパネルか</summary>
        public bool IsGroupOneAnswer { get; set; }

        private string showGroupQuestionName = "";
        /// <summary>表示する設問名</summary>
        public string ShowGroupQuestionName
        {
            get { return showGroupQuestionName; }
            set
            {
                showGroupQuestionName = value ?? "";
                ShowQuestionName();
            }
        }

        /// <summary>グループ内の設問名（採点結果を書く列）</summary>
        public string GroupQuestionName { get; set; }

        private void ShowQuestionName()
        {
            tbkGroupQuestionName.Text = showGroupQuestionName;
            tbkGroupQuestionName.Visibility = isGroup && showGroupQuestionName.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>アンケートの回答入力欄</summary>
        public TextBox InputTextBox
        {
            get { return tbxInputBox; }
        }

        #endregion

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            leftButtonPressed = true;
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click is a press and a release on the panel; a click in the questionnaire text box
            // selects the panel too.
            if (leftButtonPressed)
            {
                leftButtonPressed = false;
                Click?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}
